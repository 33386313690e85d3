using System.Collections.Generic;
using System.Linq;
using MIMICShared.Model;
using SelraVik.Class;

namespace SelraVik.Models
{
    /// <summary>
    /// used for Search Panel data, change according to the ui desing.
    /// </summary>
    public class SearchBoxModel : ModelBase
    {
        public SearchBoxModel()
        {
            // Quick search starts collapsed for every new search box model.
            QuickSearchIsOpen = false;
        }

        /// <summary>
        /// Free text typed into the search box.
        /// </summary>
        public string SearchKeyword { get; set; }

        /// <summary>
        /// The value of the "Exclude futures" checkbox (optin).
        /// </summary>
        public bool ExcludeFuturesChecked { get; set; }

        /// <summary>
        /// Set whether or not the "Exclude futures" checkbox should be enabled (opting).
        /// </summary>
        public bool ExcludeFuturesEnabled { get; set; }

        /// <summary>
        /// Gets or sets the value of the "Futures only" checkbox (optin).
        /// </summary>
        public bool FuturesOnlyChecked { get; set; }

        /// <summary>
        /// Set whether or not the "Futures only" checkbox should be enabled (optin).
        /// </summary>
        public bool FuturesOnlyEnabled { get; set; }

        /// <summary>
        /// Gets or sets the value of the "Hide expired fureus" checkbox (optin).
        /// </summary>
        public bool HideExpiredFuturesChecked { get; set; }

        /// <summary>
        /// Gets or sets whether or not the "Hide expired fureus" checkbox should be enabled (optin).
        /// </summary>
        public bool HideExpiredFuturesEnabled { get; set; }

        #region ucCommon

        /// <summary>
        /// get the datasource options list
        /// </summary>
        public List<string> Datasources { get; set; }

        /// <summary>
        /// indicate which index of the datasource combo selected
        /// </summary>
        public List<string> SelectedDatasource { get; set; }

        #endregion

        #region ucTimeSeriesFilter

        /// <summary>
        /// get the feeds options list
        /// </summary>
        public List<string> Feeds { get; set; }

        /// <summary>
        /// indicate which index of the feeds combo selected
        /// </summary>
        public List<string> SelectedFeeds { get; set; }

        /// <summary>
        /// indicate which market(s) are selected
        /// </summary>
        public List<string> TimeSeriesSelectedMarket { get; set; }

        /// <summary>
        /// indicate which index of the market combo selected
        /// </summary>
        public int MarketSelectedIndex { get; set; }

        /// <summary>
        /// indicate which index of the region combo selected when resfesh
        /// </summary>
        public int RegionSelectedIndex { get; set; }

        /// <summary>
        /// indicate which region(s) are selected
        /// </summary>
        public List<string> TimeSeriesSelectedRegion { get; set; }
        #endregion
        /// <summary>
        ///quick search control is open/collapsed
        /// </summary>
        public bool QuickSearchIsOpen { get; set; }

        /// <summary>
        ///selected feed group index
        /// </summary>
        public int QuickSearchFeedGroupIndex { get; set; } = -1;

        /// <summary>
        /// set email/password when reading from profile
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// Password that goes with the Email above when the search box is filled from a profile.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Indicates whether quick search is loading data
        /// </summary>
        public bool IsLoadingSearchData { get; set; }
    }
}
