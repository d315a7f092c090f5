// Stand-in for the Rhino program: the host's part and no more. It starts the Eto application, loads the
// plug-in assembly named on the command line, opens the document named after it, and shows the main
// window: command history and prompt, the docked panels, the active view, Options, Document
// Properties, Open and Save.
//   Rhino.exe <plug-in.dll> [document.3dm]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.PlugIns;
using Rhino.UI;

namespace RhinoHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var app = new Application(new Eto.StandIn.WinForms.Platform());
            var window = new MainWindow();
            RhinoEtoApp.MainWindow = window;
            if (args.Length > 0) window.Plugin = PlugIn.Load(Assembly.LoadFrom(Path.GetFullPath(args[0])));
            if (args.Length > 1) RhinoDoc.Open(args[1], out _); else RhinoDoc.Create(null);
            window.DocumentChanged();
            app.Run(window);
            window.Plugin?.Shutdown();
        }
    }

    class MainWindow : Form
    {
        readonly TextArea _history = new TextArea { ReadOnly = true, Wrap = true };
        readonly TextBox _prompt = new TextBox { PlaceholderText = "Command" };
        readonly DropDown _views = new DropDown();
        readonly Panel _dock = new Panel { Width = 480 };
        readonly Label _status = new Label();
        readonly UITimer _idle = new UITimer { Interval = 0.2 };
        bool _history_changed = true;
        internal PlugIn Plugin;

        public MainWindow()
        {
            Title = "Rhinoceros (stand-in)";
            ClientSize = new Size(1200, 760);
            RhinoApp.CommandLineWritten += (s, e) => _history_changed = true;
            // Each opened panel replaces whatever the dock held, so only the last panel opened is
            // shown, where Rhino docks panels side by side as tabs.
            Panels.Opened += (s, e) => _dock.Content = e.Panel;
            RhinoView.SetActive += (s, e) => ShowActiveView();
            RhinoPage();

            _prompt.KeyDown += (s, e) =>
            {
                if (e.Key != Keys.Enter || string.IsNullOrWhiteSpace(_prompt.Text)) return;
                var script = _prompt.Text;
                _prompt.Text = string.Empty;
                RhinoApp.RunScript(script, true);
                e.Handled = true;
            };
            _views.SelectedIndexChanged += (s, e) => Activate(_views.SelectedValue as string);
            _idle.Elapsed += (s, e) =>
            {
                // Idle is raised on every tick, five times a second with the 0.2 s interval,
                // whether or not the host is busy, where Rhino raises it when its message queue
                // runs empty.
                RhinoApp.RaiseIdle();
                if (_history_changed)
                {
                    _history_changed = false;
                    _history.Text = RhinoApp.CommandHistoryWindowText;
                    _history.ScrollToEnd();
                }
                var progress = StatusBar.ProgressVisible ? $"{StatusBar.ProgressLabel} {StatusBar.ProgressPosition}/{StatusBar.ProgressUpper}   " : string.Empty;
                _status.Text = progress + (StatusBar.MessagePane ?? string.Empty);
            };
            _idle.Start();
        }

        void RhinoPage()
        {
            Button Action(string text, Action action) { var b = new Button { Text = text }; b.Click += (s, e) => action(); return b; }
            var bar = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                VerticalContentAlignment = VerticalAlignment.Center,
                Items = { Action("Open...", Open), Action("Save", Save), Action("Options", () => ShowPages("Options", Plugin?.GetOptionsPages())),
                    Action("Document Properties", () => ShowPages("Document Properties", Plugin?.GetDocumentPropertiesPages(RhinoDoc.ActiveDoc))),
                    new Label { Text = "  Active view:" }, _views }
            };
            var left = new TableLayout { Spacing = new Size(4, 4), Rows = { new TableRow(_history) { ScaleHeight = true }, _prompt, _status } };
            Content = new TableLayout
            {
                Padding = 6,
                Spacing = new Size(6, 6),
                Rows = { bar, new TableRow(new TableCell(left, true), _dock) { ScaleHeight = true } }
            };
        }

        /// <summary>Lists the model views, the layouts and each layout's details.</summary>
        internal void DocumentChanged()
        {
            var doc = RhinoDoc.ActiveDoc;
            Title = $"Rhinoceros (stand-in) - {doc}";
            var names = doc.Views.GetStandardRhinoViews().Select(v => v.MainViewport.Name).ToList();
            foreach (var page in doc.Views.GetPageViews())
            {
                names.Add(page.PageName);
                names.AddRange(page.GetDetailViews().Select(d => page.PageName + " / " + d.Viewport.Name));
            }
            _views.DataStore = names;
            ShowActiveView();
        }

        void ShowActiveView()
        {
            var view = RhinoDoc.ActiveDoc?.Views.ActiveView;
            var name = view is RhinoPageView page && page.ActiveDetail != null ? page.PageName + " / " + page.ActiveDetail.Viewport.Name : view?.MainViewport.Name;
            if (name != null && !Equals(_views.SelectedValue, name)) _views.SelectedValue = name;
        }

        void Activate(string name)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (name == null || doc == null) return;
            var parts = name.Split(new[] { " / " }, 2, StringSplitOptions.None);
            var view = doc.Views.Find(parts[0], true);
            if (view == null) return;
            if (view is RhinoPageView page)
            {
                if (parts.Length > 1) page.SetActiveDetail(parts[1]); else page.SetPageAsActive();
            }
            doc.Views.ActiveView = view;
        }

        void Open()
        {
            var dialog = new OpenFileDialog { Filters = { new FileFilter("Rhino 3D Models", ".3dm") } };
            if (dialog.ShowDialog(this) != DialogResult.Ok) return;
            // The active document is disposed before the new one opens, without the prompt to save
            // changes that Rhino gives.
            RhinoDoc.ActiveDoc?.Dispose();
            RhinoDoc.Open(dialog.FileName, out _);
            DocumentChanged();
        }

        void Save()
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc.Path == null)
            {
                var dialog = new SaveFileDialog { Filters = { new FileFilter("Rhino 3D Models", ".3dm") } };
                if (dialog.ShowDialog(this) != DialogResult.Ok) return;
                doc.SaveAs(dialog.FileName);
            }
            else doc.Save();
            RhinoApp.WriteLine($"Saved {doc.Path}");
            DocumentChanged();
        }

        /// <summary>Each page in a dialog of its own, applied with OK.</summary>
        void ShowPages(string title, System.Collections.Generic.List<OptionsDialogPage> pages)
        {
            foreach (var page in pages ?? new System.Collections.Generic.List<OptionsDialogPage>())
            {
                var dialog = new Dialog<bool> { Title = $"{title} - {page.EnglishPageTitle}", Resizable = true, ClientSize = new Size(760, 560), Content = page.PageControl as Control };
                var ok = new Button { Text = "OK" };
                var cancel = new Button { Text = "Cancel" };
                ok.Click += (s, e) => dialog.Close(true);
                cancel.Click += (s, e) => dialog.Close(false);
                dialog.PositiveButtons.Add(ok);
                dialog.NegativeButtons.Add(cancel);
                dialog.DefaultButton = ok;
                dialog.AbortButton = cancel;
                page.OnActivate(true);
                if (dialog.ShowModal(this)) page.OnApply(); else page.OnCancel();
            }
        }
    }
}
