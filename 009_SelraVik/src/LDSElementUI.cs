/*
 * A dialog that lets the user pick a data source, a feed, one row of key values and one column,
 * and returns them through public properties once Submit succeeds. The constructor reads the
 * selected Excel cell's formula into an MpCommonService, which then does the fetching and raises
 * the completion events handled here. Loading proceeds as feed list, then the feed's columns and
 * key-value rows, then filtered or paged rows. Typing in the per-key filter boxes is debounced by
 * a timer before a new filter is applied. Cached key values are shared through MemoryCacheHelper
 * and RTDHelper, which also hold the page size and page count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Web;

using MIMICShared;
using EvdaNex.RTD;

using Utilities;

using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI;

using SelraVik.Class;
using SelraVik.Services;

using Range = NetOffice.ExcelApi.Range;
using Workbook = NetOffice.ExcelApi.Workbook;
using Sheets = NetOffice.ExcelApi.Sheets;


namespace SelraVik
{
    public partial class LDSElementUI : Form
    {
        /// <summary>
        /// Debounce timer for the key filter boxes: each keystroke restarts it, and only a pause of
        /// 500 ms lets TimerTick apply the filter.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// Table and view of key-value rows, both rebuilt by reference in
        /// UiControlsService.CreateTableSetDatasource4KeyValueList after each fetch and then copied
        /// into the list view.
        /// </summary>
        private DataTable dt4KeyValues;
        private DataView dv4KeyValues;

        /// <summary>
        /// Holds the parsed formula state (feed, key string, columns, date, time zone, filter,
        /// page) and performs the retrievals whose completion events this form handles.
        /// </summary>
        private MpCommonService timeSeries;
        /// <summary>
        /// Maps each data source name to its feeds, with a placeholder entry created first;
        /// SortedList keeps the sources in key order for the first dropdown.
        /// </summary>
        private SortedList<string, List<Feed>> datasourceFeedsDict;
        private string m_strFeedName;
        public string FeedName => m_strFeedName;

        /// <summary>
        /// Key name to value for the chosen row. It must be non-null before
        /// SelectedKeyValues4Display is read; ClearDictAndUI, the checked-item handler and the
        /// preview step create it.
        /// </summary>
        private Dictionary<string, string> _keyValuesDict;

        /// <summary>
        /// Column chosen through the column dialog or taken from the formula; Submit refuses an
        /// empty value.
        /// </summary>
        private string _selectedCol;
        public string SelectedCol => _selectedCol;

        /// <summary>
        /// Key/value pairs joined with "&amp;" for showing in the sheet, with "&amp;" and "="
        /// inside values prefixed by an apostrophe. For example {a: "x&amp;y", b: "2"} gives
        /// "a=x'&amp;y&amp;b=2".
        /// </summary>
        public string SelectedKeyValues4Display
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (var key in _keyValuesDict.Keys)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("&");
                    }
                    string val = _keyValuesDict[key];
                    val = EscapeValue4Display(val);
                    sb.Append(key + "=" + val);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same pairs as SelectedKeyValues4Display but for a request URL: each value gets the API
        /// escaping and then HttpUtility.UrlEncode, while keys are appended as they are. A value "a
        /// b" ends up as "a+b" if the API escaping leaves it unchanged.
        /// </summary>
        public static string GetSelectedKeyValues4URL(Dictionary<string, string> keyValuesDict)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var key in keyValuesDict.Keys)
            {
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }
                string val = keyValuesDict[key];
                val = ExcelDataServiceBase.EscapeCharsInValue4Api(val);
                sb.Append(key + "=" + System.Web.HttpUtility.UrlEncode(val));
            }
            return sb.ToString();
        }

        public string SelectedTimeZone { get; set; }
        public DateTime SelectedDate { get; set; }
        /// <summary>
        /// Previous and current filter strings; comparing them lets a fetch happen only when the
        /// built filter actually changed.
        /// </summary>
        private string previous = string.Empty;
        private string current = string.Empty;
        /// <summary>
        /// One-based page being shown. _previousPage lets GetSymbolByPage skip a fetch when the
        /// page did not move, and _previousPageSize detects a real change of page size.
        /// </summary>
        private int _page = 1;
        private int _previousPage = 0;
        private int _previousPageSize = 0;

        /// <summary>
        /// The formula is parsed before credentials are set on the returned service. The date and
        /// time-zone group is enabled only when the caller asks for it.
        /// </summary>
        public LDSElementUI(bool needDateTimeZone, Range selectedRange, string beldalorRegx, Workbook workbook, Sheets sheets)
        {
            InitializeComponent();
            _timer = new Timer();
            _timer.Interval = 500;
            _timer.Tick += TimerTick;
            radGroupBox1.Enabled = needDateTimeZone;

            timeSeries = ParseParameters(selectedRange, beldalorRegx, workbook, sheets);
            timeSeries.MSetCredentials();
        }

        /// <summary>
        /// A new data source reloads the feed dropdown and drops the keys, key values, filter boxes
        /// and column chosen for the old source. The pending filter timer is stopped first so it
        /// cannot fire against the new source.
        /// </summary>
        private void RadDropDownListDataSourceSelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            if (radDropDownListDataSource.SelectedIndex >= 0)
            {
                _timer.Stop();
                SetDataSource2DropDownListFeed();
                ClearDictAndUI();
                ClearKeysAndKeyValues();
                ClearSelectedCol();
            }
        }

        /// <summary>
        /// Runs once per pause in typing. The timer is stopped so it fires only once, the filter is
        /// rebuilt from the panel's text boxes, and rows are fetched only when the filter differs
        /// from the last one and the feed name is valid.
        /// </summary>
        void TimerTick(object sender, EventArgs e)
        {
            _timer.Stop();
            previous = current;
            current = UiControlsService.BuildFilter(radScrollablePanel1);
            timeSeries.FilterString = current;
            if (ExcelDataService.StringsAreDifferent(previous, current))
            {
                radWorkingBar.Visible = true;
                radWorkingBar.StartWaiting();
                if (Feed.ValidFeedName(m_strFeedName))
                {
                    timeSeries.GetSymbolsSync(current);
                }
                
                radWorkingBar.Visible = false;
                radWorkingBar.StopWaiting();

            }
        }

        /// <summary>
        /// The date defaults to now and is replaced by the formula's date when one was parsed;
        /// DateTime.Parse throws if that text is not a date it can read. The time zone index comes
        /// from Utility4LDS.GetTZIndex, so the dropdown must already hold the list
        /// CreateTimeZoneList builds, which is why that call comes first.
        /// </summary>
        public void PopulateUIFromTimeSeries()
        {
            //Time Zones
            UiControlsService.CreateTimeZoneList(radDropDownListTimeZone);

            //Datetime
            radDateTimeFromDate.Value = DateTime.Now;
            
            if (!string.IsNullOrEmpty(timeSeries.FromDate))
            {
                radDateTimeFromDate.Value = DateTime.Parse(timeSeries.FromDate);

            }

            if (!string.IsNullOrEmpty(timeSeries.SelectedTimeZone))
            {
                radDropDownListTimeZone.SelectedIndex = Utility4LDS.GetTZIndex(timeSeries.SelectedTimeZone);
            }

            _selectedCol = timeSeries.OneColumn;
        }

        /// <summary>
        /// Sets dropdown sizes and autocomplete, shows the waiting bar, and subscribes the three
        /// completion handlers before starting the feed-list retrieval, so the handlers are already
        /// attached when completion is raised.
        /// </summary>
        private void LDSElementUI_Load(object sender, EventArgs e)
        {

            radDropDownListDataSource.AutoCompleteMode = AutoCompleteMode.Suggest;
            radDropDownListDataSource.DropDownListElement.AutoCompleteSuggest.DropDownList.DropDownMinSize = new Size(275, 0);
            radDropDownListDataSource.DropDownListElement.DropDownMinSize = new Size(275, 0);

            radDropDownListDataSource.DefaultItemsCountInDropDown = 20;
            radDropDownListDataSource.MaxDropDownItems = 30;

            radDropDownListFeeds.AutoCompleteMode = AutoCompleteMode.Suggest;
            radDropDownListFeeds.DropDownListElement.AutoCompleteSuggest.DropDownList.DropDownMinSize = new Size(400, 0);
            radDropDownListFeeds.DropDownListElement.DropDownMinSize = new Size(400, 0);
            radDropDownListFeeds.MaxDropDownItems = 30;
            radDropDownListFeeds.DefaultItemsCountInDropDown = 18;

            radWorkingBar.Visible = true;
            radWorkingBar.StartWaiting();

            timeSeries.RetrieveFeedListComplete += MTimeSeriesRetrieveFeedListComplete;
            timeSeries.RetrieveColsMetaColsSymbolsComplete += MTimeSeriesRetrieveColsMetaColsSymbolsComplete;
            timeSeries.RetrieveSymbolsComplete += MTimeSeriesRetrieveSymbolsComplete;

            ClearOutKeyValuesColsLabels();
            
            timeSeries.RetrieveFeedListStart();

        }

        /// <summary>
        /// Handles the end of the feed-list retrieval. If the form has been closed or hidden in the
        /// meantime, the result is ignored. The feed list is read from LDSConstants.FeedListCache
        /// under "FEED_LIST" and grouped by source.
        /// </summary>
        private void MTimeSeriesRetrieveFeedListComplete(object sender, EventArgs e)
        {
            try
            {
                if (IsDisposed || Visible == false)
                {
                    return;
                }
                List<Feed> feedList = (List<Feed>)LDSConstants.FeedListCache["FEED_LIST"];
                PopulateSourcesFeeds(feedList);
                // Detaching the handler while binding keeps the bind from running the
                // clear-everything logic of a user selection.
                radDropDownListDataSource.SelectedIndexChanged -= RadDropDownListDataSourceSelectedIndexChanged;
                radDropDownListDataSource.DataSource = datasourceFeedsDict.Keys;
                radDropDownListDataSource.SelectedIndexChanged += RadDropDownListDataSourceSelectedIndexChanged;
                SetDataSource2DropDownListFeed();
                radWorkingBar.StopWaiting();
                radWorkingBar.Visible = false;

                // A feed name parsed from the formula is kept so the dropdowns can be set to that
                // feed next.
                if (!string.IsNullOrEmpty(timeSeries.FeedName))
                {
                    m_strFeedName = timeSeries.FeedName;
                }
                UiControlsService.SetDataSourceFeedName(feedList, timeSeries, radDropDownListDataSource, radDropDownListFeeds, datasourceFeedsDict); 
                this.Text = RTDHelper.URL_BASE;
                // Selecting index 0 ("25") raises cbPageSize_SelectedIndexChanged, which fetches
                // page 1 if the shared page size changed. _previousPageSize is reset afterwards.
                cbPageSize.SelectedIndex = 0;
                _previousPageSize = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Fills the feed dropdown from the feeds of the data source whose text is shown. That text
        /// must be a key of datasourceFeedsDict, or the SortedList indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private void SetDataSource2DropDownListFeed()
        {
            if (datasourceFeedsDict.Count > 0)
            {
                radDropDownListFeeds.SelectedIndexChanged -= RadDropDownListFeedsSelectedIndexChanged;
                string source = radDropDownListDataSource.Text.Trim();
                // Setting DataSource to null first makes the control rebind even when the same
                // list object is assigned again.
                radDropDownListFeeds.DataSource = null;
                radDropDownListFeeds.DataSource = datasourceFeedsDict[source];
                radDropDownListFeeds.DisplayMember = "name";
                // Index 0 is selected while the handler is detached, so no column or key fetch
                // starts just from switching sources.
                radDropDownListFeeds.SelectedIndex = 0;
                radDropDownListFeeds.SelectedIndexChanged += RadDropDownListFeedsSelectedIndexChanged;
            }
        }

       
        /// <summary>
        /// Groups the feeds by DataSource. The first feed of a source creates its list with a "**
        /// Select a Feed **" placeholder and adds the feed only if its name is valid. Later feeds
        /// of that source are added unless List.Contains finds them already there.
        /// </summary>
        private void PopulateSourcesFeeds(List<Feed> feedList)
        {
            if (datasourceFeedsDict == null)
            {
                datasourceFeedsDict = new SortedList<string, List<Feed>>();
            }
            datasourceFeedsDict.Clear();
            foreach (Feed f in feedList)
            {
                string source = f.DataSource;
                if (!datasourceFeedsDict.ContainsKey(source))
                {
                    Feed f1 = new Feed() { DataSource = source, Name = @"** Select a Feed **" };
                    List<Feed> newFeedList = new List<Feed>() { f1 };
                    if (Feed.ValidFeedName(f.Name))
                    {
                        newFeedList.Add(f);
                    }
                    datasourceFeedsDict[source] = newFeedList;
                }
                else
                {
                    List<Feed> newFeedList = datasourceFeedsDict[source];
                    if (!newFeedList.Contains(f))
                    {
                        newFeedList.Add(f);
                    }
                }
                // The source's list is sorted after each feed is handled, using Feed's own
                // ordering.
                datasourceFeedsDict[source].Sort();
            }
        }

        /// <summary>
        /// Builds the service from the cell's formula. It returns a service with only
        /// PopulatePreview set when the cell has no formula or the pattern does not fit. Any
        /// exception, including the one thrown here for a wrong argument count, is logged and
        /// shown, and the partly filled service is still returned.
        /// </summary>
        private static MpCommonService ParseParameters(Range range, string funcRegEx, Workbook wrk, Sheets sheets)
        {
            MpCommonService mpCommon = new MpCommonService
            {
                PopulatePreview = true
            };

            try
            {
                var formula = range.GetFormula() as string;
                if (String.IsNullOrEmpty(formula))
                {
                    return mpCommon;
                }
                // Substring(1) drops the first character of the trimmed formula, which is the
                // leading "=" of an Excel formula.
                var formulaBody = formula.Trim().Substring(1); // remove "="
                formulaBody = formulaBody.Trim();
                Regex regex = new Regex(funcRegEx, RegexOptions.IgnoreCase);
                Match match = regex.Match(formulaBody);
                // Groups.Count counts the whole match plus the pattern's capture groups, so this
                // requires a pattern with exactly one group, whose text is taken as the argument
                // list.
                if (match.Groups.Count != 2)
                {
                    return mpCommon;
                }
                string[] ary = ExcelDataServiceBase.ParseCommaDelimited(match.Groups[1].Value).ToArray();
                // Three arguments are feed, key-value string and columns; five add a from-date and
                // a time zone.
                if (ary.Length != 3  && ary.Length != 5)
                {
                    string msg = String.Format("The function misses parameters: {0}", formula);
                    Helper.LogError(msg);
                    throw new ArgumentException(msg);
                }
                mpCommon.FeedName = Helper.GetValueFromStringOrExcel(ary[0], range, wrk, sheets, true, false);
                mpCommon.OriginalKeyValueStr = Helper.GetValueFromStringOrExcel(ary[1], range, wrk, sheets, true, false);
                string cols = Helper.GetValueFromStringOrExcel(ary[2], range, wrk, sheets, true, false);
                if (!String.IsNullOrEmpty(cols))
                {
                    mpCommon.ColsMetaCols = ExcelDataServiceBase.ParseColsMetaColsFromString(cols);
                }

                if (ary.Length == 5)
                {
                    mpCommon.FromDate = Helper.GetValueFromStringOrExcel(ary[3], range, wrk, sheets, true, false);
                    mpCommon.SelectedTimeZone = Helper.GetValueFromStringOrExcel(ary[4], range, wrk, sheets, true, false);
                }

            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
            return mpCommon;
        }

        /// <summary>
        /// Handles the end of the column and key-value retrieval: rebuilds the table and view,
        /// refills the list view, builds one filter row per key, and applies the formula preview
        /// once. The page label is updated even if one of those steps threw.
        /// </summary>
        private void MTimeSeriesRetrieveColsMetaColsSymbolsComplete(object sender, EventArgs e)
        {
            try
            {
                if (IsDisposed || Visible == false)
                {
                    return;
                }
                UiControlsService.CreateTableSetDatasource4KeyValueList(FeedName, ref dt4KeyValues, ref dv4KeyValues, ref timeSeries);
                SetDatasource2KeyValuesList();
                radWorkingBar.StopWaiting();
                radWorkingBar.Visible = false;

                AddKeystoUI();

                PopulateColsMetaColsPreviewIfApplicable();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Helper.LogError(ex);
            }
            SetPageTotalPage();
        }

        /// <summary>
        /// PopulatePreview starts true from ParseParameters and is cleared here, so only the first
        /// load after opening shows the formula's column and key values; later feed changes start
        /// empty.
        /// </summary>
        private void PopulateColsMetaColsPreviewIfApplicable()
        {
            if (timeSeries.PopulatePreview)
            {
                timeSeries.PopulatePreview = false;//just call once
                if (timeSeries.Columns != null && timeSeries.Columns.Any())
                {
                    _selectedCol = timeSeries.Columns.First();
                }
                _keyValuesDict = BuildKeyValueDictFromString(timeSeries);
                if (_keyValuesDict != null)
                {
                    PopulatePreview();
                }
            }
        }

        /// <summary>
        /// Prefixes "&amp;" and "=" with an apostrophe so they are not read as pair separators. For
        /// example "a=b&amp;c" becomes "a'=b'&amp;c". RemoveEscapeChars reverses it.
        /// </summary>
        public static string EscapeValue4Display(string oneValue)
        {
            return oneValue.Replace("&", "'&").Replace("=", "'=").Replace("\"", "\"");
        }

        public static string RemoveEscapeChars(string oneValue)
        {
            return oneValue.Replace("'&", "&").Replace("'=", "=").Replace("\"", "\"");
        }

        /// <summary>
        /// Turns the formula's key string into a dictionary and stores the trimmed key names in
        /// timeSeries.KeyNames. It returns null when there is no key string.
        /// </summary>
        public static Dictionary<string, string> BuildKeyValueDictFromString(MpCommonService timeSeries)
        {
            if (!string.IsNullOrEmpty(timeSeries.OriginalKeyValueStr))
            {
                // Each two-character escape becomes "||" and each quote becomes "|", so every
                // value keeps its length. ParseQueryString then splits only on real "&" and "=",
                // and the lengths of its values can be used to cut the raw text out of the
                // original string.
                string str = timeSeries.OriginalKeyValueStr.Replace("'&", "||").Replace("'=", "||").Replace("\"", "|");
                var coll = HttpUtility.ParseQueryString(str);
                var keyList = coll.AllKeys;
                timeSeries.KeyNames = ExcelDataServiceBase.TrimSpaces(keyList);
                int i = 0;
                var original = timeSeries.OriginalKeyValueStr;

                var ret = new Dictionary<string, string>();
                // i walks the original string: it steps past the key, on to its "=" and one
                // character beyond it, then copies a span as long as the parsed value. For
                // example, "k=a'&b" parses to the value "a||b" (length 4), so Substring(2, 4) is
                // "a'&b", which unescapes to "a&b". i then moves past the value and its "&".
                for (int x = 0; x < keyList.Length; x++)
                {
                    var key = keyList[x];
                    // Entries with no key name are skipped.
                    if (!string.IsNullOrEmpty(key))
                    {
                        i += key.Length;
                        while (i < original.Length && original[i] != '=')
                        {
                            i++;
                        }
                        if (i < original.Length - 1)
                        {
                            i++;
                        }

                        string oneValue = coll[x];
                        if (i < original.Length)
                        {
                            string v = original.Substring(i, oneValue.Length);
                            v = RemoveEscapeChars(v);
                            ret[key] = v.Trim();
                            i += oneValue.Length;
                            i++;
                        }
                    }
                }

                return ret;
            }

            return null;

        }

        /// <summary>
        /// Shows the chosen column and the key values in their labels. "&amp;&amp;" joins the
        /// pairs, and each "&amp;" in a value is doubled so the label shows a literal ampersand
        /// instead of treating it as a mnemonic marker.
        /// </summary>
        private void PopulatePreview()
        {
            radLabelCol.Text = _selectedCol;
            StringBuilder sb = new StringBuilder();
            foreach (var key in _keyValuesDict.Keys)
            {
                var val = _keyValuesDict[key];
                if (val == null)
                {
                    val = string.Empty;
                }

                if (sb.Length > 0)
                {
                    sb.Append("&&");
                }

                val = val.Replace("&", "&&");
                sb.Append(key + "=" + val);
            }
            radLabelKeyValues.Text = sb.ToString();
            
        }

        /// <summary>
        /// Rebuilds one filter row per key: a label, a "Clear" link to the right of the label, and
        /// a text box one control height below. Rows are 50 px apart, so the first row starts at
        /// y=10 and the second at y=60. The "label_", "linklabel_" and "textbox_" name prefixes let
        /// LinklableClick find a link's box by swapping the prefix.
        /// </summary>
        private void AddKeystoUI()
        {
            if (!timeSeries.HasKeys)
            {
                return;
            }

            // Old rows are removed with their handlers detached before new ones are added, so rows
            // from a previous feed do not pile up.
            ClearControlsRemoveEventHandlers();

            int rowTop = 10;
            foreach (var s in timeSeries.KeyNames)
            {
                Label lb = new Label
                {
                    Text = s + @"  |"
                };
                lb.Name = "label_" + s;
                lb.Height = UiControlsService.ControlHeight;
                lb.Parent = radScrollablePanel1.PanelContainer;
                lb.Location = new Point(10, rowTop);
                lb.AutoSize = true;

                LinkLabel ll = new LinkLabel();
                ll.Text = @"Clear";
                ll.Name = "linklabel_" + s;
                ll.Parent = radScrollablePanel1.PanelContainer;
                int linkLeft = lb.Left + lb.Width + lb.Margin.Left + UiControlsService.MarginInBetween;

                ll.Location = new Point(linkLeft, rowTop);
                ll.Height = UiControlsService.ControlHeight;
                ll.AutoSize = true;

                TextBox tbox = new TextBox();
                tbox.Name = "textbox_" + s;
                tbox.Size = new Size(UiControlsService.TextBoxWidth, UiControlsService.ControlHeight);
                tbox.Parent = radScrollablePanel1.PanelContainer;

                tbox.Location = new Point(10, rowTop + UiControlsService.ControlHeight);
                rowTop += 50;

                ll.Click += LinklableClick;
                tbox.TextChanged += TextboxTextChanged;
            }
        }
        
        /// <summary>
        /// Rebuilds the list view columns from the feed's cached field list, in that list's order,
        /// adds a 400 px Description column, and then loads the rows. It leaves the list untouched
        /// when the feed has no cached key values, and stops after clearing the columns when no
        /// field list is cached.
        /// </summary>
        private void SetDatasource2KeyValuesList()
        {
            if (MemoryCacheHelper.GetFeedKeyValuesFromCache(m_strFeedName) == null)
            {
                return;
            }
            if (radListViewKeyValues.Items != null)
            {
                radListViewKeyValues.Items.Clear();
            }

            if (radListViewKeyValues.Columns != null)
            {
                radListViewKeyValues.Columns.Clear();
                var fieldList = (List<FeedFields>)MemoryCacheHelper.GetFeedColumnList(m_strFeedName);
                if (fieldList == null)
                {
                    return;
                }
                foreach (FeedFields field in fieldList)
                {
                    string fieldName = field.fieldName;
                    var col = new ListViewDetailColumn(fieldName, fieldName);
                    radListViewKeyValues.Columns.Add(col);
                }
                //only works because columns are read into the view in order of columns
                var descColumn = new ListViewDetailColumn(@"Description", @"Description")
                {
                    Width = 400
                };
                radListViewKeyValues.Columns.Add(descColumn);

                UpdateKeyValuesListViewWithDataView(radListViewKeyValues, dv4KeyValues);
            }


        }

        /// <summary>
        /// Copies each data row into a string array: cells that are not strings stay null, and the
        /// first cell is used as the item's value. Items are added between BeginUpdate and
        /// EndUpdate, and the first item is selected when any exist.
        /// </summary>
        internal void UpdateKeyValuesListViewWithDataView(RadListView radListView, DataView dataView)
        {
            if (radListView.Items != null)
            {
                radListView.Items.Clear();
                radListView.Items.BeginUpdate();
                if (dataView != null)
                {
                    foreach (DataRowView row in dataView)
                    {
                        var drw = row.Row;
                        var dtColl = new string[drw.ItemArray.Length];
                        for (int x = 0; x < drw.ItemArray.Length; x++)
                        {
                            var oneObj = drw.ItemArray[x];
                            if (oneObj is string)
                            {
                                dtColl[x] = (string)oneObj;
                            }
                        }
                        var item = new ListViewDataItem(dtColl[0], dtColl);
                        radListView.Items.Add(item);
                    }
                }
                radListView.Items.EndUpdate();
                if (radListView.Items.Count > 0)
                {
                    radListView.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Creates the dictionary if needed before clearing it, so code reading _keyValuesDict
        /// afterwards finds an empty dictionary and not null.
        /// </summary>
        private void ClearDictAndUI()
        {
            if (_keyValuesDict == null)
            {
                _keyValuesDict = new Dictionary<string, string>();
            }
            _keyValuesDict.Clear();
            ClearOutKeyValuesColsLabels();
        }

        private void ClearOutKeyValuesColsLabels()
        {
            radLabelKeyValues.Text = string.Empty;
            radLabelCol.Text = string.Empty;
        }

        /// <summary>
        /// Choosing a feed stops any pending filter, clears the selection and key rows, records the
        /// trimmed feed name, and starts loading its columns and key values. A negative index means
        /// nothing is selected, so nothing happens.
        /// </summary>
        private void RadDropDownListFeedsSelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            try
            {
                if (radDropDownListFeeds.SelectedIndex < 0)
                {
                    return;
                }
                _timer.Stop();
                ClearDictAndUI();
                ClearKeysAndKeyValues();
                ClearSelectedCol();
                m_strFeedName = radDropDownListFeeds.Text.Trim();
                GetFieldValues(m_strFeedName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Starts the retrieval only for a valid name; the check uses m_strFeedName, which equals
        /// feedName at the one caller shown.
        /// </summary>
        private void GetFieldValues(string feedName)
        {
            if (Feed.ValidFeedName(m_strFeedName))
            {
                radWorkingBar.Visible = true;
                radWorkingBar.StartWaiting();

                timeSeries.FeedName = feedName;
                timeSeries.RetrieveColsMetaColsSymbolsStart();
            }
        }
        private void ClearKeysAndKeyValues()
        {
            if (radListViewKeyValues.Items != null)
            {
                radListViewKeyValues.Items.Clear();
            }

            if (radListViewKeyValues.Columns != null)
            {
                radListViewKeyValues.Columns.Clear();
            }
            
            ClearControlsRemoveEventHandlers();
        }

        /// <summary>
        /// Detaches the link and text box handlers from each control in the panel before clearing
        /// it, so the removed controls no longer call into this form.
        /// </summary>
        private void ClearControlsRemoveEventHandlers()
        {
            foreach (var control in radScrollablePanel1.PanelContainer.Controls)
            {
                if (control is LinkLabel)
                {
                    ((LinkLabel)control).Click -= LinklableClick;
                }
                if (control is TextBox)
                {
                    ((TextBox)control).TextChanged -= TextboxTextChanged;
                }
            }
            radScrollablePanel1.PanelContainer.Controls.Clear();
        }

        /// <summary>
        /// Empties the matching filter box; if it was already empty nothing else happens. Emptying
        /// the box raises TextChanged and starts the timer, but the filter is rebuilt and applied
        /// right here, so the filter the timer later builds matches current.
        /// </summary>
        private void LinklableClick(object sender, EventArgs e)
        {
            string oneKey = ((LinkLabel)sender).Name.Replace("linklabel_", "textbox_");
            foreach (var control in radScrollablePanel1.PanelContainer.Controls)
            {
                if (control is TextBox)
                {
                    var tb = (TextBox)control;
                    if (tb.Name.Equals(oneKey))
                    {
                        if (string.IsNullOrEmpty(tb.Text.Trim()))
                        {
                            return;
                        }
                        tb.Text = string.Empty;
                        break;
                    }
                }
            }

            previous = current;
            current  = UiControlsService.BuildFilter(radScrollablePanel1);
            timeSeries.FilterString = current;

            if (ExcelDataService.StringsAreDifferent(previous, current))
            {
                radWorkingBar.Visible = true;
                radWorkingBar.StartWaiting();
                if (Feed.ValidFeedName(m_strFeedName))
                {
                    timeSeries.GetSymbolsSync(current);
                }

                radWorkingBar.Visible = false;
                radWorkingBar.StopWaiting();
            }


        }

        /// <summary>
        /// Restarting on every change means only the last keystroke of a burst leads to a tick.
        /// </summary>
        private void TextboxTextChanged(object sender, EventArgs e)
        {
            if (_timer.Enabled)
            {
                _timer.Stop();
            }
            _timer.Start();
        }

        private void ClearSelectedCol()
        {
            _selectedCol = String.Empty;
        }
        /// <summary>
        /// Keeps at most one row checked by unchecking the first other checked row. One is enough
        /// because a single row was checked before this one.
        /// </summary>
        private void ToggleOffItems(ListViewDataItem item0)
        {
            radListViewKeyValues.Items.BeginUpdate();
            foreach (ListViewDataItem item in radListViewKeyValues.Items)
            {
                if (item != item0 && item.CheckState == ToggleState.On)
                {
                    //removing the checkstatechanged event will not get into a loop
                    item.CheckState = ToggleState.Off;
                    break;
                }
            }
            radListViewKeyValues.Items.EndUpdate();
        }

        /// <summary>
        /// When a row is checked, each visible column except Description is copied into
        /// _keyValuesDict under its header and shown in the label, with "&amp;" doubled as in
        /// PopulatePreview. When a row is unchecked, the dictionary is emptied, so Submit then asks
        /// for a key set. The handler is detached while other rows are unchecked so those changes
        /// do not run it again.
        /// </summary>
        private void RadListViewKeyValuesItemCheckedChanged(object sender, Telerik.WinControls.UI.ListViewItemEventArgs e)
        {
            try
            {
                ListViewDataItem item = e.Item;
                if (item.CheckState == ToggleState.On)
                {
                    radListViewKeyValues.ItemCheckedChanged -= RadListViewKeyValuesItemCheckedChanged;
                    ToggleOffItems(item);
                    radListViewKeyValues.ItemCheckedChanged += RadListViewKeyValuesItemCheckedChanged;
                }
                radLabelKeyValues.Text = string.Empty;
                if (item.CheckState != ToggleState.On)
                {
                    _keyValuesDict?.Clear();
                    return;
                }
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < item.SubItems.Count; i++)
                {
                    var col = item.SubItems[i];
                    if (col != null)
                    {
                        string str = col as string;
                        if (str == null)
                        {
                            str = string.Empty;
                        }
                        if (radListViewKeyValues.Columns.Count > i)
                        {
                            var columnHeader = radListViewKeyValues.Columns[i].HeaderText;
                            if (!string.IsNullOrEmpty(columnHeader) && !columnHeader.Equals(@"Description"))
                            {
                                if (_keyValuesDict == null)
                                {
                                    _keyValuesDict = new Dictionary<string, string>();
                                }
                                _keyValuesDict[columnHeader] = str;
                                if (sb.Length > 0)
                                {
                                    sb.Append("&&");
                                }
                                str = str.Replace("&", "&&");
                                sb.Append(columnHeader + "=" + str);
                            }
                        }
                    }
                }
                radLabelKeyValues.Text = sb.ToString();
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }

        }

        /// <summary>
        /// Opens the column picker over the feed's regular columns with the current choice passed
        /// in, and keeps the new choice only when the dialog returns OK.
        /// </summary>
        private void BtnAddColumnClick(object sender, EventArgs e)
        {
            var fields = (List<FeedFields>)MemoryCacheHelper.GetFeedRegularColumnList(m_strFeedName);
            OneColumnSelectionWin selWin = new OneColumnSelectionWin();
            selWin.SetDataListView(fields, _selectedCol);
            if (selWin.ShowDialog() == DialogResult.OK)
            {
                _selectedCol = selWin.GetSelectedCol();
                radLabelCol.Text = _selectedCol;
            }
        }

        private void BtnCloseClick(object sender, EventArgs e)
        {
            Close();
            Dispose();
        }

        /// <summary>
        /// Checks, in order, that rows were loaded, that a key set is chosen and that a column is
        /// chosen. It then copies the date and time zone out and closes with OK. The time zone is
        /// looked up by index in Utility4LDS.TimeZones, so the dropdown items must be in that
        /// list's order.
        /// </summary>
        private void BtnSubmitClick(object sender, EventArgs e)
        {
            if (radListViewKeyValues.Items.Count == 0)
            {
                MessageBox.Show(@"No data available in this DataSource/feed.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (_keyValuesDict == null || _keyValuesDict.Count == 0)
            {
                MessageBox.Show(@"Please select one key set", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (string.IsNullOrEmpty(_selectedCol))
            {
                MessageBox.Show(@"Please select one column", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            SelectedDate = radDateTimeFromDate.Value;

            int ind = radDropDownListTimeZone.SelectedIndex;
            if (ind >= 0)
            {
                SelectedTimeZone = Utility4LDS.TimeZones[ind].TZName;
            }
            DialogResult = DialogResult.OK;

        }

        private void radListViewKeyValues_SelectedItemChanged(object sender, EventArgs e)
        {

        }

        private void radLabel1_Click(object sender, EventArgs e)
        {

        }

        private void radGroupBox1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Index 3 ("All") sets the shared page size to -1; other entries parse their text (25, 50
        /// or 100). Only a real change, such as 25 to 50, clears every feed's cached key values and
        /// fetches page 1. _previousPage is set to 0 so GetSymbolByPage does not skip that fetch.
        /// </summary>
        private void cbPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            _previousPageSize = RTDHelper.PageSize;

            if (cbPageSize.SelectedIndex == 3)
            {
                RTDHelper.PageSize = -1;
            }
            else
            {
                int pageSize = 0;
                if (Int32.TryParse(cbPageSize.Text, out pageSize))
                {
                    RTDHelper.PageSize = pageSize;
                }
            }

            if (_previousPageSize != RTDHelper.PageSize)
            {
                ClearSymbols4AllFeeds();
                _previousPage = 0;
                _page = 1;
                GetSymbolByPage();
            }

        }

        /// <summary>
        /// Fetches only when the page moved, then updates the "page / total" label.
        /// </summary>
        private void GetSymbolByPage()
        {
            if (_page != _previousPage)
            {
                timeSeries.Page = _page;
                GetSymbols(m_strFeedName);
                SetPageTotalPage();
            }
        }

        private void SetPageTotalPage()
        {
            LabelPageTotPage.Text = timeSeries.Page.ToString() + @" / " + RTDHelper.TotalNumOfPagesOfCurrentFeed.ToString();
        }

        /// <summary>
        /// Handles the end of a filtered or paged row fetch. Compared with the column handler, it
        /// does not rebuild the key boxes or the preview. The waiting bar is hidden in finally,
        /// whether or not the refresh threw.
        /// </summary>
        private void MTimeSeriesRetrieveSymbolsComplete(object sender, EventArgs e)
        {
            if (IsDisposed || Visible == false)
            {
                return;
            }

            try
            {
                UiControlsService.CreateTableSetDatasource4KeyValueList(FeedName, ref dt4KeyValues, ref dv4KeyValues, ref timeSeries);
                SetDatasource2KeyValuesList();
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                radWorkingBar.StopWaiting();
                radWorkingBar.Visible = false;
            }
            
            SetPageTotalPage();
        }


        /// <summary>
        /// Assigning null first makes the grid rebind to the view even if the same view is passed
        /// again.
        /// </summary>
        internal void UpdateSymbolGrid(RadListView grid, DataView dv)
        {
            grid.DataSource = null;
            grid.DataSource = dv;

            // get symbol count
            int rows = dv.Count;

        }


        private void GetSymbols(string feedName)
        {
            if (Feed.ValidFeedName(m_strFeedName))
            {
                radWorkingBar.Visible = true;
                radWorkingBar.StartWaiting();

                timeSeries.FeedName = feedName;
                timeSeries.RetrieveSymbolsStart();
            }
        }

        /// <summary>
        /// Drops the cached key values of every feed the service reports, so the next fetch for any
        /// feed is not taken from those cached values. A null feed list leaves the cache as it is.
        /// </summary>
        private void ClearSymbols4AllFeeds()
        {
            var feeds = timeSeries.GetFeeds();
            if (feeds == null)
            {
                return;
            }
            foreach (var feed in feeds)
            {
                MemoryCacheHelper.ClearFeedKeyValuesFromCache(feed.Name);
            }
        }

        private void EnableAllNavigationButtons()
        {
            pBFirst.Enabled = true;
            pBPrevious.Enabled = true;
            pBNext.Enabled = true;
            pBLAST.Enabled = true;
        }

        /// <summary>
        /// First and Previous are disabled on page 1; the other buttons are enabled again before
        /// each move.
        /// </summary>
        private void pBFirst_Click(object sender, EventArgs e)
        {
            EnableAllNavigationButtons();
            pBFirst.Enabled = false;
            pBPrevious.Enabled = false;
            _previousPage = _page;
            _page = 1;
            if (_previousPage != _page)
            {
                GetSymbolByPage();
            }
        }

        /// <summary>
        /// The page is clamped at 1, so clicking Previous on page 1 leaves _page equal to
        /// _previousPage and no fetch happens.
        /// </summary>
        private void pBPrevious_Click(object sender, EventArgs e)
        {
            EnableAllNavigationButtons();
            _previousPage = _page;
            _page--;
            if (_page < 1)
            {
                _page = 1;
            }
            if (_page == 1)
            {
                pBFirst.Enabled = false;
                pBPrevious.Enabled = false;
            }
            if (_previousPage != _page)
            {
                GetSymbolByPage();
            }
        }

        /// <summary>
        /// The page is clamped to the shared page count. For example, with 3 pages, going from 2 to
        /// 3 fetches and disables Next and Last, while a click on 3 gives 4, which is clamped back
        /// to 3, so nothing is fetched.
        /// </summary>
        private void pBNext_Click(object sender, EventArgs e)
        {
            EnableAllNavigationButtons();
            _previousPage = _page;
            _page++;
            if (_page > RTDHelper.TotalNumOfPagesOfCurrentFeed)
            {
                _page = RTDHelper.TotalNumOfPagesOfCurrentFeed;
            }
            if (_page == RTDHelper.TotalNumOfPagesOfCurrentFeed)
            {
                pBNext.Enabled = false;
                pBLAST.Enabled = false;
            }
            if (_previousPage != _page)
            {
                GetSymbolByPage();
            }
        }

        private void pBLAST_Click(object sender, EventArgs e)
        {
            EnableAllNavigationButtons();
            pBNext.Enabled = false;
            pBLAST.Enabled = false;
            _previousPage = _page;
            _page = RTDHelper.TotalNumOfPagesOfCurrentFeed; 
            if (_previousPage != _page)
            {
                GetSymbolByPage();
            }
        }

        /// <summary>
        /// Refetches the current page without the page-change check of GetSymbolByPage, as long as
        /// a feed is selected.
        /// </summary>
        private void pbRefreshOne_Click(object sender, EventArgs e)
        {
            try
            {
                if (radDropDownListFeeds.SelectedIndex < 0)
                {
                    return;
                }
                timeSeries.Page = _page;
                GetSymbols(m_strFeedName);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } 
        }

        /// <summary>
        /// Drops the cached key values of every feed, then refetches the current feed's page the
        /// same way as the single refresh.
        /// </summary>
        private void pbRefreshAll_Click_1(object sender, EventArgs e)
        {
            ClearSymbols4AllFeeds();
            pbRefreshOne_Click(sender, e);
        }  
    }
}
