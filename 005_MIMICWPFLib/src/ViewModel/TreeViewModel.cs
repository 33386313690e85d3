/*
 * View model for the relation tree tab. It loads the top-level relations from the relation-info
 * service and builds tree nodes from them on the UI dispatcher. It also tracks a Shift/Ctrl
 * multi-selection and pushes the selected relations to the basket. BuildRoot (asynchronous) and
 * BuildRootSync both request the TopRelation entry and finish in BuildRootCompleteUIThread, which
 * repopulates RootItems. SelectedItemChanged keeps _selectedItems in step with each node's
 * IsSelected flag, and BulkAddToBasket publishes the addable part of that selection through the
 * event aggregator. A LocateRelationInTree aggregator event activates this tab and is relayed to
 * LocateRelationInTreeEvent subscribers; application shutdown drops those subscribers.
 */
namespace MIMICWPFLib.ViewModel
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Windows.Threading;

    using Infrastructure;

    using MIMICShared;
    using MIMICShared.Model;
    using MIMICShared.Services;

    using Microsoft.Practices.Composite.Events;
    using Unity;

    using Model;

    using Utilities;

    using MIMICShared.Images;

    public class TreeViewModel : ViewModelBase, ITabControl, ILocateItemInTreeViewModel
    {
        // ReSharper disable once InconsistentNaming
        private static readonly string TOP_RELATION = "TopRelation";

        public delegate void EventHandler<TEventArgs>(object sender, TEventArgs e) where TEventArgs : System.EventArgs;

        /// <summary>
        /// Raised with the located RelationItem as the sender and null event args, so handlers must
        /// read the item from sender.
        /// </summary>
        public event System.EventHandler LocateRelationInTreeEvent;
        /// <summary>
        /// Full names gathered by GetRelationLiteItem during a bulk add; it is cleared at the start
        /// of each BulkAddToBasket and also serves as the lock object in RelPackCompleteCallback.
        /// </summary>
        private readonly List<string> _relInfoList = new List<string>();
        /// <summary>
        /// The current multi-selection, kept matching each node's IsSelected flag by
        /// SelectedItemChanged, ClearSelection and SelectItemsWithShift.
        /// </summary>
        private readonly List<TreeModelBase> _selectedItems = new List<TreeModelBase>();
        private IUnityContainer unityContainer;
        private ColumnDataViewModel _columnDataViewModel;
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Gates the basket actions: AddToBasket and BulkAddToBasket return immediately while it is
        /// false.
        /// </summary>
        protected bool _displayGOContextMenu;
        private ObservableCollection<TreeModelBase> _rootItems;

        private bool _showProgress;

        private string _errorMsg;

        private TreeModelBase _selectedItem;
        private TreeModelBase _lastSelectedNode;
        /// <summary>
        /// Anchor for Shift range selection. It is set by plain and Ctrl clicks, and by a Shift
        /// click when no anchor exists yet.
        /// </summary>
        private TreeModelBase _fromItemForShift;

        /// <summary>
        /// RootItems must exist before BuildRoot runs, because its completion clears and refills
        /// the collection. ShowProgress starts true and is turned off when the root load fails or
        /// produces a node.
        /// </summary>
        public TreeViewModel(IUnityContainer container)
        {
            unityContainer = container;
            eventAggregator = unityContainer.Resolve<IEventAggregator>();
            this.ShowProgress = true;
            ErrorMessage = string.Empty;
            this.RootItems = new ObservableCollection<TreeModelBase>();
            this.Notification = (NotificationViewModel)unityContainer.Resolve<INotificationViewModel>();
            this.BuildRoot();
            this._columnDataViewModel = unityContainer.Resolve<ColumnDataViewModel>();
            this.eventAggregator.GetEvent<LocateRelationInTree>().Subscribe(OnLocateRelationInTree);

            // This clears LocateRelationInTreeEvent; ViewModelBase separately clears
            // PropertyChanged in its own shutdown handler.
            EventUtils.OnApplicationShutdown += this.Shutdown;
        }

        /// <summary>
        /// Disconnect event bindings to release references and avoid memory leaks.
        /// </summary>
        private void Shutdown(object sender, System.EventArgs eventArgs)
        {
            this.LocateRelationInTreeEvent = null;
        }

        /// <summary>
        /// Activates this tab in the main window, matched by Header, and then relays the item to
        /// LocateRelationInTreeEvent subscribers, if there are any.
        /// </summary>
        private void OnLocateRelationInTree(RelationItem item)
        {
            // Set the active tab if this is in the main window.
            WPFHelper.MainWinViewModel.Tabs.SetActiveTab(this.Header);
            if (this.LocateRelationInTreeEvent != null)
            {
                this.LocateRelationInTreeEvent(item, null);
            }
        }

        public virtual bool DisplayGOContextMenu
        {
            get
            {
                return _displayGOContextMenu;
            }

            set
            {
                // Assigning the same value returns early, so no change notification is raised for
                // a no-op.
                if (_displayGOContextMenu == value)
                {
                    return;
                }

                _displayGOContextMenu = value;
                OnPropertyChanged("DisplayGOContextMenu");
            }
        }

        public NotificationViewModel Notification { get; set; }

        /// <summary>
        /// Only lowers the visibility flag; the notification view model itself is kept.
        /// </summary>
        public void CloseNotificationBar()
        {
            this.Notification.ShowNotificationBar = false;
        }

        /// <summary>
        /// Gets/Sets a collection of child project view models.
        /// </summary>
        public ObservableCollection<TreeModelBase> RootItems
        {
            get
            {
                return _rootItems;
            }

            set
            {
                _rootItems = value;
                OnPropertyChanged("RootItems");
            }
        }

        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        public IRelInfoService RelService
        {
            get
            {
                return unityContainer.Resolve<IRelInfoService>();
            }
        }

        public bool ShowProgress
        {
            get
            {
                return _showProgress;
            }

            // Notifies on every assignment, even when the value is unchanged.
            set
            {
                _showProgress = value;
                OnPropertyChanged("ShowProgress");
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMsg;
            }

            set
            {
                _errorMsg = value;
                OnPropertyChanged("ErrorMessage");
                // HasError is computed from _errorMsg, so it is re-announced whenever the message
                // changes.
                OnPropertyChanged("HasError");
            }
        }

        public bool HasError
        {
            get
            {
                return !string.IsNullOrEmpty(_errorMsg);
            }
        }

        /// <summary>
        /// Null models are ignored; otherwise the node loads its own children through RelService.
        /// </summary>
        public void RetrieveChildRels(TreeModelBase model)
        {
            if (model == null)
            {
                return;
            }
            model.BuildChildren(this.RelService);
        }

        /// <summary>
        /// Add a single relation to basket.
        /// </summary>
        /// <param name="model">
        /// The model.
        /// </param>
        public virtual void AddToBasket(TreeModelBase model)
        {
            // Only relevant for WPF Explore, can be added to basket from excel
            if (!DisplayGOContextMenu)
            {
                return;
            }

            if (model == null)
            {
                return;
            }
            model.AddToBasket(unityContainer);
        }

        /// <summary>
        /// Filters the live selection by each node's CanAddToBasket flag; it is re-evaluated on
        /// every enumeration.
        /// </summary>
        private IEnumerable<TreeModelBase> CanBeAddedList
        {
            get
            {
                return SelectedItems.Where(item => item.CanAddToBasket);
            }
        }

        public IEnumerable<relInfo> CanBeAddedRelList
        {
            get
            {
                return CanBeAddedList.Select(treemodel => treemodel.Relation);
            }
        }

        /// <summary>
        /// Bulk add selected relations to basket.
        /// </summary>
        public void BulkAddToBasket()
        {
            // Only relevant for WPF Explore, can be added to basket from excel
            if (!DisplayGOContextMenu)
            {
                return;
            }

            // _relInfoList is reset here and refilled by GetRelationLiteItem for each addable
            // node.
            var relItems = new List<RelationItemWColumnName>();
            _relInfoList.Clear();

            foreach (TreeModelBase treeModelBase in CanBeAddedList)
            {
                RelationItemWColumnName relationLiteItem = GetRelationLiteItem(treeModelBase);

                // Nodes whose relation or relation path is null are skipped instead of being
                // published.
                if (relationLiteItem == null)
                {
                    continue;
                }

                relItems.Add(relationLiteItem);
            }

            // The list is published even when it is empty, for example when no selected node can
            // be added.
            this.eventAggregator.GetEvent<AddBulkToBasket>().Publish(relItems);
        }

        /// <summary>
        /// Returns null unless the node has a relation with a path. A ColumnTreeModel node also
        /// passes its Name as the column name. Each accepted node's full name is appended to
        /// _relInfoList, and this method never clears that list itself.
        /// </summary>
        public RelationItemWColumnName GetRelationLiteItem(TreeModelBase treeModelBase)
        {
            if (treeModelBase.Relation != null && treeModelBase.Relation.path != null)
            {
                var relationItem = Helper.RelFullName(treeModelBase.Relation);
                this._relInfoList.Add(relationItem);
                
                // ReSharper disable once InvertIf
                if (treeModelBase is ColumnTreeModel)
                {
                    var columnTreeModel = treeModelBase as ColumnTreeModel;
                    return new RelationItemWColumnName(columnTreeModel.Relation.name, treeModelBase.Relation.desc, treeModelBase.Relation.path, columnTreeModel.Name);
                }

                return new RelationItemWColumnName(treeModelBase.Relation.name, treeModelBase.Relation.desc, treeModelBase.Relation.path);
            }

            return null;
        }

        private RelInfoComplete GetRelInfoComplete(relInfo rel)
        {
            if (rel == null)
            {
                return null;
            }

            // Every parameter starts empty, and the completion callback is called directly with
            // the relation already in hand.
            var relparams = new RelParams { BaseUnit = string.Empty, ColumnName = string.Empty, Currency = string.Empty, TimeUnit = string.Empty };
            var rel2 = new RelInfoComplete(this.unityContainer, relparams, rel.name);
            rel2.RelInfoCompleteCallback(rel);
            return rel2;
        }

        /// <summary>
        /// Each error-free relation in the pack is wrapped as a RelInfoComplete and added to the
        /// basket view model. Entries carrying an ErrorMsg are skipped, and a null pack returns
        /// with nothing added.
        /// </summary>
        public void RelPackCompleteCallback(relInfoPack relPack)
        {
            var error = new StringBuilder();
            if (relPack == null)
            {
                error.AppendLine("Unable to get relation metadata from service.");
                error.AppendLine("Possible reasons - connectivity, service failure");
                return;
            }

            // Locking _relInfoList means concurrent calls of this callback run one at a time.
            lock (this._relInfoList)
            {
                foreach (relInfo relInfo in relPack.RelInfo)
                {
                    if (!string.IsNullOrEmpty(relInfo.ErrorMsg))
                    {
                        error.AppendLine(relInfo.ErrorMsg);
                    }
                    else
                    {
                        RelInfoComplete rel = this.GetRelInfoComplete(relInfo);
                        this.unityContainer.Resolve<IViewProxy>().BasketViewModel.AddSingleItemUI(rel);
                    }
                }
            }
        }

        /// <summary>
        /// Build the root level nodes for the tree view.
        /// </summary>
        public void BuildRoot()
        {
            // Asks for the description, path and children of the top relation; the children become
            // the root nodes.
            var reqData = new RelInfoRequestData
            {
                ShowDescription = true,
                ShowPath = true,
                ShowChildren = true
            }; 
            // Make sure we only bring back required properties
            this.RelService.GetRelInfo(TOP_RELATION, reqData, this.BuildRootComplete);
        }

        /// <summary>
        /// Synchronous form of BuildRoot, used by the tree refresh: the root nodes are rebuilt
        /// before the caller re-opens the selected path.
        /// </summary>
        public void BuildRootSync()
        {
            var reqData = new RelInfoRequestData
            {
                ShowDescription = true,
                ShowPath = true,
                ShowChildren = true
            };
            // Blocks until the service replies. Only the first entry of the pack is used, and a
            // null or empty pack leaves the tree unchanged.
            relInfoPack pack = this.RelService.GetRelInfoSync(TOP_RELATION, reqData);
            if (pack != null && pack.RelInfo != null && pack.RelInfo.Count > 0)
            {
                this.BuildRootCompleteSync(pack.RelInfo[0]);
            }
        }

        public void BuildRootCompleteSync(relInfo info)
        {
            // Unlike the asynchronous path, an erroring or null info is ignored here, so
            // ErrorMessage and ShowProgress are left as they are.
            if (info != null && string.IsNullOrEmpty(info.ErrorMsg))
            {
                if (this.UIThread != null)
                {
                    // Invoke waits for the dispatcher, so RootItems has been rebuilt by the time
                    // this method returns.
                    this.UIThread.Invoke(new System.Action<relInfo>(this.BuildRootCompleteUIThread), info);
                }
            }
        }

        public Dispatcher UIThread
        {
            get
            {
                // Looked up in the container on each access. If the result is not a Dispatcher it
                // is null, and callers then skip the update entirely.
                return this.unityContainer.Resolve(typeof(Dispatcher)) as Dispatcher;
            }
        }

        public void BuildRootComplete(relInfo info)
        {
            if (this.UIThread != null)
            {
                // BeginInvoke queues the node build on the dispatcher and returns at once.
                this.UIThread.BeginInvoke(new System.Action<relInfo>(this.BuildRootCompleteUIThread), info);
            }
        }

        /// <summary>
        /// RootItems is an ObservableCollection, so it is changed only here, through the
        /// dispatcher. A null info or an ErrorMsg sets ErrorMessage and hides progress, leaving the
        /// existing root items untouched.
        /// </summary>
        private void BuildRootCompleteUIThread(relInfo info)
        {
            if (info == null)
            {
                ErrorMessage = "Error retrieving data from server";
                ShowProgress = false;
                return;
            }
            
            if (!string.IsNullOrEmpty(info.ErrorMsg))
            {
                ErrorMessage = info.ErrorMsg;
                ShowProgress = false;
                return;
            }

            // Clearing first makes a repeated load replace the root nodes instead of appending to
            // them.
            RootItems.Clear();

            var futuresRoots = new ObservableCollection<TreeModelBase>();
            foreach (relInfo child in info.children)
            {
                // Exclude internal project relations
                if (child.type == RelType.PROJECT && child.name.ToLower().EndsWith(".internal"))
                {
                    continue;
                }

                TreeModelBase category;
                // Category, project and historical-project nodes go straight into RootItems.
                // Futures categories and plain relations are held back so they come after all of
                // those. Any other type produces no node.
                switch (child.type)
                {
                    case RelType.CATEGORY:
                    case RelType.PROJECT:
                    case RelType.HISTORICAL_PROJECT:
                        category = new CategoryTreeModel(child, UIThread);
                        RootItems.Add(category);
                        break;
                    case RelType.FUTURES_CATEGORY:
                        category = new FuturesTreeModel(child, UIThread);
                        futuresRoots.Add(category);
                        break;
                    case RelType.RELATION:
                        category = new RelationTreeModel(child, UIThread);
                        futuresRoots.Add(category);
                        break;
                }
                // Progress is hidden as soon as the first child is processed; if there are no
                // children, it stays visible.
                ShowProgress = false;
            }

            // Add in the futures once all other entries are loaded
            // Since we cannot add to both RootItems and futuresRoots to have them in order.
            foreach (var item in futuresRoots)
            {
                RootItems.Add(item);
            }
        }

        /// <summary>
        /// OnLocateRelationInTree uses this same value to find and activate the tab.
        /// </summary>
        public string Header
        {
            get { return AddinConstants.TREE_TAB_HEADER; }
        }

        public bool IsVisible
        {
            get { return true; }
        }

        public string RefreshFilePath
        {
            get { return ImageHelper.RefreshFilePath; }
        }

        /// <summary>
        /// Folder refresh file path.
        /// </summary>
        public static string RefreshFolderFilePath
        {
            get { return ImageHelper.RefreshFolderFilePath; }
        }

        public TreeModelBase SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            // A value for the same relation, judged by TreeViewModelBase.SameRelation rather than
            // by reference, is ignored. A non-null new item passes its relation to the column data
            // view model. No change notification is raised.
            set
            {
                if (TreeViewModelBase.SameRelation(_selectedItem, value))
                {
                    return;
                }
                _selectedItem = value;

                if (value != null)
                {
                    this._columnDataViewModel.SetRelationInfo(value.Relation);
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it skip the IsSelected
        /// bookkeeping.
        /// </summary>
        public List<TreeModelBase> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
        }

        public TreeModelBase LastSelectedNode
        {
            get
            {
                return _lastSelectedNode;
            }
            // Moves the PropertyChanged subscription from the old node to the new one, so only the
            // current node's changes are forwarded. It then announces FullName and
            // NumberOfChildrenStr, which are read from this node.
            set
            {
                if (this._lastSelectedNode == value)
                {
                    return;
                }

                if (this._lastSelectedNode != null)
                {
                    this._lastSelectedNode.PropertyChanged -= LastSelectedNodePropertyChanged;
                }

                _lastSelectedNode = value;

                if (this._lastSelectedNode != null)
                {
                    this._lastSelectedNode.PropertyChanged += LastSelectedNodePropertyChanged;
                }

                OnPropertyChanged("FullName");
                OnPropertyChanged("NumberOfChildrenStr");
            }
        }

        private void LastSelectedNodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only NumberOfChildrenStr is forwarded; the node's other property changes are ignored
            // here.
            if (e.PropertyName != "NumberOfChildrenStr")
            {
                return;
            }

            OnPropertyChanged(e.PropertyName);
        }

        public string NumberOfChildrenStr
        {
            get
            {
                // An empty string is returned while no node has been selected.
                return this.LastSelectedNode != null ? this.LastSelectedNode.NumberOfChildrenStr : string.Empty;
            }
        }

        public string FullName
        {
            get
            {
                return this.LastSelectedNode != null ? this.LastSelectedNode.FullName : string.Empty;
            }
        }

        public void SelectedItemChanged(TreeModelBase selectedItem)
        {
            // Updated even for null, so FullName and NumberOfChildrenStr fall back to empty
            // strings.
            this.LastSelectedNode = selectedItem;
            if (selectedItem == null)
            {
                return;
            }

            if (Helper.IsShiftPressed)
            {
                // First Shift click with no anchor: this item becomes both the anchor and the only
                // selection.
                if (this._fromItemForShift == null)
                {
                    this.ClearSelection();
                    this._fromItemForShift = selectedItem;
                    if (!this._selectedItems.Contains(selectedItem))
                    {
                        this._selectedItems.Add(selectedItem);
                    }

                    selectedItem.IsSelected = true;
                }
                else
                {
                    // Later Shift clicks replace the selection with the visible range between the
                    // anchor and this item, and the anchor stays where it was.
                    this.ClearSelection();
                    this.SelectItemsWithShift(selectedItem, this._fromItemForShift);                    
                }
            }
            else
            {
                // Every non-Shift click moves the anchor to the clicked item.
                this._fromItemForShift = selectedItem;
                if (Helper.IsCtrlPressed)
                {
                    // Ctrl toggles the item in or out of the selection and leaves the other
                    // selected items as they are.
                    if (selectedItem.IsSelected)
                    {
                        selectedItem.IsSelected = false;                        
                        this._selectedItems.Remove(selectedItem);
                    }
                    else
                    {
                        selectedItem.IsSelected = true;
                        if (!this._selectedItems.Contains(selectedItem))
                        {
                            this._selectedItems.Add(selectedItem);
                        }
                    }
                }
                else
                {
                    // A plain click makes this item the only selection.
                    this.ClearSelection();
                    selectedItem.IsSelected = true;
                    if (!this._selectedItems.Contains(selectedItem))
                    {
                        this._selectedItems.Add(selectedItem);
                    }
                }
            }
        }

        private void ClearSelection()
        {
            // Resets IsSelected on every tracked node before emptying the list, so no node stays
            // highlighted.
            this._selectedItems.ForEach(f => f.IsSelected = false);
            this._selectedItems.Clear();
        }

        protected void SelectItemsWithShift(TreeModelBase selectedItem, TreeModelBase lastSelectedFolder)
        {
            // Indexes come from the visible tree order. Example: with flat list A, B, C, D, anchor
            // D and clicked B, from=3 and to=1 are swapped to 1..3, which selects B, C and D.
            List<TreeModelBase> flattenTreeStructure = FlattenTreeStructure(this._rootItems);
            int from = flattenTreeStructure.IndexOf(lastSelectedFolder);
            int to = flattenTreeStructure.IndexOf(selectedItem);

            if (from > to)
            {
                int temp = from;
                from = to;
                to = temp;
            }

            // IndexOf returns -1 for a node missing from the visible list, such as one inside a
            // collapsed folder; the range is then left empty.
            if (to < 0 || from < 0)
            {
                return;
            }

            for (int i = from; i < to + 1; i++)
            {
                TreeModelBase item = flattenTreeStructure[i];
                item.IsSelected = true;
                if (!this._selectedItems.Contains(item))
                {
                    this._selectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Flatten the tree structure to a single list.
        /// </summary>
        /// <param name="folderList">The list of root folders.</param>
        /// <returns>A flat list containing all the folders in the tree.</returns>
        public static List<TreeModelBase> FlattenTreeStructure(IEnumerable<TreeModelBase> folderList)
        {
            var folderListFlat = new List<TreeModelBase>();

            foreach (var item in folderList)
            {
                folderListFlat.Add(item);

                // Depth-first with each node before its children. Children are included only when
                // the node is expanded and its first child is not a DummyTreeModel, so collapsed
                // or unloaded branches add only the node itself.
                if (item.Children != null && item.Children.Count > 0 && !(item.Children[0] is DummyTreeModel) && item.IsExpanded)
                {
                    List<TreeModelBase> childFolders = FlattenTreeStructure(item.Children);
                    folderListFlat.AddRange(childFolders);
                }
            }

            return folderListFlat;
        }
    }
}
