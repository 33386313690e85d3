/*
 * Carries one profile symbol row for display, adding time averaging, currency, unit, formula and
 * hidden flags to the fields a ProfileSymbol holds.
 */
using SelraVik.Models;

namespace SelraVik.Class
{
    public class ProfileSymbolDisplay
    {
        private ProfileSymbolDisplay() { }

        public ProfileSymbolDisplay(string fx, string feed, string symbol, string column, 
            TimeAverageUnit timeUnit, string currency, string unit, bool isFormula,
            bool isHidden)
        {
            this.FxRowName = fx;
            this.FeedName = feed;
            this.SymbolName = symbol;
            this.ColumnName = column;
            // TimeUnit holds the enum's name as text, while TimeAverageUnit keeps the value
            // itself. Both are set together only here, so using just one setter later lets them
            // drift apart.
            this.TimeUnit = timeUnit.ToString();
            this.TimeAverageUnit = timeUnit;
            this.Currency = currency;
            this.Unit = unit;
            this.IsFormula = isFormula;
            this.IsHidden = isHidden;
        }

        /// <summary>
        /// abbr of FX
        /// </summary>
        public string FxRowName { get; set; }

        public string FeedName { get; set; }

        public string SymbolName { get; set; }

        public string ColumnName { get; set; }

        public string TimeUnit { get; set; }

        /// <summary>
        /// USD or EUR ...
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// BBL, MT ...
        /// </summary>
        public string Unit { get; set; }

        public bool IsHidden { get; set; }

        public TimeAverageUnit TimeAverageUnit { get; set; }

        public bool IsFormula { get; set; }
    }
}
