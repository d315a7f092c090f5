/*
 * Opens the About dialog as a Rhino command once the EULA has been accepted. RunCommand checks the
 * EULA through EULAManagement, then CommandLogic shows EtoAbout modally over Rhino's main window;
 * any exception goes to Logger and becomes Result.Failure.
 */
using TELSAZO.Logging;
using TELSAZO.Licensing;
using TELSAZO.Palette.Views;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using System;

namespace TELSAZO.Palette.Commands
{
    public class CmdAbout : Command
    {
        public CmdAbout()
        {
            Instance = this;
        }
        public static CmdAbout Instance { get; private set; }

        public override string EnglishName => "DLPEAbout";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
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

        Result CommandLogic(RhinoDoc doc, RunMode mode)
        {
            var form = new EtoAbout(doc);
            // ShowDialog blocks until the dialog closes, and Success is returned whatever the user
            // did in it.
            form.ShowDialog(RhinoEtoApp.MainWindow);

            return Result.Success;
        }
    }
}
