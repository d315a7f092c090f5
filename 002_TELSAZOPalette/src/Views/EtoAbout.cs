/*
 * Fills the About dialog from the assembly's version and company info, the plug-in's application
 * name, an environment report, the PhotoshopInterop status and the license status text. The
 * environment report lists the OS name, version, build and installation type, then free physical
 * memory in GB, plus a note when running under Mono. The dialog icon is replaced only when the
 * themed handler is in use.
 */
using System;
using System.Reflection;
using TELSAZO.Palette.Automation;
using TELSAZO.Palette.Data;
using TELSAZO.Palette.Extensions;
using TELSAZO.Palette.Language;
using TELSAZO.Palette.Licensing;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.UI.Controls;

namespace TELSAZO.Palette.Views
{
    public class EtoAbout : AboutDialog
    {
        public EtoAbout
            (RhinoDoc doc
            )
        {
            // The version comes from the assembly's ProductVersion, the same value the plug-in
            // uses to track upgrades.
            Title = $"{ValviNoPlugIn.Instance.AssemblyInformationalVersion} {strings.About}";

            Copyright = $"{ValviNoPlugIn.Instance.AssemblyCompanyName}" ?? "";

            ProgramName = TELSAZO.Palette.Properties.Settings.Default.InformalApplicationName;

            Version = $"{ValviNoPlugIn.Instance.AssemblyInformationalVersion}" ?? "";

            WebsiteLabel = "plugin-vendor.example";

            Website =
                new Uri("http://www.plugin-vendor.example");

            Logo = AssemblyResource.plugin_logo_64x64_eto;

            ProgramDescription =
                $@"
{strings.MarketingTag}
{this.ReportEnvironment()}
{PhotoshopInterop.ReportPhotoshopStatus()}

{strings.BetaTestingStatement}";

            License = LicenseSpringLicensing.LicenseStatusUserDescription;

            // Only the themed handler exposes the window whose icon can be set; with any other
            // handler the default icon stays.
            if (Handler is Eto.Forms.ThemedControls.ThemedAboutDialogHandler handler)
            {
                handler.Control.Icon = AssemblyResource.appicon_eto;
            }
        }

        /// <summary>
        /// Builds the OS line first, then a new line with free memory in GB, and appends the Mono
        /// note directly after the memory figure.
        /// </summary>
        string ReportEnvironment()
        {
            // The machine's free physical memory.
            Int64 available_memory = (Int64)new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory;

            string result;

            result = $"{HostUtils.OperatingSystemProductName} {HostUtils.OperatingSystemVersion} (build:{HostUtils.OperatingSystemBuildNumber}) {HostUtils.OperatingSystemInstallationType}" +
                    $"\n{strings.AvailableMemory}: {available_memory.ToMemorySize(Int64_ExtensionMethods.SizeUnits.GB)}";

            if (HostUtils.RunningInMono)
            {
                result += strings.RunningInMono;
            }

            return result;
        }
    }
}
