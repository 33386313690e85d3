/*
 * A flat bag of curve settings with no logic. It holds the time zone, plot layout, contract sort
 * order, NaN display and decimal precision, plus four view flags named Search, Browse, History and
 * Favorite, and a tab index.
 */
namespace SelraVik.Models
{
    public class LDSCurveSettingsModel
    {
        public string SelectedTimeZone { get; set; }
        public bool CompactPlot { get; set; }
        public bool PlotHorizontal { get; set; }
        public bool SortContractsAscending { get; set; }
        public bool DisplayNaNs { get; set; }
        public bool Search { get; set; }
        public bool Browse { get; set; }
        public bool History { get; set; }
        public bool Favorite { get; set; }
        public int TabIndex { get; set; }

        public int DecimalPrecision { get; set; }
    }
}
