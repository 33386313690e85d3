/*
 * Code-behind for a search box with a quick-search popup grid. Three check handlers keep the
 * futures filters consistent by enabling, disabling and clearing each other through the view
 * model. Typing runs a query for the trimmed text, while Down moves focus into the grid. In the
 * grid, Right or Return sends the focused row to the basket and closes the popup, and Up on the
 * first row returns to the text box. Mouse clicks either toggle a favorite or add the row to the
 * basket. The static key helpers take the grid and editor as arguments.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Utils;
using DevExpress.Xpf.LayoutControl;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.Class;
using SelraVik.ViewModels;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for SearchBox.xaml
    /// </summary>
    public partial class SearchBox : UserControl
    {
        SearchBoxViewModel ViewModel
        {
            get { return DataContext as SearchBoxViewModel; }
        }

        public SearchBox()
        {
            InitializeComponent();
        }

        #region Transparency Control Event Handler

        /// <summary>
        /// Exclude-futures and futures-only cannot both be set: checking exclude disables and
        /// clears futures-only and hide-expired.
        /// </summary>
        private void CeExcludeFutures_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SearchBoxViewModel;
            if (viewModel == null) return;
            viewModel.FuturesOnlyEnabled = false;
            viewModel.FuturesOnlyChecked = false;
            viewModel.HideExpiredFuturesEnabled = false;
            viewModel.HideExpiredFuturesChecked = false;
        }

        private void CeExcludeFutures_Unchecked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SearchBoxViewModel;
            if (viewModel == null) return;
            viewModel.FuturesOnlyEnabled = true;
        }

        /// <summary>
        /// Hide-expired only applies while futures-only is checked, so it is enabled here and
        /// exclude-futures is switched off.
        /// </summary>
        private void CeFuturesOnly_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SearchBoxViewModel;
            if (viewModel == null) return;
            viewModel.HideExpiredFuturesEnabled = true;
            viewModel.ExcludeFuturesEnabled = false;
            viewModel.ExcludeFuturesChecked = false;
        }

        /// <summary>
        /// Unchecking futures-only also clears hide-expired, since that option depends on it.
        /// </summary>
        private void CeFuturesOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SearchBoxViewModel;
            if (viewModel == null) return;
            viewModel.HideExpiredFuturesEnabled = false;
            viewModel.HideExpiredFuturesChecked = false;
            viewModel.ExcludeFuturesEnabled = true;
        }
        #endregion Transparency Control Event Handler

        #region quick search keyboard controls
        /// <summary>
        /// Visible index of the focused row at the previous key-up; -1 until the grid has handled a
        /// key.
        /// </summary>
        private int quickSearchViewPreRowIndex = -1;

        #region star

        private void quickSearchView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectRowInGrid(sender, e, quickSearchView);
        }

        private void SelectRowInGrid(object sender, MouseButtonEventArgs e, TableView view)
        {
            try
            {
                ColumnBase column = view.GetColumnByMouseEventArgs(e);
                if (column == null) return;
                // Uses the grid's selected item rather than the clicked row handle.
                SymbolListControlRow row = view.Grid.SelectedItem as SymbolListControlRow;
                // A click in the star column toggles the favorite. It updates the favorite store,
                // the history flag and usage tracking, then refreshes the list.
                if (column.FieldName == "IsFavorite")
                {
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

                    Utils.UsageTrackingUtils.PostMPFavroiteUsage(row.IsFavorite, row.SymbolListRowFeed, ViewModel.ParentViewModel);

                    ViewModel.NotifySymbolListChanged(false);
                    // Keeps the popup open so the user can go on toggling.
                    ViewModel.QuickSearchIsOpen = true;
                }
                else
                {
                    // Any other column adds the clicked row to the basket. On success, focus
                    // returns to the text box with the caret at the end so typing can go on.
                    int rowHandle = view.GetRowHandleByMouseEventArgs(e);
                    if (ViewModel.AddToBasket(rowHandle))
                    {
                        searchText.Focus();
                        searchText.SelectionStart = searchText.Text.Length;
                    }
                }

            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError($"Error occured in SelectRowInGrid, e={ex.Message}");
            }
        }
        
        #endregion star

        private void quickSearchView_KeyUp(object sender, KeyEventArgs e)
        {
            // If Up sent focus back to the text box, nothing is added to the basket.
            if (SetFocusToLookUpEdit(sender, e, quickSearchGrid, searchText, ref quickSearchViewPreRowIndex)) return;
            int rowIndex = SelectRowInPopup(sender, e, quickSearchGrid, QuickSearchPopUp);
            if (ViewModel.AddToBasket(rowIndex))
            {
                searchText.Focus();
                searchText.SelectionStart = searchText.Text.Length;
            }
        }

        /// <summary>
        /// Compares against the index from the previous key-up, not the current one. For example,
        /// Up from row 1 to row 0 records 0, and a second Up then moves focus to the editor. When
        /// it returns true, prevRowIndex is left unchanged.
        /// </summary>
        public static bool SetFocusToLookUpEdit(object sender, KeyEventArgs e, GridControl grid, TextBox edit, ref int prevRowIndex)
        {
            int rowIndex = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowData.RowHandle.Value);
            if (e.Key == Key.Up && prevRowIndex == 0)
            {
                edit.Focus();
                edit.SelectionStart = edit.Text.Length;
                return true;
            }
            prevRowIndex = rowIndex;
            return false;
        }

        public static int SelectRowInPopup(object sender, KeyEventArgs e, GridControl grid, Popup popup)
        {
            int rowIndex = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowData.RowHandle.Value);
            // Returns the focused row's visible index only for Right or Return on a valid row,
            // closing the popup first. Otherwise it returns -1, which callers pass to AddToBasket.
            if (e.Key == Key.Right || e.Key == Key.Return)
            {
                if(rowIndex >= 0)
                {
                    popup.IsOpen = false;
                    return rowIndex;
                }
            }
            return -1;
        }

        private void searchText_KeyUp(object sender, KeyEventArgs e)
        {
            // Return clears the quick search instead of running a query.
            if (e.Key == Key.Return)
            {
                ViewModel.ResetQuickSearch();
                return;
            }
            // Down with results moves focus into the grid instead of querying.
            if (SetFocusToPopUp(sender, e, quickSearchGrid)) return;
            string lookUpKey = GetLookUpKey(sender);
            if (string.IsNullOrEmpty(lookUpKey))
            {
                ViewModel.ResetQuickSearch();
                return;
            }
            ViewModel.QueryQuickSearchRows(lookUpKey);
            if (lookUpKey.Length > 0)
            {
                ViewModel.QuickSearchIsOpen = true;
            }
        }

        public static bool SetFocusToPopUp(object sender, KeyEventArgs e, GridControl grid)
        {
            // Focuses row handle 0, so keyboard navigation starts at the first row.
            if (e.Key == Key.Down && grid.VisibleRowCount > 0)
            {
                grid.Focus();
                grid.View.FocusedRowHandle = 0;
                return true;
            }
            return false;
        }

        public static string GetLookUpKey(object sender)
        {
            string lookupPrefix = "";
            try
            {
                // If the sender is not a TextBox, the access throws; the catch logs it and the
                // method returns an empty key.
                lookupPrefix = (sender as TextBox).Text.Trim();
                if (string.IsNullOrEmpty(lookupPrefix))
                {
                    lookupPrefix = "";
                }
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError($"Error occured in GetLookUpKey, e={ex.Message}");
                lookupPrefix = "";
            }
            return lookupPrefix.Trim();
        }
        #endregion quick search keyboard controls

        private void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button only resets the quick search.
            ViewModel.ResetQuickSearch();
        }


    }
}
