namespace MIMICShared.Model {
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// A conversion group: the factors from one base unit or currency ("from") to the units or
    /// currencies of the group, e.g. &lt;Conversion from="BBL"&gt;&lt;Factor to="GAL" value="42"/&gt;...
    /// A group lists its own base among its factors (with value 1).
    /// </summary>
    public class conversion : EntityBase<conversion> {

        private string fromField;

        private System.Collections.ObjectModel.ObservableCollection<conversionFactor> factorsField;

        private Dictionary<string, string> factorDict;

        /// <remarks/>
        [XmlAttribute()]
        public string from {
            get {
                return this.fromField;
            }
            set {
                if ((this.fromField != null)) {
                    if ((this.fromField.Equals(value) != true)) {
                        this.fromField = value;
                        this.OnPropertyChanged("from");
                    }
                }
                else {
                    this.fromField = value;
                    this.OnPropertyChanged("from");
                }
            }
        }

        /// <remarks/>
        [XmlElement("Factor")]
        public System.Collections.ObjectModel.ObservableCollection<conversionFactor> factors {
            get {
                if ((this.factorsField == null)) {
                    this.factorsField = new System.Collections.ObjectModel.ObservableCollection<conversionFactor>();
                }
                return this.factorsField;
            }
            set {
                this.factorsField = value;
                this.factorDict = null;
                this.OnPropertyChanged("factors");
            }
        }

        /// <summary>
        /// Target unit or currency (case-insensitive) to its factor, built from the factors on
        /// first use. Callers may add entries (numeric units).
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> FactorDict {
            get {
                if (factorDict == null) {
                    SetupFactorDict();
                }
                return factorDict;
            }
        }

        /// <summary>
        /// (Re)builds FactorDict from the factors.
        /// </summary>
        public void SetupFactorDict() {
            var dict = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var factor in factors) {
                if (factor != null && !string.IsNullOrEmpty(factor.to)) {
                    dict[factor.to] = factor.value;
                }
            }
            factorDict = dict;
        }
    }
}
