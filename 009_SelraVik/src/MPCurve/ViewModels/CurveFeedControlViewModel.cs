/*
 * Backs a feed picker. A CurveFeedModel holds the feed names and the current selection, and an
 * observable list of CurveFeedRow mirrors those names for display, with a favorite flag on each
 * row. LoadFeeds replaces the names, selects the first one and rebuilds the rows, reading favorite
 * flags from the FavoriteCurveFeed singleton. Row lists are refreshed by clearing them and
 * re-adding the row objects, with change notifications raised through ViewModelBase.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelraVik.MPCurve.Class.Favorite;
using SelraVik.MPCurve.Models;
using MIMICWPFLib.ViewModel;

namespace SelraVik.MPCurve.ViewModels
{
    public class CurveFeedControlViewModel : ViewModelBase
    {
        public CurveFeedModel Model { get; set; }

        public string SelectedFeedName
        {
            get { return Model.SelectedFeedName; }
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

        public int SelectedFeedIndex
        {
            get { return Model.SelectedFeedIndex; }
            // Out-of-range values are ignored and keep the previous index and name; with three
            // feeds, -1 or 3 change nothing. A valid index also updates SelectedFeedName.
            set
            {
                if (value < 0 || Model.Feeds == null || Model.Feeds.Count == 0 || Model.Feeds.Count <= value)
                {
                    return;
                }
                Model.SelectedFeedIndex = value;
                Model.SelectedFeedName = Model.Feeds[value];
                OnPropertyChanged("SelectedFeedIndex");
            }
        }

        private ObservableCollection<CurveFeedRow> _curveFeedRows = new ObservableCollection<CurveFeedRow>();

        public ObservableCollection<CurveFeedRow> CurveFeedRows
        {
            get { return _curveFeedRows; }
            set
            {
                _curveFeedRows = value;
                OnPropertyChanged("CurveFeedRows");
            }
        }

        /// <summary>
        /// Starts with one placeholder entry in both Feeds and the rows, marked as not a feed.
        /// SelectedFeedIndex stays at its default 0, and SelectedFeedName stays null because the
        /// setter is never run here.
        /// </summary>
        public CurveFeedControlViewModel()
        {
            Model = new CurveFeedModel();
            Feeds = new List<string> { "** Select a Feed **" };

            var placeholderRow = new CurveFeedRow
            {
                IsFavorite = false,
                IsFeed = false,
                CurveFeedRowFeed = "** Select a Feed **"
            };
            CurveFeedRows = new ObservableCollection<CurveFeedRow> { placeholderRow };
        }

        /// <summary>
        /// Clears the previous list object in place before replacing it, so any other holder of
        /// that list sees it emptied. With a null or empty argument, the selection is left as it
        /// was. Rows are built from the new names and flagged against the favorites before they are
        /// added.
        /// </summary>
        public void LoadFeeds(List<string> feeds)
        {
            if (Feeds != null)
            {
                Feeds.Clear();
            }

            Feeds = feeds ?? new List<string>();

            if ((feeds != null) && (feeds.Count > 0))
            {
                SelectedFeedIndex = 0;
            }

            CurveFeedRows.Clear();

            var curveFeedList = new List<CurveFeedRow>();
            BuildCurveFeedRowsList(curveFeedList);
            UpdateFavoriteFlag(curveFeedList);
            foreach (var row in curveFeedList)
            {
                CurveFeedRows.Add(row);
            }
        }

        /// <summary>
        /// Fills the list passed in and returns that same list; the placeholder text becomes a
        /// non-feed row. Every entry must be non-null, because Equals is called on it.
        /// </summary>
        private List<CurveFeedRow> BuildCurveFeedRowsList(List<CurveFeedRow> curveFeedRowList)
        {
            foreach (var feed in Feeds)
            {
                var curveFeedRow = new CurveFeedRow();

                if (feed.Equals("** Select a Feed **"))
                {
                    curveFeedRow.IsFeed = false;
                }

                curveFeedRow.CurveFeedRowFeed = feed;
                curveFeedRow.IsFavorite = false;
                
                curveFeedRowList.Add(curveFeedRow);
            }

            return curveFeedRowList;
        }

        /// <summary>
        /// Reads the row's position before clearing, because after Clear IndexOf would return -1
        /// and the setter would ignore it. A row not found in the list also leaves the selection
        /// unchanged. The same row objects are re-added, with their favorite flags refreshed only
        /// when asked.
        /// </summary>
        public void UpdateFeedFavorite(CurveFeedRow selectedRow, bool needUpdateFavoriteFlag = false)
        {
            // update favorite
            var curveFeedListData = CurveFeedRows.ToList();
            SelectedFeedIndex = CurveFeedRows.IndexOf(selectedRow);

            CurveFeedRows.Clear();

            if (needUpdateFavoriteFlag)
            {
                UpdateFavoriteFlag(curveFeedListData);
            }

            foreach (var row in curveFeedListData)
            {
                CurveFeedRows.Add(row);
            }

            // need to selected updated index of row after add/delete favorite
            OnPropertyChanged("SelectedFeedIndex");
            OnPropertyChanged("CurveFeedRows");
        }

        /// <summary>
        /// Skips null rows and overwrites the flag on every other row from the favorites store, so
        /// stale true values are cleared as well.
        /// </summary>
        public static void UpdateFavoriteFlag(List<CurveFeedRow> curveFeedListData)
        {
            foreach (var dataRow in curveFeedListData)
            {
                if (dataRow != null)
                {
                    if (FavoriteCurveFeed.GetInstance().ContainsFeed(dataRow.CurveFeedRowFeed, false))
                    {
                        dataRow.IsFavorite = true;
                    }
                    else
                    {
                        dataRow.IsFavorite = false;
                    }
                }
            }
        }

        public void SetSelectedFeed(string selectedFeedName)
        {
            // A null or empty name selects index 0; a name not in Feeds gives -1, which the setter
            // ignores.
            SelectedFeedIndex = string.IsNullOrEmpty(selectedFeedName) ? 0 : Feeds.IndexOf(selectedFeedName);
        }
    }
}
