/*
 * Turns a curve query result into a spreadsheet block made of a merged date axis, three parallel
 * header lines (feed, symbol, column label), a date header line and a value matrix whose first
 * column holds the dates. The public constructor does all the shaping at once. It collects and
 * sorts every distinct date across the result rows, aligns each row to that axis, drops all-empty
 * columns and transposes the columns into a matrix. It then converts times to local clock values,
 * optionally folds intraday rows into wider rows, and optionally reverses the row order.
 * DisplayResults writes the headers and the matrix horizontally or vertically from an anchor cell,
 * directly or as a queued Excel macro on refresh, and passes the addresses of the written header
 * ranges to the formula builder. The header lists and the matrix are shared by these steps and
 * must stay aligned column for column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using NetOffice.ExcelApi;
using Worksheet = NetOffice.ExcelApi.Worksheet;
using Utilities;
using Newtonsoft.Json;
using MIMICShared;
using SelraVik.Services;
using SelraVik.Models;
using ExcelDna.Integration;

namespace SelraVik.Class
{
    /// <summary>
    /// All data shaping happens in the constructor. Afterwards the instance only reads its lists
    /// and matrix when writing, and each write also updates the builder's offset references.
    /// </summary>
    public class PlotCurve
    {
        /// <summary>
        /// GrossFeeds, GrossSymbols and GrossCols are parallel. Every header step adds exactly one
        /// entry to each, so index k in all three describes the same output column.
        /// </summary>
        private List<string> GrossFeeds = new List<string>();
        private List<string> GrossSymbols = new List<string>();
        private List<string> GrossCols = new List<string>();
        /// <summary>
        /// Header line for the dates: one leading "Contract" label, then one entry per data column.
        /// Once any row has been processed it is therefore one entry longer than the three lists
        /// above.
        /// </summary>
        private List<object> GrossDates = new List<object>();
        /// <summary>
        /// Merged date axis filled by MergeDate. It holds every distinct date from any row, sorted,
        /// and BuildData aligns every row against it.
        /// </summary>
        private List<object> GrossDatesCol = new List<object>();

        /// <summary>
        /// Excel number formats chosen by GetFormat and applied to the matrix date cells by
        /// SetRangeColumnFormat.
        /// </summary>
        public static readonly string MONTHLY_DATE_COLUMN_FORMAT = "MMM-yy";
        public static readonly string DAILY_DATE_COLUMN_FORMAT = "dd-MMM-yy";
        public static readonly string HOURLY_DATE_COLUMN_FORMAT = "dd-MMM-yy HH:mm:ss";
        public static readonly string YEAR_COLUMN_FORMAT = "yyyy";

        /// <summary>
        /// Source of the rows, the report and date options, the refresh flag and the error message
        /// written as a cell comment.
        /// </summary>
        MpCurveResult result;

        PreviewItemAssembly previewItems;

        /// <summary>
        /// Value matrix indexed [date row, column]. Column 0 holds the dates and later columns hold
        /// the data in the same order as the header lists. It is null when FormGrossData has
        /// nothing to place or fails.
        /// </summary>
        private object[,] GrossData = null;
        /// <summary>
        /// Supplies the step type, receives the written header range addresses and builds the
        /// formula stored in the anchor cell.
        /// </summary>
        private MpCurveFormulaBuilder builder;
        protected StepTypeEnum stepType = StepTypeEnum.Monthly;

        private PlotCurve()
        { }

        /// <summary>
        /// constructor PlotCurve.
        /// </summary>
        /// <param name="result">MpCurveResult object</param>
        /// <param name="builder">MpCurveFormulaBuilder object</param>
        /// <param name="isPreview">isPreview flag</param>
        public PlotCurve(MpCurveResult result, MpCurveFormulaBuilder builder, bool isPreview = false)
        {
            this.result = result;
            this.previewItems = result.previewItems;
            this.builder = builder;
            // builder.StepType is read as text and parsed into the enum, with the current Monthly
            // value passed as the starting value.
            stepType = EnumUtil.Parse(stepType, builder.StepType);

            // MergeDate must run first, because BuildData pads every row against GrossDatesCol and
            // only MergeDate fills that list.
            MergeDate();
            BuildData(isPreview);
        }

        /// <summary>
        /// Type of period. (Monthly contracts, Quarterly Contracts etc ...)
        /// </summary>
        public StepTypeEnum StepType
        {
            get
            {
                return stepType;
            }
        }

        private void MergeDate()
        {
            // A set, so a date present in several rows appears only once on the axis.
            HashSet<object> dates = new HashSet<object>();
            foreach (PreviewItemFeedGroup feedGroup in this.previewItems.groups)
            {
                foreach (PreviewItemRootGroup rootGroup in feedGroup.groups)
                {
                    foreach (RootPreviewItem rootPreviewItem in rootGroup.items)
                    {
                        MpCurveResultKey key = new MpCurveResultKey(rootPreviewItem);
                        // The stored result is cloned, so nothing done to the row here or in
                        // BuildData changes it.
                        MpCurveResultDataObj row = result.GetResults(key).Clone() as MpCurveResultDataObj;
                        if (row != null && row.colDates != null)
                        {
                            foreach (object dateO in row.colDates)
                            {
                                DateTimeOffset? tmpDate = dateO as DateTimeOffset?;
                                // Non-DateTimeOffset entries are kept only when their text is not
                                // blank, so null and empty cells never enter the axis.
                                if (tmpDate.HasValue)
                                {
                                    dates.Add(tmpDate.Value);
                                }
                                else if (dateO != null && !string.IsNullOrWhiteSpace(dateO.ToString()))
                                {
                                    dates.Add(dateO);
                                }
                            }
                        }
                    }
                }
            }

            GrossDatesCol.Clear();
            GrossDatesCol = new List<object>(dates);
            // With DateTimeOffset values the default sort gives ascending chronological order.
            // ReverseIfNeeded flips the final matrix later when descending order is requested.
            GrossDatesCol.Sort();

            // Only biannual and seasonal axes become text labels; every other step keeps the date
            // values.
            if (IfNeedFormatDateString())
            {
                GrossDatesCol = FormateDateColumn(GrossDatesCol);
            }
        }

        private void BuildData(bool isPreview = false)
        {
            List<List<object>> grossData = new List<List<object>>();
            // When true, a non-preview build drops the rows whose formula reference is not
            // visible.
            var areThereHiddenColumns = this.result.containsFormulaReferenceHiddenColumn;
            // Only the first kept row contributes its date column, so the matrix has a single date
            // column at index 0.
            bool firstColumn = true;

            foreach (PreviewItemFeedGroup feedGroup in this.previewItems.groups)
            {
                foreach (PreviewItemRootGroup rootGroup in feedGroup.groups)
                {
                    foreach (RootPreviewItem rootPreviewItem in rootGroup.items)
                    {
                        MpCurveResultKey key = new MpCurveResultKey(rootPreviewItem);
                        MpCurveResultDataObj row = result.GetResults(key).Clone() as MpCurveResultDataObj;
                        if (row != null)
                        {
                            // The cloned row is reordered in place according to
                            // SortTransactionDatesAscending before any padding happens.
                            row.ReverseTransDatesIfNeeded(this.result.reportOpt.SortTransactionDatesAscending);
                            // The skip happens before any header or data is added, so a hidden row
                            // leaves no entry in the lists or the matrix.
                            if (!isPreview && areThereHiddenColumns && !rootPreviewItem.BasketRowIsFormulaReferenceVisible)
                                continue;

                            if (!rootGroup.IncludeInsertTimes)
                            {
                                row.RemoveInsertTimeData();
                            }

                            // Aligns the row's columns to the merged axis from MergeDate, passing
                            // the DisplayNaNs option through.
                            row.UpdateWithFullDates(GrossDatesCol, result.reportOpt.DisplayNaNs);
                            // Drops all-empty data columns after alignment, pruning row.dates at
                            // the same indices. The header loop below therefore sees only the kept
                            // columns.
                            RemoveFullEmptyColumn(row);

                            if (firstColumn)
                            {
                                //Adding 'Contracts' title and dates
                                var contractsLabel = "Contract";
                                GrossDates.Add(contractsLabel);
                                // row.colDates becomes column 0 of the matrix, and "Contract"
                                // heads it in the date header line.
                                grossData.Add(row.colDates);
                            }
                            firstColumn = false;

                            //Adding Columns Data
                            grossData.AddRange(row.colDatas);

                            // Adds one header entry per kept column: index 0 gets the full item
                            // header, index 1 gets the insert-time header when the group includes
                            // insert times, and any later column gets blanks. Each list thus grows
                            // by exactly row.dates.Count. For example, a row with three kept
                            // columns and insert times adds the full header, "insertTimes" and a
                            // blank.
                            for (int i = 0; i < row.dates.Count; i++)
                            {
                                if (i == 0)
                                { // Add Header Column Info Only first time
                                    AddColumnHeader(rootPreviewItem, isPreview, this.previewItems.ContainsFormulas(), this.result.containsFormulaReferenceHiddenColumn, this.GrossFeeds, this.GrossSymbols, this.GrossCols);
                                }
                                else if (i == 1 && rootGroup.IncludeInsertTimes)
                                {
                                    GrossFeeds.Add(rootPreviewItem.FeedName);
                                    GrossSymbols.Add(rootPreviewItem.KeyValueStr);
                                    GrossCols.Add("insertTimes");
                                }
                                else
                                { // Repeated Item Data, Fill with empty
                                    GrossFeeds.Add(""); GrossSymbols.Add(""); GrossCols.Add("");
                                }

                                if (i < row.dates.Count)
                                {
                                    GrossDates.Add(row.dates[i]);
                                }
                                else
                                {
                                    GrossDates.Add("");
                                }
                            }
                        }
                    }
                }
            }

            // FormGrossData turns the list of columns into a [date row, column] matrix.
            this.GrossData = FormGrossData(grossData);
            // This order matters. ConvertUTCDateTimeOffset2Local acts only on DateTimeOffset
            // values, so it has to run before ConvertDateTimeOffset2DateTime replaces them. The
            // hourly expansion reads column 0 before that replacement too. Reversal comes last so
            // it acts on the final set of rows.
            ConvertUTCDateTimeOffset2Local(GrossData);

            ExpandHourlyTableIfNeeded();
            ConvertDateTimeOffset2DateTime(GrossData);
            GrossData = ReverseIfNeeded(GrossData);
        }

        /// <summary>
        /// Parses each entry from its text with DateTime.TryParse and passes it to
        /// FormatDateString. Null, blank or unparseable entries become "", so the list keeps its
        /// length and positions.
        /// </summary>
        protected List<object> FormateDateColumn(List<object> colDates)
        {
            List<object> formatedDateColumn = new List<object>();
            foreach (object dateObj in colDates)
            {
                if (dateObj == null || string.IsNullOrWhiteSpace(dateObj.ToString()))
                {
                    formatedDateColumn.Add("");
                }
                else
                {
                    DateTime date = DateTime.Now;
                    if (DateTime.TryParse(dateObj.ToString(), out date))
                    {
                        formatedDateColumn.Add(FormatDateString(date));
                    }
                    else
                    {
                        formatedDateColumn.Add("");
                    }
                }
            }

            return formatedDateColumn;
        }

        /// <summary>
        /// True only for Biannual and Seasonal steps, the two for which MergeDate replaces the axis
        /// with text labels.
        /// </summary>
        private bool IfNeedFormatDateString()
        {
            StepTypeEnum stepType = StepTypeEnum.Monthly;
            stepType = EnumUtil.Parse(stepType, StepType.ToString());

            return stepType == StepTypeEnum.Biannual ||
                stepType == StepTypeEnum.Seasonal;
        }

        /// <summary>
        /// Returns the DateTime unchanged for every step except biannual and seasonal, which become
        /// quarter or season labels.
        /// </summary>
        private object FormatDateString(DateTime date)
        {
            StepTypeEnum stepType = StepTypeEnum.Monthly;
            stepType = EnumUtil.Parse(stepType, this.stepType.ToString());

            // Periodic report dates
            if (stepType != StepTypeEnum.Biannual &&
                stepType != StepTypeEnum.Seasonal)
            {
                return date;
            }

            string result = string.Empty;
            int month = date.Month;
            if (stepType == StepTypeEnum.Biannual)
            {
                // Integer division sets the number. Month 1 gives 1/3+1 = 1 and month 7 gives
                // 7/3+1 = 3, so a July date yields "Q3-" followed by its year.
                int quarterToDisplay = month / 3 + 1;
                result = string.Format("Q{0}-{1}", quarterToDisplay, date.Year);
            }
            else if (stepType == StepTypeEnum.Seasonal)
            {
                // Only month 4 counts as summer. Every other month, October included, yields
                // "Winter-" followed by the year.
                result = (month == 4 ? "Summer-" : "Winter-") + date.Year.ToString();
            }
            else
            {
                return date;
            }

            return result;
        }

        /// <summary>
        /// Works on column 0 only, where the dates sit. Each DateTimeOffset is moved to the
        /// machine's local offset while keeping the same instant. A null matrix is ignored.
        /// </summary>
        private void ConvertUTCDateTimeOffset2Local(object[,] data)
        {
            if (null == data)
            {
                return;
            }

            var height = data.GetLength(0);

            for (int i = 0; i < height; i++)
            {
                DateTimeOffset? UTCTime = data[i, 0] as DateTimeOffset?;
                if (UTCTime.HasValue)
                {
                    DateTimeOffset localTime = UTCTime.Value.ToLocalTime();
                    data[i, 0] = localTime;
                }
            }
        }

        /// <summary>
        /// Acts on column 0 values that are still DateTimeOffset after the hourly expansion.
        /// </summary>
        private void ConvertDateTimeOffset2DateTime(object[,] data)
        {
            if (null == data)
            {
                return;
            }

            var height = data.GetLength(0);

            for (int i = 0; i < height; i++)
            {
                DateTimeOffset? tmpTime = data[i, 0] as DateTimeOffset?;
                if (tmpTime.HasValue)
                {
                    // DateTimeOffset.DateTime drops the offset, so Excel receives a plain
                    // date-time showing the local clock time set by
                    // ConvertUTCDateTimeOffset2Local.
                    DateTime localTime = tmpTime.Value.DateTime;
                    data[i, 0] = localTime;
                }
            }
        }

        /// <summary>
        /// Adds exactly one entry to each of the three lists whichever branch runs. In a
        /// non-preview build with hidden formula reference columns, function rows take their header
        /// from the resolved reference info, and other rows use the symbol function data and
        /// "letter|selected column". Otherwise the row uses its feed, key value and
        /// BuildColumnHeader.
        /// </summary>
        public static void AddColumnHeader(RootPreviewItem item,
            bool isPreview, bool containsFormulas, bool containsFormulaReferenceHiddenColumn,
            List<string> grossFeeds, List<string> grossSymbols, List<string> grossCols)
        {
            if (!isPreview && containsFormulaReferenceHiddenColumn)
            {
                if (item.BasketRowIsFunction)
                {
                    CreateFormulaHeaderData(item, containsFormulaReferenceHiddenColumn, grossFeeds, grossSymbols, grossCols);
                }
                else
                { // another feed
                    grossFeeds.Add(item.FeedName);
                    grossSymbols.Add(item.BasketRowSymbolFunctionData);
                    grossCols.Add(item.BasketRowFunctionLetter + "|" + item.SelectedColumnText);
                }
            }
            else
            { // No Formulas
                grossFeeds.Add(item.FeedName);
                grossSymbols.Add(item.KeyValueStr);

                grossCols.Add(BuildColumnHeader(item, containsFormulas));
            }
        }

        /// <summary>
        /// Its only caller is AddColumnHeader, and only when containsFormulaReferenceHiddenColumn
        /// is true, so feed, symbol and conversion always come from the combined reference info
        /// tuple. The column text is "letter=data", with "|conversion" appended only when the
        /// conversion is non-blank; letter A, data X and conversion C give "A=X|C".
        /// </summary>
        private static void CreateFormulaHeaderData(RootPreviewItem item, bool containsFormulaReferenceHiddenColumn, List<string> grossFeeds, List<string> grossSymbols, List<string> grossCols)
        {
            var feedName = "";
            var symbol = "";
            var conversion = "";
            if (containsFormulaReferenceHiddenColumn)
            {
                var result = ExcelDataService.CombineOutputFormulaReferenceInfo(item.BasketRowFormulaReferenceInfo);
                feedName = result.Item1;
                symbol = result.Item2;
                conversion = result.Item3;
            }

            var formula = new FeedFields
            {
                fieldName = string.IsNullOrWhiteSpace(conversion)
                        ? item.BasketRowSymbolFunctionData
                        : item.BasketRowSymbolFunctionData + "|" + conversion,
                FunctionLetter = item.BasketRowFunctionLetter
            };
            grossFeeds.Add(feedName);
            grossSymbols.Add(symbol);
            grossCols.Add(formula.FunctionLetter + "=" + formula.fieldName);
        }

        /// <summary>
        /// Picks the base label by item kind, then appends currency and unit through
        /// AppendConversionInfo with default time averaging. A function row with letter B gives
        /// "B|" plus its function data. A plain column in a report with formulas gives "B|" plus
        /// the selected column text. Without formulas the label is just the selected column text.
        /// </summary>
        public static string BuildColumnHeader(RootPreviewItem item, bool containsFormulas)
        {
            StringBuilder result = new StringBuilder();
            if (item.BasketRowIsFunction)
            {
                 result.Append(item.BasketRowFunctionLetter).Append("|").Append(item.BasketRowSymbolFunctionData);
            }
            else if (containsFormulas)
            {
                result.Append(item.BasketRowFunctionLetter).Append("|").Append(item.SelectedColumnText);
            }
            else
            {
                result.Append(item.SelectedColumnText);
            }

            return ExcelDataService.AppendConversionInfo(result, TimeAverageUnit.Default, item.GetHeaderCurrency(), item.GetHeaderUnit());
        }

        /// <summary>
        /// Returns the field itself, so changes made by the caller affect this instance.
        /// </summary>
        public object[,] GetGrossData()
        {
            return GrossData;
        }

        /// <summary>
        /// Runs only when the hourly table option is set. The frequency is detected from the
        /// current matrix. The header and the data are expanded with the same hoursPerDay value,
        /// which keeps header positions aligned with data columns.
        /// </summary>
        private void ExpandHourlyTableIfNeeded()
        {
            if (!result.dateOpt.HourlyTable)
            {
                return;
            }

            var frequency = ExcelDataService.CheckIntradayFrequency(GrossData);
            var hoursPerDay = ExcelDataService.GetDailyIndexCount(frequency);
            ExpandHourlyTableHeader(hoursPerDay, frequency);
            GrossData = ExpandHourlyTableData(GrossData, hoursPerDay, frequency);
        }

        /// <summary>
        /// Each entry is followed by hoursPerDay-1 blanks so that it heads its block of hourly
        /// columns; two entries with 24 slots give 48.
        /// </summary>
        private List<string> ExpandHourlyTableHeaderLine(List<string> line, int hoursPerDay)
        {
            List<string> newLine = new List<string>();
            foreach (var str in line)
            {
                newLine.Add(str);
                for (int i = 1; i < hoursPerDay; ++i)
                {
                    newLine.Add("");
                }
            }
            return newLine;
        }

        /// <summary>
        /// Keeps the first entry (the "Contract" label) and replaces every other entry with
        /// hoursPerDay labels from ConvertToDateTimeFormat, so the original per-column values are
        /// not kept. Slot numbering starts at 1 when DisplayHourEnding is set and at 0 otherwise,
        /// so 24 slots are labelled 1 to 24 or 0 to 23. The result has 1 + (count-1)*hoursPerDay
        /// entries, matching the expanded lists plus the label.
        /// </summary>
        private List<object> ExpandHourlyTableDateHeader(List<object> line, int hoursPerDay, TimeAverageIntraDayUnit frequency)
        {
            var displayStartHour = 0;
            if (result.dateOpt.DisplayHourEnding)
                displayStartHour = 1;

            List<object> newLine = new List<object>();
            if (line.Count > 0)
            {
                newLine.Add(line[0]);
            }

            for (int i = 1; i < line.Count; ++i)
            {
                for (int j = 0; j < hoursPerDay; ++j)
                {
                    var displayHour = j + displayStartHour;
                    newLine.Add(ExcelDataService.ConvertToDateTimeFormat(frequency, displayHour));
                }
            }

            return newLine;
        }

        private void ExpandHourlyTableHeader(int hoursPerDay, TimeAverageIntraDayUnit frequency)
        {
            GrossFeeds = ExpandHourlyTableHeaderLine(GrossFeeds, hoursPerDay);
            GrossSymbols = ExpandHourlyTableHeaderLine(GrossSymbols, hoursPerDay);
            GrossCols = ExpandHourlyTableHeaderLine(GrossCols, hoursPerDay);
            GrossDates = ExpandHourlyTableDateHeader(GrossDates, hoursPerDay, frequency);
        }

        /// <summary>
        /// Folds rows. Each row's date is mapped by GetHourlyTableIndex to a key and a slot index,
        /// and rows sharing a key merge into one output row. Input column j lands at
        /// (j-1)*hoursPerDay+index. With hoursPerDay 24, three input columns and index 5, column 1
        /// goes to slot 5 and column 2 to slot 29, in an output row 49 wide including the key
        /// column.
        /// </summary>
        private object[,] ExpandHourlyTableData(object[,] data, int hoursPerDay, TimeAverageIntraDayUnit frequency)
        {
            if (data == null)
            {
                return data;
            }

            int rows = data.GetLength(0);
            int cols = data.GetLength(1);
            if (rows <= 0 || cols <= 0)
            {
                return data;
            }

            int newDateCount = (cols - 1) * hoursPerDay;
            // The dictionary finds the row for each key, while dataHeader records the keys in
            // first-seen order, which sets the output row order.
            var newDataMap = new Dictionary<object, object[]>();
            var dataHeader = new List<object>();

            for (int i = 0; i < rows; ++i)
            {
                var date = data[i, 0];
                var keyPair = DateTimeFormatConverter.GetHourlyTableIndex(date, frequency);
                object key = keyPair.Key;
                int index = keyPair.Value;
                // A row whose date yields no key is logged and skipped, and its values do not
                // reach the output.
                if (key == null)
                {
                    Helper.LogError(string.Format("ExpandHourlyTableData failed, row content = {0}", data.ToString()));
                    continue;
                }

                object[] dataLine = null;
                if (newDataMap.ContainsKey(key))
                {
                    dataLine = newDataMap[key];
                }
                else
                {
                    dataLine = new object[newDateCount];
                    newDataMap.Add(key, dataLine);
                    dataHeader.Add(key);
                }

                for (int j = 1; j < cols; ++j)
                {
                    int newIndex = (j - 1) * hoursPerDay + index;
                    dataLine[newIndex] = data[i, j];
                }
            }

            // If no row produced a key, the original matrix is returned unchanged instead of an
            // empty one.
            if (dataHeader.Count <= 0)
            {
                return data;
            }

            // Slots that no source row filled stay null.
            var newData = new object[dataHeader.Count, newDateCount + 1];
            for (int j = 0; j < dataHeader.Count; ++j)
            {
                var dataLine = newDataMap[dataHeader[j]];

                newData[j, 0] = dataHeader[j];
                for (int i = 0; i < newDateCount; ++i)
                {
                    newData[j, i + 1] = dataLine[i];
                }
            }

            return newData;
        }

        /// <summary>
        /// Reverses the row order only when SortContractsAscending is false, which turns
        /// MergeDate's ascending order into descending. Columns keep their places, and the header
        /// lines are separate, so they are not touched. Reversing returns a new array; otherwise
        /// the same instance comes back.
        /// </summary>
        private object[,] ReverseIfNeeded(object[,] data)
        {
            if (data == null)
            {
                return data;
            }

            if (!result.reportOpt.SortContractsAscending)
            {
                int rows = data.GetLength(0);
                int cols = data.GetLength(1);
                var newData = new object[rows, cols];

                for (int i = 0; i < rows; ++i)
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        newData[i, j] = data[rows - 1 - i, j];
                    }
                }
                return newData;
            }
            else
            {
                return data;
            }
        }

        /// <summary>
        /// Remove any column that contains only null values. Plot it without the full null column.
        /// </summary>
        private void RemoveFullEmptyColumn(MpCurveResultDataObj data)
        {
            // Column 0 is kept whatever it holds. Every other column is kept only if some value
            // has non-empty text according to StringUtil.IsNotNullOrEmpty. colDatas and dates are
            // pruned at the same indices so they stay paired.
            var newDataColumns = new List<List<object>>();
            var newDateColumns = new List<object>();

            // nothing to check if there was no meaningful column added.
            if (data.colDatas.Count < 2)
            {
                return;
            }

            for (int i = 1; i < data.colDatas.Count; i++)
            {
                if (data.colDatas[i].Exists(o => o != null && StringUtil.IsNotNullOrEmpty(o.ToString())))
                {
                    newDataColumns.Add(data.colDatas[i]);
                    newDateColumns.Add(data.dates[i]);
                }
            }
            // Column 0 is re-inserted at the front after filtering, so it stays first.
            newDataColumns.Insert(0, data.colDatas[0]);
            newDateColumns.Insert(0, data.dates[0]);
            data.colDatas = newDataColumns;
            data.dates = newDateColumns;
        }

        /// <summary>
        /// The input is a list of columns, so "rows" counts the columns and "cols" is the longest
        /// column's length, and the result is indexed [entry, column]. A date column plus two data
        /// columns of 12 entries gives object[12, 3]. Shorter columns leave trailing nulls.
        /// </summary>
        private object[,] FormGrossData(List<List<object>> data)
        {
            try
            {
                int rows = data.Count;
                int cols = 0;
                foreach (var column in data)
                {
                    if (column != null && cols < column.Count)
                    {
                        cols = column.Count;
                    }
                }

                if (rows <= 0 || cols <= 0)
                {
                    return null;
                }

                var result = new object[cols, rows];
                int columnIndex = 0;

                foreach (var column in data)
                {
                    // If Column expired, means column = null.
                    if (column == null)
                    {
                        columnIndex++;
                        continue;
                    }

                    int rowIndex = 0;
                    foreach (var item in column)
                    {
                        result[rowIndex, columnIndex] = item;
                        rowIndex++;
                    }
                    columnIndex++;
                }

                return result;
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured while FormGrossData, e={0}", ex));
                return null;
            }
        }

        /// <summary>
        /// Writes the curve data to the spreadsheet; on refresh the write is queued as an Excel macro.
        /// </summary>
        /// <param name="rng"></param>
        public void DisplayResults(Range rng)
        {
            bool needsAsyncCalculation = this.result.isRefresh;

            if (needsAsyncCalculation)
            {
                // The event starts unsignalled. The finally in the queued delegate sets it even
                // when plotting throws, so the waiting thread is released either way. The wait
                // lasts at most 1,800,000 ms (30 minutes), and its result is not checked, so a
                // timeout and completion both simply return.
                var plotCurvesFinishEvent = new AutoResetEvent(false);

                // The ExcelDna.Integration.ExcelAsyncUtil.QueueAsMacro method queues a delegate for execution in the Excel macro context.
                ExcelAsyncUtil.QueueAsMacro(() =>
                {
                    try
                    {
                        PlotCurveToSpreadsheet(rng);
                    }
                    catch (Exception ex)
                    {
                        // Failures inside the queued write cannot reach the waiting caller, so
                        // they are logged and shown as a comment on the anchor range.
                        Helper.LogError(ex);
                        rng.AddCommentToRange(ex.Message, true, false);
                    }
                    finally
                    {
                        plotCurvesFinishEvent.Set();
                    }
                });

                // wait for timeout or plotCurves stage finished.
                var waitHandle = plotCurvesFinishEvent.WaitOne(1800000);
            }
            else
            {
                // Outside a refresh the write runs on the calling thread.
                PlotCurveToSpreadsheet(rng);
            }
        }

        /// <summary>
        /// Core method to write curve data to the spreadsheet using NetOffice.
        /// </summary>
        /// <param name="rng"></param>
        private void PlotCurveToSpreadsheet(Range rng)
        {
            try
            {
                int row = rng.GetRow();
                int col = rng.GetColumn();
                Worksheet worksheet = rng.GetWorksheet();

                // Clearing runs before anything is written, so old output is removed first.
                string formula = GetFormulaWithReset(rng, this.result.reportOpt.ClearWorksheet, this.result.reportOpt.ClearCells, this.result.reportOpt.ClearCellRange);

                this.PlotCurveResultsToSpreadsheet(rng);

                // store the previous formula for settings retrieval.
                if (!this.result.isRefresh)
                {
                    // builder.Build runs after PlotCurveResultsToSpreadsheet has passed the new
                    // header addresses to ResetOffsetRefs. On a refresh the existing cell formula
                    // is left in place.
                    formula = builder.Build();
                    rng.SetFormula(formula);
                }

                rng.AddCommentToRange(result.ErrorMsg, true, true);

                // Release the worksheet COM object if possible
                worksheet.Dispose();
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so the caller sees no failure.
                Helper.LogError(e);
            }
        }

        /// <summary>
        /// ClearWorksheet takes precedence: when both flags are set, only the whole sheet is
        /// cleared and ClearCellRange is ignored. Returns the anchor's formula after clearing, or
        /// null when it is not a string.
        /// </summary>
        private static string GetFormulaWithReset(Range rng, bool ClearWorksheet, bool ClearCells, string ClearCellRange)
        {
            if (ClearWorksheet)
            {
                ExcelService.ClearWorksheet(rng);
            }
            else if (ClearCells)
            {
                ExcelService.ClearCells(ClearCellRange, rng);
            }
            return rng.GetFormula() as string;
        }

        private void PlotCurveResultsToSpreadsheet(Range range)
        {
            int row = range.GetRow();
            int col = range.GetColumn();
            Worksheet rngWorksheet = range.GetWorksheet();
            int gridStartRow, gridStartCol, barsStartRow, barsStartCol, contractRow, contractCol, datesRow, datesCol;
            int matrixRow = 0;
            int matrixCol = 0;
            // In the horizontal layout the three header lines run downward beside the anchor, and
            // the matrix is transposed so the dates run across the anchor row from col+4. In the
            // vertical layout the header lines are rows to the right of the anchor, the date
            // header sits on row+3 starting at the anchor column, and the matrix starts at row+4
            // with the dates in its first column.
            if (result.reportOpt.PlotHorizontal)
            {
                gridStartRow = row + 1; gridStartCol = col; // the symbols
                barsStartRow = row + 1; barsStartCol = col + 1; // the columns
                contractRow = row + 1; contractCol = col + 2; // the feeds
                datesRow = row; datesCol = col + 3; // the dates
                if (GrossData != null)
                {
                    matrixRow = row; matrixCol = col + 4;
                }
            }
            else
            {
                gridStartRow = row; gridStartCol = col + 1; // the symbols
                barsStartRow = row + 1; barsStartCol = col + 1; // the columns
                contractRow = row + 2; contractCol = col + 1; // the feeds
                datesRow = row + 3; datesCol = col; // the dates
                if (GrossData != null)
                {
                    matrixRow = row + 4; matrixCol = col;
                }
            }
            Range rngGridStartCell = rngWorksheet.GetCell(gridStartRow, gridStartCol);
            Range rngBarsStartCell = rngWorksheet.GetCell(barsStartRow, barsStartCol);
            Range rngContractRange = rngWorksheet.GetCell(contractRow, contractCol);
            Range rngMatrixAnchorRange = rngWorksheet.GetCell(datesRow, datesCol);
            Range rngMatrixRange = null;
            if (GrossData != null)
            {
                rngMatrixRange = rngWorksheet.GetCell(matrixRow, matrixCol);
            }

            // numCols counts the data columns. The date header is written one cell longer because
            // of its leading "Contract" label, which lands beside the matrix's date row or above
            // its date column.
            int numCols = GrossSymbols.Count;
            if (result.reportOpt.PlotHorizontal)
            {
                rngGridStartCell = rngGridStartCell.ResizeRange(numCols, 1);
                // Text format keeps Excel from turning symbol strings into numbers or dates.
                rngGridStartCell.SetNumberFormat(AddinConstants.NUMBER_FORMAT_TEXT);
                rngGridStartCell.SetValue(Helper.RotateStringArray(GrossSymbols));

                rngBarsStartCell = rngBarsStartCell.ResizeRange(numCols, 1);
                rngBarsStartCell.SetValue(Helper.RotateStringArray(GrossCols));

                rngContractRange = rngContractRange.ResizeRange(numCols, 1);
                rngContractRange.SetValue(Helper.RotateStringArray(GrossFeeds));

                var rngGrossDates = rngMatrixAnchorRange.ResizeRange(numCols + 1, 1);

                rngGrossDates.SetNumberFormat(AddinConstants.NUMBER_FORMAT_GENERAL);
                rngGrossDates.SetValue(Helper.RotateObjectArray(GrossDates));
                if (GrossData != null)
                {
                    // The matrix range is sized by GrossData's column count down and its row count
                    // across, and filled from Helper.RotateArray of it.
                    rngMatrixRange = rngMatrixRange.ResizeRange(GrossData.GetLength(1), GrossData.GetLength(0));
                    rngMatrixRange.SetNumberFormat(AddinConstants.NUMBER_FORMAT_GENERAL);
                    rngMatrixRange.SetValue(Helper.RotateArray(GrossData));

                    // The first row of the transposed block holds the dates and gets the date
                    // format.
                    var rngMatrixDate = rngWorksheet.GetCell(matrixRow, matrixCol);
                    rngMatrixDate = rngMatrixDate.ResizeRange(1, GrossData.GetLength(0));
                    SetRangeColumnFormat(rngMatrixDate);
                    if (result.reportOpt.AutoFit)
                    {
                        // Autofit spans from the date header anchor across an area the size of the
                        // matrix.
                        rngWorksheet.GetCell(datesRow, datesCol).ResizeRange(GrossData.GetLength(1), GrossData.GetLength(0)).ColumnsAutofit();
                    }
                }
                else if (result.reportOpt.AutoFit)
                {
                    // prepare to autofit
                    rngGrossDates.ColumnsAutofit();
                }
            }
            else
            {
                rngGridStartCell = rngGridStartCell.ResizeRange(1, numCols);
                rngGridStartCell.SetNumberFormat(AddinConstants.NUMBER_FORMAT_TEXT);
                rngGridStartCell.SetValue(GrossSymbols.ToArray());

                rngBarsStartCell = rngBarsStartCell.ResizeRange(1, numCols);
                rngBarsStartCell.SetValue(GrossCols.ToArray());

                rngContractRange = rngContractRange.ResizeRange(1, numCols);
                rngContractRange.SetValue(GrossFeeds.ToArray());

                var rngGrossDates = rngMatrixAnchorRange.ResizeRange(1, numCols + 1);
                rngGrossDates.SetNumberFormat(AddinConstants.NUMBER_FORMAT_GENERAL);
                rngGrossDates.SetValue(GrossDates.ToArray());
                if (GrossData != null)
                {
                    rngMatrixRange = rngMatrixRange.ResizeRange(GrossData.GetLength(0), GrossData.GetLength(1));
                    rngMatrixRange.SetNumberFormat(AddinConstants.NUMBER_FORMAT_GENERAL);
                    // In the vertical layout the matrix is written as it is, with the dates down
                    // its first column.
                    rngMatrixRange.SetValue(GrossData);

                    var rngMatrixDate = rngWorksheet.GetCell(matrixRow, matrixCol);
                    // The matrix date column gets the date format.
                    rngMatrixDate = rngMatrixDate.ResizeRange(GrossData.GetLength(0), 1);
                    SetRangeColumnFormat(rngMatrixDate);
                    if (result.reportOpt.AutoFit)
                    {
                        rngWorksheet.GetCell(datesRow, datesCol).ResizeRange(GrossData.GetLength(0), GrossData.GetLength(1)).ColumnsAutofit();
                    }
                }
                else if (result.reportOpt.AutoFit)
                {
                    // autofit anyway to show dates
                    rngGrossDates.ColumnsAutofit();
                }
            }

            // Addresses are taken after resizing, so the builder receives the full feed, symbol
            // and column-label ranges that Build uses afterwards.
            builder.ResetOffsetRefs(
                rngContractRange.GetAddress(),
                rngGridStartCell.GetAddress(),
                rngBarsStartCell.GetAddress());
        }

        /// <summary>
        /// Continuous-contract display uses General. Hourly tables use the day format for their row
        /// keys. Every other case uses the format for the step type, and text labels such as
        /// quarters or seasons show as written under any number format.
        /// </summary>
        private void SetRangeColumnFormat(Range range)
        {
            if (result.reportOpt.DisplayContinuousContracts)
            {
                range.SetNumberFormat("General", true);
            }
            else
            {
                if (result.dateOpt.HourlyTable)
                {
                    range.SetNumberFormat(DAILY_DATE_COLUMN_FORMAT);
                }
                else
                {
                    string format = GetFormat(StepType);
                    range.SetNumberFormat(format);
                }
            }
        }

        /// <summary>
        /// Parses the text with Monthly as the starting value, then defers to the enum overload.
        /// </summary>
        public static string GetFormat(string stepType)
        {
            return GetFormat(EnumUtil.Parse(StepTypeEnum.Monthly, stepType));
        }

        public static string GetFormat(StepTypeEnum stepType)
        {
            string format = "";
            switch (stepType)
            {
                case StepTypeEnum.Hourly:
                case StepTypeEnum.Intraday:
                    format = HOURLY_DATE_COLUMN_FORMAT;
                    break;
                case StepTypeEnum.Daily:
                    format = DAILY_DATE_COLUMN_FORMAT;
                    break;
                case StepTypeEnum.Yearly:
                    format = YEAR_COLUMN_FORMAT;
                    break;
                // Monthly, Biannual, Seasonal and any other unlisted step all fall through to
                // "MMM-yy".
                default:
                    format = MONTHLY_DATE_COLUMN_FORMAT;
                    break;
            }
            return format;
        }

    }
}
