namespace MelnoRa.UI
{
    partial class UploadPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Form overrides dispose to clean up the component list.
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.jobUploadProgress1 = new MelnoRa.UI.JobUploadProgress();
            this.uploadButtonUI1 = new MelnoRa.UI.UploadButtonUI();
            this.uploadSelectionUI1 = new MelnoRa.UI.UploadSelectionUI();
            this.SuspendLayout();
            // 
            // jobUploadProgress1
            // 
            this.jobUploadProgress1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.jobUploadProgress1.Location = new System.Drawing.Point(0, 131);
            this.jobUploadProgress1.Name = "jobUploadProgress1";
            this.jobUploadProgress1.Size = new System.Drawing.Size(570, 67);
            this.jobUploadProgress1.TabIndex = 2;
            // 
            // uploadButtonUI1
            // 
            this.uploadButtonUI1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.uploadButtonUI1.Location = new System.Drawing.Point(0, 101);
            this.uploadButtonUI1.Name = "uploadButtonUI1";
            this.uploadButtonUI1.Size = new System.Drawing.Size(570, 30);
            this.uploadButtonUI1.TabIndex = 1;
            // 
            // uploadSelectionUI1
            // 
            this.uploadSelectionUI1.Dock = System.Windows.Forms.DockStyle.Top;
            this.uploadSelectionUI1.Location = new System.Drawing.Point(0, 0);
            this.uploadSelectionUI1.Name = "uploadSelectionUI1";
            this.uploadSelectionUI1.ParserStatusText = "";
            this.uploadSelectionUI1.SelectedParser = null;
            this.uploadSelectionUI1.SelectionStatusText = "";
            this.uploadSelectionUI1.SelectionText = "";
            this.uploadSelectionUI1.Size = new System.Drawing.Size(570, 90);
            this.uploadSelectionUI1.TabIndex = 0;
            // 
            // UploadPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.uploadButtonUI1);
            this.Controls.Add(this.jobUploadProgress1);
            this.Controls.Add(this.uploadSelectionUI1);
            this.Name = "UploadPanel";
            this.Size = new System.Drawing.Size(570, 198);
            this.ResumeLayout(false);

        }

        #endregion

        private UploadSelectionUI uploadSelectionUI1;
        private UploadButtonUI uploadButtonUI1;
        private JobUploadProgress jobUploadProgress1;
    }
}
