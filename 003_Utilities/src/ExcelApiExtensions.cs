/*
 * Wraps NetOffice Excel calls and Office command-bar calls in static extension methods that send
 * most calls through one COM retry loop. Most public methods take ExcelApiExtensionLockObject,
 * store a private delegate in _delegate, write their arguments into a reused static object array,
 * and pass delegate, target and array to PerformExcelApiFunction. That method returns null for a
 * null target and otherwise runs PerformExcelApiFunctionCalled, which invokes the delegate up to
 * ten times and sleeps between tries that fail with RPC_E_SERVERCALL_RETRYLATER or E_FAIL. The
 * private delegates at the end cast the target back to its interop type, read or write one member,
 * and often keep the result in a static field before returning it. GetNextWorksheet,
 * GetSpecialCells, InvokeMethodOnUsCulture and SetFormula run without the lock, and the first two
 * carry their own retry loops with different HRESULT handling.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
// ReSharper disable PossibleInvalidOperationException
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using Utilities.Logging;
using System.Drawing;
using System.Globalization;
using Font = NetOffice.ExcelApi.Font;
#pragma warning disable 660,661

namespace Utilities
{
    // ***********************************************
    // *******  The SDE Excel API Extensions  ********
    // ***********************************************
    // This static class allows COM Exceptions to be managed in a single location.
    // For any given range/object from the Excel Application (interop), code must be
    // executed.  That code (the function) is passed in as 'delegate' parameter to the surrogate
    // function (PerformExcelApiFunction) which executes it under a shared lock.  If a transient
    // COM Exception is thrown, the surrogate waits a moment and retries the call a limited number of times.
    // If any additional Excel Interop Object methods/properties are needed, simply 
    // add a 'var delegate' function which is an 'exact' format of the method or property that needs to be called. In the first example,
    // the class 'Range' needs the method 'ClearContents' so the method that is called is RangeClearContentsDelegate.  Notice the 
    // second parameter is the same name as the surrogate remote method called that resides in the function chain in an exact replica 
    // on ClearContentsFromRange.  ClearContentsFromRange is the external facing method and calls the internal
    // RangeClearContentsDelegate 'proxy' function which remotes the same method to the internal 'ClearContents' method on the Interop Object
    // Inside the internal method the Range Range that is passed will call the Range object method 'ClearContents'

    // DO NOT CALL THESE EXTENSIONS FROM THE BACKGROUND THREADS

    public static class ExcelApiExtensions
    {
        /// <summary>
        /// Wrappers that use _delegate or a static argument array enter this monitor first. C# lock
        /// is re-entrant on one thread, and RangeColumnsAutofitDelegate relies on that when it
        /// calls GetColumns while ColumnsAutofit already holds the lock.
        /// </summary>
        private static readonly object ExcelApiExtensionLockObject = new object();
        /// <summary>
        /// The en-US culture, built from its Windows locale identifier 1033.
        /// InvokeMethodOnUsCulture hands it to reflection, and SetNumberFormat and
        /// SetHorizontalAlignment make it the thread culture when forceUsCulture is set.
        /// </summary>
        private static readonly CultureInfo CultureInfo1033 = new CultureInfo(1033);

        /// <summary>
        /// One argument array per wrapper, allocated once and overwritten on every call, sized to
        /// the count its delegate reads. For example, AddCommentParameters holds comment,
        /// clearComments and removeCarriageReturn, and RangeAddCommentDelegate acts only when
        /// Length exceeds 2. Values stay in an array after the call returns, so each wrapper fills
        /// every slot before invoking.
        /// </summary>
        private static readonly object[] SetValueParameters = new object[1];
        private static readonly object[] SetValue2Parameters = new object[1];
        private static readonly object[] AddCommentParameters = new object[3];
        private static readonly object[] SetFormulaParameters = new object[1];
        private static readonly object[] SetNumberFormatParameters = new object[1];
        private static readonly object[] ResizeRangeParameters = new object[2];
        private static readonly object[] SetInteriorColorParameters = new object[1];
        private static readonly object[] SetFontColorParameters = new object[1];
        private static readonly object[] SetHorizontalAlignmentParameters = new object[1];
        private static readonly object[] SetWrapTextParameters = new object[1];
        private static readonly object[] SetUseStandardHeightParameters = new object[1];
        private static readonly object[] RangeGetCellParameters = new object[2];
        private static readonly object[] WorksheetGetRangeParameters = new object[2];
        private static readonly object[] WorksheetGetCellParameters = new object[2];
        private static readonly object[] WorksheetsGetWorksheetParameters = new object[1];
        private static readonly object[] WorksheetSetNameParameters = new object[1];
        private static readonly object[] WorksheetSetVisibilityParameters = new object[1];
        private static readonly object[] WorksheetSetEnableCalculationParameters = new object[1];
        private static readonly object[] WorkbookSetSavedParameters = new object[1];
        private static readonly object[] CustomPropertySetValueParameters = new object[1];
        private static readonly object[] CustomPropertiesAddPropertyParameters = new object[2];
        private static readonly object[] CommandBarFindButtonParameters = new object[1];
        private static readonly object[] CommandBarFindPopupParameters = new object[1];
        private static readonly object[] CommandBarAddPopupParameters = new object[1];
        private static readonly object[] CommandBarButtonSetStyleParameters = new object[1];
        private static readonly object[] CommandBarButtonAddClickEventParameters = new object[1];
        private static readonly object[] CommandBarControlSetEnabledParameters = new object[1];
        private static readonly object[] CommandBarControlSetBeginGroupParameters = new object[1];
        private static readonly object[] CommandBarControlSetCaptionParameters = new object[1];
        private static readonly object[] CommandBarControlSetTagParameters = new object[1];

        /// <summary>
        /// HRESULTs checked in the catch blocks. They are cast with unchecked because each exceeds
        /// int.MaxValue, while Exception.HResult is an int. Most checks test both the thrown
        /// exception and GetBaseException(), the innermost exception, so a code carried at either
        /// level is recognised.
        /// </summary>
        private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;
        private const uint NoCellsFoundComException = 0x800A03EC;
        private const uint E_FAIL = 0x80004005;
        private const uint DISP_E_BADINDEX = 0x8002000B;



        /// <summary>
        /// Holds the delegate of the wrapper now running. It is read only when passed on as an
        /// argument, so a nested wrapper call that overwrites it, as in ColumnsAutofit, does not
        /// change the delegate the outer loop is already executing.
        /// </summary>
        private static Func<object, object[], object> _delegate;
        /// <summary>
        /// Shared attempt counter. PerformExcelApiFunction resets it to 0 and passes its value by
        /// copy, so PerformExcelApiFunctionCalled counts in its own parameter, while
        /// GetNextWorksheet increments this field directly.
        /// </summary>
        private static int _retryCount;
        /// <summary>
        /// The thread culture saved by SetNumberFormat and SetHorizontalAlignment before they
        /// switch to en-US, and written back after the Excel call.
        /// </summary>
        private static CultureInfo _saveThreadCulture;
        /// <summary>
        /// Scratch copies of the three AddComment arguments, written and read only inside
        /// RangeAddCommentDelegate.
        /// </summary>
        private static string _paramComment;
        private static bool _paramClearComments;
        private static bool _paramRemoveCarriageReturn;
        /// <summary>
        /// Interior, Font and Columns wrappers fetched by the colour and autofit delegates. Each is
        /// disposed inside the same delegate after its properties are set.
        /// </summary>
        private static Interior _interior;
        private static Font _font;
        private static Range _columns;
        /// <summary>
        /// The _return and _temp fields keep the last value a delegate read or wrote, and the next
        /// call overwrites them. Callers receive the delegate's return value, while GetVisiblity
        /// reuses _returnString and _returnVisibility for its string-to-enum round trip.
        /// </summary>
        private static object _returnObject;
        private static Range _returnRange;
        private static Worksheet _returnWorksheet;
        private static Sheets _returnSheets;
        private static Workbook _returnWorkbook;
        private static Workbooks _returnWorkbooks;
        private static CommandBar _returnCommandBar;
        private static CommandBars _returnCommandBars;
        private static Names _returnNames;
        private static string _returnString;
        private static int _returnInt;
        private static int? _tempNullableInt;
        private static XlSheetVisibility _returnVisibility;
        private static CustomProperties _returnCustomProperties;
        private static Application _returnApplication;
        private static CommandBarButton _returnCommandBarButton;
        private static CommandBarPopup _returnCommandBarPopup;
        private static CommandBarControls _returnCommandBarControls;
        private static bool _tempBool;
        private static MsoButtonStyle _tempMsoButtonStyle;
        private static CommandBarButton_ClickEventHandler _tempCommandBarButtonClickEventHandler;
        /// <summary>
        /// Delegate method names for which PerformExcelApiFunctionCalled returns null on any
        /// COMException instead of retrying or rethrowing. The match is against
        /// delegateFunc.Method.Name, so renaming CommandBarControlSetEnabledDelegate without
        /// updating this entry changes how SetEnabled failures behave.
        /// </summary>
        private static List<string> NoNeedRetryFunction = new List<string>
        {
            "CommandBarControlSetEnabledDelegate"
        };

        //*****************************************************************************
        // Used to periodically wait a number of milliseconds between retries of COM 
        // Exceptions.
        //*****************************************************************************
        private static int ComExceptionRetryTime
        {
            get
            {
                // The value is computed on first access and cached in _comExceptionRetryTime, so
                // later changes to the setting are not picked up by this process.
                if (_comExceptionRetryTime != null)
                {
                    return (int) _comExceptionRetryTime;
                }

                // Reads the COMExceptionRetry application setting; a missing key and an empty
                // string both fall back to ComExceptionDefaultTime.
                var comExceptionTime = ConfigurationManager.AppSettings["COMExceptionRetry"];
                if (String.IsNullOrEmpty(comExceptionTime))
                {
                     _comExceptionRetryTime = ComExceptionDefaultTime;
                }
                else
                {
                    int comExTime;
                    // Any text that int.TryParse rejects also falls back: "250" gives 250 ms
                    // between retries, while "fast" or "2.5" gives the default of 10.
                    _comExceptionRetryTime = (int.TryParse(comExceptionTime, out comExTime)) ? comExTime : ComExceptionDefaultTime;
                }

                return (int) _comExceptionRetryTime;
            }
        }

        /// <summary>
        /// Serves two roles: the default sleep in milliseconds when no valid setting exists, and
        /// the attempt limit in all three retry loops here, which never read the configured value.
        /// With a setting of 250, a call that keeps failing transiently in
        /// PerformExcelApiFunctionCalled makes 10 attempts and sleeps 10 × 250 ms = 2.5 s before
        /// giving up.
        /// </summary>
        private const int ComExceptionDefaultTime = 10;

        /// <summary>
        /// Null until ComExceptionRetryTime first runs, and holds the resolved value from then on.
        /// </summary>
        private static int? _comExceptionRetryTime;

        //*****************************************************************************
        // PRIVATE: Performs the specified Excel API function.  If a COM exception is
        // thrown, the method will sleep a moment, then try the call again.  This will
        // occur a set maximum number of times.
        // This method should not be called from a background thread and only accessed 
        // via the other extension methods in this class.
        //*****************************************************************************
        private static object PerformExcelApiFunction(Func<object, object[], object> delegateFunc, 
            object inputObject, object[] parameters)
        {
            // A null target, such as a Range an earlier wrapper returned as null, yields null
            // without invoking the delegate, so chained wrapper calls pass null along at this
            // level. Wrappers that cast the result to int or bool still throw on that null.
            if (inputObject == null)
                return null; 

            // The shared counter is reset before each top-level call, and its value 0 is passed by
            // copy.
            _retryCount = 0;
            return PerformExcelApiFunctionCalled(delegateFunc, inputObject, parameters, _retryCount);
        }

        /// <summary>
        /// Same as PerformExcelApiFunction but keeps the starting count in a local, leaving the
        /// shared _retryCount field untouched. SetFormula is its only caller.
        /// </summary>
        private static object PerformExcelApiFunctionSpecial(Func<object, object[], object> delegateFunc,
            object inputObject, object[] parameters)
        {
            if (inputObject == null)
                return null;

            var retryCount = 0;

            return PerformExcelApiFunctionCalled(delegateFunc, inputObject, parameters, retryCount);
        }

        /// <summary>
        /// Retry loop behind every delegate-based wrapper, called directly by GetActiveInstance. It
        /// returns the delegate's result from the first attempt that does not throw. COMExceptions
        /// are handled in this order: the no-cells code returns null for any delegate; a delegate
        /// named in NoNeedRetryFunction returns null for any code; RPC_E_SERVERCALL_RETRYLATER or
        /// E_FAIL sleeps and tries again; anything else is logged and rethrown. Exceptions other
        /// than COMException pass straight through without a retry.
        /// </summary>
        private static object PerformExcelApiFunctionCalled(Func<object, object[], object> delegateFunc,
            object inputObject, object[] parameters, int retryCount)
        {
            // Resolved once per call from the delegate's method name, for example
            // "CommandBarControlSetEnabledDelegate" when SetEnabled is running.
            var ignoreCOMExceptions = NoNeedRetryFunction.Contains(delegateFunc.Method.Name);
            // Counting from 0, attempts 1 through 10 run; if the tenth fails transiently, the loop
            // ends and the SystemException below is thrown. A caller that passes a start above 0
            // gets fewer attempts.
            while (retryCount < ComExceptionDefaultTime)
            {
                try
                {
                    // Incremented before invoking, so an attempt that throws still counts toward
                    // the limit.
                    retryCount++;
                    // The result is also stored in the shared _returnObject before being returned.
                    _returnObject = delegateFunc(inputObject, parameters);
                    return _returnObject;
                }
                catch (COMException comException)
                {
                    // Tested before the ignore list and the transient codes, and only on the base
                    // exception, so this code ends the call with null for every delegate,
                    // including those that do not look up cells.
                    if (comException.GetBaseException().HResult == unchecked((int)NoCellsFoundComException))
                    {
                        return null;
                    }

                    if (ignoreCOMExceptions)
                    {
                        return null;
                    }

                    // Both the outer and the innermost exception are checked for each transient
                    // code. E_FAIL counts as transient here, whereas GetSpecialCells returns null
                    // for it.
                    if (comException.HResult == unchecked((int) RPC_E_SERVERCALL_RETRYLATER) || comException.GetBaseException().HResult == unchecked((int) RPC_E_SERVERCALL_RETRYLATER) ||
                        comException.HResult == unchecked((int) E_FAIL) || comException.GetBaseException().HResult == unchecked((int) E_FAIL))
                    {
                        LogAndSleep(comException, "PerformExcelApiFunctionCalled");
                        continue;
                    }

                    // Any other code is logged at error level and rethrown with its original
                    // stack, with no further attempts.
                    LogUtils.LogError(comException);
                    throw;
                }
            }
            // Reached only after every attempt failed with a transient code. The last COMException
            // is not attached as an inner exception.
            throw new SystemException("Too many retries in PerformExcelApiFunction");
        }

        /// <summary>
        /// Logs the context and the exception at debug level under the Performance category, then
        /// blocks for ComExceptionRetryTime milliseconds. When called from a locked wrapper, the
        /// lock stays held during the sleep, so other threads entering the wrappers wait as well.
        /// </summary>
        private static void LogAndSleep(COMException comException, string methodName)
        {
            LogUtils.LogDebug($"COMException in ExcelApiExtensions.{methodName} but continuing", "Performance");
            LogUtils.LogDebug(comException, "Performance");
            // Thread.Sleep accepts 0 and positive values. A configured -1 waits indefinitely, and
            // any other negative number makes Sleep throw ArgumentOutOfRangeException.
            Thread.Sleep(ComExceptionRetryTime);
        }

        /// <summary>
        /// Invokes a public instance method named memberName on the wrapper's runtime type through
        /// reflection, handing en-US to the binder so argument conversion does not follow the
        /// thread culture. It skips the lock, the null-target check and the retry loop. A missing
        /// member raises MissingMethodException, and an exception from the member arrives wrapped
        /// in TargetInvocationException.
        /// </summary>
        public static object InvokeMethodOnUsCulture(this Range range, string memberName, params object[] args)
        {
            return range.GetType().InvokeMember(memberName, 
                global::System.Reflection.BindingFlags.Public | 
                global::System.Reflection.BindingFlags.Instance | 
                global::System.Reflection.BindingFlags.InvokeMethod,
                null,
                range, 
                args, 
                CultureInfo1033);
        }

        /// <summary>
        /// Advances an enumerator until it yields a Worksheet and returns null once the enumerator
        /// is exhausted. Items that are not Worksheet are skipped, and each skip uses one of the 10
        /// attempts shared with COMException retries. Three non-Worksheet items followed by a
        /// worksheet return that worksheet on the fourth pass, but ten non-Worksheet items in a row
        /// end in the SystemException below. It takes no lock but writes the shared _retryCount and
        /// _returnWorksheet fields.
        /// </summary>
        public static Worksheet GetNextWorksheet(this IEnumerator<object> worksheetEnumerator)
        {
            _retryCount = 0;
            var needToRetry = false;
            var isWorksheetAvailable = false;
            while (_retryCount < ComExceptionDefaultTime)
            {
                try
                {
                    _retryCount++;
                    // MoveNext runs only while needToRetry is false, so a failure after the
                    // enumerator has advanced retries reading Current without skipping an item.
                    if (!needToRetry)
                    {
                        isWorksheetAvailable = worksheetEnumerator.MoveNext();
                    }
                    // Set before Current is read, so if that read throws, the next pass stays at
                    // the same position.
                    needToRetry = true;
                    if (isWorksheetAvailable)
                    {
                        _returnWorksheet = worksheetEnumerator.Current as Worksheet;
                        if (_returnWorksheet != null)
                        {
                            return _returnWorksheet;
                        }
                        // Current was not a Worksheet, so the next pass advances the enumerator
                        // again.
                        needToRetry = false;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (COMException comException)
                {
                    // Handling is the reverse of the shared loop: RPC_E_SERVERCALL_RETRYLATER is
                    // logged and rethrown here, while every other COMException, E_FAIL included,
                    // sleeps and retries.
                    if (comException.HResult == unchecked((int) RPC_E_SERVERCALL_RETRYLATER) || comException.GetBaseException().HResult == unchecked((int) RPC_E_SERVERCALL_RETRYLATER)) 
                    {
                        LogUtils.LogError(comException);
                        throw; 
                    }

                    LogAndSleep(comException, "GetNextWorksheet");
                }
            }
            throw new SystemException("Too many retries in GetNextWorksheet");            
        }

        /// <summary>
        /// A null range is ignored, and values reaches the interop Value setter unchanged as an
        /// object.
        /// </summary>
        public static void SetValue(this Range range, object values)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeSetValueDelegate;
                SetValueParameters[0] = values;
                PerformExcelApiFunction(_delegate, range, SetValueParameters);
            }
        }

        /// <summary>
        /// Same path as SetValue but writes Value2, which in Excel skips the Currency and Date
        /// conversions that Value applies.
        /// </summary>
        public static void SetValue2(this Range range, object values)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeSetValue2Delegate;
                SetValue2Parameters[0] = values;
                PerformExcelApiFunction(_delegate, range, SetValue2Parameters);
            }
        }

        public static void ClearContentsFromRange(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeClearContentsDelegate;
                // Delegates that take no arguments receive null for parameters and never read it.
                PerformExcelApiFunction(_delegate, range, null);
            }
        }

        public static void ClearCommentsFromRange(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeClearCommentsDelegate;
                PerformExcelApiFunction(_delegate, range, null);
            }
        }

        /// <summary>
        /// Packs the three arguments into AddCommentParameters in the order RangeAddCommentDelegate
        /// reads them. With clearComments true and an empty comment, the range's comments are only
        /// cleared.
        /// </summary>
        public static void AddCommentToRange(this Range range, string comment, bool clearComments = false, bool removeCarriageReturn = false)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeAddCommentDelegate;
                AddCommentParameters[0] = comment;
                AddCommentParameters[1] = clearComments;
                AddCommentParameters[2] = removeCarriageReturn;
                PerformExcelApiFunction(_delegate, range, AddCommentParameters);
            }
        }

        /// <summary>
        /// Runs outside ExcelApiExtensionLockObject and goes through
        /// PerformExcelApiFunctionSpecial, which counts attempts in a local instead of in
        /// _retryCount.
        /// </summary>
        public static void SetFormula(this Range range, object values)
        {
            _delegate = RangeSetFormulaDelegate;
            SetFormulaParameters[0] = values;
            PerformExcelApiFunctionSpecial(_delegate, range, SetFormulaParameters);
        }

        /// <summary>
        /// When forceUsCulture is true, the Excel call runs with the thread's CurrentCulture set to
        /// en-US, and the saved culture is written back once PerformExcelApiFunction returns.
        /// </summary>
        public static void SetNumberFormat(this Range range, object numberFormat, bool forceUsCulture = false)
        {
            lock (ExcelApiExtensionLockObject)
            {
                if (forceUsCulture)
                {
                    _saveThreadCulture = Thread.CurrentThread.CurrentCulture;
                    Thread.CurrentThread.CurrentCulture = CultureInfo1033;
                }
                _delegate = RangeSetNumberFormatDelegate;
                SetNumberFormatParameters[0] = numberFormat;
                PerformExcelApiFunction(_delegate, range, SetNumberFormatParameters);
                if (forceUsCulture)
                {
                    Thread.CurrentThread.CurrentCulture = _saveThreadCulture;
                }
            }
        }

        /// <summary>
        /// Returns a block of rowSize rows by columnSize columns anchored at the range's top-left
        /// cell, or null for a null range or the no-cells code. For example, B2 resized to (3, 2)
        /// covers B2:C4.
        /// </summary>
        public static Range ResizeRange(this Range range, int rowSize, int columnSize)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeResizeDelegate;
                ResizeRangeParameters[0] = rowSize;
                ResizeRangeParameters[1] = columnSize;
                return PerformExcelApiFunction(_delegate, range, ResizeRangeParameters) as Range;
            }
        }

        /// <summary>
        /// Calls Range.SpecialCells directly, with its own retry loop and no lock. There is no
        /// null-target check, so a null range throws NullReferenceException here.
        /// </summary>
        public static Range GetSpecialCells(this Range range, XlCellType xlCellType)
        {
            var retryCount = 0;
            while (retryCount < ComExceptionDefaultTime)
            {
                try
                {
                    retryCount++;
                    return range.SpecialCells(xlCellType);
                }
                catch (COMException comException)
                {
                    // Returns null instead of throwing, so callers test the result for null.
                    if (comException.GetBaseException().HResult == unchecked((int)NoCellsFoundComException))
                    {
                        return null;
                    }

                    if (comException.HResult == unchecked((int) RPC_E_SERVERCALL_RETRYLATER) || comException.GetBaseException().HResult == unchecked((int) RPC_E_SERVERCALL_RETRYLATER))
                    {
                        LogAndSleep(comException, "GetSpecialCells");
                        continue;
                    }

                    // E_FAIL is not retried here, unlike in PerformExcelApiFunctionCalled; it also
                    // yields null.
                    if (comException.HResult == unchecked((int)E_FAIL) || comException.GetBaseException().HResult == unchecked((int)E_FAIL))
                    {
                        return null;
                    }

                    LogUtils.LogError(comException);
                    throw;
                }
            }
            throw new SystemException("Too many retries in GetSpecialCells");            
        }

        public static void SetInteriorColor(this Range range, Color color)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeSetInteriorColorDelegate;
                // ColorTranslator.ToOle packs the colour as an OLE integer with red in the low
                // byte: Color.Red becomes 255 (0x0000FF) and Color.Blue becomes 16711680
                // (0xFF0000).
                SetInteriorColorParameters[0] = ColorTranslator.ToOle(color);
                PerformExcelApiFunction(_delegate, range, SetInteriorColorParameters);
            }
        }

        /// <summary>
        /// Same conversion as SetInteriorColor, applied to the range's Font colour.
        /// </summary>
        public static void SetFontColor(this Range range, Color color)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeSetFontColorDelegate;
                SetFontColorParameters[0] = ColorTranslator.ToOle(color);
                PerformExcelApiFunction(_delegate, range, SetFontColorParameters);
            }
        }

        /// <summary>
        /// Resets the interior ColorIndex to 0, the font ColorIndex to 1 and the font style to
        /// regular, all within one attempt of the retry loop.
        /// </summary>
        public static void ClearAllColor(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeClearAllColorDelegate;
                PerformExcelApiFunction(_delegate, range, null);
            }
        }

        /// <summary>
        /// Autofits every column of the range, then widens any column left narrower than 8.43 to
        /// 8.43.
        /// </summary>
        public static void ColumnsAutofit(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeColumnsAutofitDelegate;
                PerformExcelApiFunction(_delegate, range, null);
            }
        }

        /// <summary>
        /// Uses the same culture switch as SetNumberFormat; the XlHAlign value is boxed into the
        /// argument array and assigned as it is.
        /// </summary>
        public static void SetHorizontalAlignment(this Range range, XlHAlign alignment, bool forceUsCulture = false)
        {
            lock (ExcelApiExtensionLockObject)
            {
                if (forceUsCulture)
                {
                    _saveThreadCulture = Thread.CurrentThread.CurrentCulture;
                    Thread.CurrentThread.CurrentCulture = CultureInfo1033;
                }
                _delegate = RangeSetHorizontalAlignmentDelegate;
                SetHorizontalAlignmentParameters[0] = alignment;
                PerformExcelApiFunction(_delegate, range, SetHorizontalAlignmentParameters);
                if (forceUsCulture)
                {
                    Thread.CurrentThread.CurrentCulture = _saveThreadCulture;
                }
            }
        }

        /// <summary>
        /// wrapText defaults to true, so SetWrapText() with no argument turns wrapping on.
        /// </summary>
        public static void SetWrapText(this Range range, bool wrapText = true)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeSetWrapTextDelegate;
                SetWrapTextParameters[0] = wrapText;
                PerformExcelApiFunction(_delegate, range, SetWrapTextParameters);
            }
        }

        /// <summary>
        /// useStandardHeight defaults to true, so a call with no argument switches the rows to
        /// standard height.
        /// </summary>
        public static void SetUseStandardHeight(this Range range, bool useStandardHeight = true)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeSetUseStandardHeightDelegate;
                SetUseStandardHeightParameters[0] = useStandardHeight;
                PerformExcelApiFunction(_delegate, range, SetUseStandardHeightParameters);
            }
        }

        public static void ClearFormatsFromRange(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeClearFormatsDelegate;
                PerformExcelApiFunction(_delegate, range, null);
            }
        }

        /// <summary>
        /// Clear removes contents and formats together, whereas ClearContentsFromRange and
        /// ClearFormatsFromRange each remove only one of them.
        /// </summary>
        public static void ClearRange(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeClearDelegate;
                PerformExcelApiFunction(_delegate, range, null);
            }
        }

        /// <summary>
        /// Returns null when range is null or the no-cells code is raised; the as-cast also turns
        /// any non-Worksheet result into null.
        /// </summary>
        public static Worksheet GetWorksheet(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetWorksheetDelegate;
                return PerformExcelApiFunction(_delegate, range, null) as Worksheet;
            }
        }

        public static Application GetApplication(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetApplicationDelegate;
                return PerformExcelApiFunction(_delegate, range, null) as Application;
            }
        }

        /// <summary>
        /// Returns the address in relative A1 form, such as B2:D5 rather than $B$2:$D$5, or null
        /// for a null range.
        /// </summary>
        public static string GetAddress(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetAddressDelegate;
                return (string)PerformExcelApiFunction(_delegate, range, null);
            }
        }

        public static Range GetRows(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetRowsDelegate;
                return PerformExcelApiFunction(_delegate, range, null) as Range;
            }
        }

        public static Range GetColumns(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetColumnsDelegate;
                return PerformExcelApiFunction(_delegate, range, null) as Range;
            }
        }

        public static Range GetCells(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetCellsDelegate;
                return PerformExcelApiFunction(_delegate, range, null) as Range;
            }
        }

        public static int GetCount(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetCountDelegate;
                // The unboxing cast throws NullReferenceException when PerformExcelApiFunction
                // yields null, which happens for a null range or a swallowed no-cells error.
                // GetRow and GetColumn behave the same way.
                return (int)PerformExcelApiFunction(_delegate, range, null);
            }
        }

        /// <summary>
        /// Row and Column give the first row and column of the range: for C5:E9, GetRow returns 5
        /// and GetColumn returns 3.
        /// </summary>
        public static int GetRow(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetRowDelegate;
                return (int)PerformExcelApiFunction(_delegate, range, null);
            }
        }

        public static int GetColumn(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetColumnDelegate;
                return (int)PerformExcelApiFunction(_delegate, range, null);
            }
        }

        /// <summary>
        /// Text is the displayed, formatted string. A null range gives null, because casting null
        /// to string succeeds.
        /// </summary>
        public static string GetText(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetTextDelegate;
                return (string)PerformExcelApiFunction(_delegate, range, null);
            }
        }

        public static object GetValue(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetValueDelegate;
                return PerformExcelApiFunction(_delegate, range, null);
            }
        }

        public static object GetValue2(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetValue2Delegate;
                return PerformExcelApiFunction(_delegate, range, null);
            }
        }

        public static object GetNumberFormat(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetNumberFormatDelegate;
                return PerformExcelApiFunction(_delegate, range, null);
            }
        }

        public static object GetFormula(this Range range)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetFormulaDelegate;
                return PerformExcelApiFunction(_delegate, range, null);
            }
        }

        /// <summary>
        /// Returns the cell at (rowNumber, columnNumber) counted from this range's top-left corner:
        /// for a range starting at C5, GetCell(1, 1) is C5 and GetCell(2, 3) is E6.
        /// </summary>
        public static Range GetCell(this Range range, long rowNumber, long columnNumber)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = RangeGetCellDelegate;
                // The indices are stored as boxed long, which RangeGetCellDelegate unboxes with
                // (long). An int stored here instead would make that unboxing throw
                // InvalidCastException.
                RangeGetCellParameters[0] = rowNumber;
                RangeGetCellParameters[1] = columnNumber;
                return PerformExcelApiFunction(_delegate, range, RangeGetCellParameters) as Range;
            }
        }

        /// <summary>
        /// startCell and endCell go unchanged to Worksheet.get_Range, so each may be an address
        /// string or a Range; for example ("A1", "C3") gives A1:C3.
        /// </summary>
        public static Range GetRange(this Worksheet worksheet, object startCell, object endCell)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetGetRangeDelegate;
                WorksheetGetRangeParameters[0] = startCell;
                WorksheetGetRangeParameters[1] = endCell;
                return PerformExcelApiFunction(_delegate, worksheet, WorksheetGetRangeParameters) as Range;
            }
        }

        /// <summary>
        /// Unlike the Range overload, rows and columns are counted from the sheet's cell A1.
        /// </summary>
        public static Range GetCell(this Worksheet worksheet, long rowNumber, long columnNumber)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetGetCellDelegate;
                WorksheetGetCellParameters[0] = rowNumber;
                WorksheetGetCellParameters[1] = columnNumber;
                return PerformExcelApiFunction(_delegate, worksheet, WorksheetGetCellParameters) as Range;
            }
        }

        public static Range GetCells(this Worksheet worksheet)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetGetCellsDelegate;
                return PerformExcelApiFunction(_delegate, worksheet, null) as Range;
            }
        } 

        public static Range GetUsedRange(this Worksheet worksheet)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetGetUsedRangeDelegate;
                return PerformExcelApiFunction(_delegate, worksheet, null) as Range;
            }
        } 

        public static CustomProperties GetCustomProperties(this Worksheet worksheet)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetGetCustomPropertiesDelegate;
                return PerformExcelApiFunction(_delegate, worksheet, null) as CustomProperties;
            }
        }

        public static string GetName(this Worksheet worksheet)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetGetNameDelegate;
                return (string)PerformExcelApiFunction(_delegate, worksheet, null);
            }
        }

        public static void SetName(this Worksheet worksheet, string worksheetName)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetSetNameDelegate;
                WorksheetSetNameParameters[0] = worksheetName;
                PerformExcelApiFunction(_delegate, worksheet, WorksheetSetNameParameters);
            }
        }

        /// <summary>
        /// The delegate returns the visibility as its enum name, and this method parses it back
        /// ignoring case, so xlSheetHidden round-trips to xlSheetHidden. When the call yields null,
        /// TryParse fails and the result is the enum's zero value.
        /// </summary>
        public static XlSheetVisibility GetVisiblity(this Worksheet worksheet)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetGetVisibilityDelegate;
                _returnString = (string)PerformExcelApiFunction(_delegate, worksheet, null);
                Enum.TryParse(_returnString, true, out _returnVisibility);
                return _returnVisibility;
            }
        }

        /// <summary>
        /// The enum is boxed into the array and unboxed back to XlSheetVisibility by
        /// WorksheetSetVisibilityDelegate.
        /// </summary>
        public static void SetVisiblity(this Worksheet worksheet, XlSheetVisibility visibility)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetSetVisibilityDelegate;
                WorksheetSetVisibilityParameters[0] = visibility;
                PerformExcelApiFunction(_delegate, worksheet, WorksheetSetVisibilityParameters);
            }
        }

        public static void SetEnableCalculation(this Worksheet worksheet, bool enableCalculation)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetSetEnableCalculationDelegate;
                WorksheetSetEnableCalculationParameters[0] = enableCalculation;
                PerformExcelApiFunction(_delegate, worksheet, WorksheetSetEnableCalculationParameters);
            }
        }

        public static void DoCalculate(this Worksheet worksheet)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetCalculateDelegate;
                PerformExcelApiFunction(_delegate, worksheet, null);
            }
        }

        /// <summary>
        /// Adds a sheet with every Sheets.Add argument left at its default and returns it as a
        /// Worksheet.
        /// </summary>
        public static Worksheet AddWorksheet(this Sheets sheets)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = SheetsAddWorksheetDelegate;
                return PerformExcelApiFunction(_delegate, sheets, null) as Worksheet;
            }
        }

        /// <summary>
        /// Finds a worksheet by name with a linear scan instead of indexing Sheets by name, and
        /// returns null when nothing matches.
        /// </summary>
        public static Worksheet GetWorksheet(this Sheets sheets, string worksheetName)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorksheetsGetWorksheetDelegate;
                WorksheetsGetWorksheetParameters[0] = worksheetName;
                return PerformExcelApiFunction(_delegate, sheets, WorksheetsGetWorksheetParameters) as Worksheet;
            }
        }

        public static Sheets GetWorksheets(this Workbook workbook)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorkbookGetWorksheetsDelegate;
                return PerformExcelApiFunction(_delegate, workbook, null) as Sheets;
            }
        }

        public static Names GetNames(this Workbook workbook)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorkbookGetNamesDelegate;
                return PerformExcelApiFunction(_delegate, workbook, null) as Names;
            }
        }

        public static string GetName(this Workbook workbook)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorkbookGetNameDelegate;
                return (string)PerformExcelApiFunction(_delegate, workbook, null);
            }
        }

        /// <summary>
        /// Setting Saved to true marks the workbook as unchanged, so Excel does not ask to save it
        /// when it closes.
        /// </summary>
        public static void SetSaved(this Workbook workbook, bool savedValue)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = WorkbookSetSavedDelegate;
                WorkbookSetSavedParameters[0] = savedValue;
                PerformExcelApiFunction(_delegate, workbook, WorkbookSetSavedParameters);
            }
        }

        public static Range GetRefersToRange(this Name name)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = NameGetRefersToRangeDelegate;
                return PerformExcelApiFunction(_delegate, name, null) as Range;
            }
        }

        public static Workbook GetActiveWorkbook(this Application application)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = ApplicationGetActiveWorkbookDelegate;
                return PerformExcelApiFunction(_delegate, application, null) as Workbook;
            }
        }

        /// <summary>
        /// Returns null when the active sheet is not a Worksheet, because the delegate uses an
        /// as-cast.
        /// </summary>
        public static Worksheet GetActiveSheet(this Application application)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = ApplicationGetActiveSheetDelegate;
                return PerformExcelApiFunction(_delegate, application, null) as Worksheet;
            }
        }

        /// <summary>
        /// Returns null when the current selection is not a Range, for the same as-cast reason.
        /// </summary>
        public static Range GetSelection(this Application application)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = ApplicationGetSelectionDelegate;
                return PerformExcelApiFunction(_delegate, application, null) as Range;
            }
        }

        /// <summary>
        /// Application.Worksheets refers to the active workbook's worksheets, so this gives the
        /// same collection as GetActiveWorkbook().GetWorksheets() while a workbook is active.
        /// </summary>
        public static Sheets GetWorksheets(this Application application)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = ApplicationGetWorksheetsDelegate;
                return PerformExcelApiFunction(_delegate, application, null) as Sheets;
            }
        }

        public static Workbooks GetWorkbooks(this Application application)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = ApplicationGetWorkbooksDelegate;
                return PerformExcelApiFunction(_delegate, application, null) as Workbooks;
            }
        }

        public static object SetScreenUpdate(this Application application, bool updateFlag)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = ApplicationSetScreenUpdating;
                // Builds a fresh one-element array instead of using a shared static one.
                var args = new object[] {updateFlag};
                PerformExcelApiFunction(_delegate, application, args);
            }
            // The method returns null whenever the call completes, whatever value the Excel call
            // produced.
            return null;
        }

        public static CommandBars GetCommandBars(this Application application)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = ApplicationGetCommandBarsDelegate;
                return PerformExcelApiFunction(_delegate, application, null) as CommandBars;
            }
        }

        public static string GetName(this CustomProperty customProperty)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CustomPropertyGetNameDelegate;
                return (string)PerformExcelApiFunction(_delegate, customProperty, null);
            }
        }

        public static object GetValue(this CustomProperty customProperty)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CustomPropertyGetValueDelegate;
                return PerformExcelApiFunction(_delegate, customProperty, null);
            }
        }

        public static void SetValue(this CustomProperty customProperty, object value)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CustomPropertySetValueDelegate;
                CustomPropertySetValueParameters[0] = value;
                PerformExcelApiFunction(_delegate, customProperty, CustomPropertySetValueParameters);
            }
        }

        /// <summary>
        /// Adds a custom property with the given name and value. Both go through
        /// CustomPropertiesAddPropertyParameters, and the delegate acts only when two entries are
        /// present.
        /// </summary>
        public static void AddProperty(this CustomProperties customProperties, string name, object value)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CustomPropertiesAddPropertyDelegate;
                CustomPropertiesAddPropertyParameters[0] = name;
                CustomPropertiesAddPropertyParameters[1] = value;
                PerformExcelApiFunction(_delegate, customProperties, CustomPropertiesAddPropertyParameters);
            }
        }

        public static CommandBarButton AddButton(this CommandBar commandBar)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarAddButtonDelegate;
                return PerformExcelApiFunction(_delegate, commandBar, null) as CommandBarButton;
            }
        }

        /// <summary>
        /// buttonName is matched against a control's Tag, not its caption.
        /// </summary>
        public static CommandBarButton FindButton(this CommandBar commandBar, string buttonName)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarFindButtonDelegate;
                CommandBarFindButtonParameters[0] = buttonName;
                return PerformExcelApiFunction(_delegate, commandBar, CommandBarFindButtonParameters) as CommandBarButton;
            }
        }

        public static CommandBarPopup FindPopup(this CommandBar commandBar, string popupName)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarFindPopupDelegate;
                CommandBarFindPopupParameters[0] = popupName;
                return PerformExcelApiFunction(_delegate, commandBar, CommandBarFindPopupParameters) as CommandBarPopup;
            }
        }

        /// <summary>
        /// A null beforeIndex lets Office choose the position; a number is passed as the Before
        /// position.
        /// </summary>
        public static CommandBarPopup AddPopup(this CommandBar commandBar, int? beforeIndex)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarAddPopupDelegate;
                CommandBarAddPopupParameters[0] = beforeIndex;
                return PerformExcelApiFunction(_delegate, commandBar, CommandBarAddPopupParameters) as CommandBarPopup;
            }
        }

        public static CommandBarControls GetControls(this CommandBar commandBar)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarGetControlsDelegate;
                return PerformExcelApiFunction(_delegate, commandBar, null) as CommandBarControls;
            }
        }

        public static CommandBar GetActiveMenuBar(this CommandBars commandBars)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarsGetActiveMenuBarDelegate;
                return PerformExcelApiFunction(_delegate, commandBars, null) as CommandBar;
            }
        }

        public static CommandBarButton AddButton(this CommandBarPopup commandBarPopup)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarPopupAddButtonDelegate;
                return PerformExcelApiFunction(_delegate, commandBarPopup, null) as CommandBarButton;
            }
        }

        public static CommandBarPopup AddPopup(this CommandBarPopup commandBarPopup)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarPopupAddPopupDelegate;
                return PerformExcelApiFunction(_delegate, commandBarPopup, null) as CommandBarPopup;
            }
        }

        /// <summary>
        /// The as-cast gives the argument the static type CommandBarControl, so overload resolution
        /// picks the locked CommandBarControl version instead of this method calling itself.
        /// SetCaption, SetTag and the CommandBarButton forwarders use the same pattern.
        /// </summary>
        public static void SetEnabled(this CommandBarPopup commandBarPopup, bool enabled)
        {
            SetEnabled(commandBarPopup as CommandBarControl, enabled);
        }

        public static void SetCaption(this CommandBarPopup commandBarPopup, string caption)
        {
            SetCaption(commandBarPopup as CommandBarControl, caption);
        }

        public static void SetTag(this CommandBarPopup commandBarPopup, string tag)
        {
            SetTag(commandBarPopup as CommandBarControl, tag);
        }

        public static CommandBarControls GetControls(this CommandBarPopup commandBarPopup)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarPopupGetControlsDelegate;
                return PerformExcelApiFunction(_delegate, commandBarPopup, null) as CommandBarControls;
            }
        }

        public static void DeleteButton(this CommandBarButton commandBarButton)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarButtonDeleteDelegate;
                PerformExcelApiFunction(_delegate, commandBarButton, null);
            }
        }

        public static void SetEnabled(this CommandBarButton commandBarButton, bool enabled)
        {
            SetEnabled(commandBarButton as CommandBarControl, enabled);
        }

        public static void SetBeginGroup(this CommandBarButton commandBarButton, bool beginGroup)
        {
            SetBeginGroup(commandBarButton as CommandBarControl, beginGroup);
        }

        public static void SetCaption(this CommandBarButton commandBarButton, string caption)
        {
            SetCaption(commandBarButton as CommandBarControl, caption);
        }

        public static void SetTag(this CommandBarButton commandBarButton, string tag)
        {
            SetTag(commandBarButton as CommandBarControl, tag);
        }

        public static void SetStyle(this CommandBarButton commandBarButton, MsoButtonStyle style)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarButtonSetStyleDelegate;
                CommandBarButtonSetStyleParameters[0] = style;
                PerformExcelApiFunction(_delegate, commandBarButton, CommandBarButtonSetStyleParameters);
            }
        }

        /// <summary>
        /// Subscribes clickEventHandler to the button's ClickEvent through the shared argument
        /// array and the retry loop.
        /// </summary>
        public static void AddClickEventHandler(this CommandBarButton commandBarButton, CommandBarButton_ClickEventHandler clickEventHandler)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarButtonAddClickEventHandlerDelegate;
                CommandBarButtonAddClickEventParameters[0] = clickEventHandler;
                PerformExcelApiFunction(_delegate, commandBarButton, CommandBarButtonAddClickEventParameters);
            }
        }

        public static bool GetEnabled(this CommandBarControl commandBarControl)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarControlGetEnabledDelegate;
                // The bool unboxing throws NullReferenceException when the control is null,
                // because PerformExcelApiFunction then returns null.
                return (bool)PerformExcelApiFunction(_delegate, commandBarControl, null);
            }
        }

        public static string GetTag(this CommandBarControl commandBarControl)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarControlGetTagDelegate;
                return (string)PerformExcelApiFunction(_delegate, commandBarControl, null);
            }
        }

        /// <summary>
        /// CommandBarControlSetEnabledDelegate is listed in NoNeedRetryFunction, so any
        /// COMException here ends the call with no retry and no log entry. A failed enable or
        /// disable therefore leaves the control unchanged and the caller sees no error.
        /// </summary>
        public static void SetEnabled(this CommandBarControl commandBarControl, bool enabled)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarControlSetEnabledDelegate;
                CommandBarControlSetEnabledParameters[0] = enabled;
                PerformExcelApiFunction(_delegate, commandBarControl, CommandBarControlSetEnabledParameters);
            }
        }

        public static void SetBeginGroup(this CommandBarControl commandBarControl, bool beginGroup)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarControlSetBeginGroupDelegate;
                CommandBarControlSetBeginGroupParameters[0] = beginGroup;
                PerformExcelApiFunction(_delegate, commandBarControl, CommandBarControlSetBeginGroupParameters);
            }
        }

        public static void SetCaption(this CommandBarControl commandBarControl, string caption)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarControlSetCaptionDelegate;
                CommandBarControlSetCaptionParameters[0] = caption;
                PerformExcelApiFunction(_delegate, commandBarControl, CommandBarControlSetCaptionParameters);
            }
        }

        public static void SetTag(this CommandBarControl commandBarControl, string tag)
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = CommandBarControlSetTagDelegate;
                CommandBarControlSetTagParameters[0] = tag;
                PerformExcelApiFunction(_delegate, commandBarControl, CommandBarControlSetTagParameters);
            }
        }

        /// <summary>
        /// There is no target object here, so the call goes straight to
        /// PerformExcelApiFunctionCalled, which does not return early for a null target.
        /// </summary>
        public static Application GetActiveInstance()
        {
            lock (ExcelApiExtensionLockObject)
            {
                _delegate = GetActiveInstanceDelegate;
                return PerformExcelApiFunctionCalled(_delegate, null, null, 0) as Application;
            }
        }


        // This is the final 'executable' surrogate/proxy code of the extension that actually performs the task.
        private static object RangeSetValueDelegate(object range, object[] parameters)
        {
            // parameters is read without a null check, so these setters depend on their wrapper
            // passing its static array. An empty array makes the delegate do nothing and return
            // null.
            if (parameters.Length != 0)
            {
                // _returnRange is reused here only as scratch space for the cast target.
                _returnRange = (Range)range;
                _returnRange.Value = parameters[0];
            }
            return null;
        }

        private static object RangeSetValue2Delegate(object range, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                var rangeObject = (Range)range;
                rangeObject.Value2 = parameters[0];
            }
            return null;
        }

        private static object RangeClearContentsDelegate(object range, object[] parameters)
        {
            // Delegates without arguments ignore parameters, which their wrappers pass as null.
            var rangeObject = (Range)range;
            rangeObject.ClearContents();
            return null;
        }

        private static object RangeClearCommentsDelegate(object range, object[] parameters)
        {
            var rangeObject = (Range)range;
            rangeObject.ClearComments();
            return null;
        }

        private static object RangeAddCommentDelegate(object range, object[] parameters)
        {
            // All three entries are needed; with fewer, the delegate adds nothing and returns
            // null.
            if (parameters.Length > 2)
            {
                _paramComment = (string)parameters[0] ;
                _paramClearComments = (bool) parameters[1];
                _paramRemoveCarriageReturn = (bool) parameters[2];
                // Clearing runs before adding, so after a call with clearComments true the range
                // holds only the new comment.
                if (_paramClearComments)
                {
                    ((Range)range).ClearComments();
                }
                // A null or empty comment adds nothing; together with clearComments, the call then
                // only removes comments.
                if (!String.IsNullOrEmpty(_paramComment))
                {
                    // Removing carriage returns turns Windows line endings into line feeds:
                    // "a\r\nb" becomes "a\nb".
                    var comment = _paramRemoveCarriageReturn ? _paramComment.Replace("\r", String.Empty) : _paramComment;
                    ((Range)range).AddComment(comment);
                }           
            }
            return null;
        }

        private static object RangeSetFormulaDelegate(object range, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                var rangeObject = (Range)range;
                rangeObject.Formula = parameters[0];
            }
            return null;  
        }

        private static object RangeSetNumberFormatDelegate(object range, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                var rangeObject = (Range)range;
                rangeObject.NumberFormat = parameters[0];
            }
            return null;
        }

        /// <summary>
        /// Declared to return Range; the method group still converts to Func&lt;object, object[],
        /// object&gt; because C# lets a reference-type return widen to object. Delegates that yield
        /// ints or bools are declared to return object, since that conversion does not cover value
        /// types.
        /// </summary>
        private static Range RangeResizeDelegate(object range, object[] parameters)
        {
            if (parameters.Length > 1)
            {
                var rangeObject = (Range)range;
                _returnRange = rangeObject.Resize(parameters[0], parameters[1]);
                return _returnRange;
            }
            return null; // won't happen
        }

        private static object RangeSetInteriorColorDelegate(object range, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                // The Interior wrapper is fetched, its Color set to the OLE integer built in
                // SetInteriorColor, and then disposed within the same attempt.
                _interior = ((Range)range).Interior;
                _interior.Color = parameters[0];
                _interior.Dispose();
            }
            return null;
        }

        private static object RangeSetFontColorDelegate(object range, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                _font = ((Range)range).Font;
                _font.Color = parameters[0];
                _font.Dispose();
            }
            return null;
        }

        private static object RangeClearAllColorDelegate(object range, object[] parameters)
        {
            _interior = ((Range) range).Interior;
            // The interior and the font are each fetched, changed and disposed in turn within one
            // attempt, so a transient failure in the font part also repeats the interior reset on
            // the retry.
            _interior.ColorIndex = 0;
            _interior.Dispose();
            _font = ((Range)range).Font;
            _font.ColorIndex = 1;
            _font.FontStyle = global::System.Drawing.FontStyle.Regular;
            _font.Dispose();
            return null;
        }

        private static object RangeColumnsAutofitDelegate(object range, object[] parameters)
        {   
            // Calls the public GetColumns, which takes ExcelApiExtensionLockObject again on the
            // same thread and runs its own PerformExcelApiFunction. The lock is re-entrant, and
            // the nested call resets _retryCount and overwrites _delegate and _returnObject
            // without affecting this attempt, whose delegate and count are held in locals.
            _columns = GetColumns((Range)range);
            _columns.AutoFit();
            // After AutoFit, each column's width is read back, and any width below 8.43 is raised
            // to 8.43: a column autofitted to 5.2 ends at 8.43, while one at 12 stays at 12.
            foreach (Range column in _columns)
            {
                try
                {
                    // The width is converted through its string form, and any exception from
                    // reading, converting or writing it is swallowed so the remaining columns are
                    // still processed.
                    if(Convert.ToDouble(column.ColumnWidth.ToString()) < 8.43)
                        column.ColumnWidth = 8.43;
                }
                catch
                {                
                }
            }
            _columns.Dispose();
            return null;
        }

        private static object RangeSetHorizontalAlignmentDelegate(object range, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                ((Range)range).HorizontalAlignment = parameters[0];
            }
            return null;
        }

        private static object RangeSetWrapTextDelegate(object range, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                ((Range)range).WrapText = (bool) parameters[0];
            }
            return null;
        }

        private static object RangeSetUseStandardHeightDelegate(object range, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                ((Range)range).UseStandardHeight = (bool)parameters[0];
            }
            return null;
        }


        private static object RangeClearFormatsDelegate(object range, object[] parameters)
        {
            ((Range)range).ClearFormats();
            return null;
        }

        private static object RangeClearDelegate(object range, object[] parameters)
        {
            ((Range)range).Clear();
            return null;
        }

        private static Worksheet RangeGetWorksheetDelegate(object range, object[] parameters)
        {
            _returnWorksheet = ((Range)range).Worksheet;
            return _returnWorksheet;
        }

        private static Application RangeGetApplicationDelegate(object range, object[] parameters)
        {
            _returnApplication = ((Range)range).Application;
            return _returnApplication;
        }

        private static string RangeGetAddressDelegate(object range, object[] parameters)
        {
            _returnString = ((Range)range).get_Address(false, false, XlReferenceStyle.xlA1);
            return _returnString;
        }

        private static Range RangeGetRowsDelegate(object range, object[] parameters)
        {
            _returnRange = ((Range)range).Rows;
            return _returnRange;
        }

        private static Range RangeGetColumnsDelegate(object range, object[] parameters)
        {
            _returnRange = ((Range) range).Columns;
            return _returnRange;
        }

        private static Range RangeGetCellsDelegate(object range, object[] parameters)
        {
            _returnRange = ((Range)range).Cells;
            return _returnRange;
        }

        /// <summary>
        /// Returns object so the boxed int fits Func&lt;object, object[], object&gt;; _returnInt
        /// serves only as scratch space.
        /// </summary>
        private static object RangeGetCountDelegate(object range, object[] parameters)
        {
            _returnInt = ((Range) range).Count;
            return _returnInt;
        }

        private static object RangeGetRowDelegate(object range, object[] parameters)
        {
            _returnInt = ((Range)range).Row;
            return _returnInt;
        }

        private static object RangeGetColumnDelegate(object range, object[] parameters)
        {
            _returnInt = ((Range)range).Column;
            return _returnInt;
        }

        private static string RangeGetTextDelegate(object range, object[] parameters)
        {
            _returnString = (string)((Range)range).Text;
            return _returnString;
        }

        private static object RangeGetValueDelegate(object range, object[] parameters)
        {
            _returnObject = ((Range)range).Value;
            return _returnObject;
        }

        private static object RangeGetValue2Delegate(object range, object[] parameters)
        {
            _returnObject = ((Range)range).Value2;
            return _returnObject;
        }

        private static object RangeGetNumberFormatDelegate(object range, object[] parameters)
        {
            _returnObject = ((Range)range).NumberFormat;
            return _returnObject;
        }

        private static object RangeGetFormulaDelegate(object range, object[] parameters)
        {
            _returnObject = ((Range)range).Formula;
            return _returnObject;
        }

        private static Range RangeGetCellDelegate(object range, object[] parameters)
        {
            if (parameters.Length > 1)
            {
                _returnRange = ((Range)range).Cells[(long)parameters[0],(long)parameters[1]];
                return _returnRange;
            }
            return null; // won't happen
        }

        private static Range WorksheetGetRangeDelegate(object worksheet, object[] parameters)
        {
            if (parameters.Length > 1)
            {
                var worksheetObject = (Worksheet)worksheet;
                _returnRange = worksheetObject.get_Range(parameters[0], parameters[1]);
                return _returnRange;
            }
            return null; // won't happen
        }    
        
        private static Range WorksheetGetCellDelegate(object worksheet, object[] parameters)
        {
            if (parameters.Length > 1)
            {
                var worksheetObject = (Worksheet)worksheet;
                _returnRange = worksheetObject.Cells[(long)parameters[0],(long)parameters[1]];
                return _returnRange;
            }
            return null; // won't happen
        }

        private static Range WorksheetGetCellsDelegate(object worksheet, object[] parameters)
        {
            var worksheetObject = (Worksheet)worksheet;
            _returnRange = worksheetObject.Cells;
            return _returnRange;
        }

        private static Range WorksheetGetUsedRangeDelegate(object worksheet, object[] parameters)
        {
            var worksheetObject = (Worksheet)worksheet;
            _returnRange = worksheetObject.UsedRange;
            return _returnRange;
        }

        private static CustomProperties WorksheetGetCustomPropertiesDelegate(object worksheet, object[] parameters)
        {
            _returnCustomProperties = ((Worksheet)worksheet).CustomProperties;
            return _returnCustomProperties;
        }

        private static string WorksheetGetNameDelegate(object worksheet, object[] parameters)
        {
            _returnString = ((Worksheet)worksheet).Name;
            return _returnString;
        }

        private static object WorksheetSetNameDelegate(object worksheet, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                ((Worksheet)worksheet).Name = (string)parameters[0];
            }
            return null;
        }

        /// <summary>
        /// Returns the enum's name as a string, which GetVisiblity parses back. A method returning
        /// XlSheetVisibility would not convert to Func&lt;object, object[], object&gt;, because
        /// return-type variance covers only reference types.
        /// </summary>
        private static string WorksheetGetVisibilityDelegate(object worksheet, object[] parameters)
        {
            _returnVisibility = ((Worksheet) worksheet).Visible;
            return _returnVisibility.ToString();
        }

        private static object WorksheetSetVisibilityDelegate(object worksheet, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                ((Worksheet)worksheet).Visible = (XlSheetVisibility) parameters[0];
            }
            return null;
        }

        private static object WorksheetSetEnableCalculationDelegate(object worksheet, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                ((Worksheet)worksheet).EnableCalculation = (bool)parameters[0];
            }
            return null;
        }

        private static object WorksheetCalculateDelegate(object worksheet, object[] parameters)
        {
            ((Worksheet)worksheet).Calculate();
            return null;
        }

        private static Worksheet SheetsAddWorksheetDelegate(object sheets, object[] parameters)
        {
            // The result of Sheets.Add is cast directly to Worksheet, so a non-Worksheet result
            // would raise InvalidCastException, which the retry loop does not catch.
            _returnWorksheet = (Worksheet)((Sheets) sheets).Add();
            return _returnWorksheet;
        }

        private static string RemoveEscapeCharsFromSheetName(string sheetName)
        {
            // Only leading and trailing spaces and apostrophes are removed: " 'My Sheet' " becomes
            // "My Sheet", while "Bob's Data" stays unchanged.
            sheetName = sheetName.Trim(new char[] { ' ', '\'' });
            return sheetName;
        }

        private static Worksheet WorksheetsGetWorksheetDelegate(object sheets, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                try
                {
                    var sheetsObject = sheets as Sheets;
                    var foundWorksheet = false;
                    // Scans the sheets in order and stops at the first match, so when several
                    // names differ only in case or in surrounding quotes and spaces, the earliest
                    // sheet wins.
                    foreach (var sheet in sheetsObject)
                    {
                        var worksheet = sheet as Worksheet;
                        // Only the sheet's own name is trimmed; the requested name is compared as
                        // given, ignoring case under the current culture. So "data" finds a sheet
                        // named " 'Data' ", but " data" finds nothing.
                        if (RemoveEscapeCharsFromSheetName(worksheet.Name).Equals((string) parameters[0],
                            StringComparison.CurrentCultureIgnoreCase))
                        {
                            _returnWorksheet = worksheet;
                            foundWorksheet = true;
                            break;
                        }
                    }

                    if (!foundWorksheet)
                    {
                        return null;
                    }
                }
                catch (COMException comException)
                {
                    // DISP_E_BADINDEX during the scan counts as not found. Every other
                    // COMException goes back to PerformExcelApiFunctionCalled, which may retry the
                    // whole scan.
                    if (comException.HResult == unchecked((int) DISP_E_BADINDEX) ||
                        comException.GetBaseException().HResult == unchecked((int) DISP_E_BADINDEX))
                    {
                        return null;
                    }

                    throw;
                }

                return _returnWorksheet;
            }
            return null; // won't happen
        }

        private static Sheets WorkbookGetWorksheetsDelegate(object workbook, object[] parameters)
        {
            _returnSheets = ((Workbook)workbook).Worksheets;
            return _returnSheets;
        }

        private static Names WorkbookGetNamesDelegate(object workbook, object[] parameters)
        {
            _returnNames = ((Workbook)workbook).Names;
            return _returnNames;
        }

        private static string WorkbookGetNameDelegate(object workbook, object[] parameters)
        {
            _returnString = ((Workbook)workbook).Name;
            return _returnString;
        }

        private static object WorkbookSetSavedDelegate(object workbook, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                ((Workbook)workbook).Saved = (bool)parameters[0];
            }
            return null;
        }

        private static Range NameGetRefersToRangeDelegate(object name, object[] parameters)
        {
            _returnRange = ((Name)name).RefersToRange;
            return _returnRange;
        }

        private static Workbook ApplicationGetActiveWorkbookDelegate(object application, object[] parameters)
        {
            _returnWorkbook = ((Application) application).ActiveWorkbook;
            return _returnWorkbook;
        }

        private static Worksheet ApplicationGetActiveSheetDelegate(object application, object[] parameters)
        {
            // The as-cast leaves null when the active sheet is not a Worksheet.
            _returnWorksheet = ((Application)application).ActiveSheet as Worksheet;
            return _returnWorksheet;
        }

        private static Range ApplicationGetSelectionDelegate(object application, object[] parameters)
        {
            _returnRange = ((Application)application).Selection as Range;
            return _returnRange;
        }

        private static Sheets ApplicationGetWorksheetsDelegate(object application, object[] parameters)
        {
            _returnSheets = ((Application)application).Worksheets;
            return _returnSheets;
        }

        private static Workbooks ApplicationGetWorkbooksDelegate(object application, object[] parameters)
        {
            _returnWorkbooks = ((Application) application).Workbooks;
            return _returnWorkbooks;
        }

        /// <summary>
        /// Ignores both arguments; the result comes from NetOffice's static
        /// Application.GetActiveInstance.
        /// </summary>
        private static Application GetActiveInstanceDelegate(object notUsed, object[] parameters)
        {
            _returnApplication = Application.GetActiveInstance();
            return _returnApplication;
        }

        private static object ApplicationSetScreenUpdating(object application, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                ((Application) application).ScreenUpdating = (bool) parameters[0];
            }
            return null;
        }

        private static CommandBars ApplicationGetCommandBarsDelegate(object application, object[] parameters)
        {
            _returnCommandBars = ((Application) application).CommandBars;
            return _returnCommandBars;
        }

        private static string CustomPropertyGetNameDelegate(object customProperty, object[] parameters)
        {
            _returnString = ((CustomProperty) customProperty).Name;
            return _returnString;
        }

        private static object CustomPropertyGetValueDelegate(object customProperty, object[] parameters)
        {
            _returnObject = ((CustomProperty)customProperty).Value;
            return _returnObject;
        }

        private static object CustomPropertySetValueDelegate(object customProperty, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                ((CustomProperty) customProperty).Value = parameters[0];
            }
            return null;
        }

        private static object CustomPropertiesAddPropertyDelegate(object customProperties, object[] parameters)
        {
            if(parameters.Length > 1)
            {
                ((CustomProperties) customProperties).Add((string) parameters[0], parameters[1]);
            }
            return null;
        }

        private static object CommandBarAddButtonDelegate(object commandBar, object[] parameters)
        {
            // The Controls.Add arguments are Type, Id, Parameter, Before and Temporary. This call
            // adds a plain button at the default position with Temporary set to true, so Office
            // removes it when the application closes.
            _returnCommandBarButton = (CommandBarButton)((CommandBar) commandBar).Controls.Add(MsoControlType.msoControlButton, Missing.Value, Missing.Value, Missing.Value, true);
            return _returnCommandBarButton;
        }

        private static object CommandBarFindButtonDelegate(object commandBar, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                _returnString = (string)parameters[0];
                // FindControl's arguments are Type, Id, Tag, Visible and Recursive. Only Tag is
                // given here, so buttonName is matched against control tags on this bar's top
                // level, since Recursive is false. A match that is not a CommandBarButton comes
                // back as null.
                _returnCommandBarButton = ((CommandBar)commandBar).FindControl(Missing.Value, Missing.Value, _returnString, Missing.Value, false) as CommandBarButton;
                return _returnCommandBarButton;
            }
            return null; // won't happen
        }

        private static object CommandBarFindPopupDelegate(object commandBar, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                _returnString = (string)parameters[0];
                // Unlike FindButton, this limits the type to popups, requires the control to be
                // visible, and searches recursively through sub-controls.
                _returnCommandBarPopup = ((CommandBar)commandBar).FindControl(MsoControlType.msoControlPopup, Missing.Value, _returnString, true, true) as CommandBarPopup;
                return _returnCommandBarPopup;
            }
            return null; // won't happen
        }

        private static object CommandBarAddPopupDelegate(object commandBar, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                _tempNullableInt = (int?) parameters[0];
                // Boxing a null int? yields null, so ?? substitutes Missing.Value and Office picks
                // the position; a beforeIndex of 3 is passed as Before = 3.
                _returnCommandBarPopup = (CommandBarPopup)((CommandBar)commandBar).Controls.Add(MsoControlType.msoControlPopup, Missing.Value, Missing.Value, (object)_tempNullableInt ?? Missing.Value, true);
                return _returnCommandBarPopup;
            }
            return null; // won't happen
        }

        private static object CommandBarGetControlsDelegate(object commandBar, object[] parameters)
        {
            _returnCommandBarControls = ((CommandBar)commandBar).Controls;
            return _returnCommandBarControls;
        }

        private static object CommandBarsGetActiveMenuBarDelegate(object commandBars, object[] parameters)
        {
            _returnCommandBar = ((CommandBars) commandBars).ActiveMenuBar;
            return _returnCommandBar;
        }

        private static object CommandBarPopupAddButtonDelegate(object commandBarPopup, object[] parameters)
        {       
            // Popup children are added with Temporary omitted, unlike in
            // CommandBarAddButtonDelegate, which passes true.
            _returnCommandBarButton = (CommandBarButton)((CommandBarPopup)commandBarPopup).Controls.Add(MsoControlType.msoControlButton, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            return _returnCommandBarButton;
        }

        private static object CommandBarPopupAddPopupDelegate(object commandBarPopup, object[] parameters)
        {
            _returnCommandBarPopup = (CommandBarPopup)((CommandBarPopup)commandBarPopup).Controls.Add(MsoControlType.msoControlPopup, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            return _returnCommandBarPopup;
        }

        private static object CommandBarPopupGetControlsDelegate(object commandBarPopup, object[] parameters)
        {
            _returnCommandBarControls = ((CommandBarPopup)commandBarPopup).Controls;
            return _returnCommandBarControls;
        }

        /// <summary>
        /// Delete is called with its Temporary argument omitted.
        /// </summary>
        private static object CommandBarButtonDeleteDelegate(object commandBarButton, object[] parameters)
        {
            ((CommandBarButton)commandBarButton).Delete(Missing.Value);
            return null;
        }

        private static object CommandBarButtonSetStyleDelegate(object commandBarButton, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                _tempMsoButtonStyle = (MsoButtonStyle)parameters[0];
                ((CommandBarButton)commandBarButton).Style = _tempMsoButtonStyle;
            }
            return null;
        }

        private static object CommandBarButtonAddClickEventHandlerDelegate(object commandBarButton, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                _tempCommandBarButtonClickEventHandler = (CommandBarButton_ClickEventHandler) parameters[0];
                ((CommandBarButton)commandBarButton).ClickEvent += _tempCommandBarButtonClickEventHandler;
            }
            return null;
        }

        /// <summary>
        /// This method's name is listed in NoNeedRetryFunction; renaming it changes the error
        /// handling of every SetEnabled overload.
        /// </summary>
        private static object CommandBarControlSetEnabledDelegate(object commandBarControl, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                _tempBool = (bool)parameters[0];
                ((CommandBarControl)commandBarControl).Enabled = _tempBool;
            }
            return null;
        }
        
        private static object CommandBarControlSetBeginGroupDelegate(object commandBarControl, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                _tempBool = (bool)parameters[0];
                ((CommandBarControl)commandBarControl).BeginGroup = _tempBool;
            }
            return null;
        }

        private static object CommandBarControlSetCaptionDelegate(object commandBarControl, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                _returnString = (string) parameters[0];
                ((CommandBarControl)commandBarControl).Caption = _returnString;
            }
            return null;
        }

        private static object CommandBarControlSetTagDelegate(object commandBarControl, object[] parameters)
        {
            if (parameters.Length != 0)
            {
                _returnString = (string)parameters[0];
                ((CommandBarControl)commandBarControl).Tag = _returnString;
            }
            return null;
        }

        /// <summary>
        /// Returns the bool boxed as object, for the same delegate-type reason as
        /// RangeGetCountDelegate.
        /// </summary>
        private static object CommandBarControlGetEnabledDelegate(object commandBarControl, object[] parameters)
        {
            _tempBool = ((CommandBarControl) commandBarControl).Enabled;
            return _tempBool;
        }

        private static object CommandBarControlGetTagDelegate(object commandBarControl, object[] parameters)
        {
            _returnString = ((CommandBarControl)commandBarControl).Tag;
            return _returnString;
        }
    }
}
