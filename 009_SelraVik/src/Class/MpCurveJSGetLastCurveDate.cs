/*
 * Builds a script that asks the forward-curve service for the latest curve date of each plain
 * feed/root/column row, sends it, and stores the returned dates in the shared MpCurveResult.
 * CreateJs4LastCurveDate and ParseResults filter GrossSymbols with the same conditions, so the
 * n-th returned line belongs to the n-th row that passed the filter. Query calls them in that
 * order, and the build step also records requestCount, which the parse step checks.
 * GetLastCurveDate later reads the stored date back for a single preview row.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;

using TORNERO;
using TORNERO.MarketPlace;

using SelraVik.MPTimeSeries.Class;
using EvdaNex.RTD;
using MIMICShared;

using Newtonsoft.Json;


namespace SelraVik.Class
{
    public class MpCurveJSGetLastCurveDate : MpCurveJSRequestBase
    {
        /// <summary>
        /// Number of rows written into the last script built; ParseResults needs at least this many
        /// returned lines before it reads any of them.
        /// </summary>
        private int requestCount = 0;

        /// <summary>
        /// Parameterless constructor kept private so callers have to supply the request, result and
        /// security objects.
        /// </summary>
        private MpCurveJSGetLastCurveDate() : base() { }
        public MpCurveJSGetLastCurveDate(MpCurveRequest request, MpCurveResult result, SecurityRequest security, bool isShowQuery)
            : base(request, result, security, isShowQuery) { }

        public void Query()
        {
            string url = RTDHelper.URL_BASE + "formulas/run/js";
            string jsContent = CreateJs4LastCurveDate();

            string jsResult = marketPlaceSecurity.GetFwdCurve(url, "text/csv", jsContent);

            ParseResults(jsResult, result);
        }


        #region Query Method

        /// <summary>
        /// 创建用于获取最后的curveDate
        /// </summary>
        /// <returns></returns>
        public string CreateJs4LastCurveDate()
        {
            StringBuilder sb = new StringBuilder();

            // Registers the insert-time contract tag callback before anything else in the script,
            // so it is in place before any curve is fetched.
            if (IncludeInsertTimes)
            {
                CallBackForIncludeInsertTimes(sb);
            }

            // JavaScript array that collects one formatted date, or a single space, per requested
            // row, in request order.
            string resultList = "var a=[];";
            sb.AppendLine(resultList);
            int processed = 0;
            // The script variables are numbered with the count of rows accepted so far, not the
            // loop position. If the first symbol is skipped, the second one still gets feed0,
            // root0 and column0.
            foreach (RootPreviewItem symbol in GrossSymbols)
            {
                string feedNumberConstant = "feed" + processed.ToString();
                string rootNumberConstant = "root" + processed.ToString();
                string columnConstant = "column" + processed.ToString();
                string feed = symbol.FeedName;
                string symKey = symbol.KeyValueStr;
                string col = symbol.SelectedColumnText;


                // Formula rows, rows with a blank feed or key, and meta-column rows produce no
                // script. ParseResults must keep exactly this filter, or the dates will be matched
                // to the wrong rows.
                if (!symbol.BasketRowIsFunction && !string.IsNullOrWhiteSpace(feed) && !string.IsNullOrWhiteSpace(symKey) && !symbol.SelectedMetaCol())
                {
                    string curveDate = "curve_date" + processed;
                    string feedNumber = "var " + feedNumberConstant + "=\"" + EscapeSpecialChars(feed) + "\";";
                    string root = "var " + rootNumberConstant + "=[\"" + EscapeSpecialChars(symKey) + "\"];";
                    string column = "var " + columnConstant + "=\"" + EscapeSpecialChars(col) + "\";";
                    // Today's local date goes into the script as a quoted ISO 8601 literal and is
                    // passed to get_curve_date as its date argument.
                    string todayDate = "\"" + DateTime.Today.ToString(Utilities.AddinConstants.ISO_8601_DATE_FORMAT) + "\"";

                    string api = "var " + curveDate + " = get_curve_date(" + feedNumberConstant + ", " + rootNumberConstant + ", " + columnConstant + ", " + todayDate + ");";
                    // A missing date pushes a space instead of skipping, so the output always has
                    // one line per row and the positions stay aligned.
                    string storeResult = "if(" + curveDate + "){ a.push(" + curveDate + ".format(\"yyyy-MM-dd\"));}else{a.push(\" \");};";

                    sb.AppendLine(feedNumber);
                    sb.AppendLine(root);
                    sb.AppendLine(column);
                    sb.AppendLine(api);
                    sb.AppendLine(storeResult);
                    processed++;
                }
            }

            // InsertTimesStr4Curve may add ",true" as an extra argument to as.csv.
            sb.Append("as.csv(a").Append(InsertTimesStr4Curve).AppendLine(");");
            requestCount = processed;
            return sb.ToString();
        }

        #endregion

        #region Parse results
        private void ParseResults(string rawData, MpCurveResult result)
        {
            string[] dates = rawData.Split('\n');

            // If fewer lines come back than rows were requested, the whole parse is dropped after
            // logging, and no date is stored for any row.
            if (dates.Length == 0 || dates.Length < requestCount)
            {
                Helper.LogError("Error occured while Parse CreateJs4LastCurveDate Results!");
                return;
            }

            int processed = 0;
            foreach (RootPreviewItem symbol in GrossSymbols)
            {
                string feed = symbol.FeedName;
                string symKey = symbol.KeyValueStr;
                string col = symbol.SelectedColumnText;

                if (!symbol.BasketRowIsFunction && !string.IsNullOrWhiteSpace(feed) && !string.IsNullOrWhiteSpace(symKey) && !symbol.SelectedMetaCol())
                {
                    DateTime curveDate;
                    // Lines that do not parse, such as the space placeholder, store nothing, but
                    // processed still advances so later rows keep their own line.
                    if (DateTimeFormatConverter.ParseDateTime(dates[processed], out curveDate))
                    {
                        result.AddLastCurveDate(feed, symKey, col, curveDate);
                    }
                    processed++;
                }
            }
        }

        #endregion

        #region Get Result For MpCurve

        /// <summary>
        /// 如果当前的RootPreviewItem不是公式且feed和root不为空，返回这个root的最后Curvedate，否则返回空字符串
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public string GetLastCurveDate(RootPreviewItem item)
        {
            // Returns "" when no result object exists, and also for formula rows or rows with a
            // blank feed or key, following the build filter except for the meta-column check.
            if (result == null) return "";
            string feed = item.FeedName;
            string key = item.KeyValueStr;
            string col = item.SelectedColumnText;
            if (item.BasketRowIsFunction || string.IsNullOrWhiteSpace(feed) || string.IsNullOrWhiteSpace(key)) return "";
            return result.GetLastCurveDate(feed, key, col, false);
        }

        #endregion

    }
}
