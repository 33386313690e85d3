using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using MIMICShared;
using TORNERO.MarketPlace;

namespace EvdaNex.RTD
{
    /// <summary>
    /// Asks the real-time server for the quotes of a symbol and field (POST BaseUrl/subscribe and
    /// /unsubscribe with symbol and field), and ends the session (POST BaseUrl/logout). The
    /// session's cookies, BAYEUX_BROWSER among them, tell the server which Bayeux client gets the
    /// ticks. The symbol dictionary holds each subscription's status under "symbol_field".
    /// </summary>
    public class Subscriber
    {
        /// <summary>The field of the quote stream a column reads: the last trade time is the time of the last price.</summary>
        public static string MappedField(string field)
        {
            return field == "LastTradeTime" ? "X_TFFIELD_D2" : field;
        }

        private static string Key(string symbol, string field)
        {
            return string.Format("{0}_{1}", symbol, field);
        }

        private static string Query(string symbol, string field)
        {
            return "?symbol=" + Uri.EscapeDataString(symbol) + "&field=" + Uri.EscapeDataString(MappedField(field));
        }

        public bool IsSubscribeStarted(ref Dictionary<string, decimal> symbols, string symbol, string field)
        {
            lock (symbols)
            {
                return symbols.ContainsKey(Key(symbol, field));
            }
        }

        /// <summary>
        /// Marks the symbol and field as subscribing and asks the server in the background; then
        /// it waits for a value, or shows that the symbol is not found or not entitled.
        /// </summary>
        public void SubscribeAsyn(Credentials credentials, string symbol, string field, ref Dictionary<string, decimal> symbols)
        {
            var key = Key(symbol, field);
            var dictionary = symbols;
            lock (dictionary)
            {
                dictionary[key] = RTDHelper.ERROR_SUBSCRIBING_NEGATIVE;
            }
            var request = RTDHelper.CreateSessionRequest(credentials, "/subscribe" + Query(symbol, field));
            Task.Run(() =>
            {
                decimal status;
                try
                {
                    request.GetResponse().Close();
                    status = RTDHelper.ERROR_WAITING_FOR_VALUE_NEGATIVE;
                }
                catch (Exception ex)
                {
                    Helper.LogError(ex);
                    status = RTDHelper.ERROR_NO_SYMBOL_FOUND_NEGATIVE;
                }
                lock (dictionary)
                {
                    if (dictionary.ContainsKey(key))
                    {
                        dictionary[key] = status;
                    }
                }
            });
        }

        public void UnSubscribe(Credentials credentials, string symbol, string field)
        {
            var request = RTDHelper.CreateSessionRequest(credentials, "/unsubscribe" + Query(symbol, field));
            Task.Run(() =>
            {
                try
                {
                    request.GetResponse().Close();
                }
                catch (Exception ex)
                {
                    Helper.LogError(ex);
                }
            });
        }

        /// <summary>Ends the session at the server; the credentials are logged off whatever the answer.</summary>
        public void LogOut(Credentials credentials)
        {
            try
            {
                RTDHelper.CreateSessionRequest(credentials, "/logout").GetResponse().Close();
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            credentials.IsLoggedOn = false;
            credentials.SessionId = null;
            credentials.AmazonSessionId = null;
            credentials.BayeuxBrowserSessionId = null;
            credentials.CookieCollection = null;
        }
    }
}
