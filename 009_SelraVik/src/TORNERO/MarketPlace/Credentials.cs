using System;
using System.Net;
using System.Windows.Forms;
using Utilities;
using MIMICShared;
using EvdaNex;

namespace TORNERO.MarketPlace
{
    public class Credentials
    {       public Credentials()  {        }
        /// <summary>
        /// Represents the users email address - also the user name used to authenticate with the service
        /// </summary>
        public string Email;
        /// <summary>
        /// Represents the user password used to authenticate with the service
        /// </summary>
        public string Password;
        /// <summary>
        /// Represents the protocol to be used (HTTP or HTTPS) to access the service
        /// </summary>
        public string Protocol;
        /// <summary>
        /// Represents the Market Place server URI
        /// </summary>
        public string Server;
        public string Domain;
        /// <summary>
        /// Represents the port number used to connect to the service
        /// </summary>
        public string Port;
        /// <summary>
        /// The client id used to connect. This identifier is required by the service to create a unique session for the user credential.
        /// </summary>
        public string ClientId;
        /// <summary>
        /// The user session id returned by the Market Place service when connected
        /// </summary>
        public string SessionId;
        /// <summary>
        /// The Amazon session ID returned by the Market Place service when connected, if SessionKernel is used
        /// </summary>
        public string AmazonSessionId;
        public string BayeuxBrowserSessionId;
        public string BaseUrl;
        public string LoginError;
        public bool IsLoggedOn;
        /// <summary>
        /// True while a real-time login runs (EvdaNex.RTD.RTDHelper.RTDLoginOnly clears it when it ends).
        /// </summary>
        public volatile bool LogProcessStart;
        public CookieCollection CookieCollection;

        public static string EncodePassword(string password)
        {
            return Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(password));
        }

        public static string DecodePassword(string encoded)
        {
            return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(encoded));
        }

        /// <summary>
        /// This function will fetch MP username/password from
        /// "In Memory RTDCredentialStore", if RTD credentials already stored in Memory, return.
        /// </summary>
        public static void SetCredentials(ref string email, ref string password, ref bool success, bool forUnitTest = false)
        {
            email = EvdaNex.RTD.RTDHelper.RTDUserName;
            password = EvdaNex.RTD.RTDHelper.RTDPassword;

            success = !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password);
            if (!success)
            {
                int encoding = 0;
                string salt = null;

                // now retrieve the user credentials
                MIMICShared.Model.UserCredentials.ReadRTDCredentials(ref email, ref password, ref salt, ref encoding);
                success = !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password);
            }
        }
    }
}
