using System.Collections.Generic;
using System.Xml;

namespace MelnoRa.Data
{
    /// <summary>
    /// One upload job of the host's job list (&lt;jobs&gt;&lt;job&gt;&lt;id/&gt;&lt;jobstatus&gt;&lt;code/&gt;&lt;message/&gt;&lt;/jobstatus&gt;&lt;/job&gt;&lt;/jobs&gt;).
    /// </summary>
    public class Job
    {
        /// <summary>
        /// The id of no job: no upload created one yet.
        /// </summary>
        public const int NoId = -1;

        public int Id { get; set; }

        public JobStatusCode StatusCode { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Finished: one of the 3xx codes of the host, or done or cancelled.
        /// </summary>
        public static bool IsJobFinished(JobStatusCode code)
        {
            return (code >= JobStatusCode.FINISHED_OK && code <= JobStatusCode.FINISHED_NO_START)
                || code == JobStatusCode.JOB_DONE || code == JobStatusCode.JOB_CANCELED;
        }

        /// <summary>
        /// The jobs of a job-list reply, in its order; a missing id or code gives -1.
        /// </summary>
        public static List<Job> ParseJobs(string xml)
        {
            var jobs = new List<Job>();
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (XmlNode node in doc.SelectNodes("//jobs/job"))
            {
                XmlNode message = node.SelectSingleNode("jobstatus/message");
                jobs.Add(new Job
                {
                    Id = CommonUtils.GetIntValue(node.SelectSingleNode("id"), NoId),
                    StatusCode = (JobStatusCode)CommonUtils.GetIntValue(node.SelectSingleNode("jobstatus/code"), -1),
                    Message = message == null ? string.Empty : message.InnerText
                });
            }
            return jobs;
        }
    }
}
