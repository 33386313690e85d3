/*
 * Models a shortcut profile and lists of profiles as XML. Profile maps its fields to XML
 * attributes and holds its shortcut items as repeated Alias elements. Its ShowInUI flag is not
 * serialized and drives a Show/Hide label. PublicProfiles reads a UserGroup document by passing
 * each User element's XML through an override of FillFromXml, which appends Profile objects to the
 * inherited list. Parse errors are logged, not thrown, so any profiles added before the failure
 * stay in the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using MIMICShared.Model;

namespace MIMICWPFLib.Model.Shortcuts {

    /// <summary>
    /// Serializes as a root "Profile" element with no namespace.
    /// </summary>
    [XmlRoot("Profile", Namespace = "", IsNullable = false)]
    public class Profile : ModelBase {
        /// <summary>
        /// Not serialized; it is set only through the four-argument constructor or by direct
        /// assignment.
        /// </summary>
        [XmlIgnore]
        public string UserName { get; set; }

        public Profile() {
            ShowInUI = false;
        }

        /// <summary>
        /// Prefers Id, and falls back to Name when Id is null or empty; for example Id "" and Name
        /// "Rates" gives "Rates".
        /// </summary>
        [XmlIgnore]
        public string IdOrName { get { if (!string.IsNullOrEmpty(Id)) return Id; else return Name; } }

        /// <summary>
        /// Leaves every other member at its default, so ShowInUI is false and Id is null.
        /// </summary>
        public Profile(string name) {
            Name = name;
        }

        public Profile(string name, string id, bool isPublic, string username) {
            UserName = username;
            ShowInUI = false;
            Name = name;
            Id = id;
            IsPublic = isPublic;
        }

        [XmlAttribute("timestamp")]
        public string Timestamp { get; set; }

        [XmlAttribute("isPublic")]
        public bool IsPublic { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }

        private string name;

        [XmlAttribute("name")]
        public string Name { get { return name; } set { name = value; OnPropertyChanged("Name"); } }

        private bool _showInUI;

        /// <summary>
        /// Returns early when the value does not change, so no notification is raised. It also
        /// notifies ShowInUIText because that label is derived from this flag.
        /// </summary>
        [XmlIgnore]
        public bool ShowInUI {
            set {
                if (_showInUI == value) return;
                _showInUI = value;
                OnPropertyChanged("ShowInUI");
                OnPropertyChanged("ShowInUIText");
            }
            get { return _showInUI; }
        }

        /// <summary>
        /// The label names the action the toggle would take: "Show" while hidden and "Hide" while
        /// shown.
        /// </summary>
        public string ShowInUIText { get { if (!_showInUI) return "Show"; else return "Hide"; } }

        [XmlAttribute("beldalor.xmimhost")]
        public string Xmimhost { get; set; }

        [XmlAttribute("beldalor.xmimport")]
        public string Xmimport { get; set; }

        /// <summary>
        /// XmlSerializer leaves the attribute out when the value equals 1.0. This does not set the
        /// property, which starts at 0.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(1.0)]
        [XmlAttribute("version")]
        public double Version { get; set; }

        private ObservableCollection<ShortcutRelationItem> items = new ObservableCollection<ShortcutRelationItem>();

        /// <summary>
        /// Appends to the backing collection, and a null sequence is ignored. The collection raises
        /// a change event for each item added, but "Items" itself is not notified.
        /// </summary>
        public void AddItems(System.Collections.Generic.IEnumerable<ShortcutRelationItem> newItems) {
            if (newItems ==null) return;

            foreach(ShortcutRelationItem newItem in newItems) {
                items.Add(newItem);
            }
        }

        public void ClearItems() {
            Items.Clear();
        }

        /// <summary>
        /// Because the attribute is on the collection, each item is written as an Alias element
        /// directly under Profile, with no wrapper element. The setter replaces the whole
        /// collection and notifies.
        /// </summary>
        [XmlElement("Alias", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public ObservableCollection<ShortcutRelationItem> Items { get { return items; } set { items = value; OnPropertyChanged("Items"); } }

        /// <summary>
        /// Builds a new upcast copy on every get, so changes made to the returned collection do not
        /// reach Items.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<TreeModelBase> TreeModelItems{
            get{
                ObservableCollection<TreeModelBase> collection=new ObservableCollection<TreeModelBase>();
                foreach (ShortcutRelationItem item in items) {
                    collection.Add(item);
                }
                return collection;
            }
        }
    }

    public class PublicProfiles : UserProfiles {
        public PublicProfiles() : base() {

        }

        /// <summary>
        /// Expects a UserGroup root with User children, and parses each User's outer XML on its
        /// own. Profiles from every user pile up in one list, and User ends up holding the name of
        /// the last user processed. An exception stops the remaining users from being read.
        /// </summary>
        public PublicProfiles(string xml) : base() {
            try {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNodeList userNodes = doc.SelectNodes("/UserGroup/User");
                if (userNodes != null) {
                    foreach (XmlNode node in userNodes) {
                        FillFromXml(node.OuterXml);
                    }
                }
            } catch (Exception ex) {
                MIMICShared.Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Parses one User document. If the name, id or isPublic attribute is missing, the
        /// resulting exception is caught and logged, and profiles added before that point remain.
        /// </summary>
        protected override void FillFromXml(string xml) {
            try {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNodeList userNodes = doc.SelectNodes("/User");
                if (userNodes != null) {
                    foreach (XmlNode userNode in userNodes) {
                        string userName = userNode.Attributes["name"].Value;
                        // The absolute path is evaluated against the whole document, which holds
                        // just this one User, so it finds only this user's profiles.
                        XmlNodeList profileNodes = userNode.SelectNodes("/User/Profile");
                        foreach (XmlNode node in profileNodes) {
                            // bool.Parse accepts only "true" or "false", in any case; any other
                            // value throws a FormatException, which ends up in the catch below.
                            Profile profile = new Profile(node.Attributes["name"].Value,
                                node.Attributes["id"].Value, bool.Parse(node.Attributes["isPublic"].Value), userName);
                            profileList.Add(profile);
                        }
                        User = userName;
                    }
                }

            } catch (Exception ex) {
                MIMICShared.Helper.LogError(ex);
            }
        }
    }
}
