// Stand-in for the link between Excel-DNA and Excel: the host program (stubs/ExcelHost) plays Excel and answers through this bridge.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ExcelHost")]
[assembly: InternalsVisibleTo("CommodityAddIn.Tests")]

namespace ExcelDna.Integration
{
    /// <summary>Excel's C API as the host answers it: xlf/xlc/xl calls with their arguments.</summary>
    internal interface IExcelHost
    {
        XlCall.XlReturn Call(int xlFunction, object[] parameters, out object result);
    }

    /// <summary>The host's entry points: it sets Host and Application, tells which cell it calculates, and runs what waits.</summary>
    internal static class ExcelHostBridge
    {
        internal static IExcelHost Host;
        internal static object Application;

        private static readonly ConcurrentQueue<ExcelAction> Macros = new ConcurrentQueue<ExcelAction>();
        private static readonly HashSet<ExcelReference> Dirty = new HashSet<ExcelReference>();

        internal static ExcelReference Caller()
        {
            object caller;
            return XlCall.TryExcel(XlCall.xlfCaller, out caller) == XlCall.XlReturn.XlReturnSuccess
                ? caller as ExcelReference : null;
        }

        internal static IntPtr ActiveSheetId()
        {
            object id;
            return XlCall.TryExcel(XlCall.xlSheetId, out id) == XlCall.XlReturn.XlReturnSuccess && id is ExcelReference
                ? ((ExcelReference)id).SheetId : IntPtr.Zero;
        }

        internal static void QueueMacro(ExcelAction action)
        {
            Macros.Enqueue(action);
        }

        /// <summary>Runs the queued macros in order, handing each failure to onError; macros queued meanwhile run too.</summary>
        internal static void RunQueuedMacros(Action<Exception> onError)
        {
            ExcelAction action;
            while (Macros.TryDequeue(out action))
            {
                try { action(); }
                catch (Exception e) { onError(e); }
            }
        }

        internal static void MarkDirty(IEnumerable<ExcelReference> cells)
        {
            lock (Dirty)
                Dirty.UnionWith(cells);
        }

        /// <summary>The cells to calculate again: those whose observed calls or RTD topics have new values.</summary>
        internal static List<ExcelReference> TakeDirtyCells()
        {
            var cells = RtdTopics.Refresh();
            lock (Dirty)
            {
                cells.AddRange(Dirty);
                Dirty.Clear();
            }
            return cells.Distinct().ToList();
        }

        /// <summary>True while an observed call has not given its first value.</summary>
        internal static bool AsyncPending
        {
            get { return ObservedCall.AnyPending; }
        }

        /// <summary>Call before a cell is calculated: it stops using its RTD topics and observed calls until it calls them again.</summary>
        internal static void CellCalculating(ExcelReference cell)
        {
            RtdTopics.Release(cell);
            lock (ObservedCall.Calls)
                foreach (var call in ObservedCall.Calls.Values)
                    call.Cells.Remove(cell);
        }

        /// <summary>Call after a cell is calculated: RTD topics no cell uses any more are disconnected.</summary>
        internal static void CellCalculated(ExcelReference cell)
        {
            RtdTopics.DisconnectUnused();
        }

        /// <summary>Call when the host closes: every RTD server is terminated.</summary>
        internal static void Shutdown()
        {
            RtdTopics.TerminateAll();
        }
    }
}
