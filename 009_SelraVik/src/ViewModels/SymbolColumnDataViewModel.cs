/*
 * Drives the preview panel for one basket row. It shows overview fields backed by
 * SymbolColumnDataModel, a filtered list of selectable columns, and a grid of sample data.
 * UpdatePreviewPanel(row) resets the panel, and when the parent's ExpandPreviewPanel is set it
 * remembers the row and starts an MpTimeSeriesGetData query. That query runs either through the
 * QueryQueue singleton or at once on the caller's thread. The query object receives this view
 * model; UpdatePanel, UpdateColumns and SetPreviewData are the public entry points that fill the
 * overview, the column list and the grid. Picking another column reruns the query for the
 * remembered row without resetting the overview.
 */
using DevExpress.Mvvm;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;

namespace SelraVik.ViewModels
{
    public class SymbolColumnDataViewModel : ViewModelBase
    {
        public SymbolColumnDataModel Model;
        public MarketplaceTimeSeriesViewModel ParentViewModel { get; }
        /// <summary>
        /// The private parameterless constructor means instances can only be made with a parent
        /// view model.
        /// </summary>
        private SymbolColumnDataViewModel() { }
        /// <summary>
        /// Set by UpdatePreviewPanel(row) and reused by the column overload. InitPanel does not
        /// clear it, and a null row returns before assigning it, so the last previewed row stays
        /// remembered.
        /// </summary>
        BasketControlRow SelectedBasketControlRow;

        public SymbolColumnDataViewModel(MarketplaceTimeSeriesViewModel parentViewModel)
        {
            ParentViewModel = parentViewModel;
            Model = new SymbolColumnDataModel();
            // Credentials are copied once, so later changes on the parent model are not seen here.
            Model.Email = parentViewModel.Model.Email;
            Model.Password = parentViewModel.Model.Password;
            SymbolColumns = new ObservableCollection<SelraVik.Class.FeedFields>();
            PreviewDataColumns = new ObservableCollection<PreviewDataColumn>();
            // Placeholder column so the grid has a column before any data arrives. ClearSampleData
            // restores the same one.
            PreviewDataColumns.Add(new PreviewDataColumn() { FieldName = MpTimeSeriesGetData.DEFAULT_HEADER_FIELD, Header = MpTimeSeriesGetData.DEFAULT_HEADER_VALUE });
            PreviewData = new RangeEnabledObservableCollection<PreviewDataRow>();
        }

        /// <summary>
        /// Resets the overview fields, then empties the column list and the grid, putting back the
        /// placeholder column.
        /// </summary>
        private void InitPanel(string symbol)
        {
            ResetOverviewValue(symbol);
            ClearColumns();
            ClearSampleData();
        }

        public void ClearPreviewPanel()
        {
            InitPanel("");
        }
        public void UpdatePreviewPanel(BasketControlRow row, bool asynchronousQuery = true)
        {
            // The panel is reset before the checks, so a null row or a collapsed panel leaves it
            // blank rather than showing the previous symbol.
            InitPanel("");
            if (row == null || ParentViewModel == null || !ParentViewModel.ExpandPreviewPanel)
            {
                return;
            }
            SelectedBasketControlRow = row;
            GetSampleTSData(row, asynchronousQuery);
        }

        /// <summary>
        /// update the preview panel when changing selected product feed columns in the preview panel
        /// </summary>
        public void UpdatePreviewPanel(Class.FeedFields col, bool asynchronousQuery = true)
        {
            // This overload does not reset the overview fields. It needs a remembered row that has
            // columns, marks the column by its display name, clears only the grid and queries
            // again.
            if (col == null || SelectedBasketControlRow == null) { return; }
            if (SelectedBasketControlRow.Columns == null || SelectedBasketControlRow.Columns.Count <= 0) { return; }
            SelectedBasketControlRow.SetSelectedCol(col.fieldDisplayName);
            ClearSampleData();
            GetSampleTSData(SelectedBasketControlRow, asynchronousQuery);
        }

        private void GetSampleTSData(BasketControlRow row, bool asynchronousQuery = true)
        {
            // Set to true before the query starts. Nothing in this class sets it back to false.
            IsLoadingTSData = true;
            MpTimeSeriesGetData searcher = new MpTimeSeriesGetData(row, this);
            if (asynchronousQuery)
            {
                // The asynchronous path only queues the searcher under the preview key and
                // returns; the synchronous path runs the query before returning.
                QueryQueue.getInstance().AddSearch(QueryQueue.MP_TIMESERIES_PREVIEW_GET_DATA, searcher);
                return;
            }
            searcher.QuerySynchronously();
        }

        public void ProcessClose()
        {
            // Clears a static cache on MpTimeSeriesGetDateRange, so it affects every user of that
            // cache, not just this panel.
            MpTimeSeriesGetDateRange.ClearDateRangeCache();
        }
        /// <summary>
        /// A blank symbol shows DEFAULT_VALUE, and every other overview field is reset to
        /// DEFAULT_VALUE.
        /// </summary>
        public void ResetOverviewValue(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol))
            {
                Symbol = SymbolColumnDataModel.DEFAULT_VALUE;
            }
            else
            {
                Symbol = symbol;
            }
            ContractSize = SymbolColumnDataModel.DEFAULT_VALUE;
            Currency = SymbolColumnDataModel.DEFAULT_VALUE;
            DateRange = SymbolColumnDataModel.DEFAULT_VALUE;
            ExpiryDate = SymbolColumnDataModel.DEFAULT_VALUE;
            Frequency = SymbolColumnDataModel.DEFAULT_VALUE;
            UnitOfMeasure = SymbolColumnDataModel.DEFAULT_VALUE;
        }
        public string Symbol
        {
            get
            {
                return Model.Symbol;

            }
            set
            {
                // Equal values return early, so bindings get no PropertyChanged for repeated
                // assignments. The other overview setters below follow the same pattern.
                if (Model.Symbol == value)
                {
                    return;
                }

                Model.Symbol = value;
                RaisePropertyChanged("Symbol");
            }
        }

        public string Frequency
        {
            get
            {
                return Model.Frequency;

            }
            set
            {
                if (Model.Frequency == value)
                {
                    return;
                }

                Model.Frequency = value;
                RaisePropertyChanged("Frequency");
            }
        }
        public string ExpiryDate
        {
            get
            {
                return Model.ExpiryDate;

            }
            set
            {
                if (Model.ExpiryDate == value)
                {
                    return;
                }

                Model.ExpiryDate = value;
                RaisePropertyChanged("ExpiryDate");
            }
        }
        public string ContractSize
        {
            get
            {
                return Model.ContractSize;

            }
            set
            {
                if (Model.ContractSize == value)
                {
                    return;
                }

                Model.ContractSize = value;
                RaisePropertyChanged("ContractSize");
            }
        }
        public string Currency
        {
            get
            {
                return Model.Currency;

            }
            set
            {
                if (Model.Currency == value)
                {
                    return;
                }

                Model.Currency = value;
                RaisePropertyChanged("Currency");
            }
        }
        public string UnitOfMeasure
        {
            get
            {
                return Model.UnitOfMeasure;

            }
            set
            {
                if (Model.UnitOfMeasure == value)
                {
                    return;
                }

                Model.UnitOfMeasure = value;
                RaisePropertyChanged("UnitOfMeasure");
            }
        }
        public string DateRange
        {
            get
            {
                return Model.DateRange;

            }
            set
            {
                if (Model.DateRange == value)
                {
                    return;
                }

                Model.DateRange = value;
                RaisePropertyChanged("DateRange");
            }
        }
        private static string GetMetaDataValue(Dictionary<string, string> meta, string metaName)
        {
            string metaStr = null;
            if (meta == null || meta.Count <= 0 || string.IsNullOrWhiteSpace(metaName))
            {
                return metaStr;
            }
            if (meta.ContainsKey("@" + metaName))
            {
                metaStr = meta["@" + metaName];
            }
            else if (meta.ContainsKey(metaName))
            {
                metaStr = meta[metaName];
            }
            else
            {
                metaStr = null;
            }
            return metaStr;
        }
        /// <summary>
        /// Despite the name it sets nothing. It returns the metadata value, or DEFAULT_VALUE when
        /// that value is missing or blank.
        /// </summary>
        private static string SetMetaDataValue(Dictionary<string, string> meta, string propertyName)
        {
            string metaStr = SymbolColumnDataViewModel.GetMetaDataValue(meta, propertyName);
            if (string.IsNullOrWhiteSpace(metaStr))
            {
                metaStr = SymbolColumnDataModel.DEFAULT_VALUE;
            }
            return metaStr;
        }
        public void UpdatePanel(Dictionary<string, string> meta, string dateRangeStart, string dateRangeEnd, string symbol)
        {
            Symbol = symbol;

            string contractSizeStr = SymbolColumnDataViewModel.GetMetaDataValue(meta, "mcd_contractsize");
            double contractSizeDouble = 0;
            // A numeric contract size is shown with no decimals, e.g. "1000.4" becomes "1000".
            // Parsing uses the current culture, and text that does not parse is shown unchanged.
            if (!string.IsNullOrWhiteSpace(contractSizeStr))
            {
                contractSizeDouble = 0;
                if (double.TryParse(contractSizeStr, out contractSizeDouble))
                {
                    ContractSize = contractSizeDouble.ToString("F0");
                }
                else
                {
                    ContractSize = contractSizeStr;
                }
            }
            else
            {
                ContractSize = SymbolColumnDataModel.DEFAULT_VALUE;
            }
            Currency = SymbolColumnDataViewModel.SetMetaDataValue(meta, "mcd_currency");

            string expiryDateStr = SymbolColumnDataViewModel.GetMetaDataValue(meta, "mcd_expirationdate");
            if (!string.IsNullOrWhiteSpace(expiryDateStr))
            {
                // Only a non-blank expiry is converted through DateTimeFormatConverter; otherwise
                // DEFAULT_VALUE is shown.
                ExpiryDate = DateTimeFormatConverter.FormatShortDateTime(expiryDateStr).ToString();
            }
            else
            {
                ExpiryDate = SymbolColumnDataModel.DEFAULT_VALUE;
            }
            Frequency = SymbolColumnDataViewModel.SetMetaDataValue(meta, "mcd_granularity"); ;
            UnitOfMeasure = SymbolColumnDataViewModel.SetMetaDataValue(meta, "mcd_unitsofmeasure");

            // Both ends are needed: if either is blank the range shows DEFAULT_VALUE. Otherwise it
            // reads start, DATE_RANGE_SEPARATOR, end.
            if (string.IsNullOrWhiteSpace(dateRangeStart) || string.IsNullOrWhiteSpace(dateRangeEnd))
            {
                DateRange = SymbolColumnDataModel.DEFAULT_VALUE;
                return;
            }
            string startDate = DateTimeFormatConverter.FormatShortDateTime(dateRangeStart).ToString();
            string endDate = DateTimeFormatConverter.FormatShortDateTime(dateRangeEnd).ToString();
            DateRange = string.Format("{0}{1}{2}", startDate, SymbolColumnDataModel.DATE_RANGE_SEPARATOR, endDate);
        }
        public ObservableCollection<Class.FeedFields> SymbolColumns { get; set; }
        public Class.FeedFields SelectedSymbolColumn
        {
            get
            {
                return Model.SelectedSymbolColumn;
            }
            set
            {
                if (Model.SelectedSymbolColumn == value)
                {
                    return;
                }

                Model.SelectedSymbolColumn = value;
                RaisePropertyChanged("SelectedSymbolColumn");
            }
        }
        /// <summary>
        /// The list is rebuilt and the selection cleared first. Columns are skipped when their
        /// display name is blank, starts with "mcd_" or "@", or equals "inserttimes", all compared
        /// in lower case, so "MCD_Currency" is skipped too. The first remaining column matching
        /// selected, ignoring case, becomes the selection; with no match the selection stays null.
        /// </summary>
        public void UpdateColumns(List<Class.FeedFields> columns, string selected)
        {
            SymbolColumns.Clear();
            SelectedSymbolColumn = null;
            foreach (Class.FeedFields col in columns)
            {
                if (string.IsNullOrWhiteSpace(col.fieldDisplayName))
                {
                    continue;
                }
                string lowerColName = col.fieldDisplayName.ToLower();
                if (lowerColName.StartsWith("mcd_")
                    || lowerColName.StartsWith("@")
                    || lowerColName.Equals("insertTimes".ToLower())
                    )
                {
                    continue;
                }

                SymbolColumns.Add(col);
            }
            foreach (Class.FeedFields col in SymbolColumns)
            {
                if (col.fieldDisplayName.Equals(selected, StringComparison.CurrentCultureIgnoreCase))
                {
                    SelectedSymbolColumn = col;
                    return;
                }
            }
        }
        private void ClearColumns()
        {
            SymbolColumns.Clear();
        }

        public ObservableCollection<PreviewDataColumn> PreviewDataColumns { get; set; }
        public RangeEnabledObservableCollection<PreviewDataRow> PreviewData { get; set; }

        public bool IsLoadingTSData
        {
            get
            {
                return Model.IsLoadingTSData;
            }
            set
            {
                if (Model.IsLoadingTSData == value)
                {
                    return;
                }

                Model.IsLoadingTSData = value;
                RaisePropertyChanged("IsLoadingTSData");
            }
        }

        /// <summary>
        /// Each call copies the values into a case-insensitive dictionary and returns null for a
        /// missing column. Keys that differ only by case make that copy throw ArgumentException.
        /// </summary>
        public string GetColumnString(string colum, Dictionary<string, string> symbolValues)
        {
            var ignoreCaseDictionary = new Dictionary<string, string>(symbolValues, StringComparer.OrdinalIgnoreCase);
            string val;
            ignoreCaseDictionary.TryGetValue(colum, out val);
            return val;
        }

        /// <summary>
        /// Row 0 of data is the header and the rest are values. Columns are rebuilt before rows
        /// because the rows are keyed by the header field names.
        /// </summary>
        public void SetPreviewData(string[,] data)
        {
            SetPreviewDataColumns(data);
            SetPreviewDataRange(data);
        }

        private void SetPreviewDataColumns(string[,] data)
        {
            PreviewDataColumns.Clear();
            for (var i = 0; i < data.GetLength(1); i++)
            {
                // Each header cell has the form "field" + HEADER_SEPERATOR + "header". A cell
                // without the separator makes splitted[1] throw IndexOutOfRangeException.
                var splitted = data[0, i].Split(new string[] { MpTimeSeriesGetData.HEADER_SEPERATOR }, StringSplitOptions.None);
                PreviewDataColumns.Add(new PreviewDataColumn() { FieldName = splitted[0], Header = splitted[1] });
            }
        }

        /// <summary>
        /// Builds one row keyed by the field part of each header cell. A repeated field name makes
        /// dict.Add throw ArgumentException, and a null cell throws on ToString.
        /// </summary>
        private static PreviewDataRow GetPreviewDataRow(string[,] data, int rowIdx)
        {
            var dict = new Dictionary<string, string>();
            for (var col = 0; col < data.GetLength(1); col++)
            {
                var splitted = data[0, col].Split(new string[] { MpTimeSeriesGetData.HEADER_SEPERATOR }, StringSplitOptions.None);
                dict.Add(splitted[0], data[rowIdx, col].ToString());
            }
            return new PreviewDataRow() { SymbolListKeyValues = dict };
        }

        /// <summary>
        /// The first data row is added on its own and the rest in one AddRange. With 4 rows in
        /// data, row 1 is added alone and rows 2 and 3 together. A header-only array leaves the
        /// grid empty.
        /// </summary>
        private void SetPreviewDataRange(string[,] data)
        {
            PreviewData.Clear();
            if (data.GetLength(0) > 1)
                PreviewData.Add(GetPreviewDataRow(data, 1));
            var list = new List<PreviewDataRow>();
            for (var i = 2; i < data.GetLength(0); i++)
            {
                list.Add(GetPreviewDataRow(data, i));
            }
            PreviewData.AddRange(list);
        }

        /// <summary>
        /// Leaves the grid with just the placeholder column and no rows, as the constructor sets it
        /// up.
        /// </summary>
        private void ClearSampleData()
        {
            PreviewDataColumns.Clear();
            PreviewDataColumns.Add(new PreviewDataColumn() { FieldName = MpTimeSeriesGetData.DEFAULT_HEADER_FIELD, Header = MpTimeSeriesGetData.DEFAULT_HEADER_VALUE });
            PreviewData.Clear();
        }
    }
}
