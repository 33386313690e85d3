/*
 * Models one basket row in a preview: its feed and symbol, the columns it can show and the one
 * chosen, formula flags, and the currency and unit-of-measure choices. Columns is the list every
 * selection method searches. SelectedColumns and SelectedColumnText are updated together, and each
 * selection method here leaves at most one column selected. Currency and unit follow the same
 * path. A public SetXbyValueAndMetaData call first runs the overridable SetMetaX hook to fill the
 * metadata value. It then matches the given value against the list loaded in DoInitialize, or the
 * metadata value when the given value is blank or "Default", and updates a filter string.
 * GetMetaDataForSymbol reads per-symbol metadata from the memory cache, and on a miss it queues a
 * query and reads again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using MIMICShared;
using SelraVik.Models;
using SelraVik.Properties;
using SelraVik.Utils;
using SelraVik.MPTimeSeries.Class;
using SelraVik.Services;
using Utilities;

namespace SelraVik.Class
{
    public class PreviewItem
    {
        /// <summary>
        /// Starts as the delete image from resources, and BasketRowDeleteIcon converts whatever
        /// image this field holds.
        /// </summary>
        private Image _image = Resources.delete;
        public Dictionary<string, string> BasketRowSymbols = new Dictionary<string, string>();
        /// <summary>
        /// New rows start valid, and formula-reference rows start visible. DoInitialize then
        /// empties the column state and loads the currency and unit lists.
        /// </summary>
        public PreviewItem()
        {
            BasketRowFormulaReferenceInfo = "";
            BasketRowIsFormulaReference = false;
            BasketRowIsFormulaReferenceVisible = true;
            BasketRowIsFunction = false;
            IsValidBasketRow = true;
            isSupportSeasonal =false;
            DoInitialize();
        }
        /// <summary>
        /// The copy constructor assigns the column, currency and unit lists by reference, so both
        /// items share the same list objects. FeedName, the symbol dictionary and the formula data
        /// are not copied and keep their defaults.
        /// </summary>
        public PreviewItem(PreviewItem other)
        {
            Description = other.Description;
            BasketRowFormulaReferenceInfo = other.BasketRowFormulaReferenceInfo;
            BasketRowIsFormulaReference = other.BasketRowIsFormulaReference;
            BasketRowIsFormulaReferenceVisible = other.BasketRowIsFormulaReferenceVisible;
            BasketRowIsFunction = other.BasketRowIsFunction;
            IsValidBasketRow = other.IsValidBasketRow;
            isSupportSeasonal = other.isSupportSeasonal;

            // for curreny
            Columns = other.Columns;
            SelectedColumns = other.SelectedColumns;
            SelectedColumnText = other.SelectedColumnText;
            MetaCurrency = other.MetaCurrency;
            BasketRowCurrencyList = other.BasketRowCurrencyList;
            BasketRowSelectedCurrency = other.BasketRowSelectedCurrency;
            BasketRowSelectedCurrencyFilter = other.BasketRowSelectedCurrencyFilter;

            // for Unit of measure
            MetaUnit = other.MetaUnit;
            BasketRowUnitOfMeasureList = other.BasketRowUnitOfMeasureList;
            BasketRowSelectedUnitOfMeasure = other.BasketRowSelectedUnitOfMeasure;
            BasketRowSelectedUnitOfMeasureFilter = other.BasketRowSelectedUnitOfMeasureFilter;
            
        }

        public void DoInitialize()
        {
            InitializeColumns();
            // for curreny
            Description = "";
            MetaCurrency = "";
            // Every new item gets the currency list from the configuration singleton.
            BasketRowCurrencyList = CurrencyConfig.GetInstance().GetAllCurrency();
            BasketRowSelectedCurrency = "";
            // With no currency chosen, the filter is built around
            // UnitOfMeasureConfig.DUMMY_TYPE_NAME. SetCurrencybyValue restores this same filter
            // when it ends with no currency.
            BasketRowSelectedCurrencyFilter = string.Format("[Name] like '{0}'", UnitOfMeasureConfig.DUMMY_TYPE_NAME);
            // for Unit of measure
            MetaUnit = "";
            BasketRowUnitOfMeasureList = UnitOfMeasureConfig.GetInstance().GetAllUnits();
            BasketRowSelectedUnitOfMeasure = null;
            BasketRowSelectedUnitOfMeasureFilter = string.Format("[Type] == '{0}'", UnitOfMeasureConfig.DUMMY_TYPE_NAME);
        }

        /// <summary>
        /// Excluded from JSON, so the byte[] property below carries the image instead.
        /// </summary>
        [JsonIgnore]
        public Image DeleteIcon
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
            }
        }

        /// <summary>
        /// Converts _image through ImageUtils on each read, and nothing is cached.
        /// </summary>
        public byte[] BasketRowDeleteIcon
        {
            get
            {
                return ImageUtils.ImageToByteArray(_image);
            }

            // The empty private setter makes the property look settable, for example to a
            // deserializer, but any assigned value is discarded.
            private set {}
        }
        public string Description { get; set; }
        public string FeedName { get; set; }
        /// <summary>
        /// Throws if this item's FeedName is null. The comparison ignores case under the current
        /// culture.
        /// </summary>
        public bool ShareSameFeed(PreviewItem other)
        {
            return FeedName.Equals(other.FeedName, StringComparison.CurrentCultureIgnoreCase);
        }
        /// <summary>
        /// Every column this row can show. The selection methods match entries here by
        /// fieldDisplayName.
        /// </summary>
        public List<FeedFields> Columns { get; set; }

        public List<FeedFields> SelectedColumns { get; set; }

        /**
         * Column explorer will display one of columns, and formula will show all columns.
         * 
         */
        public string SelectedColumnText { get; set; }

        /// <summary>
        /// Resets the column state to empty lists and empty text, never null.
        /// </summary>
        protected void InitializeColumns()
        {
            Columns = new List<FeedFields>();
            SelectedColumns = new List<FeedFields>();
            SelectedColumnText = "";
        }

        /// <summary>
        /// Splits on commas only, then trims and lowercases each part, keeping empty parts. For
        /// example, "Close, OPEN," gives "close", "open" and "".
        /// </summary>
        public static List<string> Split2LowerCase(string highPriorityColumns)
        {
            List<string> rt = new List<string>();
            if (String.IsNullOrWhiteSpace(highPriorityColumns))
            {
                return rt;
            }
            var colArray = highPriorityColumns.Split(new[] { "," }, StringSplitOptions.None);
            foreach (var col in colArray)
            {
                rt.Add(col.Trim().ToLower());
            }
            return rt;

        }
        /// <summary>
        /// set default selected column based on feed data.
        /// By default, to find the first column not returned from meta, or the first column.
        /// 
        /// </summary>
        public void SetDefaultSelectedCol()
        {

            if (Columns == null || Columns.Count <= 0)
            {
                SelectedColumns = new List<FeedFields>();
                SelectedColumnText = "";
            }
            else
            {
                // Picks the first non-meta column, in Columns order, whose trimmed lowercase
                // display name appears in AddinConstants.HighPriorityColumns. This search never
                // chooses a meta column.
                var priorityCols = PreviewItem.Split2LowerCase(AddinConstants.HighPriorityColumns);
                foreach (FeedFields selectColum in Columns)
                {
                    if (!selectColum.IsMetaColumn)
                    {
                        if (priorityCols.Contains(selectColum.fieldDisplayName.Trim().ToLower()))
                        {
                            SelectedColumns = new List<FeedFields> { selectColum };
                            SelectedColumnText = selectColum.fieldDisplayName;
                            break;
                        }
                    }
                }
                // The Columns[0] fallback runs only when SelectedColumns is still empty here. A
                // selection made before the call therefore survives when no priority column
                // matches, and the fallback column may itself be a meta column.
                if(SelectedColumns == null || SelectedColumns.Count <= 0)
                {
                    SelectedColumns = new List<FeedFields> { Columns[0] };
                    SelectedColumnText = Columns[0].fieldDisplayName;
                }

            }
        }

        
        /// <summary>
        /// Clears the selection first, and a blank col selects Columns[0]. Otherwise it selects the
        /// first column whose whole display name equals col ignoring case. On no match
        /// SelectedColumns stays empty, but SelectedColumnText keeps its previous value.
        /// </summary>
        public void SetSelectedCol(string col)
        {
            SelectedColumns = new List<FeedFields>();
            
            if (Columns == null || Columns.Count <= 0)
            {
                SelectedColumnText = "";
                return;
            }
            if(String.IsNullOrWhiteSpace(col))
            {
                SelectedColumns.Add(Columns[0]);
                SelectedColumnText = Columns[0].fieldDisplayName;
                return;
            }
            int index = 0;
            foreach (FeedFields standardCol in Columns)
            {
                //case insensitive NUST BE EXACT MATCH NOT CONTAINS
                int rtcode = string.Compare(standardCol.fieldDisplayName, col, true);
                {
                    if (rtcode==0)
                    {                        
                        SelectedColumnText = standardCol.fieldDisplayName;
                        SelectedColumns.Add(standardCol);
                        break;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Steps forward one column, and one more if that lands on insertTimes. For example, with
        /// A, insertTimes, B and A selected, it ends on B. It stays on insertTimes only when that
        /// is the last column.
        /// </summary>
        public void Move2NextColSkipInsetTimes()
        {
            this.Move2NextCol();
            if(this.SelectedInserTimesCol())
            {
                this.Move2NextCol();
            }
        }

        public void Move2NextCol()
        {
            // Find Next
            int index = Columns.FindIndex(delegate (FeedFields row) { return String.Compare(row.fieldDisplayName, this.SelectedColumnText, true) == 0; });
            // No match, or the last column already selected, leaves the selection as it was, and
            // there is no wrap-around. For example, with A, B, C, a selection of B moves to C, and
            // C stays on C.
            if (index >= 0 &&
                index != Columns.Count - 1)
            {
                SelectedColumns.Clear();
                int next = index + 1;
                SelectedColumns.Add(Columns[next]);
                SelectedColumnText = Columns[next].fieldDisplayName;
            }  
            // else keep as it was.
        }

        /// <summary>
        /// index must be within Columns, or the indexer throws after the selection has already been
        /// cleared.
        /// </summary>
        public void AddselectedRow(int index)
        {
            SelectedColumns.Clear();
            SelectedColumns.Add(Columns[index]);
            SelectedColumnText = Columns[index].fieldDisplayName;
        }

        public Boolean SelectedMetaCol()
        {
            if (string.IsNullOrWhiteSpace(SelectedColumnText))
            {
                return false;
            }
            // Meta columns are recognised only by a case-sensitive "@" or "mcd_" prefix on the
            // display name.
            return (SelectedColumnText.StartsWith("@") || SelectedColumnText.StartsWith("mcd_"));
                
        }

        public Boolean SelectedInserTimesCol()
        {
            if (string.IsNullOrWhiteSpace(SelectedColumnText))
            {
                return false;
            }
            // Case-insensitive exact match against the same literal that AddInsertTimesColumn
            // uses.
            return (string.Compare("insertTimes", SelectedColumnText,true )==0);

        }
        protected void AddBasketColumns(List<FeedFields> basketColumns, string feedName)
        {
            // Appends the cached regular columns for the feed, and a cache miss adds nothing.
            List<FeedFields> colsMeta = (List<FeedFields>) MemoryCacheHelper.GetFeedRegularColumnList(feedName);
            if (colsMeta == null)
            {
                return;
            }
            foreach (FeedFields col in colsMeta)
            {
                basketColumns.Add(col);
            }
        }

        protected void AddInsertTimesColumn(List<FeedFields> basketColumns)
        {
            // Builds a non-meta column whose field name and value are both insertTimes. Its
            // display name is not set here.
            FeedFields col = new FeedFields()
            {
                fieldName = "insertTimes",
                fieldValue = "insertTimes",
                IsMetaColumn = false,
            }; 
            basketColumns.Add(col);
        }

        protected void AddBasketMetaColumns(List<FeedFields> basketColumns, string feedName, Dictionary<string, string> symbolKeyValues)
        {
            // Meta columns are looked up by feed and by the symbol's key-value pairs, so symbols
            // in the same feed can bring different meta columns.
            List<FeedFields> colsMeta = (List<FeedFields>) MemoryCacheHelper.GetMetaColumnListForSymbol(feedName, symbolKeyValues);
            if (colsMeta == null)
            {
                return;
            }
            foreach (FeedFields col in colsMeta)
            {
                basketColumns.Add(col);
            }
        }

        public string GetFirstRegularColumnName()
        {
            // Reads the cache, not this item's Columns list. An absent or empty cached list gives
            // empty text.
            List<FeedFields> colsMeta = (List<FeedFields>)MemoryCacheHelper.GetFeedRegularColumnList(FeedName);
            if (colsMeta == null ||
                colsMeta.Count <= 0)
            {
                return "";
            }
            return colsMeta[0].fieldDisplayName;
        }


        public string BasketRowFunctionLetter { get; set; }

        public string BasketRowSymbolFunctionData { get; set; }

        public bool BasketRowIsFunction { get; set; }

        public bool BasketRowIsFormulaReference { get; set; }

        public bool BasketRowIsFormulaReferenceVisible { get; set; }

        public IList<IFormulaTokenSymbolized> BasketRowSymbolizedFormulaTokens { get; set; }

        public string BasketRowFullFormula { get; set; }

        public string BasketRowFormulaReferenceInfo { get; set; }

        /// <summary>
        /// True only for a formula-reference row that is not visible.
        /// </summary>
        public bool IsFormulaReferenceHiddenColumn
        {
            get
            {
                return BasketRowIsFormulaReference && !BasketRowIsFormulaReferenceVisible;   
            }
        }

        public bool IsValidBasketRow { get; set; }

        public bool isSupportSeasonal { get; set; }

        /// <summary>
        /// The base version returns three empty strings, and subclasses may override it.
        /// </summary>
        public virtual Tuple<String, String, String> GetReferenceInfo()
        {
            return new Tuple<String, String, String>("", "", "");
        }

        /// <summary>
        /// Function rows hide the other columns. Visibility.Hidden keeps the element's layout
        /// space, unlike Collapsed.
        /// </summary>
        public Visibility BasketRowOtherColumnVisibility
        {
            get
            {
                if (BasketRowIsFunction)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /**
         * 
         * Currency and unit of measure
         */

        public Visibility BasketRowConversionColumnVisibility
        {
            // Conversion controls show only for non-function rows whose selected column is neither
            // a meta column nor insertTimes.
            get
            {
                if (!BasketRowIsFunction &&
                    !SelectedMetaCol() &&
                    !SelectedInserTimesCol())
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }

            }
        }

        public string MetaCurrency { get; set; }
        public List<string> BasketRowCurrencyList { get; set; }
        public string BasketRowSelectedCurrency { get; set; }
        public string BasketRowSelectedCurrencyFilter { get; set; }


        /// <summary>
        /// Returns empty text, not null, when either the list or the choice is missing.
        /// </summary>
        public string GetSelectedCurrency()
        {
            if (BasketRowCurrencyList == null ||
                BasketRowSelectedCurrency == null)
            {
                return "";
            }
            return BasketRowSelectedCurrency;
        }

        /// <summary>
        /// Empty hook that SetCurrencybyValueAndMetaData calls first, so a subclass can fill
        /// MetaCurrency before the fallback reads it.
        /// </summary>
        protected virtual void SetMetaCurrency(string email, string password) { }

        /// <summary>
        /// A blank value or an empty list clears the choice. Otherwise the value is matched
        /// ignoring case and the list's own spelling is stored, so "usd " selects "USD" when the
        /// list holds it.
        /// </summary>
        private void SetCurrencybyValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value) ||
                BasketRowCurrencyList == null ||
                BasketRowCurrencyList.Count <= 0)
            {
                BasketRowSelectedCurrency = "";
            }
            else
            {
                value = value.Trim().ToUpper();
                int indexCur = BasketRowCurrencyList.FindIndex(currency => String.Compare(value, currency, StringComparison.OrdinalIgnoreCase) == 0);
                // On no match the choice is cleared and the method returns early, so the filter
                // keeps its previous value.
                if (indexCur == -1)
                {
                    BasketRowSelectedCurrency = "";
                    return;
                }
                else
                {
                    BasketRowSelectedCurrency = BasketRowCurrencyList[indexCur];
                }

            }
            // A chosen currency clears the filter, and no currency restores the DUMMY_TYPE_NAME
            // filter that DoInitialize set.
            if (string.IsNullOrWhiteSpace(this.BasketRowSelectedCurrency))
            {
                BasketRowSelectedCurrencyFilter = string.Format("[Name] like '{0}'", UnitOfMeasureConfig.DUMMY_TYPE_NAME);
            }
            else
            {
                BasketRowSelectedCurrencyFilter = "";
            }
        }

        public void SetCurrencybyValueAndMetaData(string value, string email, string password)
        {
            SetMetaCurrency(email, password);
            // A blank value, or "Default" in any case with spaces trimmed, falls back to the
            // metadata currency that the hook has just set.
            if (String.IsNullOrWhiteSpace(value) || StringUtil.equalsIgnoreCase("Default", value.Trim()))
            {
                SetCurrencybyValue(MetaCurrency);
            }
            else
            {
                SetCurrencybyValue(value);
            }
        }

        public string GetHeaderCurrency()
        {
            return GetHeaderCurrency(MetaCurrency, BasketRowSelectedCurrency);
        }

        /// <summary>
        /// Returns "Default" when CurrencyConfig finds no conversion needed, and otherwise returns
        /// the target currency.
        /// </summary>
        public static string GetHeaderCurrency(string metaCurrency, string currency)
        {
            if (!PreviewItem.NeedCurrencyConversion(metaCurrency, currency))
            {
                return "Default";
            }
            return currency;
        }

        public static bool NeedCurrencyConversion(string metaCurrency, string currency)
        {
            return CurrencyConfig.NeedConversion(metaCurrency, currency);
        }

        /// <summary>
        /// Goes through GetSelectedCurrency, so a missing list or choice is passed as empty text.
        /// </summary>
        public bool NeedCurrencyConversion()
        {
            return PreviewItem.NeedCurrencyConversion(MetaCurrency, GetSelectedCurrency());
        }

        public string MetaUnit { get; set; }
        public List<UnitOfMeasureObj> BasketRowUnitOfMeasureList { get; set; }
        public UnitOfMeasureObj BasketRowSelectedUnitOfMeasure { get; set; }
        public string BasketRowSelectedUnitOfMeasureFilter { get; set; }


        /// <summary>
        /// Unlike the currency getter, this returns null rather than empty text when no unit is
        /// chosen.
        /// </summary>
        public string GetSelectedUnitOfMeasure()
        {
            if (BasketRowUnitOfMeasureList == null ||
                BasketRowSelectedUnitOfMeasure == null)
            {
                return null;
            }
            return BasketRowSelectedUnitOfMeasure.Name;
        }

        /// <summary>
        /// Empty hook that SetUnitOfMeasurebyValueAndMetaData calls first, so a subclass can fill
        /// MetaUnit.
        /// </summary>
        protected virtual void SetMetaUnit(string email, string password) { }

        private void SetUnitOfMeasurebyValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value) ||
                BasketRowCurrencyList == null ||
                BasketRowCurrencyList.Count <= 0)
            {
                BasketRowSelectedUnitOfMeasure = null;
            }
            else
            {
                // The value is uppercased and mapped through GetRealName before it is compared
                // with unit names ignoring case. On no match the choice is cleared and the method
                // returns early, leaving the filter unchanged.
                value = value.Trim().ToUpper();
                // try to find the metaUnit name
                value = UnitOfMeasureConfig.GetInstance().GetRealName(value);

                int indexUnit = this.BasketRowUnitOfMeasureList.FindIndex(unit => String.Compare(value, unit.Name, StringComparison.OrdinalIgnoreCase) == 0);
                if (indexUnit == -1)
                {
                    this.BasketRowSelectedUnitOfMeasure = null;
                    return;
                }
                else
                {
                    this.BasketRowSelectedUnitOfMeasure = this.BasketRowUnitOfMeasureList[indexUnit];
                }

            }
            // A chosen unit narrows the filter to units of its Type, and no unit falls back to the
            // DUMMY_TYPE_NAME filter.
            if (this.BasketRowSelectedUnitOfMeasure != null)
            {
                BasketRowSelectedUnitOfMeasureFilter = string.Format("[Type] == '{0}'", this.BasketRowSelectedUnitOfMeasure.Type);
            }
            else
            {
                BasketRowSelectedUnitOfMeasureFilter = string.Format("[Type] == '{0}'", UnitOfMeasureConfig.DUMMY_TYPE_NAME);
            }
        }

        public void SetUnitOfMeasurebyValueAndMetaData(string value, string email, string password)
        {
            // Same order as the currency path: the hook runs first, so a blank or "Default" value
            // can fall back to MetaUnit.
            SetMetaUnit(email, password);
            if (String.IsNullOrWhiteSpace(value) || StringUtil.equalsIgnoreCase("Default", value.Trim()))
            {
                SetUnitOfMeasurebyValue(MetaUnit);
            }
            else
            {
                SetUnitOfMeasurebyValue(value);
            }
        }

        public string GetHeaderUnit()
        {
            // Passes empty text when no unit is chosen, whereas NeedUnitConversion() passes null
            // in that case.
            string unit = this.BasketRowSelectedUnitOfMeasure == null ? "" : this.BasketRowSelectedUnitOfMeasure.Name;
            return GetHeaderUnit(MetaUnit, unit);
        }

        public static string GetHeaderUnit(string metaUnit, string unit)
        {
            if (!PreviewItem.NeedUnitConversion(metaUnit, unit))
            {
                return "Default";
            }
            return unit; 
        }

        public static bool NeedUnitConversion(string metaUnit, string unit)
        {
            return UnitOfMeasureConfig.GetInstance().NeedConversion(metaUnit, unit);
        }

        public bool NeedUnitConversion()
        {
            return PreviewItem.NeedUnitConversion(MetaUnit, GetSelectedUnitOfMeasure());
        }

        public string GetMetaDataForSymbol(string metaCacheSuffix, string email, string password)
        {
            string feedName = this.FeedName;
            Dictionary<string, string> symbolKeyValues = this.BasketRowSymbols;
            string symbol = this.BasketRowSymbolFunctionData;
            // Without a feed name, symbol text and key-value map, it returns empty text and does
            // not touch the cache.
            if (string.IsNullOrWhiteSpace(feedName) ||
                string.IsNullOrWhiteSpace(symbol) ||
                symbolKeyValues == null)
            {
                return "";
            }
            // metaCacheSuffix picks which cached metadata entry is read for this feed and symbol.
            object objSym = MemoryCacheHelper.GetMetaDataForSymbol(feedName, symbolKeyValues, metaCacheSuffix);
            if (objSym == null)
            {// something wrong
                // On a miss, queues a multi-metadata query for this item and reads the cache again
                // straight away. If that read is still null, the method returns empty text.
                MpTimeSeriesGetMultiMetaData qSym = new MpTimeSeriesGetMultiMetaData(this, email, password);
                QueryQueue.getInstance().AddSearch(QueryQueue.MP_TIMESERIES_GET_MULTI_META_DATA, qSym);
                objSym = MemoryCacheHelper.GetMetaDataForSymbol(feedName, symbolKeyValues, metaCacheSuffix);
            }
            if (objSym == null)
            {
                return "";
            }
            else
            {
                return objSym.ToString();
            }

        }

        public int BasketRowSelectedTimeUnitIndex
        {
            get;
            set;
        }

        public TimeAverageUnit TimeAverageUnit { get; set; }

        /// <summary>
        /// Compares the two comma-separated symbol lists as sets, ignoring case, order and spaces
        /// around items. For example, "A, b" matches "B,a", and because duplicates collapse, "a,a"
        /// matches "a".
        /// </summary>
        public bool HasSameFunctionData(string otherSymbolFunctionData)
        {
            // A blank value on either side gives false, so two blank rows never match.
            if (String.IsNullOrWhiteSpace(BasketRowSymbolFunctionData) ||
                String.IsNullOrWhiteSpace(otherSymbolFunctionData))
            {
                return false;
            }
            string mySymbolFunctionData = BasketRowSymbolFunctionData;

            HashSet<string> otherSymbols = SplitFunctionData(otherSymbolFunctionData);
            HashSet<string> mySymbols = SplitFunctionData(mySymbolFunctionData);
            if (otherSymbols.Count != mySymbols.Count)
            {
                return false;
            }
            foreach (string symbol in otherSymbols)
            {
                if (!mySymbols.Contains(symbol))
                {
                    return false;
                }
            }
            return true;
        }
        private static HashSet<string> SplitFunctionData(string functionData)
        {
            HashSet<string> rt = new HashSet<string>();
            if (String.IsNullOrWhiteSpace(functionData))
            {
                return rt;
            }
            functionData = functionData.ToLower();
            var symbols = functionData.Split(new[] { "," }, StringSplitOptions.None);
            foreach (var symbol in symbols)
            {
                rt.Add(symbol.Trim());
            }
            return rt;

        }
        /// <summary>
        /// Needs the same feed name, compared ignoring case under the invariant culture, and the
        /// same symbol set. A null other gives false.
        /// </summary>
        public bool ShareSameSymbol(PreviewItem other)
        {
            if (other == null)
            {
                return false;
            }
            return String.Equals(FeedName, other.FeedName, StringComparison.InvariantCultureIgnoreCase) &&
                   HasSameFunctionData(other.BasketRowSymbolFunctionData);
        }

        public override string ToString()
        {
            return String.Format("{0}/{1}", BasketRowSymbolFunctionData, Description);
        }



        /// <summary>
        /// Sets previewItem invalid when any of its letter tokens equals selectedPreviewItem's
        /// function letter, and valid otherwise. It reads and writes only its two arguments, not
        /// this instance. For example, tokens A + B with selected letter B make the row invalid.
        /// </summary>
        public void checkValidFormula(PreviewItem previewItem, PreviewItem selectedPreviewItem)
        {
            String[] formulaLetters = new String[previewItem.BasketRowSymbolizedFormulaTokens.Count];
            for (int i = 0; i < previewItem.BasketRowSymbolizedFormulaTokens.Count; i++)
            {
                if (previewItem.BasketRowSymbolizedFormulaTokens[i].FormulaToken.TokenType == FormulaTokenType.Letter)
                {
                    formulaLetters[i] = previewItem.BasketRowSymbolizedFormulaTokens[i].FormulaToken.FormulaTokenString;
                }
                
            }

            // Non-letter tokens leave null slots that are dropped here, and the letter match that
            // follows is case-sensitive.
            formulaLetters = formulaLetters.Where(s => !string.IsNullOrEmpty(s)).ToArray();
            if (formulaLetters.Contains(selectedPreviewItem.BasketRowFunctionLetter))
            {
                previewItem.IsValidBasketRow = false;
            }
            else
            {
                previewItem.IsValidBasketRow = true;
            }
        }
    }
}
