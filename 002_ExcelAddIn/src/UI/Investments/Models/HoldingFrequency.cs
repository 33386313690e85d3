/*
 * Frequency choice for holdings; Names and ShortNames are parallel, so All pairs with A, Daily
 * with D, and so on.
 */
namespace ExcelAddIn.UI.Investments.Models
{
    class HoldingFrequency : FrequencySelection
    {
        public string[] Names = new string[] { "All", "Daily", "Monthly", "Quarterly", "Yearly" };
        public string[] ShortNames = new string[] { "A", "D", "M", "Q", "Y" };

        public HoldingFrequency()
        {
            OPTION_NAME = FREQUENCY_NAME;
            initOptionBase(Names, ShortNames, 0);
        }
    }
}
