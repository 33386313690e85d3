/*
 * Backs the basket grid of selected time-series rows, where each row is either a feed column for a
 * symbol or a formula that refers to other rows by letter. Most edits work on a copy from
 * BasketData and then pass it to ReloadBasketControlRows, which gives each row a unique letter,
 * relinks formula tokens, refills the bound collection and rebuilds the parent's MpTimeSeries
 * symbol list. New data rows queue a unit-of-measure/currency query on QueryQueue and raise
 * IsLoadingBasketData, and UpdateAddedBasketRow is the completion step that clears it. Formula
 * rows are parsed, validated and resolved through IFormulaManager. Formula autocomplete, the
 * formula help PDF and data-profile upload also live here.
 */
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DevExpress.Mvvm;
using SelraVik.Class;
using SelraVik.Utils;
using System.Collections.ObjectModel;
using SelraVik.Services;
using SelraVik.Models;
using System.Windows.Forms;
using System.Windows.Input;
using System.IO;
using SelraVik.MPTimeSeries.Class;
using Utilities;
using Utilities.Conversions;
using SelraVik.Services.Formula;
using Newtonsoft.Json;
using System.Diagnostics;

namespace SelraVik.ViewModels
{
    /// <summary>
    /// Selection, title, panel flags and formula text live in the private BasketControlModel behind
    /// wrapper properties, while the row collections and the loading flag live on the view model
    /// itself; almost every operation reads credentials or time-series state through
    /// ParentViewModel.
    /// </summary>
    public class BasketControlViewModel : ViewModelBase
    {
        #region Bestfit service
        private IBestFitColumnService BestFitService
        {
            // The service is looked up on every access rather than cached, and the result can be
            // null, which UpdateAddedBasketRow checks.
            get { return this.GetService<IBestFitColumnService>(); }
        }
        #endregion


        #region events

        public MarketplaceTimeSeriesViewModel ParentViewModel { get; private set; }
        private BasketControlModel Model { get; set; }
        
        public ICommand AddFavoriteRowCommand { get; set; }

        /// <summary>
        /// All updates clear and refill this same instance in place, so views bound to it keep
        /// observing one collection.
        /// </summary>
        public ObservableCollection<BasketControlRow> BasketControlRows { get; set; }
        /// <summary>
        /// Multi-selection used by ProcessMultiTimeUnitSelection and HasSelectedBasketItem.
        /// </summary>
        public ObservableCollection<BasketControlRow> BasketSelectedRows { get; set; }

        private bool _isLoadingBasketData = false;
        /// <summary>
        /// Set true whenever a metadata query is queued and cleared in UpdateAddedBasketRow's
        /// finally block; the setter only notifies on an actual change.
        /// </summary>
        public bool IsLoadingBasketData
        {
            get { return _isLoadingBasketData; }
            set
            {
                if (_isLoadingBasketData == value)
                    return;

                _isLoadingBasketData = value;
                RaisePropertyChanged(() => IsLoadingBasketData);
            }
        }

        /// <summary>
        /// Because we call an update function to retrieve types of basket data, even though we no longer load results, it takes a little time
        /// for these values to populate.  In addition, this method controls enabling of dropdown combos for units of measure
        /// </summary>
        /// <returns></returns>
        public bool BasketDataLoadingFinished()
        {
            if (IsLoadingBasketData)
                return false;

            // Check for empty columns
            List<BasketControlRow> data = BasketData.ToList();
            // Function rows never carry feed columns, so only data rows count; a data row whose
            // columns are still empty is waiting for its queued query, which keeps this false even
            // after another row's completion has cleared the shared flag.
            if (data.Any(o => !o.BasketRowIsFunction && o.Columns.Count == 0))
                return false;

            return true;
        }

        /// <summary>
        /// Copy of the current basket rows
        /// </summary>
        public List<BasketControlRow> BasketData
        {
            // Returns a new list on each read, so callers may add, remove or reorder freely;
            // nothing reaches the bound collection until the list is passed to a reload or
            // refresh.
            get { return BasketControlRows.ToList(); }
        }

        /// <summary>
        /// Called from the symbol lookup control or from favorites to add an item to the basket
        /// </summary>
        public void AddSelectedFavoriteRow(SymbolListControlRow row)
        {
            // Rows without a feed are ignored before anything is recorded in history.
            if (string.IsNullOrWhiteSpace(row.SymbolListRowFeed))
                return;

            // Add it to history and update symbol database
            HistorySymbolData.GetInstance().AddSymbol(row);

            BasketControlRow basketRow = new BasketControlRow(row);
            AddSelectedRow(basketRow);
        }

        /// <summary>
        /// Add a fully defined row to the basket and update overall basket data
        /// </summary>
        /// <param name="basketRow"></param>
        public void AddSelectedRow(BasketControlRow basketRow)
        {
            string feedName = basketRow.FeedName;
            ParentViewModel.Model.SelectedFeedName = feedName;
            string symbolNamesCombined = basketRow.BasketRowSymbolFunctionData;
            // The seasonal flag is the inverse of the intraday check: a non-intraday feed supports
            // seasonal analysis, an intraday one does not.
            basketRow.isSupportSeasonal = !FeedDataService.IsIntradayFeed(feedName, ParentViewModel.Model.Email, ParentViewModel.Model.Password);

            var basketList = BasketData;

            // Verify there's not a column already added for the same feed
            var item = basketList.Find(row => row.HasSameFunctionData(symbolNamesCombined) && row.FeedName == feedName);
            if (item != null)
            {
                // Need to copy columns to the new basket item
                basketRow.Columns = item.Columns;

                // see if any of the columns of interest are already added (don't want to just re-add datarequest times)

                var selectedRows = GetSelectedRowsFromBasket(feedName, symbolNamesCombined);

                // Picks the first of the existing item's columns that no matching row has selected
                // yet, compared by display name; for example if the item has columns P, Q and R
                // and rows already show P and Q, the new row gets R.
                FeedFields selectedColumns = item.Columns.FirstOrDefault(column =>
                {
                    return !selectedRows.Exists(row => row.fieldDisplayName == column.fieldDisplayName);
                });


                // When every column of this symbol and feed is already in the basket, nothing is
                // added.
                if (selectedColumns == null)
                    return;
                basketRow.SelectedColumns = new List<FeedFields>() { selectedColumns };
                // The column is stamped with the row's current letter; ReloadBasketControlRows
                // overwrites it if the letter gets reassigned.
                basketRow.SelectedColumns[0].FunctionLetter = basketRow.BasketRowFunctionLetter;
                basketRow.SelectedColumnText = selectedColumns.fieldDisplayName;

                basketRow.isSupportSeasonal = !FeedDataService.IsIntradayFeed(feedName, ParentViewModel.Model.Email, ParentViewModel.Model.Password);

                // Add a marketplace data request now
                ParentViewModel.ResetMpTimeseries(basketList, basketRow);

                // Set currency and UOM from metadata
                basketRow.SetCurrencybyValueAndMetaData("", ParentViewModel.Model.Email, ParentViewModel.Model.Password);
                basketRow.SetUnitOfMeasurebyValueAndMetaData("", ParentViewModel.Model.Email, ParentViewModel.Model.Password);

                selectedRows.Add(selectedColumns);

                // Places the row next to its siblings and reloads the whole basket.
                RecalculateColumnsForSymbol(basketRow);
            }
            else
            {
                // Need to set default selected columns to blank - the default row has "datarequestTimes" selected
                basketRow.SetDefaultSelectedCol();

                basketList.Add(basketRow);
                // Reloads basket control and updates combos

                ReloadBasketControlRows(basketList);
                // Add a marketplace data request now
                IsLoadingBasketData = true;
                MpTimeSeriesUpdateBasketControlRow mpTimeSeriesQuery = new MpTimeSeriesUpdateBasketControlRow(basketRow, ParentViewModel.Model.Email, ParentViewModel.Model.Password, this, string.Empty, string.Empty);
                // The GUID suffix gives each queued request a distinct key, so several rows added
                // in quick succession each get their own query.
                QueryQueue.getInstance().AddSearch(QueryQueue.MP_QUERY_UPDATEUOMCURRENCY + System.Guid.NewGuid().ToString(), mpTimeSeriesQuery);
            }
        }
        /// <summary>
        /// Update added basket row, which we typically do as a result of an async call for unit of measure or currency info
        /// </summary>
        /// <param name="basketRow"></param>
        public void UpdateAddedBasketRow(BasketControlRow basketRow)
        {
            try
            {
                var basketList = BasketData;

                // The time series is reset only once every row reports ready; the reload below
                // still runs either way so the grid shows the row's new metadata.
                if (basketList.All(o => o.StatusReady))
                {
                    // Add a marketplace data request now
                    ParentViewModel.ResetMpTimeseries(basketList, basketRow);
                }

                // Reloads basket control and updates combos

                ReloadBasketControlRows(basketList);

                // Column widths are refitted after the reload so they match the refreshed content.
                if (BestFitService != null)
                    BestFitService.BestFitColumn();
            }
            finally
            {
                // No longer relaoding column units of measue or currency, so shortcut completion
                IsLoadingBasketData = false;
            }
        }

        // Returns list of selected columns for the matching feed and symbol from the current basket
        private List<FeedFields> GetSelectedRowsFromBasket(string feedName, string symbolNamesCombined)
        {
            // Gathers selected columns from every row sharing this feed and function data,
            // skipping null lists and null entries; the same column can appear more than once if
            // several rows select it.
            var basketItems = BasketData.FindAll(row => row.HasSameFunctionData(symbolNamesCombined) && row.FeedName == feedName);
            var columns = new List<FeedFields>();

            foreach (BasketControlRow basketRow in basketItems)
            {
                if (basketRow.SelectedColumns != null)
                {
                    foreach (FeedFields selectedColumn in basketRow.SelectedColumns)
                    {
                        if (selectedColumn != null)
                            columns.Add(selectedColumn);
                    }
                }
            }
            return columns;
        }

        /// <summary>
        /// Encodes the image as PNG in memory; ToArray copies the bytes out before the stream is
        /// disposed.
        /// </summary>
        private byte[] ImageToByteArray(System.Drawing.Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        public void ProcessDeleteRow()
        {
            var list = BasketData;
            // Only the copy loses the row; BasketSelectedRow still refers to the deleted row,
            // which is what checkValidFormula receives below.
            list.Remove(BasketSelectedRow);

            // AllDailyFeeds is true only when every remaining row supports seasonal;
            // ProcessBasketData recomputes it during the reload and sets it false for an empty
            // basket.
            if (list.Any(o => !o.isSupportSeasonal))
                ParentViewModel.MpTimeSeries.AllDailyFeeds = false;                
            else
                ParentViewModel.MpTimeSeries.AllDailyFeeds = true;

            foreach (BasketControlRow row in list)
            {
                if (row.BasketRowIsFunction)
                {
                    // Each formula row is handed the row being removed so its validity can be
                    // re-evaluated against it.
                    row.checkValidFormula(row, BasketSelectedRow);
                }
            }

            // Reloads basket control and updates combos
            ReloadBasketControlRows(list);
        }

        public void ProcessHideFuctionLetter()
        {
            // The reload keeps this toggle, because UpdateFormulaReference only resets visibility
            // when a row's reference status itself changes.
            BasketSelectedRow.BasketRowIsFormulaReferenceVisible = !BasketSelectedRow.BasketRowIsFormulaReferenceVisible;

            // Reloads basket control and updates combos
            var list = BasketData;
           
            ReloadBasketControlRows(list);
        }
       
        public void ProcessMultiTimeUnitSelection(TimeAverageUnit timeAverageUnit)
        {
            // Every selected row gets the same averaging unit; only the bound collection is
            // refreshed, so letters and the parent's symbol list are not rebuilt here.
            foreach (BasketControlRow selectedRow in BasketSelectedRows)
            {
                selectedRow.TimeAverageUnit = timeAverageUnit;
            }
            RefreshBasketControlRows(BasketData);
        }

        /// <summary>
        /// Inserts the row after the last basket row with the same symbols and feed and reloads the basket
        /// </summary>
        /// <param name="selectedRow"></param>
        private void RecalculateColumnsForSymbol(BasketControlRow selectedRow)
        {
            string selectedSymbols = selectedRow.BasketRowSymbolFunctionData;
            string selectedFeed = selectedRow.FeedName;
            List<BasketControlRow> basketRows = new List<BasketControlRow>(BasketData);
            // FindLastIndex returns -1 when nothing matches, which puts the insert at index 0.
            int lastIndex = basketRows.FindLastIndex(basketRow => basketRow.HasSameFunctionData(selectedSymbols) && basketRow.FeedName.Equals(selectedFeed));
            // Example: with matching rows at indexes 0 and 2 in a four-row basket, lastIndex is 2
            // and the new row lands at index 3, right after its last sibling.
            basketRows.Insert(lastIndex + 1, selectedRow);
            ReloadBasketControlRows(basketRows);
        }

        #endregion

        #region Properties

        public BasketControlRow BasketSelectedRow
        {
            get { return Model.BasketSelectedRow; }

            set
            {
                // Setting the same row again raises no notification.
                if (Model.BasketSelectedRow == value)
                    return;

                Model.BasketSelectedRow = value;
                RaisePropertiesChanged("BasketSelectedRow");
            }
        }
        /// <summary>
        /// called to clear the preview panel (when deleting a row or clearing the basket)
        /// </summary>
        public void ClearPreviewPanel()
        {
            // Does nothing when the parent or its symbol column view model is absent.
            if (ParentViewModel == null || ParentViewModel.SymbolColumnDataViewModel == null)
                return;
            ParentViewModel.SymbolColumnDataViewModel.ClearPreviewPanel();
        }
        /// <summary>
        /// Updates preview panel - call any time basket data changes in a manner that can change what the preview data should be
        /// </summary>
        public void UpdatePreviewPanel()
        {
            if (BasketSelectedRow == null)
                return;

            // The preview receives the object returned by Clone rather than the bound row
            // instance.
            BasketControlRow row = BasketSelectedRow.Clone() as BasketControlRow;

            ParentViewModel.SymbolColumnDataViewModel.UpdatePreviewPanel(row, true);
        }

        /// <summary>
        /// Includes the row count in the basket title
        /// </summary>
        public string RowsCountTitle
        {
            // Unlike most wrappers here, this setter notifies even when the value is unchanged.
            get { return Model.RowsCountTitle; }
            set
            {
                Model.RowsCountTitle = value;
                RaisePropertiesChanged("RowsCountTitle");
            }
        }

        /// <summary>
        /// This wrapper raises no change notification on set.
        /// </summary>
        public int BasketTimeUnitSelectedIndex
        {
            get { return Model.BasketTimeUnitSelectedIndex; }
            set { Model.BasketTimeUnitSelectedIndex = value; }
        }

        #endregion

        #region Formula
        /// <summary>
        /// The parameterless constructor is private, so instances come only from the public
        /// constructor, which wires up the parent and services.
        /// </summary>
        private BasketControlViewModel() { }

        /// <summary>
        /// Suggestions for the formula lookup popup, refilled by each UpdateFormulaOptions call.
        /// </summary>
        public ObservableCollection<JSFormula> OptionalFormulas { get; set; }

        private bool _isFormulalookUpPopUp;
        public bool IsFormulalookUpPopUp
        {
            get { return _isFormulalookUpPopUp; }
            set
            {
                if (_isFormulalookUpPopUp == value)
                    return;

                _isFormulalookUpPopUp = value;
                RaisePropertyChanged(() => IsFormulalookUpPopUp);
            }
        }
        public int UpdateFormulaOptions(string inputText, int focusPos)
        {
            // Clearing first means every call starts with no suggestions and no highlight, even
            // when the input is blank and the method returns 0.
            OptionalFormulas.Clear();
            InputingHightlightIdx = -1;

            if (string.IsNullOrWhiteSpace(inputText))
                return 0;

            List<JSFormula> list = JSFormulaConfig.GetInstance().FindOutProspectiveFormulas(inputText);

            // When no formula matches as a prospect, falls back to the formula starting at the
            // caret position and records which part of it to highlight.
            if (list.Count <= 0)
            {
                JSFormula formula = JSFormulaConfig.GetInstance().FindOutStartFormulaInText(inputText, focusPos);
                if (formula != null)
                {
                    list.Add(formula);
                    InputingHightlightIdx = formula.HighlightIdx;
                }
            }

            foreach (var item in list)
            {
                OptionalFormulas.Add(item);
            }

            // Zero means there is nothing to show in the popup.
            return list.Count;
        }

        /// <summary>
        /// -1 means nothing is highlighted; UpdateFormulaOptions and ClearFormula reset to it.
        /// </summary>
        private int _inputingHightlightIndex = -1;
        public int InputingHightlightIdx
        {
            get
            {
                return _inputingHightlightIndex;
            }
            set
            {
                if (_inputingHightlightIndex == value)
                    return;

                _inputingHightlightIndex = value;
                RaisePropertyChanged(() => InputingHightlightIdx);
            }
        }

        /// <summary>
        /// Order matters: the collections, Model, ParentViewModel and both resolved services must
        /// exist before Initialize, since SetBasketData uses ConversionUtils for letters,
        /// FormulaManager for formula rows, parent credentials for queries and BasketControlRows
        /// through the reload.
        /// </summary>
        public BasketControlViewModel(MpTimeSeries mpTimeSeries, MarketplaceTimeSeriesViewModel parentViewModel)
        {
            AddFavoriteRowCommand = new DelegateCommand<SymbolListControlRow>(AddSelectedFavoriteRow);

            BasketControlRows = new ObservableCollection<BasketControlRow>();
            BasketSelectedRows = new ObservableCollection<BasketControlRow>();
            Model = new BasketControlModel();
            ParentViewModel = parentViewModel;
            ConversionUtils = UnityUtils.UnityContainer.Resolve<IConversionUtils>();

            FormulaManager = UnityUtils.UnityContainer.Resolve<IFormulaManager>();

            Initialize(mpTimeSeries, true);
            // SetBasketData never touches OptionalFormulas, so it can be created after the initial
            // load.
            OptionalFormulas = new ObservableCollection<JSFormula>();
        }

        public void Initialize(MpTimeSeries mpTimeSeries, bool isInitialLoad)
        {
            // With isInitialLoad false this method does nothing.
            if (isInitialLoad)
            {
                SetBasketData(mpTimeSeries.Symbols);
            }
        }

        /// <summary>
        /// Rebuilds the basket from saved time-series symbols: data symbols expand into rows
        /// immediately, formulas are resolved afterwards, and one reload finishes the job.
        /// </summary>
        public void SetBasketData(IEnumerable<MpTimeSeriesSymbols> symbolColumns = null)
        {
            // A null argument is treated as an empty list, leaving an empty basket after the
            // reload.
            if (symbolColumns == null)
                symbolColumns = new List<MpTimeSeriesSymbols>();

            List<MpTimeSeriesSymbols> symbols = symbolColumns.ToList();
            List<BasketControlRow> basketRows = new List<BasketControlRow>();
            // rowNumber stays one ahead of basketRows.Count, so rowNumber - 1 is the index the
            // next row takes.
            int rowNumber = 1;
            List<KeyValuePair<int, MpTimeSeriesSymbols>> placeholders = new List<KeyValuePair<int, MpTimeSeriesSymbols>>();
            foreach (MpTimeSeriesSymbols symbol in symbols)
            {
                // Formulas may refer to rows listed after them, so each formula first takes an
                // empty placeholder row at its position and is parsed only once all data rows
                // exist.
                if (symbol.IsFormula)
                {
                    placeholders.Add(new KeyValuePair<int, MpTimeSeriesSymbols>(rowNumber - 1, symbol));
                    basketRows.Add(new BasketControlRow());
                    rowNumber ++;
                    continue;
                }

                // Create a basket row for each column filled in
                foreach (FeedFields column in symbol.SelectedColumns)
                {
                    // A stored letter is normalised to trimmed upper case, otherwise one is
                    // generated from the running row number; FormulaLetter is written on the
                    // shared symbol before each row is built from it.
                    if (string.IsNullOrWhiteSpace(column.FunctionLetter))
                        symbol.FormulaLetter = ConversionUtils.ConvertNumberToSequentialLetter(rowNumber);
                    else
                        symbol.FormulaLetter = column.FunctionLetter.Trim().ToUpper();

                    BasketControlRow basketRow = new BasketControlRow(symbol);
                    basketRow.SelectedColumnText = column.fieldDisplayName;
                    // Hidden reference rows are restored as references that stay hidden.
                    if (symbol.IsFormulaReferenceHiddenColumn)
                    {
                        basketRow.BasketRowIsFormulaReference = true;
                        basketRow.BasketRowIsFormulaReferenceVisible = false;
                    }
                    
                    // Add a marketplace data request now
                    IsLoadingBasketData = true;
                    // Each data row queues its own metadata query, seeded with the symbol's stored
                    // currency and unit.
                    MpTimeSeriesUpdateBasketControlRow mpTimeSeriesQuery = new MpTimeSeriesUpdateBasketControlRow(basketRow, ParentViewModel.Model.Email, ParentViewModel.Model.Password, this,
                            symbol.Currency, symbol.Unit);
                    QueryQueue.getInstance().AddSearch(QueryQueue.MP_QUERY_UPDATEUOMCURRENCY + System.Guid.NewGuid().ToString(), mpTimeSeriesQuery);

                    basketRows.Add(basketRow);

                    rowNumber ++;
                }
            }

            // Each placeholder is overwritten in place with reload false, so the single reload
            // afterwards assigns letters and relinks tokens for the whole basket; if
            // AddEditFormula rejects a formula, its empty placeholder row remains.
            foreach (var kp in placeholders)
            {
                bool hidden = kp.Value.IsFormulaReferenceHiddenColumn;
                AddEditFormula(kp.Value.FormulaLetter, kp.Value.DisplayStr, hidden, false, basketRows, kp.Key);
            }
            ReloadBasketControlRows(basketRows);
        }

        private SelraVik.Services.Formula.IFormulaManager FormulaManager { get; set; }
        private IConversionUtils ConversionUtils { get; set; }

        /// <summary>
        /// Called to expand a selected row (or rows) based on currently selected time series dropdown
        /// </summary>
        /// <param name="selected"></param>
        /// <param name="selectedItems"></param>
        /// <param name="selectedCols"></param>
        public void ExpandSelectedRow(BasketControlRow selected, List<BasketControlRow> selectedItems, List<FeedFields> selectedCols)
        {
            // An empty selection or a missing anchor row leaves the basket untouched.
            if (selectedItems.Count <= 0)
                return;

            if (selected == null)
                return;

            List<BasketControlRow> basketRows = BasketData;

            // For each of the selected rows, see if it shares the same attributes as the need to be expanded row
            foreach (BasketControlRow item in selectedItems)
            {
                // Each matching item is expanded against the result of the previous expansion,
                // because basketRows is cleared and refilled on every pass.
                if (item.ShareSameFeed(selected) && basketRows != null)
                {
                    // Expand the selected item
                    IEnumerable<PreviewItem> selectItems = BasketDataHandler.ExpandSelectedItem(basketRows, item, selectedCols);

                    // Replace the basket rows with the previous rows and the expanded rows
                    basketRows.Clear();
                    foreach (PreviewItem row in selectItems)
                    {
                        // Only BasketControlRow entries from the expansion are kept; other
                        // PreviewItem objects are dropped.
                        if (row is BasketControlRow)
                        {
                            basketRows.Add((BasketControlRow)row);
                        }
                    }
                }
            }

            ReloadBasketControlRows(basketRows);
        }

        /// <summary>
        /// Replaces the bound rows verbatim: unlike ReloadBasketControlRows it assigns no letters,
        /// restores no selection and does not rebuild the parent's symbols; null is ignored.
        /// </summary>
        public void ReplaceBasketControlRows(List<BasketControlRow> basketControlRows)
        {
            if (basketControlRows == null)
                return;

            BasketControlRows.Clear();
            foreach (BasketControlRow row in basketControlRows)
            {
                BasketControlRows.Add(row);
            }
        }

        // Reset function letter if blank or already used
        private void ResetFunctionLetters(BasketControlRow basketControlRow, HashSet<string> functionLetters, ref int rowNumber)
        {
            // Gives the row a unique upper-case letter within the current pass; the first row to
            // claim a letter keeps it and later duplicates are renamed.
            String functionLetter = basketControlRow.BasketRowFunctionLetter;
            if (!String.IsNullOrWhiteSpace(functionLetter))
            {
                functionLetter = functionLetter.Trim().ToUpper();
            }
            // A new letter is generated when the current one is blank or already claimed by an
            // earlier row in this pass.
            if (String.IsNullOrWhiteSpace(functionLetter) || functionLetters.Contains(functionLetter))
            {
                String newLetter = ConversionUtils.ConvertNumberToSequentialLetter(rowNumber);
                // rowNumber is passed by ref, so skipping an occupied number shifts the numbers
                // later rows fall back on; for example, if row 1 keeps the letter for number 2, a
                // blank row 2 tries 2, finds it taken, takes 3, and the caller's increment moves
                // row 3 to 4.
                while (functionLetters.Contains(newLetter))
                {
                    rowNumber++;
                    newLetter = ConversionUtils.ConvertNumberToSequentialLetter(rowNumber);
                }
                basketControlRow.BasketRowFunctionLetter = newLetter;
            }
            else
            {
                basketControlRow.BasketRowFunctionLetter = functionLetter;
            }
            // Kept letters are recorded too, so any later row repeating them gets renamed.
            functionLetters.Add(basketControlRow.BasketRowFunctionLetter);
        }

        /// <summary>
        /// The rebuild path used after nearly every edit; it also modifies the list it is given,
        /// since insert times are deleted from that list.
        /// </summary>
        public void ReloadBasketControlRows(List<BasketControlRow> basketControlRows)
        {
            // Remove any insert times and empty columns
            BasketDataHandler.DeleteInsertTimes(basketControlRows);

            int rowNumber = 1;
            bool containsFormula = false;
            var functionLetters = new HashSet<string>();
            foreach (BasketControlRow row in basketControlRows)
            {
                // Letters must be final before UpdateFormulaRelatedInfo, because formula tokens
                // are rewritten from the letters of the rows they point at.
                ResetFunctionLetters(row, functionLetters, ref rowNumber);
                if (row.SelectedColumns != null)
                {
                    foreach (FeedFields column in row.SelectedColumns)
                    {
                        // Selected columns carry a copy of the row's letter, which
                        // ProcessBasketData then copies into the symbols it builds.
                        column.FunctionLetter = row.BasketRowFunctionLetter;
                    }
                }

                if (row.BasketRowIsFunction)
                {
                    containsFormula = true;
                }

                rowNumber++;
            }

            UpdateFormulaRelatedInfo(basketControlRows, containsFormula);

            // Update the main property
            RefreshBasketControlRows(basketControlRows);
            ProcessBasketData();
            UpdateOnBasketDataReload();

            // Clears out preview panel as we are resetting it to no selected item
            if (BasketControlRows.Count <= 0)
                ClearPreviewPanel();
        }

        /// <summary>
        /// Maintains the object set of the main basket rows based on current private member state and the list passed in - ti does not change the list
        /// </summary>
        /// <param name="basketControlRows"></param>
        private void RefreshBasketControlRows(List<BasketControlRow> basketControlRows)
        {
            // Selection is preserved by finding an equal row in the new list and re-setting
            // BasketSelectedRow to that instance; if none is equal, the old selection is left as
            // it was.
            BasketControlRow selectedRow = null;
            if (BasketSelectedRow != null)
            {
                foreach (BasketControlRow bcr in basketControlRows)
                {
                    if (BasketSelectedRow.Equals(bcr))
                    {
                        selectedRow = bcr;
                        break;
                    }
                }
            }

            BasketControlRows.Clear();
            foreach (BasketControlRow basketControlRow in basketControlRows)
            {
                BasketControlRows.Add(basketControlRow);
            }

            if (selectedRow != null)
            {
                BasketSelectedRow = selectedRow;
            }
        }

        /// <summary>
        /// Last value sent to the parent, so UpdateContainsFormula is only called when the presence
        /// of formulas changes.
        /// </summary>
        private bool _containsFormula = false;
        private void UpdateFormulaRelatedInfo(List<BasketControlRow> basketControlRows, bool containsFormula)
        {
            if (_containsFormula != containsFormula)
            {
                _containsFormula = containsFormula;
                ParentViewModel.UpdateContainsFormula(containsFormula);
            }

            UpdateFormulaRow(basketControlRows);
            UpdateFormulaReference(basketControlRows);
        }

        private void UpdateFormulaRow(List<BasketControlRow> rows)
        {
            foreach (BasketControlRow row in rows)
            {
                // Data rows and invalid formula rows are skipped, so their tokens keep their old
                // text.
                if (!row.BasketRowIsFunction || !row.IsValidBasketRow)
                    continue;
                foreach (IFormulaTokenSymbolized formulaToken in row.BasketRowSymbolizedFormulaTokens)
                {
                    // A letter token points at a row object; reading that row's current letter
                    // picks up any renaming by ResetFunctionLetters, and the token is then rebound
                    // to the row holding that letter in this list. SingleOrDefault would throw on
                    // duplicate letters, which the earlier letter pass rules out.
                    if (formulaToken.FormulaToken.TokenType == FormulaTokenType.Letter)
                    {
                        string functionLetter = formulaToken.BasketControlRow.BasketRowFunctionLetter;
                        formulaToken.FormulaToken.FormulaTokenString = functionLetter;
                        formulaToken.BasketControlRow = rows.SingleOrDefault(bcr => bcr.BasketRowFunctionLetter == formulaToken.FormulaToken.FormulaTokenString);
                    }

                    // These values are recomputed inside the token loop, so what is left on the
                    // row after the loop reflects every rebound token.
                    var fullFormula = FormulaManager.GetFullFormula(row.BasketRowSymbolizedFormulaTokens);
                    row.BasketRowFullFormula = fullFormula;

                    var functionData = FormulaManager.GetRowSymbolFunctionData(row.BasketRowSymbolizedFormulaTokens);
                    row.BasketRowSymbolFunctionData = functionData;

                    // An OverflowException while building reference info is treated as a circular
                    // reference; the user is told and the row keeps its previous reference info.
                    try {
                        row.BasketRowFormulaReferenceInfo = JsonConvert.SerializeObject(FormulaManager.GetFormulaReferenceInfo(row.BasketRowSymbolizedFormulaTokens));
                        // Prevent loop in reference function here by catch(OverflowException) 
                    } catch (OverflowException){
                        MessageBox.Show("Probable loop in function references", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void UpdateFormulaReference(List<BasketControlRow> rows)
        {
            foreach (BasketControlRow row in rows)
            {
                if (!row.IsValidBasketRow)
                    continue;
                // A row counts as referenced when any token of any row, of any token type, has
                // text equal to its letter.
                bool isRowReference = false;
                foreach (BasketControlRow formulaRow in rows)
                {
                    if (formulaRow.BasketRowSymbolizedFormulaTokens != null)
                    {
                        foreach (IFormulaTokenSymbolized formulaToken in formulaRow.BasketRowSymbolizedFormulaTokens)
                        {
                            if (string.Compare(formulaToken.FormulaToken.FormulaTokenString, row.BasketRowFunctionLetter) == 0)
                            {
                                isRowReference = true;
                            }
                        }
                    }
                }
                // Visibility is reset to shown only when the flag flips, so a hide set by
                // ProcessHideFuctionLetter survives reloads while the status stays the same.
                if ( row.BasketRowIsFormulaReference !=  isRowReference )
                {
                    row.BasketRowIsFormulaReference = isRowReference;
                    row.BasketRowIsFormulaReferenceVisible = true;
                }
            }
        }

        private void UpdateOnBasketDataReload() {
            if (BasketControlRows == null)
                return;
            // update number of rows (needed for Basket Design and Basket Selected Data)
            if (BasketControlRows.Count > 1)
                RowsCountTitle = String.Format("Basket - {0} items", BasketControlRows.Count);
            else
                RowsCountTitle = String.Format("Basket - {0} item", BasketControlRows.Count);

            if (ParentViewModel == null || ParentViewModel.ActionButtonsControlViewModel == null)
                return;
            // Action buttons are enabled only while the basket has rows.
            if (BasketControlRows.Count > 0)
                ParentViewModel.ActionButtonsControlViewModel.ActionButtonsControlEnabled = true;
            else
                ParentViewModel.ActionButtonsControlViewModel.ActionButtonsControlEnabled = false;
        }

        /// <summary>
        /// Rebuilds ParentViewModel.MpTimeSeries.Symbols by walking the bound rows in order and
        /// grouping them into symbols, then updates the formula and daily flags.
        /// </summary>
        public void ProcessBasketData()
        {
            List<BasketControlRow> basketRows = BasketData;
            List<MpTimeSeriesSymbols> symbols = new List<MpTimeSeriesSymbols>();
            // The starting symbol is pushed into the list only when a formula row comes before any
            // data row; otherwise the first data row replaces it.
            MpTimeSeriesSymbols currentSymbol = new MpTimeSeriesSymbols();

            string symbolFuncstr = string.Empty;
            string feedName = string.Empty;

            bool FormulasAvailable = false;
          
            // Organize Symbols (group by symbols/formulas and feed)
            // Create a new symbol when the formula or feed changes            
            // Add selected columns for consecutive symbols/formulas with the same feed
            foreach (BasketControlRow row in basketRows)
            {
                // If it's a formula, always add it to collection (can't be consolidated)
                if (row.BasketRowIsFunction)
                {
                    FormulasAvailable = true;
                    // Formula rows are never merged: the current symbol is closed and the formula
                    // becomes one of its own.
                    symbols.Add(currentSymbol);
                    currentSymbol = CreateSymbol(row);
                    symbolFuncstr = row.BasketRowFunctionLetter;
                    // After a formula, symbolFuncstr holds the formula's letter and feedName is
                    // empty, so the next data row normally fails the match and starts a new
                    // symbol.
                    feedName = string.Empty;

                    // Set IsDaily for this formula row.
                    IEnumerable<IFormulaTokenSymbolized> letterTokens = row.BasketRowSymbolizedFormulaTokens.Where(o => o.FormulaToken.TokenType == FormulaTokenType.Letter);
                    // Check IsDaily for each of the formula symbols defined in the current basket row.
                    row.isSupportSeasonal = letterTokens.All(o => o.BasketControlRow.isSupportSeasonal);

                    continue;
                }

                // Rows with no selected column contribute nothing.
                if (row.SelectedColumns == null || row.SelectedColumns.Count < 1)
                {
                    continue;
                }

                // The symbol gets a new FeedFields built from the first selected column, stamped
                // with the row's letter.
                FeedFields selectedCol = new FeedFields(row.SelectedColumns[0]);
                selectedCol.FunctionLetter = row.BasketRowFunctionLetter;

                // symbolFuncstr is empty only before the first data or formula row, so the first
                // data row replaces the starting symbol without pushing it.
                if (String.IsNullOrEmpty(symbolFuncstr))
                {
                    currentSymbol = CreateSymbol(row);
                }
                else
                {
                    // Current important gotcha is that datarequestunits needs to be a separate symbol (its text function is not same as symbols ) for some reason
                    if (!row.HasSameFunctionData(symbolFuncstr) || !row.FeedName.Equals(feedName) ||
                        !row.SelectedColumnText.Equals("insertTimes", StringComparison.CurrentCultureIgnoreCase))
                    {
                        symbols.Add(currentSymbol);
                        currentSymbol = CreateSymbol(row);
                    }
                }
                symbolFuncstr = row.BasketRowSymbolFunctionData;
                feedName = row.FeedName;
                currentSymbol.SelectedColumns.Add(selectedCol);
            }
            // The last symbol is pushed after the loop, then every symbol whose formula letter is
            // null or empty is removed.
            symbols.Add(currentSymbol);
            symbols.RemoveAll(item => item.FormulaLetter.IsNullorEmpty());
            ParentViewModel.MpTimeSeries.Symbols = symbols;
            ParentViewModel.MpTimeSeries.ContainsFormulas = FormulasAvailable;

            // Update Daily flag
            if (basketRows.Count > 0)
            {
                // For a non-empty basket AllDailyFeeds holds only when every row, formulas
                // included, supports seasonal; an empty basket also unchecks seasonal analysis.
                ParentViewModel.MpTimeSeries.AllDailyFeeds = basketRows.All(o => o.isSupportSeasonal);                
            }
            else
            {
                ParentViewModel.MpTimeSeries.AllDailyFeeds = false;
                ParentViewModel.MpTimeSeries.SeasonalAnalysisChecked = false;
            }            
        }

        private MpTimeSeriesSymbols CreateSymbol(BasketControlRow row)
        {
            return new MpTimeSeriesSymbols(row);
        }

        public bool FormulaPanelOpen
        {
            get { return Model.FormulaPanelOpen; }

            set
            {
                if (Model.FormulaPanelOpen == value)
                    return;

                Model.FormulaPanelOpen = value;
                RaisePropertiesChanged("FormulaPanelOpen");
            }
        }

        /// <summary>
        /// Computed on every read, with no change notification of its own.
        /// </summary>
        public bool HasSelectedBasketItem
        {
            get { return BasketSelectedRows.Count > 0; }
        }

        public string FunctionText
        {
            get { return Model.FunctionText; }

            set
            {
                Model.FunctionText = value;
                RaisePropertiesChanged("FunctionText");
            }
        }

        public bool FunctionEditMode
        {
            get { return Model.FunctionEditMode; }

            set
            {
                Model.FunctionEditMode = value;
                RaisePropertiesChanged("FunctionEditMode");
            }
        }

        public string FunctionAddEditBtnText
        {
            get { return Model.FunctionAddEditBtnText; }

            set
            {
                Model.FunctionAddEditBtnText = value;
                RaisePropertiesChanged("FunctionAddEditBtnText");
            }
        }

        /// <summary>
        /// Checks formula rows in basket order and returns the message for the first invalid one,
        /// or an empty string when all pass.
        /// </summary>
        public string ValidateAllFormulas()
        {
            StringBuilder sb = new StringBuilder();
            List<string> functionLetters = BasketData.Select(bd => bd.BasketRowFunctionLetter).ToList();
            // BasketData is read twice, so the letter list and the loop each work on their own
            // copy of the same rows.
            foreach (BasketControlRow row in BasketData)
            {
                if (row.BasketRowIsFunction)
                {
                    // The stored function data is passed as the formula text.
                    var tempString = FormulaManager.ValidateFormula(row.BasketRowSymbolizedFormulaTokens, row.BasketRowSymbolFunctionData, row.BasketRowFunctionLetter, functionLetters);
                    if (!string.IsNullOrEmpty(tempString))
                    {
                        sb.Append("The formula in row ").Append(row.BasketRowFunctionLetter).AppendLine(" is not valid:").
                            AppendLine(tempString);
                        // Stops at the first failure, so the message describes one row.
                        break;
                    }
                    // A formula that passes validation but is flagged invalid gets a separate
                    // message about its missing input.
                    if (!row.IsValidBasketRow)
                    {
                        sb.Append("The formula in row ").Append(row.BasketRowFunctionLetter).AppendLine(" is not valid:").
                            AppendLine("unable to locate an input for this formula");
                        break;
                    }
                }
            }

            return sb.ToString();
        }

        public void SetAddEditFormulaMode(bool editMode)
        {
            FunctionEditMode = editMode;
            // The button caption follows the mode: "Save" when editing an existing formula, "Add"
            // otherwise.
            FunctionAddEditBtnText = editMode ? "Save" : "Add";
        }

        /// <summary>
        /// The letter is left blank so AddEditFormula picks one, and reload is true so the grid
        /// updates at once; on failure the text stays in the editor for correction.
        /// </summary>
        public bool ProcessSaveFormula(string inputText = null)
        {
            if (inputText != null)
            {
                FunctionText = inputText;
            }
            bool result = AddEditFormula("", FunctionText, false, true, BasketData, -1);
            if (result)
            {
                ClearFormula();
            }
            return result;
        }

        /// <summary>
        /// Get the number of symbols an datarequest columns in the basket
        /// </summary>
        /// <param name="basketData"></param>
        /// <returns></returns>
        private int GetBasketDataCount(List<BasketControlRow> basketData)
        {
            // Counts rows from the top up to the first with a null letter; after a reload every
            // row has a letter, so this equals the row count. Example: with three lettered rows
            // the count is 3 and a new formula gets the letter for 4.
            int ret = 0;
            if (basketData == null)
                return ret;

            foreach (var row in basketData)
            {
                if (row.BasketRowFunctionLetter == null)
                    break;
                ret++;
            }
            return ret;
        }

        /// <summary>
        /// Parses, validates and places one formula row. isHidden marks it as a hidden reference,
        /// reload false lets SetBasketData batch several inserts, and rowIdx names a placeholder to
        /// overwrite (-1 for none). Returns false when the formula is rejected.
        /// </summary>
        private bool AddEditFormula(string functionLetter, string functionText, bool isHidden, bool reload, List<BasketControlRow> basketData, int rowIdx)
        {
            // Edit mode needs the selected row both to keep its letter and to locate the row to
            // replace.
            if (FunctionEditMode && BasketSelectedRow == null)
                return false;

            // Tokens are resolved against basketData, which during SetBasketData still holds the
            // placeholder rows.
            var formulaTokens = FormulaManager.ProcessFormula(functionText, basketData);

            if (string.IsNullOrWhiteSpace(functionLetter))
            {
                // Edited formulas keep their current letter; new ones take the letter for one past
                // the counted rows.
                functionLetter = FunctionEditMode ? BasketSelectedRow.BasketRowFunctionLetter : ConversionUtils.ConvertNumberToSequentialLetter(GetBasketDataCount(basketData) + 1);
            }

            List<string> functionLetters = basketData.Select(bd => bd.BasketRowFunctionLetter).ToList();
            // Validation sees every existing letter; a non-empty result is the error text shown to
            // the user.
            string tempString = FormulaManager.ValidateFormula(formulaTokens, functionText, functionLetter, functionLetters);
            var fullFormula = ""; var formulaReferenceInfo = "";

            if (!string.IsNullOrEmpty(tempString))
            {
                MessageBox.Show(tempString, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // An OverflowException here is reported as a reference loop and the formula is not
            // added.
            try
            {
                fullFormula = FormulaManager.GetFullFormula(formulaTokens);
                formulaReferenceInfo = JsonConvert.SerializeObject(FormulaManager.GetFormulaReferenceInfo(formulaTokens));
            }
            catch (OverflowException)
            {
                MessageBox.Show("Probable loop in function references", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            BasketControlRow newFormula = new BasketControlRow
            {
                BasketRowSymbolFunctionData = functionText,
                BasketRowIsFunction = true,
                BasketRowSymbolizedFormulaTokens = formulaTokens,
                BasketRowFormulaReferenceInfo = formulaReferenceInfo,
                BasketRowFullFormula = fullFormula,
                BasketRowFunctionLetter = functionLetter,
            };

            if (isHidden) {
                newFormula.BasketRowIsFormulaReference = true;
                newFormula.BasketRowIsFormulaReferenceVisible = false;
            }

            // In edit mode rowIdx is ignored: the row carrying the selected row's letter is
            // replaced, and nothing is placed if no row has it.
            if (FunctionEditMode)
            {
                // Replace row
                int location = basketData.FindIndex(bd => bd.BasketRowFunctionLetter == BasketSelectedRow.BasketRowFunctionLetter);
                if (location != -1)
                {
                    basketData[location] = newFormula;
                }
            }
            else
            {
                // A valid rowIdx overwrites the placeholder at that index; otherwise the formula
                // is appended at the end.
                if (rowIdx >= 0 && basketData.Count > rowIdx)
                {
                    basketData[rowIdx] = newFormula;
                }
                else
                {
                    basketData.Add(newFormula);

                }
            }
            // Callers passing reload false must reload themselves before the row reaches the grid.
            if (reload)
            {
                ReloadBasketControlRows(basketData);
            }
            return true;
        }

        public void ClearFormula()
        {
            FunctionText = string.Empty;
            InputingHightlightIdx = -1;
        }
        #endregion

        #region Formula Help

        // opens the formula examples pdf for the user
        public static void PopupFormulaHelp()
        {
            try
            {
                var path = ExcelAddIn.Utils.SharedUtils.getModuleFileName();
                // The help file is Setting/Formula Examples.pdf under the folder returned by
                // getModuleFileName; a missing file returns quietly.
                path = Path.Combine(path, "Setting", "Formula Examples.pdf");
                if (!File.Exists(path))
                    return;
               
                // Disposing the Process object releases its handle but leaves the launched viewer
                // running.
                using (Process extHelpProcess = new Process())
                {
                    extHelpProcess.StartInfo.FileName = path;
                    extHelpProcess.Start();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, first the message and then the full exception, and never
                // rethrown.
                MIMICShared.Helper.LogError(String.Format("Fail to PopupFormulaHelp {0}", ex.Message));
                MIMICShared.Helper.LogError(ex);
            }
        }
        #endregion

        #region Data Profile

        public bool DataProfilePanelOpen
        {
            get { return Model.DataProfilePanelOpen; }

            set
            {
                if (Model.DataProfilePanelOpen == value)
                    return;

                Model.DataProfilePanelOpen = value;
                RaisePropertiesChanged("DataProfilePanelOpen");
            }
        }
        public bool DataProfileIsPublic
        {
            get { return Model.DataProfileIsPublic; }

            set
            {
                if (Model.DataProfileIsPublic == value)
                    return;

                Model.DataProfileIsPublic = value;
                RaisePropertiesChanged("DataProfileIsPublic");
            }
        }

        /// <summary>
        /// This setter notifies even when the text is unchanged.
        /// </summary>
        public string DataProfileText
        {
            get { return Model.DataProfileText; }

            set
            {
                Model.DataProfileText = value;
                RaisePropertiesChanged("DataProfileText");
            }
        }

        /// <summary>
        /// Returns true once the upload is queued, not when it finishes; only a blank profile name
        /// returns false.
        /// </summary>
        public bool ProcessSaveDataProfile(string profileName, bool overwrite = false)
        {
            if (string.IsNullOrWhiteSpace(profileName))
                return false;

            var profileUploader = new DataProfileUploader(ParentViewModel.Model.Email, ParentViewModel.Model.Password, profileName, this.DataProfileIsPublic, ParentViewModel.ProfileTreeListControlViewModel, overwrite);

            // Profile content comes from ParentViewModel.MpTimeSeries, which ProcessBasketData
            // keeps in step with the basket.
            profileUploader.PrepareProfileData(ParentViewModel.MpTimeSeries, profileName, DataProfileIsPublic);

            // Uses a fixed queue key, unlike the GUID-suffixed keys of the metadata queries.
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_TIMESERIES_DATA_PROFILE_UPLOAD, profileUploader);

            // Usage is recorded under a constant prefix followed by the profile name trimmed and
            // lower-cased.
            UsageTrackingUtils.PostMPHistoryAndFavoriteUsage(AddinConstants.MORNMPPROFILEDATASAVE + profileName.Trim().ToLower(), ParentViewModel.Model.Email, ParentViewModel.Model.Password);


            return true;
        }
        #endregion

    }
}
