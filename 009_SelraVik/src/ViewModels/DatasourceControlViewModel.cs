/*
 * Wraps a model's list of data-source names, selected index and enabled flag, so each property
 * read or write passes straight through to the model and each write raises a change notification
 * under that property's name. The constructor seeds the list with one entry, chosen by whether any
 * favorite feeds exist. SetSelectedDataSource turns a feed name into that feed's data source, then
 * into its position in the list.
 */
using System.Collections.Generic;
using SelraVik.Models;
using MIMICWPFLib.ViewModel;
using SelraVik.Class;
using SelraVik.MPTimeSeries.Class.Favorite;

namespace SelraVik.ViewModels {
    public class DatasourceControlViewModel: ViewModelBase {
        public DatasourceControlModel Model { get; set;}

        public List<string> Datasources
        {
            get
            {
                return Model.Datasources;
            }
            set
            {
                Model.Datasources = value;
                OnPropertyChanged("Datasources");
            }
        }

        public int SelectedDatasourceIndex
        {
            get
            {
                return Model.SelectedDatasourceIndex;
            }
            set
            {
                Model.SelectedDatasourceIndex = value;
                OnPropertyChanged("SelectedDatasourceIndex");
            }
        }

        public bool DataSourceControlEnabled
        {
            get
            {
                return Model.DataSourceControlEnabled;
            }
            set
            {
                Model.DataSourceControlEnabled = value;
                OnPropertyChanged("DataSourceControlEnabled");
            }
        }

        public DatasourceControlViewModel() {
            // Created first because every property setter below writes through Model and would
            // fail while it is null.
            Model = new DatasourceControlModel();
            if (HasFavoriteFeeds())
            {
                Datasources = new List<string>() { FavoriteFeedData.FAVORITE_FEEDS };
            }
            else
            {
                Datasources = new List<string>() { "** Select a Data Source **" };
            }
            DataSourceControlEnabled = true;
        }

        public bool HasFavoriteFeeds()
        {
            // Feeds and symbols are loaded before favorites are counted, so each call runs these
            // loads again.
            FavoriteFeedData.GetInstance().LoadFeeds(false, true);
            FavoriteSymbolData.GetInstance().LoadSymbols(false);

            return FavoriteFeedData.GetInstance().GetAllFavoriteFeed(true).Count > 0;
        }

        public void SetSelectedDataSource(IEnumerable<Feed> feedList, string selectedFeedName)
        {
            // Stays 0 when the name is null or empty, when no feed matches, or when the matched
            // feed's data source is empty.
            int selectedIndex = 0;
            if (!string.IsNullOrEmpty(selectedFeedName))
            {
                string selectedDatasource = string.Empty;
                // Find the datasource name in Feed
                foreach (Feed feed in feedList)
                {
                    if (feed.Name.Equals(selectedFeedName))
                    {
                        selectedDatasource = feed.DataSource;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(selectedDatasource))
                {
                   // IndexOf gives -1 when the data source is not in the list, and that -1 becomes
                   // the selected index.
                   selectedIndex = Datasources.IndexOf(selectedDatasource);
                }
            }

            SelectedDatasourceIndex = selectedIndex;
        }
    }
}
