/*
 * Backs a curve-building window: roots are found by data source and feed, by keyword search, by a
 * paged quick-search popup, or from history, favorite and profile tabs. They are added to a basket
 * of preview rows alongside formula rows that refer to other rows by letter, and the basket is
 * submitted, shown as script or saved as a profile. Slow work is queued on the QueryQueue
 * singleton with this view model passed to each request, and public methods such as
 * SetSearchResults and ReloadQuickSearch take result lists and rebuild the bound collections. Tab
 * and search flags live in the shared Model, and every basket change goes through
 * ReloadBasketRows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using DevExpress.Mvvm;
using Unity;
using MIMICShared;
using MIMICShared.Images;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.MPCurve.Class;
using SelraVik.MPCurve.Class.Favorite;
using SelraVik.MPCurve.ViewModels;
using SelraVik.MPTimeSeries.Class;
using SelraVik.MPTimeSeries.Class.Favorite;
using SelraVik.Services;
using SelraVik.Services.Formula;
using SelraVik.Utils;
using SelraVik.Views;
using EvdaNex.RTD;
using Newtonsoft.Json;
using Utilities;
using Utilities.Conversions;
using HistoryRootData = SelraVik.Class.HistoryRootData;
using MessageBox = System.Windows.Forms.MessageBox;

namespace SelraVik.ViewModels
{
    public class MarketplaceCurveViewModel : CommonViewModel
    {
        /// <summary>
        /// Quick-search paging: QueryQuickSearchRows resets currentPage to INITIAL_PAGE, and each
        /// GetCurrentPageData call requests page currentPage with PAGE_SIZE rows and then advances
        /// it, so successive timer ticks ask for pages 0, 1, 2 and so on.
        /// </summary>
        public static readonly int INITIAL_PAGE = 0;
        public static readonly int PAGE_SIZE = 200;

        /// <summary>
        /// Static, so one lock is shared by every instance of this view model. It keeps the
        /// searchKey check, the queued request and the currentPage increment in GetCurrentPageData
        /// together when timer ticks overlap, since System.Timers.Timer raises Elapsed on
        /// thread-pool threads.
        /// </summary>
        private static readonly object searchlocker = new object();
        private int currentPage = INITIAL_PAGE;

        /// <summary>
        /// Interval in milliseconds, read once when each instance's searchTimer field is
        /// initialised; changing it later affects only view models created afterwards.
        /// </summary>
        internal static int searchTimerInterval = 1000;
        /// <summary>
        /// Debounce and paging timer for quick search. Its Elapsed handler, attached in the
        /// constructor, calls GetCurrentPageData; with the default AutoReset it keeps firing every
        /// interval until StopTimer runs.
        /// </summary>
        private readonly System.Timers.Timer searchTimer = new System.Timers.Timer(searchTimerInterval);
        /// <summary>
        /// Key for the paged quick search, kept apart from SearchKeyword, which drives the full key
        /// search of the root list.
        /// </summary>
        private string searchKey = "";
        public static readonly string SOURCE_NAME = "CurveDataSources";
        public static readonly string FEED_NAME = "CurveFeeds";
        public static readonly string CURVEMETHOD_NAME = "CurveMethod";

        /// <summary>
        /// Selections remembered by HandleSearchByChange so that switching between key search and
        /// data-source browsing can restore the previous source and keyword; they start as the
        /// placeholder strings used throughout the class.
        /// </summary>
        private string prevSourceSelected = "** Select a Data Source **";
        private string prevFeedSelected = "** Select a Feed **";
        private string prevSearchkey = "";

        private string _searchKeyword = "";
        private string _errMsg = string.Empty;

        private RootObj _selectedRow = null;
        /// <summary>
        /// The curve request this window edits. Initialize sets its Caller to this view model and
        /// reads saved preview items, curve method and step type from it; Close passes it to
        /// HistorySettings.SaveHistorySettings.
        /// </summary>
        public MpCurve _mpCurve;
        private bool isLoadingSearchData = false;
        private int _quickSearchFeedGroupIndex = -1;

        private DataSourceOption _source;
        private bool _isSourceSelected = false;
        private bool _isFeedSelected = false;
        private bool _actionButtonsEnabled = false;
        private bool _isLoadingRoots = false;
        private RootPreviewItem _selectedPreviewItem = null;
        private bool _isLoadingBasketData = false;
        private bool _isSourceEnabled = true;

        private CurveMethodOption _curveMethod;
        private bool _isBasicArbitrageFree = false;

        /// <summary>
        /// Filter option lists for the multi-select source and feed filters, built in Initialize
        /// with this view model as owner.
        /// </summary>
        private FilterDataSourceOption _filtersource;      
        private FilterFeedOption _filterfeed;

        private List<string> _curveMarket;
        private List<string> _curveRegion;

        /// <summary>
        /// Looked up through GetService on every access rather than cached; UpdateDataSources and
        /// RetrieveFeedListComplete test it for null before switching the busy cursor.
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
        /// Forces a fresh source and feed download: source selection is disabled and cleared, the
        /// cached roots and cached feed list are dropped, and a GetSourceFeed request with the feed
        /// placeholder is queued, so no feed is preselected. It uses the MP_QUERY_SOURCEFEED key
        /// and flags false/true, unlike UpdateDataSources.
        /// </summary>
        public void RefreshFeedSourceForCurve()
        {
            IsSourceEnabled = false;
            IsSourceSelected = false;
            MemoryCacheHelper.ClearRootCache();
            // With the cached list set to null, RetrieveFeedListComplete and InitFilterSoure
            // return early until a new list is stored.
            LDSConstants.FeedListCache["FEED_LIST"] = null;

            Services.GetSourceFeed gsf = new Services.GetSourceFeed("** Select a Feed **", Model.Email, Model.Password, this, false, true);

            QueryQueue.getInstance().AddSearch(
                QueryQueue.MP_QUERY_SOURCEFEED,
                gsf);
        }

        public string SelectedFeedName { get; set; }

        public String RefreshFilePath
        {
            get { return ImageHelper.RefreshFilePath; }
        }

        /// <summary>
        /// Private, so outside code can only build this view model from an MpCurve through the
        /// public constructor.
        /// </summary>
        private MarketplaceCurveViewModel()
        { }

        /// <summary>
        /// ConversionUtils and FormulaManager must be resolved before Initialize, because
        /// Initialize ends with ReloadBasketRows, which uses both to assign row letters and rebuild
        /// formulas. The timer handler is attached last.
        /// </summary>
        public MarketplaceCurveViewModel(SelraVik.Class.MpCurve mpCurve)
        {
            ConversionUtils = UnityUtils.UnityContainer.Resolve<IConversionUtils>();
            FormulaManager = UnityUtils.UnityContainer.Resolve<IFormulaManager>();
            Initialize(mpCurve);
            OptionalFormulas = new ObservableCollection<JSFormula>();
            CurveQuickSearchRows = new ObservableCollection<RootObj>();
            searchTimer.Elapsed += OnTimedEvent;
        }

        /// <summary>
        /// Runs on a thread-pool thread each time searchTimer elapses and queues the next
        /// quick-search page.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            GetCurrentPageData();
        }

        /// <summary>
        /// Setting Enabled to false and back to true restarts the countdown, which debounces
        /// typing: if QueryQuickSearchRows is called for "br" and again for "bre" 400 ms later, the
        /// first page is requested once, 1000 ms after the second call.
        /// </summary>
        public void StartTimer()
        {
            searchTimer.Enabled = false;
            searchTimer.Enabled = true;
        }

        public void StopTimer()
        {
            searchTimer.Enabled = false;
        }

        public RootObj SelectedRow
        {
            get { return _selectedRow; }
            set
            {
                _selectedRow = value;
                RaisePropertyChanged("SelectedRow");
            }
        }

        /// <summary>
        /// Adds one quick-search row to the basket. An out-of-range index returns false with
        /// nothing changed. A row already held in SelectedRow takes precedence over rowIndex; only
        /// when none is selected is the row at rowIndex used. Closing the popup here also stops the
        /// paging timer.
        /// </summary>
        public bool AddToBasket(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= CurveQuickSearchRows.Count)
            {
                return false;
            }

            if (SelectedRow == null)
            {
                SelectedRow = CurveQuickSearchRows[rowIndex];
            }

            CurveQuickSearchIsOpen = false;
            AddBasketRow(new List<RootObj> { SelectedRow });
            return true;
        }

        private Utilities.Conversions.IConversionUtils ConversionUtils { get; }
        private IFormulaManager FormulaManager { get; }

        /// <summary>
        /// Order matters: the Model with credentials comes first because option lists and child
        /// view models take Email and Password or this view model; Roots and PreviewItems exist
        /// before the tab flags fire handlers that touch them; saved preview items are loaded last,
        /// after the source and profile downloads are queued.
        /// </summary>
        private void Initialize(SelraVik.Class.MpCurve mpCurve)
        {
            _mpCurve = mpCurve;
            _mpCurve.Caller = this;
            AddMapRowCommand = new DelegateCommand<List<RootObj>>(AddBasketRow);
            Model = new MarketplaceCommonModel() {TabIndex = RTDHelper.LDSSettings.TabIndex};
            Model.SetCredentials();
            this.InitMarketList();
            this.InitRegionList();
            _source = new DataSourceOption(SOURCE_NAME, 0, this);
            CurveFeedControlViewModel = new CurveFeedControlViewModel();
            _filtersource = new FilterDataSourceOption(SOURCE_NAME, 0, this);
            _filterfeed = new FilterFeedOption(FEED_NAME, 0, this);

            _curveMethod = new CurveMethodOption(CURVEMETHOD_NAME, 0, this);

            Roots = new ObservableCollection<RootObj>();

            PreviewItems = new ObservableCollection<RootPreviewItem>();

            FavoriteRootListControlViewModel =
                new FavoriteRootListControlViewModel(Model.Email, Model.Password, this);

            FavoriteRootTreeListControlViewModel = new FavoriteRootTreeListControlViewModel(this);

            HistoryRootListControlViewModel = new HistoryRootListControlViewModel(Model.Email, Model.Password, this);

            RootColumnDataViewModel = new RootColumnDataViewModel(this);

            ProfileRootListControlViewModel = new ProfileRootListControlViewModel(this);

            ProfileRootTreeListControlViewModel = new ProfileRootTreeListControlViewModel(this);

            // Runs before the curve method and step type are read from mpCurve below.
            HistorySettings.ApplyHistorySettings(mpCurve);
            UpdateCurveMethod(mpCurve.CurveMethod);
            _stepTypes.ResetSelectedOption(mpCurve.StepType, true);

            // SelectedFeedName is set only when the pair's Value is non-empty; otherwise it stays
            // null and UpdateDataSources is called with no feed.
            KeyValuePair<string, string> feedPair =
                mpCurve.result.previewItems.GetFirstFeedRootName();
            if (!string.IsNullOrEmpty(feedPair.Value))
            {
                SelectedFeedName = feedPair.Key;
            }

            CurveRootListHasFeedColumn = false;
            // TabIndex already equals Model.TabIndex here, so assigning the property would do
            // nothing; the opening flags are applied directly instead.
            SetTabIndexOnWindowOpening(TabIndex);
            UpdateDataProfiles();
            UpdateDataSources(SelectedFeedName);
            IsLoadingRoots = false;
            ReloadBasketRows(_mpCurve.result.previewItems.GetAllPreviewItems());
        }

        public FavoriteRootListControlViewModel FavoriteRootListControlViewModel { get; set; }

        public FavoriteRootTreeListControlViewModel FavoriteRootTreeListControlViewModel { get; set; }

        public HistoryRootListControlViewModel HistoryRootListControlViewModel { get; set; }

        public RootColumnDataViewModel RootColumnDataViewModel { get; set; }

        public ProfileRootListControlViewModel ProfileRootListControlViewModel { get; set; }

        public ProfileRootTreeListControlViewModel ProfileRootTreeListControlViewModel { get; set; }

        /// <summary>
        /// Sets the flags for the tab the window opens on. Unlike HandleTabIndexByChange it only
        /// turns flags on (or key search off) and does not rebuild the feed list, which
        /// UpdateDataSources requests separately during Initialize.
        /// </summary>
        private void SetTabIndexOnWindowOpening(int index)
        {
            if (index == (int)MarketplaceGroup.Datasource)
            {
                IsSearchByKey = false;
                CurveRootListHasFeedColumn = false;
            }

            if (index == (int)MarketplaceGroup.History)
            {
                IsHistory = true;
            }

            if (index == (int)MarketplaceGroup.Favorite)
            {
                IsFavorite = true;
            }

            if (index == (int)MarketplaceGroup.Profile)
            {
                IsProfile = true;
            }
        }

        public void DelayLoaded()
        {
        }

        public MarketplaceCommonModel Model { get; set; }

        /// <summary>
        /// Changes apply only when the index differs; HandleTabIndexByChange runs before the change
        /// notification, so listeners see the mode flags already switched.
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
                    RaisePropertyChanged("TabIndex");
                }
            }
        }

        /// <summary>
        /// Datasource turns off every other mode and rebuilds the source and feed lists for
        /// SelectedFeedName from the cached feed list. History, Favorite and Profile each raise one
        /// flag, lower the other two and mark a feed as selected. Because the flag setters run
        /// their own handlers, lowering IsHistory or IsFavorite also refreshes favorite marks on
        /// Roots.
        /// </summary>
        private void HandleTabIndexByChange(int value)
        {
            if (value == (int)MarketplaceGroup.Datasource)
            {
                IsSearchByKey = false;
                CurveRootListHasFeedColumn = false;
                IsHistory = false;
                IsFavorite = false;
                IsProfile = false;

                RetrieveFeedListComplete(SelectedFeedName);
            }
            else if (value == (int)MarketplaceGroup.History)
            {
                IsHistory = true;
                IsFavorite = false;
                IsProfile = false;
                IsFeedSelected = true;
            }
            else if (value == (int)MarketplaceGroup.Favorite)
            {
                IsHistory = false;
                IsFavorite = true;
                IsProfile = false;
                IsFeedSelected = true;
            }
            else if (value == (int)MarketplaceGroup.Profile)
            {
                IsHistory = false;
                IsFavorite = false;
                IsProfile = true;
                IsFeedSelected = true;

                // post Profile Data usage here
                UsageTrackingUtils.PostMPHistoryAndFavoriteUsage(AddinConstants.MORNMPPROFILEDATA, Model.Email, Model.Password);
            }
        }

        /// <summary>
        /// Model is updated before HandleSearchByChange runs, which matters because the handler can
        /// call ProcessSearch, and that method checks IsSearchByKey again.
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
                    RaisePropertyChanged("IsSearchByKey");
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
                    this.HandleHistoryChange(value);
                    RaisePropertyChanged("IsHistory");
                }
            }
        }

        /// <summary>
        /// Entering history reloads its symbols; leaving it re-reads favorite membership for every
        /// row in Roots, since favorites may have been edited meanwhile.
        /// </summary>
        public void HandleHistoryChange(bool history)
        {
            if (history)
            {
                this.HistoryRootListControlViewModel.ReloadSymbols();
            }
            else
            {
                this.NotifySymbolListChanged(true);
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
                    RaisePropertyChanged("IsFavorite");
                }
            }
        }

        /// <summary>
        /// Unlike IsHistory and IsFavorite, switching this flag runs no handler.
        /// </summary>
        public bool IsProfile
        {
            get { return Model.IsProfile; }
            set
            {
                if (Model.IsProfile != value)
                {
                    Model.IsProfile = value;
                    RaisePropertyChanged("IsProfile");
                }
            }
        }

        /// <summary>
        /// Entering favorites reloads the all-symbols group and the group tree; leaving re-checks
        /// favorite flags on Roots.
        /// </summary>
        public void HandleFavoriteChange(bool favorite)
        {
            if (favorite)
            {
                this.FavoriteRootListControlViewModel.ReloadSymbols(FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID);

                this.FavoriteRootTreeListControlViewModel.ReloadSymbolGroups();
            }
            else
            {
                this.NotifySymbolListChanged(true);
            }
        }

        public string PreSourceName
        {
            get { return prevSourceSelected; }
            set { prevSourceSelected = value; }
        }

        public string PreFeedName
        {
            get { return prevFeedSelected; }
            set { prevFeedSelected = value; }
        }

        public string PreSearchKey
        {
            get { return prevSearchkey; }
            set { prevSearchkey = value; }
        }

        /// <summary>
        /// Entering key search remembers source and feed, resets the source to the placeholder,
        /// clears roots and replays the remembered keyword. Leaving remembers the keyword, clears
        /// keyword, roots and error, restores the source and rebuilds its feeds for
        /// SelectedFeedName (not prevFeedSelected), which reloads roots when that name is
        /// non-empty. Example: from source S and feed F, ProcessSearch("brent") sets IsSearchByKey,
        /// which lands here, saves S and F, and calls ProcessSearch("brent") again, which now
        /// queues the search.
        /// </summary>
        public void HandleSearchByChange(bool isSearchByKey)
        {
            if (isSearchByKey)
            {
                prevSourceSelected = Source.GetSelectedOptionValue();
                prevFeedSelected = CurveFeedControlViewModel.SelectedFeedName;
                Source.ResetSelectedOption("** Select a Data Source **", true);
                Roots.Clear();
                SearchKeyword = prevSearchkey;
                if (!string.IsNullOrWhiteSpace(prevSearchkey))
                {
                    ProcessSearch(prevSearchkey);
                }
            }
            else
            {
                prevSearchkey = SearchKeyword;
                SearchKeyword = "";
                Roots.Clear();
                ErrorMessage = "";
                Source.ResetSelectedOption(prevSourceSelected, true);
                ProcessCurveDataSourceSelection(DatasourceFeedsDict, SelectedFeedName);
            }
        }

        /// <summary>
        /// Also notifies IsSourceFeedEnable, which is derived from this value.
        /// </summary>
        public string SearchKeyword
        {
            get { return _searchKeyword; }
            set
            {
                if (_searchKeyword != value)
                {
                    _searchKeyword = value;
                    RaisePropertiesChanged("SearchKeyword");

                    RaisePropertiesChanged("IsSourceFeedEnable");
                }
            }
        }

        public bool IsSourceFeedEnable
        {
            get { return !string.IsNullOrWhiteSpace(SearchKeyword); }
        }

        /// <summary>
        /// Searches the futures roots for the key with the selected feed, market and region
        /// filters; the hits replace the root list. Outside key search, switching to it runs the
        /// search through HandleSearchByChange.
        /// </summary>
        public void ProcessSearch(string key)
        {
            // Stored before anything else so HandleSearchByChange can replay the key when this
            // call only flips the mode.
            prevSearchkey = key;
            // Outside key mode, setting IsSearchByKey triggers HandleSearchByChange, which calls
            // this method again with the stored key; returning here avoids queuing the search
            // twice.
            if (!IsSearchByKey)
            {
                IsSearchByKey = true;
                return;
            }
            SearchKeyword = key;
            // IsLoadingRoots stays true until SetRootResults clears it when the results are
            // applied.
            IsLoadingRoots = true;
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_CURVE_SEARCH, new SearchRoot(key, this));
        }

        /// <summary>
        /// Closing the popup through the property also stops the paging timer.
        /// </summary>
        public void ResetQuickSearch()
        {
            CurveQuickSearchRows.Clear();
            CurveQuickSearchIsOpen = false;
        }

        /// <summary>
        /// True for any non-empty ErrorMessage; the ErrorMessage setter raises change notifications
        /// for both properties.
        /// </summary>
        public bool HasError
        {
            get { return ErrorMessage.Length > 0; }
        }

        public string ErrorMessage
        {
            get { return _errMsg; }
            set
            {
                _errMsg = value;
                RaisePropertiesChanged("ErrorMessage");
                RaisePropertiesChanged("HasError");
            }
        }

        public bool CurveQuickSearchIsOpen
        {
            get { return Model.CurveQuickSearchIsOpen; }
            set
            {
                if (Model.CurveQuickSearchIsOpen != value)
                {
                    Model.CurveQuickSearchIsOpen = value;
                    OnQuickSearchIsOpenChanged(value);
                    RaisePropertiesChanged("CurveQuickSearchIsOpen");
                }
            }
        }

        /// <summary>
        /// Opening the popup has no side effect; closing it is where this class stops the
        /// quick-search timer, ending the page requests.
        /// </summary>
        private void OnQuickSearchIsOpenChanged(bool isOpen)
        {
            if (isOpen)
            {
                return;
            }

            StopTimer();
        }

        public bool IsLoadingSearchData
        {
            get { return this.isLoadingSearchData; }

            set
            {
                if (this.isLoadingSearchData == value)
                {
                    return;
                }

                this.isLoadingSearchData = value;
                this.RaisePropertiesChanged("IsLoadingSearchData");
            }
        }

        public int QuickSearchFeedGroupIndex
        {
            get { return _quickSearchFeedGroupIndex; }
            set
            {
                if (_quickSearchFeedGroupIndex == value)
                {
                    return;
                }

                _quickSearchFeedGroupIndex = value;
                RaisePropertiesChanged("QuickSearchFeedGroupIndex");
            }
        }

        /// <summary>
        /// Replaces the popup rows with the given list, then marks each row's favorite state from
        /// the favorites store.
        /// </summary>
        public void ReloadQuickSearch(List<RootObj> rows)
        {
            this.CurveQuickSearchRows.Clear();
            foreach (RootObj row in rows)
            {
                this.CurveQuickSearchRows.Add(row);
            }

            this.UpdateFavoriteFlag(this.CurveQuickSearchRows.ToList());
        }

        public ObservableCollection<RootObj> CurveQuickSearchRows { get; set; }

        /// <summary>
        /// A blank key only clears the visible rows and returns, leaving searchKey, currentPage and
        /// the timer as they were. A non-blank key restarts paging at INITIAL_PAGE and restarts the
        /// debounce timer; nothing is queued until the timer elapses.
        /// </summary>
        public void QueryQuickSearchRows(string key)
        {
            CurveQuickSearchRows.Clear();

            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            this.searchKey = key;
            this.currentPage = INITIAL_PAGE;

            StartTimer();
        }

        /// <summary>
        /// Queues one page per call and advances the page counter. With key "gas", the first tick
        /// asks for page 0 and the next for page 1, each of PAGE_SIZE rows, until the timer stops.
        /// A blank searchKey queues nothing.
        /// </summary>
        public void GetCurrentPageData()
        {
            lock (MarketplaceCurveViewModel.searchlocker)
            {
                if (string.IsNullOrWhiteSpace(this.searchKey))
                {
                    return;
                }

                MpCurveQuickSearch mpQuickSearch = new MpCurveQuickSearch(this.searchKey, this.currentPage,
                    MarketplaceCurveViewModel.PAGE_SIZE, Model.Email, Model.Password, this);

                QueryQueue.getInstance().AddSearch(QueryQueue.MP_CURVE_QUICK_SEARCH, mpQuickSearch);

                this.currentPage++;
            }
        }

        #region Handle Data Source

        public DataSourceOption Source
        {
            get { return _source; }
            set { _source = value; }
        }

        /// <summary>
        /// A case-insensitive match against the data-source placeholder decides IsSourceSelected.
        /// </summary>
        private void CheckSourceSelected(string source)
        {
            if (string.Compare(source, "** Select a Data Source **", true) == 0)
            {
                IsSourceSelected = false;
            }
            else
            {
                IsSourceSelected = true;
            }
        }

        /// <summary>
        /// Passes an empty feed name, so the feed list is reloaded for the new source without
        /// preselecting a feed or loading roots.
        /// </summary>
        public void ProcessSourceChange(string source)
        {
            CheckSourceSelected(source);

            ProcessCurveDataSourceSelection(DatasourceFeedsDict, "");
        }

        public bool IsSourceEnabled
        {
            get { return _isSourceEnabled; }
            set
            {
                if (_isSourceEnabled == value)
                {
                    return;
                }

                _isSourceEnabled = value;
                RaisePropertyChanged("IsSourceEnabled");
            }
        }

        public bool IsSourceSelected
        {
            get { return _isSourceSelected; }
            set
            {
                if (_isSourceSelected == value)
                {
                    return;
                }

                _isSourceSelected = value;
                RaisePropertyChanged("IsSourceSelected");
            }
        }

        #endregion

        #region Handle Feed

        public SelraVik.MPCurve.ViewModels.CurveFeedControlViewModel CurveFeedControlViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// SelectedFeedName takes the value in both branches, placeholder included; only
        /// IsFeedSelected tells whether it names a real feed.
        /// </summary>
        private void CheckFeedSelected(string feed)
        {
            if (string.Compare(feed, "** Select a Feed **", true) == 0)
            {
                SelectedFeedName = feed;
                IsFeedSelected = false;
            }
            else
            {
                SelectedFeedName = feed;
                IsFeedSelected = true;
            }
        }

        /// <summary>
        /// CheckFeedSelected must run first because SearchRootByFeedChange reads IsFeedSelected;
        /// old roots are cleared before the new query is queued.
        /// </summary>
        public void ProcessFeedChange(string feed)
        {
            CheckFeedSelected(feed);
            ClearRootResults();
            SearchRootByFeedChange(feed);
        }

        public bool IsFeedSelected
        {
            get { return _isFeedSelected; }
            set
            {
                if (_isFeedSelected == value)
                {
                    return;
                }

                _isFeedSelected = value;
                RaisePropertyChanged("IsFeedSelected");
            }
        }

        #endregion

        #region Handle Roots
        public bool ActionButtonsEnabled
        {
            get { return _actionButtonsEnabled; }
            set
            {
                if (_actionButtonsEnabled == value)
                {
                    return;
                }

                _actionButtonsEnabled = value;
                RaisePropertyChanged("ActionButtonsEnabled");
            }
        }

        /// <summary>
        /// The IsProd getter reads RTDHelper.IsServerProd on every call; this field only decides
        /// whether the setter raises a notification.
        /// </summary>
        private bool _isProd = RTDHelper.IsServerProd;

        public bool IsProd
        {
            get { return RTDHelper.IsServerProd; }
            set
            {
                if (_isProd != value)
                {
                    _isProd = value;
                    this.RaisePropertyChanged("IsProd");
                }
            }
        }

        /// <summary>
        /// Captured once when the view model is created.
        /// </summary>
        private string _serverEnvironment = RTDHelper.DisplayServer;

        public string ServerEnvironment
        {
            get
            {
                return _serverEnvironment;
            }
            set
            {
                if (_serverEnvironment != value)
                {
                    _serverEnvironment = value;
                    RaisePropertiesChanged("ServerEnvironment");
                }
            }
        }

        /// <summary>
        /// Does nothing unless both credentials are present. Otherwise the profile tree is put into
        /// its loading state before the download is queued, and the downloader is given that tree
        /// view model rather than this one.
        /// </summary>
        public void UpdateDataProfiles()
        {
            if (string.IsNullOrWhiteSpace(Model.Email) || string.IsNullOrWhiteSpace(Model.Password))
            {
                return;
            }

            ProfileRootTreeListControlViewModel.IsLoadingProfileListData = true;
            DataProfileListDownloader dataProfileListDownloader =
                new DataProfileListDownloader(Model.Email, Model.Password,
                    ProfileRootTreeListControlViewModel);

            QueryQueue.getInstance().AddSearch(QueryQueue.MP_CURVE_DATA_PROFILE_DOWNLOAD,
                dataProfileListDownloader);
        }

        /// <summary>
        /// Shows the busy cursor and queues the source/feed download for the curve window;
        /// RetrieveFeedListComplete turns the cursor off again in its finally block.
        /// </summary>
        public void UpdateDataSources(string feedName)
        {
            if (currentWindowCustomService != null)
            {
                currentWindowCustomService.SetMouseCursor(true);
            }

            Services.GetSourceFeed gsf = new Services.GetSourceFeed(feedName, Model.Email, Model.Password,
                this, true, false);
            QueryQueue.getInstance().AddSearch(
                QueryQueue.MP_QUERY_SOURCEFEED_CURVE,
                gsf);
        }

        /// <summary>
        /// Picks the data source of the first feed whose name matches case-insensitively; if none
        /// matches, the source is reset to an empty name.
        /// </summary>
        private void SetSelectedDataSource(List<Feed> feedList, string feedName)
        {
            string selectedSource = "";
            foreach (Feed feed in feedList)
            {
                if (string.Compare(feed.Name, feedName, true) == 0)
                {
                    selectedSource = feed.DataSource;
                    break;
                }
            }

            Source.ResetSelectedOption(selectedSource, true);
        }

        /// <summary>
        /// Modifies and returns the same list. When the favorites pseudo-source exists it is moved
        /// to index 1 and the data-source placeholder is removed; without favorites the list comes
        /// back unchanged. Example: [placeholder, A, B, FAV] becomes [placeholder, FAV, A, B] and
        /// then [FAV, A, B].
        /// </summary>
        private List<string> RebuildDataSourceList(List<string> dataSource)
        {
            List<string> srcList = dataSource;

            if (srcList.Contains(FavoriteFeedData.FAVORITE_FEEDS))
            {
                srcList.Remove(FavoriteFeedData.FAVORITE_FEEDS);
                srcList.Insert(1, FavoriteFeedData.FAVORITE_FEEDS);
                srcList.Remove("** Select a Data Source **");
            }

            return srcList;
        }

        /// <summary>
        /// The parameter hides the static property of the same name. Feeds of the currently
        /// selected source are loaded into the feed control, the given feed is selected, and a
        /// non-empty feed name goes on to ProcessFeedChange, which queues its root query.
        /// </summary>
        public void ProcessCurveDataSourceSelection(SortedList<string, List<Feed>> DatasourceFeedsDict,
                                                    string feedName)
        {
            if (Source == null) return;

            string datasouce = Source.SelectedOption.Name;
            List<Feed> list = DatasourceFeedsDict[datasouce].ToList();
            List<string> srcList = list.Select(feed => feed.Name).ToList();

            CurveFeedControlViewModel.LoadFeeds(srcList);
            CurveFeedControlViewModel.SetSelectedFeed(feedName);

            if (StringUtil.IsNotNullOrEmpty(feedName))
            {
                ProcessFeedChange(feedName);
            }
        }

        /// <summary>
        /// Static, so the source-to-feeds map built by RetrieveFeedListComplete is shared by every
        /// instance.
        /// </summary>
        protected static SortedList<string, List<Feed>> DatasourceFeedsDict { get; set; }

        /// <summary>
        /// Builds source and feed lists from the cached feed list: favorite feeds are marked, feeds
        /// are grouped by source, the source dropdown and filter sources are refilled, the source
        /// owning feedName is preselected and its feeds are loaded. With no cached list nothing
        /// changes. Any exception is shown and logged; the finally block resets the busy cursor in
        /// every case, the early return included.
        /// </summary>
        public void RetrieveFeedListComplete(string feedName)
        {
            try
            {
                List<Feed> feedList = (List<Feed>)LDSConstants.FeedListCache["FEED_LIST"];
                if (feedList == null)
                {
                    return;
                }

                FavoriteCurveFeed.GetInstance().GetFavoriteFeeds(feedList, false);

                DatasourceFeedsDict = ExcelDataServiceBase.PopulateSourcesFeeds(feedList);

                Source.ResetDropDownItems(
                    RebuildDataSourceList(DatasourceFeedsDict.Keys.ToList<string>()));

                InitFilterSoure();

                if (!string.IsNullOrWhiteSpace(feedName))
                {
                    SetSelectedDataSource(feedList, feedName);
                }

                ProcessCurveDataSourceSelection(DatasourceFeedsDict, feedName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Helper.LogError(ex);
            }
            finally
            {
                if (currentWindowCustomService != null)
                {
                    currentWindowCustomService.SetMouseCursor(false);
                }
            }
        }
        #endregion

        #region Handle Roots

        public ObservableCollection<RootObj> Roots { get; set; }

        public bool IsLoadingRoots
        {
            get { return _isLoadingRoots; }
            set
            {
                if (_isLoadingRoots == value)
                {
                    return;
                }

                _isLoadingRoots = value;
                RaisePropertyChanged("IsLoadingRoots");
            }
        }

        /// <summary>
        /// No query for an unselected feed, the favorites pseudo-feed or the data-source
        /// placeholder. The loading flag is raised after queuing and cleared by SetRootResults.
        /// </summary>
        private void SearchRootByFeedChange(string feed)
        {
            if (!IsFeedSelected || feed == FavoriteFeedData.FAVORITE_FEEDS || feed == "** Select a Data Source **")
            {
                return;
            }

            QueryContractRoot queryContractRoot = new QueryContractRoot(feed, this);
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_CURVE_SELECTFEED, queryContractRoot);

            IsLoadingRoots = true;
        }

        /// <summary>
        /// Applies key-search results: every root of every result is flattened into one list and
        /// shown, then the search's error text is set, where an empty text clears HasError.
        /// </summary>
        public void SetSearchResults(List<SearchRootResult> results, string errorMessage)
        {
            IsFeedSelected = true;

            List<RootObj> rootLst = GetSearchResultSymbols(results);
            SetRootResults(rootLst);

            ErrorMessage = errorMessage;
        }

        private List<RootObj> GetSearchResultSymbols(List<SearchRootResult> results)
        {
            List<RootObj> rootLst = new List<RootObj>();
            foreach (SearchRootResult searchRootResult in results)
            {
                foreach (RootObj root in searchRootResult.GetRoots())
                {
                    rootLst.Add(root);
                }
            }

            return rootLst;
        }

        /// <summary>
        /// Favorite marks are set before the rows are added, so rows appear with their marks
        /// already applied; IsLoadingRoots is cleared at the end.
        /// </summary>
        public void SetRootResults(List<RootObj> results)
        {
            UpdateFavoriteFlag(results);

            Roots.Clear();
            foreach (RootObj result in results)
            {
                Roots.Add(result);
            }

            IsLoadingRoots = false;
        }

        private void ClearRootResults()
        {
            if (Roots != null)
            {
                Roots.Clear();
            }
        }

        #endregion

        #region Handle Column selection

        public ObservableCollection<RootPreviewItem> PreviewItems { get; set; }

        public RootPreviewItem SelectedPreviewItem
        {
            get { return _selectedPreviewItem; }
            set
            {
                if (_selectedPreviewItem == value)
                {
                    return;
                }

                _selectedPreviewItem = value;
                RaisePropertyChanged("SelectedPreviewItem");
            }
        }

        #endregion

        #region Handle basket

        public bool IsLoadingBasketData
        {
            get { return _isLoadingBasketData; }
            set
            {
                if (_isLoadingBasketData == value)
                {
                    return;
                }

                _isLoadingBasketData = value;
                RaisePropertyChanged("IsLoadingBasketData");
            }
        }

        /// <summary>
        /// The basket counts as loaded when no load is in progress and every non-formula row has at
        /// least one column; formula rows are exempt. Submit, show query and save profile all
        /// refuse to run until this returns true.
        /// </summary>
        public bool BasketDataLoadingFinished()
        {
            if (IsLoadingBasketData)
            {
                return false;
            }

            if (BasketData.ToList().Any(o => !o.BasketRowIsFunction && o.Columns.Count == 0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a new list on every access; adding or removing items in it does not change
        /// PreviewItems, though the items are the same objects.
        /// </summary>
        public List<RootPreviewItem> BasketData { get { return PreviewItems.ToList(); } }

        private void ClearPreviewItems()
        {
            if (PreviewItems != null)
            {
                PreviewItems.Clear();
            }

            UpdateActionButtonsStatus();
        }

        public ICommand AddMapRowCommand { get; set; }

        /// <summary>
        /// True when any row's selected column is insertTimes, compared case-insensitively.
        /// </summary>
        public bool ContainsInsertTimes
        {
            get
            {
                if (PreviewItems != null)
                {
                    return
                        PreviewItems.Any(
                            row => row != null && !string.IsNullOrWhiteSpace(row.SelectedColumnText)
                                   && StringUtil.equalsIgnoreCase(row.SelectedColumnText, "insertTimes"));
                }

                return false;
            }
        }
        #endregion

        #region HandleFavorite

        /// <summary>
        /// Rebuilds Roots from its own items so bound lists receive Reset and Add notifications and
        /// redraw values, such as IsFavorite, that changed on the items themselves.
        /// </summary>
        public void NotifySymbolListChanged(bool needUpdateFavoriteFlag = false)
        {
            List<RootObj> results = Roots.ToList();

            if (needUpdateFavoriteFlag)
            {
                UpdateFavoriteFlag(results);
            }

            this.Roots.Clear();
            foreach (RootObj result in results)
            {
                this.Roots.Add(result);
            }
        }

        /// <summary>
        /// Same rebuild as NotifySymbolListChanged, applied to the quick-search rows.
        /// </summary>
        public void NotifyQuickSearchListChanged(bool needUpdateFavoriteFlag = false)
        {
            List<RootObj> quickSearchResult = CurveQuickSearchRows.ToList();

            if (needUpdateFavoriteFlag)
            {
                this.UpdateFavoriteFlag(quickSearchResult);
            }

            this.CurveQuickSearchRows.Clear();
            foreach (RootObj result in quickSearchResult)
            {
                this.CurveQuickSearchRows.Add(result);
            }
        }

        /// <summary>
        /// Sets IsFavorite true or false on each non-null row by membership in the FavoriteRootData
        /// singleton; null entries are skipped.
        /// </summary>
        public void UpdateFavoriteFlag(List<RootObj> symbolListData)
        {
            foreach (RootObj row in symbolListData)
            {
                if (row == null)
                {
                    continue;
                }

                FavoriteRootData favoriteRootData = FavoriteRootData.GetInstance();
                if (favoriteRootData.ContainsSymbol(new FavoriteSymbol(row)))
                {
                    row.IsFavorite = true;
                }
                else
                {
                    row.IsFavorite = false;
                }
            }
        }
        #endregion favorite

        #region Basket Operation

        /// <summary>
        /// Gives a row a unique upper-case letter. A non-blank unused letter is trimmed,
        /// upper-cased and kept; a blank or already used one is replaced by the letter for
        /// rowNumber, advancing rowNumber until that letter is free. rowNumber is by ref so the
        /// caller's counter moves too. Example: letters "a", "", "A" become A, the letter for 2 (or
        /// a later one if used), then a fresh letter because A is taken.
        /// </summary>
        private void ResetFunctionLetters(RootPreviewItem item, HashSet<string> functionLetters, ref int rowNumber)
        {
            string functionLetter = item.BasketRowFunctionLetter;
            if (!string.IsNullOrWhiteSpace(functionLetter))
            {
                functionLetter = functionLetter.Trim().ToUpper();
            }

            if (string.IsNullOrWhiteSpace(functionLetter) || functionLetters.Contains(functionLetter))
            {
                string autoLetter = this.ConversionUtils.ConvertNumberToSequentialLetter(rowNumber);
                while (functionLetters.Contains(autoLetter))
                {
                    rowNumber++;
                    autoLetter = this.ConversionUtils.ConvertNumberToSequentialLetter(rowNumber);
                }

                item.BasketRowFunctionLetter = autoLetter;
            }
            else
            {
                item.BasketRowFunctionLetter = functionLetter;
            }

            functionLetters.Add(item.BasketRowFunctionLetter);
        }

        /// <summary>
        /// Every basket change passes through here. Letters are made unique first, because
        /// UpdateFormulaRow relinks tokens with SingleOrDefault, which needs one row per letter;
        /// then reference flags are recomputed, PreviewItems is refreshed, and a unit/currency
        /// update is queued for every row under a key made distinct with a new Guid.
        /// </summary>
        public void ReloadBasketRows(List<RootPreviewItem> items)
        {
            // Starts at 1 and steps once per row, so an auto-assigned letter follows the row's
            // position unless that letter is taken.
            int rowNumber = 1;
            HashSet<string> functionLetters = new HashSet<string>();
            foreach (RootPreviewItem item in items)
            {
                ResetFunctionLetters(item, functionLetters, ref rowNumber);
                rowNumber++;
            }

            this.UpdateFormulaRow(items);
            UpdateFormulaReference(items);
            this.RefreshBasketRows(items);

            foreach (RootPreviewItem itm in items)
            {
                MpUpdatePreviewItem updatePreviewItem = new MpUpdatePreviewItem(itm, Model.Email, Model.Password, this);
                QueryQueue.getInstance()
                    .AddSearch(QueryQueue.MP_QUERY_UPDATEUOMCURRENCY + Guid.NewGuid().ToString(),
                        updatePreviewItem);
            }
        }

        /// <summary>
        /// IsLoadingBasketData is cleared in finally so a failed refresh cannot leave the basket
        /// marked as loading, which would block submit.
        /// </summary>
        public void UpdateAddedBasketRow()
        {
            try
            {
                RefreshBasketRows(BasketData);

                UpdateActionButtonsStatus();
            }
            finally
            {
                IsLoadingBasketData = false;
            }
        }

        /// <summary>
        /// The selection is found in the new list with Equals before PreviewItems is cleared and
        /// set again afterwards, so it survives the rebuild when an equal item is still present.
        /// </summary>
        private void RefreshBasketRows(List<RootPreviewItem> items)
        {
            // keep the current selection
            RootPreviewItem selectedRow = null;
            if (SelectedPreviewItem != null)
            {
                foreach (RootPreviewItem item in items)
                {
                    if (SelectedPreviewItem.Equals(item))
                    {
                        selectedRow = item;
                        break;
                    }
                }
            }

            this.PreviewItems.Clear();
            foreach (RootPreviewItem item in items)
            {
                this.PreviewItems.Add(item);
            }

            if (selectedRow != null)
            {
                this.SelectedPreviewItem = selectedRow;
            }
        }

        /// <summary>
        /// For each valid formula row with tokens, letter tokens take the current letter of the row
        /// they point to and are relinked to the row holding that letter in this list; then full
        /// formula, function data and reference info are recomputed. Example: a token pointing at a
        /// row now lettered E gets the text E. An OverflowException from reference info is reported
        /// as a probable reference loop and the row keeps its previous info.
        /// </summary>
        private void UpdateFormulaRow(List<RootPreviewItem> rows)
        {
            foreach (RootPreviewItem row in rows)
            {
                if (!row.BasketRowIsFunction || !row.IsValidBasketRow || row.BasketRowSymbolizedFormulaTokens == null)
                {
                    continue;
                }
                
                foreach (IFormulaTokenSymbolized formulaToken in row.BasketRowSymbolizedFormulaTokens)
                {
                    if (formulaToken.FormulaToken.TokenType == FormulaTokenType.Letter)
                    {
                        string tokenString = formulaToken.BasketControlRow.BasketRowFunctionLetter;
                        formulaToken.FormulaToken.FormulaTokenString = tokenString;
                        formulaToken.BasketControlRow =
                            rows.SingleOrDefault(bcr => bcr.BasketRowFunctionLetter == formulaToken.FormulaToken.FormulaTokenString);
                    }

                    // These recomputations sit inside the token loop, so they repeat once per
                    // token; the last pass sees all tokens relinked.
                    string actualFormula = FormulaManager.GetFullFormula(row.BasketRowSymbolizedFormulaTokens, 0);
                    row.BasketRowFullFormula = actualFormula;

                    string functionData = FormulaManager.GetRowSymbolFunctionData(row.BasketRowSymbolizedFormulaTokens);
                    row.BasketRowSymbolFunctionData = functionData;
                    try
                    {
                        row.BasketRowFormulaReferenceInfo =
                            JsonConvert.SerializeObject(FormulaManager.GetFormulaReferenceInfo(
                                row.BasketRowSymbolizedFormulaTokens, 0));
                    }
                    catch (OverflowException)
                    {
                        MessageBox.Show("Probable loop in function references", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// For each valid row, scans every formula row's tokens for one whose text equals this
        /// row's letter, case-sensitively, formula rows included. The flag is written only when it
        /// changes, and then the reference marker is made visible again; an unchanged flag leaves a
        /// hidden marker hidden.
        /// </summary>
        public static void UpdateFormulaReference(List<RootPreviewItem> rows)
        {
            // update all others rows' BasketRowIsFormulaReference information
            foreach (RootPreviewItem row in rows)
            {
                if (!row.IsValidBasketRow)
                {
                    continue;
                }

                bool isFormulaReference = false;

                // search through all the rows to find a formula containing this letter
                foreach (RootPreviewItem searchRow in rows)
                {
                    if (!searchRow.BasketRowIsFunction || searchRow.BasketRowSymbolizedFormulaTokens == null)
                    {
                        continue;
                    }

                    foreach (IFormulaTokenSymbolized formulaToken in searchRow.BasketRowSymbolizedFormulaTokens)
                    {
                        if (string.Compare(formulaToken.FormulaToken.FormulaTokenString,
                            row.BasketRowFunctionLetter) == 0)
                        {
                            isFormulaReference = true;
                        }
                    }
                }

                if (row.BasketRowIsFormulaReference != isFormulaReference)
                {
                    row.BasketRowIsFormulaReference = isFormulaReference;
                    row.BasketRowIsFormulaReferenceVisible = true;
                }
            }
        }

        /// <summary>
        /// Action buttons are enabled exactly when the basket has at least one row.
        /// </summary>
        private void UpdateActionButtonsStatus()
        {
            if (PreviewItems.Count > 0)
            {
                ActionButtonsEnabled = true;
            }
            else
            {
                ActionButtonsEnabled = false;
            }
        }

        /// <summary>
        /// The list BasketDataHandler.ExpandSelectedItem returns for this item and columns (null
        /// columns when called from AddBasketRow) is filtered to RootPreviewItem entries, and the
        /// whole basket is rebuilt through ReloadBasketRows.
        /// </summary>
        public void ExpandSelectedRow(RootPreviewItem SelectedItem, List<FeedFields> selectedCols)
        {
            List<RootPreviewItem> modifiyableBasketData = new List<RootPreviewItem>();
            foreach (PreviewItem item in BasketDataHandler.ExpandSelectedItem(BasketData, SelectedItem, selectedCols))
            {
                if (item is RootPreviewItem)
                {
                    modifiyableBasketData.Add((RootPreviewItem)item);
                }
            }
            ReloadBasketRows(modifiyableBasketData);
        }

        /// <summary>
        /// Each root is recorded in history, wrapped in a new preview row, gets its unit/currency
        /// update queued and is expanded into the basket, so the basket is reloaded once per root.
        /// </summary>
        public void AddBasketRow(List<RootObj> roots)
        {
            foreach (RootObj root in roots)
            {
                HistoryRootData.GetInstance().AddRoot(root);

                RootPreviewItem previewItem = new RootPreviewItem(root, "", Model.Email, Model.Password);

                MpUpdatePreviewItem updatePreviewItem = new MpUpdatePreviewItem(previewItem, Model.Email, Model.Password, this);
                QueryQueue.getInstance()
                    .AddSearch(QueryQueue.MP_QUERY_UPDATEUOMCURRENCY + Guid.NewGuid().ToString(),
                        updatePreviewItem);

                // use a default column for the new added row based the selection of UoM/Currency
                ExpandSelectedRow(previewItem, null);
            }
        }

        /// <summary>
        /// Needs a selected row. The toggle persists through the reload because
        /// UpdateFormulaReference only forces the marker visible when the reference state changes.
        /// </summary>
        public void ProcessHideFuctionLetter()
        {
            SelectedPreviewItem.BasketRowIsFormulaReferenceVisible =
                !SelectedPreviewItem.BasketRowIsFormulaReferenceVisible;

            ReloadBasketRows(BasketData);
        }

        /// <summary>
        /// Works on a copy of PreviewItems; nothing happens without a selection. Each remaining
        /// formula row adjusts for the deleted row through checkValidFormula before the reload
        /// relinks letters and reference flags.
        /// </summary>
        public void DeleteBasketRow()
        {
            List<RootPreviewItem> basketData = PreviewItems.ToList();
            if (_selectedPreviewItem == null) return;

            basketData.Remove(_selectedPreviewItem);

            // reset the formula row, if the tab is deleted, the tab is in formula that need to change corresponding
            foreach (var row in basketData)
            {
                if (row.BasketRowIsFunction)
                {
                    row.checkValidFormula(row, _selectedPreviewItem);
                }
            }
            
            ReloadBasketRows(basketData);
        }
        #endregion

        #region new list filter
        private String _searchRootFilter = "";

        public String SearchRootFilter
        {
            get { return _searchRootFilter; }
            set
            {
                _searchRootFilter = value;
                RaisePropertyChanged("SearchRootFilter");
            }
        }

        /// <summary>
        /// Builds a starts-with filter on the Root column, with single quotes doubled so the key
        /// stays one string literal. Example: O'Brien gives StartsWith([Root], 'O''Brien'). A blank
        /// key sets an empty filter.
        /// </summary>
        public void SearchRootsbyFilter(string key)
        {
            string filterTerm = "";
            if (!string.IsNullOrWhiteSpace(key))
            {
                filterTerm = string.Format("StartsWith([Root], '{0}')", key.Replace("'", "''"));
            }

            this.SearchRootFilter = filterTerm;
        }
        #endregion



        #region Curve Tab

        public int StepTypeIndex { get; set; }

        /// <summary>
        /// Starts on dailies; Initialize then selects the step type stored on the curve.
        /// </summary>
        private ListboxBase _stepTypes = new ListboxBase("StepTypes",(int)IntervalType.Dailies, null);
        public ListboxBase StepTypes
        {
            get
            {
                return _stepTypes;
            }
            set
            {
                _stepTypes = value;
            }
        }
               
        /// <summary>
        /// Set by UpdateCurveMethod to match the restored method.
        /// </summary>
        public int MethodIndex { get; set; }

        public CurveMethodOption CurveMethodOpt
        {
            get
            {
                return _curveMethod;
            }
            set
            {
                _curveMethod = value;
            }
        }

        public bool IsBasicArbitrageFree
        {
            get { return _isBasicArbitrageFree; }

            set
            {
                _isBasicArbitrageFree = value;
                RaisePropertyChanged("IsBasicArbitrageFree");
            }
        }

        /// <summary>
        /// Plain arbitrage wins if selected; arbitrage-free gives the basic variant only with
        /// IsBasicArbitrageFree set; every other case, including no selection, yields
        /// ArbitrageFree.
        /// </summary>
        public CurveMethod GetCurveMethod()
        {
            if (CurveMethodOpt.CheckOptionSelected(CurveMethodOption.METHOD_PLAINARBITRAGE))
            {
                return CurveMethod.PlainArbitrage;
            }
            else if (CurveMethodOpt.CheckOptionSelected(CurveMethodOption.METHOD_ARBITRAGEFREE) && IsBasicArbitrageFree)
            {
                return CurveMethod.ArbitrageFreeBasic;
            }

            return CurveMethod.ArbitrageFree;
        }

        /// <summary>
        /// Inverse of GetCurveMethod, used at start-up. It writes _isBasicArbitrageFree directly,
        /// so no change notification is raised, and records MethodIndex for the matching method.
        /// </summary>
        private void UpdateCurveMethod(CurveMethod method)
        {
            if (method == CurveMethod.PlainArbitrage)
            {
                _curveMethod.ResetSelectedOption(CurveMethodOption.METHOD_PLAINARBITRAGE, true);
                _isBasicArbitrageFree = false;
                MethodIndex = (int)StepMethodIndex.Plain;
            }
            else
            {
                _curveMethod.ResetSelectedOption(CurveMethodOption.METHOD_ARBITRAGEFREE, true);
                _isBasicArbitrageFree = (method == CurveMethod.ArbitrageFreeBasic);
                MethodIndex = (int)StepMethodIndex.Arbitrage;
            }
        }

        /// <summary>
        /// Checks in order and stops at the first failure, showing its message: formulas, a
        /// non-empty basket, insertTimes pairing or insertTimes with only metadata, then
        /// insertTimes combined with formulas. Formula validation runs even on an empty basket,
        /// before the empty check.
        /// </summary>
        private bool OkClickValidated()
        {
            string formulaErrorMessage = ValidateAllFormulas();
            if (!string.IsNullOrEmpty(formulaErrorMessage))
            {
                MessageBox.Show(formulaErrorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (PreviewItems == null || PreviewItems.Count == 0)
            {
                MessageBox.Show("Please select at least one root.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!ValidateInsertTime(PreviewItems.ToList()) || ContainInsertTimeAndMetaDataOnlyQuery())
            {
                MessageBox.Show("InsertTimes must be used with another data point for the same root.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (ContainsFormulas && ContainsInsertTimes)
            {
                MessageBox.Show("InsertTimes column cannot be retrieved when a formula is used.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when insertTimes is selected somewhere and every row selects either insertTimes or
        /// metadata, so no row asks for another data point.
        /// </summary>
        public bool ContainInsertTimeAndMetaDataOnlyQuery()
        {
            if (!ContainsInsertTimes)
            {
                return false;
            }

            return PreviewItems.All(o => o.SelectedInserTimesCol() || o.SelectedMetaCol());
        }

        /// <summary>
        /// An insertTimes row passes only when the row directly before or after shares its symbol;
        /// other rows always pass, and an empty or null list is valid. Example: [X insertTimes, X
        /// close] passes, while [X insertTimes, Y close, X close] fails because only neighbours are
        /// checked.
        /// </summary>
        private bool ValidateInsertTime(List<RootPreviewItem> items)
        {
            if (items == null || items.Count < 1)
            {
                return true;
            }

            for (int i = 0; i < items.Count; i++)
            {
                bool hasPair = false;
                if (items[i].SelectedInserTimesCol()) // see a InsertTimes
                {
                    if (i > 0 && items[i - 1].ShareSameSymbol(items[i])) // share symbol with previous row
                    {
                        hasPair = true;
                    }
                    else if (i < items.Count - 1 && items[i + 1].ShareSameSymbol(items[i]))
                    // share symbol with next row
                    {
                        hasPair = true;
                    }
                }
                else
                {
                    hasPair = true;
                }

                if (!hasPair)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the curve request from a snapshot of the basket and queues it for submission.
        /// </summary>
        private void PopulateCurveRequestFromUi()
        {
            MpCurve mpCurve = new MpCurve(BasketData, this);
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_CURVE_SUBMIT, mpCurve);
        }

        /// <summary>
        /// Favorites, history roots, favorite feeds and the curve settings are saved before the
        /// window closes.
        /// </summary>
        public void Close()
        {
            FavoriteRootData.GetInstance().SaveSymbols();
            HistoryRootData.GetInstance().SaveRoots();
            FavoriteCurveFeed.GetInstance().SaveFeeds(false);

            // save curve smetting during window closing
            HistorySettings.SaveHistorySettings(_mpCurve);
            currentWindowService.Close();
        }

        /// <summary>
        /// Refuses while the basket is loading, resets the history-settings saving flag, validates,
        /// posts formula usage and queues the request. Returns true only after queuing; any
        /// exception is logged and gives false without a message.
        /// </summary>
        public bool processSubmit()
        {
            try
            {
                if (!BasketDataLoadingFinished())
                {
                    MessageBox.Show(@"Please kindly wait until the basket finished loading before submitting the query.", @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                HistorySettings.ResetHistorySettingSavingFlag();

                if (!OkClickValidated())
                {
                    return false;
                }

                UsageTrackingUtils.PostMPCurveFormulaUsage(ContainsFormulas, this);

                PopulateCurveRequestFromUi();
                return true;
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }

            return false;
        }

        /// <summary>
        /// Same loading and validation gates as submit; then the JavaScript formula requests are
        /// assembled and shown in a modal window, or a message is shown when the basket yields
        /// none.
        /// </summary>
        public void ProcessShowQuery()
        {
            try
            {
                if (!BasketDataLoadingFinished())
                {
                    MessageBox.Show("Please kindly wait until the basket finished loading before submitting the query.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (!OkClickValidated())
                {
                    return;
                }

                MpCurve mpCurve = new MpCurve(BasketData, this);
                IList<string> formulaScripts = mpCurve.AssembleJSFormulaRequests(true);

                if (formulaScripts.Count <= 0)
                {
                    MessageBox.Show("No JS script created, you can try again after adding some formulas into the basket.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                ShowQuery showQueryWindow = new ShowQuery(formulaScripts);
                showQueryWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Runs the submit checks and requires at least one formula script. When not overwriting it
        /// opens the profile panel; the upload itself happens in ProcessSaveDataProfile.
        /// </summary>
        public bool ProcessSaveProfile(bool overwrite = false)
        {
            try
            {
                if (!BasketDataLoadingFinished())
                {
                    MessageBox.Show(@"Please kindly wait until the basket finished loading before submitting the query.", @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (!OkClickValidated())
                {
                    return false;
                }

                MpCurve mpCurve = new MpCurve(BasketData, this);
                IList<string> formulaScripts = mpCurve.AssembleJSFormulaRequests(true);

                if (formulaScripts.Count <= 0)
                {
                    MessageBox.Show(@"No JS script created, you can try again after adding some formulas into the basket.", @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (!overwrite)
                {
                    DataProfilePanelOpen = true;
                }

                return true;
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }

            return false;
        }

        public void ProcessClear()
        {
            ClearPreviewItems();
        }

        /// <summary>
        /// Opens the basket settings for this curve as a modal dialog owned by the given window.
        /// </summary>
        public void ProcessBasketSettingsButtonClick(Window parentWindow)
        {
            var curveBasketSettings = new BasketSettingsCurve(_mpCurve);
            curveBasketSettings.Owner = parentWindow;
            curveBasketSettings.ShowDialog();
        }

        #region Handle Source Feed multiple selection
        /// <summary>
        /// A null assignment clears the current list in place instead of storing null, so the
        /// getter never returns null; the other filter and selection lists below follow the same
        /// pattern.
        /// </summary>
        private List<string> _filterSources = new List<string>();
        public List<string> FilterSources
        {
            get
            {
                return _filterSources;
            }
            set
            {
                if (value != null)
                {
                    _filterSources = value;
                }
                else
                {
                    _filterSources.Clear();
                }

                RaisePropertyChanged("FilterSources");
            }
        }

        public List<string> _selectedSources = new List<string>();
        public List<string> SelectedSources
        {
            get
            {
                return this._selectedSources;
            }
            set
            {
                if (value != null)
                {
                    _selectedSources = value;
                }
                else
                {
                    _selectedSources.Clear();
                }

                RaisePropertyChanged("SelectedSources");
            }
        }
        /// <summary>
        /// Object-typed view of SelectedSources: the getter returns a fresh copy, and the setter
        /// converts items with as string, so non-string items become null entries.
        /// </summary>
        public List<object> SelectedSourcesObj
        {
            get { return SelectedSources.Select(o => (object)o).ToList(); }
            set
            {
                if (value != null)
                {
                    _selectedSources = value.Select(o => o as string).ToList();
                }
                else
                {
                    _selectedSources.Clear();
                }

                RaisePropertyChanged("SelectedSources");
            }
        }

        /// <summary>
        /// Filter sources are every source key from the cached feed list except the data-source
        /// placeholder and the favorites pseudo-source; without a cached list nothing changes.
        /// </summary>
        public void InitFilterSoure()
        {
            try
            {
                var feedList = (List<Feed>)LDSConstants.FeedListCache["FEED_LIST"];

                if (feedList == null) return;

                var sources = ExcelDataServiceBase.PopulateSourcesFeeds(feedList);
                List<string> datasourcelist = sources.Keys.Where(p => p != "** Select a Data Source **").ToList();

                FilterSources = datasourcelist.Where(s => s != FavoriteFeedData.FAVORITE_FEEDS).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Helper.LogError(ex);
            }
        }
        #endregion

        #region Handle Feed multiple selection
        private List<string> _filterFeeds = new List<string>();
        public List<string> FilterFeeds
        {
            get
            {
                return _filterFeeds;
            }
            set
            {
                if (value != null)
                {
                    _filterFeeds = value;
                }
                else
                {
                    _filterFeeds.Clear();
                }

                RaisePropertyChanged("FilterFeeds");
            }
        }

        /// <summary>
        /// The setter announces the change under SelectedFeedsObj, the object-typed view of this
        /// list.
        /// </summary>
        List<string> _selectFeeds = new List<string>();
        public List<string> SelectedFeeds
        {
            get
            {
                return _selectFeeds;
            }
            set
            {
                if (value != null)
                {
                    _selectFeeds = value;
                }
                else
                {
                    _selectFeeds.Clear();
                }

                RaisePropertyChanged("SelectedFeedsObj");
            }
        }
        /// <summary>
        /// The getter returns a copy; the setter replaces the backing list without raising a
        /// notification.
        /// </summary>
        public List<object> SelectedFeedsObj
        {
            get { return _selectFeeds.Select(o => (object)o).ToList(); }
            set
            {
                if (value != null)
                {
                    _selectFeeds = value.Select(o => o as string).ToList();
                }
                else
                {
                    _selectFeeds.Clear();
                }
            }
        }

        /// <summary>
        /// Collects feed names, placeholder excluded, for every selected source in order, keeping
        /// duplicates that appear under several sources. An empty or null selection leaves
        /// FilterFeeds untouched.
        /// </summary>
        public void ResetFilterFeedFeedList(List<string> selectedDatasource)
        {
            if (selectedDatasource == null || selectedDatasource.Count == 0)
                return;
            var feedList = (List<Feed>)LDSConstants.FeedListCache["FEED_LIST"];
            var datasourceFeeds = ExcelDataServiceBase.PopulateSourcesFeeds(feedList);
            if (feedList == null || datasourceFeeds == null)
                return;

            var FilFeeds = new List<string>();
            foreach (var datasource in selectedDatasource)
            {
                var feeds = datasourceFeeds[datasource];
                FilFeeds.AddRange(feeds.Where(p => p.Name != "** Select a Feed **").Select(p => p.Name).ToList());

            }
            FilterFeeds = FilFeeds;
        }
        #endregion


        #region Handle Curve Market
        public List<string> CurveMarket
        {
            get
            {
                return _curveMarket;
            }
            set
            {
                if (_curveMarket != value)
                {
                    _curveMarket = value;
                    RaisePropertiesChanged("CurveMarket");
                }
            }
        }

        /// <summary>
        /// Unlike CurveMarket, the setter raises no notification; assignments through
        /// CurverSelectedMarketObj replace the list.
        /// </summary>
        private List<string> _curverSelectedMarket = new List<string>();
        public List<string> CurverSelectedMarket
        {
            get
            {
                return this._curverSelectedMarket;
            }
            set
            {
                if (_curverSelectedMarket != value)
                {
                    _curverSelectedMarket = value;
                }
            }
        }
        public List<object> CurverSelectedMarketObj
        {
            get { return _curverSelectedMarket.Select(o => (object)o).ToList(); }
            set
            {
                if (value != null)
                {
                    _curverSelectedMarket = value.Select(o => o as string).ToList();
                }
                else
                {
                    _curverSelectedMarket.Clear();
                }
            }
        }
        #endregion

        #region Handle Region
        public List<string> CurveRegion
        {
            get
            {
                return _curveRegion;
            }
            set
            {
                if (_curveRegion != value)
                {
                    _curveRegion = value;
                    RaisePropertiesChanged("CurveRegion");
                }
            }
        }

        private List<string> _curverSelectedRegion = new List<string>();
        public List<string> CurverSelectedRegion
        {
            get
            {
                return this._curverSelectedRegion;
            }
            set
            {
                if (_curverSelectedRegion != value)
                {
                    _curverSelectedRegion = value;
                }
            }
        }

        public List<object> CurverSelectedRegionObj
        {
            get { return _curverSelectedRegion.Select(o => (object)o).ToList(); }
            set
            {
                if (value != null)
                {
                    _curverSelectedRegion = value.Select(o => o as string).ToList();
                }
                else
                {
                    _curverSelectedRegion.Clear();
                }
            }
        }

        /// <summary>
        /// Fixed list of market names offered by the market filter.
        /// </summary>
        private void InitMarketList()
        {
            List<string> commonMarketList = new List<string>() {
                "Agriculture",
                "Coal",
                "Currency",
                "Economic Indicator",
                 "Electricity",
                "Emissions",
                "Equity",
                 "Financial",
                "Freight",
                "Interest Rates",
                "Metals",
                "Natural Gas",
                "Oil",
                "Petrochemical",
                "Weather"
               };
            CurveMarket = commonMarketList;
        }

        /// <summary>
        /// Fixed list of region names offered by the region filter.
        /// </summary>
        private void InitRegionList()
        {
            List<string> commonRegionList = new List<string>() { 
                "Africa",
                "Asia",
                "Australia",
                "Central America",
                 "Europe",
                "Global",
                "Melanesia",
                "Micronesia",
                "North America",
                "Polynesia",
                "South America"
            };
            CurveRegion = commonRegionList;
        }


        #endregion

        /// <summary>
        /// True when any non-null basket row is a formula row.
        /// </summary>
        public bool ContainsFormulas
        {
            get
            {
                if (PreviewItems != null)
                {
                    return
                        PreviewItems.Any(
                            o => o != null && o.BasketRowIsFunction);
                }

                return false;
            }
        }

        #endregion

        #region formula

        public bool _formulaPanelOpen = false;
        public bool FormulaPanelOpen
        {
            get
            {
                return _formulaPanelOpen;
            }
            set
            {
                if (_formulaPanelOpen != value)
                {
                    _formulaPanelOpen = value;
                    RaisePropertiesChanged("FormulaPanelOpen");
                }
            }
        }

        public string _functionText = "";
        public string FunctionText
        {
            get
            {
                return _functionText;
            }
            set
            {
                if (_functionText != value)
                {
                    _functionText = value;
                    RaisePropertiesChanged("FunctionText");
                }
            }
        }

        private bool _functionEditMode = false;
        public bool FunctionEditMode
        {
            get
            {
                return _functionEditMode;
            }
            set
            {
                _functionEditMode = value;
                RaisePropertiesChanged("FunctionEditMode");
                RaisePropertiesChanged("FunctionAddEditBtnText");
            }
        }

        /// <summary>
        /// Derived from FunctionEditMode, whose setter notifies this name too.
        /// </summary>
        public string FunctionAddEditBtnText
        {
            get
            {
                return FunctionEditMode ? "Save" : "Add";
            }
        }

        /// <summary>
        /// Validates formula rows against all current letters and returns one message for the first
        /// failing row, either from FormulaManager or because the row is not a valid basket row; an
        /// empty string means every formula passed.
        /// </summary>
        public string ValidateAllFormulas()
        {
            var functionFormulaBuilder = new StringBuilder();
            List<string> functionRows = BasketData.Select(bd => bd.BasketRowFunctionLetter).ToList();
            foreach (var row in BasketData)
            {
                if (row.BasketRowIsFunction)
                {
                    string validationMessage = FormulaManager.ValidateFormula(row.BasketRowSymbolizedFormulaTokens,
                                                                              row.BasketRowSymbolFunctionData,
                                                                              row.BasketRowFunctionLetter, functionRows);
                    if (!string.IsNullOrEmpty(validationMessage))
                    {
                        functionFormulaBuilder.Append("The formula in row ").Append(row.BasketRowFunctionLetter).AppendLine(" is not valid:").AppendLine(validationMessage);
                        break;
                    }

                    if (!row.IsValidBasketRow)
                    {
                        functionFormulaBuilder.Append("The formula in row ").Append(row.BasketRowFunctionLetter).AppendLine(" is not valid:").AppendLine("unable to locate an input for this formula");
                        break;
                    }
                }
            }

            return functionFormulaBuilder.ToString();
        }

        public void SetAddEditFormulaMode(bool editMode)
        {
            FunctionEditMode = editMode;
        }

        /// <summary>
        /// A non-null argument replaces FunctionText first. The formula is saved into a snapshot of
        /// the basket with a reload, and the editor is cleared only on success.
        /// </summary>
        public bool ProcessSaveFormula(string inputText = null)
        {
            if (inputText != null)
                FunctionText = inputText;
            bool ret = AddEditFormula(FunctionText, true, BasketData);

            if (ret == true)
                ClearFormula();
            return ret;
        }

        // all data are in RootPreviewItem
        public bool AddEditFormula(string functionText, bool reload, List<RootPreviewItem> basketData)
        {
            IList<IFormulaTokenSymbolized> formulaTokens =
                FormulaManager.ProcessFormula(functionText, basketData);

            string basketRowFunctionLetter = FunctionEditMode
                                                 ? SelectedPreviewItem.BasketRowFunctionLetter
                                                 : ConversionUtils.ConvertNumberToSequentialLetter(basketData.Count + 1);

            List<string> basketRowFunctionLetters = basketData.Select(bd => bd.BasketRowFunctionLetter).ToList();
            string formulaValidationError = FormulaManager.ValidateFormula(formulaTokens, functionText,
                                                                           basketRowFunctionLetter,
                                                                           basketRowFunctionLetters);
            string actualFormula = "";
            string formulaReferenceInfo = "";

            if (!string.IsNullOrEmpty(formulaValidationError))
            {
                MessageBox.Show(formulaValidationError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // An OverflowException while building the full formula or reference info is reported
            // as a probable reference loop, and nothing is added.
            try
            {
                actualFormula = FormulaManager.GetFullFormula(formulaTokens, 0);
                formulaReferenceInfo = JsonConvert.SerializeObject(FormulaManager.GetFormulaReferenceInfo(formulaTokens, 0));
            }
            catch (OverflowException)
            {
                MessageBox.Show("Probable loop in function references", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            RootPreviewItem newFunctionRow = new RootPreviewItem(Model.Email, Model.Password);
            newFunctionRow.BasketRowSymbolFunctionData = functionText;
            newFunctionRow.BasketRowIsFunction = true;
            newFunctionRow.BasketRowSymbolizedFormulaTokens = formulaTokens;
            newFunctionRow.BasketRowFormulaReferenceInfo = formulaReferenceInfo;
            newFunctionRow.BasketRowFullFormula = actualFormula;
            newFunctionRow.BasketRowFunctionLetter = basketRowFunctionLetter;

            if (FunctionEditMode)
            {
                int selectedIdx = basketData.FindIndex(bd => bd.BasketRowFunctionLetter == SelectedPreviewItem.BasketRowFunctionLetter);
                basketData[selectedIdx] = newFunctionRow;
            }
            else
            {
                basketData.Add(newFunctionRow);
            }

            if (reload)
            {
                this.ReloadBasketRows(basketData);
            }

            return true;
        }

        /// <summary>
        /// Also drops the lookup highlight.
        /// </summary>
        public void ClearFormula()
        {
            FunctionText = string.Empty;
            InputingHightlightIdx = -1;
        }

        #endregion

        #region Basket Row Preview

        /// <summary>
        /// Ignores a blank name. Switching to the History tab runs its handler through the TabIndex
        /// setter before QuerySynchronously is called for the feed.
        /// </summary>
        public void LocateDatasourceAndFeed(string feedName)
        {
            if (string.IsNullOrWhiteSpace(feedName))
            {
                return;
            }

            this.SelectedFeedName = feedName;
            TabIndex = (int)MarketplaceGroup.History;

            Services.GetSourceFeed gsf = new Services.GetSourceFeed(feedName, Model.Email, Model.Password,
                this, false, false);
            gsf.QuerySynchronously();
        }

        #endregion

        ObservableCollection<RootObj> _rootsSelected = new ObservableCollection<RootObj>();
        public ObservableCollection<RootObj> RootsSelected
        {
            get { return _rootsSelected; }
            set
            {
                if (_rootsSelected == value)
                {
                    return;
                }

                _rootsSelected = value;
                RaisePropertyChanged("RootsSelected");
            }
        }

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool CurveRootListHasFeedColumn
        {
            get
            {
                return Model.CurveRootListHasFeedColumn;
            }
            set
            {
                Model.CurveRootListHasFeedColumn = value;
                RaisePropertyChanged("CurveRootListHasFeedColumn");
            }
        }

        #region Formula Lookup

        public ObservableCollection<JSFormula> OptionalFormulas { get; set; }

        private bool _isFormulalookUpPopUp = false;

        public bool IsFormulalookUpPopUp
        {
            get { return _isFormulalookUpPopUp; }
            set
            {
                if (_isFormulalookUpPopUp == value)
                {
                    return;
                }

                _isFormulalookUpPopUp = value;
                RaisePropertyChanged("IsFormulalookUpPopUp");
            }
        }

        /// <summary>
        /// Refills the lookup list for the editor text and returns how many formulas were offered.
        /// Blank text yields 0. When nothing matches the text as a whole, the formula starting at
        /// the cursor position is tried and its HighlightIdx becomes the highlight; otherwise the
        /// highlight stays -1.
        /// </summary>
        public int UpdateFormulaOptions(string inputText, int focusPos)
        {
            OptionalFormulas.Clear();
            InputingHightlightIdx = -1;

            if (string.IsNullOrWhiteSpace(inputText))
            {
                return 0;
            }

            List<JSFormula> formulas = JSFormulaConfig.GetInstance().FindOutProspectiveFormulas(inputText);
            if (formulas.Count <= 0)
            {
                JSFormula jsFormula = JSFormulaConfig.GetInstance().FindOutStartFormulaInText(inputText, focusPos);
                if (jsFormula != null)
                {
                    formulas.Add(jsFormula);
                    InputingHightlightIdx = jsFormula.HighlightIdx;
                }
            }

            foreach (JSFormula formula in formulas)
            {
                OptionalFormulas.Add(formula);
            }

            return formulas.Count;
        }

        /// <summary>
        /// -1 means nothing is highlighted; ClearFormula and UpdateFormulaOptions reset it to -1.
        /// </summary>
        private int _inputingHightlightIndex = -1;
        public int InputingHightlightIdx
        {
            get
            {
                return _inputingHightlightIndex;
            }
            set
            {
                if(_inputingHightlightIndex == value)
                {
                    return;
                }

                _inputingHightlightIndex = value;
                RaisePropertyChanged("InputingHightlightIdx");
            }
        }
        #endregion

        /// <summary>
        /// A change is also written to RTDHelper.LDSSettings and saved, so the expanded state
        /// persists; the width below is kept only in Model.
        /// </summary>
        public bool CurveExpandPreviewPanel
        {
            get
            {
                return Model.CurveExpandPreviewPanel;
            }
            set
            {
                if (Model.CurveExpandPreviewPanel != value)
                {
                    Model.CurveExpandPreviewPanel = value;
                    OnChangeExpandPreview(value);
                    RaisePropertiesChanged("ExpandPreviewPanel");
                }
            }
        }

        public double CurvePreviewPanelWidth
        {
            get
            {
                return Model.CurvePreviewPanelWidth;
            }
            set
            {
                if (Model.CurvePreviewPanelWidth != value)
                {
                    Model.CurvePreviewPanelWidth = value;
                    RaisePropertiesChanged("PreviewPanelWidth");
                }
            }
        }

        private void OnChangeExpandPreview(bool expand)
        {
            RTDHelper.LDSSettings.CurveExpandPreviewPanel = expand;
            RTDHelper.SaveLDSSetings();
        }

        private bool _dataProfilePanelOpen = false;
        public bool DataProfilePanelOpen
        {
            get
            {
                return _dataProfilePanelOpen;
            }
            set
            {
                if (_dataProfilePanelOpen != value)
                {
                    _dataProfilePanelOpen = value;
                    RaisePropertiesChanged("DataProfilePanelOpen");
                }
            }
        }

        /// <summary>
        /// New profiles default to public.
        /// </summary>
        private bool _dataProfileIsPublic = true;
        public bool DataProfileIsPublic
        {
            get
            {
                return _dataProfileIsPublic;
            }
            set
            {
                if (_dataProfileIsPublic != value)
                {
                    _dataProfileIsPublic = value;
                    RaisePropertiesChanged("DataProfileIsPublic");
                }
            }
        }

        private string _dataProfileText = "";
        public string DataProfileText
        {
            get
            {
                return _dataProfileText;
            }
            set
            {
                _dataProfileText = value;
                RaisePropertiesChanged("DataProfileText");
            }
        }

        /// <summary>
        /// Blank names are rejected. The basket is snapshotted into a curve request, prepared on
        /// the uploader and queued; the uploader reports to the profile tree. Usage is posted with
        /// the trimmed, lower-cased name appended. true means the upload was queued, not that it
        /// succeeded.
        /// </summary>
        public bool ProcessSaveDataProfile(string profileName, bool overwrite = false)
        {
            if (string.IsNullOrWhiteSpace(profileName))
            {
                return false;
            }

            DataProfileUploader dataProfileUploader = new DataProfileUploader(Model.Email, Model.Password, profileName, DataProfileIsPublic,
                ProfileRootTreeListControlViewModel, overwrite);

            MpCurve mpCurve = new MpCurve(BasketData, this);

            dataProfileUploader.PrepareProfileData(mpCurve, profileName, DataProfileIsPublic);

            QueryQueue.getInstance().AddSearch(QueryQueue.MP_CURVE_DATA_PROFILE_UPLOAD, dataProfileUploader);

            // post Profile Setting and Data usage here
            UsageTrackingUtils.PostMPHistoryAndFavoriteUsage(
                AddinConstants.MORNMPPROFILEDATASAVE + profileName.Trim().ToLower(), Model.Email, Model.Password);

            return true;
        }
    }
}
