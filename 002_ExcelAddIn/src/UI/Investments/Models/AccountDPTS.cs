/*
 * Account version of the data-point time-series model. It marks itself as an account and takes its
 * identifier from the account selected in AccountList rather than from a security, while the rest
 * of the work goes through the SecurityDPTS overloads and generateFormula. GenerateFormula builds
 * a FormulaInput from the current selections. FindAndResetGeneralOptions works the other way: it
 * restores the object type, account, data point and benchmark settings from an existing input, and
 * stops at the first lookup that fails.
 */
using ExcelAddIn.UI.Investments.ViewModels;
using ExcelAddIn.Utils;
using Utilities;

namespace ExcelAddIn.UI.Investments.Models
{
    public class AccountDPTS : SecurityDPTS
    {
        public AccountDPTS()
        {
            IsAccount = true;

            Frequency.BindParentOptions(this);
        }

        public override void RegetAddtionalOptions()
        {
            // Both selections must exist and carry non-empty short names before the base overload
            // is asked to refetch; otherwise the call does nothing.
            if (AccountList.SelectedOption == null || SelectedDataPoint == null)
            {
                return;
            }

            var id = AccountList.SelectedOption.ShortName;
            var dataPointId = SelectedDataPoint.ShortName;
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(dataPointId))
            {
                return;
            }

            RegetAddtionalOptions(id, dataPointId);
        }

        public override void RegetCandidateDataPoints(string key)
        {
            RegetCandidateDataPoints(ObjectType.SelectedOption.ShortName, key);
        }

        public override void ChangeMemberList(string type)
        {
            AccountList.ChangeMemberList(type);
        }

        public override bool IsFormulaReady
        {
            // The dash-code checks only matter for an end that is selected: an unselected start or
            // end passes whatever its validity.
            get => AccountList.HasData
                && SelectedDataPoint != null && !string.IsNullOrEmpty(SelectedDataPoint.ShortName)
                && IsTimeHorzionValid
                && IsScalingValid
                && IsConfidenceLevelValid
                && IsAnnualizeDaysValid
                && (IsValidDashCodeStart || !IsStartDashCodeSelected)
                && (IsValidDashCodeEnd || !IsEndDashCodeSelected)
                ;
        }

        public override FormulaInput GenerateFormula()
        {
            var formulaInput = new FormulaInput(ViewType.Account_DPTS);

            // AccountList.SelectedOption is read without a null check, so this should only be
            // called after an account is selected.
            formulaInput.SecurityId = AccountList.SelectedOption.ShortName;
            formulaInput.SecurityName = AccountList.SelectedOption.Name;

            generateFormula(formulaInput);

            return formulaInput;
        }

        protected override void FindAndResetGeneralOptions(FormulaInput input)
        {
            var firstParam = FormulaUtils.GetFirstParameter(input.Formula);
            var univ = SecurityUtils.GetUniv(firstParam);
            ObjectType.ResetSelectedOption(univ);

            if (!AccountList.ResetSelectedOption(input.SecurityId))
            {
                return;
            }
            input.SecurityName = AccountList.SelectedOption.Name;

            var idPair = FormulaUtils.SplitCombinedDataPointNameAndId(input.DataPointId);
            if (!SelectPrevDataPoints(univ, idPair.Key, idPair.Value))
            {
                return;
            }

            if (SelectedDataPoint != null)
            {
                // Any series kind other than DPType.CURRENT counts as a time series. The combined
                // id is rebuilt from ShortName, FullName and ID, in that order, and written back
                // to the input.
                IsTimeSeries = !(SelectedDataPoint.Series == DPType.CURRENT);
                var fullName = SelectedDataPoint.ShortName;
                var name = SelectedDataPoint.FullName;
                var id = SelectedDataPoint.ID;
                input.DataPointId = FormulaUtils.GetCombinedDataPointNameAndId(fullName, name, id);
            }

            ResetBenchmarkRiskFree(input.AdditionalParameters);
        }
    }
}
