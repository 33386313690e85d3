/*
 * Turns a flat list of RootPreviewItem rows into a tree of request groups. Runs of adjacent rows
 * with the same feed become PreviewItemFeedGroup objects, and runs with the same root inside them
 * become PreviewItemRootGroup objects. Each root run is cleaned along the way: insertTimes rows
 * are reduced to one placed before the first meta-column row or at the end, and repeated rows for
 * the same column are thinned by NumOfDates4Cs. RootPreviewItem fills its symbols, feed and
 * selected column and loads the feed's column list, and its comparison methods decide the
 * grouping.
 */
using SelraVik.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SelraVik.Class
{
    /// <summary>
    /// merge PreviewItems
    /// 1. group ajacent rows of the same root.feed in a preview to a group
    /// 2. remove the rows about insertTimes
    /// 3. if there are insertTimes rows related to these roots, put only one insertTimes row before the first meta column, otherwise, put one insertTimes row at the last col.
    /// </summary>
    public class PreviewItemAssembly
    {
        public PreviewItemAssembly()
        {
            groups = new List<PreviewItemFeedGroup>();
        }
        /// <summary>
        /// NumOfDates4Cs is assigned before AssemblePreviewItems because MergeAdjacentSameCol reads
        /// it during assembly.
        /// </summary>
        public PreviewItemAssembly(List<RootPreviewItem> items, int NumOfDates4Cs)
        {
            this.NumOfDates4Cs = NumOfDates4Cs;
            groups = new List<PreviewItemFeedGroup>();
            AssemblePreviewItems(items);
        }
        public List<PreviewItemFeedGroup> groups { get; set; }
        /// <summary>
        /// Stays 1 for the parameterless constructor; at 1, MergeAdjacentSameCol drops nothing,
        /// since every count is divisible by one.
        /// </summary>
        private int NumOfDates4Cs = 1;
        /// <summary>
        /// The nested lists run from feed group to root run to row; the steps are split, then clean
        /// each root run, then wrap each feed-level list and append it to groups.
        /// </summary>
        void AssemblePreviewItems(List<RootPreviewItem> items)
        {
            //split all preview items to groups
            List<List<List<RootPreviewItem>>> splittedItems = SplitPreviewItemsByFeedRoot(items);
            //merge preview items to be fewer groups, each as a request 
            List<List<List<RootPreviewItem>>> mergedItems = MergeItems(splittedItems);

            //each as a request
            foreach (var feedGroups in mergedItems)
            {
                //add this feed as a group
                PreviewItemFeedGroup feedGroup = new PreviewItemFeedGroup(feedGroups);
                this.groups.Add(feedGroup);
            }
        }

        /// <summary>
        /// Walks the rows once, comparing each with the one before it. A feed change opens a new
        /// feed group and root run; a root change within the same feed opens only a new root run.
        /// Example: F1/A, F1/A, F1/B, F2/A gives [[[A, A], [B]], [[A]]]. Rows with a blank feed
        /// never share a feed, so each one becomes a feed group of its own.
        /// </summary>
        private List<List<List<RootPreviewItem>>> SplitPreviewItemsByFeedRoot(List<RootPreviewItem> items)       
        {
            List<List<List<RootPreviewItem>>> groups = new List<List<List<RootPreviewItem>>>();//完全分割的结果是一个root+feed+column是一个分组（column包含同CME-QC-root+同CME feed+column），但此处只以root+feed分组

            // Returning early for an empty list keeps the items[0] access below valid.
            if (items.Count <= 0){
                return groups;
            }

            var feedGroup = new List<List<RootPreviewItem>>();
            groups.Add(feedGroup);

            var symbolGroup = new List<RootPreviewItem>();
            feedGroup.Add(symbolGroup);

            symbolGroup.Add(items[0]);    //add first root+feed

            for (int i = 1; i < items.Count; i++)
            {
                RootPreviewItem item = items[i];
                RootPreviewItem preItem = items[i - 1];

                if (item.ShareSameFeed(preItem)){   //group by feedname as key                   
                    if (item.ShareSameSymbol(preItem)){  //if same symbol/KeyValueStr, group together
                        symbolGroup.Add(item);                        
                    } else   //if different symbols, open a new group
                    {
                        symbolGroup = new List<RootPreviewItem>();
                        symbolGroup.Add(item);
                        feedGroup.Add(symbolGroup);
                    }
                }
                else
                {                                      
                   // if different feed, create a new group
                    feedGroup = new List<List<RootPreviewItem>>();
                    groups.Add(feedGroup);

                    symbolGroup = new List<RootPreviewItem>();
                    feedGroup.Add(symbolGroup);

                    symbolGroup.Add(item);
                }                
            }

            return groups;
        }

        /// <summary>
        /// Keeps the feed and root structure unchanged and only replaces each root run with its
        /// cleaned version; null or empty input gives an empty list.
        /// </summary>
        private List<List<List<RootPreviewItem>>> MergeItems(List<List<List<RootPreviewItem>>> splittedItems)
        {
            List<List<List<RootPreviewItem>>> mergedGroups = new List<List<List<RootPreviewItem>>>();
            if (splittedItems == null || splittedItems.Count == 0)
            {
                return mergedGroups;
            }

            foreach (List<List<RootPreviewItem>> splittedItem in splittedItems)
            {
                var mergedGroup = new List<List<RootPreviewItem>>();
                mergedGroups.Add(mergedGroup);

                //foreach group is the same feed
                foreach (var row in splittedItem)
                {
                    List<RootPreviewItem> items = MergeItems(row);
                    mergedGroup.Add(items);
                }
            }
            return mergedGroups;
        }

        /// <summary>
        /// Pulls every insertTimes row out of the run and puts a single one back, before the first
        /// meta-column row or at the end. Example: a, insertTimes, b, meta, insertTimes becomes a,
        /// b, insertTimes, meta. The result then goes through MergeAdjacentSameCol.
        /// </summary>
        private List<RootPreviewItem> MergeItems(List<RootPreviewItem> splittedItems)
        {
            List<RootPreviewItem> newGroup = new List<RootPreviewItem>();

            //remove insertTimes columns, and delete the last insertTimes
            bool bHasInsertTime = false;
            RootPreviewItem insertTimeRow = null;
            foreach (var row in splittedItems)
            {
                if (row.SelectedInserTimesCol())
                {
                    bHasInsertTime = true;
                    // Overwritten on each match, so the row put back is the last insertTimes row
                    // in the run.
                    insertTimeRow = row;
                }
                else
                {
                    newGroup.Add(row);
                }
            }
            if (bHasInsertTime)   //if this feed has insertTimes column, add insertTimes back
            {
                int iMetaIndex = -1;   //find first meta column
                for(int i = 0; i < newGroup.Count; i++)
                {
                    if (newGroup[i].SelectedMetaCol())
                    {
                        iMetaIndex = i;
                        break;
                    }
                }

                if (iMetaIndex >=0 ) //if found  mcd_* meta columns
                {
                    newGroup.Insert(iMetaIndex, insertTimeRow);
                }
                else
                {
                    newGroup.Add(insertTimeRow);
                }
            }

            newGroup = MergeAdjacentSameCol(newGroup, this.NumOfDates4Cs);

            return newGroup;
        }

        /// <summary>
        /// Within each run of adjacent rows sharing feed, roots and selected column, keeps only the
        /// rows at positions 0, DateNum, 2*DateNum and so on, counted from the start of that run.
        /// Example: DateNum 10 and a run of 12 such rows keeps positions 0 and 10. Nothing is
        /// dropped when DateNum is 0 or less, or when the whole group has no more rows than
        /// DateNum.
        /// </summary>
        private List<RootPreviewItem> MergeAdjacentSameCol(List<RootPreviewItem> newGroup, int DateNum)
        {
            //去掉ajacent重复
            var keptItems = new List<RootPreviewItem>();

            int iCount = 0;    //count the number of seperate selected dates for one column: 1 or 10 
            int i1 = 0;
            foreach (RootPreviewItem item1 in newGroup)
            {
                if (i1 > 0)
                {
                    // Compares with the previous row of the input, not the previous kept row, so
                    // skipped rows still extend the run.
                    RootPreviewItem preItem = newGroup[i1 - 1];
                    if (item1.ShareSameRootCol(preItem))
                    {
                        iCount++;
                    }
                    else
                    {
                        iCount = 0;
                    }

                    if (DateNum > 0 && iCount % DateNum != 0 && newGroup.Count > DateNum)
                    {
                        i1++;
                        continue;
                    }
                }

                keptItems.Add(item1);
                i1++;
            }

            newGroup = keptItems;
            return newGroup;
        }


        /// <summary>
        /// Flattens feed groups, root groups and rows in order, giving the cleaned rows rather than
        /// the list passed to the constructor.
        /// </summary>
        public List<RootPreviewItem> GetAllPreviewItems()
        {
            List<RootPreviewItem> items = new List<RootPreviewItem>();
            foreach (var feedGroup in this.groups)
            {
                foreach (var g in feedGroup.groups)
                {
                    foreach (RootPreviewItem item in g.items)
                    {
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Key is the feed name and Value the root name of the first root group. With no groups, or
        /// none under the first feed group, both are null from the default KeyValuePair.
        /// </summary>
        public KeyValuePair<string, string> GetFirstFeedRootName()
        {
            if (groups.Count <= 0 || groups[0].groups.Count <= 0)
            {
                return new KeyValuePair<string,string>();
            }

            return new KeyValuePair<string, string>(groups[0].groups[0].feedName, groups[0].groups[0].rootName );
        }

        /// <summary>
        /// True when any assembled row is flagged as a function row, such as one that Initialize
        /// built with both feed and root blank.
        /// </summary>
        public bool ContainsFormulas()
        {
            return GetAllPreviewItems().Any(o => o.BasketRowIsFunction);
        }
    }

    /* one rest request data */
    public class PreviewItemFeedGroup
    {
        PreviewItemFeedGroup(){}   //hide
        /// <summary>
        /// Takes the feed name from the first root group and leaves it empty when the list is
        /// empty.
        /// </summary>
        public PreviewItemFeedGroup(List<PreviewItemRootGroup> rootGroups)
        {
            groups = rootGroups;
            feedName = "";
            if (rootGroups.Count > 0)
            {
                feedName = rootGroups[0].feedName;
            }
        }
        /// <summary>
        /// Wraps each root run in a PreviewItemRootGroup in order; the feed name follows the same
        /// first-group rule.
        /// </summary>
        public PreviewItemFeedGroup(List<List<RootPreviewItem>> feedItems)
        {
            groups = new List<PreviewItemRootGroup>();

            foreach (var rootItems in feedItems)
            {
                PreviewItemRootGroup group = new PreviewItemRootGroup(rootItems);
                groups.Add(group);
            }

            feedName = "";
            if (groups.Count > 0)
            {
                feedName = groups[0].feedName;
            }
        }


        public string feedName { get; set; }
        public List<PreviewItemRootGroup> groups { get; set; }
    }

    /* one feed's data, many root's data. one root is a request */
    public class PreviewItemRootGroup
    {
        PreviewItemRootGroup() { }
        /// <summary>
        /// rootName is the first row's BasketRowSymbolFunctionData, which Initialize sets to the
        /// joined root keys, or to the column text for function rows. IncludeInsertTimes is true
        /// when any row has insertTimes selected; for runs produced by MergeItems there is at most
        /// one such row.
        /// </summary>
        public PreviewItemRootGroup(List<RootPreviewItem> rootItems)
        {
            items = rootItems;
            rootName = "";
            feedName = "";
            if (rootItems.Count > 0){
                rootName = rootItems[0].BasketRowSymbolFunctionData;
                feedName = rootItems[0].FeedName;
            }
            IncludeInsertTimes = false;
            foreach (var Item in rootItems)
            {
                if (Item.SelectedInserTimesCol())
                {
                    IncludeInsertTimes = true;
                    break;
                }
            }
        }
        public Boolean IncludeInsertTimes{ get; set; }

        public string feedName { get; set; }
        public string rootName { get; set; }
        public List<RootPreviewItem> items { get; set; }
    }

    /// <summary>
    /// A preview row tied to one feed and a set of root keys, holding the Email and Password values
    /// that its column and metadata lookups pass on.
    /// </summary>
    public class RootPreviewItem : PreviewItem
    {
        private RootPreviewItem() { }

        /// <summary>
        /// Used for JSON deserialization; unlike the other public constructors, it does not load
        /// the feed's column list.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public RootPreviewItem(string Root, string Description, string FeedName, string column, string Email, string Password)
        {
            Initialize(Root, Description, FeedName, column, Email, Password);
            this.SelectedColumnText = column;    //设置此值，使得选中feed时，不因默认selectcolumn=null而选中第一个column，从而产生requqest。
        }
        /// <summary>
        /// Builds an empty row: with feed and root blank, Initialize marks it a function row, and
        /// the column setup clears its column lists.
        /// </summary>
        public RootPreviewItem(string Email, string Password)
        {
            string FeedName = "";
            string Root = "";
            string Description = "";
            string column = "";

            Initialize(Root, Description, FeedName, column, Email, Password);
            this.SelectedColumnText = column;                           //设置此值，使得选中feed时，不因默认selectcolumn=null而选中第一个column，从而产生requqest。
            SetColumnsbySelectedColumnText(FeedName);       //供List查询
        }

        /// <summary>
        /// A given column stays selected; a blank one makes SetColumnsbySelectedColumnText pick the
        /// default column.
        /// </summary>
        public RootPreviewItem(RootObj rootObj, string column, string Email, string Password)
        {
            string FeedName = rootObj.Feed;

            string Root = rootObj.Root;
            string Description = rootObj.Description;
            Initialize(Root, Description, FeedName, column, Email, Password);
            SelectedColumnText = column;    //设置此值，使得选中feed时，不因默认selectcolumn=null而选中第一个column，从而产生requqest。
            SetColumnsbySelectedColumnText(FeedName);
        }

        /// <summary>
        /// Always starts with no column, so the default column gets selected when the feed is not
        /// blank.
        /// </summary>
        public RootPreviewItem(FavoriteSymbol symbol, string Email, string Password)
        {
            string FeedName = symbol.SymbolListRowFeed;
            string Root = symbol.SymbolListRowValue;
            string Description = symbol.SymbolListRowDescription;
            string column = "";

            Initialize(Root, Description, FeedName, column, Email, Password);
            SelectedColumnText = column;    //设置此值，使得选中feed时，不因默认selectcolumn=null而选中第一个column，从而产生requqest。
            SetColumnsbySelectedColumnText(FeedName);
        }

        /// <summary>
        /// The root is stored as the only key of BasketRowSymbols (no key when blank) before
        /// KeyValueStr is read, since that property is built from those keys; root X gives
        /// KeyValueStr X. A row with both feed and root blank becomes a function row whose function
        /// data is the column text instead.
        /// </summary>
        void Initialize(string Root, string Description, string FeedName, string column, string Email, string Password)
        {
            Dictionary<string, string> RootDict = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(Root))
            {
                RootDict[Root] = Root;
            }
            this.BasketRowSymbols = RootDict;
            this.Email = Email;
            this.Password = Password;
            this.Description = Description;
            this.FeedName = FeedName;
            this.BasketRowSymbolFunctionData = this.KeyValueStr;

            if (string.IsNullOrWhiteSpace(FeedName) && string.IsNullOrWhiteSpace(Root))
            {
                this.BasketRowIsFunction = true;
                this.BasketRowSymbolFunctionData = column;
            }
            else
            {
                this.BasketRowIsFunction = false;
            }

            this.PreCurrencyText = "";
            this.PreUnitText = "";
        }
        /// <summary>
        /// Runs the base copy first, then copies the symbols into a new dictionary so that later
        /// changes to one row's symbols do not show in the other.
        /// </summary>
        public RootPreviewItem(RootPreviewItem item) : base(item)
        {
            this.BasketRowSymbols = new Dictionary<string, string>();
            foreach (var kv in item.BasketRowSymbols)
            {
                this.BasketRowSymbols[kv.Key] = kv.Value;
            }

            this.Email = item.Email;
            this.Password = item.Password;
            this.Description = item.Description;
            this.FeedName = item.FeedName;
            this.BasketRowSymbolFunctionData = item.BasketRowSymbolFunctionData;
            this.BasketRowFunctionLetter = item.BasketRowFunctionLetter; 
            this.PreCurrencyText = item.PreCurrencyText;
            this.PreUnitText = item.PreUnitText;
        }
 
        public string Email { get; set; }
        public string Password { get; set; }
        
        ///确定下拉列表及选中的研究项目
        public void SetColumnsbySelectedColumnText(string feedName)
        {
            // A blank feed clears the column lists and the selection. Otherwise the feed's
            // metadata is fetched first, then the columns are built, then the stored
            // SelectedColumnText is reapplied or the default is chosen; constructors therefore set
            // SelectedColumnText before calling this.
            if (string.IsNullOrWhiteSpace(feedName))
            {
                this.Columns = new List<FeedFields>();
                this.SelectedColumns = new List<FeedFields>();
                this.SelectedColumnText = "";
                return;
            }

            Services.FeedDataService.GetFeedMetaDataParse(feedName, Email, Password);                 //更新下拉列表
            this.Columns = GetAllColumnsForFeed(feedName);

            //选中的两处目的：
            //①根据column的选择，下载数据。
            //②grid上显示选中列。
            string selectedColumnText = this.SelectedColumnText;     //XML文件中加载的选中列
            if (string.IsNullOrWhiteSpace(selectedColumnText))
            {
                SetDefaultSelectedCol();
            }
            else
            {
                SetSelectedCol(selectedColumnText);
            }

        }
        /// <summary>
        /// The order is feed columns, then the insertTimes column, then the meta columns. This
        /// matches MergeItems placing the insertTimes row before the first meta row, and AddNextCol
        /// walks this same order.
        /// </summary>
        private List<FeedFields> GetAllColumnsForFeed(string feedName)    //要自定义一个所有字段的FeedFields。
        {            
            List<FeedFields> cols = new List<FeedFields>();
            AddBasketColumns(cols, feedName);      //PreviewItem中的方法
            AddInsertTimesColumn(cols);     //PreviewItem中的方法
            AddBasketMetaColumns(cols);     //RootPreviewItem中的方法

            return cols;
        }
        void AddBasketMetaColumns(List<FeedFields> basketColumns)
        {
            //mcd_deliverystartdate, mcd_deliveryenddate, mcd_expirationdate
            List<FeedFields> allMcdCols = new List<FeedFields>();
            allMcdCols.Add(FeedFields.InstantiateMetaColumn("mcd_deliverystartdate"));
            allMcdCols.Add(FeedFields.InstantiateMetaColumn("mcd_deliveryenddate"));
            allMcdCols.Add(FeedFields.InstantiateMetaColumn("mcd_expirationdate"));
            foreach (FeedFields ff in allMcdCols)
            {
                basketColumns.Add(ff);
            }
        }

        public string PreCurrencyText { get; set; }
        public string PreUnitText { get; set; }

        /// <summary>
        /// The two metadata overrides differ only in the cache key suffix passed to
        /// GetMetaDataForRoot.
        /// </summary>
        protected override void SetMetaCurrency(string email, string password)
        {
            this.MetaCurrency = GetMetaDataForRoot(this, "_ROOT_CURRENCY", email, password);
        }
        protected override void SetMetaUnit(string email, string password)
        {
            this.MetaUnit = GetMetaDataForRoot(this, "_ROOT_UOM", email, password);
        }
        /// <summary>
        /// Returns an empty string for a null row, a blank feed or no roots. Otherwise it reads the
        /// cache entry keyed by feed, roots and suffix. On a miss it runs MpCurveGetMetaData
        /// synchronously and reads the same key again, returning an empty string if the entry is
        /// still absent.
        /// </summary>
        static String GetMetaDataForRoot(RootPreviewItem row, string metaCacheSuffix, string email, string password)
        {
            if (row == null)
            {
                return "";
            }

            string feedName = row.FeedName;
            string rootsStr = row.KeyValueStr;

            if (String.IsNullOrWhiteSpace(feedName))
            {
                return "";
            }
            if (String.IsNullOrWhiteSpace(rootsStr))
            {
                return "";
            }


            Object cache = MIMICShared.MemoryCacheHelper.GetRootMetaDataCache(feedName, rootsStr, metaCacheSuffix);      //缓存中是否存在此currency
            if (cache == null)                                                                          //不存在则查询
            {
                MpCurveGetMetaData query = new MpCurveGetMetaData(row, email, password);
                query.QuerySynchronously();
                cache = MIMICShared.MemoryCacheHelper.GetRootMetaDataCache(feedName, rootsStr, metaCacheSuffix);
            }

            if (cache == null)
            {
                return "";
            }
            else
            {
                return cache.ToString();                      //使缓存中的currency写入表格
            }
        }

        /// <summary>
        /// For a function row this also overwrites SelectedColumnText with the function data, and
        /// the change stays on the row; the tuple holds feed, joined roots and selected column.
        /// </summary>
        public override System.Tuple<string,string,string> GetReferenceInfo()
        {
            if (this.BasketRowIsFunction)
            {
                this.SelectedColumnText = this.BasketRowSymbolFunctionData;    //KeyValueStr不同。
            }
            return new Tuple<String, String, String>(this.FeedName, this.KeyValueStr, this.SelectedColumnText);
        }

        /// <summary>
        /// Blank feed names never match, not even each other, which keeps function rows in separate
        /// feed groups; other feed names are compared ignoring case.
        /// </summary>
        public bool ShareSameFeed(RootPreviewItem other)
        {
            if (other == null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(FeedName) || string.IsNullOrWhiteSpace(other.FeedName))
            {
                return false;
            }

            return string.Equals(FeedName, other.FeedName, StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Keys are joined with commas in dictionary order; rows built by Initialize have at most
        /// one key, so this is the root or an empty string.
        /// </summary>
        public string KeyValueStr{get{return string.Join(",", BasketRowSymbols.Keys);}}

        /// <summary>
        /// Equal only for another RootPreviewItem with the same feed, roots and selected column,
        /// each compared ignoring case; MergeAdjacentSameCol uses it to detect repeated column
        /// rows.
        /// </summary>
        public bool ShareSameRootCol(object other)
        {
            if (other == null)
            {
                return false;
            }

            RootPreviewItem otherItem = other as RootPreviewItem;
            if (otherItem == null)
            {
                return false;
            }

            return string.Equals(FeedName, otherItem.FeedName, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(KeyValueStr, otherItem.KeyValueStr, StringComparison.InvariantCultureIgnoreCase)
                 && string.Equals(SelectedColumnText, otherItem.SelectedColumnText, StringComparison.InvariantCultureIgnoreCase);
        }

    }
}
