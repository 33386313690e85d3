/*
 * Code-behind for a DevExpress grid of history symbol rows that routes mouse clicks, double
 * clicks, arrow keys and context-menu items to the view model held in DataContext. A left click on
 * the favourite column flips the row's favourite flag, adds it to or removes it from the shared
 * FavoriteSymbolData store, posts usage and notifies that the list changed. A click on any other
 * column, or arrow-key navigation, updates the preview panel with that row. Double clicks on a
 * cell editor and the add-to-basket menu item pass rows to the view model's AddToBasket, and
 * locate-in-tree hands the focused row's feed to the parent view model.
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
using System.Windows.Input;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for HistorySymbolListControl.xaml
    /// </summary>
    public partial class HistorySymbolListControl : UserControl
    {
        /// <summary>
        /// Yields null when DataContext is not a HistorySymbolListControlViewModel.
        /// </summary>
        private HistorySymbolListControlViewModel ViewModel
        {
            get { return DataContext as HistorySymbolListControlViewModel; }
        }

        public HistorySymbolListControl()
        {
            InitializeComponent();
        }

        private SymbolListControlRow GetFocusedRow(GridControl grid)
        {
            SymbolListControlRow row = grid.SelectedItem as SymbolListControlRow;
            // With more than one row in HistorySymbolsSelected, the grid's focused row is used
            // instead of SelectedItem. With one or none selected, SelectedItem is returned. Either
            // result is null if the item is not a SymbolListControlRow.
            if (ViewModel.HistorySymbolsSelected.Count > 1)
                row = grid.GetFocusedRow() as SymbolListControlRow;
            return row;
        }

        private List<SymbolListControlRow> GetSelectedRows(GridControl grid)
        {
            List<SymbolListControlRow> list = ViewModel.HistorySymbolsSelected.ToList();
            if (list == null)
                list = grid.SelectedItems as List<SymbolListControlRow>;
            return list;
        }

        // handle click on a cell - if favorite column toggle favorite, else update the preview panel
        private void TableView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // The column comes from the grid's view and the row from the sender view. A press
            // outside a column or a data row returns early and leaves the event unhandled.
            ColumnBase column = gridControlHistory.View.GetColumnByMouseEventArgs(e);
            if (column == null)
                return;

            TableView view = sender as TableView;

            if (view == null)
                return;

            int rowHandle = view.GetRowHandleByMouseEventArgs(e);
            SymbolListControlRow row = view.Grid.GetRow(rowHandle) as SymbolListControlRow;
            if (row == null)
                return;

            if (column.Name == SymbolListRowFavoriteIcon.Name)
            {
                // The flag is flipped first, and its new value decides whether a FavoriteSymbol
                // built from this row is added to the shared store or deleted from it, so the
                // store follows the flag.
                row.IsFavorite = !row.IsFavorite;
                // add to list on fave
                if (row.IsFavorite == true)
                {
                    FavoriteSymbolData.GetInstance().AddSymbol(new Models.FavoriteSymbol(row));
                }
                else
                {
                    FavoriteSymbolData.GetInstance().DeleteSymbol(new Models.FavoriteSymbol(row));
                }
                UsageTrackingUtils.PostMPFavroiteUsage(row.IsFavorite, row.SymbolListRowFeed, ViewModel.ParentViewModel);
                ViewModel.NotifySymbolListChanged(false);
            }
            else
            {
                ViewModel.UpdatePreviewPanel(row);
            }
            // Stops this mouse-down from routing further after either branch.
            e.Handled = true;
        }


        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GridControl gridSender = sender as GridControl;
            if (gridSender == null)
                return;
            // Only a double click whose original source is an in-place cell editor adds to the
            // basket. Clicks elsewhere in the grid, or a missing view model, end here.
            var isEditor = IsSourceRowCell(e);
            if (!isEditor)
                return;
            SymbolListControlRow row = GetFocusedRow(gridControlHistory);
            AddToBasket(row);
        }

        /// <summary>
        /// A null row, for example when nothing is focused, is skipped before reaching the view
        /// model.
        /// </summary>
        private void AddToBasket(SymbolListControlRow row)
        {
            if (row == null)
                return;
            ViewModel.AddToBasket(row);
        }

        private bool IsSourceRowCell(RoutedEventArgs e)
        {
            if (ViewModel == null)
                return false;
            var originalSource = e.OriginalSource;
            if (!(originalSource is DevExpress.Xpf.Editors.InplaceBaseEdit))
                return false;
            return true;
        }

        private void AddToBasketBtn_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Each row of the view model's selection is added one at a time through the same null
            // check.
            foreach (SymbolListControlRow row in GetSelectedRows(gridControlHistory))
                AddToBasket(row);
        }

        private void LocateInTreeBtn_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            SymbolListControlRow row = GetFocusedRow(gridControlHistory);
            if (row == null)
                return;
            // The parent view model receives the row's feed so it can locate its data source in
            // the tree.
            ViewModel.ParentViewModel.LocateDatasourceAndFeed(row.SymbolListRowFeed);
        }

        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TableView view = (TableView)gridControlHistory.View;

            // With no focused row the key is left to the grid's own handling.
            if (gridControlHistory.GetFocusedRow() == null)
                return;

            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                if (e.Key == Key.Down)
                    view.MoveNextRow();
                if (e.Key == Key.Up)
                    view.MovePrevRow();
                // need to set grid selecteditem here since it never catches up
                gridControlHistory.SelectedItem = (gridControlHistory.GetFocusedRow() as SymbolListControlRow);
                var row = gridControlHistory.GetFocusedRow() as SymbolListControlRow;
                // The preview follows the newly focused row. Marking the key handled keeps the
                // grid's own up/down handling from running as well.
                ViewModel.UpdatePreviewPanel(row);
                e.Handled = true;
            }
        }

    }
}
