using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ExcelDna.Integration;
using Microsoft.Practices.Composite.Events;
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.Services;
using MIMICShared.ViewModel;
using MIMICXLUIFunc.Infrastructure;
using MIMICXLUIFunc.Models;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using Unity;
using Utilities;
using Xunit;
using Application = NetOffice.ExcelApi.Application;

namespace CommodityAddIn.Tests
{
    public class MIMICXLUIFuncTests
    {
        private const string QueryReply =
            "<DataRequestResponse><status>100</status><statusMsg>OK</statusMsg><reports><report><title>Report</title><reportBlocks><reportBlock>" +
            "<numRows>2</numRows><numCols>1</numCols><numAttributes>1</numAttributes>" +
            "<values><double>41.5</double><double>42.25</double></values>" +
            "<rowDates><dateTime>2021-01-04T00:00:00</dateTime><dateTime>2021-01-05T00:00:00</dateTime></rowDates>" +
            "<attributeHeadings><string>Close of CL</string></attributeHeadings>" +
            "</reportBlock></reportBlocks></report></reports></DataRequestResponse>";

        private static IUnityContainer Container(string host)
        {
            UnityUtils.Initialize();
            var container = new UnityContainer();
            container.RegisterInstance(new ServiceSetting(TestSupport.AddServer(new ServerSettingViewModel(), host)));
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            return container;
        }

        private static DataRequest ParsedRequest(IUnityContainer container, Application app, Range cell)
        {
            var request = new DataRequest(container, app, new ExcelFormulaCell(cell))
            {
                Workbook = app.ActiveWorkbook,
                Worksheets = app.ActiveWorkbook.Worksheets
            };
            var builder = new ReportBuilder(container, app, request, 0, false, null);
            builder.ParseParameters();
            return request;
        }

        /// <summary>
        /// Plots as the refresh does: on the host's macro queue, which the test runs as Excel would.
        /// </summary>
        private static void Plot(DataRequest request, DataRequestResponse response)
        {
            var plot = Task.Run(() => ReportBuilder.Plot(request, response));
            while (!plot.Wait(20))
            {
                ExcelHostBridge.RunQueuedMacros(e => throw e);
            }
        }

        [Fact]
        public void RefreshFindsTheQueryFormulasOfASheetAndParsesThemIntoRequests()
        {
            var app = new Application();
            var sheet = (Worksheet)app.Workbooks.Add().ActiveSheet;
            sheet.Range("B2").Formula = "=LIMQR(\"SHOW 1: Close of CL\")";
            sheet.Range("D4").Formula = "=SUM(1,2)";
            sheet.Range("B9").Formula = "=LIMQR(\"SHOW 1: Settle of NG\")";
            var container = Container("http://127.0.0.1:1");

            Range cells = Helper.GetFormulaCells(sheet.GetUsedRange());
            Range first = cells.Find(AddinConstants.LIMQRFindPattern, null, null, null, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, null, null, null);
            var queries = new List<string>();
            Range current = null;
            do
            {
                current = cells.FindNext(current ?? first);
                queries.Add(ParsedRequest(container, app, current).BuildQueryString());
            }
            while (current.GetAddress() != first.GetAddress());

            Assert.Equal(2, queries.Count);
            Assert.Contains(queries, q => q.StartsWith("<DataRequest><Query><Text>") && q.Contains("SHOW 1: Settle of NG"));
            Assert.Contains(queries, q => q.Contains("SHOW 1: Close of CL") && q.EndsWith("</Text></Query></DataRequest>"));
        }

        [Fact]
        public void QueryReplyIsPlottedVerticallyAndHorizontally()
        {
            var posted = new List<string>();
            using (var server = TestSupport.StartServer((url, body) =>
            {
                lock (posted) posted.Add(url + " " + body);
                return url == "/rs/api/query" ? QueryReply : "<service-error message=\"Not found\"/>";
            }))
            {
                var app = new Application();
                var sheet = (Worksheet)app.Workbooks.Add().ActiveSheet;
                sheet.Range("B2").Formula = "=LIMQR(\"SHOW 1: Close of CL\")";
                sheet.Range("B20").Formula = "=LIMQR(\"SHOW 1: Close of CL\",\"plot=horizontal\")";
                var container = Container(server.Host);

                foreach (var address in new[] { "B2", "B20" })
                {
                    var request = ParsedRequest(container, app, sheet.Range(address));
                    DataRequestResponse response = null;
                    var done = new ManualResetEvent(false);
                    new DataQueryJob(container, request.BuildQueryString(), r => { response = r; done.Set(); }, request);
                    Assert.True(done.WaitOne(10000));
                    Assert.Equal(Status.OK, response.status);
                    Plot(request, response);
                }

                Assert.All(posted, p => Assert.StartsWith("/rs/api/query <DataRequest><Query><Text>", p));
                double day1 = new DateTime(2021, 1, 4).ToOADate();
                Assert.Equal("Close of CL", sheet.Range("C3").Value2);
                Assert.Equal(day1, sheet.Range("B4").Value2);
                Assert.Equal(41.5, sheet.Range("C4").Value2);
                Assert.Equal(42.25, sheet.Range("C5").Value2);
                Assert.Equal("Close of CL", sheet.Range("C21").Value2);
                Assert.Equal(day1, sheet.Range("D20").Value2);
                Assert.Equal(41.5, sheet.Range("D21").Value2);
                Assert.Equal(42.25, sheet.Range("E21").Value2);
            }
        }

        [Fact]
        public void AFailedQueryGivesTheServersMessage()
        {
            using (var server = TestSupport.StartServer(url => "<service-error message=\"Unknown relation XX\" status=\"404\"/>"))
            {
                DataRequestResponse response = null;
                var done = new ManualResetEvent(false);
                new DataQueryJob(Container(server.Host), "<DataRequest/>", r => { response = r; done.Set(); }, null);
                Assert.True(done.WaitOne(10000));
                Assert.Equal(Status.FAILED, response.status);
                Assert.Equal("Unknown relation XX", response.statusMsg);
            }
        }
    }
}
