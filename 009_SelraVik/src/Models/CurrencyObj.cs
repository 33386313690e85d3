namespace SelraVik.Models
{
	/// <summary>
	/// Model for storing the currencies retrieved from the meta data downloaded in metav3.mcd.gz
	/// or from feed specific data contained in <feedname>.mcd.gz or <feedname>_m.mcd.gz
	/// </summary>
	public class CurrencyObj
	{
		/// <summary>
		/// Gets or sets the name of the currency.
		/// </summary>
		/// <value>
		/// The name of the currency.
		/// </value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the description of the currency.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get; set; }
	}
}
