namespace SelraVik.Models
{
	using System.Collections.Generic;

	/// <summary>
	/// This class provides the preview dgc rows
	/// </summary>
	public class PreviewDataRow
	{
		/// <summary>
		/// Gets or sets the symbol list key values.
		/// BasketRowSymbols is a dictionary with the symbols broken into key-value pairs.
		/// This is used to generate the HistoryGridColumns
		/// </summary>
		/// <value>
		/// The symbol list key values.
		/// </value>
		public IDictionary<string, string> SymbolListKeyValues { get; set; }
	}
}
