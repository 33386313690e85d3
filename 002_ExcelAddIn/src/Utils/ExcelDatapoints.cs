/*
 * Loads the ExcelDataPoints.xml catalogue once into a singleton and serves it as per-universe
 * lookups from short name, full name and ID to lists of data point objects. As elements arrive,
 * StartElement and EndElement keep parsing state in fields: the current universe, the current
 * group, the base mapping and the cloud flag. ReadDatapoint builds one object for each universe in
 * the current universe string and hands it to SetMapData. Depending on the ID prefix, SetMapData
 * also writes or updates entries in the DataIdMappings table, so loading changes that table as a
 * side effect. The search and listing methods read the short-name lookup, merge in the COMMON
 * universe for most universes, and can append user-defined custom data points from UserSetting.
 */
using ExcelAddIn.DataObject;
using System;
using System.Collections.Generic;
using System.Xml;
using Utilities;
using System.Linq;

namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Each Read method swallows its own exceptions, so a malformed univ, group or d element leaves
    /// no trace in the lookups instead of stopping the load.
    /// </summary>
    public class ExcelDatapoints : XmlHandle
    {
        /// <summary>
        /// Created lazily by GetInstance; because the constructor reads the whole catalogue, the
        /// first call carries the loading cost.
        /// </summary>
        private static ExcelDatapoints _instance;

        /// <summary>
        /// Upper-case universe name → key derived from ShortName → every object sharing that key;
        /// the lists only grow, so one short name can hold several objects, such as a current and a
        /// series variant.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>> _dictSNToDPs = new Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>>();

        /// <summary>
        /// Same shape as the short-name lookup, keyed by the derived full name.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>> _dictFNToDPs = new Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>>();

        /// <summary>
        /// Same shape again, keyed by the data point ID.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>> _dictIDToDPs = new Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>>();

        /// <summary>
        /// Set from a group's n attribute and cleared when the group ends; ReadGroup uses it to
        /// look up and record base mappings.
        /// </summary>
        private string currGroup;
        /// <summary>
        /// Becomes true at the first base element and is never reset; from then on, a group listed
        /// in mapGroupUseBase redirects currUniv.
        /// </summary>
        private bool isBaseNode;

        /// <summary>
        /// Group name → universe string, with further universes appended after ';' when several
        /// univ elements declare the same group with a base attribute.
        /// </summary>
        private Dictionary<string, string> mapGroupUseBase = new Dictionary<string, string>();

        /// <summary>
        /// IDs of points flagged ag="1", upper-cased but stored before makeKeyOrVal is applied,
        /// with no duplicates.
        /// </summary>
        private List<string> aggregateDPs = new List<string>();

        /// <summary>
        /// Raw short names, taken before CloudDataSymbol is appended, of every d element with a CL
        /// attribute; there is one entry per element, not per universe.
        /// </summary>
        private List<string> CloudDataPoints = new List<string>();

        /// <summary>
        /// Fallback universe for searches and listings when the requested universe is not in the
        /// catalogue.
        /// </summary>
        private string UNIV_ALL = "ALL";
        /// <summary>
        /// Universe whose short-name entries are merged into most searches and listings.
        /// </summary>
        private string UNIV_COMMON = "COMMON";

        /// <summary>
        /// Suffix added to cloud short names, so the lookups key a cloud point apart from a plain
        /// point with the same name.
        /// </summary>
        public string CloudDataSymbol = "◊";

        private ExcelDatapoints()
        {
            // Set before loading so that the load reads this catalogue.
            FileName = "ExcelDataPoints.xml";
            LoadConfiguionFile();
        }

        public static ExcelDatapoints GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ExcelDatapoints();
            }
            return _instance;
        }

       

        /// <summary>
        /// Universe string of the enclosing univ element, upper-cased and possibly holding several
        /// names joined by SEC_SEPARATOR; a base mapping in ReadGroup can replace it.
        /// </summary>
        private string currUniv = "";
        /// <summary>
        /// CL attribute of the d element being read; ReadDatapoint assigns it before building
        /// objects, so GetFreq chooses the cloud or the regular mapping table for that same
        /// element.
        /// </summary>
        string isCloudPoints = "";
        /// <summary>
        /// Dispatches on the element name and ignores every other element name.
        /// </summary>
        protected override void StartElement(XmlReader xr)
        {
            // 某一个universe的数据
            switch (xr.Name)
            {
                // 读一类数据
                case "univ":
                    ReadUniv(xr);
                    break;
                //一组数据集
                case "group":
                    ReadGroup(xr);
                    break;
                //一个属性的数据
                case "d":
                    ReadDatapoint(xr);
                    break;
                case "base":
                    ReadBase(xr);
                    break;
            }
        }

        protected override void EndElement(XmlReader xr)
        {
            switch (xr.Name)
            {
                // End one group
                case "group":
                    currGroup = "";
                    break;
                //设置映射对象数据
                case "base":
                    mapGroupUseBase = null;
                    break;
            }
        }

        protected void ReadUniv(XmlReader xr)
        {
            try
            {
                // A missing n attribute makes Trim throw; the catch then leaves currUniv at its
                // previous value and registers no lookups.
                currUniv = xr.GetAttribute("n").Trim().ToUpper();

                string[] universes = currUniv.Split(SecurityUtils.SEC_SEPARATOR);
                // Gives each listed universe an entry in all three lookups, so SetMapData can
                // index them without a missing key; existing entries are kept, so a universe that
                // appears twice in the file accumulates points.
                foreach (string univ in universes)
                {
                    if (_dictSNToDPs.ContainsKey(univ) == false)
                    {
                        _dictSNToDPs.Add(univ, new Dictionary<string, List<ExcelDataPointObj>>());
                    }
                    if (_dictFNToDPs.ContainsKey(univ) == false)
                    {
                        _dictFNToDPs.Add(univ, new Dictionary<string, List<ExcelDataPointObj>>());
                    }
                    if (_dictIDToDPs.ContainsKey(univ) == false)
                    {
                        _dictIDToDPs.Add(univ, new Dictionary<string, List<ExcelDataPointObj>>());
                    }
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void ReadGroup(XmlReader xr)
        {
            try
            {
                // 获取当前群组
                currGroup = xr.GetAttribute("n");

                // After a base element has been seen, a group that earlier declared a base files
                // its points under the universe string recorded for it instead of the enclosing
                // one.
                if (isBaseNode && mapGroupUseBase.ContainsKey(currGroup))
                {
                    currUniv = mapGroupUseBase[currGroup];
                }

                string groupBase = xr.GetAttribute("base");

                // Only the presence of base matters, not its value. For example, group G declared
                // with base in univ A and then in univ B is stored as "A;B".
                if (!string.IsNullOrEmpty(groupBase))
                {
                    if (mapGroupUseBase.ContainsKey(currGroup))
                    {
                        mapGroupUseBase[currGroup] = mapGroupUseBase[currGroup] + ";" + currUniv;
                    }
                    else
                    {
                        mapGroupUseBase[currGroup] = currUniv;
                    }
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// DP的频率
        /// </summary>
        private IXTEVIKFreq GetFreq(string dpId)
        {
            // A missing or empty CL selects the regular mapping instance, and any non-empty CL
            // selects the cloud instance.
            if (string.IsNullOrEmpty(isCloudPoints))
            {
                return DataIdMappings.GetInstance().GetFreq(dpId);
            }

            return DataIdMappings.GetCloudInstance().GetFreq(dpId);
        }

        private void ReadDatapoint(XmlReader xr)
        {
            try
            {
                // 当前属性
                var dpId = xr.GetAttribute("i").ToUpper();

                var fullName = xr.GetAttribute("n");
                var shortName = xr.GetAttribute("sn");
                // int.Parse throws on a missing or non-numeric s, so such an element is dropped
                // entirely.
                var series = int.Parse(xr.GetAttribute("s"));
                var valueType = xr.GetAttribute("vtype");
                var additionalAttr = xr.GetAttribute("p");
                var returnIndex = xr.GetAttribute("idx");

                string agflag = xr.GetAttribute("ag");

                isCloudPoints = xr.GetAttribute("CL");
                // The raw name is recorded first. For example, sn "PX" with CL set is stored in
                // the lookups as "PX◊".
                if (StringUtil.IsNotNullOrEmpty(isCloudPoints))
                {
                    CloudDataPoints.Add(shortName);
                    shortName = string.Format("{0}{1}", shortName, CloudDataSymbol);
                }
                

                var visible = true;
                // Only the exact value "0" hides the point; any other value, or no value, leaves
                // it visible.
                if ("0" == xr.GetAttribute("vis"))
                {
                    visible = false;
                }
                if ("1" == agflag && !aggregateDPs.Contains(dpId))
                {
                    aggregateDPs.Add(dpId);
                }


                // The aggregate list above keeps the ID as it was before this step, while the
                // objects and lookups use the converted value.
                dpId = StringUtil.makeKeyOrVal(dpId);

                // Empty pieces of the split are skipped, and each remaining universe gets its own
                // object instance.
                string[] universes = currUniv.Split(SecurityUtils.SEC_SEPARATOR);
                foreach (string univ in universes)
                {
                    if (StringUtil.IsNotNullOrEmpty(univ))
                    {

                        // A missing n attribute makes FullName.Trim throw and drops the point.
                        // When sn is empty, the ID serves as the short name and ValueType is
                        // forced to TEXT; a cloud point never takes that path because its suffix
                        // was already added.
                        ExcelDataPointObj edpObj = new ExcelDataPointObj()
                        {
                            ID = dpId,
                            FullName = fullName.Trim(),
                            ShortName = string.IsNullOrEmpty(shortName) ? dpId : shortName,
                            Freq = this.GetFreq(dpId),
                            Visible = visible,
                            ValueType = string.IsNullOrEmpty(shortName) ? TypeUtil.ValueType.TEXT : valueType,
                            Series = series,
                            ReturnIndex = string.IsNullOrEmpty(returnIndex) ? null : returnIndex
                        };

                        // Adjust some properties
                        edpObj.setAdditionalAttr(additionalAttr);
                        SetMapData(univ, edpObj);
                    }

                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void ReadBase(XmlReader xr)
        {
            isBaseNode = true;
        }

        /// <summary>
        /// Builds a mapping entry with one fixed currency code; callers supply the CurrencyType and
        /// the frequency.
        /// </summary>
        private DataIdMappingObj NewDP(string fullName, CurrencyType curType, IXTEVIKFreq freq)
        {
            return new DataIdMappingObj()
            {
                Currency = "OS05M",
                CurrencyType = curType,
                Fullname = fullName,
                Freq = freq
            };
        }


        /// <summary>
        /// Updates the shared DataIdMappings table before adding the object to the three lookups.
        /// With a ReturnIndex, RETURND2D IDs get REL01D with the point's frequency and AT_ IDs get
        /// STAT07D, DAILY and NUMBER, both overwriting any entry; other IDs with a ReturnIndex
        /// leave the table alone.
        /// </summary>
        private void SetMapData(string univ, ExcelDataPointObj edpObj)
        {
            try
            {
                // Indexing throws if ReadUniv never registered univ; the catch then keeps the
                // point out of all three lookups.
                Dictionary<string, List<ExcelDataPointObj>> SNToDPs = _dictSNToDPs[univ];

                Dictionary<string, List<ExcelDataPointObj>> FNToDPs = _dictFNToDPs[univ];

                Dictionary<string, List<ExcelDataPointObj>> IDToDPs = _dictIDToDPs[univ];

                if (!string.IsNullOrEmpty(edpObj.ReturnIndex))
                {
                    if (edpObj.ID.StartsWith("RETURND2D"))
                    {
                        DataIdMappingObj dataIdMappingObj = NewDP(edpObj.FullName, CurrencyType.REL01D, edpObj.Freq);

                        Dictionary<string, DataIdMappingObj> ds = DataIdMappings.GetInstance().GetDPMappingData();

                        ds[edpObj.ID] = dataIdMappingObj;
                    }
                    else if (edpObj.ID.StartsWith("AT_"))
                    {
                        DataIdMappingObj dataIdMappingObj = NewDP(edpObj.FullName, CurrencyType.STAT07D, IXTEVIKFreq.DAILY);

                        dataIdMappingObj.Type = TypeUtil.ValueType.NUMBER;

                        Dictionary<string, DataIdMappingObj> ds = DataIdMappings.GetInstance().GetDPMappingData();

                        ds[edpObj.ID] = dataIdMappingObj;
                    }
                }
                else if (edpObj.ID.StartsWith("GFF0"))
                {
                    // Without a ReturnIndex, GFF0 IDs always overwrite their entry with STAT07D
                    // and the point's frequency.
                    DataIdMappingObj dataIdMappingObj = NewDP(edpObj.FullName, CurrencyType.STAT07D, edpObj.Freq);

                    Dictionary<string, DataIdMappingObj> ds = DataIdMappings.GetInstance().GetDPMappingData();

                    ds[edpObj.ID] = dataIdMappingObj;
                }
                else if (edpObj.ID.StartsWith("UB"))
                {
                    // REL文件中最后指定的DP 数据频率为默认频率
                    DataIdMappingObj dataIdMappingObj = DataIdMappings.GetInstance().GetDPMappingObj(edpObj.ID);

                    // UB entries are never created here. An existing entry takes this point's
                    // frequency only if it has none, but its full name is overwritten by every
                    // later point, so the last one read wins.
                    if (dataIdMappingObj != null && dataIdMappingObj.Freq == IXTEVIKFreq.NONE)
                    {
                        dataIdMappingObj.Freq = edpObj.Freq;
                    }
                    if (dataIdMappingObj != null && edpObj != null)
                    {
                        dataIdMappingObj.Fullname = edpObj.FullName;
                    }
                }
                else if (!DataIdMappings.GetInstance().GetDPMappingData().ContainsKey(edpObj.ID))
                {
                    DataIdMappingObj dataIdMappingObj = NewDP(edpObj.FullName, CurrencyType.CUR01D, edpObj.Freq);
                    DataIdMappings.GetInstance().GetDPMappingData()[edpObj.ID] = dataIdMappingObj;
                }

                // Get-or-create, then append: a repeated short name extends the existing list
                // instead of replacing it, and the full-name and ID lookups below work the same
                // way.
                List<ExcelDataPointObj> dps = null;
                if (SNToDPs.ContainsKey(StringUtil.makeKeyOrVal(edpObj.ShortName)))
                {
                    dps = SNToDPs[StringUtil.makeKeyOrVal(edpObj.ShortName)];
                }
                else
                {
                    dps = new List<ExcelDataPointObj>();
                }
                dps.Add(edpObj);
                SNToDPs[StringUtil.makeKeyOrVal(edpObj.ShortName)] = dps;

                List<ExcelDataPointObj> fps = null;
                if (FNToDPs.ContainsKey(StringUtil.makeKeyOrVal(edpObj.FullName)))
                {
                    fps = FNToDPs[StringUtil.makeKeyOrVal(edpObj.FullName)];
                }
                else
                {
                    fps = new List<ExcelDataPointObj>();
                }
                fps.Add(edpObj);
                FNToDPs[StringUtil.makeKeyOrVal(edpObj.FullName)] = fps;

                List<ExcelDataPointObj> ips = null;
                if (IDToDPs.ContainsKey(StringUtil.makeKeyOrVal(edpObj.ID)))
                {
                    ips = IDToDPs[StringUtil.makeKeyOrVal(edpObj.ID)];
                }
                else
                {
                    ips = new List<ExcelDataPointObj>();
                }
                ips.Add(edpObj);
                IDToDPs[edpObj.ID] = ips;
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// return ShortName - ExcelDataPoints
        /// </summary>
        /// <returns> a dict </returns>
        public Dictionary<string, List<ExcelDataPointObj>> GetSNToDPs(string univ)
        {
            // Upper-cases the universe and creates an empty entry when it is absent, so this
            // getter can add universes. Financial depends on receiving this same live dictionary
            // to add its items. A null universe throws.
            univ = univ.ToUpper();

            if (_dictSNToDPs.ContainsKey(univ) == false)
            {
                _dictSNToDPs.Add(univ, new Dictionary<string, List<ExcelDataPointObj>>());
            }
            return _dictSNToDPs[univ];
        }

        /// <summary>
        /// Returns the internal list itself, so a caller that changes it changes the catalogue.
        /// </summary>
        public List<string> getCloudDataList()
        {
            return CloudDataPoints;
        }

        /// <summary>
        /// Returns the live nested dictionary, so changes made by callers affect every user of the
        /// singleton.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>> GetDictSNToDPs()
        {
            return _dictSNToDPs;
        }

        /// <summary>
        /// return FullName - ExcelDataPoints
        /// </summary>
        /// <returns> a dict </returns>
        public Dictionary<string, List<ExcelDataPointObj>> GetFNToDPs(string univ)
        {
            // Same create-if-absent behaviour as GetSNToDPs, for the full-name lookup.
            univ = univ.ToUpper();

            if (_dictFNToDPs.ContainsKey(univ) == false)
            {
                _dictFNToDPs.Add(univ, new Dictionary<string, List<ExcelDataPointObj>>());
            }
            return _dictFNToDPs[univ];
        }

        public Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>> GetDictFNToDPs()
        {
            return _dictFNToDPs;
        }

        /// <summary>
        /// return ID - ExcelDataPoints
        /// </summary>
        /// <returns> a dict </returns>
        public Dictionary<string, List<ExcelDataPointObj>> GetIDToDPs(string univ)
        {
            // Same create-if-absent behaviour as GetSNToDPs, for the ID lookup.
            univ = univ.ToUpper();

            if (_dictIDToDPs.ContainsKey(univ) == false)
            {
                _dictIDToDPs.Add(univ, new Dictionary<string, List<ExcelDataPointObj>>());
            }
            return _dictIDToDPs[univ];
        }

        public Dictionary<string, Dictionary<string, List<ExcelDataPointObj>>> GetDictIdToDPs()
        {
            return _dictIDToDPs;
        }

        /// <summary>
        /// 使用universe搜索后返回搜索结果
        /// </summary>
        /// <param name="universe"> universe symbol </param>
        public (List<ExcelDataPointObj> List1st, List<ExcelDataPointObj> List) GetSearchKeyResults(string universe, string symbol)
        {
            // The first list holds prefix matches on short name and the second holds substring
            // matches on full or short name; a short name appears at most once across both lists.
            List<ExcelDataPointObj> resList1 = new List<ExcelDataPointObj>();
            List<ExcelDataPointObj> resList2 = new List<ExcelDataPointObj>();

            // When nothing has been loaded, both lists come back empty.
            if (_dictSNToDPs.Any() == false)
            {
                return (resList1, resList2);
            }

            symbol = symbol.ToUpper();
            universe = universe.Trim().ToUpper();
            // An unknown universe falls back to ALL. The indexers below need both ALL and COMMON
            // to exist, otherwise they throw KeyNotFoundException.
            if (_dictFNToDPs.ContainsKey(universe) == false)
            {
                universe = UNIV_ALL;
            }
            Dictionary<string, List<ExcelDataPointObj>> allSnDPs = _dictSNToDPs[universe];
            Dictionary<string, List<ExcelDataPointObj>> commonSnDPs = _dictSNToDPs[UNIV_COMMON];

            // MP is searched on its own. For any other universe, ToDictionary throws
            // ArgumentException if a short-name key exists both in that universe and in COMMON.
            if (!universe.Equals("MP"))
            {
                allSnDPs = allSnDPs.Concat(commonSnDPs).ToDictionary(pair => pair.Key, pair => pair.Value);
            }

            var tempRecordSNList = new List<string>();

            foreach (var dps in allSnDPs.Values)
            {
                // When a short name has several objects, the prefix pass leaves out its CURRENT
                // variant.
                var singleDp = dps.Count <= 1;

                resList1.AddRange(dps.FindAll(dp =>
                {
                    if (!dp.Visible || ((!singleDp && dp.Series == (int)DPType.CURRENT) || tempRecordSNList.Contains(dp.ShortName)))
                        return false;

                    // IndexOf == 0 is a prefix test, so an empty symbol matches every visible
                    // entry. For example, symbol "RAT" puts short name "RATIO" here, while
                    // "PE_RATIO" matches only in the second pass.
                    var containsSN = dp.ShortName.ToUpper().IndexOf(symbol) == 0;

                    if (containsSN)
                    {
                        tempRecordSNList.Add(dp.ShortName);
                    }

                    return containsSN;
                }));


                // The second pass keeps CURRENT variants but skips any short name already taken by
                // either pass.
                resList2.AddRange(dps.FindAll(dp =>
                {
                    if (!dp.Visible || (tempRecordSNList.Contains(dp.ShortName)))
                        return false;

                    var containsFN = dp.FullName.ToUpper().Contains(symbol) || dp.ShortName.ToUpper().Contains(symbol);

                    if (containsFN)
                    {
                        tempRecordSNList.Add(dp.ShortName);
                    }

                    return containsFN;
                }));
            }


            return (resList1, resList2);
        }

        public List<ExcelDataPointObj> GetDataPoints(string universe)
        {
            // Lists every entry for a universe and then appends custom points; a short name with
            // one object keeps it, while a short name with several keeps only its non-CURRENT
            // variants.
            var resList = new List<ExcelDataPointObj>();

            if (_dictSNToDPs.Any() == false)
            {
                return resList;
            }
            universe = universe.Trim().ToUpper();
            // Uses the same fallback to ALL as the search and has the same need for ALL and COMMON
            // to exist.
            if (_dictFNToDPs.ContainsKey(universe) == false)
            {
                universe = UNIV_ALL;
            }
            Dictionary<string, List<ExcelDataPointObj>> allSnDPs = _dictSNToDPs[universe];
            Dictionary<string, List<ExcelDataPointObj>> commonSnDPs = _dictSNToDPs[UNIV_COMMON];

            // VS and VH are listed without COMMON; the value is already upper case, so the
            // case-insensitive comparison changes nothing here.
            if (!StringUtil.equalsIgnoreCase(universe, "VS")
                && !StringUtil.equalsIgnoreCase(universe, "VH"))
            {
                allSnDPs = allSnDPs.Concat(commonSnDPs).ToDictionary(pair => pair.Key, pair => pair.Value);
            }

            foreach (List<ExcelDataPointObj> dps in allSnDPs.Values)
            {
                var singleDP = dps.Count <= 1;
                foreach (ExcelDataPointObj dp in dps)
                {
                    if (singleDP || (dp.Series != (int)DPType.CURRENT))
                    {
                        resList.Add(dp);
                    }
                }
            }

            this.GetCustomDataPoint(ref resList);

            return resList;
        }

        #region 获取用户自定义数据点
        /// <summary>
        /// Points added here keep the default Series, unlike the public overload, which derives
        /// Series from the frequency.
        /// </summary>
        private void GetCustomDataPoint(ref List<ExcelDataPointObj> lstObj)
        {
            List<CustomDataPoint> lstCDP = UserSetting.GetCdplst();
            foreach (CustomDataPoint datp in lstCDP)
            {
                ExcelDataPointObj dp = new ExcelDataPointObj();
                dp.ID = datp.Id;
                dp.FullName = datp.Name;
                // The CUSATOM_DATAPOINT_KEY suffix keeps custom short names apart from catalogue
                // short names.
                dp.ShortName = string.Format("{0}{1}", datp.Name, CustomDataPoint.CUSATOM_DATAPOINT_KEY);
                dp.ValueType = datp.toValueType();
                dp.Freq = datp.toIXTEVIKFreq();
                lstObj.Add(dp);
            }
        }
        /// <summary>
        /// Appends the custom points whose upper-cased name contains the symbol; an empty symbol
        /// adds all of them.
        /// </summary>
        public void GetCustomDataPoint(string symbol, List<ExcelDataPointObj> lstObj)
        {
            string symb = symbol;
            // For a symbol that IsCustomDBDataPoint recognises, the last character is removed
            // before matching.
            if (CustomDataPoint.IsCustomDBDataPoint(symbol))
            {
                symb = symbol.Substring(0, (symbol.Length - 1));
            }
            List<CustomDataPoint> lstCDP = UserSetting.GetCdplst();
            foreach (CustomDataPoint datp in lstCDP)
            {
                // Only the name is upper-cased and symb is compared as given, so lower-case
                // letters in symb never match.
                if ((symb == "") || (datp.Name.ToUpper().Contains(symb)))
                {
                    ExcelDataPointObj dp = new ExcelDataPointObj();
                    dp.ID = datp.Id;
                    dp.FullName = datp.Name;
                    dp.ShortName = string.Format("{0}{1}", datp.Name, CustomDataPoint.CUSATOM_DATAPOINT_KEY);
                    dp.ValueType = datp.toValueType();
                    dp.Freq = datp.toIXTEVIKFreq();
                    // A point with no frequency is treated as a single current value, and any
                    // frequency makes it a series.
                    dp.Series = (dp.Freq == IXTEVIKFreq.NONE) ? (int)DPType.CURRENT : (int)DPType.SERIES;
                    lstObj.Add(dp);
                }
            }
        }
        #endregion
    }
}
