using System;
using System.Linq;
using MIMICShared;
using ExcelAddIn.RequestManagement;
using ExcelAddIn.FormulaData;
using ExcelAddIn.DataObject;
using NetOffice.ExcelApi;
using Utilities;

namespace ExcelAddIn.RequestManagement
{
    public class RequestCacheController
    {
        /// <summary>
        /// These static fields are shared by every UDF call and are set around a ribbon action by
        /// BeforeRibbonCall and AfterRibbonCall.
        /// </summary>
        static public bool callFromRibbon { get; set; }
        static public RefreshMode RefreshMode { get; set; }
        private static Workbook Workbook { get; set; }
        private static Range Rng { get; set; }
        private static Worksheet Sheet { get; set; }

        static public void BeforeRibbonCall(RefreshMode refreshMode)
        {
            callFromRibbon = true;
            RefreshMode = refreshMode;
        }

        static public void AfterRibbonCall()
        {
            callFromRibbon = false;
        }

        /// <summary>
        /// With the local cache off, the cache is never used. With it on, a UDF outside the
        /// ribbon's target always uses the cache. Only cells inside the target follow the per-mode
        /// setting.
        /// </summary>
        static public bool needToGetFromCache(Position pos)
        {
            //case 1: call from toolbar button function & refresh cell
            //case 2: call from toolbar button function & refresh sheet
            //case 3: call from toolbar button function & refresh workbook
            //always get value from cache
            if (UserSetting.GetEnableLocalCache())
            {
                //retrieve cache configuration from setting
                if (needToCheckCacheSetting(pos))
                {
                    if (RefreshMode == RefreshMode.RefreshCell)
                        return UserSetting.GetUseCacheOnRefreshCell();
                    else if (RefreshMode == RefreshMode.RefreshSheet)
                        return UserSetting.GetUseCacheOnRefreshSheet();
                    else
                        return UserSetting.GetUseCacheOnRefreshWorkbook();
                }
                else
                    return true;
            }
            else return false;


        }//

        //Decide that we need to check cache setting or not
        // calling from ribbion, active cell is not the udf, so we need to query any way to get value from cache
        private static bool needToCheckCacheSetting(Position pos)
        {
            //just check if we are call from ribbon
            if (!callFromRibbon) return false;

            //check work book name
            Workbook = Utilities.ExcelApiExtensions.GetActiveWorkbook(MIMICShared.Helper.ExcelApp);            
            // GetName is read before the null check on Workbook below.
            string activeWorkbookName = Utilities.ExcelApiExtensions.GetName(Workbook);
            
            //-- not need if workbook is null. We are calling ribbon in blank workbook??
            if (Workbook == null || Utilities.ExcelApiExtensions.GetName(Workbook) == null || pos.WorkBook.ToUpper().CompareTo(activeWorkbookName.ToUpper()) != 0)
                return false;
            //checking work sheet name
            Sheet = Utilities.ExcelApiExtensions.GetActiveSheet(MIMICShared.Helper.ExcelApp);
            if (Sheet == null || Utilities.ExcelApiExtensions.GetName(Sheet) == null)
                return false;
            //case 1 (refresh cell mode): cell address is the selected cell or in area of selected cells
            if (RefreshMode == RefreshMode.RefreshCell)
            {
                string activeSheetName = Utilities.ExcelApiExtensions.GetName(Sheet);
                if (pos.Sheet.ToUpper().CompareTo(activeSheetName.ToUpper()) != 0)
                    return false;
                Rng = Utilities.ExcelApiExtensions.GetSelection(MIMICShared.Helper.ExcelApp);
                int firstRow = Utilities.ExcelApiExtensions.GetRow(Rng);
                int firstCol = Utilities.ExcelApiExtensions.GetColumn(Rng);
                int numRow = Utilities.ExcelApiExtensions.GetCount(Utilities.ExcelApiExtensions.GetRows(Rng));
                int numCol = Utilities.ExcelApiExtensions.GetCount(Utilities.ExcelApiExtensions.GetColumns(Rng));
                // pos is zero-based but Range rows and columns are one-based, hence the +1. For
                // example, a selection at row 5 spanning 3 rows covers pos.Row 4 to 6.
                if (firstRow <= pos.Row + 1 && (firstRow + numRow - 1) >= (pos.Row + 1) && firstCol <= pos.Column + 1 && (firstCol + numCol - 1) >= (pos.Column + 1))
                    return true;
                else
                    return false;
            }
            //case 2:  refresh sheet mode: sheet name is active sheet name
            else if (RefreshMode == RefreshMode.RefreshSheet)
            {
                if (pos.Sheet.ToUpper().CompareTo(Utilities.ExcelApiExtensions.GetName(Sheet).ToUpper()) != 0)
                    return false;
                else
                    return true;
            }
            //case 3: refresh workbook mode: don't care
            else if (RefreshMode == RefreshMode.RefreshWorkbook)
            {
                // Every cell in the active workbook counts as a target, whichever sheet it is on.
                return true;
            }
            else
            {
                //not happen case
                Helper.LogError(String.Format("Unknown refresh mode {0}", RefreshMode.ToString()));
                return false;
            }
        }//     
    }//class
}
