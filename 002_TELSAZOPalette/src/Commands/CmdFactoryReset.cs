/*
 * Hidden command that returns the plug-in to its defaults. Unlike the other commands here, it runs
 * without a license or EULA check, so it can be used when either is missing. It resets the EULA
 * acceptance metadata, applies the default settings, then refreshes the main panel if one exists
 * for the document.
 */
using TELSAZO.Licensing;
using TELSAZO.Logging;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Language;
using TELSAZO.Palette.Views;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using System;

namespace TELSAZO.Palette.Commands
{
    [CommandStyle(Style.Hidden)]
    public class CmdFactoryReset : Command
    {
        private static CmdFactoryReset _instance;

        public CmdFactoryReset()
        {
            _instance = this;
        }

        public static CmdFactoryReset Instance => _instance;

        public override string EnglishName => "DLPEFactoryReset";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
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
            // The EULA record is reset before the defaults are written, so it stays reset even if
            // applying the defaults throws afterwards.
            EULAManagement.ResetEULAAcceptanceMetadata(ValviNoPlugIn.Instance);

            ValviNoPlugIn.Instance.Settings.ApplyDefaultSettings(true);

            var mp = Rhino.UI.Panels.GetPanel<EtoMainPanel>(doc);
            if (mp is null)
            {
                RhinoApp.WriteLine(strings.MSGSettingsApplied);
                return Result.Success;
            }

            mp.RefreshData(true);

            RhinoApp.WriteLine(strings.MSGSettingsApplied);
            return Result.Success;
        }
    }
}
