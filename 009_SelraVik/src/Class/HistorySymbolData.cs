/*
 * Keeps one process-wide history of symbol rows, oldest first and capped at 500 entries, and saves
 * it through SecurityUtils.Encrypt to a file in a folder given by the environment utilities. The
 * single instance loads the file on the first GetInstance call. Later changes stay in memory until
 * SaveSymbols writes the whole object back. GetAllSymbols and SearchKey return newest-first
 * copies. AddSymbol replaces an entry that shares its symbols with the new row and moves it to the
 * tail instead of keeping both.
 */
using Unity;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class;
using SelraVik.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilities;
using Utilities.Environmental;

namespace SelraVik.Class
{
    public class HistorySymbolData
    {
        private static readonly int MAX_HISTORY_DATA_SIZE = 500;
        private static readonly string FileName = "HistorySymbolData.bin";
        /// <summary>
        /// Resolved from the Unity container on every access, so GetPath follows whatever
        /// IEnvironmentUtils returns at that moment.
        /// </summary>
        private static string BIN_FILE_PATH
        {
            get
            {
                IEnvironmentUtils envUtils = UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>();
                return envUtils.GetPathFromEnv();
            }
        }

        private HistorySymbolDataObj symbols = new HistorySymbolDataObj("9.5.3", new List<SymbolListControlRow>());
        private static HistorySymbolData _instance = null;
        private HistorySymbolData()
        {
            LoadSymbols();
        }

        /// <summary>
        /// Creates the instance, and with it the file load, on the first call; later calls return
        /// the same object.
        /// </summary>
        public static HistorySymbolData GetInstance()
        {
            if (_instance == null)
            {
                _instance = new HistorySymbolData();
            }

            return _instance;
        }

        public static string GetPath()
        {
            return Path.Combine(BIN_FILE_PATH, FileName);
        }

        /// <summary>
        /// Reads the file only if it exists. isNewVersion tells whether it holds a whole
        /// HistorySymbolDataObj or a bare row list, which is wrapped in a new object. Exceptions
        /// are logged rather than thrown, and only the symbols list of the loaded object replaces
        /// the current one.
        /// </summary>
        public void LoadSymbols()
        {
            HistorySymbolDataObj tempSymbols = null;
            try
            {
                string path = GetPath();
                if (File.Exists(path))
                {
                    string jsonString;
                    bool isNewVersion;
                    jsonString = ReadFileStreamUtil.getSymbolJsonStringFromFile(path, out isNewVersion);

                    if (isNewVersion)
                    {
                        tempSymbols = JsonConvert.DeserializeObject<HistorySymbolDataObj>(jsonString);
                    }
                    else
                    {
                        tempSymbols = new HistorySymbolDataObj("9.5.3", new List<SymbolListControlRow>());
                        List<SymbolListControlRow> temporaryList = JsonConvert.DeserializeObject<List<SymbolListControlRow>>(jsonString);
                        tempSymbols.symbols.AddRange(temporaryList);
                    }
                }

                MIMICShared.Helper.LogDebug("LoadSymbols successfully.");
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(string.Format("LoadSymbols failed: {0}", ex.Message));
            }

            if (tempSymbols != null)
            {
                symbols.symbols = tempSymbols.symbols;
            }
        }

        /// <summary>
        /// Serializes the whole object, encrypts it and overwrites the file. Returns the written
        /// path, or an empty string when encryption yields null or any step throws; the error is
        /// logged.
        /// </summary>
        public string SaveSymbols()
        {
            try
            {
                byte[] encryptedBinFile = SecurityUtils.Encrypt(JsonConvert.SerializeObject(symbols));
                if (encryptedBinFile == null)
                {
                    return "";
                }
                string path = GetPath();

                using (FileStream stream = new FileStream(path, FileMode.Create))
                {
                    stream.Write(encryptedBinFile, 0, encryptedBinFile.Length);
                }

                MIMICShared.Helper.LogDebug("SaveSymbols successfully.");
                return path;
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError("SaveSymbols failed: " + ex.Message);
            }

            return "";
        }

        public List<SymbolListControlRow> GetAllSymbols()
        {
            // A reversed copy puts the newest entries first. Changing the returned list leaves the
            // stored history alone, though the row objects are shared.
            var temp = symbols.symbols.ToList();
            temp.Reverse();
            return temp;
        }

        /// <summary>
        /// Empties memory only; the file keeps its contents until SaveSymbols runs.
        /// </summary>
        public void ClearAllSymbols()
        {
            symbols.symbols.Clear();
        }

        /// <summary>
        /// Updates every stored row that ShareSameSymbols matches, not just the first; a null
        /// symbol is ignored.
        /// </summary>
        public void ChangeFavoriteFlag(SymbolListControlRow symbol, bool isFavorite)
        {
            if (symbol == null)
            {
                return;
            }

            symbols.symbols.ForEach((row) =>
            {
                if (row.ShareSameSymbols(symbol))
                {
                    row.IsFavorite = isFavorite;
                }
            });
        }

        /// <summary>
        /// Removes the first element equal to row and refills the same list, keeping the others in
        /// order.
        /// </summary>
        private void RemoveSymbolFromQueue(SymbolListControlRow row)
        {
            var list = symbols.symbols.ToList();

            list.Remove(row);
            symbols.symbols.Clear();

            foreach (var tempSym in list)
            {
                symbols.symbols.Add(tempSym);
            }
        }

        public void AddSymbol(SymbolListControlRow symbol)
        {
            if (symbol == null)
            {
                return;
            }

            //Move the one with same data to queue tail
            foreach (var row in symbols.symbols)
            {
                if (row.ShareSameSymbols(symbol))
                {
                    // The list changes inside the enclosing foreach, which works only because the
                    // method returns right away; advancing the enumerator afterwards would throw
                    // InvalidOperationException. Replacing the match keeps the count, so no
                    // trimming is needed.
                    RemoveSymbolFromQueue(row);
                    symbols.symbols.Add(symbol);
                    return;
                }
            }

            // Remove the oldest entries beyond MAX_HISTORY_DATA_SIZE
            while (symbols.symbols.Count >= MAX_HISTORY_DATA_SIZE)
            {
                // Drops the oldest entries from the head until there is room, so the count is at
                // most 500 after the append; e.g. 500 entries lose one and end at 500 again.
                symbols.symbols.RemoveAt(0);
            }

            // Insert into queue tail
            symbols.symbols.Add(symbol);
        }

        /// <summary>
        /// Filters the newest-first copy by ContainsKey, so matches also come back newest first.
        /// </summary>
        public List<SymbolListControlRow> SearchKey(string key)
        {
            return GetAllSymbols().Where(row => row.ContainsKey(key)).ToList();
        }
    }
}
