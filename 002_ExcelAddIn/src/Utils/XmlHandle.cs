using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Unity;
using Utilities;
using Utilities.Environmental;
using Helper = MIMICShared.Helper;

namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Base of the XML configuration readers (VelteroConfig, UIOptions, DataIdMappings, the 009
    /// Currency/UnitOfMeasure/JSFormula/NewFeatures configs, …). A subclass sets FileName (and
    /// XmlReadType if it reads the whole document) and calls LoadConfiguionFile from its
    /// constructor. The file is looked up in the "Setting" folder of the data folder, where the
    /// downloaded settings are unpacked, and else in the "Setting" folder of the add-in.
    /// </summary>
    public abstract class XmlHandle
    {
        public const string SettingFolder = "Setting";

        protected XmlHandle()
        {
            XmlReadType = ReadType.XMLReader;
        }

        public string FileName { get; set; }

        public ReadType XmlReadType { get; set; }

        /// <summary>
        /// The config file to read: the data-folder copy when it exists, else the add-in's copy.
        /// </summary>
        public string ConfigFilePath
        {
            get
            {
                var dataPath = Path.Combine(UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv(), SettingFolder, FileName);
                if (File.Exists(dataPath))
                {
                    return dataPath;
                }
                return Path.Combine(SharedUtils.getModuleFileName(), SettingFolder, FileName);
            }
        }

        /// <summary>
        /// Reads the file: as a whole XDocument into ReadasXDoc for ReadType.XDoc and
        /// ReadType.ElementAttributeValue, else element by element into StartElement/EndElement.
        /// A missing or unreadable file is logged and leaves the subclass's data empty.
        /// </summary>
        protected void LoadConfiguionFile()
        {
            string path = null;
            try
            {
                path = ConfigFilePath;
                if (XmlReadType == ReadType.XDoc || XmlReadType == ReadType.ElementAttributeValue)
                {
                    ConfigReader.LoadConfigurationAsXDocument(path, ReadasXDoc);
                }
                else
                {
                    ConfigReader.LoadConfigurationReadXml(path, ReadElements);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Failed to read configuration file {0}: {1}", path ?? FileName, ex.Message));
            }
        }

        private void ReadElements(XmlReader xr)
        {
            while (xr.Read())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    StartElement(xr);
                }
                else if (xr.NodeType == XmlNodeType.EndElement)
                {
                    EndElement(xr);
                }
            }
        }

        /// <summary>
        /// Called at each start tag, with the reader on the element (its attributes readable).
        /// </summary>
        protected virtual void StartElement(XmlReader xr)
        {
        }

        /// <summary>
        /// Called at each end tag (not for empty elements such as &lt;l/&gt;).
        /// </summary>
        protected virtual void EndElement(XmlReader xr)
        {
        }

        protected virtual void ReadasXDoc(XDocument doc)
        {
        }
    }
}
