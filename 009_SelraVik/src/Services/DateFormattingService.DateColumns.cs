namespace SelraVik.Services
{
    using SelraVik.Class;

    public partial class DateFormattingService
    {
        /// <summary>
        /// Date in column 0 (time of day removed unless it is an hourly table) and, when the table
        /// has a time column, the time (or the hour number when hour ending is shown) in column 1.
        /// Row 0 holds the headers and is left as it is.
        /// </summary>
        private static void AdjustDateFormatSeparateDateTime(MpTimeSeries timeSeries, ref object[,] dataArray, ref object[,] numberFormatArray, string useDateFormat)
        {
            for (var row = 1; row <= dataArray.GetUpperBound(0); row++)
            {
                SetDateFormatForDateCell(ref dataArray[row, 0], ref numberFormatArray[row, 0], useDateFormat, true, timeSeries.DateHourCross);

                if (timeSeries.TimeColumnCount > 0 && dataArray.GetUpperBound(1) >= 1)
                {
                    if (timeSeries.DisplayHourEnding)
                    {
                        SetDateFormatForHourCell(ref dataArray[row, 1], ref numberFormatArray[row, 1], true);
                    }
                    else
                    {
                        SetDateFormatForTimeCell(ref dataArray[row, 1], ref numberFormatArray[row, 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Date (with its time when the series has times) in column 0 of every row but the header.
        /// </summary>
        private static void AdjustDateFormatCombinedDateTime(MpTimeSeries timeSeries, ref object[,] dataArray, ref object[,] numberFormatArray, string useDateFormat)
        {
            for (var row = 1; row <= dataArray.GetUpperBound(0); row++)
            {
                SetDateFormatForDateCell(ref dataArray[row, 0], ref numberFormatArray[row, 0], useDateFormat, false, timeSeries.DateHourCross);
            }
        }
    }
}
