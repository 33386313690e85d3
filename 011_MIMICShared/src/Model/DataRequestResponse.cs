using System.Collections.Generic;
using System.Xml.Serialization;
using MIMICXLUIFunc.Models;

namespace MIMICShared.Model
{
    /// <summary>
    /// The market-data server's answer to one DataRequest query (DataRequest.BuildQueryString),
    /// read by DataQueryJob: the status (Status codes 100..300), its message, and the reports of
    /// the query, one per season for a seasonal query, else one.
    /// </summary>
    [XmlRoot("DataRequestResponse")]
    public class DataRequestResponse
    {
        public DataRequestResponse()
        {
            reports = new List<Report>();
        }

        public Status status { get; set; }
        public string statusMsg { get; set; }

        [XmlArrayItem("report")]
        public List<Report> reports { get; set; }

        /// <summary>
        /// The first report of the reply.
        /// </summary>
        [XmlIgnore]
        public Report report
        {
            get { return reports.Count > 0 ? reports[0] : null; }
        }
    }

    /// <summary>
    /// One report of a query reply: its title and its blocks of rows by columns.
    /// </summary>
    public class Report
    {
        public Report()
        {
            reportBlocks = new List<ReportBlock>();
        }

        public string title { get; set; }

        [XmlArrayItem("reportBlock")]
        public List<ReportBlock> reportBlocks { get; set; }
    }
}
