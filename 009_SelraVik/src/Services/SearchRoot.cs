/*
 * Searches futures roots by text, limited to the feeds, markets and regions selected on the curve
 * view model, and returns the matches to it. The constructor turns these inputs into criteria;
 * Query posts them to the search endpoint, parses the reply into _results and sets _state;
 * UpdateResults passes the results and the message for that state to the caller. The reply may
 * group matches by feed, with a list of roots, or by root, with a list of feeds, and each entry is
 * parsed by its shape.
 */
using SelraVik.ViewModels;
using MIMICShared;
using Newtonsoft.Json.Linq;
using EvdaNex.RTD;
using System.Collections.Generic;
using System;
using SelraVik.Models;
using SelraVik.Models.Search;

namespace SelraVik.Services
{
    public class SearchRoot : SearchSymbol
    {
        private readonly MarketplaceCurveViewModel _caller;
        private readonly SearchRootCriterias _criterias = new SearchRootCriterias();
        private readonly List<SearchRootResult> _results = new List<SearchRootResult>();

        protected SearchRoot(): base(false)
        {
        }

        /// <summary>
        /// After the query text, each selected feed, market and region becomes its own criterion; a
        /// null selection adds nothing.
        /// </summary>
        public SearchRoot(string inputKey, MarketplaceCurveViewModel caller) : base(false)
        {
            SearchKey = inputKey;
            _criterias.Add2Criterions(SearchCriterias.CRITERIA_QUERY, inputKey);
            if (caller.SelectedFeeds != null)
            {
                foreach (string curverSelectedFeed in caller.SelectedFeeds)
                {
                    _criterias.Add2Criterions(SearchCriterias.CRITERIA_FEED, curverSelectedFeed);
                }
            }
            if (caller.CurverSelectedMarket != null)
            {
                foreach (string curverSelectedMarket in caller.CurverSelectedMarket)
                {
                    _criterias.Add2Criterions(SearchCriterias.CRITERIA_MARKET, curverSelectedMarket);
                }
            }
            if (caller.CurverSelectedRegion != null)
            {
                foreach (string curverSelectedRegion in caller.CurverSelectedRegion)
                {
                    _criterias.Add2Criterions(SearchCriterias.CRITERIA_REGION, curverSelectedRegion);
                }
            }
            _caller = caller;
            _email = caller.Model.Email;
            _password = caller.Model.Password;
           
        }

        protected override void Query()
        {
            // Without both credentials no request is made and the state is OTHERS.
            if (string.IsNullOrEmpty(_email) || string.IsNullOrEmpty(_password))
            {
                Helper.LogError("Error occurred in Query, Email/Password is empty.");
                _state = ResultState.OTHERS;
                return;
            }

            string url = RTDHelper.URL_BASE + "search/futures";
            string postData = _criterias.BuildRequestPost();
            string response = QuerySymbols(url, postData);
            // A null or empty reply counts as a server error rather than as no results.
            if (string.IsNullOrEmpty(response))
            {
                _state = ResultState.SERVER_ERROR;
                return;
            }

            bool isSuccessParsed = ParseSymbols(response);
            if (!isSuccessParsed)
            {
                _state = ResultState.OTHERS;
                return;
            }

            // A reply that parses but yields nothing usable, e.g. every entry unrecognised, ends
            // as NO_RESULTS.
            _state = _results.Count == 0 ? ResultState.NO_RESULTS : ResultState.SUCCESS;
        }

        /// <summary>
        /// Returns false when the JSON cannot be parsed, when "results" is not an array, or when
        /// reading an entry throws; entries of unknown shape are logged and skipped, and the method
        /// still returns true.
        /// </summary>
        protected override bool ParseSymbols(string response)
        {
            try
            {
                JObject jObject = JObject.Parse(response);
                var searchResultsToken = jObject["results"];
                JArray searchSymbols;
                if (searchResultsToken is JArray)
                {
                    searchSymbols = searchResultsToken as JArray;
                }
                else
                {
                    return false;
                }
                foreach (JToken jToken in searchSymbols)
                {
                    // An entry with both "feed" and "root" is read as feed-grouped, since that
                    // test comes first.
                    if (Contains(jToken, "feed"))
                    {
                        ParseResponseFeedbyFeed(jToken);
                    }
                    else if (Contains(jToken, "root"))
                    {
                        ParseResponseRootbyRoot(jToken);
                    }
                    else
                    {
                        Helper.LogError("Error occurred in ParseSymbols, unrecognized format");
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError($"Error occurred in ParseSymbols, e={ex.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the property is present with a non-null value; an empty string counts as
        /// present and is then rejected by the whitespace checks.
        /// </summary>
        private static bool Contains(JToken jToken, string parameter)
        {
            if (jToken.Value<string>(parameter) == null)
            {
                return false;
            }
            return true;
        }

        private void ParseResponseFeedbyFeed(JToken jToken)
        {
            // One result collects every root listed for this feed, with empty descriptions;
            // children without "symbol" are skipped.
            SearchRootResult result = new SearchRootResult();
            string feed = jToken.Value<string>("feed");
            if (string.IsNullOrWhiteSpace(feed))
            {
                Helper.LogError($"Error occurred in ParseResponseFeedbyFeed, feed not found");
                return;
            }

            var feedSymbolsToken = jToken["roots"];
            if (feedSymbolsToken == null)
            {
                Helper.LogError("Error occurred in ParseResponseFeedbyFeed, roots not found");
                return;
            }

            foreach (JToken symbol in feedSymbolsToken.Children())
            {
                string root = symbol.Value<string>("symbol");
                if (root != null)
                {
                    result.Add2Roots(feed, root, "");
                }
            }

            // A feed with no usable symbols adds no result.
            if (result.GetRootsCount() <= 0)
            {
                Helper.LogError("Error occurred in ParseResponseFeedbyFeed, property or symbol not found");
                return;
            }

            _results.Add(result);
        }

        private void ParseResponseRootbyRoot(JToken jToken)
        {
            string root = jToken.Value<string>("root");
            if (string.IsNullOrWhiteSpace(root))
            {
                Helper.LogError("Error occurred in ParseResponseRootbyRoot, root not found");
                return;
            }

            var feedsToken = jToken["feeds"];
            if (feedsToken == null)
            {
                Helper.LogError("Error occurred in ParseResponseRootbyRoot, feeds not found");
                return;
            }

            // Each named feed under the root gets its own one-root result, e.g. root CL listed
            // under feeds A and B gives two results; feeds without a name are skipped.
            foreach (JToken feed in feedsToken.Children())
            {
                SearchRootResult result = new SearchRootResult();
                string feedName = feed.Value<string>("name");
                if (feedName != null)
                {
                    string description = feed.Value<string>("description");
                    // A missing or blank description is stored as an empty string.
                    if (string.IsNullOrWhiteSpace(description))
                    {
                        description = "";
                    }
                    result.Add2Roots(feedName, root, description);

                    // This return also stops the remaining feeds of the root, not just the current
                    // one.
                    if (result.GetRootsCount() <= 0)
                    {
                        Helper.LogError("Error occurred in ParseResponseRootbyRoot, property or symbol not found");
                        return;
                    }

                    _results.Add(result);
                }
            }
        }

        protected int GetResultsCount()
        {
            return _results.Count;
        }

        protected override void UpdateResults()
        {
            _caller.SetSearchResults(_results, GetErrorMessage(_state));
        }
    }
}
