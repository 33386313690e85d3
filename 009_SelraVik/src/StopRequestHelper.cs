using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace SelraVik
{
    /// <summary>
    /// Modal busy window with a running waiting bar and an optional Stop button.
    /// </summary>
    public class StopRequest : Form
    {
        private IContainer components;
        private Button btnStopRequest;
        private RadWaitingBar radWaitingBar1;
        /// <summary>
        /// Initializes a new instance of the <see cref="StopRequest" /> class.
        /// </summary>
        /// <param name="enableStop">Whether the stop button is shown.</param>
        public StopRequest(bool enableStop = true)
        {
            InitializeComponent();
            radWaitingBar1.StartWaiting();
            btnStopRequest.Visible = enableStop;
            if (!enableStop)
            {
                // Shrinks the form to cut off the area where the hidden button sits.
                Height = 105;
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnStopRequest control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void BtnStopRequestClick(object sender, System.EventArgs e)
        {
            // Setting DialogResult on a modally shown form closes it, and ShowDialog returns
            // Cancel.
            DialogResult = DialogResult.Cancel;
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            btnStopRequest = new System.Windows.Forms.Button();
            radWaitingBar1 = new Telerik.WinControls.UI.RadWaitingBar();
            ((System.ComponentModel.ISupportInitialize)(radWaitingBar1)).BeginInit();
            SuspendLayout();
            // 
            // btnStopRequest
            // 
            btnStopRequest.Location = new System.Drawing.Point(55, 97);
            btnStopRequest.Name = "btnStopRequest";
            btnStopRequest.Size = new System.Drawing.Size(150, 30);
            btnStopRequest.TabIndex = 1;
            btnStopRequest.Text = "Stop Request";
            btnStopRequest.UseVisualStyleBackColor = true;
            btnStopRequest.Click += new System.EventHandler(BtnStopRequestClick);
            // 
            // radWaitingBar1
            // 
            radWaitingBar1.Location = new System.Drawing.Point(55, 26);
            radWaitingBar1.Name = "radWaitingBar1";
            radWaitingBar1.Size = new System.Drawing.Size(150, 30);
            radWaitingBar1.TabIndex = 2;
            radWaitingBar1.Text = "radWaitingBar1";
            radWaitingBar1.WaitingIndicatorSize = new System.Drawing.Size(50, 30);
            // 
            // StopRequest
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(260, 158);
            ControlBox = false;
            Controls.Add(radWaitingBar1);
            Controls.Add(btnStopRequest);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "StopRequest";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Processing...";
            ((System.ComponentModel.ISupportInitialize)(radWaitingBar1)).EndInit();
            ResumeLayout(false);
        }
        #endregion        
    }

    /// <summary>
    ///     HelperClass for showing and disposing stop request dialog
    /// </summary>
    public class StopRequestHelper
    {
        /// <summary>
        /// Static, so all helper instances share one dialog. A later Show replaces the reference,
        /// and Close then acts only on the newest dialog.
        /// </summary>
        private static StopRequest _stopRequest;

        /// <summary>
        ///     Optional action used instead of the default stop request dialog when showing.
        /// </summary>
        public System.Action ShowStopRequest;

        /// <summary>
        ///     Optional action used instead of the default stop request dialog when closing.
        /// </summary>
        public System.Action<string, bool> CloseStopRequest;

        /// <summary>
        ///     Shows the stop request window.
        /// </summary>
        public void Show()
        {
            if (ShowStopRequest != null)
            {
                // The show and close overrides are checked separately, so setting only one pairs a
                // custom step with the default dialog.
                ShowStopRequest();
                return;
            }
            _stopRequest = new StopRequest(false);
            // ShowDialog blocks this call until the form closes. Close has to be reached while the
            // dialog runs.
            _stopRequest.ShowDialog();
        }

        /// <summary>
        ///     Hides the instance of the stop request form that is currently shown.
        /// </summary>
        /// <param name="errorMessage">The error message handed to the close action.</param>
        /// <param name="displayError">Whether the close action should display the error.</param>
        public void Close(string errorMessage = "", bool displayError = true)
        {
            if (CloseStopRequest != null)
            {
                CloseStopRequest(errorMessage, displayError);
                return;
            }
            // On the default path errorMessage and displayError are ignored. If Show was never
            // called, this does nothing.
            if (_stopRequest != null)
            {
                _stopRequest.Visible = false;
                _stopRequest.Close();
            }
        }
    }
}
