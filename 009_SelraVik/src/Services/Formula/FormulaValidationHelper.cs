/*
 * Validates tokenized formulas at several levels. Some checks look at the raw string, such as
 * parenthesis balance; others at single tokens, such as first and last position and letter format;
 * others at adjacent token pairs or at attached basket metadata. IsValidAdvancedFormula builds the
 * same layer and tree as the request generator, and CheckTreeComponent walks it recursively. At
 * each operator node it compares the child count with the parameter count configured for that
 * function in JSFormulaConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MIMICShared;
using SelraVik.MPTimeSeries.Class;
using SelraVik.Utils;

namespace SelraVik.Services.Formula
{
    public interface IFormulaValidationHelper
    {
        bool CheckForBalancedParentheses(string incomingString);
        bool IsValidFirstToken(FormulaTokenType formulaTokenType);
        bool IsValidLastToken(FormulaTokenType formulaTokenType);
        bool IsValidFunctionLetterToken(string tokenString, FormulaTokenType tokenType);
        bool IsValidSuccessorToken(FormulaTokenType previousTokenType, FormulaTokenType currentTokenType);
        bool HasNoMetadata(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens);
        bool IsValidAdvancedFormula(IList<IFormulaTokenSymbolized> tokens);
        bool CheckTreeComponent(IFormulaTreeComponent component, int recursionCounter = 0);
    }

    public class FormulaValidationHelper : IFormulaValidationHelper
    {
        private IFormulaLayerCalculator FormulaLayerCalculator { get; }
        private IFormulaTreeCalculator FormulaTreeCalculator { get; }

        public FormulaValidationHelper(IFormulaLayerCalculator formulaLayerCalculator, IFormulaTreeCalculator formulaTreeCalculator)
        {
            FormulaLayerCalculator = formulaLayerCalculator;
            FormulaTreeCalculator = formulaTreeCalculator;
        }

        /// <summary>
        /// Keeps a running count of open parentheses and fails as soon as it goes negative, so ")("
        /// is rejected although its totals match. A null string throws when enumerated.
        /// </summary>
        public bool CheckForBalancedParentheses(string incomingString)
        {
            int balance = 0;
            foreach (char chars in incomingString)
            {
                if (chars.Equals('('))
                {
                    balance++;
                }
                else if (chars.Equals(')'))
                {
                    balance--;
                    if (balance < 0) { return false; }
                }
            }

            return (balance == 0);
        }

        public bool IsValidFirstToken(FormulaTokenType formulaTokenType)
        {
            // Operators and a closing parenthesis cannot start a formula, so a leading minus sign
            // is rejected.
            return formulaTokenType != FormulaTokenType.DivideBy
                   && formulaTokenType != FormulaTokenType.Minus
                   && formulaTokenType != FormulaTokenType.Plus
                   && formulaTokenType != FormulaTokenType.Times
                   && formulaTokenType != FormulaTokenType.RightParen;
        }

        public bool IsValidLastToken(FormulaTokenType formulaTokenType)
        {
            return formulaTokenType != FormulaTokenType.DivideBy
                   && formulaTokenType != FormulaTokenType.Minus
                   && formulaTokenType != FormulaTokenType.Plus
                   && formulaTokenType != FormulaTokenType.Times
                   && formulaTokenType != FormulaTokenType.LeftParen;
        }

        public bool IsValidFunctionLetterToken(string tokenString, FormulaTokenType tokenType)
        {
            // Only Letter tokens are checked; every other token type passes.
            if (tokenType != FormulaTokenType.Letter)
            {
                return true;
            }
            else
            {
                if (tokenString == null)
                {
                    return false;
                }

                // The pattern is anchored only at the end, so any string ending in a letter
                // followed by letters or digits passes: "a1" and "1a" pass, while "a_1" fails.
                Regex r = new Regex("[a-zA-Z]+[a-zA-Z0-9]*$");
                if (!r.IsMatch(tokenString))
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsValidSuccessorToken(FormulaTokenType previousTokenType, FormulaTokenType currentTokenType)
        {
            // Rejects two operators in a row, e.g. "a + * b".
            if ((previousTokenType == FormulaTokenType.Plus
                 || previousTokenType == FormulaTokenType.Minus
                 || previousTokenType == FormulaTokenType.Times
                 || previousTokenType == FormulaTokenType.DivideBy)
                && (currentTokenType == FormulaTokenType.Plus
                    || currentTokenType == FormulaTokenType.Minus
                    || currentTokenType == FormulaTokenType.Times
                    || currentTokenType == FormulaTokenType.DivideBy))
            {
                return false;
            }

            // Rejects an operand or closing parenthesis followed directly by an operand or opening
            // parenthesis, e.g. "a b" or ") (". Every pair not caught above, such as "( +", is
            // allowed.
            if ((previousTokenType == FormulaTokenType.Letter
                 || previousTokenType == FormulaTokenType.Number
                 || previousTokenType == FormulaTokenType.RightParen)
                && (currentTokenType == FormulaTokenType.Letter
                    || currentTokenType == FormulaTokenType.Number
                    || currentTokenType == FormulaTokenType.LeftParen))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns True if there are no "Letter" tokens that have metatdata
        /// </summary>
        /// <param name="symbolizedFormulaTokens"></param>
        /// <returns></returns>
        public bool HasNoMetadata(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens)
        {
            // Only the first selected column of each letter's basket row is inspected. A missing
            // row, null columns or an empty column list counts as no metadata, and an input with
            // no Letter tokens returns true.
            return symbolizedFormulaTokens.Where(token => token.FormulaToken.TokenType == FormulaTokenType.Letter)
                   .All(token => token.BasketControlRow?.SelectedColumns == null
                                 || token.BasketControlRow.SelectedColumns.Count == 0
                                 || !token.BasketControlRow.SelectedColumns[0].IsMetaColumn);
        }

        public bool IsValidAdvancedFormula(IList<IFormulaTokenSymbolized> tokens)
        {
            // Same layer-then-tree pipeline as FormulaRequestGenerator.GenerateFormulaEquation, so
            // validation sees the same structure that is later turned into request text.
            IFormulaLayer formulaLayer = FormulaLayerCalculator.CalculateFormulaLayers(tokens);

            IFormulaTreeComponent tree = FormulaTreeCalculator.CalculateFormulaTree(formulaLayer);

            if (!CheckTreeComponent(tree))
            {
                return false;
            }

            return true;
        }

        #region  ReferenceTree.CheckTreeComponent

        /// <summary>
        /// Called recursively
        /// </summary>
        /// <param name="component"></param>
        /// <returns>Returns false ONLY when there is a complete failure</returns>
        public bool CheckTreeComponent(IFormulaTreeComponent component, int recursionCounter = 0)
        {
            // The counter is passed by value, so it measures the depth of the current path rather
            // than the total number of nodes; a path deeper than 1000 throws instead of returning
            // false.
            recursionCounter++;
            if (recursionCounter > 1000)
            {
                throw new OverflowException("Recursion overflow check tree component.");
            }
            bool success = true;

            if (IsInValidComponent(component))
                return false;

            if (component.Components != null)
            {
                // Children are checked in order and the loop stops at the first failing child.
                foreach (IFormulaTreeComponent child in component.Components)
                {
                    if (!CheckTreeComponent(child, recursionCounter))
                    {
                        success = false;
                        break;
                    }
                }
            }

            return success;
        }

        private static bool IsInValidComponent(IFormulaTreeComponent component)
        {
            // Returns false, meaning not invalid, for a null node, a node without an operator
            // (such as an operand or a single-child wrapper), a null child list, or an operator
            // with no configured match or parameters.
            if (component == null)
                return false;

            string function = component.OperatorType;
            if (string.IsNullOrWhiteSpace(function))
                return false;

            if (component.Components == null)
                return false;

            // Only the first configured match is used to count the required parameters.
            List<JSFormula> matchJSFormulas = JSFormulaConfig.GetInstance().GetMatchJSFormula(function, true);

            if (matchJSFormulas.Count <= 0)
            {
                return false;
            }
            JSFormula jsFormula = matchJSFormulas[0];
            if (jsFormula.Parameters == null)
                return false;

            int requestParameterCount = 0;
            foreach (Tuple<string, JSFormulaParameterType, bool, bool> formulaParameter in jsFormula.Parameters)
            {
                // Parameters whose fourth tuple item is true are not counted. Example: three
                // parameters with one such flag require two children, so a node with one child is
                // invalid.
                if (!formulaParameter.Item4)
                {
                    requestParameterCount++;
                }
            }

            // Only too few children counts as invalid; extra children are accepted.
            if (component.Components.Count < requestParameterCount)
            {
                return true;
            }


            return false;
        }

        #endregion
    }
}
