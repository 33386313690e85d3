/*
 * Opens a web page for adding a feed: on construction it asks the commodity access URL for a token
 * with the stored real-time user name and password. The token comes from the response's Token
 * header and, when present, is added as a jwt query value to AddFeedUrl, which is then started as
 * a process. Request errors are logged, not shown, and leave the token empty, so nothing is
 * opened. The button handler only closes the window.
 */
using System.Diagnostics;
using System.Windows;
using MIMICShared;
using EvdaNex.RTD;
using TORNERO.MarketPlace;

namespace SelraVik
{
    /// <summary>
    /// Interaction logic for UploadAddFeedModal.xaml
    /// </summary>
    public partial class UploadAddFeedModal : Window
    {
        public UploadAddFeedModal()
        {
            InitializeComponent();
            // The request runs synchronously, so constructing the window waits for it to finish.
            var token = getToken();
  
            if (!string.IsNullOrEmpty(token))
            {
                Process.Start(RTDHelper.AddFeedUrl + token);
            }
        }

        private string getToken()
        {
            string token = "";
            string url = RTDHelper.accessCommodityURL;
            // Only null is excluded; empty strings still reach the request.
            if (RTDHelper.RTDUserName != null && RTDHelper.RTDPassword != null)
            {
                try
                {
                    using (var response = Helper.GetHttpWebRequestForMP(url, RTDHelper.RTDUserName, RTDHelper.RTDPassword, string.Empty, true).GetResponse())
                    {
                        Helper.LogInfo("response URI is :" + response.ResponseUri.ToString() + "\r\n responseid is :"+ response.Headers["X-API-RequestId"]);
                        token = response.Headers.Get("Token");
                    }
                }
                catch (System.Exception e)
                {
                    Helper.LogError(string.Format("Error occured while getToken, e={0}", e.Message));
                }
            }
            if (!string.IsNullOrEmpty(token))
            {
                // Escaping keeps characters such as '+' and '=' intact in the query: "a+b="
                // becomes "a%2Bb%3D".
                token = "?jwt=" + System.Uri.EscapeDataString(token);
            }
            return token;
        }

        private void CloseAndRefreshFeeds_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
