namespace MIMICShared.Model {
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    public class conversionFactor : EntityBase<conversionFactor> {
        private string valueField;
        
        private string toField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value {
            get {
                return this.valueField;
            }
            set {
                if ((this.valueField != null)) {
                    if ((this.valueField.Equals(value) != true)) {
                        this.valueField = value;
                        this.OnPropertyChanged("value");
                    }
                }
                else {
                    this.valueField = value;
                    this.OnPropertyChanged("value");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string to {
            get {
                return this.toField;
            }
            set {
                if ((this.toField != null)) {
                    if ((this.toField.Equals(value) != true)) {
                        this.toField = value;
                        this.OnPropertyChanged("to");
                    }
                }
                else {
                    this.toField = value;
                    this.OnPropertyChanged("to");
                }
            }
        }
    }

    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Xml.Serialization.XmlRootAttribute("DataPreview", Namespace="", IsNullable=false)]
    public class dataPreview : EntityBase<dataPreview> {
        private System.Collections.ObjectModel.ObservableCollection<double> valuesField;
        
        private System.Collections.ObjectModel.ObservableCollection<System.DateTime> datesField;
        
        private string columnField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("Values", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Value", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public System.Collections.ObjectModel.ObservableCollection<double> values {
            get {
                if ((this.valuesField == null)) {
                    this.valuesField = new System.Collections.ObjectModel.ObservableCollection<double>();
                }
                return this.valuesField;
            }
            set {
                if ((this.valuesField != null)) {
                    if ((this.valuesField.Equals(value) != true)) {
                        this.valuesField = value;
                        this.OnPropertyChanged("values");
                    }
                }
                else {
                    this.valuesField = value;
                    this.OnPropertyChanged("values");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("Dates", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Date", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="dateTime", IsNullable=false)]
        public System.Collections.ObjectModel.ObservableCollection<System.DateTime> dates {
            get {
                if ((this.datesField == null)) {
                    this.datesField = new System.Collections.ObjectModel.ObservableCollection<System.DateTime>();
                }
                return this.datesField;
            }
            set {
                if ((this.datesField != null)) {
                    if ((this.datesField.Equals(value) != true)) {
                        this.datesField = value;
                        this.OnPropertyChanged("dates");
                    }
                }
                else {
                    this.datesField = value;
                    this.OnPropertyChanged("dates");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string column {
            get {
                return this.columnField;
            }
            set {
                if ((this.columnField != null)) {
                    if ((this.columnField.Equals(value) != true)) {
                        this.columnField = value;
                        this.OnPropertyChanged("column");
                    }
                }
                else {
                    this.columnField = value;
                    this.OnPropertyChanged("column");
                }
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Xml.Serialization.XmlRootAttribute("RelInfo", Namespace="", IsNullable=false)]
    public class relInfo : EntityBase<relInfo> {
        
        private dataPreview dataPreviewField;
        
        private System.Collections.ObjectModel.ObservableCollection<relCol> columnsField;
        
        private System.Collections.ObjectModel.ObservableCollection<conversion> unitConversionsField;
        
        private System.Collections.ObjectModel.ObservableCollection<conversion> currencyConversionsField;
        
        private System.Collections.ObjectModel.ObservableCollection<relInfo> childrenField;
        
        private System.DateTime firstNoticeDayField;

        private string firstNoticeDayStr;

        private bool firstNoticeDayFieldSpecified;
        
        private System.DateTime expirationDateField;

        private string expirationDateStr;

        private bool expirationDateFieldSpecified;
        
        private float contractUnitsField;
        
        private bool contractUnitsFieldSpecified;
        
        private RolloverDataType rolloverDataTypeField;
        
        private bool rolloverDataTypeFieldSpecified;
        
        private string rollRuleField;
        
        private string rollDayField;

        private int hasChildrenField;
        
        private string descField;
        
        private string pathField;
        
        private string nameField;
        
        private string defaultColumnField;
        
        private string errorMsgField;
        
        private RelType typeField;
        
        private bool typeFieldSpecified;
        
        public System.Collections.ObjectModel.ObservableCollection<string> AllTimeUnits {
            get { return allTimeUnits; }
        }
        
        public static System.Collections.ObjectModel.ObservableCollection<string> allTimeUnits = new System.Collections.ObjectModel.ObservableCollection<string> { "Default", "Milliseconds", "Seconds", "Minutely", "Hourly", "Avg Hourly", "Daily", "Avg Daily", "Weekly", "Avg Weekly", "Monthly", "Avg Monthly", "Avg Monthly EOM", "Avg Day Monthly", "Quarterly", "Avg Quarterly", "Yearly", "Avg Yearly" };
        
        private string timeUnitField = "Hourly";

        /// <remarks/>
        public string TimeUnit {
            get {
                return timeUnitField;
            }
            set {
                if ((!timeUnitField.Equals(value))) {
                    timeUnitField = value;
                    this.OnPropertyChanged("TimeUnit");
                }
            }
        }

        /// <remarks/>
        public dataPreview DataPreview {
            get {
                if (dataPreviewField == null)
                {
                    dataPreviewField = new dataPreview();
                }
                return this.dataPreviewField;
            }
            set {
                if ((this.dataPreviewField != null)) {
                    if ((this.dataPreviewField.Equals(value) != true)) {
                        this.dataPreviewField = value;
                        this.OnPropertyChanged("DataPreview");
                    }
                }
                else {
                    this.dataPreviewField = value;
                    this.OnPropertyChanged("DataPreview");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Column", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public System.Collections.ObjectModel.ObservableCollection<relCol> Columns {
            get {
                if ((this.columnsField == null)) {
                    this.columnsField = new System.Collections.ObjectModel.ObservableCollection<relCol>();
                }
                return this.columnsField;
            }
            set {
                if ((this.columnsField != null)) {
                    if ((this.columnsField.Equals(value) != true)) {
                        this.columnsField = value;
                        this.OnPropertyChanged("Columns");
                    }
                }
                else {
                    this.columnsField = value;
                    this.OnPropertyChanged("Columns");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("UnitConversions", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Conversion", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public System.Collections.ObjectModel.ObservableCollection<conversion> unitConversions {
            get {
                if ((this.unitConversionsField == null)) {
                    this.unitConversionsField = new System.Collections.ObjectModel.ObservableCollection<conversion>();
                }
                return this.unitConversionsField;
            }
            set {
                if ((this.unitConversionsField != null)) {
                    if ((this.unitConversionsField.Equals(value) != true)) {
                        this.unitConversionsField = value;
                        this.OnPropertyChanged("unitConversions");
                    }
                }
                else {
                    this.unitConversionsField = value;
                    this.OnPropertyChanged("unitConversions");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("CurrencyConversions", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Conversion", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public System.Collections.ObjectModel.ObservableCollection<conversion> currencyConversions {
            get {
                if ((this.currencyConversionsField == null)) {
                    this.currencyConversionsField = new System.Collections.ObjectModel.ObservableCollection<conversion>();
                }
                return this.currencyConversionsField;
            }
            set {
                if ((this.currencyConversionsField != null)) {
                    if ((this.currencyConversionsField.Equals(value) != true)) {
                        this.currencyConversionsField = value;
                        this.OnPropertyChanged("currencyConversions");
                    }
                }
                else {
                    this.currencyConversionsField = value;
                    this.OnPropertyChanged("currencyConversions");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("RelInfo", IsNullable=false)]
        public System.Collections.ObjectModel.ObservableCollection<relInfo> children {
            get {
                if ((this.childrenField == null)) {
                    this.childrenField = new System.Collections.ObjectModel.ObservableCollection<relInfo>();
                }
                return this.childrenField;
            }
            set {
                if ((this.childrenField != null)) {
                    if ((this.childrenField.Equals(value) != true)) {
                        this.childrenField = value;
                        this.OnPropertyChanged("children");
                    }
                }
                else {
                    this.childrenField = value;
                    this.OnPropertyChanged("children");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FirstNoticeDay")]
        public string FirstNoticeDayStr {
            get {
                return this.firstNoticeDayStr;
            }
            set {
                this.firstNoticeDayStr = value;
                var date = System.DateTimeOffset.Parse(value);
                this.firstNoticeDayField = date.DateTime;
                this.OnPropertyChanged("FirstNoticeDay");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public System.DateTime FirstNoticeDay {
            get {
                return this.firstNoticeDayField;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore]
        public bool firstNoticeDaySpecified {
            get {
                return this.firstNoticeDayFieldSpecified;
            }
            set {
                if ((this.firstNoticeDayFieldSpecified.Equals(value) != true)) {
                    this.firstNoticeDayFieldSpecified = value;
                    this.OnPropertyChanged("firstNoticeDaySpecified");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ExpirationDate")]
        public string ExpirationDateStr {
            get {
                return this.expirationDateStr;
            }
            set {
                this.expirationDateStr = value;
                var date = System.DateTimeOffset.Parse(value);
                this.expirationDateField = date.DateTime;
                this.OnPropertyChanged("ExpirationDate");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public System.DateTime ExpirationDate {
            get {
                return this.expirationDateField;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore]
        public bool expirationDateSpecified {
            get {
                return this.expirationDateFieldSpecified;
            }
            set {
                if ((this.expirationDateFieldSpecified.Equals(value) != true)) {
                    this.expirationDateFieldSpecified = value;
                    this.OnPropertyChanged("expirationDateSpecified");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public float ContractUnits {
            get {
                return this.contractUnitsField;
            }
            set {
                if ((this.contractUnitsField.Equals(value) != true)) {
                    this.contractUnitsField = value;
                    this.OnPropertyChanged("ContractUnits");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore]
        public bool contractUnitsSpecified {
            get {
                return this.contractUnitsFieldSpecified;
            }
            set {
                if ((this.contractUnitsFieldSpecified.Equals(value) != true)) {
                    this.contractUnitsFieldSpecified = value;
                    this.OnPropertyChanged("contractUnitsSpecified");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RolloverDataType rolloverDataType {
            get {
                return this.rolloverDataTypeField;
            }
            set {
                if ((this.rolloverDataTypeField.Equals(value) != true)) {
                    this.rolloverDataTypeField = value;
                    this.OnPropertyChanged("rolloverDataType");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore]
        public bool rolloverDataTypeSpecified {
            get {
                return this.rolloverDataTypeFieldSpecified;
            }
            set {
                if ((this.rolloverDataTypeFieldSpecified.Equals(value) != true)) {
                    this.rolloverDataTypeFieldSpecified = value;
                    this.OnPropertyChanged("rolloverDataTypeSpecified");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rollRule {
            get {
                return this.rollRuleField;
            }
            set {
                if ((this.rollRuleField != null)) {
                    if ((this.rollRuleField.Equals(value) != true)) {
                        this.rollRuleField = value;
                        this.OnPropertyChanged("rollRule");
                    }
                }
                else {
                    this.rollRuleField = value;
                    this.OnPropertyChanged("rollRule");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rollDay {
            get {
                return this.rollDayField;
            }
            set {
                if ((this.rollDayField != null)) {
                    if ((this.rollDayField.Equals(value) != true)) {
                        this.rollDayField = value;
                        this.OnPropertyChanged("rollDay");
                    }
                }
                else {
                    this.rollDayField = value;
                    this.OnPropertyChanged("rollDay");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int hasChildren {
            get {
                return this.hasChildrenField;
            }
            set {
                if ((this.hasChildrenField.Equals(value) != true)) {
                    this.hasChildrenField = value;
                    this.OnPropertyChanged("hasChildren");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("description")]
        public string desc {
            get {
                return this.descField;
            }
            set {
                if ((this.descField != null)) {
                    if ((this.descField.Equals(value) != true)) {
                        this.descField = value;
                        this.OnPropertyChanged("desc");
                    }
                }
                else {
                    this.descField = value;
                    this.OnPropertyChanged("desc");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string path {
            get {
                return this.pathField;
            }
            set {
                if ((this.pathField != null)) {
                    if ((this.pathField.Equals(value) != true)) {
                        this.pathField = value;
                        this.OnPropertyChanged("path");
                    }
                }
                else {
                    this.pathField = value;
                    this.OnPropertyChanged("path");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                if ((this.nameField != null)) {
                    if ((this.nameField.Equals(value) != true)) {
                        this.nameField = value;
                        this.OnPropertyChanged("name");
                    }
                }
                else {
                    this.nameField = value;
                    this.OnPropertyChanged("name");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string defaultColumn {
            get {
                return this.defaultColumnField;
            }
            set {
                if ((this.defaultColumnField != null)) {
                    if ((this.defaultColumnField.Equals(value) != true)) {
                        this.defaultColumnField = value;
                        this.OnPropertyChanged("defaultColumn");
                    }
                }
                else {
                    this.defaultColumnField = value;
                    this.OnPropertyChanged("defaultColumn");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public string ErrorMsg {
            get {
                return this.errorMsgField;
            }
            set {
                if ((this.errorMsgField != null)) {
                    if ((this.errorMsgField.Equals(value) != true)) {
                        this.errorMsgField = value;
                        this.OnPropertyChanged("ErrorMsg");
                    }
                }
                else {
                    this.errorMsgField = value;
                    this.OnPropertyChanged("ErrorMsg");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public RelType type {
            get {
                return this.typeField;
            }
            set {
                if ((this.typeField.Equals(value) != true)) {
                    this.typeField = value;
                    this.OnPropertyChanged("type");
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore]
        public bool typeSpecified {
            get {
                return this.typeFieldSpecified;
            }
            set {
                if ((this.typeFieldSpecified.Equals(value) != true)) {
                    this.typeFieldSpecified = value;
                    this.OnPropertyChanged("typeSpecified");
                }
            }
        }
    }
}
