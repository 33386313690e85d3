/*
 * Holds the parts of a rel reference as bindable properties: a time unit, a column name and an
 * optional currency/unit pair. It converts between these and text. ReadFromString strips a leading
 * time unit found in relInfo.allTimeUnits, splits the rest on spaces, parses an optional
 * "(cur/uom)" token and lets RelInfoService fix the column name's case. ToString writes the same
 * shape back and leaves the time unit out when it matches the default one.
 */
using MIMICShared.Services;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace MIMICShared.Model
{
    /// <summary>
    /// Describes a rel={[timeUnit] {rel}{[cur]/{uom}}}
    /// </summary>
    public class RelParams : ModelBase
    {
        /// <summary>
        /// Rel name
        /// </summary>
        private string columnName;
        /// <summary>
        /// Changing the column also raises change events for TimeUnit, Currency and BaseUnit, even
        /// though their values stay the same, so views bound to them refresh together.
        /// </summary>
        public string ColumnName
        {
            get { return columnName; }
            set
            {
                if (columnName != value)
                {
                    columnName = value; OnPropertyChanged("ColumnName");
                    OnPropertyChanged("TimeUnit");
                    OnPropertyChanged("Currency");
                    OnPropertyChanged("BaseUnit");
                }
            }
        }

        private string timeUnit = "Daily";

        public string TimeUnit
        {
            get
            {
                return timeUnit;
            }
            set
            {
                if (timeUnit != value)
                {
                    timeUnit = value;
                    OnPropertyChanged("TimeUnit");
                }
            }
        }

        private string currency;

        public string Currency
        {
            get { return currency; }
            set
            {
                if (currency != value)
                {
                    currency = value; OnPropertyChanged("Currency");
                }
            }
        }

        private string baseUnit;

        public string BaseUnit
        {
            get { return baseUnit; }
            set
            {
                if (baseUnit != value)
                {
                    baseUnit = value; OnPropertyChanged("BaseUnit");
                }
            }
        }
        public RelParams()
        {
        }
        
        /// <summary>
        /// Copy constructor 
        /// </summary>
        /// <param name="relParams"></param>
        public RelParams(RelParams relParams)
        {
            // Each value goes through its setter, so every copied value that differs raises its
            // change event.
            BaseUnit = relParams.BaseUnit;
            ColumnName = relParams.ColumnName;
            Currency = relParams.Currency;
            TimeUnit = relParams.TimeUnit;
        }

        /// <summary>
        /// Example: if allTimeUnits holds "Weekly", then "weekly Brent (USD/t)" matches
        /// case-insensitively and TimeUnit becomes "Weekly". The remaining " Brent (USD/t)" splits
        /// into two items, giving ColumnName "Brent", Currency "USD" and BaseUnit "t". Properties
        /// not present in the text keep their earlier values.
        /// </summary>
        public void ReadFromString(string serializedString)
        {
            foreach (string timeUnit in relInfo.allTimeUnits)
            {
                if (serializedString.ToLower().StartsWith(timeUnit.ToLower() + " "))
                {
                    // When the text contains "EOM" (case-sensitive), a matching unit without "eom"
                    // in its name is passed over and the loop keeps looking.
                    if (serializedString.Contains("EOM")== false || timeUnit.ToLower().Contains("eom"))
                    {
                        TimeUnit = timeUnit;
                        // Removing by the unit's length cuts exactly the matched prefix, because
                        // the match ignored only case. The space left at the front is dropped by
                        // RemoveEmptyEntries below.
                        serializedString = serializedString.Remove(0, timeUnit.Length);
                        break;
                    }
                }
            }

            string[] items = serializedString.Split(new[] { ' ' },StringSplitOptions.RemoveEmptyEntries);
            if (items == null)
            {
                throw new ArgumentException("RelParams: String passed is invalid :{0}", serializedString);
            }
            // A column name that contains a space, or an empty remainder after the time unit,
            // gives a count other than 1 or 2 and throws.
            switch (items.Length)
            {
                case 1:
                    ColumnName = items[0];
                    break;
                case 2:
                    {
                        ColumnName = items[0];
                        ReadUOMFromString(items[1]);
                    }
                    break;
                default:
                    throw new ArgumentException("RelParams: Invalid params");
            }

            // Runs after both cases, so the stored name takes whatever casing RelInfoService
            // returns.
            ColumnName = RelInfoService.GetCaseProperColumnName(ColumnName);
        }

        private void ReadUOMFromString(string input)
        {
            // Both groups are greedy: "(USD/t)" gives "USD" and "t", while "(a/b/c)" gives "a/b"
            // and "c". Text without parentheses or a slash throws.
            Regex expr = new Regex(@"\((.*)/(.*)\)");
            Match m = expr.Match(input.Trim());
            if (m.Success && m.Groups.Count == 3)
            {
                Currency = m.Groups[1].Value;
                BaseUnit = m.Groups[2].Value;
            }
            else
                throw new ArgumentException("RelParams: UOM is wrong");

        }
        /// <summary>
        /// Compares case-insensitively under the current culture, so "daily" and "Daily" count as
        /// equal. A null TimeUnit compares unequal to any non-null default.
        /// </summary>
        public bool IsDefaultTimeUnit
        {
            get => String.Compare(TimeUnit, RelInfoComplete.Default_TimeUnit, StringComparison.CurrentCultureIgnoreCase) == 0;
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (IsDefaultTimeUnit)
            {
                sb.AppendFormat(@"{0}", ColumnName);
            }
            else
            {
                sb.AppendFormat(@"{0} {1}", TimeUnit, ColumnName);
            }
            // Example: default time unit, ColumnName "Brent", Currency "USD" and BaseUnit null
            // give "Brent (USD/)". When both are empty the bracket is omitted.
            if ((Currency != null && Currency.Length > 0) || (BaseUnit != null && BaseUnit.Length > 0))
            {
                sb.AppendFormat(@" ({0}/{1})", Currency, BaseUnit);
            }
            return sb.ToString();
        }
    }
}
