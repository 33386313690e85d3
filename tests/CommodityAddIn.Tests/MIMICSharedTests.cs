using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using WinForms = System.Windows.Forms;
using Microsoft.Practices.Composite.Events;
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.Services;
using MIMICShared.View;
using MIMICShared.ViewModel;
using NetOffice.ExcelApi;
using Application = NetOffice.ExcelApi.Application;
using Unity;
using Utilities;
using Xunit;

namespace CommodityAddIn.Tests
{
    public class MIMICSharedTests
    {
        [Fact]
        public void LimsrFormulaCellParsesIntoSeriesRequest()
        {
            var app = new Application();
            var cell = TestSupport.FormulaCell(app, "=LIMSR(\"CL,NG\",\"Close,Settle (USD/BBL)\",\"Days\",-10,\"2020-01-31\")");

            var formulaCell = new ExcelFormulaCell(cell);
            Assert.Equal(AddinConstants.Functions.BeldalorSr, formulaCell.WhatFunction);

            var request = new DataRequest(new UnityContainer(), app, formulaCell)
            {
                Workbook = app.ActiveWorkbook,
                Worksheets = app.ActiveWorkbook.Worksheets
            };
            request.ParseFunction();

            Assert.Equal(new[] { "CL", "NG" }, request.RelationList.Select(r => r.Name).ToArray());
            Assert.Equal("Close", request.RelationList[0].RelParams.ColumnName);
            Assert.Equal("Settle", request.RelationList[1].RelParams.ColumnName);
            Assert.Equal("USD", request.RelationList[1].RelParams.Currency);
            Assert.Equal("BBL", request.RelationList[1].RelParams.BaseUnit);
            Assert.Equal("Days", request.ExecUnit);
            Assert.Equal(new DateTime(2020, 1, 31), request.EndDate);
            Assert.Equal(new DateTime(2020, 1, 21), request.StartDate);
        }

        [Fact]
        public void BeldalorCallInsideAFormulaIsCutOutAsItsRequest()
        {
            var app = new Application();
            var cell = TestSupport.FormulaCell(app, "=IF(A1>0,BELDALORDataPoint(\"CL\",\"Close\",\"2020-01-02\")*2,0)");

            var formulaCell = new ExcelFormulaCell(cell);

            Assert.Equal("BELDALORDataPoint(\"CL\",\"Close\",\"2020-01-02\")", formulaCell.EffectiveFormula);
            Assert.Equal(AddinConstants.Functions.BeldalorDataPoint, formulaCell.WhatFunction);
            Assert.True(formulaCell.IsOrHasDataPointFunc);
            Assert.True(formulaCell.HasValidFormulaCell);
        }

        private static EntInfo Expiring(int daysFromToday)
        {
            return new EntInfo { Expires = DateTime.Now.Date.AddDays(daysFromToday).ToString(CultureInfo.CurrentCulture) };
        }

        [Fact]
        public void EntitlementsFollowTheExpiryDates()
        {
            var ent = new FeaturesEntWithoutUserName
            {
                Features = new FeaturesEnt { Basic = Expiring(30), Advanced = Expiring(-1), Upload = Expiring(0) }
            };

            Assert.False(ent.FailToRetrieveFeatures);
            Assert.True(ent.IsSREntitled);
            Assert.True(ent.IsCSEntitled);
            Assert.True(ent.IsUploadEntitled);
            Assert.False(ent.IsQREntitled);
            Assert.False(ent.IsFXEntitled);
            Assert.False(ent.IsPathEntitled);
            Assert.Equal(string.Empty, ent.GetNotEntitledReason(AddinConstants.Functions.SR));
            Assert.StartsWith("Your entitlement to the function expires on", ent.GetNotEntitledReason(AddinConstants.Functions.QR));
        }

        [Fact]
        public void MissingFeatureIsNotEntitledButNoFeaturesAtAllFailsOpen()
        {
            var withoutUpload = new FeaturesEntWithoutUserName { Features = new FeaturesEnt { Basic = Expiring(5) } };
            Assert.False(withoutUpload.IsUploadEntitled);
            Assert.False(withoutUpload.IsQREntitled);

            var nothingRetrieved = new FeaturesEntWithoutUserName();
            Assert.True(nothingRetrieved.FailToRetrieveFeatures);
            Assert.True(nothingRetrieved.IsSREntitled && nothingRetrieved.IsQREntitled && nothingRetrieved.IsUploadEntitled);
            Assert.Equal(string.Empty, nothingRetrieved.GetNotEntitledReason(AddinConstants.Functions.QR));
        }

        [Fact]
        public void EntitlementsComeFromTheServerAndTheUsersCachedCopy()
        {
            string folder = TestSupport.NewTempFolder("mimicshared-ent");
            var config = TestSupport.SetEnvironment("XDG_CONFIG_HOME", folder);
            Directory.CreateDirectory(Helper.GetPathFromEnv());
            UnityUtils.Initialize();
            string features = "{\"features\":{\"Basic\":{\"expires\":\"" + DateTime.Today.AddDays(30).ToString("yyyy-MM-dd") +
                              "\"},\"Advanced\":{\"expires\":\"" + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd") + "\"}}}";
            var server = TestSupport.StartServer(url => url == "/ent_server/ws/entitlements?appid=YOUR_APP_ID&uuid=ann" ? features : null);
            string oldHost = EvdaNex.RTD.RTDHelper.LDS_HOST;
            EvdaNex.RTD.RTDHelper.LDS_HOST = server.Host;
            try
            {
                var fromServer = Entitlements.RetrieveEntitlementForUser("ann", "pw");
                Assert.True(fromServer.IsSREntitled);
                Assert.False(fromServer.IsQREntitled);

                server.Dispose();
                var fromCache = Entitlements.RetrieveEntitlementForUser("ann", "pw");
                Assert.False(fromCache.FailToRetrieveFeatures);
                Assert.False(fromCache.IsQREntitled);

                var unknownUser = Entitlements.RetrieveEntitlementForUser("bob", "pw");
                Assert.True(unknownUser.FailToRetrieveFeatures);
            }
            finally
            {
                server.Dispose();
                EvdaNex.RTD.RTDHelper.LDS_HOST = oldHost;
                config.Dispose();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>Runs the test with the user's credential files in a new temporary folder.</summary>
        private static void InCredentialsFolder(string name, Action<string> test)
        {
            string folder = TestSupport.NewTempFolder(name);
            string oldPath = UserCredentials.FakeBinPath;
            UserCredentials.FakeBinPath = folder;
            try
            {
                test(folder);
            }
            finally
            {
                UserCredentials.FakeBinPath = oldPath;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CredentialsAreSavedAndReadBack()
        {
            InCredentialsFolder("mimicshared-cred", folder =>
            {
                var servers = new mim_connections();
                servers.Items.Add(new mim_connectionsConnection { host = "http://localhost:8080", username = "ann", Password = "pw1", pool = true, @default = true, desc = "local" });
                Assert.True(UserCredentials.SaveCommodityCredentials(servers));
                var readServers = UserCredentials.ReadCommodityCredentials();
                var server = Assert.Single(readServers.Items);
                Assert.Equal(new object[] { "http://localhost:8080", "ann", "pw1", true, true, "local" },
                    new object[] { server.host, server.username, server.Password, server.pool, server.@default, server.desc });

                UserCredentials.SaveMarketPlaceCredentials(new List<MarketPlaceConnection>
                {
                    new MarketPlaceConnection { UserName = "bob@example.com", Password = "pw2", LDSServerUrl = "http://localhost:8081", RtdServerUrl = "http://localhost:8082", Frequency = 60, IsDefault = true }
                });
                var marketplace = Assert.Single(UserCredentials.ReadMarketPlaceCredentials());
                Assert.Equal(new object[] { "bob@example.com", "pw2", "http://localhost:8081", "http://localhost:8082", 60, true },
                    new object[] { marketplace.UserName, marketplace.Password, marketplace.LDSServerUrl, marketplace.RtdServerUrl, marketplace.Frequency, marketplace.IsDefault });

                UserCredentials.SaveRTDCredentials("carl", "pw3", "http://localhost:8083");
                string user = "", password = "", url = "";
                int frequency = 0;
                UserCredentials.ReadRTDCredentials(ref user, ref password, ref url, ref frequency);
                Assert.Equal(new[] { "carl", "pw3", "http://localhost:8083" }, new[] { user, password, url });
            });
        }

        [Fact]
        public void ConnectionSettingsLoadTheSavedMarketplaceConnections()
        {
            InCredentialsFolder("mimicshared-mp", folder =>
            {
                using (TestSupport.SetEnvironment("LEA_HOME", folder))
                {
                    UnityUtils.Initialize();
                    UserCredentials.SaveMarketPlaceCredentials(new List<MarketPlaceConnection>
                    {
                        new MarketPlaceConnection { UserName = "dora@example.com", Password = "pw", LDSServerUrl = "http://localhost:8081", RtdServerUrl = "", Frequency = 30, IsDefault = true }
                    });

                    var settings = new ServerSettingViewModel();

                    Assert.Equal("dora@example.com", Assert.Single(settings.MarketPlaceConnections).UserName);
                    Assert.Equal("dora@example.com", settings.RTDUserName);
                }
            });
        }

        [Fact]
        public void ConnectionTesterChecksTheDirectServer()
        {
            bool healthy = true;
            var server = TestSupport.StartServer(url => url == "/rs/api/marketplacetest/reltest" && healthy ? "<res>ok</res>" : null);
            UnityUtils.Initialize();
            var settings = ServerSettingViewModel.Instance;
            var previous = settings.SelectedItem;
            try
            {
                TestSupport.AddServer(settings, server.Host);
                var tester = new ConnectionTester();

                Assert.Equal(server.Host + "/rs/api/marketplacetest/reltest", tester.GetDirectTestUrl());
                Assert.Equal(string.Empty, tester.RetrieveDataFromDirect(tester.GetDirectTestUrl()));
                healthy = false;
                Assert.StartsWith("500", tester.RetrieveDataFromDirect(tester.GetDirectTestUrl()));
            }
            finally
            {
                settings.SettingList.Remove(settings.SelectedItem);
                settings.SelectedItem = previous;
                server.Dispose();
            }
        }

        private const string RelationsReply =
            "<RelInfos>" +
            "<RelInfo name=\"CL\" path=\"NYMEX\" description=\"Crude oil\"><ContractUnits>1000</ContractUnits><Columns>" +
            "<Column cName=\"Close\" cDesc=\"Closing price\" baseCurrency=\"USD\" baseUnit=\"BBL\"><DailyDataFrom>1983-03-30T00:00:00+00:00</DailyDataFrom></Column>" +
            "<Column cName=\"Low\" baseCurrency=\"USD\" baseUnit=\"BBL\" /><Column cName=\"High\" baseCurrency=\"USD\" baseUnit=\"BBL\" />" +
            "</Columns><UnitConversions><Conversion from=\"BBL\"><Factor to=\"BBL\" value=\"1\" /><Factor to=\"GAL\" value=\"42\" /></Conversion></UnitConversions></RelInfo>" +
            "<RelInfo name=\"XX\"><ErrorMsg>Relation does not exist: XX</ErrorMsg></RelInfo>" +
            "</RelInfos>";

        [Fact]
        public void RelationInfoAndValuesComeFromTheRsApiServer()
        {
            using (var server = TestSupport.StartServer(url =>
                url.EndsWith("rels=XX")
                    ? "<RelInfos><RelInfo name=\"XX\"><ErrorMsg>Relation does not exist: XX</ErrorMsg></RelInfo></RelInfos>"
                    : url.Contains("rels=CL_2021H")
                    ? "<RelInfos><RelInfo name=\"CL_2021H\"><ExpirationDate>2021-02-22T00:00:00</ExpirationDate></RelInfo></RelInfos>"
                    : url.Contains("preview=Close") && url.Contains("&unit=GAL")
                    ? "<RelInfos><RelInfo name=\"CL\"><DataPreview column=\"Close\"><Values><Value>1743</Value></Values></DataPreview></RelInfo></RelInfos>"
                    : url.Contains("preview=Close")
                        ? "<RelInfos><RelInfo name=\"CL\"><DataPreview column=\"Close\"><Values><Value>41.5</Value><Value>42.25</Value></Values>" +
                          "<Dates><Date>2021-01-04T00:00:00</Date><Date>2021-01-05T00:00:00</Date></Dates></DataPreview></RelInfo></RelInfos>"
                        : RelationsReply))
            {
                UnityUtils.Initialize();
                var service = new RelInfoService(new ServiceSetting(TestSupport.AddServer(new ServerSettingViewModel(), server.Host)));

                var pack = service.GetRelPackSync2(new HashSet<string> { "CL", "XX" }, new RelInfoRequestData { ShowColumns = true, ShowUOM = true });
                var cl = pack.RelInfo.Single(r => r.name == "CL");
                Assert.Contains(cl.Columns, c => c.cName == "Mid*");
                Assert.Equal("42", cl.unitConversions[0].FactorDict["gal"]);
                Assert.Equal("Relation does not exist: XX", pack.RelInfo.Single(r => r.name == "XX").ErrorMsg);
                Assert.Contains(server.Requests, r => r.StartsWith("/rs/api/schema/relations?") && r.Contains("columns=true") && r.EndsWith("rels=CL,XX"));

                Assert.Equal("Close", RelInfoService.GetCaseProperColumnName("CLOSE"));
                Assert.Equal("USD", service.GetRelCurrencySync("CL", "close"));
                Assert.Equal("Closing price", service.GetRelColumnDescSync("CL", "Close"));
                Assert.Equal(1000d, service.GetRelContractSizeSync("CL"));
                Assert.Equal(new DateTime(1983, 3, 30), service.GetRelFirstDateSync("CL", "Close"));
                Assert.Equal(42.25, service.GetRelLastValueSync("CL", "Close", 0, "Days"));
                Assert.Equal(new DateTime(2021, 1, 4), service.GetRelLastDateSync("CL", "Close", 1, "Days"));
                Assert.Equal(AddinConstants.NaN, service.GetRelLastValueSync("CL", "Close", 5, "Days"));
                Assert.Equal(1743d, service.GetRelConvPointSync("CL", "Close", new DateTime(2021, 1, 5), "no_fill", "Days", "USD", "GAL"));
                Assert.Contains(server.Requests, r => r.Contains("&uom=false&") && r.Contains("&currency=USD&unit=GAL"));
                Assert.Equal(new DateTime(2021, 2, 22), service.GetRelExpDateSync("CL", new DateTime(2021, 3, 1)));
                Assert.Equal("Relation does not exist: XX", service.GetRelUnitSync("XX", "Close"));
            }
        }

        [Fact]
        public void ProxySettingsAreSavedToGlobalSettingsAndReadBack()
        {
            UnityUtils.Initialize();
            string folder = TestSupport.NewTempFolder("mimicshared-proxy");
            string oldFile = GlobalSettingsUtils.GetFileNameOfGlobalSettings;
            GlobalSettingsUtils.GetFileNameOfGlobalSettings = Path.Combine(folder, "GlobalSettings.txt");
            try
            {
                var edited = new ProxySettingsViewModel();
                edited.Initialize();
                edited.SelectedProxySetting = Utilities.Proxy.ProxySetting.ManualProxy;
                edited.ProxyServerHost = "proxy.localhost";
                edited.ProxyServerPort = 3128;
                edited.Save();

                Assert.True(GlobalSettingsUtils.ReadGlobalSettings());
                var reread = new ProxySettingsViewModel();
                reread.Initialize();
                Assert.Equal(Utilities.Proxy.ProxySetting.ManualProxy, reread.SelectedProxySetting);
                Assert.Equal("proxy.localhost", reread.ProxyServerHost);
                Assert.Equal(3128, reread.ProxyServerPort);
            }
            finally
            {
                GlobalSettingsUtils.GetFileNameOfGlobalSettings = oldFile;
                GlobalSettingsUtils.ReadGlobalSettings();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Presses OK with the interval set, closing the message box the form may show.
        /// </summary>
        private static RefreshIntervalOrTime PressOk(RefreshSettingsFrm form, IEventAggregator aggregator, int interval, out bool messageShown)
        {
            RefreshIntervalOrTime published = null;
            var token = aggregator.GetEvent<ScheduleRefresh>().Subscribe(r => published = r, true);
            TestSupport.Field<WinForms.NumericUpDown>(form, "refreshInterval").Value = interval;
            TestSupport.Field<WinForms.ComboBox>(form, "refreshIntervalUnit").SelectedIndex = 0;

            bool shown = false;
            var closer = new WinForms.Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                foreach (WinForms.Form open in WinForms.Application.OpenForms.Cast<WinForms.Form>().ToList())
                {
                    if (!(open is RefreshSettingsFrm))
                    {
                        shown = true;
                        open.Close();
                    }
                }
            };
            closer.Start();
            TestSupport.Field<WinForms.Button>(form, "btnOK").PerformClick();
            closer.Stop();
            aggregator.GetEvent<ScheduleRefresh>().Unsubscribe(token);
            messageShown = shown;
            return published;
        }

        [Fact]
        public void RefreshSettingsFormKeepsTheFifteenMinuteMinimum()
        {
            Helper.CurrentWbName = "Book1.xlsx";
            var aggregator = new EventAggregator();
            using (var form = new RefreshSettingsFrm(aggregator))
            {
                form.Show();
                Assert.Equal("Minutes", RefreshIntervalOrTime.IntervalUnits[0]);

                bool messageShown;
                Assert.Null(PressOk(form, aggregator, 14, out messageShown));
                Assert.True(messageShown);
                Assert.False(form.IsDisposed);

                var published = PressOk(form, aggregator, 15, out messageShown);
                Assert.NotNull(published);
                Assert.False(messageShown);
                Assert.Equal(15, published.IntervalInt);
                Assert.Equal("Minutes", published.IntervalUnit);
                Assert.Equal("Book1.xlsx", published.WorkbookNameToRefresh);
            }
        }

        [Fact]
        public void ScheduledRunCountIsZeroWhenNoRunIsLeftOrTheIntervalIsZero()
        {
            var now = DateTime.Now;
            var refresh = new RefreshIntervalOrTime("Book1.xlsx") { StartTime = now.AddMinutes(-50), EndTime = now.AddMinutes(5), IntervalInt = 60, IntervalUnit = "Minutes" };

            // The next run, 10 minutes from now, falls after the end.
            Assert.Equal(0, refresh.GetCount());
            refresh.EndTime = now.AddMinutes(15);
            Assert.Equal(1, refresh.GetCount());

            refresh.IntervalInt = 0;
            var count = System.Threading.Tasks.Task.Run(() => refresh.GetCount());
            Assert.True(count.Wait(5000), "GetCount does not return");
            Assert.Equal(0, count.Result);
        }

        [Fact]
        public void TodayOnlyRefreshAddsTodaysRowsToThePastStatistics()
        {
            var block = new ReportBlock { numRows = 3, numCols = 1 };
            block.rowDates.AddRange(new[] { DateTime.Today, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(-2) });
            block.values.AddRange(new[] { 6d, 2d, 4d });
            block.summaryReport.Add(new ReportSummaryBlock());
            Helper.DictHourlyTableFormula["stats-test"] = new ForHourlyTableRefresh();
            try
            {
                Helper.CalculateStatisticsForAll(block, "stats-test");
                var table = Helper.DictHourlyTableFormula["stats-test"];
                Assert.Equal(new[] { 2d, 4d }, table.ListOfPrevVariance[0]);

                Helper.ReCalculateStatisticsForTodayOnly(block, "stats-test");
                Assert.Equal(4d, table.SummaryReport[0].avg);
                // ((2-4)² + (4-4)² + (6-4)²) / (3-1)
                Assert.Equal(4d, table.SummaryReport[0].variance);
            }
            finally
            {
                Helper.DictHourlyTableFormula.Remove("stats-test");
            }
        }

        [Fact]
        public void ShownProfilesEqualByNameAreFoundInAHashSet()
        {
            var shown = new HashSet<ShownProfile> { new ShownProfile { UserName = "ann", ShortcutName = "Crude", ShortcutId = "1" } };

            Assert.True(shown.Contains(new ShownProfile { UserName = "ann", ShortcutName = "Crude", ShortcutId = "2" }));
        }

        [Fact]
        public void CopiedRelationFollowsAColumnChange()
        {
            var source = new RelInfoComplete(new UnityContainer(), new RelParams { ColumnName = "Settle" }, "CL");
            var copy = new RelInfoComplete(source);
            Assert.Equal("Settle", copy.RelParams.ColumnName);

            var relation = new relInfo { name = "CL" };
            relation.Columns.Add(new relCol { cName = "Settle" });
            relation.Columns.Add(new relCol { cName = "Close", baseCurrency = "USD" });
            copy.RelInfo = relation;
            Assert.Equal("Settle", copy.SelectedRelCol.cName);

            copy.RelParams.ColumnName = "Close";
            Assert.Equal("Close", copy.SelectedRelCol.cName);
            Assert.Equal("USD", copy.RelParams.Currency);
        }
    }
}
