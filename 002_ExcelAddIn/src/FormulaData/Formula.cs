/*
 * Formula describes one data request (type, security, data point, date range and named parameters)
 * and derives an identity from those fields. formJson joins the fields and the key-sorted
 * parameters into one '?'-separated string, encode hashes it with SHA-512, and Hash caches that
 * digest, falling back to a random GUID. CompareTo orders formulas by shared range position, then
 * row and column offset, then the request fields and guid, so members of one shared range sort
 * together in cell order. splitParameters turns text such as "a=1; b=2" into an upper-cased
 * name/value map and rewrites only the ASOFDATE value to an ISO date.
 */
using MIMICShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ExcelAddIn.Utils;
using System.IO.Compression;
using ExcelAddIn.UDFs;

namespace ExcelAddIn.FormulaData
{
    /// <summary>
    /// Identity for caching or lookup comes from Hash; ordering comes from CompareTo.
    /// </summary>
    public class Formula : IComparable
    {
        public DataTypeInfo FormulaType { get; set; }
        public string Security { get; set; }
        public string DataPoint { get; set; }

        public bool isIXTEVIK { get; set; }

        private string startDate = "";
        public string endDate = "";
        private string hash = "";
        private string sharedRangePosition = "";
        public static readonly string AS_OF_DATE = "ASOFDATE";
        /// <summary>
        /// Filled by setParameters; formJson re-stores it in key order.
        /// </summary>
        private Dictionary<string, string> parameters = new Dictionary<string, string>();

        public string StartDate { get => startDate; set => startDate = value; }
        public string EndDate { get => endDate; set => endDate = value; }
        /// <summary>
        /// Computed once on first read and then cached, so later changes to the fields or
        /// parameters do not change it.
        /// </summary>
        public string Hash { 
            get
            {
                if(string.IsNullOrEmpty(hash))
                {
                    hash = encode();
                }
                if(string.IsNullOrEmpty(hash))
                {
                    hash = Guid.NewGuid().ToString();
                }

                return hash;
            }
        }
        public string guid { get; set; }
        public int RowOffset { get; set; }
        public int ColumnOffset { get; set; }
        public string SharedRangePosition { get => sharedRangePosition; set => sharedRangePosition = value; }

        public Formula() {}

        public bool isRangeReferenceFormula()
        {
            return !string.IsNullOrEmpty(SharedRangePosition);
        }

        /// <summary>
        /// Example: type T, security S, data point D, empty dates and no parameters give
        /// "T?S?D???{}" followed by serialized JSON of an empty map.
        /// </summary>
        private string formJson()
        {
            // Sorting by key means the same parameters entered in a different order serialize to
            // the same text and give the same hash.
            parameters = parameters.OrderBy(o => o.Key).ToDictionary(p => p.Key, p => p.Value);
            string pos = JsonUtils.Serialize(parameters);

            return string.Format("{0}?{1}?{2}?{3}?{4}?{5}", FormulaType, Security, DataPoint, StartDate, EndDate, pos);
        }

        /// <summary>
        /// Returns a new GUID instead of a digest when hashing yields nothing, so such a formula
        /// matches no other.
        /// </summary>
        public string encode()
        {
            string jsonStr = formJson();
            string hash = SecurityUtils.encodeSHA512(jsonStr, false);
            if(string.IsNullOrEmpty(hash))
            {
                return System.Guid.NewGuid().ToString();
            }

            if(string.IsNullOrEmpty(jsonStr))
            {
                Helper.LogError("Failed to get encoded string");
                return System.Guid.NewGuid().ToString();
            }

            return hash;
        }

        /// <summary>
        /// The argument is cast with as and dereferenced at once, so it must be a Formula.
        /// </summary>
        public int CompareTo(object obj)
        {
            Formula f = obj as Formula;
            int ret = 0;
            // Formulas with different shared range positions are ordered by that text alone; the
            // remaining keys only break ties within one range.
            ret = string.Compare(sharedRangePosition, f.sharedRangePosition);
            if (ret != 0)
            {
                return ret;
            }
            /// for range reference
            if (RowOffset != f.RowOffset)
            {
                // Row offset comes before column offset: offsets (0,1) and (1,0) in one range sort
                // with (0,1) first.
                if (RowOffset <= f.RowOffset)
                {
                    return -1;
                }

                return 1;
            }
            if(ColumnOffset != f.ColumnOffset)
            {
                if(ColumnOffset <= f.ColumnOffset)
                {
                    return -1;
                }

                return 1;
            }

            // Compared with ordinary ordering operators, so FormulaType values are ranked by the
            // type's own comparison.
            if (FormulaType != f.FormulaType)
            {
                if (FormulaType <= f.FormulaType)
                {
                    return -1;
                }

                return 1;
            }

            ret = string.Compare(Security, f.Security);
            if (ret != 0)
            {
                return ret;
            }

            ret = string.Compare(DataPoint, f.DataPoint);
            if (ret != 0)
            {
                return ret;
            }
            ret = string.Compare(StartDate, f.StartDate);
            if (ret != 0)
            {
                return ret;
            }

            ret = string.Compare(EndDate, f.EndDate);
            if (ret != 0)
            {
                return ret;
            }

            // guid is the last tie-breaker; two formulas equal in every compared field and guid
            // compare as 0.
            ret = string.Compare(guid, f.guid);
            if (ret != 0)
            {
                return ret;
            }

            return 0;
        }

        /// <summary>
        /// If parsing fails, the trimmed, lower-cased input is returned unchanged instead of an ISO
        /// date.
        /// </summary>
        private static string changeDateFomatLacal2ISO(string date)
        {
            DateTime time = DateTime.Now;
            // Input arrives from splitParameters already upper-cased with spaces removed; it is
            // lower-cased here before parsing.
            date = date.Trim().ToLower();
            if (DateTimeHandler.parseSingleDateString(date, ref time, false, ""))
            {
                return EPIDateUtil.getISODate(time);
            }
            return date;
        }

        public void setParameters(string parameterInput)
        {
            parameters = splitParameters(parameterInput);
        }

        /// <summary>
        /// Parses from the end of the text backwards: each pass takes everything after the last '='
        /// as the value, and the text between the previous comma and that '=' as the name.
        /// </summary>
        public static Dictionary<string, string> splitParameters(string parameterInput)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(parameterInput))
            {
                return parameters;
            }

            // Upper-casing makes parameter names and values case-insensitive, so "asofdate" is
            // also seen as ASOFDATE.
            parameterInput = parameterInput.ToUpper();
            parameterInput = parameterInput.Replace(" ", "");
            // Semicolons and commas both act as separators after this replacement.
            parameterInput = parameterInput.Replace(";", ",");
            string name;
            string value;
            string paramInput = parameterInput;
            // Trace for "A=1,2,B=3": value "3", name "B", remaining "A=1,2"; then value "1,2",
            // name "A". A comma inside a value is therefore kept as part of it.
            int ind = paramInput.LastIndexOf("=");
            while (ind != -1)
            {
                value = paramInput.Substring(ind + 1);
                paramInput = paramInput.Substring(0, ind);

                // With no comma left, everything before the '=' is the name; text before the first
                // name with no '=' of its own, such as "X" in "X,A=1", is dropped.
                int indComma = paramInput.LastIndexOf(",");  
                if(indComma != -1)
                {
                    name = paramInput.Substring(indComma + 1);
                    paramInput = paramInput.Substring(0, indComma);
                }
                else
                {
                    name = paramInput;
                    paramInput = "";
                }

                // Pieces such as "A=" or "=1" are logged and skipped, not added.
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
                {
                    Helper.LogDebug("Error number of parameters:" + parameterInput);
                }
                else
                {
                    // only convert ASOFDate.
                    if (name.CompareTo(AS_OF_DATE) == 0)
                    {
                        value = changeDateFomatLacal2ISO(value);
                    }
                    // Dictionary.Add throws if the same name appears twice in the input.
                    parameters.Add(name, value);
                }
                // Searches only the text not yet consumed, so the loop ends once no '=' remains.
                ind = paramInput.LastIndexOf("=");
            }
            return parameters;
        }

        /// <summary>
        /// Returns the live map, not a copy.
        /// </summary>
        public Dictionary<string, string> getParameters()
        {
            return this.parameters;
        }
    }
}
