/*
 * Runs a symbol search for a SearchBoxViewModel. It merges three sources in priority order:
 * favorites, then history, then pages 0 through page of the online quick-search service. Each
 * online page is cached in memory by key and page number. One set of combined keys is shared
 * across all three steps, so a symbol found earlier is not repeated later. Query fills
 * searchResults, and UpdateResults hands them to the view model or stops its timer when a later
 * page leaves the count unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using TORNERO.MarketPlace;
using MIMICShared;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelraVik.Class
{
    public class QuickSearch : QueryBase
    {
        private readonly SearchBoxViewModel caller;
        private readonly int page;
        private string SearchKey = "";
        private string Email = "";
        private string Password = "";
        private readonly int pageSize = 200;
        private List<SymbolListControlRow> searchResults = new List<SymbolListControlRow>();
        /// <summary>
        /// Combined keys already added from any source; cleared together with searchResults at the
        /// start of each Query.
        /// </summary>
        private HashSet<string> Combinedkeys = new HashSet<string>();

        private QuickSearch() : base(false, true) { }

        /// <summary>
        /// The pageSize argument replaces the 200 default, and the email and password are sent with
        /// every uncached online request.
        /// </summary>
        public QuickSearch(string key, int page, int pageSize, string email, string password, SearchBoxViewModel vm) : base(false, true)
        {
            SearchKey = key;
            Email = email;
            Password = password;

            caller = vm;
            this.page = page;
            this.pageSize = pageSize;
        }

        /// <summary>
        /// Both collections are cleared first so a rerun starts fresh; a blank key or a missing
        /// view model leaves the results empty.
        /// </summary>
        protected override void Query()
        {
            searchResults.Clear();
            Combinedkeys.Clear();

            if (string.IsNullOrWhiteSpace(SearchKey) || caller == null) { return; }

            GetSymbolsFromFavoriteAndHistory(SearchKey);
            GetQuickSearch();
        }

        /// <summary>
        /// Favorite items are wrapped in rows before their key is taken, while history items are
        /// already rows. Each source is timed with DateTime.Now and logged with the thread id.
        /// </summary>
        private void GetSymbolsFromFavoriteAndHistory(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) { return; }

            var fResults = new List<SymbolListControlRow>();

            var nThreadId = Thread.CurrentThread.ManagedThreadId;
            var startTime = DateTime.Now;
            Helper.LogDebug(string.Format("Thread{0}: Performance GetSymbolsFromFavorite begin...key={1}", nThreadId, key));
            foreach (var item in FavoriteSymbolData.GetInstance().SearchKey(key))
            {
                var row = new SymbolListControlRow(item);
                string combinedKey = row.GetCombinedKey();
                if (!Combinedkeys.Contains(combinedKey))
                {
                    Combinedkeys.Add(combinedKey);
                    fResults.Add(row);
                }
            }
            var tsFromFavorite = DateTime.Now - startTime;
            Helper.LogDebug(string.Format("Thread{0}: Performance GetSymbolsFromFavorite end...result size={1}, elapse time {2} milliseconds", nThreadId, fResults.Count, tsFromFavorite.TotalMilliseconds.ToString()));

            startTime = DateTime.Now;
            Helper.LogDebug(string.Format("Thread{0}: Performance GetSymbolsFromHistory begin...key={1}", nThreadId, key));
            foreach (var item in HistorySymbolData.GetInstance().SearchKey(key))
            {
                string combinedKey = item.GetCombinedKey();
                if (!Combinedkeys.Contains(combinedKey))
                {
                    Combinedkeys.Add(combinedKey);
                    fResults.Add(item);
                }
            }
            var tsFromHistory = DateTime.Now - startTime;
            Helper.LogDebug(string.Format("Thread{0}: Performance GetSymbolsFromHistory end...result size={1}, elapse time {2} milliseconds", nThreadId, fResults.Count, tsFromHistory.TotalMilliseconds.ToString()));
            searchResults.AddRange(fResults);
        }

        /// <summary>
        /// Uses the cached page when there is one. Otherwise it queries and caches the rows only if
        /// the query succeeded, so a failed page is tried again next time. A failure partway
        /// through still returns the rows parsed before it, uncached.
        /// </summary>
        private List<SymbolListControlRow> GetSinglePageQuickSearchResults(int page)
        {
            var fResults = new List<SymbolListControlRow>();

            var cachedContent = MemoryCacheHelper.GetQuickSearchCache(SearchKey, page) as List<SymbolListControlRow>;
            if (cachedContent == null)
            {
                if (QueryQuickSearch(fResults, page, this.pageSize))
                {
                    MemoryCacheHelper.SaveQuickSearchCache(fResults, SearchKey, page);
                }
            }
            else
            {
                fResults.AddRange(cachedContent);
            }
            return fResults;
        }

        private void GetQuickSearch()
        {
            var nThreadId = Thread.CurrentThread.ManagedThreadId;
            var startTime = DateTime.Now;
            Helper.LogDebug(string.Format("Thread{0}: Performance GetQuickSearch begin...key={1}", nThreadId, SearchKey));
            var searchList = new List<SymbolListControlRow>();

            // Pages add up: for page 2 the loop loads pages 0, 1 and 2, each up to pageSize rows,
            // mostly from cache after the first run.
            for (int i = 0; i <= page; i++)
            {
                searchList.AddRange(GetSinglePageQuickSearchResults(i));
            }

            List<SymbolListControlRow> qResults = new List<SymbolListControlRow>();
            foreach (var item in searchList)
            {
                string combinedKey = item.GetCombinedKey();
                if (!Combinedkeys.Contains(combinedKey))
                {
                    Combinedkeys.Add(combinedKey);
                    qResults.Add(item);
                }
            }
            var ts = DateTime.Now - startTime;
            Helper.LogDebug(string.Format("Thread{0}: Performance GetQuickSearch end...result size={1}, elapse time {2} milliseconds", nThreadId, qResults.Count, ts.TotalMilliseconds.ToString()));
            searchResults.AddRange(qResults);
        }

        /// <summary>
        /// Formats the URL-encoded key, page and pageSize into LDSConstants.QUICK_SEARCH_URL and
        /// sends a GET with the stored credentials. An empty response or any thrown error,
        /// including a body that is not a JSON array, returns false. True means the response was
        /// read, even if some items were skipped.
        /// </summary>
        private bool QueryQuickSearch(List<SymbolListControlRow> results, int page, int pageSize)
        {
            try
            {
                string queryUrl = string.Format(LDSConstants.QUICK_SEARCH_URL, HttpUtility.UrlEncode(this.SearchKey), page, pageSize);
                SecurityRequest request = new SecurityRequest(Email, Password);
                String response = request.GetData(queryUrl, String.Empty, "GET");
                if(string.IsNullOrWhiteSpace(response))
                {
                    Helper.LogError(string.Format("QueryQuickSearch failed, response is null, key={0}.", SearchKey));
                    return false;
                }
                var jarr = JArray.Parse(response);
                if (jarr == null)
                {
                    Helper.LogError(string.Format("QueryQuickSearch failed, response is not a Json array, key={0}.", SearchKey));
                    return false;
                }
                foreach (var item in jarr)
                {
                    string feedName = "";
                    string description = "";
                    string kvp = "";
                    // A failure on one item is logged and only that item is skipped; a missing
                    // property is read as null rather than throwing.
                    try
                    {
                        feedName = (string)item["feedName"];
                        kvp = (string)item["keysAndValues"];
                        description = (string)item["description"];
                        SymbolListControlRow symbol = new SymbolListControlRow(feedName, kvp, description);
                        results.Add(symbol);
                    }
                    catch(Exception)
                    {
                        Helper.LogError(string.Format("QueryQuickSearch parsing response failed, required properties missing, key={0}.", SearchKey));
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("GetQuickSearch failed, e={0}", e.Message));
                return false;
            } 
            return true;
        }

        /// <summary>
        /// Does nothing without a view model. A blank key resets the view's quick search. When a
        /// page above 1 leaves the result count equal to the rows already shown, the timer is
        /// stopped instead of reloading.
        /// </summary>
        protected override void UpdateResults()
        {
            if (caller == null) { return; }

            try
            {
                if (string.IsNullOrWhiteSpace(SearchKey))
                {
                    caller.ResetQuickSearch();
                    return;
                }

                if (caller.QuickSearchRows.Count == searchResults.Count && page > 1)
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
                // Runs after the reset, the timer stop, a reload or a caught exception alike, so
                // the loading flag is cleared on each of those paths.
                caller.IsLoadingSearchData = false;
            }
        }
    }
}
