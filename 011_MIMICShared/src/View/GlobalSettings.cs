/*
 * A modal dialog that shows four on/off options as checkboxes and, on OK, writes them back and
 * saves them. The Load handler fills the checkboxes from GlobalSettingsUtils, replacing the
 * ToggleState defaults set in InitializeComponent. OK copies each checkbox into
 * GlobalSettingsUtils.GlobalSettings and then calls SaveGlobalSettings, while Cancel saves
 * nothing. Each button only sets DialogResult, which closes a form shown with ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI;
using Utilities;

namespace MIMICShared.View
{
    public class GlobalSettings : Form
    {
        private IContainer components;
        private RadButton radButtonCancel;
        private RadButton radButtonOK;
        private RadCheckBox radCheckBox1;
        private RadGroupBox radGroupBox1;
        private RadGroupBox radGroupBox2;
        private RadLabel radLabel1;
        private RadCheckBox radCheckBox2;
        private RadCheckBox radcbSynchronous;
        private RadCheckBox radCbReturnExcelError;
        private RadGroupBox radGroupBox4;

        public GlobalSettings()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Runs on the Load event, after InitializeComponent, so these values replace the
        /// designer's checkbox defaults.
        /// </summary>
        private void GlobalSettingsLoad(object sender, EventArgs e)
        {
            radCheckBox1.Checked = GlobalSettingsUtils.ForwardMimDataPoint;
            radCheckBox2.Checked = GlobalSettingsUtils.DisableRefreshErrMsg;
            radcbSynchronous.Checked = GlobalSettingsUtils.UseSychronousDataPoint;
            radCbReturnExcelError.Checked = GlobalSettingsUtils.ReturnNaAsExcelError;
        }


        /// <summary>
        /// All four fields are set before SaveGlobalSettings, because that call receives the whole
        /// settings object.
        /// </summary>
        private void radButtonOK_Click(object sender, EventArgs e)
        {
            GlobalSettingsUtils.GlobalSettings.ForwardMimDataPoint = radCheckBox1.Checked;
            GlobalSettingsUtils.GlobalSettings.DisableRefreshErrMsg = radCheckBox2.Checked;
            GlobalSettingsUtils.GlobalSettings.UseSychronousDataPoint = radcbSynchronous.Checked;
            GlobalSettingsUtils.GlobalSettings.ReturnNaAsExcelError = radCbReturnExcelError.Checked;
            GlobalSettingsUtils.SaveGlobalSettings(GlobalSettingsUtils.GlobalSettings);

            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Leaves GlobalSettingsUtils untouched, so any checkbox changes are discarded.
        /// </summary>
        private void radButtonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// BeginInit/EndInit and SuspendLayout/ResumeLayout bracket the property setup, so each
        /// control is laid out once its values are all set.
        /// </summary>
        private void InitializeComponent()
        {
            this.radButtonCancel = new RadButton();
            this.radButtonOK = new RadButton();
            this.radCheckBox1 = new RadCheckBox();
            this.radGroupBox1 = new RadGroupBox();
            this.radGroupBox4 = new RadGroupBox();
            this.radCbReturnExcelError = new RadCheckBox();
            this.radcbSynchronous = new RadCheckBox();
            this.radLabel1 = new RadLabel();
            this.radCheckBox2 = new RadCheckBox();
            this.radGroupBox2 = new RadGroupBox();
            ((ISupportInitialize)(this.radButtonCancel)).BeginInit();
            ((ISupportInitialize)(this.radButtonOK)).BeginInit();
            ((ISupportInitialize)(this.radCheckBox1)).BeginInit();
            ((ISupportInitialize)(this.radGroupBox1)).BeginInit();
            this.radGroupBox1.SuspendLayout();
            ((ISupportInitialize)(this.radGroupBox4)).BeginInit();
            this.radGroupBox4.SuspendLayout();
            ((ISupportInitialize)(this.radCbReturnExcelError)).BeginInit();
            ((ISupportInitialize)(this.radcbSynchronous)).BeginInit();
            ((ISupportInitialize)(this.radLabel1)).BeginInit();
            ((ISupportInitialize)(this.radCheckBox2)).BeginInit();
            ((ISupportInitialize)(this.radGroupBox2)).BeginInit();
            this.radGroupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // radButtonCancel
            // 
            this.radButtonCancel.Location = new Point(464, 10);
            this.radButtonCancel.Name = "radButtonCancel";
            this.radButtonCancel.Size = new Size(99, 28);
            this.radButtonCancel.TabIndex = 4;
            this.radButtonCancel.Text = "Cancel";
            this.radButtonCancel.Click += new EventHandler(this.radButtonCancel_Click);
            // 
            // radButtonOK
            // 
            this.radButtonOK.Location = new Point(359, 10);
            this.radButtonOK.Name = "radButtonOK";
            this.radButtonOK.Size = new Size(99, 28);
            this.radButtonOK.TabIndex = 3;
            this.radButtonOK.Text = "OK";
            this.radButtonOK.Click += new EventHandler(this.radButtonOK_Click);
            // 
            // radCheckBox1
            // 
            this.radCheckBox1.AutoSize = false;
            this.radCheckBox1.Location = new Point(19, 21);
            this.radCheckBox1.Name = "radCheckBox1";
            this.radCheckBox1.Size = new Size(236, 20);
            this.radCheckBox1.TabIndex = 5;
            this.radCheckBox1.Text = "Forward GetMIMDataPoint";
            this.radCheckBox1.ToggleState = ToggleState.On;
            // 
            // radGroupBox1
            // 
            this.radGroupBox1.AccessibleRole = AccessibleRole.Grouping;
            this.radGroupBox1.Controls.Add(this.radGroupBox4);
            this.radGroupBox1.Dock = DockStyle.Fill;
            this.radGroupBox1.FooterImageIndex = -1;
            this.radGroupBox1.FooterImageKey = "";
            this.radGroupBox1.HeaderImageIndex = -1;
            this.radGroupBox1.HeaderImageKey = "";
            this.radGroupBox1.HeaderMargin = new Padding(0);
            this.radGroupBox1.HeaderText = "";
            this.radGroupBox1.Location = new Point(0, 0);
            this.radGroupBox1.Name = "radGroupBox1";
            this.radGroupBox1.Padding = new Padding(2, 18, 2, 2);
            this.radGroupBox1.RootElement.Padding = new Padding(2, 18, 2, 2);
            this.radGroupBox1.Size = new Size(583, 146);
            this.radGroupBox1.TabIndex = 6;
            // 
            // radGroupBox4
            // 
            this.radGroupBox4.AccessibleRole = AccessibleRole.Grouping;
            this.radGroupBox4.Controls.Add(this.radCbReturnExcelError);
            this.radGroupBox4.Controls.Add(this.radCheckBox1);
            this.radGroupBox4.Controls.Add(this.radcbSynchronous);
            this.radGroupBox4.Controls.Add(this.radLabel1);
            this.radGroupBox4.Controls.Add(this.radCheckBox2);
            this.radGroupBox4.FooterImageIndex = -1;
            this.radGroupBox4.FooterImageKey = "";
            this.radGroupBox4.HeaderImageIndex = -1;
            this.radGroupBox4.HeaderImageKey = "";
            this.radGroupBox4.HeaderMargin = new Padding(0);
            this.radGroupBox4.HeaderText = "";
            this.radGroupBox4.Location = new Point(0, 0);
            this.radGroupBox4.Name = "radGroupBox4";
            this.radGroupBox4.Padding = new Padding(2, 18, 2, 2);
            this.radGroupBox4.RootElement.Padding = new Padding(2, 18, 2, 2);
            this.radGroupBox4.Size = new Size(583, 100);
            this.radGroupBox4.TabIndex = 9;
            // 
            // radCbReturnExcelError
            // 
            this.radCbReturnExcelError.AutoSize = false;
            this.radCbReturnExcelError.Location = new Point(261, 45);
            this.radCbReturnExcelError.Name = "radCbReturnExcelError";
            this.radCbReturnExcelError.Size = new Size(236, 20);
            this.radCbReturnExcelError.TabIndex = 5;
            this.radCbReturnExcelError.Text = "Return #N/A as Excel Error in BELDALORDataPoint";
            this.radCbReturnExcelError.ToggleState = ToggleState.On;
            // 
            // radcbSynchronous
            // 
            this.radcbSynchronous.AutoSize = false;
            this.radcbSynchronous.Location = new Point(19, 45);
            this.radcbSynchronous.Name = "radcbSynchronous";
            this.radcbSynchronous.Size = new Size(236, 20);
            this.radcbSynchronous.TabIndex = 5;
            this.radcbSynchronous.Text = "Use Synchronous BELDALORDataPoint";
            // 
            // radLabel1
            // 
            this.radLabel1.AutoSize = false;
            this.radLabel1.Font = new Font("Segoe UI", 7F, FontStyle.Bold);
            this.radLabel1.ForeColor = Color.Red;
            this.radLabel1.Location = new Point(19, 69);
            this.radLabel1.Name = "radLabel1";
            this.radLabel1.Size = new Size(370, 19);
            this.radLabel1.TabIndex = 6;
            this.radLabel1.Text = "Changes to Global Settings require Excel Restart.";
            // 
            // radCheckBox2
            // 
            this.radCheckBox2.AutoSize = false;
            this.radCheckBox2.Location = new Point(261, 21);
            this.radCheckBox2.Name = "radCheckBox2";
            this.radCheckBox2.Size = new Size(236, 20);
            this.radCheckBox2.TabIndex = 5;
            this.radCheckBox2.Text = "Disable Refresh Error Message";
            this.radCheckBox2.ToggleState = ToggleState.On;
            // 
            // radGroupBox2
            // 
            this.radGroupBox2.AccessibleRole = AccessibleRole.Grouping;
            this.radGroupBox2.Controls.Add(this.radButtonOK);
            this.radGroupBox2.Controls.Add(this.radButtonCancel);
            this.radGroupBox2.Dock = DockStyle.Bottom;
            this.radGroupBox2.FooterImageIndex = -1;
            this.radGroupBox2.FooterImageKey = "";
            this.radGroupBox2.HeaderImageIndex = -1;
            this.radGroupBox2.HeaderImageKey = "";
            this.radGroupBox2.HeaderMargin = new Padding(0);
            this.radGroupBox2.HeaderText = "";
            this.radGroupBox2.Location = new Point(0, 100);
            this.radGroupBox2.Name = "radGroupBox2";
            this.radGroupBox2.Padding = new Padding(2);
            this.radGroupBox2.RootElement.Padding = new Padding(2);
            this.radGroupBox2.Size = new Size(583, 46);
            this.radGroupBox2.TabIndex = 7;
            // 
            // GlobalSettings
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(583, 146);
            this.Controls.Add(this.radGroupBox2);
            this.Controls.Add(this.radGroupBox1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "GlobalSettings";
            this.Text = "Global Settings";
            this.Load += new EventHandler(this.GlobalSettingsLoad);
            ((ISupportInitialize)(this.radButtonCancel)).EndInit();
            ((ISupportInitialize)(this.radButtonOK)).EndInit();
            ((ISupportInitialize)(this.radCheckBox1)).EndInit();
            ((ISupportInitialize)(this.radGroupBox1)).EndInit();
            this.radGroupBox1.ResumeLayout(false);
            ((ISupportInitialize)(this.radGroupBox4)).EndInit();
            this.radGroupBox4.ResumeLayout(false);
            ((ISupportInitialize)(this.radCbReturnExcelError)).EndInit();
            ((ISupportInitialize)(this.radcbSynchronous)).EndInit();
            ((ISupportInitialize)(this.radLabel1)).EndInit();
            ((ISupportInitialize)(this.radCheckBox2)).EndInit();
            ((ISupportInitialize)(this.radGroupBox2)).EndInit();
            this.radGroupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
