using System.Xml.Serialization;

namespace MIMICXLUIFunc.Models
{
    /// <summary>
    /// Enumerates the status of an array value.
    /// Used to track where along the call path things could have failed.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// The value returned successfully.
        /// </summary>
        [XmlEnum("100")]
        COMPLETE = 100,
        /// <summary>
        /// The query was incorrectly specified.
        /// </summary>
        [XmlEnum("110")]
        QUERYERROR = 110,
        /// <summary>
        /// The data for the query was not returned from Direct.
        /// </summary>
        [XmlEnum("120")]
        DATAERROR = 120,
        /// <summary>
        /// The securityId is not entitled for the user
        /// </summary>
        [XmlEnum("140")]
        NOTENTITLED = 140,

        /// <summary>
        /// Not all data for the given query was returned from Direct.
        /// </summary>
        [XmlEnum("200")]
        INCOMPLETE = 200,
        /// <summary>
        /// The value could not be returned.
        /// </summary>
        [XmlEnum("300")]
        FAILED = 300,

        /// <summary>
        /// The names the report builder (006) reads the same two statuses under.
        /// </summary>
        [XmlIgnore]
        OK = COMPLETE,
        [XmlIgnore]
        NOT_ENTITLED = NOTENTITLED
    }
}
