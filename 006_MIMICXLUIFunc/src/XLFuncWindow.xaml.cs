/*
 * Shows a progress window that, once loaded with a MainViewModel as its data context, runs the
 * refresh work on a background thread held in a static field. That thread first lets the progress
 * climb toward 99. In direct mode it then polls the add-in until EPI progress finishes, and closes
 * the model unless the model is in CE mode. In CE mode it refreshes according to the model's
 * refresh mode. ProgressChanged uses a timer to raise the model's Progress one step per tick while
 * the thread is alive. Cancelling clears the counters, sets the shared cancel flag and closes the
 * dialog with false.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using MIMICShared;

using MIMICXLUIFunc.ViewModel;

using System.Timers;

using Application = System.Windows.Application;
using Timer = System.Timers.Timer;

namespace MIMICXLUIFunc
{
    /// <summary>
    /// XLFuncWindow.xaml 的交互逻辑
    /// </summary>
    public partial class XLFuncWindow : Window
    {
        /// <summary>
        /// The value the timer writes into model.Progress. It grows by progressTimerStep on each
        /// tick and goes back to 0 on cancel.
        /// </summary>
        private int progressStageCurrent = 0;
        private static int progressTimerStep = 1;
        private static int progressTimerInterval = 100;
        /// <summary>
        /// Ticks every 100 ms, so at a step of 1 the bar gains about 10 percent per second.
        /// </summary>
        private Timer timer = new Timer(progressTimerInterval);
        private int progressStageMax = 100;

        public static Thread RefreshTread = null;
        
        private static int progressPercentageTotalMax = 100;
        
        public XLFuncWindow() {
            InitializeComponent();
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e) {
            MainViewModel model = DataContext as MainViewModel;

            if (model == null) {
                return;
            }

            // Cleared before each run so that a cancel from an earlier opening does not carry
            // over.
            Helper.RefreshCancelled = false;

            // Only one refresh thread is kept, so a live thread from an earlier load is aborted
            // before it is replaced.
            if (RefreshTread != null && RefreshTread.IsAlive)
            {
                RefreshTread.Abort();
                RefreshTread = null;
            }
            RefreshTread = new Thread(() => {
                model.View = this;
                // Sets the ceiling to 99 (100 - 1). Starting from 0, the ticks write 1 through 99.
                // On the 100th tick the counter reaches 100, which is above 99, so the timer turns
                // itself off.
                ProgressChanged(model, progressPercentageTotalMax - 1);

                if (model.IsDirect) {
                    waitForEPIProgress();
                    if (!model.IsCE) {
                        model.CheckForDispose();
                        model.HandleClose(false);
                    }
                }
                
                if (model.IsCE) {

                    // SILENT and FORCED both run RefreshAll and NORMAL runs Refresh. Any other
                    // mode refreshes nothing.
                    if (model.RefreshMode == MIMICShared.RefreshMode.SILENT || model.RefreshMode == MIMICShared.RefreshMode.FORCED)
                    {
                        model.RefreshAll();
                    }
                    else if (model.RefreshMode == MIMICShared.RefreshMode.NORMAL)
                    { 
                        model.Refresh();
                    }
                }

            });
            RefreshTread.Start();
        }

        /// <summary>
        /// Update the loading bar based upon progress input.
        /// </summary>
        /// <param name="progressPercentage">The maximum progress percentage we've reached in this stage.</param>
        private void ProgressChanged(MainViewModel model, int progressPercentage) {
            //Prevent the timer from going back
            if (model == null ||model.Progress > progressPercentage) {
                timer.Enabled = false;
                return;
            }
            if(RefreshTread != null && RefreshTread.IsAlive) { // check to make sure the process is still running uninterrupted
                // A value of exactly 100 is written straight to Progress, and no timer handler is
                // added.
                if (progressPercentage == progressPercentageTotalMax)
                {
                    model.Progress = progressPercentageTotalMax;
                    return;
                }
                progressStageMax = progressPercentage;
                // Each call subscribes another handler to the same timer instance.
                timer.Elapsed += (object s, ElapsedEventArgs e) => {
                    if (model == null || model.Progress > progressPercentage) {
                        timer.Enabled = false;
                        return;
                    }
                    progressStageCurrent += progressTimerStep;
                    if (RefreshTread!= null && RefreshTread.IsAlive && progressStageCurrent <= progressStageMax) {
                        model.Progress = progressStageCurrent;
                    } else {
                        timer.Enabled = false;
                    }
                };
                timer.Enabled = true;
            }
        }

        private void ResetProgressStatus() {
            progressStageMax = 100;
            progressStageCurrent = 0;
            timer.Enabled = false;
        }

        private void waitForEPIProgress() {
            while (true)
            {
                // The loop ends only when EPIProgressFinished returns true. Until then it sleeps
                // one second per check.
                if (ExcelAddIn.RequestManagement.RequestStatus.EPIProgressFinished())
                {
                    ExcelAddIn.RequestManagement.RequestCacheController.AfterRibbonCall();
                    break;
                }
                Thread.Sleep(1000);
            }
        }

        private void CancelConnection(object sender, RoutedEventArgs e) {
            ResetProgressStatus();
            Helper.RefreshCancelled = true;
            // Setting DialogResult closes the window, and the caller sees false.
            this.DialogResult = false;
        }

    }
}
