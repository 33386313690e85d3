using System;

namespace MIMICShared.Model
{
    /// <summary>
    /// Equality ignores case under the current culture, but ordering is ordinal and case-sensitive.
    /// So "cl" and "CL" are equal yet do not compare as zero.
    /// </summary>
    public class RelationItem4AutoSearch : IEquatable<RelationItem4AutoSearch>, IComparable<RelationItem4AutoSearch>
    {
        #region IEquatable<RelationItem4AutoSearch> Members

        public RelationItem4AutoSearch(string symbol, string desc, Boolean fromHist)
        {
            Relation = symbol;
            Description = desc;
            FromHistory = fromHist;
        }

        public RelationItem4AutoSearch(string symbol, string desc)
        {
            Relation = symbol;
            Description = desc;
            // Entries built without the flag are never marked as coming from history.
            FromHistory = false;
        }

        public string Description { get; set; }

        public string Relation { get; set; }

        public bool FromHistory { get; set; }

        public bool Equals(RelationItem4AutoSearch other)
        {
            if (other == null)
                return false;

            // Description and FromHistory take no part in equality.
            return Relation.Equals(other.Relation, StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion

        #region IComparable<RelationItem4AutoSearch> Members

        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. 
        /// The return value has the following meanings: 
        /// Less than zero-This object is less than the <paramref name="other"/> parameter. 
        /// Zero-This object is equal to <paramref name="other"/>. 
        /// Greater than zero-This object is greater than <paramref name="other"/>.
        /// </returns>
        /// <param name="other">An object to compare with this object.
        ///                 </param>
        public int CompareTo(RelationItem4AutoSearch other)
        {
            // A null entry sorts before every non-null one.
            if (other == null)
                return 1;
            else
                return string.CompareOrdinal(Relation, other.Relation);
        }

        #endregion

        public override string ToString()
        {
            return Relation;
        }
    }
}
