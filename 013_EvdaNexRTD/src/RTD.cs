/*
 * Serves real-time quote cells as an RTD server. Each topic carries a symbol in String01 and a
 * column in String02, and Tick_RefreshData walks it through login, connect, register and subscribe
 * before returning either a quote or a status text. The RTDInitialize handler gets the connector,
 * subscriber and credentials and starts a login, and a broken connection swaps in new connector
 * and subscriber instances. m_SymbolDictionary holds subscribed values keyed "symbol_column", and
 * symbolCountDictionary counts topics per symbol. When a topic disconnects, its entries are
 * removed and a "symbol|column" entry is queued; a one-second DispatcherTimer later unsubscribes
 * the queued entries and logs out once no values remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using ObroVik.RTD;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Net.Sockets;
using TORNERO.MarketPlace;


namespace EvdaNex.RTD
{
    /// <summary>
    /// Registered with COM under the ProgId EvdaNex.RTD, which is the name RTD formulas use to
    /// reach this server.
    /// </summary>
    [ProgId("EvdaNex.RTD")]
    public class RTD : ObroVik.RTD.ADXRTDServerModule
    {
        #region Variables/Constants

        /// <summary>
        /// Topic wired in InitializeComponent to the refresh, disconnect and dispose handlers; its
        /// String01 and String02 start as "*".
        /// </summary>
        private ADXRTDTopic Tick;
        /// <summary>
        /// One-shot timer: Tick_Disconnect starts it, it fires after one second, processes the
        /// queued unsubscriptions and then stops itself.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        private System.ComponentModel.IContainer components;

        const string MSG_WORKING = "Working ...";

        public Credentials m_Credentials;

        public Subscriber m_Subscriber;

        public Connector m_Connector;

        /// <summary>
        /// Pending unsubscriptions stored as "symbol|column" strings. The list is static, so every
        /// instance of this class shares it, and all access locks on the list itself.
        /// </summary>
        static List<string> _deleteconnections = new List<string>();

        const string MSG_VERIFYING_CREDENTIALS = "Verifying ...";



        /// <summary>
        /// Latest values keyed "symbol_column" and passed by ref to the subscriber; if it is empty
        /// after a disconnect sweep, the server logs out.
        /// </summary>
        public Dictionary<string, decimal> m_SymbolDictionary = new Dictionary<string, decimal>();
        /// <summary>
        /// Number of active topics per symbol, capped at 1000 distinct symbols in Tick_RefreshData
        /// and decremented in Tick_Disconnect.
        /// </summary>
        public Dictionary<string, int> symbolCountDictionary = new Dictionary<string, int>();
        #endregion

        #region Constructor / Destructor

        public RTD()
        {
            InitializeComponent();
        }

        #endregion



        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            base.RTDInitialize += RTDServerModule_RTDInitialize;
            this.components = new System.ComponentModel.Container();
            this.Tick = new ObroVik.RTD.ADXRTDTopic(this.components);
            this.Tick.DefaultValue = RTD.MSG_WORKING;
            this.Tick.String01 = "*";
            this.Tick.String02 = "*";
            this.Tick.Tag = "";
            this.Tick.RefreshData += new ADXRefreshData_EventHandler(this.Tick_RefreshData);
            this.Tick.Disconnect += new System.EventHandler(this.Tick_Disconnect);
            this.Tick.Disposed += new System.EventHandler(this.Tick_Dispose);

            this._dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            this._dispatcherTimer.Tick += new System.EventHandler(this.DispatcherTimerTick);
            this._dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }

        /// <summary>
        /// Returns the designer container and creates one if none exists yet, so callers never get
        /// null.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (this.components == null)
                this.components = new System.ComponentModel.Container();
            return this.components;
        }

        /// <summary>
        /// COM registration and unregistration both delegate to the base module.
        /// </summary>
        [ComRegisterFunction]
        public static void RTDServerRegister(Type t)
        {
            ADXRTDServerModule.ADXRTDServerRegister(t);
        }

        [ComUnregisterFunction]
        public static void RTDServerUnregister(Type t)
        {
            ADXRTDServerModule.ADXRTDServerUnregister(t);
        }

        #region Local helper functions

        /// <summary>
        /// Runs when the base module initializes. It sets the refresh interval, raises the outbound
        /// connection limit to 20, obtains the connector, subscriber and credentials, and starts a
        /// login unless one has already succeeded. Any exception from the login is shown in a
        /// message box rather than propagated.
        /// </summary>
        private void RTDServerModule_RTDInitialize(object sender, EventArgs e)
        {
            Interval = RTDHelper.UpdateFrequency * 1000;           
            ServicePointManager.DefaultConnectionLimit = 20;
            m_Connector = RTDHelper.GetAnInstanceOfConnector(false);
            m_Subscriber = RTDHelper.GetAnInstanceOfSubscriber(false);
            m_Connector.PropertyChanged += m_Connector_PropertyChanged;
            m_Credentials = RTDHelper.Credentials(false);
            try
            {             
                if (!m_Credentials.IsLoggedOn)
                {
                    // LogProcessStart marks login as in progress, so Tick_RefreshData answers
                    // "Logging in ..." instead of starting a second login. HandShakeStarted is
                    // reset so that the first refresh after login calls Connect.
                    m_Credentials.LogProcessStart = true;
                    RTDHelper.RTDLoginOnly(m_Credentials, false);
                    m_Connector.HandShakeStarted = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// On a broken connection, drops all cached values and counts, then replaces the connector
        /// and subscriber by passing true, unlike the false used at initialization.
        /// </summary>
        void m_Connector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionBroken")
            {
                m_Connector.DisconnectBayeuxClient();
                m_SymbolDictionary.Clear();
                symbolCountDictionary.Clear();
                // Unhooks before replacing, so the discarded connector's events no longer reach
                // this instance, then hooks the new one.
                m_Connector.PropertyChanged -= m_Connector_PropertyChanged;
                m_Connector = RTDHelper.GetAnInstanceOfConnector(true);
                m_Connector.PropertyChanged += m_Connector_PropertyChanged;
                m_Subscriber = RTDHelper.GetAnInstanceOfSubscriber(true);
            }
        }

        public static RTD CurrentInstance
        {
            get
            {
                return ADXRTDServerModule.CurrentInstance as RTD;
            }
        }

        /// <summary>
        /// Returns either a decimal quote or a status string for the calling topic. Checks run in
        /// order and the first match returns: empty symbol or column, no server, login in progress,
        /// login not yet started, not logged on, handshake not started. Only past all of these does
        /// it register, subscribe and read a quote.
        /// </summary>
        private object Tick_RefreshData(object sender)
        {
            // Re-read on every refresh so a changed UpdateFrequency is picked up.
            Interval = RTDHelper.UpdateFrequency * 1000;
            
            ADXRTDTopic topic = (ADXRTDTopic)sender;

            if (string.IsNullOrEmpty(topic.String01) || string.IsNullOrEmpty(topic.String02))
            {
                return "Invalid symbol or column";
            }


            if (string.IsNullOrEmpty(m_Credentials.Server))
            {
                return "Login failed";
            }


            if (m_Credentials.LogProcessStart)
            {
                if (string.IsNullOrEmpty(m_Credentials.LoginError))
                {
                    return "Logging in ...";
                }
                return m_Credentials.LoginError;
            }


            // Starts a login only when none is running and no earlier error is recorded. If an
            // error is set, control falls to the not-logged-on branch below, which returns
            // LOGIN_ERROR.
            if (!m_Credentials.IsLoggedOn && !m_Credentials.LogProcessStart && string.IsNullOrEmpty(m_Credentials.LoginError))
            {
                m_Credentials.LogProcessStart = true;
                RTDHelper.RTDLoginOnly(m_Credentials, false);
                m_Connector.HandShakeStarted = false;
                return "Logging in ...";
            }


            if (m_Credentials.IsLoggedOn)
            {
                if (!m_Connector.HandShakeStarted)
                {
                    m_Connector.Connect(m_Credentials);
                    return "Connecting ...";
                }
            }
            else
            {
                var result = RTDHelper.LOGIN_ERROR;
                m_Credentials.LoginError = result;
                return result;
            }


            try
            {

                const decimal k_ERROR_HANDSHAKING = RTDHelper.ERROR_HANDSHAKING_NEGATIVE;
                const decimal k_ERROR_REGISTERING = RTDHelper.ERROR_REGISTERING_NEGATIVE;
                const decimal k_ERROR_WAITING_SUBSCRIPTION = RTDHelper.ERROR_WAITING_SUBSCRIPTION_NEGATIVE;
                const decimal k_STATUS_THRESHOLD = -88880;

               
               
                // Starts as the handshaking code, so a connector that is not yet connected shows
                // "Handshaking ..." through NegativeValue2Words.
                decimal value = k_ERROR_HANDSHAKING;

                if (topic.String01.Trim().Length > 0)
                {
                    if (m_Connector.IsConnected && m_Connector.IsClientConnected && !m_Connector.IsRegistered)
                    {
                        m_Connector.Register(m_Credentials);
                        value = k_ERROR_REGISTERING;
                    }

                    // Subscribes only once registered, and only when the subscriber reports that
                    // no subscription has started for this symbol and column.
                    if (m_Connector.IsConnected && m_Connector.IsClientConnected && m_Connector.IsRegistered && !m_Subscriber.IsSubscribeStarted(ref m_SymbolDictionary, topic.String01, topic.String02))
                    {                       
                        string symbol = topic.String01;
                        if (symbolCountDictionary.ContainsKey(symbol))
                        {
                            symbolCountDictionary[symbol]++;

                        }
                        else
                        {
                            // New symbols are admitted only while fewer than 1000 are tracked. For
                            // example, with 1000 already counted, a new symbol is not added, the
                            // ContainsKey check below fails and the cell shows "Symbol limit
                            // exceeded".
                            if(symbolCountDictionary.Count < 1000)
                                symbolCountDictionary[symbol] = 1;
                        }

                        if (symbolCountDictionary.ContainsKey(symbol))
                        {
                            m_Subscriber.SubscribeAsyn(m_Credentials, symbol, topic.String02, ref m_SymbolDictionary);
                            
                        }
                        else
                        {
                            return "Symbol limit exceeded";
                        }
                        
                    }

                    if (m_Connector.IsConnected && m_Connector.IsClientConnected && m_Connector.IsRegistered)
                    {
                        decimal quote = m_Connector.GetQuote(topic.String01, topic.String02);
                        // Quotes above -88880 are returned as they are. Anything else falls back
                        // to the cached value under "symbol_column", or to the
                        // waiting-for-subscription code when nothing is cached.
                        if (quote > k_STATUS_THRESHOLD)
                        {
                            value = quote;
                        }
                        else
                        {
                            string sym = string.Format(@"{0}_{1}", topic.String01, topic.String02);
                            if (!m_SymbolDictionary.TryGetValue(sym, out value))
                            {
                                value = k_ERROR_WAITING_SUBSCRIPTION;
                            }
                        }
                    }

                    // Values below the threshold are status codes and are shown as text rather
                    // than as numbers.
                    if (value < k_STATUS_THRESHOLD)
                    {
                        return NegativeValue2Words((int)value);
                    }
                }
                else
                {
                    return "Invalid Symbol";
                }

                return value;
            }
            catch (System.Exception)
            {
                // Any exception while registering, subscribing or reading the quote shows "Error
                // ..." in the cell.
                return "Error ...";
            }
        }

        /// <summary>
        /// Decodes a negative number into the corresponding message.
        /// </summary>
        /// <param name="value">The value to decode -- must be negative and outside the normal range.</param>
        /// <returns>The decoded string</returns>
        private string NegativeValue2Words(int value)
        {
            // Any code not listed here reads "Unknown".
            switch (value)
            {
                case RTDHelper.ERROR_HANDSHAKING_NEGATIVE:
                    return "Handshaking ...";

                case RTDHelper.ERROR_REGISTERING_NEGATIVE:
                    return "Registering ...";

                case RTDHelper.ERROR_SUBSCRIBING_NEGATIVE:
                    return "Subscribing ...";

                case RTDHelper.ERROR_WAITING_FOR_VALUE_NEGATIVE:
                    return "Waiting for value ...";

                case RTDHelper.ERROR_NO_SYMBOL_FOUND_NEGATIVE:
                    return "No symbol found / entitled";

                case RTDHelper.ERROR_WAITING_SUBSCRIPTION_NEGATIVE:
                    return "Waiting for subscription";

                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Disconnects and logs out when the topic is disposed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tick_Dispose(object sender, EventArgs e)
        {
            DisconnectLogout();   
        }

        /// <summary>
        /// Disconnects first, logs out only if still logged on, and clears HandShakeStarted so a
        /// later refresh reconnects.
        /// </summary>
        private void DisconnectLogout()
        {
            DisconnectCometd();
            if (m_Credentials.IsLoggedOn)
            {
                m_Subscriber.LogOut(m_Credentials);
            }
            m_Connector.HandShakeStarted = false;
        }

        private void DisconnectCometd()
        {
            try
            {
                // Disconnect errors are swallowed so that DisconnectLogout still goes on to log
                // out.
                m_Connector.Disconnect();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Splits key on separator and fills sym and col only when there are exactly two parts. For
        /// example, "ABC|Last" gives ABC and Last, while "ABC" or "A|B|C" leaves both empty.
        /// </summary>
        private void GetSymbolFieldFromKey(string key, char separator, ref string sym, ref string col)
        {
            sym = col = string.Empty;
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            string[] symCol = key.Split(new char[] { separator });
            if (symCol.Length == 2)
            {
                sym = symCol[0];
                col = symCol[1];
            }
        }    

        #endregion

        /// <summary>
        /// Drains the queue under its lock, unsubscribing each entry that parses into a symbol and
        /// a column, then clears the queue. If no values remain subscribed, it disconnects and logs
        /// out. It then stops the timer, so it runs once per Start.
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            lock (_deleteconnections)
            {
                if (_deleteconnections.Count > 0)
                {
                    foreach (var key in _deleteconnections)
                    {
                        string sym = String.Empty;
                        string col = String.Empty;

                        GetSymbolFieldFromKey(key, '|', ref sym, ref col);

                        if (!String.IsNullOrEmpty(sym) && !String.IsNullOrEmpty(col))
                        {
                            m_Subscriber.UnSubscribe(m_Credentials, sym, col);
                        }
                    }
                    _deleteconnections.Clear();
                }
            }


            if (m_SymbolDictionary.Count == 0)
            {
                DisconnectLogout();
            }
            _dispatcherTimer.Stop();
        }


        private void Tick_Disconnect(object sender, EventArgs e)
        {
            
            // Starts the sweep only if one is not already pending, so several disconnects within
            // the same second are handled together.
            if (!_dispatcherTimer.IsEnabled)
            {
                _dispatcherTimer.Start();                
            }

            ADXRTDTopic topic = (ADXRTDTopic)sender;
            string sym = topic.String01;
            if (topic != null && !String.IsNullOrEmpty(sym) && !String.IsNullOrEmpty(topic.String02))
            {
                string key = string.Format("{0}_{1}", sym, topic.String02);
                if (m_SymbolDictionary != null && m_SymbolDictionary.ContainsKey(key))
                {
                    m_SymbolDictionary.Remove(key);
                    int val;
                    // Reference count per symbol: the last topic for a symbol removes its entry.
                    // For example, a count of 3 drops to 2, while a count of 1 removes the symbol
                    // and frees a slot under the 1000 limit.
                    symbolCountDictionary.TryGetValue(sym, out val);
                    if (val == 1)
                    {
                        symbolCountDictionary.Remove(sym);
                    }
                    else
                    {
                        symbolCountDictionary[sym]--;
                    }
                    // Queues the pair with the '|' separator that GetSymbolFieldFromKey splits on,
                    // and skips it if it is already queued.
                    string delete = string.Format("{0}|{1}", sym, topic.String02);
                    lock (_deleteconnections)
                    {
                        if (!_deleteconnections.Contains(delete))
                        {
                            _deleteconnections.Add(delete);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
