/*
 * Code-behind for a DevExpress grid of RootObj history rows, forwarding user actions to
 * HistoryRootListControlViewModel and its parent view model. A left click on the favorite-icon
 * column flips the row's IsFavorite and mirrors it into the FavoriteRootData store, while a click
 * on any other column builds a RootPreviewItem with the model's credentials for the preview panel.
 * Double-clicking a cell editor or clicking the add button sends rows to the basket, and the
 * locate button passes the row's Feed to the parent. Row lookup uses SelectedItem unless
 * HistorySymbolsSelected holds more than one row, in which case the focused row is used.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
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
/// Interaction logic for HistoryRootListControl.xaml
/// </summary>
public partial class HistoryRootListControl : UserControl
    {
        HistoryRootListControlViewModel ViewModel
        {
            get { return DataContext as HistoryRootListControlViewModel; }
        }
        public HistoryRootListControl()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Once more than one history row is selected, the focused row replaces SelectedItem;
        /// either result may be null.
        /// </summary>
        RootObj GetSelectedRow(GridControl grid)
        {
            RootObj row = grid.SelectedItem as RootObj;
            if (ViewModel.HistorySymbolsSelected.Count > 1)
            {
                row = grid.GetFocusedRow() as RootObj;
            }
            return row;
        }

        /// <summary>
        /// The row acted on comes from GetSelectedRow, not from the cell under the pointer, while
        /// the column does come from the mouse position.
        /// </summary>
        private void TableView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            ColumnBase column = gridControl.View.GetColumnByMouseEventArgs(e);
            if (column == null)
                return;

            TableView view = sender as TableView;
            if (view == null)
                return;
            RootObj row = GetSelectedRow(view.Grid);
            if (row == null)
                return;

            // The flag is toggled before choosing add or delete, so the new state decides the
            // store call, and a fresh FavoriteSymbol wrapping the row is built for either call.
            if (column.Name == "SymbolListRowFavoriteIcon")
            {
                row.IsFavorite = !row.IsFavorite;
                if (row.IsFavorite)
                {
                    FavoriteRootData.GetInstance().AddSymbol(new FavoriteSymbol(row));
                }
                else
                {
                    FavoriteRootData.GetInstance().DeleteSymbol(new FavoriteSymbol(row));
                }
                ViewModel.NotifySymbolListChanged(false);
            }
            else
            {
                // Any other column opens a preview built from the row plus the model's Email and
                // Password, shown through the root column data view model.
                var item = new RootPreviewItem(row, "", ViewModel.Model.Email, ViewModel.Model.Password);
                ViewModel.ParentViewModel.RootColumnDataViewModel.UpdatePreviewPanel(item, true);
            }
            
            e.Handled = true;
        }

        /// <summary>
        /// Acts only when the double-click starts in a cell editor and a row can be resolved; the
        /// row goes to this view model's AddToBasket, not to the parent's AddBasketRow that the
        /// button uses.
        /// </summary>
        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var gridControl = sender as GridControl;
            if (gridControl == null)
                return;
            if(!IsSourceRowCell(e))
                return;
            var row = GetSelectedRow(gridControl);
            if (row == null)
                return;
            ViewModel.AddToBasket(row);
        }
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

        List<RootObj> GetSelectedRows(GridControl grid)
        {
            //避免用grid.SelectedItem造成SelectedItems为0
            List<RootObj> rows = ViewModel.HistorySymbolsSelected.ToList();
            if (rows == null)
            {
                var singleRow = grid.SelectedItems as List<RootObj>;
                rows = singleRow;
            }
            return rows;

        }

        //避免单选时候用grid.SelectedItem造成Count为0
        RootObj GetFocusedRow(GridControl grid)
        {
            RootObj row = grid.SelectedItem as RootObj;
            if (ViewModel.HistorySymbolsSelected.Count > 1)
            {
                row = grid.GetFocusedRow() as RootObj;
            }
            return row;
        }

        /// <summary>
        /// Each selected row is sent as its own single-item list, so AddBasketRow runs once per
        /// row; three selected rows mean three calls.
        /// </summary>
        private void AddToBasketBtn_ItemClick(object sender, ItemClickEventArgs e)
        {
            var rows = GetSelectedRows(gridControl);
            foreach (var row in rows)
            {
                ViewModel.ParentViewModel.AddBasketRow(new List<RootObj> { row });
            }
        }

        /// <summary>
        /// Uses the focused row when several rows are selected; with no row, nothing is located.
        /// </summary>
        private void LocateInTreeBtn_ItemClick(object sender, ItemClickEventArgs e)
        {
            var row = GetFocusedRow(gridControl);
            if (row == null)
                return;
            ViewModel.ParentViewModel.LocateDatasourceAndFeed(row.Feed);
        }
    }
}
