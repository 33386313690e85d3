/*
 * Holds a time-series cell value with its number format and two display flags, and compares
 * instances by all four fields.
 */
using System;

namespace SelraVik.Services
{
    public class MpTimeSeriesResult : IEquatable<MpTimeSeriesResult>
    {
        private MpTimeSeriesResult()
        {
            Highlighting = false;
            Coloring = false;
        }

        public MpTimeSeriesResult(object value, object numberFormat, bool highlighting, bool coloring)
        {
            Value = value;
            NumberFormat = numberFormat;
            Highlighting = highlighting;
            Coloring = coloring;
        }

        public object Value { get; set; }

        public object NumberFormat { get; set; }

        public bool Highlighting { get; set; }

        public bool Coloring { get; set; }

        /// <summary>
        /// Values and formats compare through their own Equals, so two separately boxed doubles of
        /// 1.5 match; a null other gives false.
        /// </summary>
        public bool Equals(MpTimeSeriesResult other)
        {
            if (other == null) return false;
            return (Value.Equals(other.Value) && NumberFormat.Equals(other.NumberFormat) &&
                    Highlighting.Equals(other.Highlighting) && Coloring.Equals(other.Coloring));
        }
    }
}
