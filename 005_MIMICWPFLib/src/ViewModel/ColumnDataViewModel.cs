/*
 * Shows one relation's column details and a short dated value preview, one tab at a time. A tree
 * selection arrives through SetRelationInfo and waits on a 500 ms DispatcherTimer. Once the
 * selection has held steady, a RelInfoComplete is requested, and if its callback matches the
 * latest selection it becomes RelationInfo. Setting RelationInfo either initialises at once or
 * waits for the model's PropertyChanged, then selects the model's SelectedRelCol, whose setter
 * fetches preview data through IRelInfoService. Bar and mid/star previews are built from several
 * fetched columns, and each finished preview is sorted newest first on the UI dispatcher.
 * Switching tabs caches the shown RelationInfo per header and restores the one for the new header.
 */
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.Services;
using Microsoft.Practices.Composite.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Forms;
using Utilities;

namespace MIMICWPFLib.ViewModel
{
    public class ColumnDataViewModel : MIMICViewModel
    {
         private readonly IUnityContainer unityContainer;
         private IEventAggregator eventAggregator;
        
         /// <summary>
         /// The relation currently displayed; null when nothing is selected or the tab had no
         /// cached entry, and most getters then fall back to N/A or empty.
         /// </summary>
         private RelInfoComplete relationInfo;
         private bool showColumnData = false;
         private ObservableCollection<ColumnData> previewData;

         /// <summary>
         /// Written directly by InitFromRelInfo so the same-name check in the SelectedColumn setter
         /// can be bypassed.
         /// </summary>
         relCol selectedItem;
         /// <summary>
         /// Partial results for composite previews: bar uses all four, mid/star only high and low,
         /// and each is replaced by the fetched collection when its callback arrives.
         /// </summary>
         private ObservableCollection<ColumnData> openColPreviewData;
         private ObservableCollection<ColumnData> highColPreviewData;
         private ObservableCollection<ColumnData> lowColPreviewData;
         private ObservableCollection<ColumnData> closeColPreviewData;
         /// <summary>
         /// Holds the RelationInfo of each tab header that was left, so UpdateData can restore it
         /// when that tab is shown again.
         /// </summary>
         readonly Dictionary<string, RelInfoComplete> _tabHeadersDictionary = new Dictionary<string, RelInfoComplete>();
         /// <summary>
         /// Count the callbacks received for the current bar request (target 4) or mid/star request
         /// (target 2); each is reset just before its requests go out.
         /// </summary>
         private int barPreviewDataCounter = 0, midstarPreviewDataCounter = 0 ;
         readonly DispatcherTimer _dispatcherTimer;
         /// <summary>
         /// Debounce pair: _currSelectedItem is the latest requested item and _prevSelectedItem is
         /// what it was at the last tick; a request is made only when they match at a tick.
         /// </summary>
         private RelationItem _prevSelectedItem;
         private RelationItem _currSelectedItem;
         private string _currentHeader;
         /// <summary>
         /// Written as a side effect of reading DateRange, not by any setter.
         /// </summary>
         private string _frequency = "N/A";
         /// <summary>
         /// The most recent RelInfoComplete built by the timer tick; UpdateData hands it a null
         /// callback before switching tabs.
         /// </summary>
         private RelInfoComplete _relInfoComplete;

         public ColumnDataViewModel(IUnityContainer unityContainer)
            : base()
        {
            this.unityContainer = unityContainer;
            this.eventAggregator = this.unityContainer.Resolve<IEventAggregator>();
            // An empty header finds no cache entry, so the view starts cleared; the timer is
            // created stopped and only SetRelationInfo starts it.
            this.Init(string.Empty);
            
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += DispatcherTimerTick;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
        }

        public IEventAggregator EventAggregator
        {
            get { return this.eventAggregator; }
        }

        /// <summary>
        /// Drops every cached tab entry and clears the current display, so no later UpdateData can
        /// restore an earlier tab.
        /// </summary>
        public void ResetTabHeadersDictionary()
        {
            _tabHeadersDictionary.Clear();
            ClearData();
        }
        /// <summary>
        /// Only the high and low collections are replaced here; open and close keep whatever the
        /// last bar preview left until SelectedColumn empties them.
        /// </summary>
        private void ClearData()
        {
            this.RelationInfo = null;
            this.ShowColumnData = false;
            this.highColPreviewData = new ObservableCollection<ColumnData>();
            this.lowColPreviewData = new ObservableCollection<ColumnData>();
        }
        /// <summary>
        /// Remembers the header (DispatcherTimerTick checks it) and restores that tab's cached
        /// relation, or clears the display when none is cached.
        /// </summary>
        private void Init(string header)
        {
            _currentHeader = header;
            if (this._tabHeadersDictionary.ContainsKey(header))
            {
                this.RelationInfo = this._tabHeadersDictionary[header];
                this.ShowColumnData = true;                
            }
            else
            {
                this.ClearData();
            }
        }
        /// <summary>
        /// Example: leaving tab A with a relation shown and entering tab B stores A's relation
        /// under A, then restores B's if cached or clears otherwise. The Remove is needed because
        /// Dictionary.Add throws on an existing key; if relationInfo is null, A's old entry is
        /// removed and not replaced.
        /// </summary>
        public void UpdateData(string previousHeader, string currentHeader)
        {
            if (this._relInfoComplete != null)
            {
                this._relInfoComplete.RequestRelInfoComplete(null);
            }
            if (this._tabHeadersDictionary.ContainsKey(previousHeader))
            {
                this._tabHeadersDictionary.Remove(previousHeader);
            }
            if (this.relationInfo != null)
            {
                this._tabHeadersDictionary.Add(previousHeader, this.relationInfo);
            }
            this.Init(currentHeader);
            this.OnPropertyChanged("DoesDataExistWOError");
            this.OnPropertyChanged("ErrorMsg");
        }

        /// <summary>
        /// Setting a column notifies every property derived from it and starts the fetch that fits
        /// its kind; results come back later through one of the three preview callbacks.
        /// </summary>
        public relCol SelectedColumn
        {
            get { return this.selectedItem; }
            set
            {
                // Columns with the same cName count as equal, so reselecting one raises nothing
                // and fetches nothing; a null value or a null current column always passes.
                if (this.selectedItem != null && value != null && this.selectedItem.cName == value.cName)
                    return;                

                this.selectedItem = value;
                this.OnPropertyChanged("SelectedColumn");
                this.OnPropertyChanged("ContractSize");
                this.OnPropertyChanged("DateRange");
                this.OnPropertyChanged("ExpirationDate");
                this.OnPropertyChanged("Frequency");
                this.OnPropertyChanged("CurrencyUOM");

                if (this.selectedItem != null)
                {
                    // Requires relationInfo to be non-null whenever a non-null column is set. The
                    // path is Name unless lite info exists, matching the choice the callbacks
                    // compare their symbol against.
                    string path = this.relationInfo.Name;
                    if (this.relationInfo.HasRelationLite)
                    {
                        path = this.relationInfo.RelInfoLite.FullPath;
                    }

                    string lowCol = string.Empty;
                    string highCol = string.Empty;

                    bool isbarCol = false, isMidOrStarCol = false;                    
                    // The name is compared case-insensitively, so "Bar" or "BAR" take the
                    // four-column path; each collection is created if missing and emptied before
                    // the requests go out.
                    if (SelectedColumnName.ToLowerInvariant().Equals("bar"))
                    {
                        isbarCol = true;
                        if (this.openColPreviewData == null)
                        {
                            this.openColPreviewData = new ObservableCollection<ColumnData>();
                        }
                        this.openColPreviewData.Clear();

                        if (this.highColPreviewData == null)
                        {
                            this.highColPreviewData = new ObservableCollection<ColumnData>();
                        }
                        this.highColPreviewData.Clear();

                        if (this.lowColPreviewData == null)
                        {
                            this.lowColPreviewData = new ObservableCollection<ColumnData>();
                        }
                        this.lowColPreviewData.Clear();

                        if (this.closeColPreviewData == null)
                        {
                            this.closeColPreviewData = new ObservableCollection<ColumnData>();
                        }
                        this.closeColPreviewData.Clear();
                        
                        // Reset before any request is issued, so the four callbacks for this
                        // selection count from zero and the combined preview is built on the
                        // fourth.
                        barPreviewDataCounter = 0;
                        this.unityContainer.Resolve<IRelInfoService>().GetDataPreview(path, "open", this.BarDataPreviewComplete);
                        this.unityContainer.Resolve<IRelInfoService>().GetDataPreview(path, "high", this.BarDataPreviewComplete);
                        this.unityContainer.Resolve<IRelInfoService>().GetDataPreview(path, "low", this.BarDataPreviewComplete);
                        this.unityContainer.Resolve<IRelInfoService>().GetDataPreview(path, "close", this.BarDataPreviewComplete);
                    }
                    else if (RelInfoComplete.GetLowHighColsFromMid(SelectedColumnName, ref lowCol, ref highCol))
                    {
                        // GetLowHighColsFromMid reports whether the name is a mid or star column
                        // and fills lowCol and highCol by ref; the preview is then built from
                        // those two columns.
                        isMidOrStarCol = true;
                        if (this.highColPreviewData == null)
                        {
                            this.highColPreviewData = new ObservableCollection<ColumnData>();
                        }
                        this.highColPreviewData.Clear();

                        if (this.lowColPreviewData == null)
                        {
                            this.lowColPreviewData = new ObservableCollection<ColumnData>();
                        }
                        this.lowColPreviewData.Clear();

                        // Reset before both requests, so the mid/star preview is built when the
                        // second callback arrives.
                        midstarPreviewDataCounter = 0;
                        this.unityContainer.Resolve<IRelInfoService>().GetDataPreview(path, highCol, this.MidStarDataPreviewComplete);
                        this.unityContainer.Resolve<IRelInfoService>().GetDataPreview(path, lowCol, this.MidStarDataPreviewComplete);
                    }
                    else if (!isbarCol && !isMidOrStarCol)
                    {
                        // Any other column is previewed straight from its own fetched data.
                        this.unityContainer.Resolve<IRelInfoService>().GetDataPreview(path, SelectedColumnName, this.DataPreviewFetchComplete);
                    }
                }
            }
        }

        private System.Windows.Threading.Dispatcher UIThread
        {
            // Resolved from the container on every access rather than stored.
            get { return this.unityContainer.Resolve<System.Windows.Threading.Dispatcher>(); }
        }

        public string SelectedColumnName
        {
            get
            {
                if (SelectedColumn == null)
                {
                    return string.Empty;
                }
                return SelectedColumn.cName;
            }
        }
        /// <summary>
        /// Clears the preview and the selected column field directly, so the later SelectedColumn
        /// assignment is not skipped by the same-name check when the new relation has a column of
        /// the same name. With no relation it hides the panel; with only lite data it stops here
        /// and waits for the model's next PropertyChanged.
        /// </summary>
        private void InitFromRelInfo()
        {
            this.PreviewData = new ObservableCollection<ColumnData>();

            this.selectedItem = null;

            if(relationInfo == null)
            {
                this.ShowColumnData = false;
                return; 
            }

            if (!this.relationInfo.HasRelationHeavy)
                return;

            this.OnPropertyChanged("ErrorMsg");
            this.OnPropertyChanged("DoesDataExistWOError");
               
            // Goes through the setter, which notifies the bound properties and fetches the preview
            // for the model's selected column.
            this.SelectedColumn = this.relationInfo.SelectedRelCol;
        }
        
        public ObservableCollection<ColumnData> PreviewData
        {
            get { return this.previewData; }
            // Also notifies DoesDataPreviewExist, although that getter reads the relation's own
            // DataPreview rather than this collection.
            set
            {
                this.previewData = value;
                this.OnPropertyChanged("PreviewData");
                this.OnPropertyChanged("DoesDataPreviewExist");
            }
        }

        public bool ShowColumnData
        {
            get { return this.showColumnData; }
            set
            {
                this.showColumnData = value;
                this.OnPropertyChanged("ShowColumnData");
            }
        }

        /// <summary>
        /// True only when heavy data is loaded and its ErrorMsg is null or empty.
        /// </summary>
        public bool DoesDataExistWOError
        {
            get
            {
                if (this.relationInfo != null && this.relationInfo.HasRelationHeavy && string.IsNullOrEmpty(this.relationInfo.RelInfo.ErrorMsg))
                    return true;

                return false;
            }
        }

        public string ErrorMsg
        {
            get 
            {
                if (this.relationInfo != null && this.relationInfo.HasRelationHeavy)
                    return relationInfo.RelInfo.ErrorMsg;

                return string.Empty;
            }
        }

        public bool DoesDataPreviewExist
        {
            // Reads the relation's DataPreview dates and assumes DataPreview is non-null whenever
            // RelInfo is.
            get { return relationInfo != null && relationInfo.RelInfo != null && relationInfo.RelInfo.DataPreview.dates.Count > 0; }
        }

        /// <summary>
        /// Null until RelInfo is loaded; ExpirationDate and NumberOfColumnStr use this as their
        /// readiness test.
        /// </summary>
        public ObservableCollection<relCol> Columns
        {
            get 
            {
                if (relationInfo == null)
                    return null;

                if (relationInfo.RelInfo != null)
                    return relationInfo.RelInfo.Columns;

                return null;
            }
        }

        /// <summary>
        /// An item equal to the shown relation is ignored and null clears at once; any other item
        /// is only recorded, and the timer tick decides whether it is requested. While the timer
        /// runs, later calls change only _currSelectedItem.
        /// </summary>
        public void SetRelationInfo(RelationItem relationItem)
        {
            if (RelationInfo != null && TreeViewModelBase.SameRelation(relationItem, RelationInfo.RelInfoLite))
                return;

            if(relationItem == null)
            {
                this.RelationInfo = null;
                return;
            }
            _currSelectedItem = relationItem;
            if (!_dispatcherTimer.IsEnabled)
            {
                _prevSelectedItem = _currSelectedItem;
                _dispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Example: items A, B and C are picked within one interval. The first call sets prev to A
        /// and starts the timer, and later calls set curr to C. The tick sees A differs from C,
        /// sets prev to C and restarts; if nothing changes, the next tick finds C equal to C and
        /// requests C. So a request goes out only after a selection has held for a full interval.
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            if (_currentHeader == AddinConstants.SHORTCUT_TAB_HEADER)
            {
                //No need to do anything for shortcut tab.
                _dispatcherTimer.Stop();
                return;
            }

            if (_currSelectedItem != null && TreeViewModelBase.SameRelation(_prevSelectedItem, _currSelectedItem))
            {
                // A new RelInfoComplete is built for each request and kept for UpdateData; with
                // Ctrl or Shift held it gets only lite info and no complete request, and the timer
                // still stops.
                this._relInfoComplete = new RelInfoComplete(unityContainer);
                _relInfoComplete.SetRelInfoLiteOnly(_currSelectedItem);

                if (!Helper.IsCtrlOrShiftPressed)
                {
                    _relInfoComplete.RequestRelInfoComplete(RequestCompleteRelInfoCallBack);
                }
                _prevSelectedItem = _currSelectedItem;
                _dispatcherTimer.Stop();
                return;
            }
            if(_currSelectedItem != null)
            {
                // The selection moved during the interval, so it is recorded and the timer is
                // restarted to count a fresh interval from now.
                _prevSelectedItem = _currSelectedItem;
                _dispatcherTimer.Stop();
                _dispatcherTimer.Start(); 
            }              
        }

        /// <summary>
        /// Builds a RelationItem from the relInfo's name, desc and path, and joins the same
        /// debounce path as a tree selection.
        /// </summary>
        public void SetRelationInfo(relInfo relationItem)
        {
            if (RelationInfo != null && TreeViewModelBase.SameRelation(relationItem, RelationInfo.RelInfo))
                return;

            if (relationItem == null)
            {
                this.RelationInfo = null;
                return;
            }
            RelationItem modelItem = new RelationItem(relationItem.name, relationItem.desc, relationItem.path);
            SetRelationInfo(modelItem);
        }

        /// <summary>
        /// Drops answers for any relation other than the latest selection, so a slow response
        /// cannot overwrite a newer choice; ShowColumnData is set before RelationInfo.
        /// </summary>
        private void RequestCompleteRelInfoCallBack(RelInfoComplete completeInfo)
        {
            if (TreeViewModelBase.SameRelation(completeInfo.RelInfoLite, _currSelectedItem))
            {
                this.ShowColumnData = true;
                this.RelationInfo = completeInfo;
            }
        }
        /// <summary>
        /// At most one model is subscribed, because the old one is unhooked first. A model that
        /// already has heavy data is initialised at once by calling the handler with null
        /// arguments, which takes its rebuild branch, and it is not subscribed. A lite-only model
        /// is subscribed and initialised when it raises PropertyChanged.
        /// </summary>
        public RelInfoComplete RelationInfo
        {
            get { return this.relationInfo; }
            set
            {
                if (this.relationInfo != null)
                {
                    ((ModelBase)this.relationInfo).PropertyChanged -= new PropertyChangedEventHandler(relationInfo_PropertyChanged);
                }
                this.relationInfo = value;
                if (this.relationInfo != null)
                {
                    if (this.relationInfo.HasRelationHeavy)
                    {
                        this.relationInfo_PropertyChanged(null, null);
                    }
                    else
                    {
                        ((ModelBase)this.relationInfo).PropertyChanged += new PropertyChangedEventHandler(relationInfo_PropertyChanged);
                    }
                }

                this.OnPropertyChanged("DoesDataExistWOError");
                this.OnPropertyChanged("ErrorMsg");
                this.OnPropertyChanged("NumberOfColumnStr");

                this.OnPropertyChanged("ContractSize");
                this.OnPropertyChanged("DateRange");
                this.OnPropertyChanged("ExpirationDate");
                this.OnPropertyChanged("Frequency");
                this.OnPropertyChanged("CurrencyUOM");
            }
        }

        public string ContractSize
        {
            get
            {
                if (this.RelationInfo != null && this.RelationInfo.RelInfo != null)
                {
                    return this.RelationInfo.RelInfo.ContractUnits.ToString();
                }
                return "N/A";
            }
        }

        /// <summary>
        /// Takes the first non-default pair in the order daily, minute, second, millisecond; a pair
        /// counts if either end differs from default(DateTimeOffset). Example: an unset
        /// DailyDataFrom with a set DailyDataTo still picks the daily pair and prints the unset end
        /// as the default date. Reading this sets _frequency to Days or Intraday; with no pair set,
        /// _frequency keeps its earlier value.
        /// </summary>
        public string DateRange
        {
            get
            {
                string dateRange = "N/A";

                if (this.SelectedColumn != null)
                {
                    relCol col = this.SelectedColumn;

                    if (!col.DailyDataFrom.Equals(new DateTimeOffset()) || !col.DailyDataTo.Equals(new DateTimeOffset()))
                    {
                        _frequency = "Days";
                        dateRange = string.Format("{0} to {1}", col.DailyDataFrom.ToString(AddinConstants.CURRENT_CULTURE_DATE_FORMAT), col.DailyDataTo.ToString(AddinConstants.CURRENT_CULTURE_DATE_FORMAT));
                    }
                    else if (!col.MinDataFrom.Equals(new DateTimeOffset()) || !col.MinDataTo.Equals(new DateTimeOffset()))
                    {
                        _frequency = "Intraday";
                        dateRange = string.Format("{0} to {1}", col.MinDataFrom.ToString(AddinConstants.CURRENT_CULTURE_DATE_FORMAT), col.MinDataTo.ToString(AddinConstants.CURRENT_CULTURE_DATE_FORMAT));
                    }
                    else if (!col.SecDataFrom.Equals(new DateTimeOffset()) || !col.SecDataTo.Equals(new DateTimeOffset()))
                    {
                        _frequency = "Intraday";
                        dateRange = string.Format("{0} to {1}", col.SecDataFrom.ToString(AddinConstants.CURRENT_CULTURE_DATE_FORMAT), col.SecDataTo.ToString(AddinConstants.CURRENT_CULTURE_DATE_FORMAT));
                    }
                    else if (!col.MsDataFrom.Equals(new DateTimeOffset()) || !col.MsDataTo.Equals(new DateTimeOffset()))
                    {
                        _frequency = "Intraday";
                        dateRange = string.Format("{0} to {1}", col.MsDataFrom.ToString(AddinConstants.CURRENT_CULTURE_DATE_FORMAT), col.MsDataTo.ToString(AddinConstants.CURRENT_CULTURE_DATE_FORMAT));
                    }

                }

                return dateRange;
            }
        }

        /// <summary>
        /// Is current only after DateRange has been read; both notifying setters raise DateRange
        /// before Frequency.
        /// </summary>
        public string Frequency
        {
            get
            {
                return _frequency;
            }
        }

        private string UOM
        {
            get
            {
                if (this.SelectedColumn != null && !string.IsNullOrEmpty(this.SelectedColumn.baseUnit))
                {
                    return this.SelectedColumn.baseUnit;
                }
                return "N/A";
            }
        }

        private string Currency
        {
            get
            {
                if (this.SelectedColumn != null && !string.IsNullOrEmpty(this.SelectedColumn.baseCurrency))
                {
                    return this.SelectedColumn.baseCurrency;
                }
                return "N/A";
            }
        }

        /// <summary>
        /// Each half falls back to N/A on its own, so a currency with no unit gives that currency
        /// followed by " N/A".
        /// </summary>
        public string CurrencyUOM
        {
            get
            {
                return Currency + " " + UOM;
            }
        }

        public string ExpirationDate
        {
            get
            {
                // A non-null Columns implies a non-null RelInfo, which guards the RelInfo access;
                // only Historical relations show an expiration date.
                if (this.Columns != null && this.RelationInfo != null && this.RelationInfo.RelInfo.type == RelType.Historical)
                {
                    return this.RelationInfo.RelInfo.ExpirationDate.ToString(AddinConstants.CURRENT_CULTURE_DATE_FORMAT);
                }
                return "N/A";
            }
        }

        /// <summary>
        /// Returns the relation's full path once columns are loaded, or empty otherwise;
        /// RelInfoLite must be set by then.
        /// </summary>
        public string NumberOfColumnStr
        {
            get
            {
                if (this.Columns != null && this.RelationInfo != null)
                {
                    return this.RelationInfo.RelInfoLite.FullPath;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// A SelectedRelCol change only reselects the column; any other property, or the null
        /// arguments from the RelationInfo setter, rebuilds from the model and notifies
        /// RelationInfo and Columns.
        /// </summary>
        void relationInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null && e.PropertyName == "SelectedRelCol")
            {
                this.SelectedColumn = this.relationInfo.SelectedRelCol;
            }
            else
            {
                this.InitFromRelInfo();
                this.OnPropertyChanged("RelationInfo");                
                this.OnPropertyChanged("Columns");
            }
        }

        /// <summary>
        /// Keeps the result only if the symbol matches the relation's Name or its full path and the
        /// column is still the selected one. The data is passed to the UI thread with BeginInvoke,
        /// so PreviewData is set only on the dispatcher's thread.
        /// </summary>
        public void DataPreviewFetchComplete(string symbol, string column, ObservableCollection<ColumnData> data)
        {
            if (this.relationInfo == null || column == null)
                return;

            string Path = relationInfo.Name;
            if (this.relationInfo.HasRelationLite)
            {
                Path = this.relationInfo.RelInfoLite.FullPath;
            }

            if (this.relationInfo.Name.Equals(symbol) || Path.Equals(symbol))
            {
                if (this.SelectedColumnName.Equals(column))
                {
                    this.UIThread.BeginInvoke(new Action<ObservableCollection<ColumnData>>(this.SetPreviewUIThread), new object[] {data});
                }
            }
        }

        /// <summary>
        /// Stores each column under its name, matched case-insensitively. On the fourth matching
        /// callback it joins the four series by index: the date comes from low, and Value through
        /// Value3 come from open, high, low and close, each rounded to RelInfoService.PRECISION.
        /// Rows stop at the shortest series, so counts of 5, 5, 4 and 5 give 4 rows. If any series
        /// is null, an empty collection is still sent, which clears the preview.
        /// </summary>
        private void BarDataPreviewComplete(string symbol, string column, ObservableCollection<ColumnData> data)
        {
            if (this.relationInfo == null || column == null)
                return;

            string Path = relationInfo.Name;
            if (this.relationInfo.HasRelationLite)
            {
                Path = this.relationInfo.RelInfoLite.FullPath;
            }

            // Only the path choice is compared here, not Name as well; a callback with another
            // symbol is not counted, so the total for this request then does not reach 4.
            if (Path != null && Path.Equals(symbol))
            {
                if(column.Equals("open", StringComparison.CurrentCultureIgnoreCase))
                {
                    openColPreviewData = data;
                }
                else if(column.Equals("high", StringComparison.CurrentCultureIgnoreCase))
                {
                    highColPreviewData = data;
                }
                else if(column.Equals("low", StringComparison.CurrentCultureIgnoreCase))
                {
                    lowColPreviewData = data;
                }
                else if(column.Equals("close", StringComparison.CurrentCultureIgnoreCase))
                {
                    closeColPreviewData = data;
                }

                // Interlocked.Add returns the new total, so only the callback that brings it to 4
                // builds the result, even when callbacks run concurrently.
                if (Interlocked.Add(ref barPreviewDataCounter, 1) == 4)
                {
                    ObservableCollection<ColumnData> barColumnData = new ObservableCollection<ColumnData>();
                    if (openColPreviewData != null && highColPreviewData != null && lowColPreviewData != null && closeColPreviewData != null)
                    {
                        for (int i = 0; i < openColPreviewData.Count && i < highColPreviewData.Count && i < lowColPreviewData.Count && i < closeColPreviewData.Count; i++)
                        {
                            ColumnData temp = new ColumnData();
                            temp.Date = lowColPreviewData[i].Date;
                            temp.Value = openColPreviewData[i].Value;
                            temp.Value = Math.Round(temp.Value, RelInfoService.PRECISION);
                            temp.Value1 = highColPreviewData[i].Value;
                            temp.Value1 = Math.Round(temp.Value1, RelInfoService.PRECISION);
                            temp.Value2 = lowColPreviewData[i].Value;
                            temp.Value2 = Math.Round(temp.Value2, RelInfoService.PRECISION);
                            temp.Value3 = closeColPreviewData[i].Value;
                            temp.Value3 = Math.Round(temp.Value3, RelInfoService.PRECISION);

                            barColumnData.Add(temp);
                        }
                    }
                    this.UIThread.BeginInvoke(new Action<ObservableCollection<ColumnData>>(this.SetPreviewUIThread), new object[] { barColumnData });
                }
            }
        }

        /// <summary>
        /// Any column that IsLowCol rejects is stored as the high series. On the second matching
        /// callback, low and high are averaged row by row: low 10.0 and high 12.5 give 11.25 before
        /// rounding. The row count is limited by the shorter series, and the date comes from low.
        /// </summary>
        public void MidStarDataPreviewComplete(string symbol, string column, ObservableCollection<ColumnData> data)
        {
            if (this.relationInfo == null || column == null)
                return;

            string Path = relationInfo.Name;
            if (this.relationInfo.HasRelationLite)
            {
                Path = this.relationInfo.RelInfoLite.FullPath;
            }

            if (Path != null && Path.Equals(symbol))
            {
                if(RelInfoComplete.IsLowCol(column))
                {
                    lowColPreviewData = data;
                }
                else
                {
                    highColPreviewData = data;
                }
                if (Interlocked.Add(ref midstarPreviewDataCounter, 1) == 2)
                {
                    ObservableCollection<ColumnData> midstarData = new ObservableCollection<ColumnData>();
                    if (lowColPreviewData != null && highColPreviewData != null)
                    {
                        for (int i = 0; i < lowColPreviewData.Count && i < highColPreviewData.Count; i++)
                        {
                            ColumnData temp = new ColumnData();
                            temp.Date = lowColPreviewData[i].Date;
                            temp.Value = (lowColPreviewData[i].Value + highColPreviewData[i].Value) / 2;
                            temp.Value = Math.Round(temp.Value, RelInfoService.PRECISION);
                            midstarData.Add(temp);
                        }
                    }
                    this.UIThread.BeginInvoke(new Action<ObservableCollection<ColumnData>>(this.SetPreviewUIThread), new object[] { midstarData });
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread and replaces PreviewData with a new sorted copy, or with an empty
        /// collection for null, which also raises DoesDataPreviewExist.
        /// </summary>
        public void SetPreviewUIThread(ObservableCollection<ColumnData> data)
        {
            if (data != null)
            {
                IEnumerable<ColumnData> sortedData = Sort(data);
                this.PreviewData = new ObservableCollection<ColumnData>(sortedData);
            }
            else
                this.PreviewData = new ObservableCollection<ColumnData>();
        }

        /// <summary>
        /// Newest date first; OrderByDescending is stable, so equal dates keep their fetched order,
        /// and it runs lazily when the caller copies the result.
        /// </summary>
        public static IEnumerable<ColumnData> Sort(IEnumerable<ColumnData> data)
        {
            return data.OrderByDescending(item => item.Date);
        }
    }
}
