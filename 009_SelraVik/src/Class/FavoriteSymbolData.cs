/*
 * Keeps favorite symbols and their groups in memory as one shared instance and stores them in an
 * encrypted file. Building the static instance loads the file through LoadSymbols, which reads two
 * JSON texts, converts older layouts, drops invalid symbols and makes sure a top group exists.
 * Symbols sit in a dictionary of lists, and group membership is read from each symbol's GroupIDs.
 * SaveSymbols writes both collections back, so changes made through the add and delete methods
 * live only in memory until it is called.
 */
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilities;
using Utilities.Environmental;
using MIMICShared;
using SelraVik.Utils;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class.Favorite;
using SelraVik.MPTimeSeries.Class;

namespace SelraVik.Class
{
    public class FavoriteSymbolData
    {
        /// <summary>
        /// Placed between the serialized symbols and the serialized groups before the combined text
        /// is encrypted.
        /// </summary>
        private static readonly string FileConnector = "#####&&&&&";
        
        private static readonly string FileName = "FavoriteSymbolData.bin";
        public static readonly string ALL_SYMBOLS_GROUP_ID = "1";
        public static readonly string ROOT_GROUP_ID = "0";
        public static readonly string NEW_GROUP = "Create New Group";
        public static readonly string NEW_SUB_GROUP = "New Sub-Folder";
        private static readonly string ALL_STARRED_SYMBOLS = "All symbols";


        /// <summary>
        /// Created when the type is first used, so the first call to GetInstance already triggers a
        /// file load through the constructor.
        /// </summary>
        private static FavoriteSymbolData _instance = new FavoriteSymbolData();
        /// <summary>
        /// Maps a key to the symbols that share it. AddSymbol, ContainsSymbol and DeleteSymbol use
        /// SymbolListRowFeed, trimmed and upper-cased, as the key, so " abc" and "ABC" land in the
        /// same list.
        /// </summary>
        private FavoriteSymbolDataObj symbols = new FavoriteSymbolDataObj("9.5.3", new Dictionary<string, List<FavoriteSymbol>>());
        private List<FavoriteSymbolGroup> symbolGroups = new List<FavoriteSymbolGroup>();
        
        /// <summary>
        /// Protected so subclasses can supply another path or top group name. The load runs during
        /// construction, and overrides of GetPath or GetTopGroupName already take effect in it.
        /// </summary>
        protected FavoriteSymbolData() { LoadSymbols(); }

        public static FavoriteSymbolData GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Resolves IEnvironmentUtils from the Unity container on every read, so the folder follows
        /// the environment at call time.
        /// </summary>
        protected static string BIN_FILE_PATH
        {
            get { return Utilities.UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv(); }
        }

        public virtual string GetPath()
        {          
            return Path.Combine(BIN_FILE_PATH,FileName);
        }

        protected virtual string GetTopGroupName()
        {
            return ALL_STARRED_SYMBOLS;
        }

        /// <summary>
        /// Results are parsed into locals first and applied afterwards. Only the parts parsed
        /// before any exception are applied, replacing the current state or, with merge set,
        /// combining with it.
        /// </summary>
        public void LoadSymbols(bool merge = false)
        {
            FavoriteSymbolDataObj symbols = null;
            List<FavoriteSymbolGroup> symbolGroups = null;
            try
            {
                string path = GetPath();
                if (File.Exists(path))
                {
                    string[] data = ReadFileStreamUtil.getJsonsFromFile(path);
                    // Fewer than two parts returns from the whole method, so state stays as it was
                    // and no default top group is added.
                    if (data.Length < 2) { return; }
                    // The presence of these three property names identifies the symbol layout; any
                    // other first part is read as the root layout.
                    if (data[0].Contains("SymbolListRowValue") && data[0].Contains("SymbolListRowFeed") && data[0].Contains("SymbolListRowDescription"))
                    {
                        symbols = JsonConvert.DeserializeObject<FavoriteSymbolDataObj>(data[0]);
                        // An empty version means the text is a bare dictionary of symbol lists, so
                        // it is parsed again in that shape and tagged with the same version string
                        // the field initializer uses.
                        if (StringUtil.IsNullorEmpty(symbols.version))
                        {
                            Dictionary<string, List<FavoriteSymbol>> oldSymbols = JsonConvert.DeserializeObject<Dictionary<string, List<FavoriteSymbol>>>(data[0]);
                            symbols.version = "9.5.3";
                            symbols.symbols = oldSymbols;
                        }
                    }
                    else
                    {
                        FavoriteRootDataObj rootData = JsonConvert.DeserializeObject<FavoriteRootDataObj>(data[0]);
                        symbols = new FavoriteSymbolDataObj("9.5.3", new Dictionary<string, List<FavoriteSymbol>>());
                        // Roots are converted when present or when the version is empty, and an
                        // empty version re-reads the text as a bare dictionary of RootObj lists.
                        // Each RootObj becomes a FavoriteSymbol, and null lists are skipped.
                        if (rootData.roots != null || StringUtil.IsNullorEmpty(rootData.version))
                        {
                            if (StringUtil.IsNullorEmpty(rootData.version))
                            {
                                var oldRoots =
                                    JsonConvert.DeserializeObject<Dictionary<string, List<RootObj>>>(data[0]);
                                rootData.version = "9.5.3";
                                rootData.roots = oldRoots;
                            }
                            foreach (var root in rootData.roots)
                            {
                                if (root.Value != null)
                                {
                                    var newValue = root.Value.Select(o => new FavoriteSymbol(o)).ToList();
                                    symbols.symbols.Add(root.Key, newValue);
                                }
                            }
                        }
                       
                    }
                    // The second part holds the group list, whichever symbol layout was found.
                    symbolGroups = JsonConvert.DeserializeObject<List<FavoriteSymbolGroup>>(data[1]);
                }
                Helper.LogDebug("LoadSymbols successfully.");
            }
            catch (Exception ex)
            {
                Helper.LogError(String.Format("LoadSymbols failed: {0}", ex.Message));
                Helper.LogError(ex);
            }

            if (symbols != null)
            {
                // Without merge the current symbols are cleared first, so the ContainsKey branch
                // below is reached only when merging.
                if (!merge)
                {
                    this.symbols.symbols.Clear();
                }
                foreach (KeyValuePair<string, List<FavoriteSymbol>> symbolPair in symbols.symbols)
                {
                    if (symbolPair.Key != null && symbolPair.Value != null)
                    {
                        // Entries that are null or have a blank feed or value are discarded before
                        // they reach the store.
                        List<FavoriteSymbol> tmpNewSymbols = symbolPair.Value.Where(item =>
                            item != null &&
                            !String.IsNullOrWhiteSpace(item.SymbolListRowFeed) &&
                            !String.IsNullOrWhiteSpace(item.SymbolListRowValue)).ToList();
                        if (this.symbols.symbols.ContainsKey(symbolPair.Key))
                        {
                            var tmp = this.symbols.symbols[symbolPair.Key];
                            // Example: the stored list under "ABC" holds a symbol with groups {1},
                            // and the file brings a matching symbol with groups {2}.
                            // MergeSameSymbols leaves one symbol with groups {1, 2} instead of
                            // adding a second.
                            MergeSameSymbols(tmpNewSymbols, tmp);
                            this.symbols.symbols[symbolPair.Key] = tmp;
                        }
                        else
                        {
                            this.symbols.symbols.Add(symbolPair.Key, tmpNewSymbols);
                        }
                    }
                }
            }

            if (symbolGroups != null)
            {
                // Without merge the existing groups are cleared. A loaded group whose GroupId is
                // already held is skipped, so merging does not repeat an id that was present
                // before the load.
                if (!merge)
                {
                    this.symbolGroups.Clear();
                }
                //Filter the rigt data
                this.symbolGroups.AddRange(symbolGroups.Where(p2 => this.symbolGroups.All(p1 => p1.GroupId != p2.GroupId)));

            }

            // When no group is held after loading, as on first construction with no file, one top
            // group is created from ROOT_GROUP_ID, ALL_SYMBOLS_GROUP_ID and GetTopGroupName.
            if (this.symbolGroups.Count == 0)
            {
                this.symbolGroups.Add(new FavoriteSymbolGroup(ROOT_GROUP_ID, ALL_SYMBOLS_GROUP_ID, GetTopGroupName()));
            }
        }

        /// <summary>
        /// if equal values introduced,combine the group
        /// </summary>
        /// <param name="newValues"></param>
        /// <param name="values"></param>
        private static void MergeSameSymbols(List<FavoriteSymbol> newValues, List<FavoriteSymbol> values)
        {
            // Each new symbol that matches existing ones by ShareSameSymbols adds its group ids to
            // every match. Unmatched ones are appended only after the scan, so new symbols are
            // never compared with each other.
            List<FavoriteSymbol> newValuesGoToValue = new List<FavoriteSymbol>();
            foreach (var newValue in newValues)
            {
                bool isShareThesameSymbol = false;
                foreach (var value in values)
                {
                    if (value.ShareSameSymbols(newValue))
                    {
                        value.GroupIDs.UnionWith(newValue.GroupIDs);
                        isShareThesameSymbol = true;
                    }
                }
                if (!isShareThesameSymbol)
                {
                    newValuesGoToValue.Add(newValue);
                }
            }
            values.AddRange(newValuesGoToValue);
        }

        public string SaveSymbols()
        {
            try
            {
                // Symbols and groups are serialized separately and joined by FileConnector into
                // one string before encryption.
                string strSymbols = JsonConvert.SerializeObject(symbols);
                string strSymbolGroups = JsonConvert.SerializeObject(symbolGroups);
                byte[] encrptData = SecurityUtils.Encrypt(string.Format("{0}{1}{2}", strSymbols,
                    FileConnector, strSymbolGroups));
                // A null result from Encrypt, like any exception, makes the method return an empty
                // string instead of the path. FileMode.Create replaces any existing file.
                if (encrptData == null) { return ""; }
                var path = GetPath();
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    fs.Write(encrptData, 0, encrptData.Length);
                }
                Helper.LogDebug(String.Format("SaveSymbols successfully."));
                return path;
            }
            catch (Exception ex)
            {
                Helper.LogError(String.Format("SaveSymbols failed: {0}", ex.Message));
                Helper.LogError(ex);
            }
            return "";
        }
        
        #region ### FavoriteSymbol operation methods begin

        /// <summary>
        /// Flattens every keyed list into one new list. The returned list can be changed without
        /// affecting the store, but it holds the same symbol objects.
        /// </summary>
        public List<FavoriteSymbol> GetAllSymbols()
        {
            List<FavoriteSymbol> allSymbols = new List<FavoriteSymbol>();
            Dictionary<string, List<FavoriteSymbol>>.ValueCollection tmpSymbols = symbols.symbols.Values;
            if (tmpSymbols == null) { return allSymbols; }
            foreach (List<FavoriteSymbol> item in tmpSymbols)
            {
                allSymbols.AddRange(item);
            }
            return allSymbols;
        }

        public List<FavoriteSymbol> GetAllSymbols(string groupId)
        {
            List<FavoriteSymbol> allSymbols = new List<FavoriteSymbol>();
            Dictionary<string, List<FavoriteSymbol>>.ValueCollection tmpSymbols = symbols.symbols.Values;
            if (tmpSymbols == null) { return allSymbols; }
            foreach (List<FavoriteSymbol> item in tmpSymbols)
            {
                foreach (FavoriteSymbol symbol in item)
                {
                    // Membership is an exact match against GroupIDs, so symbols of subgroups are
                    // not included.
                    if (symbol.GroupIDs.Contains(groupId))
                    {
                        allSymbols.Add(symbol);
                    }
                }
            }
            return allSymbols;
        }

        public bool ContainsSymbol(FavoriteSymbol symbol)
        {
            if (symbol == null || String.IsNullOrWhiteSpace(symbol.SymbolListRowFeed)) { return false; }
            string symbolName = symbol.SymbolListRowFeed.Trim().ToUpper();
            if (symbols.symbols.ContainsKey(symbolName))
            {
                List<FavoriteSymbol> values = symbols.symbols[symbolName];
                foreach (var value in values)
                {
                    if (value.ShareSameSymbols(symbol))
                    {
                        return true;
                    }
                }

                return false;
            }
            return false;
        }

        public void DeleteSymbol(FavoriteSymbol symbol)
        {
            if (symbol == null || String.IsNullOrWhiteSpace(symbol.SymbolListRowFeed)) { return; }
            string symbolName = symbol.SymbolListRowFeed.Trim().ToUpper();
            if (symbols.symbols.ContainsKey(symbolName))
            {
                var values = symbols.symbols[symbolName];
                foreach (var value in values)
                {
                    if (value.ShareSameSymbols(symbol))
                    {
                        // Only the first match is removed. The break is required because changing
                        // the list during foreach would throw on the next iteration.
                        values.Remove(value);
                        break;
                    }
                }
            }
            else
            {
                return;
            }

            // Every key whose list is null or empty is then removed, not only the key just
            // changed.
            List<string> removedKeys = new List<string>();
            foreach (KeyValuePair<string, List<FavoriteSymbol>> pair in symbols.symbols)
            {
                if (pair.Value == null || pair.Value.Count == 0)
                {
                    removedKeys.Add(pair.Key);
                }
            }

            foreach (var item in removedKeys)
            {
                symbols.symbols.Remove(item);
            }
        }

        public void AddSymbol(FavoriteSymbol symbol)
        {
            if (symbol == null || String.IsNullOrWhiteSpace(symbol.SymbolListRowFeed)) { return; }
            string symbolName = symbol.SymbolListRowFeed.Trim().ToUpper();
            // A symbol equal by ShareSameSymbols to one already under the key is ignored, so
            // adding it twice keeps one entry with its original GroupIDs.
            if (symbols.symbols.ContainsKey(symbolName))
            {
                var values = symbols.symbols[symbolName];
                foreach (var value in values)
                {
                    if (value.ShareSameSymbols(symbol))
                    {
                        return;
                    }
                }
                values.Add(symbol);
            }
            else
            {
                List<FavoriteSymbol> values = new List<FavoriteSymbol>();
                values.Add(symbol);
                symbols.symbols.Add(symbolName, values);
            }
        }

        #endregion
        ////////////////////// FavoriteSymbol operation methods end

        #region ### FavoriteSymbolGroup operation methods begin

        /// <summary>
        /// get FavoriteSymbolGroup collection
        /// </summary>
        /// <param name="includeTopGroup">the param indicate if the collection contains the default top FavoriteSymbolGroup item</param>
        /// <returns></returns>
        public List<FavoriteSymbolGroup> GetAllSymbolGroups(bool includeTopGroup = true)
        {
            List<FavoriteSymbolGroup> allSubGroup = new List<FavoriteSymbolGroup>();
            foreach (FavoriteSymbolGroup group in symbolGroups)
            {
                // When includeTopGroup is false, the group whose id is ALL_SYMBOLS_GROUP_ID is
                // left out. Groups whose parent matches FavoriteFeedData.ROOT_GROUP_ID are left
                // out in every call.
                if (!includeTopGroup && group.GroupId == ALL_SYMBOLS_GROUP_ID)
                {
                    continue;
                }
                if (group.ParentId == MPTimeSeries.Class.Favorite.FavoriteFeedData.ROOT_GROUP_ID)
                {
                    continue;
                }
                // Both branches add the group, so every group that reaches this point is returned
                // whatever its parent.
                if (group.ParentId == ALL_SYMBOLS_GROUP_ID || group.ParentId == ROOT_GROUP_ID)
                {
                    allSubGroup.Add(group);
                }
                else
                {
                    allSubGroup.Add(group);
                }

            }
            return allSubGroup;
        }
        public List<FavoriteSymbolGroup> GetSubSymbolGroups(string id)
        {
            List<FavoriteSymbolGroup> allSubGroup = new List<FavoriteSymbolGroup>();
            foreach (FavoriteSymbolGroup group in symbolGroups)
            {
                // Only direct children are returned, compared by exact ParentId.
                if (group.ParentId != id)
                {
                    continue;
                }

                allSubGroup.Add(group);
            }
            return allSubGroup;
        }

        public void DeleteSymbol(FavoriteSymbolGroup symbol)
        {
            // The top group cannot be deleted.
            if (symbol == null || symbol.GroupId == ALL_SYMBOLS_GROUP_ID) { return; }
            symbolGroups.Remove(symbol);

            // GetSubSymbolGroups builds a new list, so removing from symbolGroups inside this loop
            // does not disturb the enumeration. Only groups whose ParentId is the deleted id are
            // removed, and symbols keep their GroupIDs.
            foreach (FavoriteSymbolGroup item in GetSubSymbolGroups(symbol.GroupId))
            {
                symbolGroups.Remove(item);
            }
        }

        /// <summary>
        /// Adds a new FavoriteSymbolGroup named groupName, built with ALL_SYMBOLS_GROUP_ID.
        /// selectedGroupId is used only when isSubfolderOfSymbolGroup is true, and then replaces
        /// ParentId.
        /// </summary>
        public void AddSymbol(string groupName, string selectedGroupId, bool isSubfolderOfSymbolGroup = false)
        {
            FavoriteSymbolGroup group = new FavoriteSymbolGroup(ALL_SYMBOLS_GROUP_ID, groupName);
            
            if (isSubfolderOfSymbolGroup)
            {
                group.ParentId = selectedGroupId;
            }
            symbolGroups.Add(group);
        }

        #endregion
        ////////////////////// FavoriteSymbolGroup operation methods end

        public List<FavoriteSymbol> SearchKey(string key)
        {
            List<FavoriteSymbol> symbols = new List<FavoriteSymbol>();
            // Matching is left to FavoriteSymbol.ContainsKey across the flattened list; the local
            // list hides the symbols field inside this method.
            foreach (var symbol in GetAllSymbols())
            {
                if (symbol.ContainsKey(key)) 
                {
                    symbols.Add(symbol);
                }
            }
            return symbols;
        }
    }
}
