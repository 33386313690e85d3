/*
 * Contract that produces one equation string from a tree component; its recursion counter defaults
 * to 0.
 */
namespace SelraVik.Services.Formula
{
    public interface IFormulaRequestProcessor
    {
        string GenerateIndividualFormulaEquation(IFormulaTreeComponent formulaTreeComponent, int dateIdx,
            int recursionCounter = 0);
    }
}
