/*
 * Code-behind for a tree of shortcut items that turns mouse, keyboard and expand events into calls
 * on the view model held in DataContext. Selecting sets the view model's selected items, and a
 * double click or Enter adds items to the basket. Typed letters and digits collect in a buffer
 * until a one-second timer fires; the search then runs over the visible items, flattened in
 * display order, and wraps to the top. Dragging the selected items starts once the mouse moves
 * past the system distance. A template selector picks the item template by item kind.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MIMICWPFLib.Infrastructure;
using MIMICWPFLib.Model;


using System.Windows.Threading;
using MIMICShared;
using MIMICWPFLib.Model.Shortcuts;
using MIMICWPFLib.ViewModel;
#pragma warning disable 674

namespace MIMICWPFLib.View.Shortcuts
{
    public partial class ShortcutTreeView
    {
        /// <summary>
        /// Null when DataContext is not a ShortcutTemplateViewModel, which is why most handlers
        /// return early.
        /// </summary>
        protected ShortcutTemplateViewModel ViewModel
        {
            get { return DataContext as ShortcutTemplateViewModel; }
        }

        #region Private Fields

        /// <summary>
        /// Position in the flattened list where PerformSearch begins; SearchByName sets it before
        /// each call.
        /// </summary>
        private int _startIndex;
        /// <summary>
        /// Started by the first key of a burst; its tick ends the typed prefix and runs the search.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Prefix typed since the last tick; it is cleared after each search.
        /// </summary>
        private string _searchText = string.Empty;
        private string _previousSearchText = string.Empty;
        #endregion

        public ShortcutTreeView()
        {
            InitializeComponent();
            TreeRoot.PreviewMouseDoubleClick += TreeRootPreviewMouseDoubleClick;
            TreeRoot.PreviewMouseLeftButtonUp += TreeRootPreviewMouseUp;
            TreeRoot.PreviewKeyDown += TreeViewKeyDown;

            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += DispatcherTimerTick;
            // The timer is not restarted on later keys, so the second counts from the first key:
            // typing "ab" within that second searches for "ab".
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }

        #region Event Handlers

        private void TreeRootSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A change made while the left button is down over an item comes from a click. It is
            // left to TreeRootPreviewMouseUp, which makes the same updates.
            var ht = VisualTreeHelper.HitTest(TreeRoot, Mouse.GetPosition(TreeRoot));
            if (ht?.VisualHit != null)
            {
                TreeViewItem hitTreeViewItem = FindAncestor<TreeViewItem>(ht.VisualHit);
                if (hitTreeViewItem != null && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    return;
                }
            }

            if (ViewModel == null) return;

            // Set to null when the new item is not a ShortcutRelationItem.
            if (e.NewValue != e.OldValue)
            {
                ViewModel.ConfigSelectedItem = e.NewValue as ShortcutRelationItem;
            }
            TreeModelBase model = TreeRoot.SelectedItem as TreeModelBase;
            // SelectedItem holds only basket-eligible items, but SelectedItemChanged still
            // receives the raw model, which may be null.
            ViewModel.SelectedItem = ItemIsOfInterestedType(model) ? model : null;
            ViewModel.SelectedItemChanged(model);
        }

        public virtual void TreeViewExpanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item == null) return;
            // Keeps the model's flag in step with the container before the children are loaded.
            if (item.DataContext is TreeModelBase model) model.IsExpanded = true;
            HandleExpand(item);
        }

        public virtual void TreeViewCollapsed(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item == null) return;
            if (item.DataContext is TreeModelBase model) model.IsExpanded = false;
        }

        private void HandleExpand(TreeViewItem item)
        {
            if (item == null) return;
            ShortcutRelationItem modelRelationItem = item.DataContext as ShortcutRelationItem;
            TreeModelBase model = item.DataContext as TreeModelBase;
            if (modelRelationItem == null && model == null) return;
            if (ViewModel == null) return;
            // Check first whether the item has valid child item and retrieve from DB, 
            //not the other way around as checking the list counts breaks PSCRD functionality
            if (modelRelationItem != null)
            {
                // A ShortcutRelationItem is handled first, and ExpandTree is asked to load only
                // when HasValidChildren is false.
                if (!modelRelationItem.HasValidChildren)
                {
                    ViewModel.ExpandTree(modelRelationItem);
                }
            }
            else if (!model.HasValidChildren)
            {
                ViewModel.ExpandTree(model);
            }
        }

        public virtual void TreeRootPreviewMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Need only left button click
            if (mouseButtonEventArgs.ChangedButton != MouseButton.Left) return;
            if (ViewModel == null) return;
            // Repeats the update that TreeRootSelectedItemChanged skipped while the button was
            // down; it runs on every left release, even when the selection is unchanged.
            ViewModel.ConfigSelectedItem = TreeRoot.SelectedItem as ShortcutRelationItem;

            TreeModelBase model = TreeRoot.SelectedItem as TreeModelBase;
            ViewModel.SelectedItem = ItemIsOfInterestedType(model) ? model : null;
            ViewModel.SelectedItemChanged(model);
        }

        public virtual void TreeRootPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            bool validClick = TreeViewModelBase.ValidDoubleClick(e);
            if (!validClick) return;
            ShortcutRelationItem shortcutItem = TreeRoot.SelectedItem as ShortcutRelationItem;

            TreeModelBase model = TreeRoot.SelectedItem as TreeModelBase;
            if (model == null) return;
            if (ViewModel== null) return;
            // Folders are never added, and the event is left unhandled so the double click goes on
            // to the item.
            if (shortcutItem != null && shortcutItem.IsFolder)
            {
                return;
            }
            if (ItemIsOfInterestedType(model))
            {
                ViewModel.AddToBasket(model);
                // Marking it handled stops the double click from reaching the item after the add.
                e.Handled = true;
            }
        }
        #endregion

        #region Private Helpers

        /// <summary>
        /// Compares exact types, so subclasses of these three models do not count.
        /// </summary>
        private static bool IsValidBucketType(Type itemType)
        {
            return itemType == typeof(FuturesTreeModel)
                || itemType == typeof(RelationTreeModel)
                   || itemType == typeof(ColumnTreeModel);

        }
        /// <summary>
        /// Eligible when a ShortcutRelationItem wraps a TreeModel of a bucket type, or when the
        /// model itself is one. A relation item without a TreeModel is tested by its own type,
        /// which is not a bucket type.
        /// </summary>
        private static bool ItemIsOfInterestedType(TreeModelBase model)
        {
            if(model == null)
                return false;
            var shortcutItem = model as ShortcutRelationItem;
            if (shortcutItem != null && shortcutItem.TreeModel != null)            
            {
                if(IsValidBucketType(shortcutItem.TreeModel.GetType()))
                {
                    return true;
                }
            }
            else if (IsValidBucketType(model.GetType()))
            {
                return true;
            }
            return false;
        }

        #endregion

        public void DeleteSelectedItem()
        {
            try
            {
                // Failures are shown in an error box owned by the containing window and are not
                // passed on.
                ViewModel.DeleteExecute();

            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), $"Error:{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            // After the bulk add, each selected item whose CanAddToBasket is false and whose
            // container is collapsed gets its children loaded and is expanded; a null container is
            // skipped.
            ViewModel.BulkAddToBasket();
            foreach (var item in ViewModel.SelectedItems)
            {
                if (!item.CanAddToBasket)
                {
                    TreeViewItem treeItem = TreeRoot.ContainerFromItem(item);
                    if (treeItem != null && !treeItem.IsExpanded)
                    {
                        HandleExpand(treeItem);
                        treeItem.IsExpanded = true;
                    }
                }
            }
        }

        private void ContextMenuContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Tests current itself first, then walks up the visual parents; returns null if none
        /// match.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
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

        private void TreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Return == e.Key)
            {
                // Enter runs the same bulk add as the context menu; the arguments are unused.
                MenuItemClick(null, null);   
                return;
            }
            if (Key.Escape == e.Key)
            {
                // Escape stops the timer, but the check below starts it again, so the one-second
                // wait begins anew; Escape itself adds nothing to the buffer.
                _dispatcherTimer.Stop();
            }

            if (!_dispatcherTimer.IsEnabled)
                _dispatcherTimer.Start();

            // The period and minus keys append "." and "_".
            if (e.Key == Key.OemPeriod)
            {
                _searchText += ".";
            }
            else if (e.Key == Key.OemMinus)
            {
                _searchText += "_";
            }
            else if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.A || e.Key > Key.Z) || ((e.Key == Key.LeftShift || e.Key == Key.RightShift)))
            {
                // Any key other than a digit or a letter is ignored.
                return;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
                _searchText += e.Key.ToString().Replace("D", "");
            else
                _searchText += e.Key.ToString();

        }

        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            // Searches only when something was typed; the timer stops either way, so the next key
            // starts a new burst.
            if (_searchText.Trim() != "")
            {
                if (!String.Equals(_previousSearchText, _searchText))
                {
                    _previousSearchText = _searchText;
                }
                SearchByName();
                _searchText = "";
            }
            _dispatcherTimer.Stop();
        }

        /// <summary>
        /// Lists each item followed by its visible descendants, in display order. It descends only
        /// into expanded containers whose first child is not a DummyTreeModel placeholder. On an
        /// exception it logs the error and returns the list built so far.
        /// </summary>
        private List<TreeModelBase> FlattenTreeStructure(IEnumerable<TreeModelBase> folderList)
        {
            var flattenedFolders = new System.Collections.Generic.List<TreeModelBase>();
            try
            {
                foreach (var folder in folderList)
                {
                    flattenedFolders.Add(folder);
                    var elem = TreeRoot.ContainerFromItem(folder);
                    if (folder is ShortcutRelationItem)
                    {
                        var item = folder as ShortcutRelationItem;
                        if (item.TreeModel != null)
                        {
                            if (elem?.IsExpanded == true && item.TreeModel.Children != null
                                && item.TreeModel.Children.Count > 0 && !(item.TreeModel.Children[0] is DummyTreeModel))
                            {
                                // A relation item that wraps a model follows that model's
                                // children.
                                List<TreeModelBase> fList = FlattenTreeStructure(item.TreeModel.Children);
                                flattenedFolders.AddRange(fList);
                            }
                        }
                        else if (item.Items != null && item.Items.Count > 0)
                        {
                            // A relation item without a model follows its TreeModelItems, whether
                            // or not it is expanded.
                            List<TreeModelBase> fList = FlattenTreeStructure(item.TreeModelItems);
                            flattenedFolders.AddRange(fList);
                        }

                    }
                    else if (elem?.IsExpanded == true && folder.Children != null && folder.Children.Count > 0
                        && !(folder.Children[0] is DummyTreeModel))
                    {
                        List<TreeModelBase> fList = FlattenTreeStructure(folder.Children);
                        flattenedFolders.AddRange(fList);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }

            return flattenedFolders;
        }

        private void SearchByName()
        {
            // Search starts at the last selected item and, with no match, starts again from 0;
            // with nothing selected, nothing happens. Example: with [A, B, Bc, D], B selected and
            // "b" typed, the search starts at 1, skips B and selects Bc.
            var flattenedFolders = FlattenTreeStructure(ViewModel.ShortcutProfile.TreeModelItems);
            if (ViewModel.SelectedItems.Count > 0)
            {
                var lastSelectIndex = ViewModel.SelectedItems.Count - 1;
                _startIndex = flattenedFolders.IndexOf(ViewModel.SelectedItems[lastSelectIndex]);
                if (_startIndex == -1)
                    _startIndex = 0;
                if (!PerformSearch(flattenedFolders, lastSelectIndex))
                {
                    _startIndex = 0;
                    PerformSearch(flattenedFolders, lastSelectIndex);
                }
            }
        }

        private bool PerformSearch(List<TreeModelBase> flattenedFolders, int lastSelectIndex)
        {
            for (int i = _startIndex; i < flattenedFolders.Count; i++)
            {
                var childNode = flattenedFolders[i];
                // Skips any node whose Name and FullName equal the last selected item's, so typing
                // the same prefix again moves on to the next match.
                if (childNode.Name != ViewModel.SelectedItems[lastSelectIndex].Name || childNode.FullName != ViewModel.SelectedItems[lastSelectIndex].FullName)
                {

                    // Case-insensitive prefix match: the lowercased name must begin with the
                    // lowercased buffer.
                    if (childNode.Name.ToLower().IndexOf(_searchText.ToLower(), StringComparison.Ordinal) == 0)
                    {
                        TreeViewItem treeItem = TreeRoot.ContainerFromItem(childNode);
                        // A match with no container is passed over and the search goes on.
                        if (treeItem != null)
                        {
                            HighlightNewNode(treeItem, childNode);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void HighlightNewNode(TreeViewItem treeItem, TreeModelBase childNode)
        {
            // Selecting the container raises SelectedItemChanged, and the view model is then told
            // of the node directly.
            treeItem.Focus();
            treeItem.IsSelected = true;
            treeItem.BringIntoView();
            ViewModel.SelectedItemChanged(childNode);
        }

        private Point _startPoint;
        private void TreeRootPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Press position relative to the window, compared in TreeViewMouseMove.
            _startPoint = e.GetPosition(null);
        }

        private void TreeViewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var mousePos = e.GetPosition(null);
                var diff = _startPoint - mousePos;

                // The drag starts only after the mouse moves farther than the system minimum on
                // either axis.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    
                    List<TreeModelBase> treeList = ViewModel.SelectedItems;
                    if (treeList == null)
                        return;

                    // The drop target reads the selected list under "TreeModelBase_Shortcut" and
                    // this view under "DragSource"; DoDragDrop returns only when the drag ends.
                    DataObject dragData = new DataObject("TreeModelBase_Shortcut", treeList);
                    dragData.SetData("DragSource", this);

                    // Start the drag-and-drop operation
                    DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
                }
            }
        }

        private void TreeMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Since we are using the TreeView item source we will need to cast sender as TreeViewItem
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null)
            {
                TreeModelBase header = treeViewItem.Header as TreeModelBase;
                // Focuses the item only when it is not selected and can go in the basket; the
                // event is always marked handled so it stops at this item.
                if (header != null && !header.IsSelected && header.CanAddToBasket)
                {
                    treeViewItem.Focus();
                }
                e.Handled = true;
            }
        }

    }

    /// <summary>
    /// Folder relation items get "ShortcutTemplate", other relation items
    /// "RelationTreeViewTemplate" and any other item "TreeViewTemplate". The result is null when an
    /// input is null or the resource is not found.
    /// </summary>
    public class ShortcutTreeviewDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null)
            {
                if (item is MIMICWPFLib.Model.Shortcuts.ShortcutRelationItem)
                {
                    if ((item as MIMICWPFLib.Model.Shortcuts.ShortcutRelationItem).IsFolder)
                    {
                        return element.TryFindResource("ShortcutTemplate") as DataTemplate;
                    }
                    else
                    {
                        return element.TryFindResource("RelationTreeViewTemplate") as DataTemplate;
                    }
                }
                else
                {
                    return element.TryFindResource("TreeViewTemplate") as DataTemplate;
                }
            }

            return null;
        }
    }
}
