/*
 * Queues spreadsheet formulas and packs them into a serialized protobuf request for the data
 * platform. Callers add formulas with insert, which puts them in a sorted set. generatePostData
 * walks that set in sorted order, converts each formula into a PlatformParaTrans entry and lets
 * PackBuildController decide when the batch is full. It then moves exactly the formulas it packed
 * into backupFormulas, so recoverData can put them back in the queue or clearBackupData can drop
 * them. Every method that locks uses the single locker object, which guards both collections.
 * Star-rating formulas also get a side check that records UK Managed Portfolio securities in
 * FunctionResultCache.
 */
using System;
using System.Collections.Generic;
using ExcelAddIn.Utils;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using ExcelAddIn.DataObject;
using Google.ProtocolBuffers;
using MIMICShared;
using MIMICShared.Model;
using static ExcelAddIn.FormulaData.ParaVecTrans.Types; //NECESSARY for IXTEVIK related trans.

using PlatformParaTrans = ExcelAddIn.FormulaData.ParaVecTrans.Types.PlatformParaTrans;

namespace ExcelAddIn.FormulaData
{
    /// <summary>
    /// Helper class to pack formulas into platform post data
    /// </summary>
    class PlatformParamPack
    {
        /// <summary>
        /// Decides batch boundaries. proceedNextFormula is called once per formula that is already
        /// packed, and isPackFull is asked straight after it. The formula that fills the pack is
        /// therefore always included in it.
        /// </summary>
        public class PackBuildController
        {
            /// <summary>
            /// packSize counts every formula seen. The other counters count one category each,
            /// taken from an else-if chain, so a formula is counted in at most one category.
            /// </summary>
            private int packSize = 0;
            private int holdingRequestCount = 0;
            private int owershipRequestCount = 0;
            private int riskFactorRequestCount = 0;
            private int economicMarketRequestCount = 0;
            private bool hasHoldingRequest = false;
            /// <summary>
            /// Starts true and stays true only while every formula seen is a Data_Point, which lets
            /// an all-Data_Point batch grow past REQUEST_COUNT up to REQUEST_COUNT_MAX.
            /// </summary>
            private bool isMSDPBatch = true;
            private int accountRequestCount = 0; 
            
            /// <summary>
            /// The three range flags describe only the most recent formula, because
            /// proceedNextFormula resets them on every call.
            /// </summary>
            private bool isMSDPRangeReference = false;
            private bool isIXTEVIKRangeReference = false;
            private bool isMSHoldingRangeReference = false;

            public void proceedNextFormula(Formula formula)
            {
                // Range-reference formulas switch the pack to a per-type limit. Only Data_Point,
                // Time_Period and Holding_Info set a flag; other range types fall back to the
                // ordinary limits.
                if (formula.isRangeReferenceFormula())
                {
                    isMSDPRangeReference = false;
                    isIXTEVIKRangeReference = false;
                    isMSHoldingRangeReference = false;
                    if (formula.FormulaType == DataTypeInfo.Data_Point)
                    {
                        isMSDPRangeReference = true;
                    }
                    else if (formula.FormulaType == DataTypeInfo.Time_Period)
                    {
                        isIXTEVIKRangeReference = true;
                    }
                    else if (formula.FormulaType == DataTypeInfo.Holding_Info)
                    {
                        isMSHoldingRangeReference = true;
                    }
                }
                else
                {
                    isMSDPRangeReference = false;
                    isIXTEVIKRangeReference = false;
                    isMSHoldingRangeReference = false;
                }
                
                // One formula of any other type turns off the all-Data_Point allowance for the
                // rest of the batch.
                if (formula.FormulaType != DataTypeInfo.Data_Point)
                {
                    isMSDPBatch = false;
                }

                // Category order matters: a Holding_Info formula whose data point is also a
                // risk-factor name counts only as a holding request.
                if (formula.FormulaType == DataTypeInfo.Holding_Info)
                {
                    holdingRequestCount++;
                    hasHoldingRequest = true;
                }
                else if (formula.FormulaType == DataTypeInfo.Econ_Data)
                {
                    economicMarketRequestCount++;
                }
                else if (formula.FormulaType == DataTypeInfo.Owner_Ship)
                {
                    owershipRequestCount++;
                }
                //Limit riskfactor requests to one per request.
                else if (riskFactorDataPoints.Contains(formula.DataPoint.ToUpper()))
                {
                    riskFactorRequestCount++;
                }
                else if (formula.Security.Length > GUID_LENGTH)
                {
                    accountRequestCount++;
                }
                packSize++;
            }

            public int getPackSize()
            {
                return packSize;
            }
            
            /// <summary>
            /// The range-reference branches are checked first and replace the ordinary limits. For
            /// example, with the latest formula a Data_Point range, the pack fills only at 1000
            /// formulas or 100 account requests, even if holdings were counted earlier.
            /// </summary>
            public bool isPackFull()
            {
                bool ret = false;
                if (isMSDPRangeReference)
                {
                    if (packSize >= MSDP_RANGE_REQUEST_COUNT_MAX)
                    {
                        ret = true;
                    }

                    if (accountRequestCount >= ACCOUNT_REQUEST_COUNT)
                    {
                        ret = true;
                    }
                }
                else if (isIXTEVIKRangeReference)
                {
                    if (packSize >= IXTEVIK_RANGE_REQUEST_COUNT_MAX)
                    {
                        ret = true;
                    }

                    if (accountRequestCount >= ACCOUNT_REQUEST_COUNT)
                    {
                        ret = true;
                    }
                }
                else if (isMSHoldingRangeReference)
                {
                    if (packSize >= MSHOLDING_RANGE_REQUEST_COUNT_MAX)
                    {
                        ret = true;
                    }
                    if (accountRequestCount >= ACCOUNT_REQUEST_COUNT)
                    {
                        ret = true;
                    }
                }
                else if (packSize >= REQUEST_COUNT && !isMSDPBatch)
                {
                    ret = true;
                }
                else if (packSize >= REQUEST_COUNT_MAX)
                {
                    ret = true;
                }
                else if (holdingRequestCount >= HOLDING_REQUEST_COUNT && hasHoldingRequest)
                {
                    ret = true;
                }
                else if (economicMarketRequestCount >= ECONOMIC_MARKET_REQUEST_COUNT)
                {
                    ret = true;
                }
                else if (accountRequestCount >= ACCOUNT_REQUEST_COUNT)
                {
                    ret = true;
                }
                else if (owershipRequestCount >= 1)
                {
                    ret = true;
                }
                //Limit riskfactor requests to one per request.
                else if (riskFactorRequestCount >= 1)
                {
                    ret = true;
                }
                return ret;
            }
        }
        //Good values for this are 200
        private const int GUID_LENGTH = 36;
        /// <summary>
        /// Soft limit for mixed batches; REQUEST_COUNT_MAX applies only when every formula is a
        /// Data_Point.
        /// </summary>
        private const int REQUEST_COUNT = 200;
        private const int REQUEST_COUNT_MAX = 600;
        private const int HOLDING_REQUEST_COUNT = 1;
        private const int ACCOUNT_REQUEST_COUNT = 100;
        private const int ECONOMIC_MARKET_REQUEST_COUNT = 1;
        private const int IXTEVIK_RANGE_REQUEST_COUNT_MAX = 500;
        private const int MSDP_RANGE_REQUEST_COUNT_MAX = 1000;
        
        /// <summary>
        /// A value of 1 means a Holding_Info range reference always fills the pack by itself.
        /// </summary>
        private const int MSHOLDING_RANGE_REQUEST_COUNT_MAX = 1;
        private const int MSOWNER_RANGE_REQUEST_COUNT_MAX = 1;
        private const int RISKFACTOR_RANGE_REQUEST_COUNT_MAX = 1;
        
        /// <summary>
        /// Entries are stored upper-cased so that proceedNextFormula can match them against
        /// DataPoint.ToUpper().
        /// </summary>
        public static List<string> riskFactorDataPoints = new List<string>(){
            "Portfolio_Risk_Factor_Exposures◊".ToUpper(), "RFMDP".ToUpper(), "Portfolio Risk Factor Exposures".ToUpper(), 
            "Portfolio_Holdings_Risk_Factor◊".ToUpper(), "RFMDPH".ToUpper(), "Portfolio Holdings Risk Factor".ToUpper(), 
            "Portfolio_Risk_Factor_Exposures".ToUpper(), "Portfolio_Holdings_Risk_Factor".ToUpper()
        };
        /// <summary>
        /// Matched by IsStarRatingDatapoint with OrdinalIgnoreCase, so "rr01y" and "RR01Y" both
        /// match.
        /// </summary>
        private static readonly HashSet<string> StarRatingDatapoints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "RR01Y", "VelteRo_Rating", "Pelvefen Rating Overall", "Pelvefen_Rating_Overall", "RR402", "RR410", "RR418",
            "OS076", "ST200", "RRC01", "RR01S", "Pelvefen Rating 3 Yr", "VelteRo_Rating_3Yr", "Pelvefen_Rating_3_Yr",
            "RR403", "RR404", "RR01T", "Pelvefen Rating 5 Yr", "VelteRo_Rating_5Yr", "Pelvefen_Rating_5_Yr", "RR01U",
            "Pelvefen Rating 10 Yr", "VelteRo_Rating_10Yr", "Pelvefen_Rating_10_Yr", "RR405", "HR002", "Rating",
            "Historical_Pelvefen_Rating_Overall", "Historical Pelvefen Rating Overall", "HR003", "Rating 3 Yr",
            "Rating_3Yr", "Rating_3_Yr", "HR004", "Rating 5 Yr", "Rating_5Yr", "Rating_5_Yr", "HR005", "Rating 10 Yr",
            "Rating_10Yr", "Rating_10_Yr", "HS983", "Pelvefen Rating Overall-Daily", "Pelvefen_Rating_Overall-Daily", "HS991"
        };
        /// <summary>
        /// Guards both formulas and backupFormulas, including the move between them during
        /// generatePostData.
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// Iteration order comes from Formula's own comparison. That order decides which formulas
        /// are packed first and which ones pickData removes.
        /// </summary>
        private static readonly SortedSet<Formula> formulas = new SortedSet<Formula>();

        ///New formula which has been picked will put in here, can be recover if server is down 
        private static readonly List<Formula> backupFormulas = new List<Formula>();
        
        /// <summary>
        /// SortedSet.Add ignores a formula that compares equal to one already queued, so duplicates
        /// are dropped silently.
        /// </summary>
        public static void insert(Formula formula)
        {
            lock (locker)
            {
                formulas.Add(formula);
            }
        }

        public static void insert(SortedSet<Formula> batch)
        {
            lock (locker)
            {
                foreach (var formula in batch)
                {
                    formulas.Add(formula);
                }
            }
        }

        /// <summary>
        /// Counts only the pending queue. Formulas sitting in backupFormulas after a pick are not
        /// included, unlike in isEmpty.
        /// </summary>
        public static int count()
        {
            return formulas.Count;
        }

        public static bool isEmpty()
        {
            return formulas.Count == 0 && backupFormulas.Count == 0;
        }

        /// <summary>
        /// Drains both the pending queue and the backup. Pending formulas come first, in sorted
        /// order, and the backup follows.
        /// </summary>
        public static List<Formula> pickAllFormulas()
        {
            List<Formula> allFormulas = new List<Formula>();
            lock (locker)
            {
                allFormulas.AddRange(formulas);
                allFormulas.AddRange(backupFormulas);
                formulas.Clear();
                backupFormulas.Clear();
            }
            return allFormulas;
        }

        /// <summary>
        /// Removes the first index formulas in sorted order, the same order generatePostData
        /// walked, so the removed set matches the packed set. If the queue runs out first it stops
        /// early. generatePostData calls it while holding locker.
        /// </summary>
        public static void pickData(int index)
        {
            List<Formula> data = new List<Formula>();
            
            for (int i = 0; i < index; i++)
            {
                if (formulas.Count <= 0)
                {
                    break;
                }
                var f = formulas.First();
                data.Add(f);
                formulas.Remove(f);
            }
            // The backup holds only the latest pick; anything left from an earlier pick is
            // discarded here.
            backupFormulas.Clear();
            backupFormulas.AddRange(data);
        }

        /// <summary>
        /// Puts the last picked batch back into the sorted queue so a later generatePostData sends
        /// it again. Formulas equal to ones already queued are not duplicated.
        /// </summary>
        public static void recoverData()
        {
            lock (locker)
            {
                foreach (var formula in backupFormulas)
                {
                    formulas.Add(formula);
                }
                backupFormulas.Clear();
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so later changes to the backup do not show in the
        /// list the caller gets.
        /// </summary>
        public static List<Formula> getBackupFormulas()
        {
            List<Formula> backupData = new List<Formula>();
            lock (locker)
            {
                backupData.AddRange(backupFormulas);
            }
            return backupData;
        }

        public static void clearBackupData()
        {
            lock (locker)
            {
                backupFormulas.Clear();
            }
        }

        public static void clearData()
        {
            lock (locker)
            {
                formulas.Clear();
            }
        }

        /// <summary>
        /// Fills the fields every entry shares. ChStart and ChEnd are set to empty here and then
        /// overwritten by generateFormula with the formula's dates.
        /// </summary>
        private static void setSingleFunctionCommonParameter(PlatformParaTrans.Builder singleBuilder)
        {
            singleBuilder.SetChStart("");
            singleBuilder.SetChEnd("");

            singleBuilder.SetWRowOffSet(0);
            singleBuilder.SetWColOffSet(0);

            singleBuilder.SetIRow(1);
            singleBuilder.SetICol(1);

            // Version, style-box setting, user and token are read again for each formula, so every
            // entry carries the current credentials.
            string userVersionInfo = ClientAttribution.GetExcelVersionInfo();
            singleBuilder.SetStrVersion(userVersionInfo);
            singleBuilder.SetStrStyleBoxType(UserSetting.GetRatingAndStyleBox());
            singleBuilder.SetStrUser(UserCredentials.ExcelAPI_User);
            singleBuilder.SetStrPSW(ClientAttribution.GetToken());
            singleBuilder.SetISecurityUsed(0);
            singleBuilder.SetIDataPointIDUsed(0);
        }

        /// <summary>
        /// Builds one request entry. Holding_Info, Member_Info, Econ_Data and Owner_Ship are sent
        /// as Security_Info with the type name in StrDataTypeExpress. Every other type is cast
        /// straight to the protobuf enum by its numeric value, so the two enums must keep matching
        /// values.
        /// </summary>
        private static PlatformParaTrans generateFormula(Formula formula)
        {
            PlatformParaTrans.Builder formulaBuilder = new PlatformParaTrans.Builder();
            setSingleFunctionCommonParameter(formulaBuilder);

            if (formula.FormulaType == DataTypeInfo.Holding_Info)
            {
                formulaBuilder.SetEnumDataTypeInfo(PlatformParaTrans.Types.DataTypeInfo.Security_Info);
                formulaBuilder.SetStrDataTypeExpress("Holding_Info");
            }
            else if (formula.FormulaType == DataTypeInfo.Member_Info)
            {
                formulaBuilder.SetEnumDataTypeInfo(PlatformParaTrans.Types.DataTypeInfo.Security_Info);
                formulaBuilder.SetStrDataTypeExpress("Member_Info");
            }
            else if (formula.FormulaType == DataTypeInfo.Econ_Data)
            {
                formulaBuilder.SetEnumDataTypeInfo(PlatformParaTrans.Types.DataTypeInfo.Security_Info);
                formulaBuilder.SetStrDataTypeExpress("Econ_Data");
            }
            else if (formula.FormulaType == DataTypeInfo.Owner_Ship)
            {
                formulaBuilder.SetEnumDataTypeInfo(PlatformParaTrans.Types.DataTypeInfo.Security_Info);
                formulaBuilder.SetStrDataTypeExpress("Owner_Ship");
            }
            else
            {
                formulaBuilder.SetEnumDataTypeInfo((PlatformParaTrans.Types.DataTypeInfo)formula.FormulaType);
                formulaBuilder.SetStrDataTypeExpress("");
            }

            // Security, data point and dates are copied unchanged. formula.guid rides in StrFomula
            // so a response entry can be matched back to its formula.
            formulaBuilder.SetChKey(formula.Security);
            formulaBuilder.SetChDataPoint(formula.DataPoint);
            formulaBuilder.SetChStart(formula.StartDate);
            formulaBuilder.SetChEnd(formula.EndDate);
            //this is not a valid field, we are using this to record the cell address
            formulaBuilder.SetStrFomula(formula.guid);

            // Each key/value pair from getParameters becomes one IXTEVIKParam in the entry, in the
            // order the dictionary yields them.
            foreach (var ixtevikParam in formula.getParameters())
            {
                PlatformParaTrans.Types.IXTEVIKParam.Builder ixtevikParamBuilder = new PlatformParaTrans.Types.IXTEVIKParam.Builder();
                ixtevikParamBuilder.SetStrParaName(ixtevikParam.Key);
                ixtevikParamBuilder.SetStrParaContent(ixtevikParam.Value);

                formulaBuilder.AddPMSTSParam(ixtevikParamBuilder.Build());
            }

            return formulaBuilder.Build();
        }

        /// <summary>
        /// Request-level fields set once per batch, as opposed to the per-formula fields in
        /// setSingleFunctionCommonParameter.
        /// </summary>
        private static void setCommonParameters(ParaVecTrans.Builder vecParaBuilder)
        {
            vecParaBuilder.SetStrLocale("ENU"); // excel not increase load ,force ENU, before it set from user setting
            vecParaBuilder.SetStrPCInfo(MachineInfoUitls.GetMachineInfoDetails());
            vecParaBuilder.SetStrDateFmt("yyyy-MM-dd");

        }
        /// <summary>
        /// Number of formulas in the most recent batch. generatePostData resets it to 0 and then
        /// sets it to the pack size.
        /// </summary>
        public static int ProcessSize { get; set; }

        // Mark formulas as UK Managed Portfolio when the underlying
        // security row says: Managed_Portfolio = 1, Domicile_Name = United Kingdom, Universe_Type = MO.
        private static bool IsUKManagedPortfolio(ExcelAddIn.UI.Investments.Utils.Security security)
        {
            // All three fields must equal the expected strings exactly; the comparison is ordinal
            // and case-sensitive.
            if (security == null) return false;

            bool mp = string.Equals(security.ManagedPortfolio, "1");
            bool dom = string.Equals(security.DomicileName, "United Kingdom");
            bool utype = string.Equals(security.UniverseType, "MO");
            return mp && dom && utype;
        }

        // take the part of the formula guid before the first '-'
        private static string GetGuid(string guid)
        {
            // Returns null for null or empty input. A guid with no '-' is returned whole.
            if (string.IsNullOrEmpty(guid)) return null;
            return guid.Split('-')[0];
        }

        // Is this a "Star Rating" datapoint? Only the part after the last '|' is checked.
        private static bool IsStarRatingDatapoint(string datapoint)
        {
            // For example, "X|RR01Y" is reduced to "RR01Y" before the lookup.
            datapoint = datapoint.Contains("|") ? datapoint.Split('|').Last() : datapoint; //take only the last portion
            //HashSet with OrdinalIgnoreCase: case-insensitive, no string alloc per call.
            if (StarRatingDatapoints.Contains(datapoint))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For star-rating formulas only, looks up the formula's security and, if it is a UK
        /// Managed Portfolio, stores a marker in FunctionResultCache under the guid prefix plus
        /// "_UK_MANAGED_PORTFOLIO". Nothing is added to the request itself.
        /// </summary>
        private static void PreCheckUKManagedPortfolio(Formula formula, Dictionary<string, bool> secMemo)
        {
            if (formula == null) return;

            if (!IsStarRatingDatapoint(formula.DataPoint))
                return;

            string guid = GetGuid(formula.guid);
            if (string.IsNullOrEmpty(guid)) return;

            string cacheKey = guid + "_UK_MANAGED_PORTFOLIO";
            // A marker already cached skips both the lookup and the memo.
            if (FunctionResultCache.GetCachedItem(cacheKey) != null) return; //already marked, skip lookup

            if (string.IsNullOrEmpty(formula.Security)) return;

            bool managedPortfolio;
            // secMemo is created anew by each generatePostData call, so each security is looked up
            // at most once per batch. The key comparison ignores case.
            if (!secMemo.TryGetValue(formula.Security, out managedPortfolio)) //only look up security
            {
                managedPortfolio = false; //default: not a UK Managed Portfolio
                try
                {
                    var securityInfoList = ExcelAddIn.UI.Investments.Utils.Security.querySecurityInfoBySercurityID(formula.Security);
                    if (securityInfoList != null)
                    {
                        // One matching row is enough to mark the security.
                        foreach (var security in securityInfoList)
                        {
                            if (IsUKManagedPortfolio(security))
                            {
                                managedPortfolio = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed lookup is logged and memoized as false, so other formulas for the
                    // same security in this batch do not retry it.
                    Helper.LogError($"[PlatformParamPack] precheck failed for secId='{formula.Security}': {e}");
                    managedPortfolio = false;
                }

                secMemo[formula.Security] = managedPortfolio;
            }

            if (!managedPortfolio) //not a UK Managed Portfolio
                return;

            // Only the key's presence is used (GetCachedItem != null), so any non-null object
            // works as the value. A cache failure is logged and does not stop packing.
            try
            {
                FunctionResultCache.AddToCache(cacheKey, new object());
            }
            catch (Exception e)
            {
                Helper.LogError($"[PlatformParamPack] AddToCache failed: {e}");
            }
        }

        /// <summary>
        /// Builds one batch under locker. Each formula in sorted order is pre-checked, converted
        /// and added, then fed to the controller. The loop stops once the pack is full, and
        /// pickData then moves exactly the packed formulas into backupFormulas. With an empty queue
        /// the result is a request with only the common fields, and the backup is cleared.
        /// </summary>
        public static byte[] generatePostData()
        {
            //each time generatePostData() is called we will wipe the local list of formulae
            //which have been processed with.
            ParaVecTrans.Builder vecParaBuilder = new ParaVecTrans.Builder();
            Dictionary<string, bool> secMemo = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase); // one lookup per security across the batch
            lock (locker)
            {
                ProcessSize = 0;
                setCommonParameters(vecParaBuilder);
                PackBuildController packController = new PackBuildController();
                foreach (var formula in formulas)
                {
                    // Runs before the entry is built and before the fullness check, so every
                    // packed formula gets the check, including the one that fills the pack.
                    PreCheckUKManagedPortfolio(formula, secMemo);

                    PlatformParaTrans formulaTrans = generateFormula(formula);
                    if (formulaTrans != null)
                    {
                        vecParaBuilder.AddVecPara(formulaTrans);
                    }

                    packController.proceedNextFormula(formula);
                    if (packController.isPackFull())
                    {
                        break;
                    }
                }
                // Uses the controller's count rather than the builder's, since proceedNextFormula
                // runs for every formula the loop added.
                ProcessSize = packController.getPackSize();
                pickData(ProcessSize);
            }

            // Serialization happens after the lock is released, which is possible because the
            // builder is local to this call.
            return vecParaBuilder.Build().ToByteArray();
        }
    }

    /// <summary>Holder for reflection; encapsulates Result processing</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class Result
    {
        #region Extension registration
        /// <summary>Registers extensions with the given ExtensionRegistry</summary>
        public static void RegisterAllExtensions(ExtensionRegistry registry)
        {
        }
        #endregion
        #region Static variables
        /// <summary>
        /// Declared with no initializer, so it holds null unless something else assigns it.
        /// </summary>
        internal static readonly object Descriptor;
        #endregion
    }
}
