/*
 * Builds a JavaScript formula script for the selected curve rows, posts it to the formulas
 * endpoint and parses the CSV reply into the shared MpCurveResult. Query drives the flow:
 * CreateJs4Curve produces the script, GetFwdCurve sends it, and ParseResults maps the returned
 * columns back onto each row of GrossSymbols. Script building and parsing both walk GrossSymbols
 * in the same order and treat meta-column rows the same way, so the result columns line up with
 * the rows. GetDateStr and GetDateScript work as a pair, one computing the curve date for each
 * date index and the other writing it as a script variable.
 */
using System;
using System.Text;
using Unity;
using MIMICShared;
using EvdaNex.RTD;
using SelraVik.Services;
using SelraVik.Services.Formula;
using Utilities;

namespace SelraVik.Class
{
    public class MpCurveJSGetSingleRoot : MpCurveJSRequestBase
    {
        private MpCurveJSGetSingleRoot()
            : base()
        {
        }
        public MpCurveJSGetSingleRoot(MpCurveRequest request, MpCurveResult result, TORNERO.MarketPlace.SecurityRequest security, bool isShowQuery)
            : base(request, result, security, isShowQuery)
        {
        }

        /// <summary>
        /// Runs one request and parses it: the script goes to RTDHelper.URL_BASE plus
        /// "formulas/run/js", the reply is asked for as "text/csv", and the raw text is parsed
        /// straight into the result passed to the constructor.
        /// </summary>
        public void Query()
        {
            var url = RTDHelper.URL_BASE + "formulas/run/js";
            var parameters = this.CreateJs4Curve();
            string rawData = marketPlaceSecurity.GetFwdCurve(url, "text/csv", parameters);

            this.ParseResults(rawData, result);
        }

        /// <summary>
        /// Emits one block per curve row and per date index, then a single union of all emitted
        /// series and an as.csv call. allKeyStr collects the series names that are unioned, and
        /// contentBeforeAs collects matching display fragments for the header, in the same order.
        /// </summary>
        public string CreateJs4Curve()
        {
            var sb = new StringBuilder();
            var contentBeforeAs = new StringBuilder();
            var allKeyStr = new StringBuilder();
            // This declaration is appended again before each plain row's variables, not once per
            // script.
            string steps = "var StepType = \"" + this.FindType4Js() + "\";";
            if (this.IncludeInsertTimes)
            {
                this.CallBackForIncludeInsertTimes(sb);
            }
            foreach (var basicInfo in this.GrossSymbols)
            {
                var key = basicInfo.BasketRowFunctionLetter;
                var feed = basicInfo.FeedName;
                var root = basicInfo.KeyValueStr;
                var col = basicInfo.SelectedColumnText;
                var bIsFunction = basicInfo.BasketRowIsFunction;
                var func = basicInfo.BasketRowSymbolizedFormulaTokens;
                // Stays empty unless the last-curve option is set; GetLastCurveDate then returns a
                // formatted stored date, or "LAST" when none was recorded.
                var curveDate = string.Empty;
                if (this.dateOpt.LastCurveSelected)
                {
                    curveDate = this.result.GetLastCurveDate(feed, root, col);
                }
                // Function rows skip the feed, root and column variables; the formula request
                // generator writes the equation for each date index, and the series is unioned
                // under the name "fx" plus the suffix.
                if (bIsFunction)
                {
                    DateTime? lastDate = null;
                    for (var i = 0; i < this.dateOpt.NumOfDates4Cs; ++i)
                    {
                        this.GetDateStr(curveDate, i, ref lastDate);
                        // With key "A" and NumOfDates4Cs = 2 this gives the suffixes _A_0 and
                        // _A_1, which also name the dateOfCurve variables written by
                        // GetDateScript.
                        var funcKey = "_" + key + "_" + i.ToString();

                        var funcName = key + "(\"+dateOfCurve" + funcKey + ".format(\"yyyy-MM-dd\")+\")";
                        sb.AppendLine(this.GetDateScript(curveDate, funcKey, i, lastDate));

                        var funcContent = Utilities.UnityUtils.UnityContainer.Resolve<IFormulaRequestGenerator>()
                            .GenerateFormulaEquation(funcKey, func, i);
                        sb.AppendLine(funcContent);

                        // A comma goes before every name except the first, across all rows, so
                        // both lists keep the same number of entries.
                        if (allKeyStr.Length > 0)
                        {
                            allKeyStr.Append(",");
                            contentBeforeAs.Append(",");
                        }

                        allKeyStr.Append("fx" + funcKey);
                        contentBeforeAs.Append(funcName);
                    }

                }
                else
                {
                    // Rows with a blank feed or root, or with a meta column selected, add nothing
                    // to the script or the union; ParseResults fills meta columns from the stored
                    // upload metadata instead.
                    if (!string.IsNullOrWhiteSpace(feed) && !string.IsNullOrWhiteSpace(root)
                        && !basicInfo.SelectedMetaCol())
                    {
                        var feedName = "var feed" + key + "=\"" + EscapeSpecialChars(feed) + "\";";
                        var rootStr = "var root" + key + " = [\"" + EscapeSpecialChars(root) + "\"];";
                        var colName = "var column" + key + " =\"" + EscapeSpecialChars(col) + "\";";
                        sb.AppendLine(steps);
                        sb.AppendLine(feedName);
                        sb.AppendLine(rootStr);
                        sb.AppendLine(colName);

                        DateTime? lastDate = null;
                        for (var i = 0; i < this.dateOpt.NumOfDates4Cs; ++i)
                        {
                            this.GetDateStr(curveDate, i, ref lastDate);
                            var totalName = "_" + key + "_" + i.ToString();

                            var curveStr = key + "(\"+dateOfCurve" + totalName + ".format(\"yyyy-MM-dd\")+\")";

                            var dateScript = this.GetDateScript(curveDate, totalName, i, lastDate);
                            sb.AppendLine(dateScript);
                            // The last argument is false only for the first date index when the
                            // last-curve option is set, and true in every other case.
                            sb.AppendLine(this.GetForwardCurveApiCallString(key, totalName, !this.dateOpt.LastCurveSelected || i != 0));
                            sb.AppendLine();

                            bool hasCurrency = FeedDataService.hasCurrencyParam(feed);
                            sb.Append(FormulaRequestGenerator.SupportCurrencyAndUOMConversion(totalName, basicInfo.NeedCurrencyConversion(),
                                basicInfo.MetaCurrency, basicInfo.GetSelectedCurrency(),
                                basicInfo.NeedUnitConversion(), basicInfo.MetaUnit,  basicInfo.GetSelectedUnitOfMeasure(), hasCurrency));
                            sb.Append(FormulaRequestGenerator.RoundResults(totalName, this.reportOpt.DecimalPrecision));
                            // Each step rewrites the same series variable in place, so conversion,
                            // rounding, NaN dropping and slicing run in that order on the series
                            // before it is unioned.
                            if (!this.reportOpt.DisplayNaNs)
                            {
                                sb.AppendLine(totalName + "=drop_nans(" + totalName + ");");
                            }
                            // Slicing runs only when the contract limit is switched on and
                            // NumOfContracts is positive, keeping contracts 0 up to
                            // NumOfContracts.
                            if (this.reportOpt.CsLimitContracts && this.reportOpt.NumOfContracts > 0)
                            {
                                sb.AppendLine(totalName + "=slice(" + totalName + ",0," + this.reportOpt.NumOfContracts.ToString() + ");");
                            }

                            if (allKeyStr.Length > 0)
                            {
                                allKeyStr.Append(",");
                                contentBeforeAs.Append(",");
                            }
                            allKeyStr.Append(totalName);
                            contentBeforeAs.Append(curveStr);

                        }
                    }
                }
            }

            var asSB = new StringBuilder();
            // With rows A and B and two dates each this emits "var unionResult =
            // union(_A_0,_A_1,_B_0,_B_1)".
            asSB.Append("var unionResult = union(" + allKeyStr + ")");
            sb.Append(asSB).AppendLine();
            this.GenerateResultHeader(isShowQuery, contentBeforeAs.ToString(), sb);

            // InsertTimesStr4Curve is appended inside the as.csv call, before the closing
            // parenthesis.
            sb.Append("as.csv(unionResult").Append(this.InsertTimesStr4Curve).AppendLine(");");
            return sb.ToString();
        }

        /// <summary>
        /// Moves lastDate one step for each date index. On the first call (lastDate null) it takes
        /// the start date: today when the last-curve option is set but curveDate is "last" in any
        /// case or empty, the parsed curveDate when one is stored, today in today mode, and
        /// ToDateCs otherwise. Each later call moves to the previous business day, which counts
        /// weekends only when IncludeWeekend is set.
        /// </summary>
        private void GetDateStr(string curveDate, int days, ref DateTime? lastDate)
        {
            if (this.dateOpt.LastCurveSelected)
            {
                if (StringUtil.equalsIgnoreCase(curveDate, "last") || StringUtil.IsNullorEmpty(curveDate))
                {
                    lastDate = lastDate == null ? System.DateTime.Today : Helper.GetPreviousBusinessDay(lastDate.Value, dateOpt.IncludeWeekend);
                }
                else
                {
                    lastDate = lastDate == null ? DateTime.Parse(curveDate) : Helper.GetPreviousBusinessDay(lastDate.Value, dateOpt.IncludeWeekend);
                }
                
            }
            else if (this.dateOpt.TodaySelected)
            {
                lastDate = lastDate == null ? System.DateTime.Today : Helper.GetPreviousBusinessDay(lastDate.Value, dateOpt.IncludeWeekend);

            }
            else
            {
                lastDate = lastDate == null ? this.dateOpt.ToDateCs : Helper.GetPreviousBusinessDay(lastDate.Value, dateOpt.IncludeWeekend);
            }
        }

        /// <summary>
        /// In last-curve and fixed-date modes the script gets a literal date taken from lastDate,
        /// so GetDateStr must run first for the same index. In today mode lastDate is ignored: the
        /// script reads the fromDateTime parameter, falls back to today, and steps back by days, so
        /// days = 2 gives addWeekdays(-2), or addDays(-2) when weekends count.
        /// </summary>
        private string GetDateScript(string curveDate, string totalIdx, int days, DateTime? lastDate)
        {
            var ret = string.Empty;
            if (this.dateOpt.LastCurveSelected)
            {
                ret = "var dateOfCurve" + totalIdx + " = \"" + lastDate.Value.ToString(AddinConstants.ISO_8601_DATE_FORMAT) + "\";";
            }
            else if (this.dateOpt.TodaySelected)
            {
                if (this.dateOpt.IncludeWeekend)
                {
                    ret = "var dateOfCurve" + totalIdx + " = IDate.create(Parameters.getString('fromDateTime', today().format(\"yyyy-MM-dd\"))).addDays(" + (days * -1).ToString() + ")";
                }
                else
                {
                    ret = "var dateOfCurve" + totalIdx + " = IDate.create(Parameters.getString('fromDateTime', today().format(\"yyyy-MM-dd\"))).addWeekdays(" + (days * -1).ToString() + ")";
                }
            }
            else
            {
                ret = "var dateOfCurve" + totalIdx + " = \"" + lastDate.Value.ToString("yyyy-MM-dd") + "\";";
            }
            return ret;
        }

        /// <summary>
        /// Column 0 of the parsed array holds dates, so data columns start at index 1. Each row
        /// reads its block from the current offset, and the offset then moves forward by the number
        /// of columns that row returned.
        /// </summary>
        private void ParseResults(string rawData, MpCurveResult result)
        {
            object[,] resultLines = this.ParseToArray(rawData, result);
            var curBasketRow = 0;
            var i = 1;
            foreach (var basicInfo in this.GrossSymbols)
            {
                var feed = basicInfo.FeedName;
                var root = basicInfo.KeyValueStr;
                var col = basicInfo.SelectedColumnText;

                var colNumReturned = 0;
                if (basicInfo.SelectedMetaCol())
                {
                    this.SetResultMetaColumnHeader(basicInfo);
                }
                else
                {
                    // Meta-column rows leave colNumReturned at 0, so they take no CSV columns and
                    // the next row reads from the same offset; with two plain rows of two columns
                    // each, the first reads from column 1 and the second from column 3.
                    colNumReturned = this.SetResultDateHeader(basicInfo);
                }
                var myKey = new MpCurveResultKey(basicInfo);
                // On a key miss GetResults returns a new empty object without storing it in the
                // result.
                var data = result.GetResults(myKey);
                if (basicInfo.SelectedMetaCol())
                {
                    data.colDatas = GetMetaColumn(resultLines, feed, root, col, result);
                }
                else
                {
                    data.colDatas = GetColumn(resultLines, i, IncludeInsertTimes, colNumReturned);
                }

                // Every row gets the same date column, index 0 of the parsed array.
                data.colDates = GetDateColumn(resultLines, 0);

                //if display continuous contracts, need to remove dat gaps
                if (result.reportOpt.DisplayContinuousContracts)
                {
                    // Replaces the real dates with the positions 0, 1, 2 and removes dates on
                    // which every column is blank.
                    data.SerializeToContinuousDates();
                }

                i += colNumReturned;
                ++curBasketRow;
            }//end foreach rooot
        }
    }
}
