/*
 * Period units Years, Months, Weeks and Days, plus AllData, each labelled through a Display
 * attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace SelraVik.Models
{
    public enum TimePeriod
    {
        [Display(Name = "Years")]
        Years,
        [Display(Name = "Months")]
        Months,
        [Display(Name = "Weeks")]
        Weeks,
        [Display(Name = "Days")]
        Days,
        [Display(Name = "All Data")]
        AllData
    }
}
