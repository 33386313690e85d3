/*
 * Keeps, under a lock, the set of keys of reference formulas being processed; adding a key twice
 * keeps one copy, and removing an absent key does nothing.
 */
using System.Collections.Generic;

namespace ExcelAddIn.FormulaData
{
    class ProcessingReferenceFormulas
    {
        private static readonly object locker = new object();
        private static readonly HashSet<string> processingReferenceFormulas = new HashSet<string>();

        public static void addFormula(string key)
        {
            lock (locker)
            {
                processingReferenceFormulas.Add(key);
            }
        }

        public static void removeFormula(string key)
        {
            lock (locker)
            {
                processingReferenceFormulas.Remove(key);
            }
        }

        /// <summary>
        /// Returns a copy, so callers can iterate while other threads add or remove keys.
        /// </summary>
        public static List<string> getPositionList()
        {
            lock (locker)
            {
                return new List<string>(processingReferenceFormulas);
            }
        }

        public static int count()
        {
            return processingReferenceFormulas.Count;
        }
    }
}
