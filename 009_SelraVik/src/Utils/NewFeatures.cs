/*
 * Reads a release's version and its per-product lists of new features from an XML file into one
 * shared instance. A "Features" element supplies the version. Each "product" element starts a
 * fresh list keyed by its "i" attribute, and each following "f" element appends its trimmed
 * content to the list of the most recent product.
 */
using MIMICShared;
using System.Collections.Generic;
using System.Xml;

namespace SelraVik.Utils
{
    public class NewFeatures : ExcelAddIn.Utils.XmlHandle
    {
        private static NewFeatures _instance = null;

        private string Version;
        private Dictionary<string, List<string>> ProductNewFeatures = new Dictionary<string, List<string>>();

        /// <summary>
        /// Starts as a list outside the dictionary, so "f" elements read before any "product" are
        /// collected but never returned.
        /// </summary>
        private List<string> featureList = new List<string>();

        private NewFeatures() : base()
        {
            this.FileName = "NewFeatures.xml";
            this.LoadConfiguionFile();

        }

        public static NewFeatures GetInstance()
        {
            if (_instance == null)
            {
                // The first call builds and loads the file; later calls reuse the same instance.
                _instance = new NewFeatures();
            }
            return _instance;
        }

        protected override void EndElement(XmlReader xr)
        {
        }

        protected override void StartElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                case "Features":
                    this.ReadVersion(xr);
                    break;
                case "product":
                    this.ReadProduct(xr);
                    break;
                case "f":
                    this.ReadXMLOption(xr); //nested
                    break;
                default:
                    break;
            }
        }

        public string getVersion()
        {
            return Version;
        }

        private void ReadVersion(XmlReader xr)
        {
            Version = xr.GetAttribute("version");

        }
        private void ReadProduct(XmlReader xr)
        {
            var name = xr.GetAttribute("i");
            featureList = new List<string>();
            // A repeated product name makes Dictionary.Add throw.
            ProductNewFeatures.Add(name, featureList);

        }

        /// <summary>
        /// Returns the stored dictionary itself, not a copy.
        /// </summary>
        public Dictionary<string, List<string>> getProductNewFeatures()
        {
            return ProductNewFeatures;
        }

        private void ReadXMLOption(XmlReader xr)
        {
            var name = xr.GetAttribute("content");
            if (string.IsNullOrWhiteSpace(name))
            {
                // Blank content is kept as an empty-string entry rather than skipped.
                name = string.Empty;
            }
            else
            {
                name = name.Trim();
            }

            featureList.Add(name);
        }
    }
}
