namespace SelraVik.Models
{
	using System.Linq;

	/// <summary>
	/// serch criteria provided by users in Search tab of Marketplace
	/// </summary>
	public class SearchCriteria 
	{
		/// <summary>
		/// The type
		/// </summary>
		private string _type = "";

		/// <summary>
		/// The value
		/// </summary>
		private string _value = "";

		/// <summary>
		/// Prevents a default instance of the <see cref="SearchCriteria"/> class from being created.
		/// </summary>
		private SearchCriteria()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchCriteria" /> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="value">The value.</param>
		public SearchCriteria(string type, string value)
		{
			// Assignment goes through the lower-case properties, whose names become the JSON field
			// names "type" and "value" when serialized.
			this.type = type;
			this.value = value;
		}

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		public string type
		{
			get { return _type; }
			set { this._type = value; }
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
		public string value
		{
			get { return _value; }
			set { this._value = value; }
		}
	}
}
