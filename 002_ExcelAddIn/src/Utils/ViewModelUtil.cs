/*
 * Keeps a formula basket, an ordered collection of FormulaInput, and lays its formulas out on the
 * sheet. Formulas that already have a sheet position stay first and keep their place.
 * AltarPositionIfNeeded adds the original positions, holds back trailing MSHOLDING ones, and
 * places each new formula after the last original by accumulating line gaps along columns, or
 * along rows for the row layout. It then appends the held-back holdings past the new block. The
 * remaining methods add, replace, delete, select and reorder basket entries and keep the caller's
 * selected index and formula in step through ref parameters.
 */
using ExcelAddIn.FormulaData;
using ExcelAddIn.UI.Investments.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MIMICShared;
using ExcelAddIn.Utils;

namespace ExcelAddIn.Utils
{
    public class ViewModelUtil
    {
        /// <summary>
        /// Line gap GetLineGap uses for an MSHOLDING position instead of computing one from the
        /// formula text.
        /// </summary>
        private static readonly int ESTIMATE_HOLDING_LINE_GAP;
        // Update the formulas in Basket
        public void DeleteFormulaFromBasket(int index, ObservableCollection<FormulaInput> Formulas, ref int FormulaIndex, ref FormulaInput SelectedFormula, CommonOptions InputOptions)
        {
            if (Formulas.Count < 1) return;

            // index must be valid here. After removal it is clamped to the new last item. For
            // example, deleting index 2 of 3 selects index 1. Emptying the list gives -1, which
            // the selection method ignores, leaving FormulaIndex and SelectedFormula as they were.
            Formulas.RemoveAt(index);
            if (index >= Formulas.Count) index = Formulas.Count - 1;
            
            SelectedFormulaChangeInBasket(index, Formulas, ref FormulaIndex, ref SelectedFormula, InputOptions);
        }

        public void SelectedFormulaChangeInBasket(int rowIndex, ObservableCollection<FormulaInput> Formulas, ref int FormulaIndex, ref FormulaInput SelectedFormula, CommonOptions InputOptions)
        {
            // Out-of-range rows are ignored, so the previous selection stays in place.
            if (rowIndex < 0 || rowIndex >= Formulas.Count) return;
            FormulaIndex = rowIndex;
            SelectedFormula = Formulas[FormulaIndex];
            if(null == SelectedFormula || string.IsNullOrEmpty(SelectedFormula.Formula))
            {
                return;
            }

            // A failed reset is logged and tried once more. The second result is not checked.
            if (false == InputOptions.ResetOptions(SelectedFormula))
            {
                Helper.LogError(string.Format("Error occured when SelectedFormulaChangeInBasket, formula={0}", SelectedFormula.Formula));
                InputOptions.ResetOptions(SelectedFormula);
            }
        }

        public FormulaInput GetFormula(int index, ObservableCollection<FormulaInput> Formulas)
        {
            if (index >= Formulas.Count || index < 0) return null;

            return Formulas[index];
        }

        /// <summary>
        /// Shifts each held-back MSHOLDING position in place by the total gap of the newly placed
        /// formulas, along columns unless the layout is the row layout, and appends it after them.
        /// Positions arrive last-first, so they are appended in reverse of their basket order.
        /// </summary>
        public void RenderLastMSHoldingFormulas(List<Position> msholdings, List<Position> results, int totalOffset)
        {
            foreach (Position ht in msholdings)
            {
                if (CommonOptions.Layout.SelectedOption.ShortName.CompareTo(FormulaUtils.LAYOUT_PARA_ROW) != 0)
                {
                    ht.Column += totalOffset;
                }
                else
                {
                    ht.Row += totalOffset;
                }
                results.Add(ht);
            }
        }

        public List<Position> AltarPositionIfNeeded(ObservableCollection<FormulaInput> Formulas, Position posUDF, ref List<string> holdingFormulas, ref List<string> ownershipFormulas, ref List<string> RiskFactorFormulas)
        {
            // pos is the last original position, or null when no formula has one.
            List<Position> results = new List<Position>();
            Position pos = PrepareOriginalFormulas(results, Formulas);
            List<Position> msholdings = new List<Position>();
            // Trailing MSHOLDING originals are removed from results here, and pos becomes the last
            // original that remains.
            pos = PickOutLastMSHoldingFormulas(results, msholdings, pos);
            // With more than one formula, new holding, ownership and risk-factor formulas go into
            // these ref lists instead of into results.
            int totalOffset = PrepareNewFormulas(results, pos, Formulas, posUDF, ref holdingFormulas, ref ownershipFormulas, ref RiskFactorFormulas);
            RenderLastMSHoldingFormulas(msholdings, results, totalOffset);
            return results;
        }
        private int getMetaCount(FormulaInput formula)
        {
            int result = 1;
            // Counts comma-separated items in the data option. "A,B,C" gives 3, and a value
            // without a comma gives 1.
            if (formula.DataOPtion.Contains(","))
                return formula.DataOPtion.Split(',').Length;
            return result;
        }

        private int PrepareNewFormulas(List<Position> results, Position pos, ObservableCollection<FormulaInput> Formulas, Position posUDF, ref List<string> holdingFormulas, ref List<string> ownershipFormulas, ref List<string> RiskFactorFormulas)
        {
            int totalOffset = 0;
            if (null != pos)
            {
                // Starting the offset at the last original position's gap places the first new
                // formula just past it. When there is no original, the offset starts at 0.
                totalOffset += GetLineGap(pos);
            }

            int lineGap = 0;
            // Every new formula is cloned from this one anchor and then moved by the running
            // offset.
            Position realPosLast = GetFirstNewPosition(pos, Formulas, posUDF);

            foreach (FormulaInput input in Formulas)
            {
                if (!input.HasOriginalPosition)
                {
                    // Example in column layout: the last original has gap 3 and the new formulas
                    // have gaps 2 and 4. The first lands at anchor column +3 and the second at +5.
                    // The method returns 6.
                    pos = (Position)realPosLast.Clone();
                    pos.formulaString = input.getFinalFormula();

                    if (CommonOptions.Layout.SelectedOption.ShortName.CompareTo(FormulaUtils.LAYOUT_PARA_ROW) != 0)
                    {
                        pos.Column += totalOffset;
                    }
                    else
                    {
                        pos.Row += totalOffset;
                    }




                    // A single formula is never diverted, so it is always placed even if it is a
                    // holding, ownership or risk-factor formula. Diverted formulas neither advance
                    // the offset nor enter results.
                    if (Formulas.Count > 1 && FormulaUtils.IsSpecifiedFormula(pos.formulaString, FormulaUtils.MSHOLDING))
                    {
                        holdingFormulas.Add(pos.formulaString);
                    }
                    else if (Formulas.Count > 1 && FormulaUtils.IsSpecifiedFormula(pos.formulaString, FormulaUtils.MSOWNER))
                    {
                        ownershipFormulas.Add(pos.formulaString);
                    }
                    else if (Formulas.Count > 1 && FormulaUtils.IsRiskFactor(input.DataPointId))
                    {
                        RiskFactorFormulas.Add(pos.formulaString);
                    }
                    else
                    {
                        int tmnpLineGap = FormulaUtils.getLineGap(pos.formulaString);
                        // Economic formulas among several reserve extra lines, one per
                        // comma-separated data option item.
                        if (Formulas.Count > 1 && FormulaUtils.isMSECON(input.Formula))
                            tmnpLineGap += getMetaCount(input);
                        totalOffset += tmnpLineGap;
                        lineGap += tmnpLineGap;
                        results.Add(pos);
                    }

                }
            }
            
             
            // Returns only the gaps of the new formulas, without the starting gap of the last
            // original. That is the shift the held-back holdings need.
            return lineGap;
        }

        private static int GetLineGap(Position pos)
        {
            if (FormulaUtils.IsSpecifiedFormula(pos.formulaString, FormulaUtils.MSHOLDING))
            {
                return ESTIMATE_HOLDING_LINE_GAP;
            }

            return FormulaUtils.getLineGap(pos.formulaString);
        }

        private Position GetFirstNewPosition(Position positionLast, ObservableCollection<FormulaInput> Formulas, Position posUDF)
        {
            Position result = null;
            // Priority: the last original position, then the first formula's own position, then
            // posUDF.
            if (null != positionLast)
            {
                result = positionLast.Clone() as Position;
            }
            else if (Formulas.Count > 0 && null != Formulas[0].FormulaPosition)
            {
                result = Formulas[0].FormulaPosition.Clone() as Position;
            }
            else
            {
                result = posUDF.Clone() as Position;
            }
            return result;
        }

        private Position PickOutLastMSHoldingFormulas(List<Position> results, List<Position> msholdings, Position pos)
        {
            // pos always equals results[i - 1] when it is tested. It starts as the last original
            // and is reset to the new last item after each removal. The test therefore checks the
            // item about to be removed, and the loop stops at the first non-MSHOLDING one from the
            // end.
            for (int i = results.Count; i > 0; i--)
            {
                Position position = results[i - 1] as Position;

                if (null == position || !FormulaUtils.IsSpecifiedFormula(pos.formulaString, FormulaUtils.MSHOLDING))
                {
                    break;
                }
                msholdings.Add(position);
                results.RemoveAt(i - 1);

                if (results.Count > 0)
                {
                    pos = results[results.Count - 1];
                }
                else
                {
                    pos = null;
                }
            }
            return pos;
        }

        private Position PrepareOriginalFormulas(List<Position> results, ObservableCollection<FormulaInput> Formulas)
        {
            Position posLast = null;
            foreach (FormulaInput input in Formulas)
            {
                if (input.HasOriginalPosition)
                {
                    // Each original position is reused in place, and its formula text is
                    // overwritten with the formula's final text.
                    posLast = input.FormulaPosition;
                    posLast.formulaString = input.getFinalFormula();
                    results.Add(posLast);
                }

            }
            return posLast;
        }
        public void AddFormula2Basket(CommonOptions InputOptions, ref bool IsValidDateRange, ref bool IsSaveFormula, ref ObservableCollection<FormulaInput> Formulas)
        {
            FormulaInput formula = InputOptions.GenerateFormula();
            // The formula is added only when its date range is valid. Save mode is cleared either
            // way.
            IsValidDateRange = EPIDateUtil.IsValidDateAndDateRange(formula.StartDate, formula.EndDate, InputOptions, false);
            if (IsValidDateRange)
            {
                Formulas.Add(formula);
            }
            IsSaveFormula = false;
        }

        public bool IsNeedSave(CommonOptions InputOptions, bool IsValidDateRange, bool IsSaveFormula, FormulaInput SelectedFormula)
        {
            bool IsNeedSave = true;
            // Outside save mode a save is always needed. In save mode it is not needed when the
            // regenerated formula is valid and matches the selected one ignoring case. The
            // date-range result only affects this decision, because the parameter is passed by
            // value.
            if (IsSaveFormula)
            {
                FormulaInput formula = InputOptions.GenerateFormula();
                IsValidDateRange = EPIDateUtil.IsValidDateAndDateRange(formula.StartDate, formula.EndDate, InputOptions, false);
                if (IsValidDateRange && Utilities.StringUtil.equalsIgnoreCase(SelectedFormula.Formula, formula.Formula))
                {
                    IsNeedSave = false;
                }
            }
            return IsNeedSave;
        }

        public void SaveFormula2Basket(CommonOptions InputOptions, ref bool IsValidDateRange,
            ref bool IsSaveFormula, ref ObservableCollection<FormulaInput> Formulas,
            ref int FormulaIndex, ref FormulaInput SelectedFormula)
        {
            FormulaInput formula = InputOptions.GenerateFormula();
            IsValidDateRange = EPIDateUtil.IsValidDateAndDateRange(formula.StartDate, formula.EndDate, InputOptions, false);
            if (IsSaveFormula & IsValidDateRange)
            {
                // The replacement takes over the old formula's sheet position. Every later formula
                // is marked as new, so AltarPositionIfNeeded lays them out again after it, in case
                // the replacement spans a different number of lines. For example, saving index 1
                // of 4 re-places indexes 2 and 3.
                formula.FormulaPosition = Formulas[FormulaIndex].FormulaPosition;
                for (int i = FormulaIndex + 1; i <= Formulas.Count - 1; i++)
                {
                    Formulas[i].HasOriginalPosition = false;
                }

                Formulas.RemoveAt(FormulaIndex);
                Formulas.Insert(FormulaIndex, formula);
                SelectedFormula = Formulas[FormulaIndex];
            }
        }

        public void UpdateShowHeadersInBasket(string showHeaders, ObservableCollection<FormulaInput> Formulas)
        {
            for (int i = 0; i < Formulas.Count; i++)
            {
                FormulaInput input = Formulas[i];
                string additionalParameters = input.AdditionalParameters;
                // UpdateOption edits the local copy through ref and reports whether anything
                // changed. Only then is the formula updated.
                if (FormulaUtils.UpdateOption(ref additionalParameters, FormulaUtils.HEADER_PARA_NAME, showHeaders, input.Formula))
                {
                    input.UpdateShowHeaderOption(additionalParameters);
                }
            }
        }

        public void UpdateLayoutInBasket(string layout, ObservableCollection<FormulaInput> Formulas)
        {
            for (int i = 0; i < Formulas.Count; i++)
            {
                FormulaInput input = Formulas[i];
                string additionalParameters = input.AdditionalParameters;
                if (FormulaUtils.UpdateOption(ref additionalParameters, FormulaUtils.LAYOUT_PARA_NAME, layout, input.Formula))
                {
                    input.UpdateLayoutOption(additionalParameters);
                }
            }
        }

        public void MoveFormula(int indexOld, int indexNew, ObservableCollection<FormulaInput> Formulas)
        {
            // Both indexes must be in range. The insert index refers to the list after removal, so
            // moving 1 to 3 in five items leaves the formula at index 3.
            if (indexOld < 0 || indexOld >= Formulas.Count || indexNew < 0 || indexNew >= Formulas.Count) return;
            FormulaInput formula = GetFormula(indexOld, Formulas);
            if (null == formula) return;

            Formulas.RemoveAt(indexOld);
            Formulas.Insert(indexNew, formula);
        }

        public bool getMinMovableFormulaIndex(ObservableCollection<FormulaInput> Formulas, ref int minMovableFormulaIndex)
        {
            for (int i = 0; i < Formulas.Count; i++)
            {
                // The first formula without an original position marks where movable formulas
                // begin. If there is none, the ref stays unchanged and false is returned.
                if (!Formulas[i].HasOriginalPosition)
                {
                    minMovableFormulaIndex = i;
                    return true;
                }
            }
            return false;
        }

        public void Move(object obj, ObservableCollection<FormulaInput> Formulas, ref int minMovableFormulaIndex, ref int FormulaIndex)
        {
            // Formulas with original positions are never moved, so a basket with no new formulas
            // ignores every command.
            if (!getMinMovableFormulaIndex(Formulas, ref minMovableFormulaIndex)) return;
            int indexOld = FormulaIndex;
            switch (obj.ToString())
            {
                case "TOP":
                    // TOP and UP refuse a formula already at or before the first movable slot. For
                    // example, with the first movable slot at 2 and five items, UP from 3 gives 2
                    // and TOP gives 2.
                    if (FormulaIndex <= minMovableFormulaIndex || FormulaIndex >= Formulas.Count) return;
                    FormulaIndex = minMovableFormulaIndex;
                    break;
                case "UP":
                    if (FormulaIndex <= minMovableFormulaIndex || FormulaIndex >= Formulas.Count) return;
                    FormulaIndex -= 1;
                    break;
                case "DOWN":
                    // DOWN and BOTTOM refuse the last formula and any formula before the first
                    // movable slot.
                    if (FormulaIndex < minMovableFormulaIndex || FormulaIndex >= (Formulas.Count - 1)) return;
                    FormulaIndex += 1;
                    break;
                case "BOTTOM":
                    if (FormulaIndex < minMovableFormulaIndex || FormulaIndex >= (Formulas.Count - 1)) return;
                    FormulaIndex = Formulas.Count - 1;
                    break;
            }

            // FormulaIndex now holds the destination, so the selection follows the moved formula.
            // An unrecognised command leaves the index as is, and the formula is removed and
            // reinserted in the same place.
            MoveFormula(indexOld, FormulaIndex, Formulas);
        }
    }
}
