/*
 * Fetches the user's feed list from the web service once and keeps it in the shared
 * LDSConstants.FeedListCache entry "FEED_LIST", then tells the view model that asked for it. Query
 * does nothing unless both credentials are set, and fetches only while the cache entry is still
 * null, holding a static lock so concurrent instances cannot fetch twice. UpdateResults picks the
 * notification by the caller's concrete type and by the opening and refreshing flags given to the
 * constructor; the feed name is only handed back to the caller, not used in the request.
 */
using DevExpress.Mvvm;
using SelraVik.Class;
using SelraVik.Utils;
using SelraVik.ViewModels;
using SelraVik.Upload.ViewModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using TORNERO.MarketPlace;
using MIMICShared;
using System.Windows;

namespace SelraVik.Services
{
    /// <summary>
    /// Load Feed Name List only one time when the UI load
    /// </summary>
    public class GetSourceFeed : QueryBase
    {
        protected new string feedName { get; set; }
        private ViewModelBase caller;
        private bool IsWindowOpening { get; set; }
        private bool IsFeedRefreshing { get; set; }
        /// <summary>
        /// Static, so one lock covers every GetSourceFeed instance, and the null check and the
        /// filling of the cache happen under it together.
        /// </summary>
        static object lockObj = new object();

        protected string Email = "";
        protected string Password = "";

        protected GetSourceFeed() : base()
        {
        }

        /// <summary>
        /// isOpen and isRefreshing only decide which callbacks UpdateResults makes; both can be
        /// true, and then both happen.
        /// </summary>
        public GetSourceFeed(String feedName, string email, string password, ViewModelBase caller, bool isOpen = false, bool isRefreshing = false) : base()
        {
            this.caller = caller;
            this.feedName = feedName;
            this.Email = email;
            this.Password = password;
            IsWindowOpening = isOpen;
            IsFeedRefreshing = isRefreshing;
        }

        protected override void Query()
        {
            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
            {
                return;
            }

            lock (lockObj)
            {
                try
                {
                    // Any cached list, even one holding only the placeholder, stops further
                    // requests; a value of another type in the entry throws here and is logged.
                    if ((List<Feed>)LDSConstants.FeedListCache["FEED_LIST"] == null)
                    {
                        QuerySourceFeed();
                    }
                }
                catch (Exception e)
                {
                    Utilities.Logging.LogUtils.LogError(e);
                }
            }
        }

        private void QuerySourceFeed()
        {
            var feedList = (List<Feed>)LDSConstants.FeedListCache["FEED_LIST"];
            SecurityRequest securityRequest = new SecurityRequest(Email, Password);

            feedList = (List<Feed>)JsonConvert.DeserializeObject(securityRequest.GetData(LDSConstants.URL_FEED_LIST + Email + "/feeds/", string.Empty, "GET"), typeof(List<Feed>));
            // A null result becomes an empty list, so a completed request never leaves the cache
            // entry null and the placeholder is still added.
            if (feedList == null) feedList = new List<Feed>();
            LDSConstants.FeedListCache["FEED_LIST"] = feedList;

            // The prompt entry is added after the list is put in the cache, but the cache holds
            // the same list object, so the cached list ends with it too; e.g. three feeds from the
            // service give a cached list of four.
            Feed empty = new Feed();
            empty.DataSource = "** Select a Data Source **";
            empty.Name = "** Select a Feed **";
            feedList.Add(empty);
        }
        
        /// <summary>
        /// The upload view model reacts only to a refresh, while the curve and time-series view
        /// models get the completion callback on opening and have their source controls enabled on
        /// refresh.
        /// </summary>
        protected override void UpdateResults()
        {
            if (caller == null)
            {
                return;
            }
            else if (caller is MarketplaceCurveViewModel)
            {
                MarketplaceCurveViewModel curveVM = caller as MarketplaceCurveViewModel;
                if (IsWindowOpening)
                {
                    curveVM.RetrieveFeedListComplete(feedName);
                }
                if (IsFeedRefreshing)
                {
                    curveVM.IsSourceEnabled = true;
                    curveVM.IsSourceSelected = true;
                }
            }
            else if (caller is MarketplaceTimeSeriesViewModel)
            {
                MarketplaceTimeSeriesViewModel tsVM = caller as MarketplaceTimeSeriesViewModel;
                if (IsWindowOpening)
                {
                    tsVM.TimeSeriesRetrieveFeedListComplete(feedName);
                }
                if (IsFeedRefreshing)
                {
                    tsVM.DatasourceControlViewModel.DataSourceControlEnabled = true;
                    tsVM.FeedControlViewModel.FeedControlEnabled = true;
                }
            }
            else if (caller is MarketPlaceUploadViewModel)
            {
                MarketPlaceUploadViewModel upVM = caller as MarketPlaceUploadViewModel;
                if (IsFeedRefreshing)
                {
                    upVM.RetrieveFeedListComplete(feedName);
                }
            }
        }
    }
}
