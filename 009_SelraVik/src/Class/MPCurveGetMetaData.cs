/*
 * Looks up a contract root's currency, unit of measure and description for a feed and keeps them
 * in the memory cache under three suffixes. Query skips the network when all three entries are
 * already cached. Otherwise it GETs the contractroots resource, reduces the JSON with
 * GetMetaDataDictionary and writes the values through SaveAllRequiredMetaDataToCache. The static
 * helpers are shared: ParseJsonNode is also used by the upload metadata parser, and
 * GetMetaDataForRoot and GetPreviewMetaDataFromCache read the same entries back. UpdateResults
 * does nothing, so callers get the results only through the cache.
 */
using TORNERO.MarketPlace;
using MIMICShared;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraVik.Class
{
    public class MpCurveGetMetaData : QueryBase
    {
        #region Privates

        /// <summary>
        /// Supplies the feed name, and its key value serves as the root name. Query reads it
        /// without a null check, so it must be set through the public constructor.
        /// </summary>
        private RootPreviewItem BasketRow;
        private string Email = "";
        private string Password = "";

        #endregion

        #region Constructor

        protected MpCurveGetMetaData() { }

        public MpCurveGetMetaData(RootPreviewItem row, string email, string password)
        {
            BasketRow = row;
            Email = email;
            Password = password;
        }

        #endregion

        #region Overrides

        protected override void Query()
        {
            var feedName = BasketRow.FeedName;
            var keyValue = BasketRow.KeyValueStr;
            // Nothing is queried or cached for a row that lacks either the feed name or the key
            // value.
            if(string.IsNullOrWhiteSpace(feedName) || string.IsNullOrWhiteSpace(keyValue))
            {
                return;
            }

            // Counts as cached only when all three entries exist; if any one is missing, all three
            // are downloaded and written again.
            var loadFromCache = GetMetaDataFromCache(feedName, keyValue);
            if (!loadFromCache)
            {
                var resMetaData = QueryMetaData4Root(feedName, keyValue, Email, Password);
                // Even an empty response reaches ParseMetaData, which then writes "" for all three
                // entries.
                ParseMetaData(feedName, keyValue, resMetaData);
            }
        }

        /// <summary>
        /// Returns the raw JSON body. It returns "" when the request throws or the response has no
        /// stream; the error is logged, not thrown.
        /// </summary>
        protected string QueryMetaData4Root(string feedName, string rootName, string user, string psw)
        {
            try
            {
                var url = LDSConstants.URL + feedName + "/contractroots/" + rootName;
                var userName = user;
                var password = psw;

                var webRequest = Helper.GetHttpWebRequestForMP(url, userName, password, string.Empty, false, "GET");
                webRequest.Method = "Get";
                // 1800000 ms is 30 minutes.
                webRequest.Timeout = 1800000;

                var response = webRequest.GetResponse();
                // Logs the final response URI together with the X-API-RequestId header, which ties
                // each call to the server's request id.
                Helper.LogInfo("response URI is :" + response.ResponseUri.ToString() + "\r\n responseid is :" + response.Headers["X-API-RequestId"]);

                var responseStream = response.GetResponseStream();
                if (responseStream != null)
                {
                    var sr = new StreamReader(responseStream);
                    var resMetaData = sr.ReadToEnd();
                    return resMetaData;
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
            return "";
        }

        protected override void UpdateResults()
        {
        }

        #endregion



        #region  Tools

        /// <summary>
        /// When GetMetaDataDictionary yields an empty dictionary, all three entries are still
        /// written, each as "", because GetMetaDataValue returns "" for an empty map.
        /// </summary>
        public static void ParseMetaData(string feed, string rootName, string resMetaData)
        {
            var meta = GetMetaDataDictionary(feed, rootName, resMetaData);
            if(meta == null)
            {
                meta = new Dictionary<string, string>();
            }

            SaveAllRequiredMetaDataToCache(meta, feed, rootName);
        }

        /// <summary>
        /// Returns false and leaves "" in propertyValue when the object is null, the name is blank
        /// or the property is absent. Otherwise it returns true with the token's text, trimmed.
        /// </summary>
        public static bool ParseJsonNode(JObject root, string propertyName, out string propertyValue)
        {
            propertyValue = "";
            if (root == null || string.IsNullOrWhiteSpace(propertyName))
            {
                return false;
            }

            JToken node = null;
            var found = root.TryGetValue(propertyName, out node);
            if (!found)
            {
                return false;
            }

            propertyValue = node.ToString().Trim();
            return true;
        }


        /// <summary>
        /// Fills the map only when the response names the requested feed and root and its
        /// properties object holds all three mcd_ entries. Any mismatch, missing piece or parse
        /// error returns an empty dictionary, so the result is all or nothing.
        /// </summary>
        private static Dictionary<string, string> GetMetaDataDictionary(string feedName, string rootName, string resMetaData)
        {
            var result = new Dictionary<string, string>();
            var rawMeta = new Dictionary<string, string>();

            try
            {
                var metaRoot = JObject.Parse(resMetaData);
                string feed_name = "";
                var bPrepare = ParseJsonNode(metaRoot, "feedName", out feed_name);
                // The feed name in the response must match the requested one, ignoring case under
                // the current culture, or the response is discarded.
                if (!bPrepare || !feed_name.Equals(feedName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return result;
                }

                string root_name = "";
                bPrepare = ParseJsonNode(metaRoot, "root", out root_name);
                if (!bPrepare || !root_name.Equals(rootName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return result;
                }

                JToken metaProperties = null;
                var found = metaRoot.TryGetValue("properties", out metaProperties);
                if (!found)
                {
                    return result;
                }

                var properties = metaProperties as JObject;

                if (properties == null)
                {
                    return result;
                }

                string unit = "";
                bPrepare = ParseJsonNode(properties, "mcd_unitsofmeasure", out unit);
                if (!bPrepare)
                {
                    return result;
                }

                rawMeta["mcd_unitsofmeasure"] = unit;

                var currency = "";
                bPrepare = ParseJsonNode(properties, "mcd_currency", out currency);
                if (!bPrepare)
                {
                    return result;
                }

                rawMeta["mcd_currency"] = currency;

                var desc = "";
                bPrepare = ParseJsonNode(properties, "mcd_rootdescription", out desc);
                if (!bPrepare)
                {
                    return result;
                }

                rawMeta["mcd_rootdescription"] = desc;
            }
            catch (Exception ex)
            {
                // Logs the full response text with the error at debug level; the caller then gets
                // an empty dictionary.
                Helper.LogDebug(string.Format("Error occured while parse json string {0}, {1}", resMetaData, ex.Message));
                return result;
            }

            // The first pass copies every key in lower case; if two keys differ only in case, the
            // first one's value wins.
            var lowerMap = new Dictionary<string, string>();
            foreach (var pair in rawMeta)
            {
                var key = pair.Key.ToLower();
                if (!lowerMap.ContainsKey(key))
                {
                    lowerMap.Add(key, pair.Value);
                }
            }

            // The second pass adds an "@"-prefixed copy of each mcd_ key. For example,
            // mcd_currency = X also yields @mcd_currency = X, so a complete response produces six
            // entries. Keys without the prefix already exist from the first pass and are skipped.
            foreach (var pair in rawMeta)
            {
                var key = pair.Key.ToLower();
                if (key.StartsWith("mcd_"))
                {
                    key = "@" + key;
                }
                if (!lowerMap.ContainsKey(key))
                {
                    lowerMap.Add(key, pair.Value);
                }
            }

            return lowerMap;
        }
        
        /// <summary>
        /// Returns null when nothing is cached for this feed, root and suffix, otherwise the
        /// entry's text; GetMetaDataFromCache treats null as "not cached".
        /// </summary>
        public static string GetMetaDataForRoot(string feedName, string rootName, string metaCacheSuffix)
        {
            var obj = MemoryCacheHelper.GetRootMetaDataCache(feedName, rootName, metaCacheSuffix);
            if (obj == null)
            {
                return null;
            }

            return obj.ToString();
        }

        private static bool GetMetaDataFromCache(string feedName, string rootName)
        {
            var metaValue = GetMetaDataForRoot(feedName, rootName, "_ROOT_CURRENCY");
            if (metaValue == null)
            {
                return false;
            }

            metaValue = GetMetaDataForRoot(feedName, rootName, "_ROOT_UOM");
            if (metaValue == null)
            {
                return false;
            }

            metaValue = GetMetaDataForRoot(feedName, rootName, "_ROOT_DESC");
            if (metaValue == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always returns the three keys mcd_currency, mcd_unitsofmeasure and mcd_description,
        /// using "" for any entry that is not cached.
        /// </summary>
        public Dictionary<string, string> GetPreviewMetaDataFromCache(string feedName, string rootName)
        {
            var meta = new Dictionary<string, string>();
            var metaValue = GetMetaDataForRoot(feedName, rootName, "_ROOT_CURRENCY");

            if (metaValue != null)
            {
                meta["mcd_currency"] = metaValue;
            }
            else
            {
                meta["mcd_currency"] = "";
            }

            metaValue = GetMetaDataForRoot(feedName, rootName, "_ROOT_UOM");
            if (metaValue != null)
            {
                meta["mcd_unitsofmeasure"] = metaValue;
            }
            else
            {
                meta["mcd_unitsofmeasure"] = "";
            }

            metaValue = GetMetaDataForRoot(feedName, rootName, "_ROOT_DESC");
            if (metaValue != null)
            {
                meta["mcd_description"] = metaValue;
            }
            else
            {
                meta["mcd_description"] = "";
            }

            return meta;
        }

        /// <summary>
        /// The root's description comes under "mcd_rootdescription", as GetMetaDataDictionary
        /// stores it.
        /// </summary>
        private static void SaveAllRequiredMetaDataToCache(Dictionary<string, string> meta, string feed, string rootName)
        {
            // Each value comes from GetMetaDataValue, which checks the "@" key first. For example,
            // mcd_currency is read from @mcd_currency when present.
            MIMICShared.MemoryCacheHelper.SaveRootMetaDataCache(GetMetaDataValue(meta,"mcd_currency"), feed, rootName, "_ROOT_CURRENCY");
            MIMICShared.MemoryCacheHelper.SaveRootMetaDataCache(GetMetaDataValue(meta, "mcd_unitsofmeasure"), feed, rootName, "_ROOT_UOM");
            MIMICShared.MemoryCacheHelper.SaveRootMetaDataCache(GetMetaDataValue(meta, "mcd_rootdescription"), feed, rootName, "_ROOT_DESC");
        }

        /// <summary>
        /// Returns "" for a null or empty map or a blank name. Otherwise it prefers "@" + name,
        /// falls back to the plain name, and returns "" when neither key exists.
        /// </summary>
        private static string GetMetaDataValue(Dictionary<string, string> meta, string metaName)
        {
            var result = "";
            if (meta == null || meta.Count <= 0 || string.IsNullOrWhiteSpace(metaName))
            {
                return result;
            }

            var metaNameWithAt = "@" + metaName;
            if (meta.ContainsKey(metaNameWithAt))
            {
                result = meta[metaNameWithAt];
            }
            else if (meta.ContainsKey(metaName))
            {
                result = meta[metaName];
            }

            return result;
        }

        #endregion
    }
}
