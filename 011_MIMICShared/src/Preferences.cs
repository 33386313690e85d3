/*
 * Models preferences as named string values: Preferences holds a list of PreferencesProperty
 * name/value pairs, and both classes expose plain get/set properties with no validation.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MIMICShared
{
    public class Preferences
    {

        private List<PreferencesProperty> itemsField;

        /// <summary>
        /// Starts with an empty list, so Items is not null unless a caller assigns null.
        /// </summary>
        public Preferences()
        {
            itemsField = new List<PreferencesProperty>();
        }
        public List<PreferencesProperty> Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
    }

    public class PreferencesProperty
    {

        private string nameField;

        private string valueField;

        /// <summary>
        /// Lower-case property names are kept as they are; any serializer mapping them uses these
        /// exact names.
        /// </summary>
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
