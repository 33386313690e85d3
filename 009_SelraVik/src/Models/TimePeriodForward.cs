/*
 * The same four units as TimePeriod but without AllData, each labelled through a Display
 * attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace SelraVik.Models
{
    public enum TimePeriodForward
    {
        [Display(Name = "Years")]
        Years,
        [Display(Name = "Months")]
        Months,
        [Display(Name = "Weeks")]
        Weeks,
        [Display(Name = "Days")]
        Days
    }
}
