using System;
using System.Windows.Threading;
using SelraVik.Upload.Models;
using SelraVik.Upload.ViewModels;
using SelraVik.Utils;

namespace SelraVik.Upload
{
    /// <summary>
    /// Shared poller of the upload jobs still processing: every few seconds it queues one status
    /// check for the first processing job in the status list. Started and stopped by the windows
    /// that show the upload status; BatchUpload starts it too.
    /// </summary>
    public class CheckUploadStatusTask
    {
        /// <summary>
        /// 360 checks (UploadResultInfo's limit) at 5 seconds each give a job 30 minutes.
        /// </summary>
        private static readonly TimeSpan CHECK_INTERVAL = TimeSpan.FromSeconds(5);

        private static CheckUploadStatusTask instance;
        private static readonly object lockObj = new object();

        private readonly DispatcherTimer timer;
        private string email;
        private string password;

        private CheckUploadStatusTask()
        {
            timer = new DispatcherTimer { Interval = CHECK_INTERVAL };
            timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// The one shared task; the credentials given replace the ones used by the next checks.
        /// </summary>
        public static CheckUploadStatusTask GetInstance(string email, string password)
        {
            lock (lockObj)
            {
                if (instance == null)
                {
                    instance = new CheckUploadStatusTask();
                }
                instance.email = email;
                instance.password = password;
                return instance;
            }
        }

        public void StartTask()
        {
            if (!timer.IsEnabled)
            {
                timer.Start();
            }
        }

        public void StopTask()
        {
            timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            CheckNextProcessingJob();
        }

        /// <summary>
        /// Queues a status check of the first job still processing; does nothing when none is.
        /// </summary>
        public void CheckNextProcessingJob()
        {
            UploadStatusViewModel statusViewModel = UploadStatusViewModel.GetInstance();
            if (statusViewModel.GetProcessingResultCount() <= 0)
            {
                return;
            }
            UploadResultInfo result = statusViewModel.GetProcessingResults();
            if (result == null)
            {
                return;
            }
            UploadStatusChecker checker = new UploadStatusChecker(result, email, password);
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_UPLOAD_CHECK_STATUS, checker);
        }
    }
}
