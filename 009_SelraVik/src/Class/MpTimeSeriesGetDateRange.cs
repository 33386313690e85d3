using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MIMICShared;
using Newtonsoft.Json.Linq;
using SelraVik.Services;
using SelraVik.Utils;
using TORNERO.MarketPlace;

namespace SelraVik.Class
{
    /// <summary>
    /// Asks the feed for the first and last date it holds for one symbol (POST feeds/{feed}/ts/range
    /// with the symbol's keys as a form body; the reply is a JSON object with fromDateTime and
    /// toDateTime). Results are kept in LDSConstants.FeedDateRangeCache per feed and symbol.
    /// </summary>
    public class MpTimeSeriesGetDateRange : QueryBase
    {
        private readonly string feedName;
        private readonly Dictionary<string, string> keyValues;
        private readonly string email;
        private readonly string password;

        public string StartDate { get; private set; }
        public string EndDate { get; private set; }

        public MpTimeSeriesGetDateRange(string feedName, Dictionary<string, string> keyValues, string email, string password)
            : base(false, true, null)
        {
            this.feedName = feedName;
            this.keyValues = keyValues ?? new Dictionary<string, string>();
            this.email = email;
            this.password = password;
        }

        public static void ClearDateRangeCache()
        {
            LDSConstants.FeedDateRangeCache.Clear();
        }

        private string CacheKey
        {
            get
            {
                return feedName + "|" + string.Join("||", keyValues.OrderBy(kv => kv.Key).Select(kv => kv.Key + "|" + kv.Value));
            }
        }

        protected override void Query()
        {
            if (string.IsNullOrWhiteSpace(feedName) || keyValues.Count <= 0)
            {
                return;
            }

            var cached = LDSConstants.FeedDateRangeCache[CacheKey] as Tuple<string, string>;
            if (cached != null)
            {
                StartDate = cached.Item1;
                EndDate = cached.Item2;
                return;
            }

            try
            {
                string body = BuildKeysBody(keyValues);
                string url = LDSConstants.URL + feedName + LDSConstants.URL_RANGE;
                var request = new SecurityRequest(email, password);
                string response = request.GetData(url, body, LDSConstants.CONTENT_TYPE_JSON, LDSConstants.CONTENT_TYPE_WWW_FORM_URL_ENCODED);
                if (string.IsNullOrWhiteSpace(response))
                {
                    return;
                }
                JObject range = JObject.Parse(response);
                StartDate = (string)range[LDSConstants.FROM_DATE];
                EndDate = (string)range[LDSConstants.TO_DATE];
                LDSConstants.FeedDateRangeCache[CacheKey] = Tuple.Create(StartDate, EndDate);
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Failed to get the date range of feed {0}, e={1}", feedName, ex.Message));
            }
        }

        /// <summary>
        /// The form body naming one symbol by its keys: key=value pairs joined by '&amp;', each value
        /// escaped for the API and URL-encoded.
        /// </summary>
        public static string BuildKeysBody(Dictionary<string, string> keyValues)
        {
            return string.Join("&", keyValues.Select(kv =>
                kv.Key + "=" + HttpUtility.UrlEncode(ExcelDataServiceBase.EscapeCharsInValue4Api(kv.Value ?? ""))));
        }

        protected override void UpdateResults()
        {
        }
    }
}
