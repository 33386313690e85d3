/*
 * Maps each Position's Hash to the Position under a lock; adding another position with the same
 * Hash replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using ExcelAddIn.Utils;

namespace ExcelAddIn.FormulaData
{
    class PositionPack
    {
        private static readonly object locker = new object();
        private static readonly Dictionary<string, Position> guid2positions = new Dictionary<string, Position>();

        public static void addPosition(Position pos)
        {
            lock (locker)
            {
                guid2positions[pos.Hash] = pos;
            }
        }

        /// <summary>
        /// Returns the stored position without removing it, or null when the key is absent; a null
        /// key makes ContainsKey throw, and the empty catch turns that into null.
        /// </summary>
        public static Position pickUpPosition(string key)
        {
           
            Position tempPos = null;
            lock (locker)
            {
                try
                {
                    if (guid2positions.ContainsKey(key))
                    {
                        tempPos = guid2positions[key];
                    }
                }
                catch (Exception)
                {
                }
            }

            return tempPos;
        }
    }
}
