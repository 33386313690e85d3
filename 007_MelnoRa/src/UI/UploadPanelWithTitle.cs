/*
 * Frames the upload panel in a titled group box. The title is made bold, and the inner panel gets
 * the original regular font so its controls stay regular.
 */
using System.Windows.Forms;

namespace MelnoRa.UI
{
    public partial class UploadPanelWithTitle : UserControl
    {

        public UploadPanelWithTitle()
        {
            InitializeComponent();
            var regularFont = groupBox.Font;
            groupBox.Font = new System.Drawing.Font(regularFont, System.Drawing.FontStyle.Bold);
            uploadPanel1.Font = regularFont;
        }

        public UploadPanel GetUploadPanel()
        {
            return uploadPanel1;
        }
    }
}
