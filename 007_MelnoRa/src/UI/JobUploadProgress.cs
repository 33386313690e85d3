using System.Windows.Forms;

namespace MelnoRa.UI
{
    /// <summary>
    /// The strip under the submit button that holds the upload's progress bar and status.
    /// </summary>
    public class JobUploadProgress : UserControl
    {
        private UploadProgressBar uploadProgressBar1;

        public JobUploadProgress()
        {
            this.uploadProgressBar1 = new UploadProgressBar();
            this.SuspendLayout();
            this.uploadProgressBar1.Dock = DockStyle.Fill;
            this.uploadProgressBar1.Name = "uploadProgressBar1";
            this.uploadProgressBar1.TabIndex = 0;
            this.Controls.Add(this.uploadProgressBar1);
            this.Name = "JobUploadProgress";
            this.Size = new System.Drawing.Size(570, 67);
            this.ResumeLayout(false);
        }

        public UploadProgressBar GetProgressBar()
        {
            return uploadProgressBar1;
        }
    }
}
