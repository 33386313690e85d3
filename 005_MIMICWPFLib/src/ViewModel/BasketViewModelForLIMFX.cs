using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Unity;
using MIMICShared.Model;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Basket of the table (LIMFX) and curve (LIMCS) formulas. Besides the relations it holds
    /// free-text queries typed by the user; a LIMFX formula is written with both.
    /// </summary>
    public class BasketViewModelForLIMFX : BasketViewModel
    {
        private readonly ObservableCollection<string> _queries = new ObservableCollection<string>();
        private string _enteredQuery;

        public BasketViewModelForLIMFX(IUnityContainer unityContainer)
            : base(unityContainer)
        {
            _queries.CollectionChanged += (sender, e) => RaiseCanExecuteChanged();
        }

        public ObservableCollection<string> Queries
        {
            get { return _queries; }
        }

        public string EnteredQuery
        {
            get { return _enteredQuery; }
            set
            {
                _enteredQuery = value;
                OnPropertyChanged("EnteredQuery");
            }
        }

        public void AddQuery()
        {
            var query = EnteredQuery == null ? string.Empty : EnteredQuery.Trim();
            if (string.IsNullOrEmpty(query))
                return;

            Queries.Add(query);
            EnteredQuery = string.Empty;
            ItemsReady = true;
        }

        public void Remove(IList selectedItems)
        {
            if (selectedItems == null)
                return;

            foreach (var query in selectedItems.OfType<string>().ToList())
            {
                Queries.Remove(query);
            }
            OnRemoveUI(selectedItems);
        }

        public override void ClearBasket()
        {
            base.ClearBasket();
            Queries.Clear();
        }

        /// <summary>
        /// A LIMFX formula brings back its sub-formulas as queries; other formulas their relations.
        /// </summary>
        public override void AddFullRelInfoFromDataQueryUI(DataRequest dataRequest)
        {
            var limfxRequest = dataRequest as DataRequestForLIMFX;
            if (limfxRequest == null)
            {
                base.AddFullRelInfoFromDataQueryUI(dataRequest);
                return;
            }

            ClearBasket();
            if (limfxRequest.SubFormulaString != null)
            {
                foreach (var query in limfxRequest.SubFormulaString)
                {
                    Queries.Add(query);
                }
            }
            ItemsReady = true;
        }

        protected override bool CanSendToTable()
        {
            return Queries.Count > 0 || base.CanSendToTable();
        }

        protected override IEnumerable<string> GetQueries()
        {
            return base.GetQueries().Concat(Queries).ToList();
        }
    }
}
