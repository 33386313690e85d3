/*
 * Holds one server entry: its name, description, and whether it is the default and whether it is
 * pooled, as plain get/set properties with no validation or change notification.
 */
namespace MIMICWPFLib.Model
{
    public class ServerInfo
    {
        private string name;
        private bool isDefault;
        private string description;
        private bool isPooled;

        public bool IsPooled
        {
            get { return isPooled; }
            set { isPooled = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public bool IsDefault
        {
            get { return isDefault; }
            set { isDefault = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
