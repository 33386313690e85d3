/*
 * Holds the main tab strip: the tree tab and the shortcut manager tab first, then tabs added,
 * replaced or removed in answer to AddTabEvent and RemoveTabEvent, both sent through the UI
 * dispatcher before the collection changes. Tabs are matched by Header, ignoring case when adding
 * and with exact equality when removing or activating by name. Changing SelectedIndex passes the
 * old and new headers to the shared ColumnDataViewModel and stores the index in
 * Helper.ThisAddInUi.LastSelectedTabIndex, which SetActiveTab reads back to choose the tab to
 * show.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;
using Unity;
using MIMICShared;
using MIMICWPFLib.Infrastructure;
using Utilities;
using MIMICShared.Model;
using MIMICWPFLib.Services;
using MIMICWPFLib.ViewModel;
using System.Collections.Generic;
using System.Linq;
using MIMICShared.Services;

namespace MIMICWPFLib.ViewModel
{
    public class TabViewModel: MIMICViewModel, ITabViewModel
    {
        private int _selectedTab;
        private ObservableCollection<ITabControl> _items = new ObservableCollection<ITabControl>();
        private IEventAggregator eventAggregator;
        private IUnityContainer unityContainer;
        private ColumnDataViewModel columnModel;

        public ObservableCollection<ITabControl> TabItems
        {
            get
            {
                return _items;
            }
        }

        /// <summary>
        /// Column data is updated only when both the old and new indices are in range, so a move
        /// from -1 to 1 skips it; negative indices are not stored as the last selected tab.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                if (_selectedTab != value)
                {
                    var oldTabIndex = _selectedTab;
                    _selectedTab = value;
                    OnPropertyChanged("SelectedIndex");
                    OnPropertyChanged("RefreshVisibility");
                    if (oldTabIndex >= 0 && oldTabIndex < TabItems.Count && _selectedTab >= 0 && _selectedTab < TabItems.Count)
                    {
                        columnModel.UpdateData(TabItems[oldTabIndex].Header, TabItems[_selectedTab].Header);
                    }
                    if (value >= 0)
                    {
                        Helper.ThisAddInUi.LastSelectedTabIndex = value;
                    }
                }
            }
        }
        /// <summary>
        /// True only while the selected tab's header equals the tree tab header, ignoring case;
        /// false when no tab is selected.
        /// </summary>
        public bool RefreshVisibility
        {
            get
            {
                if (_selectedTab < 0 || _selectedTab >= TabItems.Count)
                {
                    return false;
                }
                return TabItems[_selectedTab].Header.Equals(AddinConstants.TREE_TAB_HEADER, StringComparison.InvariantCultureIgnoreCase);
            }
        }
        public Dispatcher UIThread
        {
            get
            {
                return unityContainer.Resolve<Dispatcher>();
            }
        }

        /// <summary>
        /// Leaves the tree tab at index 0 and the shortcut manager at index 1, restoring the
        /// manager's own last inner tab.
        /// </summary>
        public TabViewModel(IUnityContainer unityContainer, TreeViewModel treeModel, ShortcutManagerViewModel shortcutMgrVM)
        {
            this.unityContainer = unityContainer;
            eventAggregator = this.unityContainer.Resolve<IEventAggregator>();
            TabItems.Add(treeModel);

            eventAggregator.GetEvent<SetActiveTab>().Subscribe(SetActiveTab);
            eventAggregator.GetEvent<AddTabEvent>().Subscribe(AddTabEventHandler);
            eventAggregator.GetEvent<RemoveTabEvent>().Subscribe(RemoveTabEventHandler);

            this.ShortcutManagerViewModel = shortcutMgrVM;
            TabItems.Add(this.ShortcutManagerViewModel);
            this.ShortcutManagerViewModel.SelectedIndex = Helper.ThisAddInUi.LastShortcutSelectedTabIndex;
            columnModel = unityContainer.Resolve<ColumnDataViewModel>();
        }

        public ShortcutManagerViewModel ShortcutManagerViewModel { get; private set; }
        /// <summary>
        /// Ignores its argument and reselects the stored last index when that index is in range; if
        /// it is 0 and the first tab is hidden, 1 is chosen instead. For example, a stored 3 with
        /// two tabs changes nothing.
        /// </summary>
        public void SetActiveTab(ITabControl tab)
        {
            if (_items.Count > Helper.ThisAddInUi.LastSelectedTabIndex)
            {
                if (Helper.ThisAddInUi.LastSelectedTabIndex == 0 && TabItems != null && TabItems.Count > 0 && !TabItems[0].IsVisible)
                {
                    Helper.ThisAddInUi.LastSelectedTabIndex = 1;
                }
                SelectedIndex = Math.Max(Helper.ThisAddInUi.LastSelectedTabIndex, 0);
            }
        }
        /// <summary>
        /// Only queues the change on the dispatcher, so the collection is changed on the UI thread
        /// and after this call returns.
        /// </summary>
        public void AddTabEventHandler(ITabControl tab)
        {
            UIThread.BeginInvoke((System.Delegate)new Action<ITabControl>(AddTabEventHandlerUI), new object[] { tab });
        }
        /// <summary>
        /// A new header is appended; a header already present, ignoring case, is replaced at the
        /// same index so the tab keeps its position. Errors are logged, not rethrown.
        /// </summary>
        public void AddTabEventHandlerUI(ITabControl tab)
        {
            try
            {
                if (!DoesTabWithNameExists(tab.Header))
                {
                    TabItems.Add(tab);
                    SetActiveTab(tab);
                }
                else
                {
                    var index = TabItems.IndexOf(TabItems.First(t => t.Header.Equals(tab.Header, StringComparison.InvariantCultureIgnoreCase)));
                    TabItems.RemoveAt(index);
                    TabItems.Insert(index, tab);
                    SetActiveTab(tab);
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
        }
        public void RemoveTabEventHandler(ITabControl tab)
        {
            UIThread.BeginInvoke((System.Delegate)new Action<ITabControl>(RemoveTabEventHandlerUI), new object[] { tab });
        }
        public void RemoveTabEventHandlerUI(ITabControl tab)
        {
            RemoveTab(tab.Header);
        }

        /// <summary>
        /// Selects the first tab whose header matches exactly, case included; no match leaves the
        /// selection as it is.
        /// </summary>
        public void SetActiveTab(string tabHeader)
        {
            foreach (ITabControl tab in _items)
            {
                if (tab.Header == tabHeader)
                {
                    SelectedIndex = _items.IndexOf(tab);
                    return;
                }
            }
        }

        public void AddRecentRelationsTabIfNotExist(RecentRelationsViewModel recentRelTab)
        {
            int tempSelectedIndex = SelectedIndex;
            // Setting the index to 0 and back forces a selection-change notification so the view
            // refreshes; a missing tab is first put at the front, and the index moves with the
            // selected tab. When already on tab 0, the tab is re-inserted at the front instead.
            if (tempSelectedIndex != 0)
            {
                if (!TabItems.Contains(recentRelTab))
                {
                    TabItems.Insert(0, recentRelTab);
                    tempSelectedIndex++;
                }
                SelectedIndex = 0;
                SelectedIndex = tempSelectedIndex;
            }
            else
            {
                TabItems.Remove(recentRelTab);
                TabItems.Insert(0, recentRelTab);
            }
        }
        /// <summary>
        /// Removes only the first exact header match; when nothing matches, the collection is left
        /// unchanged and SelectedIndex is not adjusted.
        /// </summary>
        public void RemoveTab(string header)
        {
            int index = -1;
            foreach (ITabControl tab in _items)
            {
                if (tab.Header == header)
                {
                    index = _items.IndexOf(tab);
                    break;
                }
            }
            if (index != -1)
            {
                TabItems.RemoveAt(index);
            }
        }
        public void AddTab(ITabControl tab)
        {
            TabItems.Add(tab);
        }
        /// <summary>
        /// Compares ignoring case, matching the lookup AddTabEventHandlerUI uses to pick the tab to
        /// replace.
        /// </summary>
        private bool DoesTabWithNameExists(string name)
        {
            foreach (ITabControl tab in TabItems)
            {
                if (tab.Header.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
