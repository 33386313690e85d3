using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class.Favorite;
using SelraVik.MPTimeSeries.Models;
using MIMICWPFLib.ViewModel;
using MIMICShared;

namespace SelraVik.ViewModels
{
    /// <summary>
    /// Binds the time-series feed picker to a FeedControlModel and keeps one row per feed, each with
    /// its favourite flag.
    /// </summary>
    public class FeedControlViewModel : ViewModelBase
    {
        public FeedControlModel Model { get; set; }

        /// <summary>
        /// The time-series window that owns this picker.
        /// </summary>
        public MarketplaceTimeSeriesViewModel parVM { get; private set; }

        /// <summary>
        /// True when the picker is used for curve feeds, whose favourites are kept apart.
        /// </summary>
        private readonly bool isCurveFeed;

        public FeedControlViewModel(bool isCurveFeed, MarketplaceTimeSeriesViewModel parentViewModel)
        {
            this.isCurveFeed = isCurveFeed;
            parVM = parentViewModel;
            Model = new FeedControlModel();
            Feeds = new List<string> { LDSConstants.DummyFeedName };
            FeedListRows = new ObservableCollection<FeedListControlRow>
            {
                new FeedListControlRow { IsFavorite = false, IsFeed = false, FeedListRowFeed = LDSConstants.DummyFeedName }
            };
            FeedControlEnabled = false;
        }

        public List<string> Feeds
        {
            get { return Model.Feeds; }
            set
            {
                Model.Feeds = value;
                OnPropertyChanged("Feeds");
            }
        }

        private ObservableCollection<FeedListControlRow> _feedListRows = new ObservableCollection<FeedListControlRow>();

        public ObservableCollection<FeedListControlRow> FeedListRows
        {
            get { return _feedListRows; }
            set
            {
                _feedListRows = value;
                OnPropertyChanged("FeedListRows");
            }
        }

        /// <summary>
        /// Read-only; it changes only through SelectedFeedIndex, which keeps name, row and index in
        /// step.
        /// </summary>
        public string SelectedFeedName
        {
            get { return Model.SelectedFeedName; }
        }

        public FeedListControlRow FeedListSelectedRow
        {
            get { return Model.FeedListSelectedRow; }
        }

        /// <summary>
        /// Out-of-range values are ignored, so the old selection stays.
        /// </summary>
        public int SelectedFeedIndex
        {
            get { return Model.SelectedFeedIndex; }
            set
            {
                if (value < 0 || Model.Feeds == null || Model.Feeds.Count <= value)
                {
                    return;
                }
                Model.SelectedFeedIndex = value;
                Model.SelectedFeedName = Model.Feeds[value];
                Model.FeedListSelectedRow = value < FeedListRows.Count ? FeedListRows[value] : null;
                OnPropertyChanged("SelectedFeedIndex");
                OnPropertyChanged("FeedListSelectedRow");
            }
        }

        public bool FeedControlEnabled
        {
            get { return Model.FeedControlEnabled; }
            set
            {
                Model.FeedControlEnabled = value;
                OnPropertyChanged("FeedControlEnabled");
            }
        }

        /// <summary>
        /// Puts the placeholder first, then the feeds; the picker is enabled only once a data
        /// source is chosen.
        /// </summary>
        public void LoadFeeds(List<string> feeds, bool isDataSourceSelected)
        {
            var feedNames = new List<string> { LDSConstants.DummyFeedName };
            if (feeds != null)
            {
                feedNames.AddRange(feeds.Where(f => !string.IsNullOrEmpty(f) && f != LDSConstants.DummyFeedName));
            }
            Feeds = feedNames;

            var rows = feedNames.Select(f => new FeedListControlRow
            {
                FeedListRowFeed = f,
                IsFeed = f != LDSConstants.DummyFeedName,
                IsFavorite = false
            }).ToList();
            UpdateFavoriteFlag(rows);
            FeedListRows.Clear();
            foreach (var row in rows)
            {
                FeedListRows.Add(row);
            }

            SelectedFeedIndex = 0;
            FeedControlEnabled = isDataSourceSelected;
        }

        /// <summary>
        /// An empty name selects the placeholder; an unknown name leaves the selection as it is.
        /// </summary>
        public void SetSelectedFeed(string selectedFeedName)
        {
            SelectedFeedIndex = string.IsNullOrEmpty(selectedFeedName) ? 0 : Feeds.IndexOf(selectedFeedName);
        }

        /// <summary>
        /// Rebuilds the rows (re-reading the favourite flags when asked) and keeps the given row
        /// selected.
        /// </summary>
        public void UpdateFeedFavorite(FeedListControlRow selectedRow, bool needUpdateFavoriteFlag = false)
        {
            var rows = FeedListRows.ToList();
            int selectedIndex = selectedRow == null ? -1 : rows.IndexOf(selectedRow);
            if (needUpdateFavoriteFlag)
            {
                UpdateFavoriteFlag(rows);
            }
            FeedListRows.Clear();
            foreach (var row in rows)
            {
                FeedListRows.Add(row);
            }
            SelectedFeedIndex = selectedIndex;
            OnPropertyChanged("FeedListRows");
        }

        private void UpdateFavoriteFlag(List<FeedListControlRow> rows)
        {
            foreach (var row in rows)
            {
                if (row != null && row.IsFeed)
                {
                    row.IsFavorite = FavoriteFeedData.GetInstance().ContainsFeed(row.FeedListRowFeed, !isCurveFeed);
                }
            }
        }
    }
}
