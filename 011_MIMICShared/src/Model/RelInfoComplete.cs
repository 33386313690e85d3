/*
 * Holds one chosen relation with its selected column and unit, currency and time-unit settings,
 * fetches the full relation description asynchronously, and turns those settings into an
 * XML-escaped query expression. Assigning RelInfoLite asks IRelInfoService for the full relInfo;
 * the callback stores it in RelInfo, picks a column from the user's default list or the first
 * column, and sets ItemIsReady. Every new RelInfo, new RelParams or change of RelParams.ColumnName
 * reruns OnColumnChange, which rebuilds the currency, base-unit and time-unit lists bound by the
 * view and fills RelParams fields from the column. GetXMIMQuery then reads RelInfo and RelParams
 * to build the query text. Static helpers add synthetic Bar and Mid-style columns to a relInfo and
 * sort its columns by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Xml.Serialization;
using Unity;
using MIMICShared.Images;
using MIMICShared.Services;
using MIMICShared.ViewModel;

using System.Security;

namespace MIMICShared.Model
{
    /// <summary>
    /// Raises change notifications through ModelBase.OnPropertyChanged so bound lists, flags and
    /// names refresh when the relation or column changes.
    /// </summary>
    public class RelInfoComplete : ModelBase
    {
        /// <summary>
        /// Used on demand to resolve UserSettingsViewModel and IRelInfoService; it must be set
        /// before RelInfoLite is assigned, because that setter resolves the service immediately.
        /// </summary>
        private IUnityContainer m_UnityContainer;
        /// <summary>
        /// Placed between the currency factor and the unit factor in GetXMIMQuery, giving a prefix
        /// such as "(1) * (1000)".
        /// </summary>
        private const string Multiplier = "*";
        /// <summary>
        /// Always the first entry of TimeUnitList, and written into an empty RelParams.TimeUnit;
        /// GetTimeUnitString maps "default" in any case to no time-unit prefix.
        /// </summary>
        public static string Default_TimeUnit = "Default";

        /// <summary>
        /// Kept out of XML serialization; the path comes from ImageHelper.
        /// </summary>
        [XmlIgnore]
        public string DeleteItemImage
        {
            get { return ImageHelper.DeleteImageFilePath; }
        }

        /// <summary>
        /// Shares the container, both lists, RelInfo and the lite item with the source by
        /// reference, but gives RelParams its own copy. The container is copied first because the
        /// RelInfoLite setter resolves the service. The RelInfo setter then reruns OnColumnChange,
        /// which clears and refills the lists it shares with the source. Assigning RelInfoLite
        /// starts a new service request whenever the source had one, since this new object holds no
        /// lite item yet.
        /// </summary>
        public RelInfoComplete(RelInfoComplete relInfoComplete)
        {
            m_UnityContainer = relInfoComplete.m_UnityContainer;
            BaseUnitList = relInfoComplete.BaseUnitList;
            Currencylist = relInfoComplete.Currencylist;
            ItemIsReady = relInfoComplete.ItemIsReady;
            Name = relInfoComplete.Name;
            RelParams = new RelParams(relInfoComplete.RelParams);
            RelInfo = relInfoComplete.RelInfo;
            RelInfoLite = relInfoComplete.RelInfoLite;
            // The SelectedRelCol setter reads value.IsIntraday, so it is only called with a
            // column; this overrides whatever OnColumnChange picked.
            if (relInfoComplete.SelectedRelCol != null)
            {
                SelectedRelCol = relInfoComplete.SelectedRelCol;
            }
        }

        /// <summary>
        /// Starts with an empty RelParams. No column is resolved until RelInfo arrives and the
        /// callback chooses one.
        /// </summary>
        public RelInfoComplete(IUnityContainer unityContainer)
        {
            Init(null, unityContainer);
        }

        /// <summary>
        /// The preset column survives: when RelInfo later arrives, OnColumnChange selects that
        /// column, so the callback sees a non-null SelectedRelCol and skips choosing a default.
        /// </summary>
        public RelInfoComplete(IUnityContainer unityContainer, string colName)
        {
            RelParams relParams = new RelParams { ColumnName = colName };
            Init(relParams, unityContainer);
        }

        /// <summary>
        /// m_Name is written after Init and only shows through Name when neither the lite nor the
        /// full relation supplies a name.
        /// </summary>
        public RelInfoComplete(IUnityContainer container, RelParams relParams, string symbolName)
        {
            Init(relParams, container);
            m_Name = symbolName;
        }

        /// <summary>
        /// Shared by three constructors. It assigns the field directly rather than through the
        /// RelParams setter, so it subscribes the handler itself and resets _isReady without a
        /// notification.
        /// </summary>
        private void Init(RelParams relParams, IUnityContainer unityContainer)
        {
            m_UnityContainer = unityContainer;
            // A null argument is replaced so that later code can read m_RelParams members.
            m_RelParams = relParams ?? new RelParams();
            // At construction RelInfo is still unset, so this leaves the lists unchanged; they are
            // filled when RelInfo is assigned.
            OnColumnChange(false);
            m_RelParams.PropertyChanged += RelParamsPropertyChanged;
            _isReady = false;
        }

        /// <summary>
        /// Reacts only to ColumnName, passing true so that currency, base unit and time unit are
        /// reset to the new column's defaults. OnColumnChange itself changes Currency, BaseUnit and
        /// TimeUnit, which this handler ignores, so it does not re-enter itself.
        /// </summary>
        private void RelParamsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ColumnName")
            {
                OnColumnChange(true);
            }
        }


        /// <summary>
        /// Accepts only digits and '.', e.g. "1000" and "0.5" give true while "-1" or "1e3" give
        /// false. An empty string gives true because the loop never runs. It is used to spot a
        /// literal number typed as a base unit, which then serves directly as the factor.
        /// </summary>
        public bool IsNumeric(string value)
        {
            foreach (var ch in value)
            {
                if(!Char.IsDigit(ch) && ch != '.')
                {
                    return false; ;
                }
            }

            return true;
        }
        /// <summary>
        /// Finds the first RelInfo column whose cName equals ColumnName exactly, case included
        /// (GetXMIMQuery ignores case). It makes that column SelectedRelCol, rebuilds the currency,
        /// base-unit and time-unit lists, then fills RelParams. With changeUOMAlways false, only
        /// empty fields are filled; with true, they are overwritten. Exceptions are logged and
        /// swallowed, so a failure can leave lists partly rebuilt.
        /// </summary>
        private void OnColumnChange(bool changeUOMAlways)
        {
            try
            {
                if (m_RelParams != null && !string.IsNullOrEmpty(m_RelParams.ColumnName))
                {
                    if (RelInfo != null)
                    {
                        foreach (var col in RelInfo.Columns)
                        {
                            if (col != null && col.cName == m_RelParams.ColumnName)
                            {
                                SelectedRelCol = col;

                                // Cleared even when the column has no base currency, which leaves
                                // the currency choices empty.
                                m_Currencylist.Clear();

                                if (!string.IsNullOrEmpty(col.baseCurrency))
                                {
                                    // Only the first conversion whose FactorDict holds the base
                                    // currency contributes, and all of its keys become choices.
                                    foreach (var conv in RelInfo.currencyConversions)
                                    {
                                        if (conv.FactorDict.ContainsKey(col.baseCurrency))
                                        {
                                            foreach (var cc in conv.FactorDict.Keys)
                                            {
                                                m_Currencylist.Add(cc);
                                            }
                                            break;
                                        }
                                    }
                                }

                                if (m_BaseunitList == null) { m_BaseunitList = new ObservableCollection<string>(); }


                                if (m_BaseunitList != null)
                                {
                                    m_BaseunitList.Clear();

                                    // Need to keep the number if it was already present
                                    string val = m_RelParams.BaseUnit;
                                    // A numeric base unit, such as one set by
                                    // UpdateNumberInBaseUnitList, goes first so it survives the
                                    // rebuild, e.g. BaseUnit "1000" gives ["1000", unit names...].
                                    if (!string.IsNullOrEmpty(val) && IsNumeric(val))
                                    {
                                        m_BaseunitList.Add(val);
                                    }

                                    if (!string.IsNullOrEmpty(col.baseUnit))
                                    {

                                        // As with currency, only the first unit conversion that
                                        // knows the column's base unit supplies names.
                                        foreach (var conv in RelInfo.unitConversions)
                                        {
                                            if (conv.FactorDict.ContainsKey(col.baseUnit))
                                            {
                                                foreach (var bu in conv.FactorDict.Keys)
                                                {
                                                    m_BaseunitList.Add(bu);
                                                }

                                                break;
                                            }
                                        }

                                        // Called before reading the column's own FactorDict keys,
                                        // which are appended after the relation-level ones without
                                        // removing duplicates.
                                        col.Conversion.SetupFactorDict();
                                        foreach (var uom in col.Conversion.FactorDict.Keys)
                                        {
                                            m_BaseunitList.Add(uom);
                                        }
                                    }
                                }


                                // Picks the first choice when the current BaseUnit is not listed.
                                // A numeric value kept at index 0 is listed, so it stays.
                                if (m_BaseunitList.Count > 0 && (!(m_BaseunitList.Contains(m_RelParams.BaseUnit))))
                                {
                                    m_RelParams.BaseUnit = m_BaseunitList[0];
                                }

                                ChangeTimeUnitList(col);

                                // A non-short-circuit | on two bools, so both sides are evaluated
                                // but the result matches ||.
                                if ((string.IsNullOrEmpty(m_RelParams.Currency)) | changeUOMAlways)
                                {
                                    RelParams.Currency = col.baseCurrency;
                                }

                                // When changeUOMAlways is true, this replaces the choice made at
                                // 163, numeric values included, with the column's baseUnit.
                                if ((string.IsNullOrEmpty(m_RelParams.BaseUnit)) | changeUOMAlways)
                                {
                                    RelParams.BaseUnit = col.baseUnit;
                                }

                                // An empty time unit becomes Default_TimeUnit, which
                                // GetTimeUnitString turns into no prefix.
                                if ((string.IsNullOrEmpty(m_RelParams.TimeUnit)) | changeUOMAlways)
                                {
                                    RelParams.TimeUnit = Default_TimeUnit;
                                }

                                // Only the first matching column is used.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so property setters that call this never
                // throw from it.
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Offers time units by the data ranges the column has, and each finer range switches on
        /// the coarser blocks. A minute range alone gives Default, Minutely, Hourly, Daily, then
        /// the Avg Hourly to Avg Yearly set. A daily range alone gives Default, Daily, then Weekly
        /// to Avg Yearly. No ranges gives that same list without Daily. A millisecond range adds
        /// MilliSeconds and Seconds ahead of the minute block.
        /// </summary>
        private void ChangeTimeUnitList(relCol col)
        {
            if (_timeUnitlist == null) { _timeUnitlist = new ObservableCollection<string>(); }
            _timeUnitlist.Clear();
            _timeUnitlist.Add(Default_TimeUnit);
            // Check Start Date and End date are initialized

            bool isMilliSecHasToBeDisplayed = false;
            // Both ends of a range must be set for the range to count.
            if ((!UnInitializedDTO(col.MsDataFrom)) && (!UnInitializedDTO(col.MsDataTo)))
            {
                _timeUnitlist.Add("MilliSeconds");
                isMilliSecHasToBeDisplayed = true;
            }

            if (isMilliSecHasToBeDisplayed || ((!UnInitializedDTO(col.SecDataFrom)) && (!UnInitializedDTO(col.SecDataTo))))
            {
                _timeUnitlist.Add("Seconds");
                isMilliSecHasToBeDisplayed = true;
            }

            bool isAvgHourlyHasToBeDisplayed = false;
            if (isMilliSecHasToBeDisplayed || ((!UnInitializedDTO(col.MinDataFrom)) && (!UnInitializedDTO(col.MinDataTo))))
            {
                _timeUnitlist.Add("Minutely");
                _timeUnitlist.Add("Hourly");
                _timeUnitlist.Add("Daily");
                _timeUnitlist.Add("Avg Hourly");
                isMilliSecHasToBeDisplayed = true;
                isAvgHourlyHasToBeDisplayed = true;
            }

            if (isAvgHourlyHasToBeDisplayed)
            {
                _timeUnitlist.Add("Avg Daily");
                _timeUnitlist.Add("Avg Weekly");
                _timeUnitlist.Add("Avg Monthly");
                _timeUnitlist.Add("Avg Monthly EOM");
                _timeUnitlist.Add("Avg Day Monthly");
                _timeUnitlist.Add("Avg Quarterly");
                _timeUnitlist.Add("Avg Yearly");
            }
            else if (isMilliSecHasToBeDisplayed || ((!UnInitializedDTO(col.DailyDataFrom)) && (!UnInitializedDTO(col.DailyDataTo))))
            {
                _timeUnitlist.Add("Daily");

                _timeUnitlist.Add("Weekly");
                _timeUnitlist.Add("Avg Weekly");
                _timeUnitlist.Add("Monthly");
                _timeUnitlist.Add("Avg Monthly");
                _timeUnitlist.Add("Avg Monthly EOM");
                _timeUnitlist.Add("Quarterly");
                _timeUnitlist.Add("Avg Quarterly");
                _timeUnitlist.Add("Yearly");
                _timeUnitlist.Add("Avg Yearly");

            }
            else
            {
                _timeUnitlist.Add("Weekly");
                _timeUnitlist.Add("Avg Weekly");
                _timeUnitlist.Add("Monthly");
                _timeUnitlist.Add("Avg Monthly");
                _timeUnitlist.Add("Avg Monthly EOM");
                _timeUnitlist.Add("Quarterly");
                _timeUnitlist.Add("Avg Quarterly");
                _timeUnitlist.Add("Yearly");
                _timeUnitlist.Add("Avg Yearly");
            }
        }

        /// <summary>
        /// Only the DateTime part is compared with DateTime.MinValue, so default(DateTimeOffset)
        /// counts as unset whatever its offset.
        /// </summary>
        public static bool UnInitializedDTO(DateTimeOffset dateTime)
        {
            return (dateTime.DateTime == DateTime.MinValue);
        }

        private bool _isReady;
        /// <summary>
        /// Notifies only on an actual change. The callback sets it to true after RelInfo is stored
        /// and a column chosen, so views can wait for it.
        /// </summary>
        public bool ItemIsReady
        {
            get { return _isReady; }
            set
            {
                if (_isReady != value)
                {
                    _isReady = value;
                    OnPropertyChanged("ItemIsReady");
                }
            }
        }

        private relCol m_SelectedRelCol;
        /// <summary>
        /// Always notifies, then sets the default execution unit to "Hours" for intraday columns
        /// and "Days" otherwise.
        /// </summary>
        public relCol SelectedRelCol
        {
            get { return m_SelectedRelCol; }
            set
            {
                m_SelectedRelCol = value;
                OnPropertyChanged("SelectedRelCol");

                if (value.IsIntraday == true)
                {
                    DefaultExecUnit4SelectedCol = "Hours";
                }
                else
                {
                    DefaultExecUnit4SelectedCol = "Days";
                }

            }
        }
        /// <summary>
        /// Stays at "Days" until a column is selected.
        /// </summary>
        private string _ExecUnit4SelectedCol = "Days";

        public string DefaultExecUnit4SelectedCol
        {
            get { return _ExecUnit4SelectedCol; }
            set
            {
                _ExecUnit4SelectedCol = value; OnPropertyChanged("DefaultExecUnit4SelectedCol");
            }
        }

        private ObservableCollection<string> m_Currencylist = new ObservableCollection<string>();
        /// <summary>
        /// Notifies only when Equals reports a different collection, so reassigning the same
        /// instance raises nothing; edits made in place notify through the collection's own events.
        /// </summary>
        public ObservableCollection<string> Currencylist
        {
            get { return m_Currencylist; }
            set
            {
                if (m_Currencylist != null)
                {
                    if (!m_Currencylist.Equals(value))
                    {
                        m_Currencylist = value;
                        OnPropertyChanged("Currencylist");
                    }
                }
                else
                {
                    m_Currencylist = value;
                    OnPropertyChanged("Currencylist");
                }
            }
        }


        private ObservableCollection<string> _timeUnitlist = new ObservableCollection<string>();
        /// <summary>
        /// Uses the same Equals rule as Currencylist; ChangeTimeUnitList edits the current instance
        /// rather than assigning a new one.
        /// </summary>
        public ObservableCollection<string> TimeUnitList
        {
            get { return _timeUnitlist; }
            set
            {
                if (_timeUnitlist != null)
                {
                    if (!_timeUnitlist.Equals(value))
                    {
                        _timeUnitlist = value;
                        OnPropertyChanged("TimeUnitList");
                    }
                }
                else
                {
                    _timeUnitlist = value;
                    OnPropertyChanged("TimeUnitList");
                }
            }
        }

        private bool showBaseUnit = true;

        /// <summary>
        /// Has no setter and the field is only initialised, so this returns true.
        /// </summary>
        public bool ShowBaseUnit
        {
            get { return showBaseUnit; }
        }

        private bool showCurrencyUnit = true;

        /// <summary>
        /// Likewise fixed at true.
        /// </summary>
        public bool ShowCurrencyUnit
        {
            get { return showCurrencyUnit; }
        }

        private ObservableCollection<string> m_BaseunitList = new ObservableCollection<string>();
        /// <summary>
        /// OnColumnChange and UpdateNumberInBaseUnitList edit this instance in place; the setter's
        /// Equals check follows the same rule as Currencylist.
        /// </summary>
        public ObservableCollection<string> BaseUnitList
        {
            get { return m_BaseunitList; }
            set
            {
                if (m_BaseunitList != null)
                {
                    if (!(m_BaseunitList.Equals(value)))
                    {
                        m_BaseunitList = value;
                        OnPropertyChanged("BaseUnitList");
                    }
                }
                else
                {
                    m_BaseunitList = value;
                    OnPropertyChanged("BaseUnitList");
                }
            }
        }

        /// <summary>
        /// Puts a typed number first in the base-unit choices and makes it the BaseUnit. For
        /// example, ["1000","kg","lb"] with "2000" becomes ["2000","kg","lb"], and ["kg","lb"]
        /// becomes ["2000","kg","lb"]. A list of zero or one item gets the value appended, e.g.
        /// ["kg"] becomes ["kg","2000"]. Setting BaseUnit does not trigger OnColumnChange, because
        /// the handler only reacts to ColumnName, so the list is announced explicitly.
        /// </summary>
        public void UpdateNumberInBaseUnitList(string value)
        {
            if (m_BaseunitList == null) { m_BaseunitList = new ObservableCollection<string>(); }
            // Need to clean up the old number from list, if any.
            
            if (m_BaseunitList.Count > 1)
            {
                string currentNumber = m_BaseunitList[0];
                if ( IsNumeric(currentNumber) ) 
                {
                    m_BaseunitList[0] = value;
                }
                else
                {
                    m_BaseunitList.Insert(0, value);
                }
            }
            else
            {
                m_BaseunitList.Add(value);
            }

            RelParams.BaseUnit = value;
            OnPropertyChanged("BaseUnitList");
        }

        private RelParams m_RelParams;
        /// <summary>
        /// When unset, the getter returns a new throwaway object, so writes through it are lost.
        /// The setter moves the handler from the old object to the new one, so edits to the
        /// replaced object no longer affect this instance. It then reruns OnColumnChange(false),
        /// which is skipped for a null value.
        /// </summary>
        public RelParams RelParams
        {
            get { return m_RelParams ?? new RelParams(); }
            set
            {
                if (m_RelParams != null)
                {
                    m_RelParams.PropertyChanged -= RelParamsPropertyChanged;
                }
                m_RelParams = value;
                if (m_RelParams != null)
                {
                    m_RelParams.PropertyChanged += RelParamsPropertyChanged;
                }
                OnPropertyChanged("RelParams");

                OnColumnChange(false);
            }
        }

        /// <summary>
        /// Resolved from the container on every access.
        /// </summary>
        public UserSettingsViewModel UserSettings
        {
            get { return m_UnityContainer.Resolve<UserSettingsViewModel>(); }
        }

        private RelationItem m_Lite;
        /// <summary>
        /// A lite item with the same FullPath as the current one is ignored. Any other value, null
        /// included, is stored, and a full relation is requested only when the value is non-null.
        /// </summary>
        public RelationItem RelInfoLite
        {
            get { return m_Lite; }
            set
            {
                if (m_Lite != null &&
                    value != null &&
                    m_Lite.FullPath == value.FullPath)
                {
                    //already have the same one - no need to do anything
                    return;
                }

                SetRelInfoLiteOnly(value);
                RequestRelInfoComplete();
            }
        }

        /// <summary>
        /// Stores the lite item without fetching the full relation and without raising a
        /// notification; RelInfo keeps its current value.
        /// </summary>
        public void SetRelInfoLiteOnly(RelationItem value)
        {
            m_Lite = value;
        }

        private void RequestRelInfoComplete()
        {
            // Requests without an extra callback, replacing any callback stored earlier.
            RequestRelInfoComplete(null);
        }

        public delegate void RelInfoCompleteDelegte(RelInfoComplete info);
        /// <summary>
        /// Asks the service for the full relation with description, columns and units, answering in
        /// RelInfoCompleteCallback. The extra callback is kept in a single field, so a later
        /// request replaces it. With no lite item nothing is requested and the callback is never
        /// called.
        /// </summary>
        public void RequestRelInfoComplete(RelInfoCompleteDelegte additionCallBack)
        {
            if (m_Lite != null)
            {
                RelInfoRequestData requestData = new RelInfoRequestData();
                requestData.ShowDescription = true;
                requestData.ShowColumns = true;
                requestData.ShowUOM = true;
                extraCallBack = additionCallBack;
                var service = m_UnityContainer.Resolve<IRelInfoService>();
                service.GetRelInfo(m_Lite.FullPath, requestData, RelInfoCompleteCallback);
            }
        }

        private RelInfoCompleteDelegte extraCallBack;
        /// <summary>
        /// Ignores a null result, leaving ItemIsReady unchanged. The RelInfo setter skips a
        /// relation with the same name and path, and in that case does not recompute the column.
        /// Then the column is chosen if needed, ItemIsReady is set, and the extra callback runs
        /// last.
        /// </summary>
        public void RelInfoCompleteCallback(relInfo info)
        {
            //asynch call back
            if (info != null)
            {
                RelInfo = info;

                // Chooses a column only when none has been resolved yet, for instance on the first
                // response.
                if (SelectedRelCol == null || m_RelParams == null || string.IsNullOrEmpty(m_RelParams.ColumnName))
                {
                    //first go.. let's try to set the best default on the user settings.
                    List<string> defaults = new List<string>(UserSettings.DefaultColumnList);
                    bool setDefault = false;
                    if (defaults.Count > 0)
                    {
                        // Keyed by exact cName; a later column with the same name replaces an
                        // earlier one.
                        var availableColumns = new Dictionary<string, relCol>();
                        foreach (var col in RelInfo.Columns)
                        {
                            availableColumns[col.cName] = col;
                        }
                        // The user-settings order sets priority. For example, defaults
                        // ["Close","Settle"] with columns Settle and High pick "Settle". Setting
                        // ColumnName fires the handler, which resets units to that column's
                        // defaults.
                        foreach (var defaultColToTry in defaults)
                        {
                            if (availableColumns.ContainsKey(defaultColToTry))
                            {
                                m_RelParams.ColumnName = defaultColToTry;
                                setDefault = true;
                                break;
                            }
                        }
                    
                    }
                    // Falls back to the first column, or to an empty name when the relation has no
                    // columns.
                    if (!setDefault || defaults.Count ==0)
                        m_RelParams.ColumnName = RelInfo.Columns.Count > 0 ? RelInfo.Columns[0].cName : string.Empty;
                }

                ItemIsReady = true;

                if (extraCallBack != null)
                {
                    extraCallBack(this);
                }
            }
        }

        private relInfo m_Heavy;


        /// <summary>
        /// A relation with the same name and path as the current one is ignored. Otherwise it
        /// notifies RelInfo and HasRelationHeavy and reruns OnColumnChange(false), so
        /// SelectedRelCol and the lists follow the new columns.
        /// </summary>
        public relInfo RelInfo
        {
            get { return m_Heavy; }
            set
            {
                if (m_Heavy != null &&
                    value != null &&
                    m_Heavy.name == value.name && m_Heavy.path == value.path)
                {
                    //already have the same one - no need to do anything
                    return;
                }

                m_Heavy = value;
                OnPropertyChanged("RelInfo");
                OnPropertyChanged("HasRelationHeavy");
                OnColumnChange(false);
            }
        }

        public bool HasRelationLite
        {
            get { return RelInfoLite != null; }
        }

        public bool HasRelationHeavy
        {
            get { return RelInfo != null; }
        }

        public bool IsFuture
        {
            // Short-circuits to false when RelInfo is unset.
            get { return HasRelationHeavy && RelInfo.type == RelType.FUTURES; }
        }


        private string m_Name;
        /// <summary>
        /// Prefers the lite item's Relation, then the full relation's name, then the stored m_Name.
        /// The setter writes only m_Name, so a set value shows only when both sources lack a name.
        /// </summary>
        public string Name
        {
            get
            {
                if (RelInfoLite != null &&
                    RelInfoLite.Relation != null)
                {
                    return RelInfoLite.Relation;
                }

                if (RelInfo != null && RelInfo.name != null)
                {
                    return RelInfo.name;
                }

                return m_Name;
            }
            set { m_Name = value; }
        }

        /// <summary>
        /// Same priority as Name, with an empty string as the last fallback.
        /// </summary>
        public string Desc
        {
            get
            {
                if (RelInfoLite != null &&
                    RelInfoLite.Description != null)
                {
                    return RelInfoLite.Description;
                }

                if (RelInfo != null && RelInfo.desc != null)
                {
                    return RelInfo.desc;
                }


                return string.Empty;
            }
        }

        /// <summary>
        /// Returns an empty string when RelInfo is unset. It finds the selected column ignoring
        /// case and builds a factor prefix "(currency) * (unit)". It then picks a query shape by
        /// three things: whether the column is a Mid-style pair, whether it is intraday, and the
        /// time unit. An unknown column throws ArgumentException, with the column name passed as
        /// its parameter-name argument.
        /// </summary>
        public string GetXMIMQuery(string execUnit, string startTimeEndTimeStr)
        {
            if (RelInfo == null) { return string.Empty; }

            var sb = new StringBuilder();
            bool gotUOM = false;
            bool foundSelectedCol = false;
            // Replaced below by the column's own casing, which is what the query text uses.
            string SelectedColName = m_RelParams.ColumnName;
            relCol col = null;
            foreach (var c in RelInfo.Columns)
            {
                if (c.cName.Equals(m_RelParams.ColumnName, StringComparison.CurrentCultureIgnoreCase))
                {
                    foundSelectedCol = true;
                    SelectedColName = c.cName;
                    col = c;

                    // Starts at "1", so a unit with no conversion leaves the factor neutral.
                    String unit = "1";
                    if (!string.IsNullOrEmpty(m_RelParams.BaseUnit))
                    {
                        // A numeric BaseUnit is used as the factor directly; otherwise it is
                        // looked up.
                        gotUOM = GetUnitUOM(m_RelParams.BaseUnit, c, ref unit);
                    }

                    // Falls back to the column's own base unit when the chosen one has no factor.
                    if (!gotUOM && !string.IsNullOrEmpty(c.baseUnit))
                    {
                        gotUOM = GetUnitUOM(c.baseUnit, c, ref unit);
                    }

                    //<unitConversion from="GJ (HHV)" to="MMBTU (GROSS)" factor="1.06099345587" />
                    //<unitConversion from="GJ (HHV)" to="MWH TH (GROSS)" factor="0.27803277021" />

                    gotUOM = false;
                    String currency = "1";

                    // The flag has just been reset, so the fallback below depends only on the
                    // currency lookup.
                    if (!string.IsNullOrEmpty(m_RelParams.Currency))
                    {
                        gotUOM = GetCurrencyUOM(m_RelParams.Currency, c, ref currency);
                    }

                    if (!gotUOM && !string.IsNullOrEmpty(c.baseCurrency))
                    {
                        gotUOM = GetCurrencyUOM(c.baseCurrency, c, ref currency);
                    }

                    // If the factor from conversion is less than 1, append " Daily" for it to be valid.
                    // eg: eg: 0.0609786074786 does not mean anything, where as 0.0609786074786 Daily Makes sense.
                    // Also avoid this if the conversion is following ACCESS formula, as in that case after your division, you'll get a value less than 1.
                    // Actually this should be also applied to unit conversions, but since they all have the UOM format, I'm leaving them for now.
                    currency = RelInfoService.AddDailyToCurrencyFactIfNeeded(currency, SelectedColName, execUnit);
                    // For example, currency factor "1" and unit factor "1000" give "(1) * (1000)",
                    // which becomes {0} in every template below.
                    sb.Append("(").Append(currency).Append(") ").Append(RelInfoComplete.Multiplier);
                    sb.Append(" (").Append(unit).Append(")");
                    // Only the first column matching without regard to case is used.
                    break;
                }
            }

            if (!foundSelectedCol)
            {
                throw new ArgumentException("Invalid column name", m_RelParams.ColumnName);
            }



            var queryText = new StringBuilder();

            // Empty for Default or when execUnit already ends in the same unit. For example, exec
            // "1 Days" with "Daily" gives "", so the plain shape reads "( (1) * (1) * ( Settle of
            // front N) )".
            string timeUnitString = GetTimeUnitString(execUnit, m_RelParams.TimeUnit);
            // Default pair, replaced below when the selected column is one of the Mid-style names.
            String lowCol = "Low";
            String highCol = "High";

            // True for Mid*, MidDiff* and MidDifferential*, ignoring case; these queries average
            // the high and low series as ((high part) + (low part)) / 2.
            if (GetMidStarFromLowHighColumnsIfAny(SelectedColName, ref lowCol, ref highCol))
            {
                // col is set here, because an unmatched name has already thrown. Intraday shapes
                // sample "1 Minute" data and place startTimeEndTimeStr inside the average; daily
                // shapes use "Daily" and leave it out.
                if (col.IsIntraday)
                {
                    if (m_RelParams.TimeUnit == "Avg Hourly")
                    {
                        queryText.Append(GetSubQueryStringForMidStar("1 Calendar Hour Average " + startTimeEndTimeStr + " of ", sb, lowCol, highCol, true));
                    }
                    else if (m_RelParams.TimeUnit == "Avg Daily")
                    {
                        queryText.Append(GetSubQueryStringForMidStar("1 Calendar Day Average " + startTimeEndTimeStr + " of ", sb, lowCol, highCol, true));
                    }
                    else if (m_RelParams.TimeUnit == "Avg Weekly")
                    {
                        queryText.Append(GetSubQueryStringForMidStar("1 Calendar Week Average " + startTimeEndTimeStr + " of ", sb, lowCol, highCol, true));
                    }
                    else if (m_RelParams.TimeUnit == "Avg Monthly" || m_RelParams.TimeUnit == "Avg Monthly EOM")
                    {
                        queryText.Append(GetSubQueryStringForMidStar("1 Calendar Month Average " + startTimeEndTimeStr + " of ", sb, lowCol, highCol, true));
                    }
                    else if (m_RelParams.TimeUnit == "Avg Quarterly")
                    {
                        queryText.Append(GetSubQueryStringForMidStar("1 Calendar Quarter Average " + startTimeEndTimeStr + " of ", sb, lowCol, highCol, true));
                    }
                    else if (m_RelParams.TimeUnit == "Avg Yearly")
                    {
                        queryText.Append(GetSubQueryStringForMidStar("1 Calendar Year Average " + startTimeEndTimeStr + " of ", sb, lowCol, highCol, true));
                    }
                    else if (m_RelParams.TimeUnit == "Avg Day Monthly")
                    {
                        // Averages minute data per day, then averages those days per calendar
                        // month, separately for high and low, then halves the sum.
                        queryText.Append("( (");
                        queryText.AppendFormat("(1 Calendar Month Average of(( {0} * 1 Day Average {3} of The 1 Minute {1} of front {2})) )",sb, highCol, Name, startTimeEndTimeStr);
                        queryText.Append("+");
                        queryText.AppendFormat("(1 Calendar Month Average of(( {0} * 1 Day Average {3} of The 1 Minute {1} of front {2})) )",sb, lowCol, Name, startTimeEndTimeStr);
                        queryText.Append(")/2 )");
                    }
                    else
                    {
                        // Other time units put timeUnitString in front of each column, e.g.
                        // "Hourly" with exec "1 Days" gives "(Hourly High of front N)".
                        queryText.AppendFormat("( ( ({0} * ({1} {2} of front {4}) ) +  ({0} * ({1} {3} of front {4}) ) )/2)", sb, timeUnitString,
                                                                                                                              highCol,
                                                                                                                              lowCol,
                                                                                                                              Name);
                    }
                }
                else
                {
                    // Daily columns have no Avg Hourly, Avg Daily or Avg Day Monthly branch; those
                    // units reach the final else with timeUnitString.
                    if (m_RelParams.TimeUnit == "Avg Weekly")
                    {
                        queryText.Append(GetSubQueryStringForMidStar("1 Calendar Week Average of", sb, lowCol, highCol, false));
                    }
                    else if (m_RelParams.TimeUnit == "Avg Monthly" || m_RelParams.TimeUnit == "Avg Monthly EOM")
                    {
                        queryText.Append(GetSubQueryStringForMidStar("1 Calendar Month Average of", sb, lowCol, highCol, false));
                    }
                    else if (m_RelParams.TimeUnit == "Avg Quarterly")
                    {
                        queryText.Append(GetSubQueryStringForMidStar("1 Calendar Quarter Average of", sb, lowCol, highCol, false));
                    }
                    else if (m_RelParams.TimeUnit == "Avg Yearly")
                    {
                        queryText.Append(GetSubQueryStringForMidStar("1 Calendar Year Average of", sb, lowCol, highCol, false));
                    }
                    else
                    {
                        queryText.AppendFormat("( ( ({0} * ({1} {2} of front {4}) ) +  ({0} * ({1} {3} of front {4}) ) )/2)", sb, timeUnitString,
                                                                                                                              highCol,
                                                                                                                              lowCol,
                                                                                                                              Name);
                    }
                }
            }
            else
            {
                // A single, non-Mid column is read directly, scaled by the factor prefix.
                if (col.IsIntraday)
                {
                    if (m_RelParams.TimeUnit == "Avg Hourly")
                    {
                        queryText.AppendFormat("(1 Calendar Hour Average {3} of(( {0} * The 1 Minute {1} of front {2})) )", sb, SelectedColName, Name, startTimeEndTimeStr);                        
                    }
                    else if (m_RelParams.TimeUnit == "Avg Daily")
                    {
                        queryText.AppendFormat("(1 Calendar Day Average {3} of(( {0} * The 1 Minute {1} of front {2})) )", sb, SelectedColName, Name, startTimeEndTimeStr);
                    }
                    else if (m_RelParams.TimeUnit == "Avg Weekly")
                    {
                        queryText.AppendFormat("(1 Calendar Week Average {3} of(( {0} * The 1 Minute {1} of front {2})) )", sb, SelectedColName, Name, startTimeEndTimeStr);
                    }
                    else if (m_RelParams.TimeUnit == "Avg Monthly" || m_RelParams.TimeUnit == "Avg Monthly EOM")
                    {
                        queryText.AppendFormat("(1 Calendar Month Average {3} of(( {0} * The 1 Minute {1} of front {2})) )", sb, SelectedColName, Name, startTimeEndTimeStr);
                    }
                    else if (m_RelParams.TimeUnit == "Avg Quarterly")
                    {
                        queryText.AppendFormat("(1 Calendar Quarter Average {3} of(( {0} * The 1 Minute {1} of front {2})) )", sb, SelectedColName, Name, startTimeEndTimeStr);
                    }
                    else if (m_RelParams.TimeUnit == "Avg Yearly")
                    {
                        queryText.AppendFormat("(1 Calendar Year Average {3} of(( {0} * The 1 Minute {1} of front {2})) )", sb, SelectedColName, Name, startTimeEndTimeStr);
                    }
                    else if (m_RelParams.TimeUnit == "Avg Day Monthly")
                    {
                        // Daily averages of minute data, then averaged per calendar month.
                        queryText.AppendFormat("(1 Calendar Month Average of(( {0} * 1 Day Average {3} of The 1 Minute {1} of front {2})) )", sb, SelectedColName, Name, startTimeEndTimeStr);
                    }
                    else
                    {
                        // Produces "( prefix * (unit column of front N) )", where unit may be
                        // empty.
                        queryText.AppendFormat("( {0} * ({1} {2} of front {3}) )", sb, timeUnitString, SelectedColName, Name);
                    }
                }
                else
                {
                    // Daily columns read "The Daily" series and ignore startTimeEndTimeStr.
                    if (m_RelParams.TimeUnit == "Avg Weekly")
                    {
                        queryText.AppendFormat("(1 Calendar Week Average of(( {0} * The Daily {1} of front {2})) )", sb, SelectedColName, Name);
                    }
                    else if (m_RelParams.TimeUnit == "Avg Monthly" || m_RelParams.TimeUnit == "Avg Monthly EOM")
                    {
                        queryText.AppendFormat("(1 Calendar Month Average of(( {0} * The Daily {1} of front {2})) )", sb, SelectedColName, Name);
                    }
                    else if (m_RelParams.TimeUnit == "Avg Quarterly")
                    {
                        queryText.AppendFormat("(1 Calendar Quarter Average of(( {0} * The Daily {1} of front {2})) )", sb, SelectedColName, Name);
                    }
                    else if (m_RelParams.TimeUnit == "Avg Yearly")
                    {
                        queryText.AppendFormat("(1 Calendar Year Average of(( {0} * The Daily {1} of front {2})) )", sb, SelectedColName, Name);
                    }
                    else if (m_RelParams.TimeUnit == "Avg Day Monthly")
                    {
                        queryText.AppendFormat("(1 Calendar Month Average of(( {0} * 1 Day Average of The 1 Minute {1} of front {2})) )", sb, SelectedColName, Name);
                    }
                    else
                    {
                        queryText.AppendFormat("( {0} * ({1} {2} of front {3}) )", sb, timeUnitString, SelectedColName, Name);
                    }
                }
            }
            // Escapes the XML special characters &, <, >, " and ' so the text can sit inside XML.
            return SecurityElement.Escape(queryText.ToString());
        }

        /// <summary>
        /// Maps a Mid-style name, ignoring case, to the capitalised low and high column names used
        /// in query text. It returns false and leaves both refs untouched for any other name.
        /// </summary>
        public static bool GetMidStarFromLowHighColumnsIfAny(string col, ref String lowCol, ref String highCol)
        {
            if (col.Equals("Mid*", StringComparison.CurrentCultureIgnoreCase))
            {
                lowCol = "Low";
                highCol = "High";
                return true;
            }
            else if (col.Equals("MidDiff*", StringComparison.CurrentCultureIgnoreCase))
            {
                lowCol = "DiffLow";
                highCol = "DiffHigh";
                return true;
            }
            else if (col.Equals("MidDifferential*", StringComparison.CurrentCultureIgnoreCase))
            {
                lowCol = "DifferentialLow";
                highCol = "DifferentialHigh";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a synthetic Bar column when open, high, low and close exist, and each Mid column
        /// whose low and high pair exists. It then sorts all columns by name so the added ones land
        /// in order. The old collection is cleared before a new sorted collection replaces it.
        /// </summary>
        public static void SetupMidStarAndSort(relInfo relInfo)
        {
            GetBarFromOLHCColumnsIfAny(relInfo, "open", "high", "low", "close", "Bar");
            GetMidStarFromLowHighColumnsIfAny(relInfo, "low", "high", "Mid*");
            GetMidStarFromLowHighColumnsIfAny(relInfo, "difflow", "diffhigh", "MidDiff*");
            GetMidStarFromLowHighColumnsIfAny(relInfo, "differentiallow", "differentialhigh", "MidDifferential*");

            var list = new List<relCol>(relInfo.Columns);
            list.Sort(CompareRelColByName);
            relInfo.Columns.Clear();
            relInfo.Columns = new ObservableCollection<relCol>(list);
        }

        /// <summary>
        /// Scans once, ignoring case; the scan ends early only when all five names, Bar included,
        /// are seen. The new column is made by serialising the low column and deserialising it,
        /// then renamed to barCol with an empty description.
        /// </summary>
        private static void GetBarFromOLHCColumnsIfAny(relInfo relInfo, String colOpen, String colHigh, String colLow, String colClose, String barCol)
        {
            bool gotOpen = false, gotLow = false, gotHigh = false, gotClose = false, gotBar = false;
            relCol lowCol = null;

            foreach (var col in relInfo.Columns)
            {
                if (!gotOpen && col.cName.Equals(colOpen, StringComparison.CurrentCultureIgnoreCase))
                {
                    gotOpen = true;
                }

                if (!gotLow && col.cName.Equals(colLow, StringComparison.CurrentCultureIgnoreCase))
                {
                    lowCol = col;
                    gotLow = true;
                }

                if (!gotHigh && col.cName.Equals(colHigh, StringComparison.CurrentCultureIgnoreCase))
                {
                    gotHigh = true;
                }

                if (!gotClose && col.cName.Equals(colClose, StringComparison.CurrentCultureIgnoreCase))
                {
                    gotClose = true;
                }

                if (!gotBar && col.cName.Equals(barCol, StringComparison.CurrentCultureIgnoreCase))
                {
                    gotBar = true;
                }

                if (gotOpen && gotLow && gotHigh && gotClose && gotBar)
                {
                    break;
                }
            }

            if (gotOpen && gotLow && gotHigh && gotClose )
            {
                relCol mid = null;
                relCol.Deserialize(lowCol.Serialize(), out mid);
                if (mid != null)
                {
                    mid.cName = barCol;
                    mid.cDesc = string.Empty;
                }

                relInfo.Columns.Add(mid);
            }
        }
        /// <summary>
        /// Same scan-and-copy pattern as the Bar helper: when both low and high are present, a copy
        /// of the low column is added under midCol.
        /// </summary>
        public static void GetMidStarFromLowHighColumnsIfAny(relInfo relInfo, String colLow, String colHigh, string midCol)
        {

            bool gotHigh = false;
            bool gotLow = false;
            bool gotMid = false;
            relCol lowCol = null;

            foreach (var col in relInfo.Columns)
            {
                if (!gotHigh && col.cName.Equals(colHigh, StringComparison.CurrentCultureIgnoreCase))
                {
                    gotHigh = true;
                }

                if (!gotLow && col.cName.Equals(colLow, StringComparison.CurrentCultureIgnoreCase))
                {
                    lowCol = col;
                    gotLow = true;
                }

                if (!gotMid && col.cName.Equals(midCol, StringComparison.CurrentCultureIgnoreCase))
                {
                    gotMid = true;
                }

                if (gotLow && gotHigh && gotMid)
                {
                    break;
                }
            }

            if (gotHigh && gotLow)
            {
                relCol mid = null;
                relCol.Deserialize(lowCol.Serialize(), out mid);
                if (mid != null)
                {
                    mid.cName = midCol;
                    mid.cDesc = string.Empty;
                }

                relInfo.Columns.Add(mid);
            }
        }

        /// <summary>
        /// Nulls sort first and two nulls are equal. Otherwise names are compared with
        /// string.CompareTo, which uses the current culture.
        /// </summary>
        public static int CompareRelColByName(relCol a, relCol b)
        {
            if (a == null)
            {
                if (b == null)
                {
                    return 0;
                }

                return -1;
            }

            if (b == null)
            {
                return 1;
            }

            return a.cName.CompareTo(b.cName);
        }

        /// <summary>
        /// True for low, differentiallow and difflow in any case, and false for null or empty.
        /// </summary>
        public static bool IsLowCol(string col)
        {
            if (string.IsNullOrEmpty(col))
            {
                return false;
            }

            if (col.Equals("low", StringComparison.CurrentCultureIgnoreCase) ||
                col.Equals("differentiallow", StringComparison.CurrentCultureIgnoreCase) ||
                col.Equals("difflow", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// Lower-case counterpart of GetMidStarFromLowHighColumnsIfAny, matching the names
        /// SetupMidStarAndSort searches for. Null, empty or unknown names return false and leave
        /// the refs untouched.
        /// </summary>
        public static bool GetLowHighColsFromMid(string colMid, ref String colLow, ref String colHigh)
        {
            if (string.IsNullOrEmpty(colMid))
            {
                return false;
            }

            if (colMid.Equals("Mid*", StringComparison.CurrentCultureIgnoreCase))
            {
                colLow = "low";
                colHigh = "high";
                return true;
            }
            else if (colMid.Equals("MidDiff*", StringComparison.CurrentCultureIgnoreCase))
            {
                colLow = "difflow";
                colHigh = "diffhigh";
                return true;
            }
            else if (colMid.Equals("MidDifferential*", StringComparison.CurrentCultureIgnoreCase))
            {
                colLow = "differentiallow";
                colHigh = "differentialhigh";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds "( ((T (( P * The R high of front N)) )+(T (( P * The R low of front N)) ))/2 )",
        /// where T is timeUnit, P the factor prefix and N the Name. R is "1 Minute" for intraday
        /// and "Daily" otherwise.
        /// </summary>
        private StringBuilder GetSubQueryStringForMidStar(String timeUnit, StringBuilder uomCurrency, String collow, String colhigh, Boolean Intraday)
        {
            String res = "Daily";
            if (Intraday == true)
            {
                res = "1 Minute";
            }

            var midStarSb = new StringBuilder();
            midStarSb.Append("( (");
            midStarSb.AppendFormat("({0} (( {1} * The {2} {3} of front {4})) )", timeUnit, uomCurrency, res, colhigh, Name);
            midStarSb.Append("+");
            midStarSb.AppendFormat("({0} (( {1} * The {2} {3} of front {4})) )", timeUnit, uomCurrency, res, collow, Name);
            midStarSb.Append(")/2 )");
            return midStarSb;
        }
        
        /// <summary>
        /// Returns timeUnit unchanged unless it is Default or execUnit already ends in the same
        /// unit, comparing lower-cased text. For example, ("1 Hours","Hourly") gives "" and ("1
        /// Days","Hourly") gives "Hourly". For seconds, dropping the last letter also matches a
        /// singular "1 second". Unknown units come back as given, and neither argument may be null.
        /// </summary>
        public static string GetTimeUnitString(string execUnit, string timeUnit)
        {
            var sExecUnit = execUnit.Trim().ToLower();
            var sTimeUnit = timeUnit.ToLower();
            string ret = timeUnit;

            switch (sTimeUnit)
            {
                case "default":
                    ret = string.Empty;
                    break;
                case "seconds":
                case "milliseconds":
                    if (sExecUnit.EndsWith(sTimeUnit) ||
                        sExecUnit.EndsWith(sTimeUnit.Substring(0, sTimeUnit.Length - 1)))
                    {
                        ret = string.Empty;
                    }
                    break;
                case "minutely":
                    if (sExecUnit.EndsWith("minutes") || sExecUnit.EndsWith("minute"))
                    {
                        ret = string.Empty;
                    }
                    break;
                case "hourly":
                    if (sExecUnit.EndsWith("hours") || sExecUnit.EndsWith("hour"))
                    {
                        ret = string.Empty; ;
                    }
                    break;
                case "daily":
                    if (sExecUnit.EndsWith("days") || sExecUnit.EndsWith("day"))
                    {
                        ret = string.Empty;
                    }
                    break;
                case "weekly":
                    if (sExecUnit.EndsWith("weeks") || sExecUnit.EndsWith("week"))
                    {
                        return string.Empty;
                    }
                    break;
                case "monthly":
                    if (sExecUnit.EndsWith("months") || sExecUnit.EndsWith("month"))
                    {
                        ret = string.Empty;
                    }
                    break;
                case "quarterly":
                    if (sExecUnit.EndsWith("quarters") || sExecUnit.EndsWith("quarter"))
                    {
                        return string.Empty;
                    }
                    break;
                case "yearly":
                    if (sExecUnit.EndsWith("years") || sExecUnit.EndsWith("year"))
                    {
                        ret = string.Empty;
                    }
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Joins the trimmed name and column with an underscore, e.g. "N_Settle".
        /// </summary>
        public string ToShortString()
        {
            return string.Format("{0}_{1}", Name.Trim(), m_RelParams.ColumnName.Trim());
        }

        /// <summary>
        /// A numeric unit is its own factor. Otherwise it looks in the column's FactorDict, then in
        /// the first relation unit conversion whose from matches the column's base unit ignoring
        /// case. On failure it returns false and leaves convertedvalue unchanged, so the caller's
        /// "1" stays.
        /// </summary>
        private bool GetUnitUOM(String unit, relCol col, ref String convertedvalue)
        {
            if (IsNumeric(unit))
            {
                convertedvalue = unit;
                return true;
            }

            bool gotUnit = false;

            if (col.Conversion.FactorDict.ContainsKey(unit))
            {
                convertedvalue = col.Conversion.FactorDict[unit];
                gotUnit = true;
            }


            if (!gotUnit)
            {
                foreach (var uc in RelInfo.unitConversions)
                {
                    if (string.Compare(uc.from, col.baseUnit, true) == 0)
                    {
                        if (uc.FactorDict.ContainsKey(unit))
                        {
                            convertedvalue = uc.FactorDict[unit];
                            gotUnit = true;
                            break;
                        }
                        else if (IsNumeric(unit))
                        {
                            uc.FactorDict[unit] = unit;
                            convertedvalue = unit;
                            gotUnit = true;
                            break;
                        }

                    }
                }
            }


            return gotUnit;
        }

        /// <summary>
        /// Same lookup order as GetUnitUOM, but with no numeric shortcut, using the currency
        /// conversions keyed by the column's base currency.
        /// </summary>
        private bool GetCurrencyUOM(String currency, relCol col, ref String convertedvalue)
        {
            bool gotUnit = false;

            if (col.Conversion.FactorDict.ContainsKey(currency))
            {
                convertedvalue = col.Conversion.FactorDict[currency];
                gotUnit = true;
            }

            if (!gotUnit)
            {
                foreach (var uc in RelInfo.currencyConversions)
                {
                    if (string.Compare(uc.from, col.baseCurrency, true) == 0)
                    {
                        if (uc.FactorDict.ContainsKey(currency))
                        {
                            convertedvalue = uc.FactorDict[currency];
                            gotUnit = true;
                            break;
                        }
                    }
                }
            }

            return gotUnit;
        }
    }
}
