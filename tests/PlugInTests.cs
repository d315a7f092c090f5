/*
 * Exercises the plug-in end to end inside a running host: loading and shutdown, the settings
 * stored with a document, the licensed commands, the PDF exports and background job queue, the
 * EULA prompt and the two settings pages. Each body runs through Host.Run, and most start from the
 * example document that Host.OpenExample opens. Results are read from command history captured by
 * Host.History, from the status bar and from files written beside the document. Private members
 * are reached by their names as strings through Host.Call and Host.Field, so renaming them breaks
 * these facts without a compile error.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.PlugIns;
using Rhino.UI;
using TELSAZO.Palette.Automation;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Views;
using Xunit;

namespace TELSAZO.Palette.Tests
{
    /// <summary>
    /// Every fact reaches the plug-in through its single shared instance rather than constructing
    /// one.
    /// </summary>
    public class PlugInTests
    {
        /// <summary>
        /// Shorthand for the loaded plug-in singleton that all facts here act on.
        /// </summary>
        static ValviNoPlugIn Plugin => ValviNoPlugIn.Instance;
        /// <summary>
        /// Finds a layout by its page name; First throws InvalidOperationException when no page has
        /// that name, so a renamed layout in the example fails here.
        /// </summary>
        static RhinoPageView Page(RhinoDoc doc, string name) => doc.Views.GetPageViews().First(p => p.PageName == name);

        [Fact]
        public void Load_applies_defaults_records_the_version_and_opens_the_panel_on_idle() => Host.Run(() =>
        {
            // No toolbar file exists after the initial load, while the reload below leaves one in
            // place.
            Assert.False(File.Exists(Host.StaleToolbar));
            // The version recorded on load is the assembly's informational version string.
            Assert.Equal(Plugin.AssemblyInformationalVersion, Plugin.Settings.GetLastUsedPlugInVersion());
            Assert.Contains("TemplateFolderPath", Plugin.Settings.Keys);
            // The plug-in is set to load on demand rather than at startup.
            Assert.Equal(PlugInLoadTime.WhenNeeded, Plugin.LoadTime);

            // A clean shutdown and the next load of the same version keep the toolbar file.
            Host.Call(Plugin, "OnShutdown");
            File.WriteAllText(Host.StaleToolbar, "toolbar");
            // OnLoad takes one argument, and a null there is accepted without throwing.
            Host.Call(Plugin, "OnLoad", new object[] { null });
            Assert.True(File.Exists(Host.StaleToolbar));

            // The first idle after loading opens the panel (for the document active then).
            Host.OpenExample();
            // The panel is opened from the idle event, so without raising it the next assertion
            // would still see the panel closed.
            RhinoApp.RaiseIdle();
            // The panel is identified by the GUID of its Eto panel type.
            Assert.True(Panels.IsPanelVisible(typeof(EtoMainPanel).GUID));
        });

        [Fact]
        public void Document_settings_are_saved_with_the_document_cleared_on_close_and_read_back() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            // The DPI goes into the plug-in's document settings, which are what gets written with
            // the file.
            doc.SetDefaultDPI(300);
            // A chosen folder is used from then on, also after the document was set to Auto.
            doc.SetWorkingFolder(null);
            doc.SetWorkingFolder("/tmp/valvino-work");
            // The chosen path comes back exactly as set.
            Assert.Equal("/tmp/valvino-work", doc.GetInferredWorkingFolder());
            Assert.True(doc.Save());
            var path = doc.Path;
            // Disposing the document empties the in-memory document settings, so the values seen
            // after reopening can only come from the saved file.
            doc.Dispose();
            Assert.Equal(0, Plugin.DocumentSettings.Count);

            var reopened = RhinoDoc.Open(path, out _);
            // The plug-in's DocumentSettings now hold the reopened document's values.
            Assert.Equal(300, Plugin.DocumentSettings.GetDefaultDPI());
            Assert.Equal("/tmp/valvino-work", reopened.GetWorkingFolder());
        });

        [Fact]
        public void Document_settings_of_another_chunk_version_or_an_import_are_ignored_and_a_bad_mode_is_repaired() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            doc.SetDefaultDPI(300);
            // Stores a mode name that is not among the ResolutionMode values, so the saved chunk
            // carries an invalid mode.
            Plugin.DocumentSettings.Set(Data.SettingKeys.SETTINGS_RESOLUTION_MODE_KEY, "Sharpest");
            doc.Save();
            var path = doc.Path;
            doc.Dispose();

            // The saved file is JSON here, and the plug-in's chunk lies Base64-encoded under
            // PlugInData, keyed by the plug-in name; its first byte is the chunk version.
            var json = JObject.Parse(File.ReadAllText(path));
            var data = Convert.FromBase64String((string)json["PlugInData"]["TELSAZO.Palette"]);
            // Opening and closing again shows that closing clears the settings whatever the file
            // held.
            RhinoDoc.Open(path, out _).Dispose();
            Assert.Equal(0, Plugin.DocumentSettings.Count);

            // The bad mode came back with the document and was repaired on open.
            var reopened = RhinoDoc.Open(path, out _);
            // The unknown mode read from the file is turned into Auto when the document opens.
            Assert.Equal(ResolutionMode.Auto, Plugin.DocumentSettings.GetEnumValue<ResolutionMode>(Data.SettingKeys.SETTINGS_RESOLUTION_MODE_KEY));
            reopened.Dispose();

            data[0] = 2; // chunk version 2.0
            json["PlugInData"]["TELSAZO.Palette"] = Convert.ToBase64String(data);
            File.WriteAllText(path, json.ToString());
            // With chunk version 2 the settings are not read, so the DPI falls back to its default
            // of 150 instead of the saved 300.
            RhinoDoc.Open(path, out _);
            Assert.Equal(150, Plugin.DocumentSettings.GetDefaultDPI());

            // BinaryArchiveReader has no public constructor; the first non-public instance
            // constructor is taken and given a stream over the edited bytes.
            var reader = typeof(Rhino.FileIO.BinaryArchiveReader).GetConstructors(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)[0];
            // Version 1 makes the chunk readable again, so only the import flag below can keep the
            // saved 300 out.
            data[0] = 1;
            // ReadDocument is called directly on the active document with ImportMode set, as
            // happens when the file is imported rather than opened.
            Host.Call(Plugin, "ReadDocument", RhinoDoc.ActiveDoc, reader.Invoke(new object[] { new MemoryStream(data) }), new Rhino.FileIO.FileReadOptions { ImportMode = true });
            Assert.Equal(150, Plugin.DocumentSettings.GetDefaultDPI());
        });

        [Fact]
        public void Licensed_commands_answer_with_the_licence_message() => Host.Run(() =>
        {
            Host.OpenExample();
            // These three commands are run without Host.Licensed, unlike the licensed runs further
            // down.
            foreach (var name in new[] { "DLPEUpdateAsync", "DLPETemplate", "DLPEApplyBushSettings" })
            {
                // A new history capture is taken before each command.
                var history = Host.History();
                // The underscore and hyphen run the scripted form of the command and _Enter ends
                // its prompts; RunScript returns false because the command does not succeed.
                Assert.False(RhinoApp.RunScript($"_-{name} _Enter", false));
                Assert.Contains(Language.strings.LicenseNotValid, history());
            }
        });

        [Fact]
        public void UpdateAsync_batch_exports_the_layers_and_queues_the_full_layouts() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var history = Host.History();
            // Host.Licensed returns the command's Result, where RunScript returns only a bool.
            Assert.Equal(Result.Success, Host.Licensed("DLPEUpdateAsync", RunMode.Scripted, "_Mode=Batch _Enter"));

            var working = doc.GetInferredWorkingFolder();
            // With no folder chosen, the working folder sits beside the document and is named
            // after it with a _valvino suffix: Example gives Example_valvino.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(doc.Path), "Example_valvino"), working);
            // Planting is looked up once so its per-layer PDF can be named in each layout folder.
            var planting = doc.Layers.First(l => l.Name == "Planting");
            foreach (var layout in new[] { "A3 Plan", "A4 Planting" })
            {
                // Each layout gets its own subfolder of the working folder, named after the
                // layout.
                var folder = Path.Combine(working, layout);
                // PDF literal strings escape parentheses as \( and \); Lines undoes that so the
                // patterns below can match the detail labels.
                string Lines(string file) => File.ReadAllText(Path.Combine(folder, file)).Replace("\\(", "(").Replace("\\)", ")");
                int Count(string file, string pattern) => Regex.Matches(Lines(file), pattern).Count;
                var rows = JObject.Parse(File.ReadAllText(Path.Combine(folder, "instructions.json")))["MappingRows"];
                // The instructions file holds one mapping row for each layer that is not deleted,
                // plus two more rows.
                Assert.Equal(2 + doc.Layers.Count(l => !l.IsDeleted), rows.Count());
                // The linework export is a real PDF, starting with the %PDF header.
                Assert.StartsWith("%PDF", Lines("linework.pdf"));
                // Both trees stand in every detail.
                foreach (var detail in Page(doc, layout).GetDetailViews().Select(d => d.Viewport.Name))
                {
                    // Each detail shows both tree instances on the Planting layer, so the linework
                    // lists two InstanceReference entries per detail.
                    Assert.Equal(2, Count("linework.pdf", $@"InstanceReference on Landscape::Planting \(detail {detail}\)"));
                    // The hatches inside the tree block go into the Planting layer's own PDF,
                    // again two per detail.
                    Assert.Equal(2, Count(planting.GetUniqueLayerFilePath(folder), $@"Hatch on [^(]*\(detail {detail}\)"));
                }
                // Hatches drawn on the page itself land in detail-mask.pdf, labelled (page)
                // instead of with a detail name.
                Assert.Matches(@"Hatch on [^(]*\(page\)", Lines("detail-mask.pdf"));
            }
            // The block itself is left as it was.
            Assert.Equal(-5, doc.InstanceDefinitions.Find("Tree").Object(0).Geometry.GetBoundingBox(false).Min.X);
            // Only the Full layout is composited; the job ends in the library's error path.
            Assert.Single(history().Split('\n'), l => l.StartsWith(Language.strings.Enqueuing));
            // The job runs in the background, so the history is polled through Host.Pump until the
            // finished message appears.
            Assert.True(Host.Pump(() => history().Contains(Language.strings.FinishedBackgroundProcessing)));
            // The error text shows the queued job reached the Photoshop automation step and failed
            // there.
            Assert.Contains("Error automating Photoshop", history());
        });

        [Fact]
        public void UpdateAsync_single_needs_a_layout_and_exports_only_the_listed_layers() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            // A model view is made active, so single mode has no layout to export and fails.
            doc.Views.ActiveView = doc.Views.Find("Top", false);
            Assert.Equal(Result.Failure, Host.Licensed("DLPEUpdateAsync", RunMode.Scripted, "_Mode=Single _Enter"));

            var page = Page(doc, "A4 Planting");
            doc.Views.ActiveView = page;
            var planting = doc.Layers.First(l => l.Name == "Planting");
            // Verbatim is set for this layout only, so Planting is counted as a verbatim layer in
            // the export below.
            planting.SetExportModeByLayoutId(page.MainViewport.Id, LayerExportMode.Verbatim);
            var history = Host.History();
            // _LayerIndexList names the layers to export by index; Floors is not listed, so its
            // PDF must not appear.
            Assert.Equal(Result.Success, Host.Licensed("DLPEUpdateAsync", RunMode.Scripted, $"_Mode=Single _Override=Full _LayerIndexList {planting.Index} _Enter"));
            Assert.True(File.Exists(planting.GetUniqueLayerFilePath(page.GetInferredPdfExportFolder())));
            Assert.False(File.Exists(doc.Layers.First(l => l.Name == "Floors").GetUniqueLayerFilePath(page.GetInferredPdfExportFolder())));
            // The linework and the verbatim layer.
            Assert.Equal(string.Format(Language.strings.ExportStatisticsMessage, 2, 0), StatusBar.MessagePane);
            // The history names the layout whose local graphic job was queued.
            Assert.Contains(string.Format(Language.strings.X_EnqueuedLocalGraphicJob, "A4 Planting"), history());

            // An export that throws leaves neither the export flag nor the Exporting status behind.
            Directory.Delete(page.GetInferredPdfExportFolder(), true);
            // A plain file now stands where the export folder should be, so creating the folder
            // fails and the command throws out of Host.Licensed.
            File.WriteAllText(page.GetInferredPdfExportFolder(), "in the way");
            Assert.ThrowsAny<Exception>(() => Host.Licensed("DLPEUpdateAsync", RunMode.Scripted, "_Mode=Single _Override=PdfExportOnly _Enter"));
            // Both checks run after the throw: clearing the flag and the status has to happen on
            // the failing path too.
            Assert.False(Plugin.ProcessingFileExports);
            Assert.Equal(ProcessingStatus.Idle, page.GetProcessingStatus());
        });

        [Fact]
        public void UpdateAsync_has_an_unsaved_document_saved_first() => Host.Run(() =>
        {
            Host.OpenExample();
            // RhinoDoc.Create(null) makes a new document that has no path yet.
            var doc = RhinoDoc.Create(null);
            // Until it is saved, the document has no working folder of its own.
            Assert.Null(doc.GetInferredWorkingFolder());
            // A fresh file name under Host.Settings keeps repeated runs from meeting an existing
            // file.
            var path = Path.Combine(Host.Settings, Guid.NewGuid().ToString("N") + ".3dm");
            // Handlers are registered before the command runs: the save prompt is answered Yes,
            // and the file dialog that follows gets the target path typed into its combo box.
            Host.WhenShown(Language.strings.SaveDocument, box =>
            {
                Host.WhenShown("Save", dialog =>
                {
                    Host.Find<System.Windows.Forms.ComboBox>(dialog, "").Text = path;
                    Host.Click(dialog, "Save");
                }, except: Language.strings.SaveDocument);
                Host.Click(box, "Yes");
            });
            Assert.Equal(Result.Success, Host.Licensed("DLPEUpdateAsync", RunMode.Scripted, "_Mode=Batch _Enter"));
            // The command saved the document to the path typed into the dialog.
            Assert.Equal(path, doc.Path);
            // Once saved, the document has a working folder, and the batch run created it.
            Assert.True(Directory.Exists(doc.GetInferredWorkingFolder()));
        });

        [Fact]
        public void UpdateAsync_single_exports_page_hatches_and_each_hatch_layer_once_or_only_the_filtered_ones() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var page = Page(doc, "A3 Plan");
            var folder = page.GetInferredPdfExportFolder();
            // Gives the per-layer PDF path of a named layer inside this layout's export folder.
            string Pdf(string name) => doc.Layers.First(l => l.Name == name).GetUniqueLayerFilePath(folder);
            var walls = doc.Objects.FindByLayer(doc.Layers.First(l => l.Name == "Walls"))[0];
            var paving = doc.Objects.FindByLayer(doc.Layers.First(l => l.Name == "Paving"))[0];
            // One object is hidden and another locked before the export, which must restore both
            // states afterwards.
            doc.Objects.Hide(walls, true);
            doc.Objects.Lock(paving, true);
            Assert.Equal(Result.Success, Host.Licensed("DLPEUpdateAsync", RunMode.Scripted, "_Mode=Single _Override=PdfExportOnly _Enter"));
            // Hidden and locked objects are hidden and locked again, and only they are.
            Assert.Equal(new[] { walls.Id }, doc.Objects.Where(o => o.IsHidden).Select(o => o.Id));
            Assert.Equal(new[] { paving.Id }, doc.Objects.Where(o => o.IsLocked).Select(o => o.Id));
            // The Annotation hatch lies on the page itself.
            Assert.True(File.Exists(Pdf("Annotation")));
            // The linework and the four hatch layers, each once.
            Assert.Equal(string.Format(Language.strings.ExportStatisticsMessage, 5, 0), StatusBar.MessagePane);

            // Removing the folder makes sure the files checked next come only from the filtered
            // run.
            Directory.Delete(folder, true);
            // The document filter keeps only the hatch layers whose full path ends in Paving.
            Plugin.DocumentSettings.SetLayerNameFilterExpression("Paving");
            Assert.Equal(Result.Success, Host.Licensed("DLPEUpdateAsync", RunMode.Scripted, "_Mode=Single _Override=PdfExportOnly _Enter"));
            Assert.True(File.Exists(Pdf("Paving")));
            Assert.False(File.Exists(Pdf("Floors")));
            // Two exports now: the linework and Paving.
            Assert.Equal(string.Format(Language.strings.ExportStatisticsMessage, 2, 0), StatusBar.MessagePane);
        });

        [Fact]
        public void Template_scripted_queues_a_prepare_template_job_for_the_composition() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var page = Page(doc, "A3 Plan");
            var target = Path.Combine(Path.GetDirectoryName(doc.Path), "Saved.psdt");
            // The words give the target template path, then the layout's main viewport id, both
            // quoted.
            var words = $"\"{target}\" \"{page.MainViewport.Id}\" _Enter";
            // Fails while the layout has no composition file yet.
            Assert.Equal(Result.Failure, Host.Licensed("DLPETemplate", RunMode.Scripted, words));

            Directory.CreateDirectory(doc.GetInferredWorkingFolder());
            // An empty file is enough for the composition to count as present.
            File.WriteAllText(page.GetCompositionFilePath(), string.Empty);
            // The template comes from the layout named by the id, not from the active one.
            doc.Views.ActiveView = Page(doc, "A4 Planting");
            var history = Host.History();
            Assert.Equal(Result.Success, Host.Licensed("DLPETemplate", RunMode.Scripted, words));
            // The queued job refers to the composition file of the layout named by the id.
            Assert.Contains(page.GetCompositionFilePath(), history());
            Assert.True(Host.Pump(() => history().Contains(Language.strings.FinishedBackgroundProcessing)));
        });

        [Fact]
        public void Background_queue_skips_a_waiting_duplicate_runs_its_jobs_and_reports_progress() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var page = Page(doc, "A3 Plan");
            var history = Host.History();
            // The same job is already waiting for the worker.
            Host.Field<System.Collections.Generic.Queue<QueueJob>>(Plugin, "_background_job_queue").Enqueue(new QueueJob
            {
                Action = QueueJob.JobType.UpdatePhotoshop, InstanceId = doc.RuntimeSerialNumber, ViewportId = page.MainViewport.Id,
                RuntimeSerialNumber = doc.RuntimeSerialNumber, TemplateFilePath = page.GetTemplatePath(), WorkingFilePath = page.GetCompositionFilePath(),
                DPI = page.GetDPIForJobQueue(), Height = page.GetPixelHeight(), Width = page.GetPixelWidth()
            });
            Plugin.EnqueueBackgroundUpdatePhotoshopTask(page, QueueMode.Local);
            // The Remote request for A4 Planting does not run in the local worker: no A4
            // Planting.psd appears in the history.
            Plugin.EnqueueBackgroundUpdatePhotoshopTask(Page(doc, "A4 Planting"), QueueMode.Remote);
            Assert.Equal(ProcessingStatus.Queued, page.GetProcessingStatus());
            // The reported count of 1 shows the duplicate was not added beside the waiting job.
            Assert.Contains($"{Language.strings.Count}:1", history());
            Assert.True(Host.Pump(() => history().Contains(Language.strings.FinishedBackgroundProcessing)));
            // Only one job ran locally, and it failed in the Photoshop automation.
            Assert.Single(history().Split('\n'), l => l.StartsWith("Error automating Photoshop"));
            // After that failure the layout stays in Flattening status.
            Assert.Equal(ProcessingStatus.Flattening, page.GetProcessingStatus());
            Assert.DoesNotContain("A4 Planting.psd", history());

            // A layout's status is its own whichever of its viewports is active.
            page.SetActiveDetail("Plan");
            // The status is set while a detail is active and read back after the page itself is
            // made active.
            page.SetProcessingStatus(ProcessingStatus.Compositing);
            Assert.Equal(ProcessingStatus.Compositing, page.GetProcessingStatus());
            page.SetPageAsActive();
            Assert.Equal(ProcessingStatus.Compositing, page.GetProcessingStatus());
        });

        [Fact]
        public void Finished_layouts_get_their_background_image_on_idle() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            var page = Page(doc, "A3 Plan");
            Directory.CreateDirectory(doc.GetInferredWorkingFolder());
            // Only the presence of a file at the bitmap path matters here, not its content.
            File.WriteAllText(page.GetBitmapFilePath(), "jpg");
            var queue = Host.Field<System.Collections.Generic.Queue<Guid>>(Plugin, "_background_refresh_queue");
            // Layouts are queued for refresh by their main viewport id.
            queue.Enqueue(page.MainViewport.Id);
            // The idle event drains the refresh queue.
            RhinoApp.RaiseIdle();
            // The bitmap becomes the trace image of the page's active viewport, and the layout is
            // marked Complete.
            Assert.Equal(page.GetBitmapFilePath(), page.ActiveViewport.TraceImage);
            Assert.Equal(ProcessingStatus.Complete, page.GetProcessingStatus());
        });

        [Fact]
        public void ApplyBushSettings_sets_the_office_settings() => Host.Run(() =>
        {
            Host.OpenExample();
            // 600 differs from the office value, so the check below proves the command reset it.
            Plugin.Settings.SetDefaultDPI(600);
            var history = Host.History();
            // This command is run interactively, not scripted.
            Assert.Equal(Result.Success, Host.Licensed("DLPEApplyBushSettings", RunMode.Interactive));
            Assert.Equal(Properties.Settings.Default.BushPSTemplateDirectory, Plugin.Settings.GetDefaultTemplateDirectory());
            Assert.Equal("HATCH", Plugin.Settings.GetLayerNameFilterExpression());
            Assert.Equal(150, Plugin.Settings.GetDefaultDPI());
            Assert.Contains(Language.strings.MSGSettingsApplied, history());
        });

        [Fact]
        public void FactoryReset_forgets_the_EULA_and_restores_the_defaults() => Host.Run(() =>
        {
            Host.OpenExample();
            // Each setting is moved off its default, so every check after the reset shows it was
            // restored.
            Plugin.Settings.SetLayerNameFilterExpression("WALLS");
            Plugin.Settings.SetResolutionMode(ResolutionMode.Custom);
            Plugin.Settings.SetDefaultDPI(300);
            Plugin.Settings.SetDefaultPhotoshopTemplatePath("/elsewhere/c.psdt");
            // The reset is run through RunScript, without Host.Licensed.
            Assert.True(RhinoApp.RunScript("DLPEFactoryReset", false));
            // The EULA acceptance key is removed entirely, not just set to false.
            Assert.False(Plugin.Settings.Keys.Contains(Data.SettingKeys.EULA_ACCEPTANCE_KEY));
            Assert.Equal(string.Empty, Plugin.Settings.GetLayerNameFilterExpression());
            Assert.Equal(ResolutionMode.Auto, Plugin.Settings.GetResolutionMode());
            Assert.Equal(150, Plugin.Settings.GetDefaultDPI());
            Assert.Equal(Data.SettingDefaults.SETTINGS_DEFAULT_TEMPLATE_FILE_PATH_DEFAULT, Plugin.Settings.GetDefaultPhotoshopTemplatePath());
        });

        [Fact]
        public void EULA_is_asked_before_a_command_and_Agree_needs_the_tick() => Host.Run(() =>
        {
            // The example is opened without accepting the EULA, and the stored acceptance is then
            // reset, so the next command must ask.
            Host.OpenExample(acceptEula: false);
            TELSAZO.Licensing.EULAManagement.ResetEULAAcceptanceMetadata(Host.Plugin);
            // Disagreeing closes the form and the command returns false without recording
            // acceptance.
            Host.WhenShown(Language.strings.EULAViewTitle, form => Host.Click(form, Language.strings.Disagree));
            Assert.False(RhinoApp.RunScript("DLPEAbout", false));
            Assert.False(Plugin.Settings.Keys.Contains(Data.SettingKeys.EULA_ACCEPTANCE_KEY));

            // Starts true, so a false result proves the button was read while disabled.
            bool agreeEnabledBeforeTick = true;
            Host.WhenShown(Language.strings.EULAViewTitle, form =>
            {
                var agree = Host.Find<System.Windows.Forms.Button>(form, Language.strings.Agree);
                agreeEnabledBeforeTick = agree.Enabled;
                // The form's checkbox is found without a name and ticked before Agree is clicked.
                Host.Click(Host.Find<System.Windows.Forms.CheckBox>(form));
                Host.Click(agree);
                // After agreeing, DLPEAbout opens its own window, which is closed so the command
                // can finish.
                Host.WhenShown("", about => about.Close(), except: Language.strings.EULAViewTitle);
            });
            Assert.True(RhinoApp.RunScript("DLPEAbout", false));
            Assert.False(agreeEnabledBeforeTick);
            Assert.Contains(Data.SettingKeys.EULA_ACCEPTANCE_KEY, Plugin.Settings.Keys);
        });

        [Fact]
        public void Options_page_shows_and_applies_the_plug_in_settings() => Host.Run(() =>
        {
            Host.OpenExample();
            // The plug-in offers exactly one options page.
            var page = Plugin.GetOptionsPages().Single();
            var control = page.PageControl;
            Plugin.Settings.SetDefaultDPI(200);
            // Activating the page loads the current settings into its controls.
            page.OnActivate(true);
            var dpi = Host.Field<Eto.Forms.NumericStepper>(control, "nsCustomDPI");
            Assert.Equal(200, dpi.Value);
            // 5000 is above the 1200 ceiling, so applying stores 1200.
            dpi.Value = 5000;
            Host.Field<Eto.Forms.TextBox>(control, "tbLayerNameFilterExpression").Text = "PLANTING";
            // Leaving the page keeps the edits for OK.
            page.OnActivate(false);
            Assert.True(page.OnApply());
            // The DPI was clamped to 1200 on apply.
            Assert.Equal(1200, Plugin.Settings.GetDefaultDPI());
            Assert.Equal("PLANTING", Plugin.Settings.GetLayerNameFilterExpression());
        });

        [Fact]
        public void Document_properties_page_shows_and_applies_the_document_settings() => Host.Run(() =>
        {
            var doc = Host.OpenExample();
            // DPI and template are set on the document first, so activating the page must show
            // them.
            doc.SetDefaultDPI(250);
            doc.SetDefaultTemplateFile("/elsewhere/c.psdt");
            var page = Plugin.GetDocumentPropertiesPages(doc).Single();
            var control = page.PageControl;
            page.OnActivate(true);
            var dpi = Host.Field<Eto.Forms.NumericStepper>(control, "nsDefaultDPI");
            Assert.Equal(250, dpi.Value);
            Assert.Equal("/elsewhere/c.psdt", Host.Field<Eto.Forms.FilePicker>(control, "fpDefaultTemplateFilePath").FilePath);
            dpi.Value = 400;
            // Only the working-folder mode and the DPI are edited on the page.
            Host.Field<Eto.Forms.EnumDropDown<WorkingFolderMode>>(control, "eddWorkingFolderMode").SelectedValue = WorkingFolderMode.Custom;
            page.OnActivate(false);
            Assert.True(page.OnApply());
            Assert.Equal(400, Plugin.DocumentSettings.GetDefaultDPI());
            Assert.Equal(WorkingFolderMode.Custom, Plugin.DocumentSettings.GetWorkingFolderMode());
            // The template path was left unedited on the page and keeps its earlier value through
            // apply.
            Assert.Equal("/elsewhere/c.psdt", Plugin.DocumentSettings.GetDefaultTemplateFile());
        });
    }
}
