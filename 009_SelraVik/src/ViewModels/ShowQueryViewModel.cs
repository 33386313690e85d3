/*
 * Wraps each formula request string in a FormulaJSQueryItem for a bound list, and keeps the
 * selected item in a ShowQueryModel. The items are built once in the public constructor, and a
 * null input leaves the list empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using SelraVik.Models;

namespace SelraVik.ViewModels
{
    public class ShowQueryViewModel : ViewModelBase
    {
        /// <summary>
        /// Get-only, so it is assigned only in the public constructor; the private parameterless
        /// constructor leaves both it and FormulaRequests null.
        /// </summary>
        private ShowQueryModel Model { get; }

        public ObservableCollection<FormulaJSQueryItem> FormulaRequests { get; }

        public FormulaJSQueryItem JSQueryItem
        {
            get
            {
                return Model.JSQueryItem;
            }
            set
            {
                // The same-value guard avoids notifying bindings when the selection has not
                // changed.
                if (Model.JSQueryItem == value)
                    return;

                Model.JSQueryItem = value;
                RaisePropertiesChanged("JSQueryItem");
            }
        }

        private ShowQueryViewModel()
        { }


        public ShowQueryViewModel(IList<string> formulaRequests)
        {
            FormulaRequests = new ObservableCollection<FormulaJSQueryItem>();
            Model = new ShowQueryModel();

            if (formulaRequests != null)
            {
                foreach (var item in formulaRequests)
                {
                    var formulaJSQueryItem = new FormulaJSQueryItem(item);
                    FormulaRequests.Add(formulaJSQueryItem);
                }
            }
        }
    }

}
