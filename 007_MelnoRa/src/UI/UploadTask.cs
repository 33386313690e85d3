/*
 * Runs uploads and the follow-up job polling off the UI thread. upload hands an UploadData to one
 * BackgroundWorker, which calls UploadService.UploadData. On completion the returned job ID is
 * selected and, if the user asked for a notice, queued in a pending list while a 5-second timer
 * starts. Each timer tick, while jobs are pending, starts a second worker that fetches all jobs.
 * That worker's completion parses the job XML, removes finished pending jobs, and either posts a
 * status message or refreshes the job grid. The pending list is guarded by lockObj and timer
 * start/stop by timerLockObj, because ticks arrive on thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using System.Xml;
using Utilities;
using MelnoRa.Exceptions;
using MIMICShared;
using MelnoRa.Data;
using MelnoRa.UI;

namespace MelnoRa.UI
{
    public class UploadTask
    {
        /// <summary>
        /// Runs one upload at a time. upload refuses new work while it is busy.
        /// </summary>
        BackgroundWorker UploadBGWorker;

        BackgroundWorker pendingJobListWorker;

        /// <summary>
        /// IDs of jobs awaiting a finish notice. Entries are added only through AddToPendingList,
        /// so none repeats.
        /// </summary>
        private List<int> pendingJobList = new List<int>();

        /// <summary>
        /// Static, so it is shared by every UploadTask instance.
        /// </summary>
        private static object lockObj = new object();

        private static object timerLockObj = new object();

        public System.Timers.Timer pendingJobListTimer;

        public UploadTask()
        {
            UploadBGWorker = new BackgroundWorker();
            pendingJobListWorker = new BackgroundWorker();
            pendingJobListTimer = new System.Timers.Timer();

            UploadBGWorker.DoWork += new DoWorkEventHandler(UploadBGWorker_DoWork);
            UploadBGWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UploadBGWorker_RunWorkerCompleted);

            pendingJobListWorker.DoWork += new DoWorkEventHandler(pendingJobListWorker_DoWork);
            pendingJobListWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(pendingJobListWorker_RunWorkerCompleted);
            // Run pending job list every 5 seconds
            pendingJobListTimer.Interval = 5000;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
            pendingJobListTimer.Elapsed += new ElapsedEventHandler(pendingJobListTimer_Tick);
        }

        public bool upload(UploadData data)
        {
            // A second call during an upload returns false instead of queuing, and the caller's
            // data is not sent.
            if (UploadBGWorker.IsBusy)
            {
                return false;
            }
            UploadBGWorker.RunWorkerAsync(data);

            return true;
        }

        #region Uploading

        private void UploadBGWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is UploadData)
            {
                // Data to upload specifically for the UI
                UploadData data = e.Argument as UploadData;

                // Perform work to invoke web service
                UploaderWebServiceResult result = UploadService.Instance.UploadData(data.UploadContent, data.Parsername);
                // The worker copies these request settings onto the result so the completion
                // handler sees them without the original UploadData.
                result.Context = data.Context;
                result.NotifyUser = data.Notify;
                e.Result = result;
            }
        }

        private void UploadBGWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }

            UploaderWebServiceResult result = null;
            if (e.Error != null)
            {
                // A thrown upload becomes a result whose Result is Job.NoId as text and whose
                // ExceptionMsg holds the error, so the code below treats both paths alike.
                result = new UploaderWebServiceResult(Job.NoId.ToString(AddinConstants.MIMIC_FORMATPROVIDER), e.Error.Message);
            }
            else
            {
                result = e.Result as UploaderWebServiceResult;
            }

            // Invoke the custom code
            string infoMsg = result.ExceptionMsg;
            // When Result is "-1", no job is selected or queued and the UI receives ExceptionMsg
            // unchanged.
            if (result.Result != "-1")
            {
                // Any other Result is read as the new job's ID, e.g. "42" selects job 42 in the
                // job controller.
                int jobId = int.Parse(result.Result, AddinConstants.MIMIC_FORMATPROVIDER);
                Uploader.Instance.JobController.SelectedJob = jobId;
                if (result.NotifyUser)
                {
                    // Enter to pending job list and go on
                    AddToPendingList(jobId);
                    // Starting an already running timer is a no-op here, so several uploads share
                    // one polling loop.
                    StartTimer();
                }

                // success
                infoMsg = string.Format("Job Created. Job ID is {0}", jobId);

            }

            // To update UI. Return if window is hidden.
            if (!Uploader.Instance.IsFormHidden() && !Uploader.Instance.MainForm.IsDisposed)
            {
                DataUploadForm _form = Uploader.Instance.MainForm;
                // RunWorkerCompleted runs on the context that was current when RunWorkerAsync was
                // called, which need not be the form's thread.
                if (_form.InvokeRequired)
                {
                    _form.BeginInvoke(new Action<string>(_form.Upload_CompleteUITasks), infoMsg);
                }
                else
                {
                    _form.Upload_CompleteUITasks(infoMsg);
                }
            }
        }
        #endregion

        #region Job list Task

        private void pendingJobListWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    return;
                }

                UploaderWebServiceResult result = null;
                if (e.Error != null)
                {
                    // An error result has a non-empty ExceptionMsg, so the timer check below is
                    // skipped and ParseJobResult does nothing with it.
                    result = new UploaderWebServiceResult(string.Empty, e.Error.Message);
                }
                else
                {
                    result = e.Result as UploaderWebServiceResult;
                }

                // Check if there is any exception happened formerly
                if (string.IsNullOrEmpty(result.ExceptionMsg))
                {
                    // Checked before ParseJobResult, so it sees the list as it stood before this
                    // result removed any finished jobs.
                    if (IsPendingListEmpty())
                    {
                        // Stop the timer if pending job list is empty
                        StopTimer();
                    }
                }
                ParseJobResult(result);
            }
            catch(Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Fetches every job in one call. ParseJobResult picks out the pending ones.
        /// </summary>
        private void pendingJobListWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Perform work to invoke web service
            UploaderWebServiceResult result = Uploader.Instance.JobController.UploadService.GetAllJobs();

            // Pass the result back
            e.Result = result;
        }

        private void pendingJobListTimer_Tick(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Ticks with nothing pending send no request.
                if (!IsPendingListEmpty())
                {
                    RunJobListTask();
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        public void RunJobListTask()
        {
            // A tick that finds the previous poll still running is dropped rather than queued.
            if (!pendingJobListWorker.IsBusy)
            {
                pendingJobListWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Check if the job is finished, if so, check if the UI window is open,
        /// if it is, inform the UI to refresh aka load the grid again
        /// otherwise, do nothing
        /// </summary>
        /// <param name="result"></param>
        private bool ParseJobResult(UploaderWebServiceResult result)
        {
            // Becomes true once at least one pending job is found finished in this result.
            bool listRefreshed = false;
            try
            {
                if (string.IsNullOrEmpty(result.ExceptionMsg))
                {
                    string xmlResult = result.Result;
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xmlResult);
                    // Matches job elements under a jobs element at any depth in the returned XML.
                    System.Xml.XmlNodeList jobNodes = doc.SelectNodes("//jobs/job");
                    bool isUpdated = false;

                    foreach (XmlNode job in jobNodes)
                    {
                        // A missing id falls back to Job.NoId. A missing code gives -1, the value
                        // shared by JOB_NEW and UNKNOWN.
                        int id = CommonUtils.GetIntValue(job.SelectSingleNode("id"), Job.NoId);
                        JobStatusCode code = (JobStatusCode)CommonUtils.GetIntValue(job.SelectSingleNode("jobstatus/code"), -1);

                        // Job is in the pending list and is finished, notify the user about the status
                        if (this.pendingJobList.Contains(id) && Job.IsJobFinished(code))
                        {
                            listRefreshed = true;
                            this.RemoveFromPendingList(id);
                            Uploader.Instance.JobController.SelectedJob = id;
                            // With the form hidden there is no grid to refresh, so the outcome
                            // goes to the status text.
                            if (!Uploader.Instance.IsFormVisible())
                            {
                                // Most likely job successful, or running, parse it the message from the web service
                                System.Xml.XmlNode xmlList = job.SelectSingleNode("jobstatus/message");
                                // A message "Job completed" becomes "Job ID 42 completed". With no
                                // message element the text is "Job ID 42 finished.".
                                string content = xmlList == null ? " finished." : xmlList.InnerText.Replace("Job", string.Empty);
                                string result_msg = "Job ID " + id.ToString() + content;
                                Uploader.Instance.SetStatus(result_msg);
                            }
                            else
                            {
                                // The whole result is handed to UpdateJobs once, even if several
                                // pending jobs finished in this response.
                                if (!isUpdated)
                                {
                                    Uploader.Instance.JobController.UpdateJobs(result);
                                    isUpdated = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Helper.LogError(ex);
                // Malformed XML or any other failure is logged and reported as no refresh, even if
                // some jobs were already removed above.
                return false;
            }
            return listRefreshed;
        }

        #endregion

        /// <summary>
        /// Returns the same instance exposed by the public pendingJobListTimer field.
        /// </summary>
        public System.Timers.Timer GetPendingJobListTimer()
        {
            return pendingJobListTimer;
        }

        public void AddToPendingList(int jobid)
        {
            lock (lockObj)
            {
                // Skipping duplicates keeps each ID in the list at most once, so a single Remove
                // clears it.
                if (!pendingJobList.Contains(jobid))
                {
                    this.pendingJobList.Add(jobid);
                }
            }
        }


        public void RemoveFromPendingList(int jobid)
        {
            lock (lockObj)
            {
                if (pendingJobList.Contains(jobid))
                {
                    this.pendingJobList.Remove(jobid);
                }
            }
        }

        public bool IsPendingListEmpty()
        {
            lock (lockObj)
            {
                // Read under the same lock as Add and Remove, so the count reflects a finished
                // update.
                return pendingJobList.Count == 0;
            }
        }
        public void StopTimer()
        {
            lock (timerLockObj)
            {
                // Stop is called only when the timer runs. The lock serialises the upload and
                // polling completion paths.
                if (pendingJobListTimer.Enabled)
                {
                    this.pendingJobListTimer.Stop();
                }
            }
        }
        /// <summary>
        /// Start Timer if it is not started
        /// </summary>
        public void StartTimer()
        {
            lock (timerLockObj)
            {
                // Start is called only when the timer is stopped, so a running interval is not
                // restarted.
                if (!pendingJobListTimer.Enabled)
                {
                    this.pendingJobListTimer.Start();
                }
            }
        }

    }

}
