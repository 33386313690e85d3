/*
 * An ordered list of equation components, with a flag marking the layer as complex.
 */
using System.Collections.Generic;

namespace SelraVik.Services.Formula
{
    public interface IFormulaLayer
    {
        IList<IFormulaEquationComponent> FormulaEquationComponents { get; set; }

        bool IsComplex { get; set; }
    }
}
