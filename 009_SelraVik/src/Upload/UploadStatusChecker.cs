/*
 * Reads the server's job log for one upload job and turns it into a final status on a shared
 * UploadResultInfo. Query skips results that have no JobID or that report a timeout. Otherwise it
 * fetches the log with QueryUploadStatus and hands the JSON text to ParseUploadStatus, which
 * changes the result only once a log message starts with the finished marker. Parsing adds the
 * INFO, WARNING and ERROR entries to the result's counts, picks an error, warning or success
 * status, and copies warning and error messages into ErrorDetails. UpdateResults passes the same
 * result object to UploadStatusViewModel for reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MIMICShared;
using Utilities;
using SelraVik.Models;
using SelraVik.Utils;
using SelraVik.Class;
using System.Web;
using System.IO;
using Newtonsoft.Json;
using System.Threading;
using SelraVik.Upload.ViewModels;
using SelraVik.Upload.Models;
using EvdaNex.RTD;
using System.Windows.Controls;

namespace SelraVik.Upload
{
    public class UploadStatusChecker : QueryBase
    {
        protected ResultState _state;
        /// <summary>
        /// Compared against upper-cased messages, so a message starting "Finished status" in any
        /// casing marks the job finished. A finished message that also contains ERROR anywhere
        /// forces the error status.
        /// </summary>
        private static readonly string FINISHED_LOG_SYMBOL = "FINISHED STATUS";
        private static readonly string FINISHED_LOG_SYMBOL_ERROR = "ERROR";
        private UploadResultInfo result;
        private string Email = "";
        private string Password = "";
        private string resStatus = "";
        private UploadStatusChecker() : base(false, true, null) { }
        public UploadStatusChecker(UploadResultInfo result, string email, string password) :
            base(false, true, null)
        {
            this.result = result;
            this.Email = email;
            this.Password = password;
        }

        /// <summary>
        /// GETs the logs endpoint for the URL-encoded job id, limited to the two named workers, and
        /// returns the raw response body. A blank job id, a logged exception or a null response
        /// stream all give an empty string, which ParseUploadStatus treats as nothing to parse.
        /// </summary>
        private static String QueryUploadStatus(string jobId, string Email, string Password)
        {
            if(string.IsNullOrWhiteSpace(jobId))
            {
                return "";
            }

            try
            {
                // 30 × 60 × 1000 = 1,800,000 ms, so the call may wait up to thirty minutes.
                const int WRITE_TIMEOUT_MS = 30 * 60 * 1000; //The timeout to use when making the call.
                HttpWebRequest httpWebRequest = Helper.GetHttpWebRequestForMP(RTDHelper.URL_BASE + $"logs?jobid={HttpUtility.UrlEncode(jobId)}&worker={"TimeseriesWorker,AttributeDbWorker"}", Email, Password, "application/json", false, "GET");

                httpWebRequest.Method = "GET";
                httpWebRequest.Timeout = WRITE_TIMEOUT_MS;

                WebResponse response = httpWebRequest.GetResponse();
                Helper.LogInfo("response URI is :" + response.ResponseUri + "\r\n responseid is :" + response.Headers["X-API-RequestId"]);
                Stream dataStream = response.GetResponseStream();
                if (dataStream != null)
                {
                    return new StreamReader(dataStream).ReadToEnd();
                }
            }
            catch (Exception exc)
            {
                Helper.LogError(exc);
            }
            return "";
        }

        /// <summary>
        /// True when at least one non-blank message starts, ignoring case, with
        /// FINISHED_LOG_SYMBOL. A null or empty list, or one whose messages are all null or blank,
        /// gives false. For example, "Finished status: done" upper-cases to "FINISHED STATUS: DONE"
        /// and matches.
        /// </summary>
        private bool CheckLogCompleteness( List<JobStatusSegment> uploadJobInfoDetails)
        {
            if(uploadJobInfoDetails == null || uploadJobInfoDetails.Count <= 0)
            {
                return false;
            }

            bool finished = false;
            foreach(JobStatusSegment segment in uploadJobInfoDetails)
            {
                if(segment == null || string.IsNullOrWhiteSpace(segment.message))
                {
                    continue;
                }
                if(segment.message.ToUpper().StartsWith(FINISHED_LOG_SYMBOL))
                {
                    finished = true;
                }
            }
            return finished;
        }

        /// <summary>
        /// Has no null check of its own. ParseUploadStatus calls it only after CheckLogCompleteness
        /// has confirmed the list is non-null and non-empty. For example, "Finished status: 2
        /// errors" matches because "ERRORS" contains "ERROR".
        /// </summary>
        private bool FinishedWithErrorSymbol(List<JobStatusSegment> uploadJobInfoDetails)
        {
            bool finished = false;
            foreach (JobStatusSegment segment in uploadJobInfoDetails)
            {
                if (segment == null || string.IsNullOrWhiteSpace(segment.message))
                {
                    continue;
                }
                string messageCapitalized = segment.message.ToUpper();
                if (messageCapitalized.StartsWith(FINISHED_LOG_SYMBOL) && messageCapitalized.Contains(FINISHED_LOG_SYMBOL_ERROR)) //an upload is not flagged as Success if its finished status message reports an error
                {
                    finished = true;
                }
            }
            return finished;
        }

        private void ParseUploadStatus(string resStatus)
        {
            // Bodies shorter than ten characters, such as an empty JSON array "[]", leave the
            // result unchanged.
            if (string.IsNullOrWhiteSpace(resStatus) || resStatus.Length < 10)
            {
                return;
            }
            
            List<JobStatusSegment> uploadJobInfoDetails = (List<JobStatusSegment>)JsonConvert.DeserializeObject(resStatus,typeof(List<JobStatusSegment>));

            // Until the finished marker appears, the result keeps its current status, counts and
            // details.
            if (!CheckLogCompleteness(uploadJobInfoDetails))
            {
                return;
            }

            // A placeholder that the branch below always replaces. It remains only if a step in
            // between throws, in which case Query catches and logs the exception.
            result.JobStatus = UploadResultInfo.JOB_STATUS_SUCCESS_WITH_UNKNOW_ERROR;

            // The first log entry's timestamp, converted to local time, supplies both the shown
            // date and the end time.
            DateTime lastDateTime = uploadJobInfoDetails[0].GetLogDateTime().ToLocalTime();
            result.JobDate = DateTimeFormatConverter.FormatShortDateTime(lastDateTime).ToString();
            result.JobEndTime = DateTimeFormatConverter.FormatTimeHour24(lastDateTime).ToString();

            // Counts start from the values already on the result and are added to, not reset. For
            // example, a stored JobErrorCount of 1 plus two ERROR entries gives 3. Type matching
            // ignores case, and any other type is not counted.
            int errorCount = result.JobErrorCount;
            int warnCount = result.JobWarnCount;
            int infoCount = result.JobInfoCount;

            foreach (JobStatusSegment segment in uploadJobInfoDetails)
            {
                if (segment.type == null)
                {
                    continue;
                }
                if (segment.type.Equals("INFO", StringComparison.CurrentCultureIgnoreCase))
                {
                    infoCount++;
                }
                else if (segment.type.Equals("WARNING", StringComparison.CurrentCultureIgnoreCase))
                {
                    warnCount++;
                }
                else if (segment.type.Equals("ERROR", StringComparison.CurrentCultureIgnoreCase))
                {
                    errorCount++;
                }
            }

            result.JobInfoCount = infoCount;
            result.JobWarnCount = warnCount;
            result.JobErrorCount = errorCount;

            // Error outranks warning, and warning outranks success. With no ERROR entries, no
            // finished-with-error message and one WARNING entry, the status is WARNING. Only the
            // success path clears the feed and root-value caches for JobFeed.
            if(FinishedWithErrorSymbol(uploadJobInfoDetails) || result.JobErrorCount > 0)
            {
                result.JobStatus = UploadResultInfo.JOB_STATUS_ERROR;
            }
            else if(result.JobWarnCount > 0)
            {
                result.JobStatus = UploadResultInfo.JOB_STATUS_WARNING;
            }
            else
            {
                result.JobStatus = UploadResultInfo.JOB_STATUS_SUCCESS;
                MemoryCacheHelper.ClearFeedCache(result.JobFeed);
                MemoryCacheHelper.ClearRootValuesCache(result.JobFeed);
            }

            // Builds one detail row per WARNING or ERROR entry and appends it to whatever
            // ErrorDetails already holds. JobDate is the value set above.
            foreach (JobStatusSegment segment in uploadJobInfoDetails)
            {
                if (segment.type == null)
                {
                    continue;
                }
                if (segment.type.Equals("WARNING", StringComparison.CurrentCultureIgnoreCase))
                {
                    UploadResultErrorDetail errorDetail = new UploadResultErrorDetail()
                    {
                        ErrorSeverity = "WARNING",
                        ErrorMessage = segment.message,
                        ErrorFeed = result.JobFeed,
                        JobDate = result.JobDate,
                        JobID = result.JobID
                    };
                    result.ErrorDetails.Add(errorDetail);
                }else if (segment.type.Equals("ERROR", StringComparison.CurrentCultureIgnoreCase))
                {
                    UploadResultErrorDetail errorDetail = new UploadResultErrorDetail()
                    {
                        ErrorSeverity = "ERROR",
                        ErrorMessage = segment.message,
                        ErrorFeed = result.JobFeed,
                        JobDate = result.JobDate,
                        JobID = result.JobID
                    };
                    result.ErrorDetails.Add(errorDetail);
                }
            }
        }

        protected override void Query()
        {
            // Nothing is requested for a missing result or a blank JobID. UpdateResults still
            // reloads a non-null result unchanged.
            if (result == null || string.IsNullOrWhiteSpace(result.JobID))
            {
                return;
            }

            if (result.IsTimeoutJobResult())
            {
                return;
            }

            try
            {
                // resStatus keeps the raw log text of the latest query. A parse exception, such as
                // malformed JSON, is logged with only its message.
                resStatus = QueryUploadStatus(result.JobID, Email, Password);
                ParseUploadStatus(resStatus);
            }
            catch (Exception e)
            {
                Helper.LogError("QueryUploadStatus failed, e=" + e.Message);
            }
        }

        protected override void UpdateResults()
        {
            UpdateJobStatus();
        }

        /// <summary>
        /// Passes the result object, possibly changed by Query, to the shared view model. A null
        /// result is skipped.
        /// </summary>
        private void UpdateJobStatus()
        {
            if (result == null)
            {
                return;
            }

            UploadStatusViewModel.GetInstance().ReloadUploadResult(result);
        }
    }
}
