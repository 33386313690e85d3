/*
 * Tracks one submitted upload job in the status list. The constructor chooses the starting status
 * from its inputs, records the start time and can add one warning. Polling later raises CheckCount
 * and updates the status, and ExceedCheckCount tells the poller when to stop.
 */
using Utilities;
using SelraVik.Upload.Models;
using System;
using System.Collections.Generic;

namespace SelraVik.Upload.Models
{
    public class UploadResultInfo
    {
        public static readonly string JOB_STATUS_PROCESSING = "Processing";
        public static readonly string JOB_STATUS_NOT_STARTED = "Failed to submit the job";
        public static readonly string JOB_STATUS_ERROR = "Finished with errors";
        public static readonly string JOB_STATUS_WARNING = "Finished with warnings";
        public static readonly string JOB_STATUS_SUCCESS = "Successfully uploaded";
        public static readonly string JOB_STATUS_TIMEOUT = "Failed to get job status";
        public static readonly string JOB_STATUS_SUCCESS_WITH_UNKNOW_ERROR = "Successfully uploaded, but failed to get job status";
        private static readonly int MAX_CHECK_COUNT = 360;

        private UploadResultInfo() { }

        /// <summary>
        /// An error text takes priority, then a blank jobId means the job never started; only a
        /// real id starts as Processing. Failed jobs get "-" as their JobID.
        /// </summary>
        public UploadResultInfo(string jobId, string error = "", string warning = "")
        {
            if (!string.IsNullOrWhiteSpace(error))
            {
                JobID = "-";
                JobStatus = error;
            }
            else if (string.IsNullOrWhiteSpace(jobId))
            {
                JobID = "-";
                JobStatus = JOB_STATUS_NOT_STARTED;
            }
            else
            {
                JobID = jobId;
                JobStatus = JOB_STATUS_PROCESSING;
            }
            JobErrorCount = 0;
            JobWarnCount = 0;
            JobInfoCount = 0;
            JobStartTime = DateTime.Now.ToString(AddinConstants.Hour24_Format);
            JobEndTime = "-";
            ErrorDetails = new List<UploadResultErrorDetail>();
            // JobFeed and JobDate are not set yet at this point, so the warning detail holds null
            // for both.
            if (!string.IsNullOrWhiteSpace(warning))
            {
                JobWarnCount++;
                var errorDetail = new UploadResultErrorDetail
                {
                    ErrorSeverity = "WARNING",
                    ErrorMessage = warning,
                    ErrorFeed = this.JobFeed,
                    JobDate = this.JobDate,
                    JobID = this.JobID
                };
                ErrorDetails.Add(errorDetail);
            }
        }

        public int UploadCount { get; set; }
        public string JobID { get; set; }
        public string JobStatus { get; set; }
        public int JobErrorCount { get; set; }
        public int JobWarnCount { get; set; }
        public int JobInfoCount { get; set; }
        public string JobStartTime { get; set; }
        public string JobEndTime { get; set; }
        public string JobFeed { get; set; }
        public string JobDate { get; set; }
        public List<UploadResultErrorDetail> ErrorDetails { get; set; }
        public int CheckCount { get; set; }

        /// <summary>
        /// Becomes true on the 361st check, because the limit is 360 and the test is strictly
        /// greater.
        /// </summary>
        public bool ExceedCheckCount()
        {
            return this.CheckCount > MAX_CHECK_COUNT;
        }

        /// <summary>
        /// Compares ignoring case under the current culture; JobStatus must not be null.
        /// </summary>
        public bool IsTimeoutJobResult()
        {
            return JobStatus.Equals(JOB_STATUS_TIMEOUT, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
