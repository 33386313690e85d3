/*
 * Shows the favorite symbols of one group and, beside them, the other groups they can be filed
 * into. ReloadSymbols drives everything: it records the group in CurrentGroupId, rebuilds the
 * group list without that group, then refills FavoriteSymbolList from the FavoriteSymbolData
 * singleton. Selection is kept in the Model, and only a null selection clears the parent's preview
 * panel. Deleting depends on the current group: in the all-symbols group the symbol is removed
 * outright, and elsewhere only its membership in that group goes. Either way the current group is
 * then reloaded.
 */
using DevExpress.Mvvm;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.MPCurve.Class.Favorite;
using SelraVik.MPTimeSeries.Class.Favorite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SelraVik.ViewModels
{
    public class FavoriteSymbolListControlViewModel : ViewModelBase
    {
        public MarketplaceTimeSeriesViewModel ParentViewModel { get; set; }
        public FavoriteSymbolListControlModel Model { get; set; }

        /// <summary>
        /// Group whose symbols are listed. ReloadSymbols writes it, and the group filters and
        /// ProcessDeleteRow read it.
        /// </summary>
        String CurrentGroupId = FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID;

        public FavoriteSymbolListControlViewModel(string email, string password, MarketplaceTimeSeriesViewModel parentVM)
        {
            ParentViewModel = parentVM;
            Model = new FavoriteSymbolListControlModel(email, password);
            // The list starts on the all-symbols group.
            ReloadSymbols(FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID);
        }

        public void ReloadSymbols(string id)
        {
            // Must be assigned before ReloadSymbolGroups runs, because that method leaves out the
            // group matching CurrentGroupId.
            CurrentGroupId = id;
            bool allGroup = CurrentGroupId.Equals(FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID, StringComparison.CurrentCulture);
            ReloadSymbolGroups();
            List<FavoriteSymbol> symbols = new List<FavoriteSymbol>();
            if (allGroup)
            {
                symbols = FavoriteSymbolData.GetInstance().GetAllSymbols();
            }
            else
            {
                symbols = FavoriteSymbolData.GetInstance().GetAllSymbols(id);
            }
            // The existing collection is cleared and refilled in place, so views bound to it get
            // Clear and Add notifications without the property setter being used.
            FavoriteSymbolList.Clear();
            foreach (FavoriteSymbol row in symbols)
            {
                FavoriteSymbolList.Add(row);
            }
        }
        private ObservableCollection<FavoriteSymbol> _favoriteSymbolList = new ObservableCollection<FavoriteSymbol>();
        public ObservableCollection<FavoriteSymbol> FavoriteSymbolList
        {
            get
            {
                return _favoriteSymbolList;
            }
            set
            {
                _favoriteSymbolList = value;
                RaisePropertyChanged("FavoriteSymbolList");
            }
        }
        private ObservableCollection<FavoriteSymbol> _favoriteSymbolsSelected = new ObservableCollection<FavoriteSymbol>();
        public ObservableCollection<FavoriteSymbol> FavoriteSymbolsSelected
        {
            get
            {
                return _favoriteSymbolsSelected;
            }
            set
            {
                if (_favoriteSymbolsSelected == value)
                {
                    return;
                }
                _favoriteSymbolsSelected = value;
                RaisePropertyChanged("FavoriteSymbolsSelected");
            }
        }

        /// <summary>
        /// A non-null selection only updates the Model. UpdatePreviewPanel is a separate call, and
        /// ClearPreviewPanel acts on null alone.
        /// </summary>
        public FavoriteSymbol FavoriteSymbolSelected
        {
            get
            {
                return Model.FavoriteSymbolSelected;
            }
            set
            {
                if (Model.FavoriteSymbolSelected == value)
                {
                    return;
                }
                Model.FavoriteSymbolSelected = value;
                ClearPreviewPanel(value);
                RaisePropertyChanged("FavoriteSymbolSelected");
            }
        }
        /// <summary>
        /// Any non-null row returns at once, so only a cleared selection empties the parent's
        /// preview panel.
        /// </summary>
        public void ClearPreviewPanel(FavoriteSymbol row)
        {
            if (row != null)
            {
                return;
            }
            ParentViewModel.SymbolColumnDataViewModel.ClearPreviewPanel();
        }
        /// <summary>
        /// The favorite is wrapped in a BasketControlRow because the parent's
        /// SymbolColumnDataViewModel previews basket rows. A null row is ignored.
        /// </summary>
        public void UpdatePreviewPanel(FavoriteSymbol row)
        {
            if (row == null)
            {
                return;
            }
            var basketRow = new BasketControlRow(row);
            ParentViewModel.SymbolColumnDataViewModel.UpdatePreviewPanel(basketRow);
        }
        public void ProcessDeleteRow(FavoriteSymbol row)
        {
            if (row == null)
            {
                return;
            }
            // In the all-symbols group the symbol is deleted from the favorites and its favorite
            // flag in the history data is turned off.
            if (CurrentGroupId == FavoriteSymbolData.ALL_SYMBOLS_GROUP_ID)
            {
                FavoriteSymbolData.GetInstance().DeleteSymbol(row);
                HistorySymbolData.GetInstance().ChangeFavoriteFlag(new SymbolListControlRow(row), false);
            }
            else
            {
                // In any other group the symbol stays a favorite and only loses this group id.
                row.DeleteGroupId(CurrentGroupId);
            }

            ReloadSymbols(CurrentGroupId);
        }

        public ObservableCollection<FavoriteSymbolGroup> FavoriteSymbolGroups
        {
            get
            {
                return _favoriteSymbolGroups;
            }
            set
            {
                _favoriteSymbolGroups = value;
                RaisePropertyChanged("FavoriteSymbolGroups");
            }
        }

        private ObservableCollection<FavoriteSymbolGroup> _favoriteSymbolGroups = new ObservableCollection<FavoriteSymbolGroup>();
        /// <summary>
        /// Rebuilds the groups from scratch: it clears the collection, adds the symbol groups, then
        /// appends the feed groups. Both kinds skip the group equal to CurrentGroupId, ignoring
        /// case.
        /// </summary>
        public void ReloadSymbolGroups()
        {
            var groups = FavoriteSymbolData.GetInstance().GetAllSymbolGroups(false);
            FavoriteSymbolGroups.Clear();
            foreach (FavoriteSymbolGroup group in groups)
            {
                if (!group.GroupId.Equals(this.CurrentGroupId, StringComparison.InvariantCultureIgnoreCase))
                {
                    FavoriteSymbolGroups.Add(group);
                }
            }

            ReloadFeedGroup();
        }

        /// <summary>
        /// Appends to FavoriteSymbolGroups without clearing it, so it relies on ReloadSymbolGroups
        /// having cleared the collection first.
        /// </summary>
        private void ReloadFeedGroup()
        {
            var groups = FavoriteFeedData.GetInstance().GetAllFeedGroups(true);
            foreach (FavoriteSymbolGroup group in groups)
            {
                if (!group.GroupId.Equals(this.CurrentGroupId, StringComparison.InvariantCultureIgnoreCase))
                {
                    FavoriteSymbolGroups.Add(group);
                }
            }
        }

        public void AddToBasket(FavoriteSymbol row)
        {
            ParentViewModel.BasketControlViewModel.AddSelectedFavoriteRow(new SymbolListControlRow(row));
        }
        /// <summary>
        /// Tags every symbol in FavoriteSymbolsSelected with the group id. No reload follows here,
        /// so the shown list is not refreshed by this call.
        /// </summary>
        public void AddToSelectedSymbolsToGroup(string groupId)
        {
            foreach (FavoriteSymbol symbol in FavoriteSymbolsSelected)
            {
                symbol.AddGroupId(groupId);
            }
        }
    }
}
