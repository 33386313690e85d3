using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace MIMICShared.Model
{
    /// <summary>
    /// Base of the xsd-generated model classes (relInfo, relCol, relInfoPack, ...): property change
    /// notification and the XML round trip of the entity.
    /// </summary>
    public class EntityBase<T> : INotifyPropertyChanged
    {
        private static XmlSerializer serializer;

        private static XmlSerializer Serializer
        {
            get { return serializer ?? (serializer = new XmlSerializer(typeof(T))); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Serializes this entity to an XML string.
        /// </summary>
        public virtual string Serialize()
        {
            using (StringWriter writer = new StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Reads an entity from an XML string; throws when the XML does not describe one.
        /// </summary>
        public static T Deserialize(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)Serializer.Deserialize(XmlReader.Create(reader));
            }
        }

        /// <summary>
        /// Reads an entity from an XML string. Returns false, with obj left at its default, when
        /// the XML cannot be read.
        /// </summary>
        public static bool Deserialize(string xml, out T obj)
        {
            try
            {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                obj = default(T);
                return false;
            }
        }
    }
}
