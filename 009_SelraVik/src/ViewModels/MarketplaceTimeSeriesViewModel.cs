/*
 * Drives the marketplace time-series window. It creates child view models for data sources, feeds,
 * symbol keys, the symbol lists, search, the favourite and profile trees and the basket, then
 * routes selections between them. The tab index picks one of four modes by toggling flags whose
 * setters reload the matching list. Source and feed lists are rebuilt from a cached feed list that
 * queued GetSourceFeed queries fill; choosing a source loads its feeds, and choosing a feed
 * enables and reloads the symbol list. Submit, show query and save profile share one validation
 * step that copies the basket into the shared MpTimeSeries, and results come back through
 * ShowData4TimeSeriesAndChange with a request id. Initialize must run before almost every other
 * member, since they dereference the child view models it creates.
 */
using DevExpress.Mvvm;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class.Favorite;
using SelraVik.Services;
using SelraVik.Utils;
using SelraVik.Views;
using EvdaNex.RTD;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SelraVik.ViewModels
{
    public class MarketplaceTimeSeriesViewModel : MarketplaceCommonViewModel
    {
        /// <summary>
        /// Both values are read from RTDHelper when the view model is built; their setters only
        /// raise change notifications and never write back to RTDHelper.
        /// </summary>
        private bool _isProd = RTDHelper.IsServerProd;
        private string _serverEnvironment = RTDHelper.DisplayServer;

        /// <summary>
        /// Static read-only view of the base class's shared cancellation flag, so callers without
        /// an instance can check it.
        /// </summary>
        public static bool RequestCancelled
        {
            get { return CommonRequestCancelled; }
        }

        /// <summary>
        /// Values map to modes: 0 source and feed browsing, 1 history, 2 favourites, 3 profile.
        /// Only a real change runs HandleTabIndexByChange, before the notification, so assigning
        /// the current value does nothing.
        /// </summary>
        public int TabIndex
        {
            get { return Model.TabIndex; }
            set
            {
                if (Model.TabIndex != value)
                {
                    Model.TabIndex = value;
                    HandleTabIndexByChange(value);
                    RaisePropertiesChanged("TabIndex");
                }
            }
        }

        public bool IsProd
        {
            get { return _isProd; }
            set
            {
                if (_isProd != value)
                {
                    _isProd = value;
                    RaisePropertyChanged("IsProd");
                }
            }
        }

        public String ServerEnvironment
        {
            get { return _serverEnvironment; }
            set
            {
                if (_serverEnvironment != value)
                {
                    _serverEnvironment = value;
                    RaisePropertyChanged("ServerEnvironment");
                }
            }
        }

        /// <summary>
        /// Each branch sets the three mode flags so that at most one is true, and each flag setter
        /// that sees a change runs its own reload handler. Tabs 1 to 3 also post a usage record;
        /// values outside 0 to 3 change nothing.
        /// </summary>
        private void HandleTabIndexByChange(int value)
        {
            if (value == 0)
            {
                // Tab 0 leaves key search and rebuilds sources and feeds from the cached feed
                // list, reselecting the current feed, before the other mode flags are cleared.
                SymbolListControlViewModel.SymbolListHasFeedColumn = false;
                IsSearchByKey = false;
                TimeSeriesRetrieveFeedListComplete(SelectedFeedName);
                IsHistory = false;
                IsFavorite = false;
                IsProfile = false;
                return;
            }
            else if (value == 1)
            {
                IsHistory = true;
                IsFavorite = false;
                IsProfile = false;
                SelraVik.Utils.UsageTrackingUtils.PostMPHistoryAndFavoriteUsage(global::Utilities.AddinConstants.MORNMPHISTORY, Model.Email, Model.Password);
                return;
            }
            else if (value == 2)
            {
                IsHistory = false;
                IsFavorite = true;
                IsProfile = false;
                SelraVik.Utils.UsageTrackingUtils.PostMPHistoryAndFavoriteUsage(global::Utilities.AddinConstants.MORNMPFAVORITESYMBOLS, Model.Email, Model.Password);
                return;
            }
            else if (value == 3)
            {
                IsHistory = false;
                IsFavorite = false;
                IsProfile = true;
                SelraVik.Utils.UsageTrackingUtils.PostMPHistoryAndFavoriteUsage(global::Utilities.AddinConstants.MORNMPPROFILEDATA, Model.Email, Model.Password);
            }
        }

        /// <summary>
        /// The model is updated before HandleSearchByChange runs, so anything it calls, such as
        /// ProcessSearch, already sees the new mode.
        /// </summary>
        public bool IsSearchByKey
        {
            get { return Model.IsSearchByKey; }
            set
            {
                if (Model.IsSearchByKey != value)
                {
                    Model.IsSearchByKey = value;
                    HandleSearchByChange(value);
                    RaisePropertiesChanged("IsSearchByKey");
                }
            }
        }

        public bool IsHistory
        {
            get { return Model.IsHistory; }
            set
            {
                if (Model.IsHistory != value)
                {
                    Model.IsHistory = value;
                    HandleHistoryChange(value);
                    RaisePropertiesChanged("IsHistory");
                }
            }
        }

        /// <summary>
        /// Only stores the flag and notifies; unlike history and favourites, no list reload runs on
        /// change.
        /// </summary>
        public bool IsProfile
        {
            get { return Model.IsProfile; }
            set
            {
                if (Model.IsProfile != value)
                {
                    Model.IsProfile = value;
                    RaisePropertiesChanged("IsProfile");
                }
            }
        }

        /// <summary>
        /// Entering history reloads the history list; leaving it tells the main symbol list to
        /// refresh.
        /// </summary>
        public void HandleHistoryChange(bool history)
        {
            if (history)
            {
                HistorySymbolListControlViewModel.ReloadSymbols();
            }
            else
            {
                SymbolListControlViewModel.NotifySymbolListChanged(true);
            }
        }

        public bool IsFavorite
        {
            get { return Model.IsFavorite; }
            set
            {
                if (Model.IsFavorite != value)
                {
                    Model.IsFavorite = value;
                    HandleFavoriteChange(value);
                    RaisePropertiesChanged("IsFavorite");
                }
            }
        }

        /// <summary>
        /// Entering favourites reloads the symbol list for the all-symbols group and rebuilds the
        /// group tree; leaving refreshes the main symbol list and the favourite mark on the
        /// selected feed row.
        /// </summary>
        public void HandleFavoriteChange(bool favorite)
        {
            if (favorite)
            {
                FavoriteSymbolListControlViewModel.ReloadSymbols(FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID);
                FavoriteTreeListControlViewModel.ReloadSymbolGroups();
            }
            else
            {
                SymbolListControlViewModel.NotifySymbolListChanged(true);
                FeedControlViewModel.UpdateFeedFavorite(FeedControlViewModel.FeedListSelectedRow, true);
            }
        }

        /// <summary>
        /// Each real change is written straight to the saved settings through
        /// OnChangeExpandPreview.
        /// </summary>
        public bool ExpandPreviewPanel
        {
            get { return Model.ExpandPreviewPanel; }
            set
            {
                if (Model.ExpandPreviewPanel != value)
                {
                    Model.ExpandPreviewPanel = value;
                    OnChangeExpandPreview(value);
                    RaisePropertiesChanged("ExpandPreviewPanel");
                }
            }
        }

        public double PreviewPanelWidth
        {
            get { return Model.PreviewPanelWidth; }
            set
            {
                if (Model.PreviewPanelWidth != value)
                {
                    Model.PreviewPanelWidth = value;
                    RaisePropertiesChanged("PreviewPanelWidth");
                }
            }
        }

        private void OnChangeExpandPreview(bool expand)
        {
            RTDHelper.LDSSettings.ExpandPreviewPanel = expand;
            RTDHelper.SaveLDSSetings();
        }

        public MpTimeSeries MpTimeSeries { get; set; }

        /// <summary>
        /// Both services are looked up through GetService on every access rather than held in a
        /// field.
        /// </summary>
        private ICurrentWindowCustomService currentWindowCustomService
        {
            get { return this.GetService<ICurrentWindowCustomService>(); }
        }
        private ICurrentWindowService currentWindowService
        {
            get { return this.GetService<ICurrentWindowService>(); }
        }
        /// <summary>
        /// Remembered while the mode flips so HandleSearchByChange can restore the keyword, or the
        /// source and feed selection, when switching back.
        /// </summary>
        private string _prevSearchkey = "";
        private int _prevSourceIndex;
        private int _prevFeedIndex;
        /// <summary>
        /// TabIndex is restored from saved settings straight into the model, bypassing the setter,
        /// so no tab handler runs here; Initialize applies the tab once the children exist.
        /// </summary>
        public MarketplaceTimeSeriesViewModel()
        {
            Model = new MarketplaceTimeSeriesModel
            {
                TabIndex = RTDHelper.LDSSettings.TabIndex
            };
        }

        /// <summary>
        /// Credentials are loaded into the model first because several children take the email and
        /// password in their constructors.
        /// </summary>
        public void Initialize(MpTimeSeries timeSeries, Window window)
        {
            MpTimeSeries = timeSeries;
            View = window;
            _isInitialLoad = true;
            Model.SetCredentials();
            MpTimeSeries.Caller = this;
            DatasourceControlViewModel = new DatasourceControlViewModel();
            FeedControlViewModel = new FeedControlViewModel(false, this);
            SymbolKeysControlViewModel = new SymbolKeysControlViewModel();
            SymbolListControlViewModel = new SymbolListControlViewModel(MpTimeSeries, this);
            FavoriteSymbolListControlViewModel = new FavoriteSymbolListControlViewModel(Model.Email, Model.Password, this);
            HistorySymbolListControlViewModel = new HistorySymbolListControlViewModel(Model.Email, Model.Password, this);
            ProfileSymbolListControlViewModel = new ProfileSymbolListControlViewModel(this);
            FavoriteTreeListControlViewModel = new FavoriteTreeListControlViewModel(this);
            ProfileTreeListControlViewModel = new ProfileTreeListControlViewModel(this);
            ActionButtonsControlViewModel = new ActionButtonsControlViewModel(MpTimeSeries, this);
            SearchBoxViewModel = new SearchBoxViewModel(Model.Email, Model.Password, this);
            SymbolColumnDataViewModel = new SymbolColumnDataViewModel(this);
            BasketControlViewModel = new BasketControlViewModel(MpTimeSeries, this);
            // One notification for all children, so bound views pick up the new instances.
            RaisePropertiesChanged("BasketControlViewModel", "DatasourceControlViewModel", "FeedControlViewModel",
                "SymbolKeysControlViewModel", "SymbolListControlViewModel", "FavoriteSymbolListControlViewModel",
                "HistorySymbolListControlViewModel", "ProfileSymbolListControlViewModel", "FavoriteTreeListControlViewModel",
                "ProfileTreeListControlViewModel", "ActionButtonsControlViewModel", "SearchBoxViewModel", "SymbolColumnDataViewModel");

            // The tab is applied only after the children exist, since the flag setters call into
            // them; profile and source downloads are queued last.
            HistorySettings.ApplyHistorySettings(timeSeries);
            SetTabIndexOnWindowOpening(TabIndex);
            UpdateDataProfiles();

            UpdateDataSources(MpTimeSeries.FeedName);
        }

        /// <summary>
        /// Only sets flags. Unlike HandleTabIndexByChange it posts no usage, and for tab 0 it
        /// leaves source loading to the UpdateDataSources call that follows in Initialize.
        /// </summary>
        private void SetTabIndexOnWindowOpening(int index)
        {
            if (index == 0)
            {
                IsSearchByKey = false;
                SymbolListControlViewModel.SymbolListHasFeedColumn = false;
            }

            if (index == 1)
            {
                IsHistory = true;
            }

            if (index == 2)
            {
                IsFavorite = true;
            }

            if (index == 3)
            {
                IsProfile = true;
            }
        }

        /// <summary>
        /// Without an email and password nothing is queued and the cursor is left alone. Otherwise
        /// the busy cursor is shown and the source and feed query is queued;
        /// TimeSeriesRetrieveFeedListComplete restores the cursor in its finally block.
        /// </summary>
        public void UpdateDataSources(string feedName)
        {
            if (string.IsNullOrWhiteSpace(Model.Email) ||
                string.IsNullOrWhiteSpace(Model.Password))
            {
                return;
            }

            currentWindowCustomService.SetMouseCursor(true);
            GetSourceFeed service = new GetSourceFeed(feedName, Model.Email, Model.Password, this, true, false);
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_QUERY_SOURCEFEED, service);
        }

        /// <summary>
        /// Same credential guard as UpdateDataSources. The tree's loading flag is set before the
        /// download is queued.
        /// </summary>
        public void UpdateDataProfiles()
        {
            if (string.IsNullOrWhiteSpace(Model.Email) ||
                string.IsNullOrWhiteSpace(Model.Password))
            {
                return;
            }

            ProfileTreeListControlViewModel.IsLoadingProfileListData = true;

            var dataProfileListDownloader = new DataProfileListDownloader(Model.Email, Model.Password, ProfileTreeListControlViewModel);
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_TIMESERIES_DATA_PROFILE_DOWNLOAD, dataProfileListDownloader);
        }

        /// <summary>
        /// Rebuilds the source and feed lists from the cached feed list and reselects feedName. A
        /// null cache returns early, and any exception is shown in a message box and logged. The
        /// finally block restores the normal cursor on every path, the early return included.
        /// </summary>
        public void TimeSeriesRetrieveFeedListComplete(string feedName)
        {
            try
            {
                List<Feed> feedList = (List<Feed>)MIMICShared.LDSConstants.FeedListCache["FEED_LIST"];
                if (feedList == null)
                {
                    return;
                }

                FavoriteFeedData.GetInstance().GetFavoriteFeeds(feedList, true);
                DatasourceFeedsDict = ExcelDataServiceBase.PopulateSourcesFeeds(feedList);
                DatasourceControlViewModel.Datasources = RebuildDataSourceList();
                
                SearchBoxViewModel.Datasources = DatasourceFeedsDict.Keys.Where(p => p != "** Select a Data Source **").ToList();
                // After both assignments the search box holds every source key except the
                // favourites entry.
                SearchBoxViewModel.Datasources = DatasourceFeedsDict.Keys.Where(p => p != FavoriteFeedData.FAVORITE_FEEDS).ToList();
                SetSelectedDatasourceAndFeed(feedList, feedName);

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                Helper.LogError(ex);
            }
            finally
            {
                currentWindowCustomService.SetMouseCursor(false);
            }
        }

        private string GetFeedName2Add(SymbolListControlRow selectedSymbol)
        {
            if (selectedSymbol == null)
            {
                return "";
            }
            
            return selectedSymbol.SymbolListRowFeed;
        }

        /// <summary>
        /// Rows are handled in list order: each is recorded in the history store and then added to
        /// the basket as a new BasketControlRow.
        /// </summary>
        public void AddBasketRow(List<SymbolListControlRow> selectedRows)
        {
            foreach (var itemRow in selectedRows)
            {
                var feedName2Add = GetFeedName2Add(itemRow);
                HistorySymbolData.GetInstance().AddSymbol(itemRow);

                BasketControlRow basketControlRow = new BasketControlRow(itemRow);
                BasketControlViewModel.AddSelectedRow(basketControlRow);
            }
        }

        /// <summary>
        /// Index 0 counts as a selection when the favourites entry exists, because
        /// RebuildDataSourceList then removes the placeholder, so index 0 no longer holds it.
        /// </summary>
        private bool IsDataSourceSelected()
        {
            return DatasourceControlViewModel.SelectedDatasourceIndex > 0 
                || (DatasourceControlViewModel.Datasources.Contains(FavoriteFeedData.FAVORITE_FEEDS));
        }

        /// <summary>
        /// Starts from the dictionary keys in their enumeration order. When favourites are present
        /// they move to index 1 and then the placeholder is removed; for example [placeholder, A,
        /// Favourites, B] becomes [placeholder, Favourites, A, B] and then [Favourites, A, B].
        /// Without favourites the key order is returned unchanged.
        /// </summary>
        private List<string> RebuildDataSourceList()
        { 
            List<string> dataSource = DatasourceControlViewModel.Datasources;

            dataSource = DatasourceFeedsDict.Keys.ToList();

            if (dataSource.Contains(FavoriteFeedData.FAVORITE_FEEDS))
            {
                dataSource.Remove(FavoriteFeedData.FAVORITE_FEEDS);
                dataSource.Insert(1, FavoriteFeedData.FAVORITE_FEEDS);
                dataSource.Remove("** Select a Data Source **");
            }
            
            return dataSource;
        }

        /// <summary>
        /// SetSelectedDataSource must leave SelectedDatasourceIndex inside Datasources, since the
        /// index is used directly on that list here.
        /// </summary>
        private void SetSelectedDatasourceAndFeed(List<Feed> feedList, string feedName)
        {
            DatasourceControlViewModel.SetSelectedDataSource(feedList, feedName);
            string selectedDatasource = DatasourceControlViewModel.Datasources[DatasourceControlViewModel.SelectedDatasourceIndex];
            ProcessDataSourceSelection(selectedDatasource, feedName);
        }

        /// <summary>
        /// Blank names are ignored. The name is stored before the switch to tab 0, which rebuilds
        /// the source list only if the tab actually changes; the lookup then runs synchronously
        /// instead of through the queue.
        /// </summary>
        public void LocateDatasourceAndFeed(string feedName)
        {
            if (string.IsNullOrWhiteSpace(feedName))
            {
                return;
            }

            Model.SelectedFeedName = feedName;
            TabIndex = 0;

            GetSourceFeed service = new GetSourceFeed(feedName, Model.Email, Model.Password, this, false, false);
            service.QuerySynchronously();
        }

        /// <summary>
        /// With no source selected, the feed control is loaded with null and false; otherwise it
        /// gets the names of the feeds under selectedDatasource. The feed is then selected and
        /// processed as if the user had picked it.
        /// </summary>
        public void ProcessDataSourceSelection(string selectedDatasource, string selectedFeedName)
        {
            List<string> feedNames = null;

            if (IsDataSourceSelected())
            {
                feedNames = DatasourceFeedsDict[selectedDatasource].Select(feed => feed.Name).ToList();
            }
           
            FeedControlViewModel.LoadFeeds(feedNames, IsDataSourceSelected());
            FeedControlViewModel.SetSelectedFeed(selectedFeedName);
            ProcessFeedSelection(selectedFeedName);
        }

        /// <summary>
        /// Gathers feed names from every chosen source for the search box filter, skipping the feed
        /// placeholder. Names are not de-duplicated, so a feed listed under two sources appears
        /// twice. Null or empty input, or a dictionary not yet built, leaves the filter unchanged.
        /// </summary>
        public void ProcessDataSourceSelection(List<string> selectedDatasource)
        {
            if (selectedDatasource == null || selectedDatasource.Count == 0)
            {
                return;
            }

            if (DatasourceFeedsDict == null)
                return;

            List<string> companyFeeds = new List<string>();
            foreach (string selctFeed in selectedDatasource)
            {
                var feedList = DatasourceFeedsDict[selctFeed];
                companyFeeds.AddRange(feedList.Where(
                    p => p.Name != "** Select a Feed **"
                    ).Select(p => p.Name).ToList());
            }
          
            SearchBoxViewModel.Feeds = companyFeeds;
           
        }

        /// <summary>
        /// A null, blank or placeholder name counts as no feed: both controls are disabled, the
        /// stored name becomes empty and the symbol list is reset instead of reloaded.
        /// </summary>
        public void ProcessFeedSelection(string selectedFeedName)
        {
            bool feedSelected = !string.IsNullOrWhiteSpace(selectedFeedName) &&
                                !selectedFeedName.Equals("** Select a Feed **");

            SymbolListControlViewModel.SymbolListControlEnabled = feedSelected;
            SymbolKeysControlViewModel.SymbolKeysControlEnabled = feedSelected;

            PreFilter = ""; //reset symbol list prefilter which needs feed info
            Model.SelectedFeedName = feedSelected ? selectedFeedName : "";

            if (feedSelected)
            {
                ReloadSymbolData(false, null);

                UsageTrackingUtils.PostMPSelectFeedUsage(SelectedFeedName, this);
            }
            else
            {
                SymbolListControlViewModel.Initialize(false);
            }
            // Cleared after the first feed processing that follows Initialize, on either branch.
            _isInitialLoad = false;
        }

        /// <summary>
        /// Searches the symbols for the key in the selected feeds (all feeds when none is
        /// selected), with the search box filters; the hits replace the symbol list. Outside key
        /// search, switching to it runs the search through HandleSearchByChange.
        /// </summary>
        public void ProcessSearch(string key, List<string> selectedFeed)
        {
            // Key and feeds are saved first because, when key search is off, the IsSearchByKey
            // setter runs HandleSearchByChange, which reads them back and, for a non-blank key,
            // calls this method again with the mode now on; the query is queued on that second
            // pass.
            _prevSearchkey = key;
            SearchBoxViewModel.SelectedFeeds = selectedFeed ?? new List<string>();
            if (!IsSearchByKey)
            {
                IsSearchByKey = true;
                return;
            }
            // Hits can come from several feeds, so the feed column is shown and the list is marked
            // loading until the queued search answers.
            SymbolListControlViewModel.SymbolListHasFeedColumn = true;
            SymbolListControlViewModel.IsLoadingSymbols = true;
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_TIMESERIES_SEARCH_SYMBOLS, new SearchSymbol(key, SearchBoxViewModel.SelectedFeeds, this));
        }

        /// <summary>
        /// Shared gate for submit, show query and save profile. Checks run in order, and the first
        /// failure shows a message box and returns false. The compatibility checks come after
        /// PopulateTimeSeriesFromUi because they read the MpTimeSeries it fills.
        /// </summary>
        private bool PrepareBeforeCreatingRequests()
        {
            if (!BasketControlViewModel.BasketDataLoadingFinished())
            {
                System.Windows.Forms.MessageBox.Show("Please kindly wait until the basket finished loading before submitting the query.",
                    "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }

            HistorySettings.ResetHistorySettingSavingFlag();

            var formulaVerifyResult = BasketControlViewModel.ValidateAllFormulas();
            if (!string.IsNullOrEmpty(formulaVerifyResult))
            {
                System.Windows.Forms.MessageBox.Show(formulaVerifyResult, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }

            if (!PopulateTimeSeriesFromUi())
            {
                System.Windows.Forms.MessageBox.Show("Please select at least one symbol.",
                    "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }

            if (MpTimeSeries.RequiresFormulaApi && MpTimeSeries.ContainsInsertTimes)
            {
                System.Windows.Forms.MessageBox.Show("InsertTimes column cannot be retrieved when a formula is used, or when multiple Time Units, Currency or Units of Measure are changed.",
                        "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            else if (MpTimeSeries.RequiresFormulaApi && MpTimeSeries.ContainsNonNumericColumns())
            {
                System.Windows.Forms.MessageBox.Show("Only numeric columns can be retrieved when a Formula is used, or when multiple Time Units, Currency or Units of Measure are changed.",
                    "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            else if (!MpTimeSeries.AllInsertTimeQueriesValid() || (MpTimeSeries.ContainInsertTimeAndMetaDataOnlyQuery()))
            {
                System.Windows.Forms.MessageBox.Show("InsertTimes must be used with another data point for the same symbol.",
                    "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }

            // Only a request that passed every check gets a new RequestId and a cleared cancel
            // state; show query and save profile advance the id too, since they use this same
            // gate.
            ++RequestId;
            CancelRequest = System.Windows.Forms.DialogResult.None;
            
            UsageTrackingUtils.PostTimeSeriesUsage(MpTimeSeries, this);

            // Seasonal analysis on feeds that are all daily switches off the relative and today
            // options.
            if ((MpTimeSeries.AllDailyFeeds) && (MpTimeSeries.SeasonalAnalysisChecked == true))
            {
                MpTimeSeries.RelativeChecked = false;
                MpTimeSeries.TodayChecked = false;
            }

            return true;
        }

        /// <summary>
        /// Errors are logged, stored on MpTimeSeries and passed to CloseStopRequest as an error.
        /// </summary>
        public void ProcessSubmit()
        {
            try
            {
                if (!PrepareBeforeCreatingRequests())
                    return;

                //submit query
                MpTimeSeries.SetViewModel(this);
                QueryQueue.getInstance().AddSearch(QueryQueue.MP_TIMESERIES_SUBMIT, MpTimeSeries);

            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                MpTimeSeries.ErrorMsg = ex.Message;
                CloseStopRequest(ex.Message, true);
            }
        }

        public void ProcessShowQuery()
        {
            try
            {
                if (!PrepareBeforeCreatingRequests())
                    return;

                // An empty result means the basket yielded no formula script, so the dialog is not
                // opened.
                var jsFormulas = MpTimeSeries.AssembleJSFormulaRequests(false);

                if (jsFormulas.Count <= 0)
                {
                    System.Windows.Forms.MessageBox.Show("No JS script created, you can try again after adding some formulas into the basket.",
                        "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                var showQueryDialog = new ShowQuery(jsFormulas);
                showQueryDialog.ShowDialog();

            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// With overwrite true it only validates; with false it also opens the profile panel.
        /// Returns true only when validation passed; a failure or an exception returns false.
        /// </summary>
        public bool ProcessSaveProfile(bool overwrite = false)
        {
            try
            {
                if (!PrepareBeforeCreatingRequests())
                    return false;

                if (!overwrite)
                    BasketControlViewModel.DataProfilePanelOpen = true;

                return true;
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            return false;
        }

        /// <summary>
        /// A null or empty basket returns false before anything on MpTimeSeries changes. Otherwise
        /// it copies the credentials, feed and key values, processes the basket and builds the
        /// query string. ErrorMsg is cleared last, so an empty ErrorMsg afterwards signals success
        /// to ShowData4TimeSeriesAndChange.
        /// </summary>
        private bool PopulateTimeSeriesFromUi()
        {
            List<BasketControlRow> timeSeriesRows = BasketControlViewModel.BasketData;
            if (timeSeriesRows == null || timeSeriesRows.Count == 0)
            {
                return false;
            }
            MpTimeSeries.Email = Model.Email;
            MpTimeSeries.Password = Model.Password;
            MpTimeSeries.FeedName = SelectedFeedName;

            MpTimeSeries.KeyValuesWoName = ExcelDataServiceBase.GetKeyValuesWoNameFromPreviewList(timeSeriesRows);

            BasketControlViewModel.ProcessBasketData();

            // Formula requests switch off corrections, latest-value-only and as-of before the
            // query string is built.
            if (MpTimeSeries.RequiresFormulaApi)
            {
                MpTimeSeries.ShowCorrections = false;
                MpTimeSeries.ShowMostRecentValueOnly = false;
                MpTimeSeries.AsOfDateTimeChecked = false;
            }
            ExcelDataService.SetQueryString(MpTimeSeries);
            MpTimeSeries.ErrorMsg = string.Empty;

            return true;
        }

        private List<BasketControlRow> GetPreviewItemsFromBasket()
        {
            return BasketControlViewModel.BasketData;
        }

        /// <summary>
        /// requestId is checked before the data is written and again after a successful write, so a
        /// request superseded in the meantime does not close the progress. Corrections mode writes
        /// change data instead of series data. An error, whether stored on MpTimeSeries or thrown,
        /// always closes with its message.
        /// </summary>
        public void ShowData4TimeSeriesAndChange(int requestId)
        {
            if (IgnoreThisRequest(requestId))
            {
                return;
            }

            try
            {
                if (MpTimeSeries.ShowCorrections)
                {
                    ExcelService.ShowChangesData(MpTimeSeries);
                }
                else
                {
                    ExcelService.ShowTimeSeriesData(MpTimeSeries);
                }

                if (string.IsNullOrEmpty(MpTimeSeries.ErrorMsg))
                {
                    if (IgnoreThisRequest(requestId))
                    {
                        return;
                    }
                    CloseStopRequest(string.Empty, false);
                }
                else
                {
                    CloseStopRequest(MpTimeSeries.ErrorMsg, true);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                MpTimeSeries.ErrorMsg = ex.Message;
                CloseStopRequest(ex.Message, true);
            }
        }

        public void Close()
        {
            currentWindowService.Close();
        }

        /// <summary>
        /// Favourite symbols, history and favourite feeds are saved before the base close runs, and
        /// the cancel state is reset afterwards.
        /// </summary>
        public override void ProcessClose()
        {
            FavoriteSymbolData.GetInstance().SaveSymbols();
            HistorySymbolData.GetInstance().SaveSymbols();
            FavoriteFeedData.GetInstance().SaveFeeds(true);
            base.ProcessClose();
            CancelRequest = System.Windows.Forms.DialogResult.None;
        }

        /// <summary>
        /// Plain accessors over the saved search state; they raise no change notifications.
        /// </summary>
        public string PreSearchKey
        {
            get { return _prevSearchkey; }
            set
            {
                _prevSearchkey = value;
            }
        }

        public int PreSourceIndex
        {
            get { return _prevSourceIndex; }
            set
            {
                _prevSourceIndex = value;
            }
        }

        public int PreFeedIndex
        {
            get { return _prevFeedIndex; }
            set
            {
                _prevFeedIndex = value;
            }
        }

        /// <summary>
        /// Returns early until Initialize has created the symbol list. Example: with source 3 and
        /// feed 5 selected, entering key search saves 3 and 5 and sets the source to 0; leaving
        /// restores source 3 and feed 5 and reprocesses the name at feed index 5. A saved feed
        /// index of 0 is restored without reprocessing.
        /// </summary>
        private void HandleSearchByChange(bool isSearchByKey)
        {
            if(SymbolListControlViewModel == null)
            {
                return;
            }
            if (isSearchByKey)
            {
                _prevSourceIndex = DatasourceControlViewModel.SelectedDatasourceIndex;
                _prevFeedIndex = FeedControlViewModel.SelectedFeedIndex;

                DatasourceControlViewModel.SelectedDatasourceIndex = 0;
                SymbolKeysControlViewModel.InvokeResetSymbolKeys();
                
                SymbolListControlViewModel.Initialize(false);
                SearchBoxViewModel.SearchKeyword = _prevSearchkey;
                
                // A blank keyword only switches the mode, with no search.
                if (!string.IsNullOrWhiteSpace(_prevSearchkey))
                {
                    ProcessSearch(_prevSearchkey, SearchBoxViewModel.SelectedFeeds);
                }
            }
            else
            {
                // The keyword is kept so that returning to key search can run it again.
                _prevSearchkey = SearchBoxViewModel.SearchKeyword;
                SearchBoxViewModel.SearchKeyword = "";
                if (DatasourceControlViewModel.SelectedDatasourceIndex > 0)
                {
                    FeedControlViewModel.FeedControlEnabled = true;
                }
                SymbolListControlViewModel.Initialize(false);
                DatasourceControlViewModel.SelectedDatasourceIndex = _prevSourceIndex;
                FeedControlViewModel.SelectedFeedIndex = _prevFeedIndex;

                if (_prevFeedIndex > 0)
                {
                    ProcessFeedSelection(FeedControlViewModel.SelectedFeedName);
                }
            }
        }

        /// <summary>
        /// Disables both pickers and clears the cache, so TimeSeriesRetrieveFeedListComplete
        /// returns without rebuilding until the queued query refills it. The feed placeholder is
        /// passed as the feed name.
        /// </summary>
        public void RefreshFeedSourceForSeries()
        {
            DatasourceControlViewModel.DataSourceControlEnabled = false;
            FeedControlViewModel.FeedControlEnabled = false;

            MIMICShared.LDSConstants.FeedListCache["FEED_LIST"] = null;

            GetSourceFeed service = new GetSourceFeed("** Select a Feed **", Model.Email, Model.Password, this, false, true);
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_QUERY_SOURCEFEED, service);
        }

        public void UpdateContainsFormula(bool containsFormula)
        {
            MpTimeSeries.ContainsFormulas = containsFormula;
        }

        /// <summary>
        /// Acts only while seasonal analysis is on. If the given row or any basket row lacks
        /// seasonal support, seasonal analysis is turned off and the request returns to a relative
        /// one-year window ending today, with no fill and descending sort.
        /// </summary>
        public void ResetMpTimeseries(List<BasketControlRow> basketData, BasketControlRow basketRow)
        {
            if (!this.MpTimeSeries.SeasonalAnalysisChecked)
                return;

            if (basketData.Any(o => o.isSupportSeasonal == false) || (!basketRow.isSupportSeasonal))
            {
                MpTimeSeries.SeasonalAnalysisChecked = false;
                MpTimeSeries.AllDailyFeeds = false;
                MpTimeSeries.TodayChecked = true;
                MpTimeSeries.RelativeChecked = true;
                MpTimeSeries.ForceTradingPatternDays = false;
                MpTimeSeries.SortAscending = false;
                MpTimeSeries.SelectedFillOption = "No Fill";
                MpTimeSeries.RelativeTime = 1;
                MpTimeSeries.SelectedPeriod = "Years";
                // Dates are written as yyyy-MM-dd and parsed back to build the start and end
                // strings. ToDate is today and FromDate is the same day one year earlier; AddYears
                // maps 29 February to 28 February.
                MpTimeSeries.ToDate = DateTime.Now.ToString("yyyy-MM-dd");
                MpTimeSeries.FromDate = DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd");
                MpTimeSeries.StartDate = ExcelService.GetStartDateStr(DateTime.Parse(MpTimeSeries.FromDate), DateTime.Parse(MpTimeSeries.ToDate));
                MpTimeSeries.EndDate = ExcelService.GetEndDateStr(DateTime.Parse(MpTimeSeries.ToDate));
            }
        }
    }
}
