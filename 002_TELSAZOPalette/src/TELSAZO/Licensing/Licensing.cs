/*
 * Records, checks and clears a user's acceptance of the EULA in the plug-in's persistent settings.
 * Acceptance is stored as the JSON of one EULAAcceptanceMetadata under a single settings key, and
 * it counts as given only when that key exists and its value deserializes.
 * EnsureUserHasAcceptedEULA returns at once when acceptance is stored. Otherwise it shows a modal
 * agreement dialog, and on agreement stores metadata with version "1.0" and logs it.
 */
using System;
using System.Linq;
using System.Reflection;
using TELSAZO.Logging;
using TELSAZO.Palette.Data;
using TELSAZO.Palette.Views;
using Newtonsoft.Json;
using Rhino;
using Rhino.PlugIns;
using Rhino.UI;
using EULA = TELSAZO.Palette.Data.AssemblyResource;

namespace TELSAZO.Licensing
{
    /// <summary>
    /// Serialized whole by Json.NET; each public property becomes one JSON field, so renaming a
    /// property makes stored acceptances lose that field's value.
    /// </summary>
    [Serializable]
    struct EULAAcceptanceMetadata
    {
        public string UserName
        {
            get; set;
        }

        public string MachineName
        {
            get; set;
        }

        public string UserDomainName
        {
            get; set;
        }

        public string OSVersion
        {
            get; set;
        }

        public string LicenseUserName
        {
            get; set;
        }

        public string LicenseUserOrganization
        {
            get; set;
        }

        public string EULAVersion
        {
            get; set;
        }

        public string AssemblyInfo
        {
            get; set;
        }

        public DateTime AcceptanceDate
        {
            get; set;
        }

        internal string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A value that fails to parse is logged and returns null, so a corrupt setting reads as
        /// not accepted and the user is asked again.
        /// </summary>
        internal static EULAAcceptanceMetadata? Deserialize(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<EULAAcceptanceMetadata>(json);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
                return null;
            }
        }
    }

    static class EULAManagement
    {
        /// <summary>
        /// A missing key returns null without trying to deserialize.
        /// </summary>
        internal static EULAAcceptanceMetadata? GetEULAAcceptanceMetadata(this PlugIn plugin)
        {
            if (!plugin.Settings.Keys.Contains(SettingKeys.EULA_ACCEPTANCE_KEY))
            {
                return null;
            }

            return
                EULAAcceptanceMetadata
                    .Deserialize(plugin.Settings.GetString(SettingKeys.EULA_ACCEPTANCE_KEY));
        }

        internal static bool GetUserHasAcceptedEULA(this PlugIn plugin)
        {
            return
                plugin
                    .GetEULAAcceptanceMetadata()
                        .HasValue;
        }

        /// <summary>
        /// Captures the user, machine, OS, Rhino license and assembly identity, with local time,
        /// then hides the key from the settings UI.
        /// </summary>
        internal static void SetEULAAcceptanceMetadata(
            this PlugIn plugin,
            string eula_version)
        {
            var meta =
                new EULAAcceptanceMetadata
                {
                    UserName = System.Environment.UserName,
                    MachineName = System.Environment.MachineName,
                    UserDomainName = System.Environment.UserDomainName,
                    OSVersion = System.Environment.OSVersion.ToString(),
                    LicenseUserName = RhinoApp.LicenseUserName,
                    LicenseUserOrganization = RhinoApp.LicenseUserOrganization,
                    EULAVersion = eula_version,
                    AssemblyInfo = Assembly.GetExecutingAssembly().GetName().ToString(),
                    AcceptanceDate = DateTime.Now
                };

            plugin.Settings.SetString(SettingKeys.EULA_ACCEPTANCE_KEY, meta.Serialize());
            plugin.Settings.HideSettingFromUserInterface(SettingKeys.EULA_ACCEPTANCE_KEY);
        }

        /// <summary>
        /// Deleting the key makes the next EnsureUserHasAcceptedEULA show the dialog again.
        /// </summary>
        internal static void ResetEULAAcceptanceMetadata(this PlugIn plugin)
        {
            plugin.Settings.DeleteItem(SettingKeys.EULA_ACCEPTANCE_KEY);
            RhinoApp.WriteLine("EULA Reset");
        }

        /// <summary>
        /// Closing the dialog without agreeing returns false and stores nothing.
        /// </summary>
        internal static bool EnsureUserHasAcceptedEULA(this PlugIn plugin)
        {
            if (plugin.GetUserHasAcceptedEULA())
            {
                return true;
            }

            // need to request that the user accept an EULA.
            var eula = new EtoEULA(RhinoDoc.ActiveDoc);

            eula.ShowModal(RhinoEtoApp.MainWindow);

            if (eula.UserAgreedToTerms)
            {
                plugin.SetEULAAcceptanceMetadata("1.0");

                Logger.LogInfo(plugin.GetEULAAcceptanceMetadata());

                return true;
            }

            return false;
        }
    }
}
