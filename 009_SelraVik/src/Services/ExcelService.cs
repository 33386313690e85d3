/*
 * Turns one cell formula into a time-series table on a worksheet. The formula's five or six
 * arguments are parsed into an MpTimeSeries: feed, symbols, start date, end date, columns, and an
 * optional key=value option string. Refresh reads credentials, parses the cell, resolves formula
 * symbols into basket rows, fetches symbol metadata, then posts one request per generated URL
 * chunk and stores the responses on the model. Plotting runs as a queued Excel macro and writes
 * the header lines, the data body, the as-of stamp and (for corrections) highlight colours next to
 * the function cell. It then rewrites the cell's formula so its references point at the headers it
 * just wrote. Hidden formula-reference columns are split out of the column list, rebuilt, and
 * re-sorted by function letter so the symbols, columns and feeds lists stay aligned by index.
 */
namespace SelraVik.Services
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using NetOffice.ExcelApi;
    using NetOffice;
    using Utilities;
    using SelraVik.Class;
    using SelraVik.Utils;
    using TORNERO.MarketPlace;
    using System.Text.RegularExpressions;
    using Utilities.Logging;
    using SelraVik.MPTimeSeries.Class;
    using Models;
    using Newtonsoft.Json;
    using SelraVik.Services.Formula;
    using ViewModels;
    using Unity;
    using System.Linq;
    using System.Threading;
    using ExcelDna.Integration;
    using Utilities.Conversions;
    using MIMICShared;

    /// <summary>
    /// xL functions for MpTimeSeries.
    /// </summary>
    public class ExcelService : ExcelServiceBase
    {
        /// <summary>
        /// the parameters/keys from the dialog
        /// </summary>
        private static readonly HashSet<string> MpTimeSeriesParameters;

        /// <summary>
        /// Upper bound for the "numUnits" option. It is static, so it is shared by every parse.
        /// GetSelectedFillOptionTimeUnitDropdownValue resets it to 100 and raises it to 1000 for
        /// month, quarter and year units. Without a "timeUnits" key, ParseKvp clamps against
        /// whatever value the previous parse left.
        /// </summary>
        private static int _fillTimeUnitMaxValue;
        
        /// <summary>
        /// Initializes static members of the <see cref="ExcelService"/> class.
        /// </summary>
        static ExcelService()
        {
            // Every name is stored lower-cased because ParseKvp lower-cases each option key before
            // it passes the keys and this set to ValidateParameters. Any new option must be added
            // here as well, or it is reported as an illegal parameter.
            MpTimeSeriesParameters = new HashSet<string>();
            _fillTimeUnitMaxValue = 100;

            MpTimeSeriesParameters.Add("ref_opt".ToLower());
            MpTimeSeriesParameters.Add("lck".ToLower());
            MpTimeSeriesParameters.Add("starttime".ToLower());
            MpTimeSeriesParameters.Add("endtime".ToLower());
            MpTimeSeriesParameters.Add("sort".ToLower());
            MpTimeSeriesParameters.Add("plot".ToLower());
            MpTimeSeriesParameters.Add("autofit".ToLower());
            MpTimeSeriesParameters.Add("stats".ToLower());
            MpTimeSeriesParameters.Add("DecimalPrecision".ToLower());
            MpTimeSeriesParameters.Add("DateHourCross".ToLower());
            MpTimeSeriesParameters.Add("DisplayDSTValue".ToLower());
            MpTimeSeriesParameters.Add("DSTbyColumn".ToLower());
            MpTimeSeriesParameters.Add("HE".ToLower());
            MpTimeSeriesParameters.Add("separate".ToLower());
            MpTimeSeriesParameters.Add("descend".ToLower());
            MpTimeSeriesParameters.Add("formulas".ToLower());
            MpTimeSeriesParameters.Add("DisplayNaN".ToLower());
            MpTimeSeriesParameters.Add("relative".ToLower());            
            MpTimeSeriesParameters.Add("forwardperiod".ToLower());
            MpTimeSeriesParameters.Add("seasonal".ToLower());
            MpTimeSeriesParameters.Add("intradayendtime".ToLower());
            MpTimeSeriesParameters.Add("intradaystarttime".ToLower());
            MpTimeSeriesParameters.Add("period".ToLower());
            MpTimeSeriesParameters.Add("asOfDateTime".ToLower());            
            MpTimeSeriesParameters.Add("ShowCorrections".ToLower());
            MpTimeSeriesParameters.Add("ClearWorksheet".ToLower());
            MpTimeSeriesParameters.Add("MRVOnly".ToLower());
            MpTimeSeriesParameters.Add("timezone".ToLower());
            MpTimeSeriesParameters.Add("fill".ToLower());
            MpTimeSeriesParameters.Add("timeUnits".ToLower());
            MpTimeSeriesParameters.Add("numUnits".ToLower());
            MpTimeSeriesParameters.Add("tpDays".ToLower());
        }

        /// <summary>
        /// refresh a spread sheet
        /// </summary>
        /// <param name="range"> range to refresh </param>
        /// <param name="wrk">the workbook</param>
        /// <param name="wrksheets">the worksheets</param>
        /// <returns>timeseries object</returns>
        public static MpTimeSeries Refresh(Range range, Workbook wrk, Sheets wrksheets)
        {
            // Returns null in four cases: no credentials, a non-matching cell, parameter errors,
            // or any exception. Exceptions, including the ApplicationExceptions thrown by
            // ParseMpParameters, end in the catch below, which logs them and writes the message as
            // a comment on the cell.
            try
            {
                string email = string.Empty;
                string password = string.Empty;
                bool isCredentialsFound = false;
                // Credentials are read here again, even though ParseMpParameters also reads them.
                // The copies kept in these locals are what end up on the model further down.
                Credentials.SetCredentials(ref email, ref password, ref isCredentialsFound, false);
                if (!isCredentialsFound)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to access the data feed, please check your login.");
                    return null;
                }

                // A returned model with empty Symbols means the cell did not hold a matching
                // formula. ParseMpParameters still returns a non-null object in that case, with
                // only defaults applied.
                MpTimeSeries timeSeries = ParseMpParameters(range, wrk, wrksheets);
                if (timeSeries == null)
                {
                    // no need to do anything, simply leave it.
                    return null;
                }

                // Errors gathered while parsing options (bad values, unknown keys, FromDate after
                // ToDate) stop the refresh before any request is made.
                if (StringUtil.IsNotNullOrEmpty(timeSeries.ParameterError))
                {
                    DispalyParameterError(timeSeries.ParameterError, range, false);
                    return null;
                }

                timeSeries.Email = email;
                timeSeries.Password = password;

                // Formula symbols need their symbolized tokens and reference info before the query
                // URLs are built, so this runs ahead of GetData4Refresh.
                if (timeSeries.ContainsFormulas)
                {
                    PopulateSymbolizedFormulaTokens(timeSeries);
                }

                // PopulateSymbolizedFormulaTokens does not touch ParameterError, so this test
                // repeats the one above. The else branch adds one null chunk in place of a
                // response.
                if (string.IsNullOrEmpty(timeSeries.ParameterError))
                {
                    if (timeSeries.Symbols != null)
                    {
                        // Metadata is fetched for every parsed symbol before the data request, so
                        // Description, MetaCurrency and MetaUnit are set by the time the table is
                        // plotted.
                        UpdateSymbolColumnMetaData(timeSeries.Symbols.ToList(), timeSeries.Email, timeSeries.Password);
                    }

                    GetData4Refresh(range, timeSeries);
                }
                else
                {
                    timeSeries.ResponsesDataOfChunks.Add(null);
                }

                // Called even when there is no error, so the cell state is refreshed after every
                // successful run.
                DispalyParameterError(timeSeries.ParameterError, range, false);

                return timeSeries;
            }
            catch (Exception conex)
            {
                LogUtils.LogError(conex);
                string errMsg = string.Format("Failed to access the data feed, please check the formula parameters. Exception message: {0}", conex.Message);
                range.AddCommentToRange(errMsg, true, true);
                return null;
            }
        }

        /// <summary>
        /// Runs the batch metadata query synchronously to completion before any cache lookup. Then,
        /// for each symbol that has a feed name and at least one key/value pair, it reads three
        /// fields back through MemoryCacheHelper. Symbols that fail that test (such as formulas,
        /// which get an empty FeedName) keep their existing metadata.
        /// </summary>
        private static void UpdateSymbolColumnMetaData(List<MpTimeSeriesSymbols> symbolColumns, string email, string password)
        {
            MpTimeSeriesGetMultiMetaData metaData = new MpTimeSeriesGetMultiMetaData(symbolColumns, email, password);
            metaData.QuerySynchronously();

            foreach (MpTimeSeriesSymbols symbolColumn in symbolColumns)
            {
                string feedName = symbolColumn.FeedName;
                Dictionary<string, string> keyValues = symbolColumn.KeyValues;
                if (!string.IsNullOrEmpty(feedName) && keyValues != null && keyValues.Count > 0)
                {
                    symbolColumn.Description = MemoryCacheHelper.GetMetaDataForSymbol(feedName, keyValues, "mcd_description");
                    symbolColumn.MetaCurrency = MemoryCacheHelper.GetMetaDataForSymbol(feedName, keyValues, "mcd_currency");
                    symbolColumn.MetaUnit = MemoryCacheHelper.GetMetaDataForSymbol(feedName, keyValues, "mcd_unitsofmeasure");
                }
            }
        }

        /// <summary>
        /// Copies each formula symbol's tokens and reference info from the matching basket row,
        /// matched by FormulaLetter. BuildBasketControlRows trims and upper-cases each symbol's
        /// letter, so the comparison uses the normalised letter.
        /// </summary>
        private static void PopulateSymbolizedFormulaTokens(MpTimeSeries timeSeries)
        {
            IList<BasketControlRow> basketRows = BuildBasketControlRows(timeSeries.Symbols);

            foreach (MpTimeSeriesSymbols symbol in timeSeries.Symbols)
            {
                if (symbol.IsFormula)
                {
                    // Single throws if no row, or more than one row, carries this letter, so
                    // function letters must be unique across the basket.
                    BasketControlRow basketRow = basketRows.Single(bcr => bcr.BasketRowFunctionLetter == symbol.FormulaLetter);
                    if (basketRow == null)
                    {
                        MIMICShared.Helper.LogError("FormulaLetter not found!");
                        continue;
                    }

                    symbol.SymbolizedFormulaTokens = basketRow.BasketRowSymbolizedFormulaTokens;
                    symbol.FormulaReferenceInfo = basketRow.BasketRowFormulaReferenceInfo;
                }
            }
        }

        /// <summary>
        /// Lays symbols out as a flat, 0-based list of basket rows: one row per formula and one per
        /// selected column of a plain symbol. Formulas are resolved only after every row exists, so
        /// a formula may refer to rows that come after it.
        /// </summary>
        private static IList<BasketControlRow> BuildBasketControlRows(IEnumerable<MpTimeSeriesSymbols> symbols)
        {
            List<KeyValuePair<int, MpTimeSeriesSymbols>> formulas = new List<KeyValuePair<int, MpTimeSeriesSymbols>>();
            IConversionUtils conversionUtils = UnityUtils.UnityContainer.Resolve<IConversionUtils>();
            List<BasketControlRow> basketData = new List<BasketControlRow>();
            // 1-based counter that both names new letters and, minus one, gives the 0-based
            // position in basketData. Example: a plain symbol with two columns fills positions 0
            // and 1, so a following formula gets rowIndex 3 and position 2.
            int rowIndex = 1;

            // Firstly, treat all symbols as basket rows.
            foreach (MpTimeSeriesSymbols symbol in symbols)
            {
                // A formula takes one empty placeholder row for now. AddFormula later overwrites
                // it at the recorded position, or leaves the placeholder if the formula fails
                // validation.
                if (symbol.IsFormula)
                {
                    if (string.IsNullOrWhiteSpace(symbol.FormulaLetter))
                    {
                        symbol.FormulaLetter = conversionUtils.ConvertNumberToSequentialLetter(rowIndex);
                    }
                    else
                    {
                        symbol.FormulaLetter = symbol.FormulaLetter.Trim().ToUpper();
                    }

                    // The stored key is rowIndex - 1, the index the placeholder gets in basketData
                    // on the next line.
                    formulas.Add(new KeyValuePair<int, MpTimeSeriesSymbols>(rowIndex - 1, symbol));
                    basketData.Add(new BasketControlRow());
                    rowIndex++;
                }
                else
                {
                    // Get all the columns and treat each one as a row.
                    foreach (FeedFields feedField in symbol.SelectedColumns)
                    {
                        // Only the first selected column of a symbol without a letter gets a
                        // generated one. Later columns see the letter already set and just
                        // normalise it, so every row from one symbol shares its letter.
                        if (string.IsNullOrWhiteSpace(symbol.FormulaLetter))
                        {
                            symbol.FormulaLetter = conversionUtils.ConvertNumberToSequentialLetter(rowIndex);
                        }
                        else
                        {
                            symbol.FormulaLetter = symbol.FormulaLetter.Trim().ToUpper();
                        }

                        // One row per selected column, all copied from the same symbol.
                        // SelectedColumnText tells the rows apart.
                        BasketControlRow data = new BasketControlRow(symbol);
                        data.SelectedColumns = symbol.SelectedColumns;
                        data.SelectedColumnText = feedField.fieldDisplayName;
                        basketData.Add(data);
                        rowIndex++;
                    }
                }
            }

            // Next, fill in the details of the formulas, based on their literal text.
            foreach (KeyValuePair<int, MpTimeSeriesSymbols> formula in formulas)
            {
                // DisplayStr holds the formula text. It is parsed against the full row list built
                // above.
                AddFormula(formula.Value.DisplayStr, basketData, formula.Value.FormulaLetter, formula.Key);
            }

            return basketData;
        }

        /// <summary>
        /// Builds one formula's basket row. It tokenizes the text against the current rows,
        /// validates it against all row letters, then expands the full formula and serializes its
        /// reference info to JSON. On a validation error or an OverflowException it shows a message
        /// box and returns without replacing the placeholder at rowIdx.
        /// </summary>
        private static void AddFormula(string functionText, List<BasketControlRow> basketData, string functionLetter, int rowIdx)
        {
            IFormulaManager formulaManager = UnityUtils.UnityContainer.Resolve<IFormulaManager>();

            // basketData already holds every row, including placeholders for formulas not yet
            // processed, so the tokens can refer to any letter in the basket.
            IList<IFormulaTokenSymbolized> symbolizedFormulaTokens = formulaManager.ProcessFormula(functionText, basketData);
            // Placeholder rows for formulas created with the parameterless constructor are
            // included here as they stand.
            List<string> functionLetters = basketData.Select(bd => bd.BasketRowFunctionLetter).ToList();
            string errorMessage = formulaManager.ValidateFormula(symbolizedFormulaTokens, functionText, functionLetter, functionLetters);

            string fullFormula;
            string formulaReferenceInfo = string.Empty;

            // Validation failures are shown to the user modally. The refresh goes on without this
            // formula's tokens.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                System.Windows.Forms.MessageBox.Show(errorMessage, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            // Expanding nested references is where the OverflowException arises, which this code
            // treats as a reference loop.
            try
            {
                fullFormula = formulaManager.GetFullFormula(symbolizedFormulaTokens, 0);
                formulaReferenceInfo = JsonConvert.SerializeObject(formulaManager.GetFormulaReferenceInfo(symbolizedFormulaTokens, 0));
            }
            catch (OverflowException)
            {
                System.Windows.Forms.MessageBox.Show("Probable loop in function references", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            BasketControlRow data = new BasketControlRow
            {
                BasketRowSymbolFunctionData = functionText,
                BasketRowIsFunction = true,
                BasketRowSymbolizedFormulaTokens = symbolizedFormulaTokens,
                BasketRowFormulaReferenceInfo = formulaReferenceInfo,
                BasketRowFullFormula = fullFormula,
                BasketRowFunctionLetter = functionLetter
            };

            // Replaces the placeholder at the position BuildBasketControlRows recorded, keeping
            // rows in the same order as the symbols.
            basketData[rowIdx] = data;
        }

        /// <summary>
        /// Parse the parameters to a xl function.
        /// </summary>
        /// <param name="range">the range</param>
        /// <param name="wrk">the workbook</param>
        /// <param name="sheets">the sheets</param>
        /// <returns>a time series object</returns>
        public static MpTimeSeries ParseMpParameters(Range range, Workbook wrk, Sheets sheets)
        {
            // Builds the model from the selected cell's formula. Its five or six comma-separated
            // arguments are feed, symbols, start date, end date and columns, plus an optional
            // option string; cell references are resolved through the workbook. The finally block
            // applies InitDefaultValues on every path: a non-formula cell, normal completion, or
            // an exception. Missing arguments, empty columns and unmatched symbols throw
            // ApplicationException to the caller.
            MpTimeSeries ts = new MpTimeSeries(true);

            // set password and username
            string email = string.Empty;
            // Credentials are optional here. Without them the model simply has no Email or
            // Password, and parsing carries on.
            string password = string.Empty;
            bool isCredentialsFound = false;
            Credentials.SetCredentials(ref email, ref password, ref isCredentialsFound, false);
            if (isCredentialsFound)
            {
                ts.Email = email;
                ts.Password = password;
            }

            try
            {
                // Only a string formula beginning with "=" is treated as a candidate. Constants
                // and empty cells leave result false.
                object formulaObj = range.GetFormula();
                string formula = formulaObj as string;
                bool result = !string.IsNullOrEmpty(formula) && formula.StartsWith("=");
                string parameters = "";

                if (result)
                {
                    // These defaults are set before the option string is parsed, so any option
                    // ParseKvp does not mention keeps the value set here.
                    ts.SortAscending = false;
                    ts.PlotHorizontal = false;
                    ts.SelectedTimeZone = EvdaNex.RTD.RTDHelper.LDSSettings.DefaultTimeZone;
                    ts.ShowCorrections = false;
                    ts.ClearWorksheet = false;
                    ts.SeparateDateTime = false;
                    ts.DateHourCross = false;
                    ts.SelectedFillOption = "No Fill";
                    ts.DisplayHourEnding = false;
                    ts.SeparateDateTime = false;
                    ts.ShowStats = false;
                    ts.AsOfDateTimeChecked = false;

                    // Removes the leading "=" and surrounding spaces before matching, because the
                    // regex is applied to the bare call text.
                    string formulaWoEq = formula.Trim().Substring(1);
                    formulaWoEq = formulaWoEq.Trim();
                    Regex regex = new Regex(AddinConstants.MORNGETTIMESERIESRegEx, RegexOptions.IgnoreCase);

                    Match m = regex.Match(formulaWoEq);
                    // Exactly two groups, the whole match plus one capture, counts as a match. The
                    // capture is the raw argument list inside the call.
                    result = m.Groups.Count == 2;
                    if (result)
                    {
                        parameters = m.Groups[1].Value;
                    }
                }

                // The shared flag is set to the inverse of the match result on every call,
                // including calls for cells that are not time-series formulas.
                HistorySettings.NeedCacheFunction = !result;
                if (!result)
                {
                    return ts;
                }

                // ParseCommaDelimited splits the argument list. Five arguments mean no option
                // string; six mean the last one holds key=value options.
                string[] paraArray = ExcelDataServiceBase.ParseCommaDelimited(parameters).ToArray();
                if (paraArray.Length != 5 && paraArray.Length != 6)
                {
                    throw new ApplicationException("The function is missing parameters: " + formula);
                }

                // Argument 1 may be a literal or a worksheet reference. It is resolved to the list
                // of symbols, and the raw text is kept for later rewriting of the formula.
                ts.GrossSymbols = paraArray[1].GetArrayFromExcel(range, wrk, sheets);

                ts.OriginalQueryRef = paraArray[1];
                // A comma in the resolved feed text means one feed per symbol. Otherwise the
                // single feed is repeated for every symbol; for example, three symbols and feed F
                // give F, F, F.
                string feedStr = paraArray[0].GetValueFromStringOrExcel(range, wrk, sheets, true, true);
                ts.OriginalFeedRef = paraArray[0];
                if (feedStr != null && feedStr.Contains(","))
                {
                    // feed array
                    ts.SymbolFeeds = feedStr.Split(',').ToList();
                }
                else
                {
                    // single feed
                    List<string> feeds = new List<string>();
                    for (int i = 0; i < ts.GrossSymbols.Count(); i++)
                    {
                        feeds.Add(feedStr);
                    }

                    ts.SymbolFeeds = feeds;
                }

                // Copies taken before option parsing and seasonal filtering. CheckSingleEmptyEntry
                // below works on these unfiltered lists.
                List<string> grossSymbols = ts.GrossSymbols.ToList();
                List<string> grossFeeds = ts.SymbolFeeds.ToList();

                // The option string must be parsed before the columns are handled, because
                // SeasonalAnalysisChecked decides how empty columns are treated.
                ParseKvp(ts, paraArray, wrk, sheets);

                ts.GrossColsMetaCols = paraArray[4].GetArrayFromExcel(range, wrk, sheets);

                // In seasonal mode an empty column means "skip this symbol". The symbols and feeds
                // at those positions are removed, and then the empty columns themselves.
                if (ts.SeasonalAnalysisChecked)
                {
                    GetSymbolsAndFeedsForSeasonalFormula(ts);
                    ts.GrossColsMetaCols = ts.GrossColsMetaCols.Where(o => o.IsNotNullOrEmpty());
                }

                // Outside seasonal mode an empty column is an error. In seasonal mode none are
                // left by this point.
                if (ts.GrossColsMetaCols.Any(string.IsNullOrEmpty))
                {
                    throw new ApplicationException("Invalid empty column reference.");
                }

                ts.OriginalColsRef = paraArray[4];
                // Fails when the symbol and feed counts differ, or when a position has a feed but
                // no symbol.
                if (CheckSingleEmptyEntry(grossSymbols, grossFeeds))
                {
                    throw new ApplicationException("Invalid empty symbol reference.");
                }

                // Both dates go through the workbook, so a date may be a literal or a cell
                // reference.
                ts.FromDate = paraArray[2].GetFormattedDateTimeFromExcel(range, wrk, sheets);
                ts.ToDate = paraArray[3].GetFormattedDateTimeFromExcel(range, wrk, sheets);

                // chunk model and merge model and change model need check data valid
                if (ts.FromDate.IsNotNullOrEmpty() && ts.ToDate.IsNotNullOrEmpty())
                {
                    // Order is checked only when both dates are present. Missing dates are filled
                    // in later by InitDefaultValues.
                    ShowMessageForDateTimeVerify(ts, DateTime.Parse(ts.FromDate), DateTime.Parse(ts.ToDate));
                }

                // Must run before GetSymbolColumns so that hidden formula-reference columns are
                // back in the lists, in function-letter order, when symbols are grouped.
                RecoverHiddenColumns(ts);

                // set some global properties
                ts.FeedName = ts.SymbolFeeds.FirstOrDefault();
                // Groups the parallel lists into one MpTimeSeriesSymbols per formula or per
                // symbol.
                ts.Symbols = GetSymbolColumns(ts);

                // One key/value string per grouped symbol, in the same order as Symbols.
                List<string> refreshKvPStr = ts.Symbols.Select(p => p.KeyValueStr).ToList();
                ts.KeyValuesWoName = refreshKvPStr;
            }
            finally
            {
                // Also runs when the cell is not a matching formula, so even an empty model has
                // normalised dates and periods.
                InitDefaultValues(ts);
            }

            return ts;
        }

        /// <summary>
        /// When the from/to pair fails DateUtil's check, shows a message box and records the
        /// problem in ParameterError. That error is enough to make Refresh stop before any request.
        /// </summary>
        private static void ShowMessageForDateTimeVerify(MpTimeSeries timeseries, DateTime from, DateTime to)
        {
            if (!DateUtil.VerifyDateTimeSettings(from, to))
            {
                System.Windows.Forms.MessageBox.Show("FromDate should be set earlier than ToDate!", "Error", System.Windows.Forms.MessageBoxButtons.OK);
                if (StringUtil.IsNullorEmpty(timeseries.ParameterError))
                {
                    List<string> errors = new List<string>();
                    errors.Add("FromDate should be set earlier than ToDate!");
                    timeseries.ParameterError = BuildIlegalParaErrorMessage(errors);
                }
                else
                {
                    // Every "." in the existing message is turned into "," before the date message
                    // is added to the end.
                    timeseries.ParameterError = timeseries.ParameterError.Replace('.', ',') + "FromDate should be set earlier than ToDate!";
                }
            }
        }

        /// <summary>
        /// Keeps symbol i and feed i only where column i is non-empty. Example: columns [c1, "",
        /// c3] keep symbols 0 and 2. Symbols and feeds are indexed by column position, so they must
        /// hold at least as many entries as there are columns.
        /// </summary>
        private static void GetSymbolsAndFeedsForSeasonalFormula(MpTimeSeries timeSeries)
        {
            List<string> oldSymbols = timeSeries.GrossSymbols.ToList();
            List<string> oldFeeds = timeSeries.SymbolFeeds.ToList();
            List<string> newSymbols = new List<string>();
            List<string> newFeeds = new List<string>();
            List<string> grossColsMetaCols = timeSeries.GrossColsMetaCols.ToList();
            // The column list itself is not filtered here. ParseMpParameters does that after this
            // call returns.
            for (int i = 0; i < grossColsMetaCols.Count; i++)
            {
                if (grossColsMetaCols[i].IsNotNullOrEmpty())
                {
                    newSymbols.Add(oldSymbols[i]);
                    newFeeds.Add(oldFeeds[i]);
                }
            }

            timeSeries.GrossSymbols = newSymbols;
            timeSeries.SymbolFeeds = newFeeds;
        }

        /// <summary>
        /// Check if two lists has only one entry is empty.
        /// </summary>
        /// <param name="firstList">the first list</param>
        /// <param name="secondList">the second list</param>
        /// <returns>result</returns>
        private static bool CheckSingleEmptyEntry(IList<string> firstList, IList<string> secondList)
        {
            // A count mismatch is reported as an error, just as an empty symbol would be. Two
            // empty lists return false.
            int cnt = firstList.Count;

            // assume the function will be handle for the extreme case: there is no item been checked at all.
            // shall not be emtpy.
            if (secondList.Count != cnt)
            {
                return true;
            }

            // Only the case "symbol empty, feed present" fails. An empty symbol with an empty feed
            // passes, which is how formula rows are laid out.
            for (int i = 0; i < cnt; i++)
            {
                if (string.IsNullOrEmpty(firstList[i]) && !string.IsNullOrEmpty(secondList[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// get start date string for formula string
        /// </summary>
        /// <param name="fromDateTime">from time</param>
        /// <param name="toDateTime">to time</param>
        /// <returns>string of maybe a formula, or a formatted date in double quotes.</returns>
        public static string GetStartDateStr(DateTime fromDateTime, DateTime toDateTime)
        {
            // The quoted yyyy-MM-dd literal is the fallback whenever the end date is not today's
            // date.
            string strFrom = "\"" + fromDateTime.ToString("yyyy-MM-dd") + "\"";
            // When the end date is today, the start date is written relative to TODAY() so the
            // window moves forward each day. Example: a start date 10 days ago gives "TODAY()-10";
            // today gives "TODAY()".
            if (DateTime.Compare(toDateTime, DateTime.Now.Date) == 0)
            {
                // A start date after today gives a negative day count. Neither branch below
                // handles that, so it falls through to the quoted literal.
                TimeSpan timeSpan = DateTime.Now.Date - fromDateTime;
                int differenceInDays = timeSpan.Days;
                if (differenceInDays == 0)
                {
                    return "TODAY()";
                }
                else if (differenceInDays > 0)
                {
                    return "TODAY()-" + differenceInDays.ToString();
                }
            }

            return strFrom;
        }

        /// <summary>
        /// Set end date string for formula
        /// </summary>
        /// <param name="toDateTime">the to date</param>
        /// <returns>string of a date or today reference</returns>
        public static string GetEndDateStr(DateTime toDateTime)
        {
            // Compares against midnight of today, so an end date with a time-of-day part never
            // matches and stays a quoted literal.
            string strTo = "\"" + toDateTime.ToString("yyyy-MM-dd") + "\"";
            if (DateTime.Compare(toDateTime, DateTime.Now.Date) == 0)
            {
                return "TODAY()";
            }
            else
            {
                return strTo;
            }
        }

        /// <summary>
        /// Fills in anything parsing left unset. Dates missing or unparsable become today minus one
        /// year and today. The formula date texts are derived from those dates. A relative count of
        /// zero or less becomes 1, an empty period becomes Years, an empty fill time unit becomes
        /// Days, and a fill count of zero or less becomes 1.
        /// </summary>
        private static void InitDefaultValues(MpTimeSeries timeSeries)
        {
            /*** 'fromDate' and 'toDate' settings ***/
            // They are all yyyy-MM-dd format
            DateTime resultDate;
            // Both dates are normalised to yyyy-MM-dd text, so the DateTime.Parse calls below
            // always get a date string this method wrote.
            timeSeries.FromDate = (DateTime.TryParse(timeSeries.FromDate, out resultDate) ? resultDate : DateTime.Today.AddYears(-1))
                .ToString("yyyy-MM-dd");
            timeSeries.ToDate = (DateTime.TryParse(timeSeries.ToDate, out resultDate) ? resultDate : DateTime.Today)
                .ToString("yyyy-MM-dd");
            // StartDate and EndDate hold formula-ready text (a quoted date or a TODAY()
            // expression), unlike FromDate and ToDate.
            timeSeries.StartDate = GetStartDateStr(DateTime.Parse(timeSeries.FromDate), DateTime.Parse(timeSeries.ToDate));
            timeSeries.EndDate = GetEndDateStr(DateTime.Parse(timeSeries.ToDate));

            /*** 'relative', 'period' and 'fowardperiod' settings ***/
            timeSeries.RelativeTime = timeSeries.RelativeTime > 0 ? timeSeries.RelativeTime : 1;
            // setErrorValueInfo may already have set RelativeTime to 0 after a bad "period" value;
            // the relative-count line above raises that to 1.
            timeSeries.SelectedPeriod = string.IsNullOrWhiteSpace(timeSeries.SelectedPeriod) ?
                "Years" : timeSeries.SelectedPeriod;

            /*** 'Fill' settings ***/
            timeSeries.SelectedFillOptionTimeUnits = string.IsNullOrWhiteSpace(timeSeries.SelectedFillOptionTimeUnits) ? "Days" : timeSeries.SelectedFillOptionTimeUnits;
            timeSeries.SelectedFillOptionNumUnits = timeSeries.SelectedFillOptionNumUnits > 0 ? timeSeries.SelectedFillOptionNumUnits : 1;
        }

        /// <summary>
        /// show time series data
        /// </summary>
        /// <param name="timeSeries">the market data time series being operated on.</param>
        public static void ShowTimeSeriesData(MpTimeSeries timeSeries)
        {
            // Used outside a refresh: plots into the current selection and writes a new formula
            // there. With no selection it does nothing.
            Range range = ExcelApp.GetSelection();
            if (range == null)
            {
                return;
            }

            // Comments from an earlier run are removed first, so only errors from this plot remain
            // on the cell.
            range.ClearCommentsFromRange();

            ShowTimeSeriesData(range, timeSeries, false);

            if (range != null)
            {
                range.Dispose();
            }
        }

        /// <summary>
        /// show changes data
        /// </summary>
        /// <param name="timeSeries">changed model</param>
        public static void ShowChangesData(MpTimeSeries timeSeries)
        {
            // Same flow as ShowTimeSeriesData, but it plots the corrections view through
            // ShowChangesData.
            Range range = ExcelApp.GetSelection();
            if (range == null)
            {
                return;
            }

            range.ClearCommentsFromRange();

            ShowChangesData(range, timeSeries, false);
            if (range != null)
            {
                range.Dispose();
            }
        }

        /// <summary>
        /// clear worksheet
        /// </summary>
        /// <param name="rng">range</param>
        public static void ClearWorksheet(Range rng)
        {
            // Clears contents, fill colours and number formats on every cell of the function's
            // sheet. It then writes the function's formula back, since clearing the whole sheet
            // also clears the cell that holds it. Errors are logged and not rethrown.
            try
            {
                // The formula is read before clearing. The cell is part of the cleared range, and
                // this is the only copy kept.
                object formulaObj = rng.GetFormula();
                String formula = formulaObj as String;
                Worksheet sheet = rng.GetWorksheet();
                Range entireRng = sheet.GetCells();
                entireRng.ClearContentsFromRange();
                entireRng.ClearAllColor();
                entireRng.SetNumberFormat(AddinConstants.NUMBER_FORMAT_GENERAL, false);
                // Writing the formula back keeps the function cell alive after the whole-sheet
                // clear.
                rng.SetFormula(formula);
                entireRng.Dispose();
                sheet.Dispose();
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Clear the selected cells
        /// </summary>
        /// <param name="clearCellRange">cells to be cleared</param>
        /// <param name="rng">time series function range</param>
        public static void ClearCells(String clearCellRange, Range rng)
        {
            // Clears only the contents (not formats) of the range named by the ref_opt option,
            // then writes the function's formula back in case that range covered it. A range text
            // that resolves to null clears nothing.
            try
            {
                object formulaObj = rng.GetFormula();
                String formula = formulaObj as String;
                Worksheet sheet = rng.GetWorksheet();
                // The address text is resolved within the function's own sheet.
                Range clearRng = clearCellRange.GetRange(null, sheet, null);
                if (clearRng != null)
                {
                    clearRng.ClearContentsFromRange();
                    rng.SetFormula(formula);
                    clearRng.Dispose();
                }

                sheet.Dispose();
            }
            catch (Exception ex)
            {
                MIMICShared.Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Applies the requested reset before plotting and returns the function cell's formula as
        /// it stands after the reset. ClearWorksheet takes precedence when both ClearWorksheet and
        /// ClearCells are set.
        /// </summary>
        private static string GetFormulaWithReset(MpTimeSeries timeseries, Range rng)
        {
            if (timeseries.ClearWorksheet)
            {
                ClearWorksheet(rng);
            }
            else if (timeseries.ClearCells)
            {
                ClearCells(timeseries.ClearCellRange, rng);
            }

            object formulaObj = rng.GetFormula();
            return formulaObj as string;
        }

        /// <summary>
        /// Writes the three header lines (symbols, columns, feeds) beside the function cell. It
        /// records their addresses in the model's OffsetQueryRef, OffsetColsRef and OffsetFeedsRef,
        /// which SetFormulaForRange later puts into the formula. It returns the column list as
        /// written, seasonally expanded when that mode is on.
        /// </summary>
        private static List<string> PlotHeadersToSpreadsheet(MpTimeSeries timeSeries, Range rng, int offsetRow, int offsetCol)
        {
            // Hidden formula references are rebuilt first, so the header lists include those
            // columns.
            if (timeSeries.ContainsHiddenFormulaReferences)
            {
                ExcelDataService.RebuildHeaderData(timeSeries, false);
            }

            int outputRow = rng.GetRow();
            int outputCol = rng.GetColumn();
            Worksheet sheet = rng.GetWorksheet();
            // Width of the time/date block. The headers sit just past it so they line up with the
            // data columns.
            int colCnt = timeSeries.TimeColumnCount;

            int queryRow, queryCol, colsRow, colsCol, feedsRow, feedsCol;

            // number of seasonal analysis years
            int totalYears = timeSeries.NumOfSeasonalAnalysisYears;

            List<string> seasonalGrossList = new List<string>();
            List<string> seasonalColsList = new List<string>();
            List<string> seasonalFeedsList = new List<string>();

            // Horizontal: the headers are three adjacent columns starting one row below the time
            // block. Example: function at row 5, column 2, no offsets, one time column gives
            // headers at row 7, columns 2 to 4.
            if (timeSeries.PlotHorizontal)
            {
                queryRow = outputRow + offsetRow + 1 + colCnt;
                queryCol = outputCol + offsetCol;

                colsRow = queryRow;
                colsCol = queryCol + 1;

                feedsRow = queryRow;
                feedsCol = queryCol + 2;
            }
            else
            {
                // Vertical: the headers are three stacked rows to the right of the time block.
                // Example: function at row 5, column 2, no offsets, one time column gives row 5 to
                // 7, column 4.
                queryRow = outputRow + offsetRow;
                queryCol = outputCol + 1 + offsetCol + colCnt;

                colsRow = queryRow + 1;
                colsCol = queryCol;

                feedsRow = queryRow + 2;
                feedsCol = queryCol;
            }

            // Each seasonal symbol spans NumOfSeasonalAnalysisYears columns, so every list is
            // padded to match (see ExtendElementForSeasonal).
            if (timeSeries.SeasonalAnalysisChecked)
            {
                seasonalGrossList = ExtendElementForSeasonal(totalYears, timeSeries.GrossSymbols.ToList());
                seasonalColsList = ExtendElementForSeasonal(totalYears, timeSeries.GrossColsMetaCols.ToList());
                seasonalFeedsList = ExtendElementForSeasonal(totalYears, timeSeries.SymbolFeeds.ToList());
            }

            // Each header cell is resized below to a vector the length of its list: a column in
            // horizontal mode (values rotated), a row in vertical mode.
            Range queryCell = sheet.GetCell(queryRow, queryCol);
            Range colsCell = sheet.GetCell(colsRow, colsCol);
            Range feedsCell = sheet.GetCell(feedsRow, feedsCol);

            if (timeSeries.PlotHorizontal)
            {
                // check the seasonal options
                if (timeSeries.SeasonalAnalysisChecked)
                {
                    // In seasonal mode all three headers are sized by the padded column count, so
                    // they stay aligned with one another.
                    queryCell = queryCell.ResizeRange(seasonalColsList.Count, 1);
                    colsCell = colsCell.ResizeRange(seasonalColsList.Count, 1);
                    feedsCell = feedsCell.ResizeRange(seasonalColsList.Count, 1);
                    queryCell.SetValue2(seasonalGrossList.ToArray().RotateStringArray());
                    colsCell.SetValue2(seasonalColsList.ToArray().RotateStringArray());
                    feedsCell.SetValue2(seasonalFeedsList.ToArray().RotateStringArray());
                }
                else
                {
                    // Outside seasonal mode each header is sized by its own list. The lists are
                    // kept the same length by the parsing and hidden-column steps.
                    queryCell = queryCell.ResizeRange(timeSeries.GrossSymbols.Count(), 1);
                    colsCell = colsCell.ResizeRange(timeSeries.GrossColsMetaCols.Count(), 1);
                    feedsCell = feedsCell.ResizeRange(timeSeries.SymbolFeeds.Count(), 1);
                    queryCell.SetValue2(timeSeries.GrossSymbols.ToArray().RotateStringArray());
                    colsCell.SetValue2(timeSeries.GrossColsMetaCols.ToArray().RotateStringArray());
                    feedsCell.SetValue2(timeSeries.SymbolFeeds.ToArray().RotateStringArray());
                }
            }
            else
            {
                // check the seasonal options
                if (timeSeries.SeasonalAnalysisChecked)
                {
                    // Vertical seasonal headers span one row, as wide as the padded column list.
                    queryCell = queryCell.ResizeRange(1, seasonalColsList.Count);
                    colsCell = colsCell.ResizeRange(1, seasonalColsList.Count);
                    feedsCell = feedsCell.ResizeRange(1, seasonalColsList.Count);
                    queryCell.SetValue2(seasonalGrossList.ToArray());
                    colsCell.SetValue2(seasonalColsList.ToArray());
                    feedsCell.SetValue2(seasonalFeedsList.ToArray());
                }
                else
                {
                    queryCell = queryCell.ResizeRange(1, timeSeries.GrossSymbols.Count());
                    colsCell = colsCell.ResizeRange(1, timeSeries.GrossColsMetaCols.Count());
                    feedsCell = feedsCell.ResizeRange(1, timeSeries.SymbolFeeds.Count());
                    queryCell.SetValue2(timeSeries.GrossSymbols.ToArray());
                    colsCell.SetValue2(timeSeries.GrossColsMetaCols.ToArray());
                    feedsCell.SetValue2(timeSeries.SymbolFeeds.ToArray());
                }
            }

            // These addresses are what the rebuilt formula refers to. Later refreshes then read
            // their symbols, columns and feeds from these header cells.
            timeSeries.OffsetQueryRef = queryCell.GetAddress();
            timeSeries.OffsetColsRef = colsCell.GetAddress();
            timeSeries.OffsetFeedsRef = feedsCell.GetAddress();

            queryCell.SetWrapText(false);
            colsCell.SetWrapText(false);
            feedsCell.SetWrapText(false);

            queryCell.Dispose();
            colsCell.Dispose();
            feedsCell.Dispose();

            // The caller passes this list on to PlotDataToSpreadsheet, so it must match the layout
            // actually written.
            if (timeSeries.SeasonalAnalysisChecked)
            {
                return seasonalColsList;
            }
            else
            {
                return timeSeries.GrossColsMetaCols.ToList();
            }
        }

        /// <summary>
        /// Pads each entry out to seasonalCount slots: the entry itself, then seasonalCount - 1
        /// empty strings. Example: count 3 and [A, B] give [A, "", "", B, "", ""]. A count of zero
        /// or less returns an empty list.
        /// </summary>
        public static List<string> ExtendElementForSeasonal(int seasonalCount, List<string> needExtendList)
        {
            List<string> result = new List<string>();
            foreach (string need in needExtendList)
            {
                // The isFirst flag makes only the first slot of each entry carry the value.
                bool isFirst = true;
                for (int i = 0; i < seasonalCount; i++)
                {
                    if (isFirst)
                    {
                        result.Add(need);
                    }

                    if (!isFirst)
                    {
                        result.Add(string.Empty);
                    }

                    isFirst = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the "As of …" stamp into the cell just before the data. It only writes when as-of
        /// is enabled, a value is present, and corrections are not shown. The cell is still
        /// fetched, and released, in every case.
        /// </summary>
        private static void SetAsOfDateRange(Worksheet sheet, MpTimeSeries timeSeries, int rowNumber, int columNumber)
        {
            // 'offsets' support.
            if (timeSeries.OffsetDataSpecified)
            {
                // With an explicit lck offset the stamp position is moved back by that offset.
                // This keeps it relative to the function cell rather than to the shifted data.
                rowNumber -= timeSeries.OutputOffRow;
                columNumber -= timeSeries.OutputOffCol;
            }

            Range cell = sheet.GetCell(rowNumber, columNumber);
            if (timeSeries.AsOfDateTimeChecked && !string.IsNullOrEmpty(timeSeries.AsOfDateTime) && !timeSeries.ShowCorrections)
            {
                cell.SetValue2("As of " + timeSeries.AsOfDateTime + " " + timeSeries.SelectedTimeZoneWithParentheses);
            }

            cell.Dispose();
        }

        /// <summary>
        /// On a first plot (isRefresh false), builds a new call from the header addresses, the
        /// start and end date texts and the option phrase, and writes it into the cell. On a
        /// refresh the existing formula text is used as it stands. In both cases, when offsets
        /// apply and lck was not given, the original argument references are then replaced in the
        /// text with the header addresses.
        /// </summary>
        private static void SetFormulaForRange(Range rng, string formula, MpTimeSeries timeSeries, bool isRefresh)
        {
            if (!isRefresh)
            {
                // The feeds, symbols, dates, columns and options order here is the same order
                // ParseMpParameters reads the arguments in.
                formula = timeSeries.OffsetFeedsRef + "," + timeSeries.OffsetQueryRef + "," +
                    timeSeries.StartDate + "," + timeSeries.EndDate + "," + timeSeries.OffsetColsRef
                    + timeSeries.GetKvpPhrase();
                formula = "=MORNGETTIMESERIES(" + formula + ")";

                rng.SetFormula(formula);
            }

            // 'offsets' support.
            if (timeSeries.OffsetSpecified)
            {
                // Runs only when the original and new symbol references differ, so a formula that
                // already points at the headers is not rewritten.
                if (!timeSeries.OffsetDataSpecified && formula != null
                    && !string.IsNullOrEmpty(timeSeries.OriginalQueryRef)
                    && !string.IsNullOrEmpty(timeSeries.OffsetQueryRef)
                    && !timeSeries.OriginalQueryRef.Equals(timeSeries.OffsetQueryRef))
                {
                    // Plain text replacement: every occurrence of each original reference in the
                    // formula is replaced, not just the argument in its position.
                    formula = formula.Replace(timeSeries.OriginalQueryRef, timeSeries.OffsetQueryRef);
                    formula = formula.Replace(timeSeries.OriginalColsRef, timeSeries.OffsetColsRef);
                    formula = formula.Replace(timeSeries.OriginalFeedRef, timeSeries.OffsetFeedsRef);
                    rng.SetFormula(formula);
                }
            }
        }

        /// <summary>
        /// Applies two colour masks, whose row and column positions follow the data array. Dark
        /// gray is painted first for the highlight mask, then yellow for the colouring mask, so
        /// yellow wins where both masks are set.
        /// </summary>
        private static void HighlightColorChangesData(ProcessedDataForCorrectionsChanges dataProcessed, Worksheet sheet, int startRow, int startCol)
        {
            bool[,] coordinates4Highlight = dataProcessed.Coordinates4Highlight;
            ProcessColoringCells(dataProcessed, sheet, startRow, startCol, coordinates4Highlight, 
                System.Drawing.Color.DarkGray, false);

            bool[,] coordinates4Coloring = dataProcessed.Coordinates4Coloring;        
            ProcessColoringCells(dataProcessed, sheet, startRow, startCol, coordinates4Coloring, System.Drawing.Color.Yellow, true);
        }

        /// <summary>
        /// Performs the network part of a refresh. It caches the query string, clears previous
        /// chunk results, generates the request chunks, and POSTs each one while collecting the CSV
        /// responses in order. It then fetches optional metadata, plots either the corrections view
        /// or the plain series, and finally writes ErrorMsg as a comment on the cell.
        /// </summary>
        private static void GetData4Refresh(Range range, MpTimeSeries timeSeries)
        {
            // Cache market data query url in timeSeries object
            ExcelDataService.SetQueryString(timeSeries);

            // Both chunk lists are emptied so responses from an earlier refresh cannot mix with
            // this one.
            timeSeries.ResponsesDataOfChunks.Clear();
            timeSeries.ErrMsgOfChunks.Clear();

            // Excel functionality
            if (!timeSeries.GrossColsMetaCols.Any())
            {
                System.Windows.Forms.MessageBox.Show("No column found");
                return;
            }

            // The generator reads everything it needs from the model, which must be fully parsed
            // and have its formula tokens populated before GenerateUrl runs.
            ITimeSeriesUrlGenerator urlGenerator = UnityUtils.UnityContainer.Resolve<ITimeSeriesUrlGenerator>();
            urlGenerator.MpTimeSeries = timeSeries;

            IList<MpQueryData> query = urlGenerator.GenerateUrl(false, false);
            SecurityRequest sr = new SecurityRequest(timeSeries.Email, timeSeries.Password);
            
            // Formula queries send their body as plain text. Other queries send it as form-encoded
            // data.
            string mimeType = timeSeries.RequiresFormulaApi ? "text/plain" : "application/x-www-form-urlencoded";

            // Requests run one after another on the calling thread, and responses are stored in
            // chunk order for the merge step during plotting.
            foreach (MpQueryData queryData in query)
            {
                string strResponse = sr.GetData(queryData.Url, queryData.RequestBody, "text/csv", mimeType, "POST");
                timeSeries.ResponsesDataOfChunks.Add(strResponse);
            }
            
            if (timeSeries.ShowMetadata)
            {
                timeSeries.GetMetaData4SelectedSymbols();
            }

            // ShowCorrections, possibly turned off by DateHourCross during parsing, decides
            // between the corrections layout and the plain layout.
            if (timeSeries.ShowCorrections)
            {
                ShowChangesData(range, timeSeries, true);
            }
            else
            {
                ShowTimeSeriesData(range, timeSeries, true);
            }

            // Runs after plotting has finished or the half-hour wait has ended, so ErrorMsg
            // reflects whatever the plot step set by then.
            range.AddCommentToRange(timeSeries.ErrorMsg, true, true);
        }

        /// <summary>
        /// Parse the key value pair parameters
        /// </summary>
        /// <param name="timeSeries">the time-series model</param>
        /// <param name="endDate">the end date</param>
        /// <param name="kvpStr">the kvp string</param>
        public static void ParseKvp(MpTimeSeries timeSeries, string endDate, string kvpStr)
        {
            // Resets the option-driven flags, then parses the option string into lower-cased keys
            // and values. Each known key is applied to the model. Anything invalid is collected in
            // errors, which ends up in ParameterError. An empty or blank string leaves only the
            // resets applied.
            timeSeries.RelativeChecked = false;
            timeSeries.SeasonalAnalysisChecked = false;
            // The raw end-date argument text is checked, not its value, so "TODAY()" or
            // "today()-1" both set TodayChecked.
            if (endDate.ToLower().Contains("today"))
            {
                timeSeries.TodayChecked = true;
            }
            else
            {
                timeSeries.TodayChecked = false;
            }

            // These three defaults hold unless the matching option appears below.
            timeSeries.AutoFit = true;
            timeSeries.DisplayDSTValue = false;
            timeSeries.DisplayDSTValuebyRow = true;

            // An empty option string leaves ParameterError unchanged, because the early return
            // skips the assignment at the end.
            if (string.IsNullOrWhiteSpace(kvpStr))
            {
                return;
            }

            // easier to parse
            string[] paraAry = kvpStr.Split(',');
            // Keys are lower-cased before they are added, so a key repeated in any letter case
            // makes Dictionary.Add throw. The exception reaches Refresh's handler.
            Dictionary<string, string> keysVal = new Dictionary<string, string>();

            // Empty pieces, such as those from a trailing comma, are skipped. A key written
            // without "=" is stored with an empty value.
            foreach (string pairStr in paraAry)
            {
                if (!string.IsNullOrEmpty(pairStr))
                {
                    string pairStrTemp = pairStr.Trim();
                    string val = string.Empty;
                    // Only the text between the first and second "=" becomes the value. For
                    // example "a=b=c" gives value "b".
                    if (pairStr.Contains("="))
                    {
                        string[] pairArray = pairStr.Split('=');
                        pairStrTemp = pairArray[0].Trim();
                        if (pairArray.Length > 1)
                        {
                            val = pairArray[1].Trim();
                        }
                    }

                    pairStrTemp = pairStrTemp.ToLower();
                    keysVal.Add(pairStrTemp, val);
                }
            }

            // Unknown keys are reported here. The loop below then adds value errors to the same
            // list.
            List<string> errors = ValidateParameters(MpTimeSeriesParameters, keysVal);

            // parse the kvps
            foreach (var kvp in keysVal)
            {
                // The key is already lower-case, and every test below also ignores case.
                string key = kvp.Key;
                string val = kvp.Value;

                // relative, seasonal and intradaystarttime are tested by standalone ifs. They
                // still reach the final else branch below, where none of its tests match.
                if (key.Equals("relative", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Check relative option
                    if (val.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Relative Time
                        timeSeries.RelativeChecked = true;
                    }
                    else if (val.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                    {
                        timeSeries.RelativeChecked = false;
                    }
                    else
                    {
                        errors.Add(val);
                    }
                }

                // Check seasonal analysis option
                if (key.Equals("seasonal", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (val.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Seasonal Analysis
                        timeSeries.SeasonalAnalysisChecked = true;
                    }
                    else if (val.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                    {
                        timeSeries.SeasonalAnalysisChecked = false;
                    }
                    else
                    {
                        errors.Add(val);
                    }
                }

                // Setting either intraday bound turns off AllDayChecked. An empty value is
                // ignored.
                if (key.Equals("intradaystarttime", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Individula intraday time
                    if (val.IsNotNullOrEmpty())
                    {
                        timeSeries.AllDayChecked = false;
                        timeSeries.IntradayFromTime = val;
                    }
                }

                // This test begins the else-if chain that covers the rest of the keys.
                if (key.Equals("intradayendtime", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Individula intraday time
                    if (val.IsNotNullOrEmpty())
                    {
                        timeSeries.AllDayChecked = false;
                        timeSeries.IntradayToTime = val;
                    }
                }
                else if (key.Equals("period", StringComparison.CurrentCultureIgnoreCase) && timeSeries.RelativeChecked)
                {
                    // Period
                    string[] periodParas = val.Split(' ');
                    // "period" is only handled if RelativeChecked is already true when this key is
                    // reached during enumeration. Otherwise the value is ignored without an error.
                    if (val.Equals("All Data"))
                    {
                        timeSeries.SelectedPeriod = "All Data";
                    }
                    else if (periodParas.Length == 2)
                    {
                        int number;
                        // A non-numeric count leaves number at 0, so setErrorValueInfo stores a
                        // RelativeTime of 0, which InitDefaultValues later raises to 1.
                        if (int.TryParse(periodParas[0], out number))
                        {
                            TimePeriod parsedTp;
                            // The maximum depends on the unit text. Exceeding it records an error,
                            // and neither RelativeTime nor SelectedPeriod is changed by that
                            // branch.
                            int maxValue = CurveDateRange.SetNumOfTimePeriodsMaxValue(periodParas[1]);
                            if (number > maxValue)
                            {
                                number = maxValue;
                                errors.Add(val);
                            }
                            else if (Enum.TryParse<TimePeriod>(periodParas[1], true, out parsedTp))
                            {
                                if (parsedTp.ToString().Equals("AllData"))
                                {
                                    timeSeries.TodayChecked = true;
                                }

                                // Enum.TryParse also accepts numeric text such as "42" even when
                                // no member has that value. IsDefined rejects those.
                                if (Enum.IsDefined(typeof(TimePeriod), parsedTp))
                                {
                                    timeSeries.RelativeTime = number;
                                    timeSeries.SelectedPeriod = periodParas[1];
                                }
                                else
                                {
                                    // On any bad period, setErrorValueInfo records the value and
                                    // falls back to Years with the parsed count.
                                    setErrorValueInfo(timeSeries, number, val, errors);
                                }
                            }
                            else
                            {
                                setErrorValueInfo(timeSeries, number, val, errors);
                            }
                        }
                        else
                        {
                            setErrorValueInfo(timeSeries, number, val, errors);
                        }
                    }
                    else
                    {
                        errors.Add(val);
                    }
                }
                else if (key.Equals("forwardperiod", StringComparison.CurrentCultureIgnoreCase) && timeSeries.RelativeChecked && timeSeries.TodayChecked)
                {
                    // Needs both RelativeChecked and TodayChecked to be set already, and takes the
                    // same "N Unit" form as "period".
                    string[] forwardPeriodParas = val.Split(' ');
                    if (forwardPeriodParas.Length == 2)
                    {
                        int number = 0;
                        if (int.TryParse(forwardPeriodParas[0], out number))
                        {
                            TimePeriodForward parsedTp;
                            // Same cap check as "period": over the maximum, the value is only
                            // reported.
                            int maxValue = CurveDateRange.SetNumOfTimePeriodsMaxValue(forwardPeriodParas[1]);
                            if (number > maxValue)
                            {
                                number = maxValue;
                                errors.Add(val);
                            }
                            else if (Enum.TryParse<TimePeriodForward>(forwardPeriodParas[1], true, out parsedTp))
                            {
                                if (Enum.IsDefined(typeof(TimePeriodForward), parsedTp))
                                {
                                    timeSeries.RelativeTimeForward = number;
                                    timeSeries.SelectedPeriodForward = forwardPeriodParas[1];
                                }
                                else
                                {
                                    // setRelativeForwardErrorValueInfo resets RelativeTime (the
                                    // backward count) to 0 and sets the forward unit to Days.
                                    setRelativeForwardErrorValueInfo(timeSeries, val, errors);
                                }
                            }
                            else
                            {
                                setRelativeForwardErrorValueInfo(timeSeries, val, errors);
                            }
                        }
                        else
                        {
                            setRelativeForwardErrorValueInfo(timeSeries, val, errors);
                        }
                    }
                    else
                    {
                        errors.Add(val);
                    }
                }
                else if (key.Equals("asOfDateTime", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The search ignores case, so either "T" or "t" splits the value. The whole
                    // text goes to AsOfTime, the part before the first T to AsOfDateTime, and
                    // AsOfTimeChecked is set.
                    if (val.IndexOf("T", StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        timeSeries.AsOfTimeChecked = true;
                        int pos = val.IndexOf("T", StringComparison.CurrentCultureIgnoreCase);
                        timeSeries.AsOfTime = val;
                        timeSeries.AsOfDateTime = val.Substring(0, pos);
                    }
                    else
                    {
                        timeSeries.AsOfDateTime = val;
                    }

                    timeSeries.AsOfDateTimeChecked = true;
                }
                else if (key.Equals("ShowCorrections", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The key's presence alone turns the option on, whatever its value.
                    // DateHourCross can still turn it off after the loop.
                    timeSeries.ShowCorrections = true;
                }
                else if (key.Equals("ClearWorksheet", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Clear spreadsheet
                    timeSeries.ClearWorksheet = true;
                }
                else if (key.Equals("ref_opt", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Clear cell range
                    timeSeries.ClearCells = true;
                    // ClearCellRange keeps the raw address text. ClearCells resolves it against
                    // the function's sheet at plot time.
                    timeSeries.ClearCellRange = val;
                }
                else if (key.Equals("autofit", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Autofit
                    if (val.Equals("false"))
                    {
                        // Unlike most options here, autofit compares "true" and "false" with case,
                        // so "True" is reported as an error.
                        timeSeries.AutoFit = false;
                    }
                    else if (val.Equals("true"))
                    {
                        timeSeries.AutoFit = true;
                    }
                    else
                    {
                        errors.Add(val);
                    }
                }
                else if (key.Equals("stats", StringComparison.CurrentCultureIgnoreCase))
                {
                    timeSeries.ShowStats = true;
                }
                else if (key.Equals("DecimalPrecision", StringComparison.CurrentCultureIgnoreCase))
                {
                    int precision;
                    // Out-of-range values are clamped to 0 to 15 and still stored, with the
                    // original text reported. Example: "20" stores 15 and adds "20" to errors.
                    if (int.TryParse(val, out precision))
                    {
                        if (precision > 15)
                        {
                            precision = 15;
                            errors.Add(val);
                        }
                        else if (precision < 0)
                        {
                            precision = 0;
                            errors.Add(val);
                        }

                        timeSeries.DecimalPrecision = precision;
                    }
                    else
                    {
                        errors.Add(val);
                    }
                }
                else if (key.Equals("MRVOnly", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Presence alone enables the option; the value is not read.
                    timeSeries.ShowMostRecentValueOnly = true;
                }
                else if (key.Equals("timezone", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Get timezone
                    if (Utility4LDS.BuildTimeZoneStrings4Ui().Contains(val))
                    {
                        // The value must exactly match one of the UI time-zone strings. Any other
                        // value records an error and sets a fixed fallback zone.
                        timeSeries.SelectedTimeZone = val;
                    }
                    else
                    {
                        errors.Add(val);
                        timeSeries.SelectedTimeZone = "America/Chicago";
                    }
                }
                else
                {
                    // Every key not handled above lands here, including the standalone-handled
                    // ones and any unknown keys, which simply match none of the tests.
                    if (key.Equals("lck", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Get Output setting -Offset
                        try
                        {
                            // The format is "row/col", for example "2/3", giving OutputOffRow 2
                            // and OutputOffCol 3. A missing part or non-number is caught, logged
                            // and reported, and OffsetDataSpecified stays unset.
                            string[] arrayStr = val.Split('/');
                            timeSeries.OutputOffRow = int.Parse(arrayStr[0]);
                            timeSeries.OutputOffCol = int.Parse(arrayStr[1]);
                            timeSeries.OffsetDataSpecified = true;
                        }
                        catch (Exception ex)
                        {
                            MIMICShared.Helper.LogError(string.Format("Incorrect lck value {0}", ex));
                            errors.Add(val);
                        }
                    }
                    else if (key.Equals("sort", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Get sort order
                        if (val.Equals("descend", StringComparison.CurrentCultureIgnoreCase))
                        {
                            timeSeries.SortAscending = false;
                        }
                        else if (val.Equals("ascend", StringComparison.CurrentCultureIgnoreCase))
                        {
                            timeSeries.SortAscending = true;
                        }
                        else
                        {
                            errors.Add(val);
                        }
                    }
                    else if (key.Equals("plot", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Plot
                        if (val.Equals("horizontal", StringComparison.CurrentCultureIgnoreCase))
                        {
                            timeSeries.PlotHorizontal = true;
                        }
                        else if (val.Equals("vertical", StringComparison.CurrentCultureIgnoreCase))
                        {
                            timeSeries.PlotHorizontal = false;
                        }
                        else
                        {
                            errors.Add(val);
                        }
                    }
                    else if (key.Equals("DateHourCross", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // DateHourCross Option
                        timeSeries.DateHourCross = true;
                    }
                    else if (key.Equals("DisplayDSTValue", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // DisplayDSTValue Option
                        timeSeries.DisplayDSTValue = true;
                    }
                    else if (key.Equals("DSTbyColumn", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // DisplayDSTValue Option
                        timeSeries.DisplayDSTValuebyRow = false;
                    }
                    else if (key.Equals("HE", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // HE Option
                        timeSeries.DisplayHourEnding = true;
                    }
                    else if (key.Equals("separate", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Get separate option
                        timeSeries.SeparateDateTime = true;
                    }
                    else if (key.Equals("starttime", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Get Fill Time setting - available when Relative Time is checked
                        timeSeries.StartTime = val;
                    }
                    else if (key.Equals("endtime", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Get Fill Time setting - available when Relative Time is checked
                        timeSeries.EndTime = val;
                    }
                    else if (key.Equals("fill", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Get fill option
                        timeSeries.SelectedFillOption = GetSelectedFillOptionDropdownValue(val, errors);
                    }
                    else if (key.Equals("timeUnits", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Get time unit
                        timeSeries.SelectedFillOptionTimeUnits = GetSelectedFillOptionTimeUnitDropdownValue(val, errors);
                    }
                    else if (key.Equals("numUnits", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Get number of time unit
                        try
                        {
                            // A value that does not parse becomes 1 and is reported. The result is
                            // then capped at _fillTimeUnitMaxValue below.
                            timeSeries.SelectedFillOptionNumUnits = int.Parse(val);
                        }
                        catch (Exception ex)
                        {
                            timeSeries.SelectedFillOptionNumUnits = 1;
                            MIMICShared.Helper.LogError(string.Format("Incorrect numUnits value {0}", ex));                           
                            errors.Add(val);
                        }

                        // The cap is 100 or 1000, depending on the last "timeUnits" value parsed.
                        // A "timeUnits" key enumerated after this one does not change the check
                        // already made here.
                        if (timeSeries.SelectedFillOptionNumUnits > _fillTimeUnitMaxValue)
                        {
                            timeSeries.SelectedFillOptionNumUnits = _fillTimeUnitMaxValue;
                            errors.Add(val);
                        }
                    }
                    else if (key.Equals("tpDays", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Force Trading Pattern (forcedtpDays) option
                        timeSeries.ForceTradingPatternDays = true;

                        try
                        {
                            // Only "5" or "7" are accepted. Anything else falls back to 7 and is
                            // reported, but ForceTradingPatternDays stays true.
                            if (val.Equals("7") || val.Equals("5"))
                            {
                                timeSeries.TradingPatternDays = int.Parse(val);
                            }
                            else
                            {
                                throw new Exception("value not equal 5 or 7");
                            }
                        }
                        catch (Exception ex)
                        {
                            timeSeries.TradingPatternDays = 7;
                            MIMICShared.Helper.LogError(string.Format("Incorrect tpDays value {0}", ex));                            
                            errors.Add(val);
                        }
                    }
                    else if (key.Equals("formulas", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Get formulas option
                        timeSeries.ContainsFormulas = true;
                    }
                }
            }

            // Date/hour cross and hour-ending layouts need date and time in separate cells, except
            // in seasonal mode.
            if (timeSeries.DateHourCross || timeSeries.DisplayHourEnding)
            {
                if (!timeSeries.SeasonalAnalysisChecked)
                {
                    timeSeries.SeparateDateTime = true;
                }
            }

            // The date/hour cross layout and the corrections view are not combined; date/hour
            // cross takes precedence.
            if (timeSeries.DateHourCross)
            {
                timeSeries.ShowCorrections = false;
            }

            // Overwrites any earlier ParameterError on every call that got past the empty-string
            // check.
            timeSeries.ParameterError = BuildIlegalParaErrorMessage(errors);
        }

        /// <summary>
        /// getting key value to parse from xl parameter
        /// </summary>
        /// <param name="timeSeries">market data file component</param>
        /// <param name="paraArray">the array of parameters</param>
        /// <param name="wrk">the work book</param>
        /// <param name="sheets">the worksheets</param>
        private static void ParseKvp(MpTimeSeries timeSeries, string[] paraArray, Workbook wrk, Sheets sheets)
        {
            // The end-date argument is passed as raw text for the "today" test. The option string,
            // by contrast, is resolved through the workbook first.
            string endDateStr = paraArray[3];
            string kvp = string.Empty;
            // Only a sixth argument carries options; with five arguments the kvp stays empty.
            if (paraArray.Length >= 6)
            {
                kvp = paraArray[5].GetValueFromStringOrExcel(null, wrk, sheets, true, false);
            }

            ParseKvp(timeSeries, endDateStr, kvp);
        }

        /// <summary>
        /// The following part is private page handle functions
        /// </summary>
        /// <param name="timeSeries">The time series model</param>
        /// <param name="value">The value</param>
        /// <param name="errors">The error list</param>
        private static void setRelativeForwardErrorValueInfo(MpTimeSeries timeSeries, string value, List<string> errors)
        {
            // Records the bad value, resets the backward RelativeTime to 0 and sets the forward
            // unit to Days.
            errors.Add(value);
            timeSeries.RelativeTime = 0;
            timeSeries.SelectedPeriodForward = TimePeriodForward.Days.ToString();
        }

        /// <summary>
        /// The following part is private page handle functions
        /// </summary>
        /// <param name="timeSeries">The time series model</param>
        /// <param name="relativeValue">The relative vlaue</param>
        /// <param name="value">The value</param>
        /// <param name="errors">The error list</param>
        private static void setErrorValueInfo(MpTimeSeries timeSeries, int relativeValue, string value, List<string> errors)
        {
            // Records the bad value, keeps the parsed count as RelativeTime and sets the period
            // unit to Years.
            errors.Add(value);
            timeSeries.RelativeTime = relativeValue;
            timeSeries.SelectedPeriod = TimePeriod.Years.ToString();
        }

        /// <summary>
        /// This is for private use
        /// </summary>
        /// <param name="timeUnit">The time unit string</param>
        /// <param name="errors">The error list</param>
        /// <returns>The return result</returns>
        private static string GetSelectedFillOptionTimeUnitDropdownValue(string timeUnit, List<string> errors)
        {
            // Every call first resets the shared numUnits cap to 100. Only the month, quarter and
            // year branches raise it to 1000.
            _fillTimeUnitMaxValue = 100;
            // An empty unit is accepted silently as Days. An unknown unit also becomes Days, but
            // is reported.
            if (string.IsNullOrWhiteSpace(timeUnit))
            {
                return "Days";            
            }
            else if (timeUnit.Equals("Minutes", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Minutes";                
            }
            else if (timeUnit.Equals("Hours", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Hours";                
            }
            else if (timeUnit.Equals("Days", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Days";                
            }
            else if (timeUnit.Equals("Weeks", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Weeks";                
            }
            else if (timeUnit.Equals("Months", StringComparison.CurrentCultureIgnoreCase))
            {
                // Longer units allow larger counts; "numUnits" is capped at 1000 instead of 100.
                _fillTimeUnitMaxValue = 1000;
                return "Months";                
            }
            else if (timeUnit.Equals("Quarters", StringComparison.CurrentCultureIgnoreCase))
            {
                _fillTimeUnitMaxValue = 1000;
                return "Quarters";                
            }
            else if (timeUnit.Equals("Years", StringComparison.CurrentCultureIgnoreCase))
            {
                _fillTimeUnitMaxValue = 1000;
                return "Years";                
            }
            else
            {
                errors.Add(timeUnit);
                return "Days";                
            }
        }

        /// <summary>
        /// This is for private use
        /// </summary>
        /// <param name="fillOptionVariable">The fill option variable</param>
        /// <param name="errors">The error list</param>
        /// <returns>The return result</returns>
        private static string GetSelectedFillOptionDropdownValue(string fillOptionVariable, List<string> errors)
        {
            // Maps the short option values to the labels used by the fill drop-down. For example
            // "forward" becomes "Fill Forward". Empty input gives "No Fill" with no error; unknown
            // input gives "No Fill" and is reported.
            if (string.IsNullOrWhiteSpace(fillOptionVariable))
            {
                return "No Fill";
            }
            else if (fillOptionVariable.Equals("skipAllNans", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Skip All NaN's";                
            }
            else if (fillOptionVariable.Equals("skipAnyNans", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Skip Any NaN's";                
            }
            else if (fillOptionVariable.Equals("blank", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Fill Blank";                
            }
            else if (fillOptionVariable.Equals("zero", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Fill Zero";                
            }
            else if (fillOptionVariable.Equals("forward", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Fill Forward";                
            }
            else if (fillOptionVariable.Equals("fillend", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Fill End";
            }
            else if (fillOptionVariable.Equals("backward", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Fill Backward";                
            }
            else if (fillOptionVariable.Equals("Nan", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Fill NaN";                
            }
            else
            {
                // The raw text, not the key, is what is added to errors.
                errors.Add(fillOptionVariable);
                return "No Fill";
            }
        }

        /// <summary>
        /// A null range makes the call a no-op. Otherwise the work is handed to ShowTSwChange,
        /// which decides whether to queue it as a macro.
        /// </summary>
        private static void ShowChangesData(Range rng, MpTimeSeries timeSeries, bool isRefresh)
        {
            if (rng == null)
            {
                return;
            }

            ShowTSwChange(rng, timeSeries, isRefresh);
        }

        /// <summary>
        /// Plots the corrections view. It merges the chunked responses with metadata and resets the
        /// sheet as configured, then formats dates and applies the date/hour or seasonal layout,
        /// rotating everything for horizontal plots. It then writes headers, data, formula and
        /// as-of stamp, and paints the change masks.
        /// </summary>
        private static void PlotChangesData(Range rng, MpTimeSeries timeSeries, bool isRefresh)
        {
            // Returns the data array with its two boolean masks. Those masks must stay the same
            // shape as the data through every step below.
            ProcessedDataForCorrectionsChanges dataProcessed = ExcelDataService.MergeDataWithMetaDataIfNeeded4Changes(timeSeries);
            // Fewer than two rows counts as no data. ErrorMsg is set and Refresh writes it as a
            // cell comment.
            if (dataProcessed == null || dataProcessed.Data == null || dataProcessed.RowCount < 2)
            {
                timeSeries.ErrorMsg = "No Data Returned";
                return;
            }

            // 'Chunk and merge' support, merge meta-data if needed
            object[,] dataArray = new object[dataProcessed.RowCount, dataProcessed.ColCount];
            // outputRow and outputCol are the function cell's position. The data position is
            // worked out from these plus any offsets.
            int outputRow = rng.GetRow();
            int outputCol = rng.GetColumn();
            int offsetRow = 0;
            int offsetCol = 0;
            Worksheet sheet = rng.GetWorksheet();

            // If 'offsets' are specified
            ExcelDataService.GetOutputOffSet(timeSeries, outputCol, outputRow, ref offsetCol, ref offsetRow);

            // Write into spreadsheet, notice that we are dealing data from top-left to bottom-right unless plot is
            // horizontal. If it is, we rotate (shift) the array first
            string formula = GetFormulaWithReset(timeSeries, rng);
            
            // Process data
            ExcelDataServiceBase.AppendTimeZoneIfExists(dataProcessed.Data, timeSeries.SelectedTimeZone);
            // Both arrays are passed by reference because this step may replace them.
            DateFormattingService.AdjustDateFormat(timeSeries, ref dataProcessed.Data, ref dataArray);

            // The date/hour cross layout builds its own masks from scratch (null inputs). The
            // seasonal layout below reshapes the existing ones instead.
            if (timeSeries.DateHourCross)
            {
                Tuple<object[,], object[,], bool[,], bool[,]> data = ExcelDataService.ArrayDataForHourlyTableVertical(timeSeries, dataProcessed.Data, dataArray, null, null);
                dataProcessed.Data = data.Item1;
                dataArray = data.Item2;
                dataProcessed.Coordinates4Highlight = data.Item3;
                dataProcessed.Coordinates4Coloring = data.Item4;
            }
            else if (timeSeries.SeasonalAnalysisChecked)
            {
                Tuple<object[,], object[,], bool[,], bool[,]> data =
                    ExcelDataService.ArrayDataForSeasonalData(timeSeries, dataProcessed.Data, dataArray, 
                    dataProcessed.Coordinates4Highlight, dataProcessed.Coordinates4Coloring);
                dataProcessed.Data = data.Item1;
                dataArray = data.Item2;
                dataProcessed.Coordinates4Highlight = data.Item3;
                dataProcessed.Coordinates4Coloring = data.Item4;
            }

            // All four arrays are rotated together, so the colour masks still line up cell for
            // cell with the rotated data.
            if (timeSeries.PlotHorizontal)
            {
                dataProcessed.Data = MIMICShared.Helper.RotateArray(dataProcessed.Data);
                dataArray = MIMICShared.Helper.RotateArray(dataArray);
                dataProcessed.Coordinates4Highlight = MIMICShared.Helper.RotateArray(dataProcessed.Coordinates4Highlight);
                dataProcessed.Coordinates4Coloring = MIMICShared.Helper.RotateArray(dataProcessed.Coordinates4Coloring);
            }

            // Plot 'headers' to spreadsheet
            int count = timeSeries.GrossSymbols.Count();

            // 'offsets' support.
            int offRow = timeSeries.OffsetDataSpecified ? 0 : offsetRow;
            // With an explicit lck offset the headers stay at the function cell without offset,
            // while the data below still uses offsetRow and offsetCol.
            int offCol = timeSeries.OffsetDataSpecified ? 0 : offsetCol;
            List<string> newColsRefList = PlotHeadersToSpreadsheet(timeSeries, rng, offRow, offCol);

            // The data starts three cells past the function cell, after the three header lines.
            // Example: vertical, function at row 5, no offsets gives data from row 8; horizontal
            // gives data from column +3.
            int plotOffsetRow = timeSeries.PlotHorizontal ? outputRow + offsetRow : outputRow + 3 + offsetRow;
            int plotOffsetCol = timeSeries.PlotHorizontal ? outputCol + 3 + offsetCol : outputCol + offsetCol;

            PlotDataToSpreadsheet(sheet, dataProcessed.Data, dataArray, plotOffsetRow, plotOffsetCol, offsetRow, offsetCol, timeSeries, newColsRefList);

            // The formula is written after the headers, because it refers to the header addresses
            // PlotHeadersToSpreadsheet just stored.
            SetFormulaForRange(rng, formula, timeSeries, isRefresh);

            // Display 'As of' date-time stamp on top left corner of the table
            int asOfRothandle = timeSeries.PlotHorizontal ? outputRow + offsetRow : outputRow + 3 - 1 + offsetRow;
            // The stamp goes one row above the data (vertical) or one column before it
            // (horizontal). Example: vertical, function at row 5, column 2 gives the stamp at row
            // 7, column 2.
            int asOfColunmhanlde = timeSeries.PlotHorizontal ? outputCol + 3 + offsetCol - 1 : outputCol + offsetCol;
            SetAsOfDateRange(sheet, timeSeries, asOfRothandle, asOfColunmhanlde);

            // 'Plot Fixed color hightedlight to spreadsheet
            if (timeSeries.PlotHorizontal)
            {
                // The colour origin matches the data origin above, so mask index (0,0) lands on
                // the first data cell.
                HighlightColorChangesData(dataProcessed, sheet, outputRow + offsetRow, outputCol + offsetCol + 3);
            }
            else
            {
                HighlightColorChangesData(dataProcessed, sheet, outputRow + offsetRow + 3, outputCol + offsetCol);
            }

            sheet.Dispose();
        }

        /// <summary>
        /// show time series charts
        /// </summary>
        /// <param name="rng">range</param>
        /// <param name="timeSeries">the time series model</param>
        /// <param name="isRefresh">whether it is refreshing page</param>
        private static void ShowTimeSeriesData(Range rng, MpTimeSeries timeSeries, bool isRefresh)
        {
            if (rng == null)
            {
                return;
            }

            ShowTsData(rng, timeSeries, isRefresh);
        }

        /// <summary>
        /// plot time series charts
        /// </summary>
        /// <param name="rng">range</param>
        /// <param name="timeSeries">the time series model</param>
        /// <param name="isRefresh">whether it is refreshing page</param>
        private static void PlotTimeSeriesData(Range rng, MpTimeSeries timeSeries, bool isRefresh)
        {
            // A null merge result ends the plot silently.
            object[,] dataArray = ExcelDataService.MergeDataWithMetaDataIfNeed(timeSeries);
            if (dataArray == null)
            {
                return;
            }

            // May record an empty-data condition on the model, but plotting continues with the
            // array either way.
            ExcelDataService.CheckEmptyData(timeSeries, dataArray);

            // 'Chunk and merge' support, merge meta-data if needed
            object[,] bodyData = new object[dataArray.GetUpperBound(0) + 1, dataArray.GetUpperBound(1) + 1];
            // Same position logic as PlotChangesData, without the highlight masks.
            int outputRow = rng.GetRow();
            int outputCol = rng.GetColumn();
            int offsetRow = 0;
            int offsetCol = 0;
            Worksheet sheet = rng.GetWorksheet();

            // If 'offsets' are specified
            ExcelDataService.GetOutputOffSet(timeSeries, outputCol, outputRow, ref offsetCol, ref offsetRow);

            // Process data
            string formula = GetFormulaWithReset(timeSeries, rng);
            int offset = timeSeries.DateHourCross ? 3 : 3;
            // Time-zone text is added to the data before date formatting, so the formatted array
            // includes it.
            ExcelDataServiceBase.AppendTimeZoneIfExists(dataArray, timeSeries.SelectedTimeZone);
            DateFormattingService.AdjustDateFormat(timeSeries, ref dataArray, ref bodyData);

            // Both layouts are given null masks here, and the masks they return are discarded,
            // because this view has no change highlighting.
            if (timeSeries.DateHourCross)
            {
                Tuple<object[,], object[,], bool[,], bool[,]> data = ExcelDataService.ArrayDataForHourlyTableVertical(timeSeries, dataArray, bodyData, null, null);
                dataArray = data.Item1;
                bodyData = data.Item2;
            }
            else if (timeSeries.SeasonalAnalysisChecked)
            {
                Tuple<object[,], object[,], bool[,], bool[,]> data = ExcelDataService.ArrayDataForSeasonalData(timeSeries, dataArray, bodyData, null, null);
                dataArray = data.Item1;
                bodyData = data.Item2;
            }

            // Only the two data arrays are rotated; there are no masks in this view.
            if (timeSeries.PlotHorizontal)
            {
                dataArray = MIMICShared.Helper.RotateArray(dataArray);
                bodyData = MIMICShared.Helper.RotateArray(bodyData);
            }

            // Plot 'headers' to spreadsheet
            int count = timeSeries.GrossSymbols.Count();

            // 'offsets' support.
            int offRow = timeSeries.OffsetDataSpecified ? 0 : offsetRow;
            // With an explicit lck offset the headers ignore the offsets, as in the corrections
            // view.
            int offCol = timeSeries.OffsetDataSpecified ? 0 : offsetCol;
            List<string> newColsRefList = PlotHeadersToSpreadsheet(timeSeries, rng, offRow, offCol);

            // offset is 3 in both cases: the data starts past the three header lines.
            int plotOffsetRow = timeSeries.PlotHorizontal ? outputRow + offsetRow : outputRow + offset + offsetRow;
            int plotOffsetCol = timeSeries.PlotHorizontal ? outputCol + offset + offsetCol : outputCol + offsetCol;

            // newColsRefList is the column list as written in the headers, seasonally expanded
            // when needed.
            PlotDataToSpreadsheet(sheet, dataArray, bodyData, plotOffsetRow, plotOffsetCol, offsetRow, offsetCol, timeSeries, newColsRefList);

            SetFormulaForRange(rng, formula, timeSeries, isRefresh);

            // Display 'As of' date-time stamp on top left corner of the table
            int asOfRothandle = timeSeries.PlotHorizontal ? outputRow + offsetRow : outputRow + 3 - 1 + offsetRow;
            int asOfColunmhanlde = timeSeries.PlotHorizontal ? outputCol + 3 + offsetCol - 1 : outputCol + offsetCol;
            SetAsOfDateRange(sheet, timeSeries, asOfRothandle, asOfColunmhanlde);

            // Only the worksheet is disposed here. The caller owns rng.
            sheet.Dispose();
        }

        /// <summary>
        /// Show time series data
        /// </summary>
        /// <param name="rng">input range</param>
        /// <param name="timeSeries">The market data file</param>
        /// <param name="isRefresh">True isRefresh</param>
        private static void ShowTsData(Range rng, MpTimeSeries timeSeries, bool isRefresh)
        {
            // On a refresh the plot is queued as a macro and this thread blocks until the macro
            // signals or 30 minutes (1,800,000 ms) pass. The queued macro runs on Excel's main
            // thread, so the wait can only end early when this is called from another thread.
            // Outside a refresh the plot runs directly.
            if (isRefresh)
            {
                AutoResetEvent flag4Plot = new AutoResetEvent(false);
                // Exceptions inside the macro are logged and written as a comment on the cell.
                // They are not passed back to the waiting thread.
                ExcelAsyncUtil.QueueAsMacro(() =>
                {
                    try
                    {
                        PlotTimeSeriesData(rng, timeSeries, true);
                    }
                    catch (Exception innerEx)
                    {
                        MIMICShared.Helper.LogError(innerEx);
                        rng.AddCommentToRange(innerEx.Message, true, false);
                    }
                    finally
                    {
                        // Set in finally, so the waiting thread is released even when plotting
                        // throws.
                        flag4Plot.Set();
                    }
                });
                // The return value is ignored: after the timeout the refresh goes on even if the
                // plot is still pending.
                flag4Plot.WaitOne(30 * 60 * 1000); // waiting for at most half hour
            }
            else
            {
                PlotTimeSeriesData(rng, timeSeries, false);
            }
        }
        
        /// <summary>
        /// Show time series data
        /// </summary>
        /// <param name="rng">input range</param>
        /// <param name="timeSeries">The market data file</param>
        /// <param name="isRefresh">True isRefresh</param>
        private static void ShowTSwChange(Range rng, MpTimeSeries timeSeries, bool isRefresh)
        {
            // Same queue-and-wait pattern as ShowTsData, for the corrections view.
            if (isRefresh)
            {
                AutoResetEvent flag4Plot = new AutoResetEvent(false);
                ExcelAsyncUtil.QueueAsMacro(() =>
                {
                    try
                    {
                        PlotChangesData(rng, timeSeries, true);
                    }
                    catch (Exception innerEx)
                    {
                        MIMICShared.Helper.LogError(innerEx);
                        rng.AddCommentToRange(innerEx.Message, true, false);
                    }
                    finally
                    {
                        flag4Plot.Set();
                    }
                });
                flag4Plot.WaitOne(30 * 60 * 1000); // waiting for at most half hour
            }
            else
            {
                PlotChangesData(rng, timeSeries, false);
            }
        }

        /// <summary>
        /// Splits formula references out of the parallel lists (through FindHiddenItems) and
        /// rebuilds their referenced items. Each one whose name is not already a column is
        /// re-inserted as a "(Hidden)" column, with all three lists changed in place. It then sorts
        /// the lists by function letter and returns true. Outside seasonal mode it needs non-null
        /// lists and formulas enabled. It returns false when there is nothing to recover.
        /// </summary>
        public static bool RecoverHiddenColumns(bool seasonalAnalysisChecked, bool containsFormulas, List<string> grossSymbols, List<string> grossCols, List<string> grossFeeds)
        {
            // In seasonal mode the formula and null checks are skipped, and recovery is always
            // attempted.
            if (!seasonalAnalysisChecked)
            {
                if (grossSymbols == null || grossCols == null || !containsFormulas)
                {
                    return false;
                }
            }

            // FindHiddenItems also rewrites the three lists in place, so they change even when
            // this method later returns false.
            List<Tuple<string, string, string>> formulaInfoList = FindHiddenItems(grossFeeds, grossSymbols, grossCols);
            if (formulaInfoList.Count <= 0)
            {
                return false;
            }

            // Keys are formula names. Each value holds feed, symbol and column text (Item1, Item2,
            // Item3) for one hidden column.
            Dictionary<string, Tuple<string, string, string>> referenceInfo = ExcelDataService.RecoverCombinedFormulaReferenceInfo(formulaInfoList);

            // 从grossCols中获取已存在的列名
            HashSet<string> existingFormulaNames = new HashSet<string>();
            // Existing names are the text before the first "|" and, within that, before any "=",
            // trimmed. Example: "A=stdev|x" gives "A". Columns without "|" add nothing.
            foreach (var col in grossCols)
            {
                if (col != null)
                {
                    int separatorIndex = col.IndexOf("|");
                    if (separatorIndex != -1)
                    {
                        string name = col.Substring(0, separatorIndex);
                        int equalIndex = name.IndexOf("=");
                        if (equalIndex != -1)
                        {
                            name = name.Substring(0, equalIndex);
                        }
                        name = name.Trim();
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            existingFormulaNames.Add(name);
                        }
                    }
                }
            }

            // counter counts every reference visited; offsetCounter counts the ones inserted at a
            // position. Their sum is the next insert index.
            int counter = 0;
            int offsetCounter = 0;
            // Insertion order follows the dictionary. The final sort fixes the order whenever
            // every column has a function letter.
            foreach (KeyValuePair<string, Tuple<string, string, string>> info in referenceInfo)
            {
                string key = info.Key;

                // 优化：使用HashSet快速判断列是否已存在
                if (existingFormulaNames.Contains(key))
                {
                    counter++;
                    continue;
                }

                Tuple<string, string, string> value = info.Value;

                int totalCounter = counter + offsetCounter;
                // Inserts at the running index when all three lists are long enough. Otherwise it
                // inserts at index 0; SortbyFunctionLetter can reorder that afterwards.
                if (grossSymbols.Count > totalCounter && grossCols.Count > totalCounter && grossFeeds.Count > totalCounter)
                {
                    grossSymbols.Insert(totalCounter, value.Item2);
                    grossCols.Insert(totalCounter, key + "(Hidden)" + "|" + value.Item3);
                    grossFeeds.Insert(totalCounter, value.Item1);
                    offsetCounter++;
                }
                else
                {
                    grossSymbols.Insert(0, value.Item2);
                    grossCols.Insert(0, key + "(Hidden)" + "|" + value.Item3);
                    grossFeeds.Insert(0, value.Item1);
                }

                counter++;
            }

            // Sorting only takes effect when every column contains "|" with a non-empty letter
            // before it. Otherwise the insertion order stays.
            SortbyFunctionLetter(grossSymbols, grossCols, grossFeeds);
            return true;
        }

        /// <summary>
        /// Applies the list-based recovery to the model. It copies the three lists and writes them
        /// back only when something was recovered. Any in-place rewrite by FindHiddenItems in a
        /// call that returns false is therefore discarded.
        /// </summary>
        private static void RecoverHiddenColumns(MpTimeSeries timeSeries)
        {
            List<string> grossSymbols = timeSeries.GrossSymbols.ToList();
            List<string> grossCols = timeSeries.GrossColsMetaCols.ToList();
            List<string> grossFeeds = timeSeries.SymbolFeeds.ToList();
            // The copies are rewritten in place by the call, so they hold the new lists whenever
            // it returns true.
            if (RecoverHiddenColumns(timeSeries.SeasonalAnalysisChecked, timeSeries.ContainsFormulas, grossSymbols, grossCols, grossFeeds))
            {
                timeSeries.GrossSymbols = grossSymbols;
                timeSeries.GrossColsMetaCols = grossCols;
                timeSeries.SymbolFeeds = grossFeeds;
            }
        }

        /// <summary>
        /// Scans the parallel lists for formula columns. A formula column has a non-empty feed, a
        /// symbol containing both "[" and "]", and a column split by "|" into enough parts. Each
        /// one is replaced in place by a name-only column with empty symbol and feed, and returned
        /// as a tuple of feed, symbol and column display text. All other entries are copied through
        /// as they are.
        /// </summary>
        public static List<Tuple<string, string, string>> FindHiddenItems(List<string> grossFeeds, List<string> grossSymbols, List<string> grossCols)
        {
            List<Tuple<string, string, string>> functionInfoList = new List<Tuple<string, string, string>>();
            List<string> newGrossSymbols = new List<string>();
            List<string> newGrossCols = new List<string>();
            List<string> newGrossFeeds = new List<string>();
            // counter indexes the columns and feeds alongside the symbol being read.
            int counter = 0;
            foreach (string grossSymbol in grossSymbols)
            {
                // Symbols with no matching column or feed are skipped and not copied. The
                // rewritten lists are therefore only as long as the shortest of the three.
                if (grossCols.Count() <= counter || grossFeeds.Count() <= counter)
                {
                    counter++;
                    continue;
                }

                string grossFeed = grossFeeds.ElementAt(counter);
                string grossCol = grossCols.ElementAt(counter);
                // An entry needs a non-empty symbol, a non-empty feed and both brackets in the
                // symbol to count as a formula. Anything else is copied through unchanged.
                if (string.IsNullOrWhiteSpace(grossSymbol) || string.IsNullOrWhiteSpace(grossFeed) || !grossSymbol.Contains('[') || !grossSymbol.Contains(']'))
                {
                    newGrossSymbols.Add(grossSymbol);
                    newGrossFeeds.Add(grossFeed);
                    newGrossCols.Add(grossCol);
                    counter++;
                    continue;
                }
                else
                {
                    // colName and displayColName start as the whole column text and are narrowed
                    // below, depending on whether the first part holds "=".
                    string[] colArray = grossCol.Split('|');
                    string colName = grossCol;
                    string displayColName = grossCol;
                    // A first part without "=" is treated as a name given by the user. The cases
                    // depend on how many "|" parts there are.
                    if (!colArray[0].Contains("="))
                    {
                        // user assigned formula name
                        if (colArray.Count() <= 1)
                        {
                            newGrossSymbols.Add(grossSymbol);
                            newGrossFeeds.Add(grossFeed);
                            newGrossCols.Add(grossCol);
                            counter++;
                            continue;
                        }
                        else if (colArray.Count() == 2)
                        {
                            // [IBM.N] statDev|li around statDev 3
                            newGrossSymbols.Add(grossSymbol);
                            newGrossFeeds.Add(grossFeed);
                            // With exactly two parts the column is only renamed to "name=rest" and
                            // stays visible; it is not returned as hidden.
                            colName = colArray[0] + "=" + colArray[1]; // update the name, remove the function part
                            newGrossCols.Add(colName);
                            counter++;
                            continue;
                        }
                        else
                        {
                            // [IBM.N] statDev|ll around 3|ll avg true
                            colName = colArray[0] + "=" + colArray[1]; // update the name, remove the function part
                            // With three or more parts, the first two become the name and the
                            // remainder is the display text. Example: "statDev|ll around 3|ll avg
                            // true" gives name "statDev=ll around 3" and display "ll avg true".
                            displayColName = grossCol.Substring(colName.Length + 1);
                        }
                    }
                    else
                    {
                        // system assigned formula name
                        if (colArray.Count() <= 1)
                        {
                            newGrossSymbols.Add(grossSymbol);
                            newGrossFeeds.Add(grossFeed);
                            newGrossCols.Add(grossCol);
                            counter++;
                            continue;
                        }
                        else
                        {
                            // system assigned formula name, remove the function part
                            colName = colArray[0];
                            // The first part already contains "=", so it is the whole name. The
                            // display text is everything after the first "|"; for example
                            // "A=x|rest" gives display "rest".
                            displayColName = grossCol.Substring(colName.Length + 1);
                        }
                    }

                    // The formula's slot is kept with empty symbol and feed, so index positions in
                    // the three lists stay aligned.
                    newGrossSymbols.Add(string.Empty);
                    newGrossFeeds.Add(string.Empty);
                    newGrossCols.Add(colName);
                    functionInfoList.Add(new Tuple<string, string, string>(grossFeed, grossSymbol, displayColName));
                    counter++;
                    continue;
                }
            }

            // The caller's lists are replaced in place rather than returned.
            grossSymbols.Clear();
            grossSymbols.AddRange(newGrossSymbols);

            grossFeeds.Clear();
            grossFeeds.AddRange(newGrossFeeds);

            grossCols.Clear();
            grossCols.AddRange(newGrossCols);
            return functionInfoList;
        }

        /// <summary>
        /// Reorders the three parallel lists together by each column's function letter. The letter
        /// is the text before the first "|" with "(Hidden)" removed. Shorter letters come first,
        /// then letters of equal length in string order. Example: B, AA, A gives A, B, AA. Nothing
        /// happens for null lists, unequal counts, or any column lacking "|" or a letter.
        /// </summary>
        public static void SortbyFunctionLetter(List<string> grossSymbols, List<string> grossCols, List<string> grossFeeds)
        {
            if (grossSymbols == null || grossCols == null || grossFeeds == null)
            {
                return;
            }

            // Unequal lengths would break the index pairing, so the lists are left as they are.
            if (grossSymbols.Count != grossCols.Count || grossCols.Count != grossFeeds.Count)
            {
                return;
            }

            List<Tuple<string, string, string, string>> tuples = new List<Tuple<string, string, string, string>>();
            for (int i = 0; i < grossCols.Count; i++)
            {
                string column = grossCols[i];
                // A single unsuitable column stops the method before the lists are cleared, so all
                // three stay as they were.
                int splitter = column.IndexOf('|');
                if (splitter == -1)
                {
                    return;
                }

                string functionLetter = column.Substring(0, splitter);
                // Hidden columns sort by the same letter as their visible form.
                functionLetter = functionLetter.Replace("(Hidden)", "");
                if (string.IsNullOrWhiteSpace(functionLetter))
                {
                    return;
                }

                Tuple<string, string, string, string> function = new Tuple<string, string, string, string>(functionLetter, grossSymbols[i], grossCols[i], grossFeeds[i]);
                tuples.Add(function);
            }

            // Ordering by length first keeps multi-letter codes after all single letters: Z comes
            // before AA.
            List<Tuple<string, string, string, string>> sortedTuples = tuples.OrderBy(o => o.Item1.Length).ThenBy(o => o.Item1).ToList();
            grossSymbols.Clear();
            grossCols.Clear();
            grossFeeds.Clear();

            foreach (Tuple<string, string, string, string> sortedTuple in sortedTuples)
            {
                grossSymbols.Add(sortedTuple.Item2);
                grossCols.Add(sortedTuple.Item3);
                grossFeeds.Add(sortedTuple.Item4);
            }
        }

        /// <summary>
        /// Groups the parallel symbols, feeds and columns lists into MpTimeSeriesSymbols entries. A
        /// position with an empty symbol or feed starts a formula entry. A position with a symbol
        /// starts a new symbol entry unless it has the same symbol and feed as the current entry
        /// and a column named "insertTimes". Returns null when there are no symbols or fewer
        /// columns than symbols.
        /// </summary>
        private static IList<MpTimeSeriesSymbols> GetSymbolColumns(MpTimeSeries timeSeries)
        {
            // The null-conditional lets a null model return null instead of throwing.
            if (timeSeries?.GrossSymbols == null || timeSeries.GrossColsMetaCols == null)
            {
                return null;
            }

            List<string> symbols = timeSeries.GrossSymbols.ToList();
            List<string> columns = timeSeries.GrossColsMetaCols.ToList();
            List<string> feeds = timeSeries.SymbolFeeds.ToList();

            // Columns may outnumber symbols, but only the first symbols.Count positions are read.
            // Feeds are indexed by the same positions.
            if (symbols.Count < 1 || columns.Count < symbols.Count)
            {
                return null;
            }

            // Combine a(i) symbols with b(i) columns representation of a symbol's columns, however the representation is over two indexes.
            
            List<MpTimeSeriesSymbols> symbolColumnList = new List<MpTimeSeriesSymbols>();
            // A blank starting entry. It is never added to the result, because i is 0 the first
            // time a new entry replaces it.
            MpTimeSeriesSymbols symbolColumn = new MpTimeSeriesSymbols { DisplayStr = string.Empty };
            string currentFeed = string.Empty;
            // Every iteration may close the current entry and open a new one. The last entry is
            // added after the loop.
            for (int i = 0; i < symbols.Count; i++)
            {
                string symbol = symbols[i] ?? string.Empty;
                string feed = feeds[i] ?? string.Empty;
                // Field info and the time-average, currency and unit settings all come from the
                // same column text. The formula flag changes how that text is read.
                FeedFields feedFields = ExcelDataService.GetFeedFieldsFromString(columns[i], timeSeries.ContainsFormulas);
                Tuple<TimeAverageUnit, string, string> conversionInfo = ExcelDataServiceBase.GetConversinalParasFromString(columns[i], timeSeries.ContainsFormulas);
                TimeAverageUnit timeAverageUnit = conversionInfo.Item1;
                string currency = conversionInfo.Item2;
                string unit = conversionInfo.Item3;
                string functionLetter = feedFields.FunctionLetter;
                bool isFormulaReferenceHiddenColumn = false;
                // Columns marked "(Hidden)" by RecoverHiddenColumns are flagged here, so later
                // steps can tell recovered formula references apart.
                if (!string.IsNullOrWhiteSpace(columns[i]) && columns[i].Contains("(Hidden)")) // we use this for delete, only hidden columns can be deleted.
                {
                    isFormulaReferenceHiddenColumn = true;
                }

                if (string.IsNullOrEmpty(symbol) || string.IsNullOrEmpty(feed))
                {
                    // At the very beginning, or it is the beginning of a symbol's columns.
                    if (i != 0)
                    {
                        // The entry built so far is added to the result before a new one begins.
                        symbolColumnList.Add(symbolColumn);
                    }

                    // It is a FORMULA!
                    symbolColumn = new MpTimeSeriesSymbols
                    {
                        DisplayStr = feedFields.fieldName,
                        FormulaLetter = functionLetter,
                        KeyValues = new Dictionary<string, string>(),
                        SelectedColumns = new List<FeedFields>(),
                        Description = string.Empty,
                        FeedName = string.Empty,
                        IsFormula = true,
                        TimeAverageUnit = timeAverageUnit,
                        Currency = currency,
                        Unit = unit,
                        IsFormulaReferenceHiddenColumn = isFormulaReferenceHiddenColumn
                    };

                    // A formula entry does not add feedFields to SelectedColumns. Its column text
                    // only gives its DisplayStr and letter.
                    currentFeed = feed;
                }
                else
                {
                    // It is a SYMBOL, but this is new symbol
                    if (!symbolColumn.DisplayStr.Equals(symbol) || !currentFeed.Equals(feed) || !feedFields.fieldDisplayName.Equals("insertTimes", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Example: symbols S, S with the same feed and the second column not
                        // "insertTimes" give two separate S entries. With "insertTimes" as the
                        // second column, both columns join one entry.
                        if (i != 0)
                        {
                            symbolColumnList.Add(symbolColumn);
                        }

                        // The symbol text is parsed into the key/value pairs later used for
                        // metadata lookups and query strings.
                        Dictionary<string, string> keyValues = ExcelDataServiceBase.GetKeyValuesForGrossSymbols(symbol);
                        symbolColumn = new MpTimeSeriesSymbols
                        {
                            DisplayStr = symbol,
                            FormulaLetter = functionLetter,
                            KeyValues = keyValues,
                            Description = string.Empty,
                            FeedName = feed,
                            TimeAverageUnit = timeAverageUnit,
                            Currency = currency,
                            Unit = unit,
                            IsFormulaReferenceHiddenColumn = isFormulaReferenceHiddenColumn
                        };

                        // currentFeed lets the next position compare its feed against the entry
                        // now open.
                        currentFeed = feed;
                    }

                    // Add up the cumulative columns if it belongs to one symbol
                    symbolColumn.SelectedColumns.Add(feedFields);
                }
            }

            // Adds the last open entry. Since symbols holds at least one item, the result is never
            // empty.
            symbolColumnList.Add(symbolColumn);

            return symbolColumnList;
        }
    }
}
