namespace SelraVik.Models
{
	/// <summary>
	/// Model for the Basket DataGrid columns that show Symbol Information.
	/// </summary>
	public class SymbolColumnDataModel
	{
		/// <summary>
		/// The default value "N/A"
		/// </summary>
		public static readonly string DEFAULT_VALUE = "N/A";

		/// <summary>
		/// The date range separator
		/// </summary>
		public static readonly string DATE_RANGE_SEPARATOR = " to ";

		#region Properties

		/// <summary>
		/// Gets or sets the email.
		/// </summary>
		/// <value>
		/// The email.
		/// </value>
		public string Email { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>
		/// The password.
		/// </value>
		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the symbol.
		/// </summary>
		/// <value>
		/// The symbol.
		/// </value>
		public string Symbol { get; set; }

		/// <summary>
		/// Gets or sets the frequency.
		/// </summary>
		/// <value>
		/// The frequency.
		/// </value>
		public string Frequency { get; set; }

		/// <summary>
		/// Gets or sets the expiry date.
		/// </summary>
		/// <value>
		/// The expiry date.
		/// </value>
		public string ExpiryDate { get; set; }

		/// <summary>
		/// Gets or sets the size of the contract.
		/// </summary>
		/// <value>
		/// The size of the contract.
		/// </value>
		public string ContractSize { get; set; }

		/// <summary>
		/// Gets or sets the selected symbol column.
		/// </summary>
		/// <value>
		/// The selected symbol column.
		/// </value>
		public SelraVik.Class.FeedFields SelectedSymbolColumn { get; set; }

		/// <summary>
		/// Gets or sets the currency.
		/// </summary>
		/// <value>
		/// The currency.
		/// </value>
		public string Currency { get; set; }

		/// <summary>
		/// Gets or sets the unit of measure.
		/// </summary>
		/// <value>
		/// The unit of measure.
		/// </value>
		public string UnitOfMeasure { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SymbolColumnDataModel"/> is loading.
		/// </summary>
		/// <value>
		///   <c>true</c> if loading; otherwise, <c>false</c>.
		/// </value>
		public bool IsLoadingTSData { get; set; }
		
		/// <summary>
		/// Gets or sets the time series date range.
		/// </summary>
		/// <value>
		/// The time series date range.
		/// </value>
		public string DateRange { get; set; }

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolColumnDataModel"/> class.
		/// </summary>
		public SymbolColumnDataModel()
		{
			// Every display field starts as "N/A", so a grid cell shows DEFAULT_VALUE until real
			// metadata replaces it. Code that checks for the placeholder must compare against
			// DEFAULT_VALUE, not against null.
			Symbol = SymbolColumnDataModel.DEFAULT_VALUE;
			Frequency = SymbolColumnDataModel.DEFAULT_VALUE;
			ExpiryDate = SymbolColumnDataModel.DEFAULT_VALUE;
			ContractSize = SymbolColumnDataModel.DEFAULT_VALUE;
			Currency = SymbolColumnDataModel.DEFAULT_VALUE;
			UnitOfMeasure = SymbolColumnDataModel.DEFAULT_VALUE;
			DateRange = SymbolColumnDataModel.DEFAULT_VALUE;
			// A new instance is never marked as loading. The flag stays false until a time series
			// request sets it.
			IsLoadingTSData = false;
		}
	}
}
