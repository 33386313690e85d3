/*
 * Refreshes one basket row of a time-series view after its symbol changes. It loads symbol
 * metadata, decides whether the feed supports seasonal analysis, and resolves the row's columns,
 * currency and unit before marking the row ready. Metadata is fetched by
 * MpTimeSeriesGetMultiMetaData queries run synchronously, then read back from MemoryCacheHelper by
 * feed, symbol parameters and field key. UpdateResults hands only this row back to the basket view
 * model. A static overload applies the same metadata lookup to a whole list of rows with one
 * query.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Utils;
using SelraVik.Models;
using SelraVik.Properties;
using SelraVik.Services;
using SelraVik.ViewModels;
using MIMICShared;

namespace SelraVik.Class
{
    public class MpTimeSeriesUpdateBasketControlRow : MpTimeSeriesGetMultiMetaData
    {
        private BasketControlViewModel vm;
        private BasketControlRow basketRow;
        private string email = "";
        private string password = "";
        /// <summary>
        /// Previous values of the row, passed to the currency and unit setters together with the
        /// fresh metadata.
        /// </summary>
        private string prevCurrency = "";
        private string prevUOM = "";

        private MpTimeSeriesUpdateBasketControlRow() { }

        public MpTimeSeriesUpdateBasketControlRow(BasketControlRow row, string email, string password, 
            BasketControlViewModel vm, string prevCurrency = "", string prevUOM = "" ) 
            : base(row, email, password)
        {
            this.vm = vm;
            this.email = email;
            this.password = password;
            this.prevCurrency = prevCurrency;
            this.prevUOM = prevUOM;
            basketRow = row;
        }

        protected override void Query()
        {
            base.Query(); //update sector and expiry date map
            if (basketRow == null) return;
            string feedName = basketRow.FeedName;
            if (string.IsNullOrWhiteSpace(feedName)) return;

            // This private overload refreshes BasketRowDescription, MetaCurrency and MetaUnit on
            // the row before the later steps run.
            this.UpdateSymbolColumnMetaData(basketRow, email, password);
            bool isIntraday = FeedDataService.IsIntradayFeed(feedName, email, password);
            // An intraday feed only switches seasonal analysis off on the parent time series; a
            // non-intraday row never switches it back on.
            basketRow.isSupportSeasonal = !isIntraday;
            if (isIntraday) //seasonal analysis false if any symbol is intraday feed
            {
                vm.ParentViewModel.MpTimeSeries.SeasonalAnalysisChecked = false;
            }

            Dictionary<string, string> symbolParams = basketRow.BasketRowSymbols;
            basketRow.SetColumnsbySelectedColumnText(feedName, symbolParams, email, password);

            basketRow.SetCurrencybyValueAndMetaData(prevCurrency, email, password);
            basketRow.SetUnitOfMeasurebyValueAndMetaData(prevUOM, email, password);

            // Set only at the end of a full pass; a null row or an empty feed name returns earlier
            // and leaves StatusReady as it was.
            basketRow.StatusReady = true;
        }

        public static void UpdateSymbolColumnMetaData(List<BasketControlRow> symbolColumns, 
            string email, string password)
        {
            // One synchronous query runs for the whole list before the loop reads each row's
            // fields from MemoryCacheHelper.
            var metaData = new MpTimeSeriesGetMultiMetaData(symbolColumns, email, password);
            metaData.QuerySynchronously();

            //it's a set of need description meta data symbols
            foreach (BasketControlRow row in symbolColumns)
            {
                string feedName = row.FeedName; //feedName/symbol

                Dictionary<string, string> symbolParams = row.BasketRowSymbols;

                // Rows without a feed name or with no symbol parameters are skipped and keep their
                // previous description, currency and unit.
                if (string.IsNullOrEmpty(feedName) || symbolParams == null || symbolParams.Count <= 0) continue;

                row.BasketRowDescription = MemoryCacheHelper.GetMetaDataForSymbol(
                        feedName, symbolParams, "mcd_description");
                row.MetaCurrency = MemoryCacheHelper.GetMetaDataForSymbol(
                        feedName, symbolParams, "mcd_currency");
                row.MetaUnit = MemoryCacheHelper.GetMetaDataForSymbol(
                        feedName, symbolParams, "mcd_unitsofmeasure");
            }
        }

        /// <summary>
        /// for single basketrow only
        /// </summary>
        /// <param name="row"></param>
        /// <param name="email"></param>
        /// <param name="password"></param>
        private void UpdateSymbolColumnMetaData(BasketControlRow row, string email, string password)
        {
            var metaData = new MpTimeSeriesGetMultiMetaData(row, email, password);
            metaData.QuerySynchronously();
            string feedName = row.FeedName; //feedName/symbol
            Dictionary<string, string> symbolParams = row.BasketRowSymbols;
            if (string.IsNullOrEmpty(feedName) || symbolParams == null || symbolParams.Count <= 0) return;
            row.BasketRowDescription = MemoryCacheHelper.GetMetaDataForSymbol(feedName, symbolParams, "mcd_description");
            row.MetaCurrency = MemoryCacheHelper.GetMetaDataForSymbol(feedName, symbolParams, "mcd_currency");
            row.MetaUnit = MemoryCacheHelper.GetMetaDataForSymbol(feedName, symbolParams, "mcd_unitsofmeasure");
        }

        protected override void UpdateResults()
        {
            if (basketRow == null) return;
            vm.UpdateAddedBasketRow(basketRow); //only need to update one basket row, fast than updating all 
        }
    }
}
