/*
 * Describes one formula by its name, return type and parameter list. It builds a display form as a
 * list of components for the name, parentheses, commas, spaces and parameters. UpdateDisplayName
 * rebuilds that list from scratch and marks the parameter components whose position matches a
 * requested index as highlighted. It records that index in HighlightIdx when the matching
 * parameter is of timeseries type.
 */
using SelraVik.Services;
using System;
using System.Collections.Generic;
using SelraVik.Models;

namespace SelraVik
{
    /// <summary>
    /// content a js formula's name,positions about time series
    /// </summary>
    public class JSFormula
    {
        public JSFormula()
        {
            // Each parameter tuple holds a name, a type, a flag that shows the parameter as a
            // repeated list, and a fourth flag copied through unchanged. HighlightIdx -1 means no
            // highlighted time series parameter.
            Parameters = new List<Tuple<string, JSFormulaParameterType, bool, bool>>();
            DisplayName = new List<JSFormulaComponent>();
            HighlightIdx = -1;
        }

        public string Name { get; set; }
        public List<JSFormulaComponent> DisplayName { get; set; }
        public JSFormulaParameterType ReturnType { get; set; }
        public List<Tuple<string, JSFormulaParameterType, bool, bool>> Parameters { get; set; }

        public bool HasHighLightTimeSeriesParameter { get { return HighlightIdx >= 0; } }
        public int HighlightIdx { get; set; }

        /// <summary>
        /// Output is Name, "(", parameters separated by "," and " ", then ")". HighlightIdx is
        /// reset first so it reflects only this call, and the default -1 highlights nothing.
        /// </summary>
        public void UpdateDisplayName(int highlightParaIdx = -1)
        {
            HighlightIdx = -1;
            List<JSFormulaComponent> builder = new List<JSFormulaComponent>();
            builder.Add(new JSFormulaComponent(Name));
            builder.Add(new JSFormulaComponent("("));
            if(Parameters != null && Parameters.Count > 0)
            {
                AddParameterComponent(builder, Parameters[0], highlightParaIdx, 0);
                for (var i = 1; i < Parameters.Count; ++i)
                {
                    builder.Add(new JSFormulaComponent(","));
                    builder.Add(new JSFormulaComponent(" "));
                    AddParameterComponent(builder, Parameters[i], highlightParaIdx, i);
                }
            }
            builder.Add(new JSFormulaComponent(")"));
            this.DisplayName = builder;
        }

        /// <summary>
        /// A parameter whose third item is true is shown as name+"1", name+"2" and "..." at
        /// positions idx, idx+1 and idx+2. The "..." is highlighted for any requested index from
        /// idx+2 up. For example, an array parameter "S" at 0 with requested index 3 shows S1, S2
        /// and a highlighted "...".
        /// </summary>
        private void AddParameterComponent(List<JSFormulaComponent> builder, Tuple<string, JSFormulaParameterType, bool, bool> para, int highlightParaIdx, int idx)
        {
            bool arrays = para.Item3;
            if (arrays)
            {
                Tuple<string, JSFormulaParameterType, bool, bool> arrDisplayName = new Tuple<string, JSFormulaParameterType, bool, bool>(para.Item1 + "1", para.Item2, para.Item3, para.Item4);
                builder.Add(new JSFormulaComponent(arrDisplayName, (highlightParaIdx == idx), idx));
                builder.Add(new JSFormulaComponent(","));
                builder.Add(new JSFormulaComponent(" "));
                Tuple<string, JSFormulaParameterType, bool, bool> arrDisplayName2 = new Tuple<string, JSFormulaParameterType, bool, bool>(para.Item1 + "2", para.Item2, para.Item3, para.Item4);
                builder.Add(new JSFormulaComponent(arrDisplayName2, (highlightParaIdx == (idx + 1)), idx + 1));
                builder.Add(new JSFormulaComponent(","));
                builder.Add(new JSFormulaComponent(" "));
                Tuple<string, JSFormulaParameterType, bool, bool> arrDisplayName3 = new Tuple<string, JSFormulaParameterType, bool, bool>("...", para.Item2, para.Item3, para.Item4);
                builder.Add(new JSFormulaComponent(arrDisplayName3, (highlightParaIdx >= (idx + 2)), idx + 2));
            }
            else
            {
                builder.Add(new JSFormulaComponent(para, (highlightParaIdx == idx), idx));
            }

            // Only multiple timeseries parameter could defined highlightidx
            if (arrays ? highlightParaIdx >= idx : highlightParaIdx == idx)
            {
                if (para.Item2 == JSFormulaParameterType.timeseries)
                {
                    HighlightIdx = highlightParaIdx;
                }
            }
        }
    }
}
