/*
 * Holds one formula's result as up to five rectangular blocks (a header cell, a second header
 * cell, a top-left block, a top-right block and a main block), plus layout and error data, and
 * writes them into the sheet. updateHeader builds the header blocks from a Position's parameters,
 * and getFunctionReturn produces the value handed back for the formula's own cell. showResult lays
 * every block out around that cell through AutomationController, then records the occupied size
 * via updateRangeInfo. AlongwithRow decides which direction the blocks stack in, and every offset
 * and size computation reads it, so it must be set before showResult runs. The static key helpers
 * split a combined id into its parameter part and its position part.
 */
using System;
using System.Collections.Generic;
using Utilities;
using MIMICShared;
using ExcelAddIn.Automation;
using ExcelAddIn.Utils;
using ExcelAddIn.DataObject;

namespace ExcelAddIn.FormulaData
{
    [Serializable]
    public class FunctionResult
    {
        /// <summary>
        /// Single header cell written at the anchor; when present, showResult shifts the other
        /// blocks by one (StartRow) and getFunctionReturn returns its value.
        /// </summary>
        private RangeResult headerResult;
        /// <summary>
        /// Second header cell placed one step from the anchor; only updateHeader's one-row or
        /// one-column top-right case creates it.
        /// </summary>
        private RangeResult headerResultRight;
        private RangeResult topLeftResult;
        private RangeResult topRightResult;
        private RangeResult mainResult;
        private bool hasHeader;
        private string guid = "";

        private FunctionResult()
        {
        }

        /// <summary>
        /// Leaves every block null, so getFunctionReturn yields the no-value display until blocks
        /// are assigned.
        /// </summary>
        public FunctionResult(bool isCacheable)
        {
            this.isCacheable = isCacheable;
        }

        /// <summary>
        /// Builds an error result: a 1x1 top-left block holding errorText as uncoloured text, which
        /// getFunctionReturn then returns for the anchor cell.
        /// </summary>
        public FunctionResult(string errorText, bool isCacheable)
        {
            topLeftResult = new RangeResult(1, 1);
            ResultContent result = new ResultContent(errorText, ExcelType.TEXT_TYPE, RangeResult.FONT_STYLE_COLORLESS);
            topLeftResult.setResultElement(0, 0, result);
            this.isCacheable = isCacheable;
        }

        /// <summary>
        /// Read by pickResult: only results with this set are put in FunctionResultCache, and only
        /// when local caching is enabled.
        /// </summary>
        public bool isCacheable
        {
            get;
            set;
        }

        /// <summary>
        /// True puts the header and main block to the right of the top-left block and the top-right
        /// block below it; false swaps those two directions.
        /// </summary>
        public bool AlongwithRow
        {
            get;
            set;
        }

        /// <summary>
        /// Attached as a cell comment by showResult, on the anchor when there is a header and on
        /// the top-left cell otherwise.
        /// </summary>
        public string errorMSG { get; set; }

        public int RowOffset
        {
            get;
            set;
        }

        public int ColOffset
        {
            get;
            set;
        }

        public RangeResult HeaderResult
        {
            set
            {
                headerResult = value;
            }
            get
            {
                return headerResult;
            }
        }

        public RangeResult HeaderResultRight
        {
            set
            {
                headerResultRight = value;
            }
            get
            {
                return headerResultRight;
            }
        }

        public RangeResult TopLeftResult
        {
            set
            {
                topLeftResult = value;
            }
            get
            {
                return topLeftResult;
            }
        }

        public RangeResult TopRightResult
        {
            set
            {
                topRightResult = value;
            }
            get
            {
                return topRightResult;
            }
        }

        public RangeResult MainResult
        {
            set
            {
                mainResult = value;
            }
            get
            {
                return mainResult;
            }
        }

        public string Guid
        {
            set
            {
                guid = value;
            }
            get
            {
                return guid;
            }
        }

        public bool HasHeader
        {
            set
            {
                hasHeader = value;
            }
            get
            {
                return hasHeader;
            }
        }

        /// <summary>
        /// Sets AlongwithRow from the layout parameter only when the result is a lone top-left
        /// block; otherwise the layout derived when the result was parsed stays. A value parsing to
        /// R (case-insensitive) gives true, any other parsed value gives false, and an unparsable
        /// string leaves AlongwithRow unchanged.
        /// </summary>
        private void adjustHeaderLayout(string layout)
        {
            if (TopLeftResult == null || TopRightResult != null || MainResult != null)
            {
                return;
            }
            if (Enum.TryParse(layout, true, out IXTEVIKCorR rowOrcolumn))
            {
                if (rowOrcolumn == IXTEVIKCorR.R)
                {
                    AlongwithRow = true;
                    return;
                }
                AlongwithRow = false;

            }
        }

        /// <summary>
        /// Adds header cells when the formula is not nested and its header parameter is on. The
        /// header text is 'security - data point name', for example 'ABC - Price'. With no
        /// top-right block the text goes in HeaderResult. With a one-row top-right block and layout
        /// R, or a one-column one and layout C, HeaderResult becomes an empty cell and the text
        /// moves to HeaderResultRight. Any other top-right shape gets no header.
        /// </summary>
        public void updateHeader(Position pos)
        {
            #region precondition
            if (FormulaUtils.isNestedFormula(pos.formulaString))
            {
                return;
            }
            bool hasHeader = SplitActualAdditionalParameters.getFormulaParameter(FormulaUtils.HEADER_PARA_NAME, pos, false);

            string headerString = string.Format("{0} - {1}", pos.security, GetRealDataPointName(pos.dataPoint));
            string layoutString = SplitActualAdditionalParameters.getFormulaParameter(FormulaUtils.LAYOUT_PARA_NAME, pos);

            if (!hasHeader)
            {
                return;
            }

            #endregion
            
            // Updates AlongwithRow, which showResult and getRangeInfo later use to place and count
            // the header.
            adjustHeaderLayout(layoutString);
            if (TopRightResult == null)
            {
                HeaderResult = new RangeResult(1, 1);
                HeaderResult.setResultElement(0, 0, new ResultContent(headerString, ExcelType.TEXT_TYPE, 0));
                return;
            }
            if (TopRightResult != null)
            {
                bool headerOnRow = TopRightResult.getRows() == 1 && StringUtil.equalsIgnoreCase(layoutString, "R");
                bool headerOnColumn = TopRightResult.getColumns() == 1 && StringUtil.equalsIgnoreCase(layoutString, "C");
                if (headerOnRow || headerOnColumn)
                {
                    HeaderResult = new RangeResult(1, 1);
                    HeaderResult.setResultElement(0, 0, new ResultContent("", ExcelType.TEXT_TYPE, 0));
                    HeaderResultRight = new RangeResult(1, 1);
                    HeaderResultRight.setResultElement(0, 0, new ResultContent(headerString, ExcelType.TEXT_TYPE, 0));
                }
            }
        }

        /// <summary>
        /// dp combines a data-point name and an id; only the name part (the pair's Key) goes into
        /// header text.
        /// </summary>
        public string GetRealDataPointName(string dp)
        {
             return FormulaUtils.SplitCombinedDataPointNameAndId(dp).Key;
        }

        /// <summary>
        /// Returns the first SHA512_BITS characters of a combined id, the key under which parsed
        /// results are stored. Null gives "" and a shorter id is returned whole; both cases are
        /// logged. With N = SHA512_BITS, an id of 2N characters yields characters 0 to N-1.
        /// </summary>
        public static string getParameterKey(string id)
        {
            if(id == null)
            {
                Helper.LogError(string.Format("incorrect id found {0}", id));
                return "";
            }
            if(id.Length < SecurityUtils.SHA512_BITS)
            {
                Helper.LogError(string.Format("incorrect id found {0}", id));
                return id;
            }
            return id.Substring(0, SecurityUtils.SHA512_BITS);
        }

        /// <summary>
        /// Mirror of getParameterKey that takes the last SHA512_BITS characters: for a 2N-character
        /// id, characters N to 2N-1. When the id is exactly N characters long, both helpers return
        /// the same string.
        /// </summary>
        public static string getPositionKey(string id)
        {
            if(id == null)
            {
                Helper.LogError(string.Format("incorrect Guid found {0}", id));
                return "";
            }
            if(id.Length < SecurityUtils.SHA512_BITS)
            {
                Helper.LogError(string.Format("incorrect id found {0}", id));
                return id;
            }
            return id.Substring(id.Length - SecurityUtils.SHA512_BITS, SecurityUtils.SHA512_BITS);
        }

        /// <summary>
        /// Value for the formula's own cell. It is the no-value display when there is no top-left
        /// block, the header's value when a header exists, and otherwise the top-left value. The
        /// exception is an isIXTEVIK call with no top-right block and an all-number main block: it
        /// returns the top-left value followed by main's combined data, so top-left 10 and main [1,
        /// 2, 3] give [10, 1, 2, 3].
        /// </summary>
        public object getFunctionReturn(bool isIXTEVIK)
        {
            if (TopLeftResult == null)
            {
                return UserSetting.GetNoValueDisplay();
            }
            if (HeaderResult != null)
            {
                return HeaderResult.getTopLeftValue();
            }
            if (isIXTEVIK && topRightResult == null && MainResult != null && MainResult.allNumberType())
            {
                object[] res = MainResult.combineData2Array();
                // A null or empty combined array falls through to the plain top-left value.
                if (res != null && res.Length >= 1)
                {
                    object topLeftValue = TopLeftResult.getTopLeftValue();
                    object[] resArray = new object[res.Length + 1];
                    resArray[0] = topLeftValue;
                    res.CopyTo(resArray, 1);
                    return resArray;
                }
            }
            return TopLeftResult.getTopLeftValue();
        }

        /// <summary>
        /// Packages the anchor's workbook position, the covered size from getRangeInfo and a
        /// SHA-512 key of the formula text into the record that updateRangeInfo stores.
        /// </summary>
        private ExcelRangeInfo formExcelRangeInfo(Position pos)
        {
            ExcelRangeInfo info = new ExcelRangeInfo();
            info.IsMSECON = Utils.FormulaUtils.isMSECON(pos.formulaString);
            int rowLength = 0;
            int colLength = 0;
            getRangeInfo(ref rowLength, ref colLength);
            info.RowLength = rowLength;
            info.ColumnLength = colLength;
            string formulaKey = SecurityUtils.encodeSHA512(pos.formulaString, true);
            info.FormulaKey = formulaKey;
            info.Row = pos.Row;
            info.Column = pos.Column;
            info.Sheet = pos.Sheet;
            return info;
        }

        /// <summary>
        /// Sums block sizes into the rectangle the result covers. The top-left block counts in both
        /// directions, while the header, top-right and main blocks add only along their own
        /// direction; their other dimension is not added. Example with AlongwithRow false, a
        /// header, a 1x1 top-left block, a 1x3 top-right block and a 5x3 main block: rows 1+1+5 = 7
        /// and columns 1+3 = 4.
        /// </summary>
        private void getRangeInfo(ref int rowLength, ref int colLength)
        {
            rowLength = 0;
            colLength = 0;
            if (HeaderResult != null)
            {
                if (AlongwithRow)
                {
                    colLength += 1;
                }
                else
                {
                    rowLength += 1;
                }
            }
            if (TopLeftResult != null)
            {
                int rows = TopLeftResult.getRows();
                int cols = TopLeftResult.getColumns();
                rowLength += rows;
                colLength += cols;
            }

            if (TopRightResult != null)
            {
                if (AlongwithRow)
                {
                    int rows = TopRightResult.getRows();
                    rowLength += rows;
                }
                else
                {
                    int cols = TopRightResult.getColumns();
                    colLength += cols;
                }
            }
            if (MainResult != null)
            {
                if (AlongwithRow)
                {
                    int cols = MainResult.getColumns();
                    colLength += cols;
                }
                else
                {
                    int rows = MainResult.getRows();
                    rowLength += rows;
                }
            }
            return;
        }

        /// <summary>
        /// Registers the covered area under the anchor's Hash only when it spans more than one row
        /// or column; a single-cell result stores nothing.
        /// </summary>
        private void updateRangeInfo(Position pos)
        {
            string key = pos.Hash;
            ExcelRangeInfo info = formExcelRangeInfo(pos);
            if (info.ColumnLength > 1 || info.RowLength > 1)
            {
                ExcelRangeInfoPack.addRangeInfo(info, key, pos.WorkBook);
            }
        }

        public static bool refreshUDF(Position pos)
        {
            // A null position returns false without calling Excel.
            if (pos == null)
                return false;
            // Call the bridge to the excel interface, pointing to the location of the UDF.
            return AutomationController.GetInstance().CalculateRangeEx(pos);
        }

        /// <summary>
        /// Clears the anchor's old range, then writes each block at its offset from the anchor (row
        /// r, column c), with s = 1 when there is a header and 0 otherwise. With AlongwithRow
        /// false: header at (r,c), HeaderResultRight at (r,c+1), top-left at (r+s,c), top-right at
        /// (r+s,c+1) and main from (r+1+s,c). With true, rows and columns swap. Example: an anchor
        /// at row 5, column 2 with a header gives top-left at row 6, top-right at row 6, column 3,
        /// and main from row 7.
        /// </summary>
        public bool showResult(Position pos, bool haveOffset)
        {
            if (pos == null)
                return false;
            AutomationController.GetInstance().ClearRangeData(pos, false);
            string formula = pos.formulaString;
            bool isMSECON = FormulaUtils.isMSECON(formula);
            bool needEmptyError = true;
            int StartRow = 0;
            if (HeaderResult != null)
            {
                AutomationController.GetInstance().SetNumberFormat(pos, HeaderResult, AlongwithRow);
                // The anchor's own value is written only when haveOffset is true; otherwise it
                // keeps what getFunctionReturn returned for that cell.
                if (haveOffset)
                {
                    AutomationController.GetInstance().SetValue(pos, HeaderResult);
                }

                // With a header the top-left block sits off the anchor, so its value must always
                // be written below.
                haveOffset = true;

                AutomationController.GetInstance().SetColor(pos, HeaderResult, isMSECON);
                AutomationController.GetInstance().AddComment(pos, errorMSG);
                needEmptyError = false;
                StartRow = 1;
            }
            if (HeaderResultRight != null)
            {
                Position tempPos = (Position)pos.Clone();
                if (AlongwithRow)
                {
                    tempPos.Row += 1;
                }
                else
                {
                    tempPos.Column += 1;
                }
                AutomationController.GetInstance().SetNumberFormat(tempPos, HeaderResultRight, AlongwithRow);
                AutomationController.GetInstance().SetValue(tempPos, HeaderResultRight);
                AutomationController.GetInstance().SetColor(tempPos, HeaderResultRight, isMSECON);
            }

            if (TopLeftResult != null)
            {
                Position tempPos = (Position)pos.Clone();
                if (AlongwithRow)
                {
                    tempPos.Column += StartRow;
                }
                else
                {
                    tempPos.Row += StartRow;
                }
                AutomationController.GetInstance().SetNumberFormat(tempPos, TopLeftResult, AlongwithRow);
                if (haveOffset)
                {
                    AutomationController.GetInstance().SetValue(tempPos, TopLeftResult);
                }
                AutomationController.GetInstance().SetColor(tempPos, TopLeftResult, isMSECON);
                if (needEmptyError)
                {
                    AutomationController.GetInstance().AddComment(tempPos, errorMSG);
                }
            }
            // Formulas that start with none of the UDF, wrapped UDF or nested IF forms get only
            // the header and top-left cells, and no range info is recorded.
            if (!(FormulaUtils.startWithUDF(formula) || FormulaUtils.startWithWrappedUDF(formula) || FormulaUtils.NestedstartWithIF(formula)))
            {
                return true;
            }
            if (TopRightResult != null)

            {
                Position tempPos = (Position)pos.Clone();
                if (AlongwithRow)
                {
                    tempPos.Row += 1;
                    tempPos.Column += StartRow;
                }
                else
                {
                    tempPos.Row += StartRow;
                    tempPos.Column += 1;
                }
                AutomationController.GetInstance().SetNumberFormat(tempPos, TopRightResult, AlongwithRow);
                AutomationController.GetInstance().SetColor(tempPos, TopRightResult, isMSECON);
                AutomationController.GetInstance().SetValue(tempPos, TopRightResult);
            }
            if (MainResult != null)

            {
                Position tempPos = (Position)pos.Clone();
                if (AlongwithRow)
                {
                    tempPos.Column += 1 + StartRow;
                }
                else
                {
                    tempPos.Row += 1 + StartRow;
                }
                AutomationController.GetInstance().SetNumberFormat(tempPos, mainResult, AlongwithRow);
                AutomationController.GetInstance().SetColor(tempPos, mainResult, isMSECON);
                AutomationController.GetInstance().SetValue(tempPos, MainResult);
            }

            // Uses the original pos rather than a shifted clone, so the range is keyed by the
            // anchor's Hash.
            updateRangeInfo(pos);

            return true;
        }

        /// <summary>
        /// Shallow copy: the clone shares the same RangeResult blocks, so editing a block's cells
        /// affects both copies.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
