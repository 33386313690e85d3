/*
 * Runs a silent login or logout in a nearly invisible window that hosts a WebView2 browser. The
 * constructor picks the mode: an empty email means logout, which navigates to a configured URL,
 * while login posts the credentials as form data. Load waits for the shared WebView2 environment,
 * attaches the navigation handler and starts a timeout timer. Each completed navigation checks the
 * current URL and page HTML against configured markers to close the form, store session cookies
 * and set the locked flag. Pages that no marker matches stay open and are made visible.
 */
using System;
using System.Text;
using System.Windows.Forms;
using MIMICShared;
using ExcelAddIn.Properties;
using System.Reactive.Linq;
using System.Reactive;
using ExcelAddIn.Utils;
using System.Threading.Tasks;

namespace ExcelAddIn.UI
{
    public class LoginWithNoUI : System.Windows.Forms.Form
    {
        private String url = "";
        private String email = "";
        private String pwd = "";
        /// <summary>
        /// Set by the first completed navigation and read by the timeout timer, so the form is
        /// force-closed only if no page ever loaded.
        /// </summary>
        private bool navDone = false;
        /// <summary>
        /// Filled on each completed navigation and read by the marker checks that follow it.
        /// </summary>
        private string htmlContent = "";
        private System.ComponentModel.IContainer components = null;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;
        private IObservable<Microsoft.Web.WebView2.Core.CoreWebView2Environment> webView2EnvironmentObservable = WebView2Until.CreateWebView2EnvironmentObservable();
        // called by add-in logout
        public LoginWithNoUI()
        {
            InitializeComponent();
            // Email stays empty here, which sends Load down the logout branch.
            url = XMLSetting.getLogout();
        }

        // called by add-in login
        public LoginWithNoUI(string email, string pwd)
        {
            InitializeComponent();
            url = XMLSetting.getLoginPageNoUI();
            this.email = email;
            this.pwd = pwd;
            
            this.Icon = Resources.api;
        }

        private void WebSiteForm_Load(object sender, EventArgs e)
        {
            // NavigationCompleted can only be attached after EnsureCoreWebView2Async finishes,
            // because CoreWebView2 is null until then.
            webView2EnvironmentObservable.Subscribe(async webView2Environment =>
            {
                await webView.EnsureCoreWebView2Async(webView2Environment);
                webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                if (string.IsNullOrEmpty(email))
                {
                    Helper.LogDebug("Do logout");
                    webView.CoreWebView2.Navigate(url);
                }
                else
                {
                    Helper.LogDebug("Do login");
                    string postString = FormLoginPostString(email, pwd);
                    WebView2Until.PostNavigate(url, postString, webView, webView2Environment);
                }

            });

            // The timer starts right away, separate from the environment subscription, so a slow
            // environment counts against the same timeout.
            System.Windows.Forms.Timer timer1 = new System.Windows.Forms.Timer();
            timer1.Interval = HtmlDialogUtils.LOGIN_TIME_OUT;

            // The timer acts once: it closes the form only if nothing has loaded yet, then stops
            // itself either way.
            timer1.Tick += (a, b) =>
            {
                if (!navDone)
                {
                    Close();
                }
                timer1.Stop();
            };
            timer1.Start();
            
        }

        private void WebSiteForm_Show(object sender, EventArgs e)
        {
            // Near-zero opacity keeps the form running but practically invisible.
            Opacity = 0.01;
        }

        private void WebSiteForm_Close(object sender, EventArgs e)
        {
            // Closing disposes the browser, so anything that needs CoreWebView2 must run before
            // Close.
            webView.Dispose();
            Helper.LogDebug("WebView2 disposed for No UI Login");
        }

        private async Task GetCookie(string url)
        {
            // The cookies stored for the given URL are handed to ClientAttribution as the valid
            // session.
            var cookies = await WebView2Until.GetCookieMapAsync(webView.CoreWebView2.CookieManager, url);
            ClientAttribution.SetValidCookie(cookies);
        }

        private async void CoreWebView2_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // Set before the awaits so the timer cannot close the form while this page is still
            // being checked.
            navDone = true;
            htmlContent = await WebView2Until.GetHtmlContentAsync(webView);
            // When no marker closed the form, HideSpecificWindow decides whether the page is
            // shown.
            bool shouldClose = await CloseSpecificWindowAsync();
            if (!shouldClose)
            {
                HideSpecificWindow();
            }
        }

        /// <summary>
        /// do not show anything to user
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CloseSpecificWindowAsync()
        {
            // Reset on every check and set again only when the page reports both a failure and a
            // lock.
            ClientAttribution.Locked = false;
            bool shouldClose = false;
            // The checks are independent, and any match closes the form and returns true.
            string curUrl = webView.CoreWebView2.Source;
            if (XMLSetting.containVariable(curUrl, "LOGIN_RND2"))
            {
                Close();
                shouldClose = true;
            }
            //user login with e-mail successfully
            if (XMLSetting.containVariable(curUrl, "LOGIN_ASPX")
                    && XMLSetting.containVariable(curUrl, "LOGIN_NAME")
                    && XMLSetting.containVariable(curUrl, "LOGIN_DOWNLOADABLE"))
            { //login url doesn't distinguish silent mode and normal mode
                Close();
                shouldClose = true;
            }

            if (XMLSetting.containVariable(curUrl, "LOGIN_FAILURE_ASPX"))
            {
                Close();
                shouldClose = true;
            }
            //user logout with e-mail successfully
            if (XMLSetting.containVariable(curUrl, "LOGIN_ACCEPT_ASPX"))
            {
                Close();
                shouldClose = true;
            }
            // The terminate page counts only when the lowercased URL lacks the redirect marker.
            if (XMLSetting.containVariable(curUrl, "LOGIN_TERMINATE_PAGE")
                && !XMLSetting.containVariable(curUrl.ToLower(), "LOGIN_REDIR"))
            {
                Close();
                shouldClose = true;
            }
            // On this page the HTML decides the result: failure wins over success, and a page with
            // neither keeps the form open.
            if (XMLSetting.containVariable(curUrl, "LOGIN_NOUI"))
            {
                if (XMLSetting.containMultiVariable(htmlContent, "LOGIN_FAILED"))
                {
                    if (XMLSetting.containMultiVariable(htmlContent, "LOGIN_LOCKED"))
                    {
                        ClientAttribution.Locked = true;
                    }
                    Close();
                    shouldClose = true;
                }
                else if (XMLSetting.containMultiVariable(htmlContent, "LOGIN_SUCCESS"))
                {
                    // Cookies are read before Close because closing disposes the browser.
                    await GetCookie(curUrl);
                    Close();
                    shouldClose = true;
                }
            }

            return shouldClose;
        }

        private async void HideSpecificWindow()
        {
            string curUrl = this.webView.CoreWebView2.Source;
            if (XMLSetting.containVariable(curUrl, "LOGIN_SRF"))
            { //in login_SRF.aspx page to determine whether the login page contains error to make it invisble
                string strPageTitle = await WebView2Until.GetDocumentTitleAsync(webView);
                // Only a title of exactly "error:" makes the page visible; any other title keeps
                // it hidden.
                if (strPageTitle.CompareTo("error:") != 0)
                {
                    Opacity = 0.001;
                }
                else
                {
                    Opacity = 100;//show the error page
                }
            }
            else
            {
                // Any page that no marker matched is logged and shown to the user.
                Helper.LogError("login process show page: " + curUrl);
                Opacity = 100; //show the error page
            }

        }

        private string FormLoginPostString(string user, string pwd)
        {
            // Builds a form-urlencoded body; the email and password are escaped, so "a+b@x" is
            // sent as "a%2Bb%40x". The same product code fills both ProductCode and ProductID.
            StringBuilder postString = new StringBuilder("rbtn=btnEmail&lang=ENU");
            postString.Append("&ProductCode=");
            postString.Append(XMLSetting.getVariableInfo("EPI_PRODUCT_CODE"));
            postString.Append("&ProductID=");
            postString.Append(XMLSetting.getVariableInfo("EPI_PRODUCT_CODE"));
            postString.Append("&HostProductCode=");
            postString.Append(XMLSetting.getVariableInfo("DIRECT_PRODUCT_CODE"));
            postString.Append("&email=");
            postString.Append(Uri.EscapeDataString(user));
            postString.Append("&strPassword=");
            postString.Append(Uri.EscapeDataString(pwd));
            postString.Append("&Login=");
            postString.Append(Uri.EscapeDataString("Log in"));

            return postString.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the browser to fill the form, starts it at 0.01 opacity and wires the Load, Shown
        /// and Closed handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.SuspendLayout();
            // 
            // webView
            // 
            this.webView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView.Location = new System.Drawing.Point(0, 0);
            this.webView.MinimumSize = new System.Drawing.Size(20, 20);
            this.webView.Name = "WebView2";
            this.webView.Size = new System.Drawing.Size(284, 262);
            this.webView.TabIndex = 0;
            // 
            // LoginWithNoUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.webView);
            this.Name = "LoginWithNoUI";
            this.Opacity = 0.01;
            this.Text = "Pelvefen Add-In";
            this.Load += new System.EventHandler(this.WebSiteForm_Load);
            this.Shown += new System.EventHandler(this.WebSiteForm_Show);
            this.Closed += new System.EventHandler(this.WebSiteForm_Close);
            this.ResumeLayout(false);
        }
    }
}
