using System.Collections.Generic;

namespace SelraVik.Services.Formula
{
    /// <summary>
    /// One level of a parsed formula, holding its components in source order.
    /// </summary>
    public class FormulaLayer : IFormulaLayer
    {
        public IList<IFormulaEquationComponent> FormulaEquationComponents { get; set; }

        /// <summary>
        /// Indicates if this formula layer contains more complex components, such as functions.
        /// </summary>
        public bool IsComplex { set; get; }
    }
}
