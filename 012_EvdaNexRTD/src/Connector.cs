/*
 * Runs one CometD long-polling session for real-time quotes. Connect drops any earlier client,
 * builds a new one with proxy, auth and optional user-agent settings, hooks listeners to the meta
 * channels, sets session cookies and starts the handshake. Register then hooks the tick and
 * register listeners once and publishes a register request on /service/cometd. GetQuote reads the
 * tick listener's quote dictionary. A "ConnectionBroken" change from the connect listener is
 * raised again to this object's subscribers until application shutdown clears them.
 */
using Cometd.Bayeux;
using Cometd.Bayeux.Client;
using Cometd.Client;
using Cometd.Client.Transport;
using System;
using System.Collections.Generic;
using Cometd.Common;
using System.ComponentModel;
using System.Net;
using Utilities;
using TORNERO.MarketPlace;

namespace EvdaNex.RTD
{
    public class Connector : INotifyPropertyChanged
    {
        private const string COMETD_PAGE = "/cometd";
        protected DisconnectListener disconnectListener;
        internal ConnectListener connectListener;
        protected RegisterListener registerListener;
        protected TickListener tickListener;
        private HandshakeListener handshakeListener;

        public BayeuxClient bayeuxClient;

        public void Disconnect()
        {
            // Cleanup runs while bayeuxClient is still set, because it needs the client to reach
            // the channels whose listeners it removes.
            CleanupBayeuxClient();
            if (bayeuxClient != null)
                bayeuxClient.disconnect();
            if (bayeuxClient != null)
                bayeuxClient.ClearCookies();
            // Dropping the reference makes IsClientConnected false, and a later Register call
            // fails until Connect runs again.
            bayeuxClient = null;
        }

        /// <summary>
        /// Unlike Disconnect, this keeps the client, its cookies and all listeners, so IsConnected
        /// and IsRegistered still read from the same listener objects.
        /// </summary>
        public void DisconnectBayeuxClient()
        {

            if (bayeuxClient != null)
            {
                bayeuxClient.disconnect();
            }
        }

        private void CleanupBayeuxClient()
        {
            if (bayeuxClient != null)
            {
                bayeuxClient.getChannel("/meta/connect").removeListener(connectListener);
                bayeuxClient.getChannel("/meta/handshake").removeListener(handshakeListener);
                bayeuxClient.getChannel("/meta/disconnect").removeListener(disconnectListener);
                bayeuxClient.getChannel("/service/tenfore").removeListener(tickListener);
                bayeuxClient.getChannel("/service/cometd").removeListener(registerListener);

                if (connectListener != null)
                {
                    connectListener.PropertyChanged -= ConnectListenerPropertyChanged;
                }

                // With the listeners nulled, IsConnected and IsRegistered report false and
                // GetQuote returns -88881 until Connect and Register create new ones.
                connectListener = null;
                disconnectListener = null;
                tickListener = null;
                registerListener = null;
                handshakeListener = null;
            }
        }

        public void Connect(Credentials _credentials)                                                       
        {
            var uri = _credentials.BaseUrl + COMETD_PAGE; 

            var ListClientTransports = new List<ClientTransport>();
            var longPollingTransport = new LongPollingTransport(null)
            {
                Proxy = RTDHelper.GetProxy,
                Authorization =  RTDHelper.GetAuthHeader()
            };
            if (GlobalSettingsUtils.SendUserAgent)
            {
                longPollingTransport.UserAgent = RTDHelper.GetUserAgent();
            }
            ListClientTransports.Add(longPollingTransport);


            // Tearing down the previous session first keeps its listeners and cookies from
            // carrying over to the new client.
            Disconnect();
            bayeuxClient = new BayeuxClient(uri, ListClientTransports);
            HandShakeStarted = true;
            // Setting NeedRegister here lets the next Register call attach the tick and register
            // listeners once for this client.
            NeedRegister = true;

            connectListener = new ConnectListener();
            handshakeListener = new HandshakeListener();
            disconnectListener = new DisconnectListener();

                connectListener.PropertyChanged += ConnectListenerPropertyChanged;

            EventUtils.OnApplicationShutdown += new EventHandler(Shutdown);

            bayeuxClient.getChannel("/meta/connect").addListener(connectListener);
            bayeuxClient.getChannel("/meta/handshake").addListener(handshakeListener);
            bayeuxClient.getChannel("/meta/disconnect").addListener(disconnectListener);

            // Cookies are set before the handshake so that it carries the session identifiers. The
            // AWSELB cookie is added only when an Amazon session id is present.
            bayeuxClient.setCookie("JSESSIONID", _credentials.SessionId, _credentials.Domain, _credentials.Server, -1);
            if (_credentials.AmazonSessionId != null)
            {
                bayeuxClient.setCookie("AWSELB", _credentials.AmazonSessionId, _credentials.Domain, _credentials.Server, -1);
            }
            if (GlobalSettingsUtils.SendUserAgent)
            {
                bayeuxClient.setCookie("User-Agent", RTDHelper.GetUserAgent(), _credentials.Domain, _credentials.Server, -1);
            }

            // The handshake comes last, after the listeners are attached, so they see the
            // meta-channel replies.
            bayeuxClient.handshake();

        }

        private void ConnectListenerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "ConnectionBroken" is forwarded. Any other property change from the connect
            // listener is ignored.
            if (e.PropertyName == "ConnectionBroken")
            {
                OnPropertyChanged("ConnectionBroken");
            }
        }

        public void Register(Credentials _credentials)
        {

            // bayeuxClient must be set by Connect first, or this line throws. The cookie is copied
            // into the credentials only when it is non-empty.
            string brows_cookie = bayeuxClient.getCookie("BAYEUX_BROWSER");

            if (NeedRegister)
            {
                tickListener = new TickListener();
                registerListener = new RegisterListener();
                bayeuxClient.getChannel("/service/tenfore").addListener(tickListener);
                bayeuxClient.getChannel("/service/cometd").addListener(registerListener);
                // Clearing the flag makes repeated calls do nothing, so no listeners are added
                // twice and the register message is not sent again.
                NeedRegister = false;

                if (!string.IsNullOrEmpty(brows_cookie))
                {
                    _credentials.BayeuxBrowserSessionId = brows_cookie;
                }

                var Registry = new Dictionary<string, object>();
                // The published message body is the single pair action=register.
                Registry.Add("action", "register");
                var cid = new ChannelId("/service/cometd");
                new BayeuxClient.BayeuxClientChannel(bayeuxClient, cid).publish(Registry);
            }
          
        }

        public bool HandShakeStarted { get; set; }
        public bool NeedReSubscribe { get; set; }
        public bool NeedRegister { get; set; }
        public bool IsConnected
        {
            get
            {
                if (connectListener == null)
                {
                    return false;
                }

                return connectListener.Connected;
            }
        }
        public bool IsClientConnected
        {
            get { return bayeuxClient != null && bayeuxClient.Connected; }
        }
        public bool IsRegistered
        {
            get
            {
                if (registerListener == null)
                {
                    return false;
                }
                return registerListener.Registered;
            }
        }

        public decimal GetQuote(string _symbol, string _field)
        {
            // The lookup key joins the symbol and the mapped field name with an underscore, for
            // example "ABC" and a field mapped to "Bid" give "ABC_Bid".
            var thisField = Subscriber.MappedField(_field);

            string curKey = _symbol + "_" + thisField;

            if (tickListener == null)
                return -88881m;

            decimal currResult = -88881m;

            if (tickListener.QuoteDictionary.ContainsKey(curKey))
            {
                currResult = GetRightValue(_field, tickListener.QuoteDictionary[curKey]);
            }

            // -88881 is the "no value" result. Any stored value at or below -88880 is also
            // collapsed to it, for example -99999 comes back as -88881.
            return currResult > -88880m ? currResult : -88881m;
        }

        private decimal GetRightValue(string key, QuoteValueWTimeStamp quoteValueWTimeStamp)
        {
            // For LastTradeTime the timestamp's DateTime is cast to decimal. Every other field
            // returns the stored Value.
            if (key == "LastTradeTime")
            {
                return (decimal)quoteValueWTimeStamp.DateTime;
            }

            return quoteValueWTimeStamp.Value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a subscriber leaving between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void Shutdown(Object sender, EventArgs eventArgs)
        {
            // On application shutdown all PropertyChanged subscribers are dropped at once, so
            // later connection-broken changes go unreported.
            PropertyChanged = null;
        }
    }
}
