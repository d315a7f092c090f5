// Stand-in for Rhino (RhinoCommon): the application, documents, units and persistent settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.PlugIns;

namespace Rhino
{
    public enum UnitSystem { None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Inches = 8, Feet = 9 }

    public static class RhinoMath
    {
        static double Metres(UnitSystem unit)
        {
            switch (unit)
            {
                case UnitSystem.Microns: return 1e-6;
                case UnitSystem.Millimeters: return 1e-3;
                case UnitSystem.Centimeters: return 1e-2;
                case UnitSystem.Kilometers: return 1e3;
                case UnitSystem.Inches: return 0.0254;
                case UnitSystem.Feet: return 0.3048;
                default: return 1;
            }
        }

        /// <summary>The factor that turns a length in one unit into the other: Inches to Millimeters is 25.4.</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to) => Metres(from) / Metres(to);
    }

    public static class RhinoApp
    {
        static readonly StringBuilder _history = new StringBuilder();

        /// <summary>
        /// Fixed at 8.0 in this stub, unlike Rhino, which reports the version of the running
        /// application.
        /// </summary>
        public static Version Version => new Version(8, 0);
        /// <summary>
        /// Gives the operating-system account name in this stub, unlike Rhino, which gives the name
        /// the license is registered to.
        /// </summary>
        public static string LicenseUserName => Environment.UserName;
        public static string LicenseUserOrganization => string.Empty;
        public static string LoggedInUserName => Environment.UserName;
        public static string SerialNumber => string.Empty;
        /// <summary>
        /// These three are fixed at false in this stub, unlike Rhino, which reports whether the
        /// running build is a pre-release, was started through automation, or runs with no user
        /// interface.
        /// </summary>
        public static bool IsPreRelease => false;
        public static bool IsRunningAutomated => false;
        public static bool IsRunningHeadless => false;

        /// <summary>Everything written to the command line since the start.</summary>
        public static string CommandHistoryWindowText { get { lock (_history) return _history.ToString(); } }
        public static event EventHandler<string> CommandLineWritten;

        public static void Write(string message)
        {
            lock (_history) _history.Append(message);
            CommandLineWritten?.Invoke(null, message);
        }
        public static void WriteLine(string message) => Write(message + Environment.NewLine);
        public static void WriteLine(string format, params object[] args) => WriteLine(string.Format(format, args));

        public static event EventHandler Idle;
        /// <summary>The host's idle loop calls this when it has nothing else to do.</summary>
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        /// <summary>
        /// Runs a macro as typed on the command line: "_-Name Opt=Value Literal _Enter". A leading
        /// '-' runs the command scripted; the rest of the words answer its prompts. From inside a
        /// running command only a command styled ScriptRunner may run one.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            var words = Input.ScriptInput.Split(script);
            if (words.Count == 0) return false;
            var running = Command.Running;
            if (running != null && !running.GetType().GetCustomAttributes(typeof(CommandStyleAttribute), false).Cast<CommandStyleAttribute>().Any(a => a.Styles.HasFlag(Style.ScriptRunner)))
            {
                WriteLine($"Unable to run \"{script.Trim()}\": {running.EnglishName} is not a script runner command.");
                return false;
            }
            var name = words[0].TrimStart('~', '_', '!', ' ');
            var mode = name.StartsWith("-") ? RunMode.Scripted : RunMode.Interactive;
            name = name.TrimStart('-', '_');
            if (echo) WriteLine("Command: " + script.Trim());
            Input.ScriptInput.Begin(words.Skip(1));
            try
            {
                var doc = RhinoDoc.ActiveDoc;
                switch (name.ToLowerInvariant())
                {
                    case "save": return doc != null && (doc.Path != null ? doc.Save() : SaveAs(doc));
                    // _RefreshAllTextures does nothing in this stub and only reports success,
                    // unlike Rhino, which reloads the document's textures.
                    case "refreshalltextures": return true;
                }
                var command = PlugIn.LoadedPlugIns.SelectMany(p => p.GetCommands())
                    .FirstOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
                if (command == null)
                {
                    WriteLine($"Unknown command: {name}");
                    return false;
                }
                var result = command.Run(doc, mode);
                return result == Result.Success;
            }
            finally
            {
                Input.ScriptInput.End();
            }
        }

        /// <summary>_Save of a document that has no file yet asks for one, as Save As does.</summary>
        static bool SaveAs(RhinoDoc doc)
        {
            var dialog = new Eto.Forms.SaveFileDialog { Filters = { new Eto.Forms.FileFilter("Rhino 3D Models", ".3dm") } };
            return dialog.ShowDialog(UI.RhinoEtoApp.MainWindow) == Eto.Forms.DialogResult.Ok && doc.SaveAs(dialog.FileName);
        }
    }

    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
    }

    public class DocumentOpenEventArgs : DocumentEventArgs
    {
        public DocumentOpenEventArgs(RhinoDoc doc, string fileName, bool merge, bool reference) : base(doc)
        {
            FileName = fileName; Merge = merge; Reference = reference;
        }
        public string FileName { get; }
        public bool Merge { get; }
        public bool Reference { get; }
    }

    public class DocumentSaveEventArgs : DocumentEventArgs
    {
        public DocumentSaveEventArgs(RhinoDoc doc, string fileName) : base(doc) { FileName = fileName; }
        public string FileName { get; }
    }

    public class RhinoDoc : IDisposable
    {
        static readonly List<RhinoDoc> _open = new List<RhinoDoc>();
        static uint _next_serial = 1;

        RhinoDoc()
        {
            RuntimeSerialNumber = _next_serial++;
            Layers = new LayerTable(this);
            Objects = new ObjectTable(this);
            Views = new ViewTable(this);
            InstanceDefinitions = new InstanceDefinitionTable(this);
        }

        public static RhinoDoc ActiveDoc { get; set; }
        public static RhinoDoc[] OpenDocuments() => _open.ToArray();
        public static RhinoDoc FromRuntimeSerialNumber(uint serialNumber) => _open.FirstOrDefault(d => d.RuntimeSerialNumber == serialNumber);

        public static event EventHandler<DocumentEventArgs> NewDocument;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocumentInitialViewUpdate;
        public static event EventHandler<DocumentSaveEventArgs> EndSaveDocument;
        public static event EventHandler<DocumentEventArgs> CloseDocument;

        public uint RuntimeSerialNumber { get; }
        public string Path { get; private set; }
        public string Name => Path == null ? null : System.IO.Path.GetFileName(Path);
        public bool Modified { get; set; }
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public LayerTable Layers { get; }
        public ObjectTable Objects { get; }
        public ViewTable Views { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public HatchPatternTable HatchPatterns { get; } = new HatchPatternTable();
        public BitmapTable Bitmaps { get; } = new BitmapTable();
        public int CurrentLayerIndex { get; set; }

        /// <summary>New objects go to the current layer, and onto the page of a layout whose page (not a detail) is active.</summary>
        public ObjectAttributes CreateDefaultAttributes()
        {
            var attributes = new ObjectAttributes { LayerIndex = CurrentLayerIndex };
            if (Views.ActiveView is Display.RhinoPageView page && page.ActiveDetail == null)
            {
                attributes.Space = ActiveSpace.PageSpace;
                attributes.ViewportId = page.MainViewport.Id;
            }
            return attributes;
        }

        static RhinoDoc Add(RhinoDoc doc)
        {
            _open.Add(doc);
            ActiveDoc = doc;
            return doc;
        }

        /// <summary>A new document: a Default layer and the Top and Perspective views.</summary>
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            // The template file name is ignored in this stub, unlike Rhino, which starts the new
            // document from that template.
            var doc = Add(new RhinoDoc());
            doc.Layers.Add(new Layer { Name = "Default" });
            doc.Views.Add(new Display.RhinoView(doc, "Top", Guid.Empty));
            doc.Views.Add(new Display.RhinoView(doc, "Perspective", Guid.Empty));
            NewDocument?.Invoke(null, new DocumentEventArgs(doc));
            return doc;
        }

        /// <summary>Opens a document in the stand-in's own format (JSON in a .3dm file).</summary>
        public static RhinoDoc Open(string filePath, out bool wasAlreadyOpen)
        {
            var full = System.IO.Path.GetFullPath(filePath);
            var open = _open.FirstOrDefault(d => d.Path == full);
            wasAlreadyOpen = open != null;
            if (open != null) { ActiveDoc = open; return open; }
            var doc = new RhinoDoc { Path = full };
            DocumentFile.Read(doc, full);
            Add(doc);
            var args = new DocumentOpenEventArgs(doc, full, false, false);
            EndOpenDocument?.Invoke(null, args);
            EndOpenDocumentInitialViewUpdate?.Invoke(null, args);
            return doc;
        }

        public bool Save() => Path != null && SaveAs(Path);

        public bool SaveAs(string file3dmPath)
        {
            var full = System.IO.Path.GetFullPath(file3dmPath);
            DocumentFile.Write(this, full);
            Path = full;
            Modified = false;
            EndSaveDocument?.Invoke(null, new DocumentSaveEventArgs(this, full));
            return true;
        }

        public void Dispose()
        {
            if (!_open.Remove(this)) return;
            CloseDocument?.Invoke(null, new DocumentEventArgs(this));
            if (ActiveDoc == this) ActiveDoc = _open.LastOrDefault();
        }

        public override string ToString() => Name ?? "Untitled";
    }

    /// <summary>Settings a plug-in or command keeps between runs, in a file of its own.</summary>
    public class PersistentSettings
    {
        readonly PersistentSettings _root;
        readonly string _file;
        internal readonly SortedDictionary<string, string> Values = new SortedDictionary<string, string>();
        readonly Dictionary<string, string> _defaults = new Dictionary<string, string>();
        internal readonly SortedSet<string> Hidden = new SortedSet<string>();
        internal readonly SortedDictionary<string, PersistentSettings> Children = new SortedDictionary<string, PersistentSettings>();

        PersistentSettings(PersistentSettings root, string file) { _root = root ?? this; _file = file; }

        /// <summary>The settings kept in the named file under RHINO_SETTINGS_DIR (default ~/.config/RhinoStandIn).</summary>
        internal static PersistentSettings Load(string name)
        {
            var dir = Environment.GetEnvironmentVariable("RHINO_SETTINGS_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "RhinoStandIn");
            var settings = new PersistentSettings(null, System.IO.Path.Combine(dir, name + ".settings.json"));
            if (File.Exists(settings._file))
                DocumentFile.ReadSettings(settings, File.ReadAllText(settings._file));
            return settings;
        }

        internal PersistentSettings Child(string key)
        {
            if (!Children.TryGetValue(key, out var child))
                Children[key] = child = new PersistentSettings(_root, null);
            return child;
        }

        void Save()
        {
            if (_root._file == null) return;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_root._file));
            File.WriteAllText(_root._file, DocumentFile.WriteSettings(_root));
        }

        public ICollection<string> Keys => Values.Keys;

        void Set(string key, string value) { Values[key] = value; Save(); }
        bool TryGet(string key, out string value) => Values.TryGetValue(key, out value) || _defaults.TryGetValue(key, out value);
        string Get(string key) => TryGet(key, out var value) ? value : throw new KeyNotFoundException(key);
        static string Invariant(IFormattable value) => value.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
        static bool TryParse<T>(string text, Func<string, T> parse, out T value)
        {
            value = default(T);
            if (text == null) return false;
            try { value = parse(text); return true; } catch (FormatException) { return false; } catch (OverflowException) { return false; }
        }
        static int ParseInt(string s) => int.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        static double ParseDouble(string s) => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        static System.Drawing.Color ParseColor(string s) => System.Drawing.Color.FromArgb(ParseInt(s));

        public void SetString(string key, string value) => Set(key, value);
        public void SetInteger(string key, int value) => Set(key, Invariant(value));
        public void SetDouble(string key, double value) => Set(key, Invariant(value));
        public void SetBool(string key, bool value) => Set(key, value.ToString());
        public void SetColor(string key, System.Drawing.Color value) => Set(key, Invariant(value.ToArgb()));
        public void SetEnumValue<T>(string key, T value) where T : struct, IConvertible => Set(key, value.ToString());

        public void SetDefault(string key, string value) => _defaults[key] = value;
        public void SetDefault(string key, int value) => _defaults[key] = Invariant(value);
        public void SetDefault(string key, double value) => _defaults[key] = Invariant(value);
        public void SetDefault(string key, bool value) => _defaults[key] = value.ToString();
        public void SetDefault(string key, System.Drawing.Color value) => _defaults[key] = Invariant(value.ToArgb());

        public string GetString(string key) => Get(key);
        public string GetString(string key, string defaultValue) => TryGet(key, out var v) ? v : defaultValue;
        public int GetInteger(string key) => ParseInt(Get(key));
        public int GetInteger(string key, int defaultValue) => TryGetInteger(key, out var v) ? v : defaultValue;
        public double GetDouble(string key, double defaultValue) => TryGetDouble(key, out var v) ? v : defaultValue;
        public bool GetBool(string key) => bool.Parse(Get(key));
        public bool GetBool(string key, bool defaultValue) => TryGetBool(key, out var v) ? v : defaultValue;
        public T GetEnumValue<T>(string key) where T : struct, IConvertible => (T)Enum.Parse(typeof(T), Get(key));
        public T GetEnumValue<T>(string key, T defaultValue) where T : struct, IConvertible => TryGetEnumValue(key, out T v) ? v : defaultValue;

        public bool TryGetString(string key, out string value) => TryGet(key, out value);
        public bool TryGetInteger(string key, out int value) { TryGet(key, out var s); return TryParse(s, ParseInt, out value); }
        public bool TryGetDouble(string key, out double value) { TryGet(key, out var s); return TryParse(s, ParseDouble, out value); }
        public bool TryGetBool(string key, out bool value) { TryGet(key, out var s); return TryParse(s, bool.Parse, out value); }
        public bool TryGetColor(string key, out System.Drawing.Color value) { TryGet(key, out var s); return TryParse(s, ParseColor, out value); }
        public bool TryGetEnumValue<T>(string key, out T value) where T : struct, IConvertible
        {
            value = default(T);
            return TryGet(key, out var s) && Enum.TryParse(s, out value) && Enum.IsDefined(typeof(T), value);
        }

        public void HideSettingFromUserInterface(string key) { Hidden.Add(key); Save(); }
        public void DeleteItem(string key)
        {
            Values.Remove(key);
            _defaults.Remove(key);
            Hidden.Remove(key);
            Save();
        }
    }
}
