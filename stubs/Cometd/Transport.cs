// Stand-in for the CometD .NET client's transports (Cometd.Client.Transport): Bayeux JSON messages POSTed over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Cometd.Bayeux;
using Cometd.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cometd.Client.Transport
{
    public abstract class ClientTransport
    {
        protected ClientTransport(string name, IDictionary<string, object> options)
        {
            Name = name;
            Options = options ?? new Dictionary<string, object>();
        }

        public string Name { get; private set; }

        public IDictionary<string, object> Options { get; private set; }

        /// <summary>Sends the messages to the Bayeux URL and returns the messages of the answer.</summary>
        public abstract IList<IMessage> Send(string url, IList<IMessage> messages, CookieContainer cookies, int timeoutMs);

        /// <summary>Ends the requests still waiting for an answer.</summary>
        public abstract void Abort();
    }

    /// <summary>Bayeux long-polling: each batch of messages is one HTTP POST of a JSON array, answered by a JSON array.</summary>
    public class LongPollingTransport : ClientTransport
    {
        private readonly List<HttpWebRequest> _pending = new List<HttpWebRequest>();

        public LongPollingTransport(IDictionary<string, object> options) : base("long-polling", options)
        {
        }

        public IWebProxy Proxy { get; set; }

        /// <summary>Sent as the Authorization header of every request when set.</summary>
        public string Authorization { get; set; }

        public string UserAgent { get; set; }

        public override IList<IMessage> Send(string url, IList<IMessage> messages, CookieContainer cookies, int timeoutMs)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;
            request.CookieContainer = cookies;
            if (Proxy != null)
                request.Proxy = Proxy;
            if (!string.IsNullOrEmpty(Authorization))
                request.Headers[HttpRequestHeader.Authorization] = Authorization;
            if (!string.IsNullOrEmpty(UserAgent))
                request.UserAgent = UserAgent;
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(messages));
            request.ContentLength = body.Length;
            lock (_pending)
                _pending.Add(request);
            try
            {
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return Parse(reader.ReadToEnd());
            }
            finally
            {
                lock (_pending)
                    _pending.Remove(request);
            }
        }

        public override void Abort()
        {
            HttpWebRequest[] pending;
            lock (_pending)
                pending = _pending.ToArray();
            foreach (var request in pending)
                request.Abort();
        }

        /// <summary>A JSON array of messages (a single object is taken as an array of one).</summary>
        public static IList<IMessage> Parse(string json)
        {
            var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };
            var token = JToken.ReadFrom(reader);
            var items = token is JArray ? (IEnumerable<JToken>)token : new[] { token };
            return items.OfType<JObject>().Select(o => (IMessage)new DictionaryMessage((IDictionary<string, object>)ToPlain(o))).ToList();
        }

        private static object ToPlain(JToken token)
        {
            var obj = token as JObject;
            if (obj != null)
                return obj.Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
            var array = token as JArray;
            if (array != null)
                return array.Select(ToPlain).ToList();
            var value = token as JValue;
            return value != null ? value.Value : null;
        }
    }
}
