/*
 * Turns a position's comma-separated key=value parameter string into a dictionary and reads single
 * entries from it, as text or as a bool. Each lookup reparses the whole string, so there is no
 * cached state.
 */
using System;
using System.Collections.Generic;
using ExcelAddIn.FormulaData;

namespace ExcelAddIn.Utils
{
    public class SplitActualAdditionalParameters
    {
        //-- Put the formula parameter like $dPts=L,.. in dictionary form
        public static Dictionary<string, string> ParseAdditionalParameters(Position pos)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            
            // The whole string is upper-cased, values included. "dPts=L, Hdr = true" yields DPTS →
            // "L" and HDR → "TRUE".
            string[] arrParam = pos.actualParametersString.ToUpper().Split(',');
            foreach (string str in arrParam)
            {
                string[] arrKeyPair = str.Split('=');
                // Pieces with no '=' or with more than one are skipped. A repeated key keeps the
                // last value.
                if (2 == arrKeyPair.Length)
                {
                    string key = arrKeyPair[0].Trim().ToUpper();
                    string val = arrKeyPair[1].Trim();

                    dictionary[key] = val;
                }
            }
            return dictionary;
        }

        public static string getFormulaParameter(string key, Position pos)
        {
            var ret = "";
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary = ParseAdditionalParameters(pos);
            // Keys are stored upper-cased, so the caller's key must be upper-case to match. A
            // missing key and an empty value both give "".
            if (dictionary.ContainsKey(key))
            {
                var val = dictionary.GetValue(key);
                if (!string.IsNullOrEmpty(val))
                {
                    ret = val;
                }
                else
                {
                    ret = "";
                }
            }
            return ret;
        }

        public static bool getFormulaParameter(string key, Position pos, bool defaultRet)
        {
            var ret = defaultRet;
            var tmp = getFormulaParameter(key, pos);
            bool bRtn;
            // Boolean.TryParse ignores case, so the upper-cased "TRUE" and "FALSE" parse. Any
            // other text, including "" for a missing key, returns defaultRet.
            var suc = Boolean.TryParse(tmp, out bRtn);
            if (suc)
            {
                ret = bRtn;
            }
            return ret;
        }
    }
}
