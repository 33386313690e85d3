/*
 * Mutable holder for one formula token, pairing its type with its text, which starts empty rather
 * than null.
 */
using SelraVik.Services;
namespace SelraVik
{
    public class FormulaToken : IFormulaToken
    {
        public FormulaToken()
        {
            this.FormulaTokenString = "";
        }
        public FormulaTokenType TokenType { get; set; }

        public string FormulaTokenString { get; set; }
        public string FormulaSymbol { get; set; }
    }
}
