using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for FavoriteRootListControl.xaml
    /// </summary>
    public partial class FavoriteRootListControl : UserControl
    {
        /// <summary>
        /// Get the Favorite Root List control's view model.
        /// </summary>
        private FavoriteRootListControlViewModel ViewModel
        {
            get { return this.DataContext as FavoriteRootListControlViewModel; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FavoriteRootListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Get the selected row or focused row.
        /// </summary>
        /// <param name="grid">The grid to get row.</param>
        /// <returns>The selected row or focused row.</returns>
        private FavoriteSymbol GetSelectedRow(GridControl grid)
        {
            // With one row selected the selected item is used; with several, the focused row is
            // used, so the action applies to the row under the focus rather than the first in the
            // selection.
            FavoriteSymbol row = grid.SelectedItem as FavoriteSymbol;
            // The count comes from the view model's selection, not the grid's, so the two have to
            // stay in sync for this choice to be right.
            if (this.ViewModel.FavoriteSymbolsSelected.Count > 1)
            {
                row = grid.GetFocusedRow() as FavoriteSymbol;
            }
            return row;
        }

        /// <summary>
        /// Delete one favorite or preview the cell data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event.</param>
        private void TableView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left-button presses act; right-clicks go on to the context menu.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            // A press outside any column, such as on empty space, resolves to no column and is
            // ignored.
            ColumnBase column = this.gridControl.View.GetColumnByMouseEventArgs(e);
            if (column == null)
            {
                return;
            }
            var tableView = sender as TableView;
            if (tableView == null)
            {
                return;
            }

            FavoriteSymbol row = this.GetSelectedRow(tableView.Grid);
            if (row == null)
            {
                return;
            }

            // The delete icon column is matched by its XAML name, so renaming that column in the
            // markup breaks deletion and turns the click into a preview.
            if (column.Name == "SymbolListRowDeleteIcon")
            {
                this.ViewModel.ProcessDeleteRow(row);
                
            }
            else
            {
                // Every other column shows a preview of the row's data, built from the model's
                // stored credentials.
                RootPreviewItem item = new RootPreviewItem(row, this.ViewModel.Model.Email, this.ViewModel.Model.Password);
                this.ViewModel.ParentViewModel.RootColumnDataViewModel.UpdatePreviewPanel(item, true);
            }

            // The event is only marked handled after an action has run, so presses that reach none
            // of the early returns still bubble up.
            e.Handled = true;
        }

        /// <summary>
        /// Add to basket.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The bar item event.</param>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Each menu entry is generated from the group template, so its DataContext is the
            // group it stands for.
            FavoriteSymbolGroup group = e.Item.DataContext as FavoriteSymbolGroup;
            if (group == null)
            {
                return;
            }

            this.ViewModel.AddToSelectedSymbolsToGroup(group.GroupId);
        }

        /// <summary>
        /// Add the selected row to basket when double clicking the cell data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The mouse button event.</param>
        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as GridControl;
            if (grid == null)
            {
                return;
            }
            // Double-clicks on headers or on empty space are ignored; only the in-place editors of
            // a cell count.
            if (!this.IsSourceRowCell(e))
            {
                return;
            }


            FavoriteSymbol row = this.GetSelectedRow(grid);
            if (row == null)
            {
                return;
            }

            RootObj rootObj = new RootObj(row);
            this.ViewModel.ParentViewModel.AddBasketRow(new List<RootObj>() { rootObj });
        }

        /// <summary>
        /// Check whether the event's original source is the cell data, used to distinguish with the header.
        /// </summary>
        /// <param name="e">The routed event.</param>
        /// <returns>Return true if it's cell data.</returns>
        private bool IsSourceRowCell(RoutedEventArgs e)
        {
            // Without a view model the double-click handler cannot reach the basket, so this
            // counts as not a cell.
            if (this.ViewModel == null)
            {
                return false;
            }

            if (!(e.OriginalSource is InplaceBaseEdit))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get selected rows from Grid, or from view model's favorite symbols selected.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <returns>The selected rows.</returns>
        private List<FavoriteSymbol> GetSelectedRows(GridControl grid)
        {
            // ToList never returns null, so the view model's selection is always used and the grid
            // fallback below is never reached.
            List<FavoriteSymbol> selectedRows = this.ViewModel.FavoriteSymbolsSelected.ToList();
            if(selectedRows == null)
            {
                selectedRows = grid.SelectedItems as List<FavoriteSymbol>;
            }
            return selectedRows;
        }

        /// <summary>
        /// Get the selected row or focused row.
        /// </summary>
        /// <param name="grid">The grid to get row.</param>
        /// <returns>The selected row or focused row.</returns>
        private FavoriteSymbol GetFocusedRow(GridControl grid)
        {
            // This uses the same rule as GetSelectedRow: the selected item for a single selection,
            // the focused row for several.
            FavoriteSymbol row = grid.SelectedItem as FavoriteSymbol;
            if (this.ViewModel.FavoriteSymbolsSelected.Count > 1)
            {
                row = grid.GetFocusedRow() as FavoriteSymbol;
            }
            return row;
        }

        /// <summary>
        /// Add to basket button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The bar item event.</param>
        private void AddToBasketBtn_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Each row is added as a separate call carrying a one-item list, so the basket is
            // updated once per selected row; an empty selection adds nothing.
            foreach (FavoriteSymbol row in GetSelectedRows(gridControl))
            {
                RootObj rootObj = new RootObj(row);
                this.ViewModel.ParentViewModel.AddBasketRow(new List<RootObj>() { rootObj });
            }
        }

        /// <summary>
        /// Handler when item from menu in Favorites list is selected.
        /// </summary>
        /// <param name="sender">Triggering object.</param>
        /// <param name="e">Event data.</param>
        private void LocateInTreeBtn_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            FavoriteSymbol row = this.GetFocusedRow(gridControl);
            if (row == null)
            {
                return;
            }

            // The tree is located by the row's feed value.
            ViewModel.ParentViewModel.LocateDatasourceAndFeed(row.SymbolListRowFeed);
        }
    }
}
