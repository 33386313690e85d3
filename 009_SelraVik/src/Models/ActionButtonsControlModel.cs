namespace SelraVik.Models
{
	using System.Windows;
	using Class;
	using MIMICShared.Model;
	using SelraVik.MPTimeSeries.Models;
	using SelraVik.Services;
	using Utilities;

	/// <summary>
	/// This class serves as an intermediary between the view control and ActionButtonsControl view model
	/// </summary>
	public class ActionButtonsControlModel : ModelBase
	{
		/// <summary>
		/// Gets or sets a value indicating whether [action buttons control enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [action buttons control enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool ActionButtonsControlEnabled { get; set; }
	}
}
