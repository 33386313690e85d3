/*
 * Contract that translates one equation component's operator into a string.
 */
namespace SelraVik.Services.Formula
{
    public interface IFormulaTreeProcessor
    {
        string TranslateOperatorComponent(IFormulaEquationComponent formulaEquationComponent);
    }
}
