using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MelnoRa.Data;

namespace MelnoRa.UI
{
    /// <summary>
    /// The host's upload jobs, one row each (id, status, message), loaded on a worker; the
    /// selected job of the job controller is the row selected.
    /// </summary>
    public class JobListControl : UserControl
    {
        private DataGridView jobGrid;
        private Label jobListStatus;
        private BackgroundWorker jobListWorker;

        public JobListControl()
        {
            InitializeComponent();
            jobListWorker.DoWork += JobListWorkerDoWork;
            jobListWorker.RunWorkerCompleted += JobListWorkerRunWorkerCompleted;
        }

        public void init()
        {
            jobGrid.Rows.Clear();
            jobListStatus.Text = string.Empty;
        }

        /// <summary>
        /// Loads the list when the window opens; a first open selects no job of an earlier one.
        /// </summary>
        public void TaskOnWindowOpen(bool initialOpen)
        {
            if (initialOpen)
            {
                Uploader.Instance.JobController.SelectedJob = Job.NoId;
            }
            LoadJobs();
        }

        /// <summary>
        /// Asks the host for the job list, unless a request is still under way.
        /// </summary>
        public void LoadJobs()
        {
            if (!jobListWorker.IsBusy)
            {
                jobListStatus.Text = "Requesting job list from server...";
                jobListWorker.RunWorkerAsync();
            }
        }

        public void ShowJobs(List<Job> jobs, int selectedJob)
        {
            jobGrid.Rows.Clear();
            foreach (Job job in jobs)
            {
                int row = jobGrid.Rows.Add(job.Id, job.StatusCode.ToString(), job.Message);
                jobGrid.Rows[row].Selected = job.Id == selectedJob;
            }
        }

        private void JobListWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = Uploader.Instance.JobController.UploadService.GetAllJobs();
        }

        private void JobListWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var result = e.Error != null ? new UploaderWebServiceResult(string.Empty, e.Error.Message) : (UploaderWebServiceResult)e.Result;
            if (!string.IsNullOrEmpty(result.ExceptionMsg))
            {
                jobListStatus.Text = "Unable to retrieve job list: " + result.ExceptionMsg;
                return;
            }
            jobListStatus.Text = string.Empty;
            try
            {
                Uploader.Instance.JobController.UpdateJobs(result);
            }
            catch (System.Exception ex)
            {
                jobListStatus.Text = "Unable to read job list: " + ex.Message;
                MIMICShared.Helper.LogError(ex);
            }
        }

        private void InitializeComponent()
        {
            this.jobGrid = new DataGridView();
            this.jobListStatus = new Label();
            this.jobListWorker = new BackgroundWorker();
            ((ISupportInitialize)(this.jobGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // jobGrid
            // 
            this.jobGrid.AllowUserToAddRows = false;
            this.jobGrid.AllowUserToDeleteRows = false;
            this.jobGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.jobGrid.ColumnCount = 3;
            this.jobGrid.Columns[0].HeaderText = "Job ID";
            this.jobGrid.Columns[0].FillWeight = 15;
            this.jobGrid.Columns[1].HeaderText = "Status";
            this.jobGrid.Columns[1].FillWeight = 25;
            this.jobGrid.Columns[2].HeaderText = "Message";
            this.jobGrid.Columns[2].FillWeight = 60;
            this.jobGrid.Dock = DockStyle.Fill;
            this.jobGrid.Name = "jobGrid";
            this.jobGrid.ReadOnly = true;
            this.jobGrid.RowHeadersVisible = false;
            this.jobGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.jobGrid.TabIndex = 0;
            // 
            // jobListStatus
            // 
            this.jobListStatus.Dock = DockStyle.Bottom;
            this.jobListStatus.Name = "jobListStatus";
            this.jobListStatus.Size = new System.Drawing.Size(570, 20);
            this.jobListStatus.TabIndex = 1;
            // 
            // JobListControl
            // 
            this.Controls.Add(this.jobGrid);
            this.Controls.Add(this.jobListStatus);
            this.Name = "JobListControl";
            this.Size = new System.Drawing.Size(570, 300);
            ((ISupportInitialize)(this.jobGrid)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
