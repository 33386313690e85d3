/*
 * Renders a formula tree as nested function-call text for one date index. Each operator node
 * becomes its math function name followed by its operands in parentheses, separated by commas.
 * Parenthetical and JSFormula operands recurse into the same rendering, and every other operand
 * becomes a parameter name.
 */
using System;
using System.Text;

namespace SelraVik.Services.Formula
{
	public class FormulaRequestProcessor : IFormulaRequestProcessor
	{
		private IFormulaRequestHelper FormulaRequestHelper
		{
			get;
		}

		public FormulaRequestProcessor(IFormulaRequestHelper formulaRequestHelper)
		{
			this.FormulaRequestHelper = formulaRequestHelper;
		}

		/// <summary>
		/// A node with a single operator-less child renders just that child, and a node with no
		/// children renders an empty string. Example: an operator node over leaves A and B gives
		/// name(pA,pB), where name comes from GetMathFunctionName and each p from GetParameterName.
		/// Nesting is capped at 10000 levels.
		/// </summary>
		public string GenerateIndividualFormulaEquation(IFormulaTreeComponent formulaTreeComponent, int dateIdx, int recursionCounter = 0)
		{
            recursionCounter++;
            if (recursionCounter > 10000)
            {
                throw new OverflowException("Recursion overflow generating formula equation.");
            }

            StringBuilder stringBuilder = new StringBuilder();
			if (formulaTreeComponent.Components.Count == 1 && formulaTreeComponent.Components[0].OperatorType == null)
			{
				stringBuilder.Append(ProcessOperand(formulaTreeComponent.Components[0],dateIdx, recursionCounter));
			}
			else if (formulaTreeComponent.Components.Count >= 1)
			{
				stringBuilder.Append(FormulaRequestHelper.GetMathFunctionName(formulaTreeComponent.OperatorType)).Append('(')
					.Append(ProcessOperand(formulaTreeComponent.Components[0],dateIdx, recursionCounter));

				for(int i = 1; i < formulaTreeComponent.Components.Count; i++)
				{
					stringBuilder.Append(",")
						.Append(ProcessOperand(formulaTreeComponent.Components[i],dateIdx, recursionCounter));
				}

				stringBuilder.Append(')');
			}

			return stringBuilder.ToString();
		}

		private string ProcessOperand(IFormulaTreeComponent formulaTreeComponent, int dateIdx, int recursionCounter)
		{
			if (formulaTreeComponent.OperandType == FormulaTreeOperandType.ParentheticalPhrase
				|| formulaTreeComponent.OperandType == FormulaTreeOperandType.JSFormula)
			{
				return GenerateIndividualFormulaEquation(formulaTreeComponent, dateIdx, recursionCounter);
			}

			return FormulaRequestHelper.GetParameterName(formulaTreeComponent, dateIdx);
		}
	}
}
