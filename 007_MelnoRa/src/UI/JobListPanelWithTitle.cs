using System.Windows.Forms;

namespace MelnoRa.UI
{
    /// <summary>
    /// The job list in a group box titled "Jobs", as the upload panel sits in UploadPanelWithTitle.
    /// </summary>
    public class JobListPanelWithTitle : UserControl
    {
        private GroupBox groupBox;
        private JobListControl jobListControl1;

        public JobListPanelWithTitle()
        {
            InitializeComponent();
            var regularFont = groupBox.Font;
            groupBox.Font = new System.Drawing.Font(regularFont, System.Drawing.FontStyle.Bold);
            jobListControl1.Font = regularFont;
        }

        public JobListControl GetJobListUI()
        {
            return jobListControl1;
        }

        private void InitializeComponent()
        {
            this.groupBox = new GroupBox();
            this.jobListControl1 = new JobListControl();
            this.groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox
            // 
            this.groupBox.Controls.Add(this.jobListControl1);
            this.groupBox.Dock = DockStyle.Fill;
            this.groupBox.Name = "groupBox";
            this.groupBox.TabIndex = 0;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "Jobs";
            // 
            // jobListControl1
            // 
            this.jobListControl1.Dock = DockStyle.Fill;
            this.jobListControl1.Name = "jobListControl1";
            this.jobListControl1.TabIndex = 0;
            // 
            // JobListPanelWithTitle
            // 
            this.Controls.Add(this.groupBox);
            this.Name = "JobListPanelWithTitle";
            this.Size = new System.Drawing.Size(826, 388);
            this.groupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
