/*
 * Declares builders that return request equation strings for a date parameter, the products and
 * time series of a symbol set, CSV parameters, and a lettered formula. The date index of the
 * formula builder defaults to -1.
 */
using System.Collections.Generic;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class;

namespace SelraVik.Services.Formula
{
    public interface IFormulaRequestGenerator
    {
        string GenerateDateEquation(string parameterName, string date);

        string GenerateProductEquations(MpTimeSeriesSymbols symbols);

        string GenerateTimeSeriesEquations(MpTimeSeriesSymbols symbols, bool hasFromDate, bool hasToDate,
            TimeAverageUnit timeAverageUnit, MpTimeSeries mpTimeSeries);

        string GenerateAsCsvParameters(MpTimeSeriesSymbols symbols, string separator, bool isFirst, bool isHeader);

        string GenerateFormulaEquation(string formulaLetter, IList<IFormulaTokenSymbolized> tokens, int dateIdx = -1);
    }
}
