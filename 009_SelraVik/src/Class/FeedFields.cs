using System;
using System.Threading;

namespace SelraVik.Class
{
    public class FeedFields : IFeedColumn, IComparable<FeedFields>
    {
        public FeedFields()
        {

        }

        /// <summary>
        /// Copy constructor that copies every stored field.
        /// </summary>
        public FeedFields(FeedFields origFeedFields)
        {
            type = origFeedFields.type;
            fieldName = origFeedFields.fieldName;
            fieldValue = origFeedFields.fieldValue;
            IsMetaColumn = origFeedFields.IsMetaColumn;
            fieldDataType = origFeedFields.fieldDataType;
            FunctionLetter = origFeedFields.FunctionLetter;
        }

        /* Needed default values for Meta Columns. That enables these meta columns to 
         * display in the collection without having to put dummy values in all of their fields*/
        public static FeedFields InstantiateMetaColumn(string metaName)
        {
            return new FeedFields { fieldName = metaName, fieldValue = metaName, IsMetaColumn = true };
        }

        public string type { get; set; }
        public string fieldName { get; set; }
        public string fieldValue { get; set; }
        // Is True for Meta Columns and False otherwise
        public bool IsMetaColumn { get; set; }
        public string fieldDataType { get; set; }
        public string fieldDisplayName
        {
            get
            {
                // Meta columns show with an "@" prefix.
                return IsMetaColumn ? ("@" + fieldName) : fieldName;
            }
        }

        public string DisplayHeader
        {
            // Underscores become spaces, and the words are title-cased in the thread's current
            // culture.
            get { return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(fieldName.Replace("_", " ")); }
        }

        public string FunctionLetter { get; set; }

        public override string ToString()
        {
            return fieldDisplayName;
        }

        public int CompareTo(FeedFields other)
        {
             // Culture-sensitive compare by field name. A null other throws.
             return String.Compare(fieldName, other.fieldName);
        }
    }
}
