/*
 * Pairs a version string with lists of FavoriteSymbol keyed by string; the constructor stores both
 * arguments as given, and both properties stay settable afterwards.
 */
using System.Collections.Generic;

namespace SelraVik.MPTimeSeries.Class
{
    public class FavoriteSymbolDataObj
    {
        public FavoriteSymbolDataObj(string version, Dictionary<string, List<SelraVik.Models.FavoriteSymbol>> symbols)
        {
            this.version = version;
            this.symbols = symbols;
        }
        public string version { get; set; }
        public Dictionary<string, List<SelraVik.Models.FavoriteSymbol>> symbols { get; set; }
    }
}
