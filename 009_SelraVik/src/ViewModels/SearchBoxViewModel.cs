using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using EvdaNex.RTD;
using MIMICWPFLib.ViewModel;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.Utils;

namespace SelraVik.ViewModels
{
    /// <summary>
    /// Backs the search box of the time-series window: the search options (futures filters,
    /// data sources, feeds, markets, regions) and the quick-search popup, whose result pages are
    /// fetched one more each timer tick until a page brings nothing new.
    /// </summary>
    public class SearchBoxViewModel : ViewModelBase
    {

        public SearchBoxModel Model { get; set; }

        public MarketplaceTimeSeriesViewModel ParentViewModel { get; private set; }

        private readonly DispatcherTimer quickSearchTimer;
        private string quickSearchKey = "";
        private int quickSearchPage;

        public SearchBoxViewModel(string email, string password, MarketplaceTimeSeriesViewModel parentViewModel)
        {
            ParentViewModel = parentViewModel;
            Model = new SearchBoxModel
            {
                Email = email,
                Password = password,
                SearchKeyword = "",
                Datasources = new List<string>(),
                SelectedDatasource = new List<string>(),
                Feeds = new List<string>(),
                SelectedFeeds = new List<string>(),
                TimeSeriesSelectedMarket = new List<string>(),
                TimeSeriesSelectedRegion = new List<string>()
            };
            QuickSearchRows = new ObservableCollection<SymbolListControlRow>();

            // The futures options start from the global preferences; the two are exclusive, and
            // hiding expired futures applies only to futures.
            ExcludeFuturesChecked = RTDHelper.LDSSettings.ExcludeFuturesChecked;
            FuturesOnlyChecked = !ExcludeFuturesChecked && RTDHelper.LDSSettings.FuturesOnlyChecked;
            ExcludeFuturesEnabled = !FuturesOnlyChecked;
            FuturesOnlyEnabled = !ExcludeFuturesChecked;
            HideExpiredFuturesEnabled = FuturesOnlyChecked;
            HideExpiredFuturesChecked = false;

            quickSearchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(MarketplaceCurveViewModel.searchTimerInterval) };
            quickSearchTimer.Tick += QuickSearchTimer_Tick;
        }

        #region Search options

        public string SearchKeyword
        {
            get { return Model.SearchKeyword; }
            set
            {
                Model.SearchKeyword = value;
                OnPropertyChanged("SearchKeyword");
            }
        }

        public bool ExcludeFuturesChecked
        {
            get { return Model.ExcludeFuturesChecked; }
            set
            {
                Model.ExcludeFuturesChecked = value;
                OnPropertyChanged("ExcludeFuturesChecked");
            }
        }

        public bool ExcludeFuturesEnabled
        {
            get { return Model.ExcludeFuturesEnabled; }
            set
            {
                Model.ExcludeFuturesEnabled = value;
                OnPropertyChanged("ExcludeFuturesEnabled");
            }
        }

        public bool FuturesOnlyChecked
        {
            get { return Model.FuturesOnlyChecked; }
            set
            {
                Model.FuturesOnlyChecked = value;
                OnPropertyChanged("FuturesOnlyChecked");
            }
        }

        public bool FuturesOnlyEnabled
        {
            get { return Model.FuturesOnlyEnabled; }
            set
            {
                Model.FuturesOnlyEnabled = value;
                OnPropertyChanged("FuturesOnlyEnabled");
            }
        }

        public bool HideExpiredFuturesChecked
        {
            get { return Model.HideExpiredFuturesChecked; }
            set
            {
                Model.HideExpiredFuturesChecked = value;
                OnPropertyChanged("HideExpiredFuturesChecked");
            }
        }

        public bool HideExpiredFuturesEnabled
        {
            get { return Model.HideExpiredFuturesEnabled; }
            set
            {
                Model.HideExpiredFuturesEnabled = value;
                OnPropertyChanged("HideExpiredFuturesEnabled");
            }
        }

        public List<string> Datasources
        {
            get { return Model.Datasources; }
            set
            {
                Model.Datasources = value ?? new List<string>();
                OnPropertyChanged("Datasources");
            }
        }

        public List<string> SelectedDatasource
        {
            get { return Model.SelectedDatasource; }
            set
            {
                Model.SelectedDatasource = value ?? new List<string>();
                OnPropertyChanged("SelectedDatasource");
            }
        }

        public List<string> Feeds
        {
            get { return Model.Feeds; }
            set
            {
                Model.Feeds = value ?? new List<string>();
                OnPropertyChanged("Feeds");
            }
        }

        public List<string> SelectedFeeds
        {
            get { return Model.SelectedFeeds; }
            set
            {
                Model.SelectedFeeds = value ?? new List<string>();
                OnPropertyChanged("SelectedFeeds");
            }
        }

        public List<string> TimeSeriesSelectedMarket
        {
            get { return Model.TimeSeriesSelectedMarket; }
            set
            {
                Model.TimeSeriesSelectedMarket = value ?? new List<string>();
                OnPropertyChanged("TimeSeriesSelectedMarket");
            }
        }

        public List<string> TimeSeriesSelectedRegion
        {
            get { return Model.TimeSeriesSelectedRegion; }
            set
            {
                Model.TimeSeriesSelectedRegion = value ?? new List<string>();
                OnPropertyChanged("TimeSeriesSelectedRegion");
            }
        }

        #endregion

        #region Quick search

        public ObservableCollection<SymbolListControlRow> QuickSearchRows { get; private set; }

        public bool QuickSearchIsOpen
        {
            get { return Model.QuickSearchIsOpen; }
            set
            {
                Model.QuickSearchIsOpen = value;
                OnPropertyChanged("QuickSearchIsOpen");
            }
        }

        public bool IsLoadingSearchData
        {
            get { return Model.IsLoadingSearchData; }
            set
            {
                Model.IsLoadingSearchData = value;
                OnPropertyChanged("IsLoadingSearchData");
            }
        }

        /// <summary>
        /// Starts a quick search for the key at page 0; later pages follow on the timer.
        /// </summary>
        public void QueryQuickSearchRows(string key)
        {
            StopTimer();
            quickSearchKey = key ?? "";
            quickSearchPage = 0;
            QueueQuickSearch();
            quickSearchTimer.Start();
        }

        private void QuickSearchTimer_Tick(object sender, EventArgs e)
        {
            // The next page is asked for only after the previous one has arrived.
            if (IsLoadingSearchData)
            {
                return;
            }
            quickSearchPage++;
            QueueQuickSearch();
        }

        private void QueueQuickSearch()
        {
            IsLoadingSearchData = true;
            var search = new QuickSearch(quickSearchKey, quickSearchPage, MarketplaceCurveViewModel.PAGE_SIZE, Model.Email, Model.Password, this);
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_TIMESERIES_QUICK_SEARCH, search);
        }

        public void StopTimer()
        {
            quickSearchTimer.Stop();
        }

        /// <summary>
        /// Stops paging and empties and closes the popup.
        /// </summary>
        public void ResetQuickSearch()
        {
            StopTimer();
            quickSearchKey = "";
            quickSearchPage = 0;
            QuickSearchRows.Clear();
            QuickSearchIsOpen = false;
            IsLoadingSearchData = false;
        }

        public void ReloadQuickSearch(List<SymbolListControlRow> results)
        {
            SymbolListControlViewModel.UpdateFavoriteFlag(results);
            QuickSearchRows.Clear();
            foreach (var row in results)
            {
                QuickSearchRows.Add(row);
            }
        }

        /// <summary>
        /// Adds the quick-search row at the given position to the basket; false for a position
        /// outside the list.
        /// </summary>
        public bool AddToBasket(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= QuickSearchRows.Count || ParentViewModel == null)
            {
                return false;
            }
            ParentViewModel.AddBasketRow(new List<SymbolListControlRow> { QuickSearchRows[rowIndex] });
            return true;
        }

        /// <summary>
        /// Refreshes the popup rows and the window's symbol list after a favourite changed.
        /// </summary>
        public void NotifySymbolListChanged(bool needUpdateFavoriteFlag)
        {
            var rows = QuickSearchRows.ToList();
            if (needUpdateFavoriteFlag)
            {
                SymbolListControlViewModel.UpdateFavoriteFlag(rows);
            }
            QuickSearchRows.Clear();
            foreach (var row in rows)
            {
                QuickSearchRows.Add(row);
            }
            if (ParentViewModel != null && ParentViewModel.SymbolListControlViewModel != null)
            {
                ParentViewModel.SymbolListControlViewModel.NotifySymbolListChanged(true);
            }
        }

        #endregion
    }
}
