/*
 * Holds settable references to the basket, search, search-result and recent-relations view models
 * behind IViewProxy.
 */
namespace MIMICWPFLib.ViewModel
{
    public class ViewModelProxy : IViewProxy
    {
        private BasketViewModel _basketviewmodel;
        /// <summary>
        /// Plain storage with no logic. Each property stays null until assigned, and TreeViewModel
        /// reads BasketViewModel from here to add completed relations.
        /// </summary>
        public BasketViewModel BasketViewModel { get { return this._basketviewmodel; } set { this._basketviewmodel = value; } }

        private SearchViewModel _searchviewmodel;
        public SearchViewModel SearchViewModel { get { return this._searchviewmodel; } set { this._searchviewmodel = value; } }

        private SearchResultViewModel _searchresultviewmodel;
        public SearchResultViewModel SearchResultsViewModel { get { return this._searchresultviewmodel; } set { this._searchresultviewmodel = value; } }

        private RecentRelationsViewModel _recentrelviewmodel;
        public RecentRelationsViewModel RecentRelationsViewModel { get { return this._recentrelviewmodel; } set { this._recentrelviewmodel = value; } }
    }
}
