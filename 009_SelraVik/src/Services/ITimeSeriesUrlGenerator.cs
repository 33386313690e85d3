/*
 * Contract with a settable MpTimeSeries and a method that returns a list of MpQueryData, given
 * profile and formula-preview flags.
 */
using System.Collections.Generic;
using SelraVik.Class;

namespace SelraVik.Services
{
    public interface ITimeSeriesUrlGenerator
    {
        IList<MpQueryData> GenerateUrl(bool isProfile, bool isFormulaPreview);

        MpTimeSeries MpTimeSeries { get; set; }
    }
}
