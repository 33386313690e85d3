// Stand-in for the CometD .NET client's BayeuxClient (Cometd.Client): handshake, the long-poll connect loop, publish, disconnect and cookies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Cometd.Bayeux;
using Cometd.Bayeux.Client;
using Cometd.Client.Transport;
using Cometd.Common;

namespace Cometd.Client
{
    /// <summary>
    /// A Bayeux client over long-polling. handshake() starts a background thread that hands
    /// shakes for a clientId and then keeps one /meta/connect request waiting at the server;
    /// each answer's messages go to the listeners of their channels. Publishes go out on their
    /// own requests. Cookies set here, and those the server sets, go with every request.
    /// </summary>
    public class BayeuxClient
    {
        private const int DefaultServerTimeout = 30000;
        private const int MaxBackoff = 30000;

        private readonly string _url;
        private readonly Uri _uri;
        private readonly ClientTransport _transport;
        private readonly Dictionary<string, BayeuxClientChannel> _channels = new Dictionary<string, BayeuxClientChannel>();
        private CookieContainer _cookies = new CookieContainer();
        private volatile string _clientId;
        private volatile bool _disconnecting;
        private volatile bool _connected;
        private Thread _thread;
        private int _messageId;
        private int _serverTimeout = DefaultServerTimeout;
        private int _interval;

        public BayeuxClient(string url, IList<ClientTransport> transports)
        {
            _url = url;
            _uri = new Uri(url);
            _transport = transports.First();
        }

        /// <summary>True while the last /meta/connect was answered successfully.</summary>
        public bool Connected
        {
            get { return _connected; }
        }

        public IClientSessionChannel getChannel(string channelName)
        {
            lock (_channels)
            {
                BayeuxClientChannel channel;
                if (!_channels.TryGetValue(channelName, out channel))
                {
                    channel = new BayeuxClientChannel(this, new ChannelId(channelName));
                    _channels[channelName] = channel;
                }
                return channel;
            }
        }

        /// <summary>Sent with every request to the Bayeux URL's server; maxAge 0 removes it, a negative one keeps it for the session.</summary>
        public void setCookie(string name, string value, string domain, string path, int maxAge)
        {
            var cookie = new Cookie(name, value ?? string.Empty, "/");
            if (maxAge == 0)
                cookie.Expired = true;
            else if (maxAge > 0)
                cookie.Expires = DateTime.Now.AddSeconds(maxAge);
            _cookies.Add(_uri, cookie);
        }

        public string getCookie(string name)
        {
            var cookie = _cookies.GetCookies(_uri)[name];
            return cookie == null ? null : cookie.Value;
        }

        public void ClearCookies()
        {
            _cookies = new CookieContainer();
        }

        /// <summary>Starts the handshake and then the connect loop on a background thread.</summary>
        public void handshake()
        {
            _disconnecting = false;
            _thread = new Thread(Run) { IsBackground = true, Name = "Bayeux " + _url };
            _thread.Start();
        }

        /// <summary>Sends /meta/disconnect, hands its answer to the listeners and ends the connect loop.</summary>
        public void disconnect()
        {
            _disconnecting = true;
            var clientId = _clientId;
            _clientId = null;
            _connected = false;
            _transport.Abort();
            if (clientId == null)
                return;
            var message = NewMessage(ChannelId.META_DISCONNECT);
            message["clientId"] = clientId;
            try
            {
                Dispatch(_transport.Send(_url, new List<IMessage> { message }, _cookies, 10000));
            }
            catch (Exception ex)
            {
                Dispatch(Failure(message, ex));
            }
        }

        private DictionaryMessage NewMessage(string channel)
        {
            var message = new DictionaryMessage();
            message["channel"] = channel;
            message["id"] = Interlocked.Increment(ref _messageId).ToString();
            return message;
        }

        /// <summary>The answer a failed request stands for: the request's channel and id, not successful.</summary>
        private static IList<IMessage> Failure(IMessage request, Exception ex)
        {
            var reply = new DictionaryMessage();
            reply["channel"] = request.Channel;
            reply["id"] = request.Id;
            reply["successful"] = false;
            reply["error"] = ex.Message;
            return new List<IMessage> { reply };
        }

        private void Run()
        {
            var backoff = 0;
            var needHandshake = true;
            while (!_disconnecting)
            {
                if (backoff > 0)
                    Thread.Sleep(backoff);
                if (_disconnecting)
                    break;
                if (needHandshake)
                {
                    var hs = NewMessage(ChannelId.META_HANDSHAKE);
                    hs["version"] = "1.0";
                    hs["minimumVersion"] = "1.0";
                    hs["supportedConnectionTypes"] = new[] { _transport.Name };
                    IList<IMessage> replies;
                    try
                    {
                        replies = _transport.Send(_url, new List<IMessage> { hs }, _cookies, DefaultServerTimeout);
                    }
                    catch (Exception ex)
                    {
                        replies = Failure(hs, ex);
                    }
                    if (_disconnecting)
                        break;
                    var reply = replies.FirstOrDefault(m => m.Channel == ChannelId.META_HANDSHAKE);
                    if (reply != null && reply.Successful)
                    {
                        _clientId = reply.ClientId;
                        ApplyAdvice(reply);
                    }
                    Dispatch(replies);
                    if (reply == null || !reply.Successful)
                    {
                        if (reply != null && Reconnect(reply) == "none")
                            break;
                        backoff = NextBackoff(backoff);
                        continue;
                    }
                    needHandshake = false;
                    backoff = 0;
                    // The first connect is answered at once, as the protocol asks.
                    if (!Connect(0, ref needHandshake, ref backoff))
                        break;
                    continue;
                }
                if (!Connect(_serverTimeout, ref needHandshake, ref backoff))
                    break;
            }
            _connected = false;
        }

        /// <summary>One /meta/connect round; false when the server advises not to reconnect.</summary>
        private bool Connect(int timeout, ref bool needHandshake, ref int backoff)
        {
            var clientId = _clientId;
            if (clientId == null)
                return false;
            var message = NewMessage(ChannelId.META_CONNECT);
            message["clientId"] = clientId;
            message["connectionType"] = _transport.Name;
            if (timeout == 0)
                message["advice"] = new Dictionary<string, object> { { "timeout", 0 } };
            IList<IMessage> replies;
            try
            {
                replies = _transport.Send(_url, new List<IMessage> { message }, _cookies, timeout + DefaultServerTimeout);
            }
            catch (Exception ex)
            {
                if (_disconnecting)
                    return false;
                replies = Failure(message, ex);
            }
            if (_disconnecting)
                return false;
            var reply = replies.FirstOrDefault(m => m.Channel == ChannelId.META_CONNECT);
            if (reply != null)
            {
                ApplyAdvice(reply);
                _connected = reply.Successful;
            }
            Dispatch(replies);
            if (reply != null && !reply.Successful)
            {
                var reconnect = Reconnect(reply);
                if (reconnect == "none")
                    return false;
                if (reconnect == "handshake")
                {
                    _clientId = null;
                    needHandshake = true;
                }
                backoff = NextBackoff(backoff);
                return true;
            }
            backoff = _interval;
            return true;
        }

        private static int NextBackoff(int backoff)
        {
            return Math.Min(MaxBackoff, backoff <= 0 ? 1000 : backoff * 2);
        }

        private static string Reconnect(IMessage reply)
        {
            object value = null;
            if (reply.Advice != null)
                reply.Advice.TryGetValue("reconnect", out value);
            return value as string;
        }

        private void ApplyAdvice(IMessage reply)
        {
            var advice = reply.Advice;
            if (advice == null)
                return;
            object value;
            if (advice.TryGetValue("timeout", out value) && value != null)
                _serverTimeout = Convert.ToInt32(value);
            if (advice.TryGetValue("interval", out value) && value != null)
                _interval = Convert.ToInt32(value);
        }

        /// <summary>Hands each message to the listeners of its channel.</summary>
        private void Dispatch(IList<IMessage> messages)
        {
            foreach (var message in messages)
            {
                if (message.Channel == null)
                    continue;
                BayeuxClientChannel channel;
                lock (_channels)
                    _channels.TryGetValue(message.Channel, out channel);
                if (channel != null)
                    channel.NotifyListeners(message);
            }
        }

        /// <summary>Sends the data to the channel on its own request; the answer goes to the listeners.</summary>
        private void Publish(string channel, object data)
        {
            var message = NewMessage(channel);
            message["data"] = data;
            message["clientId"] = _clientId;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                IList<IMessage> replies;
                try
                {
                    replies = _transport.Send(_url, new List<IMessage> { message }, _cookies, DefaultServerTimeout);
                }
                catch (Exception ex)
                {
                    replies = Failure(message, ex);
                }
                Dispatch(replies);
            });
        }

        public class BayeuxClientChannel : AbstractSessionChannel
        {
            private readonly BayeuxClient _client;

            public BayeuxClientChannel(BayeuxClient client, ChannelId id) : base(id)
            {
                _client = client;
            }

            public override void publish(object data)
            {
                _client.Publish(Id, data);
            }
        }
    }
}
