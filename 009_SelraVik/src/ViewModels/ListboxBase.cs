/*
 * Shared view model for option dropdowns: it holds a list of shown-name/short-name pairs and a
 * selected item. Lists come from UIOptions by option name at construction, or are rebuilt later
 * with initOptionBase. Selecting through SelectedOption calls the overridable
 * OnChangeRecallParentFunction, which subclasses use to notify their parent panel. The parent is
 * stored last in the constructor, so the default pick made while building the initial list reaches
 * subclasses with parentPanel still null; ResetSelectedOption can also select silently, bypassing
 * the callback.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using SelraVik.Utils;
using ExcelAddIn.Utils;

namespace SelraVik.ViewModels
{
    /// <summary>
    /// Pairs a shown name with the short name that code stores and compares; ToString returns the
    /// shown name for display.
    /// </summary>
    public class ListOptionItem
    {
        public string Name { get; set; }
        public string ShortName { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ListboxBase : ViewModelBase
    {
        /// <summary>
        /// Set only by the constructor and null until its last step; subclasses check its type
        /// before calling back.
        /// </summary>
        protected ViewModelBase parentPanel;
        private IList<ListOptionItem> _listOptions;
        public IList<ListOptionItem> ListOptions
        {
            get
            {
                return _listOptions;
            }
            set
            {
                if (_listOptions != value)
                {
                    _listOptions = value;
                    RaisePropertyChanged("ListOptions");
                }
            }
        }
        /// <summary>
        /// Key used for the UIOptions lookup in the constructor and for the reverse mapping in
        /// ResetDropDownItems.
        /// </summary>
        public string OPTION_NAME = "";

        public ListboxBase(){}
        public ListboxBase(string optionName, int defaultIndex = 0, DevExpress.Mvvm.ViewModelBase parent=null)
        {
            Init();

            OPTION_NAME = optionName;
            var temp = UIOptions.GetInstance().GetOption(optionName);
            if (temp != null)
            {
                // UIOptions keys become the shown names and its values become the short names.
                List<string> optionShortNames = new List<string>(temp.Values);
                List<string> optionNames = new List<string>(temp.Keys);
                initOptionBase(optionNames.ToArray(), optionShortNames.ToArray(), defaultIndex);
            }

            parentPanel = parent;
        }

        private void Init()
        {
            ListOptions = new List<ListOptionItem>();
        }

        private ListOptionItem _selectedOption;
        public ListOptionItem SelectedOption
        {
            get
            {
                return _selectedOption;
            }
            set
            {
                // Null is ignored, so a selection cannot be cleared. The comparison is by
                // reference, and initOptionBase always creates new items, so selecting from a
                // rebuilt list always fires the callback. The parent is notified before bindings
                // are.
                if (value != null && _selectedOption != value)
                {                    
                    _selectedOption = value;
                    
                    OnChangeRecallParentFunction(value);

                    RaisePropertyChanged("SelectedOption");
                }
            }
        }

        // by the options like "POINTS_TO_USE", "TIMEZONE", "CURVE_TIME_PERIOD", name could be converted to shortname,
        //this function is initialize from lables
        public void initOptionBase(string[] names, string[] shortNames,int defaultIndex = 0)
        {
            List<ListOptionItem> listOptions = new List<ListOptionItem>();
            // Pairs items by index up to the shorter array; for example, three names and two short
            // names give two items.
            for (int i = 0; i < names.Length && i < shortNames.Length; i++)
            {
                ListOptionItem option = new ListOptionItem();
                option.Name = names[i];
                option.ShortName = shortNames[i];
                listOptions.Add(option);
            }
            ListOptions = listOptions;            

            // If defaultIndex is past the end, including on an empty list, SelectedOption keeps
            // its previous item, which is no longer in ListOptions.
            if (ListOptions.Count > defaultIndex)
            {
                SelectedOption = (ListOptions[defaultIndex]);
            }
        }

        public bool ResetSelectedOption(string value, bool triggerOnChangeCall = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            // Only the input is trimmed. Names and short names are compared upper-cased, the first
            // match wins, and the result is false when nothing matches. Empty input counts as
            // success and changes nothing.
            value = value.Trim().ToUpper();
            bool rc = false;
            for (int i = 0; i < ListOptions.Count; i++)
            {
                var option = ListOptions[i];
                if (option.Name.ToUpper().CompareTo(value) == 0 || option.ShortName.ToUpper().CompareTo(value) == 0)
                {
                    if (triggerOnChangeCall)
                    {
                        SelectedOption = option;
                    }
                    else
                    {
                        //I think this is the only place we set _selectedOption directly, all other place call SelectedOption to set value.
                        //when we need set the value without trigger any on change event, we use this.
                        _selectedOption = option;
                    }
                    rc = true;
                    break;
                }
            }

            return rc;
        }

        public bool ContainOpion(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Same matching as ResetSelectedOption, but nothing is selected; empty input returns
            // false.
            value = value.Trim().ToUpper();
            bool rc = false;
            for (int i = 0; i < ListOptions.Count; i++)
            {
                var option = ListOptions[i];
                if (option.Name.ToUpper().CompareTo(value) == 0 || option.ShortName.ToUpper().CompareTo(value) == 0)
                {
                    rc = true;
                    break;
                }
            }

            return rc;
        }

        public virtual void ResetDropDownItems(string options)
        {
            if (string.IsNullOrEmpty(options))
            {
                return;
            }
            // Items are split on commas without trimming. Each short name is shown under its
            // reverse-mapped name when UIOptions has one, otherwise under itself. For example,
            // "a,b" with only a mapped gives names [mapped a, b] and short names [a, b].
            var optionArray = options.Split(new[] {','});
            if (optionArray.Length == 0)
            {
                return;
            }

            string[] optionNames = optionArray.Clone() as string[];
            var reverseOpt = UIOptions.GetInstance().GetReverseOption(OPTION_NAME);
            if (reverseOpt != null)
            {
                for (int i = 0; i < optionArray.Length; i++)
                {
                    if (reverseOpt.ContainsKey(optionArray[i]))
                    {
                        optionNames[i] = reverseOpt[optionArray[i]];
                    }
                }
            }
            initOptionBase(optionNames, optionArray);
        }

        public string GetSelectedOptionValue()
        {
            // Returns "" both when nothing is selected and when the short name is blank.
            if (SelectedOption == null)
            {
                return "";
            }
            if (string.IsNullOrWhiteSpace(SelectedOption.ShortName))
            {
                return "";
            }
            return SelectedOption.ShortName;
        }
        public bool CheckOptionSelected(string value)
        {
            var selectedOption = GetSelectedOptionValue();
            // Case-insensitive comparison against the selected short name.
            return string.Compare(selectedOption, value, true) == 0;

        }

        /// <summary>
        /// No-op by default; subclasses forward selections to their parent here.
        /// </summary>
        public virtual void OnChangeRecallParentFunction(ListOptionItem value) { }
    }
}
