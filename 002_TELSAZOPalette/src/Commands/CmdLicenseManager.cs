/*
 * Opens the license manager dialog once the EULA has been accepted. When a license is already
 * valid, the user must confirm with Yes before the dialog opens; otherwise it opens straight away.
 * In both cases EtoLicenseManager is shown modally over Rhino's main window, and exceptions are
 * logged and mapped to Failure.
 */
using TELSAZO.Logging;
using TELSAZO.Licensing;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using System;
using TELSAZO.Palette.Licensing;
using TELSAZO.Palette.Views;
using TELSAZO.Palette.Language;

namespace TELSAZO.Palette.Commands
{
    public class CmdLicenseManager : Command
    {
        public CmdLicenseManager()
        {
            Instance = this;
        }

        public static CmdLicenseManager Instance { get; private set; }

        public override string EnglishName => "DLPELicenseManager";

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
            if (LicenseSpringLicensing.IsValid)
            {
                // query user whether they wish to proceed if a valid license already exists
                var result = Dialogs.ShowMessage
                (
                    this,
                    strings.LicenseAlreadyExists,
                    strings.LicenseManager,
                    ShowMessageButton.YesNo,
                    ShowMessageIcon.Warning
                );

                // Any answer other than Yes returns Cancel without opening the dialog.
                if (result != ShowMessageResult.Yes)
                {
                    return Result.Cancel;
                }

                var form = new EtoLicenseManager(doc);
                // ShowModal blocks the command until the form closes.
                form.ShowModal(RhinoEtoApp.MainWindow);
            }
            // bypass user query
            else
            {
                var form = new EtoLicenseManager(doc);
                form.ShowModal(RhinoEtoApp.MainWindow);
            }

            // Success only means the dialog was shown and closed; it says nothing about whether a
            // license was activated in it.
            return Result.Success;
        }
    }
}
