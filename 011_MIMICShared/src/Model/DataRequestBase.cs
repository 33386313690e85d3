using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows;
using System.Reflection.Emit;
using NetOffice.OfficeApi;
using Excel = NetOffice.ExcelApi;
using Unity;
using System.Windows.Interop;
using MIMICShared.ViewModel;
using MIMICShared.Services;
using Utilities.Logging;
using Utilities;
using System.Windows.Threading;
using NetOffice;


namespace MIMICShared.Model
{
    /// <summary>
    /// Common base for Range/CurveRatio S&R classes
    /// </summary>
    public class DataRequestBase : IDataRequest, IOutputOffset
    {
        public static string GetMIMSeriesRegex = Utilities.AddinConstants.LIMSR + @"\((.*)\)";
        public static string GetCurveSurfacesRegex = Utilities.AddinConstants.LIMCS + @"\((.*)\)";
        public static string GetBELDALORQueryRegex = Utilities.AddinConstants.LIMQR + @"\((.*)\)";
        public static string GetLIMFXRegex = Utilities.AddinConstants.LIMFX + @"\((.*)\)";
        public static string GetMORNGETQUOTERegex = Utilities.AddinConstants.MORNGETQUOTE + @"\((.*)\)";

        protected static string xmimqueryAttr = "Xvar";
        protected static char[] commaseperator = new char[] { ',' };
        protected static char[] equalsseperator = new char[] { '=' };
        protected IUnityContainer UnityContainer { get; set; }
        /// <summary>
        /// Set from Excel - the actual formula from the cell / copied in the worksheet
        /// </summary>
        public bool ClearSheet { get; set; }
        /// <summary>
        /// used by Currency and Stacked S &R. if they are the same string, clear sheet
        /// </summary>
        public string ClearSheetCellStr { get; set; }
        public bool ClearSheetCellSpecified { get; set; }

        protected Excel.Application xlApp { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowLetStmt { get; set; }
        /// <summary>
        /// If the optional numOfPointsselected returned from Excel, it is true
        /// if it is false, DataRequestDlg will be shown
        /// </summary>
        public bool OffsetSpecified { get; set; }
        /// <summary>
        /// Current use case - S & R creation during header discovery
        /// If value is specified, output will be relative to Formula cell which issues metadata refresh
        /// </summary>
        public int OutputOffCol { get; set; }
        /// <summary>
        /// Current use case - S & R creation during header discovery
        /// If value is specified, output will be relative to Formula cell which issues metadata refresh
        /// </summary>
        public int OutputOffRow { get; set; }
        protected Action<Int32> metacompleteCallBack { get; set; }

        protected Excel.Range formulaCell;
        protected ExcelFormulaCell excelFormulaCell;

        public Excel.Range FormulaCell
        {
            get
            {
                return formulaCell;
            }
        }
        public Excel.Worksheet CurrentSheet { get; set; }
        public Excel.Sheets Worksheets { get; set; }
        public Excel.Workbook Workbook { get; set; }

        public string SheetName { get; set; }
        public string CellAddress { get; set; }
        public bool IsRefreshFormula { get; set; }
        public bool IsRefreshClicked { get; set; }
        public string OriginalFormulaString { get; set; }

        public string EffectiveFormulaString { get { return excelFormulaCell != null ? excelFormulaCell.EffectiveFormula : String.Empty; } }

        public Utilities.AddinConstants.Functions WhatFunction
        {
            get { return excelFormulaCell != null ? excelFormulaCell.WhatFunction : Utilities.AddinConstants.Functions.INVALIDEXCELFORMULA; }
        }
        public bool IsLIMCSFormula { get { return excelFormulaCell.IsLIMCSFormula; } }
        public bool IsLIMSRFormula { get { return excelFormulaCell.IsLIMSRFormula; } }
        public bool IsLIMQRFormula { get { return excelFormulaCell.IsLIMQRFormula; } }
        public bool IsLIMFXFormula { get { return excelFormulaCell.IsLIMFXFormula; } }
        public bool IsBELDALORPathFormula { get { return excelFormulaCell.IsBELDALORPathFunction; } }

        public int Precision = Utilities.AddinConstants.DEFAULT_PRECISION;

        protected string errorMessage = String.Empty;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        public DataRequestBase() { }

        public DataRequestBase(IUnityContainer container, Excel.Application app, ExcelFormulaCell formulaCell)
        {
            init(container, app, formulaCell);
        }

        protected void init(IUnityContainer container, Excel.Application app, ExcelFormulaCell excelformulacell)
        {
            xlApp = app;
            UnityContainer = container;

            formulaCell = excelformulacell.Rng;
            IsRefreshClicked = false;
            if (formulaCell == null)
            {
                throw new ArgumentException("Did not find Commodity formula");
            }
            CurrentSheet = formulaCell.GetWorksheet();
            excelFormulaCell = excelformulacell;
            OriginalFormulaString = excelFormulaCell.OriginalFormula;
            SheetName = CurrentSheet.GetName(); ;
            CellAddress = formulaCell.GetAddress();
        }

        protected string GetParamWithoutFuncName(string funcName)
        {
            string requestString = EffectiveFormulaString;
            if (String.IsNullOrEmpty(EffectiveFormulaString)) return String.Empty;
            Int32 firstIndex = EffectiveFormulaString.ToUpper().IndexOf(funcName.ToUpper());
            //we probably already know that formula is valid if we are calling this method 
            if (firstIndex > -1)
            {
                requestString = EffectiveFormulaString.Substring(firstIndex);
            }
            firstIndex = requestString.IndexOf("(");
            if (firstIndex > -1)
            {
                requestString = requestString.Remove(0, firstIndex + 1);
            }
            firstIndex = requestString.LastIndexOf(")");
            if (firstIndex > -1)
            {
                requestString = requestString.Remove(firstIndex);
            }
            requestString = requestString.Trim();
            return requestString;
        }

        /// <summary>
        /// valid for both BELDALORPlot and BELDALOR_QueryRange
        /// It will try all methods to convert string to value
        /// </summary>
        /// <param name="paramStr">param string without GetLIMPLot or #BELDALORQryRange</param>
        /// <param name="endIndex">end index for the first param(related column string)</param>
        /// <returns>related column string</returns>
        protected string ParseBELDALORRelCol(string paramStr, ref Int32 endIndex, bool isHorizontalPlot)
        {
            //column string
            string xColStr = String.Empty;
            int curIndex = -1;
            //case 1: BELDALORPlot(#LIMPROW(..)) or BELDALORPlot(#LIMCOLUMN(..))
            // BELDALORQueryRange(#LIMPROW(..)) or BELDALORQueryRange(#LIMCOLUMN(..))

            //case 2: BELDALORPlot("ICAPA_DATE#(event_dt)", ...
            //BELDALORQueryRange("ICAPA_DATE#(event_dt)"...
            if (paramStr.StartsWith("\""))
            {
                curIndex = paramStr.IndexOf("\"", 1);
                if (curIndex != -1)
                {
                    xColStr = paramStr.Substring(0, curIndex + 1);
                }
                ////BELDALORQuery could have a no, ex, BELDALORQueryRange("ICAPAV5_TENORND#(settle_dt)","ICAPA_ICAP#(settle_dt,import1)",A$1)
                if (!IsLIMQRFormula && (curIndex + 2 >= paramStr.Length) && ((curIndex + 1 < paramStr.Length) && (paramStr[curIndex + 1] != ',')))
                {
                    string errorMsg = "Commodity function format is wrong";
                    Helper.LogError(errorMsg);
                    throw new ArgumentException(errorMsg);
                }
                curIndex = Math.Min(curIndex + 2, paramStr.Length);

            }
            //case 3: BELDALORPlot(IF(D22="ICAPA_DATE",CONCATENATE("ICAPA_DATE#(event_dt,",YearsStart,")"),CONCATENATE("ICAPA_ICAP#(sett_dt,", USEquity_Region,",", D23, ")")), ...
            //BELDALORQueryRange(IF(D22="ICAPA_DATE",CONCATENATE("ICAPA_DATE#(event_dt,",YearsStart,")"),CONCATENATE("ICAPA_ICAP#(sett_dt,", USEquity_Region,",", D23, ")")), ...
            else if (paramStr.ToUpper().StartsWith("IF("))
            {

                curIndex = FindClosingParen(paramStr, paramStr.IndexOf("("));
                if (curIndex != -1)
                {
                    //IF(D22="ICAPA_DATE",CONCATENATE("ICAPA_DATE#(event_dt,",YearsStart,")"),CONCATENATE("ICAPA_ICAP#(sett_dt,", USEquity_Region,",", D23, ")")
                    string formulaStr = paramStr.Substring(0, curIndex + 1);
                    formulaStr = formulaStr.Insert(0 /*to the first OF IF*/, "=");
                    Excel.Range tempcell = CurrentSheet.GetCell(isHorizontalPlot ? formulaCell.GetRow() : (formulaCell.GetRow() + 1), isHorizontalPlot ? (formulaCell.GetColumn() + 1) : formulaCell.GetColumn());
                    tempcell.SetFormula(formulaStr);
                    xColStr = tempcell.GetValue2() as string;
                    tempcell.ClearRange();
                    tempcell.Dispose();
                }
                curIndex = Math.Min(curIndex + 2, paramStr.Length);
            }
            else         //No quotes or IF. Column -XCOLUMN plot has "BELDALORPlot(D$1...". this could even be offset param
            {
                curIndex = paramStr.IndexOf(",");
                if (curIndex != -1)
                {
                    xColStr = paramStr.Substring(0, curIndex);
                }
                else
                {
                    xColStr = paramStr;
                    curIndex = paramStr.Length;
                }
                //BELDALORQuery could have a no, ex, BELDALORQueryRange("ICAPAV5_TENORND#(settle_dt)","ICAPA_ICAP#(settle_dt,import1)",A$1)
                if (!IsLIMQRFormula && !IsBELDALORPathFormula && ((curIndex + 1 >= paramStr.Length)))
                    throw new ArgumentException("Commodity function format is wrong");
                curIndex = Math.Min(curIndex + 1, paramStr.Length);
            }
            endIndex = endIndex + curIndex;
            return xColStr;
        }

        private static int FindClosingParen(string str, int openIndex)
        {
            int depth = 0;
            bool inQuotes = false;
            for (int i = openIndex; i < str.Length; i++)
            {
                char c = str[i];
                if (c == '"') inQuotes = !inQuotes;
                else if (inQuotes) continue;
                else if (c == '(') depth++;
                else if (c == ')' && --depth == 0) return i;
            }
            return -1;
        }

        /// <summary>
        /// parse x data range/ date input
        /// input - A1:A10 or B11:B20 for x data range
        /// input - A1,A2,A4,A5  or if A1 = B$1:G$1 for x data range
        /// </summary>
        /// <param name="str">input string from Excel</param>
        /// <param name="separator"></param>
        /// <param name="expectedLength">expected length of the return array</param>
        /// <returns></returns>
        protected string[] GetArrayFromXL(string str, char[] separator, Int32 expectedLength)
        {
            string[] arrayStr = null;
            //this will strip " and '
            if (Helper.StartsWithDoubleQuotes(str))
            {
                arrayStr = GetArrayFromString(str, separator, expectedLength);
                return arrayStr;
            }
            Excel.Names checkName = Workbook.GetNames();
            Excel.Range xlrangeval = Helper.GetRange(str, Worksheets, CurrentSheet, checkName);
            if (xlrangeval != null)
            {
                if (xlrangeval.GetRows().GetCount() == 1 && xlrangeval.GetColumns().GetCount() == 1)
                {   
                    string singleVal = xlrangeval.GetValue2() as string;
                    if (singleVal != null)
                    {
                        arrayStr = new string[1];
                        arrayStr[0] = singleVal.Trim();
                    }
                }
                else
                {

                    object[,] values = xlrangeval.GetValue2() as object[,];
                    if (values == null)
                        return arrayStr;

                    if (xlrangeval.GetRows().GetCount() == 1)
                    {
                        arrayStr = new string[xlrangeval.GetColumns().GetCount()];
                        for (int valCount = 0; valCount < xlrangeval.GetColumns().GetCount(); valCount++)
                        {
                            string oneVal = values[1, valCount + 1] as string;
                            if (oneVal != null)
                            {
                                oneVal = oneVal.Trim();
                            }
                            arrayStr[valCount] = oneVal;
                        }
                    }
                    //columns
                    else if (xlrangeval.GetColumns().GetCount() == 1)
                    {
                        arrayStr = new string[xlrangeval.GetRows().GetCount()];
                        for (int valCount = 0; valCount < xlrangeval.GetRows().GetCount(); valCount++)
                        {
                            string oneVal = values[valCount + 1, 1] as string;
                            if (oneVal != null)
                            {
                                oneVal = oneVal.Trim();
                            }
                            arrayStr[valCount] = oneVal;
                        }
                    }
                }
                xlrangeval.Dispose();
            }
            else
            {
                arrayStr = GetArrayFromString(str, separator, expectedLength);
            }
            checkName.Dispose();
            return arrayStr;
        }

        /// <summary>
        /// get array expression only (it is for dates input)
        /// get data from formula only
        /// we could have fields following the string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="separator"></param>
        /// <param name="expectedLength">for date, we want to specify expected length</param>
        /// <returns></returns>
        protected virtual string[] GetArrayFromString(string str, char[] separator, Int32 expectedLength)
        {
            string[] arrayStr = Helper.Stripquotes(str).Split(separator, StringSplitOptions.RemoveEmptyEntries);
            if ((expectedLength != -1) && (arrayStr.Length != expectedLength))
                return null;
            return arrayStr;
        }

        /// <summary>
        /// it could be string constant or string name in the sheet or cellname
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected string GetStringFromXL(string str)
        {
            string returnString = String.Empty;
            if (String.IsNullOrEmpty(str))
            {
                return returnString;
            }
            str = str.Trim();
            if (Helper.StartsWithDoubleQuotes(str))
            {
                return Helper.Stripquotes(str);
            }
            Excel.Names checkName = Workbook.GetNames();
            Excel.Range namerange = Helper.GetRange(str, Worksheets, CurrentSheet, checkName);
            if (namerange != null)
            {
                if (Helper.SingleCell(namerange))
                {
                    returnString = namerange.GetValue2() as string;
                }
                else
                {
                    returnString = str;
                }
                namerange.Dispose();
            }
            else
                returnString = str;
            checkName.Dispose();
            if (returnString != null)
                returnString = returnString.Trim();
            return returnString;
        }

        protected Int32? GetIntFromXL(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return null;
            }
            str = Helper.Stripquotes(str);
            Int32 parsedVal;
            //if it integer constant
            if (Int32.TryParse(str, out parsedVal))
            {
                return parsedVal;
            }
            //either name or range string
            Excel.Names checkName = Workbook.GetNames();
            Excel.Range namerange = Helper.GetRange(str, Worksheets, CurrentSheet, checkName);
            if (namerange != null)
            {
                str = namerange.GetText();
                namerange.Dispose();
            }
            checkName.Dispose();
            if (Int32.TryParse(str, out parsedVal))
            {
                return parsedVal;
            }
            return null;
        }
        public virtual void ParseFunction()
        {
            throw new NotImplementedException();
        }
        public virtual void BuildMetaData()
        {
            throw new NotImplementedException();
        }
        public virtual void BuildMetaDataSync()
        {
            throw new NotImplementedException();
        }

        public virtual Action<int> MetacompleteCallBack
        {
            get
            {
                return this.metacompleteCallBack;
            }
            set
            {
                this.metacompleteCallBack = value;
            }
        }

        /// <summary>
        /// two tasks here - 1. it is used by refresh 2. it will build metadata
        /// used by DataSlice
        /// </summary>
        /// <returns></returns>
        public virtual string BuildQueryString()
        {
            throw new NotImplementedException();
        }
    }
    //Used as parameter to reflection binding in LIMFX-Convert action method
    public class OffSet4CSFormula
    {
        public Int32 Row = 0;
        public Int32 Col = 0;
    }
}
