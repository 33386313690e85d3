/*
 * Serializes a list of relation items as a RelInfos root holding one RelInfo element per item.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace MIMICShared.Model
{
    [XmlRoot("RelInfos", Namespace = "", IsNullable = false)]
    public class RelationItemCollection<T> where T : RelationItem
    {
        [XmlElement("RelInfo")]
        public ObservableCollection<T> RelationList { get; set; }

        public RelationItemCollection()
        {
            // Starts empty rather than null.
            RelationList = new ObservableCollection<T>();
        }
    }
}
