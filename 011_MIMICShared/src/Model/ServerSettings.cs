/*
 * Keeps one process-wide list of server connections, loaded when the singleton is first touched.
 * Loading prefers the encrypted binary store in UserCredentials. When that returns nothing, it
 * reads connections.xml from the environment path, moves the list into the binary store and
 * deletes the XML once that works. Saving writes the binary store and falls back to the XML file
 * only when the binary save reports failure.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace MIMICShared.Model
{
    public class ServerSettings
    {
        const string FILE_NAME = "connections.xml";
        /// <summary>
        /// Built by the static initializer. The constructor logs load errors and does not throw, so
        /// Instance is always available and holds an empty list if loading failed early.
        /// </summary>
        private static ServerSettings instance = new ServerSettings();
        public static ServerSettings Instance { get { return instance; } }
       
        /// <summary>
        /// Field initializers run before the constructor body, so the serializer already exists
        /// when GetFromFile needs it.
        /// </summary>
        XmlSerializer serializer = new XmlSerializer(typeof(mim_connections));
        private ServerSettings()
        {
            serverList = new mim_connections();

            try
            {
                filepath = GetConnFilePathFromEnv();
                GetFromFile();
            }
            catch(Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        mim_connections serverList;

        public mim_connections ServerList
        {
            get { return serverList; }

            set { serverList = value; }
        }
        
        string filepath;

        /// <summary>
        /// Saves the serverList field, so whatever was last assigned through ServerList is what
        /// gets written.
        /// </summary>
        public void SaveToFile()
        {
            if (!SaveToBinFile(serverList))
                SaveToXmlFile();
        }

        private void SaveToXmlFile()
        {
            using (Stream fs = new FileStream(filepath, FileMode.Create))
            {
                using (XmlWriter writer = new XmlTextWriter(fs, System.Text.Encoding.Unicode))
                {
                    serializer.Serialize(writer, serverList);
                }
            }
        }

        private bool SaveToBinFile(mim_connections lst)
        {
            return UserCredentials.SaveCommodityCredentials(lst);
        }

        private void GetFromFile()
        {
            mim_connections obj = UserCredentials.ReadCommodityCredentials();

            // The XML route is taken only when the binary store returned null. An existing binary
            // store wins even if an XML file is still on disk.
            if (obj == null && File.Exists(filepath))
            {
                // read from xml file
                using (var fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                {
                    using (XmlReader reader = XmlReader.Create(fs))
                    {
                        obj = (mim_connections)serializer.Deserialize(reader);
                    }
                }

                //convert file to bin
                if (SaveToBinFile(obj))
                {
                    // The XML is deleted only after the binary copy was written, so a failed
                    // conversion leaves it in place for the next load.
                    File.Delete(filepath);
                }
            }
            else
            {
                // Runs whenever the XML route was skipped, including after a successful binary
                // read, so the folder exists for a later save.
                if(!Directory.Exists(Path.GetDirectoryName(filepath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            }   
            
            if (obj == null)
                obj = new mim_connections();

            serverList = obj;
        }

        public static string GetConnFilePathFromEnv()
        {
            return Path.Combine(Helper.GetPathFromEnv(), FILE_NAME);
        }
    }
    
}
