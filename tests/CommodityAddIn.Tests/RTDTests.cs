using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using EvdaNex.RTD;
using ExcelDna.Integration.Rtd;
using Newtonsoft.Json.Linq;
using Utilities;
using Xunit;

namespace CommodityAddIn.Tests
{
    /// <summary>
    /// A quote server on this machine speaking what the RTD code asks of it: login, Bayeux
    /// long-polling at /cometd, subscribe/unsubscribe/logout; a subscription to a known symbol's
    /// last price (X_TFFIELD_D2) sends its quote as a tick on /service/tenfore.
    /// </summary>
    internal sealed class FakeQuoteServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentQueue<JObject> _pending = new ConcurrentQueue<JObject>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        public readonly ConcurrentDictionary<string, decimal> Quotes = new ConcurrentDictionary<string, decimal>();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly string Url;

        public FakeQuoteServer()
        {
            Url = "http://127.0.0.1:" + TestSupport.FreePort() + "/rtd";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var context = _listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            try { Handle(context); }
                            catch (Exception) { }
                        });
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Tick(string symbol, string field, decimal value, string time = null)
        {
            var data = new JObject { ["symbol"] = symbol, ["field"] = field, ["value"] = value };
            if (time != null)
                data["time"] = time;
            _pending.Enqueue(new JObject { ["channel"] = "/service/tenfore", ["data"] = data });
            _signal.Set();
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath.Substring("/rtd".Length);
            Requests.Enqueue(path + request.Url.Query);
            var body = new StreamReader(request.InputStream).ReadToEnd();
            var status = 200;
            var answer = string.Empty;
            var session = request.Cookies["JSESSIONID"];
            switch (path)
            {
                case "/login":
                    if (request.Headers["Authorization"] == "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes("trader:secret")))
                        response.Headers.Add("Set-Cookie", "JSESSIONID=s1; Path=/");
                    else
                        status = 401;
                    break;
                case "/subscribe":
                    var symbol = request.QueryString["symbol"];
                    decimal value;
                    if (session == null || session.Value != "s1" || !Quotes.TryGetValue(symbol, out value))
                        status = 404;
                    else if (request.QueryString["field"] == "X_TFFIELD_D2")
                        Tick(symbol, "X_TFFIELD_D2", value);
                    break;
                case "/cometd":
                    answer = Bayeux(JArray.Parse(body), response).ToString();
                    break;
            }
            response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(answer);
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private JArray Bayeux(JArray messages, HttpListenerResponse response)
        {
            var replies = new JArray();
            foreach (JObject message in messages)
            {
                var channel = (string)message["channel"];
                var reply = new JObject { ["channel"] = channel, ["id"] = message["id"], ["successful"] = true };
                if (channel == "/meta/handshake")
                {
                    reply["clientId"] = "c1";
                    response.Headers.Add("Set-Cookie", "BAYEUX_BROWSER=b1; Path=/");
                }
                else if (channel == "/meta/connect")
                {
                    if (message["advice"] == null)
                        _signal.WaitOne(300);
                    JObject tick;
                    while (_pending.TryDequeue(out tick))
                        replies.Add(tick);
                    reply["advice"] = new JObject { ["reconnect"] = "retry", ["interval"] = 0, ["timeout"] = 300 };
                }
                replies.Add(reply);
            }
            return replies;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    internal sealed class UpdateEvent : IRTDUpdateEvent
    {
        public void UpdateNotify() { }
        public int HeartbeatInterval { get; set; }
        public void Disconnect() { }
    }

    public class RTDTests : IDisposable
    {
        private readonly string _dataFolder = TestSupport.NewTempFolder("rtdtests");
        private readonly FakeQuoteServer _server = new FakeQuoteServer();
        private readonly IDisposable _leaHome;

        public RTDTests()
        {
            // The add-in's data folder follows LEA_HOME (003 EnvironmentUtils).
            _leaHome = TestSupport.SetEnvironment("LEA_HOME", _dataFolder);
            UnityUtils.Initialize();
            _server.Quotes["CL"] = 71.5m;
            RTDHelper.RTDServerURL = _server.Url;
            RTDHelper.RTDUserName = "trader";
            RTDHelper.RTDPassword = "secret";
            RTDHelper.Credentials(true);
            RTDHelper.GetAnInstanceOfConnector(true);
            RTDHelper.GetAnInstanceOfSubscriber(true);
        }

        public void Dispose()
        {
            _server.Dispose();
            _leaHome.Dispose();
            Directory.Delete(_dataFolder, true);
        }

        private static object[] Topic(params string[] strings)
        {
            return strings;
        }

        /// <summary>Lets Excel refresh until the topic shows what is expected; gives the last value it showed.</summary>
        private static object RefreshUntil(RTD rtd, int topicId, Func<object, bool> expected)
        {
            object value = null;
            var end = DateTime.Now.AddSeconds(15);
            while (DateTime.Now < end)
            {
                var count = 0;
                var data = rtd.RefreshData(ref count);
                for (var i = 0; i < count; i++)
                    if ((int)data.GetValue(0, i) == topicId)
                        value = data.GetValue(1, i);
                if (value != null && expected(value))
                    return value;
                Thread.Sleep(50);
            }
            return value;
        }

        private static RTD StartServer()
        {
            var rtd = new RTD();
            ((IRtdServer)rtd).ServerStart(new UpdateEvent());
            return rtd;
        }

        private static object Connect(RTD rtd, int topicId, string symbol, string column)
        {
            Array strings = Topic(symbol, column);
            var getNewValues = true;
            return rtd.ConnectData(topicId, ref strings, ref getNewValues);
        }

        [Fact]
        public void QuoteCellShowsTheStreamedValueAndFollowsNewTicks()
        {
            var rtd = StartServer();
            try
            {
                Assert.Equal("Working ...", Connect(rtd, 1, "CL", "X_TFFIELD_D2"));

                Assert.Equal(71.5m, RefreshUntil(rtd, 1, v => v is decimal));

                _server.Tick("CL", "X_TFFIELD_D2", 72.25m);
                Assert.Equal(72.25m, RefreshUntil(rtd, 1, v => 72.25m.Equals(v)));
                Assert.Contains("/login", _server.Requests);
                Assert.Contains("/subscribe?symbol=CL&field=X_TFFIELD_D2", _server.Requests);
            }
            finally
            {
                rtd.ServerTerminate();
            }
            Assert.Contains("/logout", _server.Requests);
        }

        [Fact]
        public void UnknownSymbolSaysSoAndTheSymbolCapRefusesANewSymbol()
        {
            var rtd = StartServer();
            try
            {
                Connect(rtd, 1, "CL", "X_TFFIELD_D2");
                RefreshUntil(rtd, 1, v => v is decimal);

                Connect(rtd, 2, "NOPE", "X_TFFIELD_D2");
                Assert.Equal("No symbol found / entitled", RefreshUntil(rtd, 2, v => "No symbol found / entitled".Equals(v)));

                for (var i = rtd.symbolCountDictionary.Count; i < 1000; i++)
                    rtd.symbolCountDictionary["SYM" + i] = 1;
                Connect(rtd, 3, "NG", "X_TFFIELD_D2");
                Assert.Equal("Symbol limit exceeded", RefreshUntil(rtd, 3, v => "Symbol limit exceeded".Equals(v)));
                Assert.DoesNotContain(_server.Requests, r => r.StartsWith("/subscribe?symbol=NG"));

                // A further cell on a symbol already counted is still served.
                Connect(rtd, 4, "CL", "X_TFFIELD_D3");
                Assert.Equal("Waiting for value ...", RefreshUntil(rtd, 4, v => "Waiting for value ...".Equals(v)));
                Assert.Equal(2, rtd.symbolCountDictionary["CL"]);
            }
            finally
            {
                rtd.ServerTerminate();
            }
        }

        [Fact]
        public void ClosingTheLastCellOfAQuoteUnsubscribesIt()
        {
            var rtd = StartServer();
            try
            {
                Connect(rtd, 1, "CL", "X_TFFIELD_D2");
                Connect(rtd, 2, "CL", "X_TFFIELD_D3");
                RefreshUntil(rtd, 1, v => v is decimal);
                RefreshUntil(rtd, 2, v => "Waiting for value ...".Equals(v));
                Assert.Equal(2, rtd.symbolCountDictionary["CL"]);

                rtd.DisconnectData(1);

                Assert.False(rtd.m_SymbolDictionary.ContainsKey("CL_X_TFFIELD_D2"));
                Assert.Equal(1, rtd.symbolCountDictionary["CL"]);
                // The unsubscription is sent by the one-second dispatcher timer.
                var frame = new DispatcherFrame();
                var end = DateTime.Now.AddSeconds(15);
                var poll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
                poll.Tick += (s, e) =>
                {
                    if (DateTime.Now > end || _server.Requests.Contains("/unsubscribe?symbol=CL&field=X_TFFIELD_D2"))
                    {
                        poll.Stop();
                        frame.Continue = false;
                    }
                };
                poll.Start();
                Dispatcher.PushFrame(frame);
                Assert.Contains("/unsubscribe?symbol=CL&field=X_TFFIELD_D2", _server.Requests);
                Assert.DoesNotContain("/logout", _server.Requests);
            }
            finally
            {
                rtd.ServerTerminate();
            }
        }

        [Fact]
        public void ConnectorTurnsATickIntoAQuoteWithItsTime()
        {
            var connector = RTDHelper.GetAnInstanceOfConnector(true);
            var credentials = RTDHelper.Credentials(true);
            RTDHelper.RTDLoginOnly(credentials, true);
            Assert.True(credentials.IsLoggedOn);
            connector.Connect(credentials);
            var end = DateTime.Now.AddSeconds(10);
            while (!(connector.IsConnected && connector.IsClientConnected) && DateTime.Now < end)
                Thread.Sleep(50);
            connector.Register(credentials);
            while (!connector.IsRegistered && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.Equal("b1", credentials.BayeuxBrowserSessionId);
            Assert.Equal(-88881m, connector.GetQuote("CL", "X_TFFIELD_D2"));

            _server.Tick("CL", "X_TFFIELD_D2", 70.125m, "2024-03-01T15:30:00Z");
            while (connector.GetQuote("CL", "X_TFFIELD_D2") == -88881m && DateTime.Now < end)
                Thread.Sleep(50);

            Assert.Equal(70.125m, connector.GetQuote("CL", "X_TFFIELD_D2"));
            Assert.Equal((decimal)new DateTime(2024, 3, 1, 15, 30, 0, DateTimeKind.Utc).ToLocalTime().ToOADate(), connector.GetQuote("CL", "LastTradeTime"));
            connector.Disconnect();
            Assert.False(connector.IsConnected);
        }

        [Fact]
        public void FailedLoginIsShownAndNotRetried()
        {
            RTDHelper.RTDPassword = "wrong";
            var rtd = StartServer();
            try
            {
                Connect(rtd, 1, "CL", "X_TFFIELD_D2");
                Assert.Equal(RTDHelper.LOGIN_ERROR, RefreshUntil(rtd, 1, v => RTDHelper.LOGIN_ERROR.Equals(v)));
                for (var i = 0; i < 5; i++)
                {
                    Thread.Sleep(100);
                    Assert.Equal(RTDHelper.LOGIN_ERROR, RefreshUntil(rtd, 1, v => true));
                }
                Assert.Single(_server.Requests, "/login");
            }
            finally
            {
                rtd.ServerTerminate();
            }
        }

        [Fact]
        public void LdsSettingsAndHostSurviveANewSession()
        {
            RTDHelper.LDSSettings.DefaultTimeZone = "UTC";
            RTDHelper.LDSSettings.DecimalPrecision = 3;
            RTDHelper.LDSSettings.ToDateTime = new DateTime(2024, 5, 6);
            RTDHelper.SaveLDSSetings();
            RTDHelper.SaveLDSHostURLToFile("http://localhost:8181/lds/");

            // A new session reads both from the data folder.
            typeof(RTDHelper).GetField("_ldsSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            RTDHelper.LDS_HOST = null;

            Assert.Equal("UTC", RTDHelper.LDSSettings.DefaultTimeZone);
            Assert.Equal(3, RTDHelper.LDSSettings.DecimalPrecision);
            Assert.Equal(new DateTime(2024, 5, 6), RTDHelper.LDSSettings.ToDateTime);
            Assert.Equal("http://localhost:8181/lds/", RTDHelper.LDS_HOST);
            Assert.True(File.Exists(Path.Combine(_dataFolder, "Pelvefen", "PelvefenAddIn", "LDSSettings.xml")));
        }

        [Fact]
        public void UrlBaseEndsInOneSlashAndFallsBackToTheDefaultHost()
        {
            RTDHelper.LDS_HOST = "http://localhost:8181/lds";
            Assert.Equal("http://localhost:8181/lds/", RTDHelper.URL_BASE);
            Assert.False(RTDHelper.IsServerProd);

            RTDHelper.LDS_HOST = "";
            Assert.Equal(RTDHelper.DEFAULT_LDS_HOST + "/", RTDHelper.URL_BASE);
            Assert.True(RTDHelper.IsServerProd);
        }

        [Fact]
        public void FeedPagesRoundUpAndAllIsOnePage()
        {
            RTDHelper.PageSize = 25;
            RTDHelper.TotSymsOfCurrentFeed = 51;
            Assert.Equal(3, RTDHelper.TotalNumOfPagesOfCurrentFeed);
            RTDHelper.PageSize = -1;
            Assert.Equal(1, RTDHelper.TotalNumOfPagesOfCurrentFeed);
            RTDHelper.PageSize = 25;
        }
    }
}
