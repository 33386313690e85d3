/*
 * Declares thirteen Get...Str methods, each turning one request setting into a string. The
 * settings cover feed name, from and to dates, columns, as-of date, most-recent values, fill
 * option, unit count, time units, trading pattern days, insert times, time averages and time zone.
 * Two further methods build whole request bodies, one from a map of symbol lists and one from an
 * MpTimeSeries.
 */
using System.Collections.Generic;
using SelraVik.Class;

namespace SelraVik.Services
{
    public interface ITimeSeriesUrlComponentGenerator
    {
        string GetFeedNameStr(bool showChanges, string feedName);

        string GetFromDateStr(bool isAllData, string feedName, MpTimeSeries mpts);

        string GetToDateStr(bool isAllData, string feedName, MpTimeSeries mpts);
        
        string GetColumnsStr(IList<FeedFields> columnsAsFeedFields);

        string GetAsOfDateStr(bool asOfDateSelected, string asOfDate, bool asOfTimeChecked, string asOfTimeValue);

        string GetShowMostRecentValuesStr(bool showMostRecentValues);

        string GetFillOptionsStr(string selectedFillOption);

        string GetNumUnitsStr(string selectedFillOption, int numUnits);

        string GetTimeUnitsStr(string selectedFillOption, string timeUnits);

        string GetTradingPatternDaysStr(bool forceTradingPatternDays, int? tradingPatternDays);

        string GetInsertTimesStr(bool includeInsertTimes, bool isFormulaPreview);

        string GetTimeAveragesStr(IEnumerable<MpTimeSeriesSymbols> Symbols);

        string GetTimeZoneStr(MpTimeSeries timeSeries, string feedName);

        string GenerateRequestBody(IDictionary<string, List<string>> symbolList);

        string GenerateFormulaRequestBody(MpTimeSeries mpTimeSeries, bool withResultHeader, bool isFormulaPreview);
    }
}
