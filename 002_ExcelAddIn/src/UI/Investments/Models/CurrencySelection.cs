/*
 * Builds the currency dropdown from the shared currency dictionary. It removes the "NA" entry and
 * puts a "BASE" / "Base Currency" entry first when the dictionary has none. Display names are
 * passed to initOptionBase before keys, in the same order as ReturnTypeSelection passes Names and
 * ShortNames.
 */
using MIMICShared;
using ExcelAddIn.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ExcelAddIn.UI.Investments.Models
{
    public class CurrencySelection : ListboxBase
    {
        public static readonly string OPTION_NAME_BASE_CURRENCY = "Base Currency";
        public static readonly string OPTION_SHORT_NAME_BASE_CURRENCY = "BASE";
        public static readonly string OPTION_NAME_NA = "NA";
        public CurrencySelection()
            : base()
        {
            try
            {

                this.OPTION_NAME = "Curr";
                DataChoice dataChoice = DataChoice.GetInstance();
                var currencyOptions = dataChoice.GetDictCurrency();
                if (currencyOptions.ContainsKey(OPTION_NAME_NA))
                    currencyOptions.Remove(OPTION_NAME_NA);

                // Keys and Values of one Dictionary enumerate in matching order, so index i of
                // both lists stays a key/name pair, including after the inserts below.
                var currencyKeys = new List<string>(currencyOptions.Keys);
                var currencyVals = new List<string>(currencyOptions.Values);

                // Inserting at index 0 makes the base-currency choice the first option.
                if (!currencyOptions.ContainsKey(OPTION_SHORT_NAME_BASE_CURRENCY))
                {
                    currencyKeys.Insert(0, OPTION_SHORT_NAME_BASE_CURRENCY);
                    currencyVals.Insert(0, OPTION_NAME_BASE_CURRENCY);
                }

                base.initOptionBase(currencyVals.ToArray(), currencyKeys.ToArray());
            }
            catch (Exception ex)
            {
                // On any failure the error is only logged, so the options stay as the base
                // constructor left them.
                Helper.LogError(string.Format("Failed to get the currency option, error={0}",
                    ex.Message));
            }
        }
    }
}
