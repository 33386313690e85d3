/*
 * Mutable formula tree node holding an operator, an operand kind and value, a formula flag and
 * child nodes; the child list starts empty.
 */
using System.Collections.Generic;

namespace SelraVik.Services.Formula
{	
	public class FormulaTreeComponent : IFormulaTreeComponent
	{
		public FormulaTreeComponent()
		{
			Components = new List<IFormulaTreeComponent>();
		}

		public string OperatorType { get; set; }

		public FormulaTreeOperandType OperandType { get; set; }

		public bool IsFormula { get; set; }

		public string OperandValue { get; set; }

		public IList<IFormulaTreeComponent> Components { get; set; }
	}
}
