/*
 * Shows favorite symbol groups and feed groups as a tree and offers import and export commands for
 * the favorite data. The tree is rebuilt from FavoriteRootData groups followed by
 * FavoriteCurveFeed feed groups, and the view's ExpandNodes callback then runs if one is set.
 * Picking a group reloads the sibling list view model reached through ParentViewModel. An import
 * extracts the files, reloads both singletons from them, saves the feeds, rebuilds the tree and
 * shows all symbols.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using DevExpress.Mvvm;

using SelraVik.Class;
using SelraVik.Models;
using SelraVik.MPCurve.Class.Favorite;
using MIMICShared;

namespace SelraVik.ViewModels
{
    public class FavoriteRootTreeListControlViewModel : ViewModelBase
    {

        public MarketplaceCurveViewModel ParentViewModel { get; set; }
        public ICommand ItemExport { get; private set; }
        public ICommand ItemImport { get; private set; }

        private ObservableCollection<FavoriteSymbolGroup> _favoriteSymbolGroups = new ObservableCollection<FavoriteSymbolGroup>();
        public FavoriteRootTreeListControlViewModel(MarketplaceCurveViewModel parentVM)
        {
            // Each command passes its parameter straight to the matching method below.
            ItemExport = new DelegateCommand<object>(ExportFavoriteSymbolData);
            ItemImport = new DelegateCommand<object>(ImportFavoriteSymbolData);
            ParentViewModel = parentVM;
            ReloadSymbolGroups();
        }
        public void ExportFavoriteSymbolData(Object obj)
        {
            FavoriteTreeListControlViewModel.ExportFavoriteSymbolData(obj);
        }

        public void ImportFavoriteSymbolData(Object obj)
        {

            // The import is extracted over the files these two singletons load from. A false
            // result stops it before anything is reloaded, so the data in memory stays as it was.
            string symbolFilePath = FavoriteRootData.GetInstance().GetPath();
            string feedFilePath = FavoriteCurveFeed.GetInstance().GetPath();
            
            if (FavoriteTreeListControlViewModel.ExtractImportData(symbolFilePath, feedFilePath) == false)
            {
                return;
            }
            // Reload happens only after extraction, so both singletons read the imported files;
            // the feeds are then saved again.
            FavoriteRootData.GetInstance().LoadSymbols(true);
            FavoriteCurveFeed.GetInstance().LoadFeeds(true, false);
            FavoriteCurveFeed.GetInstance().SaveFeeds(false);
            ReloadSymbolGroups();
            //Reload all symbols
            ReloadFavoriteSymbols(FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID);
            MessageBox.Show("Finished import favorite symbol data. ", "Import Finished", MessageBoxButton.OK, MessageBoxImage.Information);
        }


       
        /// <summary>
        /// The root group has no symbol list of its own, so choosing it leaves the list view as it
        /// is.
        /// </summary>
        public void ReloadFavoriteSymbols(string id)
        {
            if(id == FavoriteSymbolData.ROOT_GROUP_ID)
            {
                return;
            }
            ParentViewModel.FavoriteRootListControlViewModel.ReloadSymbols(id);
        }
        /// <summary>
        /// Optional callback set from outside; it runs after each rebuild so the tree can expand
        /// its nodes again once the collection has been refilled.
        /// </summary>
        public Action ExpandNodes;
        public void ReloadSymbolGroups()
        {
            // Unlike the list view, no group is left out here; the whole set is shown as a tree.
            List<FavoriteSymbolGroup> groups = FavoriteRootData.GetInstance().GetAllSymbolGroups(true);
            FavoriteSymbolGroups.Clear();
            foreach (var g in groups)
            {
                FavoriteSymbolGroups.Add(g);
            }
            ReloadFeedGroups();
            if(ExpandNodes != null)
            {
                ExpandNodes();
            }
        }

        private void ReloadFeedGroups()
        {

            var groupFeeds = FavoriteCurveFeed.GetInstance().GetAllFeedGroups(true);
            foreach (var g in groupFeeds)
            {
                FavoriteSymbolGroups.Add(g);
            }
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
        private FavoriteSymbolGroup _favoriteSymbolGroupSelected;

        public FavoriteSymbolGroup FavoriteSymbolGroupSelected
        {
            get { return _favoriteSymbolGroupSelected; }
            set
            {
                _favoriteSymbolGroupSelected = value;
                RaisePropertyChanged("FavoriteSymbolGroupSelected");
            }
        }

        /// <summary>
        /// Passes the new group name and its parent id to FavoriteRootData.AddSymbol, then rebuilds
        /// the tree so the new node appears and ExpandNodes runs.
        /// </summary>
        public void AddNewGroup(string groupName, string selectedGroupId, bool isSubfolderOfRootGroup = false)
        {
            FavoriteRootData.GetInstance().AddSymbol(groupName, selectedGroupId, isSubfolderOfRootGroup);
            ReloadSymbolGroups();
        }
    }
    
}
