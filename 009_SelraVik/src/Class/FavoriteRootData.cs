/*
 * An eagerly created singleton that reuses the FavoriteSymbolData behaviour for roots, changing
 * only its storage file (FavoriteRootData.bin under BIN_FILE_PATH) and its top group name.
 */
using System.IO;
using SelraVik.Models;
using SelraVik.Utils;

namespace SelraVik.Class
{
    public class FavoriteRootData : FavoriteSymbolData
    {
        private static readonly string RootFileName = "FavoriteRootData.bin";
        private static readonly string ALL_STARRED_ROOTS = "All roots";

        private static FavoriteRootData _instance = new FavoriteRootData();
        public static FavoriteRootData GetInstance()
        {
            return _instance;
        }

        public override string GetPath()
        {
            return Path.Combine(BIN_FILE_PATH, RootFileName);
        }

        protected override string GetTopGroupName()
        {
            return ALL_STARRED_ROOTS;
        }
    }
}
