// Stand-in for Excel-DNA's worksheet value types (ExcelDna.Integration.dll): ExcelError, ExcelEmpty, ExcelMissing.
namespace ExcelDna.Integration
{
    /// <summary>Excel's error values, numbered as Excel numbers them.</summary>
    public enum ExcelError
    {
        ExcelErrorNull = 0,
        ExcelErrorDiv0 = 7,
        ExcelErrorValue = 15,
        ExcelErrorRef = 23,
        ExcelErrorName = 29,
        ExcelErrorNum = 36,
        ExcelErrorNA = 42,
        ExcelErrorGettingData = 43
    }

    /// <summary>The value of an empty cell.</summary>
    public sealed class ExcelEmpty
    {
        public static readonly ExcelEmpty Value = new ExcelEmpty();
        private ExcelEmpty() { }
    }

    /// <summary>The value passed for an argument left out of a call.</summary>
    public sealed class ExcelMissing
    {
        public static readonly ExcelMissing Value = new ExcelMissing();
        private ExcelMissing() { }
    }
}
