/*
 * Code-behind for a DevExpress grid of FavoriteSymbol rows that turns mouse, keyboard and
 * bar-button events into calls on the FavoriteSymbolListControlViewModel taken from DataContext. A
 * left click on the delete-icon column deletes that row, a click on any other cell refreshes the
 * preview, and Up/Down keys move focus and refresh the preview too. Double-clicking a cell editor
 * or clicking the add button sends rows to the basket, and the locate button asks the parent view
 * model to find the row's feed. Row lookup depends on FavoriteSymbolsSelected: with more than one
 * item, the focused row is used instead of SelectedItem.
 */
using DevExpress.Xpf.Grid;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using DevExpress.Xpf.Bars;

using DevExpress.Xpf.Editors;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for FavoriteSymbolListControl.xaml
    /// </summary>
    public partial class FavoriteSymbolListControl : UserControl
    {
        /// <summary>
        /// Resolved from DataContext on every access, so it follows rebinding; it is null when
        /// DataContext is not a FavoriteSymbolListControlViewModel.
        /// </summary>
        FavoriteSymbolListControlViewModel ViewModel
        {
            get { return DataContext as FavoriteSymbolListControlViewModel; }
        }
        public FavoriteSymbolListControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// When FavoriteSymbolsSelected holds more than one row, the row with keyboard focus is
        /// returned, otherwise SelectedItem; either can be null or not a FavoriteSymbol.
        /// </summary>
        FavoriteSymbol GetFocusedRow(GridControl grid)
        {
            FavoriteSymbol row = grid.SelectedItem as FavoriteSymbol;
            if (ViewModel.FavoriteSymbolsSelected.Count > 1)
            {
                row = grid.GetFocusedRow() as FavoriteSymbol;
            }
            return row;
        }

        /// <summary>
        /// ToList builds a new list, so the caller's loop enumerates a snapshot rather than the
        /// view model's live selection.
        /// </summary>
        List<FavoriteSymbol> GetSelectedRows(GridControl grid)
        {
            //避免用grid.SelectedItem造成SelectedItems为0
            List<FavoriteSymbol> rows = ViewModel.FavoriteSymbolsSelected.ToList();
            if (rows == null)
            {
                var singleRow = grid.SelectedItems as List<FavoriteSymbol>;
                rows = singleRow;
            }
            return rows;

        }

        /// <summary>
        /// Only left-button presses on a column cell that resolve to a FavoriteSymbol row are
        /// handled, and the row comes from the mouse position rather than the selection, so the
        /// delete icon acts on the row under the pointer.
        /// </summary>
        private void TableView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            ColumnBase column = gridControlFavorite.View.GetColumnByMouseEventArgs(e);
            if (column == null)
                return;

            TableView view = sender as TableView;
            if (view == null)
                return;
            int rowHandle = view.GetRowHandleByMouseEventArgs(e);
            var row = view.Grid.GetRow(rowHandle) as FavoriteSymbol;
            if (row == null)
                return;
            if (column.Name == "SymbolListRowDeleteIcon")
            {
                ViewModel.ProcessDeleteRow(row);
            }
            else
            {
                ViewModel.UpdatePreviewPanel(row);
            }
            
            // Marking the event handled keeps it from reaching further MouseDown handlers along
            // the route.
            e.Handled = true;
        }

        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var gridControl = sender as GridControl;
            if (gridControl == null)
                return;
            // Only double-clicks that start inside a cell editor count, so clicks on headers or
            // empty space do nothing.
            if (!IsSourceRowCell(e))
                return;
            var row = GetFocusedRow(gridControlFavorite);
            
            AddToBasket(row);
        }

        /// <summary>
        /// A null row, such as from an empty selection, is ignored.
        /// </summary>
        void AddToBasket(FavoriteSymbol row)
        {
            if (row == null)
                return;
            ViewModel.AddToBasket(row);
        }
        /// <summary>
        /// Returns false when the view model is unbound, so callers skip the ViewModel calls that
        /// follow.
        /// </summary>
        bool IsSourceRowCell(RoutedEventArgs e)
        {
            if (ViewModel == null)
                return false;
            var edit = e.OriginalSource as InplaceBaseEdit;
            if (edit == null)
            {
                return false;
            }
            return true;
        }

        private void AddToBasketBtn_ItemClick(object sender, ItemClickEventArgs e)
        {
            var rows = GetSelectedRows(gridControlFavorite);
            foreach (var row in rows)
            {
            AddToBasket(row);
            }
        }

        private void LocateInTreeBtn_ItemClick(object sender, ItemClickEventArgs e)
        {
            var row = GetFocusedRow(gridControlFavorite);
            if (row == null)
                return;
            ViewModel.ParentViewModel.LocateDatasourceAndFeed(row.SymbolListRowFeed);
        }

        /// <summary>
        /// Up and Down are intercepted: focus moves by one row, SelectedItem is set to the newly
        /// focused row, and the preview follows it, while other keys pass through untouched;
        /// nothing happens while no row is focused.
        /// </summary>
        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TableView view = (TableView)gridControlFavorite.View;
            if (gridControlFavorite.GetFocusedRow() == null)
                return;

            if (e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Up)
            {
                if (e.Key == System.Windows.Input.Key.Down)
                    view.MoveNextRow();
                if (e.Key == System.Windows.Input.Key.Up)
                    view.MovePrevRow();
                gridControlFavorite.SelectedItem = gridControlFavorite.GetFocusedRow() as FavoriteSymbol;

                var row = gridControlFavorite.GetFocusedRow() as FavoriteSymbol;
                ViewModel.UpdatePreviewPanel(row);
                e.Handled = true;
                return;
            }
        }
    }
}
