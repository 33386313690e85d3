/*
 * Reshapes a table of time series values. A row that has at most one filled hour slot per block,
 * and is next to a row with an Equal column-0 cell, is folded into that neighbour. The four
 * parallel arrays are zipped into MpTimeSeriesResult cells, each row is keyed by its column-0 cell
 * and cut into blocks of hoursPerDay columns, and each block is cut into hour slots. Folded values
 * are appended to the neighbour's blocks, rows 0 and 1 are padded with empty cells and generated
 * time headers, the folded rows are removed, and the table is flattened back into new arrays.
 * Callers call TransformResult and then read the four getters, which still return the input arrays
 * when validation fails or no such row exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIMICShared;
using Utilities;
using SelraVik;
using SelraVik.Models;
using SelraVik.Class;

namespace SelraVik.Services
{
    public class ExtraDSTConverter
    {
        private MpTimeSeries timeSeries;
        private object[,] dataArray;
        private object[,] numberFormatArray;
        private bool[,] highlightingArray;
        private bool[,] coloringArray;
        /// <summary>
        /// These defaults are overwritten by the public constructor. hoursPerDay is the column
        /// count of one block, and dividing it by HOURLY_INDEX_COUNT gives the cells per hour slot.
        /// </summary>
        private TimeAverageIntraDayUnit frequency = TimeAverageIntraDayUnit.Hourly;
        private int hoursPerDay = ExcelDataService.HOURLY_INDEX_COUNT;

        private ExtraDSTConverter() { }
        public ExtraDSTConverter(MpTimeSeries timeSeries, object[,] dataArray, object[,] numberFormatArray,
            bool[,] highlightingArray, bool[,] coloringArray, TimeAverageIntraDayUnit frequency, int hoursPerDay)
        {
            this.timeSeries = timeSeries;
            this.dataArray = dataArray;
            this.numberFormatArray = numberFormatArray;
            this.highlightingArray = highlightingArray;
            this.coloringArray = coloringArray;
            this.frequency = frequency;
            this.hoursPerDay = hoursPerDay;
        }

        public object[,] GetDataArray()
        {
            return dataArray;
        }

        public object[,] GetNumberFormatArray()
        {
            return numberFormatArray;
        }

        public bool[,] GetHighlightingArray()
        {
            return highlightingArray;
        }

        public bool[,] GetColoringArray()
        {
            return coloringArray;
        }

        /// <summary>
        /// Requires data and number-format arrays of equal shape, and optional highlight and colour
        /// arrays of that same shape. The value column count must equal hoursPerDay times both the
        /// GrossSymbols and GrossColsMetaCols counts; e.g. 2 entries with hoursPerDay 24 need 49
        /// columns in all.
        /// </summary>
        private bool ValidateInput()
        {
            if (dataArray == null || numberFormatArray == null || dataArray.GetLength(0) != numberFormatArray.GetLength(0) || dataArray.GetLength(1) != numberFormatArray.GetLength(1)) {
                return false;
            }

            // At least four rows are needed because rows 0 and 1 are the padded reference rows and
            // the comparison starts with rows 2 and 3.
            if (dataArray.GetLength(0) <= 3 || dataArray.GetLength(1) <= 1) {
                return false;
            }

            if (highlightingArray != null) {
                if (dataArray.GetLength(0) != highlightingArray.GetLength(0) || dataArray.GetLength(1) != highlightingArray.GetLength(1)) {
                    return false;
                }
            }

            if (coloringArray != null) {
                if (dataArray.GetLength(0) != coloringArray.GetLength(0) || dataArray.GetLength(1) != coloringArray.GetLength(1)) {
                    return false;
                }
            }

            if (timeSeries.GrossSymbols.Count() * hoursPerDay != dataArray.GetLength(1) - 1
                || timeSeries.GrossColsMetaCols.Count() * hoursPerDay != dataArray.GetLength(1) - 1) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each step works on the structure built by the one before. The arrays are replaced only
        /// in the last step, so an early return leaves them as given, and any exception is logged
        /// and swallowed.
        /// </summary>
        public void TransformResult()
        {
            try {
                if (!ValidateInput()) {
                    return;
                }

                MpTimeSeriesResult[,] mergedArray = MergeToUniqueArray();

                var splittedResults = SplitbySymbolColumn(mergedArray);

                var dstLines = FindOutExtraDSTLine(splittedResults);

                // With no foldable row nothing changes and the getters keep returning the input
                // arrays.
                if (dstLines.Count <= 0) {
                    return;
                }

                ShiftDSTLine(splittedResults, dstLines);

                var transformedArray = RecoverToUniqueArray(splittedResults);

                RecoverToOriginalArray(transformedArray);
            }
            catch (Exception e) {
                MIMICShared.Helper.LogError(String.Format("ExtraDSTConverter transform result failed, e={0}", e.Message));
            }
        }

        /// <summary>
        /// Zips the parallel arrays cell by cell so later moves and padding carry value, format,
        /// highlight and colour together; a missing highlight or colour array counts as false.
        /// </summary>
        private MpTimeSeriesResult[,] MergeToUniqueArray()
        {
            MpTimeSeriesResult[,] mergedArray = new MpTimeSeriesResult[dataArray.GetLength(0), dataArray.GetLength(1)];

            for (var i = 0; i < dataArray.GetLength(0); ++i) {
                for (var j = 0; j < dataArray.GetLength(1); ++j) {
                    var data = dataArray[i, j];
                    var format = numberFormatArray[i, j];
                    var highlighting = (highlightingArray != null) && highlightingArray[i, j];
                    var coloring = (coloringArray != null) && coloringArray[i, j];

                    mergedArray[i, j] = new MpTimeSeriesResult(data, format, highlighting, coloring);
                }
            }
            return mergedArray;
        }
        
        /// <summary>
        /// Each row becomes a pair of its column-0 cell and a list of blocks. Columns 1 to
        /// hoursPerDay form block 0, the next hoursPerDay columns block 1, and so on; e.g.
        /// hoursPerDay 24 with 49 columns gives two blocks of 24.
        /// </summary>
        private List<KeyValuePair<MpTimeSeriesResult, List<List<MpTimeSeriesResult>>>> SplitbySymbolColumn(MpTimeSeriesResult[,] mergedArray)
        {
            // group by symbol
            List <KeyValuePair<MpTimeSeriesResult, List<List<MpTimeSeriesResult>>>> splittedResults = new List<KeyValuePair<MpTimeSeriesResult, List<List<MpTimeSeriesResult>>>>();

            for (var i = 0; i < mergedArray.GetLength(0); ++i) {
                MpTimeSeriesResult key = mergedArray[i, 0];
                var value = new List<List<MpTimeSeriesResult>>();
                splittedResults.Add(new KeyValuePair<MpTimeSeriesResult, List<List<MpTimeSeriesResult>>>(key, value));

                // group by day
                List<MpTimeSeriesResult> range = new List<MpTimeSeriesResult>();
                for (var j = 1; j < mergedArray.GetLength(1); ++j) {
                    if ((j - 1) % hoursPerDay == 0) {
                        range = new List<MpTimeSeriesResult>();
                        value.Add(range);
                    }

                    range.Add(mergedArray[i, j]);
                }
            }

            return splittedResults;
        }

        /// <summary>
        /// Checks each pair of adjacent rows, from rows 2 and 3 on, whose column-0 cells are Equal.
        /// If every block of the upper row has at most one filled slot, the entry is (upper row to
        /// remove, lower row to receive, per-block slot values, per-block slot indices). Otherwise
        /// the lower row is tested the same way with the roles swapped.
        /// </summary>
        private List<Tuple<int, int, List<List<MpTimeSeriesResult>>, List<int>>> FindOutExtraDSTLine(List<KeyValuePair<MpTimeSeriesResult, List<List<MpTimeSeriesResult>>>> splittedResults)
        {
            // compare results of different date time index, in case of extra DST
            List<Tuple<int, int, List<List<MpTimeSeriesResult>>, List<int>>> dstLines = new List<Tuple<int, int, List<List<MpTimeSeriesResult>>, List<int>>>();

            // Starts at 3 so rows 0 and 1 are never compared; those two rows are later padded as
            // the reference rows.
            for (var i = 3; i < splittedResults.Count; ++i) {
                KeyValuePair<MpTimeSeriesResult, List<List<MpTimeSeriesResult>>> pair1 = splittedResults[i - 1];
                KeyValuePair<MpTimeSeriesResult, List<List<MpTimeSeriesResult>>> pair2 = splittedResults[i];

                if (!pair1.Key.Equals(pair2.Key)) {
                    continue;
                }

                var results1 = FindOutDSTRangeInLine(pair1.Value);
                if (results1.Item1) {
                    dstLines.Add(new Tuple<int, int, List<List<MpTimeSeriesResult>>, List<int>>(i - 1, i, results1.Item2, results1.Item3));
                }
                else {
                    // find out again, insert empty value before in line 2
                    var results2 = FindOutDSTRangeInLine(pair2.Value);
                    if (results2.Item1) {
                        dstLines.Add(new Tuple<int, int, List<List<MpTimeSeriesResult>>, List<int>>(i, i - 1, results2.Item2, results2.Item3));
                    }
                }
            }

            return dstLines;
        }

        /// <summary>
        /// Cuts a block into consecutive slots of hoursPerDay / HOURLY_INDEX_COUNT cells: one cell
        /// per slot when the two are equal, two when hoursPerDay is twice as large. A hoursPerDay
        /// below HOURLY_INDEX_COUNT makes the quotient 0 and the modulo throws, which
        /// TransformResult catches and logs.
        /// </summary>
        private List<List<MpTimeSeriesResult>> SplitRangebyHour(List<MpTimeSeriesResult> range)
        {
            var results = new List<List<MpTimeSeriesResult>>();
            var separator = hoursPerDay / ExcelDataService.HOURLY_INDEX_COUNT;

            // group by hour
            List<MpTimeSeriesResult> subRange = new List<MpTimeSeriesResult>();
            for (var i = 0; i < range.Count; ++i) {
                if (i % separator == 0) {
                    subRange = new List<MpTimeSeriesResult>();
                    results.Add(subRange);
                }

                subRange.Add(range[i]);
            }

            return results;
        }

        /// <summary>
        /// Succeeds only if every block passes FindOutDSTRange, and the first failing block ends
        /// the scan. On success the two lists hold, per block and in block order, the cells of its
        /// one filled slot (empty if none) and that slot's index (-1 if none).
        /// </summary>
        private Tuple<bool, List<List<MpTimeSeriesResult>>, List<int>> FindOutDSTRangeInLine(List<List<MpTimeSeriesResult>> line)
        {
            var resultLine = new List<List<MpTimeSeriesResult>>();
            var extraDSTValueIdxList = new List<int>();

            foreach (var range in line) {
                var hourlyRanges = SplitRangebyHour(range);
                var resultOfHourOfDay = FindOutDSTRange(hourlyRanges);
                if (!resultOfHourOfDay.Item1) {
                    return new Tuple<bool, List<List<MpTimeSeriesResult>>, List<int>>(false, resultLine, extraDSTValueIdxList);
                }

                resultLine.Add(resultOfHourOfDay.Item3);
                extraDSTValueIdxList.Add(resultOfHourOfDay.Item2);
            }

            return new Tuple<bool, List<List<MpTimeSeriesResult>>, List<int>>(true, resultLine, extraDSTValueIdxList);
        }

        /// <summary>
        /// Counts slots with at least one non-null value. Zero or one such slot passes, returning
        /// its index and cells, or -1 and an empty list when no slot has a value; two or more fail.
        /// </summary>
        private Tuple<bool, int, List<MpTimeSeriesResult>> FindOutDSTRange(List<List<MpTimeSeriesResult>> dailyRange)
        {
            var extraDSTHourCount = 0;
            var idx = 0;
            var extraValueIdx = -1;
            var extraDSTRangeValue = new List<MpTimeSeriesResult>();
            foreach (var hourlyRange in dailyRange) {
                if (ValueExistInHour(hourlyRange)) {
                    ++extraDSTHourCount;
                    extraDSTRangeValue = hourlyRange;
                    extraValueIdx = idx;
                }
                ++idx;
            }

            if (extraDSTHourCount <= 1) {
                // found or not
                return new Tuple<bool, int, List<MpTimeSeriesResult>>(true, extraValueIdx, extraDSTRangeValue);
            }
            return new Tuple<bool, int, List<MpTimeSeriesResult>>(false, extraValueIdx, extraDSTRangeValue);
        }

        /// <summary>
        /// A slot counts as filled as soon as one cell's Value is non-null; formats and flags play
        /// no part.
        /// </summary>
        private bool ValueExistInHour(List<MpTimeSeriesResult> hourlyRange)
        {
            if (hourlyRange == null) {
                return false;
            }

            foreach (var result in hourlyRange) {
                if (result.Value != null) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For each entry, the removed row's filled slot in each block is appended to the end of
        /// the receiving row's block. Row 0 is then padded with empty cells, and row 1 with
        /// generated time headers, until that block is as long as the receiving one.
        /// </summary>
        private void ShiftDSTLine(List<KeyValuePair<MpTimeSeriesResult, List<List<MpTimeSeriesResult>>>> splittedLines, List<Tuple<int, int, List<List<MpTimeSeriesResult>>, List<int>>> dstLines)
        {
            if (dstLines.Count <= 0) {
                return;
            }

            foreach (var dstInfo in dstLines) {
                var idx = dstInfo.Item2;
                var results = dstInfo.Item3;
                var numbers = dstInfo.Item4;

                // shift to fix
                if (idx >= splittedLines.Count || results.Count != numbers.Count) {
                    continue;
                }
                var pairNeedShift = splittedLines[idx];

                var dayIdx = 0;
                foreach (var daily in results) {
                    // A block with no filled slot adds nothing, but dayIdx still advances so the
                    // blocks stay aligned.
                    if (daily.Count == 0) {
                        ++dayIdx;
                        continue;
                    }

                    if (dayIdx >= pairNeedShift.Value.Count) {
                        break;
                    }
                    pairNeedShift.Value[dayIdx].AddRange(daily);

                    // add empty value before shift position
                    if (numbers[dayIdx] != -1) {
                        int step = numbers[dayIdx];
                        var otherPair = splittedLines[0];
                        var pairTime = splittedLines[1];
                        var tmpIdx = 0;
                        while (otherPair.Value[dayIdx].Count < pairNeedShift.Value[dayIdx].Count) {
                            otherPair.Value[dayIdx].Add(new MpTimeSeriesResult(null, AddinConstants.NUMBER_FORMAT_GENERAL, false, false));

                            // The header position is hoursPerDay·dayIdx plus the slot's start
                            // step·separator plus a 1-based offset among the added cells; e.g.
                            // with separator 1, dayIdx 2 and step 1 the first padded header is for
                            // position 2·hoursPerDay + 2.
                            var value = ExcelDataService.FormDateTimeHeader(frequency, timeSeries.DisplayHourEnding, ((hoursPerDay * dayIdx) + (step * (hoursPerDay / ExcelDataService.HOURLY_INDEX_COUNT)) + tmpIdx + 1), hoursPerDay);
                            pairTime.Value[dayIdx].Add(new MpTimeSeriesResult(value, AddinConstants.NUMBER_FORMAT_GENERAL, false, false));
                            ++tmpIdx;
                        }
                    }

                    ++dayIdx;
                }
            }

            // remove corresponding lines
            for (var i = dstLines.Count - 1; i >= 0; --i) {
                var dstInfo = dstLines[i];
                var removeIdx = dstInfo.Item1;
                if (removeIdx >= splittedLines.Count) {
                    continue;
                }
                splittedLines.RemoveAt(removeIdx);
            }

            // make sure all daily array have equal length
            var firstPair = splittedLines[0];
            var dayElementCount = 0;
            foreach (var day in firstPair.Value) {
                for (var j = 1; j < splittedLines.Count; ++j) {
                    while (splittedLines[j].Value[dayElementCount].Count < day.Count) {
                        splittedLines[j].Value[dayElementCount].Add(new MpTimeSeriesResult(null, AddinConstants.NUMBER_FORMAT_GENERAL, false, false));
                    }
                }
                
                ++dayElementCount;
            }
        }

        /// <summary>
        /// Width is 1 for the key column plus the total cell count of row 0's blocks. Each row is
        /// written back as its key followed by its blocks in order.
        /// </summary>
        private MpTimeSeriesResult[,] RecoverToUniqueArray(List<KeyValuePair<MpTimeSeriesResult, List<List<MpTimeSeriesResult>>>> splittedLines)
        {
            var rowCount = splittedLines.Count;
            var maxColCount = 0;

            var lengthInOneLine = 1;
            foreach (var day in splittedLines[0].Value) {
                lengthInOneLine += day.Count;
            }

            if (maxColCount < lengthInOneLine) {
                maxColCount = lengthInOneLine;
            }

            var transformedArray = new MpTimeSeriesResult[rowCount, maxColCount];

            for (var i = 0; i < splittedLines.Count; ++i) {
                transformedArray[i, 0] = splittedLines[i].Key;

                var col = 1;
                foreach (var day in splittedLines[i].Value) {
                    foreach (var result in day) {
                        transformedArray[i, col] = result;
                        ++col;
                    }
                }
            }

            return transformedArray;
        }

        /// <summary>
        /// Replaces the arrays with new ones sized to the reshaped table, so the getters return new
        /// instances. Highlight and colour arrays are rebuilt only if they were supplied and
        /// otherwise stay null.
        /// </summary>
        private void RecoverToOriginalArray(MpTimeSeriesResult[,] transformedArray)
        {
            var m = transformedArray.GetLength(0);
            var n = transformedArray.GetLength(1);
            dataArray = new object[m, n];
            numberFormatArray = new object[m, n];

            if (highlightingArray != null) {
                highlightingArray = new bool[m, n];
            }
            if (coloringArray != null) {
                coloringArray = new bool[m, n];
            }

            for (var i = 0; i < transformedArray.GetLength(0); ++i) {
                for (var j = 0; j < transformedArray.GetLength(1); ++j) {
                    dataArray[i, j] = transformedArray[i, j].Value;
                    numberFormatArray[i, j] = transformedArray[i, j].NumberFormat;

                    if (highlightingArray != null) {
                        highlightingArray[i, j] = transformedArray[i, j].Highlighting;
                    }
                    if (coloringArray != null) {
                        coloringArray[i, j] = transformedArray[i, j].Coloring;
                    }
                }
            }
        }
    }
}
