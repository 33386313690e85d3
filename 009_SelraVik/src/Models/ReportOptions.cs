/*
 * Collects report layout and output choices: contract sorting and limiting, NaN display, plot
 * orientation and compactness, worksheet or cell clearing, autofit, continuous contracts,
 * transaction date order and decimal precision. Five defaults are taken from the shared LDS
 * settings when an instance is built and the rest are fixed. CopyFrom lets one instance take over
 * another's values.
 */
namespace SelraVik.Models
{
    public class ReportOptions
    {
        public ReportOptions()
        {
           // The shared setting stores descending order, so the ascending flag is its negation.
           SortContractsAscending = !EvdaNex.RTD.RTDHelper.LDSSettings.SortContractDescend;
           CsLimitContracts = false;
           NumOfContracts = 1;
           DisplayNaNs = EvdaNex.RTD.RTDHelper.LDSSettings.DisplayNaNs;
           PlotHorizontal = EvdaNex.RTD.RTDHelper.LDSSettings.PlotHorizontal;
           CompactPlot = EvdaNex.RTD.RTDHelper.LDSSettings.CompactPlot;
           ClearWorksheet = false;
           ClearCells = false;
           // ClearCellRange starts as an empty string rather than null.
           ClearCellRange = "";
           AutoFit = true;
           DisplayContinuousContracts = false;
           SortTransactionDatesAscending = false;
           DecimalPrecision = EvdaNex.RTD.RTDHelper.LDSSettings.DecimalPrecision;
        }

        /// <summary>
        /// Copies all thirteen properties; opt must be non-null. Values are stored, so later
        /// changes to the shared settings do not reach an instance once it is constructed or
        /// copied.
        /// </summary>
        public void CopyFrom(ReportOptions opt)
        {
            this.CsLimitContracts = opt.CsLimitContracts;
            this.NumOfContracts = opt.NumOfContracts;
            this.DisplayNaNs = opt.DisplayNaNs;
            this.SortContractsAscending = opt.SortContractsAscending;
            this.PlotHorizontal = opt.PlotHorizontal;
            this.CompactPlot = opt.CompactPlot;
            this.ClearWorksheet = opt.ClearWorksheet;
            this.ClearCells = opt.ClearCells;
            this.ClearCellRange = opt.ClearCellRange;
            this.AutoFit = opt.AutoFit;
            this.DisplayContinuousContracts = opt.DisplayContinuousContracts;
            this.SortTransactionDatesAscending = opt.SortTransactionDatesAscending;
            this.DecimalPrecision = opt.DecimalPrecision;
        }

        public bool CsLimitContracts { get; set; }
        public int NumOfContracts { get; set; }
        public bool DisplayNaNs { get; set; }
        public bool SortContractsAscending { get; set; }
        public bool PlotHorizontal { get; set; }
        public bool CompactPlot { get; set; }
        public bool ClearWorksheet { get; set; }
        public bool ClearCells { get; set; }
        public string ClearCellRange { get; set; }
        public bool AutoFit { get; set; }
        public bool DisplayContinuousContracts { get; set; }
        public bool SortTransactionDatesAscending { get; set; }

        public int DecimalPrecision { get; set; }
    }
}
