using System;
using System.Collections.Generic;
using MelnoRa.Data;
using MelnoRa.UI;

namespace MelnoRa
{
    /// <summary>
    /// The job list: the jobs of the host's last reply and the job to select in the window.
    /// </summary>
    public class JobController
    {
        public JobController()
        {
            SelectedJob = Job.NoId;
            Jobs = new List<Job>();
        }

        public UploadService UploadService
        {
            get { return UploadService.Instance; }
        }

        /// <summary>
        /// The id of the job to select in the list (Job.NoId for none).
        /// </summary>
        public int SelectedJob { get; set; }

        /// <summary>
        /// Whether the last upload created a job.
        /// </summary>
        public bool DataUploaded { get; set; }

        public List<Job> Jobs { get; private set; }

        /// <summary>
        /// Takes the jobs of a job-list reply and shows them in the window, when it is open.
        /// </summary>
        public void UpdateJobs(UploaderWebServiceResult result)
        {
            Jobs = Job.ParseJobs(result.Result);
            if (Uploader.Instance.IsFormHidden())
            {
                return;
            }
            JobListControl list = Uploader.Instance.MainForm.GetJobListControl();
            List<Job> jobs = Jobs;
            int selected = SelectedJob;
            if (list.InvokeRequired)
            {
                list.BeginInvoke(new Action(() => list.ShowJobs(jobs, selected)));
            }
            else
            {
                list.ShowJobs(jobs, selected);
            }
        }
    }
}
