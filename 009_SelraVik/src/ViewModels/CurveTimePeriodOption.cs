/*
 * Period dropdown that forwards each non-blank selected short name to its CurveDateRange parent's
 * ProcessSelectedTimePeriod; with no parent or another parent type, selections change only the
 * list itself.
 */
namespace SelraVik.ViewModels
{
    public class CurveTimePeriodOption : ListboxBase
    {
        public CurveTimePeriodOption(string optionName, int defaultIndex = 0, DevExpress.Mvvm.ViewModelBase parentPanel = null) : 
            base(optionName, defaultIndex, parentPanel)
        {
        }

        public override void OnChangeRecallParentFunction(ListOptionItem para)
        {
            // The parent is still null while the base constructor makes its default pick.
            if (parentPanel == null || !(parentPanel is CurveDateRange))
            {
                return;
            }

            if (para == null || string.IsNullOrWhiteSpace(para.ShortName))
            {
                return;
            }

            (parentPanel as CurveDateRange).ProcessSelectedTimePeriod(para.ShortName);
        }
    }
}
