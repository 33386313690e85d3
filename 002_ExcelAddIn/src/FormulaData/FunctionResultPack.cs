/*
 * Turns server response bytes into FunctionResult objects and holds them until each formula cell
 * takes its result. parseAndSave first passes the bytes through checkErrorCode, which handles
 * empty, login, flow-control and unexpected-error codes. trans2result then parses the vecResult
 * message, and insertResults fills each RangeResult. Results go into the shared functionResults
 * dictionary under their parameter key, and their position keys go into FunctionResultPositions'
 * queue; pickResult removes a result once it is read. Error paths store placeholder results under
 * the full formula guid, which pickResult also looks up, and dictionary updates take resultlocker.
 */
using System;
using System.Collections.Generic;
using ExcelAddIn.DataObject;
using System.Text;
using MIMICShared;
using ExcelAddIn.Utils;
using ExcelAddIn.UI;

namespace ExcelAddIn.FormulaData
{
    class FunctionResultPack
    {
        private static readonly object resultlocker = new object();
        /// <summary>
        /// Keyed by parameter key for parsed results, or by full guid for placeholders from
        /// stopAndShowErrorMessage and addErrorFormulaResult.
        /// </summary>
        private static readonly Dictionary<string, FunctionResult> functionResults = new Dictionary<string, FunctionResult>();

        /// <summary>
        /// SPECIAL_TYPE texts exempt from character substitution, compared ignoring case.
        /// </summary>
        private static HashSet<string> nonSymbolsText = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Not Rated", "Under Review" };
        /// <summary>
        /// Per-character replacements applied to SPECIAL_TYPE content in insertResults.
        /// </summary>
        private static Dictionary<char, string> symbolMaps = new Dictionary<char, string> { { '\u00D9', "Q" }, { '\u00CA', "2" }, { '\u00CC', "8" }, { '\u00CB', "5" }, { '\u00CD', "3" }, { '\u00CF', "9" }, { '\u00CE', "6" }, { '\u00C7', "1" }, { '\u00C9', "7" }, { '\u00C8', "4" }, { '\u00C3', "$" }, { '\u00C2', "#" }, { '\u00C1', "@" }, { '\u00C0', "!" }, { '\u00C5', "^" }, { '\u00C4', "%" } };

        public static int resultDictionaryCount()
        {
            return functionResults.Count;
        }

        /// <summary>
        /// Removes only the exact key given: the parameter key for parsed results or the full guid
        /// for placeholders.
        /// </summary>
        public static void deleteResult(string parameterKey)
        {
            lock (resultlocker)
            {
                functionResults.Remove(parameterKey);
            }
        }

        /// <summary>
        /// Takes a formula's result out of the dictionary, first by the parameter key derived from
        /// guid and then by the whole guid (old format). The entry is removed, so each result is
        /// returned once, and a missing entry gives null. When local caching is enabled, a
        /// new-format cacheable result is also stored in FunctionResultCache under its parameter
        /// key.
        /// </summary>
        public static FunctionResult pickResult(string guid)
        {
            FunctionResult functionResult = null;
            string key = FunctionResult.getParameterKey(guid);
            bool OldFormat = false;
            bool isCacheable = false;
            try
            {
                lock (resultlocker)
                {
                    if (functionResults.ContainsKey(key))
                    {
                        functionResult = functionResults[key];
                    }
                    else if (functionResults.ContainsKey(guid))
                    {
                        functionResult = functionResults[guid];
                        OldFormat = true;
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("Fail to pickResult by guid {0} , {1}", key, e.Message));
            }

            if (UserSetting.GetEnableLocalCache())
            {
                isCacheable = functionResult != null && functionResult.isCacheable;
                if (isCacheable && !OldFormat)
                {
                   FunctionResultCache.AddToCache(key, functionResult);
                }
            }

            // Removes under whichever key the lookup matched; when nothing matched, nothing is
            // removed.
            lock (resultlocker)
            {
                if (!OldFormat)
                {
                    functionResults.Remove(key);
                }
                else
                {
                    functionResults.Remove(guid);
                }
            }
            return functionResult;
        }

        /// <summary>
        /// Copies an xloper's array into a rows x columns RangeResult, filling row by row: with 3
        /// columns, item 4 goes to row 1, column 1 (4/3 and 4%3). An xloper without MOp or without
        /// an array yields an empty 1x1 block.
        /// </summary>
        private static RangeResult insertResults(vecResult.Types.ResultTrans.Types.CppResultXloper xloper, string guid)
        {
            if (xloper.HasMOp)
            {
                vecResult.Types.ResultTrans.Types.CppResultXloper.Types.ResultXloper mop = xloper.MOp;

                if (mop.HasLparray)
                {
                    vecResult.Types.ResultTrans.Types.CppResultXloper.Types.ResultXloper.Types.ResultArray res = mop.Lparray;

                    int rows = res.Rows;
                    int columns = res.Columns;

                    RangeResult tempResult = new RangeResult(rows, columns);
                    int index = 0;
                    bool shouldPopupAlert = false;
                    foreach (vecResult.Types.ResultTrans.Types.CppResultXloper.Types.ResultXloper.Types.ResultArray.Types.XloperDetail itme in res.LparrayList)
                    {
                        ResultContent content = new ResultContent();
                        content.Content = itme.Str;
                        content.Type = TransformType(itme.Num);
                        content.Color = itme.Color;
                        // SPECIAL_TYPE text not listed in nonSymbolsText is rebuilt character by
                        // character through symbolMaps, and characters without a mapping are kept
                        // as they are.
                        if (content.Type == ExcelType.SPECIAL_TYPE && !nonSymbolsText.Contains(content.Content))
                        {
                            StringBuilder replacedContent = new StringBuilder();
                            string originalContent = content.Content;
                            for (int i = 0; i < originalContent.Length; i++)
                            {
                                char currentChar = originalContent[i];
                                if (symbolMaps.TryGetValue(currentChar, out string replacement))
                                {
                                    if (!string.IsNullOrEmpty(guid))
                                    {
                                        if (FunctionResultCache.GetCachedItem(guid.Split('-')[0] + "_UK_MANAGED_PORTFOLIO") != null && currentChar.Equals('\u00D9'))
                                        {
                                            replacedContent.Append("W");
                                        }
                                        else if (content.Color == 8 && currentChar.Equals('\u00D9'))
                                        {
                                            replacedContent.Append("W");
                                            shouldPopupAlert = true;
                                        }
                                        else
                                        {
                                            replacedContent.Append(replacement);
                                        }
                                    }
                                }
                                else
                                {
                                    replacedContent.Append(currentChar);
                                }
                            }
                            content.Content = replacedContent.ToString();
                            if (shouldPopupAlert)
                            {
                                content.Color = 0;
                            }
                        }
                        tempResult.setResultElement(index / columns, index % columns, content);
                        ++index;
                    }
                    return tempResult;
                }
            }
            return new RangeResult(1, 1);
        }

        /// <summary>
        /// Maps a one-letter type code to an ExcelType; an empty or unknown code becomes TEXT_TYPE,
        /// so "x" gives TEXT_TYPE and "w" gives DATE_WITHOUT_DAY.
        /// </summary>
        private static ExcelType TransformType(string typeIn)
        {
            if (typeIn.Length > 0)
            {
                switch (typeIn)
                {
                    case "t":
                        return ExcelType.TEXT_TYPE;
                    case "n":
                        return ExcelType.NUM_TYPE;
                    case "s":
                        return ExcelType.SPECIAL_TYPE;
                    case "d":
                        return ExcelType.DATE_NORMAL;
                    case "w":
                        return ExcelType.DATE_WITHOUT_DAY;
                    case "m":
                        return ExcelType.DATE_WITHOUT_MONTH;
                    default:
                        return ExcelType.TEXT_TYPE;
                }
            }
            return ExcelType.TEXT_TYPE;
        }

        /// <summary>
        /// Parses the response into one FunctionResult per entry. A top-level error message shows a
        /// dialog and returns an empty list, while a parse failure is logged and returns the
        /// results built so far. Each entry's Guid is its StrFomula, and up to three blocks are
        /// filled from the first, first-row and main xlopers when their flags equal 1.
        /// </summary>
        public static List<FunctionResult> trans2result(byte[] response)
        {
            List<FunctionResult> functionResults = new List<FunctionResult>();
            try
            {
                vecResult result = vecResult.ParseFrom(response);
                string strErrorMessage = result.StrErrorMsg;
                if (!string.IsNullOrEmpty(strErrorMessage))
                {
                    int errCode = result.IErrorCode;
                    HtmlDialogUtils.ShowErrorDialog(strErrorMessage, errCode);
                    return functionResults;
                }
                for (int index = 0; index < result.VecResultsCount; ++index)
                {
                    FunctionResult functionResult = new FunctionResult(true);
                    
                    vecResult.Types.ResultTrans curResult = result.VecResultsList[index];

                    functionResult.errorMSG = curResult.StrErrorMsg;

                    // AlongwithRow compares the first block's position with the first-row block's,
                    // or with the main block's when there is no first-row block. First at (0,0)
                    // and first-row at (0,1) share a row with different columns, so the result is
                    // false. First at (0,0) and main at (0,1) with no first-row block give true.
                    functionResult.AlongwithRow = false;
                    if (curResult.BResultFirst == 1)
                    {
                        vecResult.Types.ResultTrans.Types.CppResultXloper curResultTemp = curResult.ResultFirst;
                        int curPositionRow = curResultTemp.MWPosRow;
                        int curPositionCol = curResultTemp.MWPosCol;

                        if (curResult.BResultFirstRow == 1)
                        {
                            vecResult.Types.ResultTrans.Types.CppResultXloper firstRowTemp = curResult.ResultFirstRow;
                            int firstRowPositionRow = firstRowTemp.MWPosRow;
                            int firstRowPositionCol = firstRowTemp.MWPosCol;

                            if (curPositionRow == firstRowPositionRow && curPositionCol != firstRowPositionCol)
                            {
                                functionResult.AlongwithRow = false;
                            }
                            else
                            {
                                functionResult.AlongwithRow = true;
                            }
                        }
                        else if (curResult.BResult == 1)
                        {
                            vecResult.Types.ResultTrans.Types.CppResultXloper tempResult = curResult.Result;
                            int tempRow = tempResult.MWPosRow;
                            int tempCol = tempResult.MWPosCol;

                            if (curPositionRow == tempRow && curPositionCol != tempCol)
                            {
                                functionResult.AlongwithRow = true;
                            }
                            else
                            {
                                functionResult.AlongwithRow = false;
                            }
                        }
                    }
                    functionResult.Guid = curResult.StrFomula;

                    if (curResult.BResultFirst == 1)
                    {
                        // Only the top-left block passes through followNOValueSetting; the other
                        // blocks are stored as parsed.
                        functionResult.TopLeftResult = RangeResult.followNOValueSetting(insertResults(curResult.ResultFirst, curResult.StrFomula));
                    }
                    if (curResult.BResultFirstRow == 1)
                    {
                        functionResult.TopRightResult = insertResults(curResult.ResultFirstRow, curResult.StrFomula);

                    }
                    if (curResult.BResult == 1)
                    {
                        functionResult.MainResult = insertResults(curResult.Result, curResult.StrFomula);
                    }

                    functionResults.Add(functionResult);
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("Fail to trans2result, {0}", e.Message));
                return functionResults;
            }
            return functionResults;
        }

        /// <summary>
        /// Gives every formula the same non-cacheable FunctionResult carrying the configured text
        /// for errorMessage, stored under the full guid. Plain formulas queue their own guid, and
        /// range-reference formulas queue their SharedRangePosition once per distinct value through
        /// the set.
        /// </summary>
        private static void stopAndShowErrorMessage(string errorMessage, List<Formula> formulas)
        {
            FunctionResult functionResult = new FunctionResult(XMLSetting.getTextInfo(errorMessage), false);
            HashSet<string> list = new HashSet<string>();
            foreach (Formula f in formulas)
            {
                lock (resultlocker)
                {
                    functionResults[f.guid] = functionResult;
                }
                if (!f.isRangeReferenceFormula())
                {
                    FunctionResultPositions.addToPositionIdList(f.guid);
                }
                else
                {
                    list.Add(f.SharedRangePosition);
                }
                
            }
            foreach (string k in list)
            {
                FunctionResultPositions.addToPositionIdList(k);
            }
        }

        /// <summary>
        /// Overwrites any earlier result with the same parameter key.
        /// </summary>
        private static void addToResultDictionary(string guid, FunctionResult result)
        {
            string key = FunctionResult.getParameterKey(guid);
            lock (resultlocker)
            {
                functionResults[key] = result;
            }
        }

        #region utils
        /// <summary>
        /// Concatenates each byte's decimal value without separators, so {1, 23} gives "123";
        /// checkErrorCode compares this with configured exception codes. Null or empty input gives
        /// "".
        /// </summary>
        private static string Bytes2String(byte[] response)
        {
            string str = string.Empty;
            if (response != null && response.Length > 0)
            {
                foreach (byte m in response)
                {
                    str += m;
                }
            }
            return str;
        }

        /// <summary>
        /// Trims the string and keeps the low byte of each char; null, empty or all-whitespace
        /// input gives null.
        /// </summary>
        private static byte[] GetBytesFromString(string str)
        {
            if (str != null)
            {
                str = str.Trim();
            }
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            byte[] ret = new byte[str.Length];
            for (int i = 0; i < str.Length; ++i)
            {
                ret[i] = (byte)str[i];
            }
            return ret;
        }

        /// <summary>
        /// For a nested call the message becomes the caller's return value; otherwise it becomes
        /// the result of every formula that PlatformParamPack.pickAllFormulas returns.
        /// </summary>
        private static void handleErrorCode(string ErrorMessage, bool isNested, ref object functionResult)
        {
            if (isNested)
            {
                functionResult = ErrorMessage;
            }
            else
            {
                stopAndShowErrorMessage(ErrorMessage, PlatformParamPack.pickAllFormulas());
            }
        }

        private readonly static object locker = new object();
        /// <summary>
        /// Set after the first warning, so showErrorMessageOnce shows at most one box until
        /// ResetErrorMessagePopup clears it.
        /// </summary>
        private static bool alreadyPopped = false;

        private static void showErrorMessageOnce(string errorMessage)
        {
            lock (locker)
            {
                if (!alreadyPopped)
                {
                    MessageBoxHelper.ShowMessageBox(errorMessage, "Pelvefen Add-In");
                    alreadyPopped = true;
                }
            }
        }

        public static void ResetErrorMessagePopup()
        {
            alreadyPopped = false;
        }

        /// <summary>
        /// Counts consecutive auto-login attempts; checkErrorCode resets it to 0 on any normal
        /// response.
        /// </summary>
        private static int AutoLoginCount = 0;
        private static int MAX_FAILED_LOGIN_COUNT = 5;
        #endregion

        /// <summary>
        /// Returns true when the response can be parsed, and null or empty input gets the no-value
        /// display. Because &amp;&amp; binds tighter than ||, the first test matches an 8-byte
        /// login code or a 4-byte multi-query code, which show a one-time warning and try
        /// AutoLogin. An 8-byte unexpected code gives the no-value display, and a 4-byte
        /// flow-control code also shows a message box. Anything else, including other 4- or 8-byte
        /// responses, counts as data.
        /// </summary>
        public static bool checkErrorCode(byte[] response, bool isNested, ref object functionResult)
        {
            var isResultOk = false;
            if (response == null || response.Length == 0)
            {
                handleErrorCode(UserSetting.GetNoValueDisplay(), isNested, ref functionResult);
                return isResultOk;
            }

            int responseLength = response.Length;
            if (responseLength == 8 && Bytes2String(response).Equals(XMLSetting.getVariableInfo("EXCEPTION_LOGIN")) || responseLength == 4 && Bytes2String(response).Equals(XMLSetting.getVariableInfo("EXCEPTION_MULTI_QUERY")))
            {
                showErrorMessageOnce(XMLSetting.getTextInfo("EXCEL_SINGLE_QUERY_WARN"));
                isResultOk = AutoLogin(isNested, ref functionResult);
            }
            else if (responseLength == 8 && Bytes2String(response).Equals(XMLSetting.getVariableInfo("EXCEPTION_UNEXPECT")))
            {
                handleErrorCode(UserSetting.GetNoValueDisplay(), isNested, ref functionResult);
            }
            else if (responseLength == 4 && Bytes2String(response).Equals(XMLSetting.getVariableInfo("EXCEPTION_FLOW_CONTROL")))
            {
                MessageBoxHelper.ShowMessageBox(XMLSetting.getTextInfo("EXCEL_DAILY_FLOW_USED_UP"), "Pelvefen Add-In");
                handleErrorCode(UserSetting.GetNoValueDisplay(), isNested, ref functionResult);
            }
            else
            {
                AutoLoginCount = 0;
                isResultOk = true;
            }
            return isResultOk;
        }

        /// <summary>
        /// Gives up without logging in once the counter passes MAX_FAILED_LOGIN_COUNT. The
        /// increment comes before the test, so calls 1 to 5 try and the sixth returns false. An
        /// empty token after DoLogin counts as failure, and success on a non-nested call runs
        /// PlatformParamPack.recoverData.
        /// </summary>
        private static bool AutoLogin(bool isNested, ref object functionResult)
        {
            bool isResultOk = false;
            if (++AutoLoginCount > MAX_FAILED_LOGIN_COUNT)
            {
                return isResultOk;
            }
            ClientAttribution.DoLogin(false, true);
            if (string.IsNullOrEmpty(ClientAttribution.Token))
            {
                handleErrorCode(XMLSetting.getTextInfo("LPT_LOGIN_FAIL"), isNested, ref functionResult);
            }
            else
            {
                isResultOk = true;
                if (!isNested)
                {
                    PlatformParamPack.recoverData();
                }
                else
                {
                    functionResult = XMLSetting.getTextInfo("LPT_LOGIN_FAIL");
                }
            }
            return isResultOk;
        }

        /// <summary>
        /// The server response is checked by checkErrorCode and converted by trans2result,
        /// then stored by addToResultDictionary and addToPositionIdList.
        /// </summary>
        public static bool parseAndSave(byte[] response)
        {
            object tempResult = null;
            if (!checkErrorCode(response, false, ref tempResult))
            {
               return false;
            }

            // An empty list, whether from an error dialog or a parse failure, makes the call
            // return false.
            List<FunctionResult> functionResults = trans2result(response);
            if (functionResults.Count == 0)
            {
                return false;
            }

            // The set queues each position key once even when several results share it, so three
            // results from one cell add a single entry.
            HashSet<string> positionKey = new HashSet<string>();
            foreach (FunctionResult p in functionResults)
            {
                positionKey.Add(FunctionResult.getPositionKey(p.Guid));
                addToResultDictionary(p.Guid, p);
            }

            foreach (string post in positionKey)
            {
                FunctionResultPositions.addToPositionIdList(post);
            }
            return true;
        }

        #region utils
        /// <summary>
        /// Gives each formula with no result under either its parameter key or its full guid a
        /// non-cacheable no-value placeholder. The placeholder is stored under the full guid, so
        /// pickResult's old-format lookup finds it. hasError adds a resubmit message that
        /// showResult attaches as a comment. Queueing matches stopAndShowErrorMessage: the guid for
        /// plain formulas, and the shared range position once for range-reference ones.
        /// </summary>
        public static void addErrorFormulaResult(List<Formula> backupFormulas, bool hasError)
        {
            var list = new HashSet<string>();
            foreach (Formula f in backupFormulas)
            {
                string key = FunctionResult.getParameterKey(f.guid);
                bool hasResult;
                lock (resultlocker)
                {
                    hasResult = functionResults.ContainsKey(key) || functionResults.ContainsKey(f.guid);
                }
                if (!hasResult)
                {
                    FunctionResult defaultResult = new FunctionResult(DataObject.UserSetting.GetNoValueDisplay(), false);
                    if(hasError)
                    {
                        defaultResult.errorMSG = "Please resubmit your request";
                    }
                    lock (resultlocker)
                    {
                        functionResults[f.guid] = defaultResult;
                    }
                    if (!f.isRangeReferenceFormula())
                    {
                        FunctionResultPositions.addToPositionIdList(f.guid);
                    }
                    else
                    {
                        list.Add(f.SharedRangePosition);
                    }
                }
            }
            foreach (string k in list)
            {
                FunctionResultPositions.addToPositionIdList(k);
            }
        }
        #endregion
    }
}
