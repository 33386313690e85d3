/*
 * Dialog that edits the uploader host. It shows the current value on load. On OK it stores a new
 * host through the shared helper and records in UploaderHostChanged whether the host changed.
 */
using System;
using System.Windows.Forms;

namespace MelnoRa.UI
{
    public partial class UploadSetting : Form
    {
        private string _URLOnEnter=null;

        public bool UploaderHostChanged { get; set; }

        public UploadSetting()
        {
            InitializeComponent();
        }

        private void UploadSettingLoad(object sender, EventArgs e)
        {
            _URLOnEnter = UploadService.Instance.Settings.ConnectionString4Upload;
            textBox1.Text = _URLOnEnter;

        }

        private void RadButtonOkClick(object sender, EventArgs e)
        {
            //Only update URL when changed
            string URLUpdated = textBox1.Text.Trim();
            // A host counts as changed only if it is non-empty and differs from the loaded value,
            // ignoring case. Blank input saves nothing, yet the dialog still returns OK.
            if (!string.IsNullOrEmpty(URLUpdated) && 
                !URLUpdated.Equals(_URLOnEnter, StringComparison.CurrentCultureIgnoreCase))
            {
                MIMICShared.Helper.Url4Uploader = URLUpdated;
                MIMICShared.Helper.SaveUploaderHostUrlToFile(URLUpdated);
                UploaderHostChanged = true;
            }
            else if (string.IsNullOrEmpty(MIMICShared.Helper.Url4Uploader) && !string.IsNullOrEmpty(URLUpdated))
            {
                // Reached when the text matches the loaded value but the helper holds no host yet,
                // so the host is saved without flagging a change.
                MIMICShared.Helper.Url4Uploader = URLUpdated;
                MIMICShared.Helper.SaveUploaderHostUrlToFile(URLUpdated);
            }
            
            DialogResult = DialogResult.OK;
        }

        private void RadButtonCancelClick(object sender, EventArgs e)
        {
            // Cancel reports DialogResult.No, not DialogResult.Cancel.
            DialogResult = DialogResult.No;
        }


    }
}
