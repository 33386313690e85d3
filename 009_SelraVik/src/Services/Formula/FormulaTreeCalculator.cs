/*
 * Turns a flat layer of formula equation components into a tree of operator and operand nodes.
 * CalculateFormulaTree decides the shape of one layer, and BuildComponent turns each component
 * into a node; for parenthetical and JS formula components it calls CalculateFormulaTree on their
 * inner layer, so nesting depth follows parenthesis depth. Callers always get a new
 * FormulaTreeComponent. For an empty layer this node has no operator and no children, and only an
 * error is logged.
 */
using MIMICShared;
using SelraVik.MPTimeSeries.Class;

namespace SelraVik.Services.Formula
{
    public interface IFormulaTreeCalculator
    {
        IFormulaTreeComponent CalculateFormulaTree(IFormulaLayer formulaLayer);
    }

    public class FormulaTreeCalculator : IFormulaTreeCalculator
    {
        private IFormulaTreeProcessor FormulaTreeProcessor { get; }

        public FormulaTreeCalculator(IFormulaTreeProcessor formulaTreeProcessor)
        {
            FormulaTreeProcessor = formulaTreeProcessor;
        }

        public IFormulaTreeComponent CalculateFormulaTree(IFormulaLayer formulaLayer)
        {
            // The result is always this concrete type, which is why BuildComponent can cast
            // recursive results back to FormulaTreeComponent.
            FormulaTreeComponent masterTreeComponent = new FormulaTreeComponent();

            if (formulaLayer.FormulaEquationComponents.Count < 1)
            {
                Helper.LogError("Invalid formula, formulaLayer has no components!");
            }
            else if (formulaLayer.FormulaEquationComponents.Count == 1)
            {
                // If there is only one component, it becomes the only child of the master component
                masterTreeComponent.Components.Add(BuildComponent(formulaLayer.FormulaEquationComponents[0]));
            }
            else
            {
                // If the middle component is an operator, it becomes the master operator with its two neighbours as operands;
                // otherwise the first component is the operator and the rest are its operands
                if (formulaLayer.FormulaEquationComponents.Count > 2 && (FormulaLayerHelper.IsExpectedMathComponent(formulaLayer.FormulaEquationComponents[1].ComponentType, true)
                    || FormulaLayerHelper.IsExpectedMathComponent(formulaLayer.FormulaEquationComponents[1].ComponentType, false)))
                {
                    string operatorType = FormulaTreeProcessor.TranslateOperatorComponent(formulaLayer.FormulaEquationComponents[1]);
                    masterTreeComponent.OperatorType = operatorType;
                    masterTreeComponent.Components.Add(BuildComponent(formulaLayer.FormulaEquationComponents[0]));
                    masterTreeComponent.Components.Add(BuildComponent(formulaLayer.FormulaEquationComponents[2]));
                }
                else
                {
                    // Prefix form: for [max, a, b] the first component is translated as the
                    // operator and every later component becomes a child in order.
                    string operatorType = FormulaTreeProcessor.TranslateOperatorComponent(formulaLayer.FormulaEquationComponents[0]);
                    masterTreeComponent.OperatorType = operatorType;
                    for (var index = 1; index < formulaLayer.FormulaEquationComponents.Count; index++)
                    {
                        masterTreeComponent.Components.Add(BuildComponent(formulaLayer.FormulaEquationComponents[index]));
                    }
                }
            }

            return masterTreeComponent;
        }

        // Calls itself recursively, and will set IsFormula to true for letters which are formulas.
        private IFormulaTreeComponent BuildComponent(IFormulaEquationComponent formulaEquationComponent)
        {
            FormulaTreeComponent node = new FormulaTreeComponent();

            // Component types not handled below return the empty node created above, with default
            // operand type and no value.
            if (formulaEquationComponent.ComponentType == FormulaEquationComponentType.Letter)
            {
                node.OperandType = FormulaTreeOperandType.Letter;
                // Letters take their function letter and formula flag from the linked basket row,
                // not from the token text.
                node.OperandValue = formulaEquationComponent.SymbolizedToken.BasketControlRow.BasketRowFunctionLetter;
                node.IsFormula = formulaEquationComponent.SymbolizedToken.BasketControlRow.BasketRowIsFunction;
            }
            else if (formulaEquationComponent.ComponentType == FormulaEquationComponentType.Number)
            {
                node.OperandType = FormulaTreeOperandType.Number;
                node.OperandValue = formulaEquationComponent.SymbolizedToken.FormulaToken.FormulaTokenString;
                node.IsFormula = false;
            }
            else if (formulaEquationComponent.ComponentType == FormulaEquationComponentType.Text)
            {
                node.OperandType = FormulaTreeOperandType.Text;
                node.OperandValue = formulaEquationComponent.SymbolizedToken.FormulaToken.FormulaTokenString;
                node.IsFormula = false;
            }
            else if (formulaEquationComponent.ComponentType == FormulaEquationComponentType.ParentheticalPhrase)
            {
                // The node returned for the inner layer is kept and only its operand type is
                // overwritten, so its operator and children come from the parenthesised content.
                node = (FormulaTreeComponent)CalculateFormulaTree(formulaEquationComponent.ParentheticalComponents);
                node.OperandType = FormulaTreeOperandType.ParentheticalPhrase;
            }
            else if (formulaEquationComponent.ComponentType == FormulaEquationComponentType.JSFormula)
            {
                node = (FormulaTreeComponent)CalculateFormulaTree(formulaEquationComponent.ParentheticalComponents);
                node.OperandType = FormulaTreeOperandType.JSFormula;
            }
            else if (formulaEquationComponent.ComponentType == FormulaEquationComponentType.JSFormulaPara)
            {
                // A JSFormulaPara is marked as a plain parenthetical phrase, unlike JSFormula,
                // which keeps its own operand type.
                node = (FormulaTreeComponent)CalculateFormulaTree(formulaEquationComponent.ParentheticalComponents);
                node.OperandType = FormulaTreeOperandType.ParentheticalPhrase;
            }

            return node;
        }
    }
}
