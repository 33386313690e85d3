/*
 * Code-behind for a WPF window where a user finds curve roots, collects them in a basket and
 * builds formulas over them. Mouse, keyboard and editor events become calls on a
 * MarketplaceCurveViewModel, which the constructor creates and sets as DataContext. Clicks on the
 * root grid toggle favourites or fill the preview panel, while double-clicks and context-menu
 * items add roots to the basket. Keystrokes in the search box and the formula editor drive lookup
 * popups, whose grids pass focus back to the editors using two remembered row indexes. Two flags,
 * set when combo popups open and close, gate the combo change handlers, and closing the window
 * calls the view model's Close.
 */
using Unity;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using MIMICShared;
using MIMICShared.View;
using MIMICShared.ViewModel;
using SelraVik.Class;
using SelraVik.Controls;
using SelraVik.Models;
using SelraVik.MPCurve.Class.Favorite;
using SelraVik.MPCurve.Models;
using SelraVik.MPTimeSeries.Class.Favorite;
using SelraVik.Utils;
using SelraVik.ViewModels;
using EvdaNex.RTD;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Utilities;

namespace SelraVik.Views
{
    /// <summary>
    /// Interaction logic for MarketplaceCurve.xaml
    /// </summary>
    public partial class MarketplaceCurve : Window
    {
        /// <summary>
        /// Created once in the constructor and set as DataContext, so bound controls and every
        /// handler here act on the same instance.
        /// </summary>
        readonly MarketplaceCurveViewModel ViewModel;

        /// <summary>
        /// True only while the basket column dropdown is open, set by its PopupOpened and
        /// PopupClosed handlers; BasketColumnColumnEdit_EditValueChanged ignores value changes made
        /// while the popup is closed, so those never expand rows.
        /// </summary>
        private bool _edittingColumnsInDropdown;
        /// <summary>
        /// Same gate for the step type combo: curve type usage is posted only for changes made
        /// while its dropdown is open.
        /// </summary>
        private bool _edittingTypeInDropDown;

        public static EventHandler ShowProgressAction { get; set; }
        public bool IsOpen { get; set; }
        /// <summary>
        /// InitializeComponent runs before the view model is built and bound, so named controls
        /// exist by the time bindings apply. Any failure is logged and rethrown, so the caller sees
        /// construction fail instead of getting a half-built window.
        /// </summary>
        public MarketplaceCurve(MpCurve mpCurve)
        {
            try
            {
                InitializeComponent();
                ViewModel = new MarketplaceCurveViewModel(mpCurve);
                this.DataContext = ViewModel;
                _edittingColumnsInDropdown = false;
                 // Subscribing to Closed makes the view model's Close run once the window has
                 // closed.
                 this.Closed += MarketplaceCurve_Closed;
            }
            catch (Exception e)
            {
                Utilities.Logging.LogUtils.LogError(e);
                throw;
            }
        }

        private void MarketplaceCurve_Closed(object sender, EventArgs e)
        {
            ViewModel.Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {

        }
        /// <summary>
        /// Runs the view model's deferred loading, then refreshes which new-feature notes have been
        /// read. When the curve flag is set, the dialog is queued with BeginInvoke, so it opens
        /// after the Loaded handler returns rather than inside it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.DelayLoaded();
            RTDHelper.readStatusOfNewFeatures();
            if (RTDHelper.NewFeaturesReadStatus.Curve)
                this.Dispatcher.BeginInvoke((Action)(() =>
                    ShowNewFeaturesDialog.ShowDialog(this, MPDialogType.CURVE)));
        }

        /// <summary>
        /// Adds the focused root as one basket row. This only happens for a left-button
        /// double-click that landed on an in-place cell editor, so double-clicks on headers or
        /// empty grid space do nothing.
        /// </summary>
        private void gridControlRoots_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            GridControl grid = sender as GridControl;
            if (grid == null)
                return;
            if (!(e.OriginalSource is InplaceBaseEdit))
                return;
            RootObj selectedRow = grid.GetFocusedRow() as RootObj;
            if (selectedRow == null)
                return;
            ViewModel.AddBasketRow(new List<RootObj> { selectedRow });
        }

        /// <summary>
        /// Dispatches left clicks on the root grid by column. A click on the FavoriteIcon column
        /// flips the row's favourite flag, adds it to or removes it from the favourite store,
        /// mirrors the flag into the history store and asks the view model to refresh the symbol
        /// list. A click on any other column loads the row into the preview panel, using the
        /// model's email and password.
        /// </summary>
        private void gridControlRoots_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            GridControl grid = sender as GridControl;
            if (grid == null)
                return;
            ColumnBase clickedColumn = grid.View.GetColumnByMouseEventArgs(e);
            if (clickedColumn == null)
                return;
            RootObj selectedRow = GetSelectedRow(grid);
            if (selectedRow == null)
                return;
            if (clickedColumn.Name == "FavoriteIcon")
            {
                selectedRow.IsFavorite = !selectedRow.IsFavorite;
                if (selectedRow.IsFavorite)
                    FavoriteRootData.GetInstance().AddSymbol(new FavoriteSymbol(selectedRow));
                else
                    FavoriteRootData.GetInstance().DeleteSymbol(new FavoriteSymbol(selectedRow));
                HistoryRootData.GetInstance().ChangeFavoriteFlag(selectedRow, selectedRow.IsFavorite);
                ViewModel.NotifySymbolListChanged(false);
            }
            else
            {
                RootPreviewItem previewItem =
                    new RootPreviewItem(selectedRow, "", ViewModel.Model.Email, ViewModel.Model.Password);
                ViewModel.RootColumnDataViewModel.UpdatePreviewPanel(previewItem, true);
            }

            //Set handled to true to workaround the crash issue when mouse right click
            //on the row of the grid
            e.Handled = true;
        }

        /// <summary>
        /// Picks the row to act on. With zero or one root in the list it returns the grid's
        /// SelectedItem; with more it returns the focused row. For example, with Roots.Count of 3
        /// the focused row is used even when SelectedItem points at another row.
        /// </summary>
        private RootObj GetSelectedRow(GridControl grid)
        {
            //Solve multiple selected rows case
            var value = grid.SelectedItem as RootObj;
            if (ViewModel.Roots.Count <= 1)
            {
                return value;//Single Selection ,Pass Old Logic
            }
            else
            {
                return grid.GetFocusedRow() as RootObj;
            }
        }

        /// <summary>
        /// Dispatches left clicks on the basket grid by column name. The delete icon removes the
        /// selected basket row, the visible icon goes through ProcessHideFuctionLetter, and the Fx
        /// column does nothing. Any other column refreshes the preview panel with the selected
        /// preview item.
        /// </summary>
        private void BasketGridControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            ColumnBase clickedColumn = BasketTableView.GetColumnByMouseEventArgs(e);
            if (clickedColumn == null)
                return;
            if (clickedColumn.Name == "BasketColumnDeleteIcon")
            {
                ViewModel.DeleteBasketRow();
            }
            //added for Meta Data Visible
            else if (clickedColumn.Name == "BasketColumnVisibleIcon")
            {
                ViewModel.ProcessHideFuctionLetter();
            }
            else if (clickedColumn.Name == "BasketColumnFx")
            {
                return;
            }
            else
            {
                ViewModel.RootColumnDataViewModel.UpdatePreviewPanel(ViewModel.SelectedPreviewItem, true);
            }
        }

        /// <summary>
        /// Returns the trimmed text of a DevExpress TextEdit. The result is an empty string when
        /// the text is empty, and also when the cast or the Trim call throws, for example when the
        /// sender is not a TextEdit; in that case the error is logged instead of thrown.
        /// </summary>
        public static string GetTextboxValue(object sender)
        {
            string key = "";
            try
            {
                key = (sender as TextEdit).Text.Trim();
                if (string.IsNullOrEmpty(key))
                {
                    key = "";
                }
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(string.Format("Error occured in GetLookUpKey, e={0}", ex.Message));
                key = "";
            }
            return key;
        }

        #region filter and search

        /// <summary>
        /// Re-filters the roots list on every key release with the trimmed text, so clearing the
        /// box passes an empty key to the filter.
        /// </summary>
        private void inputSearchRoots_KeyUp(object sender, KeyEventArgs e)
        {
            string key = GetTextboxValue(sender);
            ViewModel.SearchRootsbyFilter(key);
        }

        private void Btn_GolbalSettingClick(object sender, RoutedEventArgs e)
        {
            // Opens the global curve settings as a modal dialog; nothing is read back from it
            // here.
            LDSCurveSettings settings = new LDSCurveSettings();
            settings.ShowDialog();
        }

        private void submitBtn_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.processSubmit();
        }

        private void settingBtn_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ProcessBasketSettingsButtonClick(this);
        }

        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ProcessClear();
        }
        /// <summary>
        /// Enter resets quick search and runs a full keyword search. A key that SearchBox turns
        /// into a focus move into the popup grid stops here. Any other key re-queries quick-search
        /// rows for the trimmed text and opens the popup, and a blank text resets quick search
        /// instead.
        /// </summary>
        private void searchText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ViewModel.ResetQuickSearch();
                SearchbyKeywords();
                return;
            }

            if (SearchBox.SetFocusToPopUp(sender, e, curveQuickSearchGrid))
                return;

            string key = GetLookUpSearchKey(sender);
            if (string.IsNullOrEmpty(key))
            {
                ViewModel.ResetQuickSearch();
                return;
            }

            ViewModel.QueryQuickSearchRows(key);
            if (key.Length > 0)
            {
                ViewModel.CurveQuickSearchIsOpen = true;
            }
        }
        private void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            SearchbyKeywords();
        }

        /// <summary>
        /// Shared by the search button, the Enter key and the feed, market and region filters. An
        /// empty search box means that changing a filter triggers no search.
        /// </summary>
        private void SearchbyKeywords()
        {
            string key = searchText.Text;
            if (string.IsNullOrEmpty(key))
                return;

            ViewModel.ProcessSearch(key);
        }

        /// <summary>
        /// A null new value, meaning nothing is checked, clears the data source list; otherwise the
        /// checked items are turned into strings. After the view model rebuilds the feed list for
        /// those sources, every feed item in the feed combo is selected.
        /// </summary>
        private void DxCbeDataSource_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var datasource = new List<string>();
            if (e.NewValue != null)
            {
                datasource = (e.NewValue as List<object>).Select(o => o as string).ToList();
            }
            ViewModel.ResetFilterFeedFeedList(datasource);
            DxCbeFeedList.SelectAllItems();
        }

        private void DxCbeFeed_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            SearchbyKeywords();
        }

        private void DxCbeMarket_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            SearchbyKeywords();
        }

        private void DxCbeRegion_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            SearchbyKeywords();
        }

        /// <summary>
        /// Expands the selected preview row with the chosen feed fields, but only while the
        /// dropdown popup is open and the sender is a ComboBoxEdit.
        /// </summary>
        private void BasketColumnColumnEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            ComboBoxEdit edit = sender as ComboBoxEdit;
            if (!_edittingColumnsInDropdown || edit == null)
                return;
            List<FeedFields> column = GetFeedFieldsFromSelectedColumn(edit.EditValue);
            if (column == null)
                return;
            RootPreviewItem previewItem = ViewModel.SelectedPreviewItem;
            ViewModel.ExpandSelectedRow(previewItem, column);
        }

        /// <summary>
        /// Turns a combo edit value into a list. A single FeedFields becomes a one-item list, a
        /// List&lt;FeedFields&gt; is returned as is, and a List&lt;object&gt; is cast item by item,
        /// which throws if any item is not a FeedFields. Anything else, including null, gives an
        /// empty list rather than null.
        /// </summary>
        public static List<FeedFields> GetFeedFieldsFromSelectedColumn(object selectedColumn)
        {
            var list = new List<FeedFields>();
            FeedFields column = selectedColumn as FeedFields;
            if (column != null)
            {
                list.Add(column);
                return list;
            }

            List<FeedFields> columns = selectedColumn as List<FeedFields>;
            if (columns != null)
            {
                return columns;
            }

            var rowObjects = selectedColumn as List<object>;
            if (rowObjects != null)
            {
                columns = rowObjects.Cast<FeedFields>().ToList();
                return columns;
            }

            return list;
        }

        /// <summary>
        /// Opening the popup starts the window in which edits count. Marking the event handled
        /// keeps it from bubbling further up the tree.
        /// </summary>
        private void BasketColumnColumnEdit_PopupOpened(object sender, RoutedEventArgs e)
        {
            _edittingColumnsInDropdown = true;
            e.Handled = true;
        }

        /// <summary>
        /// Closing the popup ends that window, so later value changes from bindings or code are
        /// ignored.
        /// </summary>
        private void BasketColumnColumnEdit_PopupClosed(object sender, ClosePopupEventArgs e)
        {
            _edittingColumnsInDropdown = false;
            e.Handled = true;
        }

        private void BtnAddEdit_Click(object sender, RoutedEventArgs e)
        {
            SaveFormula();
        }

        /// <summary>
        /// Opens the formula panel in add or edit mode and disables the action buttons until
        /// HideFormula turns them back on. Focus then moves to the formula editor.
        /// </summary>
        public void ShowFormula(bool editMode = false)
        {
            ViewModel.SetAddEditFormulaMode(editMode);
            ViewModel.FormulaPanelOpen = true;
            ViewModel.ActionButtonsEnabled = false;
            SetFormulaPanelFocus();
        }

        /// <summary>
        /// Does nothing when FunctionText is null. Otherwise it focuses the editor and puts the
        /// caret after any existing text, so typing continues at the end.
        /// </summary>
        private void SetFormulaPanelFocus()
        {
            if (FunctionText == null)
            {
                return;
            }
            FunctionText.Focus();

            if (!string.IsNullOrWhiteSpace(FunctionText.Text))
            {
                FunctionText.SelectionStart = FunctionText.Text.Length;
            }
        }

        /// <summary>
        /// Reverses the two flags ShowFormula set, closing the panel and re-enabling the action
        /// buttons.
        /// </summary>
        private void HideFormula()
        {
            ViewModel.FormulaPanelOpen = false;
            ViewModel.ActionButtonsEnabled = true;
        }

        /// <summary>
        /// The panel closes only when the view model reports that the save succeeded, so a rejected
        /// formula stays open for correction. The Add/Edit button passes null; the Enter path
        /// passes the editor text.
        /// </summary>
        private void SaveFormula(string inputText = null)
        {
            if (ViewModel.ProcessSaveFormula(inputText))
            {
                HideFormula();
            }
        }

        /// <summary>
        /// Cancel clears the formula in the view model before hiding, so the next ShowFormula
        /// starts without the abandoned text.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearFormula();
            HideFormula();
        }

        /// <summary>
        /// Order matters. Enter saves and closes the lookup popup, and Down moves focus into the
        /// lookup grid when it has rows. Only other keys refresh the lookup, so Enter and Down
        /// never re-run it.
        /// </summary>
        private void FunctionText_KeyUp(object sender, KeyEventArgs e)
        {
            if (SaveFormulaOnPressEnter(e))
            {
                ViewModel.IsFormulalookUpPopUp = false;
                return;
            }

            if (SetFocusToPopUpOnPressArrowKey(sender, e, FormulalookUpGrid))
                return;

            LookupFormula(sender);
        }

        /// <summary>
        /// Upper-cases the editor text and asks the view model for matching formula options at the
        /// caret position. The popup opens only when at least one option comes back (ret &gt; 0). A
        /// blank editor closes the popup and returns early, so basket rows are reloaded only on the
        /// non-empty path.
        /// </summary>
        private void LookupFormula(object sender)
        {
            string key = GetLookUpKey(sender);
            if (string.IsNullOrEmpty(key))
            {
                ViewModel.IsFormulalookUpPopUp = false;
                return;
            }

            int ret = ViewModel.UpdateFormulaOptions(key, FunctionText.SelectionStart);
            if (key.Length > 0 && ret > 0)
            {
                ViewModel.IsFormulalookUpPopUp = true;
            }
            else
            {
                ViewModel.IsFormulalookUpPopUp = false;
            }

            ViewModel.ReloadBasketRows(ViewModel.BasketData);
        }

        /// <summary>
        /// Returns the upper-cased, untrimmed text of a TextEdit, or an empty string when the text
        /// is empty or reading it throws; the error is logged.
        /// </summary>
        public static string GetLookUpKey(object sender)
        {
            try
            {
                string key = (sender as TextEdit).Text;
                if (string.IsNullOrEmpty(key))
                {
                    return "";
                }
                return key.ToUpper();
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(string.Format("Error occured in GetLookUpKey, e={0}", ex.Message));
                return "";
            }
        }

        /// <summary>
        /// Reads a plain WPF TextBox rather than a TextEdit, and trims instead of upper-casing. It
        /// gives an empty string on empty text or failure.
        /// </summary>
        public static string GetLookUpSearchKey(object sender)
        {
            try
            {
                string key = (sender as TextBox).Text;
                if (string.IsNullOrEmpty(key))
                {
                    return "";
                }
                return key.Trim();
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(string.Format("Error occured in GetLookUpKey, e={0}", ex.Message));
                return "";
            }
        }

        /// <summary>
        /// Returns true only for Enter raised from a TextEdit. In that case it saves using that
        /// editor's current text, passed explicitly to SaveFormula.
        /// </summary>
        private bool SaveFormulaOnPressEnter(KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return false;
            }
            if (e.Source is TextEdit textEdit)
            {
                SaveFormula(textEdit.Text);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Down with at least one visible row moves focus to the grid and focuses row handle 0, and
        /// the method returns true so the caller stops. Down on an empty grid, or any other key,
        /// returns false and is handled as an ordinary keystroke.
        /// </summary>
        public static bool SetFocusToPopUpOnPressArrowKey(object sender, KeyEventArgs e, GridControl grid)
        {
            if (e.Key == Key.Down)
            {
                if (grid.VisibleRowCount > 0)
                {
                    grid.Focus();
                    grid.View.FocusedRowHandle = 0;
                    return true;
                }
            }
            return false;
        }
        private void FormulalookUpView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectRowInGrid(sender, e, FormulalookUpView);
        }

        /// <summary>
        /// A click on a cell of the formula lookup grid inserts that row's formula, using the row
        /// handle as an index into OptionalFormulas. Clicks outside any column, or on a negative
        /// row handle, are ignored, and errors are logged instead of thrown.
        /// </summary>
        private void SelectRowInGrid(object sender, MouseButtonEventArgs e, TableView view)
        {
            try
            {
                ColumnBase clickedColumn = view.GetColumnByMouseEventArgs(e);
                if (clickedColumn == null)
                    return;
                int rowIndex = view.GetRowHandleByMouseEventArgs(e);
                if (rowIndex >= 0)
                {
                    SetFunctionText(rowIndex);
                }
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(string.Format("Error occured in SelectRowInGrid, e={0}", ex.Message));
            }
        }

        /// <summary>
        /// Up at the top of the grid first gets a chance to return focus to FunctionText. Otherwise
        /// Right or Enter yields a row index, which is used only when it is not -1 and lies within
        /// OptionalFormulas.
        /// </summary>
        private void FormulalookUpView_KeyUp(object sender, KeyEventArgs e)
        {
            if (SetFocusToLookUpEdit(sender, e, FormulalookUpGrid, FunctionText, ref formulaLookupViewPreRowIndex))
                return;

            int rowIndex = SelectRowInPopup(sender, e, FormulalookUpGrid, FormulalookUpPopUp);
            if (rowIndex != -1 && ViewModel.OptionalFormulas.Count > rowIndex)
            {
                SetFunctionText(rowIndex);
            }
        }

        /// <summary>
        /// Decides from the previously recorded visible index, not the current one. The editor
        /// regains focus, with its caret at the end, only for an Up pressed while prevRowIndex is
        /// 0. Any key that does not jump records the current index; for example, with prevRowIndex
        /// at 2, Up just records the current row, and once a release records 0 the next Up jumps.
        /// The index is not reset when focus returns to the editor.
        /// </summary>
        public static bool SetFocusToLookUpEdit(object sender, KeyEventArgs e, GridControl grid, TextEdit edit, ref int prevRowIndex)
        {
            int currRowIndex = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowData.RowHandle.Value);
            if (e.Key == Key.Up)
            {
                if (prevRowIndex == 0)
                {
                    edit.Focus();
                    edit.SelectionStart = edit.Text.Length;
                    return true;
                }
            }
            prevRowIndex = currRowIndex;
            return false;
        }

        /// <summary>
        /// Right or Enter on a row with a non-negative visible index closes the popup and returns
        /// that index. Any other key, or no valid row, returns -1.
        /// </summary>
        public static int SelectRowInPopup(object sender, KeyEventArgs e, GridControl grid, System.Windows.Controls.Primitives.Popup popup)
        {
            int rowIndex = grid.GetRowVisibleIndexByHandle(grid.View.FocusedRowData.RowHandle.Value);
            if (e.Key == Key.Right || e.Key == Key.Return)
            {
                if (rowIndex >= 0)
                {
                    popup.IsOpen = false;
                    return rowIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Merges the chosen formula name into the editor text. Indexes outside OptionalFormulas
        /// and blank names are ignored, and empty editor text simply takes the name.
        /// </summary>
        private void SetFunctionText(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= ViewModel.OptionalFormulas.Count)
            {
                return;
            }

            string selectedFormula = ViewModel.OptionalFormulas[rowIndex].Name;
            if (string.IsNullOrWhiteSpace(selectedFormula))
            {
                return;
            }

            string exitedText = FunctionText.Text;

            if (string.IsNullOrWhiteSpace(exitedText))
            {
                FunctionText.Text = selectedFormula;
            }
            else
            {
                // The trimmed, upper-cased text is scanned from the left for the longest suffix
                // contained in the name, and that suffix is replaced. For example, "A+SU" with
                // "SUM" tries "A+SU" and then "+SU", matches "SU" and gives "A+SUM". If no suffix
                // matches, the editor text is left untouched.
                exitedText = exitedText.Trim().ToUpper();
                // replace the matched part with user selected item 
                for (int i = 0; i < exitedText.Length; i++)
                {
                    string substring = exitedText.Substring(i);
                    if (selectedFormula.Contains(substring))
                    {
                        FunctionText.Text = exitedText.Substring(0, i) + selectedFormula;
                        break;
                    }
                }
            }

            // replace the default JavaScript function with parentheses, move input caret to the parentheses
            var jsFormulas = JSFormulaConfig.GetInstance().GetAllDefaultJSFormulas();
            // The whole editor text is used as the key. This branch therefore fires only when the
            // merged text exactly equals a default formula name, for example when the editor was
            // empty. The text becomes the name plus the mapped value, the popup closes, and usage
            // is posted with false.
            if (jsFormulas.ContainsKey(FunctionText.Text))
            {
                FunctionText.Text = selectedFormula + jsFormulas[FunctionText.Text];
                ViewModel.IsFormulalookUpPopUp = false;
                FunctionText.Focus();
                UsageTrackingUtils.PostAdvancedJSFormulaUsage(selectedFormula, false);
                return;
            }

            // If javascript program is already ended with "(", 
            // don't need to add the Javascript function parentheses again.
            if (!FunctionText.Text.EndsWith("("))
                FunctionText.Text += "(";
            // Every other choice posts usage with true, leaves an opening bracket at the end and
            // puts the caret after it. It then runs a fresh lookup for the new text and reopens
            // the popup, whatever number of options that lookup returns.
            UsageTrackingUtils.PostAdvancedJSFormulaUsage(selectedFormula, true);
            ViewModel.IsFormulalookUpPopUp = false;
            FunctionText.Focus();
            FunctionText.SelectionStart = FunctionText.Text.Length;

            ViewModel.UpdateFormulaOptions(FunctionText.Text, FunctionText.SelectionStart);
            ViewModel.IsFormulalookUpPopUp = true;
        }

        #region basket row processing

        /// <summary>
        /// Opens the formula panel in add mode, as opposed to the edit mode set by the basket
        /// double-click.
        /// </summary>
        private void formulaBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowFormula(false);
        }

        /// <summary>
        /// Double-clicking a basket row that holds a function, outside the delete and Fx columns,
        /// copies its formula into FunctionText and opens the panel in edit mode. Marking the event
        /// handled stops the double-click from going further.
        /// </summary>
        private void BasketGridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ColumnBase clickedColumn = BasketTableView.GetColumnByMouseEventArgs(e);
            if (clickedColumn == null)
                return;
            if (clickedColumn.Name == "BasketColumnDeleteIcon" || clickedColumn.Name == "BasketColumnFx")
                return;

            if (!ViewModel.SelectedPreviewItem.BasketRowIsFunction)
                return;

            ViewModel.FunctionText = ViewModel.SelectedPreviewItem.BasketRowSymbolFunctionData;

            ShowFormula(true);
            e.Handled = true;
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            BasketControlViewModel.PopupFormulaHelp();
        }

        /// <summary>
        /// Clicking in the formula editor re-runs the lookup, so a caret moved with the mouse
        /// refreshes the options for its new position.
        /// </summary>
        private void FunctionText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LookupFormula(sender);
        }

        #endregion

        #region context menu items process

        /// <summary>
        /// Calls AddBasketRow once per selected root, each with a one-item list, rather than
        /// passing all selected roots in one call.
        /// </summary>
        private void AddToBasketBtn_ItemClick(object sender, ItemClickEventArgs e)
        {
            List<RootObj> rows = GetSelectedRows(gridControlRoots);
            if (rows == null)
                return;

            foreach (RootObj rootObj in rows)
            {
                ViewModel.AddBasketRow(new List<RootObj> { rootObj });
            }
        }

        /// <summary>
        /// Return all selected rows from grid
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        private List<RootObj> GetSelectedRows(GridControl grid)
        {
            List<RootObj> rows = ViewModel.RootsSelected.ToList();
            if (rows == null)
            {
                rows = grid.SelectedItems as List<RootObj>;
            }
            return rows;
        }
        /// <summary>
        /// For add to basket and locate in tree
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        private RootObj GetFocusedRow(GridControl grid)
        {
            // Uses the same choice as GetSelectedRow: SelectedItem for zero or one root, and the
            // focused row once Roots holds more than one.
            RootObj value = grid.SelectedItem as RootObj;
            if (ViewModel.Roots.Count > 1)
            {
                value = grid.GetFocusedRow() as RootObj;
            }

            if (value == null)
            {
                return null;
            }
            return value;
        }
        /// <summary>
        /// Asks the view model to locate the focused root's feed in the tree. Nothing happens when
        /// no row is focused.
        /// </summary>
        private void LocateInTreeBtn_ItemClick(object sender, ItemClickEventArgs e)
        {
            RootObj rootObj = GetFocusedRow(gridControlRoots);
            if (rootObj == null)
                return;

            ViewModel.LocateDatasourceAndFeed(rootObj.Feed);
        }

        #endregion

        #endregion

        #region Element Sizer

        /// <summary>
        /// Saves the preview panel width once a drag ends rather than on every move, by writing it
        /// into the shared LDS settings and then persisting them.
        /// </summary>
        private void ElementSizer_EndDrag(object sender, EventArgs e)
        {
            RTDHelper.LDSSettings.CurvePreviewPanelWidth = PreviewGroupBox.Width;

            RTDHelper.SaveLDSSetings();
        }

        #endregion

        /// <summary>
        /// Posts curve type usage only for changes made while the dropdown is open, so values set
        /// without the user opening the list are not counted.
        /// </summary>
        private void cboStepTypes_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            ComboBoxEdit edit = sender as ComboBoxEdit;
            if (!_edittingTypeInDropDown || edit == null)
                return;
            UsageTrackingUtils.PostCurveTypeUsage();
        }
        private void cboStepTypes_PopupOpened(object sender, RoutedEventArgs e)
        {
            _edittingTypeInDropDown = true;
            e.Handled = true;
        }

        private void cboStepTypes_PopupClosed(object sender, ClosePopupEventArgs e)
        {
            _edittingTypeInDropDown = false;
            e.Handled = true;
        }

        private void BasketSelectedCurrencyEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
        }

        private void BasketSelectedUnitEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
        }
        #region feed control menu

        /// <summary>
        /// A click in the feed dropdown that did not land on an Image allows the popup to close
        /// again. Clicks on an Image leave StaysPopupOpen unchanged, so toggling a favourite there
        /// does not change it.
        /// </summary>
        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is Image))
                cboFeed.StaysPopupOpen = false;
        }

        /// <summary>
        /// Toggles the favourite flag of the feed row behind the clicked image. The change is
        /// mirrored in the favourite feed store as a feed under the favourite-feeds data source
        /// with an empty group set, and the feed control view model is told. The cast throws if the
        /// image's DataContext is not a CurveFeedRow.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CurveFeedRow feed = (CurveFeedRow)(e.OriginalSource as Image).DataContext;
            feed.IsFavorite = !feed.IsFavorite;
            string feedName = feed.CurveFeedRowFeed;

            var feedObj = new Feed { DataSource = FavoriteFeedData.FAVORITE_FEEDS, Name = feedName, GroupIDs = new HashSet<string>() };
            if (feed.IsFavorite)
                FavoriteCurveFeed.GetInstance().AddFeed(feedObj, false);
            else
                FavoriteCurveFeed.GetInstance().DeleteFeed(feedObj, false);

            ViewModel.CurveFeedControlViewModel.UpdateFeedFavorite(feed, false);
        }

        /// <summary>
        /// Marks the button release as handled so it goes no further after the favourite toggle
        /// done on press.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Passes the feed name currently selected in the feed control view model, not the combo's
        /// own value, to the feed change.
        /// </summary>
        private void cboFeed_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.ProcessFeedChange(ViewModel.CurveFeedControlViewModel.SelectedFeedName);
        }

        #endregion

        #region quick search dropdownlist process

        private void quickSearchView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectRowInSearchGrid(sender, e, curveQuickSearchView);
        }

        /// <summary>
        /// A click on the IsFavorite column toggles the selected root's favourite flag, updates
        /// both stores, refreshes the quick-search list and keeps the popup open. A click elsewhere
        /// passes the row handle to AddToBasket and, on success, returns focus to the search box
        /// with the caret at the end. Errors are logged rather than thrown.
        /// </summary>
        private void SelectRowInSearchGrid(object sender, MouseButtonEventArgs e, TableView view)
        {
            try
            {
                ColumnBase clickedColumn = view.GetColumnByMouseEventArgs(e);
                if (clickedColumn == null)
                    return;
                var rootObj = view.Grid.SelectedItem as RootObj;
                if (clickedColumn.FieldName == "IsFavorite")
                {
                    rootObj.IsFavorite = !rootObj.IsFavorite;
                    if (rootObj.IsFavorite)
                        FavoriteRootData.GetInstance().AddSymbol(new FavoriteSymbol(rootObj));
                    else
                        FavoriteRootData.GetInstance().DeleteSymbol(new FavoriteSymbol(rootObj));
                    HistoryRootData.GetInstance().ChangeFavoriteFlag(rootObj, rootObj.IsFavorite);
                    ViewModel.NotifyQuickSearchListChanged(false);
                    ViewModel.CurveQuickSearchIsOpen = true;
                }
                else
                {
                    int rowIndex = view.GetRowHandleByMouseEventArgs(e);
                    if (ViewModel.AddToBasket(rowIndex))
                    {
                        searchText.Focus();
                        searchText.SelectionStart = searchText.Text.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(string.Format("Error occured in SelectRowInGrid, e={0}", ex.Message));
            }
        }

        /// <summary>
        /// Up from the top row hands focus back to searchText through SearchBox. Otherwise Right or
        /// Enter yields a row index. Unlike the formula grid, the -1 returned for any other key is
        /// passed straight to AddToBasket.
        /// </summary>
        private void quickSearchView_KeyUp(object sender, KeyEventArgs e)
        {
            if (SearchBox.SetFocusToLookUpEdit(sender, e, curveQuickSearchGrid, searchText, ref quickSearchViewPreRowIndex))
                return;
            int rowIndex = SelectRowInPopup(sender, e, curveQuickSearchGrid, CurveQuickSearchPopUp);
            if (ViewModel.AddToBasket(rowIndex))
            {
                searchText.Focus();
                searchText.SelectionStart = searchText.Text.Length;
            }
        }
        /// <summary>
        /// Last visible row index recorded in each lookup grid, carried between KeyUp events by
        /// ref. The starting value of -1 means no key has been recorded in that grid yet.
        /// </summary>
        private int formulaLookupViewPreRowIndex = -1;
        private int quickSearchViewPreRowIndex = -1;
        #endregion

        #region feed refresh button

        /// <summary>
        /// Added the refresh feed list process in curve window, 2021-04
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reloads the curve feed sources on mouse press; the matching release handler marks
            // the event handled.
            ViewModel.RefreshFeedSourceForCurve();
        }
        private void RefreshIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #endregion
        /// <summary>
        /// Resolved from the Unity container on every access rather than cached, so each use gets
        /// whatever instance the container returns.
        /// </summary>
        private ServerSettingViewModel Settings
        {
            get
            {
                return UnityUtils.UnityContainer.Resolve<ServerSettingViewModel>();
            }
        }
        /// <summary>
        /// Shows the connection setup dialog bound to the server settings. Only when it returns
        /// true does the window recompute the display server, copy the production flag and server
        /// name from RTDHelper into the view model, and reload the feed sources, in that order.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ConnectionSetup viewcontrol = new ConnectionSetup();
            viewcontrol.DataContext = this.Settings;
            if (viewcontrol.ShowDialog().GetValueOrDefault())
            {
                RTDHelper.GetDisplayServer();
                ViewModel.IsProd = RTDHelper.IsServerProd;
                ViewModel.ServerEnvironment = RTDHelper.DisplayServer;
                ViewModel.RefreshFeedSourceForCurve();
            }
        }

        private void ShowQueryBtn_Click(object sender, RoutedEventArgs e)
        {
            // show export query window
            ViewModel.ProcessShowQuery();
        }

        /// <summary>
        /// Validates a basket function letter. It must be non-blank and start with a letter
        /// followed by letters, digits or underscores, so "X1_a" passes and "1X" fails. Failures
        /// are warnings shown on the cell.
        /// </summary>
        private void TextEdit_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            if (e.Value == null)
                return;
            try
            {
                string newLetter = e.Value.ToString();
                if (string.IsNullOrWhiteSpace(newLetter) || !Regex.IsMatch(newLetter, @"^[a-zA-Z]+[a-zA-Z0-9_]*$"))
                {
                    e.IsValid = false;
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Warning;
                    e.ErrorContent = "Fx name should only contain letters,underscores and subsequent numbers.";
                    return;
                }
                var cellData = (sender as TextEdit).DataContext as EditGridCellData;
                string trimmedLetter = newLetter.Trim();
                var basketData = ViewModel.BasketData;
                RootPreviewItem selectedItem = cellData.RowData.Row as RootPreviewItem;
                if (basketData == null || selectedItem == null)
                {
                    return;
                }
                // Compares case-insensitively with every other basket row's letter and skips the
                // row being edited, so renaming a row to its own letter in another case is
                // allowed.
                foreach (RootPreviewItem item in basketData)
                {
                    if (item == selectedItem)
                        continue;
                    if (Utilities.StringUtil.equalsIgnoreCase(trimmedLetter, item.BasketRowFunctionLetter))
                    {
                        e.IsValid = false;
                        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Warning;
                        e.ErrorContent = "Fx name should be unique among the basket items.";
                    }
                }
            }
            catch (Exception ep)
            {
                MIMICShared.Helper.LogError(ep);
            }
        }


        /// <summary>
        /// Focuses the profile name editor only when the view model agrees to start a save-as.
        /// </summary>
        private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.ProcessSaveProfile(false))
            {
                SetDataProfilePanelFocus();
            }
        }

        /// <summary>
        /// Overwriting requires a selected profile group with a name and an owner that matches the
        /// model's email, compared case-insensitively, plus an explicit Yes. The result of
        /// ProcessSaveDataProfile chooses the success or failure message.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.ProcessSaveProfile(true))
            {
                var selectedItem = ViewModel.ProfileRootTreeListControlViewModel.ProfileDataGroupSelected;
                if (selectedItem == null || string.IsNullOrWhiteSpace(selectedItem.GroupName) || string.IsNullOrWhiteSpace(selectedItem.Owner) || !selectedItem.Owner.Equals(ViewModel.Model.Email, StringComparison.InvariantCultureIgnoreCase))
                {
                    MessageBox.Show("Please select a profile of your own.", "Pelvefen Add-In");
                    return;
                }

                var result = MessageBox.Show($"Are you sure to overwrite profile {selectedItem.GroupName}?", "Pelvefen Add-In",
                     MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    if (ViewModel.ProcessSaveDataProfile(selectedItem.GroupName, true))
                        MessageBox.Show($"Profile {selectedItem.GroupName} updated successfully!", "Pelvefen Add-In");
                    else
                        MessageBox.Show($"Profile {selectedItem.GroupName} updated failed!", "Pelvefen Add-In");
                }
            }
        }
        #region data profile


        /// <summary>
        /// Does nothing when DataProfileText is null; otherwise it focuses it and puts the caret
        /// after any existing text.
        /// </summary>
        public void SetDataProfilePanelFocus()
        {
            if (DataProfileText == null)
            {
                return;
            }
            DataProfileText.Focus();

            if (!string.IsNullOrWhiteSpace(DataProfileText.Text))
            {
                DataProfileText.SelectionStart = DataProfileText.Text.Length;
            }
        }

        private void HideDataProfile()
        {
            ViewModel.DataProfilePanelOpen = false;
        }

        /// <summary>
        /// Checks the name before calling the view model. An invalid name shows a message and keeps
        /// the panel open, and the panel hides only when the save reports success.
        /// </summary>
        private void SaveDataProfile(string profileName)
        {
            if (!IsValidDataProfileName(profileName))
            {
                MessageBox.Show("Profile name should only contain letters and subsequent numbers or dash.", "Pelvefen Add-In");
                return;
            }
            if (ViewModel.ProcessSaveDataProfile(profileName, false))
            {
                HideDataProfile();
            }
        }

        /// <summary>
        /// Empty text passes while typing, so the warning appears only for non-empty invalid names.
        /// The save path still rejects blanks through IsValidDataProfileName.
        /// </summary>
        private void DataProfileText_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            if (e.Value == null)
                return;
            try
            {
                string newLetter = e.Value.ToString();
                if (string.IsNullOrEmpty(newLetter))
                    return;
                if (!IsValidDataProfileName(newLetter))
                {
                    e.IsValid = false;
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Warning;
                    e.ErrorContent = "Profile name should only contain letters and subsequent numbers or dash.";
                }
            }
            catch (Exception ep)
            {
                MIMICShared.Helper.LogError(ep);
            }
        }

        /// <summary>
        /// A valid name starts with a letter, followed by letters, digits, dashes or underscores.
        /// For example, "Q3-base_1" passes, while "-x", "3a" and whitespace-only names fail.
        /// </summary>
        private bool IsValidDataProfileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || !Regex.IsMatch(name, @"^[a-zA-Z]+[a-zA-Z0-9-_]*$"))
            {
                return false;
            }
            return true;
        }

        private void BtnDataProfileSave_Click(object sender, RoutedEventArgs e)
        {
            SaveDataProfile(DataProfileText.Text);
        }

        private void BtnDataProfileCancel_Click(object sender, RoutedEventArgs e)
        {
            HideDataProfile();
        }

        /// <summary>
        /// Enter raised from a TextEdit saves using the text of DataProfileText itself; every other
        /// key is ignored.
        /// </summary>
        private void DataProfileText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            if (!(e.Source is TextEdit))
            {
                return;
            }
            SaveDataProfile(DataProfileText.Text);
        }

        private void BtnDataProfileHelp_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Help document is on the way...", "Pelvefen Add-In");
        }
        #endregion
    }
}
