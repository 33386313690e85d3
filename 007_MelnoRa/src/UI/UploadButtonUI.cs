/*
 * Wraps one submit button that passes the upload request to the shared upload controller. The
 * panel's state changes turn the button on and off through Enable.
 */
using System;
using System.Windows.Forms;
using MelnoRa.Model;

namespace MelnoRa.UI
{
    public partial class UploadButtonUI : UserControl
    {

        public UploadButtonUI()
        {
            InitializeComponent();
        }

        public void Enable(bool enable)
        {
            SubmitButton.Enabled = enable;
        }
        private void SubmitButton_Click(object sender, EventArgs e)
        {
            Uploader.Instance.UploadController.SubmitJob();
        }

        private void UploadButtonUI_Load(object sender, EventArgs e)
        {

        }
    }
}
