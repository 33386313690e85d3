/*
 * Formats dates for requests as yyyy-MM-dd or MM-dd-yyyy. A date on or before McDateUtil.BASE_DATE
 * is first replaced by the following day.
 */
using System;
using Utilities;
using ExcelAddIn.UI.Investments.Models;

namespace ExcelAddIn.Utils
{
    public static class DateRequestStringExtension
    {
        public static string ToRequestString(this DateTime date)
        {
            if (date <= McDateUtil.BASE_DATE)
                date = McDateUtil.BASE_DATE.AddDays(1);
            return date.ToString("yyyy-MM-dd");
        }

        public static string ToAltRequestString(this DateTime date)
        {
            if (date <= McDateUtil.BASE_DATE)
                date = McDateUtil.BASE_DATE.AddDays(1);
            return date.ToString("MM-dd-yyyy");
        }
    }
}
