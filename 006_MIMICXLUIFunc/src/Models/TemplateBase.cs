/*
 * Base for the templates that write a DataRequest's response into a worksheet. The constructor
 * stores request and response and fixes the seasonal display year. Plot, which subclasses may
 * override, computes hours per day, clears the target area, restores the formula text and throws
 * when no data came back. The other helpers prepare data for output: they drop all-NaN rows or
 * columns from a ReportBlock in place, format values and times per request options, and merge row
 * dates from every report into one sorted list. For seasonal requests, merging moves dates onto a
 * common year and gives 29 February special handling. DateTimeForPlot is the merge key: its
 * equality ignores the year, while CompareTo, used by Sort, includes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MIMICShared;
using MIMICShared.Model;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using Utilities;
using Range = NetOffice.ExcelApi.Range;

namespace MIMICXLUIFunc.Models
{
    //the tempate to plot the DataRequest
    public abstract class TemplateBase
    {
        #region Properties

        public DataRequestResponse response { get; set; }
        public DataRequest request { get; set; }
        protected bool IsOffice2003 { get; set; }
        /// <summary>
        /// Fixed once by the constructor; 0 when the request is not seasonal.
        /// </summary>
        protected readonly int SeasonalDisplayYear;
        /// <summary>
        /// Non-zero offsets make UpdateREFInFormula rewrite references even when the plot came from
        /// a refresh click.
        /// </summary>
        protected int OffsetCol;
        protected int OffsetRow;

        //Adjust Date rows to display correct value for leap year
        private bool NeedAdjustYearToLeapYearSeason;
        private int YearToAdjustForStartDate;
        #endregion

        #region Constants
        protected const int SYMBOL_HEADER_IDX = 0;
        protected const int COLUMN_HEADER_IDX = 1;
        protected const int DESC_HEADER_IDX = 2;
        protected const int SEASONAL_YEAR_IDX = 3;
        protected const string CSContractMonthFormat = "MMM-yy";

        protected static string NaN = "nan";

        //Commodity Summary Members
        public static string[] Summary_Headers = { "Summary", "Sum", "Avg", "AvgPos", "AvgNeg", "PctPos", "PctNeg", "Maximum", "Minimum", "StdDev", "ZStat", "Variance" };
        /// <summary>
        /// Counts the "Summary" label as well, so it is 12, not the 11 statistics.
        /// </summary>
        public static int MEMBER_COUNT = Summary_Headers.Length;
        #endregion

        #region Variables

        //number of hours to make a day.
        public int HoursPerDay = 24;

        protected int HeaderRowCount = 4;
        protected int SymColCount = 2;

        #endregion

        #region Constructor
        /// <summary>
        /// req must not be null, because FigureStartYearForSeasonal reads it during construction.
        /// </summary>
        public TemplateBase(DataRequest req, DataRequestResponse resp, bool isOffice2003)
        {
            request = req;
            response = resp;
            IsOffice2003 = isOffice2003;
            
            SeasonalDisplayYear = FigureStartYearForSeasonal();
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Removes tabs and carriage returns only; newline characters stay. Null or empty is
        /// returned as given.
        /// </summary>
        protected string RemoveInvisibleFromTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                return title;
            }
            return title.Replace("\t", string.Empty).Replace("\r", string.Empty);
        }

        /// <summary>
        /// A string that parses with the add-in's provider and styles becomes an OLE Automation day
        /// number, so Excel stores a real date. Anything else is returned unchanged as text.
        /// </summary>
        protected object FormatDateStringToOADate(string date)
        {
            DateTime od;
            if (DateTime.TryParse(date, AddinConstants.MIMIC_FORMATPROVIDER, AddinConstants.CommonDatetimestyle, out od))
            {
                return od.ToOADate();
            }
            return date;
        }

        bool AnyNaN(int rowNum, ReportBlock reportBlock)
        {
            // values is row-major with numCols entries per row, so row r spans r*numCols to
            // (r+1)*numCols-1; with numCols 3, row 2 checks indices 6, 7 and 8.
            for (int i = rowNum * reportBlock.numCols; i < (rowNum + 1) * reportBlock.numCols; ++i)
            {
                if (Double.IsNaN(reportBlock.values[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same row span as AnyNaN. With numCols 0 the loop never runs, so every row
        /// counts as all NaN.
        /// </summary>
        bool AllNaN(int rowNum, ReportBlock reportBlock)
        {
            for (int i = rowNum * reportBlock.numCols; i < (rowNum + 1) * reportBlock.numCols; ++i)
            {
                if (!Double.IsNaN(reportBlock.values[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// SR, QR and FX formulas share the row filter, and CS filters columns. The checks are
        /// independent, so a request flagged as several kinds runs every matching filter.
        /// </summary>
        protected void FilterNaN(ReportBlock reportBlock)
        {
            if (request.IsLIMSRFormula)
            {
                FilterNaNForSR(reportBlock);
            }
            if (request.IsLIMCSFormula)
            {
                FilterNaNForCS(reportBlock);
            }
            if (request.IsLIMQRFormula)
            {
                FilterNaNForSR(reportBlock);
            }
            if (request.IsLIMFXFormula)
            {
                FilterNaNForSR(reportBlock);
            }
        }

        #region content filter
        /// <summary>
        /// FillOpt is compared lowercased, so "FILL_ZERO" also matches, and it must not be null.
        /// NaN becomes "" for fill_blank, "0" for fill_zero and AddinConstants.NaN otherwise; other
        /// numbers use the add-in's format provider.
        /// </summary>
        protected string GetValString(double val)
        {
            if (request.FillOpt.ToLower() == "fill_blank")
            {
                return double.IsNaN(val) ? "" : val.ToString(AddinConstants.MIMIC_FORMATPROVIDER);
            }
            if (request.FillOpt.ToLower() == "fill_zero")
            {
                return double.IsNaN(val) ? "0" : val.ToString(AddinConstants.MIMIC_FORMATPROVIDER);
            }
            return double.IsNaN(val) ? AddinConstants.NaN : val.ToString(AddinConstants.MIMIC_FORMATPROVIDER);
        }

        /// <summary>
        /// Check whether the input object has no valid value: 1) double.NaN; 2) the object is nan; 3) empty.
        /// </summary>
        /// <param name="oneItem"></param>
        /// <returns></returns>
        protected bool HasNoValidValue(object oneItem)
        {
            // The null test comes first, so the Equals calls never run on a null item.
            return oneItem == null || (oneItem is double && Double.IsNaN((double) oneItem) ||
                                       oneItem.Equals(AddinConstants.NaN) || oneItem.Equals(string.Empty));
        }
        #endregion

        /// <summary>
        /// Gives 1 only when the block has row times, the request shows date-time, and it wants the
        /// time in a separate column; otherwise 0.
        /// </summary>
        protected int GetTimeColumnCount(ReportBlock reportBlock)
        {
            if (reportBlock == null || reportBlock.rowTimes == null || reportBlock.rowTimes.Count == 0)
            {
                return 0;
            }

            var hasTime = reportBlock.rowTimes.Count > 0;

            var count = 0;
            if (hasTime && request.HideDateTime == false && request.SeperateDateTime)
            {
                count = 1;
            }
            return count;
        }

        /// <summary>
        /// With HourEnding, 13:00 becomes 14, the hour that ends then. Otherwise the OA date is
        /// returned, with the time as its fraction.
        /// </summary>
        protected double GetTimeValue(DateTime dt)
        {
            if (request.HourEnding)
            {
                return dt.Hour + 1;
            }
            return dt.ToOADate();
        }

        /// <summary>
        /// Matches GetTimeValue: hour-ending numbers are shown as whole numbers.
        /// </summary>
        protected string GetTimeFormatString()
        {
            if (request.HourEnding)
            {
                return "0";
            }
            return AddinConstants.CURRENT_CULTURE_TIME_FORMAT;
        }

        /// <summary>
        /// Nothing is removed unless SkipAllNaN or SkipAnyNaN is set, and SkipAllNaN wins when both
        /// are. Matching rows are marked during the loop and all marks are removed after it, so row
        /// indices stay valid while scanning. The return value counts skipped rows not dated today:
        /// three skipped rows, one dated today, return 2 while numRows drops by 3.
        /// </summary>
        public int FilterNaNForSR(ReportBlock reportBlock)
        {
            int rowCount = 0;
            if (request.SkipAllNaN || request.SkipAnyNaN)
            {
                int nan = 0;

                for (var row = 0; row < reportBlock.numRows; ++row)
                {
                    bool skipIt = request.SkipAllNaN ? AllNaN(row, reportBlock) : AnyNaN(row, reportBlock);
                    if (skipIt)   //filter this line out!
                    {
                        if (!MIMICShared.Helper.IsCurrentDate(reportBlock.rowDates[row].Date))
                        {
                            rowCount++;
                        }

                        ++nan;

                        //have to set them to sth that can be filtered out first
                        for (int col = 0; col < reportBlock.numCols; ++col)
                        {
                            var index = row * reportBlock.numCols + col;
                            reportBlock.values[index] = double.NegativeInfinity;
                        }

                        // The date is marked rather than removed so later rows keep their index
                        // until the RemoveAll calls.
                        reportBlock.rowDates[row] = DateTime.MinValue;  //so that it's not valid date too
                        // rowTimes may be absent or shorter than rowDates, hence the bounds check.
                        if (reportBlock.rowTimes != null && reportBlock.rowTimes.Count > row)
                        {
                            reportBlock.rowTimes[row] = DateTime.MinValue;  //so that it's not valid time too
                        }
                    }
                }

                reportBlock.numRows -= nan;

                reportBlock.values.RemoveAll(value => double.IsNegativeInfinity(value));
                reportBlock.rowDates.RemoveAll(date => date == DateTime.MinValue);
                if (reportBlock.rowTimes != null)
                {
                    reportBlock.rowTimes.RemoveAll(time => time == DateTime.MinValue);
                }
            }
            return rowCount;
        }

        /// <summary>
        /// With CSFillWeekend, attribute headings are relabelled in order from the request's CS
        /// dates, and dates beyond the heading count are ignored. The last_date and next_date fills
        /// stop there, and so do requests with several symbols. Otherwise every column with no
        /// non-NaN value is removed, and numCols and numAttributes shrink by the same count.
        /// </summary>
        private void FilterNaNForCS(ReportBlock reportBlock)
        {
            //remove the empty ones
            if (request.CSFillWeekend)
            {
                var i = 0;
                foreach (var dateTime in request.GetDatesForCS(true))
                {                   
                    if (i < reportBlock.attributeHeadings.Count)
                    {
                        reportBlock.attributeHeadings[i] = dateTime.ToString(AddinConstants.MIM_DATE_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER);
                    }

                    i++;
                }

                if (request.SelectedFillWeekendValue.Equals("last_date") || request.SelectedFillWeekendValue.Equals("next_date"))
                {
                    return;
                }
            }

            if (request.HasMultipleSymbols)
            {
                return;
            }

            //Check if a column is full of NaN
            var nan = 0;
            // Column c of row r sits at r*numCols + c; with numCols 4, row 1 and column 2 is index
            // 6.
            for (var col = 0; col < reportBlock.numCols; ++col)
            {
                var nonnan = false;
                for (var row = 0; row < reportBlock.numRows; ++row)
                {
                    var i = row * reportBlock.numCols + col;
                    if (!Double.IsNaN(reportBlock.values[i]))
                    {
                        nonnan = true; break;
                    }
                }

                if (!nonnan)
                {
                    ++nan;
                    for (var row = 0; row < reportBlock.numRows; ++row)
                    {
                        var i = row * reportBlock.numCols + col;
                        reportBlock.values[i] = double.NegativeInfinity;
                    }
                    // The heading lists are indexed by column here, so each must have at least
                    // numCols entries.
                    reportBlock.attributeHeadings[col] = String.Empty;
                    reportBlock.columnHeadingIndices[col] = Int32.MinValue;
                    reportBlock.columnHeadings[col] = string.Empty;
                }
            }

            reportBlock.numCols -= nan;
            reportBlock.numAttributes -= nan;

            reportBlock.values.RemoveAll(value => double.IsNegativeInfinity(value));
            reportBlock.attributeHeadings.RemoveAll(value => string.IsNullOrEmpty(value));
            reportBlock.columnHeadingIndices.RemoveAll(value => (value == int.MinValue));
            reportBlock.columnHeadings.RemoveAll(value => string.IsNullOrEmpty(value));
        }


        /// <summary>
        /// Applies only when the request is not all-day, and counts whole hours inclusively: 8:30
        /// to 17:00 gives 17-8+1 = 10. An end of exactly midnight is read as hour 23, so 00:00 to
        /// 00:00 gives 24, while an end of 00:30 keeps hour 0.
        /// </summary>
        private void FigureHoursPerDay()
        {
            //"+ 1" because it starts from zero.
            if (!request.AllDaySpecified)
            {
                int startHour = request.StartTime.Hour;
                int endHour = request.EndTime.Hour;

                if (request.EndTime.Hour == 0)
                {
                    if (request.EndTime.Minute == 0)
                    {
                        endHour = 23;
                    }
                }

                HoursPerDay = (endHour - startHour) + 1;
            }
        }

        /// <summary>
        /// Clearing and formula restoring happen before the empty-data checks, so an empty response
        /// still clears the target area before throwing.
        /// </summary>
        public virtual void Plot()
        {
            if (request == null)
            {
                throw new Exception("No request");
            }

            FigureHoursPerDay();
            ClearWorkSheet();

            UpdateFormulaString();

            if (request.FormulaCell == null || response.report.reportBlocks.Count <= 0)
            {
                throw new Exception("No Data Returned");
            }

            var reportBlock = response.report.reportBlocks[0];            
            if (reportBlock.values == null || reportBlock.values.Count == 0)
            {
                throw new Exception("No Data Returned");
            }
        }

        /// <summary>
        /// Starts from the original formula text and swaps the column and symbol references for
        /// their offset forms when they differ ignoring case. The cell is written only if the
        /// result changed. With no offset on a refresh click, it returns early and leaves the
        /// formula as it is.
        /// </summary>
        protected void UpdateREFInFormula()
        {
            if (OffsetCol == 0 && OffsetRow == 0 && request.IsRefreshClicked)   //we don't want to parse ROW/COLUMN and then convert it back.
            {
                return;
            }

            var newString = request.OriginalFormulaString;

            if (!string.IsNullOrEmpty(request.ColumnReferenceInOriginalFormula) 
                && !request.OffsetColumnREF.Equals(request.ColumnReferenceInOriginalFormula, StringComparison.CurrentCultureIgnoreCase))
            {
                newString = newString.Replace(request.ColumnReferenceInOriginalFormula, request.OffsetColumnREF);
            }

            if (request.SymbolReferenceInOriginalFormula != null && request.OffsetSymbolREF != null
                && !request.OffsetSymbolREF.Equals(request.SymbolReferenceInOriginalFormula, StringComparison.CurrentCultureIgnoreCase))
            {
                newString = newString.Replace(request.SymbolReferenceInOriginalFormula, request.OffsetSymbolREF);
            }

            if (!newString.Equals(request.OriginalFormulaString, StringComparison.CurrentCultureIgnoreCase))
            {
                request.FormulaCell.SetValue2(newString);
            }
        }


        /// <summary>
        /// An explicit clear range takes priority, and any error resolving or clearing it is
        /// swallowed. Otherwise ClearSheet clears every cell of the current sheet.
        /// </summary>
        private void ClearWorkSheet()
        {
            if (request.ClearSheetCellSpecified)   //if they set the parameter, we want to truly clear the area
            {
                try
                {
                    Range areaToBeCleard = MIMICShared.Helper.GetRange(request.ClearSheetCellStr, null, request.CurrentSheet, null); 
                    if (areaToBeCleard != null)
                    {
                        areaToBeCleard.ClearContentsFromRange(); //We want to select the range and process to default Excel clearing range behavior 
                        areaToBeCleard.Dispose();
                    }
                }
                catch (System.Exception) { }
            }
            else  if (request.ClearSheet && request.CurrentSheet != null)
            {
                request.CurrentSheet.GetCells().ClearContentsFromRange();
            }
        }

        private void UpdateFormulaString()
        {
            try
            {
                UpdateFormulaStringCommon();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites the cell only when its formula differs from OriginalFormulaString ignoring
        /// case, so a case-only change is kept.
        /// </summary>
        private void UpdateFormulaStringCommon()
        {
            var formulaString = request.FormulaCell.GetFormula() as string;
            if (request.FormulaCell != null && String.Compare(formulaString, request.OriginalFormulaString, StringComparison.CurrentCultureIgnoreCase) != 0)
            {
                request.FormulaCell.SetFormula(request.OriginalFormulaString);
            }
        }

        /// <summary>
        /// Maps NaN to 0; infinities and all other values pass through unchanged.
        /// </summary>
        protected double GetFilteredValue(double value)
        {
            if (double.IsNaN(value))
            {
                return 0;
            }
            return value;
        }

        /// <summary>
        /// The row dates of every block are combined, with duplicates removed.
        /// </summary>
        protected List<DateTime> GetUniqueContractMonthsList4CS()
        {
            // Union chains lazily, one layer per block, and duplicates fall away when the list is
            // built. The result keeps first-seen order and is not sorted.
            IEnumerable<DateTime> uniqueContractMonths = new HashSet<DateTime>();
            foreach (Report report in response.reports)
            {
                foreach (ReportBlock blcok in report.reportBlocks)
                {
                    uniqueContractMonths = uniqueContractMonths.Union(blcok.rowDates);
                }
            }
            return new List<DateTime>(uniqueContractMonths);
        }
        #endregion

        #region Seasonal Related

        /// <summary>
        /// Duplicates are dropped by DateTimeForPlot.Equals, which ignores the year: 3 March 2020
        /// and 3 March 2021 at the same time count once, and the first is kept. For seasonal
        /// requests each kept date is shifted toward the start year while merging. Sort then uses
        /// CompareTo, which includes the year, and descending order reverses the result.
        /// </summary>
        protected List<DateTimeForPlot> FigureOutDateTimeList()
        {
            //the list is not necessatily ordered
            List<DateTimeForPlot> dateTimeForPlotList = new List<DateTimeForPlot>();

            foreach (Report report in response.reports) //response can have multiple reports
            {

                foreach (ReportBlock reportBlock in report.reportBlocks) //each report can have multiple blocks
                {
                    IEnumerable<DateTimeForPlot> anotherList = GetRowDatesTimes(reportBlock);
                    MergeList(anotherList, dateTimeForPlotList);
                }
            }

            //Adjust Date rows to display correct value for leap year
            if (NeedAdjustYearToLeapYearSeason)
            {
                foreach (var dateTimeForPlot in dateTimeForPlotList)
                {
                    var currentYear = YearToAdjustForStartDate;                    
                    // Take start 1 Nov 2023, YearToAdjustForStartDate 2023 and a season spanning
                    // two years. 15 Jan falls before 1 Nov ignoring year, so it moves to 2024,
                    // while 15 Dec stays in 2023.
                    if (DateTimeForPlot.CompareTwoDatesIgnoreYear(dateTimeForPlot.RowDate,request.StartDate) < 0 && request.SeasonalSpansTwoYears)
                    {
                        currentYear = currentYear+1;
                    }
                    var difference = currentYear - dateTimeForPlot.RowDate.Year;
                    if (difference != 0)
                    {
                        dateTimeForPlot.RowDate = dateTimeForPlot.RowDate.AddYears(difference);
                    }                    
                }
            }            

            // Then sort them
            dateTimeForPlotList.Sort();

            if (request.SortOrder == XlSortOrder.xlDescending)
            {
                dateTimeForPlotList.Reverse();
            }

            return dateTimeForPlotList;
        }

        // Check whether a date edge to 29 Feb is included in a list of dates, if yes, return the index
        protected int HasLeapDateInList(List<DateTimeForPlot> list)
        {
            // Returns -1 for a null or empty list, or when no 29 February is present.
            if (list == null || list.Count == 0)
            {
                return -1;
            }

            int i = 0;
            foreach (DateTimeForPlot dt in list)
            {
                if (dt.RowDate.Month == 2 && dt.RowDate.Day == 29)
                {
                    return i;
                }
                i++;
            }

            return -1;
        }

        // Check whether a fill is needed after we try to adjust rows
        protected bool NeedFillForFeb29(List<DateTime> list)
        {
            // True only for a non-empty list containing no 29 February; null or empty gives false.
            if (list == null || list.Count == 0)
            {
                return false;
            }

            foreach (DateTime dt in list)
            {
                if (dt.Month == 2 && dt.Day == 29)
                {
                    return false;
                }
            }

            return true;
        }

        // Helper function, merge an enumerable of rowdatetimes into a list which has no duplicates
        protected void MergeList(IEnumerable<DateTimeForPlot> toMerge, List<DateTimeForPlot> merged)
        {
            // Contains uses DateTimeForPlot.Equals, so a date already present in another year is
            // skipped. The seasonal shift only runs on items that are added.
            foreach (DateTimeForPlot dateTime in toMerge)
            {
                if (!merged.Contains(dateTime))
                {
                    if (request.SeasonalAnalysis)
                    {
                        SetToYearOfStartDateIfCan(dateTime);
                    }

                    merged.Add(dateTime);
                }
            }
        }

        // Helper function, pass through all rowdatetimes in a report block
        protected IEnumerable<DateTimeForPlot> GetRowDatesTimes(ReportBlock rptBlock)
        {
            // A lazy iterator over numRows rows; rows without times keep RowTime at
            // DateTime.MinValue. rowDates, and rowTimes when non-empty, must have at least numRows
            // entries.
            if (rptBlock != null)
            {
                for (int i = 0; i < rptBlock.numRows; i++)
                {
                    DateTimeForPlot dtp = new DateTimeForPlot();
                    dtp.RowDate = rptBlock.rowDates[i];

                    //Validate rowTimes
                    if (rptBlock.rowTimes != null && rptBlock.rowTimes.Count > 0)
                    {
                        dtp.RowTime = rptBlock.rowTimes[i];
                    }
                    yield return dtp;
                }
            }
        }

        //Helper function, set the dates to the year of start date when possible, avoid the leap-year-29 issue
        private void SetToYearOfStartDateIfCan(DateTimeForPlot dateTimeForPlot)
        {
            // A 29 February keeps its date and only records its year, minus one if it falls before
            // the start date in a two-year season, for the later whole-list shift. Other dates
            // move to the start year, then one year later if they fall before the start date's
            // month and day in a two-year season. With start 1 Nov 2023, 10 Jan 2019 becomes 10
            // Jan 2023 and then 10 Jan 2024.
            if (dateTimeForPlot.IsLeapDate())
            {
                NeedAdjustYearToLeapYearSeason = true;
                //No matter leap year Feb 29 or new 28, it is easier if we set the year to start year
                YearToAdjustForStartDate = dateTimeForPlot.RowDate.Year;
                if (DateTimeForPlot.CompareTwoDatesIgnoreYear(dateTimeForPlot.RowDate, request.StartDate) < 0 &&
                    request.SeasonalSpansTwoYears)
                {
                    YearToAdjustForStartDate--;
                }
            }
            else
            {
                var gap = request.StartDate.Year - dateTimeForPlot.RowDate.Year;
                var newDate = dateTimeForPlot.RowDate.AddYears(gap);
                if (DateTimeForPlot.CompareTwoDatesIgnoreYear(newDate, request.StartDate) < 0 &&
                    request.SeasonalSpansTwoYears)
                {
                    newDate = newDate.AddYears(1);
                }

                dateTimeForPlot.RowDate = newDate;
            }
        }

        /// <summary>
        /// Seasonal requests display in the end year, one less when sorted ascending across two
        /// years, so end year 2024 gives 2023. ReverseSeasonal overrides both with the start year,
        /// and non-seasonal requests get 0.
        /// </summary>
        protected int FigureStartYearForSeasonal()
        {
            if (request.SeasonalAnalysis)
            {
                int endYear = request.EndDate.Year;
                if (request.SortOrder == XlSortOrder.xlAscending && request.SeasonalSpansTwoYears)
                {
                    endYear--;
                }

                if (request.ReverseSeasonal)
                {
                    endYear = request.StartDate.Year;
                }

                return endYear;
            }

            return 0;
        }

        #endregion

        #region Helper Method section for CS, SR, RI and LI

        /// <summary>
        /// For SR, the heading at idx holds a 1-based position, so heading "3" gives
        /// GetItemAtIndex(2). An idx out of range gives null, but a non-numeric heading throws. CS
        /// always gets the first relation, and other formulas get null.
        /// </summary>
        protected RelInfoComplete GetRelInfo(int idx, ReportBlock reportBlock)
        {
            if (request.IsLIMSRFormula)    //SR
            {
                if (idx < 0 || idx >= reportBlock.attributeHeadings.Count)
                {
                    return null;
                }

                int i = Int32.Parse(reportBlock.attributeHeadings[idx], AddinConstants.MIMIC_FORMATPROVIDER);

                return request.GetItemAtIndex(i - 1);
            }

            if (request.IsLIMCSFormula)    //CS
            {
                return request.RelationList[0];
            }

            return null;
        }
        #endregion

        #region Adjust for roll-over test Date
        /// <summary>
        /// Adjust Date to the first day of the Month
        /// </summary>
        /// <param name="reportBlock"></param>
        public void AdjustDayToFirstDayOfMonth(ref ReportBlock reportBlock)
        {
            for (var row = 0; row < reportBlock.rowDates.Count; ++row)
            {
                // AddDays(1 - Day) moves each date to day 1 of its month: 17 May adds -16 days and
                // becomes 1 May, with the time of day kept.
                reportBlock.rowDates[row] = reportBlock.rowDates[row].AddDays(1 - reportBlock.rowDates[row].Day);
            }
        }
        #endregion
    }

    #region Sub class of Excel row datetime selection incase two sheet has different store of dates

    /// <summary>
    /// Row key for merging dates across blocks. Equals and Compare ignore the year, comparing dates
    /// by month and day and, in Equals, times by hour and minute. CompareTo orders by the full date
    /// and then the full time.
    /// </summary>
    public class DateTimeForPlot : IEquatable<DateTimeForPlot>, IComparer<DateTimeForPlot>, IComparable<DateTimeForPlot>
    {
        /// <summary>
        /// Both parts start at DateTime.MinValue, so rows without times all share the same time.
        /// </summary>
        public DateTimeForPlot()
        {
            RowDate = DateTime.MinValue;
            RowTime = DateTime.MinValue;
        }

        public DateTime RowDate { get; set; }
        public DateTime RowTime { get; set; }

        public bool Equals(DateTimeForPlot other)
        {
            if (other == null)
            {
                return false;
            }

            return TwoDatesAreEqualIgnoreYear(RowDate, other.RowDate) && TwoTimesAreEqualIgnoreYear(RowTime, other.RowTime);
        }

        private bool TwoDatesAreEqualIgnoreYear(DateTime date1, DateTime date2)
        {
            return date1.Month == date2.Month && date1.Day == date2.Day;
        }

        private bool TwoTimesAreEqualIgnoreYear(DateTime date1, DateTime date2)
        {
            return date1.Hour == date2.Hour && date1.Minute == date2.Minute;
        }

        public int Compare(DateTimeForPlot x, DateTimeForPlot y)
        {
            return CompareTwoIgnoreYear(x, y);
        }

        /// <summary>
        /// Full-value ordering used by List.Sort(); other must not be null.
        /// </summary>
        public int CompareTo(DateTimeForPlot other)
        {
            var compareDate = this.RowDate.CompareTo(other.RowDate);

            if (compareDate != 0)
            {
                return compareDate;
            }

            return this.RowTime.CompareTo(other.RowTime);
        }
        //Return -1: date1 < date2
        //Return 1: date1 > date2
        //Return 0: data1 == date2
        public static int CompareTwoDatesIgnoreYear(DateTime date1, DateTime date2)
        {
            if (date1.Month == date2.Month && date1.Day == date2.Day)
            {
                return 0;
            }

            if (date1.Month < date2.Month || (date1.Month == date2.Month && date1.Day < date2.Day))
            {
                return -1;
            }
            
            return 1;
        }

        public bool IsLeapDate()
        {
            return RowDate.Month == 2 && RowDate.Day == 29;
        }

        internal static int CompareTwoIgnoreYear(DateTimeForPlot x, DateTimeForPlot y)
        {
            int datecompare = CompareTwoDatesIgnoreYear(x.RowDate, y.RowDate);
            if (datecompare != 0)
            {
                return datecompare;
            }
            return CompareTwoDatesIgnoreYear(x.RowTime, y.RowTime);
        }
    }

    /// <summary>
    /// Swaps the arguments of CompareTwoIgnoreYear to give a year-independent descending order.
    /// </summary>
    public class CompararerForPlotDescending : IComparer<DateTimeForPlot>
    {
        public int Compare(DateTimeForPlot x, DateTimeForPlot y)
        {
            return DateTimeForPlot.CompareTwoIgnoreYear(y, x);
        }
    }

    #endregion
}
