/*
 * Builds the configured HTTP clients and requests that the service classes use, and turns
 * completed async calls into WebServiceResult values. Each factory adds the shared headers through
 * SetHeaderInfo and then resolves a proxy through SetProxyIfNeeded, which reads IProxyUtils and
 * the default-credentials flag from global settings. Instances keep a ServiceSetting, which
 * supplies the host and the Basic auth header for derived services such as UserSettingsService.
 * Derived classes start an async call on a client from GetWebClientWithHeaderProxy and pass the
 * completed-event args to GetResult in the completion handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml;
using System.Web;
using System.Web.Configuration;
using MIMICShared.Model;
using Unity;
using Utilities.Logging;
using System.IO;
using Utilities;
using Utilities.Proxy;

namespace MIMICShared.Services
{
    public class ServiceBase
    {
        /// <summary>
        /// Timeout in milliseconds (60000 ms = 60 s). Only GetHttpWebRequestWithProxyForEnt uses
        /// it; the other HttpWebRequest factory uses ConnectionTimeOut (18000 * 1000 = 18,000,000
        /// ms).
        /// </summary>
        private static int ConnectionTimeOut4Ent = 60000;
        // 5 Hrs, need to do the update to allow picket fence time out through proxy when there is only one worker
        private static int ConnectionTimeOut = 18000 * 1000;
        /// <summary>
        /// Supplies the host and the credentials for every instance-level client; it is set once by
        /// the constructor.
        /// </summary>
        protected ServiceSetting ServiceSetting;
        public ServiceBase(ServiceSetting settings)
        {
            ServiceSetting = settings;
        }

        /// <summary>
        /// Both event-args overloads forward only Error and Cancelled, so the Result property is
        /// never read here.
        /// </summary>
        protected WebServiceResult GetResult(DownloadStringCompletedEventArgs e)
        {
            return GetResult(e.Error, e.Cancelled);
        }

        protected WebServiceResult GetResult(UploadStringCompletedEventArgs e)
        {
            return GetResult(e.Error, e.Cancelled);
        }

        /// <summary>
        /// Returns null on cancel, so callers must handle a null result. Otherwise Status stays -1
        /// and errormsg stays empty unless an exception is present. For an HTTP protocol error with
        /// a response, the message is narrowed in up to three steps: exception text, then the
        /// status description, then the body's service-error message attribute. For example, a 404
        /// whose body has message="Not found" gives Status 404 and errormsg "Not found".
        /// </summary>
        protected WebServiceResult GetResult(Exception error, Boolean isCanceled)
        {
            //default is success
            int errCode = -1;
            string errMsg = String.Empty;
            if (isCanceled)
            {
                return null;
            }
            if (error != null)
            {
                errMsg = error.Message;
                //See if it is a proxy authentication exception, because we still seem to get 200s
                if (error is WebException && ((WebException)error).Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse resp = ((WebException)error).Response as HttpWebResponse;
                    if (resp != null)
                    {

                        // The status line replaces the generic exception text before the body is
                        // tried, so a body that cannot be parsed still leaves a useful message.
                        errMsg = resp.StatusDescription;
                        errCode = (Int32)resp.StatusCode;
                        //Parse error message in xml
                        try
                        {
                            using (Stream stream = resp.GetResponseStream())
                            {
                                XmlDocument doc = new XmlDocument();
                                // With no stream the document stays empty, SelectSingleNode
                                // returns null, and the status description is kept.
                                if (stream != null)
                                {
                                    doc.Load(stream);
                                }
                                XmlNode errorNode = doc.SelectSingleNode("/service-error");
                                if (errorNode != null && errorNode.Attributes != null)
                                {
                                    //<service-error message="Not found" request-uri="/api/jobs/138" status="404"/>
                                    errMsg = errorNode.Attributes["message"].Value;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // XML parse or read failures land here and are only logged, and errMsg
                            // keeps the status description.
                            Helper.LogError(ex);
                            //Just continue if there is a read-error. We already have an errMsg
                        }
                    }
                }
            }
            return new WebServiceResult(String.Empty, errCode, errMsg);
        }

        /// <summary>
        /// Uses explicit credentials instead of a stored ServiceSetting, so a connection can be
        /// tested before it is saved. The proxy is resolved for host plus baseURI, and reGetProxy
        /// is passed through to IProxyUtils.
        /// </summary>
        public static WebClient GetWebClientWithHeaderProxyForTestConnection(string username, string password, string host,bool reGetProxy=false)
        {
            TimeoutWebClient webClient = new TimeoutWebClient();
            String authHeader = ServiceSetting.GetAuthHeader(username, password);
            SetHeaderInfo(webClient.Headers, authHeader, true);
            string uriStr = host + ServiceSetting.baseURI;
            SetProxyIfNeeded(webClient, uriStr, reGetProxy);
            return webClient;
        }
        private static void AddCookie(TimeoutWebClient client, string url, string cookies)
        {
            // Each name/value pair from Helper.SplitCookie becomes a cookie scoped to the given
            // URL, so the cookies are sent only to that host.
            List<KeyValuePair<string, string>> cookie = Helper.SplitCookie(cookies);
            UriBuilder baseUri = new UriBuilder(url);
            foreach(var item in cookie)
            {
                client.CookieContainer.Add(baseUri.Uri, new Cookie(item.Key,item.Value));
            }
        }

        /// <summary>
        /// Authenticates by cookies alone. SetHeaderInfo is not called, so this client carries no
        /// Authorization, app-version or app-name header.
        /// </summary>
        public static WebClient GetWebClientWithHeaderProxyForTestConnectionForDirect(String cookies , string host, bool reGetProxy = false)
        {
            TimeoutWebClient webClient = new TimeoutWebClient();
            AddCookie(webClient, host, cookies);
            SetProxyIfNeeded(webClient, host, reGetProxy);
            return webClient;
        }

        /// <summary>
        /// Same body as GetWebClientWithHeaderProxy except for the return type. contentType must
        /// not be null because its Length is read; an empty string skips the Content-Type header.
        /// </summary>
        public  static TimeoutWebClient GetTimeoutWebClientWithHeaderProxy(string contentType, ServiceSetting serviceSetting)
        {
            TimeoutWebClient webClient = new TimeoutWebClient();
            SetHeaderInfo(webClient.Headers, serviceSetting.AuthHeader, true);
            if (contentType.Length > 0)
            {
                webClient.Headers.Add("Content-Type", contentType);
            }
            // The proxy is chosen for ConnectionStringForTest (host + baseURI), not for the URL
            // later requested with this client.
            SetProxyIfNeeded(webClient, serviceSetting.ConnectionStringForTest);
            return webClient;
        }
        public static WebClient GetWebClientWithHeaderProxy(string contentType, ServiceSetting serviceSetting)
        {
            TimeoutWebClient webClient = new TimeoutWebClient();
            SetHeaderInfo(webClient.Headers, serviceSetting.AuthHeader, true);
            if (contentType.Length > 0)
            {
                webClient.Headers.Add("Content-Type", contentType);
            }
            SetProxyIfNeeded(webClient, serviceSetting.ConnectionStringForTest);
            return webClient;
        }

        /// <summary>
        /// Called from methods in derived class to retrieve webclient w/ content type
        /// </summary>
        /// <param name="contentType"></param>
        /// <returns></returns>
        protected virtual WebClient GetWebClientWithHeaderProxy(string contentType)
        {
            // Binds the static factory to this instance's ServiceSetting; derived classes may
            // override it to change how clients are built.
            return GetWebClientWithHeaderProxy(contentType, ServiceSetting);
        }

        /// <summary>
        /// Set Proxy for web client if needed
        /// If User/admins choose to authenticate with proxy - need to pick up user-inputted credentials from store
        ///  or if Default credentials are picked up
        /// </summary>
        /// <param name="client"></param>
        /// <param name="uriStr"></param>
        private static void SetProxyIfNeeded(WebClient client, string uriStr,bool reGetProxy=false)
        {
            // Resolved from the global Unity container on every call. UseDefaultCredentials is set
            // whether or not a proxy is found, and the client keeps its default proxy when
            // GetProxy returns null.
            IProxyUtils proxyUtils = Utilities.UnityUtils.UnityContainer.Resolve<IProxyUtils>();
            client.UseDefaultCredentials = Utilities.GlobalSettingsUtils.UseDefaultCr;
            IWebProxy proxy = proxyUtils.GetProxy(uriStr, "Client", reGetProxy);
            if (proxy != null)
            {
                client.Proxy = proxy;
            }
        }

        /// <summary>
        /// Set Proxy for web client if needed
        /// If User/admins choose to authenticate with proxy - need to pick up user-inputted credentials from store
        ///  or if Default credentials are picked up
        /// </summary>
        /// <param name="request"></param>
        /// <param name="uri"></param>
        private static void SetProxyIfNeeded(HttpWebRequest request, Uri uri)
        {
            // Same rules as the WebClient overload, but tagged "Request" and never forcing a fresh
            // proxy lookup.
            IProxyUtils proxyUtils = Utilities.UnityUtils.UnityContainer.Resolve<IProxyUtils>();
            request.UseDefaultCredentials = Utilities.GlobalSettingsUtils.UseDefaultCr;
            IWebProxy proxy = proxyUtils.GetProxy(uri.AbsoluteUri, "Request", false);
            if (proxy != null)
            {
                request.Proxy = proxy;
            }
        }

        public static HttpWebRequest GetHttpWebRequestWithProxyForEnt(string uriStr)
        {
            // No Authorization header is set here; it sends the application header, a 60-second
            // timeout and PreAuthenticate.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uriStr);
            request.Headers["x-beldalor-application"] = Utilities.AddinConstants.ProductnameForEntLogOnly + ";9.5.3";  
            request.Timeout = ConnectionTimeOut4Ent;
            request.PreAuthenticate = true;
            if (GlobalSettingsUtils.SendUserAgent)
            {
                request.UserAgent = Helper.GetUserAgent();
            }
            SetProxyIfNeeded(request, new Uri(uriStr));
            return request;
        }

        public static HttpWebRequest GetHttpWebRequestWithHeaderProxy(Uri uri, string method, string authHeader)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.PreAuthenticate = true;
            request.Method = method;
            request.ContentType = "text/xml";
            // The long timeout lets slow server-side jobs finish before the request gives up.
            request.Timeout = ConnectionTimeOut;
            // setUserAgent is false because HttpWebRequest rejects User-Agent in its Headers
            // collection; the UserAgent property below sets it instead.
            SetHeaderInfo(request.Headers, authHeader, false);
            if (GlobalSettingsUtils.SendUserAgent)
            {
                request.UserAgent = Helper.GetUserAgent();
            }
            SetProxyIfNeeded(request, uri);
            return request;
        }

        public static HttpWebRequest GetHttpWebRequestWithHeaderProxy(string uriStr, string authHeader)
        {
            // Convenience overload that always issues a GET with the text/xml content type from
            // the overload above.
            return GetHttpWebRequestWithHeaderProxy(new Uri(uriStr), "GET", authHeader);
        }

        /// <summary>
        /// Headers.Add appends, so calling this twice on one collection would send duplicate
        /// headers. WebClient accepts User-Agent as a plain header, which is why the WebClient
        /// factories pass true.
        /// </summary>
        private static void SetHeaderInfo(WebHeaderCollection headers, String authHeader, bool setUserAgent)
        {
            headers.Add("Authorization", authHeader);
            headers.Add("app-version", "9.5.3");
            headers.Add("app-name", "Pelvefen Add-In");
            if (setUserAgent && GlobalSettingsUtils.SendUserAgent)
            {
                headers.Add("User-Agent", Helper.GetUserAgent());
            }
        }
    }
}
