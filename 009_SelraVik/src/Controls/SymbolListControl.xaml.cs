/*
 * Handles a DevExpress grid of symbol rows bound to a SymbolListControlViewModel read from
 * DataContext. A mouse press on a cell starts a copy drag of the selected rows. A click on the
 * IsFavorite cell toggles the favorite, updating the favorite and history stores and usage
 * tracking, while a click elsewhere refreshes the preview panel. A double-click and a toolbar
 * button push rows into the parent view model's basket. Unbound column text comes from the view
 * model using each row's key/value dictionary. Scrolling to the bottom of a ranking list asks for
 * the next page, and the Loaded handler gives the view model a callback that groups rows by
 * contract root.
 */
using DevExpress.Mvvm.UI;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using System.Windows.Shapes;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for SymbolListControl.xaml
    /// </summary>
    public partial class SymbolListControl : UserControl
    {
        /// <summary>
        /// Initializes the user control and sets its properties
        /// needed to support drag-and-drop.
        /// </summary>
        public SymbolListControl()
        {
            InitializeComponent();
            MouseDown += SymbolListControl_MouseDown;
            // SetGroup is handed to the view model only if DataContext is already set when the
            // control loads.
            Loaded += gridControl_Loaded;
        }

        /// <summary>
        /// Starts a drag of the selected rows when a row cell is clicked.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Mouse button event arguments</param>
        private void SymbolListControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SymbolListControl senderObject = sender as SymbolListControl;
            if (senderObject != null 
                && e.LeftButton == MouseButtonState.Pressed
                && e.ClickCount == 1)
            {
                // Only inplace cells are draggable
                if (!IsSourceRowCell(e))
                {
                    return;
                }

                // The drag payload is the grid's selected-row collection itself, so drop targets
                // receive every selected row.
                var list = gridControlSymbolList.SelectedItems; // trick selected items means rows
                if (list == null)
                {
                    return;
                }

                DragDrop.DoDragDrop(senderObject, list, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Returns null when no row resolves or when the row's IsVisible is false, so callers can
        /// bail out with one check.
        /// </summary>
        private SymbolListControlRow GetFocusedRow(GridControl grid) 
        {
            SymbolListControlRow row = grid.SelectedItem as SymbolListControlRow;
            if (this.ViewModel.SymbolListSelectedRows.Count > 1)
            { // if selected multiple rows then selected item return the last row you selected, not the current focused row, SO we cannot use grid.SelectedItem to get current row
                row = grid.GetFocusedRow() as SymbolListControlRow;
            }
            if (row == null || !row.IsVisible)
            {
                return null;
            }
            return row;
        }

        private List<SymbolListControlRow> GetSelectedRows(GridControl grid)
        {
            // The selection tracked by the view model is copied into a new list, so later changes
            // to it don't affect the caller's loop.
            List<SymbolListControlRow> rows = this.ViewModel.SymbolListSelectedRows.ToList();
            if (rows == null)
            {
                rows = grid.SelectedItems as List<SymbolListControlRow>;
            }
            return rows;
        }

        private void TableView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) { return; }
            // Clicks that resolve to no column are ignored. The row acted on is the focused or
            // selected one from GetFocusedRow, which may differ from the row under the pointer.
            ColumnBase columnBase = gridControlSymbolList.View.GetColumnByMouseEventArgs(e);
            if (columnBase == null) { return; }
            TableView tableView = sender as TableView;
            if (tableView == null) { return; }
            SymbolListControlRow row = GetFocusedRow(tableView.Grid);
            if (row == null)
            {
                return;
            }
            if (columnBase.FieldName == "IsFavorite")
            {
                // The flag is flipped first. The new value then decides whether the favorite store
                // adds or deletes, and the same value goes to history and usage tracking so all
                // three agree.
                row.IsFavorite = !row.IsFavorite;
                if (row.IsFavorite)
                {
                    FavoriteSymbolData.GetInstance().AddSymbol(new FavoriteSymbol(row));
                }
                else
                {
                    FavoriteSymbolData.GetInstance().DeleteSymbol(new FavoriteSymbol(row));
                }
                HistorySymbolData.GetInstance().ChangeFavoriteFlag(row, row.IsFavorite);
                UsageTrackingUtils.PostMPFavroiteUsage(row.IsFavorite, row.SymbolListRowFeed, this.ViewModel.ParentViewModel);
                this.ViewModel.NotifySymbolListChanged(false);
            }
            else
            {
                this.ViewModel.UpdatePreviewPanel(row);
            }
        }

        /// <summary>
        /// This is read again on each access, so it follows DataContext changes and is null until a
        /// SymbolListControlViewModel is assigned.
        /// </summary>
        private SymbolListControlViewModel ViewModel
        {
            get
            {
                return DataContext as SymbolListControlViewModel;
            }
        }

        /// <summary>
        /// This dereferences ViewModel, so it is only usable while DataContext holds the view
        /// model.
        /// </summary>
        private MarketplaceTimeSeriesViewModel MainVm
        {
            get
            {
                return ViewModel.ParentViewModel;
            }
        }

        /// <summary>
        /// Detects if the routed event originated on a row cell.
        /// </summary>
        /// <param name="e">Routed event args</param>
        /// <returns>True if the origin of the routed event is a row cell</returns>
        private bool IsSourceRowCell(RoutedEventArgs e)
        {
            // While the view model reports an error, no cell counts as a row cell, so drags and
            // double-clicks do nothing.
            if (ViewModel == null || ViewModel.HasError)
            {
                return false;
            }

            // Only presses that start on a DevExpress in-place cell editor qualify; headers,
            // scrollbars and empty space return false.
            if (!(e.OriginalSource is InplaceBaseEdit))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mouse Double Clicked event handler
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments</param>
        private void GridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) { return; }

            // Only inplace cells trigger the event
            if (!IsSourceRowCell(e)) { return; }
            GridControl grid = sender as GridControl;
            if (grid == null) { return; }

            // The focused row is used rather than anything taken from the sender.
            SymbolListControlRow row = GetFocusedRow(this.gridControlSymbolList);
            AddToBasket(row);
        }

        /// <summary>
        /// Add given row to basket
        /// </summary>
        /// <param name="row"></param>
        private void AddToBasket(SymbolListControlRow row)
        {
            if (row == null) { return; }
            MainVm.AddBasketRow(new List<SymbolListControlRow> { row });
        }

        /// <summary>
        /// Called when the control is being closed.
        /// </summary>
        public void ProcessClose()
        {
        }

        private void grid_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)

        {
            // Only the read direction is handled; values written to the unbound column are
            // ignored.
            if (e.IsGetData)
            {
                // keyValues is null when the row's SymbolListKeyValues is not a Dictionary<string,
                // string>, and it is passed on as is.
                Dictionary<string, string> keyValues = e.GetListSourceFieldValue("SymbolListKeyValues") as Dictionary<string, string>;
                e.Value = ViewModel.GetColumnString(e.Column.FieldName, keyValues);
            }

        }

        private void gridControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(null != ViewModel)
            {
                ViewModel.SetGroup = SetGroup;
            }
        }

        private void SetGroup(bool IsGroup)
        {
            // Passing false leaves any existing grouping in place.
            if(IsGroup)
            { 
                gridControlSymbolList.GroupBy("ContractRoot");
            }
        }

        private void AddToBasketBtn_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Each row goes through AddToBasket on its own, so the parent receives one single-row
            // list per selected row.
            foreach (SymbolListControlRow row in GetSelectedRows(gridControlSymbolList))
            {
                AddToBasket(row);
            }
        }

        private void LocateInTreeBtn_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            SymbolListControlRow row = GetFocusedRow(gridControlSymbolList);
            if (row == null)
            {
                return;
            }
            ViewModel.ParentViewModel.LocateDatasourceAndFeed(row.SymbolListRowFeed);
        }

        private void TableView_ScrollChanged(object sender, RoutedEventArgs e)
        {
            // Only ranking lists page in more data as the user scrolls.
            if (ViewModel == null || !this.ViewModel.IsRanking)
            {
                return;
            }
            // with the right values, we're at the bottom of the scroll
            // which means we should fetch more data
            ScrollChangedEventArgs scea = e as ScrollChangedEventArgs;
            // VerticalChange != 0 ignores scroll events without vertical movement. The 0.0001
            // tolerance absorbs rounding: with offset 900, viewport 99.99995 and extent 1000, the
            // sum 1000.00005 still counts as the bottom.
            if (scea.VerticalChange != 0 &&
                scea.VerticalOffset + scea.ViewportHeight + 0.0001 >= scea.ExtentHeight)
            {
                ViewModel.GetNextPageData();
            }
        }

        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TableView tableView = (TableView)gridControlSymbolList.View;
            // With no focused row, arrow keys are left to the grid's default handling.
            if (gridControlSymbolList.GetFocusedRow() == null) { return; }
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                if(e.Key == Key.Down)
                {
                    tableView.MoveNextRow();
                }
                if (e.Key == Key.Up)
                {
                    tableView.MovePrevRow();
                }
                // After focus moves, selection is set to the focused row and the preview is
                // updated. Handled then stops the grid's own arrow handling, so the move is not
                // applied twice.
                this.gridControlSymbolList.SelectedItem = (gridControlSymbolList.GetFocusedRow() as SymbolListControlRow);
                SymbolListControlRow row = gridControlSymbolList.GetFocusedRow() as SymbolListControlRow;
                ViewModel.UpdatePreviewPanel(row);
                e.Handled = true;
            }
        }
    }
}
