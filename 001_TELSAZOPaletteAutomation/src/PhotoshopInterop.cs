/*
 * Drives Photoshop through COM automation. Each public operation creates its own application
 * object from the "Photoshop.Application" ProgID, runs embedded JavaScript resources through
 * DoJavaScript, parses the reply as a ScriptResult and releases the COM object before returning.
 * Queue jobs take one of two paths: the document update path builds a working file from a template
 * when none exists, synchronises it and exports an image, while the other path goes to
 * BuildTemplate. A static report reads the registry for installed versions and asks for running
 * instances by ProgID. No state is shared between calls.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace TELSAZO.Palette.Automation
{
    public class PhotoshopInterop : IGraphicsInterop
    {
        /// <summary>
        /// Returns null instead of throwing when the object cannot be created. Callers must check
        /// for null and pass on the localized text from message, which is also set on success.
        /// </summary>
        private dynamic PhotoshopApplication(out string message)
        {
            try
            {
                // Passing true makes an unregistered ProgID throw, so that case lands in the catch
                // below rather than yielding a null type.
                var type = Type.GetTypeFromProgID("Photoshop.Application", true);
                var ps = Activator.CreateInstance(type);

                message = Language.strings.SuccessfullyInstancedPhotoshop;
                return ps;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex, DebugInfo.EnvironmentInfo);
                message = Language.strings.ErrorAutomatingPhotoshop + " " + ex.Message;
                return null;
            }
        }
      
        /// <summary>
        /// Reports availability unconditionally; whether Photoshop can actually be started only
        /// shows when PhotoshopApplication runs.
        /// </summary>
        public bool IsAvailable()
        {
            return true;
        }

        /// <summary>
        /// Clears Photoshop's caches (undo history, clipboard and histories: psAllCaches = 4).
        /// </summary>
        public bool Purge()
        {
            var ps = PhotoshopApplication(out string error_message);
            if (ps == null)
            {
                Logger.Log.Error(error_message);
                return false;
            }
            try
            {
                ps.Purge(4);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex, DebugInfo.EnvironmentInfo);
                return false;
            }
            finally
            {
                // Runs after both the return and the catch, so the COM reference is released
                // exactly once per call that created it.
                Marshal.ReleaseComObject(ps);
            }
        }

        /// <summary>
        /// Routes a queued job by its action. Any other action returns false with the
        /// invalid-action text and never creates a Photoshop instance.
        /// </summary>
        public bool ProcessFile(QueueJob job, out string message)
        {
            switch (job.Action)
            {
                case (QueueJob.JobType.UpdatePhotoshop):
                    return this.ProcessFile(job.WorkingFilePath, job.TemplateFilePath, job.DPI, job.Width, job.Height, out message);
                case (QueueJob.JobType.PrepareTemplate):
                    return this.BuildTemplate(job.WorkingFilePath, job.TemplateSaveFilePath, true, out message);
                default:
                    message = Language.strings.InvalidAction;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Works in three steps that share one COM instance: build the working file from the
        /// template if it is missing, synchronise it to the given width, height and dpi, then
        /// export a jpg. With no enclosing finally, each early return releases the instance itself.
        /// </summary>
        public bool ProcessFile(string working_file_path, string template_file_path, int dpi, int width, int height, out string message)
        {
            string error_message;
            dynamic ps = PhotoshopApplication(out error_message);
            if (ps == null)
            {
                message = error_message;
                return false;
            }

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // The template step runs only when the working file is missing; an existing working
            // file is reused as it stands.
            if (!File.Exists(working_file_path))
            {
                try
                {
                    // The script receives width, height, dpi, template path and working path in
                    // that order, and this order must match how the script reads its arguments.
                    var script_result = ScriptResult.Deserialize(ps.DoJavaScript(Properties.Resources.prime_template, new object[] { width, height, dpi, template_file_path, working_file_path }, 1));
                    if (!script_result.Success)
                    {
                        Logger.Log.Error(script_result.ToString());
                        Marshal.ReleaseComObject(ps);
                        message = script_result.Message;
                        return false;
                    }
                }
                catch(Exception ex)
                {
                    message = ex.Message;
                    Logger.Log.Error(ex);
                    Marshal.ReleaseComObject(ps);
                    return false;
                }
                finally
                {
                    // Prints the milliseconds elapsed so far, on success and on failure alike.
                    Console.WriteLine(stopwatch.ElapsedMilliseconds.ToString());
                }
            }

            // The path is checked again after the template step, so that a run which leaves no
            // file at the path ends the job here with a warning instead of inside the synchronise
            // script.
            if (!File.Exists(working_file_path))
            {
                message = $"{Language.strings.NoWorkingFile} {working_file_path}. {Language.strings.Aborting}!";
                Logger.Log.Warning(message);
                Marshal.ReleaseComObject(ps);
                return false;
            }

            try
            {
                // The argument order differs from the template step: the working path comes first,
                // then width, height and dpi.
                var script_result = ScriptResult.Deserialize(ps.DoJavaScript(Properties.Resources.synchronise_pdfs, new object[] { working_file_path, width, height, dpi }, 1));
                if (!script_result.Success)
                {
                    Logger.Log.Error(script_result);
                    Marshal.ReleaseComObject(ps);
                    message = script_result.Message;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
                Marshal.ReleaseComObject(ps);
                message = ex.Message;
                return false;
            }
            finally
            {
                Console.WriteLine(stopwatch.ElapsedMilliseconds.ToString());
            }

            // The export reuses the still-open instance, which is released only after it returns.
            ExportImage(ps, working_file_path, "jpg");

            Marshal.ReleaseComObject(ps);

            message = Language.strings.Success + "!";

            return true;
        }

        /// <summary>
        /// Opens its own instance and releases it in the finally, whatever the export returns or
        /// throws.
        /// </summary>
        public bool ExportImage(string working_file_path, string format)
        {
            string error_message;

            var ps = PhotoshopApplication(out error_message);
            if (ps == null)
            {
                Logger.Log.Error(error_message);
                return false;
            }
            try
            {
                return ExportImage(ps, working_file_path, format);
            }
            finally
            {
                Marshal.ReleaseComObject(ps);
            }
        }

        /// <summary>
        /// Works on an instance owned by the caller and never releases it. Returns false only when
        /// calling the script or parsing its reply throws.
        /// </summary>
        private bool ExportImage(dynamic ps, string working_file_path, string format)
        {
            var stopwatch = new Stopwatch();
            try
            {
                stopwatch.Start();
                Console.WriteLine($"ExportPhotoshopDocumentImage:Start {DateTime.Now}");
                ScriptResult.Deserialize(ps.DoJavaScript(Properties.Resources.export_background, new object[] { working_file_path }, 1));
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex, DebugInfo.EnvironmentInfo);
                Console.WriteLine($"{Language.strings.AutomationError}: {ex.Message}");
                return false;
            }
            finally
            {
                stopwatch.Stop();
                // Integer division truncates to whole seconds, so 2,500 ms prints as 2.
                Console.WriteLine($"ExportPhotoshopDocumentImage:End {Language.strings.Took}:{stopwatch.ElapsedMilliseconds / 1000} {Language.strings.Seconds}.");
            }

            return true;
        }

        /// <summary>
        /// Passes the source path, target path and purge flag to the build_template script. Once
        /// the instance exists, the finally releases it on every path, including a script result
        /// that reports failure.
        /// </summary>
        public bool BuildTemplate(string source_psd_file_path, string target_psdt_file_path, bool purge_unassigned, out string message)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            string error_message;

       

            var ps = PhotoshopApplication(out error_message);
            if (ps == null)
            {
                message = error_message;
                return false;
            }


            try
            {
                var script_result = ScriptResult.Deserialize(ps.DoJavaScript(Properties.Resources.build_template, new object[] { source_psd_file_path, target_psdt_file_path, purge_unassigned }, 1));
                if (!script_result.Success)
                {
                    message = script_result.Message;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex, DebugInfo.EnvironmentInfo);
                message = ex.Message;
                return false;
            }
            finally
            {
                stopwatch.Stop();
                // The same whole-second truncation applies: 999 ms prints as 0.
                Console.WriteLine($"{Language.strings.Took}:{stopwatch.ElapsedMilliseconds / 1000} {Language.strings.Seconds}.");
                Marshal.ReleaseComObject(ps);
            }

            message = $"{Language.strings.TemplateSaved}!";
            return true;
        }

        /// <summary>
        /// Lists the Photoshop installs found under HKLM\Software, then any running instances of
        /// the native installs. Returns an empty string when nothing is found.
        /// </summary>
        public static string ReportPhotoshopStatus()
        {
            string status = string.Empty;

            var product_IDs_32 = new List<string>();
            var product_IDs_64 = new List<string>();

            using RegistryKey local_machine = Registry.LocalMachine.OpenSubKey("Software");
            // If the Software key cannot be opened, the localized not-found text is returned in
            // place of a list.
            if (local_machine == null)
            {
                return Language.strings.RegistryKeyNotFound;
            }

            // The native branch holds the installs of the operating system's own bitness.
            var native_product_IDs = Environment.Is64BitOperatingSystem ? product_IDs_64 : product_IDs_32;
            // Probe disposes the Adobe key it is given, so the key is not used after this call.
            var native_versions = Probe(local_machine.OpenSubKey("Adobe"), Environment.Is64BitOperatingSystem ? "64" : "32");
            if (native_versions.Count > 0)
            {
                foreach (var installed in native_versions)
                {
                    // Keeps the part of the version key name before its first dot, so a key named
                    // "24.0" becomes "Photoshop.Application.24".
                    native_product_IDs.Add("Photoshop.Application." + installed.Version.Substring(0, installed.Version.IndexOf('.')));
                }
            }

            if (Environment.Is64BitOperatingSystem)
            {
                // The Wow6432Node branch, which holds the 32-bit installs, is read only on a
                // 64-bit operating system, because that node is absent on 32-bit systems.
                using var wow6432Node = local_machine.OpenSubKey("Wow6432Node");
                if (wow6432Node != null)
                {
                    // On a 64-bit system these IDs go only to the 32-bit list, which is not used
                    // for the running-instance lookup below.
                    var versions32 = Probe(wow6432Node.OpenSubKey("Adobe"), "32");
                    foreach (var installed in versions32)
                    {
                        product_IDs_32.Add("Photoshop.Application." + installed.Version.Substring(0, installed.Version.IndexOf('.')));
                    }
                }
            }

            // 32-bit entries are written before 64-bit ones, each starting with a newline, so a
            // non-empty report begins with "\n".
            foreach (var product_id in product_IDs_32)
            {
                status += $"\n{product_id} (32 bit)";
            }
            foreach (var product_id in product_IDs_64)
            {
                status += $"\n{product_id} (64 bit)";
            }

            // Running instances are looked up by the IDs of the native installs.
            foreach (dynamic instance in ROTUtilities.GetRunningInstances(native_product_IDs.ToArray()))
            {  
               // Each running instance adds one formatted line carrying its Version property.
               status += string.Format(Language.strings.RunningPhotoshopVersion, instance.Version);
            }

            return status;
        }

        /// <summary>
        /// Builds one entry per subkey under the Photoshop key of the given key, tagged with the
        /// bit text. A null key or a missing Photoshop subkey yields an empty list.
        /// </summary>
        private static List<InstalledPhotoshopVersion> Probe(RegistryKey key, string bit)
        {
            var ret = new List<InstalledPhotoshopVersion>();
            // The opened keys, the given one among them, are released when the probe returns.
            using var adobe = key;
            if (key != null)
            {
                using var photoshop = key.OpenSubKey("Photoshop");
                if (photoshop != null)
                {
                    var versions = photoshop.GetSubKeyNames();
                    foreach (string version in versions)
                    {
                        using var adobe_key = photoshop.OpenSubKey(version);
                        // GetValue returns null for an absent ApplicationPath value, so such an
                        // entry keeps a null path instead of failing.
                        ret.Add(new InstalledPhotoshopVersion() {
                            Version = version, ApplicationPath = (string)adobe_key.GetValue("ApplicationPath"), Bit = bit
                        });
                    }
                }
            }
            // Entries keep the order GetSubKeyNames returns, and this order carries into the
            // product IDs built from them.
            return ret;
        }
    }
}
