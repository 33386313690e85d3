using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Cometd.Bayeux;
using Cometd.Bayeux.Client;
using MIMICShared;

namespace EvdaNex.RTD
{
    /// <summary>
    /// Follows /meta/connect: Connected is the outcome of the last connect. A failed connect
    /// after a successful one raises "ConnectionBroken".
    /// </summary>
    public class ConnectListener : IMessageListener, INotifyPropertyChanged
    {
        public bool Connected { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void onMessage(IClientSessionChannel channel, IMessage message)
        {
            var wasConnected = Connected;
            Connected = message.Successful;
            if (wasConnected && !Connected)
            {
                Helper.LogInfo("RTD connection broken: " + message.JSON);
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("ConnectionBroken"));
                }
            }
        }
    }

    public class HandshakeListener : IMessageListener
    {
        public void onMessage(IClientSessionChannel channel, IMessage message)
        {
            if (!message.Successful)
            {
                Helper.LogError("RTD handshake failed: " + message.JSON);
            }
        }
    }

    public class DisconnectListener : IMessageListener
    {
        public void onMessage(IClientSessionChannel channel, IMessage message)
        {
            Helper.LogInfo("RTD disconnected: " + message.JSON);
        }
    }

    /// <summary>Follows /service/cometd: Registered once the server accepted the register publish.</summary>
    public class RegisterListener : IMessageListener
    {
        public bool Registered { get; private set; }

        public void onMessage(IClientSessionChannel channel, IMessage message)
        {
            if (message.IsPublishReply)
            {
                Registered = message.Successful;
            }
        }
    }

    /// <summary>
    /// Keeps the latest quote of each symbol and field from /service/tenfore, under the key
    /// "SYMBOL_FIELD". A tick's data is one quote or a list of quotes, each with "symbol",
    /// "field", "value" and, optionally, "time" (ISO 8601 text or Unix milliseconds; the time
    /// the tick arrived otherwise).
    /// </summary>
    public class TickListener : IMessageListener
    {
        private readonly ConcurrentDictionary<string, QuoteValueWTimeStamp> _quotes = new ConcurrentDictionary<string, QuoteValueWTimeStamp>();

        public ConcurrentDictionary<string, QuoteValueWTimeStamp> QuoteDictionary
        {
            get { return _quotes; }
        }

        public void onMessage(IClientSessionChannel channel, IMessage message)
        {
            var data = message.Data;
            var items = data as IList<object> ?? new List<object> { data };
            foreach (var quote in items.OfType<IDictionary<string, object>>())
            {
                object symbol, field, value, time;
                if (!quote.TryGetValue("symbol", out symbol) || symbol == null ||
                    !quote.TryGetValue("field", out field) || field == null ||
                    !quote.TryGetValue("value", out value) || value == null)
                {
                    continue;
                }
                decimal number;
                if (!decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    continue;
                }
                var stamp = DateTime.Now;
                if (quote.TryGetValue("time", out time) && time != null)
                {
                    if (time is string)
                    {
                        stamp = DateTime.Parse((string)time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                        if (stamp.Kind == DateTimeKind.Utc)
                        {
                            stamp = stamp.ToLocalTime();
                        }
                    }
                    else
                    {
                        stamp = DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(time)).LocalDateTime;
                    }
                }
                _quotes[symbol + "_" + field] = new QuoteValueWTimeStamp(number, stamp.ToOADate());
            }
        }
    }
}
