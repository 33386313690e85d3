namespace SelraVik.Models
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Linq;
	using Newtonsoft.Json;
	
	/// <summary>
	/// Data structure for storing Favorite xml file
	/// </summary>
	public class FavoriteSymbol
	{
		/// <summary>
		/// The delete image
		/// </summary>
		private readonly Image _deleteImage = Properties.Resources.delete;

		/// <summary>
		/// Initializes a new instance of the <see cref="FavoriteSymbol" /> class.
		/// </summary>
		[JsonConstructorAttribute]
		public FavoriteSymbol()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FavoriteSymbol" /> class.
		/// </summary>
		/// <param name="row">The row.</param>
		public FavoriteSymbol(BasketControlRow row)
		{
			// The collections are created before the null check. Because of that, a null row still
			// gives an empty, usable dictionary and set rather than null ones.
			SymbolListKeyValues = new Dictionary<string, string>();
			GroupIDs = new HashSet<string>();
			if (row == null)
			{
				return;
			}

			if (row.BasketRowSymbols != null && row.BasketRowSymbols.Values !=null && row.BasketRowSymbols.Values.Count > 0)
			{
				// Values are joined with "," and no space, in dictionary enumeration order. For
				// example, {a=1, b=2} gives "1,2".
				SymbolListRowValue = string.Join(",", row.BasketRowSymbols.Values.ToList());
			}

			SymbolListRowFeed = row.FeedName;
			SymbolListRowDescription = row.Description;

			// symbol key-value pairs
			if (row.BasketRowSymbols != null)
			{
				foreach (var kv in row.BasketRowSymbols)
				{
					SymbolListKeyValues.Add(kv.Key, kv.Value);
				}
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="FavoriteSymbol" /> class.
		/// </summary>
		/// <param name="row">The row.</param>
		public FavoriteSymbol(SymbolListControlRow row)
		{
			SymbolListKeyValues = new Dictionary<string, string>();
			GroupIDs = new HashSet<string>();
			if (row == null)
			{
				return;
			}

			SymbolListRowValue = row.SymbolListRowValue;
			SymbolListRowFeed = row.SymbolListRowFeed;
			SymbolListRowDescription = row.SymbolListRowDescription;

			// symbol key-value pairs
			foreach (var kv in row.SymbolListKeyValues)
			{
				// Dictionary.Add throws if a key appears twice. A source whose keys differ only in
				// case is copied as separate entries.
				SymbolListKeyValues.Add(kv.Key, kv.Value);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FavoriteSymbol" /> class.
		/// </summary>
		/// <param name="row">The row.</param>
		public FavoriteSymbol(RootObj row)
		{
			SymbolListKeyValues = new Dictionary<string, string>();
			GroupIDs = new HashSet<string>();
			if (row == null)
			{
				return;
			}

			SymbolListRowValue = row.Root;
			SymbolListRowFeed = row.Feed;
			SymbolListRowDescription = row.Description;
			
			// GroupIDs on the source may be null. Copying into a HashSet drops duplicate group
			// ids.
			if (row.GroupIDs != null)
			{
				foreach (var groupID in row.GroupIDs)
				{
					GroupIDs.Add(groupID);
				}
			}
		}

		/// <summary>
		/// Gets or sets the symbol list row delete icon.
		/// </summary>
		/// <value>
		/// The symbol list row delete icon.
		/// </value>
		public byte[] SymbolListRowDeleteIcon { get; set; }

		/// <summary>
		/// Gets or sets the symbol list row value.
		/// </summary>
		/// <value>
		/// The symbol list row value.
		/// </value>
		public string SymbolListRowValue { get; set; }

		/// <summary>
		/// Gets or sets the symbol list row feed.
		/// </summary>
		/// <value>
		/// The symbol list row feed.
		/// </value>
		public string SymbolListRowFeed { get; set; }

		/// <summary>
		/// Gets or sets the symbol list row description.
		/// </summary>
		/// <value>
		/// The symbol list row description.
		/// </value>
		public string SymbolListRowDescription { get; set; }

		/// <summary>
		/// Gets or sets the symbol list key values.
		/// SymbolListRowSymbols is a dictionary with the symbols broken into key-value pairs.
		/// This is used to generate the HistoryGridColumns
		/// </summary>
		/// <value>
		/// The symbol list key values.
		/// </value>
		public IDictionary<string, string> SymbolListKeyValues { get; set; }
		
		/// <summary>
		/// Gets or sets the group ids.
		/// </summary>
		/// <value>
		/// The group ids.
		/// </value>
		public HashSet<string> GroupIDs { get; set; }

		/// <summary>
		/// Converts the image to byte array.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <returns>returns Byte[]</returns>
		private byte[] ImageToByteArray(Image image)
		{
			using (var ms = new MemoryStream())
			{
				image.Save(ms, ImageFormat.Png);
				return ms.ToArray();
			}
		}
	
		/// <summary>
		/// Shares the same symbols.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>bool that indicates whether same symbol exists or not.</returns>
		public bool ShareSameSymbols(FavoriteSymbol other)
		{
			if (other == null)
			{
				return false;
			}

			// The feed match ignores case. If this favourite's feed is null, Equals is called on
			// null and throws.
			if (!this.SymbolListRowFeed.Equals(other.SymbolListRowFeed, StringComparison.InvariantCultureIgnoreCase))
			{
				return false;
			}

			// With no key-value pairs, the comparison falls back to the whole symbol string,
			// ignoring case.
			if (this.SymbolListKeyValues == null || this.SymbolListKeyValues.Count <= 0)
			{
				if (string.Compare(other.SymbolListRowValue, this.SymbolListRowValue, true) != 0)
				{
					return false;
				}
			}
			else
			{
				// The other favourite's keys are lower-cased so that key lookup ignores case on
				// both sides.
				IDictionary<string, string> othersKeyValues = Utilities.StringUtil.ConvertDictionaryToLowerKey(other.SymbolListKeyValues);

				// Only this favourite's keys are checked. If the other has extra keys, it still
				// matches, so the test is one-directional.
				foreach (KeyValuePair<string, string> kv in SymbolListKeyValues)
				{
					string key = kv.Key.ToLower();
					if (othersKeyValues.ContainsKey(key))
					{
						if (!othersKeyValues[key].Equals(kv.Value, StringComparison.InvariantCultureIgnoreCase))
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// Adds the group id.
		/// </summary>
		/// <param name="id">The identifier.</param>
		public void AddGroupId(string id)
		{
			GroupIDs.Add(id);
		}

		/// <summary>
		/// Deletes the group id.
		/// </summary>
		/// <param name="id">The identifier.</param>
		public void DeleteGroupId(string id)
		{
			GroupIDs.Remove(id);
		}

		/// <summary>
		/// Returns the symbol as string
		/// </summary>
		/// <returns>returns string</returns>
		public override string ToString()
		{
			return SymbolListRowValue;
		}

		/// <summary>
		/// Gets the combined key.
		/// </summary>
		/// <returns>returns combined key</returns>
		public string GetCombinedKey()
		{
			// When key-value pairs exist, they replace the raw symbol string in the key.
			string combinedSymbols = SymbolListRowValue;

			if (SymbolListKeyValues != null && SymbolListKeyValues.Count > 0)
			{
				var keys = SymbolListKeyValues.Keys.ToList();
				// Sorting the keys makes the key independent of insertion order. For example,
				// {b=2, A=1} becomes "A=1,b=2" before lower-casing, giving "a=1,b=2". Sort uses
				// the current culture's ordering.
				keys.Sort();
				var values = new List<string>();
				foreach (var key in keys)
				{
					values.Add(string.Format("{0}={1}", key.Trim().ToLower(), SymbolListKeyValues[key].Trim().ToLower()));
				}

				combinedSymbols = string.Join(",", values);
			}

			// Produces "feed##pairs##description", lower-cased. For example:
			// "nymex##a=1,b=2##crude".
			return string.Format("{0}##{1}##{2}", this.SymbolListRowFeed, combinedSymbols, this.SymbolListRowDescription).Trim().ToLower();
		}

		/// <summary>
		/// Determines whether the specified key contains key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>returns true or false</returns>
		public bool ContainsKey(string key)
		{
			if (string.IsNullOrWhiteSpace(key))
			{
				return false;
			}

			key = key.Trim().ToLower();

			// This is a substring match on the combined key, so a key such as "nym" matches the
			// feed "nymex".
			return GetCombinedKey().Contains(key);
		}
	}
}
