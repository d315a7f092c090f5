/*
 * Sends errors, warnings, info and debug messages to Rollbar, each with a snapshot of machine,
 * plug-in and Rhino license details. Logger configures the shared Rollbar instance the first time
 * Log is read, using a token taken from plug-in settings. DebugInfo builds a new dictionary on
 * every read, so the extra entry the commented LogError overload adds appears only in that one
 * report. ManageErrorWithUserFeedbackOpportunity sends nothing itself; it opens a support dialog
 * for the exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using Rollbar;
using IRollbar = Rollbar.IRollbar;
using ILogger = Rollbar.ILogger;
using RollbarLocator = Rollbar.RollbarLocator;
using RollbarLoggerConfig = Rollbar.RollbarLoggerConfig;
using PlugInSettings = TELSAZO.Palette.Properties.Settings;
using SettingKeys = TELSAZO.Palette.Data.SettingKeys;
using TELSAZO.Palette.Views;

namespace TELSAZO.Logging
{
    static class DebugInfo
    {
        /// <summary>
        /// Built anew on every read: Rhino flags and the version become strings, and null license
        /// or login names become empty strings.
        /// </summary>
        internal static IDictionary<string, object> EnvironmentInfo
        {
            get
            {
                return new Dictionary<string, object> {
                        { "UserName", System.Environment.UserName },
                                     { "PlugInVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString() },
                                  { "PlugInInformationalVersion",FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion},
                                      { "MachineName", System.Environment.MachineName },
                            { "CurrentDirectory", System.Environment.CurrentDirectory },
                               { "UserInteractive", System.Environment.UserInteractive },
                                    { "IsPreRelease", $"{RhinoApp.IsPreRelease}"},
                            { "IsRunningAutomated", $"{RhinoApp.IsRunningAutomated}"},
                               { "IsRunningHeadless", $"{RhinoApp.IsRunningHeadless}"},
                              { "LicenseUserName", RhinoApp.LicenseUserName ?? "" },
                      { "LicenseUserOrganization", RhinoApp.LicenseUserOrganization ?? "" },
                               { "LoggedInUserName", RhinoApp.LoggedInUserName ?? "" },
                                   { "SerialNumber", RhinoApp.SerialNumber ?? "" },
                                          { "Version", $"{RhinoApp.Version}"},
                    };
            }
        }
    }
    static class Logger
    {
        /// <summary>
        /// Cached after the first configuration, so every later call reuses the same instance.
        /// </summary>
        static IRollbar log;

        internal static IRollbar Log
        {
            get
            {
                if (log == null)
                {
                    // Dashes are stripped from the setting's text before use; a value such as
                    // "12-ab" becomes "12ab".
                    string token = PlugInSettings.Default.RollbarToken.ToString().Replace("-", string.Empty);

                    log =
                        RollbarLocator
                            .RollbarInstance
                            .Configure(new RollbarLoggerConfig
                                (token, null));
                }

                return log;
            }
        }

        public static void LogError(Object obj)
        {
            Log.Error(obj, DebugInfo.EnvironmentInfo);
        }

        public static void LogWarning(Object obj)
        {
            Log.Warning(obj, DebugInfo.EnvironmentInfo);
        }

        public static void LogInfo(Object obj)
        {
            Log.Info(obj, DebugInfo.EnvironmentInfo);
        }

        public static void Debug(Object obj)
        {
            Log.Debug(obj, DebugInfo.EnvironmentInfo);
        }

        /// <summary>
        /// The comment is added to a fresh dictionary, so it is not carried into later reports.
        /// </summary>
        public static void LogError(Object obj, string comment)
        {
            var environmentInfo = DebugInfo.EnvironmentInfo;

            environmentInfo.Add("UserComment", comment);
            Log.Error(obj, environmentInfo);
        }

        /// <summary>
        /// Shows a modal support dialog over Rhino's main window, passing the exception for the
        /// user to comment on.
        /// </summary>
        public static void ManageErrorWithUserFeedbackOpportunity(Exception ex, RhinoDoc doc)
        {
            // show feedback panel.
            new EtoSupport(doc, ex).ShowModal(RhinoEtoApp.MainWindow);
        }
    }
}
