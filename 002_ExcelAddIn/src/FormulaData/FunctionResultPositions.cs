/*
 * Keeps a first-in, first-out queue of position keys whose results are ready. Producers append
 * with addToPositionIdList, and a consumer drains the queue in batches of at most 500 through
 * pickFunction. List changes take functionlocker, and duplicate keys are kept.
 */
using System.Collections.Generic;

namespace ExcelAddIn.FormulaData
{
    class FunctionResultPositions
    {
        private static readonly List<string> functions = new List<string>();
        private const int RESULT_PACK_SZIE = 500;
        private static readonly object functionlocker = new object();
        public static int resultQueueCount()
        {
            return functions.Count;
        }

        /// <summary>
        /// Takes up to RESULT_PACK_SZIE keys from the front in arrival order: a queue of 1200
        /// yields 500, 500 and then 200, and an empty queue yields an empty list.
        /// </summary>
        public static List<string> pickFunction()
        {
            List<string> functionsToReturn = new List<string>();
            lock (functionlocker)
            {
                int max = functions.Count > RESULT_PACK_SZIE ? RESULT_PACK_SZIE : functions.Count;
                functionsToReturn = functions.GetRange(0, max);
                functions.RemoveRange(0, max);
            }
            return functionsToReturn;
        }

        public static void addToPositionIdList(string postionGuid)
        {
            lock (functionlocker)
            {
                functions.Add(postionGuid);
            }
        }


        /// <summary>
        /// Deletes every occurrence of the position from functions.
        /// </summary>
        public static void removePositionId(string postionGuid)
        {
            lock (functionlocker)
            {
                while(functions.Contains(postionGuid))
                {
                    functions.Remove(postionGuid);
                }
            }
        }

        public static void clearData()
        {
            lock (functionlocker)
            {
                functions.Clear();
            }
        }
    }
}
