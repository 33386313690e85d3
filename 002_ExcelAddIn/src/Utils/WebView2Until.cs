/*
 * Helpers for WebView2 controls: a shared environment built with a user data folder that the
 * static constructor reads once, POST navigation through a hand-built web resource request, lookup
 * of login cookies, and scripts that read page content or wire page events back to .NET. The click
 * and unload hooks inject script that posts a fresh GUID through
 * window.chrome.webview.postMessage. Once that script has run, they add a WebMessageReceived
 * handler that calls the callback only when that GUID arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using MIMICShared.Model;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Wpf;
using System.Net;
using System.IO;

namespace ExcelAddIn.Utils
{
    internal class WebView2Until
    {
        private static readonly string WEB_VIEW_USER_DATA_FOLDER;

        static WebView2Until()
        {
            WEB_VIEW_USER_DATA_FOLDER = UserCredentials.WEB_VIEW2_USER_DATA_FILE;
        }

        /// <summary>
        /// 建立共用的 WebView2 Environment 
        /// </summary>
        /// <returns></returns>
        public static IObservable<CoreWebView2Environment> CreateWebView2EnvironmentObservable()
        {
            // Replay(1).RefCount() makes CreateAsync run at the first subscription and hands the
            // same environment to later subscribers while any subscription is live; after all of
            // them unsubscribe, the next subscription creates a new one. Each call here returns a
            // separate observable, so sharing an environment needs the same returned instance.
            return Observable.FromAsync(_ =>
                    CoreWebView2Environment.CreateAsync(null, WEB_VIEW_USER_DATA_FOLDER, null))
                .Replay(1)
                .RefCount();
        }

        /// <summary>
        /// The WPF and WinForms overloads differ only in control type; CoreWebView2 is null until
        /// the control has been initialized, so calling either one earlier throws.
        /// </summary>
        public static void PostNavigate(string url, string postData, Microsoft.Web.WebView2.Wpf.WebView2 webView2, CoreWebView2Environment webView2Environment)
        {
            var request = createPostResourceRequest(url, postData, webView2Environment);
            webView2.CoreWebView2.NavigateWithWebResourceRequest(request);
        }

        public static void PostNavigate(string url, string postData, Microsoft.Web.WebView2.WinForms.WebView2 webView2, CoreWebView2Environment webView2Environment)
        {
            var request = createPostResourceRequest(url, postData, webView2Environment);
            webView2.CoreWebView2.NavigateWithWebResourceRequest(request);
        }

        /// <summary>
        /// 取得 WebView2 中仍有效的 SSO 與 EPI Cookie
        /// </summary>
        public static async Task<Dictionary<string, string>> GetCookieMapAsync(CoreWebView2CookieManager cookieManager, string url)
        {
            var cookieCollection = await cookieManager.GetCookiesAsync(url);
            // Both cookie names come from the variables section. A cookie that is missing, or that
            // is expired and not a session cookie, is left out, so the map holds zero to two
            // entries.
            var jwtCookieName = XMLSetting.getVariableInfo("SSO_COOKIE_NAME");
            var epiCookieName = XMLSetting.getVariableInfo("EPI_COOKIE_NAME");
            var jwtCookie = cookieCollection
                .FirstOrDefault(c => c.Name == jwtCookieName);
            var epiCookie = cookieCollection
               .FirstOrDefault(c => c.Name == epiCookieName);

            var result = new Dictionary<string, string>();
            if (IsCookieValid(jwtCookie))
            {
                result.Add(jwtCookie.Name, jwtCookie.Value);
            }

            if (IsCookieValid(epiCookie))
            {
                result.Add(epiCookie.Name, epiCookie.Value);
            }


            return result;
        }

        private static bool IsCookieValid(CoreWebView2Cookie cookie)
        {
            if (cookie == null)
            {
                return false;
            }
            var expires = cookie.Expires;
            // Expires is compared against UtcNow only for non-session cookies, since a session
            // cookie carries no real expiry value.
            if (!cookie.IsSession && cookie.Expires < DateTime.UtcNow)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 為了判斷 Cookie「ms-sso2」是否還存在, 用此來判斷 WebView2 的 Cookie 是否有被使用者直接刪掉
        /// </summary>
        public static async Task<string> GetSSOTokenAsync(CoreWebView2CookieManager cookieManager, string url)
        {
            // Unlike GetCookieMapAsync, the name is fixed and expiry is not checked; a missing
            // cookie yields null.
            var cookieCollection = await cookieManager.GetCookiesAsync(url);
            var ssoCookie = cookieCollection
                .FirstOrDefault(c => c.Name == "ms-sso2");
            return ssoCookie?.Value;
        }



        public static async Task<string> GetHtmlContentAsync(Microsoft.Web.WebView2.WinForms.WebView2 webView2)
        {
            string content = await webView2.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
            // ExecuteScriptAsync returns a JSON string, so the outer quotes are stripped and
            // escapes inside such as \" or \n are turned back into their characters.
            return content == null ? "" : Regex.Unescape(content.Trim('"'));
        }

        public static async Task<string> GetDocumentTitleAsync(Microsoft.Web.WebView2.WinForms.WebView2 webView2)
        {
            string content = await webView2.CoreWebView2.ExecuteScriptAsync("document.title");
            // Only the JSON quotes are trimmed here; escape sequences such as \" stay in the
            // title, unlike in GetHtmlContentAsync.
            return content?.Trim('"') ?? "";
        }

        /// <summary>
        /// Web View2 點擊某個 html button 之後，執行 clickCallback
        /// </summary>
        /// <param name="htmlId"></param>
        public static void OnHtmlButtonClick(CoreWebView2 coreWebView2, string htmlId, Action clickCallback)
        {
            // The GUID ties this registration to its own message, so several hooks on one page do
            // not fire each other's callbacks. The handler is added only after the script finishes
            // and is never removed. The onclick is set on the document that is current at that
            // moment, so a newly loaded page needs a new call.
            Guid guid = Guid.NewGuid();

            //1. 設定 Html 被點擊時，執行 chrome.webview.postMessage(...)
            Observable.FromAsync(() => coreWebView2.ExecuteScriptAsync(
                    $@"document.getElementById('{htmlId}').onclick = function() {{
                    window.chrome.webview.postMessage('{guid}');
                }}"
                )).Subscribe(_ =>
                {
                    //2. 同樣的GUID有被接收時，就執行 clickCallback
                    coreWebView2.WebMessageReceived += (sender, args) =>
                    {
                        if (args.TryGetWebMessageAsString() == guid.ToString())
                        {
                            clickCallback.Invoke();
                        }
                    };
                });
        }

        /// <summary>
        /// 離開任何頁面時，想做什麼事，可以在 clickCallback() 完成
        /// </summary>
        /// <param name="coreWebView2"></param>
        /// <param name="clickCallback"></param>
        public static void OnBeforeWindowUnload(CoreWebView2 coreWebView2, Action clickCallback)
        {
            Guid guid = Guid.NewGuid();
            // addEventListener adds to the existing listeners rather than replacing them. Like the
            // click hook, it applies only to the document that is loaded when the script runs.
            Observable.FromAsync(() => coreWebView2.ExecuteScriptAsync(
                    $@"
                window.addEventListener('beforeunload', (event) => {{
                    window.chrome.webview.postMessage('{guid}');
                }})"
                )).Subscribe(_ =>
                {
                    coreWebView2.WebMessageReceived += (sender, args) =>
                    {
                        if (args.TryGetWebMessageAsString() == guid.ToString())
                        {
                            clickCallback.Invoke();
                        }
                    };
                });
        }


        /// <summary>
        /// Get any html DOM ELEMENT's value TASK
        /// </summary>
        /// <param name="coreWebView2"></param>
        /// <param name="htmlElementId"></param>
        /// <returns></returns>
        public static Task<string> GetHtmlElementValueTask(CoreWebView2 coreWebView2, string htmlElementId)
        {
            var script = "document.getElementById('" + htmlElementId + "').value";
            // The element id is spliced into the script as is, and the JSON quotes around the
            // result are trimmed. If the script task faults, reading t.Result makes the returned
            // task fault too.
            return coreWebView2.ExecuteScriptAsync(script).ContinueWith(t => t.Result?.Trim('"'));
        }

        private static CoreWebView2WebResourceRequest createPostResourceRequest(string url, string postData, CoreWebView2Environment webView2Environment)
        {
            var contentStream = new MemoryStream(Encoding.UTF8.GetBytes(postData));

            // postData is sent as its UTF-8 bytes under a form-urlencoded header, so it must
            // already be encoded in that form; each header is a CRLF-terminated line.
            return webView2Environment.CreateWebResourceRequest(url, "POST", contentStream, "Content-Type: application/x-www-form-urlencoded\r\n");
        }

    }
}
