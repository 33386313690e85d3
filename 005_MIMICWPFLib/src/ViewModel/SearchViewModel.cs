using System.Windows.Input;
using Unity;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// View model of the search box. Its commands are the add-in's global commands, which the
    /// search results view model carries out.
    /// </summary>
    public class SearchViewModel : MIMICViewModel
    {
        private readonly IUnityContainer unityContainer;
        private readonly AddInCommandProxy _commandProxy;
        private string _searchText = string.Empty;
        private bool _displayGOContextMenu;

        public SearchViewModel(IUnityContainer unityContainer, AddInCommandProxy commandProxy)
        {
            this.unityContainer = unityContainer;
            _commandProxy = commandProxy;
            DisplayName = "Search";
        }

        public ICommand SearchCommand
        {
            get { return _commandProxy.SearchCommand; }
        }

        public ICommand AddToBasketCommand
        {
            get { return _commandProxy.AddToBasketCommand; }
        }

        public ICommand GoClickedCommand
        {
            get { return _commandProxy.GoClickedCommand; }
        }

        /// <summary>
        /// The text typed in the search box.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// False for LIMFX and LIMCS: the add-to-basket choices of the search menu are then off.
        /// </summary>
        public bool DisplayGOContextMenu
        {
            get { return _displayGOContextMenu; }
            set
            {
                if (_displayGOContextMenu == value)
                    return;
                _displayGOContextMenu = value;
                OnPropertyChanged("DisplayGOContextMenu");
            }
        }
    }
}
