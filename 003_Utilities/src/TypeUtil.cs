using System;

namespace Utilities
{
    /// <summary>
    /// Value types of a data point, as the "vtype" attributes of the data-point files give them.
    /// </summary>
    public static class TypeUtil
    {
        public static class ValueType
        {
            public const string TEXT = "text";
            public const string NUMBER = "number";
            public const string DATE_NORMAL = "date";
        }
    }

    /// <summary>
    /// The "s" attribute of a data point: a current value or a time series.
    /// </summary>
    public static class DPType
    {
        public const int CURRENT = 0;
        public const int SERIES = 1;
    }

    /// <summary>
    /// Reads a frequency: an IXTEVIKFreq member name, or a one-letter frequency code of the formulas
    /// (1 = day to day, D, W, M, Q, S, Y, A = auto). Anything else gives Auto.
    /// </summary>
    public static class IXTEVIKFreqConv
    {
        public static IXTEVIKFreq Parse(string freq)
        {
            freq = (freq ?? string.Empty).Trim();
            if (Enum.TryParse(freq, false, out IXTEVIKFreq named) && !int.TryParse(freq, out _))
            {
                return named;
            }
            switch (freq.ToUpper())
            {
                case "1": return IXTEVIKFreq.DayToDay;
                case "D": return IXTEVIKFreq.Daily;
                case "W": return IXTEVIKFreq.Weekly;
                case "M": return IXTEVIKFreq.Monthly;
                case "Q": return IXTEVIKFreq.Quarterly;
                case "S": return IXTEVIKFreq.SemiAnnually;
                case "Y": return IXTEVIKFreq.Yearly;
                default: return IXTEVIKFreq.Auto;
            }
        }
    }
}
