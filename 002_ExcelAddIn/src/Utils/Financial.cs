/*
 * Loads Financial.xml once into a singleton and groups financial statement items by universe and
 * combination. Each item is also added to the ExcelDatapoints short-name, full-name and ID lookups
 * of the same universe. A univ element sets the current universe and fetches those shared lookups,
 * and a comb element opens an empty list keyed by universe and combination. Each f element inside
 * a comb becomes a series ExcelDataPointObj, appended to that list and to the three lookups. End
 * elements clear the current universe or combination, so items outside a comb are ignored.
 */
using ExcelAddIn.DataObject;
using System.Collections.Generic;
using System.Xml;
using Utilities;

namespace ExcelAddIn.Utils
{
    public class Financial : XmlHandle
    {
        /// <summary>
        /// Created lazily by GetInstance, whose first call reads the whole file.
        /// </summary>
        static private Financial _instance;

        /// <summary>
        /// Parsing context; each value is cleared when its element ends.
        /// </summary>
        private string univId = "";
        private string comboId = "";

        /// <summary>
        /// Upper-case key "UNIV|COMB" → items of that combination.
        /// </summary>
        private Dictionary<string, List<ExcelDataPointObj>> Financials = new Dictionary<string, List<ExcelDataPointObj>>();

        /// <summary>
        /// Replaced in ReadUni by the ExcelDatapoints dictionaries for the current universe, so
        /// these initial empty dictionaries never receive items.
        /// </summary>
        private Dictionary<string, List<ExcelDataPointObj>> SNToID = new Dictionary<string, List<ExcelDataPointObj>>();

        private Dictionary<string, List<ExcelDataPointObj>> FNToSN = new Dictionary<string, List<ExcelDataPointObj>>();

        private Dictionary<string, List<ExcelDataPointObj>> IDToFN = new Dictionary<string, List<ExcelDataPointObj>>();

        private Financial()
        {
            FileName = "Financial.xml";
            LoadConfiguionFile();
        }

        public static Financial GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Financial();
            }
            return _instance;
        }

        protected override void StartElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                case "univ":
                    ReadUni(xr);
                    break;

                case "comb":
                    ReadComb(xr);
                    break;

                case "f":
                    ReadF(xr);
                    break;

                default:
                    break;
            }
        }

        protected override void EndElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                case "univ":
                    univId = "";
                    break;

                case "comb":
                    comboId = "";
                    break;

                default:
                    break;
            }
        }

        private void ReadUni(XmlReader xr)
        {
            univId = xr.GetAttribute("n");

            // ExcelDatapoints.GetInstance may load its own catalogue first. The getters create the
            // universe entry if it is missing, so financial items end up in the dictionaries that
            // searches use.
            SNToID = ExcelDatapoints.GetInstance().GetSNToDPs(univId);
            FNToSN = ExcelDatapoints.GetInstance().GetFNToDPs(univId);
            IDToFN = ExcelDatapoints.GetInstance().GetIDToDPs(univId);
        }

        private void ReadComb(XmlReader xr)
        {
            comboId = xr.GetAttribute("id");

            // Only a comb with both a universe and an id gets a list. Add throws ArgumentException
            // for a repeated universe/id pair, and nothing here catches it.
            if (StringUtil.IsNotNullOrEmpty(univId) && StringUtil.IsNotNullOrEmpty(comboId))
            {
                var key = GenerateKey(univId, comboId);
                var lst = new List<ExcelDataPointObj>();
                Financials.Add(key, lst);
            }
        }

        private void ReadF(XmlReader xr)
        {
            // A null result means the f is not inside a registered comb. For example, after a univ
            // closes the key is "|", which ReadComb never adds.
            var fs = GetFinancialList(univId, comboId);
            if (fs == null)
            {
                return;
            }

            var tsType = xr.GetAttribute("tstype");  //目标类型
            if (string.IsNullOrEmpty(tsType))
            {
                return;
            }

            // For example, tstype " eps " becomes the ID TS_EPS.
            tsType = "TS_" + tsType.Trim().ToUpper();

            var edpObj = new ExcelDataPointObj();

            edpObj.financial = true;

            edpObj.ID = tsType;
            edpObj.ShortName = xr.GetAttribute("sn");
            edpObj.FullName = xr.GetAttribute("name");
            edpObj.Series = DPType.SERIES;

            edpObj.Visible = true;
            if (StringUtil.IsNotNullOrEmpty(xr.GetAttribute("vis")))
            {
                edpObj.Visible = xr.GetAttribute("vis").CompareTo("0") != 0;
            }

            edpObj.ValueType =  TypeUtil.ValueType.TEXT;
            var vtype = xr.GetAttribute("vtype");
            if (!string.IsNullOrEmpty(vtype))
            {
                edpObj.ValueType = vtype;
            }


            var fsInt = 1;
            // When parsing fails, TryParse sets fsInt to 0 and FsId is left unset.
            if (int.TryParse(xr.GetAttribute("fsid"), out fsInt))
            {
                edpObj.FsId = fsInt;
            }

            var splitflag = xr.GetAttribute("splitadjusted");
            edpObj.splitAdjusted = StringUtil.IsNotNullOrEmpty(splitflag) && splitflag.CompareTo("1") == 0;

            // The item joins the list before the lookups, so a missing sn or name makes ToUpper in
            // GenerateDict throw after the item is already listed.
            fs.Add(edpObj);

            GenerateDict(edpObj, edpObj.ShortName, SNToID);

            GenerateDict(edpObj, edpObj.FullName, FNToSN);

            GenerateDict(edpObj, edpObj.ID, IDToFN);
        }

        /// <summary>
        /// Get-or-create by upper-cased key, then append, so repeated keys accumulate items.
        /// </summary>
        private void GenerateDict(ExcelDataPointObj obj, string key, Dictionary<string, List<ExcelDataPointObj>> dict)
        {
            key = key.ToUpper();
            List<ExcelDataPointObj> lst = new List<ExcelDataPointObj>();
            if (dict.ContainsKey(key))
            {
                lst = dict[key];
            }
            else
            {
                dict.Add(key, lst);
            }

            lst.Add(obj);
        }

        private string GenerateKey(string univ, string comb)
        {
            return string.Format("{0}|{1}", univ.ToUpper(), comb.ToUpper());
        }

        /// <summary>
        /// Returns the live list, or null when that universe and combination pair was never opened.
        /// </summary>
        public List<ExcelDataPointObj> GetFinancialList(string univ, string comb)
        {
            List<ExcelDataPointObj> fs = null;
            string key = GenerateKey(univ, comb);
            if (Financials.ContainsKey(key))
            {
                fs = Financials[key];
            }
            return fs;
        }
    }
}
