namespace SelraVik.Models
{
	/// <summary>
	/// This class provides the preview dgc columns
	/// </summary>
	public class PreviewDataColumn
	{
		/// <summary>
		/// Gets or sets the name of the field.
		/// </summary>
		/// <value>
		/// The name of the field.
		/// </value>
		public string FieldName { get; set; }

		/// <summary>
		/// Gets or sets the dgc header caption.
		/// </summary>
		/// <value>
		/// The header.
		/// </value>
		public string Header { get; set; }
	}
}
