using System.Windows.Forms;

namespace ExcelAddIn.RequestManagement
{
    /// <summary>
    /// Drives ShowResultTask: a hidden form, made on Excel's main thread when the add-in is built, whose WinForms
    /// timer ticks on that thread every 500 ms (like RequestTask's sender) and lets ShowResultTask write the
    /// results that have arrived back into their cells.
    /// </summary>
    public class ShowResultFrm : Form
    {
        private readonly Timer timer = new Timer();

        public ShowResultFrm()
        {
            ShowInTaskbar = false;
            timer.Interval = 500;
            timer.Tick += (sender, e) => ShowResultTask.TimerTask();
            timer.Start();
        }

        /// <summary>Stops the ticks at shutdown (Connect.OnBeginShutdown, AutoClose).</summary>
        public void Stop()
        {
            timer.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
