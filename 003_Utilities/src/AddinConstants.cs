/*
 * Collects the fixed values shared across the add-in: option keys and accepted values, spreadsheet
 * function names with the formula text, regular expressions and wildcard find patterns built from
 * them, network limits, date formats, UI messages and formula-script fragments. const members are
 * copied into calling code when it compiles, while static readonly members are set once, in
 * declaration order, when the type is first used. Several readonly fields are computed from fields
 * declared above them, and the current-culture formats keep the culture active at that first use.
 * The nested Functions enum numbers the functions and gives some of them alias names with the same
 * value.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace Utilities
{
    public static class AddinConstants
    {
        #region Version Numbers
        
        /// <summary>
        /// Unlike the static readonly fields further down, these const values are copied into any
        /// other assembly that uses them when that assembly compiles, so a change here reaches
        /// those callers only after they are rebuilt.
        /// </summary>
        public const string PRODUCTNAME = "Pelvefen Add-In";
        public const string Copyright = "Copyright © Pelvefen Inc. 2022";
        public const string VERSION_MAJOR = "9.5";
        public const string VERSION_CHILD = "3";
        /// <summary>
        /// Joined at compile time from the two parts: "9.5" + "." + "3" gives "9.5.3".
        /// </summary>
        public const string VERSION = VERSION_MAJOR + "." + VERSION_CHILD;

        #endregion

        #region Options

        /// <summary>
        /// Letter case differs between these values ("Bar", "Mid*" against "open", "mid"), so a
        /// case-sensitive comparison must use them exactly as written; "Mid*" also appears in
        /// HIGH_PRIORITY_COLUMNS below.
        /// </summary>
        public const string RELCOL_OPEN = "open";
        public const string RELCOL_CLOSE = "close";
        public const string RELCOL_HIGH = "high";
        public const string RELCOL_LOW = "low";
        public const string RELCOL_BAR = "Bar";
        public const string RELCOL_MID = "mid";
        public const string RELCOL_MIDSTAR = "Mid*";
        public const string RELCOL_DIFFHIGH = "diffhigh";
        public const string RELCOL_DIFFLOW = "difflow";
        public const string RELCOL_MIDDIFFSTAR = "MidDiff*";
        public const string RELCOL_DIFFERENTIALHIGH = "differentialhigh";
        public const string RELCOL_DIFFERENTIALLOW = "differentiallow";
        public const string RELCOL_MIDDIFFERENTIALSTAR = "MidDifferential*";

        public const string XL_RELATIVE_NAME = "relative";
        public const string XL_CONTRACTS_NAME = "contracts";
        public const string XL_PERIOD_NAME = "period";
        public const string XL_SUMMARY_NAME = "summary";
        public const string XL_FILLOPT_NAME = "fill_opt";
        public const string XL_FORCETRADING_NAME = "trading_pattern";
        public const string XL_SORT_NAME = "sort";
        public const string XL_UOM_NAME = "curr_uom";
        public const string XL_DT_OPT = "dt_opt";
        public const string XL_SNL_OPT = "snl_opt";
        /// <summary>
        /// Unlike the underscore-joined keys around it, this value contains a space, which has to
        /// be kept when it is matched.
        /// </summary>
        public const string XL_DT_SKIP_WKND = "skip wknd";
        public const string XL_DT_FILL_SPARSE_DATA = "fill_sparse";
        public const string XL_DT_SKIP_ALL_NAN = "skip_all_nan";
        public const string XL_DT_SKIP_ANY_NAN = "skip_any_nan";
        public const string XL_OUTPUT_OFFSET = "loc";
        public const string XL_DATAOUT_OFFSET = "lck";
        public const string SORT_DESCENDING = "descend";
        public const string SORT_ASCENDING = "ascend";
        public const string TRANS_DATE_DESCENDING = "descending";
        public const string TRANS_DATE_ASCENDING = "ascending";
        public const string XL_VALUE_TRUE = "true";
        public const string XL_VALUE_FALSE = "false";
        public const string XL_DT_HIDE = "hide";
        public const string XL_DT_SEPARATE = "separate";
        public const string XL_DT_DISPLAY_DST_VALUE = "DisplayDSTValue";
        public const string XL_DT_DISPLAY_DST_VALUE_BY_COLUMN = "DSTbyColumn";
        public const string XL_DT_HOURENDING = "HE";
        public const string XL_DT_DATEHOURCROSS = "DateHourCross";
        public const string XL_DT_INCLUDEWEEKEND = "IncludeWeekend";
        public const string XL_DT_SEASONAL = "seabydt";
        public const string XL_SNL_REVERSE = "reverse";
        public const string XL_PLOT_NAME = "plot";
        public const string XL_PLOT_VALUE = "horizontal";
        public const string XL_PLOT_VALUE_VERTICAL = "vertical";
        public const string XL_COMPACT_PLOT = "compactplot";
        public const string XL_AUTOFIT = "autofit";
        public const string XL_DISPLAY_CONTINUOUS_CONTRACTS = "DisplayContinuousContracts";
        public const string XL_SORT_TRANSACTION_DATES_ASCENDING = "sort_transdate";
        public const string XL_DECIMAL_PRECISION = "DecimalPrecision";
        public const string XL_SHOW_STATS = "stats";

        public const string XL_PRINT_OPT = "print_opt";
        public const string XL_DT_PRECISION = "precision";

        public const string CS_USE_OPT = "use_opt";
        public const string CS_USE_NEXT_DATE = "next_date";
        public const string CS_USE_LAST_DATE = "last_date";

        public const string START_TIME = "starttime";
        public const string END_TIME = "endtime";
        public const string USE_24_Hour_Avg = "use24houravg";

        public const string XL_CLEAR_SHEET = "ref_opt";
        public const string XL_COLUMN_HEADER = "hdr";
        public const string XL_LET_STMT = "let_stmnt";
        public const string CS_SORT_CONTRACTS = "sort_contracts";
        public const string XL_CONTAINS_FORMULAS = "formulas";
        public const string CLEAR_SHEET = "clear";
        /// <summary>
        /// XL_DT_HIDE, HIDE_COLUMN_HEADER and HIDE_LET_STMT all hold "hide", so the value alone
        /// cannot tell these options apart; only the option key it is paired with can.
        /// </summary>
        public const string HIDE_COLUMN_HEADER = "hide";
        public const string HIDE_LET_STMT = "hide";
        public const string REFRESH_TODAY_ONLY = "refresh_opt";
        public const string TODAY = "today";
        public const string ALLDATA = "All Data";
        public const string MessageBoxCaptionError = "Error";
        
        public const string StatusMsgIsNotEntitled = "is not entitled";
        /// <summary>
        /// Begins with a line break, so appending it after StatusMsgIsNotEntitled puts this text on
        /// a new line.
        /// </summary>
        public const string StatusMsgContactSupport = "\nPlease contact commoditydata-support@addin.example or 1-800-555-0100.";
        
        public const string DoubleQuotes = "\"";

        /// <summary>
        /// Rebuilt on every read by joining HIGH_PRIORITY_COLUMNS with commas in list order, e.g.
        /// "Settlement_Price,SettlementPrice,Settlement Price,Value,…"; no spaces are added, and
        /// since no entry contains a comma, splitting the result on commas gives the 26 names back.
        /// As a getter it reads the list at call time, so it does not depend on the list being
        /// declared above it.
        /// </summary>
        public static string HighPriorityColumns
        {
            get { return string.Join(",", HIGH_PRIORITY_COLUMNS); }
        }
        #endregion

        #region Symbols and parentheses

        public static readonly string FileConnector = "#####&&&&&";
        /// <summary>
        /// Holds the same text as PRODUCTNAME but is static readonly and read at run time; the two
        /// are separate fields, so changing one leaves the other as it is.
        /// </summary>
        public static readonly string ProductnameForEntLogOnly = "Pelvefen Add-In";

        /// <summary>
        /// SymbolDivider and Comma both hold ","; Colon holds the same character as REL_SEPERATOR
        /// further down.
        /// </summary>
        public const string SymbolDivider = ",";
        public const string Comma = ",";
        public const string Colon = ":";

        /// <summary>
        /// These are char constants while Space and EqualsSign are strings, which decides the
        /// overload picked by methods such as Split or IndexOf that accept either.
        /// </summary>
        public const char LeftParenthesis = '(';
        public const char RightParenthesis = ')';
        public const char LeftBracket = '[';
        public const char RightBracket = ']';
        public const char LeftBrace = '{';
        public const char RightBrace = '}';
        public const char Divider = '|';
        public const string Space = " ";
        public const string EqualsSign = "=";

        public const string AsCsv = "as.csv";
        public const string VariantSymbol = "var";

        public const string Union = "union";
        public const string UnionResult = "unionResult";
        public const string UnionResultHeaders = "headers";
        public const string UnionResultHeaderDate = "Date";
        public const string UnionResultHeaderContract = "Contract";
        /// <summary>
        /// The three characters quote, comma, quote: joining Date and Contract with it and wrapping
        /// the result in DoubleQuotes gives "Date","Contract".
        /// </summary>
        public const string UnionResultHeaderSeparator = "\",\"";

        #endregion

        #region Function names

        /// <summary>
        /// Being static readonly, these names are read at type initialization by the FUNCTION,
        /// RegEx and FindPattern fields below, which is why those fields must come after them.
        /// </summary>
        public static readonly string LIMSR = "LIMSR";
        public static readonly string LIMCS = "LIMCS";
        public static readonly string LIMQR = "LIMQR";
        public static readonly string LIMFX = "LIMFX";
        public static readonly string GetMIMConvPoint = "GetMIMConvPoint";
        public static readonly string GetMIMDataPoint = "GetMIMDataPoint";
        public static readonly string BELDALORPath = "BELDALORPath";
        public static readonly string BELDALORDescription = "BELDALORDescription";
        public static readonly string BELDALORLastValue = "BELDALORLastValue";
        public static readonly string BELDALORLastDate = "BELDALORLastDate";
        public static readonly string BELDALORExpValue = "BELDALORExpValue";
        public static readonly string BELDALORExpDate = "BELDALORExpDate";
        public static readonly string BELDALORContractSize = "BELDALORContractSize";
        public static readonly string BELDALORContractMonth = "BELDALORContractMonth";
        public static readonly string BELDALORCurrency = "BELDALORCurrency";
        public static readonly string BELDALORUnit = "BELDALORUnit";
        public static readonly string BELDALORFirstNotice = "BELDALORFirstNotice";
        public static readonly string BELDALORColDescription = "BELDALORColDescription";

        public static readonly string BELDALORFirstDate = "BELDALORFirstDate";
        public static readonly string BELDALORDataPoint = "BELDALORDataPoint";
        public static readonly string BELDALORConvPoint = "BELDALORConvPoint";

        public static readonly string MORNGETTIMESERIES = "MORNGETTIMESERIES";
        public static readonly string MORNMPHISTORY = "MORNMPHISTORY";
        public static readonly string MORNGETCURVE = "MORNGETCURVE";
        public static readonly string MORNLDPVALUE = "MORNLDPVALUE";
        public static readonly string MORNLDPDATE = "MORNLDPDATE";
        public static readonly string MORNLDPVALBYDATE = "MORNLDPVALBYDATE";

        public static readonly string UPLOAD = "UPLOAD";
        public static readonly string UPLOADLDS = "UPLOADLDS";
        public static readonly string MORNMPSEARCHSYMBOLS = "MORNMPSEARCHSYMBOLS";
        public static readonly string SEARCHFILTERSOURCE = "SEARCHFILTERSOURCE";
        public static readonly string SEARCHFILTERFEED = "SEARCHFILTERFEED";
        public static readonly string SEARCHFILTERMARKET = "SEARCHFILTERMARKET";
        public static readonly string SEARCHFILTERREGION = "SEARCHFILTERREGION";
        public static readonly string SCHEDULE = "SCHEDULE";
        public static readonly string REFRESHBYCELL = "REFRESHBYCELL";
        public static readonly string REFRESHBYSHEET = "REFRESHBYSHEET";
        public static readonly string REFRESHBYWORKBOOK = "REFRESHBYWORKBOOK";
        public static readonly string MORNMPFAVORITESYMBOLS = "MORNMPFAVORITESYMBOLS";
        /// <summary>
        /// MORNMPPROFILEDATA holds "PROFILES" rather than its own name, and the save and open
        /// values end in an underscore, unlike the name-equals-value entries around them.
        /// </summary>
        public static readonly string MORNMPPROFILEDATA = "PROFILES";
        public static readonly string MORNMPPROFILEDATASAVE = "PROFILE_SAVE_";
        public static readonly string MORNMPPROFILEDATAOPEN = "PROFILE_OPEN_";
        public static readonly string MORNMPFORMULA = "MORNMPFORMULA";
        public static readonly string MORNMPGETFEEDSYMBOLS = "MORNMPGETFEEDSYMBOLS";
        public static readonly string UPLOAD_FEED_TEMPLATE = "UPLOAD_FEED_TEMPLATE";
        public static readonly string MPSERIES_ADVANCED_FORMULA = "MPSERIES_ADVANCED_FORMULA";
        public static readonly string MPCURVE_ADVANCED_FORMULA = "MPCURVE_ADVANCED_FORMULA";
        public static readonly string MORNMPFORMULA_CURVE = "MORNMPFORMULA_CURVE";
        public static readonly string HELPUSERGUIDEDIRECT = "HELPUSERGUIDEDIRECTCHM";
        public static readonly string HELPUSERGUIDECOMMODITY = "HELPUSERGUIDECOMMODITYCHM";
        public static readonly string MP_INTRADAY_MATRIX = "MP_INTRADAY_MATRIX";
        public static readonly string FILTERBYFUTURES = "FILTERBYFUTURES";
        public static readonly string FILTERBYNONFUTURES = "FILTERBYNONFUTURES";
        public static readonly string FILTERBYFEED = "FILTERBYFEED";
        public static readonly string FILTERBYSOURCE = "FILTERBYSOURCE";
        public static readonly string CURVETYPE = "CURVETYPE";
        public static readonly string ADDFORDIRECT = "ADDFORDIRECT";
        public static readonly string SAVEFORDIRECT = "SAVEFORDIRECT";
        public static readonly string SERIESFAVORITEFEED = "SERIESFAVORITEFEED";
        public static readonly string SERIESAUTOSEARCH = "SERIESAUTOSEARCH";
        // string for UI text
        public static readonly string LOADING_UI = "Loading...";
        /// <summary>
        /// MAX_TRYPLOT_TIME is a count while RETRY_PLOT_INTERNAL is in milliseconds; taken
        /// together, 10 tries spaced 1000 ms apart span about ten seconds.
        /// </summary>
        public static readonly int MAX_TRYPLOT_TIME = 10;
        public static readonly int RETRY_PLOT_INTERNAL = 1000; //ms

        // function names and descriptions for UI
        public static readonly string LIMSRDesc = "Series Function";
        public static readonly string LIMCSDesc = "Curve Surface";
        public static readonly string LIMQRDesc = "Query";
        public static readonly string LIMFXDesc = "Formula";
        public static readonly string BELDALORPathDesc = "Path";
        public static readonly string BELDALORDescriptionDesc = "Description";
        public static readonly string BELDALORLastValueDesc = "Last Value";
        public static readonly string BELDALORLastDateDesc = "Last Date";
        public static readonly string BELDALORExpValueDesc = "Expiry Value";
        public static readonly string BELDALORExpDateDesc = "Expiry Date";
        public static readonly string BELDALORContractMonthDesc = "Contract Month";
        public static readonly string BELDALORContractSizeDesc = "Contract Size";
        public static readonly string BELDALORCurrencyDesc = "Currency";
        public static readonly string BELDALORUnitDesc = "Unit";
        public static readonly string BELDALORFirstNoticeDesc = "First Notice Date";
        public static readonly string BELDALORColDescriptionDesc = "Column Description";
        public static readonly string BELDALORFirstDateDesc = "Earliest Date";
        public static readonly string BELDALORDataPointDesc = "Data Point";
        public static readonly string BELDALORConvPointDesc = "Conversion Point";
        /// <summary>
        /// Declared here among the descriptions but read by MORNGETQUOTEFunction and
        /// MORNGETQUOTERegEx, so it must stay above both.
        /// </summary>
        public static readonly string MORNGETQUOTE = "MORNGETQUOTE";

        /// <summary>
        /// Static readonly initializers run in the order written, so each of these must stay below
        /// the name it reads: LIMSR becomes "=limsr", but moved above LIMSR the initializer would
        /// see null, ToLower would throw and the whole type would fail to initialize.
        /// </summary>
        public static readonly string LIMSRFUNCTION = "=" + LIMSR.ToLower();
        public static readonly string LIMCSFUNCTION = "=" + LIMCS.ToLower();
        public static readonly string LIMQRFUNCTION = "=" + LIMQR.ToLower();
        public static readonly string LIMFXFUNCTION = "=" + LIMFX.ToLower();
        public static readonly string GetMIMConvPointFUNCTION = "=" + GetMIMConvPoint.ToLower();
        public static readonly string GetMIMDataPointFUNCTION = "=" + GetMIMDataPoint.ToLower();
        public static readonly string BELDALORPathFUNCTION = "=" + BELDALORPath.ToLower();
        public static readonly string BELDALORDescriptionFUNCTION = "=" + BELDALORDescription.ToLower();
        public static readonly string BELDALORLastValueFUNCTION = "=" + BELDALORLastValue.ToLower();
        public static readonly string BELDALORLastDateFUNCTION = "=" + BELDALORLastDate.ToLower();
        public static readonly string BELDALORExpValueFUNCTION = "=" + BELDALORExpValue.ToLower();
        public static readonly string BELDALORExpDateFUNCTION = "=" + BELDALORExpDate.ToLower();
        public static readonly string BELDALORContractSizeFUNCTION = "=" + BELDALORContractSize.ToLower();
        public static readonly string BELDALORContractMonthFUNCTION = "=" + BELDALORContractMonth.ToLower();
        public static readonly string BELDALORCurrencyFUNCTION = "=" + BELDALORCurrency.ToLower();
        public static readonly string BELDALORUnitFUNCTION = "=" + BELDALORUnit.ToLower();
        public static readonly string BELDALORFirstNoticeFUNCTION = "=" + BELDALORFirstNotice.ToLower();
        public static readonly string BELDALORColDescriptionFUNCTION = "=" + BELDALORColDescription.ToLower();

        public static readonly string BELDALORFirstDateFUNCTION = "=" + BELDALORFirstDate.ToLower();
        public static readonly string BELDALORDataPointFUNCTION = "=" + BELDALORDataPoint.ToLower();
        public static readonly string BELDALORConvPointFUNCTION = "=" + BELDALORConvPoint.ToLower();

        public static readonly string MORNGETQUOTEFunction = "=" + MORNGETQUOTE.ToLower();

        public static readonly string MORNGETTIMESERIESFunction = "=" + MORNGETTIMESERIES.ToLower();
        public static readonly string MORNGETCURVEFunction = "=" + MORNGETCURVE.ToLower();
        public static readonly string MORNLDPVALUEFunction = "=" + MORNLDPVALUE.ToLower();
        public static readonly string MORNLDPDATEFunction = "=" + MORNLDPDATE.ToLower();
        public static readonly string MORNLDPVALBYDATEFunction = "=" + MORNLDPVALBYDATE.ToLower();

        /// <summary>
        /// Matches the name, "(", a run without parentheses captured as group 1, then ")": in
        /// "LIMSR(A1,5)" group 1 is "A1,5", while a nested call such as "LIMSR(f(x))" does not
        /// match. The empty alternative adds nothing, since [^()]* already matches zero characters,
        /// so LIMCS() and the other patterns here also match with group 1 empty.
        /// </summary>
        public static readonly string LIMSRRegEx = LIMSR + @"\(([^()]*|)\)";
        public static readonly string LIMCSRegEx = LIMCS + @"\(([^()]*)\)";
        public static readonly string LIMQRRegEx = LIMQR + @"\(([^()]*)\)";
        public static readonly string LIMFXRegEx = LIMFX + @"\(([^()]*)\)";
        public static readonly string BELDALORPathRegEx = BELDALORPath + @"\(([^()]*)\)";
        /// <summary>
        /// Has no function name, so it matches the first suitable parenthesized text anywhere.
        /// Besides a run without parentheses it allows any number of case-insensitive "Today()"
        /// calls inside: "(A1,today(),5)" gives group 1 "A1,today(),5". Any other nested call makes
        /// the outer parenthesis fail, though the inner one may then match on its own.
        /// </summary>
        public static readonly string BELDALORFunctionRegEx =  @"\(([^()]*|([^()]*(?i:Today\(\))[^()]*)*)\)";
        public static readonly string MORNGETQUOTERegEx = MORNGETQUOTE + @"\(([^()]*|)\)";

        /// <summary>
        /// .* is greedy and does not exclude parentheses, so group 1 runs from the first "(" after
        /// the name to the last ")" on the same line: "MORNGETCURVE(a,f(b))" gives "a,f(b)", and
        /// any later text on that line containing ")" is taken in as well.
        /// </summary>
        public static readonly string MORNGETTIMESERIESRegEx = MORNGETTIMESERIES + @"\((.*)\)";
        public static readonly string MORNGETCURVERegEx = MORNGETCURVE + @"\((.*)\)";
        public static readonly string MORNLDPVALUERegEx = MORNLDPVALUE + @"\((.*)\)";
        public static readonly string MORNLDPDATERegEx = MORNLDPDATE + @"\((.*)\)";
        public static readonly string MORNLDPVALBYDATERegEx = MORNLDPVALBYDATE + @"\((.*)\)";

        /// <summary>
        /// Unlike the RegEx fields these are plain text, e.g. "LIMSR(*)"; a .NET regular-expression
        /// parser would reject "(*)", since the quantifier has nothing to repeat, so they fit only
        /// a search where * is a wildcard for any text.
        /// </summary>
        public static readonly string LIMSRFindPattern = LIMSR + "(*)";
        public static readonly string LIMCSFindPattern = LIMCS + "(*)";
        public static readonly string LIMQRFindPattern = LIMQR + "(*)";
        public static readonly string LIMFXFindPattern = LIMFX + "(*)";
        public static readonly string MIMConvPointFindPattern = GetMIMConvPoint + "(*)";
        public static readonly string MIMDataPointFindPattern = GetMIMDataPoint + "(*)";
        public static readonly string BELDALORPathFindPattern = BELDALORPath + "(*)";
        public static readonly string BELDALORDescriptionFindPattern = BELDALORDescription + "(*)";
        public static readonly string BELDALORLastValueFindPattern = BELDALORLastValue + "(*)";
        public static readonly string BELDALORLastDateFindPattern = BELDALORLastDate + "(*)";
        public static readonly string BELDALORExpValueFindPattern = BELDALORExpValue + "(*)";
        public static readonly string BELDALORExpDateFindPattern = BELDALORExpDate + "(*)";
        public static readonly string BELDALORContractSizeFindPattern = BELDALORContractSize + "(*)";
        public static readonly string BELDALORContractMonthFindPattern = BELDALORContractMonth + "(*)";
        public static readonly string BELDALORCurrencyFindPattern = BELDALORCurrency + "(*)";
        public static readonly string BELDALORUnitFindPattern = BELDALORUnit + "(*)";
        public static readonly string BELDALORFirstNoticeFindPattern = BELDALORFirstNotice + "(*)";
        public static readonly string BELDALORColDescriptionFindPattern = BELDALORColDescription + "(*)";

        public static readonly string BELDALORFirstDateFindPattern = BELDALORFirstDate + "(*)";
        public static readonly string BELDALORDataPointFindPattern = BELDALORDataPoint + "(*)";
        public static readonly string BELDALORConvPointFindPattern = BELDALORConvPoint + "(*)";

        public static readonly string MORNGETTIMESERIESFindPatttern = MORNGETTIMESERIES + "(*)";
        public static readonly string MORNGETCURVEFindPatttern = MORNGETCURVE + "(*)";
        public static readonly string MORNLDPVALUEFindPattern = MORNLDPVALUE + "(*)";
        public static readonly string MORNLDPDATEFindPattern = MORNLDPDATE + "(*)";
        public static readonly string MORNLDPVALBYDATEFindPattern = MORNLDPVALBYDATE + "(*)";

        #endregion

        #region NETWORK CONFIGS

        public static readonly int MaxURILength = 1000;
        public static readonly int LimitNumOfConCurrentThreads = 256;
        public static readonly int MaxRelationsPerRequest = 100;
        /// <summary>
        /// DEFAULT_PRECISION of 4 lies inside the 0 to 8 range offered by PRECISIONS.
        /// </summary>
        public static readonly int DEFAULT_PRECISION = 4;
        public static readonly int PlotDataLimit = 1000;
        /// <summary>
        /// 3000 ms is three seconds.
        /// </summary>
        public static readonly int POLLING_INTERVAL_MS = 3000;
        /// <summary>
        /// Starts with "/", as does the path in FSURL, so the base address it is appended to must
        /// not end with one or the joined address gets a double slash.
        /// </summary>
        public static readonly string RS_API_RELINFO = "/rs/api/schema/relations";
       #endregion

        #region GLOBAL CONSTANTS
       
        public static readonly string REL_SEPERATOR = ":";
        public static readonly string TREE_TAB_HEADER = "Tree View";
        public static readonly string SHORTCUT_TAB_HEADER = "Shortcuts";

        /// <summary>
        /// In .NET custom formats "/" and ":" stand for the culture's date and time separators, so
        /// these patterns produce slashes and colons only under a culture that uses them, such as
        /// the en-US MIMIC_FORMATPROVIDER; "tt" adds the AM or PM marker to the 12-hour "hh".
        /// </summary>
        public static readonly string MIM_DATE_FORMAT = "MM/dd/yyyy";
        public static readonly string MIM_TIME_FORMAT = "hh:mm tt";
        public static readonly string UTC_DATE_FORMAT = "d-MMM-yyyy";
        public static readonly string ISO_8601_DATE_FORMAT = "yyyy-MM-dd";
        public static readonly string ISO_8601_TIME_FORMAT = "hh_mm_ss_fff";
        /// <summary>
        /// Composes to "yyyy-MM-dd_hh_mm_ss_fff": underscores take the place of the usual time
        /// separators, and "fff" adds milliseconds.
        /// </summary>
        public static readonly string ISO_8601_DATETIME_FORMAT = ISO_8601_DATE_FORMAT + "_" + ISO_8601_TIME_FORMAT;

        public static readonly string NUMBER_FORMAT_TEXT = "@";
        public static readonly string NUMBER_FORMAT_GENERAL = "General";
        /// <summary>
        /// With no year, the same month and day in different years format to identical text.
        /// </summary>
        public static readonly string SEASONAL_DATE_FORMAT = "MM/dd";
        public static readonly string SEASONAL_DATE_TIME_FORMAT = "MM/dd hh:mm:ss";

        /// <summary>
        /// Read once, when the type is first used, from the culture of the thread that triggers it;
        /// later culture changes leave these strings as they were. Under en-US the short date
        /// pattern is "M/d/yyyy", giving "M/d/yyyy HH" for the date-hour format.
        /// </summary>
        public static readonly string CURRENT_CULTURE_DATE_FORMAT = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
        public static readonly string CURRENT_CULTURE_DATE_HOUR_FORMAT = DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " HH";

        public static readonly string CURRENT_CULTURE_MONTH_DATE_FORMAT = DateTimeFormatInfo.CurrentInfo.YearMonthPattern;
        /// <summary>
        /// Removing " tt" drops the AM/PM marker: en-US "h:mm:ss tt" becomes "h:mm:ss", and a
        /// culture whose pattern lacks " tt" keeps its pattern unchanged.
        /// </summary>
        public static readonly string CURRENT_CULTURE_TIME_FORMAT = DateTimeFormatInfo.CurrentInfo.LongTimePattern.Replace(" tt", "");

        /// <summary>
        /// Appends a 24-hour time with an unpadded hour, so under en-US this is "M/d/yyyy H:mm:ss".
        /// </summary>
        public static readonly string CURRENT_CULTURE_DATETIME_FORMAT = DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " H:mm:ss";
        public static readonly string Hour24_Format = "HH:mm:ss";
       
        /// <summary>
        /// The current-culture provider is captured once like the patterns above, while
        /// MIMIC_FORMATPROVIDER is fixed to en-US, so text formatted or parsed with it does not
        /// vary between machines.
        /// </summary>
        public static readonly IFormatProvider CURRENT_CULTURE_FORMATPROVIDER = CultureInfo.CurrentCulture;
        public static readonly IFormatProvider MIMIC_FORMATPROVIDER = CultureInfo.GetCultureInfo("en-US");
        public static readonly DateTimeStyles CommonDatetimestyle = global::System.Globalization.DateTimeStyles.None;

        /// <summary>
        /// A composite format string: string.Format(FSURL, "B", "7") gives "B/rs/api/fs/7/", so {0}
        /// should not end with "/".
        /// </summary>
        public static readonly string FSURL = "{0}" + "/rs/api/fs/{1}/";

        #endregion

        #region WEB API CONSTANTS

        public static readonly bool SKIPWEEKENDDEFAULT = false;
        public static readonly bool FILLSPARSEDATA_DEFAULT = true;

        /// <summary>
        /// readonly fixes only the list references: the list contents can still be changed, and any
        /// change is seen by every reader. FILLOPTIONS (12 entries) and FillOptionSetting (9) spell
        /// and order their entries differently, e.g. "Skip All NaN" against "Skip All NaN's", so
        /// text or an index from one does not match the other.
        /// </summary>
        public static readonly List<string> FILLOPTIONS = new List<string>(new[] { "Skip All NaN", "Skip Any NaN", "Fill NaN", "Fill Forward", "Fill End", "Fill Backward", "Fill Blank", "Fill Interpolate Linear", "Fill Interpolate Geometric", "Fill Interpolate Logarithmic", "Fill Nearest", "Fill Zero" });
        public static readonly string[] FillOptionSetting = new[] { "No Fill", "Skip All NaN's", "Skip Any NaN's", "Fill Blank", "Fill Zero", "Fill Forward", "Fill End", "Fill Backward", "Fill NaN" };
        /// <summary>
        /// EXECUNITS and TIMEUNITS_TOMATCH both have nine entries that line up by index, e.g. index
        /// 2 is "Minutes" in one and "Minutely" in the other, so reordering one list breaks that
        /// pairing.
        /// </summary>
        public static readonly List<string> EXECUNITS = new List<string>(new[] { "Milliseconds", "Seconds", "Minutes", "Hours", "Days", "Weeks", "Months", "Quarters", "Years" });
        public static readonly List<string> TIMEUNITS_TOMATCH = new List<string> { "Milliseconds", "Seconds", "Minutely", "Hourly", "Daily", "Weekly", "Monthly", "Quarterly", "Yearly" };
        public static readonly List<string> ADDSEARCHOPTIONS = new List<string>(new[] { "Add and Search", "Add to Basket", "Search" });

        public static readonly List<int> NUMOFDAYSPERWEEKOPTIONS = new List<int>(new[] { 5, 7 });
        public static readonly List<int> PRECISIONS = new List<int>(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 });

        /// <summary>
        /// Private and reached only through HighPriorityColumns; holds 26 names, including variants
        /// that differ only in spacing or underscores, such as Settlement_Price, SettlementPrice
        /// and Settlement Price.
        /// </summary>
        private static readonly List<string> HIGH_PRIORITY_COLUMNS = new List<string>(new[] { "Settlement_Price", "SettlementPrice", "Settlement Price", "Value", "Close", "Index", "Mid*", "Midpoint", "Mid", "LmpVal", "LMP", "RTPD_LMP", "High", "Low", "Open", "Rate", "Price", "ClosePrice", "Average", "RouteAverage", "AveragePrice", "Avg_Price", "IndexPrice", "Real_Time_Locational_Marginal_Price", "Locational_Marginal_Price", "TotalLMP" });

        /// <summary>
        /// Index 3 is "Hours" in EXECUNITS and "Hourly" in TIMEUNITS_TOMATCH, so indices 0 to 3
        /// cover the units from milliseconds to hours.
        /// </summary>
        public static readonly int EXECUNIT_INTRADAY_END_INDEX = 3;
        #endregion

        #region DIRECT SERIES CONFIG UI CONSTANTS

        public static readonly string NO_CONNECT_TEXT = "Click Validate to verify.";
        public static readonly string INVALID_CREDENTIALS = "Authentication failed.";
        public static readonly string INVALID_CONNECTION = "Please enter a valid connection.";
        public static readonly string AUTHENTICATION_FAILED = "User not authenticated.";
        public static readonly string AUTHENTICATION_SUCCESS = "User successfully authenticated.";

        /// <summary>
        /// Each LINE1 in these pairs ends with a space, so LINE1 + LINE2 reads as one paragraph.
        /// </summary>
        public static readonly string MSG_DIRECT_LOCK_ACCOUNT_WARNING_LINE1 = "The information you entered does not match what we have on record. Please try again. ";
        public static readonly string MSG_DIRECT_LOCK_ACCOUNT_WARNING_LINE2 = "To avoid being locked out of your account, please see the \"Forget your password\" section below.";
        public static readonly string MSG_DIRECT_USER_INFO_INCOMPLETE_WARNING_LINE1 = "The information you have provided is incomplete. ";
        public static readonly string MSG_DIRECT_USER_INFO_INCOMPLETE_WARNING_LINE2 = "Please fully complete both fields before submission.";

        /// <summary>
        /// This LINE1 has no trailing space, so joining it to LINE2 needs a separator added.
        /// </summary>
        public static readonly string MSG_DIRECT_ACCOUNT_LOCKED_LINE1 = "Your account has been locked because of too many unsuccessful login attempts.";
        public static readonly string MSG_DIRECT_ACCOUNT_LOCKED_LINE2 = "Please check your e-mail for instructions on how to unlock your account.";
        public static readonly string MSG_DIRECT_RESET_PASSWORD_WARNING = "To reset your password, please open Pelvefen Direct. From the login screen, click \"Forgot password?\".";

        #endregion

        #region FUNCTION PARAMETER CONSTANTS

        public static readonly string CSUseLastDate = "Use Last Date";
        public static readonly string CSUseNextDate = "Use Next Date";
        /// <summary>
        /// "#N/A" is the text a spreadsheet shows for its not-available error.
        /// </summary>
        public static readonly string NaN = "#N/A";
        public const string ParaDefaultValue = "Default";

        /// <summary>
        /// Copies the values of CSUseLastDate and CSUseNextDate when the type initializes; placed
        /// above those two fields, the list would hold two nulls.
        /// </summary>
        public static readonly List<string> FillWeekendsOptions = new List<string>
        {
            CSUseLastDate,
            CSUseNextDate
        };

        #endregion

        /// <summary>
        /// Read once from the culture current at first use; Convert.ToChar accepts only a
        /// one-character string, so a culture whose decimal separator is longer makes the type
        /// initializer throw, and every member of the class then becomes unusable.
        /// </summary>
        public static readonly char DecimalPoint = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        /// <summary>
        /// Equal to DateTime.MinValue.
        /// </summary>
        public static readonly DateTime InitDateTime = new DateTime(1, 1, 1);

        #region FORMULA CONSTANTS

        public const string FormulaIndicator = "##Fx";
        public const string FormulaProductFunction = "Product.create";
        public const string FormulaDateFunction = "IDate.create";

        public const string FormulaTimeSeriesFunction = "time_series_tz";

        public const string FormulaGiveTimeZoneFunction = "give_tz";

        public const string FormulaProductParameterPrefix = "prod";
        public const string FormulaTimeSeriesParameterPrefix = "";
        public const string FormulaFunctionParameterPrefix = "fx";

        public const string FormulaFromDateParameterName = "$FROM_DATE";
        public const string FormulaToDateParameterName = "$TO_DATE";

        public const string FormulaWithHeaderFunction = "header";
        public const string FormulaDropNaNFunction = "drop_nans";
        public const string FormulaWithinTimeFunction = "when_time_within";

        #region Math Functions
        public const string FormulaAddFunction = "cell_sum";
        public const string FormulaSubtractFunction = "cell_diff";
        public const string FormulaMultiplyFunction = "cell_product";
        public const string FormulaDivideFunction = "cell_quotient";
        #endregion

        #region Average
        public const string FormulaAverageGroupBy = "group_by_average";
        /// <summary>
        /// These are script source text, not C#: each function maps a date to the start of its
        /// period, here the first of January of the same year.
        /// </summary>
        public const string FormulaAverageYearlyFunction = "function (dt) {return IDate.create(dt.getFullYear(), JANUARY, 1);}";
        /// <summary>
        /// For quarter 3, (3 - 1) * 3 gives month 6, the same month numbering that getMonth()
        /// supplies in the monthly version below.
        /// </summary>
        public const string FormulaAverageQuarterlyFunction = "function (dt) {return IDate.create(dt.getFullYear(), (dt.getQuarter() - 1) * 3, 1);}";
        public const string FormulaAverageMonthlyFunction = "function(dt) { return IDate.create(dt.getFullYear(), dt.getMonth(), 1);}";
        /// <summary>
        /// getDay() counts from 0 for Sunday, so getDate() - getDay() steps back to that week's
        /// Sunday: the 10th on a Wednesday (3) gives the 7th, and a result of zero or below rolls
        /// into the previous month. new Date(dt) makes a copy, so setDate leaves the passed-in date
        /// unchanged.
        /// </summary>
        public const string FormulaAverageWeeklyFunction = "function(dt) { dt = new Date(dt); var day = dt.getDay(), diff = dt.getDate() - day, diffDt = new Date(dt.setDate(diff)); return IDate.create(diffDt.getFullYear(), diffDt.getMonth(), diffDt.getDate());}";
        public const string FormulaAverageDailyFunction = "function(dt) { return IDate.create(dt.getFullYear(), dt.getMonth(), dt.getDate());}";
        /// <summary>
        /// Keeps the hour and sets minutes, seconds and milliseconds to 0.
        /// </summary>
        public const string FormulaAverageHourlyFunction = "function(dt) { return IDate.create(dt.getFullYear(), dt.getMonth(), dt.getDate(), dt.getHours(), 0, 0, 0);}";
        #endregion

        #region Convert currency and UOM
        public const string FormulaConvertCurrencyFunction = "convert_currency";
        public const string FormulaConvertUnitFunction = "convert_uom";
        #endregion

        #region round function
        public const string FormulaRoundFunction = "round";
        /// <summary>
        /// The default of 4 lies within the 0 to 15 range set by the two limits below.
        /// </summary>
        public const int FormulaDefaultRoundDecimal = 4;
        public const int FormulaMaxRoundDecimal = 15;
        public const int FormulaMinRoundDecimal = 0;
        #endregion

        #endregion
        /// <summary>
        ///     Eumerate of functions of Commodity Data Retrieval Excel Add-In
        /// </summary>
        public enum Functions
        {
            /// <summary>
            /// Members without an initializer are numbered from 0 in order, so LIMSR is 0,
            /// EmptyFunction 27, NO_FUNCTION 28 and PATH 77; inserting a member above the alias
            /// block shifts every later value, which changes any number stored or compared
            /// elsewhere.
            /// </summary>
            LIMSR,
            LIMCS,
            LIMQR,
            LIMFX,
            BELDALORPath,
            BELDALORDescription,
            BELDALORLastDate,
            BELDALORLastValue,
            BELDALORExpDate,
            BELDALORExpValue,
            BELDALORContractSize,
            BELDALORContractMonth,
            BELDALORCurrency,
            BELDALORUnit,
            BELDALORFirstNotice,
            BELDALORColDescription,
            BELDALORFirstDate,
            BELDALORDataPoint,
            BELDALORConvPoint,
            GetMIMDataPoint,
            GetMIMConvPoint,
            MORNGETQUOTE,
            MORNGETTIMESERIES,
            MORNGETCURVE,
            MORNLDPDATE,
            MORNLDPVALUE,
            MORNLDPVALBYDATE,
            EmptyFunction,
            // Names used by the other parts of the suite (formula cells, entitlements, the
            // builder windows); appended so the values above stay as they are.
            NO_FUNCTION,
            INVALIDEXCELFORMULA,
            Undefined,
            /// <summary>
            /// Undefined and Undefine are separate members with different values (30 and 31), so a
            /// check against one does not catch the other.
            /// </summary>
            Undefine,
            LIMR,
            Market,
            /// <summary>
            /// These differ from the BELDALOR members only in letter case and are listed in a
            /// different order, so there is no fixed offset between twins: BELDALORPath is 4 and
            /// BeldalorPath 34, but BELDALORDataPoint is 17 and BeldalorDataPoint 36.
            /// </summary>
            BeldalorPath,
            BeldalorDescription,
            BeldalorDataPoint,
            BeldalorConvPoint,
            BeldalorLastDate,
            BeldalorLastValue,
            BeldalorExpDate,
            BeldalorExpValue,
            BeldalorContractSize,
            BeldalorContractMonth,
            BeldalorUnit,
            BeldalorCurrency,
            BeldalorFirstDate,
            BeldalorFirstNotice,
            BeldalorColDescription,
            LdsGetquote,
            LdsGettimeseries,
            LdsGetcurve,
            LdsLdpsValue,
            LdsLdpsDate,
            LdsLdpsValByDate,
            GetMimDataPoint,
            GetMimConvPoint,
            Tf,
            /// <summary>
            /// Cs is 58, not the alias CS further down, which equals LIMCS (1); the two names
            /// differ only in case.
            /// </summary>
            Cs,
            Cds,
            Rtd,
            WORDPAGE,
            FTLIST,
            CHART,
            FTINS,
            EXTENDEDFILE,
            WIFILE,
            WIIDLIST,
            FLDINS,
            WIIDREF,
            QRSUM,
            QRINS,
            QRIDLIST,
            FLDLIST,
            EVIDLIST,
            EVLIST,
            DCIINS,
            PATH,
            // The four data functions under the names their readers use: the formula cell
            // (Beldalor*), the entitlements (SR..FX) and the vertical report template (LIM*DATA).
            BeldalorSr = LIMSR, BeldalorCs = LIMCS, BeldalorQr = LIMQR, BeldalorFx = LIMFX,
            /// <summary>
            /// Each alias takes the value of the member it names, so LIMSR, BeldalorSr, SR and
            /// LIMSRDATA are all 0 and compare equal; ToString on such a value may return any of
            /// the names sharing it. A member added after these without an initializer would
            /// continue from LIMFX, becoming 4 and clashing with BELDALORPath.
            /// </summary>
            SR = LIMSR, CS = LIMCS, QR = LIMQR, FX = LIMFX,
            LIMSRDATA = LIMSR, LIMCSDATA = LIMCS, LIMQRDATA = LIMQR, LIMFXDATA = LIMFX
        }
    }
}
