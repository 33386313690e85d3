/*
 * Builds the text of an Excel formula that calls the function named by
 * AddinConstants.MORNGETCURVE. The arguments are the feed, root and column references, the start
 * and end dates, and a quoted, comma-separated option list drawn from the report settings, curve
 * method, date options and step type. ResetOffsetRefs must be called before Build, because Build
 * reads only the Offset references and appends nothing for unset ones.
 */
using System.Linq;
using System.Text;
using SelraVik.Models;
using SelraVik.MPCurve.Class;

namespace SelraVik.Class
{
    public class MpCurveFormulaBuilder
    {
        private string OriginalOffsetColsRef;
        private string OriginalOffsetRootRef;
        private string OriginalOffsetFeedRef;

        //offset ccv formula
        private string OffsetColsRef;
        private string OffsetRootRef;
        private string OffsetFeedRef;

        private CurveDateOptions date;
        private ReportOptions report;
        private CurveMethod method;
        /// <summary>
        /// The default step type is the third display entry; a step option is written only when a
        /// different one is chosen.
        /// </summary>
        private string stepType = MpCurve.StepTypesDisplay[2];

        private MpCurveFormulaBuilder() { }
        public MpCurveFormulaBuilder(CurveDateOptions date,
            ReportOptions report,
            CurveMethod method,
            string stepType)
        {
            this.date = date;
            this.report = report;
            this.method = method;
            this.stepType = stepType;
        }

        public string StepType
        {
            get { return stepType; }
            set { stepType = value; }
        }

        public void SetOriginalOffsetRefs(string feedAddress, string rootAddress, string colsAddress)
        {
            this.OriginalOffsetFeedRef = feedAddress;
            this.OriginalOffsetRootRef = rootAddress;
            this.OriginalOffsetColsRef = colsAddress;
        }

        public void ResetOffsetRefs(string feedAddress, string rootAddress, string colsAddress)
        {
            this.OffsetFeedRef = feedAddress;
            this.OffsetRootRef = rootAddress;
            this.OffsetColsRef = colsAddress;
        }
         
        /// <summary>
        /// Produces =NAME(feed,root,start,end,cols,"options"), where NAME is the MORNGETCURVE
        /// constant. For example, A1, B1 and C1 with options sort=descend,DecimalPrecision=2 give
        /// =NAME(A1,B1,start,end,C1,"sort=descend,DecimalPrecision=2"). Dates are appended through
        /// their own ToString.
        /// </summary>
        public string Build()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("=").Append(Utilities.AddinConstants.MORNGETCURVE).Append("(")
                .Append(OffsetFeedRef).Append(",")
                .Append(OffsetRootRef).Append(",")
                .Append(date.StartDate).Append(",")
                .Append(date.EndDate).Append(",")
                .Append(OffsetColsRef)
                .Append(GetKvpPhrase4Curve())
                .Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// GetKvpList4Curve always adds DecimalPrecision, so in practice the list is never empty
        /// and the leading comma with the quoted list is always appended.
        /// </summary>
        public string GetKvpPhrase4Curve()
        {
            string kvpValueString = GetKvpList4Curve();
            if (!string.IsNullOrEmpty(kvpValueString))
            {
                return ",\"" + kvpValueString + "\"";
            }
            return string.Empty;
        }

        /// <summary>
        /// Each active setting adds one entry, either a bare flag such as ClearWorksheet or a pair
        /// such as sort=descend, in the fixed order of these checks. Sort and autofit are written
        /// only when their setting is false, and DecimalPrecision is always written last.
        /// </summary>
        public string GetKvpList4Curve()
        {
            StringBuilder sb = new StringBuilder();
            if (report.ClearWorksheet)
            {
                AddVariableToKvpString(sb, "ClearWorksheet");
            }
            if (report.ClearCells)
            {
                AddVariableToKvpString(sb, "ref_opt", "=", report.ClearCellRange);
            }
            if (!report.SortContractsAscending)
            {
                AddVariableToKvpString(sb, "sort", "=", "descend");
            }
            if (report.CsLimitContracts)
            {
                AddVariableToKvpString(sb, "contracts", "=", report.NumOfContracts.ToString());
            }
            if (report.DisplayNaNs)
            {
                AddVariableToKvpString(sb, "DisplayNaN");
            }
            if (method == CurveMethod.ArbitrageFree)
            {
                AddVariableToKvpString(sb, "CurveMethodArbitrageFree");
            }
            if (method == CurveMethod.ArbitrageFreeBasic)
            {
                AddVariableToKvpString(sb, "CurveMethodArbitrageFreeBasic");
            }
            if (report.PlotHorizontal)
            {
                AddVariableToKvpString(sb, "plot", "=", "horizontal");
            }
            if (report.CompactPlot)
            {
                AddVariableToKvpString(sb, "compactplot", "=", "true");
            }
            if (!report.AutoFit)
            {
                AddVariableToKvpString(sb, "autofit", "=", "false");
            }
            if (report.DisplayContinuousContracts)
            {
                AddVariableToKvpString(sb, "DisplayContinuousContracts");
            }
            if (report.SortTransactionDatesAscending)
            {
                AddVariableToKvpString(sb, "sort_transdate", "=", "ascending");
            }
            // The period is added to the relative entry with its own comma, giving
            // relative=true,period=3 followed by a space and the period text. The period is left
            // out when SelectedPeriod is null, even if relative is on.
            if (date.RelativeSelected)
            {
                AddVariableToKvpString(sb, "relative", "=", "true");
                if (date.SelectedPeriod != null)
                {
                    AddStringsToKvpString(sb, ",", "period", "=", date.SelectedNumOfTimePeriods.ToString(),
                                          " ", date.SelectedPeriod);
                }
            }
            // Compares against the default step ignoring case; a null stepType would throw here.
            if (!stepType.Equals(MpCurve.StepTypesDisplay[2], System.StringComparison.CurrentCultureIgnoreCase))
            {
                AddVariableToKvpString(sb, "step", "=", stepType);
            }
            if (date.DisplayHourEnding)
            {
                AddVariableToKvpString(sb, "HE");
            }
            if (date.HourlyTable)
            {
                AddVariableToKvpString(sb, "DateHourCross");
            }
            if (date.IncludeWeekend)
            {
                AddVariableToKvpString(sb, "IncludeWeekend");
            }
            AddVariableToKvpString(sb, "DecimalPrecision", "=", report.DecimalPrecision.ToString());
            return sb.ToString();
        }
        /// <summary>
        /// Puts a comma before every entry except the first, so the list never starts or ends with
        /// one.
        /// </summary>
        private static void AddVariableToKvpString(StringBuilder sb, params string[] stringsToAdd)
        {
            if (sb.Length > 0)
            {
                sb.Append(",");
            }
            AddStringsToKvpString(sb, stringsToAdd);
        }
        /// <summary>
        /// Joins the parts with no separator, so callers pass "=" and spaces as their own parts.
        /// </summary>
        private static void AddStringsToKvpString(StringBuilder sb, params string[] stringsToAdd)
        {
            foreach (string str in stringsToAdd)
            {
                sb.Append(str);
            }
        }
    }
}
