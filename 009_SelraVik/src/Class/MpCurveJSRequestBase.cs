/*
 * Shared state and helpers for the forward-curve script requests: reading the request options,
 * escaping and naming script variables, and building the forward-curve call. The same class turns
 * the CSV reply into an object table and registers per-symbol headers in MpCurveResult. Subclasses
 * build a script from GrossSymbols, post it through marketPlaceSecurity and parse the reply with
 * ParseToArray and the column helpers. The header setters must run before a symbol's entry is
 * fetched from the result. SplitCommaStringWithQuotes uses static buffers shared by all instances
 * and guards them with a lock.
 */
using System;
using System.Text;
using System.Data;
using System.Web;
using System.Collections.Generic;
using System.Linq;

using SelraVik.MPTimeSeries.Class;
using SelraVik.Models;
using TORNERO;
using TORNERO.MarketPlace;
using EvdaNex.RTD;
using MIMICShared;

using Newtonsoft.Json;
using Utilities;
using System.Text.RegularExpressions;

namespace SelraVik.Class
{
    public class MpCurveJSRequestBase
    {
        /// <summary>
        /// Static scratch fields reused by SplitCommaStringWithQuotes; they are only touched while
        /// LineValueList is locked.
        /// </summary>
        protected static String _currentValue;
        /// <summary>
        /// Each match is one CSV field with its leading comma, if any. A field is either a quoted
        /// run, where "" stands for a literal quote, or any run of non-commas.
        /// </summary>
        protected static readonly Regex LineSplit = new Regex("(?:^|,)(\"(?:[^\"]+|\"\")*\"|[^,]*)", RegexOptions.Compiled);
        protected static readonly List<String> LineValueList = new List<String>();

        protected MpCurveResult result;
        protected SecurityRequest marketPlaceSecurity;
        protected bool isShowQuery;
        protected CurveDateOptions dateOpt;
        protected ReportOptions reportOpt;
        protected IEnumerable<RootPreviewItem> GrossSymbols;
        protected CurveMethod CurveMethodOpt;
        /// <summary>
        /// Set to true here; when true, the scripts register the insert-time callback and each date
        /// header is paired with an "insertTimes" column.
        /// </summary>
        protected bool IncludeInsertTimes = true;
        protected string StepType = "";

        protected MpCurveJSRequestBase()
        {

        }

        /// <summary>
        /// Copies the request options and keeps the result and security objects that Query uses
        /// later. ParsePreviewItems also removes insertTimes rows at this point, so they never
        /// reach GrossSymbols.
        /// </summary>
        public MpCurveJSRequestBase(MpCurveRequest request, MpCurveResult result, SecurityRequest security, bool isShowQuery = false)
        {
            CurveMethodOpt = request.CurveMethod;
            StepType = request.StepType;
            ParsePreviewItems(request.prviewItems);
            dateOpt = request.dateOpt;
            reportOpt = request.reportOpt;
            this.result = result;
            this.marketPlaceSecurity = security;
            this.isShowQuery = isShowQuery;
        }

        protected void ParsePreviewItems(List<RootPreviewItem> rootGroups)
        {
            List<RootPreviewItem> list = new List<RootPreviewItem>();
            foreach (RootPreviewItem rootGroup in rootGroups)
            {
                string columnStr = rootGroup.SelectedColumnText;
                // The comparison ignores case, so "InsertTimes" is removed as well.
                if (String.Compare(columnStr, "insertTimes", true) != 0)
                {
                    list.Add(rootGroup);
                }
            }
            GrossSymbols = list.AsEnumerable();

        }


        /// <summary>
        /// Makes a value safe to place inside a double-quoted script string literal. Example: a"b\c
        /// becomes a\"b\\c.
        /// </summary>
        protected static string EscapeSpecialChars(string payload)
        {
            // Backslashes are doubled before quotes are escaped; doing it the other way round
            // would also double the backslash just added in front of each quote.
            payload = payload.Replace(@"\", @"\\"); // should be first replacement.
            payload = payload.Replace("\"", @"\""");
            return payload;
        }

        /// <summary>
        /// Example: for letter "A", PlainArbitrage and a date requested, the output is var A =
        /// forward_curve(feedA,rootA,columnA,dateOfCurveA,StepType);. Without a date, the fourth
        /// argument is the literal null.
        /// </summary>
        protected string GetForwardCurveApiCallString(string curveNumber, string totalNumber, bool includeDateOfCurve)
        {
            StringBuilder sb = new StringBuilder();
            sb
                .Append("var ").Append(totalNumber).Append(" = ")
                .Append(GetForwardCurveApiName()).Append("(")
                .Append(GetForwardCurveFeedParameter(curveNumber))
                .Append(",")
                .Append(GetForwardCurveRootParameter(curveNumber))
                .Append(",")
                .Append(GetForwardCurveColumnParameter(curveNumber))
                .Append(",")
                .Append(GetForwardCurveDateOfCurveParameter(includeDateOfCurve ? totalNumber : null))
                .Append(",StepType);")
                ;
            return sb.ToString();
        }

        /// <summary>
        /// Chooses the service function from the curve method, and falls back to the basic
        /// arbitrage-free function for any other value.
        /// </summary>
        protected string GetForwardCurveApiName()
        {
            switch (CurveMethodOpt)
            {
                case CurveMethod.PlainArbitrage:
                    return "forward_curve" ;
                case CurveMethod.ArbitrageFree:
                    return "forward_curve_arbitrage_free";
                default:
                    return "forward_curve_arbitrage_free_basic";
            }
        }

        protected string GetForwardCurveFeedParameter(string feedNumber)
        {
            return "feed" + feedNumber;
        }

        protected string GetForwardCurveRootParameter(string rootNumber)
        {
            return "root" + rootNumber;
        }

        protected string GetForwardCurveColumnParameter(string columnNumber)
        {
            return "column" + columnNumber;
        }

        protected string GetForwardCurveDateOfCurveParameter(string dateNumber)
        {
            if (dateNumber == null)
            {
                return "null";
            }
            return "dateOfCurve" + dateNumber;
        }

        /// <summary>
        /// Uses the time zone selected in the date options, or the default time zone from the LDS
        /// settings when none is selected.
        /// </summary>
        protected string GetTimeZone()
        {
            string postFix = dateOpt.SelectedTimeZone;
            if (string.IsNullOrWhiteSpace(postFix))
            {
                postFix = RTDHelper.LDSSettings.DefaultTimeZone;
            }
            return postFix;
        }

        /// <summary>
        /// Maps the display name in StepType to its script value, matching against StepTypesDisplay
        /// by index with a case-insensitive comparison. A null or unmatched name gives
        /// StepTypes[2].
        /// </summary>
        protected string FindType4Js()
        {
            string type = MpCurve.StepTypes[2];
            for (int i = 0; i < MpCurve.StepTypes.Count(); ++i)
            {
                if (StepType != null && StepType.Equals(MpCurve.StepTypesDisplay[i], StringComparison.CurrentCultureIgnoreCase))
                {
                    type = MpCurve.StepTypes[i];
                    break;
                }
            }
            return type;
        }

        protected void CallBackForIncludeInsertTimes(StringBuilder sb)
        {
            // The callback tags each contract with its insert time as a string, or "N/A" when the
            // contract has none.
            sb.AppendLine(@"
            morn.ForwardCurve.contractTagCallback(function (contractValue) { 
            var insertTime = contractValue.insertTime(); 
            if (insertTime !== null) 
                return insertTime.toString(); 
            else 
                return ""N/A"";
            }); ");
        }

        protected string InsertTimesStr4Curve
        {
            // Gives ",true" when the query is not shown, or when any preview item in the result
            // selects the insertTimes column. Otherwise as.csv gets no extra argument.
            get { return !this.isShowQuery || result.previewItems.GetAllPreviewItems().Any((item) => { return Utilities.StringUtil.equalsIgnoreCase(item.SelectedColumnText, "insertTimes"); }) ? ",true" : string.Empty; }
        }

        protected void GenerateResultHeader(bool withResultHeader, string uStr, StringBuilder headerSb)
        {
            // Does nothing when headers are not wanted, when the result list is blank, or when
            // there is no buffer.
            if (!withResultHeader || string.IsNullOrWhiteSpace(uStr) || headerSb == null)
            {
                return;
            }

            string[] symbols = uStr.Split(',');
            headerSb.Append("var").Append(" ").Append("headers").Append(" ").Append("=").Append(" ").Append('[').Append("\"").Append("Contract").Append("\"");
            foreach (string fromStr in symbols)
            {
                string to = fromStr;
                // Formula results are named "fx" plus a letter in the script, but their header
                // shows only the letter.
                if (!string.IsNullOrWhiteSpace(fromStr) && fromStr.StartsWith("fx"))
                {
                    to = fromStr.Substring("fx".Length);
                }
                headerSb.Append(",").Append("\"").Append(to).Append("\"");
            }
            headerSb.Append(']').AppendLine();
            headerSb.Append("unionResult").Append(" ").Append("=").Append(" ").Append("header").Append('(').Append("unionResult").Append(",").Append("headers").Append(')').AppendLine();
        }

        protected List<object> GetDateColumn(object[,] tb, int colIdx)
        {
            List<object> dateList = GetColumn(tb, colIdx);
            List<object> datesList = new List<object>();
            foreach (object dateStr in dateList)
            {
                // The output has one entry per row: blank or unparsable dates become "" and the
                // rest become DateTimeOffset values, so rows stay in line with the data columns.
                if (dateStr == null || string.IsNullOrWhiteSpace(dateStr.ToString()))
                {
                    datesList.Add("");
                    continue;
                }
                DateTimeOffset dateTimeOffset = DateTimeOffset.Now;
                if (DateTimeFormatConverter.ParseDateTimeWithTimeZoneOffset(dateStr.ToString(), out dateTimeOffset))
                {
                    datesList.Add(dateTimeOffset);
                }
                else
                {
                    datesList.Add("");
                }
            }
            return datesList;
        }

        /// <summary>
        /// Reads one column as a list with one entry per row. An index past the last column gives
        /// "" for every row instead of failing.
        /// </summary>
        protected static List<Object> GetColumn(object[,] tb, int colIdx)
        {
            List<object> colValues = new List<object>();
            for (int i = 0; i < tb.GetLength(0); i++)
            {
                if (colIdx < tb.GetLength(1))
                {
                    colValues.Add(tb[i, colIdx]);
                }
                else
                {
                    colValues.Add("");
                }
            }
            return colValues;
        }

        /// <summary>
        /// Splits out datesColCount adjacent columns starting at colIdx, one list per column. An
        /// empty table, or a table too narrow for the requested span, gives datesColCount empty
        /// lists, so the shape still matches the header.
        /// </summary>
        protected static List<List<object>> GetColumn(object[,] tb, int colIdx, bool IncludeInserTimes, int datesColCount)
        {
            List<List<object>> result = new List<List<object>>();
            if (tb.GetLength(0) == 0 && tb.GetLength(1) == 0)
            {
                for (int i = 0; i < datesColCount; i++)
                {
                    result.Add(new List<object>());
                }
                return result;
            }

            object[,] newtb = new object[tb.GetLength(0), datesColCount];
            // Example: colIdx 3 with datesColCount 2 needs at least 5 columns in the table.
            if (colIdx + datesColCount > tb.GetLength(1))
            {
                Helper.LogError("rawResltTable coloumn length is less than grosssymbol!");
                for (int i = 0; i < datesColCount; i++)
                {
                    result.Add(new List<object>());
                }
                return result;
            }

            for (int i = 0; i < tb.GetLength(0); i++)
            {
                for (int j = 0; j < datesColCount; j++)
                {
                    newtb[i, j] = tb[i, j + colIdx];
                }
            }

            result.Clear();
            if (newtb == null) return result;
            for (int i = 0; i < newtb.GetLength(1); i++)
            {
                result.Add(GetColumn(newtb, i));
            }
            return result;
        }

        /// <summary>
        /// Builds a single value list for a meta column. Each row's date from column 0 is parsed
        /// without its offset and looked up in the upload metadata for this feed and root; null or
        /// unparsable dates give "".
        /// </summary>
        protected static List<List<object>> GetMetaColumn(object[,] tb, string feedName, string rootName, string metaColText, MpCurveResult result)
        {
            List<List<object>> retVal = new List<List<object>>();
            List<object> datas = new List<object>();
            retVal.Add(datas);
            if (tb.GetLength(0) == 0 && tb.GetLength(1) == 0)
            {
                return retVal;
            }
            List<object> dates = GetColumn(tb, 0);
            for (int i = 0; i < dates.Count; ++i)
            {
                object date = dates[i];
                if (date == null)
                {
                    datas.Add("");
                    continue;
                }
                DateTime datetime;
                if (DateTimeFormatConverter.ParseDateTimeIgnoreTimeZoneOffset(date.ToString(), out datetime))
                {
                    string profileName = result.GetUploadMetaData(feedName, rootName, datetime, metaColText);
                    datas.Add(profileName);
                    continue;
                }
                datas.Add("");
            }
            return retVal;
        }

        /// <summary>
        /// Trims the cell. With insert times on and an arbitrage-free method, a quoted derived(...)
        /// value is replaced by the latest date it lists.
        /// </summary>
        protected string ParseColumnData(string input)
        {
            string output = input.Trim();
            if (IncludeInsertTimes)
            {
                if (CurveMethodOpt == CurveMethod.ArbitrageFree || CurveMethodOpt == CurveMethod.ArbitrageFreeBasic)
                {
                    //derivedStartOfMonth
                    if (output.StartsWith("\"derived("))
                    {
                        output = GetLatestDateFromDerivedString(output);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Splits one CSV line into fields. Quoted fields keep their quotes, and the leading
        /// separator comma of each match is removed. The lock guards the static list and
        /// _currentValue shared by all callers, and ToArray returns a copy taken before the lock is
        /// released.
        /// </summary>
        protected static string[] SplitCommaStringWithQuotes(string input)
        {
            lock (LineValueList)
            {
                LineValueList.Clear();
                _currentValue = null;
                foreach (Match m in LineSplit.Matches(input))
                {
                    _currentValue = m.Value;
                    if (_currentValue.Length == 0)
                    {
                        LineValueList.Add("");
                    }
                    LineValueList.Add(_currentValue.TrimStart(','));
                }
                return LineValueList.ToArray();
            }
        }

        /// <summary>
        /// derived means multiple pattern curve,for example derived("2016-11-01T08:00:00.000-0600","2016-11-02T08:00:00.000-0600","2016-11-03T08:00:00.000-0600")，use MAX value
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected static string GetLatestDateFromDerivedString(string input)
        {
            // Removes the 9-character prefix "derived( (including the opening quote) and the
            // 2-character suffix )" before splitting on commas.
            string[] dates = input.Substring(9, input.Length - 11).Split(',');
            IList<DateTime> dateTimes = new List<DateTime>();
            foreach (string dateStr in dates)
            {
                DateTime dateTime;
                if (DateTime.TryParse(dateStr, out dateTime))
                {
                    dateTimes.Add(dateTime);
                }
            }
            DateTime max = dateTimes.Max();
            StringBuilder sb = new StringBuilder();
            // Formats the latest date as yyyy-MM-ddTHH:mm:ss.fff followed by the offset without
            // its colon, for example -0600.
            sb.Append(max.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff")).Append(max.ToString("zzz").Replace(":", ""));
            return sb.ToString();
        }

        /// <summary>
        /// Builds a plain row's header from its stored last curve date and the date options, then
        /// registers an empty result entry for the row. The returned count is the number of CSV
        /// columns this row occupies.
        /// </summary>
        protected int SetResultDateHeader(RootPreviewItem currentSymbol)
        {
            string feed = currentSymbol.FeedName;
            string key = currentSymbol.KeyValueStr;
            string col = currentSymbol.SelectedColumnText;
            string lastCurveDate = result.GetLastCurveDate(feed, key, col, false);
            List<object> dateList = dateOpt.GetResultDateHeader(lastCurveDate);
            if (IncludeInsertTimes)
            {
                List<object> temp = new List<object>();
                // With insert times on, each date is followed by an "insertTimes" marker, so one
                // date becomes two header entries and two columns.
                foreach (string dateStr in dateList)
                {
                    temp.Add(DateTimeFormatConverter.ParseDateTime(dateStr));
                    temp.Add("insertTimes");
                }
                dateList = temp;
            }
            MpCurveResultKey currentMpCurveResultKey = new MpCurveResultKey(currentSymbol);
            MpCurveResultDataObj currentSymbolResult = new MpCurveResultDataObj(new List<List<Object>>(), new List<object>(), dateList);
            result.AddResults(currentMpCurveResultKey, currentSymbolResult);
            return dateList.Count;
        }

        /// <summary>
        /// The header for a meta-column row is just the column's own name.
        /// </summary>
        protected int SetResultMetaColumnHeader(RootPreviewItem currentSymbol)
        {
            string feed = currentSymbol.FeedName;
            string key = currentSymbol.KeyValueStr;
            string col = currentSymbol.SelectedColumnText;
            List<object> colList = new List<object>();
            colList.Add(col);
            MpCurveResultKey currentMpCurveResultKey = new MpCurveResultKey(currentSymbol);
            MpCurveResultDataObj currentSymbolResult = new MpCurveResultDataObj(new List<List<Object>>(), new List<object>(), colList);
            result.AddResults(currentMpCurveResultKey, currentSymbolResult);
            return colList.Count;
        }

        /// <summary>
        /// Convert the CSV result to a 2D array, one row per line, with the date in the first column.
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        protected object[,] ParseToArray(string rawData, MpCurveResult result)
        {
            object[,] table = new Object[0, 0];
            if (string.IsNullOrWhiteSpace(rawData))
            {
                Helper.LogError("Error occured while Parse CreateJS4Curve_OneDate Results!");
                result.ErrorMsg = "No Data Returned";
                return table;
            }
            // Rows come from splitting on '\n'; a blank final line, such as the one left by a
            // trailing newline, is not counted.
            string[] lines = rawData.Split('\n');
            int numLines = lines.Length;
            if (numLines <= 0)
            {
                Helper.LogError("Error occured while Parse CreateJS4Curve_OneDate Results!");
                result.ErrorMsg = "No Data Returned";
                return table;
            }
            if (string.IsNullOrWhiteSpace(lines[numLines - 1]))
            {
                numLines--;
            }
            // The column count comes from splitting the first line on every comma, and each later
            // row is cut to that width.
            int rowLength = lines[0].Split(',').Length;

            table = new object[numLines, rowLength];
            int currentLine = 0;
            foreach (string line in lines)
            {
                // Empty lines are skipped without using up a table row.
                if (string.IsNullOrEmpty(line) || currentLine >= numLines)
                {
                    continue;
                }
                string[] arrayData = SplitCommaStringWithQuotes(line);
                for (int i = 0; i < rowLength; i++)
                {
                    if (i < arrayData.Length)
                    {
                        table[currentLine, i] = ParseColumnData(arrayData[i]);
                    }
                }
                // Column 0 gets the raw field again, replacing the ParseColumnData result, so the
                // date keeps its original form.
                table[currentLine, 0] = arrayData[0];
                currentLine++;
            }
            RemoveNaNIfNeeded(table);
            return table;
        }

        /// <summary>
        /// When NaNs are hidden, any cell that reads "NaN" after trimming, in any case, becomes "".
        /// </summary>
        private void RemoveNaNIfNeeded(object[,] data)
        {
            if (this.reportOpt.DisplayNaNs)
                return;
            if (data == null)
                return;

            for (int rowIdx = 0; rowIdx < data.GetLength(0); ++rowIdx)
            {
                for (int colIdx = 0; colIdx < data.GetLength(1); ++colIdx)
                {
                    object item = data[rowIdx, colIdx];
                    if (item == null)
                        continue;

                    string text = item.ToString().Trim();
                    if (text.Equals("NaN", StringComparison.InvariantCultureIgnoreCase))
                        data[rowIdx, colIdx] = "";
                }
            }
        }
    }
}
