/*
 * Builds the options view model for a view type: EconomicData gets a new EconomicSearchViewModel,
 * and every other type gets null.
 */
using ExcelAddIn.UI.Investments.Models;

namespace ExcelAddIn.UI.EconomicData.Models
{
    class ModelFactory
    {
        public static CommonOptions CreateViewModel(ViewType viewType)
        {
            CommonOptions viewModel = null;
            if (viewType == ViewType.EconomicData)
            {
                viewModel = new EconomicSearchViewModel();
            }
            return viewModel;
        }
    }
}
