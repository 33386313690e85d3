namespace EvdaNex.RTD
{
    /// <summary>A quote and the time it was made, as an Excel date number (OLE Automation date).</summary>
    public class QuoteValueWTimeStamp
    {
        public QuoteValueWTimeStamp(decimal value, double dateTime)
        {
            Value = value;
            DateTime = dateTime;
        }

        public decimal Value { get; private set; }

        public double DateTime { get; private set; }
    }
}
