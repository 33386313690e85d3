/*
 * Writes results into the sheet from Excel's macro context. TimerTask takes an interlocked flag
 * and queues RefreshUDF followed by DisplayResults as one macro through
 * ExcelAsyncUtil.QueueAsMacro; RefreshUDF clears the flag in its finally, so no second macro is
 * queued while one is pending. RefreshUDF refreshes the cells of functions picked from
 * FunctionResultPositions, or, when that queue is empty, the reference formulas still marked as
 * processing. Each path turns screen updating off before writing and back on in finally, tracking
 * this with NeedRefresh. DisplayResults drains a lock-guarded queue that InsertResults2Queue fills
 * from other threads and shows each result.
 */
using ExcelAddIn.FormulaData;
using ExcelAddIn.Utils;
using ExcelDna.Integration;
using MIMICShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ExcelAddIn.Automation;

namespace ExcelAddIn.RequestManagement
{
    public class ShowResultTask
    {
        /// <summary>
        /// Consecutive quiet calls to refreshProcessingPositions; reset when the quiet condition
        /// breaks or a refresh fails.
        /// </summary>
        static int count = 0;
        static readonly int MAX_WAIT_LOOP = 5;
        static int inTimer = 0; // 0 = idle, 1 = running
        static object locker = new object();
        /// <summary>
        /// Guarded by locker for enqueue and dequeue.
        /// </summary>
        static Queue<KeyValuePair<FunctionResult, Position>> ResultsPending2Display = new Queue<KeyValuePair<FunctionResult, Position>>();

        /// <summary>
        /// True while this class has screen updating turned off and still has to turn it back on;
        /// RequestStatus also logs it.
        /// </summary>
        public static bool NeedRefresh { get; set; }

        /// <summary>
        /// Acts only when no results are queued, no request data is pending, and reference formulas
        /// are still processing; then it waits until this holds on more than 5 consecutive calls.
        /// </summary>
        private static void refreshProcessingPositions()
        {
            if (FunctionResultPositions.resultQueueCount() <= 0 &&
                PlatformParamPack.isEmpty() &&
                ProcessingReferenceFormulas.count() > 0
                )
            {
                try
                {
                    count++;
                    if (count > MAX_WAIT_LOOP)
                    {
                        if (!AutomationController.GetInstance().SetScreenUpdate(false))
                        {
                            return;
                        }
                        var posList = ProcessingReferenceFormulas.getPositionList();
                        // Set before any cell is touched so the finally below turns screen
                        // updating back on even if the loop throws.
                        NeedRefresh = true;

                        foreach (var posKey in posList)
                        {
                            Position pos = PositionPack.pickUpPosition(posKey);
                            bool success = FunctionResult.refreshUDF(pos);
                            if (success)
                            {
                                // A successful refresh removes the formula, and count is not
                                // reset, so the next quiet call continues with what remains.
                                ProcessingReferenceFormulas.removeFormula(pos.Hash);
                            }
                            else
                            {
                                // On the first failure the loop stops and the wait restarts, so
                                // another six quiet calls pass before the next attempt.
                                count = 0;
                                Helper.LogDebug(string.Format("refreshProcessingPositions failed, result left:{0}", ProcessingReferenceFormulas.count()));
                                break;
                            }
                        }
                        Helper.LogInfo(string.Format("refreshProcessingPositions success, result left: {0}", ProcessingReferenceFormulas.count()));
                    }
                }
                finally
                {
                    if(NeedRefresh)
                    {
                        AutomationController.GetInstance().SetScreenUpdate(true);
                        NeedRefresh = false;
                    }
                }

            }
            else
            {
                count = 0;
            }
        }

        /// <summary>
        /// Called from outside; it only schedules work, and the cell writes happen later inside the
        /// queued macro.
        /// </summary>
        public static void TimerTask()
        {
            // Exchange returns the old value, so only the call that finds 0 queues a macro, and
            // the flag stays 1 until RefreshUDF's finally.
            if (Interlocked.Exchange(ref inTimer, 1) == 0)
            {
                ExcelAsyncUtil.QueueAsMacro(() =>
                {
                    RefreshUDF();
                    DisplayResults();
                });
            }
        }


        /// <summary>
        /// The finally always releases inTimer, including on the early returns, so later ticks can
        /// queue again.
        /// </summary>
        static void RefreshUDF()
        {
            try
            {
                List<string> udfs = null;
                // Called at both the start and the end, so the formula cache is cleared as soon as
                // both backlogs are empty.
                ClearReferenceCacheIfNeeded();
                /// refresh processing formulas 
                if(FunctionResultPositions.resultQueueCount() <= 0)
                {
                    refreshProcessingPositions();
                    return;
                }
                else
                {
                    // If screen updating cannot be turned off, nothing is picked, and the queued
                    // functions wait for a later tick.
                    if (!AutomationController.GetInstance().SetScreenUpdate(false))
                    {
                        return;
                    }
                    NeedRefresh = true;
                    udfs = FunctionResultPositions.pickFunction();
                }

                // An empty pick returns through the finally, which still restores screen updating.
                if (udfs.Count <= 0)
                {
                    return;
                }

                NeedRefresh = true;

                DateTime start = DateTime.Now;
                Helper.LogDebug(string.Format("Performance showResult begin...left queue={0}, result={1}",
                    FunctionResultPositions.resultQueueCount(), FunctionResultPack.resultDictionaryCount()));
                for (int ind = 0; ind < udfs.Count; ind++)
                {
                    // Each picked function key is mapped to its position key before the position
                    // is taken from PositionPack.
                    Position pos = PositionPack.pickUpPosition(FunctionResult.getPositionKey(udfs[ind]));
                    bool bOK = FunctionResult.refreshUDF(pos);
                    // A failed refresh is logged and the loop goes on, unlike
                    // refreshProcessingPositions, which stops at the first failure.
                    if(!bOK)
                    {
                        Helper.LogError(string.Format("refreshUDF failed, pos {0}", pos.ToString()));
                    }
                }
                TimeSpan span = DateTime.Now - start;
                Helper.LogInfo(string.Format("Performance showResult end...left queue={0}, result={1}, elapse time {2} milliseconds",
                    FunctionResultPositions.resultQueueCount(),
                    ProcessingReferenceFormulas.count(),
                    span.TotalMilliseconds.ToString()));
                ClearReferenceCacheIfNeeded();
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            finally
            {
                if (NeedRefresh)
                {
                    AutomationController.GetInstance().SetScreenUpdate(true);
                    NeedRefresh = false;
                }

                Interlocked.Exchange(ref inTimer, 0);
            }
        }

        /// <summary>
        /// Clears the parser's formula cache only when no results are queued and no reference
        /// formulas are processing.
        /// </summary>
        private static void ClearReferenceCacheIfNeeded()
        {
            var queueCount = FunctionResultPositions.resultQueueCount();
            var processCount = ProcessingReferenceFormulas.count();
            if(queueCount == 0 && processCount == 0)
            {
                FormulaParser.ClearFormulaCache();
            }
        }

        /// <summary>
        /// Safe to call from any thread because of the lock; items are shown in insertion order by
        /// DisplayResults.
        /// </summary>
        public static void InsertResults2Queue(FunctionResult result, Position pos)
        {
            lock (locker)
            {
                ResultsPending2Display.Enqueue(new KeyValuePair<FunctionResult, Position>(result, pos));
            }
        }

        /// <summary>
        /// Empties the queue in one locked pass, so results added afterwards wait for the next
        /// call.
        /// </summary>
        static List<KeyValuePair<FunctionResult, Position>> PickAllResults()
        {
            var results = new List<KeyValuePair<FunctionResult, Position>>();
            lock (locker)
            {
                while (ResultsPending2Display.Count > 0)
                {
                    results.Add(ResultsPending2Display.Dequeue());
                }
            }

            return results;
        }

        /// <summary>
        /// Screen updating is turned back on in finally whether or not turning it off succeeded.
        /// </summary>
        static void DisplayResults()
        {
            if (ResultsPending2Display.Count <= 0)
            {
                return;
            }

            try
            {
                if(!AutomationController.GetInstance().SetScreenUpdate(false))
                {
                    return;
                }
                // Taken after screen updating is turned off, so if that fails these results
                // stay queued for a later tick.
                var results = PickAllResults();
                // Runs once per batch, before any result is written.
                AutomationController.GetInstance().ResetDateFormat();
                foreach (var item in results)
                {
                    var result = item.Key;
                    var pos = item.Value;
                    result.showResult(pos, false);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            finally
            {
                /// turn on ScreenUpdate
                AutomationController.GetInstance().SetScreenUpdate(true);
            }
        }
    }
}
