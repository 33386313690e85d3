/*
 * Builds the pieces of time series requests: query-string fragments for the plain feed API, a
 * form-encoded request body, and a multi-line script for the formula API. Most Get...Str methods
 * return either an empty string or a fragment that starts with '&', so a caller can append them
 * one after another behind the path from GetFeedNameStr. GenerateFormulaRequestBody fills separate
 * builders for product, date, time series, formula, union, header and as.csv sections and joins
 * them in that fixed order; the wording of each equation comes from the injected
 * IFormulaRequestGenerator. Before writing anything, it changes the MpTimeSeries it is given: it
 * trims the intraday times and may assign function letters to selected columns.
 */
using Unity;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Web;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class;
using SelraVik.Services.Formula;
using SelraVik.Utils;
using EvdaNex.RTD;
using Utilities;
using Utilities.Conversions;

namespace SelraVik.Services
{
    public class TimeSeriesUrlComponentGenerator : ITimeSeriesUrlComponentGenerator
    {
        /// <summary>
        /// Set once in the constructor and used only by the formula script methods to write
        /// product, time series, formula, date and as.csv pieces.
        /// </summary>
        private IFormulaRequestGenerator FormulaRequestGenerator { get; }
        // constants

        private static readonly string JS_FROM_DATE_SYNTAX = "Parameters.getString(\"fromDateTime\", {0})";
        /// <summary>
        /// The {0} placeholder in these two wrappers receives either a quoted date literal or a
        /// today() expression built from the relative-date templates below.
        /// </summary>
        private static readonly string JS_TO_DATE_SYNTAX = "Parameters.getString(\"toDateTime\", {0})";
        /// <summary>
        /// {0} takes one of the add function names and {1} takes a signed count, e.g. "addMonths"
        /// with -3 gives today().addMonths(-3).format("yyyy-MM-dd").
        /// </summary>
        private static readonly string JS_RELATIVE_DATE_FROMDATE_SYNTAX = "today().{0}({1}).format(\"yyyy-MM-dd\")";
        /// <summary>
        /// Same as the from-date template, but formatted with T23:59:59 so that the end date covers
        /// the whole of its last day.
        /// </summary>
        private static readonly string JS_RELATIVE_DATE_TODATE_SYNTAX = "today().{0}({1}).format(\"yyyy-MM-ddT23:59:59\")";
        private static readonly string JS_TODAY_TODATE_SYNTAX = "today().format(\"yyyy-MM-ddT23:59:59\")";
        private static readonly string JS_FUNCTION_PERIOD_ADD_DAYS = "addDays";
        private static readonly string JS_FUNCTION_PERIOD_ADD_MONTHS = "addMonths";
        private static readonly string JS_FUNCTION_PERIOD_ADD_YEARS = "addYears";

        // constructor
        public TimeSeriesUrlComponentGenerator(IFormulaRequestGenerator formulaRequestGenerator)
        {
            FormulaRequestGenerator = formulaRequestGenerator;
        }

        //public methods

        public string GetFeedNameStr(bool showChanges, string feedName)
        {
            // The path ends in '?', and the parameter fragments that follow each bring their own
            // leading '&'. For example, showChanges true turns feed "F" into "F/ts/changes?".
            return feedName + (showChanges ?  "/ts/changes?" : "/ts?");
        }

        /// <summary>
        /// Reads only mpts.FromDate and hands it to the private overload together with the all-data
        /// flag.
        /// </summary>
        public string GetFromDateStr(bool isAllData, string feedName, MpTimeSeries mpts)
        {
            return GetFromDateStr(mpts.FromDate, isAllData);
        }

        //private methods

        private string GetFromDateStr(string fromDate, bool isAllData)
        {
            var fromDateParameterStr = string.Empty;
            // When all data is requested or no date is set, no fromDateTime parameter is sent at
            // all.
            if (string.IsNullOrEmpty(fromDate) || isAllData)
            {
                return fromDateParameterStr;
            }
            
            // The date is passed through as it is, without escaping or encoding, so a value D
            // gives "&fromDateTime=D".
            fromDateParameterStr = "fromDateTime" + '=' + fromDate;
            return '&' + fromDateParameterStr;
        }


        public string GetToDateStr(bool isAllData, string feedName, MpTimeSeries mpts)
        {
            return GetToDateStr(mpts.ToDate, isAllData);
        }

        private string GetToDateStr(string todate, bool isAllData)
        {
            var toDateParameterStr = string.Empty;
            if (string.IsNullOrEmpty(todate) || isAllData)
            {
                return toDateParameterStr;
            }

            // The date is expected without a time, because the end-of-day time is always appended.
            // A value D becomes "&toDateTime=DT23:59:59".
            var toDateWithTime = todate + "T23:59:59";
            toDateParameterStr = "toDateTime" + '=' + toDateWithTime;
            return '&' + toDateParameterStr;
        }

        /// <summary>
        /// A null list gives an empty string. Any non-null list gives at least "&amp;cols=", even
        /// when every column is filtered out below.
        /// </summary>
        public string GetColumnsStr(IList<FeedFields> columnsAsFeedFields)
        {
            if (columnsAsFeedFields == null)
            {
                return string.Empty;
            }

            StringBuilder ColumnsStr = new StringBuilder();
            ColumnsStr.Append("&cols=");
            IEnumerable<string> fieldDisplayNames = columnsAsFeedFields.Select(ff => ff.fieldDisplayName);

            // Commas are written only between columns that are kept, so skipped entries leave no
            // empty slots. For example, display names "A", " ", "B" give "&cols=" followed by
            // encoded A, a comma and encoded B.
            bool firstTime = true;
            // we would never send blank (empty or whitespace) field names or "insertTimes" or start with hidden field
            foreach (string column in fieldDisplayNames)
            {
                if (string.IsNullOrEmpty(column)) continue;
                // Also skips names that are only whitespace. Kept names are trimmed before they
                // are escaped.
                if (string.IsNullOrEmpty(column.Trim())) continue;
                if (column.Equals("insertTimes", StringComparison.CurrentCultureIgnoreCase)) continue;   // insertTimes is always handled separately by GetInsertTimesStr
                if (column.StartsWith("@")) continue;   // do NOT send @Dimoffset or other script variable

                if (!firstTime) ColumnsStr.Append(",");
                firstTime = false;
                // The name is first escaped for the API and then URL-encoded. UrlEncode turns a
                // literal comma into %2c, so it cannot be mistaken for the separator written
                // above.
                string column4API = ExcelDataServiceBase.EscapeCharsInValue4Api(column.Trim());
                ColumnsStr.Append(HttpUtility.UrlEncode(column4API));
            }
            return ColumnsStr.ToString();
        }

        /// <summary>
        /// Nothing is sent unless the as-of option is selected and a date is present. The time part
        /// is appended directly to asOfDate, so asOfDate must hold only a date.
        /// </summary>
        public string GetAsOfDateStr(bool asOfDateSelected, string asOfDate, bool asOfTimeChecked, string asOfTime)
        {
            if (!asOfDateSelected || string.IsNullOrEmpty(asOfDate))
            {
                return string.Empty;
            }

            // asOfTime defaults to the end of the day: "T23:59:59"... 
            string asOfTimeStr = "T23:59:59";

            // ...unless a time has actually been specified. (ie Us All Day is false and a time has been provided.)
            if (asOfTimeChecked && StringUtil.IsNotNullOrEmpty(asOfTime))
            {
                // Keeps the supplied time from its 'T' onward. If the value has no 'T', the
                // end-of-day default is used.
                asOfTimeStr = GetAsOfTimeValue(asOfTime);

            }

            // finally, format the two parts together...
            return '&' + "asOfDateTime" + '=' + asOfDate + asOfTimeStr;
        }

        public string GetAsOfTimeValue(string asOfTime)
        {
            // The value is upper-cased first, so the returned suffix is always upper-case. For
            // example, "dt10:30" becomes "DT10:30", 'T' is found at index 1, and "T10:30" is
            // returned.
            string asOfTimeUpper = asOfTime.ToUpper();
            int indexOfT = asOfTimeUpper.IndexOf("T", StringComparison.CurrentCultureIgnoreCase);
            if (indexOfT == -1)
            {
                // default if asOfTime is only a Date
                return "T23:59:59";
            }
            // The substring starts at the 'T' itself, so the caller can append it directly after a
            // date.
            return asOfTimeUpper.Substring(indexOfT);


        }

        /// <summary>
        /// Adds the parameter only when the flag is set; otherwise it adds nothing.
        /// </summary>
        public string GetShowMostRecentValuesStr(bool showMostRecentValues)
        {
            return (showMostRecentValues ? "&ldp=true" : string.Empty);
        }

        /// <summary>
        /// Maps the fill option label shown to the user onto skip or fill parameters. Null and
        /// unknown labels give an empty string, the same as "No Fill". "Fill End" is a forward fill
        /// that also sets forceDateRange=true; GetJSStartDateStr treats this label specially too.
        /// </summary>
        public string GetFillOptionsStr(string selectedFillOption)
        {
            switch (selectedFillOption)
            {
                case "No Fill":
                    return string.Empty;
                case "Skip All NaN's":
                    return "&skip=ALL_NANS";
                case "Skip Any NaN's":
                    return "&skip=ANY_NAN";
                case "Fill Blank":
                    return "&fill=WITH_BLANK";
                case "Fill Zero":
                    return "&fill=WITH_ZERO";
                case "Fill Forward":
                    return "&fill=FORWARD";
                case "Fill End":
                    return "&fill=FORWARD&forceDateRange=true";
                case "Fill Backward":
                    return "&fill=BACKWARD";
                case "Fill NaN":
                    return "&fill=WITH_NAN";
                default:
                    return string.Empty;
            }
        }


        public string GetNumUnitsStr(string selectedFillOption, int numUnits)
        {
            // Only the exact label "No Fill" suppresses the count, so an unknown or null label
            // with a positive count still sends it. For example, ("Fill Forward", 3) gives
            // "&numUnits=3".
            if (selectedFillOption == "No Fill" || numUnits <= 0)
            {
                // NumUnits is not provided if there is no fill
                // or, if no numUnits were selected by the user
                return string.Empty;
            }

            return "&numUnits=" + numUnits;
        }

        public string GetTimeUnitsStr(string selectedFillOption, string timeUnits)
        {
            // As with GetNumUnitsStr, only "No Fill" suppresses the unit. An unrecognised unit
            // label then falls to the default case and gives an empty string.
            if (selectedFillOption == "No Fill")
            {
                return string.Empty;
            }

            switch (timeUnits)
            {
                case "Minutes":
                    return "&timeUnits=" + "MINUTE";
                case "Hours":
                    return "&timeUnits=" + "HOUR";
                case "Days":
                    return "&timeUnits=" + "DAY";
                case "Weeks":
                    return "&timeUnits=" + "WEEK";
                case "Months":
                    return "&timeUnits=" + "MONTH";
                case "Quarters":
                    return "&timeUnits=" + "QUARTER";
                case "Years":
                    return "&timeUnits=" + "YEAR";
                default:
                    return string.Empty;
            }
        }

        public string GetTradingPatternDaysStr(bool forceTradingPatternDays, int? tradingPatternDays)
        {
            if (!forceTradingPatternDays)
            {
                return string.Empty;
            }

            // Only exactly 5 selects the five-letter pattern. Null or any other number selects the
            // seven-letter one.
            string dowPattern = tradingPatternDays == 5 ? "MTWHF" : "MTWHFSD";

            return "&dowPattern=" + dowPattern;
        }

        public string GetInsertTimesStr(bool includeInsertTimes, bool isFormulaPreview)
        {
            // formula preview only - always include insertTimes, otherwise we cannot graph changing values
            // which do not include insert time.

            if (!includeInsertTimes && !isFormulaPreview)
            {
                return string.Empty;
            }

            return "&insertTimes=true";
        }

        /// <summary>
        /// The result is a bare unit word with no '&amp;' prefix. The first symbol with a
        /// non-default average unit decides it; if there is none, the feed's default unit is looked
        /// up with the given credentials, and a blank feed name gives "".
        /// </summary>
        public string GetExactTimeAveragesStr(IEnumerable<MpTimeSeriesSymbols> Symbols, string feed, string email, string password)
        {
            string str = GetSymbolColumnsTimeUnitStr(Symbols);
            if (!string.IsNullOrWhiteSpace(str))
            {
                return str;
            }

            if (string.IsNullOrWhiteSpace(feed))
            {
                return "";
            }

            return FeedDataService.GetDefaultTimeUnitForFeed(feed, email, password);
        }

        /// <summary>
        /// Symbols are scanned in order, and the first symbol whose unit matches one of the cases
        /// below decides the result. Default units, and units not listed in the switch, fall
        /// through to the next symbol.
        /// </summary>
        private string GetSymbolColumnsTimeUnitStr(IEnumerable<MpTimeSeriesSymbols> Symbols)
        {
            if (Symbols == null)
            {
                return string.Empty;
            }

            foreach (MpTimeSeriesSymbols symbol in Symbols.ToList())
            {
                if (symbol.TimeAverageUnit == TimeAverageUnit.Default)
                {
                    continue;
                }

                switch (symbol.TimeAverageUnit)
                {
                    case TimeAverageUnit.Yearly:
                        return "YEAR";
                    case TimeAverageUnit.Quarterly:
                        return "QUARTER";
                    case TimeAverageUnit.Monthly:
                        return "MONTH";
                    case TimeAverageUnit.Weekly:
                        return "WEEK";
                    case TimeAverageUnit.Daily:
                        return "DAY";
                    case TimeAverageUnit.Hourly:
                        return "HOUR";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns the unit from GetSymbolColumnsTimeUnitStr into an averaging request. For example,
        /// a first symbol with Monthly gives "&amp;timeUnits=MONTH&amp;groupBy=AVERAGE"; if no
        /// symbol has a unit, nothing is sent.
        /// </summary>
        public string GetTimeAveragesStr(IEnumerable<MpTimeSeriesSymbols> Symbols)
        {
            string str = GetSymbolColumnsTimeUnitStr(Symbols);
            if (string.IsNullOrWhiteSpace(str))
            {
                return string.Empty;
            }

            return string.Format("{0}{1}{2}", "&timeUnits=", str, "&groupBy=AVERAGE");
        }

        public string GetTimeZoneStr(MpTimeSeries timeSeries, string feedName)
        {
            if (timeSeries == null)
            {
                return "";
            }

            // A time zone is sent only for feeds that FeedDataService reports as intraday. Daily
            // feeds get nothing, even when a zone is selected.
            if (!FeedDataService.IsIntradayFeed(feedName, timeSeries.Email, timeSeries.Password))
            {
                return "";
            }

            string t = timeSeries.SelectedTimeZone;
            if (string.IsNullOrWhiteSpace(t))
            {
                // A blank selection falls back to the default time zone from LDSSettings.
                t = EvdaNex.RTD.RTDHelper.LDSSettings.DefaultTimeZone;
            }

            // The zone is trimmed, escaped for the API and URL-encoded, the same way column names
            // are.
            string encodedTimezone = HttpUtility.UrlEncode(ExcelDataServiceBase.EscapeCharsInValue4Api(t.Trim()));
            return string.Format("{0}{1}", "&timezone=", encodedTimezone);
        }

        /// <summary>
        /// Each dictionary entry becomes key=value1,value2, and entries are joined by '&amp;'. Keys
        /// are appended as they are, while each value is escaped and URL-encoded. A key with an
        /// empty list still produces "key=".
        /// </summary>
        public string GenerateRequestBody(IDictionary<string, List<string>> symbolList)
        {
            StringBuilder sb = new StringBuilder();
            bool firstTime = true;
            foreach (var item in symbolList)
            {
                if (!firstTime) sb.Append("&");
                firstTime = false;
                bool isFirstParam = true;
                sb.Append(item.Key).Append("=");
                foreach (string value in item.Value)
                {
                    if (!isFirstParam) sb.Append(",");
                    isFirstParam = false;
                    string v = ExcelDataServiceBase.EscapeCharsInValue4Api(value);
                    sb.Append(HttpUtility.UrlEncode(v));
                }
            }

            return sb.ToString();
        }

        #region ProfileString

        #region PRIVATE PROPERTIES

        /// <summary>
        /// Resolved from the Unity container only when AppendFunctionLetterForRefresh actually has
        /// letters to assign.
        /// </summary>
        private IConversionUtils ConversionUtils { get; set; }

        #endregion PRIVATE PROPERTIES

        #region PRIVATE METHODS

        /// <summary>
        /// Makes no change if any selected column of any symbol already has a function letter.
        /// Otherwise, every column without a letter gets one made from a single running counter
        /// that spans all symbols.
        /// </summary>
        private void AppendFunctionLetterForRefresh(IEnumerable<MpTimeSeriesSymbols> symbols)
        {
            if (symbols == null) return;
            foreach (var item in symbols)
            {
                if (item == null || item.SelectedColumns == null) continue;
                
                foreach (FeedFields feedFields in item.SelectedColumns)
                {
                    if (! string.IsNullOrWhiteSpace(feedFields.FunctionLetter)) return;   // there is a field letter already, it is TS with AsOf, when re-calc, MPTImeSeries will re-generale this profile, don't need to work on refresh function letter
                }
            }

            ConversionUtils = UnityUtils.UnityContainer.Resolve<IConversionUtils>();

            
            // The counter also advances for a null symbol or a symbol with no column list. For
            // example, [two columns, null, one column] uses 1 and 2, skips 3, and uses 4.
            var i = 1;
            foreach (var item in symbols)
            {
                if (item == null || item.SelectedColumns == null)
                {
                    ++i;
                    continue;
                }
                foreach (FeedFields feedFields in item.SelectedColumns)
                {
                    // Only blank letters are filled in, but the counter advances for every column,
                    // so the numbers follow each column's position.
                    if (string.IsNullOrWhiteSpace(feedFields.FunctionLetter)) feedFields.FunctionLetter = ConversionUtils.ConvertNumberToSequentialLetter(i);
                    ++i;
                }
            }
        }

        /// <summary>
        /// Does nothing when startTime is empty. Otherwise, it finds the position of 'T' in the
        /// current IntradayFromTime and cuts both startTime and endTime just after that position.
        /// This assumes endTime is at least as long as startTime.
        /// </summary>
        private void ResetIntradayTime(string startTime, string endTime, MpTimeSeries mp)
        {
            if (StringUtil.IsNotNullOrEmpty(startTime))
            {
                int indexOfT = mp.IntradayFromTime.IndexOf("T", StringComparison.CurrentCultureIgnoreCase);
                if (indexOfT != -1)
                {
                    // get intraday start/end time
                    startTime = startTime.Substring(indexOfT + 1);
                    endTime = endTime.Substring(indexOfT + 1);
                }

                // For example, an IntradayFromTime of "DT09:00" becomes "09:00". A value without
                // 'T' is written back unchanged.
                mp.IntradayFromTime = startTime;
                mp.IntradayToTime = endTime;
            }
        }

        /// <summary>
        /// A null row gives an empty symbol. Otherwise, only the row's first selected column is
        /// copied, and it takes the row's function letter.
        /// </summary>
        private MpTimeSeriesSymbols CreateSymbol(BasketControlRow row)
        {
            if (row == null)
            {
                return new MpTimeSeriesSymbols();
            }

            MpTimeSeriesSymbols symbol = new MpTimeSeriesSymbols(row);
            symbol.SelectedColumns = new List<FeedFields>();
            if (row.SelectedColumns != null && row.SelectedColumns.Count > 0)
            {
                FeedFields columnField = new FeedFields(row.SelectedColumns[0]) { FunctionLetter = row.BasketRowFunctionLetter };
                symbol.SelectedColumns.Add(columnField);
            }

            return symbol;
        }
        #region JAVASCRIPT

        /// <summary>
        /// Returns Parameters.getString("fromDateTime", default), where the default depends on the
        /// case. All data uses the earliest date, or ten years before ToDateTime when the fill is
        /// "Fill End". Relative-to-today uses a today() expression. Every other case uses the
        /// quoted FromDate.
        /// </summary>
        public string GetJSStartDateStr(MpTimeSeries mpts)
        {
            var jsStartDateStr = "\"" + mpts.FromDate + "\"";
            bool isAllData = mpts.SelectedPeriod == Enum.GetName(typeof(TimePeriod), TimePeriod.AllData);
            if (isAllData)
            {
                jsStartDateStr = "\"0001-01-01\"";
                if (isAllData && mpts.SelectedFillOption == "Fill End")
                {
                    DateTime startDate = mpts.ToDateTime;
                    startDate = startDate.AddYears(-10);
                    jsStartDateStr = "\"" + startDate.ToString("yyyy-MM-dd") + "\"";
                }
            }
            else if (mpts.RelativeChecked && mpts.TodayChecked)
            {
                string relativePeriodJSFunctionName = JS_FUNCTION_PERIOD_ADD_DAYS; //"addDays";
                // Weeks are turned into days, and a blank or unknown period keeps addDays with the
                // raw count. For example, RelativeTime 2 with "Weeks" gives
                // today().addDays(-14).format("yyyy-MM-dd").
                int netNumberOfPeriods = mpts.RelativeTime;

                switch ((string.IsNullOrWhiteSpace(mpts.SelectedPeriod)) ? "" : mpts.SelectedPeriod.ToLower())
                {
                    case "years":
                        relativePeriodJSFunctionName = JS_FUNCTION_PERIOD_ADD_YEARS;
                        break;
                    case "months":
                        relativePeriodJSFunctionName = JS_FUNCTION_PERIOD_ADD_MONTHS;
                        break;
                    case "weeks":
                        relativePeriodJSFunctionName = JS_FUNCTION_PERIOD_ADD_DAYS;
                        netNumberOfPeriods = netNumberOfPeriods * 7;
                        break;
                    case "days":
                        relativePeriodJSFunctionName = JS_FUNCTION_PERIOD_ADD_DAYS;
                        break;
                }
                // always subtract from today for a "Relative" start date
                netNumberOfPeriods = netNumberOfPeriods * (-1);

                jsStartDateStr = string.Format(JS_RELATIVE_DATE_FROMDATE_SYNTAX, relativePeriodJSFunctionName, netNumberOfPeriods);
            }

            return string.Format(JS_FROM_DATE_SYNTAX, jsStartDateStr);
        }

        /// <summary>
        /// Returns Parameters.getString("toDateTime", default), where the default is built as
        /// follows. All data, or Today without a forward offset, ends today at 23:59:59. Today with
        /// a non-zero forward offset moves ahead of today. Otherwise, the quoted ToDate with
        /// T23:59:59 is used. A relative setting has no effect unless Today is checked.
        /// </summary>
        public string GetJSEndDateStr(MpTimeSeries mpts)
        {
            bool isAllData = mpts.SelectedPeriod == Enum.GetName(typeof(TimePeriod), TimePeriod.AllData);

            string jsEndDateStr = "\"" + mpts.ToDate + "T23:59:59\"";

            // all data is always today till today
            if (isAllData)
            {
                jsEndDateStr = JS_TODAY_TODATE_SYNTAX; // "today().format(\"yyyy-MM-ddT23:59:59\")";
            }
            else if (mpts.TodayChecked)
            {
                if (mpts.RelativeChecked && mpts.RelativeTimeForward != 0)
                {
                    string relativePeriodJSFunctionName = JS_FUNCTION_PERIOD_ADD_DAYS;
                    // Unlike the start date, the forward count is not negated. For example, 1 with
                    // "Months" gives today().addMonths(1).format("yyyy-MM-ddT23:59:59").
                    int netNumberOfPeriods = mpts.RelativeTimeForward;
                    switch ((string.IsNullOrWhiteSpace(mpts.SelectedPeriodForward)) ? "" : mpts.SelectedPeriodForward.ToLower())
                    {
                        case "years":
                            relativePeriodJSFunctionName = JS_FUNCTION_PERIOD_ADD_YEARS;
                            break;
                        case "months":
                            relativePeriodJSFunctionName = JS_FUNCTION_PERIOD_ADD_MONTHS;
                            break;
                        case "weeks":
                            relativePeriodJSFunctionName = JS_FUNCTION_PERIOD_ADD_DAYS;
                            netNumberOfPeriods = netNumberOfPeriods * 7;
                            break;
                        case "days":
                            relativePeriodJSFunctionName = JS_FUNCTION_PERIOD_ADD_DAYS;
                            break;
                    }

                    jsEndDateStr = string.Format(JS_RELATIVE_DATE_TODATE_SYNTAX, relativePeriodJSFunctionName, netNumberOfPeriods);
                }
                else
                {
                    jsEndDateStr = JS_TODAY_TODATE_SYNTAX; // "today().format(\"yyyy-MM-ddT23:59:59\")";
                }
            }

            return string.Format(JS_TO_DATE_SYNTAX, jsEndDateStr);
        }

        #region ProfileString

        /// <summary>
        /// Each section is written into its own builder, so the final script order stays fixed
        /// (products, dates, time series, formulas, union, header, as.csv) even though the symbol
        /// loop mixes sections. withResultHeader adds the header section, and isFormulaPreview
        /// expands the rows that formula tokens refer to.
        /// </summary>
        public string GenerateFormulaRequestBody(MpTimeSeries mpTimeSeries, bool withResultHeader, bool isFormulaPreview)
        {
            StringBuilder productSetupSb = new StringBuilder();
            StringBuilder fromToDateTimeSb = new StringBuilder();
            StringBuilder timeSeriesSetupSb = new StringBuilder();
            StringBuilder formulaSetupSb = new StringBuilder();
            StringBuilder unionSb = new StringBuilder();
            StringBuilder asCvsSb = new StringBuilder();
            StringBuilder csvHeaderSb = new StringBuilder();
            bool isAllData = mpTimeSeries.SelectedPeriod == Enum.GetName(typeof(TimePeriod), TimePeriod.AllData);
            // Intraday times apply only when neither All Day nor all-daily-feeds is set.
            // Otherwise, empty strings are passed and ResetIntradayTime leaves the stored times
            // unchanged.
            var currentStartTime = !mpTimeSeries.AllDayChecked && !mpTimeSeries.AllDailyFeeds ? mpTimeSeries.IntradayFromTime : "";
            var currentEndTime = !mpTimeSeries.AllDayChecked && !mpTimeSeries.AllDailyFeeds ? mpTimeSeries.IntradayToTime : "";
            ResetIntradayTime(currentStartTime, currentEndTime, mpTimeSeries);


            string fromDate = GetJSStartDateStr(mpTimeSeries);
            string toDate = GetJSEndDateStr(mpTimeSeries);

            fromToDateTimeSb.Append(FormulaRequestGenerator.GenerateDateEquation("$FROM_DATE", fromDate));
            fromToDateTimeSb.Append(FormulaRequestGenerator.GenerateDateEquation("$TO_DATE", toDate));

            fromToDateTimeSb.AppendLine();

            // Function letters are assigned before any equation is generated from the symbols.
            AppendFunctionLetterForRefresh(mpTimeSeries.Symbols);

            foreach (MpTimeSeriesSymbols mpTimeSeriesSymbols in mpTimeSeries.Symbols)
            {
                // In all-data mode, both date flags passed to GenerateTimeSeriesEquations are
                // false.
                string fromDateStr = isAllData ? string.Empty : mpTimeSeries.FromDate;
                string toDateStr = isAllData ? string.Empty : mpTimeSeries.ToDate;

                if (!mpTimeSeriesSymbols.IsFormula)
                {
                    productSetupSb.AppendLine(FormulaRequestGenerator.GenerateProductEquations(mpTimeSeriesSymbols));
                    timeSeriesSetupSb.AppendLine(FormulaRequestGenerator.GenerateTimeSeriesEquations(mpTimeSeriesSymbols, !string.IsNullOrEmpty(fromDateStr), !string.IsNullOrEmpty(toDateStr), mpTimeSeriesSymbols.TimeAverageUnit, mpTimeSeries));
                }
                else
                {
                    if (isFormulaPreview)
                    {
                        // In preview mode, the basket row behind each token is expanded as well.
                        // Function rows become formula equations under the row's letter, other
                        // rows become product and time series equations, and tokens without a
                        // BasketControlRow are skipped.
                        IList<IFormulaTokenSymbolized> symbolizedFormulaTokens = mpTimeSeriesSymbols.SymbolizedFormulaTokens;

                        for (int j = 0; j < symbolizedFormulaTokens.Count; ++j)
                        {
                            BasketControlRow row = symbolizedFormulaTokens[j].BasketControlRow as BasketControlRow;
                            MpTimeSeriesSymbols symbol = CreateSymbol(row);
                            if (row != null)
                            {
                                if (row.BasketRowIsFunction)
                                {
                                    formulaSetupSb.AppendLine(FormulaRequestGenerator.GenerateFormulaEquation(row.BasketRowFunctionLetter, symbol.SymbolizedFormulaTokens));
                                }
                                else
                                {
                                    productSetupSb.AppendLine(FormulaRequestGenerator.GenerateProductEquations(symbol));
                                    timeSeriesSetupSb.AppendLine(FormulaRequestGenerator.GenerateTimeSeriesEquations(symbol, !string.IsNullOrEmpty(fromDateStr), !string.IsNullOrEmpty(toDateStr), symbol.TimeAverageUnit, mpTimeSeries));
                                }
                            }
                        }
                    }
                    // The symbol's own formula equation is written whether or not this is a
                    // preview.
                    formulaSetupSb.AppendLine(FormulaRequestGenerator.GenerateFormulaEquation(mpTimeSeriesSymbols.FormulaLetter, mpTimeSeriesSymbols.SymbolizedFormulaTokens));
                }
            }

            // Builds "var unionResult = union(...)" from each visible symbol's csv parameters. The
            // first-piece flag is cleared only after a non-empty piece is written, which tells
            // GenerateAsCsvParameters whether anything has been written yet.
            unionSb.Append("var").Append(" ").Append("unionResult").Append(" ").Append("=").Append(" ").Append("union").Append('(');
            bool isFirstSymbolized = true;
            foreach (var item in mpTimeSeries.Symbols)
            {
                if (item.IsFormulaReferenceHiddenColumn)
                {
                    continue;
                }
                string asCsvStr = FormulaRequestGenerator.GenerateAsCsvParameters(item, ",", isFirstSymbolized, false);
                if (StringUtil.IsNotNullOrEmpty(asCsvStr))
                {
                    unionSb.Append(asCsvStr);
                    isFirstSymbolized = false;
                }
            }

            unionSb.Append(')').AppendLine();

            // remove #N/A rows
            unionSb.Append("unionResult").Append(" ").Append("=").Append(" ").Append("drop_nans").Append('(')
                    .Append("unionResult").Append(')').AppendLine();

            // With times "09:00" and "17:00", this adds unionResult =
            // when_time_within(unionResult,"09:00","17:00") after drop_nans.
            if (!mpTimeSeries.AllDayChecked && !mpTimeSeries.AllDailyFeeds &&
                StringUtil.IsNotNullOrEmpty(mpTimeSeries.IntradayFromTime) && StringUtil.IsNotNullOrEmpty(mpTimeSeries.IntradayToTime))
            {
                // when from/to time are all zero and dataset has only daily data, LDS will not be able to handle when_time_within functions (will throw error)
                // we keep the original unionResult logics unchanged

                unionSb.Append("unionResult").Append(" ").Append("=").Append(" ").Append("when_time_within").Append('(')
                   .Append("unionResult").Append(",")
                   .Append("\"")
                   .Append(mpTimeSeries.IntradayFromTime)
                   .Append("\"")
                   .Append(",")
                   .Append("\"")
                   .Append(mpTimeSeries.IntradayToTime)
                   .Append("\"")
                   .Append(')').AppendLine();
            }

            // The header is applied after all filtering and before as.csv, so it labels the final
            // columns.
            GenerateResultHeader(withResultHeader, mpTimeSeries.Symbols, csvHeaderSb);

            asCvsSb.Append("as.csv").Append('(')
                .Append("unionResult")
                .Append(')')
                .AppendLine();


            StringBuilder sb = new StringBuilder();
            // The section order here is the order in which the script runs.
            sb.Append(productSetupSb).Append(fromToDateTimeSb).Append(timeSeriesSetupSb).Append(formulaSetupSb).Append(unionSb).Append(csvHeaderSb).Append(asCvsSb);

            return sb.ToString();
        }

        /// <summary>
        /// Writes var headers = ["Date", ...] followed by unionResult = header(unionResult,
        /// headers). The separator passed in closes one quoted name and opens the next. If no
        /// symbol contributes a name, the list comes out as ["Date",""].
        /// </summary>
        private void GenerateResultHeader(bool withResultHeader, IEnumerable<MpTimeSeriesSymbols> symbols, StringBuilder headerSb)
        {
            if (!withResultHeader) return;
            if (symbols == null) return;
            if (headerSb == null) return;
            headerSb.Append("var").Append(" ").Append("headers").Append(" ").Append("=").Append(" ").Append('[')
                .Append("\"").Append("Date").Append("\"").Append(",").Append("\"");
            bool isFirstSymbolized = true;
            
            foreach (MpTimeSeriesSymbols symbol in symbols)
            {
                if (symbol.IsFormulaReferenceHiddenColumn)
                {
                    continue;
                }
                string asCsvStr = FormulaRequestGenerator.GenerateAsCsvParameters(symbol, "\"" + "," + "\"", isFirstSymbolized, true);
                if (StringUtil.IsNotNullOrEmpty(asCsvStr))
                {
                    headerSb.Append(asCsvStr);
                    isFirstSymbolized = false;
                }

            }

            headerSb.Append("\"").Append(']').AppendLine();
            

            headerSb.Append("unionResult").Append(" ").Append("=").Append(" ").Append("header").Append('(')
                .Append("unionResult").Append(",").Append("headers").Append(')')
                .AppendLine();
        }

        #endregion ProfileString

        #endregion JAVASCRIPT

        #endregion PRIVATE METHODS
        #endregion ProfileString

    }
}
