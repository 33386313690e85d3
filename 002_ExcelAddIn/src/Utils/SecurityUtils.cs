/*
 * Hashes strings into short hex digests and splits security keys of the form id;universe. Both
 * hash methods can upper-case the input first, hash its UTF-8 bytes and keep 16 hex characters
 * from inside the digest. On empty input or any failure they log and return the input unchanged.
 * The key helpers split on ';', reading the first segment as the id and the second as the
 * universe. Two of them fall back to "FO" when no universe is present.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using MIMICShared;

namespace ExcelAddIn.Utils
{
    class SecurityUtils
    {
        public static readonly int MD5_BIT = 16;
        public static readonly int SHA512_BITS = 16;
        /// <summary>
        /// Separator between a security id and its universe in the key strings the methods below
        /// parse.
        /// </summary>
        public static char[] SEC_SEPARATOR = new[] { ';' };

        public static string encodeMD5(string raw, bool ignoreCase)
        {
            // Null or empty input is logged and handed back as is, so callers get no digest and no
            // exception.
            if (string.IsNullOrEmpty(raw))
            {
                Helper.LogError("Failed to get encoded MD5 for empty string");
                return raw;
            }

            try
            {
                // Upper-casing first makes inputs that differ only in letter case produce the same
                // digest.
                if (ignoreCase)
                {
                    raw = raw.ToUpper();
                }
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                // BitConverter.ToString with start 4 and length 8 formats digest bytes 4 through
                // 11 as eight hyphen-separated uppercase hex pairs. Dropping the hyphens leaves a
                // 16-character hex string.
                var result = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(raw)), 4, 8).Split('-');
                return string.Join(String.Empty, result);
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Failed to get encoded MD5 for {0}", raw));
                Helper.LogError(ex.Message);
            }
            // Only reached after the catch, so a failed hash returns the (possibly upper-cased)
            // input instead of a digest.
            return raw;
        }

        public static string encodeSHA512(string raw, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(raw))
            {
                Helper.LogError("Failed to get encoded SHA512 for empty string");
                return raw;
            }

            try
            {
                if (ignoreCase)
                {
                    raw = raw.ToUpper();
                }
                byte[] bytesIn = Encoding.UTF8.GetBytes(raw);
                using (SHA512 sha512 = SHA512.Create())
                {
                    // Uses the same slice as the MD5 version: bytes 4 through 11 of the 64-byte
                    // SHA-512 digest, so the result is also 16 hex characters.
                    var result = BitConverter.ToString(sha512.ComputeHash(bytesIn), 4, 8).Split('-');
                    return string.Join(String.Empty, result);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Failed to get encoded SHA512 for {0}", raw));
                Helper.LogError(ex.Message);
            }
            return raw;
        }

        public static string getSecId(string secIdUniverse)
        {
            string res = "";
            if (secIdUniverse != null)
            {
                // Returns the part before the first ';', or the whole string when there is none.
                // For example "ABC;FO" gives "ABC" and "ABC" gives "ABC". Null gives "".
                res = secIdUniverse.Split(SEC_SEPARATOR)[0];
            }
            return res;
        }

        public static bool hasUniverse(string secIdUniverse)
        {
            var res = true;
            // IndexOf is called on the argument directly, so callers must pass a non-null string.
            if (-1 == secIdUniverse.IndexOf(';'))
            {
                res = false;
            }
            return res;
        }

        public static string GetUniv( string secIdUniverse )
        {
            string res = "";
            if (string.IsNullOrEmpty(secIdUniverse))
            {
                return res;
            }

            string[] arrArray = secIdUniverse.Split(SEC_SEPARATOR);

            // A key without ';' splits into one element, so the universe stays "". For "abc;fo;x"
            // the result is "FO": only the second segment is kept, and it is upper-cased.
            if (arrArray.Length >= 2)
            {
                res = arrArray[1].ToUpper();
            }

            return res;
        }

        public static string getUnivOrFO(string secIdUniverse)
        {
            var res = "FO";
            // Unlike GetUniv, this keeps the second segment's original case and defaults to "FO"
            // when the input is null or has no ';'.
            if (secIdUniverse != null && secIdUniverse.Split(SEC_SEPARATOR).Length >= 2)
            {
                res = secIdUniverse.Split(SEC_SEPARATOR)[1];
            }
            return res;
        }

        public static string[] getSecKeyArr(string secKey)
        {
            string[] arrArray = secKey.Split(SEC_SEPARATOR);
            // Any key that does not split into exactly two parts becomes { secKey, "FO" }. For
            // example "A;B;C" gives { "A;B;C", "FO" } and "A" gives { "A", "FO" }.
            if (arrArray.Length != 2)
            {
                arrArray = new string[2];
                arrArray[0] = secKey;
                arrArray[1] = "FO";
            }
            return arrArray;
        }
    }
}
