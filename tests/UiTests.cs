/*
 * These xUnit tests run inside a Rhino host through Host.Run and open the example document afresh
 * in each test. They drive the plug-in's Eto panel and dialogs by taking private controls with
 * Host.Field, invoking private handlers with Host.Call and clicking the underlying WinForms
 * controls. They then assert on the page and layer settings stored in the document. Host.WhenShown
 * callbacks are registered before the action that opens a modal form, so the callback can fill in
 * or close that form and let the action return.
 */
using System;
using System.IO;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.UI;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.UI.Controls;
using TELSAZO.Palette.Views;
using Xunit;
using swf = System.Windows.Forms;

namespace TELSAZO.Palette.Tests
{
    /// <summary>The panel and dialogs on the example document, driven through their native controls.</summary>
    public class UiTests
    {
        /// <summary>
        /// First throws if no page has that name, so a renamed layout in the example fails the test
        /// at this point.
        /// </summary>
        static RhinoPageView Page(RhinoDoc doc, string name) => doc.Views.GetPageViews().First(p => p.PageName == name);
        /// <summary>
        /// The cast holds only while Eto runs on its WinForms backend; any other platform object
        /// makes it throw InvalidCastException.
        /// </summary>
        static swf.DataGridView Native(GridView grid) => (swf.DataGridView)grid.ControlObject;

        /// <summary>
        /// Simulates a left click by calling the grid's protected OnCellMouseClick through
        /// reflection. The grid's CellMouseClick handlers then run as for a real click, without
        /// moving the mouse or needing focus.
        /// </summary>
        static void ClickCell(GridView grid, int row, int column)
        {
            var native = Native(grid);
            // The WinForms constructor takes the column index before the row index, followed by
            // the click position inside the cell.
            var args = new swf.DataGridViewCellMouseEventArgs(column, row, 4, 4, new swf.MouseEventArgs(swf.MouseButtons.Left, 1, 4, 4, 0));
            typeof(swf.DataGridView).GetMethod("OnCellMouseClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(native, new object[] { args });
        }

        /// <summary>
        /// The panel is opened by its class GUID first, so an instance exists for GetPanel to
        /// return for this document.
        /// </summary>
        static EtoMainPanel OpenPanel(RhinoDoc doc)
        {
            Panels.OpenPanel(typeof(EtoMainPanel).GUID);
            return Panels.GetPanel<EtoMainPanel>(doc);
        }

        [Fact]
        public void Main_panel_lists_the_layouts_and_layers_and_a_cell_click_toggles_a_flag() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var panel = OpenPanel(doc);
            var layouts = Host.Field<GridView>(panel, "gvRhinoPageViews");
            Assert.Equal(new[] { "A3 Plan", "A4 Planting" }, layouts.DataStore.Cast<RhinoPageView>().Select(p => p.PageName));
            // The first native column shows the page name of each row.
            Assert.Equal("A3 Plan", Native(layouts).Rows[0].Cells[0].Value);

            // The eligible layers: those holding hatches, on their own or inside a block.
            var layers = Host.Field<GridView>(panel, "gvLayers");
            // Nested layers appear with their parents joined by "::".
            var names = layers.DataStore.Cast<Layer>().Select(l => l.FullPath).ToArray();
            Assert.Equal(new[] { "Annotation", "Architecture::Floors", "Landscape::Paving", "Landscape::Planting" }, names);

            var page = Page(doc, "A3 Plan");
            var paving = doc.Layers.First(l => l.Name == "Paving");
            // This index matches the grid row because names was read from the DataStore in display
            // order.
            var row = Array.IndexOf(names, "Landscape::Paving");
            // Column 2 toggles per-viewport export on the page's active viewport, column 1 toggles
            // its visibility and column 3 sets the export mode.
            ClickCell(layers, row, 2);
            Assert.False(paving.PerViewportExport(page.ActiveViewportID));
            ClickCell(layers, row, 1);
            Assert.False(paving.PerViewportIsVisible(page.ActiveViewportID));
            ClickCell(layers, row, 3);
            Assert.Equal(LayerExportMode.Verbatim, paving.GetExportModeByLayoutId(page.MainViewport.Id));

            // A click on one of several selected rows changes and redraws them all.
            layers.SelectedRows = new[] { 0, row };
            // The cell value objects are kept so NotSame can check by reference that every
            // selected row received new values, not just equal ones.
            var before = new[] { 0, row }.Select(r => Native(layers).Rows[r].Cells[2].Value).ToArray();
            ClickCell(layers, row, 2);
            Assert.NotSame(before[0], Native(layers).Rows[0].Cells[2].Value);
            Assert.NotSame(before[1], Native(layers).Rows[row].Cells[2].Value);

            // "Show all" lists every layer; the search box keeps those whose path matches.
            Host.Call(panel, "LbLayerFilter_Click", null, EventArgs.Empty);
            Assert.Equal(doc.Layers.Count(), layers.DataStore.Count());
            // The wildcard is matched against the full path. It ignores case, because the layer
            // "Planting" matches "plant".
            Host.Field<SearchBoxWithIcon>(panel, "sbxLayerVisibilityFilter").Text = "*::plant*";
            Assert.Equal(new[] { "Planting" }, layers.DataStore.Cast<Layer>().Select(l => l.Name));
        });

        [Fact]
        public void Main_panel_selection_activates_the_layout_and_the_buttons_run_the_command() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var panel = OpenPanel(doc);
            var layouts = Host.Field<GridView>(panel, "gvRhinoPageViews");
            // Selecting row 1 in the grid is enough to make that page the document's active view.
            layouts.SelectRow(1);
            Assert.Same(Page(doc, "A4 Planting"), doc.Views.ActiveView);

            // History returns a function, and that function is read only after the click so it
            // includes the command's output.
            var history = Host.History();
            Host.Field<Button>(panel, "btnProcessBatch").PerformClick();
            // Without a licence, the batch button writes the LicenseNotValid message to the
            // history instead of processing.
            Assert.Contains(Language.strings.LicenseNotValid, history());

            // Unlicensed, the licence link opens the licence manager.
            var title = "";
            // The callback records the title and closes the form, so the modal call below returns.
            Host.WhenShown(Language.strings.Licensing, form => { title = form.Text; form.Close(); });
            Host.Call(panel, "LbLicenseStatus_Click", null, EventArgs.Empty);
            Assert.Contains(Language.strings.Licensing, title);
        });

        [Fact]
        public void Layout_settings_apply_writes_the_page_settings_and_reset_archives_the_composition() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var page = Page(doc, "A4 Planting");
            var dialog = new EtoLayoutSettings(page);
            Host.Field<EnumDropDown<ProcessingMode>>(dialog, "eddProcessingMode").SelectedValue = ProcessingMode.ComposeOnly;
            Host.Field<EnumDropDown<ResolutionMode>>(dialog, "eddResolutionMode").SelectedValue = ResolutionMode.Custom;
            Host.Field<NumericStepper>(dialog, "nsDPI").Value = 300;
            Host.Field<Button>(dialog, "btnApply").PerformClick();
            Assert.Equal(ProcessingMode.ComposeOnly, page.GetProcessingMode());
            Assert.Equal(ResolutionMode.Custom, page.GetResolutionMode());
            Assert.Equal(300, page.GetDPI());
            // 3508 is what 300 dpi gives for a page 297 mm wide: 297 / 25.4 × 300 ≈ 3507.9,
            // rounded.
            Assert.Equal(3508, page.GetPixelWidth());

            // WriteAllText throws DirectoryNotFoundException when the folder is missing, so the
            // working folder is created first.
            Directory.CreateDirectory(doc.GetInferredWorkingFolder());
            File.WriteAllText(page.GetCompositionFilePath(), "psd");
            dialog = new EtoLayoutSettings(page);
            // Reset asks for confirmation under the Warning title. Answering Yes lets it delete
            // the composition file and restore the default 150 dpi.
            Host.WhenShown(Language.strings.Warning, form => Host.Click(form, "Yes"));
            Host.Field<Button>(dialog, "btnReset").PerformClick();
            Assert.False(File.Exists(page.GetCompositionFilePath()));
            Assert.Equal(150, page.GetDPI());
        });

        [Fact]
        public void Layout_settings_reset_restores_the_document_defaults_and_apply_keeps_a_custom_template() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var page = Page(doc, "A4 Planting");
            page.SetResolutionMode(ResolutionMode.Custom);
            page.SetDPI(300);
            var dialog = new EtoLayoutSettings(page);
            var reset = Host.Field<Button>(dialog, "btnReset");
            Assert.True(reset.Enabled);
            reset.PerformClick();
            Assert.Equal((150, ResolutionMode.Auto), (page.GetDPI(), page.GetResolutionMode()));

            // The template sits beside the document, and an empty file is enough for it to be
            // offered.
            var custom = Path.Combine(Path.GetDirectoryName(doc.Path), "Custom.psdt");
            File.WriteAllText(custom, "");
            // The chooser's path box is the combo box with an empty name; typing the path there
            // and pressing Open returns it.
            Host.WhenShown(Language.strings.ChooseCustomTemplateFile, form =>
            {
                Host.Find<swf.ComboBox>(form, "").Text = custom;
                Host.Click(form, "Open");
            });
            var templates = Host.Field<DropDown>(dialog, "ddTemplateFile");
            // Choosing the last entry opens the file chooser, and afterwards the chosen path
            // becomes the selected key.
            templates.SelectedIndex = templates.DataStore.Count() - 1;
            Assert.Equal(custom, templates.SelectedKey);
            Host.Field<Button>(dialog, "btnApply").PerformClick();
            Assert.Equal(custom, page.GetTemplatePath());
        });

        [Fact]
        public void About_box_gives_the_version_the_environment_and_the_licence_status() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var about = new EtoAbout(doc);
            Assert.Equal(ValviNoPlugIn.Instance.AssemblyInformationalVersion, about.Version);
            Assert.Contains("1.0.0", about.Version);
            Assert.Contains(Rhino.Runtime.HostUtils.OperatingSystemProductName, about.ProgramDescription);
            // The machine's free memory, with the Mono note on the next line.
            var memory = System.Text.RegularExpressions.Regex.Match(about.ProgramDescription, Language.strings.AvailableMemory + @": ([\d.]+) GB\r?\n\S");
            Assert.True(memory.Success);
            var free = new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory;
            // 1 << 30 is 1073741824 bytes per GB. A shown 8.0 GB is 8589934592 bytes, which must
            // lie within 20% of the free memory read here, since free memory changes between the
            // two reads.
            Assert.InRange(double.Parse(memory.Groups[1].Value) * (1 << 30), free * 0.8, free * 1.2);
            Assert.Contains(Language.strings.RunningInMono, about.ProgramDescription);
            Assert.Equal(Language.strings.LicenseNotValid, about.License);
        });

        [Fact]
        public void Licence_manager_masks_the_key_and_shows_the_servers_refusal() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            // Without a licence the command opens the manager.
            var title = "";
            Host.WhenShown(Language.strings.Licensing, form => { title = form.Text; form.Close(); });
            // RunScript returns true once the command has run; the callback above has already
            // closed the manager.
            Assert.True(RhinoApp.RunScript("DLPELicenseManager", false));
            Assert.Contains(Language.strings.Licensing, title);

            var manager = new EtoLicenseManager(doc);
            Assert.False(Host.Field<Button>(manager, "btnDeactivate").Visible);
            var key = Host.Field<MaskedTextBox>(manager, "mtbLicenseKey");
            key.Text = "abcd1234efgh5678";
            // The mask upper-cases the input and splits it into four groups of four joined by
            // hyphens.
            Assert.Equal("ABCD-1234-EFGH-5678", key.Text);
            Assert.True(Host.Field<Button>(manager, "btnActivate").Enabled);

            var shown = "";
            // Closes any Message box the activation shows, so the click returns.
            Host.WhenShown(Language.strings.Message, form => { shown = Host.Find<swf.Label>(form)?.Text; form.Close(); });
            Host.Field<Button>(manager, "btnActivate").PerformClick();
            // The server's refusal appears in the manager's message label, and the licence stays
            // invalid afterwards.
            Assert.Contains("refused", Host.Field<Label>(manager, "laMessage").Text);
            Assert.False(Licensing.LicenseSpringLicensing.IsValid);
        });

        [Fact]
        public void Folder_settings_return_the_chosen_folder() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var dialog = new EtoFolderSettings(doc);
            var folders = Host.Field<DropDown>(dialog, "ddExportFolder");
            // The folder browser opens with an empty title. The callback picks its first tree node
            // and confirms.
            Host.WhenShown("", form =>
            {
                var tree = Host.Find<swf.TreeView>(form);
                tree.SelectedNode = tree.Nodes[0];
                Host.Click(form, "OK");
            });
            // Choosing the last entry opens the folder browser.
            folders.SelectedIndex = folders.DataStore.Count() - 1;
            // The folder browser's first folder is the desktop.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), dialog.ExportDirectory);
        });

        [Fact]
        public void An_error_in_a_command_opens_the_support_dialog_which_sends_the_comment() => Host.Run(() =>
        {
            Host.OpenExample();
            // A 32-bit Photoshop is looked up by ProgID, which Mono can't do: the about box fails.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Adobe\Photoshop\140.0")) { }
            try
            {
                var comment = "";
                Host.WhenShown(Language.strings.Support, form =>
                {
                    Host.Find<swf.TextBox>(form).Text = "it broke while opening the about box";
                    comment = Host.Find<swf.TextBox>(form).Text;
                    Host.Click(form, Language.strings.Send);
                });
                // The command fails, so RunScript returns false. The support dialog fills in the
                // comment and is sent before this call returns.
                Assert.False(RhinoApp.RunScript("DLPEAbout", false));
                Assert.Equal("it broke while opening the about box", comment);
            }
            finally
            {
                // Runs even when an assertion fails. It removes the whole Software\Adobe tree so
                // that later tests don't find the key.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"Software\Adobe");
            }
        });
    }
}
