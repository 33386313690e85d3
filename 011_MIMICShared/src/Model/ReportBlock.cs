using System;
using System.Collections.Generic;

namespace MIMICShared.Model
{
    /// <summary>
    /// One block of a query report: rows (dates, and times for intraday data) by columns, values
    /// stored flat and row-major (row * numCols + col), and per-column summary statistics.
    /// </summary>
    public class ReportBlock
    {
        public ReportBlock()
        {
            values = new List<double>();
            rowDates = new List<DateTime>();
            rowTimes = new List<DateTime>();
            attributeHeadings = new List<string>();
            columnHeadings = new List<string>();
            columnHeadingIndices = new List<int>();
            summaryReport = new List<ReportSummaryBlock>();
        }

        public int numRows { get; set; }
        public int numCols { get; set; }
        public int numAttributes { get; set; }
        public List<double> values { get; set; }
        public List<DateTime> rowDates { get; set; }
        public List<DateTime> rowTimes { get; set; }
        public List<string> attributeHeadings { get; set; }
        public List<string> columnHeadings { get; set; }
        public List<int> columnHeadingIndices { get; set; }
        public List<ReportSummaryBlock> summaryReport { get; set; }
    }

    /// <summary>
    /// Summary statistics of one report column.
    /// </summary>
    public class ReportSummaryBlock
    {
        public double sum { get; set; }
        public double avg { get; set; }
        public double avgPositive { get; set; }
        public double avgNegative { get; set; }
        public double pctPositive { get; set; }
        public double pctNegative { get; set; }
        public double highest { get; set; }
        public double lowest { get; set; }
        public double variance { get; set; }
        public double stdDeviation { get; set; }
        public double zStat { get; set; }
    }

    /// <summary>
    /// What a refreshed hourly table formula keeps between refreshes, so that a "today only"
    /// refresh can add today's rows to the statistics of the earlier ones.
    /// </summary>
    public class ForHourlyTableRefresh
    {
        public ForHourlyTableRefresh()
        {
            NumOfPositive = new List<int>();
            NumOfNegative = new List<int>();
            SumOfPositive = new List<double>();
            SumOfNegative = new List<double>();
            AveragePositive = new List<double>();
            AverageNegative = new List<double>();
            PctPositiveData = new List<double>();
            PctNegativeData = new List<double>();
            SummaryReport = new List<ReportSummaryBlock>();
            ListOfPrevVariance = new Dictionary<int, List<double>>();
            ValuesAddressCells = new List<string>();
        }

        /// <summary>End date of the last refresh.</summary>
        public DateTime LastDate { get; set; }
        public int NumOfDates { get; set; }
        public int SkippedNanRows { get; set; }
        public int SymbolsCount { get; set; }
        /// <summary>Address ("A1:B2") of the cells that shift down when rows are added.</summary>
        public string ShiftingCells { get; set; }
        public List<string> ValuesAddressCells { get; set; }
        public List<int> NumOfPositive { get; set; }
        public List<int> NumOfNegative { get; set; }
        public List<double> SumOfPositive { get; set; }
        public List<double> SumOfNegative { get; set; }
        public List<double> AveragePositive { get; set; }
        public List<double> AverageNegative { get; set; }
        public List<double> PctPositiveData { get; set; }
        public List<double> PctNegativeData { get; set; }
        public List<ReportSummaryBlock> SummaryReport { get; set; }
        /// <summary>Past (non-NaN) values per column index.</summary>
        public Dictionary<int, List<double>> ListOfPrevVariance { get; set; }
    }
}
