// Stand-in for Excel-DNA's ExcelDnaUtil and ExcelAsyncUtil (ExcelDna.Integration.dll): the host's Application, queued macros, observed calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExcelDna.Integration
{
    public static class ExcelDnaUtil
    {
        /// <summary>The host's Application object (the NetOffice stand-in's Application).</summary>
        public static object Application
        {
            get { return ExcelHostBridge.Application; }
        }

        /// <summary>The host has no function wizard, so a function is never called from one.</summary>
        public static bool IsInFunctionWizard()
        {
            return false;
        }

        /// <summary>The handle of the host's main window (zero when it has none).</summary>
        public static IntPtr WindowHandle
        {
            get
            {
                object hwnd;
                return XlCall.TryExcel(XlCall.xlGetHwnd, out hwnd) == XlCall.XlReturn.XlReturnSuccess
                    ? new IntPtr(Convert.ToInt64(hwnd)) : IntPtr.Zero;
            }
        }
    }

    public static class ExcelAsyncUtil
    {
        /// <summary>Runs the action in the host's macro context, after the current calculation or command.</summary>
        public static void QueueAsMacro(ExcelAction action)
        {
            ExcelHostBridge.QueueMacro(action);
        }

        /// <summary>
        /// Starts the observable once per function name and parameters and returns its latest value (#N/A until the
        /// first one); each new value makes the host calculate the calling cells again. A completed call is dropped
        /// once its last value has been returned, so a later calculation starts it afresh.
        /// </summary>
        public static object Observe(string callerFunctionName, object callerParameters, ExcelObservableSource observableSource)
        {
            var key = callerFunctionName + "\u0001" + Describe(callerParameters);
            var caller = ExcelHostBridge.Caller();
            ObservedCall call;
            var isNew = false;
            lock (ObservedCall.Calls)
            {
                if (!ObservedCall.Calls.TryGetValue(key, out call))
                {
                    call = new ObservedCall();
                    ObservedCall.Calls[key] = call;
                    isNew = true;
                }
                if (caller != null)
                    call.Cells.Add(caller);
            }
            if (isNew)
                observableSource().Subscribe(call);
            lock (ObservedCall.Calls)
            {
                if (!call.HasValue)
                    return ExcelError.ExcelErrorNA;
                if (call.Completed)
                    ObservedCall.Calls.Remove(key);
                return call.Value;
            }
        }

        private static string Describe(object parameters)
        {
            var array = parameters as object[];
            if (array == null)
                return Convert.ToString(parameters);
            return string.Join("\u0002", array.Select(p => p == null ? "" : p.GetType().Name + ":" + Describe(p)));
        }
    }

    /// <summary>One observed call: its latest value and the cells that show it.</summary>
    internal class ObservedCall : IExcelObserver
    {
        internal static readonly Dictionary<string, ObservedCall> Calls = new Dictionary<string, ObservedCall>();

        public readonly HashSet<ExcelReference> Cells = new HashSet<ExcelReference>();
        public object Value;
        public bool HasValue;
        public bool Completed;

        public void OnNext(object value)
        {
            List<ExcelReference> cells;
            lock (Calls)
            {
                Value = RtdTopics.ToExcel(value);
                HasValue = true;
                cells = Cells.ToList();
            }
            ExcelHostBridge.MarkDirty(cells);
        }

        public void OnError(Exception exception)
        {
            List<ExcelReference> cells;
            lock (Calls)
            {
                Value = ExcelError.ExcelErrorValue;
                HasValue = true;
                Completed = true;
                cells = Cells.ToList();
            }
            ExcelHostBridge.MarkDirty(cells);
        }

        public void OnCompleted()
        {
            lock (Calls)
                Completed = true;
        }

        internal static bool AnyPending
        {
            get { lock (Calls) return Calls.Values.Any(c => !c.HasValue); }
        }
    }
}
