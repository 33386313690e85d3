using System;
using Utilities;

namespace MIMICShared.Model
{
    /// <summary>
    /// Relation path object asked by functions.
    /// </summary>
    public partial class RelationItem
    {
        /// <summary>
        /// Gets or sets the ObjectDefinition
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public relInfo relObj { get; set; }

        /// <summary>
        /// Gets or sets the DataPack
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public relInfoPack relInfoPack { get; set; }

        /// <summary>
        /// Gets or sets the ObjectDefinition
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IndDef indDef { get; set; }

        /// <summary>
        /// Gets or sets the DataPoints
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IndValue indvalue { get; set; }

        #region object specific, not Retrieved from Direct

        /// <summary>
        /// Gets or sets the relType.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelType relType { get; set; }

        /// <summary>
        /// Gets or sets the OutputOffRow
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int OutputOffRow { get; set; }

        /// <summary>
        /// Gets or sets the OutputOffCol
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int OutputOffCol { get; set; }

        #endregion

        /// <summary>
        /// Check if two MIM representations are equal.
        /// </summary>
        /// <param name="otherRelationItem">Relation Item</param>
        /// <returns>true if equal, false otherwise.</returns>
        public bool Equals(RelationItem otherRelationItem)
        {
            if (otherRelationItem == null)
            {
                return false;
            }

            // Items are equal only when each of indvalue and indDef is null on both sides or set
            // on both sides.
            if (indvalue == null && otherRelationItem.indvalue != null)
            {
                return false;
            }

            if (indDef == null && otherRelationItem.indDef != null)
            {
                return false;
            }

            if (indvalue != null && otherRelationItem.indvalue == null)
            {
                return false;
            }

            if (indDef != null && otherRelationItem.indDef == null)
            {
                return false;
            }

            // indvalue decides first; when both are set, indDef is never compared.
            if (indvalue != null && otherRelationItem.indvalue != null)
                return (indvalue.data.Equals(otherRelationItem.indvalue.data));
            // The names are compared with ordinal, case-sensitive string equality; a null name on
            // this side throws.
            if (indDef != null && otherRelationItem.indDef != null)
                return (indDef.name.Equals(otherRelationItem.indDef.name));
            // Items with neither indvalue nor indDef (relations from search, tree or recent lists)
            // compare on the relation name only, ordinal and case-sensitive; items with the same
            // name under different paths count as equal.
            return string.Equals(Relation, otherRelationItem.Relation);
        }
    }
}
