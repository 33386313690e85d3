/*
 * Holds the option models behind the security holding and security identifier forms. Each form
 * turns its choices into a FormulaInput holding a security id, data point, dates and an
 * upper-cased additional-parameter string. The reverse methods read a parsed formula back into the
 * same controls. CheckboxBase writes "name=True/False" pairs. MemberList loads its options from
 * the user's saved member lists, and its HasData decides whether the identifier form can build a
 * formula.
 */
using ExcelAddIn.UI.Investments.ViewModels;
using ExcelAddIn.UI.Investments.Utils;
using ExcelAddIn.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MIMICShared;
using static MIMICShared.Helper;

namespace ExcelAddIn.UI.Investments.Models
{
    /// <summary>
    /// Holds the holding form's options. getAdditionalParameters writes them in a fixed order, and
    /// ResetHoldingDatas reads the holding-data part back from that text.
    /// </summary>
    public class SecurityHolding : CommonOptions
    {
        public static readonly string TOP_HOLDING_NAME = "top";
        ObservableCollection<HoldingData> selectedHoldingDatas;
        private bool _popupSecSelection = false;
        private ListboxBase _positionId = new ListboxBase("SecruityId", 0, null);
        private DateRange _inputDateRange;
        public ObservableCollection<HoldingData> HoldingDatas { get; set; }
        public ObservableCollection<HoldingData> SelectedHoldingDatas
        {
            get
            {
                return selectedHoldingDatas;
            }

            // The value must not be null, since Any is called on it. Choosing "Last Rebalance"
            // turns the date range off; any other selection turns it on.
            set
            {
                selectedHoldingDatas = value;
                if (selectedHoldingDatas.Any(selectedItem => selectedItem.Name.Equals("Last Rebalance")))
                {
                    EnableDateRange = false;
                }
                else
                {
                    EnableDateRange = true;
                }
                OnPropertyChanged("SelectedHoldingDatas");
                OnPropertyChanged("EnableDateRange");
            }
        }
        private ListboxBase _sort = new ListboxBase("Ascending", 1, null);
        private ListboxBase _freq = new HoldingFrequency();
        private ListboxBase _holdingType = new ListboxBase("HT", 2, null);
        private CheckboxBase _showName = new CheckboxBase("name", true);
        private CheckboxBase _holdingDataTypeWeight = new CheckboxBase("Weight", true);
        private CheckboxBase _holdingDataTypeMarketValue = new CheckboxBase("MV", false);
        private CheckboxBase _holdingDataTypeNumOfShares = new CheckboxBase("Shares", false);
        private bool _enableDateRange = true;
        private TextEditBase _topHolding = new TextEditBase(TOP_HOLDING_NAME);

        /// <summary>
        /// The HoldingDatas list must be filled before the default selection, because the first
        /// item is selected and the setter then computes EnableDateRange. The list must also not be
        /// empty.
        /// </summary>
        public SecurityHolding()
        {
            this.CandidateSecrities = new ObservableCollection<ExcelAddIn.UI.Investments.Utils.Security>();
            this._inputDateRange = new DateRange("HoldingStartDate", "HoldingEndDate", this);
            this.HoldingDatas = HoldingData.GetFundHoldingDataList();
            this.SelectedHoldingDatas = new ObservableCollection<HoldingData> { HoldingDatas[0] };
            this.AddOptions();
        }

        /// <summary>
        /// Registers the options of this form. It then selects the HoldingType option named "All",
        /// ignoring case. That option must exist, since FindIndex would return -1 and the indexer
        /// would then throw.
        /// </summary>
        protected void AddOptions()
        {
            this.AddOption(CommonOptions.Layout);
            this.AddOption(CommonOptions.ShowHeaders);
            this.AddOption(this.Sort);
            this.AddOption(this.Freq);
            this.AddOption(this.HoldingType);
            this.AddOption(this.TopHolding);
            this.AddOption(this.HoldingDataTypeWeight);
            this.AddOption(this.HoldingDataTypeMarketValue);
            this.AddOption(this.HoldingDataTypeNumOfShares);
            this.HoldingType.SelectedOption = this.HoldingType.ListOptions[this.HoldingType.ListOptions.ToList()
                .FindIndex(item => item.Name.Equals("All", StringComparison.CurrentCultureIgnoreCase))];
        }

        public bool PopupSecSelection
        {
            get { return this._popupSecSelection; }
            set
            {
                this._popupSecSelection = value;
                this.OnPropertyChanged("PopupSecSelection");
            }
        }

        public ListboxBase PositionId
        {
            get { return this._positionId; }
            set { this._positionId = value; }
        }

        public DateRange InputDateRange
        {
            get { return this._inputDateRange; }
            set
            {
                this._inputDateRange = value;
                this.OnPropertyChanged("InputDateRange");
            }
        }

        public ListboxBase Sort
        {
            get { return this._sort; }
            set { this._sort = value; }
        }

        public ListboxBase Freq
        {
            get { return this._freq; }
            set { this._freq = value; }
        }

        public ListboxBase HoldingType
        {
            get { return this._holdingType; }
            set { this._holdingType = value; }
        }

        public CheckboxBase ShowName
        {
            get { return this._showName; }
            set { this._showName = value; }
        }

        public CheckboxBase HoldingDataTypeWeight
        {
            get { return this._holdingDataTypeWeight; }
            set
            {
                this._holdingDataTypeWeight = value;
                this.OnPropertyChanged("HoldingDataTypeWeight");
            }
        }

        public CheckboxBase HoldingDataTypeMarketValue
        {
            get { return this._holdingDataTypeMarketValue; }
            set
            {
                this._holdingDataTypeMarketValue = value;
                this.OnPropertyChanged("HoldingDataTypeMarketValue");
            }
        }

        public CheckboxBase HoldingDataTypeNumOfShares
        {
            get { return this._holdingDataTypeNumOfShares; }
            set
            {
                this._holdingDataTypeNumOfShares = value;
                this.OnPropertyChanged("HoldingDataTypeNumOfShares");
            }
        }

        public bool EnableDateRange
        {
            get { return this._enableDateRange; }
            set
            {
                this._enableDateRange = value;
                this.OnPropertyChanged("EnableDateRange");
            }
        }

        public TextEditBase TopHolding
        {
            get { return this._topHolding; }
            set
            {
                this._topHolding = value;
                this.OnPropertyChanged("TopHolding");
            }
        }

        public override bool IsFormulaReady
        {
            get
            {
                // A security must be chosen. A start or end dash code counts only when it is
                // selected, and then it must be valid.
                return (this.SelectedSec != null) && (this.IsValidDashCodeStart || !this.IsStartDashCodeSelected)
                    && (this.IsValidDashCodeEnd || !this.IsEndDashCodeSelected);
            }
        }

        public void Reset()
        {
            this.ClearCandidateSecurities();
            this.SelectedSec = null;
        }

        /// <summary>
        /// SelectedSec must be set, which IsFormulaReady checks. The security name starts as the id
        /// itself.
        /// </summary>
        public override FormulaInput GenerateFormula()
        {
            FormulaInput input = new FormulaInput(ViewType.Security_Holding);
            input.SecurityId = SelectedSec.getKey();
            input.SecurityName = input.SecurityId;
            this.generateFormula(input);

            return input;
        }

        /// <summary>
        /// Fills the data point, dates and parameters before input.generateFormula, which builds
        /// the formula text from those fields.
        /// </summary>
        protected void generateFormula(FormulaInput input)
        {
            input.DataPointId = this.PositionId.SelectedOption.ShortName;
            input.StartDate = this.InputDateRange.GetStartDate();
            input.EndDate = this.InputDateRange.GetEndDate();
            input.AdditionalParameters = this.getAdditionalParameters();
            input.generateFormula();
        }

        /// <summary>
        /// The order is layout, sort, holding type, frequency, top count, then each checked value
        /// type, then the holding-data pairs. Those pairs come last because they carry no trailing
        /// comma. Upper-casing the whole string turns True/true into TRUE, which is what
        /// ResetHoldingDatas compares against.
        /// </summary>
        protected override string getAdditionalParameters()
        {
            var stBuilder = new System.Text.StringBuilder();
            stBuilder.Append(CommonOptions.Layout.generateParameter());
            stBuilder.Append(this.Sort.generateParameter());
            stBuilder.Append(this.HoldingType.generateParameter());
            stBuilder.Append(this.Freq.generateParameter());
            stBuilder.Append(this.TopHolding.generateParameter());
            if (this.HoldingDataTypeWeight.IsChecked)
            {
                stBuilder.Append(this.HoldingDataTypeWeight.generateParameter());
            }
            if (this.HoldingDataTypeMarketValue.IsChecked)
            {
                stBuilder.Append(this.HoldingDataTypeMarketValue.generateParameter());
            }
            if (this.HoldingDataTypeNumOfShares.IsChecked)
            {
                stBuilder.Append(this.HoldingDataTypeNumOfShares.generateParameter());
            }
            stBuilder.Append(generateParameter(SelectedHoldingDatas.ToList()));

            return stBuilder.ToString().ToUpper();
        }

        /// <summary>
        /// The first pair always uses the short name of HoldingDatas[0]. Its value is True if
        /// "Holding Name" is selected, else False. Every other distinct selection follows as ",
        /// shortName=true". For example, selecting Holding Name plus an item whose short name is
        /// Sector gives "&lt;first short name&gt;=True, Sector=true". An empty selection still
        /// gives "&lt;first short name&gt;=False".
        /// </summary>
        public string generateParameter(List<HoldingData> selects)
        {
            string generate = "{0}={1}";
            string result = "";

            selects = selects.Distinct().ToList();
            bool existHoldingName = selects.Any(o => o.Name.Equals("Holding Name", StringComparison.CurrentCultureIgnoreCase));
            result += string.Format(generate, HoldingDatas[0].shortName, existHoldingName.ToString());
            generate = ", " + generate;

            for (int i = 0; i < selects.Count; i++)
            {
                var temp = selects[i];
                if (!temp.Name.Equals("Holding Name", StringComparison.CurrentCultureIgnoreCase))
                {
                    result += string.Format(generate, temp.shortName, "true");
                }
            }
            return result;
        }

        /// <summary>
        /// Counts the checked value types (weight, market value, shares), so the result is 0 to 3.
        /// </summary>
        public int countHoldingTypes()
        {
            int count = 0;
            if (this.HoldingDataTypeWeight.IsChecked)
            {
                count++;
            }
            if (this.HoldingDataTypeMarketValue.IsChecked)
            {
                count++;
            }
            if (this.HoldingDataTypeNumOfShares.IsChecked)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Reloads the candidate securities for the formula's id and selects the first match. Each
        /// early return leaves the remaining fields as they were: no match leaves everything, and
        /// an unknown data point leaves DataPointId unchanged.
        /// </summary>
        protected override void FindAndResetGeneralOptions(FormulaInput input)
        {
            this.SyncRegetCandidateSecrities(CandidateSecrities, input.SecurityId);
            if (this.CandidateSecrities.Count <= 0) return;

            this.SelectedSec = this.CandidateSecrities[0];
            input.SecurityName = this.SelectedSec.getKey();
            if (!this.PositionId.ResetSelectedOption(input.DataPointId)) return;

            input.DataPointId = this.PositionId.SelectedOption.ShortName;
        }

        protected override void ResetHoldingDatas(FormulaInput input)
        {
            if (input != null)
            {
                // The existing collection is edited in place, so the property setter and its "Last
                // Rebalance" date-range check do not run. Only a change notice is raised at the
                // end.
                this.SelectedHoldingDatas.Clear();

                Dictionary<string, string> paraDict = FormulaUtils.ParseAdditionalParameters(input.AdditionalParameters);

                // Keys are matched in upper case because getAdditionalParameters upper-cases its
                // output. Items are added in HoldingDatas order, not in the order they appear in
                // the formula.
                foreach (string para in HoldingDatas.Select(o => o.shortName.ToUpper()))
                {
                    if (paraDict.ContainsKey(para) && paraDict.GetValue(para).Equals("TRUE"))
                    {
                        int index = HoldingDatas.FindIndex(o => o.shortName.ToUpper().Equals(para));
                        if (index != -1) this.SelectedHoldingDatas.Add(HoldingDatas[index]);
                    }
                }
                OnPropertyChanged("SelectedHoldingDatas");
            }
        }

        protected override void ResetDateRange(FormulaInput input)
        {
            this.InputDateRange.ResetDateRange(input);
        }
    }

    /// <summary>
    /// Holds the options for the identifier lookup form. The identifier source, the member list and
    /// the identifier data point are restored from a formula in that order.
    /// </summary>
    public class SecurityIdentifier : CommonOptions
    {
        public static readonly string SOURCE_LISTBOX_NAME = "IdentifierSource";

        private ListboxBase _identifierSource;
        private ListboxBase _identifierSecurityId = new ListboxBase("SecruityId", 0, null);
        private MemberList _listSearchName = new MemberList("ListName");

        public SecurityIdentifier()
        {
            this.AddOptions();
            // The source list is created after AddOptions, with this object passed as its owner.
            this._identifierSource = new ListboxBase(SOURCE_LISTBOX_NAME, 0, this);
        }

        protected void AddOptions()
        {
            this.AddOption(CommonOptions.Layout);
            this.AddOption(CommonOptions.ShowHeaders);
        }

        public ListboxBase IdentifierSource
        {
            get { return this._identifierSource; }
            set { this._identifierSource = value; }
        }

        public ListboxBase IdentifierSecurityId
        {
            get { return this._identifierSecurityId; }
            set { this._identifierSecurityId = value; }
        }

        public MemberList ListSearchName
        {
            get { return this._listSearchName; }
            set { this._listSearchName = value; }
        }

        /// <summary>
        /// HasData is only set by MemberList.ChangeMemberList, so the form stays not ready until a
        /// member list has loaded.
        /// </summary>
        public override bool IsFormulaReady
        {
            get { return this.ListSearchName.HasData; }
        }

        protected override string getAdditionalParameters()
        {
            var stBuilder = new System.Text.StringBuilder();
            stBuilder.Append(CommonOptions.Layout.generateParameter());
            // ShowHeaders is written without a trailing comma because it is the last parameter.
            stBuilder.Append(CommonOptions.ShowHeaders.generateParameter(false));

            return stBuilder.ToString().ToUpper();
        }

        public override FormulaInput GenerateFormula()
        {
            FormulaInput input = new FormulaInput(ViewType.Security_Identifier);

            input.IdentifierSource = this.IdentifierSource.SelectedOption.ShortName;
            // Both the id and the display name are the selected member's Name.
            input.SecurityId = this.ListSearchName.SelectedOption.Name;
            input.SecurityName = this.ListSearchName.SelectedOption.Name.ToString();
            input.DataPointId = this.IdentifierSecurityId.SelectedOption.ShortName;
            input.AdditionalParameters = this.getAdditionalParameters();
            input.generateFormula();

            return input;
        }

        /// <summary>
        /// The formula's first parameter, upper-cased, picks the identifier source. The security id
        /// is then looked up in the member list. If that fails, any "◊" characters are removed and
        /// the lookup is retried, so "◊ABC" matches "ABC". Any failed step returns and leaves the
        /// later fields unchanged.
        /// </summary>
        protected override void FindAndResetGeneralOptions(FormulaInput input)
        {
            string firstPara = FormulaUtils.GetFirstParameter(input.Formula);
            if (!this.IdentifierSource.ResetSelectedOption(firstPara.ToUpper())) return;
            input.IdentifierSource = this.IdentifierSource.SelectedOption.ShortName;

            if (!this.ListSearchName.ResetSelectedOption(input.SecurityId))
            {
                if (input.SecurityId.Contains("◊"))
                {
                    var secId = input.SecurityId.Replace("◊", "");
                    if (!this.ListSearchName.ResetSelectedOption(secId))
                        return;
                }
                else
                {
                    return;
                }
            }
            input.SecurityName = this.ListSearchName.SelectedOption.Name.ToString();

            if (!this.IdentifierSecurityId.ResetSelectedOption(input.DataPointId)) return;
            input.DataPointId = this.IdentifierSecurityId.SelectedOption.ShortName;
        }

        public override void ChangeMemberList(string type)
        {
            this.ListSearchName.ChangeMemberList(type);
        }
    }

    /// <summary>
    /// A true/false option that writes itself as "name=True" or "name=False".
    /// </summary>
    public class CheckboxBase : OptionBase
    {
        private bool _isChecked = true;
        public bool IsChecked
        {
            get { return this._isChecked; }
            set
            {
                // A change notice is raised only when the value actually changes.
                if ((this._isChecked != value))
                {
                    this._isChecked = value;
                    this.OnPropertyChanged("IsChecked");
                }
            }
        }
        public CheckboxBase(string optionName, bool isCheck)
        {
            this.OPTION_NAME = optionName;
            this.IsChecked = isCheck;
        }

        /// <summary>
        /// A null or empty value leaves the state as it is. Convert.ToBoolean accepts
        /// "true"/"false" in any case. Other text is logged and leaves the state unchanged. The
        /// method returns true in every case.
        /// </summary>
        public override bool ResetSelectedOption(string value)
        {
            if (string.IsNullOrEmpty(value)) return true;

            try
            {
                this.IsChecked = Convert.ToBoolean(value);
            }
            catch (Exception ex)
            {
                LogError(string.Format("Incorrect input value {0} parse as string, {1}", value, ex.Message));
            }

            return true;
        }

        /// <summary>
        /// For example, a checked option named "MV" gives "MV=True, ", or "MV=True" when
        /// appendComma is false.
        /// </summary>
        public override string generateParameter(bool appendComma = true)
        {
            string template = "{0}={1}";
            if (appendComma) template += ", ";
            string strIsChecked = this.IsChecked ? "True" : "False";
            return string.Format(template, this.OPTION_NAME, strIsChecked);
        }
    }

    public class MemberList : ListboxBase
    {
        public MemberList(string optionName)
        {
            this.OPTION_NAME = optionName;
        }

        public bool HasData { get; set; }

        /// <summary>
        /// The type is upper-cased before the lookup. A null result gives an empty option list and
        /// HasData false. If the lookup throws, the error is logged and the previous options and
        /// HasData are kept.
        /// </summary>
        public void ChangeMemberList(string type)
        {
            try
            {
                var idDict = DataObject.UserSetting.GetMemberList(type.ToUpper());
                this.HasData = false;
                if (idDict != null)
                {
                    this.HasData = true;
                    List<string> keys = new List<string>(idDict.Keys);
                    List<string> vals = new List<string>(idDict.Values);
                    base.initOptionBase(vals.ToArray(), keys.ToArray());
                }
                else
                    base.initOptionBase(new string[0], new string[0]);
            }
            catch (Exception ex)
            {
                LogError(string.Format("Failed to get the list/search, error={0}", ex.Message));
            }
        }
    }

    /// <summary>
    /// Pairs a display name with the short name used in formula text.
    /// </summary>
    public class ListOptionItem
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
    }
}
