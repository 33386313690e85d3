// Stand-in for Telerik.WinControls (Telerik UI for WinForms): RadListView and its items, shown through a WinForms ListView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;

namespace Telerik.WinControls.UI
{
    public enum ListViewType { ListView, IconsView, DetailsView }

    public class ListViewItemEventArgs : EventArgs
    {
        public ListViewItemEventArgs(ListViewDataItem item) { Item = item; }
        public ListViewDataItem Item { get; }
    }

    public delegate void ListViewItemEventHandler(object sender, ListViewItemEventArgs e);

    /// <summary>One row: a value, its text and one value per column (SubItems).</summary>
    public class ListViewDataItem
    {
        private ToggleState _checkState;
        private string _text;

        public ListViewDataItem() { }
        public ListViewDataItem(object value, string[] values)
        {
            Value = value;
            SubItems.AddRange(values ?? new string[0]);
        }

        public object Value { get; set; }
        public string Text { get => _text ?? Convert.ToString(Value); set => _text = value; }
        public List<object> SubItems { get; } = new List<object>();
        public RadListView Owner { get; internal set; }
        internal ListViewItem View;

        /// <summary>The value in the column at that index.</summary>
        public object this[int index]
        {
            get => index < SubItems.Count ? SubItems[index] : null;
            set { while (SubItems.Count <= index) SubItems.Add(null); SubItems[index] = value; Owner?.RefreshItem(this); }
        }

        public ToggleState CheckState
        {
            get => _checkState;
            set
            {
                if (_checkState == value) return;
                _checkState = value;
                Owner?.OnItemCheckStateChanged(this);
            }
        }
    }

    public class ListViewDetailColumn
    {
        public ListViewDetailColumn(string name, string headerText) { Name = name; HeaderText = headerText; }
        public string Name { get; }
        public string HeaderText { get; set; }
        public float Width { get; set; } = 200;
    }

    public class ListViewDataItemCollection : Collection<ListViewDataItem>
    {
        private readonly RadListView _owner;
        internal ListViewDataItemCollection(RadListView owner) { _owner = owner; }

        public void BeginUpdate() => _owner.InnerList.BeginUpdate();
        public void EndUpdate() => _owner.InnerList.EndUpdate();

        protected override void InsertItem(int index, ListViewDataItem item)
        {
            base.InsertItem(index, item);
            item.Owner = _owner;
            item.View = new ListViewItem { Tag = item };
            _owner.FillView(item);
            _owner.InnerList.Items.Insert(index, item.View);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.InnerList.Items.Remove(item.View);
            item.Owner = null;
            item.View = null;
        }

        protected override void ClearItems()
        {
            foreach (var item in this) { item.Owner = null; item.View = null; }
            base.ClearItems();
            _owner.InnerList.Items.Clear();
        }
    }

    public class ListViewColumnCollection : Collection<ListViewDetailColumn>
    {
        private readonly RadListView _owner;
        internal ListViewColumnCollection(RadListView owner) { _owner = owner; }

        protected override void InsertItem(int index, ListViewDetailColumn column)
        {
            base.InsertItem(index, column);
            _owner.InnerList.Columns.Insert(index, new ColumnHeader { Name = column.Name, Text = column.HeaderText, Width = (int)column.Width });
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            _owner.InnerList.Columns.RemoveAt(index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _owner.InnerList.Columns.Clear();
        }
    }

    /// <summary>
    /// A list of items with optional check boxes and detail columns. The items are the model; a WinForms ListView
    /// shows them and passes the user's checks and selection back.
    /// </summary>
    public class RadListView : UserControl, ISupportInitialize
    {
        private object _dataSource;
        private bool _syncing;

        public RadListView()
        {
            InnerList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
            Items = new ListViewDataItemCollection(this);
            Columns = new ListViewColumnCollection(this);
            InnerList.ItemChecked += (s, e) =>
            {
                if (_syncing || !(e.Item.Tag is ListViewDataItem item)) return;
                item.CheckState = e.Item.Checked ? ToggleState.On : ToggleState.Off;
            };
            InnerList.SelectedIndexChanged += (s, e) => SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            Controls.Add(InnerList);
        }

        internal ListView InnerList { get; }
        public ListViewDataItemCollection Items { get; }
        public ListViewColumnCollection Columns { get; }
        public string ThemeName { get; set; }
        public Size ItemSize { get; set; }
        public Size GroupItemSize { get; set; }
        public int ItemSpacing { get; set; }

        public bool ShowCheckBoxes { get => InnerList.CheckBoxes; set => InnerList.CheckBoxes = value; }

        public ListViewType ViewType
        {
            get => InnerList.View == View.Details ? ListViewType.DetailsView : InnerList.View == View.LargeIcon ? ListViewType.IconsView : ListViewType.ListView;
            set => InnerList.View = value == ListViewType.DetailsView ? View.Details : value == ListViewType.IconsView ? View.LargeIcon : View.List;
        }

        public int SelectedIndex
        {
            get => InnerList.SelectedIndices.Count > 0 ? InnerList.SelectedIndices[0] : -1;
            set
            {
                InnerList.SelectedIndices.Clear();
                if (value >= 0) InnerList.Items[value].Selected = true;
            }
        }

        /// <summary>Makes one item per row of the source (a DataView/DataTable, or any list), its values from the row.</summary>
        public object DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                Items.Clear();
                var rows = value is IListSource source ? source.GetList() : value as IEnumerable;
                if (rows == null) return;
                Items.BeginUpdate();
                foreach (var row in rows)
                {
                    var values = row is DataRowView view ? view.Row.ItemArray : new[] { row };
                    var item = new ListViewDataItem { Value = row };
                    item.SubItems.AddRange(values);
                    Items.Add(item);
                }
                Items.EndUpdate();
            }
        }

        public event EventHandler SelectedItemChanged;
        public event ListViewItemEventHandler ItemCheckedChanged;

        internal void FillView(ListViewDataItem item)
        {
            var texts = item.SubItems.Count > 0 ? item.SubItems.Select(v => Convert.ToString(v)).ToArray() : new[] { item.Text };
            item.View.SubItems.Clear();
            item.View.Text = texts[0];
            foreach (var text in texts.Skip(1)) item.View.SubItems.Add(text);
            _syncing = true;
            item.View.Checked = item.CheckState == ToggleState.On;
            _syncing = false;
        }

        internal void RefreshItem(ListViewDataItem item) { if (item.View != null) FillView(item); }

        internal void OnItemCheckStateChanged(ListViewDataItem item)
        {
            if (item.View != null && item.View.Checked != (item.CheckState == ToggleState.On))
            {
                _syncing = true;
                item.View.Checked = item.CheckState == ToggleState.On;
                _syncing = false;
            }
            ItemCheckedChanged?.Invoke(this, new ListViewItemEventArgs(item));
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>The drawn form of a list item (element tree only).</summary>
    public class BaseListViewVisualItem : LightVisualElement
    {
        public ListViewDataItem Data { get; set; }
        protected virtual void SynchronizeProperties() { }
        protected virtual Type ThemeEffectiveType => GetType();
    }

    public class SimpleListViewVisualItem : BaseListViewVisualItem { }

    public class DetailListViewVisualItem : BaseListViewVisualItem { }

    public class DetailListViewDataCellElement : LightVisualElement
    {
        public DetailListViewDataCellElement(DetailListViewVisualItem owner, ListViewDetailColumn column)
        {
            RowElement = owner;
            Data = column;
        }
        public DetailListViewVisualItem RowElement { get; }
        public ListViewDetailColumn Data { get; }
        public ListViewDataItem Row => RowElement?.Data;
        public virtual bool IsCompatible(ListViewDetailColumn data, object context) => data != null;
        public virtual void Synchronize() => Text = Convert.ToString(Row?[Row.Owner?.Columns.IndexOf(Data) ?? 0]);
    }
}
