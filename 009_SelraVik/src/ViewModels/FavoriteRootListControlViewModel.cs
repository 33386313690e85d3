/*
 * Shows the favorite symbols of one group as a list and offers the other groups as targets, with
 * data from the FavoriteRootData and FavoriteCurveFeed singletons. ReloadSymbols records the group
 * to show, rebuilds the target-group list without it and then refills the symbol list. Deleting a
 * row either removes the symbol outright or only drops it from the current group, and then
 * reloads. The collections are cleared and refilled in place rather than replaced, so bound views
 * keep the same instances.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using SelraVik.ViewModels;
using SelraVik.Models;
using SelraVik.Class;
using SelraVik.MPCurve.Class.Favorite;
namespace SelraVik.ViewModels
{
    public class FavoriteRootListControlViewModel : ViewModelBase
    {
        public MarketplaceCurveViewModel ParentViewModel { get; set; }
        public FavoriteRootListControlModel Model { get; set; }

        /// <summary>
        /// Group whose symbols are listed. It also decides which group is left out of
        /// FavoriteSymbolGroups and how ProcessDeleteRow treats a row.
        /// </summary>
        private string CurrentGroupId = FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID;
        private ObservableCollection<FavoriteSymbol> _favoriteSymbolList = new ObservableCollection<FavoriteSymbol>();
        private ObservableCollection<FavoriteSymbol> _favoriteSymbolsSelected = new ObservableCollection<FavoriteSymbol>();

        private ObservableCollection<FavoriteSymbolGroup> _favoriteSymbolGroups = new ObservableCollection<FavoriteSymbolGroup>();
        

        public FavoriteRootListControlViewModel(string email,string password, MarketplaceCurveViewModel parentVM)
        {
            ParentViewModel = parentVM;
            Model = new FavoriteRootListControlModel(email, password);
            ReloadSymbols(FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID);
        }
        
        public void ReloadSymbols(string id)
        {
            // Must be set before ReloadSymbolGroups, which reads CurrentGroupId to leave the shown
            // group out of the target list.
            CurrentGroupId = id;
            // Case-sensitive culture comparison, while the group filters below ignore case.
            bool isAllSymbolGroup = CurrentGroupId.Equals(FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID, StringComparison.CurrentCulture);
            ReloadSymbolGroups();
            List<FavoriteSymbol> symbols = new List<FavoriteSymbol>();
            if (isAllSymbolGroup)
            {
                symbols = FavoriteRootData.GetInstance().GetAllSymbols();
            }
            else
            {
                symbols = FavoriteRootData.GetInstance().GetAllSymbols(id);
            }
            // Clears and refills the existing collection instead of using the setter, so no
            // FavoriteSymbolList change is raised and views see a reset followed by one add per
            // symbol.
            FavoriteSymbolList.Clear();
            foreach (FavoriteSymbol symbol in symbols)
            {
                FavoriteSymbolList.Add(symbol);
            }
        }
        public ObservableCollection<FavoriteSymbol> FavoriteSymbolList
        {
            get { return _favoriteSymbolList; }
            set
            {
                _favoriteSymbolList = value;
                RaisePropertyChanged("FavoriteSymbolList");
            }
        }
        public ObservableCollection<FavoriteSymbol> FavoriteSymbolsSelected
        {
            get { return _favoriteSymbolsSelected; }
            set
            {
                if (_favoriteSymbolsSelected == value) return;
                _favoriteSymbolsSelected = value;
                RaisePropertyChanged("FavoriteSymbolsSelected");
            }
        }

        public FavoriteSymbol FavoriteSymbolSelected
        {
            // Selection is kept on the model, not on this view model.
            get { return Model.FavoriteSymbolSelected; }
            set
            {
                if (Model.FavoriteSymbolSelected == value) return;
                Model.FavoriteSymbolSelected = value;
                RaisePropertyChanged("FavoriteSymbolSelected");
            }
        }
        /// <summary>
        /// A null row does nothing. In the all-symbols group the symbol is deleted for good and its
        /// history entry loses the favorite flag. In any other group only that group id is removed
        /// from the symbol. Both paths then reload the current group.
        /// </summary>
        public void ProcessDeleteRow(FavoriteSymbol row)
        {
            if(row == null)
            {
                return;
            }
            // Plain string equality here, unlike the culture comparison in ReloadSymbols.
            if (CurrentGroupId == FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID)
            {
                FavoriteRootData.GetInstance().DeleteSymbol(row);
                // Wraps the deleted symbol in a RootObj so history can find its entry and clear
                // the favorite flag.
                HistoryRootData.GetInstance().ChangeFavoriteFlag(new RootObj(row), false);
                
            }
            else
            {
                row.DeleteGroupId(CurrentGroupId);
            }

            ReloadSymbols(CurrentGroupId);
        }
        public ObservableCollection<FavoriteSymbolGroup> FavoriteSymbolGroups
        {
            get { return _favoriteSymbolGroups; }
            set
            {
                _favoriteSymbolGroups = value;
                RaisePropertyChanged("FavoriteSymbolGroups");
            }
        }
        /// <summary>
        /// Groups from FavoriteRootData come first and feed groups are appended after them. Both
        /// skip the group now shown, compared without case, so the list offers only other groups.
        /// </summary>
        public void ReloadSymbolGroups()
        {
            List<FavoriteSymbolGroup> groups = FavoriteRootData.GetInstance().GetAllSymbolGroups(false);
            FavoriteSymbolGroups.Clear();
            foreach (var g in groups)
            {
                if (g.GroupId.Equals(CurrentGroupId,StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    FavoriteSymbolGroups.Add(g);
                }
            }
            ReloadFeedGroup();
        }

        /// <summary>
        /// Adds to FavoriteSymbolGroups without clearing it. It relies on ReloadSymbolGroups having
        /// cleared the collection first, and a call on its own would repeat the feed groups.
        /// </summary>
        private void ReloadFeedGroup()
        {
          
            var groupFeeds = FavoriteCurveFeed.GetInstance().GetAllFeedGroups(true);
            foreach(var g in groupFeeds)
            {
                if (g.GroupId.Equals(CurrentGroupId, StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    FavoriteSymbolGroups.Add(g);
                }
            }
        }

        /// <summary>
        /// Only adds the group id to each selected symbol. Nothing is reloaded here, so the list
        /// shown does not change until the next ReloadSymbols.
        /// </summary>
        public void AddToSelectedSymbolsToGroup(string groupId)
        {
            foreach(var symbol in FavoriteSymbolsSelected)
            {
                symbol.AddGroupId(groupId);
            }
        }

    }
}
