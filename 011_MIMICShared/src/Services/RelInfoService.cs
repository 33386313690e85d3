using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MIMICShared.Model;
using Utilities;

namespace MIMICShared.Services
{
    /// <summary>
    /// Relation metadata and single values from the rs/api server of the default connection:
    /// GET {host}/rs/api/schema/relations?desc=..&amp;path=..&amp;children=..&amp;columns=..&amp;col_desc=..&amp;uom=..&amp;rels=A,B
    /// answers a relInfoPack (&lt;RelInfos&gt;&lt;RelInfo .../&gt;&lt;/RelInfos&gt;), one RelInfo per
    /// relation asked for, with ErrorMsg set for a relation that does not exist. Adding
    /// preview={column}&amp;freq=..&amp;count=.. (the last count values) or date=..&amp;fill=..[&amp;currency=..&amp;uom=..]
    /// (the value on one date) fills the DataPreview of the RelInfo with those values.
    /// </summary>
    public class RelInfoService : ServiceBase, IRelInfoService
    {
        public static readonly int PRECISION = AddinConstants.DEFAULT_PRECISION;

        private const string RelSeparator = ",";
        private const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss";
        private const string NoFill = "no_fill";

        private static readonly string[] Frequencies = { "minute", "minutes", "hour", "hours", "day", "days" };

        // Column names as the server spells them, learnt from its replies.
        private static readonly Dictionary<string, string> KnownColumnNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public RelInfoService(ServiceSetting settings)
            : base(settings)
        {
        }

        #region static helpers

        /// <summary>
        /// Minutes, Hours or Days (singular or plural, any case).
        /// </summary>
        public static bool IsValidFrequency(string frequency)
        {
            return !string.IsNullOrEmpty(frequency) && Frequencies.Contains(frequency.Trim().ToLowerInvariant());
        }

        /// <summary>
        /// The fill type sent to the server for a fill option as the user writes it ("Fill
        /// Forward", "fill_forward", "Skip All NaN's", ...): lower case with underscores. An empty
        /// option means no fill; an unknown one gives an empty string.
        /// </summary>
        public static string FindFillOption(string option)
        {
            if (string.IsNullOrWhiteSpace(option))
            {
                return NoFill;
            }

            string wanted = NormalizeFillOption(option);
            foreach (var known in AddinConstants.FILLOPTIONS.Concat(AddinConstants.FillOptionSetting))
            {
                string normalized = NormalizeFillOption(known);
                if (normalized == wanted)
                {
                    return normalized;
                }
            }
            return string.Empty;
        }

        private static string NormalizeFillOption(string option)
        {
            return option.Trim().Replace("'s", string.Empty).Replace("'S", string.Empty).Replace(' ', '_').ToLowerInvariant();
        }

        /// <summary>
        /// The column name as the server spells it, once a reply has named that column; otherwise
        /// the name unchanged.
        /// </summary>
        public static string GetCaseProperColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                return columnName;
            }

            lock (KnownColumnNames)
            {
                string proper;
                return KnownColumnNames.TryGetValue(columnName.Trim(), out proper) ? proper : columnName;
            }
        }

        /// <summary>
        /// A plain currency factor below 1 means nothing to the query language on its own, so it
        /// gets " Daily" (e.g. "0.0609786074786 Daily"). Factors that are not plain numbers (a
        /// division formula) are left as they are.
        /// </summary>
        public static string AddDailyToCurrencyFactIfNeeded(string currency, string column, string execUnit)
        {
            double factor;
            if (!string.IsNullOrEmpty(currency) &&
                double.TryParse(currency, NumberStyles.Float, CultureInfo.InvariantCulture, out factor) &&
                factor < 1)
            {
                return currency + " Daily";
            }
            return currency;
        }

        #endregion

        #region requests

        private string BuildUrl(RelInfoRequestData requestData, IEnumerable<string> symbols)
        {
            var sb = new StringBuilder();
            sb.Append(ServiceSetting.ConnectionString).Append(AddinConstants.RS_API_RELINFO);
            sb.AppendFormat("?desc={0}&path={1}&children={2}&columns={3}&col_desc={4}&uom={5}&rels=",
                ToFlag(requestData.ShowDescription), ToFlag(requestData.ShowPath), ToFlag(requestData.ShowChildren),
                ToFlag(requestData.ShowColumns), ToFlag(requestData.ShowColumnDesc), ToFlag(requestData.ShowUOM));
            sb.Append(string.Join(RelSeparator, symbols.Select(Uri.EscapeDataString)));
            return sb.ToString();
        }

        private static string ToFlag(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// Sends one request and reads its relInfoPack; throws on transport or format errors.
        /// </summary>
        private relInfoPack Request(string url)
        {
            WebClient client = GetWebClientWithHeaderProxy("text/xml");
            client.Encoding = Encoding.UTF8;
            string xml = client.DownloadString(new Uri(url));
            relInfoPack pack = relInfoPack.Deserialize(xml);
            foreach (var info in pack.RelInfo)
            {
                Prepare(info);
            }
            return pack;
        }

        /// <summary>
        /// Adds the derived Bar/Mid columns and learns the column spellings.
        /// </summary>
        private static void Prepare(relInfo info)
        {
            if (info == null || info.Columns.Count == 0)
            {
                return;
            }

            RelInfoComplete.SetupMidStarAndSort(info);
            lock (KnownColumnNames)
            {
                foreach (var col in info.Columns)
                {
                    if (col != null && !string.IsNullOrEmpty(col.cName))
                    {
                        KnownColumnNames[col.cName] = col.cName;
                    }
                }
            }
        }

        private relInfoPack RequestOrNull(string url)
        {
            try
            {
                return Request(url);
            }
            catch (Exception ex)
            {
                Helper.LogError(url);
                Helper.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// The first RelInfo of the reply, or a RelInfo carrying the error when the request failed.
        /// </summary>
        private relInfo RequestOne(string symbol, RelInfoRequestData requestData, string extraQuery = "")
        {
            string url = BuildUrl(requestData, new[] { symbol }) + extraQuery;
            try
            {
                relInfoPack pack = Request(url);
                if (pack.RelInfo.Count > 0)
                {
                    return pack.RelInfo[0];
                }
                return new relInfo { name = symbol, ErrorMsg = "No relation information returned for " + symbol };
            }
            catch (Exception ex)
            {
                Helper.LogError(url);
                Helper.LogError(ex);
                return new relInfo { name = symbol, ErrorMsg = ex.Message };
            }
        }

        private static RelInfoRequestData WithoutDescription(RelInfoRequestData requestData)
        {
            return new RelInfoRequestData
            {
                ShowDescription = false,
                ShowPath = requestData.ShowPath,
                ShowChildren = requestData.ShowChildren,
                ShowColumns = requestData.ShowColumns,
                ShowColumnDesc = requestData.ShowColumnDesc,
                ShowUOM = requestData.ShowUOM
            };
        }

        private static RelationItem ToRelationItem(relInfo info)
        {
            if (info == null || !string.IsNullOrEmpty(info.ErrorMsg) || string.IsNullOrEmpty(info.name))
            {
                return null;
            }
            return new RelationItem(info.name, info.desc, info.path);
        }

        #endregion

        #region IRelInfoService: relation metadata

        public void GetRelPath(string symbol, Action<RelationItem> CompleteCallback)
        {
            Task.Factory.StartNew(() => CompleteCallback(ToRelationItem(RequestOne(symbol, new RelInfoRequestData { ShowPath = true }))));
        }

        public void GetRelInfoLite(string symbol, Action<RelationItem> CompleteCallback)
        {
            Task.Factory.StartNew(() => CompleteCallback(ToRelationItem(RequestOne(symbol, new RelInfoRequestData { ShowDescription = true, ShowPath = true }))));
        }

        public relInfoPack GetRelInfoSync(string symbol, RelInfoRequestData requestData)
        {
            return RequestOrNull(BuildUrl(requestData, new[] { symbol }));
        }

        public relInfoPack GetRelInfoSyncWoDesc(string symbol, RelInfoRequestData requestData)
        {
            return GetRelInfoSync(symbol, WithoutDescription(requestData));
        }

        public void GetRelInfo(string symbol, RelInfoRequestData requestData, Action<relInfo> CompleteCallback)
        {
            Task.Factory.StartNew(() => CompleteCallback(RequestOne(symbol, requestData)));
        }

        public void GetRelInfoWoDesc(string symbol, RelInfoRequestData requestData, Action<relInfo, IRelInfoService> CompleteCallback)
        {
            Task.Factory.StartNew(() => CompleteCallback(RequestOne(symbol, WithoutDescription(requestData)), this));
        }

        public void GetRelInfoDesc(string symbol, Action<relInfo> CompleteCallback)
        {
            Task.Factory.StartNew(() => CompleteCallback(RequestOne(symbol, new RelInfoRequestData { ShowDescription = true })));
        }

        /// <summary>
        /// Calls back with the symbol, the column and the preview values (null when the request
        /// failed).
        /// </summary>
        public void GetDataPreview(string symbol, string column, Action<string, string, ObservableCollection<ColumnData>> CompleteCallback)
        {
            Task.Factory.StartNew(() =>
            {
                ObservableCollection<ColumnData> data = null;
                relInfo info = RequestOne(symbol, new RelInfoRequestData(), "&preview=" + Uri.EscapeDataString(column));
                if (string.IsNullOrEmpty(info.ErrorMsg))
                {
                    data = new ObservableCollection<ColumnData>();
                    var preview = info.DataPreview;
                    for (int i = 0; i < preview.values.Count && i < preview.dates.Count; i++)
                    {
                        data.Add(new ColumnData { Date = preview.dates[i], Value = preview.values[i] });
                    }
                }
                CompleteCallback(symbol, column, data);
            });
        }

        public void GetRelPack(HashSet<string> symbolList, RelInfoRequestData requestData, Action<relInfoPack> CompleteCallback)
        {
            Task.Factory.StartNew(() => CompleteCallback(GetRelPackSync(symbolList, requestData)));
        }

        public Task<relInfoPack> GetRelPackTask(HashSet<string> symbolList, RelInfoRequestData requestData)
        {
            return Task.Factory.StartNew(() => GetRelPackSync(symbolList, requestData));
        }

        /// <summary>
        /// Sends the symbols in as many requests as the URI length and the relations-per-request
        /// limits need, and joins the replies. Null when any request fails.
        /// </summary>
        public relInfoPack GetRelPackSync2(HashSet<string> symbolList, RelInfoRequestData requestData)
        {
            int baseLength = GetLengthOfURLWOSymbol(requestData);
            var result = new relInfoPack();
            var batch = new HashSet<string>();
            int length = baseLength;
            foreach (string symbol in symbolList)
            {
                int added = 1 + Uri.EscapeDataString(symbol).Length;
                if (batch.Count > 0 && (length + added > AddinConstants.MaxURILength || batch.Count >= AddinConstants.MaxRelationsPerRequest))
                {
                    if (!AppendPack(result, GetRelPackSync(batch, requestData)))
                    {
                        return null;
                    }
                    batch = new HashSet<string>();
                    length = baseLength;
                }
                batch.Add(symbol);
                length += added;
            }
            if (batch.Count > 0 && !AppendPack(result, GetRelPackSync(batch, requestData)))
            {
                return null;
            }
            return result;
        }

        private static bool AppendPack(relInfoPack result, relInfoPack pack)
        {
            if (pack == null)
            {
                return false;
            }
            foreach (var info in pack.RelInfo)
            {
                result.RelInfo.Add(info);
            }
            return true;
        }

        public int GetLengthOfURLWOSymbol(RelInfoRequestData requestData)
        {
            return BuildUrl(requestData, new string[0]).Length;
        }

        public relInfoPack GetRelPackSync(HashSet<string> symbolList, RelInfoRequestData requestData)
        {
            return RequestOrNull(BuildUrl(requestData, symbolList));
        }

        public relInfoPack GetRelPackSync(HashSet<string> symbolList)
        {
            return GetRelPackSync(symbolList, new RelInfoRequestData { ShowDescription = true, ShowPath = true, ShowColumns = true, ShowColumnDesc = true, ShowUOM = true });
        }

        public string GetRelPathSync(string symbol)
        {
            relInfo info = RequestOne(symbol, new RelInfoRequestData { ShowPath = true });
            return string.IsNullOrEmpty(info.ErrorMsg) ? info.path : string.Empty;
        }

        public string GetRelDescSync(string symbol)
        {
            relInfo info = RequestOne(symbol, new RelInfoRequestData { ShowDescription = true });
            return string.IsNullOrEmpty(info.ErrorMsg) ? info.desc : string.Empty;
        }

        #endregion

        #region IRelInfoService: single values

        /// <summary>
        /// "CL" and March 2021 give the contract "CL_2021H".
        /// </summary>
        private static string GetContractName(string symbol, DateTime maturity)
        {
            return symbol + "_" + maturity.Year + Helper.DeliveryMonthCodes[maturity.Month - 1];
        }

        private static relCol FindColumn(relInfo info, string column)
        {
            return info.Columns.FirstOrDefault(c => c != null && string.Equals(c.cName, column, StringComparison.OrdinalIgnoreCase));
        }

        private relCol RequestColumn(string symbol, string column, RelInfoRequestData requestData, out string error)
        {
            requestData.ShowColumns = true;
            relInfo info = RequestOne(symbol, requestData);
            error = info.ErrorMsg ?? string.Empty;
            if (error.Length > 0)
            {
                return null;
            }
            return FindColumn(info, column);
        }

        /// <summary>
        /// The preview values of one column, asked with the given query terms; null with the error
        /// when the request failed.
        /// </summary>
        private dataPreview RequestValues(string symbol, string column, string query, out string error)
        {
            relInfo info = RequestOne(symbol, new RelInfoRequestData(), "&preview=" + Uri.EscapeDataString(column) + query);
            error = info.ErrorMsg ?? string.Empty;
            return error.Length > 0 ? null : info.DataPreview;
        }

        private static object ToCellValue(double value)
        {
            return double.IsNaN(value) ? (object)AddinConstants.NaN : value;
        }

        public object GetRelLastValueSync(string symbol, string column, int valuesback, string frequency)
        {
            string error;
            var preview = RequestValues(symbol, column, "&freq=" + Uri.EscapeDataString(frequency) + "&count=" + (valuesback + 1), out error);
            if (preview == null)
            {
                return error;
            }
            int index = preview.values.Count - 1 - valuesback;
            return index >= 0 ? ToCellValue(preview.values[index]) : AddinConstants.NaN;
        }

        public object GetRelLastDateSync(string symbol, string column, int valuesback, string frequency)
        {
            string error;
            var preview = RequestValues(symbol, column, "&freq=" + Uri.EscapeDataString(frequency) + "&count=" + (valuesback + 1), out error);
            if (preview == null)
            {
                return error;
            }
            int index = preview.dates.Count - 1 - valuesback;
            return index >= 0 ? (object)preview.dates[index] : AddinConstants.NaN;
        }

        public object GetRelExpValueSync(string symbol, string column, DateTime maturity)
        {
            object expDate = GetRelExpDateSync(symbol, maturity);
            if (!(expDate is DateTime))
            {
                return expDate;
            }
            return GetRelDataPointSync(GetContractName(symbol, maturity), column, (DateTime)expDate, NoFill, "Days");
        }

        public object GetRelExpDateSync(string symbol, DateTime maturity)
        {
            relInfo info = RequestOne(GetContractName(symbol, maturity), new RelInfoRequestData());
            if (!string.IsNullOrEmpty(info.ErrorMsg))
            {
                return info.ErrorMsg;
            }
            return string.IsNullOrEmpty(info.ExpirationDateStr) ? (object)string.Empty : info.ExpirationDate;
        }

        public object GetRelContractSizeSync(string symbol)
        {
            relInfo info = RequestOne(symbol, new RelInfoRequestData());
            if (!string.IsNullOrEmpty(info.ErrorMsg))
            {
                return info.ErrorMsg;
            }
            return (double)info.ContractUnits;
        }

        public string GetRelCurrencySync(string symbol, string column)
        {
            string error;
            relCol col = RequestColumn(symbol, column, new RelInfoRequestData { ShowUOM = true }, out error);
            return col != null ? col.baseCurrency : error;
        }

        public string GetRelUnitSync(string symbol, string column)
        {
            string error;
            relCol col = RequestColumn(symbol, column, new RelInfoRequestData { ShowUOM = true }, out error);
            return col != null ? col.baseUnit : error;
        }

        public object GetRelFirstNoticeSync(string symbol, DateTime maturity)
        {
            relInfo info = RequestOne(GetContractName(symbol, maturity), new RelInfoRequestData());
            if (!string.IsNullOrEmpty(info.ErrorMsg))
            {
                return info.ErrorMsg;
            }
            return string.IsNullOrEmpty(info.FirstNoticeDayStr) ? (object)string.Empty : info.FirstNoticeDay;
        }

        public string GetRelColumnDescSync(string symbol, string column)
        {
            string error;
            relCol col = RequestColumn(symbol, column, new RelInfoRequestData { ShowColumnDesc = true }, out error);
            return col != null ? col.cDesc : error;
        }

        /// <summary>
        /// The earliest date the column has data for, at any of its granularities.
        /// </summary>
        public object GetRelFirstDateSync(string symbol, string column)
        {
            string error;
            relCol col = RequestColumn(symbol, column, new RelInfoRequestData(), out error);
            if (col == null)
            {
                return error;
            }

            var firstDates = new[] { col.DailyDataFrom, col.MinDataFrom, col.SecDataFrom, col.MsDataFrom }
                .Where(d => !RelInfoComplete.UnInitializedDTO(d)).ToList();
            return firstDates.Count > 0 ? (object)firstDates.Min().DateTime : string.Empty;
        }

        public object GetRelDataPointSync(string symbol, string column, DateTime date, string fillType, string frequency)
        {
            return GetRelConvPointSync(symbol, column, date, fillType, frequency, null, null);
        }

        public object GetRelConvPointSync(string symbol, string column, DateTime date, string fillType, string frequency, string currency, string uom)
        {
            var query = new StringBuilder();
            query.Append("&freq=").Append(Uri.EscapeDataString(frequency));
            query.Append("&date=").Append(date.ToString(DateFormat, CultureInfo.InvariantCulture));
            query.Append("&fill=").Append(Uri.EscapeDataString(fillType));
            if (!string.IsNullOrEmpty(currency))
            {
                query.Append("&currency=").Append(Uri.EscapeDataString(currency));
            }
            if (!string.IsNullOrEmpty(uom))
            {
                query.Append("&unit=").Append(Uri.EscapeDataString(uom));
            }

            string error;
            var preview = RequestValues(symbol, column, query.ToString(), out error);
            if (preview == null)
            {
                return error;
            }
            return preview.values.Count > 0 ? ToCellValue(preview.values[0]) : AddinConstants.NaN;
        }

        #endregion
    }
}
