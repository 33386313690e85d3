using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using EvdaNex.RTD;
using NetOffice.ExcelApi;
using SelraVik.Class;
using SelraVik.Models;
using SelraVik.MPTimeSeries.Class;
using SelraVik.Services;
using SelraVik.Services.Formula;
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
        }

        private static Range FormulaCell(Application app, string formula)
        {
            var book = app.Workbooks.Add();
            var sheet = (Worksheet)book.ActiveSheet;
            var cell = sheet.Range("B2");
            cell.Formula = formula;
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
        public void TimeSeriesUrlGeneratorBuildsTheFeedRequestAndTheFormulaScript()
        {
            var app = new Application();
            var ts = ParseTimeSeries(app, "=MORNGETTIMESERIES(\"FEED1\",\"Root=CL\",\"2024-01-01\",\"2024-01-31\",\"Close\")");
            var generator = UnityUtils.UnityContainer.Resolve<ITimeSeriesUrlGenerator>();
            generator.MpTimeSeries = ts;

            var plain = generator.GenerateUrl(false, false).Single();

            Assert.StartsWith(RTDHelper.URL_BASE + "feeds/FEED1/ts?", plain.Url);
            Assert.Contains("&fromDateTime=2024-01-01", plain.Url);
            Assert.Contains("&toDateTime=2024-01-31T23:59:59", plain.Url);
            Assert.Contains("&cols=Close", plain.Url);
            Assert.Equal("Root=CL", plain.RequestBody);

            // The same series as a server-side script.
            var script = UnityUtils.UnityContainer.Resolve<ITimeSeriesUrlComponentGenerator>().GenerateFormulaRequestBody(ts, false, false);
            Assert.Contains("time_series_tz", script);
            Assert.Contains("as.csv", script);
        }

        [Fact]
        public void TimeSeriesResultIsWrittenBesideItsFormula()
        {
            var app = new Application();
            ExcelServiceBase.ExcelApp = app;
            var ts = ParseTimeSeries(app, "=MORNGETTIMESERIES(\"FEED1\",\"Root=CL\",\"2024-01-01\",\"2024-01-03\",\"Close\",\"DecimalPrecision=2\")");
            // One reply slot per request, as the window's query fills them.
            ts.ResponsesDataOfChunks[0] = "Date,Close\n2024-01-02,10.5\n2024-01-03,11.25\n";

            ExcelService.ShowTimeSeriesData(ts);

            var sheet = (Worksheet)app.ActiveWorkbook.ActiveSheet;
            var values = Enumerable.Range(1, 12).SelectMany(r => Enumerable.Range(1, 4).Select(c => sheet.Cells[r, c].Value2)).ToList();
            Assert.Contains((object)10.5, values);
            Assert.Contains((object)11.25, values);
            Assert.StartsWith("=MORNGETTIMESERIES(", (string)sheet.Range("B2").Formula);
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
    }
}
