namespace MIMICShared.View
{
    partial class RefreshSettingsFrm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.dtpEndTime = new System.Windows.Forms.DateTimePicker();
            this.dtpStartTime = new System.Windows.Forms.DateTimePicker();
            this.dtpRefreshTime = new System.Windows.Forms.DateTimePicker();
            this.cbRefreshAtTime = new System.Windows.Forms.CheckBox();
            this.refreshIntervalUnit = new System.Windows.Forms.ComboBox();
            this.refreshInterval = new System.Windows.Forms.NumericUpDown();
            this.cbAtInterval = new System.Windows.Forms.CheckBox();
            this.cbRefreshWhenOpen = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.refreshInterval)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.dtpEndTime);
            this.groupBox1.Controls.Add(this.dtpStartTime);
            this.groupBox1.Controls.Add(this.dtpRefreshTime);
            this.groupBox1.Controls.Add(this.cbRefreshAtTime);
            this.groupBox1.Controls.Add(this.refreshIntervalUnit);
            this.groupBox1.Controls.Add(this.refreshInterval);
            this.groupBox1.Controls.Add(this.cbAtInterval);
            this.groupBox1.Controls.Add(this.cbRefreshWhenOpen);
            this.groupBox1.Location = new System.Drawing.Point(43, 22);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(390, 302);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Advanced Refresh Options";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(71, 225);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "End Time";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(71, 193);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Start Time";
            // 
            // dtpEndTime
            // 
            this.dtpEndTime.CustomFormat = "MM/dd/yyyy HH:mm";
            this.dtpEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpEndTime.Location = new System.Drawing.Point(156, 225);
            this.dtpEndTime.Name = "dtpEndTime";
            this.dtpEndTime.ShowUpDown = true;
            this.dtpEndTime.Size = new System.Drawing.Size(150, 20);
            this.dtpEndTime.TabIndex = 7;
            // 
            // dtpStartTime
            // 
            this.dtpStartTime.CustomFormat = "MM/dd/yyyy HH:mm";
            this.dtpStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpStartTime.Location = new System.Drawing.Point(156, 193);
            this.dtpStartTime.Name = "dtpStartTime";
            this.dtpStartTime.ShowUpDown = true;
            this.dtpStartTime.Size = new System.Drawing.Size(150, 20);
            this.dtpStartTime.TabIndex = 6;
            // 
            // dtpRefreshTime
            // 
            this.dtpRefreshTime.CustomFormat = "MM/dd/yyyy  HH:mm";
            this.dtpRefreshTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpRefreshTime.Location = new System.Drawing.Point(67, 110);
            this.dtpRefreshTime.Name = "dtpRefreshTime";
            this.dtpRefreshTime.ShowUpDown = true;
            this.dtpRefreshTime.Size = new System.Drawing.Size(172, 20);
            this.dtpRefreshTime.TabIndex = 5;
            // 
            // cbRefreshAtTime
            // 
            this.cbRefreshAtTime.AutoSize = true;
            this.cbRefreshAtTime.Location = new System.Drawing.Point(53, 84);
            this.cbRefreshAtTime.Name = "cbRefreshAtTime";
            this.cbRefreshAtTime.Size = new System.Drawing.Size(186, 17);
            this.cbRefreshAtTime.TabIndex = 4;
            this.cbRefreshAtTime.Text = "Refresh workbook at specific time";
            this.cbRefreshAtTime.UseVisualStyleBackColor = true;
            // 
            // refreshIntervalUnit
            // 
            this.refreshIntervalUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.refreshIntervalUnit.FormattingEnabled = true;
            this.refreshIntervalUnit.Items.AddRange(new object[] {
            "Minutes",
            "Hours",
            "Days"});
            this.refreshIntervalUnit.Location = new System.Drawing.Point(156, 258);
            this.refreshIntervalUnit.Name = "refreshIntervalUnit";
            this.refreshIntervalUnit.Size = new System.Drawing.Size(107, 21);
            this.refreshIntervalUnit.TabIndex = 3;
            // 
            // refreshInterval
            // 
            this.refreshInterval.Location = new System.Drawing.Point(74, 259);
            this.refreshInterval.Name = "refreshInterval";
            this.refreshInterval.Size = new System.Drawing.Size(53, 20);
            this.refreshInterval.TabIndex = 2;
            this.refreshInterval.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // cbAtInterval
            // 
            this.cbAtInterval.AutoSize = true;
            this.cbAtInterval.Location = new System.Drawing.Point(53, 160);
            this.cbAtInterval.Name = "cbAtInterval";
            this.cbAtInterval.Size = new System.Drawing.Size(205, 17);
            this.cbAtInterval.TabIndex = 1;
            this.cbAtInterval.Text = "Refresh workbook in recurring interval";
            this.cbAtInterval.UseVisualStyleBackColor = true;
            // 
            // cbRefreshWhenOpen
            // 
            this.cbRefreshWhenOpen.AutoSize = true;
            this.cbRefreshWhenOpen.Location = new System.Drawing.Point(53, 36);
            this.cbRefreshWhenOpen.Name = "cbRefreshWhenOpen";
            this.cbRefreshWhenOpen.Size = new System.Drawing.Size(210, 17);
            this.cbRefreshWhenOpen.TabIndex = 0;
            this.cbRefreshWhenOpen.Text = "Refresh workbook upon opening Excel";
            this.cbRefreshWhenOpen.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(208, 347);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 27);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.BtnOkClick);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(346, 345);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 29);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancelClick);
            // 
            // RefreshSettingsFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(474, 403);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "RefreshSettingsFrm";
            this.Text = "Refresh Options";
            this.Load += new System.EventHandler(this.RefreshSettingsFrmLoad);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.refreshInterval)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox cbAtInterval;
        private System.Windows.Forms.CheckBox cbRefreshWhenOpen;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.NumericUpDown refreshInterval;
        private System.Windows.Forms.ComboBox refreshIntervalUnit;
        private System.Windows.Forms.DateTimePicker dtpRefreshTime;
        private System.Windows.Forms.CheckBox cbRefreshAtTime;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DateTimePicker dtpEndTime;
        private System.Windows.Forms.DateTimePicker dtpStartTime;
    }
}
