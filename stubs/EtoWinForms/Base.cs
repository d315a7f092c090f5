// Stand-in Eto platform over Mono's System.Windows.Forms: the base of every control handler, the
// conversions between Eto and System.Drawing types, and the layout of Eto containers (Eto sizes and
// places each control itself; WinForms only draws them).
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.StandIn.WinForms
{
    static class Convert
    {
        public static sd.Color ToSD(this Color c) => sd.Color.FromArgb(c.ToArgb());
        public static Color ToEto(this sd.Color c) => Color.FromArgb(c.ToArgb());
        public static sd.Size ToSD(this Size s) => new sd.Size(s.Width, s.Height);
        public static Size ToEto(this sd.Size s) => new Size(s.Width, s.Height);
        public static sd.Point ToSD(this Point p) => new sd.Point(p.X, p.Y);
        public static Point ToEto(this sd.Point p) => new Point(p.X, p.Y);
        public static sd.Font ToSD(this Font f) => f == null ? null : ((FontHandler)f.Handler).Native;
        public static sd.Image ToSD(this Image image, int size = -1)
        {
            switch (image?.Handler)
            {
                case BitmapHandler b: return b.Native;
                case IconHandler i: return i.Best(size);
                default: return null;
            }
        }
        /// <summary>
        /// Only the left and right buttons are mapped in this stub, so a middle-button press gives
        /// MouseButtons.None. Eto reports it as Middle.
        /// </summary>
        public static MouseButtons ToEto(this swf.MouseButtons b) =>
            (b & swf.MouseButtons.Left) != 0 ? MouseButtons.Primary : (b & swf.MouseButtons.Right) != 0 ? MouseButtons.Alternate : MouseButtons.None;
        /// <summary>
        /// Only Enter, Escape, Tab and the letters A to Z keep their key in this stub. Every other
        /// key, including digits and arrows, becomes Keys.None with just its modifiers. Eto maps
        /// each key.
        /// </summary>
        public static Keys ToEto(this swf.Keys k)
        {
            var key = k & swf.Keys.KeyCode;
            Keys result = key == swf.Keys.Enter ? Keys.Enter : key == swf.Keys.Escape ? Keys.Escape : key == swf.Keys.Tab ? Keys.Tab
                : key >= swf.Keys.A && key <= swf.Keys.Z ? Keys.A + (key - swf.Keys.A) : Keys.None;
            if ((k & swf.Keys.Shift) != 0) result |= Keys.Shift;
            if ((k & swf.Keys.Control) != 0) result |= Keys.Control;
            if ((k & swf.Keys.Alt) != 0) result |= Keys.Alt;
            return result;
        }

        /// <summary>The WinForms control behind an Eto control, through any Eto-composed (themed) handler.</summary>
        public static swf.Control Native(this Control control)
        {
            object obj = control;
            while (obj is Control c) obj = c.ControlObject;
            return obj as swf.Control;
        }

        /// <summary>The handler that sizes an Eto control, through any Eto-composed (themed) handler.</summary>
        public static ILayoutable Layoutable(this Control control)
        {
            object handler = control?.Handler;
            while (!(handler is ILayoutable) && handler is IControlObjectSource source && source.ControlObject is Control inner)
                handler = inner.Handler;
            return handler as ILayoutable;
        }
    }

    /// <summary>What Eto's layout needs of a control: its preferred size, and a way to place it.</summary>
    interface ILayoutable
    {
        Size Preferred(Size available);
        void Arrange(Rectangle bounds);
        bool IsVisible { get; }
    }

    public abstract class WinControl<TNative, TWidget, TCallback> : WidgetHandler<TNative, TWidget, TCallback>, Control.IHandler, ILayoutable
        where TNative : swf.Control
        where TWidget : Control
        where TCallback : Control.ICallback
    {
        Size _user_size = new Size(-1, -1);
        bool _visible = true;
        Font _font;


        public virtual Color BackgroundColor { get => Control.BackColor.ToEto(); set => Control.BackColor = value.A == 0 && !(Control is swf.Panel) ? sd.SystemColors.Control : value.ToSD(); }
        public Size Size
        {
            get => Control.Size.ToEto();
            // In this stub the native control only grows, to the larger of the new and current
            // sizes. Eto sets the size as given.
            set { _user_size = value; Control.Size = new sd.Size(Math.Max(value.Width, Control.Width), Math.Max(value.Height, Control.Height)); RequestLayout(); }
        }
        public int Width { get => Control.Width; set => Size = new Size(value, _user_size.Height); }
        public int Height { get => Control.Height; set => Size = new Size(_user_size.Width, value); }
        public bool Enabled { get => Control.Enabled; set => Control.Enabled = value; }
        public bool HasFocus => Control.Focused;
        public bool Visible { get => _visible; set { _visible = value; Control.Visible = value; RequestLayout(); } }
        public bool IsVisible => _visible;
        public IEnumerable<string> SupportedPlatformCommands => Enumerable.Empty<string>();
        public Point Location => Control.Location.ToEto();
        /// <summary>
        /// This stub only keeps the text and shows no tooltip. Eto shows it when the pointer rests
        /// on the control.
        /// </summary>
        public string ToolTip { get; set; }
        public Cursor Cursor { get => _cursor; set { _cursor = value; Control.Cursor = value?.ControlObject as swf.Cursor ?? swf.Cursors.Default; } }
        Cursor _cursor;
        public int TabIndex { get => Control.TabIndex; set => Control.TabIndex = value; }
        public bool TabStop { get => Control.TabStop; set => Control.TabStop = value; }
        public virtual IEnumerable<Control> VisualControls => Enumerable.Empty<Control>();
        /// <summary>
        /// This stub only keeps the value and never passes it to the native control, so nothing can
        /// be dropped. Eto turns dropping on and off with it.
        /// </summary>
        public bool AllowDrop { get; set; }
        public bool IsMouseCaptured => Control.Capture;
        /// <summary>
        /// This stub only keeps the menu, so right-clicking opens nothing. Eto opens this menu on
        /// the control.
        /// </summary>
        public ContextMenu ContextMenu { get; set; }
        public virtual Font Font
        {
            get => _font ?? (_font = new Font(new FontHandler(Control.Font)));
            set { _font = value; Control.Font = value.ToSD() ?? sd.SystemFonts.DefaultFont; RequestLayout(); }
        }

        public void Invalidate(bool invalidateChildren) => Control.Invalidate(invalidateChildren);
        public void Invalidate(Rectangle rect, bool invalidateChildren) => Control.Invalidate(new sd.Rectangle(rect.X, rect.Y, rect.Width, rect.Height), invalidateChildren);
        public void SuspendLayout() => Control.SuspendLayout();
        public void ResumeLayout() => Control.ResumeLayout();
        public virtual void Focus() => Control.Focus();
        public virtual void OnPreLoad(EventArgs e) { }
        public virtual void OnLoad(EventArgs e) { }
        public virtual void OnLoadComplete(EventArgs e) { }
        public virtual void OnUnLoad(EventArgs e) { }
        public virtual void SetParent(Container oldParent, Container newParent) { }
        public void MapPlatformCommand(string systemCommand, Command command) { }
        public PointF PointFromScreen(PointF point) { var p = Control.PointToClient(new sd.Point((int)point.X, (int)point.Y)); return new PointF(p.X, p.Y); }
        public PointF PointToScreen(PointF point) { var p = Control.PointToScreen(new sd.Point((int)point.X, (int)point.Y)); return new PointF(p.X, p.Y); }
        /// <summary>
        /// This stub always throws here. Eto starts a drag with the data given.
        /// </summary>
        public void DoDragDrop(DataObject data, DragEffects allowedEffects, Image image, PointF cursorOffset) => throw new NotSupportedException();
        /// <summary>
        /// This stub always gives null. Eto gives the window that holds the control.
        /// </summary>
        public Window GetNativeParentWindow() => null;
        public SizeF GetPreferredSize(SizeF availableSize) => Preferred(Size.Round(availableSize));
        public void UpdateLayout() => RequestLayout();
        public bool CaptureMouse() { Control.Capture = true; return true; }
        public void ReleaseMouseCapture() => Control.Capture = false;
        public void AddGesture(Gesture gesture) { }
        public void ClearGestures() { }
        public void RemoveGesture(Gesture gesture) { }

        /// <summary>The size the control asks for: what the user set, else what the native control measures.</summary>
        public Size Preferred(Size available)
        {
            var natural = _user_size.Width >= 0 && _user_size.Height >= 0 ? _user_size : Natural(available);
            return new Size(_user_size.Width >= 0 ? _user_size.Width : natural.Width, _user_size.Height >= 0 ? _user_size.Height : natural.Height);
        }

        protected virtual Size Natural(Size available) => Control.GetPreferredSize(sd.Size.Empty).ToEto();

        public virtual void Arrange(Rectangle bounds)
        {
            Control.Bounds = new sd.Rectangle(bounds.X, bounds.Y, Math.Max(0, bounds.Width), Math.Max(0, bounds.Height));
        }

        /// <summary>Lays the window out again once the current event is done.</summary>
        protected void RequestLayout()
        {
            Control top = Widget;
            while (top.Parent != null) top = top.Parent;
            (top.Handler as ILayoutRoot)?.RequestLayout();
        }

        public override void AttachEvent(string id)
        {
            switch (id)
            {
                case Eto.Forms.Control.SizeChangedEvent:
                    Control.SizeChanged += (s, e) => Callback.OnSizeChanged(Widget, EventArgs.Empty);
                    break;
                case Eto.Forms.Control.GotFocusEvent:
                    Control.GotFocus += (s, e) => Callback.OnGotFocus(Widget, EventArgs.Empty);
                    break;
                case Eto.Forms.Control.LostFocusEvent:
                    Control.LostFocus += (s, e) => Callback.OnLostFocus(Widget, EventArgs.Empty);
                    break;
                case Eto.Forms.Control.MouseDownEvent:
                    Control.MouseDown += (s, e) => Callback.OnMouseDown(Widget, Mouse(e));
                    break;
                case Eto.Forms.Control.MouseUpEvent:
                    Control.MouseUp += (s, e) => Callback.OnMouseUp(Widget, Mouse(e));
                    break;
                case Eto.Forms.Control.MouseDoubleClickEvent:
                    Control.MouseDoubleClick += (s, e) => Callback.OnMouseDoubleClick(Widget, Mouse(e));
                    break;
                case Eto.Forms.Control.MouseMoveEvent:
                    Control.MouseMove += (s, e) => Callback.OnMouseMove(Widget, Mouse(e));
                    break;
                case Eto.Forms.Control.MouseEnterEvent:
                    Control.MouseEnter += (s, e) => Callback.OnMouseEnter(Widget, Mouse(null));
                    break;
                case Eto.Forms.Control.MouseLeaveEvent:
                    Control.MouseLeave += (s, e) => Callback.OnMouseLeave(Widget, Mouse(null));
                    break;
                case Eto.Forms.Control.KeyDownEvent:
                    Control.KeyDown += (s, e) => { var args = new KeyEventArgs(e.KeyData.ToEto(), KeyEventType.KeyDown); Callback.OnKeyDown(Widget, args); e.Handled = args.Handled; };
                    break;
                case Eto.Forms.Control.KeyUpEvent:
                    Control.KeyUp += (s, e) => Callback.OnKeyUp(Widget, new KeyEventArgs(e.KeyData.ToEto(), KeyEventType.KeyUp));
                    break;
                case Eto.Forms.Control.ShownEvent:
                    Control.VisibleChanged += (s, e) => { if (Control.Visible) Callback.OnShown(Widget, EventArgs.Empty); };
                    break;
                case Eto.Forms.Control.EnabledChangedEvent:
                    Control.EnabledChanged += (s, e) => Callback.OnEnabledChanged(Widget, EventArgs.Empty);
                    break;
                default:
                    // Events that nothing raises here (drag and drop, gestures, wheel, text input).
                    break;
            }
        }

        protected MouseEventArgs Mouse(swf.MouseEventArgs e) =>
            new MouseEventArgs(e?.Button.ToEto() ?? MouseButtons.None, swf.Control.ModifierKeys.ToEto(), new PointF(e?.X ?? 0, e?.Y ?? 0));
    }

    /// <summary>A window lays out its content again after anything in it changed size.</summary>
    interface ILayoutRoot
    {
        void RequestLayout();
    }
}
