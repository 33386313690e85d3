/*
 * Runs a curve symbol quick search for one key and merges three sources into one list: favorite
 * roots first, then history roots, then server pages 0 through page, each page read from the
 * memory cache or fetched. A set of combined keys is shared across these merges, so a symbol seen
 * earlier in that order is not added again. Query builds the list and UpdateResults hands it to
 * the MarketplaceCurveViewModel. Both collections are cleared at the start of each Query, so every
 * run starts from empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using TORNERO.MarketPlace;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.ViewModels;
using Newtonsoft.Json.Linq;

namespace SelraVik.MPCurve.Class
{
    public class MpCurveQuickSearch : QueryBase
    {
        private readonly MarketplaceCurveViewModel caller;
        private readonly string SearchKey = "";
        private readonly int page;
        private readonly string Email = "";
        private readonly string Password = "";
        private readonly int pageSize = 200;
        /// <summary>
        /// Holds every combined key already appended to searchResults in the current run; later
        /// sources check it, so the first source that produces a key wins.
        /// </summary>
        private readonly HashSet<string> Combinedkeys = new HashSet<string>();
        private readonly List<RootObj> searchResults = new List<RootObj>();

        private MpCurveQuickSearch()
            : base(false, true)
        {
        }

        public MpCurveQuickSearch(string key, int page, int pageSize, string email, string password,
            MarketplaceCurveViewModel vm)
            : base(false, true)
        {
            SearchKey = key;
            Email = email;
            Password = password;
            caller = vm;
            this.page = page;
            this.pageSize = pageSize;
        }

        /// <summary>
        /// Needs a non-blank key. Favorite entries are wrapped into RootObj before their key is
        /// taken, while history entries are already RootObj; duplicates within either source are
        /// dropped as well. GetQuickSearch then appends the server pages, so server rows always
        /// come last.
        /// </summary>
        private void GetSymbolsFromFavoriteAndHistory(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return;

            var results = new List<RootObj>();

            // first get favorite root data
            var frD = FavoriteRootData.GetInstance().SearchKey(key);
            foreach (var r in frD)
            {
                var curveRoot = new RootObj(r);
                var combinedKey = curveRoot.GetCombinedKey();
                if (Combinedkeys.Contains(combinedKey)) continue;
                Combinedkeys.Add(combinedKey);
                results.Add(curveRoot);
            }

            // then history root data
            var histD = HistoryRootData.GetInstance().SearchKey(key);
            foreach (var r in histD)
            {
                var combinedKey = r.GetCombinedKey();
                if (Combinedkeys.Contains(combinedKey)) continue;
                Combinedkeys.Add(combinedKey);
                results.Add(r);
            }
            searchResults.AddRange(results);

            GetQuickSearch();
        }

        protected override void Query()
        {
            searchResults.Clear();
            Combinedkeys.Clear();

            // With a blank key or no caller nothing is fetched, and the clears above ensure that
            // no results from a previous run remain.
            if (string.IsNullOrWhiteSpace(SearchKey) || caller == null) return;
            // first try to get quick search results from favorite and history 
            GetSymbolsFromFavoriteAndHistory(SearchKey);
        }

        /// <summary>
        /// Returns one page and checks the memory cache, keyed by search key and page, first. Only
        /// a cache miss goes to the server, and only a query that returns true is saved. An empty
        /// but successful page is therefore cached, while a failed page is fetched again next time.
        /// </summary>
        private List<RootObj> GetSinglePageQuickSearchResults(int page)
        {
            var cachedResult = new List<RootObj>();
            var results = (List<RootObj>)MemoryCacheHelper.GetCurveQuickSearchCache(SearchKey, page);
            if (results == null)
            {
                if (QueryQuickSearch(cachedResult, page, pageSize))
                {
                    // save result to cache
                    MemoryCacheHelper.SaveCurveQuickSearchCache(cachedResult, SearchKey, page);
                }
            }
            else
            {
                cachedResult.AddRange(results);
            }

            return cachedResult;
        }

        private void GetQuickSearch()
        {
            var results = new List<RootObj>();

            // Fetches every page from 0 up to and including page; page = 2 requests three pages of
            // pageSize rows, for example up to 600 rows when pageSize is 200.
            for (var i = 0; i <= page; i++)
            {
                results.AddRange(GetSinglePageQuickSearchResults(i));
            }

            var temp = new List<RootObj>();
            foreach (var curveRoot in results)
            {
                var combinedKey = curveRoot.GetCombinedKey();
                if (Combinedkeys.Contains(combinedKey)) continue;
                Combinedkeys.Add(combinedKey);
                temp.Add(curveRoot);
            }
            searchResults.AddRange(temp);
        }

        /// <summary>
        /// Builds the URL from the URL-encoded key, the page number and pageSize, then sends a GET
        /// with the stored credentials. Returns false on an empty response or on any exception.
        /// Rows added before an exception stay in results but are not cached. An element whose
        /// fields fail to convert is logged and skipped, and the other elements are kept.
        /// </summary>
        private bool QueryQuickSearch(List<RootObj> results, int page, int pageSize)
        {
            try
            {
                var url = string.Format(LDSConstants.CURVE_QUICK_SEARCH_URL, HttpUtility.UrlEncode(SearchKey),
                    page.ToString(), pageSize);
                
                var request = new SecurityRequest(Email, Password);
                var queryResult = request.GetData(url, string.Empty, "GET");
                if (string.IsNullOrWhiteSpace(queryResult))
                {
                    Helper.LogError(string.Format("CurveQueryQuickSearch failed, response is null, key={0}.", SearchKey));
                    return false;
                }
                // parse json
                var jArray = JArray.Parse(queryResult);
                if (jArray == null)
                {
                    Helper.LogError(string.Format("CurveQueryQuickSearch failed, response is not a Json array, key={0}.", SearchKey));
                    return false;
                }
                foreach (var a in jArray)
                {
                    var feedName = "";
                    var rootDesc = "";
                    var root = "";
                    try
                    {
                        feedName = (string)a["feedName"];
                        root = (string)a["root"];
                        rootDesc = (string)a["rootDescription"];
                        var rootObj = new RootObj(feedName, root, rootDesc);
                        results.Add(rootObj);
                    }
                    catch (Exception)
                    {
                        Helper.LogError(string.Format("CurveQueryQuickSearch parsing response failed, required properties missing, key={0}.", SearchKey));
                        continue;
                    }                    
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("GetCurveQuickSearch failed, e={0}", ex.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The finally block clears the caller's loading flag on every path past the null check,
        /// including errors. A blank key resets the caller's quick search instead of reloading it.
        /// </summary>
        protected override void UpdateResults()
        {
            if (caller == null) return; 

            try
            {
                if (String.IsNullOrWhiteSpace(SearchKey))
                {
                    caller.ResetQuickSearch();
                    return;
                }

                
                // the last page kept firing the requests to the quick search endpoint
                if (caller.CurveQuickSearchRows.Count == searchResults.Count && page > 1)
                {
                    caller.StopTimer();
                    return;
                }
               
                caller.ReloadQuickSearch(searchResults);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                Helper.LogError("Error occured while update quick search results!");
            }
            finally
            {
                caller.IsLoadingSearchData = false;
            }
        }
    }
}
