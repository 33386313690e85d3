/*
 * Shows upload progress with two bars placed on the same spot: a marquee bar while a job is being
 * created, and a full custom bar in green or red once the job ends. SetProgressBar switches
 * between the bars by state. The text for a finished job must be stored first with
 * SetJobStatusString.
 */
using MelnoRa.Model;
using MelnoRa.UI;
using System.Drawing;
using System.Windows.Forms;

namespace MelnoRa.UI
{
    public partial class UploadProgressBar : UserControl
    {
        string statusString=null;
        public UploadProgressBar()
        {
            InitializeComponent();
            // The custom bar stays hidden until a job finishes.
            customProgressBar1.Visible = false;
            statusString = string.Empty;
        }

        public void Init()
        {
            SetProgressBar(Progressbarstate.INIT);
        }

        public void SetJobStatusString(string s)
        {
            statusString = s;
        }

        public void SetProgressBar(Progressbarstate state)
        {
            switch (state)
            {
                case Progressbarstate.INIT:
                    progressBar1.Visible = false;
                    customProgressBar1.Visible = false;
                    progressbarstatus.Text = string.Empty;
                    progressbarstatus.ForeColor = Color.Black;
                    break;
                case Progressbarstate.UPLOADBEGIN:
                    progressBar1.Visible = true;
                    progressBar1.Style = ProgressBarStyle.Marquee;
                    progressBar1.ForeColor = Color.Green;
                    customProgressBar1.Visible = false;
                    progressbarstatus.Text = "Creating new job...";
                    progressbarstatus.ForeColor = Color.Black;
                    break;
                case Progressbarstate.SUCCESS:
                    progressBar1.Visible = false;
                    customProgressBar1.ForeColor = Color.Green;
                    customProgressBar1.Visible = true;
                    // SUCCESS does not reset the label colour, so after a FAIL the text stays red
                    // until INIT or UPLOADBEGIN sets it back to black.
                    progressbarstatus.Text = statusString;
                    break;
                case Progressbarstate.FAIL:
                    progressBar1.Visible = false;
                    customProgressBar1.ForeColor = Color.Red;
                    customProgressBar1.Visible = true;
                    progressbarstatus.Text = statusString;
                    progressbarstatus.ForeColor = Color.Red;
                    break;
                // Any other state leaves the display untouched.
                default:
                    break;
            }
        }
    }
}
