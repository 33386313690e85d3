/*
 * Holds the selected columns, per-symbol value lists, formula and display settings for a feed. It
 * also derives whether the insertTimes field was requested and how many non-meta columns the
 * symbols expand to. The constructor leaves SelectedColumns and SymbolList null, so each derived
 * getter checks for null and falls back to false or zero.
 */
using SelraVik.Models;

using System.Collections.Generic;
using System.Linq;

namespace SelraVik.Class
{
    public class MpColumnSymbolData
    {
        public MpColumnSymbolData()
        {
            BasketRowFormulaReferenceInfo = "";
            IsFormulaReferenceHiddenColumn = false;
            TimeAverageUnit = TimeAverageUnit.Default;
            Currency = "";
            Unit = "";
        }

        public IList<FeedFields> SelectedColumns { get; set; }
        public IDictionary<string, List<string>> SymbolList { get; set; }
        public string FeedName { get; set; }
        public string Formula { get; set; }
        public string BasketRowFormulaReferenceInfo { get; set; }
        public bool IsFormulaReferenceHiddenColumn { get; set; }
        public TimeAverageUnit TimeAverageUnit { get; set; }
        public string Currency { get; set; }
        public string Unit { get; set; }

        public bool IncludeInsertTimes
        {
            get
            {
                if (SelectedColumns != null)
                {
                    // The match is exact and case-sensitive against the field name "insertTimes".
                    return SelectedColumns.Any(selectedColumn => selectedColumn.fieldName.Equals("insertTimes"));
                }
                return false;
            }
        }

        private int NumberOfNonMetaColumns
        {
            get
            {
                if (SelectedColumns != null)
                {
                    // Meta columns are excluded, so only data-bearing fields are counted per
                    // symbol.
                    return SelectedColumns.Count(column => !column.IsMetaColumn);
                }
                return 0;
            }
        }

        private int NumberOfSymbols
        {
            get
            {
                // Only the first dictionary entry's list is counted, so the lengths of the other
                // entries' lists play no part in the result.
                if (SymbolList != null && SymbolList.Count > 0 && SymbolList.ElementAt(0).Value != null)
                {
                    return SymbolList.ElementAt(0).Value.Count;
                }
                return 0;
            }
        }

        public int TotalNumberOfNonMetaColumns
        {
            get
            {
                // For example, 3 non-meta columns and a first symbol list of 4 values give 12. If
                // either factor is zero, including a null collection, the total is 0.
                return NumberOfNonMetaColumns * NumberOfSymbols;
            }
        }
    }
}
