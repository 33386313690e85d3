/*
 * Loads return type settings from ReturnType.xml once, then answers which return types apply to a
 * given universe and frequency pair. GetInstance builds the single parser on first use and reads
 * the file, preferring the copy under the environment path and falling back to the add-in
 * directory. The rTypes section fills returnTypes keyed by upper-case idx. The univs section then
 * links those entries to "UNIV#FREQ" keys, so rTypes must be parsed first. Lookups upper-case and
 * trim their inputs to match those keys.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ExcelAddIn.Utils;
using Unity;
using MIMICShared;
using Utilities;
using Utilities.Environmental;

namespace ExcelAddIn.UI.Investments.Utils
{
    public class ReturnTypeObj
    {
        public string id { get; set; }
        public string val { get; set; }
        public string txt { get; set; }

        public ReturnTypeObj(string id, string val, string txt)
        {
            this.id = id;
            this.val = val;
            this.txt = txt;
        }
    }

    public class ReturnTypeParser
    {
        #region singnleton pattern

        private static ReturnTypeParser _parser = null;
        /// <summary>
        /// Relative path; readConfig joins it to both the environment path and the add-in
        /// directory.
        /// </summary>
        private static readonly string fileName = Path.Combine(XMLSetting.SETTING_FOLDER, "ReturnType.xml");

        /// <summary>
        /// Keyed by upper-case, trimmed idx; a repeated idx replaces the earlier entry.
        /// </summary>
        readonly Dictionary<string, ReturnTypeObj> returnTypes = new Dictionary<string, ReturnTypeObj>();

        /// <summary>
        /// Keys have the form "UNIV#FREQ" in upper case; a list may hold the same object more than
        /// once.
        /// </summary>
        readonly Dictionary<string, List<ReturnTypeObj>> UnivPlusFreqToReturnTypes = new Dictionary<string, List<ReturnTypeObj>>();

        private ReturnTypeParser()
        {

        }

        public static ReturnTypeParser GetInstance()
        {
            // Created lazily without locking; readConfig runs only on the first call that finds no
            // instance.
            if (_parser == null)
            {
                _parser = new ReturnTypeParser();
                _parser.readConfig();
            }

            return _parser;
        }
        #endregion

        public void readConfig()
        {
            string envPath = Path.Combine(UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv(), fileName);
            string addinPath = Path.Combine(ClientAttribution.GetAddInDirectory(), fileName);

            try
            {
                // Only the environment copy is checked for existence; otherwise the add-in copy is
                // loaded directly. Any load or parse error is logged and leaves the dictionaries
                // holding whatever was read before the failure.
                XDocument doc = File.Exists(envPath) ? XDocument.Load(envPath) : XDocument.Load(addinPath);

                parseNodeConfig(doc);
            }
            catch (System.Exception e)
            {
                Helper.LogError(string.Format("Error occured while reading ReturnType configuration file, {0}", e.Message));
            }
        }

        private void parseRTypeNode(XElement element)
        {
            string idx;
            string id;
            string val;
            string txt;

            foreach (XElement ret in element.Elements("r"))
            {
                // All four attributes are required; a missing one throws and ends parsing through
                // the catch in readConfig.
                idx = ret.Attribute("idx").Value.ToUpper().Trim();
                id = ret.Attribute("id").Value.Trim();
                val = ret.Attribute("val").Value.Trim();
                txt = ret.Attribute("txt").Value.Trim();

                ReturnTypeObj r = new ReturnTypeObj(id, val, txt);
                returnTypes[idx] = r;
            }
        }

        /// <summary>
        /// Adds the cross product: univs {"FO","FE"}, freqs {"M"} and ids {"C","X"} put the C entry
        /// under "FO#M" and "FE#M", and skip X if no rTypes entry has that idx.
        /// </summary>
        private void insert(string[] univs, string[] freqs, string[] ids)
        {
            foreach (var univ in univs)
            {
                foreach (var freq in freqs)
                {
                    foreach (var id in ids)
                    {
                        ReturnTypeObj rt;
                        returnTypes.TryGetValue(id, out rt);
                        if (rt != null)
                        {
                            string key = string.Format("{0}#{1}", univ, freq);
                            if (UnivPlusFreqToReturnTypes.ContainsKey(key))
                                UnivPlusFreqToReturnTypes[key].Add(rt);
                            else
                            {
                                List<ReturnTypeObj> returnTypeObjs = new List<ReturnTypeObj>();
                                returnTypeObjs.Add(rt);
                                UnivPlusFreqToReturnTypes[key] = returnTypeObjs;
                            }
                        }
                    }
                }
            }
        }

        private void parseRelationshipNode(XElement element)
        {
            foreach (XElement univ in element.Elements("univ"))
            {
                // Both lists are semicolon-separated and upper-cased before splitting, so "fo;fe"
                // yields "FO" and "FE".
                string[] univs = univ.Attribute("i").Value.ToUpper().Trim().Split(';');

                foreach (XElement obj in univ.Elements("d"))
                {
                    string t = obj.Attribute("t").Value.ToUpper().Trim();
                    string id = obj.Attribute("id").Value.ToUpper().Trim();
                    string[] freqs = t.Split(';');
                    string[] ids = id.Split(';');
                    insert(univs, freqs, ids);
                }
            }
        }

        private void parseNodeConfig(XDocument doc)
        {
            // Order matters: insert looks ids up in returnTypes, so relationships parsed before
            // rTypes would all be dropped.
            XElement RTypeElement = doc.Root.Element("rTypes");
            parseRTypeNode(RTypeElement);

            XElement univElement = doc.Root.Element("univs");
            parseRelationshipNode(univElement);
        }

        public List<ReturnTypeObj> getReturnType(string univ, string freq)
        {
            List<ReturnTypeObj> ret = new List<ReturnTypeObj>();

            if (string.IsNullOrEmpty(univ) || string.IsNullOrEmpty(freq))
                return ret;

            univ = univ.ToUpper().Trim();
            freq = freq.ToUpper().Trim();
            string key = string.Format("{0}#{1}", univ, freq);
            // An unknown pair, like empty input, gives an empty list rather than null.
            if (UnivPlusFreqToReturnTypes.ContainsKey(key))
            {
                ret = UnivPlusFreqToReturnTypes[key];
            }

            // Distinct compares by reference, because ReturnTypeObj does not override equality, so
            // it removes an entry added twice under the same key. The copy also keeps callers from
            // altering the stored list.
            return ret.Distinct().ToList();
        }

        public List<ReturnTypeObj> getNewReturnType()
        {
            // Returns the entries with idx C to G in that order; if any of them is missing from
            // the file, this throws KeyNotFoundException.
            return new List<ReturnTypeObj>() { returnTypes["c".ToUpper()], returnTypes["d".ToUpper()], returnTypes["e".ToUpper()], returnTypes["f".ToUpper()], returnTypes["g".ToUpper()] };
        }
    }
}
