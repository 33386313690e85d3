/*
 * Drives the running Excel application through NetOffice for the add-in. It finds add-in formulas
 * in the current selection, recalculates cells, sheets and workbooks, and writes results back as
 * values, number formats, colours, italics and comments. Most public methods open the Workbooks
 * collection, turn a Position (workbook name, sheet name, zero-based row and column) into a Range
 * through GetRangebyPosition and GetRange, act on that range and then dispose the collection.
 * Number formats are built from Excel's local date codes, which are read once and cached in the
 * dateformat fields until ResetDateFormat clears them. The class also creates uniquely named
 * sheets, fills header rows and sample upload data, and parses A1-style references; most failures
 * are logged and returned as false or empty results rather than thrown.
 */
using ExcelAddIn.FormulaData;
using ExcelAddIn.Utils;
using MIMICShared;
using NetOffice;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Utilities;

namespace ExcelAddIn.Automation
{
    /// <summary>
    /// A single shared instance, built by the static constructor and returned by GetInstance, holds
    /// the Excel Application that every member works through.
    /// </summary>
    public class AutomationController : IDisposable
    {
        #region private variables
        /// <summary>
        /// The one instance that all callers share, so they also share its cached date formats.
        /// </summary>
        private static AutomationController _automation = null;
        /// <summary>
        /// Number of sample rows FillInUploadSample writes under each header, which fills sheet
        /// rows 2 to 9.
        /// </summary>
        static readonly int SAMPLE_DATA_ROW_COUNT = 8;
        /// <summary>
        /// Help text that FillInUploadHelp writes into a bordered box to the right of the upload
        /// columns: this header, a blank row, then the three numbered lines.
        /// </summary>
        static readonly string UPLOAD_HELP_HEADER = "How to use Upload Template";
        static readonly string UPLOAD_HELP_LINE_1 = "1.Add data to the columns";
        static readonly string UPLOAD_HELP_LINE_2 = "2.Highlight upload range including the headers";
        static readonly string UPLOAD_HELP_LINE_3 = "3.Click on the upload widget, and submit upload";

        #endregion

        #region Format local control

        /// <summary>
        /// Cached local format strings. An empty value means not yet computed, so each getter calls
        /// InitDateFormat on first use, and ResetDateFormat empties them to force a rebuild.
        /// </summary>
        string dateformatYear = "";
        string dateformatYearMonth = "";
        string dateformatYearMonthDay = "";
        /// <summary>
        /// Concatenation of Excel's local codes for year, month, day, hour, minute and second.
        /// IsDateTimeFormat treats any one of these characters in a format as a sign of a date or
        /// time format.
        /// </summary>
        string dateTimeCharacters = "";

        /// <summary>
        /// Display texts of SPECIAL_TYPE cells that keep their normal font, matched ignoring case;
        /// SetFormat moves every other SPECIAL_TYPE cell to the symbol font.
        /// </summary>
        private HashSet<string> nonSymbolsText = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Not Rated", "Under Review" };
        #endregion

        /// <summary>
        /// Names longer than this are not truncated: ReplaceSheetNameInvalidChar replaces the whole
        /// name with "MSHolding".
        /// </summary>
        private readonly int MAX_SHEET_NAME_LEN = 30; // 31 - 1 = MaxSheetNameLength
        /// <summary>
        /// Each of these characters is replaced by "-" before a sheet is named.
        /// </summary>
        private readonly String[] INVALID_SHEET_NAME_CHARACTERS = new String[]{
                "<", ">", "*", "?", "\"", "|", ":", "/", "[", "]"
        };

        #region enum

        /// <summary>
        /// Decoded from the low three bits of a display colour code by TransformColor; SetColor
        /// relies on COLORLESS having the value 0.
        /// </summary>
        enum ColorStyleType { COLORLESS, GRAY, YELLOW };

        #endregion

        #region public method

        /// <summary>
        /// Runs once, before the first use of the class, and copies Helper.ExcelApp as it is at
        /// that moment; XLApp does not follow later changes to that helper value.
        /// </summary>
        static AutomationController()
        {
            _automation = new AutomationController
            {
                XLApp = MIMICShared.Helper.ExcelApp
            };
        }

        /// <summary>
        /// Every caller gets the same object, so its XLApp and its date-format cache are shared.
        /// </summary>
        public static AutomationController GetInstance()
        {
            return _automation;
        }

        public NetOffice.ExcelApi.Application XLApp { get; set; }

        /// <summary>
        /// Execute a macro
        /// </summary>
        /// <param name="macro">macro code</param>
        /// <returns>result, boolean</returns>
        public bool RunMacro(string macro)
        {
            // Any failure in the macro is logged with the macro name and turned into false, so
            // callers only see the boolean.
            try
            {
                this.XLApp.Run(macro);
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to RunMacro of {0} , {1}", macro, ex.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set to lock Excel Screen
        /// </summary>
        /// <param name="flag">setting falg</param>
        /// <returns>result, boolean</returns>
        public bool SetScreenUpdate(bool flag)
        {
            bool result = false;
            try
            {
                // The property is written only when it differs from the wanted value, which avoids
                // a needless COM property set.
                if (flag != this.XLApp.ScreenUpdating)
                {
                    this.XLApp.ScreenUpdating = flag;
                }
                result = true;
            }
            catch (COMException ex)
            {
                MIMICShared.Helper.LogDebug(string.Format("Fail to setScreenUpdate: {0} ComEx: 0x{1}", flag, ex.HResult.ToString("X")));
                //* 0x800A03EC Bypass  
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to setScreenUpdate {0} Ex:{1}", flag, ex.Message));
            }
            return result;
        }

        #region find formula

        /// <summary>
        /// Returns null for formulas that FormulaUtils.isDirectFormula rejects, so callers skip
        /// them. The row is the selection's row from GetRow, plus the offset, minus one, which
        /// gives the zero-based row that GetRange turns back into a 1-based cell. Example: a
        /// selection starting at row 3, column 2, with row offset 1, gives Row 3 and Column 1,
        /// which GetRange maps to cell row 4, column 2.
        /// </summary>
        private static Position GetFormulaPosition(string sheetName, string workbookName, int selectRow, int selectCol,
            string formula, int rowOffset, int colOffset)
        {
            Position position = null;
            if (ExcelAddIn.Utils.FormulaUtils.isDirectFormula(formula, false))
            {
                position = new Position()
                {
                    Row = selectRow + rowOffset - 1,
                    Column = selectCol + colOffset - 1,
                    Sheet = sheetName,
                    WorkBook = workbookName,
                    formulaString = formula
                };
            }
            return position;
        }

        /// <summary>
        /// Get consolidate position list
        /// </summary>
        /// <returns></returns>
        public List<Position> GetMultipleSymbolFormulaPositions()
        {
            // Only the leading run of formulas is kept. It stops at the first range formula, or at
            // the first formula whose layout or header parameter differs from the first formula's.
            // Missing parameters count as "C" and "FALSE". Example: layouts C, C, R give the first
            // two positions; a range formula in first place gives an empty list.
            List<Position> positionList = GetFormulaPositions(false);
            var mergedPositionList = new List<Position>();
            string layout = "C";
            string hideBlanks = "FALSE";
            for (int i = 0; i < positionList.Count; i++)
            {
                var pos = positionList[i];
                var splitter = new FormulaSpliter(pos.formulaString, FormulaSplitType.Others);
                splitter.parseFormula();

                // stop merging formulas when finds a range formula
                if (splitter.IsRangeFormula()) break;

                var currLayout = splitter.getFormulaParameter(FormulaUtils.LAYOUT_PARA_NAME, "C");
                var currHideBlanks = splitter.getFormulaParameter(FormulaUtils.HEADER_PARA_NAME, "FALSE");
                // The first formula sets the reference values; each later one must match both of
                // them exactly, by ordinal string comparison, to stay in the run.
                if (i > 0 && (currLayout.CompareTo(layout) != 0 || currHideBlanks.CompareTo(hideBlanks) != 0))
                {
                    break;
                }
                else if (i == 0)
                {
                    layout = currLayout;
                    hideBlanks = currHideBlanks;
                }
                
                mergedPositionList.Add(pos);
            }
            return mergedPositionList;
        }

        /// <summary>
        /// Reads the formulas of the current selection. Excel returns a 2-D array for a multi-cell
        /// selection and a string for a single cell. Selections with several rows and several
        /// columns give an empty list. On an exception the error is logged and the positions
        /// collected so far are returned.
        /// </summary>
        private List<Position> GetFormulaPositions(bool includeNested)
        {
            List<Position> positionList = new List<Position>();
            Range currentSheetRange = null;
            Worksheet sheet = null;
            Workbook workbook = null;
            try
            {
                currentSheetRange = this.XLApp.GetSelection();
                sheet = currentSheetRange.GetWorksheet();
                string sheetName = sheet.GetName();
                workbook = this.XLApp.GetActiveWorkbook();
                string workbookName = workbook.GetName().ToUpper();
                int selectRow = currentSheetRange.GetRow();
                int selectCol = currentSheetRange.GetColumn();
                //changed from currentSheetRange.GetFormulaArray(), but not assigned to string[] in the form of [0][0]
                if (currentSheetRange.GetFormula() is Array)
                {
                    // if only one column, handle array formulas of region like "A1:A40"
                    Array formulaArray = currentSheetRange.GetFormula() as Array;
                    // Formula arrays from COM are 1-based, which is why GetValue adds one to the
                    // zero-based offsets that GetFormulaPosition expects.
                    int rows = formulaArray.GetLength(0);
                    int columns = formulaArray.GetLength(1);
                    // Only a single row or a single column is scanned; for other shapes nothing is
                    // added.
                    if (rows == 1 || columns == 1)
                    {
                        for (int rowOffset = 0; rowOffset < rows; rowOffset++)
                        {
                            for (int columnOffset = 0; columnOffset < columns; columnOffset++)
                            {
                                string formula = formulaArray.GetValue(rowOffset + 1, columnOffset + 1) as string;
                                // Empty cells are skipped, and non-string entries become null
                                // through the as cast and are skipped as well.
                                if (!StringUtil.IsNullorEmpty(formula))
                                {
                                    Position position = GetFormulaPosition(sheetName, workbookName, selectRow, selectCol,
                                        formula, rowOffset, columnOffset);
                                    if (position != null)
                                    {
                                        positionList.Add(position);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (currentSheetRange.GetFormula() is string)
                {
                    string formula = currentSheetRange.GetFormula() as string;
                    Position position = GetFormulaPosition(sheetName, workbookName, selectRow, selectCol, formula, 0, 0);
                    if (position != null)
                    {
                        positionList.Add(position);
                    }
                }
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(string.Format("Erroe occured while getFormulaPositions, ex={0}", ex.Message));
            }
            finally
            {
                // Releases the COM proxies obtained above, whether or not the scan succeeded.
                if (currentSheetRange != null)
                    currentSheetRange.Dispose();
                if (sheet != null)
                {
                    sheet.Dispose();
                    if (workbook != null)
                    {
                        workbook.Dispose();
                    }
                }
            }
            return positionList;
        }

        /// <summary>
        /// Judge the name is same with an existing Sheet name of an workbook
        /// </summary>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        private bool HasSameSheetName(string sheetName)
        {
            Sheets sheetCol = null;
            try
            {
                sheetCol = this.XLApp.GetWorksheets();
                IEnumerator<Object> enumerator = sheetCol.GetEnumerator();
                Worksheet sheet = enumerator.GetNextWorksheet();
                while (sheet != null)
                {
                    if (String.Compare(sheet.GetName(), sheetName, true) == 0)
                        return true;
                    sheet = enumerator.GetNextWorksheet();
                }
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to createSheet {0}", e.Message));
                MIMICShared.Helper.LogError(e);
            }
            finally
            {
                if (sheetCol != null)
                    sheetCol.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Cleans the name, then appends "-1", "-2" and so on until no sheet has that name,
        /// ignoring case. Example: "A/B" becomes "A-B"; if "A-B" and "A-B-1" exist, the result is
        /// "A-B-2".
        /// </summary>
        private string RenameSheet(string sheetName)
        {
            string newSheetName = ReplaceSheetNameInvalidChar(sheetName);

            if (!HasSameSheetName(newSheetName))
            {
                return newSheetName;
            }
            int index = 1;

            while (true)
            {
                string newSheetNameTmp = string.Format("{0}-{1}", newSheetName, index);
                if (!HasSameSheetName(newSheetNameTmp))
                {
                    return newSheetNameTmp;
                }
                index++;
            }
        }

        private string ReplaceSheetNameInvalidChar(string sheetName)
        {
            // Characters are replaced first and the length is checked afterwards, so a name that
            // only becomes valid after cleaning keeps its text as long as it fits.
            foreach (string invalidChar in INVALID_SHEET_NAME_CHARACTERS)
            {
                sheetName = sheetName.Replace(invalidChar, "-");
            }
            if (sheetName.Length > MAX_SHEET_NAME_LEN)
            {
                sheetName = "MSHolding";
            }
            return sheetName;
        }
        #endregion

        #region Calculate control

        /// <summary>
        /// Execute Excel's Calculate All function
        /// </summary>
        /// <returns>result, boolean</returns>
        public bool CalculateAll()
        {
            try
            {
                // CalculateFull recomputes every formula in all open workbooks, not only the cells
                // Excel has marked dirty.
                this.XLApp.CalculateFull();
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to CalculateAll {0}", e.Message));
                MIMICShared.Helper.LogError(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// To calculate the selected range
        /// </summary>
        /// <returns>result, boolean</returns>
        public bool CalculateSelectedRange()
        {
            try
            {
                Range range = this.XLApp.GetSelection();
                if (range != null)
                {
                    // Dirty marks the cells for recalculation, so Calculate recomputes them even
                    // when Excel considers them up to date.
                    range.Dirty();
                    range.Calculate();
                    range.Dispose();
                }
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to CalculateSelectedRange {0}", e.Message));
                MIMICShared.Helper.LogError(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turning EnableCalculation off and on again makes Excel treat the whole active sheet as
        /// needing recalculation, so DoCalculate recomputes all of its formulas.
        /// </summary>
        public bool CalculateActiveSheet()
        {
            try
            {
                Worksheet sh = this.XLApp.GetActiveSheet();
                sh.SetEnableCalculation(false);
                sh.SetEnableCalculation(true);
                sh.DoCalculate();
                sh.Dispose();
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to CalculateActiveSheet {0}", e.Message));
                MIMICShared.Helper.LogError(e);
                return false;
            }
            return true;
        }

        public bool CalculateCurrentWorkbook()
        {
            try
            {
                // Uses the active workbook and recalculates every sheet in it through
                // CalculateWorkbook(Workbook); with no active workbook it does nothing and still
                // returns true.
                Workbook wb = this.XLApp.GetActiveWorkbook();
                if (wb != null)
                {
                    CalculateWorkbook(wb);
                    wb.Dispose();
                }
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to CalculateCurrentWorkbook {0}", e.Message));
                MIMICShared.Helper.LogError(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Recalculates each open workbook whose name matches, ignoring case under the current
        /// culture. Every enumerated workbook proxy is disposed, matched or not. The method returns
        /// true even when nothing matched; it returns false only for a null collection or an
        /// exception.
        /// </summary>
        public bool CalculateWorkbook(string workbook)
        {
            try
            {
                Workbooks wbs = this.XLApp.GetWorkbooks();
                if (wbs == null) return false;

                foreach (Workbook wb in wbs)
                {
                    if (wb.GetName().Equals(workbook, StringComparison.CurrentCultureIgnoreCase))
                    {
                        CalculateWorkbook(wb);
                    }
                    wb.Dispose();
                }
                wbs.Dispose();
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to CalculateWorkbook {0}, {1}", workbook, e.Message));
                MIMICShared.Helper.LogError(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same EnableCalculation toggle as CalculateActiveSheet on each worksheet in
        /// turn, releasing each sheet before moving to the next. It returns false only for a null
        /// workbook.
        /// </summary>
        private bool CalculateWorkbook(Workbook wb)
        {
            if (wb == null)
            {
                return false;
            }
            IEnumerator<Object> worksheets = wb.GetWorksheets().GetEnumerator();
            Worksheet sh = worksheets.GetNextWorksheet();
            while (sh != null)
            {
                sh.SetEnableCalculation(false);
                sh.SetEnableCalculation(true);
                sh.Calculate();
                sh.Dispose();
                sh = worksheets.GetNextWorksheet();
            }
            return true;
        }

        public bool IsManuallyMode()
        {
            // True only in manual mode; automatic and semi-automatic modes both give false.
            return (XlCalculation)this.XLApp.Calculation == XlCalculation.xlCalculationManual;
        }
        #endregion

        #region Range
        /// <summary>
        /// Row and column are zero-based, lengths are cell counts, and offsets shift the block.
        /// Example: row 4, column 0, rowLength 3, columnLength 1, no offsets gives the cells from
        /// row 5 to row 7 of column 1 (1-based). A length of 1 gives a single cell.
        /// </summary>
        private Range GetRange(Worksheet sheetObject, int row, int column, int rowLength, int columnLength, int rowOffSet, int columnOffSet)
        {
            Range firstCell = sheetObject.GetCell(row + 1 + rowOffSet, column + 1 + columnOffSet);
            Range secondCell = sheetObject.GetCell(row + rowLength + rowOffSet, column + columnLength + columnOffSet);
            return sheetObject.GetRange(firstCell, secondCell);
        }

        /// <summary>
        /// The caller owns wbs and must dispose it. The result is null when
        /// Helper.GetWorkBookByName finds no workbook, when the sheet is missing, or when an
        /// exception occurs, which callers treat as failure.
        /// </summary>
        private Range GetRangebyPosition(Position pos, int rowLength, int columnLength, int rowOffSet, int columnOffSet, Workbooks wbs)
        {
            Range retRange = null;
            try
            {
                Workbook wb = MIMICShared.Helper.GetWorkBookByName(pos.WorkBook, wbs);
                if (wb == null)
                {
                    return null;
                }
                Worksheet s = GetWorkSheetByName(pos.Sheet, wb);
                if (s == null)
                {
                    return null;
                }
                retRange = GetRange(s, pos.Row, pos.Column, rowLength, columnLength, rowOffSet, columnOffSet);
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to GETRangebyPosition {0}, {1}", pos.ToString(), e.Message));
                MIMICShared.Helper.LogError(e);
                return null;
            }
            return retRange;
        }

        /// <summary>
        /// Returns the first worksheet whose name matches exactly, including case, in enumeration
        /// order, or null if none matches.
        /// </summary>
        private Worksheet GetWorkSheetByName(string name, Workbook wb)
        {
            // we may have multiple sheets with the same name.
            IEnumerator<Object> worksheets = wb.GetWorksheets().GetEnumerator();
            Worksheet sheetCur = worksheets.GetNextWorksheet();
            while (sheetCur != null)
            {
                Worksheet candidate = sheetCur;
                if (candidate.GetName().Equals(name))
                {
                    return candidate;
                }
                sheetCur = worksheets.GetNextWorksheet();
            }
            return null;
        }

        /// <summary>
        /// Recalculates only the single cell at pos, using Dirty then Calculate. The Workbooks
        /// collection is disposed on every path.
        /// </summary>
        public bool CalculateRange(Position pos)
        {
            Workbooks wbs = this.XLApp.GetWorkbooks();
            Range retRange = GetRangebyPosition(pos, 1, 1, 0, 0, wbs);
            if (retRange == null)
            {
                wbs.Dispose();
                return false;
            }
            try
            {
                retRange.Dirty();
                retRange.Calculate();
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to CalculateRange {0}, {1}", pos.ToString(), e.Message));
                return false;
            }
            finally
            {
                wbs.Dispose();
            }
            return true;
        }
        #endregion

        #region Formula

        /// <summary>
        /// Calculate the Excel formula in RangeResult
        /// </summary>
        /// <param name="pos">Excel position</param>
        /// <returns>result, boolean</returns>
        public bool CalculateRangeEx(Position pos)
        {
            // Writing the position's own formula back into its cell makes Excel evaluate it again.
            // An empty formula returns false without touching the sheet.
            string formula = pos.formulaString;
            if (string.IsNullOrEmpty(formula))
            {
                return false;
            }
            return SetFormula(pos, formula);
        }

        #endregion

        #region Number Format
        private static string ReplaceWithExcelSetting(Range rg, int index, string setting)
        {
            // Reads Excel's Application.International setting for the given index; when the result
            // is not a string, the supplied default is kept.
            dynamic dynVal = MIMICShared.Helper.ExcelApp.International(index);
            if (dynVal is string)
            {
                setting = dynVal;
            }
            return setting;
        }

        public void ResetDateFormat()
        {
            // Emptying the caches makes the next format getter run InitDateFormat again.
            // LocaleInfo is flagged so that it also reloads its locale data.
            LocaleInfo.RefreshNeed = true;
            dateformatYear = "";
            dateformatYearMonth = "";
            dateformatYearMonthDay = "";
            dateTimeCharacters = "";
        }

        private void InitDateFormat(Range rg)
        {
            // Defaults that are used when Excel returns no local code. Month and minute both start
            // as "m".
            string yearString = "y";
            string monthString = "m";
            string dayString = "d";
            string hourString = "h";
            string minuteString = "m";
            string secondString = "s";
            string divString = "/";
            divString = ReplaceWithExcelSetting(rg, (int)XlApplicationInternational.xlDateSeparator, divString);
            yearString = ReplaceWithExcelSetting(rg, (int)XlApplicationInternational.xlYearCode, yearString);
            monthString = ReplaceWithExcelSetting(rg, (int)XlApplicationInternational.xlMonthCode, monthString);
            dayString = ReplaceWithExcelSetting(rg, (int)XlApplicationInternational.xlDayCode, dayString);
            hourString = ReplaceWithExcelSetting(rg, (int)XlApplicationInternational.xlHourCode, hourString);
            minuteString = ReplaceWithExcelSetting(rg, (int)XlApplicationInternational.xlMinuteCode, minuteString);
            secondString = ReplaceWithExcelSetting(rg, (int)XlApplicationInternational.xlSecondCode, secondString);
            // This set is built from Excel's local date and time codes, since it is checked against
            // local number formats. It is assigned before the pattern parsing below, so
            // GetDateTimeCharacters sees it as initialised even if that step throws.
            dateTimeCharacters = yearString + monthString + dayString + hourString + minuteString + secondString;
            // Example: a locale date of "yyyy/mm/dd" gives year "yyyy" from index 0 to 3 and month
            // "mm" from index 5 to 6. Because the year comes first, the year-month format becomes
            // "yyyy" + separator + "mm".
            dateformatYearMonthDay = LocaleInfo.getDateFormat().ToLower();
            int indexYear = dateformatYearMonthDay.IndexOf('y');
            int lastIndexYear = dateformatYearMonthDay.LastIndexOf('y');
            string year = dateformatYearMonthDay.Substring(indexYear, lastIndexYear - indexYear + 1);

            int indexMonth = dateformatYearMonthDay.IndexOf('m');
            int lastIndexMonth = dateformatYearMonthDay.LastIndexOf('m');
            string month = dateformatYearMonthDay.Substring(indexMonth, lastIndexMonth - indexMonth + 1);

            dateformatYear = year;
            // Keeps the locale's order of year and month. A day-first locale such as "dd/mm/yyyy"
            // has its month before its year, so it gets "mm/yyyy".
            if (indexYear > indexMonth)
            {
                dateformatYearMonth = month + divString + year;
            }
            else
            {
                dateformatYearMonth = year + divString + month;
            }
            // The pattern letters are then swapped for Excel's local codes, because these strings
            // are assigned to NumberFormatLocal.
            dateformatYear = dateformatYear.Replace("y", yearString);
            dateformatYearMonth = dateformatYearMonth.Replace("y", yearString);
            dateformatYearMonth = dateformatYearMonth.Replace("m", monthString);
            dateformatYearMonthDay = dateformatYearMonthDay.Replace("y", yearString);
            dateformatYearMonthDay = dateformatYearMonthDay.Replace("m", monthString);
            dateformatYearMonthDay = dateformatYearMonthDay.Replace("d", dayString);
            MIMICShared.Helper.LogDebug(string.Format("[InitDateFormat]: dateformatYearMonthDay={0}, dateformatYearMonth={1}, dateformatYear={2}",
                 dateformatYearMonthDay, dateformatYearMonth, dateformatYear));
        }

        /// <summary>
        /// Get excel date time characters
        /// </summary>
        /// <param name="rg"></param>
        /// <returns></returns>
        private string GetDateTimeCharacters(Range rg)
        {
            // The cache is filled on first use. The literal fallback is used only when the field
            // is still empty after InitDateFormat has run.
            if (dateTimeCharacters.CompareTo("") == 0)
            {
                InitDateFormat(rg);
            }
            if (dateTimeCharacters.CompareTo("") != 0)
            {
                return dateTimeCharacters;
            }
            return "yMdhms";
        }
        /// <summary>
        /// Returns the cached full local date format, building it on first use; "yyyy-MM-dd" is
        /// used only if it is still empty afterwards.
        /// </summary>
        private string GetDateFormatYMD(Range rg)
        {
            if (dateformatYearMonthDay.CompareTo("") == 0)
            {
                InitDateFormat(rg);
            }
            if (dateformatYearMonthDay.CompareTo("") != 0)
            {
                return dateformatYearMonthDay;
            }
            return "yyyy-MM-dd";
        }

        /// <summary>
        /// Same lazy pattern for the year-month format, falling back to "yyyy-MM".
        /// </summary>
        private string GetDateFormatYearMonth(Range rg)
        {
            if (dateformatYearMonth.CompareTo("") == 0)
            {
                InitDateFormat(rg);
            }
            if (dateformatYearMonth.CompareTo("") != 0)
            {
                return dateformatYearMonth;
            }
            return "yyyy-MM";
        }

        /// <summary>
        /// Same lazy pattern for the year-only format, falling back to "yyyy".
        /// </summary>
        private string GetDateFormatYear(Range rg)
        {
            if (dateformatYear.CompareTo("") == 0)
            {
                InitDateFormat(rg);
            }
            if (dateformatYear.CompareTo("") != 0)
            {
                return dateformatYear;
            }
            return "yyyy";
        }
        private bool IsDateTimeFormat(string format, Range rg)
        {
            //[$-409]dd-mmm-yy;@
            string f = format;
            // Removes every bracketed section, such as a locale tag or a colour, so that its
            // letters are not taken as date codes. A format that is only brackets reduces to ""
            // and counts as not a date.
            int indexLeftBracket = f.IndexOf('[');
            int indexRightBracket = f.IndexOf(']');
            while (-1 != indexLeftBracket && -1 != indexRightBracket)
            {
                f = f.Substring(0, indexLeftBracket) + f.Substring(indexRightBracket + 1);
                indexLeftBracket = f.IndexOf('[');
                indexRightBracket = f.IndexOf(']');
            }
            if (f.CompareTo("") == 0)
            {
                return false;
            }
            // The match is case-sensitive against the local codes. For example, "dd-mmm-yy;@"
            // contains d, m and y and counts as a date, while "0.00" has none of them.
            if (-1 == f.IndexOfAny(GetDateTimeCharacters(rg).ToCharArray()))
            {
                return false;
            }
            return true;
        }

        private static bool IsGeneralFormat(string format)
        {
            // True only when the format starts with a capital "G", such as "General"; an empty
            // format is false.
            if (format.CompareTo("") == 0)
            {
                return false;
            }
            if (0 == format.IndexOf("G"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Computes the local number format for one cell type and, when setFormat is true, writes
        /// it if it differs from the current one. The computed string is returned, or "" on a null
        /// range, on the symbol-font path or on an error. Exceptions are logged and do not
        /// propagate.
        /// </summary>
        private string SetFormat(Range rg, ExcelType type, String dt = null, bool setFormat = true)
        {
            string str = "";
            if (rg == null)
            {
                return str;
            }
            try
            {
                // Symbol cells only get the symbol font, and their number format is left alone.
                // The font change happens even when setFormat is false.
                if (ExcelType.SPECIAL_TYPE == type && !nonSymbolsText.Contains(dt))
                {
                    rg.Font.Name = "Pelvefen Symbols";
                    return str;
                }

                //format for intrinsic font to render "warning&footnote" and "Revision"
                if (rg?.Font?.Name != null && (string.Compare(rg.Font.Name.ToString(), "Pelvefen Symbols", true) == 0))
                    rg.Font.Name = "MORN Intrinsic";

                // oldFormat stays empty when NumberFormatLocal is null or is not a string.
                String oldFormat = String.Empty;
                if (rg.NumberFormatLocal != null)
                {
                    oldFormat = rg.NumberFormatLocal as string;
                    if (oldFormat == null)
                        oldFormat = String.Empty;
                }

                // Types that are not listed here leave str as "", so with setFormat true a
                // non-empty old format is overwritten with "".
                if (ExcelType.GENERAL_TYPE == type)
                {
                    str = "General";
                }
                else if (ExcelType.DATE_NORMAL == type)//2014/8/19  
                {
                    str = GetDateFormatYMD(rg);
                }
                else if (ExcelType.DATE_WITHOUT_DAY == type)
                {
                    str = GetDateFormatYearMonth(rg);//2014/8
                }
                else if (ExcelType.DATE_WITHOUT_MONTH == type)
                {
                    str = GetDateFormatYear(rg); //2014
                }
                else if (ExcelType.NUM_TYPE == type)
                {
                    // A number cell keeps a custom format the user already set. A date/time
                    // format, the General format or an empty format is replaced by the locale
                    // number format from LocaleInfo.
                    if (!string.IsNullOrEmpty(oldFormat) && !IsDateTimeFormat(oldFormat, rg) && !IsGeneralFormat(oldFormat))
                    {
                        str = oldFormat;
                    }
                    else
                    {
                        str = LocaleInfo.getNumberFormat();
                    }
                }
                // if set format is false, return str directly.
                if (!setFormat)
                {
                    // The batch caller collects formats and writes them all at once, so nothing is
                    // written here; only the font changes made above have already taken effect.
                    return str;
                }

                // The write is skipped when the format already matches ignoring case, which saves
                // a COM call.
                if (!oldFormat.Equals(str, StringComparison.InvariantCultureIgnoreCase))
                {
                    //set back to General format for Excel.Set(5)
                    if (str.CompareTo("General") == 0)
                    {
                        rg.SetNumberFormat(str, true);
                    }
                    else
                    {
                        rg.NumberFormatLocal = str;
                    }
                }
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to set format in {0}, {1}", rg.Address, e.StackTrace));
            }
            finally
            {
                // Releases the child proxies created under rg, such as Font, on every path.
                rg.DisposeChildInstances();
            }
            return str;
        }

        /// <summary>
        /// Cuts the result block into runs of equal display type, one column at a time, or one row
        /// at a time when alongWithRow is true, each run paired with its range. Example: a column
        /// with types NUM, NUM, TEXT gives a 2-row NUM range at offset 0 and a 1-row TEXT range at
        /// offset 2.
        /// </summary>
        private List<KeyValuePair<Range, ExcelType>> Split2Range(
            Position pos, RangeResult rr, bool alongWithRow, Workbooks wbs)
        {
            ExcelType[,] types = rr.getDiaplayType();
            int rows = rr.getRows();
            int columns = rr.getColumns();
            List<KeyValuePair<Range, ExcelType>> ranges = new List<KeyValuePair<Range, ExcelType>>();
            if (rows < 1 || columns < 1)
            {
                return ranges;
            }
            if (!alongWithRow)
            {
                for (int i = 0; i < columns; i++)
                {
                    //ExcelType
                    string firstType = types[0, i].ToString();
                    int firstTypePosition = 0;
                    for (int j = 0; j < rows; j++)
                    {
                        if (j == rows - 1)
                        {
                            // The last cell closes whatever run is open, so every cell ends up in
                            // exactly one range.
                            Range range = GetRangebyPosition(pos, j - firstTypePosition + 1, 1, firstTypePosition, i, wbs);
                            KeyValuePair<Range, ExcelType> t =
                                new KeyValuePair<Range, ExcelType>(range, (ExcelType)Enum.Parse(typeof(ExcelType), firstType));
                            ranges.Add(t);
                            break;
                        }
                        // The type changes between j and j+1, so the run from firstTypePosition to
                        // j is emitted and a new run starts at j+1.
                        string secondType = types[j + 1, i].ToString();
                        if (0 != firstType.CompareTo(secondType))
                        {
                            Range range = GetRangebyPosition(pos, j - firstTypePosition + 1, 1, firstTypePosition, i, wbs);
                            KeyValuePair<Range, ExcelType> t =
                                new KeyValuePair<Range, ExcelType>(range, (ExcelType)Enum.Parse(typeof(ExcelType), firstType));
                            ranges.Add(t);
                            firstType = secondType;
                            firstTypePosition = j + 1;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < rows; i++)
                {
                    //ExcelType
                    string firstType = types[i, 0].ToString();
                    int firstTypePosition = 0;
                    for (int j = 0; j < columns; j++)
                    {
                        if (j == columns - 1)
                        {
                            Range range = GetRangebyPosition(pos, 1, j - firstTypePosition + 1, i, firstTypePosition, wbs);
                            KeyValuePair<Range, ExcelType> t =
                                new KeyValuePair<Range, ExcelType>(range, (ExcelType)Enum.Parse(typeof(ExcelType), firstType));
                            ranges.Add(t);
                            break;
                        }
                        string secondType = types[i, j + 1].ToString();
                        if (0 != firstType.CompareTo(secondType))
                        {
                            Range range = GetRangebyPosition(pos, 1, j - firstTypePosition + 1, i, firstTypePosition, wbs);
                            KeyValuePair<Range, ExcelType> t =
                                new KeyValuePair<Range, ExcelType>(range, (ExcelType)Enum.Parse(typeof(ExcelType), firstType));
                            ranges.Add(t);
                            firstType = secondType;
                            firstTypePosition = j + 1;
                        }
                    }
                }
            }
            return ranges;
        }

        public void SetNumberFormat(Position pos, ExcelType type)
        {
            Workbooks wbs = this.XLApp.GetWorkbooks();
            // Formats only the single cell at pos.
            Range range = GetRangebyPosition(pos, 1, 1, 0, 0, wbs);
            SetFormat(range, type);
            wbs.Dispose();
        }
        /// <summary>
        /// Works out every cell's format with SetFormat in compute-only mode and then assigns the
        /// whole 2-D array to NumberFormatLocal in one COM call.
        /// </summary>
        public bool SetNumberFormat(Position pos, RangeResult rr, bool alongWithRow)
        {
            ExcelType[,] types = rr.getDiaplayType();
            string[,] dt = rr.getDiaplayContent();
            int rows = rr.getRows();
            int columns = rr.getColumns();
            Workbooks wbs = this.XLApp.GetWorkbooks();
            Range rg = GetRangebyPosition(pos, rows, columns, 0, 0, wbs);
            if (rg == null)
            {
                wbs.Dispose();
                return false;
            }
            String newFormat = "";
            try
            {
                object[,] valuesObjArray = new object[rows, columns];
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < columns; c++)
                    {
                        // The range indexer is 1-based and relative to rg, hence r+1 and c+1.
                        string format = SetFormat(rg[r + 1, c + 1], types[r, c], dt[r, c], false);
                        // "General" is stored as "" in the array.
                        if (StringUtil.equalsIgnoreCase(format, "General"))
                            format = "";
                        valuesObjArray[r, c] = format;
                        // A short prefix of the concatenated formats is kept only for the failure
                        // log. Appending stops once the text reaches 50 characters, so it can run
                        // past that by one format.
                        if (newFormat.Length < 50)
                        {
                            newFormat += format;
                        }
                    }
                }
                rg.NumberFormatLocal = valuesObjArray; //set multiple format to change NumberFormatLocal performance
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogInfo(String.Format("Fail to set NumberFormat in {0}, Error:{1}. \noldFormat: {2}, newFormat: {3}",
                    pos.Hash, e.Message, rg.NumberFormatLocal, newFormat));
                return false;
            }
            finally
            {
                wbs.Dispose();
            }
            return true;
        }
        #endregion

        #region Color
        private static void TransformColor(int colorIn, ref ColorStyleType color, ref bool isFontStyleItalic)
        {
            // The low three bits give the colour: 0 means none, 1 gray font, 2 yellow fill, and
            // anything else none. The next four bits equal to 1 mean italic. Example: 9 gives GRAY
            // and italic, 10 gives YELLOW and italic, and 2 gives YELLOW only.
            int colorInNormalized = colorIn % 8;
            color = ColorStyleType.COLORLESS;
            switch (colorInNormalized)
            {
                case 0:
                    color = ColorStyleType.COLORLESS;
                    break;
                case 1:
                    color = ColorStyleType.GRAY;
                    break;
                case 2:
                    color = ColorStyleType.YELLOW;
                    break;
                default:
                    color = ColorStyleType.COLORLESS;
                    break;
            }
            int colorOut = colorIn / 8;
            isFontStyleItalic = ((colorOut % 16) == 1);
        }
        /// <summary>
        /// Italic is always removed. Fill and font colour are reset to no fill and black only when
        /// clearColor is true.
        /// </summary>
        private void RemoveColor(Range rg, bool clearColor)
        {
            if (rg == null)
            {
                return;
            }
            try
            {
                if (clearColor)
                {
                    rg.Interior.ColorIndex = 0;
                    rg.SetFontColor(Color.Black);
                }
                rg.Font.Italic = false;
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to RemoveColor in {0}, {1}", rg.Address, e.StackTrace));
            }
            finally
            {
                rg.DisposeChildInstances();
            }
        }
        /// <summary>
        /// Yellow sets the cell fill and gray sets the font colour, so the two never combine;
        /// italic is applied on its own.
        /// </summary>
        private void SetColor(Range rg, ColorStyleType color, bool isFontStyleItalic)
        {
            if (rg == null)
            {
                return;
            }
            try
            {
                if (color == ColorStyleType.YELLOW)
                {
                    rg.SetInteriorColor(Color.Yellow);
                }
                else if (color == ColorStyleType.GRAY)
                {
                    rg.SetFontColor(Color.DarkGray);
                }
                if (isFontStyleItalic)
                {
                    //It is will call set_Font_ which will be slow
                    rg.Font.Italic = true;
                }
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to SetColor in {0}, {1}", rg.Address, e.StackTrace));
            }
            finally
            {
                rg.DisposeChildInstances();
            }
        }

        /// <summary>
        /// Set Color
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rr"></param>
        /// <returns></returns>
        public bool SetColor(Position pos, RangeResult rr, bool clearPriorColor)
        {
            // Applies the display colours and italics of a result block whose top-left cell is at
            // pos.
            int[,] disColors = rr.getDisplayColor();
            int rows = rr.getRows();
            int columns = rr.getColumns();
            Workbooks wbs = this.XLApp.GetWorkbooks();
            Range rg = GetRangebyPosition(pos, rows, columns, 0, 0, wbs);
            if (rg == null)
            {
                wbs.Dispose();
                return false;
            }
            try
            {
                // The whole block is reset first, so cells that are now colourless lose any old
                // italic, and their colours too when clearPriorColor is true.
                RemoveColor(rg, clearPriorColor);
                //Only the excel function type has the possibility to set font style.
                //So, no font styles for data function and other kind.
                if (!rr.hasFontStyleType())
                {
                    return true;
                }
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < columns; c++)
                    {
                        ColorStyleType color = ColorStyleType.COLORLESS;
                        bool isFontStyleItalic = false;
                        TransformColor(disColors[r, c], ref color, ref isFontStyleItalic);
                        // Only cells that need a colour or italic cost a range lookup, because
                        // each one is fetched as a separate 1x1 range.
                        if (0 != (int)color || isFontStyleItalic)
                        {
                            Range xlRange = GetRangebyPosition(pos, 1, 1, r, c, wbs);
                            if (xlRange == null)
                            {
                                // A missing cell range stops the loop and returns false, leaving
                                // the cells styled so far as they are.
                                return false;
                            }
                            SetColor(xlRange, color, isFontStyleItalic);
                            xlRange.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to set color in {0}, {1}", pos.Hash, e.Message));
                return false;
            }
            finally
            {
                wbs.Dispose();
            }
            return true;
        }
        #endregion

        #region Comment
        /// <summary>
        /// Add cell comment to Excel
        /// </summary>
        /// <param name="pos"></param> Target positon
        /// <param name="comment"></param> the cell comment
        /// <returns>result, boolean</returns>
        public bool AddComment(Position pos, String comment)
        {
            Workbooks wbs = this.XLApp.GetWorkbooks();
            Range rg = GetRangebyPosition(pos, 1, 1, 0, 0, wbs);
            if (rg == null)
            {
                wbs.Dispose();
                return false;
            }
            try
            {
                // Any existing comment is removed first, so an empty or null comment just clears
                // the cell's comment.
                if (rg.Comment != null)
                {
                    rg.ClearCommentsFromRange();
                }
                if (!String.IsNullOrEmpty(comment))
                {
                    rg.AddCommentToRange(comment, false, false);
                }
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(
                    string.Format("Fail to add Comment in {0}, {1}", pos.ToString(), e.Message));
                return false;
            }
            finally
            {
                wbs.Dispose();
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Describes a 1x1 block at the formula's own cell. ClearRangeData uses it when no stored
        /// range is known.
        /// </summary>
        private ExcelRangeInfo GetFormulaOwnPositionRangeInfo(Position pos) {

            ExcelRangeInfo rangeInfo = new ExcelRangeInfo();
            rangeInfo.Sheet = pos.Sheet;
            rangeInfo.Row = pos.Row;
            rangeInfo.Column = pos.Column;
            rangeInfo.RowLength = 1;
            rangeInfo.ColumnLength = 1;
            return rangeInfo;
        }
        public void ClearRangeData(Position pos, bool clearFormula = false)
        {
            // Looks up the stored result range for this formula by its hash and workbook. With
            // clearFormula set and nothing stored, only the formula cell is cleared; without
            // clearFormula and nothing stored, nothing is cleared.
            ExcelRangeInfo rangeInfo = ExcelRangeInfoPack.getRangeInfo(pos.Hash, pos.WorkBook, true);
            if(clearFormula && rangeInfo == null)
            {
                rangeInfo = GetFormulaOwnPositionRangeInfo(pos);
            }
            if (rangeInfo != null)
            {
                ClearRange(pos, rangeInfo, clearFormula);
            }
        }

        public void ClearRange(Position pos, ExcelRangeInfo rangeInfo, bool clearFormula = false)
        {
            // With clearFormula the whole block is cleared, including the formula cell at its
            // top-left. Otherwise every cell except that one is cleared, as two rectangles.
            // Example: a 3x4 block clears 1x3 to the right of the formula and then the 2x4 below
            // it, which is 11 of the 12 cells.
            if(clearFormula)
            {
                ClearRange(pos, rangeInfo.RowLength, rangeInfo.ColumnLength, rangeInfo.IsMSECON);
            }
            else
            {
                if(rangeInfo.ColumnLength > 1)
                {
                    Position posForColumn = (Position)pos.Clone();
                    posForColumn.Column += 1;
                    ClearRange(posForColumn, 1, rangeInfo.ColumnLength - 1, rangeInfo.IsMSECON);
                }
                if (rangeInfo.RowLength > 1)
                {
                    Position posForRow = (Position)pos.Clone();
                    posForRow.Row += 1;
                    ClearRange(posForRow, rangeInfo.RowLength - 1, rangeInfo.ColumnLength, rangeInfo.IsMSECON);
                }
            }
        }

        /// <summary>
        /// Fill and font colour are reset only for isMSEcon blocks, but italic is always removed
        /// before the contents are cleared. It returns false when the range cannot be resolved or
        /// clearing throws.
        /// </summary>
        private bool ClearRange(Position pos, int rowLength, int columnLength, bool isMSEcon)
        {
            Workbooks wbs = this.XLApp.GetWorkbooks();
            Range rg = GetRangebyPosition(pos, rowLength, columnLength, 0, 0, wbs);
            if (rg == null)
            {
                wbs.Dispose();
                return false;
            }
            try
            {
                RemoveColor(rg, isMSEcon);
                rg.ClearContentsFromRange();
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to clear range in {0}, {1}", pos.ToString(), e.Message));
                return false;
            }
            finally
            {
                wbs.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Set content to Excel
        /// </summary>
        /// <param name="pos"> Excel position</param>
        /// <param name="rr">  Java RangeResult</param>
        /// <returns>result, boolean</returns>
        public bool SetValue(Position pos, RangeResult rr)
        {
            // Writes a whole result block in one SetValue call, starting at pos. The sizes come
            // from rr, so the display arrays must have at least rows x columns entries.
            ExcelType[,] type = rr.getDiaplayType();
            string[,] dt = rr.getDiaplayContent();
            int rows = rr.getRows();
            int columns = rr.getColumns();
            Workbooks wbs = this.XLApp.GetWorkbooks();
            Range rg = GetRangebyPosition(pos, rows, columns, 0, 0, wbs);
            if (rg == null)
            {
                wbs.Dispose();
                return false;
            }
            try
            {
                object[,] valuesObjArray = handleSpecialValue(type, dt, rows, columns);
                //Set content to Excel
                rg.SetValue(valuesObjArray);
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to set content in {0}, {1}", pos.Hash, e.Message));
                return false;
            }
            finally
            {
                wbs.Dispose();
            }
            return true;
        }
        /// <summary>
        /// Builds the value array for SetValue. Null entries stay null, so those cells are left
        /// empty.
        /// </summary>
        private object[,] handleSpecialValue(ExcelType[,] type, string[,] dt, int rows, int columns)
        {
            object[,] valuesObjArray = new object[rows, columns];
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    if (dt[r, c] != null)
                    {
                        // The type is compared by its enum name rather than by value.
                        if (0 == type[r, c].ToString().CompareTo("TEXT_TYPE"))
                        {
                            // Handle special values such as "-N/A" and "-",etc.  
                            if (dt[r, c].Equals("-N/A") || dt[r, c].Equals("-")
                                || dt[r, c].Equals(" ") || dt[r, c].Equals(""))
                            {
                                valuesObjArray[r, c] = dt[r, c];
                            }
                            else
                            {
                                // A leading apostrophe makes Excel store the text as text, so
                                // something like "00123" is not turned into a number. The listed
                                // placeholder values are written unchanged.
                                valuesObjArray[r, c] = "\'" + dt[r, c];
                            }
                        }
                        else
                        {
                            valuesObjArray[r, c] = dt[r, c];
                        }
                    }
                }
            }
            return valuesObjArray;
        }

        private Worksheet CreateSheet(string sheetName)
        {
            Worksheet NewSheet = null;
            try
            {
                // A new worksheet is added before the name is chosen, so its default name is among
                // those RenameSheet checks. If renaming throws, the sheet keeps its default name
                // and is still returned; the result is null only when adding failed.
                NewSheet = this.XLApp.GetWorksheets().AddWorksheet();

                // For ensure backend will not replace the generated report such as "Sheet1", "Sheet2", "Sheet3".
                string name = RenameSheet(sheetName);
                NewSheet.SetName(name);
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to renameSheet {0}", e.Message));
                MIMICShared.Helper.LogError(e);
            }
            return NewSheet;
        }

        private bool SetFormulaA1(Worksheet workSheet, string formula)
        {
            if (workSheet == null)
            {
                return false;
            }
            try
            {
                // Both corner cells are A1, so the formula goes into that single cell.
                Range firstCell = workSheet.GetCell(1, 1);
                Range secondCell = workSheet.GetCell(1, 1);
                Range targetRange = workSheet.GetRange(firstCell, secondCell);
                targetRange.SetFormula(formula);
                targetRange.Dispose();
                return true;
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to SetFormula {0}", e.Message));
                MIMICShared.Helper.LogError(e);
            }
            return false;
        }

        public bool SetHoldingFormula(string sheetName, String formula)
        {
            // Creates a uniquely named sheet, writes the formula into A1 and releases the sheet.
            // The result reports only whether the formula was written.
            Worksheet newSheet = CreateSheet(sheetName);
            bool result = SetFormulaA1(newSheet, formula);
            if (newSheet != null)
            {
                newSheet.Dispose();
                newSheet = null;
            }
            return result;
        }

        public string CreateSheetAndFillContents(string sheetName, List<KeyValuePair<string, string>> values)
        {
            // A blank or whitespace name is returned unchanged and no sheet is created.
            if (string.IsNullOrWhiteSpace(sheetName))
            {
                return sheetName;
            }

            Worksheet newSheet = CreateSheet(sheetName);
            // Only the keys are written, as headers across row 1. On success the sheet's actual
            // name is returned, which may carry a "-n" suffix from RenameSheet; on failure "" is
            // returned.
            if (SetValueA1(newSheet, values.Select(o => o.Key).ToList()))
            {
                return newSheet.Name;
            }
            if (newSheet != null)
            {
                newSheet.Dispose();
                newSheet = null;
            }
            return "";
        }

        public void FillInUploadData(string sheetName, List<KeyValuePair<string, string>> values)
        {
            // Acts only on sheets whose name starts with "Data Upload". The sample data is written
            // first because FillInUploadHelp places its box after the used columns, which then
            // include the sample columns.
            if (string.IsNullOrWhiteSpace(sheetName) || !sheetName.StartsWith("Data Upload"))
                return;

            FillInUploadSample(sheetName, values);

            FillInUploadHelp(sheetName);
        }

        private void FillInUploadSample(string sheetName, List<KeyValuePair<string, string>> values)
        {
            // Looks the sheet up by exact name in the active workbook and writes each header's
            // sample column in list order, from column A onward.
            Worksheet sheet = GetWorkSheetByName(sheetName, this.XLApp.ActiveWorkbook);
            if (sheet == null)
            {
                return;
            }
            try
            {
                int startCol = 0;
                DateTime todayDateTime = DateTime.Today;
                // The first day of the current month; DeliveryStart and DeliveryEnd rows count
                // forward from it.
                DateTime baseDateTime = new DateTime(todayDateTime.Year, todayDateTime.Month, 1);
                foreach (KeyValuePair<string, string> cell in values)
                {
                    if (StringUtil.equalsIgnoreCase(cell.Key, "Date") || StringUtil.equalsIgnoreCase(cell.Key, "DeliveryStart") || StringUtil.equalsIgnoreCase(cell.Key, "DeliveryEnd"))
                    {
                        DateTime[,] dateData = new DateTime[SAMPLE_DATA_ROW_COUNT, 1];
                        // Length of an [8,1] array is 8, so this visits each sample row. Date rows
                        // hold today; DeliveryStart row r holds the first day of month r from now;
                        // DeliveryEnd row r holds the day before the first of month r+1, which is
                        // the last day of month r.
                        for (int r = 0; r < dateData.Length; r++)
                        {
                            if (StringUtil.equalsIgnoreCase(cell.Key, "Date"))
                                dateData[r, 0] = todayDateTime;
                            else if (StringUtil.equalsIgnoreCase(cell.Key, "DeliveryStart"))
                                dateData[r, 0] = baseDateTime.AddMonths(r);
                            else if (StringUtil.equalsIgnoreCase(cell.Key, "DeliveryEnd"))
                                dateData[r, 0] = baseDateTime.AddMonths(r + 1).AddDays(-1);
                        }
                        // Zero-based row 1 plus one gives sheet rows 2 to 9, directly under the
                        // header in row 1.
                        Range dateCells = GetRange(sheet, 1, startCol, SAMPLE_DATA_ROW_COUNT, 1, 0, 0);
                        dateCells.Value2 = dateData;
                        dateCells.SetNumberFormat(AddinConstants.CURRENT_CULTURE_DATE_FORMAT, false);
                        dateCells.Dispose();
                    }
                    else if (cell.Value.ToLower().Contains("number"))
                    {
                        double[,] numData = new double[SAMPLE_DATA_ROW_COUNT, 1];
                        // The samples step by 0.1: 2.5, 2.6 and so on up to 3.2 for the eight
                        // rows.
                        numData[0, 0] = 2.5d;
                        for (int r = 1; r < numData.Length; r++)
                        {
                            numData[r, 0] = numData[r - 1, 0] + 0.1d;
                        }
                        Range numberCells = GetRange(sheet, 1, startCol, SAMPLE_DATA_ROW_COUNT, 1, 0, 0);
                        numberCells.SetNumberFormat("General", true);
                        numberCells.Value2 = numData;
                        numberCells.Dispose();
                    }
                    else
                    {
                        // Each text sample is the header followed by "1", repeated on every row.
                        object[,] textData = new object[SAMPLE_DATA_ROW_COUNT, 1];
                        for (int r = 0; r < textData.Length; r++)
                        {
                            textData[r, 0] = cell.Key + "1";
                        }
                        Range textCells = GetRange(sheet, 1, startCol, SAMPLE_DATA_ROW_COUNT, 1, 0, 0);
                        textCells.SetNumberFormat("General", true);
                        textCells.Value2 = textData;
                        textCells.Dispose();
                    }
                    startCol++;
                }
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to FillInUploadSample {0}", e.Message));
                MIMICShared.Helper.LogError(e);
            }
            finally
            {
                sheet.Dispose();
            }
        }

        /// <summary>
        /// Draws the help box on the named sheet of the active workbook, to the right of whatever
        /// the sheet already uses.
        /// </summary>
        private void FillInUploadHelp(string sheetName)
        {
            Worksheet sheet = GetWorkSheetByName(sheetName, this.XLApp.ActiveWorkbook);
            if (sheet == null)
            {
                return;
            }
            // Zero-based, so two blank columns are left. Example: headers in A to E give a used
            // width of 5 and startCol 7, which is column H.
            int startCol = sheet.UsedRange.Columns.Count + 2;
            // The header goes in sheet row 3, row 4 stays blank, and the lines go in rows 5 to 7.
            // The bordered box covers rows 3 to 8 at width 50.
            Range helpHeader = GetRange(sheet, 2, startCol, 1, 1, 0, 0);
            Range firstHelpLine = GetRange(sheet, 4, startCol, 1, 1, 0, 0);
            Range secondHelpLine = GetRange(sheet, 5, startCol, 1, 1, 0, 0);
            Range thirdHelpLine = GetRange(sheet, 6, startCol, 1, 1, 0, 0);
            Range helpFieldRange = GetRange(sheet, 2, startCol, 6, 1, 0, 0);
            if (helpFieldRange == null)
                return;
            try
            {
                helpHeader.Value2 = UPLOAD_HELP_HEADER;
                helpHeader.Font.Underline = true;
                firstHelpLine.Value2 = UPLOAD_HELP_LINE_1;
                secondHelpLine.Value2 = UPLOAD_HELP_LINE_2;
                thirdHelpLine.Value2 = UPLOAD_HELP_LINE_3;
                helpFieldRange.ColumnWidth = 50;
                helpFieldRange.Borders[XlBordersIndex.xlEdgeBottom].LineStyle = XlLineStyle.xlContinuous;
                helpFieldRange.Borders[XlBordersIndex.xlEdgeLeft].LineStyle = XlLineStyle.xlContinuous;
                helpFieldRange.Borders[XlBordersIndex.xlEdgeRight].LineStyle = XlLineStyle.xlContinuous;
                helpFieldRange.Borders[XlBordersIndex.xlEdgeTop].LineStyle = XlLineStyle.xlContinuous;
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to SetUploadHelp {0}", e.Message));
                MIMICShared.Helper.LogError(e);
            }
            finally
            {
                helpHeader.Dispose();
                firstHelpLine.Dispose();
                secondHelpLine.Dispose();
                thirdHelpLine.Dispose();
                helpFieldRange.Dispose();
                sheet.Dispose();
            }
        }

        // using A1 to set values.
        private bool SetValueA1(Worksheet workSheet, List<string> values)
        {
            // A null sheet or an empty list returns false without writing.
            if (workSheet == null || values == null || values.Count <= 0)
            {
                return false;
            }
            try
            {
                Range firstCell = workSheet.GetCell(1, 1);
                Range secondCell = workSheet.GetCell(1, values.Count);
                Range targetRange = workSheet.GetRange(firstCell, secondCell);

                // A one-dimensional array assigned to a one-row range fills it left to right, so
                // key i lands in column i+1.
                targetRange.Value2 = values.ToArray();

                targetRange.Dispose();
                return true;
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to SetValueA1 {0}", e.Message));
                MIMICShared.Helper.LogError(e);
            }
            return false;
        }

        /// <summary>
        /// Set formula to Excel
        /// </summary>
        /// <param name="pos">Excel position</param>
        /// <param name="formula">Excel formula to be set</param>
        /// <returns>result, boolean</returns>
        public bool SetFormula(Position pos, string formula)
        {
            // Writes the formula into the single cell at pos.
            Workbooks wbs = this.XLApp.GetWorkbooks();
            Range rg = GetRangebyPosition(pos, 1, 1, 0, 0, wbs);
            if (rg == null)
            {
                wbs.Dispose();
                return false;
            }
            try
            {
                rg.SetFormula(formula);
            }
            catch(COMException e)
            {
                // A COM failure records the formula's hash in ProcessingReferenceFormulas, is
                // logged at debug level, and still returns true. Only other exceptions return
                // false.
                FormulaData.ProcessingReferenceFormulas.addFormula(pos.Hash);
                MIMICShared.Helper.LogDebug(string.Format("Fail to setformula1 pos:{0}\nException:{1}", rg.Address, e.Message));
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(string.Format("Fail to set formula in {0} # {1}, {2}", rg.Address, formula, e.Message));
                MIMICShared.Helper.LogError(e);
                return false;
            }
            finally
            {
                wbs.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Get Excel formula of the target position
        /// </summary>
        /// <param name="pos">Excel position</param>
        /// <returns>Excel formula</returns>
        public string GetFormula(Position pos)
        {
            // Returns "" when the cell cannot be resolved or reading fails.
            Workbooks wbs = this.XLApp.GetWorkbooks();
            string formula = "";
            Range rg = GetRangebyPosition(pos, 1, 1, 0, 0, wbs);
            if (rg == null)
            {
                wbs.Dispose();
                return "";
            }
            try
            {
                formula = rg.GetFormula() as string;
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogDebug(string.Format("Fail to get formula in {0} , {1}", pos.ToString(), e.Message));
                return "";
            }
            finally
            {
                wbs.Dispose();
            }
            return formula;
        }

        /// <summary>
        /// Turns an A1 reference into zero-based row and column. Only uppercase letters count as
        /// column letters, read in base 26. Example: "B12" gives column 2 and row 12, then 1 and
        /// 11; "AA3" gives column 27 and row 3, then 26 and 2. Lowercase letters or a missing
        /// number make TryParse fail, giving false.
        /// </summary>
        private static bool GetRangeStyleA1(string cell, ref int row, ref int column)
        {
            column = 0;
            row = 0;
            string number = "";
            for (int n = 0; n < cell.Length; n++)
            {
                int diff = (cell[n] - 'A') + 1;
                if (diff >= 1 && diff <= 27)
                {
                    column *= 26;
                    column += diff;
                }
                else
                {
                    number = cell.Substring(n);
                    break;
                }
            }
            if (!int.TryParse(number, out row))
            {
                return false;
            }
            // Both values become zero-based, to match GetRange.
            column--;
            row--;
            return true;
        }


        /// <summary>
        /// A single cell at zero-based row and column, or null if building the range throws.
        /// </summary>
        private Range GetCurrentRangePosition(Worksheet sheet, int row, int column)
        {
            try
            {
                return GetRange(sheet, row, column, 1, 1, 0, 0);
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogDebug(string.Format("Fail to get content in {0}, {1}, {2}", row, column, e.Message));
                return null;
            }
        }

        /// <summary>
        /// Reads a cell's value as text from the active sheet; on any exception it logs at debug
        /// level and returns "".
        /// </summary>
        private string GetValue(int row, int column)
        {
            string value = String.Empty;
            try
            {
                Worksheet sheetObject = this.XLApp.GetActiveSheet();
                if (sheetObject == null)
                {
                    return value;
                }
                Range rg = GetCurrentRangePosition(sheetObject, row, column);
                if (rg != null)
                {
                    value = (rg.GetValue()).ToString();
                }
                sheetObject.Dispose();
                return value;
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogDebug(string.Format("Fail to get value in {0}, {1}, {2}", row, column, e.Message));
            }
            return value;
        }

        /// <summary>
        /// Same as GetValue(int, int) but returns the cell's formula text.
        /// </summary>
        private string GetFormula(int row, int column)
        {
            string formula = String.Empty;
            try
            {
                Worksheet sheetObject = this.XLApp.GetActiveSheet();
                if (sheetObject == null)
                {
                    return formula;
                }
                Range rg = GetCurrentRangePosition(sheetObject, row, column);
                if (rg != null)
                {
                    formula = (rg.GetFormula()).ToString();
                }
                sheetObject.Dispose();
                return formula;
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogDebug(string.Format("Fail to get Formula in {0}, {1}, {2}", row, column, e.Message));
            }
            return formula;
        }

        /// <summary>
        /// Only ASCII digits and letters count. Convert cuts the reference at the first character
        /// outside this set.
        /// </summary>
        private bool IsNumberOrAlphabet(char input)
        {
            //0-9
            if (input >= '0' && input <= '9')
            {
                return true;
            }
            //a-z, A-Z
            if ((input >= 'a' && input <= 'z') || (input >= 'A' && input <= 'Z'))
            {
                return true;
            }
            return false;
        }

        // Pre-processing target, remove "$" and split by "!".
        // As well as case "Sheet1!D1:D10d", we should ignore from "d".
        public bool Convert(string input, ref int row, ref int column)
        {
            input = input.Replace("$", "");
            // "Sheet1!D1" splits into two parts and the cell part is kept. A bare "D1" is used as
            // it is, and more than one "!" gives false.
            string[] splitByTag = input.Split(new char[] { '!' }, StringSplitOptions.RemoveEmptyEntries);

            if (splitByTag.Length == 2) { 
                input = splitByTag[1];
            }
            else if (splitByTag.Length > 2)
            {
                return false;
            }

            int index = 0;
            bool needNormalized = false;
            // Cuts the reference at the first character that is not a letter or digit. Example:
            // "$D$1:D10" becomes "D1:D10" and then "D1", which gives row 0, column 3.
            for (index = 0; index < input.Length; index++)
            {
                if (!IsNumberOrAlphabet(input[index]))
                {
                    needNormalized = true;
                    break;
                }
            }
            if (needNormalized)
            {
                input = input.Substring(0, index);
            }
            row = 0;
            column = 0;
            if (!GetRangeStyleA1(input, ref row, ref column))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the input through Helper.GetValueFromStringOrExcel against the current
        /// selection, active workbook and worksheets. Any exception gives "".
        /// </summary>
        public string GetValue(string input, bool isDate)
        {
            string value = "";
            try
            {
                Range mRange = this.XLApp.GetSelection();
                Workbook wBook = this.XLApp.GetActiveWorkbook();
                Sheets sheets = this.XLApp.GetWorksheets();
                value = MIMICShared.Helper.GetValueFromStringOrExcel(input, mRange, wBook, sheets, false, false);
                // Given the negation, the date conversion below runs only when isDate is set and
                // StringUtil.IsNumeric accepts the value.
                bool isNumberValue = !StringUtil.IsNumeric(value);
                if (isDate && !isNumberValue)
                {
                    DateTime dt;
                    double d;
                    // The text is tried as a date first, then as an OLE Automation serial number.
                    // If both fail, dt keeps its default DateTime value.
                    if (!DateTime.TryParse(value, out dt))
                    {
                        if (double.TryParse(value, out d))
                        {
                            dt = DateTime.FromOADate(d);
                        }
                    }
                    value = EPIDateUtil.getLocalDate(dt);
                }
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogDebug(string.Format("Fail to get value in refence: {0},\n{1}", input, e.Message));
                value = "";
            }
            return value;
        }

        /// <summary>
        /// Converts an A1 reference, optionally with a sheet prefix, to zero-based coordinates and
        /// reads the formula there. The sheet part is dropped, so the active sheet is always read.
        /// </summary>
        public string GetFormula(string input)
        {
            int row = 0, column = 0;
            if (!Convert(input, ref row, ref column))
            {
                return "";
            }
            return GetFormula(row, column);
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            // Only drops the Application reference. GetInstance returns this same object, which
            // then has no application until XLApp is set again.
            this.XLApp = null;
        }
        #endregion
    }
}
