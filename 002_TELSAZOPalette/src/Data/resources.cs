/*
 * Loads images, icons and text embedded in the plug-in assembly, and holds the plug-in's fixed
 * default values and settings key names. AssemblyIcons exposes Eto icons that are loaded again on
 * every property read. AssemblyResource builds each resource name as the base namespace, a dot and
 * the file name, and caches the banner, logo and app icon in static fields after their first load.
 * SettingDefaults and SettingKeys only hold constant values.
 */
using Eto.Drawing;
using Rhino.UI;
using System;
using System.IO;
using System.Reflection;

namespace TELSAZO.Palette.Data
{
    /// <summary>
    /// Each getter calls the loader again, so every read creates a new Icon object.
    /// </summary>
    public static class AssemblyIcons
    {
        public static Icon LayerExportModeHatchIcon
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("layer-export-mode-hatch-16.png", new Size(16, 16)); }
        }
        public static Icon LayerExportModeHatchDisabledIcon
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("layer-export-mode-hatch-disabled-16.png", new Size(16, 16)); }
        }
        public static Icon LayerExportModeVerbatimOnIcon
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("layer-export-mode-verbatim-on-16.png", new Size(16, 16)); }
        }
        public static Icon LayerExportModeVerbatimOnDisabledIcon
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("layer-export-mode-verbatim-on-disabled-16.png", new Size(16, 16)); }
        }
        public static Icon LayerExportModeVerbatimOffIcon
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("layer-export-mode-verbatim-off-16.png", new Size(16, 16)); }
        }
        public static Icon LayerExportModeVerbatimOffDisabledIcon
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("layer-export-mode-verbatim-off-disabled-16.png", new Size(16, 16)); }
        }
        public static Icon LightbulbOn
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("light-bulb-on-16.png", new Size(16, 16)); }
        }
        public static Icon LightBulbGreenOn
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("light-bulb-green-on-16.png", new Size(16, 16)); }
        }
        public static Icon LightbulbPartialOnOff
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("light-bulb-partial-on-off-16.png", new Size(16, 16)); }
        }
        public static Icon LightbulbOff
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("light-bulb-off-16.png", new Size(16, 16)); }
        }

        public static Icon MissingFile
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("missing-file-icon.png", new Size(16, 16)); }
        }

        public static Icon CompositionFile
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("composition-file-icon.png", new Size(16, 16)); }
        }

        public static Icon BitmapFile
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("composition-file-icon.png", new Size(16, 16)); }
        }



        public static Icon MagnifyingGlassLight
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("search-light-16.png", new Size(16, 16)); }
        }

        public static Icon CrossLight
        {
            get { return AssemblyResource.LoadAssemblyResourceImageIcon("cross-light-16.png", new Size(16, 16)); }
        }
    }

    internal static class AssemblyResource
    {
        /// <summary>
        /// A resource named "panel-banner.png" is looked up as
        /// "TELSAZO.Palette.Resources.panel-banner.png"; the manifest name must match exactly for
        /// the resource to be found.
        /// </summary>
        private static readonly string EMBEDDED_RESOURCE_BASE_PATH = "TELSAZO.Palette.Resources";

        /// <summary>
        /// Loaded on first read and reused afterwards; the logo, app icon and their Eto versions
        /// below follow the same pattern.
        /// </summary>
        static Eto.Drawing.Image _panel_banner;
        internal static Eto.Drawing.Image panel_banner
        {
            get
            {
                if (_panel_banner is null)
                {
                    _panel_banner = LoadAssemblyResourceEtoImage("panel-banner.png");
                }

                return _panel_banner;
            }
        }


        static System.Drawing.Image _plugin_logo_64x64;
        internal static System.Drawing.Image plugin_logo_64x64
        {
            get
            {
                if (_plugin_logo_64x64 is null)
                {
                    _plugin_logo_64x64 = LoadAssemblyResourceImage("plugin-logo-64x64.png");
                }

                return _plugin_logo_64x64;
            }
        }


        /// <summary>
        /// Not cached: each read opens the resource stream and reads the whole RTF text again.
        /// </summary>
        internal static string eula
        {
            get { return LoadAssemblyResourceString("eula.rtf"); }
        }


        static System.Drawing.Icon _appicon;
        internal static System.Drawing.Icon appicon
        {
            get
            {
                if (_appicon is null)
                {
                    _appicon = LoadAssemblyResourceIcon("appicon.ico");
                }

                return _appicon;
            }
        }


        /// <summary>
        /// Loaded from the same appicon.ico as appicon but through a separate System.Drawing.Icon,
        /// then converted with the Rhino.UI ToEto extension and cached on its own.
        /// </summary>
        static Eto.Drawing.Icon _appicon_eto;
        internal static Eto.Drawing.Icon appicon_eto
        {
            get
            {
                if (_appicon_eto is null)
                {                
                    _appicon_eto = LoadAssemblyResourceIcon("appicon.ico").ToEto();
                }

                return _appicon_eto;
            }
        }


        /// <summary>
        /// Same file as plugin_logo_64x64 but loaded as an Eto image, so the two caches hold
        /// independent objects.
        /// </summary>
        static Eto.Drawing.Image _plugin_logo_64x64_eto;
        internal static Eto.Drawing.Image plugin_logo_64x64_eto
        {
            get
            {
                if (_plugin_logo_64x64_eto is null)
                {
                    _plugin_logo_64x64_eto = LoadAssemblyResourceEtoImage("plugin-logo-64x64.png");
                }

                return _plugin_logo_64x64_eto;
            }
        }


        /// <summary>
        /// If the resource name does not match, the stream is null and the call fails instead of
        /// returning an empty image. The stream stays open, as the image needs it for its lifetime.
        /// </summary>
        internal static System.Drawing.Image LoadAssemblyResourceImage(string resource_name)
        {
            var path = $"{EMBEDDED_RESOURCE_BASE_PATH}.{resource_name}";
            System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path);
            return System.Drawing.Image.FromStream(stream);
        }


        /// <summary>
        /// Eto's Bitmap.FromResource resolves the full manifest name inside the executing assembly,
        /// which is this plug-in's own assembly.
        /// </summary>
        internal static Image LoadAssemblyResourceEtoImage(string resource_name)
        {
            return Bitmap.FromResource($"{EMBEDDED_RESOURCE_BASE_PATH}.{resource_name}", Assembly.GetExecutingAssembly());
        }


        internal static Icon LoadAssemblyResourceImageIcon(string resource_name, Size size)
        {
            return Icon.FromResource($"{EMBEDDED_RESOURCE_BASE_PATH}.{resource_name}", Assembly.GetExecutingAssembly());
        }


        /// <summary>
        /// The using block disposes the stream once the Icon constructor returns.
        /// </summary>
        public static System.Drawing.Icon LoadAssemblyResourceIcon(string resource_name)
        {
            var path = $"{EMBEDDED_RESOURCE_BASE_PATH}.{resource_name}";
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            using (System.IO.Stream stream = asm.GetManifestResourceStream(path))
            {
                return new System.Drawing.Icon(stream);
            }
        }


        /// <summary>
        /// StreamReader detects a byte-order mark and otherwise decodes as UTF-8. A missing
        /// resource gives a null stream, and the StreamReader constructor then throws
        /// ArgumentNullException.
        /// </summary>
        internal static string LoadAssemblyResourceString(string resource_name)
        {
            var path = $"{EMBEDDED_RESOURCE_BASE_PATH}.{resource_name}";
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
            using (System.IO.StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    class SettingDefaults
    {
        /// <summary>
        /// Colours used to mark fields as warning, disabled or active. COLOUR_ACTIVE comes from the
        /// system control background, so it follows the platform's theme.
        /// </summary>
        static internal Eto.Drawing.Color COLOUR_WARNING => Eto.Drawing.Colors.Red;
        static internal Eto.Drawing.Color COLOUR_DISABLED => Eto.Drawing.Colors.LightYellow;
        static internal Eto.Drawing.Color COLOUR_ACTIVE => Eto.Drawing.SystemColors.ControlBackground;

        /// <summary>
        /// The placeholder, textbox filter and regular expression all describe a 19-character key
        /// made of four groups of four separated by hyphens. The pattern accepts only uppercase
        /// letters and digits: "AB12-CD34-EF56-GH78" matches, but "ab12-cd34-ef56-gh78" does not.
        /// </summary>
        static internal string PRODUCT_KEY_PLACEHOLDER_TEXT => "____-____-____-____";
        static internal string PRODUCT_KEY_TEXTBOX_FILTER => @">AAAA\-AAAA\-AAAA\-AAAA";
        static internal string PRODUCT_KEY_PATTERN => @"^[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$";

        /// <summary>
        /// Evaluated on each read under the current user's application data folder, so the result
        /// differs per user account.
        /// </summary>
        static internal string SETTINGS_TEMPLATE_FOLDER_PATH_DEFAULT => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorvaRel", "ValviNo", "Templates");
        /// <summary>
        /// The default template file sits directly inside the default template folder.
        /// </summary>
        static internal string SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_DEFAULT => Path.Combine(SETTINGS_TEMPLATE_FOLDER_PATH_DEFAULT, "DefaultPSTemplate.psdt");


        /// <summary>
        /// Unlike the neighbouring defaults, this is a field initialised once rather than a
        /// property evaluated on each read.
        /// </summary>
        static internal bool SETTINGS_WORKING_FOLDER_AUTO_DEFAULT = true;
        static internal string SETTINGS_WORKING_FOLDER_SUFFIX_DEFAULT => "valvino";
        /// <summary>
        /// The DPI default of 150 lies inside the allowed range of 50 to 1200 given by the MIN and
        /// MAX values.
        /// </summary>
        static internal int SETTINGS_DPI_DEFAULT => 150;
        static internal int SETTINGS_DPI_DEFAULT_MIN => 50;
        static internal int SETTINGS_DPI_DEFAULT_MAX => 1200;
        static internal string SETTINGS_WORKING_FOLDER_PATH_DEFAULT => string.Empty;

        static internal string SETTINGS_LAYER_NAME_FILTER_EXPRESSION_DEFAULT => string.Empty;

        static internal int SETTINGS_NETWORK_TIMEOUT_DEFAULT => 100;
        /// <summary>
        /// Both the resolution mode and the working-folder mode default to Auto.
        /// </summary>
        static internal ResolutionMode SETTINGS_RESOLUTION_MODE_DEFAULT => ResolutionMode.Auto;
        static internal WorkingFolderMode SETTINGS_WORKING_FOLDER_MODE_DEFAULT => WorkingFolderMode.Auto;

        static internal string HATCH_LAYER_TWIN_SUFFIX => "ILLUSTRATIVE";
        static internal string HATCH_LAYER_SUFFIX => "HATCH";
        static internal string SEPARATOR => "_";
    }

    /// <summary>
    /// Names under which settings are stored. Some are static fields and others are
    /// expression-bodied properties, but each one yields the string shown.
    /// </summary>
    class SettingKeys
    {
        static internal string SETTINGS_UPDATE_MODE_KEY = "UpdateMode";
        static internal string SETTINGS_UPDATE_LOCATION_KEY = "UpdateLocation";
        static internal string SETTINGS_UPDATE_OVERRIDE_KEY = "UpdateOverride";

        static internal string EULA_ACCEPTANCE_KEY => "EULAAcceptanceMetadata";
        static internal string LAST_USED_PLUGIN_VERSION_KEY => "LastUsedPlugInVersion";
        static internal string SETTINGS_TEMPLATE_FOLDER_PATH_KEY => "TemplateFolderPath";
        static internal string SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_KEY => "DefaultTemplateFilePath";
        static internal string SETTINGS_DPI_KEY => "DPI";
        static internal string SETTINGS_WORKING_FOLDER_AUTO_KEY => "WorkingFolderAuto";
        static internal string SETTINGS_WORKING_FOLDER_KEY => "WorkingFolder";
        static internal string SETTINGS_WORKING_FOLDER_SUFFIX_KEY => "WorkingFolderSuffix";
        static internal string SETTINGS_LAYER_NAME_FILTER_EXPRESSION_KEY => "LayerNameFilterExpression";
        static internal string SETTINGS_WORKING_FOLDER_MODE_KEY = "WorkingFolderMode";

        /// <summary>
        /// These two keys use a lowercase, prefixed form, unlike the settings keys above.
        /// </summary>
        static internal string LAYER_EXPORT_MODE_KEY = "telsazo_palette_layer_export_mode";
        static internal string PER_VIEWPORT_EXPORT_PARTIAL_KEY = "telsazo_palette_export_vp";

        static internal string SETTINGS_NETWORK_TIMEOUT_KEY => "NetworkTimeout";
        static internal string SETTINGS_RESOLUTION_MODE_KEY => "ResolutionMode";
    }
}
