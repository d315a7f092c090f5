// Stand-in Eto platform over Mono's System.Windows.Forms: the grid view, its columns and its text and
// image cells, over a read-only DataGridView that shows what the cells' bindings give.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.StandIn.WinForms
{
    public class TextBoxCellHandler : WidgetHandler<object, TextBoxCell>, TextBoxCell.IHandler
    {
        /// <summary>
        /// These alignment and selection settings are stored but never applied to the grid's cells,
        /// unlike Eto.
        /// </summary>
        public TextAlignment TextAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public AutoSelectMode AutoSelectMode { get; set; }
    }

    public class ImageViewCellHandler : WidgetHandler<object, ImageViewCell>, ImageViewCell.IHandler
    {
        public ImageInterpolation ImageInterpolation { get; set; }
    }

    public class GridColumnHandler : WidgetHandler<object, GridColumn>, GridColumn.IHandler
    {
        swf.DataGridViewColumn _native;
        string _header = string.Empty;
        bool _visible = true;
        int _width = -1;

        /// <summary>The DataGridView column, made for the kind of cell the column shows.</summary>
        public swf.DataGridViewColumn Native
        {
            get
            {
                if (_native != null) return _native;
                _native = DataCell is ImageViewCell ? new swf.DataGridViewImageColumn { ImageLayout = swf.DataGridViewImageCellLayout.Normal, DefaultCellStyle = { NullValue = null } } : (swf.DataGridViewColumn)new swf.DataGridViewTextBoxColumn();
                _native.SortMode = swf.DataGridViewColumnSortMode.Programmatic;
                _native.HeaderText = _header;
                _native.Visible = _visible;
                _native.AutoSizeMode = Expand ? swf.DataGridViewAutoSizeColumnMode.Fill : _width >= 0 ? swf.DataGridViewAutoSizeColumnMode.None : swf.DataGridViewAutoSizeColumnMode.AllCells;
                if (_width >= 0) _native.Width = _width;
                return _native;
            }
        }

        public string HeaderText { get => _header; set { _header = value ?? string.Empty; if (_native != null) _native.HeaderText = _header; } }
        public bool Resizable { get; set; } = true;
        /// <summary>
        /// Sortable, Resizable, Editable, the width limits, DisplayIndex and the tooltips are only
        /// stored and never reach the DataGridView column, whereas Eto applies them.
        /// </summary>
        public bool Sortable { get; set; }
        public bool AutoSize { get; set; } = true;
        public int Width { get => _native?.Width ?? _width; set { _width = value; if (_native != null) { _native.AutoSizeMode = swf.DataGridViewAutoSizeColumnMode.None; _native.Width = value; } } }
        public Cell DataCell { get; set; }
        public bool Editable { get; set; }
        public bool Visible { get => _visible; set { _visible = value; if (_native != null) _native.Visible = value; } }
        public bool Expand { get; set; }
        public TextAlignment HeaderTextAlignment { get; set; }
        public int MinWidth { get; set; }
        public int MaxWidth { get; set; } = int.MaxValue;
        public int DisplayIndex { get; set; }
        public string HeaderToolTip { get; set; }
        public IIndirectBinding<string> CellToolTipBinding { get; set; }

        public object Value(object item)
        {
            switch (DataCell)
            {
                case TextBoxCell text: return text.Binding?.GetValue(item);
                case ImageViewCell image: return image.Binding?.GetValue(item).ToSD(16);
                default: return null;
            }
        }
    }

    public class GridViewHandler : WinControl<swf.DataGridView, GridView, GridView.ICallback>, GridView.IHandler
    {
        IEnumerable<object> _data;
        List<object> _items = new List<object>();
        bool _reloading;

        protected override swf.DataGridView CreateControl() => new swf.DataGridView
        {
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            AutoGenerateColumns = false,
            ReadOnly = true,
            RowHeadersVisible = false,
            SelectionMode = swf.DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false,
            BackgroundColor = sd.SystemColors.Window,
        };

        protected override void Initialize()
        {
            base.Initialize();
            Widget.Columns.CollectionChanged += (s, e) => Columns();
            Columns();
        }

        GridColumnHandler Column(int index) => (GridColumnHandler)Widget.Columns[index].Handler;

        void Columns()
        {
            Control.Columns.Clear();
            foreach (var column in Widget.Columns) Control.Columns.Add(((GridColumnHandler)column.Handler).Native);
            Reload();
        }

        void Reload()
        {
            _reloading = true;
            var selected = SelectedRows.ToList();
            _items = (_data ?? Enumerable.Empty<object>()).ToList();
            Control.Rows.Clear();
            foreach (var item in _items)
                Control.Rows.Add(Enumerable.Range(0, Widget.Columns.Count).Select(i => Column(i).Value(item)).ToArray());
            Control.ClearSelection();
            foreach (var row in selected.Where(r => r < _items.Count)) Control.Rows[row].Selected = true;
            _reloading = false;
            Fit();
        }

        // Eto's rule: a column that sizes itself fits its content when the rows change (Mono's grid
        // leaves it as narrow as it was while the rows were cleared).
        void Fit()
        {
            foreach (swf.DataGridViewColumn column in Control.Columns)
                if (column.AutoSizeMode == swf.DataGridViewAutoSizeColumnMode.AllCells)
                    Control.AutoResizeColumn(column.Index, swf.DataGridViewAutoSizeColumnMode.AllCells);
        }

        public IEnumerable<object> DataStore
        {
            get => _data;
            set
            {
                if (_data is INotifyCollectionChanged old) old.CollectionChanged -= Changed;
                _data = value;
                if (_data is INotifyCollectionChanged changing) changing.CollectionChanged += Changed;
                Reload();
            }
        }
        void Changed(object sender, NotifyCollectionChangedEventArgs e) => Reload();

        public IEnumerable<object> SelectedItems => SelectedRows.Where(r => r < _items.Count).Select(r => _items[r]).ToList();
        public void ReloadData(IEnumerable<int> rows)
        {
            foreach (var row in rows.Where(r => r >= 0 && r < _items.Count))
                for (int i = 0; i < Widget.Columns.Count; i++)
                    Control.Rows[row].Cells[i].Value = Column(i).Value(_items[row]);
            Fit();
        }
        /// <summary>
        /// Hit-testing a cell and reading drag information throw here, whereas Eto supports both.
        /// </summary>
        public GridCell GetCellAt(PointF location) => throw new NotSupportedException();
        public GridViewDragInfo GetDragInfo(DragEventArgs args) => throw new NotSupportedException();

        public void SelectRow(int row) { if (row >= 0 && row < Control.Rows.Count) Control.Rows[row].Selected = true; }
        public void UnselectRow(int row) { if (row >= 0 && row < Control.Rows.Count) Control.Rows[row].Selected = false; }
        public void SelectAll() => Control.SelectAll();
        public void UnselectAll() => Control.ClearSelection();
        /// <summary>
        /// Editing calls do nothing, since the grid is read-only, whereas Eto lets cells be edited.
        /// </summary>
        public void BeginEdit(int row, int column) { }
        public bool CommitEdit() => true;
        public bool CancelEdit() => true;
        public void ScrollToRow(int row) { if (row >= 0 && row < Control.Rows.Count) Control.FirstDisplayedScrollingRowIndex = row; }
        public bool ShowHeader { get => Control.ColumnHeadersVisible; set => Control.ColumnHeadersVisible = value; }
        public int RowHeight { get => Control.RowTemplate.Height; set => Control.RowTemplate.Height = value; }
        public bool AllowColumnReordering { get => Control.AllowUserToOrderColumns; set => Control.AllowUserToOrderColumns = value; }
        public bool AllowMultipleSelection { get => Control.MultiSelect; set => Control.MultiSelect = value; }
        public IEnumerable<int> SelectedRows
        {
            get => Control.SelectedRows.Cast<swf.DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToList();
            set { Control.ClearSelection(); foreach (var row in value) SelectRow(row); }
        }
        /// <summary>
        /// GridLines and Border are stored but do not change how the grid is drawn, unlike Eto.
        /// </summary>
        public GridLines GridLines { get; set; } = GridLines.Both;
        public BorderType Border { get; set; } = BorderType.Bezel;
        public bool IsEditing => false;
        public bool AllowEmptySelection { get; set; } = true;
        /// <summary>
        /// The natural size is a fixed 200 by 120 whatever the columns and rows hold.
        /// </summary>
        protected override Size Natural(Size available) => new Size(200, 120);

        GridCellMouseEventArgs Cell(swf.DataGridViewCellMouseEventArgs e) => new GridCellMouseEventArgs(
            Widget.Columns[e.ColumnIndex], e.RowIndex, e.ColumnIndex, _items[e.RowIndex], e.Button.ToEto(), swf.Control.ModifierKeys.ToEto(), new PointF(e.X, e.Y), null, 0);

        public override void AttachEvent(string id)
        {
            switch (id)
            {
                case Grid.CellClickEvent:
                    Control.CellMouseClick += (s, e) => { if (e.RowIndex >= 0 && e.ColumnIndex >= 0) Callback.OnCellClick(Widget, Cell(e)); };
                    break;
                case Grid.CellDoubleClickEvent:
                    Control.CellMouseDoubleClick += (s, e) => { if (e.RowIndex >= 0 && e.ColumnIndex >= 0) Callback.OnCellDoubleClick(Widget, Cell(e)); };
                    break;
                case Grid.ColumnHeaderClickEvent:
                    Control.ColumnHeaderMouseClick += (s, e) => Callback.OnColumnHeaderClick(Widget, new GridColumnEventArgs(Widget.Columns[e.ColumnIndex]));
                    break;
                case Grid.SelectionChangedEvent:
                    Control.SelectionChanged += (s, e) => { if (!_reloading) Callback.OnSelectionChanged(Widget, EventArgs.Empty); };
                    break;
                case Grid.CellFormattingEvent:
                // Formatting and editing events are never raised, whereas Eto raises them.
                case Grid.CellEditingEvent:
                case Grid.CellEditedEvent:
                    break;
                default:
                    base.AttachEvent(id);
                    break;
            }
        }
    }
}
