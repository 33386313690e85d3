/*
 * Loads one page of symbol rows for a feed, optionally filtered, and hands it with the feed's
 * columns to a symbol list view model. Query first fetches the column list and waits for it, then
 * asks FeedDataService for the key values of the page and filter. UpdateResults reads both back
 * from MemoryCacheHelper by feed, page and filter and pushes them to the view model.
 */
using DevExpress.Xpf.Grid;
using SelraVik.ViewModels;
using SelraVik.Class;
using SelraVik.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using MIMICShared;
using TORNERO.MarketPlace;
using System.Web;

namespace SelraVik.Services
{
    /// <summary>
    /// Load Symbol List
    /// </summary>
    public class QuerySymbol : QueryBase
    {
        private QuerySymbol() : base()
        {

        }

        private SymbolListControlViewModel vm;
        private String feedName = "";
        private String email = "";
        private string password = "";
        private int page = 1;      
        private string filter="";

        /// <summary>
        /// Setting the [Page] and [SymbolListControlViewModel]
        /// </summary>
        public QuerySymbol(String feedName,string email,string password, string filter, SymbolListControlViewModel vm)
            : base()
        {
            this.feedName = feedName;
            this.email = email;
            this.password = password;
            this.filter = filter;

            // The page is read once here; without a view model the query uses page 1 and
            // UpdateResults updates nothing.
            if (vm != null)
            {
                this.page = vm.Page;
                this.vm = vm;
            }
        }

        protected override void Query()
        {
            MpTimeSeriesGetColumns columnFetcher = new MpTimeSeriesGetColumns(feedName, email, password);
            columnFetcher.QuerySynchronously();
            FeedDataService.GetFeedKeyValues(feedName, email, password, page, filter);
        }

        protected override void UpdateResults()
        {
            List<FeedKeyValueOneSet> result = (List<FeedKeyValueOneSet>)MemoryCacheHelper.GetFeedKeyValuesFromCacheForPage(feedName, page, filter);

            List<FeedFields> cols = (List<FeedFields>)MemoryCacheHelper.GetFeedColumnList(feedName);
            FeedDataService.ResetTotalPageNumberFromCache(feedName, page, filter);
            if (vm != null)
            {
                // Columns are set on the view model only while it has none yet.
                if (!vm.SymbolListHasFeedColumn) vm.SetSymbolColumns(cols);
                vm.SetSymbolData(result, cols, feedName);
                vm.IsLoadingSymbols = false;
                // Only an unfiltered load tells the parent that columns and symbols are ready.
                if (string.IsNullOrWhiteSpace(filter))
                    vm.ParentViewModel.OnRetrieveColsMetaColsSymbolsComplete();
            }
        }
    }
}
