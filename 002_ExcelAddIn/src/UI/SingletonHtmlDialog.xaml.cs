/*
 * Shows web pages in one shared WPF window that holds a WebView2 control. When the window loads,
 * it sets up the control with an environment from WebView2Until. It then hands the ready control
 * to ShowDialog through a one-value replay subject, so a URL requested before setup ends is still
 * loaded once setup finishes. Closing the window disposes the control and clears the static
 * instance, so the next ShowDialog builds a new window.
 */
using Microsoft.Web.WebView2.Core;
using System.Reactive;
using System.Reactive.Subjects;
using System.Windows;
using System;
using ExcelAddIn.Utils;
using MIMICShared;

namespace ExcelAddIn.UI
{
    public partial class SingletonHtmlDialog : Window
    {
        /// <summary>
        /// Replays the one initialized control to late subscribers, so a navigation queued after
        /// setup completes still runs.
        /// </summary>
        private ISubject<Microsoft.Web.WebView2.Wpf.WebView2> webViewInitializedSubject = new ReplaySubject<Microsoft.Web.WebView2.Wpf.WebView2>(1);

        private IObservable<CoreWebView2Environment> webView2EnvironmentObservable = WebView2Until.CreateWebView2EnvironmentObservable();

        private SingletonHtmlDialog() : base()
        {
            InitializeComponent();

            Title = "Pelvefen Add-In";            

            this.Loaded += (sender, e) =>
            {
                webView2EnvironmentObservable.Subscribe(async webView2Environment =>
                {                    
                    await webView.EnsureCoreWebView2Async(webView2Environment);
                    // A close request from the page goes through the static Dispose, which closes
                    // this window and clears the instance.
                    webView.CoreWebView2.WindowCloseRequested += (senders, args) =>
                    {
                        Dispose();
                    };
                    webViewInitializedSubject.OnNext(webView);
                    webViewInitializedSubject.OnCompleted();

                    Helper.LogInfo("WebView2 Environment initialized for Singleton Dialog Box");
                });                  
            };        

            this.Closing += (sender, e) =>
            {
                webView.Dispose();
                // Cleared here as well as in Dispose so that a window closed by the user is not
                // reused by ShowDialog.
                _instance = null;

                Helper.LogDebug("WebView2 disposed for Singleton Dialog Box");
            };
        }

        private static SingletonHtmlDialog _instance;

        public static void ShowDialog(string url, double width = 300d, double height = 300d)
        {
            if (_instance == null)
            {
                _instance = new SingletonHtmlDialog
                {
                    Width = width,
                    Height = height,
                    Topmost = true
                };
            }            

            // Each call adds one subscription that navigates once the control is ready, or at once
            // if it already is.
            _instance.webViewInitializedSubject.Subscribe(webView =>
            {
                webView.CoreWebView2.Navigate(url);
            });

            _instance.Show();
            // Topmost is set to true only when a window is created, so the window shows above
            // others once and can then be covered.
            _instance.Topmost = false;
        }

        public static void Dispose()
        {
            if(_instance != null)
            {
                _instance.Close();
                _instance = null;
            }            
        }
    }
}
