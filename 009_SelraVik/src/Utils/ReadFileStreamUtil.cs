using System;
using System.IO;
using Utilities;

namespace SelraVik.Utils
{
    /// <summary>
    /// Reads the favourites and history files written with SecurityUtils.Encrypt.
    /// </summary>
    public static class ReadFileStreamUtil
    {
        /// <summary>
        /// The decrypted text of a favourites file split at AddinConstants.FileConnector: the
        /// symbols (or feeds) JSON first, then the groups JSON.
        /// </summary>
        public static string[] getJsonsFromFile(string path)
        {
            return ReadText(path).Split(new[] { AddinConstants.FileConnector }, StringSplitOptions.None);
        }

        /// <summary>
        /// The decrypted JSON of a history file. isNewVersion tells the versioned object written
        /// since 9 ({"version": …, "symbols": […]}) from the bare array of older files.
        /// </summary>
        public static string getSymbolJsonStringFromFile(string path, out bool isNewVersion)
        {
            var json = ReadText(path);
            isNewVersion = json.TrimStart().StartsWith("{", StringComparison.Ordinal);
            return json;
        }

        private static string ReadText(string path)
        {
            return SecurityUtils.Decrypt(File.ReadAllBytes(path));
        }
    }
}
