/*
 * Extension methods that read, write and reset the plugin's settings stored in a Rhino
 * PersistentSettings. Most getters read or seed: when a key is missing or cannot be read as the
 * expected type, they write the default through SetWithDefault (not forced, not hidden) and return
 * it, so reading a setting also stores its default. The typed SetWithDefault overloads share one
 * rule: with force they replace any stored entry, and without it they write only when the current
 * value cannot be read. ApplyDefaultSettings() clears keys with DeleteAll and then calls getters
 * to seed them again, while ApplyDefaultSettings(bool) seeds every key directly and can copy a
 * bundled template file into the default template folder.
 */
using System;
using Rhino;
using TELSAZO.Palette.Data;

namespace TELSAZO.Palette.Extensions
{
    /// <summary>
    /// Each setting has a key in SettingKeys and a default in SettingDefaults, and the getters and
    /// setters below pair with those keys one for one.
    /// </summary>
    public static class PersistentSettings_ExtensionMethods
    {
        public static ResolutionMode GetResolutionMode(this PersistentSettings settings)
        {
            // TryGetEnumValue fails both when the key is absent and when the stored value does not
            // parse as a ResolutionMode, and both cases fall through to the default.
            if (settings.TryGetEnumValue<ResolutionMode>(SettingKeys.SETTINGS_RESOLUTION_MODE_KEY, out ResolutionMode mode))
            {
                return mode;
            }
            // Because the read above just failed, the non-forced SetWithDefault is sure to write
            // here, so the next call takes the fast path.
            settings.SetWithDefault(SettingKeys.SETTINGS_RESOLUTION_MODE_KEY, SettingDefaults.SETTINGS_RESOLUTION_MODE_DEFAULT, false, false);
            return SettingDefaults.SETTINGS_RESOLUTION_MODE_DEFAULT;
        }
        public static void SetResolutionMode(this PersistentSettings settings, ResolutionMode value)
        {
            settings.SetEnumValue<ResolutionMode>(SettingKeys.SETTINGS_RESOLUTION_MODE_KEY, value);
        }

        public static string GetDefaultTemplateDirectory(this PersistentSettings settings)
        {
            // This checks only that the key exists, not its type, so any stored entry is returned
            // as it is and the default is written only when the key is absent.
            if (!settings.Keys.Contains(SettingKeys.SETTINGS_TEMPLATE_FOLDER_PATH_KEY))
            {
                settings.SetWithDefault(SettingKeys.SETTINGS_TEMPLATE_FOLDER_PATH_KEY, SettingDefaults.SETTINGS_TEMPLATE_FOLDER_PATH_DEFAULT, false, false);
            }
            return settings.GetString(SettingKeys.SETTINGS_TEMPLATE_FOLDER_PATH_KEY);
        }
        public static Uri GetDefaultTemplateDirectoryUri(this PersistentSettings settings)
        {
            string unc = settings.GetDefaultTemplateDirectory();
            // Null and empty paths give null instead of reaching the Uri constructor, which needs
            // an absolute path or URI.
            if (unc == null || unc == string.Empty)
            {
                return null;
            }
            return new Uri(unc);
        }
        public static void SetPhotoshopTemplateFolderPath(this PersistentSettings settings, string value)
        {
            // The folder is created before the path is stored, and because EnsureDirectoryExists
            // logs failures instead of throwing, the path is stored even if creation fails.
            EnsureDirectoryExists(value);
            settings.SetString(SettingKeys.SETTINGS_TEMPLATE_FOLDER_PATH_KEY, value);
        }
        public static int GetNetworkTimeout(this PersistentSettings settings)
        {
            if (settings.TryGetInteger(SettingKeys.SETTINGS_NETWORK_TIMEOUT_KEY, out int timeout))
            {
                return timeout;
            }
            settings.SetWithDefault(SettingKeys.SETTINGS_NETWORK_TIMEOUT_KEY, SettingDefaults.SETTINGS_NETWORK_TIMEOUT_DEFAULT, false, false);
            return SettingDefaults.SETTINGS_NETWORK_TIMEOUT_DEFAULT;
        }
        public static void SetNetworkTimeout(this PersistentSettings settings, int value)
        {
            settings.SetInteger(SettingKeys.SETTINGS_NETWORK_TIMEOUT_KEY, value);
        }

        public static string GetDefaultPhotoshopTemplatePath(this PersistentSettings settings)
        {
            // Same as GetDefaultTemplateDirectory: seeding happens only when the key is absent.
            if (!settings.Keys.Contains(SettingKeys.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_KEY))
            {
                settings.SetWithDefault(SettingKeys.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_KEY, SettingDefaults.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_DEFAULT, false, false);
            }
            return settings.GetString(SettingKeys.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_KEY);
        }
        public static void SetDefaultPhotoshopTemplatePath(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_KEY, value);
        }
        
        public static string GetWorkingFolderSuffix(this PersistentSettings settings)
        {
            if (!settings.Keys.Contains(SettingKeys.SETTINGS_WORKING_FOLDER_SUFFIX_KEY))
            {
                settings.SetWithDefault(SettingKeys.SETTINGS_WORKING_FOLDER_SUFFIX_KEY, SettingDefaults.SETTINGS_WORKING_FOLDER_SUFFIX_DEFAULT, false, false);
            }
            return settings.GetString(SettingKeys.SETTINGS_WORKING_FOLDER_SUFFIX_KEY);
        }
        public static void SetWorkingFolderSuffix(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.SETTINGS_WORKING_FOLDER_SUFFIX_KEY, value);
        }
        public static string GetDefaultWorkingFolder(this PersistentSettings settings)
        {
            // Unlike the template getters, a key that holds a value that is not a string is
            // overwritten with the default.
            if (settings.TryGetString(SettingKeys.SETTINGS_WORKING_FOLDER_KEY, out string unc))
            {
                return unc;
            }
            settings.SetWithDefault(SettingKeys.SETTINGS_WORKING_FOLDER_KEY, SettingDefaults.SETTINGS_WORKING_FOLDER_PATH_DEFAULT, false, false);
            return SettingDefaults.SETTINGS_WORKING_FOLDER_PATH_DEFAULT;
        }

        public static string GetLayerNameFilterExpression(this PersistentSettings settings)
        {
            if (settings.TryGetString(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY, out string expression))
            {
                return expression;
            }
            settings.SetWithDefault(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY, SettingDefaults.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_DEFAULT, false, false);
            return SettingDefaults.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_DEFAULT;
        }
        public static void SetLayerNameFilterExpression(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY, value);
        }

        /// <summary>
        /// Only a stored value is clamped to the range
        /// SETTINGS_DPI_DEFAULT_MIN..SETTINGS_DPI_DEFAULT_MAX: a value below MIN returns MIN and
        /// one above MAX returns MAX, while the stored value stays unchanged. The default is
        /// returned without clamping.
        /// </summary>
        public static int GetDefaultDPI(this PersistentSettings settings)
        {
            if (settings.TryGetInteger(SettingKeys.SETTINGS_DPI_KEY, out int dpi))
            {
                if (dpi < SettingDefaults.SETTINGS_DPI_DEFAULT_MIN) return SettingDefaults.SETTINGS_DPI_DEFAULT_MIN;
                else if (dpi > SettingDefaults.SETTINGS_DPI_DEFAULT_MAX) return SettingDefaults.SETTINGS_DPI_DEFAULT_MAX;
                return dpi;
            }
            settings.SetWithDefault(SettingKeys.SETTINGS_DPI_KEY, SettingDefaults.SETTINGS_DPI_DEFAULT, false, false);
            return SettingDefaults.SETTINGS_DPI_DEFAULT;
        }
        public static void SetDefaultDPI(this PersistentSettings settings, int value)
        {
            // The value is stored unchecked, and the range applies only when GetDefaultDPI reads
            // it back.
            settings.SetInteger(SettingKeys.SETTINGS_DPI_KEY, value);
        }

        public static string GetLastUsedPlugInVersion(this PersistentSettings settings)
        {
            // Returns null when the key is missing and, unlike the other getters, writes nothing.
            return settings.GetString(SettingKeys.LAST_USED_PLUGIN_VERSION_KEY, null);
        }
        public static void SetLastUsedPlugInVersion(this PersistentSettings settings, string value)
        {
            settings.SetString(SettingKeys.LAST_USED_PLUGIN_VERSION_KEY, value);
        }

        /// <summary>
        /// Not an extension method. It is a no-op when the folder exists, and any creation error is
        /// logged and swallowed, so callers cannot tell whether the folder now exists.
        /// </summary>
        public static void EnsureDirectoryExists(string directory_path)
        {
            if (!System.IO.Directory.Exists(directory_path))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(directory_path);
                }
                catch (Exception exception)
                {
                    Logging.Logger.Log.Error(exception);
                }
            }
        }

        /// <summary>
        /// Resets by deleting keys and then letting each getter write its default, so the order of
        /// the two steps matters. Keys that DeleteAll does not remove (resolution mode, default
        /// template file path, working folder suffix) keep their values, because their getters see
        /// an existing entry.
        /// </summary>
        public static void ApplyDefaultSettings(this PersistentSettings settings)
        {
            // Must run first: each getter writes its default only when its key is missing or
            // unreadable.
            settings.DeleteAll();
            
            settings.GetDefaultPhotoshopTemplatePath();
            settings.GetDefaultDPI();
            settings.GetDefaultWorkingFolder();
            settings.GetNetworkTimeout();
            settings.GetDefaultTemplateDirectory();
            settings.GetLayerNameFilterExpression();
        }

        /// <summary>
        /// Removes six keys, including the last-used plugin version, which ApplyDefaultSettings()
        /// does not write again.
        /// </summary>
        internal static void DeleteAll(this PersistentSettings settings)
        {
            settings.DeleteItem(SettingKeys.SETTINGS_TEMPLATE_FOLDER_PATH_KEY);
            settings.DeleteItem(SettingKeys.SETTINGS_DPI_KEY);
            settings.DeleteItem(SettingKeys.SETTINGS_WORKING_FOLDER_KEY);
            settings.DeleteItem(SettingKeys.SETTINGS_NETWORK_TIMEOUT_KEY);
            settings.DeleteItem(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY);
            settings.DeleteItem(SettingKeys.LAST_USED_PLUGIN_VERSION_KEY);
        }

        /// <summary>
        /// With force the value always replaces the entry and is hidden if asked. Without force it
        /// is written, and hidden, only when the key does not read as a ResolutionMode. Unlike the
        /// other overloads it does not call SetDefault.
        /// </summary>
        public static void SetWithDefault(this PersistentSettings settings, string key, ResolutionMode value, bool force, bool hide)
        {
            if (force)
            {
                if (settings.Keys.Contains(key))
                {
                    settings.DeleteItem(key);
                }
                settings.SetEnumValue(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
                return;
            }
            if (!settings.TryGetEnumValue(key, out ResolutionMode _))
            {
                settings.SetEnumValue(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
            }
        }
        /// <summary>
        /// Besides storing the value, SetDefault records it as the key's default. Hiding happens
        /// only on the paths that write, so a non-forced call on an existing string changes
        /// nothing, hidden state included.
        /// </summary>
        public static void SetWithDefault(this PersistentSettings settings, string key, string value, bool force, bool hide)
        {
            if (force)
            {
                // The existing entry is deleted before writing, so the new string replaces it
                // whatever it held.
                if (settings.Keys.Contains(key))
                {
                    settings.DeleteItem(key);
                }
                settings.SetString(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
                return;
            }
            if (!settings.TryGetString(key, out string _))
            {
                settings.SetString(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
            }
        }
        /// <summary>
        /// Same rules as the string overload, using the integer accessors, so a key holding a
        /// non-integer is overwritten even without force.
        /// </summary>
        public static void SetWithDefault(this PersistentSettings settings, string key, int value, bool force, bool hide)
        {
            if (force)
            {
                if (settings.Keys.Contains(key))
                {
                    settings.DeleteItem(key);
                }
                settings.SetInteger(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
                return;
            }
            if (!settings.TryGetInteger(key, out int _))
            {
                settings.SetInteger(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
            }
        }
        /// <summary>
        /// Same rules as the string overload, using the double accessors.
        /// </summary>
        public static void SetWithDefault(this PersistentSettings settings, string key, double value, bool force, bool hide)
        {
            if (force)
            {
                if (settings.Keys.Contains(key))
                {
                    settings.DeleteItem(key);
                }
                settings.SetDouble(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
                return;
            }
            if (!settings.TryGetDouble(key, out double _))
            {
                settings.SetDouble(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
            }
        }
        /// <summary>
        /// Same rules as the string overload, using the bool accessors.
        /// </summary>
        public static void SetWithDefault(this PersistentSettings settings, string key, bool value, bool force, bool hide)
        {
            if (force)
            {
                if (settings.Keys.Contains(key))
                {
                    settings.DeleteItem(key);
                }
                settings.SetBool(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
                return;
            }
            if (!settings.TryGetBool(key, out bool _))
            {
                settings.SetBool(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
            }
        }
        /// <summary>
        /// Same rules as the string overload, using the Color accessors.
        /// </summary>
        public static void SetWithDefault(this PersistentSettings settings, string key, System.Drawing.Color value, bool force, bool hide)
        {
            if (force)
            {
                if (settings.Keys.Contains(key))
                {
                    settings.DeleteItem(key);
                }
                settings.SetColor(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
                return;
            }
            if (!settings.TryGetColor(key, out System.Drawing.Color _))
            {
                settings.SetColor(key, value);
                settings.SetDefault(key, value);
                if (hide)
                {
                    settings.HideSettingFromUserInterface(key);
                }
            }
        }

        /// <summary>
        /// Without force, only missing keys are filled in, which keeps any value the user has set.
        /// </summary>
        public static void ApplyDefaultSettings(this PersistentSettings settings, bool force)
        {
            // Each call passes the caller's force flag and never hides the key.
            settings.SetWithDefault(SettingKeys.SETTINGS_TEMPLATE_FOLDER_PATH_KEY, SettingDefaults.SETTINGS_TEMPLATE_FOLDER_PATH_DEFAULT, force, false);
            settings.SetWithDefault(SettingKeys.SETTINGS_WORKING_FOLDER_KEY, SettingDefaults.SETTINGS_WORKING_FOLDER_PATH_DEFAULT, force, false);
            settings.SetWithDefault(SettingKeys.SETTINGS_NETWORK_TIMEOUT_KEY, SettingDefaults.SETTINGS_NETWORK_TIMEOUT_DEFAULT, force, false);
            settings.SetWithDefault(SettingKeys.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY, SettingDefaults.SETTINGS_LAYER_NAME_FILTER_EXPRESSION_DEFAULT, force, false);
            settings.SetWithDefault(SettingKeys.SETTINGS_DPI_KEY, SettingDefaults.SETTINGS_DPI_DEFAULT, force, false);
            settings.SetWithDefault(SettingKeys.SETTINGS_RESOLUTION_MODE_KEY, SettingDefaults.SETTINGS_RESOLUTION_MODE_DEFAULT, force, false);
            settings.SetWithDefault(SettingKeys.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_KEY, SettingDefaults.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_DEFAULT, force, false);
            // GetDefaultTemplateDirectory returns the just-seeded value, so without force the
            // template check runs only while the folder setting still equals its default.
            if (force || settings.GetDefaultTemplateDirectory() == SettingDefaults.SETTINGS_TEMPLATE_FOLDER_PATH_DEFAULT)
            {
                //check for default ps template in the template library
                if (!System.IO.File.Exists(SettingDefaults.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_DEFAULT))
                {
                    //copy the default pstemplate to the settings directory
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(SettingDefaults.SETTINGS_TEMPLATE_FOLDER_PATH_DEFAULT));
                    // The bundled template lives in a Resources folder next to the executing
                    // assembly, and the Uri's LocalPath turns the directory into a plain
                    // file-system path.
                    string default_template_path = System.IO.Path.Combine(new Uri(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).LocalPath, "Resources", "DefaultPSTemplate.psdt");
                    try
                    {
                        System.IO.Directory.CreateDirectory(SettingDefaults.SETTINGS_TEMPLATE_FOLDER_PATH_DEFAULT);
                        // File.Copy is called without overwrite, which matches the File.Exists
                        // check above. Any failure is written to the Rhino command line and not
                        // rethrown.
                        System.IO.File.Copy(default_template_path, SettingDefaults.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_DEFAULT);
                    }
                    catch (Exception exception)
                    {
                        Rhino.RhinoApp.WriteLine(exception.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Overwrites four settings unconditionally with values from the application's Properties
        /// settings. The template folder is created if it is missing, and DPI goes back to its
        /// default.
        /// </summary>
        public static void ApplyBushSettings(this PersistentSettings settings)
        {
            settings.SetPhotoshopTemplateFolderPath(Properties.Settings.Default.BushPSTemplateDirectory);
            settings.SetLayerNameFilterExpression(Properties.Settings.Default.BushLayerNameFilterExpression);
            settings.SetResolutionMode(ResolutionMode.Auto);
            settings.SetDefaultDPI(SettingDefaults.SETTINGS_DPI_DEFAULT);
        }
    }
}
