/*
 * Reads and writes the plug-in's settings as typed values in a Rhino ArchivableDictionary, so the
 * same calls work on any dictionary handed in, such as a layer's UserDictionary. Most getters
 * first check for their key and, if it is missing, store a default taken from
 * ValviNoPlugIn.Instance.Settings, so a read can change the dictionary and later reads return that
 * stored value. Setters write straight through with no checks. The layer export mode is kept per
 * layout under a composite key, and SetDocumentDefaults seeds or, when forced, overwrites three of
 * the keys in one pass.
 */
using System;

using Rhino;
using Rhino.Collections;

using TELSAZO.Palette.Data;

namespace TELSAZO.Palette.Extensions
{
    public static class ArchivableDictionary_ExtensionMethods
    {
        public static LayerExportMode GetLayerExportModeByLayoutId(this ArchivableDictionary dict, Guid layout_id)
        {
            // The key joins the setting key and the layout Guid with a colon, so each layout gets
            // its own entry in the same dictionary; SetLayerExportModeByLayoutId builds the
            // identical string, and the two must stay in step.
            var name = string.Format("{0}:{1}", SettingKeys.LAYER_EXPORT_MODE_KEY, layout_id);

            if (dict.TryGetEnumValue<LayerExportMode>(name, out LayerExportMode mode))
            {
                return mode;
            }

            // A missing or unreadable entry yields Hatch, and unlike the other getters nothing is
            // written back, so the dictionary stays unchanged.
            return LayerExportMode.Hatch;
        }

        public static void SetLayerExportModeByLayoutId(this ArchivableDictionary dict, Guid layout_id, LayerExportMode value)
        {
            // we don't separate this out into its own dictionary to simplify .3dm serialization

            var name = string.Format("{0}:{1}", SettingKeys.LAYER_EXPORT_MODE_KEY, layout_id);

            dict.SetEnumValue<LayerExportMode>(name, value);
        }

        public static WorkingFolderMode GetWorkingFolderMode(this ArchivableDictionary dict)
        {
            // The seed comes from SettingDefaults here, not from the plug-in settings object that
            // the other getters use.
            if (!dict.ContainsKey(SettingKeys.SETTINGS_WORKING_FOLDER_MODE_KEY))
            {
                dict.SetWorkingFolderMode(SettingDefaults.SETTINGS_WORKING_FOLDER_MODE_DEFAULT);
            }

            return dict.GetEnumValue<WorkingFolderMode>(SettingKeys.SETTINGS_WORKING_FOLDER_MODE_KEY);
        }

        public static void SetWorkingFolderMode(this ArchivableDictionary dict, WorkingFolderMode value)
        {
            dict.SetEnumValue<WorkingFolderMode>(SettingKeys.SETTINGS_WORKING_FOLDER_MODE_KEY, value);
        }

        public static string GetWorkingFolder(this ArchivableDictionary dict)

        {
            // Seeding writes the plug-in's default working folder into the dictionary, so the
            // first read fixes that folder for this dictionary even if the plug-in default changes
            // later.
            if (!dict.ContainsKey(SettingKeys.SETTINGS_WORKING_FOLDER_KEY))
            {
                dict.Set(SettingKeys.SETTINGS_WORKING_FOLDER_KEY, ValviNoPlugIn.Instance.Settings.GetDefaultWorkingFolder());
            }

            return dict.GetString(SettingKeys.SETTINGS_WORKING_FOLDER_KEY);
        }

        public static void SetWorkingFolder(this ArchivableDictionary dict, string value)
        {
            dict.Set(SettingKeys.SETTINGS_WORKING_FOLDER_KEY, value);
        }

        public static ResolutionMode GetResolutionMode(this ArchivableDictionary dict)
        {
            // A missing entry is seeded from the plug-in's current resolution mode, not from a
            // fixed default.
            if (!dict.ContainsKey(SettingKeys.SETTINGS_RESOLUTION_MODE_KEY))
            {
                dict.SetEnumValue<ResolutionMode>(SettingKeys.SETTINGS_RESOLUTION_MODE_KEY, ValviNoPlugIn.Instance.Settings.GetResolutionMode());
            }

            // The stored value is checked, and repaired, in dict itself.
            try
            {
                dict.GetEnumValue<ResolutionMode>(SettingKeys.SETTINGS_RESOLUTION_MODE_KEY);
            }
            catch
            {
                // Any exception from the read replaces the stored value with Auto, so the final
                // read below returns Auto instead of throwing.
                dict.SetEnumValue<ResolutionMode>(SettingKeys.SETTINGS_RESOLUTION_MODE_KEY, ResolutionMode.Auto);
            }

            return dict.GetEnumValue<ResolutionMode>(SettingKeys.SETTINGS_RESOLUTION_MODE_KEY);
        }

        public static void SetResolutionMode(this ArchivableDictionary dict, ResolutionMode value)
        {
            dict.SetEnumValue<ResolutionMode>(SettingKeys.SETTINGS_RESOLUTION_MODE_KEY, value);
        }


        public static string GetDefaultTemplateFile(this ArchivableDictionary dict)
        {
            if (!dict.ContainsKey(SettingKeys.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_KEY))
            {
                // The template file and the template folder (GetDefaultTemplateFolderPath) are
                // separate keys but both start from the same plug-in path, so they only differ
                // once one of them is set.
                dict.Set(SettingKeys.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_KEY, ValviNoPlugIn.Instance.Settings.GetDefaultPhotoshopTemplatePath());
            }

            return dict.GetString(SettingKeys.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_KEY);
        }

        public static void SetDefaultTemplateFile(this ArchivableDictionary dict, string value)
        {
            dict.Set(SettingKeys.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_KEY, value);
        }

        public static string GetWorkingFolderSuffix(this ArchivableDictionary dict)
        {
            if (!dict.ContainsKey(SettingKeys.SETTINGS_WORKING_FOLDER_SUFFIX_KEY))
            {
                dict.Set(SettingKeys.SETTINGS_WORKING_FOLDER_SUFFIX_KEY, ValviNoPlugIn.Instance.Settings.GetWorkingFolderSuffix());
            }

            return dict.GetString(SettingKeys.SETTINGS_WORKING_FOLDER_SUFFIX_KEY);
        }

        public static void SetWorkingFolderSuffix(this ArchivableDictionary dict, string value)
        {
            dict.Set(SettingKeys.SETTINGS_WORKING_FOLDER_SUFFIX_KEY, value);
        }

        public static int GetDefaultDPI(this ArchivableDictionary dict)
        {
            if (!dict.ContainsKey(SettingKeys.SETTINGS_DPI_KEY))
            {
                dict.Set(SettingKeys.SETTINGS_DPI_KEY, ValviNoPlugIn.Instance.Settings.GetDefaultDPI());
            }

            // An entry under the DPI key that is not an integer makes this fail;
            // SettingDefaults.SETTINGS_DPI_DEFAULT is then returned and the stored entry is left
            // as it is.
            if (dict.TryGetInteger(SettingKeys.SETTINGS_DPI_KEY, out int dpi))
            {
                return dpi;
            }

            return SettingDefaults.SETTINGS_DPI_DEFAULT;
        }

        public static void SetDefaultDPI(this ArchivableDictionary dict, int value)
        {
            dict.Set(SettingKeys.SETTINGS_DPI_KEY, value);
        }

        public static string GetLayerNameFilterExpression(this ArchivableDictionary dict)
        {
            if (!dict.ContainsKey(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY))
            {
                dict.Set(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY, ValviNoPlugIn.Instance.Settings.GetLayerNameFilterExpression());
            }

            return dict.GetString(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY);
        }

        public static void SetLayerNameFilterExpression(this ArchivableDictionary dict, string value)
        {
            dict.Set(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY, value);
        }

        public static string GetDefaultTemplateFolderPath(this ArchivableDictionary dict)
        {
            if (!dict.ContainsKey(SettingKeys.SETTINGS_TEMPLATE_FOLDER_PATH_KEY))
            {
                dict.Set(SettingKeys.SETTINGS_TEMPLATE_FOLDER_PATH_KEY, ValviNoPlugIn.Instance.Settings.GetDefaultPhotoshopTemplatePath());
            }

            return dict.GetString(SettingKeys.SETTINGS_TEMPLATE_FOLDER_PATH_KEY);
        }

        public static void SetDefaultTemplateFolderPath(this ArchivableDictionary dict, string value)
        {
            dict.Set(SettingKeys.SETTINGS_TEMPLATE_FOLDER_PATH_KEY, value);
        }

        public static string GetLastUsedPlugInVersion(this ArchivableDictionary dict)
        {
            if (!dict.ContainsKey(SettingKeys.LAST_USED_PLUGIN_VERSION_KEY))
            {
                // With no entry, the running plug-in version is stored and returned, so a
                // dictionary that never recorded a version reads as last used with the current
                // one.
                dict.Set(SettingKeys.LAST_USED_PLUGIN_VERSION_KEY, ValviNoPlugIn.Instance.Version.ToString());
            }

            return dict.GetString(SettingKeys.LAST_USED_PLUGIN_VERSION_KEY);
        }

        public static void SetLastUsedPlugInVersion(this ArchivableDictionary dict, string value)
        {
            dict.Set(SettingKeys.LAST_USED_PLUGIN_VERSION_KEY, value);
        }

        /// <summary>
        /// Stamps the running plug-in version as text from Version.ToString(), the same form
        /// GetLastUsedPlugInVersion seeds.
        /// </summary>
        public static void SetLastUsedPlugInVersion(this ArchivableDictionary dict)
        {
            SetLastUsedPlugInVersion(dict, ValviNoPlugIn.Instance.Version.ToString());
        }

        /// <summary>
        /// With force false only missing keys are filled and values already present stay; with
        /// force true the layer name filter, DPI and working folder are all reset to the plug-in's
        /// current defaults. Other settings, such as resolution mode or template paths, are not
        /// touched here; their getters seed them on first read.
        /// </summary>
        public static void SetDocumentDefaults(this ArchivableDictionary dict, bool force)
        {
            if (dict.ContainsKey(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY))
            {
                if (force)
                {
                    dict.Set(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY, ValviNoPlugIn.Instance.Settings.GetLayerNameFilterExpression());
                }
            }
            else
            {
                dict.Set(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY, ValviNoPlugIn.Instance.Settings.GetLayerNameFilterExpression());
            }

            if (dict.ContainsKey(SettingKeys.SETTINGS_DPI_KEY))
            {
                if (force)
                {
                    dict.Set(SettingKeys.SETTINGS_DPI_KEY, ValviNoPlugIn.Instance.Settings.GetDefaultDPI());
                }
            }
            else
            {
                dict.Set(SettingKeys.SETTINGS_DPI_KEY, ValviNoPlugIn.Instance.Settings.GetDefaultDPI());
            }

            if (dict.ContainsKey(SettingKeys.SETTINGS_WORKING_FOLDER_KEY))
            {
                if (force)
                {
                    dict.Set(SettingKeys.SETTINGS_WORKING_FOLDER_KEY, ValviNoPlugIn.Instance.Settings.GetDefaultWorkingFolder());
                }
            }
            else
            {
                dict.Set(SettingKeys.SETTINGS_WORKING_FOLDER_KEY, ValviNoPlugIn.Instance.Settings.GetDefaultWorkingFolder());
            }
        }
    }
}
