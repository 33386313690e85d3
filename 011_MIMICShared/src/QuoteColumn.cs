/*
 * Pairs a column's display name with its value as two settable strings.
 */
#region Using directives

using System.Xml.Serialization;

#endregion

namespace MIMICShared
{
    public class QuoteColumn
    {
        public string ColumnDisplayName { get; set; }
        public string ColumnValue { get; set; }
    }
}
