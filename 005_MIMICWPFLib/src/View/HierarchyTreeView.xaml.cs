/*
 * Shows a tree of TreeModelBase nodes and keeps it in step with a TreeViewModel data context.
 * Locating an item, whether asked for by the view model's locate event or by the refresh links,
 * runs in two stages. First, ExpandTreeByPath walks the colon-separated path on a background
 * delegate, building children synchronously and marking nodes expanded and selected. Then a
 * callback hands the result to the dispatcher, where GetTreeViewItem walks the generated
 * TreeViewItem containers down the same path and Founded ends the progress display. Key presses
 * build a type-ahead string that a one-second timer turns into a prefix search over the expanded
 * nodes. Mouse handlers drive selection, double-click basket adds and drags of the selected
 * relations.
 */
namespace MIMICWPFLib.View
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using MIMICWPFLib.Infrastructure;
    using MIMICWPFLib.Model;
    using MIMICWPFLib.ViewModel;
    using MIMICShared;
    using MIMICShared.Model;
    using MIMICShared.ViewModel;
    using System.Runtime.Remoting.Messaging;

    /// <summary>
    /// Interaction logic for HierarchyTreeView.xaml
    /// </summary>
    public partial class HierarchyTreeView
    {
        /// <summary>
        /// Position of the last left-button press relative to TreeRoot. The mouse-move handler
        /// starts a drag only once the pointer has moved more than 10 units from it on either axis.
        /// </summary>
        Point _lastMouseDown = new Point();
        /// <summary>
        /// Type-ahead text gathered from key presses since the timer last fired; it is emptied
        /// after each search.
        /// </summary>
        private string _searchText = string.Empty;
        private string _previousSearchText = string.Empty;
        /// <summary>
        /// Index in the flattened node list where PerformSearch begins. SearchByName sets it to the
        /// last selected item's position, or to 0.
        /// </summary>
        private int _startIndex = 0;

        private delegate void UpdateTreeViewdelegate(TreeModelBase treeModel);
        /// <summary>
        /// Run through BeginInvoke so that the path walk, which builds children synchronously,
        /// stays off the UI thread; AsyncCallback recovers the result with EndInvoke.
        /// </summary>
        private delegate TreeModelBase AsyncExpandTreeByPath(object tree, string[] paths, int startidx);
        private delegate TreeModelBase AsyncExpandCurrentNode(TreeModelBase currentNode);
        /// <summary>
        /// Delays the type-ahead search so that quick key presses form one search string. A key
        /// press starts it, and each tick stops it again.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;

        public HierarchyTreeView()
        {
            this.InitializeComponent();

            this.TreeRoot.PreviewMouseDoubleClick += this.TreeRootPreviewMouseDoubleClick;
            this.TreeRoot.PreviewMouseLeftButtonUp += this.TreeRootPreviewMouseUp;

            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += DispatcherTimerTick;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);

            // The locate event is subscribed each time a new data context arrives.
            this.DataContextChanged += HierarchyTreeViewDataContextChanged;
        }

        private void HierarchyTreeViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a view model implementing ILocateItemInTreeViewModel can ask this view to
            // locate an item. A handler added for an earlier context is not removed here.
            if (e.NewValue is ILocateItemInTreeViewModel)
            {
                ((ILocateItemInTreeViewModel)e.NewValue).LocateRelationInTreeEvent += HierarchyTreeViewLocateRelationInTreeEvent;
            }
        }

        /// <summary>
        /// The sender is the item to locate: a RelationItem gives its FullPath and a TreeModelBase
        /// its FullName, both split on ':'. For any other sender, paths stays null and
        /// ExpandTreeByPath returns null at once. Example: "R:A:B" gives ["R","A","B"].
        /// </summary>
        private void HierarchyTreeViewLocateRelationInTreeEvent(object sender, EventArgs e)
        {
            string[] paths = null;
            if (sender is RelationItem)
            {
                paths = (sender as RelationItem).FullPath.Split(':');
            }
            if (sender is TreeModelBase)
            {
                paths = (sender as TreeModelBase).FullName.Split(':');
            }
            ViewModel.ShowProgress = true;
            var d = new AsyncExpandTreeByPath(ExpandTreeByPath);
            // Start at index 1 so the first path segment is skipped; ExpandTreeByPath returns null
            // when the path has fewer than two segments, and the view update then clears the progress indicator.
            d.BeginInvoke(ViewModel, paths, 1, AsyncCallback, null);
        }

        /// <summary>
        /// Runs on the worker thread when ExpandTreeByPath finishes. EndInvoke rethrows any
        /// exception from the walk; it is logged and treeModel stays null, so the UI update still
        /// runs and the progress indicator is still cleared.
        /// </summary>
        private void AsyncCallback(IAsyncResult ar)
        {
            AsyncResult result = (AsyncResult)ar;
            TreeModelBase treeModel = null;
            try
            {
                treeModel = ((AsyncExpandTreeByPath)result.AsyncDelegate).EndInvoke(result);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            var updateTreeViewdelegate = new UpdateTreeViewdelegate(UpdateTreeView);
            // Containers may only be touched on the UI thread, so the update is queued on the main
            // window's dispatcher.
            WPFHelper.MainWinViewModel.Dispatcher.BeginInvoke(updateTreeViewdelegate, treeModel);
        }

        /// <summary>
        /// Runs on the dispatcher. Starting at path index 1 under TreeRoot, GetTreeViewItem
        /// realizes the containers down to the model. A null result calls Founded(null), which
        /// hides the progress display and enables the refresh links again.
        /// </summary>
        private void UpdateTreeView(TreeModelBase treeModel)
        {
            if (ViewModel == null)
            {
                return;
            }
            if (GetTreeViewItem(TreeRoot, treeModel, 1) == null)
                this.Founded(null);
        }

        /// <summary>
        /// Ends a locate or refresh. It hides the progress display, selects and expands the found
        /// item when one is given, and re-enables both refresh links that RefreshTreeView and
        /// RefreshFolder disable.
        /// </summary>
        public void Founded(TreeViewItem treeitem)
        {
            this.ViewModel.ShowProgress = false;
            if (treeitem != null)
            {
                treeitem.IsSelected = true;
                treeitem.IsExpanded = true;
            }
            refresh.IsEnabled = true;
            refreshfolder.IsEnabled = true;
        }

        /// <summary>
        /// Matches one path segment per call and recurses into the match. On the first call tree is
        /// the TreeViewModel and RootItems are searched; on later calls it is a TreeModelBase whose
        /// children are built synchronously first. The node matching the last segment is selected,
        /// expanded if it has children, and returned. Example: paths ["R","A","B"] with startidx 1
        /// matches "A" among the roots, recurses with 2, matches "B" under A and returns B.
        /// </summary>
        private TreeModelBase ExpandTreeByPath(object tree, string[] paths, int startidx)
        {
            if (tree == null || paths == null || paths.Length < 2)
                return null;
            // An index past the last segment means the path is used up, so the current node is the
            // result.
            if (startidx> paths.GetUpperBound(0))
            {
                return tree as TreeModelBase;
            }
            ObservableCollection<TreeModelBase> root = null;
            if(tree is TreeModelBase)
            {
                var treebase = (tree as TreeModelBase);
                // Blocks this worker thread until the children are built or the timeout passes.
                // The "Children" notification then lets bindings pick up the rebuilt collection.
                treebase.BuildChildrenSync(WPFHelper.MainWinViewModel.TreeModel.RelService, TreeModelBase.TimeoutMilliSecToGetChildren);
                treebase.IsExpanded = true;
                treebase.OnPropertyChanged("Children");
                root = treebase.Children;

            }else if (tree is TreeViewModel)
            {
                root = (tree as TreeViewModel).RootItems;
            }
            if (root == null)
                return null;
            foreach (TreeModelBase node in root)
            {
                // Nodes named ".Continuous" or ".Contracts", compared without regard to case, are
                // looked through: the segment is matched against their children, so a path does
                // not need to name them. That child match is case-sensitive.
                if (string.Compare(node.Name, ".Continuous", true) ==0 || string.Compare(node.Name, ".Contracts", true) == 0)
                {
                    foreach (TreeModelBase child in node.Children)
                    {
                        if (string.Compare(child.Name, paths[startidx]) ==0)
                        {
                            if(startidx == paths.GetUpperBound(0))
                            {
                                child.IsSelected = true;
                                if (child.Children.Count > 0)
                                    child.IsExpanded = true;
                                return child;
                            }
                            return ExpandTreeByPath(child, paths, ++startidx);
                        }
                    }
                }

                // If no child of a grouping node matched, the node itself is compared with the
                // same segment, case-sensitively.
                if (string.Compare(node.Name, paths[startidx])==0)
                {
                    if (startidx == paths.GetUpperBound(0))
                    {
                        node.IsSelected = true;
                        if (node.Children.Count > 0)
                            node.IsExpanded = true;
                        return node;
                    }
                    return ExpandTreeByPath(node, paths, ++startidx);
                }
            }
            // No node matched this segment, so the deepest node reached is returned. At root level
            // this is null because a TreeViewModel is not a TreeModelBase.
            return tree as TreeModelBase;
        }

        /// <summary>
        /// Realizes containers down to the data item on the UI thread. idx indexes the item's own
        /// FullName segments. At each level the container is expanded, its template applied and its
        /// items panel found; the child whose Name equals paths[idx] is then searched with idx+1.
        /// If the generator has not finished, a one-shot StatusChanged handler repeats the same
        /// call later, and the container is returned in the meantime.
        /// </summary>
        private TreeViewItem GetTreeViewItem(ItemsControl container, object item, int idx)
        {
            var treeitembase = item as TreeModelBase;
            if(treeitembase == null)
                return null;
            var paths = treeitembase.FullName.Split(':');
            if(idx> paths.GetUpperBound(0))
            {
                return container as TreeViewItem;
            }
            if (container != null)
            {
                // Reaching the container bound to the target item itself ends the walk.
                if (container.DataContext == item)
                    return container as TreeViewItem;

                if (container is TreeViewItem)
                {
                    // Expanding the item makes its generator create the child containers searched
                    // below.
                    if(((TreeViewItem)container).IsExpanded ==false)
                        container.SetValue(TreeViewItem.IsExpandedProperty, true);
                        
                }

                container.ApplyTemplate();
                
                // The items presenter is looked up as "ItemsHost" in the template. When it is
                // absent, the visual tree is searched, with a layout pass forced if the presenter
                // is not built yet.
                ItemsPresenter itemsPresenter = (ItemsPresenter)container.Template.FindName("ItemsHost", container);
                if (itemsPresenter != null)
                {
                    itemsPresenter.ApplyTemplate();
                }
                else
                {
                    itemsPresenter = FindVisualChild<ItemsPresenter>(container);
                    if (itemsPresenter == null)
                    {
                        container.UpdateLayout();

                        itemsPresenter = FindVisualChild<ItemsPresenter>(container);
                    }
                }

                // The presenter's first visual child is the panel that hosts the child containers.
                // If it is a MyVirtualizingStackPanel, the loop can scroll it by index.
                Panel itemsHostPanel = (Panel)VisualTreeHelper.GetChild(itemsPresenter, 0);

                UIElementCollection collection = itemsHostPanel.Children;
                var stackpanel = itemsHostPanel as MyVirtualizingStackPanel;
                if (container.ItemContainerGenerator.Status !=GeneratorStatus.ContainersGenerated)
                {
                    // The handler removes itself once the containers exist, so it runs once. If
                    // the repeated search returns null, the locate is ended with Founded(null).
                    EventHandler sattusChange = null;
                    sattusChange = (object d, EventArgs e) =>
                    {
                        if (container.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                        {
                            container.ItemContainerGenerator.StatusChanged -= sattusChange;
                            if (GetTreeViewItem(container, item, idx) == null)
                            {
                                this.Founded(null);
                            }
                        }
                    }; 
                    container.ItemContainerGenerator.StatusChanged += sattusChange;
                    // For a TreeViewItem this returns a non-null container, so UpdateTreeView does
                    // not end the locate while generation is still pending.
                    return container as TreeViewItem;
                }
                else
                {
                    for (int i = 0, count = container.Items.Count; i < count; i++)
                    {

                        var item1 = container.Items[i] as TreeModelBase;

                        TreeViewItem subContainer;
                        if (stackpanel != null)
                        {
                            // Bringing the index into view makes the virtualizing panel generate
                            // that child's container, so ContainerFromIndex can return it.
                            stackpanel.BringIntoView(i);
                            subContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(i);
                        }
                        else
                        {
                            subContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(i);
                            if (subContainer != null)
                                subContainer.BringIntoView();
                        }

                        // Found the Container corresponding to our data item
                        if (subContainer != null)
                        {
                            var target = item as TreeModelBase;
                            // Grouping nodes are searched at the same idx, because paths do not
                            // name them. A result counts only if its Name equals the target's
                            // Name; otherwise the loop moves on. A group that yields nothing is
                            // collapsed again.
                            if (item1.Name == ".Continuous" || item1.Name == ".Contracts")
                            {
                                var targetItem = GetTreeViewItem(subContainer, item, idx);
                                if(targetItem!= null)
                                {
                                    var treeItemBase = targetItem.DataContext as TreeModelBase;
                                    if(treeItemBase!=null && treeItemBase.Name == target.Name)
                                    {
                                        this.Founded(targetItem);
                                        return targetItem;
                                    }
                                    continue;

                                }else
                                {
                                    subContainer.IsExpanded = false;
                                }

                            }
                            // On a segment match the search goes one level deeper. A non-null
                            // result is returned whether or not it is the target, but Founded is
                            // called only when the names agree. A branch that yields nothing is
                            // collapsed again.
                            if (item1.Name == paths[idx])
                            {
                                var ret = GetTreeViewItem(subContainer, item, ++idx);
                                if (ret != null)
                                {
                                    var treeItemBase = ret.DataContext as TreeModelBase;
                                    if (treeItemBase != null && treeItemBase.Name == target.Name)
                                    {
                                        this.Founded(ret);
                                    }
                                    return ret;
                                }
                                subContainer.IsExpanded = false;
                            }
                        }
                    }
                }
                  
            }
            return null;
        }



        /// <summary>
        /// Depth-first search of the visual tree that checks each child before its subtree and
        /// returns the first element of type T, or null when there is none.
        /// </summary>
        private T FindVisualChild<T>(Visual visual) where T : Visual
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(visual, i);
                if (child != null)
                {
                    T correctlyTyped = child as T;
                    if (correctlyTyped != null)
                    {
                        return correctlyTyped;
                    }

                    T descendent = FindVisualChild<T>(child);
                    if (descendent != null)
                    {
                        return descendent;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the root items synchronously on the UI thread, then locates the last selected
        /// node again through the same background path walk used for the locate event. Nothing
        /// happens unless a selected node with a FullName exists.
        /// </summary>
        private void RefreshTreeView(object sender, RoutedEventArgs e)
        {
            var vm = (TreeViewModel)this.DataContext;
            if (vm == null)
                return;
            var currentNode = vm.LastSelectedNode;
            if (currentNode == null || string.IsNullOrEmpty(currentNode.FullName))
                return;
            refresh.IsEnabled = false;
            refreshfolder.IsEnabled = false;
            
            vm.BuildRootSync();
            var paths = currentNode.FullName.Split(':');
            ViewModel.ShowProgress = true;
            var d = new AsyncExpandTreeByPath(ExpandTreeByPath);
            d.BeginInvoke(ViewModel, paths, 1, AsyncCallback, null);

        }

        /// <summary>
        /// Rebuilds only the children of the last selected node, on a worker thread. AsyncCallback2
        /// then passes the node to UpdateTreeView, which finds and selects its container.
        /// </summary>
        private void RefreshFolder(object sender, RoutedEventArgs e)
        {
            var vm = (TreeViewModel)this.DataContext;
            if (vm == null)
                return;
            var currentNode = vm.LastSelectedNode;
            if (currentNode == null || string.IsNullOrEmpty(currentNode.FullName))
                return;
            refresh.IsEnabled = false;
            refreshfolder.IsEnabled = false;
            ViewModel.ShowProgress = true;
            var d = new AsyncExpandCurrentNode(ExpandCurrentNode);
            // The refresh links are disabled until Founded enables them again once the lookup
            // ends.
            d.BeginInvoke(currentNode,AsyncCallback2, null);
        }

        /// <summary>
        /// Builds the children synchronously on the calling worker thread; a null node is passed
        /// through unchanged.
        /// </summary>
        private TreeModelBase ExpandCurrentNode(TreeModelBase currentNode)
        {
            if(currentNode != null)
            {
                currentNode.BuildChildrenSync(WPFHelper.MainWinViewModel.TreeModel.RelService, TreeModelBase.TimeoutMilliSecToGetChildren);
                currentNode.IsExpanded = true;
                currentNode.OnPropertyChanged("Children");
            }
            return currentNode;
        }

        /// <summary>
        /// Works like AsyncCallback, but the cast has to match the AsyncExpandCurrentNode delegate
        /// started in RefreshFolder, which is why this separate callback exists.
        /// </summary>
        private void AsyncCallback2(IAsyncResult ar)
        {
            AsyncResult result = (AsyncResult)ar;
            TreeModelBase treeModel = null;
            try
            {
                treeModel = ((AsyncExpandCurrentNode)result.AsyncDelegate).EndInvoke(result);
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            var updateTreeViewdelegate = new UpdateTreeViewdelegate(UpdateTreeView);
            WPFHelper.MainWinViewModel.Dispatcher.BeginInvoke(updateTreeViewdelegate, treeModel);
        }


        /// <summary>
        /// Loads children through the view model when needed, copies the expanded state into the
        /// model and scrolls a rectangle sized to the child count. Example: 5 children give a 100
        /// by 100 rectangle, and 0 or 1 child give 50 by 50. Marking the event handled keeps
        /// ancestor items from handling it too.
        /// </summary>
        public virtual void TreeViewExpanded(object sender, RoutedEventArgs e)
        {
            var originalTreeViewItem = e.OriginalSource as TreeViewItem;
            if (originalTreeViewItem == null)
            {
                return;
            }

            var treeModel = originalTreeViewItem.DataContext as TreeModelBase;
            if (treeModel != null)
            {
                this.ExpandSelected(treeModel);
                treeModel.IsExpanded = true;
                int childrenCnt = treeModel.Children.Count;
                if (childrenCnt > 1)
                    originalTreeViewItem.BringIntoView(new System.Windows.Rect(0, 0, childrenCnt * 20, childrenCnt * 20));
                else
                    originalTreeViewItem.BringIntoView(new System.Windows.Rect(0, 0, 50, 50));
            }

            e.Handled = true;
        }

        /// <summary>
        /// Copies the collapsed state into the model; the event is marked handled so that ancestor
        /// items do not react.
        /// </summary>
        public virtual void TreeViewCollapsed(object sender, RoutedEventArgs e)
        {
            var originalTreeViewItem = e.OriginalSource as TreeViewItem;
            if (originalTreeViewItem == null)
            {
                return;
            }

            var treeModel = originalTreeViewItem.DataContext as TreeModelBase;
            if (treeModel != null)
            {
                treeModel.IsExpanded = false;
            }

            e.Handled = true;
        }


        /// <summary>
        /// Closes the view model's notification bar and asks for child relations only when the
        /// model reports that its children are not valid.
        /// </summary>
        private void ExpandSelected(TreeModelBase treeModel)
        {
            if (treeModel == null)
                return;
            var tree = ViewModel;
            if (tree == null) return;
            tree.CloseNotificationBar();
            if (!treeModel.HasValidChildren)
            {
               ViewModel.RetrieveChildRels(treeModel);
            }
       }

        /// <summary>
        /// Adds the selected node to the basket when it can be added, after ValidDoubleClick has
        /// accepted the click. The event is marked handled only for such nodes, so other nodes keep
        /// the TreeView's normal double-click behaviour.
        /// </summary>
        public virtual void TreeRootPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!TreeViewModelBase.ValidDoubleClick(e))
            {
                return;
            }

            var model = this.TreeRoot.SelectedItem as TreeModelBase;
            if (model != null)
            {
                if (model.CanAddToBasket)
                {
                    var vm = this.ViewModel;
                    if (vm != null)
                    {
                        vm.CloseNotificationBar();
                        vm.AddToBasket(model);
                    }

                    e.Handled = true;
                }
            }

        }

        /// <summary>
        /// Null whenever the data context is not a TreeViewModel.
        /// </summary>
        protected TreeViewModel ViewModel
        {
            get { return this.DataContext as TreeViewModel; }
        }

        /// <summary>
        /// Selection is processed on left-button release only when the pointer is over a
        /// TreeViewItem, so clicks on empty space do not change the view model's selection.
        /// </summary>
        public virtual void TreeRootPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HitTestResult r = VisualTreeHelper.HitTest(TreeRoot, Mouse.GetPosition(TreeRoot));
            if (r != null && FindAncestor<TreeViewItem>(r.VisualHit) != null && e.ChangedButton == MouseButton.Left)
            {
                HandleSelection();
            }
        }

        /// <summary>
        /// Focusing a TreeViewItem selects it, so a right press selects a node that can go into the
        /// basket and is not selected yet. The press is marked handled for every item, so parent
        /// items do not also react to it.
        /// </summary>
        private void TreeMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if (item != null)
            {
                var model = item.Header as TreeModelBase;
                if (model != null  && !model.IsSelected && model.CanAddToBasket)
                    item.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the TreeView's selection to the view model. SelectedItem is set only for nodes
        /// that can go into the basket and is null otherwise, and SelectedItemChanged is always
        /// called with the model, even when it is null.
        /// </summary>
        private void HandleSelection()
        {
            if (this.ViewModel == null) { return; }

            var model = this.TreeRoot.SelectedItem as TreeModelBase;
            if (model != null && model.CanAddToBasket)
            {
                
                this.ViewModel.SelectedItem = model;
            }
            else
            {
                this.ViewModel.SelectedItem = null;
            }
            this.ViewModel.SelectedItemChanged(model);
        }

        /// <summary>
        /// While the left button is held over an item, handling is left to the mouse-up handler so
        /// a press that starts a drag is not processed early. Keyboard and code-driven changes are
        /// handled at once.
        /// </summary>
        private void TreeRootSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            HitTestResult r = VisualTreeHelper.HitTest(TreeRoot, Mouse.GetPosition(TreeRoot));
            if (r != null && FindAncestor<TreeViewItem>(r.VisualHit) != null)
            {
                if(Mouse.LeftButton == MouseButtonState.Pressed)
                    return;
            }
            HandleSelection();
        }

        /// <summary>
        /// Exposes the protected BringIndexIntoView so GetTreeViewItem can have a virtualized child
        /// container generated by its index.
        /// </summary>
        public class MyVirtualizingStackPanel : VirtualizingStackPanel
        {
            public void BringIntoView(int index)
            {
                this.BringIndexIntoView(index);
            }
        }
        #region Search Node methods
        /// <summary>
        /// Return expands or adds the selection. Any other key starts the timer if it is stopped;
        /// Escape stops it and then starts it again, so the one-second wait begins anew. Period
        /// adds ".", minus adds "_", digits come from the key name ("D5" gives "5") and letters
        /// from their uppercase name; other keys add nothing.
        /// </summary>
        private void TreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Return == e.Key)
            {
                this.ExpandOrAddItem();
                return;
            }

            if (Key.Escape == e.Key)
            {
                _dispatcherTimer.Stop();
            }

            if (!_dispatcherTimer.IsEnabled)
            {
                _dispatcherTimer.Start();
            }

            if (e.Key == Key.OemPeriod)
            {
                _searchText += ".";
                return;
            }
           
            if (e.Key == Key.OemMinus)
            {
                _searchText += "_";
                return;
            }

            if (!((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.A && e.Key <= Key.Z))
                || (e.Key == Key.LeftShift || e.Key == Key.RightShift))
            {
                return;
            }

            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                _searchText += e.Key.ToString().Replace("D", "");
                return;
            }

            _searchText += e.Key.ToString();
        }

        /// <summary>
        /// Fires once after a burst of typing, searches with the text gathered so far and empties
        /// it. The timer is stopped on every tick, so the next key press starts a new wait.
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            if (_searchText.Trim() != string.Empty)
            {
                if (!string.Equals(_previousSearchText, _searchText))
                {
                    _previousSearchText = _searchText;
                }

                this.SearchByName();
                _searchText = "";
            }

            _dispatcherTimer.Stop();
        }

        /// <summary>
        /// Lists nodes in display order, each parent before its children, descending only into
        /// expanded nodes whose first child is not a DummyTreeModel placeholder. If an exception
        /// occurs, it is logged and the part of the list built so far is returned.
        /// </summary>
        private List<TreeModelBase> FlattenTreeStructure(IEnumerable<TreeModelBase> folderList)
        {
            var flattenedFolders = new List<TreeModelBase>();

            try
            {
                foreach (var folder in folderList)
                {
                    flattenedFolders.Add(folder);
                    var subContainer = TreeRoot.ContainerFromItem(folder);
                    if (subContainer.IsExpanded && folder.Children != null && folder.Children.Count > 0 && !(folder.Children[0] is DummyTreeModel))
                    {
                        var result = FlattenTreeStructure(folder.Children);
                        flattenedFolders.AddRange(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }

            return flattenedFolders;
        }

        /// <summary>
        /// The search starts at the last selected item's position in the flattened list, or at 0 if
        /// that item is not there. If nothing is found from there, it runs once more from the top.
        /// Nothing happens when no item is selected.
        /// </summary>
        private void SearchByName()
        {
            var flattenedFolders = this.FlattenTreeStructure(this.ViewModel.RootItems);

            if (this.ViewModel.SelectedItems.Count > 0)
            {
                int lastItemChecked = ViewModel.SelectedItems.Count - 1;

                _startIndex = flattenedFolders.IndexOf(this.ViewModel.SelectedItems[lastItemChecked]);

                if (_startIndex == -1)
                {
                    _startIndex = 0;
                }

                if (!this.PerformSearch(flattenedFolders, lastItemChecked))
                {
                    _startIndex = 0;
                    this.PerformSearch(flattenedFolders, lastItemChecked);
                }
            }
        }

        /// <summary>
        /// Returns true at the first node from _startIndex whose name begins with the search text,
        /// ignoring case, and which has a realized container. The last selected item itself, with
        /// the same Name and FullName, is skipped. Example: "AB" matches "abc" but not "cab".
        /// </summary>
        private bool PerformSearch(List<TreeModelBase> flattenedFolders, int lastSelectIndex)
        {
            for (int index = this._startIndex; index < flattenedFolders.Count; ++index)
            {
                TreeModelBase folder = flattenedFolders[index];
                if (folder.Name != this.ViewModel.SelectedItems[lastSelectIndex].Name || folder.FullName != this.ViewModel.SelectedItems[lastSelectIndex].FullName)
                {
                    if (folder.Name.ToLower().IndexOf(_searchText.ToLower()) == 0)
                    {
                        var myTreeItem = TreeRoot.ContainerFromItem(folder);
                        if (myTreeItem != null)
                        {
                            HighlightNewNode(myTreeItem, folder);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Moves focus and selection to the found container and scrolls it into view.
        /// LastSelectedNode is updated so that the refresh links act on this node.
        /// </summary>
        private void HighlightNewNode(TreeViewItem treeItem, TreeModelBase childNode)
        {

            treeItem.Focus();
            treeItem.IsSelected = true;
            treeItem.BringIntoView(new System.Windows.Rect(0, 0, 50, 50));

           ViewModel.LastSelectedNode = childNode;
        }
        #endregion 

        #region Expand TreeView Node if attempting to drag and drop
        /// <summary>
        /// The menu item does the same as pressing Return in the tree.
        /// </summary>
        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            this.ExpandOrAddItem();
        }

        /// <summary>
        /// Adds the selected items to the basket in bulk first. Then each selected node that cannot
        /// be added and is collapsed has its children loaded and is expanded.
        /// </summary>
        private void ExpandOrAddItem()
        {
            this.ViewModel.BulkAddToBasket();

            foreach (var treeitem in this.ViewModel.SelectedItems)
            {
                if (!treeitem.CanAddToBasket)
                {
                    TreeViewItem node = TreeRoot.ContainerFromItem(treeitem);
                    if (node != null && !node.IsExpanded)
                    {
                        ExpandSelected(treeitem);
                        node.IsExpanded = true;
                    }
                }
            }
        }
        #endregion Expand TreeView Node if attempting to drag and drop

        #region Handle Drag Start from TreeView
        /// <summary>
        /// Records the drag start point for the movement threshold in TreeViewPreviewMouseMove.
        /// </summary>
        private void TreeViewPreviewLeftMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            _lastMouseDown = e.GetPosition(TreeRoot);
        }

        /// <summary>
        /// Starts a drag once the pointer, with the left button held, moves more than 10 units on
        /// either axis. Only selected nodes that can go into the basket and have a relation item
        /// are included, under "SelectedRelations_TreeView" with this view as "DragSource".
        /// DoDragDrop blocks until the drop ends; exceptions are logged.
        /// </summary>
        private void TreeViewPreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Point currentPosition = e.GetPosition(TreeRoot);

                    if ((Math.Abs(currentPosition.X - _lastMouseDown.X) > 10.0) ||
                        (Math.Abs(currentPosition.Y - _lastMouseDown.Y) > 10.0))
                    {
                        List<RelationItemWColumnName> selectedItems = new List<RelationItemWColumnName>();
                        foreach (var selected in this.ViewModel.SelectedItems)
                        {
                            var relationItem = this.ViewModel.GetRelationLiteItem(selected);
                            if (relationItem != null && selected.CanAddToBasket)
                            {
                                selectedItems.Add(relationItem);
                            }
                        }

                        if (selectedItems.Count > 0)
                        { 
                            System.Windows.DataObject data = new System.Windows.DataObject("SelectedRelations_TreeView", selectedItems);
                            data.SetData("DragSource", this);
                            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }
        #endregion

        #region TreeView Find methods
        /// <summary>
        /// Walks up the visual parents starting at current itself and returns the first element of
        /// type T. Returns null for null input or when no ancestor matches.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            if (current == null)
                return null;

            do
            {
                if (current is T)
                {
                    return (T)current;
                }

                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);

            return null;
        }

        #endregion

    }
}
