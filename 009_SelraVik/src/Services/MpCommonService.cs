/*
 * Fetches feed lists, column metadata, key sets and time-series text from a remote data service
 * and holds the results in shared caches for UI code. Each request creates a `SecurityRequest`
 * from the current `Email` and `Password`, so those must be set, for example through
 * `MSetCredentials`, before any fetch. The three `Retrieve...Start` methods run private workers on
 * new threads. Each worker fills `LDSConstants.FeedListCache` or `MemoryCacheHelper` and then
 * raises its completion event, posting it through `BeginInvoke` when the handler belongs to a
 * `Control`. Key fetches run only once a non-empty column list is cached for the feed, which is
 * why the metadata parse runs before the key fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelraVik.Class;
using SelraVik.Properties;
using TORNERO.MarketPlace;
using MIMICShared;
using MIMICShared.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvdaNex.RTD;

namespace SelraVik.Services
{
    public class MpCommonService : IOutputOffset
    {
        #region Constant Fields
        /// <summary>
        /// Caption used for every error message box raised by the workers and by `MSetCredentials`.
        /// </summary>
        private const string MessageCaptionError = "Error";
        #endregion
        #region Private Fields
        /// <summary>
        /// Each start method replaces its field with a fresh thread, so only the most recent worker
        /// of each kind is referenced.
        /// </summary>
        private Thread _colsMetaColsSymbolsThread,
                        _feedListThread, _symbolsThread;
        /// <summary>
        /// Holds the URL built by the most recent `GetTimeSeries` call of either overload; it is
        /// instance state shared by both overloads.
        /// </summary>
        private string _strUrl;
        #endregion


        /// <summary>
        /// Raised from worker threads, or from the calling thread by `GetSymbolsSync`, once the
        /// matching fetch has filled its cache; they are not raised when the fetch throws.
        /// </summary>
        public event EventHandler RetrieveColsMetaColsSymbolsComplete,
                                    RetrieveFeedListComplete,
                                    RetrieveSymbolsComplete;
        #region Properties

        /// <summary>
        /// To show table view preview in SD view windows.
        /// </summary>
        public bool PopulatePreview { get; set; }

        /// <summary>
        /// To specify the current Page.
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Set a LDS securityid filter
        /// </summary>
        public string FilterString { private get; set; }
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        public MpCommonService()
        {
            // `GetSymbols` and `GetSymbolsSync` send `Page` as the `page` query parameter, so
            // paging starts at 1.
            Page = 1;
            // Ties `Shutdown` to application shutdown, so workers that finish afterwards find no
            // subscribers.
            Utilities.EventUtils.OnApplicationShutdown += Shutdown;
        }

        /// <summary>
        /// Output offset values required by `IOutputOffset`; they are stored here but not read
        /// anywhere in this class.
        /// </summary>
        public int OutputOffCol { get; set; }
        public int OutputOffRow { get; set; }
        public bool OffsetSpecified { get; set; }

        public string SelectedTimeZone { get; set; }

        /// <summary>
        /// Email address
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The feed selected from the feed drop-down list
        /// </summary>
        public string FeedName { get; set; }

        /// <summary>
        /// An original key-value list string for 2-Keys-2-Symbols.
        /// </summary>
        public string OriginalKeyValueStr { get; set; }

        /// <summary>
        /// The date to fetch the key-value series
        /// </summary>
        public string FromDate { get; set; }



        /// <summary>
        /// For yes, there are keys shown in the drop downs
        /// </summary>
        public bool HasKeys { get { return KeyNames != null && KeyNames.Any(); } }

        /// <summary>
        /// In the array format for keyName1,keyName2,keyName3 and etc.
        /// </summary>
        public IEnumerable<string> KeyNames { get; set; }

        /// <summary>
        /// Original column MetaData collection
        /// </summary>
        public IEnumerable<FeedFields> ColsMetaCols { get; set; }

        #region Listeners

        /// <summary>
        /// Each worker checks its event for null before raising it, so clearing all three here
        /// makes late-finishing workers skip notification.
        /// </summary>
        private void Shutdown(object sender, EventArgs eventArgs)
        {
            RetrieveColsMetaColsSymbolsComplete = null;
            RetrieveFeedListComplete = null;
            RetrieveSymbolsComplete = null;
        }
        #endregion
        #region Public Interface
        /// <summary>
        /// Column header collection
        /// </summary>
        public IEnumerable<string> Columns
        {
            // This is a lazy iterator, so it yields an empty sequence rather than null when
            // `ColsMetaCols` is null, and it re-reads `ColsMetaCols` on every enumeration while
            // skipping entries flagged `IsMetaColumn`.
            get
            {
                if (ColsMetaCols != null)
                    foreach (var fields in ColsMetaCols)
                        if (!fields.IsMetaColumn)
                            yield return fields.fieldName;
            }
        }

        /// <summary>
        /// Pick up the 1st column collection
        /// </summary>
        public string OneColumn
        {
            get
            {
                // `Columns` is an iterator and is never null, so the result is the first non-meta
                // field name, or null when no such field exists.
                if (Columns != null)
                    foreach (var col in Columns)
                        return col;
                return null;
            }
        }

        /// <summary>
        /// Retrieve time series data string
        /// </summary>
        /// <param name="feedName">Feed name</param>
        /// <param name="queryString">Query inputs</param>
        /// <param name="dates">Date range</param>
        /// <param name="mostRecentValueSwitch">Switcher</param>
        /// <param name="columnList">column list</param>
        /// <returns>result by string format</returns>
        public string GetTimeSeries(string feedName, string queryString, string dates,
                                                        string mostRecentValueSwitch, string columnList)
        {
            try
            {
                // The parts are joined exactly as given, with no separators or encoding added, so
                // callers must supply their own `?` and `&` prefixes; `&desc=true` is always
                // appended last.
                _strUrl = LDSConstants.URL + feedName + queryString + dates + mostRecentValueSwitch + columnList + "&desc=true";
                // Asks for the result as CSV text and returns the raw response string unparsed.
                var mstrSecurity = new SecurityRequest(Email, Password);
                var returnStr = mstrSecurity.GetData(_strUrl, "text/csv", "GET");

                return returnStr;
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so callers still receive the original exception.
                Helper.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Retrieve time series data string
        /// </summary>
        /// <param name="feedName">Feed name</param>
        /// <param name="queryString">Query inputs</param>
        /// <param name="dates">Date range</param>
        /// <param name="mostRecentValueSwitch">Switcher</param>
        /// <param name="columnList">column list</param>
        /// <returns>result by string format</returns>
        public string GetTimeSeries(string feedName, string queryString, string dates,
                                                        string mostRecentValueSwitch, string columnList, string timezone)
        {
            try
            {
                // Same as the other overload, except the timezone fragment is placed after the
                // column list and before `&desc=true`.
                _strUrl = LDSConstants.URL + feedName + queryString + dates + mostRecentValueSwitch + columnList + timezone +
                             "&desc=true";
                var mstrSecurity = new SecurityRequest(Email, Password);
                var returnStr = mstrSecurity.GetData(_strUrl, "text/csv", "GET");

                return returnStr;
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Request a Feed list from server
        /// </summary>
        /// <returns></returns>
        public List<Feed> GetFeeds()
        {
            // Shares the `FEED_LIST` cache entry with `GetFeedList`; a list cached by that method
            // comes back here with its placeholder entry included, while a list fetched here gets
            // no placeholder.
            var feedList = (List<Feed>)LDSConstants.FeedListCache["FEED_LIST"];
            if (feedList != null) return feedList;
            var mstrSecurity = new SecurityRequest(Email, Password);
            feedList = (List<Feed>)JsonConvert.DeserializeObject(mstrSecurity.GetData(LDSConstants.URL_FEED_LIST + Email + "/feeds/", String.Empty, "GET"), typeof(List<Feed>));
            LDSConstants.FeedListCache["FEED_LIST"] = feedList;
            return feedList;
        }

        /// <summary>
        /// Pull the feed list
        /// </summary>
        private void GetFeedList()
        {
            try
            {
                // A null deserialization result is replaced by an empty list, so the cache never
                // stores null from this path.
                var feedList = (List<Feed>)LDSConstants.FeedListCache["FEED_LIST"];
                if (feedList == null)
                {
                    var mstrSecurity = new SecurityRequest(Email, Password);
                    feedList = (List<Feed>)JsonConvert.DeserializeObject(mstrSecurity.GetData(LDSConstants.URL_FEED_LIST + Email + "/feeds/", String.Empty, "GET"), typeof(List<Feed>));
                    if (feedList == null) feedList = new List<Feed>();
                    LDSConstants.FeedListCache["FEED_LIST"] = feedList;

                    // The placeholder is added after the list is cached, but it still appears in
                    // the cache because the same list object is stored; it is appended at the end,
                    // and only on a fresh fetch.
                    var feed0 = new Feed { DataSource = "** Select a Data Source **", Name = "** Select a Feed **" };
                    feedList.Add(feed0);
                }

                // `Delegate.Target` refers to the last handler in the invocation list. If that
                // handler is not on a `Control`, the event runs synchronously on this worker
                // thread. Otherwise it is posted to the UI thread only when the control is neither
                // disposed nor hidden, and it is dropped without notice if either check fails.
                if (RetrieveFeedListComplete != null)
                {
                    var control = RetrieveFeedListComplete.Target as Control;
                    if (control == null)
                        RetrieveFeedListComplete.Invoke(this, EventArgs.Empty);
                    else
                    {
                        // WinForms calls an `EventHandler` posted with no arguments with the
                        // control as sender and `EventArgs.Empty`, so on this path the sender is
                        // not this service.
                        if (!control.IsDisposed && control.Visible)
                            control.BeginInvoke(RetrieveFeedListComplete);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures end here with a message box; nothing is logged and the completion event
                // is not raised.
                MessageBox.Show(ex.Message, MessageCaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Appends key sets parsed from a paged keys response to the list. An empty response or the
        /// literal `null` adds nothing.
        /// </summary>
        private static void ParseJSon4Keys(string strResponse, ref List<FeedKeyValueOneSet> feedFieldValueList)   // for a paged set of keys
        {
            if (string.IsNullOrEmpty(strResponse) || strResponse.Trim().ToLower().Equals("null")) return;

            // The response is first tried as a bare array; if that parse throws, it is read as an
            // object whose `matches` property holds either an array or a single entry.
            JArray array;    // Support both forms
            try
            {
                array = JArray.Parse(strResponse);
            }
            catch (Exception)
            {
                var outerJObject = JObject.Parse(strResponse);
                var token = outerJObject["matches"];
                if (token is JArray)
                {
                    array = (JArray)outerJObject["matches"];
                }
                else
                {
                    // A single `matches` entry is wrapped in a one-element array so the loop below
                    // handles both shapes.
                    array = new JArray(token);   // Case where one key value pair
                }
            }

            if (array != null)
            {
                foreach (var item in array)
                {
                    var keys = item["keys"];
                    // A single key object is likewise wrapped, so `Count` and indexing work
                    // uniformly.
                    var jsonKeys = keys as JArray ?? new JArray(keys);
                    var feedFieldValueOneSet = new FeedKeyValueOneSet
                    {
                        KeyValueOneSet = new FeedFieldValues[jsonKeys.Count]
                    };
                    // A set with exactly one key named `totRecords` (case-insensitive) is a count
                    // record, not data. For example, `keys:[{key:"totRecords",value:"250"}]` sets
                    // `RTDHelper.TotSymsOfCurrentFeed` to 250 and adds no entry to the list.
                    var noRecordLeft = false;            // Need to skip them when save to the memory
                    var tempKeyValueCnt = jsonKeys.Count;
                    for (var i = 0; i < jsonKeys.Count; i++)
                    {
                        var jsonItem = (JObject)jsonKeys[i];
                        var keyValuePair = new FeedFieldValues
                        {
                            key = (string)jsonItem["key"],
                            value = (string)jsonItem["value"]
                        };

                        feedFieldValueOneSet.KeyValueOneSet[i] = keyValuePair;

                        if (tempKeyValueCnt == 1 && keyValuePair.key.Equals("totRecords", StringComparison.CurrentCultureIgnoreCase))
                        {
                            noRecordLeft = true;
                            var tmpTotSymsOfCurrentFeed = 0;
                            // `TryParse` leaves 0 when the value is not a number, so an unparsable
                            // count resets the total to 0.
                            int.TryParse(keyValuePair.value, out tmpTotSymsOfCurrentFeed);
                            RTDHelper.TotSymsOfCurrentFeed = tmpTotSymsOfCurrentFeed;   // Put onto RTDAddin Helper
                        }
                    }
                    if (!noRecordLeft)
                    {
                        // `desc` is read only for real data sets that are added to the list.
                        feedFieldValueOneSet.Desc = (string)item["desc"];
                        feedFieldValueList.Add(feedFieldValueOneSet);
                    }
                }
            }
        }
        /// <summary>
        /// Save the pulled column header and key metadata into an in-memory cache
        /// </summary>
        private void GetColsMetaColsSymbols()
        {
            try
            {
                // Metadata is parsed first because `GetFeedKeyValues` returns without fetching
                // unless a non-empty column list is cached for the feed.
                FeedDataService.GetFeedMetaDataParse(FeedName, Email, Password);
                // Always requests page 1 with an empty filter, ignoring `Page` and `FilterString`,
                // so the filter defaults to every column name.
                GetFeedKeyValues(FeedName, Email, Password, 1, string.Empty);

                // call event handler
                if (RetrieveColsMetaColsSymbolsComplete != null)
                {
                    var control = RetrieveColsMetaColsSymbolsComplete.Target as Control;
                    if (control == null)
                        RetrieveColsMetaColsSymbolsComplete.Invoke(this, EventArgs.Empty);
                    else
                    {
                        if (!control.IsDisposed && control.Visible)
                            control.BeginInvoke(RetrieveColsMetaColsSymbolsComplete);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, MessageCaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Pick up keys series given feed name, securities and etc.
        /// </summary>
        public void GetSymbolsSync(string filter)
        {
            try
            {
                // Runs on the caller's thread rather than a worker, and the filter is passed to
                // the URL unchanged.
                MemoryCacheHelper.ClearFeedKeyValuesFromCache(FeedName);

                GetFeedSymbolsSync(FeedName, Email, Password, Page, filter);

                // call event handler
                if (RetrieveSymbolsComplete != null)
                {
                    var control = RetrieveSymbolsComplete.Target as Control;
                    if (control == null)
                        RetrieveSymbolsComplete.Invoke(this, EventArgs.Empty);
                    else
                    {
                        if (!control.IsDisposed && control.Visible)
                            control.BeginInvoke(RetrieveSymbolsComplete);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                MessageBox.Show(ex.Message, MessageCaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// For calling to get Keys values, this is specifically used by get sync function with delegate
        /// </summary>
        /// <param name="feedName">Feed name</param>
        /// <param name="email">Email</param>
        /// <param name="password">Password</param>
        /// <param name="page">The current page number</param>
        /// <param name="filter">The keys input for implementing the vlookup</param>
        private void GetFeedSymbolsSync(string feedName, string email, string password, int page, string filter)
        {
            // Without cached columns this returns early, leaving the key cache empty because the
            // caller has already cleared it.
            var feedColumns = (List<FeedFields>)MemoryCacheHelper.GetFeedColumnList(feedName);
            if (feedColumns == null || !feedColumns.Any()) return;
            MemoryCacheHelper.ClearFeedKeyValuesFromCache(feedName);
            var feedFieldValueList = new List<FeedKeyValueOneSet>();
            // Unlike `GetFeedKeyValues`, an empty filter is not replaced, giving
            // `/keys?&limit=...`. With feed `F`, filter `a=1`, page size 50 and page 2, the path
            // is `F/keys?a=1&limit=50&page=2&desc=true`.
            var strUrl = LDSConstants.URL + feedName + "/keys?" + filter + "&limit=" + RTDHelper.PageSize + "&page=" + page + "&desc=true";
            var mstrSecurity = new SecurityRequest(email, password);
            ParseJSon4Keys(mstrSecurity.GetData(strUrl, string.Empty, "GET"), ref feedFieldValueList);
            // The list is saved even when empty, so the cache then holds an empty set for the
            // feed.
            MemoryCacheHelper.SaveFeedKeyValuesToCache(feedFieldValueList, feedName);
        }

        /// <summary>
        /// Worker for `RetrieveSymbolsStart`; it uses the current `Page` and `FilterString`
        /// properties.
        /// </summary>
        private void GetSymbols()
        {
            try
            {
                MemoryCacheHelper.ClearFeedKeyValuesFromCache(FeedName);

                GetFeedKeyValues(FeedName, Email, Password, Page, FilterString);

                // call event handler
                if (RetrieveSymbolsComplete != null)
                {
                    var control = RetrieveSymbolsComplete.Target as Control;
                    if (control == null)
                        RetrieveSymbolsComplete.Invoke(this, EventArgs.Empty);
                    else
                    {
                        if (!control.IsDisposed && control.Visible)
                            control.BeginInvoke(RetrieveSymbolsComplete);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                MessageBox.Show(ex.Message, MessageCaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// For calling to get Keys values
        /// </summary>
        /// <param name="feedName">Feed name</param>
        /// <param name="email">Email</param>
        /// <param name="password">Password</param>
        /// <param name="page">The current page number</param>
        /// <param name="filter">The keys input for implementing the vlookup</param>
        private static void GetFeedKeyValues(string feedName, string email, string password, int page, string filter)
        {
            var feedColumns = (List<FeedFields>)MemoryCacheHelper.GetFeedColumnList(feedName);
            if (feedColumns == null || !feedColumns.Any()) return;
            MemoryCacheHelper.ClearFeedKeyValuesFromCache(feedName);
            var feedFieldValueList = new List<FeedKeyValueOneSet>();

            // input unspecified keys will return all metadata sets
            if (string.IsNullOrEmpty(filter))
            {
                // Builds one empty condition per column, joined by `&`: columns `Ticker` and
                // `Exchange` give `Ticker=&Exchange=`. Meta columns are included here, unlike in
                // `Columns`.
                var tempQueryBuilder = new StringBuilder();
                foreach (var fields in feedColumns)
                {
                    if (tempQueryBuilder.Length > 0) tempQueryBuilder.Append("&");
                    tempQueryBuilder.Append(fields.fieldName + "=");
                }
                filter = tempQueryBuilder.ToString();
            }

            var strUrl = LDSConstants.URL + feedName + "/keys?" + filter + "&limit=" + RTDHelper.PageSize + "&page=" + page + "&desc=true";
            var mstrSecurity = new SecurityRequest(email, password);
            ParseJSon4Keys(mstrSecurity.GetData(strUrl, string.Empty, "GET"), ref feedFieldValueList);
            MemoryCacheHelper.SaveFeedKeyValuesToCache(feedFieldValueList, feedName);
        }

        public void RetrieveColsMetaColsSymbolsStart()
        {
            // Each start creates a new foreground thread; calling it again before completion runs
            // a second worker alongside the first against the same caches.
            _colsMetaColsSymbolsThread = new Thread(GetColsMetaColsSymbols);
            _colsMetaColsSymbolsThread.Start();
        }

        public void RetrieveSymbolsStart()
        {
            _symbolsThread = new Thread(GetSymbols);
            _symbolsThread.Start();
        }

        public void RetrieveFeedListStart()
        {
            _feedListThread = new Thread(GetFeedList);
            _feedListThread.Start();
        }

        #endregion

        /// <summary>
        /// On success the returned credentials replace `Email` and `Password`; on failure both keep
        /// their previous values and only a message is shown.
        /// </summary>
        public void MSetCredentials()
        {
            var m_strEmailAddress = string.Empty;
            var m_strPassword = string.Empty;
            var IsLogonSuccessful = false;
            TORNERO.MarketPlace.Credentials.SetCredentials(ref m_strEmailAddress, ref m_strPassword, ref IsLogonSuccessful, false);
            if (IsLogonSuccessful)
            {
                Email = m_strEmailAddress;
                Password = m_strPassword;
            }
            else
            {
                MessageBox.Show("Error connecting to server. Please use the Login button to provide your credentials.", MessageCaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
