/*
 * Lists averaging granularities from yearly down to hourly, plus Default. Each member carries a
 * DataAnnotations Display name, such as "Avg Monthly", used as its label.
 */
using System.ComponentModel.DataAnnotations;

namespace SelraVik.Models
{
    public enum TimeAverageUnit
    {
        [Display(Name = "Default")]
        Default,
        [Display(Name = "Avg Yearly")]
        Yearly,
        [Display(Name = "Avg Quarterly")]
        Quarterly,
        [Display(Name = "Avg Monthly")]
        Monthly,
        [Display(Name = "Avg Weekly")]
        Weekly,
        [Display(Name = "Avg Daily")]
        Daily,
        [Display(Name = "Avg Hourly")]
        Hourly
    }
}
