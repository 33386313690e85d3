/*
 * Refreshes an added basket row's columns, currency and unit of measure, then asks the curve view
 * model to update that row. The previous currency and unit texts are read from the row when this
 * object is created, before Query changes it. Query passes them, with the credentials, to the
 * row's setters. UpdateResults needs both the row and the view model.
 */
using DevExpress.Mvvm;
using TORNERO.MarketPlace;
using MIMICShared;
using SelraVik.Utils;
using SelraVik.ViewModels;

namespace SelraVik.Class
{
    public class MpUpdatePreviewItem : QueryBase
    {
        #region Privates
        private MarketplaceCurveViewModel vm;
        private RootPreviewItem basketRow;

        private string email = "";
        private string password = "";

        private string prevCurrency = "";
        private string prevUOM = "";
        #endregion

        private MpUpdatePreviewItem() { }

        public MpUpdatePreviewItem(RootPreviewItem row, string email, string password, MarketplaceCurveViewModel vm)
        {
            this.vm = vm;
            this.email = email;
            this.password = password;
            // Read from the row here rather than in Query, so they hold the values from before
            // Query's setters run.
            this.prevCurrency = row.PreCurrencyText;
            this.prevUOM = row.PreUnitText;

            basketRow = row;
        }

        protected override void Query()
        {
            if(basketRow == null)
            {
                return;
            }

            var feedName = basketRow.FeedName;
            if (string.IsNullOrWhiteSpace(feedName))
            {
                return;
            }

            // Runs columns, then currency, then unit. Rows without a feed name are left unchanged.
            basketRow.SetColumnsbySelectedColumnText(feedName);
            basketRow.SetCurrencybyValueAndMetaData(prevCurrency, email, password);
            basketRow.SetUnitOfMeasurebyValueAndMetaData(prevUOM, email, password);
        }

        protected override void UpdateResults()
        {
            if (basketRow == null || vm == null)
            {
                return;
            }

            vm.UpdateAddedBasketRow();
        }
    }
}
