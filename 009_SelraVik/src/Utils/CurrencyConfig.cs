/*
 * Reads Currency.xml once per instance into a dictionary of currency entries and exposes them
 * through one shared instance. The XmlHandle base class reads the file and calls StartElement for
 * elements: a Currency element clears everything read so far, and each l element adds an entry
 * keyed by its trimmed, upper-cased i attribute. GetAllCurrency returns the non-blank names;
 * NeedConversion is a static comparison of two currency codes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using SelraVik.Models;
namespace SelraVik.Utils
{
    public class CurrencyConfig : ExcelAddIn.Utils.XmlHandle
    {
        private static CurrencyConfig _instance = null;
        private Dictionary<string, CurrencyObj> opts = new Dictionary<string, CurrencyObj>();

        private CurrencyConfig()
        {
            FileName = "Currency.xml";
            LoadConfiguionFile();
        }

        /// <summary>
        /// The instance is created, and the file read, on the first call; later calls return the
        /// same instance.
        /// </summary>
        public static CurrencyConfig GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CurrencyConfig();
            }
            return _instance;
        }
        protected override void StartElement(XmlReader xr)
        {
            var name = xr.Name;

            switch (name)
            {
                // Clearing here means entries read before a Currency element are dropped.
                case "Currency":
                    ResetResults();
                    break;
                case "l":
                    ReadXMLOption(xr);
                    break;
            }
        }

        protected override void EndElement(XmlReader xr)
        {
        }

        private void ResetResults()
        {
            opts.Clear();
        }

        private void ReadXMLOption(XmlReader xr)
        {
            // i = Name
            var name = xr.GetAttribute("i");
            // A missing or blank i attribute gives the key "", so a second such entry is a
            // duplicate.
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "";
            }
            else
            {
                name = name.Trim().ToUpper();
            }
            // description

            var description = xr.GetAttribute("desc");
            if (string.IsNullOrWhiteSpace(description))
            {
                description = "";
            }
            else
            {
                description = description.Trim();
            }
            CurrencyObj currency = new CurrencyObj()
                                       {Name = name, Description = description};

            // Dictionary.Add throws on a duplicate key, for example two l elements with i="usd"
            // and i=" USD", which both become "USD".
            opts.Add(name, currency);
        }

        /// <summary>
        /// Gets all currency list saved in currency.xml
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllCurrency()
        {
            List<string> currencyList = new List<string>();
            foreach (KeyValuePair<string, CurrencyObj> pair in opts)
            {
                // Entries with blank names are left out, so the list can be shorter than the
                // dictionary.
                if (pair.Value != null && !string.IsNullOrWhiteSpace(pair.Value.Name))
                {
                    currencyList.Add(pair.Value.Name.ToUpper());
                }
            }
            return currencyList;
        }

        /// <summary>
        /// Compares whether meta data currency and quote currency
        /// are same or not
        /// </summary>
        /// <param name="metaData"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool NeedConversion(string metaData, string data)
        {
            // Blank input on either side means no conversion.
            if (string.IsNullOrWhiteSpace(metaData) || string.IsNullOrWhiteSpace(data))
            {
                return false;
            }
            metaData = metaData.Trim();
            data = data.Trim();
            // Trimmed and compared ignoring case: " usd" and "USD" match, so false; "USD" and
            // "EUR" give true.
            return !metaData.Equals(data, StringComparison.CurrentCultureIgnoreCase);
        }

    }
}
