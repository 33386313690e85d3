/*
 * Holds whether the action buttons are enabled in a model created by the constructor, and raises
 * change notification when the flag is set so bound views refresh.
 */
using SelraVik.Models;
using SelraVik.Class;

namespace SelraVik.ViewModels
{
	public class ActionButtonsControlViewModel : MIMICWPFLib.ViewModel.ViewModelBase
	{
		#region Public Properties
		/// <summary>
		/// Reference to the main view model
		/// </summary>
		public MarketplaceTimeSeriesViewModel ParentViewModel { get; set; }
		public ActionButtonsControlModel Model { get; set; }
		#endregion
	   
		#region Public Methods
		/// <summary>
		/// View model constructor
		/// </summary>
		public ActionButtonsControlViewModel(MpTimeSeries timeSeries, MarketplaceTimeSeriesViewModel parentViewModel)
		{
			//Instantiate model
			Model = new ActionButtonsControlModel();
			ParentViewModel = parentViewModel;
		}
		#endregion

		public bool ActionButtonsControlEnabled
		{
			get { return Model.ActionButtonsControlEnabled; }
			set
			{
				Model.ActionButtonsControlEnabled = value;
				// The string must match the property name exactly, or bound controls will not
				// re-read the new value.
				base.OnPropertyChanged("ActionButtonsControlEnabled");
			}
		}

	}
}
