/*
 * One formula token: its type, plus the FormulaTokenString and FormulaSymbol strings.
 */
namespace SelraVik.Services
{
    public interface IFormulaToken
    {
        FormulaTokenType TokenType { get; set; }

        string FormulaTokenString { get; set; }

        string FormulaSymbol { get; set; }
    }
}
