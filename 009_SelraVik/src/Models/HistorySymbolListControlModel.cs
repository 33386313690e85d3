namespace SelraVik.Models
{
	/// <summary>
	/// This class serves as intermediary between the view (HistorySymbolListControl) and viewmodel (HistorySymbolListControlVM)
	/// </summary>
	public class HistorySymbolListControlModel
	{
		/// <summary>
		/// Prevents a default instance of the <see cref="HistorySymbolListControlModel"/> class from being created.
		/// </summary>
		private HistorySymbolListControlModel()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="HistorySymbolListControlModel" /> class.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="password">The password.</param>
		public HistorySymbolListControlModel(string email, string password)
		{
			// Both values are stored exactly as passed; the constructor does not check for null or
			// empty input. The private parameterless constructor means every instance has to be
			// built from this pair of values.
			Email = email;
			Password = password;
		}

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
		/// Gets or sets the history symbol selected.
		/// </summary>
		/// <value>
		/// The history symbol selected.
		/// </value>
		public SymbolListControlRow HistorySymbolSelected { get; set; }
	}
}
