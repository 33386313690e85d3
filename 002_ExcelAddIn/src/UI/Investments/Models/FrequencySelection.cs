/*
 * Frequency drop-down whose choices come from a comma-separated list of short codes.
 * ResetDropDownItems cleans the list and orders known codes by FULL_SHORT_NAME_ORDER. It maps each
 * code to a display name through the reverse table from UIOptions, then passes both arrays to
 * initOptionBase with the first entry selected.
 */
using ExcelAddIn.Utils;
using MIMICWPFLib.ViewModel;
using System;
using System.Collections.Generic;

namespace ExcelAddIn.UI.Investments.Models
{
    public class FrequencySelection : ListboxBase
    {
        public static readonly string FREQUENCY_NAME = "Freq";
        public static readonly string FULL_SHORT_NAME = "A1DWMQSY";
        public static readonly string[] FULL_SHORT_NAME_ORDER = { "A", "1", "D", "W", "M", "Q", "S", "Y" };

        public string[] Names = new string[] { "Daily", "Weekly", "Monthly", "Quarterly", "Semi Annually", "Annually" };
        public string[] ShortNames = new string[] { "D", "W", "M", "Q", "S", "Y" };

        public FrequencySelection()
        {
            OPTION_NAME = FREQUENCY_NAME;
            initOptionBase(Names, ShortNames, 0);
        }

        /// <summary>
        /// Empty input keeps the current items. E.g. "M, D,1" loses its spaces and sorts to 1, D,
        /// M; with isRollingReturn the "1" is dropped first, leaving D, M.
        /// </summary>
        public void ResetDropDownItems(string options, bool isRollingReturn)
        {
            if (string.IsNullOrEmpty(options))
            {
                return;
            }

            options = SplitOutD2DForRollingReturn(options, isRollingReturn);

            string[] optionArray = SortShortNames(options);
            if (optionArray.Length == 0)
            {
                return;
            }

            //set disaply names short names: D, M.... 
            string[] displayNames = optionArray.Clone() as string[];
            Dictionary<string, string> reverse = UIOptions.GetInstance().GetReverseOption(OPTION_NAME);
            if (reverse != null)
            {
                // Codes missing from the reverse table, or every code when the table is null, keep
                // the short code as their display name.
                for (int i = 0; i < optionArray.Length; i++)
                {
                    string option = optionArray[i];
                    if (reverse.ContainsKey(option))
                    {
                        displayNames[i] = reverse[option];
                    }
                }
            }
            initOptionBase(displayNames, optionArray, 0);
        }

        /// <summary>
        /// Remove Daily To Date for Rolling Return
        /// </summary>
        private string SplitOutD2DForRollingReturn(string options, bool isRollingReturn)
        {
            options = options.Replace(" ", "");
            if (isRollingReturn)
            {
                // Removing "1" can leave an empty slot between commas, which collapsing ",,"
                // closes. A leading or trailing comma can remain, but the empty token it yields is
                // found in FULL_SHORT_NAME and so is not appended.
                options = options.Replace("1", "");
                options = options.Replace(",,", ",");
            }

            return options;
        }

        /// <summary>
        /// Known codes are matched as substrings of the whole list, so each appears once and in
        /// canonical order. Tokens not found inside FULL_SHORT_NAME are appended after them in
        /// input order.
        /// </summary>
        private string[] SortShortNames(string options)
        {
            List<string> shortNameList = new List<string>();
            foreach(string shortName in FULL_SHORT_NAME_ORDER)
            {
                if (options.Contains(shortName))
                {
                    shortNameList.Add(shortName);
                }
            }
            foreach (string shortName in options.Split(new char[] { ',' }))
            {
                if (!FULL_SHORT_NAME.Contains(shortName))
                {
                    shortNameList.Add(shortName);
                }
            }
            return shortNameList.ToArray();
        }
    }
}
