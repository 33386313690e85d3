using System;
using System.IO;
using System.Net;
using EvdaNex.RTD;
using MIMICShared.ViewModel;
using Utilities;

namespace MIMICShared.Services
{
    /// <summary>
    /// The connection tests of the Test Connections window. Direct and MIM go to the rs/api server of
    /// the default connection with its user (Basic auth); Marketplace and RTD go to the marketplace
    /// data API (RTDHelper.URL_BASE) with the marketplace user. Each Retrieve* answers an empty
    /// string on success and the reason otherwise.
    /// </summary>
    public class ConnectionTester : IConnectionTester
    {
        private const string DirectRelTestPath = "/marketplacetest/reltest";
        private const string DirectUIProfileTestPath = "/marketplacetest/uiprofiletest";
        private const string MarketplaceEntitlementTestPath = "marketplace/entitlementtest";
        private const string MarketplaceRtdEntitlementTestPath = "marketplace/entitlementrtdtest";

        private static ServerSettingViewModel Settings
        {
            get { return ServerSettingViewModel.Instance; }
        }

        private static string DirectUrl(string path)
        {
            string host = Settings.Host;
            return string.IsNullOrWhiteSpace(host) ? string.Empty : host.TrimEnd('/') + ServiceSetting.baseURI + path;
        }

        private static string MarketplaceUrl(string path)
        {
            if (string.IsNullOrWhiteSpace(Settings.RTDUserName) || string.IsNullOrWhiteSpace(RTDHelper.URL_BASE))
            {
                return string.Empty;
            }
            return RTDHelper.URL_BASE + path;
        }

        public string GetEntitlementForMarketplaceUrl()
        {
            return MarketplaceUrl(MarketplaceEntitlementTestPath);
        }

        public string RetrieveEntitlementForMarketplace(string strUrl)
        {
            return RetrieveFromMarketplace(strUrl);
        }

        public string GetDirectTestUrl()
        {
            return DirectUrl(DirectRelTestPath);
        }

        /// <summary>
        /// The relTest reply starts with "&lt;res&gt;" when the server reached its relation database.
        /// </summary>
        public string RetrieveDataFromDirect(string strUrl)
        {
            return RetrieveFromDirect(strUrl, result => result.IndexOf("<res>", StringComparison.Ordinal) == 0);
        }

        public string GetEntitlementForMimUrl()
        {
            return DirectUrl(DirectUIProfileTestPath);
        }

        public string RetrieveEntitlementForMim()
        {
            return RetrieveFromDirect(GetEntitlementForMimUrl(), result => true);
        }

        public string GetEntitlementForRtdUrl()
        {
            return MarketplaceUrl(MarketplaceRtdEntitlementTestPath);
        }

        public string RetrieveEntitlementForRtd(string strUrl)
        {
            return RetrieveFromMarketplace(strUrl);
        }

        private static string RetrieveFromDirect(string strUrl, Func<string, bool> isValidReply)
        {
            try
            {
                WebClient client = ServiceBase.GetWebClientWithHeaderProxyForTestConnection(Settings.UserName, Settings.Password, Settings.Host, true);
                string result = client.DownloadString(strUrl);
                return !string.IsNullOrEmpty(result) && isValidReply(result) ? string.Empty : AddinConstants.INVALID_CONNECTION;
            }
            catch (Exception ex)
            {
                return Describe(ex);
            }
        }

        private static string RetrieveFromMarketplace(string strUrl)
        {
            try
            {
                HttpWebRequest request = Helper.GetHttpWebRequestForMP(strUrl, Settings.RTDUserName, Settings.RTDPassword, string.Empty, true);
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK ? string.Empty : response.StatusCode + " " + response.StatusDescription;
                }
            }
            catch (Exception ex)
            {
                return Describe(ex);
            }
        }

        /// <summary>
        /// The message of the failure, with the server's status and reply for an HTTP error.
        /// </summary>
        private static string Describe(Exception ex)
        {
            Helper.LogError(ex);
            var webException = ex as WebException;
            var response = webException == null ? null : webException.Response as HttpWebResponse;
            if (response == null)
            {
                return ex.Message;
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return (int)response.StatusCode + " " + response.StatusDescription + Environment.NewLine + reader.ReadToEnd();
            }
        }
    }
}
