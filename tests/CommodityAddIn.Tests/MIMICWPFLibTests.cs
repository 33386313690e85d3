using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Composite.Events;
using MIMICShared;
using MIMICShared.Interfaces;
using MIMICShared.Model;
using MIMICShared.Services;
using MIMICShared.ViewModel;
using MIMICWPFLib.Excel;
using MIMICWPFLib.Services;
using MIMICWPFLib.ViewModel;
using NetOffice.ExcelApi;
using Unity;
using Utilities;
using Xunit;
using Application = NetOffice.ExcelApi.Application;

namespace CommodityAddIn.Tests
{
    /// <summary>
    /// The non-WPF parts of the data selection dialog: the basket written into the workbook and
    /// filled again from an edited formula, and the search, recent relations and shortcut
    /// services reading the rs/api server.
    /// </summary>
    public class MIMICWPFLibTests
    {
        private class AddInUi : IAddInUI
        {
            public int LastSelectedTabIndex { get; set; }
            public int LastShortcutSelectedTabIndex { get; set; }
            public readonly List<string> ButtonsUpdatedFor = new List<string>();
            public void DisableMenubarsButtons(Range rng) { ButtonsUpdatedFor.Add(rng.Address); }
        }

        /// <summary>
        /// The option classes read the user's preferences and subscribe to their changes through
        /// the add-in's container.
        /// </summary>
        private static IUnityContainer Container()
        {
            UnityUtils.Initialize();
            var container = UnityUtils.UnityContainer;
            if (!container.IsRegistered<IEventAggregator>())
                container.RegisterInstance<IEventAggregator>(new EventAggregator());
            return container;
        }

        /// <summary>Runs the action with the add-in's UI standing by.</summary>
        private static void WithAddInUi(AddInUi ui, Action action)
        {
            var oldUi = Helper.ThisAddInUi;
            Helper.ThisAddInUi = ui;
            try
            {
                action();
            }
            finally
            {
                Helper.ThisAddInUi = oldUi;
            }
        }

        /// <summary>
        /// Runs the export with B2 selected in a new workbook, the add-in's UI standing by.
        /// </summary>
        private static Worksheet Export(Action<ExcelDataService, UserSettingsViewModel> export, AddInUi ui, out Application app)
        {
            var container = Container();
            var excel = new Application();
            excel.Workbooks.Add();
            var sheet = (Worksheet)excel.ActiveSheet;
            sheet.Range("B2").Select();
            WithAddInUi(ui, () => export(new ExcelDataService(excel), container.Resolve<UserSettingsViewModel>()));
            app = excel;
            return sheet;
        }

        private static object Value(Worksheet sheet, string address) => sheet.Range(address).Value2;

        private static string Formula(Worksheet sheet, string address) => sheet.Range(address).Formula as string;

        [Fact]
        public void BarColumnBecomesOpenHighLowCloseLabelsDownTheSheetInHorizontalLayout()
        {
            var sheet = Export((service, user) =>
            {
                var settings = new BasketSettings();
                settings.ReportOptions.ShowHorizontalPlot = true;
                service.ExportToTable(settings, new List<string> { "CL" }, new List<string> { "DailyBar" }, user);
            }, new AddInUi(), out _);

            Assert.Equal(new object[] { "CL", "CL", "CL", "CL" }, new[] { "B3", "B4", "B5", "B6" }.Select(a => Value(sheet, a)));
            Assert.Equal(new object[] { "DailyOpen", "DailyHigh", "DailyLow", "DailyClose" }, new[] { "C3", "C4", "C5", "C6" }.Select(a => Value(sheet, a)));
            Assert.StartsWith("=LIMSR(B3:B6,C3:C6,", Formula(sheet, "B2"));
            Assert.Contains("\"plot=horizontal\"", Formula(sheet, "B2"));
        }

        /// <summary>
        /// A basket item as the relation service completes it: the relation with its columns, the
        /// Settle column chosen.
        /// </summary>
        private static RelInfoComplete Item(IUnityContainer container, string name)
        {
            var item = new RelInfoComplete(container, new RelParams { ColumnName = "Settle" }, name);
            var relation = new relInfo { name = name, type = RelType.FUTURES };
            relation.Columns.Add(new relCol { cName = "Settle" });
            item.RelInfo = relation;
            return item;
        }

        [Fact]
        public void CurveBasketOnOneDateIsWrittenAsOneLimcsFormulaOverAllItems()
        {
            var container = Container();
            var ui = new AddInUi();
            var sheet = Export((service, user) =>
            {
                var settings = new CurveSurfaceSettings();
                settings.SheetOptions.ShowContractMonthVertical = true;
                Assert.True(settings.DateOptions.StartDateEndDateAreSame);
                var items = new ObservableCollection<RelInfoComplete> { Item(container, "CL_2021H"), Item(container, "NG_2021H") };
                service.ExportToTable(settings, items, user);
            }, ui, out _);

            Assert.Equal(new object[] { "CL_2021H", "NG_2021H" }, new[] { "C2", "D2" }.Select(a => Value(sheet, a)));
            Assert.Equal(new object[] { "Settle", "Settle" }, new[] { "C3", "D3" }.Select(a => Value(sheet, a)));
            Assert.StartsWith("=LIMCS(C2:D2,C3:D3,", Formula(sheet, "B2"));
            Assert.Equal(new[] { "$B$2" }, ui.ButtonsUpdatedFor);
        }

        [Fact]
        public void CurveBasketBarItemIsWrittenAsFourColumnsAndKeepsItsColumn()
        {
            var container = Container();
            var bar = Item(container, "CL_2021H");
            bar.RelParams.ColumnName = "DailyBar";
            var sheet = Export((service, user) =>
            {
                var settings = new CurveSurfaceSettings();
                settings.SheetOptions.ShowContractMonthVertical = true;
                service.ExportToTable(settings, new ObservableCollection<RelInfoComplete> { bar }, user);
            }, new AddInUi(), out _);

            Assert.Equal(new object[] { "Open", "High", "Low", "Close" }, new[] { "C3", "D3", "E3", "F3" }.Select(a => Value(sheet, a)));
            Assert.Equal("DailyBar", bar.RelParams.ColumnName);
        }

        [Fact]
        public void SeriesBasketSentToTheSheetFillsTheBasketAgainWhenItsFormulaIsEdited()
        {
            var container = Container().CreateChildContainer();
            var app = new Application();
            var sheet = (Worksheet)app.Workbooks.Add().ActiveSheet;
            sheet.Range("B2").Select();
            container.RegisterInstance<IExportService>(new ExcelDataService(app));
            var basket = new BasketViewModel(container) { SelectedFunction = AddinConstants.Functions.LIMSR };
            var cl = Item(container, "CL");
            cl.RelParams.Currency = "USD";
            cl.RelParams.BaseUnit = "BBL";
            basket.AddSingleItemUI(cl);
            basket.AddSingleItemUI(Item(container, "NG"));
            var ui = new AddInUi();
            Helper.DialogResultForUi = null;
            WithAddInUi(ui, () =>
            {
                Assert.True(basket.SendToTableCommand.CanExecute(null));
                basket.SendToTableCommand.Execute(null);
            });

            Assert.Equal(new object[] { "CL", "NG" }, new[] { "C2", "D2" }.Select(a => Value(sheet, a)));
            Assert.EndsWith("Settle (USD/BBL)", (string)Value(sheet, "C3"));
            Assert.EndsWith("Settle", (string)Value(sheet, "D3"));
            Assert.StartsWith("=LIMSR(C2:D2,C3:D3,\"1 Day\"", Formula(sheet, "B2"));
            Assert.Equal(new[] { "$B$2" }, ui.ButtonsUpdatedFor);
            Assert.True(Helper.DialogResultForUi);

            var edited = new BasketViewModel(container);
            edited.AddFullRelInfoFromDataQueryUI(ParsedRequest(container, app));

            Assert.Equal(new[] { "CL", "NG" }, edited.BasketItems.Select(i => i.Name));
            Assert.Equal(new[] { "Settle", "Settle" }, edited.BasketItems.Select(i => i.RelParams.ColumnName));
            Assert.Equal("USD", edited.BasketItems[0].RelParams.Currency);
            Assert.True(edited.ItemsReady);
        }

        /// <summary>
        /// The request the dialog builds from the formula in B2 when it opens on that cell.
        /// </summary>
        private static DataRequest ParsedRequest(IUnityContainer container, Application app)
        {
            var formulaCell = new ExcelFormulaCell(((Worksheet)app.ActiveSheet).Range("B2"));
            var request = formulaCell.IsLIMFXFormula ? new DataRequestForLIMFX(container, app, formulaCell) : new DataRequest(container, app, formulaCell);
            request.Workbook = app.ActiveWorkbook;
            request.Worksheets = app.ActiveWorkbook.Worksheets;
            request.ParseFunction();
            return request;
        }

        [Fact]
        public void TableFormulaSentToTheSheetFillsTheFormulaBasketAgainWhenEdited()
        {
            var container = Container();
            var sheet = Export((service, user) => service.ExportToTable(new BasketSettings(), new[] { "Close of front CL", "Settle of front NG" }, user), new AddInUi(), out Application app);

            Assert.Equal("Close of front CL", Value(sheet, "C2"));
            Assert.Equal("Settle of front NG", Value(sheet, "D2"));
            Assert.StartsWith("=LIMFX(C2:D2,\"1 Day\"", Formula(sheet, "B2"));
            var basket = new BasketViewModelForLIMFX(container);

            basket.AddFullRelInfoFromDataQueryUI(ParsedRequest(container, app));

            Assert.Equal(new[] { "Close of front CL", "Settle of front NG" }, basket.Queries);
            Assert.Empty(basket.BasketItems);
            Assert.True(basket.ItemsReady);
        }

        [Fact]
        public void RecentRelationsTabIsAddedInFrontWhileAnotherTabIsSelected()
        {
            using (var server = TestSupport.StartServer(url => null))
            {
                var container = Container().CreateChildContainer();
                container.RegisterInstance<IRelInfoService>(new RelInfoService(Settings(server.Host)));
                container.RegisterInstance<IShortcutService>(new ShortcutService(container, Settings(server.Host)));
                container.RegisterInstance(System.Windows.Threading.Dispatcher.CurrentDispatcher);
                container.RegisterInstance<INotificationViewModel>(container.Resolve<NotificationViewModel>());
                WithAddInUi(new AddInUi(), () =>
                {
                    var tree = new TreeViewModel(container);
                    var shortcuts = new ShortcutManagerViewModel(container, tree, AddinConstants.Functions.LIMSR);
                    var recent = new RecentRelationsViewModel(container);
                    var tabs = new TabViewModel(container, tree, shortcuts) { SelectedIndex = 1 };

                    tabs.AddRecentRelationsTabIfNotExist(recent);

                    Assert.Equal(new ITabControl[] { recent, tree, shortcuts }, tabs.TabItems);
                    Assert.Same(shortcuts, tabs.TabItems[tabs.SelectedIndex]);
                });
            }
        }

        #region rs/api server

        private static ServiceSetting Settings(string host)
        {
            UnityUtils.Initialize();
            return new ServiceSetting(TestSupport.AddServer(new ServerSettingViewModel(), host));
        }

        /// <summary>Reads the user's recent relations; gives them (null when the read failed) and the result.</summary>
        private static RelationItemCollection<RelationItem> ReadRecentRelations(string host, out WebServiceResult result)
        {
            var service = new RecentRelationsService(Container(), Settings(host));
            RelationItemCollection<RelationItem> read = null;
            WebServiceResult readResult = null;
            var done = new ManualResetEvent(false);
            service.Read((relations, r) => { read = relations; readResult = r; done.Set(); });

            Assert.True(done.WaitOne(10000));
            result = readResult;
            return read;
        }

        private static List<RelationItem> Search(ISearchService service, string text)
        {
            List<RelationItem> found = null;
            var done = new ManualResetEvent(false);
            service.BeginSearch(text, items => { found = items.ToList(); done.Set(); }, 25);
            Assert.True(done.WaitOne(10000));
            return found;
        }

        [Fact]
        public void SearchAsksTheIndexAndTurnsTheReplyIntoRelations()
        {
            using (var server = TestSupport.StartServer(url =>
                "<searchList>" +
                "<relation><name>CL</name><description>Crude oil</description><parent>NYMEX</parent></relation>" +
                "<relation><name>CL_2021H</name><description>Crude oil March 2021</description></relation>" +
                "</searchList>"))
            {
                var found = Search(new SearchService(Settings(server.Host)), "CL");

                Assert.Equal(new[] { "CL", "CL_2021H" }, found.Select(r => r.Relation));
                Assert.Equal(new[] { "Crude oil", "Crude oil March 2021" }, found.Select(r => r.Description));
                Assert.Equal(new[] { "NYMEX", "" }, found.Select(r => r.Path));
                Assert.Equal("/rs/api/search/indices/search?search=CL&max_results=25&rel_p=true&desc_p=true&parent_p=true&type=NOT_CATEGORY", Assert.Single(server.Requests));
            }
        }

        [Fact]
        public void SearchTextIsSentAsOneQueryValue()
        {
            using (var server = TestSupport.StartServer(url => "<searchList/>"))
            {
                Assert.Empty(Search(new SearchService(Settings(server.Host)), "S&P 500"));

                Assert.StartsWith("/rs/api/search/indices/search?search=S%26P%20500&max_results=25&", Assert.Single(server.Requests));
            }
        }

        [Fact]
        public void FailedSearchGivesNoRelations()
        {
            using (var server = TestSupport.StartServer(url => null))
            {
                Assert.Empty(Search(new SearchService(Settings(server.Host)), "CL"));
            }
        }

        [Fact]
        public void RecentRelationsAreReadFromTheUsersFile()
        {
            using (var server = TestSupport.StartServer(url =>
                "<RelInfos><RelInfo name=\"CL\" path=\"NYMEX\" desc=\"Crude oil\" /><RelInfo name=\"NG\" path=\"NYMEX\" desc=\"Natural gas\" /></RelInfos>"))
            {
                var read = ReadRecentRelations(server.Host, out WebServiceResult result);

                Assert.True(string.IsNullOrEmpty(result.errormsg));
                Assert.Equal(new[] { "NYMEX:CL", "NYMEX:NG" }, read.RelationList.Select(r => r.FullPath));
                Assert.Equal(new[] { "Crude oil", "Natural gas" }, read.RelationList.Select(r => r.Description));
                Assert.Equal("/rs/api/fs/ann/RecentRelations", Assert.Single(server.Requests));
            }
        }

        [Fact]
        public void RecentRelationsReadFailureGivesNoRelationsButTheError()
        {
            using (var server = TestSupport.StartServer(url => null))
            {
                var read = ReadRecentRelations(server.Host, out WebServiceResult result);

                Assert.Null(read);
                Assert.False(string.IsNullOrEmpty(result.errormsg));
            }
        }

        [Fact]
        public void ShortcutProfileIsReadWithItsFoldersAndRelations()
        {
            using (var server = TestSupport.StartServer(url =>
            {
                if (url == "/rs/api/shortcuts/users/bob/profiles/7/aliases")
                    return "<Profile name=\"Energy\" id=\"7\" isPublic=\"true\">" +
                           "<Alias name=\"Crude\" xmimtype=\"2\" xmimpath=\"NYMEX:CL\" description=\"Crude oil\" />" +
                           "<Alias name=\"Gas\" xmimtype=\"-5\" />" +
                           "</Profile>";
                if (url.StartsWith("/rs/api/schema/relations?"))
                    return "<RelInfos><RelInfo name=\"CL\" path=\"NYMEX\" description=\"Crude oil\" /></RelInfos>";
                return null;
            }))
            {
                var settings = Settings(server.Host);
                var container = Container().CreateChildContainer();
                container.RegisterInstance<IRelInfoService>(new RelInfoService(settings));
                container.RegisterInstance(System.Windows.Threading.Dispatcher.CurrentDispatcher);
                var service = new ShortcutService(container, settings);
                MIMICWPFLib.Model.Shortcuts.Profile read = null;
                WebServiceResult result = null;
                var done = new ManualResetEvent(false);
                service.readProfile("7", "bob", (profile, r) => { read = profile; result = r; done.Set(); });

                Assert.True(done.WaitOne(10000));
                Assert.True(string.IsNullOrEmpty(result.errormsg));
                Assert.Equal("Energy", read.Name);
                Assert.Equal(new[] { "Crude", "Gas" }, read.Items.Select(i => i.ShortcutName));
                Assert.True(read.Items[1].IsFolder);
                Assert.Equal("CL", read.Items[0].Relation.name);
                Assert.NotNull(read.Items[0].TreeModel);
                Assert.Contains(server.Requests, r => r.StartsWith("/rs/api/schema/relations?") && r.EndsWith("rels=NYMEX%3ACL"));
            }
        }

        #endregion
    }
}
