// Stand-in for Rhino (RhinoCommon): Rhino's user-interface services (panels, the main window, message
// boxes, the status bar, Options pages, notifications) and host facts, over Eto.Forms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.PlugIns;

namespace Rhino.UI
{
    public enum ShowPanelReason { Show = 0, ShowOnDeactivate = 1, Hide = 2, HideOnDeactivate = 3 }
    public enum ShowMessageButton { OK = 0, OKCancel = 1, AbortRetryIgnore = 2, YesNoCancel = 3, YesNo = 4, RetryCancel = 5 }
    public enum ShowMessageIcon { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }
    public enum ShowMessageResult { None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7 }

    public interface IPanel
    {
        void PanelShown(uint documentSerialNumber, ShowPanelReason reason);
        void PanelHidden(uint documentSerialNumber, ShowPanelReason reason);
        void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
    }

    public static class RhinoEtoApp
    {
        /// <summary>The host's main window, owner of the plug-in's dialogs.</summary>
        public static Window MainWindow { get; set; }
    }

    public static class EtoExtensions
    {
        public static Icon ToEto(this System.Drawing.Icon icon)
        {
            using (var stream = new MemoryStream())
            {
                icon.ToBitmap().Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                return new Icon(1, new Bitmap(stream));
            }
        }
    }

    /// <summary>Dockable panels: registered by type, made once per document, docked by the host.</summary>
    public static class Panels
    {
        internal class Registration
        {
            public PlugIn PlugIn; public Type Type; public string Caption; public System.Drawing.Icon Icon;
        }

        static readonly Dictionary<Guid, Registration> _registered = new Dictionary<Guid, Registration>();
        static readonly Dictionary<Tuple<Guid, uint>, object> _instances = new Dictionary<Tuple<Guid, uint>, object>();
        static readonly HashSet<Guid> _visible = new HashSet<Guid>();

        /// <summary>Raised when a panel is opened, with its caption and control, for the host to dock it.</summary>
        public static event EventHandler<PanelOpenedEventArgs> Opened;

        public static void RegisterPanel(PlugIn plugin, Type panelType, string caption, System.Drawing.Icon icon) =>
            _registered[panelType.GUID] = new Registration { PlugIn = plugin, Type = panelType, Caption = caption, Icon = icon };

        public static bool IsPanelVisible(Guid panelId) => _visible.Contains(panelId);

        public static void OpenPanel(Guid panelId)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null || !_registered.TryGetValue(panelId, out var registration)) return;
            var key = Tuple.Create(panelId, doc.RuntimeSerialNumber);
            if (!_instances.TryGetValue(key, out var panel))
            {
                var withSerial = registration.Type.GetConstructor(new[] { typeof(uint) });
                _instances[key] = panel = withSerial != null ? withSerial.Invoke(new object[] { doc.RuntimeSerialNumber }) : Activator.CreateInstance(registration.Type);
            }
            _visible.Add(panelId);
            (panel as IPanel)?.PanelShown(doc.RuntimeSerialNumber, ShowPanelReason.Show);
            Opened?.Invoke(null, new PanelOpenedEventArgs(registration.Caption, panel as Control, doc));
        }

        public static T GetPanel<T>(RhinoDoc doc) where T : class =>
            doc != null && _instances.TryGetValue(Tuple.Create(typeof(T).GUID, doc.RuntimeSerialNumber), out var panel) ? panel as T : null;
    }

    public class PanelOpenedEventArgs : EventArgs
    {
        public PanelOpenedEventArgs(string caption, Control panel, RhinoDoc doc) { Caption = caption; Panel = panel; Document = doc; }
        public string Caption { get; }
        public Control Panel { get; }
        public RhinoDoc Document { get; }
    }

    public static class Dialogs
    {
        public static ShowMessageResult ShowMessage(string message, string title) =>
            ShowMessage(null, message, title, ShowMessageButton.OK, ShowMessageIcon.None);
        public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon) =>
            ShowMessage(null, message, title, buttons, icon);

        /// <summary>
        /// The parent argument is ignored in this stub and every message is also written to the
        /// command history, which Rhino's own message box does not do; the box is owned by the main
        /// window only when one is set.
        /// </summary>
        public static ShowMessageResult ShowMessage(object parent, string message, string title, ShowMessageButton buttons, ShowMessageIcon icon)
        {
            RhinoApp.WriteLine($"{title}: {message}");
            MessageBoxButtons eto_buttons;
            switch (buttons)
            {
                case ShowMessageButton.OKCancel: eto_buttons = MessageBoxButtons.OKCancel; break;
                case ShowMessageButton.YesNo: eto_buttons = MessageBoxButtons.YesNo; break;
                case ShowMessageButton.YesNoCancel: eto_buttons = MessageBoxButtons.YesNoCancel; break;
                // AbortRetryIgnore and RetryCancel fall through to a plain OK box here, where
                // Rhino shows those buttons, so Abort, Retry and Ignore are never returned.
                default: eto_buttons = MessageBoxButtons.OK; break;
            }
            // ShowMessageIcon.None gives an Information box in this stub, where Rhino shows the
            // message without an icon.
            var type = icon == ShowMessageIcon.Error ? MessageBoxType.Error
                : icon == ShowMessageIcon.Warning ? MessageBoxType.Warning
                : icon == ShowMessageIcon.Question ? MessageBoxType.Question : MessageBoxType.Information;
            var result = RhinoEtoApp.MainWindow != null
                ? MessageBox.Show(RhinoEtoApp.MainWindow, message, title, eto_buttons, type)
                : MessageBox.Show(message, title, eto_buttons, type);
            switch (result)
            {
                case DialogResult.Ok: return ShowMessageResult.OK;
                case DialogResult.Yes: return ShowMessageResult.Yes;
                case DialogResult.No: return ShowMessageResult.No;
                case DialogResult.Cancel: return ShowMessageResult.Cancel;
                default: return ShowMessageResult.None;
            }
        }
    }

    /// <summary>The status bar: a progress meter and a message pane, which the host shows.</summary>
    public static class StatusBar
    {
        public static int ProgressLower { get; private set; }
        public static int ProgressUpper { get; private set; }
        public static int ProgressPosition { get; private set; }
        public static string ProgressLabel { get; private set; }
        public static bool ProgressVisible { get; private set; }
        public static string MessagePane { get; private set; }

        /// <summary>
        /// In this stub embedLabel and showPercentComplete are ignored and the result is always 1;
        /// the meter is only recorded in these properties for the host to draw.
        /// </summary>
        public static int ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete)
        {
            ProgressLower = ProgressPosition = lowerLimit; ProgressUpper = upperLimit; ProgressLabel = label; ProgressVisible = true;
            return 1;
        }
        public static int UpdateProgressMeter(int position, bool absolute)
        {
            ProgressPosition = absolute ? position : ProgressPosition + position;
            return 1;
        }
        public static void HideProgressMeter() => ProgressVisible = false;
        public static void SetMessagePane(string message) => MessagePane = message;
    }

    public abstract class OptionsDialogPage
    {
        protected OptionsDialogPage(string englishPageTitle) { EnglishPageTitle = englishPageTitle; }
        public string EnglishPageTitle { get; }
        public virtual bool OnActivate(bool active) => true;
        public virtual bool OnApply() => true;
        public virtual void OnCancel() { }
        public virtual object PageControl => null;
        public virtual System.Drawing.Image PageImage => null;
    }
}

namespace Rhino.UI.Controls
{
    public enum PaddingType { None, UI, Large }

    public static class RhinoLayout
    {
        public enum PaddingType { None, UI, Large }
    }

    public class RhinoScrollableDialogPanel : Scrollable
    {
        public RhinoScrollableDialogPanel() : this(PaddingType.UI) { }
        public RhinoScrollableDialogPanel(RhinoLayout.PaddingType paddingType) : this((PaddingType)paddingType) { }
        public RhinoScrollableDialogPanel(PaddingType paddingType)
        {
            Border = BorderType.None;
            Padding = paddingType == PaddingType.None ? 0 : paddingType == PaddingType.UI ? 8 : 16;
        }
    }

    /// <summary>A horizontal rule.</summary>
    public class Divider : Drawable
    {
        public Color Color { get; set; } = SystemColors.ControlText;
        public Divider()
        {
            Height = 8;
            Paint += (sender, e) => e.Graphics.DrawLine(Color, 0, Height / 2f, Width, Height / 2f);
        }
    }
}

namespace Rhino.Runtime
{
    public static class HostUtils
    {
        /// <summary>
        /// Always false in this stub, so code takes its Windows branches even on macOS, where Rhino
        /// returns true.
        /// </summary>
        public static bool RunningOnOSX => false;
        public static bool RunningInMono => Type.GetType("Mono.Runtime") != null;
        public static string OperatingSystemProductName => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string OperatingSystemVersion => Environment.OSVersion.Version.ToString();
        public static string OperatingSystemBuildNumber => Environment.OSVersion.Version.Build.ToString();
        public static string OperatingSystemInstallationType => "Client";
    }
}

namespace Rhino.Runtime.Notifications
{
    public class Notification
    {
        public enum Severity { Information, Warning, Error, Critical }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Description { get; set; }
        public Severity SeverityLevel { get; set; }
    }

    /// <summary>Notifications, written to the command history as they arrive.</summary>
    public class NotificationCollection : Collection<Notification>
    {
        protected override void InsertItem(int index, Notification item)
        {
            base.InsertItem(index, item);
            RhinoApp.WriteLine($"[{item.SeverityLevel}] {item.Title}: {item.Message} ({item.Description})");
        }
    }

    public static class NotificationCenter
    {
        public static NotificationCollection Notifications { get; } = new NotificationCollection();
    }
}
