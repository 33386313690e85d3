/*
 * Builds marketplace time-series queries from user settings and fetches the results over HTTP. The
 * settings cover dates, the intraday window, fill mode and display flags, and they are turned into
 * a comma-separated option string. The Query override reports progress and fetches data chunks
 * when the caller's basket is not empty, then fetches per-feed metadata when metadata columns are
 * selected. UpdateResults then either passes the results to the Caller view model or closes it.
 * Request URLs come from an ITimeSeriesUrlGenerator resolved from the Unity container, which is
 * handed this object and reads its state. Chunk responses and errors are stored by chunk position
 * in two parallel lists, and each fetch routine decrements its shared counter under a lock when it
 * finishes.
 */
using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using TORNERO.MarketPlace;
using MIMICShared;
using SelraVik.Models;
using SelraVik.Services;
using SelraVik.Utils;
using SelraVik.ViewModels;
using EvdaNex.RTD;
using Utilities;

namespace SelraVik.Class
{
    public class MpTimeSeries : QueryBase
    {
        public string OriginalQueryRef;
        public string OriginalColsRef;
        public string OriginalFeedRef;
        public string OffsetQueryRef;
        public string OffsetColsRef;
        public string OffsetFeedsRef;
        /// <summary>
        /// Set to the number of generated chunk requests, then decremented once under a lock when
        /// the chunk fetch routine ends.
        /// </summary>
        public int TotalNumOfChunks;
        /// <summary>
        /// Set to the number of feeds that need metadata, then decremented once under a lock when
        /// the metadata fetch ends.
        /// </summary>
        public int TotalMetaFeeds;

        public MarketplaceTimeSeriesViewModel Caller { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FeedName { get; set; }

        /// <summary>
        /// Indexed by chunk position and assigned through the indexer, so it must already hold a
        /// slot for every chunk before GetTimeSeriesOrChangesAsyn runs.
        /// </summary>
        public List<string> ResponsesDataOfChunks = new List<string>();
        /// <summary>
        /// Parallel to ResponsesDataOfChunks; a non-empty entry marks that chunk as failed, and
        /// AllChunksHaveError reads these entries.
        /// </summary>
        public List<string> ErrMsgOfChunks = new List<string>();
        /// <summary>
        /// Maps a feed name to the raw response text of its metadata lookup.
        /// GetMetaData4SelectedSymbols only fills feeds that are missing here.
        /// </summary>
        public Dictionary<string, string> Metadata4SymbolsByFeed = new Dictionary<string, string>();

        public MpTimeSeries(bool applyGlobalSetting = true)
            : base(true, true)
        {
            // These defaults apply in both branches below. The global-settings branch then
            // overwrites SelectedFillOption.
            SelectedFillOption = "No Fill";
            SelectedFillOptionTimeUnits = string.Empty;
            SelectedFillOptionNumUnits = 1;
            ForceTradingPatternDays = false;
            SeasonalAnalysisChecked = false;

            AllDayChecked = true;
            IntradayFromTime = "10:00:00";
            IntradayToTime = "22:00:00";

            AsOfTime = "10:00:00";
            AsOfTimeChecked = false;

            PlotHorizontal = RTDHelper.LDSSettings.PlotHorizontal;
            SelectedTimeZone = RTDHelper.LDSSettings.DefaultTimeZone;
            ClearWorksheet = RTDHelper.LDSSettings.ClearWorksheetChecked;
            DecimalPrecision = RTDHelper.LDSSettings.DecimalPrecision;
            if(applyGlobalSetting)
            {
                RelativeChecked = RTDHelper.LDSSettings.RelativeSelected;
                TodayChecked = RTDHelper.LDSSettings.TodaySelected;
                RelativeTime = RTDHelper.LDSSettings.SelectedNumOfTimePeriods;
                SelectedPeriod = Enum.GetName(typeof(TimePeriod), (TimePeriod)RTDHelper.LDSSettings.SelectedTimePeriodIndex);
                // ToDate must be assigned before FromDate, because a relative FromDate is computed
                // backwards from ToDate using SelectedPeriod and RelativeTime.
                ToDate = TodayChecked ? DateTime.Today.ToString("yyyy-MM-dd") : RTDHelper.LDSSettings.ToDateTime.ToString("yyyy-MM-dd");
                FromDate = RelativeChecked ? HistorySettings.CalculateRelativeFromDate(SelectedPeriod, ToDate, RelativeTime) : RTDHelper.LDSSettings.FromDateTime.ToString("yyyy-MM-dd");
                SortAscending = RTDHelper.LDSSettings.SortAscend;
                ShowCorrections = RTDHelper.LDSSettings.ShowCorrectionChecked;
                DisplayHourEnding = RTDHelper.LDSSettings.DisplayHourEndingChecked;
                SeparateDateTime = RTDHelper.LDSSettings.SeparateDateandTimeChecked;
                DateHourCross = RTDHelper.LDSSettings.HourlyTableChecked;
                SelectedFillOption = RTDHelper.LDSSettings.SelectedFillOption;
                ShowStats = RTDHelper.LDSSettings.ShowStatsChecked;
            }
            else 
            {
                SortAscending = false;
                ShowCorrections = false;
                DisplayHourEnding = false;
                SeparateDateTime = false;
                DateHourCross = false;
                SelectedFillOption = "No Fill";
            }

            // Runs after either branch, so DST display always follows the hourly-table
            // (DateHourCross) choice that was just made.
            DisplayDSTValue = DateHourCross;
            DisplayDSTValuebyRow = true;

            AutoFit = true;

            Page = 1;
        }
        /// <summary>
        /// These parse the string properties on each read. A string that fails to parse yields
        /// DateTime.MinValue. A time-only string such as "10:00:00" parses to today's date at that
        /// time.
        /// </summary>
        internal DateTime FromDateTime { get { DateTime fromTime; DateTime.TryParse(FromDate, out fromTime); return fromTime; } }
        internal DateTime IntradayFrom { get { DateTime fromTime; DateTime.TryParse(IntradayFromTime, out fromTime); return fromTime; } }
        internal DateTime IntradayTo { get { DateTime toTime; DateTime.TryParse(IntradayToTime, out toTime); return toTime;  }  }
        internal DateTime ToDateTime { get { DateTime toTime; DateTime.TryParse(ToDate, out toTime); return toTime; } }
        private int Page { get; set; }
        
        public string ParameterError { get; set; }
        public string ErrorMsg { get; set; }


        /// <summary>
        /// Column Offset 
        /// </summary>
        public int OutputOffCol { get; set; }

        /// <summary>
        /// Row Offset
        /// </summary>
        public int OutputOffRow { get; set; }
        
        public bool OffsetSpecified { get; set; }
        public bool OffsetDataSpecified { get; set; }

        public bool PlotHorizontal { get; set; }
        public bool SortAscending { get; set; }
        public bool SeparateDateTime { get; set; }
        public bool DisplayHourEnding { get; set; }
        public bool DateHourCross { get; set; }
        public bool DisplayDSTValue { get; set; }
        public bool DisplayDSTValuebyRow { get; set; }
        public bool ShowCorrections { get; set; }
        public bool AutoFit { get; set; }
        public bool ShowStats { get; set; }
        public int DecimalPrecision { get; set; }
        public bool ClearWorksheet { get; set; }
        /// <summary>
        /// When forceClear=1 and autofit=0 then clear cells with data,
        /// Specify clear cell range 
        /// </summary>
        public bool ClearCells { get; set; }

        // Do not show if this has not been specified
        public string ClearCellRange { get; set; }

        #region Fill and Skip Context

        public string SelectedFillOption { get; set; }
        public int SelectedFillOptionNumUnits { get; set; }
        public string SelectedFillOptionTimeUnits { get; set; }
        
        #endregion Fill and Skip Context

        public bool ForceTradingPatternDays { get; set; }
        public Nullable<int> TradingPatternDays { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }

        public string IntradayFromTime { get; set; }

        public string IntradayToTime { get; set; }
        public string SelectedPeriod { get; set; }
        public int RelativeTime { get; set; }
        public string SelectedPeriodForward { get; set; }
        public int RelativeTimeForward { get; set; }
        public bool TodayChecked { get; set; }
        public bool RelativeChecked { get; set; }
        public bool AllDayChecked { get; set; }
        public bool SeasonalAnalysisChecked { get; set; }
        public bool AllDailyFeeds { get; set; }

        public string AsOfDateTime { get; set; }
        public string AsOfTime { get; set; }
        public bool AsOfDateTimeChecked { get; set; }
        public bool AsOfTimeChecked { get; set; }

        public bool ShowMostRecentValueOnly { get; set; }

        /// <summary>
        /// whether the query time is intraday.
        /// </summary>
        public bool HasTime { get; set; }

        /// <summary>
        /// Recomputed on every read by building a fresh payload dictionary from this object's
        /// current state. Each access therefore rebuilds the payloads.
        /// </summary>
        public Dictionary<string, string> MetaData4KeysQueryStrbyFeed { get { return ExcelDataService.BuildPayload4MetadataByFeed(this); } } 
        public string SelectedTimeZone { get; set; }


        public IEnumerable<string> KeyValuesWoName { get; set; }
        public IEnumerable<string> GrossSymbols { get; set; }
        public IEnumerable<string> SymbolFeeds { get; set; }
        public IEnumerable<string> GrossColsMetaCols { get; set; }
        public IEnumerable<string> GrossFunctionLetters { get; set; }
        public IEnumerable<string> GrossDesc { get; set; }        
        public IEnumerable<FeedFields> ColsMetaCols { get; set; }
        public IEnumerable<MpTimeSeriesSymbols> Symbols { get; set; }

        /// <summary>
        /// Formula references are stored with the column they are attached to, and can 
        /// be hidden or visible. When printing a report, use this collection rather than
        /// ColsMetaCols when deciding what Formulas do or do not need to be printed.
        /// </summary>
        public List<KeyValuePair<string, MpColumnSymbolData>> ColumnsSymbols { get; set; }

        /// <summary>
        /// A null ColumnsSymbols counts as having no hidden formula references, and so do entries
        /// whose value is null.
        /// </summary>
        public bool ContainsHiddenFormulaReferences
        {
            get
            {
                if (ColumnsSymbols != null)
                    return ColumnsSymbols.Any(o => o.Value != null && o.Value.IsFormulaReferenceHiddenColumn);
                return false;
            }
        }

        public IList<MpHeaderData> MpHeaderDataList { get; set; }

        public bool ShowChanges { get { return ShowCorrections; } }

        public bool ShowMetadata { get { return MetaColumns != null && MetaColumns.Any(); } }

        public string SelectedTimeZoneWithParentheses
        {
            get
            {
                if (!string.IsNullOrEmpty(SelectedTimeZone))
                    return "(" + SelectedTimeZone + ")";
                return string.Empty;
            }
        }

        /// <summary>
        /// One extra time column is counted only when date and time are separated and the hourly
        /// cross table is off; in every other case the count is 0.
        /// </summary>
        public int TimeColumnCount { get { if (SeparateDateTime && !DateHourCross) return 1; else return 0; } }

        public bool HasDesc { get { return GrossDesc != null && GrossDesc.Any(desc => !String.IsNullOrEmpty(desc)); } }

        /// <summary>
        /// Seasonal analysis from start year to end year
        /// </summary>
        public int NumOfSeasonalAnalysisYears
        {
            get {
              // With seasonal analysis on, the count spans whole calendar years inclusively. For
              // example, to-year minus from-year equal to 2 gives 3.
              if (!SeasonalAnalysisChecked)
                  return 1;  // default 1 instead of 0
              else 
                  return ToDateTime.Year - FromDateTime.Year + 1; }
        }

        /// <summary>
        /// Actual number of columns selected by users
        /// </summary>
        public int NumOfCols
        {
            get { return Columns == null ? 0 : Columns.Count(); }
        }

        /// <summary>
        /// Number of selected symbols/keys
        /// </summary>
        public int NumOfSymbols
        {
            get { return KeyValuesWoName == null ? 0 : KeyValuesWoName.Count(); }
        }

        /// <summary>
        /// get data columns excluding MetaColumns
        /// </summary>
        private IEnumerable<string> Columns
        {
            // Lazy iterator: it is re-evaluated each time Columns or NumOfCols is enumerated, and
            // a null ColsMetaCols yields nothing.
            get
            {
                if (ColsMetaCols != null)
                    foreach (var d in ColsMetaCols)
                        if (!d.IsMetaColumn)
                            yield return d.fieldName;
            }
        }

        /// <summary>
        /// get metadata columns only
        /// </summary>
        public IEnumerable<string> MetaColumns
        {
            get
            {
                if (ColsMetaCols != null)
                    foreach (var d in ColsMetaCols)
                        if (d.IsMetaColumn)
                            yield return d.fieldName;
            }
        }

        #region RequireFormulaApi

        private bool NeedToDoConversion()
        {
            // The "as" cast gives null when Symbols is some other enumerable type than List, and
            // that case is treated as needing no conversion.
            var symbolList = Symbols as List<MpTimeSeriesSymbols>;
            if (symbolList == null || symbolList.Count <= 0)
                return false;
            foreach (var symbol in symbolList)
            {
                if (symbol.NeedCurrencyConversion() || symbol.NeedUnitConversion())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Three atomic-time factors need to be consistent, or a formula API is required.
        /// These are composed of native time units (day, hr, min, sec) + frequency (6h, 3hr, 1h, 15m, 10m, 5m, 1m, 30s, 15s, 1s) and 
        /// per-atomic-time-unit flags (NY vs EX, HE vs HB, single vs hourly range)
        /// </summary>
        /// <returns></returns>
        private bool IsTimeUnitConsistent()
        {
            var symbolList = Symbols as List<MpTimeSeriesSymbols>;
            // An empty or non-List Symbols counts as consistent. Otherwise every symbol's
            // TimeAverageUnit must equal the first symbol's.
            if (symbolList == null || symbolList.Count < 1) return true;
            var firstTimeAverage = symbolList[0].TimeAverageUnit;
            return symbolList.All(symbol => symbol.TimeAverageUnit == firstTimeAverage);
        }

        private string MetaNameUrl(string feedname)
        {
            return feedname + "/md?";
        }

        public bool RequiresFormulaApi
        {
            get
            {
                // Any one true condition routes the query to the formula API. This choice also
                // sets the accept type used when chunks are posted.
                return ContainsFormulas ||

                    !IsTimeUnitConsistent() || // symbols require time-consistency for all-symbol data queries 
                    NeedToDoConversion() ||  // There is a conversion unit selected between symbols in the IDN, since unit conversion is only provided in Formula API

                    // IntradayFromTime and IntradayToTime selected when choosing "Hourly data" under advanced settings,
                    // we will try betting route: using Formula API, only in 2 cases:
                    // 1. "Do not exclude non-hourly data" selected - In formulaAPI, non-hourly data will be returned like other hourly data.
                    //      (In DataAPI, non-hourly data would be filtered).
                    // 2. "Insert NULL rows for missing hourly data" selected - In formulaAPI, rows which don't have corresponding
                    //    hourly data will return NaN. (In DataAPI, rows with corresponding hourlydata or 0 only if it's trademonth).
                    !AllDayChecked && !AllDailyFeeds
                    ;
            }
        }

        public bool ContainsFormulas { get; set; }

        public bool ContainsInsertTimes
        {
            // Matches "insertTimes" case-sensitively, while ContainInsertTimeAndMetaDataOnlyQuery
            // compares it ignoring case.
            get { return ColsMetaCols.Any(column => column.fieldName == "insertTimes"); }
        }

        public bool AllInsertTimeQueriesValid()
        {
            // An insert-time query is valid only if something remains after stripping. The last
            // '|' segment is taken, then every "insertTimes" and comma is removed and the result
            // is trimmed. For example, "x|insertTimes," leaves "" and the method returns false,
            // while "x|close,insertTimes" leaves "close" and the check continues. Blank keys are
            // skipped.
            foreach (var entry in ColumnsSymbols)
            {
                var queryStr = entry.Key;
                if (!string.IsNullOrWhiteSpace(queryStr))
                {
                    //remove insertTimes|
                    var arr = queryStr.Split('|');
                    if (arr.Length > 0) queryStr = arr[arr.Length - 1];
                    while (queryStr.Contains("insertTimes"))
                        queryStr = queryStr.Replace("insertTimes", "");

                    //remove comma
                    while (queryStr.Contains(","))
                        queryStr = queryStr.Replace(",", "");

                    //remove empty space
                    queryStr = queryStr.Trim();

                    if (string.IsNullOrWhiteSpace(queryStr)) return false;
                }

            }
            return true;
		}

        public bool ContainInsertTimeAndMetaDataOnlyQuery()
        {
            // True only when insertTimes is present and every column is either insertTimes or a
            // metadata column, so no ordinary data field was asked for.
            return ContainsInsertTimes && ColsMetaCols.All(o => (o.fieldName.equalsIgnoreCase("insertTimes") || o.IsMetaColumn));
        }
              

        public bool ContainsNonNumericColumns()
        {
            foreach (var symbol in Symbols)
            {
                foreach (var field in symbol.SelectedColumns)
                {
                    var dataType = field.fieldDataType;
                    // A field whose data type is null is treated as numeric. Only a known type
                    // that starts with neither "decimal" nor "number" on a non-meta field makes
                    // the query non-numeric.
                    if (dataType != null &&
                        !dataType.StartsWith("decimal", StringComparison.OrdinalIgnoreCase) &&
                        !dataType.StartsWith("number", StringComparison.OrdinalIgnoreCase) &&
                        !field.IsMetaColumn) // dont count as non-numeric data if this field is a meta column
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region Get Query
        public string GetKvpPhrase()
        {
            // GetKvpList always appends DecimalPrecision, so the list is never empty. This phrase
            // is therefore always a leading comma plus the quoted list, for example
            // ,"stats,DecimalPrecision=2".
            var kvpList = GetKvpList();
            if (!string.IsNullOrEmpty(kvpList))
                return ",\"" + kvpList + "\"";
            return string.Empty;
        }

        #region Metadata
        /// <summary>
        /// Asynchronously query metadatas, for those selected keys only
        /// </summary>
        public void GetMetaData4SymbolsAsyn(int requestId)
        {
            // The counter is set from the feed count before the loop. The finally block then
            // decrements it once when the whole routine ends, not once per feed.
            TotalMetaFeeds = MetaData4KeysQueryStrbyFeed.Count;

            try
            {
                foreach (var metaDataPayloadByFeed in MetaData4KeysQueryStrbyFeed)
                {
                    var body = metaDataPayloadByFeed.Value;
                    var feedName = metaDataPayloadByFeed.Key;

                    var url = LDSConstants.URL + feedName + "/md?" + "lookup=true";
                    var email = Email;
                    var password = Password;
					// The request is created through the marketplace helper and then switched to
					// POST, so that the metadata payload can be written into the request body
					// below.
					var request = Helper.GetHttpWebRequestForMP(url, email, password, string.Empty, false, "GET");
                    request.Method = "POST";
                    request.Timeout = 1800000;

                    // The body is encoded as ISO-8859-1, and its byte length must be set as
                    // ContentLength before the request stream is opened.
                    byte[] buffer = Encoding.GetEncoding("ISO-8859-1").GetBytes(body);
                    request.ContentLength = buffer.Length;

                    var requestStream = request.GetRequestStream();
                    requestStream.Write(buffer, 0, buffer.Length);
                    requestStream.Flush();
                    requestStream.Close();

                    // An HTTP error status surfaces here as an exception. That exception skips any
                    // remaining feeds and is recorded in ErrorMsg by the catch below.
                    var response = ((HttpWebResponse)request.GetResponse()); // will throw exception if there is an error
                    Helper.LogInfo("response URI is :" + response.ResponseUri + "\r\n responseid is :" + response.Headers["X-API-RequestId"]);

                    var responseStream = response.GetResponseStream();
                    if (responseStream != null)
                    {
                        StreamReader streamReader = new StreamReader(responseStream);
                        // Keyed by feed name, so a later response for the same feed replaces the
                        // earlier one.
                        Metadata4SymbolsByFeed[feedName] = streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                Helper.LogError(ex);
            }
            finally
            {
                lock (this)
                {
                    System.Threading.Interlocked.Decrement(ref TotalMetaFeeds);
                }
            }
        }
        #endregion

        public bool AllChunksHaveError()
        {
            // LINQ All returns true for an empty list, so with no chunk error entries at all,
            // UpdateResults closes the caller instead of showing data.
            return ErrMsgOfChunks.All(errMsgOfChunk => !String.IsNullOrEmpty(errMsgOfChunk));
        }

        /// <summary>
        /// Output the user requested parameters, it will be used in 2 parts now:
        /// 1. append to query string;  
        /// 2. save to worksheet using WriteRange
        /// </summary>
        /// <returns></returns>
        public string GetKvpList()
        {
            // Option order is fixed by the order of the checks below. Each option after the first
            // is separated by a comma. For example, stats, ascending sort and precision 2 produce
            // "stats,sort=ascend,DecimalPrecision=2".
            var kvpList = new StringBuilder();

            if (ShowCorrections)
                AddVariableToKvpString(kvpList, "ShowCorrections");

            if (ClearWorksheet)
                AddVariableToKvpString(kvpList, "ClearWorksheet");

            if (ClearCells)
                AddVariableToKvpString(kvpList, "ref_opt", "=", ClearCellRange);

            if (!AutoFit)
                AddVariableToKvpString(kvpList, "autofit", "=", "false");

            if (ShowStats)
                AddVariableToKvpString(kvpList, "stats");

            if (ShowMostRecentValueOnly)
            {
                AddVariableToKvpString(kvpList, "MRVOnly");
            }


            if (RelativeChecked)
            {
                AddVariableToKvpString(kvpList, "relative", "=", "true");
                // The period is chained onto "relative=true" with an explicit comma, because
                // AddStringsToKvpString adds no separator itself. For example, 3 and "Days" give
                // "relative=true,period=3 Days", while "All Data" omits the number.
                if (SelectedPeriod != null)
                {
                    if (SelectedPeriod.Equals("All Data"))
                        AddStringsToKvpString(kvpList, ",",
                                              "period", "=", SelectedPeriod);
                    else
                        AddStringsToKvpString(kvpList, ",",
                                              "period", "=",
                                              RelativeTime.ToString(), " ",
                                              SelectedPeriod);
                }
            }

            // A forward period is only sent for a relative query anchored to today with a non-zero
            // forward count.
            if (RelativeChecked && TodayChecked && SelectedPeriodForward != null && RelativeTimeForward != 0)
            {
                AddStringsToKvpString(kvpList, ",", "forwardperiod", "=",
                                      RelativeTimeForward.ToString(), " ",
                                      SelectedPeriodForward);
            }

            if (SeasonalAnalysisChecked)
            {
                AddVariableToKvpString(kvpList, "seasonal", "=", "true");
            }

            if(!AllDayChecked && !AllDailyFeeds)
                if (StringUtil.IsNotNullOrEmpty(IntradayFromTime) && StringUtil.IsNotNullOrEmpty(IntradayToTime))
                {
                    var st = IntradayFromTime;
                    var et = IntradayToTime;
                    // When the from-time carries a date part before a "T", the text after it is
                    // sent. The "T" position found in the from-time is also used to cut the
                    // to-time, so both strings must share the same layout. A plain "10:00:00" has
                    // no "T" and is sent as it is.
                    var idx = IntradayFromTime.IndexOf("T", System.StringComparison.CurrentCultureIgnoreCase);
                    if (idx != -1)
                    {
                        st = IntradayFromTime.Substring(idx + 1);
                        et = IntradayToTime.Substring(idx + 1);
                    }
                    AddVariableToKvpString(kvpList, "intradaystarttime", "=", st);
                    AddVariableToKvpString(kvpList, "intradayendtime", "=", et);
                }

            // As-of is left out whenever corrections are shown.
            if (AsOfDateTimeChecked && !string.IsNullOrEmpty(AsOfDateTime) && !ShowCorrections)
            {
                var asOfDateTime = AsOfDateTime;
                // The time is appended starting at its "T", so the separator stays between date
                // and time. A time with no "T" leaves AsOfDateTime unchanged.
                if (AsOfTimeChecked && StringUtil.IsNotNullOrEmpty(AsOfTime))
                {
                    var idx = AsOfTime.IndexOf("T", System.StringComparison.CurrentCultureIgnoreCase);
                    if (idx != -1)
                        asOfDateTime = AsOfDateTime + AsOfTime.Substring(idx);
                }
                AddVariableToKvpString(kvpList, "asOfDateTime", "=", asOfDateTime);
            }

            if (!string.IsNullOrEmpty(SelectedTimeZone))
                AddVariableToKvpString(kvpList, "timezone", "=", SelectedTimeZone);

            // The output offset is sent as row/column. For example, row 3 and column 2 give
            // "lck=3/2".
            if (OffsetDataSpecified)
                AddVariableToKvpString(kvpList, "lck", "=", OutputOffRow + "/" + OutputOffCol);

            if (SortAscending)
                AddVariableToKvpString(kvpList, "sort", "=", "ascend");

            if (PlotHorizontal)
                AddVariableToKvpString(kvpList, "plot", "=", "horizontal");

            if (DisplayHourEnding)
                AddVariableToKvpString(kvpList, "HE");

            if (DateHourCross)
                AddVariableToKvpString(kvpList, "DateHourCross");

            if (DisplayDSTValue)
                AddVariableToKvpString(kvpList, "DisplayDSTValue");

            if (DisplayDSTValue && !DisplayDSTValuebyRow)
                AddVariableToKvpString(kvpList, "DSTbyColumn");

            if (SeparateDateTime)
                AddVariableToKvpString(kvpList, "separate");

            if (!string.IsNullOrEmpty(StartTime))
                AddVariableToKvpString(kvpList, "starttime", "=", StartTime);

            if (!string.IsNullOrEmpty(EndTime))
                AddVariableToKvpString(kvpList, "endtime", "=", EndTime);


            // The time-unit and unit-count options are appended whenever any fill option text is
            // set, even "No Fill". With the constructor defaults this adds "timeUnits=,numUnits=1"
            // while AddFillOptionString adds nothing.
            if (!string.IsNullOrEmpty(SelectedFillOption))
            {
                AddFillOptionString(kvpList);
                AddVariableToKvpString(kvpList, "timeUnits", "=", SelectedFillOptionTimeUnits);
                AddVariableToKvpString(kvpList, "numUnits", "=",
                                      SelectedFillOptionNumUnits.ToString());
            }

            if (ForceTradingPatternDays)
                AddVariableToKvpString(kvpList, "tpDays", "=",
                                      TradingPatternDays.ToString());

            if (ContainsFormulas)
                AddVariableToKvpString(kvpList, "formulas");

            AddVariableToKvpString(kvpList, "DecimalPrecision", "=",
                                   DecimalPrecision.ToString());

            return kvpList.ToString();
        }


        /// <summary>
        /// Puts a comma before the new entry only when the builder already has content, so the list
        /// never starts with a comma.
        /// </summary>
        private static void AddVariableToKvpString(StringBuilder sb, params string[] stringsToAdd)
        {
            if (sb.Length > 0)
                sb.Append(",");
            AddStringsToKvpString(sb, stringsToAdd);
        }

        /// <summary>
        /// Appends the pieces back to back with no separator; callers pass any comma they need as
        /// one of the pieces.
        /// </summary>
        private static void AddStringsToKvpString(StringBuilder sb, params string[] stringsToAdd)
        {
            foreach (var stringToAdd in stringsToAdd)
                sb.Append(stringToAdd);
        }

        private void AddFillOptionString(StringBuilder sb)
        {
            if (string.IsNullOrEmpty(SelectedFillOption) || SelectedFillOption.Equals("No Fill")) return;            
            // "fill=" is written as a new comma-separated entry, and the matching token is then
            // appended directly to give, for example, "fill=forward". An unrecognised option
            // leaves a bare "fill=".
            AddVariableToKvpString(sb, "fill=");
            switch (SelectedFillOption)
            {
                case "Skip All NaN's":
                    AddStringsToKvpString(sb, "skipAllNans");
                    break;
                case "Skip Any NaN's":
                    AddStringsToKvpString(sb, "skipAnyNans");
                    break;
                case "Fill Blank":
                    AddStringsToKvpString(sb, "blank");
                    break;
                case "Fill Zero":
                    AddStringsToKvpString(sb, "zero");
                    break;
                case "Fill Forward":
                    AddStringsToKvpString(sb, "forward");
                    break;
                case "Fill End":
                    AddStringsToKvpString(sb, "fillend");
                    break;
                case "Fill Backward":
                    AddStringsToKvpString(sb, "backward");
                    break;
                case "Fill NaN":
                    AddStringsToKvpString(sb, "Nan");
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Synchronous counterpart of the async metadata fetch. It only requests feeds that have no
        /// cached entry yet, so repeated calls do not refetch feeds already fetched.
        /// </summary>
        public void GetMetaData4SelectedSymbols()
        {
            try
            {
                foreach (var metaDataPayloadByFeed in MetaData4KeysQueryStrbyFeed)
                {
                    var body = metaDataPayloadByFeed.Value;
                    var feedName = metaDataPayloadByFeed.Key;
                    if (!Metadata4SymbolsByFeed.ContainsKey(feedName))
                    {
                        var metaUrlStr = LDSConstants.URL + MetaNameUrl(feedName) + "lookup=true";
                        var requestForMetadata = new SecurityRequest(Email, Password);
                        Metadata4SymbolsByFeed[feedName] = requestForMetadata.GetMetaData(metaUrlStr, "text/csv", body);

                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                ErrorMsg = ex.Message;
                // Unlike the async fetch, a failure here is also shown to the user in a modal
                // error box. The remaining feeds are skipped.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }
        #endregion

        private IList<MpQueryData> GenerateRequest(bool isProfile)
        {
            // A fresh generator is resolved on each call and given this object, so the URLs
            // reflect the current settings. The second argument to GenerateUrl is always false
            // here.
            var urlGenerator = UnityUtils.UnityContainer.Resolve<ITimeSeriesUrlGenerator>();           
            urlGenerator.MpTimeSeries = this;
            var requests =  urlGenerator.GenerateUrl(isProfile, false);
            return requests;
        }

        public IList<string> AssembleJSFormulaRequests(bool isProfile)
        {
            var jsFormulaRequestStrs = new List<string>();
            var requests = GenerateRequest(isProfile);

            var formulaUrlTag = LDSConstants.FORMULA_URL.ToLower();
            // Requests with a blank URL are skipped. For formula-API URLs only the body is kept.
            // Other URLs get the body appended as a query string, joined with '&' when a '?' is
            // already present and with '?' otherwise.
            foreach (var requestObj in requests)
            {
                var url = requestObj.Url;
                if (string.IsNullOrWhiteSpace(url)) continue;
                // Lower-casing here only affects the containment tests below; the strings that are
                // built still use the original request URL.
                url = url.ToLower(); //all lower case

                var url2Test = "";
                if (url.Contains(LDSConstants.FORMULA_URL))
                    url2Test = requestObj.RequestBody;
                else if (url.Contains("?"))
                    url2Test = string.Format("{0}{1}{2}", requestObj.Url, "&", requestObj.RequestBody);
                else
                    url2Test = string.Format("{0}{1}{2}", requestObj.Url, "?", requestObj.RequestBody);

                jsFormulaRequestStrs.Add(url2Test);
            }

            return jsFormulaRequestStrs;
        }

        /// <summary>
        /// Get Time series data or corrections asynchronously
        /// </summary>

        private void GetTimeSeriesOrChangesAsyn(int requestId)
        {
            var i = 0;

            // With no requests the method returns before the try block, so TotalNumOfChunks is
            // neither set nor decremented.
            var requests = GenerateRequest(false);
            if (requests.Count == 0) return;
            TotalNumOfChunks = requests.Count;

            var email = Email;
            var password = Password;
            // Formula-API queries are posted with a plain-text accept type, and other queries use
            // the form-encoded type.
            var acceptType = RequiresFormulaApi ? "text/plain": "application/x-www-form-urlencoded";
            try
            {
                //Do it synchronously
                foreach (var requestObj in requests)
                {
                    var request = Helper.GetHttpWebRequestPostForLds(requestObj.Url, requestObj.RequestBody, email, password, "text/csv", acceptType, false, "POST");
                    request.Timeout = 1800000;
                    // Cancellation is checked before each response is awaited. Returning here
                    // still runs the finally block, so the counter is decremented.
                    if (MarketplaceTimeSeriesViewModel.RequestCancelled) return;
                    var response = ((HttpWebResponse)request.GetResponse()); // will throw exception if there is an error
                    Helper.LogInfo("response URI is :" + response.ResponseUri + "\r\n responseid is :" + response.Headers["X-API-RequestId"]);

                    var responseStream = response.GetResponseStream();

                    // A missing response stream ends the loop without recording an error for that
                    // chunk.
                    if (responseStream == null) return;
                    StreamReader streamReader = new StreamReader(responseStream);
                    ResponsesDataOfChunks[i] = streamReader.ReadToEnd();
                    System.Threading.Interlocked.Increment(ref i);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                // The first failing chunk records its message at its own position, and the
                // exception ends the loop, so later chunks are not requested.
                ErrMsgOfChunks[i] = ex.Message;
            }
            finally
            {
                lock (this)
                {
                    // Decremented once per call rather than once per chunk.
                    System.Threading.Interlocked.Decrement(ref TotalNumOfChunks);
                }
            }
        }

        /// <summary>
        /// Progress is reported at 80, 90 and 99 around the two fetch steps. Time series are
        /// fetched only when the caller's basket has entries, and metadata only when metadata
        /// columns are selected.
        /// </summary>
        protected override void Query()
        {
            //Get Time Series or changes
            if (BgWorker != null)
                BgWorker.ReportProgress(80);
            if (Caller.BasketControlViewModel.BasketData.Count > 0)
                GetTimeSeriesOrChangesAsyn(MarketplaceCommonViewModel.RequestId);

            // Get Security Metadata           
            if (BgWorker != null)
                BgWorker.ReportProgress(90);

            if(ShowMetadata) GetMetaData4SymbolsAsyn(MarketplaceCommonViewModel.RequestId);

            if (BgWorker != null)
                BgWorker.ReportProgress(99);
        }

        protected override void UpdateResults()
        {
            // The lock is taken on this instance, the same object that the fetch routines lock
            // when they decrement their counters.
            lock (this)
            {
                try
                {
                    // When every chunk failed, or no chunk error entries exist, the caller's
                    // process is closed and the caller itself is closed. Otherwise the stored
                    // chunk data is shown.
                    if (AllChunksHaveError())
                    {
                        Caller.ProcessClose();
                        Caller.Close();
                    }
                    else
                        Caller.ShowData4TimeSeriesAndChange(MarketplaceCommonViewModel.RequestId);

                }
                catch (Exception ex)
                {
                    Helper.LogError(ex);
                    ErrorMsg = ex.Message;
                    Caller.ProcessClose();
                    Caller.Close();
                }
            }
        }
    }//end class

    /// <summary>
    /// One generated request: the target URL and the body posted with it.
    /// </summary>
    public class MpQueryData
    {
        public string Url { get; set; }
        public string RequestBody { get; set; }
    }
}
