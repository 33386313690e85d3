/*
 * Hosts the data upload window. It is a horizontal split: the top pane holds the upload panel and
 * a small image label that opens the upload settings, and the bottom pane holds the job list.
 * InitUI initialises both child controls and sets the caption from the configured upload
 * connection string. PostUIOpen then runs the job list's open-time task. When the settings dialog
 * reports a new upload host, the form reloads the parser list and refreshes both panels.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Utilities;

namespace MelnoRa.UI
{
    public class DataUploadForm : Form
    {
        /// <summary>
        /// This is the base caption; SetTitleFromConfig appends the upload connection string in
        /// parentheses after it.
        /// </summary>
        public static string APP_TITLE = "Pelvefen Add-In Data Upload";
        
        public DataUploadForm()
        {
            InitializeComponent();
            Text = APP_TITLE;

            FormClosing += new FormClosingEventHandler(DataUploadForm_FormClosing);

            this.FormClosed += new FormClosedEventHandler(DataUploadForm_FormClosed);
         
        }


        void DataUploadForm_FormClosed(object sender, FormClosedEventArgs e)
        {
           
        }

        /// <summary>
        /// Hides the window as soon as a close starts; e.Cancel is not set, so the close carries
        /// on.
        /// </summary>
        void DataUploadForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Hide();
        }

        private void uploadPanelWithTitle1_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The order is upload panel, then job list, then caption. The caption reads
        /// UploadService.Instance.Settings, so those settings must be loaded before this runs.
        /// </summary>
        public void InitUI()
        {
            this.GetUploadPanel().init();
            var jobQueuerList = GetJobListControl();
            jobQueuerList.init();
            SetTitleFromConfig();
        }

        /// <summary>
        /// With a connection string of "hostA" the caption becomes "Pelvefen Add-In Data Upload
        /// (hostA)", with two spaces before the parenthesis.
        /// </summary>
        public void SetTitleFromConfig()
        {
            this.Text = string.Format("{0}  ({1})", APP_TITLE, UploadService.Instance.Settings.ConnectionString4Upload);
        }

        /// <summary>
        /// called when open up the UI after Uploader.Instance.Init() is done
        /// </summary>
        public void PostUIOpen()
        {
            this.GetJobListControl().TaskOnWindowOpen(initialOpen:true);
        }

        public UploadPanel GetUploadPanel()
        {
            return uploadPanelWithTitle1.GetUploadPanel();
        }

        public JobListControl GetJobListControl()
        {
            return jobListPanelWithTitle1.GetJobListUI();
        }


        public void Upload_CompleteUITasks(string jobCompletionStatus)
        {
            Uploader.Instance.UploadController.OnSubmitComplete(jobCompletionStatus);
        }


 
        /// <summary>
        /// Handles clicks on the settings icon by showing UploadSetting modally. The handler only
        /// acts when UploaderHostChanged reports a new host.
        /// </summary>
        void RadLabel5Click(object sender, EventArgs e)
        {
            UploadSetting su = new UploadSetting();
            su.ShowDialog();
            if (su.UploaderHostChanged)
            {
                SetTitleFromConfig();

                // reset parser list
                
                Uploader.Instance.ParserList.Clear();
                // The shared wait form is reused unless it was never created or has been disposed,
                // since a disposed form cannot be shown again.
                if (Uploader.Instance.parserListForm == null
                   || Uploader.Instance.parserListForm.IsDisposed)
                {
                    Uploader.Instance.parserListForm = new UserWaitForm();
                }
                Uploader.Instance.parserListForm.StartPosition = FormStartPosition.CenterParent;
                Uploader.Instance.parserListForm.ShowDialog();
                // ParserList is read only after the modal wait form returns. InitParserList
                // receives it even when it is null or empty, and the error box comes after that.
                String result = Uploader.Instance.parserListForm.ParserList;
                Uploader.Instance.parserListForm.Close();
                Uploader.Instance.InitParserList(result);                           
                if (String.IsNullOrEmpty(result))
                {
                    MessageBox.Show("Unable to retrieve parser list from " + UploadService.Instance.Settings.ConnectionString4Upload, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    
                }
                // Refreshes the upload panel for the new host, then reruns the job list's
                // open-time task as PostUIOpen does.
                Uploader.Instance.MainForm.GetUploadPanel().AfterUploadHostChange();
                PostUIOpen();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the form: the splitter sits at 225 px with a width of 10, and the 26x26
        /// settings label is docked right in the top pane with RadLabel5Click on its Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataUploadForm));
            this.DataUploadContainer = new MelnoRa.UI.ExtendedSplitContainer();
            this.radLabel5 = new Telerik.WinControls.UI.RadLabel();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.uploadPanelWithTitle1 = new MelnoRa.UI.UploadPanelWithTitle();
            this.jobListPanelWithTitle1 = new MelnoRa.UI.JobListPanelWithTitle();
            ((System.ComponentModel.ISupportInitialize)(this.DataUploadContainer)).BeginInit();
            this.DataUploadContainer.Panel1.SuspendLayout();
            this.DataUploadContainer.Panel2.SuspendLayout();
            this.DataUploadContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).BeginInit();
            this.SuspendLayout();
            // 
            // DataUploadContainer
            // 
            this.DataUploadContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataUploadContainer.Location = new System.Drawing.Point(0, 0);
            this.DataUploadContainer.Name = "DataUploadContainer";
            this.DataUploadContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // DataUploadContainer.Panel1
            // 
            this.DataUploadContainer.Panel1.Controls.Add(this.radLabel5);
            this.DataUploadContainer.Panel1.Controls.Add(this.uploadPanelWithTitle1);
            // 
            // DataUploadContainer.Panel2
            // 
            this.DataUploadContainer.Panel2.Controls.Add(this.jobListPanelWithTitle1);
            this.DataUploadContainer.Size = new System.Drawing.Size(852, 623);
            this.DataUploadContainer.SplitterDistance = 225;
            this.DataUploadContainer.SplitterWidth = 10;
            this.DataUploadContainer.TabIndex = 0;
            // 
            // radLabel5
            // 
            this.radLabel5.Dock = System.Windows.Forms.DockStyle.Right;
            this.radLabel5.Image = ((System.Drawing.Image)(resources.GetObject("radLabel5.Image")));
            this.radLabel5.ImageIndex = 0;
            this.radLabel5.ImageKey = "radLabel5.Image.bmp";
            this.radLabel5.ImageList = this.imageList1;
            this.radLabel5.Location = new System.Drawing.Point(826, 0);
            this.radLabel5.Margin = new System.Windows.Forms.Padding(0);
            this.radLabel5.Name = "radLabel5";
            this.radLabel5.Size = new System.Drawing.Size(26, 26);
            this.radLabel5.TabIndex = 8;
            this.radLabel5.Click += new System.EventHandler(this.RadLabel5Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "radLabel5.Image.bmp");
            // 
            // uploadPanelWithTitle1
            // 
            this.uploadPanelWithTitle1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uploadPanelWithTitle1.Location = new System.Drawing.Point(0, 0);
            this.uploadPanelWithTitle1.Margin = new System.Windows.Forms.Padding(0);
            this.uploadPanelWithTitle1.Name = "uploadPanelWithTitle1";
            this.uploadPanelWithTitle1.Padding = new System.Windows.Forms.Padding(10, 10, 20, 3);
            this.uploadPanelWithTitle1.Size = new System.Drawing.Size(852, 225);
            this.uploadPanelWithTitle1.TabIndex = 0;
            this.uploadPanelWithTitle1.Load += new System.EventHandler(this.uploadPanelWithTitle1_Load);
            // 
            // jobListPanelWithTitle1
            // 
            this.jobListPanelWithTitle1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.jobListPanelWithTitle1.Location = new System.Drawing.Point(0, 0);
            this.jobListPanelWithTitle1.Name = "jobListPanelWithTitle1";
            this.jobListPanelWithTitle1.Padding = new System.Windows.Forms.Padding(10, 0, 10, 10);
            this.jobListPanelWithTitle1.Size = new System.Drawing.Size(826, 388);
            this.jobListPanelWithTitle1.TabIndex = 0;
            // 
            // DataUploadForm
            // 
            this.ClientSize = new System.Drawing.Size(852, 623);
            this.Controls.Add(this.DataUploadContainer);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataUploadForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.DataUploadContainer.Panel1.ResumeLayout(false);
            this.DataUploadContainer.Panel1.PerformLayout();
            this.DataUploadContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataUploadContainer)).EndInit();
            this.DataUploadContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;

        private ExtendedSplitContainer DataUploadContainer;

        private UploadPanelWithTitle uploadPanelWithTitle1;
        private JobListPanelWithTitle jobListPanelWithTitle1;

        private Telerik.WinControls.UI.RadLabel radLabel5;

        private System.Windows.Forms.ImageList imageList1;
    }
}
