/*
 * Turns a worksheet cell holding a curve-request formula into an MpCurve that is ready to query,
 * then runs the query. RefreshCurve is the entry point. It calls ParseParametersCurve, which reads
 * the formula's five or six arguments (feeds, roots, from date, to date, columns and an optional
 * key=value string) and resolves them through the workbook. It also restores hidden function
 * columns, then builds the preview items and the curve requests. When the preview carries formula
 * rows, BuildBasketControlRows and AddFormula give every row a function letter and tokenise each
 * formula against those letters. Errors found along the way are stored on the curve's result, and
 * RefreshCurve checks them before it fetches any data.
 */
using TORNERO.MarketPlace;
using MIMICShared;
using SelraVik.Class;
using SelraVik.MPTimeSeries.Class;
using SelraVik.Services.Formula;
using SelraVik.Utils;
using SelraVik.ViewModels;
using NetOffice.ExcelApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Unity;
using Utilities;
using Utilities.Conversions;

namespace SelraVik.Services
{
    /// <summary>
    /// Static helpers only; every member works on an MpCurve passed in, so the class itself holds
    /// no per-curve state.
    /// </summary>
    public class ExcelServiceCurve : ExcelServiceBase
    {
        /// <summary>
        /// Allowed option keys for the key=value argument, all stored in lower case because
        /// ParseKvpCurve lowercases each key before validating it against this set.
        /// </summary>
        private static readonly HashSet<string> MpCurveParameters;
        /// <summary>
        /// Fills MpCurveParameters once per process; a new option handled in ParseKvpCurve must
        /// also be added here or ValidateParameters will report it as illegal.
        /// </summary>
        static ExcelServiceCurve()
        {
            MpCurveParameters = new HashSet<string>();
            MpCurveParameters.Add("ref_opt".ToLower());
            MpCurveParameters.Add("loc".ToLower());
            MpCurveParameters.Add("starttime".ToLower());
            MpCurveParameters.Add("endtime".ToLower());
            MpCurveParameters.Add("sort".ToLower());
            MpCurveParameters.Add("contracts".ToLower());
            MpCurveParameters.Add("plot".ToLower());
            MpCurveParameters.Add("compactplot".ToLower());
            MpCurveParameters.Add("autofit".ToLower());
            MpCurveParameters.Add("DisplayContinuousContracts".ToLower());
            MpCurveParameters.Add("DecimalPrecision".ToLower());
            MpCurveParameters.Add("DateHourCross".ToLower());
            MpCurveParameters.Add("HE".ToLower());
            MpCurveParameters.Add("IncludeWeekend".ToLower());
            MpCurveParameters.Add("separate".ToLower());
            MpCurveParameters.Add("descend".ToLower());
            MpCurveParameters.Add("sort_transdate".ToLower());
            MpCurveParameters.Add("ClearWorksheet".ToLower());
            MpCurveParameters.Add("DisplayNaN".ToLower());
            MpCurveParameters.Add("CurveMethodArbitrageFree".ToLower());
            MpCurveParameters.Add("CurveMethodArbitrageFreeBasic".ToLower());
            MpCurveParameters.Add("relative".ToLower());
            MpCurveParameters.Add("step".ToLower());
            MpCurveParameters.Add("period".ToLower());
        }
        /// <summary>
        /// Returns a queried curve, or null when the cell formula could not be turned into a valid
        /// request; exceptions are written as a comment on the cell rather than thrown.
        /// </summary>
        public static MpCurve RefreshCurve(Range range, Workbook wrk, Sheets wrksheets)
        {
            try
            {
                // The curve is built from the cell and then filled in by ParseParametersCurve,
                // which may return early and leave it only partly set.
                MpCurve timeSeries = new MpCurve(range);
                ParseParametersCurve(timeSeries, range, wrk, wrksheets);
                // These two texts are exactly the messages ShowMessageForDateTimeVerify adds to
                // ErrorMsgCs, so changing the wording there means changing it here too, or an
                // invalid date range will still be queried.
                if (timeSeries == null || timeSeries.result.ErrorMsgCs.Contains("FromDate should be set earlier than ToDate!") || timeSeries.result.ErrorMsgCs.Contains("Please only submit less than 1 year of curve"))
                {
                    return null;
                }
                // Parameter errors collected by getErrorMsg or ParseKvpCurve are shown on the
                // range and stop the refresh before any request is sent.
                if (StringUtil.IsNotNullOrEmpty(timeSeries.result.ParameterError))
                {
                    DispalyParameterError(timeSeries.result.ParameterError, range, false);
                    return null;
                }
                // Formula rows need their tokens and letters resolved before the data query,
                // because PopulateSymbolizedFormulaTokens rebuilds the preview assembly and the
                // request list.
                if (timeSeries.result.previewItems != null)
                {
                    PopulateSymbolizedFormulaTokens(timeSeries);
                }
                // Runs the preview-item updates first, then the curve query itself, both
                // synchronously on the calling thread.
                GetData4Refresh(timeSeries);
                DispalyParameterError(timeSeries.result.ParameterError, range, false);
                return timeSeries;
            }
            catch (Exception e)
            {
                // Any failure in parsing or querying ends up as a cell comment, and the method
                // falls through to return null.
                range.AddCommentToRange(e.Message, true, true);
            }
            return null;
        }
        /// <summary>
        /// Re-labels the preview rows with function letters and formula tokens, then replaces the
        /// curve's preview assembly and requests with the updated rows, so the order of calls here
        /// matters.
        /// </summary>
        public static void PopulateSymbolizedFormulaTokens(MpCurve timeSeries)
        {
            // BuildBasketControlRows returns new row objects, so the curve's existing preview
            // items are not changed in place.
            IList<RootPreviewItem> updatedItems = BuildBasketControlRows(timeSeries.result.previewItems.GetAllPreviewItems());
            foreach (RootPreviewItem symbol in updatedItems)
            {
                // Only formula rows copy token and reference data; plain symbol rows pass through
                // unchanged.
                if (symbol.BasketRowIsFunction)
                {
                    RootPreviewItem matchingBasketRow = updatedItems.Single(bcr => bcr.BasketRowFunctionLetter == symbol.BasketRowFunctionLetter);
                    if (matchingBasketRow == null)
                    {
                        Helper.LogError("FormulaLetter not found!");
                        continue;
                    }

                    symbol.BasketRowSymbolizedFormulaTokens = matchingBasketRow.BasketRowSymbolizedFormulaTokens;
                    symbol.BasketRowFormulaReferenceInfo = matchingBasketRow.BasketRowFormulaReferenceInfo;
                }
            }
            // The preview assembly is rebuilt with the same date count the curve already uses, so
            // the dates are unchanged and only the rows differ.
            timeSeries.result.previewItems = new PreviewItemAssembly(updatedItems.ToList(), timeSeries.dateOpt.NumOfDates4Cs);
            // Requests are regenerated from the updated rows so formula rows are sent with their
            // resolved tokens.
            timeSeries.GetMpCurveRequests(updatedItems.ToList());
        }

        /// <summary>
        /// Produces one basket row per input symbol, in input order, so an input's position equals
        /// its index in the result. Formula rows are first added as placeholder copies and filled
        /// in a second pass, once every row has a letter, so a formula may refer to rows that come
        /// after it.
        /// </summary>
        public static IList<RootPreviewItem> BuildBasketControlRows(IEnumerable<RootPreviewItem> symbols)
        {
            
            IConversionUtils convert = UnityUtils.UnityContainer.Resolve<IConversionUtils>();
            List<RootPreviewItem> basketData = new List<RootPreviewItem>();
            // One counter shared by formula and plain rows: each input advances it once, so the
            // third input gets ConvertNumberToSequentialLetter(3) whatever kind of row it is,
            // unless it already carries a letter.
            int numFunctions = 1;
            List<KeyValuePair<int, RootPreviewItem>> previewFormulaDetails = new List<KeyValuePair<int, RootPreviewItem>>();
            foreach (RootPreviewItem s in symbols)
            {
                if (s.BasketRowIsFunction)
                {
                    // An existing letter is kept, so letters saved in the sheet survive a refresh;
                    // only blank ones are generated.
                    if (string.IsNullOrWhiteSpace(s.BasketRowFunctionLetter))
                    {
                        s.BasketRowFunctionLetter = convert.ConvertNumberToSequentialLetter(numFunctions);
                    }
                    // numFunctions - 1 is this row's index in basketData, since exactly one row is
                    // added per input; e.g. the second input is stored at index 1 while the
                    // counter reads 2.
                    previewFormulaDetails.Add(new KeyValuePair<int, RootPreviewItem>(numFunctions - 1, s));
                    // The copy keeps the slot and letter so later formulas can resolve this row,
                    // until AddFormula replaces it.
                    basketData.Add(new RootPreviewItem(s)); //place holder
                    numFunctions++;
                }
                else
                {
                    // Plain rows take part in lettering as well, since formulas refer to them by
                    // letter.
                    if (string.IsNullOrWhiteSpace(s.BasketRowFunctionLetter))
                    {
                        s.BasketRowFunctionLetter = convert.ConvertNumberToSequentialLetter(numFunctions);
                    }
                    // A fresh copy with BasketRowIsFunction forced to false keeps a symbol row
                    // from being treated as a formula.
                    RootPreviewItem basketRow = new RootPreviewItem(s);
                    basketRow.BasketRowFunctionLetter = s.BasketRowFunctionLetter;
                    basketRow.BasketRowIsFunction = false;
                    basketData.Add(basketRow);
                    numFunctions++;
                }
            }
            // The second pass runs only after all letters exist, because ValidateFormula checks
            // references against the full letter list.
            foreach (KeyValuePair<int, RootPreviewItem> pfd in previewFormulaDetails)
            {
                AddFormula(pfd.Value.BasketRowSymbolFunctionData, basketData, pfd.Value.BasketRowFunctionLetter, pfd.Key);
            }
            return basketData;
        }

        /// <summary>
        /// Tokenises and validates one formula against all basket rows and, if it passes, swaps the
        /// placeholder at rowIndex for a formula row. On any error it shows a message box and
        /// leaves the placeholder in place.
        /// </summary>
        private static void AddFormula(string functionText, List<RootPreviewItem> basketData, string functionLetter, int rowIndex)
        {
            IFormulaManager formulaManager = UnityUtils.UnityContainer.Resolve<IFormulaManager>();
            // Tokens are resolved against the rows as they stand, so placeholders of other formula
            // rows are still present when this runs.
            IList<IFormulaTokenSymbolized> tokens = formulaManager.ProcessFormula(functionText, basketData);
            List<string> symbols = basketData.Select(bd => bd.BasketRowFunctionLetter).ToList();
            // The letters passed in include this formula's own letter, so validation sees every
            // row the formula could name.
            string error = formulaManager.ValidateFormula(tokens, functionText, functionLetter, symbols);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string fullFormula;
            string formulaReferenceInfo = "";
            // Both the expanded formula and the reference info are computed from the tokens
            // starting at depth 0; the reference info is stored as a JSON string on the row.
            try
            {
                fullFormula = formulaManager.GetFullFormula(tokens, 0);
                formulaReferenceInfo = JsonConvert.SerializeObject(formulaManager.GetFormulaReferenceInfo(tokens, 0));
            }
            catch (OverflowException)
            {
                // An OverflowException while expanding is treated as formulas referring to each
                // other in a cycle; the row keeps its placeholder.
                MessageBox.Show("Probable loop in function references", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The new row carries only formula data; feed and symbol are the two empty strings
            // passed to the constructor.
            RootPreviewItem formulaBasketRow = new RootPreviewItem("", "");
            formulaBasketRow.BasketRowSymbolFunctionData = functionText;
            formulaBasketRow.BasketRowIsFunction = true;
            formulaBasketRow.BasketRowSymbolizedFormulaTokens = tokens;
            formulaBasketRow.BasketRowFormulaReferenceInfo = formulaReferenceInfo;
            formulaBasketRow.BasketRowFullFormula = fullFormula;
            formulaBasketRow.BasketRowFunctionLetter = functionLetter;
            // The reference-visibility flags are copied from the placeholder so the display
            // settings of that row carry over to the formula row.
            formulaBasketRow.BasketRowIsFormulaReferenceVisible = basketData[rowIndex].BasketRowIsFormulaReferenceVisible;
            formulaBasketRow.BasketRowIsFormulaReference = basketData[rowIndex].BasketRowIsFormulaReference;
            // The replacement only happens for an index inside the list; otherwise the formula row
            // is discarded.
            if (rowIndex >= 0 && basketData.Count > rowIndex)
            {
                basketData[rowIndex] = formulaBasketRow;
            }
        }

        /// <summary>
        /// Asks for credentials through Credentials.SetCredentials and, when the caller is to
        /// continue, stores the email and password on the curve for the feed and preview requests.
        /// </summary>
        private static bool SetCredential(MpCurve timeSeries)
        {
            string email = string.Empty;
            string password = string.Empty;
            bool cancelled = false;

            // All three values come back by reference from the credentials call.
            Credentials.SetCredentials(ref email, ref password, ref cancelled, false);
            if (!cancelled)
            {
                System.Windows.Forms.MessageBox.Show("Failed to access the feed, please check your login");
                return false;
            }
            // The credentials are kept on the curve because BuildPreviewListsCurve and
            // MpUpdatePreviewItem both take them from there later.
            timeSeries.Email = email;
            timeSeries.Password = password;
            return true;
        }

        /// <summary>
        /// Reads the curve formula in the given cell and fills mpcurve with feeds, roots, dates,
        /// columns, report options, preview items and requests. Any failure is logged and shown in
        /// a message box instead of being thrown, so RefreshCurve has to look at the result fields
        /// to find out whether parsing worked.
        /// </summary>
        public static void ParseParametersCurve(MpCurve mpcurve, Range range, Workbook wrk, Sheets sheets)
        {
            try
            {
                // Credentials come first; if they are not obtained, nothing else on the curve is
                // set.
                if (!SetCredential(mpcurve)) return;
                if (range == null)
                {
                    Helper.LogError("Selected Range is null when open curve dialog!");
                    return;
                }

                // A cell formula comes back as a string; any other value leaves sFormula null and
                // the cell is treated as no curve request.
                dynamic formulaObj = range.GetFormula();
                string sFormula = formulaObj as string;

                String matched = "";
                bool isMornGetCurveRequest = false;
                if (!String.IsNullOrEmpty(sFormula))
                {
                    // Substring(1) drops the leading '=' of the formula, so for "=FUNC(a,b)" the
                    // regex sees "FUNC(a,b)".
                    String expression = sFormula.Trim().Substring(1);
                    expression = expression.Trim();

                    Regex funcRegex = new Regex(AddinConstants.MORNGETCURVERegEx, RegexOptions.IgnoreCase);
                    Match match = funcRegex.Match(expression);
                    // Group 1 of the match carries the text of the argument list that is parsed
                    // below.
                    isMornGetCurveRequest = match.Success && match.Groups.Count == 2;
                    if (isMornGetCurveRequest)
                    {
                        matched = match.Groups[1].Value;
                    }
                }
                // The cache flag is switched on for any cell that is not a curve request and off
                // for one that is.
                HistorySettings.NeedCacheFunction = !isMornGetCurveRequest;

                if (!isMornGetCurveRequest) return;
                //parse paras
                var paraArray = ExcelDataServiceBase.ParseCommaDelimited(matched).ToArray();
                // Five arguments are required and a sixth, the key=value option string, is
                // optional; any other count is logged and thrown, and the catch below turns it
                // into a message box.
                if (paraArray.Length != 5 && paraArray.Length != 6)
                {
                    string errMsg = string.Format("The function misses parameters: {0}", sFormula);
                    Helper.LogError(errMsg);
                    throw new ArgumentException(errMsg);
                }
                // getErrorMsg only flags feeds, roots or columns written as an empty literal; the
                // error is stored and parsing stops before any Excel references are resolved.
                string strErrorMsg = getErrorMsg(paraArray);
                if (!string.IsNullOrEmpty(strErrorMsg))
                {
                    mpcurve.result.ParameterError = strErrorMsg;
                    return;
                }

                // Each argument may be a literal or a reference into the workbook, so it is
                // resolved to an array here; the raw argument text is kept as the Original*Ref
                // value.
                string[] grossFeeds = Helper.GetArrayFromExcel(paraArray[0], range, wrk, sheets);
                mpcurve.OriginalFeedRef = paraArray[0];
                string[] grossRoots = Helper.GetArrayFromExcel(paraArray[1], range, wrk, sheets);
                mpcurve.OriginalRootRef = paraArray[1];
                // The to-date argument decides TodaySelected by a case-insensitive substring test,
                // so any text containing "today" sets it.
                if (paraArray[3].ToLower().Contains("today"))
                {
                    mpcurve.dateOpt.TodaySelected = true;
                }
                else
                {
                    mpcurve.dateOpt.TodaySelected = false;
                }

                // LastCurveSelected needs both date arguments to contain "last".
                if (paraArray[2].ToLower().Contains("last") && paraArray[3].ToLower().Contains("last"))
                {
                    mpcurve.dateOpt.LastCurveSelected = true;
                }
                else
                {
                    mpcurve.dateOpt.LastCurveSelected = false;
                }

                // The resolved date strings are either real dates or relative forms such as
                // "LAST-3".
                string fromDate = Helper.GetFormattedDateTimeFromExcel(paraArray[2], range, wrk, sheets);
                string todate = Helper.GetFormattedDateTimeFromExcel(paraArray[3], range, wrk, sheets);
                // Default look-back is seven days. From "LAST-3", Substring(4) gives "-3", so pos
                // becomes -3 and an unparseable from date falls back to today minus three days.
                int pos = -7;
                if (StringUtil.IsNotNullOrEmpty(fromDate))
                {
                    if (fromDate.ToUpper().StartsWith("LAST-"))
                    {
                        int.TryParse(fromDate.Substring(4), out pos);
                    }
                }

                DateTime from;
                // A from date that parses as a date wins; otherwise the LAST- offset or the
                // seven-day default from today is used.
                mpcurve.dateOpt.FromDateTime = DateTime.TryParse(fromDate, out from) ? from : DateTime.Today.AddDays(pos);

                DateTime to;
                // An unparseable to date becomes today, with the time part at midnight.
                mpcurve.dateOpt.ToDateTime = DateTime.TryParse(todate, out to) ? to : DateTime.Today;

                // Date problems are shown and recorded but do not stop parsing; RefreshCurve
                // checks the recorded text afterwards.
                ShowMessageForDateTimeVerify(mpcurve, mpcurve.dateOpt.FromDateTime, mpcurve.dateOpt.ToDateTime);

                string[] grossColumns = Helper.GetArrayFromExcel(paraArray[4], range, wrk, sheets);
                mpcurve.OriginalColsRef = paraArray[4];
                // Options are parsed after the dates, so options such as relative or period
                // override date settings already made here.
                ParseKvpCurve(mpcurve, paraArray, wrk, sheets, range);

                // Hidden function columns are restored only when the inputs contain formulas,
                // since only formula rows can refer to columns that were hidden.
                bool isFormula = ExcelDataServiceCurve.CheckIfContaisFormulas(grossFeeds, grossRoots, grossColumns);
                // The three arrays are replaced by reference with versions that include the hidden
                // rows, still in matching order.
                RecoverHiddenColumns(ref grossFeeds, ref grossRoots, ref grossColumns, isFormula);

                // Preview items are built from the three arrays index by index, which is why
                // RecoverHiddenColumns must insert into all three at the same position.
                List<RootPreviewItem> previewItems = ExcelDataServiceCurve.BuildPreviewListsCurve(grossFeeds, grossRoots, grossColumns, mpcurve.Email, mpcurve.Password);
                int numdates = mpcurve.dateOpt.NumOfDates4Cs;
                mpcurve.result.previewItems = new PreviewItemAssembly(previewItems, numdates);

                // Requests are built last, once dates, options and preview items are all set.
                mpcurve.GetMpCurveRequests(previewItems);

            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the error for the first of feeds (index 0), roots (index 1) or columns (index 4)
        /// whose argument is written as a pair of double quotes; the date and option arguments are
        /// never flagged, and null means no error.
        /// </summary>
        static string getErrorMsg(String[] arr)
        {
            String errorMsg = null;
            for (int i = 0; i < arr.Length; i++)
            {
                // The comparison is on the raw argument text, so a reference to an empty cell is
                // not caught here.
                if (arr[i].Trim().Equals("\"\""))
                {
                    switch (i)
                    {
                        case 0:
                            errorMsg = "FeedName missing";
                            break;
                        case 1:
                            errorMsg = "Roots missing";
                            break;
                        case 4:
                            errorMsg = "Column missing";
                            break;
                    }
                }
                // The loop stops at the first error, so when both feeds and roots are empty only
                // "FeedName missing" is reported.
                if (errorMsg != null)
                {
                    break;
                }
            }
            return errorMsg;
        }

        /// <summary>
        /// Puts back function rows that the visible columns no longer list, using the reference
        /// info that the remaining formulas carry. The three arrays are parallel, one entry per
        /// row, and are modified together and then sorted by function letter.
        /// </summary>
        public static void RecoverHiddenColumns(ref string[] GrossFeeds, ref string[] GrossSymbols, ref string[] GrossColsMetaCols, bool containsFormulas)
        {
            // Without formulas there is nothing to recover, and the arrays are returned unchanged.
            if (GrossSymbols == null || GrossColsMetaCols == null || !containsFormulas)
            {
                return;
            }

            List<string> grossSymbolsList = GrossSymbols.ToList<string>();
            List<string> grossColsList = GrossColsMetaCols.ToList<string>();
            List<string> grossFeedsList = GrossFeeds.ToList<string>();

            // Hidden items are looked for before nulls are removed, so FindHiddenItems sees the
            // lists exactly as read from the sheet.
            List<Tuple<string, string, string>> hiddenItems = ExcelService.FindHiddenItems(grossFeedsList, grossSymbolsList, grossColsList);
            if (hiddenItems.Count <= 0)
            {
                return;
            }

            // Nulls are dropped from each list on its own, which keeps the lists parallel only
            // when their null entries sit at the same positions.
            grossSymbolsList.RemoveAll(s => s == null);
            grossColsList.RemoveAll(c => c == null);
            grossFeedsList.RemoveAll(f => f == null);

            // The recovered info is keyed by function letter; each tuple gives the feed in Item1,
            // the symbol in Item2 and the column text in Item3.
            Dictionary<string, Tuple<string, string, string>> recoverInfo = ExcelDataService.RecoverCombinedFormulaReferenceInfo(hiddenItems);
            HashSet<string> colsSet = new HashSet<string>();
            //get the different functionletter
            foreach (string cmc in GrossColsMetaCols)
            {
                if (cmc != null)
                {
                    // Column entries look like "letter|column" or "letter=formula|column"; e.g.
                    // "B=A+C|Close" yields "B", and an entry without '|' adds no letter.
                    int posSplit = cmc.IndexOf("|");
                    if (posSplit != -1)
                    {
                        string funcLetter = cmc.Substring(0, posSplit);
                        int posFuncLetter = funcLetter.IndexOf("=");
                        if (posFuncLetter != -1)
                        {
                            funcLetter = funcLetter.Substring(0, posFuncLetter);
                        }
                        funcLetter = funcLetter.Trim();
                        if (!string.IsNullOrWhiteSpace(funcLetter))
                            colsSet.Add(funcLetter);
                    }
                }
            }

            // originalIndex counts recovered letters looked at so far and numberAdded counts
            // insertions, so each insert lands after the rows already handled.
            int originalIndex = 0;
            int numberAdded = 0;
            foreach (var pair in recoverInfo)
            {
                string letter = pair.Key;
                // A letter that is still visible needs no recovery but still advances the
                // position.
                if (colsSet.Contains(letter))
                {
                    originalIndex++;
                    continue;
                }
                Tuple<string, string, string> recoverValue = pair.Value;
                // Example: for recoverInfo letters A (visible), B (hidden), C (visible), A moves
                // originalIndex to 1, B is inserted at 1, and C is then looked at with
                // originalIndex 2 and numberAdded 1.
                int addIndex = originalIndex + numberAdded;
                // Add for symbol/root 
                if (grossSymbolsList.Count > addIndex && grossColsList.Count > addIndex && grossFeedsList.Count > addIndex)
                {
                    // The column entry is marked "(Hidden)" after its letter, e.g. letter "C" with
                    // Item3 "Close" gives "C(Hidden)|Close".
                    grossSymbolsList.Insert(addIndex, recoverValue.Item2);
                    grossColsList.Insert(addIndex, string.Format("{0}{1}{2}{3}", letter, "(Hidden)", "|", recoverValue.Item3));
                    grossFeedsList.Insert(addIndex, recoverValue.Item1);
                    numberAdded++;
                }
                else
                {
                    // When the position is past the end of any list, the row goes to the front,
                    // and numberAdded is not raised for it.
                    grossSymbolsList.Insert(0, recoverValue.Item2);
                    grossColsList.Insert(0, string.Format("{0}{1}{2}{3}", letter, "(Hidden)", "|", recoverValue.Item3));
                    grossFeedsList.Insert(0, recoverValue.Item1);
                }
                originalIndex++;
            }

            // Sorting by function letter restores letter order in all three lists together,
            // whatever position each row was inserted at.
            ExcelService.SortbyFunctionLetter(grossSymbolsList, grossColsList, grossFeedsList);

            GrossSymbols = grossSymbolsList.ToArray();
            GrossColsMetaCols = grossColsList.ToArray();
            GrossFeeds = grossFeedsList.ToArray();
        }

        /// <summary>
        /// Checks the date range and, on failure, both shows a message box and appends the same
        /// text to ErrorMsgCs; only the first failing check is recorded.
        /// </summary>
        private static void ShowMessageForDateTimeVerify(MpCurve mpcurve, DateTime from, DateTime to)
        {
            // The order check runs first; an out-of-order range returns here, so the one-year
            // check is skipped.
            if (!DateUtil.VerifyDateTimeSettings(from, to))
            {
                MessageBox.Show("FromDate should be set earlier than ToDate!", "Error", MessageBoxButtons.OK);
                mpcurve.result.ErrorMsgCs.Add("FromDate should be set earlier than ToDate!");
                return;
            }

            // A range that is in order but spans a year or more is recorded with the text
            // RefreshCurve looks for.
            if (!DateUtil.VerifyDateTimeLessThan1Year(from, to))
            {
                MessageBox.Show("Please only submit less than 1 year of curve", "Error", MessageBoxButtons.OK);
                mpcurve.result.ErrorMsgCs.Add("Please only submit less than 1 year of curve");
            }
        }
        /// <summary>
        /// Preview items are refreshed before the curve is queried, so the query works with current
        /// item data.
        /// </summary>
        static void GetData4Refresh(MpCurve timeSeries)
        {
            UpdatePreviewItem(timeSeries);
            timeSeries.QuerySynchronously();
        }
        /// <summary>
        /// Sends one synchronous update request per preview item, using the curve's credentials;
        /// nothing happens without a result or preview items.
        /// </summary>
        static void UpdatePreviewItem(MpCurve timeSeries)
        {
            if (timeSeries.result == null || timeSeries.result.previewItems == null)
            {
                return;
            }

            foreach (RootPreviewItem pvitem in timeSeries.result.previewItems.GetAllPreviewItems())
            {
                // Each item gets its own request, so the calls and their cost grow with the number
                // of rows.
                MpUpdatePreviewItem mpUpdatePreviewItem = new MpUpdatePreviewItem(pvitem, timeSeries.Email, timeSeries.Password, null);
                mpUpdatePreviewItem.QuerySynchronously();
            }
        }

        /// <summary>
        /// Reads the optional sixth argument, which may be a literal or a cell reference, and
        /// passes its text to the string overload; with five arguments an empty string is passed
        /// and only the defaults are applied.
        /// </summary>
        static void ParseKvpCurve(MpCurve mpCurve, String[] paraArray, Workbook wrk, Sheets sheets, Range range)
        {
            string kvpStr = "";
            if (paraArray.Length >= 6)
            {
                kvpStr = Helper.GetValueFromStringOrExcel(paraArray[5], range, wrk, sheets, true, false);
            }
            ParseKvpCurve(mpCurve, kvpStr);
        }

        /// <summary>
        /// Resets report options to their defaults, then applies each key=value pair from a
        /// comma-separated string. Bad values are collected and turned into a single
        /// ParameterError. Flag keys such as DisplayNaN or HE switch their option on whatever their
        /// value is.
        /// </summary>
        public static void ParseKvpCurve(MpCurve mpCurve, String kvpStr)
        {
            // These defaults are reset on every call, but options not listed, such as
            // ClearWorksheet or the date flags, keep whatever the curve already held.
            mpCurve.reportOpt.SortContractsAscending = true;
            mpCurve.reportOpt.CsLimitContracts = false;
            mpCurve.reportOpt.CompactPlot = false;
            mpCurve.reportOpt.AutoFit = true;
            mpCurve.reportOpt.DisplayContinuousContracts = false;
            mpCurve.reportOpt.DisplayNaNs = false;
            mpCurve.reportOpt.PlotHorizontal = false;

            // An empty option string leaves only the defaults, and ParameterError is not touched.
            if (string.IsNullOrWhiteSpace(kvpStr))
            {
                return;
            }

            // Values cannot contain commas, because the string is split on every comma before keys
            // are looked at.
            string[] kvps = kvpStr.Split(new char[] { ',' });

            Dictionary<String, String> csKvps = new Dictionary<string, string>();
            foreach (string kvp in kvps)
            {
                if (!string.IsNullOrEmpty(kvp))
                {
                    String key = kvp.Trim();
                    String value = string.Empty;
                    // Only the text between the first and second '=' is kept, so "a=b=c" gives key
                    // "a" and value "b"; a bare key gets an empty value.
                    if (kvp.Contains("="))
                    {
                        String[] kvSplit = kvp.Split(new char[] { '=' });
                        key = kvSplit[0].Trim();
                        if (kvSplit.Length > 1)
                            value = kvSplit[1].Trim();
                    }
                    key = key.ToLower();
                    // Keys are stored lower-cased, so "Sort=x" and "sort=y" in the same string
                    // make Dictionary.Add throw ArgumentException.
                    csKvps.Add(key, value);
                }
            }

            // validate the keys in the cskvps
            List<string> illegalPara = ValidateParameters(MpCurveParameters, csKvps);

            // Unknown keys match no branch and are only reported through ValidateParameters.
            foreach (KeyValuePair<String, String> kvp in csKvps)
            {
                string csParaName = kvp.Key;
                string csParaValue = kvp.Value;

                // Flag keys ignore their value, so "ClearWorksheet=false" still turns the option
                // on.
                if (csParaName.Equals("ClearWorksheet", StringComparison.CurrentCultureIgnoreCase))
                {
                    mpCurve.reportOpt.ClearWorksheet = true;
                }
                else if (csParaName.Equals("ref_opt", StringComparison.CurrentCultureIgnoreCase))
                {
                    // ref_opt turns on cell clearing and keeps the value as the range text to
                    // clear.
                    mpCurve.reportOpt.ClearCells = true;
                    mpCurve.reportOpt.ClearCellRange = csParaValue;
                }
                else if (csParaName.Equals("loc", StringComparison.CurrentCultureIgnoreCase))
                {
                    try
                    {
                        // loc is "row/column"; "2/3" sets a row offset of 2 and a column offset of
                        // 3, while a missing part or a non-number is logged and the value added to
                        // the illegal list.
                        string[] locs = csParaValue.Split(new char[] { '/' });
                        mpCurve.OutputOffRow = int.Parse(locs[0]);
                        mpCurve.OutputOffCol = int.Parse(locs[1]);
                        mpCurve.OffsetSpecified = true;
                    }
                    catch (Exception ex)
                    {
                        Helper.LogError(string.Format("Incorrect loc value {0}", ex));
                        illegalPara.Add(csParaValue);
                    }

                }
                else if (csParaName.Equals("sort", StringComparison.CurrentCultureIgnoreCase))
                {
                    // sort takes only "ascend" or "descend"; sort_transdate below uses the longer
                    // "ascending"/"descending".
                    if (csParaValue.Equals("descend", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.reportOpt.SortContractsAscending = false;
                    }
                    else if (csParaValue.Equals("ascend", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.reportOpt.SortContractsAscending = true;
                    }
                    else
                    {
                        illegalPara.Add(csParaValue);
                    }
                }

                else if (csParaName.Equals("sort_transdate", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (csParaValue.Equals("ascending", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.reportOpt.SortTransactionDatesAscending = true;
                    }
                    else if (csParaValue.Equals("descending", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.reportOpt.SortTransactionDatesAscending = false;
                    }
                    else
                    {
                        illegalPara.Add(csParaValue);
                    }
                }
                else if (csParaName.Equals("contracts", StringComparison.CurrentCultureIgnoreCase))
                {
                    int value;
                    // A numeric contracts value always turns on the contract limit, even when it
                    // is clamped.
                    if (Int32.TryParse(csParaValue, out value))
                    {
                        mpCurve.reportOpt.CsLimitContracts = true;
                        // Values above 100 are capped and reported: "150" stores 100 and adds
                        // "150" to the illegal list.
                        if (value > 100)
                        {
                            value = 100;
                            illegalPara.Add(csParaValue);
                        }
                        // Zero or negative counts are stored as 0 without being reported.
                        mpCurve.reportOpt.NumOfContracts = value > 0 ? value : 0;
                    }
                    else
                    {
                        illegalPara.Add(csParaValue);
                    }
                }
                else if (csParaName.Equals("DisplayNaN", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The two curve-method keys each set CurveMethod, so whichever is handled
                    // later wins.
                    mpCurve.reportOpt.DisplayNaNs = true;
                }
                else if (csParaName.Equals("CurveMethodArbitrageFree", StringComparison.CurrentCultureIgnoreCase))
                {
                    mpCurve.CurveMethod = CurveMethod.ArbitrageFree;
                }
                else if (csParaName.Equals("CurveMethodArbitrageFreeBasic", StringComparison.CurrentCultureIgnoreCase))
                {
                    mpCurve.CurveMethod = CurveMethod.ArbitrageFreeBasic;
                }
                else if (csParaName.Equals("plot", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (csParaValue.Equals("horizontal", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.reportOpt.PlotHorizontal = true;
                    }
                    else if (csParaValue.Equals("vertical", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.reportOpt.PlotHorizontal = false;
                    }
                    else
                    {
                        illegalPara.Add(csParaValue);
                    }
                }
                else if (csParaName.Equals("compactplot", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (csParaValue.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.reportOpt.CompactPlot = true;
                    }
                    else if (csParaValue.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.reportOpt.CompactPlot = false;
                    }
                    else
                    {
                        illegalPara.Add(csParaValue);
                    }
                }
                else if (csParaName.Equals("autofit", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (csParaValue.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.reportOpt.AutoFit = true;
                    }
                    else if (csParaValue.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.reportOpt.AutoFit = false;
                    }
                    else
                    {
                        illegalPara.Add(csParaValue);
                    }
                }
                else if (csParaName.Equals("DisplayContinuousContracts", StringComparison.CurrentCultureIgnoreCase))
                {
                    mpCurve.reportOpt.DisplayContinuousContracts = true;
                }
                else if (csParaName.Equals("DecimalPrecision", StringComparison.CurrentCultureIgnoreCase))
                {
                    // DecimalPrecision is clamped to 0..15, and a clamped value is still reported:
                    // "20" stores 15 and adds "20" to the illegal list.
                    int value;
                    if (Int32.TryParse(csParaValue, out value))
                    {
                        if (value > 15)
                        {
                            value = 15;
                            illegalPara.Add(csParaValue);
                        }
                        else if (value < 0)
                        {
                            value = 0;
                            illegalPara.Add(csParaValue);
                        }
                        mpCurve.reportOpt.DecimalPrecision = value;
                    }
                    else
                    {
                        illegalPara.Add(csParaValue);
                    }
                }
                else if (csParaName.Equals("relative", StringComparison.CurrentCultureIgnoreCase))
                {
                    // relative must be "true" or "false"; it decides whether a later period key is
                    // applied.
                    if (csParaValue.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.dateOpt.RelativeSelected = true;
                    }
                    else if (csParaValue.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                    {
                        mpCurve.dateOpt.RelativeSelected = false;
                    }
                    else
                    {
                        illegalPara.Add(csParaValue);
                    }
                }
                else if (csParaName.Equals("step", StringComparison.CurrentCultureIgnoreCase))
                {
                    // FindStep returns the canonical spelling of the step, which is what gets
                    // stored, not the user's text.
                    string findStep = FindStep(csParaValue);
                    if (String.IsNullOrEmpty(findStep))
                    {
                        illegalPara.Add(csParaValue);
                    }
                    else
                    {
                        mpCurve.StepType = findStep;
                    }
                }
                else if (csParaName.Equals("DateHourCross", StringComparison.CurrentCultureIgnoreCase))
                {
                    // DateHourCross, HE and IncludeWeekend are pure flags that switch their date
                    // option on.
                    mpCurve.dateOpt.HourlyTable = true;
                }
                else if (csParaName.Equals("HE", StringComparison.CurrentCultureIgnoreCase))
                {
                    mpCurve.dateOpt.DisplayHourEnding = true;
                }
                else if (csParaName.Equals("IncludeWeekend", StringComparison.CurrentCultureIgnoreCase))
                {
                    mpCurve.dateOpt.IncludeWeekend = true;
                }
                else if (csParaName.Equals("period", StringComparison.CurrentCultureIgnoreCase) && mpCurve.dateOpt.RelativeSelected)
                {
                    // period is applied only if RelativeSelected is already true when this key is
                    // reached, either from an earlier relative key or from the curve's prior
                    // state; otherwise it falls through and is ignored. The value must be "count
                    // unit" with a single space, e.g. "6 unit" splits into 6 and "unit".
                    var periodSplit = csParaValue.Split(' ');
                    if (periodSplit.Length == 2)
                    {
                        int numOfTimePeriod;
                        if (Int32.TryParse(periodSplit[0], out numOfTimePeriod))
                        {
                            // The count is capped at the largest value allowed for that unit, and
                            // the capped value is both stored and reported.
                            int maxValue = CurveDateRange.SetNumOfTimePeriodsMaxValue(periodSplit[1]);
                            if (numOfTimePeriod > maxValue)
                            {
                                numOfTimePeriod = maxValue;
                                illegalPara.Add(csParaValue);
                            }
                            mpCurve.dateOpt.SelectedNumOfTimePeriods = numOfTimePeriod;
                            mpCurve.dateOpt.SelectedPeriod = periodSplit[1];
                            // A period of a year or more shows a message and is reported as
                            // "period=value", but the period is still stored.
                            if (!DateUtil.VerifyDatePeriodForYears(numOfTimePeriod, periodSplit[1]))
                            {
                                MessageBox.Show("Please only submit less than 1 year of curve", "Error", MessageBoxButtons.OK);
                                illegalPara.Add(csParaName + "=" + csParaValue);
                            }
                        }
                        else
                        {
                            illegalPara.Add(csParaValue);
                        }
                    }
                    else
                    {
                        illegalPara.Add(csParaValue);
                    }
                }
            }
            // Overwrites ParameterError even with no problems found, so whatever the result held
            // before is replaced by this call's outcome.
            mpCurve.result.ParameterError = BuildIlegalParaErrorMessage(illegalPara);
        }

        /// <summary>
        /// Matches the trimmed input against MpCurve.StepTypesDisplay, ignoring case, and returns
        /// the listed spelling; no match, null or empty input returns an empty string, which the
        /// caller treats as illegal.
        /// </summary>
        static string FindStep(string inputStr)
        {
            if (String.IsNullOrEmpty(inputStr))
            {
                return String.Empty;
            }
            inputStr = inputStr.Trim();
            // The first match wins, so the list order matters only if two entries differ by case
            // alone.
            foreach (string step in MpCurve.StepTypesDisplay) {
                if (inputStr.Equals(step, StringComparison.CurrentCultureIgnoreCase))
                {
                    return step;
                }
            }
            return string.Empty;
        }
    }
}
