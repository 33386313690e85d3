/*
 * Models one relation entry stored as a relation XML element, with its name, path and description
 * held as attributes. The constructors and property setters fill the same three fields. The
 * getters derive display values from those fields: ToString returns the relation name, Description
 * falls back to that name, and FullPath joins the path and the name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace MIMICShared.Model
{
    /// <summary>
    /// This is the XML Element in the relation file which refers to a
    /// given (relation Path) specific relation item.
    /// </summary>
    [XmlRoot("relation", Namespace = "", IsNullable = false)]
    public partial class RelationItem : ModelBase, IEquatable<RelationItem>
    {
        #region private variables
        private string description;
        private string relation;
        private string path;
        #endregion
 
        public RelationItem()
        {
            
        }

        public RelationItem(string relation, string desc)
        {
            this.relation = relation;
            description = desc;
        }

        public RelationItem(string relation, string desc,string path)
        {
            this.relation = relation;
            description = desc;
            this.path = path;
        }

        public override string ToString()
        {
            return relation;
        }

        #region public properties
        [XmlAttribute("name")]
        public string Relation
        {
            get { return relation; }
            set { relation = value; }
        }

        [XmlAttribute("path")]
        public string Path
        {
            get { return path;}
            set { path = value; }
        }

       [XmlAttribute("desc")]
        public string Description
        {
            get
            {
                // A null or empty description, or one containing a <plist> fragment, is replaced
                // by the relation name on read; the stored field keeps its value.
                if (string.IsNullOrEmpty(description) || description.Contains("<plist>"))
                { return Relation; }
                else
                {return description;}
            }
            set { description = value; }
        }

        /// <summary>
        /// Kept out of serialization because it is rebuilt from Path and Relation on each read.
        /// </summary>
        [XmlIgnore]
        public string FullPath
        {
            get
            {
                StringBuilder fpath = new StringBuilder();
                // Joins with a colon, so Path "db" and Relation "orders" give "db:orders"; a null
                // Path formats as empty and gives ":orders".
                fpath.AppendFormat("{0}:{1}", Path, Relation);
                return fpath.ToString();
            }
        }
        #endregion

    }

}
