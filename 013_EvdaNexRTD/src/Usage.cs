using System;
using Newtonsoft.Json;

namespace EvdaNex.RTD
{
    /// <summary>
    /// One use of an add-in function, posted by RTDHelper.PostUsage to the server it was used
    /// with. The login and host only address the post; the other fields are its JSON.
    /// </summary>
    public class Usage
    {
        public Usage(string function, string user, string password, string host)
        {
            this.function = function;
            User = user;
            Password = password;
            Host = host;
            time = DateTime.UtcNow.ToString("o");
            version = RTDHelper.GetUserAgent();
            excel = RTDHelper.XLVersion;
        }

        [JsonIgnore]
        public string Password { get; private set; }

        [JsonIgnore]
        public string Host { get; private set; }

        [JsonProperty("user")]
        public string User { get; private set; }

        public string function;
        public string time;
        public string version;
        public string excel;
        public string ShowCorrections;
        public string plot;
        public string seabydt;
        public string DateHourCross;
        public string starttime;
        public string endtime;

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
