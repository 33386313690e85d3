/*
 * Turns a positive number into spreadsheet-style column letters; zero or negative input yields an
 * empty string.
 */
namespace Utilities.Conversions
{
    public class ConversionUtils : IConversionUtils
    {
        public string ConvertNumberToSequentialLetter(int numberToConvert)
        {
            var columnName = "";

            while (numberToConvert > 0)
            {
                // Decrementing first makes this base 26 with no zero digit: 28 becomes 27,
                // remainder 1 gives 'B', then 1 becomes 0 and gives 'A', so the result is "AB".
                numberToConvert--;
                int remainder = numberToConvert % 26;
                columnName = (char) (remainder + 65) + columnName;
                numberToConvert = (numberToConvert - remainder)/26;
            }
            return columnName;
        }
    }
}
