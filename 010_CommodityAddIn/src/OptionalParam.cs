/*
 * Converts the raw object that Excel-DNA passes for a worksheet argument into a string, a double
 * or a DateTime. When the argument was omitted (ExcelMissing), the caller's default is used
 * instead.
 */
using ExcelDna.Integration;
using System;

namespace CommodityAddIn
{
    /// <summary>
    /// The class to check whether a variable is optional and using default.
    /// </summary>
    internal static class OptionalParam
    {
        internal static string Check(object arg, string defaultValue)
        {
            if (arg is string)
            {
                return (string)arg;
            }

            if (arg is ExcelMissing)
            {
                return defaultValue;
            }

            // Other values, such as numbers or booleans, become their ToString text; for example,
            // 3.5 becomes "3.5" under the current culture.
            return arg.ToString();
        }

        internal static double Check(object arg, double defaultValue)
        {
            if (arg is double)
            {
                return (double)arg;
            }

            if (arg is ExcelMissing)
            {
                return defaultValue;
            }

            // Any other input, such as text or an Excel error value, is rejected with an
            // ArgumentException that carries no message.
            throw new ArgumentException();
        }

        internal static DateTime Check(object arg, DateTime defaultValue)
        {
            if (arg is double)
            {
                // Excel passes dates as serial numbers, and the fractional part is the time of
                // day, so 45000.5 becomes noon on that day.
                return DateTime.FromOADate((double)arg);
            }

            if (arg is string)
            {
                // Text is parsed using the current culture, and text that can't be read as a date
                // makes DateTime.Parse throw.
                return DateTime.Parse((string)arg);
            }

            if (arg is ExcelMissing)
            {
                return defaultValue;
            }

            throw new ArgumentException();
        }
    }
}
