/*
 * Fetches the parser list from the upload service while showing a marquee progress bar. Loading
 * the form captures the current synchronization context and starts a BackgroundWorker that calls
 * UploadService.GetParsers. On completion, the text of each config element in the result XML is
 * joined into ParserList; elements A and B give "A;B;". Success turns the bar green and shows the
 * list; failure turns it red and shows an error. Either way DialogResult becomes OK, which closes
 * a modally shown form, so callers tell the outcomes apart by whether ParserList is empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using MelnoRa.Data;
using MelnoRa.Exceptions;
using MIMICShared;


namespace MelnoRa.UI
{
    // delegate to set the parser list
    internal delegate void ParserUITask(string info, string error);

    /// <summary>
    /// A dialog that tells the user to wait until the list of parsers has been retrieved.
    /// </summary>
    public class UserWaitForm : Form
    {
        /// <summary>
        /// Stays empty unless at least one config element was returned.
        /// </summary>
        private string parserList;
        /// <summary>
        /// Captured in UserWaitFormLoad and reinstalled when the worker completes.
        /// </summary>
        private SynchronizationContext syncContext = null;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label statuslbl;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        public UserWaitForm()
        {
            // Assign completed method to BackgroundWorker event
            InitializeComponent();
            backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker1RunWorkerCompleted);

            // Replaces the designer's placeholder text before the form is shown.
            this.statuslbl.Text = "Requesting parser list from server...";
            parserList = string.Empty;
        }

        /// <summary>
        /// Return the parser list
        /// </summary>
        public string ParserList
        {
            get { return parserList; }
            private set { parserList = value; }
        }

        /// <summary>
        /// Once we've retrieved the parser list, this event is raised on another
        /// thread; we insure thread-safety when we set the parser list and set the 
        /// form to closed.
        /// </summary>
        private void BackgroundWorker1RunWorkerCompleted(object sender,
          RunWorkerCompletedEventArgs e)
        {
            // Makes the context captured at load the current one for AsyncOperationManager on this
            // thread.
            AsyncOperationManager.SynchronizationContext = syncContext;
            string infoMsg = string.Empty;
            string errorMsg = string.Empty;
            try
            {
                // A cancelled or failed worker leaves no Result to read, so it is reported as an
                // error without parsing.
                if (e.Cancelled || e.Error != null)
                {
                    errorMsg = "Unable to retrieve parser list";
                }
                else
                {
                    XmlDocument XMLDoc = new XmlDocument();
                    UploaderWebServiceResult result = (UploaderWebServiceResult)e.Result;
                    XMLDoc.LoadXml(result.Result);
                    // The leading // matches config elements anywhere in the document, not only
                    // under the root.
                    XmlNodeList Nodes = XMLDoc.DocumentElement.SelectNodes("//config");
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < Nodes.Count; i++)
                    {
                        // Every entry, the last included, is followed by a semicolon.
                        sb.Append(Nodes[i].InnerText).Append(";");
                    }
                    // An empty parser list is reported as an error, so ParserList stays empty.
                    if (Nodes.Count == 0)
                    {
                        errorMsg = "Empty parser list";
                    }
                    else
                    {
                        parserList = sb.ToString();
                        // Non-empty on success, which tells backgroundWorker1_UITask which branch
                        // to take.
                        infoMsg = parserList;
                    }

                }
            }
            catch (Exception exp)
            {
                // Unreadable XML or an unexpected result type ends here. Details go to the log and
                // the user sees the generic message.
                errorMsg = "Unable to retrieve parser list";
                Helper.LogError(exp);
            }
            
            //update UI thread
            if (InvokeRequired)
            {
                // BeginInvoke queues the update on the form's thread and returns without waiting.
                BeginInvoke(new ParserUITask(backgroundWorker1_UITask), new object[] { infoMsg, errorMsg });
            }
            else
            {
                backgroundWorker1_UITask(infoMsg, errorMsg);
            }
        }

        public void backgroundWorker1_UITask(string infoMsg, string errorMsg)
        {
            // Every failure path sets errorMsg and leaves infoMsg empty, so an empty infoMsg means
            // failure.
            if (!string.IsNullOrEmpty(infoMsg))
            {
                progressBar1.Style = ProgressBarStyle.Blocks;
                progressBar1.ForeColor = Color.Green;
                // Maximum is 50, so this fills the bar once the marquee stops.
                progressBar1.Value = progressBar1.Maximum;
                this.statuslbl.Text = infoMsg;
            }
            else
            {
                this.statuslbl.Text = errorMsg;
                progressBar1.Style = ProgressBarStyle.Blocks;
                progressBar1.ForeColor = Color.Red;
                progressBar1.Value = progressBar1.Maximum;
            }
            // Set on success and failure alike, so closing alone does not signal success.
            this.DialogResult = DialogResult.OK;
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Perform work to invoke web service
            UploaderWebServiceResult result = UploadService.Instance.GetParsers();

            // Pass the result back
            e.Result = result;
        }

        private void UserWaitFormLoad(object sender, EventArgs e)
        {
            // Runs on the UI thread at load, so the captured context belongs to that thread.
            syncContext = AsyncOperationManager.SynchronizationContext;

            // Start the work to contact the web service
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the label, the marquee progress bar and the worker, and hooks Load to
        /// UserWaitFormLoad, which starts the request.
        /// </summary>
        private void InitializeComponent()
        {
            this.statuslbl = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // statuslbl
            // 
            this.statuslbl.AutoSize = true;
            this.statuslbl.Location = new System.Drawing.Point(33, 28);
            this.statuslbl.Name = "statuslbl";
            this.statuslbl.Size = new System.Drawing.Size(35, 13);
            this.statuslbl.TabIndex = 0;
            this.statuslbl.Text = "label1";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(36, 62);
            this.progressBar1.Maximum = 50;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(293, 12);
            this.progressBar1.Step = 25;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 1;
            // 
            // UserWaitForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(374, 105);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.statuslbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserWaitForm";
            this.ShowInTaskbar = false;
            this.Text = "Pelvefen Commodity data parsers upload";
            this.Load += new System.EventHandler(this.UserWaitFormLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
