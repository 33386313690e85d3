using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace MIMICShared.Model
{
    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.312")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class mim_connections {
    
        private List<mim_connectionsConnection> itemsField = new List<mim_connectionsConnection>();
        
        [System.Xml.Serialization.XmlElementAttribute("connection", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public List<mim_connectionsConnection> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.312")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class mim_connectionsConnection {
    
        private string usernameField = String.Empty, passwordField = String.Empty;
        
        private string hostField;
        
        private string descField;
        
        private bool poolField;
        
        private bool poolFieldSpecified;
        
        private bool defaultField;
        
        private bool defaultFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string desc {
            get {
                return this.descField;
            }
            set {
                this.descField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool pool {
            get {
                return this.poolField;
            }
            set {
                this.poolField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool poolSpecified {
            get {
                return this.poolFieldSpecified;
            }
            set {
                this.poolFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool defaultSpecified {
            get {
                return this.defaultFieldSpecified;
            }
            set {
                this.defaultFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string username
        {
            get { return this.usernameField; }
            set { this.usernameField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string encryptedpassword
        {
            get { return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password)); } 
            set { Password = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(value)); }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Password
        {
            get { return this.passwordField; }
            set { this.passwordField = value; }
        }
    }

    public class Auth
    {
        public Auth()
        {
            username = String.Empty;
            password = String.Empty;
        }
        private string username;
        public String UserName
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }

        private string password;
        public String Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        public Boolean IsEmpty
        {
            get
            {
                return String.IsNullOrEmpty(password);

            }
        }
    }

    public class ColumnData:IComparable
    {
        private static bool _hasHour = false;
        public ColumnData()
        {
        }
        public ColumnData(string date, string val)
        {
            Date = DateTime.Parse(date, Utilities.AddinConstants.MIMIC_FORMATPROVIDER, Utilities.AddinConstants.CommonDatetimestyle );
            Value = Double.Parse(val, Utilities.AddinConstants.MIMIC_FORMATPROVIDER);
            _hasHour = false;
        }
        public DateTime Date { get; set; }

        /// <summary>
        /// return "d" string if the time part is 0, result is like "2013/5/17"
        /// otherwise, return "g" string, result is like " 2013/5/17 16:50"
        /// if the datapoints' time part are different,
        /// it will return "g" string for all datapoints
        /// </summary>
        public String DateStr
        {
            get
            {
                if (Date.Hour != 0 || _hasHour)
                {
                    _hasHour = true;
                    //Current culture format instead of sheet specified format
                    return Date.ToString( Utilities.AddinConstants.CURRENT_CULTURE_DATETIME_FORMAT, Utilities.AddinConstants.CURRENT_CULTURE_FORMATPROVIDER);
                }
                return Date.ToString(Utilities.AddinConstants.CURRENT_CULTURE_DATE_FORMAT, Utilities.AddinConstants.CURRENT_CULTURE_FORMATPROVIDER);
            }
        }
        public Double Value { get; set; }
        public Double Value1 { get; set; }
        public Double Value2 { get; set; }
        public Double Value3 { get; set; }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            if (obj == null || !(obj is ColumnData))
                return 1;
            ColumnData that = (ColumnData)obj;
            return this.Date.CompareTo(that.Date);
        }

        #endregion
    }
}
