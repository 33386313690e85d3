/*
 * Static helpers shared by the Excel data services. They turn the pipe- and comma-separated
 * column, symbol and feed strings read from the sheet into structured values, build API query
 * strings and group feeds by source. The seasonal helpers move a date range onto one year that has
 * Feb 29, so a full-season date list can be built, and they list the years newest first. In gross
 * symbols a literal comma or equals sign is escaped with a leading apostrophe: EscapeValue4Display
 * adds that escape, and gross-symbol parsing removes it after finding each value by its length in
 * the original text. Every member is static and no state is kept between calls.
 */
using SelraVik.Class;
using SelraVik.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Collections.Specialized;
using MIMICShared;

namespace SelraVik.Services
{
    /// <summary>
    /// Derived services such as ExcelDataServiceCurve call these statics directly; the class
    /// declares no fields.
    /// </summary>
    public class ExcelDataServiceBase
    {
        #region Utilities, Mulitiple Symbol Support [ParseColsMetaColsFromString|GetYearsForSeasonalData] - (ExcelAddIn - Common :2250)

        /// <summary>
        /// Returns the first leap year from fromDate.Year through toDate.Year, or fromDate.Year
        /// when there is none; for 2013 to 2015 the result is 2013, which has no Feb 29.
        /// </summary>
        private static int GetYearForDates(DateTime fromDate, DateTime toDate)
        {
            var fromYear = fromDate.Year;
            var toYear = toDate.Year;
            var yearWithFeb29 = fromYear;
            for(var tmpYear = fromYear; tmpYear <= toYear; tmpYear++)
            {
                if(DateTime.IsLeapYear(tmpYear))
                {
                    yearWithFeb29 = tmpYear;
                    break;
                }
            }
            return yearWithFeb29;
        }

        /// <summary>
        /// The method will try to create a list of dates including leap day(feb 29th) for seasonal data purpose.
        /// Example: Given fromDate (2010/2/1) and toDate(2013/4/30), the method will start from 2012,
        /// create intervals for 2012/2/1 to 2012/4/30. 
        /// So returned list will include 2012/02/29 which totally are 90 dates. 
        /// (The next leap year is 2016, not in this intervals)
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        protected static List<DateTime> GetDatesForSeasonalData(DateTime fromDate, DateTime toDate)
        {
            var ret = new List<DateTime>();
            // Only the month and day of each input are kept, and both move onto the chosen year. A
            // Feb 29 in either input always lands on a leap year, because that input's own year is
            // inside the search range.
            var startYear = GetYearForDates(fromDate, toDate);
            
            var from = new DateTime(startYear, fromDate.Month, fromDate.Day);
            var to = new DateTime(startYear, toDate.Month, toDate.Day);
            // When the to month/day falls before the from month/day, as with Nov 1 to Feb 28, from
            // is after to in the same year and the list comes back empty.
            for(var dt = from; dt <= to; dt = dt.AddDays(1))
                ret.Add(dt);
            return ret;
        }

        /// <summary>
        /// The method will return a list of integer years for seasonal data,
        /// Example: fromDate (2010/2/1) and toDate (2013/4/30), method will return 
        /// IList&lt;int&gt;() {2013, 2012, 2011, 2010}
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        protected static IList<int> GetYearsForSeasonalData(DateTime fromDate, DateTime toDate)
        {
            var years = new List<int>();
            // Counts down from toDate.Year so the newest year comes first; the list is empty when
            // fromDate is in a later year.
            for (int y = toDate.Year; y >= fromDate.Year; y--)
                years.Add(y);
            return years;
        }

        /// <summary>
        /// Row 0 is the header row and column 0 is skipped. Each header cell from column 1 on must
        /// hold non-null integer text, because Convert.ToInt32 throws FormatException on anything
        /// else.
        /// </summary>
        public static IList<int> GetYearForColumns(object[,] newDataArray)
        {
            var years = new List<int>();
            for (var col = 1; col <= newDataArray.GetUpperBound(1); col++)
                years.Add(Convert.ToInt32(newDataArray[0, col].ToString()));
            return years;
        }

        public static Tuple<TimeAverageUnit, string, string> GetConversinalParasFromString(string column, bool containsFormulas)
        {
            var allItems = column.Trim().Split('|');
            var timeConversion = string.Empty;
            var tAvgUnit = TimeAverageUnit.Default;
            // With formulas the layout is fn|col|time|currency|unit; without them it is
            // col|time|currency|unit, so every index shifts down by one.
            if ((containsFormulas && allItems.Length > 2) || (!containsFormulas && allItems.Length > 1))
            {
                timeConversion = containsFormulas ? allItems[2] : allItems[1];
            }
            
            if(!string.IsNullOrEmpty(timeConversion))
            {
                TimeAverageUnit temp;
                // The parse ignores case; text that names no TimeAverageUnit member leaves the
                // value at Default.
                if (Enum.TryParse(timeConversion, true, out temp))
                    tAvgUnit = temp;
            }

            var currency = string.Empty;
            if ((containsFormulas && allItems.Length > 3) || (!containsFormulas && allItems.Length > 2))
            {
                currency = containsFormulas ? allItems[3] : allItems[2];
                // "Default" in any letter case means no override and becomes empty. For example,
                // without formulas "Close|x|USD|default" yields currency "USD" and unit "".
                if (currency.Equals("Default", StringComparison.CurrentCultureIgnoreCase)) currency = "";
            }

            var unit = string.Empty;
            if ((containsFormulas && allItems.Length > 4) || (!containsFormulas && allItems.Length > 3))
            {
                unit = containsFormulas ? allItems[4] : allItems[3];
                if (unit.Equals("Default", StringComparison.CurrentCultureIgnoreCase)) unit = "";
            }
            return new Tuple<TimeAverageUnit, string, string>(tAvgUnit, currency, unit);
        }

        /// <summary>
        /// Splits on commas that are at parenthesis depth zero and outside double quotes, lazily.
        /// For example, a,f(b,c),"d,e" yields a, f(b,c) and "d,e".
        /// </summary>
        public static IEnumerable<String> ParseCommaDelimited(String str)
        {
            int? copyFrom = null;
            int scopeLevel = 0;
            int doublequoteLevel = 0;
            for (int i = 0; i < str.Length; ++i)
            {
                // A double quote switches between inside and outside a quoted run; the quote
                // characters stay in the yielded text.
                if (str[i] == '"')
                {
                    if (doublequoteLevel == 0)
                        ++doublequoteLevel;
                    else
                        --doublequoteLevel;
                }
                else if (str[i] == ',' && scopeLevel == 0 && doublequoteLevel == 0)
                {
                    // copyFrom is null until the first split, so the first field starts at index
                    // 0.
                    var value = str.Substring(copyFrom.GetValueOrDefault(), i - copyFrom.GetValueOrDefault());
                    yield return value;
                    copyFrom = i + 1;
                }
                else if (str[i] == '(')
                {
                    ++scopeLevel;
                }
                else if (str[i] == ')')
                {
                    --scopeLevel;
                }
            }
            // The text after the last split is always yielded, so an empty input gives one empty
            // string and a trailing comma gives a final empty field.
            var returnValue = str.Substring(copyFrom.GetValueOrDefault());
            yield return returnValue;
        }

        public static IEnumerable<FeedFields> ParseColsMetaColsFromString(string colStr)
        {
            if (string.IsNullOrEmpty(colStr))
            {
                yield break;
            }
            var allCols = colStr.Split(',');
            for (var j = 0; j < allCols.Length; j++)
            {
                if (string.IsNullOrEmpty(allCols[j]))
                    continue;
                var oneCol = allCols[j].Trim();
                var feedField = new FeedFields { fieldName = oneCol };
                if (oneCol.StartsWith("@"))
                {
                    feedField.IsMetaColumn = true;
                    feedField.fieldName = oneCol.Remove(0, 1);
                }
                yield return feedField;
            }
        }

        /// <summary>
        /// Yields one comma-joined string of symbol values per row, in the dictionary's enumeration
        /// order and without the row name; a null list yields nothing.
        /// </summary>
        public static IEnumerable<string> GetKeyValuesWoNameFromPreviewList(List<BasketControlRow> rows)
        {
            if (rows == null)
            {
                yield break;
            }
            foreach (var row in rows)
            {
                yield return string.Join(",", row.BasketRowSymbols.Values.ToList());
            }
        }

        #endregion

        #region Gross Symbol(WithStrangeString) - META DATA
        /// <summary>
        /// Works in two passes: the query parser finds each key and the length of its value, then
        /// the original text is read at those positions so escaped characters come back intact.
        /// </summary>
        public static Dictionary<string, string> GetKeyValuesForGrossSymbols(string grossSymbol)
        {
            var keyValuePairs = GetKvpsFromGrossSymbol(grossSymbol);
            return GetKeyValuesForGrossSymbols(grossSymbol, keyValuePairs);
        }

        /// <summary>
        /// Each escape pair (apostrophe-comma, apostrophe-equals) becomes the two-character
        /// placeholder "||", so value lengths stay equal to those in the original. A literal &amp;
        /// becomes | so it can't split pairs, and the remaining unescaped commas become &amp;
        /// separators.
        /// </summary>
        private static NameValueCollection GetKvpsFromGrossSymbol(string grossSymbol)
        {
            return HttpUtility.ParseQueryString(
                    grossSymbol.Replace("',", "||").Replace("'=", "||").Replace("&", "|").Replace(",", "&"));
        }

        private static Dictionary<string, string> GetKeyValuesForGrossSymbols(
            string grossSymbol, NameValueCollection keyValuePairs)
        {
            // start is a cursor into the original text. It moves forward by the key length, past
            // the '=', then by the value length plus one separator.
            int start = 0;
            string grossString = grossSymbol;
            string[] keys = keyValuePairs.AllKeys;
            var ret = new Dictionary<string, string>();
            for (int i = 0; i < keyValuePairs.Count; ++i)
            {
                string key = keys[i];
                // The parser files an entry that has no '=' under a null key, and such entries are
                // skipped here.
                if (key == null)
                    continue;
                start += key.Length;
                string value = keyValuePairs[i];
                // Example: A=1,B=x',y parses to A→1 and B→x||y. For A, start 1 hits '=', moves to
                // 2 and reads "1", then start becomes 4. For B, start 5 hits '=', moves to 6 and
                // reads 4 characters, x',y, which unescape to x,y.
                for (; start < grossString.Length && grossString[start] != '='; ++start) { }
                // Steps over the '=' unless it is the last character.
                if (start < grossString.Length - 1)
                    ++start;
                if (grossString.Length > start)
                {
                    var val = grossString.Substring(start, value.Length);
                    val = RemoveEscapeChars(val);
                    ret.Add(keyValuePairs.Keys[i], val.Trim());
                }
                start += value.Length;
                ++start;
            }
            return ret;
        }
        #endregion

        #region Common Basic Utilities
        /// <summary>
        /// Drops null and empty entries and trims the rest; a null array yields nothing.
        /// </summary>
        public static IEnumerable<string> TrimSpaces(string[] keys)
        {
            if (keys == null)
            {
                yield break;
            }
            foreach (var key in keys)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    yield return key.Trim();
                }
            }
        }

        /// <summary>
        /// Backslashes are doubled before commas get one, so the added escape is not doubled
        /// itself: a,b\c becomes a\,b\\c.
        /// </summary>
        public static string EscapeCharsInValue4Api(string oneValue)
        {
            oneValue = oneValue.Replace(@"\", @"\\");
            oneValue = oneValue.Replace(",", @"\,");
            return oneValue;
        }

        /// <summary>
        /// Puts '?' before the first pair when the url has none and '&amp;' otherwise. Keys are
        /// URL-encoded; values are API-escaped and then URL-encoded, so the pair s=a,b is written
        /// as s=a%5c%2cb.
        /// </summary>
        public static string BuildQueryString(string url, params KeyValuePair<string, string>[] pairs)
        {
            var sb = new StringBuilder();
            sb.Append(url);
            bool firstParam = !url.Contains("?");
            foreach ( KeyValuePair<string,string> keyValue in pairs)
            {
                if (firstParam)
                {
                    sb.Append("?");
                    firstParam = false;
                }
                else
                    sb.Append("&");

                sb.Append(HttpUtility.UrlEncode(keyValue.Key));
                sb.Append("=");
                sb.Append(HttpUtility.UrlEncode(EscapeCharsInValue4Api(keyValue.Value)));
            }
            return sb.ToString();
        }

        public static SortedList<string, List<Feed>> PopulateSourcesFeeds(List<Feed> feedList)
        {
            // Keyed and ordered by source name; each source's list starts with a placeholder
            // entry.
            var ret = new SortedList<string, List<Feed>>();
            foreach (var feed in feedList)
            {
                string source = feed.DataSource;
                // SortedList rejects a null key, so a feed whose DataSource is null throws here.
                if (!ret.ContainsKey(source))
                {
                    var defaultFeed = new Feed
                    {
                        DataSource = source,
                        Name = "** Select a Feed **"
                    };
                    var feeds = new List<Feed>{ defaultFeed };
                    // Only the first feed of a source is checked with ValidFeedName; later feeds
                    // are added whenever the list does not already contain them by Equals.
                    if(Feed.ValidFeedName(feed.Name))
                    feeds.Add(feed);
                    ret[source] = feeds;
                }
                else
                {
                    var feeds = ret[source];
                    if (feeds != null && !feeds.Contains(feed))
                        feeds.Add(feed);
                }
            }
            //sort dictionary
            for(var i=0; i < ret.Count; ++i)
            {
                var source = ret.Keys[i];
                // Sorting uses Feed's own ordering, which also decides where the placeholder ends
                // up.
                ret[source].Sort();
            }
            return ret;
        }
        #endregion

        
        #region EscapeChars
        /// <summary>
        /// Puts an apostrophe before each comma and equals sign so the value can sit inside a gross
        /// symbol; RemoveEscapeChars reverses this.
        /// </summary>
        protected static string EscapeValue4Display(string oneValue)
        {
            oneValue = oneValue.Replace(",", "',");
            oneValue = oneValue.Replace("=", "'=");
            return oneValue;
        }

        private static string RemoveEscapeChars(string oneValue)
        {
            oneValue = oneValue.Replace("',", ",");
            oneValue = oneValue.Replace("'=", "=");
            return oneValue;
        }
        #endregion

        public static void AppendTimeZoneIfExists(object[,] dataArray, string tz)
        {
            if (string.IsNullOrEmpty(tz))
                return;
            if (dataArray == null)
                return;
            // Labels the top-left header cell: "Date" with tz "UTC" becomes "Date (UTC)". A null
            // array or empty tz leaves the cell unchanged.
            dataArray[0, 0] = dataArray[0, 0] + " (" + tz + ")";
        }
    }
}
