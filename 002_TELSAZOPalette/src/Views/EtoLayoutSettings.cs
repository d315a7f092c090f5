/*
 * Builds a dialog that edits a layout page's template file, resolution mode, DPI and processing
 * mode, reading each value from the page view and writing it back through setter calls on the same
 * page view. The constructor creates the controls and calls RefreshData to fill them from the page
 * view. It lays them out and attaches the event handlers last, so the initial fill does not
 * trigger any handler. Reset reruns RefreshData with the handlers detached and then reattached
 * around it. Apply writes the edited values and closes. The last row of the template dropdown
 * opens a file picker whose choice is added to the list.
 */
#region Using directives

using TELSAZO.Logging;
using TELSAZO.Palette.Common;
using TELSAZO.Palette.Extensions;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DialogResult = Eto.Forms.DialogResult;

#endregion Using directives

namespace TELSAZO.Palette.Views
{
    public class EtoLayoutSettings : Eto.Forms.Dialog<DialogResult>
    {
        private EnumDropDown<ResolutionMode> eddResolutionMode;
        private NumericStepper nsDPI;
        private Eto.Forms.Label lblTemplatePath;
        private Eto.Forms.Label lbCustomResolution;
        /// <summary>
        /// Holds one row per template file plus a trailing Custom row; rows are GenericDataItem
        /// objects keyed by full path, except the Custom row, which is keyed "&lt;CHOOSE&gt;".
        /// </summary>
        private DropDown ddTemplateFile;
        private EnumDropDown<ProcessingMode> eddProcessingMode;
        private Button btnApply;
        private Button btnReset;
        private Button btnTemplate;
        private RhinoDoc doc;
        /// <summary>
        /// Backing list for ddTemplateFile.DataStore; RefreshData clears and refills it, and the
        /// Custom-row handler appends picked files to it, so it must stay the same instance the
        /// dropdown was given.
        /// </summary>
        private List<GenericDataItem> gdiTemplateFileList;

        /// <summary>
        /// Page view whose settings this dialog reads and writes; doc is taken from it in the
        /// constructor.
        /// </summary>
        private RhinoPageView RhinoPageView { get; set; }

        public EtoLayoutSettings(RhinoPageView rpv)
        {
            eddResolutionMode = new EnumDropDown<ResolutionMode>()
            {
                ToolTip = Language.strings.ResolutionModeTip,
            };

            // Whole-number DPI from 1 to 600; UpdateControlVisibility shows it only in Custom
            // resolution mode.
            nsDPI = new NumericStepper()
            {
                DecimalPlaces = 0,
                MinValue = 1,
                MaxValue = 600
            };

            lblTemplatePath = new Eto.Forms.Label() { Text = Language.strings.Template };
            //Template path

            lbCustomResolution = new Eto.Forms.Label() { Text = Language.strings.CustomResolution };

            ddTemplateFile = new DropDown()
            {
                ToolTip = Language.strings.TemplateFileSelection,
                Width= 300,
                // for each item in this dropdown list there will be a Display item which is the template name (basename) and a Value item which is either the fully resolved path to the file or the item and a value all stored in a GenericDataItem class - see Common
                // here we just setup how to pull out the Display and Key string so we can bind those values to our datasource      
                ItemTextBinding = Binding.Property((GenericDataItem r) => Path.GetFileNameWithoutExtension(r.Message)),
                ItemKeyBinding = Binding.Property((GenericDataItem r) => string.Format("{0}", r.Key))
            };
            //list of templates

            eddProcessingMode = new EnumDropDown<ProcessingMode>()
            {
                ToolTip = Language.strings.ProcessingModePrompt,
                SelectedIndex = 0,
                GetText =   EnumMethods.CultureAwareProcessingModeDescription
            };
            //processing options

            btnApply = new Button()
            {
                Text = Language.strings.Apply,
                Width = 130
            };
            btnReset = new Button()
            {
                Text = Language.strings.Reset,
                Width = 130
            };
            btnTemplate = new Button()
            {
                Text = Language.strings.PrepareTemplate,
                Width = 140
            };

            gdiTemplateFileList = new List<GenericDataItem>(); //an empty list

            // The document supplies the active template list and, when it has a path, the default
            // folder for the save dialog.
            doc = rpv.Document;
            RhinoPageView = rpv;

            this.Width = 500;
            // Dialog properties
            Title = Language.strings.LayoutsSettings;
            Icon = Data.AssemblyResource.appicon_eto;

            // Runs before AttachEvents, so setting DataStore, SelectedKey and SelectedValue here
            // does not fire the change handlers.
            RefreshData(false);

            var layout = new DynamicLayout
            {
                DefaultSpacing = new Size(10, 10),
                Padding = new Padding(20)
            };

            eddProcessingMode.SelectedValue = rpv.GetProcessingMode();

            // Two label rows sit above two control rows; the trailing null in each control row
            // adds an empty cell that absorbs spare width so the controls keep their set widths.
            layout.BeginVertical();
            layout.AddRow(lblTemplatePath, new Label() { Text = Language.strings.ResolutionMode });
            layout.AddRow(ddTemplateFile, eddResolutionMode, null);
            layout.AddRow(new Label() { Text = Language.strings.ProcessingModeLabel }, lbCustomResolution);
            layout.AddRow(eddProcessingMode, nsDPI, null);
            layout.EndVertical();
            // A null row acts as vertical filler, pushing the centred button row to the bottom of
            // the dialog.
            layout.AddRow(null);
            layout.BeginCentered();
            layout.AddSeparateRow(btnApply, btnReset, btnTemplate);
            layout.EndCentered();

            Content = layout;

            // Attached only after the controls are filled; see the note on RefreshData above.
            AttachEvents();
        }

        /// <summary>
        /// Reloads every control from the page view and the document's template list. Pass true
        /// when handlers are already attached, as after Reset, so they are detached during the
        /// reload and reattached after it. The constructor passes false because nothing is attached
        /// yet.
        /// </summary>
        private void RefreshData(bool disable_then_reapply_events)
        {
            if (disable_then_reapply_events)
            {
                DetachEvents();
            }
            bool exists = RhinoPageView.GetCompositionFileExists();
            //If the composition file exists, disable the controls as we are operating in "Review" mode.
            ddTemplateFile.Enabled = !exists;
            eddResolutionMode.Enabled = !exists;
            nsDPI.Enabled = !exists;
            // Prepare Template works the opposite way from the other controls: it is enabled only
            // when a composition file exists, matching the early return in BtnTemplate_Click.
            btnTemplate.Enabled = exists;

            // The list is cleared and refilled in place, then handed to the dropdown again,
            // which reads a plain list only when it is assigned.
            gdiTemplateFileList.Clear();

            // Each template path from the document, fetched with the plug-in's network timeout,
            // becomes a List row with the path in both text fields. The key gives the full path
            // and the display shows the bare file name.
            var templates = doc.GetActiveTemplateFileList(ValviNoPlugIn.Instance.Settings.GetNetworkTimeout()).ToList();
            foreach (var x in templates)
            {
                gdiTemplateFileList.Add(new GenericDataItem(GenericDataItem.RowAction.List, x, x, true));
            }

            // The Custom row is always added last; selecting it opens the file picker in
            // DdTemplateFile_SelectedValueChanged, and Apply ignores its key.
            gdiTemplateFileList.Add(new GenericDataItem(GenericDataItem.RowAction.Add, "<CHOOSE>", Language.strings.Custom + "...", true));
            ddTemplateFile.DataStore = gdiTemplateFileList;
            // Selects the row whose key equals the page's stored template path.
            ddTemplateFile.SelectedKey = RhinoPageView.GetTemplatePath();

            nsDPI.Value = RhinoPageView.GetDPI();
            eddProcessingMode.SelectedValue = RhinoPageView.GetProcessingMode();
            eddResolutionMode.SelectedValue = RhinoPageView.GetResolutionMode();
        
            nsDPI.UpdateBindings();
            btnReset.UpdateBindings();
            ddTemplateFile.UpdateBindings();

            // Called directly because the resolution-mode change handler is detached or not yet
            // attached during a reload.
            UpdateControlVisibility();

            if (disable_then_reapply_events)
            {
                AttachEvents();
            }
        }

        /// <summary>
        /// Every handler added here is removed in DetachEvents; callers pair the two calls so no
        /// handler is subscribed twice.
        /// </summary>
        private void AttachEvents()
        {
            btnApply.Click += BtnApply_Click;
            btnReset.Click += BtnReset_Click;

            ddTemplateFile.SelectedValueChanged += DdTemplateFile_SelectedValueChanged;
            btnTemplate.Click += BtnTemplate_Click;

            eddResolutionMode.SelectedValueChanged += EddResolutionMode_SelectedValueChanged;
        }

        private void EddResolutionMode_SelectedValueChanged(object sender, EventArgs e)
        {
            UpdateControlVisibility();
        }

        /// <summary>
        /// Only Auto and Custom are handled; any other resolution mode leaves the DPI stepper and
        /// its label as they were.
        /// </summary>
        private void UpdateControlVisibility()
        {
            switch (eddResolutionMode.SelectedValue)
            {
                case ResolutionMode.Auto:
                    nsDPI.Visible = false;
                    lbCustomResolution.Visible = false;
                    break;
                case ResolutionMode.Custom:
                    nsDPI.Visible = true;
                    lbCustomResolution.Visible = true;
                    break;
            }
        }

        private void DetachEvents()
        {
            btnApply.Click -= BtnApply_Click;
            btnReset.Click -= BtnReset_Click;

            ddTemplateFile.SelectedValueChanged -= DdTemplateFile_SelectedValueChanged;
            btnTemplate.Click -= BtnTemplate_Click;
            eddResolutionMode.SelectedValueChanged -= EddResolutionMode_SelectedValueChanged;
        }

        /// <summary>
        /// Does nothing unless a composition file exists. The save folder defaults to the
        /// document's folder when the document has been saved, and otherwise to the plug-in's
        /// default template folder. After the user picks a .psdt name, the template command runs
        /// with that name and the ID of the layout's main viewport.
        /// </summary>
        private void BtnTemplate_Click(object sender, EventArgs e)
        {
            try
            {
                if (!RhinoPageView.GetCompositionFileExists())
                {
                    return;
                }

                Uri defaultDir = ValviNoPlugIn.Instance.Settings.GetDefaultTemplateDirectoryUri();
                if (doc.Path != null)
                {
                    defaultDir = new Uri(Path.GetDirectoryName(doc.Path));
                }

                var dlg = new SaveFileDialog()
                {
                    CurrentFilter = new Eto.Forms.FileFilter() { Extensions = new[] { ".psdt" }, Name = Language.strings.Template },
                    CurrentFilterIndex = 0,
                    Title = Language.strings.TemplateFile,
                    Directory = defaultDir
                };
                dlg.Filters.Add(new FileFilter(Language.strings.TemplateFile, new[] { ".psdt" }));

                if (dlg.ShowDialog(base.ParentWindow) == DialogResult.Ok)
                {
                    // The file name and the layout's ID are quoted so that paths with spaces reach the
                    // command as single arguments.
                    _ = RhinoApp.RunScript($"_-DLPETemplate \"{dlg.FileName}\"  \"{RhinoPageView.MainViewport.Id}\" _Enter", false);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an invalid folder URI, is handed to the logger, which can
                // offer the user a way to report it.
                Logger.ManageErrorWithUserFeedbackOpportunity(ex, doc);
            }
        }

        /// <summary>
        /// With a composition file: after a Yes confirmation, copies it to a temporary path,
        /// deletes it, restores the default DPI and reloads the controls. A failure such as a
        /// locked file is logged and reported on the command line. Without one: restores both the
        /// default DPI and the default resolution mode. Processing mode is left as stored in both
        /// branches.
        /// </summary>
        private void BtnReset_Click(object sender, EventArgs e)
        {
            var telsazo = ValviNoPlugIn.Instance.DocumentSettings;
            var comp_info = RhinoPageView.GetCompositionFileInfo();

            if (comp_info.Exists)
            {
                if (Dialogs.ShowMessage(Language.strings.FileSupercedeWarning, Language.strings.Warning, ShowMessageButton.YesNo, ShowMessageIcon.Warning) != ShowMessageResult.Yes)
                {
                    return;
                }

                try
                {
                    // GetTempFileName creates an empty file, which is deleted. The copy goes to a
                    // sibling name with the composition file's extension, so the overwrite flag is
                    // needed only if that name already exists.
                    var arch = Path.GetTempFileName();
                    File.Delete(arch);
                    arch = Path.ChangeExtension(arch, comp_info.Extension);
                    comp_info.CopyTo(arch, true);
                    // Removing the file takes the page out of review mode, so the following
                    // RefreshData re-enables the template, resolution and DPI controls.
                    comp_info.Delete();
                    RhinoPageView.SetDPI(telsazo.GetDefaultDPI());
                    RefreshData(true);
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(ex);
                    RhinoApp.WriteLine(Language.strings.FileLockedWarning);
                }
            }
            else
            {
                RhinoPageView.SetDPI(telsazo.GetDefaultDPI());
                //Set the values back to the telsazo defaults
                RhinoPageView.SetResolutionMode(telsazo.GetResolutionMode());
                RefreshData(true);
            }
        }

        /// <summary>
        /// Writes processing mode, resolution mode and DPI from the controls even when they are
        /// disabled or hidden, so in review mode or Auto mode the values currently shown are saved
        /// unchanged.
        /// </summary>
        private void BtnApply_Click(object sender, EventArgs e)
        {
            //set the processing mode
            RhinoPageView.SetProcessingMode(eddProcessingMode.SelectedValue);

            //set the resolution mode
            RhinoPageView.SetResolutionMode(eddResolutionMode.SelectedValue);

            //set the dpi control value
            RhinoPageView.SetDPI((int)nsDPI.Value);


            // No selection clears the stored template path. The Custom row, whose picker was
            // cancelled, keeps the previous path. Any other row stores its key, which is the full
            // file path.
            if (ddTemplateFile.SelectedValue == null)
            {
                RhinoPageView.SetTemplatePath(null);
            }
            else if (ddTemplateFile.SelectedKey.ToString() != "<CHOOSE>")
            {
                RhinoPageView.SetTemplatePath(ddTemplateFile.SelectedKey);
            }

            this.Close();
        }

        /// <summary>
        /// List and Default rows need nothing here because Apply reads the selection. The Add row
        /// opens a file picker. If it is cancelled, the Custom row stays selected and Apply keeps
        /// the old template path.
        /// </summary>
        private void DdTemplateFile_SelectedValueChanged(object sender, EventArgs e)
        {
            var ddl = (DropDown)sender;
            var row = (GenericDataItem)ddl.SelectedValue;

            if (row == null)
            {
                return;
            }

            switch (row.Action)
            {
                case GenericDataItem.RowAction.Default:
                case GenericDataItem.RowAction.List:
                    break;

                case GenericDataItem.RowAction.Add:
                    //Run the OpenFileDialog directly

                    var dlg = new OpenFileDialog()
                    {
                        Title = Language.strings.ChooseCustomTemplateFile
                    };
                    dlg.Filters.Add(new FileFilter(Language.strings.TemplateFile, new[] { ".psdt" }));

                    if (dlg.ShowDialog(base.ParentWindow) == DialogResult.Ok)
                    {
                        bool alreadyListed = false;
                        // Compares keys, which are full paths, so picking a file already in the
                        // list selects the existing row instead of adding a duplicate.
                        foreach (GenericDataItem gdi in gdiTemplateFileList)
                        {
                            if ((string)gdi.Key == dlg.FileName)
                            {
                                alreadyListed = true; //item already exists, no need to add it again
                                break;
                            }
                        }

                        DetachEvents(); //as we don't want the event to loop.

                        if (!alreadyListed)
                        {
                            gdiTemplateFileList.Add(new GenericDataItem(GenericDataItem.RowAction.List, dlg.FileName, dlg.FileName, true));
                        }

                        // Reassigning DataStore makes the dropdown pick up any appended row.
                        // Setting SelectedKey then moves the selection off the Custom row to the
                        // chosen file, and it does so without re-entering this handler because the
                        // events are detached.
                        ddl.DataStore = gdiTemplateFileList;
                        ddl.SelectedKey = dlg.FileName;

                        AttachEvents();
                    }
                    break;
            }

        }
    }
}
