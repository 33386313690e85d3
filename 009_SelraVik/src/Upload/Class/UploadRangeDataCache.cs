/*
 * Copies an Excel range's values and number formats into zero-based arrays so later reads need no
 * more calls into Excel. GetRangeData clears the previous snapshot, reads all values from Value2
 * and then reads the formats cell by cell. The getters take 1-based row and column positions
 * relative to the range and return null when nothing is cached or the position lies beyond the
 * snapshot. Number formats are normalised so a blank format reads as General and a trailing ";@"
 * is removed.
 */
using NetOffice.ExcelApi;
using System;
using Utilities;

namespace SelraVik.Upload.Class
{
    public class UploadRangeDataCache
    {
        private static readonly string GENERAL_FORMAT = "General";
        private static readonly string REDUNDENT_DATE_FORMAT_APPENDIX = ";@";

        private int rowCount;
        private int colCount;
        private int rowStart;
        private int colStart;
        private object[,] rangeValue2;
        private string[,] rangeNumberFormat;
        private string[,] rangeNumberFormatLocal;

        public UploadRangeDataCache()
        {
        }

        public void GetRangeData(Range rng)
        {
            // Resetting first means a null range leaves an empty cache, so the getters return null
            // rather than data from an earlier range.
            ResetRangeData();
            if (rng == null)
            {
                return;
            }
            rowStart = rng.Row;
            colStart = rng.Column;
            ReadRangeValue2(rng);
            ReadRangeNumberFormat(rng);
        }

        private void ResetRangeData()
        {
            rowCount = 0;
            colCount = 0;
            rowStart = 0;
            colStart = 0;
            rangeValue2 = null;
            rangeNumberFormat = null;
            rangeNumberFormatLocal = null;
        }

        private void ReadRangeValue2(Range rng)
        {
            if (rng == null)
            {
                return;
            }
            // Value2 of a single cell is not an array, so a one-cell range is stored as a 1x1
            // value cache.
            object value2 = rng.Cells.Value2;
            var tmpArr = value2 as System.Array;
            if (tmpArr == null)
            {
                rowCount = 1;
                colCount = 1;
                rangeValue2 = new object[1, 1];
                rangeValue2[0, 0] = value2;
                return;
            }
            // A multi-cell Value2 comes back from Excel as a 1-based array, hence the +1 offsets
            // when copying into the zero-based cache.
            rowCount = tmpArr.GetLength(0);
            colCount = tmpArr.GetLength(1);
            rangeValue2 = new object[rowCount, colCount];
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    rangeValue2[i, j] = tmpArr.GetValue(i + 1, j + 1);
                }
            }
        }

        private void ReadRangeNumberFormat(Range rng)
        {
            if (rng == null)
            {
                return;
            }
            Range rows = rng.GetRows();
            Range columns = rng.GetColumns();
            Range cells = rng.GetCells();
            // rowCount and colCount are recomputed here from the range's Rows and Columns counts,
            // replacing the sizes taken from Value2.
            rowCount = rows.GetCount();
            colCount = columns.GetCount();
            rangeNumberFormat = new string[rowCount, colCount];
            rangeNumberFormatLocal = new string[rowCount, colCount];
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    Range cell = cells[i + 1, j + 1];
                    string numberFormat = cell.GetNumberFormat() as string;
                    rangeNumberFormat[i, j] = ValidateNumberFormat(numberFormat);
                    string numberFormatLocal = cell.NumberFormatLocal as string;
                    rangeNumberFormatLocal[i, j] = ValidateNumberFormat(numberFormatLocal);
                    // Each cell proxy is disposed inside the loop so its COM reference is released
                    // as soon as it has been read.
                    cell.Dispose();
                }
            }
        }

        /// <summary>
        /// Example: "m/d/yyyy;@" becomes "m/d/yyyy", and null or whitespace becomes "General".
        /// </summary>
        private static string ValidateNumberFormat(string numberFormat)
        {
            string numFormat = numberFormat;
            if (string.IsNullOrWhiteSpace(numberFormat))
            {
                numFormat = GENERAL_FORMAT;
            }
            else if (numberFormat.EndsWith(REDUNDENT_DATE_FORMAT_APPENDIX))
            {
                numFormat = numberFormat.Substring(0, numberFormat.Length - REDUNDENT_DATE_FORMAT_APPENDIX.Length);
            }
            return numFormat;
        }

        /// <summary>
        /// row and col are 1-based as on the worksheet, so GetValue(1,1) returns the range's
        /// top-left cell.
        /// </summary>
        public object GetValue(int row, int col)
        {
            var i = row - 1;
            var j = col - 1;
            if (rangeValue2 == null 
                || i >= rangeValue2.GetLength(0) 
                || j >= rangeValue2.GetLength(1))
            {
                return null;
            }
            return rangeValue2[i, j];
        }

        public string GetNumberFormatLocal(int row, int col)
        {
            var i = row - 1;
            var j = col - 1;
            if (rangeNumberFormatLocal == null 
                || i >= rangeNumberFormatLocal.GetLength(0) 
                || j >= rangeNumberFormatLocal.GetLength(1))
            {
                return null;
            }
            return rangeNumberFormatLocal[i, j];
        }

        public string GetNumberFormat(int row, int col)
        {
            var i = row - 1;
            var j = col - 1;
            if (rangeNumberFormat == null 
                || i >= rangeNumberFormat.GetLength(0) 
                || j >= rangeNumberFormat.GetLength(1))
            {
                return null;
            }
            return rangeNumberFormat[i, j];
        }
    }
}
