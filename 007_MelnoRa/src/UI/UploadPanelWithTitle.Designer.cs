namespace MelnoRa.UI
{
    partial class UploadPanelWithTitle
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
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.uploadPanel1 = new MelnoRa.UI.UploadPanel();
            this.groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox
            // 
            this.groupBox.Controls.Add(this.uploadPanel1);
            this.groupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox.Location = new System.Drawing.Point(10, 10);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(571, 203);
            this.groupBox.TabIndex = 1;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "Upload";
            // 
            // uploadPanel1
            // 
            this.uploadPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uploadPanel1.Location = new System.Drawing.Point(3, 16);
            this.uploadPanel1.Name = "uploadPanel1";
            this.uploadPanel1.SelectedParser = null;
            this.uploadPanel1.SelectionText = "";
            this.uploadPanel1.Size = new System.Drawing.Size(565, 184);
            this.uploadPanel1.TabIndex = 1;
            this.uploadPanel1.UIState = MelnoRa.Model.UploadUIState.NONE;
            // 
            // UploadPanelWithTitle
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Controls.Add(this.groupBox);
            this.Name = "UploadPanelWithTitle";
            this.Padding = new System.Windows.Forms.Padding(10, 10, 10, 0);
            this.Size = new System.Drawing.Size(591, 223);
            this.groupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private UploadPanel uploadPanel1;
        private System.Windows.Forms.GroupBox groupBox;
    }
}
