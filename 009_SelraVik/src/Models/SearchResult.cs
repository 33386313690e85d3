namespace SelraVik.Models
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// show search results
	/// </summary>
	public class SearchResult
	{
		/// <summary>
		/// The feed name
		/// </summary>
		public static readonly string FEED_NAME = "mcd_feed";

		/// <summary>
		/// The root field name
		/// </summary>
		private static readonly string ROOT_NAME = "mcd_rootsymbol";

		/// <summary>
		/// The imcoming _feed
		/// </summary>
		private string _feed = "";

		/// <summary>
		/// where, k: meta field, v : meta value
		/// </summary>
		public Dictionary<string, string> Symbols = new Dictionary<string, string>();

		/// <summary>
		/// combine symbols from Symbols, as "," separated, in other words, the symbol key of the metav3.mcd file
		/// </summary>
		private string _symbolKey = "";

		/// <summary>
		/// combine symbols from Symbols, as "," separated, in other words, the symbol value of the metav3.mcd file
		/// </summary>
		private string _symbolValue = "";

		/// <summary>
		/// properties meta fields
		/// </summary>
		private Dictionary<string,string> properties = new Dictionary<string, string>();

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchResult"/> class.
		/// </summary>
		public SearchResult()
		{ }

		/// <summary>
		/// Gets or sets the feed.
		/// </summary>
		/// <value>
		/// The feed.
		/// </value>
		public string Feed
		{
			get { return _feed; }
			set { this._feed = value;  }
		}

		/// <summary>
		/// Gets the symbols count.
		/// </summary>
		/// <returns>returns count</returns>
		public int GetSymbolsCount()
		{
			return Symbols.Count;
		}

		/// <summary>
		/// Adds the 2 symbols.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public void Add2Symbols(string key, string value)
		{
			// Null keys or values are silently ignored, so SymbolKey and SymbolValue stay in step
			// with Symbols.
			if (key == null || value == null)
			{
				return;
			}

			// trimming the key and value pairs
			key = key.Trim();
			value = value.Trim();

			// adding the symbol key-values pair to the dictionary Symbols
			Symbols.Add(key, value);
			this.SymbolKey = AppendSymbol(this.SymbolKey, key);
			this.SymbolValue = AppendSymbol(this.SymbolValue, value);
		}

		/// <summary>
		/// Gets or sets the symbol key.
		/// </summary>
		/// <value>
		/// The symbol key.
		/// </value>
		public string SymbolKey
		{
			get { return this._symbolKey; }
			set { this._symbolKey = value; }
		}

		/// <summary>
		/// Gets or sets the symbol value.
		/// </summary>
		/// <value>
		/// The symbol value.
		/// </value>
		public string SymbolValue
		{
			get { return this._symbolValue; }
			set { this._symbolValue = value; }
		}

		/// <summary>
		/// Appends the symbol.
		/// </summary>
		/// <param name="rawSymbol">The raw symbol.</param>
		/// <param name="append">The append.</param>
		/// <returns>returns a string</returns>
		private static string AppendSymbol(string rawSymbol, string append)
		{
			if (string.IsNullOrEmpty(rawSymbol))
			{
				return $"{append}";
			}
			else
			{
				// Parts are joined with ", ", including a space. For example, adding "a" and then
				// "b" gives "a, b".
				return $"{rawSymbol}, {append}";
			}
		}

		/// <summary>
		/// Gets the properties count.
		/// </summary>
		/// <returns>returns count</returns>
		public int GetPropertiesCount()
		{
			return properties.Count;
		}

		/// <summary>
		/// Adds the 2 properties.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public void Add2Properties(string key, string value)
		{
			if (key == null || value == null)
			{
				return;
			}

			// Property keys are stored lower-cased so that GetProperty lookups ignore case.
			key = key.Trim().ToLower();

			// trim leading and trailing spaces of the value
			value = value.Trim();

			// add the key-value pair to the dictionary properties
			properties.Add(key, value);
		}

		/// <summary>
		/// Gets the property.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>returns a string</returns>
		private string GetProperty(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return "";
			}

			key = key.Trim().ToLower();

			if (properties.ContainsKey(key))
			{
				return properties[key];
			}

			// The second lookup retries with an "@" prefix, so "mcd_description" also finds
			// "@mcd_description".
			key = "@" + key;

			if (properties.ContainsKey(key))
			{
				return properties[key];
			}

			return "";
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <returns>returns a string</returns>
		public string GetDescription()
		{
			return this.GetProperty("mcd_description");
		}

		/// <summary>
		/// Gets the root.
		/// </summary>
		/// <returns>returns a string</returns>
		public string GetRoot()
		{
			return this.GetProperty(ROOT_NAME);
		}
	}

}
