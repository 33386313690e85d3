/*
 * Contract for converting a number to column-style letters, implemented by ConversionUtils.
 */
namespace Utilities.Conversions
{
    public interface IConversionUtils
    {
        string ConvertNumberToSequentialLetter(int numberToConvert);
    }
}
