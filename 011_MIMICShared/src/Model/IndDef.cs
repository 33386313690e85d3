using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace MIMICShared.Model
{
    /// <summary>
    /// Definition of an indicator as asked by functions; compared on its name.
    /// </summary>
    public class IndDef : EntityBase<IndDef>
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string desc { get; set; }
    }

    /// <summary>
    /// The data points of an indicator; compared on its data.
    /// </summary>
    public class IndValue : EntityBase<IndValue>
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlElement]
        public string data { get; set; }
    }
}
