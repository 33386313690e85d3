/*
 * Pairs a version string with feed lists keyed by name; FavoriteFeedData treats an empty version
 * as a file holding only the bare dictionary.
 */
using System.Collections.Generic;
using SelraVik.Class;

namespace SelraVik.MPTimeSeries.Class
{
    public class FavoriteFeedDataObj
    {
        public FavoriteFeedDataObj(string version,Dictionary<string, List<Feed>> feeds)
        {
            this.version = version;
            this.feeds = feeds;
        }
        public string version { get; set; }
        public Dictionary<string, List<Feed>> feeds { get; set; }
    }
}
