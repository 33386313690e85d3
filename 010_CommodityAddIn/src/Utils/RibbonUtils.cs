/*
 * Invalidates a named ribbon control and retries when Excel rejects the call as busy or failed. It
 * makes up to ten attempts, one second apart. Other COM errors are rethrown, and running out of
 * attempts raises a SystemException.
 */
using ExcelDna.Integration.CustomUI;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CommodityAddIn.Utils
{
    public static class RibbonUtils
    {
        /// <summary>
        /// Dealing with the exception "RPC_E_SERVERCALL_RETRYLATER".
        /// </summary>
        private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;

        /// <summary>
        /// Dealing with the exception "E_FAIL".
        /// </summary>
        private const uint E_FAIL = 0x80004005;

        /// <summary>
        /// Invalidates a ribbon control, retrying while Excel is busy.
        /// </summary>
        public static void InvalidateControl(IRibbonUI ribbonUi, string controlName)
        {
            var count = 0;
            const int maxRetries = 10;
            while (count < maxRetries)
            {
                try
                {
                    // The count goes up before each call. After a failed tenth attempt, the code
                    // still sleeps one second, then the loop ends and the final throw follows.
                    count++;
                    ribbonUi.InvalidateControl(controlName);
                    return;
                }
                catch (COMException ex)
                {
                    // Both the exception and its innermost base exception are compared. The
                    // unchecked casts turn the unsigned HRESULT constants into the negative int
                    // values that HResult holds.
                    if (ex.HResult == unchecked((int)(RPC_E_SERVERCALL_RETRYLATER)) ||
                        ex.GetBaseException().HResult == unchecked((int)(RPC_E_SERVERCALL_RETRYLATER)) ||
                        ex.HResult == unchecked((int)(E_FAIL)) ||
                        ex.GetBaseException().HResult == unchecked((int)(E_FAIL)))
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    throw;
                }
            }

            // This line is reached only when all ten attempts hit a retryable error.
            throw new SystemException("Too many retries in InvalidateControl");
        }
    }
}
