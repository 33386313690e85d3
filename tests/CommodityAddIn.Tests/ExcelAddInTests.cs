using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ExcelAddIn.Automation;
using ExcelAddIn.ConfigReader;
using ExcelAddIn.DataObject;
using ExcelAddIn.FormulaData;
using ExcelAddIn.RequestManagement;
using ExcelAddIn.SyncFilesFromServer;
using ExcelAddIn.UI;
using ExcelAddIn.UDFs;
using ExcelAddIn.Utils;
using ExcelDna.Integration;
using MIMICShared;
using MIMICShared.Model;
using NetOffice.ExcelApi;
using Utilities;
using Xunit;
using Detail = ExcelAddIn.FormulaData.vecResult.Types.ResultTrans.Types.CppResultXloper.Types.ResultXloper.Types.ResultArray.Types.XloperDetail;
using ResultArray = ExcelAddIn.FormulaData.vecResult.Types.ResultTrans.Types.CppResultXloper.Types.ResultXloper.Types.ResultArray;
using ResultTrans = ExcelAddIn.FormulaData.vecResult.Types.ResultTrans;
using ResultXloper = ExcelAddIn.FormulaData.vecResult.Types.ResultTrans.Types.CppResultXloper.Types.ResultXloper;
using Xloper = ExcelAddIn.FormulaData.vecResult.Types.ResultTrans.Types.CppResultXloper;

namespace CommodityAddIn.Tests
{
    /// <summary>
    /// Jobs of 002 ExcelAddIn: the worksheet functions in an in-memory workbook, with Excel's part (the calling cell,
    /// the queued macros) played by a small host and the market-data servers by a handler given to HttpUtils.
    /// </summary>
    public class ExcelAddInTests : IDisposable
    {
        private readonly Application app;
        private readonly Worksheet sheet;
        private readonly Host host;

        public ExcelAddInTests()
        {
            UnityUtils.Initialize();
            app = new Application();
            app.Workbooks.Add();
            sheet = (Worksheet)app.ActiveSheet;
            Helper.ExcelApp = app;
            AutomationController.GetInstance().XLApp = app;
            host = new Host(app);
            ExcelHostBridge.Host = host;
            Application.FormulaEvaluator = host.Evaluate;
            HttpUtils.UnRegist();
            HttpUtils.RegisGetHttpclient(() => new Servers());
            LogIn();
        }

        public void Dispose()
        {
            Application.FormulaEvaluator = null;
            ExcelHostBridge.Host = null;
            HttpUtils.UnRegist();
        }

        /// <summary>Excel's part: the cell being calculated (xlfCaller), its "[book]sheet" name, and the macros queued meanwhile.</summary>
        private class Host : IExcelHost
        {
            private readonly Application app;
            private Range caller;

            public Host(Application app)
            {
                this.app = app;
            }

            public XlCall.XlReturn Call(int xlFunction, object[] parameters, out object result)
            {
                result = null;
                if (xlFunction == XlCall.xlfCaller && caller != null)
                    result = new ExcelReference(caller.Row - 1, caller.Row - 1, caller.Column - 1, caller.Column - 1, new IntPtr(1));
                else if (xlFunction == XlCall.xlSheetNm)
                    result = "[" + app.ActiveWorkbook.Name + "]" + ((Worksheet)app.ActiveSheet).Name;
                return result == null ? XlCall.XlReturn.XlReturnFailed : XlCall.XlReturn.XlReturnSuccess;
            }

            /// <summary>A formula =NAME("text", …) calls the worksheet function of DataFunctions with its literal arguments.</summary>
            public object Evaluate(Range cell, string formula)
            {
                var call = Regex.Match(formula, @"^=(\w+)\((.*)\)$");
                var method = typeof(DataFunctions).GetMethod(call.Groups[1].Value);
                if (method == null) return ExcelError.ExcelErrorName;
                var literals = Regex.Matches(call.Groups[2].Value, "\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                var args = method.GetParameters().Select((p, i) => i < literals.Count ? literals[i]
                    : p.ParameterType == typeof(string) ? (object)"" : ExcelMissing.Value).ToArray();
                var outer = caller;
                caller = cell;
                try
                {
                    var value = method.Invoke(null, args);
                    return value is DateTime ? ((DateTime)value).ToOADate() : value;
                }
                finally
                {
                    caller = outer;
                    ExcelHostBridge.RunQueuedMacros(e => throw e);
                }
            }
        }

        /// <summary>
        /// The servers: the user settings, member lists and notices the add-in reads, and the data server, which answers
        /// each formula of a posted batch with its security's rows (a title and a column of numbers).
        /// </summary>
        private class Servers : HttpClientHandler
        {
            public static readonly List<(HttpRequestMessage Request, byte[] Body)> Posted = new List<(HttpRequestMessage, byte[])>();
            public static readonly Dictionary<string, (string Title, double[] Values)> Data = new Dictionary<string, (string, double[])>();
            public static readonly List<string> Asked = new List<string>();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var path = request.RequestUri.AbsolutePath;
                lock (Asked) Asked.Add(request.RequestUri.PathAndQuery);
                HttpContent content;
                if (path.EndsWith("/UserSetting"))
                    content = new StringContent("<root><NullValue>NA</NullValue><EnableLocalCache>0</EnableLocalCache><AutoCalculate>1</AutoCalculate></root>");
                else if (path.EndsWith("/GetMember"))
                    content = new StringContent("{\"s\":[],\"l\":[],\"bm\":[],\"ua\":[{\"id\":\"CA0001;ua\",\"n\":\"Sample Account\"}],\"md\":[]}");
                else if (path.EndsWith("/ReloadUserSetting"))
                    content = new StringContent("T0KEN");
                else if (path.EndsWith("/HomeData"))
                    content = new StringContent("<root />");
                else if (path.EndsWith("/LatestVersion"))
                    content = new StringContent("9.5.4");
                else if (path.EndsWith("/LatestHashCode"))
                    content = new StringContent("<hash>v2</hash>");
                else if (path.EndsWith("/DownloadConfigFiles"))
                    content = new ByteArrayContent(Zip("Financial.xml", "<root />"));
                else if (path.EndsWith("/Query"))
                {
                    var body = await request.Content.ReadAsByteArrayAsync();
                    lock (Posted) Posted.Add((request, body));
                    content = new ByteArrayContent(Reply(ParaVecTrans.ParseFrom(body)).ToByteArray());
                }
                else
                    return new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request };
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = content, RequestMessage = request };
            }

            private static vecResult Reply(ParaVecTrans batch)
            {
                var reply = new vecResult.Builder();
                foreach (var para in batch.VecParaList)
                {
                    var data = Data[para.ChKey];
                    reply.AddVecResults(new ResultTrans.Builder().SetStrFomula(para.StrFomula)
                        .SetBResultFirst(1).SetResultFirst(Block(0, new Detail.Builder().SetStr(data.Title).SetNum("t").Build()))
                        .SetBResult(1).SetResult(Block(1, data.Values.Select(v => new Detail.Builder().SetStr(v.ToString(System.Globalization.CultureInfo.InvariantCulture)).SetNum("n").Build()).ToArray()))
                        .Build());
                }
                return reply.Build();
            }

            private static byte[] Zip(string name, string text)
            {
                var bytes = new MemoryStream();
                using (var zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddEntry(name, text);
                    zip.Save(bytes);
                }
                return bytes.ToArray();
            }

            /// <summary>A column of cells placed at the given row of the result.</summary>
            private static Xloper Block(int row, params Detail[] cells)
            {
                var array = new ResultArray.Builder().SetRows(cells.Length).SetColumns(1);
                foreach (var cell in cells) array.AddLparray(cell);
                return new Xloper.Builder().SetMWPosRow(row).SetMWPosCol(0)
                    .SetMOp(new ResultXloper.Builder().SetLparray(array.Build()).Build()).Build();
            }
        }

        private static void LogIn()
        {
            ClientAttribution.SetValidCookie(new Dictionary<string, string> { { XMLSetting.getVariableInfo("EPI_COOKIE_NAME"), "session" } });
            ClientAttribution.Token = "T0KEN";
            UserCredentials.ExcelAPI_User = "analyst@example.com";
        }

        /// <summary>Runs the action with the add-in's data folder (LEA_HOME) in a new temporary folder.</summary>
        private static void InDataFolder(Action<string> action)
        {
            var home = TestSupport.NewTempFolder("ExcelAddInTests");
            using (TestSupport.SetEnvironment("LEA_HOME", home))
                action(Path.Combine(home, "Pelvefen", "PelvefenAddIn"));
        }

        private static (HttpRequestMessage Request, byte[] Body) WaitForPost(string security)
        {
            for (var i = 0; i < 100; i++)
            {
                lock (Servers.Posted)
                {
                    var post = Servers.Posted.FirstOrDefault(p => ParaVecTrans.ParseFrom(p.Body).VecParaList.Any(f => f.ChKey == security));
                    if (post.Body != null) return post;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("nothing posted for " + security);
        }

        [Fact]
        public void MsdateGivesTheDateOfItsAlias()
        {
            sheet.Range("A1").Formula = "=MSDATE(\"2020q3\")";
            sheet.Range("A2").Formula = "=MSDATE(\"2020-03-13+1d\")";
            sheet.Range("A3").Formula = "=MSDATE(\"2020x\")";

            Assert.Equal(new DateTime(2020, 7, 1), DateTime.FromOADate((double)sheet.Range("A1").Value2));
            Assert.Equal(new DateTime(2020, 3, 16), DateTime.FromOADate((double)sheet.Range("A2").Value2));
            Assert.Equal(UserSetting.GetNoValueDisplay(), sheet.Range("A3").Value2);
        }

        [Fact]
        public void DataFunctionWithoutLoginGivesValueError()
        {
            ClientAttribution.Token = "";

            Assert.Equal(ExcelError.ExcelErrorValue, DataFunctions.MSDP("F0000AAAAA", "OS01W", ExcelMissing.Value, "", ""));
        }

        [Fact]
        public void DataFunctionQueuesItsRequestAndThePostedBatchCarriesIt()
        {
            Servers.Data["F0000BBBBB"] = ("Fund B", new[] { 1.0 });

            sheet.Range("C3").Formula = "=MSDP(\"F0000BBBBB\",\"OS01W\",\"Curr=USD\")";
            Assert.Equal(XMLSetting.getTextInfo("LPT_PROCCESSING"), sheet.Range("C3").Value2);

            RequestTask.start();
            var post = WaitForPost("F0000BBBBB");
            var para = ParaVecTrans.ParseFrom(post.Body).VecParaList.Single(f => f.ChKey == "F0000BBBBB");

            Assert.Equal("application/octet-stream", post.Request.Content.Headers.ContentType.MediaType);
            Assert.Equal(new Uri(XMLSetting.getServer()), post.Request.RequestUri);
            Assert.Equal("OS01W", para.ChDataPoint);
            Assert.Equal(ParaVecTrans.Types.PlatformParaTrans.Types.DataTypeInfo.Data_Point, para.EnumDataTypeInfo);
            Assert.Equal("CURR", para.PMSTSParamList.Single().StrParaName);
            Assert.Equal("USD", para.PMSTSParamList.Single().StrParaContent);
            Assert.Equal("analyst@example.com", para.StrUser);
            Assert.Equal(ClientAttribution.Token, para.StrPSW);
            Assert.Equal("ENU", ParaVecTrans.ParseFrom(post.Body).StrLocale);
        }

        [Fact]
        public void ReplyIsWrittenBackIntoTheFormulaCellAndTheCellsBelow()
        {
            Servers.Data["F0000CCCCC"] = ("Monthly Return", new[] { 1.5, -2.25, 3.0 });

            sheet.Range("E2").Formula = "=MSDP(\"F0000CCCCC\",\"HP010\")";
            RequestTask.start();
            WaitForPost("F0000CCCCC");
            // Mono starts a WinForms timer only on a thread that has its message queue already.
            System.Windows.Forms.Application.DoEvents();
            using (new ShowResultFrm())     // its timer lets ShowResultTask write the results back
            {
                for (var i = 0; i < 100 && sheet.Range("E5").Value2 == null; i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    ExcelHostBridge.RunQueuedMacros(e => throw e);
                    Thread.Sleep(100);
                }
            }

            Assert.Equal("Monthly Return", sheet.Range("E2").Value2);
            Assert.Equal(new object[] { 1.5, -2.25, 3.0 }, new[] { "E3", "E4", "E5" }.Select(a => sheet.Range(a).Value2));
            Assert.Equal("=MSDP(\"F0000CCCCC\",\"HP010\")", sheet.Range("E2").Formula);
        }

        [Fact]
        public void ReplyWithAnErrorMessageGivesNoResults()
        {
            var reply = new vecResult.Builder().SetStrErrorMsg("limit").SetIErrorCode((int)ErrorCode.LimitationError);
            HtmlDialogUtils.HasErrorDialog = true;    // an error page is already open: no second one
            try
            {
                Assert.Empty(FunctionResultPack.trans2result(reply.Build().ToByteArray()));
                Assert.False(FunctionResultPack.parseAndSave(new byte[] { 0, 0, 0, 0, 0, 0, 0, 2 }));
            }
            finally
            {
                HtmlDialogUtils.HasErrorDialog = false;
            }
        }

        [Fact]
        public void FormulaIsSplitIntoItsArguments()
        {
            var spliter = new FormulaSpliter("=IXTEVIK(\"F0000AAAAA\";\"HP010\";\"2020-01-31\";\"Freq=M;Curr=USD\")");
            spliter.parseFormula();

            Assert.Equal(";", spliter.Separator);
            Assert.Equal(FormulaType.IXTEVIK, spliter.Type);
            Assert.Equal("F0000AAAAA", spliter.Security.ResultValue);
            Assert.Equal("2020-01-31", spliter.StartDate.ResultValue);
            Assert.Equal("", spliter.EndDate.ResultValue);
            Assert.Equal("USD", spliter.getFormulaParameter("CURR"));
        }

        [Fact]
        public void FormulaWithSeveralSecuritiesIsToldApart()
        {
            var several = new FormulaSpliter("=MSDP(\"F0000AAAAA,F0000BBBBB\",\"OS01W\")");
            several.parseFormula();
            var one = new FormulaSpliter("=MSDP(\"F0000AAAAA\",\"OS01W\")");
            one.parseFormula();
            var parser = new FormulaParser("=MSDP(\"F0000AAAAA,F0000BBBBB\",\"OS01W\")");
            parser.parseFormula(FormulaParserPurpose.FORM_JSON);

            Assert.True(several.IsMultipleSecDPFormula);
            Assert.False(one.IsMultipleSecDPFormula);
            Assert.True(parser.getIsMultipleSecDPFormula());
        }

        [Fact]
        public void FormulaParserReadsTheArgumentsByFunctionAndResolvesReferences()
        {
            sheet.Range("A1").Value2 = "F0000AAAAA";
            var msdp = new FormulaParser("=MSDP(A1,\"OS01W\",\"Curr=USD\")");
            msdp.parseFormula(FormulaParserPurpose.FORM_JSON);
            var series = new FormulaParser("=IXTEVIK(\"F0000AAAAA\",\"HP010\",\"2019-12-31\",\"2020-12-31\",\"Freq=M\")");
            series.parseFormula(FormulaParserPurpose.FORM_JSON);

            Assert.Equal("F0000AAAAA", msdp.Security);
            Assert.Equal("CURR=USD", msdp.Parameters);
            Assert.Equal("", msdp.Startdate);
            Assert.Equal("=MSDP(\"F0000AAAAA\",\"OS01W\",\"CURR=USD\")", msdp.getFormula());
            Assert.Contains("\"A1\"", msdp.getformulaJson());
            Assert.Equal("2019-12-31", series.Startdate);
            Assert.Equal("2020-12-31", series.Enddate);
            Assert.Equal("FREQ=M", series.Parameters);
            Assert.Equal("", series.getformulaJson());

            sheet.Range("A10").Value2 = "OS01W";
            var nearby = new FormulaParser("=MSDP(A1,A10)");
            nearby.parseFormula(FormulaParserPurpose.FORM_JSON);
            Assert.Equal("=MSDP(\"F0000AAAAA\",\"OS01W\")", nearby.getFormula());
        }

        [Fact]
        public void DateRangeOfAFormulaIsResolved()
        {
            var quarter = new DateTimeHandler("2020q2", "", "");
            var offsets = new DateTimeHandler("-1m", "2020-06-15", "");
            var reversed = new DateTimeHandler("2020-06-30", "2020-01-31", "");
            var future = new DateTimeHandler("2020-01-31", DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"), "");

            Assert.True(quarter.parseDate(false));
            Assert.Equal("2020-04-01", quarter.getStartDate());
            Assert.Equal("2020-06-30", quarter.getEndDate());
            Assert.True(offsets.parseDate(false));
            Assert.Equal("2020-05-01", offsets.getStartDate());
            Assert.False(reversed.parseDate(false));
            Assert.Equal(XMLSetting.getTextInfo("LPT_TIME_END_AFTER_START"), reversed.ErrorMessage);
            Assert.False(future.parseDate(false));
            Assert.Equal(XMLSetting.getTextInfo("LPT_TIME_FUTURE_START_END"), future.ErrorMessage);

            var quarters = new DateTimeHandler("2020q1", "2020q2", "");
            var week = new DateTimeHandler("2020w3", "", "");
            Assert.True(quarters.parseDate(false));
            Assert.Equal("2020-06-30", quarters.getEndDate());
            Assert.True(week.parseDate(false));
            Assert.Equal("2020-01-12", week.getStartDate());
            Assert.Equal("2020-01-18", week.getEndDate());
            Assert.Equal(2, McDateUtil.PeriodCount(new DateTime(2020, 3, 31), new DateTime(2020, 4, 1), MsFrequency.Quarterly));

            var typed = new ExcelAddIn.UI.Investments.Models.DateRange("StartDate", "EndDate", null);
            typed.EndDate = new DateTime(2020, 5, 15);
            typed.SelectedStartDateOption = "3 years ago";
            var quarterEnd = new ExcelAddIn.UI.Investments.Models.DateRange("StartDate", "EndDate", null);
            quarterEnd.OnFrequencyChange(IXTEVIKFreq.QEnd);
            typed.OnFrequencyChange(IXTEVIKFreq.QEnd);      // the start preset stays, the end moves
            Assert.Equal(quarterEnd.EndDate, typed.EndDate);
            Assert.Equal(quarterEnd.StartDate, typed.StartDate);
        }

        [Fact]
        public void CacheIsUsedUnlessTheRibbonRefreshesTheCell()
        {
            UserSetting.SetEnableLocalCache(true);
            UserSetting.SetUseCacheOnRefreshCell(false);
            UserSetting.SetUseCacheOnRefreshSheet(true);
            sheet.Range("B2").Select();
            var book = app.ActiveWorkbook.Name.ToUpper();
            var selected = new Position { WorkBook = book, Sheet = sheet.Name, Row = 1, Column = 1 };
            var other = new Position { WorkBook = book, Sheet = sheet.Name, Row = 5, Column = 1 };
            try
            {
                Assert.True(RequestCacheController.needToGetFromCache(selected));
                RequestCacheController.BeforeRibbonCall(RefreshMode.RefreshCell);
                Assert.False(RequestCacheController.needToGetFromCache(selected));
                Assert.True(RequestCacheController.needToGetFromCache(other));
                RequestCacheController.BeforeRibbonCall(RefreshMode.RefreshSheet);
                Assert.True(RequestCacheController.needToGetFromCache(other));
                UserSetting.SetEnableLocalCache(false);
                Assert.False(RequestCacheController.needToGetFromCache(other));
            }
            finally
            {
                RequestCacheController.AfterRibbonCall();
            }
        }

        [Fact]
        public void UserSettingsAreReadFromTheServerAndSentBack()
        {
            UserSetting.Clear();

            Assert.False(UserSetting.GetEnableLocalCache());
            Assert.Equal(XMLSetting.getTextInfo("LPT_N_A"), UserSetting.GetNoValueDisplay());
            Assert.Equal("Sample Account", UserSetting.GetAccountName("CA0001;ua"));
            UserSetting.SetNoValueDisplay("Dash");
            UserSetting.SetEnableLocalCache(true);
            Assert.True(UserSetting.SetUserSetting());
            Assert.Contains(Servers.Asked, q => q.Contains("/UserSetting?") && q.Contains("nullValue=Dash") && q.Contains("LocalCache=1"));
            UserSetting.SetNoValueDisplay("NA");
            UserSetting.SetEnableLocalCache(false);
        }

        [Fact]
        public void KeyIndicatorButtonGivesItsFormula()
        {
            Assert.StartsWith("=IXTEVIK(\"Japan\",\"Daily_Return_Index\",", KeyIndicators.GetFormula("ki_Japan"));
            Assert.Null(KeyIndicators.GetFormula("btnUnknown"));
        }

        [Fact]
        public void LatestVersionIsAskedFromTheExcelServer()
        {
            Assert.Equal("9.5.4", VelteroConfig.GetInstance().GetLatestVersionsInfo());
            Assert.Equal(VelteroConfig.GetInstance().ExcelServer + "/LatestVersion", VelteroConfig.GetInstance().LatestVerionsUrl);
        }

        [Fact]
        public void ConfigFilesAreDownloadedAndUnzippedOnlyWhenTheirHashChanges()
        {
            InDataFolder(data =>
            {
                ServerConfigrationFiles.DownloadConfigFileFromServer();
                ServerConfigrationFiles.DownloadConfigFileFromServer();

                Assert.True(File.Exists(Path.Combine(data, "AddInFiles", "Financial.xml")));
                Assert.True(Directory.Exists(Path.Combine(data, "Hash", "v2")));
                Assert.Single(Servers.Asked, q => q.EndsWith("/DownloadConfigFiles"));
            });
            InDataFolder(data =>
            {
                var inTheWay = Path.Combine(data, "AddInFiles", "Financial.xml");
                Directory.CreateDirectory(Path.Combine(inTheWay, "Financial.xml"));
                ServerConfigrationFiles.DownloadConfigFileFromServer();     // folders in the way: the copy fails
                Directory.Delete(inTheWay, true);
                ServerConfigrationFiles.DownloadConfigFileFromServer();

                Assert.True(File.Exists(Path.Combine(data, "AddInFiles", "Financial.xml")));
            });
        }

        [Fact]
        public void RangesAreRememberedWithTheWorkbookWhileTheirFormulaStays()
        {
            InDataFolder(data =>
            {
                var book = app.ActiveWorkbook.Name;
                SaveRangeInfo.loadRangeInfoOnOpenWorkbook(book);    // a new workbook: nothing remembered yet
                sheet.Range("G1").Formula = "=KEPT(1)";
                sheet.Range("H1").Formula = "=MOVED(1)";
                ExcelRangeInfoPack.addRangeInfo(new ExcelRangeInfo { Sheet = sheet.Name, Column = 6, RowLength = 3, ColumnLength = 1, FormulaKey = SecurityUtils.encodeSHA512("=KEPT(1)", true) }, "g1", book.ToUpper());
                ExcelRangeInfoPack.addRangeInfo(new ExcelRangeInfo { Sheet = sheet.Name, Column = 7, RowLength = 3, ColumnLength = 1, FormulaKey = SecurityUtils.encodeSHA512("=MOVED(1)", true) }, "h1", book.ToUpper());

                SaveRangeInfo.saveRangeInfoOnSaveWorkbook(book);
                sheet.Range("H1").Formula = "=OTHER(1)";
                SaveRangeInfo.loadRangeInfoOnOpenWorkbook(book);

                Assert.Single(Directory.GetFiles(Path.Combine(data, "RangeInfo"), "*.bin"));
                Assert.Equal(3, ExcelRangeInfoPack.getRangeInfo("g1", book).RowLength);
                Assert.Null(ExcelRangeInfoPack.getRangeInfo("h1", book));
            });
        }

        [Fact]
        public void DaysPerYearMustBeAPlainNumber()
        {
            Assert.True(RegexUtils.isNumericWithDot("365.25"));
            Assert.True(RegexUtils.isNumericWithDot("0.5"));
            Assert.False(RegexUtils.isNumericWithDot("365days"));
            Assert.False(RegexUtils.isNumericWithDot("3e2"));
        }

        [Fact]
        public void EverySeriesHeaderCellIsMergedAlongAOneRowOrOneColumnRange()
        {
            foreach (var byRow in new[] { true, false })
            {
                var header = byRow ? new RangeResult(1, 2) : new RangeResult(2, 1);
                header.setResultElement(0, 0, new ResultContent("Close", ExcelType.TEXT_TYPE, 0));
                header.setResultElement(byRow ? 0 : 1, byRow ? 1 : 0, new ResultContent("Volume", ExcelType.TEXT_TYPE, 0));
                var series = new FunctionResult(false) { Guid = "g", TopLeftResult = new RangeResult(1, 1), TopRightResult = header };
                var failed = new FunctionResult("#N/A", false);    // a neighbour with only an error
                var range = new RangeFormulas("CL", "Close", "", "", "", DataTypeInfo.Time_Period, true);
                range.setFormulas(new List<Formula> { new Formula() });
                var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                typeof(RangeFormulas).GetField("rowMax", flags).SetValue(range, byRow ? 1 : 2);
                typeof(RangeFormulas).GetField("colMax", flags).SetValue(range, byRow ? 2 : 1);
                typeof(RangeFormulas).GetField("results", flags).SetValue(range, byRow ? new[,] { { series, failed } } : new[,] { { series }, { failed } });
                typeof(RangeFormulas).GetMethod("MeregeIXTEVIKResultsInRange", flags).Invoke(range, null);

                var merged = TestSupport.Field<FunctionResult>(range, "mergedResult").TopRightResult.getDiaplayContent();
                Assert.Equal(new[] { "Close", "Volume" }, merged.Cast<string>());
            }
        }

        [Fact]
        public void HoldingsOfARangeWithABlankCellAreLabelledWithTheirOwnSecurities()
        {
            foreach (var byRow in new[] { true, false })
            {
                FunctionResult Holdings()
                {
                    var main = new RangeResult(1, 1);
                    main.setResultElement(0, 0, new ResultContent("100", ExcelType.TEXT_TYPE, 0));
                    return new FunctionResult(false) { Guid = "g", MainResult = main };
                }
                var blank = new FunctionResult("", false);
                var range = new RangeFormulas("A", "Holdings", "", "", "", DataTypeInfo.Holding_Info, false);
                // The securities A, a blank cell and C: the blank cell builds no formula.
                range.setFormulas(new List<Formula> { new Formula() { Security = "A" },
                    byRow ? new Formula() { Security = "C", ColumnOffset = 2 } : new Formula() { Security = "C", RowOffset = 2 } });
                var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                typeof(RangeFormulas).GetField("rowMax", flags).SetValue(range, byRow ? 1 : 3);
                typeof(RangeFormulas).GetField("colMax", flags).SetValue(range, byRow ? 3 : 1);
                typeof(RangeFormulas).GetField("results", flags).SetValue(range, byRow ? new[,] { { Holdings(), blank, Holdings() } } : new[,] { { Holdings() }, { blank }, { Holdings() } });
                typeof(RangeFormulas).GetMethod("MeregeMSHoldingResultsInRange", flags).Invoke(range, null);

                var merged = TestSupport.Field<FunctionResult>(range, "mergedResult").MainResult.getDiaplayContent();
                Assert.Equal(new[] { "A", "C" }, merged.Cast<string>());
            }
        }
    }
}
