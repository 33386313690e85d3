namespace SelraVik.Models
{
	using MIMICShared.Model;
	using SelraVik.MPTimeSeries.Models;
	using DevExpress.Xpf.Grid;

	/// <summary>
	/// This class serves as an intermediary between the view control and BasketControl view model
	/// </summary>
	public class BasketControlModel : ModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BasketControlModel"/> class.
		/// </summary>
		public BasketControlModel()
		{
			// The panels start closed, and the profile defaults to public until the user changes
			// it.
			FormulaPanelOpen = false;
			DataProfileText = "";
			DataProfilePanelOpen = false;
			DataProfileIsPublic = true;
		}
		/// <summary>
		/// Gets or sets the basket selected row.
		/// </summary>
		/// <value>
		/// The basket selected row.
		/// </value>
		public BasketControlRow BasketSelectedRow { get; set; }

		/// <summary>
		/// Gets or sets the basket focused row.
		/// </summary>
		/// <value>
		/// The basket focused row.
		/// </value>
		public BasketControlRow BasketFocusedRow { get; set; }

		/// <summary>
		/// Gets or sets the rows count title.
		/// </summary>
		/// <value>
		/// The rows count title.
		/// </value>
		public string RowsCountTitle { get; set; }

		/// <summary>
		/// Gets or sets the index of the basket time unit selected.
		/// </summary>
		/// <value>
		/// The index of the basket time unit selected.
		/// </value>
		public int BasketTimeUnitSelectedIndex { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [formula panel open].
		/// </summary>
		/// <value>
		///   <c>true</c> if [formula panel open]; otherwise, <c>false</c>.
		/// </value>
		public bool FormulaPanelOpen { get; set; }

		/// <summary>
		/// Gets or sets the function text.
		/// </summary>
		/// <value>
		/// The function text.
		/// </value>
		public string FunctionText { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [function edit mode].
		/// </summary>
		/// <value>
		///   <c>true</c> if [function edit mode]; otherwise, <c>false</c>.
		/// </value>
		public bool FunctionEditMode { get; set; }

		/// <summary>
		/// Gets or sets the function Add/Edit Button Text. Represents the content of the Add/Edit button on the popup.
		/// </summary>
		/// <value>
		/// The function add button text.
		/// </value>
		public string FunctionAddEditBtnText { get; set; }

		/// <summary>
		/// Gets or sets the text to be displayed on the data profile button
		/// </summary>
		/// <remarks>
		/// Please see the xaml layout below
		/// &lt;Button Name="btnDataProfile" Grid.Row="0" Margin="3,3,0,3" MinWidth="110" HorizontalAlignment="Left" IsEnabled="{Binding ElementName=contentPresent, Path=Tag}"
		/// 		Command="{Binding DataContext.DataProfileCommand, RelativeSource={RelativeSource AncestorType=Window}}" ToolTip="Opens Data Profile Panel">
		/// 	&lt;TextBlock Margin="5,0,0,0" Text="{Binding DataProfileText}" TextWrapping="Wrap" TextAlignment="Center" Foreground="Black" />
		/// &lt;/Button>
		/// </remarks>
		public string DataProfileText { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the data profile panel is open
		/// </summary>
		/// <remarks>
		/// True if open else false
		/// </remarks>
		public bool DataProfilePanelOpen { get; set; }

		/// <summary>
		/// Gets or sets whether the saved profile is public
		/// </summary>
		/// <remarks>
		/// True if it is public else false
		/// </remarks>
		public bool DataProfileIsPublic { get; set; }
	}
}
