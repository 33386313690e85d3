/*
 * Base for option view models. OPTION_NAME labels the option, generateParameter defaults to empty
 * text, and ResetSelectedOption accepts anything and returns true.
 */
using MIMICWPFLib.ViewModel;

namespace ExcelAddIn.UI.Investments.Models
{
    public abstract class OptionBase: ViewModelBase
    {
        public string OPTION_NAME = "";

        public OptionBase()
        {

        }

        public virtual string generateParameter(bool appendComma = true)
        {
            return "";
        }

        public virtual bool ResetSelectedOption(string shortNameOrName)
        {
            return true;
        }
    }
}
