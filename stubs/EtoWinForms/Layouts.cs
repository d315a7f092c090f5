// Stand-in Eto platform over Mono's System.Windows.Forms: containers and Eto's layout rules (a panel
// pads its content; a table gives scaled columns and rows the room left over, the last ones when none
// is scaled; a pixel layout places children where they were put).
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.StandIn.WinForms
{
    /// <summary>
    /// Each container handler adds and removes its children's native controls under its own
    /// WinForms control and places them itself through Measure and Place, from each child's
    /// preferred size, instead of through WinForms docking or anchoring.
    /// </summary>
    public abstract class ContainerBase<TNative, TWidget, TCallback> : WinControl<TNative, TWidget, TCallback>, Container.IHandler
        where TNative : swf.Control where TWidget : Container where TCallback : Container.ICallback
    {
        /// <summary>
        /// The setter hands the value to Size, so any border or scroll bar is taken out of it; in
        /// Eto, setting ClientSize sizes the area inside them.
        /// </summary>
        public Size ClientSize { get => Control.ClientSize.ToEto(); set { Size = new Size(value.Width, value.Height); } }
        public bool RecurseToChildren => true;
        public override IEnumerable<Control> VisualControls => Widget.Controls;

        protected void AddNative(Control child, swf.Control parent = null)
        {
            var native = child?.Native();
            if (native != null && native.Parent != (parent ?? Control)) (parent ?? Control).Controls.Add(native);
        }
        protected void RemoveNative(Control child)
        {
            var native = child?.Native();
            native?.Parent?.Controls.Remove(native);
        }
        protected static Size Measure(Control child, Size available) =>
            child?.Layoutable() is ILayoutable l && l.IsVisible ? l.Preferred(available) : Size.Empty;
        protected static void Place(Control child, Rectangle bounds) => child?.Layoutable()?.Arrange(bounds);
    }

    public abstract class PanelBase<TNative, TWidget, TCallback> : ContainerBase<TNative, TWidget, TCallback>, Panel.IHandler
        where TNative : swf.Control where TWidget : Panel where TCallback : Panel.ICallback
    {
        Control _content;
        Padding _padding;
        public virtual Control Content
        {
            get => _content;
            set { RemoveNative(_content); _content = value; AddNative(value); RequestLayout(); }
        }
        public Padding Padding { get => _padding; set { _padding = value; RequestLayout(); } }
        public Size MinimumSize { get; set; }

        protected override Size Natural(Size available)
        {
            var inner = Measure(_content, new Size(available.Width - _padding.Horizontal, available.Height - _padding.Vertical));
            return Size.Max(MinimumSize, new Size(inner.Width + _padding.Horizontal, inner.Height + _padding.Vertical));
        }

        public override void Arrange(Rectangle bounds)
        {
            base.Arrange(bounds);
            ArrangeContent();
        }

        protected virtual void ArrangeContent()
        {
            var client = Control.ClientSize;
            Place(_content, new Rectangle(_padding.Left, _padding.Top, client.Width - _padding.Horizontal, client.Height - _padding.Vertical));
        }
    }

    public class PanelHandler : PanelBase<swf.Panel, Panel, Panel.ICallback>
    {
        protected override swf.Panel CreateControl() => new swf.Panel();
    }

    public class ScrollableHandler : PanelBase<swf.Panel, Scrollable, Scrollable.ICallback>, Scrollable.IHandler
    {
        protected override swf.Panel CreateControl() => new swf.Panel { AutoScroll = true, BorderStyle = swf.BorderStyle.Fixed3D };
        public void UpdateScrollSizes() => ArrangeContent();
        public Point ScrollPosition { get => new Point(-Control.AutoScrollPosition.X, -Control.AutoScrollPosition.Y); set => Control.AutoScrollPosition = value.ToSD(); }
        public Size ScrollSize { get => Control.AutoScrollMinSize.ToEto(); set => Control.AutoScrollMinSize = value.ToSD(); }
        public BorderType Border
        {
            get => Control.BorderStyle == swf.BorderStyle.None ? BorderType.None : BorderType.Bezel;
            set => Control.BorderStyle = value == BorderType.None ? swf.BorderStyle.None : swf.BorderStyle.Fixed3D;
        }
        public Rectangle VisibleRect => new Rectangle(ScrollPosition, Control.ClientSize.ToEto());
        public bool ExpandContentWidth { get; set; } = true;
        public bool ExpandContentHeight { get; set; } = true;
        public float MinimumZoom { get; set; } = 1;
        public float MaximumZoom { get; set; } = 1;
        public float Zoom { get; set; } = 1;

        protected override Size Natural(Size available) => new Size(Math.Min(base.Natural(available).Width, 400), Math.Min(base.Natural(available).Height, 300));

        protected override void ArrangeContent()
        {
            var client = Control.ClientSize;
            var wanted = Measure(Content, new Size(client.Width - Padding.Horizontal, -1));
            var width = ExpandContentWidth ? Math.Max(wanted.Width, client.Width - Padding.Horizontal) : wanted.Width;
            var height = ExpandContentHeight ? Math.Max(wanted.Height, client.Height - Padding.Vertical) : wanted.Height;
            Control.AutoScrollMinSize = new sd.Size(wanted.Width + Padding.Horizontal, wanted.Height + Padding.Vertical);
            Place(Content, new Rectangle(Padding.Left + Control.AutoScrollPosition.X, Padding.Top + Control.AutoScrollPosition.Y, width, height));
        }
    }

    public class TableLayoutHandler : ContainerBase<swf.Panel, TableLayout, TableLayout.ICallback>, TableLayout.IHandler
    {
        Control[,] _cells = new Control[0, 0];
        bool[] _column_scale = new bool[0], _row_scale = new bool[0];
        Padding _padding;
        Size _spacing;

        protected override swf.Panel CreateControl() => new swf.Panel();
        public Size Spacing { get => _spacing; set { _spacing = value; RequestLayout(); } }
        public Padding Padding { get => _padding; set { _padding = value; RequestLayout(); } }

        public void CreateControl(int columns, int rows)
        {
            _cells = new Control[columns, rows];
            _column_scale = new bool[columns];
            _row_scale = new bool[rows];
        }
        public bool GetColumnScale(int column) => _column_scale[column];
        public void SetColumnScale(int column, bool scale) { _column_scale[column] = scale; RequestLayout(); }
        public bool GetRowScale(int row) => _row_scale[row];
        public void SetRowScale(int row, bool scale) { _row_scale[row] = scale; RequestLayout(); }

        public void Add(Control child, int x, int y)
        {
            RemoveNative(_cells[x, y]);
            _cells[x, y] = child;
            AddNative(child);
            RequestLayout();
        }
        public void Move(Control child, int x, int y)
        {
            for (int i = 0; i < _cells.GetLength(0); i++)
                for (int j = 0; j < _cells.GetLength(1); j++)
                    if (_cells[i, j] == child) _cells[i, j] = null;
            _cells[x, y] = child;
            RequestLayout();
        }
        public void Remove(Control child)
        {
            for (int i = 0; i < _cells.GetLength(0); i++)
                for (int j = 0; j < _cells.GetLength(1); j++)
                    if (_cells[i, j] == child) _cells[i, j] = null;
            RemoveNative(child);
            RequestLayout();
        }
        public void Update() => RequestLayout();

        // The widths of the columns and heights of the rows that the children ask for.
        void Measure(Size available, out int[] widths, out int[] heights)
        {
            int columns = _cells.GetLength(0), rows = _cells.GetLength(1);
            widths = new int[columns];
            heights = new int[rows];
            for (int x = 0; x < columns; x++)
                for (int y = 0; y < rows; y++)
                {
                    var size = Measure(_cells[x, y], columns == 1 ? new Size(available.Width - _padding.Horizontal, -1) : new Size(-1, -1));
                    widths[x] = Math.Max(widths[x], size.Width);
                    heights[y] = Math.Max(heights[y], size.Height);
                }
        }

        protected override Size Natural(Size available)
        {
            Measure(available, out var widths, out var heights);
            return new Size(widths.Sum() + _spacing.Width * Math.Max(0, widths.Length - 1) + _padding.Horizontal,
                heights.Sum() + _spacing.Height * Math.Max(0, heights.Length - 1) + _padding.Vertical);
        }

        /// <summary>Room left over goes to the scaled columns (rows) in equal parts, or to the last one when none is scaled.</summary>
        static int[] Distribute(int[] wanted, bool[] scaled, int room, int spacing)
        {
            var sizes = (int[])wanted.Clone();
            if (sizes.Length == 0) return sizes;
            var growing = Enumerable.Range(0, sizes.Length).Where(i => scaled[i]).ToList();
            if (growing.Count == 0) growing.Add(sizes.Length - 1);
            var fixedSize = Enumerable.Range(0, sizes.Length).Where(i => !growing.Contains(i)).Sum(i => sizes[i]);
            var left = room - fixedSize - spacing * (sizes.Length - 1);
            if (scaled.Any(s => s) || left > growing.Sum(i => sizes[i]))
                foreach (var i in growing) sizes[i] = Math.Max(0, left / growing.Count);
            return sizes;
        }

        public override void Arrange(Rectangle bounds)
        {
            base.Arrange(bounds);
            var client = new Size(bounds.Width, bounds.Height);
            Measure(client, out var wanted_widths, out var wanted_heights);
            var widths = Distribute(wanted_widths, _column_scale, client.Width - _padding.Horizontal, _spacing.Width);
            var heights = Distribute(wanted_heights, _row_scale, client.Height - _padding.Vertical, _spacing.Height);
            var top = _padding.Top;
            for (int y = 0; y < heights.Length; y++)
            {
                var left = _padding.Left;
                for (int x = 0; x < widths.Length; x++)
                {
                    Place(_cells[x, y], new Rectangle(left, top, widths[x], heights[y]));
                    left += widths[x] + _spacing.Width;
                }
                top += heights[y] + _spacing.Height;
            }
        }
    }

    public class PixelLayoutHandler : ContainerBase<swf.Panel, PixelLayout, PixelLayout.ICallback>, PixelLayout.IHandler
    {
        readonly Dictionary<Control, Point> _positions = new Dictionary<Control, Point>();
        protected override swf.Panel CreateControl() => new swf.Panel();
        public void Add(Control child, int x, int y) { _positions[child] = new Point(x, y); AddNative(child); RequestLayout(); }
        public void Move(Control child, int x, int y) { _positions[child] = new Point(x, y); RequestLayout(); }
        public void Remove(Control child) { _positions.Remove(child); RemoveNative(child); RequestLayout(); }
        public void Update() => RequestLayout();

        protected override Size Natural(Size available) =>
            _positions.Select(p => p.Value + Measure(p.Key, new Size(-1, -1))).Aggregate(Size.Empty, (a, b) => Size.Max(a, new Size(b.X, b.Y)));

        public override void Arrange(Rectangle bounds)
        {
            base.Arrange(bounds);
            foreach (var item in _positions)
            {
                Place(item.Key, new Rectangle(item.Value, Measure(item.Key, new Size(-1, -1))));
                item.Key.Native()?.BringToFront();
            }
            foreach (var item in _positions.Where(p => p.Key is Drawable)) item.Key.Native()?.SendToBack();
        }
    }
}

namespace Eto.StandIn.WinForms
{
    /// <summary>
    /// Two panes and a bar between them. Eto's ThemedSplitterHandler can't serve here: its Panel1 getter
    /// returns its own wrapper panel, which Splitter.Panel1's setter then fails to take back.
    /// </summary>
    public class SplitterHandler : ContainerBase<swf.SplitContainer, Splitter, Splitter.ICallback>, Splitter.IHandler
    {
        Control _panel1, _panel2;
        int _position = -1;
        double _relative = -1;

        protected override swf.SplitContainer CreateControl()
        {
            var split = new swf.SplitContainer { Orientation = swf.Orientation.Vertical, SplitterWidth = 5 };
            split.SplitterMoved += (s, e) => { _position = split.SplitterDistance; ArrangePanes(); };
            return split;
        }
        public Orientation Orientation
        {
            get => Control.Orientation == swf.Orientation.Vertical ? Orientation.Horizontal : Orientation.Vertical;
            set { Control.Orientation = value == Orientation.Horizontal ? swf.Orientation.Vertical : swf.Orientation.Horizontal; RequestLayout(); }
        }
        /// <summary>
        /// FixedPanel is only stored and never read, so it does not decide which pane keeps its
        /// size when the splitter is resized, as it does in Eto.
        /// </summary>
        public SplitterFixedPanel FixedPanel { get; set; } = SplitterFixedPanel.Panel1;
        public int Position { get => _position >= 0 ? _position : Control.SplitterDistance; set { _position = value; _relative = -1; RequestLayout(); } }
        /// <summary>
        /// Until RelativePosition is set, the getter returns Position in pixels. Arrange reads a
        /// set value as a fraction of the length when it is at most 1, and as pixels from the left
        /// or top otherwise, whatever FixedPanel is; in Eto its meaning follows FixedPanel.
        /// </summary>
        public double RelativePosition { get => _relative >= 0 ? _relative : Position; set { _relative = value; _position = -1; RequestLayout(); } }
        public int SplitterWidth { get => Control.SplitterWidth; set => Control.SplitterWidth = Math.Max(1, value); }
        public Control Panel1 { get => _panel1; set { RemoveNative(_panel1); _panel1 = value; AddNative(value, Control.Panel1); RequestLayout(); } }
        public Control Panel2 { get => _panel2; set { RemoveNative(_panel2); _panel2 = value; AddNative(value, Control.Panel2); RequestLayout(); } }
        /// <summary>
        /// Panel1MinimumSize and Panel2MinimumSize are only stored and never passed to the
        /// SplitContainer, so they do not limit the splitter as they do in Eto.
        /// </summary>
        public int Panel1MinimumSize { get; set; }
        public int Panel2MinimumSize { get; set; }

        bool Across => Control.Orientation == swf.Orientation.Vertical;
        protected override Size Natural(Size available)
        {
            var one = Measure(_panel1, new Size(-1, -1));
            var two = Measure(_panel2, new Size(-1, -1));
            return Across ? new Size(Math.Max(_position, one.Width) + SplitterWidth + two.Width, Math.Max(one.Height, two.Height))
                : new Size(Math.Max(one.Width, two.Width), Math.Max(_position, one.Height) + SplitterWidth + two.Height);
        }

        public override void Arrange(Rectangle bounds)
        {
            base.Arrange(bounds);
            var length = Across ? bounds.Width : bounds.Height;
            var wanted = _position >= 0 ? _position
                : _relative >= 0 ? (int)(_relative <= 1 ? _relative * length : _relative)
                : (Across ? Measure(_panel1, new Size(-1, -1)).Width : Measure(_panel1, new Size(-1, -1)).Height);
            var distance = Math.Max(0, Math.Min(wanted, length - SplitterWidth - 1));
            if (distance > 0 && distance != Control.SplitterDistance) Control.SplitterDistance = distance;
            ArrangePanes();
        }

        void ArrangePanes()
        {
            Place(_panel1, new Rectangle(Point.Empty, Control.Panel1.ClientSize.ToEto()));
            Place(_panel2, new Rectangle(Point.Empty, Control.Panel2.ClientSize.ToEto()));
        }
    }
}

namespace Eto.StandIn.WinForms
{
    public class TabControlHandler : ContainerBase<swf.TabControl, TabControl, TabControl.ICallback>, TabControl.IHandler
    {
        protected override swf.TabControl CreateControl()
        {
            var tabs = new swf.TabControl();
            tabs.SelectedIndexChanged += (s, e) => { Callback.OnSelectedIndexChanged(Widget, EventArgs.Empty); Arrange(new Rectangle(Location, Size)); };
            return tabs;
        }
        public void InsertTab(int index, TabPage page) { Control.TabPages.Insert(index, (swf.TabPage)page.Native()); RequestLayout(); }
        public void ClearTabs() => Control.TabPages.Clear();
        public void RemoveTab(int index, TabPage page) => Control.TabPages.RemoveAt(index);
        public int SelectedIndex { get => Control.SelectedIndex; set => Control.SelectedIndex = value; }
        /// <summary>
        /// TabPosition is only stored, so the tabs stay along the top, where in Eto they move to
        /// the given side.
        /// </summary>
        public DockPosition TabPosition { get; set; }

        protected override Size Natural(Size available)
        {
            var pages = Widget.Pages.Select(p => Measure(p, available)).DefaultIfEmpty(Size.Empty);
            return new Size(pages.Max(s => s.Width) + 8, pages.Max(s => s.Height) + 30);
        }

        public override void Arrange(Rectangle bounds)
        {
            base.Arrange(bounds);
            foreach (var page in Widget.Pages)
                page.Layoutable()?.Arrange(new Rectangle(Point.Empty, Control.DisplayRectangle.Size.ToEto()));
        }
    }

    public class TabPageHandler : PanelBase<swf.TabPage, TabPage, TabPage.ICallback>, TabPage.IHandler
    {
        protected override swf.TabPage CreateControl() => new swf.TabPage();
        public string Text { get => Control.Text; set => Control.Text = value; }
        /// <summary>
        /// Image is only stored and is not shown on the tab, unlike in Eto.
        /// </summary>
        public Image Image { get; set; }
        public override void Arrange(Rectangle bounds) => ArrangeContent();
    }
}
