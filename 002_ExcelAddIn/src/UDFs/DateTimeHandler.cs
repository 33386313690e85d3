/*
 * Turns the start and end arguments of a UDF into a date range held in startDate and endDate. Each
 * side may be a plain or locale date, a timestamp, a period code such as "2023q2", an alias such
 * as "lmend", "incept_date", or any of these followed by offsets like "-1m+2d". The text "sd" or
 * "ed" lets one side be written relative to the other. After the constructor has normalised the
 * strings, parseDate sends a lone start to parseAbbreviateDateString and a pair to
 * parseDateString, which resolves each side through parseSingleDateString. validateDate then
 * checks order and future dates, and any failure leaves a localized message in ErrorMessage.
 */
using ExcelAddIn.Utils;
using ExcelDna.Integration;
using MIMICShared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExcelAddIn.UDFs
{
    public class DateTimeHandler
    {
        #region Constants Section

        /// <summary>
        /// parseSingleDateString maps this exact text to 1901-01-01 before any offset parsing.
        /// </summary>
        public static readonly string INCEPTION_DATE = "incept_date";
        /// <summary>
        /// These letters mark the frequency in an offset; getDashNumber accepts the letter only as
        /// the first or last character, as in "3m" or "m3".
        /// </summary>
        public static readonly char[] DASHCODE_FREQS = { 'x', 'y', 'g', 's', 'q', 'c', 'm', 'w', 'd' };
        public static readonly string ALIAS_DATES_LATEST = "latest";
        /// <summary>
        /// "latest" is also the base that parseSingleDateString uses when nothing is left after the
        /// offsets are stripped, as with "-1m".
        /// </summary>
        public static readonly string[] ALIAS_DATES_SHORT = new string[] { "lyend", "lqend", "lmend", "lwend", "ldend", "lsyend", "lmktclose", "latest" };
        public static readonly string[] ALIAS_DATES_LONG = new string[] { "lastyearend", "lastquarterend", "lastmonthend", "lastweekend",
                                                                         "lastdayend", "lastsemiyearend", "lastmarketclose"};

        /// <summary>
        /// SD means the end text refers to the start ("sd"), ED means the start text refers to the
        /// end ("ed"), and Error means both sides do or a side refers to itself.
        /// </summary>
        protected enum CheckSEEDResult
        {
            SD = 1,
            ED = 2,
            None = 3,
            Error = 4
        }
        #endregion

        /// <summary>
        /// Stored trimmed and lower-cased by the three-argument constructor; parseDate calls
        /// CompareTo on both, so they must be non-null before it runs.
        /// </summary>
        public string start { get; set; }
        public string end { get; set; }
        public string formula { get; set; }
        /// <summary>
        /// Hold DateTime.Now after construction; getAliasDate and the code paths that shift dates
        /// use these incoming values as their base, and parseDate replaces them with midnight
        /// dates.
        /// </summary>
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }

        // Returns current date
        public static DateTime getToday()
        {
            // Dropping the time lets "endDate >= getToday()" hold for any end falling on today.
            DateTime dtNow = DateTime.Now;
            return new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);
        }

        /// <summary>
        /// Returns the day before now, stepping back further while EPIDateUtil calls it a weekend,
        /// so on a Monday it returns the Friday; the time of day is kept.
        /// </summary>
        public static DateTime getYesterday()
        {
            DateTime dtNow = DateTime.Now;

            //Move back 1 day from today and return this date - YesterDay
            dtNow = dtNow.AddDays(-1);
            while (EPIDateUtil.isWeekend(dtNow))
            {
                //Step back 1 working day from YesterDay
                dtNow = dtNow.AddDays(-1);
            }

            return dtNow;
        }

        private string errorMessage = "";
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
            }
        }

        /// <summary>
        /// Leaves start and end null, so they must be set before parseDate is called.
        /// </summary>
        public DateTimeHandler()
        {
        }

        public string getStartDate()
        {
            return EPIDateUtil.getISODate(startDate);
        }

        public string getEndDate()
        {
            return EPIDateUtil.getISODate(endDate);
        }

        /// <summary>
        /// Returns false with errorMessage set on any failure; on success startDate and endDate
        /// hold date-only values that have passed validateDate.
        /// </summary>
        public bool parseDate(bool isFutureDateAllowed)
        {
            var dtStart = this.startDate;
            var dtEnd = this.endDate;
            if (start.CompareTo("") == 0)
            {
                errorMessage = XMLSetting.getTextInfo("LPT_NULL_PARA");
                return false;
            }
            // A start with no end is treated as a whole period, so "2023q2" alone supplies both
            // bounds.
            if (end.CompareTo("") == 0)
            {
                if (!parseAbbreviateDateString(ref dtStart, ref dtEnd, start))
                {
                    errorMessage = XMLSetting.getTextInfo("PARA_DATES_ERROR");
                    return false;
                }
            }
            else
            {
                if (!parseDateString(this.start, this.end, ref dtStart, ref dtEnd, this.formula))
                {
                    errorMessage = XMLSetting.getTextInfo("PARA_DATES_ERROR");
                    return false;
                }
            }

            // The time part is discarded so the comparisons in validateDate work on whole days
            // only.
            startDate = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day);
            endDate = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day);

            if (!validateDate(isFutureDateAllowed))
            {
                return false;
            }
            return true;
        }

        private bool validateDate(bool isFutureDateAllowed)
        {
            if (this.startDate > this.endDate)
            {
                errorMessage = XMLSetting.getTextInfo("LPT_TIME_END_AFTER_START");
                return false;
            }

            DateTime dtToday = getToday();
            if (isFutureDateAllowed)
            {
                // When future dates are allowed, an end of today or later passes only inside the
                // current year: with today 2024-05-10, an end of 2024-12-31 passes and 2025-01-31
                // fails.
                if (this.endDate >= getToday())
                {
                    if (endDate.Year != dtToday.Year)
                    {
                        errorMessage = XMLSetting.getTextInfo("LPT_TIME_FUTUREDATE_START_END");
                        return false;
                    }
                }
            }
            else
            {
                // Otherwise the end must fall no later than yesterday.
                if (this.endDate >= getToday())
                {
                    errorMessage = XMLSetting.getTextInfo("LPT_TIME_FUTURE_START_END");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Lower-casing makes alias and code matching case-insensitive, while upper-casing the
        /// formula suits the "MSDATE" check in parseSingleDateString.
        /// </summary>
        public DateTimeHandler(string start, string end, string formula)
        {
            this.start = start.Trim().ToLower();
            this.end = end.Trim().ToLower();
            this.formula = formula.Trim().ToUpper();
            this.startDate = DateTime.Now;
            this.endDate = DateTime.Now;
        }

        #region alias date
        /// <summary>
        /// The letters are tested in the order q, m, w, d, s, and the first one present wins
        /// whatever its position. The text before it must be a four-character year and the text
        /// after it a period number. For "2023q2", Jan 1 2023 moves one quarter, and EPIDateUtil
        /// gives that quarter's first and last day. "2023" alone is the whole year, and a numeric
        /// year-month such as "202303" is month 3.
        /// </summary>
        protected static bool parseAbbreviateDateString(ref DateTime dtStart, ref DateTime dtEnd, string date)
        {
            string year = "", period = ""; ;
            MsFrequency freq = MsFrequency.Daily;

            if (date.Contains('q'))
            {
                year = date.Substring(0, date.IndexOf('q'));
                freq = MsFrequency.Quarterly;
                period = date.Substring(date.IndexOf('q') + 1);
            }
            else if (date.Contains('m'))
            {
                year = date.Substring(0, date.IndexOf('m'));
                freq = MsFrequency.Monthly;
                period = date.Substring(date.IndexOf('m') + 1);
            }
            else if (date.Contains('w'))
            {
                year = date.Substring(0, date.IndexOf('w'));
                freq = MsFrequency.Weekly;
                period = date.Substring(date.IndexOf('w') + 1);
            }
            else if (date.Contains('d'))
            {
                year = date.Substring(0, date.IndexOf('d'));
                freq = MsFrequency.Daily;
                period = date.Substring(date.IndexOf('d') + 1);
            }
            else if (date.Contains('s'))
            {
                year = date.Substring(0, date.IndexOf('s'));
                freq = MsFrequency.SemiAnnually;
                period = date.Substring(date.IndexOf('s') + 1);
            }
            else if (date.Length == 4)
            {
                year = date;
                freq = MsFrequency.Annually;
                period = "1";
            }
            else if (date.Length > 4 && RegexUtils.isNumberic(date) && SharedUtils.isYearMonth(date))
            {
                year = date.Substring(0, 4);
                freq = MsFrequency.Monthly;
                period = date.Substring(4);
            }
            else
            {
                return false;
            }
            year = year.Trim();
            period = period.Trim();
            if (year.CompareTo("") == 0 || year.Length != 4 || period.CompareTo("") == 0)
            {
                return false;
            }
            int y = 0, p = 0;
            try
            {
                // A non-digit year or period such as "20a3q1" throws here and is logged and
                // reported as false instead of propagating.
                y = int.Parse(year); p = int.Parse(period);
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogDebug(string.Format("Error occured while parse date string {0} , {1}", date, ex.Message));
                return false;
            }
            DateTime firstDayOfYear = new DateTime(y, 1, 1);
            firstDayOfYear = FrequencyUtil.DateMove(firstDayOfYear, freq, p - 1);
            dtStart = EPIDateUtil.getFreqStartDay(firstDayOfYear, freq);
            dtEnd = EPIDateUtil.getFreqEndDay(firstDayOfYear, freq);

            // An end that has not finished yet, such as the current quarter's end, is pulled back
            // to the last weekday.
            if (dtEnd >= getToday())
            {
                dtEnd = getYesterday();
            }
            return true;
        }

        private static bool getSign(ref int sign, string seperator)
        {
            if (seperator.CompareTo("+") == 0)
            {
                sign = 1;
            }
            else if (seperator.CompareTo("-") == 0)
            {
                sign = -1;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits an offset such as "3m" or "m3" into its frequency letter and count. A letter in
        /// the middle, a missing letter or a non-numeric count returns false.
        /// </summary>
        protected static bool getDashNumber(string dashcodeString, ref int dashNumber, ref string freq)
        {
            int index = dashcodeString.IndexOfAny(DASHCODE_FREQS);
            string number = "";
            if (index == -1)
            {
                return false;
            }
            if (index == 0)
            {
                freq = dashcodeString.Substring(0, 1);
                number = dashcodeString.Substring(1);
            }
            else if (index == dashcodeString.Length - 1 && index >= 1)
            {
                freq = dashcodeString.Substring(index);
                number = dashcodeString.Substring(0, index);
            }
            else
            {
                return false;
            }
            if (!RegexUtils.isNumberic(number, out dashNumber))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends (frequency, (sign, count)) to the list; "-3m" becomes ("m", (-1, 3)).
        /// </summary>
        private static bool parseDashCodePeriod(ref List<KeyValuePair<string, KeyValuePair<int, int>>> dashcodes, string dashcodeString, string seperator)
        {
            int sign = 1;
            if (!getSign(ref sign, seperator))
            {
                return false;
            }
            int number = 0;
            string freq = "d";
            if (!getDashNumber(dashcodeString, ref number, ref freq))
            {
                return false;
            }
            dashcodes.Add(new KeyValuePair<string, KeyValuePair<int, int>>(freq, new KeyValuePair<int, int>(sign, number)));
            return true;
        }

        /// <summary>
        /// Spaces are removed, then dt is moved relative to its own incoming value. "lastdayend"
        /// and "latest" go back one calendar day, while "lastmarketclose" also skips weekends. Text
        /// that is not an alias returns false with dt unchanged.
        /// </summary>
        protected static bool getAliasDate(ref DateTime dt, string date)
        {
            date = date.Replace(" ", "");
            if (!ALIAS_DATES_SHORT.Contains(date) && !ALIAS_DATES_LONG.Contains(date))
            {
                return false;
            }
            if (date.CompareTo("lastyearend") == 0 || date.CompareTo("lyend") == 0)
            {
                dt = McDateUtil.AllGetLastYearEndDate(dt);
            }
            else if (date.CompareTo("lastquarterend") == 0 || date.CompareTo("lqend") == 0)
            {
                dt = McDateUtil.AllGetLastQuarterEndDate(dt);
            }
            else if (date.CompareTo("lastmonthend") == 0 || date.CompareTo("lmend") == 0)
            {
                dt = McDateUtil.AllGetLastMonthEndDate(dt);
            }
            else if (date.CompareTo("lastweekend") == 0 || date.CompareTo("lwend") == 0)
            {
                dt = McDateUtil.AllGetLastWeekEndDate(dt);
            }
            else if (date.CompareTo("lastdayend") == 0 || date.CompareTo("ldend") == 0)
            {
                dt = dt.AddDays(-1);
            }
            else if (date.CompareTo("lastsemiyearend") == 0 || date.CompareTo("lsyend") == 0)
            {
                dt = McDateUtil.GetLastPeriodEnd(dt, MsFrequency.SemiAnnually);
            }
            else if (date.CompareTo("lastmarketclose") == 0 || date.CompareTo("lmktclose") == 0)
            {
                dt = dt.AddDays(-1);
                while (EPIDateUtil.isWeekend(dt))
                {
                    dt = dt.AddDays(-1);
                }
            }
            else if (date.CompareTo("latest") == 0)
            {
                dt = dt.AddDays(-1);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// The error test rejects both sides referring to each other, "sd" inside the start, and
        /// "ed" inside the end.
        /// </summary>
        protected static CheckSEEDResult checkSDED(string start, string end)
        {
            bool endHasED = start.Contains("ed");
            bool startHasSD = end.Contains("sd");
            if (startHasSD == true && endHasED == true || (start.Contains("sd") || end.Contains("ed")))
            {
                return CheckSEEDResult.Error;
            }
            if (endHasED == true)
            {
                return CheckSEEDResult.ED;
            }
            if (startHasSD == true)
            {
                return CheckSEEDResult.SD;
            }
            return CheckSEEDResult.None;
        }

        #region parse DateTime
        /// <summary>
        /// A start that begins with a sign gets "ed" in front, so "-1y" means one year before the
        /// end. The side being referred to is parsed first and written back as a local date string,
        /// and that string replaces the leading "sd" or "ed". For example, start "2023-01-31" with
        /// end "sd+3m" makes the end "&lt;start date&gt;+3m".
        /// </summary>
        protected static bool parseDateString(string start, string end, ref DateTime dtStart, ref DateTime dtEnd, string formula)
        {
            if (start.StartsWith("-") || start.StartsWith("+"))
            {
                start = "ed" + start;
            }
            CheckSEEDResult sdEdResult = checkSDED(start, end);
            if (sdEdResult == CheckSEEDResult.Error)
            {
                return false;
            }
            else if (sdEdResult == CheckSEEDResult.SD)
            {
                if (!parseSingleDateString(start, ref dtStart, true, formula))
                {
                    return false;
                }
                start = EPIDateUtil.getLocalDate(dtStart);
                if (end.StartsWith("sd"))
                {
                    end = end.Substring("sd".Length);
                    end = start + end;
                }
                if (!parseSingleDateString(end, ref dtEnd, false, formula, true))
                {
                    return false;
                }
            }
            else if (sdEdResult == CheckSEEDResult.ED)
            {
                if (!parseSingleDateString(end, ref dtEnd, false, formula, true))
                {
                    return false;
                }
                end = EPIDateUtil.getLocalDate(dtEnd);
                if (start.StartsWith("ed"))
                {
                    start = start.Substring("ed".Length);
                    start = end + start;
                }
                if (!parseSingleDateString(start, ref dtStart, true, formula))
                {
                    return false;
                }
            }
            else
            {
                if (!parseSingleDateString(start, ref dtStart, true, formula))
                {
                    return false;
                }
                if (!parseSingleDateString(end, ref dtEnd, false, formula, true))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tries the current culture first, then the culture from LocaleInfo.
        /// </summary>
        public static bool TryParseDate(string dateStr, out DateTime dt)
        {
            if (DateTime.TryParse(dateStr, out dt))
            {
                return true;
            }
            else if (DateTime.TryParse(dateStr, LocaleInfo.GetCurrentInfo(), System.Globalization.DateTimeStyles.None, out dt))
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Offsets are peeled off from the right. "2023-01-31-1m" yields ("m",(-1,1)) and then
        /// stops at "31" because it has no frequency letter, so the dashes of an ISO date stay part
        /// of the base. The base is then resolved as an alias, a parsed date, a timestamp or a
        /// period code, using the period end when isEndDate is set.
        /// </summary>
        public static bool parseSingleDateString(string date, ref DateTime dt, bool isStartDate, string formula, bool isEndDate = false)
        {
            if (INCEPTION_DATE == date)
            {
                dt = new DateTime(1901, 1, 1);
                return true;
            }
            List<KeyValuePair<string, KeyValuePair<int, int>>> dashCodePeriodList = new List<KeyValuePair<string, KeyValuePair<int, int>>>();
            char[] sepChar = new char[2] { '+', '-' };
            int seperatorIndex = date.LastIndexOfAny(sepChar);
            while (seperatorIndex != -1)
            {
                string dashCodePeriodString = date.Substring(seperatorIndex + 1);
                string seperator = date.Substring(seperatorIndex, 1);
                if (!parseDashCodePeriod(ref dashCodePeriodList, dashCodePeriodString, seperator))
                {
                    break;
                }
                date = date.Substring(0, seperatorIndex);
                seperatorIndex = date.LastIndexOfAny(sepChar);
            }


            if (date.CompareTo("") == 0)
            {
                date = ALIAS_DATES_LATEST;
            }

            bool isAliasDate = getAliasDate(ref dt, date);
            if (!isAliasDate)
            {
                DateTime dtStart = DateTime.Now, dtEnd = DateTime.Now;
                if (!(TryParseDate(date, out dt)) && !(EPIDateUtil.parseFromTimestamp(date, out dt)))
                {
                    if (parseAbbreviateDateString(ref dtStart, ref dtEnd, date))
                    {
                        dt = isEndDate ? dtEnd : dtStart;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // The list was filled right to left, so walking it backwards applies the leftmost
            // offset first.
            for (int ii = dashCodePeriodList.Count - 1; ii >= 0; --ii)
            {
                KeyValuePair<string, KeyValuePair<int, int>> dashCodePeriod = dashCodePeriodList[ii];
                EPIDateUtil.MoveDashcodeDate(ref dt, dashCodePeriod.Key, dashCodePeriod.Value.Key, dashCodePeriod.Value.Value, true);
            }

            // A start built from an alias or offsets moves one day later, so "lyend" as a start
            // lands on the day after that year end.
            if (isStartDate && (dashCodePeriodList.Count != 0 | isAliasDate))
            {
                dt = dt.AddDays(1);
            }
            // For a non-nested UDF formula, a start whose own start argument or formula mentions
            // MSDATE is also moved one day later.
            if (isStartDate && !isAliasDate && !String.IsNullOrEmpty(formula) && FormulaUtils.startWithUDF(formula) && !FormulaUtils.isNestedFormula(formula))
            {
                FormulaParser parser = new FormulaParser(formula);
                parser.parseFormula(FormulaParserPurpose.CHECK_START_DATE_REFERENCE);
                string innerStart = parser.getStartDate();
                string innerStartFormula = parser.getStartDateFormula();
                if (innerStart.Contains("MSDATE") || innerStartFormula.Contains("MSDATE"))
                {
                    dt = dt.AddDays(1);
                }
            }
            return true;
        }
        #endregion
    }
}
