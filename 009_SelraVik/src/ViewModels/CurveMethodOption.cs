/*
 * Method dropdown whose selection callback clears IsBasicArbitrageFree on a
 * MarketplaceCurveViewModel parent whenever a method other than ArbitrageFree is picked.
 */
namespace SelraVik.ViewModels
{
    public class CurveMethodOption : ListboxBase
    {
        public static readonly string METHOD_ARBITRAGEFREE = "ArbitrageFree";
        public static readonly string METHOD_PLAINARBITRAGE = "PlainArbitrage";

        public CurveMethodOption(string optionName, int defaultIndex = 0, DevExpress.Mvvm.ViewModelBase parentPanel = null):base(optionName, defaultIndex, parentPanel)
        { }

        public override void OnChangeRecallParentFunction(ListOptionItem para)
        {
            // With any other parent type, or none, selections change only the list itself.
            if (parentPanel == null || !(parentPanel is MarketplaceCurveViewModel))
            {
                return;
            }

            if (para == null || string.IsNullOrWhiteSpace(para.ShortName))
            {
                return;
            }

            // Case-insensitive; picking ArbitrageFree leaves the flag as it was and does not set
            // it.
            if (string.Compare(para.ShortName, METHOD_ARBITRAGEFREE, true) != 0)
            {
                (parentPanel as MarketplaceCurveViewModel).IsBasicArbitrageFree = false;
            }
        }
    }
}
