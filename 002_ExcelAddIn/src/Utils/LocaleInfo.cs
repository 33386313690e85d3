using System;
using System.Linq;
using ExcelDna.Integration;
using System.Threading;
using System.Globalization;
using MIMICShared;

namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Reads the current culture and caches it until RefreshNeed is set to true again.
    /// </summary>
    public class LocaleInfo
    {
        public static bool RefreshNeed = true;
        static CultureInfo _cultureInfo = null;

        internal class State
        {
            public CultureInfo Result { get; set; }
        }

        public static CultureInfo GetCurrentInfo()
        {
            if (!RefreshNeed && _cultureInfo != null)
            {
                return _cultureInfo;
            }
            // The culture is read on a new thread after clearing cached data, so it reflects the
            // current Windows regional settings rather than this thread's culture. Join makes the
            // call blocking.
            Thread.CurrentThread.CurrentCulture.ClearCachedData();
            var job = new Thread((s) => (s as LocaleInfo.State).Result = System.Threading.Thread.CurrentThread.CurrentCulture);
            LocaleInfo.State state = new State();
            job.Start(state);
            job.Join();
            _cultureInfo = state.Result;
            RefreshNeed = false;
            Helper.LogDebug("CurrentCulture: " + _cultureInfo?.ToString());
            return _cultureInfo;
        }

        private static string getNumberDecimalSeparator()
        {
            CultureInfo culture = GetCurrentInfo();
            return culture.NumberFormat.NumberDecimalSeparator;
        }

        private static string getNumberGroupSeparator()
        {
            CultureInfo culture = GetCurrentInfo();
            return culture.NumberFormat.NumberGroupSeparator;
        }

        /// <summary>
        /// Gets the date format of the logged in user
        /// </summary>
        /// <returns>The short date string format</returns>
        public static string getDateFormat()
        {
            CultureInfo culture = GetCurrentInfo();
            // Removes the quotes around the literal "г." in patterns that contain it, so the
            // format text uses it without quotes.
            return culture.DateTimeFormat.ShortDatePattern.Replace("'г.'", "г.");
        }

        /// <summary>
        /// Gets the language defined by the operating system
        /// </summary>
        /// <returns>the language, essentially</returns>
        public static string getLanguage()
        {
            CultureInfo culture = GetCurrentInfo();
            return culture.ThreeLetterISOLanguageName;
        }

        /// <summary>
        /// Gets a  numeric format based on the current Windows locale.
        /// </summary>
        /// <returns>A simple format (#,##0.00) appropriately punctuated for this locale.</returns>
        public static string getNumberFormat()
        {
            // For example, with group "," and decimal "." this gives "#,##0.00".
            return string.Format("#{0}##0{1}00", getNumberGroupSeparator(), getNumberDecimalSeparator());
        }

        public static string getNumberFormat(int decimalPrecision)
        {
            if (decimalPrecision < 0)
            {
                // A negative precision falls back to two decimals. A precision of 0 leaves a
                // trailing decimal separator, as in "#,##0.".
                return getNumberFormat();
            }
            string retFormat = string.Format("#{0}##0{1}", getNumberGroupSeparator(), getNumberDecimalSeparator());
            for (int i = 0; i < decimalPrecision; i++)
            {
                retFormat += "0";
            }
            return retFormat;
        }
    }
}
