/*
 * Extends WebClient so every request gets a long timeout and one shared CookieContainer.
 * GetWebRequest attaches the container, and both GetWebResponse overrides copy response cookies
 * into it, so cookies set by one response go out with later requests from the same instance.
 */
using System;
using System.Net;

namespace MIMICShared
{
    public class TimeoutWebClient : WebClient
    {
        private CookieContainer _container;

        // Constructor
        public TimeoutWebClient()
        {
            _container = new CookieContainer();
        }

        public CookieContainer CookieContainer
        {
            get { return _container; }
            // Replacing the container changes both what later requests send and where ReadCookies
            // stores cookies, since both use this field.
            set { _container = value; }
        }

        // Overriding the GetWebRequest method to add the timeout property
        protected override WebRequest GetWebRequest(Uri address)
        {
            var webRequest = (HttpWebRequest) base.GetWebRequest(address);

            if (webRequest == null)
            {
                return null;
            }
            
            // HttpWebRequest.Timeout is in milliseconds, so 18,000,000 is five hours.
            webRequest.Timeout = 18000000;
            webRequest.CookieContainer = CookieContainer;
            return webRequest;
        }

        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            WebResponse response = base.GetWebResponse(request, result);
            ReadCookies(response);
            return response;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            ReadCookies(response);
            return response;
        }

        private void ReadCookies(WebResponse r)
        {
            // Non-HTTP responses carry no cookie collection and are skipped.
            var response = r as HttpWebResponse;
            if (response == null)
            {
                return;
            }
            
            CookieCollection cookies = response.Cookies;
            _container.Add(cookies);
        }
    }
}
