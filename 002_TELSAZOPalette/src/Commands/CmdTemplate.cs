/*
 * Scriptable command that queues the creation of a .psdt template file from a layout view.
 * RunCommand checks the license, then the EULA, then calls CommandLogic. CommandLogic picks a
 * target path and a source layout, either from a save dialog and the active view or from two
 * command-line strings. It then checks the target folder and the layout's composition file, and
 * passes the page view and path to the plug-in's background queue. Any exception, including one
 * from building the default-directory Uri, ends as Failure after Logger handles it.
 */
using TELSAZO.Licensing;
using TELSAZO.Logging;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Language;
using TELSAZO.Palette.Licensing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Command = Rhino.Commands.Command;

namespace TELSAZO.Palette.Commands
{
    [Guid("7a814fa0-aa44-4ecb-9988-7d62bb2af2c0")]
    [CommandStyle(Style.ScriptRunner)]
    public class CmdTemplate : Command
    {
        private static CmdTemplate _instance;

        public CmdTemplate()
        {
            _instance = this;
        }

        /// <summary>The only instance of the CmdTemplate command.</summary>
        public static CmdTemplate Instance => _instance;

        public override string EnglishName => "DLPETemplate";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                // The license is checked before the EULA, so an unlicensed user gets only the
                // console message and never sees the EULA prompt.
                if (!LicenseSpringLicensing.IsValid)
                {
                    RhinoApp.WriteLine(strings.LicenseNotValid);
                    return Result.Failure;
                }

                if (!EULAManagement.EnsureUserHasAcceptedEULA(this.PlugIn))
                {
                    return Result.Failure;
                }

                return CommandLogic(doc, mode);
            }
            catch (Exception ex)
            {
                Logger.ManageErrorWithUserFeedbackOpportunity(ex, doc);

                return Result.Failure;
            }
        }

        /// <summary>
        /// In interactive mode the path comes from a save dialog. Otherwise the command reads the
        /// path and a page view id from the command line. Both paths then require that the view
        /// (the active one, or the one with that id) is a layout with an existing composition file
        /// before the background task is queued.
        /// </summary>
        Result CommandLogic(RhinoDoc doc, RunMode mode)
        {
            string target_path = string.Empty;
            Rhino.Display.RhinoView source_view = doc.Views.ActiveView;

            // new Uri throws UriFormatException when the configured default template path is not
            // an absolute path. The catch in RunCommand turns that into Failure, even in scripted
            // mode, where the Uri is never used.
            var resolved = new Uri(ValviNoPlugIn.Instance.Settings.GetDefaultPhotoshopTemplatePath());
            

            if (mode == RunMode.Interactive)
            {
                var dlg = new SaveFileDialog()
                {
                    Title = strings.SaveNewTemplate,
                    Directory = resolved,
                    CheckFileExists = false
                };

                dlg.Filters.Add(new FileFilter(strings.TemplateFile, new string[] { ".psdt" }));

                // Cancelling the dialog returns Cancel before any view is checked; the layout
                // check runs only after a path is chosen.
                if (dlg.ShowDialog(Rhino.UI.RhinoEtoApp.MainWindow) == DialogResult.Ok)
                {
                    target_path = dlg.FileName;

                    if (doc.Views.ActiveView.MainViewport.ViewportType != Rhino.Display.ViewportType.PageViewMainViewport)
                    {
                        RhinoApp.WriteLine(strings.Warning_CurrentViewMustBeALayout ?? "");

                        return Result.Cancel;
                    }
                }
                else
                {
                    return Result.Cancel;
                }
            }
            else
            {
                // Passing true lets the user press Enter with nothing typed. target_path then
                // stays empty, and the command ends in Failure further down instead of here.
                var rc = RhinoGet.GetString(strings.TargetTemplateFilePathPrompt, true, ref target_path);
                if (rc != Result.Success)
                {
                    return Result.Cancel;
                }

                string guid_string = null;

                rc = RhinoGet.GetString(strings.ChooseRhinoPageViewIdPrompt, true, ref guid_string);
                if (rc != Result.Success)
                {
                    return Result.Cancel;
                }

                Guid id;
                if (!Guid.TryParse(guid_string, out id))
                {
                    return Result.Failure;
                }

                var view = doc.Views.Find(id);
                if (view is null)
                {
                    return Result.Failure;
                }

                // The exact type must be RhinoPageView, so a model view is rejected and so is a
                // view of any type derived from RhinoPageView.
                if (!(view.GetType() == typeof(Rhino.Display.RhinoPageView)))
                {
                    return Result.Failure;
                }

                source_view = view;
            }

            // A bare file name such as "plan.psdt" has an empty directory part, which fails this
            // check, so scripted callers must pass a full path.
            if (!Directory.Exists(Path.GetDirectoryName(target_path)))
            {
                RhinoApp.WriteLine($"{strings.InvalidSaveFilePath} : {target_path}");
                return Result.Failure;
            }

            // The template is built from the view matched by the scripted id, or else from the
            // active view's main viewport.
            if (source_view.MainViewport.ViewportType != Rhino.Display.ViewportType.PageViewMainViewport)
            {
                return Result.Failure;
            }

            // The ParentView of a page view's main viewport is the page view itself, so this cast
            // holds after the viewport-type check above.
            var page_view = (Rhino.Display.RhinoPageView)source_view.MainViewport.ParentView;

            var composition_file_info = page_view.GetCompositionFileInfo();
            if (composition_file_info == null || !composition_file_info.Exists)
            {
                return Result.Failure;
            }

            // The template is only queued here; Success means the task was enqueued, not that the
            // file has been written.
            ValviNoPlugIn.Instance.EnqueueBackgroundPrepareTemplateTask
            (
                page_view,
                target_path,
                QueueMode.Local
            );

            return Result.Success;
        }
    }
}
