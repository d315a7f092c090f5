using Eto.Drawing;
using Eto.Forms;
using TELSAZO.Logging;
using TELSAZO.Palette.Data;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Language;
using Rhino;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using System;

namespace TELSAZO.Palette.Views
{
    /// <summary>
    /// Options page registered with Rhino's options dialog under the "ValviNo" tab; the actual
    /// controls live in the nested EtoOptionsPageControl, created on first request for PageControl.
    /// </summary>
    class EtoPlugInOptions : OptionsDialogPage
    {
        EtoOptionsPageControl m_page_control;

        public EtoPlugInOptions() : base("ValviNo")
        {
        }

        /// <summary>
        /// Called when the tab is activated.
        /// </summary>
        /// <param name="active">
        /// The active parameter is true if the tab is being activated.
        /// The active parameter is false if the tab is being deactivated.
        /// </param>
        public override bool OnActivate(bool active)
        {
            // Before the page control has been built there is nothing to load, so activation is
            // allowed to proceed by returning true.
            return m_page_control == null || m_page_control.OnActivate(active); // pass event on to the user interface
        }

        /// <summary>
        /// Called when the user clicks the ok or apply button in the dialog box. Put code here to
        /// apply and/or save the modified values.
        /// </summary>
        /// <returns></returns>
        public override bool OnApply()
        {
            // With no page control nothing was edited, so apply reports success and the dialog may
            // close.
            return m_page_control == null || m_page_control.OnApply();
        }

        /// <summary>
        /// Called when the user clicks the cancel button in the dialog box. Put code here to
        /// cancel any options modifications.
        /// </summary>
        public override void OnCancel()
        {
            if (m_page_control == null) return;

            m_page_control.OnCancel();
        }

        // The control that serves as the user interface
        public override object PageControl
        {
            // Builds the control lazily on first access and caches it, so every later call to
            // OnActivate, OnApply and OnCancel talks to the same instance.
            get { return m_page_control ?? (m_page_control = new EtoOptionsPageControl()); }
        }

        public override System.Drawing.Image PageImage
        {
            get
            {
                return AssemblyResource.plugin_logo_64x64;
            }
        }
        /// <summary>
        /// Heading row: a label followed by a divider that stretches over the remaining width.
        /// </summary>
        internal class LabelSeparator : Panel
        {
            readonly Label m_label;
            readonly Divider m_divider;

            public string Text
            {
                get { return m_label.Text; }
                set { m_label.Text = value; }
            }

            public Color Color
            {
                get { return m_divider.Color; }
                set { m_divider.Color = value; }
            }

            public LabelSeparator()
            {
                m_label = new Label();
                m_divider = new Divider();
                // On macOS the divider is given an explicit dark grey; elsewhere it keeps the
                // platform default colour.
                if (HostUtils.RunningOnOSX)
                {
                    m_divider.Color = Colors.DarkGray;
                }
                Content = new StackLayout
                {
                    Orientation = Orientation.Horizontal,
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    Spacing = 2,
                    Items =
                    {
                        m_label,
                        new StackLayoutItem(m_divider,true)
                    }
                };
            }
        }


        /// <summary>
        /// Scrollable panel holding the editable options; values are loaded from plug-in settings
        /// on activation and written back only on apply.
        /// </summary>
        class EtoOptionsPageControl : RhinoScrollableDialogPanel
        {
            /// <summary>
            /// Layout widths in pixels shared by every row so the labels and inputs line up in
            /// columns.
            /// </summary>
            readonly int STD_TBX_WIDTH = 300;
            readonly int STD_NS_WIDTH = 100;
            readonly int STD_LBL_WIDTH = 200;
            readonly Padding SEC_PADDING = new Padding( 10,5,0,0 );
            readonly Padding STD_SPC_PADDING = new Padding( 0,20,0,10 );

            FilePicker fpDefaultPhotoshopTemplatePath;
            NumericStepper nsCustomDPI;
            EnumDropDown<ResolutionMode> eddResolutionMode;
            TextBox tbLayerNameFilterExpression;
            TextBox tbWorkingFolderSuffix;
            Label lbPhotoshopDetails;
            Label lbCustomDPI;

            public EtoOptionsPageControl()
              : base(PaddingType.UI)
            {
                lbCustomDPI = new Label { Text = TELSAZO.Palette.Language.strings.DefaultResolution, Width = STD_LBL_WIDTH };
                

                // DecimalPlaces 0 keeps the stepper on whole numbers, which matches the int cast
                // when the value is saved.
                nsCustomDPI = new NumericStepper()
                {
                    Width = STD_NS_WIDTH,
                    MinValue = SettingDefaults.SETTINGS_DPI_DEFAULT_MIN,
                    MaxValue = SettingDefaults.SETTINGS_DPI_DEFAULT_MAX,
                    DecimalPlaces = 0,
                    ToolTip = TELSAZO.Palette.Language.strings.ResolutionTip
                };

                fpDefaultPhotoshopTemplatePath = new FilePicker
                {
                    Title = TELSAZO.Palette.Language.strings.TemplateFolderPath,
                    ToolTip = TELSAZO.Palette.Language.strings.TemplateFolderPathTip,
                    FileAction = Eto.FileAction.OpenFile,
                    Width = STD_TBX_WIDTH,
                    CurrentFilter = new FileFilter { Extensions = new string[] { ".psdt" }, Name = TELSAZO.Palette.Language.strings.TemplateFile }
                };

                eddResolutionMode = new EnumDropDown<ResolutionMode>
                {
                    Width = STD_TBX_WIDTH,
                    ToolTip = TELSAZO.Palette.Language.strings.ResolutionModeTip
                };

                tbLayerNameFilterExpression = new TextBox
                {
                    Width = STD_TBX_WIDTH,
                    ToolTip = TELSAZO.Palette.Language.strings.LayerNameFilterExpressionTip
                };

                // This text box is loaded and saved but never added to the layout, so the user
                // cannot see or edit it here; the stored value only passes through
                // ToAlphanumericString on both load and save.
                tbWorkingFolderSuffix = new TextBox
                {
                    Width = STD_TBX_WIDTH,
                    ToolTip = TELSAZO.Palette.Language.strings.WorkingFolderSuffixTip
                };

                // The status text is read once when the control is built and does not refresh on
                // later activations.
                lbPhotoshopDetails = new Label
                {
                    Text = TELSAZO.Palette.Automation.PhotoshopInterop.ReportPhotoshopStatus()
                };

                var layout = new DynamicLayout { DefaultSpacing = new Size( 0, 10 ) };

                layout.Add( new LabelSeparator { Text = TELSAZO.Palette.Language.strings.GeneralSettings + " v" + ValviNoPlugIn.Instance.AssemblyInformationalVersion, Padding = new Padding( 0, 10, 0, 10 ) } );
                // Named argument with an assignment: this also sets the panel's own Padding to
                // SEC_PADDING, and the section uses that same value.
                layout.BeginVertical( padding: Padding = SEC_PADDING );

                // The trailing null in each row is a flexible spacer that keeps the inputs
                // left-aligned rather than stretched.
                layout.AddRow( new Control[] { new Label { Text = TELSAZO.Palette.Language.strings.ResolutionMode, Width = STD_LBL_WIDTH }, eddResolutionMode, null } );
                layout.AddRow( new Control[] { lbCustomDPI, nsCustomDPI, null } );
                layout.AddRow( new Control [] { new Label { Text = TELSAZO.Palette.Language.strings.TemplateFile, Width = STD_LBL_WIDTH }, fpDefaultPhotoshopTemplatePath, null } );
                layout.AddRow( new Control [] { new Label { Text = TELSAZO.Palette.Language.strings.LayerNameFilterExpression, Width = STD_LBL_WIDTH }, tbLayerNameFilterExpression, null } );


                layout.EndBeginVertical();
                layout.Add( new LabelSeparator { Text = TELSAZO.Palette.Language.strings.PhotoshopInformation ?? "", Padding = new Padding( 0, 10, 0, 10 ) } );
                layout.BeginVertical( padding: Padding = SEC_PADDING );
                layout.AddRow( new Control[] { lbPhotoshopDetails } );
                layout.EndBeginVertical();

                // Null adds a stretching empty row so the sections stay at the top when the page
                // is taller than its content.
                layout.Add(null);

                Content = layout;

                // The handler is attached after construction, so DPI visibility is first set when
                // OnActivate assigns the stored resolution mode.
                eddResolutionMode.SelectedValueChanged += EddResolutionMode_SelectedValueChanged;
            }

            public bool IsValid()
            {
                return true;
            }

            private void EddResolutionMode_SelectedValueChanged( object sender,EventArgs e )
            {
                // The DPI label and stepper are shown only in Custom mode; any other mode leaves
                // visibility unchanged.
                switch ( eddResolutionMode.SelectedValue )
                {
                    case ResolutionMode.Auto:
                        nsCustomDPI.Visible = false;
                        lbCustomDPI.Visible = false;
                        break;
                    case ResolutionMode.Custom:
                        nsCustomDPI.Visible = true;
                        lbCustomDPI.Visible = true;
                        break;
                    default:
                        break;
                }
            }
            
            /// <summary>
            /// Called when the tab is activated.
            /// </summary>
            /// <param name="active">
            /// The active parameter is true if the tab is being activated.
            /// The active parameter is false if the tab is being deactivated.
            /// </param>
            public bool OnActivate( bool active )
            {
                // Leaving the page keeps its edits for OK.
                if (!active) return true;

                var settings = ValviNoPlugIn.Instance.Settings;

                // Controls are refreshed from stored settings on each activation, so unapplied
                // edits from an earlier visit are discarded.
                nsCustomDPI.Value = settings.GetDefaultDPI();
                fpDefaultPhotoshopTemplatePath.FilePath = settings.GetDefaultPhotoshopTemplatePath();
                eddResolutionMode.SelectedValue = settings.GetResolutionMode();
                tbLayerNameFilterExpression.Text = settings.GetLayerNameFilterExpression();
                tbWorkingFolderSuffix.Text = settings.GetWorkingFolderSuffix().ToAlphanumericString();
                
                return true;
            }

            /// <summary>
            /// Called when the user clicks the ok or apply button in the dialog box. Put code here to
            /// apply and/or save the modified values.
            /// </summary>
            /// <returns></returns>
            public bool OnApply()
            {
                if ( IsValid() )
                {
                    var settings = ValviNoPlugIn.Instance.Settings;

                    // Cast is exact because the stepper allows no decimal places and is clamped to
                    // the DPI min/max defaults.
                    settings.SetDefaultDPI( (int)nsCustomDPI.Value );
                    settings.SetLayerNameFilterExpression( tbLayerNameFilterExpression.Text );
                    settings.SetResolutionMode( eddResolutionMode.SelectedValue );
                    settings.SetDefaultPhotoshopTemplatePath( fpDefaultPhotoshopTemplatePath.FilePath );
                    settings.SetWorkingFolderSuffix( tbWorkingFolderSuffix.Text.ToAlphanumericString() );
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Called when the user clicks the cancel button in the dialog box. Put code here to
            /// cancel any options modifications.
            /// </summary>
            public void OnCancel()
            {
            }
        }
    }
}
