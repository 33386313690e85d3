using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EvdaNex.RTD;
using ExcelDna.Integration.CustomUI;
using MIMICShared;
using MIMICShared.Services;
using MIMICShared.ViewModel;
using Unity;
using Unity.Lifetime;
using Utilities;
using Xunit;

namespace CommodityAddIn.Tests
{
    /// <summary>
    /// 010's own jobs that run without an instance of Connect: Mono cannot load Connect (its fields are WPF windows), so
    /// its methods are only looked at by name, and the worksheet functions (LEAFunctions) are called directly.
    /// </summary>
    public class CommodityAddInTests
    {
        /// <summary>
        /// Connect's public instance methods, found through the module's method table: asking the type itself for its
        /// methods would load its WPF field types, which Mono does not have.
        /// </summary>
        private static List<MethodBase> ConnectMethods()
        {
            var module = typeof(LEAFunctions).Module;
            var methods = new List<MethodBase>();
            for (int row = 1; ; row++)
            {
                try
                {
                    var method = module.ResolveMethod(0x06000000 | row);
                    if (method.DeclaringType.FullName == "CommodityAddIn.Connect" && method.IsPublic && !method.IsStatic)
                        methods.Add(method);
                }
                catch (IOException) { }   // a method of a WPF class
                catch (ArgumentException) { return methods; }   // past the last row
            }
        }

        [Fact]
        public void EveryRibbonControlNamesACallbackThatConnectHas()
        {
            // The XML that Connect.GetCustomUI hands to Excel.
            var xml = (string)typeof(LEAFunctions).Assembly.GetType("CommodityAddIn.Properties.Resources", true)
                .GetProperty("Ribbons", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var root = XElement.Parse(xml);
            var argumentOf = new Dictionary<string, Type>
            {
                { "onLoad", typeof(IRibbonUI) }, { "loadImage", typeof(string) },
                { "onAction", typeof(IRibbonControl) }, { "getEnabled", typeof(IRibbonControl) }, { "getVisible", typeof(IRibbonControl) },
            };

            var connect = ConnectMethods();
            var callbacks = root.DescendantsAndSelf().SelectMany(e => e.Attributes()).Where(a => argumentOf.ContainsKey(a.Name.LocalName)).ToList();
            Assert.NotEmpty(callbacks);
            foreach (var callback in callbacks)
            {
                var method = connect.SingleOrDefault(m => m.Name == callback.Value);
                Assert.True(method != null, callback.Name + "=\"" + callback.Value + "\" has no public method in Connect");
                Assert.Equal(new[] { argumentOf[callback.Name.LocalName] }, method.GetParameters().Select(p => p.ParameterType));
            }
            // VelteroCallMacro reads control.Tag without a null check, so each of its controls carries one.
            Assert.All(root.Descendants().Where(e => (string)e.Attribute("onAction") == "VelteroCallMacro"),
                e => Assert.False(string.IsNullOrEmpty((string)e.Attribute("tag")), (string)e.Attribute("id")));
        }

        [Fact]
        public void MarketplaceLastDataPointFunctionsAskTheFeedForTheKeysColumn()
        {
            // Per symbol (the keys are the request body): its last date, and its Close on the day asked.
            var lastDate = new Dictionary<string, string> { { "Root=CL", "2024-01-03" }, { "Root=NG", "2024-01-04" } };
            var close = new Dictionary<string, string> { { "Root=CL", "11.25" }, { "Root=NG", "2.5" } };
            using (var server = TestSupport.StartServer((url, body) => url.StartsWith("/feeds/FEEDLDP/ts/range?")
                ? "{\"fromDateTime\":\"2023-01-02\",\"toDateTime\":\"" + lastDate[body] + "\"}"
                : "Date,Close\n" + lastDate[body] + "," + close[body] + "\n"))
            {
                UnityUtils.Initialize();
                string host = RTDHelper.LDS_HOST, user = RTDHelper.RTDUserName, password = RTDHelper.RTDPassword, binPath = MIMICShared.Model.UserCredentials.FakeBinPath;
                RTDHelper.LDS_HOST = server.Host + "/";
                RTDHelper.RTDUserName = "user@example.com";
                RTDHelper.RTDPassword = "secret";
                try
                {
                    Assert.Equal(11.25, LEAFunctions.MORNLDPVALUE("FEEDLDP", "Root=CL", "Close"));
                    Assert.Equal(new DateTime(2024, 1, 4), LEAFunctions.MORNLDPDATE("FEEDLDP", "Root=NG", "Close"));
                    Assert.Equal(2.5, LEAFunctions.MORNLDPVALBYDATE("FEEDLDP", "Root=NG", "Close", new DateTime(2024, 1, 2), "America/Chicago"));
                    Assert.Equal("Missing feed or keys", LEAFunctions.MORNLDPVALUE("", "Root=CL", "Close"));
                    Assert.Contains("POST /feeds/FEEDLDP/ts?&fromDateTime=2024-01-03&toDateTime=2024-01-03T23:59:59&cols=Close Root=CL", server.Calls);
                    Assert.Contains("POST /feeds/FEEDLDP/ts?&fromDateTime=2024-01-02&toDateTime=2024-01-02T23:59:59&cols=Close&timezone=America%2fChicago Root=NG", server.Calls);

                    // No marketplace login saved: nothing is asked.
                    int asked = server.Calls.Count;
                    RTDHelper.RTDUserName = null;
                    MIMICShared.Model.UserCredentials.FakeBinPath = TestSupport.NewTempFolder("ldp-nologin");
                    Assert.Equal("Login Error", LEAFunctions.MORNLDPDATE("FEEDLDP", "Root=CL", "Close"));
                    Assert.Equal(asked, server.Calls.Count);
                }
                finally
                {
                    MIMICShared.Model.UserCredentials.FakeBinPath = binPath;
                    RTDHelper.LDS_HOST = host;
                    RTDHelper.RTDUserName = user;
                    RTDHelper.RTDPassword = password;
                }
            }
        }

        [Fact]
        public void BeldalorPathComesFromTheRsApiReplyAndIsThenTakenFromTheCache()
        {
            var asked = new List<string>();
            var server = TestSupport.StartServer(url =>
            {
                if (!url.StartsWith("/rs/api/schema/relations?")) return "";   // the usage posts
                lock (asked) asked.Add(url);
                // Only the Feb (G) and Mar (H) 2021 contracts of ZZCL are listed.
                if (url.EndsWith("rels=ZZCL_2021G")) return "<RelInfos><RelInfo name=\"ZZCL_2021G\"><ExpirationDate>2021-01-20</ExpirationDate></RelInfo></RelInfos>";
                if (url.EndsWith("rels=ZZCL_2021H")) return "<RelInfos><RelInfo name=\"ZZCL_2021H\"><ExpirationDate>2021-02-19</ExpirationDate></RelInfo></RelInfos>";
                return url.EndsWith("rels=ZZCL")
                    ? "<RelInfos><RelInfo name=\"ZZCL\" path=\"NYMEX:Energy\" /></RelInfos>"
                    : "<RelInfos><RelInfo name=\"ZZXX\"><ErrorMsg>Relation does not exist: ZZXX</ErrorMsg></RelInfo></RelInfos>";
            });
            // What Connect.InitializeCommonTypes registers for the worksheet functions.
            UnityUtils.Initialize();
            var container = UnityUtils.UnityContainer;
            var settings = ServerSettingViewModel.Instance;
            container.RegisterInstance(typeof(ServerSettingViewModel), settings);
            container.RegisterType<ServiceSetting>(new ContainerControlledLifetimeManager());
            container.RegisterType<IRelInfoService, RelInfoService>(new ContainerControlledLifetimeManager());
            var previous = settings.SelectedItem;
            try
            {
                TestSupport.AddServer(settings, server.Host);
                Helper.IsAdvancedEntitled = false;
                Assert.Equal("You are not entitled to the function", LEAFunctions.BELDALORPath("ZZCL"));
                Helper.IsAdvancedEntitled = true;

                Assert.Equal("NYMEX:Energy", LEAFunctions.BELDALORPath("Energy:zzcl"));
                Assert.Equal("NYMEX:Energy", LEAFunctions.BELDALORPath("ZZCL"));
                Assert.Equal("#ERROR", LEAFunctions.BELDALORPath("ZZXX"));

                Assert.Equal(2, asked.Count);
                Assert.Contains("path=true", asked[0]);
                Assert.EndsWith("rels=ZZCL", asked[0]);

                Assert.Equal("ZZCL_2021H", LEAFunctions.BELDALORContractMonth("ZZCL_1", new DateTime(2021, 2, 1)));
                // There is no contract after H: the walk gives up instead of running on.
                var ahead = System.Threading.Tasks.Task.Run(() => LEAFunctions.BELDALORContractMonth("ZZCL_2", new DateTime(2021, 2, 1)));
                Assert.True(ahead.Wait(60000), "BELDALORContractMonth does not return");
                Assert.Equal("Fail to get contract month", ahead.Result);
            }
            finally
            {
                Helper.IsAdvancedEntitled = false;
                foreach (var key in SymbolHelper.ListOfActiveElements.Keys.Where(k => k.StartsWith("ZZ")).ToList())
                    SymbolHelper.ListOfActiveElements.Remove(key);
                settings.SettingList.Remove(settings.SelectedItem);
                settings.SelectedItem = previous;
                server.Dispose();
            }
        }
    }
}
