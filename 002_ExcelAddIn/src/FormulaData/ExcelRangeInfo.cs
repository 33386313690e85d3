/*
 * Defines a serializable record of one sheet region (sheet name, origin row and column, row and
 * column extent, a flag and a formula key) and a process-wide store of these records. The store is
 * keyed first by a SHA-512 digest of the workbook name and then by a caller key. addRangeInfo adds
 * or replaces an entry, and getRangeInfo reads one and by default removes it; both run under one
 * lock. setWorkbookRange and getWorkbookRange swap or read a whole inner map by a key the caller
 * passes as is, so that key has to be in digest form to meet entries written by addRangeInfo.
 */
using ExcelAddIn.Utils;
using MIMICShared;
using System;
using System.Collections.Generic;

namespace ExcelAddIn.FormulaData
{
    /// <summary>
    /// Plain data holder marked serializable; Row and Column give the region's origin and RowLength
    /// and ColumnLength its extent.
    /// </summary>
    [Serializable]
    public class ExcelRangeInfo
    {
        bool isMSECON = false;
        string sheet = "";
        int rowLength = 0;
        int columnLength = 0;
        int row = 0;
        int column = 0;

        public bool IsMSECON { get => isMSECON; set => isMSECON = value; }
        public int RowLength { get => rowLength; set => rowLength = value; }
        public int ColumnLength { get => columnLength; set => columnLength = value; }
        public string Sheet { get => sheet; set => sheet = value; }
        public int Row { get => row; set => row = value; }
        public int Column { get => column; set => column = value; }
        public string FormulaKey { get; set; }
    }

    class ExcelRangeInfoPack
    {
        /// <summary>
        /// One lock shared by every static member of the store that takes it.
        /// </summary>
        static readonly object locker = new object();

        /// <summary>
        /// Outer key is the hashed workbook name; inner key is the caller's key. Inner maps are
        /// created on first add and dropped when emptied.
        /// </summary>
        static readonly Dictionary<string, Dictionary<string, ExcelRangeInfo>> key2RangeInfo = new Dictionary<string, Dictionary<string, ExcelRangeInfo>>();
        public static void addRangeInfo(ExcelRangeInfo range, string key, string workbook)
        {
            // The workbook name is hashed before use, so two workbook names reach the same inner
            // map only if they hash the same.
            string wbKey = SecurityUtils.encodeSHA512(workbook, true);
            lock(locker)
            {
                Dictionary<string, ExcelRangeInfo> op = null;
                if (key2RangeInfo.ContainsKey(wbKey))
                {
                    op = key2RangeInfo[wbKey];
                }
                else
                {
                    op = new Dictionary<string, ExcelRangeInfo>();
                }
                // Assigning by index replaces any record already stored under the same key instead
                // of throwing.
                op[key] = range;
                // Writes the map back so that a map created just above becomes reachable; for an
                // existing map this is a no-op.
                key2RangeInfo[wbKey] = op;
            }
        }

        /// <summary>
        /// Returns null when the workbook or key is absent. With remove left true, a second call
        /// for the same key returns null.
        /// </summary>
        public static ExcelRangeInfo getRangeInfo(string key, string workbook, bool remove = true)
        {
            string wbKey = SecurityUtils.encodeSHA512(workbook, true);
            ExcelRangeInfo rangeInfo = null;
            lock (locker)
            {
                try
                {
                    if (key2RangeInfo.ContainsKey(wbKey))
                    {
                        var op = key2RangeInfo[wbKey];
                        if (op.ContainsKey(key))
                        {
                            rangeInfo = op[key];
                            if(remove)
                            {
                                op.Remove(key);
                            }

                            // Once the last key is taken out, the workbook entry itself is
                            // removed, so the next addRangeInfo for it starts a fresh map.
                            if (op.Count == 0)
                            {
                                key2RangeInfo.Remove(wbKey);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helper.LogError(string.Format("Fail to get range info by key {0} , {1}", key, ex.Message));
                }
            }
            return rangeInfo;
        }

        /// <summary>
        /// Replaces the workbook's whole inner map; the key is stored exactly as given, with no
        /// hashing.
        /// </summary>
        public static void setWorkbookRange(string workbookKey, Dictionary<string, ExcelRangeInfo> rangeInfo)
        {
            lock (locker)
            {
                key2RangeInfo[workbookKey] = rangeInfo;
            }
            
        }

        /// <summary>
        /// Returns the live inner map itself, or null if the key is unknown.
        /// </summary>
        public static Dictionary<string, ExcelRangeInfo> getWorkbookRange(string workbookKey)
        {
            if (key2RangeInfo.ContainsKey(workbookKey))
            {
                return key2RangeInfo[workbookKey];
            }

            return null;
        }
    }
}
