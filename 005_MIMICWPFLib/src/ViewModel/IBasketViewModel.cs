using Microsoft.Practices.Composite.Presentation.Commands;
using MIMICShared.Model;
using Utilities;
using System.Collections.ObjectModel;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Contract for the basket of chosen data series that is sent to the spreadsheet table.
    /// </summary>
    public interface IBasketViewModel
    {
        /// <summary>
        /// Draws the selected relations onto the table.
        /// </summary>
        DelegateCommand<object> SendToTableCommand { get; }

        /// <summary>
        /// Second send-to-table command, kept alongside SendToTableCommand; both take an object
        /// parameter.
        /// </summary>
        DelegateCommand<object> SendToTableCommandCS { get; }

        /// <summary>
        /// Creates a new curve surface item onto the table using the selected Items in the basket.
        /// </summary>
        DelegateCommand<object> CreateCurveSurfaceCommand { get; }

        /// <summary>
        /// Gets the selected basket Items. This is the bacisc collection class on which is bounded the basket UI
        /// </summary>
        ObservableCollection<RelInfoComplete> BasketItems { get; }

        /// <summary>
        /// Gets or sets the selected function.
        /// </summary>
        AddinConstants.Functions SelectedFunction { get; set; }

        /// <summary>
        /// Gets or sets the selected basket item. Basically is the Item on which the user has clicked on the basket. It also acts as a   Parent in the basket treeview.
        /// </summary>
        RelInfoComplete SelectedRelComplete { get; set; }
       
        /// <summary>
        /// Configuration view model for relation items in the basket; the property is read-only, so
        /// the basket decides which instance it exposes.
        /// </summary>
        RelInfoConfigViewModel RelInfoConfigViewModel { get;}
       
        string DisplayName { get; }

        /// <summary>
        /// Adds a complete relation built from a DataRequest coming from the data query UI.
        /// </summary>
        void AddFullRelInfoFromDataQueryUI(DataRequest dataRequest);

        void CloseWindow();
    }
}
