/*
 * Excel-DNA functions, mostly hidden, grouped under one category. They find the calling cell's
 * workbook, sheet and position, wrap Excel's information calls, and act as sample functions for
 * arrays, sums and scheduled macros. getUDFPosition builds the Position that
 * RequestCacheController compares against the active workbook, sheet and selection; that is why
 * the workbook name is upper-cased and the row and column stay zero-based there. Each method
 * stands alone and shares no state.
 */
using ExcelAddIn.FormulaData;
using ExcelDna.Integration;
using ExcelAddIn.Utils;
using MIMICShared;
using System;
using System.Linq;
using System.Windows.Forms;

namespace ExcelAddIn.UDFs
{
    class UDFUtils
    {
        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In") ]
        public static string getExcelVersion()
        {
            return Helper.ExcelVersion;            
        }

        // Gets workbook name and sheet name from calling UDF
        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static bool getWorkbookSheetName(ref string workbook, ref string sheet)
        {
            object wSheet = "";
            XlCall.XlReturn returnCode;

            // xlfGetCell is expected to return text of the form "[workbook]sheet". A failed call
            // or an ExcelError result returns false and leaves the ref arguments as they were.
            returnCode = XlCall.TryExcel(XlCall.xlfGetCell, out wSheet, 32);
            if (returnCode == XlCall.XlReturn.XlReturnSuccess && wSheet.GetType().Name != "ExcelError")
            {
                string st = Convert.ToString(wSheet);
                int i = st.IndexOf('[');
                int i1 = st.LastIndexOf(']');
                if ((i != -1) && (i1 != -1))
                {
                    // For "[Book1.xlsx]Data", '[' is at index 0, so the length i1-1 takes
                    // "Book1.xlsx" and the sheet is "Data", the text after the last ']'.
                    workbook = st.Substring(i + 1, i1 - 1);
                    sheet = st.Substring(i1 + 1);
                    return true;
                }
            }
            return false;
        }

        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static bool getCallerWorkbookSheetName(ref string workbook, ref string sheet)
        {
            object wSheet = "";
            XlCall.XlReturn returnCode;
            // Works like getWorkbookSheetName, but first asks for the caller and passes that
            // reference to xlfGetCell, so the names come from the cell holding the formula.
            returnCode = XlCall.TryExcel(XlCall.xlfCaller, out wSheet);            
            if (returnCode == XlCall.XlReturn.XlReturnSuccess && wSheet.GetType().Name != "ExcelError")
            {
                object excelCell = "";
                returnCode = XlCall.TryExcel(XlCall.xlfGetCell, out excelCell, 32, wSheet);
                if (returnCode == XlCall.XlReturn.XlReturnSuccess && excelCell.GetType().Name != "ExcelError")
                {
                    string st = Convert.ToString(excelCell);
                    int i = st.IndexOf('[');
                    int i1 = st.LastIndexOf(']');
                    if ((i != -1) && (i1 != -1))
                    {
                        workbook = st.Substring(i + 1, i1 - 1);
                        sheet = st.Substring(i1 + 1);
                        return true;
                    }
                }
                        
            }
            return false;
        }

        /// <summary>
        /// Uses the calling cell and falls back to the active cell when there is no usable caller,
        /// such as during a ribbon command. It returns null when neither works or the sheet name
        /// has no bracketed workbook, so callers must handle null.
        /// </summary>
        public static Position getUDFPosition()
        {
            int row = 0;
            int col = 0;
            string sheetWithWorkbookName = "", sheet = "", wb = "";

            object excelRef = "";
            XlCall.XlReturn returnCode;
            returnCode = XlCall.TryExcel(XlCall.xlfCaller, out excelRef);
            if (returnCode != XlCall.XlReturn.XlReturnSuccess || excelRef.GetType().Name == "ExcelError")
            {
                returnCode = XlCall.TryExcel(XlCall.xlfActiveCell, out excelRef);

            }
            if (returnCode == XlCall.XlReturn.XlReturnSuccess && excelRef.GetType().Name != "ExcelError")
            {
                ExcelReference xlref = (ExcelReference)excelRef;
                // ExcelReference rows and columns are zero-based; RequestCacheController adds 1
                // before comparing them with the selection.
                row = xlref.RowFirst;
                col = xlref.ColumnFirst;
                sheetWithWorkbookName = (string)XlCall.Excel(XlCall.xlSheetNm, xlref);
                // Adding 1 makes l the index after '[', and it is 0 when there is no '['; the "r >
                // l" test then requires a ']' after a '['.
                int l = sheetWithWorkbookName.IndexOf("[", StringComparison.Ordinal) + 1;
                int r = sheetWithWorkbookName.IndexOf("]", StringComparison.Ordinal);
                if (l >= 0 && r > l)
                {
                    wb = sheetWithWorkbookName.Substring(l, (r - l)).ToUpper();
                    sheet = sheetWithWorkbookName.Substring(r + 1);
                    
                    return new Position() { Row = row, Column = col, WorkBook = wb, Sheet = sheet };
                }
            }
            return null;
        }

        [ExcelFunction(Description = "Returns the result of xlfGetCell.",IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object GetCell(int type_num, [ExcelArgument(AllowReference = true)] object reference)
        {
            // These wrappers use XlCall.Excel, which throws on a failed call instead of returning
            // a code the way TryExcel does.
            return XlCall.Excel(XlCall.xlfGetCell, type_num, reference);
        }//GetCell
        [ExcelFunction(Description = "Returns the result of xlfGetDocument.",IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object GetDocument(int type_num, string name_text)
        {
            return XlCall.Excel(XlCall.xlfGetDocument, type_num, name_text);
        }//GetDocument
        [ExcelFunction(Description = "Returns the result of xlfGetWorkbook.",IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object GetWorkbook(int type_num, string name_text)
        {
            return XlCall.Excel(XlCall.xlfGetWorkbook, type_num, name_text);
        }//GetWorkbook

        [ExcelFunction(Description = "Describes the value passed to the function.",IsMacroType = true, IsHidden = true,Category = "Pelvefen Add-In")]
        public static string Describe([ExcelArgument(AllowReference = false)] object arg) // Not references
        {
            // The argument is matched against each Excel-DNA value type in turn; a 2x3 range
            // arrives as object[,] and prints "Array[2,3]".
            if (arg is double)
                return "Double: " + arg;
            if (arg is string)
                return "String: " + arg;
            if (arg is bool)
                return "Boolean: " + (bool)arg;
            if (arg is ExcelError)
                return "ExcelError: " + arg;
            if (arg is object[,])
                return string.Format("Array[{0},{1}]"
                                     , ((object[,])arg).GetLength(0), ((object[,])arg).GetLength(1));
            if (arg is ExcelMissing)
                return "<<Missing>>";
            if (arg is ExcelEmpty)
                return "<<Empty>>";
            if (arg is ExcelReference)
                return "Reference: " + (string)XlCall.Excel(XlCall.xlfReftext, arg, true);
            return "!? Unheard Of ?!";
        }//Describe
        
        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static double CalcSin(double angle)
        {
            // The sine is computed by Excel's own function, not by Math.Sin.
            return (double)XlCall.Excel(XlCall.xlfSin, angle);
        }//CalcSin
        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object GetTheXllName()
        {
            return XlCall.Excel(XlCall.xlfGetWorkspace, 44);
        }//GetTheXllName

        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object DoStuffLater()
        {
            // NOW returns a serial day count, so 10/24/3600 of a day (about 0.0001157) is ten
            // seconds ahead.
            double OnTime = (double)XlCall.Excel(XlCall.xlfNow) + ((double)10 / 24 / 3600);
            // in 10 seconds
            bool res = (bool)XlCall.Excel(XlCall.xlcOnTime
            , OnTime                              // When to call
            , "RingBell"                          // Function to call
            );
            if (res)
                return "OK " + OnTime.ToString();
            return "ERROR";
        }// DoStuffLater

        [ExcelCommand(MenuText = "DoStuffLaterMacro")]
        public static void DoStuffLaterMacro()
        {
            // Does the same scheduling as DoStuffLater, but runs as a command and reports the
            // outcome in a message box.
            double OnTime = (double)XlCall.Excel(XlCall.xlfNow) + ((double)10 / 24 / 3600);
            // in 10 seconds
            bool res = (bool)XlCall.Excel(XlCall.xlcOnTime
            , OnTime                              // When to call
            , "RingBell"                          // Function to call
            );
            if (res)
                MessageBox.Show("OK " + OnTime.ToString());
            else
                MessageBox.Show("ERROR");
        }// DoStuffLaterMacro

        [ExcelFunction(IsHidden = true, Description = "Sorts the given vector")]
        public static double[] SortVector(double[] vector)
        {
            // Sorts the array in place and returns the same instance.
            Array.Sort(vector);
            return vector;
        } // SortVector()

        [ExcelFunction(IsHidden = true, Description = "Another adding function.")]
        public static double AddTwo([ExcelArgument(Description = "First one!")] double a,
            [ExcelArgument(Description = "OtherOne!", Name = "SecondArg")] double b)
        {
            return a + b;
        } // AddTwo()

        [ExcelFunction(IsHidden = true)]
        public static object[,] GetSomeStuff()
        {
            // Returns two rows and one column: 3 above "abc".
            return new object[,]
            {
              { 3 }, {"abc"}
            };
        } // GetSomeStuff()



        [ExcelFunction(IsMacroType = true, IsHidden = true)]
        public static double IncreaseValue(double newValue)
        {
            // Just to test the macro functionality.
            object me = ((ExcelReference)XlCall.Excel(XlCall.xlfCaller)).GetValue();
            if (me is double && (double)me > newValue)
                return (double)me;
            return newValue;
        } // IncreaseValue


        [ExcelFunction(IsHidden = true)]
        public static void SetSome()
        {
            // Test obj array conversion - rely from COM.
            ExcelReference rng = new ExcelReference(2, 5, 3, 6);
            rng.SetValue(new object[,] { { 3.4, 8.9 }, { "Wow!", ExcelError.ExcelErrorNA } });
        }

        [ExcelFunction(IsHidden = true)]
        public static object DnaSumObjects(object[,] val)
        {
            double result = 0;
            // Walks row by row, adding doubles and skipping other values. The first ExcelError
            // found is returned at once, so {1,"a";2,#N/A} gives #N/A and {1,"a";2,3} gives 6.
            for (int r = 0; r < val.GetLength(0); r++)
            {
                for (int c = 0; c < val.GetLength(1); c++)
                {
                    object cell = val[r, c];
                    if (cell is double) result += (double)cell;
                    else if (cell is ExcelError) return cell;
                }// for c
            }// for r
            return result;
        }

        [ExcelFunction(IsHidden = true)]
        public static double DnaSumDoubles(double[,] val)
        {
            double result = 0;
            for (int r = 0; r < val.GetLength(0); r++)
            {
                for (int c = 0; c < val.GetLength(1); c++)
                {
                    result += val[r, c];
                }// for c
            }// for r
            return result;
        }

        /// <summary>
        /// IsExceptionSafe tells Excel-DNA not to wrap this call in its exception handler; the loop
        /// is the same as DnaSumDoubles.
        /// </summary>
        [ExcelFunction(IsHidden = true, IsExceptionSafe = true)]
        public static double DnaSumDoublesFastest(double[,] val)
        {
            double result = 0;
            for (int r = 0; r < val.GetLength(0); r++)
            {
                for (int c = 0; c < val.GetLength(1); c++)
                {
                    result += val[r, c];
                }// for c
            }// for r
            return result;
        }



    }//class UDFUtils
}
