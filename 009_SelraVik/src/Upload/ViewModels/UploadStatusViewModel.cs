/*
 * View models for the upload status window and its error-details window. UploadStatusViewModel is
 * a single, lazily created instance whose observable list holds job results newest first. New
 * results go to the top, and an updated result replaces the entry with the same JobID; either way
 * the whole bound collection is rebuilt. A poller takes the first job still processing, which
 * counts one check against that job and marks it timed out once past the limit.
 * ProcessingShowErrorDetails opens the details window for a finished job that has details.
 */
using SelraVik.Upload.Models;
using SelraVik.Upload.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SelraVik.Upload.ViewModels
{
    public class UploadStatusErrorDetailsViewModel
    {
        public ObservableCollection<UploadResultErrorDetail> ErrorDetails { get; set; }

        public UploadStatusErrorDetailsViewModel()
        {
            ErrorDetails = new ObservableCollection<UploadResultErrorDetail>();
        }

        public void ClearErrorDetails()
        {
            ErrorDetails.Clear();
        }

        public void ReloadErrorDetails(List<UploadResultErrorDetail> errors)
        {
            ErrorDetails.Clear();
            foreach (var item in errors)
            {
                ErrorDetails.Add(item);
            }
        }

        /// <summary>
        /// Opens the default mail handler with the first detail's JobID in the subject. At least
        /// one detail must be loaded, otherwise the indexer throws.
        /// </summary>
        public void sendEmail()
        {
            System.Diagnostics.Process.Start("mailto:upload-support@vendor.example?Subject=Upload Issue:Job Id:" + this.ErrorDetails[0].JobID);
        }
    }

    public class UploadStatusViewModel
    {
        public ObservableCollection<UploadResultInfo> UploadResult { get; set; }

        /// <summary>
        /// Created on the first GetInstance call and shared after that.
        /// </summary>
        private static UploadStatusViewModel instance;

        private UploadStatusViewModel()
        {
            UploadResult = new ObservableCollection<UploadResultInfo>();
        }

        public static UploadStatusViewModel GetInstance()
        {
            if (instance == null)
            {
                instance = new UploadStatusViewModel();
            }
            return instance;
        }

        public void AddUploadResult(UploadResultInfo info)
        {
            var results = UploadResult.ToList();
            results.Insert(0, info);
            for (int i = 0; i < results.Count; i++)
            {
                // Adds one for every entry in the list, the new item included: with two results
                // already shown, the new result's UploadCount grows by 3.
                info.UploadCount += 1;
            }
            ReloadAllResults(results);
        }

        public void ReloadUploadResult(UploadResultInfo info)
        {
            var results = UploadResult.ToList();
            var index = 0;
            foreach (var item in results)
            {
                // Matches by JobID ignoring case. Failed jobs all share "-", so the first of those
                // is the one matched.
                if (item.JobID.Equals(info.JobID, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    break;
                }
                index++;
            }
            // A JobID that is not in the list leaves the list unchanged.
            if (index >= results.Count)
            {
                return;
            }
            results.RemoveAt(index);
            results.Insert(index, info);
            ReloadAllResults(results);
        }

        private void ReloadAllResults(List<UploadResultInfo> info)
        {
            // Clearing and re-adding raises the collection's change events, so bound views redraw
            // in the new order.
            UploadResult.Clear();
            foreach (var item in info)
            {
                UploadResult.Add(item);
            }
        }

        private UploadResultInfo GetUploadResultInfo(string jobId)
        {
            var results = UploadResult.ToList();
            var index = 0;
            foreach (var item in results)
            {
                if (item.JobID.Equals(jobId, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return results[index];
                }
                index++;
            }
            return null;
        }

        public int GetProcessingResultCount()
        {
            var count = 0;
            var results = UploadResult.ToList();
            foreach (var item in results)
            {
                if (item.JobStatus.Equals(UploadResultInfo.JOB_STATUS_PROCESSING))
                {
                    count++;
                }
            }
            return count;
        }

        public UploadResultInfo GetProcessingResults()
        {
            var results = UploadResult.ToList();
            // Results are newest first, so the most recently added processing job is returned, one
            // job per call.
            foreach (var item in results)
            {
                if (item.JobStatus.Equals(UploadResultInfo.JOB_STATUS_PROCESSING))
                {
                    item.CheckCount++;
                    // The item is still returned after being switched to the timeout status, and
                    // it carries that status on this call.
                    if (item.ExceedCheckCount())
                    {
                        item.JobStatus = UploadResultInfo.JOB_STATUS_TIMEOUT;
                    }
                    return item;
                }
            }
            return null;
        }

        public void ProcessingShowErrorDetails(UploadResultInfo result)
        {
            // Nothing opens for a null result, a job still processing, or a job without details.
            if (result == null || result.JobStatus.Equals(UploadResultInfo.JOB_STATUS_PROCESSING) || result.ErrorDetails.Count <= 0)
            {
                return;
            }
            var detailsView = new UploadStatusErrorDetails();
            detailsView.Show();
            detailsView.GetViewModel().ReloadErrorDetails(result.ErrorDetails);
        }
    }
}
