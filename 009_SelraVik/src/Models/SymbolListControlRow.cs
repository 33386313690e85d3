/*
 * A row of the symbol list. A row can be built empty, copied from a FavoriteSymbol (marked as a
 * favorite), or built from a feed, a comma-separated key=value string and a description. The
 * key=value string is kept as the row value and also parsed into a dictionary. ShareSameSymbols
 * compares rows by feed and key/value pairs, ignoring case. GetCombinedKey turns a row into one
 * lowercase string that ContainsKey searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelraVik.Models
{
    /// <summary>
    /// A row item in the symbol list
    /// </summary>
    public class SymbolListControlRow
    {
        public SymbolListControlRow()
        {
            this.IsVisible = true;
            this.IsFavorite = false;
        }
        public SymbolListControlRow(FavoriteSymbol symbol)
        {
            this.IsFavorite = true;
            this.IsVisible = true;
            this.SymbolListRowValue = symbol.SymbolListRowValue;
            this.SymbolListRowFeed = symbol.SymbolListRowFeed;
            this.SymbolListRowDescription = symbol.SymbolListRowDescription;
            this.SymbolListRowKeys = ""; //this is not used
            this.ContractRoot = "";//this is not used
            this.SymbolListKeyValues = symbol.SymbolListKeyValues;
        }

        public SymbolListControlRow(string feed, string keysAndValues, string description)
        {
            this.IsFavorite = false;
            this.IsVisible = true;
            this.SymbolListRowFeed = feed;
            this.SymbolListRowDescription = description;
            this.SymbolListRowKeys = ""; //this is not used
            this.ContractRoot = "";//this is not used
            this.SymbolListKeyValues = SplitSymbolKeyValues(keysAndValues);
            this.SymbolListRowValue = keysAndValues;
        }

        /// <summary>
        /// Splits on commas, then each item on "=", and trims keys and values. For example, "Region
        /// = US, Hub=X" gives {Region: US, Hub: X}. Parsing stops at the first blank item or the
        /// first item that does not have exactly one "=" with non-blank text on both sides, and
        /// keeps only the pairs before it. So "a=1,b,c=3" gives just {a: 1}. Null or whitespace
        /// input gives an empty dictionary.
        /// </summary>
        static Dictionary<string, string> SplitSymbolKeyValues(string keysAndValues)
        {
            Dictionary<string, string> symbolKeyValues = new Dictionary<string, string>();
            if (string.IsNullOrWhiteSpace(keysAndValues))
            { return symbolKeyValues; }
            var keyValuePairs = keysAndValues.Split(new string[] { "," }, StringSplitOptions.None);
            foreach (var keyValuePair in keyValuePairs)
            {
                if (string.IsNullOrWhiteSpace(keyValuePair))
                { break; }
                var keyValues = keyValuePair.Split(new string[] { "=" }, StringSplitOptions.None);
                if (keyValues.Length != 2 || string.IsNullOrWhiteSpace(keyValues[0]) || string.IsNullOrWhiteSpace(keyValues[1]))
                { break; }

                // A key that repeats in the input makes Dictionary.Add throw ArgumentException.
                symbolKeyValues.Add(keyValues[0].Trim(), keyValues[1].Trim());
            }
            return symbolKeyValues;
        }

        public bool IsFavorite { get; set; }

        public bool IsVisible { get; set; }

        public string SymbolListRowValue { get; set; }

        public string SymbolListRowFeed { get; set; }

        public string SymbolListRowDescription { get; set; }

        public string SymbolListRowKeys { get; set; }

        public string ContractRoot { get; set; }

        public IDictionary<string, string> SymbolListKeyValues { get; set; }

        /// <summary>
        /// Returns true when the feeds match ignoring case and every pair in this row has a
        /// matching key in the other row with an equal value, ignoring case. Extra pairs in the
        /// other row are allowed, so the test is one-directional: {a=1} against {a=1,b=2} is true,
        /// but the reverse is false. A null other gives false.
        /// </summary>
        public bool ShareSameSymbols(SymbolListControlRow other)
        {
            if(other == null)
            { return false; }

            if(!this.SymbolListRowFeed.Equals(other.SymbolListRowFeed, StringComparison.InvariantCultureIgnoreCase))
            { return false; }

            // The other row's keys are lowercased so this row's keys can be looked up through
            // ToLower, whatever case each side used.
            var otherKeyValues = Utilities.StringUtil.ConvertDictionaryToLowerKey(other.SymbolListKeyValues);
            foreach (var key in this.SymbolListKeyValues)
            {
              
                    var lowerKey = key.Key.ToLower();
                    if (otherKeyValues.ContainsKey(lowerKey))
                    {
                        if (otherKeyValues[lowerKey].Equals(key.Value, StringComparison.InvariantCultureIgnoreCase))
                        { continue; }

                        return false;
                    }

                    return false;
                
            }
            return true;
        }

        static string GetSortedKeyValueStrWithoutKey(string symbolListRowValue, IDictionary<string, string> symbolListKeyValues)
        {
            var symbolList = symbolListRowValue;
            if (symbolListKeyValues != null)
            {
                var keys = symbolListKeyValues.Keys.ToList();
                keys.Sort();
                var values = new List<string>();
                foreach (var key in keys)
                {
                    values.Add(symbolListKeyValues[key].Trim());
                }
                symbolList = string.Join(",", values);
            }

            return symbolList;
        }

        /// <summary>
        /// Sorting the keys makes the result independent of dictionary insertion order. Each pair
        /// is written as trimmed, lowercased key=value. For example, feed "F", pairs {Hub: " X ",
        /// Area: "Y"} and description "D" give "f##area=y,hub=x##d". Without a dictionary, the raw
        /// SymbolListRowValue is used in the middle.
        /// </summary>
        public string GetCombinedKey()
        {
            var symbolList = this.SymbolListRowValue;
            if (this.SymbolListKeyValues != null)
            {
                var keys = this.SymbolListKeyValues.Keys.ToList();
                keys.Sort();
                var values = new List<string>();
                foreach (var key in keys)
                {
                    values.Add(string.Format("{0}={1}", key.Trim().ToLower(), this.SymbolListKeyValues[key].Trim().ToLower()));
                }
                symbolList = string.Join(",", values);
            }

            // Trim and ToLower apply to the whole string, so the feed and the description are
            // lowercased as well.
            return string.Format("{0}##{1}##{2}", this.SymbolListRowFeed, symbolList, this.SymbolListRowDescription).Trim().ToLower();
        }


        /// <summary>
        /// check the keys like Delv from: the result is true; contain all the key value pairs (not just the keys)
        /// check the keys like fom: the result is false
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            if(string.IsNullOrWhiteSpace(key))
            { return false; }

            key = key.Trim().ToLower();
            // This is a substring test over the whole combined key, so any fragment of the feed,
            // the pairs or the description matches. In the example above, "hub=x", "ub" and "f##"
            // would all return true.
            return this.GetCombinedKey().Contains(key);
        }
    }
}
