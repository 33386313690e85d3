/*
 * Normalises a two-dimensional block of cell values and a parallel block of number formats so that
 * dates, times, hour numbers and plain numbers come out typed and formatted. AdjustDateFormat is
 * the entry point: it fills in a missing time zone, passes the date columns to the separate or
 * combined date-time handlers, then sweeps the remaining data cells. The per-cell helpers read
 * each value as a string, try numeric and date parsers in a fixed order, and write the parsed
 * value and its format back through ref parameters. All parsing goes through class-wide static
 * scratch fields, so calls share that state.
 */
namespace SelraVik.Services
{
    using SelraVik.Class;
    using System;
    using System.Globalization;
    using Utilities;

    public partial class DateFormattingService
    {
        /// <summary>
        /// Candidate patterns for exact parsing, tried in array order; IsOnlyTime and ParseTime use
        /// TimeFormats, IsOnlyDate uses DateFormats and IsOnlyYearMonthDate uses DateMonthFormats.
        /// </summary>
        private static readonly string[] TimeFormats = new string[] { AddinConstants.MIM_TIME_FORMAT, AddinConstants.ISO_8601_TIME_FORMAT, AddinConstants.Hour24_Format, AddinConstants.CURRENT_CULTURE_TIME_FORMAT, @"hh:mm:ss" };
        private static readonly string[] DateFormats = new string[] { AddinConstants.MIM_DATE_FORMAT, AddinConstants.UTC_DATE_FORMAT, AddinConstants.ISO_8601_DATE_FORMAT, AddinConstants.SEASONAL_DATE_FORMAT, AddinConstants.CURRENT_CULTURE_DATE_FORMAT, @"M/d/yyyy", @"dd MMM yyyy" };
        private static readonly string[] DateMonthFormats = new string[] { AddinConstants.CURRENT_CULTURE_MONTH_DATE_FORMAT, @"MMM yyyy", @"yyyy-MM", @"MM/yyyy", @"yyyy/MM", @"MM-yy", @"MM/yy", @"MMM-yyyy", @"MMM/yyyy" };

        /// <summary>
        /// Scratch results shared by every helper and overwritten on each parse, so a value here
        /// only means something straight after the call that set it.
        /// </summary>
        private static int _testInt;
        private static decimal _testDecimal;
        private static double _testDouble;
        private static DateTime _testDateTime;
        private static string _cellValue;

        private static bool _isDateTime;
        private static bool _isDecimal;
        private static bool _isTime;
        private static bool _parseTimeSuccess;

        private static bool _parseSuccess;

        /// <summary>
        /// Appended to a bare integer in ParseTime so that, for example, "7" is tried against the
        /// time formats as "7:00:00".
        /// </summary>
        const string AddMinAndSec = ":00:00";

        public static void AdjustDateFormat(MpTimeSeries timeSeries, ref object[,] dataArray, ref object[,] numberFormatArray)
        {
            if (timeSeries.SelectedTimeZone == null)
                timeSeries.SelectedTimeZone = EvdaNex.RTD.RTDHelper.LDSSettings.DefaultTimeZone;

            // The date columns are handled before the data sweep, and AdjustDateFormatDataRange
            // then skips the first column when dates and times sit in separate columns.
            AdjustDateFormatDateRange(timeSeries, ref dataArray, ref numberFormatArray);

            AdjustDateFormatDataRange(timeSeries, ref dataArray, ref numberFormatArray);
        }

        private static void AdjustDateFormatDateRange(MpTimeSeries timeSeries, ref object[,] dataArray, ref object[,] numberFormatArray)
        {
            // Processing starts at index 1, so a first dimension with an upper bound of 0 or less
            // leaves nothing to do.
            if (dataArray.GetUpperBound(0) <= 0)
                return;

            var useDateFormat = AddinConstants.CURRENT_CULTURE_DATE_FORMAT;

            // A full date-time format is used only when there is no separate time column, the
            // series has a time part and it is not a date-hour cross layout.
            if (timeSeries.TimeColumnCount == 0 && timeSeries.HasTime && !timeSeries.DateHourCross)
                useDateFormat = AddinConstants.CURRENT_CULTURE_DATETIME_FORMAT;

            if (timeSeries.SeparateDateTime)
                AdjustDateFormatSeparateDateTime(timeSeries, ref dataArray, ref numberFormatArray, useDateFormat);
            else
                AdjustDateFormatCombinedDateTime(timeSeries, ref dataArray, ref numberFormatArray, useDateFormat);
        }

        protected static void SetDateFormatForDateCell(ref object cellValue, ref object numberFormat, string useDateFormat, bool separateDateTime = false, bool isHourlyTable = false)
        {
            _cellValue = cellValue == null ? string.Empty : cellValue.ToString();

            if (!string.IsNullOrEmpty(_cellValue))
                numberFormat = useDateFormat;

            // Only date-time columns and separate-date columns are converted to DateTime values;
            // otherwise only the number format is set and the value is left as it was.
            if (useDateFormat == AddinConstants.CURRENT_CULTURE_DATETIME_FORMAT | separateDateTime)
            {
                //Converting decimal string (OADate) to required format
                _isDecimal = IsDecimal(_cellValue);

                if (_isDecimal)
                {
                    // A numeric string is read as an OLE Automation date, e.g. "45000.5" becomes
                    // noon on that day, and is then rewritten in current-culture text so
                    // IsDateTime can parse it below. FromOADate throws for numbers outside its
                    // range, and nothing here catches that.
                    _testDouble = double.Parse(_cellValue, NumberStyles.Any, AddinConstants.MIMIC_FORMATPROVIDER);
                    _testDateTime = DateTime.FromOADate(_testDouble);

                    _cellValue = _testDateTime.ToString(CultureInfo.CurrentCulture);
                }

                _isDateTime = IsDateTime(_cellValue, out _testDateTime);

                if (_isDateTime)
                {
                    _testDateTime = removeTimesIfNeeded(_testDateTime, separateDateTime, isHourlyTable);
                    cellValue = _testDateTime;
                }
            }
        }

        private static DateTime removeTimesIfNeeded(DateTime dt, bool separateDateTime,  bool isHourlyTable)
        {

            // date times are returned in dates only columns and times only columns, remove any times in a date column, 
            // we do this by comparing the current object to a new DateTime created from only Year, Month, Day

            // we want to leave the time portion if its hourly because that is possible that the object  (dt) is a 24 hour hourlytable.
            if (separateDateTime && !isHourlyTable)
            {
                // Rebuilding from year, month and day drops the time, e.g. 5 Mar 2024 14:00
                // becomes 5 Mar 2024 00:00.
                return new DateTime(dt.Year, dt.Month, dt.Day);
            }
            return dt;
        }


        protected static void SetDateFormatForTimeCell(ref object cellValue, ref object numberFormat)
        {
            _cellValue = cellValue == null ? string.Empty : cellValue.ToString();

            if (!string.IsNullOrEmpty(_cellValue))
                numberFormat = AddinConstants.CURRENT_CULTURE_TIME_FORMAT;

            //Converting decimal string (OADate) to required format
            _isDecimal = IsDecimal(_cellValue);

            // Any numeric text is treated as a day fraction, e.g. "0.25" becomes 06:00 on 30 Dec
            // 1899, before the time parsers run.
            if (_isDecimal)
            {
                _testDouble = double.Parse(_cellValue, NumberStyles.Any, AddinConstants.MIMIC_FORMATPROVIDER);
                _testDateTime = DateTime.FromOADate(_testDouble);

                _cellValue = _testDateTime.ToString(CultureInfo.CurrentCulture);
            }

            // The time formats are tried first, and a general date-time parse is used only when
            // they fail; if both fail the cell value is left unchanged even though its format was
            // already set.
            _isTime = ParseTime(_cellValue, out _testDateTime);
            _isDateTime = false;

            if (!_isTime)
                _isDateTime = IsDateTime(_cellValue, out _testDateTime);

            if ((_isTime || _isDateTime))
                cellValue = _testDateTime;
        }

        protected static void SetDateFormatForHourCell(ref object cellValue, ref object numberFormat, bool hourEnding)
        {
            _cellValue = cellValue == null ? string.Empty : cellValue.ToString();

            if (string.IsNullOrEmpty(_cellValue))
                return;

            // Non-integer text leaves both the value and the format untouched.
            if (!IsInteger(_cellValue))
                return;

            numberFormat = AddinConstants.NUMBER_FORMAT_GENERAL;

            //conversion is required as the excel cell does not have the time conversion to this time-stamped value
            _testDateTime = DateTime.Today;
            _testInt = int.Parse(_cellValue);

            // Adding the hours to midnight and reading Hour wraps the number into 0–23, e.g. 25
            // gives 1 and -1 gives 23; with hourEnding, 24 wraps to 0 and is shown as 24.
            _testDateTime = _testDateTime.AddHours(_testInt);
            _testInt = _testDateTime.Hour;

            if (hourEnding && (_testInt == 0))
                _testInt = 24;

            cellValue = _testInt;
        }

        #region AdjustDateFormat

        private static void AdjustDateFormatDataRange(MpTimeSeries timeSeries, ref object[,] dataArray, ref object[,] numberFormatArray)
        {
            if (dataArray.GetUpperBound(0) <= 0)
                return;

            if (dataArray.GetUpperBound(1) <= 0)
                return;

            var jan1970 = new DateTime(1970, 1, 1, 0, 0, 0);

            var firstRow = 1;

            var firstDateColumn = 1;

            // In a separate date-time layout column 1 holds the dates, which
            // AdjustDateFormatDateRange already handled, so the sweep starts at column 2.
            if (timeSeries.SeparateDateTime && !timeSeries.DateHourCross)
                firstDateColumn = 2;

            for (var currentDateRow = firstRow; currentDateRow <= dataArray.GetUpperBound(0); currentDateRow++)
            {
                for (var currentDateColumn = firstDateColumn; currentDateColumn <= dataArray.GetUpperBound(1); currentDateColumn++)
                {
                    var cellValue = dataArray[currentDateRow, currentDateColumn];
                    if (cellValue == null)
                        continue;

                    var stringValue = cellValue.ToString();

                    // The order of checks matters: numeric text is caught first and rounded to
                    // DecimalPrecision, so it is never read as a date; cells that match none of
                    // the checks are left as they are.
                    if (IsDecimal(stringValue))
                    {
                        var doubleValue = Convert.ToDouble(stringValue, CultureInfo.InvariantCulture);
                        dataArray[currentDateRow, currentDateColumn] = Math.Round(doubleValue, timeSeries.DecimalPrecision);

                        continue;
                    }

                    if (IsOnlyDate(stringValue))
                    {
                        // Date-only cells get a date format but keep their original value.
                        numberFormatArray[currentDateRow, currentDateColumn] = AddinConstants.CURRENT_CULTURE_DATE_FORMAT;
                        continue;
                    }

                    if (IsOnlyYearMonthDate(stringValue))
                    {
                        numberFormatArray[currentDateRow, currentDateColumn] = AddinConstants.NUMBER_FORMAT_GENERAL;
                        continue;
                    }

                    DateTime xlDateTimeValue;
                    var isOnlyTime = IsOnlyTime(stringValue, out xlDateTimeValue);
                    if (isOnlyTime)
                    {
                        numberFormatArray[currentDateRow, currentDateColumn] = AddinConstants.CURRENT_CULTURE_TIME_FORMAT;
                        dataArray[currentDateRow, currentDateColumn] = xlDateTimeValue;
                        continue;
                    }

                    var isDateTime = IsDateTime(stringValue, out xlDateTimeValue);
                    if (isDateTime)
                    {
                        var tempDateTimeInUtc = xlDateTimeValue.ToUniversalTime();
                        // jan1970 has no kind and Equals compares ticks only, so any value that
                        // converts to 1970-01-01 00:00 UTC is blanked instead of shown. A parsed
                        // value without an offset is treated as local time by ToUniversalTime.
                        if (tempDateTimeInUtc.Equals(jan1970))
                            dataArray[currentDateRow, currentDateColumn] = string.Empty;
                        else
                        {
                            numberFormatArray[currentDateRow, currentDateColumn] = AddinConstants.CURRENT_CULTURE_DATETIME_FORMAT;
                            dataArray[currentDateRow, currentDateColumn] = xlDateTimeValue;
                        }
                        continue;
                    }
                }
            }
        }

        protected static bool IsDecimal(string cellValue)
        {
            // NumberStyles.Any accepts signs, thousands separators, currency symbols and
            // exponents, so values like "1,000" also count as decimal.
            _parseSuccess = decimal.TryParse(cellValue, NumberStyles.Any, AddinConstants.MIMIC_FORMATPROVIDER, out _testDecimal);

            return _parseSuccess;
        }

        private static bool IsInteger(string cellValue)
        {
            _parseSuccess = int.TryParse(cellValue, NumberStyles.Integer, AddinConstants.MIMIC_FORMATPROVIDER, out _testInt);

            return _parseSuccess;
        }

        protected static bool IsOnlyDate(string cellValue)
        {
            // Parsing must match one of the DateFormats exactly.
            _parseSuccess = DateTime.TryParseExact(cellValue, DateFormats, AddinConstants.MIMIC_FORMATPROVIDER, DateTimeStyles.None, out _testDateTime);
            if (_parseSuccess)
                return true;

            // As a fallback, a full US-style timestamp counts as a date only when its time is
            // midnight, e.g. "3/5/2024 12:00:00 AM" is true and "3/5/2024 1:00:00 PM" is false.
            _isDateTime = DateTime.TryParseExact(cellValue, @"M/d/yyyy h:mm:ss tt", AddinConstants.MIMIC_FORMATPROVIDER, DateTimeStyles.None, out _testDateTime);
            if (_isDateTime)
            {
                return _testDateTime.TimeOfDay == TimeSpan.Zero;
            }

            return false;
        }

        protected static bool IsOnlyYearMonthDate(string cellValue)
        {
            // Matches month-and-year text such as "2024-03" or "Mar 2024"; the parsed value itself
            // is discarded.
            return DateTime.TryParseExact(cellValue, DateMonthFormats, AddinConstants.MIMIC_FORMATPROVIDER, DateTimeStyles.None, out _testDateTime);
        }

        protected static bool IsOnlyTime(string cellValue, out DateTime testDateTime)
        {
            _parseSuccess = DateTime.TryParseExact(cellValue, TimeFormats, AddinConstants.MIMIC_FORMATPROVIDER, DateTimeStyles.None, out testDateTime);

            return _parseSuccess;
        }

        private static bool ParseTime(string cellValue, out DateTime testDateTime)
        {
            // A bare integer is taken as an hour and padded with minutes and seconds before the
            // exact time formats are tried.
            _parseSuccess = int.TryParse(cellValue, NumberStyles.Integer, AddinConstants.MIMIC_FORMATPROVIDER, out _testInt);
            if (_parseSuccess)
                cellValue += AddMinAndSec;

            _parseTimeSuccess = DateTime.TryParseExact(cellValue, TimeFormats, AddinConstants.MIMIC_FORMATPROVIDER, DateTimeStyles.None, out testDateTime);

            if (_parseTimeSuccess == false)
            {
                // If no time format matches, plain decimal text such as "7.5" is passed to the
                // general parser.
                _parseSuccess = decimal.TryParse(cellValue, NumberStyles.AllowDecimalPoint, AddinConstants.MIMIC_FORMATPROVIDER, out _testDecimal);

                if (_parseSuccess)
                    _parseTimeSuccess = DateTime.TryParse(cellValue, AddinConstants.MIMIC_FORMATPROVIDER, DateTimeStyles.None, out testDateTime);
            }

            return _parseTimeSuccess;
        }

        protected static bool IsDateTime(string cellValue, out DateTime testDateTime)
        {
            // The current culture is tried before the MIMIC provider, so when text could be read
            // either way, such as "03/05/2024", the current culture's day and month order is used.
            _parseSuccess = DateTime.TryParse(cellValue, AddinConstants.CURRENT_CULTURE_FORMATPROVIDER, DateTimeStyles.None, out testDateTime);
            if (_parseSuccess == false)
                _parseSuccess = DateTime.TryParse(cellValue, AddinConstants.MIMIC_FORMATPROVIDER, DateTimeStyles.None, out testDateTime);

            return _parseSuccess;
        }
        #endregion AdjustDateFormat
    }
}
