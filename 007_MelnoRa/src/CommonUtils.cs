using System.Globalization;
using System.Xml;
using Utilities;

namespace MelnoRa
{
    public static class CommonUtils
    {
        /// <summary>
        /// The integer text of an XML node, or the default when the node is missing or holds no
        /// integer.
        /// </summary>
        public static int GetIntValue(XmlNode node, int defaultValue)
        {
            int value;
            if (node != null && int.TryParse(node.InnerText.Trim(), NumberStyles.Integer, AddinConstants.MIMIC_FORMATPROVIDER, out value))
            {
                return value;
            }
            return defaultValue;
        }
    }
}
