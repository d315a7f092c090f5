/*
 * Hidden command that applies the plug-in's bush settings and then refreshes the main panel.
 * RunCommand requires a valid license but makes no EULA check. CommandLogic changes the settings
 * first and only afterwards asks the document's EtoMainPanel to reload, so the panel picks up the
 * new values. Errors go to Logger and return Failure.
 */
using TELSAZO.Logging;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Language;
using TELSAZO.Palette.Licensing;
using TELSAZO.Palette.Views;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using System;

namespace TELSAZO.Palette.Commands
{
    [CommandStyle(Style.Hidden)]
    public class CmdApplyBushSettings : Command
    {
        private static CmdApplyBushSettings _instance;

        public CmdApplyBushSettings()
        {
            _instance = this;
        }

        public static CmdApplyBushSettings Instance => _instance;

        public override string EnglishName => "DLPEApplyBushSettings";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                if (!LicenseSpringLicensing.IsValid)
                {
                    RhinoApp.WriteLine(strings.LicenseNotValid);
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
            ValviNoPlugIn.Instance.Settings.ApplyBushSettings();

            var mp = Rhino.UI.Panels.GetPanel<EtoMainPanel>(doc);
            // The panel is null when none exists for this document; the settings are already
            // applied by then, so the command still prints the message and reports success.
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
