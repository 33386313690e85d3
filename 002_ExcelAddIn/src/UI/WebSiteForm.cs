using System;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Forms;
using ExcelAddIn.Utils;
using MIMICShared;
using Newtonsoft.Json.Linq;

namespace ExcelAddIn.UI
{
    /// <summary>
    /// A dialog that shows one page of the web site in WebView2 (feedback, user settings, error pages). The page
    /// closes it with window.close(). The user-setting page hands its values back by posting a JSON message with
    /// the fields it was opened with (NullValue, RatingAndStyleBox, ShowReleaseNote, LocalCache, RefreshCell,
    /// RefreshSheet, RefreshWorkbook, AutoCalculate; flags as "1"/"0"); the form then closes with DialogResult.OK.
    /// </summary>
    public class WebSiteForm : Form
    {
        private readonly string url;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;
        private JObject settings;

        /// <summary>For the login forms that build their own WebView2.</summary>
        protected WebSiteForm()
        {
        }

        public WebSiteForm(string url)
        {
            this.url = url;
            webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            webView.Dock = DockStyle.Fill;
            Controls.Add(webView);
            Text = "Pelvefen Add-In";
            Icon = Properties.Resources.api;
            Load += WebSiteForm_Load;
            Closed += (sender, e) => webView.Dispose();
        }

        private void WebSiteForm_Load(object sender, EventArgs e)
        {
            WebView2Until.CreateWebView2EnvironmentObservable()
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(async webView2Environment =>
                {
                    await webView.EnsureCoreWebView2Async(webView2Environment);
                    webView.CoreWebView2.WindowCloseRequested += (s, args) => Close();
                    webView.CoreWebView2.WebMessageReceived += (s, args) => OnWebMessage(args.WebMessageAsJson);
                    webView.CoreWebView2.Navigate(url);
                });
        }

        private void OnWebMessage(string json)
        {
            try
            {
                var message = JToken.Parse(json) as JObject;
                if (message == null || message["NullValue"] == null)
                {
                    return;
                }
                settings = message;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                Helper.LogError("Unreadable message from " + url + ": " + ex.Message);
            }
        }

        private string GetSetting(string name)
        {
            return settings?[name]?.ToString() ?? "";
        }

        private bool GetFlag(string name)
        {
            var value = GetSetting(name);
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public string getNoValueText() { return GetSetting("NullValue"); }
        public string getStyleBoxType() { return GetSetting("RatingAndStyleBox"); }
        public bool getShowReleaseNote() { return GetFlag("ShowReleaseNote"); }
        public bool getEnableLocalCache() { return GetFlag("LocalCache"); }
        public bool getUseCacheOnRefreshCell() { return GetFlag("RefreshCell"); }
        public bool getUseCacheOnRefreshSheet() { return GetFlag("RefreshSheet"); }
        public bool getUseCacheOnRefreshWorkbook() { return GetFlag("RefreshWorkbook"); }
        public bool getAutoCalculate() { return GetFlag("AutoCalculate"); }
    }

    /// <summary>
    /// The release-note page.
    /// </summary>
    public class NoteFrm : WebSiteForm
    {
        public NoteFrm(bool auFlg, string url) : base(url)
        {
        }
    }
}
