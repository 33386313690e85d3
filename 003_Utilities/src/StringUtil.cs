using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Utilities
{
    /// <summary>
    /// String helpers shared by the parts; the Is*/equalsIgnoreCase/RemoveNonNumeric members are
    /// also called as extension methods.
    /// </summary>
    public static class StringUtil
    {
        private static readonly Regex EncodedNonAscii = new Regex(@"\\u(?<code>[0-9a-fA-F]{4})", RegexOptions.Compiled);
        private static readonly Regex EncodedNonAsciiExtraEscape = new Regex(@"\\\\u(?<code>[0-9a-fA-F]{4})", RegexOptions.Compiled);

        public static bool IsNullorEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Ordinal comparison without regard to case; two nulls are equal, null and text are not.
        /// </summary>
        public static bool equalsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The form of a key or value in the data point indexes: trimmed and upper-cased, so
        /// " pe " and "PE" are one key. Null stays null.
        /// </summary>
        public static string makeKeyOrVal(string value)
        {
            return value == null ? null : value.Trim().ToUpper();
        }

        /// <summary>
        /// Maps the FREQ attribute of a financial data point ("D", "W", "M", "Q", "S", "A"/"Y", or
        /// the spelled-out names) to its frequency. Anything else throws ArgumentException.
        /// </summary>
        public static IXTEVIKFreq getFinancialFreq(string freqStr)
        {
            switch ((freqStr ?? string.Empty).Trim().ToUpper())
            {
                case "D":
                case "DAILY":
                    return IXTEVIKFreq.DAILY;
                case "W":
                case "WEEKLY":
                    return IXTEVIKFreq.Weekly;
                case "M":
                case "MONTHLY":
                    return IXTEVIKFreq.MONTHLY;
                case "Q":
                case "QUARTERLY":
                    return IXTEVIKFreq.QUARTERLY;
                case "S":
                case "SEMIANNUALLY":
                    return IXTEVIKFreq.SemiAnnually;
                case "A":
                case "Y":
                case "ANNUAL":
                case "YEARLY":
                    return IXTEVIKFreq.YEARLY;
                case "C":
                case "CURRENT":
                    return IXTEVIKFreq.CURRENT;
                default:
                    throw new ArgumentException("Unknown financial frequency: " + freqStr);
            }
        }

        /// <summary>
        /// True when the text parses as a number in the current culture.
        /// </summary>
        public static bool IsNumeric(string value)
        {
            double number;
            return !string.IsNullOrWhiteSpace(value) && double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out number);
        }

        public static bool IsGuid(string value)
        {
            Guid guid;
            return Guid.TryParse(value, out guid);
        }

        /// <summary>
        /// Keeps the digits only: "1,234.5 %" gives "12345". Null gives an empty string.
        /// </summary>
        public static string RemoveNonNumeric(this string value)
        {
            var result = new StringBuilder();
            foreach (var c in value ?? string.Empty)
            {
                if (char.IsDigit(c)) result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Keeps the digits and dots: "1,234.5 %" gives "1234.5". Null gives an empty string.
        /// </summary>
        public static string RemoveNonNumericNotDot(this string value)
        {
            var result = new StringBuilder();
            foreach (var c in value ?? string.Empty)
            {
                if (char.IsDigit(c) || c == '.') result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// The byte form of a text file written by the add-in (UTF-8); BytesToString reverses it.
        /// </summary>
        public static byte[] StringToBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value ?? string.Empty);
        }

        public static string BytesToString(byte[] bytes)
        {
            return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// A copy whose keys are lower-cased; when two keys differ only in case, the later wins.
        /// </summary>
        public static IDictionary<string, string> ConvertDictionaryToLowerKey(IDictionary<string, string> dictionary)
        {
            var result = new Dictionary<string, string>();
            if (dictionary == null) return result;
            foreach (var kv in dictionary)
            {
                result[kv.Key == null ? null : kv.Key.ToLower()] = kv.Value;
            }
            return result;
        }

        /// <summary>
        /// Splits value around the first open bracket and its matching close bracket (nested pairs
        /// are skipped): "a[b[c]]d" with "[" and "]" gives ("a", "b[c]", "d", true). Item4 is
        /// false, with value as Item1, when there is no balanced pair. trim trims the three parts.
        /// </summary>
        public static Tuple<string, string, string, bool> SplitStringInBracket(string value, string open, string close, bool trim)
        {
            var notFound = new Tuple<string, string, string, bool>(value, string.Empty, string.Empty, false);
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(open) || string.IsNullOrEmpty(close))
            {
                return notFound;
            }
            int start = value.IndexOf(open, StringComparison.Ordinal);
            if (start < 0)
            {
                return notFound;
            }
            int depth = 0;
            int i = start;
            while (i < value.Length)
            {
                if (string.CompareOrdinal(value, i, open, 0, open.Length) == 0)
                {
                    depth++;
                    i += open.Length;
                }
                else if (string.CompareOrdinal(value, i, close, 0, close.Length) == 0)
                {
                    depth--;
                    if (depth == 0)
                    {
                        string prefix = value.Substring(0, start);
                        string infix = value.Substring(start + open.Length, i - start - open.Length);
                        string suffix = value.Substring(i + close.Length);
                        if (trim)
                        {
                            prefix = prefix.Trim();
                            infix = infix.Trim();
                            suffix = suffix.Trim();
                        }
                        return new Tuple<string, string, string, bool>(prefix, infix, suffix, true);
                    }
                    i += close.Length;
                }
                else
                {
                    i++;
                }
            }
            return notFound;
        }

        /// <summary>
        /// Splits value at the first separator: "tag|value" gives ("tag", "value", true); without
        /// a separator Item3 is false and Item1 holds value.
        /// </summary>
        public static Tuple<string, string, bool> SplitStringBySeparator(string value, string separator, bool trim)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(separator))
            {
                return new Tuple<string, string, bool>(value, string.Empty, false);
            }
            int index = value.IndexOf(separator, StringComparison.Ordinal);
            if (index < 0)
            {
                return new Tuple<string, string, bool>(value, string.Empty, false);
            }
            string first = value.Substring(0, index);
            string second = value.Substring(index + separator.Length);
            if (trim)
            {
                first = first.Trim();
                second = second.Trim();
            }
            return new Tuple<string, string, bool>(first, second, true);
        }

        /// <summary>
        /// Turns JSON-style escapes such as \u00e9 back into the characters they stand for.
        /// </summary>
        public static string DecodeEncodedNonAsciiCharacters(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return EncodedNonAscii.Replace(value, m => ((char)int.Parse(m.Groups["code"].Value, NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// Same as DecodeEncodedNonAsciiCharacters for escapes that were escaped once more
        /// (\\u00e9).
        /// </summary>
        public static string DecodeEncodedNonAsciiCharactersWithExtraEscape(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return EncodedNonAsciiExtraEscape.Replace(value, m => ((char)int.Parse(m.Groups["code"].Value, NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// True when latestVersion (e.g. "9.6.0" from the update server) is newer than this
        /// add-in's AddinConstants.VERSION, compared part by part as numbers, so "9.5.10" is newer
        /// than "9.5.3". Text that is no version gives false.
        /// </summary>
        public static bool NeedUpgrade(string latestVersion)
        {
            Version latest;
            Version current;
            if (string.IsNullOrWhiteSpace(latestVersion)
                || !Version.TryParse(latestVersion.Trim(), out latest)
                || !Version.TryParse(AddinConstants.VERSION, out current))
            {
                return false;
            }
            return Normalize(latest) > Normalize(current);
        }

        /// <summary>
        /// Missing parts count as 0, so "9.5.3" and "9.5.3.0" are the same version.
        /// </summary>
        private static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }
    }
}
