/*
 * Pairs a version string with an ordered list of SymbolListControlRow; the constructor stores both
 * as given.
 */
using System.Collections.Generic;

namespace SelraVik.MPTimeSeries.Class
{
    public class HistorySymbolDataObj
    {
        public HistorySymbolDataObj(string version, List<SelraVik.Models.SymbolListControlRow> symbols)
        {
            this.version = version;
            this.symbols = symbols;
        }
        public string version { get; set; }
        public List<SelraVik.Models.SymbolListControlRow> symbols { get; set; }
    }
}
