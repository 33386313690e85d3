/*
 * Represents a feed and root pair with its description, as used by search results, history and
 * favorites. Two entries count as the same symbol when feed and root match ignoring case. A
 * lowercase combined key supports substring search over feed, root and description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SelraVik.Models
{
    public class RootObj
    {
        [JsonConstructor]
        public RootObj()
        { }

        public RootObj(string feed, string root, string description)
        {
            Feed = feed;
            Root = root;
            Description = description;
        }

        /// <summary>
        /// Built from a favorite, so IsFavorite is set and GroupIDs stays null.
        /// </summary>
        public RootObj(FavoriteSymbol symbol)
        {
            Feed = symbol.SymbolListRowFeed;
            Root = symbol.SymbolListRowValue;
            Description = symbol.SymbolListRowDescription;
            IsFavorite = true;
        }
        public bool IsFavorite
        { get; set; }

        public string Root
        { get; set; }

        public string Feed
        { get; set; }

        public string Description
        { get; set; }

        public HashSet<string> GroupIDs
        { get; set; }

        /// <summary>
        /// Description, IsFavorite and GroupIDs are ignored. This instance's Feed and Root must be
        /// non-null.
        /// </summary>
        public bool ShareSameSymbols(RootObj other)
        {
            if (other == null)
            {
                return false;
            }
            if (!this.Feed.Equals(other.Feed, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            if (!this.Root.Equals(other.Root, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For example, Feed CME, Root CL and Description Crude give cme##cl##crude; the lowercase
        /// conversion uses the current culture.
        /// </summary>
        public string GetCombinedKey()
        {
            return $"{Feed}##{Root}##{Description}".Trim().ToLower();
        }

        /// <summary>
        /// A substring test on the combined key, so cl matches any entry whose feed, root or
        /// description contains it, and a key may span the ## separators.
        /// </summary>
        public bool ContainsKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }
            key = key.Trim().ToLower();
            return GetCombinedKey().Contains(key);
        }

        public override string ToString()
        {
            return $"{Root} | {Feed}";
        }
    }
}
