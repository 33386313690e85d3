/*
 * Sends the add-in's requests to its server. ServerAction builds endpoint URLs from XMLSetting,
 * sends them through HttpUtils with the shared cookie map and token from ClientAttribution, and
 * passes each text response to AutoLogin, which logs in again when the server says a login is
 * needed. HttpUtils runs blocking HTTP requests on HttpClient or WebClient and applies a proxy
 * from the Unity container and the global default-credentials setting. Most request paths log
 * failures instead of throwing them, returning null, an empty string or false. JsonUtils
 * serializes objects the same way and returns "" on failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using ExcelAddIn.FormulaData;
using ExcelAddIn.UI.Investments.Models;
using Unity;
using Utilities;
using MIMICShared;
using MIMICShared.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExcelAddIn.Utils {
    public class ServerAction {
        public static string QuerySecuritiesbyKey(String key) {
            // A locally configured debug e-mail, when set, replaces the logged-in user's name in
            // the email query parameter.
            var strUser = StringUtil.IsNotNullOrEmpty(VelteroConfig.LocalDebugUserEmail)
                ? VelteroConfig.LocalDebugUserEmail
                : UserCredentials.ExcelAPI_User;

            var url = String.Format("{0}?key={1}&email={2}",
                    XMLSetting.getSecAutoSuggestPage(),
                    HttpUtility.UrlEncode(key),
                    HttpUtility.UrlEncode(strUser))
                ;
            // GetWithCookieSync returns null on any failure, and the ?? below turns that into ""
            // for callers.
            var response = HttpUtils.GetWithCookieSync(url, ClientAttribution.GetCookieMap(), ClientAttribution.GetToken());
            AutoLogin(response);
            return response ?? "";
        }

        public static string QuerySecurityInfoBySecurityID(string key)
        {
            // An empty key or an unset info page returns an empty string without sending a
            // request.
            if (string.IsNullOrEmpty(key)) {
                return string.Empty;
            }

            var secInfoPage = XMLSetting.getSecInfoPage();
            if (string.IsNullOrEmpty(secInfoPage))
            {
                return string.Empty;
            }
            
            try {
                var url = $"{secInfoPage}?secId={HttpUtility.UrlEncode(key)}";
                var response = HttpUtils.GetWithCookieSync(url, ClientAttribution.GetCookieMap(),
                    ClientAttribution.GetToken());
                AutoLogin(response);
                return response ?? "";
            }
            catch (Exception ex) {
                Helper.LogError("[QuerySecurityInfoBySecurityID] Exception: " + ex);
            }

            return string.Empty;
        }

        
        public static String QueryIndicatorbyKey(String key) {
            String response = null;
            var url =
                $"{XMLSetting.getEconomicMarketAction()}";

            var value = HttpUtility.UrlEncode(key);
            var contentType = "application/x-www-form-urlencoded";
            // The key is URL-encoded before GeneratePostData puts it after "dataStr=", so the body
            // is one form-encoded pair.
            var post = GeneratePostData(value);
            var resultByte = HttpUtils.PostSync(url, post, ClientAttribution.GetCookieMap(), ClientAttribution.GetToken(),
                contentType);

            if (resultByte != null && resultByte.Length > 0) {
                // On a null or empty reply, response stays null. AutoLogin ignores it and the ??
                // returns "".
                response = Encoding.GetEncoding("UTF-8").GetString(resultByte);
            }

            AutoLogin(response);
            return response ?? "";
        }

        /// <summary>
        /// Expects a value that is already URL-encoded. The text is turned into bytes with
        /// Encoding.Default.
        /// </summary>
        public static byte[] GeneratePostData(string key) {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("dataStr=");
            stringBuilder.Append(key);

            return Encoding.Default.GetBytes(stringBuilder.ToString());
        }

        public static String GetDataPointAttributes(String secId, String dpId, String tab, String secName="", String dpName="", String curr="", String paraNames="", String paraValues="") {
            // When the id ends with the cloud data symbol, every occurrence of that symbol is
            // removed before sending.
            if (IsCloudSymbol(dpId)) {
                dpId = dpId.Replace(ExcelDatapoints.GetInstance().CloudDataSymbol, "");
            }
            // secId goes into the query without encoding, so it must already be URL-safe. Every
            // other value is URL-encoded.
            var url = String.Format("{0}?secId={1}&dpId={2}&tab={3}&dpName={4}&secName={5}&curr={6}&paraNames={7}&paraValues={8}",
                XMLSetting.getDataPointAttrPage(),
                secId,
                HttpUtility.UrlEncode(dpId),
                HttpUtility.UrlEncode(tab),
                HttpUtility.UrlEncode(dpName),
                HttpUtility.UrlEncode(secName),
                HttpUtility.UrlEncode(curr),
                HttpUtility.UrlEncode(paraNames),
                HttpUtility.UrlEncode(paraValues))
                ;
            var response = HttpUtils.GetWithCookieSync(url, ClientAttribution.GetCookieMap(), ClientAttribution.GetToken());
            AutoLogin(response);
            return response ?? "";
        }

        private static bool IsCloudSymbol(String dpId) {
            if (dpId.EndsWith(ExcelDatapoints.GetInstance().CloudDataSymbol)) {
                return true;
            }
            return false;
        }

        public static String GetMemberList() {
            // Uses the default 120-second timeout of GetWithCookieSync.
            var response = HttpUtils.GetWithCookieSync(XMLSetting.GetMemberPage(), ClientAttribution.GetCookieMap(), ClientAttribution.GetToken());
            AutoLogin(response);
            return response ?? "";
        }

        public static string GetUserSetting(string urlAppend) {
            var cookieName = XMLSetting.getVariableInfo("EPI_COOKIE_NAME");
            // With no cookie map or no token, no request is made and "" is returned.
            if (!ClientAttribution.HasCookieMap() || String.IsNullOrEmpty(ClientAttribution.Token))
                return "";

            var url = XMLSetting.getUserSettingService();

            // urlAppend is added verbatim, so it must carry its own "?" or "&" and its own
            // encoding.
            if (StringUtil.IsNotNullOrEmpty(urlAppend))
                url += urlAppend;

            var response = HttpUtils.GetWithCookieSync(url, ClientAttribution.GetCookieMap(), ClientAttribution.GetToken());
            AutoLogin(response);
            return response ?? "";
        }

        public static DateTime GetInceptionDate(String secId) {
            // The cache key is the upper-cased id plus "####", so ids that differ only in case
            // share one entry.
            var key = $"{secId.ToUpper()}####";
            var response = FunctionResultCache.GetCachedItem(key) as String;
            AutoLogin(response);
            if (string.IsNullOrEmpty(response)) {
                response =
                    HttpUtils.GetWithCookieSync(string.Format("{0}?secId={1}&version={2}",
                        XMLSetting.GetInceptionDatePage(),
                        HttpUtility.UrlEncode(secId),
                        "9.5.3"),
                        ClientAttribution.GetCookieMap(),
                        ClientAttribution.GetToken());
                AutoLogin(response);
                // An empty or login-required reply returns the default inception date and is not
                // cached, so the next call asks the server again.
                if (string.IsNullOrEmpty(response) || XMLSetting.containMultiVariable(response, "LOGIN_NEED"))
                    return DateRange.INCEPTION_DATE;
                FunctionResultCache.AddToCache(key, response);
            }

            // The month-first ShortDatePattern lets Convert.ToDateTime read the server text. Text
            // it cannot parse throws to the caller, including cached text on every later call.
            var cultureInfo = new DateTimeFormatInfo {
                ShortDatePattern = "MM-dd-yyyy"
            };
            return Convert.ToDateTime(response, cultureInfo);
        }

        /// <summary>
        /// Makes threads take turns at auto-login and guards tryTimes.
        /// </summary>
        private static readonly Object locker = new Object();
        /// <summary>
        /// Counts login-required replies since the last login that produced a token.
        /// </summary>
        private static int tryTimes = 0;

        private static void AutoLogin(string response)
        {
            // Only replies that carry the LOGIN_NEED marker from XMLSetting start a login.
            if (string.IsNullOrEmpty(response) || !XMLSetting.containMultiVariable(response, "LOGIN_NEED")) {
                return;
            }
            lock (locker) {
                // Trace: if the token stays empty, the first and second such replies call DoLogin
                // (tryTimes 1 and 2). From the third on, tryTimes is 3 or more and no login is
                // tried, because only a non-empty token resets it to 0.
                tryTimes++;
                if (tryTimes < 3)
                {
                    Helper.LogError(string.Format("Login error when get data from server side.", Array.Empty<object>()));
                    ClientAttribution.DoLogin(false, false);
                    Helper.LogInfo("Auto Login...");
                    if (StringUtil.IsNotNullOrEmpty(ClientAttribution.Token))
                    {
                        tryTimes = 0;
                    }
                }
            }
        }
    }

    // Provides some HTTP utility methods that may help in downloading files and setting request properties.
    public static class HttpUtils {
        
        /// <summary>
        /// Timeouts are in milliseconds: 600000 is ten minutes and 120000 is two minutes.
        /// </summary>
        public const int Timeout_600s = 600000;
        public const int ShortTimeout_120s = 120000;
        /// <summary>
        /// Optional handler factory. When it is unset, each request builds its own handler.
        /// </summary>
        private static Func<HttpClientHandler> _getHandler;

        private static HttpClientHandler GetHttpHandler() {
            if (_getHandler == null) {
                // Each call makes a new handler, so cookies added for one request do not carry
                // into the next.
                return new HttpClientHandler() {
                    CookieContainer = new System.Net.CookieContainer() // Separate the cookie info with other logic
                };
            }

            return _getHandler();
        }

        public static void RegisGetHttpclient(Func<HttpClientHandler> handler) {
            // Only the first registration takes effect. Later ones are ignored until UnRegist
            // clears the factory.
            if (_getHandler == null) {
                _getHandler = handler;
            }
        }

        public static void UnRegist() {
            _getHandler = null;
        }
        
        public static string BuildQueryString(string url, params KeyValuePair<string, string>[] pairs)
        {
            StringBuilder url2 = new StringBuilder();
            url2.Append(url);
            // The first pair starts with "?" only when the URL has none yet, and every other pair
            // uses "&". Example: "page" with (id,1) and (q,a b) gives "page?id=1&q=a+b", because
            // UrlEncode writes a space as "+".
            bool flag = !url.Contains("?");
            foreach (var keyValuePair in pairs)
            {
                if (flag)
                {
                    url2.Append("?");
                    flag = false;
                }
                else
                {
                    url2.Append("&");
                }
                url2.Append(HttpUtility.UrlEncode(keyValuePair.Key));
                url2.Append("=");
                url2.Append(HttpUtility.UrlEncode(keyValuePair.Value));
            }
            return url2.ToString();
        }

        /// <summary>
        /// Returns "" on a failed status or any exception, where the cookie-based GET returns null.
        /// </summary>
        public static string GetSync(string url, int timeout = Timeout_600s) {
            try {
                HttpClientHandler handler = GetHttpHandler();
                SetProxyIfNeededForDirect(handler, url);
                using (HttpClient client = new HttpClient(handler)) {
                    client.Timeout = TimeSpan.FromMilliseconds(timeout);
                    UriBuilder uriBuilder = new UriBuilder(url);
                    using (HttpRequestMessage requestMessage = 
                           new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri)) {
                        // Wait blocks the calling thread. A timeout or network error comes out as
                        // an exception and is logged by the outer catch.
                        var responseTask = client.SendAsync(requestMessage);
                        responseTask.Wait();
                        HttpResponseMessage response = responseTask.Result;
                        if (response.IsSuccessStatusCode) {
                            return response.Content.ReadAsStringAsync().Result;
                        } else {
                            Helper.LogError(
                                $"Error occured while getSync {url} , {response.StatusCode}");
                        }
                    }
                }
            } catch (Exception e) {
                Helper.LogError($"Error occured while getSync {url} , {e.Message}");
            }

            return "";
        }

        public static string GetWithCookieSync(string url, Dictionary<string, string> cookie, string token, int timeOut = ShortTimeout_120s) {
            // An empty URL returns null at once. The ServerAction callers turn that null into ""
            // with ??.
            if (string.Compare(url, "", StringComparison.Ordinal) == 0) {
                Helper.LogError(string.Format("Error occured while getWithCookieSync {0}", url));
                return null;
            }

            // UriBuilder runs outside the try, so a URL it cannot parse throws to the caller
            // instead of returning null.
            var uriBuilder = new UriBuilder(url);
            var uri = uriBuilder.Uri;

            using (var handler = GetHttpHandler()) {
                // The cookie map is added to this handler's container, scoped to the request URI.
                AddCookie(handler, uri, cookie);
                SetProxyIfNeededForDirect(handler, url);
                // An empty CredentialCache replaces any credentials the handler had for this
                // request.
                handler.Credentials = new System.Net.CredentialCache();
                using (HttpClient client = new HttpClient(handler) {
                    Timeout = TimeSpan.FromMilliseconds(timeOut)
                }) {
                    using (var requestMessage = 
                           new HttpRequestMessage(HttpMethod.Get, uri)) {
                        Helper.LogInfo("Url is：" + uri);
                        Helper.LogInfo("TLS version is：" + System.Net.ServicePointManager.SecurityProtocol.ToString());
                        try {
                            var responseTask = client.SendAsync(requestMessage);
                            responseTask.Wait();
                            HttpResponseMessage response = responseTask.Result;
                            if (response.IsSuccessStatusCode) {
                                return response.Content.ReadAsStringAsync().Result;
                            } else {
                                Helper.LogError(
                                    $"Error occured while getWithCookieSync {url} , {response.StatusCode}");
                            }
                        }
                        catch (Exception e) {
                            Helper.LogError(
                                $"Error occured while getWithCookieSync {url} , {e.Message}");
                            Helper.LogError(e);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Posts the ssoToken to SSO API to check if the token is valid.
        /// </summary>
        /// <param name="url">Valiadtion URL</param>
        /// <param name="ssoToken">SSO Token that wants to check</param>
        /// <param name="timeOut">Connection timeout</param>
        /// <returns></returns>
        public static bool PostValidateSSOSessions(string url, string ssoToken, int timeOut = ShortTimeout_120s) {
            // An empty token returns false without contacting the server.
            if (string.Compare(ssoToken, "", StringComparison.Ordinal) == 0) {
                Helper.LogError(
                    $"No SSO Token is passed to validate sso");
                return false;
            }

            var uriBuilder = new UriBuilder(url);
            var uri = uriBuilder.Uri;

            using (var handler = GetHttpHandler()) {
                SetProxyIfNeededForDirect(handler, url);
                handler.Credentials = new System.Net.CredentialCache();
                using (HttpClient client = new HttpClient(handler) {
                    Timeout = TimeSpan.FromMilliseconds(timeOut)
                }) {
                    using (var requestMessage =
                           new HttpRequestMessage(HttpMethod.Post, uri)) {
                        Helper.LogInfo("Url is：" + uri);
                        Helper.LogInfo("TLS version is：" + System.Net.ServicePointManager.SecurityProtocol.ToString());
                        try {
                            requestMessage.Headers.Add("ms-sso", ssoToken);
                            var responseTask = client.SendAsync(requestMessage);
                            responseTask.Wait();
                            HttpResponseMessage response = responseTask.Result;
                            var isValid = false;
                            if (response.IsSuccessStatusCode) {
                                var bodyString = response.Content.ReadAsStringAsync().Result;
                                // The body must be JSON. A missing "valid" property gives false,
                                // and malformed JSON throws into the catch below, which also ends
                                // in false.
                                var sessionsResult = JObject.Parse(bodyString);
                                var validityResult = sessionsResult["valid"];
                                isValid = validityResult?.Value<bool>() ?? false;
                            }
                            // A non-success status also returns false here.
                            return isValid;
                        }
                        catch (Exception e) {
                            Helper.LogError(
                                $"Error occured while PostValidateSSOSessions {url} , {e.Message}");
                            Helper.LogError(e);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Query SSO API to get the Email linked with the ssoToken.
        /// </summary>
        /// <param name="url">Validiation URL</param>
        /// <param name="ssoToken">SSO Token that wants to check</param>
        /// <param name="timeOut">Connection timeout</param>
        /// <returns></returns>
        public static string GetUserSessionsEmail(string url, string ssoToken, int timeOut = ShortTimeout_120s) {
            if (string.Compare(ssoToken, "", StringComparison.Ordinal) == 0) {
                Helper.LogError(
                    $"No SSO Token is passed to retrieved user credential");
                return "";
            }

            var uriBuilder = new UriBuilder(url);
            var uri = uriBuilder.Uri;

            using (var handler = GetHttpHandler()) {
                SetProxyIfNeededForDirect(handler, url);
                handler.Credentials = new System.Net.CredentialCache();
                using (HttpClient client = new HttpClient(handler) {
                    Timeout = TimeSpan.FromMilliseconds(timeOut)
                }) {
                    using (var requestMessage =
                           new HttpRequestMessage(HttpMethod.Get, uri)) {
                        Helper.LogInfo("Url is：" + uri);
                        Helper.LogInfo("TLS version is：" + System.Net.ServicePointManager.SecurityProtocol.ToString());
                        try {
                            requestMessage.Headers.Add("ms-sso", ssoToken);
                            var responseTask = client.SendAsync(requestMessage);
                            responseTask.Wait();
                            HttpResponseMessage response = responseTask.Result;
                            if (response.IsSuccessStatusCode) {
                                var bodyString = response.Content.ReadAsStringAsync().Result;
                                var jwtHandler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
                                // The response body must itself be a JWT. Its claims are decoded
                                // and the first e-mail claim, matched by its full type name, is
                                // returned.
                                var token = jwtHandler.ReadJwtToken(bodyString);
                                var emailClaim = token.Claims.FirstOrDefault(o =>
                                    o.Type == "https://pelvefen.com/email");
                                if (emailClaim != null) {
                                    return emailClaim.Value;
                                }
                            }
                        }
                        catch (Exception e) {
                            Helper.LogError(
                                $"Error occured while GetUserSessionsEmail {url} , {e.Message}");
                            Helper.LogError(e);
                        }
                    }
                }
            }
            // Any failure, or a token without that claim, returns "".
            return "";
        }

        /// <summary>
        /// Failures are only logged, so the caller cannot tell from this method whether the file
        /// was written.
        /// </summary>
        public static void GetAndSaveZipWithCookieSync(string url, Dictionary<string, string> cookie, string targetPath, int timeOut = ShortTimeout_120s) {
            if (string.Compare(url, "", StringComparison.Ordinal) == 0) {
                Helper.LogError(string.Format("Error occured while GetAndSaveZipWithCookieSync {0}", url));
                return;
            }

            var uriBuilder = new UriBuilder(url);
            var uri = uriBuilder.Uri;

            using (var handler = GetHttpHandler()) {
                AddCookie(handler, uri, cookie);
                SetProxyIfNeededForDirect(handler, url);
                handler.Credentials = new System.Net.CredentialCache();
                using (HttpClient client = new HttpClient(handler) {
                    Timeout = TimeSpan.FromMilliseconds(timeOut)
                }) {
                    using (var requestMessage =
                           new HttpRequestMessage(HttpMethod.Get, uri)) {
                        Helper.LogInfo("Url is：" + uri);
                        Helper.LogInfo("TLS version is：" + System.Net.ServicePointManager.SecurityProtocol.ToString());
                        try {
                            requestMessage.Headers.Add("ContentType", "application/zip");
                            var responseTask = client.SendAsync(requestMessage);
                            responseTask.Wait();
                            HttpResponseMessage response = responseTask.Result;
                            if (response.IsSuccessStatusCode) {
                                using (Stream ms = response.Content.ReadAsStreamAsync().Result) {
                                    // ".zip" is appended to the target path; an existing file is
                                    // truncated before the download is written.
                                    using (var outputStream = File.Create(targetPath + ".zip")) {
                                        ms.CopyTo(outputStream);
                                    }
                                }
                            } else {
                                Helper.LogError(
                                    $"Error occured while GetAndSaveZipWithCookieSync {url} , {response.StatusCode}");
                            }
                        }
                        catch (Exception e) {
                            Helper.LogError(
                                $"Error occured while GetAndSaveZipWithCookieSync {url} , {e.Message}");
                            Helper.LogError(e);
                        }
                    }
                }
            }
        }

        private static void AddCookie(HttpClientHandler handler,Uri uri, Dictionary<string, string> cookies)
        {
            // A null or empty cookie map leaves the container untouched.
            if (cookies == null || cookies.Count == 0)
            {
                return;
            }
            foreach (var pair in cookies)
            {
                handler.CookieContainer.Add(uri, new System.Net.Cookie(pair.Key, pair.Value));
            }
        }

        /// <summary>
        /// Sends the bytes as the body with the given media type. Returns null for an empty URL, a
        /// failed status or an exception.
        /// </summary>
        public static byte[] PostSync(string url, byte[] post, Dictionary<string, string> cookie, string token, string contentType = "application/octet-stream", int timeout = HttpUtils.Timeout_600s) {
            if (string.Compare(url, "", StringComparison.Ordinal) == 0) {
                Helper.LogError(string.Format("Error occured while postSync {0}", url));
                return null;
            }

            var uriBuilder = new UriBuilder(url);
            var uri = uriBuilder.Uri;
            using (var handler = GetHttpHandler()) {
                AddCookie(handler, uri, cookie);
                SetProxyIfNeededForDirect(handler, url);
                using (HttpClient client = new HttpClient(handler) {
                    Timeout = TimeSpan.FromMilliseconds(timeout)
                }) {
                    using (var requestMessage =
                           new HttpRequestMessage(HttpMethod.Post, uri)) {
                        requestMessage.Content = new ByteArrayContent(post);
                        requestMessage.Content.Headers.ContentType =
                            new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
                        // 开启 TCP 链接复用
                        requestMessage.Content.Headers.Add("Keep-Alive", "true");
                        try {
                            // .Result blocks like Wait, and any exception comes wrapped and is
                            // logged by the catch below.
                            var response = client.SendAsync(requestMessage).Result;
                            if (response.IsSuccessStatusCode) {
                                var responseUrl = response.RequestMessage.RequestUri.ToString();
                                // If the request URI of a successful reply contains either login
                                // page marker, the EXCEPTION_LOGIN setting is returned as bytes
                                // instead of the body.
                                if (XMLSetting.containVariable(responseUrl, "LOGIN_ASPX") || XMLSetting.containVariable(responseUrl, "LOGIN_NOUI")) {
                                    return HttpUtils.StringToByte(XMLSetting.getVariableInfo("EXCEPTION_LOGIN"));
                                }
                                return response.Content.ReadAsByteArrayAsync().Result;
                            } else {
                                Helper.LogError(
                                    $"Error occured while postSync {url} , {response.StatusCode}");
                            }
                        }
                        catch (Exception e) {
                            Helper.LogError($"Error occured while postSync {url} , {e.Message}");
                        }
                    }
                }
            }

            return null;
        }

        private static byte[] StringToByte(string str) {
            // Each digit character becomes a byte holding that digit's value, and every other
            // character leaves a 0 byte. For example, "a1b2" gives {0,1,0,2}.
            if (string.IsNullOrEmpty(str)) {
                return null;
            }
            byte[] byteArray = new byte[str.Length];
            for (int i = 0; i < str.Length; i++) {
                if (int.TryParse(str[i].ToString(), out var x)) {
                    byteArray[i] = (byte)x;
                }
            }
            return byteArray;
        }
        public static bool DownloadFile(string url, string file) {
            // Becomes true only when DownloadFile finishes without throwing. Any failure is logged
            // and returns false.
            bool success = false;
            try {
                using (WebClient client = new WebClient()) {
                    SetProxyIfNeededForDirect(client, url);
                    client.DownloadFile(url, file);
                    success = true;
                }
            } catch (Exception e) {
                Helper.LogError(string.Format("Error occured while DownloadFile {0} , {1}", url, e.Message));
            }

            return success;
        }

        public static void SetProxyIfNeededForDirect(WebClient request, string url) {
            // The proxy utility is resolved from the Unity container on every call, so it must be
            // registered before any request is made.
            var proxyUtil = UnityUtils.UnityContainer.Resolve<Utilities.Proxy.IProxyUtils>();
            request.UseDefaultCredentials = GlobalSettingsUtils.UseDefaultCr;
            request.Proxy = proxyUtil.GetProxy(url, "Direct Request", false);
        }

        public static void SetProxyIfNeededForDirect(HttpClientHandler handler, string url) {
            var proxyUtil = UnityUtils.UnityContainer.Resolve<Utilities.Proxy.IProxyUtils>();
            // UseDefaultCredentials follows the same global setting in both the WebClient and
            // HttpClientHandler overloads.
            handler.UseDefaultCredentials = GlobalSettingsUtils.UseDefaultCr;
            handler.Proxy = proxyUtil.GetProxy(url, "Direct Handler", false);
        }
    }

    class JsonUtils {
        /// <summary>
        /// Returns "" and logs the reason when Newtonsoft.Json cannot serialize the object.
        /// </summary>
        public static string Serialize(object o) {
            try {
                return JsonConvert.SerializeObject(o);
            } catch (Exception e) {
                Helper.LogError("Failed to serialize object" + e.Message);
                return "";
            }
        }
    }
}
