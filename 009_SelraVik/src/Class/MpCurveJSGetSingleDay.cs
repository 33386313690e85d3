/*
 * Builds and runs one forward-curve script for a single curve date, then turns the CSV reply into
 * per-symbol header and data entries in MpCurveResult. Plain rows become feed, root and column
 * variables plus a forward-curve call named by the row's letter. Formula rows become equations
 * from the resolved IFormulaRequestGenerator, and all results are combined with union.
 * ParseResults then walks GrossSymbols in the same order and gives each symbol as many CSV columns
 * as its header holds, starting after the date column. Formula rows borrow a last curve date that
 * must already be stored in the result by an earlier last-curve-date query.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Web;

using TORNERO;
using TORNERO.MarketPlace;

using SelraVik.MPTimeSeries.Class;
using SelraVik.Services;
using EvdaNex.RTD;
using SelraVik.Services.Formula;

using Unity;
using Newtonsoft.Json;
using Utilities;
using System.Web.Script.Serialization;


namespace SelraVik.Class
{
    public class MpCurveJSGetSingleDay : MpCurveJSRequestBase
    {
        /// <summary>
        /// Parameterless constructor kept private; instances need a request, result and security
        /// object.
        /// </summary>
        private MpCurveJSGetSingleDay() : base() { }

        public MpCurveJSGetSingleDay(MpCurveRequest request, MpCurveResult result, SecurityRequest security, bool isShowQuery)
            : base(request, result, security, isShowQuery) { }


        #region Query 的各个方法
        public void Query()
        {
            string url = RTDHelper.URL_BASE + "formulas/run/js";
            string jsContent = CreateJS4Curve_OneDate();

            string jsResult = marketPlaceSecurity.GetFwdCurve(url, "text/csv", jsContent);

            ParseResults(jsResult, result);
        }


        public string CreateJS4Curve_OneDate()
        {
            // The script is built in four buffers: header holds the variable setup, rootLists the
            // comma-joined result names, formulaEqBuilder the formula equations, and unionBuilder
            // the final union line.
            StringBuilder header = new StringBuilder();
            StringBuilder rootLists = new StringBuilder();
            StringBuilder formulaEqBuilder = new StringBuilder();
            StringBuilder unionBuilder = new StringBuilder();

            if (IncludeInsertTimes)
            {
                CallBackForIncludeInsertTimes(header);
            }
            // StepType is declared once and reused as the last argument of every forward-curve
            // call that GetForwardCurveApiCallString builds.
            string setType = "var StepType = \"" + FindType4Js() + "\";";
            header.AppendLine(setType);
            foreach (RootPreviewItem symbol in GrossSymbols)
            {
                string feedLetter = symbol.BasketRowFunctionLetter;
                string feed = symbol.FeedName;
                string symKey = symbol.KeyValueStr;
                string col = symbol.SelectedColumnText;
                bool isFormula = symbol.BasketRowIsFunction;
                IList<IFormulaTokenSymbolized> feq = symbol.BasketRowSymbolizedFormulaTokens;

                // Meta-column rows add nothing to the script; their values are filled from upload
                // metadata during parsing.
                if (!symbol.SelectedMetaCol())
                {
                    if (isFormula)
                    {
                        //计算公式的结果
                        IFormulaRequestGenerator formulaRequestGenerator = UnityUtils.UnityContainer.Resolve<IFormulaRequestGenerator>();
                        formulaEqBuilder.AppendLine(formulaRequestGenerator.GenerateFormulaEquation(feedLetter, feq, -1));
                        // A formula's result is referenced as "fx" plus its letter, so a plain row
                        // A and a formula row B give rootLists "A,fxB".
                        if (rootLists.Length > 0)
                        {
                            rootLists.Append(",");
                        }
                        rootLists.Append("fx" + feedLetter);
                    }
                    else
                    {
                        //创建forward curve的请求脚本
                        string feedNumber = "var feed" + feedLetter + "=\"" + EscapeSpecialChars(feed) + "\";";
                        string root = "var root" + feedLetter + " = [\"" + EscapeSpecialChars(symKey) + "\"];";
                        string column = "var column" + feedLetter + " =\"" + EscapeSpecialChars(col) + "\";";
                        header.AppendLine(feedNumber);
                        header.AppendLine(root);
                        header.AppendLine(column);
                        header.AppendLine(GetDate(feedLetter));

                        string forwardCurveStr = string.Empty;
                        // When the last curve is selected the date argument becomes the literal
                        // null; otherwise it becomes dateOfCurve plus the letter, which GetDate
                        // declared just above.
                        if (dateOpt.LastCurveSelected)
                        {
                            forwardCurveStr = GetForwardCurveApiCallString(feedLetter, feedLetter, false);
                        }
                        else
                        {
                            forwardCurveStr = GetForwardCurveApiCallString(feedLetter, feedLetter, true);
                        }

                        header.AppendLine(forwardCurveStr);

                        //Avoid converting again when the feed already supports currency/unit conversion.
                        var FeedNeedsCurrencyUOMConversion = FeedDataService.hasCurrencyParam(feed);

                        header.Append(FormulaRequestGenerator.SupportCurrencyAndUOMConversion(symbol.BasketRowFunctionLetter, symbol.NeedCurrencyConversion(), symbol.MetaCurrency, symbol.GetSelectedCurrency(), symbol.NeedUnitConversion(), symbol.MetaUnit, symbol.GetSelectedUnitOfMeasure(), FeedNeedsCurrencyUOMConversion));

                        // Rounding to DecimalPrecision is appended after any currency or unit
                        // conversion, so the rounded values are the converted ones.
                        header.Append(FormulaRequestGenerator.RoundResults(symbol.BasketRowFunctionLetter, reportOpt.DecimalPrecision));

                        if (!reportOpt.DisplayNaNs)
                        {
                            header.AppendLine(feedLetter + "=drop_nans(" + feedLetter + ");");
                        }

                        // Cuts the curve to its first NumOfContracts contracts, but only when the
                        // limit is switched on and the count is positive.
                        if (reportOpt.CsLimitContracts && reportOpt.NumOfContracts > 0)
                        {
                            header.AppendLine(feedLetter + "=slice(" + feedLetter + ",0," + reportOpt.NumOfContracts.ToString() + ");");
                        }

                        if (rootLists.Length > 0)
                        {
                            rootLists.Append(",");
                        }
                        rootLists.Append(feedLetter ?? "");
                    }
                }
            }

            // Formula equations are written after every plain-row block, so any curve variables
            // they use are already declared.
            header.Append(formulaEqBuilder);
            // With rootLists "A,fxB" this produces "var unionResult = union(A,fxB)", which merges
            // all requested results into one table keyed by contract.
            unionBuilder.Append("var unionResult = union(" + rootLists + ")");
            header.Append(unionBuilder).AppendLine();
            // Adds a header row only when the query is shown. For "A,fxB" the header becomes
            // ["Contract","A","B"].
            GenerateResultHeader(isShowQuery, rootLists.ToString(), header);
            header.Append("as.csv(unionResult").Append(InsertTimesStr4Curve).AppendLine(");");
            return header.ToString();
        }

        /// <summary>
        /// Produces the dateOfCurve declaration for one letter. For today it reads the fromDateTime
        /// parameter and defaults to today's date; for last curve it is null; otherwise it uses the
        /// first date from the date options, for example '2020-01-31', as the default.
        /// </summary>
        private string GetDate(string letter)
        {
            string dateStr = dateOpt.GetFirstDate();
            if (dateOpt.TodaySelected)
            {
                return "var dateOfCurve" + letter + " = IDate.create(Parameters.getString('fromDateTime', today().format(\"yyyy-MM-dd\")))";
            }
            else if (dateOpt.LastCurveSelected)
            {
                return "var dateOfCurve" + letter + " = null";
            }
            else
            {
                return "var dateOfCurve" + letter + " = IDate.create(Parameters.getString('fromDateTime', '" + dateStr + "'))";
            }
        }



        #endregion

        #region Parse Results
        private void ParseResults(string rawData, MpCurveResult result)
        {
            // Column 0 of this table holds the contract dates, and every symbol's values follow in
            // the order of GrossSymbols.
            object[,] rawResultTable = ParseToArray(rawData, result);

            int processed = 0;
            int contract = 1; // 從第1欄開始，第0欄是日期

            foreach (RootPreviewItem symbol in GrossSymbols)
            {
                string feed = symbol.FeedName;
                string key = symbol.KeyValueStr;
                string col = symbol.SelectedColumnText;
                // dateCount is how many CSV columns this symbol takes up. It stays 0 for meta
                // columns, so they do not move the column cursor.
                int dateCount = 0;
                if (symbol.BasketRowIsFunction)
                {
                    string formulaLastCurveDate = GetFormulaLastCurveDate(symbol, result);
                    // The header methods register a fresh result entry for the symbol, and
                    // GetResults below fetches that entry to fill in its data.
                    dateCount = SetResultDateFormulaHeader(symbol, formulaLastCurveDate);
                }
                else if (symbol.SelectedMetaCol())
                {
                    SetResultMetaColumnHeader(symbol);
                }
                else
                {
                    dateCount = SetResultDateHeader(symbol);
                }

                MpCurveResultKey currentMpCurveResultKey = new MpCurveResultKey(symbol);
                MpCurveResultDataObj objResult = result.GetResults(currentMpCurveResultKey);
                if (symbol.SelectedMetaCol())
                {
                    objResult.colDatas = GetMetaColumn(rawResultTable, feed, key, col, result);
                }
                else
                {
                    // Example: with insert times on, each plain symbol's header is [date,
                    // "insertTimes"], so dateCount is 2. The first symbol reads columns 1 and 2,
                    // and the second reads columns 3 and 4.
                    objResult.colDatas = GetColumn(rawResultTable, contract, IncludeInsertTimes, dateCount);
                }
                objResult.colDates = GetDateColumn(rawResultTable, 0);

                // Optionally reshapes the symbol's data to continuous dates after the columns and
                // dates have been attached.
                if (result.reportOpt.DisplayContinuousContracts)
                {
                    objResult.SerializeToContinuousDates();
                }

                contract += dateCount;
                processed++;
            }
        }

        /// <summary>
        /// Header for a formula row: its single date, or, with insert times on, the parsed date
        /// followed by an "insertTimes" marker. The returned count is the number of columns the
        /// formula takes in the CSV.
        /// </summary>
        protected int SetResultDateFormulaHeader(RootPreviewItem currentSymbol, string date)
        {
            List<Object> dateList = new List<Object>() { date };
            if (IncludeInsertTimes)
            {
                List<object> columns = new List<object>();
                foreach (string item in dateList)
                {
                    columns.Add(DateTimeFormatConverter.ParseDateTime(item));
                    columns.Add("insertTimes");
                }
                dateList = columns;
            }
            MpCurveResultKey currentMpCurveResultKey = new MpCurveResultKey(currentSymbol);
            MpCurveResultDataObj currentSymbolResult = new MpCurveResultDataObj(new List<List<Object>>(), new List<object>(), dateList);
            result.AddResults(currentMpCurveResultKey, currentSymbolResult);
            return dateList.Count;
        }

        /// <summary>
        /// Collects the stored last curve dates of every feed, root and column the formula refers
        /// to (tuple items 2 to 4). If all references share one date it is returned; if they differ
        /// or there are no references, the result is "".
        /// </summary>
        private string GetFormulaLastCurveDate(PreviewItem currentSymbol, MpCurveResult result)
        {
            bool isFormula = currentSymbol.BasketRowIsFunction;
            List<Tuple<string, string, string, string>> fdc = ExcelDataService.ParseFormulaReferenceInfo(currentSymbol.BasketRowFormulaReferenceInfo);
            if (!isFormula)
            {
                return "";
            }
            HashSet<String> set = new HashSet<string>();
            foreach (Tuple<string, string, string, string> feedKeyColumn in fdc)
            {
                string feed = feedKeyColumn.Item2;
                string key = feedKeyColumn.Item3;
                string col = feedKeyColumn.Item4;
                set.Add(result.GetLastCurveDate(feed, key, col, false));

            }
            return set.Count > 1 || set.Count <= 0 ? "" : set.ElementAt(0);
        }
        #endregion

    }
}
