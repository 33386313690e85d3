// Stand-in for Telerik.WinControls.GridView (Telerik UI for WinForms): RadGridView and its row/column/template model, shown through a WinForms DataGridView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public enum GridViewAutoSizeColumnsMode { None, Fill }
    public enum BestFitColumnMode { None, HeaderCells, DisplayedDataCells, DisplayedCells, AllCells }

    public class GridViewDataColumn
    {
        public GridViewDataColumn(string uniqueName, string fieldName) { Name = uniqueName; FieldName = fieldName; HeaderText = uniqueName; }
        public string Name { get; }
        public string FieldName { get; set; }
        public string HeaderText { get; set; }
        public int Width { get; set; } = 100;
        public bool IsVisible { get; set; } = true;
        public BestFitColumnMode AutoSizeMode { get; set; }
    }

    public class GridViewTextBoxColumn : GridViewDataColumn
    {
        public GridViewTextBoxColumn(string uniqueName, string fieldName) : base(uniqueName, fieldName) { }
    }

    public class GridViewColumnCollection : Collection<GridViewDataColumn>
    {
        /// <summary>The column of that name, or null.</summary>
        public GridViewDataColumn this[string name] => this.FirstOrDefault(c => c.Name == name);
    }

    public class GridViewCellInfo
    {
        internal GridViewCellInfo(GridViewRowInfo row, GridViewDataColumn column) { RowInfo = row; ColumnInfo = column; }
        public GridViewRowInfo RowInfo { get; }
        public GridViewDataColumn ColumnInfo { get; }
        /// <summary>The bound item's value in the column's field.</summary>
        public object Value => RowInfo.GetFieldValue(ColumnInfo.FieldName);
    }

    public class GridViewCellInfoCollection
    {
        private readonly GridViewRowInfo _row;
        internal GridViewCellInfoCollection(GridViewRowInfo row) { _row = row; }
        public int Count => _row.Template.Columns.Count;
        public GridViewCellInfo this[int index] => new GridViewCellInfo(_row, _row.Template.Columns[index]);
        public GridViewCellInfo this[string name]
        {
            get
            {
                var column = _row.Template.Columns[name];
                return column == null ? null : new GridViewCellInfo(_row, column);
            }
        }
    }

    /// <summary>A data row of the grid: the bound item, its selection and current state.</summary>
    public class GridViewRowInfo
    {
        internal GridViewRowInfo(RadGridView grid, GridViewTemplate template, object item, DataGridViewRow view)
        {
            Grid = grid; Template = template; DataBoundItem = item; View = view;
            Cells = new GridViewCellInfoCollection(this);
        }
        internal RadGridView Grid { get; }
        internal DataGridViewRow View { get; }
        public GridViewTemplate Template { get; }
        public object DataBoundItem { get; }
        public GridViewCellInfoCollection Cells { get; }
        /// <summary>The template for rows of the top level.</summary>
        public object Parent => Template;

        public bool IsSelected
        {
            get => View?.Selected ?? false;
            set { if (View != null) View.Selected = value; }
        }

        public bool IsCurrent
        {
            get => View != null && Grid.Inner.CurrentRow == View;
            set
            {
                var cell = View?.Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
                if (value && cell != null) Grid.Inner.CurrentCell = cell;
            }
        }

        public int GetActualHeight(GridTableElement tableElement) => View?.Height ?? 0;

        internal object GetFieldValue(string field)
        {
            if (string.IsNullOrEmpty(field) || DataBoundItem == null) return null;
            if (DataBoundItem is DataRowView view) return view.Row.Table.Columns.Contains(field) ? view[field] : null;
            return TypeDescriptor.GetProperties(DataBoundItem).Find(field, true)?.GetValue(DataBoundItem);
        }
    }

    public class GridViewTemplate
    {
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();
        public List<GridViewTemplate> Templates { get; } = new List<GridViewTemplate>();
        public bool AutoGenerateColumns { get; set; } = true;
        public bool AllowAddNewRow { get; set; } = true;
        public bool AllowDeleteRow { get; set; } = true;
        public bool AllowEditRow { get; set; } = true;
        public bool ShowColumnHeaders { get; set; } = true;
        public GridViewAutoSizeColumnsMode AutoSizeColumnsMode { get; set; }
    }

    public class SortDescriptor
    {
        public SortDescriptor(string propertyName, ListSortDirection direction) { PropertyName = propertyName; Direction = direction; }
        public string PropertyName { get; }
        public ListSortDirection Direction { get; }
    }

    public class SortDescriptorCollection : Collection<SortDescriptor>
    {
        public void Add(string propertyName, ListSortDirection direction) => Add(new SortDescriptor(propertyName, direction));
    }

    public class GridViewCellEventArgs : EventArgs
    {
        public GridViewCellEventArgs(GridViewRowInfo row, GridViewDataColumn column) { Row = row; Column = column; }
        public GridViewRowInfo Row { get; }
        public GridViewDataColumn Column { get; }
    }

    public delegate void GridViewCellEventHandler(object sender, GridViewCellEventArgs e);

    /// <summary>The grid's vertical scroll position, counted in rows: Value + LargeChange passes Maximum at the bottom.</summary>
    public class RadScrollBarElement : RadElement
    {
        private readonly DataGridView _grid;
        internal RadScrollBarElement(DataGridView grid)
        {
            _grid = grid;
            grid.Scroll += (s, e) => { if (e.ScrollOrientation == ScrollOrientation.VerticalScroll) ValueChanged?.Invoke(this, EventArgs.Empty); };
        }
        public int Value => Math.Max(0, _grid.FirstDisplayedScrollingRowIndex);
        public int LargeChange => Math.Max(1, _grid.DisplayedRowCount(false));
        public int Maximum => _grid.RowCount - 1;
        public event EventHandler ValueChanged;
    }

    /// <summary>A row as shown on screen.</summary>
    public class GridRowElement : RadElement
    {
        internal GridRowElement(GridTableElement table, int rowIndex) { TableElement = table; RowIndex = rowIndex; }
        internal int RowIndex { get; }
        public GridTableElement TableElement { get; }
        public Rectangle ControlBoundingRectangle => TableElement.Grid.Inner.GetRowDisplayRectangle(RowIndex, false);

        /// <summary>A picture of the row as drawn, on the given background.</summary>
        public Bitmap GetAsBitmap(Brush background, float angle, SizeF scale)
        {
            var grid = TableElement.Grid.Inner;
            var rect = ControlBoundingRectangle;
            using (var whole = new Bitmap(Math.Max(1, grid.Width), Math.Max(1, grid.Height)))
            {
                grid.DrawToBitmap(whole, new Rectangle(0, 0, whole.Width, whole.Height));
                var result = new Bitmap(Math.Max(1, (int)(rect.Width * scale.Width)), Math.Max(1, (int)(rect.Height * scale.Height)));
                using (var g = Graphics.FromImage(result))
                {
                    g.FillRectangle(background, 0, 0, result.Width, result.Height);
                    g.DrawImage(whole, new Rectangle(0, 0, result.Width, result.Height), rect, GraphicsUnit.Pixel);
                }
                return result;
            }
        }
    }

    public class GridTableElement : RadElement
    {
        internal GridTableElement(RadGridView grid)
        {
            Grid = grid;
            VScrollBar = new RadScrollBarElement(grid.Inner);
        }
        internal RadGridView Grid { get; }
        public RadScrollBarElement VScrollBar { get; }

        /// <summary>The rows now on screen, top first.</summary>
        public IList<GridRowElement> VisualRows => DisplayedRowIndexes().Select(i => new GridRowElement(this, i)).ToList();

        /// <summary>The row's element while it is on screen, else null.</summary>
        public GridRowElement GetRowElement(GridViewRowInfo row) =>
            row?.View != null && DisplayedRowIndexes().Contains(row.View.Index) ? new GridRowElement(this, row.View.Index) : null;

        private IEnumerable<int> DisplayedRowIndexes()
        {
            var inner = Grid.Inner;
            int first = Math.Max(0, inner.FirstDisplayedScrollingRowIndex);
            return Enumerable.Range(first, Math.Max(0, Math.Min(inner.DisplayedRowCount(true), inner.RowCount - first)));
        }

        public void ScrollToRow(int rowIndex)
        {
            if (rowIndex >= 0 && rowIndex < Grid.Inner.RowCount) Grid.Inner.FirstDisplayedScrollingRowIndex = rowIndex;
        }
    }

    /// <summary>Handles the grid's mouse input; a subclass may take over the press and release.</summary>
    public class BaseGridBehavior
    {
        public RadGridView GridControl { get; internal set; }
        public virtual bool OnMouseDown(MouseEventArgs e) => false;
        public virtual bool OnMouseUp(MouseEventArgs e) => false;
    }

    /// <summary>
    /// A grid bound to a data source (a DataView/DataTable or a list of objects), its columns and rows in
    /// MasterTemplate, sorted by SortDescriptors. A WinForms DataGridView shows the rows.
    /// </summary>
    public class RadGridView : UserControl, ISupportInitialize
    {
        private object _dataSource;
        private bool _autoGenerateHierarchy;
        private readonly List<GridViewRowInfo> _rows = new List<GridViewRowInfo>();

        public RadGridView()
        {
            Inner = new DataGridView
            {
                Dock = DockStyle.Fill, AutoGenerateColumns = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
                BindingContext = new BindingContext()
            };
            Inner.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && e.RowIndex < _rows.Count)
                    CellDoubleClick?.Invoke(this, new GridViewCellEventArgs(_rows[e.RowIndex], e.ColumnIndex >= 0 ? Inner.Columns[e.ColumnIndex].Tag as GridViewDataColumn : null));
            };
            Controls.Add(Inner);
            TableElement = new GridTableElement(this);
        }

        internal DataGridView Inner { get; }
        public GridViewTemplate MasterTemplate { get; } = new GridViewTemplate();
        public GridTableElement TableElement { get; }
        public GridViewColumnCollection Columns => MasterTemplate.Columns;
        public SortDescriptorCollection SortDescriptors { get; } = new SortDescriptorCollection();
        public IList<GridViewRowInfo> Rows => _rows;
        public IList<GridViewRowInfo> SelectedRows => _rows.Where(r => r.IsSelected).ToList();
        public GridViewRowInfo CurrentRow => Inner.CurrentRow != null && Inner.CurrentRow.Index < _rows.Count ? _rows[Inner.CurrentRow.Index] : null;

        public bool AutoGenerateColumns { get => MasterTemplate.AutoGenerateColumns; set => MasterTemplate.AutoGenerateColumns = value; }
        public bool AllowAddNewRow { get => MasterTemplate.AllowAddNewRow; set => MasterTemplate.AllowAddNewRow = value; }
        public bool AllowDeleteRow { get => MasterTemplate.AllowDeleteRow; set => MasterTemplate.AllowDeleteRow = value; }
        public bool AllowEditRow { get => MasterTemplate.AllowEditRow; set => MasterTemplate.AllowEditRow = value; }
        public bool AllowAutoSizeColumns { get; set; }

        /// <summary>When set, each list-valued property of the bound items gets a child template with its columns.</summary>
        public bool AutoGenerateHierarchy
        {
            get => _autoGenerateHierarchy;
            set { _autoGenerateHierarchy = value; BuildChildTemplates(); }
        }

        public object DataSource
        {
            get => _dataSource;
            set { _dataSource = value; Bind(); }
        }

        public event GridViewCellEventHandler CellDoubleClick;

        private static PropertyDescriptorCollection ItemProperties(object source) => ListBindingHelper.GetListItemProperties(source);

        private void Bind()
        {
            _rows.Clear();
            Inner.DataSource = null;
            Inner.Columns.Clear();
            if (_dataSource == null) return;

            var items = (_dataSource is IListSource ls ? ls.GetList() : (IEnumerable)_dataSource).Cast<object>();
            foreach (var sort in SortDescriptors.Reverse())
            {
                Func<object, object> key = item => new GridViewRowInfo(this, MasterTemplate, item, null).GetFieldValue(sort.PropertyName);
                items = sort.Direction == ListSortDirection.Ascending ? items.OrderBy(key) : items.OrderByDescending(key);
            }
            var list = items.ToList();

            if (MasterTemplate.AutoGenerateColumns && MasterTemplate.Columns.Count == 0)
                foreach (PropertyDescriptor p in ItemProperties(_dataSource))
                    if (p.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(p.PropertyType))
                        MasterTemplate.Columns.Add(new GridViewTextBoxColumn(p.Name, p.Name));

            foreach (var column in MasterTemplate.Columns)
                Inner.Columns.Add(new DataGridViewTextBoxColumn
                {
                    Name = column.Name, HeaderText = column.HeaderText, Width = column.Width, Visible = column.IsVisible, Tag = column,
                    AutoSizeMode = column.AutoSizeMode == BestFitColumnMode.None ? DataGridViewAutoSizeColumnMode.NotSet : DataGridViewAutoSizeColumnMode.DisplayedCells
                });
            foreach (var item in list)
            {
                var view = Inner.Columns.Count == 0 ? null : Inner.Rows[Inner.Rows.Add()];
                var row = new GridViewRowInfo(this, MasterTemplate, item, view);
                for (int i = 0; view != null && i < MasterTemplate.Columns.Count; i++) view.Cells[i].Value = row.Cells[i].Value;
                _rows.Add(row);
            }
            BuildChildTemplates();
        }

        private void BuildChildTemplates()
        {
            MasterTemplate.Templates.Clear();
            if (!_autoGenerateHierarchy || _dataSource == null) return;
            foreach (PropertyDescriptor p in ItemProperties(_dataSource))
            {
                if (p.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(p.PropertyType)) continue;
                var child = new GridViewTemplate();
                var elementType = p.PropertyType.IsArray ? p.PropertyType.GetElementType() : p.PropertyType.GetGenericArguments().FirstOrDefault();
                if (elementType != null)
                    foreach (PropertyDescriptor cp in TypeDescriptor.GetProperties(elementType))
                        child.Columns.Add(new GridViewTextBoxColumn(cp.Name, cp.Name));
                MasterTemplate.Templates.Add(child);
            }
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
