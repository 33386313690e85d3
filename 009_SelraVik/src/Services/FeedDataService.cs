/*
 * Loads a feed's metadata and key lists from a web service, parses the JSON with Newtonsoft, and
 * keeps the results in MemoryCacheHelper and LDSConstants.FeedTotPageCache. Each request is sent
 * through a SecurityRequest built from the caller's email and password. GetFeedMetaDataParse has
 * to run before GetFeedKeyValues can do anything, because key values are fetched only after
 * ParseFeedMetaData has cached the feed's key columns. The public accessors for time unit, trading
 * days and currency first read the cache. On a miss they run the metadata parse once and read the
 * cache again. RTDHelper.TotSymsOfCurrentFeed is shared state: it is written while parsing a key
 * page or restoring one from the page cache.
 */
using TORNERO.MarketPlace;
using MIMICShared;
using SelraVik.Class;
using EvdaNex.RTD;
using Newtonsoft.Json.Linq;
using Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace SelraVik.Services
{
    public static class FeedDataService
    {

        /// <summary>
        /// Runs two independent fetches: the feed endpoint supplies the column lists and time unit,
        /// and the /md endpoint supplies the trading calendar and currency. Each fetch skips the
        /// network when its own cache entries are already present, so calling this again on a fully
        /// cached feed costs nothing.
        /// </summary>
        public static void GetFeedMetaDataParse(String feedName, String email, String password)
        {
            if (String.IsNullOrEmpty(feedName))
                return;

            ParseFeedMetaData(feedName, email, password);
            ParseFeedMetaDataProperties(feedName, email, password);

        }

        /// <summary>
        /// Restores TotSymsOfCurrentFeed for a page that GetFeedKeyValues has already cached, so
        /// the total matches the page being shown; on a cache miss the current value is left as it
        /// is.
        /// </summary>
        public static void ResetTotalPageNumberFromCache(string feedname, Int32 page, string filter)
        {
            // Uses the same key generator as GetFeedKeyValues, so a page is identified by feed,
            // page and filter together.
            string CacheKey = MemoryCacheHelper.GenerateFeedKeyValesCacheKeyForPage(feedname, page, filter);
            var cachedPageNo = LDSConstants.FeedTotPageCache[CacheKey];

            if (cachedPageNo != null)
            {
                RTDHelper.TotSymsOfCurrentFeed = (int)cachedPageNo;
            }
        }

        /// <summary>
        /// Returns nothing; it ensures that one page of key/value sets is in the page cache and
        /// that the page's total is stored beside it. It needs the key column list that
        /// ParseFeedMetaData caches, and does not fetch that list itself.
        /// </summary>
        public static void GetFeedKeyValues(String feedName, String email, String password, Int32 page, string filter)
        {

            // for keys not set. sign the feeds as all keys.
            List<FeedFields> keyList = (List<FeedFields>)MemoryCacheHelper.GetFeedColumnList(feedName);
            if (keyList == null || keyList.Count == 0)
            {
                // A feed with no cached key columns counts as a single series, so nothing is
                // requested.
                RTDHelper.TotSymsOfCurrentFeed = 1;
                return;
            }

            var feedColumnValuesList = (List<FeedKeyValueOneSet>)MemoryCacheHelper.GetFeedKeyValuesFromCacheForPage(feedName, page, filter);
            // Cache miss. With feed "F", an empty filter, key columns A and B, and page 2, the URL
            // becomes URL + "F/keys?A=&B=&limit=" + PageSize + "&page=2&desc=true".
            if (feedColumnValuesList == null)
            {
                feedColumnValuesList = new List<FeedKeyValueOneSet>();
                string filterParameter;
                filterParameter = GetFilterParameter(filter, keyList);
                string url = LDSConstants.URL + feedName + "/keys?" + filterParameter + "&limit=" + RTDHelper.PageSize + "&page=" + page + "&desc=true";
                SecurityRequest securityRequest = new SecurityRequest(email, password);
                // A failed request or parse clears this flag so nothing is cached and the next
                // call for this page tries again.
                bool isCanCacheColumnList = true;
                String input = string.Empty;

                try
                {
                    input = securityRequest.GetData(url, string.Empty, "GET");
                    // Parsing may overwrite TotSymsOfCurrentFeed from a totRecords entry, and that
                    // value is what gets stored as the page total below; if the response has no
                    // such entry, whatever total was already set is stored.
                    ParseJSon4Keys(input, ref feedColumnValuesList);
                }
                catch (Exception ex)
                {
                    LogUtils.LogError(ex);
                    isCanCacheColumnList = false;
                }

                if (isCanCacheColumnList)
                {
                    // An empty list is cached too, for example when the body is "null", so that
                    // page is not requested again.
                    MemoryCacheHelper.SaveFeedKeyValuesToCacheForPage(feedColumnValuesList, feedName, page, filter);
                    string CacheKey = MemoryCacheHelper.GenerateFeedKeyValesCacheKeyForPage(feedName, page, filter);
                    LDSConstants.FeedTotPageCache[CacheKey] = RTDHelper.TotSymsOfCurrentFeed;

                }
            }
        }

        /// <summary>
        /// A non-empty filter is returned unchanged. With no filter, every key column gets an empty
        /// parameter: columns A and B give "A=&amp;B=".
        /// </summary>
        private static string GetFilterParameter(string filter, List<FeedFields> keyList)
        {
            if (string.IsNullOrEmpty(filter))
            {
                var stringBuilder = new StringBuilder();
                foreach (var feedFields in keyList)
                {
                    if (stringBuilder.Length > 0) stringBuilder.Append("&");
                    stringBuilder.Append(feedFields.fieldName + "=");
                }
                filter = stringBuilder.ToString();
            }
            return filter;
        }

        /// <summary>
        /// MILLISECOND and SECOND also count as intraday, because ConvertTimeUnitToString maps them
        /// to "Minutes".
        /// </summary>
        public static bool IsIntradayFeed(String feedName, String email, String password)
        {
            String defaultTimeUnit = GetDefaultTimeUnitForFeed(feedName, email, password);
            if (defaultTimeUnit.Equals("Hours") || defaultTimeUnit.Equals("Minutes"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns one of the display names from ConvertTimeUnitToString, and "Days" when no time
        /// unit can be obtained.
        /// </summary>
        public static String GetDefaultTimeUnitForFeed(String feedName, String email, String password) {
            object timeUnit = MemoryCacheHelper.GetFeedMetaDataCache(feedName, "_TIMEUNIT");
            if (timeUnit == null)
            {
                GetFeedMetaDataParse(feedName, email, password);
                timeUnit = MemoryCacheHelper.GetFeedMetaDataCache(feedName, "_TIMEUNIT");
            }
            return ConvertTimeUnitToString(timeUnit);
        }

        /// <summary>
        /// Returns the day count for the trading calendar that SaveMetaDataToCache stores as "5" or
        /// "7".
        /// </summary>
        public static int GetDefaultTradingPatternDaysForFeed(String feedName, String email, String password)
        {
            object tradingPatternDays = MemoryCacheHelper.GetFeedMetaDataCache(feedName, "_TPDAYS");
            if (tradingPatternDays == null)
            {
                GetFeedMetaDataParse(feedName, email, password);
                tradingPatternDays = MemoryCacheHelper.GetFeedMetaDataCache(feedName, "_TPDAYS");
            }

            // The default of 7 applies only when nothing is cached. Once a value is cached,
            // TryParse overwrites lookBackPeriod and sets it to 0 if the text is not an integer.
            int lookBackPeriod = 7;
            if (tradingPatternDays != null)
                Int32.TryParse(tradingPatternDays.ToString(), NumberStyles.Integer,
                               CultureInfo.InvariantCulture, out lookBackPeriod);

            return lookBackPeriod;
        }


        #region Private Functions       

        //parse feed meta data, cache column list.
        private static void ParseFeedMetaData(String feedName, String email, String password)
        {
            // Fetches the feed description with MCD metadata and splits its fields into key,
            // regular value, and meta column lists. It also caches the raw time unit. Any failure
            // is logged and nothing is cached.
            try
            {
                if (feedName == null)
                    return;
                // The fetch is skipped only when key columns are already cached, so a feed without
                // key columns is requested again on every call.
                List<FeedFields> keyList = (List<FeedFields>)MemoryCacheHelper.GetFeedColumnList(feedName);
                if (keyList == null || keyList.Count == 0)
                {
                    string url = LDSConstants.URL + feedName + "?includeMCDMeta=true";
                    SecurityRequest securityRequest = new SecurityRequest(email, password);
                    var feedDataResponse = JObject.Parse(securityRequest.GetData(url, string.Empty, "GET"));
                    JArray fields;
                    var fieldsElement = feedDataResponse["fields"];

                    // A single field object is wrapped in a one-element array, so the loop handles
                    // both shapes.
                    if (fieldsElement is JArray)
                        fields = (JArray)feedDataResponse["fields"];
                    else
                        fields = new JArray(fieldsElement);

                    keyList = new List<FeedFields>();
                    var regularFieldList = new List<FeedFields>();
                    List<FeedFields> metaList = new List<FeedFields>();
                    if (fields != null)
                    {
                        foreach (var item in fields)
                        {
                            string feedFieldType;
                            try
                            {
                                feedFieldType = (string)item["type"] ?? string.Empty;
                            }
                            catch (Exception ex)
                            {
                                break;
                            }

                            // Field types are compared case-insensitively: k goes to the key list,
                            // v to the regular list, and d to the meta list with IsMetaColumn set.
                            // Any other type is ignored.
                            if (feedFieldType.ToLower() == "k" || feedFieldType.ToLower() == "v" ||
                                feedFieldType.ToLower() == "d")
                            {
                                string fieldName = (string)item["fieldName"];

                                var feedFields = new FeedFields
                                    {
                                        fieldName = fieldName,
                                        type = (string) item["type"],
                                        fieldDataType = (string) item["fieldDataType"],
                                        fieldValue = (string) item["fieldDataType"]
                                    };
                                if (feedFieldType.ToLower() == "k")
                                {
                                    keyList.Add(feedFields);
                                }
                                else if (feedFieldType.ToLower() == "v")
                                    regularFieldList.Add(feedFields);
                                else
                                {
                                    feedFields.IsMetaColumn = true;
                                    metaList.Add(feedFields);
                                }
                            }
                        }
                    }
                    // Each mcdMetadata entry is a plain string that becomes a meta column, with
                    // the string as both name and value; a single value is wrapped like the fields
                    // above.
                    var mcdElement = feedDataResponse["mcdMetadata"];
                    fields = mcdElement as JArray ?? (mcdElement == null ? null : new JArray(mcdElement));
                    if (fields != null)
                    {
                        foreach (var item in fields)
                        {
                            var fieldName = (string)item;

                            var feedFields = new FeedFields
                            {
                                fieldName = fieldName,
                                fieldValue = fieldName,
                                IsMetaColumn = true
                            };
                            metaList.Add(feedFields);
                        }
                    }
                    // All three lists are saved even when they are empty. An empty key list makes
                    // GetFeedKeyValues treat the feed as one series.
                    MemoryCacheHelper.SaveFeedMetaColumnList(metaList, feedName);
                    MemoryCacheHelper.SaveFeedColumnList(keyList, feedName);
                    MemoryCacheHelper.SaveFeedRegularColumnListForFeed(regularFieldList, feedName);
                    // ParseMetaData returns an empty string when timeUnits is missing. That empty
                    // string is cached, so GetDefaultTimeUnitForFeed stops refetching, and
                    // ConvertTimeUnitToString turns it into "Days".
                    string timeUnit = ParseMetaData(feedDataResponse, "timeUnits");
                    if (timeUnit != null)
                    {
                        MemoryCacheHelper.SaveFeedMetaDataCache(timeUnit, feedName, "_TIMEUNIT");
                    }
                }
            }
            catch (Exception ex)
            {
                // After an error the cache stays empty, so the accessors read null again and fall
                // back to their defaults.
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// The trading calendar is reduced to a day count: a value of exactly five characters is
        /// stored as "5", and anything else, including a missing value, as "7". Other properties
        /// are cached as their text.
        /// </summary>
        private static void SaveMetaDataToCache(JToken properties, string propertyName, String feedName, string cacheSuffix)
        {
            String metaData = ParseMetaData(properties, propertyName);
            if (propertyName.Equals("mcd_tradingcalendar", StringComparison.CurrentCultureIgnoreCase))
            {
                String tradingPattern = "7";
                if (!String.IsNullOrEmpty(metaData) && metaData.Length == 5)
                    tradingPattern = "5";
                MemoryCacheHelper.SaveFeedMetaDataCache(tradingPattern, feedName, cacheSuffix);
            }
            else
                MemoryCacheHelper.SaveFeedMetaDataCache(metaData, feedName, cacheSuffix);
        }

        /// <summary>
        /// Looks up the property, then the same name with an "@" prefix. It returns null only for
        /// null properties or a blank name; a missing property gives an empty string.
        /// </summary>
        private static String ParseMetaData(JToken properties, String propertyName)
        {
            if (properties == null)
                return null;
            if (String.IsNullOrWhiteSpace(propertyName))
                return null;
            var tradingCalendar = properties[propertyName];
            if (tradingCalendar == null)
            {
                propertyName = "@" + propertyName;
                tradingCalendar = properties[propertyName];
            }
            string timeUnit = string.Empty;
            if (tradingCalendar != null)
            {
                timeUnit = (string)tradingCalendar;
            }
            return timeUnit;
        }



        /// <summary>
        /// Requests /md only when either _TPDAYS or _ROOT_CURRENCY is not cached, and reads the
        /// properties of the first array element. An empty body returns without caching, so the
        /// next call fetches again.
        /// </summary>
        private static void ParseFeedMetaDataProperties(String feedName, String email, String password)
        {
            try
            {
                if (String.IsNullOrEmpty(feedName))
                {
                    return;
                }
                if (MemoryCacheHelper.GetFeedMetaDataCache(feedName, "_TPDAYS") != null && MemoryCacheHelper.GetFeedMetaDataCache(feedName, "_ROOT_CURRENCY") != null)
                {
                    return;
                }
                string url = LDSConstants.URL + feedName + "/md";
                SecurityRequest securityRequest = new SecurityRequest(email, password);
                string strMetaData = securityRequest.GetData(url, string.Empty, "GET");
                if (String.IsNullOrEmpty(strMetaData))
                {
                    return;
                }

                var mainMetaData = JArray.Parse(strMetaData);
                // An empty array makes this index fail; the exception is logged by the catch
                // below.
                var properties = mainMetaData[0]["properties"];

                SaveMetaDataToCache(properties, "mcd_tradingcalendar", feedName, "_TPDAYS");
                SaveMetaDataToCache(properties, "mcd_currency", feedName, "_ROOT_CURRENCY");
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }

        }

        /// <summary>
        /// Fills the list with one FeedKeyValueOneSet per item. An item whose keys hold exactly one
        /// pair named totRecords is not added; its value sets TotSymsOfCurrentFeed instead, or 0 if
        /// it is not an integer. For example, totRecords "42" plus one item with key A and desc "d"
        /// gives a total of 42 and a list with one set whose Desc is "d".
        /// </summary>
        private static void ParseJSon4Keys(String strResponse, ref List<FeedKeyValueOneSet> feedFieldValueList)
        {
            if (string.IsNullOrEmpty(strResponse) || strResponse.Trim().ToLower().Equals("null"))
            {
                return;
            }

            // The body is first read as an array, then as an object holding "matches". If that
            // also fails, the exception reaches GetFeedKeyValues, which logs it and skips caching.
            JArray info;
            try
            {
                info = JArray.Parse(strResponse);
            }
            catch (Exception ex)
            {
                var jsonObject = JObject.Parse(strResponse);

                var fieldsElement = jsonObject["matches"];

                if (fieldsElement is JArray)
                    info = (JArray) jsonObject["matches"];
                else
                    info = new JArray(fieldsElement);
            }

            if (info != null)
            {
                foreach (var item in info)
                {                    
                    var keys = item["keys"];

                    // A single key object is wrapped, so an item with one pair gives a set of
                    // length 1.
                    var arr = keys as JArray ?? new JArray(keys);

                    var feedKeyValuesInOneSet = new FeedKeyValueOneSet
                        {
                            KeyValueOneSet = new FeedFieldValues[arr.Count]
                        };

                    bool isTotalRecordsEntry = false;
                    int lenthOfKeyValueOneSet = arr.Count;

                    for (int i = 0; i < arr.Count; i++)
                    {
                        var obj = (JObject)arr[i];
                        var feedFieldValues = new FeedFieldValues
                            {
                                key = (string) obj["key"],
                                value = (string) obj["value"],                                
                            };
                        feedKeyValuesInOneSet.KeyValueOneSet[i] = feedFieldValues;

                        if (lenthOfKeyValueOneSet == 1 && feedFieldValues.key.Equals("totRecords", StringComparison.CurrentCultureIgnoreCase))
                        {
                            isTotalRecordsEntry = true;
                            int totalSymbolOfFeed;
                            Int32.TryParse(feedFieldValues.value, out totalSymbolOfFeed);
                            RTDHelper.TotSymsOfCurrentFeed = totalSymbolOfFeed;
                        }
                    }

                    if (!isTotalRecordsEntry)
                    {
                        feedKeyValuesInOneSet.Desc = (string) item["desc"];

                        feedFieldValueList.Add(feedKeyValuesInOneSet);
                    }
                }
            }
        }

        /// <summary>
        /// Returns "" for an empty or "null" body or a parse error, null for an empty array, and
        /// otherwise the first element's mcd_description.
        /// </summary>
        private static String ParseJSon4Desc(String strResponse)
        {
            if (string.IsNullOrEmpty(strResponse) || strResponse.Trim().ToLower().Equals("null"))
            {
                return "";
            }
            try
            {
                var info = JArray.Parse(strResponse);
                if (info.Count < 1)
                    return null;
                return (string)info[0]["mcd_description"];
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            return "";
        }

        /// <summary>
        /// The match is case-sensitive on upper-case names, and the sub-minute units collapse to
        /// "Minutes". Null, empty or unknown values give "Days".
        /// </summary>
        private static String ConvertTimeUnitToString(Object cachedTimeUnit)
        {
            if (cachedTimeUnit == null) return "Days";
            switch ((string)cachedTimeUnit)
            {
                case "MILLISECOND":
                case "SECOND":
                case "MINUTE":
                    return "Minutes";
                case "HOUR":
                    return "Hours";
                case "DAY":
                    return "Days";
                case "WEEK":
                    return "Weeks";
                case "MONTH":
                    return "Months";
                case "QUARTER":
                    return "Quarters";
                case "YEAR":
                    return "Years";
                default:
                    return "Days";
            }
        }

        /// <summary>
        /// Fetches with the credentials stored in RTDHelper. A feed whose /md has no currency
        /// caches an empty string, so this returns false without fetching again.
        /// </summary>
        public static bool hasCurrencyParam(string feedName)
        {
            object ifHasCurrency = MemoryCacheHelper.GetFeedMetaDataCache(feedName, "_ROOT_CURRENCY");
            if (ifHasCurrency == null)
            {
                GetFeedMetaDataParse(feedName, RTDHelper.RTDUserName, RTDHelper.RTDPassword);
                ifHasCurrency = MemoryCacheHelper.GetFeedMetaDataCache(feedName, "_ROOT_CURRENCY");
            }

            if (ifHasCurrency == null || ifHasCurrency.ToString().Equals(""))
            return false;

            return true;
        }
        #endregion
    }
}
