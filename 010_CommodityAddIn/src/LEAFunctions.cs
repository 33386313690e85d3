using ExcelDna.Integration;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using MIMICShared;
using MIMICShared.Services;
using MIMICWPFLib.Infrastructure;
using MIMICXLUIFunc.ViewModel;
using SelraVik.Class;
using SelraVik.Services;
using SelraVik.Upload.ViewModels;
using EvdaNex.RTD;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using TORNERO.MarketPlace;
using Utilities;
using CultureInfo = System.Globalization.CultureInfo;

namespace CommodityAddIn
{
    public class LEAFunctions
    {
        /// <summary>
        /// Text returned to the cell in place of any result whenever Helper.IsAdvancedEntitled is
        /// false; the lookups test it before the Function Wizard check, so an unentitled user sees
        /// this text even inside the wizard.
        /// </summary>
        private static string NotEntitled = "You are not entitled to the function";

        /// <summary>
        /// Returned as the column description by BELDALORColDescription when the column is "Mid*",
        /// without calling the service; several other lookups refuse that column with
        /// MidStarNotCompatible instead.
        /// </summary>
        public const string MidStarColDesc = "(High of Symbol + Low of Symbol) /2";

        public const string MidStarNotCompatible = "mid* column not compatible";
        /// <summary>
        /// Returned by BELDALORColDescription for the "bar" column, which each other lookup here
        /// that takes a column refuses with BarColumnNotCompatible before reaching the service.
        /// </summary>
        public const string BarColDesc = "open, high, low, close";

        public const string BarColumnNotCompatible = "bar column not compatible";

        public static string BlankSymbol = "Symbol is blank";

        /// <summary>
        /// Composite format for a missing symbol; every caller in this class fills {0} with an
        /// empty string, so the cell shows the text ending in a colon and a space.
        /// </summary>
        public static string RelationNotExistFormat = "ERROR: Relation does not exist: {0}";

        /// <summary>
        /// Composite format for a missing column; as with the relation text, every caller passes an
        /// empty string for {0}.
        /// </summary>
        public static string ColumnNotExistFormat = "ERROR: Column does not exist: {0}";

        /// <summary>
        /// Returned by BELDALORContractMonth whenever a suffix cannot be read, a month-letter
        /// expiry is not a date, or the month-by-month expiry search runs out of months.
        /// </summary>
        private static string FailToGetContractMonth = "Fail to get contract month";

        /// <summary>
        /// Read from UnityUtils on each access; the lookups resolve IRelInfoService through it only
        /// after a cache miss, so cached answers never touch the container.
        /// </summary>
        private static IUnityContainer Container => UnityUtils.UnityContainer;

        /// <summary>
        /// Taken from Connect on each access; SubscribeExcelEvent is the only user here and
        /// publishes the on/off flag through it.
        /// </summary>
        private static IEventAggregator EventAggregator => Connect.EventAggregator;

        #region UDS

        /// <summary>
        /// In the Function Wizard a placeholder is returned so nothing is uploaded while the user
        /// edits arguments; otherwise the provider, feed and cell range go straight to
        /// MarketPlaceUploadViewModel.BatchUpload, whose returned text becomes the cell value. The
        /// three optional flags arrive as false when left out.
        /// </summary>
        [ExcelFunction(
            Description = "Upload Function",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!1830")]
        public static string BatchUpload(
            string provider,
            string feed,
            object[,] cellsRange,
            [ExcelArgument(Name = "GoldenCopy")] [Optional] bool goldenCopy,
            [ExcelArgument(Name = "PartialUpload")] [Optional] bool partialUpload,
            [ExcelArgument(Name = "ShowUploadStatus",
                Description = "Determine whether the upload status dialog pops out in the end"), Optional]
            bool showUploadStatus)
        {
            if (IsInFunctionWizard())
                return "Upload function";

            return MarketPlaceUploadViewModel.BatchUpload(provider, feed, cellsRange, goldenCopy, partialUpload,
                showUploadStatus);
        }

        [ExcelFunction(
            Description = "Market Place Time Series function",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!1770")]
        // ReSharper disable once InconsistentNaming
        public static object MORNGETTIMESERIES(
            object feedName,
            object keys,
            object fromDate,
            object toDate,
            object cols,
            object kvp)
        {
            return "Time Series Function";
        }

        [ExcelFunction(
            Description = "Market Place Forward Curve",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!1790")]
        // ReSharper disable once InconsistentNaming
        public static object MORNGETCURVE(
            object feedName,
            object roots,
            object fromDate,
            object toDate,
            object col,
            object kvp)
        {
            return "Forward Curve";
        }

        /// <summary>
        /// Returns the value half of the pair from GetLastDataPoint for the symbol's latest date. A
        /// missing login shows "Login Error", and any exception is logged with its message placed
        /// in the cell, so failures appear as text rather than as Excel errors. For example, a
        /// final CSV row "2024-03-14,78.5" gives the number 78.5 through ToCellValue.
        /// </summary>
        [ExcelFunction(
            Description = "Last Value function",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!1810")]
        // ReSharper disable once InconsistentNaming
        public static object MORNLDPVALUE(string feed, string keys, string column)
        {
            if (IsInFunctionWizard())
                return "Last Value function";

            // Feed and keys are both needed to build the request; column is not checked here, and
            // a null column is sent as an empty field value in the URL.
            if (string.IsNullOrEmpty(feed) || string.IsNullOrEmpty(keys))
                return "Missing feed or keys";
            try
            {
                string[] point = GetLastDataPoint(feed, keys, column, null, null);
                // The first element of the pair is the date cell and the second the value cell;
                // the cast to object lets the error text and the converted value share one
                // conditional.
                return point == null ? (object)"Login Error" : ToCellValue(point[1]);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Follows the same path as MORNLDPVALUE but returns the first cell of the last CSV row,
        /// which ToCellValue turns into a DateTime when it parses; "2024-03-14", for example,
        /// becomes that date and not text.
        /// </summary>
        [ExcelFunction(
            Description = "Last Value Date function",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!1810")]
        // ReSharper disable once InconsistentNaming
        public static object MORNLDPDATE(string feed, string keys, string column)
        {
            if (IsInFunctionWizard())
                return "Last Value Date function";

            if (string.IsNullOrEmpty(feed) || string.IsNullOrEmpty(keys))
                return "Missing feed or keys";
            try
            {
                string[] point = GetLastDataPoint(feed, keys, column, null, null);
                return point == null ? (object)"Login Error" : ToCellValue(point[0]);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Passes the date explicitly, so GetLastDataPoint skips its date-range query and adds a
        /// time-zone parameter to the request; a blank timezone uses the default from
        /// RTDHelper.LDSSettings. Excel converts the Date argument to DateTime before the call.
        /// </summary>
        [ExcelFunction(
            Description = "Value by Date function",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!1810")]
        // ReSharper disable once InconsistentNaming
        public static object MORNLDPVALBYDATE(string feed, string keys, string column, DateTime date, string timezone)
        {
            if (IsInFunctionWizard())
                return "Value by Date function";

            if (string.IsNullOrEmpty(feed) || string.IsNullOrEmpty(keys))
                return "Missing feed or keys";
            try
            {
                string[] point = GetLastDataPoint(feed, keys, column, date, timezone);
                return point == null ? (object)"Login Error" : ToCellValue(point[1]);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// The date and the value of the column's last data point for the symbol named by its keys, on the given day
        /// (in the given time zone) or, with no day, on the symbol's last date; null when no marketplace login is saved.
        /// </summary>
        private static string[] GetLastDataPoint(string feed, string keys, string column, DateTime? date, string timezone)
        {
            // Filled through ref by Credentials.SetCredentials; only loggedIn decides whether a
            // request is sent, and false returns null, which all three callers show as "Login
            // Error".
            string email = string.Empty, password = string.Empty;
            bool loggedIn = false;
            Credentials.SetCredentials(ref email, ref password, ref loggedIn, false);
            if (!loggedIn)
                return null;

            // The keys text is turned into key/value pairs once and reused for both the date-range
            // query and the request body.
            var keyValues = ExcelDataServiceBase.GetKeyValuesForGrossSymbols(keys);
            DateTime day;
            if (date.HasValue)
                day = date.Value;
            else
            {
                // With no date given, the symbol's end date from the range query picks the single
                // day to fetch; an empty or unparsable EndDate falls back to today, so a request
                // is still sent for today's date.
                var range = new MpTimeSeriesGetDateRange(feed, keyValues, email, password);
                range.QuerySynchronously();
                if (string.IsNullOrWhiteSpace(range.EndDate) || !DateTime.TryParse(range.EndDate, out day))
                    day = DateTime.Today;
            }
            // From and to are the same day, so the request asks for that one day only; the column
            // name is escaped for the API and then URL-encoded before it is appended as the field
            // list.
            string url = LDSConstants.URL + feed + LDSConstants.URL_TS
                + "&" + LDSConstants.FROM_DATE + "=" + day.ToString(LDSConstants.DATE_FORMAT)
                + "&" + LDSConstants.TO_DATE + "=" + day.ToString(LDSConstants.DATE_FORMAT) + LDSConstants.ATTACH_TIME_TO_END_DATE
                + LDSConstants.FIELD_COLUMNS + HttpUtility.UrlEncode(ExcelDataServiceBase.EscapeCharsInValue4Api(column ?? ""));
            // Only the by-date path sends a time zone; the value is trimmed after the default is
            // chosen, so an entry padded with spaces is sent without them.
            if (date.HasValue)
                url += LDSConstants.TIME_ZONE_PARA + HttpUtility.UrlEncode(ExcelDataServiceBase.EscapeCharsInValue4Api(
                    (string.IsNullOrWhiteSpace(timezone) ? RTDHelper.LDSSettings.DefaultTimeZone : timezone).Trim()));
            // The keys travel in the request body built by MpTimeSeriesGetDateRange.BuildKeysBody,
            // not in the URL; a null response is treated as empty text by the split below.
            string csv = new SecurityRequest(email, password).GetData(url, MpTimeSeriesGetDateRange.BuildKeysBody(keyValues),
                LDSConstants.CONTENT_TYPE_TEXT_CSV, LDSConstants.CONTENT_TYPE_WWW_FORM_URL_ENCODED);

            // A header line, then one line per date: the last line holds the date and, last, the column's value.
            var lines = (csv ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            // Nothing or only the header came back: both date and value become
            // LDSConstants.NoDataReturn, so the value and date functions show the same no-data
            // text instead of failing on an index.
            if (lines.Count <= 1)
                return new[] { LDSConstants.NoDataReturn, LDSConstants.NoDataReturn };
            // Blank lines, including a trailing newline, were dropped above, so the last entry is
            // the last data row; each cell loses surrounding spaces and double quotes. For
            // example, 2024-03-14, "78.5" gives the cells 2024-03-14 and 78.5, returned as date
            // first and value second even when middle columns exist.
            string[] cells = lines[lines.Count - 1].Split(',').Select(c => c.Trim().Trim('"')).ToArray();
            return new[] { cells[0], cells[cells.Length - 1] };
        }

        /// <summary>A number or a date as such; any other text as it is.</summary>
        private static object ToCellValue(string text)
        {
            // A double is tried first in the invariant culture, so "78.5" becomes 78.5 whatever
            // the user's locale. NumberStyles.Float allows a sign, a decimal point and an
            // exponent, so "1e3" becomes 1000. Only when that fails is a date tried, so
            // "2024-03-14" becomes a DateTime, and anything else, such as the no-data text, is
            // returned unchanged.
            double number;
            DateTime day;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
                return day;
            return text;
        }
        #endregion UDS


        /// <summary>
        /// Returns an RTD topic on the add-in's real-time server, with the symbol upper-cased and
        /// the column mapped by Helper.GetMappedColumn, so Excel keeps the cell tied to that topic
        /// and updates it as the server sends values. On any exception the error is logged and
        /// shown in a message box, and the cell receives the plain object created before the try.
        /// </summary>
        [ExcelFunction(
            Description = "Quote function",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!1520")]
        // ReSharper disable once InconsistentNaming
        public static object MORNGETQUOTE(
            [ExcelArgument(
                Name = "Symbol",
                Description = "is a symbol as defined in the real time database. Example: CL, NG, FB")]
            string Symbol,
            [ExcelArgument(
                Name = "Column",
                Description =
                    "is a column associated with a symbol in the real time database. Example: Close, Volume, Open Interest")]
            string Column)
        {
            if (IsInFunctionWizard())
                return AddinConstants.MORNGETQUOTE;

            var result = new object();

            try
            {
                var column = Helper.GetMappedColumn(Column);

                // Upper-casing makes "cl" and "CL" the same topic; a null Symbol throws on
                // ToUpperInvariant and ends in the catch with the error dialog.
                result = XlCall.RTD("EvdaNex.RTD", "", Symbol.ToUpperInvariant(), column);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return result;
        }

        /// <summary>
        /// Publishes true on SubscribeExcelEvent and returns it, so the cell shows the flag that
        /// was just published.
        /// </summary>
        [ExcelFunction(
            Description = "Subscribe Excel events so ribbons, menu items, buttons will be updated based on functions in selected cells",
            Category = "WelneDex",
            IsHidden = true)]
        public static bool MORNIconOn()
        {
            return SubscribeExcelEvent(true);
        }

        /// <summary>
        /// Publishes false on the same event and shows false in the cell.
        /// </summary>
        [ExcelFunction(
            Description = "UnSubscribe Excel events so ribbons, menu items, buttons will be updated based on functions in selected cells",
            Category = "WelneDex",
            IsHidden = true)]
        public static bool MORNIconOff()
        {
            return SubscribeExcelEvent(false);
        }

        /// <summary>
        /// Reads NetOffice.Settings.EnableEvents directly, so it reports that setting and not the
        /// last flag published by the two functions above.
        /// </summary>
        [ExcelFunction(
            Description = "Get SubscribeXLEvent flag",
            Category = "WelneDex",
            IsHidden = true)]
        public static bool MORNIconIsOn()
        {
            return NetOffice.Settings.EnableEvents;
        }

        /// <summary>
        /// Returns its argument unchanged, which is what MORNIconOn and MORNIconOff hand back to
        /// Excel.
        /// </summary>
        private static bool SubscribeExcelEvent(bool flag)
        {
#pragma warning disable 618
            // Warning 618 is the obsolete-member warning, and it is silenced only around this
            // Publish call.
            EventAggregator.GetEvent<SubscribeExcelEvent>().Publish(flag);
#pragma warning restore 618
            return flag;
        }

        #region Lookup functions

        /// <summary>
        /// Returns the pathway for the given symbol.
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns>Returns the pathway for the given symbol.</returns>
        [ExcelFunction(Description = "Returns the pathway for the given symbol.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!580")]
        public static object BELDALORPath(
            [ExcelArgument(Name = "Symbol", Description = "is a symbol as defined in the Pelvefen Commodity Database.")] string symbol)
        {
            // Entitlement is checked first and the wizard second, so the wizard shows the
            // description constant instead of calling the service on a half-typed symbol.
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORPathDesc;

            // An empty symbol is answered at once with the relation text; nothing is cached and no
            // usage is posted.
            if (string.IsNullOrEmpty(symbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            // Strips any path prefix and upper-cases, so "Energy:cl" and "CL" both use the cache
            // key "CL_path".
            string symbolWOPath = RemovePathFromSymbol(symbol);

            string key = symbolWOPath + "_path";

            // RefetchSelectedElement is a one-shot flag: the first lookup evaluated after it is
            // set removes only its own key and clears the flag, so only that call goes back to the
            // service while every other cached entry stays.
            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);

                SymbolHelper.RefetchSelectedElement = false;
            }
            // Usage is posted on every evaluation that gets past validation, whether or not the
            // answer is cached, because the post comes before the cache read.
            RTDHelper.PostUsage(AddinConstants.BELDALORPath, Helper.Username, Helper.Password, Helper.Settings.Host);

            // A hit returns the stored answer, which may be the "#ERROR" text cached from an
            // earlier empty reply; it stays until the key is removed through the refetch flag.
            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            // The service is resolved from the container only on a miss, and the stripped,
            // upper-cased symbol is what it receives.
            var result = Container.Resolve<IRelInfoService>().GetRelPathSync(symbolWOPath);

            // An empty reply becomes the text "#ERROR" in the cell, not an Excel error value, and
            // is cached like any other answer.
            if (string.IsNullOrEmpty(result))
                result = "#ERROR"; // indicate on the cell

            // Stored only when absent, so an entry already present under the key is not replaced.
            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        [ExcelFunction(
            Description = "Returns the description of the given symbol.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!590")]
        public static object BELDALORDescription(
            [ExcelArgument(Name = "Symbol",
                Description = "is a symbol as defined in the Pelvefen Commodity Database.")]
            string symbol)
        {
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            // Follows the same validation, refetch and cache order as BELDALORPath under the
            // suffix "_desc".
            if (IsInFunctionWizard())
                return AddinConstants.BELDALORDescriptionDesc;

            if (string.IsNullOrEmpty(symbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            string symbolWOPath = RemovePathFromSymbol(symbol);

            string key = symbolWOPath + "_desc";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);

                SymbolHelper.RefetchSelectedElement = false;
            }
            RTDHelper.PostUsage(AddinConstants.BELDALORDescription, Helper.Username, Helper.Password, Helper.Settings.Host);

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            // When the service has no description, the stripped symbol itself is shown, so
            // "energy:cl" with no description displays "CL".
            var result = Container.Resolve<IRelInfoService>().GetRelDescSync(symbolWOPath);

            if (string.IsNullOrEmpty(result))
                result = symbolWOPath;

            if (string.IsNullOrEmpty(result))
                result = "#ERROR"; // indicate on the cell

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// Returns the last value for the given symbol and column.
        /// </summary>
        /// <param name="symbol">is a symbol as defined in the Pelvefen Commodity Database.</param>
        /// <param name="column">is a column associated with a symbol in the Pelvefen Commodity Database</param>
        /// <param name="valuesBack">is the number of values before the latest value</param>
        /// <param name="frequency">is the frequency for which the data is stored.  Options are: Minutes, Hours, Days</param>
        /// <returns>Returns the last value for the given symbol and column.</returns>
        [ExcelFunction(Description = "Returns the last value for the given symbol and column.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!570")]
        public static object BELDALORLastValue(
            [ExcelArgument(Name = "Symbol", Description = "is a symbol as defined in the Pelvefen Commodity Database.")] string symbol,
            [ExcelArgument(Name = "Column", Description = "is a column associated with a symbol in the Pelvefen Commodity Database")] string column,
            [ExcelArgument(Name = "Values Back", Description = "is the number of values before the latest value")] [Optional]
            object valuesBack,
            [ExcelArgument(Name = "Frequency", Description = "is the frequency for which the data is stored.  Options are: Minutes, Hours, Days")] [Optional]
            object frequency)
        {
            // Returns the latest value, or the one a given number of points back, for a symbol and
            // column, cached per symbol, column, count and frequency argument.
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORLastValueDesc;

            if (string.IsNullOrEmpty(symbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            if (string.IsNullOrEmpty(column))
                return string.Format(ColumnNotExistFormat, string.Empty);

            // "Mid*" and "bar" are answered with fixed texts here and never reach the service;
            // both checks ignore case.
            if (IsMidStarColumn(column))
                return MidStarNotCompatible;

            if (IsBarColumn(column))
                return BarColumnNotCompatible;

            // An omitted count becomes 0, the latest value; the frequency defaults to "Days" when
            // it is omitted, blank or not text. For example, a cell holding 2 gives values 2, and
            // leaving frequency out gives "Days".
            int values = GetInt(valuesBack);

            string freq = Getstring(frequency, "Days");

            // The rejection echoes what was passed, such as "Invalid frequency: Weeks"; nothing is
            // cached for it.
            if (!RelInfoService.IsValidFrequency(freq))
                return "Invalid frequency: " + freq;

            string symbolWOPath = RemovePathFromSymbol(symbol);

            // The key joins the stripped symbol, the upper-cased column, the parsed count and the
            // frequency argument as passed, then the suffix, so "close" and "Close" share an
            // entry.
            string key = symbolWOPath + column.ToUpperInvariant() + values + frequency + "_lastValue";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);

                SymbolHelper.RefetchSelectedElement = false;
            }
            RTDHelper.PostUsage(AddinConstants.BELDALORLastValue, Helper.Username, Helper.Password, Helper.Settings.Host);

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            // The defaulted freq, not the raw argument, goes to the service; the reply is an
            // object, tested for emptiness through its text.
            var result = Container.Resolve<IRelInfoService>().GetRelLastValueSync(symbolWOPath, column, values, freq);

            // An empty reply becomes the "#ERROR" text, which is then cached under the key.
            if (string.IsNullOrEmpty(result.ToString()))
                result = "#ERROR";

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// Returns the date associated with the last value for the given symbol and column.
        /// </summary>
        /// <param name="symbol">is a futures symbol as defined in the Pelvefen Commodity Database.</param>
        /// <param name="column">is a column associated with a symbol in the Pelvefen Commodity Database</param>
        /// <param name="valuesBack">is the number of values before the latest value</param>
        /// <param name="frequency">is the frequency for which the data is stored.  Options are: Minutes, Hours, Days</param>
        /// <returns>Returns the date associated with the last value for the given symbol and column.</returns>
        [ExcelFunction(
            Description = "Returns the date associated with the last value for the given symbol and column.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!560")]
        public static object BELDALORLastDate(
            [ExcelArgument(Name = "Symbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database.")]
            string symbol,
            [ExcelArgument(Name = "Column",
                Description = "is a column associated with a symbol in the Pelvefen Commodity Database")]
            string column,
            [ExcelArgument(Name = "Values Back",
                Description = "is the number of values before the latest value")]
            [Optional] object valuesBack,
            [ExcelArgument(Name = "Frequency",
                Description = "is the frequency for which the data is stored.  Options are: Minutes, Hours, Days")]
            [Optional] object frequency)
        {
            // Mirrors BELDALORLastValue argument for argument but asks for the date and uses the
            // suffix "_lastDate", so the value and date for the same arguments never share a cache
            // entry.
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORLastDateDesc;

            if (string.IsNullOrEmpty(symbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            if (string.IsNullOrEmpty(column))
                return string.Format(ColumnNotExistFormat, string.Empty);

            if (IsMidStarColumn(column))
                return MidStarNotCompatible;

            if (IsBarColumn(column))
                return BarColumnNotCompatible;

            int values = GetInt(valuesBack);

            string freq = Getstring(frequency, "Days");

            if (!RelInfoService.IsValidFrequency(freq))
                return "Invalid frequency: " + freq;

            string symbolWOPath = RemovePathFromSymbol(symbol);

            // Same composition as the last-value key: symbol, upper-cased column, parsed count and
            // frequency argument as passed.
            string key = symbolWOPath + column.ToUpperInvariant() + values + frequency + "_lastDate";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);
                SymbolHelper.RefetchSelectedElement = false;
            }
            RTDHelper.PostUsage(AddinConstants.BELDALORLastDate, Helper.Username, Helper.Password, Helper.Settings.Host);

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            var result = Container.Resolve<IRelInfoService>().GetRelLastDateSync(symbolWOPath, column, values, freq);

            if (string.IsNullOrEmpty(result.ToString()))
                result = "#ERROR";

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// Converts the Date argument from whatever Excel passed. Missing, empty or null give
        /// DateTime.MinValue, which callers then test with Helper.InvalidDateTime; a reference is
        /// read first; text is parsed with the add-in's current-culture provider; an Excel serial
        /// number is converted as an OLE Automation date; and a DateTime passes through. Text that
        /// does not parse also leaves MinValue, since TryParse sets its out value to default on
        /// failure.
        /// </summary>
        private static DateTime GetDateTime(object dateObj)
        {
            DateTime res = DateTime.MinValue;

            if (dateObj == null || dateObj is ExcelMissing || dateObj is ExcelEmpty)
                return res;

            if (dateObj is ExcelReference)
                dateObj = ((ExcelReference)dateObj).GetValue();

            if (dateObj is string)
                DateTime.TryParse((string)dateObj, AddinConstants.CURRENT_CULTURE_FORMATPROVIDER,
                    DateTimeStyles.None, out res);

            if (dateObj is double)
            {
                DateTime dt = DateTime.FromOADate((double)dateObj);
                // Serial numbers whose time of day shows ":59:59" are pushed one second forward,
                // so 23:59:59 becomes the next midnight and 10:59:59 becomes 11:00:00. The test is
                // on the TimeSpan text, so 23:59:59.999 also matches and moves past midnight.
                res = dt.TimeOfDay.ToString().Contains("59:59") ? dt.AddSeconds(1) : dt;
            }

            if (dateObj is DateTime)
                res = (DateTime)dateObj;

            return res;
        }

        /// <summary>
        /// Returns a text argument or the default: null or missing gives the default, a reference
        /// is read first, and only a string replaces the default, with blank or whitespace-only
        /// text falling back again. A number such as 5 is not text, so it also yields the default.
        /// </summary>
        private static string Getstring(object freq, string defaultValue)
        {
            string res = defaultValue;

            if (freq == null || freq is ExcelMissing)
                return res;

            if (freq is ExcelReference)
                freq = ((ExcelReference)freq).GetValue();

            if (freq is ExcelEmpty)
                res = defaultValue;

            if (freq is string)
                res = (string)freq;

            if (string.IsNullOrEmpty(res) || string.IsNullOrEmpty(res.Trim()))
                res = defaultValue;

            return res;
        }

        /// <summary>
        /// Reads a count argument: missing or null gives 0, a reference is read first, and numeric
        /// types go through their text and int.Parse, so 3.0 becomes "3" and then 3. Text such as
        /// "4" is parsed with TryParse, and anything else, such as a boolean, an error, an empty
        /// cell or non-numeric text, gives 0.
        /// </summary>
        private static int GetInt(object valuesBack)
        {
            if (valuesBack == null || valuesBack is ExcelMissing)
                return 0;

            if (valuesBack is ExcelReference)
                valuesBack = ((ExcelReference)valuesBack).GetValue();

            if (valuesBack is int || valuesBack is uint ||
                valuesBack is short || valuesBack is ushort ||
                valuesBack is long || valuesBack is ulong
                || valuesBack is double || valuesBack is float)
                return int.Parse(valuesBack.ToString());

            if (valuesBack is string)
            {
                if (int.TryParse((string)valuesBack, out var intValue))
                    return intValue;
            }

            return 0;
        }

        /// <summary>
        /// Returns the expiration date for the given Futures symbol and delivery month.
        /// </summary>
        /// <param name="futuresSymbol">is a futures symbol as defined in the Pelvefen Commodity Database</param>
        /// <param name="maturity">is the maturity of the futures contract in MM/yyyy format. </param>
        /// <returns>Returns the expiration date for the given Futures symbol and delivery month.</returns>
        [ExcelFunction(Description = "Returns the expiration date for the given Futures symbol and delivery month.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!530")]
        public static object BELDALORExpDate(
            [ExcelArgument(Name = "FuturesSymbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database")]
            string futuresSymbol,
            [ExcelArgument(Name = "Maturity",
                Description = "is the maturity of the futures contract in MM/yyyy format.")]
            DateTime maturity)
        {
            // Also called by BELDALORContractMonth and GetFirstValidExpDate as their expiry probe,
            // so each probe checks entitlement, posts usage and fills this cache under the
            // "_expDate" key.
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORExpDateDesc;

            if (string.IsNullOrEmpty(futuresSymbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            string symbolWOPath = RemovePathFromSymbol(futuresSymbol);

            // The maturity's default text, in the current culture, forms the key, and it includes
            // the day, so two dates in the same month but on different days are separate entries.
            string key = symbolWOPath + maturity + "_expDate";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);
                SymbolHelper.RefetchSelectedElement = false;
            }
            RTDHelper.PostUsage(AddinConstants.BELDALORExpDate, Helper.Username, Helper.Password, Helper.Settings.Host);

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            var result = Container.Resolve<IRelInfoService>().GetRelExpDateSync(symbolWOPath, maturity);

            // A DateTime reply is returned as is; callers that probe expiries count only a
            // DateTime as a real expiry, so "#ERROR" or any other text means no contract for that
            // month.
            if (string.IsNullOrEmpty(result.ToString()))
                result = "#ERROR";

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// Returns the contract month for a Futures symbol and a given date.
        /// </summary>
        /// <param name="futuresSymbol"></param>
        /// <param name="date"></param>
        /// <returns>Returns the contract month for a Futures symbol and a given date.</returns>
        [ExcelFunction(Description = "Returns the contract month for a Futures symbol and a given date.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!470")]
        public static object BELDALORContractMonth(
            [ExcelArgument(Name = "FuturesSymbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database")]
            string futuresSymbol, [ExcelArgument(Name = "Date")] DateTime date)
        {
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORContractMonthDesc;

            // A symbol may carry an underscore suffix that chooses the mode: a month letter picks
            // the next contract for that calendar month, a number N picks the Nth contract from
            // the one live on the date, and no underscore means the first. Examples are "CL_Z",
            // "CL_2" and "CL".
            DateTime useThisDate;
            DateTime lastValidExpDate;
            string monthDesc;

            string symbolWOPath = RemovePathFromSymbol(futuresSymbol);
            string symbol = symbolWOPath;

            if (symbolWOPath != null)
            {
                // The last underscore splits symbol and suffix; an underscore at position 0 is
                // treated as no suffix, so the whole text is the symbol and the first contract is
                // wanted.
                int position = symbolWOPath.LastIndexOf("_", StringComparison.Ordinal);

                // Usage is posted once for this function here, and each BELDALORExpDate probe
                // below posts its own as well.
                RTDHelper.PostUsage(AddinConstants.BELDALORContractMonth, Helper.Username, Helper.Password, Helper.Settings.Host);
                int contractToGet;

                if (position > 0)
                {
                    symbol = symbolWOPath.Substring(0, position);

                    monthDesc = symbolWOPath.Substring(position + 1).Trim();

                    // A suffix found in the twelve-letter string takes the month-letter path; its
                    // position plus one is the calendar month, so "H" at index 2 is March.
                    if (!string.IsNullOrEmpty(monthDesc) && "FGHJKMNQUVXZ".IndexOf(monthDesc, StringComparison.Ordinal) >= 0)
                    {
                        int index = "FGHJKMNQUVXZ".IndexOf(monthDesc, StringComparison.Ordinal);

                        int offset = index + 1;

                        // Builds a date in that month of the given year and clamps the day to the
                        // month's length, so the date 2024-01-31 with "G" gives 2024-02-29.
                        var usingDate = new DateTime(date.Year, offset,
                            Math.Min(date.Day, DateTime.DaysInMonth(date.Year, offset)));

                        // A month at or before the date's month is taken from the next year: "H"
                        // with 2024-05-10 becomes 2025-03-10, "H" with 2024-03-15 becomes
                        // 2025-03-15, and "Z" with 2024-03-15 stays 2024-12-15.
                        if (offset <= date.Month)
                            usingDate = usingDate.AddYears(1);

                        var expDate = BELDALORExpDate(symbol, usingDate);

                        if (expDate is DateTime)
                        {
                            var exp = (DateTime)expDate;
                            var str = symbol + @"_" + usingDate.Year + "FGHJKMNQUVXZ"[index];

                            // If that contract's expiry is already before the date, the following
                            // year is named instead. With "CL_Z" on 2024-11-25 the maturity is
                            // 2024-12-25; an expiry of 2024-11-20 would give "CL_2025Z", while
                            // 2024-12-19 would give "CL_2024Z".
                            if (exp.CompareTo(date) < 0)
                                str = symbol + @"_" + (usingDate.Year + 1) + "FGHJKMNQUVXZ"[index];

                            return str;
                        }
                        // Any reply that is not a DateTime, such as "#ERROR" or the not-entitled
                        // text, ends the month-letter path with the failure text.
                        return FailToGetContractMonth;
                    }

                    // A suffix that is neither a month letter nor an integer, such as "CL_ABC",
                    // fails at once; "CL_0" and negative numbers parse and are treated as the
                    // first contract further down.
                    if (!int.TryParse(monthDesc, out contractToGet))
                        return FailToGetContractMonth;
                }
                else
                {
                    contractToGet = 1;
                }

                DateTime prevDate;
                useThisDate = date;

                // The search starts one month after the date, with the day clamped by
                // MoveToNextMonth, so a date of 2024-03-15 probes the 2024-04-15 maturity first.
                useThisDate = MoveToNextMonth(useThisDate);

                // GetFirstValidExpDate may move useThisDate forward up to ten months to reach the
                // first month that has an expiry; prevDate records that month so the backward walk
                // can return to it.
                lastValidExpDate = GetFirstValidExpDate(symbol, ref useThisDate, true);
                prevDate = useThisDate;

                // MinValue means no expiry was found in eleven consecutive months, and the method
                // falls through to the failure text.
                if (!lastValidExpDate.Equals(DateTime.MinValue))
                {
                    var lastExp = lastValidExpDate;

                    // An expiry exactly on the date keeps the month already found. Otherwise the
                    // walks below move month by month until the expiry lies on the other side of
                    // the date; only year, month and day are compared, so a time part on the
                    // expiry is ignored.
                    if (lastExp.Year != date.Year || lastExp.Month != date.Month || lastExp.Day != date.Day)
                    {
                        // The expiry is after the date, so the walk steps back until an expiry on
                        // or before the date appears. Suppose the service answers 2024-03-19 for
                        // April and 2024-02-20 for March, with the date 2024-03-15: the walk steps
                        // from April back to March, stops, and because 02-20 is not the date,
                        // useThisDate returns to April.
                        if (lastExp.CompareTo(date) > 0)
                        {
                            do
                            {
                                prevDate = useThisDate;

                                useThisDate = MoveToPreviousMonth(useThisDate);

                                lastValidExpDate = GetFirstValidExpDate(symbol, ref useThisDate, false);

                                if (!lastValidExpDate.Equals(DateTime.MinValue))
                                    lastExp = lastValidExpDate;
                                else
                                {
                                    // unable to determine the next or the previous contract
                                    return FailToGetContractMonth;
                                }
                            } while (lastExp.CompareTo(date) > 0);

                            // A contract expiring exactly on the date is kept; otherwise prevDate,
                            // the last month whose expiry was still after the date, becomes the
                            // current contract.
                            if (lastExp.Year != date.Year || lastExp.Month != date.Month || lastExp.Day != date.Day)
                                useThisDate = prevDate;
                        }
                        else
                        {
                            // The expiry is before the date, so the walk steps forward until a
                            // month's expiry is on or after the date; that month is kept, and
                            // prevDate is not used on this path.
                            do
                            {
                                prevDate = useThisDate;

                                useThisDate = MoveToNextMonth(useThisDate);

                                lastValidExpDate = GetFirstValidExpDate(symbol, ref useThisDate, true);

                                if (!lastValidExpDate.Equals(DateTime.MinValue))// if we find last valid exp date for that month,
                                    lastExp = lastValidExpDate;
                                else
                                {
                                    // we failed to find last valid exp date for that month either using given date or move forward 10 months
                                    return FailToGetContractMonth;
                                }

                            } while (lastExp.CompareTo(date) < 0);
                        }
                    }

                    // The Nth contract lies N-1 expiring months beyond the one found, and zero or
                    // negative counts are clamped to the first; "CL_3" starting from April moves
                    // on to the second expiring month after April.
                    int offset = contractToGet - 1;

                    if (contractToGet <= 0)
                        offset = 0;

                    // GetNumOfContractsAHead moves useThisDate by expiring months and sets it to
                    // MinValue when it runs out, which is tested next.
                    GetNumOfContractsAHead(symbol, ref useThisDate, offset);

                    if (useThisDate.Equals(DateTime.MinValue))
                        return FailToGetContractMonth;

                    // The year and month of useThisDate pick the result, with the letter taken at
                    // month minus one, so a final date in April 2024 gives "CL_2024J"; the suffix
                    // from the input is not carried over.
                    return symbol + @"_" + useThisDate.Year + "FGHJKMNQUVXZ"[useThisDate.Month - 1];
                }
            }
            return FailToGetContractMonth;
        }

        /// <summary>
        /// Advances useThisDate one month at a time until offset months with an expiry have been
        /// passed. If eleven months in a row have no expiry, useThisDate is set to
        /// DateTime.MinValue and the walk stops.
        /// </summary>
        private static void GetNumOfContractsAHead(string symbol, ref DateTime useThisDate, int offset)
        {
            while (offset > 0)
            {
                useThisDate = MoveToNextMonth(useThisDate);

                // Each pass counts one expiring month even when GetFirstValidExpDate skipped
                // several empty months to reach it, so offset counts contracts, not calendar
                // months.
                if (GetFirstValidExpDate(symbol, ref useThisDate, true).Equals(DateTime.MinValue))
                {
                    useThisDate = DateTime.MinValue;
                    return;
                }

                offset--;
            }
        }

        /// <summary>
        /// Probes BELDALORExpDate for the month in useThisDate and, failing that, up to ten further
        /// months in the chosen direction, eleven probes in all. useThisDate is left on the month
        /// that answered, or ten months away when none did, and callers rely on that position. Only
        /// DateTime replies count, and each probe goes through BELDALORExpDate's cache, so
        /// repeating a walk over the same maturity dates reuses earlier answers.
        /// </summary>
        private static DateTime GetFirstValidExpDate(string symbol, ref DateTime useThisDate, bool forward)
        {
            int count = 10;

            var lastValidExpDate = BELDALORExpDate(symbol, useThisDate);

            if (lastValidExpDate is DateTime)
                return (DateTime)lastValidExpDate;

            while (count > 0)
            {
                if (forward)
                    useThisDate = MoveToNextMonth(useThisDate);
                else
                    useThisDate = MoveToPreviousMonth(useThisDate);

                lastValidExpDate = BELDALORExpDate(symbol, useThisDate);

                if (lastValidExpDate is DateTime)
                    return (DateTime)lastValidExpDate;

                count--;
            }

            return DateTime.MinValue; // can't find valid exp date
        }

        /// <summary>
        /// Moves forward one calendar month, keeping the day where it fits: 31 becomes 30 in April,
        /// June, September and November, and any day past 28 becomes 28 in February, even in leap
        /// years, so 2024-01-31 gives 2024-02-28. December rolls to January of the next year with
        /// the same day. A clamped day is never regained, so 2024-01-31 then becomes 02-28 and
        /// 03-28.
        /// </summary>
        private static DateTime MoveToNextMonth(DateTime date)
        {
            if (date.Month == 12)
                return new DateTime(date.Year + 1, 1, date.Day);

            var month = date.Month + 1;

            var day = date.Day;

            if (month == 2 && day > 28)
                day = 28;
            if (month == 4 || month == 6 || month == 9 || month == 11)
            {
                if (day > 30)
                    day = 30;
            }

            return new DateTime(date.Year, month, day);
        }

        /// <summary>
        /// Moves back one calendar month with the same clamping: 2024-03-31 gives 2024-02-28 and
        /// 2024-05-31 gives 2024-04-30, and January rolls back to December of the previous year
        /// with the same day.
        /// </summary>
        private static DateTime MoveToPreviousMonth(DateTime date)
        {
            if (date.Month == 1)
                return new DateTime(date.Year - 1, 12, date.Day);

            var month = date.Month - 1;

            var day = date.Day;

            if (month == 2 && day > 28)
                day = 28;
            if (month == 4 || month == 6 || month == 9 || month == 11)
            {
                if (day > 30)
                    day = 30;
            }

            return new DateTime(date.Year, month, day);
        }

        /// <summary>
        /// Returns the value on expiration for a given Futures symbol and delivery month.
        /// </summary>
        /// <param name="futuresSymbol">is a futures symbol as defined in the Pelvefen Commodity Database</param>
        /// <param name="column">is a column associated with a symbol in the Pelvefen Commodity Database</param>
        /// <param name="maturity">is the maturity of the futures contract in MM/yyyy format.</param>
        /// <returns>Returns the value on expiration for a given Futures symbol and delivery month.</returns>
        [ExcelFunction(
            Description = "Returns the value on expiration for a given Futures symbol and delivery month.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!540")]
        public static object BELDALORExpValue(
            [ExcelArgument(Name = "FuturesSymbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database")]
            string futuresSymbol,
            [ExcelArgument(Name = "Column",
                Description = "is a column associated with a symbol in the Pelvefen Commodity Database")]
            string column,
            [ExcelArgument(Name = "Maturity",
                Description = "is the maturity of the futures contract in MM/yyyy format.")]
            DateTime maturity)
        {
            // Returns the value on expiry for a symbol, column and maturity, after the same column
            // refusals as the last-value lookup.
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORExpValueDesc;

            if (string.IsNullOrEmpty(futuresSymbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            if (string.IsNullOrEmpty(column))
                return string.Format(ColumnNotExistFormat, string.Empty);

            if (IsMidStarColumn(column))
                return MidStarNotCompatible;

            if (IsBarColumn(column))
                return BarColumnNotCompatible;

            string symbolWOPath = RemovePathFromSymbol(futuresSymbol);

            // The key joins the stripped symbol, the upper-cased column and the maturity's
            // current-culture text, then "_expValue".
            string key = symbolWOPath + column.ToUpperInvariant() + maturity + "_expValue";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);

                SymbolHelper.RefetchSelectedElement = false;
            }
            RTDHelper.PostUsage(AddinConstants.BELDALORExpValue, Helper.Username, Helper.Password, Helper.Settings.Host);

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            var result = Container.Resolve<IRelInfoService>().GetRelExpValueSync(symbolWOPath, column, maturity);

            if (string.IsNullOrEmpty(result.ToString()))
                result = "#ERROR";

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// Returns the contract size of the given Futures Symbol.
        /// </summary>
        /// <param name="futureSymbol">is a futures symbol as defined in the Pelvefen Commodity Database</param>
        /// <returns>Returns the contract size of the given Futures Symbol.</returns>
        [ExcelFunction(Description = "Returns the contract size of the given Futures Symbol.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!480")]
        public static object BELDALORContractSize(
            [ExcelArgument(Name = "FuturesSymbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database")]
            string futureSymbol)
        {
            // Returns the contract size, cached per stripped symbol only under "_contsize", since
            // the lookup takes no column or date.
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORContractSizeDesc;

            if (string.IsNullOrEmpty(futureSymbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            string symbolWOPath = RemovePathFromSymbol(futureSymbol);

            string key = symbolWOPath + "_contsize";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);
                SymbolHelper.RefetchSelectedElement = false;
            }
            RTDHelper.PostUsage(AddinConstants.BELDALORContractSize, Helper.Username, Helper.Password, Helper.Settings.Host);

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            var result = Container.Resolve<IRelInfoService>().GetRelContractSizeSync(symbolWOPath);

            if (string.IsNullOrEmpty(result.ToString()))
                result = "#ERROR";

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// ExcelDnaUtil reports whether the call comes from the Function Wizard; every function in
        /// this class that checks the wizard goes through this wrapper, which is internal and so
        /// visible across the assembly.
        /// </summary>
        internal static bool IsInFunctionWizard()
        {
            return ExcelDnaUtil.IsInFunctionWizard();
        }

        /// <summary>
        /// Returns the default currency of the given Symbol and column
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="column"></param>
        /// <returns>Returns the default currency of the given Symbol and column</returns>
        [ExcelFunction(
            Description = "Returns the default currency of the given Symbol and column",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!500")]
        public static object BELDALORCurrency(
            [ExcelArgument(Name = "Symbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database.")]
            string symbol, [ExcelArgument(Name = "Column",
                Description = "is a column associated with a symbol in the Pelvefen Commodity Database")]
            [Optional] object column)
        {
            // Returns the currency for a symbol and an optional column.
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORCurrencyDesc;

            if (string.IsNullOrEmpty(symbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            // An omitted, blank or non-text column is sent as "Close", and the refusal checks
            // below test this defaulted value.
            string sourceColumn = Getstring(column, "Close");

            if (IsMidStarColumn(sourceColumn))
                return MidStarNotCompatible;

            if (IsBarColumn(sourceColumn))
                return BarColumnNotCompatible;

            string symbolWOPath = RemovePathFromSymbol(symbol);

            // The key is built from the column argument as passed, not from sourceColumn, plus the
            // stripped symbol and "_curr".
            string key = symbolWOPath + column + "_curr";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);
                SymbolHelper.RefetchSelectedElement = false;
            }

            RTDHelper.PostUsage(AddinConstants.BELDALORCurrency, Helper.Username, Helper.Password, Helper.Settings.Host);

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            var result = Container.Resolve<IRelInfoService>().GetRelCurrencySync(symbolWOPath, sourceColumn);

            if (string.IsNullOrEmpty(result))
                result = "#ERROR";

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// Returns the unit of measure of the given column and the symbol.
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="column"></param>
        /// <returns>Returns the unit of measure of the given column and the symbol.</returns>
        [ExcelFunction(
            Description = "Returns the unit of measure of the given column and the symbol.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!600")]
        public static object BELDALORUnit(
            [ExcelArgument(Name = "Symbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database.")]
            string symbol, [ExcelArgument(Name = "Column",
                Description = "is a column associated with a symbol in the Pelvefen Commodity Database")]
            [Optional] object column)
        {
            // Returns the unit of measure; it mirrors BELDALORCurrency step for step, with "Close"
            // as the default column and "_unit" as the key suffix.
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORUnitDesc;

            if (string.IsNullOrEmpty(symbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            string sourceColumn = Getstring(column, "Close");

            if (IsMidStarColumn(sourceColumn))
                return MidStarNotCompatible;

            if (IsBarColumn(sourceColumn))
                return BarColumnNotCompatible;

            var symbolWOPath = RemovePathFromSymbol(symbol);

            var key = symbolWOPath + column + "_unit";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);

                SymbolHelper.RefetchSelectedElement = false;
            }
            RTDHelper.PostUsage(AddinConstants.BELDALORUnit, Helper.Username, Helper.Password, Helper.Settings.Host);

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            var result = Container.Resolve<IRelInfoService>().GetRelUnitSync(symbolWOPath, sourceColumn);

            if (string.IsNullOrEmpty(result))
                result = "#ERROR";

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// Returns the First Notice Date of the given Futures Symbol
        /// </summary>
        /// <param name="futuresSymbol">is a futures symbol as defined in the Pelvefen Commodity Database</param>
        /// <param name="maturity">is the maturity of the futures contract in MM/yyyy format.</param>
        /// <returns>Returns the First Notice Date of the given Futures Symbol</returns>
        [ExcelFunction(Description = "Returns the First Notice Date of the given Futures Symbol",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!550")]
        public static object BELDALORFirstNotice(
            [ExcelArgument(Name = "FuturesSymbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database")]
            string futuresSymbol,
            [ExcelArgument(Name = "Maturity",
                Description = "is the maturity of the futures contract in MM/yyyy format.")]
            DateTime maturity)
        {
            // Returns the first notice date for a symbol and maturity.
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORFirstNoticeDesc;

            if (string.IsNullOrEmpty(futuresSymbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            string symbolWOPath = RemovePathFromSymbol(futuresSymbol);

            // Unlike most lookups, usage is posted here before the key is built; as elsewhere, it
            // still comes before the cache read.
            RTDHelper.PostUsage(AddinConstants.BELDALORFirstNotice, Helper.Username, Helper.Password, Helper.Settings.Host);

            // Keyed by the stripped symbol and the maturity's current-culture text, so maturities
            // on different days of one month are separate entries.
            string key = symbolWOPath + maturity + "_FirstNotice";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);

                SymbolHelper.RefetchSelectedElement = false;
            }

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            var result = Container.Resolve<IRelInfoService>().GetRelFirstNoticeSync(symbolWOPath, maturity);

            if (string.IsNullOrEmpty(result.ToString()))
                result = "#ERROR";

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// Returns the column description of the given Symbol and Column.
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="column"></param>
        /// <returns>Returns the column description of the given Symbol and Column.</returns>
        [ExcelFunction(Description = "Returns the column description of the given Symbol and Column.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!460")]
        public static object BELDALORColDescription(
            [ExcelArgument(Name = "Symbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database.")]
            string symbol, [ExcelArgument(Name = "Column",
                Description = "is a column associated with a symbol in the Pelvefen Commodity Database")]
            string column)
        {
            // Returns the description of a column for a symbol.
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORColDescriptionDesc;

            if (string.IsNullOrEmpty(symbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            if (string.IsNullOrEmpty(column))
                return string.Format(ColumnNotExistFormat, string.Empty);

            // Here "Mid*" and "bar" are answered with fixed descriptions instead of being refused,
            // and the service is not called for them.
            if (IsMidStarColumn(column))
                return MidStarColDesc;

            if (IsBarColumn(column))
                return BarColDesc;

            string symbolWOPath = RemovePathFromSymbol(symbol);

            string key = symbolWOPath + column.ToUpperInvariant() + "_coldesc";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);

                SymbolHelper.RefetchSelectedElement = false;
            }
            RTDHelper.PostUsage(AddinConstants.BELDALORColDescription, Helper.Username, Helper.Password,
                Helper.Settings.Host);

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            var result = Container.Resolve<IRelInfoService>().GetRelColumnDescSync(symbolWOPath, column);

            if (string.IsNullOrEmpty(result))
                result = "#ERROR";

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// Matches "Mid*" ignoring case under the current culture, so "mid*" and "MID*" match; null
        /// or empty is false, so callers can run it before their own empty-column test.
        /// </summary>
        public static bool IsMidStarColumn(string column)
        {
            if (string.IsNullOrEmpty(column))
                return false;

            if (column.Equals("Mid*", StringComparison.CurrentCultureIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// Matches "bar" the same way, ignoring case under the current culture, and returns false
        /// for null or empty input.
        /// </summary>
        public static bool IsBarColumn(string column)
        {
            if (string.IsNullOrEmpty(column))
                return false;

            if (column.Equals("bar", StringComparison.CurrentCultureIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the earliest date of the given Symbol and Column
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="column"></param>
        /// <returns>Returns the earliest date of the given Symbol and Column</returns>
        [ExcelFunction(Description = "Returns the earliest date of the given Symbol and Column",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!520")]
        public static object BELDALORFirstDate(
            [ExcelArgument(Name = "Symbol",
                Description = "is a symbol as defined in the Pelvefen Commodity Database.")]
            string symbol, [ExcelArgument(Name = "Column",
                Description = "is a column associated with a symbol in the Pelvefen Commodity Database")]
            string column)
        {
            // Returns the earliest date for a symbol and column, keyed by the stripped symbol, the
            // upper-cased column and "_firstdate".
            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORFirstDateDesc;

            if (string.IsNullOrEmpty(symbol))
                return string.Format(RelationNotExistFormat, string.Empty);

            if (string.IsNullOrEmpty(column))
                return string.Format(ColumnNotExistFormat, string.Empty);

            if (IsMidStarColumn(column))
                return MidStarNotCompatible;

            if (IsBarColumn(column))
                return BarColumnNotCompatible;

            string symbolWOPath = RemovePathFromSymbol(symbol);

            string key = symbolWOPath + column.ToUpperInvariant() + "_firstdate";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);

                SymbolHelper.RefetchSelectedElement = false;
            }
            RTDHelper.PostUsage(AddinConstants.BELDALORFirstDate, Helper.Username, Helper.Password, Helper.Settings.Host);

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                return SymbolHelper.ListOfActiveElements[key];
            }

            var result = Container.Resolve<IRelInfoService>().GetRelFirstDateSync(symbolWOPath, column);

            if (string.IsNullOrEmpty(result.ToString()))
                result = "#ERROR";

            if (!SymbolHelper.ListOfActiveElements.ContainsKey(key))
                SymbolHelper.ListOfActiveElements.Add(key, result);

            return result;
        }

        /// <summary>
        /// Returns a datapoint for the given symbol and column based on the given date/time.
        /// </summary>
        /// <param name="symbol">is a futures symbol as defined in the Pelvefen Commodity Database.</param>
        /// <param name="column">is a column associated with a symbol in the Pelvefen Commodity Database</param>
        /// <param name="fillOpt">is the fill option for how you want to handle day's without data.</param>
        /// <param name="frequency">is the frequency for which the data is stored.  Options are: Minute, Hour, Day</param>
        /// <returns> Returns a datapoint for the given symbol and column based on the given date/time.</returns>
        // ReSharper disable once InconsistentNaming
        [ExcelFunction(Description = "Returns a datapoint for the given symbol and column based on the given date/time.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!510")]
        public static object GetMIMDataPoint(
            [ExcelArgument(Name = "Symbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database.")]
            string symbol, [ExcelArgument(Name = "Column",
                Description = "is a column associated with a symbol in the Pelvefen Commodity Database")]
            string column, [ExcelArgument(Name = "Date", Description =
                "is the date for which you want the value. \r\n Hard-coded dates must be entered with double quotes. \r\n e.g. \"8/1/2011\""
            )]
            object onDate, [ExcelArgument(Name = "Fill Options",
                Description = "is the fill option for how you want to handle day's without data.")]
            [Optional] string fillOpt, [ExcelArgument(Name = "Frequency",
                Description = "is the frequency for which the data is stored.  Options are: Minute, Hour, Day")]
            [Optional] string frequency)
        {
            // While Helper.RemovingPath is set, returns "Refresh" without any validation, usage
            // post or lookup; otherwise it is exactly BELDALORDataPoint.
            if (Helper.RemovingPath)
                return "Refresh";
            return BELDALORDataPoint(symbol, column, onDate, fillOpt, frequency);
        }

        /// <summary>
        /// Returns a datapoint for the given symbol and column converted by given currency and units of measure.
        /// </summary>
        /// <param name="symbol">is a futures symbol as defined in the Pelvefen Commodity Database.</param>
        /// <param name="column">is a column associated with a symbol in the Pelvefen Commodity Database</param>
        /// <param name="onDate"></param>
        /// <param name="curr">is the 3 letter abbreviation of the currency for which you want to convert the value.  For example, converting to Euro would be 'EUR'.</param>
        /// <param name="uom">is the unit of measure for which you want to convert the value.  For example, converting to Barrels would be 'BBL'.</param>
        /// <param name="fillOpt">is the fill option for how you want to handle day's without data.</param>
        /// <param name="frequency">is the frequency for which the data is stored.  Options are: Minute, Hour, Day</param>
        /// <returns>returns a datapoint for the given symbol and column converted by given currency and units of measure.</returns>
        // ReSharper disable once InconsistentNaming
        [ExcelFunction(Description = "Returns a datapoint for the given symbol and column converted by given currency and units of measure.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!490")]
        public static object GetMIMConvPoint(
            [ExcelArgument(Name = "Symbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database.")]
            string symbol, [ExcelArgument(Name = "Column",
                Description = "is a column associated with a symbol in the Pelvefen Commodity Database")]
            string column, [ExcelArgument(Name = "Date", Description =
                "is the date for which you want the value. \r\n Hard-coded dates must be entered with double quotes. \r\n e.g. \"8/1/2011\""
            )]
            object onDate, [ExcelArgument(Name = "Currency", Description =
                "is the 3 letter abbreviation of the currency for which you want to convert the value.  For example, converting to Euro would be 'EUR'."
            )]
            string curr, [ExcelArgument(Name = "UoM", Description =
                "is the unit of measure for which you want to convert the value.  For example, converting to Barrels would be 'BBL'."
            )]
            string uom, [ExcelArgument(Name = "Fill Options",
                Description = "is the fill option for how you want to handle day's without data.")]
            [Optional] string fillOpt, [ExcelArgument(Name = "Frequency",
                Description = "is the frequency for which the data is stored.  Options are: Minute, Hour, Day")]
            [Optional] string frequency)
        {
            // Same guard as GetMIMDataPoint, then delegates every argument unchanged to
            // BELDALORConvPoint.
            if (Helper.RemovingPath)
                return "Refresh";
            return BELDALORConvPoint(symbol, column, onDate, curr, uom, fillOpt, frequency);
        }

        /// <summary>
        /// Returns a datapoint for the given symbol and column based on the given date/time.
        /// </summary>
        /// <param name="symbol">is a futures symbol as defined in the Pelvefen Commodity Database.</param>
        /// <param name="column">is a column associated with a symbol in the Pelvefen Commodity Database</param>
        /// <param name="fillOpt">is the fill option for how you want to handle day's without data.</param>
        /// <param name="frequency">is the frequency for which the data is stored.  Options are: Minute, Hour, Day</param>
        /// <returns>Returns a datapoint for the given symbol and column based on the given date/time.</returns>
        [ExcelFunction(Description = "Returns a datapoint for the given symbol and column based on the given date/time.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!510")]
        public static object BELDALORDataPoint(
            [ExcelArgument(Name = "Symbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database.")]
            string symbol, [ExcelArgument(Name = "Column",
                Description = "is a column associated with a symbol in the Pelvefen Commodity Database")]
            string column, [ExcelArgument(Name = "Date", Description =
                "is the date for which you want the value. \r\n Hard-coded dates must be entered with double quotes. \r\n e.g. \"8/1/2011\""
            )]
            object onDate, [ExcelArgument(Name = "Fill Options",
                Description = "is the fill option for how you want to handle day's without data.")]
            [Optional] string fillOpt, [ExcelArgument(Name = "Frequency",
                Description = "is the frequency for which the data is stored.  Options are: Minute, Hour, Day")]
            [Optional] string frequency)
        {
            object datapoint;

            // Validation and the synchronous fetch run inside the try, so their exceptions are
            // logged and the cell shows "Exception"; the background task's body runs later,
            // outside this frame, so its exceptions do not reach this catch.
            try
            {
                if (!Helper.IsAdvancedEntitled)
                    return NotEntitled;

                if (IsInFunctionWizard())
                    return AddinConstants.BELDALORDataPointDesc;

                if (string.IsNullOrEmpty(symbol))
                    return string.Format(RelationNotExistFormat, string.Empty);

                // The bar check runs before the empty-column check, and "Mid*" is not refused
                // here, unlike the other column lookups, so it goes to the service.
                if (IsBarColumn(column))
                    return BarColumnNotCompatible;

                if (string.IsNullOrEmpty(column))
                    return string.Format(ColumnNotExistFormat, string.Empty);

                // A missing or unparsable Date reaches Helper.InvalidDateTime as DateTime.MinValue
                // from GetDateTime.
                DateTime usingDate = GetDateTime(onDate);

                if (Helper.InvalidDateTime(usingDate))
                    return "Invalid Date";

                string freq = Getstring(frequency, "Days");

                if (!RelInfoService.IsValidFrequency(freq))
                    return "Invalid frequency: " + freq;

                // A blank fill option is passed as empty text to RelInfoService.FindFillOption; an
                // empty reply means the option is refused, and the text echoes what was given.
                string option = Getstring(fillOpt, "");

                string fillType = RelInfoService.FindFillOption(option);

                if (string.IsNullOrEmpty(fillType))
                    return "Invalid fill option: " + option;

                string symbolWOPath = RemovePathFromSymbol(symbol);

                // The key uses the parsed date, the resolved fill type and the defaulted
                // frequency, so "8/1/2011" typed as text and the same date read from a cell share
                // one entry.
                string key = symbolWOPath + column.ToUpperInvariant() + usingDate + fillType + freq + "_datapoint";

                if (SymbolHelper.RefetchSelectedElement)
                {
                    SymbolHelper.ListOfActiveElements.Remove(key);

                    SymbolHelper.RefetchSelectedElement = false;
                }

                // On a hit, usage is posted and the cached value is returned; validation failures
                // above post no usage.
                if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
                {
                    RTDHelper.PostUsage(AddinConstants.BELDALORDataPoint, Helper.Username,
                        Helper.Password, Helper.Settings.Host);

                    return SymbolHelper.ListOfActiveElements[key];
                }

                // The global setting chooses between a blocking fetch during the calculation and
                // an observable that fills the cell when a background task finishes.
                if (GlobalSettingsUtils.UseSychronousDataPoint)
                {
                    datapoint = Container.Resolve<IRelInfoService>()
                        .GetRelDataPointSync(symbolWOPath, column, usingDate, fillType, freq);

                    // With ReturnNaAsExcelError on, an empty reply or the NaN text, compared
                    // ignoring case, becomes Excel's #N/A error value, and that error is what gets
                    // cached.
                    if (GlobalSettingsUtils.ReturnNaAsExcelError)
                    {
                        string result = datapoint.ToString();

                        if (string.IsNullOrEmpty(result) ||
                            result.Equals(AddinConstants.NaN, StringComparison.CurrentCultureIgnoreCase))
                            datapoint = ExcelError.ExcelErrorNA;
                    }
                    RTDHelper.PostUsage(AddinConstants.BELDALORDataPoint, Helper.Username,
                        Helper.Password, Helper.Settings.Host);

                    // Stored through the indexer with no ContainsKey guard, unlike the other
                    // lookups, which add only when the key is absent.
                    SymbolHelper.ListOfActiveElements[key] = datapoint;

                    return datapoint;
                }

                // add to observable

                return ExcelAsyncUtil.Observe("BELDALORDataPoint",
                    new object[] { symbol, column, onDate, fillOpt, frequency }, () =>
                    {
                        // ExcelDna identifies the observable by the name and the raw argument
                        // array, so cells with identical arguments share one fetch. The delegate
                        // starts a task that repeats the synchronous path and wraps it in
                        // ExcelTaskObservable for ExcelDna to deliver the result.
                        Task<object> info = Task.Factory.StartNew(() =>
                        {
                            // The shared counter MainViewModel.NumOfDataPointUDF is decremented
                            // atomically as soon as the task starts, before the fetch.
                            Interlocked.Decrement(ref MainViewModel.NumOfDataPointUDF);

                            datapoint = Container.Resolve<IRelInfoService>()
                                .GetRelDataPointSync(symbolWOPath, column, usingDate, fillType, freq);

                            if (GlobalSettingsUtils.ReturnNaAsExcelError)
                            {
                                string result = datapoint.ToString();

                                if (string.IsNullOrEmpty(result) ||
                                    result.Equals(AddinConstants.NaN,
                                        StringComparison.CurrentCultureIgnoreCase))
                                    datapoint = ExcelError.ExcelErrorNA;
                            }

                            RTDHelper.PostUsage(AddinConstants.BELDALORDataPoint, Helper.Username,
                                Helper.Password, Helper.Settings.Host);

                            // Caching the result means later recalculations with the same key take
                            // the hit path above and no longer go through an observable.
                            SymbolHelper.ListOfActiveElements[key] = datapoint;

                            return datapoint;
                        });

                        var observable = new ExcelTaskObservable(info);

                        return observable;
                    });
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                return "Exception";
            }
        }

        /// <summary>
        /// Keeps only the text after the last colon, trimmed and upper-cased, so "Energy:Crude:
        /// cl_z" gives "CL_Z". Without a colon the whole symbol is upper-cased but not trimmed, so
        /// a leading space stays; null or empty gives empty text.
        /// </summary>
        private static string RemovePathFromSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return string.Empty;

            int position = symbol.LastIndexOf(":", StringComparison.Ordinal);

            if (position < 0)
                return symbol.ToUpperInvariant();

            string symbolWOPath = symbol.Substring(position + 1).Trim();

            return symbolWOPath.ToUpperInvariant();
        }

        /// <summary>
        /// Returns datapoint for the given symbol and column converted by given currency and units of measure.
        /// </summary>
        /// <param name="symbol">is a futures symbol as defined in the Pelvefen Commodity Database.</param>
        /// <param name="column">is a column associated with a symbol in the Pelvefen Commodity Database</param>
        /// <param name="curr">is the 3 letter abbreviation of the currency for which you want to convert the value.  For example, converting to Euro would be 'EUR'.</param>
        /// <param name="uom">is the unit of measure for which you want to convert the value.  For example, converting to Barrels would be 'BBL'.</param>
        /// <param name="fillOpt">is the fill option for how you want to handle day's without data.</param>
        /// <param name="frequency">is the frequency for which the data is stored.  Options are: Minute, Hour, Day</param>
        /// <returns>Returns datapoint for the given symbol and column converted by given currency and units of measure.</returns>
        [ExcelFunction(
            Description = "Returns datapoint for the given symbol and column converted by given currency and units of measure.",
            Category = "WelneDex",
            HelpTopic = "WelneDex_Help.chm!490")]
        public static object BELDALORConvPoint(
            [ExcelArgument(Name = "Symbol",
                Description = "is a futures symbol as defined in the Pelvefen Commodity Database.")]
            string symbol, [ExcelArgument(Name = "Column",
                Description = "is a column associated with a symbol in the Pelvefen Commodity Database")]
            string column, [ExcelArgument(Name = "Date", Description =
                    "is the date for which you want the value. \r\n Hard-coded dates must be entered with double quotes. \r\n e.g. \"8/1/2011\""
                )]
            // ReSharper disable once SuggestBaseTypeForParameter
            object onDate, [ExcelArgument(Name = "Currency",
                Description =
                    "is the 3 letter abbreviation of the currency for which you want to convert the value.  For example, converting to Euro would be 'EUR'.")]
            string curr, [ExcelArgument(Name = "UoM",
                Description =
                    "is the unit of measure for which you want to convert the value.  For example, converting to Barrels would be 'BBL'.")]
            string uom, [ExcelArgument(Name = "Fill Options",
                Description = "is the fill option for how you want to handle day's without data.")]
            [Optional] string fillOpt, [ExcelArgument(Name = "Frequency",
                Description = "is the frequency for which the data is stored.  Options are: Minute, Hour, Day")]
            [Optional] string frequency)
        {
            // Follows BELDALORDataPoint's order, except that "Mid*" is refused here and there is
            // no surrounding try.
            object convpoint;

            if (!Helper.IsAdvancedEntitled)
                return NotEntitled;

            if (IsInFunctionWizard())
                return AddinConstants.BELDALORConvPointDesc;

            if (string.IsNullOrEmpty(symbol))
                return string.Format(RelationNotExistFormat, string.Empty);
            if (IsMidStarColumn(column))
                return MidStarNotCompatible;

            if (IsBarColumn(column))
                return BarColumnNotCompatible;

            if (string.IsNullOrEmpty(column))
                return string.Format(ColumnNotExistFormat, string.Empty);

            var usingDate = GetDateTime(onDate);

            if (Helper.InvalidDateTime(usingDate))
                return "Invalid Date";

            string freq = Getstring(frequency, "Days");

            if (!RelInfoService.IsValidFrequency(freq))
                return "Invalid frequency: " + freq;

            string option = Getstring(fillOpt, "");

            string fillType = RelInfoService.FindFillOption(option);

            if (string.IsNullOrEmpty(fillType))
                return "Invalid fill option: " + option;

            string symbolWOPath = RemovePathFromSymbol(symbol);

            // The key joins the stripped symbol, the upper-cased column, currency and unit, and
            // the date, fill option and frequency arguments as passed, so "eur" and "EUR" share an
            // entry.
            string key = symbolWOPath + column.ToUpperInvariant() + onDate + curr.ToUpperInvariant() + uom.ToUpperInvariant()
                         + fillOpt + frequency + "_convpoint";

            if (SymbolHelper.RefetchSelectedElement)
            {
                SymbolHelper.ListOfActiveElements.Remove(key);
                SymbolHelper.RefetchSelectedElement = false;
            }

            if (SymbolHelper.ListOfActiveElements.ContainsKey(key))
            {
                RTDHelper.PostUsage(AddinConstants.BELDALORConvPoint, Helper.Username,
                    Helper.Password, Helper.Settings.Host);

                return SymbolHelper.ListOfActiveElements[key];
            }

            if (GlobalSettingsUtils.UseSychronousDataPoint)
            {
                // Currency and unit are upper-cased invariantly before the service sees them, and
                // the fill type and frequency are the resolved values.
                convpoint = Container.Resolve<IRelInfoService>()
                    .GetRelConvPointSync(symbolWOPath, column, usingDate, fillType, freq, curr.ToUpperInvariant(), uom.ToUpperInvariant());

                // Same NaN-to-#N/A rule as the data point, applied before caching and before usage
                // is posted.
                if (GlobalSettingsUtils.ReturnNaAsExcelError)
                {
                    string result = convpoint.ToString();

                    if (string.IsNullOrEmpty(result) ||
                        result.Equals(AddinConstants.NaN, StringComparison.CurrentCultureIgnoreCase))
                        convpoint = ExcelError.ExcelErrorNA;
                }
                RTDHelper.PostUsage(AddinConstants.BELDALORConvPoint, Helper.Username,
                    Helper.Password, Helper.Settings.Host);

                SymbolHelper.ListOfActiveElements[key] = convpoint;

                return convpoint;
            }

            // add to observable
            var observable = ExcelAsyncUtil.Observe("BELDALORConvPoint",
                new object[] { symbolWOPath, column, usingDate, fillType, freq, curr, uom }, () =>
                {
                    // Unlike the data point, this observable is identified by the normalized
                    // values: stripped symbol, parsed date, resolved fill type and defaulted
                    // frequency. Equivalent inputs written differently therefore share one fetch;
                    // the task decrements the same shared counter first.
                    Task<object> info = Task.Factory.StartNew(() =>
                    {
                        Interlocked.Decrement(ref MainViewModel.NumOfDataPointUDF);

                        convpoint = Container.Resolve<IRelInfoService>()
                            .GetRelConvPointSync(symbolWOPath, column, usingDate, fillType, freq, curr.ToUpperInvariant(),
                                uom.ToUpperInvariant());

                        if (GlobalSettingsUtils.ReturnNaAsExcelError)
                        {
                            string result = convpoint.ToString();

                            if (string.IsNullOrEmpty(result) ||
                                result.Equals(AddinConstants.NaN, StringComparison.CurrentCultureIgnoreCase))
                                convpoint = ExcelError.ExcelErrorNA;
                        }
                        RTDHelper.PostUsage(AddinConstants.BELDALORConvPoint, Helper.Username,
                            Helper.Password, Helper.Settings.Host);

                        // The converted result is cached under the same key as the synchronous
                        // path, so the next recalculation is served from the cache.
                        SymbolHelper.ListOfActiveElements[key] = convpoint;

                        return convpoint;
                    });

                    return new ExcelTaskObservable(info);
                });

            return observable;
        }

        #endregion LookupFunctions
    }
}
