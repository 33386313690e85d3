using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EvdaNex.RTD;
using NetOffice.ExcelApi;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class;
using SelraVik.Services;
using SelraVik.Services.Formula;
using SelraVik.Upload;
using SelraVik.Upload.Models;
using SelraVik.Upload.ViewModels;
using Unity;
using Utilities;
using Xunit;
using Application = NetOffice.ExcelApi.Application;

namespace CommodityAddIn.Tests
{
    /// <summary>
    /// Jobs of 009 SelraVik: letter formulas, the time-series request, writing time series and
    /// curves into the workbook, favourites.
    /// </summary>
    public class SelraVikTests
    {
        [Fact]
        public void SavedCurveFavouriteFeedsAreReadAsCurveFeedsAndKeptWhenOneIsAdded()
        {
            string home = TestSupport.NewTempFolder("SelraVikTests");
            using (TestSupport.SetEnvironment("LEA_HOME", home))
            {
                var curveFeeds = SelraVik.MPCurve.Class.Favorite.FavoriteCurveFeed.GetInstance();
                // Saved in an earlier session: one starred curve feed.
                string saved = "{\"version\":\"9.5.3\",\"feeds\":{\"Favorite Feeds\":[{\"Name\":\"CURVE1\",\"DataSource\":\"Favorite Feeds\"}]}}"
                    + AddinConstants.FileConnector + "[]";
                File.WriteAllBytes(curveFeeds.GetPath(), SelraVik.Utils.SecurityUtils.Encrypt(saved));

                // The curve panel's data source list looks for them as it opens.
                Assert.True(new SelraVik.ViewModels.DataSourceOption("Source").HasFavoriteFeeds());
                Assert.True(curveFeeds.ContainsFeed("CURVE1", false));

                curveFeeds.AddFeed(new Feed { DataSource = "Favorite Feeds", Name = "CURVE2", GroupIDs = new HashSet<string>() }, false);
                curveFeeds.LoadFeeds(false, false);
                Assert.Equal("CURVE1|CURVE2", string.Join("|", curveFeeds.GetAllFavoriteFeed(false).Select(f => f.Name)));
            }
        }

        public SelraVikTests()
        {
            UnityUtils.Initialize();
            var container = UnityUtils.UnityContainer;
            var generator = FormulaManager.RegisterFormulaType(container);
            var componentGenerator = new TimeSeriesUrlComponentGenerator(generator);
            container.RegisterInstance<ITimeSeriesUrlComponentGenerator>(componentGenerator);
            container.RegisterInstance<ITimeSeriesUrlGenerator>(new TimeSeriesUrlGenerator(componentGenerator));
        }

        private static IFormulaManager Formulas => UnityUtils.UnityContainer.Resolve<IFormulaManager>();

        /// <summary>Basket rows A and B of a feed, as the formula letters refer to them.</summary>
        private static List<PreviewItem> Basket(params string[] letters)
        {
            return letters.Select(l => (PreviewItem)new BasketControlRow
            {
                BasketRowFunctionLetter = l,
                FeedName = "FEED",
                BasketRowSymbolFunctionData = "SYM" + l,
                SelectedColumnText = "Close"
            }).ToList();
        }

        private static string Validate(string formula, string letter = "C")
        {
            var rows = Basket("A", "B");
            var tokens = Formulas.ProcessFormula(formula, rows);
            return Formulas.ValidateFormula(tokens, formula, letter, rows.Select(r => r.BasketRowFunctionLetter).ToList());
        }

        [Fact]
        public void FormulaTokenizerSplitsLettersNumbersAndOperators()
        {
            var tokenizer = UnityUtils.UnityContainer.Resolve<IFormulaTokenizer>();

            var tokens = tokenizer.TokenizeFormula("A1+2.5*(B_C-\"x y\")");

            Assert.Equal(new[] { "A1", "+", "2.5", "*", "(", "B_C", "-", "\"XY\"", ")" }, tokens.Select(t => t.FormulaTokenString));
            Assert.Equal("Letter Plus Number Times LeftParen Letter Minus Text RightParen",
                string.Join(" ", tokens.Select(t => t.TokenType)));
        }

        [Fact]
        public void FormulaValidatorAcceptsAGoodFormulaAndNamesTheFaultOfBadOnes()
        {
            Assert.Equal("", Validate("(A+B)*2"));
            // The letter tokens are linked to the basket rows they name.
            var tokens = Formulas.ProcessFormula("A-B", Basket("A", "B"));
            Assert.Equal("FEED|SYMA|Close", tokens[0].BasketControlRow.FeedName + "|" + tokens[0].BasketControlRow.BasketRowSymbolFunctionData + "|" + tokens[0].BasketControlRow.SelectedColumnText);

            Assert.Equal("The formula string cannot be empty.", Validate(" "));
            Assert.Equal("The formula cannot end with the specified character.", Validate("A+"));
            Assert.Equal("The formula cannot begin with the specified character.", Validate("*A"));
            Assert.Equal("Succeeding characters in the formula are not valid.", Validate("A+*B"));
            Assert.Equal("The formula references a letter that does not exist in the basket.", Validate("A+Z"));
            Assert.Equal("The formula cannot reference itself.", Validate("A+B", "A"));
            Assert.Equal("An invalid character is specified in the formula.", Validate("A$B"));
            Assert.Equal("The formula has imbalanced parentheses.", Validate("(A+B"));

            // A row letter read in lower case is still linked to and seen as the formula's own row.
            var lower = Formulas.ProcessFormula("a-B", Basket("a", "B"));
            Assert.Equal("a-B", Formulas.GetRowSymbolFunctionData(lower));
            Assert.Equal("The formula cannot reference itself.", Formulas.ValidateFormula(lower, "a-B", "a", new[] { "a", "B" }));

            // A trailing blank does not hide an operator at the end.
            tokens = Formulas.ProcessFormula("A+", Basket("A"));
            tokens.Add(new FormulaTokenSymbolized { FormulaToken = new SelraVik.FormulaToken { TokenType = FormulaTokenType.Whitespace, FormulaTokenString = " " } });
            Assert.Equal("The formula cannot end with the specified character.", Formulas.ValidateFormula(tokens, "A+ ", "C", new[] { "A" }));
        }

        private static Range FormulaCell(Application app, string formula)
        {
            var cell = TestSupport.FormulaCell(app, formula);
            cell.Select();
            return cell;
        }

        private static MpTimeSeries ParseTimeSeries(Application app, string formula)
        {
            var cell = FormulaCell(app, formula);
            var ts = ExcelService.ParseMpParameters(cell, app.ActiveWorkbook, app.ActiveWorkbook.Worksheets);
            ExcelDataService.SetQueryString(ts);
            return ts;
        }

        [Fact]
        public void TimeSeriesBecomesAServerSideScript()
        {
            var app = new Application();
            var ts = ParseTimeSeries(app, "=MORNGETTIMESERIES(\"FEED1\",\"Root=CL\",\"2024-01-01\",\"2024-01-31\",\"Close\")");

            var script = UnityUtils.UnityContainer.Resolve<ITimeSeriesUrlComponentGenerator>().GenerateFormulaRequestBody(ts, false, false);

            Assert.Contains("time_series_tz", script);
            Assert.Contains("as.csv", script);
        }

        [Fact]
        public void TimeSeriesCellRefreshQueriesTheFeedAndWritesTheSeriesBesideIt()
        {
            var csv = "Date,Close\n2024-01-02,10.5\n2024-01-03,11.25\n";
            // Four symbols' requests with the default two connections per host, as before the RTD server raises it.
            int connectionLimit = System.Net.ServicePointManager.DefaultConnectionLimit;
            System.Net.ServicePointManager.DefaultConnectionLimit = 2;
            using (new TestSupport.Undo(() => System.Net.ServicePointManager.DefaultConnectionLimit = connectionLimit))
            using (var server = FakeMarketData(new Dictionary<string, string> { { "/ts?", csv }, { "/md?", "[]" } }))
            using (AsMarketDataService(server))
            {
                var app = new Application();
                ExcelServiceBase.ExcelApp = app;
                var cell = FormulaCell(app, "=MORNGETTIMESERIES(\"FEED1,FEED2,FEED3,FEED4\",\"Root=CL,Root=NG,Root=HO,Root=RB\",\"2024-01-01\",\"2024-01-03\",\"Close,Close,Close,Close\",\"DecimalPrecision=2\")");

                var ts = RunRefresh(() => ExcelService.Refresh(cell, app.ActiveWorkbook, app.ActiveWorkbook.Worksheets));

                Assert.Equal("", ts.ErrorMsg ?? "");
                Assert.Equal(4, server.Calls.Count(r => r.Contains("/ts?")));
                string request = server.Calls.Single(r => r.Contains("/feeds/FEED1/ts?"));
                Assert.StartsWith("POST ", request);
                Assert.Contains("&fromDateTime=2024-01-01&toDateTime=2024-01-03T23:59:59&cols=Close", request);
                Assert.EndsWith(" Root=CL", request);
                var sheet = (Worksheet)app.ActiveWorkbook.ActiveSheet;
                var values = Enumerable.Range(1, 12).SelectMany(r => Enumerable.Range(1, 4).Select(c => sheet.Cells[r, c].Value2)).ToList();
                Assert.Contains((object)10.5, values);
                Assert.Contains((object)11.25, values);
                Assert.StartsWith("=MORNGETTIMESERIES(", (string)sheet.Range("B2").Formula);
            }
        }

        [Fact]
        public void UploadSendsTheZippedRangeAndFollowsTheJobUntilItFinishes()
        {
            var log = "[{\"type\":\"WARNING\",\"message\":\"row 3 skipped\",\"timestamp\":\"2024-02-01T10:00:00Z\"},"
                + "{\"type\":\"INFO\",\"message\":\"FINISHED STATUS with warnings\",\"timestamp\":\"2024-02-01T10:00:05Z\"}]";
            var replies = new Dictionary<string, string>
            {
                { "/FEED2/upload?", "{}" },
                { "/upload?", "{\"jobId\":\"JOB-7\",\"feedList\":[\"FEED1\"]}" },
                { "/logs?jobid=JOB-7", log }
            };
            using (var server = FakeMarketData(replies))
            using (AsMarketDataService(server))
            {
                var values = new object[,] { { "Date", "Root", "Close" }, { new DateTime(2024, 1, 2), "CL", 10.5 } };
                string zip = MarketPlaceUploadViewModel.WriteZip("FEED1", MarketPlaceUploadViewModel.BuildCsv(values));
                using (var archive = Ionic.Zip.ZipFile.Read(zip))
                using (var csv = new MemoryStream())
                {
                    archive.Entries.Single().Extract(csv);
                    Assert.Equal("Date,Root,Close\n2024-01-02,CL,10.5\n", Encoding.UTF8.GetString(csv.ToArray()));
                }

                // Two BatchUpload cells calculated together: each posts its upload at once.
                MarketPlaceUploadViewModel.Upload("Exchange", "FEED1", values, true, false, "user@example.com", "secret", true);
                MarketPlaceUploadViewModel.Upload("Exchange", "FEED2", values, true, false, "user@example.com", "secret", true);

                Assert.Contains(server.Calls, r => r.StartsWith("POST /feeds/FEED1/upload?dataSource=Exchange&goldenCopy=true&partialUpload=false "));
                Assert.Contains(server.Calls, r => r.StartsWith("POST /feeds/FEED2/upload?"));
                var job = UploadStatusViewModel.GetInstance().UploadResult.Single(r => r.JobID == "JOB-7");
                Assert.Equal(UploadResultInfo.JOB_STATUS_PROCESSING, job.JobStatus);

                new UploadStatusChecker(job, "user@example.com", "secret").QuerySynchronously();

                job = UploadStatusViewModel.GetInstance().UploadResult.Single(r => r.JobID == "JOB-7");
                Assert.Equal(UploadResultInfo.JOB_STATUS_WARNING, job.JobStatus);
                Assert.Equal("row 3 skipped", job.ErrorDetails.Single().ErrorMessage);
                Assert.Equal(0, UploadStatusViewModel.GetInstance().GetProcessingResultCount());
            }
        }

        [Fact]
        public void FavouriteSymbolsAreSavedEncryptedAndReadBack()
        {
            string home = TestSupport.NewTempFolder("SelraVikTests");
            using (TestSupport.SetEnvironment("LEA_HOME", home))
            {
                var favourites = FavoriteSymbolData.GetInstance();
                var symbol = new FavoriteSymbol(new SymbolListControlRow("FEED1", "Root=CL,Month=F", "Crude"));
                favourites.AddSymbol(symbol);

                string path = favourites.SaveSymbols();
                Assert.StartsWith(home, path);
                Assert.DoesNotContain("Crude", File.ReadAllText(path));

                favourites.DeleteSymbol(symbol);
                Assert.False(favourites.ContainsSymbol(symbol));
                favourites.LoadSymbols();
                Assert.True(favourites.ContainsSymbol(symbol));
                Assert.Equal("Crude", favourites.SearchKey("crude").Single().SymbolListRowDescription);
            }
        }

        /// <summary>
        /// The market-data service on this machine for one test: every request is answered by the first
        /// reply whose path fragment the URL contains ("{}" otherwise).
        /// </summary>
        private static TestSupport.Server FakeMarketData(Dictionary<string, string> replies)
        {
            return TestSupport.StartServer((url, body) => replies.Where(r => url.Contains(r.Key)).Select(r => r.Value).FirstOrDefault() ?? "{}");
        }

        /// <summary>Points the add-in at this service and logs in until disposed.</summary>
        private static IDisposable AsMarketDataService(TestSupport.Server server)
        {
            string host = RTDHelper.LDS_HOST, user = RTDHelper.RTDUserName, password = RTDHelper.RTDPassword;
            RTDHelper.LDS_HOST = server.Host + "/";
            RTDHelper.RTDUserName = "user@example.com";
            RTDHelper.RTDPassword = "secret";
            return new TestSupport.Undo(() =>
            {
                RTDHelper.LDS_HOST = host;
                RTDHelper.RTDUserName = user;
                RTDHelper.RTDPassword = password;
            });
        }

        /// <summary>
        /// Runs a cell refresh as Excel would: off the macro context, with the host running the
        /// queued sheet writes meanwhile.
        /// </summary>
        private static T RunRefresh<T>(Func<T> refresh)
        {
            var task = System.Threading.Tasks.Task.Run(refresh);
            var deadline = DateTime.Now.AddMinutes(1);
            while (!task.Wait(20))
            {
                ExcelDna.Integration.ExcelHostBridge.RunQueuedMacros(e => { throw e; });
                Assert.True(DateTime.Now < deadline, "the refresh did not finish");
            }
            return task.Result;
        }

        [Fact]
        public void CurveCellRefreshRunsTheCurveScriptAndWritesTheCurveBesideIt()
        {
            // The script's CSV: per contract, the value and insert time of the single curve date.
            var csv = "2024-03-01,70.5,2024-02-01T18:00:00\n2024-04-01,71.25,2024-02-01T18:00:00\n";
            using (var server = FakeMarketData(new Dictionary<string, string> { { "formulas/run/js", csv } }))
            using (AsMarketDataService(server))
            {
                var app = new Application();
                ExcelServiceBase.ExcelApp = app;
                var cell = FormulaCell(app, "=MORNGETCURVE(\"FEED1\",\"CL\",\"2024-02-01\",\"2024-02-01\",\"Settle\",\"DecimalPrecision=2\")");

                var curve = RunRefresh(() => ExcelServiceCurve.RefreshCurve(cell, app.ActiveWorkbook, app.ActiveWorkbook.Worksheets));

                var sheet = (Worksheet)app.ActiveWorkbook.ActiveSheet;
                Assert.Equal("", curve.result.ErrorMsg ?? "");
                // Below the feed/root/column block: the curve date heads the value column, one row
                // per contract.
                Assert.Equal("Contract", sheet.Cells[5, 2].Value2);
                Assert.Equal(new DateTime(2024, 2, 1).ToOADate(), Convert.ToDouble(sheet.Cells[5, 3].Value2));
                Assert.Equal(new DateTime(2024, 3, 1).ToOADate(), Convert.ToDouble(sheet.Cells[6, 2].Value2));
                Assert.Equal(70.5, sheet.Cells[6, 3].Value2);
                Assert.Equal(new DateTime(2024, 4, 1).ToOADate(), Convert.ToDouble(sheet.Cells[7, 2].Value2));
                Assert.Equal(71.25, sheet.Cells[7, 3].Value2);
                string script = server.Calls.Single(r => r.StartsWith("POST /formulas/run/js"));
                Assert.Contains("forward_curve(feedA,rootA,columnA,dateOfCurveA,StepType)", script);
                Assert.Contains("var rootA = [\"CL\"];", script);
            }
        }

        [Fact]
        public void GrossSymbolWithAnEntryWithoutKeyKeepsTheOtherPairs()
        {
            var keyValues = ExcelDataServiceBase.GetKeyValuesForGrossSymbols("Root=CL,,Month=F");

            Assert.Equal("Root=CL|Month=F", string.Join("|", keyValues.Select(kv => kv.Key + "=" + kv.Value)));
        }

        [Fact]
        public void SerialDateTextIsReadAlikeInEveryCulture()
        {
            // The add-in's culture settings are taken first, as at start; then a culture writing
            // numbers with a decimal comma and a dot between thousands.
            Assert.NotNull(AddinConstants.CURRENT_CULTURE_FORMATPROVIDER);
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var commaCulture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.GetCultureInfo("en-US").Clone();
            commaCulture.NumberFormat.NumberDecimalSeparator = ",";
            commaCulture.NumberFormat.NumberGroupSeparator = ".";
            System.Globalization.CultureInfo.CurrentCulture = commaCulture;
            using (new TestSupport.Undo(() => System.Globalization.CultureInfo.CurrentCulture = culture))
            {
                var ts = new MpTimeSeries(true) { SelectedTimeZone = "UTC", SeparateDateTime = true };
                object[,] data = { { "Date" }, { "45000.5" } };
                object[,] formats = new object[2, 1];

                DateFormattingService.AdjustDateFormat(ts, ref data, ref formats);

                Assert.Equal(new DateTime(2023, 3, 15), data[1, 0]);
            }
        }

        [Fact]
        public void FormulaBecomesServerSideJavaScript()
        {
            var rows = Basket("A", "B");
            var tokens = Formulas.ProcessFormula("(A+B)*2", rows);
            var generator = UnityUtils.UnityContainer.Resolve<IFormulaRequestGenerator>();

            string js = generator.GenerateFormulaEquation("C", tokens);

            Assert.Contains("cell_product(cell_sum(A,B),2)", js.Replace(" ", ""));
            Assert.StartsWith("fxC", js.Trim());
        }

        [Fact]
        public void ScriptCallInsideAScriptCallArgumentStaysOneArgument()
        {
            var tokens = Formulas.ProcessFormula("AVG(MAX(A,B),B)", Basket("A", "B"));
            // Typed as the tokenizer types the configured script names.
            foreach (var token in tokens.Where(t => t.FormulaToken.FormulaTokenString.Length > 1))
                token.FormulaToken.TokenType = FormulaTokenType.JSFormula;

            var layer = UnityUtils.UnityContainer.Resolve<IFormulaLayerCalculator>().CalculateFormulaLayers(tokens);

            // AVG with its two arguments; the first argument holds the whole MAX call with its own two.
            var avg = layer.FormulaEquationComponents.Single().ParentheticalComponents.FormulaEquationComponents;
            Assert.Equal(3, avg.Count);
            var max = avg[1].ParentheticalComponents.FormulaEquationComponents.Single().ParentheticalComponents.FormulaEquationComponents;
            Assert.Equal("MAX A B", string.Join(" ", max.Select(c => (c.SymbolizedToken ?? c.ParentheticalComponents.FormulaEquationComponents.Single().SymbolizedToken).FormulaToken.FormulaTokenString)));
            Assert.Equal("B", avg[2].ParentheticalComponents.FormulaEquationComponents.Single().SymbolizedToken.FormulaToken.FormulaTokenString);
        }

        [Fact]
        public void WeeklyFillStepIsSevenDaysPerUnit()
        {
            var generator = UnityUtils.UnityContainer.Resolve<IFormulaRequestGenerator>();

            Assert.Equal("MILLIS_PER_DAY*7*2", generator.GetFrequencyForIntradayOrWeeklyFeed("Weeks", 2));
        }

        [Fact]
        public void TimeSeriesTableKeepsEverySymbolInItsOwnColumn()
        {
            var app = new Application();
            var ts = ParseTimeSeries(app, "=MORNGETTIMESERIES(\"FEED1,FEED2,FEED3,FEED4\",\"Root=CL,Root=NG,Root=HO,Root=RB\",\"2024-01-01\",\"2024-01-03\",\"Close,Close,Close,Close\")");
            // The first symbol sends a quoted value, the third none at all.
            ts.ResponsesDataOfChunks = new List<string> { "Date,Close\n2024-01-02,\"x\"\n", "Date,Close\n2024-01-02,11\n", "", "Date,Close\n2024-01-02,12\n" };

            var table = Feed.ParseFeed(ts);

            int first = 1 + ts.TimeColumnCount;
            Assert.Equal(new object[] { "x", "11", "", "12" }, Enumerable.Range(first, 4).Select(c => table[1, c]));
        }

        [Fact]
        public void TimeSeriesAsOfTimeIsSentOnceOnEveryRequest()
        {
            var app = new Application();
            var ts = ParseTimeSeries(app, "=MORNGETTIMESERIES(\"FEED1\",\"Root=CL\",\"2024-01-01\",\"2024-01-31\",\"Close\",\"asOfDateTime=2024-01-05T10:00:00\")");

            string first = ts.GetKvpList();

            Assert.Contains("asOfDateTime=2024-01-05T10:00:00", first);
            Assert.DoesNotContain("T10:00:00T", first);
            Assert.Equal(first, ts.GetKvpList());
        }

        [Fact]
        public void FallbackTimeZonesShiftByTheirOwnUtcOffset()
        {
            var utc = new DateTime(2024, 1, 5, 12, 0, 0, DateTimeKind.Utc);

            Assert.Equal(utc.AddHours(-8), Utility4LDS.ConvertTime2TZ(utc, Utility4LDS.FindProperTZ("Etc/GMT+8")));
            Assert.Equal(utc.AddHours(14), Utility4LDS.ConvertTime2TZ(utc, Utility4LDS.FindProperTZ("Etc/GMT-14")));
            Assert.Equal(utc.AddHours(5), Utility4LDS.ConvertTime2TZ(utc, Utility4LDS.FindProperTZ("Asia/Ashkhabad")));
            Assert.Equal(utc.AddHours(9.5), Utility4LDS.ConvertTime2TZ(utc, Utility4LDS.FindProperTZ("ACT")));
            Assert.Equal(utc.AddHours(10), Utility4LDS.ConvertTime2TZ(utc, Utility4LDS.FindProperTZ("AET")));
        }

        [Fact]
        public void FavouriteRootsOfAnOldFileAreReadAsSymbols()
        {
            string home = TestSupport.NewTempFolder("SelraVikTests");
            using (TestSupport.SetEnvironment("LEA_HOME", home))
            {
                var favourites = FavoriteSymbolData.GetInstance();
                // Written before the file had a version: a bare map of feed to starred roots.
                string old = "{\"FEED1\":[{\"Feed\":\"FEED1\",\"Root\":\"Root=NG\",\"Description\":\"Natural gas\"}]}"
                    + AddinConstants.FileConnector + "[]";
                File.WriteAllBytes(favourites.GetPath(), SelraVik.Utils.SecurityUtils.Encrypt(old));

                favourites.LoadSymbols();

                var symbol = favourites.SearchKey("natural").Single();
                Assert.Equal("FEED1|Root=NG", symbol.SymbolListRowFeed + "|" + symbol.SymbolListRowValue);
            }
        }
    }
}
