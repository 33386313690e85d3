/*
 * Intraday averaging steps, from minutely up to hourly.
 */
namespace SelraVik.Models
{
    public enum TimeAverageIntraDayUnit
    {
        Minutely,
        FiveMinutely,
        FifteenMinutely,
        ThirtyMinutely,
        Hourly
    }
}
