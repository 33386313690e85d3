/*
 * Saves and loads the user's Preferences on the server as XML through async WebClient calls. The
 * URL is built from the host and the user name. Results come back through the caller's callback,
 * and exceptions thrown while starting a call are only logged.
 */
using System;
using System.Net;
using MIMICShared.Model;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using Utilities.Logging;
using Utilities;

namespace MIMICShared.Services
{
    public class UserSettingsService:ServiceBase,IUserSettingsService
    {
        /// <summary>
        /// Used as a format string with ConnectionString and username as its arguments.
        /// </summary>
        static readonly string USERSETTINGURL = AddinConstants.FSURL + ".Preferences";
        /// <summary>
        /// One serializer is shared by Save, Read and SerializePreferences, so it is built only
        /// once per service instance.
        /// </summary>
        XmlSerializer prefSerializer = new XmlSerializer(typeof(Preferences));

        public UserSettingsService(ServiceSetting serviceSettings)
            : base(serviceSettings)
        {
        }

        public void Save(Preferences userPrefs, Action<WebServiceResult> completeCallback)
        {
            try
            {
                string uri = String.Format(USERSETTINGURL, ServiceSetting.ConnectionString, ServiceSetting.username);

                WebClient client = GetWebClientWithHeaderProxy("text/xml");
                // The handler is attached before UploadStringAsync starts, so completion is always
                // observed; the callback gets null if the upload was cancelled.
                client.UploadStringCompleted += (sender, e) =>
                {
                    WebServiceResult weval = GetResult(e);
                    completeCallback(weval);
                };

                string serialzedPrefs = SerializePreferences(userPrefs);
                client.UploadStringAsync(new Uri(uri), "POST", serialzedPrefs);
            }
            catch (Exception ex)
            {
                // If building the URL or client fails, completeCallback is never called.
                Helper.LogError(ex);
                //no message for the callbacks
            }
        }

        public void Read(Action<Preferences, WebServiceResult> completeCallback)
        {
            try
            {
                string uri = String.Format(USERSETTINGURL, ServiceSetting.ConnectionString, ServiceSetting.username);

                WebClient client = GetWebClientWithHeaderProxy("text/xml");
                client.DownloadStringCompleted += ((sender, e) =>
                {
                    try
                    {
                        WebServiceResult weval = GetResult(e);

                        Preferences prefs = null;
                        // Success here means an empty errormsg, so any error, including one with
                        // Status -1, skips deserialization and passes null prefs.
                        if (String.IsNullOrEmpty(weval.errormsg))
                        {
                            using (StringReader readr = new StringReader(e.Result))
                            {
                                prefs = prefSerializer.Deserialize(XmlReader.Create(readr)) as Preferences;
                            }
                        }
                        completeCallback(prefs, weval);
                    }
                    catch (Exception ex)
                    {
                        // Errors from deserialization or from the callback itself are only logged.
                        Helper.LogError(ex);
                    }


                });
                client.DownloadStringAsync(new Uri(uri), "GET");
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                //no message for the callbacks
            }

        }
        private string SerializePreferences(Preferences userPrefs)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                // The reader is created before writing, and Seek rewinds the stream so ReadToEnd
                // returns the serialized XML and not an empty string.
                using (StreamReader reader = new StreamReader(memStream))
                {
                    prefSerializer.Serialize(memStream, userPrefs);
                    memStream.Seek(0, SeekOrigin.Begin);
                    return reader.ReadToEnd();

                }
            }
        }
    }
}
