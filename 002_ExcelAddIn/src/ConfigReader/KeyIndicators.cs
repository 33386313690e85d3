/*
 * Builds formula strings for menu ids from an XML configuration that is read once, when the
 * class's static fields are initialized. The private instance created at that point loads the
 * file: StartElement stores the root's formula template and records a parameter for each button
 * id. GetFormula then fills the template with a button's parameter and two dates.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ExcelAddIn.DataObject;
using ExcelAddIn.Utils;

namespace ExcelAddIn.ConfigReader
{
    public class KeyIndicators : ExcelAddIn.Utils.XmlHandle
    {
        private KeyIndicators()
        {
            FileName = "KeyIndicators.xml";
            LoadConfiguionFile();
        }
        private static string BaseFormule { get; set; }
        //For XmlHandle
        protected override void EndElement(XmlReader xr)
        {
        }

        protected override void StartElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                case "root":
                    ReadRoot(xr);
                    break;
                case "button":
                    ReadButtonInfo(xr);
                    break;
            }
        }

        private void ReadRoot(XmlReader xr)
        {
            BaseFormule = xr.GetAttribute("formula");
        }

        private void ReadButtonInfo(XmlReader xr)
        {

            KeyIndicatorObj idItem = new KeyIndicatorObj()
            {
                MenuId = xr.GetAttribute("id"),
                Param = xr.GetAttribute("param")
            };
            // Keys are the id attribute as read, so a repeated id keeps the last button's
            // parameter.
            _mapKeyIndicators[idItem.MenuId] = idItem;
        }

        //For KeyIndicators
        private static Dictionary<string, KeyIndicatorObj> _mapKeyIndicators = new Dictionary<string, KeyIndicatorObj>();

        public static string GetFormula(string menuId)
        {
            KeyIndicatorObj koi = null;
            if (_mapKeyIndicators.TryGetValue(menuId, out koi))
            {
                var formula = BaseFormule;
                var param = koi.Param;
                var d1 = new DateTime(1901, 1, 1).ToShortDateString();
                var d2 = DateTime.Now.AddDays(-1).ToShortDateString();
                // Placeholder {0} gets the parameter, {1} a fixed start date and {2} yesterday,
                // both dates in the current culture's short format. An id not in the map gives
                // null.
                return string.Format(formula, param, d1, d2);
            }
            return null;
        }

        /// <summary>
        /// Static field initializers run in declaration order, so the map above already exists when
        /// this constructor loads the file and adds to it.
        /// </summary>
        private static KeyIndicators _instance = new KeyIndicators();
    }
}
