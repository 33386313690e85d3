/*
 * Runs an interactive login in a WebView2 form that loads the page from XMLSetting.getLoginPage
 * once the shared environment is ready. Every web request is watched for the terminate page, so
 * cookies can be copied into ClientAttribution. Each completed navigation is matched against
 * configured URL fragments to decide whether to autofill the email field or close the form.
 * Injected script posts a message when a login button is clicked, and that message updates
 * UserCredentials.ExcelAPI_User, which later autofills read. All URL checks go through
 * XMLSetting.containVariable on lowercased URLs.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using MIMICShared;
using ExcelAddIn.Utils;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using MIMICShared.Model;

namespace ExcelAddIn.UI
{
    public partial class UIMLogin : WebSiteForm
    {
        private string url = "";
        IObservable<CoreWebView2Environment> webView2EnvironmentObservable = WebView2Until.CreateWebView2EnvironmentObservable();

        /// <summary>
        /// Initializes a new instance of the <see cref="UIMLogin"/> class.
        /// </summary>
        public UIMLogin()
        {
            this.InitializeComponent();
            this.url = XMLSetting.getLoginPage();
        }

        private void WebSiteForm_Load(object sender, EventArgs e)
        {
            // Reading Handle creates the control's native window if it does not exist yet.
            // ObserveOn with the context captured here during Load makes the subscription run on
            // the UI thread.
            _ = webView.Handle;
            webView2EnvironmentObservable
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(async webView2Environment =>
                {
                    await webView.EnsureCoreWebView2Async(webView2Environment);

                    webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                    // The "*" filter with All contexts makes WebResourceRequested fire for every
                    // request of any kind, including scripts and images, so the handler below runs
                    // often.
                    webView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                    webView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                    webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

                    // All handlers are attached before Navigate, so events from the first page are
                    // not missed.
                    webView.CoreWebView2.Navigate(url);
                });
        }

        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // JObject.Parse throws if the posted message is not a JSON object. The script injected
            // by FormAutoFillTask posts an object with clickid and userEmail.
            var messageJson = JObject.Parse(e.WebMessageAsJson);
            var clickId = messageJson["clickid"]?.ToString();
            var userEmail = messageJson["userEmail"]?.ToString();
            if (IsLoginClickMessage(clickId) 
                && !string.IsNullOrEmpty(userEmail)
                && !string.Equals(UserCredentials.ExcelAPI_User, userEmail, StringComparison.OrdinalIgnoreCase))
            {
                UserCredentials.ExcelAPI_User = userEmail;
            }
        }

        private async void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            var request = e.Request;
            var response = e.Response;
            string requestUrl = e.Request.Uri.ToString().ToLower();

            // Copies cookies when the request URL contains the LOGIN_TERMINATE_PAGE fragment and
            // none of LOGIN_REDIR, GOTO_REDIR or LOGIN_ASPX.
            if (XMLSetting.containVariable(requestUrl, "LOGIN_TERMINATE_PAGE")
                && !XMLSetting.containVariable(requestUrl, "LOGIN_REDIR")
                && !XMLSetting.containVariable(requestUrl, "GOTO_REDIR")
                && !XMLSetting.containVariable(requestUrl, "LOGIN_ASPX"))
            {
                await GetCookie();
            }
        }

        private void WebSiteForm_Close(object sender, EventArgs e)
        {
            this.webView.Dispose(); // Clean up
            Helper.LogDebug("WebView2 disposed for UIM Login");
        }

        private async Task GetCookie(string url = null)
        {
            // Passes the control's CookieManager and the optional url to GetCookieMapAsync, then
            // hands the resulting map to ClientAttribution.SetValidCookie.
            var cookieDictionary = await WebView2Until.GetCookieMapAsync(webView.CoreWebView2.CookieManager, url);
            ClientAttribution.SetValidCookie(cookieDictionary);
        }

        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            await CloseSpecificWindowAsync();
        }

        private async Task CloseSpecificWindowAsync()
        {
            // The checks run in order and none returns early. After an autofill the later checks
            // still run, and more than one of them can call Close on the same navigation.
            var navigatedUrl = webView.CoreWebView2.Source.ToString().ToLower();
            // Auto populate the login form
            if (XMLSetting.containVariable(navigatedUrl, "LOGIN_AUTOFILL_PAGE"))
            {
                await FormAutoFillTask();
            }

            // The form closes on any of these: the LOGIN_RND2 page, a LOGIN_ASPX page that also
            // contains LOGIN_NAME and LOGIN_DOWNLOADABLE, the failure or accept pages, the
            // terminate page when it is not a redirect, or a URL with both SLASH_TO_APP and
            // SLASH_CLOSE.
            if (XMLSetting.containVariable(navigatedUrl, "LOGIN_RND2"))
            {
                Close();
            }

            if (XMLSetting.containVariable(navigatedUrl, "LOGIN_ASPX")
                && XMLSetting.containVariable(navigatedUrl, "LOGIN_NAME")
                && XMLSetting.containVariable(navigatedUrl, "LOGIN_DOWNLOADABLE"))
            {
                Close();
            }

            if (XMLSetting.containVariable(navigatedUrl, "LOGIN_FAILURE_ASPX"))
            {
                Close();
            }

            if (XMLSetting.containVariable(navigatedUrl, "LOGIN_ACCEPT_ASPX"))
            {
                Close();
            }

            // Same terminate-page test as the request handler, but without the LOGIN_ASPX
            // exclusion.
            if (XMLSetting.containVariable(navigatedUrl, "LOGIN_TERMINATE_PAGE")
                && !XMLSetting.containVariable(navigatedUrl.ToLower(), "LOGIN_REDIR")
                && !XMLSetting.containVariable(navigatedUrl.ToLower(), "GOTO_REDIR"))
            {
                Close();
            }
            if (XMLSetting.containVariable(navigatedUrl, "SLASH_TO_APP")
                && XMLSetting.containVariable(navigatedUrl, "SLASH_CLOSE"))
            {
                Close();
            }
        }

        private async Task FormAutoFillTask()
        {
            // The email is filled only when one was remembered from an earlier login click.
            if (!string.IsNullOrEmpty(UserCredentials.ExcelAPI_User))
            {
                // Escaping quotes and backslashes lets the email sit inside the single-quoted
                // JavaScript literal below.
                string encodedEmail = HttpUtility.JavaScriptStringEncode(UserCredentials.ExcelAPI_User);
                // Fills #emailInput or #email and fires a bubbling input event so page scripts see
                // the change. The #frmLogin #email field is set without an event.
                string autoFiilemail = $@"
var email = document.querySelector('#emailInput') || document.querySelector('#email');
if(email){{
    email.value='{encodedEmail}';
    email.dispatchEvent(new Event('input', {{ bubbles: true}}));
}}

var email2 = document.querySelector('#frmLogin #email');
if(email2){{
    email2.value='{encodedEmail}';
}}";
                await webView.CoreWebView2.ExecuteScriptAsync(autoFiilemail);
            }

            // Injected on every autofill page, whether or not a user is stored. When one of the
            // three listed ids is clicked, the click listener posts that id and the current email
            // to CoreWebView2_WebMessageReceived.
            string autoFillPassw = @"
const listenerIds = ['btnSSOSignIn', 'btnSkipSSO', 'Login'];
document.addEventListener('click', function (event) { 
    var elementId = event.target?.id; 
    var email = document.querySelector('#emailInput') || document.querySelector('#email');
    if (email && listenerIds.includes(elementId)){ 
        const userEmail = email?.value || ''; 
        window.chrome.webview.postMessage({ 
            clickid: elementId, 
            userEmail
        }); 
    }
})";

            await webView.CoreWebView2.ExecuteScriptAsync(autoFillPassw);
        }

        /// <summary>
        /// Matches by lowercased substring rather than equality, so an id such as "btnLogin" also
        /// passes because it contains "login". A null or empty message returns false.
        /// </summary>
        private bool IsLoginClickMessage(string message)
        {
            List<string> keywords = new List<string> { "btnSSOSignIn", "btnSkipSSO", "Login" };
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }
            return keywords.Any(i => message.ToLower().Contains(i.ToLower()));
        }
    }
}
