/*
 * Implements the add-in's Excel worksheet functions and the hidden macro commands behind its
 * dialogs. Each data function first checks the auto-calculate gate and the client token, then
 * normalises its arguments. It rejects inputs that carry another cell's error or marker text, and
 * finds the calling cell through getPosition. UDFProcess then either returns a result that is
 * cached or already fetched, or records the position and request in PositionPack and
 * PlatformParamPack and shows the processing text. Range formulas instead return a fixed marker
 * string, which hasNestedRange rejects when another formula uses it as input. The hidden commands
 * open dialogs or pages, and write formulas or settings back through queued macros and
 * UserSetting.
 */
using ExcelAddIn.Utils;
using ExcelAddIn.FormulaData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExcelDna.Integration;
using ExcelAddIn.RequestManagement;
using System.Windows.Forms;
using ExcelAddIn.Automation;
using ExcelAddIn.UI;
using ExcelAddIn.UI.Investments;
using ExcelAddIn.UI.EconomicData;
using System.Diagnostics;
using MIMICShared;
using MIMICShared.Model;
using Utilities;
using ExcelAddIn.DataObject;

namespace ExcelAddIn.UDFs
{
    /// <summary>
    /// Every member is static, so the class holds no per-instance state. All functions share the
    /// static fields below and the static packs and caches they call.
    /// </summary>
    public class DataFunctions
    {
        public static bool IsDoStuffLaterSuccess { get; set; }
        /// <summary>
        /// Singleton fetched once when the class is first used. The date-taking functions ask it
        /// whether the requested data point may have end dates in the future.
        /// </summary>
        static ExcelAddIn.Utils.DataIdMappings dataIdMappings = ExcelAddIn.Utils.DataIdMappings.GetInstance();       

        /// <summary>
        /// These three texts stand in the cell in place of data when a range formula has been
        /// expanded by RangeUDFProcess. hasNestedRange compares inputs against them, so they must
        /// stay distinct from any real value a cell could show.
        /// </summary>
        public static readonly string MSDP_RANGE_RESULT = "Discrete Function";
        public static readonly string IXTEVIK_RANGE_RESULT = "Series Function";
        public static readonly string MSHOLDING_RANGE_RESULT = "Fund of Funds";

        /// <summary>
        /// Overwrites pos with the calling cell's position, so the caller's new Position() is
        /// discarded. It returns false when there is no calling cell, or when the automation
        /// controller gives an empty formula string for it. The argument text is copied onto the
        /// position before the formula string is looked up.
        /// </summary>
        static bool getPosition(ref Position pos, Object security = null, Object dataPoint = null, Object parameter = null)
        {
            pos = UDFUtils.getUDFPosition();
            if (pos == null)
            {
                return false;
            }
            convertParemeters(pos, security, dataPoint, parameter);
            pos.formulaString = AutomationController.GetInstance().GetFormula(pos);
            if (String.IsNullOrEmpty(pos.formulaString))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null argument leaves the matching field unchanged. Any other argument is stored as its
        /// ToString text.
        /// </summary>
        static void convertParemeters(Position pos, Object security, Object dataPoint, Object parameter)
        {
            if (security != null)
            {
                pos.security = security.ToString();
            }
            if (dataPoint != null)
            {
                pos.dataPoint = dataPoint.ToString();
            }
            if (parameter != null)
            {
                pos.actualParametersString = parameter.ToString();
            }
        }

        /// <summary>
        /// A formula set that references a range takes the range path. Otherwise exactly one
        /// formula must be present; zero or several are logged and give #VALUE!.
        /// </summary>
        static Object UDFProcess(RangeFormulas rangeformulas, Position pos)
        {
            List<Formula> formulas = rangeformulas.getFormulas();
            if (rangeformulas.hasRangeReference())
            {
                return RangeUDFProcess(rangeformulas, pos);
            }
            if (formulas.Count == 1)
            {
                return UDFProcess(formulas[0], pos);
            }
            Helper.LogError("Invalid formula count in UDFProcess");
            return ExcelError.ExcelErrorValue;
        }

        /// <summary>
        /// When calculateRange succeeds, the cell shows the marker that matches the formula type.
        /// If calculateRange fails, or the type matches none of the three branches, the position
        /// and the formulas filled in through the out parameter are queued, and the processing text
        /// is returned.
        /// </summary>
        static Object RangeUDFProcess(RangeFormulas rangeformulas, Position pos)
        {
            SortedSet<Formula>  formulas = null;
            if (rangeformulas.calculateRange(out formulas, pos))
            {
                if (rangeformulas.FormulaType == DataTypeInfo.Time_Period)
                {
                    return IXTEVIK_RANGE_RESULT;
                }
                else if (rangeformulas.FormulaType == DataTypeInfo.Data_Point)
                {
                    return MSDP_RANGE_RESULT;
                }
                else if (rangeformulas.FormulaType == DataTypeInfo.Holding_Info)
                {
                    return MSHOLDING_RANGE_RESULT;
                }
            }
            PositionPack.addPosition(pos);
            PlatformParamPack.insert(formulas);
            return XMLSetting.getTextInfo("LPT_PROCCESSING");
        }

        /// <summary>
        /// Builds the guid from the formula hash and the cell hash, so a formula with hash A in a
        /// cell with hash B is keyed "A-B". This replaces any guid the caller set. The cache lookup
        /// uses only the formula hash, so cells with the same formula share one cached result,
        /// while fetched results in FunctionResultPack are kept per cell.
        /// </summary>
        static Object UDFProcess(Formula formula, Position pos)
        {
            formula.guid = formula.Hash + "-" + pos.Hash;
            FunctionResult result = null;
            if (RequestCacheController.needToGetFromCache(pos))
            {
                // The cache is consulted only when RequestCacheController says this position may
                // use it.
                result = FunctionResultCache.GetCachedItem(formula.Hash) as FunctionResult;
                if (result != null)
                {
                    // Any pack entry held under the formula hash is removed before the cached copy
                    // is used.
                    FunctionResultPack.deleteResult(formula.Hash);
                    result.updateHeader(pos);
                    // The result's header is updated to this position, and the result is queued
                    // for display. The removeFormula call then clears any record made for this
                    // cell by recordProcessingReferenceFormula, because the cell now has data.
                    ShowResultTask.InsertResults2Queue(result, pos);
                    ProcessingReferenceFormulas.removeFormula(pos.Hash);
                    // The isIXTEVIK flag selects which form of the result the cell itself returns.
                    return result.getFunctionReturn(formula.isIXTEVIK );
                }
            }
            // pickResult is keyed by the per-cell guid built above.
            result = FunctionResultPack.pickResult(formula.guid);
            if (result != null)
            {
                result.updateHeader(pos);
                ShowResultTask.InsertResults2Queue(result, pos);
                ProcessingReferenceFormulas.removeFormula(pos.Hash);
                return result.getFunctionReturn(formula.isIXTEVIK);
            }
            // No result yet, so the position and request are registered, and the cell shows the
            // processing text until a later evaluation finds the result in the pack.
            PositionPack.addPosition(pos);
            PlatformParamPack.insert(formula);            
            return XMLSetting.getTextInfo("LPT_PROCCESSING");
        }

        /// <summary>
        /// Unlike validateSingleParameter, this only looks for the processing text anywhere inside
        /// each value, not for an exact match. The first hit sets the message and stops. An empty
        /// list passes.
        /// </summary>
        static bool validateNonEssentialParameter(ref String errorMessage, params String[] values)
        {
            bool ret = true;
            foreach (String value in values)
            {
                if (value.Contains(XMLSetting.getTextInfo("LPT_PROCCESSING")))
                {
                    errorMessage = XMLSetting.getTextInfo("LPT_PROCCESSING");
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Only string arguments are kept. Numbers, arrays and ExcelDna missing or empty objects
        /// are logged and dropped, so they are never validated. For example, ("X", 3.0) yields
        /// ["X"] and logs the 3.0.
        /// </summary>
        static List<String> assembleReferencedParameters(params Object[] values)
        {
            List<String> parameters = new List<string>();
            foreach (Object value in values)
            {
                if (value is String)
                {
                    parameters.Add(value.ToString());
                }
                else
                {
                    Helper.LogError(string.Format("Unknown type parameter: {0}",value.ToString()));
                }
            }
            return parameters;
        }

        /// <summary>
        /// Checks the conditions in order and stops at the first match. An empty value, or a value
        /// equal to one of the texts a failed cell can display, counts as invalid. The error
        /// message is set to that same text, so a dependent formula shows its input's error instead
        /// of querying with it.
        /// </summary>
        static bool validateSingleParameter(ref String errorMessage, string parameter)
        {
            bool ret = true;
            if (String.IsNullOrEmpty(parameter))
            {
                errorMessage = XMLSetting.getTextInfo("LPT_NULL_PARA");
                ret = false;
            }
            else if (parameter.CompareTo(XMLSetting.getTextInfo("LPT_NULL_PARA")) == 0)
            {
                errorMessage = XMLSetting.getTextInfo("LPT_NULL_PARA");
                ret = false;
            }
            else if (parameter.CompareTo(XMLSetting.getTextInfo("LPT_N_A")) == 0)
            {
                errorMessage = XMLSetting.getTextInfo("LPT_N_A");
                ret = false;
            }
            else if (parameter.CompareTo(UserSetting.ERROR_MESSAGE_BLANK) == 0)
            {
                errorMessage = UserSetting.ERROR_MESSAGE_BLANK;
                ret = false;
            }
            else if (parameter.CompareTo(UserSetting.ERROR_MESSAGE_DASH) == 0)
            {
                errorMessage = UserSetting.ERROR_MESSAGE_DASH;
                ret = false;
            }
            else if (parameter.CompareTo(XMLSetting.getTextInfo("LPT_LOGIN_FAIL")) == 0)
            {
                errorMessage = XMLSetting.getTextInfo("LPT_LOGIN_FAIL");
                ret = false;
            }
            else if (parameter.CompareTo(XMLSetting.getTextInfo("LPT_NETWORK_ERROR")) == 0)
            {
                errorMessage = XMLSetting.getTextInfo("LPT_NETWORK_ERROR");
                ret = false;
            }
            else if (parameter.CompareTo(XMLSetting.getTextInfo("LPT_PROCCESSING")) == 0)
            {
                errorMessage = XMLSetting.getTextInfo("LPT_PROCCESSING");
                ret = false;
            }
            else if (parameter.CompareTo("ExcelDna.Integration.ExcelEmpty") == 0)
            {
                errorMessage = XMLSetting.getTextInfo("LPT_NULL_PARA");
                ret = false;
            }
            else if (parameter.CompareTo("ExcelDna.Integration.ExcelMissing") == 0)
            {
                errorMessage = XMLSetting.getTextInfo("LPT_NULL_PARA");
                ret = false;
            } 
            return ret;
        }

        /// <summary>
        /// Validates each string argument in turn and stops at the first failure. The message
        /// therefore comes from that argument. With no string arguments the result is true.
        /// </summary>
        public static bool validateParameters(ref String errorMessage, params Object[] values)
        {
            bool ret = true;
            List<string> referencedParameters = assembleReferencedParameters(values);
            foreach (String value in referencedParameters)
            {
                ret = validateSingleParameter(ref errorMessage, value);
                if (!ret)
                {
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns true with the null-parameter text when an input equals that text. It returns
        /// true with the N/A text when an input equals the discrete or series marker, or the
        /// fund-of-funds marker but only for a holding formula. For example, a value of "Fund of
        /// Funds" is rejected for MSHOLDING but passes here for MSDP.
        /// </summary>
        public static bool hasNestedRange(ref String errorMessage, bool isHoldingFormula = false, params Object[] values)
        {
            List<string> referencedParameters = assembleReferencedParameters(values);
            foreach (String value in referencedParameters)
            {
                if (value.CompareTo(XMLSetting.getTextInfo("LPT_NULL_PARA")) == 0)
                {
                    errorMessage = XMLSetting.getTextInfo("LPT_NULL_PARA");
                    return true;
                }
                else if ( value.CompareTo(MSDP_RANGE_RESULT) == 0 ||
                     value.CompareTo(IXTEVIK_RANGE_RESULT) == 0 ||
                     (value.CompareTo(MSHOLDING_RANGE_RESULT) == 0 && isHoldingFormula))
                {
                    errorMessage = XMLSetting.getTextInfo("LPT_N_A");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Acts only when the message is the processing text, meaning an input cell is still
        /// waiting for data. The calling cell is then added to PositionPack and its hash to
        /// ProcessingReferenceFormulas. Any other message, or a call with no calling cell, records
        /// nothing.
        /// </summary>
        static void recordProcessingReferenceFormula(string value)
        {
            if (value.CompareTo(XMLSetting.getTextInfo("LPT_PROCCESSING")) == 0)
            {
                //process this formula later, here just record it
                Position pos = new Position();
                if (!getPosition(ref pos))
                {
                    return;
                }
                PositionPack.addPosition(pos);
                ProcessingReferenceFormulas.addFormula(pos.Hash);
            }
        }

        /// <summary>
        /// Moves a parameter string found in a date slot into the parameter first. If isNeedDate is
        /// set and both dates are empty, it succeeds with empty dates and skips DateTimeHandler.
        /// Otherwise a parse failure copies the handler's message. A start date equal to
        /// INCEPTION_DATE, ignoring case, is kept as typed. Otherwise both dates are replaced with
        /// the handler's normalised values.
        /// </summary>
        public static bool parseDateTime(ref string startDate, ref string endDate, ref string parameter, ref String errorMessage, bool isNeedDate, string formula, bool isFutureDateAllowed = false)
        {
            replaceDateParameter(ref startDate, ref endDate, ref parameter);
            if (isNeedDate && String.IsNullOrEmpty(startDate) && string.IsNullOrEmpty(endDate))
            {
                startDate = "";
                endDate = "";
                return true;
            }
            DateTimeHandler handler = new DateTimeHandler(startDate, endDate, formula);
            if (!handler.parseDate(isFutureDateAllowed))
            {
                errorMessage = handler.ErrorMessage;
                return false;
            }
            if (string.Compare(startDate, DateTimeHandler.INCEPTION_DATE, true) != 0)
            {
                startDate = handler.getStartDate();
            }
            endDate = handler.getEndDate();
            return true;
        }

        /// <summary>
        /// The first pass rejects the whole range if any formula's security or data point is a
        /// nested range marker or the null text. The second pass drops each formula with an invalid
        /// security or data point, records it if it was only still processing, and keeps the rest.
        /// </summary>
        static bool validateRangeParameters(ref string errorMessage, RangeFormulas rangeformulas)
        {
            //process nested veltero formula in cell
            List<Formula> formulas = rangeformulas.getFormulas();
            foreach (Formula formula in formulas)
            {
                if (hasNestedRange(ref errorMessage, formula.FormulaType == DataTypeInfo.Holding_Info, formula.Security, formula.DataPoint))
                {
                    return false;
                }
            }
            formulas = new List<Formula>();
            //filter the paramater which is not valide
            foreach (Formula formula in rangeformulas.getFormulas())
            {
                if (!validateParameters(ref errorMessage, formula.Security, formula.DataPoint))
                {
                    recordProcessingReferenceFormula(errorMessage);
                    continue;
                }
                formulas.Add(formula);
            }
            // When every formula was dropped, errorMessage holds the message of the last formula
            // rejected.
            if (formulas.Count <= 0)
            {
                return false;//all formulas are invalid
            }
            // From here on only the surviving formulas are part of the request.
            rangeformulas.setFormulas(formulas);

            // Only series ranges must have a valid start date, and the parameter is then checked
            // only for embedded processing text.
            if (rangeformulas.isIXTEVIK
                && !validateParameters(ref errorMessage, rangeformulas.StartDate))
            {
                recordProcessingReferenceFormula(errorMessage);
                return false;
            }
            if (!validateNonEssentialParameter(ref errorMessage, rangeformulas.Parameter))
            {
                recordProcessingReferenceFormula(errorMessage);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A missing argument gives "", and a string is kept as is. A 2-D array gives its non-empty
        /// string cells joined with commas, with the trailing comma removed. Arrays of any other
        /// rank give "", and other values use ToString. Non-string cells, such as numbers, are
        /// skipped.
        /// </summary>
        static string convertRangeAdditionalPara(Object parameter)
        {
            StringBuilder builder = new StringBuilder();
            String ret;
            if (parameter is ExcelMissing)
            {
                builder.Append("");
            }
            else if (parameter is String)
            {
                builder.Append(parameter as String);
            }
            else if (parameter is Array)
            {
                Array array = parameter as Array;
                if (array.Rank == 2)//a cell range is passed as a 2-D array by excel-dna
                {
                    int column = array.GetLength(0);
                    int row = array.GetLength(1);
                    // The first index is the outer loop. For object[2,2] holding a,b in row 0 and
                    // c,d in row 1, the builder gets "a,b,c,d,", which is trimmed to "a,b,c,d".
                    for (int c = 0; c < column; ++c)
                    {
                        for (int r = 0; r < row; ++r)
                        {
                            string value = array.GetValue(c, r) as string;
                            if (!string.IsNullOrEmpty(value))
                            {
                                builder.Append(value);
                                builder.Append(",");
                            }
                        }
                    }
                }
            }
            else
            {
                builder.Append(parameter.ToString());
            }

            ret = builder.ToString();
            if (ret.EndsWith(","))
            {
                ret = ret.Substring(0, ret.Length - 1);
            }
            return ret;
        }

        /// <summary>
        /// Follows the same rules as convertRangeAdditionalPara, except that for a 2-D array only
        /// element [0,0] is used, and only when it is a string.
        /// </summary>
        static string convertRangeDate(Object dateObj)
        {
            String ret = "";
            if (dateObj is ExcelMissing)
            {
                ret = "";
            }
            else if (dateObj is String)
            {
                ret = dateObj as String;
            }
            else if (dateObj is Array)
            {
                Array array = dateObj as Array;
                if (array.Rank == 2)
                {
                    int column = array.GetLength(0);
                    int row = array.GetLength(1);
                    if (column >= 1 && row >= 1)//only process first value in array
                    {
                        ret = array.GetValue(0, 0) as string;
                    }
                }
            }
            else
            {
                ret = dateObj.ToString();
            }
            return ret;
        }

        /// <summary>
        /// The members number from 1, so OMIT_START_DATE is 1, OMIT_END_DATE is 2 and OMIT_NONE is
        /// 3.
        /// </summary>
        enum IXTEVIKOmittanceFlag { OMIT_START_DATE = 1, OMIT_END_DATE, OMIT_NONE };

        /// <summary>
        /// Detects a parameter string typed into a date slot, recognised by its "=". If both the
        /// end date and the parameter are empty and the start contains "=", the start slot holds
        /// the parameter. If only the parameter is empty and the end contains "=", the end slot
        /// holds it. For example, start "k=v" with the others empty gives OMIT_START_DATE.
        /// </summary>
        static IXTEVIKOmittanceFlag findOmittedParameters(string startDate, string endDate, string parameter)
        {
            IXTEVIKOmittanceFlag ret = IXTEVIKOmittanceFlag.OMIT_NONE;
            if (endDate.CompareTo("") == 0
                && parameter.CompareTo("") == 0
                && startDate.Contains("="))
            {
                ret = IXTEVIKOmittanceFlag.OMIT_START_DATE;
            }
            else if (parameter.CompareTo("") == 0
                && endDate.Contains("="))
            {
                ret = IXTEVIKOmittanceFlag.OMIT_END_DATE;
            }
            return ret;
        }

        /// <summary>
        /// All three arguments are first joined with convertRangeAdditionalPara for detection, so a
        /// shifted parameter keeps every cell of a range. A date that stays in its slot is re-read
        /// with convertRangeDate, which takes only the first cell. For example, start "s" and end
        /// "k=v" with no parameter give start "s", end "" and parameter "k=v".
        /// </summary>
        static void handleOmittedParameters(ref string startDate, ref string endDate, ref string parameter, Object startDateObj, Object endDateObj, Object paraObj)
        {
            string formatedStartDate = convertRangeAdditionalPara(startDateObj);
            string formatedEndDate = convertRangeAdditionalPara(endDateObj);
            string formatedPara = convertRangeAdditionalPara(paraObj);
            string newformatedStartDate;
            string newformatedEndDate;
            string newformatedPara;

            IXTEVIKOmittanceFlag flag = findOmittedParameters(formatedStartDate, formatedEndDate, formatedPara);
            if (flag == IXTEVIKOmittanceFlag.OMIT_START_DATE)
            {
                newformatedPara = formatedStartDate;
                newformatedStartDate = "";
                newformatedEndDate = "";
            }
            else if (flag == IXTEVIKOmittanceFlag.OMIT_END_DATE)
            {
                newformatedPara = formatedEndDate;
                newformatedEndDate = "";
                newformatedStartDate = convertRangeDate(startDateObj);
            }
            else
            {
                newformatedStartDate = convertRangeDate(startDateObj);
                newformatedEndDate = convertRangeDate(endDateObj);
                newformatedPara = formatedPara;
            }
            startDate = newformatedStartDate;
            endDate = newformatedEndDate;
            parameter = newformatedPara;
        }

        /// <summary>
        /// A process-wide flag, set on the first call made while the user settings are not yet
        /// initialised.
        /// </summary>
        static bool tryOnce = false;
        /// <summary>
        /// True means the function should skip work and return the placeholder. While the settings
        /// are uninitialised, only the first call loads auto-calculate and goes on to the main
        /// check, and every later call returns false, so calculation proceeds. Once the settings
        /// are loaded, calculation is skipped when auto-calculate is off, unless the call came from
        /// the ribbon.
        /// </summary>
        static bool NotCalculate()
        {
            if (!UserSetting.Initalized)
            {
                if (!tryOnce)
                {
                    UserSetting.GetAutoCalculate();
                    tryOnce = true;
                }
                else
                    return false;
            }
            if (!UserSetting.GetAutoCalculate() &&
                !RequestCacheController.callFromRibbon)
            {
                return true;
            }
            return false;
        }

        [ExcelFunction(IsMacroType = true, Description = "MSDP works for retrieving current and mostly discrete data points. The data value could be static effective at the point of time in the past, e.g., last business day or last month-end", Category = "Pelvefen Add-In", HelpTopic = "ExcelAPI_Help.chm!230")]
        public static object MSDP(object security, object dataPoint, object parameter, String paraNoUse1, string paraNoUse2)
        {
            MIMICShared.Helper.LogInfo("IN MSDP");
            if (NotCalculate())
            {
                return FormulaUtils.VELTERO_FUNCTION;
            }
            
            if (!ClientAttribution.HasToken)
            {
                return ExcelError.ExcelErrorValue;
            }

            // Extra parameters given as a cell range are joined into one comma-separated string
            // before the formulas are built.
            string formatedPara = convertRangeAdditionalPara(parameter);
            string errorMessage = "";

            // The discrete form carries no dates, so both date arguments are empty.
            RangeFormulas rangeFormulas = new RangeFormulas(security, dataPoint, "", "", formatedPara, DataTypeInfo.Data_Point, false);
            // Range references and parameters are validated before the calling cell is resolved. A
            // failure here therefore returns its message without touching the cell's position.
            if (!rangeFormulas.validateRangeReferences())
            {
                return rangeFormulas.ErrorMessage;
            }
            if (!validateRangeParameters(ref errorMessage, rangeFormulas))
            {
                return errorMessage;
            }
            //get my spreadsheet position, so as to built the result area.
            Position pos = new Position();
            // No calling cell, or no formula text for it, shows the user's no-value display text.
            if (!getPosition(ref pos, security, dataPoint, formatedPara))
            {
                return UserSetting.GetNoValueDisplay();
            }
            return UDFProcess(rangeFormulas, pos);
        }

        [ExcelFunction(IsMacroType = true, Description = "IXTEVIK is used to query historical data at various time frequencies", Category = "Pelvefen Add-In", HelpTopic = "ExcelAPI_Help.chm!250")]
        public static object IXTEVIK(object security, object dataPoint, object startDate, object endDate, object parameter)
        {
            Helper.LogInfo("IN IXTEVIK | dataPoint: " + dataPoint?.ToString());
            if(NotCalculate())
            {
                return FormulaUtils.VELTERO_FUNCTION;
            }
            
            if (!ClientAttribution.HasToken)
            {
                return ExcelError.ExcelErrorValue;
            }

            string formatedStartDate = "";
            string formatedEndDate = "";
            string formatedParameter = "";
            // Moves a parameter string typed into a date slot to the parameter, and reduces date
            // ranges to their first cell.
            handleOmittedParameters(ref formatedStartDate, ref formatedEndDate, ref formatedParameter, startDate, endDate, parameter);

            string result = "";
            RangeFormulas rangeFormulas = new RangeFormulas(security, dataPoint, formatedStartDate, formatedEndDate, formatedParameter, DataTypeInfo.Time_Period, true);

            // The position is resolved before validation, unlike in MSDP, so that each failure
            // below can clear the range data previously written for this cell.
            Position pos = new Position();
            if (!getPosition(ref pos, security, dataPoint, formatedParameter))
            {
                return UserSetting.GetNoValueDisplay();
            }


            if (!rangeFormulas.validateRangeReferences())
            {
                return rangeFormulas.ErrorMessage;
            }
            if (!validateRangeParameters(ref result, rangeFormulas))
            {
                AutomationController.GetInstance().ClearRangeData(pos);
                return result;
            }
            // isNeedDate is false, so empty dates still go through DateTimeHandler. Whether future
            // end dates are accepted depends on the data point's mapping.
            if (!parseDateTime(ref formatedStartDate, ref formatedEndDate, ref formatedParameter, ref result, false, pos.formulaString, dataIdMappings.isFutureDateAllowed(dataPoint)))
            {
                AutomationController.GetInstance().ClearRangeData(pos);
                return result;
            }

            // The range formulas are built with the raw dates and receive the normalised dates
            // only after parsing succeeds.
            rangeFormulas.updateDate(formatedStartDate, formatedEndDate);
            
            return UDFProcess(rangeFormulas, pos);
        }

        /// <summary>
        /// A single-cell function. Its security and data point arrive as strings, and it builds one
        /// Formula instead of a range set.
        /// </summary>
        [ExcelFunction(IsMacroType = true, Description = "MSOWNER is used to query detailed owner analysis", Category = "Pelvefen Add-In", HelpTopic = "ExcelAPI_Help.chm!360")]
        public static object MSOWNER(string security, string dataPoint, string startDate, string endDate, string parameter)
        {
            if(NotCalculate())
            {
                return FormulaUtils.VELTERO_FUNCTION;
            }
            
            if (!ClientAttribution.HasToken)
            {
                return ExcelError.ExcelErrorValue;
            }

            string formatedStartDate = "";
            string formatedEndDate = "";
            string formatedParameter = "";
            handleOmittedParameters(ref formatedStartDate, ref formatedEndDate, ref formatedParameter, startDate, endDate, parameter);

            string result = "";
            if (!validateParameters(ref result, security, dataPoint))
            {
                // A failure caused by an input that is still processing registers this cell, so it
                // can be handled once that input has data.
                recordProcessingReferenceFormula(result);
                return result;
            }

            Position pos = new Position();
            if (!getPosition(ref pos, security, dataPoint, formatedParameter))
            {
                return UserSetting.GetNoValueDisplay();
            }
            // isNeedDate is true, so two empty dates are accepted without parsing.
            if (!parseDateTime(ref formatedStartDate, ref formatedEndDate, ref formatedParameter, ref result, true, pos.formulaString, dataIdMappings.isFutureDateAllowed(dataPoint)))
            {
                return result;
            }
            // The new GUID is replaced in UDFProcess by the hash-based key.
            Formula formula = new Formula { Security = security, DataPoint = dataPoint, StartDate = formatedStartDate, EndDate = formatedEndDate, guid = Guid.NewGuid().ToString(), FormulaType = DataTypeInfo.Owner_Ship
                                          ,isIXTEVIK = false};
            formula.setParameters(formatedParameter);

            return UDFProcess(formula, pos);
        }

        [ExcelFunction(IsMacroType = true, Description = "MSECON is used to query historical economic indicators at various time frequencies", Category = "Pelvefen Add-In", HelpTopic = "ExcelAPI_Help.chm!340")]
        public static object MSECON(string security, string dataPoint, object startDate, object endDate, object parameter)
        {
            if (NotCalculate())
            {
                return FormulaUtils.VELTERO_FUNCTION;
            }
            
            if (!ClientAttribution.HasToken)
            {
                return ExcelError.ExcelErrorValue;
            }

            string formatedStartDate = "";
            string formatedEndDate = "";
            string formatedParameter = "";
            handleOmittedParameters(ref formatedStartDate, ref formatedEndDate, ref formatedParameter, startDate, endDate, parameter);
            string result = "";

            // The raw date objects are validated too, but only when they are strings, because
            // assembleReferencedParameters drops other types.
            if (!validateParameters(ref result, security, dataPoint, startDate, endDate))
            {
                recordProcessingReferenceFormula(result);
                return result;
            }

            Position pos = new Position();
            if (!getPosition(ref pos, security, dataPoint, formatedParameter))
            {
                return UserSetting.GetNoValueDisplay();
            }

            if (!parseDateTime(ref formatedStartDate, ref formatedEndDate, ref formatedParameter, ref result, false, pos.formulaString, dataIdMappings.isFutureDateAllowed(dataPoint)))
            {
                return result;
            }

            Formula formula = new Formula { Security = security, DataPoint = dataPoint, StartDate = formatedStartDate, EndDate = formatedEndDate, guid = Guid.NewGuid().ToString(), FormulaType = DataTypeInfo.Econ_Data
                                          , isIXTEVIK = false};
            formula.setParameters(formatedParameter);

            return UDFProcess(formula, pos);
        }

        /// <summary>
        /// Applies the same rules as findOmittedParameters, but moves the values in place. When the
        /// parameter sat in the end slot, the start date is left as it was.
        /// </summary>
        static void replaceDateParameter(ref string startDate, ref string endDate, ref string parameter)
        {
            if (endDate.CompareTo("") == 0
                && parameter.CompareTo("") == 0
                && startDate.Contains("="))
            {
                parameter = startDate;
                startDate = "";
                endDate = "";
            }
            else if (parameter.CompareTo("") == 0
                && endDate.Contains("="))
            {
                parameter = endDate;
                endDate = "";
            }
        }

        [ExcelFunction(IsMacroType = true, Description = "MSHOLDING is designed for retrieving holdings of portfolios", Category = "Pelvefen Add-In", HelpTopic = "ExcelAPI_Help.chm!300")]
        public static object MSHOLDING(object security, string dataPoint, object startDate, object endDate, object parameter)
        {
            if (NotCalculate())
            {
                return FormulaUtils.VELTERO_FUNCTION;
            }
            
            if (!ClientAttribution.HasToken)
            {
                return ExcelError.ExcelErrorValue;
            }

            string formatedStartDate = "";
            string formatedEndDate = "";
            string formatedParameter = "";
            handleOmittedParameters(ref formatedStartDate, ref formatedEndDate, ref formatedParameter, startDate, endDate, parameter);
            string result = "";

            // Holding formulas use the range path, so a security range expands into several
            // holding formulas, and the fund-of-funds marker counts as a nested range for them.
            RangeFormulas rangeFormulas = new RangeFormulas(security, dataPoint, formatedStartDate, formatedEndDate, formatedParameter, DataTypeInfo.Holding_Info, false);

            if (!rangeFormulas.validateRangeReferences())
            {
                return rangeFormulas.ErrorMessage;
            }
            if (!validateRangeParameters(ref result, rangeFormulas))
            {
                return result;
            }

            //get my spreadsheet position, so as to built the result area.
            Position pos = new Position();
            if (!getPosition(ref pos, security, dataPoint, formatedParameter))
            {
                return UserSetting.GetNoValueDisplay();
            }

            // Dates are optional here, because isNeedDate is true.
            if (!parseDateTime(ref formatedStartDate, ref formatedEndDate, ref formatedParameter, ref result, true, pos.formulaString, dataIdMappings.isFutureDateAllowed(dataPoint)))
            {
                return result;
            }

            rangeFormulas.updateDate(formatedStartDate, formatedEndDate);

            return UDFProcess(rangeFormulas, pos);
        }

        [ExcelFunction(IsMacroType = true, Description = "MSMEMBER is designed for retrieving the IDs of all members of an investment list or a search, which is saved in Direct", Category = "Pelvefen Add-In", HelpTopic = "ExcelAPI_Help.chm!320")]
        public static object MSMEMBER(string sourceId, string groupValue, string securityId, string parameter)
        {
            if(NotCalculate())
            {
                return FormulaUtils.VELTERO_FUNCTION;
            }
            
            if (!ClientAttribution.HasToken)
            {
                return ExcelError.ExcelErrorValue;
            }
            string result = "";
            if (!validateParameters(ref result, sourceId, groupValue, securityId))
            {
                recordProcessingReferenceFormula(result);
                return result;
            }
            Position pos = new Position();
            // The position records groupValue in its security field and securityId in its
            // data-point field.
            if (!getPosition(ref pos, groupValue, securityId, parameter))
            {
                return UserSetting.GetNoValueDisplay();
            }
            // In the interpolated string, the doubled braces become literal braces. So sourceId
            // "S" and groupValue "G" give the data point "S{{0}}G".
            Formula formula = new Formula { Security = securityId, DataPoint = $"{sourceId}{{{{0}}}}{groupValue}", guid = Guid.NewGuid().ToString(), FormulaType = DataTypeInfo.Member_Info
                                             ,isIXTEVIK = false};
            formula.setParameters(parameter);

            return UDFProcess(formula, pos);
        }

        /// <summary>
        /// Has no auto-calculate or token check. The date format is applied to the calling cell
        /// before the text is parsed, and input is trimmed and lower-cased, so case and surrounding
        /// spaces do not matter. A failed parse shows the no-value display text. Otherwise the
        /// DateTime itself is returned.
        /// </summary>
        [ExcelFunction(IsMacroType = true, Description = "A lot of special date strings have their own meaning in expressing date. And their value changes as calendar date changes", Category = "Pelvefen Add-In", HelpTopic = "ExcelAPI_Help.chm!280")]
        public static object MSDATE(string date)
        {
            Position pos = new Position();
            if (!getPosition(ref pos))
            {
                return UserSetting.GetNoValueDisplay();
            }
            AutomationController.GetInstance().SetNumberFormat(pos, ExcelType.DATE_NORMAL);
            DateTime ret = DateTime.Now;
            date = date.Trim().ToLower();
            if (!DateTimeHandler.parseSingleDateString(date, ref ret, false, ""))
            {
                return UserSetting.GetNoValueDisplay();
            }
            return ret;
        }

        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object CallAbout()
        {
            // The dialog is modal, and the function returns true whatever the dialog result.
            AboutDialog about = new AboutDialog();
            about.ShowDialog();
            return true;
        }
        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object CallFeedback()
        {
            String subjectString = "Pelvefen Add-In";
            // The version follows the subject text after a single space, because the format string
            // ends with one.
            String url = XMLSetting.getFeedBackPage()
                         + string.Format("&subject={0} ", subjectString)
                         + XMLSetting.getVersion();
            // The form is disposed by the using block when the modal dialog closes.
            using (WebSiteForm web = new WebSiteForm(url))
            {
                web.Height = 906;
                web.Width = 720;
                web.MaximizeBox = false;
                web.MinimizeBox = false;
                web.StartPosition = FormStartPosition.CenterParent;
                web.ShowDialog();
            }
            return true;
        }
        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object CallDataDictionary()
        {
            // Process.Start hands the configured page to the shell, which opens its default
            // handler. The call returns without waiting.
            Process.Start(XMLSetting.getDataDictionaryPage());
            return true;
        }
        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object CallPelvefenTemplates()
        {
            Process.Start(XMLSetting.getTemplatePage());
            return true;
        }

        /// <summary>
        /// Only a formula that starts with one of the add-in's functions and is not nested is
        /// parsed into a formula string and a JSON reference. A formula with several securities or
        /// data points blanks both outputs. Any other formula blanks only the formula and leaves
        /// jsonreference as passed in.
        /// </summary>
        public static void parseFormula(ref string formula, ref string jsonreference)
        {
            if (FormulaUtils.startWithUDF(formula)
                && !FormulaUtils.isNestedFormula(formula))
            {
                FormulaParser parser = new FormulaParser(formula);
                parser.parseFormula(FormulaParserPurpose.FORM_JSON);
                formula = parser.getFormula();
                jsonreference = parser.getformulaJson();
                if (parser.getIsMultipleSecDPFormula())
                {
                    formula = "";
                    jsonreference = "";
                }
            }
            else
            {
                formula = "";
            }
        }

        /// <summary>
        /// Builds the query string from the version, a userlog flag, the client token, the locale
        /// date format, and the parsed formula with its JSON reference. The userlog flag is "1"
        /// when a user name is set and "0" when not. A formula that parseFormula rejects is sent as
        /// an empty value.
        /// </summary>
        static string expandUrlParameters(string url, string formula)
        {
            KeyValuePair<string, string> version = new KeyValuePair<string, string>("Version", XMLSetting.getVersion());
            string userlog = "";
            if (StringUtil.IsNotNullOrEmpty(UserCredentials.ExcelAPI_User))
            {
                userlog = "1";
            }
            else
            {
                userlog = "0";
            }

            KeyValuePair<string, string> userlogKeyValue = new KeyValuePair<string, string>("userlog", userlog);
            KeyValuePair<string, string> tokenParameter = new KeyValuePair<string, string>("tk", ClientAttribution.Token);
            KeyValuePair<string, string> dateformat = new KeyValuePair<string, string>("DateFmt", LocaleInfo.getDateFormat());

            string formulaJson = "";
            parseFormula(ref formula, ref formulaJson);
            KeyValuePair<string, string> formulaParameter = new KeyValuePair<string, string>("formulaResult", formula);
            KeyValuePair<string, string> formulaJsonParameter = new KeyValuePair<string, string>("Reference", formulaJson);

            return HttpUtils.BuildQueryString(url, version, userlogKeyValue, tokenParameter, dateformat, formulaParameter, formulaJsonParameter);
        }

        /// <summary>
        /// Splits the formula and returns only the result value of its security part.
        /// </summary>
        static string getSecurity(string formula)
        {
            FormulaSpliter spliter = new FormulaSpliter(formula, FormulaSplitType.Others);
            spliter.parseFormula();
            return spliter.Security.ResultValue;
        }

        /// <summary>
        /// Groups formulas by upper-cased security, so "abc" and "ABC" share a group. Formulas
        /// whose security cannot be found are logged and skipped. A security with one formula
        /// writes under its own name, prefixed "Owner_" for ownership. Several formulas are
        /// numbered, for example "ABC - 0" and "ABC - 1", or "Owner_ABC-0" and "Owner_ABC-1".
        /// </summary>
        static void setHoldingFormulas(List<string> formulas, bool IsOwner = false)
        {
            if (formulas.Count == 0)
            {
                return;
            }
            Dictionary<string, List<string>> parsedFormulas = new Dictionary<string, List<string>>();
            foreach (string f in formulas)
            {
                string sec = getSecurity(f);
                if (string.IsNullOrEmpty(sec))
                {
                    Helper.LogError(string.Format("Fail to get security in current holding, {0}", f));
                    continue;
                }
                sec = sec.ToUpper();
                if (parsedFormulas.ContainsKey(sec))
                {
                    parsedFormulas[sec].Add(f);
                }
                else
                {
                    List<string> formulaList = new List<string>();
                    formulaList.Add(f);
                    parsedFormulas.Add(sec, formulaList);
                }
            }
            foreach (string sec in parsedFormulas.Keys)
            {
                List<string> formulaList = parsedFormulas[sec];
                if (formulaList.Count == 1)
                {
                    string formula = formulaList[0];
                    string newSecName = sec;
                    if (IsOwner)
                    {
                        newSecName = string.Format("Owner_{0}",newSecName);
                    }
                    // The write is queued with ExcelDna to run later in macro context. newSecName
                    // and formula are declared inside the loop body, so each queued delegate keeps
                    // its own values.
                    ExcelAsyncUtil.QueueAsMacro(delegate  {
                        AutomationController.GetInstance().SetHoldingFormula(newSecName, formula);
                    });
                }
                else
                {
                    for (int i = 0; i < formulaList.Count; i ++)
                    {
                        string newSecName = string.Format("{0} - {1}", sec, i);
                        if (IsOwner)
                        {
                            newSecName = string.Format("Owner_{0}-{1}", sec, i);
                        }
                        string formula = formulaList[i];
                        ExcelAsyncUtil.QueueAsMacro(delegate {
                            AutomationController.GetInstance().SetHoldingFormula(newSecName, formula);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Opens the investment dialog on the cells that hold multi-symbol formulas. Only when it
        /// is accepted does it clear each old position's range data and write the new formulas
        /// through queued macros. It then places the holding, ownership and risk-factor formulas,
        /// in that order.
        /// </summary>
        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object CallPelvefenFunctions()
        {
            List<Position>  positions = AutomationController.GetInstance().GetMultipleSymbolFormulaPositions();
            InvestmentView view = new InvestmentView(positions, UDFUtils.getUDFPosition());
            if (view.ShowDialog() == true)
            {
                foreach (Position po in positions)
                {
                    AutomationController.GetInstance().ClearRangeData(po, true);
                }
                positions = view.getFormulaResults();
                for (int i = 0; i < positions.Count; ++i)
                {
                    Position pos = positions[i];
                    if (!string.IsNullOrEmpty(pos.formulaString))
                    {
                        // pos is declared inside the loop, so each queued write targets its own
                        // position. Positions with no formula text are skipped.
                        ExcelAsyncUtil.QueueAsMacro(delegate {
                            AutomationController.GetInstance().SetFormula(pos, pos.formulaString);
                        });
                    }
                }
                setHoldingFormulas(view.GetHoldingFormulas());
                setHoldingFormulas(view.GetOwnershipFormulas(),true);
                setHoldingFormulas(view.GetRiskFactorFormulas());
            }
            return true;
        }
        /// <summary>
        /// Appends a flag as 1 or 0. For example, "LocalCache" with true adds "&amp;LocalCache=1".
        /// </summary>
        static void appendParameter(ref string url, string para, bool flag)
        {
            url += $"&{para}=";
            if (flag)
            {
                url += "1";
            }
            else
            {
                url += "0";
            }
        }
        
        /// <summary>
        /// Follows the same accept, clear and rewrite flow as CallPelvefenFunctions, but without
        /// holding formulas.
        /// </summary>
        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object CallPelvefenEconomic()
        {
            List<Position> positions = AutomationController.GetInstance().GetMultipleSymbolFormulaPositions();
            EconomicDataView view = new EconomicDataView(positions, UDFUtils.getUDFPosition());
            if (view.ShowDialog() == true)
            {
                foreach (Position po in positions)
                {
                    AutomationController.GetInstance().ClearRangeData(po, true);
                }
                positions = view.getFormulaResults();
                for (int i = 0; i < positions.Count; ++i)
                {
                    Position pos = positions[i];
                    if (!string.IsNullOrEmpty(pos.formulaString))
                    {
                        ExcelAsyncUtil.QueueAsMacro(delegate {
                            AutomationController.GetInstance().SetFormula(pos, pos.formulaString);
                        });
                    }
                }
            }
            return true;
        }

        [ExcelFunction(IsMacroType = true, IsHidden = true, Category = "Pelvefen Add-In")]
        public static object CallUserSetting()
        {
            string url = XMLSetting.getUserSettingPage();
            // The first setting is joined with "?" and every later one with "&", so the configured
            // page address is used without a query of its own.
            url += "?NullValue=";
            url += UserSetting.GetNoValueDisplay2Web();
            url += "&RatingAndStyleBox=";
            url += UserSetting.GetRatingAndStyleBox();
            appendParameter(ref url, "ShowReleaseNote", UserSetting.GetShowReleaseNote());
            appendParameter(ref url, "LocalCache", UserSetting.GetEnableLocalCache());
            appendParameter(ref url, "RefreshCell", UserSetting.GetUseCacheOnRefreshCell());
            appendParameter(ref url, "RefreshSheet", UserSetting.GetUseCacheOnRefreshSheet());
            appendParameter(ref url, "RefreshWorkbook", UserSetting.GetUseCacheOnRefreshWorkbook());
            appendParameter(ref url, "AutoCalculate", UserSetting.GetAutoCalculate());


            WebSiteForm form = new WebSiteForm(url);
            form.Height = 430;
            form.Width = 410;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterParent;
            // Settings change only when the dialog returns OK. Cancelling leaves the settings and
            // caches untouched.
            if (form.ShowDialog() == DialogResult.OK)
            {
                string noValue = form.getNoValueText();
                string styleType = form.getStyleBoxType();
                bool showReleaseNote = form.getShowReleaseNote();
                bool enableLocalCache = form.getEnableLocalCache();
                bool useCacheOnRefreshCell = form.getUseCacheOnRefreshCell();
                bool useCacheOnRefreshSheet = form.getUseCacheOnRefreshSheet();
                bool useCacheOnRefreshWorkbook = form.getUseCacheOnRefreshWorkbook();
                bool autoCalc = form.getAutoCalculate();
                UserSetting.SetNoValueDisplay(noValue);
                UserSetting.SetRatingAndStyleBox(styleType);
                UserSetting.SetShowReleaseNote(showReleaseNote);
                UserSetting.SetEnableLocalCache(enableLocalCache);
                UserSetting.SetUseCacheOnRefreshCell(useCacheOnRefreshCell);
                UserSetting.SetUseCacheOnRefreshSheet(useCacheOnRefreshSheet);
                UserSetting.SetUseCacheOnRefreshWorkbook(useCacheOnRefreshWorkbook);
                UserSetting.SetAutoCalculate(autoCalc);
                // If persisting fails, the user is told and false is returned. The in-memory
                // setters have already run, and the caches are not cleared.
                if (!UserSetting.SetUserSetting())
                {
                    MessageBox.Show(XMLSetting.getTextInfo("FAIL_SET_USER_SETTING"), "Pelvefen Add-In");
                    return false;
                }
                // Both caches are emptied after a successful save, so later evaluations do not
                // reuse results held from before the change.
                FunctionResultCache.clearCache();
                RangeFormulas.clearBatchCache();
            }
            return true;
        }
    }
}
