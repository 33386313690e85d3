/*
 * Holds a drop-down option whose entries come from the UIOptions lookup by option name, or from a
 * comma-separated string, and tracks which entry is selected. Each entry pairs a display Name with
 * a ShortName, and the ShortName is what generateParameter emits as "OPTION_NAME=ShortName".
 * Setting SelectedOption runs a chain of private handlers that pass the new ShortName to the bound
 * parent panel, but only when this box's OPTION_NAME matches the box that panel reacts to. The
 * parent can be given in the constructor or later through BindParentOptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExcelAddIn.Utils;
namespace ExcelAddIn.UI.Investments.Models
{
    /// <summary>
    /// Option Base which with drop down listboxes/comboboxes
    /// </summary>
    public class ListboxBase : OptionBase
    {
        /// <summary>
        /// Panel that receives selection-change callbacks; while it is null, every handler returns
        /// without doing anything.
        /// </summary>
        private CommonOptions parentPanel;
        private IList<ListOptionItem> _listOptions;
        /// <summary>
        /// All listed optionitems
        /// </summary>
        public IList<ListOptionItem> ListOptions
        {
            get { return _listOptions; }
            set
            {
                // Raises the change notification only when a different list instance is assigned,
                // not when items inside the current list change.
                if(_listOptions != value)
                {
                    _listOptions = value;
                    OnPropertyChanged("ListOptions");
                }
            }
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        public ListboxBase()
        {
            Init();
        }

        /// <summary>
        /// Constructor with Option name and default index setting
        /// </summary>
        /// <param name="optionName">Option name</param>
        /// <param name="defaultIndex">Default select item index</param>
        public ListboxBase(string optionName, int defaultIndex = 0, CommonOptions parent = null)
        {
            parentPanel = parent;
            // Init runs before the option name and items are set, so ListOptions is never null
            // even when the lookup finds nothing.
            Init();
            OPTION_NAME = optionName;
            // When the lookup returns null, the list stays empty and nothing is selected.
            Dictionary<string, string> options = UIOptions.GetInstance().GetOption(optionName);
            if(options != null)
            {
                List<string> names = new List<string>(options.Values);
                List<string> shortNames = new List<string>(options.Keys);
                // The lookup's keys go in as the first array and its values as the second, and
                // they are paired up by position.
                initOptionBase(shortNames.ToArray(), names.ToArray(), defaultIndex);
            }
 
        }

        public void BindParentOptions(CommonOptions opt)
        {
            parentPanel = opt as CommonOptions;
        }

        private void Init()
        {
            /// Create empty option list
            ListOptions = new List<ListOptionItem>();
        }

        /// <summary>
        /// Observer for parent panel
        /// </summary>
        private void OnChangeParentMemberList()
        {
            // Sets the flag only when both the parent's type and this box's OPTION_NAME match one
            // of the three listed pairs.
            if (parentPanel == null) return;
            bool execute = false;
            if (parentPanel is SecurityIdentifier && OPTION_NAME.CompareTo(SecurityIdentifier.SOURCE_LISTBOX_NAME) == 0)
            {
                execute = true;
            }
            else if (parentPanel is AccountDPTS && OPTION_NAME.CompareTo(SecurityDPTS.SOURCE_LISTBOX_NAME) == 0)
            {
                execute = true; 
            }
            else if (parentPanel is AccountHolding && OPTION_NAME.CompareTo(AccountHolding.SOURCE_LISTBOX_NAME) == 0)
            {
                execute = true;
            }
            if (execute)
            {
                // Stops before refreshing the parent's members when there is no selection or its
                // ShortName is empty.
                if (_selectedOption == null || string.IsNullOrEmpty(_selectedOption.ShortName)) return;
                parentPanel.ChangeMemberList(_selectedOption.ShortName);
                parentPanel.OnPropertyChanged("IsFormulaReady");
            }
        }

        private void OnChangeParentDateRange()
        {
            // Runs only for the frequency box; the ShortName is passed on to the panel's
            // OnFrequencyChange.
            if (parentPanel == null || OPTION_NAME.CompareTo(FrequencySelection.FREQUENCY_NAME) != 0) return;
            if (parentPanel is SecurityDPTS || parentPanel is AccountDPTS)
            {
                SecurityDPTS dpts = parentPanel as SecurityDPTS;
                if (_selectedOption == null || string.IsNullOrEmpty(_selectedOption.ShortName)) return;
                dpts.OnFrequencyChange(_selectedOption.ShortName);
            }
        }

        private void OnChangeReturnTypeRange()
        {
            // Runs only for the return-type box and only when the parent is a SecurityDPTS.
            if (parentPanel == null || OPTION_NAME.CompareTo(ReturnTypeSelection.RETURNTYPE_NAME) != 0) return;
            if (parentPanel is SecurityDPTS)
            {
                SecurityDPTS dpts = parentPanel as SecurityDPTS;
                if (_selectedOption == null || string.IsNullOrEmpty(_selectedOption.ShortName)) return;
                dpts.OnRetTypeChange(_selectedOption.ShortName);
            }
        }

        /// <summary>
        /// Delegate when DPTS source box is changed
        /// </summary>
        private void OnChangeParentDateRangebySource()
        {
            // Runs only for the box named SecurityDPTS.SOURCE_NAME; the ShortName is passed on to
            // OnFrequencyChangebySource.
            if (parentPanel == null || OPTION_NAME.CompareTo(SecurityDPTS.SOURCE_NAME) != 0) return;
            if (parentPanel is SecurityDPTS || parentPanel is AccountDPTS)
            {
                SecurityDPTS dpts = parentPanel as SecurityDPTS;
                if (_selectedOption == null || string.IsNullOrEmpty(_selectedOption.ShortName)) return;
                dpts.OnFrequencyChangebySource(_selectedOption.ShortName);
            }
        }

        /// <summary>
        /// Delegate when PeriodType_RollingReturn source box is changed
        /// </summary>
        private void OnChangeParentRollingReturn()
        {
            // Runs only for the return-period-type box; the ShortName is passed on to
            // OnReturnPeriodTypeChange.
            if (parentPanel == null || OPTION_NAME.CompareTo(SecurityDPTS.RETURN_PEROID_TYPE_NAME) != 0) return;
            if (parentPanel is SecurityDPTS || parentPanel is AccountDPTS)
            {
                SecurityDPTS dpts = parentPanel as SecurityDPTS;
                if (_selectedOption == null || string.IsNullOrEmpty(_selectedOption.ShortName)) return;
                dpts.OnReturnPeriodTypeChange(_selectedOption.ShortName);
            }
        }
        private ListOptionItem _selectedOption;
        /// <summary>
        /// Selected option
        /// </summary>
        public ListOptionItem SelectedOption
        {
            get { return _selectedOption; }
            set
            {
                // Null assignments and reassigning the same item are ignored, so neither the
                // parent handlers nor the notification fire. The handlers run in this fixed order
                // before SelectedOption is announced, so listeners see the parent already updated.
                if (value != null && _selectedOption != value)
                {
                    _selectedOption = value;
                    OnChangeParentMemberList();
                    OnChangeParentRollingReturn();
                    OnChangeParentDateRange();
                    OnChangeParentDateRangebySource();
                    OnChangeReturnTypeRange();
                    OnPropertyChanged("SelectedOption");
                }

            }
        }
        #region DropDownListbox
        /// <summary>
        /// Initialize option base by giving name & short name pair list
        /// </summary>
        /// <param name="names">name list</param>
        /// <param name="shortNames">short name list</param>
        public void initOptionBase(string[] names, string[] shortNames, int defaultIndex = 0)
        {
            List<ListOptionItem> items = new List<ListOptionItem>();
            // Pairs the arrays by position and stops at the shorter one, so surplus entries are
            // dropped; for example, 3 names and 2 short names give 2 items.
            for(int i = 0; i < names.Length && i < shortNames.Length; i++)
            {
                ListOptionItem item = new ListOptionItem();
                item.Name = names[i];
                item.ShortName = shortNames[i];
                items.Add(item);
            }
            // Assigning a new list always raises ListOptions, and the items are new objects, so
            // selecting one always fires the parent handlers.
            ListOptions = items;
            //Set item at default index as selected item
            if(ListOptions.Count > defaultIndex) SelectedOption = ListOptions[defaultIndex];
        }



        /// <summary>
        /// Select the option whose name or short name matches the given value
        /// </summary>
        /// <param name="value"></param>
        public override bool ResetSelectedOption(string value)
        {
            // An empty or null value counts as success and leaves the current selection unchanged.
            if (string.IsNullOrEmpty(value)) return true;
            // Only the input is trimmed; item names are upper-cased but not trimmed, so an item
            // with surrounding spaces never matches.
            value = value.Trim().ToUpper();
            bool found = false;
            // The first item whose Name or ShortName matches wins, and its ShortName is then
            // passed to the parent through the SelectedOption setter.
            for (int i = 0; i < ListOptions.Count; i++)
            {
                ListOptionItem item = ListOptions[i];
                if (item.Name.ToUpper().CompareTo(value) == 0 || item.ShortName.ToUpper().CompareTo(value) == 0)
                {
                    SelectedOption = item;
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Uses the same case-insensitive Name-or-ShortName match as ResetSelectedOption but never
        /// changes the selection; empty input returns false.
        /// </summary>
        public bool ContainOpion(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            value = value.Trim().ToUpper();
            bool found = false;
            for (int i = 0; i < ListOptions.Count; i++)
            {
                ListOptionItem item = ListOptions[i];
                if (item.Name.ToUpper().CompareTo(value) == 0 || item.ShortName.ToUpper().CompareTo(value) == 0)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Base Listbox Re-implementation : by split comma from user providing list
        /// </summary>
        /// <param name="options">user generated options</param>
        public virtual void ResetDropDownItems(string options)
        {
            if (string.IsNullOrEmpty(options)) return;
            // Splits on commas without trimming, so "A, B" yields the short name " B" with a
            // leading space.
            string[] values = options.Split(',');
            if (values.Length == 0) return;
            string[] names = values.Clone() as string[];
            // The reverse lookup maps short names to display names; for "A,B" with a map of {A:
            // Alpha} the items become (Alpha, A) and (B, B), and any value not in the map keeps
            // itself as its display name.
            Dictionary<string, string> items = UIOptions.GetInstance().GetReverseOption(OPTION_NAME);
            if(items != null)
            {
                for(int i = 0; i < values.Length; i++)
                {
                    if (items.ContainsKey(values[i]))
                        names[i] = items[values[i]];
                }
            }
            // Replaces every existing item and selects the first new one, since defaultIndex
            // defaults to 0.
            initOptionBase(names, values);
        }
        #endregion

        /// <summary>
        /// Generate sql-like option formats
        /// </summary>
        public override string generateParameter(bool appendComma = true)
        {
            string format = "{0}={1}";
            // With the comma, an option named Freq whose selected ShortName is M yields "Freq=M,
            // "; without it, "Freq=M".
            if (appendComma) format += ", ";
            return string.Format(format, OPTION_NAME, 
                SelectedOption.ShortName);
        }
    }
}
