/*
 * Turns the MpTimeSeries held in a property into one or more requests, each with a URL and a
 * request body. Formula-based series and profile requests go to the formula API as a single
 * request whose body is the generated script, and their usage is tracked. Every other series
 * becomes one plain-feed request per ColumnsSymbols entry that has a visible column. Its URL is
 * assembled from the component generator's fragments in a fixed order, and its body comes from
 * that entry's symbol list.
 */
using MIMICShared;
using System;
using SelraVik.Class;
using SelraVik.Models;
using System.Collections.Generic;
using System.Text;

namespace SelraVik.Services
{
    public class TimeSeriesUrlGenerator : ITimeSeriesUrlGenerator
    {
        /// <summary>
        /// Injected through the constructor. It supplies every URL fragment and both kinds of
        /// request body.
        /// </summary>
        private ITimeSeriesUrlComponentGenerator TimeSeriesUrlComponentGenerator { get; }

        /// <summary>
        /// Must be assigned before GenerateUrl is called, which reads it throughout.
        /// </summary>
        public MpTimeSeries MpTimeSeries { get; set; }

        public TimeSeriesUrlGenerator(ITimeSeriesUrlComponentGenerator timeSeriesUrlComponentGenerator)
        {
            this.TimeSeriesUrlComponentGenerator = timeSeriesUrlComponentGenerator;
        }

        public IList<MpQueryData> GenerateUrl(bool isProfile, bool isFormulaPreview)
        {
            // A profile request always takes the formula path, and isProfile is also passed on as
            // the flag that adds the result header.
            if (MpTimeSeries.RequiresFormulaApi | isProfile)
            {
                var mpQueryData = new MpQueryData
                {
                    Url = LDSConstants.FORMULA_URL,
                    RequestBody = TimeSeriesUrlComponentGenerator.GenerateFormulaRequestBody(MpTimeSeries, isProfile, isFormulaPreview)
                };

                Utils.UsageTrackingUtils.PostUsageForSeriesFormula(MpTimeSeries.Caller);

                return new List<MpQueryData> { mpQueryData };
            }

            // DEFAULT PATH: Normal (non-formula) Reporting of MPTimeSeries worksheet function
            
            StringBuilder url = new StringBuilder();
            List<MpQueryData> queryDataList = new List<MpQueryData>();
            foreach (var item in MpTimeSeries.ColumnsSymbols)
            {
                // for everything API, RTD...
                var mpQueryData = new MpQueryData();
                // One builder is reused across feeds, so it is cleared at the start of each entry.
                url.Clear();

                var columnsAsFeedFields = item.Value.SelectedColumns;

                //Ignore the feed with all hidden fields.
                bool isHasVisibleFields = false;
                // An entry is kept only if at least one selected column is not a meta column.
                // Feeds whose columns are all meta columns produce no request.
                foreach (FeedFields ff in columnsAsFeedFields)
                {
                    if (!ff.IsMetaColumn)
                    {
                        isHasVisibleFields = true;
                        break;
                    }
                }

                if (isHasVisibleFields)
                {
                    var isAllData = MpTimeSeries.SelectedPeriod == Enum.GetName(typeof(TimePeriod), TimePeriod.AllData) && !MpTimeSeries.SeasonalAnalysisChecked;  // we do not support All Data together with SeasonalAnalysis for now, 2014/4/23
                    // Fragments are appended in this order, with "&desc=true" always last. The
                    // time-average fragment is built from all symbols of the series, not only this
                    // feed's.
                    url.Append(LDSConstants.URL)
                        .Append(TimeSeriesUrlComponentGenerator.GetFeedNameStr(MpTimeSeries.ShowChanges, item.Value.FeedName))
                        .Append(TimeSeriesUrlComponentGenerator.GetFromDateStr(isAllData, item.Value.FeedName, MpTimeSeries))
                        .Append(TimeSeriesUrlComponentGenerator.GetToDateStr(isAllData, item.Value.FeedName, MpTimeSeries))
                        .Append(TimeSeriesUrlComponentGenerator.GetColumnsStr(columnsAsFeedFields))
                        .Append(TimeSeriesUrlComponentGenerator.GetAsOfDateStr(MpTimeSeries.AsOfDateTimeChecked, MpTimeSeries.AsOfDateTime, MpTimeSeries.AsOfTimeChecked, MpTimeSeries.AsOfTime))
                        .Append(TimeSeriesUrlComponentGenerator.GetShowMostRecentValuesStr(MpTimeSeries.ShowMostRecentValueOnly))
                        .Append(TimeSeriesUrlComponentGenerator.GetFillOptionsStr(MpTimeSeries.SelectedFillOption))
                        .Append(TimeSeriesUrlComponentGenerator.GetNumUnitsStr(MpTimeSeries.SelectedFillOption, MpTimeSeries.SelectedFillOptionNumUnits))
                        .Append(TimeSeriesUrlComponentGenerator.GetTimeUnitsStr(MpTimeSeries.SelectedFillOption, MpTimeSeries.SelectedFillOptionTimeUnits))
                        .Append(TimeSeriesUrlComponentGenerator.GetTradingPatternDaysStr(MpTimeSeries.ForceTradingPatternDays, MpTimeSeries.TradingPatternDays))
                        .Append(TimeSeriesUrlComponentGenerator.GetInsertTimesStr(item.Value.IncludeInsertTimes, isFormulaPreview))
                        .Append(TimeSeriesUrlComponentGenerator.GetTimeAveragesStr(MpTimeSeries.Symbols))
                        .Append(TimeSeriesUrlComponentGenerator.GetTimeZoneStr(MpTimeSeries, item.Value.FeedName))
                        .Append("&desc=true");

                    mpQueryData.Url = url.ToString();
                    // The body lists this feed's symbols as form fields built by
                    // GenerateRequestBody.
                    mpQueryData.RequestBody = TimeSeriesUrlComponentGenerator.GenerateRequestBody(item.Value.SymbolList);

                    queryDataList.Add(mpQueryData);
                }
            }
            return queryDataList;
            
        }
    }
}
