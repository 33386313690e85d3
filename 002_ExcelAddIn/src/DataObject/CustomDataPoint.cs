/*
 * Describes a user-defined data point by id, name, kind, database level and frequency. It maps its
 * kind onto the shared value-type strings and its frequency onto the IXTEVIKFreq values used
 * elsewhere in the add-in. A static check decides from a name alone whether it refers to a custom
 * database data point, by looking for a marker character at the end of the name.
 */
using System;
using Utilities;

namespace ExcelAddIn.DataObject
{
    public class CustomDataPoint
    {
        public enum CdpType : int
        {
            NoUse = 0,
            FreeText = 1,
            Category = 2,
            CheckBox = 3,
            Numeric = 4,
            Date = 5,
            SecurityId = 6,
            ExtendText = 7,
            Overwrite = 8,
            Historical_Numeric = 9,
            Historical_Price = 10,
            Historical_Return = 11,
            Historical_FreeText = 12,
            MSDirectUser = 13,
            Grouping = 14,
            Scorecard = 15,
            Historical_Composition = 16
        };

        public string Id;
        public string Name;
        /// <summary>
        /// A new instance starts as free text stored at user level; Freq starts at its zero value,
        /// CurrentData.
        /// </summary>
        public CdpType Type = CdpType.FreeText;
        public CdpDbType DbType = CdpDbType.UserLevel;
        public CdpFreq Freq;





        /// <summary>
        /// Marker that IsCustomDBDataPoint looks for in the last character of a name; it is a
        /// mutable static, so changing it changes that check everywhere.
        /// </summary>
        public static string CUSATOM_DATAPOINT_KEY = "*";
        // IXTEVIK 2253 need to distinguish the user-level and firm-level of DB
        public enum CdpDbType : int
        {
            NoUse = 0,
            FirmLevel = 1,
            UserLevel = 2
        }

        public enum CdpFreq : int
        {
            CurrentData = 0,
            Daily = 1,
            Monthly = 2,
            Quarterly = 3,
            Yearly = 4,
        }

        /// <summary>
        /// Daily, Monthly, Quarterly and Yearly map one to one; CurrentData and any value outside
        /// the enum both fall to CURRENT.
        /// </summary>
        public IXTEVIKFreq toIXTEVIKFreq()
        {
            IXTEVIKFreq freq = IXTEVIKFreq.CURRENT;
            switch (Freq)
            {
                case CdpFreq.Daily:
                    freq = IXTEVIKFreq.DAILY;
                    break;
                case CdpFreq.Quarterly:
                    freq = IXTEVIKFreq.QUARTERLY;
                    break;
                case CdpFreq.Yearly:
                    freq = IXTEVIKFreq.YEARLY;
                    break;
                case CdpFreq.Monthly:
                    freq = IXTEVIKFreq.MONTHLY;
                    break;
                default:
                    freq = IXTEVIKFreq.CURRENT;
                    break;
            }
            return freq;
        }

        /// <summary>
        /// The numeric kind and the historical numeric, price and return kinds give NUMBER, Date
        /// gives DATE_NORMAL, and every other kind, including Historical_FreeText and Category,
        /// gives TEXT.
        /// </summary>
        public string toValueType()
        {
            string valueType = TypeUtil.ValueType.TEXT;
            switch (Type)
            {
                case CdpType.Numeric:
                case CdpType.Historical_Numeric:
                case CdpType.Historical_Price:
                case CdpType.Historical_Return:
                    valueType = TypeUtil.ValueType.NUMBER;
                    break;
                case CdpType.Date:
                    valueType = TypeUtil.ValueType.DATE_NORMAL;
                    break;
                default:
                    valueType = TypeUtil.ValueType.TEXT;
                    break;
            }
            return valueType;
        }

        /// <summary>
        /// Only the final character is tested, so "Sales*" is true and "Sal*es" is false; the name
        /// must be non-null and non-empty for Substring to get a valid start index.
        /// </summary>
        public static bool IsCustomDBDataPoint(string name)
        {
            return name.Substring(name.Length - 1).Contains(CUSATOM_DATAPOINT_KEY);
        }
    }
}
