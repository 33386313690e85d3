/*
 * Drives the symbol list grid inside the marketplace time series view, backed by a
 * SymbolListControlModel that most bound properties read and write with change notifications. Rows
 * arrive either as keyword search results, which always replace the list, or as pages of feed
 * key/value data, which replace it on page 1 and are appended afterward. SetSymbolColumns rebuilds
 * Columns for the current feed fields and BuildColumns may add a Root column. GetNextPageData
 * advances Page and asks the parent view model to reload, and favorite flags are refreshed from
 * the FavoriteSymbolData singleton whenever rows are loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Controls;

using SelraVik;
using SelraVik.ViewModels;
using SelraVik.Models;
using SelraVik.Class;
using MIMICWPFLib.Excel;
using MIMICShared;

using static SelraVik.Class.AppConstants;
using RTD = EvdaNex.RTD.RTDHelper;
using static SelraVik.ViewModels.MarketplaceTimeSeriesViewModel;
using MIMICWPFLib.ViewModel;
using Column = SelraVik.ViewModels.Column;

namespace SelraVik.ViewModels
{
    public class SymbolListControlViewModel : ViewModelBase
    {
        /// <summary>
        /// The rows shown in the grid. The SetSymbolData overloads replace or append them, and
        /// NotifySymbolListChanged rebuilds them in place.
        /// </summary>
        private ObservableCollection<SymbolListControlRow> _symbolListControlRows = new ObservableCollection<SymbolListControlRow>();
        /// <summary>
        /// Multi-selection collection, kept separately from the single selected row stored in
        /// Model.
        /// </summary>
        private ObservableCollection<SymbolListControlRow> _symbolListSelectedRows = new ObservableCollection<SymbolListControlRow>();
        private string _errMsg = string.Empty;

        /// <summary>
        /// Owning view model. It supplies credentials, the selected feed name, the futures-only
        /// flag, the preview panel and the reload call, so most methods need it to be non-null.
        /// </summary>
        private MarketplaceTimeSeriesViewModel _parentViewModel;
        public MarketplaceTimeSeriesViewModel ParentViewModel
        {
            get { return _parentViewModel; }
            private set { _parentViewModel = value; }
        }

        private const string DefaultSymbolDescription = "Symbol";
        /// <summary>
        /// A feed page shorter than this is taken as the last one.
        /// </summary>
        public const int PAGE_PACK_SIZE = 100;
        /// <summary>
        /// Starts true, is recomputed after each feed page, and is checked by GetNextPageData.
        /// </summary>
        private bool haveMoreData = true;

        public SymbolListControlModel Model { get; set; }

        public bool SymbolListControlEnabled
        {
            get { return Model.SymbolListControlEnabled; }
            set
            {
                Model.SymbolListControlEnabled = value;
                OnPropertyChanged("SymbolListControlEnabled");
            }
        }

        public bool SymbolListHasFeedColumn
        {
            get { return Model.SymbolListHasFeedColumn; }
            set
            {
                Model.SymbolListHasFeedColumn = value;
                OnPropertyChanged("SymbolListHasFeedColumn");
            }
        }

        public bool IsRanking => !SymbolListHasFeedColumn;

        public string SymbolColumnDescription
        {
            // Falls back to Symbol while the model holds null.
            get { return Model.SymbolColumnDescription ?? DefaultSymbolDescription; }
            set
            {
                Model.SymbolColumnDescription = value;
                OnPropertyChanged("SymbolColumnDescription");
            }
        }

        public ObservableCollection<SymbolListControlRow> SymbolListControlRows
        {
            get { return _symbolListControlRows; }
            set
            {
                _symbolListControlRows = value;
                OnPropertyChanged("SymbolListControlRows");
            }
        }

        public SymbolListControlRow SymbolListSelectedRow
        {
            get { return Model.SymbolListSelectedRow; }
            set
            {
                // Reassigning the same row returns early, so the preview panel is not touched and
                // no notification fires.
                if (object.ReferenceEquals(Model.SymbolListSelectedRow, value))
                {
                    return;
                }
                Model.SymbolListSelectedRow = value;
                // Only a null selection clears the preview; a new row leaves the panel for
                // UpdatePreviewPanel to fill.
                ClearPreviewPanel(value);
                OnPropertyChanged("SymbolListSelectedRow");
            }
        }

        public void ClearPreviewPanel(SymbolListControlRow row)
        {
            if (row != null)
            {
                return;
            }
            ParentViewModel.SymbolColumnDataViewModel.ClearPreviewPanel();
        }

        /// <summary>
        /// Wraps the row as a BasketControlRow, the type the preview panel takes; a null row is
        /// ignored.
        /// </summary>
        public void UpdatePreviewPanel(SymbolListControlRow row)
        {
            if (row == null)
            {
                return;
            }
            BasketControlRow basketRow = new BasketControlRow(row);
            ParentViewModel.SymbolColumnDataViewModel.UpdatePreviewPanel(basketRow, true);
        }

        public ObservableCollection<Column> Columns { get; set; }

        public ObservableCollection<SymbolListControlRow> SymbolListSelectedRows
        {
            get { return _symbolListSelectedRows; }
            set
            {
                _symbolListSelectedRows = value;
                OnPropertyChanged("SymbolListSelectedRows");
            }
        }

        public bool IsLoadingSymbols
        {
            get { return Model.IsLoadingSymbols; }
            set
            {
                Model.IsLoadingSymbols = value;
                OnPropertyChanged("IsLoadingSymbols");
            }
        }

        private SymbolListControlViewModel()
        {}

        public SymbolListControlViewModel(MpTimeSeries timeSeries, MarketplaceTimeSeriesViewModel parentViewModel)
        {
            // Model must exist before the property setters below run, because each of them writes
            // through it.
            Model = new SymbolListControlModel();
            Columns = new ObservableCollection<Column>();
            SymbolListHasFeedColumn = false;
            IsLoadingSymbols = false;
            ParentViewModel = parentViewModel;
            // Credentials are copied once, so later changes in the parent model are not seen here.
            Model.Email = parentViewModel.Model.Email;
            Model.Password = parentViewModel.Model.Password;
        }

        /// <summary>
        /// Resets the list to an empty default layout and sets Page back to 1, though that
        /// assignment is ignored during keyword search. The empty SetSymbolData call then clears
        /// the error and the rows. Because zero rows is fewer than PAGE_PACK_SIZE, it also sets
        /// haveMoreData false, so paging stays off until a full page loads.
        /// </summary>
        public void Initialize(bool enabled)
        {
            SymbolListControlEnabled = enabled;
            SymbolListControlRows.Clear();
            List<FeedFields> feedFields = new List<FeedFields>();
            SetSymbolColumns(feedFields);
            Page = 1;
            // The shared RTD symbol total is reset to 1 along with the page.
            RTD.TotSymsOfCurrentFeed = 1;
            SetSymbolData(new List<FeedKeyValueOneSet>(), feedFields, string.Empty);
        }

        public void ResetSymbolDescription()
        {
            SymbolColumnDescription = DefaultSymbolDescription;
        }

        /// <summary>
        /// Maps each search result to one row, taking ContractRoot from the result's root and
        /// prefixing its key text with Symbol Keys:.
        /// </summary>
        private List<SymbolListControlRow> GetSearchResultSymbols(List<SearchResult> results)
        {
            List<SymbolListControlRow> symbols = new List<SymbolListControlRow>();
            foreach (SearchResult result in results)
            {
                symbols.Add(new SymbolListControlRow() 
                {
                    SymbolListRowDescription = result.GetDescription(),
                    SymbolListRowFeed = result.Feed,
                    SymbolListRowValue = result.SymbolValue,
                    SymbolListKeyValues = result.Symbols,                    
                    ContractRoot = result.GetRoot(),
                    SymbolListRowKeys = $"Symbol Keys: {result.SymbolKey}"                    
                });
            }
            return symbols;
        }

        /// <summary>
        /// Derived from ErrorMessage, which is why that setter raises HasError as well.
        /// </summary>
        public bool HasError => ErrorMessage.Length > 0;
        public string ErrorMessage { 
            get { return _errMsg;  }
            set
            {
                _errMsg = value;
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("HasError");
            }
        }

        /// <summary>
        /// Search results always replace the list, whatever Page is, and leave haveMoreData
        /// unchanged. The columns are rebuilt from an empty field list, so the grid shows the
        /// default Symbol column, plus Root when BuildColumns adds it.
        /// </summary>
        public void SetSymbolData(List<SearchResult> results, string errorMessage)
        {
            SymbolListControlRows.Clear();
            List<FeedFields> feedFields = new List<FeedFields>(); 
            BuildColumns(feedFields);
            List<SymbolListControlRow> symbols = GetSearchResultSymbols(results);
            UpdateFavoriteFlag(symbols);
            SymbolListControlRows.Clear();
            foreach (SymbolListControlRow row in symbols)
            {
                SymbolListControlRows.Add(row);
            }
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Appends without clearing, so it must follow SetSymbolColumns. The Root column and
        /// grouping apply only when the feed column is shown and the parent's futures-only box is
        /// checked, and SetGroup must be assigned by then.
        /// </summary>
        public void BuildColumns()
        {
            var bFutureOnly = _parentViewModel.SearchBoxViewModel.FuturesOnlyChecked;

            if (SymbolListHasFeedColumn && bFutureOnly)
            {
                Columns.Add(new Column() { FieldName = "ContractRoot", Header = "Root" });
                this.SetGroup(true);
            }
        }

        public void BuildColumns(List<FeedFields> feedFields)
        {
            SetSymbolColumns(feedFields);
            BuildColumns();
         }

        /// <summary>
        /// Column order is the favorite icon with a blank header, then one unbound column per feed
        /// field (or a single Symbol column when there are none), then Feed when
        /// SymbolListHasFeedColumn is set, and Description last.
        /// </summary>
        public void SetSymbolColumns(List<FeedFields> feedFields)
        {
            Columns.Clear();

            StringBuilder symbolDesc = new StringBuilder();
            bool first = true;            
            Columns.Add(new Column() { FieldName = "IsFavorite", Header = " " });
            if (feedFields != null)
            {
                foreach (FeedFields field in feedFields)
                {
                    if (!first)
                    {
                        symbolDesc.Append(",");
                    }
                    first = false;
                    symbolDesc.Append(field.fieldDisplayName); 
                    Columns.Add(new Column() { FieldName = field.fieldName, Header = field.DisplayHeader, IsUnbond = true });
                }
            }
            if (feedFields == null || feedFields.Count == 0)
            {
                Columns.Add(new Column() { FieldName = "SymbolListRowValue", Header = DefaultSymbolDescription });
            }
            if (SymbolListHasFeedColumn)
            {
                Columns.Add(new Column() { FieldName = "SymbolListRowFeed", Header = "Feed" });
            }
            Columns.Add(new Column() { FieldName = "SymbolListRowDescription", Header = "Description" });
            // Field display names are joined with commas, so Ticker and Exchange give
            // Ticker,Exchange. With no fields the previous description is kept.
            if (symbolDesc.Length > 0)
            {
                SymbolColumnDescription = symbolDesc.ToString();
            }            
        }

        public void SetSymbolData(List<FeedKeyValueOneSet> feedData, List<FeedFields> feedFields, string feedName)
        {
            // The error is cleared before the argument check, so even a null argument leaves
            // ErrorMessage empty.
            ErrorMessage = string.Empty;
            if (feedData == null || feedFields == null)
            {
                return;
            }

            List<SymbolListControlRow> symbolListData = new List<SymbolListControlRow>();            
            // Each item must carry a value for every field key, or First throws.
            IDictionary<string, int> orderedSymbolColumns = GetOrderedSymbolColumns(feedFields);
            foreach (FeedKeyValueOneSet item in feedData)
            {                
                SymbolListControlRow symbolListControlRow = new SymbolListControlRow()
                {
                    SymbolListRowDescription = item.Desc,
                    SymbolListRowFeed = feedName,
                };

                List<FeedFieldValues> properlyOrderedColumns = new List<FeedFieldValues>();
                foreach (var symbol in orderedSymbolColumns)
                {
                    properlyOrderedColumns.Add(
                        item.KeyValueOneSet.First(o => o.key == symbol.Key));
                }
                // The reordered pairs are written back into the caller's item. BuildColumnData
                // then joins the values with commas, so CL and NYMEX give CL,NYMEX.
                item.KeyValueOneSet = properlyOrderedColumns.ToArray();
                symbolListControlRow.SymbolListRowValue = BuildColumnData(properlyOrderedColumns);
                // Replaces the feedName set in the initializer with the parent's selected feed
                // name.
                symbolListControlRow.SymbolListRowFeed = ParentViewModel.SelectedFeedName;
                // ToDictionary throws if an item repeats a key.
                symbolListControlRow.SymbolListKeyValues = ConvertFeedFieldValuesToDictionary(item.KeyValueOneSet);

                symbolListData.Add(symbolListControlRow);
            }
            
            UpdateFavoriteFlag(symbolListData);
            // A page of PAGE_PACK_SIZE (100) rows or more means another page may follow.
            haveMoreData = symbolListData.Count >= PAGE_PACK_SIZE;

            // Page 1 replaces the list; later pages append to it.
            if (Page == 1)
            {
                SymbolListControlRows.Clear();
            }

            foreach (SymbolListControlRow item in symbolListData)
            {
                SymbolListControlRows.Add(item);
            }
        }

        /// <summary>
        /// Null entries are skipped. Every other row has its flag set true or false from the
        /// FavoriteSymbolData singleton.
        /// </summary>
        public static void UpdateFavoriteFlag(List<SymbolListControlRow> symbolListData)
        {
            foreach (SymbolListControlRow item in symbolListData)
            {
                if (item == null)
                {
                    continue;
                }
                var favSymbol = new FavoriteSymbol(item);
                if (FavoriteSymbolData.GetInstance().ContainsSymbol(favSymbol))
                {
                    item.IsFavorite = true;
                }
                else
                {
                    item.IsFavorite = false;
                }
            }            
        }

        private IDictionary<string, string> ConvertFeedFieldValuesToDictionary(FeedFieldValues[] feedFieldValuesList)
        {
            return feedFieldValuesList.ToDictionary(feedFieldValues => feedFieldValues.key, feedFieldValues => feedFieldValues.value);
        }

        private string BuildColumnData(List<FeedFieldValues> properlyOrderedColumns)
        {
            var first = true;

            StringBuilder sb = new StringBuilder();
            foreach (FeedFieldValues item in properlyOrderedColumns)
            {
                if (!first)
                {
                    sb.Append(",");
                }
                first = false;
                sb.Append(item.value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps each field name to its position; a repeated field name makes Add throw.
        /// </summary>
        private IDictionary<string, int> GetOrderedSymbolColumns(List<FeedFields> feedFields)
        {
            Dictionary<String, int> orderedSymbolColumns = new Dictionary<string, int>();
            int i = 0;

            foreach (FeedFields item in feedFields)
            {
                orderedSymbolColumns.Add(item.fieldName, i++);
            }
            return orderedSymbolColumns;
        }

        #region EventHandlers and Methods

        /// <summary>
        /// True when there is no parent, so the Page setter and the paging checks then behave as in
        /// keyword search.
        /// </summary>
        public bool IsSearcyByKw => ParentViewModel == null || ParentViewModel.IsSearchByKey;

        /// <summary>
        /// The getter reads 0 as 1. The setter clamps to the range 1 through
        /// RTD.TotalNumOfPagesOfCurrentFeed (9 with 5 pages becomes 5) and stores the value only
        /// while browsing a feed. During keyword search, assignments are ignored and raise no
        /// notification.
        /// </summary>
        public int Page
        {
            get
            {
                if (Model.Page == 0)
                {
                    return 1;
                }
                return Model.Page;
            }
            set
            {
                if (value <= 0)
                {
                    value = 1;
                }
                else if (value > RTD.TotalNumOfPagesOfCurrentFeed)
                {
                    value = RTD.TotalNumOfPagesOfCurrentFeed;
                }
                if (!IsSearcyByKw && Model.Page != value) //NOT Search by root.
                {
                    Model.Page = value;
                    OnPropertyChanged("Page");
                }
            }
        }

        /// <summary>
        /// Grouping callback set by the owning code; BuildColumns invokes it with true when it adds
        /// the Root column.
        /// </summary>
        public Action<bool> SetGroup { get; internal set; }

        /// <summary>
        /// Rebuilds the collection from a snapshot of the same rows, so bound views receive clear
        /// and add notifications. Favorite flags are refreshed first when requested.
        /// </summary>
        public void NotifySymbolListChanged(bool needUpdateFavoriteFlag = false)
        {
            List<SymbolListControlRow> symbolListData = new List<SymbolListControlRow>(SymbolListControlRows);
            if (needUpdateFavoriteFlag)
            {
                UpdateFavoriteFlag(symbolListData);
            }
            SymbolListControlRows.Clear();
            foreach (SymbolListControlRow item in symbolListData)
            {
                SymbolListControlRows.Add(item);

            }
        }

        /// <summary>
        /// Delegates to the parent, passing false and null.
        /// </summary>
        public void ReloadSymbolData()
        {
            ParentViewModel.ReloadSymbolData(false, null);
        }

        /// <summary>
        /// Copies the values into a case-insensitive dictionary on each call, so ticker finds
        /// Ticker. A missing column gives null, and keys that differ only by case make the copy
        /// throw.
        /// </summary>
        public string GetColumnString(string colum, Dictionary<string, string> symbolValues)
        {
            var insensitiveColSymDic = new Dictionary<string, string>(symbolValues, StringComparer.OrdinalIgnoreCase);
            if (insensitiveColSymDic.TryGetValue(colum, out string val))
            {
                return val;
            }
            return null;
        }

        /// <summary>
        /// Ignored while loading, after a short page, or when browsing is already on the last page.
        /// </summary>
        public void GetNextPageData()
        {
            if (IsLoadingSymbols || !haveMoreData)
            {
                return;
            }
            if (!IsSearcyByKw && Page >= RTD.TotalNumOfPagesOfCurrentFeed)
            {
                return;
            }
            // The increment goes through the clamped setter, so during keyword search Page stays
            // unchanged while the reload still runs.
            Page++;
            ReloadSymbolData();
        }
        #endregion
    }
}
