/*
 * Builds a nested formula layer from symbolized tokens by delegating each step to the injected
 * processor. It strips whitespace first, then groups parentheses starting at index 0. After that
 * it keeps regrouping the layer while SetFormulaComplexity reports more work, first with the flag
 * set to true for functions and then with it set to false.
 */
using SelraVik.MPTimeSeries.Class;
using System.Collections.Generic;

namespace SelraVik.Services.Formula
{
    public class FormulaLayerCalculator : IFormulaLayerCalculator
    {
        public FormulaLayerCalculator(IFormulaLayerProcessor formulaLayerProcessor)
        {
            this.FormulaLayerProcessor = formulaLayerProcessor;
        }

        IFormulaLayerProcessor FormulaLayerProcessor { get; }

        public IFormulaLayer CalculateFormulaLayers(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens)
        {
           
            var symbolizedFormulaTokensWithoutWhitespace = this.FormulaLayerProcessor.StripWhitespace(symbolizedFormulaTokens);/* Remove white space */
            IFormulaLayer formulaLayer = FormulaLayerProcessor.CalculateFormulaParentheticalComponents(symbolizedFormulaTokensWithoutWhitespace, 0);/* Parenthesis */

            /* fxagg: don't break loop until SetFormulaComplexity return false,
             * FormulaLayerProcessor.CalculateFormulaLayers inner layer may return components have functions. */
            #region Functions
            for (int i = 0; this.FormulaLayerProcessor.SetFormulaComplexity(formulaLayer, true, i); i++)
                formulaLayer = this.FormulaLayerProcessor.CalculateFormulaLayers(formulaLayer, true, 0);  /* Functions */
            #endregion

            // The second pass restarts its counter at 0 and, like the first, stops only when
            // SetFormulaComplexity returns false.
            for (int i = 0; this.FormulaLayerProcessor.SetFormulaComplexity(formulaLayer, false, i); i++)
                formulaLayer = this.FormulaLayerProcessor.CalculateFormulaLayers(formulaLayer, false, 0);

            return formulaLayer;
        }
    }
}
