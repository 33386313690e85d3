/*
 * Time-series model that adds nothing to MarketplaceCommonModel. Its constructor only runs the
 * base constructor, which loads the preview panel settings.
 */
namespace SelraVik.Models
{
    public class MarketplaceTimeSeriesModel : MarketplaceCommonModel
    {
        public MarketplaceTimeSeriesModel() : base()
        {
        }
    }
}
