/*
 * Contract that classifies one formula character, passed as a string, into a FormulaTokenType.
 */
namespace SelraVik.Services
{
    public interface IFormulaTokenTypeCalculator
    {
        FormulaTokenType GetFormulaTokenType(string formulaChar);
    }
}
