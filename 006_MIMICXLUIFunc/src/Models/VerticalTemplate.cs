/*
 * Renders a data request's response onto an Excel worksheet as vertical tables: dates run down a
 * left-hand column, series run across, and optional summary statistics sit beneath the values.
 * Plot runs the base Plot, turns the request's output offset into OffsetRow and OffsetCol, and
 * PlotCommon then picks the QR, FX, CS or SR routine by formula kind. Long grids are written in
 * chunks of AddinConstants.PlotDataLimit rows, each staged in an object[,] for one SetValue2 call.
 * The SR routines and the FX hourly table keep per-formula state in Helper.DictHourlyTableFormula.
 * A full plot fills that state, and a later today-only refresh reads it to place, shift and
 * summarise new rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Utilities;
using MIMICShared;
using MIMICShared.Model;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using System.Runtime.InteropServices;
using Unity;
using System.Threading;
using MIMICXLUIFunc.ViewModel;
using ExcelDna.Integration;
using MIMICXLUIFunc.Models;

namespace MIMICXLUIFunc.Models
{
    /// <summary>
    /// Lays report data out top to bottom. Every routine reads the request and response held by
    /// TemplateBase and places cells relative to request.FormulaCell, shifted by OffsetRow and
    /// OffsetCol.
    /// </summary>
    class VerticalTemplate : TemplateBase
    {
        /// <summary>
        /// Keeps no state of its own and hands all three arguments to the base constructor.
        /// </summary>
        public VerticalTemplate(DataRequest req, DataRequestResponse response, bool isOffice2003)
            : base(req, response, isOffice2003)
        { }

        /// <summary>
        /// Picks the QR layout from PrintOpt. The value is compared after ToLower, so any casing of
        /// "bydate" selects the date-aligned layout, and every other value falls through to the
        /// stacked default. PrintOpt must not be null, since ToLower is called on it directly.
        /// </summary>
        private void PlotQR()
        {
            if (request.PrintOpt.ToLower() == "bydate")
            {
                PlotQRByDate();
                return;
            }

            PlotQRDefault();
        }

        /// <summary>
        /// Turns the request's output offset into the row and column offsets that anchor the plot.
        /// Nothing changes unless OffsetSpecified is set, and a function outside the four cases
        /// leaves both refs as passed. Each case copies OutputOffCol, subtracts a per-function
        /// amount from OutputOffRow, and resets both offsets to zero if the shifted anchor would
        /// fall left of column 1 or above row 1. For example, LIMFXDATA with the formula in row 10,
        /// column 3, OutputOffRow 5 and OutputOffCol -1 gives offsets -1 and 3, so the anchor is
        /// row 13, column 2.
        /// </summary>
        private void GetOffSetRowCol(AddinConstants.Functions function, ref int offsetCol, ref int offsetRow)
        {
            if (request.OffsetSpecified)
            {
                switch (function)
                {
                    case AddinConstants.Functions.LIMFXDATA:
                        // An OutputOffRow below 1 leaves the incoming offsets untouched, so the
                        // bounds check below tests whatever values the caller passed by ref. The
                        // threshold is 1 for FX and SR but 2 for CS and QR.
                        if (request.OutputOffRow >= 1)
                        {
                            offsetCol = request.OutputOffCol;
                            offsetRow = request.OutputOffRow - 2;
                        }
                        var newColumn = request.FormulaCell.GetColumn() + offsetCol;
                        var newRow = request.FormulaCell.GetRow() + offsetRow;
                        // Both offsets are reset together even when only one direction is out of
                        // range, so a bad column offset also discards a valid row offset.
                        if (newColumn < 1 || newRow < 1)
                        {
                            offsetCol = 0;
                            offsetRow = 0;
                        }

                        break;
                    case AddinConstants.Functions.LIMSRDATA:
                        if (request.OutputOffRow >= 1)
                        {
                            offsetCol = request.OutputOffCol;
                            offsetRow = request.OutputOffRow - 1;

                            // With DateHourCross the row offset drops by two more, so OutputOffRow
                            // 4 gives 4 - 1 - 2 = 1 rather than 3.
                            if (request.DateHourCross)
                                offsetRow = offsetRow - 2;
                        }
                        // Seasonal analysis replaces the row offset outright, even when
                        // OutputOffRow is below 1 and even after the DateHourCross adjustment.
                        // OutputOffRow 0 gives -2, which the bounds check may then reset to zero.
                        if (request.SeasonalAnalysis)
                            offsetRow = request.OutputOffRow - 2;

                        newColumn = request.FormulaCell.GetColumn() + offsetCol;
                        newRow = request.FormulaCell.GetRow() + offsetRow;
                        if (newColumn < 1 || newRow < 1)
                        {
                            offsetCol = 0;
                            offsetRow = 0;
                        }

                        break;
                    case AddinConstants.Functions.LIMCSDATA:
                        // CS and QR take the output offset only from 2 upward, subtracting 3 and 4
                        // respectively; OutputOffRow 5 gives a row offset of 2 for CS and 1 for
                        // QR.
                        if (request.OutputOffRow >= 2)
                        {
                            offsetCol = request.OutputOffCol;
                            offsetRow = request.OutputOffRow - 3;
                        }
                        newColumn = request.FormulaCell.GetColumn() + offsetCol;
                        newRow = request.FormulaCell.GetRow() + offsetRow;
                        if (newColumn < 1 || newRow < 1)
                        {
                            offsetCol = 0;
                            offsetRow = 0;
                        }

                        break;
                    case AddinConstants.Functions.LIMQRDATA:
                        if (request.OutputOffRow >= 2)
                        {
                            offsetCol = request.OutputOffCol;
                            offsetRow = request.OutputOffRow - 4;
                        }
                        newColumn = request.FormulaCell.GetColumn() + offsetCol;
                        newRow = request.FormulaCell.GetRow() + offsetRow;
                        if (newColumn < 1 || newRow < 1)
                        {
                            offsetCol = 0;
                            offsetRow = 0;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Stacks every block of every report vertically. For each block it writes the title and
        /// attribute headings in two header rows, then the date, optional time and value columns in
        /// chunks of PlotDataLimit rows, then an optional summary. insertingCell then moves down
        /// past what was written, so the next block starts below. Value columns begin at
        /// insertingCell and the date columns sit to its left, which is why the anchor starts one
        /// column right of the formula cell.
        /// </summary>
        private void PlotQRDefault()
        {
            // The extra +1 leaves the formula's own column free for the date column, which is
            // written at insertingCell's column minus one.
            var insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + OffsetRow, request.FormulaCell.GetColumn() + 1 + OffsetCol);

            foreach (var report in response.reports)
            {
                foreach (var reportBlock in report.reportBlocks)
                {
                    // Both checks apply only in Office 2003 mode. The column check counts numCols,
                    // not the date or time columns, and it throws before this block is written
                    // while earlier blocks stay on the sheet.
                    if (IsOffice2003)
                    {
                        if (insertingCell == null)
                        {
                            throw new Exception("Insert cells not found");
                        }

                        if (insertingCell.GetColumn() + reportBlock.numCols > 255)
                        {
                            throw new Exception("Report plotting error caused by Excel 2003 column limit of 255");
                        }
                    }

                    // hasTime comes from this block's own rowTimes, so blocks in one response can
                    // differ in whether times are combined or split out.
                    var hasTime = reportBlock.rowTimes.Count > 0;
                    var timeColumnCount = GetTimeColumnCount(reportBlock);

                    var headerRowCount = 2;
                    var colCount = reportBlock.numAttributes;

                    if (timeColumnCount > 0)
                    {
                        // Moves the anchor right by the time column count so both the date column
                        // and the time column fit to its left. The shift is applied to the current
                        // insertingCell on every block.
                        insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + timeColumnCount);
                    }

                    // Covers the two header rows. Its row is used later to place the summary
                    // directly below the data.
                    var attributeRange = insertingCell.ResizeRange(headerRowCount, colCount);

                    // The title goes in the first header row, in the first value column, with
                    // wrapping on so a long title wraps inside that cell.
                    if (request.ShowLetStmt)
                    {
                        insertingCell.SetValue2(RemoveInvisibleFromTitle(report.title));
                        insertingCell.SetWrapText(true);
                    }

                    // The headings go in the second header row, one per attribute, starting at
                    // insertingCell's column. With ShowHeader off, that row is left as it was.
                    if (request.ShowHeader)
                    {
                        attributeRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn());
                        attributeRange = attributeRange.ResizeRange(1, colCount);
                        attributeRange.SetValue2(reportBlock.attributeHeadings.ToArray());
                    }

                    // Empty values throw only after this block's title and headings have already
                    // been written.
                    if (reportBlock.values == null || reportBlock.values.Count == 0)
                    {
                        throw new Exception("No Data Returned");
                    }

                    Range dataRangeoffset = null;
                    try
                    {
                        // This is the number of extra chunks after the first. For example, with a
                        // limit of 100 and 250 rows, offset is 2 and the chunks hold 100, 100 and
                        // 50 rows. A row count that is a whole multiple of the limit ends with a full
                        // chunk.
                        var offset = (reportBlock.numRows - 1) / AddinConstants.PlotDataLimit;
                        var rowCount = reportBlock.numRows;
                        // colDataCount counts one date column, the optional time column and one
                        // column per series. Three series with a separate time column give 5, laid
                        // out as date, time, then the three values.
                        var colDataCount = (reportBlock.numCols + 1 + timeColumnCount);
                        // The whole block is staged at once and split into chunks later, so memory
                        // grows with rowCount times colDataCount whatever the chunk size.
                        var data = new object[rowCount, colDataCount];

                        // With HideDateTime the date and time cells stay null and SetValue2 writes
                        // them as empty cells, while the value columns still start after them.
                        if (!request.HideDateTime)
                        {
                            for (var i = 0; i < rowCount; i++)
                            {
                                var startIndex = i;
                                // Descending order reads source rows from the end, so sheet row i
                                // shows source row rowCount - 1 - i; with three rows the sheet
                                // shows source rows 2, 1, 0.
                                if (request.SortOrder == XlSortOrder.xlDescending)
                                {
                                    startIndex = rowCount - 1 - i;
                                }

                                var date = reportBlock.rowDates[startIndex];
                                if (hasTime)
                                {
                                    var time = reportBlock.rowTimes[startIndex];
                                    // With SeperateDateTime the time goes into column 1 through
                                    // GetTimeValue and the date stays as given. Otherwise the time
                                    // is folded into the date so one OLE date carries both; a time
                                    // of 06:00 adds 0.25 to the day's serial value.
                                    if (request.SeperateDateTime)
                                    {
                                        data[i, 1] = GetTimeValue(time);
                                    }
                                    else
                                    {
                                        // Adding the components one by one drops any ticks below a
                                        // millisecond in the time value, and keeps any time of day
                                        // already present on the date.
                                        date = date.AddHours(time.Hour);
                                        date = date.AddMinutes(time.Minute);
                                        date = date.AddSeconds(time.Second);
                                        date = date.AddMilliseconds(time.Millisecond);
                                    }
                                }
                                data[i, 0] = date.ToOADate();
                            }
                        }

                        // symbolsCount equals numCols again. Values are stored row-major, one run
                        // of symbolsCount entries per date, so row 2, series 1 of three series is
                        // index 2 * 3 + 1 = 7.
                        var symbolsCount = colDataCount - 1 - timeColumnCount;
                        for (var rowcounter = 0; rowcounter < rowCount; rowcounter++)
                        {
                            for (var colcounter = 0; colcounter < symbolsCount; colcounter++)
                            {
                                double value = reportBlock.values[(rowcounter * symbolsCount) + colcounter];

                                // Descending order re-reads from the mirrored source row, so
                                // values stay aligned with the reversed dates written above.
                                if (request.SortOrder == XlSortOrder.xlDescending)
                                {
                                    value = reportBlock.values[((rowCount - 1 - rowcounter) * symbolsCount) + colcounter];
                                }

                                // Value columns start after the date and time columns, at index 1
                                // + timeColumnCount.
                                data[rowcounter, colcounter + 1 + timeColumnCount] = GetValString(value);
                            }
                        }

                        for (var i = 0; i <= offset; i++)
                        {
                            // Chunk i starts PlotDataLimit * i rows below the header rows, back at
                            // the date column, so consecutive chunks sit directly under one
                            // another.
                            dataRangeoffset = request.CurrentSheet.GetCell(insertingCell.GetRow() + headerRowCount + (AddinConstants.PlotDataLimit * i), insertingCell.GetColumn() - 1 - timeColumnCount);

                            var rowCounter = AddinConstants.PlotDataLimit;

                            if (i == offset)
                            {
                                // Only the last chunk can be short. The i == 0 branch covers a
                                // single chunk, where the general formula would give the same
                                // rowCount.
                                rowCounter = (i == 0) ? rowCount : rowCount - (AddinConstants.PlotDataLimit * i);
                            }

                            var values1 = new object[rowCounter, colDataCount];
                            // Array.Copy treats both two-dimensional arrays as flat row-major
                            // sequences, so the chunk's source start is PlotDataLimit *
                            // colDataCount * i. With a limit of 100 and 5 columns, chunk 2 starts
                            // at element 1000, which is row 200, column 0.
                            Array.Copy(data, AddinConstants.PlotDataLimit * colDataCount * i, values1, 0, rowCounter * colDataCount);

                            dataRangeoffset = dataRangeoffset.ResizeRange(rowCounter, colDataCount);

                            dataRangeoffset.SetValue2(values1);

                            if (request.ApplyFormat)
                            {
                                // The whole chunk is formatted as right-aligned General first, and
                                // the date column is overridden afterwards; in the reverse order,
                                // General would overwrite the date format.
                                dataRangeoffset.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                                dataRangeoffset.SetNumberFormat("General", true);

                                if (!request.HideDateTime)
                                {
                                    // Resizing the chunk to one column keeps its top-left cell, so
                                    // this is the chunk's date column.
                                    var dateRange = dataRangeoffset.ResizeRange(rowCounter, 1);
                                    dateRange.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATE_FORMAT, false);

                                    if (hasTime)
                                    {
                                        if (request.SeperateDateTime)
                                        {
                                            // GetCell(1, 2) on the chunk picks its second column,
                                            // where the separate time values were written.
                                            var timeRange = dataRangeoffset.GetCell(1, 2).ResizeRange(rowCounter, 1);
                                            timeRange.SetNumberFormat(GetTimeFormatString(), false);
                                        }
                                        else
                                        {
                                            // When the time was folded into the date, the same
                                            // column gets the date-time format instead of the
                                            // plain date format set just above.
                                            dateRange.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATETIME_FORMAT, false);
                                        }
                                    }
                                }
                            }

                            // After the last chunk, the anchor moves below this block's header and
                            // data rows so the next block starts underneath; if a summary is
                            // written, it moves further.
                            if (i == offset)
                            {
                                insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + headerRowCount + rowCount, insertingCell.GetColumn());

                                // Summary rows are skipped when SkipAnyNaN is set, except for a
                                // single-series block.
                                if (!request.SkipAnyNaN || reportBlock.numCols == 1)
                                {
                                    if (request.EnableSummaryStats && reportBlock.summaryReport.Count > 0)
                                    {
                                        // The summary starts on the row right after the last data
                                        // row, in the date column, so labels sit under the dates
                                        // and each statistic sits under its series.
                                        var SummaryRange = request.CurrentSheet.GetCell(attributeRange.GetRow() + headerRowCount + rowCount, dataRangeoffset.GetColumn());
                                        // Labels fill column 0 from row 0, while each series
                                        // column gets its eleven statistics from row 1 onward, so
                                        // the label rows and the statistic rows are offset by one.
                                        var values = new object[(MEMBER_COUNT + 1), colDataCount];

                                        for (var index = 0; index < Summary_Headers.Length; index++)
                                        {
                                            values[index, 0] = Summary_Headers[index];
                                        }

                                        // One summary entry is required per series. A mismatch
                                        // throws before any summary is written, leaving the data
                                        // already on the sheet.
                                        if (symbolsCount != reportBlock.summaryReport.Count)
                                        {
                                            throw new Exception("Program Error: Summary and column count do not match");
                                        }

                                        for (var counter = 0; counter < symbolsCount; counter++)
                                        {
                                            ReportSummaryBlock summaryBlock = reportBlock.summaryReport[counter];

                                            var summaryRow = 1;
                                            // Places each series' statistics in the same sheet
                                            // column as its values, after the date and time
                                            // columns.
                                            var columnCount = counter + 1 + timeColumnCount;

                                            // Each statistic passes through GetFilteredValue. The
                                            // order is sum, average, positive and negative
                                            // averages, positive and negative percentages,
                                            // highest, lowest, standard deviation, z-stat and
                                            // variance.
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.sum);
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.avg);
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.avgPositive);
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.avgNegative);
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.pctPositive);
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.pctNegative);
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.highest);
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.lowest);
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.stdDeviation);
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.zStat);
                                            values[summaryRow++, columnCount] = GetFilteredValue(summaryBlock.variance);
                                        }

                                        SummaryRange = SummaryRange.ResizeRange(MEMBER_COUNT + 1, colDataCount);
                                        SummaryRange.SetValue2(values);

                                        if (request.ApplyFormat)
                                        {
                                            SummaryRange.SetNumberFormat("General", true);
                                        }

                                        // Moves the anchor further down by MEMBER_COUNT rows so
                                        // the next block starts past the summary.
                                        insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + MEMBER_COUNT, insertingCell.GetColumn());
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Places every block side by side against one shared list of date-times from
        /// FigureOutDateTimeList. The date and time columns are written once, to the left of the
        /// first block, and each block's values land on the row of their matching date-time. Where
        /// a block has no value for a date, the cell is left empty. After each block, insertingCell
        /// moves right by that block's numCols. Summary labels are written once, and each block
        /// gets its own statistics below its column group.
        /// </summary>
        private void PlotQRByDate()
        {
            var insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + OffsetRow, request.FormulaCell.GetColumn() + 1 + OffsetCol);

            // first figure out the list of DateTime for plot
            var X = false;
            var hasTime = false;
            var timeColumnCount = 0;
            // The time column count is taken from the first block only and the anchor is shifted
            // once; later blocks reuse that count.
            var timeColumnCountBooleanControl = false;
            var dateTimeForPlotCount = 0;

            // hasTime is decided once, from the first block of response.report, and then applied
            // to every block, including the lookup keys built below.
            hasTime = response.report.reportBlocks[0].rowTimes.Count > 0;
            // The shared list sets the row axis: its count is the height of every block's grid,
            // whatever each block's own numRows is.
            var oListDateTime = FigureOutDateTimeList();
            dateTimeForPlotCount = oListDateTime.Count;

            foreach (var report in response.reports)
            {
                foreach (var reportBlock in report.reportBlocks)
                {
                    if (IsOffice2003)
                    {
                        if (insertingCell == null)
                        {
                            throw new Exception("Insert cells not found");
                        }

                        if (insertingCell.GetColumn() + reportBlock.numCols > 255)
                        {
                            throw new Exception("Report plotting error caused by Excel 2003 column limit of 255");
                        }
                    }

                    if (!timeColumnCountBooleanControl)
                    {
                        timeColumnCount = GetTimeColumnCount(reportBlock);
                        timeColumnCountBooleanControl = true;

                        if (timeColumnCount > 0)
                        {
                            // The anchor is recomputed from the formula cell rather than shifted,
                            // leaving room for the time column left of the first value column.
                            insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + OffsetRow, request.FormulaCell.GetColumn() + 1 + timeColumnCount + OffsetCol);
                        }
                    }

                    var headerRowCount = 2;
                    var colCount = reportBlock.numAttributes;

                    var attributeRange = insertingCell.ResizeRange(headerRowCount, colCount);

                    if (request.ShowLetStmt)
                    {
                        insertingCell.SetValue2(RemoveInvisibleFromTitle(report.title));
                        insertingCell.SetWrapText(true);
                    }

                    if (request.ShowHeader)
                    {
                        request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn()).ResizeRange(1, colCount).SetValue2(reportBlock.attributeHeadings.ToArray());
                    }

                    if (reportBlock.values == null || reportBlock.values.Count == 0)
                    {
                        throw new Exception("No Data Returned");
                    }

                    var rowCount = reportBlock.numRows;
                    var columnCount = reportBlock.numCols;

                    // The flag is false only for the first block, so the shared date and time
                    // columns are written once, left of the first block.
                    if (!X)
                    {
                        // Date Time range
                        var rangeDateTime = request.CurrentSheet.GetCell(insertingCell.GetRow() + headerRowCount, insertingCell.GetColumn() - 1 - timeColumnCount);
                        // Spans every date in the shared list and covers the date column plus any
                        // time column.
                        rangeDateTime = rangeDateTime.ResizeRange(dateTimeForPlotCount, 1 + timeColumnCount);

                        if (!request.HideDateTime)
                        {
                            // Plot Date time
                            var data = new object[dateTimeForPlotCount, 1 + timeColumnCount];

                            for (var rowCounter = 0; rowCounter < dateTimeForPlotCount; rowCounter++)
                            {
                                var dtPlot = oListDateTime[rowCounter];

                                var date = dtPlot.RowDate;

                                if (hasTime)
                                {
                                    var time = dtPlot.RowTime;

                                    if (request.SeperateDateTime)
                                    {
                                        data[rowCounter, 1] = GetTimeValue(time);
                                    }
                                    else
                                    {
                                        date = date.AddHours(time.Hour);
                                        date = date.AddMinutes(time.Minute);
                                        date = date.AddSeconds(time.Second);
                                        date = date.AddMilliseconds(time.Millisecond);
                                    }
                                }

                                data[rowCounter, 0] = date.ToOADate();
                            }

                            rangeDateTime.SetValue2(data);

                            if (request.ApplyFormat)
                            {
                                // The date format is applied to the whole date and time range
                                // first. The time column is then narrowed to the time format, or
                                // the whole range switches to the date-time format when times are
                                // folded in.
                                rangeDateTime.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATE_FORMAT, false);

                                if (hasTime)
                                {
                                    if (request.SeperateDateTime)
                                    {
                                        var timeRange = rangeDateTime.GetCell(1, 2).ResizeRange(dateTimeForPlotCount, 1);
                                        timeRange.SetNumberFormat(GetTimeFormatString(), false);
                                    }
                                    else
                                    {
                                        rangeDateTime.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATETIME_FORMAT, false);
                                    }
                                }
                            }
                        }
                    }

                    // plot data
                    var data2 = new object[dateTimeForPlotCount, columnCount];

                    // Each source row is matched to its row in the shared list rather than kept at
                    // its own position, so blocks with different date coverage still line up.
                    for (var rowCounter = 0; rowCounter < rowCount; rowCounter++)
                    {
                        var thisPlotDateTime = new DateTimeForPlot();

                        thisPlotDateTime.RowDate = reportBlock.rowDates[rowCounter];

                        if (hasTime)
                        {
                            thisPlotDateTime.RowTime = reportBlock.rowTimes[rowCounter];
                        }

                        var indexInPlot = -1;
                        // BinarySearch needs the list sorted in the order the comparer expects:
                        // CompararerForPlotDescending for descending output, and the list's
                        // default comparer otherwise.
                        if (request.SortOrder == XlSortOrder.xlDescending)
                            indexInPlot = oListDateTime.BinarySearch(thisPlotDateTime, new CompararerForPlotDescending());
                        else
                            indexInPlot = oListDateTime.BinarySearch(thisPlotDateTime);

                        // A negative result, whether from a missing key or an ordering mismatch,
                        // falls back to a linear IndexOf, which compares with Equals.
                        if (indexInPlot < 0)
                        {
                            indexInPlot = oListDateTime.IndexOf(thisPlotDateTime);
                        }

                        // Rows whose date-time is not in the shared list are dropped without
                        // notice.
                        if (indexInPlot >= 0)
                        {
                            for (var colCounter = 0; colCounter < columnCount; colCounter++)
                            {
                                double value = reportBlock.values[(rowCounter * columnCount) + colCounter];
                                data2[indexInPlot, colCounter] = GetValString(value);
                            }
                        }
                    }

                    // Fill attribute values
                    var range2 = request.CurrentSheet.GetCell(insertingCell.GetRow() + headerRowCount, insertingCell.GetColumn());

                    // Values go one row per shared date, so rows of data2 that no source row
                    // matched stay null and appear as empty cells.
                    if (range2 != null)
                    {
                        range2 = range2.ResizeRange(dateTimeForPlotCount, columnCount);
                        range2.SetValue2(data2);

                        if (request.ApplyFormat)
                        {
                            range2.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                            range2.SetNumberFormat("General", true);
                        }
                    }

                    // Runs on the first block only, after its values are written. Setting the flag
                    // here also stops the date column from being rewritten for later blocks.
                    if (!X)
                    {
                        X = true;

                        // print data label for Summary Stat
                        if (request.EnableSummaryStats)
                        {
                            // Labels go one column left of the first block, on the row right after
                            // the last shared date.
                            var workingrange = request.CurrentSheet.GetCell(insertingCell.GetRow() + headerRowCount + dateTimeForPlotCount, insertingCell.GetColumn() - 1);
                            workingrange = workingrange.ResizeRange(MEMBER_COUNT, 1);
                            var values = new object[MEMBER_COUNT, 1];
                            for (var index = 0; index < MEMBER_COUNT; index++)
                            {
                                values[index, 0] = Summary_Headers[index];
                            }

                            workingrange.SetValue2(values);
                        }
                    }

                    // Each block gets its own statistics under its columns, starting on the row
                    // after the last shared date.
                    if (request.EnableSummaryStats && reportBlock.summaryReport.Count > 0)
                    {
                        var workingrange = request.CurrentSheet.GetCell(range2.GetRow() + dateTimeForPlotCount, range2.GetColumn());
                        var values = new object[MEMBER_COUNT, columnCount];

                        if (columnCount != reportBlock.summaryReport.Count)
                        {
                            throw new Exception("Program Error: Summary and column count do not match");
                        }

                        for (var counter = 0; counter < columnCount; counter++)
                        {
                            ReportSummaryBlock summaryBlock = reportBlock.summaryReport[counter];

                            // Statistics start at row 1 of the staged array, so row 0 stays empty.
                            var summaryRow = 1;

                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.sum);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avg);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avgPositive);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avgNegative);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.pctPositive);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.pctNegative);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.highest);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.lowest);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.stdDeviation);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.zStat);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.variance);
                        }

                        var oSummaryRange = workingrange.ResizeRange(MEMBER_COUNT, columnCount);
                        oSummaryRange.SetValue2(values);

                        if (request.ApplyFormat)
                        {
                            workingrange.SetNumberFormat("General", true);
                        }
                    }
                    // for next data range
                    insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + columnCount);
                }
            }
        }

        /// <summary>
        /// Plots the first block of an FX response. After FilterNaN it requires at least one row,
        /// writes the sub-formula strings as a one-row symbol header and records that row's address
        /// in OffsetSymbolREF. It then either hands off to the hourly cross table or writes the
        /// date, optional time and value grid in chunks, with an optional summary. Only
        /// response.report.reportBlocks[0] is used.
        /// </summary>
        private void PlotFX_NonSeasonal()
        {
            var reportBlock = response.report.reportBlocks[0];
            // numRows is checked only after FilterNaN has run on the block, so the emptiness test
            // sees the filtered row count.
            FilterNaN(reportBlock);
            if (reportBlock.numRows == 0)
            {
                throw new Exception("No Data Returned");
            }

            // There is no +1 here: the date column begins in the formula's column plus OffsetCol,
            // and the symbol header starts one column to its right, past any time column.
            var insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + OffsetRow, request.FormulaCell.GetColumn() + OffsetCol);

            if (IsOffice2003)
            {
                if (insertingCell == null)
                {
                    throw new Exception("Insert cells not found");
                }

                if (insertingCell.GetColumn() + reportBlock.numCols > 255)
                {
                    throw new Exception("Report plotting error caused by Excel 2003 column limit of 255");
                }
            }

            var hasTime = reportBlock.rowTimes.Count > 0;
            var timeColumnCount = GetTimeColumnCount(reportBlock);
            // The hourly cross table lays hours across columns, so no separate time column is
            // reserved in that layout.
            if (request.DateHourCross)
            {
                timeColumnCount = 0;
            }

            var headerRowCount = 1;
            // The header width comes from attributeHeadings here, while the data grid below uses
            // numCols.
            var colCount = reportBlock.attributeHeadings.Count;

            var attributeRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 1 + timeColumnCount);
            attributeRange = attributeRange.ResizeRange(headerRowCount, colCount);

            // This is a direct cast, so a request that is not a DataRequestForLIMFX throws
            // InvalidCastException here. SubFormulaString must not have more entries than
            // colCount, or the header array index goes out of range.
            var fxRequest = (DataRequestForLIMFX)request;

            if (fxRequest != null)
            {
                var symbolHeader = new object[headerRowCount, colCount];
                for (int i = 0; i < fxRequest.SubFormulaString.Length; i++)
                {
                    symbolHeader[0, i] = fxRequest.SubFormulaString[i];
                }

                attributeRange.SetValue2(symbolHeader);
            }

            // Symbol Offset
            var offsetSymbolRange = attributeRange.ResizeRange(1, colCount);
            // Stores the symbol row's address on the request before any data is written;
            // PlotCommon calls UpdateREFInFormula after this routine returns.
            request.OffsetSymbolREF = offsetSymbolRange.GetAddress();

            // The hourly table is used only when dates are shown, the block has times and
            // DateHourCross is on. The early return skips the regular grid.
            if (!request.HideDateTime && hasTime && request.DateHourCross)
            {
                PlotFX_HourlyTable(insertingCell, reportBlock);
                return;
            }

            Range dataRangeoffset = null;
            {
                try
                {
                    var offset = (reportBlock.numRows - 1) / AddinConstants.PlotDataLimit;
                    var rowCount = reportBlock.numRows;
                    var colDataCount = (reportBlock.numCols + 1 + timeColumnCount);
                    var data = new object[rowCount, colDataCount];

                    if (!request.HideDateTime)
                    {
                        if (request.SortOrder == XlSortOrder.xlDescending)
                        {
                            // Times are read at the same index as dates, so lists of unequal
                            // length throw before any row is built.
                            if (hasTime && reportBlock.rowTimes.Count != reportBlock.rowDates.Count)
                            {
                                throw new Exception("Report dates and times do not match");
                            }

                            for (var i = 0; i < rowCount; i++)
                            {
                                var startIndex = rowCount - 1 - i;
                                var date = reportBlock.rowDates[startIndex];
                                if (hasTime)
                                {
                                    var time = reportBlock.rowTimes[startIndex];
                                    if (request.SeperateDateTime)
                                    {
                                        data[i, 1] = GetTimeValue(time);
                                    }
                                    else
                                    {
                                        date = date.AddHours(time.Hour);
                                        date = date.AddMinutes(time.Minute);
                                        date = date.AddSeconds(time.Second);
                                        date = date.AddMilliseconds(time.Millisecond);
                                    }
                                }

                                data[i, 0] = date.ToOADate();
                            }
                        }
                        else
                        {
                            if (hasTime && reportBlock.rowTimes.Count != reportBlock.rowDates.Count)
                            {
                                throw new Exception("Report dates and times do not match");
                            }

                            for (var i = 0; i < rowCount; i++)
                            {
                                var date = reportBlock.rowDates[i];
                                if (hasTime)
                                {
                                    var time = reportBlock.rowTimes[i];
                                    if (request.SeperateDateTime)
                                    {
                                        data[i, 1] = GetTimeValue(time);
                                    }
                                    else
                                    {
                                        date = date.AddHours(time.Hour);
                                        date = date.AddMinutes(time.Minute);
                                        date = date.AddSeconds(time.Second);
                                        date = date.AddMilliseconds(time.Millisecond);
                                    }
                                }

                                data[i, 0] = date.ToOADate();
                            }
                        }
                    }

                    var symbolsCount = colDataCount - 1 - timeColumnCount;
                    for (var rowcounter = 0; rowcounter < rowCount; rowcounter++)
                    {
                        for (var colcounter = 0; colcounter < symbolsCount; colcounter++)
                        {
                            double value = reportBlock.values[(rowcounter * symbolsCount) + colcounter];

                            if (request.SortOrder == XlSortOrder.xlDescending)
                            {
                                value = reportBlock.values[((rowCount - 1 - rowcounter) * symbolsCount) + colcounter];
                            }

                            data[rowcounter, colcounter + 1 + timeColumnCount] = GetValString(value);
                        }
                    }

                    // Uses the same chunking as the QR layout, but anchored on the symbol row, so
                    // chunk 0 starts one row below it.
                    for (var i = 0; i <= offset; i++)
                    {
                        dataRangeoffset = request.CurrentSheet.GetCell(offsetSymbolRange.GetRow() + headerRowCount + (AddinConstants.PlotDataLimit * i), offsetSymbolRange.GetColumn() - 1 - timeColumnCount);

                        var rowCounter = AddinConstants.PlotDataLimit;

                        if (i == offset)
                        {
                            rowCounter = (i == 0) ? rowCount : rowCount - (AddinConstants.PlotDataLimit * i);
                        }

                        var values1 = new object[rowCounter, colDataCount];
                        Array.Copy(data, AddinConstants.PlotDataLimit * colDataCount * i, values1, 0, rowCounter * colDataCount);

                        dataRangeoffset = dataRangeoffset.ResizeRange(rowCounter, colDataCount);

                        dataRangeoffset.SetValue2(values1);

                        if (request.ApplyFormat)
                        {
                            dataRangeoffset.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                            dataRangeoffset.SetNumberFormat("General", true);

                            if (!request.HideDateTime)
                            {
                                var dateRange = dataRangeoffset.ResizeRange(rowCounter, 1);
                                dateRange.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATE_FORMAT, false);

                                if (hasTime)
                                {
                                    if (request.SeperateDateTime)
                                    {
                                        var timeRange = dataRangeoffset.GetCell(1, 2).ResizeRange(rowCounter, 1);
                                        timeRange.SetNumberFormat(GetTimeFormatString(), false);
                                    }
                                    else
                                    {
                                        dateRange.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATETIME_FORMAT, false);
                                    }
                                }
                            }
                        }

                        if (i == offset)
                        {
                            // Unlike the QR layout, SkipAnyNaN suppresses the summary even for a
                            // single series.
                            if (!request.SkipAnyNaN)
                            {
                                if (request.EnableSummaryStats && reportBlock.summaryReport.Count > 0)
                                {
                                    // The summary starts one row lower than in the QR layout. Data
                                    // occupies rows symbolRow + 1 through symbolRow + rowCount, so
                                    // the summary begins at symbolRow + rowCount + 2, leaving one
                                    // empty row. Its first column is the date column.
                                    var SummaryRange = request.CurrentSheet.GetCell(offsetSymbolRange.GetRow() + headerRowCount + rowCount + 1, insertingCell.GetColumn());

                                    var values = new object[(MEMBER_COUNT + 1), colDataCount];

                                    for (var counter = 0; counter < Summary_Headers.Length; counter++)
                                    {
                                        values[counter, 0] = Summary_Headers[counter];
                                    }

                                    if (symbolsCount != reportBlock.summaryReport.Count)
                                    {
                                        throw new Exception("Program Error: Summary and column count do not match");
                                    }

                                    // Loops over sheet columns rather than series; with a
                                    // timeColumnCount of 1, column 2 reads summaryReport[0].
                                    for (var counter = (1 + timeColumnCount); counter < colDataCount; counter++)
                                    {
                                        var summaryBlock = reportBlock.summaryReport[counter - 1 - timeColumnCount];

                                        var summaryRow = 1;

                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.sum);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avg);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avgPositive);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avgNegative);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.pctPositive);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.pctNegative);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.highest);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.lowest);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.stdDeviation);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.zStat);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.variance);
                                    }

                                    if (SummaryRange != null)
                                    {
                                        var oSummaryRange = SummaryRange.ResizeRange((MEMBER_COUNT + 1), colDataCount);
                                        oSummaryRange.SetValue2(values);

                                        if (request.ApplyFormat)
                                        {
                                            oSummaryRange.SetNumberFormat("General", true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Order matters. base.Plot runs first, then the output offset is written into the
        /// OffsetCol and OffsetRow fields by ref, before any routine reads them to place its
        /// anchor. COM exceptions from plotting are rethrown as they are.
        /// </summary>
        public override void Plot()
        {
            base.Plot();
            GetOffSetRowCol(request.WhatFunction, ref OffsetCol, ref OffsetRow);
            try
            {
                PlotCommon();
            }
            catch (COMException)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the plotting routines without base.Plot or the offset step, using whatever offsets
        /// are already set. A COMException is logged and swallowed, while any other exception
        /// propagates.
        /// </summary>
        private void Plot2()
        {
            try
            {
                PlotCommon();
            }
            catch (COMException ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Exactly one routine runs, chosen in the order QR, FX, CS, SR, so a request with several
        /// flags set gets only the first. With none set, nothing is plotted but the reference
        /// update and disposal still run. If a routine throws, neither of those last two steps
        /// runs.
        /// </summary>
        private void PlotCommon()
        {
            // need to wait a little bit otherwise formula string may not be rewritten, particularly when this is call from Excel add-in
            System.Threading.Thread.Sleep(50);

            if (request.IsLIMQRFormula)
            {
                PlotQR();
            }
            else if (request.IsLIMFXFormula)
            {
                PlotFX();
            }
            else if (request.IsLIMCSFormula)
            {
                PlotCS();
            }
            else if (request.IsLIMSRFormula)
            {
                PlotSR();
            }

            // Runs after the routine has set OffsetSymbolREF and, for SR and CS, OffsetColumnREF
            // on the request; the sheet's child instances are disposed last.
            UpdateREFInFormula();
            request.CurrentSheet.DisposeChildInstances();
        }

        /// <summary>
        /// Seasonal analysis takes the by-date column-group layout, and every other FX request goes
        /// to the single-block grid.
        /// </summary>
        private void PlotFX()
        {
            if (request.SeasonalAnalysis)
            {
                PlotFX_SeasonalByDate();
            }
            else
            {
                PlotFX_NonSeasonal();
            }
        }

        /// <summary>
        /// Builds the seasonal FX layout, with one column group per report block aligned on the
        /// shared date list from FigureOutDateTimeList. The date and time columns and the summary
        /// labels are written once, left of the first group. Each group has a symbol row and a
        /// display-year row, its values placed by matching date, a leap-day fill, and optional
        /// statistics below.
        /// </summary>
        private void PlotFX_SeasonalByDate()
        {
            if (request.ReverseSeasonal)
            {
                response.reports.Reverse();
            }

            // bFirstReport gates the summary labels and bFirstReportBlock gates the date column
            // and OffsetSymbolREF; both flip on the first block visited.
            var bFirstReport = false;
            var oListDateTime = FigureOutDateTimeList();
            var dateTimeRangeCount = oListDateTime.Count;
            // The display year starts at SeasonalDisplayYear and steps once per block. With a
            // start of N and three blocks, the second header row reads N, N-1, N-2, or N, N+1, N+2
            // with ReverseSeasonal.
            var yearStartingValue = SeasonalDisplayYear;

            var hasTime = response.report.reportBlocks[0].rowTimes.Count > 0;
            // Time handling for every block is decided from the first block of response.report.
            var timeColumnCount = GetTimeColumnCount(response.report.reportBlocks[0]);

            // if seasonal by date, we need to plot 2 columns of dates first.
            var insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + OffsetRow, request.FormulaCell.GetColumn() + 1 + timeColumnCount + OffsetCol);

            // Unlike the other layouts, this null check runs whether or not Office 2003 mode is
            // on.
            if (insertingCell == null)
            {
                throw new Exception("Insert cells not found");
            }

            var bFirstReportBlock = false;
            // Reports and blocks are walked from last to first, and each visited block takes the
            // next column group to the right.
            for (var reportcount = response.reports.Count - 1; reportcount >= 0; reportcount--)
            {
                var report = response.reports[reportcount];

                for (var reportBlockCount = report.reportBlocks.Count - 1; reportBlockCount >= 0; reportBlockCount--)
                {
                    var reportBlock = report.reportBlocks[reportBlockCount];
                    if (IsOffice2003)
                    {
                        if (insertingCell.GetColumn() + reportBlock.numCols > 255)
                        {
                            throw new Exception("Report plotting error caused by Excel 2003 column limit of 255");
                        }
                    }

                    // Each block has two header rows: the sub-formula strings in the first and the
                    // display year in the second.
                    var headerRowCount = 2;
                    var colCount = reportBlock.attributeHeadings.Count;

                    var attributeRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn());
                    attributeRange = attributeRange.ResizeRange(headerRowCount, colCount);

                    var fxRequest = (DataRequestForLIMFX)request;

                    if (fxRequest != null)
                    {
                        var symboldata = new object[headerRowCount, colCount];
                        for (int i = 0; i < fxRequest.SubFormulaString.Length; i++)
                        {
                            symboldata[0, i] = fxRequest.SubFormulaString[i];
                            // Without ShowHeader, the second header row is written as empty cells.
                            if (request.ShowHeader)
                            {
                                symboldata[1, i] = yearStartingValue;
                            }
                        }
                        attributeRange.SetValue2(symboldata);
                    }

                    // Only the first block visited records OffsetSymbolREF and writes the shared
                    // date and time columns, to the left of its column group.
                    if (!bFirstReportBlock)
                    {
                        bFirstReportBlock = true;

                        var attributeRange1Row = attributeRange.ResizeRange(1, colCount);
                        request.OffsetSymbolREF = attributeRange1Row.GetAddress();
                        var dataR = new object[dateTimeRangeCount, (1 + timeColumnCount)];
                        if (!request.HideDateTime)
                        {
                            // The date-time count check runs on this first block only.
                            if (hasTime && reportBlock.rowTimes.Count != reportBlock.rowDates.Count)
                            {
                                throw new Exception("Report dates and times do not match");
                            }

                            for (var rowcounter = 0; rowcounter < dateTimeRangeCount; rowcounter++)
                            {
                                var dtPlot = oListDateTime[rowcounter];

                                var date = dtPlot.RowDate;

                                if (hasTime)
                                {
                                    var time = dtPlot.RowTime;

                                    if (request.SeperateDateTime)
                                    {
                                        dataR[rowcounter, 1] = GetTimeValue(time);
                                    }
                                    else
                                    {
                                        date = date.AddHours(time.Hour);
                                        date = date.AddMinutes(time.Minute);
                                        date = date.AddSeconds(time.Second);
                                        date = date.AddMilliseconds(time.Millisecond);
                                    }
                                }

                                dataR[rowcounter, 0] = date.ToOADate();
                            }

                            // first row of data will be printed just below last symbol (i.e., rowOffset: headerRowCount)
                            var dateRange = request.CurrentSheet.GetCell(attributeRange.GetRow() + headerRowCount, attributeRange.GetColumn() - 1 - timeColumnCount);
                            dateRange = dateRange.ResizeRange(dateTimeRangeCount, 1 + timeColumnCount);
                            dateRange.SetValue2(dataR);

                            if (request.ApplyFormat)
                            {
                                // Seasonal layouts use the seasonal date formats instead of the
                                // current-culture formats used by the non-seasonal grids.
                                dateRange.SetNumberFormat(AddinConstants.SEASONAL_DATE_FORMAT, false);

                                if (hasTime)
                                {
                                    if (request.SeperateDateTime)
                                    {
                                        var timeRange = dateRange.GetCell(1, 2).ResizeRange(dateTimeRangeCount, 1);
                                        timeRange.SetNumberFormat(GetTimeFormatString(), false);
                                    }
                                    else
                                    {
                                        dateRange.SetNumberFormat(AddinConstants.SEASONAL_DATE_TIME_FORMAT, false);
                                    }
                                }
                            }
                        }
                    }

                    var colCount1 = reportBlock.numCols;
                    var rowCount2 = reportBlock.numRows;

                    var rangeData = request.CurrentSheet.GetCell(attributeRange.GetRow() + headerRowCount, attributeRange.GetColumn());
                    var data = new object[dateTimeRangeCount, colCount1];

                    for (var rowCounter = 0; rowCounter < rowCount2; rowCounter++)
                    {
                        var thisPlotDateTime = new DateTimeForPlot();

                        thisPlotDateTime.RowDate = reportBlock.rowDates[rowCounter];

                        if (hasTime)
                        {
                            thisPlotDateTime.RowTime = reportBlock.rowTimes[rowCounter];
                        }

                        // Matching uses a linear IndexOf rather than BinarySearch as in the QR
                        // by-date layout, so the list's ordering does not affect the match.
                        var indexInPlot = oListDateTime.IndexOf(thisPlotDateTime);

                        if (indexInPlot >= 0)
                        {
                            for (var colCounter = 0; colCounter < colCount1; colCounter++)
                            {
                                double value = reportBlock.values[(rowCounter * colCount1) + colCounter];
                                data[indexInPlot, colCounter] = GetValString(value);
                            }
                        }
                    }

                    // Runs after the grid is filled, so the forward and backward fill options can
                    // copy values from the rows next to the leap day.
                    FillFeb29IfNeeded(oListDateTime, reportBlock, ref data);

                    // here also we start the first row of data right below of symbol, i.e. headerRowCount offset
                    rangeData = request.CurrentSheet.GetCell(attributeRange.GetRow() + headerRowCount, attributeRange.GetColumn());
                    // The grid height is the shared list's count, not this block's numRows.
                    rangeData = rangeData.ResizeRange(dateTimeRangeCount, colCount1);

                    rangeData.SetValue2(data);

                    if (request.ApplyFormat)
                    {
                        rangeData.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                        rangeData.SetNumberFormat("General", true);
                    }

                    // Summary labels are written once, in the date column under the last shared
                    // date.
                    if (!bFirstReport)
                    {
                        bFirstReport = true;

                        if (request.EnableSummaryStats)
                        {
                            var labelValues = new object[MEMBER_COUNT, 1];
                            for (var rowcounter = 0; rowcounter < Summary_Headers.Length; rowcounter++)
                            {
                                labelValues[rowcounter, 0] = Summary_Headers[rowcounter];
                            }

                            var rangeLabel = request.CurrentSheet.GetCell(attributeRange.GetRow() + headerRowCount + dateTimeRangeCount, attributeRange.GetColumn() - 1 - timeColumnCount);
                            rangeLabel = rangeLabel.ResizeRange(MEMBER_COUNT, 1);

                            rangeLabel.SetValue2(labelValues);
                        }
                    }

                    // Each block's statistics go under its own columns, starting on the row after
                    // the last shared date, and are skipped when SkipAnyNaN is set.
                    if (!request.SkipAnyNaN && request.EnableSummaryStats && reportBlock.summaryReport.Count > 0)
                    {
                        // symbols count
                        if (colCount1 != reportBlock.summaryReport.Count)
                        {
                            throw new Exception("Program Error: Summary and column count do not match");
                        }

                        var values = new object[(MEMBER_COUNT), colCount1];

                        for (var counter = 0; counter < colCount1; counter++)
                        {
                            ReportSummaryBlock summaryBlock = reportBlock.summaryReport[counter];

                            var summaryRow = 1;

                            values[summaryRow++, counter] = summaryBlock.sum;
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avg);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avgPositive);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avgNegative);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.pctPositive);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.pctNegative);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.highest);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.lowest);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.stdDeviation);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.zStat);
                            values[summaryRow++, counter] = GetFilteredValue(summaryBlock.variance);
                        }

                        var oSummaryRange = request.CurrentSheet.GetCell(attributeRange.GetRow() + headerRowCount + dateTimeRangeCount, attributeRange.GetColumn());
                        var sumRange1 = oSummaryRange.ResizeRange(MEMBER_COUNT, colCount1);
                        sumRange1.SetValue2(values);

                        if (request.ApplyFormat)
                        {
                            sumRange1.SetNumberFormat("General", true);
                        }
                    }

                    // The next block starts numCols columns to the right.
                    insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + colCount1);

                    // The display year steps up with ReverseSeasonal and down otherwise, once per
                    // block.
                    if (request.ReverseSeasonal)
                    {
                        yearStartingValue++;
                    }
                    else
                    {
                        yearStartingValue--;
                    }
                }
            }
        }

        /// <summary>
        /// Sets HeaderRowCount only for compact layouts: 2 for seasonal compact without headers, 3
        /// for non-seasonal compact, or 2 when that also has no headers. Otherwise HeaderRowCount
        /// keeps its current value, which the routines use as the distance from the anchor down to
        /// the first data row.
        /// </summary>
        private void PlotSR()
        {
            if (request.SeasonalAnalysis)
            {
                if (request.CompactPlot && !request.ShowHeader)
                {
                    HeaderRowCount = 2;
                }

                PlotSR_SeasonalByDate();
            }
            else
            {
                if (request.CompactPlot == true)
                {
                    HeaderRowCount = 3;

                    if (!request.ShowHeader)
                    {
                        HeaderRowCount = 2;
                    }
                }

                PlotSR_NonSeasonal();
            }
        }

        /// <summary>
        /// Seasonal SR layout: each block becomes a column group, visited last to first and placed
        /// left to right, aligned on the shared date list. A full plot writes the symbol headers,
        /// the shared date and time columns and the summary labels once, and stores NumOfDates in
        /// the per-formula helper. A today-only refresh with times skips the header work and
        /// offsets data rows by the stored NumOfDates minus the shared list's count.
        /// </summary>
        private void PlotSR_SeasonalByDate()
        {
            // Every range is declared up front so the finally block can pass each one to
            // ForRefEditHelper.MRCO, whether the method completes or throws.
            Range insertingCell = null;
            Range symbolRange = null;
            Range symbolRangeCompact = null;
            Range dataDateRange = null;
            Range dataRange = null;
            Range attributeOffsetRange = null;
            Range attributeRangeStartingCell = null;
            Range labelStartCell = null;
            Range labelRange = null;
            Range dateDataRange = null;
            Range dateDataPrintRange = null;
            Range labelBackupRange = null;
            Range labelBackupRng = null;
            Range summaryRangeCenter = null;
            Range summaryDataRange = null;
            Range summaryLabelStartCell = null;
            Range summaryLabelRange = null;
            Range symbolRangeStartingCell = null;
            Range symbolOffsetRange = null;
            Range timeRange = null;

            try
            {
                if (request.ReverseSeasonal)
                {
                    response.reports.Reverse();
                }

                // yearStartingValue is set below to the shared list's row count and sizes every
                // block's grid; displayYear is the year written into the header labels.
                var yearStartingValue = 0;
                var displayYear = SeasonalDisplayYear;
                var reportBlock_1 = response.report.reportBlocks[0];
                var hasTime = reportBlock_1.rowTimes.Count > 0;
                var timeColumnCount = GetTimeColumnCount(reportBlock_1);

                var oListDateTime = FigureOutDateTimeList();
                yearStartingValue = oListDateTime.Count;

                insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + OffsetRow, request.FormulaCell.GetColumn() + 1 + timeColumnCount + OffsetCol);

                var firstReport = false;
                var firstReportBlock = false;
                // Outside compact mode, a full plot first clears the two rows just above the data
                // in the date and time columns. With HeaderRowCount 4, these are rows 2 and 3
                // below the anchor.
                if (!request.CompactPlot && !request.OnlyNeedFetchToday)
                {
                    // Clear previous plotting to start a new block:
                    Range clearRangeForSubFormula = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount - 2, insertingCell.GetColumn() - 1 - timeColumnCount);
                    clearRangeForSubFormula = clearRangeForSubFormula.ResizeRange(2, 1 + timeColumnCount);
                    clearRangeForSubFormula.ClearContentsFromRange();
                }

                for (var reportcount = response.reports.Count - 1; reportcount >= 0; reportcount--)
                {
                    var report = response.reports[reportcount];
                    for (var reportBlockCount = report.reportBlocks.Count - 1; reportBlockCount >= 0; reportBlockCount--)
                    {
                        var thisReportBlock = report.reportBlocks[reportBlockCount];

                        // A today-only refresh skips the header and date work and rewrites only
                        // the values and statistics.
                        if (!request.OnlyNeedFetchToday)
                        {
                            var colCount1 = thisReportBlock.numAttributes;
                            symbolRange = insertingCell.ResizeRange(HeaderRowCount, colCount1);

                            // Without autofit, rows 0 and 1 get the name and relation parameters.
                            // With ShowHeader, rows 2 and 3 also get the description and a "Name -
                            // Column Year" label, so HeaderRowCount must be at least 4 for those
                            // writes.
                            if (!request.IsAutoFit)
                            {
                                // if attribute is desc, we put desc under date 1 and 2
                                var formulaValue = new object[HeaderRowCount, colCount1];
                                for (var colCounter = 0; colCounter < thisReportBlock.attributeHeadings.Count; colCounter++)
                                {
                                    // GetRelInfo may return null, in which case that column's
                                    // header cells stay empty.
                                    var pReqInfo = GetRelInfo(colCounter, thisReportBlock);
                                    if (pReqInfo != null)
                                    {
                                        formulaValue[0, colCounter] = pReqInfo.Name;
                                        formulaValue[1, colCounter] = pReqInfo.RelParams.ToString();
                                        if (request.ShowHeader)
                                        {
                                            formulaValue[2, colCounter] = pReqInfo.Desc;
                                            formulaValue[3, colCounter] = pReqInfo.Name + " - " + pReqInfo.RelParams.ColumnName + " " + displayYear.ToString();
                                        }
                                    }
                                }
                                symbolRange.SetValue2(formulaValue);
                            }
                            else
                            {
                                // if attribute is desc, we put desc above date 1 and 2
                                if (request.ShowHeader)
                                {
                                    // With autofit, the label goes three rows below the anchor and
                                    // its columns are sized to fit before the symbol rows are
                                    // written.
                                    var labelRow = new object[1, colCount1];
                                    for (var colCounter = 0; colCounter < thisReportBlock.attributeHeadings.Count; colCounter++)
                                    {
                                        var dhelperRelInfo = GetRelInfo(colCounter, thisReportBlock);
                                        if (dhelperRelInfo != null)
                                        {
                                            labelRow[0, colCounter] = dhelperRelInfo.Name + " - " + dhelperRelInfo.RelParams.ColumnName + " " + displayYear.ToString();
                                        }
                                    }
                                    labelStartCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + 3, insertingCell.GetColumn());
                                    labelRange = labelStartCell.ResizeRange(1, colCount1);
                                    labelRange.SetValue2(labelRow);
                                    labelRange.ColumnsAutofit();
                                }

                                // if attribute is desc, we put desc below date1 date 2
                                var formulaValue = new object[SymColCount, colCount1];
                                var annotRange = new object[1, colCount1];
                                for (var colCounter = 0; colCounter < thisReportBlock.attributeHeadings.Count; colCounter++)
                                {
                                    var pReqInfo = GetRelInfo(colCounter, thisReportBlock);
                                    if (pReqInfo != null)
                                    {
                                        formulaValue[0, colCounter] = pReqInfo.Name;
                                        formulaValue[1, colCounter] = pReqInfo.RelParams.ToString();
                                        annotRange[0, colCounter] = pReqInfo.Desc;
                                    }
                                }

                                // Only SymColCount rows are written here; with ShowHeader, the
                                // description row two rows below the anchor is then set to wrap at
                                // standard height.
                                symbolRangeCompact = symbolRange.ResizeRange(SymColCount, colCount1);
                                symbolRangeCompact.SetValue2(formulaValue);

                                if (request.ShowHeader)
                                {
                                    labelBackupRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + 2, insertingCell.GetColumn());
                                    labelBackupRng = labelBackupRange.ResizeRange(1, colCount1);
                                    labelBackupRng.SetWrapText(true);
                                    labelBackupRng.SetUseStandardHeight(true);
                                }
                            }

                            // plot a new formula block
                            if (!firstReportBlock)
                            {
                                // The first block visited records the addresses of its symbol row
                                // and relation row on the request.
                                firstReportBlock = true;

                                symbolRangeStartingCell = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn());
                                symbolOffsetRange = symbolRangeStartingCell.ResizeRange(1, colCount1);
                                request.OffsetSymbolREF = symbolOffsetRange.GetAddress();
                                attributeRangeStartingCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn());
                                attributeOffsetRange = attributeRangeStartingCell.ResizeRange(1, colCount1);
                                request.OffsetColumnREF = attributeOffsetRange.GetAddress();
                            }
                        }

                        var rowCount2 = thisReportBlock.numRows;
                        var colCount2 = thisReportBlock.numCols;

                        // Per-formula state, shared with later calls that carry the same
                        // EffectiveFormulaString.
                        var helper = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
                        var skippedRows = 0;

                        if (!request.OnlyNeedFetchToday)
                        {
                            // On every full plot, NumOfDates is set from the first block's row
                            // count; a later today-only refresh reads it to find where its rows
                            // go.
                            helper.NumOfDates = reportBlock_1.numRows;
                            // WRITE DATE TIME RANGE: Write Date Range Data ONLY ONCE
                            if (!firstReport && !request.HideDateTime)
                            {
                                // The date column is written once, and only on a full plot with
                                // dates shown.
                                if (hasTime && thisReportBlock.rowTimes.Count != thisReportBlock.rowDates.Count)
                                {
                                    throw new Exception("Report dates and times do not match");
                                }

                                var data = new object[yearStartingValue, (1 + timeColumnCount)];

                                for (var rowCounter = 0; rowCounter < yearStartingValue; rowCounter++)
                                {
                                    var dtPlot = oListDateTime[rowCounter];

                                    var date = dtPlot.RowDate;

                                    if (hasTime)
                                    {
                                        var time = dtPlot.RowTime;

                                        if (request.SeperateDateTime)
                                        {
                                            data[rowCounter, 1] = GetTimeValue(time);
                                        }
                                        else
                                        {
                                            date = date.AddHours(time.Hour);
                                            date = date.AddMinutes(time.Minute);
                                            date = date.AddSeconds(time.Second);
                                            date = date.AddMilliseconds(time.Millisecond);
                                        }
                                    }

                                    data[rowCounter, 0] = date.ToOADate();
                                }

                                dateDataRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount, insertingCell.GetColumn() - 1 - timeColumnCount);
                                dateDataPrintRange = dateDataRange.ResizeRange(yearStartingValue, 1 + timeColumnCount);

                                dateDataPrintRange.SetValue2(data);
                                if (request.ApplyFormat)
                                {
                                    dateDataPrintRange.SetNumberFormat(AddinConstants.SEASONAL_DATE_FORMAT, false);

                                    if (hasTime)
                                    {
                                        if (request.SeperateDateTime)
                                        {
                                            timeRange = dateDataPrintRange.GetCell(1, 2).ResizeRange(yearStartingValue, 1);
                                            timeRange.SetNumberFormat(GetTimeFormatString(), false);
                                        }
                                        else
                                        {
                                            dateDataPrintRange.SetNumberFormat(AddinConstants.SEASONAL_DATE_TIME_FORMAT, false);
                                        }
                                    }
                                }
                            }

                            // WRITE SUMMARY RANGE: Write Summary Labels ONLY ONCE
                            if (!firstReport)
                            {
                                firstReport = true;

                                if (request.EnableSummaryStats)
                                {
                                    // Labels go in the date column, on the row right after the
                                    // last shared date.
                                    summaryLabelStartCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount + yearStartingValue, insertingCell.GetColumn() - 1 - timeColumnCount);
                                    summaryLabelRange = summaryLabelStartCell.ResizeRange(MEMBER_COUNT, 1);

                                    var values = new object[MEMBER_COUNT, 1];
                                    for (var rowcounter = 0; rowcounter < MEMBER_COUNT; rowcounter++)
                                    {
                                        values[rowcounter, 0] = Summary_Headers[rowcounter];
                                    }

                                    summaryLabelRange.SetValue2(values);
                                }
                            }
                        }
                        else
                        {
                            // On a today-only refresh with times, skippedRows is the stored
                            // NumOfDates minus the shared list's count. With 48 stored rows and 24
                            // new ones, the values start 24 rows further down in ascending order.
                            if (hasTime)
                            {
                                skippedRows = helper.NumOfDates - yearStartingValue;
                            }
                        }

                        // Ascending output appends new rows at the bottom by skipping rows, while
                        // descending output writes from the first data row.
                        if (request.SortOrder == XlSortOrder.xlAscending)
                        {
                            dataRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount + skippedRows, insertingCell.GetColumn());
                        }
                        else
                        {
                            dataRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount, insertingCell.GetColumn());
                        }

                        var data1 = new object[yearStartingValue, colCount2];

                        for (var rowCounter = 0; rowCounter < rowCount2; rowCounter++)
                        {
                            var thisPlotDateTime = new DateTimeForPlot();

                            thisPlotDateTime.RowDate = thisReportBlock.rowDates[rowCounter];

                            if (hasTime)
                            {
                                thisPlotDateTime.RowTime = thisReportBlock.rowTimes[rowCounter];
                            }

                            // Rows are matched by a linear IndexOf on the shared list, and
                            // unmatched rows are dropped.
                            var indexInPlot = oListDateTime.IndexOf(thisPlotDateTime);

                            if (indexInPlot >= 0)
                            {
                                for (var colCounter = 0; colCounter < colCount2; colCounter++)
                                {
                                    double value = thisReportBlock.values[(rowCounter * colCount2) + colCounter];
                                    data1[indexInPlot, colCounter] = GetValString(value);
                                }
                            }
                        }

                        // fill feb29 if get error value
                        FillFeb29IfNeeded(oListDateTime, thisReportBlock, ref data1);

                        dataDateRange = dataRange.ResizeRange(yearStartingValue, colCount2);
                        dataDateRange.SetValue2(data1);

                        if (request.ApplyFormat)
                        {
                            dataDateRange.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                            dataDateRange.SetNumberFormat("General", true);
                        }

                        if (request.EnableSummaryStats && thisReportBlock.summaryReport.Count > 0)
                        {
                            // The statistics follow the data and are shifted by skippedRows in the
                            // same way.
                            summaryRangeCenter = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount + yearStartingValue + skippedRows, insertingCell.GetColumn());
                            var values = new object[MEMBER_COUNT, colCount2];
                            if (colCount2 != thisReportBlock.summaryReport.Count)
                            {
                                throw new Exception("Program Error: Summary and column count do not match");
                            }

                            // A today-only refresh with times recalculates through
                            // Helper.ReCalculateStatisticsForTodayOnly and then reads the summary
                            // from helper.SummaryReport. Every other case calls
                            // Helper.CalculateStatisticsForAll and reads the block's own
                            // summaryReport.
                            if (request.OnlyNeedFetchToday && hasTime)
                            {
                                Helper.ReCalculateStatisticsForTodayOnly(thisReportBlock, request.EffectiveFormulaString);
                            }
                            else
                            {
                                Helper.CalculateStatisticsForAll(thisReportBlock, request.EffectiveFormulaString);
                            }

                            for (var counter = 0; counter < colCount2; counter++)
                            {
                                ReportSummaryBlock summaryBlock = thisReportBlock.summaryReport[counter];
                                if (request.OnlyNeedFetchToday && hasTime)
                                {
                                    summaryBlock = helper.SummaryReport[counter];
                                }

                                var summaryRow = 1;

                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.sum);
                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avg);
                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avgPositive);
                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avgNegative);
                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.pctPositive);
                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.pctNegative);
                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.highest);
                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.lowest);
                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.stdDeviation);
                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.zStat);
                                values[summaryRow++, counter] = GetFilteredValue(summaryBlock.variance);
                            }

                            summaryDataRange = summaryRangeCenter.ResizeRange(MEMBER_COUNT, colCount2);
                            summaryDataRange.SetValue2(values);

                            if (request.ApplyFormat)
                            {
                                summaryDataRange.SetNumberFormat("General", true);
                            }
                        }

                        // for next data range
                        insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + colCount2);

                        // The display year steps up with ReverseSeasonal and down otherwise, once
                        // per block.
                        if (request.ReverseSeasonal)
                        {
                            displayYear++;
                        }
                        else
                        {
                            displayYear--;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                throw;
            }
            finally
            {
                // Each declared range goes to MRCO here, including ranges that were never
                // assigned.
                ForRefEditHelper.MRCO(summaryDataRange);
                ForRefEditHelper.MRCO(summaryRangeCenter);
                ForRefEditHelper.MRCO(summaryLabelRange);
                ForRefEditHelper.MRCO(summaryLabelStartCell);
                ForRefEditHelper.MRCO(dataDateRange);
                ForRefEditHelper.MRCO(dataRange);
                ForRefEditHelper.MRCO(timeRange);
                ForRefEditHelper.MRCO(dateDataPrintRange);
                ForRefEditHelper.MRCO(dateDataRange);
                ForRefEditHelper.MRCO(attributeOffsetRange);
                ForRefEditHelper.MRCO(attributeRangeStartingCell);
                ForRefEditHelper.MRCO(symbolOffsetRange);
                ForRefEditHelper.MRCO(symbolRangeStartingCell);
                ForRefEditHelper.MRCO(labelBackupRng);
                ForRefEditHelper.MRCO(labelBackupRange);
                ForRefEditHelper.MRCO(symbolRangeCompact);
                ForRefEditHelper.MRCO(labelRange);
                ForRefEditHelper.MRCO(labelStartCell);
                ForRefEditHelper.MRCO(symbolRange);
                ForRefEditHelper.MRCO(insertingCell);
            }
        }

        /// <summary>
        /// Fills the leap-day row of a seasonal grid according to FillOpt. This happens only when
        /// HasLeapDateInList finds that day in the shared list, neither SkipAllNaN nor SkipAnyNaN
        /// is set, and NeedFillForFeb29 accepts the block's dates. fill_blank writes an empty
        /// string, fill_zero the string "0" and fill_nan the string "#N/A". fill_forward and
        /// fill_end copy the nearest non-null row above; fill_backward copies the nearest non-null
        /// row below. An unknown option, or no non-null neighbour, leaves the row as it was.
        /// </summary>
        private void FillFeb29IfNeeded(List<DateTimeForPlot> dtListForPlot, ReportBlock reportBlock, ref object[,] arr)
        {
            var leapDateIndexInList = HasLeapDateInList(dtListForPlot);

            if (leapDateIndexInList >= 0 && !request.SkipAllNaN && !request.SkipAnyNaN)
            {
                var colCount1 = reportBlock.numCols;
                var rowCount = dtListForPlot.Count;
                List<DateTime> reportDateTimes = reportBlock.rowDates;

                if (NeedFillForFeb29(reportDateTimes))
                {
                    // FillOpt is lower-cased with the invariant culture before matching, so it
                    // must not be null.
                    var fillOp = request.FillOpt.ToLowerInvariant();

                    for (var colCounter = 0; colCounter < colCount1; colCounter++)
                    {
                        if (fillOp == "fill_blank")
                        {
                            arr[leapDateIndexInList, colCounter] = "";
                        }
                        else if (fillOp == "fill_zero")
                        {
                            arr[leapDateIndexInList, colCounter] = "0";
                        }
                        else if (fillOp == "fill_nan")
                        {
                            arr[leapDateIndexInList, colCounter] = "#N/A";
                        }
                        else if (fillOp == "fill_forward" || fillOp == "fill_end")
                        {
                            // With the leap day at index 59, row 58 null and row 57 filled,
                            // fill_forward copies row 57's value into row 59; the search stops at
                            // the first non-null row.
                            for (var rowCounter = leapDateIndexInList - 1; rowCounter >= 0; rowCounter--)
                            {
                                var value = arr[rowCounter, colCounter];
                                if (value != null)
                                {
                                    arr[leapDateIndexInList, colCounter] = value;
                                    break;
                                }
                            }
                        }
                        else if (fillOp == "fill_backward")
                        {
                            for (var rowCounter = leapDateIndexInList + 1; rowCounter < rowCount; rowCounter++)
                            {
                                object value = arr[rowCounter, colCounter];
                                if (value != null)
                                {
                                    arr[leapDateIndexInList, colCounter] = value;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A today-only refresh writes a single row into the table already on the sheet; otherwise
        /// the whole date-by-hour table is rebuilt.
        /// </summary>
        private void PlotFX_HourlyTable(Range insertingCell, ReportBlock reportBlock)
        {
            if (request.OnlyNeedFetchToday)
            {
                PlotFX_HourlyTableTodayOnly(insertingCell, reportBlock);
                return;
            }

            PlotFX_HourlyTableAll(insertingCell, reportBlock);
        }

        /// <summary>
        /// Builds one row of HoursPerDay columns per series. Each value lands at series *
        /// HoursPerDay + hour index, where the hour index subtracts StartTime.Hour unless
        /// AllDaySpecified is set; series 1 at 10:00 with a start of 8 goes to column HoursPerDay +
        /// 2. Rows that share an hour overwrite each other, and the last one wins.
        /// </summary>
        private void PlotFX_HourlyTableTodayOnly(Range insertingCell, ReportBlock reportBlock)
        {
            var colCount = reportBlock.numCols;
            var data = new object[1, HoursPerDay * colCount];

            for (var rowcounter = 0; rowcounter < reportBlock.numRows; rowcounter++)
            {
                var time = reportBlock.rowTimes[rowcounter];
                var nDataColIndex = time.Hour;
                if (!request.AllDaySpecified)
                {
                    nDataColIndex -= request.StartTime.Hour;
                }

                for (var colcounter = 0; colcounter < colCount; colcounter++)
                {
                    var index = (rowcounter * colCount) + colcounter;
                    // The modulo has no effect, because colcounter is already below colCount.
                    var hourlyDataCol = colcounter % colCount * HoursPerDay + nDataColIndex;
                    double value = reportBlock.values[index];
                    data[0, hourlyDataCol] = GetValString(value);
                }
            }

            Range fxDataCell;
            // The row goes three rows below the anchor, past the two header rows. For descending
            // order that is the first data row; for ascending order it is the last, found from the
            // NumOfDates stored by the full plot.
            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                fxDataCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + 3, insertingCell.GetColumn() + 1);
            }
            else
            {
                var numOfDates = Helper.DictHourlyTableFormula[request.EffectiveFormulaString].NumOfDates;
                fxDataCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + 3 + numOfDates - 1, insertingCell.GetColumn() + 1);
            }

            fxDataCell = fxDataCell.ResizeRange(1, HoursPerDay * colCount);
            fxDataCell.SetValue2(data);
        }

        /// <summary>
        /// Builds the full hourly cross table, with one row per distinct date and one group of
        /// HoursPerDay columns per series. Dates go in the anchor's column from three rows down.
        /// The symbol and hour headers go in rows 1 and 2, starting one column right, and the
        /// values start at row 3. The distinct date count is stored as NumOfDates so a later
        /// today-only refresh can find the last row.
        /// </summary>
        private void PlotFX_HourlyTableAll(Range insertingCell, ReportBlock reportBlock)
        {
            var colCount = reportBlock.numCols;
            var datesInData = new List<DateTime>();

            // Distinct dates keep their first-seen order; the Contains check makes this quadratic
            // in the number of rows.
            foreach (var date in reportBlock.rowDates)
            {
                if (!datesInData.Contains(date))
                {
                    datesInData.Add(date);
                }
            }

            var dateCount = datesInData.Count;
            Helper.DictHourlyTableFormula[request.EffectiveFormulaString].NumOfDates = dateCount;

            // write dates and times headers
            // date
            var dateRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + 3, insertingCell.GetColumn());
            dateRange = dateRange.ResizeRange(dateCount, 1);
            var dateData = new object[dateCount, 1];
            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                // Reversing here, before the date column is written and before the IndexOf lookups
                // below, keeps each data row on the row of its own date.
                datesInData.Reverse();
            }

            for (var i = 0; i < dateCount; i++)
            {
                // Dates are written as DateTime objects, not as the OLE date numbers the other
                // grids use.
                dateData[i, 0] = datesInData[i];
            }

            dateRange.SetValue2(dateData);

            if (request.ApplyFormat)
            {
                dateRange.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATE_FORMAT, false);
            }

            // time
            var headerRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn() + 1);
            headerRange = headerRange.ResizeRange(2, colCount * HoursPerDay);
            var dataR = new object[2, colCount * HoursPerDay];

            var reqDataHourlyTable = (DataRequestForLIMFX)request;

            for (var i = 0; i < HoursPerDay * colCount; i++)
            {
                if (i % HoursPerDay == 0)
                {
                    // The sub-formula string heads the first hour column of each series group, so
                    // SubFormulaString needs at least colCount entries.
                    dataR[0, i] = reqDataHourlyTable.SubFormulaString[i / HoursPerDay];
                }

                // Hour labels count from StartTime.Hour, plus one for hour-ending; with a start of
                // 0 and HourEnding set, the labels run from 1 to HoursPerDay.
                var time = i % HoursPerDay + request.StartTime.Hour;
                if (request.HourEnding)
                {
                    time++;
                }

                dataR[1, i] = time;
            }

            headerRange.SetValue2(dataR);

            if (request.ApplyFormat)
            {
                headerRange.SetHorizontalAlignment(XlHAlign.xlHAlignLeft, false);
            }

            // data
            var data = new object[dateCount, HoursPerDay * colCount];
            for (var rowcounter = 0; rowcounter < reportBlock.numRows; rowcounter++)
            {
                var date = reportBlock.rowDates[rowcounter];
                var time = reportBlock.rowTimes[rowcounter];
                // The row index comes from the distinct-date list, which may have been reversed,
                // so descending output puts the latest date on top.
                var nDataRowIndex = datesInData.IndexOf(date);
                var nDataColIndex = time.Hour;
                if (!request.AllDaySpecified)
                {
                    nDataColIndex -= request.StartTime.Hour;
                }

                for (var colcounter = 0; colcounter < colCount; colcounter++)
                {
                    var index = (rowcounter * colCount) + colcounter;
                    var rcIndex = nDataRowIndex;
                    var hourlyDataCol = colcounter % colCount * HoursPerDay + nDataColIndex;
                    double value = reportBlock.values[index];
                    data[rcIndex, hourlyDataCol] = GetValString(value);
                }
            }

            var fxDataCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + 3, insertingCell.GetColumn() + 1);
            fxDataCell = fxDataCell.ResizeRange(dateCount, HoursPerDay * colCount);
            fxDataCell.SetValue2(data);
        }

        /// <summary>
        /// Overrides HeaderRowCount for the hourly layout: 4, or 2 in compact mode without headers.
        /// </summary>
        private void PlotSR_HourlyTable(Range insertingCell, ReportBlock reportBlock)
        {
            HeaderRowCount = 4;

            if (request.CompactPlot && !request.ShowHeader)
            {
                HeaderRowCount = 2;
            }

            if (request.OnlyNeedFetchToday)
            {
                PlotSR_HourlyTableTodayOnly(insertingCell, reportBlock);
                return;
            }

            PlotSR_HourlyTableAll(insertingCell, reportBlock);
        }

        /// <summary>
        /// Same single-row update as the FX version, but anchored HeaderRowCount rows below the
        /// anchor and in the anchor's own column. For descending order that is the first data row;
        /// for ascending order it is the last, found from the stored NumOfDates.
        /// </summary>
        private void PlotSR_HourlyTableTodayOnly(Range insertingCell, ReportBlock reportBlock)
        {
            Range insertingCellRow;
            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                insertingCellRow = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount, insertingCell.GetColumn());
            }
            else
            {
                int numOfDates = Helper.DictHourlyTableFormula[request.EffectiveFormulaString].NumOfDates;
                insertingCellRow = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount + numOfDates - 1, insertingCell.GetColumn());
            }

            var colCount = reportBlock.numCols;
            var data = new object[1, HoursPerDay * colCount];

            for (var rowcounter = 0; rowcounter < reportBlock.numRows; rowcounter++)
            {
                var time = reportBlock.rowTimes[rowcounter];
                var nDataColIndex = time.Hour;
                if (!request.AllDaySpecified)
                {
                    nDataColIndex -= request.StartTime.Hour;
                }

                for (var colcounter = 0; colcounter < colCount; colcounter++)
                {
                    var index = (rowcounter * colCount) + colcounter;
                    var rcIndex = 0;
                    var hourlyDataCol = colcounter % colCount * HoursPerDay + nDataColIndex;
                    double value = reportBlock.values[index];
                    data[rcIndex, hourlyDataCol] = GetValString(value);
                }
            }

            insertingCellRow = insertingCellRow.ResizeRange(1, HoursPerDay * colCount);
            insertingCellRow.SetValue2(data);
        }

        /// <summary>
        /// Rebuilds the full SR hourly table. Dates go one column left of the anchor, from
        /// HeaderRowCount rows down, with optional name and hour header rows at rows 2 and 3.
        /// Values are written in the anchor's column. The distinct date count is stored in the
        /// helper for later today-only refreshes.
        /// </summary>
        private void PlotSR_HourlyTableAll(Range insertingCell, ReportBlock reportBlock)
        {
            var colCount = reportBlock.numCols;
            var datesInData = new List<DateTime>();

            foreach (var date in reportBlock.rowDates)
            {
                if (!datesInData.Contains(date))
                {
                    datesInData.Add(date);
                }
            }

            var dateCount = datesInData.Count;
            var helper = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
            helper.NumOfDates = dateCount;

            // Date range
            var dateRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount, insertingCell.GetColumn() - 1);
            dateRange = dateRange.ResizeRange(dateCount, 1);
            var dateData = new object[dateCount, 1];

            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                datesInData.Reverse();
            }

            for (var i = 0; i < dateCount; i++)
            {
                dateData[i, 0] = datesInData[i];
            }

            dateRange.SetValue2(dateData);

            if (request.ApplyFormat)
            {
                dateRange.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATE_FORMAT, false);
            }

            // time
            if (request.ShowHeader)
            {
                var headerRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + 2, insertingCell.GetColumn());
                headerRange = headerRange.ResizeRange(2, colCount * HoursPerDay);
                var dataR = new object[2, colCount * HoursPerDay];

                for (var i = 0; i < HoursPerDay * colCount; i++)
                {
                    if (i % HoursPerDay == 0)
                    {
                        // Each series group is headed by "Name/ColumnName" from its relation info.
                        RelInfoComplete pReqInfo = GetRelInfo(i / HoursPerDay, reportBlock);
                        dataR[0, i] = pReqInfo.Name + "/" + pReqInfo.RelParams.ColumnName;
                    }

                    var time = i % HoursPerDay + request.StartTime.Hour;
                    if (request.HourEnding)
                    {
                        time++;
                    }

                    dataR[1, i] = time;
                }

                headerRange.SetValue2(dataR);

                if (request.ApplyFormat)
                {
                    headerRange.SetHorizontalAlignment(XlHAlign.xlHAlignLeft, false);
                }
            }

            // data
            var data = new object[dateCount, HoursPerDay * colCount];
            for (var rowcounter = 0; rowcounter < reportBlock.numRows; rowcounter++)
            {
                var date = reportBlock.rowDates[rowcounter];
                var time = reportBlock.rowTimes[rowcounter];
                var nDataRowIndex = datesInData.IndexOf(date);
                var nDataColIndex = time.Hour;
                if (!request.AllDaySpecified)
                {
                    nDataColIndex -= request.StartTime.Hour;
                }

                for (var colcounter = 0; colcounter < colCount; colcounter++)
                {
                    var index = (rowcounter * colCount) + colcounter;
                    var rcIndex = nDataRowIndex;
                    var hourlyDataCol = colcounter % colCount * HoursPerDay + nDataColIndex;
                    double value = reportBlock.values[index];
                    data[rcIndex, hourlyDataCol] = GetValString(value);
                }
            }

            var dataRangeToWrite = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount, insertingCell.GetColumn());
            dataRangeToWrite = dataRangeToWrite.ResizeRange(dateCount, HoursPerDay * colCount);
            dataRangeToWrite.SetValue2(data);
        }

        /// <summary>
        /// Plots the first block of an SR response. A full plot filters rows through FilterNaNForSR
        /// and stores the skipped count, then writes the symbol rows, an optional description row
        /// and the REF addresses. A today-only refresh runs FilterNaN instead and skips that header
        /// work. The method then hands off to the hourly table, the today-only append or the full
        /// grid. Nothing happens when FormulaCell is null or the response has no blocks.
        /// </summary>
        private void PlotSR_NonSeasonal()
        {
            Range insertingCellRow = null;
            Range symbolRange = null;
            Range symbolRangeStartingCell = null;
            Range symbolRangeCompact = null;
            Range columnRange = null;
            Range columnRangeCompact = null;
            Range symbolOffsetStartCell = null;
            Range symbolOffsetRange = null;

            try
            {
                if (request.FormulaCell != null && response.report.reportBlocks.Count > 0)
                {
                    var reportBlock = response.report.reportBlocks[0];
                    var helper = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];

                    // anyclosevalue:true - skipped Nan rows
                    var rowsSkippedDueToNaN = 0;
                    if (!request.OnlyNeedFetchToday)
                    {
                        // The skipped-row count is kept so a later today-only refresh can allow
                        // for the rows removed here.
                        rowsSkippedDueToNaN = FilterNaNForSR(reportBlock);
                        helper.SkippedNanRows = rowsSkippedDueToNaN;
                    }
                    else
                    {
                        FilterNaN(reportBlock);
                    }

                    if (reportBlock.numRows == 0)
                    {
                        throw new Exception("No Data Returned");
                    }

                    int timeColumnCount = GetTimeColumnCount(reportBlock);
                    if (request.DateHourCross)
                    {
                        timeColumnCount = 0;
                    }

                    var sheet = request.CurrentSheet;

                    // The value columns start one column right of the formula cell, plus any time
                    // column, which leaves the date and time columns to their left.
                    insertingCellRow = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + OffsetRow, request.FormulaCell.GetColumn() + 1 + OffsetCol + timeColumnCount);

                    var hasTime = reportBlock.rowTimes.Count > 0;
                    var colCount = reportBlock.numAttributes;

                    symbolRange = insertingCellRow.ResizeRange(SymColCount, colCount);

                    // Except in compact mode without headers, a full plot clears the two rows just
                    // above the data, across the date, time and value columns, before rewriting
                    // them.
                    if (!request.CompactPlot || request.ShowHeader)
                    {
                        if (!request.OnlyNeedFetchToday)
                        {
                            // Clear previous plotting to start a new block:
                            Range clearRangeForSubFormula = sheet.GetCell(symbolRange.GetRow() + HeaderRowCount - 2, symbolRange.GetColumn() - 1 - timeColumnCount);
                            clearRangeForSubFormula = clearRangeForSubFormula.ResizeRange(2, colCount + 1 + timeColumnCount);
                            clearRangeForSubFormula.ClearContentsFromRange();
                        }
                    }

                    if (!request.OnlyNeedFetchToday)
                    {
                        // if attribute is desc, we put desc under date 1 and 2
                        var formulaValue = new object[1, colCount];

                        // Without autofit, the name and relation parameters fill the symbol rows;
                        // the descriptions are staged separately in formulaValue and written
                        // below.
                        if (!request.IsAutoFit)
                        {
                            var formulaValue_1 = new object[SymColCount, colCount];

                            for (var i = 0; i < reportBlock.attributeHeadings.Count; i++)
                            {
                                var pReqInfo = GetRelInfo(i, reportBlock);
                                if (pReqInfo != null)
                                {
                                    formulaValue_1[0, i] = pReqInfo.Name;
                                    formulaValue_1[1, i] = pReqInfo.RelParams.ToString();
                                    if (request.ShowHeader)
                                    {
                                        formulaValue[0, i] = pReqInfo.Desc;
                                    }
                                }
                            }

                            symbolRange.SetValue2(formulaValue_1);
                        }
                        else
                        {
                            // With autofit, the same rows are written and the columns are then
                            // sized to fit them.
                            symbolRangeStartingCell = sheet.GetCell(insertingCellRow.GetRow(), insertingCellRow.GetColumn());

                            symbolRangeCompact = symbolRangeStartingCell.ResizeRange(SymColCount, reportBlock.numAttributes);
                            var formulaValue1 = new object[SymColCount, reportBlock.numAttributes];

                            for (var i = 0; i < reportBlock.attributeHeadings.Count; i++)
                            {
                                var pReqInfo = GetRelInfo(i, reportBlock);
                                if (pReqInfo != null)
                                {
                                    formulaValue1[0, i] = pReqInfo.Name;
                                    formulaValue1[1, i] = pReqInfo.RelParams.ToString();
                                    if (request.ShowHeader)
                                    {
                                        formulaValue[0, i] = pReqInfo.Desc;
                                    }
                                }
                            }

                            symbolRangeCompact.SetValue2(formulaValue1);
                            symbolRangeCompact.ColumnsAutofit();
                        }

                        // Descriptions go in the row after the symbol rows, except in the hourly
                        // cross layout; with autofit they wrap at standard row height.
                        if ((!request.DateHourCross) && request.ShowHeader)
                        {
                            columnRange = sheet.GetCell(insertingCellRow.GetRow() + SymColCount, insertingCellRow.GetColumn());

                            columnRangeCompact = columnRange.ResizeRange(1, reportBlock.numAttributes);

                            columnRangeCompact.SetValue2(formulaValue);

                            if (request.IsAutoFit)
                            {
                                columnRangeCompact.SetWrapText(true);
                                columnRangeCompact.SetUseStandardHeight(true);
                            }
                        }

                        // Both addresses are set on the request before PlotCommon runs
                        // UpdateREFInFormula.
                        symbolOffsetStartCell = sheet.GetCell(insertingCellRow.GetRow(), insertingCellRow.GetColumn());
                        symbolOffsetRange = symbolOffsetStartCell.ResizeRange(1, reportBlock.numAttributes);
                        request.OffsetSymbolREF = symbolOffsetRange.GetAddress();

                        var attributeOffsetRange = sheet.GetCell(insertingCellRow.GetRow() + 1, insertingCellRow.GetColumn());
                        attributeOffsetRange = attributeOffsetRange.ResizeRange(1, reportBlock.numAttributes);
                        request.OffsetColumnREF = attributeOffsetRange.GetAddress();
                    }

                    if (!request.HideDateTime && hasTime && request.DateHourCross)
                    {
                        PlotSR_HourlyTable(insertingCellRow, reportBlock);
                        return;
                    }

                    // A today-only refresh without times falls through to the full grid.
                    if (request.OnlyNeedFetchToday && hasTime)
                    {
                        PlotSR_NonSeasonalTodayOnly(insertingCellRow, reportBlock, hasTime, timeColumnCount);
                    }
                    else
                    {
                        // symbolRange is passed as the anchor whose row, plus HeaderRowCount, is
                        // the first data row.
                        PlotSR_NonSeasonalAll(reportBlock, timeColumnCount, hasTime, sheet, symbolRange);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                throw;
            }
            finally
            {
                ForRefEditHelper.MRCO(symbolOffsetRange);
                ForRefEditHelper.MRCO(symbolOffsetStartCell);
                ForRefEditHelper.MRCO(columnRangeCompact);
                ForRefEditHelper.MRCO(columnRange);
                ForRefEditHelper.MRCO(symbolRangeCompact);
                ForRefEditHelper.MRCO(symbolRangeStartingCell);
                ForRefEditHelper.MRCO(symbolRange);
                ForRefEditHelper.MRCO(insertingCellRow);
            }
        }

        /// <summary>
        /// Writes the full non-seasonal SR grid in chunks and records in the per-formula helper
        /// what a later today-only refresh needs. That includes NumOfDates, the block's address
        /// span in ShiftingCells, and SymbolsCount as the grid width including the date and time
        /// columns. It also records the positive and negative averages and percentages, and,
        /// through CalculateStatistics, the sums and counts behind them. When a summary is written,
        /// it sits below an empty row under the data.
        /// </summary>
        private void PlotSR_NonSeasonalAll(ReportBlock reportBlock, int timeColumnCount, bool hasTime, Worksheet sheet, Range attributeRange)
        {
            Range workingrange = null;
            Range rangeData = null;
            Range dateRange = null;
            Range pString = null;
            Range summaryRange = null;
            Range summaryDataRange = null;
            Range summaryLabelRange = null;
            Range summaryDataRange1 = null;

            try
            {
                var offset = (reportBlock.numRows - 1) / AddinConstants.PlotDataLimit;
                var rowCount = reportBlock.numRows;

                var helper = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
                // NumOfDates is the row count after NaN filtering, which is the baseline a
                // today-only refresh compares against.
                helper.NumOfDates = rowCount;

                // adding date time columns
                var colDataCount = (reportBlock.numCols + 1 + timeColumnCount);
                var data = new object[rowCount, colDataCount];

                // filling date time columns
                if (!request.HideDateTime)
                {
                    if (hasTime && reportBlock.rowTimes.Count != reportBlock.rowDates.Count)
                    {
                        throw new Exception("Report dates and times do not match");
                    }

                    for (var i = 0; i < rowCount; i++)
                    {
                        var startIndex = i;
                        if (request.SortOrder == XlSortOrder.xlDescending)
                        {
                            startIndex = rowCount - 1 - i;
                        }

                        var date = reportBlock.rowDates[startIndex];
                        if (hasTime)
                        {
                            var time = reportBlock.rowTimes[startIndex];
                            if (request.SeperateDateTime)
                            {
                                data[i, 1] = GetTimeValue(time);
                            }
                            else
                            {
                                date = date.AddHours(time.Hour);
                                date = date.AddMinutes(time.Minute);
                                date = date.AddSeconds(time.Second);
                                date = date.AddMilliseconds(time.Millisecond);
                            }
                        }

                        data[i, 0] = date.ToOADate();
                    }
                }

                var symbolsCount = colDataCount - 1 - timeColumnCount;

                // filling actual values
                for (var rowcounter = 0; rowcounter < rowCount; rowcounter++)
                {
                    for (var colcounter = 0; colcounter < symbolsCount; colcounter++)
                    {
                        double value = reportBlock.values[(rowcounter * symbolsCount) + colcounter];

                        if (request.SortOrder == XlSortOrder.xlDescending)
                        {
                            value = reportBlock.values[((rowCount - 1 - rowcounter) * symbolsCount) + colcounter];
                        }

                        data[rowcounter, colcounter + 1 + timeColumnCount] = GetValString(value);
                    }
                }

                // printing in Excel sheet offset wise
                for (var i = 0; i <= offset; i++)
                {
                    try
                    {
                        // Chunk i starts PlotDataLimit * i rows below the first data row, at the
                        // date column.
                        workingrange = sheet.GetCell(attributeRange.GetRow() + (AddinConstants.PlotDataLimit * i) + HeaderRowCount, attributeRange.GetColumn() - 1 - timeColumnCount);

                        var rowCounter = AddinConstants.PlotDataLimit;

                        if (i == offset)
                        {
                            rowCounter = (i == 0) ? rowCount : rowCount - (AddinConstants.PlotDataLimit * i);
                        }

                        var values1 = new object[rowCounter, colDataCount];
                        Array.Copy(data, AddinConstants.PlotDataLimit * colDataCount * i, values1, 0, rowCounter * colDataCount);

                        rangeData = workingrange.ResizeRange(rowCounter, colDataCount);
                        rangeData.SetValue2(values1);

                        if (request.ApplyFormat)
                        {
                            rangeData.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                            rangeData.SetNumberFormat("General", true);

                            if (!request.HideDateTime)
                            {
                                dateRange = rangeData.ResizeRange(rowCounter, 1);
                                dateRange.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATE_FORMAT, true);

                                if (hasTime)
                                {
                                    if (request.SeperateDateTime)
                                    {
                                        pString = rangeData.GetCell(1, 2).ResizeRange(rowCounter, 1);
                                        pString.SetNumberFormat(GetTimeFormatString(), true);
                                    }
                                    else
                                    {
                                        dateRange.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATETIME_FORMAT, true);
                                    }
                                }
                            }
                        }

                        // just for once we need these below... better approach is to take it out from this method but we don't know which way more clarity
                        if (i == 0)
                        {
                            // ShiftingCells is built from the written addresses. The first chunk
                            // gives its start cell and a colon, such as "$B$5:" from
                            // "$B$5:$F$104". The last chunk, when it is not also the first, adds
                            // its end cell.
                            helper.ShiftingCells = string.Empty;
                            helper.ShiftingCells = rangeData.Address.Split(':')[0] + ":";
                        }
                        else if (i == offset)
                        {
                            helper.ShiftingCells += rangeData.Address.Split(':')[1];
                        }

                        // SymbolsCount includes the date and time columns, because
                        // CalculateSummary later uses it as the summary width.
                        helper.SymbolsCount = colDataCount;

                        if (i == offset)
                        {
                            if (!request.SkipAnyNaN || reportBlock.numCols == 1)
                            {
                                if (request.EnableSummaryStats && reportBlock.summaryReport.Count > 0)
                                {
                                    // The row just below the data is cleared and the summary is
                                    // written one row lower, so leftovers from a previous, longer
                                    // plot on that row are removed.
                                    summaryRange = sheet.GetCell(attributeRange.GetRow() + HeaderRowCount + rowCount, rangeData.GetColumn());
                                    summaryDataRange = summaryRange.ResizeRange(1, colDataCount);
                                    summaryDataRange.ClearContentsFromRange();

                                    summaryDataRange1 = sheet.GetCell(attributeRange.GetRow() + HeaderRowCount + rowCount + 1, rangeData.GetColumn());
                                    var values = new object[(MEMBER_COUNT + 1), colDataCount];

                                    for (var counter = 0; counter < Summary_Headers.Length; counter++)
                                    {
                                        values[counter, 0] = Summary_Headers[counter];
                                    }

                                    if (symbolsCount != reportBlock.summaryReport.Count)
                                    {
                                        throw new Exception("Program Error: Summary and column count do not match");
                                    }

                                    // The helper lists are rebuilt with one entry per series, in
                                    // column order, which RecalculateStatistics later indexes by
                                    // series.
                                    helper.PctPositiveData.Clear();
                                    helper.PctNegativeData.Clear();
                                    helper.AveragePositive.Clear();
                                    helper.AverageNegative.Clear();

                                    for (var counter = (1 + timeColumnCount); counter < colDataCount; counter++)
                                    {
                                        var summaryBlock = reportBlock.summaryReport[counter - 1 - timeColumnCount];

                                        var summaryRow = 1;

                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.sum);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avg);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avgPositive);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.avgNegative);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.pctPositive);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.pctNegative);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.highest);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.lowest);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.stdDeviation);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.zStat);
                                        values[summaryRow++, counter] = GetFilteredValue(summaryBlock.variance);

                                        helper.PctPositiveData.Add(summaryBlock.pctPositive);
                                        helper.PctNegativeData.Add(summaryBlock.pctNegative);
                                        helper.AveragePositive.Add(summaryBlock.avgPositive);
                                        helper.AverageNegative.Add(summaryBlock.avgNegative);
                                    }

                                    // GetUpperBound gives the last index, so adding one yields
                                    // MEMBER_COUNT + 1 rows by colDataCount columns.
                                    summaryLabelRange = summaryDataRange1.ResizeRange(values.GetUpperBound(0) + 1, values.GetUpperBound(1) + 1);
                                    summaryLabelRange.SetValue2(values);
                                    if (request.ApplyFormat)
                                    {
                                        summaryLabelRange.ClearFormatsFromRange();
                                        summaryLabelRange.SetNumberFormat("General", true);
                                    }

                                    // ShiftingCells is extended to end at the summary's
                                    // bottom-right cell, such as "$B$5:" plus "$F$120", so a later
                                    // shift moves the data and the summary together.
                                    var shiftingCells = summaryLabelRange.Address.Split(':');
                                    if (shiftingCells.Count() == 2)
                                    {
                                        helper.ShiftingCells = helper.ShiftingCells.Split(':')[0] + ":" + shiftingCells[1];
                                    }

                                    // Sums and counts are recomputed from the filtered values so
                                    // later refreshes can update the averages incrementally.
                                    CalculateStatistics(reportBlock);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Helper.LogError(ex);
                        throw;
                    }
                    finally
                    {
                        ForRefEditHelper.MRCO(summaryLabelRange);
                        ForRefEditHelper.MRCO(summaryDataRange1);
                        ForRefEditHelper.MRCO(summaryDataRange);
                        ForRefEditHelper.MRCO(summaryRange);
                        ForRefEditHelper.MRCO(dateRange);
                        ForRefEditHelper.MRCO(pString);
                        ForRefEditHelper.MRCO(rangeData);
                        ForRefEditHelper.MRCO(workingrange);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds ValuesAddressCells with one address per series: the column at insertingCell
        /// plus i, from HeaderRowCount rows below the anchor down NumOfDates rows. CalculateSummary
        /// turns these addresses into SUM, AVERAGE and similar formulas, so this must run after
        /// NumOfDates has been updated for any appended rows.
        /// </summary>
        private void CalculateDataValueRanges(Range insertingCell, ReportBlock reportBlock)
        {
            var helper = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];

            helper.ValuesAddressCells.Clear();
            for (var i = 0; i < reportBlock.numCols; i++)
            {
                Range workingrange = null;
                Range valueRange = null;
                try
                {
                    workingrange = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount, insertingCell.GetColumn() + i);
                    valueRange = workingrange.ResizeRange(helper.NumOfDates, 1);
                    helper.ValuesAddressCells.Add(valueRange.Address);
                }
                catch (Exception ex)
                {
                    Helper.LogError(ex);
                    throw;
                }
                finally
                {
                    ForRefEditHelper.MRCO(valueRange);
                    ForRefEditHelper.MRCO(workingrange);
                }
            }
        }

        /// <summary>
        /// Adds a today-only fetch to a grid written earlier by a full plot, using the per-formula
        /// helper. If the new rows exceed what the stored NumOfDates implies, the difference is
        /// added to NumOfDates, the existing block is shifted down for descending order, and the
        /// running statistics are updated. The new rows go at the top for descending order or at
        /// the bottom for ascending order, and the summary is then rewritten as formulas over the
        /// updated ranges.
        /// </summary>
        private void PlotSR_NonSeasonalTodayOnly(Range insertingCell, ReportBlock reportBlock, bool hasTime, int timeColumnCount)
        {
            Range outputData = null;
            Range workingrange1 = null;
            Range dataRangeToWrite = null;
            Range dataRangeToWrite1 = null;
            try
            {
                var symbolCount = reportBlock.numCols;
                var symbolCountWithDT = 1 + timeColumnCount;
                var rowCount = reportBlock.numRows;

                // hold the status of each row number update
                var helper = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];

                // Throws when no full plot has stored a row count, or when the stored count modulo
                // 24 exceeds the rows now returned; NumOfDates 50 with 1 new row throws, because
                // 50 % 24 is 2.
                if ((helper.NumOfDates == 0) || ((helper.NumOfDates % 24) > reportBlock.numRows))
                {
                    throw new Exception("Refresh all data is required for one time.");
                }

                // When the remainder differs, d = numRows - NumOfDates % 24 - SkippedNanRows rows
                // are new. With NumOfDates 50, 5 rows and no skipped rows, d is 3 and NumOfDates
                // becomes 53. Descending output shifts the existing block down d rows first to
                // make room at the top.
                if ((helper.NumOfDates % 24) != reportBlock.numRows)
                {
                    // we need to account for skipped Nan rows in !OnlyNeedFetchToday branch
                    // ... adding data on top of helper.ShiftingCells
                    var d = reportBlock.numRows - (helper.NumOfDates % 24) - helper.SkippedNanRows;
                    if (request.SortOrder == XlSortOrder.xlDescending)
                    {
                        ShiftCellsDown(helper.ShiftingCells, d);
                    }

                    helper.NumOfDates += d;

                    RecalculateStatistics(reportBlock, d);
                }

                // write date time if needed
                if (request.SortOrder == XlSortOrder.xlDescending)
                {
                    // Descending writes start on the first data row, with the date and time
                    // columns placed symbolCountWithDT columns left of the values.
                    workingrange1 = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount, insertingCell.GetColumn() - symbolCountWithDT);
                    outputData = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount, insertingCell.GetColumn());
                }
                else
                {
                    // Ascending writes start NumOfDates - numRows rows below the first data row,
                    // so the block ends on the last row; 53 stored rows and 5 new ones start 48
                    // rows down.
                    var numOfDates = helper.NumOfDates;
                    var heightAdjustedForDescending = numOfDates - reportBlock.numRows;
                    workingrange1 = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount + heightAdjustedForDescending, insertingCell.GetColumn() - symbolCountWithDT);
                    outputData = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount + heightAdjustedForDescending, insertingCell.GetColumn());
                }

                // The addresses are rebuilt after NumOfDates changes, so the summary formulas
                // cover the appended rows.
                CalculateDataValueRanges(insertingCell, reportBlock);

                // write timestamp
                var dataR6 = new object[rowCount, symbolCountWithDT];

                if (!request.HideDateTime)
                {
                    if (hasTime && reportBlock.rowTimes.Count != reportBlock.rowDates.Count)
                    {
                        throw new Exception("Report dates and times do not match");
                    }

                    for (var rowcounter = 0; rowcounter < rowCount; rowcounter++)
                    {
                        var rcIndex = rowcounter;
                        if (request.SortOrder == XlSortOrder.xlDescending)
                        {
                            rcIndex = rowCount - 1 - rowcounter;
                        }

                        var date = reportBlock.rowDates[rcIndex];
                        if (hasTime)
                        {
                            var time = reportBlock.rowTimes[rcIndex];
                            if (request.SeperateDateTime)
                            {
                                dataR6[rowcounter, 1] = GetTimeValue(time);
                            }
                            else
                            {
                                date = date.AddHours(time.Hour);
                                date = date.AddMinutes(time.Minute);
                                date = date.AddSeconds(time.Second);
                                date = date.AddMilliseconds(time.Millisecond);
                            }
                        }

                        dataR6[rowcounter, 0] = date.ToOADate();
                    }
                }

                dataRangeToWrite1 = workingrange1.ResizeRange(rowCount, symbolCountWithDT);

                // Here the date-time format is applied before the values are written, and to the
                // date and time columns together.
                if (request.ApplyFormat)
                {
                    dataRangeToWrite1.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATETIME_FORMAT, false);
                }

                dataRangeToWrite1.SetValue2(dataR6);

                // write real data
                var data = new object[rowCount, reportBlock.numCols];
                // Descending order fills the staged rows from the last source row back, so the
                // newest row comes first; the columns come from the same source row either way.
                if (request.SortOrder == XlSortOrder.xlDescending)
                {
                    // last data first
                    var index = 0;
                    for (var rowCounter = rowCount - 1; rowCounter >= 0; rowCounter--)
                    {
                        var time = reportBlock.rowTimes[rowCounter];
                        var nDataColIndex = time.Hour;
                        if (!request.AllDaySpecified)
                        {
                            nDataColIndex -= request.StartTime.Hour;
                        }

                        for (var colCouter = symbolCount - 1; colCouter >= 0; colCouter--)
                        {
                            var rcIndex = rowCounter * symbolCount + colCouter;
                            double value = reportBlock.values[rcIndex];
                            data[index, colCouter] = GetValString(value);
                        }

                        index++;
                    }
                }
                else
                {
                    for (var rowCounter = 0; rowCounter < rowCount; rowCounter++)
                    {
                        var time = reportBlock.rowTimes[rowCounter];
                        var nDataColIndex = time.Hour;
                        if (!request.AllDaySpecified)
                        {
                            nDataColIndex -= request.StartTime.Hour;
                        }

                        for (var colCouter = 0; colCouter < symbolCount; colCouter++)
                        {
                            var rcIndex = rowCounter * symbolCount + colCouter;
                            double value = reportBlock.values[rcIndex];
                            data[rowCounter, colCouter] = GetValString(value);
                        }
                    }
                }

                dataRangeToWrite = outputData.ResizeRange(rowCount, symbolCount);
                dataRangeToWrite.SetValue2(data);

                // needs to update summary result coz data blocks concatenated...
                // check whether the summary flag is ON
                if (request.EnableSummaryStats)
                {
                    // The summary is rewritten in full because the value ranges it covers have
                    // grown.
                    CalculateSummary(insertingCell, symbolCountWithDT, timeColumnCount);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                throw;
            }
            finally
            {
                ForRefEditHelper.MRCO(dataRangeToWrite1);
                ForRefEditHelper.MRCO(dataRangeToWrite);
                ForRefEditHelper.MRCO(workingrange1);
                ForRefEditHelper.MRCO(outputData);
            }
        }

        /// <summary>
        /// Rebuilds the per-series sums and counts of non-negative and negative values, skipping
        /// NaN; zero counts as positive. For a column holding 2, -1, 0 and NaN, the positive count
        /// is 2 with sum 2, and the negative count is 1 with sum -1. The four lists are cleared and
        /// refilled in column order, which RecalculateStatistics later indexes by series.
        /// </summary>
        private void CalculateStatistics(ReportBlock reportBlock)
        {
            var helper = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
            var rowCount = reportBlock.numRows;
            var colCount = reportBlock.numCols;
            helper.SumOfPositive.Clear();
            helper.SumOfNegative.Clear();
            helper.NumOfPositive.Clear();
            helper.NumOfNegative.Clear();
            for (var columnCounter = 0; columnCounter < colCount; columnCounter++)
            {
                var numOfPositive = 0;
                var numOfNegative = 0;
                var sumOfPositive = 0d;
                var sumOfNegative = 0d;

                for (var rowCounter = 0; rowCounter < rowCount; rowCounter++)
                {
                    var data = reportBlock.values[(rowCounter * colCount) + columnCounter];
                    if (!double.IsNaN(data))
                    {
                        if (data >= 0)
                        {
                            numOfPositive++;
                            sumOfPositive += data;
                        }
                        else
                        {
                            numOfNegative++;
                            sumOfNegative += data;
                        }
                    }
                }

                helper.SumOfPositive.Add(sumOfPositive);
                helper.SumOfNegative.Add(sumOfNegative);
                helper.NumOfPositive.Add(numOfPositive);
                helper.NumOfNegative.Add(numOfNegative);
            }
        }

        /// <summary>
        /// Adds shiftRows rows of the new block into the running sums and counts, then recomputes
        /// each touched series' averages and percentages, with the percentages taken against the
        /// current NumOfDates. Descending order reads rows from the end of the block backwards, and
        /// ascending order reads from row 0 forward; shiftRows 3 reads rows rowCount-1 down to
        /// rowCount-3, or rows 0 to 2. shiftRows must not exceed the block's row count.
        /// </summary>
        private void RecalculateStatistics(ReportBlock reportBlock, int shiftRows)
        {
            var helper = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
            var rowCount = reportBlock.numRows;
            var colCount = reportBlock.numCols;

            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                int rowCounter = 0;
                int startRow = rowCount - 1;
                // Each pass consumes one new row, and the loop stops when shiftRows reaches zero.
                while (shiftRows != 0)
                {
                    var time = reportBlock.rowTimes[startRow];
                    var nDataColIndex = time.Hour;
                    if (!request.AllDaySpecified)
                    {
                        nDataColIndex -= request.StartTime.Hour;
                    }

                    // This index follows the column index, the same way the ascending branch
                    // does.
                    int helperIndex = 0;
                    for (var colcounter = colCount - 1; colcounter >= 0; colcounter--)
                    {
                        helperIndex = colcounter;
                        var index = (startRow * colCount) + colcounter;
                        var data = reportBlock.values[index];
                        if (!double.IsNaN(data))
                        {
                            if (data >= 0)
                            {
                                helper.NumOfPositive[helperIndex] = helper.NumOfPositive[helperIndex] + 1;
                                helper.SumOfPositive[helperIndex] = helper.SumOfPositive[helperIndex] + data;
                            }
                            else
                            {
                                helper.NumOfNegative[helperIndex] = helper.NumOfNegative[helperIndex] + 1;
                                helper.SumOfNegative[helperIndex] = helper.SumOfNegative[helperIndex] + data;
                            }

                            // Averages and percentages are refreshed only for series whose value
                            // in this row is not NaN.
                            helper.AverageNegative[helperIndex] = helper.SumOfNegative[helperIndex] / helper.NumOfNegative[helperIndex];
                            helper.AveragePositive[helperIndex] = helper.SumOfPositive[helperIndex] / helper.NumOfPositive[helperIndex];

                            helper.PctNegativeData[helperIndex] = 100 * helper.NumOfNegative[helperIndex] / helper.NumOfDates;
                            helper.PctPositiveData[helperIndex] = 100 * helper.NumOfPositive[helperIndex] / helper.NumOfDates;

                            helperIndex++;
                        }
                    }

                    rowCounter++;
                    shiftRows--;
                    startRow--;
                }
            }
            else
            {
                int rowCounter = 0;
                while (shiftRows != 0)
                {
                    var time = reportBlock.rowTimes[rowCounter];
                    var nDataColIndex = time.Hour;
                    if (!request.AllDaySpecified)
                    {
                        nDataColIndex -= request.StartTime.Hour;
                    }

                    for (var colcounter = 0; colcounter < colCount; colcounter++)
                    {
                        var index = (rowCounter * colCount) + colcounter;
                        var data = reportBlock.values[index];
                        if (!double.IsNaN(data))
                        {
                            if (data >= 0)
                            {
                                helper.NumOfPositive[colcounter] = helper.NumOfPositive[colcounter] + 1;
                                helper.SumOfPositive[colcounter] = helper.SumOfPositive[colcounter] + data;
                            }
                            else
                            {
                                helper.NumOfNegative[colcounter] = helper.NumOfNegative[colcounter] + 1;
                                helper.SumOfNegative[colcounter] = helper.SumOfNegative[colcounter] + data;
                            }

                            helper.AverageNegative[colcounter] = helper.SumOfNegative[colcounter] / helper.NumOfNegative[colcounter];
                            helper.AveragePositive[colcounter] = helper.SumOfPositive[colcounter] / helper.NumOfPositive[colcounter];

                            helper.PctNegativeData[colcounter] = 100 * helper.NumOfNegative[colcounter] / helper.NumOfDates;
                            helper.PctPositiveData[colcounter] = 100 * helper.NumOfPositive[colcounter] / helper.NumOfDates;
                        }
                    }

                    shiftRows--;
                    rowCounter++;
                }
            }
        }

        /// <summary>
        /// Rewrites the summary under an SR grid after a today-only refresh. Sum, average, maximum,
        /// minimum, standard deviation, average over standard deviation and variance are written as
        /// worksheet formulas over helper.ValuesAddressCells, so Excel computes them from the
        /// cells. The positive and negative averages and percentages come from the helper's running
        /// lists. Labels and values start below an empty row under the last data row, dateColCount
        /// columns left of the anchor.
        /// </summary>
        private void CalculateSummary(Range insertingCell, int dateColCount, int timeColumnCount)
        {
            var helper = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
            Range summaryLableRange = null;
            Range summaryValueRange = null;
            Range dataRange1 = null;
            Range dataRange2 = null;

            try
            {
                // clear operation is required as if the new data is less than that of previous data count, we need to clean up the garbage...
                if (request.SortOrder == XlSortOrder.xlAscending)
                {
                    // Ascending refreshes clear the row just below the data, which the previous
                    // grid may still occupy, before the summary is written one row lower.
                    dataRange1 = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount + helper.NumOfDates, insertingCell.GetColumn() - dateColCount);
                    dataRange2 = dataRange1.ResizeRange(1, helper.SymbolsCount);
                    dataRange2.ClearContentsFromRange();
                }

                summaryLableRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + HeaderRowCount + helper.NumOfDates + 1, insertingCell.GetColumn() - dateColCount);

                var values = new object[(MEMBER_COUNT + 1), helper.SymbolsCount];

                for (var counter = 0; counter < Summary_Headers.Length; counter++)
                {
                    values[counter, 0] = Summary_Headers[counter];
                }

                // Each series column gets strings that begin with "="; written through SetValue2,
                // Excel enters them as formulas, so an address of $C$6:$C$58 gives
                // "=SUM($C$6:$C$58)".
                for (var counter = (1 + timeColumnCount); counter < helper.SymbolsCount; counter++)
                {
                    var summaryRow = 1;
                    var columnIndex = counter - 1 - timeColumnCount;

                    // The address index skips the date column and any time column.
                    values[summaryRow++, counter] = string.Format("=SUM({0})", helper.ValuesAddressCells[columnIndex]);
                    values[summaryRow++, counter] = string.Format("=AVERAGE({0})", helper.ValuesAddressCells[columnIndex]);
                    values[summaryRow++, counter] = GetFilteredValue(helper.AveragePositive[columnIndex]);
                    values[summaryRow++, counter] = GetFilteredValue(helper.AverageNegative[columnIndex]);
                    values[summaryRow++, counter] = GetFilteredValue(helper.PctPositiveData[columnIndex]);
                    values[summaryRow++, counter] = GetFilteredValue(helper.PctNegativeData[columnIndex]);
                    values[summaryRow++, counter] = string.Format("=MAX({0})", helper.ValuesAddressCells[columnIndex]);
                    values[summaryRow++, counter] = string.Format("=MIN({0})", helper.ValuesAddressCells[columnIndex]);
                    values[summaryRow++, counter] = string.Format("=STDEV({0})", helper.ValuesAddressCells[columnIndex]);
                    values[summaryRow++, counter] = string.Format("=AVERAGE({0})/STDEV({0})", helper.ValuesAddressCells[columnIndex]);
                    values[summaryRow++, counter] = string.Format("=Var({0})", helper.ValuesAddressCells[columnIndex]);
                }

                summaryValueRange = summaryLableRange.ResizeRange((MEMBER_COUNT + 1), helper.SymbolsCount);
                summaryValueRange.SetValue2(values);

                if (request.ApplyFormat)
                {
                    summaryValueRange.ClearFormatsFromRange();
                    summaryValueRange.SetNumberFormat("General", true);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                throw;
            }
            finally
            {
                ForRefEditHelper.MRCO(summaryValueRange);
                ForRefEditHelper.MRCO(summaryLableRange);
                ForRefEditHelper.MRCO(dataRange2);
                ForRefEditHelper.MRCO(dataRange1);
            }
        }

        /// <summary>
        /// Moves a block of cells down by shiftRows rows through the Excel clipboard: the range at
        /// address is copied and pasted in full at the same columns, shiftRows lower. The address
        /// must be an absolute two-cell address. "$B$5:$F$104" splits into the column parts "$B$"
        /// and "$F$" and the rows 5 and 104, so a shift of 3 pastes to "$B$8:$F$107". The source
        /// cells stay in place for the new rows to overwrite.
        /// </summary>
        private void ShiftCellsDown(string address, int shiftRows)
        {
            Range cellToPaste = null;

            try
            {
                request.CurrentSheet.Range(address).Copy();

                var addressIndex = address.Split(':');
                // The column part is everything up to and including the last "$", so the row is
                // whatever follows it.
                var startColumn = addressIndex[0].Substring(0, addressIndex[0].LastIndexOf('$') + 1);
                var startRow = int.Parse(addressIndex[0].Replace(startColumn, string.Empty));
                var endColumn = addressIndex[1].Substring(0, addressIndex[1].LastIndexOf('$') + 1);
                var endRow = int.Parse(addressIndex[1].Replace(endColumn, string.Empty));

                cellToPaste = request.CurrentSheet.GetRange(startColumn + (startRow + shiftRows).ToString(), endColumn + (endRow + shiftRows).ToString());
                cellToPaste.PasteSpecial(
                   XlPasteType.xlPasteAll,
                   XlPasteSpecialOperation.xlPasteSpecialOperationNone,
                   System.Reflection.Missing.Value,
                   System.Reflection.Missing.Value);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                throw;
            }
            finally
            {
                ForRefEditHelper.MRCO(cellToPaste);
            }
        }

        /// <summary>
        /// Plots a contract strip from the first block only, with one row per contract month from
        /// GetUniqueContractMonthsList4CS and one column per attribute heading. It writes the
        /// original formula back into its cell, adds three rows of relation info and a headings row
        /// above the data, and records the REF addresses. It can fill weekend NaN values from
        /// neighbouring columns, then places each source row on its contract month and writes the
        /// grid in chunks of PlotDataLimit rows.
        /// </summary>
        private void PlotCS()
        {
            if (request.FormulaCell != null && response.report.reportBlocks.Count > 0)
            {
                var insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + OffsetRow, request.FormulaCell.GetColumn() + OffsetCol);

                var reportBlock1 = response.report.reportBlocks[0];
                // Row dates are adjusted first, before the month list is built and before
                // filtering, because the lookup below matches row dates exactly against that list.
                AdjustDayToFirstDayOfMonth(ref reportBlock1);

                var listContractMonth = GetUniqueContractMonthsList4CS();

                FilterNaN(reportBlock1);

                if (reportBlock1.numRows == 0)
                {
                    throw new Exception("No Data Returned");
                }

                if (IsOffice2003)
                {
                    if (insertingCell == null)
                    {
                        throw new Exception("Insert cells not found");
                    }

                    if (insertingCell.GetColumn() + reportBlock1.numCols > 255)
                    {
                        throw new Exception("Report plotting error caused by Excel 2003 column limit of 255");
                    }
                }

                // the number of rows to plot contracts
                var rowCount1 = listContractMonth.Count;
                // With a contract limit of at least 1, the list keeps only its first
                // CSContractsValue months. For example, 30 months with a limit of 12 keep the
                // first 12, and any descending reverse below applies to those 12.
                if (request.CSLimitContracts && rowCount1 > request.CSContractsValue && request.CSContractsValue >= 1)
                {
                    listContractMonth.RemoveRange(request.CSContractsValue, rowCount1 - request.CSContractsValue);
                    rowCount1 = request.CSContractsValue;
                }

                // The CS layout never reserves a time column.
                int timeColumnCount = 0;

                // the number of rows to plot header
                var headerRowCount = 4;

                int columnCount = reportBlock1.numAttributes + timeColumnCount;

                // colomn offset
                var columnOffset = new object[1, 1];

                // headers and data range to plot
                var headerAndDataToPlot = new object[headerRowCount - 3, columnCount + 1];

                // Writes the original formula string back into the formula cell before plotting.
                columnOffset[0, 0] = request.OriginalFormulaString;
                request.FormulaCell.SetValue2(columnOffset);

                // the number of columns to plot attributes
                var colEssRangeCount = request.RelationList.Count;

                var attributeNamesToPlot = new object[3, colEssRangeCount];
                // With ShowHeader, the headings row starts with "Contract". Each attribute then
                // gets either its CSStartDate entry or its heading converted by
                // FormatDateStringToOADate.
                if (request.ShowHeader)
                {
                    headerAndDataToPlot[0, 0] = "Contract";
                    for (var colcounter = 0; colcounter < reportBlock1.attributeHeadings.Count; colcounter++)
                    {
                        if (request.CanDoMultipleSymbolsInOneCS && colcounter < request.CSStartDate.Count)
                        {
                            headerAndDataToPlot[0, colcounter + 1] = request.CSStartDate[colcounter];
                        }
                        else
                        {
                            headerAndDataToPlot[0, colcounter + 1] = FormatDateStringToOADate(reportBlock1.attributeHeadings[colcounter]);
                        }
                    }
                }

                int colCounter1 = 0;
                // One column per relation; a null entry leaves its column empty but still advances
                // the counter.
                foreach (RelInfoComplete pColInfo in request.RelationList)
                {
                    if (pColInfo != null)
                    {
                        attributeNamesToPlot[0, colCounter1] = pColInfo.Name;
                        attributeNamesToPlot[1, colCounter1] = pColInfo.RelParams.ColumnName;
                        if (request.ShowHeader)
                        {
                            attributeNamesToPlot[2, colCounter1] = pColInfo.Desc;
                        }
                    }

                    colCounter1++;
                }

                // Outside compact mode, the single cell two rows below the anchor is cleared.
                if (!request.CompactPlot)
                {
                    var clearRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + headerRowCount - 2, insertingCell.GetColumn());
                    if (clearRange != null)
                    {
                        clearRange.ClearContentsFromRange();
                    }
                }

                // colOfAttributes to plot
                var colEssInfoRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 1);
                colEssInfoRange = colEssInfoRange.ResizeRange(3, colEssRangeCount);
                // A null range stops the plot without an error, after the formula and any headers
                // so far have been written.
                if (colEssInfoRange == null)
                {
                    return;
                }

                // The three info rows are cleared and then written with the name, the column name,
                // and the description when ShowHeader is set.
                colEssInfoRange.ClearContentsFromRange();
                colEssInfoRange.SetValue2(attributeNamesToPlot);

                // mimic header offset
                var offsetSymRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 1);
                offsetSymRange = offsetSymRange.ResizeRange(1, colEssRangeCount);
                request.OffsetSymbolREF = offsetSymRange.GetAddress();

                // mimic header offset
                var offsetColRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn() + 1);
                offsetColRange = offsetColRange.ResizeRange(1, colEssRangeCount);
                request.OffsetColumnREF = offsetColRange.GetAddress();

                // the range of attribute headings to plot
                var range1 = request.CurrentSheet.GetCell(colEssInfoRange.GetRow() + 3, colEssInfoRange.GetColumn() - 1);
                // The headings row sits three rows below the info rows and starts one column left
                // of them, in the anchor's column above the contract dates.
                range1 = range1.ResizeRange(1, columnCount + 1);
                if (range1 == null)
                {
                    return;
                }

                range1.SetValue2(headerAndDataToPlot);

                // date - row,  col - columnOffset
                if (request.CurrentSheet != null)
                {
                    // Applies the date format to the headings row, one column right of the anchor,
                    // across the attribute columns.
                    var dateRange = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + 3 + OffsetRow, request.FormulaCell.GetColumn() + 1 + OffsetCol);
                    if (dateRange != null)
                    {
                        dateRange = dateRange.ResizeRange(1, columnCount);
                    }

                    if ((dateRange != null) && request.ApplyFormat)
                    {
                        dateRange.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATE_FORMAT, false);
                    }
                }

                // The description row is blanked, the columns are autofitted, and the descriptions
                // are written back, so long descriptions do not set the column widths.
                if (request.IsAutoFit)
                {
                    // caution: SHOULD NOT REVERSE THE ORDER
                    var range4Ats = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 1 + timeColumnCount);
                    if (range4Ats != null)
                    {
                        range4Ats = range4Ats.ResizeRange(headerRowCount, reportBlock1.numAttributes);
                    }

                    for (var jIndex = 0; jIndex < colEssRangeCount; jIndex++)
                    {
                        var rangeA = range4Ats.GetCell(3, jIndex + 1);
                        if (rangeA != null)
                        {
                            rangeA.SetValue2(string.Empty);
                        }
                    }

                    range4Ats.ColumnsAutofit();
                    for (var jIndex = 0; jIndex < colEssRangeCount; jIndex++)
                    {
                        var rangeA = range4Ats.GetCell(3, jIndex + 1);
                        if (rangeA != null)
                        {
                            // recover the formula cleared when ClearContentsFromRange()
                            rangeA.SetValue2(request.RelationList[jIndex].Desc);
                        }
                    }
                }

                // plot to Excel by month...
                Range FilteredNaNsCells = null;
                Range rangeToShownContracts = null;

                try
                {
                    // The list was trimmed before this reverse, so the contract limit keeps the
                    // same months in either order.
                    if (request.CSSortContractsDescending == true)
                    {
                        // reverse list content order
                        listContractMonth.Reverse();
                    }

                    // Chunks are counted on the contract rows, not on the source rows.
                    var Offset = (rowCount1 - 1) / AddinConstants.PlotDataLimit;
                    var rowCount = reportBlock1.numRows;
                    var colCount1 = (reportBlock1.numCols + 1 + timeColumnCount);
                    var data = new object[rowCount1, colCount1];

                    // storing the dates into the array first
                    for (var rowCounter = 0; rowCounter < rowCount1; rowCounter++)
                    {
                        // Column 0 holds each contract month as an OLE date number.
                        DateTime dateMonthYear = listContractMonth[rowCounter];
                        data[rowCounter, 0] = dateMonthYear.ToOADate();
                    }

                    var columnCount2 = colCount1 - 1 - timeColumnCount;

                    // Table function with CS: option to ignore weekend data and fill from last valid data
                    if (request.CSFillWeekend == true)
                    {
                        // Fills NaN values inside each source row in place by copying from
                        // neighbouring columns, so the grid built below reads the filled values.
                        // CSUseLastDate and CSUseNextDate choose the direction, and descending
                        // order swaps which neighbour is used.
                        for (var rowcounter = 0; rowcounter < rowCount; rowcounter++)
                        {
                            // no need to check futher...to reduce processing power
                            if (request.SortOrder == XlSortOrder.xlAscending)
                            {
                                // If the boundary value of this row needed as a source is itself
                                // NaN, this row is not filled.
                                if (request.CSUseNextDate && double.IsNaN(reportBlock1.values[(rowcounter * columnCount2) + columnCount2 - 1]))
                                {
                                    continue;
                                }

                                if (request.CSUseLastDate && double.IsNaN(reportBlock1.values[(rowcounter * columnCount2)]))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (request.CSUseLastDate && double.IsNaN(reportBlock1.values[(rowcounter * columnCount2) + columnCount2 - 1]))
                                {
                                    continue;
                                }

                                if (request.CSUseNextDate && double.IsNaN(reportBlock1.values[(rowcounter * columnCount2)]))
                                {
                                    continue;
                                }
                            }

                            for (var colCounter = 0; colCounter < columnCount2; colCounter++)
                            {
                                double dValue = reportBlock1.values[(rowcounter * columnCount2) + colCounter];

                                if (double.IsNaN(dValue) && request.CSUseLastDate)
                                {
                                    // use last day of week if there is data
                                    var skipCounter = 1;

                                    if (request.SortOrder == XlSortOrder.xlAscending)
                                    {
                                        // Walks left one column at a time until it finds a non-NaN
                                        // value or the bound check stops it. Each step writes into
                                        // the source values, so a run of NaN fills from cells
                                        // already filled: [1, NaN, NaN, 4] becomes [1, 1, 1, 4].
                                        do
                                        {
                                            dValue = reportBlock1.values[(rowcounter * columnCount2) + colCounter - skipCounter];
                                            reportBlock1.values[(rowcounter * columnCount2) + colCounter] = dValue;
                                            skipCounter += 1;

                                            if ((skipCounter + colCounter) >= reportBlock1.numAttributes)
                                            {
                                                break; //// we don't want to cross the boundaries of the data.
                                            }
                                        }
                                        while (double.IsNaN(dValue));
                                    }
                                    else
                                    {
                                        do
                                        {
                                            dValue = reportBlock1.values[(rowcounter * columnCount2) + colCounter + skipCounter];
                                            reportBlock1.values[(rowcounter * columnCount2) + colCounter] = dValue;
                                            skipCounter += 1;

                                            if ((skipCounter + colCounter) >= reportBlock1.numAttributes)
                                            {
                                                break; //// we don't want to cross the boundaries of the data.
                                            }
                                        }
                                        while (double.IsNaN(dValue));
                                    }
                                }
                                else if (double.IsNaN(dValue) && request.CSUseNextDate)
                                {
                                    // use first day of next valid week if there is data
                                    var skipCounter = 1;

                                    if (request.SortOrder == XlSortOrder.xlAscending)
                                    {
                                        do
                                        {
                                            // Walks right until it finds a non-NaN value, so [1,
                                            // NaN, NaN, 4] becomes [1, 4, 4, 4].
                                            dValue = reportBlock1.values[(rowcounter * columnCount2) + colCounter + skipCounter];
                                            reportBlock1.values[(rowcounter * columnCount2) + colCounter] = dValue;
                                            skipCounter += 1;

                                            if ((skipCounter + colCounter) >= reportBlock1.numAttributes)
                                            {
                                                break; //// we don't want to cross the boundaries of the data.
                                            }
                                        }
                                        while (double.IsNaN(dValue));
                                    }
                                    else
                                    {
                                        do
                                        {
                                            dValue = reportBlock1.values[(rowcounter * columnCount2) + colCounter - skipCounter];
                                            reportBlock1.values[(rowcounter * columnCount2) + colCounter] = dValue;
                                            skipCounter += 1;

                                            if ((skipCounter + colCounter) >= reportBlock1.numAttributes)
                                            {
                                                break; //// we don't want to cross the boundaries of the data.
                                            }
                                        }
                                        while (double.IsNaN(dValue));
                                    }
                                }
                            }
                        }
                    }

                    // filling the array up
                    for (var rowCounter = 0; rowCounter < rowCount; rowCounter++)
                    {
                        DateTime date = reportBlock1.rowDates[rowCounter];

                        // Each source row is placed by its date in the contract list; dates
                        // outside that list, including trimmed months, are dropped.
                        var indexInPlot = listContractMonth.IndexOf(date);
                        if (indexInPlot >= 0)
                        {
                            for (var colCounter = 0; colCounter < columnCount2; colCounter++)
                            {
                                double value = reportBlock1.values[(rowCounter * columnCount2) + colCounter];

                                // overriding the existing values
                                if (HasNoValidValue(data[indexInPlot, colCounter + 1 + timeColumnCount]))
                                {
                                    // A cell is written only while HasNoValidValue holds for its
                                    // current content, so a later source row for the same month
                                    // does not replace a value already placed.
                                    data[indexInPlot, colCounter + 1 + timeColumnCount] = GetValString(value);
                                }
                            }
                        }
                    }

                    for (var i = 0; i <= Offset; i++)
                    {
                        // Compact mode starts the data two rows higher than the full layout.
                        if (request.CompactPlot)
                        {
                            rangeToShownContracts = request.CurrentSheet.GetCell(insertingCell.GetRow() + headerRowCount + (AddinConstants.PlotDataLimit * i) - 2, insertingCell.GetColumn());
                        }
                        else
                        {
                            rangeToShownContracts = request.CurrentSheet.GetCell(insertingCell.GetRow() + headerRowCount + (AddinConstants.PlotDataLimit * i), insertingCell.GetColumn());
                        }

                        var rowCounter = AddinConstants.PlotDataLimit;

                        if (i == Offset)
                        {
                            rowCounter = (i == 0) ? rowCount1 : rowCount1 - (AddinConstants.PlotDataLimit * i);
                        }

                        var values1 = new object[rowCounter, colCount1];
                        Array.Copy(data, AddinConstants.PlotDataLimit * colCount1 * i, values1, 0, rowCounter * colCount1);

                        FilteredNaNsCells = rangeToShownContracts.ResizeRange(rowCounter, colCount1);
                        FilteredNaNsCells.SetValue2(values1);

                        if (request.ApplyFormat)
                        {
                            FilteredNaNsCells.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                            FilteredNaNsCells.SetNumberFormat("General", true);
                        }

                        // date format
                        FilteredNaNsCells = FilteredNaNsCells.ResizeRange(rowCounter, 1);
                        if (request.ApplyFormat)
                        {
                            FilteredNaNsCells.SetNumberFormat(CSContractMonthFormat, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
