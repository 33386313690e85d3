/*
 * Turns one spreadsheet formula cell of the LIMSR, LIMCS, LIMQR or LIMFX kind into parsed
 * settings, relation metadata and an XML-wrapped query text. ParseFunction picks a regex by
 * formula kind and applies default settings. It then splits out relations, columns, dates and
 * key=value options, and for LIMSR and LIMCS it fills relList and registers each name in
 * relInfoDictionary. BuildMetaData or BuildMetaDataSync requests those names in size-limited
 * batches, and RelPackCompleteCallback stores each batch and fires MetacompleteCallBack after the
 * last one. BuildQueryString comes after both steps, since the LIMCS path reads curve dates from
 * that metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MIMICShared.Services;
using Unity;
using NetOffice.ExcelApi.Enums;
using Utilities;
using MIMICShared.ViewModel;

namespace MIMICShared.Model
{
    public class DataRequest : DataRequestBase
    {
        /// <summary>
        /// Currency and base unit from the curr_uom option, split at the slash. They are copied
        /// into each new RelParams before its ReadFromString call. ResetSettings clears both to
        /// empty, and the LIMCS option parser has no case that sets them.
        /// </summary>
        private string globalCurrency;
        private string globalUnit;
        /// <summary>
        /// Number of metadata batches still outstanding. The batching methods set it to the batch
        /// count before any request is made, and RelPackCompleteCallback counts it down, firing the
        /// completion callback when it reaches zero.
        /// </summary>
        private int NumOfMetaRequest;

        public string Query { get; set; }

        /// <summary>
        /// When false, the LIMSR/LIMFX builder and the LIMQR builder force every summary statistic
        /// option to NO; the LIMCS builder always turns them off. Set from summary=..., where an
        /// unparsable value becomes false.
        /// </summary>
        public bool EnableSummaryStats { get; set; }

        bool hideDateTime;
        /// <summary>
        /// Set by dt_opt=hide; the reset default comes from UserSettingsViewModel.
        /// </summary>
        public bool HideDateTime
        {
            get { return hideDateTime; }
            set { hideDateTime = value; }
        }

        bool seperateDateTime;
        /// <summary>
        /// Set by dt_opt=separate, and also forced on at the end of ParseOptionalParameters
        /// whenever HourEnding or DateHourCross is on, so either of those options implies this one.
        /// </summary>
        public bool SeperateDateTime
        {
            get { return seperateDateTime; }
            set { seperateDateTime = value; }
        }

        public bool HourEnding { get; set; }

        public bool DateHourCross { get; set; }

        /// <summary>
        /// Output order, descending after reset. For LIMSR/LIMFX any order but ascending writes
        /// %exec.sortascending: NO. For LIMCS the date list is reversed unless it is descending.
        /// For LIMQR it is read from the query text when no sort option was given.
        /// </summary>
        public XlSortOrder SortOrder { get; set; }

        /// <summary>
        /// True only when the formula had a sort=... option. HandleSortOrderForLIMQR uses it to
        /// decide whether the formula overrides the query text or the query text sets SortOrder.
        /// </summary>
        public bool SortOrderSpecified { get; set; }

        /// <summary>
        /// False when the last date argument parsed came from a cell or named range instead of
        /// literal text. Both date arguments write it, and the start is parsed after the end, so
        /// when both are parsed the start argument decides the final value.
        /// </summary>
        public bool UseExplicitDate { get; set; }

        /// <summary>
        /// Reference text of the range the start date was read from, or empty when the date was
        /// written literally; filled through the out parameter of GetFormattedDateTimeFromXL.
        /// </summary>
        public string StartDateRefCell { get; set; }

        /// <summary>
        /// Reference text of the range the end date was read from, or empty for a literal date.
        /// </summary>
        public string EndDateRefCell { get; set; }

        public bool SeasonalAnalysis { get; set; }

        /// <summary>
        /// First day of the LIMSR/LIMFX range, taken from a start date argument or from EndDate
        /// plus an integer offset; DateTime.MinValue when it cannot be worked out. BuildWhenStmt
        /// can move it onto EndDate for a today-only seasonal refresh.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Last day of the LIMSR/LIMFX range, or DateTime.MinValue when the end argument does not
        /// yield a valid date.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Only the time part reaches queries, through MIM_TIME_FORMAT. ResetSettings sets both
        /// times to midnight today, and an unparsable starttime or endtime value becomes midnight
        /// of DateTime.MinValue.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// A midnight value is written as 11:59 PM by GetEndTimeStr, so the default value or an
        /// unparsable endtime covers the rest of the day.
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// True until a starttime or endtime option appears. While it is true, no 'Time is from ...
        /// to ...' clause is added to the WHEN statement.
        /// </summary>
        public bool AllDaySpecified { get; set; }

        /// <summary>
        /// When true, which is the default, GetProperFromStartTimeToEndTimeStr hands an empty time
        /// range to each relation's query. Only use24houravg=false, exact and lower case, clears
        /// it.
        /// </summary>
        public bool TwentyFourHourAverage { get; set; }

        /// <summary>
        /// Value written after %exec.units. LIMSR/LIMFX take it from the first argument and fall
        /// back to DEFAULT_EXECUNIT when that is empty, and exec_unit=... overrides it because
        /// options are parsed last. For LIMQR it stays empty unless given, and an empty value
        /// leaves the query's own units line alone.
        /// </summary>
        public string ExecUnit { get; set; }

        /// <summary>
        /// Missing-data option text from fill_opt. The builders test it with case-sensitive
        /// Contains for both spellings, so 'Fill End' and 'Fill_End' behave alike; any other value
        /// is sent with spaces turned into underscores.
        /// </summary>
        public string FillOpt { get; set; }

        /// <summary>
        /// Set only by trading_pattern with 5 or 7, or by the user-settings default. When it is on,
        /// the builders emit the force trading pattern line together with NumOfDaysPerWeek.
        /// </summary>
        public bool ForceTP { get; set; }

        public int NumOfDaysPerWeek { get; set; }

        /// <summary>
        /// Query-side start bound: the day before StartDate in MIM_DATE_FORMAT, so that 'Date is
        /// after' still includes StartDate itself. It is empty when StartDate could not be worked
        /// out, which drops that clause.
        /// </summary>
        public string XMimStartDate { get; set; }

        /// <summary>
        /// Query-side end bound: the day after EndDate, so that 'Date is before' still includes
        /// EndDate. It is also written as %exec.end_date when the fill option is Fill End.
        /// </summary>
        public string XMimEndDate { get; set; }

        /// <summary>
        /// Set by dt_opt='skip wknd'. BuildQueryStringForLIMSR_LIMFX then appends a Saturday/Sunday
        /// exclusion, joined with AND when a WHEN clause already exists.
        /// </summary>
        public bool SkipWeekends { get; set; }

        /// <summary>
        /// Only fill_sparse=false turns it off; while it is off, the LIMSR/LIMFX query carries
        /// %exec.auto.fill.sparse.data: NO.
        /// </summary>
        public bool FillSparseData { get; set; }

        #region relativeDateInformation
        /// <summary>
        /// Mutually exclusive flags derived from fill_opt (skip_all_nan or skip_any_nan, any case).
        /// While either is true no missingdatananfill line is sent; the reset fill option
        /// skip_all_nan sets the first one.
        /// </summary>
        public bool SkipAllNaN { get; set; }
        public bool SkipAnyNaN { get; set; }

        /// <summary>
        /// Set when a LIMSR/LIMFX date argument contains TODAY() with no '+'. It stops the end date
        /// from being rewritten in the formula, and together with RelativeChecked it keeps the
        /// start date text as well.
        /// </summary>
        public bool TodayChecked { get; set; }

        /// <summary>
        /// Set when a LIMSR/LIMFX date argument is TODAY() followed by a signed offset, or by
        /// relative=...; for that option, text that is not a boolean clears it.
        /// </summary>
        public bool RelativeChecked { get; set; }

        /// <summary>
        /// Unit and count of a relative range, taken from period=... or derived by
        /// CalculateRelativeValue from a TODAY() offset. 'All Data' is stored as a unit of its own
        /// and leaves the count untouched.
        /// </summary>
        public string RelativeTimeUnit { get; set; }

        public int RelativeTimeValue { get; set; }

        /// <summary>
        /// Signed day offset taken from 'TODAY()-N', 'TODAY()+N' or 'LAST-N', e.g. -10 for LAST-10.
        /// The curve-surface code adds it to the last curve date and uses its absolute value as the
        /// minimum number of dates to walk.
        /// </summary>
        public int RelativeDays { get; set; }

        /// <summary>
        /// Set when a LIMCS date argument contains LAST. The curve dates then come from each
        /// relation's metadata instead of the formula; see AdjustCSStartEndDatesAfterGetMetaData.
        /// </summary>
        public bool CSLastCurveChecked { get; set; }

        /// <summary>
        /// Set when a LIMCS date argument contains TODAY() without '+'. While it is set, the end
        /// date text in the formula is not rewritten.
        /// </summary>
        public bool CSTodayChecked { get; set; }

        /// <summary>
        /// contracts=... sets this flag even when the value is not an integer; CSContractsValue
        /// only changes when the value parses.
        /// </summary>
        public bool CSLimitContracts { get; set; }

        public int CSContractsValue { get; set; }

        /// <summary>
        /// Set by a signed offset after TODAY() or LAST in a LIMCS date, or by relative=true/false.
        /// Combined with LAST it makes CanDoMultipleSymbolsInOneCS false and lets GetDatesCommon
        /// walk past the start date.
        /// </summary>
        public bool CSRelativeChecked { get; set; }

        /// <summary>
        /// Relative period for curve surfaces from period='N Unit'. A non-numeric N is stored as 0
        /// because the TryParse result is kept regardless.
        /// </summary>
        public int CSRelativeTimeValue { get; set; }

        public string CSRelativeTimeUnit { get; set; }

        /// <summary>
        /// Date that a plain LAST argument resolves to. ResetSettings sets it to DateTime.MinValue
        /// on every parse.
        /// </summary>
        public DateTime CSLastTransactionDate { get; set; }

        /// <summary>
        /// Set only by sort_contracts=descend, matched in any case.
        /// </summary>
        public bool CSSortContractsDescending { get; set; }


        /// <summary>
        /// Weekend handling for curve dates, set by use_opt=last_date or use_opt=next_date. While
        /// it is on, a Saturday or Sunday in the walked range produces an entry instead of being
        /// skipped.
        /// </summary>
        public bool CSFillWeekend { get; set; }

        /// <summary>
        /// Which weekend substitute to use. ResetSettings sets 'last_date', so the two properties
        /// below never read a null value after a parse.
        /// </summary>
        public string SelectedFillWeekendValue { get; set; }

        /// <summary>
        /// The comparison ignores case and SelectedFillWeekendValue holds a single value, so at
        /// most one of CSUseNextDate and CSUseLastDate is true at a time.
        /// </summary>
        public bool CSUseNextDate => this.CSFillWeekend && this.SelectedFillWeekendValue.Equals("next_date", StringComparison.CurrentCultureIgnoreCase);

        public bool CSUseLastDate => this.CSFillWeekend && this.SelectedFillWeekendValue.Equals("last_date", StringComparison.CurrentCultureIgnoreCase);

        #endregion

        /// <summary>
        /// Full LIMQR query text from the first argument. BuildQueryStringForLIMQR strips its
        /// control and non-ASCII characters in place before adding options to it.
        /// </summary>
        public string QueryString { get; set; }
        #region print options
        /// <summary>
        /// Raw print_opt value, 'default' after reset. autofit sets IsAutoFit and noformat clears
        /// ApplyFormat, both compared without regard to case.
        /// </summary>
        public string PrintOpt { get; set; }
        public bool HorizontalPlot { get; set; }
        public bool CompactPlot { get; set; }
        public bool IsAutoFit { get; set; }
        public bool ApplyFormat { get; set; }
        /// <summary>
        /// Set by snl_opt=reverse, matched in any case.
        /// </summary>
        public bool ReverseSeasonal { get; set; }
        #endregion

        #region reference information in orginial Excel formula
        /// <summary>
        /// The reference of relation list in the original Excel formula
        /// This filed would be used when moving output range based on 'loc()' keyword after call 'ref_opt()'
        /// Original: LIMSR("8084_FW0_GH0_AG0","Close",d4)
        /// which indicate symbol cell is '8084_FW0_GH0_AG0'
        /// </summary>
        public string SymbolReferenceInOriginalFormula { get; set; }
        /// <summary>
        /// The reference of column list in the original Excel formula
        /// This filed would be used when moving output range based on 'loc()' keyword after call 'ref_opt()'
        /// Original: LIMSR("8084_FW0_GH0_AG0","Close",d4), which indicate column cell is 'CLose'
        /// </summary>
        public string ColumnReferenceInOriginalFormula { get; set; }

        /// <summary>
        /// This field record the offset of Symbol reference. 
        /// 
        /// Example: In Array 1 function with loc option
        /// A1 -> =Limsr(' com_iso_ttf ',"last",Today()) 
        /// A2 -> =Limsr(' com_iso_rbob ',"last",Today()) 
        /// A3 -> =Limsr(A1:A2,"last",Today(),loc(X3))
        /// So the symbol offset is -2 (when substracting '3' from '1')
        /// </summary>
        public string OffsetSymbolREF { get; set; }

        /// <summary>
        /// This field record the offset of Column reference. 
        /// 
        /// Example: In Array 2 function with loc option
        /// A1 -> ="last"
        /// A2 -> =Limsr(com_iso_ttf",A1,Today()) 
        /// A3 -> =Limsr(A2,E7,Today(),loc(X2)) 
        /// So the column offset is -1 (when substracting '2' from '3')
        /// </summary>
        public string OffsetColumnREF { get; set; }
        #endregion

        /// <summary>
        /// Set by refresh_opt=today. BuildWhenStmt honours it only when EndDate and the date stored
        /// for this formula are both today, and then narrows the request to today's data.
        /// </summary>
        public bool RefreshTodayOnlySpecified { get; set; }

        /// <summary>
        /// Set by BuildWhenStmt when it has narrowed the query to today only.
        /// </summary>
        public bool OnlyNeedFetchToday { get; set; }

        /// <summary>
        /// Fallback for an empty first LIMSR/LIMFX argument.
        /// </summary>
        private string DEFAULT_EXECUNIT = "1 Days";
        /// <summary>
        /// One entry per relation/column pair in formula order, or four entries (Open, High, Low,
        /// Close) for a 'bar' column in a refresh formula. The list position becomes the suffix of
        /// LET attribute names and drives curve numbering.
        /// </summary>
        List<RelInfoComplete> relList = new List<RelInfoComplete>();
        /// <summary>
        /// Curve-surface start and end dates, kept parallel to relList. Entry 0 comes from the
        /// formula, or DateTime.MinValue when missing. ExtendCSStartDateEndDate copies it once for
        /// each further relList entry, and AdjustCSStartEndDatesAfterGetMetaData overwrites every
        /// entry from metadata when LAST was used.
        /// </summary>
        public List<DateTime> CSStartDate = new List<DateTime>();
        public List<DateTime> CSEndDate = new List<DateTime>();
        /// <summary>
        /// Maps each relation name to its metadata. Parsing adds each name with a null value, so
        /// repeated names become one key and one request. RelPackCompleteCallback fills in the
        /// values under a lock.
        /// </summary>
        Dictionary<string, relInfo> relInfoDictionary = new Dictionary<string, relInfo>();

        #region ws pattern
        /// <summary>
        /// Patterns that find an existing %exec option line in a LIMQR query, matched without
        /// regard to case. Each is the option name, optional spaces, a colon, optional spaces and
        /// one word. ExecUnitPattern also accepts 'unit' or 'units' and an optional number, e.g.
        /// '%exec.units : 5 Minutes'.
        /// </summary>
        private string NumDaysPerWeekPattern = @"%exec\.num_days_per_week *: *\w+\b";
        private string SortAscendingPattern = @"%exec\.sortascending *: *\w+\b";
        private string ExecUnitPattern = @"%exec\.units{0,1} *: *\d* *\w+\b";
        private string FillNaNOptPattern = @"%exec\.missingdatananfill *: *\w+\b";
        private string ForceTradingPatttern = @"%exec\.force\.trading\.pattern *: *\w+\b";
        private string PrecisionPattern = @"%exec\.precision *: *\w+\b";

        //summary stats
        private string CountPattern = @"%exec\.count *: *\w+\b";
        private string AveragePattern = @"%exec\.average *: *\w+\b";
        private string StdDevPattern = @"%exec\.stddev *: *\w+\b";
        private string HighestPattern = @"%exec\.highest *: *\w+\b";
        private string LowestPattern = @"%exec\.lowest *: *\w+\b";
        private string AveragePosPattern = @"%exec\.averagepos *: *\w+\b";
        private string AverageNegPattern = @"%exec\.averageneg *: *\w+\b";
        private string PercentPosPattern = @"%exec\.percentpos *: *\w+\b";
        private string PercentNegPattern = @"%exec\.percentneg *: *\w+\b";
        private string ZStatPattern = @"%exec\.zstat *: *\w+\b";
        private string VariancePattern = @"%exec\.variance *: *\w+\b";
        #endregion
        /// <summary>
        /// Only Query is initialised here. All option defaults are applied by ResetSettings when
        /// ParseFunction runs, so settings read before parsing hold type defaults.
        /// </summary>
        public DataRequest(IUnityContainer container, NetOffice.ExcelApi.Application app, ExcelFormulaCell formulaCell)
            : base(container, app, formulaCell)
        {
            Query = string.Empty;
        }
        /// <summary>
        /// Returns null instead of throwing for an index outside relList, including -1.
        /// </summary>
        public RelInfoComplete GetItemAtIndex(int index)
        {
            if (index > -1 && index < relList.Count)
            {
                return relList[index];
            }
            return null;
        }

        /// <summary>
        /// Entry point for parsing. The formula kind picks the regex and the minimum number of
        /// arguments after relations and columns: 3 for LIMSR (exec unit, start, end), 2 for LIMCS
        /// (start, end), 3 for LIMFX and none for LIMQR. LIMFX goes through the relation and column
        /// checks, but neither parameter parser at the end runs for it.
        /// </summary>
        public override void ParseFunction()
        {
            int minExpectedParams;
            Regex regObj;
            if (this.IsLIMSRFormula) //  DataRequestBase.GetMIMSeriesRegex
            {
                minExpectedParams = 3;
                regObj = new Regex(DataRequestBase.GetMIMSeriesRegex, RegexOptions.IgnoreCase);
            }
            else if (this.IsLIMCSFormula)//GetCurveSurfacesRegex
            {
                minExpectedParams = 2;
                regObj = new Regex(DataRequestBase.GetCurveSurfacesRegex, RegexOptions.IgnoreCase);
            }
            else if (this.IsLIMQRFormula)
            {
                minExpectedParams = 0;
                regObj = new Regex(DataRequestBase.GetBELDALORQueryRegex, RegexOptions.IgnoreCase);
            }
            else if (this.IsLIMFXFormula)
            {
                minExpectedParams = 3;
                regObj = new Regex(DataRequestBase.GetLIMFXRegex, RegexOptions.IgnoreCase);
            }
            else
            {
                string msg = @"Unknown function " + this.formulaCell.GetFormula();
                Helper.LogError(msg);
                throw new ArgumentException(msg);
            }
            // The effective formula text is what gets matched and parsed; error messages quote
            // OriginalFormulaString instead.
            Match matchObj = regObj.Match(this.EffectiveFormulaString);
            // The match must expose the whole text plus exactly one capture group holding the
            // argument list. LIMQR is exempt because GetParamWithoutFuncName cuts out its
            // arguments instead.
            if (matchObj.Groups.Count != 2 && !this.IsLIMQRFormula)
            {
                string msg = string.Format(@"Excel function is invalid: {0}", this.OriginalFormulaString);
                Helper.LogError(msg);
                throw new ArgumentException(msg);
            }
            // Defaults must be in place before any argument or option is parsed, because the
            // parsers below only overwrite the fields they see; running this later would wipe the
            // parsed values.
            ResetSettings();
            string inputStr = this.EffectiveFormulaString;
            if (IsLIMQRFormula)
            {
                inputStr = GetParamWithoutFuncName(@"LIMQR");
            }
            else
            {
                inputStr = matchObj.Groups[1].Value;
            }
            int offset = 0;
            // ParseBELDALORRelCol moves offset past the relation argument, so the column argument is
            // parsed from there. The second call moves it again past the column argument.
            var relSelectionResult = this.ParseBELDALORRelCol(inputStr, ref offset, this.HorizontalPlot);
            this.SymbolReferenceInOriginalFormula = relSelectionResult;
            string[] relationlist = this.GetArrayFromXL(relSelectionResult, DataRequestBase.commaseperator, -1);
            if (relationlist == null || relationlist.Length == 0)
            {
                string msg = @"Relation list is empty";
                Helper.LogError(msg);
                throw new ArgumentException(msg);
            }
            // Relation names are upper-cased for LIMSR and LIMCS, so the same symbol typed in
            // different case becomes one relInfoDictionary key and one metadata request.
            if (this.IsLIMSRFormula || this.IsLIMCSFormula)
            {
                for (int i = 0; i < relationlist.Length; ++i)
                    relationlist[i] = relationlist[i].ToUpperInvariant();
            }

            // LIMQR has no column list. The first element is the whole query text, and any text
            // after offset is read as key=value options.
            if (this.IsLIMQRFormula)
            {
                this.QueryString = relationlist[0];
                // Without text after the query there are no options to parse.
                if (offset >= inputStr.Length)
                    return;
                string[] paramList2 = inputStr.Substring(offset).Split(DataRequestBase.commaseperator);
                this.ParseOptionalParameters(paramList2, 0);
                return;
            }
            var colSelectionResult = this.ParseBELDALORRelCol(matchObj.Groups[1].Value.Substring(offset), ref offset, this.HorizontalPlot);
            this.ColumnReferenceInOriginalFormula = colSelectionResult;
            var columnlist = this.GetArrayFromXL(colSelectionResult, DataRequestBase.commaseperator, -1);
            // Relations and columns pair up by position, so their counts must match; two relations
            // with one column, for example, is rejected.
            if (columnlist == null || columnlist.Length == 0 || columnlist.Length != relationlist.Length)
            {
                string msg = @"Columnlist is not valid. Its empty or does match with the length of relation list";
                Helper.LogError(msg);
                throw new ArgumentException(msg);
            }
            // The remaining arguments are split on commas. LIMSR reads positions 0 to 2 and LIMCS
            // reads 0 and 1 before its options.
            string[] paramList = matchObj.Groups[1].Value.Substring(offset).Split(DataRequestBase.commaseperator);

            if (paramList.Length < minExpectedParams)
            {
                string msg = string.Format(@"Excel function is invalid {0}", this.OriginalFormulaString);
                Helper.LogError(msg);
                throw new ArgumentException(msg);
            }
            if (this.IsLIMSRFormula)
            {
                ParseParametersForLIMSR(paramList, relationlist, columnlist);
            }
            else if (this.IsLIMCSFormula)
            {
                ParseParametersForLIMCS(paramList, relationlist, columnlist);
            }
        }


        /// <summary>
        /// Decides whether several relations may share one LIMCS request. LAST without an offset is
        /// allowed, since each relation later gets its own last curve date, while LAST with an
        /// offset is not. Without LAST, the start and end must fall on the same calendar day,
        /// ignoring time; empty date lists give false.
        /// </summary>
        public bool CanDoMultipleSymbolsInOneCS
        {
            get
            {
                if (this.CSLastCurveChecked)
                {
                    if (this.CSRelativeChecked)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    if (this.CSEndDate.Count <= 0 || this.CSStartDate.Count <= 0)
                    {
                        return false;
                    }
                    var startDate = this.CSStartDate[0];
                    var endDate = this.CSEndDate[0];
                    if (startDate.Year == endDate.Year && startDate.Month == endDate.Month && startDate.Day == endDate.Day)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Only acts for LAST. Every relation's end date becomes the DailyDataTo of its selected
        /// column, and its start becomes that same day or, with an offset, the end plus
        /// RelativeDays; LAST-5 gives a start five days earlier. This must run after metadata
        /// arrives. Any exception while reading it or indexing the lists is rethrown as 'Date is
        /// invalid' with the cause as inner exception.
        /// </summary>
        void AdjustCSStartEndDatesAfterGetMetaData()
        {
            if (CSLastCurveChecked)
            {
                for (int i = 0; i < this.RelationList.Count; ++i)
                {
                    try
                    {
                        this.CSEndDate[i] = this.RelationList[i].SelectedRelCol.DailyDataTo.DateTime;
                        this.CSStartDate[i] = this.CSEndDate[i];
                        if (this.CSRelativeChecked)
                        {
                            this.CSStartDate[i] = this.CSEndDate[i].AddDays(this.RelativeDays);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(@"Date is invalid", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the date walk: GetDatesCommon for LAST or a non-zero relative offset, otherwise
        /// the plain start-to-end walk. Both walk backwards from the end date, giving newest first,
        /// so the list is reversed to oldest first unless descending order is set. forDisplay=true
        /// keeps filled weekend days as they are; false swaps each for the business day Helper
        /// returns.
        /// </summary>
        public IEnumerable<DateTime> GetDatesForCS(bool forDisplay)
        {
            IEnumerable<DateTime> result;
            if (this.CSLastCurveChecked)
            {
                result = this.GetDatesCommon(forDisplay);
            }
            else if (this.CSRelativeChecked && Math.Abs(this.RelativeDays) > 0)
            {
                result = this.GetDatesCommon(forDisplay);
            }
            else
            {
                result = this.GetDatesWhenAbsoluteDateUsed(forDisplay);
            }

            //reverse the output if needed
            List<DateTime> reultAsList = new List<DateTime>(result);
            if (this.SortOrder != XlSortOrder.xlDescending)
            {
                reultAsList.Reverse();
            }
            return reultAsList;
        }

        /// <summary>
        /// Walks back one day at a time from CSEndDate[0] to CSStartDate[0] inclusive, comparing
        /// dates only. Weekdays are always yielded, and a weekend day only when weekend fill is on.
        /// An end on a Monday and a start on the Friday before give Monday and Friday, or four
        /// entries with fill. The loop also stops when Helper.InvalidDateTime reports the current
        /// day.
        /// </summary>
        private IEnumerable<DateTime> GetDatesWhenAbsoluteDateUsed(bool forDisplay)
        {
            int idx = 0;
            for (DateTime day = this.CSEndDate[0].Date; day.Date >= this.CSStartDate[0].Date; day = day.AddDays(-1))
            {
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                {
                    yield return day;
                    ++idx;
                }
                else if (this.CSFillWeekend)
                {
                    // Only one fill choice can hold, so a filled weekend day yields at most one
                    // value, and it still counts in idx.
                    if (this.CSUseLastDate)
                    {
                        if (forDisplay)
                        {
                            yield return day;
                        }
                        else
                        {
                            yield return Helper.GetLastBussinessDay(day);
                        }
                    }
                    if (this.CSUseNextDate)
                    {
                        if (forDisplay)
                        {
                            yield return day;
                        }
                        else
                        {
                            yield return Helper.GetNextBussinessDay(day);
                        }
                    }
                    ++idx;
                }
                if (Helper.InvalidDateTime(day))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The same walk, but when relative it continues past CSStartDate[0] until idx, the count
        /// of yielded or filled days, exceeds |RelativeDays|. Take an end on a Monday, RelativeDays
        /// -5, no fill, and a start on the Wednesday before. Monday, Friday, Thursday and Wednesday
        /// give idx 4, then Tuesday and the previous Monday are added by the count rule. That makes
        /// six dates, and the Sunday before them stops the loop.
        /// </summary>
        private IEnumerable<DateTime> GetDatesCommon(bool forDisplay)
        {
            int idx = 0;
            for (DateTime day = this.CSEndDate[0].Date; day.Date >= this.CSStartDate[0].Date || (this.CSRelativeChecked && idx <= Math.Abs(this.RelativeDays)); day = day.AddDays(-1))
            {
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                {
                    yield return day;
                    ++idx;
                }
                else if (this.CSFillWeekend)
                {
                    if (this.CSUseLastDate)
                    {
                        if (forDisplay)
                        {
                            yield return day;
                        }
                        else
                        {
                            yield return Helper.GetLastBussinessDay(day);
                        }
                    }
                    if (this.CSUseNextDate)
                    {
                        if (forDisplay)
                        {
                            yield return day;
                        }
                        else
                        {
                            yield return Helper.GetNextBussinessDay(day);
                        }
                    }
                    ++idx;
                }
                if (Helper.InvalidDateTime(day))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the LIMCS request. It has a scale attribute only when Precision differs from the
        /// default, and every summary statistic is off. Then come LET with one forward_curve ATTR
        /// per date and relation, a SHOW block pairing each date with its curve, and a WHEN that
        /// keeps rows where any curve is DEFINED.
        /// </summary>
        string BuildQueryStringForLIMCS()
        {
            StringBuilder queryBuilder = new StringBuilder();
            if (this.Precision != AddinConstants.DEFAULT_PRECISION)
            {
                queryBuilder.Append(@"<DataRequest scale=""" + Precision.ToString() + @""">" + @"<Query>" + @"<Text>");
            }
            else
            {
                queryBuilder.Append(@"<DataRequest>" + @"<Query>" + @"<Text>");
            }

            queryBuilder.AppendLine(@"%exec.dayofweek: NO");            
            queryBuilder.AppendLine(@"%exec.count: NO");
            queryBuilder.AppendLine(@"%exec.average: NO");
            queryBuilder.AppendLine(@"%exec.averagepos: NO");
            queryBuilder.AppendLine(@"%exec.averageneg: NO");
            queryBuilder.AppendLine(@"%exec.percentpos: NO");
            queryBuilder.AppendLine(@"%exec.percentneg: NO");
            queryBuilder.AppendLine(@"%exec.stddev: NO");
            queryBuilder.AppendLine(@"%exec.highest: NO");
            queryBuilder.AppendLine(@"%exec.lowest: NO");
            queryBuilder.AppendLine(@"%exec.zstat: NO");
            queryBuilder.AppendLine(@"%exec.variance: NO");

            queryBuilder.AppendLine(@"LET");
            StringBuilder letStaement = new StringBuilder();

            letStaement.AppendLine(@"SHOW");
            StringBuilder whenList = new StringBuilder();

            // Must precede CreateForwardCurveFunctions, because for LAST the date lists only hold
            // the formula-derived values until this call fills them from metadata.
            this.AdjustCSStartEndDatesAfterGetMetaData();

            int idx = 0;
            CreateForwardCurveFunctions(ref idx, ref queryBuilder, ref letStaement, ref whenList);
            // idx counts the curves written. Zero means the walk produced no dates, e.g. LAST
            // landing on a Saturday without weekend fill, and the request is rejected.
            if (idx == 0)
            {
                string msg = string.Format(@"Invalid dates are selected {0}", this.OriginalFormulaString);
                Helper.LogError(msg);
                throw new ArgumentException(msg);
            }
            // The ATTR lines went straight into queryBuilder after LET, so the SHOW and WHEN
            // blocks follow them here.
            queryBuilder.AppendLine(letStaement.ToString());
            queryBuilder.AppendLine(@"WHEN").AppendLine(whenList.ToString());
            queryBuilder.Append(@"</Text>" + @"</Query>" + @"</DataRequest>");
            return queryBuilder.ToString();
        }

        /// <summary>
        /// Writes one curve per date and relation, numbering them with the shared idx so names stay
        /// unique across dates. Two dates and one relation give ATTR curve0 and curve1, SHOW lines
        /// '&lt;date&gt;:curve0' and '&lt;date&gt;:curve1', and the WHEN condition 'curve0 is
        /// DEFINED OR curve1 is DEFINED'. Dates come from GetDatesForCS(false), so filled weekend
        /// days are already business days.
        /// </summary>
        private void CreateForwardCurveFunctions(ref int idx, ref StringBuilder queryBuilder, ref StringBuilder showQuery, ref StringBuilder whenQuery)
        {
            bool isFirstCondition = true;
            var curveDates = this.GetDatesForCS(false);

            foreach (var day in curveDates)
            {

                foreach (RelInfoComplete info in this.relList)
                {
                    DateTime singleStartDate = day;
                    // When the walk yields a single date, idx equals the relation's position here,
                    // so each relation uses its own CSStartDate entry, such as its own last curve
                    // date from metadata. The Count check stops the code from indexing past the
                    // list.
                    if (this.CanDoMultipleSymbolsInOneCS && this.CSStartDate.Count > idx)
                    {
                        singleStartDate = this.CSStartDate[idx];
                    }

                    string functionName = @"curve" + idx.ToString();
                    string queryFunc = this.GetMIMQueryForCS(info.Name, info.RelParams.ColumnName, singleStartDate);
                    queryBuilder.AppendFormat(@"ATTR {0} = {1}", functionName, queryFunc);
                    queryBuilder.AppendLine();

                    // The SHOW label is the curve's own date, which can differ from the walked
                    // day.
                    showQuery.AppendFormat(@"{0}:{1}", singleStartDate.ToString(AddinConstants.MIM_DATE_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER), functionName);
                    showQuery.AppendLine();

                    if (isFirstCondition)
                    {
                        isFirstCondition = false;
                    }
                    else
                    {
                        whenQuery.AppendLine(@" OR ");
                    }
                    whenQuery.AppendFormat(@"{0} is DEFINED", functionName);
                    whenQuery.AppendLine();
                    ++idx;
                }
            }
        }

        /// <summary>
        /// Builds forward_curve(SYMBOL,"Column","date",...) text. The symbol goes in unquoted, the
        /// column and the MIM_DATE_FORMAT date are quoted, and the trailing arguments are fixed.
        /// </summary>
        private string GetMIMQueryForCS(string symbol, string column, DateTime date)
        {
            StringBuilder bulder = new StringBuilder();
            bulder.Append(@"forward_curve(");
            bulder.Append(symbol);
            bulder.Append(@",");
            bulder.Append(@"""");
            bulder.Append(column);
            bulder.Append(@"""");
            bulder.Append(@",");
            bulder.Append(@"""");
            bulder.Append(date.ToString(AddinConstants.MIM_DATE_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER));
            bulder.Append(@"""");
            bulder.Append(@",");
            bulder.Append("\"\",\"\",\"days\",\"\",0 day ago)");
            return bulder.ToString();
        }

        /// <summary>
        /// Builds the LIMSR/LIMFX request inside the DataRequest/Query/Text wrapper. Option lines
        /// come first, then the LET block, then the SHOW and WHEN text from BuildWhenStmt, then an
        /// optional weekend filter. A sortascending: NO line is written for any order but
        /// ascending, a sparse-fill NO line when FillSparseData is off, and trading-pattern lines
        /// when ForceTP is on.
        /// </summary>
        protected string BuildQueryStringForLIMSR_LIMFX()
        {
            StringBuilder queryBuilder = new StringBuilder();
            if (this.Precision != AddinConstants.DEFAULT_PRECISION)
            {
                queryBuilder.Append(@"<DataRequest scale=""" + this.Precision.ToString() + @""">" + @"<Query>" + @"<Text>");
            }
            else
            {
                queryBuilder.Append(@"<DataRequest>" + @"<Query>" + @"<Text>");
            }
            queryBuilder.AppendFormat(@"%exec.units:{0}", this.ExecUnit);
            queryBuilder.AppendLine();
            // No fill line is sent while a skip flag is set. Fill End sends an end date plus
            // Fill_Forward, while Fill Blank and Fill Zero both map to Fill_Nan. Any other value
            // is passed through, e.g. 'Fill Forward' becomes Fill_Forward.
            if (!this.SkipAllNaN && !this.SkipAnyNaN)
            {
                if (this.FillOpt.Contains("Fill_End") || this.FillOpt.Contains("Fill End"))
                {
                    queryBuilder.AppendFormat(@"%exec.end_date:{0}", this.XMimEndDate);
                    queryBuilder.AppendLine();
                    queryBuilder.AppendFormat(@"%exec.missingdatananfill:{0}", @"Fill_Forward");
                    queryBuilder.AppendLine();
                }
                else if (this.FillOpt.Contains("Fill_Blank") || FillOpt.Contains("Fill Blank") ||
                    this.FillOpt.Contains("Fill_Zero") || FillOpt.Contains("Fill Zero"))
                {
                    queryBuilder.AppendFormat(@"%exec.missingdatananfill:{0}", @"Fill_Nan");
                    queryBuilder.AppendLine();
                }
                else
                {
                    queryBuilder.AppendFormat(@"%exec.missingdatananfill:{0}", this.FillOpt.Replace(' ', '_'));
                    queryBuilder.AppendLine();
                }
            }


            queryBuilder.AppendLine(@"%exec.dayofweek: NO");
            if (!this.EnableSummaryStats)
            {
                queryBuilder.AppendLine(@"%exec.count: NO");
                queryBuilder.AppendLine(@"%exec.average: NO");
                queryBuilder.AppendLine(@"%exec.stddev: NO");
                queryBuilder.AppendLine(@"%exec.highest: NO");
                queryBuilder.AppendLine(@"%exec.lowest: NO");
                queryBuilder.AppendLine(@"%exec.averagepos: NO");
                queryBuilder.AppendLine(@"%exec.averageneg: NO");
                queryBuilder.AppendLine(@"%exec.percentpos: NO");
                queryBuilder.AppendLine(@"%exec.percentneg: NO");
                queryBuilder.AppendLine(@"%exec.zstat: NO");
                queryBuilder.AppendLine(@"%exec.variance: NO");
            }
            queryBuilder.AppendLine(@"%exec.title: Report");
            if (this.SortOrder != XlSortOrder.xlAscending)
            {
                queryBuilder.AppendLine(@"%exec.sortascending: NO");
            }
            if (!this.FillSparseData)
            {
                queryBuilder.AppendLine(@"%exec.auto.fill.sparse.data: NO");
            }
            if (this.ForceTP)
            {
                queryBuilder.AppendLine(@"%exec.force.trading.pattern: YES");
                queryBuilder.AppendFormat(@"%exec.num_days_per_week: {0}", this.NumOfDaysPerWeek).AppendLine();
            }
            StringBuilder letStaement = new StringBuilder();
            StringBuilder showStatement = new StringBuilder();
            this.BuildLetShowForEitherLIMSROrLIMFX(ref letStaement, ref showStatement);

            queryBuilder.Append(letStaement);
            bool hasWhenDatePhrase = false;
            // BuildWhenStmt also writes the SHOW block and, for seasonal analysis, a second LET
            // line. It reports whether a WHEN clause was opened, so the weekend filter can start
            // with AND or with WHEN.
            StringBuilder whenStmtBuilder = this.BuildWhenStmt(showStatement, out hasWhenDatePhrase);
            queryBuilder.Append(whenStmtBuilder).AppendLine();
            if (this.SkipWeekends)
            {
                queryBuilder.Append(hasWhenDatePhrase ? @" AND " : @" WHEN ");
                queryBuilder.AppendLine(@"Date is not Saturday AND Date is not Sunday");
            }
            queryBuilder.Append(@"</Text>" + @"</Query>" + @"</DataRequest>");
            return queryBuilder.ToString();
        }

        /// <summary>
        /// True when the end month/day falls earlier in the calendar than the start month/day,
        /// ignoring years; a start of 11/15 and an end of 2/10 give true. Equal month and day give
        /// false. Seasonal windows then run from the start month/day of one year to the end
        /// month/day of the next.
        /// </summary>
        public bool SeasonalSpansTwoYears
        {
            get
            {
                if (this.EndDate.Month >= this.StartDate.Month)
                {
                    if (this.EndDate.Month == this.StartDate.Month)
                    {
                        return this.EndDate.Day < this.StartDate.Day;
                    }
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Builds the SHOW and WHEN text and keeps a record in the static
        /// Helper.DictHourlyTableFormula, keyed by EffectiveFormulaString, of the last EndDate
        /// requested for that formula. A new entry is written when none exists or EndDate is not
        /// today. When both EndDate and the stored date are today and refresh_opt=today was given,
        /// only today's data is requested; otherwise the stored date is updated.
        /// </summary>
        private StringBuilder BuildWhenStmt(StringBuilder showStmt, out bool hasWhenDatePhrase)
        {
            var whenStmtBuilder = new StringBuilder();
            if (this.SeasonalAnalysis)
            {
                if (!Helper.DictHourlyTableFormula.ContainsKey(this.EffectiveFormulaString) || !this.IsCurrentDate(this.EndDate))
                {
                    ForHourlyTableRefresh newFormula = new ForHourlyTableRefresh()
                    {
                        LastDate = EndDate
                    };
                    Helper.DictHourlyTableFormula[this.EffectiveFormulaString] = newFormula;
                }
                else
                {
                    var existedValue = Helper.DictHourlyTableFormula[this.EffectiveFormulaString];
                    if (IsCurrentDate(existedValue.LastDate) && RefreshTodayOnlySpecified)
                    {
                        // Moving StartDate onto EndDate makes both the year loop and the window
                        // below cover EndDate alone.
                        this.StartDate = this.EndDate;
                        OnlyNeedFetchToday = true;
                    }
                    else
                    {
                        existedValue.LastDate = this.EndDate;
                        // Writing the entry back keeps the update whether ForHourlyTableRefresh is
                        // a class or a struct.
                        Helper.DictHourlyTableFormula[this.EffectiveFormulaString] = existedValue;
                    }
                }
                // In the seasonal form, @Year loops over the years and the window repeats in each.
                // A start of 11/15 in year Y and an end of 2/10 in Y+3 span two years, so @Year
                // runs from Y to Y+2 and each window runs from 11/15/@Year to 2/10/(@Year+1). A
                // window inside one year uses @Year at both ends, and @Year runs from the start
                // year to the end year.
                string letPart = @"LET ATTR @Year = " + this.StartDate.Year.ToString() + @" TO ";
                string whenPart = @"WHEN Date is from " + this.StartDate.Month.ToString() + @"/"
                        + this.StartDate.Day.ToString() + @"/" + "@Year" + @" to " + this.EndDate.Month.ToString()
                        + @"/" + this.EndDate.Day.ToString() + @"/";
                if (this.SeasonalSpansTwoYears)
                {
                    letPart += (this.EndDate.Year - 1).ToString();
                    whenPart += @"(@Year+1)";
                }
                else
                {
                    letPart += this.EndDate.Year.ToString();
                    whenPart += @"@Year";
                }
                whenStmtBuilder.Append(letPart);
                whenStmtBuilder.AppendLine().Append(showStmt);
                whenStmtBuilder.Append(whenPart);

                // A time window is added only after a starttime or endtime option was given.
                if (!this.AllDaySpecified)
                {

                    whenStmtBuilder.AppendFormat(@" AND Time is from {0} to {1}", this.StartTime.ToString(AddinConstants.MIM_TIME_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER), GetEndTimeStr(this.EndTime));
                }

                hasWhenDatePhrase = true;

            }
            else
            {
                // In the non-seasonal form, SHOW comes first and the date clause chosen below
                // follows it.
                whenStmtBuilder.Append(showStmt); //Else we add showStmt here.
                if (!Helper.DictHourlyTableFormula.ContainsKey(this.EffectiveFormulaString) || !this.IsCurrentDate(this.EndDate))
                {
                    //if can't find the key, create new.
                    ForHourlyTableRefresh newFormula = new ForHourlyTableRefresh()
                    {
                        LastDate = EndDate
                    };
                    Helper.DictHourlyTableFormula[this.EffectiveFormulaString] = newFormula;
                    hasWhenDatePhrase = this.AppendDateString(whenStmtBuilder);
                }
                else
                {
                    var existedValue = Helper.DictHourlyTableFormula[this.EffectiveFormulaString];
                    if (IsCurrentDate(existedValue.LastDate) && RefreshTodayOnlySpecified)
                    {

                        AppendTodayOnly(whenStmtBuilder);
                        OnlyNeedFetchToday = true;
                        hasWhenDatePhrase = true;
                    }
                    else
                    {
                        existedValue.LastDate = this.EndDate;
                        Helper.DictHourlyTableFormula[this.EffectiveFormulaString] = existedValue;
                        hasWhenDatePhrase = this.AppendDateString(whenStmtBuilder);
                    }
                }
            }
            return whenStmtBuilder;
        }

        /// <summary>
        /// Limits the query to today's date and adds the time window when one was set; used for the
        /// non-seasonal today-only refresh.
        /// </summary>
        private void AppendTodayOnly(StringBuilder dateStrSb)
        {
            string date = DateTime.Today.ToString(AddinConstants.MIM_DATE_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER);
            dateStrSb.AppendFormat("WHEN Date is from {0} to {0}", date);
            if (!this.AllDaySpecified)
            {
                dateStrSb.AppendFormat(" AND Time is from {0} to {1}", this.StartTime.ToString(AddinConstants.MIM_TIME_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER), GetEndTimeStr(this.EndTime));
            }

        }

        /// <summary>
        /// Writes the date part of WHEN and returns whether a WHEN was opened, so callers can
        /// choose between AND and WHEN. When every relation is Avg Monthly EOM and both bounds
        /// exist, a 'from m/d/y to m/d/y' range uses StartDate and EndDate directly. Otherwise the
        /// shifted bounds give 'after' and 'before' clauses, each skipped when empty. With both
        /// empty and all-day set, nothing is written and false is returned.
        /// </summary>
        private bool AppendDateString(StringBuilder dateStrSb)
        {
            bool hasWhenDatePhrase = false;
            if (IsAvgMonthlyEOM() && !string.IsNullOrEmpty(this.XMimStartDate) && !string.IsNullOrEmpty(this.XMimEndDate))
            {
                var formatDateStr = @"WHEN Date is from " + this.StartDate.Month.ToString() + @"/"
                                  + this.StartDate.Day.ToString() + @"/" + this.StartDate.Year.ToString() + @" to " + this.EndDate.Month.ToString()
                                  + @"/" + this.EndDate.Day.ToString() + @"/" + this.EndDate.Year.ToString();
                dateStrSb.AppendFormat(formatDateStr);
                hasWhenDatePhrase = true;
            }
            else
            {
                if (!string.IsNullOrEmpty(this.XMimStartDate))
                {
                    dateStrSb.AppendFormat(@"WHEN Date is after {0}", this.XMimStartDate);
                    hasWhenDatePhrase = true;
                }
                if (!string.IsNullOrEmpty(this.XMimEndDate))
                {
                    dateStrSb.Append(hasWhenDatePhrase ? @" AND " : @"WHEN ");
                    dateStrSb.AppendFormat(@"Date is before {0} ", this.XMimEndDate);
                    hasWhenDatePhrase = true;
                }
            }
            if (!this.AllDaySpecified)
            {
                dateStrSb.Append(hasWhenDatePhrase ? @" AND " : @"WHEN ");
                dateStrSb.AppendFormat(@"Time is from {0} to {1}", this.StartTime.ToString(AddinConstants.MIM_TIME_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER), GetEndTimeStr(this.EndTime));

                hasWhenDatePhrase = true;
            }
            return hasWhenDatePhrase;
        }

        /// <summary>
        /// True only when every relation's TimeUnit equals 'Avg Monthly EOM' exactly, with case
        /// counted; an empty relList also gives true.
        /// </summary>
        private bool IsAvgMonthlyEOM()
        {
            foreach (var rel in this.relList)
            {
                if (!rel.RelParams.TimeUnit.Equals("Avg Monthly EOM"))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Time range text handed to each relation's query: empty with 24-hour averaging, otherwise
        /// 'from &lt;start&gt; to &lt;end&gt;' with GetEndTimeStr applied to the end.
        /// </summary>
        public static string GetProperFromStartTimeToEndTimeStr(bool twentyFourHourAverage, DateTime startTime, DateTime endTime)
        {
            if (twentyFourHourAverage)
            {
                return string.Empty;
            }

            return string.Format("from {0} to {1}", startTime.ToString(AddinConstants.MIM_TIME_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER), GetEndTimeStr(endTime));
        }

        /// <summary>
        /// A midnight end time becomes 11:59 PM, so the range runs to the end of the day instead of
        /// stopping at its start. Any other time, such as 17:30, is formatted through
        /// MIM_TIME_FORMAT as given.
        /// </summary>
        public static string GetEndTimeStr(DateTime endTime)
        {
            if (endTime.Hour == 0 && endTime.Minute == 0)
                return @"11:59 PM";
            if (endTime.Hour == 24 && endTime.Minute == 0)
                return @"11:59 PM";
            return endTime.ToString(AddinConstants.MIM_TIME_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER);
        }
        /// <summary>
        /// Compares only the calendar date with the local DateTime.Today; the time part is ignored.
        /// </summary>
        protected bool IsCurrentDate(DateTime date)
        {
            var currentDate = DateTime.Today;
            return (date.Year == currentDate.Year && date.Month == currentDate.Month && date.Day == currentDate.Day);
        }

        /// <summary>
        /// Writes one 'ATTR &lt;prefix&gt;&lt;index&gt; = &lt;relation query&gt;' line per relList
        /// entry. The prefix is DataRequestBase.xmimqueryAttr, and GetXMIMQuery builds the relation
        /// query from the exec unit and time range. Each entry gets a SHOW column named by its
        /// index. With Fill End the column is an IF that falls back to the attribute 'on previous'
        /// where it is DEFINED; otherwise it is the attribute itself. The method is virtual, so a
        /// subclass can replace both blocks.
        /// </summary>
        protected virtual void BuildLetShowForEitherLIMSROrLIMFX(ref StringBuilder letStatment, ref StringBuilder showStmt)
        {
            letStatment.AppendLine(@"LET");
            int index = 0;
            showStmt.Append(@"SHOW");

            string times = GetProperFromStartTimeToEndTimeStr(TwentyFourHourAverage, this.StartTime, this.EndTime);

            foreach (RelInfoComplete info in this.relList)
            {
                letStatment.AppendFormat(@"ATTR {0}{1} = {2}", DataRequestBase.xmimqueryAttr, index, info.GetXMIMQuery(this.ExecUnit, times));
                letStatment.AppendLine();
                if (this.FillOpt.Contains("Fill_End") || this.FillOpt.Contains("Fill End"))
                {
                    showStmt.AppendFormat(@" {0}: IF {1}{0} is DEFINED THEN {1}{0} ELSE {1}{0} on previous ", index, DataRequestBase.xmimqueryAttr);
                    showStmt.Append(@"{");
                    showStmt.AppendFormat(@" {0}{1} is DEFINED ", DataRequestBase.xmimqueryAttr, index);
                    showStmt.Append(@"}");
                    showStmt.Append(@" ENDIF ");
                }
                else
                {
                    showStmt.AppendFormat(@" {0}: {1}{0} ", index, DataRequestBase.xmimqueryAttr);
                }
                showStmt.AppendLine();
                ++index;
            }
        }

        /// <summary>
        /// Parses LIMCS arguments. Position 1 is the end date and position 0 the start date, parsed
        /// in that order, so RelativeDays and UseExplicitDate reflect the start argument when it
        /// sets them. Unusable dates are stored as DateTime.MinValue so entry 0 always exists, and
        /// both being missing is accepted only with LAST. Options start at position 2, relations
        /// are expanded into relList, and the date lists are padded to one entry per relList item.
        /// </summary>
        private void ParseParametersForLIMCS(string[] paramColl, string[] relationlist, string[] columnlist)
        {
            string cell;
            bool userExDate;
            var endDate = this.GetFormattedDateTimeFromXL(paramColl[1], out userExDate, out cell);
            this.UseExplicitDate = userExDate;
            this.EndDateRefCell = cell;
            if (endDate.HasValue && !Helper.InvalidDateTime(endDate.Value))
            {
                this.CSEndDate.Add(endDate.Value);
            }
            else
            {
                this.CSEndDate.Add(DateTime.MinValue);
            }
            var startDate = this.GetFormattedDateTimeFromXL(paramColl[0], out userExDate, out cell);
            this.UseExplicitDate = userExDate;
            this.StartDateRefCell = cell;
            if (startDate.HasValue && !Helper.InvalidDateTime(startDate.Value))
            {
                this.CSStartDate.Add(startDate.Value);
            }
            else
            {
                this.CSStartDate.Add(DateTime.MinValue);
            }

            if (!this.CSLastCurveChecked && this.CSStartDate[0] == DateTime.MinValue && this.CSEndDate[0] == DateTime.MinValue)
            {
                string msg = string.Format(@"LIMCS does not support empty Transaction Start and End dates");
                Helper.LogError(@"LIMCS does not support empty Transaction Start and End dates");
                throw new ArgumentException(msg);
            }

            // A literal end date is rewritten into OriginalFormulaString in UTC_DATE_FORMAT unless
            // LAST or TODAY() was used.
            if (!this.CSLastCurveChecked && !this.CSTodayChecked && this.CSEndDate[0] != DateTime.MinValue)
            {
                FormatDateFormatInFormula(paramColl[1], this.CSEndDate[0]);
            }

            // C# binds && before ||, so this reads as (not LAST and not TODAY) or not relative. A
            // start such as a plain TODAY() can still reach the rewrite, which itself skips text
            // containing today() or last.
            if (!this.CSLastCurveChecked && !this.CSTodayChecked || !this.CSRelativeChecked)
            {
                if (this.CSStartDate[0] != DateTime.MinValue)
                {
                    FormatDateFormatInFormula(paramColl[0], this.CSStartDate[0]);
                }
            }

            this.ParseOptionalParametersForCS(paramColl, 2);
            // Several relations need dates they can share (see CanDoMultipleSymbolsInOneCS) unless
            // the call comes from the UI, and a refusal is raised as ArgumentNullException.
            if (relationlist.Length > 1 && !this.CanDoMultipleSymbolsInOneCS && !Helper.CallFromUi)
            {
                throw new ArgumentNullException(@"Can not pull multiple Curve Surface for multiple dates");
            }
            for (int rlIndex = 0; rlIndex < relationlist.Length; ++rlIndex)
            {
                if (string.IsNullOrEmpty(relationlist[rlIndex]) || string.IsNullOrEmpty(columnlist[rlIndex]))
                {
                    throw new ArgumentNullException(@"Relation or column is empty");
                }
                // In a refresh formula, a column containing 'bar' becomes four entries for the
                // same relation, named Open, High, Low and Close. Each is set after ReadFromString
                // has read the rest of the column text.
                if (columnlist[rlIndex].ToLowerInvariant().Contains(@"bar") && this.IsRefreshFormula)
                {
                    string[] columnsList = { @"Open", @"High", @"Low", @"Close" };
                    for (int clsIndex = 0; clsIndex < columnsList.Length; ++clsIndex)
                    {
                        RelParams relp = new RelParams();
                        relp.ColumnName = string.Empty;
                        relp.Currency = this.globalCurrency;
                        relp.BaseUnit = this.globalUnit;
                        relp.TimeUnit = string.Empty;
                        relp.ReadFromString(columnlist[rlIndex]);
                        relp.ColumnName = columnsList[clsIndex];
                        RelInfoComplete component = new RelInfoComplete(UnityContainer, relp, relationlist[rlIndex]);                        
                        // Adding the name with a null value registers it for metadata, and
                        // assigning by key leaves a single entry for repeated names.
                        relInfoDictionary[relationlist[rlIndex]] = null;
                        relList.Add(component);
                    }
                }
                else
                {
                    RelParams rParams = new RelParams();
                    rParams.ColumnName = string.Empty;
                    rParams.Currency = this.globalCurrency;
                    rParams.BaseUnit = this.globalUnit;
                    rParams.TimeUnit = string.Empty;
                    rParams.ReadFromString(columnlist[rlIndex]);
                    RelInfoComplete component = new RelInfoComplete(UnityContainer, rParams, relationlist[rlIndex]);
                    relInfoDictionary[relationlist[rlIndex]] = null;
                    relList.Add(component);
                }
            }
            this.ExtendCSStartDateEndDate();
        }

        /// <summary>
        /// Pads CSStartDate and CSEndDate with copies of entry 0, adding one to each list for every
        /// relList entry after the first; three relations give three entries in each. It uses
        /// relList's count, so a bar expansion adds four. A single entry leaves the lists
        /// unchanged.
        /// </summary>
        void ExtendCSStartDateEndDate()
        {
            int relListCount = this.RelationList.Count;
            if (relListCount <= 1)
            {
                return;
            }

            DateTime startDate = this.CSStartDate[0];
            DateTime endDate = this.CSEndDate[0];

            for (int i = 1; i < relListCount; ++i)
            {
                this.CSEndDate.Add(endDate);
                this.CSStartDate.Add(startDate);
            }

        }
        /// <summary>
        /// Rewrites a literal date argument in OriginalFormulaString as a quoted date in
        /// UTC_DATE_FORMAT. Only text with a date-like separator (slash, dash, space, dot or comma)
        /// is touched, so a plain reference such as D4 stays, and TODAY() and LAST forms are
        /// skipped. string.Replace swaps every occurrence of the argument text in the formula.
        /// </summary>
        private void FormatDateFormatInFormula(string paramColToReplace, DateTime replaceDate)
        {
            if (paramColToReplace.Contains(@"/") || paramColToReplace.Contains(@"-") || paramColToReplace.Contains(@" ") || paramColToReplace.Contains(@".") || paramColToReplace.Contains(@","))
            {
                if (!paramColToReplace.ToLower().Contains(@"today()") && !paramColToReplace.ToLower().Contains(@"last"))
                {
                    string lastDateString = string.Format(@"""{0}""", replaceDate.ToString((AddinConstants.UTC_DATE_FORMAT)));
                    OriginalFormulaString = OriginalFormulaString.Replace(paramColToReplace, lastDateString);
                }
            }
        }

        /// <summary>
        /// Parses LIMSR/LIMFX arguments: position 0 is the exec unit, 2 the end date, and 1 either
        /// an integer day offset from the end or a start date. An offset of -30 with a valid end
        /// gives a StartDate 30 days earlier, an XMimStartDate the day before that, and an
        /// XMimEndDate the day after the end. Literal dates are then rewritten, and options from
        /// position 3 are parsed last, so they override everything above.
        /// </summary>
        protected void ParseCommonParametersForLIMSR_LIMFX(string[] paramColl)
        {
            this.ExecUnit = this.GetStringFromXL(paramColl[0]);
            this.ExecUnit = string.IsNullOrEmpty(this.ExecUnit) ? this.DEFAULT_EXECUNIT : this.ExecUnit;
            string cell;
            bool userExDate;
            DateTime? endDate = this.GetFormattedDateTimeFromXL(paramColl[2], out userExDate, out cell);
            this.UseExplicitDate = userExDate;
            this.EndDateRefCell = cell;
            DateTime? startDate = default(DateTime?);
            int? offSet;
            if (endDate.HasValue && !Helper.InvalidDateTime(endDate.Value))
            {
                this.EndDate = endDate.Value;
                this.XMimEndDate = this.EndDate.AddDays(1).ToString(AddinConstants.MIM_DATE_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER);
            }
            else
            {
                this.EndDate = DateTime.MinValue;
                this.XMimEndDate = string.Empty;
            }
            // An integer second argument is read as an offset. On that path no start date is
            // parsed, so startDate stays null and the start argument is never rewritten below.
            offSet = this.GetIntFromXL(paramColl[1]);
            if (offSet.HasValue)
            {
                // Without an end date there is nothing to offset from, so the start is cleared as
                // well.
                if (endDate.HasValue)
                {
                    this.StartDate = endDate.Value.AddDays(offSet.Value);
                    this.XMimStartDate = this.StartDate.AddDays(-1).ToString(AddinConstants.MIM_DATE_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER);
                }
                else
                {
                    this.StartDate = DateTime.MinValue;
                    this.XMimStartDate = string.Empty;
                }
            }
            else
            {
                startDate = this.GetFormattedDateTimeFromXL(paramColl[1], out userExDate, out cell);
                this.UseExplicitDate = userExDate;
                this.StartDateRefCell = cell;
                if (startDate.HasValue && !Helper.InvalidDateTime(startDate.Value))
                {
                    this.StartDate = startDate.Value;
                    this.XMimStartDate = this.StartDate.AddDays(-1).ToString(AddinConstants.MIM_DATE_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER);
                }
                else
                {
                    this.StartDate = DateTime.MinValue;
                    this.XMimStartDate = string.Empty;
                }
            }
            // The end date text is rewritten unless TodayChecked is set.
            if (!this.TodayChecked && endDate.HasValue)
            {
                FormatDateFormatInFormula(paramColl[2], endDate.Value);
            }

            // The start argument keeps its text only when both TodayChecked and RelativeChecked
            // are set; the rewrite itself still skips TODAY() and LAST text.
            if (!this.TodayChecked || !this.RelativeChecked)
            {
                if (startDate.HasValue)
                {
                    FormatDateFormatInFormula(paramColl[1], startDate.Value);
                }
            }
            this.ParseOptionalParameters(paramColl, 3);
        }

        /// <summary>
        /// Fills relList for LIMSR after the shared argument parsing. Every relation and column
        /// must be non-empty, and 'bar' columns expand as in the LIMCS parser. There are no
        /// per-relation date lists to pad here.
        /// </summary>
        private void ParseParametersForLIMSR(string[] paramColl, string[] relationlist, string[] columnlist)
        {
            ParseCommonParametersForLIMSR_LIMFX(paramColl);
            for (int rlIndex = 0; rlIndex < relationlist.Length; ++rlIndex)
            {
                if (string.IsNullOrEmpty(relationlist[rlIndex]) || string.IsNullOrEmpty(columnlist[rlIndex]))
                {
                    throw new ArgumentNullException(@"Relation or column is empty");
                }
                if (columnlist[rlIndex].ToLowerInvariant().Contains(@"bar") && IsRefreshFormula)
                {
                    string[] columnsList = { @"Open", @"High", @"Low", @"Close" };
                    for (int clsIndex = 0; clsIndex < columnsList.Length; ++clsIndex)
                    {
                        RelParams relp = new RelParams();
                        relp.ColumnName = string.Empty;
                        relp.Currency = this.globalCurrency;
                        relp.BaseUnit = this.globalUnit;
                        relp.TimeUnit = string.Empty;
                        relp.ReadFromString(columnlist[rlIndex]);
                        relp.ColumnName = columnsList[clsIndex];
                        RelInfoComplete component = new RelInfoComplete(UnityContainer, relp, relationlist[rlIndex]);
                        relInfoDictionary[relationlist[rlIndex]] = null;
                        relList.Add(component);
                    }
                }
                else
                {
                    RelParams rParams = new RelParams();
                    rParams.ColumnName = string.Empty;
                    rParams.Currency = this.globalCurrency;
                    rParams.BaseUnit = this.globalUnit;
                    rParams.TimeUnit = string.Empty;
                    rParams.ReadFromString(columnlist[rlIndex]);
                    RelInfoComplete component = new RelInfoComplete(UnityContainer, rParams, relationlist[rlIndex]);
                    relInfoDictionary[relationlist[rlIndex]] = null;
                    relList.Add(component);
                }
            }
        }

        /// <summary>
        /// Synchronous metadata fetch. LIMQR and LIMFX need no relation metadata, so the completion
        /// callback fires at once for them. Otherwise the distinct names are batched, each batch is
        /// fetched with GetRelPackSync2, and its result is passed to RelPackCompleteCallback, which
        /// fires completion after the last batch.
        /// </summary>
        public override void BuildMetaDataSync()
        {
            if(this.IsLIMQRFormula || this.IsLIMFXFormula)
            {
                if (this.MetacompleteCallBack != null)
                {
                    this.MetacompleteCallBack(0);
                }
                return;
            }
            // A local set of the distinct dictionary keys, which hides the relList field inside
            // this method.
            HashSet<string> relList = new HashSet<string>(relInfoDictionary.Keys);
            RelInfoRequestData relInfoRequestData = new RelInfoRequestData();
            //set up show in request Data
            relInfoRequestData.ShowUOM = relInfoRequestData.ShowDescription = relInfoRequestData.ShowColumns = relInfoRequestData.ShowColumnDesc = true;
            int baseLength = UnityContainer.Resolve<IRelInfoService>().GetLengthOfURLWOSymbol(relInfoRequestData);
            int count = baseLength;
            int relationsOnTheRequest = 0;
            System.Collections.ArrayList relCountInMetaRequest = new System.Collections.ArrayList(); // collect relations to query index

            //how many relations can attach in a single request without exceed URL limit
            int relationsContrAdded = 0;
            // The first pass finds batch boundaries as running counts. Each name adds its length
            // plus one separator to the URL length. When the URL limit or the per-request relation
            // limit is passed, the boundary is set just before this name and a new batch starts
            // with it. With a limit of two relations, names A, B, C give the boundary 2, and the
            // total 3 is added below, giving batches {A,B} and {C}.
            foreach (string relName in relList)
            {
                count += 1 + relName.Length;
                ++relationsOnTheRequest;
                ++relationsContrAdded;
                //once the URL or relations per request limit exceed, start a new request
                if (count > AddinConstants.MaxURILength || relationsOnTheRequest > AddinConstants.MaxRelationsPerRequest)
                {
                    relCountInMetaRequest.Add(relationsContrAdded - 1);
                    relationsOnTheRequest = 1;
                    count = baseLength + relName.Length;
                }
            }
            //add dividing for the last request
            if (relCountInMetaRequest.Count == 0)
            {
                relCountInMetaRequest.Add(relList.Count);
            }
            else if ((int)relCountInMetaRequest[relCountInMetaRequest.Count - 1] < relList.Count)
            {
                // The total is appended unless the last boundary already equals it, so a trailing
                // partial batch is still sent.
                relCountInMetaRequest.Add(relList.Count);
            }
            // Set before any request is made, so the callback counts down from the full batch
            // total.
            this.NumOfMetaRequest = relCountInMetaRequest.Count;
            ////Send to API
            List<string> relInfoReq = new List<string>();
            int contrInRelationlist = 0;
            int idx = 0;
            // The second pass walks the same unmodified HashSet, whose enumeration order does not
            // change, so the running counts line up with the boundaries found in the first pass.
            foreach (string relName in relList)
            {
                contrInRelationlist+=1;
                relInfoReq.Add(relName);
                // When the running count reaches the current boundary, the collected names go out
                // as one request and the next boundary becomes the current one.
                if(contrInRelationlist == (int)relCountInMetaRequest[idx])
                {
                    var tempRelList = new HashSet<string>(relInfoReq);
                    this.RelPackCompleteCallback(UnityContainer.Resolve<IRelInfoService>().GetRelPackSync2(tempRelList, relInfoRequestData));
                    relInfoReq.Clear();
                    idx = idx + 1;
                }
            }

        }

        /// <summary>
        /// Asynchronous form of the same batching: each batch goes to GetRelPack with
        /// RelPackCompleteCallback as its callback instead of being handled inline. Only LIMQR is
        /// skipped here, so LIMFX names are fetched too.
        /// </summary>
        public override void BuildMetaData()
        {
            if (this.IsLIMQRFormula)
            {
                if (this.MetacompleteCallBack != null)
                {
                    this.MetacompleteCallBack(0);
                }
                return;
            }
            HashSet<string> relList = new HashSet<string>(relInfoDictionary.Keys);
            RelInfoRequestData relInfoRequestData = new RelInfoRequestData();
            //set up show in request Data
            relInfoRequestData.ShowUOM = relInfoRequestData.ShowDescription = relInfoRequestData.ShowColumns = relInfoRequestData.ShowColumnDesc = true;
            int baseLength = UnityContainer.Resolve<IRelInfoService>().GetLengthOfURLWOSymbol(relInfoRequestData);
            int count = baseLength;
            int relationsOnTheRequest = 0;
            System.Collections.ArrayList relCountInMetaRequest = new System.Collections.ArrayList(); // collect relations to query index

            //how many relations can attach in a single request without exceed URL limit
            int relationsContrAdded = 0;
            foreach (string relName in relList)
            {
                count += 1 + relName.Length;
                ++relationsOnTheRequest;
                ++relationsContrAdded;
                //once the URL or relations per request limit exceed, start a new request
                if (count > AddinConstants.MaxURILength || relationsOnTheRequest > AddinConstants.MaxRelationsPerRequest)
                {
                    relCountInMetaRequest.Add(relationsContrAdded - 1);
                    relationsOnTheRequest = 1;
                    count = baseLength + relName.Length;
                }
            }
            //add dividing for the last request
            if (relCountInMetaRequest.Count == 0)
            {
                relCountInMetaRequest.Add(relList.Count);
            }
            else if ((int)relCountInMetaRequest[relCountInMetaRequest.Count - 1] < relList.Count)
            {
                relCountInMetaRequest.Add(relList.Count);
            }
            this.NumOfMetaRequest = relCountInMetaRequest.Count;
            ////Send to API
            List<string> relInfoReq = new List<string>();
            int contrInRelationlist = 0;
            int idx = 0;
            foreach (string relName in relList)
            {
                contrInRelationlist += 1;
                relInfoReq.Add(relName);
                if (contrInRelationlist == (int)relCountInMetaRequest[idx])
                {
                    var tempRelList = new HashSet<string>(relInfoReq);
                    UnityContainer.Resolve<IRelInfoService>().GetRelPack(tempRelList, relInfoRequestData, RelPackCompleteCallback);
                    relInfoReq.Clear();
                    idx = idx+1;
                }
            }
        }

        /// <summary>
        /// Handles one metadata batch. A cancelled refresh disposes the formula cell and returns
        /// before the counter is decremented. A null pack or any per-relation ErrorMsg goes into
        /// errorMessage. Otherwise every relList entry whose name is a key gets the key's current
        /// value, which stays null for names in batches not yet returned and is reassigned when
        /// they arrive.
        /// </summary>
        public void RelPackCompleteCallback(relInfoPack relPack)
        {
            if (Helper.RefreshCancelled)
            {
                this.FormulaCell.Dispose();
                return;
            }
            StringBuilder relinfoErrMsg = new StringBuilder();
            if(relPack == null)
            {
                relinfoErrMsg.AppendLine(@"Unable to get relation metadata from service.");
                relinfoErrMsg.AppendLine(@"Possible reasons - connectivity, service failure");
                Helper.LogError(relinfoErrMsg.ToString());
            }
            if (relPack != null)
            {
                lock (relInfoDictionary)
                {
                    foreach (relInfo info in relPack.RelInfo)
                    {
                        relInfoDictionary[info.name] = info;
                        if (!string.IsNullOrEmpty(info.ErrorMsg))
                        {
                            relinfoErrMsg.AppendLine(info.ErrorMsg);
                        }
                    }
                }
            }
            if (relinfoErrMsg.Length == 0)
            {
                lock (relInfoDictionary)
                {
                    foreach (RelInfoComplete component in this.relList)
                    {
                        if (relInfoDictionary.ContainsKey(component.Name))
                        {
                            component.RelInfo = relInfoDictionary[component.Name];
                        }
                    }
                }
            }
            else
            {
               // Each erroring batch overwrites this text, so it holds the last batch's errors.
               this.errorMessage = relinfoErrMsg.ToString();
            }

            // The decrement is interlocked because the asynchronous GetRelPack callbacks can
            // arrive on different threads. Only the callback that brings the outstanding count to
            // zero or below completes the request, after its own batch is stored.
            if (Interlocked.Decrement(ref this.NumOfMetaRequest) <= 0)
            {
                if (this.MetacompleteCallBack != null)
                {
                    this.MetacompleteCallBack(0);
                }
            }
        }

        /// <summary>
        /// Returns the live relList rather than a copy, so changes made through it affect query
        /// building.
        /// </summary>
        public List<RelInfoComplete> RelationList
        {
            get
            {
                return this.relList;
            }
        }

        /// <summary>
        /// Counts relList entries, so a single relation with a 'bar' column, which makes four
        /// entries, also counts as multiple.
        /// </summary>
        public bool HasMultipleSymbols
        {
            get { return this.relList != null && this.relList.Count > 1; }
        }

        /// <summary>
        /// Parses LIMCS key=value options from startingIndex on. A token without '=' goes through
        /// GetArrayFromXL, and the first element returned is split instead. Anything but exactly
        /// two parts throws. Keys are quote-stripped and lower-cased, values are quote-stripped,
        /// unknown keys are ignored, and later tokens overwrite earlier ones. The time, fill and
        /// unit options of the other parser have no case here.
        /// </summary>
        private void ParseOptionalParametersForCS(string[] paramColl, int startingIndex)
        {
            while (startingIndex < paramColl.Length)
            {
                string[] keyValueArr;
                if (!paramColl[startingIndex].Contains(@"="))
                {
                    var unRefParsedArr = GetArrayFromXL(paramColl[startingIndex], DataRequestBase.commaseperator, -1);
                    if (unRefParsedArr == null || unRefParsedArr.Length == 0 || unRefParsedArr[0] == null)
                    {
                        string msg = @"Optional parameter is empty";
                        Helper.LogError(msg);
                        throw new ArgumentException(msg);
                    }
                    keyValueArr = unRefParsedArr[0].Split(DataRequestBase.equalsseperator);
                }
                else
                {
                    keyValueArr = paramColl[startingIndex].Split(DataRequestBase.equalsseperator);
                }

                if (keyValueArr == null || keyValueArr.Length != 2)
                {
                    throw new ArgumentException(string.Format(@"Excel function optional parameter is invalid, param index: {0}, param value: {1}", startingIndex,paramColl[startingIndex]));
                }
                keyValueArr[0] = Helper.Stripquotes(keyValueArr[0]).ToLower();
                if (keyValueArr != null && keyValueArr.Length == 2)
                {
                    keyValueArr[1] = Helper.Stripquotes(keyValueArr[1]);
                }

                switch (keyValueArr[0])
                {
                    case @"compactplot":
                        {
                            string compactPlotVal = keyValueArr[1];
                            if (!string.IsNullOrEmpty(compactPlotVal) && compactPlotVal.Equals(@"true", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.CompactPlot = true;
                            }
                            else
                            {
                                this.CompactPlot = false;
                            }

                        }
                        break;
                    case @"precision":
                        {
                            int outInt;
                            if (int.TryParse(keyValueArr[1], out outInt))
                            {
                                this.Precision = outInt;
                            }
                        }
                        break;
                    // Expects 'N Unit' with one space, e.g. '2 Weeks'; a non-numeric N is stored
                    // as 0.
                    case @"period":
                        {
                            string[] temArr = keyValueArr[1].Split(new char[] { ' ' });
                            if (temArr.Length == 2)
                            {
                                int periodourInt;
                                int.TryParse(temArr[0], out periodourInt);
                                this.CSRelativeTimeValue = periodourInt;
                                this.CSRelativeTimeUnit = temArr[1];
                            }
                        }
                        break;
                    case @"contracts":
                        {
                            this.CSLimitContracts = true;
                            int contractsOutInt;
                            if (int.TryParse(keyValueArr[1], out contractsOutInt))
                            {
                                this.CSContractsValue = contractsOutInt;
                            }
                        }
                        break;
                    case @"relative":
                        {
                            //this looks redundant. But If they puts "relative" here. It makes sense to mark it as true. 
                            bool relOutBool;
                            // Text that is not a boolean leaves the flag as it was.
                            if (bool.TryParse(keyValueArr[1], out relOutBool))
                            {
                                this.CSRelativeChecked = relOutBool;
                            }
                        }
                        break;
                    case @"sort":
                        {
                            var sortVal = keyValueArr[1];
                            // Empty text or 'descend' in any case gives descending; any other text
                            // gives ascending.
                            this.SortOrder = string.IsNullOrEmpty(sortVal) || sortVal.ToLower() == @"descend" ? XlSortOrder.xlDescending : XlSortOrder.xlAscending;
                            this.SortOrderSpecified = true;
                        }
                        break;
                    case @"print_opt":
                        {
                            this.PrintOpt = keyValueArr[1];
                            if (this.PrintOpt != null && this.PrintOpt.ToLower() == @"autofit")
                            {
                                this.IsAutoFit = true;
                            }
                            if (this.PrintOpt != null && this.PrintOpt.ToLower() == @"noformat")
                            {
                                this.ApplyFormat = false;
                            }
                        }
                        break;
                    case @"plot":
                        {
                            var plotVal = keyValueArr[1];
                            if (string.IsNullOrEmpty(plotVal) || !plotVal.Equals(@"horizontal", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.HorizontalPlot = false;
                            }
                            else
                            {
                                this.HorizontalPlot = true;
                            }
                        }
                        break;
                    case @"loc":
                        {
                            // Expects 'row/column' integers such as '2/3'. int.Parse throws on
                            // anything else, and a value without '/' fails on the missing second
                            // part.
                            var offset = keyValueArr[1];
                            if (!string.IsNullOrEmpty(offset))
                            {
                                var offsetArr = offset.Split(new char[] { '/' });
                                this.OutputOffRow = int.Parse(offsetArr[0]);
                                this.OutputOffCol = int.Parse(offsetArr[1]);
                                this.OffsetSpecified = true;
                            }
                        }
                        break;
                    case @"ref_opt":
                        {
                            // 'clear' in any case sets ClearSheet; any other non-empty text is
                            // kept in ClearSheetCellStr with ClearSheetCellSpecified set.
                            string refOptVal = keyValueArr[1];
                            if (!string.IsNullOrEmpty(refOptVal))
                            {
                                if (refOptVal.Equals(@"clear", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.ClearSheet = true;
                                }
                                else
                                {
                                    this.ClearSheetCellSpecified = true;
                                    this.ClearSheetCellStr = refOptVal;
                                }
                            }
                        }
                        break;
                    case @"hdr":
                        {
                            var hdrVal = keyValueArr[1];
                            if (!string.IsNullOrEmpty(hdrVal) && hdrVal.Equals(@"hide", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.ShowHeader = false;
                            }
                        }
                        break;
                    case @"sort_contracts":
                        {
                            var sortContractsStr = keyValueArr[1];
                            if (!string.IsNullOrEmpty(sortContractsStr) && sortContractsStr.Equals("descend", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.CSSortContractsDescending = true;
                            }
                        }
                        break;
                    case @"use_opt":
                        {
                            // Only last_date or next_date, in any case, turns weekend fill on;
                            // other values leave the current setting.
                            var useOptStr = keyValueArr[1];
                            if (!string.IsNullOrEmpty(useOptStr))
                            {
                                if (useOptStr.Equals("last_date", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.CSFillWeekend = true;
                                    this.SelectedFillWeekendValue = "last_date";

                                }
                                if (useOptStr.Equals("next_date", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.CSFillWeekend = true;
                                    this.SelectedFillWeekendValue = "next_date";

                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                ++startingIndex;
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue, midnight, when the text does not parse, because TryParse
        /// leaves that default in its out value. GetEndTimeStr then writes such an end time as
        /// 11:59 PM.
        /// </summary>
        private DateTime ParseTimeFromStr(string timeStr)
        {
            DateTime resultTime;
            DateTime.TryParse(timeStr, out resultTime);
            return resultTime;
        }

        /// <summary>
        /// Parses LIMSR, LIMFX and LIMQR options the same way as the LIMCS parser, but malformed
        /// tokens are rejected only for non-LIMQR formulas. For LIMQR, a single-part token whose
        /// text matches no key falls to the default case. After the loop, HourEnding or
        /// DateHourCross forces SeperateDateTime on.
        /// </summary>
        protected void ParseOptionalParameters(string[] paramColl, int startingIndex)
        {
            while (startingIndex < paramColl.Length)
            {
                string[] keyValueArr;
                if (!paramColl[startingIndex].Contains(@"="))
                {
                    var unRefParsedArr = GetArrayFromXL(paramColl[startingIndex], DataRequestBase.commaseperator, -1);
                    if (unRefParsedArr == null || unRefParsedArr.Length == 0 || unRefParsedArr[0] == null)
                    {
                        string msg = @"Optional parameter is empty";
                        Helper.LogError(msg);
                        throw new ArgumentException(msg);
                    }
                    keyValueArr = unRefParsedArr[0].Split(DataRequestBase.equalsseperator);
                }
                else
                {
                    keyValueArr = paramColl[startingIndex].Split(DataRequestBase.equalsseperator);
                }

                if (keyValueArr == null || keyValueArr.Length != 2)
                {
                    if (!this.IsLIMQRFormula)
                        throw new ArgumentException(string.Format(@"Excel function optional parameter is invalid, param index: {0}, param value: {1}", startingIndex, paramColl[startingIndex]));
                }
                keyValueArr[0] = Helper.Stripquotes(keyValueArr[0]).ToLower();
                if (keyValueArr != null && keyValueArr.Length == 2)
                {
                    keyValueArr[1] = Helper.Stripquotes(keyValueArr[1]);
                }

                switch (keyValueArr[0])
                {
                    case @"starttime":
                        {
                            this.StartTime = this.ParseTimeFromStr(keyValueArr[1]);
                            this.AllDaySpecified = false;
                        }
                        break;
                    case @"endtime":
                        {
                            this.EndTime = this.ParseTimeFromStr(keyValueArr[1]);
                            this.AllDaySpecified = false;
                        }
                        break;
                    case @"use24houravg":
                        {
                            var twentyFourHourAveragedStr = keyValueArr[1];
                            // Only the exact lower-case text 'false' switches averaging off, and
                            // only ResetSettings switches it back on.
                            if (!string.IsNullOrEmpty(twentyFourHourAveragedStr) && twentyFourHourAveragedStr.Equals(@"false"))
                            {
                                this.TwentyFourHourAverage = false;
                            }
                        }
                        break;
                    case @"precision":
                        {
                            int precisionOutInt;
                            if (int.TryParse(keyValueArr[1], out precisionOutInt))
                            {
                                this.Precision = precisionOutInt;
                            }
                        }
                        break;
                    case @"exec_unit":
                        {
                            this.ExecUnit = keyValueArr[1];
                        }
                        break;
                    case @"period":
                        {
                            // Any value starting with 'All Data' sets that unit and leaves the
                            // count alone. Otherwise 'N Unit' sets the unit, and sets the count
                            // only when N is an integer.
                            if (keyValueArr[1].Equals(@"All Data", StringComparison.CurrentCultureIgnoreCase) || keyValueArr[1].StartsWith("All Data"))
                            {
                                this.RelativeTimeUnit = @"All Data";//This would not be good if user changed the period or unit in 'BELDALORRelPicker'
                            }
                            else
                            {
                                string[] temArr = keyValueArr[1].Split(new char[] { ' ' });
                                if (temArr.Length == 2)
                                {
                                    int oftionValue;
                                    if (int.TryParse(temArr[0], out oftionValue))
                                    {
                                        this.RelativeTimeValue = oftionValue;
                                    }
                                    this.RelativeTimeUnit = temArr[1];
                                }
                            }
                        }
                        break;
                    case @"relative":
                        {
                            bool relOutBool = false;
                            // Unlike the LIMCS parser, a non-boolean value sets the flag to false,
                            // the TryParse default.
                            bool.TryParse(keyValueArr[1], out relOutBool);
                            this.RelativeChecked = relOutBool;
                        }
                        break;
                    case @"print_opt":
                        {
                            this.PrintOpt = keyValueArr[1];
                            if (this.PrintOpt != null && this.PrintOpt.ToLower() == @"autofit")
                            {
                                this.IsAutoFit = true;
                            }
                            if (this.PrintOpt != null && this.PrintOpt.ToLower() == @"noformat")
                            {
                                this.ApplyFormat = false;
                            }
                        }
                        break;
                    case @"fill_opt":
                        {
                            // Any other value, e.g. 'Fill Forward', clears both skip flags, so the
                            // builder sends a missingdatananfill line.
                            this.FillOpt = keyValueArr[1];
                            if (this.FillOpt != null && this.FillOpt.Equals(@"skip_all_nan", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.SkipAllNaN = true;
                                this.SkipAnyNaN = false;
                            }
                            else if (this.FillOpt != null && this.FillOpt.Equals(@"skip_any_nan", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.SkipAllNaN = false;
                                this.SkipAnyNaN = true;
                            }
                            else
                            {
                                this.SkipAllNaN = false;
                                this.SkipAnyNaN = false;
                            }
                        }
                        break;
                    case @"trading_pattern":
                        {
                            int daysPerWeek;
                            if (int.TryParse(keyValueArr[1], out daysPerWeek))
                            {
                                // Only 5 or 7 days per week are accepted; any other number, or a
                                // non-number, throws ArgumentException.
                                if (daysPerWeek == 5 || daysPerWeek == 7)
                                {
                                    this.ForceTP = true;
                                    this.NumOfDaysPerWeek = daysPerWeek;
                                }
                                else
                                {
                                    throw new ArgumentException(@"Excel function force Trading value is invalid");
                                }
                            }
                            else
                            {
                                throw new ArgumentException(@"Excel function force Trading value is invalid");
                            }

                        }
                        break;
                    case @"summary":
                        {
                            bool outboolVal;
                            // An unparsable value leaves outboolVal false, which turns summary
                            // statistics off.
                            bool.TryParse(keyValueArr[1], out outboolVal);
                            this.EnableSummaryStats = outboolVal;
                        }
                        break;
                    case @"sort":
                        {
                            var sortVal = keyValueArr[1];
                            this.SortOrder = string.IsNullOrEmpty(sortVal) || sortVal.ToLower() == @"descend" ? XlSortOrder.xlDescending : XlSortOrder.xlAscending;
                            this.SortOrderSpecified = true;
                        }
                        break;
                    case @"plot":
                        {
                            var plotVal = keyValueArr[1];
                            if (string.IsNullOrEmpty(plotVal) || !plotVal.Equals(@"horizontal", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.HorizontalPlot = false;
                            }
                            else
                            {
                                this.HorizontalPlot = true;
                            }
                        }
                        break;
                    case @"compactplot":
                        {
                            string compactPlotVal = keyValueArr[1];
                            if (!string.IsNullOrEmpty(compactPlotVal) && compactPlotVal.Equals(@"true", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.CompactPlot = true;
                            }
                            else
                            {
                                this.CompactPlot = false;
                            }

                        }
                        break;
                    case @"fill_sparse":
                        {
                            var fillSparseVal = keyValueArr[1];
                            // Only 'false' in any case turns sparse filling off; any other value,
                            // even empty, turns it on again.
                            if (!string.IsNullOrEmpty(fillSparseVal) && fillSparseVal.Equals(@"false", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.FillSparseData = false;
                            }
                            else
                            {
                                this.FillSparseData = true;
                            }
                        }
                        break;
                    case @"loc":
                        {
                            var offset = keyValueArr[1];
                            if (!string.IsNullOrEmpty(offset))
                            {
                                var offsetArr = offset.Split(new char[] { '/' });
                                this.OutputOffRow = int.Parse(offsetArr[0]);
                                this.OutputOffCol = int.Parse(offsetArr[1]);
                                this.OffsetSpecified = true;
                            }
                        }
                        break;
                    case @"curr_uom":
                        {
                            // Expects 'currency/unit' and rejects a null result from
                            // GetArrayFromString. The pair is copied into the relations created
                            // after option parsing.
                            var uomArr = GetArrayFromString(keyValueArr[1], new char[] { '/' }, 2);
                            if (uomArr == null)
                            {
                                throw new ArgumentException(@"Excel function UOM is invalid");
                            }
                            else
                            {
                                this.globalCurrency = uomArr[0];
                                this.globalUnit = uomArr[1];
                            }
                        }
                        break;
                    case @"dt_opt":
                        {
                            var dateOptVal = keyValueArr[1];
                            if (!string.IsNullOrEmpty(dateOptVal))
                            {
                                // Each dt_opt token sets one flag, matched without regard to case.
                                // Several dt_opt tokens combine, and unknown values are ignored.
                                if (dateOptVal.Equals(@"skip wknd", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.SkipWeekends = true;
                                }
                                else if (dateOptVal.Equals(@"hide", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.HideDateTime = true;
                                }
                                else if (dateOptVal.Equals(@"separate", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.SeperateDateTime = true;
                                }
                                else if (dateOptVal.Equals(@"HE", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.HourEnding = true;
                                }
                                else if (dateOptVal.Equals(@"DateHourCross", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.DateHourCross = true;
                                }
                                else if (dateOptVal.Equals(@"seabydt", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.SeasonalAnalysis = true;
                                }
                            }
                        }
                        break;
                    case @"ref_opt":
                        {
                            string refOptVal = keyValueArr[1];
                            if (!string.IsNullOrEmpty(refOptVal))
                            {
                                if (refOptVal.Equals(@"clear", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.ClearSheet = true;
                                }
                                else
                                {
                                    this.ClearSheetCellSpecified = true;
                                    this.ClearSheetCellStr = refOptVal;
                                }
                            }
                        }
                        break;
                    case @"hdr":
                        {
                            var hdrVal = keyValueArr[1];
                            if (!string.IsNullOrEmpty(hdrVal) && hdrVal.Equals(@"hide", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.ShowHeader = false;
                            }
                        }
                        break;
                    case @"let_stmnt":
                        {
                            var letStmtVal = keyValueArr[1];
                            if (!string.IsNullOrEmpty(letStmtVal) && letStmtVal.Equals(@"hide", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.ShowLetStmt = false;
                            }
                        }
                        break;
                    case @"snl_opt":
                        {
                            var reverSnlVal = keyValueArr[1];
                            if (!string.IsNullOrEmpty(reverSnlVal) && reverSnlVal.Equals(@"reverse", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.ReverseSeasonal = true;
                            }
                        }
                        break;
                    case @"refresh_opt":
                        {
                            string refreshValue = keyValueArr[1];
                            if (!string.IsNullOrEmpty(refreshValue) && refreshValue.Equals(@"today", StringComparison.CurrentCultureIgnoreCase))
                            {
                                this.RefreshTodayOnlySpecified = true;
                            }
                        }
                        break;
                    default:
                        break;
                }
                ++startingIndex;
            }
            if (this.HourEnding || this.DateHourCross)
            {
                this.SeperateDateTime = true;
            }
        }

        /// <summary>
        /// Defaults applied at the start of every ParseFunction call; several come from
        /// UserSettingsViewModel constants. The method is virtual, so a subclass can add its own
        /// defaults. The fill default skip_all_nan comes with SkipAllNaN set, so no missing-data
        /// fill line is written unless fill_opt changes it.
        /// </summary>
        protected virtual void ResetSettings()
        {
            this.SkipWeekends = false;
            this.FillSparseData = true;
            this.FillOpt = @"skip_all_nan";
            this.SkipAllNaN = true;
            this.SkipAnyNaN = false;
            this.ForceTP = UserSettingsViewModel.FORCETPBOOLDEFAULT;
            this.NumOfDaysPerWeek = UserSettingsViewModel.NUMOFDAYSPERWEEKDEFAULT;
            this.EnableSummaryStats = UserSettingsViewModel.SUMMARYDEFAULT;
            this.SortOrder = XlSortOrder.xlDescending;
            this.SortOrderSpecified = false;
            this.HorizontalPlot = UserSettingsViewModel.HORIZONTALPLOTDEFAULT;
            this.CompactPlot = false;
            this.globalCurrency = string.Empty;
            this.globalUnit = string.Empty;
            this.HideDateTime = UserSettingsViewModel.HIDEDTDEFAULT;
            this.SeperateDateTime = UserSettingsViewModel.SEPARATEDTDEFAULT;
            this.HourEnding = false;
            this.DateHourCross = false;
            this.RelativeChecked = false;
            this.TodayChecked = false;
            this.RelativeTimeValue = 1;
            this.RelativeTimeUnit = @"Years";
            this.SeasonalAnalysis = false;
            this.CSLastCurveChecked = false;
            this.CSTodayChecked = false;
            this.CSRelativeChecked = false;
            this.CSRelativeTimeValue = 1;
            this.CSRelativeTimeUnit = @"Weeks";
            this.RelativeDays = 0;
            this.CSLastTransactionDate = DateTime.MinValue;
            this.CSSortContractsDescending = false;
            this.CSFillWeekend = false;
            this.SelectedFillWeekendValue = "last_date";
            this.ExecUnit = string.Empty;
            this.ShowHeader = true;
            this.ClearSheet = false;
            this.ClearSheetCellSpecified = false;
            this.ClearSheetCellStr = string.Empty;
            this.ShowLetStmt = true;
            this.PrintOpt = @"default";
            this.UseExplicitDate = true;
            this.StartDateRefCell = string.Empty;
            this.EndDateRefCell = string.Empty;
            this.ApplyFormat = true;
            this.AllDaySpecified = true;
            this.TwentyFourHourAverage = true;
            // Both times start at midnight today, and while AllDaySpecified is true they are left
            // out of the WHEN clause.
            this.StartTime = this.EndTime = DateTime.Today;
        }

        /// <summary>
        /// Resolves a date argument. Text in double quotes is parsed as a literal and counts as
        /// explicit. Other text is unquoted and tried as a range on the workbook's sheets and
        /// names. If a range is found, its displayed text is parsed, its reference is returned
        /// through cellRef, and the date is not explicit. If not, the text itself is parsed, which
        /// covers forms like TODAY()-7. The range and names wrappers are disposed after use.
        /// </summary>
        private DateTime? GetFormattedDateTimeFromXL(string str, out bool useExplicitDate, out string cellRef)
        {
            useExplicitDate = true;
            cellRef = string.Empty;
            string filteredStr = str;
            if (Helper.StartsWithDoubleQuotes(str))
            {
                filteredStr = Helper.Stripquotes(str);
                return this.GetDateTimeFromString(filteredStr);
            }
            filteredStr = Helper.Stripquotes(str);
            NetOffice.ExcelApi.Names names = this.Workbook.GetNames();
            NetOffice.ExcelApi.Range range = Helper.GetRange(filteredStr, this.Worksheets, this.CurrentSheet, names);
            if (range != null)
            {
                useExplicitDate = false;
                cellRef = filteredStr;
                filteredStr = range.GetText();
                range.Dispose();
            }
            names.Dispose();
            return this.GetDateTimeFromString(filteredStr);
        }

        /// <summary>
        /// Parses with CURRENT_CULTURE_FORMATPROVIDER first and only falls back to TODAY() and LAST
        /// forms when that fails. The fallbacks also set the today, relative and last flags for the
        /// formula kind, and RelativeDays. Whatever date results, Helper.InvalidDateTime decides
        /// whether null is returned.
        /// </summary>
        private DateTime? GetDateTimeFromString(string filteredStr)
        {
            if (filteredStr == null)
            {
                return null;
            }
            filteredStr = filteredStr.Trim();
            DateTime resultDate;
            if (!DateTime.TryParse(filteredStr, AddinConstants.CURRENT_CULTURE_FORMATPROVIDER, AddinConstants.CommonDatetimestyle, out resultDate))
            {
                if (filteredStr.ToUpper().IndexOf(@"TODAY()") >= 0)
                {
                    int signIndex;
                    // With '+', the offset is read from the last '+' and TodayChecked is not set;
                    // otherwise TodayChecked is set and the last '-' is used. Remove cuts the text
                    // so it starts at the sign: 'TODAY()-30' becomes '-30', giving RelativeDays
                    // -30 and, through CalculateRelativeValue, today minus one month.
                    if (filteredStr.Contains(@"+"))
                    {
                        signIndex = filteredStr.LastIndexOf(@"+");
                    }
                    else
                    {
                        if (this.IsLIMSRFormula || this.IsLIMFXFormula)
                        {
                            this.TodayChecked = true;
                        }
                        else
                        {
                            this.CSTodayChecked = true;
                        }
                        signIndex = filteredStr.LastIndexOf(@"-");
                    }
                    if (signIndex >= 0)
                    {
                        if (this.IsLIMSRFormula || this.IsLIMFXFormula)
                        {
                            this.RelativeChecked = true;
                        }
                        else
                        {
                            this.CSRelativeChecked = true;
                        }
                        filteredStr = filteredStr.Remove(0, signIndex);
                        int days;
                        if (int.TryParse(filteredStr, out days))
                        {
                            this.RelativeDays = days;
                            resultDate = this.CalculateRelativeValue(days, DateTime.Today, true);
                        }
                    }
                    else
                    {
                        // A plain TODAY() resolves to today and sets no relative flag.
                        resultDate = DateTime.Today;
                    }
                }
                else if (filteredStr.ToUpper().IndexOf(@"LAST") >= 0)
                {
                    // LAST sets the last-curve flag. With an offset, the value comes from
                    // CalculateRelativeValue with calculateStartDate false, which returns
                    // DateTime.MinValue. The real dates are filled from metadata later by
                    // AdjustCSStartEndDatesAfterGetMetaData.
                    this.CSLastCurveChecked = true;
                    int signIndex = filteredStr.LastIndexOf(@"-");
                    if (signIndex >= 0)
                    {
                        this.CSRelativeChecked = true;
                        filteredStr = filteredStr.Remove(0, signIndex);
                        int days;
                        if (int.TryParse(filteredStr, out days))
                        {
                            this.RelativeDays = days;
                            resultDate = this.CalculateRelativeValue(days, this.CSLastTransactionDate, false);
                        }
                    }
                    else
                    {
                        resultDate = this.CSLastTransactionDate;
                    }
                }
            }
            if (Helper.InvalidDateTime(resultDate))
            {
                return null;
            }
            return resultDate;
        }

        /// <summary>
        /// Describes a signed day offset with the largest unit that divides it evenly, trying 365,
        /// 30 and 7 in that order. So -365 is -1 Years, -60 is -2 Months, -14 is -2 Weeks, -10 is
        /// -10 Days, and 0 is 0 Years. When calculateStartDate is true, the start moves by calendar
        /// years or months for the first two units, so -60 gives AddMonths(-2), not 60 days; weeks
        /// and days move by days. Otherwise DateTime.MinValue is returned.
        /// </summary>
        private DateTime CalculateRelativeValue(int days, DateTime endDate, bool calculateStartDate)
        {
            DateTime startDate = DateTime.MinValue;
            int timeValue;
            string timeUnit;
            if (days % 365 == 0)
            {
                timeValue = days / 365;
                timeUnit = @"Years";
                if (calculateStartDate)
                {
                    startDate = endDate.AddYears(timeValue);
                }
            }
            else if (days % 30 == 0)
            {
                timeValue = days / 30;
                timeUnit = @"Months";
                if (calculateStartDate)
                {
                    startDate = endDate.AddMonths(timeValue);
                }
            }
            else if (days % 7 == 0)
            {
                timeValue = days / 7;
                timeUnit = @"Weeks";
                if (calculateStartDate)
                {
                    startDate = endDate.AddDays(days);
                }
            }
            else
            {
                timeValue = days;
                timeUnit = @"Days";
                if (calculateStartDate)
                {
                    startDate = endDate.AddDays(days);
                }
            }
            if (this.IsLIMSRFormula || this.IsLIMFXFormula)
            {
                this.RelativeTimeValue = timeValue;
                this.RelativeTimeUnit = timeUnit;
            }
            if (this.IsLIMCSFormula)
            {
                this.CSRelativeTimeValue = timeValue;
                this.CSRelativeTimeUnit = timeUnit;
            }
            return startDate;
        }

        /// <summary>
        /// Dispatches to the builder for the formula kind; any other kind, LIMFX included, gets an
        /// empty string from this method.
        /// </summary>
        public override string BuildQueryString()
        {
            if (this.IsLIMSRFormula)
            {
                return this.BuildQueryStringForLIMSR_LIMFX();
            }
            if (this.IsLIMCSFormula)
            {
                return this.BuildQueryStringForLIMCS();
            }
            if (this.IsLIMQRFormula)
            {
                return this.BuildQueryStringForLIMQR();
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the LIMQR request from the user's own query text. Characters outside
        /// tab-to-carriage-return and printable ASCII are dropped first, such as a non-breaking
        /// space or a curly quote. Option lines are replaced where the query has them or prepended
        /// where it does not, so lines prepended later end up above earlier ones. The scale
        /// attribute comes from the query's own %exec.precision line, not from the Precision
        /// property.
        /// </summary>
        private string BuildQueryStringForLIMQR()
        {
            StringBuilder queryBuilder = new StringBuilder();
            this.QueryString = Regex.Replace(this.QueryString, @"[^\x09-\x0D\x20-\x7E]", "");
            queryBuilder.AppendLine(this.QueryString);
            // With an empty ExecUnit, the reset value for LIMQR, this leaves the query's units
            // line untouched.
            this.ReplaceAddOptionInQuery_ExecUnit(queryBuilder, this.ExecUnit);
            if (!this.SkipAllNaN && !this.SkipAnyNaN)
            {
                this.ReplaceAddOptionInQuery_FillNaNOpt(queryBuilder, this.FillOpt.Replace(' ', '_'));
                queryBuilder.AppendLine();
            }
            // Prepended without a pattern check, unlike the options around it.
            queryBuilder.Insert(0, "%exec.dayofweek: NO\r\n");
            if (!this.EnableSummaryStats)
            {
                this.ReplaceAddOptionInQuery_Summary(queryBuilder, @"NO");
            }
            queryBuilder.Insert(0, "%exec.title: Report\r\n");
            this.HandleSortOrderForLIMQR(queryBuilder);
            if (this.ForceTP)
            {
                this.ReplaceAddOptionInQuery_ForceTrading(queryBuilder, this.ForceTP ? @"YES" : @"NO");
                this.ReplaceAddOptionInQuery_NumDaysPerWeekPattern(queryBuilder, this.NumOfDaysPerWeek.ToString());
            }
            string precisionStr = this.GetOptionValue_InQuery(queryBuilder, @"%exec.precision: ", this.PrecisionPattern);
            int precisionValue;
            StringBuilder requestBuilder = new StringBuilder();
            // Without a parsable precision value, the wrapper carries no scale attribute.
            if (string.IsNullOrEmpty(precisionStr) || !int.TryParse(precisionStr, out precisionValue))
            {
                requestBuilder.Append(@"<DataRequest>" + @"<Query>" + @"<Text>");
            }
            else
            {
                requestBuilder.Append(@"<DataRequest scale=""" + precisionStr + @""">" + @"<Query>" + @"<Text>");
            }
            requestBuilder.Append(queryBuilder.ToString());
            requestBuilder.Append(@"</Text>" + @"</Query>" + @"</DataRequest>");
            return requestBuilder.ToString();
        }

        /// <summary>
        /// Reconciles the sort order between formula and query. A sortascending value of NO in any
        /// case counts as NO; any other value, or no line at all, counts as YES. A sort option in
        /// the formula wins and is written into the query only when it differs, e.g. a query 'no'
        /// with sort=ascend becomes '%exec.sortascending: YES'. Without a sort option, SortOrder is
        /// taken from the query.
        /// </summary>
        private void HandleSortOrderForLIMQR(StringBuilder queryBuilder)
        {
            if (queryBuilder == null || queryBuilder.Length == 0)
            {
                return;
            }
            string sortAscendingVal = this.GetOptionValue_InQuery(queryBuilder, @"%exec.sortascending: ", this.SortAscendingPattern);
            if (!string.IsNullOrEmpty(sortAscendingVal) && sortAscendingVal.ToUpper() == @"NO")
            {
                sortAscendingVal = @"NO";
            }
            else
            {
                sortAscendingVal = @"YES";
            }
            if (this.SortOrderSpecified)
            {
                string requestedVal = this.SortOrder == XlSortOrder.xlAscending ? @"YES" : @"NO";
                if (string.Compare(sortAscendingVal, requestedVal, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    this.ReplaceAddOptionInQuery_SortAscending(queryBuilder, requestedVal);
                }
            }
            else
            {
                this.SortOrder = sortAscendingVal == @"YES" ? XlSortOrder.xlAscending : XlSortOrder.xlDescending;
            }
        }

        /// <summary>
        /// Splits text like '2 Hour' on whitespace into 2 and 'Hours', adding a trailing s when
        /// missing, and takes the unit from AddinConstants.EXECUNITS when it is listed there. The
        /// defaults 1 and Days stay when the text does not split into exactly two parts, e.g. when
        /// extra spaces create empty parts. An unlisted unit keeps Days, while a numeric count is
        /// still used.
        /// </summary>
        public static void ParseExecUnit(string unitStr, out int number, out string unit)
        {
            number = 1;
            unit = @"Days";
            string[] unitParts = unitStr.Trim().Split(new char[0]);
            if (unitParts.Length == 2)
            {
                int parsedNumber;
                if (int.TryParse(unitParts[0], out parsedNumber))
                {
                    number = parsedNumber;
                }
                if (!unitParts[1].EndsWith(@"s"))
                {
                    unitParts[1] += @"s";
                }
                int unitIndex = AddinConstants.EXECUNITS.IndexOf(unitParts[1]);
                if (unitIndex != -1)
                {
                    unit = AddinConstants.EXECUNITS[unitIndex];
                }
            }
        }

        /// <summary>
        /// Each wrapper pairs an option label, written with a single space after the colon, with
        /// its matching pattern from the fields above.
        /// </summary>
        private void ReplaceAddOptionInQuery_ExecUnit(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.units: ", newValue, ExecUnitPattern);
        }

        private void ReplaceAddOptionInQuery_FillNaNOpt(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.missingdatananfill: ", newValue, FillNaNOptPattern);
        }

        private void ReplaceAddOptionInQuery_ForceTrading(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.force.trading.pattern: ", newValue, ForceTradingPatttern);
        }

        private void ReplaceAddOptionInQuery_CountPattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.count: ", newValue, CountPattern);
        }

        private void ReplaceAddOptionInQuery_AveragePattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.average: ", newValue, AveragePattern);
        }

        private void ReplaceAddOptionInQuery_StdDevPattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.stddev: ", newValue, StdDevPattern);
        }

        private void ReplaceAddOptionInQuery_HighestPattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.highest: ", newValue, HighestPattern);
        }

        private void ReplaceAddOptionInQuery_LowestPattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.lowest: ", newValue, LowestPattern);
        }

        private void ReplaceAddOptionInQuery_AveragePosPattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.averagepos: ", newValue, AveragePosPattern);
        }

        private void ReplaceAddOptionInQuery_AverageNegPattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.averageneg: ", newValue, AverageNegPattern);
        }

        private void ReplaceAddOptionInQuery_PercentPosPattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.percentpos: ", newValue, PercentPosPattern);
        }

        private void ReplaceAddOptionInQuery_PercentNegPattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.percentneg: ", newValue, PercentNegPattern);
        }

        private void ReplaceAddOptionInQuery_ZStatPattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.zstat: ", newValue, ZStatPattern);
        }

        private void ReplaceAddOptionInQuery_VariancePattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.variance: ", newValue, VariancePattern);
        }

        private void ReplaceAddOptionInQuery_SortAscending(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.sortascending: ", newValue, SortAscendingPattern);
        }

        private void ReplaceAddOptionInQuery_NumDaysPerWeekPattern(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery(origStr, @"%exec.num_days_per_week: ", newValue, NumDaysPerWeekPattern);
        }

        /// <summary>
        /// Writes the same value into all eleven summary statistic options.
        /// </summary>
        private void ReplaceAddOptionInQuery_Summary(StringBuilder origStr, string newValue)
        {
            ReplaceAddOptionInQuery_CountPattern(origStr, newValue);
            ReplaceAddOptionInQuery_AveragePattern(origStr, newValue);
            ReplaceAddOptionInQuery_StdDevPattern(origStr, newValue);
            ReplaceAddOptionInQuery_HighestPattern(origStr, newValue);
            ReplaceAddOptionInQuery_LowestPattern(origStr, newValue);
            ReplaceAddOptionInQuery_AveragePosPattern(origStr, newValue);
            ReplaceAddOptionInQuery_AverageNegPattern(origStr, newValue);
            ReplaceAddOptionInQuery_PercentPosPattern(origStr, newValue);
            ReplaceAddOptionInQuery_PercentNegPattern(origStr, newValue);
            ReplaceAddOptionInQuery_ZStatPattern(origStr, newValue);
            ReplaceAddOptionInQuery_VariancePattern(origStr, newValue);
        }

        /// <summary>
        /// Sets one option in the query text; an empty value changes nothing. The first match of
        /// the pattern, found without regard to case, is taken, and every occurrence of that exact
        /// text is replaced by label plus value, e.g. '%exec.units : 5 Minutes' becomes
        /// '%exec.units: 1 Days'. Without a match, the option is prepended as its own line ending
        /// in CRLF.
        /// </summary>
        private void ReplaceAddOptionInQuery(StringBuilder origStr, string label, string newValue, string RegexPattern)
        {
            if (origStr == null || string.IsNullOrEmpty(origStr.ToString()) || string.IsNullOrEmpty(newValue))
            {
                return;
            }
            Regex optionRegex = new Regex(RegexPattern, RegexOptions.IgnoreCase);
            Match optionMatch = optionRegex.Match(origStr.ToString());
            string newOption = label + newValue;
            if (optionMatch.Groups.Count > 0 && !string.IsNullOrEmpty(optionMatch.Groups[0].Value))
            {
                string existingOption = optionMatch.Groups[0].Value;
                origStr.Replace(existingOption, newOption);
                return;
            }
            origStr.Insert(0, newOption + "\r\n");
        }

        /// <summary>
        /// Returns the value of the first matching option line, or empty when none matches. The
        /// label is removed by exact text, so a clean value comes back only when the query spells
        /// it the same way; '%exec.precision: 4' gives '4'.
        /// </summary>
        private string GetOptionValue_InQuery(StringBuilder origStr, string label, string RegexPattern)
        {
            if (origStr == null || string.IsNullOrEmpty(origStr.ToString()))
            {
                return string.Empty;
            }
            Regex optionRegex = new Regex(RegexPattern, RegexOptions.IgnoreCase);
            Match optionMatch = optionRegex.Match(origStr.ToString());
            if (optionMatch.Groups.Count > 0 && !string.IsNullOrEmpty(optionMatch.Groups[0].Value))
            {
                string optionValue = optionMatch.Groups[0].Value;
                if (!string.IsNullOrEmpty(optionValue))
                {
                    optionValue = optionValue.Replace(label, "").Trim();
                }
                return optionValue;
            }
            return string.Empty;
        }
    }
}
