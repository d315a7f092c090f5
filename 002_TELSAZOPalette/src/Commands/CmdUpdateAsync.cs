/*
 * Runs one update pass over layout pages: the licence and terms checks come first, then a scripted
 * run may adjust the mode, override and layer index list, and then the document is made ready
 * (working folder, linked files, saved path, folder on disk). Each chosen page then has its
 * graphic-layer PDFs exported and a compositing job queued, depending on its processing mode and
 * the override. Single mode handles only the active layout. Batch mode walks every palette page
 * view and then restores the view that was active before.
 */
using TELSAZO.Licensing;
using TELSAZO.Logging;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Language;
using TELSAZO.Palette.Licensing;
using TELSAZO.Palette.Views;
using Eto.Forms;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.IO;
using System.Linq;
using Path = System.IO.Path;
using Command = Rhino.Commands.Command;

namespace TELSAZO.Palette.Commands
{
	/// <summary>
	/// Rhino command that exports graphic-layer PDFs and queues compositing jobs, either for the
	/// active layout page or for every page. Licence and terms checks run before any document state
	/// is touched. It runs the nested _Save script, so it is a script runner.
	/// </summary>
	[CommandStyle(Style.ScriptRunner)]
	public class CmdUpdateAsync : Command
	{
		/// <summary>
		/// Default for the mode toggle: true selects the single-page path, because the toggle's on
		/// label is Single.
		/// </summary>
		private const bool UPDATE_MODE_DEFAULT = true;
		private const ProcessingModeOverride PSD_UPDATE_OVERRIDE_DEFAULT = ProcessingModeOverride.NoOverride;
		private const string UPDATE_MODE_KEY = "telsazo.palette.update_mode";
		private const string UPDATE_OVERRIDE_KEY = "telsazo.palette.update_override";

		public CmdUpdateAsync()
		{
			// Holds the most recently constructed instance, so other code can reach the command
			// object.
			Instance = this;
		}

		public static CmdUpdateAsync Instance
		{
			get; private set;
		}

		public override string EnglishName => "DLPEUpdateAsync";

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			try
			{
				// The licence is checked before the terms, so an unlicensed user is never shown
				// the terms prompt.
				if (!LicenseSpringLicensing.IsValid)
				{
					RhinoApp.WriteLine(strings.LicenseNotValid);
					return Result.Failure;
				}
				else if (!EULAManagement.EnsureUserHasAcceptedEULA(base.PlugIn))
				{
					return Result.Failure;
				}
				else
				{
					return CommandLogic(doc, mode);
				}
			}
			catch(Exception ex)
			{
				// Any exception from the checks or the command logic is logged with a chance for
				// user feedback, and the command then returns Failure.
				Logger.ManageErrorWithUserFeedbackOpportunity(ex, doc);
			}
			return Result.Failure;
		}

		private Result CommandLogic(RhinoDoc doc, RunMode mode)
		{
			var tempGraphicLayerIndexList = new int[0];
			// Persisted settings give the starting values, and the stored default is used when a
			// key is absent.
			var tempUpdateMode = Settings.GetBool(UPDATE_MODE_KEY, UPDATE_MODE_DEFAULT);
			var tempUpdateOverride = Settings.GetEnumValue<ProcessingModeOverride>(UPDATE_OVERRIDE_KEY, PSD_UPDATE_OVERRIDE_DEFAULT);

			if (mode == RunMode.Scripted)
			{
				GetOption go;

				// The GetOption is rebuilt on each pass, so the prompt shows the values changed on
				// the previous pass.
				while (true)
				{
					var updateModeOption = new OptionToggle(tempUpdateMode, strings.Batch, strings.Single);
					go = new GetOption();
					go.ClearCommandOptions();
					go.AcceptString(false);
					go.SetCommandPrompt(strings.Options + ":");
					go.AcceptNothing(true);
					int iMode = go.AddOptionToggle(strings.Mode, ref updateModeOption);
					int iOverride = go.AddOptionEnumList(strings.Override, tempUpdateOverride);
					// The current index list is shown as the option value, for example "3,5", and
					// it is empty until one is entered.
					int iGroupList = go.AddOption(strings.LayerIndexList, string.Join(",", tempGraphicLayerIndexList));

					var res = go.Get();
					if (res == GetResult.Cancel)
						return Result.Cancel;
					// Enter is accepted as nothing, so any result other than an option click ends
					// the loop and the command continues with the current values.
					if (res != GetResult.Option)
						break;

					var option = go.Option();
					if (option != null)
					{
						if (option.Index == iMode)
						{
							tempUpdateMode = updateModeOption.CurrentValue;
						}
						else if (option.Index == iGroupList)
						{
							var gs = new GetString();
							gs.SetCommandPrompt(strings.LayerIndexListPrompt);
							if (gs.GetLiteralString() == GetResult.String)
							{
								try
								{
									// Input "3,5,7" gives [3,5,7]. Input "3,x" makes int.Parse
									// throw, and because nothing is assigned before ConvertAll
									// finishes, the earlier list is kept.
									tempGraphicLayerIndexList = Array.ConvertAll(gs.StringResult().Split(new char[] { ',' }), int.Parse);
								}
								catch { }
							}
						}
						else if (option.Index == iOverride)
						{
							tempUpdateOverride = go.GetSelectedEnumValue<ProcessingModeOverride>();
						}
					}
				}
			}


			// With no stored working folder the user must pick one, and cancelling the dialog
			// cancels the whole command.
			if (doc.GetWorkingFolder() == null)
			{
				var fm = new EtoFolderSettings(doc);
				if(fm.ShowModal(RhinoEtoApp.MainWindow) == DialogResult.Ok)
				{
					doc.SetWorkingFolder(fm.ExportDirectory);
					if(fm.ExportDirectory == null)
					{
						return Result.Cancel;
					}
				}
				else
				{
					return Result.Cancel;
				}
            }


			// A scripted run updates the linked files without asking, while an interactive run
			// asks first and reports how many were updated.
			if(doc.LinkedFileIsNewer())
			{
				if(mode == RunMode.Interactive)
				{
					if (Dialogs.ShowMessage(this, strings.LinkedDocumentsNeedUpdating, strings.UpdateLinkedFiles, ShowMessageButton.YesNo, ShowMessageIcon.Error) == ShowMessageResult.Yes)
					{
						RhinoApp.WriteLine(string.Format(strings.Updated_X_LinkedDocuments, doc.UpdateLinkedFiles()));
					}
				}
				else
				{
					doc.UpdateLinkedFiles();
				}
			}


			// The export needs a saved document path, so _Save is run and the command cancels if
			// the document is still unsaved afterwards.
			if (doc.Path == null)
			{
				if (Dialogs.ShowMessage(this, strings.DocumentMustBeSaved, strings.SaveDocument, ShowMessageButton.YesNo, ShowMessageIcon.Error) == ShowMessageResult.Yes)
				{
					RhinoApp.RunScript("_Save", false);
					if (doc.Path == null)
						return Result.Cancel;
				}
				else
				{
					return Result.Cancel;
				}
			}


			// If the folder cannot be created, the error is logged and shown, and the command
			// fails before anything is exported.
			if (!doc.GetInferredWorkingFolderInfo().Exists)
			{
				try
				{
					doc.GetInferredWorkingFolderInfo().Create();
				}
				catch(Exception ex)
				{
					Logger.Log.Error(ex);
					Dialogs.ShowMessage(string.Format(strings.ErrorCreatingDirectory_X, ex.Message), strings.Error, ShowMessageButton.OK, ShowMessageIcon.Error);
					return Result.Failure;
				}
			}

			// If the active view is a layout page, make the page itself active rather than one of its details
			if (doc.Views.ActiveView.MainViewport.ViewportType == ViewportType.PageViewMainViewport)
			{
				RhinoPageView pv = (RhinoPageView)doc.Views.ActiveView.MainViewport.ParentView;
				pv.SetPageAsActive();
				doc.Views.ActiveView = pv;
				doc.Views.Redraw();
			}

			// Nothing in this method changes the queue, so jobs always take the Local branch.
			QueueMode queue = QueueMode.Local;
			if (tempUpdateMode)
			{
				// The earlier step only switches to the page when a page viewport was active, so
				// any other view type still ends the command here.
				if(doc.Views.ActiveView.MainViewport.ViewportType != ViewportType.PageViewMainViewport)
				{
					RhinoApp.WriteLine(strings.ActiveViewMustBeALayout);
					return Result.Failure;
				}

				var activeLayoutView = (RhinoPageView)doc.Views.ActiveView;
				ProcessingMode processMode = activeLayoutView.GetProcessingMode();

				// The override replaces the page's own mode only when that mode is not Ignore, and
				// NoOverride has no case, so it leaves the mode as it is. For example, a
				// ComposeOnly page with the Full override both exports and queues, while an Ignore
				// page stays skipped.
				if (processMode != ProcessingMode.Ignore)
				{
					switch(tempUpdateOverride)
					{
						case ProcessingModeOverride.Full:
							processMode = ProcessingMode.Full;
							break;
						case ProcessingModeOverride.ComposeOnly:
							processMode = ProcessingMode.ComposeOnly;
							break;
						case ProcessingModeOverride.PdfExportOnly:
							processMode = ProcessingMode.PdfExportOnly;
							break;
					}
				}
				// Full appears in both switches, so it exports first and then queues the
				// compositing job.
				switch(processMode)
				{
					case ProcessingMode.Full:
					case ProcessingMode.PdfExportOnly:
						activeLayoutView.SetProcessingStatus(ProcessingStatus.Exporting);
						// The flag and the status are cleared whether the export returns or throws.
						ValviNoPlugIn.Instance.ProcessingFileExports = true;
						try
						{
							activeLayoutView.ExportGraphicLayerPdfFiles(doc.GetInferredWorkingFolder(), doc.GetLayerNameFilterExpression(), tempGraphicLayerIndexList, System.Drawing.Color.Black);
						}
						finally
						{
							ValviNoPlugIn.Instance.ProcessingFileExports = false;
							activeLayoutView.SetProcessingStatus(ProcessingStatus.Idle);
						}
						break;
					default:
						break;
				}
				switch(processMode)
				{
					case ProcessingMode.Full:
					case ProcessingMode.ComposeOnly:
						switch (queue)
						{
							case QueueMode.Remote:
								break;
							case QueueMode.Local:
							default:
								// The page status changes from Idle to Compositing once the job
								// has been queued.
								ValviNoPlugIn.Instance.EnqueueBackgroundUpdatePhotoshopTask(activeLayoutView, queue);
								activeLayoutView.SetProcessingStatus(ProcessingStatus.Compositing);
								RhinoApp.WriteLine(string.Format(strings.X_EnqueuedLocalGraphicJob, activeLayoutView.PageName));
								break;
						}
						break;
					default:
						break;
				}
			}
			else
			{
				RhinoApp.WriteLine(strings.ProcessingBatch);
				// The active viewport is kept so that it can be made active again after the loop.
				var vp = doc.Views.ActiveView.MainViewport;
				var views = doc.Views.GetPaletteRhinoPageViews();
				// Each page applies the same override rule as single mode, but the export does not
				// change the page's processing status.
				foreach (RhinoPageView pageView in views)
				{
					ProcessingMode processMode = pageView.GetProcessingMode();

					if (processMode != ProcessingMode.Ignore)
					{
						switch (tempUpdateOverride)
						{
							case ProcessingModeOverride.Full:
								processMode = ProcessingMode.Full;
								break;
							case ProcessingModeOverride.ComposeOnly:
								processMode = ProcessingMode.ComposeOnly;
								break;
							case ProcessingModeOverride.PdfExportOnly:
								processMode = ProcessingMode.PdfExportOnly;
								break;
						}
					}

					switch (processMode)
					{
						case ProcessingMode.Full:
						case ProcessingMode.PdfExportOnly:
							ValviNoPlugIn.Instance.ProcessingFileExports = true;
							try
							{
								pageView.ExportGraphicLayerPdfFiles(doc.GetInferredWorkingFolder(), doc.GetLayerNameFilterExpression(), tempGraphicLayerIndexList, System.Drawing.Color.Black);
							}
							finally
							{
								// The exporting flag is cleared even when the export throws. The
								// exception then leaves the loop, and the remaining pages are not
								// processed.
								ValviNoPlugIn.Instance.ProcessingFileExports = false;
							}
							RhinoApp.WriteLine(string.Format(strings.X_ExportedPdfs, pageView.PageName));
							break;
						default:
							break;
					}

					switch (processMode)
					{
						case ProcessingMode.Full:
						case ProcessingMode.ComposeOnly:
							ValviNoPlugIn.Instance.EnqueueBackgroundUpdatePhotoshopTask(pageView, queue);
							RhinoApp.WriteLine(strings.X_EnqueuedGraphicJob + " " + pageView.PageName);
							break;
						default:
							break;
					}
				}
				// The view that was active before the batch is made active again and zoomed to
				// extents.
				doc.Views.ActiveView = vp.ParentView;
				vp.ZoomExtents();
				doc.Views.Redraw();
			}

			return Result.Success;
		}
	}
}
