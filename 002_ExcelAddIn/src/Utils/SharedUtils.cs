/*
 * Small shared helpers. One returns the application base directory, one reads a single attribute
 * of a root child element from an XML string, and one checks whether a string reads as a year
 * followed by a month. The XML and year-month checks log a parse failure and return a neutral
 * result ("" or false) instead of throwing.
 */
#region Using Directives

using System;
using System.Xml.Linq;

using MIMICShared;

#endregion

namespace ExcelAddIn.Utils
{
    public class SharedUtils
    {
        public static string getModuleFileName()
        {
            var mdlName = AppDomain.CurrentDomain.BaseDirectory;
            // Ensures a trailing separator so callers can append a file name directly.
            if (!mdlName.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                mdlName += System.IO.Path.DirectorySeparatorChar;
            }
            return mdlName.ToString();
        }

        public static string getXMLValue(string contenXML, string nodeName, string attrName)
        {
            var res = "";
            try
            {
                // The node is looked up only among the root's direct children. A malformed
                // document, a missing element or a missing attribute all end up in the catch,
                // which yields "".
                res = XDocument.Parse(contenXML).Root.Element(nodeName).Attribute(attrName).Value.Trim();
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured while reading XML file {0}, {1}", contenXML, ex.Message));
            }
            return res;
        }

        public static bool isYearMonth(string message)
        {
            // These Substring calls sit outside the try, so a null input or one shorter than four
            // characters throws to the caller instead of returning false.
            var sYear = message.Substring(0, 4);
            var sMonth = message.Substring(4);

            try
            {
                var year = Int32.Parse(sYear);
                var month = Int32.Parse(sMonth);
                // Accepts years 1001 to 2099 and months 1 to 12. For example "202413" fails on the
                // month. "2024" leaves an empty month string, so Int32.Parse throws, the error is
                // logged and the result is false.
                if (year > 1000 && year < 2100 && month >= 1 && month <= 12)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured while check isYearMonth {0}, {1}", message, ex.Message));
            }
            return false;
        }
    }
}
