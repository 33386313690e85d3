using System.Collections.ObjectModel;
using System.Xml.Serialization;
namespace MIMICShared.Model
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Xml.Serialization.XmlRootAttribute("RelInfos", Namespace = "", IsNullable = false)]
    public class relInfoPack : EntityBase<relInfoPack>
    {

        private System.Collections.ObjectModel.ObservableCollection<relInfo> relInfoField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RelInfo")]
        public System.Collections.ObjectModel.ObservableCollection<relInfo> RelInfo
        {
            get
            {
                if ((this.relInfoField == null))
                {
                    this.relInfoField = new ObservableCollection<relInfo>();
                }
                return this.relInfoField;
            }
            set
            {
                if ((this.relInfoField != null))
                {
                    if ((this.relInfoField.Equals(value) != true))
                    {
                        this.relInfoField = value;
                        this.OnPropertyChanged("RelInfo");
                    }
                }
                else
                {
                    this.relInfoField = value;
                    this.OnPropertyChanged("RelInfo");
                }
            }
        }
    }
}
