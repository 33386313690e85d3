/*
 * Turns time-series feed responses into two-dimensional arrays for a worksheet, and keeps the
 * column bookkeeping those arrays depend on. SetQueryString groups the MpTimeSeries symbols into
 * ColumnsSymbols, and RebuildHeaderData derives MpHeaderDataList and the gross lists from it. The
 * merge and reshape methods read those lists, so they run after it on the same MpTimeSeries.
 * Parsed data goes through AdjustColsIfNeeded, which moves each source data column to its final
 * index; MergeMetaDataIntoData then writes metadata values into row 1, and descriptions go into
 * row 0. ArrayDataForHourlyTableVertical and ArrayDataForSeasonalData reshape a parsed array into
 * one row per day, with time-slot or year columns, carrying number formats and highlight and
 * coloring flags along; the rest builds and parses the pipe, bracket and JSON strings used for
 * column names, metadata payloads and formula references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using SelraVik.Class;
using SelraVik.Models;
using Newtonsoft.Json;
using Utilities;

namespace SelraVik.Services
{
    /// <summary>
    /// All members are static and keep no state of their own. Every result is either returned or
    /// written onto the MpTimeSeries passed in, whose lists are shared between the methods. The
    /// constants at the end give the slots per day and the minutes per slot for each intraday
    /// frequency.
    /// </summary>
    public class ExcelDataService : ExcelDataServiceBase
    {
        /// <summary>
        /// GetUpperBound(0) below 1 means at most one row: a header only, or no rows at all, where
        /// the upper bound is -1. Only sets ErrorMsg and never clears it, so an earlier message
        /// stays when data does exist.
        /// </summary>
        public static void CheckEmptyData(MpTimeSeries timeSeries, object[,] dataArray)
        {
            // If dataArray rows count < 2, the response does not have data return.
            // Pick up response error message and write to sheet
            if (dataArray.GetUpperBound(0) < 1)
            {
                timeSeries.ErrorMsg = "No Data Returned";
            }
        }

        public static object[,] MergeDataWithMetaDataIfNeed(MpTimeSeries timeSeries)
        {
            try
            {
                // The parsed array is wrapped with null coloring and highlight arrays, so
                // AdjustColsIfNeeded allocates no flag arrays for this path.
                object[,] dataArray = Feed.ParseFeed(timeSeries, false);
                ProcessedDataForCorrectionsChanges originalData = new ProcessedDataForCorrectionsChanges
                {
                    Data = dataArray,
                    Coordinates4Coloring = null,
                    Coordinates4Highlight = null,
                };
                // Reordering happens before the metadata merge because MergeMetaDataIntoData
                // writes at final column positions. If parsing yields null, AdjustColsIfNeeded
                // returns null and the .Data access throws, which the catch below logs and
                // rethrows.
                object[,] adjustCols = AdjustColsIfNeeded(timeSeries, originalData).Data;
                MergeMetaDataIntoData(timeSeries, adjustCols, false);
                // Add Desc if empty date returned.
                if (!timeSeries.DateHourCross)
                {
                    // index starts at TimeColumnCount and is raised before each write, so with
                    // TimeColumnCount 1 the first description goes to [0, 2]. Descriptions past
                    // the array width are dropped rather than growing it.
                    int index = timeSeries.TimeColumnCount;

                    foreach (var desc in timeSeries.GrossDesc)
                    {
                        index = index + 1;
                        if (adjustCols.GetLength(1) > index)
                        {
                            adjustCols[0, index] = desc;
                        }
                    }
                }

                return adjustCols;
            }
            catch (Exception exc)
            {
                // The exception is logged here and rethrown with 'throw;', so the caller still
                // receives it with its original stack.
                MIMICShared.Helper.LogError(exc);
                throw;
            }
        }

        public static ProcessedDataForCorrectionsChanges MergeDataWithMetaDataIfNeeded4Changes(MpTimeSeries timeSeries)
        {
            try
            {
                // The returned ProcessedDataForCorrectionsChanges may carry coloring and highlight
                // arrays; AdjustColsIfNeeded moves them together with the data cells. A null from
                // either call surfaces as an exception at result.Data, which is logged and
                // rethrown.
                ProcessedDataForCorrectionsChanges dataForChanges = Feed.ParseFeed4Changes(timeSeries);
                ProcessedDataForCorrectionsChanges result = AdjustColsIfNeeded(timeSeries, dataForChanges);
                object[,] adjustCols = result.Data;
                MergeMetaDataIntoData(timeSeries, adjustCols, true);
                // Add Desc if empty date returned.
                if (!timeSeries.DateHourCross)
                {
                    // Same description placement as in MergeDataWithMetaDataIfNeed, starting one
                    // column after the time columns.
                    int index = timeSeries.TimeColumnCount;

                    foreach (var desc in timeSeries.GrossDesc)
                    {
                        index = index + 1;
                        if (adjustCols.GetLength(1) > index)
                        {
                            adjustCols[0, index] = desc;
                        }
                    }
                }
                // adjustCols is the same array already held in result and was filled in place by
                // MergeMetaDataIntoData, so Data keeps its reference while the flags keep their
                // remapped positions.
                result.Data = adjustCols;
                return result;
            }
            catch (Exception exc)
            {
                MIMICShared.Helper.LogError(exc);
                throw;
            }
        }

        #region Offset Cell

        /// <summary>
        /// Leaves the ref values untouched when OffsetDataSpecified is false, so the caller's
        /// initial values stand. Otherwise it takes the configured offsets and keeps them only if
        /// the resulting 1-based cell stays on the sheet. For example, formulaCol 3 with
        /// OutputOffCol -5 gives column -2, so both offsets fall back to 0, even when only one of
        /// the two was out of range.
        /// </summary>
        public static void GetOutputOffSet(MpTimeSeries timeSeries, int formulaCol, int formulaRow, ref int offsetCol, ref int offsetRow)
        {
            if (!timeSeries.OffsetDataSpecified)
            {
                return;
            }

            offsetCol = timeSeries.OutputOffCol;
            offsetRow = timeSeries.OutputOffRow;

            int finalCol = formulaCol + offsetCol;
            int finalRow = formulaRow + offsetRow;

            if (finalCol >= 1 && finalRow >= 1)
            {
                return;
            }

            offsetCol = 0;
            offsetRow = 0;
        }

        #endregion

        #region Hourly Table Vertical

        /// <summary>
        /// Pivots a parsed table with one row per timestamp into one row per calendar day, widening
        /// every source data column into a block of dailyIndexCount time-slot columns. Output row 0
        /// holds 'symbols/column' at the first column of each block. Row 1 holds the time-of-day
        /// labels plus 'Date', and rows from 2 on hold the dates in column 0 with their slot
        /// values. All four returned arrays share that shape; null or empty input returns null
        /// instead of a tuple.
        /// </summary>
        public static Tuple<object[,], object[,], bool[,], bool[,]> ArrayDataForHourlyTableVertical(
            MpTimeSeries timeSeries,
            object[,] dataArray,
            object[,] numberFormatArray,
            bool[,] highlightingArray = null,
            bool[,] coloringArray = null)
        {
            if (dataArray == null || dataArray.Length == 0)
            {
                return null;
            }

            // For example, data with minutes 0, 15, 30 and 45 gives FifteenMinutely and 96 slots
            // per day.
            TimeAverageIntraDayUnit frequency = CheckIntradayFrequency(dataArray);
            int dailyIndexCount = GetDailyIndexCount(frequency);

            // contains also a list of ranges (indexes) for DST switch from EDT to EST
            var datesInformation = ParseDatesInArrayData(dataArray, timeSeries.SortAscending, timeSeries.DisplayDSTValue);
            // dates lists each day once, except that with DisplayDSTValue a day whose timestamps
            // jump back is listed a second time. indexesDST holds the source row ranges that
            // FindMatchRowIndex uses to choose between the two entries.
            List<DateTime> dates = datesInformation.Key;
            List<KeyValuePair<int, int>> indexesDST = datesInformation.Value;

            // Width comes from GrossColsMetaCols, one block per gross column; for example, 3
            // columns of hourly data give 3*24+1 = 73 columns.
            int cols = timeSeries.GrossColsMetaCols.Count() * dailyIndexCount + 1; //1 additional column for 'Date'
            int rows = dates.Count;

            // Two header rows sit above the date rows, hence rows + 2. Cells never written stay
            // null in the object arrays and false in the bool arrays.
            var dataArrayHelper = new object[rows + 2, cols];
            var numberArrayHelper = new object[rows + 2, cols];
            var highlightArrayHelper = new bool[rows + 2, cols];
            var coloringArrayHelper = new bool[rows + 2, cols];

            // ToArray() is required to leverage immediate execution
            var grossSymbols = timeSeries.GrossSymbols.ToArray();
            var grossColsMetaCols = timeSeries.GrossColsMetaCols.ToArray();

            // NumOfCols is read only by the column mapping further down.
            int numCols = timeSeries.NumOfCols;
            bool sotrAscending = timeSeries.SortAscending;

            // Column 0 is left for dates. With hourly data, col 25 gives symbolIndex (25-1)/24 =
            // 1, the second gross column, and because (25-1)%24 is 0 it also gets the row 0
            // header. Every column gets its slot time in row 1 through FormDateTimeHeader.
            for (int col = 1; col < cols; col++)
            {
                int symbolIndex = (col - 1)/dailyIndexCount;
                if ((col - 1)%dailyIndexCount == 0)
                {
                    dataArrayHelper[0, col] = grossSymbols[symbolIndex] + "/" + grossColsMetaCols[symbolIndex];
                    numberArrayHelper[0, col] = AddinConstants.NUMBER_FORMAT_GENERAL;
                }

                //merge hour/minute and dailyIndexCount
                dataArrayHelper[1, col] = FormDateTimeHeader(frequency, timeSeries.DisplayHourEnding, col, dailyIndexCount);
                numberArrayHelper[1, col] = AddinConstants.NUMBER_FORMAT_GENERAL;
            }

            //add "Date" header for the "Date" column
            dataArrayHelper[1, 0] = "Date";
            // Date rows start at row 2 and use the culture date format; their order follows dates,
            // so SortAscending decides it.
            for (int i = 0; i < rows; i++)
            {
                dataArrayHelper[i + 2, 0] = dates[i];
                numberArrayHelper[i + 2, 0] = AddinConstants.CURRENT_CULTURE_DATE_FORMAT;
            }

            //copy over values in the dataArray
            int dataArrayRows = dataArray.GetUpperBound(0) + 1;
            int dataArrayCols = dataArray.GetUpperBound(1) + 1;
            // Row 0 of the source is its header and is skipped; rows whose first cell is not a
            // DateTime are not placed.
            for (int rowIdx = 1; rowIdx < dataArrayRows; rowIdx++)
            {
                if (dataArray[rowIdx, 0] is DateTime)
                {
                    DateTime tmpDate = (DateTime)dataArray[rowIdx, 0];

                    // get associated index; "Date" as the key
                    int index = FindMatchRowIndex(tmpDate, dates, sotrAscending, rowIdx, indexesDST);
                    // -1 means the day is not in dates, and the whole source row is dropped.
                    if (index != -1)
                    {
                        //row with id time in hour/minute
                        int offset = CalculateMatrixOffset(frequency, tmpDate);

                        // copy over whole row
                        for (int colIdx = 1; colIdx < dataArrayCols; colIdx++)
                        {
                            // The arithmetic reduces to (colIdx - 1) * dailyIndexCount + offset.
                            // With NumOfCols 2, hourly data, colIdx 3 and a 05:00 timestamp,
                            // symbolIdx is 0 and the block is (2/2)*2+0 = 2, giving 2*24+5 = 53,
                            // which is written to column 54 after the Date column. Two source rows
                            // with the same day and slot land in the same cell, and the later one
                            // wins.
                            int symbolIdx = (colIdx - 1)%numCols;
                            int matrixColIdx = (((colIdx - 1)/numCols)*numCols + symbolIdx)*dailyIndexCount + offset;
                            dataArrayHelper[index + 2, matrixColIdx + 1] = dataArray[rowIdx, colIdx];
                            numberArrayHelper[index + 2, matrixColIdx + 1] = numberFormatArray[rowIdx, colIdx];
                            // Flag arrays are optional; when one is omitted, the output flags for
                            // it stay false.
                            if (highlightingArray != null)
                            {
                                highlightArrayHelper[index + 2, matrixColIdx + 1] = highlightingArray[rowIdx, colIdx];
                            }
                            if (coloringArray != null)
                            {
                                coloringArrayHelper[index + 2, matrixColIdx + 1] = coloringArray[rowIdx, colIdx];
                            }
                        }
                    }
                }
            }

            //extra convert
            if (timeSeries.DisplayDSTValue && !timeSeries.DisplayDSTValuebyRow)
            {
                // The converter reworks the result only with DisplayDSTValue on and
                // DisplayDSTValuebyRow off. TransformResult runs before the getters, and all four
                // arrays are replaced by what it returns.
                var converter = new ExtraDSTConverter(timeSeries, dataArrayHelper, numberArrayHelper, 
                    highlightArrayHelper, coloringArrayHelper, frequency, dailyIndexCount);
                converter.TransformResult();
                dataArrayHelper = converter.GetDataArray();
                numberArrayHelper = converter.GetNumberFormatArray();
                highlightArrayHelper = converter.GetHighlightingArray();
                coloringArrayHelper = converter.GetColoringArray();
            }

            return new Tuple<object[,], object[,], bool[,], bool[,]>(dataArrayHelper, numberArrayHelper, 
                highlightArrayHelper, coloringArrayHelper);
        }

        /// <summary>
        /// Collects the date part of every DateTime in column 0, in source order. A timestamp that
        /// fails to move in the sort direction marks a repeated stretch. With displayDSTValue, that
        /// day is added again and the row range is recorded; otherwise days are kept unique.
        /// Returns the dates together with the recorded ranges.
        /// </summary>
        static KeyValuePair<List<DateTime>, List<KeyValuePair<int, int>>> ParseDatesInArrayData(object[,] dataArray, bool sortAscending, bool displayDSTValue)
        {
            int rowLength = dataArray.GetUpperBound(0)+1;
            int colLength = dataArray.GetUpperBound(1)+1;

            List<DateTime> dates = new List<DateTime>();
            List<KeyValuePair<int, int>> indexesDST = new List<KeyValuePair<int, int>>();
            // prevDate starts beyond any real value in the sort direction: MaxValue when
            // descending and MinValue when ascending. This way the first row never counts as a
            // jump back.
            DateTime prevDate = string.Equals(sortAscending.ToString(), "false", StringComparison.InvariantCultureIgnoreCase) ? DateTime.MaxValue : DateTime.MinValue;
            for (int i = 1; i < rowLength; i++)
            {
                if (dataArray[i, 0] is DateTime)
                {
                    DateTime tmpDate = (DateTime)dataArray[i, 0];
                    bool isDST = false;
                    // Descending order: a timestamp equal to or later than the previous one breaks
                    // the order. FindPreviousDSTRange then marks the earlier rows that belong to
                    // the first pass through the repeated times.
                    if (!sortAscending && DateTime.Compare(tmpDate, prevDate) >= 0)
                    {
                        if (displayDSTValue)
                        {
                            FindPreviousDSTRange(dataArray, rowLength, i, tmpDate, indexesDST);
                        }
                        isDST = true;
                    }
                    else if (sortAscending && DateTime.Compare(tmpDate, prevDate) <= 0)
                    {
                        // Ascending order: a timestamp equal to or earlier than the previous one
                        // breaks the order. FindNextDSTRange marks this row and the following rows
                        // up to prevDate, which form the second pass.
                        if (displayDSTValue)
                        {
                            FindNextDSTRange(dataArray, rowLength, i, prevDate, indexesDST);
                        }
                        isDST = true;
                    }

                    prevDate = tmpDate;
                    // The time is dropped so that all slots of one day share one output row.
                    DateTime dateOnly = new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day);

                    // Need add duplicated dates if with the DST switch, put row but ignore values, user could select one
                    // to dislay content; otherwise only add one instance
                    if (isDST & displayDSTValue)
                    {
                        // The day is added even when it is already present, so a day with a jump
                        // back gets two rows. For example, ascending 01:00, 01:30, 01:00 on one
                        // day yields that date twice; without displayDSTValue, the branch below
                        // keeps each day once.
                        dates.Add(dateOnly);
                    }
                    else if (!dates.Contains(dateOnly))
                    {
                        dates.Add(dateOnly);
                    }
                }
            }
            return new KeyValuePair<List<DateTime>, List<KeyValuePair<int, int>>>(dates, indexesDST);
        }

        // Move ahead to search range between DST of EDT and EST: 2019-02-15 09:00:00 - 2019-02-16 09:00:00 => find 09
        // wants to find the begin item of EDT Time
        static void FindPreviousDSTRange(object[,] dataArray, int rowLength, int i, DateTime tmpDate, List<KeyValuePair<int, int>> indexesDST)
        {
            // Walks back from the row before the jump while rows are not later than tmpDate, the
            // time jumped to. For descending rows 02:00, 01:30, 01:00 and then 01:30 at i, the
            // walk takes i-1 (01:00) and i-2 (01:30) and stops at 02:00. It records (i-2, i-1),
            // the first pass through the repeated times; non-DateTime cells such as a header at
            // row 0 are passed over.
            int start = i-1;
            int end = i-1;
            for (int j = i-1; j >= 0; j--)
            {
                if (dataArray[j, 0] is DateTime)
                {
                    if (DateTime.Compare((DateTime)dataArray[j, 0], tmpDate) > 0) // not same day, break out
                    {
                        break;
                    }
                    start = j;
                }
            }
            indexesDST.Add(new KeyValuePair<int, int>(start, end));
        }

        static void FindNextDSTRange(object[,] dataArray, int rowLength, int i, DateTime prevDate, List<KeyValuePair<int, int>> indexesDST)
        {
            // Starts at the jumped row i and extends end while later rows are not past prevDate,
            // the last time before the jump. For ascending 01:00, 01:30, then 01:00 at i, 01:30 at
            // i+1 and 02:00 after it: i+1 is not past 01:30, so end becomes i+1, and 02:00 stops
            // the walk. The recorded range is (i, i+1), the second pass.
            int start = i;
            int end = i;
            for (int j = i+1; j < rowLength; j++)
            {
                if (dataArray[j, 0] is DateTime)
                {
                    if (DateTime.Compare((DateTime)dataArray[j, 0], prevDate) > 0) // not same day, break out
                    {
                        break;
                    }
                    end = j;
                }
            }
            indexesDST.Add(new KeyValuePair<int, int>(start, end));
        }

        /// <summary>
        /// Maps a frequency to the number of slots per day; Hourly and any value not listed give
        /// 24.
        /// </summary>
        public static int GetDailyIndexCount(TimeAverageIntraDayUnit frequency)
        {
            int dailyIndexCount = HOURLY_INDEX_COUNT; //figure out # of index intervals in a day, e.g. 86400/60
            if (frequency == TimeAverageIntraDayUnit.Minutely)
            {
                dailyIndexCount = MINUTELY_INDEX_COUNT;
            }
            else if (frequency == TimeAverageIntraDayUnit.FiveMinutely)
            {
                dailyIndexCount = FIVE_MINUTELY_INDEX_COUNT;
            }
            else if (frequency == TimeAverageIntraDayUnit.FifteenMinutely)
            {
                dailyIndexCount = FIFTEEN_MINUTELY_INDEX_COUNT;
            }
            else if (frequency == TimeAverageIntraDayUnit.ThirtyMinutely)
            {
                dailyIndexCount = THIRTY_MINUTELY_INDEX_COUNT;
            }
            else if (frequency == TimeAverageIntraDayUnit.Hourly)
            {
                dailyIndexCount = HOURLY_INDEX_COUNT;
            }

            return dailyIndexCount;
        }

        /// <summary>
        /// Infers the slot size from the minute part of the timestamps in column 0. It reads
        /// DateTime and DateTimeOffset cells and skips all other cells and row 0; null or empty
        /// input reports Hourly.
        /// </summary>
        public static TimeAverageIntraDayUnit CheckIntradayFrequency(object[,] dataArray)
        {
            if (dataArray == null || dataArray.GetLength(0) < 1 || dataArray.GetLength(1) < 1)
            {
                return TimeAverageIntraDayUnit.Hourly;
            }

            bool bMinutelyFrequency = false;
            bool isFiveMinutelyFrequency = true;
            bool isFifteenMinutelyFrequency = true;
            bool isThirtyMinutelyFrequency = true;

            int rowLength = dataArray.GetUpperBound(0)+1;
            int colLength = dataArray.GetUpperBound(1)+1;

            for (int i = 1; i < rowLength; i++)
            {
                DateTime tmpDate = DateTime.MinValue;
                if (dataArray[i, 0] is DateTime)
                {
                    tmpDate = (DateTime)dataArray[i, 0];
                }
                else if (dataArray[i, 0] is DateTimeOffset)
                {
                    tmpDate = ((DateTimeOffset)dataArray[i, 0]).DateTime;
                }
                else
                {
                    continue;
                }

                // A minute of 0 fits every slot size, so only non-zero minutes are tested; if none
                // occur, the data stays Hourly.
                if (tmpDate.Minute != 0)
                {
                    bMinutelyFrequency = true;
                    if (tmpDate.Minute%FIVE_MINUTELY_INTERVAL != 0)
                    {
                        isFiveMinutelyFrequency = false;
                    }
                    if (tmpDate.Minute%FIFTEEN_MINUTELY_INTERVAL != 0)
                    {
                        isFifteenMinutelyFrequency = false;
                    }
                    if (tmpDate.Minute%THIRTY_MINUTELY_INTERVAL != 0)
                    {
                        isThirtyMinutelyFrequency = false;
                    }
                }
            }

            TimeAverageIntraDayUnit frequency = TimeAverageIntraDayUnit.Hourly; //start with assure hourly-base data
            if (bMinutelyFrequency)
            {
                frequency = TimeAverageIntraDayUnit.Minutely;
                // The coarsest size that divides every non-zero minute wins. Minutes {30} give
                // ThirtyMinutely, and {15, 45} fail 15%30 and give FifteenMinutely. {10, 20} fail
                // 15 and 30 but pass 5 and give FiveMinutely, while {7} fails all three and gives
                // Minutely.
                if (isThirtyMinutelyFrequency)
                {
                    frequency = TimeAverageIntraDayUnit.ThirtyMinutely;
                }
                else if (isFifteenMinutelyFrequency)
                {
                    frequency = TimeAverageIntraDayUnit.FifteenMinutely;
                }
                else if (isFiveMinutelyFrequency)
                {
                    frequency = TimeAverageIntraDayUnit.FiveMinutely;
                }
            }

            return frequency;
        }

        /// <summary>
        /// Produces the row 1 label for an output column: CalculateDateNumber turns the 1-based
        /// column into a slot number, and ConvertToDateTimeFormat turns that slot into HH:mm.
        /// hoursPerDay is the slot count per day, which is 24 only for hourly data.
        /// </summary>
        public static string FormDateTimeHeader(TimeAverageIntraDayUnit frequency, bool displayHourEnding, int totalColumnIdx, int hoursPerDay)
        {
            int dataColNumberToDisplay = CalculateDateNumber(displayHourEnding, totalColumnIdx, hoursPerDay);
            return ConvertToDateTimeFormat(frequency, dataColNumberToDisplay);
        }

        /// <summary>
        /// Scales the slot number by the slot length in minutes and formats it as a clock time, so
        /// FifteenMinutely slot 5 is 75 minutes, '01:15'. Only hours and minutes are printed, so
        /// 1440 minutes reads '00:00'. A frequency not listed leaves the offset at 0.
        /// </summary>
        public static string ConvertToDateTimeFormat(TimeAverageIntraDayUnit frequency, int colNumberToDisplay)
        {
            int minutesOffset = 0;
            if (frequency == TimeAverageIntraDayUnit.Minutely)
            {
                minutesOffset = colNumberToDisplay;
            }
            else if (frequency == TimeAverageIntraDayUnit.FiveMinutely)
            {
                minutesOffset = colNumberToDisplay*FIVE_MINUTELY_INTERVAL;
            }
            else if (frequency == TimeAverageIntraDayUnit.FifteenMinutely)
            {
                minutesOffset = colNumberToDisplay*FIFTEEN_MINUTELY_INTERVAL;
            }
            else if (frequency == TimeAverageIntraDayUnit.ThirtyMinutely)
            {
                minutesOffset = colNumberToDisplay*THIRTY_MINUTELY_INTERVAL;
            }
            else if (frequency == TimeAverageIntraDayUnit.Hourly)
            {
                minutesOffset = colNumberToDisplay*HOURLY_INTERVAL;
            }

            //use specific date for formatting, no real meaning
            DateTime date = new DateTime(2018, 1, 1, 00, 00, 00);
            date = date.AddMinutes(minutesOffset);
            return date.ToString("HH:mm");
        }

        #region private intraday methods

        /// <summary>
        /// single data hour or hour ending?
        ///      1  <- 0                         2  <- 1
        ///      2  <- 1   (non hour ending)     3  <- 2   (hour ending)
        ///      3  <- 2                         4  <- 3
        /// </summary>
        /// <param name="displayHourEnding"></param>
        /// <param name="totalColumnIdx"></param>
        /// <param name="hoursPerDay"></param>
        /// <returns></returns>
        static int CalculateDateNumber(bool displayHourEnding, int totalColumnIdx, int hoursPerDay)
        {
            // Without hour ending, the label is the start of the slot. With hour ending it moves
            // forward by hoursPerDay/24 slots, which is one hour: hourly column 1 reads 01:00 and
            // column 24 is slot 24, printed 00:00. With 15-minute data, column 1 becomes slot
            // 0+96/24 = 4, shown as '01:00' rather than '00:15'.
            int dataColNumberToDisplay = 0;
            if (displayHourEnding)
            {
                dataColNumberToDisplay = (totalColumnIdx - 1) % hoursPerDay + hoursPerDay / HOURLY_INDEX_COUNT;
            }
            else
            {
                dataColNumberToDisplay = (totalColumnIdx - 1) % hoursPerDay;
            }

            return dataColNumberToDisplay;
        }

        /// <summary>
        /// Finds the dates row for the source row idx, which the ranges refer to. Without DST
        /// ranges, the first entry of the day is used. When ranges exist, a day can have two
        /// entries. In ascending order, rows inside a range belong to the second pass and take the
        /// last entry. In descending order, rows inside a range are the first pass and take the
        /// first entry, and all others take the last entry.
        /// </summary>
        static int FindMatchRowIndex(DateTime tmpDate, List<DateTime> dates, bool sortAscending, int idx,
            List<KeyValuePair<int, int>> dateRanges)
        {
            DateTime dateOnly = new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day);

            int index = -1;
            if (idx == -1 || dateRanges.Count <= 0)
            {
                index = dates.IndexOf(dateOnly);
            }
            else if (sortAscending)
            {
                if (WithinAnyDSTRange(idx, dateRanges))
                {
                    index = dates.LastIndexOf(dateOnly);
                }
                else
                {
                    index = dates.IndexOf(dateOnly);
                }
            }
            else
            {
                if (WithinAnyDSTRange(idx, dateRanges))
                {
                    index = dates.IndexOf(dateOnly);
                }
                else
                {
                    index = dates.LastIndexOf(dateOnly);
                }
            }
            return index;
        }

        /// <summary>
        /// Both ends of a range are inclusive; an empty range list gives false.
        /// </summary>
        static bool WithinAnyDSTRange(int idx, List<KeyValuePair<int, int>> dateRanges)
        {
            foreach (var dateRange in dateRanges)
            {
                int begin = dateRange.Key;
                int end = dateRange.Value;
                if (idx >= begin && idx <= end)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the slot within the day for a timestamp. 14:45 with FifteenMinutely is 885 minutes
        /// / 15 = 59; with ThirtyMinutely it is 885/30 = 29, so a 14:45 value would share the 14:30
        /// slot. Hourly and frequencies not listed use the hour alone.
        /// </summary>
        public static int CalculateMatrixOffset(TimeAverageIntraDayUnit frequency, DateTime tmpDate)
        {
            //row with id time in hour/minute, so skip it when looking for the rowId or use it the slot write hour-base data
            //for hourly base with same rowId, e.g. 0:30 will overwrite data of original 0:00 write to row 2
            int offset = tmpDate.Hour;
            int totalMinutes = tmpDate.Minute + tmpDate.Hour * HOURLY_INTERVAL;
            if (frequency == TimeAverageIntraDayUnit.Minutely)
            {
                offset = totalMinutes;
            }
            else if (frequency == TimeAverageIntraDayUnit.FiveMinutely)
            {
                offset = totalMinutes / FIVE_MINUTELY_INTERVAL;
            }
            else if (frequency == TimeAverageIntraDayUnit.FifteenMinutely)
            {
                offset = totalMinutes / FIFTEEN_MINUTELY_INTERVAL;
            }
            else if (frequency == TimeAverageIntraDayUnit.ThirtyMinutely)
            {
                offset = totalMinutes / THIRTY_MINUTELY_INTERVAL;
            }
            //for hour base, hour value = offset

            return offset;
        }

        #endregion

        #endregion

        #region Seasonal Data

        /// <summary>
        /// Lays a multi-year series out as one row per month and day, with one column per symbol
        /// column and year, so the same day of different years sits side by side. Row 0 holds the
        /// years and column 0 holds the dates. Each source row goes to the row of its month and day
        /// and to the column of its year. Returns null for null or empty input, and throws when the
        /// date range yields no days.
        /// </summary>
        public static Tuple<object[,], object[,], bool[,], bool[,]> ArrayDataForSeasonalData(
            MpTimeSeries timeSeries,
            object[,] dataArray,
            object[,] numberFormatArray,
            bool[,] highlightingArray = null,
            bool[,] coloringArray = null)
        {
            if (dataArray == null || dataArray.Length == 0)
            {
                return null;
            }

            int rowLength = dataArray.GetUpperBound(0)+1;
            int colLength = dataArray.GetUpperBound(1)+1;

            // The days come from FromDateTime and ToDateTime; when descending, the list is
            // reversed so the rows follow SortAscending.
            List<DateTime> dates = GetDatesForSeasonalData(timeSeries.FromDateTime, timeSeries.ToDateTime);
            if (timeSeries.SortAscending == false)
            {
                dates.Reverse();
            }

            if (dates.Count < 1)
            {
                throw new ApplicationException("The Month/Day of the From Date must be less than " +
                                               "or equal to the Month/Day of the To Date for Seasonal Analysis.");
            }

            IList<int> years = GetYearsForSeasonalData(timeSeries.FromDateTime, timeSeries.ToDateTime);

            int columnSymbolsCount = timeSeries.ColsMetaCols.Count();
            // Normally there is one column group per ColsMetaCols entry. With hidden formula
            // references, only visible columns are counted, and colLength is reset to that count
            // plus 1 plus TimeColumnCount, so source columns past the visible ones are not copied.
            if (timeSeries.ContainsHiddenFormulaReferences)
            {
                columnSymbolsCount = timeSeries.ColumnsSymbols.Count(o => !o.Value.IsFormulaReferenceHiddenColumn);
                colLength = timeSeries.ColumnsSymbols.Count(o => !o.Value.IsFormulaReferenceHiddenColumn) + 1 + timeSeries.TimeColumnCount;
            }

            // For example, 2 symbol columns over 3 years give 2*3+1 = 7 columns; there is a single
            // header row, hence rows + 1.
            int cols = columnSymbolsCount*years.Count + 1; // 1 additional column for 'Date'
            int rows = dates.Count;

            var dataArrayHelper = new object[rows + 1, cols];
            var numberArrayHelper = new object[rows + 1, cols];
            var highlightArrayHelper = new bool[rows + 1, cols];
            var coloringArrayHelper = new bool[rows + 1, cols];

            // Every row is keyed on the year of the first date, and each source date is moved into
            // that year before lookup.
            int sampleYear = dates[0].Year;

            dataArrayHelper[0, 0] = "Date";
            for (int i = 0; i < dates.Count; i++)
            {
                dataArrayHelper[i + 1, 0] = dates[i];
                numberArrayHelper[i + 1, 0] = AddinConstants.SEASONAL_DATE_FORMAT;
                highlightArrayHelper[i + 1, 0] = false;
                coloringArrayHelper[i + 1, 0] = false;
            }

            //write year in row 0, year offset by symboul count
            for (int i = 0; i < columnSymbolsCount; i++)
            {
                for (int j = 0; j < years.Count; j++)
                {
                    // Years repeat for each symbol column: with 2019, 2020 and 2021 and two
                    // columns, columns 1-3 hold the years for the first column and 4-6 for the
                    // second.
                    int colIndex = i*years.Count + j + 1;
                    dataArrayHelper[0, colIndex] = years[j];
                    numberArrayHelper[0, colIndex] = AddinConstants.NUMBER_FORMAT_GENERAL;
                    highlightArrayHelper[0, colIndex] = false;
                    coloringArrayHelper[0, colIndex] = false;
                }
            }

            // yearIndexes is read from the header row just written and is searched by year to find
            // the position inside a column group.
            IList<int> yearIndexes = GetYearForColumns(dataArrayHelper);

            //copy over values in the dataArray
            for (int i = 1; i < rowLength; i++)
            {
                if (dataArray[i, 0] is DateTime)
                {
                    var tmpDate = (DateTime) dataArray[i, 0];

                    // get row index but compare date by month and day only
                    var tmpOnlyDate = new DateTime(sampleYear, tmpDate.Month, tmpDate.Day);
                    int tmpOnlyYear = tmpDate.Year;
                    // IndexOf matches the rebuilt date, so only the month and day of the source
                    // date matter; days not found are skipped.
                    int index = dates.IndexOf(tmpOnlyDate);
                    if (index >= 0)
                    {
                        var rowIndex = index + 1;

                        // copy over whole row
                        for (int j = 1; j < colLength; j++)
                        {
                            int yIdx = yearIndexes.IndexOf(tmpOnlyYear); // base in year

                            int colInYearOffset;
                            // The column is the year's position plus one, shifted by one whole
                            // group of years per source column. With 3 years and the year at
                            // position 1, source column 1 goes to 2 and source column 2 goes to
                            // 1+1+3 = 5. The j == 1 branch gives the same value as the general
                            // formula.
                            if (j == 1)
                            {
                                // base year column
                                colInYearOffset = yearIndexes.IndexOf(tmpOnlyYear) + 1;
                            }
                            else
                            {
                                // iterate on all time column
                                colInYearOffset = yearIndexes.IndexOf(tmpOnlyYear) + 1 + (j - 1)*years.Count;
                            }

                            dataArrayHelper[rowIndex, colInYearOffset] = dataArray[i, j];
                            numberArrayHelper[rowIndex, colInYearOffset] = numberFormatArray[i, j];
                            if (highlightingArray != null)
                            {
                                highlightArrayHelper[rowIndex, colInYearOffset] = highlightingArray[i, j];
                            }
                            if (coloringArray != null)
                            {
                                coloringArrayHelper[rowIndex, colInYearOffset] = coloringArray[i, j];
                            }
                        }
                    }
                }
            }

            return new Tuple<object[,], object[,], bool[,], bool[,]>(dataArrayHelper, numberArrayHelper, highlightArrayHelper, coloringArrayHelper);
        }

        #endregion

        #region convert MpTimeSeries properties to Feed extended query string values

        /// <summary>
        /// Groups the non-formula symbols by feed. For each feed it serializes a JSON array holding
        /// one object of lower-cased key/value pairs per symbol, such as [{"name":"value"}]. The
        /// result maps each feed name to its JSON string.
        /// </summary>
        public static Dictionary<string, string> BuildPayload4MetadataByFeed(MpTimeSeries timeSeries)
        {
            var feedMetadata = new Dictionary<string, List<Dictionary<string, string>>>();
            var payloadDict = new Dictionary<string, string>();

            foreach (var symbol in timeSeries.Symbols)
            {
                if (symbol.IsFormula)
                {
                    continue; // we don't want formula to be in this
                }

                // add new attributes to this metaMdataDict then json serialize into metaMdataVal
                List<Dictionary<string, string>> metaMdataList = new List<Dictionary<string, string>>();
                // The list is either fetched or registered under the feed name, so all symbols of
                // one feed accumulate in one list.
                if (feedMetadata.ContainsKey(symbol.FeedName))
                {
                    metaMdataList = feedMetadata[symbol.FeedName];
                }
                else
                {
                    // that means a new metadata dictionary 
                    feedMetadata[symbol.FeedName] = metaMdataList;
                }

                var dict = new Dictionary<string, string>();
                foreach (var keyValue in symbol.KeyValues)
                {
                    // Keys and values are lower-cased; two keys of one symbol that differ only in
                    // case make Dictionary.Add throw ArgumentException.
                    dict.Add(keyValue.Key.ToLower(), keyValue.Value.ToLower());
                }

                metaMdataList.Add(dict);
            }

            foreach (var symbolEntry in feedMetadata)
            {
                if (symbolEntry.Value.Count > 0)
                {
                    var jscript = new JavaScriptSerializer();
                    string symbolStr = jscript.Serialize(symbolEntry.Value);
                    payloadDict.Add(symbolEntry.Key, symbolStr);
                }
            }

            return payloadDict;
        }

        #endregion

        /// <summary>
        /// Compare
        /// </summary>
        /// <param name="str1"></param>
        /// <param name="str2"></param>
        /// <returns></returns>
        public static bool StringsAreDifferent(string str1, string str2)
        {
            // Null and empty are treated alike: two blank strings count as equal, and one blank
            // with one non-blank count as different. Two non-blank strings differ only if they
            // still differ after trimming, compared case-insensitively in the current culture, so
            // ' abc' and 'ABC ' count as equal.
            if (String.IsNullOrEmpty(str1) && !String.IsNullOrEmpty(str2))
            {
                return true;
            }
            if (!String.IsNullOrEmpty(str1) && String.IsNullOrEmpty(str2))
            {
                return true;
            }
            // Both strings are non-null.
            if (!String.IsNullOrEmpty(str1) && !String.IsNullOrEmpty(str2) && !str1.Trim().Equals(str2.Trim(), StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        #region private methods

        /// <summary>
        /// Rebuilds ColumnsSymbols from Symbols, one entry per symbol keyed by
        /// GetColumnStringFromFeedFields, and fills each entry's SymbolList. It then sizes the
        /// per-chunk response and error lists to that count and rebuilds the header lists. Hidden
        /// formula reference columns are left out when ContainsHiddenFormulaReferences is set. The
        /// merge and reshape methods in this class read the lists it rebuilds.
        /// </summary>
        public static void SetQueryString(MpTimeSeries timeSeries)
        {
            // The basic idea here is to produce a string array of chunks that can be 
            // ORed together ([0] OR [1] OR [2] OR [3] OR ...) for consolidation.
            timeSeries.ColumnsSymbols = new List<KeyValuePair<string, MpColumnSymbolData>>();

            //just reassemlbe symbols to columnsSymbols
            foreach (var symbols in timeSeries.Symbols)
            {
                // Build Column in "fieldName1,fieldName2" or Formula FxInfo 
                string columnDisplayCollectionKey = GetColumnStringFromFeedFields(symbols);

                // Keep track of all request
                MpColumnSymbolData columnSymbolData = new MpColumnSymbolData
                {
                    SelectedColumns = symbols.SelectedColumns,
                    FeedName = symbols.FeedName,
                    Formula = symbols.IsFormula ? symbols.DisplayStr : string.Empty,
                    BasketRowFormulaReferenceInfo = (symbols.IsFormula ? symbols.FormulaReferenceInfo : string.Empty),
                    IsFormulaReferenceHiddenColumn = symbols.IsFormulaReferenceHiddenColumn,
                    TimeAverageUnit = symbols.TimeAverageUnit,
                    Currency = symbols.GetHeaderCurrency(),
                    Unit = symbols.GetHeaderUnit(),
                };

                // The list accepts the same key twice, for example two symbols on one feed with
                // the same fields, and each keeps its own entry.
                timeSeries.ColumnsSymbols.Add(
                    new KeyValuePair<string, MpColumnSymbolData>(columnDisplayCollectionKey, columnSymbolData));

                AddSymbolToSymbolList(symbols, columnSymbolData);
            }

            // There is one chunk per ColumnsSymbols entry. Both init methods size their lists from
            // this count, so it is set before they run.
            timeSeries.TotalNumOfChunks = timeSeries.ColumnsSymbols.Count;

            // Each chunk keeps a separate response string. This allows for better error reporting
            // when one secId is already a reference symbol (i.e. a symbol belonging to a basket).
            InitializeResponseData(timeSeries);

            // Same principle as above, let's treat errors individually.
            InitializeErrMsgs(timeSeries);

            if (timeSeries.ContainsHiddenFormulaReferences)
            {
                // Consider the hidden columns as NOT required for the output headers.
                // These hidden columns pertain to the formula bar references of the output symbols.
                RebuildHeaderData(timeSeries, false);
                return;
            }

            //rebuild from list
            // by default, headers are constructed using hidden columns where applicable. Hidden columns pertain
            // to the formula bar references of the output symbols.
            RebuildHeaderData(timeSeries, true);
        }

        /// <summary>
        /// MpHeaderDataList is built first because every other list is a projection of it in the
        /// same order. Index k therefore refers to the same output column across GrossSymbols,
        /// GrossColsMetaCols, ColsMetaCols, SymbolFeeds, GrossDesc and GrossFunctionLetters.
        /// </summary>
        public static void RebuildHeaderData(MpTimeSeries timeSeries, bool includeInvisibleCols = true)
        {
            // Rebuild total column (Gross) lists for comparison and final header display
            timeSeries.MpHeaderDataList = GetHeaderData(timeSeries, includeInvisibleCols);

            timeSeries.GrossSymbols = GetGrossSymbols(timeSeries);

            timeSeries.GrossColsMetaCols = GetGrossColsMetaCols(timeSeries);
            timeSeries.ColsMetaCols = GetColsMetaCols(timeSeries);

            // Used to create the MCD Query
            timeSeries.SymbolFeeds = GetSymbolFeeds(timeSeries);

            // Used to create the final data table
            timeSeries.GrossDesc = GetGrossDesc(timeSeries);

            // Reference list of formula letters that correspond to the above columns
            timeSeries.GrossFunctionLetters = GetGrossFunctionLetters(timeSeries);
        }

        /// <summary>
        /// Adds one empty string per chunk so ErrMsgOfChunks can be indexed by chunk number;
        /// InitializeResponseData does the same for ResponsesDataOfChunks.
        /// </summary>
        static void InitializeErrMsgs(MpTimeSeries timeSeries)
        {
            int len = timeSeries.TotalNumOfChunks;
            timeSeries.ErrMsgOfChunks = new List<string>(len);
            for (int i = 0; i < len; i++)
            {
                timeSeries.ErrMsgOfChunks.Add(string.Empty);
            }
        }

        static void InitializeResponseData(MpTimeSeries timeSeries)
        {
            int len = timeSeries.TotalNumOfChunks;
            timeSeries.ResponsesDataOfChunks = new List<string>(len);
            for (int i = 0; i < len; i++)
            {
                timeSeries.ResponsesDataOfChunks.Add(string.Empty);
            }
        }

        /// <summary>
        /// Descriptions come from the headers built by GetHeaderData; MergeMetaDataIntoData may
        /// replace this list later.
        /// </summary>
        static IEnumerable<string> GetGrossDesc(MpTimeSeries timeSeries)
        {
            return timeSeries.MpHeaderDataList.Select(headerData => headerData.SymbolDescription).ToList();
        }

        /// <summary>
        /// Compares a comma-joined value list, as built by GetHeaderData (for example 'DJI,X'),
        /// with each symbol's KeyValueStr, ignoring case. Returns the first match's Description, or
        /// an empty string when nothing matches.
        /// </summary>
        static string GetDescriptionForSymbolKeys(IEnumerable<MpTimeSeriesSymbols> symbols, string symbolKeys)
        {
            foreach (var symbol in symbols)
            {
                if (symbol.KeyValueStr.ToLower() == symbolKeys.ToLower())
                {
                    return symbol.Description;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// e.g. [0]DJI|NKY, [1]SPX|VIX
        /// </summary>
        /// <param name="timeSeries"></param>
        /// <returns></returns>
        static IEnumerable<string> GetGrossSymbols(MpTimeSeries timeSeries)
        {
            return timeSeries.MpHeaderDataList.Select(headerData => headerData.SymbolsNamesAndValuesCombined).ToList();
        }

        /// <summary>
        /// Lists the feed for each output column, in header order.
        /// </summary>
        static IList<string> GetSymbolFeeds(MpTimeSeries timeSeries)
        {
            return timeSeries.MpHeaderDataList.Select(headerData => headerData.SymbolFeedName).ToList();
        }

        /// <summary>
        /// Builds a new array in final column order. The first TimeColumnCount + 1 columns are
        /// copied unchanged, and every other source column moves to the final index that
        /// GenerateDataColumnRemaps gives it, with coloring and highlight flags moving alongside.
        /// Source columns with no mapping are dropped, and final columns with no source, such as
        /// metadata columns, stay null. Null input or null Data returns null.
        /// </summary>
        static ProcessedDataForCorrectionsChanges AdjustColsIfNeeded(MpTimeSeries timeSeries, ProcessedDataForCorrectionsChanges changesData)
        {
            if (changesData == null)
            {
                return null;
            }

            object[,] data = changesData.Data;
            bool[,] coordinates4Coloring = changesData.Coordinates4Coloring;
            bool[,] coordinates4Highlight = changesData.Coordinates4Highlight;
            if (data == null)
            {
                return null;
            }

            int colCount = data.GetUpperBound(0) + 1;
            int colLength = data.GetUpperBound(1) + 1;
            // colCount holds the row count here. At least two rows are created, so row 1 exists
            // for MergeMetaDataIntoData even when the response had only its header row.
            if (colCount < 2)
            {
                colCount = 2; // There should be at least 2 lines in data table, one for fields, another for records.
            }

            // Apply pre-reordered data array, only reorder "ColsMetaCols" part
            int metaColumnCount = timeSeries.TimeColumnCount + 1;
            int totalColumnCount = timeSeries.ColsMetaCols.Count() + metaColumnCount;

            var result = new object[colCount, totalColumnCount];
            bool[,] tmpColoring = coordinates4Coloring == null ? null : new bool[colCount, totalColumnCount];
            bool[,] tmpHighlight = coordinates4Highlight == null ? null : new bool[colCount, totalColumnCount];

            int dataRowCount = data.GetUpperBound(0) + 1;

            // 1. copy first metaInformationCloumns
            for (int i = 0; i < metaColumnCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    // Padded rows beyond the source row count stay null.
                    if (dataRowCount > j)
                    {
                        result[j, i] = data[j, i];
                        if (coordinates4Coloring != null)
                        {
                            tmpColoring[j, i] = coordinates4Coloring[j, i];
                        }
                        if (coordinates4Highlight != null)
                        {
                            tmpHighlight[j, i] = coordinates4Highlight[j, i];
                        }
                    }
                }
            }

            // 2. then adjust others columns
            IDictionary<int, int> dataColumnTarget = GenerateDataColumnRemaps(timeSeries);
            // orig counts data columns after the leading ones. With TimeColumnCount 1 (2 leading
            // columns) and remaps 0 to 1 and 1 to 0, source column 2 goes to column 3 and source
            // column 3 goes to column 2.
            for (int orig = 0; orig < colLength - metaColumnCount; orig++)
            {
                if (dataColumnTarget.ContainsKey(orig))
                {
                    int origIndex = orig + metaColumnCount;
                    int targetIndex = dataColumnTarget[orig] + metaColumnCount;

                    for (int j = 0; j < dataRowCount; j++)
                    {
                        result[j, targetIndex] = data[j, origIndex];
                        if (coordinates4Coloring != null)
                        {
                            tmpColoring[j, targetIndex] = coordinates4Coloring[j, origIndex];
                        }
                        if (coordinates4Highlight != null)
                        {
                            tmpHighlight[j, targetIndex] = coordinates4Highlight[j, origIndex];
                        }
                    }
                }
            }
            return new ProcessedDataForCorrectionsChanges
            {
                Data = result,
                Coordinates4Coloring = tmpColoring,
                Coordinates4Highlight = tmpHighlight
            };
        }

        /// <summary>
        /// Returns a metadata value only for a meta column whose feed equals curFeed and whose
        /// symbol name/value pairs match the dictionary according to IsSameSymbol; otherwise it
        /// returns an empty string.
        /// </summary>
        protected static string GetMetaColumnValue(string curFeed, MpHeaderData headerData, 
            Dictionary<string, string> caseInsensitiveMetaDataDict)
        {
            string metaValue = "";
            if (!headerData.Column.IsMetaColumn)
            {
                return metaValue;
            }
            // check feed name and SymbolNamesAndValuesCombined to determine same symbol
            if (curFeed != headerData.SymbolFeedName || !IsSameSymbol(headerData, caseInsensitiveMetaDataDict))
            {
                return metaValue;
            }

            // consider case-insensitive
            if (!caseInsensitiveMetaDataDict.TryGetValue(headerData.Column.fieldName, out metaValue))
            {
                // A failed TryGetValue sets metaValue to null, so when neither fieldName nor
                // fieldDisplayName is found the result is null rather than empty; the caller tests
                // it with IsNullOrEmpty.
                caseInsensitiveMetaDataDict.TryGetValue(headerData.Column.fieldDisplayName, out metaValue);
            }

            return metaValue;
        }

        /// <summary>
        /// Writes metadata values into row 1 of an already reordered array, one pass per feed and
        /// per metadata dictionary, so a later matching dictionary overwrites an earlier one. Does
        /// nothing when there are no MetaColumns. When NumOfCols is 0 and the series has no
        /// description, GrossDesc is replaced with descriptions read from the metadata.
        /// </summary>
        static void MergeMetaDataIntoData(MpTimeSeries timeSeries, object[,] dataArray, bool isChangesData)
        {
            if (timeSeries.MetaColumns == null || !timeSeries.MetaColumns.Any())
            {
                return;
            }

            string metaValue;

            Dictionary<string, List<Dictionary<string, string>>> dictOfList = GetListOfMetaData(timeSeries);

            foreach (var keyAndValue in dictOfList)
            {
                var curFeed = keyAndValue.Key; // feed_name
                var listsOfDicts = keyAndValue.Value; //List<Dictionary<string, string>>

                foreach (var metaDataDict in listsOfDicts)
                {
                    // This check is required even if we remove empty dicts from list in function:
                    // GetListOfMetaData(...) (see bottom of function), as _Symbols.Metadata4SymbolsByFeed may have null entries.
                    if (metaDataDict != null)
                    {
                        // key from JSON was inserted into Dictionary verbatim.  Now use a case insensitive collection of
                        // the same data since feeds might return the symbol/value pairs with different case.
                        var caseInsensitiveMetaData = new Dictionary<string, string>(metaDataDict, StringComparer.OrdinalIgnoreCase);

                        // After insert times col, meta columms start to put
                        int colIdx = timeSeries.TimeColumnCount; // timestamp end index

                        // colIdx starts at TimeColumnCount and is raised before each use, so
                        // header k lands in column TimeColumnCount + 1 + k. That is the same
                        // offset AdjustColsIfNeeded adds to each final index.
                        foreach (var headerData in timeSeries.MpHeaderDataList)
                        {
                            colIdx++;
                            metaValue = GetMetaColumnValue(curFeed, headerData, caseInsensitiveMetaData);

                            if (!string.IsNullOrEmpty(metaValue))
                            {
                                // Only row 1, the first data row, receives metadata; an empty or
                                // missing value leaves the cell as it was.
                                dataArray[1, colIdx] = metaValue;
                            }
                        }
                    }
                }
            }

            // Update GrossDesc with meta data
            if (timeSeries.NumOfCols == 0 && !timeSeries.HasDesc)
            {
                // to get Desc from metadata, we need run all columns no combine symbol for same feed?
                timeSeries.GrossDesc = GetDescFromDict(timeSeries, dictOfList);
            }
        }

        /// <summary>
        /// Rebuilds 'name=value' pairs from the metadata for the header's symbol names, in the
        /// header's order, passing each value through EscapeValue4Display as GetHeaderData does.
        /// The result is compared with SymbolsNamesAndValuesCombined, ignoring case. A name missing
        /// from the metadata is escaped as an empty string.
        /// </summary>
        static bool IsSameSymbol(MpHeaderData head, Dictionary<string, string> metaData)
        {
            string sameKVs = "";
            foreach (string symbolKey in head.SymbolNames)
            {
                string symbolValue = "";
                metaData.TryGetValue(symbolKey, out symbolValue);
                sameKVs += string.Format("{0}={1},", symbolKey, ExcelDataServiceBase.EscapeValue4Display(symbolValue ?? string.Empty));
            }

            // Removes the comma that follows the last pair.
            sameKVs = sameKVs.TrimEnd(',');

            return String.Compare(head.SymbolsNamesAndValuesCombined, sameKVs, true) == 0;
        }

        /// <summary>
        /// Decodes each feed's JSON array in Metadata4SymbolsByFeed into a list of string
        /// dictionaries keyed by feed name, dropping empty dictionaries. A null array entry stays
        /// in the list, and the caller checks for it.
        /// </summary>
        static Dictionary<string, List<Dictionary<string, string>>> GetListOfMetaData(MpTimeSeries timeSeries)
        {
            // Convert JSON String back the List<Dictionary<string, string>> objects
            var feedMetaList = new Dictionary<string, List<Dictionary<string, string>>>();
            foreach (var keyAndValue in timeSeries.Metadata4SymbolsByFeed)
            {
                var curFeed = keyAndValue.Key;
                var jsonStr = keyAndValue.Value;
                var jscript = new JavaScriptSerializer();
                var feedList = jscript.Deserialize<List<Dictionary<string, string>>>(jsonStr);
                feedList.RemoveAll(dict => dict.Count == 0); //remove from list all emmpty dict
                feedMetaList[curFeed] = feedList;
            }

            return feedMetaList;
        }

        /// <summary>
        /// Lazy iterator: nothing is read until GrossDesc is enumerated, and it is read again on
        /// each enumeration. It yields one value per header for each of NumOfSeasonalAnalysisYears,
        /// so 2 years and 3 headers give 6 values. Each value is 'mcd_description' from the first
        /// dictionary of the header's feed, or empty when the feed, dictionary or key is missing; a
        /// year count of 0 yields nothing.
        /// </summary>
        static IEnumerable<string> GetDescFromDict(MpTimeSeries timeSeries, Dictionary<string, List<Dictionary<string, string>>> dictList)
        {
            for (int i = 0; i < timeSeries.NumOfSeasonalAnalysisYears; i++)
            {
                foreach (var headerData in timeSeries.MpHeaderDataList)
                {
                    List<Dictionary<string, string>> lists;
                    string descValue = "";
                    if (dictList.TryGetValue(headerData.SymbolFeedName, out lists))
                    {
                        if (lists.Count > 0)
                        {
                            if (!lists[0].TryGetValue("mcd_description", out descValue))
                            {
                                descValue = "";
                            }
                        }
                    }

                    yield return descValue;
                }
            }
        }

        /// <summary>
        /// Maps each header's ColumnOriginalDataIndex, its position among the source data columns,
        /// to its ColumnFinalIndex. Meta columns carry -1 and are left out. ToDictionary throws
        /// ArgumentException if two headers share an original index.
        /// </summary>
        static IDictionary<int, int> GenerateDataColumnRemaps(MpTimeSeries timeSeries)
        {
            // Generate a remapping data structure to convert original chunked data columns into final ordering
            // as specified by the user.
            return timeSeries.MpHeaderDataList
                .Where(mpHeaderData => (mpHeaderData.ColumnOriginalDataIndex >= 0))
                .ToDictionary(mpHeaderData => mpHeaderData.ColumnOriginalDataIndex,
                              mpHeaderData => mpHeaderData.ColumnFinalIndex);
        }

        /// <summary>
        /// Builds the key for a ColumnsSymbols entry. Formulas get '##Fx|' plus the letter, such as
        /// '##Fx|A'; GetHeaderData recognises this prefix and GetFunctionLetterFromSymbolKey splits
        /// it at the '|'. Other symbols get the feed name, '|' and the comma-joined field names,
        /// such as 'FEED|LATESTPRICE,VOLUME'.
        /// </summary>
        static string GetColumnStringFromFeedFields(MpTimeSeriesSymbols symbols)
        {
            if (symbols.IsFormula)
            {
                return "##Fx|" + symbols.FormulaLetter; // It can be any unique string.
            }

            var buf = new StringBuilder();
            buf.Append(symbols.FeedName).Append('|');

            bool first = true;
            foreach (FeedFields feedField in symbols.SelectedColumns)
            {
                if (!first)
                {
                    buf.Append(",");
                }
                else
                {
                    first = false; // By convention we never want a leading comma
                }
                buf.Append(feedField.fieldName);
            }
            return buf.ToString();
        }

        /// <summary>
        /// key and value will show below
        /// e.g.
        ///     fieldDisplayName:[Last Price]; fieldName:[LATESTPRICE]; fieldValue:[LATESTPRICE]; 
        ///     fieldDisplayName:[Volume]; fieldName:[VOLUME]; fieldValue:[VOLUME]; 
        ///     fieldDisplayName:[Desc]; fieldName:[INDEXDESCRIPTION]; fieldValue:[INDEXDESCRIPTION]; 
        ///     fieldDisplayName:[Broker Code]; fieldName:[INSERTUSER]; fieldValue:[INSERTUSER]; 
        ///     fieldDisplayName:[Insert Times]; fieldName:[InsertTimes]; fieldValue:[InsertTimes]; 
        /// key:SymbolValue(s), value:ordered symbol names
        /// e.g.
        ///     Key: DJI, Value: Symbol
        ///     Key: NKY, Value: Symbol
        /// </summary>
        /// <param name="symbols"></param>
        /// <param name="symbolData"></param>
        static void AddSymbolToSymbolList(MpTimeSeriesSymbols symbols, MpColumnSymbolData symbolData)
        {
            // SymbolList is created once per MpColumnSymbolData with case-insensitive keys. Each
            // call appends every KeyValues value under its name, so names that differ only in case
            // share one list. GetHeaderData later reads index i from each list, taking the first
            // list's length as the count.
            if (symbolData.SymbolList == null)
            {
                symbolData.SymbolList = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            }

            List<string> symbolValuesList;
            foreach (KeyValuePair<string, string> symbolName2ValueMap in symbols.KeyValues)
            {
                if (symbolData.SymbolList.ContainsKey(symbolName2ValueMap.Key))
                {
                    // Need add values into previous List
                    symbolValuesList = symbolData.SymbolList[symbolName2ValueMap.Key];
                    symbolValuesList.Add(symbolName2ValueMap.Value);
                }
                else
                {
                    symbolValuesList = new List<string>();
                    symbolValuesList.Add(symbolName2ValueMap.Value);
                    symbolData.SymbolList.Add(symbolName2ValueMap.Key, symbolValuesList);
                }
            }
        }

        /// <summary>
        /// Gives one letter per output column, taken from each header's Column, in header order.
        /// </summary>
        static IList<string> GetGrossFunctionLetters(MpTimeSeries timeSeries)
        {
            return timeSeries.MpHeaderDataList.Select(headerData => GetFunctionLetterFromFeedFields(headerData)).ToList();
        }

        static string GetFunctionLetterFromFeedFields(MpHeaderData headerData)
        {
            return headerData.Column.FunctionLetter;
        }

        /// <summary>
        /// handles compare column count of the response chunks
        /// e.g.
        ///     fieldDisplayName:[Last Price]; fieldName:[LATESTPRICE]; fieldValue:[LATESTPRICE]; 
        ///     fieldDisplayName:[Volume]; fieldName:[VOLUME]; fieldValue:[VOLUME]; 
        ///     fieldDisplayName:[Desc]; fieldName:[INDEXDESCRIPTION]; fieldValue:[INDEXDESCRIPTION]; 
        ///     fieldDisplayName:[Broker Code]; fieldName:[INSERTUSER]; fieldValue:[INSERTUSER]; 
        ///     fieldDisplayName:[Insert Times]; fieldName:[InsertTimes]; fieldValue:[InsertTimes]; 
        ///     output
        ///     [LATESTPRICE], [VOLUME], [INDEXDESCRIPTION], [INSERTUSER], [InsertTimes]
        /// </summary>
        /// <param name="timeSeries"></param>
        /// <returns></returns>
        static IList<string> GetGrossColsMetaCols(MpTimeSeries timeSeries)
        {
            return timeSeries.MpHeaderDataList.Select(headerData => GetColumnNameFromFeedFields(headerData, timeSeries)).ToList();
        }

        /// <summary>
        /// ColsMetaCols.Count() fixes the data width in AdjustColsIfNeeded and the number of column
        /// groups in ArrayDataForSeasonalData.
        /// </summary>
        static IList<FeedFields> GetColsMetaCols(MpTimeSeries timeSeries)
        {
            return timeSeries.MpHeaderDataList.Select(headerData => headerData.Column).ToList();
        }

        static string GetColumnNameFromFeedFields(MpHeaderData headerData, MpTimeSeries timeSeries)
        {
            var buf = new StringBuilder();

            if (timeSeries.ContainsFormulas)
            {
                buf.Append(headerData.Column.FunctionLetter);
                if (headerData.IsFormulaHeader)
                {
                    buf.Append('=');
                }
                else
                {
                    buf.Append('|');
                }
            }

            if (headerData.Column.IsMetaColumn)
            {
                buf.Append("@");
            }

            buf.Append(headerData.Column.fieldName);

            // don't include TimeAvergae|Currency|UOM in the result if it's a MetaColumn, a Formula Header, or the "InsertTimes" column
            if (headerData.Column.IsMetaColumn
                || headerData.IsFormulaHeader
                || headerData.Column.fieldDisplayName.Equals("insertTimes", StringComparison.CurrentCultureIgnoreCase))
            {
                return buf.ToString();
            }

            return AppendConversionInfo(buf, headerData.TimeAverageUnit, headerData.Currency, headerData.Unit);
        }

        /// <summary>
        /// TimeAvg|Default|Default
        /// Default|Default|Default
        /// Default|Default|JPY
        /// Monthly|Default|Default
        /// Monthly|Default|JPY
        /// Monthly|JPY|PET
        /// 
        /// TimeAvg|Default|Default -> ""
        /// Default|Default|Default -> ""
        /// Default|Default|JPY -> "|JPY";
        /// Monthly|Default|Default -> "|Monthly";
        /// Monthly|Default|JPY -> "|Monthly|JPY"
        /// Monthly|JPY|PET -> "|Monthly|JPY|PET"
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="timeAverageUnit"></param>
        /// <param name="currency"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string AppendConversionInfo(StringBuilder columnName, TimeAverageUnit timeAverageUnit, string currency, string unit)
        {
            // e.g. price|TimeAvg|USD|Thousand
            const string DEFAULT_UOM = "|Default"; // "Default" is the convention from the previous functionality
            // All three parts are written, with '|Default' for a default time average or for a
            // blank currency or unit, and then only trailing '|Default' pieces are removed.
            // Default/blank/blank leaves the name bare, default/blank/'JPY' keeps
            // '|Default|Default|JPY', and U/'JPY'/blank gives '|U|JPY'. The StringBuilder passed
            // in is appended to as well.
            if (timeAverageUnit != TimeAverageUnit.Default)
            {
                columnName.Append('|').Append(timeAverageUnit);
            }
            else
            {
                columnName.Append(DEFAULT_UOM);
            }
            if (!string.IsNullOrWhiteSpace(currency))
            {
                columnName.Append('|').Append(currency);
            }
            else
            {
                columnName.Append(DEFAULT_UOM);
            }
            if (!string.IsNullOrWhiteSpace(unit))
            {
                columnName.Append('|').Append(unit);
            }
            else
            {
                columnName.Append(DEFAULT_UOM);
            }
            string result = columnName.ToString();
            //remove all tailing "|Default" 
            while (result.EndsWith(DEFAULT_UOM))
            {
                result = result.Substring(0, result.Length - DEFAULT_UOM.Length);
            }
            return result;
        }

        /// <summary>
        /// FX|displayString|fieldName|
        /// </summary>
        /// <param name="column"></param>
        /// <param name="containsFormulas"></param>
        /// <returns></returns>
        public static FeedFields GetFeedFieldsFromString(string column, bool containsFormulas)
        {
            // The string can be in any of the following formats --
            //     Close[FX]
            //     @InsertTimes[InsertTimes]
            //     @Desc[INDEXDESCRIPTION]
            //     [FX]
            //     Feed Fields can be of the form (case insensitive) --
            //         A)     `fieldDisplayName|fieldName|fieldValue`
            //         B)     `fieldDisplayName|fieldName`
            //         C)           `fieldName` NOTE: This will be used only for Index futures and options like indices
            // In case of Formulas --
            //     A)     `[FX]`
            //     B)     `FX|displayString|fieldName`
            // In case of metadata --
            //     A)     `@InsertTimes[InsertTimes]`
            //     B)     `@Desc[INDEXDESCRIPTION]`

            var bracketIndex = column.Trim().Split('|');
            // Parses one column spec split on '|'. With formulas, a first piece containing '='
            // gives the letter before the '=' and the field after it, as in 'A=LATESTPRICE'.
            // Otherwise the first piece is the letter and the second is the field, as in
            // 'A|LATESTPRICE', and a missing second piece throws. '(Hidden)' is removed from the
            // letter. Without formulas only the first piece is used and the letter stays empty;
            // fieldValue keeps the untrimmed input.
            string columnDisplayName = String.Empty;
            string columnFieldName;
            if (containsFormulas)
            {
                string temp = bracketIndex[0].Trim();
                if (temp.Contains("="))
                {
                    string[] displayAndField = temp.Split(new[] {"="}, StringSplitOptions.None);
                    columnDisplayName = displayAndField[0].Trim();
                    columnDisplayName = columnDisplayName.Replace("(Hidden)", "");
                    columnFieldName = displayAndField[1].Trim();
                }
                else
                {
                    columnDisplayName = bracketIndex[0].Trim();
                    columnDisplayName = columnDisplayName.Replace("(Hidden)", "");
                    if (bracketIndex.Length < 2)
                    {
                        throw new ApplicationException("Invalid formula column: " + column + ".");
                    }
                    columnFieldName = bracketIndex[1].Trim();
                }
            }
            else
            {
                columnFieldName = bracketIndex[0].Trim();
            }

            FeedFields result = new FeedFields
            {
                FunctionLetter = columnDisplayName,
                fieldName = columnFieldName,
                fieldValue = column
            };
            // A leading '@' marks a metadata column and is stripped, so '@INDEXDESCRIPTION' gives
            // fieldName 'INDEXDESCRIPTION' with IsMetaColumn set.
            if (columnFieldName.StartsWith("@"))
            {
                result.IsMetaColumn = true;
                result.fieldName = columnFieldName.Remove(0, 1);
            }
            return result;
        }

        /// <summary>
        /// Builds the same suffix layout as AppendConversionInfo for a preview row, starting from
        /// the function data for a function row or from the selected column text otherwise.
        /// </summary>
        public static string GetColumnNameFromBasketControlRow(PreviewItem row)
        {
            //      [FX],
            //      [FX|@MetaKey|@MetaValue|TimeAvg|USD|Thousand],
            //      [AAA_Price|USD|Thousand], - enum "TimeAvg" is skipped
            //      [IBOV_Price|USD], - enum "TimeAvg" is skipped
            //      [IBOV_Price|TimeAvg]
            var buf = new StringBuilder();

            if (row.BasketRowIsFunction)
            {
                // Function
                buf.Append(row.BasketRowSymbolFunctionData);
            }
            else
            {
                // column
                buf.Append(row.SelectedColumnText);
            }

            // append "TimeAvg|Default|Default"
            const string DEFAULT_UOM = "|Default"; // "Default" is the convention from the previous functionality
            // Any exception from the row's time-average, currency or unit accessors is swallowed.
            // Whatever was appended before it stays, and trailing '|Default' pieces are still
            // removed.
            try
            {
                var timeAverageUnit = row.TimeAverageUnit;
                if (timeAverageUnit != TimeAverageUnit.Default)
                {
                    buf.Append('|').Append(timeAverageUnit);
                }
                else
                {
                    buf.Append(DEFAULT_UOM);
                }

                string currency = row.GetHeaderCurrency();
                if (!string.IsNullOrWhiteSpace(currency))
                {
                    buf.Append('|').Append(currency);
                }
                else
                {
                    buf.Append(DEFAULT_UOM);
                }

                string uom = row.GetHeaderUnit();
                if (!string.IsNullOrWhiteSpace(uom))
                {
                    buf.Append('|').Append(uom);
                }
                else
                {
                    buf.Append(DEFAULT_UOM);
                }
            }
            catch
            {
            }

            //remove all tailing "|Default" 
            string result = buf.ToString();
            while (result.EndsWith(DEFAULT_UOM))
            {
                result = result.Substring(0, result.Length - DEFAULT_UOM.Length);
            }
            return result;
        }

        /// <summary>
        /// Get symbol function letter from formula key like ##Fx|A
        /// </summary>
        /// <param name="symbolKey"></param>
        /// <returns></returns>
        static string GetFunctionLetterFromSymbolKey(string symbolKey)
        {
            // Without a '|', IndexOf returns -1, so the start is 0 and the whole key comes back;
            // '##Fx|A' gives 'A'.
            int startIndex = symbolKey.IndexOf('|') + 1;
            return symbolKey.Substring(startIndex);
        }

        /// <summary>
        /// Builds the single header for a formula column. Its symbol names and values stay empty,
        /// and ColumnOriginalDataIndex takes origDataColumn, so the formula's data column joins the
        /// remap. With hidden formula references, the combined feed names go into SymbolFeedName
        /// and the combined column names into SymbolsNamesAndValuesCombined. The combined reference
        /// string is appended after '|' to the formula in fieldName.
        /// </summary>
        static MpHeaderData CreateFormulaHeaderData(
            string columnSymbolsKey,
            MpColumnSymbolData columnsSymbols,
            int origDataColumn,
            int finalDataColumn,
            bool containsFormulaReferenceHiddenColumn)
        {
            // check and create hidden symbol info
            string feedNames = "";
            string symbolNamesCombined = "";
            string symbolReferenceFormulaString = "";
            if (containsFormulaReferenceHiddenColumn)
            {
                Tuple<string, string, string> combinedFormulaInfoResult = CombineOutputFormulaReferenceInfo(columnsSymbols.BasketRowFormulaReferenceInfo);
                feedNames = combinedFormulaInfoResult.Item1;
                symbolNamesCombined = combinedFormulaInfoResult.Item2;
                symbolReferenceFormulaString = combinedFormulaInfoResult.Item3;
            }

            FeedFields feedFields = new FeedFields
            {
                fieldName = String.IsNullOrWhiteSpace(symbolReferenceFormulaString) ? columnsSymbols.Formula : columnsSymbols.Formula + "|" + symbolReferenceFormulaString,
                FunctionLetter = GetFunctionLetterFromSymbolKey(columnSymbolsKey)
            };

            return new MpHeaderData
            {
                SymbolsNamesAndValuesCombined = symbolNamesCombined,
                SymbolNamesCombined = string.Empty,
                SymbolValuesCombined = string.Empty,
                SymbolNames = null,
                SymbolValues = null,
                SymbolFeedName = feedNames,
                Column = feedFields,
                SymbolDescription = string.Empty,
                ColumnFinalIndex = finalDataColumn,
                ColumnOriginalDataIndex = origDataColumn,
                IsFormulaHeader = true,
                TimeAverageUnit = columnsSymbols.TimeAverageUnit,
                Currency = columnsSymbols.Currency,
                Unit = columnsSymbols.Unit,
            };
        }

        /// <summary>
        /// this method recovers a formula reference map from the combined references of multiple feedss.
        /// each such reference in the map contains a 3-tuple of strings:
        /// [1]. the feed on which all the symbols are resident
        /// [2]. the column names pertaining to the symbols
        /// [3]. the referenced symbols (a combined value string) on the symbol named in [1]
        /// the 3-tuple serves as a value to its corresponding formula reference key in the map
        /// </summary>
        /// <param name="references"></param>
        /// <returns></returns>
        public static Dictionary<string, Tuple<string, string, string>> RecoverCombinedFormulaReferenceInfo(
            List<Tuple<string, string, string>> references)
        {
            // Reverses CombineOutputFormulaReferenceInfo: each input tuple holds three strings of
            // the form 'A[x]B[y]', which are split back into a map from reference key to (feed,
            // column name, reference). A tuple with any blank part is skipped, and a key already
            // seen in an earlier tuple keeps its first value. A key with no feed or column name
            // entry gets an empty string for that field.
            var info = new Dictionary<string, Tuple<string, string, string>>();
            if (references == null || references.Count <= 0)
            {
                return info;
            }

            foreach (var tuple in references)
            {
                string tmpFeedNames = tuple.Item1;
                string tmpSymbolNames = tuple.Item2;
                string tmpFormulaRefs = tuple.Item3;

                if (string.IsNullOrWhiteSpace(tmpFeedNames)
                    || string.IsNullOrWhiteSpace(tmpSymbolNames)
                    || string.IsNullOrWhiteSpace(tmpFormulaRefs))
                {
                    continue;
                }

                tmpFormulaRefs = tmpFormulaRefs.Trim();
                // must eventually become brace-balanced
                if (tmpFormulaRefs.StartsWith('('.ToString()) && tmpFormulaRefs.EndsWith(')'.ToString()))
                {
                    // A reference string wrapped in parentheses is replaced by the text inside;
                    // when the split reports failure in Item4, the whole tuple is skipped.
                    var prefix_infix_suffixResult = StringUtil.SplitStringInBracket(tmpFormulaRefs, '('.ToString(), ')'.ToString(), true);
                    if (!prefix_infix_suffixResult.Item4)
                    {
                        continue;
                    }
                    tmpFormulaRefs = prefix_infix_suffixResult.Item2;
                }
                var feedNameList = SplitCombinedReferences(tmpFeedNames);
                var symbolNameList = SplitCombinedReferences(tmpSymbolNames);
                var formulaRefList = SplitCombinedReferences(tmpFormulaRefs);

                var feedMap = SplitReferenceStringToMap(feedNameList);
                var symbolMap = SplitReferenceStringToMap(symbolNameList);

                var formulaRefMap = SplitReferenceStringToMap(formulaRefList);
                foreach (var bar in formulaRefMap)
                {
                    string formulaRef = bar.Key;
                    if (!info.ContainsKey(formulaRef))
                    {
                        var feedName = GetDictionaryValue(feedMap, formulaRef);
                        var symbolName = GetDictionaryValue(symbolMap, formulaRef);
                        info[formulaRef] = new Tuple<string, string, string>(feedName, symbolName, bar.Value);
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Returns an empty string when the key is absent.
        /// </summary>
        static string GetDictionaryValue(Dictionary<string, string> symbolMap, string key)
        {
            string result = "";
            if (symbolMap.ContainsKey(key))
            {
                result = symbolMap[key];
            }
            else
            {
                result = "";
            }
            return result;
        }

        static List<string> SplitCombinedReferences(string combinedReferences)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(combinedReferences))
            {
                return result;
            }

            // Turns 'A[x]B[y]' into ['A|x', 'B|y'] by splitting on the bracket pair again and
            // again. Each call's Item1 is used as the tag, Item2 as the value and Item3 as the
            // remainder passed to the next call, until Item4 is false. Blank input gives an empty
            // list.
            int loopCount = 0;
            var prefix_infix_suffixResult = StringUtil.SplitStringInBracket(
                combinedReferences,
                '['.ToString(),
                ']'.ToString(),
                true);

            while (prefix_infix_suffixResult.Item4)
            {
                loopCount += 1;
                // Stops after MAX_LOOP_COUNT pieces, so at most 1000 entries are returned.
                if (loopCount > MAX_LOOP_COUNT)
                {
                    break;
                }

                string tag = prefix_infix_suffixResult.Item1;
                string value = prefix_infix_suffixResult.Item2;
                string remnant = prefix_infix_suffixResult.Item3;
                result.Add(string.Format("{0}{1}{2}", tag, '|', value));
                prefix_infix_suffixResult = StringUtil.SplitStringInBracket(remnant, '['.ToString(), ']'.ToString(), true);
            }
            return result;
        }

        static Dictionary<string, string> SplitReferenceStringToMap(List<string> values)
        {
            var result = new Dictionary<string, string>();
            foreach (var s in values)
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    continue;
                }

                var keyvalueResult = StringUtil.SplitStringBySeparator(s, '|'.ToString(), true);
                if (!keyvalueResult.Item3)
                {
                    continue;
                }
                var tag = keyvalueResult.Item1;
                var value = keyvalueResult.Item2;
                if (!string.IsNullOrWhiteSpace(tag) && !string.IsNullOrWhiteSpace(value))
                {
                    // Only pairs whose tag and value are both non-blank are kept; when a tag
                    // repeats, the later value replaces the earlier one.
                    result[tag] = value;
                }
            }
            return result;
        }

        /// <summary>
        /// performs a combination of the formulaReferenceInfo string/object.  It finds common
        /// prefix and suffix strings (or text fragments) in the references and factors 
        /// them in the third tuple value.  The middle infix portion varies in these
        /// references, so it is stored separately for each referenced key.  In addition,
        /// the names of each referenced feed are also stored separately
        /// each such reference in the map contains a 3-tuple of strings:
        /// [1]. the feed on which all the symbols are resident
        /// [2]. the column names pertaining to the symbols
        /// [3]. the referenced symbols (a combined value string) on the symbol named in [1]
        /// the 3-tuple serves as a value to its corresponding formula reference key in the map
        /// </summary>
        /// <param name="formulaReferenceInfo"></param>
        /// <returns></returns>
        public static Tuple<string, string, string> CombineOutputFormulaReferenceInfo(string formulaReferenceInfo)
        {
            // Packs the parsed references into three strings, one per field, each a run of
            // key[value] pieces in reference order. References {A: (F1, Close, X), B: (F2, Price,
            // Y)} give 'A[F1]B[F2]', 'A[Close]B[Price]' and 'A[X]B[Y]'. A blank key is skipped,
            // and a blank field is left out of its own string only; no references give three empty
            // strings.
            var references = ParseFormulaReferenceInfo(formulaReferenceInfo);
            if (references.Count <= 0)
            {
                return new Tuple<string, string, string>("", "", "");
            }

            var feedNameList = new List<string>();
            var symbolNameList = new List<string>();
            var formulaRefList = new List<string>();

            foreach (var t in references)
            {
                var tmpReferenceKey = t.Item1;
                var tmpFeedName = t.Item2;
                var tmpSymbolName = t.Item3;
                var tmpFormulaRef = t.Item4;

                if (string.IsNullOrWhiteSpace(tmpReferenceKey))
                {
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(tmpFeedName))
                {
                    feedNameList.Add(string.Format("{0}[{1}]", tmpReferenceKey, tmpFeedName));
                }
                if (!string.IsNullOrWhiteSpace(tmpSymbolName))
                {
                    symbolNameList.Add(string.Format("{0}[{1}]", tmpReferenceKey, tmpSymbolName));
                }
                if (!string.IsNullOrWhiteSpace(tmpFormulaRef))
                {
                    formulaRefList.Add(string.Format("{0}[{1}]", tmpReferenceKey, tmpFormulaRef));
                }
            }

            string feedNames = string.Join(string.Empty, feedNameList);
            string symbolNames = string.Join(string.Empty, symbolNameList);
            string formulaRefString = string.Join(string.Empty, formulaRefList);

            return new Tuple<string, string, string>(feedNames, symbolNames, formulaRefString);
        }

        /// <summary>
        /// parses a JSON string that stores a collection of references.  The references contain a feed name,
        /// a column header, and a symbol reference string.
        /// </summary>
        /// <param name="formulaReferenceInfo"></param>
        public static List<Tuple<string, string, string, string>> ParseFormulaReferenceInfo(string formulaReferenceInfo)
        {
            // Expects a JSON object mapping each reference key to a three-item tuple, which
            // Newtonsoft reads from an object with Item1, Item2 and Item3. Blank input, or text
            // not starting with '{', gives an empty list, and a deserialization error is logged
            // and also gives an empty list.
            var references = new List<Tuple<string, string, string, string>>();

            if (string.IsNullOrWhiteSpace(formulaReferenceInfo) || !formulaReferenceInfo.StartsWith('{'.ToString()))
            {
                return references;
            }

            var jsonDictionary = new Dictionary<string, Tuple<string, string, string>>();
            try
            {
                jsonDictionary = JsonConvert.DeserializeObject
                    <Dictionary<string, Tuple<string, string, string>>>(formulaReferenceInfo);
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("ParseFormulaReferenceInfo failed, e={0}", e.Message));
                return references;
            }
            var reports = new Dictionary<string, Tuple<string, string, string>>();
            foreach (var item in jsonDictionary)
            {
                reports[item.Key] = new Tuple<string, string, string>(item.Value.Item1, item.Value.Item2, item.Value.Item3);
            }

            // Keys are ordered by length and then by the default string comparer, so 'B', 'AA',
            // 'A' come out as 'A', 'B', 'AA'.
            foreach (var key in reports.Keys.OrderBy(o => o.Length).ThenBy(o => o))
            {
                var fxInfoTuple3 = reports[key];
                references.Add(new Tuple<string, string, string, string>(key, fxInfoTuple3.Item1, fxInfoTuple3.Item2, fxInfoTuple3.Item3));
            }
            return references;
        }

        /// <summary>
        /// Expands ColumnsSymbols into one MpHeaderData per output column: one per formula entry,
        /// and otherwise one per symbol value set and selected column. ColumnFinalIndex is the
        /// running output position idx. ColumnOriginalDataIndex is the position among source data
        /// columns, which leaves out meta columns; those are counted in metaCols and get -1.
        /// AdjustColsIfNeeded applies the remap built from these two indexes.
        /// </summary>
        static IList<MpHeaderData> GetHeaderData(MpTimeSeries timeSeries, bool includeInvisibleCols = true)
        {
            var metaColBuilder = new StringBuilder();
            var symbolBuilder = new StringBuilder();
            var descBuilder = new StringBuilder();
            string descValue;
            IList<string> symbolKeys;
            IList<string> symbolValues;
            bool isFirst;
            int symbolValuesCount;
            int idx = 0;
            int insertTimeIdx = 0;
            int finalIdx = 0;
            int metaCols = 0;
            List<MpHeaderData> headerDatas = new List<MpHeaderData>();
            foreach (var columnAndColSymbols in timeSeries.ColumnsSymbols)
            {
                string cs = columnAndColSymbols.Key;
                MpColumnSymbolData columnsSymbols = columnAndColSymbols.Value; // MpColumnSymbolData

                // A skipped hidden column takes no position, so idx and the data indexes close up
                // over it.
                if (!includeInvisibleCols && columnsSymbols.IsFormulaReferenceHiddenColumn)
                {
                    // bypass hidden formula reference columns
                    continue;
                }

                // Formula entries are recognised by their '##Fx' key prefix; a formula's data
                // index is idx - metaCols.
                if (cs.StartsWith("##Fx"))
                {
                    // Formula input
                    headerDatas.Add(CreateFormulaHeaderData(cs, columnsSymbols, idx - metaCols, idx, timeSeries.ContainsFormulas && timeSeries.ContainsHiddenFormulaReferences));
                    idx++;
                }
                else
                {
                    // True timeSeries symbols
                    if (columnsSymbols.SymbolList != null && columnsSymbols.SymbolList.Count > 0)
                    {
                        if (columnsSymbols.SymbolList.First().Value != null)
                        {
                            // MD content, Num of Symbols
                            int symbolValuesListCount = columnsSymbols.SymbolList.First().Value.Count;
                            // The first name's value count sets how many symbol sets this entry
                            // has, and every other name's list is read at the same index i.
                            for (int i = 0; i < symbolValuesListCount; i++)
                            {
                                // Reuse instance
                                metaColBuilder.Clear();
                                symbolBuilder.Clear();
                                descBuilder.Clear();

                                // New lists are created for each set because each header keeps the
                                // list reference; the builders can be reused because their text is
                                // copied out with ToString.
                                symbolKeys = new List<string>();
                                symbolValues = new List<string>();

                                // Prefetch symbolValues.Count for each iterator
                                // symbol : Dictionary<string symbolName, List<string> symbolValue>
                                isFirst = true;
                                foreach (var symbol in columnsSymbols.SymbolList)
                                {
                                    if (!isFirst)
                                    {
                                        metaColBuilder.Append(",");
                                        symbolBuilder.Append(",");
                                        descBuilder.Append(",");
                                    }
                                    isFirst = false;
                                    symbolBuilder.Append(symbol.Key);
                                    // For names Symbol and Area holding DJI and X at index i,
                                    // symbolBuilder gives 'Symbol,Area' and descBuilder gives
                                    // 'DJI,X'. metaColBuilder gives 'Symbol=' and 'Area=' pairs,
                                    // with each value passed through EscapeValue4Display.
                                    descBuilder.Append(symbol.Value[i]); // Dictionary<symbolName, symbolValues>[i]
                                    metaColBuilder.Append(symbol.Key).Append("=").Append(EscapeValue4Display(symbol.Value[i]));
                                    symbolKeys.Add(symbol.Key);
                                    symbolValues.Add(symbol.Value[i]);
                                }
                                // Create a symbol key from list of truly Symbols and find its descripton from PwM
                                descValue = GetDescriptionForSymbolKeys(timeSeries.Symbols, descBuilder.ToString());

                                // For specifice column like Insert Times
                                if (columnsSymbols.IncludeInsertTimes)
                                {
                                    // insertTimeIdx is the data index at the start of this symbol
                                    // set, kept for that set's insertTimes column.
                                    insertTimeIdx = idx - metaCols;
                                }

                                // For keep case insensitive but different order columns
                                bool isDiv = false;
                                // Iaterator all columns
                                foreach (var column in columnsSymbols.SelectedColumns)
                                {
                                    // Trace without insert times, starting at idx 0 with columns
                                    // LATESTPRICE, @INDEXDESCRIPTION, VOLUME. LATESTPRICE gets
                                    // data index 0; the meta column raises metaCols to 1 and gets
                                    // -1; VOLUME gets 2 - 1 = 1. Their final indexes are 0, 1 and
                                    // 2, so source data column 1 moves to output column 2 and
                                    // column 1 is left for metadata.
                                    if (column.IsMetaColumn)
                                    {
                                        // No finalIdx value
                                        metaCols++;
                                    }

                                    if (columnsSymbols.IncludeInsertTimes) // IncludeInsertTimes IS explicity needed for "InsertTimes" Column
                                    {
                                        // With insert times, that column's data sits first in the
                                        // set. Trace from idx 0 with columns LATESTPRICE,
                                        // insertTimes, VOLUME: LATESTPRICE gets 0 + 1 = 1,
                                        // insertTimes gets insertTimeIdx 0 and sets isDiv, and
                                        // VOLUME gets 2. The field name is compared
                                        // case-sensitively.
                                        if (column.fieldName == "insertTimes")
                                        {
                                            finalIdx = insertTimeIdx;
                                            isDiv = true;
                                        }
                                        else if (isDiv)
                                        {
                                            finalIdx = column.IsMetaColumn ? -1 : idx - metaCols; //data index is -1
                                        }
                                        else
                                        {
                                            finalIdx = column.IsMetaColumn ? -1 : idx - metaCols + 1;
                                        }
                                    }
                                    else
                                    {
                                        finalIdx = column.IsMetaColumn ? -1 : idx - metaCols;//data index is -1
                                    }

                                    // The value computed in finalIdx is stored as
                                    // ColumnOriginalDataIndex, and idx is stored as
                                    // ColumnFinalIndex.
                                    MpHeaderData headerData = new MpHeaderData
                                    {
                                        SymbolsNamesAndValuesCombined = metaColBuilder.ToString(),
                                        SymbolNamesCombined = symbolBuilder.ToString(),
                                        SymbolValuesCombined = descBuilder.ToString(),
                                        SymbolNames = symbolKeys,
                                        SymbolValues = symbolValues,
                                        SymbolFeedName = columnsSymbols.FeedName,
                                        Column = column,
                                        SymbolDescription = descValue,
                                        ColumnFinalIndex = idx,
                                        ColumnOriginalDataIndex = finalIdx,
                                        IsFormulaHeader = false,
                                        TimeAverageUnit = columnsSymbols.TimeAverageUnit,
                                        Currency = columnsSymbols.Currency,
                                        Unit = columnsSymbols.Unit
                                    };

                                    headerDatas.Add(headerData);
                                    ++idx;
                                }
                            }
                        }
                    }
                }
            }
            return headerDatas;
        }

        /// <summary>
        /// key:value.
        /// e.g.
        ///     DJI=Symbol, NKY=Symbol
        /// </summary>
        /// <param name="symbols"></param>
        /// <returns></returns>
        public static string GetSymbolNamesAndValuesCombined(IDictionary<string, string> symbols)
        {
            // Uses the same 'name=value' layout as a header's SymbolsNamesAndValuesCombined, in
            // the dictionary's enumeration order, with values escaped; null gives an empty string.
            if (symbols == null)
            {
                return "";
            }

            var sBuild = new StringBuilder();
            bool isFirst = true;
            foreach (var symbol in symbols)
            {
                if (!isFirst)
                {
                    sBuild.Append(","); // No leading "comma"
                }
                isFirst = false;

                sBuild.Append(symbol.Key).Append("=").Append(EscapeValue4Display(symbol.Value));
            }

            return sBuild.ToString();
        }
        #endregion
        #region private intraday members
        /// <summary>
        /// Slots per day for each frequency: 1440 minutes split into 1-, 5-, 15- and 30-minute
        /// slots gives 1440, 288, 96 and 48.
        /// </summary>
        private static readonly int MINUTELY_INDEX_COUNT = 1440;
        private static readonly int FIVE_MINUTELY_INDEX_COUNT = 288;
        private static readonly int FIFTEEN_MINUTELY_INDEX_COUNT = 96;
        private static readonly int THIRTY_MINUTELY_INDEX_COUNT = 48;
        /// <summary>
        /// 24 hourly slots per day. CalculateDateNumber also divides a slot count by this value to
        /// get slots per hour, so 96/24 = 4 for 15-minute data.
        /// </summary>
        public static readonly int HOURLY_INDEX_COUNT = 24;
        /// <summary>
        /// Slot lengths in minutes, used for the divisibility tests, the label times and the slot
        /// offsets.
        /// </summary>
        private static readonly int FIVE_MINUTELY_INTERVAL = 5;
        private static readonly int FIFTEEN_MINUTELY_INTERVAL = 15;
        private static readonly int THIRTY_MINUTELY_INTERVAL = 30;
        private static readonly int HOURLY_INTERVAL = 60;
        /// <summary>
        /// Upper bound on the number of pieces SplitCombinedReferences reads.
        /// </summary>
        private static readonly int MAX_LOOP_COUNT = 1000;
        #endregion
    }
}
