/*
 * Hosts a Rhino plug-in that registers the main panel, keeps a plug-in settings dictionary that is
 * saved in the .3dm file, and runs page-view jobs on one static BackgroundWorker. The Enqueue
 * methods build a QueueJob from a RhinoPageView and queue it under a lock. If the worker is idle
 * they start it. DoWork dequeues jobs and hands each one to PhotoshopInterop.ProcessFile. Progress
 * reports reach the ProgressChanged handler, which updates the view's status and the panel grid.
 * Viewports with a successful job go into a refresh queue, which the Idle handler drains to reload
 * background images. RunWorkerCompleted unhooks the handlers and starts a new run if jobs remain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using TELSAZO.Palette.Automation;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Properties;
using TELSAZO.Palette.Views;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.UI;
using Eto.Forms;
using TELSAZO.Logging;

namespace TELSAZO.Palette
{
    public class ValviNoPlugIn : PlugIn
    {
        /// <summary>
        /// Static, so every instance shares one worker; its handlers are attached before each run
        /// and detached when the run completes.
        /// </summary>
        public static BackgroundWorker PlugInBackgroundWorker
        {
            get
            {
                return _plugin_background_worker;
            }
        }

        /// <summary>
        /// WorkerReportsProgress must be true, because BackgroundWorker.ReportProgress throws
        /// InvalidOperationException otherwise, and DoWork calls it for every job.
        /// </summary>
        static BackgroundWorker _plugin_background_worker =
            new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };

        /// <summary>
        /// Set in the constructor, so other classes can reach the loaded plug-in without a
        /// document.
        /// </summary>
        public static ValviNoPlugIn Instance { get; private set; }

        /// <summary>
        /// Passed as the UserState of ReportProgress, pairing a job with the stage it has reached
        /// so the UI-thread handler knows which view to update.
        /// </summary>
        internal class ProgressState
        {
            internal ProcessingStatus ProcessingStatus;
            internal QueueJob Job;
        }

        /// <summary>
        /// Written as the chunk version by WriteDocument; ReadDocument accepts only an exact 1.0
        /// match, so changing either value makes files saved under the old values load without
        /// their settings.
        /// </summary>
        const int USER_DATA_VERSION_MAJOR = 1;
        const int USER_DATA_VERSION_MINOR = 0;


        /// <summary>
        /// A single dictionary for the plug-in rather than one per document: ReadDocument replaces
        /// it, CloseDocument clears it, and WriteDocument saves whatever it holds.
        /// </summary>
        internal ArchivableDictionary DocumentSettings { get; private set; }

        public bool ProcessingFileExports { get; internal set; }

        /// <summary>
        /// The file's ProductVersion, read fresh on each access; it is compared with the stored
        /// last-used version in LoadTime and OnLoad.
        /// </summary>
        public string AssemblyInformationalVersion
        {
            get
            {
                return FileVersionInfo.GetVersionInfo(Assembly.Location).ProductVersion;
            }
        }

        public string AssemblyCompanyName
        {
            get
            {
                return FileVersionInfo.GetVersionInfo(Assembly.Location).CompanyName;
            }
        }

        /// <summary>
        /// Filled on the UI thread and drained by the worker thread, each under a lock on the queue.
        /// </summary>
        Queue<QueueJob> _background_job_queue = new Queue<QueueJob>();
        /// <summary>
        /// Viewports whose background images must be reloaded; the worker fills it and the Idle
        /// handler drains it on the UI thread, each under a lock on the queue.
        /// </summary>
        Queue<Guid> _background_refresh_queue = new Queue<Guid>();

        /// <summary>
        /// Hooks document and idle events for the plug-in's whole lifetime; Instance is assigned
        /// first so handlers and views can already use it.
        /// </summary>
        public ValviNoPlugIn()
        {
            Instance = this;

            DocumentSettings = new ArchivableDictionary(USER_DATA_VERSION_MAJOR, "ValviNoDocumentSettings");

            RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
            RhinoDoc.EndOpenDocumentInitialViewUpdate += RhinoDoc_EndOpenDocumentInitialViewUpdate;
            RhinoDoc.NewDocument += RhinoDoc_NewDocument;

            RhinoDoc.EndSaveDocument += RhinoDoc_EndSaveDocument;

            RhinoApp.Idle += RhinoApp_Idle;
        }

        /// <summary>
        /// Loads at startup when the running version differs from the stored last-used one,
        /// including when none is stored yet, so OnLoad runs and records it; once the two match,
        /// loading waits until needed.
        /// </summary>
        public override PlugInLoadTime LoadTime
        {
            get
            {
                var current_version = AssemblyInformationalVersion;
                var last_used_version = Settings.GetLastUsedPlugInVersion();

                if (current_version == last_used_version)
                {
                    return PlugInLoadTime.WhenNeeded;
                }

                return PlugInLoadTime.AtStartup;
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself before doing anything, so the panel is opened
        /// at most once, on the first idle after OnLoad hooks it.
        /// </summary>
        void OnIdlePanelCheck(object sender, EventArgs e)
        {
            RhinoApp.Idle -= OnIdlePanelCheck;

            var panel_id = typeof(EtoMainPanel).GUID;

            if (!Panels.IsPanelVisible(panel_id))
            {
                Panels.OpenPanel(panel_id);
            }
        }

        /// <summary>
        /// Any exception is logged and swallowed, so a failing step never fails the load; the base
        /// result is still returned.
        /// </summary>
        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            try
            {
                Settings.ApplyDefaultSettings(false);

                var last_used_version = Settings.GetLastUsedPlugInVersion();

                // A null or empty stored version skips the deletion, and the comparison ignores
                // case, so "1.0A" and "1.0a" count as the same version.
                if (!string.IsNullOrEmpty(last_used_version)
                    && string.Compare(AssemblyInformationalVersion, last_used_version, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // the plug-in version changed, remove the stale toolbar file.
                    var sb = new StringBuilder();

                    // Builds the .rui toolbar path under the roaming application data folder,
                    // named after the assembly: an assembly named X gives ...\UI\Plug-ins\X.rui.
                    sb.Append(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData));
                    sb.Append("\\McNeel\\Rhinoceros\\7.0\\UI\\Plug-ins\\");
                    sb.AppendFormat("{0}.rui", Assembly.GetName().Name);

                    var rui_path = sb.ToString();

                    if (File.Exists(rui_path))
                    {
                        // A failed delete is ignored so the rest of OnLoad still runs.
                        try
                        {
                            File.Delete(rui_path);
                        }
                        catch
                        {
                        }
                    }
                }

                // Recording the version here makes LoadTime return WhenNeeded on later starts of
                // the same version.
                Settings.SetLastUsedPlugInVersion(AssemblyInformationalVersion);

                RhinoDoc.CloseDocument += RhinoDoc_CloseDocument;
                RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
                RhinoApp.Idle += OnIdlePanelCheck;

                var panel_type = typeof(EtoMainPanel);

                // The panel caption falls back to an empty string when the setting is null.
                Panels.RegisterPanel(this, panel_type, Properties.Settings.Default.InformalApplicationName ?? "", Data.AssemblyResource.appicon);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }

            return base.OnLoad(ref errorMessage);
        }

        /// <summary>
        /// Clearing on close keeps the next opened or new document from inheriting the previous
        /// file's values.
        /// </summary>
        void RhinoDoc_CloseDocument(object sender, DocumentEventArgs e)
        {
            DocumentSettings.Clear();
        }

        /// <summary>
        /// Records the version again on shutdown, so a clean exit leaves the same stored value that
        /// OnLoad wrote.
        /// </summary>
        protected override void OnShutdown()
        {
            Settings.SetLastUsedPlugInVersion(AssemblyInformationalVersion);

            base.OnShutdown();
        }

        /// <summary>
        /// Stamps the plug-in version into the settings before each write decision, then skips
        /// writing for geometry-only or selected-only saves, so only full document saves carry the
        /// dictionary.
        /// </summary>
        protected override bool ShouldCallWriteDocument(FileWriteOptions options)
        {
            DocumentSettings.SetLastUsedPlugInVersion();

            return !options.WriteGeometryOnly && !options.WriteSelectedObjectsOnly;
        }

        /// <summary>
        /// ReadDocument reads the chunk version and the dictionary in this same order.
        /// </summary>
        protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
            archive.Write3dmChunkVersion(USER_DATA_VERSION_MAJOR, USER_DATA_VERSION_MINOR);
            archive.WriteDictionary(DocumentSettings);
        }

        /// <summary>
        /// On a version mismatch the dictionary is not read. On imports, reference imports, or a
        /// null or empty dictionary, the current settings are kept, so merging another file never
        /// replaces the open document's settings.
        /// </summary>
        protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
            archive.Read3dmChunkVersion(out var major, out var minor);

            if (USER_DATA_VERSION_MAJOR == major && USER_DATA_VERSION_MINOR == minor)
            {
                var dict = archive.ReadDictionary();

                if (!options.ImportMode
                    && !options.ImportReferenceMode
                    && dict != null
                    && dict.Count > 0)
                {
                    DocumentSettings = dict;
                }
            }
        }

        protected override void DocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> pages)
        {
            var page = new EtoDocumentProperties();

            pages.Add(page);
        }

        protected override void OptionsDialogPages(List<OptionsDialogPage> pages)
        {
            var page = new EtoPlugInOptions();

            pages.Add(page);
        }

        /// <summary>
        /// After a save the panel reloads its data, but only when a panel exists for that document
        /// and is visible.
        /// </summary>
        void RhinoDoc_EndSaveDocument(object sender, DocumentSaveEventArgs e)
        {
            // handle document saves
            var panel = Panels.GetPanel<EtoMainPanel>(e.Document);

            if (panel == null)
            {
                return;
            }

            if (!panel.Visible)
            {
                return;
            }

            panel.RefreshData(true);
        }

        void RhinoDoc_NewDocument(object sender, DocumentEventArgs e)
        {
            // handle new documents
            e.Document.CreateDefaultAttributes();
        }

        /// <summary>
        /// Document defaults are applied before the panel check, so they are set even when no panel
        /// exists and are in place when RefreshData reads them.
        /// </summary>
        void RhinoDoc_EndOpenDocumentInitialViewUpdate(object sender, DocumentOpenEventArgs e)
        {
            // handle document loads
            var panel = Panels.GetPanel<EtoMainPanel>(e.Document);

            DocumentSettings.SetDocumentDefaults(false);

            if (panel == null)
            {
                return;
            }

            panel.RefreshData(true);
        }

        /// <summary>
        /// Unhooks handlers after each run so the next start attaches them exactly once and no
        /// handler fires twice. A run that ended in an error reports it, and jobs still queued,
        /// left by that error or added after the worker found the queue empty, start a new run.
        /// </summary>
        private void PlugInBackgroundWorker_RunWorkerCompleted
            (object sender,
            RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.LogError(e.Error);
                RhinoApp.WriteLine(e.Error.Message);
            }

            RhinoApp.WriteLine(TELSAZO.Palette.Language.strings.FinishedBackgroundProcessing);

            // Detaching all three handlers here pairs with the attach in EnqueueBackgroundTask, so
            // a later start never adds a second copy of any handler.
            PlugInBackgroundWorker.DoWork -= PlugInBackgroundWorker_DoWork;
            PlugInBackgroundWorker.ProgressChanged -= PlugInBackgroundWorker_ProgressChanged;
            PlugInBackgroundWorker.RunWorkerCompleted -= PlugInBackgroundWorker_RunWorkerCompleted;

            PlugInBackgroundWorker.Dispose();

            // Taken under the queue lock, so the count check and restart cannot interleave with
            // EnqueueBackgroundTask adding a job.
            lock (_background_job_queue)
            {
                if (_background_job_queue.Count > 0)
                {
                    PlugInBackgroundWorker.DoWork += PlugInBackgroundWorker_DoWork;
                    PlugInBackgroundWorker.ProgressChanged += PlugInBackgroundWorker_ProgressChanged;
                    PlugInBackgroundWorker.RunWorkerCompleted += PlugInBackgroundWorker_RunWorkerCompleted;

                    PlugInBackgroundWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread with one PhotoshopInterop instance for the whole run, looping
        /// until the queue is empty, so jobs added while it runs are picked up without a restart.
        /// </summary>
        private void PlugInBackgroundWorker_DoWork
            (object sender,
            DoWorkEventArgs e)
        {
            var pi = new PhotoshopInterop();

            while (_background_job_queue.Count > 0)
            {
                QueueJob job;
                lock (_background_job_queue) job = _background_job_queue.Dequeue();

                // The percentage is always 0; only the ProgressState payload is used, to show the
                // Flattening stage before ProcessFile starts.
                PlugInBackgroundWorker.ReportProgress(0, new ProgressState { Job = job, ProcessingStatus = ProcessingStatus.Flattening });

                if (pi.ProcessFile(job, out var result))
                {
                    PlugInBackgroundWorker.ReportProgress(0, new ProgressState { Job = job, ProcessingStatus = ProcessingStatus.Compositing });

                    lock (_background_refresh_queue)
                    {
                        // Contains keeps a viewport in the queue only once when several of its
                        // jobs finish before the Idle handler drains it.
                        if (!_background_refresh_queue.Contains(job.ViewportId.Value))
                        {
                            _background_refresh_queue.Enqueue(job.ViewportId.Value);
                        }
                    }
                }
                else
                {
                    // A failed job's result text goes to the command line; its viewport is not
                    // queued for a refresh.
                    RhinoApp.WriteLine(result);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread and drains the refresh queue completely on each idle, skipping IDs
        /// whose view no longer exists or is not a page view.
        /// </summary>
        void RhinoApp_Idle(object sender, EventArgs e)
        {
            while (_background_refresh_queue.Count > 0)
            {
                Guid viewport_id;
                lock (_background_refresh_queue) viewport_id = _background_refresh_queue.Dequeue();
                // The layout is looked up in every open document, as the one that queued the job
                // need not be the active one.
                var view = RhinoDoc.OpenDocuments().Select(d => d.Views.Find(viewport_id)).FirstOrDefault(v => v != null);

                if (view == null)
                {
                    // no view is associated with this ID, perhaps the user has
                    // deleted the layout before the job was processed?
                    continue;
                }

                if (view.MainViewport == null)
                {
                    // no viewport is available.
                    continue;
                }

                if (view.MainViewport.ViewportType != ViewportType.PageViewMainViewport)
                {
                    // not for us to worry about.
                    continue;
                }

                // The cast holds because the check above confirmed a page view's main viewport.
                var pv = (RhinoPageView)view;

                // The background image is reloaded before the status becomes Complete, so a grid
                // refresh shows the finished state together with the new image.
                pv.RefreshBackgroundImage();
                pv.SetProcessingStatus(ProcessingStatus.Complete);

                var ep = Panels.GetPanel<EtoMainPanel>(pv.Document);

                if (ep != null)
                {
                    if (ep.Visible)
                    {
                        ep.RefreshRhinoPageViewsGrid();
                    }
                }
            }
        }

        /// <summary>
        /// The job captures the page view's paths, DPI and pixel size at enqueue time; changes made
        /// later only reach a job queued later. InstanceId and RuntimeSerialNumber both get the
        /// document's runtime serial number.
        /// </summary>
        internal void EnqueueBackgroundPrepareTemplateTask(RhinoPageView rpv, string template_save_path, QueueMode mode)
        {
            var log_task = false;
            var job = new QueueJob
            {

                Action = QueueJob.JobType.PrepareTemplate,
                InstanceId = rpv.Document.RuntimeSerialNumber,
                ViewportId = rpv.MainViewport.Id,
                RuntimeSerialNumber = rpv.Document.RuntimeSerialNumber,
                TemplateFilePath = rpv.GetTemplatePath(),
                TemplateSaveFilePath = template_save_path,
                WorkingFilePath = rpv.GetCompositionFilePath(),
                DPI = rpv.GetDPIForJobQueue(),
                Height = rpv.GetPixelHeight(),
                Width = rpv.GetPixelWidth(),
                Log = log_task
            };

            EnqueueBackgroundTask(job, mode);
            // The view shows Queued even when the mode drops the job or an equal job was already
            // queued.
            rpv.SetProcessingStatus(ProcessingStatus.Queued);
        }

        /// <summary>
        /// Same as EnqueueBackgroundPrepareTemplateTask, but with no template save path.
        /// </summary>
        internal void EnqueueBackgroundUpdatePhotoshopTask(RhinoPageView rpv, QueueMode mode)
        {
            var log_task = false;
            var job = new QueueJob
            {
                Action = QueueJob.JobType.UpdatePhotoshop,
                InstanceId = rpv.Document.RuntimeSerialNumber,
                ViewportId = rpv.MainViewport.Id,
                RuntimeSerialNumber = rpv.Document.RuntimeSerialNumber,
                TemplateFilePath = rpv.GetTemplatePath(),
                TemplateSaveFilePath = null,
                WorkingFilePath = rpv.GetCompositionFilePath(),
                DPI = rpv.GetDPIForJobQueue(),
                Height = rpv.GetPixelHeight(),
                Width = rpv.GetPixelWidth(),
                Log = log_task
            };

            EnqueueBackgroundTask(job, mode);
            rpv.SetProcessingStatus(ProcessingStatus.Queued);
        }

        /// <summary>
        /// Only Local queues work; any other mode drops the job without running it.
        /// </summary>
        void EnqueueBackgroundTask(QueueJob job, QueueMode mode)
        {
            switch (mode)
            {
                case QueueMode.Local:
                    {
                        lock (_background_job_queue)
                        {
                            // Contains uses QueueJob's equality, so a job equal to one still
                            // waiting is not added twice.
                            if (!_background_job_queue.Contains(job))
                            {
                                _background_job_queue.Enqueue(job);
                            }
                        }

                        RhinoApp.WriteLine(string.Format("{0}: {1} > {2}:{3} {4}:{5} ", TELSAZO.Palette.Language.strings.Enqueuing, job.WorkingFilePath, TELSAZO.Palette.Language.strings.Count, _background_job_queue.Count, TELSAZO.Palette.Language.strings.Busy, PlugInBackgroundWorker.IsBusy));

                        // A busy worker already loops over the queue, so the new job is handled in
                        // the current run; handlers are attached only when a new run starts.
                        if (!PlugInBackgroundWorker.IsBusy
                            && _background_job_queue.Count > 0)
                        {
                            PlugInBackgroundWorker.DoWork += PlugInBackgroundWorker_DoWork;
                            PlugInBackgroundWorker.ProgressChanged += PlugInBackgroundWorker_ProgressChanged;
                            PlugInBackgroundWorker.RunWorkerCompleted += PlugInBackgroundWorker_RunWorkerCompleted;

                            PlugInBackgroundWorker.RunWorkerAsync();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread for each report. It looks the document up by runtime serial number
        /// and stops quietly when the document, view or viewport is gone.
        /// </summary>
        private void PlugInBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var state = ((ProgressState)e.UserState);

            var doc = RhinoDoc.FromRuntimeSerialNumber(state.Job.RuntimeSerialNumber);

            if (doc == null)
            {
                return;
            }

            var view = doc.Views.Find(state.Job.ViewportId.Value);

            if (view == null)
            {
                return;
            }

            if (view.MainViewport == null)
            {
                return;
            }

            if (view.MainViewport.ViewportType == ViewportType.PageViewMainViewport)
            {
                ((RhinoPageView)view).SetProcessingStatus(state.ProcessingStatus);

                var ep = Panels.GetPanel<EtoMainPanel>(doc);

                if (ep == null)
                {
                    return;
                }

                if (!ep.Visible)
                {
                    return;
                }

                // The grid is refreshed only for a visible panel, so hidden panels do no work on
                // each report.
                ep.RefreshRhinoPageViewsGrid();
            }
        }

        /// <summary>
        /// Reference opens are ignored. A stored resolution mode that cannot be read as
        /// ResolutionMode is reset to Auto, so later reads do not throw; a missing key is left
        /// missing.
        /// </summary>
        void RhinoDoc_EndOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            if (e.Reference)
            {
                return;
            }

            if (DocumentSettings.ContainsKey(Data.SettingKeys.SETTINGS_RESOLUTION_MODE_KEY))
            {
                try
                {
                    DocumentSettings.GetEnumValue<ResolutionMode>(Data.SettingKeys.SETTINGS_RESOLUTION_MODE_KEY);
                }
                catch
                {
                    DocumentSettings.SetEnumValue<ResolutionMode>(Data.SettingKeys.SETTINGS_RESOLUTION_MODE_KEY, ResolutionMode.Auto);
                }
            }
        }
    }

    /// <summary>
    /// Overloads give both enum types one entry point to their culture-aware description extension.
    /// </summary>
    internal static class EnumMethods
    {
        internal static string CultureAwareProcessingModeDescription(ProcessingModeOverride value)
        {
            return value.GetCultureAwareDescription();
        }

        internal static string CultureAwareProcessingModeDescription(ProcessingMode value)
        {
            return value.GetCultureAwareDescription();
        }
    }
}
