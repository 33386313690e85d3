using MelnoRa.UI;

namespace MelnoRa.UI
{
    partial class UploadProgressBar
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
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.progressbarstatus = new System.Windows.Forms.Label();
            this.customProgressBar1 = new MelnoRa.UI.CustomProgressBar();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.progressBar1.Location = new System.Drawing.Point(3, 27);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(383, 14);
            this.progressBar1.Step = 40;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 12;
            // 
            // progressbarstatus
            // 
            this.progressbarstatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.progressbarstatus.AutoSize = true;
            this.progressbarstatus.Location = new System.Drawing.Point(5, 8);
            this.progressbarstatus.Name = "progressbarstatus";
            this.progressbarstatus.Size = new System.Drawing.Size(0, 13);
            this.progressbarstatus.TabIndex = 13;
            // 
            // customProgressBar1
            // 
            this.customProgressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.customProgressBar1.ForeColor = System.Drawing.Color.Green;
            this.customProgressBar1.Location = new System.Drawing.Point(2, 27);
            this.customProgressBar1.Name = "customProgressBar1";
            this.customProgressBar1.Size = new System.Drawing.Size(384, 14);
            this.customProgressBar1.TabIndex = 11;
            this.customProgressBar1.Value = 100;
            // 
            // UploadProgressBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progressbarstatus);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.customProgressBar1);
            this.Name = "UploadProgressBar";
            this.Size = new System.Drawing.Size(396, 55);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar progressBar1;
        private CustomProgressBar customProgressBar1;
        private System.Windows.Forms.Label progressbarstatus;
    }
}
