/*
 * Keeps an oldest-first list of at most 500 RootObj entries in memory. The list is loaded from
 * HistoryRootData.bin when the singleton is first built and written back, encrypted, only when
 * SaveRoots is called. Readers get reversed copies so the newest entry comes first. AddRoot moves
 * a re-added entry to the newest end and drops the oldest entries from the front when the list is
 * full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MIMICShared;
using Unity;
using SelraVik.Models;
using SelraVik.Utils;
using Newtonsoft.Json;
using Utilities.Environmental;
using Utilities;
using SelraVik.MPCurve.Class;

namespace SelraVik.Class
{
    public class HistoryRootData
    {
        private static readonly int MAX_HISTORY_DATA_SIZE = 500;
        private static readonly string FileName = "HistoryRootData.bin";

        private HistoryRootDataObj symbols = new HistoryRootDataObj("9.5.3", new List<RootObj>());

        private static HistoryRootData _instance = null;
        private HistoryRootData()
        {
            LoadRoots();
        }

        /// <summary>
        /// Builds the single instance on the first call; because the constructor reads the file,
        /// that first call does disk I/O, and later calls return the same object.
        /// </summary>
        public static HistoryRootData GetInstance()
        {
            if (_instance == null)
            {
                _instance = new HistoryRootData();
            }
            return _instance;
        }

        /// <summary>
        /// The folder is resolved from the Unity container on every access, so an IEnvironmentUtils
        /// registration must exist before any load or save.
        /// </summary>
        private static string BIN_FILE_PATH
        {
            get
            {
                return UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv();
            }
        }

        public static string GetPath()
        {
            return Path.Combine(BIN_FILE_PATH, HistoryRootData.FileName);
        }

        /// <summary>
        /// Two file layouts are read. When the helper reports the v9 layout, the JSON is the whole
        /// wrapper; otherwise it is a bare RootObj list, which is wrapped under version 9.5.3.
        /// Exceptions are logged and swallowed. The list is replaced only if obj was set, but a
        /// bare-list file that fails to deserialize still leaves the history empty, because it is
        /// cleared first.
        /// </summary>
        public void LoadRoots()
        {
            HistoryRootDataObj obj = null;
            try
            {
                bool isV9 = false; 
                var path = GetPath();
                if (File.Exists(path))
                {
                    var jsonString = ReadFileStreamUtil.getSymbolJsonStringFromFile(path, out isV9);

                    if (isV9)
                    {
                        obj = JsonConvert.DeserializeObject<HistoryRootDataObj>(jsonString);
                    }
                    else
                    {
                        symbols.symbols.Clear();
                        obj = new HistoryRootDataObj("9.5.3", new List<RootObj>());
                        List<RootObj> list = JsonConvert.DeserializeObject<List<RootObj>>(jsonString);
                        obj.symbols.AddRange(list);
                    }
                    
                }

                Helper.LogDebug("LoadRoots successfully.");
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("LoadRoots failed: {0}", e.Message));
            }
            if (obj != null)
            {
                symbols.symbols = obj.symbols;
            }
        }

        /// <summary>
        /// Serializes the whole wrapper, encrypts it and overwrites the file, since FileMode.Create
        /// truncates. Returns the path on success, or an empty string when encryption gives null or
        /// any step throws.
        /// </summary>
        public string SaveRoots()
        {
            try
            {
                var buffer = SecurityUtils.Encrypt(JsonConvert.SerializeObject(symbols));
                if (buffer == null)
                {
                    return string.Empty;
                }

                var path = GetPath();
                using (var fs = new FileStream(path, FileMode.Create))
                {
                    fs.Write(buffer, 0, buffer.Length);
                }
                Helper.LogDebug("SaveRoots successfully.");
                return path;
            }
            catch (Exception ex)
            {
                Helper.LogError("SaveRoots failed: " + ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// The stored list is oldest first, so a reversed copy is returned; editing the copy does
        /// not change the history.
        /// </summary>
        public List<RootObj> GetAllRoots()
        {
            var list = symbols.symbols.ToList();
            //Reverse list, put the recent queued item at top.
            list.Reverse();
            return list;
        }

        public void ClearAllRoots()
        {
            symbols.symbols.Clear();
        }

        public List<RootObj> SearchKey(string key)
        {
            return GetAllRoots().Where(row => row.ContainsKey(key)).ToList();
        }

        /// <summary>
        /// Sets the flag on every stored entry that shares symbols with the given one, not only the
        /// first match; null is ignored.
        /// </summary>
        public void ChangeFavoriteFlag(RootObj symbol, bool isFavorite)
        {
            if (symbol == null)
            {
                return;
            }

            symbols.symbols.ForEach(row =>
            {
                if (row.ShareSameSymbols(symbol))
                {
                    row.IsFavorite = isFavorite;
                }
            });
        }

        /// <summary>
        /// Rebuilds the list without the first element that List.Remove finds equal to row, keeping
        /// the remaining order.
        /// </summary>
        private void RemoveSymbolFromQueue(RootObj row)
        {
            var tempQueue = symbols.symbols.ToList();
            tempQueue.Remove(row);
            symbols.symbols.Clear();
            foreach (var item in tempQueue)
            {
                symbols.symbols.Add(item);
            }
        }

        /// <summary>
        /// If an entry sharing symbols exists, it is removed and the new one appended, moving it to
        /// the newest end without changing the count. Returning at once matters, because the list
        /// has been rebuilt while the foreach is still enumerating it.
        /// </summary>
        public void AddRoot(RootObj symbol)
        {
            if (symbol == null)
            {
                return;
            }
            foreach (var item in symbols.symbols)
            {
                if (item.ShareSameSymbols(symbol))
                {
                    RemoveSymbolFromQueue(item);
                    symbols.symbols.Add(symbol);
                    return;
                }
            }

            // Drops entries from index 0 until fewer than 500 remain, so a full list goes 500 to
            // 499 and back to 500 after the append.
            while (symbols.symbols.Count >= HistoryRootData.MAX_HISTORY_DATA_SIZE)
            {
                symbols.symbols.RemoveAt(0);
            }
            symbols.symbols.Add(symbol);
        }
    }
}
