/*
 * Builds the text of a scripted time-series request, one assignment per line. For each non-meta
 * selected column of a symbols object, GenerateProductEquations emits a prod<letter>
 * Product.create line. GenerateTimeSeriesEquations then emits a block for the bare letter that
 * reads that product in the selected time zone, may average it, converts currency and unit, fills
 * gaps and re-tags the zone. Small switch helpers turn option strings from the UI into request
 * keywords. Formula rows go through the layer calculator, the tree calculator and the request
 * processor to give fx<letter> lines, and GenerateAsCsvParameters lists the letters to output.
 */
using System.Collections.Generic;
using System.Text;
using MIMICShared;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class;
using Utilities;

namespace SelraVik.Services.Formula
{
    public interface IFormulaRequestGenerator
    {
        string GenerateDateEquation(string parameterName, string date);
        string GetFormulaFillOption(string selectedFillOption);
        string GetSymbolsFrequency(string timeUnit);
        string GetFrequencyForIntradayOrWeeklyFeed(string timeUnit, int unitNum);
        string GenerateProductEquations(MpTimeSeriesSymbols symbols);
        string GenerateTimeSeriesEquations(MpTimeSeriesSymbols symbols, bool hasFromDate, bool hasToDate, TimeAverageUnit timeAverageUnit, MpTimeSeries mpTimeSeries);
        string GenerateAsCsvParameters(MpTimeSeriesSymbols symbols, string separator, bool isFirst, bool isHeader);
        string GenerateFormulaEquation(string formulaLetter, IList<IFormulaTokenSymbolized> tokens, int dateIdx = -1);
    }

    public class FormulaRequestGenerator : IFormulaRequestGenerator
    {
        /// <summary>
        /// The three collaborators injected here are used only by GenerateFormulaEquation; every
        /// other member builds its text directly.
        /// </summary>
        private IFormulaTreeCalculator FormulaTreeCalculator { get; }
        private IFormulaLayerCalculator FormulaLayerCalculator { get; }
        private IFormulaRequestProcessor FormulaRequestProcessor { get; }

        public FormulaRequestGenerator(IFormulaTreeCalculator formulaTreeCalculator, IFormulaLayerCalculator formulaLayerCalculator, IFormulaRequestProcessor formulaRequestProcessor)
        {
            FormulaTreeCalculator = formulaTreeCalculator;
            FormulaLayerCalculator = formulaLayerCalculator;
            FormulaRequestProcessor = formulaRequestProcessor;
        }

        #region Static/Constant Methods

        /// <summary>
        /// Returns an empty string for a null or empty date, so callers can append the result
        /// unconditionally and get no line at all. Otherwise the date text is inserted verbatim,
        /// e.g. ("$FROM_DATE", "d") gives "$FROM_DATE = IDate.create(d)" followed by a newline.
        /// </summary>
        public string GenerateDateEquation(string parameterName, string date)
        {
            if (string.IsNullOrEmpty(date))
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append(parameterName).Append(" ").Append("=").Append(" ").Append("IDate.create").Append('(')
                   .Append(date).AppendLine(")");
            return builder.ToString();
        }

        /// <summary>
        /// Return the time series request option of fill forward from selected fill option
        /// </summary>
        /// <param name="selectedFillOption"></param>
        /// <returns></returns>
        public string GetFormulaFillOption(string selectedFillOption)
        {
            // Matching is exact and case-sensitive; any other value, including null, falls back to
            // "fill_forward".
            switch (selectedFillOption)
            {
                case "Fill Forward":
                    return "fill_forward";
                case "No Fill":
                    return "no_fill";
                case "Fill Backward":
                    return "fill_backward";
                default:
                    return "fill_forward";
            }
        }


        /// <summary>
        /// Find the fill option frequency which used for time series request symbols parameter from a time unit.
        /// </summary>
        /// <param name="timeUnit"></param>
        /// <returns></returns>
        public string GetSymbolsFrequency(string timeUnit)
        {
            // Matching is exact; any unlisted unit, including null, yields "daily", so callers get
            // a usable calendar name for every input.
            switch (timeUnit)
            {
                case "Days":
                    return "daily";
                case "Months":
                    return "monthly";
                case "Quarters":
                    return "quarterly";
                case "Years":
                    return "yearly";
                default:
                    return "daily";
            }
        }

        /// <summary>
        /// Find the fill option frequency which used for time series request symbols parameter from a time unit.
        /// </summary>
        /// <param name="timeUnit"></param>
        /// <param name="unitNum"></param>
        /// <returns></returns>
        public string GetFrequencyForIntradayOrWeeklyFeed(string timeUnit, int unitNum)
        {
            // Weeks map to a per-day interval times seven times unitNum. For example
            // ("Hours", 2) gives "MILLIS_PER_HOUR*2".
            switch (timeUnit)
            {
                case "Hours":
                    // unitNum is appended as is, so the multiplier is evaluated by the request
                    // engine, not here.
                    return "MILLIS_PER_HOUR" + "*" + unitNum;
                case "Weeks":
                    return "MILLIS_PER_DAY" + "*7*" + unitNum;
                case "Minutes":
                    return "MILLIS_PER_MINUTE" + "*" + unitNum;
                default:
                    return "MILLIS_PER_HOUR" + "*" + unitNum;
            }
        }

        /// <summary>
        /// Generates the 'prod' equations for a specified symbols object.
        /// See <see cref="GenerateTimeSeriesEquations"/> for more information.
        /// </summary>
        /// <param name="symbols">Symbols and equation data to use in generation process.</param>
        /// <returns>Generated equations as string.</returns>
        public string GenerateProductEquations(MpTimeSeriesSymbols symbols)
        {
            StringBuilder builder = new StringBuilder();

            // Meta columns produce no line, so only data columns get a prod variable, matching the
            // letters GenerateTimeSeriesEquations later references.
            foreach (FeedFields feed in symbols.SelectedColumns)
            {
                if (!feed.IsMetaColumn)
                {
                    // Example: feed "F", key values k1=v1 and k2=v2, column "close" with letter
                    // "aa" gives prodaa = Product.create("F", {"k1":"v1","k2":"v2"}, ["close"]).
                    builder.Append("prod").Append(feed.FunctionLetter).Append(" ").Append("=").Append(" ").Append("Product.create").Append('(').Append("\"").Append(symbols.FeedName).Append("\"").Append(",").Append(" ").Append('{');
                    // Comma goes before every pair except the first, so the object literal has no
                    // trailing comma.
                    bool firstPair = true;
                    foreach (KeyValuePair<string, string> kv in symbols.KeyValues)
                    {
                        if (!firstPair)
                        {
                            builder.Append(",");
                        }
                        else
                        {
                            firstPair = false;
                        }
                        builder.Append("\"").Append(kv.Key).Append("\"").Append(":").Append("\"").Append(kv.Value).Append("\"");
                    }
                    // Each product line selects exactly one field, the column's own, so one
                    // symbols object with N data columns yields N product lines.
                    builder.Append('}').Append(",").Append(" ").Append('[').Append("\"").Append(feed.fieldName).Append("\"").Append(']').AppendLine(")");
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Generates the 'give_tz' equation piece of a Product equation.
        /// This should be preceded with the text generated by <see cref="GenerateTimeSeriesEquations"/>.
        /// </summary>
        /// <param name="timeZone">TimeZone to provide in constructed query.</param>
        /// <returns>Generated equations as string.</returns>
        public static string GenerateGiveTimeZoneEquations(string functionLetter, string timeZone)
        {
            // No trailing newline is added; GenerateTimeSeriesEquations terminates the line with
            // AppendLine. Example: ("aa", "UTC") gives aa = give_tz(aa, "UTC").
            StringBuilder builder = new StringBuilder();

            builder.Append("").Append(functionLetter).Append(" ").Append("=").Append(" ").Append("give_tz").Append(
                '(').Append("").Append(functionLetter).Append(",").Append(" ").Append("\"").Append(timeZone).Append("\"").Append(')');
            return builder.ToString();
        }

        /// <summary>
        /// Generates the 'time_series_tz' equation for specified options and symbols.
        /// Also in this method, unit & currency conversions are applied and fill option are built
        /// </summary>
        /// <returns>Generated equations as string.</returns>
        public string GenerateTimeSeriesEquations(MpTimeSeriesSymbols symbols, bool hasFromDate, bool hasToDate, TimeAverageUnit timeAverageUnit, MpTimeSeries mpTimeSeries)
        {
            // One block is written per non-meta column, in this order: series line, currency and
            // unit conversions, optional fill line, give_tz line. Each later line reassigns the
            // same letter, so the order sets the order in which the script applies the
            // transformations.
            var builder = new StringBuilder();

            foreach (FeedFields feed in symbols.SelectedColumns)
            {
                if (!feed.IsMetaColumn)
                {
                    builder.Append("").Append(feed.FunctionLetter).Append(" ").Append("=").Append(" ");
                    // A non-default unit wraps the series call so the line becomes letter =
                    // group_by_average(time_series_tz(...), keyFunction).
                    if (timeAverageUnit != TimeAverageUnit.Default)
                    {
                        builder.Append("group_by_average").Append('(');
                    }
                    // The series reads prod<letter>, so the product lines from
                    // GenerateProductEquations must come earlier in the request text.
                    builder.Append("time_series_tz").Append('(').Append("prod").Append(feed.FunctionLetter);
                    builder.Append(",").Append(" ").Append("\"").Append(mpTimeSeries.SelectedTimeZone).Append("\"");
                    // The date placeholders are added only when the caller says a date exists, so
                    // a request without a from date gets neither argument nor placeholder.
                    if (hasFromDate)
                    {
                        builder.Append(",").Append(" ").Append("$FROM_DATE");
                    }
                    if (hasToDate)
                    {
                        builder.Append(",").Append(" ").Append("$TO_DATE");
                    }
                    // Default adds no key function, so the line ends as time_series_tz(...).
                    if (timeAverageUnit != TimeAverageUnit.Default)
                    {
                        // Closes the inner time_series_tz call before the grouping key function
                        // that follows; the final AppendLine(")") closes whichever call is
                        // outermost.
                        builder.Append(')').Append(",").Append(" ");
                    }
                    switch (timeAverageUnit)
                    {
                        case TimeAverageUnit.Yearly:
                            // Each key function maps a timestamp to the start of its period, so
                            // values sharing a key are averaged together; for example the
                            // quarterly key turns any date in the second quarter into month index
                            // 3, day 1.
                            builder.Append("function (dt) {return IDate.create(dt.getFullYear(), JANUARY, 1);}");
                            break;
                        case TimeAverageUnit.Quarterly:
                            builder.Append("function (dt) {return IDate.create(dt.getFullYear(), (dt.getQuarter() - 1) * 3, 1);}");
                            break;
                        case TimeAverageUnit.Monthly:
                            builder.Append("function(dt) { return IDate.create(dt.getFullYear(), dt.getMonth(), 1);}");
                            break;
                        case TimeAverageUnit.Weekly:
                            // The weekly key steps back getDay() days, giving the date of the
                            // week's first day by the script's Date numbering.
                            builder.Append("function(dt) { dt = new Date(dt); var day = dt.getDay(), diff = dt.getDate() - day, diffDt = new Date(dt.setDate(diff)); return IDate.create(diffDt.getFullYear(), diffDt.getMonth(), diffDt.getDate());}");
                            break;
                        case TimeAverageUnit.Daily:
                            builder.Append("function(dt) { return IDate.create(dt.getFullYear(), dt.getMonth(), dt.getDate());}");
                            break;
                        case TimeAverageUnit.Hourly:
                            builder.Append("function(dt) { return IDate.create(dt.getFullYear(), dt.getMonth(), dt.getDate(), dt.getHours(), 0, 0, 0);}");
                            break;
                    }
                    builder.AppendLine(")");

                    // Support currency & Unit of Measure conversions
                    bool hasCurrency = FeedDataService.hasCurrencyParam(symbols.FeedName);
                    // Conversions are applied to the series before filling, so filled values are
                    // already in the target currency and unit.
                    builder.Append(SupportCurrencyAndUOMConversion(feed.FunctionLetter,
                        symbols.NeedCurrencyConversion(), symbols.MetaCurrency, symbols.Currency,
                        symbols.NeedUnitConversion(), symbols.MetaUnit, symbols.Unit, hasCurrency));
                    // End support conversions

                    if ((StringUtil.IsNotNullOrEmpty(mpTimeSeries.SelectedFillOption) && mpTimeSeries.SelectedFillOption != "No Fill"))
                    {
                        string fillOptionTimeUnit = mpTimeSeries.SelectedFillOptionTimeUnits;

                        builder.Append("").Append(feed.FunctionLetter).Append(" ").Append("=").Append(" ").Append(GetFormulaFillOption(mpTimeSeries.SelectedFillOption)).Append('(').Append("").Append(feed.FunctionLetter);
                        builder.Append(",");
                        // Intraday and weekly units need an explicit interval function. Example
                        // with Hours and 2 units and fill forward: aa =
                        // fill_forward(aa,function($FROM_DATE,$TO_DATE){ return
                        // Calendar.interval($FROM_DATE,$TO_DATE,IDate.MILLIS_PER_HOUR*2) }), split
                        // over lines.
                        if (StringUtil.equalsIgnoreCase(fillOptionTimeUnit, "Hours") ||
                            StringUtil.equalsIgnoreCase(fillOptionTimeUnit, "Weeks") ||
                            StringUtil.equalsIgnoreCase(fillOptionTimeUnit, "Minutes"))
                        {
                            builder.Append("function(");
                            builder.Append("$FROM_DATE").Append(",");
                            builder.Append("$TO_DATE");
                            builder.Append(')').AppendLine("{").Append("return").Append(" ").Append("Calendar.interval(");
                            builder.Append("$FROM_DATE").Append(",");
                            builder.Append("$TO_DATE");
                            builder.Append(",");
                            builder.Append("IDate.").Append(GetFrequencyForIntradayOrWeeklyFeed(fillOptionTimeUnit, mpTimeSeries.SelectedFillOptionNumUnits)).AppendLine(")").Append('}');
                        }
                        else
                        {
                            // Other units pass a named calendar, e.g. Months gives aa =
                            // fill_forward(aa,Calendar.monthly).
                            builder.Append("Calendar.").Append(GetSymbolsFrequency(fillOptionTimeUnit));
                            // Only for "Fill End", compared case-insensitively, the calendar is
                            // called with the date placeholders instead of being passed as a
                            // function.
                            if (string.Compare(mpTimeSeries.SelectedFillOption, "Fill End", true) == 0)
                            {
                                builder.Append('(').Append("$FROM_DATE").Append(",")
                                    .Append("$TO_DATE").Append(')');
                            }
                        }
                        builder.AppendLine(")");
                    }
                    // The give_tz line is always written last in the block, after any conversion
                    // or fill, using the same zone as the series call.
                    string newTimeZone = GenerateGiveTimeZoneEquations(feed.FunctionLetter, mpTimeSeries.SelectedTimeZone);

                    builder.AppendLine(newTimeZone);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Support currency and unit conversions which can be enabled by option selection
        /// </summary>
        /// <param name="functionLetter">e.g., aa</param>
        /// <param name="needCurrencyConversion">Currency option enabled</param>
        /// <param name="metaCurrency"></param>
        /// <param name="currency"></param>
        /// <param name="needUnitConversion">Unit option enabled</param>
        /// <param name="metaUnit"></param>
        /// <param name="unit"></param>
        /// <param name="hasCurrency">Product.createFT only support currency conversion in service level</param>
        /// <returns>e.g. convert_currency(aa, "%", "TWD")</returns>
        public static string SupportCurrencyAndUOMConversion(string functionLetter, bool needCurrencyConversion,
            string metaCurrency, string currency, bool needUnitConversion,
            string metaUnit, string unit, bool hasCurrency = false)
        {
            // Currency comes before unit conversion when both apply. Example: ("aa", true, "USD",
            // "EUR", false, ...) gives aa = convert_currency(aa, "USD", "EUR") on its own line; an
            // empty string results when neither flag is set.
            StringBuilder builder = new StringBuilder();

            if (needCurrencyConversion)
            {
                builder.Append("").Append(functionLetter).Append(" ").Append("=").Append(" ").Append("convert_currency").Append(
                    '(').Append("").Append(functionLetter).Append(",").Append(" ").Append("\"").Append(metaCurrency).Append("\"").Append(",").Append(" ").Append("\"").Append(currency).Append("\"").AppendLine(")");
            }

            if (needUnitConversion)
            {
                // When hasCurrency is true the unit arguments are swapped, so metaUnit "bbl" and
                // unit "t" produce convert_uom(aa, "t", "bbl") instead of convert_uom(aa, "bbl",
                // "t").
                if (hasCurrency)
                {
                    string temp = metaUnit;
                    metaUnit = unit;
                    unit = temp;
                }
                builder.Append("").Append(functionLetter).Append(" ").Append("=").Append(" ").Append("convert_uom").Append(
                    '(').Append("").Append(functionLetter).Append(",").Append(" ").Append("\"").Append(metaUnit).Append("\"").Append(",").Append(" ").Append("\"").Append(unit).Append("\"").AppendLine(")");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Example: ("aa", 2) gives aa = round(aa, 2) with a trailing newline; the precision is
        /// written as a plain integer.
        /// </summary>
        public static string RoundResults(string functionLetter, int decimalPrecision)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("").Append(functionLetter).Append(" ").Append("=").Append(" ").Append("round").Append(
                '(').Append("").Append(functionLetter).Append(",").Append(" ").Append(decimalPrecision).AppendLine(")");

            return builder.ToString();
        }

        /// <summary>
        /// Generate the CSV parameters in result compont.
        /// It has to be seperated with comma to avoid SyntaxError: Identifier expected 
        /// </summary>
        /// <param name="symbols"></param>
        /// <param name="separator"></param>
        /// <param name="isFirst"></param>
        /// <param name="isHeader"></param>
        /// <returns>e.g., , aa,bb</returns>
        public string GenerateAsCsvParameters(MpTimeSeriesSymbols symbols, string separator, bool isFirst, bool isHeader)
        {
            // isFirst is a copy of the caller's flag, so its reset inside the loop does not reach
            // the caller, which must track position itself. Example: isFirst false, separator ",",
            // columns aa and bb gives ",aa,bb".
            StringBuilder builder = new StringBuilder();

            // A formula row contributes a single entry: fx plus its letter for values, the bare
            // letter for a header.
            if (symbols.IsFormula)
            {
                if (!isFirst)
                {
                    builder.Append(separator);
                }
                builder.Append(isHeader ? "" : "fx").Append(symbols.FormulaLetter);
            }
            else
            {
                foreach (FeedFields feed in symbols.SelectedColumns)
                {
                    if (!feed.IsMetaColumn)
                    {
                        if (!isFirst)
                        {
                            builder.Append(separator);
                        }
                        else
                        {
                            isFirst = false;
                        }
                        // For feed columns the header and value forms are the same bare function
                        // letter.
                        builder.Append(isHeader ? "" : "").Append(feed.FunctionLetter);
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// The line's left side is fx plus the letter, matching the name GenerateAsCsvParameters
        /// uses for formula rows. Tokens go through the layer, tree and request-processor steps in
        /// that order, each consuming the previous result, and dateIdx is passed to the processor
        /// unchanged.
        /// </summary>
        public string GenerateFormulaEquation(string formulaLetter, IList<IFormulaTokenSymbolized> tokens, int dateIdx = -1)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("fx").Append(formulaLetter).Append(" ").Append("=").Append(" ");

            IFormulaLayer formulaLayer = FormulaLayerCalculator.CalculateFormulaLayers(tokens);

            IFormulaTreeComponent tree = FormulaTreeCalculator.CalculateFormulaTree(formulaLayer);

            builder.AppendLine(FormulaRequestProcessor.GenerateIndividualFormulaEquation(tree, dateIdx));
            return builder.ToString();
        }

        #endregion
    }
}
