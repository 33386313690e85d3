using System;
using System.Collections.Generic;

namespace ExcelAddIn.Utils
{
    static class ExternsionUtil
    {
        /// <summary>
        /// Returns null for a missing key instead of throwing.
        /// </summary>
        public static string GetValue(this Dictionary<String, String> attrArry, string key)
        {
            if (attrArry.ContainsKey(key))
            {
                return attrArry[key];
            }
            else
            {
                return null;
            }
        }
    }
}
