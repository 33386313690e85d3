/*
 * Expands one worksheet call, whose security and data-point arguments may be cell ranges or
 * comma-separated lists, into a grid of individual Formula objects. Each formula carries a row and
 * column offset into that grid. Results are then collected from a result cache, a result queue or
 * a static batch cache into a two-dimensional table. The table is merged into one FunctionResult
 * shaped by the formula type and queued for display beside the calling cell. The constructor runs
 * first, then validateRangeReferences, which builds the formulas and grid size, then
 * calculateRange with the position, which may be called again until it reports that all results
 * are present.
 */
namespace ExcelAddIn.FormulaData
{
    using ExcelAddIn.RequestManagement;
    using ExcelDna.Integration;
    using System;
    using System.Collections.Generic;
    using MIMICShared;
    using ExcelAddIn.Utils;
    using System.Linq;

    /// <summary>
    /// Holds the state for one range call. The formula list, the result table, rowMax/colMax and
    /// mergedResult are filled in stages by validateRangeReferences and calculateRange. Only the
    /// batch cache region at the end is static and shared across instances.
    /// </summary>
    public class RangeFormulas
    {
        /// <summary>
        /// Indexed [RowOffset, ColumnOffset] of each formula and sized rowMax by colMax.
        /// calculateRange rebuilds it on every call, so results found on an earlier call have to
        /// come back through the caches, not through this table.
        /// </summary>
        private FunctionResult[,] results;
        /// <summary>
        /// Set only by getMaxRowColumn. When neither argument is an array with a clear direction,
        /// both stay at 0, and the table then has no cells.
        /// </summary>
        private int rowMax;
        private int colMax;
        /// <summary>
        /// Built by one of the three Merege methods and read by showRangedResult inside the queued
        /// macro.
        /// </summary>
        private FunctionResult mergedResult;
        private List<Formula> formulas = new List<Formula>();
        /// <summary>
        /// Not reachable from outside the class; callers go through the public constructor, which
        /// converts comma lists.
        /// </summary>
        private RangeFormulas()
        {
        }
        public DataTypeInfo FormulaType { get; set; }
        /// <summary>
        /// Copied into every created formula; showRangedResult also uses it, together with
        /// Holding_Info, to choose where the merged output starts.
        /// </summary>
        public bool isIXTEVIK{get;set;}
        public object SecObj { get; set; }
        public object DPObj { get; set; }
        public string Parameter { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        /// <summary>
        /// HORIZONTAL means exactly one row with more than one column, and VERTICAL means exactly
        /// one column with more than one row. Scalars, single cells, multi-row blocks and arrays
        /// that are not two-dimensional are all AMBIGUOUS.
        /// </summary>
        public enum RangeDirection { VERTICAL = 1, HORIZONTAL = 2, AMBIGUOUS = 3 };
        /// <summary>
        /// Set from the converted SecObj and DPObj in validateRangeReferences, before formulas are
        /// created, because the offsets and CORR depend on them.
        /// </summary>
        public RangeDirection SecurityRangeDirection { get; set; }
        public RangeDirection DataPointRangeDirection { get; set; }
        /// <summary>
        /// Assigned at the start of calculateRange; its Hash becomes the shared range id used for
        /// formula guids and batch cache keys.
        /// </summary>
        public Position Pos { get; set; }
        /// <summary>
        /// Stays "" unless adjustTimeSeriesDirection sets "R" or "C"; showRangedResult reads it to
        /// offset the output.
        /// </summary>
        public string CorR { get; set; }
        /// <summary>
        /// Number of formulas created by createFormulasByRange; hasRangeReference tests it.
        /// </summary>
        public int rawFormulaCount { get; set; }

        /// <summary>
        /// Set to a localized text when shape validation fails, or to a fixed message for the
        /// holding date rule; copied into mergedResult.errorMSG.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Each argument is converted with the other argument as its shape reference. For example,
        /// sec "A,B" with dp given as a one-row range of three cells becomes a 2-by-1 string array,
        /// so the two arguments span a 2-by-3 grid.
        /// </summary>
        public RangeFormulas(object sec, object dp, string startDate, string endDate, string parameter, DataTypeInfo type, bool isIXTEVIK)
        {
            // The security list is shaped against the original dp, and the data-point list against
            // the original sec. When both are comma strings, neither sees an array, so securities
            // become a column and data points a row.
            SecObj = convertMuiltiStr2Obj(sec, dp, true);
            DPObj = convertMuiltiStr2Obj(dp, sec, false);
            StartDate = startDate;
            EndDate = endDate;
            Parameter = parameter;
            FormulaType = type;
            this.isIXTEVIK = isIXTEVIK;
            ErrorMessage = "";
            CorR = "";
        }

        /// <summary>
        /// Splits a comma-separated string into a one-column or one-row string array, laid out
        /// across the direction of the other argument so the two form a grid. If the partner is
        /// HORIZONTAL (1 by n), the list becomes p.Length by 1; if the partner is VERTICAL, it
        /// becomes 1 by p.Length. Otherwise convertSec chooses a column for securities and a row
        /// for data points. Non-strings, and strings with no inner comma, are returned as passed
        /// in. Empty pieces such as the middle of "A,,B" stay as empty strings and are dropped
        /// later by ConvertCellVal.
        /// </summary>
        private static object convertMuiltiStr2Obj(object obj1, object obj2, bool convertSec)
        {
            if (obj1 is string)
            {
                string s = obj1 as string;
                // Removing leading and trailing commas stops "A,B," from being taken as a list
                // with an empty last element. It also makes "A," fall through as a non-list.
                s = s.Trim(',');
                if (s.Contains(","))
                {
                    string[,] strs = null;
                    string[] p = s.Split(',');
                    if (RangeDirection.HORIZONTAL == isRangeVerticalDirection(obj2))
                    {
                        strs = new string[p.Length, 1];
                        for (int i = 0; i < p.Length; ++i)
                        {
                            strs[i, 0] = p[i];
                        }
                    }
                    else if (RangeDirection.VERTICAL == isRangeVerticalDirection(obj2))
                    {
                        strs = new string[1, p.Length];
                        for (int i = 0; i < p.Length; ++i)
                        {
                            strs[0, i] = p[i];
                        }
                    }
                    else
                    {
                        if (convertSec)
                        {
                            strs = new string[p.Length, 1];
                            for (int i = 0; i < p.Length; ++i)
                            {
                                strs[i, 0] = p[i];
                            }
                        }
                        else
                        {
                            strs = new string[1, p.Length];
                            for (int i = 0; i < p.Length; ++i)
                            {
                                strs[0, i] = p[i];
                            }
                        }
                    }

                    // A string[,] is an Array, so after this the rest of the class treats the list
                    // exactly like a worksheet range.
                    return strs;
                }
            }

            return obj1;
        }

        public List<Formula> getFormulas()
        {
            return formulas;
        }
        /// <summary>
        /// Replaces the list wholesale; rawFormulaCount, rowMax and colMax are not recomputed here.
        /// </summary>
        public void setFormulas(List<Formula> formulas)
        {
            this.formulas = formulas;
        }
        /// <summary>
        /// Gives every formula a guid made of its own hash and the range position hash, so the same
        /// formula placed in two ranges gets different queue keys. SharedRangePosition groups all
        /// formulas of this range under one batch cache key. Pos has to be set before this runs.
        /// </summary>
        public void updateFormulaId()
        {
            foreach (var formula in formulas)
            {
                formula.guid = formula.Hash + "-" + Pos.Hash;
                formula.SharedRangePosition = Pos.Hash;
            }
        }
        #region créate formulas
        /// <summary>
        /// Builds the cross product of both lists, one formula per security and data point pair.
        /// The int in each pair is the cell index inside its range, not the list index, so skipped
        /// blank cells leave gaps in the offsets. Example: securities A@0, B@2 in a column with
        /// data points X@0, Y@1 in a row give four formulas, with B/Y at row 2, column 1.
        /// </summary>
        private void createFormulasByRange(List<KeyValuePair<string, int>> securities, List<KeyValuePair<string, int>> dataPoints)
        {
            foreach (var sec in securities)
            {
                foreach (var dp in dataPoints)
                {
                    Formula formula = new Formula()
                    {
                        Security = sec.Key,
                        DataPoint = dp.Key,
                        guid = Guid.NewGuid().ToString(),
                        FormulaType = FormulaType,
                        isIXTEVIK = isIXTEVIK
                    };
                    // With two scalar arguments there is a single formula, placed at 0,0.
                    if (SecObj is Array || DPObj is Array)
                    {   
                        // A security column or a data-point row puts securities on rows and data
                        // points on columns. Any other array layout swaps them, so a security row
                        // uses sec.Value as the column.
                        if (SecurityRangeDirection == RangeDirection.VERTICAL || DataPointRangeDirection == RangeDirection.HORIZONTAL)
                        {
                            formula.RowOffset = sec.Value;

                            formula.ColumnOffset = dp.Value;
                        }
                        else
                        {
                            formula.RowOffset = dp.Value;

                            formula.ColumnOffset = sec.Value;
                        }
                    }
                    else
                    {
                        formula.RowOffset = 0;
                        formula.ColumnOffset = 0;
                    }

                    formulas.Add(formula);
                }
            }

            rawFormulaCount = formulas.Count;
        }
        #endregion

        #region validate
        /// <summary>
        /// Classifies by dimensions only. A 1-by-5 array is HORIZONTAL, 5-by-1 is VERTICAL, and
        /// 1-by-1, 3-by-3 or a non-array is AMBIGUOUS.
        /// </summary>
        private static RangeDirection isRangeVerticalDirection(object range)
        {
            RangeDirection res = RangeDirection.AMBIGUOUS;
            if (range is Array)
            {
                Array r = range as Array;
                if (r.Rank == 2 && r.GetLength(0) == 1 && r.GetLength(1) > 1)
                {
                    res = RangeDirection.HORIZONTAL;
                }
                else if (r.Rank == 2 && r.GetLength(1) == 1 && r.GetLength(0) > 1)
                {
                    res = RangeDirection.VERTICAL;
                }
            }
            return res;
        }
        /// <summary>
        /// Only string and double cell values become entries; booleans, errors, missing and empty
        /// cell markers are skipped. Text is trimmed, and a whitespace-only value adds nothing. The
        /// original cell index is kept, so later offsets still match the sheet position.
        /// </summary>
        public static void ConvertCellVal(object cellVal, List<KeyValuePair<string, int>> cells, int index)
        {
            if ((cellVal is string) || (cellVal is double))
            {
                var val = cellVal.ToString().Trim();
                if (val.Length > 0)
                {
                    KeyValuePair<string, int> s = new KeyValuePair<string, int>(val, index);
                    cells.Add(s);
                }
            }
        }
        /// <summary>
        /// Fills cells from one argument and reports whether its shape is usable. A null argument
        /// returns false without logging.
        /// </summary>
        private static bool convertRangeReference(object range, List<KeyValuePair<string, int>> cells)
        {
            if (range == null) return false;
            bool res = true;
            if (range is Array)
            {
                Array r = range as Array;
                // A single-row range is read left to right. A 1-by-1 range also takes this branch
                // and yields at most one entry at index 0.
                if (r.Rank == 2 && r.GetLength(0) == 1)
                {
                    for (int i = 0; i < r.GetLength(1); i++)
                        ConvertCellVal(r.GetValue(0, i), cells, i);
                }
                else if (r.Rank == 2 && r.GetLength(1) == 1)
                {
                    // A single-column range is read top to bottom, keeping each row index.
                    for (int i = 0; i < r.GetLength(0); i++)
                        ConvertCellVal(r.GetValue(i, 0), cells, i);
                }
                else
                {
                    // Any block with several rows and several columns, or an array that is not
                    // two-dimensional, is rejected and logged below.
                    res = false;
                }
            }
            else
            {
                // A scalar argument becomes one entry at index 0. It is added even when its text
                // is empty, so the count is 1 while the result is false.
                string secOrDp = range.ToString();
                KeyValuePair<string, int> s = new KeyValuePair<string, int>(secOrDp, 0);
                cells.Add(s);
                if (secOrDp.Length == 0)
                {
                    return false;
                }
            }
            if (!res)
            {
                Helper.LogError(string.Format("Unknown type parameter: {0}", range.ToString()));
            }
            return res;
        }
        /// <summary>
        /// Expects empty lists and fills them, then applies per-type size rules. A one-by-one pair
        /// returns true before those rules run, whatever the conversion results were.
        /// </summary>
        public bool validateRangeShape(List<KeyValuePair<string, int>> securities, List<KeyValuePair<string, int>> dataPoints)
        {
            bool res = true;
            if (!convertRangeReference(SecObj, securities))
            {
                res = false;
            }
            if (!convertRangeReference(DPObj, dataPoints))
            {
                res = false;
            }
            int securitiesSize = securities.Count;
            int dataPointsSize = dataPoints.Count;
            if (dataPointsSize == 1 && securitiesSize == 1)
            {
                return true;
            }
            // The switch result replaces the conversion outcomes. Data_Point needs at least one of
            // each; Time_Period needs one side to be a single entry; Holding_Info needs exactly
            // one data point. Example: Time_Period with three securities and two data points
            // fails, while three securities and one data point pass.
            switch (FormulaType)
            {
                case DataTypeInfo.Data_Point:
                    res = (dataPointsSize > 0 && securitiesSize > 0);
                    break;
                case DataTypeInfo.Time_Period:
                    res = (dataPointsSize == 1 || securitiesSize == 1);
                    break;
                case DataTypeInfo.Holding_Info:
                    res = (dataPointsSize == 1 && securitiesSize > 0);
                    break;
                default:
                    res = false;
                    break;
            }
            if (!res)
            {
                Helper.LogError(string.Format("Validate range references failed: \n\tSecuritys: \"{0}\", Datapoints: \"{1}\"",
                     string.Join(",", securities.Select(o => o.Key)), string.Join(",", dataPoints.Select(o => o.Key))));
                // The message text is looked up under the resource key "LPT_N_A".
                ErrorMessage = XMLSetting.getTextInfo("LPT_N_A");
            }
            return res;
        }
        /// <summary>
        /// Each formula parses the same parameter string. For time period and holding types, CORR
        /// is then set per formula. adjustDatesParameter runs last because it compares the offsets
        /// and DATES values produced by the earlier steps.
        /// </summary>
        private void setParameters(string parameter)
        {
            foreach(var formula in formulas)
            {
                formula.setParameters(parameter);
                if ((FormulaType == DataTypeInfo.Time_Period) ||
                    (FormulaType == DataTypeInfo.Holding_Info))
                {
                    adjustTimeSeriesDirection(formula);
                }
            }

            adjustDatesParameter();
        }
        /// <summary>
        /// Runs the validation and construction steps in order: fill and check the lists, apply the
        /// holding date rule, classify both arguments, create formulas, apply parameters, size the
        /// grid. A false return leaves the formula list unchanged and ErrorMessage set.
        /// </summary>
        public bool validateRangeReferences()
        {
            List<KeyValuePair<string, int>> securities = new List<KeyValuePair<string, int>>();
            List<KeyValuePair<string, int>> dataPoints = new List<KeyValuePair<string, int>>();
            if (!validateRangeShape(securities, dataPoints))
            {
                return false;
            }
            // A holding request over more than one security is rejected as soon as either a start
            // or an end date is present.
            if (FormulaType == DataTypeInfo.Holding_Info &&
                securities.Count > 1 &&
                (!String.IsNullOrEmpty(StartDate) || !String.IsNullOrEmpty(EndDate)))
            {
                ErrorMessage = "MSHolding not supprt time period.";
                return false;
            }
            // Classification uses the converted SecObj and DPObj, so comma lists count as ranges
            // here.
            SecurityRangeDirection = isRangeVerticalDirection(SecObj);
            DataPointRangeDirection = isRangeVerticalDirection(DPObj);
            createFormulasByRange(securities, dataPoints);
            setParameters(Parameter);
            getMaxRowColumn();
            return true;
        }

        /// <summary>
        /// True only when at least one argument is an array, including converted comma lists, and
        /// at least one formula was created. Two scalars, or arrays that produced no formulas, give
        /// false.
        /// </summary>
        public bool hasRangeReference()
        {
            if (SecObj is Array || DPObj is Array)
            {
              if (rawFormulaCount >= 1)
              {
                  return true;
              }
             }
            return false;
        }
        
        /// <summary>
        /// Chooses the CORR orientation from the first rule that matches: a vertical data-point
        /// array, then a vertical security array, both giving "R"; then a horizontal data-point
        /// array, then a horizontal security array, both giving "C". Example: securities in a
        /// column with one scalar data point give "R". If nothing matches, both the parameter and
        /// CorR are left as they were.
        /// </summary>
        private void adjustTimeSeriesDirection(Formula formula)
        {
            // The CORR entry is written into the dictionary returned here and not assigned back to
            // the formula.
            Dictionary<string, string> args = formula.getParameters();
            if (DPObj is Array && DataPointRangeDirection == RangeDirection.VERTICAL)
            {
                args["CORR"] = "R";
                CorR = "R";
                return;
            }

            if (SecObj is Array && SecurityRangeDirection == RangeDirection.VERTICAL)
            {
                
                args["CORR"] = "R";
                CorR = "R";
                return;
            }

            if (DPObj is Array && DataPointRangeDirection == RangeDirection.HORIZONTAL)
            {
                args["CORR"] = "C";
                CorR = "C";
                return;
            }

            if (SecObj is Array && SecurityRangeDirection == RangeDirection.HORIZONTAL)
            {
                
                args["CORR"] = "C";
                CorR = "C";
                return;
            }

        }

        /// <summary>
        /// Walks the formulas in list order. When a formula sits directly right of, or directly
        /// below, its predecessor, a DATES value of exactly "TRUE" becomes "FALSE". As a result
        /// only the first formula of each adjacent run keeps it. Example: offsets (0,0), (0,1),
        /// (0,2), (1,0) change the second and third, but not (1,0), because it does not follow
        /// (0,2) by one step.
        /// </summary>
        private void adjustDatesParameter()
        {
            if (formulas.Count > 0)
            {
                Dictionary<string, string> args = formulas[0].getParameters();
                if (args.ContainsKey("DATES"))
                {
                    String val = args["DATES"];
                }
            }
            if (formulas.Count > 1)
            {
                for (int i = 1; i < formulas.Count; ++i)
                {
                    //查找与前一个公式形成垂直或者水平向量的公式，将parameter中的DATES的值设置为false if DATES == true
                    if ((formulas[i].RowOffset == formulas[i - 1].RowOffset &&
                        (formulas[i].ColumnOffset - formulas[i - 1].ColumnOffset) == 1)
                        ||
                        (formulas[i].ColumnOffset == formulas[i - 1].ColumnOffset &&
                        formulas[i].RowOffset - formulas[i - 1].RowOffset == 1))
                    {
                        Dictionary<string, string> args = formulas[i].getParameters();
                        if (args.ContainsKey("DATES") && args["DATES"].CompareTo("TRUE")==0)
                        {
                            args["DATES"] = "FALSE";
                        }
                    }
                }

            }            

        }

        /// <summary>
        /// Sizes the result table from the full argument lengths, blank cells included, so every
        /// offset produced by createFormulasByRange fits. Array.Length counts all elements, so an
        /// n-by-1 array gives n. Example: securities 3-by-1 and data points 1-by-4 give rowMax 3
        /// and colMax 4. The horizontal case swaps the roles. If neither condition holds, both
        /// values keep their previous state.
        /// </summary>
        private void getMaxRowColumn()
        {
            //区域引用是垂直的
            if ((SecObj is Array && SecurityRangeDirection == RangeDirection.VERTICAL) ||
                (DPObj is Array && DataPointRangeDirection == RangeDirection.HORIZONTAL))
            {
                if (SecObj is Array)
                {
                    Array secii = SecObj as Array;
                    rowMax = secii.Length;
                }
                else
                {
                    rowMax = 1;
                }
                if (DPObj is Array)
                {
                    Array dpii = DPObj as Array;
                    colMax = dpii.Length;
                }
                else
                {
                    colMax = 1;
                }
            }//区域引用是水平的
            else if ((SecObj is Array && SecurityRangeDirection == RangeDirection.HORIZONTAL) ||
            (DPObj is Array && DataPointRangeDirection == RangeDirection.VERTICAL))
            {
                if (SecObj is Array)
                {
                    Array secii = SecObj as Array;
                    colMax = secii.Length;
                }
                else
                {
                    colMax = 1;
                }
                if (DPObj is Array )
                {
                    Array dpii = DPObj as Array;
                    rowMax = dpii.Length;
                }
                else
                {
                    rowMax = 1;
                }
            }
        }
        #endregion

        /// <summary>
        /// Changes the dates only on the formulas already built. StartDate and EndDate on this
        /// object, and the holding date rule, are not touched.
        /// </summary>
        public void updateDate(string startDate, string endDate)
        {
            foreach (var formula in formulas)
            {
                formula.StartDate = startDate;
                formula.endDate = endDate;
            }
        }
        #region calculate
        /// <summary>
        /// Every cell starts out as the same placeholder instance until fillInResultTable replaces
        /// it. The merge methods skip cells whose Guid is empty.
        /// </summary>
        private void createResutTable()
        {
            results = new FunctionResult[rowMax, colMax];
            var nullrs = new FunctionResult("", false);
            for (int i = 0; i < rowMax; ++i)
            {
                for (int j = 0; j < colMax; ++j)
                {
                    results.SetValue(nullrs, i, j);
                }
            }
        }
        /// <summary>
        /// With no queue result, the answer is looked up in the batch cache under this range's
        /// shared position and the formula hash. When the queue did return one, it is stored there
        /// so a later calculateRange for the same position can still find it. Either way the
        /// returned value is the one to use.
        /// </summary>
        private FunctionResult getFromBatchCache(Formula formula, FunctionResult peelResult)
        {
            if (peelResult == null)
            {
                if (batchResults.ContainsKey(formula.SharedRangePosition))
                    peelResult = getFromBatchResults(formula.SharedRangePosition, formula.Hash);
            }
            else
            {
                //add formula result to batch cache
                addToBatchResults(formula.SharedRangePosition, formula.Hash, peelResult);
            }
            return peelResult;
        }
        /// <summary>
        /// Looks up each pending formula in FunctionResultCache by hash. Each hit has its pack
        /// entry deleted, is cloned into the table at its offsets and is marked done. Finished
        /// formulas are removed only after the loop, because changing a SortedSet while enumerating
        /// it throws InvalidOperationException.
        /// </summary>
        private bool getResultFromCache(SortedSet<Formula> formulas2Send)
        {
            FunctionResult result = null;
            bool getAllResult = true;
            SortedSet<Formula> doneFormulas = new SortedSet<Formula>();
            foreach (var formula in formulas2Send)
            {
                result = FunctionResultCache.GetCachedItem(formula.Hash) as FunctionResult;
                if (result != null)
                {
                    FunctionResultPack.deleteResult(formula.Hash);
                    fillInResultTable(formula.RowOffset, formula.ColumnOffset, result.Clone() as FunctionResult);
                    doneFormulas.Add(formula);
                }
                else
                {
                    getAllResult = false;
                }
            }
            foreach (var finf in doneFormulas)
            {
                formulas2Send.Remove(finf);
            }
            // Once nothing is pending, this position is removed from ProcessingReferenceFormulas
            // and the caller can merge.
            if (getAllResult || formulas2Send.Count == 0)
            {
                ProcessingReferenceFormulas.removeFormula(Pos.Hash);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Walks every formula of the range, picking its result from the queue by the
        /// position-specific guid and falling back to the batch cache. Found results are cloned
        /// into the table, and the matching entries are removed from the pending set after the
        /// loop.
        /// </summary>
        private bool getResultFromResultQueue(SortedSet<Formula> formulas2Send)
        {
            FunctionResult result = null;
            bool getAllResult = true;
            SortedSet<Formula> doneFormulas = new SortedSet<Formula>();
            foreach (var formula in formulas)
            {
                result = FunctionResultPack.pickResult(formula.guid);
                result = getFromBatchCache(formula, result);
                if (result != null)
                {
                    FunctionResult rslt = result.Clone() as FunctionResult;
                    fillInResultTable(formula.RowOffset, formula.ColumnOffset, rslt);
                    doneFormulas.Add(formula);
                }
                else
                {
                    getAllResult = false;
                }

            }
            foreach (var formula in doneFormulas)
            {
                formulas2Send.Remove(formula);
            }
            if (getAllResult || formulas2Send.Count == 0)
            {
                ProcessingReferenceFormulas.removeFormula(Pos.Hash);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Runs on Excel's macro context through QueueAsMacro. A cloned position is used so Pos
        /// itself is unchanged. For time series or holding output, "C" starts one row down, "R"
        /// starts one column right, and every other case starts one row down and one column right.
        /// </summary>
        private void showRangedResult()
        {
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                var position = Pos.Clone() as Position;
                // The time-series test uses the isIXTEVIK flag, not FormulaType == Time_Period.
                bool isTSorHLD = isIXTEVIK || FormulaType == DataTypeInfo.Holding_Info;
                if (isTSorHLD && CorR.CompareTo("C") == 0)
                {
                    position.Row += 1;
                }
                else if (isTSorHLD && CorR.CompareTo("R") == 0)
                {
                    position.Column += 1;
                }
                else
                {
                    position.Row += 1;
                    position.Column += 1;
                }
                mergedResult.showResult(position, true);
                //Clear batch cache and peel result queue from memory
                Helper.LogDebug("Remove all batch results");
                // Removing the position id and this range's batch cache entries comes after
                // showResult and a one-second pause on the macro thread.
                System.Threading.Thread.Sleep(1000);
                FunctionResultPositions.removePositionId(Pos.Hash);
                deleteBatchResult(Pos.Hash);
            });
        }

        /// <summary>
        /// Create a set contain all formulas and remove any formulas in the set if it's got a result, 
        /// When the set is empty, it means that we've got all results and ready to display progressively.
        /// </summary>
        /// <param name="formulas2Send"></param>
        private void prepareAllRangeFormulas(out SortedSet<Formula> formulas2Send)
        {
            formulas2Send = new SortedSet<Formula>();
            foreach (var formula in formulas)
            {                
                // SortedSet orders entries by Formula's own comparison, and formulas that compare
                // equal are kept only once.
                formulas2Send.Add(formula);
            }
        }
        /// <summary>
        /// Try to calculate individual range formulas, return true when all results are calculated,
        /// return false if there is missing formula results and need to communicate with server
        /// </summary>
        /// <param name="formulas2Send"></param>
        /// <returns>True if all results are calculated, false otherwise</returns>
        public bool calculateRange(out SortedSet<Formula> formulas2Send, Position pos)
        {
            // Pos has to be assigned first, because updateFormulaId builds guids from Pos.Hash. If
            // the cache path is taken and still misses results, the result queue is tried next. On
            // a false return, formulas2Send holds the formulas that still have no result.
            Pos = pos;
            updateFormulaId();
            createResutTable();
            prepareAllRangeFormulas(out formulas2Send);
            bool allCalculated = false;
            //If we need to read from cache
            if (RequestCacheController.needToGetFromCache(pos) && getResultFromCache(formulas2Send))
            {
                allCalculated = true;
            }
            else if (getResultFromResultQueue(formulas2Send))
            {
                //Otherwise merge results from calculation queue
                allCalculated = true;
            }

            // Merging and display happen only when every result is present. Time_Period and
            // Holding_Info have their own layouts, and all other types use the data-point layout.
            if (allCalculated)
            {
                // merge results in results
                if(FormulaType == DataTypeInfo.Time_Period)
                    MeregeIXTEVIKResultsInRange();
                else if (FormulaType == DataTypeInfo.Holding_Info)
                    MeregeMSHoldingResultsInRange();
            else
                    MeregeMSDPResultsInRange();

                Helper.LogDebug("showRangedResult called, formulas2Send count = " + formulas2Send.Count.ToString());
                showRangedResult();
            }
            return allCalculated;

        }
        /// <summary>
        /// Only the upper bounds are checked. An out-of-range write is logged and dropped, so with
        /// a 0-by-0 table built from two scalar arguments every write is dropped.
        /// </summary>
        private void fillInResultTable(int row, int col, FunctionResult rslt)
        {
            if (row >= rowMax || col >= colMax)
            {
                Helper.LogError(string.Format("fillInResultTable failed, the row or col is out of range, {0}, {1}", row, col));
                return;
            }

            results[row, col] = rslt;
        }
        #region MergeResults
        /// <summary>
        /// MSDP has limited directions, vertical merging just need to merge MainResult columns
        /// </summary>
        private void MeregeMSDPResultsInRange()
        {
            // Lays out the grid as-is. results[0,0] supplies TopLeftResult, the rest of row 0 goes
            // into TopRightResult, and rows 1 onward go into MainResult. Example: a 3-by-4 grid
            // gives a 1-by-3 TopRightResult and a 2-by-4 MainResult. Reading formulas[0] needs at
            // least one formula.
            mergedResult = new FunctionResult( false);
            mergedResult.RowOffset = 0;
            mergedResult.ColOffset = 0;
            // Every formula shares the same SharedRangePosition, so the first one supplies the
            // range id.
            mergedResult.Guid = formulas[0].SharedRangePosition;
            mergedResult.errorMSG = ErrorMessage;
            mergedResult.AlongwithRow = false;
            FunctionResult rs = null;
  
            if (rowMax > 0 && colMax > 0)
            {
                rs = results[0, 0];
                mergedResult.TopLeftResult = rs.TopLeftResult;
            }
            else
            {
                mergedResult.TopLeftResult = null;
            }

            if (colMax > 1)
            {
                mergedResult.TopRightResult = new RangeResult(1, colMax - 1);
                for (int j = 1; j < colMax; ++j)
                {
                    rs = results[0, j];

                    // Only element 0,0 of each cell's TopLeftResult is copied; a single data point
                    // result is expected to be one value.
                    String str = rs.TopLeftResult.getDiaplayContent().GetValue(0, 0) as string;
                    ExcelType type = (ExcelType)rs.TopLeftResult.getDiaplayType().GetValue(0, 0);
                    int color = (int)rs.TopLeftResult.getDisplayColor().GetValue(0, 0);
                    ResultContent content = new ResultContent(str, type, color);
                    mergedResult.TopRightResult.setResultElement(0, j - 1, content);                    
                }
            }
            else
            {
                mergedResult.TopRightResult = null;
            }



            if(rowMax > 1)
            {
                // Row i of the grid maps to MainResult row i-1, because row 0 already went into
                // TopRightResult.
                mergedResult.MainResult = new RangeResult(rowMax - 1, colMax);
                for (int i = 1; i < rowMax; ++i)
                {
                    for (int j = 0; j < colMax; ++j)
                    {
                        rs = results[i, j];

                        String str = rs.TopLeftResult.getDiaplayContent().GetValue(0, 0) as string;
                        ExcelType type = (ExcelType)rs.TopLeftResult.getDiaplayType().GetValue(0, 0);
                        int color = (int)rs.TopLeftResult.getDisplayColor().GetValue(0, 0);
                        ResultContent content = new ResultContent(str, type, color);
                        mergedResult.MainResult.setResultElement(i - 1, j, content);
                    }
                } 
            }
            else
            {
                mergedResult.MainResult = null;
            }
        }
        /// <summary>
        /// IXTEVIK could merge horizontal or vertical
        /// </summary>
        private void MeregeIXTEVIKResultsInRange()
        {
            // Joins per-formula time series side by side when the grid is one row, or stacked when
            // it is one column. Any other grid leaves every part null. The first result's
            // TopLeftResult is kept only when it also has a TopRightResult; otherwise a blank
            // 1-by-1 cell is used.
            mergedResult = new FunctionResult(false);
            mergedResult.RowOffset = 0;
            mergedResult.ColOffset = 0;
            mergedResult.Guid = formulas[0].SharedRangePosition;
            mergedResult.errorMSG = ErrorMessage;
            mergedResult.AlongwithRow = true;
            FunctionResult rs = null;
            if(rowMax > 0 && colMax > 0)
            {
                rs = results[0, 0];
                if (rs.TopRightResult != null)
                {
                    mergedResult.TopLeftResult = rs.TopLeftResult;
                }
                else
                {
                    mergedResult.TopLeftResult = new RangeResult(1, 1);
                    ResultContent content = new ResultContent();
                    mergedResult.TopLeftResult.setResultElement(0, 0, content);
                }
            }
            else
            {
                mergedResult.TopLeftResult = null;
            }

            // One-row grid: each formula's series becomes a block of columns, with headers in
            // TopRightResult and values in MainResult.
            if(rowMax == 1)//merge by row
            {
                mergedResult.AlongwithRow = false;
                // Despite its name, this holds the largest number of MainResult rows among the
                // filled cells, at least 1, and becomes the merged row count.
                int maxColumns = 1;
                // One column per grid cell plus one, so TopRightResult is 1 by colMax and
                // MainResult is colMax+1 wide.
                int topRrows = colMax + 1;
                int rows = 0;
                for (int j = 0; j < colMax; ++j)
                {
                    rs = results[0, j];
                    if (!String.IsNullOrEmpty(rs.Guid) && rs.MainResult != null)
                    {
                       rows = rs.MainResult.getRows();
                        if(maxColumns < rows)
                        {
                            maxColumns = rows;
                        }
                    }
                }
                if (topRrows > 1)
                {
                    mergedResult.TopRightResult = new RangeResult(1, topRrows - 1);

                    for (int j = 0; j < colMax; ++j)
                    {
                        rs = results[0, j];
                        if (!String.IsNullOrEmpty(rs.Guid))
                        {
                            if (rs.TopLeftResult != null)
                            {
                                String str = rs.TopLeftResult.getDiaplayContent().GetValue(0, 0) as string;
                                ExcelType type = (ExcelType)rs.TopLeftResult.getDiaplayType().GetValue(0, 0);
                                int color = (int)rs.TopLeftResult.getDisplayColor().GetValue(0, 0);
                                ResultContent content = new ResultContent(str, type, color);
                                // A cell's header goes to column j. It moves one to the left when
                                // the cell also has its own TopRightResult, whose entries then
                                // fill from column j onward; column -1 is skipped.
                                int column = j;
                                if (rs.TopRightResult != null)
                                {
                                    --column;
                                }
                                if (column >= 0)
                                {
                                    mergedResult.TopRightResult.setResultElement(0, column, content);
                                }

                            }
                            if (rs.TopRightResult != null)
                            {
                                for (int k = 0; k < rs.TopRightResult.getColumns(); ++k)
                                {
                                    string str = rs.TopRightResult.getDiaplayContent().GetValue(0, k) as string;
                                    ExcelType type = (ExcelType)rs.TopRightResult.getDiaplayType().GetValue(0, k);
                                    int color = (int)rs.TopRightResult.getDisplayColor().GetValue(0, k);
                                    ResultContent content = new ResultContent(str, type, color);
                                    // Example: cell j=2 with a TopRightResult of 1 column writes
                                    // that header to column 2, and its TopLeftResult to column 1.
                                    int column = j + k;
                                    mergedResult.TopRightResult.setResultElement(0, column, content);
                                }
                            }
                        }
                    }
                }
                else
                {
                    mergedResult.TopRightResult = null;
                }

                // maxColumns starts at 1, so this branch runs whenever the grid has one row.
                if (maxColumns >= 1)
                {
                    mergedResult.MainResult = new RangeResult(maxColumns, topRrows);

                    for (int j = 0; j < colMax; ++j)
                    {
                        rs = results[0, j];
                        if (!String.IsNullOrEmpty(rs.Guid) && rs.MainResult != null)
                        {
                            for (int k = 0; k < rs.MainResult.getRows(); ++k)
                            {
                                for (int m = 0; m < rs.MainResult.getColumns(); ++m)
                                {
                                    String str = rs.MainResult.getDiaplayContent().GetValue(k, m) as string;
                                    ExcelType type = (ExcelType)rs.MainResult.getDiaplayType().GetValue(k, m);
                                    int color = (int)rs.MainResult.getDisplayColor().GetValue(k, m);
                                    ResultContent content = new ResultContent(str, type, color);
                                    // Values of cell j, column m, land in merged column j+m+1,
                                    // leaving column 0 for other content. Example: three
                                    // one-column series without TopRightResult fill columns 1, 2
                                    // and 3, with as many rows as the longest series.
                                    int column = j + m + 1;
                                    if (rs.TopRightResult != null)
                                    {
                                        --column;
                                    }
                                    mergedResult.MainResult.setResultElement(k, column, content);
                                }
                            }
                        }
                    }
                }
                else
                {
                    mergedResult.MainResult = null;
                }
            }
            else if (colMax == 1)//merge by column
            {
                // One-column grid: the same scheme transposed. Headers run down TopRightResult and
                // values run down MainResult rows.
                mergedResult.AlongwithRow = true;
                // One merged row per grid row plus one, so TopRightResult is rowMax by 1.
                int maxRows = rowMax + 1;
                // Holds the widest MainResult column count among the filled cells, at least 1.
                // MainResult is built only when it exceeds 1.
                int topLrows = 1;
                int columns = 0;
                for (int i = 0; i < rowMax; ++i)
                {
                    rs = results[i, 0];
                    if (!String.IsNullOrEmpty(rs.Guid) && rs.MainResult != null)
                    {
                        columns = rs.MainResult.getColumns();
                        if (topLrows < columns)
                        {
                            topLrows = columns;
                        }
                    }
                }
                if (maxRows > 1)
                {
                    mergedResult.TopRightResult = new RangeResult(maxRows - 1, 1);

                    for (int i = 0; i < rowMax; ++i)
                    {
                        rs = results[i, 0];
                        if (!String.IsNullOrEmpty(rs.Guid))
                        {
                            if (rs.TopLeftResult != null)
                            {
                                String str = rs.TopLeftResult.getDiaplayContent().GetValue(0, 0) as string;
                                ExcelType type = (ExcelType)rs.TopLeftResult.getDiaplayType().GetValue(0, 0);
                                int color = (int)rs.TopLeftResult.getDisplayColor().GetValue(0, 0);
                                ResultContent content = new ResultContent(str, type, color);
                                // The header for grid row i goes to merged row i, or to row i-1
                                // when that cell has its own TopRightResult; negative rows are
                                // skipped.
                                int row = i;
                                if (rs.TopRightResult != null)
                                {
                                    --row;
                                }
                                if (row >= 0)
                                {
                                    mergedResult.TopRightResult.setResultElement(row, 0, content);
                                }

                            }
                            if (rs.TopRightResult != null)
                            {
                                for (int k = 0; k < rs.TopRightResult.getRows(); ++k)
                                {
                                    string str = rs.TopRightResult.getDiaplayContent().GetValue(k, 0) as string;
                                    ExcelType type = (ExcelType)rs.TopRightResult.getDiaplayType().GetValue(k, 0);
                                    int color = (int)rs.TopRightResult.getDisplayColor().GetValue(k, 0);
                                    ResultContent content = new ResultContent(str, type, color);
                                    int row = i + k;
                                    mergedResult.TopRightResult.setResultElement(row, 0, content);
                                }
                            }
                        }
                    }
                }
                else
                {
                    mergedResult.TopRightResult = null;
                }

                if (topLrows > 1)
                {
                    mergedResult.MainResult = new RangeResult(maxRows, topLrows);

                    for (int i = 0; i < rowMax; ++i)
                    {
                        rs = results[i, 0];
                        if (!String.IsNullOrEmpty(rs.Guid) && rs.MainResult != null)
                        {
                            for (int k = 0; k < rs.MainResult.getRows(); ++k)
                            {
                                for (int m = 0; m < rs.MainResult.getColumns(); ++m)
                                {
                                    String str = rs.MainResult.getDiaplayContent().GetValue(k, m) as string;
                                    ExcelType type = (ExcelType)rs.MainResult.getDiaplayType().GetValue(k, m);
                                    int color = (int)rs.MainResult.getDisplayColor().GetValue(k, m);
                                    ResultContent content = new ResultContent(str, type, color);
                                    // Values of cell i, row k, land at merged row k+i+1, or one
                                    // row higher when the cell has a TopRightResult.
                                    int row = k + i + 1;
                                    if (rs.TopRightResult != null)
                                    {
                                        --row;
                                    }
                                    mergedResult.MainResult.setResultElement(row, m, content);
                                }
                            }
                        }
                    }
                }
                else
                {
                    mergedResult.MainResult = null;
                }
            }
            else//error
            {
                // Grids with several rows and several columns cannot be merged into a series
                // layout, so nothing is shown apart from errorMSG.
                mergedResult.TopLeftResult = null;
                mergedResult.TopRightResult = null;
                mergedResult.MainResult = null;
            }

        }
        /// <summary>
        /// MSHolindg only merge by row, because the first result is combined with security
        /// </summary>
        private void MeregeMSHoldingResultsInRange()
        {
            // Stacks the holding lists of several securities. Each result's rows are appended
            // below the previous result's rows when the grid is one row. In a one-column grid,
            // columns are appended to the right. The security name is written beside each result's
            // data, and "Fund" is written as the top-left label once any result has data.
            mergedResult = new FunctionResult(false);
            mergedResult.RowOffset = 0;
            mergedResult.ColOffset = 0;
            mergedResult.Guid = formulas[0].SharedRangePosition;
            mergedResult.errorMSG = ErrorMessage;
            mergedResult.AlongwithRow = true;
            FunctionResult rs = null;
            // This blank cell is replaced by the "Fund" label in either branch below once a filled
            // cell has a MainResult.
            if (rowMax > 0 && colMax > 0)
            {
                mergedResult.TopLeftResult = new RangeResult(1, 1);
            }
            else
            {
                mergedResult.TopLeftResult = null;
            }

            if (rowMax == 1)//merge by row
            {
                mergedResult.AlongwithRow = false;
                // Total MainResult rows over all filled cells, which is the height of the stacked
                // output.
                int rows = 0;
                // Header width is taken from the first cell that has a TopRightResult, plus one
                // for the security column. It stays 0 when no cell has one.
                int topRrows = 0;
                for (int j = 0; j < colMax; ++j)
                {
                    rs = results[0, j];
                    if (!String.IsNullOrEmpty(rs.Guid))
                    {
                        if (rs.MainResult != null)
                        {
                            rows += rs.MainResult.getRows();
                            mergedResult.TopLeftResult = new RangeResult(1, 1);
                            ResultContent tmp = new ResultContent() { Content = "Fund", Type = ExcelType.TEXT_TYPE};
                            mergedResult.TopLeftResult.setResultElement(0, 0,tmp);
                        }
                        if (rs.TopRightResult != null && topRrows == 0)
                        {
                            // Example: a TopRightResult with 4 columns gives topRrows 5, a 1-by-5
                            // header row and a 6-column MainResult.
                            topRrows = rs.TopRightResult.getColumns() + 1;
                        }
                    }
                }
                if (topRrows > 1)
                {
                    mergedResult.TopRightResult = new RangeResult(1, topRrows);

                    for (int j = 0; j < colMax; ++j)
                    {
                        rs = results[0, j];
                        // Every cell writes its TopLeftResult to header column 0, so the last such
                        // cell before the break decides its text.
                        if (rs.TopLeftResult != null)
                        {
                            String str = rs.TopLeftResult.getDiaplayContent().GetValue(0, 0) as string;
                            ExcelType type = (ExcelType)rs.TopLeftResult.getDiaplayType().GetValue(0, 0);
                            int color = (int)rs.TopLeftResult.getDisplayColor().GetValue(0, 0);
                            ResultContent content = new ResultContent(str, type, color);
                            mergedResult.TopRightResult.setResultElement(0, 0, content);
                        }
                        if (rs.TopRightResult != null)
                        {
                            for (int k = 0; k < rs.TopRightResult.getColumns(); ++k)
                            {
                                string str = rs.TopRightResult.getDiaplayContent().GetValue(0, k) as string;
                                ExcelType type = (ExcelType)rs.TopRightResult.getDiaplayType().GetValue(0, k);
                                int color = (int)rs.TopRightResult.getDisplayColor().GetValue(0, k);
                                ResultContent content = new ResultContent(str, type, color);
                                // Column 0 is taken by the TopLeftResult text, so the shared
                                // headers start at column 1.
                                int column = k + 1;                            
                                mergedResult.TopRightResult.setResultElement(0, column, content);
                            }
                            // Only the first cell with a TopRightResult supplies headers; all
                            // results share one header row.
                            break;
                        }
                    }
                }
                else
                {
                    mergedResult.TopRightResult = null;
                }

                // Needs more than one stacked row in total, so a single holding row produces no
                // MainResult.
                if (rows > 1)
                {
                    mergedResult.MainResult = new RangeResult(rows, topRrows + 1);
                    // Running row count of results already written, so each security's rows start
                    // below the previous one. Example: securities with 5 and 3 rows fill rows 0 to
                    // 4 and 5 to 7.
                    int topRows = 0;
                    for (int j = 0; j < colMax; ++j)
                    {
                        rs = results[0, j];
                        if (!String.IsNullOrEmpty(rs.Guid))
                        {
                            ResultContent secResult = null;
                            // The security is taken from the formula placed in grid column j, since
                            // blank cells leave no formula and shift the list against the columns.
                            Formula secFormula = formulas.Find(f => f.ColumnOffset == j);
                            if(secFormula != null)
                            {
                                secResult = new ResultContent( secFormula.Security, ExcelType.TEXT_TYPE, 0);
                            }
                            if (rs.MainResult != null)
                            {
                                for (int k = 0; k < rs.MainResult.getRows(); ++k)
                                {
                                    // The security name is written in column 0 of every row of
                                    // that security's block; it stays null when no formula sits in
                                    // column j.
                                    mergedResult.MainResult.setResultElement(k+topRows, 0, secResult);
                                    for (int m = 0; m < rs.MainResult.getColumns(); ++m)
                                    {
                                        String str = rs.MainResult.getDiaplayContent().GetValue(k, m) as string;
                                        ExcelType type = (ExcelType)rs.MainResult.getDiaplayType().GetValue(k, m);
                                        int color = (int)rs.MainResult.getDisplayColor().GetValue(k, m);
                                        ResultContent content = new ResultContent(str, type, color);
                                        // Data begins at column 2, or at column 1 when the cell
                                        // has its own header row.
                                        int column = m + 2;
                                        if (rs.TopRightResult != null)
                                        {
                                            --column;
                                        }
                                        mergedResult.MainResult.setResultElement(k + topRows, column, content);
                                    }
                                }
                                topRows += rs.MainResult.getRows();
                            }
                        }
                    }
                }
                else
                {
                    mergedResult.MainResult = null;
                }
            }
            else if (colMax == 1)//merge by column
            {
                // One-column grid: the stacking is transposed, so each security's holdings occupy
                // a block of columns.
                mergedResult.AlongwithRow = true;
                // Total MainResult columns over all filled cells, which is the width of the
                // stacked output.
                int columns = 0;
                int topLRows = 0;
                for (int i = 0; i < rowMax; ++i)
                {
                    rs = results[i, 0];
                    if (!String.IsNullOrEmpty(rs.Guid))
                    {
                        if (rs.MainResult != null)
                        {
                            columns += rs.MainResult.getColumns();
                            mergedResult.TopLeftResult = new RangeResult(1, 1);
                            ResultContent tmp = new ResultContent() { Content = "Fund", Type = ExcelType.TEXT_TYPE };
                            mergedResult.TopLeftResult.setResultElement(0, 0, tmp);
                        }
                        if (rs.TopRightResult != null && topLRows == 0)
                        {
                            // Header height is taken from the first cell with a TopRightResult,
                            // plus one; it stays 0 when none has one.
                            topLRows = rs.TopRightResult.getRows() + 1;
                        }
                    }
                }
                if (topLRows > 1)
                {
                    mergedResult.TopRightResult = new RangeResult(topLRows, 1);

                    for (int i = 0; i < rowMax; ++i)
                    {
                        rs = results[i, 0];
                        if (rs.TopLeftResult != null)
                        {
                            String str = rs.TopLeftResult.getDiaplayContent().GetValue(0, 0) as string;
                            ExcelType type = (ExcelType)rs.TopLeftResult.getDiaplayType().GetValue(0, 0);
                            int color = (int)rs.TopLeftResult.getDisplayColor().GetValue(0, 0);
                            ResultContent content = new ResultContent(str, type, color);
                            // As in the row case, header cell 0,0 is overwritten by each cell in
                            // turn until the break.
                            mergedResult.TopRightResult.setResultElement(0, 0, content);
                        }
                        if (rs.TopRightResult != null)
                        {
                            for (int k = 0; k <rs.TopRightResult.getRows(); ++k)
                            {
                                string str = rs.TopRightResult.getDiaplayContent().GetValue(k, 0) as string;
                                ExcelType type = (ExcelType)rs.TopRightResult.getDiaplayType().GetValue(k, 0);
                                int color = (int)rs.TopRightResult.getDisplayColor().GetValue(k, 0);
                                ResultContent content = new ResultContent(str, type, color);
                                // Row 0 holds the TopLeftResult text, so the shared headers start
                                // at row 1.
                                int row = k + 1;
                                mergedResult.TopRightResult.setResultElement(row, 0, content);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    mergedResult.TopRightResult = null;
                }

                // Needs more than one stacked column in total; otherwise MainResult is null.
                if (columns > 1)
                {
                    // topLRows rows plus one for the security name row, with one column per
                    // stacked value column.
                    mergedResult.MainResult = new RangeResult(topLRows + 1, columns);
                    int topColumns = 0;
                    for (int i = 0; i < rowMax; ++i)
                    {
                        rs = results[i, 0];
                        if (!String.IsNullOrEmpty(rs.Guid))
                        {
                            ResultContent secResult = null;

                            // The security for grid row i comes from the formula placed on that
                            // row, because blank cells leave no formula there.
                            Formula secFormula = formulas.Find(f => f.RowOffset == i);
                            if (secFormula != null)
                            {
                                secResult = new ResultContent(secFormula.Security, ExcelType.TEXT_TYPE, 0);
                            }
                            if (rs.MainResult != null)
                            {
                                for (int k = 0; k < rs.MainResult.getRows(); ++k)
                                {
                                    for (int m = 0; m < rs.MainResult.getColumns(); ++m)
                                    {
                                    // Row 0 of each value column carries the security name, so
                                    // every column of a security's block is labelled.
                                    mergedResult.MainResult.setResultElement(0, m + topColumns, secResult);
                                    String str = rs.MainResult.getDiaplayContent().GetValue(k, m) as string;
                                        ExcelType type = (ExcelType)rs.MainResult.getDiaplayType().GetValue(k, m);
                                        int color = (int)rs.MainResult.getDisplayColor().GetValue(k, m);
                                        ResultContent content = new ResultContent(str, type, color);
                                        // Data begins at row 2, or at row 1 when the cell has its
                                        // own header column.
                                        int row = k + 2;
                                        if (rs.TopRightResult != null)
                                        {
                                            --row;
                                        }
                                        mergedResult.MainResult.setResultElement(row, m + topColumns, content);
                                    }
                                }
                                // Advances the column start so the next security's block begins
                                // right after this one.
                                topColumns += rs.MainResult.getColumns();
                            }
                        }
                    }
                }
                else
                {
                    mergedResult.MainResult = null;
                }
            }
            else//error
            {
                mergedResult.TopLeftResult = null;
                mergedResult.TopRightResult = null;
                mergedResult.MainResult = null;
            }

        }
        #endregion
        #endregion


        #region BatchCache
        /// <summary>
        /// Shared by all instances. The outer key is a range's shared position hash and the inner
        /// key is a formula hash. It keeps queue results that have been picked until
        /// showRangedResult deletes that range's entries. The methods below take the lock around
        /// every read and write they make.
        /// </summary>
        private static Dictionary<string, Dictionary<string, FunctionResult>> batchResults =
          new Dictionary<string, Dictionary<string, FunctionResult>>();
        private static readonly object locker = new object();
        /// <summary>
        /// Add peel result into batch cache
        /// </summary>
        /// 
        public static void addToBatchResults(string sharedPosID, string parameterKey, FunctionResult rs)
        {
            // The inner dictionary is created on first use for a position. A second result for the
            // same formula hash replaces the earlier one.
            lock (locker)
            {
                Dictionary<string, FunctionResult> cache = null;
                if (batchResults.ContainsKey(sharedPosID))
                {
                    cache = batchResults[sharedPosID];
                }
                else
                {
                    cache = new Dictionary<string, FunctionResult>();
                    batchResults.Add(sharedPosID, cache);
                }
                cache[parameterKey] = rs;
            }
        }

        /// <summary>
        /// Get cached peel result from batch cache
        /// </summary>
        /// 
        public static FunctionResult getFromBatchResults(string sharedPosID, string parameterKey)
        {
            FunctionResult rs = null;
            lock (locker)
            {
                if (batchResults.ContainsKey(sharedPosID))
                {
                    Dictionary<string, FunctionResult> cache = batchResults[sharedPosID];
                    if (cache.ContainsKey(parameterKey))
                    {
                        rs = cache[parameterKey];
                    }
                }
            }
            return rs;
        }

        /// <summary>
        /// Delete all cached peel results in batch cache
        /// </summary>
        /// 
        public static void deleteBatchResult(string sharedPosID)
        {
            lock (locker)
            {
                if (batchResults.ContainsKey(sharedPosID))
                {
                    batchResults.Remove(sharedPosID);
                }
            }
        }

        /// <summary>
        /// Remove all cached peel results in batch cache
        /// </summary>
        public static void clearBatchCache()
        {
            lock (locker)
            {
                batchResults.Clear();
            }            
        }
        #endregion

    }
}
