/*
 * Answers, on each poll, whether outstanding requests are finished, using static counters that
 * persist between calls. EPIProgressFinished reads the pending work: queued parameter packs,
 * backup formulas and the result queue. It returns true on the third poll counted with no pending
 * work and no reference formulas in processing; these polls need not be consecutive. It also
 * returns true when the pending count has stayed unchanged with an empty result queue for more
 * than 120 consecutive polls. Otherwise it records the count for the next comparison and, if the
 * user cancelled a refresh, clears all queued and in-flight work.
 */
using ExcelAddIn.FormulaData;
using MIMICShared;

namespace ExcelAddIn.RequestManagement
{
    public class RequestStatus
    {
        /// <summary>
        /// Consecutive polls in which nothing changed; reset whenever the pending count moves or
        /// results are queued.
        /// </summary>
        static int count = 0;
        /// <summary>
        /// Idle polls counted since the last time EPIProgressFinished returned true through the
        /// idle path; it is not reset when work reappears.
        /// </summary>
        static int noReqCount = 0;
        static readonly int MAX_WAIT_LOOP = 120;
        /// <summary>
        /// Pending count from the previous poll, used to detect whether anything changed since
        /// then.
        /// </summary>
        static int requestCount = 0;
        static int currentRequestCount = 0;

        static void getCurrentEPIRequestCount()
        {
            // Sum of three separate backlogs; zero only when all three are empty.
            currentRequestCount = PlatformParamPack.count() + PlatformParamPack.getBackupFormulas().Count + FunctionResultPositions.resultQueueCount();
        }

        public static bool EPIProgressFinished()
        {
            getCurrentEPIRequestCount();

            /// add wait for processing requests
            if (currentRequestCount <= 0 && ProcessingReferenceFormulas.count() == 0)
            {
                // The count must pass 2, so the third such poll returns true and resets the
                // counter.
                noReqCount++;
                if (noReqCount > 2)
                {
                    noReqCount = 0;
                    Helper.LogInfo("EPIProgressFinished exist: currentRequestCount=0, needrefresh=" + ShowResultTask.NeedRefresh);
                    return true;
                }
            }

            // Reached even when there is work, so a backlog that stops moving still ends the wait.
            if (checkEPIisProgressing())
            {
                Helper.LogInfo("EPIProgressFinished exist: checkEPIisProgressing=true, needrefresh=" + ShowResultTask.NeedRefresh);
                return true;
            }

            // Stored after the stall check, so the next poll compares against this poll's count.
            requestCount = currentRequestCount;
            handleStopEvent();

            return false;
        }

        /// <summary>
        /// Returns true after 121 consecutive polls with an unchanged count and no queued results.
        /// </summary>
        private static bool checkEPIisProgressing()
        {
            /// no request change, no result added
            if (requestCount == currentRequestCount && FunctionResultPositions.resultQueueCount() == 0)
            {
                count++;
                if (count > MAX_WAIT_LOOP)
                {
                    return true;
                }
            }
            else
            {
                // Any change in the count, or any queued result, restarts the stall count from
                // zero.
                count = 0;
            }

            return false;
        }

        /// <summary>
        /// Runs only when the cancel flag is set; queued and backup data go first, then the
        /// in-flight request is marked for discard, then result positions are cleared.
        /// </summary>
        private static void handleStopEvent()
        {
            if (Helper.RefreshCancelled)
            {
                PlatformParamPack.clearData();
                PlatformParamPack.clearBackupData();
                RequestTask.stopCurentRequest();
                FunctionResultPositions.clearData();
            }
        }
    }
}
