using ExcelDna.Integration;
using MIMICShared;
using MIMICShared.Model;
using System;
using System.Linq;

namespace CommodityAddIn
{
    /// <summary>
    /// Defers array-formula resizing to a macro that Excel is asked to run later, because a
    /// worksheet function may not change cells while Excel is calculating.
    /// </summary>
    public class Resizer
    {
        // import from https://support.microsoft.com/en-us/kb/257037, "Automation Error Codes":
        /*
        * If the COM server returns an HRESULT of RPC_E_SERVERCALL_RETRYLATER (0x8001010A), the VBA
        * runtime will try again to invoke the method or get or set the property or object for about 30
        * seconds. If the COM server still returns RPC_E_SERVERCALL_RETRYLATER after this time, the
        * VBA runtime generates an error to indicate that the object is busy. In some cases, you can
        * create a custom error handler that fixes this problem.
        */
        private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;

        /*
         * Excel sometimes will raise VBA_E_IGNORE.
         */
        private const uint VBA_E_IGNORE = 0x800AC472;

        // store request to be consumed by Resizing
        private static System.Collections.Generic.Queue<DataRequestBase> RequestQueues = new System.Collections.Generic.Queue<DataRequestBase>();

        // store target to be consumed by Resizing
        private static System.Collections.Generic.Queue<ExcelReference> TargetQueues = new System.Collections.Generic.Queue<ExcelReference>();

        /// <summary>
        /// Interval to wait before retrying a macro run that failed because Excel was busy.
        /// </summary>
        private static readonly TimeSpan BackoffTime = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Resize the formula if needed
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static object Resize(
            DataRequestBase req)
        {
            // xlfCaller gives the range holding the calling formula; outside a worksheet cell it
            // is not an ExcelReference, and then nothing is queued.
            var target = XlCall.Excel(XlCall.xlfCaller) as ExcelReference;
            if (target == null)
            {
                return ExcelError.ExcelErrorNA;
            }

            // Both queues are filled here and drained in pairs in DoResizing, so each request
            // stays matched to its target only while every enqueue and dequeue happens together.
            RequestQueues.Enqueue(req);

            TargetQueues.Enqueue(target);

            AsyncRunMacro("DoResizing");

            // #N/A is shown until the queued macro rewrites the formula.
            return ExcelError.ExcelErrorNA;
        }

        public static void DoResizing()
        {
            // One macro run drains every queued pair, so several Resize calls from one
            // recalculation are handled by the first run and later runs find the queues empty.
            while (RequestQueues.Count > 0)
            {
                var req = RequestQueues.Dequeue();
                var target = TargetQueues.Dequeue();
                DoResize(req, target);
            }
        }

        private static void DoResize(
            DataRequestBase req,
            ExcelReference target)
        {
            try
            {
                // Screen updating is off while the formula is rewritten; the finally block turns
                // it back on even when a call throws.
                XlCall.Excel(XlCall.xlcEcho, false);
                var formula = (string)XlCall.Excel(XlCall.xlfGetCell, 41, target);
                var refToFirstCell = new ExcelReference(target.RowFirst, target.RowFirst, target.ColumnFirst, target.ColumnFirst, target.SheetId);
                // When the workspace already uses R1C1 references, the formula text needs no
                // conversion.
                var R1C1 = (bool)XlCall.Excel(XlCall.xlfGetWorkspace, 4);
                var newFormula = formula;
                if (!R1C1)
                {
                    // Converts A1 to R1C1 with relative references resolved against the top-left
                    // cell, because the C API formula commands take R1C1 text.
                    newFormula = (string)XlCall.Excel(XlCall.xlfFormulaConvert, formula, true, false, ExcelMissing.Value, refToFirstCell);
                }
                // Enters one array formula over the whole target range; TryExcel reports failure
                // by return code instead of throwing.
                var ret = XlCall.TryExcel(XlCall.xlcFormulaArray, out object temp, newFormula, target);
                // The leading apostrophe stores the unconverted formula as literal text in the
                // first cell, so it stays visible without being evaluated.
                if (ret != XlCall.XlReturn.XlReturnSuccess)
                {
                    // if it is still failed, then just populate the content as string.
                    refToFirstCell.SetValue("'" + formula);
                }
            }
            finally
            {
                XlCall.Excel(XlCall.xlcEcho, true);
            }
        }

        private static void AsyncRunMacro(string macroName)
        {
            // A separate thread lets Resize return without waiting for Excel to accept the macro
            // call.
            var process = new System.Threading.Thread(() =>
            {
                // Retries every BackoffTime (1 s) for as long as Excel reports busy, with no
                // attempt limit; any other COM error ends the loop unlogged, other exceptions are
                // logged.
                while (true)
                {
                    try
                    {
                        RunMacro(macroName);
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        if (IsRetry(ex))
                        {
                            System.Threading.Thread.Sleep(BackoffTime);
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        Helper.LogError(e);
                    }
                    break;
                }
            });
            process.Start();
        }

        /// <summary>
        /// Reflection wraps COM failures in TargetInvocationException; the inner exception is
        /// rethrown so callers can test the COMException's HRESULT.
        /// </summary>
        private static void RunMacro(string macroName)
        {
            object app = null;
            try
            {
                app = ExcelDnaUtil.Application;
                // avoids direct dependency to ExcelDna.Integration.ExcelDnaUtil.Application.Run
                app.GetType().InvokeMember("Run",
                    System.Reflection.BindingFlags.InvokeMethod,
                    null,
                    app,
                    new object[] { macroName });
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // * unwraps the real (inner) exception from System.Reflection.TargetInvocationException
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Checks if an error is RPC_E_SERVERCALL_RETRYLATER or VBA_E_IGNORE (could recover by retrying).
        /// </summary>
        private static bool IsRetry(System.Runtime.InteropServices.COMException e)
        {
            // ErrorCode is a signed int; the cast to uint keeps the bits, so a negative HRESULT
            // equals the hex constants above in the default unchecked context.
            var code = (uint)e.ErrorCode;
            if (code == RPC_E_SERVERCALL_RETRYLATER || code == VBA_E_IGNORE)
            {
                return true;
            }

            return false;
        }
    }
}
