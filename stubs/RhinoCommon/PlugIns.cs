// Stand-in for Rhino (RhinoCommon): plug-ins, commands and command-line input. Loading a plug-in
// assembly and running a typed command are the host's part, done here as Rhino does them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.UI;

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { ErrorNoDialog = -1, ErrorShowDialog = 0, Success = 1 }
    public enum PlugInLoadTime { Disabled = 0, AtStartup = 1, WhenNeeded = 2 }

    public abstract class PlugIn
    {
        static readonly List<PlugIn> _loaded = new List<PlugIn>();
        readonly List<Command> _commands = new List<Command>();
        PersistentSettings _settings;

        public static PlugIn[] LoadedPlugIns => _loaded.ToArray();

        public Assembly Assembly => GetType().Assembly;
        public string Name => Assembly.GetName().Name;
        public string Version => Assembly.GetName().Version.ToString();
        public PersistentSettings Settings => _settings ?? (_settings = PersistentSettings.Load(Name));
        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
        public Command[] GetCommands() => _commands.ToArray();

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
        protected virtual void OnShutdown() { }
        protected virtual bool ShouldCallWriteDocument(FileWriteOptions options) => false;
        protected virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) { }
        protected virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) { }
        protected virtual void OptionsDialogPages(List<OptionsDialogPage> pages) { }
        protected virtual void DocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> pages) { }

        internal bool CallShouldCallWriteDocument(FileWriteOptions options) => ShouldCallWriteDocument(options);
        internal void CallWriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) => WriteDocument(doc, archive, options);
        internal void CallReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) => ReadDocument(doc, archive, options);

        /// <summary>The pages the plug-in adds to Options.</summary>
        public List<OptionsDialogPage> GetOptionsPages()
        {
            var pages = new List<OptionsDialogPage>();
            OptionsDialogPages(pages);
            return pages;
        }

        /// <summary>The pages the plug-in adds to Document Properties.</summary>
        public List<OptionsDialogPage> GetDocumentPropertiesPages(RhinoDoc doc)
        {
            var pages = new List<OptionsDialogPage>();
            DocumentPropertiesDialogPages(doc, pages);
            return pages;
        }

        /// <summary>
        /// What Rhino does with a plug-in assembly: makes its PlugIn, calls OnLoad and makes one
        /// instance of each of its commands.
        /// </summary>
        public static PlugIn Load(Assembly assembly)
        {
            var type = assembly.GetTypes().First(t => typeof(PlugIn).IsAssignableFrom(t) && !t.IsAbstract);
            var plugin = (PlugIn)Activator.CreateInstance(type);
            _loaded.Add(plugin);
            foreach (var commandType in assembly.GetTypes().Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var command = (Command)Activator.CreateInstance(commandType);
                command.PlugIn = plugin;
                plugin._commands.Add(command);
            }
            string message = null;
            // A failed OnLoad only writes a message in this stub, and the plug-in stays in
            // LoadedPlugIns with its commands, unlike Rhino, which does not load a plug-in whose
            // OnLoad fails.
            if (plugin.OnLoad(ref message) != LoadReturnCode.Success)
                RhinoApp.WriteLine($"Unable to load {plugin.Name}: {message}");
            return plugin;
        }

        /// <summary>Called when the host closes.</summary>
        public void Shutdown()
        {
            OnShutdown();
            _loaded.Remove(this);
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4 }
    public enum RunMode { Interactive = 0, Scripted = 1 }

    [Flags]
    public enum Style { None = 0, Hidden = 1, ScriptRunner = 2, Transparent = 4, DoNotRepeat = 8, NotUndoable = 16 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandStyleAttribute : Attribute
    {
        public CommandStyleAttribute(Style styles) { Styles = styles; }
        public Style Styles { get; }
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }
        public PlugIns.PlugIn PlugIn { get; internal set; }
        public PersistentSettings Settings => PlugIn.Settings.Child("Commands").Child(EnglishName);

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>The command that is running now, if any.</summary>
        internal static Command Running { get; private set; }

        internal Result Run(RhinoDoc doc, RunMode mode)
        {
            var outer = Running;
            Running = this;
            try
            {
                var result = RunCommand(doc, mode);
                if (result == Result.Cancel) RhinoApp.WriteLine("Command canceled");
                return result;
            }
            finally
            {
                Running = outer;
            }
        }
    }
}

namespace Rhino.Input
{
    public enum GetResult { NoResult = 0, Cancel = 1, Nothing = 2, Option = 3, Number = 4, Point = 6, String = 10, Object = 12 }

    /// <summary>The words of a running macro that answer the command's prompts, in order.</summary>
    static class ScriptInput
    {
        static readonly Queue<string> _words = new Queue<string>();

        internal static List<string> Split(string script)
        {
            var words = new List<string>();
            var word = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            foreach (var c in script)
            {
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                    continue;
                }
                word.Append(c);
                any = true;
            }
            if (any) words.Add(word.ToString());
            return words;
        }

        internal static void Begin(IEnumerable<string> words) { _words.Clear(); foreach (var w in words) _words.Enqueue(w); }
        internal static void End() => _words.Clear();
        internal static void PushFront(string word)
        {
            var rest = _words.ToArray();
            _words.Clear();
            _words.Enqueue(word);
            foreach (var w in rest) _words.Enqueue(w);
        }
        internal static string Next() => _words.Count > 0 ? _words.Dequeue() : null;
        internal static bool IsEnter(string word) => string.Equals(word?.TrimStart('_'), "Enter", StringComparison.OrdinalIgnoreCase);
        internal static bool IsCancel(string word) => string.Equals(word?.TrimStart('_'), "Cancel", StringComparison.OrdinalIgnoreCase)
            || string.Equals(word?.TrimStart('_'), "Escape", StringComparison.OrdinalIgnoreCase);
    }

    public static class RhinoGet
    {
        public static Commands.Result GetString(string prompt, bool acceptNothing, ref string outputString)
        {
            var get = new Custom.GetString();
            get.SetCommandPrompt(prompt);
            get.AcceptNothing(acceptNothing);
            switch (get.GetLiteralString())
            {
                case GetResult.String: outputString = get.StringResult(); return Commands.Result.Success;
                case GetResult.Nothing: return Commands.Result.Nothing;
                default: return Commands.Result.Cancel;
            }
        }
    }
}

namespace Rhino.Input.Custom
{
    public class OptionToggle
    {
        public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; OffValue = offValue; OnValue = onValue; }
        public bool CurrentValue { get; set; }
        internal string OffValue { get; }
        internal string OnValue { get; }
    }

    public class CommandLineOption
    {
        internal CommandLineOption(int index, string englishName) { Index = index; EnglishName = englishName; }
        public int Index { get; }
        public string EnglishName { get; }
        public int CurrentListOptionIndex { get; internal set; }
        internal OptionToggle Toggle;
        internal Type EnumType;
        internal string[] ListValues;
    }

    public abstract class GetBaseClass
    {
        protected string Prompt;
        protected bool Nothing;
        public void SetCommandPrompt(string prompt) => Prompt = prompt;
        public void AcceptNothing(bool enable) => Nothing = enable;
        protected GetResult Empty => Nothing ? GetResult.Nothing : GetResult.Cancel;
    }

    public class GetString : GetBaseClass
    {
        string _result;
        public string StringResult() => _result;
        public GetResult Get() => GetLiteralString();

        public GetResult GetLiteralString()
        {
            var word = ScriptInput.Next();
            if (word == null || ScriptInput.IsEnter(word)) return Empty;
            if (ScriptInput.IsCancel(word)) return GetResult.Cancel;
            _result = word;
            return GetResult.String;
        }
    }

    public class GetOption : GetBaseClass
    {
        readonly List<CommandLineOption> _options = new List<CommandLineOption>();
        CommandLineOption _chosen;
        bool _strings;

        public void ClearCommandOptions() => _options.Clear();
        public void AcceptString(bool enable) => _strings = enable;

        CommandLineOption Add(string englishName)
        {
            var option = new CommandLineOption(_options.Count + 1, englishName);
            _options.Add(option);
            return option;
        }
        public int AddOption(string englishName) => Add(englishName).Index;
        /// <summary>
        /// The option value is ignored in this stub, unlike Rhino, which shows it after the option
        /// name in the prompt.
        /// </summary>
        public int AddOption(string englishName, string englishOptionValue) => Add(englishName).Index;
        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue)
        {
            var option = Add(englishName);
            option.Toggle = toggleValue;
            return option.Index;
        }
        public int AddOptionEnumList<T>(string englishName, T defaultValue) where T : struct, IConvertible
        {
            var option = Add(englishName);
            option.EnumType = typeof(T);
            option.ListValues = Enum.GetNames(typeof(T));
            option.CurrentListOptionIndex = Array.IndexOf(option.ListValues, defaultValue.ToString());
            return option.Index;
        }

        public CommandLineOption Option() => _chosen;
        public T GetSelectedEnumValue<T>() where T : struct, IConvertible => (T)Enum.Parse(typeof(T), _chosen.ListValues[_chosen.CurrentListOptionIndex]);

        /// <summary>Reads the next word: Enter, an option (Name or Name=Value), or a string.</summary>
        public GetResult Get()
        {
            var word = ScriptInput.Next();
            if (word == null || ScriptInput.IsEnter(word)) return Empty;
            if (ScriptInput.IsCancel(word)) return GetResult.Cancel;
            var parts = word.Split(new[] { '=' }, 2);
            var name = parts[0].TrimStart('_');
            var value = parts.Length > 1 ? parts[1].TrimStart('_') : null;
            _chosen = _options.FirstOrDefault(o => string.Equals(o.EnglishName, name, StringComparison.OrdinalIgnoreCase));
            if (_chosen == null)
            {
                RhinoApp.WriteLine($"Unknown command option \"{word}\".");
                return _strings ? GetResult.String : GetResult.Cancel;
            }
            if (_chosen.Toggle != null)
            {
                var toggle = _chosen.Toggle;
                toggle.CurrentValue = value == null ? !toggle.CurrentValue : string.Equals(value, toggle.OnValue, StringComparison.OrdinalIgnoreCase);
            }
            else if (_chosen.ListValues != null && value != null)
            {
                var index = Array.FindIndex(_chosen.ListValues, v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0) return GetResult.Cancel;
                _chosen.CurrentListOptionIndex = index;
            }
            else if (value != null)
            {
                ScriptInput.PushFront(value);
            }
            return GetResult.Option;
        }
    }
}
