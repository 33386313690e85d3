/*
 * Represents one line of merged output as a date string and a data string, and compares and orders
 * lines by the date text alone. Equals requires both dates to be non-empty and equal ignoring
 * case, so two lines with empty dates never count as equal. CompareTo, by contrast, sorts empty
 * dates first and treats two of them as equal. Ordering is a textual comparison of the date
 * strings.
 */
using SelraVik.MPTimeSeries.Class;
using System;

namespace SelraVik.Class
{
    public class OneMergedLine : IEquatable<OneMergedLine>, IComparable<OneMergedLine>
    {
        public string Date;
        public string Data;
        /// <summary>
        /// True when a colon appears after the first character, as in a clock time such as 10:00. A
        /// colon at index 0 does not count, and a null Date throws.
        /// </summary>
        public bool HasTime
        {
            get
            {
                return Date.IndexOf(":", StringComparison.InvariantCultureIgnoreCase) > 0;
            }
        }

        public bool Equals(OneMergedLine other)
        {
            if (other == null)
            {
                return false;
            }
            
            return !string.IsNullOrEmpty(Date) && !string.IsNullOrEmpty(other.Date) && other.Date.Equals(Date, StringComparison.CurrentCultureIgnoreCase);
        }

        public int CompareTo(OneMergedLine other)
        {
            if (other == null)
            {
                // A non-null line sorts after null.
                return 1;
            }
            if (string.IsNullOrEmpty(other.Date))
            {
                return string.IsNullOrEmpty(Date) ? 0 : 1;
            }
            if (string.IsNullOrEmpty(Date))
            {
                return -1;
            }
            return string.Compare(Date, other.Date, StringComparison.CurrentCultureIgnoreCase);
        }

        public DateTime GetDateTime()
        {
            DateTime dd;
            // Any return value of the converter is ignored, so the caller gets whatever the
            // converter wrote to dd, even for text it could not parse.
            DateTimeFormatConverter.ParseDateTimeIgnoreTimeZoneOffset(Date, out dd);
            return dd;
        }
       

        public override string ToString()
        {
            // Lines print their date field as stored, with or without a time of day.
            return string.Format("{0}, {1}", Date, Data);
        }
    }
}
