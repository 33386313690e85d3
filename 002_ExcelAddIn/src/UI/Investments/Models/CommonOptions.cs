/*
 * Holds the selection and option state shared by the investment formula dialogs, and can rebuild
 * that state from an existing FormulaInput. Subclasses register their options with AddOption,
 * which indexes them by upper-cased name and also adds that name to an ordered list. ResetOptions
 * parses the formula's extra parameters: each listed option takes the value given in the formula,
 * or a default chosen by the header overload of ResetParameter when the formula leaves it out.
 * Candidate securities and indicators are filled into bound ObservableCollections by async or sync
 * searches. Many setters raise IsFormulaReady so the view rechecks whether a formula can be built.
 */
using ExcelAddIn.UI.EconomicData.Utils;
using ExcelAddIn.UI.Investments.Utils;
using ExcelAddIn.Utils;
using Google.ProtocolBuffers;
using MIMICShared;
using MIMICWPFLib.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using Utilities;

namespace ExcelAddIn.UI.Investments.Models
{
    /// <summary>
    /// Base view model for the investment option dialogs; the virtual hooks that are empty here are
    /// filled in by derived classes.
    /// </summary>
    public abstract class CommonOptions : ViewModelBase
    {
        #region define fields

        /// <summary>
        /// Maps an upper-cased OPTION_NAME to its option; a later option with the same name
        /// replaces the earlier one.
        /// </summary>
        private Dictionary<string, OptionBase> dictOption = new Dictionary<string, OptionBase>();
        /// <summary>
        /// Upper-cased option names in registration order, with no duplicates;
        /// resetAdditionalParameters visits options in this order.
        /// </summary>
        protected List<string> PrivilegedParameters = new List<string>();

        /// <summary>
        /// Data point ids and upper-cased names for which the header reset of SKIP always selects
        /// true; this list is compared against the upper-cased DataPointId.
        /// </summary>
        public List<string> specialCustomDataPoints = new List<string>(){"41", "1142",  "36", "79",  "37",
            "22", "23", "43", "1143",
                "1157", "1158", "1144",  "Std Dev".ToUpper(), "Std_Dev".ToUpper(), "Overall Deviation".ToUpper(), "Overall_Deviation".ToUpper(),  "Sharpe Ratio (arith)".ToUpper(), "Sharpe_Ratio_arith".ToUpper() ,
                "Sharpe Ratio".ToUpper(), "Sharpe_Ratio".ToUpper(),  "Sharpe Ratio (geo)".ToUpper(), "Sharpe_Ratio_geo".ToUpper(), "Information Ratio (arith)".ToUpper(), "Info_Ratio_arith".ToUpper(),
                "Information Ratio (geo)".ToUpper(), "Info_Ratio_geo".ToUpper(), "Tracking Error".ToUpper(), "Tracking_Error".ToUpper(), "Average Absolute Deviation".ToUpper(), "Average_Absolute_Deviation".ToUpper(),
                "Value at Risk".ToUpper(), "Value_at_Risk".ToUpper(), "Max Absolute Deviation".ToUpper(), "Max_Absolute_Deviation".ToUpper(), "Price Return".ToUpper(), "Price_Ret".ToUpper(), "ReturnD2D_D_price".ToUpper(), "ReturnD2D_S_priceR".ToUpper()};




        private bool _isAccount;
        private bool _isOwnership;
        private Security _selectedSec;
        private Indicator _selectedIndicator;
        private bool _isFormulaReady;
        private bool _isStartDashCodeSelected;
        private bool _isEndDashCodeSelected;
        private bool _isAsOfDateDashCodeSelected;
        private bool _isValidDashCodeAsOfDate = true;
        private bool _isValidDashCodeStart = true;
        private bool _isValidDashCodeEnd = true;
        private string _selectedAsOfDateOption = LAST_MARKET_CLOSE_DATE;

        #endregion define fields

        #region protected functions

        /// <summary>
        /// Keys are upper-cased here, so FindOption only matches keys passed in upper case.
        /// </summary>
        private void addToOpitonDictionary(OptionBase opt)
        {
            dictOption[opt.OPTION_NAME.ToUpper()] = opt;
        }
        /// <summary>
        /// Registers in both places, so every added option is also reset on each ResetOptions call,
        /// whether the formula names it or not.
        /// </summary>
        protected void AddOption(OptionBase opt)
        {
            addToOpitonDictionary(opt);
            addToPrivilegedList(opt);
        }
        private void addToPrivilegedList(string name)
        {
            if (!PrivilegedParameters.Contains(name))
                PrivilegedParameters.Add(name);
        }
        private void addToPrivilegedList(OptionBase opt)
        {
            string name = opt.OPTION_NAME.ToUpper();
            addToPrivilegedList(name);
        }
        /// <summary>
        /// Looks up an exact key first, then the key with "##" in front. In the "##" case the key
        /// itself becomes the value, so a parameter named ASCEND would select "ASCEND" on the
        /// "##ASCEND" option. Returns null, and leaves value unchanged, when neither key is found.
        /// </summary>
        protected OptionBase FindOption(string key, ref string value)
        {
            if (dictOption.ContainsKey(key))
                return dictOption[key];
            else if (dictOption.ContainsKey("##" + key))
            {
                value = key;
                return dictOption["##" + key];
            }
            return null;
        }

        #endregion protected functions

        public bool IsAccount
        {
            get { return _isAccount; }
            set { _isAccount = value; OnPropertyChanged("IsAccount"); }
        }
        public bool IsOwnership
        {
            get { return _isOwnership; }
            set { _isOwnership = value; OnPropertyChanged("IsOwnership"); }
        }

        /// <summary>
        /// Layout, ShowHeaders, ClearWorkSheet and SearchIndex are static, so every dialog instance
        /// reads and writes the same objects.
        /// </summary>
        private static ListboxBase _layout = new ListboxBase("CorR", 1, null);
        public static ListboxBase Layout
        {
            get
            {
                return _layout;
            }
            set
            {
                _layout = value;
            }
        }
        /// <summary>
        /// ShowHeaders starts checked, but the header reset can select false for it when a formula
        /// is reloaded.
        /// </summary>
        private static CheckboxBase _showHeaders = new CheckboxBase("Headers", true);
        public static CheckboxBase ShowHeaders
        {
            get
            {
                return _showHeaders;
            }
            set
            {
                _showHeaders = value;
            }
        }

        private static CheckboxBase _clearWorkSheet = new CheckboxBase("ClearWorkSheet", false);
        public static CheckboxBase ClearWorkSheet
        {
            get
            {
                return _clearWorkSheet;
            }
            set
            {
                _clearWorkSheet = value;
            }
        }

        public ObservableCollection<Security> CandidateSecrities
        {
            get;
            set;
        }

        public ObservableCollection<Indicator> CandidateIndicator
        {
            get;
            set;
        }

        public static int SearchIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Also raises IsFormulaReady because readiness can depend on the chosen indicator.
        /// </summary>
        public Indicator SelectedIndicator
        {
            get { return _selectedIndicator; }
            set
            {
                _selectedIndicator = value;
                OnPropertyChanged("SelectedIndicator");
                OnPropertyChanged("IsFormulaReady");
            }
        }

        public Security SelectedSec
        {
            get { return _selectedSec; }
            set
            {
                _selectedSec = value;
                // Change notification goes through a virtual hook so subclasses can do more work
                // when the security changes.
                SelectedSecChanged();
            }
        }

        public virtual void SelectedSecChanged()
        {
            OnPropertyChanged("SelectedSec");
            OnPropertyChanged("IsFormulaReady");
        }

        /// <summary>
        /// attr names the bound collection to fill; an unknown name gives null and no search is
        /// started.
        /// </summary>
        public void QueryCandidateSecurities(string attr, string key)
        {
            ObservableCollection<Security> observableCandidateSec = GetCandidateSecurites(attr);
            if (observableCandidateSec != null)
                ASyncRegetCandidateSecrities(observableCandidateSec, key);
        }

        public void QueryCandidateIndicator(string attr, string key)
        {
            ObservableCollection<Indicator> observableCandidateSec = GetCandidateIndicator(attr);
            if (observableCandidateSec != null)
                ASyncRegetCandidateIndicator(observableCandidateSec, key);
        }

        /// <summary>
        /// Removes items one at a time, so each removal raises its own collection-changed event
        /// rather than a single reset. The default also clears the current selection.
        /// </summary>
        public void ClearCandidateIndicator(bool clearSelected = true)
        {
            while (CandidateIndicator.Count > 0)
                CandidateIndicator.RemoveAt(0);

            if (clearSelected)
                SelectedIndicator = null;
        }

        public void ClearCandidateSecurities(bool clearSelected = true)
        {
            while (CandidateSecrities.Count > 0)
                CandidateSecrities.RemoveAt(0);

            if (clearSelected)
                SelectedSec = null;
        }

        /// <summary>
        /// Base mapping knows only the "CandidateSecrities" collection; overrides can map more
        /// attribute names.
        /// </summary>
        public virtual ObservableCollection<Security> GetCandidateSecurites(string attr)
        {
            ObservableCollection<Security> list = null;
            if (attr == "CandidateSecrities")
                list = CandidateSecrities;
            return list;
        }

        public virtual ObservableCollection<Indicator> GetCandidateIndicator(string attr)
        {
            ObservableCollection<Indicator> list = null;
            if (attr == "CandidateIndicator")
                list = CandidateIndicator;
            return list;
        }

        /// <summary>
        /// Items is set before addSearch so the search task has its target collection when results
        /// come back.
        /// </summary>
        protected void ASyncRegetCandidateSecrities(ObservableCollection<Security> items, string key)
        {
            QuerySecurityTask task = QuerySecurityTask.getInstance();
            task.Items = items;
            task.addSearch(key);
        }

        protected void ASyncRegetCandidateIndicator(ObservableCollection<Indicator> items, string key)
        {
            QueryIndicatorTask task = QueryIndicatorTask.getInstance();
            task.Items = items;
            task.addSearch(key);
        }

        /// <summary>
        /// Blocks until the search returns, then replaces the contents of items with the results.
        /// </summary>
        public void SyncRegetCandidateIndicator(ObservableCollection<Indicator> items, string key)
        {
            List<Indicator> list = QueryIndicatorTask.getInstance().DoSynchronizedSearch(key);
            UpdateCandidateOptionItems(items, list);
        }

        public void SyncRegetCandidateSecrities(ObservableCollection<Security> items, string key)
        {
            List<Security> list = QuerySecurityTask.getInstance().doSynchronizedSearch(key);
            UpdateCandidateOptionItems(items, list);
        }

        /// <summary>
        /// A null items list is logged and skipped. result must not be null, because it is
        /// enumerated without a check. Existing entries are removed before the new ones are
        /// appended.
        /// </summary>
        public static void UpdateCandidateOptionItems(ObservableCollection<Security> items, List<Security> result)
        {
            if (items == null)
            {
                Helper.LogError("updateCandidateOptionItems failed, for the candidate items list is null!");
                return;
            }

            while (items.Count > 0)
                items.RemoveAt(0);

            foreach (Security sec in result)
            {
                items.Add(sec);
            }
        }
        public static void UpdateCandidateOptionItems(ObservableCollection<Indicator> items, List<Indicator> result)
        {
            if (items == null)
            {
                Helper.LogError("updateCandidateOptionItems failed, for the candidate items list is null!");
                return;
            }

            while (items.Count > 0)
                items.RemoveAt(0);

            foreach (Indicator sec in result)
            {
                items.Add(sec);
            }
        }

        public virtual void RegetAddtionalOptions()
        {

        }

        public virtual void ChangeMemberList(string type)
        {
        }

        /// <summary>
        /// Virtual so that derived dialogs can work out readiness themselves; the base setter
        /// raises the event only when the value actually changes.
        /// </summary>
        public virtual bool IsFormulaReady
        {
            get { return _isFormulaReady; }
            set
            {
                if (_isFormulaReady != value)
                {
                    _isFormulaReady = value;
                    OnPropertyChanged("IsFormulaReady");
                }
            }
        }

        public bool IsClearWorkSheet
        {
            get { return ClearWorkSheet.IsChecked; }
        }

        #region protectedFuctions

        /// <summary>
        /// This and the following dash-code flags raise IsFormulaReady, not their own name, and
        /// only when the value changes.
        /// </summary>
        public bool IsValidDashCodeAsOfDate
        {
            get { return _isValidDashCodeAsOfDate; }
            set
            {
                if (_isValidDashCodeAsOfDate != value)
                {
                    _isValidDashCodeAsOfDate = value;
                    OnPropertyChanged("IsFormulaReady");
                }
            }
        }


        public bool IsValidDashCodeStart
        {
            get { return _isValidDashCodeStart; }
            set
            {
                if (_isValidDashCodeStart != value)
                {
                    _isValidDashCodeStart = value;
                    OnPropertyChanged("IsFormulaReady");
                }
            }
        }

        public bool IsValidDashCodeEnd
        {
            get { return _isValidDashCodeEnd; }
            set
            {
                if (_isValidDashCodeEnd != value)
                {
                    _isValidDashCodeEnd = value;
                    OnPropertyChanged("IsFormulaReady");
                }
            }
        }
        public bool IsStartDashCodeSelected
        {
            get { return _isStartDashCodeSelected; }
            set
            {
                if (_isStartDashCodeSelected != value)
                {
                    _isStartDashCodeSelected = value;
                    OnPropertyChanged("IsFormulaReady");
                }
            }
        }

        public bool IsEndDashCodeSelected
        {
            get { return _isEndDashCodeSelected; }
            set
            {
                if (_isEndDashCodeSelected != value)
                {
                    _isEndDashCodeSelected = value;
                    OnPropertyChanged("IsFormulaReady");
                }
            }
        }

        public bool IsAsOfDateDashCodeSelected
        {
            get { return _isAsOfDateDashCodeSelected; }
            set
            {
                if (_isAsOfDateDashCodeSelected != value)
                {
                    _isAsOfDateDashCodeSelected = value;
                    OnPropertyChanged("IsFormulaReady");
                }
            }
        }
        /// <summary>
        /// Text containing a space fails before the regex check; null text would throw. On failure
        /// the matching flag is set to false and a message box is shown.
        /// </summary>
        public void ValidDashCode(string text, bool isStartDate)
        {
            if (!text.Contains(" ") && RegexUtils.IsValidDashCode(text, isStartDate))
            {
                if (isStartDate)
                {
                    IsValidDashCodeStart = true;
                }
                else
                {
                    IsValidDashCodeEnd = true;
                }
            }
            else
            {
                if (isStartDate)
                {
                    IsValidDashCodeStart = false;
                }
                else
                {
                    IsValidDashCodeEnd = false;
                }

                MessageBox.Show(XMLSetting.getTextInfo("INVALID_DASH_CODE"), "Pelvefen Add-In");
            }
        }

        /// <summary>
        /// When isAsOfDate is false, valid text changes nothing, while invalid text still shows the
        /// message.
        /// </summary>
        public void ValidEcoDashCode(string text, bool isAsOfDate)
        {
            if (!text.Contains(" ") && RegexUtils.IsValidDashCode(text, isAsOfDate))
            {
                if (isAsOfDate)
                {
                    IsValidDashCodeAsOfDate = true;
                }
            }
            else
            {
                if (isAsOfDate)
                {
                    IsValidDashCodeAsOfDate = false;
                }
                MessageBox.Show(XMLSetting.getTextInfo("INVALID_DASH_CODE"), "Pelvefen Add-In");
            }
        }
        #endregion protectedFuctions

        #region virtual functions

        /// <summary>
        /// child derived class overide this function if it has additional parameters except the ordinary ones
        /// </summary>
        /// <returns></returns>
        protected virtual string getAdditionalParameters()
        {
            return "";
        }

        /// <summary>
        /// Default builds an empty security data-points formula; derived dialogs return their own.
        /// </summary>
        public virtual FormulaInput GenerateFormula()
        {
            return new FormulaInput(ViewType.Security_DPTS);
        }

        /// <summary>
        /// Order matters: general options first, then parameters parsed from the formula, then the
        /// derived-class date, data-option and holding hooks, which can overwrite values set
        /// earlier. Only the parameter step decides the returned success.
        /// </summary>
        public bool ResetOptions(FormulaInput input)
        {
            FindAndResetGeneralOptions(input);

            bool success = resetAdditionalParameters(input.AdditionalParameters, input);

            ResetDateRange(input);

            ResetDataOPtion(input);

            ResetHoldingDatas(input);

            return success;
        }
        #endregion virtual functions


        #region private functions
        /// <summary>
        /// Applies a value that the formula states. A missing value on ASCENDING becomes "Ascend".
        /// A value recovered by a "##" lookup takes the place of paraValue. An unknown key counts
        /// as success.
        /// </summary>
        private bool ResetParameter(string paraKey, string paraValue)
        {
            string outValue = "";
            OptionBase opt = FindOption(paraKey, ref outValue);

            if (paraKey.Equals("ASCENDING") && StringUtil.IsNullorEmpty(paraValue))
                outValue = "Ascend";

            bool success = true;
            if (opt != null)
            {
                if (string.IsNullOrEmpty(outValue))
                    success = opt.ResetSelectedOption(paraValue);
                else
                    success = opt.ResetSelectedOption(outValue);
            }
            return success;
        }

        /// <summary>
        /// Holding and economic-data views keep their current Headers checkbox when the formula
        /// does not mention it.
        /// </summary>
        public bool NoNeedResetHeaderParameter(ViewType type)
        {
            return type == ViewType.Account_Holding || type == ViewType.Security_Holding || type == ViewType.EconomicData;
        }
        //HEADER
        private bool ResetParameter(string paraKey, FormulaInput input,bool needResetSkipHolidayForPriceReturn)
        {
            string outValue = "";
            OptionBase opt = FindOption(paraKey, ref outValue);
            bool contiOrNameOrSkip = paraKey == "CONTI" || paraKey == "NAME" || paraKey == "SKIP";
            bool isCF = paraKey == "CFVAL";
            bool isIZ = paraKey == "THZON";

            bool success = true;
            if (opt != null)
            {
                if (opt is CheckboxBase)
                {
                    if (contiOrNameOrSkip)
                    {
                        // For SKIP this first true is always replaced by the check below.
                        success = opt.ResetSelectedOption("true");
                        //特殊处理一下name 和skip
                        if (paraKey == "SKIP")
                        {
                            //1。 rtype=price 并且不在特殊datapointlist中，就需要 设置为true， 如果在specialcustompointlist 中已由前边的规则设置为true或false了，直接设置为true,不再变化下边的规则没用了。
                            if (specialCustomDataPoints.Contains(input.DataPointId.ToUpper()) | needResetSkipHolidayForPriceReturn)
                            {
                                success = opt.ResetSelectedOption("true");
                            }
                            else
                            {
                                success = opt.ResetSelectedOption("false");
                            }
                        }
                    }
                    else if (StringUtil.equalsIgnoreCase(paraKey, "headers"))
                    {
                        if (NoNeedResetHeaderParameter(input.Type))
                            return success;
                        success = opt.ResetSelectedOption("false");
                    }
                    else
                    {
                        success = opt.ResetSelectedOption("false");
                    }
                }
                else if (opt is TextEditBase)
                {
                    if (!isCF && !isIZ && !IsApiV2Rolling(input))
                    {
                        success = opt.ResetSelectedOption("");
                    }
                    else
                    {
                        // If both conditions hold, "1" is applied after "99" and is the value that
                        // remains.
                        if (isCF)
                            success = opt.ResetSelectedOption("99");
                        if (isIZ || IsApiV2Rolling(input))
                            success = opt.ResetSelectedOption("1");
                    }
                }
                else if (opt is ListboxBase && paraKey.Equals("ASCENDING"))
                {
                    // The result of this reset is not assigned, so success stays true for this
                    // branch.
                    opt.ResetSelectedOption("Ascend");
                }
            }
            return success;
        }

        protected virtual void ResetDataOPtion(FormulaInput input)
        {

        }

        protected virtual void ResetHoldingDatas(FormulaInput input)
        {

        }

        /// <summary>
        /// Strips every "◊" character from the data point id and looks the rest up in the cloud
        /// data list; ids without "◊" are never treated as API v2.
        /// </summary>
        private bool IsApiV2Rolling(FormulaInput input)
        {
            bool isApiV2 = false;
            if (input.DataPointId.Contains("◊"))
            {
                string newDataPointID = input.DataPointId.Replace("◊", "");
                isApiV2 = ExcelDatapoints.GetInstance().getCloudDataList().Contains(newDataPointID);
            }
            return isApiV2;
        }

        /// <summary>
        /// Is true only when the formula has parameters, the view is not economic data, SKIP is
        /// absent, the data point is not in the special list, and RTYPE is PRICE. With ROLL=R, FREQ
        /// must be D or absent; otherwise FREQ must be 1 or absent. Example: {RTYPE=PRICE, ROLL=R}
        /// gives true; {RTYPE=PRICE, ROLL=R, FREQ=M} gives false.
        /// </summary>
        private bool getNeedResetSkipHolidayForPriceReturn(Dictionary<string, string> paras, FormulaInput input)
        {
            bool needResetSkipHolidayForPriceReturn = false;
            //输入了参数，优先使用输入参数
            if (paras.Count > 0 && input.Type != ViewType.EconomicData)
            {
                //当SKIP没有的时候，如果datapoint是在specialpointlist中，不处理，由前边的规则设定
                if (!paras.ContainsKey("SKIP") && !specialCustomDataPoints.Contains(input.DataPointId.ToUpper()))
                {

                    if (paras.ContainsKey("RTYPE") && StringUtil.equalsIgnoreCase(paras["RTYPE"], "PRICE"))
                    {
                        //如果ROLL=R
                        if (paras.ContainsKey("ROLL") && StringUtil.equalsIgnoreCase(paras["ROLL"], "R"))
                        {
                            if (paras.ContainsKey("FREQ") && StringUtil.equalsIgnoreCase(paras["FREQ"], "D"))
                            {
                                needResetSkipHolidayForPriceReturn = true;
                            }
                            else if (!paras.ContainsKey("FREQ"))
                            {
                                needResetSkipHolidayForPriceReturn = true;
                            }
                        }
                        else
                        {
                            if (!paras.ContainsKey("FREQ") || (paras.ContainsKey("FREQ") && StringUtil.equalsIgnoreCase(paras["FREQ"], "1")))
                            {
                                needResetSkipHolidayForPriceReturn = true;
                            }
                        }
                    }
                }
            }
            return needResetSkipHolidayForPriceReturn;
        }

        /// <summary>
        /// The first loop walks the registered names, not paras, so removing matched keys from
        /// paras is allowed and stops the second loop from applying them again. Defaults from the
        /// header reset do not affect success.
        /// </summary>
        private bool resetAdditionalParameters(string parameters, FormulaInput input)
        {
            bool success = true;
        
            Dictionary<string, string> paras = FormulaUtils.ParseAdditionalParameters(parameters, false, true);

            bool needResetSkipHolidayForPriceReturn = getNeedResetSkipHolidayForPriceReturn(paras, input);

         //HEADER
            foreach (string item in PrivilegedParameters)
            {
                if (paras.ContainsKey(item))
                {
                    if (!ResetParameter(item, paras[item]))
                        success = false;
                    paras.Remove(item);
                }
                else
                {
                    ResetParameter(item, input, needResetSkipHolidayForPriceReturn);
                }
            }
            // Leftover keys resolve only through a "##" match or an exact upper-case name.
            // AsOfDate is matched regardless of case and also copied into input.AsOfDate.
            foreach (string key in paras.Keys)
            {
                // not handled option
                if (!ResetParameter(key, paras[key]))
                    success = false;
                if (StringUtil.equalsIgnoreCase(key.ToString(), "AsOfDate"))
                {
                    input.AsOfDate = paras[key];

                }
            }
            return success;
        }
                        #endregion private functions


        /// <summary>
        /// Default text of the as-of-date choice; every new instance starts with it selected.
        /// </summary>
        private static readonly string LAST_MARKET_CLOSE_DATE = "Last Market Close";
        public string SelectedAsOfDateOption
        {
            get { return _selectedAsOfDateOption; }
            set
            {
                if (_selectedAsOfDateOption != value)
                {
                    _selectedAsOfDateOption = value;
                    OnPropertyChanged("SelectedAsOfDateOption");
                }
            }
        }

        /// <summary>
        /// Empty hooks that ResetOptions calls; derived dialogs override them to restore their own
        /// controls.
        /// </summary>
        protected virtual void ResetDateRange(FormulaInput input)
        {

        }

        protected virtual void FindAndResetGeneralOptions(FormulaInput input)
        {

        }
    }

}
