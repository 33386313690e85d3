/*
 * Gathers shared constants for building service request URLs and query strings, naming metadata
 * columns, formatting dates and wording user messages, plus a few process-wide Hashtable caches.
 * The URL properties join RTDHelper.URL_BASE with fixed paths on every read. The relative paths
 * and query fragments are shaped for concatenation: paths ending in a question mark take the first
 * parameter, and fragments starting with an ampersand follow it. Three of the caches are created
 * lazily on first read and dropped by ClearLDSCache, which also calls
 * MemoryCacheHelper.ClearCache. FeedTotPageCache is created once and is not reset there.
 */
using System;
using System.Collections;
using System.Windows;
using log4net;
using EvdaNex.RTD;

namespace MIMICShared
{
    /// <summary>
    /// Has only static members, so every value and cache here is shared across the whole process
    /// and is reached through the class name.
    /// </summary>
    public class LDSConstants
    {
        /// <summary>
        /// Paths that end in a question mark, such as this one and URL_MD, are followed directly by
        /// the first query parameter. Later parameters then need a leading ampersand, as in
        /// FILL_BLANK or MOST_RECENT_VALUES.
        /// </summary>
        public const string URL_TS = @"/ts?";
        public const string URL_MD = @"/md?";
        /// <summary>
        /// URL_FEED and URL_ROOT end in a slash, so the feed or root name goes straight after them.
        /// </summary>
        public const string URL_FEED = @"/feeds/";
        public const string URL_CHANGES = @"/ts/changes?";
        public const string URL_KEYS = @"/keys?";
        public const string URL_RANGE = @"/ts/range?";
        public const string URL_ROOT = @"/contractroots/";
        public const string URL_CURVE = "/curve/";
        public const string URL_PROFILE = "addin/data-profiles/";
        public const int LDS_TIME_OUT = 1800000;               // 30 minutes 
        public const string MetaColumnPrefix = "@";
        public const string MetaColumnMCDPrefix = "mcd_";
        /// <summary>
        /// Appending this to a date formatted with DATE_FORMAT yields a string in the
        /// DATE_TIME_FORMAT_24HR shape, set to the last second of that day.
        /// </summary>
        public const string ATTACH_TIME_TO_END_DATE = "T23:59:59";
        public const string ERROR_PEROID_CURVE_MESSAGE = "Please only submit less than 1 year of curve";
        public const string ERROR_DATETIME_CURVE_MESSAGE = "FromDate should be set earlier than ToDate!";
        public const int SOURCEITEMLIMIT = 50;
        /// <summary>
        /// Computed on each read rather than stored, so these URL properties always reflect the
        /// current value of RTDHelper.URL_BASE. The segments they append carry no leading slash.
        /// </summary>
        public static string URL_FEED_LIST
        {
            get { return RTDHelper.URL_BASE + "users/"; }
        }

        public static string URL
        {
            get { return RTDHelper.URL_BASE + "feeds/"; }
        }

        public static string FORMULA_URL
        {
            get { return RTDHelper.URL_BASE + "formulas/run/js"; }
        }

        public static string QUICK_SEARCH_URL
        {
            // string.Format fills the three placeholders in order: {0} goes after q=, {1} after
            // page= and {2} after limit=. CURVE_QUICK_SEARCH_URL takes the same three arguments.
            get { return RTDHelper.URL_BASE + "search/v2/suggestions?q={0}&page={1}&limit={2}"; }
        }

        public static string CURVE_QUICK_SEARCH_URL
        {
            get { return RTDHelper.URL_BASE + "search/v2/suggestions/curve?q={0}&page={1}&limit={2}"; }
        }


        /// <summary>
        /// Left null until FeedListCache is first read, and set back to null by ClearLDSCache so
        /// the next read starts from an empty table.
        /// </summary>
        private static Hashtable _feedListCache;

        public static Hashtable FeedListCache
        {
            get
            {
                // The first read after startup, or after ClearLDSCache, allocates a new empty
                // Hashtable, and later reads return that same instance.
                if (null == _feedListCache)
                {
                    _feedListCache = new Hashtable();
                }
                return LDSConstants._feedListCache;
            }
        }

        /// <summary>
        /// Unlike the other caches, this one is created at type initialisation and never replaced,
        /// so ClearLDSCache leaves its entries in place.
        /// </summary>
        private static System.Collections.Hashtable _feedTotPageCache = new System.Collections.Hashtable();

        public static System.Collections.Hashtable FeedTotPageCache
        {
            get { return _feedTotPageCache; }
        }

        /// <summary>
        /// These underscore-prefixed tokens, like the FeedSuffix and RootSuffix values below, are
        /// plain string fragments. Nothing in this class combines them with other values.
        /// </summary>
        public const string QuickSearch = "_QUICKSEARCH";
        public const string CurveQuickSearch = "_CURVEQUICKSEARCH";

        private static Hashtable _feedSourceListCache;

        public const string FeedSuffixColumns = "_COL";
        public const string FeedSuffixMetaColumns = "_METACOL";
        public const string FeedSuffixKeyValues = "_KEYVALUES";
        public const string FeedSuffixTimeUnit = "_TIMEUNIT";
        public const string FeedSuffixRoots = "_ROOTS";
        public const string FeedSuffixTradingPatternDays = "_TPDAYS";
        public const string FeedSuffixValueType = "_VALUETYPE";
        public const string RootSuffixCurrency = "_ROOT_CURRENCY";
        public const string RootSuffixUnitOfMeasure = "_ROOT_UOM";
        public const string RootSuffixDescription = "_ROOT_DESC";

        // The keys of TimeSeriesProfile used in ConfigManager.
        public const string TimeSeriesProfileListKey = "TimeSeries_Profile_List_Key";
        public const string TimeSeriesProfileDetailKeySuffix = "TimeSeries_Profile_Details_Key";

        /// <summary>
        /// Follows the same lazy pattern as FeedListCache. A caller that keeps the returned
        /// reference across ClearLDSCache still holds the old table with its old entries, while
        /// later reads of the property get a fresh one.
        /// </summary>
        public static Hashtable FeedSourceListCache
        {
            get
            {
                if (null == _feedSourceListCache)
                {
                    _feedSourceListCache = new Hashtable();
                }
                return LDSConstants._feedSourceListCache;
            }
        }

        private static Hashtable _feedDateRangeCache;

        public static Hashtable FeedDateRangeCache
        {
            get
            {
                if (null == _feedDateRangeCache)
                {
                    _feedDateRangeCache = new Hashtable();
                }
                return LDSConstants._feedDateRangeCache;
            }
        }

        /// <summary>
        /// Drops only the three lazily created tables, and each is rebuilt empty on its next read.
        /// Setting the fields to null rather than calling Clear means tables already handed out are
        /// detached, not emptied. FeedTotPageCache is untouched, and MemoryCacheHelper.ClearCache
        /// runs last.
        /// </summary>
        public static void ClearLDSCache()
        {
            MIMICShared.LDSConstants._feedListCache = null;
            MIMICShared.LDSConstants._feedSourceListCache = null;
            MIMICShared.LDSConstants._feedDateRangeCache = null;
            MIMICShared.MemoryCacheHelper.ClearCache();            
        }

        #region curve specific variables
        /// <summary>
        /// These upload header names carry a trailing asterisk, so they do not equal
        /// DELIVER_START_NAME and DELIVER_END_NAME, which hold the same words without it.
        /// </summary>
        public const string DeliveryStart = "DeliveryStart*";
        public const string DeliveryEnd = "DeliveryEnd*";
        public const string UploadRoot = "Root*";

        /// <summary>
        /// These names start with MetaColumnMCDPrefix. mcd_expirationdate holds the same text as
        /// MCD_EXPIRATIONDATE further down, so the two compare equal.
        /// </summary>
        public const string mcd_rootsymbol = "mcd_rootsymbol";
        public const string mcd_deliverystartdate = "mcd_deliverystartdate";
        public const string mcd_deliveryenddate = "mcd_deliveryenddate";
        public const string mcd_expirationdate = "mcd_expirationdate";
        public const string mcd_deliverydate = "mcd_deliverydate";
        public const string mcd_firstnoticeday = "mcd_firstnoticeday";
        public const string mcd_firsttradedate = "mcd_firsttradedate";
        public const string mcd_lasttradedate = "mcd_lasttradedate";
        public const string mcd_lastupdated = "mcd_lastupdated";
        public const string DELIVER_START_NAME = "DeliveryStart";
        public const string DELIVER_END_NAME = "DeliveryEnd";

        #endregion

        #region curve method

        public const string CurveMethod_ArbitrageFree = "CurveMethodArbitrageFree";
        public const string CurveMethod_ArbitrageFreeBasic = "CurveMethodArbitrageFreeBasic";

        #endregion

        #region Controls

        public const string SHOW_CORRECTIONS_VALUES = @"ShowCorrections";
        public const string DisplayNaN = "DisplayNaN";
        public const string CLEAR_WORKSHEET = "ClearWorksheet";
        public const string SHOW_MOST_RECENT_VALUE_ONLY_VALUES = "MRVOnly";
        public const string RELATIVE_VALUES = @"relative";
        public const string SEASONAL_ANALYSIS_VALUES = @"seasonal";
        public const string INTRADAY_START_TIME = @"intradaystarttime";
        public const string INTRADAY_END_TIME = @"intradayendtime";
        public const string PERIOD_VALUES = @"period";
        public const string FORWARD_PERIOD_VALUES = @"forwardperiod";
        public const string TODAY_VALUES = @"today";
        public const string LAST = "last";
        public const string LAST_UPPERCASE = "LAST";
        public const string AS_OF_DATE_VALUES = @"asOfDateTime";
        public const string TIME_ZONE_VALUES = @"timezone";
        public const string STEP_TYPE = @"step";
        /// <summary>
        /// Starts with an ampersand, so it goes after a query that already has its first parameter.
        /// The bare parameter names around it, such as FROM_DATE, have no separator.
        /// </summary>
        public const string MOST_RECENT_VALUES = @"&ldp=true";
        public const string FROM_DATE = @"fromDateTime";
        public const string TO_DATE = @"toDateTime";
        public const string INSERT_TIMES = @"insertTimes";
        public const string INSERT_TIME_IN_HEADER = @"InsertTime";
        /// <summary>
        /// Ends in an equals sign, so the column list is appended directly after it.
        /// </summary>
        public const string FIELD_COLUMNS = @"&cols=";

        public const string DATE_FORMAT = "yyyy-MM-dd";
        /// <summary>
        /// The literal T is not a .NET custom format specifier and is copied as is, and HH gives
        /// hours 00 to 23, so the output has the same time shape as ATTACH_TIME_TO_END_DATE.
        /// </summary>
        public const string DATE_TIME_FORMAT_24HR = "yyyy-MM-ddTHH:mm:ss";
        public const string TIME_FORMAT = "HH:mm";
        public const string TIME_ZONE = @"timezone";
        /// <summary>
        /// TIME_ZONE_PARA and DATE_PARA include their separator and equals sign, so only the value
        /// follows. DATE_PARA starts with a question mark, so it opens a query rather than
        /// extending one.
        /// </summary>
        public const string TIME_ZONE_PARA = @"&timezone=";
        public const string DATE_PARA = @"?date=";

        #endregion Controls

        #region Fill Values

        /// <summary>
        /// The display texts below pair by name with the query fragments from FILL_BLANK to
        /// SKIP_ANY_NAN. No Fill is the one selection with no fragment.
        /// </summary>
        public const string FILL_NO_FILL_SELECTION = @"No Fill";
        public const string FILL_BLANK_SELECTION = @"Fill Blank";
        public const string FILL_ZERO_SELECTION = @"Fill Zero";
        public const string FILL_FORWARD_SELECTION = @"Fill Forward";
        public const string FILL_END_SELECTION = @"Fill End";
        public const string FILL_BACKWARD_SELECTION = @"Fill Backward";
        public const string FILL_NAN_SELECTION = @"Fill NaN";
        public const string SKIP_ALL_NANS_SELECTION = @"Skip All NaN's";
        public const string SKIP_ANY_NAN_SELECTION = @"Skip Any NaN's";

        public const string FILL_BLANK = @"&fill=WITH_BLANK";
        public const string FILL_ZERO = @"&fill=WITH_ZERO";
        public const string FILL_FORWARD = @"&fill=FORWARD";
        /// <summary>
        /// Reuses forward filling and adds forceDateRange=true, so it differs from FILL_FORWARD
        /// only by that extra parameter.
        /// </summary>
        public const string FILL_END = @"&fill=FORWARD&forceDateRange=true";
        public const string FILL_BACKWARD = @"&fill=BACKWARD";
        public const string FILL_NAN = @"&fill=WITH_NAN";
        public const string SKIP_ALL_NANS = @"&skip=ALL_NANS";
        public const string SKIP_ANY_NAN = @"&skip=ANY_NAN";

        public const string FILL_TIME_MINUTES_SELECTION = @"Minutes";
        public const string FILL_TIME_HOURS_SELECTION = @"Hours";
        public const string FILL_TIME_DAYS_SELECTION = @"Days";
        public const string FILL_TIME_WEEKS_SELECTION = @"Weeks";

        /// <summary>
        /// Declared after the Minutes to Weeks selections, just as FILL_TIME_MAX_NUM_LARGESCALE
        /// follows Months to Years. Nothing in this class checks a number against either.
        /// </summary>
        public const int FILL_TIME_MAX_NUM_SMALLSCALE = 100;

        public const string FILL_TIME_MONTHS_SELECTION = @"Months";
        public const string FILL_TIME_QUARTERS_SELECTION = @"Quarters";
        public const string FILL_TIME_YEARS_SELECTION = @"Years";

        public const int FILL_TIME_MAX_NUM_LARGESCALE = 1000;

        /// <summary>
        /// TIME_UNITS and NUM_UNITS start with an ampersand and end with an equals sign, so their
        /// values are appended directly. The unit names from MILLISECOND to YEAR are upper case.
        /// </summary>
        public const string TIME_UNITS = @"&timeUnits=";
        public const string TIME_MILLISECOND = @"MILLISECOND";
        public const string TIME_SECOND = @"SECOND";
        public const string TIME_MINUTE = @"MINUTE";
        public const string TIME_HOUR = @"HOUR";
        public const string TIME_DAY = @"DAY";
        public const string TIME_WEEK = @"WEEK";
        public const string TIME_MONTH = @"MONTH";
        public const string TIME_QUARTER = @"QUARTER";
        public const string TIME_YEAR = @"YEAR";
        public const string NUM_UNITS = @"&numUnits=";

        public const string GROUP_BY_AVERAGE = @"&groupBy=AVERAGE";

        #endregion Fill Values

        #region Variables

        public const string FILL_VARIABLE = @"fill";
        public const string FILL_BLANK_VARIABLE = @"blank";
        public const string FILL_ZERO_VARIABLE = @"zero";
        public const string FILL_FORWARD_VARIABLE = @"forward";
        public const string FILL_END_VARIABLE = @"fillend";
        public const string FILL_BACKWARD_VARIABLE = @"backward";
        /// <summary>
        /// FILL_NAN_VARIABLE and FILL_NAN_VARIABLE_TO_DISPLAY differ only in letter case. An
        /// ordinal comparison tells them apart; a case-insensitive one does not.
        /// </summary>
        public const string FILL_NAN_VARIABLE = @"Nan";
        public const string SKIP_ALL_NANS_VARIABLE = @"skipAllNans";
        public const string SKIP_ANY_NAN_VARIABLE = @"skipAnyNans";
        public const string FILL_NAN_VARIABLE_TO_DISPLAY = @"NaN";

        public const string FILL_TIME_UNITS_VARIABLE = @"timeUnits";
        public const string FILL_NUM_UNITS_VARIABLE = @"numUnits";

        public const string TRADING_PATTERN_DAYS = @"tpDays";

        public const string DAY_OF_WEEK_PATTERN = @"&dowPattern=";
        /// <summary>
        /// The 5-day pattern is the first five letters of the 7-day one. Either completes
        /// DAY_OF_WEEK_PATTERN, which ends in an equals sign.
        /// </summary>
        public const string DAY_OF_WEEK_PATTERN_5DAY = @"MTWHF";
        public const string DAY_OF_WEEK_PATTERN_7DAY = @"MTWHFSD";

        public const string DATATYPE_DATETIME = "DateTime";
        public const string DATATYPE_DATE = "Date";
        public const string DATATYPE_NUMBER = "number";

        #endregion Variables

        #region Connection String Settings

        public const string EQUALS = "=";
        public const char EQUALS_CHAR = '=';
        public const string AMPERSAND = @"&";
        public const string QUESTION_MARK = @"?";
        public const string COMMA = @",";
        public const string FULL_STOP = @".";
        public const char COMMA_CHAR = ',';
        public const char NEWLINE_CHAR = '\n';
        /// <summary>
        /// Verbatim strings double a quote to write one, so DOUBLEQUOTES holds a single quote
        /// character and DOUBLEDOUBLEQUOTES holds two. Two quotes is the form CSV uses for a quote
        /// inside a quoted field.
        /// </summary>
        public const string DOUBLEQUOTES = @"""";
        public const string DOUBLEDOUBLEQUOTES = @"""""";
        public const string SLASH = @"/";
        public const char SLASH_CHAR = '/';
        public const string TRUE = @"true";
        public const string OPEN_PAREN = @"(";
        public const string CLOSE_PAREN = @")";
        public const string HIDDEN_COLUMN = @"(Hidden)";
        #endregion Connection String Settings

        #region HTTP Settings

        public const string CONTENT_TYPE_TEXT_CSV = "text/csv";
        public const string CONTENT_TYPE_TEXT_PLAIN = "text/plain";
        public const string CONTENT_TYPE_WWW_FORM_URL_ENCODED = "application/x-www-form-urlencoded";
        public const string CONTENT_TYPE_JSON = @"application/json";

        #endregion HTTP Settings

        #region Cache Keys

        /// <summary>
        /// This cache key is a plain string and is tied to none of the Hashtable caches in this
        /// class.
        /// </summary>
        public const string FEED_LIST_KEY = "FEED_LIST";

        #endregion Cache Keys


        #region Messages

        public const string MSG_CAPTION_ERROR = "Error";
        public const string MSG_LOGIN_ERROR = "Error connecting to server. Please use the Login button to provide your credentials.";

        public const string INTERNAL_SERVER_ERROR = "500: Server encountered an error retrieving search results.";
        public const string NO_RESULTS_ERROR = "No results found.";
        public const string MSG_SELECT_ONE_SYMBOL = "Please select at least one symbol.";
        /// <summary>
        /// Ends with a colon and a space, so the offending parameter text is appended after it.
        /// </summary>
        public const string MSG_UNRECOGNIZED_PARA = "Unrecognized parameter name or value found: ";

        #endregion

        #region Postion of Output

        /// <summary>
        /// The hourly table output uses the same row offset value as the standard time-series
        /// output.
        /// </summary>
        public const int TsOutputStartOffSetRow = 3;
        public const int TsHourlyTableOutputStartOffSetRow = 3;
        public const int TsOutputStartOffSetColumn = 0;

        #endregion

        public const string DummyDataSource = "** Select a Data Source **";
        public const string DummyFeedName = "** Select a Feed **";
        /// <summary>
        /// Separator is SingleSeparator doubled. Splitting "a||b" on the single bar gives "a", an
        /// empty string and "b", so code splitting on the bar must expect empty pieces.
        /// </summary>
        public const string Separator = "||";
        public const string SingleSeparator = "|";
        /// <summary>
        /// Each escape puts an apostrophe before one of the characters also defined as COMMA,
        /// AMPERSAND and EQUALS above.
        /// </summary>
        public const string EscapeComma = "',";
        public const string EscapeAnd = "'&";
        public const string EscapeEqual = "'=";

        public const string Description = @"Description";
        /// <summary>
        /// IncludeDesc starts with an ampersand and IncludeMetadata with a question mark, so only
        /// IncludeMetadata can start a query string.
        /// </summary>
        public const string IncludeDesc = @"&desc=true";
        public const string IncludeMetadata = @"?includeMCDMeta=true";

        public const string NoDataReturn = "No Data Returned";
        public const string NoInsertTimeDataReturn = "InsertTimes must be used with another data point for the same symbol.";
        public const string NoInsertTimeDataReturn4Curve = "InsertTimes must be used with another data point for the same root.";
        public const string FormulaInsertTimesInvalid = "InsertTimes column cannot be retrieved when a formula is used, or when multiple Time Units, Currency or Units of Measure are changed.";
        public const string CurveFormulaInsertTimesInvalid = "InsertTimes column cannot be retrieved when a formula is used.";
        public const string FormulaFeedSymbolColumnNameInvalid = @"Invalid feed name/root/column name in formula, please check again! ";
        public const string FormulaNonNumericColumnsInvalid = "Only numeric columns can be retrieved when a Formula is used, or when multiple Time Units, Currency or Units of Measure are changed.";
        /// <summary>
        /// The {0} placeholders in messages such as this one are filled by string.Format. If shown
        /// without formatting, the braces reach the user unchanged.
        /// </summary>
        public const string CellRefreshException = "Failed to access the data feed, please check the formula parameters. Exception message: {0}";
        public const string CellRefreshLoginFailed = "Failed to access the data feed, please check your login.";
        public const string ImportFavoriteSymbolDataFailed = "Failed to import favorite symbol data. ";
        public const string ExportFavoriteSymbolDataFailed = "Failed to export favorite symbol data. ";
        public const string ImportFavoriteSymbolDataFinished = "Finished import favorite symbol data. ";
        public const string ExportFavoriteSymbolDataFinished = "Finished export favorite symbol data. ";

        public const string BasketDataLoadingNotFinished = "Please kindly wait until the basket finished loading before submitting the query.";
        public const string NoJSScriptCreated = "No JS script created, you can try again after adding some formulas into the basket.";

        public const string BasketFXNameValidationFailed = "Fx name should only contain letters,underscores and subsequent numbers.";
        public const string BasketFXNameValidationNotUnique = "Fx name should be unique among the basket items.";

        public const string ProfileNameValidationFailed = "Profile name should only contain letters and subsequent numbers or dash.";
        public const string ProfileOfYourOwn = "Please select a profile of your own.";
        public const string ProfileOverwriteConfrim = "Are you sure to overwrite profile {0}?";
        public const string ProfileUpdateSuccess = "Profile {0} updated successfully!";
        public const string ProfileUpdateFail = "Profile {0} updated failed!";
        public const string ProfileUploadFail = "Failed to upload the profile with the profile name {0}. Please try again later.";
        /// <summary>
        /// The escaped quotes put the profile name inside double quotes in the finished message.
        /// </summary>
        public const string ProfileUploadFailAlreadyExists = "Profile name \"{0}\" already exists. Please change to other name.";

        public const string ProfileDeleteFail = "Failed to delete the profile with the profile name {0}. Please try again later.";
        public const string ProfileDeleteFailOthes = "Failed to delete the profile with the profile name {0}. You can only delete your own profiles.";
        public const string ProfileDeleteConfirm = "Are you sure to delete profile {0}?";
        public const string ProfileCopyAPIFail = "Failed to get the profile API.";
        public const string ProfileCopyAPISuccess = "Profile API is copied to clipboard.";


        /// <summary>
        /// These metadata column names start with MetaColumnMCDPrefix, like the curve names above.
        /// </summary>
        public const string MCD_Desc = "mcd_description";
        public const string MCD_TRADING_CALENDAR = "mcd_tradingcalendar";
        public const string MCD_CONTRACTSIZE = "mcd_contractsize";
        public const string MCD_EXPIRATIONDATE = "mcd_expirationdate";
        public const string MCD_GRANULARITY = "mcd_granularity";
        public const string MCD_CURRENCY = "mcd_currency";
        public const string MCD_UNITSOFMEASURE = "mcd_unitsofmeasure";
        public const string MCD_VALUETYPE = "mcd_valuetype";

        public const string MSG_UPLOAD_SELECT_RANGE_ERROR = "The selected range should include both header and data.";
        /// <summary>
        /// When formatted, {0} takes the limit on concurrent upload tasks.
        /// </summary>
        public const string MSG_UPLOAD_TASK_EXCEED_LIMIT_ERROR = "Exceed concurrent upload task limitation of {0}, please kindly wait for some time before you can submit a new task.";
        public const string MSG_UPLOAD_TASK_NO_FEED_SELECTED_ERROR = "Please select Source and Feed to upload.";
    }
}
