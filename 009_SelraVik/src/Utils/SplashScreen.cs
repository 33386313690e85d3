using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace SelraVik.Utils
{
    /// <summary>
    /// Progress window shown by QueryBase while a query runs: a progress bar and a Stop button
    /// that runs StopAction (set by the query that opened it to cancel itself).
    /// </summary>
    public class SplashScreen : Window, ISplashScreen
    {
        public static Action StopAction { get; set; }

        private readonly ProgressBar progressBar;

        public SplashScreen()
        {
            Title = "Processing...";
            Width = 300;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            Topmost = true;

            progressBar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 100, Margin = new Thickness(10) };
            var stopButton = new Button { Content = "Stop Request", Width = 120, Margin = new Thickness(10, 0, 10, 10) };
            stopButton.Click += (s, e) =>
            {
                Action stop = StopAction;
                StopAction = null;
                stop?.Invoke();
            };
            var panel = new StackPanel();
            panel.Children.Add(progressBar);
            panel.Children.Add(stopButton);
            Content = panel;
        }

        /// <summary>
        /// May be called from any thread; the bar is updated on the window's thread.
        /// </summary>
        public void Progress(double value, double maxValue)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                progressBar.Maximum = maxValue;
                progressBar.Value = value;
            }));
        }

        public void SetState(object state)
        {
            if (state is Visibility)
            {
                Dispatcher.BeginInvoke(new Action(() => Visibility = (Visibility)state));
            }
        }
    }
}
