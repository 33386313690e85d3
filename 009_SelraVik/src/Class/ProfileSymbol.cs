/*
 * One symbol entry of a profile's JSON body, holding the function letter, feed, symbol and column
 * of a basket row in the order PrepareSymbols receives them.
 */
namespace SelraVik.Class
{
    public class ProfileSymbol
    {
        private ProfileSymbol() { }

        public ProfileSymbol(string fx, string feed, string symbol, string column)
        {
            this.FxRowName = fx;
            this.FeedName = feed;
            this.SymbolName = symbol;
            this.ColumnName = column;
        }

        /// <summary>
        /// abbr of FX
        /// </summary>
        public string FxRowName { get; set; }

        public string FeedName { get; set; }

        public string SymbolName { get; set; }

        public string ColumnName { get; set; }
    }
}
