/*
 * Wraps a ServerSettingViewModel and derives from it the host URLs and the HTTP Basic
 * Authorization header that ServiceBase and its derived services attach to requests.
 */
using System;
using System.Text;
using MIMICShared.ViewModel;
using System.Web.Configuration;
using MIMICShared.Model;
using Utilities;
namespace MIMICShared.Services
{
    public  class ServiceSetting
    {
        ServerSettingViewModel model;
        public static string baseURI = "/rs/api";

        public ServiceSetting(ServerSettingViewModel settingsModel)
        {
            this.model = settingsModel;
        }

        public ServerSettingViewModel Model
        {
            get { return model; }
        }  

        public string ConnectionString
        {
            get
            {
                // When there is no default connection, the host is an empty string, so the derived
                // URLs below become relative paths such as "/rs/api".
                if (model.GetDefaultConnection() != null)
                    return model.GetDefaultConnection().host;
                else
                    return String.Empty;
            }
        }

        public string ConnectionString4Upload
        {
            get
            {
                // The upload URL is cached in Helper.Url4Uploader the first time it is empty;
                // after that, changes to the default connection no longer affect it.
                string uri = Helper.Url4Uploader;
                // if the Url4Uploader has not set, use current connectionstring
                if(String.IsNullOrEmpty(uri))
                {
                    Helper.Url4Uploader = ConnectionString;
                    uri = Helper.Url4Uploader;
                }
                return uri;
            }
        }

        public string ConnectionStringForTest
        {
            get
            {
                // A host value H becomes H + "/rs/api".
                return ConnectionString + ServiceSetting.baseURI;
            }
        }

        public string username
        {
            get { return model.UserName; }
        }

        public string password
        {
            get { return model.Password; }
        }

        public string AuthHeader
        {
            get
            {
                return GetAuthHeader(username, password);

            }
        }
        public static String GetAuthHeader(string username, string password)
        {
            // Builds the Basic scheme from "user:password" encoded with Encoding.Default. For
            // example, user "a" and password "b" give the bytes of "a:b", so the header is "Basic
            // YTpi".
            return "Basic " + System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(username + ":" + password));
        }         
    }
}
