/*
 * Builds a layered structure from symbolized formula tokens and then reshapes it.
 * CalculateFormulaParentheticalComponents drops whitespace and unmapped tokens. It nests each
 * parenthesized span, and each JSFormula call with its argument spans, into child layers.
 * SetFormulaComplexity walks those layers and flags the first layer found that holds too many
 * operators; CalculateFormulaLayers then groups one operator of a flagged layer with its two
 * neighbours into a new parenthetical component. Each recursive method caps nesting at 10000
 * levels through a counter passed by value, so the cap limits depth, not the total number of
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelraVik.MPTimeSeries.Class;

namespace SelraVik.Services.Formula
{
    public class FormulaLayerProcessor : IFormulaLayerProcessor
    {
        /// <summary>
        /// Supplies the token-to-component mapping and the parenthesis and range lookups used while
        /// nesting; it is set once by the constructor.
        /// </summary>
        private IFormulaLayerHelper LayerHelper
        {
            get;
        }

        public FormulaLayerProcessor(IFormulaLayerHelper formulaLayerHelper)
        {
            LayerHelper = formulaLayerHelper;
        }

        /// <summary>
        /// Returns a new list that keeps the tokens in their original order without any Whitespace
        /// token; Invalid tokens are kept, and the input list is left unchanged.
        /// </summary>
        public IList<IFormulaTokenSymbolized> StripWhitespace(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens)
        {
            return symbolizedFormulaTokens.Where(token => token.FormulaToken.TokenType != FormulaTokenType.Whitespace).ToList();
        }

        /// <summary>
        /// Returns a new layer whose components follow the token order. Every layer built here
        /// starts with IsComplex false, and the flag is left for SetFormulaComplexity to set.
        /// </summary>
        public IFormulaLayer CalculateFormulaParentheticalComponents(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int recursionCounter = 0)
        {
            // The counter is a value parameter, so sibling calls share the same depth, and only
            // nesting deeper than 10000 levels throws.
            recursionCounter++;
            if (recursionCounter > 10000)
            {
                throw new OverflowException("Recursion overflow calculating formula parentheses.");
            }

            List<IFormulaEquationComponent> formulaEquationComponents = new List<IFormulaEquationComponent>();
            for (int i = 0; i < symbolizedFormulaTokens.Count; i++)
            {
                IFormulaTokenSymbolized tokenSymbolized = symbolizedFormulaTokens[i];
                FormulaTokenType tokenType = tokenSymbolized.FormulaToken.TokenType;
                switch (tokenType)
                {
                    // Whitespace and Invalid tokens produce no component.
                    case FormulaTokenType.Whitespace:
                    case FormulaTokenType.Invalid:
                        continue;
                }

                FormulaEquationComponent formulaEquationComponent = new FormulaEquationComponent();
                // A token type the helper cannot map yields null and is dropped without error, so
                // such tokens never reach the layer.
                FormulaEquationComponentType? componentType = LayerHelper.GetFormulaEquationComponentType(tokenType);

                if (componentType == null)
                {
                    continue;
                }

                formulaEquationComponent.ComponentType = (FormulaEquationComponentType)componentType;

                switch ((FormulaEquationComponentType)componentType)
                {
                    case FormulaEquationComponentType.ParentheticalPhrase:
                    {
                        // Index of the paren that closes the one at i; -1 means the tokens end
                        // before the group closes.
                        int closeParenIdx = LayerHelper.FindRelatedCloseParen(symbolizedFormulaTokens, i);
                        if (closeParenIdx == -1)
                        {
                            throw new Exception("formula is not complete");
                        }

                        // Only the tokens strictly inside the parentheses are nested. For the
                        // tokens A ( B + C ), with the open paren at index 1 and the close at 5,
                        // the range is indices 2 to 4, and the child layer holds B, + and C.
                        IList<IFormulaTokenSymbolized> range = LayerHelper.GetSymbolizedTokenRange(symbolizedFormulaTokens, i + 1, closeParenIdx - 1);
                        IFormulaLayer nestedFormulaLayer = CalculateFormulaParentheticalComponents(range, recursionCounter);
                        formulaEquationComponent.ParentheticalComponents = nestedFormulaLayer;

                        // Jumping to the close paren lets the loop's i++ resume after the group,
                        // so the inner tokens are not handled a second time at this level.
                        i = closeParenIdx;
                        break;
                    }
                    case FormulaEquationComponentType.JSFormula:
                    {
                        // A function call is stored as a ParentheticalPhrase so later steps treat
                        // it as one operand. Its child layer starts with a JSFormula component
                        // carrying the function token, followed by one JSFormulaPara for each
                        // argument.
                        formulaEquationComponent.ComponentType = FormulaEquationComponentType.ParentheticalPhrase;
                        // closeParenIdx holds the index returned by FindRelatedJSFormulaOpenParen,
                        // which then becomes the start for finding the matching closer,
                        // closeParenIdx2; the argument tokens lie strictly between the two.
                        int closeParenIdx = LayerHelper.FindRelatedJSFormulaOpenParen(symbolizedFormulaTokens, i);
                        int closeParenIdx2 = LayerHelper.FindRelatedCloseParen(symbolizedFormulaTokens, closeParenIdx);
                        var dataRange = LayerHelper.GetMultipleSymbolizedTokenRange(symbolizedFormulaTokens, closeParenIdx + 1, closeParenIdx2 - 1);
                        if(closeParenIdx2 == -1)
                        {
                            throw new Exception("formula is not complete");
                        }
                        formulaEquationComponent.ParentheticalComponents = new FormulaLayer
                        {
                            FormulaEquationComponents = new List<IFormulaEquationComponent>(),
                            IsComplex = false
                        };
                        var parentheticalComps = formulaEquationComponent.ParentheticalComponents.FormulaEquationComponents;

                        FormulaEquationComponent jsComponent = new FormulaEquationComponent();
                        jsComponent.ComponentType = FormulaEquationComponentType.JSFormula;
                        jsComponent.SymbolizedToken = tokenSymbolized;

                        parentheticalComps.Add(jsComponent);
                        // Each token list from GetMultipleSymbolizedTokenRange becomes one
                        // argument and is nested by this same method, so an argument may hold its
                        // own parentheses and calls.
                        foreach(var para in dataRange)
                        {
                            FormulaEquationComponent jsDataComponent = new FormulaEquationComponent();
                            jsDataComponent.ComponentType = FormulaEquationComponentType.JSFormulaPara;

                            IFormulaLayer nestedFormulaLayer = CalculateFormulaParentheticalComponents(para, recursionCounter);
                            jsDataComponent.ParentheticalComponents = nestedFormulaLayer;
                            parentheticalComps.Add(jsDataComponent);
                        }

                        // Resume after the call's closing paren.
                        i = closeParenIdx2;
                        break;
                    }
                    default:
                        // Operands and operators keep their token; only grouped components carry a
                        // child layer instead.
                        formulaEquationComponent.SymbolizedToken = tokenSymbolized;
                        break;
                }

                formulaEquationComponents.Add(formulaEquationComponent);
            }

            FormulaLayer formulaLayer = new FormulaLayer
            {
                FormulaEquationComponents = formulaEquationComponents,
                IsComplex = false
            };

            return formulaLayer;
        }

        /// <summary>
        /// Returns true as soon as some layer exceeds the operator limit, whether it is this one or
        /// one nested in a ParentheticalPhrase or JSFormulaPara, and sets IsComplex on that layer
        /// only. Plus, Minus, Times and DivideBy count as operators. With withMultiplyDivide false,
        /// two operators are enough, so A+B-C is complex. With it true, a layer is complex only
        /// once two operators have been counted and a Times or DivideBy has been seen: A+B*C is
        /// complex, A+B-C is not.
        /// </summary>
        public bool SetFormulaComplexity(IFormulaLayer formulaLayer, bool withMultiplyDivide, int recursionCounter)
        {
            recursionCounter++;
            if (recursionCounter > 10000)
            {
                throw new OverflowException("Recursion overflow setting formula complexity.");
            }

            IList<IFormulaEquationComponent> equationComponents = formulaLayer.FormulaEquationComponents;
            // Check complexity to know when to break up into multiple calls.
            var complexityCount = 0;
            bool complexCheckResult = false;
            // The flag is reset first so it reflects only the current pass. Outer layers stay
            // false when the complexity is found in a nested layer, because the method returns at
            // once.
            formulaLayer.IsComplex = false;
            bool containsMultiplyDivide = false;
            foreach (IFormulaEquationComponent equationComponent in equationComponents)
            {
                if (equationComponent.ComponentType == FormulaEquationComponentType.Times ||
                    equationComponent.ComponentType == FormulaEquationComponentType.DivideBy)
                {
                    containsMultiplyDivide = true;
                    complexityCount++;
                    // containsMultiplyDivide stays true once set, so a later Plus or Minus also
                    // counts toward complexity when withMultiplyDivide is set.
                    complexCheckResult = CheckComplexityCount(complexityCount, withMultiplyDivide, containsMultiplyDivide, formulaLayer);
                }

                else if (equationComponent.ComponentType == FormulaEquationComponentType.Plus ||
                         equationComponent.ComponentType == FormulaEquationComponentType.Minus)
                {
                    complexityCount++;
                    complexCheckResult = CheckComplexityCount(complexityCount, withMultiplyDivide, containsMultiplyDivide, formulaLayer);
                }

                else if (equationComponent.ComponentType == FormulaEquationComponentType.ParentheticalPhrase || equationComponent.ComponentType == FormulaEquationComponentType.JSFormulaPara)
                {
                    // The nested call keeps its own count, so operators inside the parentheses do
                    // not add to this layer's complexityCount.
                    complexCheckResult = SetFormulaComplexity(equationComponent.ParentheticalComponents, withMultiplyDivide, recursionCounter);
                }

                if (complexCheckResult)
                {
                    return complexCheckResult;
                }
            }

            return complexCheckResult;
        }

        /// <summary>
        /// Marks formulaLayer complex and returns true when more than one operator has been counted
        /// and, if withMultiplyDivide is set, a Times or DivideBy has also been seen. Otherwise it
        /// returns false and leaves the flag untouched.
        /// </summary>
        private bool CheckComplexityCount(int complexityCount, bool withMultiplyDivide, bool containsMultiplyDivide, IFormulaLayer formulaLayer)
        {
            if (complexityCount > 1)
            {
                if (withMultiplyDivide)
                {
                    if (containsMultiplyDivide)
                    {
                        formulaLayer.IsComplex = true;
                        return true;
                    }
                }
                else
                {
                    formulaLayer.IsComplex = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a new layer from formulaLayer. When formulaLayer is complex, the first component
        /// that FormulaLayerHelper.IsExpectedMathComponent accepts for withMultiplyDivide is
        /// grouped with its left and right neighbours into one ParentheticalPhrase; later matches
        /// in the same layer are copied unchanged. Nested ParentheticalPhrase and JSFormulaPara
        /// layers are rebuilt the same way. Example: if the operator at index 3 of A, +, B, *, C is
        /// the match, the result is A, +, (B * C).
        /// </summary>
        public IFormulaLayer CalculateFormulaLayers(IFormulaLayer formulaLayer, bool withMultiplyDivide, int recursionCounter = 0)
        {
            recursionCounter++;
            if (recursionCounter > 10000)
            {
                throw new OverflowException("Recursion overflow calculating formula layers.");
            }

            List<IFormulaEquationComponent> equationComponents = new List<IFormulaEquationComponent>();
            // IsComplex is not set on the rebuilt layer here.
            FormulaLayer newFormulaLayer = new FormulaLayer
            {
                FormulaEquationComponents = equationComponents
            };

            IList<IFormulaEquationComponent> formulaEquationComponents = formulaLayer.FormulaEquationComponents;
            // skip limits each call to a single grouping per layer.
            bool skip = false;
            for (int i = 0; i < formulaEquationComponents.Count; i++)
            {
                IFormulaEquationComponent equationComponent = formulaEquationComponents[i];
                if (FormulaLayerHelper.IsExpectedMathComponent(equationComponent.ComponentType, withMultiplyDivide)
                    && formulaLayer.IsComplex && !skip)
                {

                    // Until the first grouping, output and input indices match, so the left
                    // operand, which was the last component copied, sits at i - 1 in the output
                    // and is removed there.
                    equationComponents.RemoveAt(i - 1);

                    FormulaEquationComponent parentheticalFormulaEquationComponent
                        = new FormulaEquationComponent { ComponentType = FormulaEquationComponentType.ParentheticalPhrase };

                    FormulaLayer parentheticalFormulaLayer = new FormulaLayer
                    {
                        IsComplex = false,
                        FormulaEquationComponents = new List<IFormulaEquationComponent>()
                    };

                    // The group reuses the original component objects, so its operands are not
                    // rebuilt by this method.
                    parentheticalFormulaLayer.FormulaEquationComponents.Add(formulaEquationComponents[i - 1]);
                    parentheticalFormulaLayer.FormulaEquationComponents.Add(formulaEquationComponents[i]);
                    parentheticalFormulaLayer.FormulaEquationComponents.Add(formulaEquationComponents[i + 1]);

                    parentheticalFormulaEquationComponent.ParentheticalComponents = parentheticalFormulaLayer;

                    equationComponents.Add(parentheticalFormulaEquationComponent);

                    skip = true;
                    // Skips the right operand, which is now inside the group.
                    i++;
                }

                else if (equationComponent.ComponentType == FormulaEquationComponentType.ParentheticalPhrase || equationComponent.ComponentType == FormulaEquationComponentType.JSFormulaPara)
                {
                    // The same component object is updated in place, so the input layer's nested
                    // component also ends up pointing at the rebuilt child layer.
                    IFormulaEquationComponent parentheticalFormulaEquationComponent = equationComponent;
                    parentheticalFormulaEquationComponent.ParentheticalComponents = CalculateFormulaLayers(equationComponent.ParentheticalComponents, withMultiplyDivide, recursionCounter);
                    equationComponents.Add(parentheticalFormulaEquationComponent);
                }

                else
                {
                    equationComponents.Add(equationComponent);
                }
            }

            return newFormulaLayer;
        }
    }
}
