/*
 * Checks whether a string is the name of one of the formula parameter keywords in the nested enum,
 * either as written or after upper-casing.
 */
using System;

namespace ExcelAddIn.Utils
{
    class IXTEVIKParam
    {
        public enum Parameters
        {
            CORR,
            CURR,
            DATEFMT,
            DATES,
            DAYS,
            FILL,
            FREQ,
            GAP,
            PORY,
            QUOTE,
            SORT,
            SCALE,
            RTYPE,
            ASCENDING,
            SOURCE,
            BENCHMARK,
            RFP,
            COMP,
            WIN,
            SHIFT,
            ANN,
            CONTI,
            DEBUG,
            MOCK,
            USER,
            FITTYPE,
            SCTYPE,
            CFVAL,
            SCVAL,
            THZON,
            SHOWCORRECTION,
            ALLVERSIONS,
            LATESTVALUE,
            ASOFDATE,
            ROLL
        }
        public static bool contains(string str)
        {
            // This Enum.TryParse overload is case-sensitive, so "CORR" passes and "corr" fails. It
            // also accepts integer text such as "3".
            return Enum.TryParse(str, out Parameters _);
        }
        public static bool containsIgnoreCase(string str)
        {
            // A null argument throws at ToUpper before any lookup happens.
            return contains(str.ToUpper());
        } 
    }
}
