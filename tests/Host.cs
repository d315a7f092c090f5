using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using TELSAZO.Palette.Extensions;
using swf = System.Windows.Forms;

namespace TELSAZO.Palette.Tests
{
    /// <summary>
    /// The plug-in as the host runs it: one UI thread with the Eto application on the stand-in
    /// platform, the plug-in loaded once, each test on a fresh copy of the example document.
    /// </summary>
    static class Host
    {
        static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        public static readonly string Settings = Path.Combine(Path.GetTempPath(), "valvino-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string StaleToolbar = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "\\McNeel\\Rhinoceros\\7.0\\UI\\Plug-ins\\TELSAZO.Palette.rui".TrimStart('\\'));
        public static PlugIn Plugin { get; private set; }

        static readonly Lazy<bool> _started = new Lazy<bool>(Start);

        // Started outside the type's initialiser: the UI thread reads the type's fields.
        static bool Start()
        {
            // An earlier version was used here and left its toolbar file behind.
            Directory.CreateDirectory(Settings);
            File.WriteAllText(Path.Combine(Settings, "TELSAZO.Palette.settings.json"), "{ \"Values\": { \"LastUsedPlugInVersion\": \"0.9.0.0\" } }");
            Directory.CreateDirectory(Path.GetDirectoryName(StaleToolbar.Replace('\\', '/')));
            File.WriteAllText(StaleToolbar, "toolbar");
            Environment.SetEnvironmentVariable("RHINO_SETTINGS_DIR", Settings);
            var ready = new ManualResetEventSlim();
            Exception failed = null;
            var thread = new Thread(() =>
            {
                try
                {
                    swf.Application.SetUnhandledExceptionMode(swf.UnhandledExceptionMode.ThrowException);
                    new Eto.Forms.Application(new Eto.StandIn.WinForms.Platform());
                    // As in the host's run loop: background work reports back on this thread.
                    SynchronizationContext.SetSynchronizationContext(new swf.WindowsFormsSynchronizationContext());
                    Plugin = PlugIn.Load(typeof(ValviNoPlugIn).Assembly);
                }
                catch (Exception ex) { failed = ex; }
                ready.Set();
                foreach (var action in _work.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            if (failed != null) throw failed;
            return true;
        }

        /// <summary>Runs the test body on the UI thread.</summary>
        public static void Run(Action body)
        {
            _ = _started.Value;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _work.Add(() => { try { body(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>A fresh copy of the example document, open and active, with the EULA accepted.</summary>
        public static RhinoDoc OpenExample(bool acceptEula = true)
        {
            foreach (var open in RhinoDoc.OpenDocuments()) open.Dispose();
            var folder = Path.Combine(Settings, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "Example.3dm");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.3dm"), path);
            if (acceptEula) TELSAZO.Licensing.EULAManagement.SetEULAAcceptanceMetadata(Plugin, "1.0");
            // Settings a test changed don't reach the next one.
            Plugin.Settings.ApplyDefaultSettings(true);
            Plugin.Settings.SetDefaultDPI(150);
            return RhinoDoc.Open(path, out _);
        }

        /// <summary>Lets the UI thread handle its pending messages until the condition holds.</summary>
        public static bool Pump(Func<bool> until, int milliseconds = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!until() && DateTime.Now < end)
            {
                swf.Application.DoEvents();
                Thread.Sleep(20);
            }
            return until();
        }

        /// <summary>When a window with this title opens, hands it to the answer (which clicks or closes it).</summary>
        public static void WhenShown(string title, Action<swf.Form> answer, string except = null)
        {
            var timer = new swf.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = swf.Application.OpenForms.Cast<swf.Form>().FirstOrDefault(f => f.Visible && f.Text.Contains(title) && (except == null || !f.Text.Contains(except)));
                if (form == null) return;
                timer.Stop();
                answer(form);
            };
            timer.Start();
        }

        public static T Find<T>(swf.Control parent, string text = null) where T : swf.Control =>
            parent.Controls.Cast<swf.Control>().SelectMany(c => new[] { c as T }.Concat(new[] { Find<T>(c, text) }))
                .FirstOrDefault(c => c != null && (text == null || c.Text.Replace("&", "") == text));

        public static void Click(swf.Form form, string text) => Click(Find<swf.Button>(form, text));
        public static void Click(swf.Control control) =>
            typeof(swf.Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });

        /// <summary>The field of a view or command, as its handlers see it.</summary>
        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        public static object Call(object owner, string name, params object[] args) =>
            owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);

        /// <summary>
        /// A command's logic as it runs once its licence and EULA checks have passed, with the
        /// words of a macro answering its prompts.
        /// </summary>
        public static Result Licensed(string englishName, RunMode mode, string words = "")
        {
            var command = Plugin.GetCommands().First(c => c.EnglishName == englishName);
            var input = typeof(RhinoApp).Assembly.GetType("Rhino.Input.ScriptInput");
            var split = (System.Collections.Generic.List<string>)input.GetMethod("Split", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { words });
            input.GetMethod("Begin", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { split });
            // The command is running while its logic runs, as Command.Run has it.
            var running = typeof(Command).GetProperty("Running", BindingFlags.Static | BindingFlags.NonPublic);
            running.SetValue(null, command);
            try { return (Result)Call(command, "CommandLogic", RhinoDoc.ActiveDoc, mode); }
            finally
            {
                input.GetMethod("End", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                running.SetValue(null, null);
            }
        }

        /// <summary>What the command line shows from here on.</summary>
        public static Func<string> History()
        {
            var start = RhinoApp.CommandHistoryWindowText.Length;
            return () => RhinoApp.CommandHistoryWindowText.Substring(start);
        }
    }
}
