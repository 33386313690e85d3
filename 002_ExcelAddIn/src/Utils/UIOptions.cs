 /*
  * A singleton that reads UIOptions.xml when the class is first used. For each option name it
  * keeps a map from translation key to value and a reverse map from value to key. An opt start
  * element opens fresh temporary maps, each l element adds an entry, and the opt end element
  * commits both maps under the option name. Lookups return copies.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Utilities;

namespace ExcelAddIn.Utils
{
    public class UIOptions : XmlHandle
    {
        private static UIOptions _instance = new UIOptions();

        private string optionName = "";
        private Dictionary<string, Dictionary<string, string>> opts = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> optsReverse = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, string> tmpOpt = new Dictionary<string, string>();
        private Dictionary<string, string> tmpOptReverse = new Dictionary<string, string>();

        private UIOptions()
            : base()
        {
            this.FileName = "UIOptions.xml";
            this.LoadConfiguionFile();
        }

        public static UIOptions GetInstance()
        {
            return _instance;
        }

        protected override void StartElement(XmlReader xr)
        {
            string tag = xr.Name;
            switch (tag)
            {
                case "opt":
                    GetName(xr);
                    break;
                case "l":
                    ReadXMLOption(xr);
                    break;
            }
        }

        protected override void EndElement(XmlReader xr)
        {
            string tag = xr.Name;
            switch (tag)
            {
                case "opt":
                    AddXMLOption();
                    break;
                case "l":
                    break;
            }
        }

        private void GetName(XmlReader xr)
        {
            optionName = xr.GetAttribute("i");
            // Fresh dictionaries for each opt, so maps already committed for earlier options are
            // not written into.
            tmpOpt = new Dictionary<string, string>();
            tmpOptReverse = new Dictionary<string, string>();
        }

        private void ReadXMLOption(XmlReader xr)
        {
            string tansKey = xr.GetAttribute("t");
            string value = xr.GetAttribute("v");
            string sep = "||";
            // Split(char[]) splits on each '|' separately, so "Yes||Y" gives "Yes", "" and "Y".
            // The first and last parts become keys for the same value, and the reverse map points
            // back to the first. A duplicate key or value within one opt makes Add throw.
            if (tansKey.Contains(sep))
            {
                string[] arrTrans = tansKey.Trim().Split(sep.ToCharArray());
                tmpOpt.Add(arrTrans[0], value);
                tmpOpt.Add(arrTrans[arrTrans.Length-1], value);
                tmpOptReverse.Add(value, arrTrans[0]);
                return;
            }
            tmpOpt.Add(tansKey, value);
            tmpOptReverse.Add(value, tansKey);
        }

        private void AddXMLOption()
        {
            // An opt with no name or no l entries is dropped, and a repeated option name makes Add
            // throw.
            if (StringUtil.IsNotNullOrEmpty(optionName) && tmpOpt.Count > 0)
            {
                opts.Add(optionName, tmpOpt);
                optsReverse.Add(optionName, tmpOptReverse);
            }
        }

        public Dictionary<string, string> GetOption(string optionName)
        {
            if (opts.ContainsKey(optionName))
            {
                // A copy, so callers can edit the result without changing the cached option; null
                // when the name is unknown.
                return new Dictionary<string, string>(opts[optionName]);
            }
            return null;
        }

        public Dictionary<string, string> GetReverseOption(string optionName)
        {
            if (optsReverse.ContainsKey(optionName))
            {
                return new Dictionary<string, string>(optsReverse[optionName]);
            }
            return null;
        }
    }
}
