/*
 * Holds one basket row's symbol selection as a plain snapshot: its key-value pairs, display text,
 * feed, formula details, time-average unit, and the chosen and metadata currency and unit. The
 * BasketControlRow constructor fills these from the row and reads the chosen currency and unit
 * through the row's getter methods. The header and conversion helpers call PreviewItem's static
 * methods, so a snapshot and a live row follow the same rules for when a header shows "Default".
 */
using System.Collections.Generic;
using SelraVik.Models;

namespace SelraVik.Class
{
    public class MpTimeSeriesSymbols
    {
        /// <summary>
        /// Both collections start empty. The row constructor replaces KeyValues with the row's
        /// dictionary, and nothing in this class fills SelectedColumns.
        /// </summary>
        public Dictionary<string, string> KeyValues = new Dictionary<string, string>();
        public List<FeedFields> SelectedColumns = new List<FeedFields>();
        /// <summary>
        /// The default constructor sets only the formula-reference fields, so the other strings
        /// stay null.
        /// </summary>
        public MpTimeSeriesSymbols()
        {
            FormulaReferenceInfo = "";
            IsFormulaReferenceHiddenColumn = false;
        }

        public MpTimeSeriesSymbols(BasketControlRow row)
        {
            Description = row.BasketRowDescription;
            DisplayStr = row.BasketRowSymbolFunctionData;
            KeyValues = row.BasketRowSymbols;
            FeedName = row.FeedName;
            IsFormula = row.BasketRowIsFunction;
            FormulaLetter = row.BasketRowFunctionLetter;
            SymbolizedFormulaTokens = row.BasketRowSymbolizedFormulaTokens;
            FormulaReferenceInfo = row.BasketRowFormulaReferenceInfo;
            IsFormulaReferenceHiddenColumn = row.IsFormulaReferenceHiddenColumn;
            TimeAverageUnit = row.TimeAverageUnit;
            Currency = row.GetSelectedCurrency();
            MetaCurrency = row.MetaCurrency;
            Unit = row.GetSelectedUnitOfMeasure();
            MetaUnit = row.MetaUnit;
        }

        /// <summary>
        /// Joins only the values, in the dictionary's enumeration order. For example, values A and
        /// B give "A,B", and an empty dictionary gives empty text.
        /// </summary>
        public string KeyValueStr
        {
            get
            {
                return string.Join(",", KeyValues.Values);
            }
        }

        public string DisplayStr { get; set; }

        public string Description { get; set; }

        public string FeedName { get; set; }

        public bool IsFormula { get; set; }

        public string FormulaLetter { get; set; }

        public IList<SelraVik.MPTimeSeries.Class.IFormulaTokenSymbolized> SymbolizedFormulaTokens { get; set; }

        public string FormulaReferenceInfo { get; set; }

        public bool IsFormulaReferenceHiddenColumn { get; set; }

        public TimeAverageUnit TimeAverageUnit { get; set; }

        public string MetaCurrency { get; set; }

        public string Currency { get; set; }

        /// <summary>
        /// Returns "Default" when PreviewItem finds no conversion needed from MetaCurrency to
        /// Currency, and otherwise returns Currency itself.
        /// </summary>
        public string GetHeaderCurrency()
        {
            return PreviewItem.GetHeaderCurrency(MetaCurrency, Currency);
        }

        public bool NeedCurrencyConversion()
        {
            return PreviewItem.NeedCurrencyConversion(MetaCurrency, Currency);
        }

        public string MetaUnit { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Same rule as GetHeaderCurrency, applied to MetaUnit and Unit.
        /// </summary>
        public string GetHeaderUnit()
        {
            return PreviewItem.GetHeaderUnit(MetaUnit, Unit);
        }

        public bool NeedUnitConversion()
        {
            return PreviewItem.NeedUnitConversion(MetaUnit, Unit);
        }
    }
}
