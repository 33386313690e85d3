/*
 * Builds a lookup of currency conversion options from Data_Choices.xml, loaded once into a single
 * shared instance. As element starts and ends are reported, ReadCombo keeps the combo id only when
 * it is combo_currency_conversion. Option elements inside that combo add their value and text to
 * the dictionary, and the end of a combo clears the id so later options are ignored.
 */
using System.Collections.Generic;

namespace ExcelAddIn.Utils
{
    using System.Xml;

    class DataChoice : XmlHandle
    {
        /// <summary>
        /// Id of the combo being read, or empty outside the currency combo; ReadOption uses it to
        /// decide whether to add an option.
        /// </summary>
        string comboId = "";

        private static DataChoice _instance;

        private Dictionary<string, string> dictCurrency = new Dictionary<string, string>();
        /// <summary>
        /// Loading runs in the constructor, so the dictionary is filled before GetInstance first
        /// returns.
        /// </summary>
        private DataChoice()
        {
            this.FileName = "Data_Choices.xml";
            this.LoadConfiguionFile();
        }

        public static DataChoice GetInstance()
        {
            if (_instance == null)
                _instance = new DataChoice();

            return _instance;
        }

        protected override void StartElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                case "combo":
                    this.ReadCombo(xr);
                    break;
                case "option":
                    this.ReadOption(xr);
                    break;
            }
        }

        protected override void EndElement(XmlReader xr)
        {
            if (xr.Name == "combo")
            {
                comboId = "";
            }
        }

        private void ReadCombo(XmlReader xr)
        {
            comboId = xr.GetAttribute("id");

            if (comboId.CompareTo("combo_currency_conversion") != 0)
                comboId = "";
        }

        private void ReadOption(XmlReader xr)
        {
            if (string.IsNullOrEmpty(comboId)) return;

            var optionValue = xr.GetAttribute("value").Trim();
            var optionText = xr.GetAttribute("text").Trim();
            // Keys are trimmed option values; a repeated value in the currency combo makes Add
            // throw.
            dictCurrency.Add(optionValue, optionText);
        }
        public Dictionary<string, string> GetDictCurrency()
        { 
            // Returns the shared field itself, so a caller's changes are seen by every other
            // caller.
            return dictCurrency;
        }
    }
}
