namespace TELSAZO.Palette.Properties
{


    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.6.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ValviNo")]
        public string InformalApplicationName
        {
            get
            {
                return ((string)(this["InformalApplicationName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid RollbarToken
        {
            get
            {
                return ((global::System.Guid)(this["RollbarToken"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/tmp/ValviNo/BushTemplates")]
        public string BushPSTemplateDirectory
        {
            get
            {
                return ((string)(this["BushPSTemplateDirectory"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("HATCH")]
        public string BushLayerNameFilterExpression
        {
            get
            {
                return ((string)(this["BushLayerNameFilterExpression"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RH_")]
        public string RhinoLayerPhotoshopPrefix
        {
            get
            {
                return ((string)(this["RhinoLayerPhotoshopPrefix"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Linework")]
        public string ExportLineworkPsdLayer
        {
            get
            {
                return ((string)(this["ExportLineworkPsdLayer"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("linework.pdf")]
        public string ExportLineworkPdf
        {
            get
            {
                return ((string)(this["ExportLineworkPdf"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Detail Mask")]
        public string ExportDetailMaskPsdLayer
        {
            get
            {
                return ((string)(this["ExportDetailMaskPsdLayer"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("detail-mask.pdf")]
        public string ExportDetailMaskPdf
        {
            get
            {
                return ((string)(this["ExportDetailMaskPdf"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("instructions.json")]
        public string RhinoPhotoshopInstructionFileName
        {
            get
            {
                return ((string)(this["RhinoPhotoshopInstructionFileName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://example.com/valvino")]
        public string ProductURL
        {
            get
            {
                return ((string)(this["ProductURL"]));
            }
        }
    }
}
