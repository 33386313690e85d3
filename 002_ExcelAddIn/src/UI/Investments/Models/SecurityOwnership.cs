/*
 * Ownership version of the data-point model: it flags itself as ownership and uses its own date
 * range bound to the holding start and end date fields, raising a change notification when that
 * range is replaced.
 */
namespace ExcelAddIn.UI.Investments.Models
{
    public class SecurityOwnership : SecurityDPTS
    {
        private DateRange _inputDateRange = null;

        public SecurityOwnership()
        {
            IsOwnership = true;
            _inputDateRange = new DateRange("HoldingStartDate", "HoldingEndDate", this as CommonOptions, false, "");
        }

        public override DateRange InputDateRange
        {
            get => _inputDateRange; set
            {
                _inputDateRange = value;
                OnPropertyChanged("InputDateRange");
            }
        }

        public override FormulaInput GenerateFormula()
        {
            var formulaInput = new FormulaInput(ViewType.Security_Ownership);

            formulaInput.SecurityId = SelectedSec.getKey();
            // The security key doubles as the display name, for example EXA:ABC.
            formulaInput.SecurityName = formulaInput.SecurityId;

            generateFormula(formulaInput);

            return formulaInput;
        }
    }
}
