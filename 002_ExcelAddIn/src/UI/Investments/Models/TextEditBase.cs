/*
 * Free-text option that turns into a "name=value" parameter.
 */
namespace ExcelAddIn.UI.Investments.Models
{
    public class TextEditBase : OptionBase
    {
        private string _value = "";
        public TextEditBase(string optionName)
        {
            OPTION_NAME = optionName;
        }

        public TextEditBase(string optionName, string defValue)
        {
            OPTION_NAME = optionName;
            _value = defValue;
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Empty or null values add nothing. E.g. OPTION_NAME "Curr" with Value "USD" gives
        /// "Curr=USD, ", or "Curr=USD" without appendComma.
        /// </summary>
        public override string generateParameter(bool appendComma = true)
        {
            if (string.IsNullOrEmpty(Value))
                return "";

            string txt = "{0}={1}";
            if (appendComma)
                txt += ", ";
            return string.Format(txt, OPTION_NAME, Value);
        }

        /// <summary>
        /// A null value keeps the current text, and the method always returns true.
        /// </summary>
        public override bool ResetSelectedOption(string value)
        {
            if (value != null)
                Value = value;
            return true;
        }
    }
}
