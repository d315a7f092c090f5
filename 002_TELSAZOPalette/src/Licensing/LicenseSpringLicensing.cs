using System;
using LicenseSpring;
using TELSAZO.Palette.Language;

namespace TELSAZO.Palette.Licensing
{
    /// <summary>
    /// The plug-in's licence, as the LicenseSpring SDK holds it: valid only while the SDK has a
    /// current, valid licence; activation and deactivation go through the SDK's licence server.
    /// </summary>
    public static class LicenseSpringLicensing
    {
        static LicenseManager Manager
        {
            get
            {
                var manager = LicenseManager.GetInstance();
                if (!manager.IsInitialized())
                {
                    // The SDK's keys are issued with the product; none is held in the source.
                    manager.Initialize(new Configuration(null, null, Properties.Settings.Default.InformalApplicationName,
                        Properties.Settings.Default.InformalApplicationName, ValviNoPlugIn.Instance?.Version));
                }
                return manager;
            }
        }

        public static ILicense CurrentLicense => Manager.CurrentLicense();

        public static bool IsValid => CurrentLicense?.IsValid() == true;

        public static string LicenseStatusUserDescription => IsValid ? $"{strings.Licensing}: {CurrentLicense.Key}" : strings.LicenseNotValid;

        public static bool Activate(string key, out string error)
        {
            try
            {
                error = null;
                return Manager.ActivateLicense(LicenseID.FromKey(key)).IsValid();
            }
            catch (LicenseSpringException ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public static bool Deactivate(out string info)
        {
            var license = CurrentLicense;
            if (license == null)
            {
                info = strings.LicenseNotValid;
                return false;
            }
            license.Deactivate(true);
            info = strings.LicenseSuccessfullyDeactivated;
            return true;
        }
    }
}
