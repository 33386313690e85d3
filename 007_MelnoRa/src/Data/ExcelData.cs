/*
 * Describes the XML form of a block of spreadsheet cells for XmlSerializer. An ExcelData element
 * carries uname, format and data_units attributes and a Rows wrapper of Row elements. Each Row has
 * a num attribute and a Cols wrapper of Col elements, whose num attribute and text content hold
 * one cell. JobUploadData.GenerateXml fills it row by row, and UploadData carries it to the upload
 * call.
 */
using System.Xml.Serialization;
using Utilities;
using MelnoRa.Exceptions;
using MIMICShared;
using System.Collections.Generic;

namespace MelnoRa.Data
{
    /// <summary>
    /// Root of the serialized record. XmlSerializer leaves out a null string attribute, so
    /// data_units appears only once a time unit has been assigned.
    /// </summary>
    public class ExcelData
    {
        private System.Collections.Generic.List<ExcelDataRowsRow> rowsField;

        private string unameField;

        private string formatField;

        private string data_unitsField;

        public ExcelData()
        {
            // Starts with an empty list so GenerateXml can Add rows straight away.
            rowsField = new System.Collections.Generic.List<ExcelDataRowsRow>();
        }

        /// <summary>
        /// Each list entry becomes a Row element inside a Rows wrapper, without namespace
        /// qualification.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Row", typeof(ExcelDataRowsRow), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.Collections.Generic.List<ExcelDataRowsRow> Rows
        {
            get { return rowsField; }
            set { rowsField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string uname
        {
            get { return unameField; }
            set { unameField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string format
        {
            get { return formatField; }
            set { formatField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string data_units
        {
            get { return data_unitsField; }
            set { data_unitsField = value; }
        }
    }

    /// <summary>
    /// One spreadsheet row. num is its 1-based position inside the selection, not the worksheet row
    /// number.
    /// </summary>
    public class ExcelDataRowsRow
    {
        private System.Collections.Generic.List<ExcelDataRowsRowColsCol> colsField;

        private int numField;

        public ExcelDataRowsRow()
        {
            // Created empty so columns can be added as soon as the row exists.
            colsField = new System.Collections.Generic.List<ExcelDataRowsRowColsCol>();
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Col", typeof(ExcelDataRowsRowColsCol), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.Collections.Generic.List<ExcelDataRowsRowColsCol> Cols
        {
            get { return colsField; }
            set { colsField = value; }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int num
        {
            get { return numField; }
            set { numField = value; }
        }
    }

    /// <summary>
    /// One cell. num is the 1-based column within the selection, and Value becomes the element
    /// text, e.g. &lt;Col num="2"&gt;0.5&lt;/Col&gt;.
    /// </summary>
    public class ExcelDataRowsRowColsCol
    {
        private int numField;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int num
        {
            get { return numField; }
            set { numField = value; }
        }

        /// <summary>
        /// Written as the element's text content, not as an attribute.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get { return valueField; }
            set { valueField = value; }
        }
    }
}
