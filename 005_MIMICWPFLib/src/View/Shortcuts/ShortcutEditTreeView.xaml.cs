/*
 * Code-behind for a WPF tree of shortcut items that keeps a ShortcutTemplateViewModel, read from
 * DataContext on each use, in step with the tree. Left-button clicks and selection changes push
 * the selected item into ConfigSelectedItem, SelectedItem (kept only for futures, relation or
 * column models) and SelectedItemChanged. Letter, digit, period and minus keys build a name
 * prefix; a one-second DispatcherTimer then flattens the expanded part of the tree and selects the
 * next item whose name starts with that prefix. Drag and drop either moves a ShortcutRelationItem
 * to a folder or the root, or adds dropped TreeModelBase rows, refusing names that already exist
 * at the drop level.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using MIMICShared;
using MIMICWPFLib.Model;
using MIMICWPFLib.Model.Shortcuts;
using MIMICWPFLib.ViewModel;
using MIMICWPFLib.Infrastructure;
using System.ComponentModel.Design;

using System.Windows.Input;

namespace MIMICWPFLib.View.Shortcuts {
    /// <summary>
    /// Interaction logic for ShortcutEditTreeView.xaml
    /// </summary>
    public partial class ShortcutEditTreeView : UserControl {
        /// <summary>
        /// Prefix typed since the last timer tick; keys map to upper-case letters, digits, "." and
        /// "_", and the tick clears it.
        /// </summary>
        string _searchText = string.Empty;
        private string _previousSearchText = string.Empty;
        /// <summary>
        /// Flattened-list index the search starts from; SearchByName sets it and PerformSearch
        /// reads it, so the two must run in that order.
        /// </summary>
        private int _startIndex;
        /// <summary>
        /// Delays the search until one second after the first key of a burst, because later keys do
        /// not restart a running timer.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;



        public ShortcutEditTreeView() {
            InitializeComponent();
            TreeRoot.PreviewMouseLeftButtonUp += TreeRootPreviewMouseUp;
            TreeRoot.PreviewKeyDown += TreeViewKeyDown;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += DispatcherTimerTick;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }


        /// <summary>
        /// Mouse clicks are handled here, after the button is released; TreeRootSelectedItemChanged
        /// skips changes made while the left button is down over an item, so this does the update.
        /// </summary>
        public virtual void TreeRootPreviewMouseUp(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton != MouseButton.Left) { return; }
            if (ViewModel == null) { return; }
            // ConfigSelectedItem takes any ShortcutRelationItem, or null for other types, while
            // SelectedItem below is filtered by ItemIsOfInterestedType.
            ViewModel.ConfigSelectedItem = TreeRoot.SelectedItem as ShortcutRelationItem;
            var model = TreeRoot.SelectedItem as MIMICWPFLib.Model.TreeModelBase;
            ViewModel.SelectedItem = ItemIsOfInterestedType(model) ? model : null;
            // The view model is told about the raw selection even when SelectedItem was set to
            // null.
            ViewModel.SelectedItemChanged(model);
        }


        private void TreeRootSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            // Using a hit test to detect whether we should ignore the SelectedItemChanged event.
            // The hit test is performed before the myViewModel properties are updated, so we can
            // check if hit occurred in a TreeViewItem to decide if the user action is one that should
            // update the selected item.
            var hitTestResults = VisualTreeHelper.HitTest(TreeRoot, Mouse.GetPosition(TreeRoot));
            if (FindAncestor<TreeViewItem>(hitTestResults?.VisualHit) != null &&
               Mouse.LeftButton == MouseButtonState.Pressed) {
                return;
            }

            // From here on the change came from the keyboard or from code rather than a click on
            // an item.
            if (ViewModel == null) { return; }
            // ConfigSelectedItem is only written when the selection really changed.
            if (e.NewValue != e.OldValue) {
                ViewModel.ConfigSelectedItem = e.NewValue as ShortcutRelationItem;
            }

            var model = TreeRoot.SelectedItem as MIMICWPFLib.Model.TreeModelBase;
            ViewModel.SelectedItem = ItemIsOfInterestedType(model) ? model : null;
            ViewModel.SelectedItemChanged(model);
        }

        // Helper to search up the VisualTree
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject {
            // The start element itself is tested first, so a hit directly on a TreeViewItem
            // returns that item.
            if (current == null) { return null; }
            do {
                if (current is T) {
                    return (T) current;
                }

                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Handles the bubbling Expanded event; e.OriginalSource is the TreeViewItem being opened,
        /// and only folder items make the view model expand the tree.
        /// </summary>
        public virtual void TreeViewExpanded(object sender, RoutedEventArgs e) {
            var tvItem = e.OriginalSource as TreeViewItem;
            if (tvItem == null) { return; }
            var sri = tvItem.DataContext as ShortcutRelationItem;

            if (sri == null) { return; }

            if (ViewModel == null) { return; }

            if (sri.IsFolder) {
                ViewModel.ExpandTree(sri);
            }
        }

        /// <summary>
        /// Null whenever DataContext is not a ShortcutTemplateViewModel, which is why most handlers
        /// check it before use.
        /// </summary>
        protected ShortcutTemplateViewModel ViewModel => this.DataContext as ShortcutTemplateViewModel;

        /// <summary>
        /// Deletes whatever the view model has as its current item; callers set ConfigSelectedItem
        /// first. A failure, including a null ViewModel, is shown in a message box owned by the
        /// host window and not rethrown.
        /// </summary>
        public void DeleteSelectedItem() {
            try {
                ViewModel.DeleteExecute();
            }
            catch (Exception e) {
                MessageBox.Show(Window.GetWindow(this), String.Format("Error:{0}", e.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Exact type match, so subclasses of these three models do not count.
        /// </summary>
        static bool IsValidBucketType(Type itemType) {
            return itemType == typeof(FuturesTreeModel) ||
                itemType == typeof(RelationTreeModel) ||
                itemType == typeof(ColumnTreeModel);
        }

        /// <summary>
        /// True when the model is one of the three types or is a ShortcutRelationItem wrapping one;
        /// null gives false.
        /// </summary>
        static bool ItemIsOfInterestedType(MIMICWPFLib.Model.TreeModelBase model) {
            if (model == null) { return false; }
            var item = model as ShortcutRelationItem;
            if (item != null && item.TreeModel != null && IsValidBucketType(item.TreeModel.GetType()))
                return true;
            if (IsValidBucketType(model.GetType())) { return true; }

            return false;
        }

        // Search TreeView by Name
        private void TreeViewKeyDown(object sender, KeyEventArgs e) {
            // Escape and Return stop the timer, but the check below starts it again at once, so
            // these keys restart the one-second countdown rather than cancel it.
            if (Key.Escape == e.Key || Key.Return == e.Key) {
                _dispatcherTimer.Stop();
            }

            if (!_dispatcherTimer.IsEnabled) {
                _dispatcherTimer.Start();
            }

            if (e.Key == Key.OemPeriod) {
                _searchText += ".";
                return;
            }
            if (e.Key == Key.OemMinus) {
                _searchText += "_";
                return;
            }

            // Any key other than D0-D9 or A-Z is dropped here, after the timer has been started.
            if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.A || e.Key > Key.Z)) {
                return;
            }

            if (e.Key == Key.LeftShift || e.Key == Key.RightShift) {
                return;
            }

            if (e.Key >= Key.D0 && e.Key <= Key.D9) {
                // Key.D7.ToString() is "D7"; removing "D" leaves "7".
                _searchText += e.Key.ToString().Replace("D", "");
                return;
            }
            // Letter keys give upper-case names such as "A"; PerformSearch lower-cases both sides,
            // so case does not matter.
            _searchText += e.Key.ToString();
        }



        private void DispatcherTimerTick(object sender, EventArgs e) {
            // Blank prefixes do not search; the timer is stopped either way, so the next key
            // starts a new countdown.
            if (_searchText.Trim() != string.Empty) {
                if (!string.Equals(_previousSearchText, _searchText)) {
                    _previousSearchText = _searchText;
                }
                SearchByName();
                _searchText = "";
            }

            _dispatcherTimer.Stop();
        }

        /// <summary>
        /// Depth-first, parent-before-children list of the rows shown in the tree, which gives the
        /// order in which the search walks them.
        /// </summary>
        private List<TreeModelBase> FlattenTreeStructure(IEnumerable<TreeModelBase> folderList) {
            var flattenedFolders = new List<TreeModelBase>();

            try {
                foreach (var child in folderList) {
                    flattenedFolders.Add(child);

                    var childNode = TreeRoot.ContainerFromItem(child);

                    if (child is ShortcutRelationItem) {
                        var folder = child as ShortcutRelationItem;
                        if (folder.TreeModel != null) {
                            // Children are taken only when the row's container is expanded and the
                            // first child is not a DummyTreeModel.
                            if (childNode != null && childNode.IsExpanded && folder.TreeModel.Children != null && folder.TreeModel.Children.Count > 0 && !(folder.TreeModel.Children[0] is MIMICWPFLib.Model.DummyTreeModel)) // has items and expanded
                            {
                                var flattened = FlattenTreeStructure(folder.TreeModel.Children);

                                flattenedFolders.AddRange(flattened);
                            }
                        }
                        else if (folder.Items != null && folder.Items.Count > 0) {
                            var flattened = FlattenTreeStructure(folder.TreeModelItems);
                            flattenedFolders.AddRange(flattened);
                        }
                    }

                    // Applies to every node, including ShortcutRelationItems already handled
                    // above.
                    if (childNode != null && childNode.IsExpanded && child.Children != null && child.Children.Count > 0 && !(child.Children[0] is MIMICWPFLib.Model.DummyTreeModel)) // has items and expanded
                    {
                        var flattened = FlattenTreeStructure(child.Children);

                        flattenedFolders.AddRange(flattened);
                    }
                }
            }
            catch (Exception ex) {
                MIMICShared.Helper.LogError(ex);
            }

            return flattenedFolders;
        }

        /// <summary>
        /// Searches only when something is selected; the search begins at the last selected item
        /// and wraps to the top once if nothing is found below it.
        /// </summary>
        private void SearchByName() {
            var flattenedFolders = FlattenTreeStructure(ViewModel.ShortcutProfile.TreeModelItems);

            if (ViewModel.SelectedItems.Count > 0) {
                var lastSelectIndex = ViewModel.SelectedItems.Count - 1;
                _startIndex = flattenedFolders.IndexOf(ViewModel.SelectedItems[lastSelectIndex]);

                // If the selected item is not in the visible flattened list, the search starts
                // from the first row.
                if (_startIndex == -1) {
                    _startIndex = 0;
                }

                // The second argument selects which entry of SelectedItems is skipped, not a list
                // position.
                var isFound = PerformSearch(flattenedFolders, lastSelectIndex);

                if (!isFound) {
                    _startIndex = 0;
                    // Wraps from the top; example with one selection and rows Alpha, Beta, Bravo,
                    // Charlie, Bravo selected and "B" typed: the first pass starts at 2, skips
                    // Bravo, rejects Charlie and fails; this pass rejects Alpha and selects Beta.
                    PerformSearch(flattenedFolders, _startIndex);
                }
            }
        }

        private bool PerformSearch(List<TreeModelBase> flattenedFolders, int lastSelectIndex) {
            for (var i = _startIndex; i < flattenedFolders.Count; i++) {
                var folder = flattenedFolders[i];

                // The selected item matches its own prefix, so it is skipped by Name and FullName;
                // otherwise typing the same letter again would never move on.
                if (folder.Name == ViewModel.SelectedItems[lastSelectIndex].Name &&
                    folder.FullName == ViewModel.SelectedItems[lastSelectIndex].FullName) {
                    continue;
                }

                // Prefix test: IndexOf must be 0, so typing "ab" matches "Abc" but not "Cab".
                if (folder.Name.ToLower().IndexOf(_searchText.ToLower()) != 0) {
                    continue;
                }

                var folderNode = TreeRoot.ContainerFromItem(folder);
                // Rows with no generated container cannot be selected and are passed over.
                if (folderNode == null) {
                    continue;
                }

                HighlightNewNode(folderNode, folder);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Focus, select and scroll the row into view, then report the new item to the view model.
        /// </summary>
        private void HighlightNewNode(TreeViewItem treeItem, TreeModelBase childNode) {
            treeItem.Focus();
            treeItem.IsSelected = true;
            treeItem.BringIntoView();

            ViewModel.SelectedItemChanged(childNode);
        }


        #region Drag and drop implementation
        private Point _startPoint;

        /// <summary>
        /// Drag origin, relative to the window, compared in TreeViewMouseMove to tell a drag from a
        /// click.
        /// </summary>
        private void TreeRootPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            _startPoint = e.GetPosition(null);
        }

        private void TreeViewMouseMove(object sender, MouseEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                Point mousePos = e.GetPosition(null);
                Vector diff = _startPoint - mousePos;
                // A drag begins only after the pointer moves farther than the system minimum drag
                // distance on either axis.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance) {
                    // Get the dragged TreeViewItem
                    TreeView treeView = sender as TreeView;
                    TreeViewItem treeViewItem =
                        Helper.FindAnchestor<TreeViewItem>((DependencyObject) e.OriginalSource);

                    if (treeView == null || treeViewItem == null) {
                        return;
                    }

                    // The payload is the tree's selected item, not necessarily the row under the
                    // pointer; the pointer only has to be over some TreeViewItem.
                    ShortcutRelationItem item = treeView.SelectedItem as ShortcutRelationItem;
                    if (item == null) {
                        return;
                    }
                    // "ShortcutEditTreeView" is the format TreeViewDrop reads for moves;
                    // "DragSource" carries this control.
                    DataObject data = new DataObject("ShortcutEditTreeView", item);
                    data.SetData("DragSource", this);

                    // DragDrop.DoDragDrop blocks until the drop finishes or is cancelled.
                    DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// Lowers the effect to None unless the data carries both formats and comes from another
        /// element, or when the row under the pointer is not a folder; it never sets an effect back
        /// on.
        /// </summary>
        private void TreeViewDragEnter(object sender, DragEventArgs e) {
            if (!e.Data.GetDataPresent("TreeModelBase") || !e.Data.GetDataPresent("ShortcutEditTreeView") ||
                sender == e.Source) {
                e.Effects = DragDropEffects.None;
            }

            TreeViewItem treeViewItemSource =
                Helper.FindAnchestor<TreeViewItem>((DependencyObject) e.OriginalSource);

            if (treeViewItemSource != null) {
                ShortcutRelationItem data = treeViewItemSource.Header as ShortcutRelationItem;
                if (data == null || !data.IsFolder) {
                    e.Effects = DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// Checks only the target's direct children; each child's key is its TreeModel's FullName,
        /// or its ShortcutName when it has none. Example: a child named "ES" with no TreeModel
        /// matches a dropped row whose FullName is "es", since the compare ignores case.
        /// </summary>
        public static bool DropTargetHasItem(ShortcutRelationItem target, TreeModelBase item) {
            if (target == null) { return false; }
            foreach (ShortcutRelationItem childItem in target.Items) {
                var childControl = childItem.TreeModel == null ? childItem.ShortcutName : childItem.TreeModel.FullName;
                if (String.Compare(item.FullName, childControl, StringComparison.CurrentCultureIgnoreCase) == 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as above, with the moved item's key built the same way as each child's key.
        /// </summary>
        public static bool DropTargetHasItem(ShortcutRelationItem target, ShortcutRelationItem item) {
            if (target == null) { return false; }
            var itemName = item.TreeModel == null ? item.ShortcutName : item.TreeModel.FullName;

            foreach (ShortcutRelationItem childItem in target.Items) {
                var childControl = childItem.TreeModel == null ? childItem.ShortcutName : childItem.TreeModel.FullName;
                if (String.Compare(itemName, childControl, StringComparison.CurrentCultureIgnoreCase) == 0) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same case-insensitive key comparison as DropTargetHasItem, against the profile's
        /// top-level items only.
        /// </summary>
        public static bool RootHasItem(ShortcutTemplateViewModel root, ShortcutRelationItem item) {
            if (root == null || root.ShortcutProfile == null) { return false; }
            var itemName = item.TreeModel == null ? item.ShortcutName : item.TreeModel.FullName;
            foreach (ShortcutRelationItem childItem in root.ShortcutProfile.Items) {
                var childControl = childItem.TreeModel == null ? childItem.ShortcutName : childItem.TreeModel.FullName;
                if (String.Compare(itemName, childControl, StringComparison.CurrentCultureIgnoreCase) == 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the other checks this uses ordinal, case-sensitive equality, and it matches a row
        /// whose FullName equals either the entry's TreeModel FullName or its ShortcutName; null
        /// entries or a null item never match.
        /// </summary>
        public static bool RootHasItem(ShortcutTemplateViewModel root, TreeModelBase item) {
            if (root == null || root.ShortcutProfile == null) { return false; }
            return root.ShortcutProfile.Items.Any(shortcutRelationItem =>
                (shortcutRelationItem != null && item != null) &&
                (((shortcutRelationItem.TreeModel != null) && (shortcutRelationItem.TreeModel.FullName == item.FullName)) ||
                (shortcutRelationItem.ShortcutName == item.FullName)));
        }

        /// <summary>
        /// Drops on a row target that row's ShortcutRelationItem; drops on empty space leave target
        /// null, which means the profile's top level.
        /// </summary>
        private void TreeViewDrop(object sender, DragEventArgs e) {
            try {
                TreeViewItem treeViewItem =
                    Helper.FindAnchestor<TreeViewItem>((DependencyObject) e.OriginalSource);
                ShortcutRelationItem target = null;
                if (treeViewItem != null) {
                    target = treeViewItem.Header as ShortcutRelationItem;
                }
                if (e.Data.GetDataPresent("TreeModelBase")) {
                    var rows = e.Data.GetData("TreeModelBase") as List<TreeModelBase>;
                    if (rows == null) { return; }
                    if (target == null)//We are trying to add TreeModelBase to main list
                    {
                        foreach (var row in rows) {
                            //Checking if item is already there in the main list.
                            if (RootHasItem(ViewModel, row)) {
                                MessageBox.Show(row.FullName + " already exists in " + ViewModel.ShortcutProfile.Name, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                continue;
                            }

                            // With ConfigSelectedItem set to null, AddItemExecute adds the row's
                            // Relation with no folder selected.
                            ViewModel.ConfigSelectedItem = target;
                            ViewModel.AddItemExecute(row.Relation);
                            ViewModel.SelectedItem = row;
                        }

                        return;
                    }
                    else//We are trying to add TreeModelBase to specific folder
                    {
                        foreach (TreeModelBase row in rows) {
                            //Checking if target drop already has item. If not we add item
                            if (DropTargetHasItem(target, row)) {
                                MessageBox.Show(row.FullName + " already exists in " + target.ShortcutName, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                // Inside a folder the first duplicate ends the whole drop; rows
                                // earlier in the list stay added.
                                return;
                            }
                            ViewModel.ConfigSelectedItem = target;
                            // The target is marked selected only while AddItemExecute runs and
                            // cleared straight after.
                            ViewModel.ConfigSelectedItem.IsSelected = true;                            
                            ViewModel.AddItemExecute(row.Relation);
                            ViewModel.ConfigSelectedItem.IsSelected = false;
                            ViewModel.SelectedItem = row;
                        }
                    }
                }
                else //We need to consider this as ShortcutRelationItem
                {
                    if (!e.Data.GetDataPresent("ShortcutEditTreeView")) { return; }

                    ShortcutRelationItem data = e.Data.GetData("ShortcutEditTreeView") as ShortcutRelationItem;
                    if (data == null) { return; }
                    if (target == data) { return; }
                    // Dropping on the item's current parent would leave it where it is, so nothing
                    // happens.
                    if (target == data.Parent) {
                        return;
                    }
                    // An item cannot be moved into its own subtree.
                    for (var ancestor = target; ancestor != null; ancestor = ancestor.Parent as ShortcutRelationItem) {
                        if (ancestor == data) { return; }
                    }

                    string treeModelBaseFullName = (data.TreeModel == null) ? data.ShortcutName : data.TreeModel.FullName;

                    if (target == null) {
                        //Trying to add item to main list
                        if (RootHasItem(ViewModel, data)) {
                            MessageBox.Show(treeModelBaseFullName + " already exists in " + ViewModel.ShortcutProfile.Name, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // A move is a delete followed by an add, and ConfigSelectedItem must point
                        // at the moved item for the delete and at the destination, null here, for
                        // the add.
                        ViewModel.ConfigSelectedItem = data;
                        // DeleteSelectedItem shows and swallows its own errors, so AddCommon below
                        // runs even if the delete failed.
                        DeleteSelectedItem();
                        ViewModel.ConfigSelectedItem = target;
                        ViewModel.AddCommon(data);
                        ViewModel.SelectedItem = data;
                    }
                    else {
                        // Only folders accept moved items; dropping on a leaf does nothing.
                        if (!target.IsFolder) {
                            //Avoid dragging non-folder item 
                            return;
                        }
                        if (DropTargetHasItem(target, data)) {
                            //Avoid duplication
                            MessageBox.Show(treeModelBaseFullName + " already exists in " + target.ShortcutName, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // The parent is read before the delete, and its IsSelected is cleared
                        // afterwards.
                        var parent = data.Parent; // Save the parent off 
                        ViewModel.ConfigSelectedItem = data;
                        DeleteSelectedItem();
                        if (parent != null) {
                            parent.IsSelected = false;
                        }
                        ViewModel.ConfigSelectedItem = target;
                        // As in the add path, the target is selected only for the duration of
                        // AddCommon.
                        ViewModel.ConfigSelectedItem.IsSelected = true;                        
                        ViewModel.AddCommon(data);
                        ViewModel.ConfigSelectedItem.IsSelected = false;
                        ViewModel.SelectedItem = data;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sets the control's cursor from the row under the pointer: No when it wraps a TreeModel,
        /// Arrow otherwise, including when no row is found. The cursor is not reset here after the
        /// drag ends.
        /// </summary>
        private void TreeRoot_GiveFeedback(object sender, GiveFeedbackEventArgs e) {
            TreeViewItem treeViewItemSource =
                Helper.FindAnchestor<TreeViewItem>((DependencyObject) e.OriginalSource);
            ShortcutRelationItem data = null;
            if (treeViewItemSource != null) {
                data = treeViewItemSource.Header as ShortcutRelationItem;
            }

            if (data != null && data.TreeModel != null) {
                this.Cursor = Cursors.No;
            }
            else {
                this.Cursor = Cursors.Arrow;
            }
            e.Handled = true;
        }


        #endregion
    }
}
