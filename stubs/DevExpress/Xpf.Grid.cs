// Compile-only stand-in for DevExpress WPF grid and tree list (DevExpress.Xpf.Grid and sub-namespaces): only the members this project uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode { None, Row }
    public enum GridViewNavigationStyle { Cell, Row }

    public abstract class ColumnBase : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ColumnBase), null);
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(ColumnBase), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(ColumnBase), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register("AllowEditing", typeof(bool?), typeof(ColumnBase), null);
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(ColumnBase), null);
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(ColumnBase), new PropertyMetadata(true));

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public bool? AllowEditing { get => (bool?)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public DataTemplate CellTemplate { get => (DataTemplate)GetValue(CellTemplateProperty); set => SetValue(CellTemplateProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public double ActualWidth => Width;
        public double ActualDataWidth => Width;
        public int VisibleIndex { get; set; }
        public bool FixedWidth { get; set; }
        public static readonly DependencyProperty UnboundTypeProperty = DependencyProperty.Register("UnboundType", typeof(DevExpress.Data.UnboundColumnType), typeof(ColumnBase), null);
        public DevExpress.Data.UnboundColumnType UnboundType { get => (DevExpress.Data.UnboundColumnType)GetValue(UnboundTypeProperty); set => SetValue(UnboundTypeProperty, value); }
    }

    public class GridColumn : ColumnBase { }

    public delegate void ItemsSourceChangedEventHandler(object sender, ItemsSourceChangedEventArgs e);

    public class ItemsSourceChangedEventArgs : RoutedEventArgs
    {
        public ItemsSourceChangedEventArgs(object oldItemsSource, object newItemsSource) { OldItemsSource = oldItemsSource; NewItemsSource = newItemsSource; }
        public object OldItemsSource { get; }
        public object NewItemsSource { get; }
    }

    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);

    public class SelectedItemChangedEventArgs : RoutedEventArgs { }

    public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);

    public class GridColumnDataEventArgs : EventArgs
    {
        public GridColumn Column { get; set; }
        public bool IsGetData { get; set; }
        public object Value { get; set; }
        internal object Row { get; set; }

        /// <summary>The value of a property of the source row that the unbound cell belongs to.</summary>
        public object GetListSourceFieldValue(string fieldName) => Row?.GetType().GetProperty(fieldName)?.GetValue(Row);
    }

    [ContentProperty("Columns")]
    public abstract class DataControlBase : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(DataControlBase),
            new PropertyMetadata(null, (d, e) => ((DataControlBase)d).ItemsSourceChanged?.Invoke(d, new ItemsSourceChangedEventArgs(e.OldValue, e.NewValue))));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DataControlBase)d).SelectedItemChanged?.Invoke(d, new SelectedItemChangedEventArgs())));
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(IList), typeof(DataControlBase), null);
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(MultiSelectMode), typeof(DataControlBase), null);
        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register("AutoGenerateColumns", typeof(AutoGenerateColumnsMode), typeof(DataControlBase), null);

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public MultiSelectMode SelectionMode { get => (MultiSelectMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public AutoGenerateColumnsMode AutoGenerateColumns { get => (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        public static readonly DependencyProperty ColumnsSourceProperty = DependencyProperty.Register("ColumnsSource", typeof(IEnumerable), typeof(DataControlBase), null);
        public static readonly DependencyProperty ColumnGeneratorTemplateSelectorProperty = DependencyProperty.Register("ColumnGeneratorTemplateSelector", typeof(DataTemplateSelector), typeof(DataControlBase), null);
        public IEnumerable ColumnsSource { get => (IEnumerable)GetValue(ColumnsSourceProperty); set => SetValue(ColumnsSourceProperty, value); }
        public DataTemplateSelector ColumnGeneratorTemplateSelector { get => (DataTemplateSelector)GetValue(ColumnGeneratorTemplateSelectorProperty); set => SetValue(ColumnGeneratorTemplateSelectorProperty, value); }
        public static readonly DependencyProperty ColumnGeneratorTemplateProperty = DependencyProperty.Register("ColumnGeneratorTemplate", typeof(DataTemplate), typeof(DataControlBase), null);
        public DataTemplate ColumnGeneratorTemplate { get => (DataTemplate)GetValue(ColumnGeneratorTemplateProperty); set => SetValue(ColumnGeneratorTemplateProperty, value); }

        public event ItemsSourceChangedEventHandler ItemsSourceChanged;
        public event SelectedItemChangedEventHandler SelectedItemChanged;

        IList Rows => ItemsSource as IList ?? (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? (IList)new object[0];

        public int VisibleRowCount => Rows.Count;
        public object GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < Rows.Count ? Rows[rowHandle] : null;
        public int GetListIndexByRowHandle(int rowHandle) => rowHandle;
        public object GetFocusedRow() => SelectedItem;
        public object CurrentItem => SelectedItem;
        public int GetRowVisibleIndexByHandle(int rowHandle) => rowHandle;
        public void SelectItem(int rowHandle) => SelectedItem = GetRow(rowHandle);
    }

    public enum AutoGenerateColumnsMode { None, AddNew }

    public class GridControl : DataControlBase
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(GridViewBase), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => { if (e.NewValue is DataViewBase v) v.DataControl = (DataControlBase)d; }));
        public GridViewBase View { get => (GridViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public string GroupedFieldName { get; private set; }
        public bool IsGrouped => GroupedFieldName != null;
        public void GroupBy(string fieldName) => GroupedFieldName = fieldName;

        public event GridColumnDataEventHandler CustomUnboundColumnData;
    }

    public class TreeListControl : DataControlBase
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(TreeListView), typeof(TreeListControl),
            new PropertyMetadata(null, (d, e) => { if (e.NewValue is DataViewBase v) v.DataControl = (DataControlBase)d; }));
        public TreeListView View { get => (TreeListView)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
    }

    public class GridCellMenuInfo
    {
        public DataControlBase DataControl { get; set; }
        public GridRowData Row { get; set; }
        public GridColumn Column { get; set; }
    }

    public class DataControlPopupMenu
    {
        public object MenuInfo { get; set; }
    }

    public class RowHandle
    {
        public RowHandle(int value) { Value = value; }
        public int Value { get; }
    }

    public class RowData : DependencyObject
    {
        public object Row { get; set; }
        public RowHandle RowHandle { get; set; }
        public int ControllerVisibleIndex => RowHandle?.Value ?? -1;
        public DataViewBase View { get; set; }
    }

    public class GridRowData : RowData { }

    public class EditGridCellData : DependencyObject
    {
        public object Value { get; set; }
        public ColumnBase Column { get; set; }
        public RowData RowData { get; set; }
        public DataViewBase View => RowData?.View;
    }

    public abstract class DataViewBase : Control
    {
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register("AllowEditing", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowColumnHeadersProperty = DependencyProperty.Register("ShowColumnHeaders", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty NavigationStyleProperty = DependencyProperty.Register("NavigationStyle", typeof(GridViewNavigationStyle), typeof(DataViewBase), null);

        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public bool ShowColumnHeaders { get => (bool)GetValue(ShowColumnHeadersProperty); set => SetValue(ShowColumnHeadersProperty, value); }
        public GridViewNavigationStyle NavigationStyle { get => (GridViewNavigationStyle)GetValue(NavigationStyleProperty); set => SetValue(NavigationStyleProperty, value); }
        public ObservableCollection<BarItem> RowCellMenuCustomizations { get; } = new ObservableCollection<BarItem>();

        public DataControlBase DataControl { get; internal set; }
        public DataControlPopupMenu DataControlMenu { get; } = new DataControlPopupMenu();
        public IList<GridColumn> VisibleColumns => DataControl?.Columns.Where(c => c.Visible).ToList() ?? new List<GridColumn>();

        public int FocusedRowHandle
        {
            get => DataControl == null ? -1 : (DataControl.ItemsSource as IList)?.IndexOf(DataControl.SelectedItem) ?? -1;
            set => DataControl?.SelectItem(value);
        }

        public RowData FocusedRowData => new RowData { Row = DataControl?.SelectedItem, RowHandle = new RowHandle(FocusedRowHandle), View = this };

        public int GetRowVisibleIndexByHandle(int rowHandle) => rowHandle;
        public int GetRowHandleByMouseEventArgs(MouseEventArgs e) => -1;
        public ColumnBase GetColumnByMouseEventArgs(MouseEventArgs e) => null;
        public void MoveNextRow() => FocusedRowHandle = Math.Min(FocusedRowHandle + 1, (DataControl?.VisibleRowCount ?? 0) - 1);
        public void MovePrevRow() => FocusedRowHandle = Math.Max(FocusedRowHandle - 1, 0);
    }

    public abstract class GridViewBase : DataViewBase
    {
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register("ShowGroupPanel", typeof(bool), typeof(GridViewBase), new PropertyMetadata(true));
        public bool ShowGroupPanel { get => (bool)GetValue(ShowGroupPanelProperty); set => SetValue(ShowGroupPanelProperty, value); }
        public GridControl Grid => (GridControl)DataControl;
    }

    public class TableView : GridViewBase
    {
        public static readonly DependencyProperty AutoWidthProperty = DependencyProperty.Register("AutoWidth", typeof(bool), typeof(TableView), null);
        public bool AutoWidth { get => (bool)GetValue(AutoWidthProperty); set => SetValue(AutoWidthProperty, value); }

        public void BestFitColumn(ColumnBase column) { }
        public void BestFitColumns() { }
    }

    public class TreeListView : DataViewBase
    {
        public static readonly DependencyProperty DataRowTemplateProperty = DependencyProperty.Register("DataRowTemplate", typeof(DataTemplate), typeof(TreeListView), null);
        public DataTemplate DataRowTemplate { get => (DataTemplate)GetValue(DataRowTemplateProperty); set => SetValue(DataRowTemplateProperty, value); }
        public TreeListControl TreeList => (TreeListControl)DataControl;
        public TreeListNodeCollection Nodes { get; } = new TreeListNodeCollection();

        public void ExpandAllNodes() { foreach (var node in Nodes) node.IsExpanded = true; }
        public void DeleteNode(int rowHandle) { if (rowHandle >= 0 && rowHandle < Nodes.Count) Nodes.RemoveAt(rowHandle); }
    }

    public class TreeListNode
    {
        public object Content { get; set; }
        public bool IsExpanded { get; set; }

        public void ExpandAll()
        {
            IsExpanded = true;
            foreach (var node in Nodes) node.ExpandAll();
        }
        public TreeListNodeCollection Nodes { get; } = new TreeListNodeCollection();
    }

    public class TreeListNodeCollection : Collection<TreeListNode> { }

    public class RowControl : ContentControl { }

    /// <summary>The element that shows (and edits) one cell.</summary>
    public class CellEditor : ContentControl
    {
        public ColumnBase Column { get; set; }
    }

    public class LightweightCellEditor : CellEditor { }

    public class GroupGridRow : ContentControl { }
}

namespace DevExpress.Xpf.Grid.LookUp
{
    /// <summary>A look-up editor whose drop-down is a grid.</summary>
    public class LookUpEdit : DevExpress.Xpf.Editors.LookUpEditBase
    {
        readonly GridControl grid = new GridControl();

        public bool AutoPopulateColumns { get; set; } = true;

        public GridControl GetGridControl() => grid;
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    public class TreeListRowData : DevExpress.Xpf.Grid.RowData { }
}

namespace DevExpress.Xpf.Grid.Native
{
    internal static class NamespaceAnchor { }
}

namespace DevExpress.Xpf.Grid.DragDrop
{
    public enum DropTargetType { None, InsertRowsBefore, InsertRowsAfter }

    public abstract class DragDropEventArgsBase : RoutedEventArgs
    {
        public IList DraggedRows { get; set; }
        public bool AllowDrop { get; set; } = true;
        public bool ShowDragInfo { get; set; } = true;
        public DropTargetType DropTargetType { get; set; }
        public int TargetRowHandle { get; set; }
    }

    public delegate void GridDragOverEventHandler(object sender, GridDragOverEventArgs e);
    public delegate void GridDropEventHandler(object sender, GridDropEventArgs e);
    public delegate void TreeListDragOverEventHandler(object sender, TreeListDragOverEventArgs e);
    public delegate void TreeListDropEventHandler(object sender, TreeListDropEventArgs e);

    public class GridDragOverEventArgs : DragDropEventArgsBase { }
    public class GridDropEventArgs : DragDropEventArgsBase { }
    public class TreeListDragOverEventArgs : DragDropEventArgsBase { public TreeListNode TargetNode { get; set; } }
    public class TreeListDropEventArgs : DragDropEventArgsBase { public TreeListNode TargetNode { get; set; } }

    /// <summary>Drag-and-drop between grids, attached to its grid as a behavior; HitElement is the element under the pointer.</summary>
    public abstract class DragDropManagerBase : DevExpress.Mvvm.UI.Interactivity.Behavior<FrameworkElement>
    {
        public DependencyObject HitElement { get; protected set; }
    }

    public class GridDragDropManager : DragDropManagerBase
    {
        public event GridDragOverEventHandler DragOver;
        public event GridDropEventHandler Drop;
    }

    public class TreeListDragDropManager : DragDropManagerBase
    {
        public event TreeListDragOverEventHandler DragOver;
        public event TreeListDropEventHandler Drop;
    }
}
