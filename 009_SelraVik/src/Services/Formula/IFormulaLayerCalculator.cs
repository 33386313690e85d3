/*
 * Contract that turns a list of symbolized formula tokens into one top-level formula layer.
 */
using System.Collections.Generic;
using SelraVik.MPTimeSeries.Class;
using SelraVik.Services;

namespace SelraVik.Services.Formula
{
    public interface IFormulaLayerCalculator
    {
        IFormulaLayer CalculateFormulaLayers(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens);
    }
}
