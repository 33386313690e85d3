/*
 * Shows a modal WebView2 window that navigates to a URL by GET or POST and reports whether it
 * closed itself after reaching a closing page. Setup is asynchronous: the Loaded handler waits for
 * the WebView2 environment, initializes the control and publishes it through a one-item replay
 * subject. ShowDialog waits for both the environment and the control before navigating. Each
 * completed navigation pushes the cookie manager to any observer the caller supplied, and closing
 * ends that stream and disposes the control.
 */
using ExcelAddIn.Utils;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using MIMICShared;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Interop;

namespace ExcelAddIn.UI
{
    /// <summary>
    /// Interaction logic for HtmlDialog.xaml
    /// </summary>
    public partial class HtmlDialog : Window
    {
        /// <summary>
        /// Private, so instances come only from ShowDialog, which sets the cookie observer, size
        /// and IsAutoClosed before showing the window.
        /// </summary>
        private HtmlDialog()
        {
            InitializeComponent();
            this.Title = "Pelvefen Add-In";
            this.Loaded += (object sender, RoutedEventArgs e) =>
            {
                webView2EnvironmentObservable
                .Subscribe(async webView2Environment =>
                {
                    await webView.EnsureCoreWebView2Async(webView2Environment);
                    webView.CoreWebView2.NavigationCompleted += WebView2_NavigationCompleted;
                    webView.CoreWebView2.WindowCloseRequested += (senders, args) =>
                    {
                        this.Close();
                    };
                    // ReplaySubject(1) keeps this value, so the join in ShowDialog still receives
                    // the control even though it subscribed before Loaded fired.
                    webViewInitializedSubject.OnNext(webView);
                    webViewInitializedSubject.OnCompleted();
                    Helper.LogInfo("WebView2 Environment initialized for Dialog Box");
                });
            };
            this.Closing += (object sender, CancelEventArgs e) =>
            {
                // Completing the subject ends the caller's cookie observer before the control is
                // disposed.
                cookieManagerSubject.OnCompleted();
                webView.Dispose();
                Helper.LogDebug("WebView2 disposed for Dialog Box");
            };
        }

        private System.Reactive.Subjects.ISubject<WebView2> webViewInitializedSubject = new System.Reactive.Subjects.ReplaySubject<WebView2>(1);

        private System.Reactive.Subjects.ISubject<CoreWebView2CookieManager> cookieManagerSubject = new System.Reactive.Subjects.ReplaySubject<CoreWebView2CookieManager>(1);

        private System.IObservable<CoreWebView2Environment> webView2EnvironmentObservable = WebView2Until.CreateWebView2EnvironmentObservable();

        private System.IObserver<CoreWebView2CookieManager> cookieChangeObserver
        {
            set
            {
                // There is only a setter: a null observer subscribes nothing, and a late
                // subscriber still gets the most recent cookie manager from the replay buffer.
                if (value != null) cookieManagerSubject.Subscribe(value);
            }
        }
        //Used for WebView2  About:Blank when use post method to navigate
        private void WebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var cookieManager = webView.CoreWebView2.CookieManager;
            cookieManagerSubject.OnNext(cookieManager);
            string url = webView.CoreWebView2.Source;
            // Any other page leaves the window open and clears ClientAttribution.popupedMessage;
            // the closing page or about:blank marks the close as automatic, and about:blank also
            // sets that flag.
            if (!url.Contains("/EPIImpersonate.html?Close=true") && !url.Contains("about:blank"))
            {
                ClientAttribution.popupedMessage = false;
                return;
            }

            IsAutoClosed = true;
            if (url.Contains("about:blank"))
            {
                ClientAttribution.popupedMessage = true;

            }
            this.Close();
        }



        public static bool ShowDialog(string url, double width = 300, double height = 300, string postData = null, IObserver<CoreWebView2CookieManager> cookieChangeObserver = null)
        {
            HtmlDialog dlg = new HtmlDialog() { cookieChangeObserver = cookieChangeObserver};


            // And/Then/When fires once both the environment and the initialized control have
            // produced a value, so navigation starts only after EnsureCoreWebView2Async has
            // finished.
            Observable.When(dlg.webView2EnvironmentObservable.And(dlg.webViewInitializedSubject).Then((webView2Environment, webView2) => (webView2Environment, webView2))).Subscribe(tuple =>
            {
                if (postData != null)
                {
                    WebView2Until.PostNavigate(url, postData, tuple.webView2, tuple.webView2Environment);
                }
                else
                {
                    tuple.webView2.CoreWebView2.Navigate(url);
                }
            });
            dlg.Width = width;
            dlg.Height = height;
            dlg.IsAutoClosed = false;
            // Blocks until the window closes; the result is true only when
            // WebView2_NavigationCompleted closed it, and false when the user or a script close
            // request did.
            dlg.ShowDialog();
            return dlg.IsAutoClosed;
        }



        private bool IsAutoClosed;
    }
}
