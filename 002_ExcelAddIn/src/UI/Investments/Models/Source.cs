/*
 * Source drop-down filled from a "names|shortNames|frequencies" string holding three
 * comma-separated lists of equal length. Each short name's frequency is kept in a static table
 * shared by all instances, so GetFrequency works without an instance.
 */
using ExcelAddIn.Utils;
using MIMICWPFLib.ViewModel;
using System;
using System.Collections.Generic;

namespace ExcelAddIn.UI.Investments.Models
{
    public class Source : ListboxBase
    {
        private static string MONTHLY_RETURN_ID = "HP010";
        private static Dictionary<string, string> SourceFrequencies = new Dictionary<string, string>();

        public Source(String optionName, int defaultIndex = 0) : base(optionName, defaultIndex, null)
        {
        }

        /// <summary>
        /// Input with fewer than three '|' parts, or with lists of different lengths, is ignored
        /// and the current items stay. E.g. "A,B|x1,x2|m,d" records X1 as M and X2 as D, then
        /// preselects the MONTHLY_RETURN_ID entry.
        /// </summary>
        public override void ResetDropDownItems(string options)
        {
            if (string.IsNullOrEmpty(options))
            {
                return;
            }
            string[] optionArray = options.Split(new char[] { '|' });
            if (optionArray.Length < 3)
            {
                return;
            }

            string[] names = optionArray[0].Split(new char[] { ',' });
            string[] shortNames = optionArray[1].Split(new char[] { ',' });
            string[] frequencies = optionArray[2].Split(new char[] { ',' });
            if (names.Length != shortNames.Length || names.Length != frequencies.Length || names.Length == 0)
            {
                return;
            }

            UpdateSourceFrequencies(shortNames, frequencies);
            initOptionBase(shortNames, names, 0);

            ResetSelectedOption(MONTHLY_RETURN_ID);
        }

        /// <summary>
        /// Keys and values are trimmed and upper-cased. A repeated short name keeps the last
        /// frequency, and entries from earlier calls stay.
        /// </summary>
        private void UpdateSourceFrequencies(string[] shortNames, string[] freqs)
        {
            for (int i = 0; i < shortNames.Length; i++)
            {
                string shortName = shortNames[i].Trim().ToUpper();
                string frequency = freqs[i].Trim().ToUpper();
                SourceFrequencies[shortName] = frequency;
            }
        }

        /// <summary>
        /// Normalises the lookup the same way; an unknown short name is returned itself, trimmed
        /// and upper-cased.
        /// </summary>
        public static string GetFrequency(string shortName)
        {
            shortName = shortName.Trim().ToUpper();
            if (SourceFrequencies.ContainsKey(shortName))
            {
                return SourceFrequencies[shortName];
            }
            return shortName;
        }
    }
}
