/*
 * Pairs a version string with lists of RootObj keyed by string; the constructor stores both
 * exactly as given, with no copying or checks.
 */
using System.Collections.Generic;

namespace SelraVik.MPTimeSeries.Class
{
    public class FavoriteRootDataObj
    {
        public FavoriteRootDataObj(string version, Dictionary<string, List<SelraVik.Models.RootObj>> roots)
        {
            this.version = version;
            this.roots = roots;
        }
        public string version { get; set; }
        public Dictionary<string, List<SelraVik.Models.RootObj>> roots { get; set; }
    }
}
