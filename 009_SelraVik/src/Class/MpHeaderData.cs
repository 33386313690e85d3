/*
 * Carries one output column's header details: the symbol names and values (as lists and as
 * combined strings), the source feed, the column field, and its final and original data positions,
 * plus formula, time-average, currency and unit settings. The constructor sets only the flag and
 * the three settings; other members stay null or zero until assigned.
 */
using SelraVik.Models;
using System.Collections.Generic;

namespace SelraVik.Class
{
    public class MpHeaderData
    {
        public MpHeaderData()
        {
            IsFormulaHeader = false;
            TimeAverageUnit = TimeAverageUnit.Default;
            Currency = "";
            Unit = ""; 
        }

        public string SymbolsNamesAndValuesCombined { get; set; }

        public string SymbolNamesCombined { get; set; }

        public string SymbolValuesCombined { get; set; }

        public string SymbolFeedName { get; set; }

        public IList<string> SymbolNames { get; set; }

        public IList<string> SymbolValues { get; set; }

        public FeedFields Column { get; set; }

        public string SymbolDescription { get; set; }

        public int ColumnFinalIndex { get; set; }

        public int ColumnOriginalDataIndex { get; set; }

        public bool IsFormulaHeader { get; set; }

        public TimeAverageUnit TimeAverageUnit { get; set; }
        public string Currency { get; set; }
        public string Unit { get; set; }
    }

}
