/*
 * Translates formula tree nodes and operator symbols into the names used in request text. Number
 * and Text operands keep their literal value, while Letter operands may get a date index suffix
 * and an fx prefix; other operand types yield null. Arithmetic symbols map to cell_* function
 * names, and any other operator name passes through trimmed and lower-cased.
 */
using MIMICShared;

namespace SelraVik.Services.Formula
{
    public interface IFormulaRequestHelper
    {
        string GetParameterName(IFormulaTreeComponent formulaTreeComponent, int dateIdx);
        string GetMathFunctionName(string formulaTreeOperatorType);
    }

    public class FormulaRequestHelper : IFormulaRequestHelper
    {
        #region CONSTANTS MAP function

        public const string OPERATOR_PLUS = "+";
        public const string OPERATOR_MINUS = "-";
        public const string OPERATOR_TIMES = "*";
        public const string OPERATOR_DIVIDEBY = "/";

        #endregion

        #region IFormulaRequestHelper Members

        public string GetParameterName(IFormulaTreeComponent formulaTreeComponent, int dateIdx)
        {
            if (formulaTreeComponent.OperandType == FormulaTreeOperandType.Number ||
                formulaTreeComponent.OperandType == FormulaTreeOperandType.Text)
            {
                return formulaTreeComponent.OperandValue;
            }
            else if (formulaTreeComponent.OperandType == FormulaTreeOperandType.Letter)
            {
                string functionLetter = formulaTreeComponent.OperandValue;
                // A non-negative dateIdx wraps the letter before the fx prefix is added, so letter
                // "ab" of a formula row with index 2 becomes "fx_ab_2".
                if (dateIdx >= 0)
                {
                    functionLetter = "_" + formulaTreeComponent.OperandValue + "_" + dateIdx;
                }
                return (formulaTreeComponent.IsFormula ? "fx" : "") + functionLetter;
            }
            return null;
        }

        public string GetMathFunctionName(string formulaTreeOperatorType)
        {
            if (string.IsNullOrWhiteSpace(formulaTreeOperatorType))
            {
                return null;
            }
            
            // Trimming and lower-casing happen before the switch, so " SUM " is returned as "sum"
            // and named functions always come back lower-case.
            formulaTreeOperatorType = formulaTreeOperatorType.Trim().ToLower();
            switch (formulaTreeOperatorType)
            {
                case OPERATOR_PLUS:
                    return "cell_sum";
                case OPERATOR_MINUS:
                    return "cell_diff";
                case OPERATOR_TIMES:
                    return "cell_product";
                case OPERATOR_DIVIDEBY:
                    return "cell_quotient";
                default:
                    return formulaTreeOperatorType;
            }
            
        }

        #endregion
    }
}
