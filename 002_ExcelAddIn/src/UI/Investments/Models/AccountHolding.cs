/*
 * Account version of the holdings model. It offers portfolio holding data, narrows the
 * holding-type choices and keeps its own object-type listbox and account list. GenerateFormula
 * copies the selected account and position into a FormulaInput. FindAndResetGeneralOptions
 * restores these selections from an existing input in order: object type, then account, then
 * position, stopping at the first one that cannot be found.
 */
using ExcelAddIn.UI.Investments.ViewModels;
using ExcelAddIn.Utils;
using MIMICShared;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ExcelAddIn.UI.Investments.Models
{
    public class AccountHolding : SecurityHolding
    {
        public static readonly string SOURCE_LISTBOX_NAME = "Object";

        private ListboxBase _objectType = null;

        private MemberList _accountList = new MemberList("");

        public AccountHolding()
        {
            IsAccount = true;
            HoldingDatas = HoldingData.GetPortfolioHoldingDataList();
            // The first portfolio holding-data entry starts selected, so that list must not be
            // empty.
            SelectedHoldingDatas = new ObservableCollection<HoldingData>() { HoldingDatas[0] };

            //only all included
            HoldingType.ListOptions = HoldingType.ListOptions.Where(item => (!item.Name.Equals("Funds", StringComparison.CurrentCultureIgnoreCase))
                && (!item.Name.Equals("ETFs", StringComparison.CurrentCultureIgnoreCase))).ToList();
            // Funds and ETFs are dropped case-insensitively and then All is selected; FindIndex
            // gives -1 if no All option remains, and the indexer then throws.
            HoldingType.SelectedOption = HoldingType.ListOptions[HoldingType.ListOptions.FindIndex(item => item.Name.Equals("All", StringComparison.CurrentCultureIgnoreCase))];

            _objectType = new ListboxBase(SOURCE_LISTBOX_NAME, 0, this);
        }

        public ListboxBase ObjectType { get => _objectType; set => _objectType = value; }
        public MemberList AccountList { get => _accountList; set => _accountList = value; }
        public override bool IsFormulaReady
        {
            // Only account data and the dash-code rule are needed: a start or end dash code must
            // be valid only when it is selected.
            get => AccountList.HasData
                && (IsValidDashCodeStart || !IsStartDashCodeSelected)
                && (IsValidDashCodeEnd || !IsEndDashCodeSelected)
                ;
        }

        public override FormulaInput GenerateFormula()
        {
            var formulaInput = new FormulaInput(ViewType.Account_Holding);

            formulaInput.SecurityId = AccountList.SelectedOption.ShortName;
            formulaInput.SecurityName = AccountList.SelectedOption.Name;
            formulaInput.DataPointId = PositionId.SelectedOption.ShortName;

            generateFormula(formulaInput);

            return formulaInput;
        }

        protected override void FindAndResetGeneralOptions(FormulaInput input)
        {
            var sec = FormulaUtils.GetFirstParameter(input.Formula);
            var univ = SecurityUtils.GetUniv(sec);
            ObjectType.ResetSelectedOption(univ);

            if (!AccountList.ResetSelectedOption(input.SecurityId))
            {
                return;
            }
            input.SecurityName = AccountList.SelectedOption.Name;

            // Position is restored only when the account was found, and its short name replaces
            // the stored id.
            if (!PositionId.ResetSelectedOption(input.DataPointId))
            {
                return;
            }
            input.DataPointId = PositionId.SelectedOption.ShortName;
        }

        public override void ChangeMemberList(string type)
        {
            AccountList.ChangeMemberList(type);
        }
    }
}
