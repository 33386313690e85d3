/*
 * Runs a symbol search against the marketplace service and hands the results to a
 * `MarketplaceCommonViewModel`. The public constructor turns the view model's search-box settings
 * into `SearchCriterias` and copies its credentials. `Query` POSTs those criteria as JSON, parses
 * the returned hits into `SearchResult` entries, records the outcome in `_state` and posts usage
 * records. `UpdateResults` then passes `_results`, along with a message derived from `_state`,
 * back to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Properties;
using SelraVik.Utils;
using SelraVik.ViewModels;
using TORNERO.MarketPlace;
using MIMICShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvdaNex.RTD;

namespace SelraVik.Services
{
    public class SearchSymbol : QueryBase
    {
        /// <summary>
        /// Set only by the public constructor; the two other constructors leave it null.
        /// </summary>
        private readonly MarketplaceCommonViewModel _caller;
        /// <summary>
        /// Outcome of the last `Query`, turned into user-facing text by `GetErrorMessage`.
        /// </summary>
        protected ResultState _state;
        protected string SearchKey { get; set; }
        /// <summary>
        /// Empty unless set by the public constructor or a subclass; `Query` refuses to run while
        /// either is empty.
        /// </summary>
        protected string _email = "";
        protected string _password = "";
        private readonly List<SearchResult> _results;
        private readonly SearchCriterias _criterias;

        private SearchSymbol()
            : base(false, true, null)
        {
            _results = new List<SearchResult>();
            _criterias = new SearchCriterias();
        }
        /// <summary>
        /// Lets subclasses choose the progress-bar flag; criteria start empty and no credentials
        /// are set.
        /// </summary>
        protected SearchSymbol(bool showProgressbar)
            : base(showProgressbar, true, null)
        {
            _results = new List<SearchResult>();
            _criterias = new SearchCriterias();
        }
        public SearchSymbol(string inputKey, List<string> selectedFeed, MarketplaceCommonViewModel caller)
            : base(false, true, null)
        {
            SearchKey = inputKey;
            _results = new List<SearchResult>();
            _criterias = new SearchCriterias();
            // Adds the query text, then one feed criterion for each selected feed.
            _criterias.Add2Criterions(SearchCriterias.CRITERIA_QUERY, inputKey);
            foreach (var str in selectedFeed)
            {
                _criterias.Add2Criterions(SearchCriterias.CRITERIA_FEED, str);
            }

            // The exclude-futures flag and the futures-only data type are applied independently,
            // so both can be set at once.
            _criterias.SetExcludeFutures(caller.SearchBoxViewModel.ExcludeFuturesChecked);

            if (caller.SearchBoxViewModel.FuturesOnlyChecked)
            {
                _criterias.Add2Criterions(SearchCriterias.CRITERIA_DATA_TYPE, "futures");
            }
            // Market and region lists may be null, in which case they add no criteria.
            if (caller.SearchBoxViewModel.TimeSeriesSelectedMarket != null)
            {
                foreach (var str in caller.SearchBoxViewModel.TimeSeriesSelectedMarket)
                {
                    _criterias.Add2Criterions(SearchCriterias.CRITERIA_MARKET, str);
                }
            }
            if (caller.SearchBoxViewModel.TimeSeriesSelectedRegion != null)
            {
                foreach (var str in caller.SearchBoxViewModel.TimeSeriesSelectedRegion)
                {
                    _criterias.Add2Criterions(SearchCriterias.CRITERIA_REGION, str);
                }
            }
            _caller = caller;
            // Credentials are copied at construction, so later changes to `caller.Model` do not
            // affect this search.
            _email = caller.Model.Email;
            _password = caller.Model.Password;
        }

        protected override void Query()
        {
            // Missing credentials yield `OTHERS` without any network call, which the caller sees
            // as "No results found."
            if (string.IsNullOrEmpty(_email) || string.IsNullOrEmpty(_password))
            {
                Helper.LogError("Error occurred in Query, Email/Password is empty.");
                _state = ResultState.OTHERS;
                return;
            }
            var url = RTDHelper.URL_BASE + "search/json";
            var post = _criterias.BuildRequestPost();
            // `QuerySymbols` returns an empty string on any failure it catches, which is reported
            // here as a server error.
            var response = QuerySymbols(url, post);
            if (string.IsNullOrEmpty(response))
            {
                _state = ResultState.SERVER_ERROR;
                return;
            }
            if (!ParseSymbols(response))
            {
                _state = ResultState.OTHERS;
                return;
            }
            // A response that parses but yields no usable hits counts as `NO_RESULTS`.
            _state = (_results.Count == 0 ? ResultState.NO_RESULTS : ResultState.SUCCESS);

            // Usage is posted only after a successful parse; the per-filter records also require a
            // non-null caller.
            UsageTrackingUtils.PostMPSearchUsage(Utilities.AddinConstants.MORNMPSEARCHSYMBOLS, SearchKey, _caller);

            if (_caller != null)
            {
                PostMPSearchUsageWithSearchCondition(_caller);
            }
        }

        /// <summary>
        /// Posts one usage record per filter kind that has a selection, so one search with feed and
        /// region filters posts two records. Market and region lists may be null and are checked
        /// first.
        /// </summary>
        private void PostMPSearchUsageWithSearchCondition(MarketplaceCommonViewModel _caller)
        {
            if (_caller.SearchBoxViewModel.SelectedDatasource.Count > 0)
            {
                UsageTrackingUtils.PostMPSearchUsageByFilterCondition(Utilities.AddinConstants.SEARCHFILTERSOURCE, SearchKey, _caller);
            }
            if (_caller.SearchBoxViewModel.SelectedFeeds.Count > 0)
            {
                UsageTrackingUtils.PostMPSearchUsageByFilterCondition(Utilities.AddinConstants.SEARCHFILTERFEED, SearchKey, _caller);
            }
            if (_caller.SearchBoxViewModel.TimeSeriesSelectedMarket != null && _caller.SearchBoxViewModel.TimeSeriesSelectedMarket.Count > 0)
            {
                UsageTrackingUtils.PostMPSearchUsageByFilterCondition(Utilities.AddinConstants.SEARCHFILTERMARKET, SearchKey, _caller);
            }
            if (_caller.SearchBoxViewModel.TimeSeriesSelectedRegion != null && _caller.SearchBoxViewModel.TimeSeriesSelectedRegion.Count > 0)
            {
                UsageTrackingUtils.PostMPSearchUsageByFilterCondition(Utilities.AddinConstants.SEARCHFILTERREGION, SearchKey, _caller);
            }
        }

        protected override void UpdateResults()
        {
            // Passes the accumulated results with the message for `_state`, which is empty on
            // success.
            _caller.SetSymbolResults(_results, GetErrorMessage(_state));
        }

        protected static string GetErrorMessage(ResultState state)
        {
            var rvalue = string.Empty;
            // `NO_RESULTS` and `OTHERS` share one message, `SERVER_ERROR` has its own, and any
            // other state, including `SUCCESS`, maps to an empty string.
            if (state == ResultState.NO_RESULTS || state == ResultState.OTHERS)
            {
                rvalue = "No results found.";
            }
            else if (state == ResultState.SERVER_ERROR)
            {
                rvalue = "500: Server encountered an error retrieving search results.";
            }
            return rvalue;
        }

        protected string QuerySymbols(string url, string post)
        {
            // The helper builds a GET request, which is switched to a JSON POST below.
            var Request = Helper.GetHttpWebRequestForMP(url, _email, _password, string.Empty, false, "GET");

            Request.Method = "POST";
            Request.ContentType = "application/json";
            Request.Accept = "application/json";
            // `HttpWebRequest.Timeout` is in milliseconds, so this allows thirty minutes.
            Request.Timeout = 1800000;

            // `ContentLength` must equal the number of bytes written, so it is taken from the
            // encoded bytes rather than the string length.
            byte[] BytePost = Encoding.GetEncoding("ISO-8859-1").GetBytes(post);
            Request.ContentLength = BytePost.Length;

            // Writing the body happens before the try block, so an exception here propagates out
            // of this method instead of producing an empty string.
            Stream Posting = Request.GetRequestStream();
            Posting.Write(BytePost, 0, BytePost.Length);
            Posting.Flush();
            Posting.Close();

            try
            {
                // A non-success HTTP status makes `GetResponse` throw, which is caught below and
                // yields an empty string.
                using (var responseResult = (HttpWebResponse)Request.GetResponse())
                {
                    // Logs the final response URI and the `X-API-RequestId` header value.
                    Helper.LogInfo("response URI is :" + responseResult.ResponseUri + "\r\n responseid is :" + responseResult.Headers["X-API-RequestId"]);
                    var stream = responseResult.GetResponseStream();
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception eDataQuery)
            {
                Helper.LogError(string.Format("Error occurred in QuerySymbols, e={0}", eDataQuery.Message));
            }
            // Also reached when the response has no stream.
            return string.Empty;
        }

        /// <summary>
        /// Expects a `hits` object containing a `hits` array. A missing level throws, which is
        /// caught and returns false, and subclasses may override this parsing.
        /// </summary>
        protected virtual bool ParseSymbols(string response)
        {
            try
            {
                var hits = JObject.Parse(response)["hits"]["hits"];
                JArray symbols;
                if (hits is JArray) symbols = hits as JArray;
                else return false;
                foreach (var hit in symbols)
                {
                    var _source = hit["_source"];
                    if (_source == null)
                    {
                        Helper.LogError("Error occurred in ParseSymbols, _source not found");
                        continue;
                    }
                    var result = new SearchResult();
                    // The feed is first taken from `_type`; a property matching
                    // `SearchResult.FEED_NAME` (case-insensitive) is read later and overrides it.
                    var feed = hit.Value<string>("_type");
                    if (!string.IsNullOrWhiteSpace(feed))
                    {
                        result.Feed = feed;
                    }
                    var keys = _source["keys"] as JObject;
                    if (keys != null)
                    {
                        foreach (var key in keys.Children())
                        {
                            var jkeyProp = key as JProperty;
                            if (jkeyProp == null) continue;
                            result.Add2Symbols(jkeyProp.Name, jkeyProp.Value.ToString());
                        }
                    }
                    var properties = _source["properties"] as JObject;
                    if (properties != null)
                    {
                        foreach (var property in properties.Children())
                        {
                            var jproProp = property as JProperty;
                            if (jproProp == null) continue;
                            result.Add2Properties(jproProp.Name, jproProp.Value.ToString());
                            if (string.Compare(SearchResult.FEED_NAME, jproProp.Name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                result.Feed = jproProp.Value.ToString();
                            }
                        }
                    }

                    // Hits lacking either keys or properties are logged and skipped without
                    // failing the parse.
                    if (result.GetPropertiesCount() <= 0 || result.GetSymbolsCount() <= 0)
                    {
                        Helper.LogError("Error occurred in ParseSymbols, property or symbol not found");
                        continue;
                    }

                    _results.Add(result);
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("Error occurred in ParseSymbols, e={0}", e.Message));
                // Results added before the exception stay in `_results`, even though false is
                // returned.
                return false;
            }
            return true;
        }
    }
}
