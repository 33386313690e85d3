// Stand-in for DevExpress WPF (DevExpress.Xpf.Core): only the members this project uses.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class SimpleButton : Button { }

    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }
    }

    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeNameProperty =
            DependencyProperty.RegisterAttached("ThemeName", typeof(string), typeof(ThemeManager), null);

        public static void SetThemeName(DependencyObject d, string value) => d.SetValue(ThemeNameProperty, value);
    }

    /// <summary>A window that a splash window may implement to show the progress it is sent.</summary>
    public interface ISplashScreen
    {
        void Progress(double value, double maxValue);
        void SetState(object state);
    }

    /// <summary>One splash window at a time, shown on a UI thread of its own.</summary>
    public static class DXSplashScreen
    {
        // Kept as object so that asking IsActive does not load the WPF assemblies.
        static object splash;

        public static bool IsActive => splash != null;

        /// <summary>
        /// Shows the splash window on a UI thread of its own, so it may be called from any thread
        /// and stays responsive while the caller works.
        /// </summary>
        public static void Show<T>(WindowStartupLocation startupLocation) where T : Window, new()
        {
            if (IsActive) return;
            var shown = new System.Threading.ManualResetEventSlim();
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    var window = new T { WindowStartupLocation = startupLocation };
                    window.Closed += (s, e) => { splash = null; window.Dispatcher.InvokeShutdown(); };
                    splash = window;
                    window.Show();
                }
                finally
                {
                    shown.Set();
                }
                System.Windows.Threading.Dispatcher.Run();
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            shown.Wait();
        }

        /// <summary>The splash window updates itself on its own thread.</summary>
        public static void Progress(double value, double maxValue) => (splash as ISplashScreen)?.Progress(value, maxValue);

        public static void SetState(object state) => (splash as ISplashScreen)?.SetState(state);

        public static void Close()
        {
            var window = splash as Window;
            window?.Dispatcher.BeginInvoke(new System.Action(window.Close));
        }
    }
}
