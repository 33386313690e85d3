/*
 * Holds one user's name and profile list, filled by parsing a User XML document and serializable
 * back as a User element with Profile children. It can be built from a web service result, which
 * is parsed only when errormsg is empty, or from a raw XML string. Subclasses can override
 * FillFromXml to read other layouts into the same protected list.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using MIMICShared;
using MIMICShared.Services;
using MIMICShared.Model;
using System.Xml;
using MIMICWPFLib.Services;
using MIMICWPFLib.ViewModel;
namespace MIMICWPFLib.Model.Shortcuts {
    [XmlRoot("User", Namespace = "", IsNullable = false)]
    public class UserProfiles : ModelBase {
        [XmlAttribute("name")]
        public string User { get; set; }

        protected ObservableCollection<Profile> profileList = new ObservableCollection<Profile>();
        XmlSerializer profileSerializer = new XmlSerializer(typeof(Profile));

        public UserProfiles() {

        }

        /// <summary>
        /// When errormsg is set, nothing is parsed, and User stays null with an empty list.
        /// </summary>
        public UserProfiles(WebServiceResult result) {
            if (string.IsNullOrEmpty(result.errormsg)) {
                FillFromXml(result.Result);
            }
        }

        public UserProfiles(string xml) {
            FillFromXml(xml);
        }

        /// <summary>
        /// Requires a User root with a name attribute, and each Profile needs name, id and isPublic
        /// attributes. Any failure is logged, and profiles added before it are kept.
        /// </summary>
        protected virtual void FillFromXml(string xml) {
            try {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                User = doc.SelectSingleNode("/User").Attributes["name"].Value;
                XmlNodeList profileNodes = doc.SelectNodes("/User/Profile");
                foreach (XmlNode node in profileNodes) {
                    Profile profile = new Profile(node.Attributes["name"].Value,
                        node.Attributes["id"].Value, bool.Parse(node.Attributes["isPublic"].Value), User);
                    profileList.Add(profile);
                }
            } catch (Exception ex) {
                MIMICShared.Helper.LogError(ex);
            }
        }

        [XmlElement("Profile", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public ObservableCollection<Profile> Profiles { 
            get {
                // Recreates an empty list when the setter has assigned null, so readers never get
                // null.
                if (profileList == null) profileList = new ObservableCollection<Profile>();
                return profileList;
            } 
            set {
                profileList = value;
                OnPropertyChanged("Profiles");
            } 
        }

        public void CreateAndSaveNewProfile(string name, bool isPublic, string username, ShortcutService service) {
        }
    
    }
}
