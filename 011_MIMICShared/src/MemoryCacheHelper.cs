/*
 * Keeps process-wide lookup data in static Hashtables: quick-search results, root lists and root
 * metadata, feed column lists, feed key values and their pages, per-symbol metadata, and
 * time-series profile JSON. Each Save/Get pair builds the same string key from its arguments with
 * a Generate...Key method and then writes or reads one table. A Get therefore returns null
 * whenever the matching Save has not run or the entry was cleared. Callers must pass the same feed
 * name, page, filter or symbol key values to both sides. Entries are cleared per feed by substring
 * match on keys, one at a time, or all at once through ClearCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvdaNex.RTD;

namespace MIMICShared
{
    public class MemoryCacheHelper
    {
        /// <summary>
        /// Entry limit for each of the two quick-search tables; reaching it empties the whole table
        /// rather than evicting single entries.
        /// </summary>
        private static readonly int QUICK_SEARCH_CACHE_MAX_SIZE = 200;
        /// <summary>
        /// The Hashtable indexer returns null for a missing key, which is how every Get method here
        /// reports a miss; all tables are static, so every caller in the process shares them.
        /// </summary>
        private static Hashtable QuickSearchCache = new Hashtable();
        private static Hashtable CurveQuickSearchCache = new Hashtable();
        /// <summary>
        /// Holds both root lists (feed + "_ROOTS") and root metadata (feed|root + suffix);
        /// ClearRootValuesCache removes both kinds for a feed.
        /// </summary>
        private static Hashtable RootValuesCache = new Hashtable();
        /// <summary>
        /// Shared by column lists, key values, paged key values and feed metadata; only the
        /// suffixes in their keys keep them apart.
        /// </summary>
        private static Hashtable FeedValuesCache = new Hashtable();
        /// <summary>
        /// Per-symbol metadata values and meta column lists, keyed by GenerateSymbolDataCacheKey.
        /// </summary>
        private static Hashtable FeedSymbolValuesCache = new Hashtable();
        /// <summary>
        /// Profile list and profile details JSON, told apart by their fixed key text.
        /// </summary>
        private static Hashtable ProfileCache = new Hashtable();

        public static string GenerateQuickSearchCacheKey(string searchKey, int page)
        {
            // The suffix itself starts with an underscore, so "oil" and page 2 give
            // "oil_2__QUICKSEARCH".
            return string.Format("{0}_{1}_{2}", searchKey, page, "_QUICKSEARCH");
        }
        public static string GenerateCurveQuickSearchCacheKey(string searchKey, int page)
        {
            return string.Format("{0}_{1}_{2}", searchKey, page, "_CURVEQUICKSEARCH");
        }

        /// <summary>
        /// Overwrites any earlier result stored for the same search key and page.
        /// </summary>
        public static void SaveQuickSearchCache(object symbols, string searchKey, int page)
        {
            // Once 200 entries exist the table is emptied before the new one is added, so it never
            // holds more than 200 and every older result is lost at that point.
            if (QuickSearchCache.Count >= QUICK_SEARCH_CACHE_MAX_SIZE)
            {
                QuickSearchCache.Clear();
            }

            var quickSearchKey = GenerateQuickSearchCacheKey(searchKey, page);
            QuickSearchCache[quickSearchKey] = symbols;
        }
        public static void SaveCurveQuickSearchCache(object roots, string searchKey, int page)
        {
            // Same cap and wholesale clearing as SaveQuickSearchCache, counted separately for this
            // table.
            if (CurveQuickSearchCache.Count >= QUICK_SEARCH_CACHE_MAX_SIZE)
            {
                CurveQuickSearchCache.Clear();
            }

            var quickSearchKey = GenerateCurveQuickSearchCacheKey(searchKey, page);
            CurveQuickSearchCache[quickSearchKey] = roots;
        }

        public static object GetQuickSearchCache(string searchKey, int page)
        {
            var quickSearchKey = GenerateQuickSearchCacheKey(searchKey, page);
            // Null on a miss, including after the size cap emptied the table.
            return QuickSearchCache[quickSearchKey];
        }
        public static object GetCurveQuickSearchCache(string searchKey, int page)
        {
            var quickSearchKey = GenerateCurveQuickSearchCacheKey(searchKey, page);
            return CurveQuickSearchCache[quickSearchKey];
        }

        public static void ClearRootValuesCache(string feedName)
        { 
            // Keys are copied into a list first because removing from a Hashtable while
            // enumerating its Keys throws InvalidOperationException. Matching is by substring, so
            // clearing "F1" also removes a key such as "F10_ROOTS".
            var objectKeys = RootValuesCache.Keys.OfType<object>().Where(o => o.ToString().Contains(feedName)).ToList();
            foreach (var o in objectKeys)
            {
                RootValuesCache.Remove(o);
            }
        }

        public static void ClearRootCache()
        {
            // Empties root lists and root metadata for every feed at once.
            RootValuesCache.Clear();
        }

        public static string GenerateRootDataCacheKey(string feedName)
        {
            return feedName + "_ROOTS";
        }

        public static void SaveRootDataCache(object roots, string feedName)
        {
            var rootDataKey = GenerateRootDataCacheKey(feedName);
            RootValuesCache[rootDataKey] = roots;
        }

        /// <summary>
        /// Returns null when no root list was saved for the feed or it has since been cleared.
        /// </summary>
        public static object GetRootDataCache(string feedName)
        {
            var rootDataKey = GenerateRootDataCacheKey(feedName);
            return RootValuesCache[rootDataKey];
        }

        public static string GenerateRootMetaDataCacheKey(string feedName, string rootName, string metaCacheSuffix)
        {
            // No separator before the suffix: feed "F", root "R" and suffix "_X" give "F|R_X".
            return feedName + "|" + rootName + metaCacheSuffix;
        }
        public static void SaveRootMetaDataCache(string metaValue, string feedName, string rootName, string metaCacheSuffix)
        {
            var rootMetaDataKey = GenerateRootMetaDataCacheKey(feedName, rootName, metaCacheSuffix);
            RootValuesCache[rootMetaDataKey] = metaValue;
        }

        public static object GetRootMetaDataCache(string feedName, string rootName, string metaCacheSuffix)
        {
            var rootMetaDataKey = GenerateRootMetaDataCacheKey(feedName, rootName, metaCacheSuffix);
            return RootValuesCache[rootMetaDataKey];
        }

        //Clear Feed Cache
        public static void ClearFeedCache(string feedName)
        {
            // Same snapshot-then-remove approach and substring matching as ClearRootValuesCache,
            // covering the feed's column lists, key values, pages and metadata.
            var objectKeys = FeedValuesCache.Keys.OfType<object>().Where(o => o.ToString().Contains(feedName)).ToList();
            foreach (var o in objectKeys)
            {
                FeedValuesCache.Remove(o);
            }
        }

        //Feed
        public static void SaveFeedRegularColumnListForFeed(object feedColumnList, string feedName)
        {
            // Regular columns go under "feed|_COL", meta columns under "feed|_METACOL" and the
            // full list under "feed|" with an empty suffix; all three live in FeedValuesCache.
            var feedColumnsCacheKey = GenerateFeedColumnListCacheKey(feedName, "_COL");
            FeedValuesCache[feedColumnsCacheKey] = feedColumnList;
        }

        public static object GetFeedRegularColumnList(string feedName)
        {
            var feedColumnsCacheKey = GenerateFeedColumnListCacheKey(feedName, "_COL");
            return FeedValuesCache[feedColumnsCacheKey];
        }

        public static void SaveFeedMetaColumnList(object feedMetaColumnList, string feedName)
        {
            var feedColumnsCacheKey = GenerateFeedColumnListCacheKey(feedName, "_METACOL");
            FeedValuesCache[feedColumnsCacheKey] = feedMetaColumnList;
        }

        public static object GetFeedMetaColumnList(string feedName)
        {
            var feedColumnsCacheKey = GenerateFeedColumnListCacheKey(feedName, "_METACOL");
            return FeedValuesCache[feedColumnsCacheKey];
        }

        public static void SaveFeedColumnList(object feedMetaColumnList, string feedName)
        {
            // The empty suffix gives the key "feedName|", distinct from the "_COL" and "_METACOL"
            // entries.
            var feedColumnsCacheKey = GenerateFeedColumnListCacheKey(feedName, "");
            FeedValuesCache[feedColumnsCacheKey] = feedMetaColumnList;
        }

        public static object GetFeedColumnList(string feedName)
        {
            var feedColumnsCacheKey = GenerateFeedColumnListCacheKey(feedName, "");
            return FeedValuesCache[feedColumnsCacheKey];
        }

        private static string GenerateFeedColumnListCacheKey(string feedName, string feedCacheSuffix)
        {
            return feedName + "|" + feedCacheSuffix;
        }

        public static Object GetFeedKeyValuesFromCache(string feedname)
        {
            // Non-paged key values use feed + "_KEYVALUES"; paged entries add page size, page and
            // filter, so the two never collide.
            string feedKeysValuesCacheKey = GenerateFeedKeyValesCacheKey(feedname);
            return FeedValuesCache[feedKeysValuesCacheKey];
        }

        public static void SaveFeedKeyValuesToCache(Object feedData, string feedname)
        {
            string feedKeysValuesCacheKey = GenerateFeedKeyValesCacheKey(feedname);
            FeedValuesCache[feedKeysValuesCacheKey] = feedData;
        }

        public static void ClearFeedKeyValuesFromCache(string feedname)
        {
            // Assigning through the indexer adds a key that is absent, so an empty table is left
            // as it is instead of gaining a null entry.
            if (FeedValuesCache.Count == 0)
            {
                return;
            }
            string feedKeysValuesCacheKey = GenerateFeedKeyValesCacheKey(feedname);
            // The key stays in the table with a null value, which GetFeedKeyValuesFromCache
            // reports the same way as a missing entry.
            FeedValuesCache[feedKeysValuesCacheKey] = null;
        }

        public static string GenerateFeedKeyValesCacheKey(string feedName)
        {
            return feedName + "_KEYVALUES";
        }

        //Methods for Feed PAGING
        public static Object GetFeedKeyValuesFromCacheForPage(string feedname, int page, string filter)
        {
            // Must be called with the same page and filter used when saving, and while the same
            // page size is in effect.
            string feedKeysValuesCacheKey = GenerateFeedKeyValesCacheKeyForPage(feedname, page, filter);
            return FeedValuesCache[feedKeysValuesCacheKey];
        }

        public static void SaveFeedKeyValuesToCacheForPage(Object feedData, string feedname, int page, string filter)
        {
            string feedKeysValuesCacheKey = GenerateFeedKeyValesCacheKeyForPage(feedname, page, filter);
            FeedValuesCache[feedKeysValuesCacheKey] = feedData;
        }

        public static string GenerateFeedKeyValesCacheKeyForPage(string feedName, int page, string filter)
        {
            // The current RTDHelper.PageSize is part of the key, so pages cached under one page
            // size are not returned after it changes; with a page size of 50, feed "F", page 3 and
            // filter "x" give "F_KEYVALUES-50-3-x".
            return string.Format("{0}{1}-{2}-{3}-{4}", feedName, "_KEYVALUES", RTDHelper.PageSize, page, filter);
        }

        //Feed MetaData
        private static string GenerateFeedMetaDataCacheKey(string feedName, string metaCacheSuffix)
        {
            // No separator: the suffix is appended directly to the feed name within
            // FeedValuesCache.
            return feedName + metaCacheSuffix;
        }

        public static void SaveFeedMetaDataCache(string metaValue, string feedName, string metaCacheSuffix)
        {
            var feedMetaDataKey = GenerateFeedMetaDataCacheKey(feedName, metaCacheSuffix);
            FeedValuesCache[feedMetaDataKey] = metaValue;
        }

        public static object GetFeedMetaDataCache(string feedName, string metaCacheSuffix)
        {
            var feedMetaDataKey = GenerateFeedMetaDataCacheKey(feedName, metaCacheSuffix);
            return FeedValuesCache[feedMetaDataKey];
        }

        /*Symbol Specific data*/
        public static string GetMetaDataForSymbol(string feedName, IDictionary<string, string> symbolKeyValues, string metaCacheSuffix)
        {
            var metaDataKey = GenerateSymbolDataCacheKey(feedName, symbolKeyValues, metaCacheSuffix);
            var result = FeedSymbolValuesCache[metaDataKey];
            // Values are stored as strings by SaveMetaDataToCache; a miss returns null rather than
            // an empty string.
            return result == null ? null : result.ToString();
        }

        public static object GetMetaColumnListForSymbol(string feedName, IDictionary<string, string> symbolKeyValues)
        {
            var metaDataKey = GenerateSymbolDataCacheKey(feedName, symbolKeyValues, "_METACOL");
            return FeedSymbolValuesCache[metaDataKey];
        }

        private static string GenerateSymbolDataCacheKey(string feedName, IDictionary<string, string> keyValues, string metaCacheSuffix)
        {
            // Keys are sorted so two dictionaries holding the same pairs in a different order
            // produce one key; {B:2, A:1} with feed "F" and suffix "mcd_currency" becomes
            // "F|A|1||B|2||mcd_currency".
            var keys = new List<string>(keyValues.Keys);
            keys.Sort();
            var keyValueString = new System.Text.StringBuilder();
            foreach (var k in keys)
            {
                keyValueString.Append(string.Format("{0}{1}{2}{3}", k, "|", keyValues[k], "||"));
            }

            return feedName + "|" + keyValueString + metaCacheSuffix;
        }

        /// <summary>
        /// Returns the rows that still need fetching: a row is added as soon as the first of six
        /// fields (currency, units of measure, expiration date, granularity, contract size,
        /// description) is missing, so each row appears at most once and fully cached rows are left
        /// out. An empty input gives an empty list.
        /// </summary>
        public static List<IDictionary<string, string>> GetMetaDataFromCache(string feedName, List<IDictionary<string, string>> rows)
        {
            var unCachedRows = new List<IDictionary<string, string>>();

            foreach (var keyValue in rows)
            {
                //Check Currency
                var currency = GetMetaDataForSymbol(feedName, keyValue, "mcd_currency");
                if (currency == null)
                {
                    unCachedRows.Add(keyValue);
                    continue;
                }

                //Check unitsofMeasure
                var unitsOfMeasure = GetMetaDataForSymbol(feedName, keyValue, "mcd_unitsofmeasure");
                if (unitsOfMeasure == null)
                {
                    unCachedRows.Add(keyValue);
                    continue;
                }

                //Check Expiration date
                var expirationDate = GetMetaDataForSymbol(feedName, keyValue, "mcd_expirationdate");
                if (expirationDate == null)
                {
                    unCachedRows.Add(keyValue);
                    continue;
                }

                //Check Granularity
                var granularity = GetMetaDataForSymbol(feedName, keyValue, "mcd_granularity");
                if (granularity == null)
                {
                    unCachedRows.Add(keyValue);
                    continue;
                }

                //Check ContractSize
                var contractSize = GetMetaDataForSymbol(feedName, keyValue, "mcd_contractsize");
                if (contractSize == null)
                {
                    unCachedRows.Add(keyValue);
                    continue;
                }

                // Description is required here but is not part of the preview built by
                // GetPreviewMetaDataFromCache.
                var description = GetMetaDataForSymbol(feedName, keyValue, "mcd_description");
                if (description == null)
                {
                    unCachedRows.Add(keyValue);
                }
            }

            return unCachedRows;
        }

        /// <summary>
        /// Always returns the same five keys; a missing value becomes an empty string, so callers
        /// can index the result without a null check.
        /// </summary>
        public static Dictionary<string, string> GetPreviewMetaDataFromCache(string feedName, IDictionary<string, string> symbolKeyValues)
        {
            var result = new Dictionary<string, string>();

            var currency = GetMetaDataForSymbol(feedName, symbolKeyValues, "mcd_currency");
            if (currency != null)
            {
                result["mcd_currency"] = currency;
            }
            else
            {
                result["mcd_currency"] = "";
            }

            var unitsOfMeasure = GetMetaDataForSymbol(feedName, symbolKeyValues, "mcd_unitsofmeasure");
            if (unitsOfMeasure != null)
            {
                result["mcd_unitsofmeasure"] = unitsOfMeasure;
            }
            else
            {
                result["mcd_unitsofmeasure"] = "";
            }

            var expirationDate = GetMetaDataForSymbol(feedName, symbolKeyValues, "mcd_expirationdate");
            if (expirationDate != null)
            {
                result["mcd_expirationdate"] = expirationDate;
            }
            else
            {
                result["mcd_expirationdate"] = "";
            }

            var granularity = GetMetaDataForSymbol(feedName, symbolKeyValues, "mcd_granularity");
            if (granularity != null)
            {
                result["mcd_granularity"] = granularity;
            }
            else
            {
                result["mcd_granularity"] = "";
            }

            var contractSize = GetMetaDataForSymbol(feedName, symbolKeyValues, "mcd_contractsize");
            if (contractSize != null)
            {
                result["mcd_contractsize"] = contractSize;
            }
            else
            {
                result["mcd_contractsize"] = "";
            }

            return result;
        }

        public static void SaveAllMetaDataToCache(Dictionary<string, string> meta, string feedName, IDictionary<string, string> symbolKeyValues)
        {
            foreach (KeyValuePair<string, string> keyValuePair in meta)
            {
                // Each metadata name becomes the key suffix, so a name such as "mcd_currency" is
                // what GetMetaDataForSymbol must later be asked for.
                MemoryCacheHelper.SaveMetaDataToCache(keyValuePair.Key, keyValuePair.Value, feedName, symbolKeyValues);
            }
        }

        public static void SaveMetaColumnListForSymbol(object feedMetaColumnList, string feedName, IDictionary<string, string> symbolKeyValues)
        {
            // Same "_METACOL" suffix as GetMetaColumnListForSymbol, stored per symbol rather than
            // in the feed-level table.
            var feedColumnsCacheKey = GenerateSymbolDataCacheKey(feedName, symbolKeyValues, "_METACOL");
            FeedSymbolValuesCache[feedColumnsCacheKey] = feedMetaColumnList;
        }

        private static void SaveMetaDataToCache(string metaName, string metaData, string feedName, IDictionary<string, string> symbolKeyValues)
        {
            var metaDataKey = GenerateSymbolDataCacheKey(feedName, symbolKeyValues, metaName);
            FeedSymbolValuesCache[metaDataKey] = metaData;
        }
        //Profile List
        private static string GenerateProfileListKey()
        {
            // A single fixed key, so only one profile list is cached at a time.
            return "TimeSeries_Profile_List_Key";
        }

        public static void SaveProfileListToCache(string profileListJson)
        {
            //Profile List Key
            var profileListKey = GenerateProfileListKey();
            ProfileCache[profileListKey] = profileListJson;
        }
        public static string LoadProfileListFromCache()
        {
            //Profile List Key
            var profileListKey = GenerateProfileListKey();
            // The as cast yields null both on a miss and when a non-string was stored.
            return ProfileCache[profileListKey] as string;
        }

        public static void RemoveProfileListFromCache()
        {
            try
            {
                //Profile List Key
                var profileListKey = GenerateProfileListKey();
                ProfileCache.Remove(profileListKey);
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so callers never see an exception from this
                // method.
                Helper.LogError(exception);
                Helper.LogError("Failed to RemoveProfileListFromCache!");
            }
        }

        //Profile Details
        private static string GenerateProfileDetailsKey(string profileName, string profileOwner)
        {
            // A blank name or owner yields an empty key, which the Save, Load and Remove methods
            // treat as a signal to do nothing.
            if (string.IsNullOrWhiteSpace(profileName) || string.IsNullOrWhiteSpace(profileOwner))
            {
                return string.Empty;
            }
            //Profile Details Key
            var profileNamePart = profileName.Trim().ToUpper();
            var profileOwnerPart = profileOwner.Trim().ToUpper();
            return string.Format("{0}_{1}_{2}", profileNamePart, profileOwnerPart, "TimeSeries_Profile_Details_Key");
        }

        public static void SaveProfileDetailsToCache(string profileName, string profileOwner, string profileDetailsJson)
        {
            //Profile Details Key
            var profileDetailsKey = GenerateProfileDetailsKey(profileName, profileOwner);
            if (string.IsNullOrWhiteSpace(profileDetailsKey))
            {
                return;
            }
            ProfileCache[profileDetailsKey] = profileDetailsJson;
        }
        public static string LoadProfileDetailsFromCache(string profileName, string profileOwner)
        {
            //Profile Details Key
            var profileDetailsKey = GenerateProfileDetailsKey(profileName, profileOwner);
            if (string.IsNullOrWhiteSpace(profileDetailsKey))
            {
                // A blank name or owner returns an empty string while an ordinary miss returns
                // null, so callers should test for both.
                return string.Empty;
            }
            return ProfileCache[profileDetailsKey] as string;
        }

        public static void RemoveProfileDetailsFromCache(string profileName, string profileOwner)
        {
            try
            {
                //Profile Details Key
                var profileDetailKey = GenerateProfileDetailsKey(profileName, profileOwner);
                if (string.IsNullOrWhiteSpace(profileDetailKey))
                {
                    return;
                }
                ProfileCache.Remove(profileDetailKey);
            }
            catch (Exception exception)
            {
                Helper.LogError(exception);
                Helper.LogError("Failed to RemoveProfileDetailsFromCache!" + profileName + " " + profileOwner);
            }
        }

        /// <summary>
        /// Clears four of the six tables; the two quick-search tables are left and only shrink
        /// through their size cap.
        /// </summary>
        public static void ClearCache()
        {
            RootValuesCache.Clear();
            FeedValuesCache.Clear();
            FeedSymbolValuesCache.Clear();
            ProfileCache.Clear();
        }

        // End of CLASS
    }
}
