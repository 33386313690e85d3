/*
 * Contract that converts a formula layer into a formula tree component.
 */
namespace SelraVik.Services.Formula
{
    public interface IFormulaTreeCalculator
    {
        IFormulaTreeComponent CalculateFormulaTree(IFormulaLayer formulaLayer);
    }
}
