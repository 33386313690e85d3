/*
 * Holds time zone entries. MyTimeZone pairs a display description with a value name and shows the
 * description through ToString. JavaTZNotFoundinTZDB keeps a name with a base offset and a DST
 * offset, derives HasDST from the gap between them, and treats entries as equal by name only.
 */
using System;

namespace SelraVik.Class
{
    public class MyTimeZone
    {
        public String TZName;
        public String TZDesc;

        /// <summary>
        /// The description comes first and the value second, the reverse of the field order.
        /// </summary>
        public MyTimeZone(String tzDesc, String tzValue)
        {
            TZName = tzValue;
            TZDesc = tzDesc;
        }

        public override string ToString()
        {
            return TZDesc;
        }
    }
    // This is the information for Java TimeZone that is not in the MIN database list.
    public class JavaTZNotFoundinTZDB : System.IEquatable<JavaTZNotFoundinTZDB>
    {
        public String TZName;
        // These are the TimeZoeon base offsets (with DST) from UTC time.
        public TimeSpan UTCOffset;
        public TimeSpan UTCDSTOffset;

        // true if this timezone support DST.
        public bool HasDST
        {
            get
            {
                // The test reads the Minutes and Hours parts of the gap. Offsets of 1:00 and 2:00
                // give Hours 1, so the result is true. Offsets of 5:30 and 5:45 give 15 minutes,
                // so the result is false.
                if (UTCDSTOffset.Subtract(UTCOffset).Minutes > 20 || UTCDSTOffset.Subtract(UTCOffset).Hours > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The whole-hour form passes zero minutes for both offsets.
        /// </summary>
        public JavaTZNotFoundinTZDB(String tzName, int utcHour, int utcDSTHour)
            : this(tzName, utcHour, 0, utcDSTHour, 0)
        {}

        public JavaTZNotFoundinTZDB(String tzName, int utcHour, int utcMin, int utcDSTHour, int utcDSTMin)
        {
            TZName = tzName;
            TimeSpan utcOffset = new TimeSpan(utcHour, utcMin, 0);
            TimeSpan utcDSTOffset = new TimeSpan(utcDSTHour, utcDSTMin, 0);
            UTCOffset = utcOffset;
            UTCDSTOffset = utcDSTOffset;
        }

        /// <summary>
        /// Only TZName is compared, ignoring case under the current culture, so two entries with
        /// different offsets still count as equal.
        /// </summary>
        public bool Equals(JavaTZNotFoundinTZDB other)
        {
            if (other == null)
                return false;

            // Should be unique.
            if( other.TZName.Equals(this.TZName, StringComparison.CurrentCultureIgnoreCase))
                return true;
            return false;
        }
    }
}
