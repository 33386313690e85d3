using System;
using System.Collections.Generic;

namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Converts counts between data frequencies and moves dates by a frequency.
    /// </summary>
    public static class FrequencyUtil
    {
        /// <summary>
        /// Ordered from finest to coarsest; position in this list defines how frequencies compare.
        /// </summary>
        private static readonly List<MsFrequency> _dataFrequencyList = new List<MsFrequency> { MsFrequency.Daily,
            MsFrequency.Weekly, MsFrequency.Monthly,  MsFrequency.Quarterly, MsFrequency.SemiAnnually, MsFrequency.Annually, MsFrequency.None };
        // ex) _dataFrequencyConvTable[0] means # day in a week
        private static readonly List<int> _dataFrequencyConvTable = new List<int> { 7, 4, 3, 2, 2, 0 };

        public static IList<MsFrequency> DataFrequencyList { get { return _dataFrequencyList.AsReadOnly(); } }
        public static IList<int> DataFrequencyConvTable { get { return _dataFrequencyConvTable.AsReadOnly(); } }
        public static bool IsLessThan(MsFrequency unit, MsFrequency unit2)
        {
            // Frequencies not in the list get index -1 and so sort before Daily.
            return DataFrequencyList.IndexOf(unit) < DataFrequencyList.IndexOf(unit2);
        }
        public static bool SameLength(MsFrequency unit, double size, MsFrequency unit2, double size2)
        {
            var convUnit = IsLessThan(unit, unit2) ? unit : unit2;
            // Both sizes are converted to the finer unit before they are compared.
            return Math.Abs(GetConvertedValue(convUnit, unit, size) - GetConvertedValue(convUnit, unit2, size2)) < Double.Epsilon;
        }
        public static double GetConvertedValue(MsFrequency unit, MsFrequency unit2, double value)
        {
            var ret = value;
            var idxL = DataFrequencyList.IndexOf(unit);
            var idxR = DataFrequencyList.IndexOf(unit2);
            // Coarse to fine multiplies, e.g. 1 quarter to days is 3 * 4 * 7 = 84.
            if (idxL < idxR)
            { // less -> more
                for (var i = idxL; i < idxR; i++)
                {
                    ret *= DataFrequencyConvTable[i];
                }
            }
            else if (idxL > idxR)
            {
                for (var i = idxL; i > idxR; i--)
                {
                    // Fine to coarse divides only while the value divides exactly, so 10 days
                    // stays 10 days.
                    if (Math.Abs(ret % DataFrequencyConvTable[i - 1] - 0) > Double.Epsilon)
                    {
                        break;
                    }
                    ret /= DataFrequencyConvTable[i - 1];
                }
            }

            return ret;
        }
        public static DateTime DateMove(DateTime from, MsFrequency freq, int size)
        {
            var ret = from;
            // Daily, Weekly and Monthly steps; any unlisted frequency returns from unchanged.
            switch (freq)
            {
                case MsFrequency.Daily:
                    ret = from.AddDays(size);
                    break;
                case MsFrequency.Weekly:
                    ret = from.AddDays(size * 7);
                    break;
                case MsFrequency.Monthly:
                    ret = from.AddMonths(size);
                    break;
                case MsFrequency.Quarterly:
                    ret = from.AddMonths(size * 3);
                    break;
                case MsFrequency.SemiAnnually:
                    ret = from.AddMonths(size * 6);
                    break;
                case MsFrequency.Annually:
                    ret = from.AddYears(size);
                    break;
            }

            return ret;
        }
    }
}
