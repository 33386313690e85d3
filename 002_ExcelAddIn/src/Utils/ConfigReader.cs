/*
 * Loads XML configuration from files and strings. File loaders first check that the path exists
 * and, if it does not, log and return without calling back. Otherwise they open the file through
 * LoadConfigurationReadStream, which holds it read-only while the callback runs and disposes it
 * afterwards. The SecureLoadXml overloads parse with an XmlReader whose XmlResolver is null, so no
 * resolver is available to fetch external resources during loading.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MIMICShared;
using Utilities;
using System.Linq;

namespace ExcelAddIn.Utils
{
    public static class ConfigReader
    {
        /// <summary>
        /// Load xmlDocument without resolving external resources.
        /// The stream is released afterwards when closeStream is set.
        /// </summary>
        /// <param name="stream"></param>
        public static XmlDocument SecureLoadXml(Stream stream, bool closeStream = true)
        {
            // The finally block disposes the stream even when parsing throws. With a null stream
            // the extension overload does nothing, so an empty document is returned.
            try
            {
                // Load the stream into the XML
                XmlDocument xmlDoc = new XmlDocument();
                SecureLoadXml(xmlDoc, stream);
                return xmlDoc;
            }
            finally
            {
                if (closeStream && stream != null)
                    stream.Dispose();
            }
        }

        public static void SecureLoadXml(this XmlDocument xmlDoc, string content)
        {
            if (content == null)
            {
                // Null and empty content are rejected before any stream is built; empty text
                // raises XmlException rather than producing an empty document.
                throw new ArgumentNullException("Value cannot be null.\r\nParameter name");
            }

            if (content == "")
            {
                throw new XmlException("Root element is missing");
            }

            // The text is encoded as UTF-8 bytes, and the using block disposes the memory stream
            // after loading.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                xmlDoc.SecureLoadXml(stream);
            }
        }

        /// <summary>
        /// Load XmlDocument
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlStream"></param>
        public static void SecureLoadXml(this XmlDocument xmlDoc, Stream xmlStream)
        {
            // A null document or stream returns silently and leaves the document unchanged.
            if (xmlDoc == null || xmlStream == null)
                return;
            XmlReaderSettings xrs = new XmlReaderSettings();
            xrs.XmlResolver = null;
            using (XmlReader xr = XmlReader.Create(xmlStream, xrs))
            {
                xmlDoc.Load(xr);
            }
        }

        public static void LoadConfigurationXml(string configPath, Action<XmlDocument> readConfiguration)
        {
            if (!File.Exists(configPath))
            {
                Helper.LogError("path not found: " + configPath);
                return;
            }
            LoadConfigurationReadStream(configPath,
                r => {
                    // closeStream disposes the file stream here, and LoadConfigurationReadStream's
                    // using block disposes it again afterwards, which FileStream permits.
                    XmlDocument xDoc = ConfigReader.SecureLoadXml(r, closeStream: true);
                    // A document with no root element is reported as a FileLoadException naming
                    // the path, so readConfiguration only receives documents with a root.
                    if (xDoc.DocumentElement == null)
                    {
                        throw new FileLoadException("load file", configPath);
                    }
                    readConfiguration(xDoc);
                }
            );
        }

        public static void LoadConfigurationAsXDocument(string configPath, Action<XDocument> readConfiguration)
        {
            if (!File.Exists(configPath))
            {
                Helper.LogError("path not found: " + configPath);
                return;
            }
            LoadConfigurationReadStream(configPath, 
                stream =>
                {
                    // Disposing the StreamReader also disposes the file stream; XDocument.Load
                    // reads through it with default settings.
                    using (var sr = new StreamReader(stream))
                    {
                        XDocument xDoc = XDocument.Load(sr);
                        readConfiguration(xDoc);
                    }
                }
            );
        }
        /// <summary>
        /// Loads configuration for xml only using XMLReader
        /// </summary>
        /// <param name="configPath"></param>
        /// <param name="readConfiguration"></param>
        public static void LoadConfigurationReadXml(string configPath, Action<XmlReader> readConfiguration)
        {
            if (!File.Exists(configPath))
            {
                Helper.LogError("path not found: " + configPath);
                return;
            }
            LoadConfigurationReadStream(configPath, r =>
            {
                XmlReaderSettings xrs = new XmlReaderSettings();
                // The reader is disposed when the callback returns, so the callback must finish
                // reading and must not keep the reader.
                using (XmlReader xr = XmlReader.Create(r, xrs))
                {
                    readConfiguration(xr);
                }
            });
        }

        /// <summary>
        /// Reads the configuration from a stream opened on the configPath.
        /// </summary>
        /// <param name="configPath"></param>
        /// <param name="readConfiguration"></param>
        public static void LoadConfigurationReadStream(string configPath, Action<Stream> readConfiguration)
        {
            // A null or empty path or a null callback throws, while a missing file is only logged.
            if (!StringUtil.IsNotNullOrEmpty(configPath) || readConfiguration == null)
            {
                throw new ArgumentNullException();
            }
            if (!File.Exists(configPath))
            {
                Helper.LogError("path not found: " + configPath);
                return;
            }
            // FileShare.Read lets other readers open the file but blocks writers while the
            // callback runs. The stream closes when the callback returns, so reading must finish
            // inside it.
            using (var stream = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                readConfiguration(stream);
            }
        }
    }
    
}
