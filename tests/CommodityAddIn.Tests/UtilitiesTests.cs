using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using CalledInInstaller;
using NetOffice.ExcelApi;
using Unity;
using Utilities;
using Utilities.Environmental;
using Utilities.Proxy;
using Xunit;

namespace CommodityAddIn.Tests
{
    /// <summary>
    /// Jobs of 003 Utilities and 004 CalledInInstaller, and the shared helpers that
    /// live beside them.
    /// </summary>
    public class UtilitiesTests
    {
        private const string Url = "http://localhost:8080/rs/api";

        public UtilitiesTests()
        {
            UnityUtils.Initialize();
        }

        private static string NewTempFolder() => TestSupport.NewTempFolder("UtilitiesTests");

        private static GlobalSettings Settings(ProxySetting mode, string host = "", string port = "", string script = "")
        {
            return new GlobalSettings { ProxySetting = mode, Host = host, Port = port, ScriptUrl = script };
        }

        [Fact]
        public void ProxyIsChosenByTheProxySettingMode()
        {
            var proxyUtils = UnityUtils.UnityContainer.Resolve<IProxyUtils>();

            Assert.Null(proxyUtils.GetProxy(Settings(ProxySetting.NoProxy, "proxy.example", "3128"), Url, "test"));
            var manual = Assert.IsType<WebProxy>(proxyUtils.GetProxy(Settings(ProxySetting.ManualProxy, "proxy.example", "3128"), Url, "test"));
            Assert.Equal(new Uri("http://proxy.example:3128/"), manual.Address);
            // A manual mode with no host has no proxy to give: direct.
            Assert.Null(proxyUtils.GetProxy(Settings(ProxySetting.ManualProxy), Url, "test"));
        }

        [Fact]
        public void LoopbackAndTheDestinationItselfAreBypassedAsDirect()
        {
            var proxyUtils = UnityUtils.UnityContainer.Resolve<IProxyUtils>();

            Assert.Null(proxyUtils.GetProxy(Settings(ProxySetting.ManualProxy, "127.0.0.1"), Url, "test"));
            Assert.Null(proxyUtils.GetProxy(Settings(ProxySetting.ManualProxy, "LocalHost"), Url, "test"));
            Assert.Null(proxyUtils.GetProxyUrl(null, Url, Url, "test", false));
        }

        [Fact]
        public void GlobalSettingsAreSavedAndReadBack()
        {
            GlobalSettingsUtils.GetFileNameOfGlobalSettings = Path.Combine(NewTempFolder(), "GlobalSettings.txt");
            var saved = Settings(ProxySetting.ManualProxy, " proxy.example ", "3128");
            saved.UseDefaultCr = false;
            saved.ForwardMimDataPoint = false;
            saved.NumOfParallelRequests = 4;
            GlobalSettingsUtils.SaveGlobalSettings(saved);

            Assert.True(GlobalSettingsUtils.ReadGlobalSettings());
            Assert.True(GlobalSettingsUtils.ManualProxy);
            Assert.Equal("proxy.example", GlobalSettingsUtils.ProxyHost);
            Assert.Equal("3128", GlobalSettingsUtils.ProxyPort);
            Assert.False(GlobalSettingsUtils.UseDefaultCr);
            Assert.False(GlobalSettingsUtils.ForwardMimDataPoint);
            Assert.Equal(4, GlobalSettingsUtils.NumOfParallelRequests);

            // A count that does not parse keeps the default of 10; one below 1 is raised to 1.
            File.WriteAllText(GlobalSettingsUtils.GetFileNameOfGlobalSettings, "NumOfRequests:\n");
            GlobalSettingsUtils.ReadGlobalSettings();
            Assert.Equal(10, GlobalSettingsUtils.NumOfParallelRequests);
            File.WriteAllText(GlobalSettingsUtils.GetFileNameOfGlobalSettings, "NumOfRequests:0\n");
            GlobalSettingsUtils.ReadGlobalSettings();
            Assert.Equal(1, GlobalSettingsUtils.NumOfParallelRequests);
        }

        [Fact]
        public void LoadingWithoutASettingsFileWritesTheDefaults()
        {
            var file = Path.Combine(NewTempFolder(), "GlobalSettings.txt");
            GlobalSettingsUtils.GetFileNameOfGlobalSettings = file;

            GlobalSettingsUtils.LoadGlobalSettings();

            Assert.True(GlobalSettingsUtils.SystemProxy);
            Assert.Contains("ProxySetting:SystemProxy", File.ReadAllLines(file));
        }

        [Fact]
        public void DataFolderComesFromTheEnvironmentAndIsCreated()
        {
            var home = NewTempFolder();
            using (TestSupport.SetEnvironment("LEA_HOME", home))
            {
                var path = UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv();

                Assert.Equal(Path.Combine(home, "Pelvefen", "PelvefenAddIn"), path);
                Assert.True(Directory.Exists(path));
            }
        }

        [Fact]
        public void ExcelApiExtensionsWriteAndReadBackARange()
        {
            var app = new Application();
            app.Workbooks.Add();
            var sheet = app.GetActiveSheet();
            var range = sheet.Range("B2").ResizeRange(2, 2);

            range.SetValue(new object[,] { { 1.5, "a" }, { 2.0, "b" } });

            Assert.Equal("B2:C3", range.GetAddress());
            Assert.Equal("a", range.GetCell(1, 2).GetValue());
            Assert.Equal(2.0, sheet.GetCell(3, 2).GetValue());
            Assert.Same(app, ExcelApiExtensions.GetActiveInstance());

            var sheets = new FlakyEnumerator(new object[] { "chart", sheet });
            Assert.Same(sheet, sheets.GetNextWorksheet());
            Assert.Null(sheets.GetNextWorksheet());
        }

        /// <summary>Sheets whose Current fails with a transient COM error on every other read.</summary>
        private class FlakyEnumerator : IEnumerator<object>
        {
            private readonly object[] items;
            private int index = -1;
            private bool failed;

            public FlakyEnumerator(object[] items) { this.items = items; }

            public object Current => (failed = !failed) ? throw new System.Runtime.InteropServices.COMException("busy", unchecked((int)0x80004005)) : items[index];
            public bool MoveNext() => ++index < items.Length;
            public void Reset() => index = -1;
            public void Dispose() { }
        }

        [Fact]
        public void InstallerLogIsWrittenToTheEventLogInChunksOf20000Characters()
        {
            var store = NewTempFolder();
            using (TestSupport.SetEnvironment("MONO_EVENTLOG_TYPE", "local:" + store))
            {
                EventLogService.InitiateLogging();
                EventLogService.LogNotification("Install", new string('x', 45000));
                EventLogService.FinalizeLogging();

                var lengths = new EventLog("Application").Entries.Cast<EventLogEntry>()
                    .Where(e => e.Source == "Fabrikam Add-In Installer").Select(e => e.Message.Length).ToList();
                var logged = "Install: ".Length + 45000 + Environment.NewLine.Length;
                Assert.Equal(new List<int> { 20000, 20000, logged - 40000 }, lengths);
            }
        }

        // ---- Shared helpers ----

        [Fact]
        public void NeedUpgradeComparesVersionsPartByPart()
        {
            Assert.True(StringUtil.NeedUpgrade("9.5.10"));
            Assert.True(StringUtil.NeedUpgrade("10.0"));
            Assert.False(StringUtil.NeedUpgrade(AddinConstants.VERSION + ".0"));
            Assert.False(StringUtil.NeedUpgrade("9.4.99"));
            Assert.False(StringUtil.NeedUpgrade("latest"));
        }

        /// <summary>
        /// A config reader as 002 and 009 write them: FileName, XmlReadType, LoadConfiguionFile.
        /// </summary>
        private class SampleConfig : ExcelAddIn.Utils.XmlHandle
        {
            public readonly List<string> Read = new List<string>();

            public SampleConfig(ReadType readType)
            {
                FileName = "Sample.xml";
                XmlReadType = readType;
                LoadConfiguionFile();
            }

            protected override void StartElement(XmlReader xr) => Read.Add("<" + xr.Name + " " + xr.GetAttribute("i"));
            protected override void EndElement(XmlReader xr) => Read.Add("/" + xr.Name);
            protected override void ReadasXDoc(XDocument doc) => Read.Add(doc.Root.Element("config").Attribute("default").Value);
        }

        [Fact]
        public void XmlHandleReadsAConfigFromTheDataFolderSettingFolder()
        {
            var home = NewTempFolder();
            using (TestSupport.SetEnvironment("LEA_HOME", home))
            {
                var settingFolder = Path.Combine(home, "Pelvefen", "PelvefenAddIn", "Setting");
                Directory.CreateDirectory(settingFolder);
                File.WriteAllText(Path.Combine(settingFolder, "Sample.xml"),
                    "<root><config default=\"PROD\"><opt i=\"a\"><l i=\"b\"/></opt></config></root>");

                Assert.Equal(new[] { "<root ", "<config ", "<opt a", "<l b", "/opt", "/config", "/root" }, new SampleConfig(ReadType.XMLReader).Read);
                Assert.Equal(new[] { "PROD" }, new SampleConfig(ReadType.ElementAttributeValue).Read);
            }
        }
    }
}
