/*
 * Handles the mouse input of a feed dropdown. Clicking a row's star image flips that row's
 * favorite flag and saves the change to the shared favorite-feed store. It then tells the bound
 * view model and posts a usage event. Clicking the refresh icon asks the parent view model to
 * reload the feed source. Both icons mark their mouse-up events handled, so the release goes no
 * further than the icon.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Utils;
using DevExpress.Xpf.LayoutControl;
using SelraVik.Class;
using SelraVik.ViewModels;
using SelraVik.MPTimeSeries.Models;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for FeedControl.xaml
    /// </summary>
    public partial class FeedControl
    {
        public FeedControl()
        {
            InitializeComponent();
        }

        public void ProcessClose()
        {
            
        }

        /// <summary>
        /// Resolves the view model from DataContext on each access, so it is null when the context
        /// is not a FeedControlViewModel.
        /// </summary>
        private FeedControlViewModel ViewModel
        {
            get { return DataContext as FeedControlViewModel; }
        }

        #region star

        //default: MouseDown does not leave the dropDown open
        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere but the star image lets the popup close as usual. A click on the
            // star leaves StaysPopupOpen as it is, so toggling a favorite does not close the
            // dropdown.
            if (!(e.OriginalSource is Image))
            {
                DxCbeFeed.StaysPopupOpen = false;
            }
        }

        //click the star to change IsFavorite
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cast assumes the clicked Image is bound to a FeedListControlRow; any other
            // DataContext makes the cast throw.
            FeedListControlRow row =
                (FeedListControlRow) (e.OriginalSource as Image).DataContext;
            row.IsFavorite = !row.IsFavorite;

            string feed = row.FeedListRowFeed;
            // The favorite store is given a feed built only from the row's feed name, the favorite
            // data source and an empty group set.
            Feed sf = new Feed()
            {
                DataSource = MPTimeSeries.Class.Favorite.FavoriteFeedData.FAVORITE_FEEDS,
                Name = feed,
                GroupIDs = new HashSet<string>()
            };
            // The flag has already been flipped, so true here means the user has just starred the
            // feed.
            if (row.IsFavorite)
            {
                MPTimeSeries.Class.Favorite.FavoriteFeedData.GetInstance().AddFeed(sf, true);
            }
            else
            {
                MPTimeSeries.Class.Favorite.FavoriteFeedData.GetInstance().DeleteFeed(sf, true);
            }

            // Runs after the store is updated, so the view model sees the new favorite state.
            ViewModel.UpdateFeedFavorite(row, false);

            Utils.UsageTrackingUtils.PostSeriesFavriteFeedUsage();
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        #endregion star

        #region refresh
        private void RefreshIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.parVM.RefreshFeedSourceForSeries();
        }

        private void RefreshIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        #endregion refresh
    }
}
