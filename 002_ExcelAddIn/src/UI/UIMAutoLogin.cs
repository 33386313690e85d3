/*
 * Loads a page in a WebView2 control once the shared WebView2 environment is available. On the
 * first completed navigation it reads the control's cookies, hands them to
 * ClientAttribution.SetValidCookie and closes the form. The form is built as a borderless, fully
 * transparent 1×1 window, so the round trip shows no visible UI.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using ExcelAddIn.Utils;

namespace ExcelAddIn.UI
{
    public partial class UIMAutoLogin : Form
    {
        private string url = "about:blank";
        IObservable<CoreWebView2Environment> webView2EnvironmentObservable = WebView2Until.CreateWebView2EnvironmentObservable();

        /// <summary>
        /// Initializes a new instance of the <see cref="UIMAutoLogin"/> class.
        /// </summary>
        public UIMAutoLogin()
        {
            this.InitializeComponent();
        }

        private void WebSiteForm_Load(object sender, EventArgs e)
        {
            webView2EnvironmentObservable
                 .Subscribe(async webView2Environment =>
                 {
                     // The core has to exist before CoreWebView2 is touched. The handler is
                     // attached before Navigate so the completion event cannot be missed.
                     await webView.EnsureCoreWebView2Async(webView2Environment);

                     webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                     webView.CoreWebView2.Navigate(url);
                 });
        }

        /// <summary>
        /// Runs for any completed navigation, whether or not it succeeded, since e.IsSuccess is not
        /// checked. Cookies are read before Close, while the control is still alive.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            await GetCookie();
            Close();
        }
        private async Task GetCookie(string url = null)
        {
            var cookieDictionary = await WebView2Until.GetCookieMapAsync(webView.CoreWebView2.CookieManager, url);
            ClientAttribution.SetValidCookie(cookieDictionary);
        }

        private void WebSiteForm_Close(object sender, EventArgs e)
        {
            this.webView.Dispose(); // Clean up
        }
    }
}
