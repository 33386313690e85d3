namespace SelraVik.Models
{
	using System.Collections.Generic;
	using MIMICShared.Model;

	/// <summary>
	/// This class serves as an intermediary between the view control (DataSourceControl) and the view control view model (DataSourceControlVM)
	/// </summary>
	public class DatasourceControlModel : ModelBase
	{
		/// <summary>
		/// Gets or sets the datasources.
		/// </summary>
		/// <value>
		/// The datasources.
		/// </value>
		public List<string> Datasources { get; set; }

		/// <summary>
		/// Gets or sets the index of the selected datasource.
		/// </summary>
		/// <value>
		/// The index of the selected datasource.
		/// </value>
		public int SelectedDatasourceIndex { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [data source control enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [data source control enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool DataSourceControlEnabled { get; set; }
	}
}
