/*
 * Shared base view model for the marketplace windows: it loads the feed list, queues symbol
 * searches and passes results and basket changes to the child control view models. Feed list
 * loading reads a static cache and, on a miss, fetches the list for the model's email and password
 * over a secured GET request, all under a static lock. Static RequestId and CancelRequest are
 * shared by every instance, so IgnoreThisRequest lets derived classes drop responses that are
 * stale or were cancelled. Completion events notify listeners and are cleared on application
 * shutdown.
 */
using Unity;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Services;
using SelraVik.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using Utilities;
using Utilities.Logging;
using DialogResult = System.Windows.Forms.DialogResult;

namespace SelraVik.ViewModels
{
    /// <summary>
    /// View model for xL view
    /// </summary>
    public class MarketplaceCommonViewModel: CommonViewModel
    {
        #region Fields

        /// <summary>
        /// Shared across all instances; a response is only acted on when the id it carries still
        /// equals this value.
        /// </summary>
        public static int RequestId = 0;

        public Window View;
        /// <summary>
        /// When this holds DialogResult.Cancel, CommonRequestCancelled is true and
        /// IgnoreThisRequest rejects every request, whatever its id.
        /// </summary>
        protected static DialogResult CancelRequest;
        /// <summary>
        /// Static, so GetFeedList calls from any instance run one at a time; a second caller waits,
        /// then finds the list already cached.
        /// </summary>
        private static object lockObj = new object();
        protected bool _isInitialLoad = false;
        #endregion

        #region Properties

        public bool IsInitialLoad => _isInitialLoad;

        protected static bool CommonRequestCancelled => CancelRequest == DialogResult.Cancel;

        public String SelectedFeedName => Model.SelectedFeedName;
        
        /// <summary>
        /// Data Model for this ViewModel
        /// </summary>
        public MarketplaceCommonModel Model { get; set; }

        protected static SortedList<string, List<Feed>> DatasourceFeedsDict { get; set; }


        /// <summary>
        /// Datasource control view model
        /// </summary>
        public DatasourceControlViewModel DatasourceControlViewModel { get; set; }


        /// <summary>
        /// Feed control view model
        /// </summary>
        public FeedControlViewModel FeedControlViewModel { get; set; }

        /// <summary>
        /// Symbol key control view model
        /// </summary>
        public SymbolKeysControlViewModel SymbolKeysControlViewModel { get; set; }

        /// <summary>
        /// Symbol list control view model
        /// </summary>
        public SymbolListControlViewModel SymbolListControlViewModel { get; set; }

        /// <summary>
        /// Favorite symbol List control view model
        /// </summary>
        public FavoriteSymbolListControlViewModel FavoriteSymbolListControlViewModel { get; set; }

        /// <summary>
        /// Recent symbol List control view model
        /// </summary>
        public HistorySymbolListControlViewModel HistorySymbolListControlViewModel { get; set; }

        /// <summary>
        /// Preset symbol List control view model
        /// </summary>
        public ProfileSymbolListControlViewModel ProfileSymbolListControlViewModel { get; set; }

        /// <summary>
        /// Favorite symbol tree List control view model
        /// </summary>
        public FavoriteTreeListControlViewModel FavoriteTreeListControlViewModel { get; set; }

        /// <summary>
        /// Profile symbol tree List control view model
        /// </summary>
        public ProfileTreeListControlViewModel ProfileTreeListControlViewModel { get; set; }

        /// <summary>
        /// Basket control view model
        /// </summary>
        public BasketControlViewModel BasketControlViewModel { get; set; }

        /// <summary>
        /// Search box multi view model
        /// </summary>
        public SearchBoxViewModel SearchBoxViewModel { get; set; }
        
        /// <summary>
        /// Symbol column data view model
        /// </summary>
        public SymbolColumnDataViewModel SymbolColumnDataViewModel { get; set; }

        /// <summary>
        /// Action buttons Control View model
        /// </summary>
        public ActionButtonsControlViewModel ActionButtonsControlViewModel { get; set; }

        public event EventHandler RetrieveFeedListComplete;
        public event EventHandler RetrieveColsMetaColsSymbolsComplete;
        public event EventHandler StopRequestClosed;

        /// <summary>
        /// Last non-null filter passed to ReloadSymbolData; later calls without a filter reuse it.
        /// </summary>
        protected string PreFilter = "";


        #endregion

        #region Constructors

        public MarketplaceCommonViewModel()
        {
            // Subscribes so event subscribers are dropped when the application shuts down.
            EventUtils.OnApplicationShutdown += Shutdown;
        }
        
        private void Shutdown(object sender, EventArgs eventArgs)
        {
            // Nulling the events removes every subscriber, so no handler runs after shutdown.
            RetrieveFeedListComplete = null;
            RetrieveColsMetaColsSymbolsComplete = null;
            StopRequestClosed = null;
        }

        #endregion

        public void GetFeedList()
        {
            lock (lockObj)
            {
                try
                {
                    // A null cache entry is what triggers the remote fetch below.
                    List<Feed> feedEntries = (List<Feed>)LDSConstants.FeedListCache["FEED_LIST"];
                    if (feedEntries == null)
                    {
                        TORNERO.MarketPlace.SecurityRequest securityRequest =
                            new TORNERO.MarketPlace.SecurityRequest(Model.Email, Model.Password);
                        // The feed endpoint is the base feed-list URL followed by the account
                        // email and "/feeds/".
                        String url = LDSConstants.URL_FEED_LIST + Model.Email + "/feeds/";
                        string s = securityRequest.GetData(url, string.Empty, "GET");
                        // A response that deserializes to null gives an empty list.
                        feedEntries = (List<Feed>) JsonConvert.DeserializeObject(s, typeof (List<Feed>)) ?? new List<Feed>();

                        LDSConstants.FeedListCache["FEED_LIST"] = feedEntries;

                        // Prompt entry added only on the fetch path, after the list has been
                        // stored in the cache.
                        Feed feed = new Feed
                        {
                            DataSource = "** Select a Data Source **",
                            Name = "** Select a Feed **",
                        };
                        feedEntries.Add(
                            feed
                            );
                    }

                    // Raised both on a cache hit and after a fetch, while the lock is still held;
                    // it is skipped when an exception reaches the catch below.
                    EventUtils.RaiseEvent(RetrieveFeedListComplete, typeof(MarketplaceCommonViewModel));
                }
                catch (Exception ex)
                {
                    // Errors are logged and shown to the user rather than rethrown.
                    LogUtils.LogError(ex);
                    System.Windows.Forms.MessageBox.Show(ex.Message,
                        "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        #region Method(s)

        /// <summary>
        /// Re-enables the symbol list and clears its loading flag set by ReloadSymbolData, resets
        /// the description, then hands over the results and any error message.
        /// </summary>
        public void SetSymbolResults(List<SearchResult> results, string errorMessage)
        {
            SymbolListControlViewModel.SymbolListControlEnabled = true;
            SymbolListControlViewModel.IsLoadingSymbols = false;
            SymbolListControlViewModel.ResetSymbolDescription();
            SymbolListControlViewModel.SetSymbolData(results, errorMessage);
        }

        /// <summary>
        /// Wrapping the raise means an exception from it is logged and shown instead of propagating
        /// to the caller.
        /// </summary>
        public void OnRetrieveColsMetaColsSymbolsComplete()
        {
            try
            {
                EventUtils.RaiseEvent(RetrieveColsMetaColsSymbolsComplete, typeof(MarketplaceCommonViewModel));
            }
            catch (Exception ex)
            {
                LogUtils.LogError(ex);
                System.Windows.Forms.MessageBox.Show(ex.Message,
                    "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Passing an empty string clears the stored filter, while null keeps it. For example,
        /// ReloadSymbolData(true, "AB") then ReloadSymbolData(false) queues both searches with
        /// filter "AB", the second on whatever page is current.
        /// </summary>
        public void ReloadSymbolData(bool resetPage, string filter=null)
        {
            try
            {
                if (filter != null)
                {
                    PreFilter = filter;
                }
                if (resetPage)
                {
                    SymbolListControlViewModel.Page = 1;
                }

                // Set before queuing so the list shows as loading until SetSymbolResults clears
                // the flag.
                SymbolListControlViewModel.IsLoadingSymbols = true;

                QuerySymbol querySymbol = new QuerySymbol(Model.SelectedFeedName, Model.Email, Model.Password, PreFilter, SymbolListControlViewModel);
                
                // The search is queued rather than run here, so this method returns before any
                // results exist.
                QueryQueue.getInstance().AddSearch(QueryQueue.MP_TIMESERIES_QUERY_SYMBOL, querySymbol);            
            }
            catch (Exception ex)
            {
                LogUtils.LogError(ex);
                System.Windows.Forms.MessageBox.Show(ex.Message,
                    "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        public void ClearBasket()
        {
            // Passing null to SetBasketData is how the basket is cleared.
            BasketControlViewModel.SetBasketData(null);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// For example, with RequestId at 3, a response tagged 2 is ignored and one tagged 3 is
        /// processed unless the request was cancelled.
        /// </summary>
        protected bool IgnoreThisRequest(int requestId) => CommonRequestCancelled || !RequestId.Equals(requestId);

        protected void ShowStopRequest()
        {

        }

        /// <summary>
        /// Marshals onto the View's dispatcher asynchronously, so View must be set before this is
        /// called; by default the error is displayed.
        /// </summary>
        protected void CloseStopRequest(string errorMessage = "", bool displayError = true)
        {
            this.View.Dispatcher.BeginInvoke(new Action(() => { CloseStopRequestAction(errorMessage, displayError); }));
        }
        
        /// <summary>
        /// With displayError set, a message box shows the error text or "No Data Returned" when it
        /// is empty, and StopRequestClosed is not raised. Otherwise only the event is raised.
        /// </summary>
        private void CloseStopRequestAction(string errorMessage, bool displayError)
        {
            if (displayError)
            {
                System.Windows.Forms.MessageBox.Show(String.IsNullOrEmpty(errorMessage) ? "No Data Returned" : errorMessage,
                    "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            else
            {
                EventUtils.RaiseEvent(StopRequestClosed, typeof(MarketplaceCommonViewModel));
            }
        }

        /// <summary>
        /// Empty hook that derived view models can override.
        /// </summary>
        public virtual void ProcessClose()
        {

        }
        #endregion
    }
}
