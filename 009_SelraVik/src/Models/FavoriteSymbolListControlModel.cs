namespace SelraVik.Models
{
	/// <summary>
	/// This class serves as intermediary between the view (FavoriteSymbolListControl) and viewmodel (FavoriteSymbolListControlVM)
	/// </summary>
	public class FavoriteSymbolListControlModel
	{
		/// <summary>
		/// Prevents a default instance of the <see cref="FavoriteSymbolListControlModel"/> class from being created.
		/// </summary>
		private FavoriteSymbolListControlModel()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="FavoriteSymbolListControlModel"/> class.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="password">The password.</param>
		public FavoriteSymbolListControlModel(string email, string password)
		{
			// Both values are stored exactly as given, with no checks. The private parameterless
			// constructor forces every instance to supply them.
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
		/// Gets or sets the favorite symbol selected.
		/// </summary>
		/// <value>
		/// The favorite symbol selected.
		/// </value>
		public FavoriteSymbol FavoriteSymbolSelected { get; set; }
	}
}
