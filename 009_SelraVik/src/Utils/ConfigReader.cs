using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Windows.Forms;
namespace SelraVik.Utils
{
    using System;
    using System.Windows.Forms;
    using System.Xml;

    public static class ConfigReader
    {
        /// <summary>
        /// Loads xml document from the specified stream.
        /// </summary>
        /// <param name="str">The <see cref="Stream"/> that contains the XML document to load.</param>
        /// <param name="closeStream">Close the stream passed in after reading it.</param>
        /// <returns>Returns XmlDocument.</returns>
        public static XmlDocument SecureLoadXml(Stream stream, bool closeStream = true)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.SecureLoadXml(stream);
                return doc;
            }
            finally
            {
                if (closeStream && stream != null)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Loads xml document from a string containing xml
        /// </summary>
        /// <param name="inputXml">Input string containing xml</param>
        /// <returns>Returns XmlDocument.</returns>
        public static void SecureLoadXml(this XmlDocument xmlDoc, string content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(@"Value cannot be null.
Parameter name");
            }
            if (content == "")
            {
                throw new XmlException("Root element is missing");
            }
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)))
            {
                xmlDoc.SecureLoadXml(stream);
            }
        }

        /// <summary>
        /// Loads an XmlDocument  from a Stream
        /// This method prevents XML external entity (XXE) injection attacks.
        /// Ideally we would use Monodevelop.Core.Security.SecurityElement.LoadXml() method but it's internal.
        /// If the stream is malformed this will throw an exception - it does not just return an empty XmlDocument
        /// </summary>
        /// <param name="inputXml">Input string containing xml</param>
        /// <returns>Returns XmlDocument.</returns>
        public static void SecureLoadXml(this XmlDocument xmlDoc, Stream xmlStream)
        {
            if (xmlDoc == null || xmlStream == null) return;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(xmlStream, settings))
            {
                xmlDoc.Load(reader);
            }
        }

        /// <summary>
        /// Load any XML configuration file into an XML Document, bypassing the read-access on the stream
        /// </summary>
        /// <param name="configPath">full path to the config file</param>
        /// <param name="readConfiguration">a worker method that configures the xml document via the stream out parameter</param>
        public static void LoadConfigurationXml(string configPath, Action<XmlDocument> readConfiguration)
        {
            LoadConfigurationReadStream(configPath, delegate(Stream stream)
            {
                XmlDocument doc = ConfigReader.SecureLoadXml(stream);
                if (doc.DocumentElement == null)
                {
                    throw new System.IO.FileLoadException("load file", configPath);
                }
                readConfiguration(doc);
            });
        }

        /// <summary>
        /// Load any XML configuration file into an XLinq XDocument, bypassing the read-access on the stream
        /// </summary>
        /// <param name="configPath">full path to the config file</param>
        /// <param name="readConfiguration">a worker method that configures the xml document via the stream out parameter</param>
        public static void LoadConfigurationAsXDocument(string configPath, Action<XDocument> readConfiguration)
        {
            LoadConfigurationReadStream(configPath, delegate(Stream stream)
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    XDocument xDoc = System.Xml.Linq.XDocument.Load(reader);
                    readConfiguration(xDoc);
                }
            });
        }

        /// <summary>
        /// Load any XML configuration file into an XmlReader, bypassing the read-access on the stream
        /// </summary>
        /// <param name="configPath">full path to the config file</param>
        /// <param name="readConfiguration">a worker method that configures the xml document via the stream out parameter</param>
        public static void LoadConfigurationReadXml(string configPath, Action<XmlReader> readConfiguration)
        {
            LoadConfigurationReadStream(configPath, delegate(Stream stream)
            {
                var xrSettings = new XmlReaderSettings();
                //this prevents XXE attack
                using (XmlReader reader = XmlReader.Create(stream, xrSettings))
                {
                    readConfiguration(reader);
                }
            });
        }

        public static void LoadConfigurationReadStream(string configPath, Action<Stream> readConfiguration)
        {
            if (string.IsNullOrWhiteSpace(configPath) || readConfiguration == null) throw new ArgumentNullException();
            if (System.IO.File.Exists(configPath))
            {
                using (FileStream stream = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    readConfiguration(stream);
                }
            }
            else
            {
                throw new System.IO.FileNotFoundException("path not found: " + configPath);
            }
        }
    }
}
