/*
 * Translates an equation component into operator text. Plus, Minus, Times and DivideBy become +,
 * -, * and /, and a JSFormula component returns its own token string when JSFormulaConfig
 * recognises it. A null input, any other component type, or a JSFormula without a token or with an
 * unrecognised name yields null.
 */
using SelraVik.Utils;

namespace SelraVik.Services.Formula
{
	public class FormulaTreeProcessor : IFormulaTreeProcessor
	{
		public string TranslateOperatorComponent(IFormulaEquationComponent formulaEquationComponent)
		{
			if (formulaEquationComponent == null)
			{
				return null;
			}

			switch (formulaEquationComponent.ComponentType)
			{
				case FormulaEquationComponentType.Plus:
					return "+";
				case FormulaEquationComponentType.Minus:
					return "-";
				case FormulaEquationComponentType.Times:
					return "*";
				case FormulaEquationComponentType.DivideBy:
					return "/";
                case FormulaEquationComponentType.JSFormula:
                    if (formulaEquationComponent.SymbolizedToken != null && formulaEquationComponent.SymbolizedToken.FormulaToken != null)
                    { 
                        // The function name is returned exactly as written in the token.
                        if (JSFormulaConfig.GetInstance().IsJSFormula(formulaEquationComponent.SymbolizedToken.FormulaToken.FormulaTokenString))
                            return formulaEquationComponent.SymbolizedToken.FormulaToken.FormulaTokenString;
                    }
                    break;
				default:
					break;
			}
			return null;
		}
	}
}
