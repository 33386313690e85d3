/*
 * Keeps a bindable list of history symbols loaded from the shared HistorySymbolData instance and
 * links row selection and basket adds to the parent time-series view model. ReloadSymbols and
 * NotifySymbolListChanged refill the list in place rather than replacing it, so views bound to the
 * collection keep the same instance. Adding a row stores it in the history data, reloads the list,
 * and then hands a basket row to the parent's basket view model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using DevExpress.Mvvm;

using SelraVik.Class;
using SelraVik.Models;

namespace SelraVik.ViewModels
{
    public class HistorySymbolListControlViewModel : ViewModelBase
    {
        /// <summary>
        /// The parent is stored before ReloadSymbols runs; the email and password are passed only
        /// to the model.
        /// </summary>
        public HistorySymbolListControlViewModel(string email, string password, MarketplaceTimeSeriesViewModel parentVM)
        {

            ParentViewModel = parentVM;
            Model = new HistorySymbolListControlModel(email, password);
            ReloadSymbols();
        }

        public MarketplaceTimeSeriesViewModel ParentViewModel { get; set; }
        public HistorySymbolListControlModel Model { get; set; }


        private ObservableCollection<SymbolListControlRow> _historySymbolList = new ObservableCollection<SymbolListControlRow>();
        private ObservableCollection<SymbolListControlRow> _HistorySymbolsSelected = new ObservableCollection<SymbolListControlRow>();
        public void NotifySymbolListChanged(bool needUpdateFavoriteFlag = false)
        {
            // A snapshot is taken first because Clear empties the collection the rows are read
            // from.
            List<SymbolListControlRow> clonedList = HistorySymbolList.ToList();
            if (needUpdateFavoriteFlag)
            {
                SymbolListControlViewModel.UpdateFavoriteFlag(clonedList);
            }

            // Clearing and adding back the same rows makes the ObservableCollection raise a reset
            // and one add per row, so bound views redraw rows whose favorite flags changed in
            // place.
            HistorySymbolList.Clear();
            foreach (SymbolListControlRow r in clonedList)
            {
                HistorySymbolList.Add(r);
            }
        }

        public void ReloadSymbols()
        {
            // Refills the existing collection so bindings to this instance see the new symbols.
            var symbolList = HistorySymbolData.GetInstance().GetAllSymbols();
            HistorySymbolList.Clear();
            foreach (var i in symbolList)
            {
                HistorySymbolList.Add(i);
            }
        }
        public ObservableCollection<SymbolListControlRow> HistorySymbolList
        {
            get { return _historySymbolList; }
            set
            {
                _historySymbolList = value;
                RaisePropertyChanged("HistorySymbolList");
            }
        }
        public ObservableCollection<SymbolListControlRow> HistorySymbolsSelected
        {
            get { return _HistorySymbolsSelected; }
            set
            {
                if (_HistorySymbolsSelected == value) return;
                _HistorySymbolsSelected = value;
                RaisePropertyChanged("HistorySymbolsSelected");
            }
        }

        public SymbolListControlRow HistorySymbolSelected
        {
            get
            {
                return Model.HistorySymbolSelected;
            }
            set
            {
                if (Model.HistorySymbolSelected == value) return;
                Model.HistorySymbolSelected = value;
                // Only a null selection has an effect there; a non-null row leaves the preview as
                // it is.
                ClearPreviewPanel(value);
                RaisePropertyChanged("HistorySymbolSelected");
            }
        }

        /// <summary>
        /// Clears the parent's preview only when row is null, meaning the selection was removed.
        /// </summary>
        public void ClearPreviewPanel(SymbolListControlRow row)
        {
            if (row != null)
                return;
            ParentViewModel.SymbolColumnDataViewModel.ClearPreviewPanel();
        }

        public void UpdatePreviewPanel(SymbolListControlRow row)
        {
            if (row == null)
                return;
            // Wraps the list row in a BasketControlRow, the type the preview panel accepts.
            BasketControlRow basketRow = new BasketControlRow(row);
            ParentViewModel.SymbolColumnDataViewModel.UpdatePreviewPanel(basketRow,true);
        }
    
        public void AddToBasket(SymbolListControlRow row)
        {
            HistorySymbolData.GetInstance().AddSymbol(row);
            // The list is reloaded from the store so it includes the row just added, before the
            // parent's basket receives its own wrapped row.
            ReloadSymbols();
            BasketControlRow brow = new BasketControlRow(row);
            ParentViewModel.BasketControlViewModel.AddSelectedRow(brow);
        }
    }
}
