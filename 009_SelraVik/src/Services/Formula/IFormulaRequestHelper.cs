/*
 * Maps tree components to parameter names, and operator strings to function names.
 */
namespace SelraVik.Services.Formula
{
    public interface IFormulaRequestHelper
    {
        string GetParameterName(IFormulaTreeComponent formulaTreeComponent, int dateIdx);

        string GetMathFunctionName(string formulaTreeOperatorType);
    }
}
