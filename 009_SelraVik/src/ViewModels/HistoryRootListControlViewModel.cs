/*
 * Lists the history roots held by the HistoryRootData singleton and forwards basket and
 * favorite-flag work to the parent view model. ReloadSymbols fetches fresh rows, while
 * NotifySymbolListChanged re-adds the rows already shown so bound views redraw them. Both refill
 * the same collection instance instead of assigning a new one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;

using DevExpress.Mvvm;

using SelraVik.ViewModels;
using SelraVik.Models;
using SelraVik.Class;

using System.Linq;
namespace SelraVik.ViewModels
{
    public class HistoryRootListControlViewModel : ViewModelBase
    {
        public MarketplaceCurveViewModel ParentViewModel { get; set; }
        public HistoryRootListControlModel Model { get; set; }

        private ObservableCollection<RootObj> _historySymbolList = new ObservableCollection<RootObj>();
        private ObservableCollection<RootObj> _HistorySymbolsSelected = new ObservableCollection<RootObj>();
        public HistoryRootListControlViewModel(string email, string password, MarketplaceCurveViewModel parentVM)
        {
            ParentViewModel = parentVM;
            Model = new HistoryRootListControlModel(email, password);
            ReloadSymbols();
        }
        /// <summary>
        /// Takes a copy with ToList before Clear, because Clear empties the collection the rows are
        /// read from. For example, three rows shown are copied, cleared and re-added as the same
        /// three objects, which makes views redraw them.
        /// </summary>
        public void NotifySymbolListChanged(bool needUpdateFavoriteFlag = false)
        {
            List<RootObj> rows = HistorySymbolList.ToList();
            if (needUpdateFavoriteFlag)
            {
                // The parent updates the favorite flags on the copied rows before they are
                // re-added, so the redrawn rows show the update.
                ParentViewModel.UpdateFavoriteFlag(rows);
            }
            HistorySymbolList.Clear();
            foreach (RootObj row in rows)
            {
                HistorySymbolList.Add(row);
            }
        }
        public void ReloadSymbols()
        {
            List<RootObj> rows = HistoryRootData.GetInstance().GetAllRoots();
            HistorySymbolList.Clear();
            foreach (var row in rows)
                HistorySymbolList.Add(row);
        }
        public ObservableCollection<RootObj> HistorySymbolList
        {
            get { return _historySymbolList; }
            set
            {
                _historySymbolList = value;
                RaisePropertyChanged("HistorySymbolList");
            }
        }
        public ObservableCollection<RootObj> HistorySymbolsSelected
        {
            get { return _HistorySymbolsSelected; }
            set
            {
                if (_HistorySymbolsSelected == value) return;
                _HistorySymbolsSelected = value;
                RaisePropertyChanged("HistorySymbolsSelected");
            }
        }

        public RootObj HistorySymbolSelected
        {
            // Selection is kept on the model, not on this view model.
            get { return Model.HistorySymbolSelected; }
            set
            {
                if (Model.HistorySymbolSelected == value) return;
                Model.HistorySymbolSelected = value;
                RaisePropertyChanged("HistorySymbolSelected");
            }
        }
        /// <summary>
        /// Sends the single row to the parent as a one-item list, then reloads from HistoryRootData
        /// so any change the add made to history is shown.
        /// </summary>
        public void AddToBasket(RootObj row)
        {
            ParentViewModel.AddBasketRow(new List<RootObj> { row });
            ReloadSymbols();
        }
    }
}
