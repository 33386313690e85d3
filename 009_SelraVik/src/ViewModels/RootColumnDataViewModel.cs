/*
 * Feeds the preview panel for a basket row. When a row is chosen and the parent's preview panel is
 * expanded, it clears the columns and sample grid, remembers the row, and queues or runs a
 * preview-data query that is given this view model. UpdateColumns fills the selectable field list,
 * leaving out internal fields. SetPreviewData turns a matrix with one header row into grid columns
 * and rows. Choosing another column reuses the remembered row with a new selected column and
 * queries again.
 */
using DevExpress.Mvvm;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SelraVik.ViewModels
{
    public class RootColumnDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Email and password are read from the parent once, in the constructor.
        /// </summary>
        public RootColumnDataModel Model;
        public MarketplaceCurveViewModel ParentViewModel { get; }
        private RootColumnDataViewModel()
        {
        }
        public RootColumnDataViewModel(MarketplaceCurveViewModel parentViewModel)
        {
            this.ParentViewModel = parentViewModel;
            this.Model = new RootColumnDataModel();
            this.Model.Email = parentViewModel.Model.Email;
            this.Model.Password = parentViewModel.Model.Password;
            this.SymbolColumns = new ObservableCollection<FeedFields>();
            this.PreviewDataColumns = new ObservableCollection<PreviewDataColumn>();
            // The grid starts with the default header column, the same state ClearSampleData
            // restores.
            this.PreviewDataColumns.Add(new PreviewDataColumn
            {
                FieldName = MpTimeSeriesGetData.DEFAULT_HEADER_FIELD,
                Header = MpTimeSeriesGetData.DEFAULT_HEADER_VALUE
            });
            this.PreviewData = new RangeEnabledObservableCollection<PreviewDataRow>();
        }

        private void InitPanel(string symbol)
        {
            ClearColumns();
            ClearSampleData();
        }

        public void ClearPreviewPanel()
        {
            InitPanel("");
        }

        /// <summary>
        /// The last row passed to UpdatePreviewPanel. A null row or a collapsed panel does not
        /// clear it, so the column overload can still query the previous row.
        /// </summary>
        RootPreviewItem SelectedBasketControlRow = null;
        public void UpdatePreviewPanel(RootPreviewItem row, bool asynchronousQuery = true)
        {
            // Clearing happens before the guard, so even a rejected call leaves an empty panel.
            InitPanel("");

            if (row == null || this.ParentViewModel == null || !this.ParentViewModel.CurveExpandPreviewPanel)
            {
                return;
            }
            SelectedBasketControlRow = row;
            GetSampleTSData(row, asynchronousQuery);
        }

        /// <summary>
        /// Needs a remembered row that has columns. It marks the chosen column on that row by
        /// display name and refreshes only the sample data, keeping the column list.
        /// </summary>
        public void UpdatePreviewPanel(FeedFields col, bool asynchronousQuery = true)
        {
            if (col == null || SelectedBasketControlRow == null) { return; }
            if (SelectedBasketControlRow.Columns == null || SelectedBasketControlRow.Columns.Count <= 0) { return; }
            SelectedBasketControlRow.SetSelectedCol(col.fieldDisplayName);
            ClearSampleData();
            GetSampleTSData(SelectedBasketControlRow, asynchronousQuery);
        }

        #region Query
        /// <summary>
        /// Raises the loading flag, then either queues the query or runs it on the calling thread.
        /// </summary>
        private void GetSampleTSData(RootPreviewItem row, bool asynchronousQuery = true)
        {
            IsLoadingTSData = true;
            MpCurveGetPreviewData getData = new MpCurveGetPreviewData(row, this);
            if (asynchronousQuery)
            {
                QueryQueue.getInstance().AddSearch(QueryQueue.MP_CURVE_PREVIEW_GET_DATA, getData);
                return;
            }
            else
            {
                getData.QuerySynchronously();
            }
        }
        #endregion

        public ObservableCollection<FeedFields> SymbolColumns { get; set; }
        public FeedFields SelectedSymbolColumn
        {
            get { return Model.SelectedSymbolColumn; }
            set
            {
                if (Model.SelectedSymbolColumn == value) { return; }
                Model.SelectedSymbolColumn = value;
                RaisePropertyChanged("SelectedSymbolColumn");
            }
        }

        /// <summary>
        /// Clears the list and selection first. Names that are blank, start with mcd_ or @, or
        /// equal inserttimes are skipped, matched after lower-casing. The first remaining column
        /// whose display name equals selected, ignoring case, becomes the selection; otherwise it
        /// stays null.
        /// </summary>
        public void UpdateColumns(List<FeedFields> columns, string selected)
        {
            this.SymbolColumns.Clear();
            SelectedSymbolColumn = null;
            foreach (FeedFields column in columns)
            {
                if (string.IsNullOrWhiteSpace(column.fieldDisplayName))
                {
                    continue;
                }

                // don't display MCD_ and @ fields since they are not for common user
                string COLUMN_DISPLAY_NAME = column.fieldDisplayName.ToLower();
                if (COLUMN_DISPLAY_NAME.StartsWith("mcd_") ||
                    COLUMN_DISPLAY_NAME.StartsWith("@") ||
                    COLUMN_DISPLAY_NAME.Equals("insertTimes".ToLower()) //Additional content we dont need to show the user
                    )
                {
                    continue;
                }

                SymbolColumns.Add(column);
            }

            foreach (FeedFields ff in SymbolColumns)
            {
                if (ff.fieldDisplayName.Equals(selected, StringComparison.CurrentCultureIgnoreCase))
                {
                    SelectedSymbolColumn = ff;
                    return;
                }
            }
        }

        private void ClearColumns()
        {
            this.SymbolColumns.Clear();
        }


        // This data binds the DataGrid that displays the result of the symbol data query.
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
                if (Model.IsLoadingTSData == value) { return; }
                Model.IsLoadingTSData = value;
                RaisePropertyChanged("IsLoadingTSData");
            }
        }

        /// <summary>
        /// Copies the values into a case-insensitive dictionary on each call, so a key Close also
        /// finds CLOSE. A missing key returns null.
        /// </summary>
        public string GetColumnString(string colum, Dictionary<string, string> symbolValues)
        {
            Dictionary<string, string> symbolValueDictionary = new Dictionary<string, string>(symbolValues, StringComparer.OrdinalIgnoreCase);
            string outputValue;
            symbolValueDictionary.TryGetValue(colum, out outputValue);
            return outputValue;
        }

        #region Sample Data
        /// <summary>
        /// Row 0 of the matrix holds cells in field-separator-header form, and each later row holds
        /// values.
        /// </summary>
        public void SetPreviewData(string[,] data)
        {
            SetPreviewDataColumns(data);
            SetPreviewDataRange(data);
        }

        private void SetPreviewDataColumns(string[,] data)
        {
            this.PreviewDataColumns.Clear();
            if (data == null) { return; }
            // A column is kept only if its cell has a separator, a row is remembered, and its
            // header is the default header, the date header, the row's symbol function data or its
            // selected column text. The default column added by ClearSampleData is removed first,
            // so it appears only if the data includes it.
            for (int i = 0; i < data.GetLength(1); i++)
            {
                // do not need to add serial/feed column since they are added manually
                string[] fieldAndHeader = data[0, i].Split(new string[] { MpTimeSeriesGetData.HEADER_SEPERATOR }, StringSplitOptions.None);
                if (fieldAndHeader.Length >= 2 && SelectedBasketControlRow != null)
                {
                    string header = fieldAndHeader[1];
                    //Specific columns we should see are Date/SYMBOL_CODE/* NOTE: SYMBOL_CODE has been renamed in another function, which means we will not show it here
                    if (header.Equals(MpCurveGetPreviewData.DEFAULT_HEADER_VALUE, StringComparison.CurrentCultureIgnoreCase) ||
                        header.Equals(MpCurveGetPreviewData.HEADER_DATE, StringComparison.CurrentCultureIgnoreCase) ||
                        header.Equals(SelectedBasketControlRow.BasketRowSymbolFunctionData, StringComparison.CurrentCultureIgnoreCase) ||
                        header.Equals(SelectedBasketControlRow.SelectedColumnText, StringComparison.CurrentCultureIgnoreCase)
                        )
                    {
                        this.PreviewDataColumns.Add(new PreviewDataColumn
                        {
                            FieldName = fieldAndHeader[0],
                            Header = header
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Maps the field part of each header cell to that row's value. Two columns with the same
        /// field part would make Dictionary.Add throw.
        /// </summary>
        private static PreviewDataRow GetPreviewDataRow(string[,] data, int rowIdx)
        {
            Dictionary<string, string> symbolListKeyValue = new Dictionary<string, string>();
            for (int colIdx = 0; colIdx < data.GetLength(1); colIdx++)
            {
                string[] fieldAndHeader = data[0, colIdx].Split(new string[] { MpTimeSeriesGetData.HEADER_SEPERATOR }, StringSplitOptions.None);
                symbolListKeyValue.Add(fieldAndHeader[0], data[rowIdx, colIdx].ToString());
            }
            
            return new PreviewDataRow() { SymbolListKeyValues = symbolListKeyValue };
        }

        /// <summary>
        /// Row 1 is added on its own, then rows 2 and later are added in one AddRange batch. A
        /// matrix with only the header row adds nothing. A four-row matrix adds row 1, then rows 2
        /// and 3 together.
        /// </summary>
        private void SetPreviewDataRange(string[,] data)
        {
            this.PreviewData.Clear();
            if (data == null) { return; }
            if (data.GetLength(0) > 1) //Need at least one data row, though data.Len(0) should be two
            {
                //Hack: The first row is supposed to contain the most recent value, but it is typically out by one
                PreviewData.Add(GetPreviewDataRow(data, 1));
            }

            List<PreviewDataRow> hackyPreviewData = new List<PreviewDataRow>();
            for (int i = 2; i < data.GetLength(0); i++)
            {
                hackyPreviewData.Add(GetPreviewDataRow(data, i));
            }
            PreviewData.AddRange(hackyPreviewData);
        }

        /// <summary>
        /// Restores the single default column and empties the rows.
        /// </summary>
        private void ClearSampleData()
        {
            this.PreviewDataColumns.Clear();
            this.PreviewDataColumns.Add(new PreviewDataColumn
            {
                FieldName = MpTimeSeriesGetData.DEFAULT_HEADER_FIELD,
                Header = MpTimeSeriesGetData.DEFAULT_HEADER_VALUE
            });
            this.PreviewData.Clear();
        }
        #endregion
    }
}
