using EvdaNex.RTD;
using SelraVik.Class;
using SelraVik.ViewModels;
using Utilities;

namespace SelraVik.Utils
{
    /// <summary>
    /// Records which marketplace features are used: each call posts one usage record
    /// (RTDHelper.PostUsage) to the market-data server of the settings (RTDHelper.LDS_HOST), under
    /// the marketplace login of the window it comes from, else the real-time login.
    /// </summary>
    public static class UsageTrackingUtils
    {
        private static void Post(string function, string user, string password)
        {
            RTDHelper.PostUsage(function, user, password, RTDHelper.LDS_HOST);
        }

        private static void Post(string function)
        {
            Post(function, RTDHelper.RTDUserName, RTDHelper.RTDPassword);
        }

        private static void Post(string function, MarketplaceCommonViewModel caller)
        {
            if (caller != null && caller.Model != null)
            {
                Post(function, caller.Model.Email, caller.Model.Password);
            }
            else
            {
                Post(function);
            }
        }

        /// <summary>
        /// History, favourites and data profile use (function is e.g. MORNMPHISTORY or
        /// PROFILE_SAVE_ followed by the profile name).
        /// </summary>
        public static void PostMPHistoryAndFavoriteUsage(string function, string email, string password)
        {
            Post(function, email, password);
        }

        public static void PostMPSearchUsage(string function, string searchKey, MarketplaceCommonViewModel caller)
        {
            Post(function, caller);
        }

        /// <summary>
        /// One record per kind of search filter in use (SEARCHFILTERSOURCE, …FEED, …MARKET,
        /// …REGION).
        /// </summary>
        public static void PostMPSearchUsageByFilterCondition(string filter, string searchKey, MarketplaceCommonViewModel caller)
        {
            Post(filter, caller);
        }

        public static void PostMPSelectFeedUsage(string feedName, MarketplaceCommonViewModel caller)
        {
            Post(AddinConstants.MORNMPGETFEEDSYMBOLS, caller);
        }

        /// <summary>
        /// A starred or un-starred symbol.
        /// </summary>
        public static void PostMPFavroiteUsage(bool isFavorite, string feed, MarketplaceCommonViewModel caller)
        {
            Post(AddinConstants.MORNMPFAVORITESYMBOLS, caller);
        }

        /// <summary>
        /// A time series request, with its corrections and plot options, as the refresh of a
        /// MORNGETTIMESERIES cell posts it.
        /// </summary>
        public static void PostTimeSeriesUsage(MpTimeSeries timeSeries, MarketplaceCommonViewModel caller)
        {
            var usage = caller != null && caller.Model != null
                ? new Usage(AddinConstants.MORNGETTIMESERIES, caller.Model.Email, caller.Model.Password, RTDHelper.LDS_HOST)
                : new Usage(AddinConstants.MORNGETTIMESERIES, RTDHelper.RTDUserName, RTDHelper.RTDPassword, RTDHelper.LDS_HOST);
            if (timeSeries != null && timeSeries.ShowCorrections)
            {
                usage.ShowCorrections = "true";
            }
            if (timeSeries != null && timeSeries.PlotHorizontal)
            {
                usage.plot = "horizontal";
            }
            RTDHelper.PostUsage(usage);
        }

        /// <summary>
        /// A time series that goes through the formula service.
        /// </summary>
        public static void PostUsageForSeriesFormula(MarketplaceCommonViewModel caller)
        {
            Post(AddinConstants.MORNMPFORMULA, caller);
        }

        /// <summary>
        /// A curve request; posted only when the curve holds formulas.
        /// </summary>
        public static void PostMPCurveFormulaUsage(bool containsFormulas, MarketplaceCurveViewModel caller)
        {
            if (!containsFormulas)
            {
                return;
            }
            if (caller != null && caller.Model != null)
            {
                Post(AddinConstants.MORNMPFORMULA_CURVE, caller.Model.Email, caller.Model.Password);
            }
            else
            {
                Post(AddinConstants.MORNMPFORMULA_CURVE);
            }
        }

        /// <summary>
        /// A JavaScript formula picked from the formula list, in the curve or the series window.
        /// </summary>
        public static void PostAdvancedJSFormulaUsage(string formula, bool isCurve)
        {
            Post(isCurve ? AddinConstants.MPCURVE_ADVANCED_FORMULA : AddinConstants.MPSERIES_ADVANCED_FORMULA);
        }

        public static void PostCurveTypeUsage()
        {
            Post(AddinConstants.CURVETYPE);
        }

        public static void PostSeriesFavriteFeedUsage()
        {
            Post(AddinConstants.SERIESFAVORITEFEED);
        }

        /// <summary>
        /// A refresh of marketplace formulas (SCHEDULE, REFRESHBYCELL, REFRESHBYSHEET,
        /// REFRESHBYWORKBOOK).
        /// </summary>
        public static void PostMPRefresh(string refreshKind)
        {
            Post(refreshKind);
        }

        public static void PostUserGuideUsage()
        {
            Post(AddinConstants.HELPUSERGUIDECOMMODITY);
        }
    }
}
