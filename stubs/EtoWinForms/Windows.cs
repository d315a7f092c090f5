// Stand-in Eto platform over Mono's System.Windows.Forms: the application and its run loop, windows,
// dialogs, timers and the file and folder dialogs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.StandIn.WinForms
{
    /// <summary>
    /// Windows are plain WinForms forms. LayoutNow lays out their content on resize, on load and
    /// after RequestLayout, and places dialog buttons right-aligned in a strip docked at the
    /// bottom. The application runs the WinForms message loop and marshals calls through a hidden
    /// control.
    /// </summary>
    public abstract class WindowBase<TWidget, TCallback> : PanelBase<swf.Form, TWidget, TCallback>, Window.IHandler, ILayoutRoot
        where TWidget : Window where TCallback : Window.ICallback
    {
        Icon _icon;
        bool _layout_pending, _sized;
        protected readonly List<Button> PositiveButtons = new List<Button>(), NegativeButtons = new List<Button>();
        readonly swf.Panel _buttons = new swf.Panel { Dock = swf.DockStyle.Bottom, Height = 0 };

        protected override swf.Form CreateControl()
        {
            var form = new swf.Form { StartPosition = swf.FormStartPosition.CenterParent, AutoScaleMode = swf.AutoScaleMode.None };
            form.Controls.Add(_buttons);
            form.Resize += (s, e) => LayoutNow();
            form.Load += (s, e) =>
            {
                if (!_sized)
                {
                    var wanted = Preferred(new Size(_client.Width, -1));
                    form.ClientSize = new sd.Size(_client.Width >= 0 ? _client.Width : Math.Max(wanted.Width, 120),
                        _client.Height >= 0 ? _client.Height : Math.Max(wanted.Height, 40) + (NegativeButtons.Count + PositiveButtons.Count > 0 ? 40 : 0));
                }
                LayoutNow();
                Callback.OnShown(Widget, EventArgs.Empty);
                Callback.OnLoadComplete(Widget, EventArgs.Empty);
            };
            return form;
        }

        /// <summary>Lays the content out once the current event is done.</summary>
        public new void RequestLayout()
        {
            if (_layout_pending) return;
            if (!Control.IsHandleCreated) { LayoutNow(); return; }
            _layout_pending = true;
            Control.BeginInvoke(new Action(() => { _layout_pending = false; LayoutNow(); }));
        }

        void LayoutNow()
        {
            var buttons = NegativeButtons.Concat(PositiveButtons).ToList();
            _buttons.Height = buttons.Count > 0 ? 40 : 0;
            var right = _buttons.Width - 8;
            foreach (var button in Enumerable.Reverse(buttons))
            {
                var native = button.Native();
                if (native.Parent != _buttons) _buttons.Controls.Add(native);
                var size = button.Layoutable().Preferred(new Size(-1, -1));
                right -= size.Width;
                button.Layoutable().Arrange(new Rectangle(right, 8, size.Width, size.Height));
                right -= 6;
            }
            var client = Control.ClientSize;
            Place(Content, new Rectangle(Padding.Left, Padding.Top, client.Width - Padding.Horizontal, client.Height - Padding.Vertical - _buttons.Height));
        }

        protected override Size Natural(Size available)
        {
            var size = base.Natural(available);
            var buttons = NegativeButtons.Concat(PositiveButtons).Sum(b => b.Layoutable().Preferred(new Size(-1, -1)).Width + 6);
            return new Size(Math.Max(size.Width, buttons + 8), size.Height);
        }

        public new Size Size
        {
            get => Control.Size.ToEto();
            set { _sized = true; Control.Size = new sd.Size(value.Width < 0 ? Control.Width : value.Width, value.Height < 0 ? Control.Height : value.Height); }
        }
        public new Size ClientSize
        {
            get => Control.ClientSize.ToEto();
            set
            {
                // A dimension of -1 is measured from the content when the window is shown.
                _client = value;
                _sized = value.Width >= 0 && value.Height >= 0;
                Control.ClientSize = new sd.Size(Math.Max(value.Width, 1), Math.Max(value.Height, 1));
            }
        }
        Size _client = new Size(-1, -1);
        public void Close() => Control.Close();
        public void BringToFront() => Control.BringToFront();
        public void SendToBack() => Control.SendToBack();
        public void SetOwner(Window owner) => Control.Owner = owner?.Native() as swf.Form;
        /// <summary>
        /// ToolBar and Menu are only stored and neither is shown on the form, whereas Eto displays
        /// them.
        /// </summary>
        public ToolBar ToolBar { get; set; }
        public new Point Location { get => Control.Location.ToEto(); set => Control.Location = value.ToSD(); }
        public Rectangle Bounds { get => new Rectangle(Control.Left, Control.Top, Control.Width, Control.Height); set { _sized = true; Control.Bounds = new sd.Rectangle(value.X, value.Y, value.Width, value.Height); } }
        public double Opacity { get => Control.Opacity; set => Control.Opacity = value; }
        public string Title { get => Control.Text; set => Control.Text = value; }
        /// <summary>
        /// Screen is always the primary screen and LogicalPixelSize is fixed at 1, whereas Eto
        /// reports the screen the window is on and its scale.
        /// </summary>
        public Screen Screen => Screen.PrimaryScreen;
        public MenuBar Menu { get; set; }
        public Icon Icon { get => _icon; set { _icon = value; var image = value.ToSD(32) as sd.Bitmap; if (image != null) Control.Icon = sd.Icon.FromHandle(image.GetHicon()); } }
        public bool Resizable { get => Control.FormBorderStyle == swf.FormBorderStyle.Sizable; set => Control.FormBorderStyle = value ? swf.FormBorderStyle.Sizable : swf.FormBorderStyle.FixedDialog; }
        public bool Maximizable { get => Control.MaximizeBox; set => Control.MaximizeBox = value; }
        public bool Minimizable { get => Control.MinimizeBox; set => Control.MinimizeBox = value; }
        /// <summary>
        /// Closeable is only stored, so the close box stays enabled even when it is false, unlike
        /// in Eto.
        /// </summary>
        public bool Closeable { get; set; } = true;
        public bool ShowInTaskbar { get => Control.ShowInTaskbar; set => Control.ShowInTaskbar = value; }
        public bool Topmost { get => Control.TopMost; set => Control.TopMost = value; }
        public WindowState WindowState
        {
            get => Control.WindowState == swf.FormWindowState.Maximized ? WindowState.Maximized : Control.WindowState == swf.FormWindowState.Minimized ? WindowState.Minimized : WindowState.Normal;
            set => Control.WindowState = value == WindowState.Maximized ? swf.FormWindowState.Maximized : value == WindowState.Minimized ? swf.FormWindowState.Minimized : swf.FormWindowState.Normal;
        }
        /// <summary>
        /// RestoreBounds gives the current bounds even when the window is maximized or minimized,
        /// whereas Eto gives the normal-state bounds.
        /// </summary>
        public Rectangle RestoreBounds => Bounds;
        /// <summary>
        /// WindowStyle, MovableByWindowBackground and AutoSize are only stored, so a WindowStyle of
        /// None keeps the border here, unlike in Eto.
        /// </summary>
        public WindowStyle WindowStyle { get; set; }
        public float LogicalPixelSize => 1;
        public bool MovableByWindowBackground { get; set; }
        public bool AutoSize { get; set; }

        public override void AttachEvent(string id)
        {
            switch (id)
            {
                case Window.ClosedEvent: Control.FormClosed += (s, e) => Callback.OnClosed(Widget, EventArgs.Empty); break;
                case Window.ClosingEvent:
                    Control.FormClosing += (s, e) => { var args = new CancelEventArgs(); Callback.OnClosing(Widget, args); e.Cancel = args.Cancel; };
                    break;
                case Window.LocationChangedEvent: Control.LocationChanged += (s, e) => Callback.OnLocationChanged(Widget, EventArgs.Empty); break;
                // WindowStateChanged is never raised here, and Shown comes from the form's Load
                // handler rather than from this switch.
                case Window.WindowStateChangedEvent: break;
                case Eto.Forms.Control.ShownEvent: break;
                default: base.AttachEvent(id); break;
            }
        }
    }

    public class FormHandler : WindowBase<Form, Form.ICallback>, Form.IHandler
    {
        public void Show()
        {
            Control.Show();
            Control.Activate();
        }
        public bool ShowActivated { get; set; } = true;
        public bool CanFocus { get; set; } = true;
    }

    public class DialogHandler : WindowBase<Dialog, Dialog.ICallback>, Dialog.IHandler
    {
        Button _default, _abort;
        public void ShowModal()
        {
            var owner = Widget.Owner?.Native() as swf.Form;
            if (owner != null && owner.Visible) Control.ShowDialog(owner); else Control.ShowDialog();
        }
        public Task ShowModalAsync()
        {
            var done = new TaskCompletionSource<bool>();
            Application.Instance.AsyncInvoke(() => { ShowModal(); done.SetResult(true); });
            return done.Task;
        }
        public void InsertDialogButton(bool positive, int index, Button item) { (positive ? PositiveButtons : NegativeButtons).Insert(index, item); RequestLayout(); }
        public void RemoveDialogButton(bool positive, int index, Button item) { (positive ? PositiveButtons : NegativeButtons).RemoveAt(index); RemoveNative(item); RequestLayout(); }
        public DialogDisplayMode DisplayMode { get; set; }
        public Button DefaultButton { get => _default; set { _default = value; Control.AcceptButton = value?.Native() as swf.IButtonControl; } }
        public Button AbortButton { get => _abort; set { _abort = value; Control.CancelButton = value?.Native() as swf.IButtonControl; } }
    }

    public class ApplicationHandler : WidgetHandler<swf.Control, Application, Application.ICallback>, Application.IHandler
    {
        swf.Control _marshal;

        protected override swf.Control CreateControl()
        {
            swf.Application.EnableVisualStyles();
            _marshal = new swf.Control();
            _marshal.CreateControl();
            _ = _marshal.Handle;
            return _marshal;
        }

        /// <summary>
        /// Attach does nothing, so an application cannot be hosted in an existing native context
        /// here as Eto's Attach allows.
        /// </summary>
        public void Attach(object context) { }
        public void Run()
        {
            Callback.OnInitialized(Widget, EventArgs.Empty);
            if (Widget.MainForm?.Native() is swf.Form form) swf.Application.Run(form); else swf.Application.Run();
        }
        public void Quit()
        {
            var args = new CancelEventArgs();
            Callback.OnTerminating(Widget, args);
            if (!args.Cancel) swf.Application.Exit();
        }
        public void Open(string url) => System.Diagnostics.Process.Start(url);
        public void Invoke(Action action)
        {
            if (Control.InvokeRequired) Control.Invoke(action); else action();
        }
        public void AsyncInvoke(Action action) => Control.BeginInvoke(action);
        public void OnMainFormChanged() { }
        public void Restart() => swf.Application.Restart();
        public void RunIteration() => swf.Application.DoEvents();
        public bool QuitIsSupported => true;
        public Keys CommonModifier => Keys.Control;
        public Keys AlternateModifier => Keys.Alt;
        public string BadgeLabel { get; set; }
        public bool IsActive => swf.Form.ActiveForm != null;
        public Theme Theme { get; set; }
        /// <summary>
        /// AttachEvent ignores every id, so application events such as UnhandledException are never
        /// raised; Terminating still comes from Quit.
        /// </summary>
        public override void AttachEvent(string id) { }
    }

    public class UITimerHandler : WidgetHandler<swf.Timer, UITimer, UITimer.ICallback>, UITimer.IHandler
    {
        protected override swf.Timer CreateControl()
        {
            var timer = new swf.Timer();
            timer.Tick += (s, e) => Callback.OnElapsed(Widget, EventArgs.Empty);
            return timer;
        }
        public void Start() => Control.Start();
        public void Stop() => Control.Stop();
        public double Interval { get => Control.Interval / 1000.0; set => Control.Interval = Math.Max(1, (int)(value * 1000)); }
    }

    static class Dialogs
    {
        public static DialogResult Show(swf.CommonDialog dialog, Window parent)
        {
            var owner = parent?.Native() as swf.Form;
            return (owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) == swf.DialogResult.OK ? DialogResult.Ok : DialogResult.Cancel;
        }
    }

    public abstract class FileDialogBase<TNative, TWidget> : WidgetHandler<TNative, TWidget>, FileDialog.IHandler
        where TNative : swf.FileDialog where TWidget : FileDialog
    {
        readonly List<FileFilter> _filters = new List<FileFilter>();
        void Filters() => Control.Filter = string.Join("|", _filters.Select(f => $"{f.Name}|{string.Join(";", f.Extensions.Select(x => "*" + (x.StartsWith(".") ? x : "." + x)))}"));
        public void InsertFilter(int index, FileFilter filter) { _filters.Insert(index, filter); Filters(); }
        public void RemoveFilter(int index) { _filters.RemoveAt(index); Filters(); }
        public void ClearFilters() { _filters.Clear(); Filters(); }
        public string FileName { get => Control.FileName; set => Control.FileName = value; }
        public int CurrentFilterIndex { get => Control.FilterIndex - 1; set => Control.FilterIndex = value + 1; }
        public bool CheckFileExists { get => Control.CheckFileExists; set => Control.CheckFileExists = value; }
        public string Title { get => Control.Title; set => Control.Title = value; }
        public Uri Directory { get => string.IsNullOrEmpty(Control.InitialDirectory) ? null : new Uri(Control.InitialDirectory); set => Control.InitialDirectory = value?.LocalPath; }
        public DialogResult ShowDialog(Window parent) => Dialogs.Show(Control, parent);
    }

    public class OpenFileDialogHandler : FileDialogBase<swf.OpenFileDialog, OpenFileDialog>, OpenFileDialog.IHandler
    {
        protected override swf.OpenFileDialog CreateControl() => new swf.OpenFileDialog();
        public bool MultiSelect { get => Control.Multiselect; set => Control.Multiselect = value; }
        public IEnumerable<string> Filenames => Control.FileNames;
    }

    public class SaveFileDialogHandler : FileDialogBase<swf.SaveFileDialog, SaveFileDialog>, SaveFileDialog.IHandler
    {
        protected override swf.SaveFileDialog CreateControl() => new swf.SaveFileDialog();
    }

    public class SelectFolderDialogHandler : WidgetHandler<swf.FolderBrowserDialog, SelectFolderDialog>, SelectFolderDialog.IHandler
    {
        protected override swf.FolderBrowserDialog CreateControl() => new swf.FolderBrowserDialog();
        public string Title { get => Control.Description; set => Control.Description = value; }
        public string Directory { get => Control.SelectedPath; set => Control.SelectedPath = value; }
        public DialogResult ShowDialog(Window parent) => Dialogs.Show(Control, parent);
    }
}
