using System;
using System.Collections.Generic;
using System.Linq;
using MIMICShared;
using Newtonsoft.Json;
using SelraVik.Models;
using SelraVik.Utils;
using TORNERO.MarketPlace;

namespace SelraVik.Class
{
    /// <summary>
    /// Fetches the metadata (currency, unit, description, expiry, ...) of a set of symbols, one
    /// lookup request per feed for the symbols not yet cached, and stores each symbol's values and
    /// metadata column list in the memory cache. Readers take the values from the cache afterwards.
    /// </summary>
    public class MpTimeSeriesGetMultiMetaData : QueryBase
    {
        /// <summary>
        /// Cached for every looked-up symbol, empty when the service returned nothing for it, so a
        /// symbol without metadata is not asked for again.
        /// </summary>
        private static readonly string[] REQUIRED_META_NAMES =
        {
            "mcd_currency", "mcd_unitsofmeasure", "mcd_expirationdate", "mcd_granularity", "mcd_contractsize", "mcd_description"
        };

        private readonly List<KeyValuePair<string, Dictionary<string, string>>> symbols =
            new List<KeyValuePair<string, Dictionary<string, string>>>();
        private readonly string email = "";
        private readonly string password = "";

        protected MpTimeSeriesGetMultiMetaData() : base(false, true, null) { }

        public MpTimeSeriesGetMultiMetaData(PreviewItem row, string email, string password)
            : this(email, password)
        {
            AddSymbol(row?.FeedName, row?.BasketRowSymbols);
        }

        public MpTimeSeriesGetMultiMetaData(List<BasketControlRow> rows, string email, string password)
            : this(email, password)
        {
            if (rows != null)
            {
                foreach (BasketControlRow row in rows)
                {
                    if (row != null && !row.BasketRowIsFunction)
                    {
                        AddSymbol(row.FeedName, row.BasketRowSymbols);
                    }
                }
            }
        }

        public MpTimeSeriesGetMultiMetaData(List<MpTimeSeriesSymbols> symbolColumns, string email, string password)
            : this(email, password)
        {
            if (symbolColumns != null)
            {
                foreach (MpTimeSeriesSymbols symbol in symbolColumns)
                {
                    if (symbol != null && !symbol.IsFormula)
                    {
                        AddSymbol(symbol.FeedName, symbol.KeyValues);
                    }
                }
            }
        }

        private MpTimeSeriesGetMultiMetaData(string email, string password) : base(false, true, null)
        {
            this.email = email;
            this.password = password;
        }

        private void AddSymbol(string feedName, Dictionary<string, string> keyValues)
        {
            if (string.IsNullOrWhiteSpace(feedName) || keyValues == null || keyValues.Count <= 0)
            {
                return;
            }
            symbols.Add(new KeyValuePair<string, Dictionary<string, string>>(feedName, keyValues));
        }

        protected override void Query()
        {
            foreach (var feedGroup in symbols.GroupBy(s => s.Key))
            {
                string feedName = feedGroup.Key;
                List<IDictionary<string, string>> rows = feedGroup.Select(s => (IDictionary<string, string>)s.Value).ToList();
                List<IDictionary<string, string>> unCachedRows = MemoryCacheHelper.GetMetaDataFromCache(feedName, rows);
                if (unCachedRows.Count <= 0)
                {
                    continue;
                }

                try
                {
                    string response = QueryMetaData(feedName, unCachedRows);
                    SaveMetaData(feedName, unCachedRows, response);
                }
                catch (Exception ex)
                {
                    Helper.LogError(string.Format("Failed to get the metadata of feed {0}, e={1}", feedName, ex.Message));
                }
            }
        }

        protected override void UpdateResults()
        {
        }

        /// <summary>
        /// POSTs the symbols as a JSON array of lower-cased key/value objects to the feed's
        /// metadata lookup and returns the reply, a JSON array of metadata objects.
        /// </summary>
        private string QueryMetaData(string feedName, List<IDictionary<string, string>> rows)
        {
            var payload = rows.Select(row => row.ToDictionary(kv => kv.Key.ToLower(), kv => (kv.Value ?? "").ToLower())).ToList();
            string url = LDSConstants.URL + feedName + LDSConstants.URL_MD + "lookup=true";
            var request = new SecurityRequest(email, password);
            return request.GetMetaData(url, LDSConstants.CONTENT_TYPE_JSON, JsonConvert.SerializeObject(payload));
        }

        /// <summary>
        /// Matches every requested symbol with the reply entry holding the same key values
        /// (ignoring case) and caches that entry's values; a symbol with no entry gets empty values.
        /// </summary>
        private static void SaveMetaData(string feedName, List<IDictionary<string, string>> rows, string response)
        {
            List<Dictionary<string, string>> replies = null;
            if (!string.IsNullOrWhiteSpace(response))
            {
                try
                {
                    replies = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(response);
                }
                catch (Exception ex)
                {
                    Helper.LogError(string.Format("Failed to parse the metadata of feed {0}, e={1}", feedName, ex.Message));
                }
            }
            if (replies == null)
            {
                replies = new List<Dictionary<string, string>>();
            }

            foreach (IDictionary<string, string> row in rows)
            {
                Dictionary<string, string> reply = replies.FirstOrDefault(r => r != null && IsSameSymbol(row, r));
                var meta = new Dictionary<string, string>();
                var metaColumns = new List<FeedFields>();
                if (reply != null)
                {
                    foreach (var pair in reply)
                    {
                        string name = pair.Key.TrimStart('@');
                        if (row.Keys.Any(k => k.Equals(name, StringComparison.OrdinalIgnoreCase)) || meta.ContainsKey(name))
                        {
                            continue;
                        }
                        meta[name] = pair.Value ?? "";
                        metaColumns.Add(FeedFields.InstantiateMetaColumn(name));
                    }
                }
                foreach (string name in REQUIRED_META_NAMES)
                {
                    if (!meta.ContainsKey(name))
                    {
                        meta[name] = "";
                    }
                }
                MemoryCacheHelper.SaveAllMetaDataToCache(meta, feedName, row);
                MemoryCacheHelper.SaveMetaColumnListForSymbol(metaColumns, feedName, row);
            }
        }

        private static bool IsSameSymbol(IDictionary<string, string> symbol, Dictionary<string, string> reply)
        {
            var replyIgnoreCase = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in reply)
            {
                replyIgnoreCase[pair.Key] = pair.Value;
            }
            foreach (var pair in symbol)
            {
                string value;
                if (!replyIgnoreCase.TryGetValue(pair.Key, out value) ||
                    !string.Equals(value ?? "", pair.Value ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
