/*
 * Code-behind for a tree of TreeModelBase items bound to a TreeViewModel, used to pick items for
 * the shortcut configuration. Selection is pushed to the view model on mouse-up, or at once when
 * the change does not come from a left press. Expanding a node loads its children on demand.
 * Double-click adds the item's Relation to the enclosing window's ShortcutTemplate. Typed letters,
 * digits, periods and minus signs build a search text that a one-second timer turns into a prefix
 * search over the visible nodes. Dragging starts a drag of the current selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MIMICShared;
using MIMICWPFLib.Infrastructure;
using MIMICWPFLib.Model;
using MIMICWPFLib.ViewModel;

namespace MIMICWPFLib.View.Shortcuts
{
    /// <summary>
    /// Interaction logic for ShortcutMIMHierarchy.xaml
    /// </summary>
    public partial class ShortcutMIMHierarchy
    {
        #region Class Members

        /// <summary>
        /// Prefix for the message shown when adding an item to the shortcut fails.
        /// </summary>
        private static string ERROR_HEADER = "Server error";

        /// <summary>
        /// Position in the flattened tree where PerformSearch starts scanning; SearchByName resets
        /// it on every search.
        /// </summary>
        private int _startIndex;
        /// <summary>
        /// Characters typed since the last timer tick; cleared after each search.
        /// </summary>
        private string _searchText = string.Empty;
        private string _previousSearchText = string.Empty;

        /// <summary>
        /// Started by the first key of a burst and not restarted by later keys, so the search runs
        /// one second after that first key with everything typed in the meantime.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;

        // Stores postition when mouse is down.
        private Point _startPoint;

        #endregion Class Members

        #region Constructor

        public ShortcutMIMHierarchy()
        {
            InitializeComponent();

            TreeRoot.PreviewMouseDoubleClick += TreeRootPreviewMouseDoubleClick;
            TreeRoot.PreviewMouseLeftButtonUp += TreeRootPreviewMouseUp;
            TreeRoot.SelectedItemChanged += TreeRootSelectedItemChanged;

            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += DispatcherTimerTick;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }
        #endregion constructor

        #region Event Handlers

        private void TreeRootSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Handle mouse down
            var ht = VisualTreeHelper.HitTest(TreeRoot, Mouse.GetPosition(TreeRoot));
            // Walks up from the element under the mouse to the TreeViewItem containing it, if any.
            var treeItem = ht == null ? null : FindAncestor<TreeViewItem>(ht.VisualHit);

            // While the left button is held over an item the change is left to
            // TreeRootPreviewMouseUp; keyboard and other changes are handled immediately.
            if (treeItem != null && Mouse.LeftButton == MouseButtonState.Pressed) // Mouse down
            {
                return;
            }
            HandleSelection();
        }

        /// <summary>
        /// Expanded bubbles up from nested items, so OriginalSource is the item actually expanded.
        /// </summary>
        public virtual void TreeViewExpanded(object sender, RoutedEventArgs e)
        {
            var treeViewItem = e.OriginalSource as TreeViewItem;
            if (treeViewItem == null)
            {
                return;
            }
            var treeItem = treeViewItem.DataContext as TreeModelBase;
            if (treeItem == null)
            {
                return;
            }
            if (ViewModel == null)
            {
                return;
            }
            // Children are fetched only when the item reports HasValidChildren as false, so an
            // item already loaded is not fetched again.
            if (treeItem.HasValidChildren == false)
            {
                ViewModel.RetrieveChildRels(treeItem);
            }
        }

        public virtual void TreeRootPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks that TreeViewModelBase.ValidDoubleClick rejects are left unhandled.
            if (TreeViewModelBase.ValidDoubleClick(e) == false)
            {
                return;
            }
            var treeItem = TreeRoot.SelectedItem as TreeModelBase;
            if (treeItem == null)
            {
                return;
            }
            AddToShortcut(treeItem);
            // Marks the double-click handled only when an item was selected.
            e.Handled = true;
        }

        protected TreeViewModel ViewModel
        {
            get { return DataContext as TreeViewModel; }
        }

        /// <summary>
        /// Continuous, contract and column nodes are never added; the exact type is compared, so
        /// subclasses of those types pass this check.
        /// </summary>
        private void AddToShortcut(TreeModelBase treeItem)
        {
            var type = treeItem.GetType();
            if (type == typeof (ContinuousTreeModel) || type == typeof (ContractTreeModel) || type == typeof (ColumnTreeModel))
            {
                return;
            }

            var model = GetParentModel();
            if (model != null)
            {
                try
                {
                    // Items without a Relation are silently skipped.
                    if (treeItem.Relation != null)
                    {
                        model.ShortcutTemplate.AddItemExecute(treeItem.Relation);
                    }
                }
                catch (Exception ex)
                {
                    var window = Window.GetWindow(this);
                    var msg = string.Format("{0}:{1}", ERROR_HEADER, ex.Message);
                    // The nearest window is used as the message box owner.
                    MessageBox.Show(window, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private ShortcutConfigureViewModel GetParentModel()
        {
            var parent = UIHelper.FindVisualParent<Window>(this);
            // Null when the control is not inside a window or the window's DataContext is another
            // type; double-click then does nothing.
            return parent?.DataContext as ShortcutConfigureViewModel;
        }

        private void TreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                // Escape stops the timer, and the check right after starts it again, so Escape
                // restarts the one-second wait without adding a character.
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
                // The unshifted minus key is recorded as an underscore.
                _searchText += "_";
                return;
            }

            // Only the letter keys and top-row digit keys add text; numeric keypad keys are
            // ignored.
            if ((((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9)
             || ((int)e.Key >= (int)Key.A && (int)e.Key <= (int)Key.Z))
             && !(e.Key == Key.LeftShift || e.Key == Key.RightShift))
            {
                if ((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9)
                {
                    // Key.D7.ToString() is "D7", so removing "D" leaves "7".
                    _searchText += e.Key.ToString().Replace("D", "");
                }
                else
                {
                    // Letter keys give upper-case names such as "A"; the search lower-cases both
                    // sides, so case does not matter.
                    _searchText += e.Key.ToString();
                }
            }
        }

        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            // A buffer of only spaces runs no search, but the timer is still stopped below.
            if (_searchText.Trim() != string.Empty)
            {
                if (!string.Equals(_previousSearchText, _searchText))
                {
                    _previousSearchText = _searchText;
                }

                SearchByName();
                _searchText = "";
            }
            _dispatcherTimer.Stop();
        }

        /// <summary>
        /// Returns nodes in depth-first pre-order, entering only expanded nodes whose first child
        /// is not a DummyTreeModel placeholder; for expanded A with children B and C, and B
        /// collapsed, the result is A, B, C.
        /// </summary>
        private List<TreeModelBase> FlattenTreeStructure(IEnumerable<TreeModelBase> folderList)
        {
            var list = new List<TreeModelBase>();
            try
            {
                foreach (var folder in folderList)
                {
                    list.Add(folder);

                    if ((TreeRoot.ContainerFromItem(folder).IsExpanded)                       &&
                        (folder.Children != null)                                             &&
                        (folder.Children.Count > 0)                                           &&
                        (!(folder.Children[0] is DummyTreeModel)))
                    {
                        var childList = FlattenTreeStructure(folder.Children);
                        list.AddRange(childList);
                    }
                }
            }
            catch (Exception e)
            {
                // On error the exception is logged and the nodes gathered so far are returned.
                Helper.LogError(e);
            }
            return list;
        }

        /// <summary>
        /// With nothing selected no search runs.
        /// </summary>
        private void SearchByName()
        {
            var flattenedFolders = FlattenTreeStructure(ViewModel.RootItems);

          
            if (ViewModel.SelectedItems.Count > 0)
            {
                int lastSelectIndex = ViewModel.SelectedItems.Count-1;

                // The scan starts at the last selected item; if that item is not among the visible
                // nodes it starts from the top.
                _startIndex = flattenedFolders.IndexOf(ViewModel.SelectedItems[lastSelectIndex]);

                if(_startIndex == -1)
                {
                    _startIndex = 0;
                }
                // When nothing matches from the selection onward, the scan repeats from the first
                // node, wrapping around the tree.
                if (!PerformSearch(flattenedFolders, lastSelectIndex))
                {
                    _startIndex = 0;
                    PerformSearch(flattenedFolders, lastSelectIndex);
                }
            }
        }

        /// <summary>
        /// Skips the node equal to the last selection by Name and FullName and picks the first node
        /// whose name starts with the search text, ignoring case, and that has a container; for
        /// search "ab" with the selection at 3 on "Abc", node 4 "Xyz" and node 5 "abd", node 5 is
        /// picked.
        /// </summary>
        private bool PerformSearch(List<TreeModelBase> flattenedFolders, int lastSelectIndex)
        {
            for (int i = _startIndex; i < flattenedFolders.Count; i++)
            {
                var folder = flattenedFolders[i];
                if (folder.Name != ViewModel.SelectedItems[lastSelectIndex].Name || folder.FullName != ViewModel.SelectedItems[lastSelectIndex].FullName)
                {
                    if (folder.Name.ToLower().IndexOf(_searchText.ToLower()) == 0)
                    {
                        var viewNode = TreeRoot.ContainerFromItem(folder);
                        if (viewNode != null)
                        {
                            HighlightNewNode(viewNode, folder);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void HighlightNewNode(TreeViewItem treeItem, TreeModelBase childNode)
        {
            // Focus, selection and scrolling update the view; the view model is told of the new
            // node separately.
            treeItem.Focus();
            treeItem.IsSelected = true;
            treeItem.BringIntoView(); 
            ViewModel.SelectedItemChanged(childNode);
        }

        public void TreeRootPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var ht = VisualTreeHelper.HitTest(TreeRoot, Mouse.GetPosition(TreeRoot));
            var treeItem = ht == null ? null : FindAncestor<TreeViewItem>(ht.VisualHit);
            // Pairs with the check in TreeRootSelectedItemChanged so a left click on an item
            // pushes the selection once the button is released.
            if (treeItem != null && e.ChangedButton == MouseButton.Left) // Mouse up
            {
                HandleSelection();
            }
        }

        private void HandleSelection()
        {
            if (ViewModel == null)
            {
                return;
            }
            var treeItem = TreeRoot.SelectedItem as TreeModelBase;
            // Items that cannot go into the basket clear SelectedItem, yet SelectedItemChanged
            // still receives the raw item, which may be null.
            if(treeItem != null && treeItem.CanAddToBasket)
            {
                ViewModel.SelectedItem = treeItem;
            }
            else
            {
                ViewModel.SelectedItem = null;
            }
            ViewModel.SelectedItemChanged(treeItem);
        }

        /// <summary>
        /// Checks the starting element itself first, then each visual parent, returning null when
        /// no ancestor of type T exists.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            if (current == null)
            {
                return null;
            }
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
        #endregion Event Handlers

        #region TreeView Drag and Drop Events
        private void TreeRootPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Taken relative to the window so it matches the positions read in
            // TreeRootPreviewMouseMove.
            _startPoint = e.GetPosition(null);
        }

        private void TreeRootPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Get the current mouse position
                Point mousePos = e.GetPosition(null);
                Vector diff = _startPoint - mousePos;
                // A drag starts only once the pointer has moved past the system drag thresholds
                // with the left button still down.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                   Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    var items = new List<TreeModelBase>();
                    // The selection is copied into a new list so the drag data does not hold the
                    // view model's own collection.
                    foreach (TreeModelBase item in ViewModel.SelectedItems)
                    {
                        items.Add(item);
                    }
                    if (items.Count > 0)
                    {
                        // The data carries the items under the "TreeModelBase" format and this
                        // control under "DragSource"; DoDragDrop blocks until the drop finishes.
                        var data = new DataObject("TreeModelBase", items);
                        data.SetData("DragSource", this);
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                    }
                }
            }
        }
        #endregion // TreeView Drag and Drop Events
    }
}
