/*
 * Converts between cell values and dates. Strings are parsed with the current-culture provider
 * first and the MIMIC provider second, parsed dates are re-rendered with fixed format strings, and
 * a DateTimeOffset is split into a calendar date plus a matrix offset from ExcelDataService. The
 * Format methods all pass through FormatDateTime, which depends on the bool ParseDateTime, so a
 * value that fails to parse comes back unchanged rather than raising an error. The two
 * offset-aware parsers share the same clean-up and parse order and differ only in whether the
 * offset is kept.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SelraVik.Models;
using SelraVik.Services;
using Utilities;

namespace SelraVik.Class
{
    public class DateTimeFormatConverter
    {
        /// <summary>
        /// Returns the date with its time dropped as the key, and the offset that ExcelDataService
        /// computes from frequency and the clock time as the value. For example, 2021-03-04 15:30
        /// +02:00 gives key 2021-03-04 00:00 with the offset for 15:30. A null value, or any value
        /// that is not a boxed DateTimeOffset (a plain DateTime included), comes back unchanged
        /// with offset 0.
        /// </summary>
        public static KeyValuePair<object, Int32> GetHourlyTableIndex(object value, TimeAverageIntraDayUnit frequency)
        {
            if (value == null)
            {
                return new KeyValuePair<object, Int32>(value, 0);
            }

            DateTimeOffset? dateTime = value as DateTimeOffset?;  
            if (!dateTime.HasValue)
            {
                return new KeyValuePair<object, Int32>(value, 0);
            }

            DateTime date = new DateTime(dateTime.Value.Year, dateTime.Value.Month, dateTime.Value.Day);
            Int32 offset = ExcelDataService.CalculateMatrixOffset(frequency, dateTime.Value.DateTime);
            return new KeyValuePair<object, Int32>(date, offset);
        }

        public static object FormatShortDateTime(object value)
        {
            return FormatDateTime(value, AddinConstants.CURRENT_CULTURE_DATE_FORMAT);
        }

        public static object FormatFullDateTime(object value)
        {
            return FormatDateTime(value, AddinConstants.CURRENT_CULTURE_DATETIME_FORMAT);
        }

        public static object FormatTimeHour24(object value)
        {
            return FormatDateTime(value, AddinConstants.Hour24_Format);
        }

        /// <summary>
        /// Null is returned as is. Any other value is turned into text and parsed again, so a
        /// DateTime input goes through its own ToString before format is applied. The result is a
        /// string only when parsing succeeds; otherwise the original object is returned, so callers
        /// must handle both.
        /// </summary>
        public static object FormatDateTime(object value, string format)
        {
            if (value == null)
            {
                return value;
            }

            DateTime dateTime;
            if (!ParseDateTime(value.ToString(), out dateTime))
            {
                return value;
            }
            else
            {
                return dateTime.ToString(format);
            }            
        }

        /// <summary>
        /// The current-culture provider is tried before the MIMIC provider, so an ambiguous string
        /// such as 03/04/2021 is read with the current culture's field order whenever that parse
        /// succeeds.
        /// </summary>
        public static bool ParseDateTime(string cellValue, out DateTime testDateTime)
        {
            var success = DateTime.TryParse(cellValue, AddinConstants.CURRENT_CULTURE_FORMATPROVIDER, System.Globalization.DateTimeStyles.None, out testDateTime);
            if (!success)
            {
                success = DateTime.TryParse(cellValue, AddinConstants.MIMIC_FORMATPROVIDER, System.Globalization.DateTimeStyles.None, out testDateTime);
            }
            if(!success && IsDecimal(cellValue))
            {
                double val = Convert.ToDouble(cellValue);
                try
                {
                    testDateTime = System.DateTime.FromOADate(val);
                }
                catch (ArgumentException)
                {
                }
            }

            return success;
        }

        public static object ParseDateTime(string cellValue)
        {
            DateTime testDateTime;
            if(!ParseDateTime(cellValue, out testDateTime))
            {
                return cellValue;
            }
            return testDateTime;
        }

        /// <summary>
        /// Trims the input and replaces a T or t between two digits with a space, so
        /// 2021-03-04T05:06:07 becomes 2021-03-04 05:06:07. It then tries the invariant "s" pattern
        /// and falls back to the MIMIC provider. Blank input, and input neither parse accepts,
        /// return false with DateTimeOffset.MinValue.
        /// </summary>
        public static bool ParseDateTimeWithTimeZoneOffset(string cellValue, out DateTimeOffset dateTime)
        {
            DateTimeOffset testDateTime = DateTimeOffset.MinValue;
            if (string.IsNullOrWhiteSpace(cellValue))
            {
                dateTime = testDateTime;
                return false;
            }

            cellValue = cellValue.Trim();
            cellValue = Regex.Replace(cellValue, @"(?<=\d)[Tt](?=\d)", " ");

            //Parse string with the sortable ISO 8601 format
            if (DateTimeOffset.TryParseExact(cellValue, "s", System.Globalization.CultureInfo.InvariantCulture,
                                   System.Globalization.DateTimeStyles.None, out testDateTime))
            {
                dateTime = testDateTime;
                return true;
            }

            //Parse with assigned format provider
            if (DateTimeOffset.TryParse(cellValue, AddinConstants.MIMIC_FORMATPROVIDER, System.Globalization.DateTimeStyles.None, out testDateTime))
            {
                dateTime = testDateTime;
                return true;
            }

            dateTime = testDateTime;
            return false;            
        }

        /// <summary>
        /// Uses the same clean-up and parse order as ParseDateTimeWithTimeZoneOffset but returns
        /// only the DateTime part. That part keeps the clock time as written and drops the offset,
        /// so 05:06 +02:00 yields 05:06 unchanged.
        /// </summary>
        public static bool ParseDateTimeIgnoreTimeZoneOffset(string cellValue, out DateTime dateTime)
        {
            DateTimeOffset testDateTime = DateTimeOffset.MinValue;
            if (string.IsNullOrWhiteSpace(cellValue))
            {
                dateTime = testDateTime.DateTime;
                return false;
            }

            cellValue = cellValue.Trim();
            cellValue = Regex.Replace(cellValue, @"(?<=\d)[Tt](?=\d)", " ");

            //Parse string with the sortable ISO 8601 format
            if (DateTimeOffset.TryParseExact(cellValue, "s", System.Globalization.CultureInfo.InvariantCulture,
                                   System.Globalization.DateTimeStyles.None, out testDateTime))
            {
                dateTime = testDateTime.DateTime;
                return true;
            }

            //Parse with assigned format provider
            if (DateTimeOffset.TryParse(cellValue, AddinConstants.MIMIC_FORMATPROVIDER, System.Globalization.DateTimeStyles.None, out testDateTime))
            {
                dateTime = testDateTime.DateTime;
                return true;
            }

            dateTime = testDateTime.DateTime;
            return false;
        }

        /// <summary>
        /// NumberStyles.Any accepts signs, thousands separators, a decimal point, an exponent,
        /// currency symbols and parentheses, all read through the MIMIC provider.
        /// </summary>
        private static bool IsDecimal(string cellValue)
        {
            decimal test;
            return decimal.TryParse(cellValue,
                   System.Globalization.NumberStyles.Any,
                   AddinConstants.MIMIC_FORMATPROVIDER,
                   out test);
        }

        /// <summary>
        /// Convert StringTime to DateTime type
        /// </summary>
        /// <param name="stringTime"></param>
        /// <param name="fromat"></param>
        /// <returns></returns>
        public static DateTime StringToDateTime(string stringTime, string fromat)
        {
            // Null or empty input gives default(DateTime), 0001-01-01 00:00:00. Other input must
            // match fromat exactly under the current-culture provider, or ParseExact throws
            // FormatException.
            DateTime dt = new DateTime();
            if (!string.IsNullOrEmpty(stringTime))
            {
                dt = DateTime.ParseExact(stringTime, fromat, AddinConstants.CURRENT_CULTURE_FORMATPROVIDER);
            }
            return dt;
        }
    }

}
