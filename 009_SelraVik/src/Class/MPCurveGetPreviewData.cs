/*
 * Loads a short preview of time-series data for one basket row and pushes its columns and sample
 * values to a RootColumnDataViewModel. The constructor flattens the row together with any formula
 * rows it refers to. It also builds an MpCurveRequest that is given the same date options, report
 * options and result created here. Query then runs three steps in order: find the last curve date
 * and set the date window, load default columns for a non-formula row, and fetch sample data into
 * result. UpdateResults turns result into a table, cuts it to a few days, formats the dates and
 * prepends a header row for the view model.
 */
using TORNERO.MarketPlace;
using MIMICShared;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelraVik.Class
{
    public class MpCurveGetPreviewData : QueryBase
    {
        #region Methods

        /// <summary>
        /// Number of days before the last curve date at which the fetch window starts: 365 for
        /// daily-style step types, 7 for intraday ones.
        /// </summary>
        private static readonly int EXCEED_DAILY_REQUEST_DAYS = 365;
        private static readonly int EXCEED_HOURLY_REQUEST_DAYS = 7;

        /// <summary>
        /// Number of distinct days kept in the preview table: 5 for daily data, 2 for intraday
        /// data.
        /// </summary>
        private static readonly int DAILY_RESULT_DAYS = 5;
        private static readonly int HOURLY_RESULT_DAYS = 2;

        /// <summary>
        /// Separates each header cell's GUID from its label, as in "&lt;guid&gt;}]Date".
        /// </summary>
        public static readonly string HEADER_SEPERATOR = "}]";
        private static readonly string NO_DATA_ERROR_MESSAGE = "No data to display";
        public static readonly string HEADER_DATE = "Date";
        public static readonly string DEFAULT_HEADER_VALUE = "Sample Data";

        private Models.CurveDateOptions _dateOpt;
        public Models.CurveDateOptions dateOpt
        {
            get { return _dateOpt; }
            set { _dateOpt = value; }
        }

        private Models.ReportOptions _reportOpt;
        public Models.ReportOptions reportOpt
        {
            get { return _reportOpt; }
            set { _reportOpt = value; }
        }

        private MpCurveRequest _request;
        public MpCurveRequest request
        {
            get { return _request; }
            set { _request = value; }
        }

        private MpCurveResult _result;
        public MpCurveResult result
        {
            get { return _result; }
            set { _result = value; }
        }
        #endregion

        #region Privates
        private RootPreviewItem previewItem;
        private RootColumnDataViewModel vm;
        /// <summary>
        /// Set by the date span step of Query and read later by TruncateDataArray; it stays false
        /// when that step is skipped for insert-times or meta columns.
        /// </summary>
        private bool isIntraday = false;

        private string Email = "";
        private string Password = "";
        #endregion

        #region Constructor

        private MpCurveGetPreviewData() { }

        /// <summary>
        /// vm must be non-null: its Model supplies the credentials here, and its ParentViewModel
        /// supplies the step type and curve method in GetMpCurveRequest.
        /// </summary>
        public MpCurveGetPreviewData(
            RootPreviewItem item,
            RootColumnDataViewModel vm
            )
            : base(false, true, null)
        {
            this.vm = vm;
            this.Email = vm.Model.Email;
            this.Password = vm.Model.Password;

            previewItem = item;
            dateOpt = new CurveDateOptions();
            reportOpt = new ReportOptions();

            result = new MpCurveResult(reportOpt, dateOpt);

            //expand preview formula row for upper formulaBuilderControl
            var pitems = ExpandFormulaRowWithReferedItems(item, 0);
            // Uses the flattened list, so rows a formula refers to come before the formula row
            // itself.
            result.previewItems = new PreviewItemAssembly(pitems, dateOpt.NumOfDates4Cs);
            result.isRefresh = false;

            // Must run after result is created, because request.result is taken from it.
            GetMpCurveRequest(pitems);
        }
        #endregion

        #region Overrides
        public void GetMpCurveRequest(List<RootPreviewItem> items)
        {
            request = new MpCurveRequest();
            // The step type is read once here; the intraday choice, the fetch window and the date
            // format in the preview all depend on it.
            request.StepType = vm.ParentViewModel.StepTypes.GetSelectedOptionValue();
            request.CurveMethod = vm.ParentViewModel.GetCurveMethod();
            request.prviewItems = items;
            request.dateOpt = dateOpt;
            request.reportOpt = reportOpt;
            request.result = result;
        }

        /// <summary>
        /// GetDateSpanbySymbol writes the from and to dates into dateOpt, the object also given to
        /// request, before GetTimeSeriesSampleData fetches anything.
        /// </summary>
        protected override void Query()
        {
            if (previewItem == null)
            {
                return;
            }

            var marketPlaceSecurity = new SecurityRequest(Email, Password);

            GetDateSpanbySymbol(previewItem, marketPlaceSecurity);
            GetTimeSeriesColumns(previewItem);
            GetTimeSeriesSampleData(marketPlaceSecurity);
        }

        /// <summary>
        /// Get the flattered formula rows with all refered items. The refered items would be put always ahead of parent formula row.
        /// </summary>
        private List<RootPreviewItem> ExpandFormulaRowWithReferedItems(RootPreviewItem item, int recursionCounter = 0)
        {
            // The counter measures nesting depth, since it is passed by value. Formula references
            // nested more than 1000 levels deep, a reference cycle for example, throw
            // OverflowException.
            recursionCounter += 1;
            if (recursionCounter > 1000)
                throw new OverflowException("Recursion overflow ExpandFormulaRowWithReferedItems.");

            List<RootPreviewItem> result = new List<RootPreviewItem>();

            if (!item.BasketRowIsFunction)
            {
                result.Add(item);
                return result;
            }

            // Example: formula F with tokens A (plain) and G, where G is a formula referring to B,
            // yields [A, B, G, F].
            foreach (var tok in item.BasketRowSymbolizedFormulaTokens)
            {
                // Tokens not bound to a RootPreviewItem are skipped.
                var row = tok.BasketControlRow as RootPreviewItem;
                if (row != null)
                {
                    if (row.BasketRowIsFunction)
                    {
                        result.AddRange(ExpandFormulaRowWithReferedItems(row, recursionCounter));
                    }
                    else
                    {
                        result.Add(row);
                    }
                }
            }

            // The formula row goes last. A row referred to twice appears twice, because nothing
            // removes duplicates.
            result.Add(item);
            return result;
        }

        private void GetDateSpanbySymbol(RootPreviewItem row, SecurityRequest marketPlaceSecurity)
        {
            // With insert-times or meta columns selected, no window is set and dateOpt keeps its
            // defaults.
            if(previewItem.SelectedInserTimesCol() || previewItem.SelectedMetaCol())
            {
                return;
            }

            MpCurveJSGetLastCurveDate get = new MpCurveJSGetLastCurveDate(request, result, marketPlaceSecurity, false);
            get.Query();
            // The row's last curve date becomes the end of the window.
            var rangeEnd = get.GetLastCurveDate(row);
            GetDateSpanbySymbol(rangeEnd);
        }

        private void GetTimeSeriesColumns(RootPreviewItem row)
        {
            if (row.BasketRowIsFunction)
            {
                return;
            }

            // Columns are loaded only for rows with no selected columns. If the feed returns a
            // null or empty list, the row is left unchanged.
            if (row.SelectedColumns == null || row.SelectedColumns.Count <= 0)
            {
                var mpTSGetColumns = new MpTimeSeriesGetColumns(row.FeedName, this.Email, this.Password);
                // Runs synchronously so the row has its default column before the sample data
                // fetch that follows in Query.
                mpTSGetColumns.QuerySynchronously();

                List<FeedFields> cols = mpTSGetColumns.GetColsMetaCols(row.FeedName);
                if (cols == null || cols.Count == 0)
                {
                    return;
                }

                row.Columns = cols;
                row.SetDefaultSelectedCol();
            }
        }

        private void GetTimeSeriesSampleData(SecurityRequest marketPlaceSecurity)
        {
            // Same guard as the date span step, so no sample data is fetched for insert-times or
            // meta columns.
            if(previewItem.SelectedInserTimesCol() || previewItem.SelectedMetaCol())
            {
                return;
            }

            MpCurveJSGetSingleRoot single = new MpCurveJSGetSingleRoot(request, result, marketPlaceSecurity, false);
            single.Query();
        }

        #endregion

        #region Tools
        private void GetDateSpanbySymbol(string dateRangeEnd)
        {
            // Step types at indexes 0 and 3 count as intraday. With an end date D, an intraday
            // window runs from D minus 7 days to D, and a daily one from D minus 365 days.
            if (request.StepType.Equals(MpCurve.StepTypes[0], StringComparison.CurrentCultureIgnoreCase) || request.StepType.Equals(MpCurve.StepTypes[3], StringComparison.CurrentCultureIgnoreCase))
            {
                isIntraday = true;
                SetDateSpan(dateOpt, dateRangeEnd, -1 * EXCEED_HOURLY_REQUEST_DAYS);
            }
            else
            {
                isIntraday = false;
                SetDateSpan(dateOpt, dateRangeEnd, -1 * EXCEED_DAILY_REQUEST_DAYS);
            }
        }

        private static void SetDateSpan(CurveDateOptions dateOpt, string endDateStr, int days)
        {
            // When the end date is blank or cannot be parsed, today is used.
            DateTime endDate = DateTime.Today;
            if (!string.IsNullOrWhiteSpace(endDateStr))
            {
                // On failure TryParse leaves endDate at DateTime.MinValue, and adding negative
                // days to that throws. Resetting to today avoids this.
                if (!DateTime.TryParse(endDateStr, out endDate))
                {
                    endDate = DateTime.Today;
                }
            }
            
            var startDate = endDate.AddDays(days);
            dateOpt.ToDateTime = endDate;
            dateOpt.FromDateTime = startDate;
        }

        protected override void UpdateResults()
        {
            if (previewItem == null)
            {
                return;
            }

            // Columns are refreshed before data, and each step catches its own errors.
            UpdateColumnsPreview();
            UpdateDataPreview();
        }

        private void UpdateColumnsPreview()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(previewItem.FeedName))
                {
                    return;
                }

                if (previewItem.Columns == null || previewItem.Columns.Count <= 0)
                {
                    return;
                }

                vm.UpdateColumns(previewItem.Columns, previewItem.SelectedColumnText);
            }
            catch(Exception e)
            {
                Helper.LogError(string.Format("Failed to set Columns results, {0}", e.Message));
            }
        }

        private void UpdateDataPreview()
        {
            try
            {
                if (previewItem == null || result == null)
                {
                    return;
                }

                var builder = new MpCurveFormulaBuilder(dateOpt, reportOpt, request.CurveMethod, request.StepType);
                var retreieve = new PlotCurve(result, builder, true);

                // The next steps run in order: truncation reads the dates in column 0 before
                // AdjustDateFormat turns DateTime values into strings.
                var grossData = retreieve.GetGrossData();

                grossData = TruncateDataArray(grossData);
                grossData = AdjustDateFormat(grossData, request.StepType);

                var preview = PrepareData(grossData);

                vm.SetPreviewData(preview);
                return;
            }
            catch(Exception e)
            {
                Helper.LogError(string.Format("Failed to set PreviewData results, {0}", e.Message));
            }
            finally
            {
                // Clears the loading flag after success, after the early return and after a
                // failure.
                vm.IsLoadingTSData = false;
            }

        }

        private object[,] TruncateDataArray(object[,] data)
        {
            // Arrays of two rows or fewer are returned unchanged.
            if (data == null || data.GetLength(0) <= 2)
            {
                return data;
            }

            int days_cnt = DAILY_RESULT_DAYS;
            if (isIntraday)
            {
                days_cnt = HOURLY_RESULT_DAYS;
            }

            HashSet<string> daySet = new HashSet<string>();
            // Row 0 is always kept and never counted; counting starts at row 1.
            int index = 1;
            for (; index < data.GetLength(0); index++)
            {
                var day_obj = data[index, 0];
                if (day_obj == null)
                {
                    continue;
                }

                var day_str = day_obj.ToString();
                if (string.IsNullOrWhiteSpace(day_str))
                {
                    continue;
                }

                DateTime day_dt = DateTime.Today;
                if (!DateTime.TryParse(day_str, out day_dt))
                {
                    continue;
                }

                daySet.Add(day_dt.ToString("yyyy-MM-dd"));
                // Stops at the first row of a new day once days_cnt days are held. For daily data
                // that row opens the 6th day, so it and everything after it are dropped.
                if (daySet.Count > days_cnt)
                {
                    break;
                }
            }

            // index is the number of rows kept. If the loop never breaks, it equals the full
            // length and every row is copied. Rows with empty or unparsable first cells inside the
            // range are kept.
            var truc_data = new object[index, data.GetLength(1)];
            for (int i = 0; i < index; i++)
            {
                for (int j = 0; j < data.GetLength(1); j++)
                {
                    truc_data[i, j] = data[i, j];
                }
            }

            return truc_data;
        }

        /// <summary>
        /// Changes only column 0, row 0 included, and works in place on the given array. Cells that
        /// are not boxed DateTime values, such as strings, stay as they are.
        /// </summary>
        private object[,] AdjustDateFormat(object[,] data, string StepType)
        {
            if (data == null || data.GetLength(0) <= 1 || data.GetLength(1) <= 0)
            {
                return data;
            }

            if (string.IsNullOrWhiteSpace(StepType))
            {
                return data;
            }

            string format = PlotCurve.GetFormat(StepType);

            for (int i = 0; i < data.GetLength(0); i++)
            {
                var obj = data[i, 0];
                if(obj == null)
                {
                    continue;
                }

                var date_obj = obj as DateTime?;
                if (date_obj != null)
                {
                    if (date_obj.HasValue)
                    {
                        var date = date_obj.Value;
                        data[i, 0] = date.ToString(format);
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// The output has one more row than the input, for the headers; for example, 3x2 data
        /// becomes a 4x2 table.
        /// </summary>
        private string[,] PrepareData(object[,] data)
        {
            if (data == null || data.GetLength(0) <= 1 || data.GetLength(1) <= 0)
            {
                var guid = Guid.NewGuid();
                var attachedGuid = guid.ToString();
                // With no data, the result is a 2x1 table: a "Sample Data" header and the no-data
                // message.
                string[,] emptyDataWithHeader = new string[2, 1] { { attachedGuid + HEADER_SEPERATOR + DEFAULT_HEADER_VALUE }, { NO_DATA_ERROR_MESSAGE } };
                return emptyDataWithHeader;
            }

            var preparedData = new string[data.GetLength(0) + 1, data.GetLength(1)];

            for (int j = 0; j < data.GetLength(1); j++)
            {
                var guid = Guid.NewGuid();
                var attachedGuid = guid.ToString();
                if (j == 0)
                {
                    // Column 0 is labelled Date. Column j maps to request.prviewItems[j - 1]:
                    // formula rows use their function text and other rows their selected column
                    // text.
                    preparedData[0, j] = attachedGuid + HEADER_SEPERATOR + HEADER_DATE;
                    continue;
                }
                else if (request != null && (j - 1) < request.prviewItems.Count)
                {
                    var row = request.prviewItems[j - 1];
                    if (row.BasketRowIsFunction)
                    {
                        preparedData[0, j] = attachedGuid + HEADER_SEPERATOR + row.BasketRowSymbolFunctionData;
                        continue;
                    }
                    else
                    {
                        preparedData[0, j] = attachedGuid + HEADER_SEPERATOR + row.SelectedColumnText;
                        continue;
                    }
                }
                else
                {
                    // Columns beyond the number of preview items get a header of only "<guid>}]".
                    preparedData[0, j] = attachedGuid + HEADER_SEPERATOR;
                }
            }

            for (int i = 0; i < data.GetLength(0); i++)
            {
                for (int j = 0; j < data.GetLength(1); j++)
                {
                    var guid = Guid.NewGuid();
                    var attachedGuid = guid.ToString();
                    // Null cells become "", and every other cell becomes its ToString text.
                    if (data[i, j] == null)
                    {
                        preparedData[i + 1, j] = "";
                        continue;
                    }

                    preparedData[i + 1, j] = data[i, j].ToString();
                }
            }

            return preparedData;
        }
        #endregion
    }
}
