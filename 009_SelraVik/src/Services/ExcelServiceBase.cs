/*
 * Writes two-dimensional time-series arrays into an Excel worksheet through NetOffice and adds
 * formatting around them. PlotDataToSpreadsheet is the entry point. When the series has offset
 * data, it uses RearangeDataArray to split off the leading date row or column and writes that part
 * separately. PlotData then writes number formats and values, in 8000-row or 8000-column slices
 * for large blocks, autofits column widths and can call PlotStatsInfo. PlotStatsInfo adds AVERAGE,
 * MAX, MIN and STDEV.P formulas beside or below the block, skipping the columns that SkipShowStats
 * marks as metadata. All members are static, so ExcelApp and the list and string fields are one
 * copy shared by every derived service.
 */
using NetOffice.ExcelApi;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Utilities;
using ExcelAddIn.Utils;

using MIMICShared;
using SelraVik.Class;

namespace SelraVik.Services
{
    /// <summary>
    /// Holds only static members. Derived services call its protected helpers, and its static
    /// fields hold one shared state for all of them.
    /// </summary>
    public class ExcelServiceBase
    {
        #region DataMember
        protected const int HoursPerDay = 24;
        /// <summary>
        /// Static and not readonly, so an assignment from any derived class changes it for every
        /// caller.
        /// </summary>
        protected static int _numOfRowsFromDataToFormulaCell = 3;
        // <--- splits a line to protect from comma inside a value like "company name, inc"
        protected static readonly Regex LineSplit = new Regex(@"(?:^|,)(""(?:[^""]+|"""")*""|[^,]*)",
            RegexOptions.Compiled);

        /// <summary>
        /// Readonly binds only the reference. The list's contents are one static instance shared
        /// across all callers, so entries stay until someone clears them.
        /// </summary>
        protected static readonly List<string> LineValueList = new List<string>();

        /// <summary>
        /// Labels written instead of formulas at index 0 of the stats strip; see
        /// SetStatsRangeValue.
        /// </summary>
        private static readonly string TITLE_AVERAGE = "Average:";
        private static readonly string TITLE_MAX = "Max:";
        private static readonly string TITLE_MIN = "Min:";
        private static readonly string TITLE_STDEV = "Std.Dev:";

        /// <summary>
        /// Excel worksheet function names that SetStatsRangeValue joins into formulas. STDEV.P is
        /// the population standard deviation, which divides by n rather than n-1.
        /// </summary>
        private static readonly string Formula_AVERAGE = "AVERAGE";
        private static readonly string Formula_MAX = "MAX";
        private static readonly string Formula_MIN = "MIN";
        private static readonly string Formula_STDEV = "STDEV.P";

        protected static string _currentValue;
        #endregion DataMember

        #region Property

        /// <summary>
        /// Static, so a single Excel application reference is shared by every derived service.
        /// </summary>
        public static NetOffice.ExcelApi.Application ExcelApp { get; set; }
        #endregion

        #region Method
        /// <summary>
        /// Removes any existing comments from the range first, so a null or empty comment leaves
        /// the range with no comment.
        /// </summary>
        protected static void SetRangeComment( Range range, string comment )
        {
            ExcelApiExtensions.ClearCommentsFromRange( range );
            if ( !string.IsNullOrEmpty( comment ) )
            {
                ExcelApiExtensions.AddCommentToRange( range, comment, false, false );
            }
        }

        /// <summary>
        /// Splits the leading date row or column off a data block. Horizontal: column 0 goes to the
        /// n by 1 dateArray and columns 1..m-1 shift left into newDataArray. Vertical: row 0 goes
        /// to the 1 by m dateArray and rows 1..n-1 shift up. For example, a vertical 3 by 4 block
        /// gives a 1 by 4 date row and a 2 by 4 data block. The caller must allocate all four
        /// targets at these sizes, and the format arrays split the same way.
        /// </summary>
        protected static void RearangeDataArray( MpTimeSeries timeseries,
            object[ , ] data, object[ , ] numberFormatArray,
            ref object[ , ] dateArray, ref object[ , ] newDataArray,
            ref object[ , ] dateNumberFormatArray, ref object[ , ] newDataNumberFormatArray )
        {
            var timeseriesPlotHorizontal = timeseries.PlotHorizontal;
            if ( timeseriesPlotHorizontal )
            {
                for ( var i = 0; i < data.GetUpperBound( 0 ) + 1; i++ )
                {
                    // Runs once: in the horizontal layout only column 0 holds dates.
                    for ( var j = 0; j < 1; j++ )
                    {
                        dateArray[ i, j ] = data[ i, j ];
                        dateNumberFormatArray[ i, j ] = numberFormatArray[ i, j ];
                    }
                }
                for ( var i = 0; i < data.GetUpperBound( 0 ) + 1; i++ )
                {
                    for ( var j = 1; j < data.GetUpperBound( 1 ) + 1; j++ )
                    {
                        newDataArray[ i, j - 1 ] = data[ i, j ];
                        newDataNumberFormatArray[ i, j - 1 ] = numberFormatArray[ i, j ];
                    }
                }
            }
            else
            {
                // Runs once over row 0, the date row in the vertical layout.
                for ( var i = 0; i < 1; i++ )
                {
                    for ( var j = 0; j < data.GetUpperBound( 1 ) + 1; j++ )
                    {
                        dateArray[ i, j ] = data[ i, j ];
                        dateNumberFormatArray[ i, j ] = numberFormatArray[ i, j ];
                    }
                }
                for ( var i = 1; i < data.GetUpperBound( 0 ) + 1; i++ )
                {
                    for ( var j = 0; j < data.GetUpperBound( 1 ) + 1; j++ )
                    {
                        newDataArray[ i - 1, j ] = data[ i, j ];
                        newDataNumberFormatArray[ i - 1, j ] = numberFormatArray[ i, j ];
                    }
                }
            }
        }

        /// <summary>
        /// Writes to the block whose top-left cell is (dataInfoRow, dataInfoCol), setting number
        /// formats before values on every path, then autofits. Statistics are added only when both
        /// plotStats and timeseries.ShowStats are true.
        /// </summary>
        protected static void PlotData( Worksheet sheet, object[ , ] dataArray, object[ , ] numberFormatArray, int dataInfoRow, int dataInfoCol, MpTimeSeries timeseries, bool plotStats, 
            List<string> grossColsMetaCols )
        {
            Range rangeStart = sheet.GetCell( dataInfoRow, dataInfoCol );
            var numRows = dataArray.GetUpperBound( 0 ) + 1;
            var numCols = dataArray.GetUpperBound( 1 ) + 1;
            Range rangeData = rangeStart.ResizeRange( numRows, numCols );

            // 1048576 rows and 16384 columns are the Excel worksheet limits; these checks throw
            // before any cell is written.
            if ( numRows + dataInfoRow > 1048576 )
            {
                throw new ApplicationException(
                    "Attempting to plot more than 1048576 rows, which is beyond Excel's limitation." );
            }

            if ( numCols + dataInfoCol > 16384 )
            {
                throw new ApplicationException(
                    "Attempting to plot more than 16384 columns, which is beyond Excel's limitation." );
            }

            // Large blocks are written in slices of at most 8000 rows, each copied into temporary
            // arrays; for example, 20000 rows go out as 8000, 8000 and 4000 rows at offsets 0,
            // 8000 and 16000. Rows take precedence, so a block over 8000 in both directions is
            // sliced by rows only.
            if ( numRows > 8000 ) // Real maximum rows may be 16350 + 1 but chose round number to break data to multiple chunks
            {
                for ( int i = 0; i < numRows; )
                {
                    int numRowsData = Math.Min( 8000, numRows - i );
                    Range rangeData_Partial = sheet.GetCell( i + dataInfoRow, dataInfoCol );
                    Range rangeHugeData = rangeData_Partial.ResizeRange(numRowsData, numCols);
                    object[,] numberFormatArray_Partial = new object[numRowsData, numCols];
                    Copy2DArrayPart( numberFormatArray, i, numRowsData, 0, numCols, ref numberFormatArray_Partial );
                    rangeHugeData.SetNumberFormat( numberFormatArray_Partial, false );
                    object[,] dataArray_Partial = new object[numRowsData, numCols];
                    Copy2DArrayPart( dataArray, i, numRowsData, 0, numCols, ref dataArray_Partial );
                    rangeHugeData.SetValue2( dataArray_Partial );
                    // The index advances inside the body because the last slice can be shorter
                    // than 8000.
                    i += numRowsData;
                    rangeHugeData.Dispose();
                    rangeData_Partial.Dispose();
                }
            }
            else if ( numCols > 8000 ) // Real maximum cols maybe 16384 but chose round number to break data to multiple chunks
            {
                for ( int j = 0; j < numCols; )
                {
                    int numColsData = Math.Min( 8000, numCols - j );
                    Range rangeData_Partial = sheet.GetCell( dataInfoRow, j + dataInfoCol );
                    Range rangeHugeData = rangeData_Partial.ResizeRange(numRows, numColsData);
                    object[,] numberFormatArray_Partial = new object[numRows, numColsData];
                    Copy2DArrayPart( numberFormatArray, 0, numRows, j, numColsData, ref numberFormatArray_Partial );
                    rangeHugeData.SetNumberFormat( numberFormatArray_Partial, false );
                    object[,] dataArray_Partial = new object[numRows, numColsData];
                    Copy2DArrayPart( dataArray, 0, numRows, j, numColsData, ref dataArray_Partial );
                    rangeHugeData.SetValue2( dataArray_Partial );
                    j += numColsData;
                    rangeHugeData.Dispose();
                    rangeData_Partial.Dispose();
                }
            }
            else
            {
                // Blocks within 8000 in both directions are written with one format call and one
                // value call.
                rangeData.SetNumberFormat( numberFormatArray, false );
                rangeData.SetValue2( dataArray );
            }
            // Autofit gets the full, unsliced size, so it runs once for the whole block.
            AutoFitDataRange( sheet, dataInfoRow, dataInfoCol, timeseries, numRows, numCols );
            rangeData.Dispose();
            rangeStart.Dispose();

            // PlotDataToSpreadsheet passes false here for the date row or column, so only the
            // value block can get stats.
            if ( plotStats && timeseries.ShowStats )
            {
                PlotStatsInfo( sheet, dataArray, dataInfoRow, dataInfoCol,
                    timeseries.PlotHorizontal, timeseries.OffsetDataSpecified, timeseries.DateHourCross,
                    timeseries.SeparateDateTime, timeseries.DecimalPrecision, timeseries.SeasonalAnalysisChecked,
                    grossColsMetaCols );
            }
        }

        // Fit the column width, so text it is not scrunched up.
        private static void AutoFitDataRange( Worksheet sheet, int dataInfoRow, int dataInfoCol,
            MpTimeSeries timeseries, int numRows, int numCols )
        {
            // AutoFit Row/Column Sizes - by default "On" ( as MOA's FormatPlotControl.AutoFit property default value is true ),
            // unless user changes this by calling MMM_SetGridOptions routine ( xAutoFit parameter value = false )
            if ( !timeseries.AutoFit ) return;

            // Moves the start past the first row (vertical) or first column (horizontal), leaving
            // that header or date line out of the autofit.
            if ( !timeseries.PlotHorizontal )
                { dataInfoRow++; } 
            else 
                { dataInfoCol++; }

            // Without offset data the header is still inside the block, so the count drops by one
            // and the range keeps the same end cell; for example, vertical at row 5 with 10 rows
            // fits rows 6 to 14. With offset data only the start moves and the size is kept.
            if ( !timeseries.OffsetDataSpecified )
                {
                if ( !timeseries.PlotHorizontal ) 
                    numRows--; 
                else 
                    numCols--;
                }

            Range rangeResized = sheet.GetCell( dataInfoRow, dataInfoCol ).ResizeRange(numRows, numCols);
            // Only column widths are autofitted, in both orientations.
            rangeResized.ColumnsAutofit(); 
            rangeResized.Dispose();
        }

        /// <summary>
        /// Writes a four-cell statistics strip for each data row (horizontal) or column (vertical).
        /// Every exception, including the limit checks below, is caught and logged. A failure here
        /// therefore never reaches PlotData's caller, though cells already written stay.
        /// </summary>
        private static void PlotStatsInfo( Worksheet sheet, object[ , ] dataArray, int dataInfoRow, int dataInfoCol, 
            bool plotHorizontal, bool offsetDataSpecified, bool dateHourCross, bool separateDateTime, int decimalPrecision,
            bool seasonalAnalysis, List<string> grossColsMetaCols )
        {
            try
            {
                var numRows = dataArray.GetUpperBound( 0 ) + 1;
                var numCols = dataArray.GetUpperBound( 1 ) + 1;
                // plot the statistics data right below the plot, if horiztal, at the farther right of the plot
                if (plotHorizontal)
                {
                    // grossColsMetaCols ( num of gross cols * num of fields ) should be equal to num of rows
                    if ( grossColsMetaCols.Count != numRows - 1 && !dateHourCross && separateDateTime && grossColsMetaCols.Count != numRows - 2
                        && (dateHourCross && ( numRows - 1 ) % grossColsMetaCols.Count != 0 ) )
                        return;
                    // The horizontal column check adds 4 for the stats columns placed to the
                    // right.
                    if ( numRows + dataInfoRow > 1048576 )
                    {
                        throw new ApplicationException(
                            "Attempting to plot more than 1048576 rows, which is beyond Excel's limitation." );
                    }
                    if ( numCols + dataInfoCol + 4 > 16384 )
                    {
                        throw new ApplicationException(
                            "Attempting to plot more than 16384 columns, which is beyond Excel's limitation." );
                    }
                    // General format is applied to a numRows by 4 block starting in the first
                    // column past the data. The stats cells themselves start one column further,
                    // at dataInfoCol + numCols + 1.
                    Range rangeStats1 = sheet.GetCell( dataInfoRow, dataInfoCol + numCols ); // two cols on the right of last col of plot
                    Range rangeStats2 = rangeStats1.ResizeRange(numRows, 4);
                    rangeStats2.SetNumberFormat("General", true);
                    // Running counter updated by SkipShowStats. It must start at 0 and see indexes
                    // in increasing order for the metadata mapping to line up.
                    int idxCols = 0;
                    for ( int i = 0; i < numRows; i++ ) // rows
                    {
                        if ( SkipShowStats( numRows, i, ref idxCols, grossColsMetaCols, separateDateTime, dateHourCross, seasonalAnalysis ) )
                            continue;

                        // values setting
                        var row = dataInfoRow + i;
                        var col = dataInfoCol + numCols + 1;

                        //Statistic range address setting
                        Range rangeAverage = sheet.GetCell(row, col);
                        Range rangeMax = sheet.GetCell(row, col+1);
                        Range rangeMin = sheet.GetCell(row, col+2);
                        Range rangeSTD = sheet.GetCell(row, col+3);

                        //Statistic Column Blank and range
                        Range referredRangePos = null;
                        Range referredRange = null;

                        //Reset value format with column
                        var colPos = dataInfoRow + i;
                        var rowPos = dataInfoCol;
                        var rows = 1;//row cal
                        var cols = numCols;

                        if (!offsetDataSpecified)//if single data hname.meta
                        {
                            rowPos ++;
                            cols--;
                        }

                        if (dateHourCross)//rID++ datetime col
                        {
                            rowPos++;
                            cols --;
                        }
                        
                        referredRangePos = sheet.GetCell(colPos, rowPos);
                        referredRange = referredRangePos.ResizeRange(rows, cols);

                        SetStatsRangeValue( i, decimalPrecision, rangeAverage, rangeMax, rangeMin, rangeSTD, referredRangePos, referredRange );
                    }
                    rangeStats1.Dispose();
                    rangeStats2.Dispose();
                }
                else
                {
                    // grossColsMetaCols (num of gross cols * num of fields ) should be equal to num of cols
                    if ( grossColsMetaCols.Count != numCols - 1 && !dateHourCross && separateDateTime && grossColsMetaCols.Count != numCols - 2 
                        && ( dateHourCross && ( numCols - 1 ) % grossColsMetaCols.Count != 0 ) )
                        return;

                    // Mirrors the horizontal case: the 4 stats rows go under the data, so the row
                    // check adds 4.
                    if ( numRows + dataInfoRow + 4 > 1048576 )
                    {
                        throw new ApplicationException(
                            "Attempting to plot more than 1048576 rows, which is beyond Excel's limitation." );
                    }
                    if ( numCols + dataInfoCol > 16384 )
                    {
                        throw new ApplicationException(
                            "Attempting to plot more than 16384 columns, which is beyond Excel's limitation." );
                    }
                    // General format covers 4 rows directly under the data. The stats cells start
                    // one row lower, at dataInfoRow + numRows + 1.
                    Range rangeStats1 = sheet.GetCell( dataInfoRow + numRows, dataInfoCol ); // two rows below the last row of plot
                    Range rangeStats2 = rangeStats1.ResizeRange( 4, numCols );
                    rangeStats2.SetNumberFormat("General", true);
                    int idxCols = 0;
                    for ( int i = 0; i < numCols; i++ ) // columns
                    {
                        if ( SkipShowStats( numCols, i, ref idxCols, grossColsMetaCols, separateDateTime, dateHourCross, seasonalAnalysis ) )
                            continue;

                        // values setting
                        var row = dataInfoRow + numRows + 1;
                        var col = dataInfoCol + i;

                        //Statistic range address setting
                        Range rangeAverage = sheet.GetCell( row, col );
                        Range rangeMax = sheet.GetCell( row + 1, col );
                        Range rangeMin = sheet.GetCell( row + 2, col );
                        Range rangeSTD = sheet.GetCell( row + 3, col );

                        //Statistic Column Blank and range
                        Range referredRangePos = null;
                        Range referredRange = null;

                        //Reset value format with row
                        var colPos = dataInfoRow;
                        var rowPos = dataInfoCol + i;
                        var rows = numRows;
                        var cols = 1;

                        if ( !offsetDataSpecified )//if single data hname.meta
                        {
                            colPos++;
                            rows--;
                        }

                        if ( dateHourCross )//rID++ datetime col
                        {
                            colPos++;
                            rows--;
                        }

                        referredRangePos = sheet.GetCell(colPos, rowPos);
                        referredRange = referredRangePos.ResizeRange(rows, cols);

                        SetStatsRangeValue( i, decimalPrecision, rangeAverage, rangeMax, rangeMin, rangeSTD, referredRangePos, referredRange );
                    }
                    rangeStats1.Dispose();
                    rangeStats2.Dispose();
                }

            }
            catch ( Exception ex )
            {
                // Only the message is logged; the stack trace is not kept.
                MIMICShared.Helper.LogError( $"PlotStatsInfo failed, e={ex.Message}" );
            }
        }

        // not show statistcs for meta columns, including inserted time columns, or expression value column
        private static bool SkipShowStats( int numCols, int col, ref int idxCols, List<string> grossColsMetaCols, 
            bool separateDateTime, bool dateHourCross, bool seasonalAnalysis )
        {
            // Returns before idxCols is incremented, so after a skipped time column at index 1 the
            // column at index 2 still maps to metadata entry 0.
            if ( col == 1 && separateDateTime && !dateHourCross )
                return true;
            
            // Always true for loop indexes. For example, without a separate time column index 0
            // gives idx -1 (never metadata) and index 1 gives idx 0.
            if ( col >= 0 ) 
                    { idxCols++; }
            int idx = idxCols - 2;
            // multiple gross colums with datetime, so need to get the actual idx
            if ( dateHourCross && ( numCols - 1 ) % grossColsMetaCols.Count == 0 )
            {
                int totalYears = ( numCols - 1 ) / grossColsMetaCols.Count;
                idx = ( idxCols - 2 ) / totalYears;
            }

            // With seasonal analysis, empty meta column entries follow the gross column they belong to,
            // so they take over the last non-empty meta column entry.
            if ( seasonalAnalysis )
            {
                // Edits the caller's list in place: each blank entry copies the nearest earlier
                // non-blank one, so ["A", "", "@x", ""] becomes ["A", "A", "@x", "@x"]. Leading
                // blanks stay blank. It reruns on every call, but after the first pass nothing is
                // left to fill.
                string lastNonEmptyColMetadata = "";
                for ( int i = 0; i < grossColsMetaCols.Count; i++ )
                {
                    string colMetadata = grossColsMetaCols[i];
                    if ( String.IsNullOrWhiteSpace( colMetadata ) && !String.IsNullOrWhiteSpace( lastNonEmptyColMetadata ) )
                        grossColsMetaCols[i] = lastNonEmptyColMetadata;
                    if( !String.IsNullOrWhiteSpace( colMetadata ) )
                        lastNonEmptyColMetadata = colMetadata;
                }
            }

            if ( IsMetaDataOrInsertTimeColumn( idx, grossColsMetaCols ) )
                return true;
            return false;
        }

        private static bool IsMetaDataOrInsertTimeColumn( int idx, List<string> grossColsMetaCols )
        {
            if ( idx >= 0 && grossColsMetaCols.Count > idx )
            {
                string colMetaData = grossColsMetaCols[ idx ];
                string[] colMetaDataSplitFromExpn = colMetaData.Split( new string[] { "|" }, StringSplitOptions.None );
                if ( colMetaDataSplitFromExpn.Length > 1 ) // we ignore expression name here
                    colMetaData = colMetaDataSplitFromExpn[ 1 ].Trim();
                if ( Utilities.StringUtil.equalsIgnoreCase( colMetaData, "insertTimes" ) ||
                        colMetaData.StartsWith( "@" ) )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Index 0 gets the text labels. Other indexes get formulas over referredRange, with a
        /// number format from LocaleInfo for decimalPrecision. All six ranges passed in are
        /// disposed here, so callers must not use them afterwards.
        /// </summary>
        private static void SetStatsRangeValue(int col, int decimalPrecision, Range rangeAverage, Range rangeMax, Range rangeMin, Range rangeSTD, Range referredRangePos, Range referredRange)
        {
            if (col == 0)
            {
                rangeAverage.Value2 = TITLE_AVERAGE;
                rangeMax.Value2 = TITLE_MAX;
                rangeMin.Value2 = TITLE_MIN;
                rangeSTD.Value2 = TITLE_STDEV;
            }
            else
            {
                // Each formula wraps the referred range's own address string, as in
                // =AVERAGE(address).
                rangeAverage.Formula = "=" + Formula_AVERAGE + '(' + referredRange.GetAddress() + ')';
                rangeMax.Formula = "=" + Formula_MAX + '(' + referredRange.GetAddress() + ')';
                rangeMin.Formula = "=" + Formula_MIN + '(' + referredRange.GetAddress() + ')';
                rangeSTD.Formula = "=" + Formula_STDEV + '(' + referredRange.GetAddress() + ')';
               
                var numberFormat = LocaleInfo.getNumberFormat( decimalPrecision );

                rangeAverage.NumberFormat = numberFormat;
                rangeMax.NumberFormat = numberFormat;
                rangeMin.NumberFormat = numberFormat;
                rangeSTD.NumberFormat = numberFormat;
            }
            rangeAverage.Dispose();
            rangeMax.Dispose();
            rangeMin.Dispose();
            rangeSTD.Dispose();
            referredRangePos.Dispose();
            referredRange.Dispose();
        }
        #endregion Method
        
        #region PlotDataToSpreadsheet
        /// <summary>
        /// Entry point for writing a series. With offset data, the first row (vertical) or column
        /// (horizontal) is written without stats at the position shifted back by
        /// offsetRow/offsetCol, and the rest is written after it with stats. Otherwise the whole
        /// array goes through PlotData at the given position.
        /// </summary>
        protected static void PlotDataToSpreadsheet(Worksheet sheet, object[,] dataArray, object[,] numberFormatArray, 
            int dataInfoRow, int dataInfoCol, int offsetRow, int offsetCol, MpTimeSeries timeseries, List<string> grossColsMetaCols)
        {
            if (timeseries.OffsetDataSpecified)
            {
                // Sizes for the vertical split: GetUpperBound(0) is rows-1, so a 10 by 4 array
                // gives a 1 by 4 date row and a 9 by 4 data block.
                object[,] dateArray = new object[1, dataArray.GetUpperBound(1) + 1];
                object[,] dateNumberFormatArray = new object[1, dataArray.GetUpperBound(1) + 1];
                object[,] newDataArray = new object[dataArray.GetUpperBound(0), dataArray.GetUpperBound(1) + 1];
                object[,] newDataNumberFormatArray = new object[dataArray.GetUpperBound(0), dataArray.GetUpperBound(1) + 1];

                if (timeseries.PlotHorizontal)
                {
                    // The horizontal split replaces these with an n by 1 date column and an n by
                    // (m-1) data block.
                    dateArray = new object[dataArray.GetUpperBound(0) + 1, 1];
                    dateNumberFormatArray = new object[dataArray.GetUpperBound(0) + 1, 1];
                    newDataArray = new object[dataArray.GetUpperBound(0) + 1, dataArray.GetUpperBound(1)];
                    newDataNumberFormatArray = new object[dataArray.GetUpperBound(0) + 1, dataArray.GetUpperBound(1)];
                }

                // re-arrange and also make copy of them
                RearangeDataArray(timeseries, dataArray, numberFormatArray,
                    ref dateArray, ref newDataArray,
                    ref dateNumberFormatArray, ref newDataNumberFormatArray);
                // From here dataArray is the array without dates, so PlotStatsInfo sees only
                // values.
                dataArray = newDataArray;
                numberFormatArray = newDataNumberFormatArray;

                var dataInfoRowDate = dataInfoRow - offsetRow;
                var dataInfoColDate = dataInfoCol - offsetCol;
                PlotData(sheet, dateArray, dateNumberFormatArray, dataInfoRowDate, dataInfoColDate, timeseries, false, grossColsMetaCols);
                // The condition reduces to offsetCol <= 0. For example, with dataInfoCol 5:
                // offsetCol 2 writes dates at column 3 and data at 6; offsetCol 0 writes dates at
                // 5 and data at 6; offsetCol -1 writes dates at 6 and data at 7.
                if (timeseries.PlotHorizontal)
                {
                    if (dataInfoCol + offsetCol <= dataInfoColDate)
                        dataInfoCol = dataInfoColDate + 1;
                    else
                        dataInfoCol++; //keep the updated position;
                }
                else
                {
                    // Same rule for rows: when offsetRow <= 0 the data starts one row below the
                    // dates, otherwise one row below dataInfoRow.
                    if (dataInfoRow + offsetRow <= dataInfoRowDate)
                        dataInfoRow = dataInfoRowDate + 1;
                    else
                        dataInfoRow++; //keep the updated position;
                }

                PlotData(sheet, dataArray, numberFormatArray, dataInfoRow, dataInfoCol, timeseries, true, grossColsMetaCols);
            }
            else
            {
                PlotData(sheet, dataArray, numberFormatArray, dataInfoRow, dataInfoCol, timeseries, true, grossColsMetaCols);
            }
        }

        #endregion PlotDataToSpreadsheet

        /// <summary>
        /// Copies the numRows by numCols block starting at (startRow, startCol) into targetArray
        /// from (0, 0); the target must be at least that size. For example, startRow 8000 with
        /// numRows 4000 fills target rows 0 to 3999 from source rows 8000 to 11999.
        /// </summary>
        private static void Copy2DArrayPart( object[,] sourceArray, int startRow, int numRows, int startCol, int numCols,
            ref object[,] targetArray )
        {
            int targetRow = 0;
            int targetCol = 0;
            for ( int i = startRow; i < startRow + numRows; i++ )
            {
                for ( int j = startCol; j < startCol + numCols; j++ )
                {
                    targetArray[ targetRow, targetCol ] = sourceArray[ i, j ];
                    targetCol++;
                }
                targetRow++;
                targetCol = 0;
            }
        }

        /// <summary>
        /// Colours each cell whose flag is true, at (startRow + i, startCol + j), as background or
        /// font per setBackground. The bounds come from dataProcessed.RowCount and ColCount, so
        /// coloring must be at least that large or indexing throws. A null or empty array does
        /// nothing, and each coloured cell costs one Excel call.
        /// </summary>
        protected static void ProcessColoringCells( ProcessedDataForCorrectionsChanges dataProcessed, Worksheet sheet,
            int startRow, int startCol, bool[,] coloring, Color color, bool setBackground )
        {
            if ( coloring != null && coloring.Length > 0 )
            {
                for ( var i = 0; i < dataProcessed.RowCount; i++ )
                {
                    for ( var j = 0; j < dataProcessed.ColCount; j++ )
                    {
                        if ( coloring[ i, j ] )
                        {
                            Range range = sheet.GetCell( startRow + i, startCol + j );
                            if ( setBackground )
                            {
                                range.SetInteriorColor( color );
                            }
                            else
                            {
                                range.SetFontColor( color );
                            }
                            range.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks only keys. Blank keys are skipped, and the rest are lowercased and looked up in
        /// allParameters, which must therefore hold lowercase names under its own comparer. Returns
        /// the unknown names in lowercase; an empty dictionary gives an empty list.
        /// </summary>
        protected static List<string> ValidateParameters( HashSet<string> allParameters, Dictionary<string, string> parameters )
        {
            var errorMSGs = new List<string>();
            foreach ( KeyValuePair<string, string> entry in parameters )
            {
                var parameter = entry.Key;
                if ( string.IsNullOrWhiteSpace( parameter ) ) continue;
                parameter = parameter.ToLower(); // must transform to lowercase
                if ( !allParameters.Contains( parameter ) )
                {
                    errorMSGs.Add( parameter );
                }
            }

            return errorMSGs;
        }

        /// <summary>
        /// Joins the names with a bare comma and ends with a period; for example, foo and bar give
        /// "Unrecognized parameter name or value found: foo,bar.". An empty list gives an empty
        /// string.
        /// </summary>
        protected static string BuildIlegalParaErrorMessage( List<string> errorMSGs )
        {
            if ( errorMSGs.Count <= 0 ) return "";

            var sb = new StringBuilder();
            sb.Append( "Unrecognized parameter name or value found: " );
            var first = true;
            foreach ( string msg in errorMSGs )
            {
                if ( !first ) sb.Append( "," );
                first = false;
                sb.Append( msg );
            }

            sb.Append( "." );

            return sb.ToString();
        }
        /// <summary>
        /// Does nothing for a blank message or a null range. The modal message box appears only
        /// when clickCurveRibbon is set and blocks until dismissed; the comment is added to the
        /// range in both cases.
        /// </summary>
        public static void DispalyParameterError( string error, Range range, bool clickCurveRibbon)
        {
            if (string.IsNullOrWhiteSpace(error) || range == null)
            {
                return;
            }

            if (clickCurveRibbon)
            {
                var result = MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            ExcelApiExtensions.AddCommentToRange(range, error, true, true);
        }
    }
}
