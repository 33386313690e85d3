/*
 * View model for the search tab. A request comes from either of two commands or from a UI event;
 * the old results are cleared, and then either a text search runs through the search service or a
 * single symbol is looked up through the relation info service. Both paths end in
 * OnSearchComplete, which moves the results to the dispatcher thread, fills Relations and selects
 * the first item. SearchState keeps requests from overlapping: AddOrSearch sets PROCESSING, and
 * further requests are ignored until the UI-thread completion sets COMPLETE.
 */
using MIMICShared.Model;
using MIMICShared.Services;
using MIMICShared.ViewModel;
using MIMICWPFLib.Infrastructure;
using MIMICWPFLib.Model;
using MIMICWPFLib.Services;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MIMICWPFLib.ViewModel
{
    public class SearchResultViewModel : RelationListViewModelBase<RelationItem>, ITabControl
    {
        /// <summary>
        /// Backing field for SearchState; CanSearch reads it directly.
        /// </summary>
        private SearchState _state;
        private string _statustext;
        protected readonly AddInCommandProxy _commandProxy;
        private bool _isSearch;
        /// <summary>
        /// Trimmed text of the current request, read later by the completion callbacks for lookups
        /// and messages; the PROCESSING guard stops a new request from replacing it mid-flight.
        /// </summary>
        private string _searchingsymbol;
        /// <summary>
        /// When false, Go always does a plain search, and the basket-add overrides do nothing.
        /// </summary>
        protected bool _displayGOContextMenu;

        public DelegateCommand<object> SearchCommand { get; private set; }
        public DelegateCommand<object> GoClickedCommand { get; protected set; }

        public SearchResultViewModel(IUnityContainer unityContainer,
            AddInCommandProxy commandProxy)
            : base(unityContainer)
        {
            _commandProxy = commandProxy;
            // Registering with the proxy's composite commands lets a command invoked through the
            // proxy reach this instance.
            SearchCommand = new DelegateCommand<object>(Search, CanSearch);
            _commandProxy.SearchCommand.RegisterCommand(SearchCommand);

            GoClickedCommand = new DelegateCommand<object>(GoClicked, CanSearch);
            _commandProxy.GoClickedCommand.RegisterCommand(GoClickedCommand);

            _statustext = string.Empty;
            _state = SearchState.IDLE;
            // Requests raised as events go through the same Search handler, so the same PROCESSING
            // guard applies to them.
            eventAggregator.GetEvent<SearchUIEvent>().Subscribe(Search);

            _isSearch = false;
            _searchingsymbol = string.Empty;
        }

        protected void SearchRelation()
        {
            StatusText = "Searching ... ";

            // The service is resolved on every call. Results arrive later through
            // OnSearchComplete, and the count passed comes from user settings.
            unityContainer.Resolve<ISearchService>().BeginSearch(
                _searchingsymbol,
                OnSearchComplete, UserSettings.SearchResultCount);
        }

        private void OnSearchComplete(IEnumerable<RelationItem> newRels)
        {
            // The callback may arrive off the UI thread, so Relations and bound properties are
            // changed only inside the dispatched call.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new System.Action<IEnumerable<RelationItem>>(OnSearchCompleteUIThread), newRels);
        }

        private void OnSearchCompleteUIThread(IEnumerable<RelationItem> newRels)
        {
            // Setting COMPLETE re-enables SearchCommand through the SearchState setter, so from
            // here on a new AddOrSearch is accepted.
            SearchState = SearchState.COMPLETE;
            eventAggregator.GetEvent<SearchEvent>().Publish(SearchState);

            foreach (var rel in newRels)
            {
                Relations.Add(rel);
            }

            // Set the first one as SELECTED
            if (Relations.Count == 0)
            {
                // An empty list only changes the status text; a non-empty one leaves it as it was
                // and selects the first item in both selection properties.
                StatusText = "No results found.";
            }
            else
            {
                ListSelection = Relations[0];
                ListSelections.Clear();
                ListSelections.Add(Relations[0]);
            }
            // Raised after the list has been filled so that bindings on RelationsExist re-read it.
            OnPropertyChanged("RelationsExist");
        }

        protected virtual void GoClicked(object obj)
        {
            // Arguments that are not a SearchParameter are ignored. With the context menu hidden
            // this is always a plain search. Otherwise the option string picks the type; for
            // example "Add to Basket" gives Add, which goes through FindRelation, while an
            // unmatched string does nothing.
            PreCommandExecute();

            SearchParameter parameter = obj as SearchParameter;

            if (parameter == null)
                return;

            if(!DisplayGOContextMenu)
            {
                parameter.Type = SearchType.Search;
                AddOrSearch(parameter);
                return;
            }

            switch (UserSettings.SelectedGoOption)
            {
                case "Add and Search":
                    parameter.Type = SearchType.AddSearch;
                    AddOrSearch(parameter);
                    break;
                case "Add to Basket":
                    parameter.Type = SearchType.Add;
                    AddOrSearch(parameter);
                    break;
                case "Search":
                    parameter.Type = SearchType.Search;
                    AddOrSearch(parameter);
                    break;
                default:
                    break;
            }
        }

        private void Search(object obj)
        {
            PreCommandExecute();

            SearchParameter parameter = obj as SearchParameter;

            if (parameter == null)
                return;

            // The caller's Type is used as it is, with no Go option mapping.
            AddOrSearch(parameter);
        }

        protected void AddOrSearch(SearchParameter searchParameter)
        {
            // A request that arrives while one is running is dropped, not queued.
            if (SearchState == SearchState.PROCESSING)
                return;

            SearchState = SearchState.PROCESSING;

            Relations.Clear();
            ListSelection = null;
            ListSelections = null;
            OnPropertyChanged("RelationsExist");
            // A null Text throws here, because Trim is called on it.
            _searchingsymbol = searchParameter.Text.Trim();

            // Records AddSearch so that FindRelationComplete can fall back to a text search when
            // the lookup fails.
            if (searchParameter.Type == SearchType.AddSearch)
                _isSearch = true;
            else
                _isSearch = false;

            // Only a plain Search publishes the state and searches right away; Add and AddSearch
            // first look up the exact symbol.
            if (searchParameter.Type == SearchType.Search)
            {
                eventAggregator.GetEvent<SearchEvent>().Publish(SearchState);
                SearchRelation();
            }

            else
                FindRelation();
        }

        protected bool CanSearch(object arg)
        {
            return _state != SearchState.PROCESSING;
        }

        private void FindRelation()
        {
            unityContainer.Resolve<IRelInfoService>().GetRelInfoLite(
                _searchingsymbol,
                FindRelationComplete
                );
        }

        /// <summary>
        /// If the symbol is found, that one item becomes the result list and is published to the
        /// basket; for AddSearch a notification also offers to remove it and search. If it is not
        /// found, AddSearch falls back to a text search while still PROCESSING, and Add completes
        /// with an empty list and shows an error box.
        /// </summary>
        private void FindRelationComplete(RelationItem info)
        {
            if (info != null)
            {
                var newRels = new List<RelationItem>();
                newRels.Add(info);
                OnSearchComplete(newRels);

                eventAggregator.GetEvent<AddToBasket>().Publish(info);

                if (_isSearch)
                {
                    string result = string.Format("{0} added to basket.", _searchingsymbol);
                    SetupNotificationbar(result,
                        "Did you want to search instead?",
                        "Remove and Search", CommandType.removesearch, _searchingsymbol);
                }
            }
            else
            {
                if (_isSearch)
                {
                    eventAggregator.GetEvent<SearchEvent>().Publish(SearchState);
                    SearchRelation();
                }
                else
                {
                    var newRels = new List<RelationItem>();
                    OnSearchComplete(newRels);

                    MessageBox.Show(string.Format("{0} does not exist.", _searchingsymbol),
                        "Invalid symbol",
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        public virtual bool DisplayGOContextMenu
        {
            get
            {
                return _displayGOContextMenu;
            }
            set
            {
                if (_displayGOContextMenu != value)
                {
                    _displayGOContextMenu = value;
                    OnPropertyChanged("DisplayGOContextMenu");
                }
            }
        }

        public string StatusText
        {
            get { return _statustext; }
            set
            {
                _statustext = value;
                OnPropertyChanged("StatusText");
            }
        }
        /// <summary>
        /// The setter raises no PropertyChanged; it only refreshes SearchCommand's can-execute
        /// state.
        /// </summary>
        public SearchState SearchState
        {
            get { return _state; }
            set
            {
                _state = value;
                SearchCommand.RaiseCanExecuteChanged();
            }
        }



        #region bullettin notification bar

        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        private UserSettingsViewModel UserSettings
        {
            get
            {
                return unityContainer.Resolve<UserSettingsViewModel>();
            }
        }

        /// <summary>
        /// Fills the shared notificationModel, and setting ShowNotificationBar makes the bar appear
        /// with these texts and the remedy command type.
        /// </summary>
        private void SetupNotificationbar(string result, string question, string commandtext,
            CommandType type, string symbol)
        {
            notificationModel.Result = result;
            notificationModel.Question = question;
            notificationModel.RemedyCommandText = commandtext;
            notificationModel.type = type;
            notificationModel.ShowNotificationBar = true;
            notificationModel.Symbol = symbol;
        }

        //Overriding the base's two methods to account for the DisplayGoContextMenu ...

        public override void BulkAddToBasket()
        {
            // Bulk adds from the result list are blocked while the Go context menu is hidden.
            if (!DisplayGOContextMenu)
                return;

            base.BulkAddToBasket();
        }
        protected override void AddToBasket(object obj)
        {
            // Single adds follow the same rule as BulkAddToBasket.
            if (!DisplayGOContextMenu)
                return;

            base.AddToBasket(obj);
        }
        #endregion

        #region ITabControl
        /// <summary>
        /// ITabControl members: a fixed header, and the tab is always visible.
        /// </summary>
        public string Header
        {
            get
            {
                return "Search";
            }
        }

        public bool IsVisible
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
