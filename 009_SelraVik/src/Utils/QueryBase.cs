/*
 * Base for dialog queries that run Query and then UpdateResults, optionally under a DevExpress
 * splash screen with a progress bar and with the view model's window disabled meanwhile.
 * ManagedQuery starts a run by disabling the window, showing the splash and calling Query.
 * ManagedProgressChanged and ManagedUpdateResults are the later steps; they log errors instead of
 * rethrowing, and ManagedUpdateResults re-enables the window and closes the splash. Progress below
 * 100 is not set directly but animated by a timer, one point every 100 ms, up to the reported
 * value. QuerySynchronously runs all three steps in one call and stops between steps once
 * CancelAsync has run.
 */
using System;
using System.Timers;
using System.Windows;
using DevExpress.Xpf.Core;
using MIMICShared;

namespace SelraVik.Utils
{
    public abstract class QueryBase
    {
        /// <summary>
        /// Animation settings shared by all instances: 1 point per tick, 100 ms between ticks, and
        /// 100 as the finished value.
        /// </summary>
        private static int progressTimerStep = 1;
        private static int progressTimerInterval = 100; 
        private static int progressPercentageTotalMax = 100;//total progress

        private bool showProgressbar;
        /// <summary>
        /// Assigned from outside. CancelAsync calls its ResetBackgroundWorker, so it must be set
        /// before a cancel.
        /// </summary>
        public QueryTask BgWorker { get; set; }
        private bool autoCloseOnFinish = true;
        private bool isCanceled = false;
        private CommonViewModel vm;

        private System.Timers.Timer timer = new System.Timers.Timer(progressTimerInterval);
        /// <summary>
        /// Target that the timer animates toward for the current stage, and the value reached so
        /// far. ResetProgressStatus puts them back to 100 and 0.
        /// </summary>
        private int progressStageMax = 100;//max progress for current case
        private int progressStageCurrent = 0;

        protected QueryBase()
        { }
        /// <summary>
        /// showProgressbar controls all splash handling, and autoCloseOnFinish decides whether the
        /// splash closes after results. A null viewModel skips enabling and disabling the window.
        /// </summary>
        public QueryBase(bool showProgressbar, bool autoCloseOnFinish = true, CommonViewModel viewModel = null)
        {
            this.showProgressbar = showProgressbar;
            this.autoCloseOnFinish = autoCloseOnFinish;
            this.vm = viewModel;
        }

        public void SetViewModel(CommonViewModel viewModel)
        {
            this.vm = viewModel;
        }

        /// <summary>
        /// Marks the query canceled and resets the worker. It closes the splash whenever
        /// showProgressbar is set, regardless of autoCloseOnFinish, then stops the animation and
        /// re-enables the window.
        /// </summary>
        public void CancelAsync()
        {
            BgWorker.ResetBackgroundWorker();
            isCanceled = true;
            CloseProgressbarIfNeeded(true);
            ResetProgressStatus();
            EnableWindowOnFinish(); 
        }

        /// <summary>
        /// Does nothing when no splash is showing. 100 jumps straight to full. Any other value
        /// becomes the new stage target, so reporting 50 from 0 climbs to 50 over about 50 ticks,
        /// roughly 5 seconds.
        /// </summary>
        protected virtual void ProgressChanged(int progressPercentage)
        {
            if (DXSplashScreen.IsActive)
            {
                if (progressPercentage == progressPercentageTotalMax)
                {
                    DXSplashScreen.Progress(progressPercentageTotalMax, 100);
                }
                else
                {
                    progressStageMax = progressPercentage;
                    timer.Elapsed += OnTimedEvent;
                    timer.Enabled = true;
                }
            }
        }

        private void ResetProgressStatus()
        {
            progressStageMax = 100;
            progressStageCurrent = 0;
            timer.Enabled = false;
        }
        /// <summary>
        /// Runs on the timer's thread. It stops the timer once the stage target has been passed or
        /// the splash is gone.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            progressStageCurrent = progressStageCurrent + progressTimerStep;
            if (DXSplashScreen.IsActive && progressStageCurrent <= progressStageMax)
            {
                DXSplashScreen.Progress(progressStageCurrent, 100);
            }
            else
            {
                timer.Enabled = false;
            }
        }

        /// <summary>
        /// Only starts the run: the window stays disabled until ManagedUpdateResults or CancelAsync
        /// re-enables it.
        /// </summary>
        public void ManagedQuery()
        {
            DisableWindowOnStart();
            ShowProgressbarIfNeeded();
            Query();
        }

        public void ManagedProgressChanged(int progressPercentage)
        {
            try
            {
                ProgressChanged(progressPercentage);
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured while ManagedProgressChanged, e={0}", ex.Message));
            }
        }

        /// <summary>
        /// Errors in UpdateResults are logged and swallowed. The finally block still fills the bar,
        /// re-enables the window and closes the splash if autoCloseOnFinish is set.
        /// </summary>
        public void ManagedUpdateResults()
        {
            try
            {
                if (showProgressbar && DXSplashScreen.IsActive)
                {
                    DXSplashScreen.SetState(Visibility.Collapsed);
                }
                UpdateResults();
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured while ManagedUpdateResults, e={0}", ex.Message));
            }
            finally
            {
                if (showProgressbar && DXSplashScreen.IsActive)
                {
                    DXSplashScreen.Progress(100, 100);
                }
                EnableWindowOnFinish();
                CloseProgressbarIfNeeded(autoCloseOnFinish);
            }

        }


        private void DisableWindowOnStart()
        {
            if (vm != null)
            {
                vm.IsWindowEnabled = false;
            }
        }
        private void EnableWindowOnFinish()
        {
            if (vm != null)
            {
                vm.IsWindowEnabled = true;
            }
        }
        private void ShowProgressbarIfNeeded()
        {
            if (showProgressbar)
            {
                ShowProgressbar();
            }
        }

        /// <summary>
        /// show exliplixt progress case if ShowProgressbar
        /// </summary>
        protected virtual void ShowProgressbar()
        {
            if (!DXSplashScreen.IsActive)
            {
                DXSplashScreen.Show<SplashScreen>(WindowStartupLocation.CenterScreen);
                // The splash's stop action cancels this query. It is bound only when this call
                // opens the splash, so an already open splash keeps its earlier binding.
                SplashScreen.StopAction = delegate {
                    CancelAsync();
                };
            }
        }

        /// <summary>
        /// The parameter shadows the field, which lets CancelAsync force closing by passing true.
        /// </summary>
        private void CloseProgressbarIfNeeded(bool autoCloseOnFinish)
        {
            if (showProgressbar && autoCloseOnFinish)
            {
                CloseProgressbar();
            }
        }
        protected virtual void CloseProgressbar()
        {
            if (DXSplashScreen.IsActive)
                DXSplashScreen.Close();
        }

        //query method
        public void QuerySynchronously()
        {
            // Unlike ManagedQuery, this path neither disables nor re-enables the window. The
            // splash is still closed in finally.
            try
            {
                ShowProgressbarIfNeeded();
                // Cancel checks sit between steps, so a cancel during Query or ProgressChanged
                // stops before UpdateResults. Query itself is not interrupted.
                if (isCanceled)
                {
                    return;
                }
                Query();
                if (isCanceled)
                {
                    return;
                }
                ProgressChanged(50);
                if (isCanceled)
                {
                    return;
                }
                UpdateResults();
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Error occured while QuerySynchronously, e={0}", ex.Message));
            }
            finally
            {
                CloseProgressbarIfNeeded(autoCloseOnFinish);
            }
        }

        /// <summary>
        /// Subclasses do the fetch in Query and write results in UpdateResults. Both are called in
        /// the order set by the Managed methods or by QuerySynchronously.
        /// </summary>
        protected abstract void Query();
        protected abstract void UpdateResults();

    }
}
