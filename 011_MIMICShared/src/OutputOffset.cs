/*
 * Plain data holder for a column offset and a row offset.
 */
#region Using directives

using System.Xml.Serialization;

#endregion

namespace MIMICShared
{
    public class OutputOffset
    {
        public int ColOffset;
        public int RowOffset;
    }
}
