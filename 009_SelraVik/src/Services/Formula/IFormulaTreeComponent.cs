/*
 * A formula tree node: an operator held as a string, an operand type and value, a formula flag,
 * and child components.
 */
using System.Collections.Generic;

namespace SelraVik.Services.Formula
{
    public interface IFormulaTreeComponent
    {
        string OperatorType { get; set; }

        FormulaTreeOperandType OperandType { get; set; }

        bool IsFormula { get; set; }

        string OperandValue { get; set; }

        IList<IFormulaTreeComponent> Components { get; set; }
    }
}
