/*
 * Writes a data-request response into the current worksheet with dates running across columns and
 * each series on its own row. Plot first adjusts the inherited OffsetCol and OffsetRow from the
 * request. PlotCommon then picks one of four layouts by formula kind (CS, SR, QR or FX). Each
 * layout builds object[,] blocks in memory and writes them with SetValue2, in slices of
 * C.PlotDataLimit columns when a row is long. The SR layouts also keep per-formula state in
 * Helper.DictHourlyTableFormula: a full plot stores date counts, the written address span and sign
 * statistics, and a later today-only refresh reads them, so the full plot must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NetOffice.ExcelApi;
using Utilities;
using System.Threading;
using C = Utilities.AddinConstants;

using System.Globalization;
using DevExpress.Xpf.Core;

using MIMICShared;
using MIMICShared.Model;
using NetOffice.ExcelApi.Enums;
using ExcelApi = NetOffice.ExcelApi;

namespace MIMICXLUIFunc.Models
{
    /// <summary>
    /// Horizontal layout variant of TemplateBase. The request, the response, the offsets,
    /// HeaderRowCount, Summary_Headers, MEMBER_COUNT and helpers such as GetValString,
    /// GetTimeColumnCount and FilterNaN are inherited and not declared here.
    /// </summary>
    internal class HorizontalTemplate : TemplateBase
    {
        /// <summary>
        /// Passes the request, the response and the Office 2003 flag to TemplateBase unchanged; no
        /// other set-up is done here.
        /// </summary>
        public HorizontalTemplate(DataRequest req, DataRequestResponse response, bool isOffice2003)
            : base(req, response, isOffice2003) { }



        /// <summary>
        /// Column ceiling for the Excel 2003 checks. When the start column plus the estimated width
        /// of a block goes above it, an exception is thrown before that block is written, so
        /// nothing of the block reaches the sheet.
        /// </summary>
        const int EXCEL2003_COLUMNLIMIT = 255;

        /// <summary>
        /// Order matters: base.Plot runs first, then the offsets are adjusted, then the layout is
        /// written. Only COM failures are caught here; they are logged and rethrown unchanged, so
        /// the caller still sees them. Any other exception passes through without being logged at
        /// this level.
        /// </summary>
        public override void Plot()
        {
            base.Plot();

            // The offsets are passed by ref so the inherited OffsetCol and OffsetRow are changed
            // in place. When the request carries no offset, they keep whatever value they already
            // had before this call.
            GetOffSetRowCol(request.WhatFunction, ref OffsetCol, ref OffsetRow);

            try
            {
                PlotCommon();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Helper.LogError(ex);
                throw;
            }
        }


        /// <summary>
        /// Offsets are Columns and Row based
        /// </summary>
        /// <param name="function"></param>
        /// <param name="offsetCol"></param>
        /// <param name="offsetRow"></param>
        private void GetOffSetRowCol(C.Functions function, ref int offsetCol, ref int offsetRow)
        {
            // Nothing changes unless the user supplied an offset. Each case turns the user's
            // column offset into a shift from the formula cell by subtracting the number of label
            // columns that layout writes before its values. If the shifted cell would fall left of
            // column A or above row 1, both offsets are reset to zero.
            if (request.OffsetSpecified)  //user sent in a new offset
            {
                switch (function)
                {
                    case C.Functions.LIMCS:// FOR the Symbol being input, find its values' range and plot the labels above that.
                        // For CS the offset is taken only when OutputOffRow is at least 1.
                        // Example: OutputOffCol 5 and OutputOffRow 2 give offsetCol 3 and
                        // offsetRow 2.
                        if (request.OutputOffRow >= 1)
                        {
                            offsetCol = request.OutputOffCol - 2; ;//2nd column is 2nd plotted data labels ex: +vX, -X, +vY-Y... the values start at 2nd column;
                            offsetRow = request.OutputOffRow;
                        }
                        // Bounds check on the shifted start. Example: the formula is in column B
                        // (2) and offsetCol is -3, so checkCol is -1; both offsets drop to 0 and
                        // the plot starts at the formula cell itself.
                        int checkCol = request.FormulaCell.GetColumn() + offsetCol;
                        int checkRow = request.FormulaCell.GetRow() + offsetRow;
                        if (checkCol < 1 || checkRow < 1)
                        {
                            offsetCol = 0;
                            offsetRow = 0;
                        }
                        return;
                    case C.Functions.LIMSR:
                        // For SR the offset is taken when OutputOffCol is at least 1. OutputOffCol
                        // 4 gives offsetCol 3; with DateHourCross it becomes 1, so the hourly grid
                        // starts two columns further left.
                        if (request.OutputOffCol >= 1)//if request has offset, use it, else just normal
                        {
                            offsetCol = request.OutputOffCol - 1;// 1st return column is 2nd plotted data labels ex: +v, -, v... the values start at 1st column;
                            offsetRow = request.OutputOffRow;
                            //when date hour cross, combine first 2 digits
                            if (request.DateHourCross)
                            {
                                offsetCol -= 2;
                            }
                        }
                        // Seasonal SR sets the column shift to OutputOffCol - 2 whether or not the
                        // test above passed. With OutputOffCol 0 this gives -2, which the bounds
                        // check below resets to 0 when it leads before column A.
                        if (request.SeasonalAnalysis)
                            offsetCol = request.OutputOffCol - 2;
                        checkCol = request.FormulaCell.GetColumn() + offsetCol;
                        checkRow = request.FormulaCell.GetRow() + offsetRow;
                        if (checkCol < 1 || checkRow < 1)
                        {
                            offsetCol = 0;
                            offsetRow = 0;
                        }
                        return;
                    case C.Functions.LIMQR:
                        // QR takes the offset only from OutputOffCol 2 upward and subtracts 3, so
                        // OutputOffCol 2 gives -1, one column left of the formula cell, provided
                        // that column exists.
                        if (request.OutputOffCol >= 2)//if request has offset, use it, else just normal
                        {
                            offsetCol = request.OutputOffCol - 3;// 1st return column is 2nd plotted data labels ex: +v, -, v... the values start at 1st column;
                            offsetRow = request.OutputOffRow;
                        }
                        checkCol = request.FormulaCell.GetColumn() + offsetCol;
                        checkRow = request.FormulaCell.GetRow() + offsetRow;
                        if (checkCol < 1 || checkRow < 1)
                        {
                            offsetCol = 0;
                            offsetRow = 0;
                        }
                        break;
                    case C.Functions.LIMFX:
                        // FX also needs OutputOffCol of at least 2 and subtracts 4, so
                        // OutputOffCol 6 gives a shift of 2 columns.
                        if (request.OutputOffCol >= 2)//if request has offset, use it, else just normal
                        {
                            offsetCol = request.OutputOffCol - 4; //  2nd return column is 2nd plotted data labels ex: +v, -, v... the values start at 1st column;
                            offsetRow = request.OutputOffRow;
                        }
                        // As with SR, seasonal FX sets the column shift from OutputOffCol alone,
                        // here OutputOffCol - 4, even when the test above failed; the bounds check
                        // then catches negative starts.
                        if (request.SeasonalAnalysis)
                            offsetCol = request.OutputOffCol - 4;
                        checkCol = request.FormulaCell.GetColumn() + offsetCol;
                        checkRow = request.FormulaCell.GetRow() + offsetRow;
                        if (checkCol < 1 || checkRow < 1)
                        {
                            offsetCol = 0;
                            offsetRow = 0;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// if every function need this, plot here. Define in each function Template
        /// </summary>
        /// <returns></returns>
        private void PlotCommon()
        {
            // Blocks the calling thread for 50 ms on every plot, before any cell is read or
            // written.
            Thread.Sleep(50);//Let Excel buffer user seleted cell.
            //cs first
            if (request.IsLIMCSFormula)
            {
                PlotCS();
            }
            else if (request.IsLIMSRFormula)
            {
                PlotSR();
            }
            else if (request.IsLIMQRFormula)
            {
                PlotQR();
            }
            else if (request.IsLIMFXFormula)
            {
                PlotFX();
            }

            // Runs after the layout routines, which are the places where request.OffsetSymbolREF
            // and OffsetColumnREF are assigned.
            UpdateREFInFormula();

            // Disposes the sheet's child instances once, after all writes for this plot are done,
            // through NetOffice's DisposeChildInstances.
            request.CurrentSheet.DisposeChildInstances();
        }

        private void PlotFX()
        {

            // Seasonal requests put one group of rows per year under a shared date header.
            // Otherwise only the first block of response.report is laid out, as one wide table.
            if (request.SeasonalAnalysis)
            {
                //NOTE: IF CHANGES ARE MADE please make sure the summary values are properly calculated and positioned (See LIMQR for example on this)
                PlotFX_SeasonalByDate();
            }
            else
            {
                PlotFX_NonSeasonal();
            }
        }

        /// <summary>
        /// Plots each year's block as a group of rows under one shared date header. Reports are
        /// walked from last to first and blocks from last to first, and each group starts colCount
        /// rows below the previous one. The year label counts down from SeasonalDisplayYear, or up
        /// when ReverseSeasonal is set.
        /// </summary>
        private void PlotFX_SeasonalByDate()
        {
            if (request.ReverseSeasonal)
            {
                // Reverses response.reports in place, so the change stays visible to anything that
                // reads the list afterwards. Combined with the backwards loop below, this makes
                // the first report in the original order plot first.
                response.reports.Reverse();
            }

            // Label for the first group plotted. It is written into the second label column only
            // when ShowHeader is set, and moves by one for each block.
            int year = SeasonalDisplayYear;
            bool memberHeaderInserted = false;
            // The shared slot list that every year's values are aligned to. A value lands in the
            // column whose slot equals its own date and time; slots a block has no row for stay
            // empty.
            List<DateTimeForPlot> dtListForPlot = FigureOutDateTimeList();
            int dtListForPlotCount = dtListForPlot.Count;


            // Whether times exist is judged from the first block of response.report only, and that
            // answer is applied to every block plotted below.
            bool hasTime = response.report.reportBlocks[0].rowTimes.Count > 0;
            // Number of time rows that sit below the date row in the header. The first group
            // starts that many rows lower, plus one row for the dates.
            int timeRowCount = GetTimeColumnCount(response.report.reportBlocks[0]);

            // Top-left of the first group: one date row plus timeRowCount time rows below the
            // formula cell, shifted by the offsets. Example: formula in row 5, one time row and
            // OffsetRow 0 give row 7.
            Range insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + 1 + timeRowCount + OffsetRow, request.FormulaCell.GetColumn() + OffsetCol);
            if (insertingCell == null)
            {
                throw new Exception("Insert cells not found");
            }
            bool summaryReportInserted = false;
            for (int i = response.reports.Count - 1; i >= 0; i--)//reverse plotting direciton
            {
                Report report = response.reports[i];
                for (int j = report.reportBlocks.Count - 1; j >= 0; j--)//reverse plotting direciton
                {
                    ReportBlock reportBlock = report.reportBlocks[j];

                    // Checked once per block, using the group's current start column and the
                    // block's row count.
                    if (IsOffice2003)//check range for Excel 2003!!!
                    {
                        if (insertingCell.GetColumn() + reportBlock.numRows > EXCEL2003_COLUMNLIMIT)//if exceed 255 limit
                        {
                            throw new Exception("Report plotting error caused by Excel 2003 column limit of 255");
                        }
                    }

                    // Two label columns come before the values: column 1 holds the sub-formula
                    // text and column 2 the year. Values therefore begin two columns right of
                    // insertingCell.
                    int headerRowCount = 2;
                    // One label row per attribute heading. The label array is sized from this
                    // count but filled from SubFormulaString, so SubFormulaString must not be
                    // longer or the fill throws IndexOutOfRangeException.
                    int headerAvalibleForEachSymbol = reportBlock.attributeHeadings.Count;

                    Range dataBodyStartRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn());
                    dataBodyStartRange = dataBodyStartRange.ResizeRange(headerAvalibleForEachSymbol, headerRowCount);

                    //headers, vertical
                    DataRequestForLIMFX requestFX = (DataRequestForLIMFX)request;
                    if (requestFX != null)
                    {
                        object[,] strArr = new object[headerAvalibleForEachSymbol, headerRowCount];
                        for (int k = 0; k < requestFX.SubFormulaString.Length; k++)
                        {
                            strArr[k, 0] = requestFX.SubFormulaString[k];
                            // Without ShowHeader the year column stays null, and writing null
                            // through SetValue2 leaves those cells empty.
                            if (request.ShowHeader)
                            {
                                strArr[k, 1] = year;
                            }

                        }
                        dataBodyStartRange.SetValue2(strArr);
                    }

                    // The date header and the symbol reference are written once, for the first
                    // group plotted; later groups reuse the same date columns.
                    if (!memberHeaderInserted)
                    {
                        memberHeaderInserted = true;

                        Range insertSymbolRange = dataBodyStartRange.ResizeRange(headerAvalibleForEachSymbol, 1);

                        // Address of the first group's label column, kept on the request for the
                        // formula update after plotting.
                        request.OffsetSymbolREF = insertSymbolRange.GetAddress();

                        // Row 0 holds dates as OLE Automation numbers. When there is a time row,
                        // row 1 holds the times written separately through GetTimeValue.
                        object[,] refArrSub = new object[1 + timeRowCount, dtListForPlotCount];

                        if (!request.HideDateTime)
                        {
                            // Dates and times pair up by index, so differing counts stop the whole
                            // plot with an exception.
                            if (hasTime && reportBlock.rowTimes.Count != reportBlock.rowDates.Count)
                            {
                                throw new Exception("Report dates and times do not match");
                            }

                            for (int k = 0; k < dtListForPlotCount; k++)
                            {
                                DateTimeForPlot dt = dtListForPlot[k];
                                DateTime newDate = dt.RowDate;

                                if (hasTime)
                                {
                                    DateTime tmp = dt.RowTime;
                                    // In split mode the date row keeps the bare date and the time
                                    // goes into row 1. In combined mode the time-of-day parts are
                                    // added to the date, so a date at midnight plus 14:30:05
                                    // becomes that date at 14:30:05 in one OA value.
                                    if (request.SeperateDateTime)
                                    {
                                        refArrSub[1, k] = GetTimeValue(tmp);
                                    }
                                    else
                                    {
                                        DateTime newTime = newDate.AddHours(tmp.Hour);
                                        newTime = newTime.AddMinutes(tmp.Minute);
                                        newTime = newTime.AddSeconds(tmp.Second);
                                        newDate = newTime.AddMilliseconds(tmp.Millisecond);
                                    }
                                }
                                refArrSub[0, k] = newDate.ToOADate();
                            }
                            // The date header sits directly above the first group: its top is 1 +
                            // timeRowCount rows above insertingCell, and it starts after the two
                            // label columns.
                            Range timeSeriesRange = request.CurrentSheet.GetCell(insertingCell.GetRow() - 1 - timeRowCount, insertingCell.GetColumn() + headerRowCount).ResizeRange(1 + timeRowCount, dtListForPlotCount);
                            timeSeriesRange.SetValue2(refArrSub);
                            // The date format is applied to all header rows first. With split time
                            // the second row is then given the time format; otherwise the whole
                            // header gets the date-time format.
                            if (request.ApplyFormat)
                            {
                                timeSeriesRange.SetNumberFormat(C.SEASONAL_DATE_FORMAT);
                                if (hasTime)
                                {
                                    if (request.SeperateDateTime)
                                    {
                                        timeSeriesRange.GetCell(2, 1).ResizeRange(1, dtListForPlotCount).SetNumberFormat(GetTimeFormatString());
                                    }
                                    else
                                    {
                                        timeSeriesRange.SetNumberFormat(C.SEASONAL_DATE_TIME_FORMAT);
                                    }
                                }
                            }
                        }
                    }

                    int colCount = reportBlock.numCols;
                    int rowCount = reportBlock.numRows;
                    // Each block row (a date) is put into a column here and each value column into
                    // a row: insertValues has one row per value column and one column per shared
                    // slot.
                    Range dataRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + headerRowCount);
                    object[,] insertValues = new object[colCount, dtListForPlotCount];
                    for (int k = 0; k < rowCount; k++)
                    {
                        DateTimeForPlot currentRowDt = new DateTimeForPlot();
                        currentRowDt.RowDate = reportBlock.rowDates[k];
                        if (hasTime)
                        {
                            currentRowDt.RowTime = reportBlock.rowTimes[k];
                        }

                        // A block row whose date and time find no matching slot (IndexOf returns
                        // -1) is left out of the plot.
                        int insertIdx = dtListForPlot.IndexOf(currentRowDt);
                        if (insertIdx >= 0)
                        {
                            for (int l = 0; l < colCount; l++)
                            {
                                // values is row-major: row k, column l sits at k * colCount + l.
                                // With 3 columns, row 2 column 1 is index 7.
                                double temp = reportBlock.values[k * colCount + l];
                                insertValues[l, insertIdx] = GetValString(temp);
                            }
                        }
                    }

                    // Runs after the matched values are placed, because fill_forward and
                    // fill_backward copy neighbours that are already in insertValues.
                    FillFeb29IfNeeded(dtListForPlot, reportBlock, ref insertValues);

                    dataRange = dataRange.ResizeRange(colCount, dtListForPlotCount);
                    dataRange.SetValue2(insertValues);
                    if (request.ApplyFormat)
                    {
                        dataRange.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                        dataRange.SetNumberFormat("General", true);
                    }

                    // The summary headers go once, on the date row and to the right of the last
                    // date column.
                    if (!summaryReportInserted)
                    {
                        summaryReportInserted = true;

                        if (request.EnableSummaryStats)//insert summary Header
                        {
                            // The header array is MEMBER_COUNT wide but filled from
                            // Summary_Headers, so Summary_Headers must not be longer than
                            // MEMBER_COUNT.
                            object[,] summaryHeaders = new object[1, MEMBER_COUNT];
                            for (int k = 0; k < Summary_Headers.Length; k++)
                            {
                                summaryHeaders[0, k] = Summary_Headers[k];
                            }
                            Range summaryHeaderRange = request.CurrentSheet.GetCell(insertingCell.GetRow() - 1 - timeRowCount, insertingCell.GetColumn() + headerRowCount + dtListForPlotCount);
                            summaryHeaderRange = summaryHeaderRange.ResizeRange(1, MEMBER_COUNT);
                            summaryHeaderRange.SetValue2(summaryHeaders);
                        }
                    }

                    // Per-group statistics are written only when SkipAnyNaN is off, statistics are
                    // enabled and the block has a summary. There must be exactly one summary entry
                    // per value column, or the plot stops with an exception.
                    if (!request.SkipAnyNaN && request.EnableSummaryStats && reportBlock.summaryReport.Count > 0)
                    {
                        if (colCount != reportBlock.summaryReport.Count)
                        {
                            throw new Exception("Program Error: Summary and column count do not match");
                        }

                        object[,] summaryArr = new object[colCount, MEMBER_COUNT];
                        for (int k = 0; k < colCount; k++)
                        {
                            ReportSummaryBlock summaryBlock = reportBlock.summaryReport[k];
                            // Column 0 of each summary row stays empty and the eleven statistics
                            // fill columns 1 to 11, so MEMBER_COUNT must be at least 12 for these
                            // writes to fit.
                            int kk = 1;

                            summaryArr[k, kk++] = summaryBlock.sum;
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.avg);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.avgPositive);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.avgNegative);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.pctPositive);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.pctNegative);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.highest);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.lowest);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.stdDeviation);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.zStat);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.variance);
                        }

                        // The statistics start right after the last date column of this group, on
                        // the same rows as its values.
                        Range summaryRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + headerRowCount + dtListForPlotCount);
                        summaryRange = summaryRange.ResizeRange(colCount, MEMBER_COUNT);
                        summaryRange.SetValue2(summaryArr);
                        if (request.ApplyFormat)
                        {
                            summaryRange.SetNumberFormat("General", true);
                        }
                    }

                    // The next group starts colCount rows lower, one row per value column of this
                    // block.
                    insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + colCount, insertingCell.GetColumn());

                    // The year moves by one per block, up when ReverseSeasonal is set and down
                    // otherwise, so each group's label matches its place in the stack.
                    if (request.ReverseSeasonal)
                    {
                        year++;
                    }
                    else
                    {
                        year--;
                    }
                }
            }
        }

        private void PlotFX_NonSeasonal()
        {
            // Nothing is plotted without a formula cell or at least one block; only the first
            // block of response.report is used.
            if (request.FormulaCell != null && response.report.reportBlocks.Count > 0)
            {
                ReportBlock reportBlock = response.report.reportBlocks[0];
                // The empty check runs before FilterNaN, and the row count is tested again after
                // it, so a block left with zero rows also stops with "No Data Returned".
                if (reportBlock.values == null || reportBlock.values.Count == 0)
                {
                    throw new Exception("No Data Returned");
                }
                FilterNaN(reportBlock);
                if (reportBlock.numRows == 0)
                {
                    throw new Exception("No Data Returned");
                }

                // There is no extra row here: the date row goes on insertingCell's own row, one
                // column to the right. Example: formula in B5 with no offset puts the dates from
                // C5 onward and the labels from B6 down.
                Range insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + OffsetRow, request.FormulaCell.GetColumn() + OffsetCol);

                if (IsOffice2003)//check range for Excel 2003!!!
                {
                    if (insertingCell == null)
                    {
                        throw new Exception("Insert cells not found");
                    }
                    if (insertingCell.GetColumn() + reportBlock.numRows > EXCEL2003_COLUMNLIMIT)//if exceed 255 limit
                    {
                        throw new Exception("Report plotting error caused by Excel 2003 column limit of 255");
                    }
                }

                bool hasTime = reportBlock.rowTimes.Count > 0;
                int timeRowCount = GetTimeColumnCount(reportBlock);//1 column DateTime
                // With DateHourCross no date or time rows are reserved, because the hourly grid
                // writes its own date row.
                if (request.DateHourCross)
                {
                    timeRowCount = 0;//no date time, will replace with Date,Hour.
                }

                // One label column, so values begin one column right of insertingCell.
                int headerRowCount = 1;
                int headerAvalibleForEachSymbol = reportBlock.attributeHeadings.Count;

                // The labels go under the date rows, 1 + timeRowCount rows below insertingCell,
                // one per sub-formula.
                Range dataRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + headerRowCount + timeRowCount, insertingCell.GetColumn());
                dataRange = dataRange.ResizeRange(headerAvalibleForEachSymbol, headerRowCount);

                DataRequestForLIMFX requestFX = (DataRequestForLIMFX)request;
                if (requestFX != null)
                {
                    object[,] strArr = new object[headerAvalibleForEachSymbol, headerRowCount];
                    for (int k = 0; k < requestFX.SubFormulaString.Length; k++)
                    {
                        strArr[k, 0] = requestFX.SubFormulaString[k];
                    }
                    dataRange.SetValue2(strArr);
                }

                //Inserting Symbol to Cell
                Range symbolRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + headerRowCount + timeRowCount, insertingCell.GetColumn());
                // The label column's address is stored as the symbol reference. It is set before
                // the hourly branch, so both paths keep it.
                symbolRange = symbolRange.ResizeRange(headerAvalibleForEachSymbol, 1);
                request.OffsetSymbolREF = symbolRange.GetAddress();

                //H Check whether we have the "by date" hour cross case
                if (!request.HideDateTime && hasTime && request.DateHourCross)
                {
                    PlotFX_HourlyTable(insertingCell, reportBlock);
                    return;
                }

                Range refCells = null;

                try
                {
                    // Shape: columns are the block's rows (one per date), and rows are one date
                    // row, the time rows and the value rows. Example: 10 dates, 3 values and split
                    // time give a 5 x 10 array.
                    int colCount = reportBlock.numRows;
                    int rowCount = reportBlock.numCols + 1 + timeRowCount;
                    object[,] refArr = new object[rowCount, colCount];
                    if (!request.HideDateTime)
                    {
                        if (hasTime && reportBlock.rowTimes.Count != reportBlock.rowDates.Count)
                        {
                            throw new Exception("Report dates and times do not match");
                        }

                        for (int k = 0; k < reportBlock.numRows; k++)
                        {
                            int dtNewIndex = k;
                            // Descending order reads the block from its end, so the latest date
                            // lands in the first column. The same reversal is used for the values
                            // below, which keeps dates and values aligned.
                            if (request.SortOrder == XlSortOrder.xlDescending)
                            {
                                dtNewIndex = reportBlock.numRows - k - 1;
                            }

                            DateTime newDate = reportBlock.rowDates[dtNewIndex];
                            if (hasTime)
                            {
                                DateTime tmp = reportBlock.rowTimes[dtNewIndex];
                                if (request.SeperateDateTime)
                                {
                                    refArr[1, k] = GetTimeValue(tmp);
                                }
                                else
                                {
                                    DateTime newTime = newDate.AddHours(tmp.Hour);
                                    newTime = newTime.AddMinutes(tmp.Minute);
                                    newTime = newTime.AddSeconds(tmp.Second);
                                    newDate = newTime.AddMilliseconds(tmp.Millisecond);
                                }
                            }
                            refArr[0, k] = newDate.ToOADate();
                        }
                    }

                    //H normal filling of the data
                    int dataRowCount = rowCount - 1 - timeRowCount;
                    // values is row-major with dataRowCount values per date. The first value row
                    // sits below the date and time rows, at index 1 + timeRowCount.
                    for (int k = 0; k < colCount; k++)
                    {
                        for (int l = 0; l < dataRowCount; l++)
                        {

                            int currentIdx = k;
                            if (request.SortOrder == XlSortOrder.xlDescending)
                            {
                                currentIdx = reportBlock.numRows - 1 - k;
                            }

                            double temp = reportBlock.values[currentIdx * dataRowCount + l];
                            refArr[l + 1 + timeRowCount, k] = GetValString(temp);
                        }
                    }

                    // Rows longer than C.PlotDataLimit are written in slices of that many cells.
                    // For example, with a limit of 100 and 250 columns, shiftCells is 2: the
                    // slices are 100, 100 and 50 wide. A count that is an exact multiple of the
                    // limit ends with a full slice.
                    int shiftCells = (reportBlock.numRows - 1) / C.PlotDataLimit;
                    // Each table row is written separately, either in one piece or in
                    // PlotDataLimit-wide slices.
                    for (int k = 0; k < rowCount; k++)
                    {
                        if (shiftCells == 0)
                        {
                            Range modifColRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + k, insertingCell.GetColumn() + headerRowCount);

                            object[,] refArrSub = new object[1, colCount];
                            // Array.Copy treats a two-dimensional array as one flat row-major run,
                            // so offset colCount * k is the start of row k and the copy yields
                            // that row as a 1 x colCount array.
                            Array.Copy(refArr, colCount * k, refArrSub, 0, colCount);

                            refCells = modifColRange.ResizeRange(1, colCount);
                            refCells.SetValue2(refArrSub);
                            if (request.ApplyFormat)
                            {
                                refCells.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                                // In split-time mode row 1 is not set to General, because the time
                                // format put on it while row 0 was written must stay.
                                if (!(request.SeperateDateTime && k == 1))
                                {
                                    refCells.SetNumberFormat("General", true);
                                }

                                // Formats are set while writing row 0: the date format on that
                                // row, and for split time the time format on the row beneath it,
                                // reached through GetCell(2, 1).
                                if (!request.HideDateTime && k == 0)
                                {
                                    Range rw = refCells.ResizeRange(1, colCount);
                                    rw.SetNumberFormat(C.CURRENT_CULTURE_DATE_FORMAT);
                                    if (hasTime)
                                    {
                                        if (request.SeperateDateTime)
                                        {
                                            refCells.GetCell(2, 1).ResizeRange(1, colCount).SetNumberFormat(GetTimeFormatString());
                                        }
                                        else
                                        {
                                            rw.SetNumberFormat(C.CURRENT_CULTURE_DATETIME_FORMAT);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Slices l = 0 to shiftCells: each slice is PlotDataLimit wide except
                            // the last, which takes the remainder. Each slice starts PlotDataLimit
                            // * l columns further right and copies from the same offset within row
                            // k.
                            for (int l = 0; l <= shiftCells; l++)
                            {
                                int cols = C.PlotDataLimit;
                                if (l == shiftCells)
                                {
                                    cols = colCount - C.PlotDataLimit * l;
                                }
                                Range modifColRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + k, insertingCell.GetColumn() + C.PlotDataLimit * l + headerRowCount);

                                object[,] refArrSub = new object[1, cols];
                                Array.Copy(refArr, C.PlotDataLimit * l + colCount * k, refArrSub, 0, cols);

                                refCells = modifColRange.ResizeRange(1, cols);
                                refCells.SetValue2(refArrSub);
                                if (request.ApplyFormat)
                                {
                                    refCells.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                                    if (!(request.SeperateDateTime && k == 1))
                                    {
                                        refCells.SetNumberFormat("General", true);
                                    }

                                    if (!request.HideDateTime && k == 0)
                                    {
                                        Range rw = refCells.ResizeRange(1, cols);
                                        rw.SetNumberFormat(C.CURRENT_CULTURE_DATE_FORMAT);
                                        if (hasTime)
                                        {
                                            if (request.SeperateDateTime)
                                            {
                                                refCells.GetCell(2, 1).ResizeRange(1, cols).SetNumberFormat(GetTimeFormatString());
                                            }
                                            else
                                            {
                                                rw.SetNumberFormat(C.CURRENT_CULTURE_DATETIME_FORMAT);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The summary is built once, after the last row is written. refCells then
                        // points at that row, so refCells row minus k gets back to the date row at
                        // the top.
                        if (k == rowCount - 1 && !request.SkipAnyNaN && request.EnableSummaryStats && reportBlock.summaryReport.Count > 0 && refCells != null)//insert summary at the end of data
                        {
                            // The summary starts at headerRowCount + colCount + 1 columns right,
                            // leaving one empty column after the last date. Example: values from
                            // column +1 and 10 dates put the last date at +10 and the summary at
                            // +12.
                            Range bottomRange = request.CurrentSheet.GetCell(refCells.GetRow() - k, insertingCell.GetColumn() + headerRowCount + colCount + 1);//1 column for 1 summary
                            // The summary has rowCount rows so it lines up with the table: row 0
                            // carries the headers, the time rows stay empty and each value row
                            // gets its statistics from column 1 on.
                            object[,] summaryArr = new object[rowCount, MEMBER_COUNT + 1]; //+data column name string

                            for (int l = 0; l < Summary_Headers.Length; l++)
                            {
                                summaryArr[0, l] = Summary_Headers[l];
                            }

                            if (dataRowCount != reportBlock.summaryReport.Count)
                            {
                                throw new Exception("Program Error: Summary and column count do not match");
                            }

                            for (int l = 1 + timeRowCount; l < rowCount; l++)
                            {
                                // l - 1 - timeRowCount maps a table row back to its value column;
                                // with one time row, table row 2 uses summary entry 0.
                                ReportSummaryBlock summaryBlock = reportBlock.summaryReport[l - 1 - timeRowCount];
                                int ll = 1;

                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.sum);
                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.avg);
                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.avgPositive);
                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.avgNegative);
                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.pctPositive);
                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.pctNegative);
                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.highest);
                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.lowest);
                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.stdDeviation);
                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.zStat);
                                summaryArr[l, ll++] = GetFilteredValue(summaryBlock.variance);
                            }

                            if (bottomRange != null)
                            {
                                Range topRange = bottomRange.ResizeRange(rowCount, MEMBER_COUNT + 1);
                                topRange.SetValue2(summaryArr);
                                if (request.ApplyFormat)
                                {
                                    topRange.SetNumberFormat("General", true);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        private void PlotQR()
        {
            // PrintOpt "bydate", in any letter case, aligns every block on one shared date list;
            // any other value plots the blocks side by side.
            if (request.PrintOpt.ToLower() == "bydate")
            {
                PlotQRByDate();
            }
            else
            {
                PlotQRDefault();
            }
        }

        /// <summary>
        /// Lays blocks out left to right. Each block gets a label cell, a column of attribute
        /// headings, its dates across one row with the values below, and optional statistics. The
        /// next block starts to the right of all of that.
        /// </summary>
        private void PlotQRDefault()
        {
            // The start is one row below the formula cell, plus the offsets; time rows move it
            // further down before each block.
            Range insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + 1 + OffsetRow, request.FormulaCell.GetColumn() + OffsetCol);

            foreach (var report in response.reports)
            {
                foreach (ReportBlock block in report.reportBlocks)
                {
                    if (IsOffice2003)//check range for Excel 2003!!!
                    {
                        if (insertingCell == null)
                        {
                            throw new Exception("Insert cells not found");
                        }
                        if (insertingCell.GetColumn() + block.numRows > EXCEL2003_COLUMNLIMIT)//if exceed 255 limit
                        {
                            throw new Exception("Report plotting error caused by Excel 2003 column limit of 255");
                        }
                    }
                    bool hasTime = block.rowTimes.Count > 0;
                    int timeColumnCount = GetTimeColumnCount(block);
                    int headerRowCount = 2;
                    int headerAvalibleForEachSymbol = block.numAttributes;

                    // The shift adds up: insertingCell keeps its row from the previous block, so
                    // each block with time rows starts that many rows lower than the block before
                    // it.
                    if (timeColumnCount > 0)
                    {
                        insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + timeColumnCount, insertingCell.GetColumn());
                    }
                    // With ShowLetStmt the report title is written into the block's first cell,
                    // with wrap text turned on.
                    if (request.ShowLetStmt)
                    {
                        insertingCell.SetValue2(RemoveInvisibleFromTitle(report.title));
                        insertingCell.SetWrapText(true);
                    }
                    // headerRange anchors this block's cells further down. Without ShowHeader it
                    // stays at insertingCell, so values start one column right; with ShowHeader it
                    // moves one column right, so values start two columns right. Example:
                    // insertingCell in column D puts the values in F or in E.
                    Range headerRange = insertingCell.ResizeRange(headerAvalibleForEachSymbol, headerRowCount);

                    //headers
                    if (request.ShowHeader)
                    {
                        // The attribute headings go one column right of the label cell, one per
                        // attribute.
                        headerRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 1);
                        headerRange = headerRange.ResizeRange(headerAvalibleForEachSymbol, 1);
                        string[,] strArr = new string[headerAvalibleForEachSymbol, 1];
                        for (int k = 0; k < block.numAttributes; k++)
                        {
                            strArr[k, 0] = block.attributeHeadings[k];
                        }
                        headerRange.SetValue2(strArr);
                    }

                    if (block.values == null || block.values.Count == 0)
                    {
                        throw new Exception("No Data Returned");
                    }

                    Range refCells = null;

                    try
                    {
                        // Here colCount counts table rows (one date row, the time rows and the
                        // value rows) and rowCount counts dates. Example: 4 values, split time and
                        // 30 dates give a 6 x 30 array.
                        int colCount = block.numCols + 1 + timeColumnCount;
                        int rowCount = block.numRows;
                        object[,] refArr = new object[colCount, rowCount];
                        if (!request.HideDateTime)
                        {
                            for (int k = 0; k < block.numRows; k++)
                            {
                                int dtNewIndex = k;
                                if (request.SortOrder == XlSortOrder.xlDescending)
                                {
                                    dtNewIndex = block.numRows - k - 1;
                                }

                                DateTime newDate = block.rowDates[dtNewIndex];
                                if (hasTime)
                                {
                                    DateTime tmp = block.rowTimes[dtNewIndex];
                                    if (request.SeperateDateTime)
                                    {
                                        refArr[1, k] = GetTimeValue(tmp);
                                    }
                                    else
                                    {
                                        DateTime newTime = newDate.AddHours(tmp.Hour);
                                        newTime = newTime.AddMinutes(tmp.Minute);
                                        newTime = newTime.AddSeconds(tmp.Second);
                                        newDate = newTime.AddMilliseconds(tmp.Millisecond);
                                    }
                                }
                                refArr[0, k] = newDate.ToOADate();
                            }
                        }

                        int dataColCount = colCount - 1 - timeColumnCount;
                        for (int k = 0; k < block.numRows; k++)
                        {
                            for (int l = 0; l < block.numCols; l++)
                            {
                                int currentIdx = k;
                                if (request.SortOrder == XlSortOrder.xlDescending)
                                {
                                    currentIdx = block.numRows - 1 - k;
                                }
                                // values is row-major by numCols; with 4 value columns, date 2
                                // value 3 is index 11.
                                double temp = block.values[currentIdx * block.numCols + l];
                                refArr[l + 1 + timeColumnCount, k] = GetValString(temp);
                            }
                        }

                        // shiftCells is 0 when the dates fit in one slice; otherwise it is the
                        // index of the last slice, as in the FX table.
                        int shiftCells = (block.numRows - 1) / C.PlotDataLimit;
                        for (int k = 0; k < colCount; k++)
                        {
                            if (shiftCells == 0)
                            {
                                // The table's first row is the date row, 1 + timeColumnCount rows
                                // above headerRange, so the first value row lines up with the
                                // first attribute heading.
                                Range modifRowRange = request.CurrentSheet.GetCell(headerRange.GetRow() - timeColumnCount - 1 + k, headerRange.GetColumn() + headerRowCount - 1);

                                object[,] refArrSub = new object[1, rowCount];
                                Array.Copy(refArr, rowCount * k, refArrSub, 0, rowCount);

                                refCells = modifRowRange.ResizeRange(1, rowCount);
                                refCells.SetValue2(refArrSub);
                                if (request.ApplyFormat)
                                {
                                    refCells.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                                    if (!(request.SeperateDateTime && k == 1))
                                    {
                                        refCells.SetNumberFormat("General", true);
                                    }

                                    if (!request.HideDateTime && k == 0)
                                    {
                                        Range rw = refCells.ResizeRange(1, rowCount);
                                        rw.SetNumberFormat(C.CURRENT_CULTURE_DATE_FORMAT);
                                        if (hasTime)
                                        {
                                            if (request.SeperateDateTime)
                                            {
                                                refCells.GetCell(2, 1).ResizeRange(1, rowCount).SetNumberFormat(GetTimeFormatString());
                                            }
                                            else
                                            {
                                                rw.SetNumberFormat(C.CURRENT_CULTURE_DATETIME_FORMAT);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                for (int l = 0; l <= shiftCells; l++)
                                {
                                    int rows = C.PlotDataLimit;
                                    if (l == shiftCells)
                                    {
                                        rows = rowCount - C.PlotDataLimit * l;
                                    }
                                    Range modifRowRange = request.CurrentSheet.GetCell(headerRange.GetRow() - 1 - timeColumnCount + k, headerRange.GetColumn() + C.PlotDataLimit * l + headerRowCount - 1);

                                    object[,] refArrSub = new object[1, rows];
                                    Array.Copy(refArr, C.PlotDataLimit * l + rowCount * k, refArrSub, 0, rows);

                                    refCells = modifRowRange.ResizeRange(1, rows);
                                    refCells.SetValue2(refArrSub);
                                    if (request.ApplyFormat)
                                    {
                                        refCells.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                                        if (!(request.SeperateDateTime && k == 1))
                                        {
                                            refCells.SetNumberFormat("General", true);
                                        }

                                        if (!request.HideDateTime && k == 0)
                                        {
                                            Range rw = refCells.ResizeRange(1, rows);
                                            rw.SetNumberFormat(C.CURRENT_CULTURE_DATE_FORMAT);
                                            if (hasTime)
                                            {
                                                if (request.SeperateDateTime)
                                                {
                                                    refCells.GetCell(2, 1).ResizeRange(1, rows).SetNumberFormat(GetTimeFormatString());
                                                }
                                                else
                                                {
                                                    rw.SetNumberFormat(C.CURRENT_CULTURE_DATETIME_FORMAT);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The statistics are handled once, after the last table row has been
                            // written.
                            if (k == colCount - 1)//summary
                            {
                                // This runs once per block and moves the next block's start right
                                // by headerRowCount + rowCount.
                                insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + headerRowCount + rowCount);
                                // Statistics are skipped when SkipAnyNaN is set, unless the block
                                // has only one date.
                                if (!request.SkipAnyNaN || block.numRows == 1)
                                {
                                    if (request.EnableSummaryStats && block.summaryReport.Count > 0 && refCells != null)
                                    {
                                        // The statistics start on the date row (refCells row minus
                                        // k), two columns after the last date, which leaves one
                                        // empty column between them.
                                        Range bottomRange = request.CurrentSheet.GetCell(refCells.GetRow() - k, headerRange.GetColumn() + headerRowCount + rowCount);
                                        object[,] summaryArr = new object[colCount, MEMBER_COUNT + 1]; //+data column name string
                                        for (int l = 0; l < Summary_Headers.Length; l++)
                                        {
                                            summaryArr[0, l] = Summary_Headers[l];
                                        }

                                        if (dataColCount != block.summaryReport.Count)
                                        {
                                            throw new Exception("Program Error: Summary and column count do not match");
                                        }
                                        for (int l = 0; l < dataColCount; l++)
                                        {
                                            ReportSummaryBlock summaryBlock = block.summaryReport[l];
                                            int ll = 1;

                                            // insertIdx skips the date and time rows, so each
                                            // value row gets its own statistics.
                                            int insertIdx = l + 1 + timeColumnCount;

                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.sum);
                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.avg);
                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.avgPositive);
                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.avgNegative);
                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.pctPositive);
                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.pctNegative);
                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.highest);
                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.lowest);
                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.stdDeviation);
                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.zStat);
                                            summaryArr[insertIdx, ll++] = GetFilteredValue(summaryBlock.variance);
                                        }
                                        Range topRange = bottomRange.ResizeRange(colCount, MEMBER_COUNT + 1);
                                        topRange.SetValue2(summaryArr);
                                        if (request.ApplyFormat)
                                        {
                                            topRange.SetNumberFormat("General", true);
                                        }
                                        // The next block also moves right by MEMBER_COUNT, so in
                                        // total it starts headerRowCount + dates + MEMBER_COUNT
                                        // columns right of this block's start.
                                        insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + MEMBER_COUNT);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }

                }

            }
        }

        /// <summary>
        /// Stacks blocks vertically under one shared date row. The date header and the summary
        /// header are written once; each block writes its labels, one value per matching date slot
        /// and its statistics, and the next block starts rowCount rows lower.
        /// </summary>
        private void PlotQRByDate()
        {
            Range insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + 1 + OffsetRow, request.FormulaCell.GetColumn() + OffsetCol);

            bool insertedSummaryHeader = false;
            bool insertedTimeAndSummary = false;
            int timeColumnCount = 0;

            // hasTime is first taken from response.report's first block, then replaced by the
            // value of the first plotted block. timeColumnCount is set once and reused for every
            // block.
            bool hasTime = response.report.reportBlocks[0].rowTimes.Count > 0;

            List<DateTimeForPlot> dtListForPlot = FigureOutDateTimeList();
            int dtCount = dtListForPlot.Count;

            foreach (var report in response.reports)
            {
                foreach (ReportBlock block in report.reportBlocks)
                {
                    if (IsOffice2003)//check range for Excel 2003!!!
                    {
                        if (insertingCell == null)
                        {
                            throw new Exception("Insert cells not found");
                        }
                        if (insertingCell.GetColumn() + block.numRows > EXCEL2003_COLUMNLIMIT)//if exceed 255 limit
                        {
                            throw new Exception("Report plotting error caused by Excel 2003 column limit of 255");
                        }
                    }


                    int headerRowCount = 2;
                    int headerAvalibleForEachSymbol = block.numAttributes;
                    // Only the first block moves insertingCell down past the time rows; later
                    // blocks follow directly below it.
                    if (!insertedTimeAndSummary)
                    {
                        hasTime = block.rowTimes.Count > 0;
                        timeColumnCount = GetTimeColumnCount(block);
                        insertedTimeAndSummary = true;
                        if (timeColumnCount > 0)
                        {
                            insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + timeColumnCount, insertingCell.GetColumn());
                        }
                    }
                    if (request.ShowLetStmt)
                    {
                        insertingCell.SetValue2(RemoveInvisibleFromTitle(report.title));
                        insertingCell.SetWrapText(true);
                    }

                    //headers
                    if (request.ShowHeader)
                    {
                        Range headerRange = insertingCell.ResizeRange(headerAvalibleForEachSymbol, headerRowCount);
                        headerRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 1);
                        headerRange = headerRange.ResizeRange(headerAvalibleForEachSymbol, 1);
                        object[,] strArr = new object[headerAvalibleForEachSymbol, 1];
                        for (int k = 0; k < headerAvalibleForEachSymbol; k++)
                        {
                            strArr[k, 0] = block.attributeHeadings[k];
                        }
                        headerRange.SetValue2(strArr);
                    }

                    if (block.values == null || block.values.Count == 0)
                    {
                        throw new Exception("No Data Returned");
                    }

                    // As in the FX seasonal plot, the block's rows (dates) become columns and its
                    // value columns become rows.
                    int colCount = block.numRows;
                    int rowCount = block.numCols;

                    if (!insertedSummaryHeader)
                    {
                        // The date header sits above the first block, starting two columns right
                        // of insertingCell, past the label and heading columns.
                        Range dateRange = request.CurrentSheet.GetCell(insertingCell.GetRow() - 1 - timeColumnCount, insertingCell.GetColumn() + headerRowCount);
                        dateRange = dateRange.ResizeRange(1 + timeColumnCount, dtCount);

                        if (!request.HideDateTime)
                        {
                            object[,] refArr = new object[1 + timeColumnCount, dtCount];
                            for (int k = 0; k < dtCount; k++)
                            {
                                DateTimeForPlot dt = dtListForPlot[k];
                                DateTime newDate = dt.RowDate;
                                if (hasTime)
                                {
                                    DateTime tmp = dt.RowTime;
                                    if (request.SeperateDateTime)
                                    {
                                        refArr[1, k] = GetTimeValue(tmp);
                                    }
                                    else
                                    {
                                        DateTime newTime = newDate.AddHours(tmp.Hour);
                                        newTime = newTime.AddMinutes(tmp.Minute);
                                        newTime = newTime.AddSeconds(tmp.Second);
                                        newDate = newTime.AddMilliseconds(tmp.Millisecond);
                                    }
                                }
                                refArr[0, k] = newDate.ToOADate();
                            }
                            dateRange.SetValue2(refArr);

                            if (request.ApplyFormat)
                            {
                                dateRange.SetNumberFormat(C.CURRENT_CULTURE_DATE_FORMAT);

                                if (hasTime)
                                {
                                    if (request.SeperateDateTime)
                                    {
                                        dateRange.GetCell(2, 1).ResizeRange(1, dtCount).SetNumberFormat(GetTimeFormatString());
                                    }
                                    else
                                    {
                                        dateRange.SetNumberFormat(C.CURRENT_CULTURE_DATETIME_FORMAT);
                                    }
                                }
                            }

                        }
                    }

                    object[,] refArrSub = new object[rowCount, dtCount];
                    for (int k = 0; k < colCount; k++)
                    {
                        DateTimeForPlot currentRowDt = new DateTimeForPlot();
                        currentRowDt.RowDate = block.rowDates[k];
                        if (hasTime)
                        {
                            currentRowDt.RowTime = block.rowTimes[k];
                        }
                        // Slot lookup uses a binary search that follows SortOrder: the default
                        // comparer for ascending, CompararerForPlotDescending for descending. If
                        // the search returns a negative result, IndexOf is tried. The binary
                        // search is only right when dtListForPlot is sorted in that same order.
                        int insertIdx = -1;
                        if (request.SortOrder == XlSortOrder.xlDescending)
                        {
                            insertIdx = dtListForPlot.BinarySearch(currentRowDt, new CompararerForPlotDescending());
                        }
                        else
                        {
                            insertIdx = dtListForPlot.BinarySearch(currentRowDt);
                        }

                        if (insertIdx < 0)//fallback original
                        {
                            insertIdx = dtListForPlot.IndexOf(currentRowDt);
                        }

                        if (insertIdx >= 0)
                        {
                            for (int l = 0; l < rowCount; l++)
                            {
                                // values is row-major with rowCount (the block's numCols) values
                                // per date.
                                double temp = block.values[k * rowCount + l];
                                refArrSub[l, insertIdx] = GetValString(temp);
                            }
                        }
                    }

                    Range refCells = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + headerRowCount);
                    if (refCells != null)
                    {
                        refCells = refCells.ResizeRange(rowCount, dtCount);
                    }
                    refCells.SetValue2(refArrSub);
                    if (request.ApplyFormat)
                    {
                        refCells.SetNumberFormat("General", true);
                        refCells.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                    }

                    // The summary header is written once, on the row directly above the first
                    // block, which is the last date or time header row.
                    if (!insertedSummaryHeader)
                    {
                        insertedSummaryHeader = true;

                        if (request.EnableSummaryStats)
                        {
                            Range summaryHeaderRange = request.CurrentSheet.GetCell(insertingCell.GetRow() - 1, insertingCell.GetColumn() + headerRowCount + dtCount);
                            summaryHeaderRange = summaryHeaderRange.ResizeRange(1, MEMBER_COUNT);
                            object[,] summaryHeaders = new object[1, MEMBER_COUNT];
                            // The loop runs MEMBER_COUNT times over Summary_Headers, so
                            // Summary_Headers needs at least MEMBER_COUNT entries.
                            for (int k = 0; k < MEMBER_COUNT; k++)
                            {
                                summaryHeaders[0, k] = Summary_Headers[k];
                            }
                            summaryHeaderRange.SetValue2(summaryHeaders);
                        }
                    }
                    // Here statistics depend only on EnableSummaryStats and the presence of a
                    // summary; SkipAnyNaN is not tested.
                    if (request.EnableSummaryStats && block.summaryReport.Count > 0)
                    {
                        // The statistics start directly after the last date column, with no empty
                        // column between.
                        Range bottomRange = request.CurrentSheet.GetCell(refCells.GetRow(), refCells.GetColumn() + dtCount);
                        object[,] summaryArr = new object[rowCount, MEMBER_COUNT];
                        if (rowCount != block.summaryReport.Count)
                        {
                            throw new Exception("Program Error: Summary and column count do not match");
                        }
                        for (int k = 0; k < rowCount; k++)
                        {
                            ReportSummaryBlock summaryBlock = block.summaryReport[k];
                            int kk = 1;

                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.sum);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.avg);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.avgPositive);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.avgNegative);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.pctPositive);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.pctNegative);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.highest);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.lowest);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.stdDeviation);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.zStat);
                            summaryArr[k, kk++] = GetFilteredValue(summaryBlock.variance);
                        }
                        Range topRange = bottomRange.ResizeRange(rowCount, MEMBER_COUNT);
                        topRange.SetValue2(summaryArr);
                        if (request.ApplyFormat)
                        {
                            topRange.SetNumberFormat("General", true);
                        }
                    }

                    // The next block starts rowCount rows lower, one row per value column of this
                    // block.
                    insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + rowCount, insertingCell.GetColumn());
                }
            }

        }

        /// <summary>
        /// Plots a contract-month table: a label block with name, column and description per
        /// relation, a vertical list of dates, and a row of contract months across with one row of
        /// values per data column beneath. plotStartRow is used as a column offset: values start
        /// that many columns right of insertingCell, or two fewer with CompactPlot.
        /// </summary>
        private void PlotCS()
        {
            int plotStartRow = 4;
            if (request.FormulaCell != null && response.report.reportBlocks.Count > 0)
            {
                ReportBlock reportBlock = response.report.reportBlocks[0];

                //if use this must call before FilterNaN
                AdjustDayToFirstDayOfMonth(ref reportBlock);
                // allMonths fixes the column for each contract month; values are later placed by
                // looking up each row's date in this list.
                List<DateTime> allMonths = GetUniqueContractMonthsList4CS();//to insert data sequence

                FilterNaN(reportBlock);
                if (reportBlock.numRows == 0)
                {
                    throw new Exception("No Data Returned");
                }
                if (IsOffice2003)//check range for Excel 2003!!!
                {
                    // The width estimate is start column + 4 + one column per date + 1 + 4.
                    // Example: formula in column 10 with 200 dates gives 219, which is allowed.
                    if (request.FormulaCell.GetColumn() + plotStartRow + reportBlock.rowDates.Count + 1 + 4/* each data set need 4 columns*/ > EXCEL2003_COLUMNLIMIT)//if exceed 255 limit
                    {
                        throw new Exception("Horizontal Plot Error! Range exceeds Excel 2003 255 columns limit");
                    }
                }
                int contractMonthsCount = allMonths.Count;
                // With CSLimitContracts and a limit of at least 1, only the first CSContractsValue
                // months are kept. Example: 24 months with a limit of 12 drop the last 12.
                if (request.CSLimitContracts && contractMonthsCount > request.CSContractsValue && request.CSContractsValue >= 1)
                {
                    allMonths.RemoveRange(request.CSContractsValue, contractMonthsCount - request.CSContractsValue);
                    contractMonthsCount = request.CSContractsValue;
                }

                Range insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + OffsetRow, request.FormulaCell.GetColumn() + OffsetCol);
                // The formula cell gets request.OriginalFormulaString written back into it before
                // the table is drawn.
                request.FormulaCell.SetValue2(new object[1, 1] { { request.OriginalFormulaString } });

                // headerRowCount is the number of attributes, which is the number of dates in the
                // left list; headerColumnForEachSymbol is the number of relations, one label row
                // each.
                int headerRowCount = reportBlock.numAttributes;
                int headerColumnForEachSymbol = request.RelationList.Count;

                Range headerRange = insertingCell.ResizeRange(headerColumnForEachSymbol, 3);

                Range insertingArea = null;

                object[,] strArr = new object[headerColumnForEachSymbol, 3];

                // dateSeriesArr is numAttributes + 1 rows by one column: the first cell is the
                // "Contract" title and the rest are dates. All cells stay null when ShowHeader is
                // off.
                object[,] dateSeriesArr = new object[headerRowCount + 1, plotStartRow - 3];  //plus one for plot Time

                if (request.ShowHeader)//insert header
                {
                    dateSeriesArr[0, 0] = "Contract";
                    for (int k = 0; k < reportBlock.attributeHeadings.Count; k++)
                    {
                        // When several symbols share one CS, CSStartDate entries are used for the
                        // first CSStartDate.Count headings. The remaining headings are converted
                        // through FormatDateStringToOADate.
                        if (request.CanDoMultipleSymbolsInOneCS && k < request.CSStartDate.Count)
                        {
                            dateSeriesArr[k + 1, 0] = request.CSStartDate[k];
                        }
                        else
                        {
                            dateSeriesArr[k + 1, 0] = FormatDateStringToOADate(reportBlock.attributeHeadings[k]);
                        }
                    }
                }
                int ii = 0;
                foreach (RelInfoComplete relInfo in request.RelationList)
                {
                    strArr[ii, 0] = relInfo.Name;
                    strArr[ii, 1] = relInfo.RelParams.ColumnName;
                    if (request.ShowHeader)
                    {
                        strArr[ii, 2] = relInfo.Desc;
                    }

                    ii++;
                }
                // Without CompactPlot, the single cell where compact values would start
                // (plotStartRow - 2 columns right) is cleared.
                if (!request.CompactPlot)
                {
                    Range clearRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + plotStartRow - 2);
                    if (clearRange != null)
                    {
                        clearRange.ClearContentsFromRange();
                    }
                }
                //Insert BELOW Symbol to Cell
                headerRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn());
                headerRange = headerRange.ResizeRange(headerColumnForEachSymbol, 3);
                if (headerRange == null)
                {
                    return;
                }

                // The labels go one row below insertingCell; the three-column block is cleared
                // first, then strArr is written into it.
                headerRange.ClearContentsFromRange();
                headerRange.SetValue2(strArr);
                Range insertSymbolRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn());
                insertSymbolRange = insertSymbolRange.ResizeRange(headerColumnForEachSymbol, 1);
                // The symbol and column references are the first two label columns, one row per
                // relation.
                request.OffsetSymbolREF = insertSymbolRange.GetAddress();

                Range showColumnRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn() + 1);
                showColumnRange = showColumnRange.ResizeRange(headerColumnForEachSymbol, 1);
                request.OffsetColumnREF = showColumnRange.GetAddress();

                // The date list starts on insertingCell's row, three columns right, with the
                // "Contract" title on top and one date per attribute beneath it.
                insertingArea = request.CurrentSheet.GetCell(headerRange.GetRow() - 1, headerRange.GetColumn() + 3);
                insertingArea = insertingArea.ResizeRange(headerRowCount + 1, 1);
                if (insertingArea == null)
                {
                    return;
                }
                insertingArea.SetValue2(dateSeriesArr);
                if (request.CurrentSheet != null)
                {
                    // The date format is set on the attribute dates only, not on the title cell
                    // above them.
                    Range modifRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn() + 3);
                    if (modifRange != null)
                    {
                        modifRange = modifRange.ResizeRange(reportBlock.numAttributes, 1);
                    }
                    if (modifRange != null && request.ApplyFormat)
                    {
                        modifRange.SetNumberFormat(C.CURRENT_CULTURE_DATE_FORMAT);
                    }
                }

                if (request.IsAutoFit)
                {
                    Range autoFitRange = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn());
                    autoFitRange = autoFitRange.ResizeRange(reportBlock.numAttributes + 1, plotStartRow);
                    // The description texts are blanked so they do not widen the autofit, then
                    // restored afterwards. GetCell here is one-based and relative to the range,
                    // so the descriptions start at row 2.
                    for (int i = 0; i < headerColumnForEachSymbol; i++)
                    {
                        autoFitRange.GetCell(i + 2, 3).SetValue2(string.Empty);
                    }
                    autoFitRange.ColumnsAutofit();
                    for (int i = 0; i < headerColumnForEachSymbol; i++)
                    {
                        // The same RelationList order that filled strArr puts each description
                        // back in its own row after the autofit.
                        autoFitRange.GetCell(i + 2, 3).SetValue2(request.RelationList[i].Desc);
                    }
                }

                try
                {
                    // The reversal comes after the CSContractsValue trim, so the same months are
                    // kept, only in descending order.
                    if (request.CSSortContractsDescending)
                    {
                        allMonths.Reverse();
                    }
                    int colCount = reportBlock.numRows;
                    int rowCount = reportBlock.numCols + 1;//plus date timestamp for each row
                    // Row 0 of refArr holds each contract month as an OA date; rows 1 to numCols
                    // hold one value row per data column.
                    object[,] refArr = new object[rowCount, contractMonthsCount];
                    for (int i = 0; i < contractMonthsCount; i++)
                    {
                        DateTime temp = allMonths[i];  //for each day fill
                        refArr[0, i] = temp.ToOADate();
                    }

                    //Do NOT repeat last data if meet NULL
                    int dataColCount = reportBlock.numCols;
                    // The fill pass edits reportBlock.values in place, replacing NaN with a
                    // neighbour along the same row, before the values are copied into refArr.
                    if (request.CSFillWeekend)
                    {
                        for (int i = 0; i < colCount; i++)//for each day's data, check attributs(prices..)
                        {
                            if (request.SortOrder == XlSortOrder.xlAscending)
                            {
                                // These tests read fixed positions, values[headerRowCount - 1] and
                                // values[0], not row i. When one of them holds, the loop ends on
                                // its first pass and nothing is filled.
                                if ((request.CSUseNextDate && double.IsNaN(reportBlock.values[headerRowCount - 1]))
                                   || (request.CSUseLastDate && double.IsNaN(reportBlock.values[0])))
                                {
                                    break;
                                }
                            }
                            else if ((request.CSUseLastDate && double.IsNaN(reportBlock.values[headerRowCount - 1]))
                                || (request.CSUseNextDate && double.IsNaN(reportBlock.values[0])))//If Date filling and  Not for Date Filling
                            {
                                break;
                            }


                            for (int j = 0; j < dataColCount; j++)//if No last date and matched holidays, return "" for positions
                            {
                                double temp = reportBlock.values[i * dataColCount + j];
                                // With CSUseLastDate and ascending order, the walk goes left;
                                // descending goes right. Example row [5, NaN, NaN]: column 1 takes
                                // 5, then column 2 copies the now-filled column 1, giving [5, 5,
                                // 5].
                                if (double.IsNaN(temp) && request.CSUseLastDate)
                                {
                                    int nDelayDates = 1;
                                    if (request.SortOrder == XlSortOrder.xlAscending)
                                    {
                                        if (j > 0)
                                        {
                                            do
                                            {
                                                // The walk moves back one step at a time until it
                                                // finds a value that is not NaN, and stops at the
                                                // first column of the row. Every value visited
                                                // along the way is written into the current cell.
                                                temp = reportBlock.values[i * dataColCount + j - nDelayDates];
                                                // Each step writes the value it reached, even a NaN,
                                                // so the cell ends with the first non-NaN value
                                                // found or the NaN at the row edge.
                                                reportBlock.values[i * dataColCount + j] = temp;
                                            } while (double.IsNaN(temp) && j - ++nDelayDates >= 0);
                                        }
                                    }
                                    else
                                    {
                                        // The rightward walk stops once j + nDelayDates would
                                        // reach numAttributes, or on the first value that is not
                                        // NaN.
                                        do
                                        {
                                            temp = reportBlock.values[i * dataColCount + j + nDelayDates];
                                            reportBlock.values[i * dataColCount + j] = temp;
                                        } while (double.IsNaN(temp) && j + ++nDelayDates < reportBlock.numAttributes);
                                    }
                                }
                                else if (double.IsNaN(temp) && request.CSUseNextDate)
                                {
                                    // With CSUseNextDate the directions swap: ascending walks
                                    // right, descending walks left, and the same stopping rules
                                    // apply.
                                    int nDelayDates = 1;
                                    if (request.SortOrder == XlSortOrder.xlAscending)
                                    {
                                        do
                                        {
                                            temp = reportBlock.values[i * dataColCount + j + nDelayDates];
                                            reportBlock.values[i * dataColCount + j] = temp;
                                        } while (double.IsNaN(temp) && j + ++nDelayDates < reportBlock.numAttributes);
                                    }
                                    else if (j > 0)
                                    {
                                        do
                                        {
                                            temp = reportBlock.values[i * dataColCount + j - nDelayDates];
                                            reportBlock.values[i * dataColCount + j] = temp;
                                        } while (double.IsNaN(temp) && j - ++nDelayDates >= 0);
                                    }
                                }
                            }
                        }
                    }

                    // Each value finds its column from the index of its row date in allMonths;
                    // rows whose date is not in allMonths, for example months cut by
                    // CSContractsValue, are dropped.
                    for (int j = 0; j < dataColCount; j++)
                    {
                        for (int i = 0; i < colCount; i++)
                        {
                            int insertIdx = allMonths.IndexOf(reportBlock.rowDates[i]);
                            if (insertIdx >= 0)
                            {
                                double temp = reportBlock.values[i * dataColCount + j];

                                // Multiple contracts with the same expirations
                                if (HasNoValidValue(refArr[j + 1, insertIdx]))
                                {
                                    // When several rows map to the same month, each later row
                                    // writes only if HasNoValidValue holds for the cell at that
                                    // moment.
                                    refArr[j + 1, insertIdx] = GetValString(temp);
                                }
                            }
                        }
                    }

                    // Example: 30 months and a limit of at least 30 give shiftCells 0, so each row
                    // is written in one piece.
                    int shiftCells = (contractMonthsCount - 1) / C.PlotDataLimit;
                    for (int k = 0; k < rowCount; k++)
                    {
                        if (shiftCells == 0)
                        {
                            Range modifColRange = null;
                            // With CompactPlot the values start plotStartRow - 2 columns right of
                            // insertingCell instead of plotStartRow.
                            if (request.CompactPlot)
                            {
                                modifColRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + k, insertingCell.GetColumn() + plotStartRow - 2);
                            }
                            else
                            {
                                modifColRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + k, insertingCell.GetColumn() + plotStartRow);
                            }

                            object[,] refArrSub = new object[1, contractMonthsCount];
                            Array.Copy(refArr, contractMonthsCount * k, refArrSub, 0, contractMonthsCount);

                            insertingArea = modifColRange.ResizeRange(1, contractMonthsCount);
                            insertingArea.SetValue2(refArrSub);
                            if (request.ApplyFormat)
                            {
                                insertingArea.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                                insertingArea.SetNumberFormat("General", true);
                            }
                            insertingArea = modifColRange.ResizeRange(1, contractMonthsCount);
                            // The contract-month format goes on row 0 only, the row of month
                            // dates.
                            if (request.ApplyFormat && k == 0)
                            {
                                insertingArea.SetNumberFormat(CSContractMonthFormat);
                            }
                        }
                        else//too many columns, insert data to multiple rows
                        {
                            // The slicing follows the same pattern as the FX table:
                            // PlotDataLimit-wide pieces, with the last piece taking the rest.
                            for (int ib = 0; ib <= shiftCells; ib++)
                            {
                                int cols = C.PlotDataLimit;
                                if (ib == shiftCells)
                                {
                                    cols = contractMonthsCount - C.PlotDataLimit * ib;
                                }
                                Range modifColRange = null;
                                if (request.CompactPlot)
                                {
                                    modifColRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + k, insertingCell.GetColumn() + C.PlotDataLimit * ib + plotStartRow - 2);
                                }
                                else
                                {
                                    modifColRange = request.CurrentSheet.GetCell(insertingCell.GetRow() + k, insertingCell.GetColumn() + C.PlotDataLimit * ib + plotStartRow);
                                }

                                object[,] refArrSub = new object[1, cols];
                                Array.Copy(refArr, C.PlotDataLimit * ib + contractMonthsCount * k, refArrSub, 0, cols);

                                insertingArea = modifColRange.ResizeRange(1, cols);
                                insertingArea.SetValue2(refArrSub);
                                if (request.ApplyFormat)
                                {
                                    insertingArea.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                                    insertingArea.SetNumberFormat("General", true);
                                }
                                insertingArea = modifColRange.ResizeRange(1, contractMonthsCount);
                                if (request.ApplyFormat && k == 0)
                                {
                                    insertingArea.SetNumberFormat(CSContractMonthFormat);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Sets the inherited HeaderRowCount, the number of label columns before the dates, then
        /// plots. Seasonal compact without headers uses 2; non-seasonal compact uses 3, or 2
        /// without headers. Other cases keep the value already set.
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
                if (request.CompactPlot)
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
        /// handle case: Calendar only NOT for Office2003
        /// </summary>
        /// <param name="dtListForPlot"></param>
        /// <param name="reportBlock"></param>
        /// <param name="arr"></param>
        private void FillFeb29IfNeeded(List<DateTimeForPlot> dtListForPlot, ReportBlock reportBlock, ref object[,] arr)
        {
            // febRow is the slot index of a leap day in the shared list, or negative when there is
            // none. Nothing is filled unless both NaN-skipping options are off.
            int febRow = HasLeapDateInList(dtListForPlot);

            if (febRow >= 0 && !request.SkipAllNaN && !request.SkipAnyNaN)
            {
                int colCount = reportBlock.numCols;
                int rowCount = dtListForPlot.Count;

                List<DateTime> rowDates = reportBlock.rowDates;
                // Whether this block's leap-day cells need filling is decided from the block's own
                // rowDates by NeedFillForFeb29.
                if (NeedFillForFeb29(rowDates))
                {
                    // FillOpt is matched case-insensitively; an unknown option leaves the leap-day
                    // slot as it already is.
                    string opt = request.FillOpt.ToLowerInvariant();
                    for (int i = 0; i < colCount; i++)
                    {
                        if (opt == "fill_blank")
                        {
                            arr[i, febRow] = "";
                        }
                        else if (opt == "fill_zero")
                        {
                            arr[i, febRow] = "0";
                        }
                        else if (opt == "fill_nan")
                        {
                            arr[i, febRow] = "#N/A";
                        }
                        else if (opt == "fill_forward" || opt == "fill_end")
                        {
                            // fill_forward and fill_end copy the nearest non-null cell to the left
                            // in the same row; fill_backward copies the nearest one to the right.
                            // Example: [1, 2, leap slot, 4] gives 2 forward and 4 backward. With
                            // no such cell the slot stays null.
                            for (int j = febRow - 1; j >= 0; j--)
                            {
                                object item = arr[i, j];
                                if (item != null)
                                {
                                    arr[i, febRow] = item;
                                    break;
                                }
                            }
                        }
                        else if (opt == "fill_backward")
                        {
                            for (int j = febRow + 1; j < rowCount; j++)
                            {
                                object item = arr[i, j];
                                if (item != null)
                                {
                                    arr[i, febRow] = item;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// LIMFX when split date/hour. PLot
        /// </summary>
        /// <param name="insertingCell"></param>
        /// <param name="reportBlock"></param>
        private void PlotFX_HourlyTable(Range insertingCell, ReportBlock reportBlock)
        {
            // OnlyNeedFetchToday writes one column of hours into an existing grid. Otherwise the
            // whole grid is rebuilt, which also stores the date count the today-only path needs
            // later.
            if (request.OnlyNeedFetchToday)
            {
                PlotFX_HourlyTableTodayOnly(insertingCell, reportBlock);
            }
            else
            {
                PlotFX_HourlyTableAll(insertingCell, reportBlock);
            }
        }

        /// <summary>
        /// LIMFX when split date/hour case. Time series is horizontal.
        /// </summary>
        private void PlotFX_HourlyTableTodayOnly(Range insertingCell, ReportBlock reportBlock)
        {
            int colCount = reportBlock.numCols;
            // The grid has HoursPerDay rows per value column: column j's hours occupy the rows
            // from j * HoursPerDay onward.
            object[,] refArr = new object[HoursPerDay * colCount, 1];

            for (int i = 0; i < reportBlock.numRows; i++)
            {
                DateTime tmpTime = reportBlock.rowTimes[i];
                int hour = tmpTime.Hour;
                // Unless AllDaySpecified is set, the hour becomes an offset from the start time.
                // Example: start at 6:00 and a 9:00 value put it on row 3 of its block.
                if (!request.AllDaySpecified)
                {
                    hour -= request.StartTime.Hour;
                }

                for (int j = 0; j < colCount; j++)
                {
                    int dataIndex = i * colCount + j;
                    // refIndex is j * HoursPerDay + hour, since j % colCount is j itself for j
                    // below colCount. With HoursPerDay = H, column 1 at hour 3 lands on row H + 3.
                    int refIndex = ((j % colCount) * HoursPerDay) + hour;

                    double val = reportBlock.values[dataIndex];

                    refArr[refIndex, 0] = GetValString(val);
                }
            }

            Range refCells;
            // Descending puts the newest day in the first date column; ascending puts it in the
            // last, whose position comes from the NumOfDates stored by the last full grid plot.
            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                refCells = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn() + 3);
            }
            else
            {
                int nDates = Helper.DictHourlyTableFormula[request.EffectiveFormulaString].NumOfDates;
                refCells = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn() + 3 + nDates - 1);
            }
            refCells = refCells.ResizeRange(HoursPerDay * colCount, 1);
            refCells.SetValue2(refArr);
            if (request.ApplyFormat)
            {
                refCells.SetNumberFormat("General", true);
            }
        }

        /// <summary>
        /// LIMFX when split date/hour case. Time series is horizontal.
        /// </summary>
        private void PlotFX_HourlyTableAll(Range insertingCell, ReportBlock reportBlock)
        {
            int colCount = reportBlock.numCols;

            // The distinct dates, in first-seen order, become the grid's columns.
            List<DateTime> dates = new List<DateTime>();
            foreach (var orginalDate in reportBlock.rowDates)
            {
                if (!dates.Contains(orginalDate))
                {
                    dates.Add(orginalDate);
                }
            }

            int dateCount = dates.Count;

            // The stored date count lets a later today-only refresh find the last column.
            Helper.DictHourlyTableFormula[request.EffectiveFormulaString].NumOfDates = dateCount;

            Range refCells = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 3);
            refCells = refCells.ResizeRange(1, dateCount);
            // The dates are reversed after the count is stored and before the IndexOf lookups
            // below, so the values follow the reversed column order.
            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                dates.Reverse();
            }
            // dates.ToArray() is a one-dimensional array written into a 1 x dateCount row.
            refCells.SetValue2(dates.ToArray());
            if (request.ApplyFormat)
            {
                refCells.SetNumberFormat(C.CURRENT_CULTURE_DATE_FORMAT);
            }

            //Plot attribute and hour row on the left side of the range
            Range attributeHourCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn() + 1);
            // The left side is two columns one row down: sub-formula text on the first hour row of
            // each block, and hour labels in the second column.
            attributeHourCell = attributeHourCell.ResizeRange(colCount * HoursPerDay, 2);
            object[,] attributeHourRange = new object[colCount * HoursPerDay, 2];
            DataRequestForLIMFX request2 = (DataRequestForLIMFX)request;
            for (int i = 0; i < HoursPerDay * colCount; i++)
            {
                if (i % HoursPerDay == 0)
                {
                    attributeHourRange[i, 0] = request2.SubFormulaString[i / HoursPerDay];
                }

                // Hour labels count from StartTime.Hour, plus one with HourEnding. Example: start
                // 0 with HourEnding labels the rows 1, 2, 3 and so on.
                int hour = (i % HoursPerDay) + request.StartTime.Hour;
                if (request.HourEnding)
                {
                    hour++;
                }
                attributeHourRange[i, 1] = hour;
            }
            attributeHourCell.SetValue2(attributeHourRange);
            if (request.ApplyFormat)
            {
                attributeHourCell.SetHorizontalAlignment(XlHAlign.xlHAlignLeft, false);
            }

            //time series and data
            object[,] refArr = new object[HoursPerDay * colCount, dateCount];

            for (int i = 0; i < reportBlock.numRows; i++)
            {
                DateTime tmpDate = reportBlock.rowDates[i];
                DateTime tmpTime = reportBlock.rowTimes[i];

                // The grid column is found by date in the possibly reversed dates list, and the
                // row by value column and hour, as in the today-only grid.
                int column = dates.IndexOf(tmpDate);

                int hour = tmpTime.Hour;
                if (!request.AllDaySpecified)
                {
                    hour -= request.StartTime.Hour;
                }

                for (int j = 0; j < colCount; j++)
                {
                    int dataIndex = i * colCount + j;
                    int refColumn = column;
                    int refRow = ((j % colCount) * HoursPerDay) + hour;

                    double val = reportBlock.values[dataIndex];
                    refArr[refRow, refColumn] = GetValString(val);
                }
            }

            refCells = request.CurrentSheet.GetCell(insertingCell.GetRow() + 1, insertingCell.GetColumn() + 3);
            refCells = refCells.ResizeRange(HoursPerDay * colCount, dateCount);
            refCells.SetValue2(refArr);
            if (request.ApplyFormat)
            {
                refCells.SetNumberFormat("General", true);
            }
        }

        /// <summary>
        /// LIMSR when split date/hour
        /// </summary>
        /// <param name="insertingCell"></param>
        /// <param name="reportBlock"></param>
        private void PlotSR_HourlyTable(Range insertingCell, ReportBlock reportBlock)
        {
            // The hourly grid uses 4 label columns (2 for compact without headers). This replaces
            // the value set in PlotSR, so the grid starts after these columns.
            HeaderRowCount = 4;
            if (request.CompactPlot && !request.ShowHeader)
            {
                HeaderRowCount = 2;
            }
            if (request.OnlyNeedFetchToday)
            {
                PlotSR_HourlyTableTodayOnly(insertingCell, reportBlock);
            }
            else
            {
                PlotSR_HourlyTableAll(insertingCell, reportBlock);
            }
        }

        /// <summary>
        /// LIMSR when split date/hour case. Time series is horizontal.
        /// </summary>
        private void PlotSR_HourlyTableTodayOnly(Range insertingCell, ReportBlock reportBlock)
        {
            int colCount = reportBlock.numCols;
            object[,] refArr = new object[HoursPerDay * colCount, 1];

            for (int i = 0; i < reportBlock.numRows; i++)
            {
                DateTime tmpTime = reportBlock.rowTimes[i];
                int hour = tmpTime.Hour;
                if (!request.AllDaySpecified)
                {
                    hour -= request.StartTime.Hour;
                }

                for (int j = 0; j < colCount; j++)
                {
                    int dataIndex = i * colCount + j;
                    int refRow = ((j % colCount) * HoursPerDay) + hour;

                    double val = reportBlock.values[dataIndex];
                    refArr[refRow, 0] = GetValString(val);
                }
            }

            Range refCells;
            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                // Unlike the FX grid, which starts one row lower, the SR grid starts on
                // insertingCell's own row.
                refCells = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + HeaderRowCount);
            }
            else
            {
                // Ascending writes the new day into the last stored date column, HeaderRowCount +
                // NumOfDates - 1 columns right.
                int nDates = Helper.DictHourlyTableFormula[request.EffectiveFormulaString].NumOfDates;
                refCells = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + HeaderRowCount + nDates - 1);
            }
            refCells = refCells.ResizeRange(HoursPerDay * colCount, 1);
            refCells.SetValue2(refArr);
            if (request.ApplyFormat)
            {
                refCells.SetNumberFormat("General", true);
            }
        }

        /// <summary>
        /// LIMSR when split date/hour case. Time series is horizontal.
        /// </summary>
        private void PlotSR_HourlyTableAll(Range insertingCell, ReportBlock reportBlock)
        {
            int colCount = reportBlock.numCols;

            List<DateTime> dates = new List<DateTime>();
            foreach (var orginalDate in reportBlock.rowDates)
            {
                if (!dates.Contains(orginalDate))
                {
                    dates.Add(orginalDate);
                }
            }

            int dateCount = dates.Count;

            Helper.DictHourlyTableFormula[request.EffectiveFormulaString].NumOfDates = dateCount;

            // The date row sits one row above insertingCell, starting HeaderRowCount columns
            // right.
            Range refCells = request.CurrentSheet.GetCell(insertingCell.GetRow() - 1, insertingCell.GetColumn() + HeaderRowCount);
            refCells = refCells.ResizeRange(1, dateCount);
            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                dates.Reverse();
            }
            refCells.SetValue2(dates.ToArray());
            if (request.ApplyFormat)
            {
                refCells.SetNumberFormat(C.CURRENT_CULTURE_DATE_FORMAT);
            }

            if (request.ShowHeader)
            {
                //Attributes/time series headers on top
                Range headerCell = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 2);
                // Header labels start two columns right of insertingCell: relation name and column
                // on each block's first hour row, then the hours in the next column.
                headerCell = headerCell.ResizeRange(colCount * HoursPerDay, 2);
                object[,] headerRanges = new object[colCount * HoursPerDay, 2];
                for (int i = 0; i < HoursPerDay * colCount; i++)
                {
                    if (i % HoursPerDay == 0)
                    {
                        var info = GetRelInfo(i / HoursPerDay, reportBlock);
                        headerRanges[i, 0] = info.Name + "/" + info.RelParams.ColumnName;
                    }

                    int hour = (i % HoursPerDay) + request.StartTime.Hour;
                    if (request.HourEnding)
                    {
                        hour++;
                    }
                    headerRanges[i, 1] = hour;

                }
                headerCell.SetValue2(headerRanges);
                if (request.ApplyFormat)
                {
                    headerCell.SetHorizontalAlignment(XlHAlign.xlHAlignLeft, false);
                }
            }

            //time series and data
            object[,] refArr = new object[HoursPerDay * colCount, dateCount];

            for (int i = 0; i < reportBlock.numRows; i++)
            {
                DateTime tmpDate = reportBlock.rowDates[i];
                DateTime tmpTime = reportBlock.rowTimes[i];

                int column = dates.IndexOf(tmpDate);

                int hour = tmpTime.Hour;
                if (!request.AllDaySpecified)
                {
                    hour -= request.StartTime.Hour;
                }

                for (int j = 0; j < colCount; j++)
                {
                    int dataIndex = i * colCount + j;
                    int refColumn = column;
                    int refRow = ((j % colCount) * HoursPerDay) + hour;

                    double val = reportBlock.values[dataIndex];
                    refArr[refRow, refColumn] = GetValString(val);
                }
            }

            refCells = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + HeaderRowCount);
            refCells = refCells.ResizeRange(HoursPerDay * colCount, dateCount);
            refCells.SetValue2(refArr);
            if (request.ApplyFormat)
            {
                refCells.SetNumberFormat("General", true);
            }
        }

        /// <summary>
        /// Entry for non-seasonal SR. It writes the relation labels unless only today's data is
        /// fetched, stores the symbol and column references, then hands the values to the hourly
        /// grid, the today-only update or the full table. Every exception is logged and swallowed
        /// here, so a failed plot leaves whatever was already written.
        /// </summary>
        private void PlotSR_NonSeasonal()
        {
            Range insertingCell = null;
            Range attributesOnlyRange = null;
            Range dataInsertColumn = null;
            Range dataInsertColumnRange = null;
            Range additionalHeaders = null;
            Range refAdddHeaders = null;
            Range autoFitRange = null;
            Range autoFit = null;
            Range dataInsertCell = null;
            Range dataInsertRange = null;

            try
            {
                if (request.FormulaCell != null && response.report.reportBlocks.Count > 0)
                {
                    ReportBlock reportBlock = response.report.reportBlocks[0];
                    // The per-formula refresh record is read through the dictionary indexer and is
                    // never added here.
                    ForHourlyTableRefresh hourlyTableData = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
                    if (!request.OnlyNeedFetchToday)
                    {
                        // Full plots store how many rows FilterNaNForSR skipped; the today-only
                        // path subtracts that count when it works out how many new dates arrived.
                        hourlyTableData.SkippedNanRows = FilterNaNForSR(reportBlock);//record the number of rows to skip where filtered nan are skipped
                    }
                    else
                    {
                        FilterNaN(reportBlock);
                    }
                    if (reportBlock.numRows == 0)
                    {
                        throw new Exception("No Data Returned");
                    }

                    int headerRowCount = HeaderRowCount;//headers in columns, so column#+1 for each symbol

                    // Statistics are shown only when SkipAnyNaN is off or there is a single value
                    // column, statistics are enabled and the block has a summary.
                    bool isShowSummary = (!request.SkipAnyNaN || reportBlock.numCols == 1) && request.EnableSummaryStats && reportBlock.summaryReport.Count > 0;
                    //check columns for office 2003
                    if (IsOffice2003)//check range for Excel 2003!!!
                    {
                        // Width estimate: start column + label columns + dates + summary headers
                        // when shown + 5. Example: column 3, 4 label columns, 200 dates and no
                        // summary give 212.
                        int chkCol = request.FormulaCell.GetColumn() + headerRowCount;
                        chkCol += reportBlock.rowDates.Count;
                        if (isShowSummary)
                        {
                            chkCol += Summary_Headers.Length;
                        }
                        chkCol += 5;
                        if (chkCol > EXCEL2003_COLUMNLIMIT)//if exceed 255 limit
                        {
                            throw new Exception("Horizontal Plot Error! Range exceeds Excel 2003 255 columns limit");
                        }
                    }

                    bool hasTime = reportBlock.rowTimes.Count > 0;
                    int timeRowCount = GetTimeColumnCount(reportBlock);
                    if (request.DateHourCross)
                    {
                        timeRowCount = 0;//no date time, will replace with Date,Hour.
                    }

                    // insertingCell is the first label row: one date row plus the time rows below
                    // the formula cell, shifted by the offsets.
                    insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + 1 + OffsetRow + timeRowCount, request.FormulaCell.GetColumn() + OffsetCol);
                    // timeColumnCount here is the attribute count plus the time rows, the row
                    // count of the label block.
                    int timeColumnCount = reportBlock.numAttributes + timeRowCount;

                    // Two-column label block holding each relation's name and its parameters.
                    attributesOnlyRange = insertingCell.ResizeRange(timeColumnCount, 2);

                    if (!request.CompactPlot || request.ShowHeader)
                    {
                        if (!request.OnlyNeedFetchToday)
                        {
                            // Clears the old label area from the date row down, HeaderRowCount - 2
                            // columns right, before rewriting it. This is skipped only for compact
                            // plots without headers.
                            request.CurrentSheet.GetCell(attributesOnlyRange.GetRow() - 1 - timeRowCount, attributesOnlyRange.GetColumn() + headerRowCount - 2).ResizeRange(timeColumnCount + 1 + timeRowCount, 2).ClearContentsFromRange();
                        }
                    }
                    if (!request.OnlyNeedFetchToday)
                    {
                        //H Plot attributes 
                        object[,] refArr = new object[timeColumnCount, 2];
                        // Label rows start at timeRowCount, so the first rows of refArr stay null
                        // and those cells are left empty.
                        object[,] addHeaders = new object[timeColumnCount, 1];
                        for (int i = timeRowCount; i < reportBlock.attributeHeadings.Count + timeRowCount; i++)
                        {
                            // Each attribute heading is parsed as a 1-based relation number with
                            // MIMIC_FORMATPROVIDER; a heading that does not parse throws, and the
                            // catch below ends the plot.
                            int thisRelIndex = int.Parse(reportBlock.attributeHeadings[i - timeRowCount], C.MIMIC_FORMATPROVIDER);
                            RelInfoComplete attributesOnly = request.GetItemAtIndex(thisRelIndex - 1);
                            if (attributesOnly != null)
                            {
                                refArr[i, 0] = attributesOnly.Name;
                                refArr[i, 1] = attributesOnly.RelParams.ToString();
                                if (request.ShowHeader)
                                {
                                    addHeaders[i, 0] = attributesOnly.Desc;
                                }
                            }
                        }
                        attributesOnlyRange.SetValue2(refArr);

                        //H For attributes 
                        if (request.ShowHeader && !request.DateHourCross)
                        {
                            // Descriptions go in the third column, beside the name and parameters,
                            // except in DateHourCross mode.
                            additionalHeaders = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 2);
                            refAdddHeaders = additionalHeaders.ResizeRange(timeColumnCount, 1);
                            refAdddHeaders.SetValue2(addHeaders);
                        }

                        if (request.IsAutoFit)
                        {
                            // Autofit covers the formula row plus the label rows, in the first two
                            // columns starting at the formula cell.
                            autoFitRange = request.CurrentSheet.GetCell(request.FormulaCell.GetRow(), request.FormulaCell.GetColumn());
                            autoFit = autoFitRange.ResizeRange(reportBlock.numAttributes + 1 + timeRowCount, 2);
                            autoFit.ColumnsAutofit();
                        }

                        //Data insertion start
                        dataInsertCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + timeRowCount, insertingCell.GetColumn());
                        dataInsertRange = dataInsertCell.ResizeRange(reportBlock.numAttributes, 1);
                        request.OffsetSymbolREF = dataInsertRange.GetAddress();

                        dataInsertColumn = request.CurrentSheet.GetCell(insertingCell.GetRow() + timeRowCount, insertingCell.GetColumn() + 1);
                        dataInsertColumnRange = dataInsertColumn.ResizeRange(reportBlock.numAttributes, 1);
                        request.OffsetColumnREF = dataInsertColumnRange.GetAddress();
                    }

                    if (!request.HideDateTime && hasTime && request.DateHourCross)
                    {
                        //when set as day hour cross, time row count is not used
                        PlotSR_HourlyTable(insertingCell, reportBlock);
                        return;
                    }

                    // Today-only with times updates the table in place; today-only without times
                    // falls through to the full plot.
                    if (request.OnlyNeedFetchToday && hasTime)
                    {
                        //have time column, need day before update previous days' and today's statistics;
                        PlotSR_NonSeasonalTodayOnly(insertingCell, reportBlock, true, timeRowCount);
                    }
                    else
                    {
                        PlotSR_NonSeasonalAll(reportBlock, timeRowCount, hasTime, attributesOnlyRange, headerRowCount, isShowSummary);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
                return;
            }
            finally
            {
                // Every range variable is passed to MRCO here, including ones that may still be
                // null when the plot stopped early.
                ForRefEditHelper.MRCO(dataInsertColumnRange);
                ForRefEditHelper.MRCO(dataInsertColumn);
                ForRefEditHelper.MRCO(dataInsertRange);
                ForRefEditHelper.MRCO(dataInsertCell);
                ForRefEditHelper.MRCO(autoFit);
                ForRefEditHelper.MRCO(autoFitRange);
                ForRefEditHelper.MRCO(refAdddHeaders);
                ForRefEditHelper.MRCO(additionalHeaders);
                ForRefEditHelper.MRCO(attributesOnlyRange);
                ForRefEditHelper.MRCO(insertingCell);
            }
        }

        /// <summary>
        /// LIMSR hourly table case, plots all data
        /// </summary>
        /// <param name="reportBlock"></param>
        /// <param name="timeRowCount"></param>
        /// <param name="hasTime"></param>
        /// <param name="attributeRange"></param>
        /// <param name="headerColumnCount"></param>
        /// <param name="showSummary"></param>
        private void PlotSR_NonSeasonalAll(ReportBlock reportBlock, int timeRowCount, bool hasTime, Range attributeRange, int headerColumnCount, bool showSummary)
        {
            Range outputCells = null;
            Range refCells = null;
            Range rw = null;
            Range timeRange = null;
            Range summaryCells = null;
            Range clearCells = null;
            Range summaryCells2 = null;
            Range summaryRange = null;

            try
            {
                // As in the other tables, colCount counts dates and rowCount counts table rows
                // (date row, time rows and value rows).
                int colCount = reportBlock.numRows;
                int rowCount = reportBlock.numCols + 1 + timeRowCount;

                ForHourlyTableRefresh hourlyTableData = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
                hourlyTableData.NumOfDates = colCount; //record date numbers because date could be empty when only get data of today.

                object[,] refArr = new object[rowCount, colCount];
                // dataColumnCount is the number of value rows, equal to numCols.
                int dataColumnCount = rowCount - 1 - timeRowCount;//number of attributes
                if (!request.HideDateTime)
                {
                    if (hasTime && reportBlock.rowTimes.Count != reportBlock.rowDates.Count)
                    {
                        throw new Exception("Report dates and times do not match");
                    }


                    for (int i = 0; i < colCount; i++)
                    {
                        int dtNewIndex = i;
                        if (request.SortOrder == XlSortOrder.xlDescending)
                        {
                            dtNewIndex = reportBlock.numRows - i - 1;
                        }

                        DateTime newDate = reportBlock.rowDates[dtNewIndex];
                        if (hasTime)
                        {
                            DateTime tmp = reportBlock.rowTimes[dtNewIndex];
                            if (request.SeperateDateTime)
                            {
                                refArr[1, i] = GetTimeValue(tmp);
                            }
                            else
                            {
                                DateTime newTime = newDate.AddHours(tmp.Hour);
                                newTime = newTime.AddMinutes(tmp.Minute);
                                newTime = newTime.AddSeconds(tmp.Second);
                                newDate = newTime.AddMilliseconds(tmp.Millisecond);
                            }
                        }
                        refArr[0, i] = newDate.ToOADate();
                    }
                }

                for (int i = 0; i < dataColumnCount; i++)
                {
                    for (int j = 0; j < colCount; j++)
                    {
                        int currentRow = j;
                        if (request.SortOrder == XlSortOrder.xlDescending)
                        {
                            currentRow = reportBlock.numRows - 1 - j;
                        }

                        // values is row-major with dataColumnCount values per date; the value rows
                        // sit below the date and time rows.
                        double temp = reportBlock.values[currentRow * dataColumnCount + i];
                        refArr[i + 1 + timeRowCount, j] = GetValString(temp);
                    }
                }

                // shiftCells works as in the FX table, splitting long rows into PlotDataLimit-wide
                // slices.
                int shiftCells = (reportBlock.numRows - 1) / C.PlotDataLimit;
                for (int i = 0; i < rowCount; i++)
                {
                    // Each row has its own try: a failure is logged and the loop moves on, so one
                    // bad row does not stop the rest, and the finally releases that row's ranges.
                    try
                    {
                        if (shiftCells == 0)
                        {
                            // Table rows start one row above attributeRange, on the date row, and
                            // headerColumnCount (HeaderRowCount) columns right, so the first value
                            // row lines up with the first label.
                            outputCells = request.CurrentSheet.GetCell(attributeRange.GetRow() - 1 + i, attributeRange.GetColumn() + headerColumnCount);
                            object[,] refArrSub = new object[1, colCount];
                            Array.Copy(refArr, colCount * i, refArrSub, 0, colCount);

                            refCells = outputCells.ResizeRange(1, colCount);
                            refCells.SetValue2(refArrSub);
                            if (request.ApplyFormat)
                            {
                                refCells.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                                if (!(request.SeperateDateTime && i == 1))
                                {
                                    refCells.SetNumberFormat("General", true);
                                }

                                if (!request.HideDateTime && i == 0)
                                {
                                    rw = refCells.ResizeRange(1, colCount);
                                    rw.SetNumberFormat(C.CURRENT_CULTURE_DATE_FORMAT);
                                    if (hasTime)
                                    {
                                        if (request.SeperateDateTime)
                                        {
                                            timeRange = refCells.GetCell(2, 1).ResizeRange(1, colCount);
                                            timeRange.SetNumberFormat(GetTimeFormatString());
                                        }
                                        else
                                        {
                                            rw.SetNumberFormat(C.CURRENT_CULTURE_DATETIME_FORMAT);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int j = 0; j <= shiftCells; j++)
                            {
                                int cols = C.PlotDataLimit;
                                if (j == shiftCells)
                                {
                                    cols = colCount - C.PlotDataLimit * j;
                                }
                                outputCells = request.CurrentSheet.GetCell(attributeRange.GetRow() - 1 + i, attributeRange.GetColumn() + C.PlotDataLimit * j + headerColumnCount);

                                object[,] refArrSub = new object[1, cols];
                                Array.Copy(refArr, C.PlotDataLimit * j + colCount * i, refArrSub, 0, cols);

                                refCells = outputCells.ResizeRange(1, cols);
                                refCells.SetValue2(refArrSub);
                                if (request.ApplyFormat)
                                {
                                    refCells.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                                    if (!(request.SeperateDateTime && i == 1))
                                    {
                                        refCells.SetNumberFormat("General", true);
                                    }

                                    if (!request.HideDateTime && i == 0)
                                    {
                                        rw = refCells.ResizeRange(1, cols);
                                        rw.SetNumberFormat(C.CURRENT_CULTURE_DATE_FORMAT);
                                        if (hasTime)
                                        {
                                            if (request.SeperateDateTime)
                                            {
                                                timeRange = refCells.GetCell(2, 1).ResizeRange(1, cols);
                                                timeRange.SetNumberFormat(GetTimeFormatString());
                                            }
                                            else
                                            {
                                                rw.SetNumberFormat(C.CURRENT_CULTURE_DATETIME_FORMAT);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //H Record these, used by hour and series and one (beldalor sr date hour separate)
                        if (i == 0)
                        {
                            // With slices, refCells is the last slice of the last row, so the
                            // appended end is the table's bottom-right cell.
                            hourlyTableData.ShiftingCells = "";
                            // ShiftingCells starts as "first-cell:" taken from the data start of
                            // the first row written. The end address is appended from the last row.
                            hourlyTableData.ShiftingCells = request.CurrentSheet.GetCell(attributeRange.GetRow() - 1, attributeRange.GetColumn() + headerColumnCount).Address + ":";
                        }
                        else if (i == rowCount - 1)
                        {
                            // Everything after ':' in the last row's address is appended as the
                            // end of the range.
                            hourlyTableData.ShiftingCells += refCells.Address.Split(':')[1];
                        }
                        // SymbolsCount is the table's full row count, which CalculateSummary later
                        // uses to size the statistics block.
                        hourlyTableData.SymbolsCount = rowCount;

                        if (i == rowCount - 1 && showSummary && refCells != null)//insert summary at the end of data
                        {
                            // The column right after the last date is cleared for the table's full
                            // height; the statistics start one column further right.
                            summaryCells = request.CurrentSheet.GetCell(refCells.GetRow() - i, attributeRange.GetColumn() + headerColumnCount + colCount);
                            clearCells = summaryCells.ResizeRange(rowCount, 1);
                            clearCells.ClearContentsFromRange();

                            //H For the second Summary 
                            summaryCells2 = request.CurrentSheet.GetCell(refCells.GetRow() - i, attributeRange.GetColumn() + headerColumnCount + colCount + 1);//+1column for BELDALOR SR, always has 11 ITEM
                            object[,] summaryArr = new object[rowCount, MEMBER_COUNT + 1]; //+data column name string

                            for (int j = 0; j < Summary_Headers.Length; j++)
                            {
                                summaryArr[0, j] = Summary_Headers[j];
                            }
                            if (dataColumnCount != reportBlock.summaryReport.Count)
                            {
                                throw new Exception("Program Error: Summary and relation count do not match");
                            }

                            // The sign statistics lists are cleared and refilled with one entry
                            // per value column, in summary order; RecalculateStatistics later
                            // updates them by column index.
                            hourlyTableData.PctPositiveData.Clear();
                            hourlyTableData.PctNegativeData.Clear();
                            hourlyTableData.AveragePositive.Clear();
                            hourlyTableData.AverageNegative.Clear();

                            for (int j = 1 + timeRowCount; j < rowCount; j++)
                            {
                                ReportSummaryBlock summaryBlock = reportBlock.summaryReport[j - 1 - timeRowCount];

                                int jj = 1;

                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.sum);
                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.avg);
                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.avgPositive);
                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.avgNegative);
                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.pctPositive);
                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.pctNegative);
                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.highest);
                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.lowest);
                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.stdDeviation);
                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.zStat);
                                summaryArr[j, jj++] = GetFilteredValue(summaryBlock.variance);

                                hourlyTableData.PctPositiveData.Add(summaryBlock.pctPositive);
                                hourlyTableData.PctNegativeData.Add(summaryBlock.pctNegative);
                                hourlyTableData.AveragePositive.Add(summaryBlock.avgPositive);
                                hourlyTableData.AverageNegative.Add(summaryBlock.avgNegative);
                            }

                            summaryRange = summaryCells2.ResizeRange(rowCount, MEMBER_COUNT + 1);
                            summaryRange.SetValue2(summaryArr);
                            if (request.ApplyFormat)
                            {
                                summaryRange.ClearFormatsFromRange();
                                summaryRange.SetNumberFormat("General", true);
                            }

                            // ShiftingCells is widened to end at the summary's bottom-right, so a
                            // later shift copies the table and its statistics together.
                            string[] address = hourlyTableData.ShiftingCells.Split(':');
                            string[] address2 = summaryRange.Address.Split(':');
                            if (address.Count() == 2 && address2.Count() == 2)
                            {
                                hourlyTableData.ShiftingCells = address[0] + ":" + address2[1];
                            }

                            // SumOfPositive and the related lists are cleared before they are
                            // refilled, one entry for each value column.
                            hourlyTableData.SumOfPositive.Clear();
                            hourlyTableData.SumOfNegative.Clear();
                            hourlyTableData.NumOfPositive.Clear();
                            hourlyTableData.NumOfNegative.Clear();
                            // CalculateStatistics refills the sums and counts from the same block,
                            // one entry per value column.
                            CalculateStatistics(reportBlock);
                        }
                    }
                    catch (Exception ee)
                    {
                        Helper.LogError(ee);
                        continue;
                    }
                    finally
                    {
                        ForRefEditHelper.MRCO(summaryRange);
                        ForRefEditHelper.MRCO(summaryCells2);
                        ForRefEditHelper.MRCO(clearCells);
                        ForRefEditHelper.MRCO(summaryCells);
                        ForRefEditHelper.MRCO(timeRange);
                        ForRefEditHelper.MRCO(rw);
                        ForRefEditHelper.MRCO(refCells);
                        ForRefEditHelper.MRCO(outputCells);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
                return;
            }
        }

        //H Calculates the positive/negative statistics of each column
        private void CalculateStatistics(ReportBlock reportBlock)
        {
            ForHourlyTableRefresh hourlyTableData = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
            int rowsCount = reportBlock.numRows;
            int colsCount = reportBlock.numCols;
            // Zero counts as positive. Example column [2, -1, NaN, 0]: two positives with sum 2,
            // one negative with sum -1, and the NaN is skipped.
            for (int j = 0; j < colsCount; j++)
            {
                int pc = 0;
                int nc = 0;
                double ps = 0.0;
                double ns = 0.0;
                for (int i = 0; i < rowsCount; i++)
                {
                    double value = reportBlock.values[i * colsCount + j];
                    if (!double.IsNaN(value))
                    {
                        if (value >= 0.0)
                        {
                            pc = pc + 1;
                            ps += value;
                        }
                        else
                        {
                            nc = nc + 1;
                            ns += value;
                        }
                    }
                }
                hourlyTableData.SumOfPositive.Add(ps);
                hourlyTableData.SumOfNegative.Add(ns);
                hourlyTableData.NumOfPositive.Add(pc);
                hourlyTableData.NumOfNegative.Add(nc);
            }
        }

        //H Recalculate for new rows added
        private void RecalculateStatistics(ReportBlock reportBlock, int shiftRows)
        {
            ForHourlyTableRefresh hourlyTableData = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
            int rowsCount = reportBlock.numRows;
            int colsCount = reportBlock.numCols;

            // shiftRows new rows are folded into the stored statistics: descending takes them from
            // the end of the block backwards, ascending from its start. Each non-NaN value updates
            // its column's count and sum, then the averages and percentages are recomputed with
            // NumOfDates as the base.
            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                int shifted = 0;
                int originalIndex = rowsCount - 1;
                while (shiftRows != 0)
                {
                    //for shifted cells
                    DateTime time = reportBlock.rowTimes[originalIndex];
                    int hour = time.Hour;
                    if (!request.AllDaySpecified)
                    {
                        hour -= request.StartTime.Hour;
                    }

                    int ii = 0;
                    // In descending order the columns are walked right to left, and ii is set to
                    // the column j, so each value updates its own column's statistics.
                    for (int j = colsCount - 1; j >= 0; j--)//right to left vs left to right
                    {
                        int index = originalIndex * colsCount + j;
                        ii = j;

                        double value = reportBlock.values[index];
                        if (!double.IsNaN(value))
                        {
                            if (value >= 0.0)
                            {
                                hourlyTableData.NumOfPositive[ii] = hourlyTableData.NumOfPositive[ii] + 1;
                                hourlyTableData.SumOfPositive[ii] += value;
                            }
                            else
                            {
                                hourlyTableData.NumOfNegative[ii] = hourlyTableData.NumOfNegative[ii] + 1;
                                hourlyTableData.SumOfNegative[ii] += value;
                            }

                            hourlyTableData.AverageNegative[ii] = hourlyTableData.SumOfNegative[ii] / hourlyTableData.NumOfNegative[ii];
                            hourlyTableData.AveragePositive[ii] = hourlyTableData.SumOfPositive[ii] / hourlyTableData.NumOfPositive[ii];

                            // Example: NumOfDates 50 and 20 positives give a positive percentage
                            // of 40.
                            hourlyTableData.PctNegativeData[ii] = 100 * hourlyTableData.NumOfNegative[ii] / hourlyTableData.NumOfDates;
                            hourlyTableData.PctPositiveData[ii] = 100 * hourlyTableData.NumOfPositive[ii] / hourlyTableData.NumOfDates;

                            ii++;
                        }
                    }
                    shifted++;
                    shiftRows--;
                    originalIndex--;
                }
            }
            else
            {
                int originalIndex = 0;

                while (shiftRows != 0)
                {
                    //for shifted cells
                    DateTime time = reportBlock.rowTimes[originalIndex];
                    int hour = time.Hour;
                    if (!request.AllDaySpecified)
                    {
                        hour -= request.StartTime.Hour;
                    }

                    for (int j = 0; j < colsCount; j++)
                    {
                        int index = originalIndex * colsCount + j;

                        double value = reportBlock.values[index];
                        if (!double.IsNaN(value))
                        {
                            if (value >= 0.0)
                            {
                                hourlyTableData.NumOfPositive[j] = hourlyTableData.NumOfPositive[j] + 1;
                                hourlyTableData.SumOfPositive[j] += value;
                            }
                            else
                            {
                                hourlyTableData.NumOfNegative[j] = hourlyTableData.NumOfNegative[j] + 1;
                                hourlyTableData.SumOfNegative[j] += value;
                            }

                            hourlyTableData.AverageNegative[j] = hourlyTableData.SumOfNegative[j] / hourlyTableData.NumOfNegative[j];
                            hourlyTableData.AveragePositive[j] = hourlyTableData.SumOfPositive[j] / hourlyTableData.NumOfPositive[j];
                            hourlyTableData.PctNegativeData[j] = 100 * hourlyTableData.NumOfNegative[j] / hourlyTableData.NumOfDates;
                            hourlyTableData.PctPositiveData[j] = 100 * hourlyTableData.NumOfPositive[j] / hourlyTableData.NumOfDates;
                        }
                    }
                    shiftRows--;
                    originalIndex++;
                }
            }
        }

        //H Get the ranges for all the values
        private void CalculateDataValueRanges(Range insertingCell, ReportBlock reportBlock)
        {
            // Rebuilds ValuesAddressCells with one address per value column: NumOfDates cells
            // wide, on consecutive rows from insertingCell, starting HeaderRowCount columns right.
            // A column whose address fails is logged and skipped, so the list can end up shorter.
            ForHourlyTableRefresh hourlyTableData = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];

            hourlyTableData.ValuesAddressCells.Clear();
            for (int i = 0; i < reportBlock.numCols; i++)
            {
                Range tempCells = null;
                Range refRange = null;

                try
                {
                    tempCells = request.CurrentSheet.GetCell(insertingCell.GetRow() + i, insertingCell.GetColumn() + HeaderRowCount);
                    refRange = tempCells.ResizeRange(1, hourlyTableData.NumOfDates);
                    hourlyTableData.ValuesAddressCells.Add(refRange.Address);
                }
                catch (Exception e)
                {
                    Helper.LogError(e);
                    continue;
                }
                finally
                {
                    ForRefEditHelper.MRCO(refRange);
                    ForRefEditHelper.MRCO(tempCells);
                }
            }
        }

        /// <summary>
        /// LIMSR new hourly table case, NOT for 2003. Updates only New's data.
        /// </summary>
        /// <param name="insertingCell"></param>
        /// <param name="reportBlock"></param>
        /// <param name="hasTime"></param>
        /// <param name="timeRowCount"></param>
        private void PlotSR_NonSeasonalTodayOnly(Range insertingCell, ReportBlock reportBlock, bool hasTime, int timeRowCount)
        {
            Range refCells = null;
            Range summaryCells = null;
            Range outputRange = null;
            Range dateRange = null;

            try
            {
                // Here colCount is the number of value columns and rowCount the number of date and
                // time header rows (1 + timeRowCount).
                int colCount = reportBlock.numCols;
                int rowCount = 1 + timeRowCount;

                int rowsCount = reportBlock.numRows;

                ForHourlyTableRefresh hourlyTableData = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
                // The stored date count must be non-zero, and NumOfDates % 24 must not exceed the
                // rows received; otherwise an exception asks for a full refresh, and the catch
                // below logs it.
                if (hourlyTableData.NumOfDates == 0 || hourlyTableData.NumOfDates % 24 > reportBlock.numRows)
                {
                    throw new Exception("Refresh all data is required for one time.");
                }

                int shifted = 0;

                //H If some dates were skipped, remove them. If any more were added.
                if (hourlyTableData.NumOfDates % 24 != reportBlock.numRows)
                {
                    // Example: NumOfDates 50 (50 % 24 = 2), 5 rows received and 1 skipped NaN row
                    // give shifted = 5 - 2 - 1 = 2.
                    shifted = reportBlock.numRows - (hourlyTableData.NumOfDates % 24) - hourlyTableData.SkippedNanRows;

                    if (request.SortOrder == XlSortOrder.xlDescending)//descending order, the recent date is up, need to shift columns to right
                    {
                        // The shift runs before NumOfDates grows, so the copied area is the old
                        // table recorded in ShiftingCells.
                        ShiftCellsRight(hourlyTableData.ShiftingCells, shifted, insertingCell, rowCount);
                    }

                    hourlyTableData.NumOfDates += shifted;
                    // Only the shifted number of rows, taken from the new end, are added into the
                    // sign statistics.
                    RecalculateStatistics(reportBlock, shifted);
                }

                // Descending writes the new values at the first date column; ascending writes them
                // at the right end, HeaderRowCount + NumOfDates - numRows columns right. Example:
                // 4, 52 and 5 rows give 51 columns right.
                if (request.SortOrder == XlSortOrder.xlDescending)
                {
                    summaryCells = request.CurrentSheet.GetCell(insertingCell.GetRow() - rowCount, insertingCell.GetColumn() + HeaderRowCount);
                    refCells = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + HeaderRowCount);
                }
                else
                {
                    int nDates = hourlyTableData.NumOfDates;
                    summaryCells = request.CurrentSheet.GetCell(insertingCell.GetRow() - rowCount, insertingCell.GetColumn() + HeaderRowCount + nDates - reportBlock.numRows);
                    refCells = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + HeaderRowCount + nDates - reportBlock.numRows);
                }

                // The value ranges are rebuilt after NumOfDates is updated, so the summary
                // formulas cover the enlarged table.
                CalculateDataValueRanges(insertingCell, reportBlock);

                object[,] refArr = new object[rowCount, reportBlock.numRows];
                if (!request.HideDateTime)
                {
                    if (hasTime && reportBlock.rowTimes.Count != reportBlock.rowDates.Count)
                    {
                        throw new Exception("Report dates and times do not match");
                    }

                    for (int i = 0; i < rowsCount; i++)
                    {
                        int dtNewIndex = i;
                        if (request.SortOrder == XlSortOrder.xlDescending)
                        {
                            dtNewIndex = rowsCount - 1 - i;
                        }

                        DateTime newDate = reportBlock.rowDates[dtNewIndex];
                        if (hasTime)
                        {
                            DateTime tmp = reportBlock.rowTimes[dtNewIndex];
                            if (request.SeperateDateTime)
                            {
                                refArr[1, i] = GetTimeValue(tmp);
                            }
                            else
                            {
                                DateTime newTime = newDate.AddHours(tmp.Hour);
                                newTime = newTime.AddMinutes(tmp.Minute);
                                newTime = newTime.AddSeconds(tmp.Second);
                                newDate = newTime.AddMilliseconds(tmp.Millisecond);
                            }
                        }

                        refArr[0, i] = newDate.ToOADate();
                    }
                }

                // The date header goes rowCount rows above insertingCell; the date-time format is
                // set before the numbers are written.
                dateRange = summaryCells.ResizeRange(rowCount, reportBlock.numRows);
                if (request.ApplyFormat)
                {
                    dateRange.SetNumberFormat(C.CURRENT_CULTURE_DATETIME_FORMAT);
                }
                dateRange.SetValue2(refArr);

                object[,] refArr2 = new object[reportBlock.numCols, reportBlock.numRows];

                // Descending fills refArr2 from the last block row to the first, so the newest row
                // lands in the first column.
                if (request.SortOrder == XlSortOrder.xlDescending)
                {
                    int jj = 0;
                    for (int i = reportBlock.numRows - 1; i >= 0; i--)
                    {
                        DateTime tmp = reportBlock.rowTimes[i];
                        int hour = tmp.Hour;
                        if (!request.AllDaySpecified)
                        {
                            hour -= request.StartTime.Hour;
                        }

                        for (int j = colCount - 1; j >= 0; j--)
                        {
                            int index = i * colCount + j;
                            double value = reportBlock.values[index];
                            refArr2[j, jj] = GetValString(value);
                        }
                        jj++;
                    }
                }
                else
                {
                    for (int i = 0; i < reportBlock.numRows; i++)
                    {
                        DateTime tmp = reportBlock.rowTimes[i];
                        int hour = tmp.Hour;
                        if (!request.AllDaySpecified)
                        {
                            hour -= request.StartTime.Hour;
                        }
                        for (int j = 0; j < colCount; j++)
                        {
                            int index = i * colCount + j;
                            double value = reportBlock.values[index];
                            refArr2[j, i] = GetValString(value);
                        }
                    }
                }

                outputRange = refCells.ResizeRange(colCount, reportBlock.numRows);
                outputRange.SetValue2(refArr2);
                if (request.ApplyFormat)
                {
                    outputRange.SetNumberFormat("General", true);
                }

                if (request.EnableSummaryStats)
                {
                    // The statistics are rewritten as formulas over the updated value ranges.
                    CalculateSummary(insertingCell, rowCount, timeRowCount);
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
                return;
            }
            finally
            {
                ForRefEditHelper.MRCO(outputRange);
                ForRefEditHelper.MRCO(refCells);
                ForRefEditHelper.MRCO(dateRange);
                ForRefEditHelper.MRCO(summaryCells);
            }
        }

        /// <summary>
        /// Rewrites the statistics beside the table. Sum, average, max, min, standard deviation,
        /// z-stat and variance become worksheet formulas over each value row's range from
        /// ValuesAddressCells. The positive and negative averages and percentages come from the
        /// stored lists. dateColCount is the number of header rows above insertingCell.
        /// </summary>
        private void CalculateSummary(Range insertingCell, int dateColCount, int timeColumnCount)
        {
            Range summaryStartCell = null;
            Range clearStartCell = null;
            Range summaryCells = null;
            Range summaryRange = null;

            try
            {
                ForHourlyTableRefresh hourlyTableData = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];

                if (request.SortOrder == XlSortOrder.xlAscending)
                {
                    // Ascending tables grow to the right, so the column just past the last date is
                    // cleared for SymbolsCount rows.
                    clearStartCell = request.CurrentSheet.GetCell(insertingCell.GetRow() - dateColCount, insertingCell.GetColumn() + HeaderRowCount + hourlyTableData.NumOfDates);
                    summaryCells = clearStartCell.ResizeRange(hourlyTableData.SymbolsCount, 1);
                    summaryCells.ClearContentsFromRange();
                }

                // The statistics start one column past that cleared column, HeaderRowCount +
                // NumOfDates + 1 columns right.
                summaryStartCell = request.CurrentSheet.GetCell(insertingCell.GetRow() - dateColCount, insertingCell.GetColumn() + HeaderRowCount + hourlyTableData.NumOfDates + 1);

                object[,] refArr = new object[hourlyTableData.SymbolsCount, MEMBER_COUNT + 1];
                for (int i = 0; i < Summary_Headers.Length; i++)
                {
                    refArr[0, i] = Summary_Headers[i];
                }
                // Formula rows start after the date and time rows; row i uses address and list
                // entry i - 1.
                for (int i = 1 + timeColumnCount; i < hourlyTableData.SymbolsCount; i++)
                {
                    int jj = 1;

                    refArr[i, jj++] = string.Format("=SUM({0})", hourlyTableData.ValuesAddressCells[i - 1]);
                    refArr[i, jj++] = string.Format("=AVERAGE({0})", hourlyTableData.ValuesAddressCells[i - 1]);
                    refArr[i, jj++] = GetFilteredValue(hourlyTableData.AveragePositive[i - 1]);
                    refArr[i, jj++] = GetFilteredValue(hourlyTableData.AverageNegative[i - 1]);
                    refArr[i, jj++] = GetFilteredValue(hourlyTableData.PctPositiveData[i - 1]);
                    refArr[i, jj++] = GetFilteredValue(hourlyTableData.PctNegativeData[i - 1]);
                    refArr[i, jj++] = string.Format("=MAX({0})", hourlyTableData.ValuesAddressCells[i - 1]);
                    refArr[i, jj++] = string.Format("=MIN({0})", hourlyTableData.ValuesAddressCells[i - 1]);
                    refArr[i, jj++] = string.Format("=STDEV({0})", hourlyTableData.ValuesAddressCells[i - 1]);
                    // The z-stat column is the AVERAGE of the range divided by its STDEV.
                    refArr[i, jj++] = string.Format("=AVERAGE({0})/STDEV({0})", hourlyTableData.ValuesAddressCells[i - 1]);
                    refArr[i, jj++] = string.Format("=Var({0})", hourlyTableData.ValuesAddressCells[i - 1]);
                }

                summaryRange = summaryStartCell.ResizeRange(hourlyTableData.SymbolsCount, MEMBER_COUNT + 1);
                summaryRange.SetValue2(refArr);

                if (request.ApplyFormat)
                {
                    summaryRange.ClearFormatsFromRange();
                    summaryRange.SetNumberFormat("General", true);
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
                return;
            }
            finally
            {
                ForRefEditHelper.MRCO(summaryCells);
                ForRefEditHelper.MRCO(clearStartCell);
                ForRefEditHelper.MRCO(summaryRange);
                ForRefEditHelper.MRCO(summaryStartCell);
            }
        }

        //H Copies the existing table and pastes it shifted to the right
        private void ShiftCellsRight(string address, int shiftRows, Range insertingCell, int dateColCount)
        {
            Range insertRange = null;

            try
            {
                // Copies the recorded area in ShiftingCells and pastes all of it (values, formats
                // and formulas) starting HeaderRowCount + shiftRows columns right. Any failure is
                // logged and ignored, and the caller carries on.
                request.CurrentSheet.Range(address).Copy();

                // The paste target row is dateColCount rows above insertingCell.
                insertRange = request.CurrentSheet.GetCell(insertingCell.GetRow() - dateColCount, insertingCell.GetColumn() + HeaderRowCount + shiftRows);
                insertRange.PasteSpecial(XlPasteType.xlPasteAll, XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }
            catch (Exception e)
            {
                Helper.LogError(e);
                return;
            }
            finally
            {
                ForRefEditHelper.MRCO(insertRange);
            }
        }

        /// <summary>
        /// Seasonal SR stacks one group of rows per year under a shared date header, like the FX
        /// seasonal plot. With OnlyNeedFetchToday the labels, the date header and NumOfDates are
        /// left as they are, and only values and statistics are rewritten, shifted by
        /// skippingBegining columns. Errors are logged and rethrown, and the finally releases every
        /// range.
        /// </summary>
        private void PlotSR_SeasonalByDate()
        {
            Range insertingCell = null;
            Range outputHeaderColumns = null;//also for SR, get attribute names;
            Range offsetColumnRange = null;
            Range offsetColumnCell = null;
            Range outputHeaderColumns2 = null;
            Range autoFitRange = null;
            Range symbolCell = null;
            Range symbolRange = null;
            Range dateCell = null;
            Range dateRange = null;
            Range timeStampRange = null;
            Range hourlyData = null;
            Range refCells = null;
            Range summaryHeaderCell = null;
            Range summaryHeaderRange = null;
            Range summaryCells = null;
            Range summaryCells2 = null;

            try
            {

                if (request.ReverseSeasonal)
                {
                    // The in-place reversal works as in the FX seasonal plot: with the backwards
                    // loop, the first report in the original order plots first.
                    response.reports.Reverse();
                }

                int year = SeasonalDisplayYear;

                // Time presence and the time row count come from the first block of
                // response.report and are used for every group.
                ReportBlock reportBlock = response.report.reportBlocks[0];

                bool hasTime = reportBlock.rowTimes.Count > 0;
                int timeColumnCount = GetTimeColumnCount(reportBlock);

                List<DateTimeForPlot> dtListForPlot = FigureOutDateTimeList();
                int dtListForPlotCount = dtListForPlot.Count;

                // The first group starts one date row plus the time rows below the formula cell,
                // shifted by the offsets.
                insertingCell = request.CurrentSheet.GetCell(request.FormulaCell.GetRow() + 1 + timeColumnCount + OffsetRow, request.FormulaCell.GetColumn() + OffsetCol);

                bool once = false;
                bool once2 = false;

                if (!request.CompactPlot && !request.OnlyNeedFetchToday)//maybe has some old data left, press F9 may need it
                {
                    // Clears a (timeColumnCount + 1) x 2 block on the date rows, ending just
                    // before the first date column.
                    Range clearRange = request.CurrentSheet.GetCell(insertingCell.GetRow() - 1 - timeColumnCount, insertingCell.GetColumn() + HeaderRowCount - 2);
                    clearRange.ResizeRange(timeColumnCount + 1, 2).ClearContentsFromRange();
                }

                for (int i = response.reports.Count - 1; i >= 0; i--)//reverse plotting direciton
                {
                    Report report = response.reports[i];
                    for (int j = report.reportBlocks.Count - 1; j >= 0; j--)//reverse plotting direciton
                    {
                        ReportBlock block = report.reportBlocks[j];
                        if (IsOffice2003)//check range for Excel 2003!!!
                        {
                            if (insertingCell == null)
                            {
                                throw new Exception("Insert cells not found");
                            }
                            if (insertingCell.GetColumn() + block.numCols > EXCEL2003_COLUMNLIMIT)//if exceed 255 limit
                            {
                                throw new Exception("Report plotting error caused by Excel 2003 column limit of 255");
                            }
                        }
                        // headerRowCount here counts the block's attribute rows, while
                        // HeaderRowCount is the label-column count.
                        int headerRowCount = block.numAttributes;
                        outputHeaderColumns = insertingCell.ResizeRange(headerRowCount, HeaderRowCount);

                        //headers
                        if (!request.OnlyNeedFetchToday)
                        {
                            // HeaderRowCount is 2 only when ShowHeader is off, so the writes to
                            // label columns 2 and 3 below stay inside refArr.
                            object[,] refArr = new object[headerRowCount, HeaderRowCount];
                            for (int k = 0; k < block.attributeHeadings.Count; k++)
                            {
                                RelInfoComplete attributesOnly = GetRelInfo(k, block);

                                if (attributesOnly != null)
                                {
                                    refArr[k, 0] = attributesOnly.Name;
                                    refArr[k, 1] = attributesOnly.RelParams.ToString();

                                    if (request.ShowHeader)
                                    {
                                        refArr[k, 2] = attributesOnly.Desc;
                                        // The caption in the fourth label column combines the
                                        // name, the column name and this group's year.
                                        refArr[k, 3] = attributesOnly.Name + " - " + attributesOnly.RelParams.ColumnName + " " + year.ToString();
                                    }
                                }
                            }
                            outputHeaderColumns.SetValue2(refArr);
                            if (request.IsAutoFit && request.ShowHeader)
                            {
                                outputHeaderColumns2 = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 3);
                                autoFitRange = outputHeaderColumns2.ResizeRange(headerRowCount, 1);
                                autoFitRange.ColumnsAutofit();
                                request.FormulaCell.ColumnsAutofit();
                            }

                            //first time
                            if (!once)
                            {
                                once = true;
                                symbolCell = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn());
                                symbolRange = symbolCell.ResizeRange(headerRowCount, 1);
                                request.OffsetSymbolREF = symbolRange.GetAddress();

                                offsetColumnCell = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + 1);
                                offsetColumnRange = offsetColumnCell.ResizeRange(headerRowCount, 1);
                                request.OffsetColumnREF = offsetColumnRange.GetAddress();
                            }
                        }

                        int colCount = block.numRows;
                        int rowCount = block.numCols;

                        ForHourlyTableRefresh hourlyTableData = Helper.DictHourlyTableFormula[request.EffectiveFormulaString];
                        int skippingBegining = 0; //just get recent data
                        if (!request.OnlyNeedFetchToday)
                        {
                            // On a full plot, NumOfDates is set from the row count of
                            // response.report's first block for every group.
                            hourlyTableData.NumOfDates = reportBlock.numRows;

                            // The date header is written once, for the first group, and only when
                            // dates are shown.
                            if (!once2 && !request.HideDateTime)
                            {
                                if (hasTime && block.rowTimes.Count != block.rowDates.Count)
                                {
                                    throw new Exception("Report dates and times do not match");
                                }
                                object[,] refArr = new object[timeColumnCount + 1, dtListForPlotCount];
                                for (int k = 0; k < dtListForPlotCount; k++)
                                {
                                    DateTimeForPlot dtPlot = dtListForPlot[k];
                                    DateTime newDate = dtPlot.RowDate;
                                    if (hasTime)
                                    {
                                        DateTime tmp = dtPlot.RowTime;
                                        if (request.SeperateDateTime)
                                        {
                                            refArr[1, k] = GetTimeValue(tmp);
                                        }
                                        else
                                        {
                                            DateTime newTime = newDate.AddHours(tmp.Hour);
                                            newTime = newTime.AddMinutes(tmp.Minute);
                                            newTime = newTime.AddSeconds(tmp.Second);
                                            newDate = newTime.AddMilliseconds(tmp.Millisecond);
                                        }
                                    }
                                    refArr[0, k] = newDate.ToOADate();
                                }

                                dateCell = request.CurrentSheet.GetCell(insertingCell.GetRow() - 1 - timeColumnCount, insertingCell.GetColumn() + HeaderRowCount);
                                dateRange = dateCell.ResizeRange(timeColumnCount + 1, dtListForPlotCount);
                                dateRange.SetValue2(refArr);
                                if (request.ApplyFormat)
                                {
                                    dateRange.SetNumberFormat(C.SEASONAL_DATE_FORMAT);
                                    if (hasTime)
                                    {
                                        if (request.SeperateDateTime)
                                        {
                                            // The time row is row 2, taken across, the same as
                                            // the FX seasonal plot.
                                            timeStampRange = dateRange.GetCell(2, 1).ResizeRange(1, dtListForPlotCount);
                                            timeStampRange.SetNumberFormat(GetTimeFormatString());
                                        }
                                        else
                                        {
                                            dateRange.SetNumberFormat(C.SEASONAL_DATE_TIME_FORMAT);
                                        }
                                    }
                                }
                            }

                            if (!once2)
                            {
                                once2 = true;
                                if (request.EnableSummaryStats)
                                {
                                    summaryHeaderCell = request.CurrentSheet.GetCell(insertingCell.GetRow() - 1 - timeColumnCount, insertingCell.GetColumn() + HeaderRowCount + dtListForPlotCount);
                                    summaryHeaderRange = summaryHeaderCell.ResizeRange(1, MEMBER_COUNT);
                                    // Summary_Headers is written directly as a one-dimensional
                                    // array into a 1 x MEMBER_COUNT row.
                                    summaryHeaderRange.SetValue2(Summary_Headers);
                                }
                            }
                        }
                        else if (hasTime)
                        {
                            //something has been skipped
                            skippingBegining = hourlyTableData.NumOfDates - dtListForPlotCount;
                        }

                        //hourlyData
                        if (request.SortOrder == XlSortOrder.xlAscending)
                        {
                            // Ascending today-only refreshes start skippingBegining columns right:
                            // the stored NumOfDates minus the slots received now, so 60 stored and
                            // 5 received give 55. Descending starts at the first date column.
                            hourlyData = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + HeaderRowCount + skippingBegining);
                        }
                        else
                        {
                            hourlyData = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + HeaderRowCount);
                        }

                        object[,] refArrSub = new object[rowCount, dtListForPlotCount];

                        for (int k = 0; k < colCount; k++)
                        {
                            DateTimeForPlot currentRowDt = new DateTimeForPlot();
                            currentRowDt.RowDate = block.rowDates[k];
                            if (hasTime)
                            {
                                currentRowDt.RowTime = block.rowTimes[k];
                            }

                            // A block row whose date and time find no slot in the shared list is
                            // left out.
                            int insertIdx = dtListForPlot.IndexOf(currentRowDt);
                            if (insertIdx >= 0)
                            {
                                for (int l = 0; l < rowCount; l++)
                                {
                                    double dataValue = block.values[k * rowCount + l];
                                    refArrSub[l, insertIdx] = GetValString(dataValue);
                                }
                            }
                        }

                        FillFeb29IfNeeded(dtListForPlot, block, ref refArrSub);

                        refCells = hourlyData.ResizeRange(rowCount, dtListForPlotCount);
                        refCells.SetValue2(refArrSub);
                        if (request.ApplyFormat)
                        {
                            refCells.SetHorizontalAlignment(XlHAlign.xlHAlignRight, true);
                            refCells.SetNumberFormat("General", true);
                        }

                        if (request.EnableSummaryStats && block.summaryReport.Count > 0)
                        {
                            // The statistics follow the last slot, also shifted by
                            // skippingBegining.
                            summaryCells = request.CurrentSheet.GetCell(insertingCell.GetRow(), insertingCell.GetColumn() + HeaderRowCount + dtListForPlotCount + skippingBegining);

                            object[,] summaryArr = new object[rowCount, MEMBER_COUNT];
                            if (rowCount != block.summaryReport.Count)
                            {
                                throw new Exception("Program Error: Summary and column count do not match");
                            }

                            // The formula's stored statistics are recalculated through Helper
                            // before the block's summary values are written; which helper runs
                            // depends on whether this is a today-only refresh with times.
                            if (request.OnlyNeedFetchToday && hasTime)
                            {
                                //update recent days
                                Helper.ReCalculateStatisticsForTodayOnly(block, request.EffectiveFormulaString);
                            }
                            else
                            {
                                Helper.CalculateStatisticsForAll(block, request.EffectiveFormulaString);
                            }

                            for (int k = 0; k < rowCount; k++)
                            {
                                ReportSummaryBlock summaryBlock = block.summaryReport[k];
                                int kk = 1;

                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.sum);
                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.avg);
                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.avgPositive);
                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.avgNegative);
                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.pctPositive);
                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.pctNegative);
                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.highest);
                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.lowest);
                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.stdDeviation);
                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.zStat);
                                summaryArr[k, kk++] = GetFilteredValue(summaryBlock.variance);
                            }

                            summaryCells2 = summaryCells.ResizeRange(rowCount, MEMBER_COUNT);
                            summaryCells2.SetValue2(summaryArr);
                            if (request.ApplyFormat)
                            {
                                summaryCells2.SetNumberFormat("General", true);
                            }
                        }

                        // The next group starts rowCount rows lower, and the year label moves by
                        // one, up when ReverseSeasonal is set and down otherwise.
                        insertingCell = request.CurrentSheet.GetCell(insertingCell.GetRow() + rowCount, insertingCell.GetColumn());
                        if (request.ReverseSeasonal)
                        {
                            year++;
                        }
                        else
                        {
                            year--;
                        }
                    }
                }



                return;
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                throw;
            }
            finally
            {
                ForRefEditHelper.MRCO(summaryCells2);
                ForRefEditHelper.MRCO(summaryCells);
                ForRefEditHelper.MRCO(summaryHeaderRange);
                ForRefEditHelper.MRCO(summaryHeaderCell);
                ForRefEditHelper.MRCO(refCells);
                ForRefEditHelper.MRCO(hourlyData);
                ForRefEditHelper.MRCO(timeStampRange);
                ForRefEditHelper.MRCO(dateRange);
                ForRefEditHelper.MRCO(dateCell);
                ForRefEditHelper.MRCO(offsetColumnRange);
                ForRefEditHelper.MRCO(offsetColumnCell);
                ForRefEditHelper.MRCO(symbolRange);
                ForRefEditHelper.MRCO(symbolCell);
                ForRefEditHelper.MRCO(autoFitRange);
                ForRefEditHelper.MRCO(outputHeaderColumns2);
                ForRefEditHelper.MRCO(outputHeaderColumns);
                ForRefEditHelper.MRCO(insertingCell);
            }
        }
    }
}
