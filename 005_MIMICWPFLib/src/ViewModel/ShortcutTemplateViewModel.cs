/*
 * Backs one shortcut-profile tab. Construction starts loading a Profile through IShortcutService.
 * After that, the profile's tree of ShortcutRelationItem entries is kept in step with the server
 * through the service's synchronous alias calls for add, delete, edit and shift, and each of them
 * throws with the server's error message when the call fails. ConfigSelectedItem is the shared
 * target of those edits, and a new entry goes under it only when it is a selected folder. A
 * separate path, SelectedItemChanged, turns plain, Ctrl and Shift clicks into the SelectedItems
 * list, which BulkAddToBasket and CanBeAddedRelList read, and every basket action does nothing
 * unless DisplayGOContextMenu is true.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using Unity;
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.Services;
using MIMICWPFLib.Infrastructure;
using MIMICWPFLib.Model;
using MIMICWPFLib.Model.Shortcuts;
using MIMICWPFLib.Services;
using System.Collections.Generic;
using System.Linq;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Implements ITabControl so a TabViewModel can host it, with Header giving the tab text and
    /// IsVisible always true.
    /// </summary>
    public class ShortcutTemplateViewModel : MIMICViewModel, ITabControl
    {
        public const string ADD_FOLDER_TITLE = "Add Folder";
        public const string EDIT_SHORTCUT = "Edit Shortcut";

        protected IEventAggregator eventAggregator;
        protected readonly IUnityContainer unityContainer;
        protected NotificationViewModel notificationModel;
        private ColumnDataViewModel _columnDataViewModel;
        /// <summary>
        /// Gate for every basket action in this class; while false, both AddToBasket overloads and
        /// BulkAddToBasket return at once.
        /// </summary>
        protected bool _displayGOContextMenu;
        private Profile shortcutProfile;
        private bool _failToLoad;
        /// <summary>
        /// Full relation names gathered by the latest BulkAddToBasket; the list is cleared at the
        /// start of each call, so it only ever reflects one run.
        /// </summary>
        private readonly List<string> _relInfoList = new List<string>();
        /// <summary>
        /// Target of add, delete, edit and shift; AddCommon nests new entries under it only when
        /// IsFolderSelected holds.
        /// </summary>
        private ShortcutRelationItem configSelectedItem = null;
        /// <summary>
        /// Key of the value string that ShiftUpDown sends to updateAliasSync, for example
        /// "shift_distance=-1" for a move up.
        /// </summary>
        public const string SHIFT_DISTANCE = "shift_distance";
        /// <summary>
        /// Node whose FullName and child count the view shows; the setter moves a PropertyChanged
        /// subscription to whichever node is current.
        /// </summary>
        private TreeModelBase _lastSelectedNode = null;
        private TreeModelBase _selectedItem;
        /// <summary>
        /// Anchor for Shift range selection: every plain or Ctrl click sets it, a Shift click sets
        /// it only when it is still null, and later Shift clicks leave it in place.
        /// </summary>
        private TreeModelBase _fromItemForShift = null;
        /// <summary>
        /// Items this class has marked IsSelected; ClearSelection resets both the flags and the
        /// list together, so they stay in step.
        /// </summary>
        private readonly List<TreeModelBase> _selectedItems = new List<TreeModelBase>();

        /// <summary>
        /// Dependencies are resolved first, then a placeholder Profile is built from the given
        /// fields; LoadShortcut must run last because it reads ShortcutProfile.IdOrName and
        /// UserName, and its callback may replace ShortcutProfile.
        /// </summary>
        public ShortcutTemplateViewModel(IUnityContainer unityContainer, string id, string name, bool ispublic, string username) 
        {
            this.unityContainer = unityContainer;
            _columnDataViewModel = unityContainer.Resolve<ColumnDataViewModel>();
            ShortcutProfile = new Profile(name, id, ispublic, username);
            notificationModel = (NotificationViewModel)this.unityContainer.Resolve<INotificationViewModel>();
            eventAggregator = this.unityContainer.Resolve<IEventAggregator>();
            _failToLoad = false;
            ConfigSelectedItem = null;
            LoadShortcut();
        }

		public virtual bool DisplayGOContextMenu
		{
            get
            {
                return _displayGOContextMenu;
            }
            set
            {
                if (_displayGOContextMenu != value)
                {
                    _displayGOContextMenu = value;
                    OnPropertyChanged("DisplayGOContextMenu");     
                }
            }
		}

        public Profile ShortcutProfile
        {
            get
            {
                return shortcutProfile;
            }
            set
            {
                shortcutProfile = value;
                OnPropertyChanged("ShortcutProfile");
            }
        }

        /// <summary>
        /// Hides the notification bar, then adds the wrapped TreeModel; an item whose TreeModel is
        /// null adds nothing.
        /// </summary>
        public virtual void AddToBasket(ShortcutRelationItem shortcutItem)
        {
            if (!DisplayGOContextMenu) return;
            PreCommandExecute();
            if (CanAddToBasket(null) && shortcutItem.TreeModel != null)
            {
                shortcutItem.TreeModel.AddToBasket(unityContainer);
            }
        }

		public virtual void AddToBasket(TreeModelBase treeModel)
		{
			if (!DisplayGOContextMenu) return;
			PreCommandExecute();
			if (treeModel != null)
			{
				treeModel.AddToBasket(unityContainer);
			}
		}

        /// <summary>
        /// Filters only on each item's own CanAddToBasket, whereas BulkAddToBasket also accepts
        /// shortcut items whose wrapped TreeModel can be added.
        /// </summary>
        private IEnumerable<TreeModelBase> CanBeAddedList { get { return SelectedItems.Where(item => item.CanAddToBasket); } }

        public IEnumerable<relInfo> CanBeAddedRelList { get { return CanBeAddedList.Select(treemodel => treemodel.Relation); } }

        /// <summary>
        /// Builds one RelationItemWColumnName per eligible selected item and publishes them all in
        /// a single AddBulkToBasket event; the event is published even when no item qualifies and
        /// the list is empty.
        /// </summary>
        public void BulkAddToBasket()
        {
            if (!DisplayGOContextMenu) return;
            var List = new List<RelationItemWColumnName>();
            _relInfoList.Clear();
            foreach (TreeModelBase item in SelectedItems) 
            {
                var shortcut_item = item as ShortcutRelationItem;
                if (item.CanAddToBasket || (shortcut_item != null && shortcut_item.TreeModel != null && shortcut_item.TreeModel.CanAddToBasket))
                {
                    string desc1 = Helper.RelFullName(item.Relation);
                    _relInfoList.Add(desc1);
                    RelationItemWColumnName tmpItemNCol;
                    // Column items carry their column name as a fourth argument; every other item
                    // type is sent as a bare relation.
                    if (item is ColumnTreeModel)
                    {
                        var itemcol = item as ColumnTreeModel;
                        tmpItemNCol = new RelationItemWColumnName(itemcol.Relation.name, item.Relation.desc, item.Relation.path, itemcol.Name);
                    }
                    else
                    {
                        tmpItemNCol = new RelationItemWColumnName(item.Relation.name, item.Relation.desc, item.Relation.path);
                    }
                    List.Add(tmpItemNCol);
                }
            }
            eventAggregator.GetEvent<AddBulkToBasket>().Publish(List);
        }

        public NotificationViewModel Notification
        {
            get { return notificationModel; }
        }

        protected bool CanAddToBasket(object arg)
        {
            return true;
        }

        protected void PreCommandExecute()
        {
            notificationModel.ShowNotificationBar = false;
        }

        /// <summary>
        /// Shared UI dispatcher from Helper, passed to InitTreeModel when relation items are
        /// created or expanded.
        /// </summary>
        protected System.Windows.Threading.Dispatcher Dispatcher { get { return Helper.Dispatcher; } }

        /// <summary>
        /// Counts only top-level entries, so a profile with one empty folder still reports true.
        /// </summary>
        public bool RelationsExist
        {
            get { return ShortcutProfile.Items.Count > 0; }
        }

        public IShortcutService ShortcutService
        {
            get { return unityContainer.Resolve<IShortcutService>(); }
        }

        public IRelInfoService RelationService
        {
            get { return unityContainer.Resolve<IRelInfoService>(); }
        }


        #region load shortcut
        /// <summary>
        /// Reads with the placeholder's id or name and user name; LoadShortcutComplete receives the
        /// result.
        /// </summary>
        private void LoadShortcut()
        {
            ShortcutService.readProfile(ShortcutProfile.IdOrName, ShortcutProfile.UserName, LoadShortcutComplete);
        }

        /// <summary>
        /// On success the loaded profile replaces the placeholder but keeps the earlier user name
        /// if the loaded one has none; on an error message or a null profile the placeholder stays
        /// and FailToLoad turns true.
        /// </summary>
        private void LoadShortcutComplete(Profile p, WebServiceResult result)
        {
            if (string.IsNullOrEmpty(result.errormsg) && p != null)
            {
                var username = ShortcutProfile.UserName;
                var oldname = ShortcutProfile.Name;

                ShortcutProfile = p;
                if (string.IsNullOrEmpty(p.UserName))
                {
                    ShortcutProfile.UserName = username;
                }

                // Case-sensitive comparison, so renaming "Sales" to "sales" still raises Header;
                // an unchanged name raises nothing.
                if (string.Compare(oldname, ShortcutProfile.Name) != 0)
                {
                    OnPropertyChanged("Header");
                }
            }
            else
            {
                _failToLoad = true;
                OnPropertyChanged("FailToLoad");
            }
        }
        #endregion

        private ServiceSetting ServiceSetting
        {
            get
            {
                return unityContainer.Resolve<ServiceSetting>();
            }
        }

        public bool FailToLoad
        {
            get
            {
                return _failToLoad;
            }
        }

        /// <summary>
        /// An empty owner or one matching ServiceSetting.username (ignoring case) shows the bare
        /// name; for example profile "My_Set" owned by "bob" viewed as "alice" gives
        /// "My__Set(bob)", with underscores doubled so WPF shows them literally instead of as an
        /// access-key marker.
        /// </summary>
        public string Header
        {
            get
            {
                string name = "";
                if (string.IsNullOrEmpty(shortcutProfile.UserName) ||
                    string.Compare(shortcutProfile.UserName, ServiceSetting.username, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    name = ShortcutProfile.Name;
                }
                else
                {
                    name = shortcutProfile.Name + "(" + shortcutProfile.UserName + ")";
                }

                name = name.Replace("_", "__");
                return name;
            }
        }

        public bool IsVisible
        {
            get
            {
                return true;
            }
        }

        public bool CanAdd(object o)
        {
            return true;
        }


        /// <summary>
        /// Builds folder parameters only; AddCommon decides where the folder goes and registers it
        /// with the service.
        /// </summary>
        public void AddFolderExecute(string name, string desc)
        {
            var param = new ShortcutItemParams();
            param.name = name;
            param.desc = desc;
            param.xmimtype = ShortcutItemType.SHORTCUTFOLDER;

            AddCommon(param);
        }

        /// <summary>
        /// The item type comes from casting relation.type to ShortcutItemType, and the tree model
        /// is initialised before adding so the new entry can be expanded; a null relation is
        /// ignored.
        /// </summary>
        public void AddItemExecute(relInfo relation)
        {
            if (relation == null)
            {
                return;
            }

            var item = ShortcutRelationItem.BuildItem(new ShortcutItemParams { rel = relation, xmimtype = (ShortcutItemType)relation.type });
            item.InitTreeModel(Dispatcher);
            AddCommon(item);
        }

        public void AddCommon(ShortcutItemParams sParams)
        {
            AddCommon(ShortcutRelationItem.BuildItem(sParams));
        }

        /// <summary>
        /// Parent is set before createAliasSync receives the item; the local tree changes only when
        /// the call succeeds, going under the selected folder or at the top level.
        /// </summary>
        public void AddCommon(ShortcutRelationItem item)
        {
            String name = item.Name;
            if (IsFolderSelected())
            {
                item.Parent = ConfigSelectedItem;
            }
            else
            {
                item.Parent = null;
            }
            var aliasinfo = ShortcutService.createAliasSync(shortcutProfile.IdOrName, item);
            if (aliasinfo.IsSuccess)
            {
                if (IsFolderSelected())
                {
                    // A folder that still holds only its placeholder child is emptied first, so
                    // the placeholder does not sit beside the new entry.
                    if (ConfigSelectedItem.HasOnlyDummyChild())
                    {
                        ConfigSelectedItem.ClearItems();
                    }
                    ConfigSelectedItem.Items.Add(item);
                }
                else
                {
                    shortcutProfile.Items.Add(item);
                }
            }
            else
            {
                throw new Exception(aliasinfo.errormsg);
            }

        }

        #region delete
        /// <summary>
        /// Needs at least one top-level entry and a selection; the ConfigSelectedItem setter raises
        /// this property whenever the selection changes.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return shortcutProfile.Items.Count > 0 && ConfigSelectedItem != null;
            }
        }
        /// <summary>
        /// Deletes by AliasPath on the server, then removes the entry from its parent folder's
        /// Items or, for a top-level entry, from the profile.
        /// </summary>
        public void DeleteExecute()
        {
            if (ConfigSelectedItem == null)
            {
                return;
            }

            var aliasinfo = ShortcutService.deleteAliasSync(shortcutProfile.IdOrName, ConfigSelectedItem.AliasPath);
            if (aliasinfo.IsSuccess)
            {
                if (ConfigSelectedItem.Parent == null)
                {
                    shortcutProfile.Items.Remove(ConfigSelectedItem);
                }
                else
                {
                    ConfigSelectedItem.Parent.Items.Remove(ConfigSelectedItem);
                }
            }
            else
            {
                throw new Exception(aliasinfo.errormsg);
            }
        }

        #endregion

        #region edit shortcut
        public bool CanEdit()
        {
            return ConfigSelectedItem != null;
        }

        /// <summary>
        /// Sets the new name and description, and AliasPath to the new name, before calling
        /// updateAliasSync, which is keyed by the old alias path and sent an empty extra value; on
        /// failure the name and description are restored before throwing.
        /// </summary>
        public void EditExecute(string shortcutname, string shortcutdescription)
        {
            if (ConfigSelectedItem != null)
            {
                var oldname = ConfigSelectedItem.ShortcutName;
                var olddescription = ConfigSelectedItem.ShortCutDescription;
                string oldaliaspath = this.ConfigSelectedItem.AliasPath;
                ConfigSelectedItem.ShortcutName = shortcutname;
                ConfigSelectedItem.ShortCutDescription = shortcutdescription;
                var tmpoldname = ConfigSelectedItem.AliasPath;
                ConfigSelectedItem.AliasPath = shortcutname;
                var aliasinfo = ShortcutService.updateAliasSync(shortcutProfile.IdOrName, oldaliaspath, ConfigSelectedItem, string.Empty);
                if (!aliasinfo.IsSuccess)
                {
                    ConfigSelectedItem.ShortcutName = oldname;
                    ConfigSelectedItem.ShortCutDescription = olddescription;
                    throw new Exception(aliasinfo.errormsg);
                }
            }
        }
        #endregion

        #region shift up or shift down
        /// <summary>
        /// Moves the selection one place among its siblings. Nothing happens with no selection, an
        /// entry not found, or an entry already at the edge in the chosen direction. The local Move
        /// runs only after the server accepts; for example index 2 of 4 moving down becomes Move(2,
        /// 3).
        /// </summary>
        public void ShiftUpDown(bool isUp)
        {
            if (ConfigSelectedItem != null)
            {
                ObservableCollection<ShortcutRelationItem> items = null;
                if (ConfigSelectedItem.Parent == null)
                {
                    items = ShortcutProfile.Items;
                }
                else
                {
                    items = ConfigSelectedItem.Parent.Items;
                }

                if (items == null)
                {
                    return;
                }

                int index = items.IndexOf(ConfigSelectedItem);
                if (index == -1)
                {
                    return;
                }

                if (isUp && index == 0)
                {
                    return;
                }

                if (!isUp && index == items.Count - 1)
                {
                    return;
                }

                string value = string.Format("{0}={1}", SHIFT_DISTANCE, isUp ? -1 : 1);
                var aliasinfo = ShortcutService.updateAliasSync(shortcutProfile.IdOrName,
                                                    ConfigSelectedItem.AliasPath,
                                                    ConfigSelectedItem,
                                                    value);
                if (!aliasinfo.IsSuccess)
                {
                    throw new Exception(aliasinfo.errormsg);
                }
                items.Move(index, isUp ? index - 1 : index + 1);
            }
        }
        #endregion

        /// <summary>
        /// Also raises CanDelete, which depends on this value; both events fire on every set, even
        /// with the same item.
        /// </summary>
        public ShortcutRelationItem ConfigSelectedItem
        {
            get
            {
                return configSelectedItem;
            }
            set
            {
                configSelectedItem = value;
                OnPropertyChanged("ConfigSelectedItem");
                OnPropertyChanged("CanDelete");
            }
        }


        /// <summary>
        /// The entry's own IsSelected flag must be true as well as its type being a folder;
        /// otherwise AddCommon places new entries at the top level.
        /// </summary>
        public bool IsFolderSelected()
        {
            return ConfigSelectedItem != null && ConfigSelectedItem.IsSelected && ConfigSelectedItem.XmimType == (int)ShortcutItemType.SHORTCUTFOLDER;
        }

        /// <summary>
        /// Folders build their children from the profile; relation entries first get a tree model
        /// and then load relation children through the service.
        /// </summary>
        public void ExpandTree(ShortcutRelationItem item)
        {
            if (item.IsFolder)
            {
                item.BuildFolderChildren(unityContainer, ShortcutProfile);
            }
            else
            {
                item.InitTreeModel(Dispatcher);
                item.BuildChildren(RelationService);
            }
        }
        public void ExpandTree(TreeModelBase item)
        {
            item.BuildChildren(RelationService);
        }

        public TreeModelBase LastSelectedNode
        {
            get { return _lastSelectedNode; }
            set
            {
                if (_lastSelectedNode == value) return;
                if (_lastSelectedNode != null) _lastSelectedNode.PropertyChanged -= _lastSelectedNode_PropertyChanged;
                _lastSelectedNode = value;
                if (_lastSelectedNode != null) _lastSelectedNode.PropertyChanged += _lastSelectedNode_PropertyChanged;
                OnPropertyChanged("FullName");
                OnPropertyChanged("NumberOfChildrenStr");
            }
        }

        /// <summary>
        /// Forwards only NumberOfChildrenStr changes, so the view's count follows the node as its
        /// children load.
        /// </summary>
        void _lastSelectedNode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "NumberOfChildrenStr") return;
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// For shortcut entries the count comes from the wrapped TreeModel when one exists, since
        /// that model holds the relation children.
        /// </summary>
        public string NumberOfChildrenStr
        {
            get
            {
                if (LastSelectedNode is ShortcutRelationItem && (LastSelectedNode as ShortcutRelationItem).TreeModel != null)
                {
                    return (LastSelectedNode as ShortcutRelationItem).TreeModel.NumberOfChildrenStr;
                }
                return LastSelectedNode != null ? LastSelectedNode.NumberOfChildrenStr : string.Empty;
            }
        }

        public string FullName
        {
            get { return LastSelectedNode != null ? LastSelectedNode.FullName : string.Empty; }
        }

		/// <summary>
		/// The setter does nothing when SameRelation reports the same relation; otherwise it pushes
		/// the relation, or null, to the shared ColumnDataViewModel.
		/// </summary>
		public TreeModelBase SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				if (TreeViewModelBase.SameRelation(_selectedItem, value)) return;
				_selectedItem = value;
				relInfo relationInfo = null;
				if (value != null) relationInfo = value.Relation;
                _columnDataViewModel.SetRelationInfo(relationInfo);
			}
		}

        public IRelInfoService RelService
        {
            get
            {
                return unityContainer.Resolve<IRelInfoService>();
            }
        }

        #region Retrieve relationship

        public void RetrieveChildRels(TreeModelBase model)
		{
			if (model == null) return;
			model.BuildChildren(RelService);
		}
        #endregion Retrieve relationship

        #region Notification interface
        public void CloseNotificationBar()
        {
            Notification.ShowNotificationBar = false;
        }

        #endregion Notification interface

        /// <summary>
        /// Both read live keyboard state at the moment of the call, so the result reflects the keys
        /// held during the click handler.
        /// </summary>
        protected static bool IsCtrlPressed { get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); } }
		protected static bool IsShiftPressed { get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); } }

		public List<TreeModelBase> SelectedItems
		{
			get { return _selectedItems; }
		}

		/// <summary>
		/// A Shift click with no anchor selects just that item and anchors it; with an anchor it
		/// selects the range and keeps the anchor. Ctrl toggles one item, and a plain click
		/// replaces the whole selection. For example, click A then Shift+click D selects A through
		/// D in visible order.
		/// </summary>
		public void SelectedItemChanged(TreeModelBase selectedItem)
		{
			LastSelectedNode = selectedItem;
			if (selectedItem == null)
			{
				return;
			}

			if (IsShiftPressed)
			{
				if (_fromItemForShift == null)
				{
					ClearSelection();
					_fromItemForShift = selectedItem;
					_selectedItems.Add(selectedItem);
					selectedItem.IsSelected = true;
				}
				else
				{
					ClearSelection();
					SelectItemsWithShift(selectedItem, _fromItemForShift);
				}
				return;
			}

			_fromItemForShift = selectedItem;
			if (IsCtrlPressed)
			{
				if (selectedItem.IsSelected)
				{
					selectedItem.IsSelected = false;
					_selectedItems.Remove(selectedItem);
				}
				else
				{
					selectedItem.IsSelected = true;
					_selectedItems.Add(selectedItem);
				}
			}
			else
			{
				ClearSelection();
				selectedItem.IsSelected = true;
				_selectedItems.Add(selectedItem);
			}
		}

		private void ClearSelection()
		{
			_selectedItems.ForEach(f => f.IsSelected = false);
			_selectedItems.Clear();
		}

		/// <summary>
		/// Indices come from the visible flattened order and are swapped so direction does not
		/// matter; for example anchor 5 and clicked 2 select indices 2 to 5, four items. If either
		/// item is not visible, nothing is added.
		/// </summary>
		protected void SelectItemsWithShift(TreeModelBase selectedItem, TreeModelBase lastSelectedFolder)
		{
			var folderList = FlattenTreeStructure(ShortcutProfile.TreeModelItems);

			var indexAnchor = folderList.IndexOf(lastSelectedFolder);
			var indexSelectedItem = folderList.IndexOf(selectedItem);
			if (indexAnchor > indexSelectedItem)
			{
				var tmp = indexAnchor;
				indexAnchor = indexSelectedItem;
				indexSelectedItem = tmp;
			}
			if (indexSelectedItem < 0 || indexAnchor < 0) return;
			for (var index = indexAnchor; index < indexSelectedItem + 1; index++)
			{
				var folder = folderList[index];
				folder.IsSelected = true;
				_selectedItems.Add(folder);
			}
		}

		/// <summary>
		/// Depth-first, parent-before-children listing of visible nodes. It descends only into
		/// expanded nodes whose first child is real, not a placeholder. Shortcut entries use their
		/// folder items when present, otherwise their TreeModel's children.
		/// </summary>
		private static List<TreeModelBase> FlattenTreeStructure(IEnumerable<TreeModelBase> folderList)
		{
			var items = new List<TreeModelBase>();
			foreach (var folder in folderList)
			{
				items.Add(folder);
				if (folder.IsExpanded)
				{
					var folderModels = folder as ShortcutRelationItem;
					if (folderModels != null)
					{
						if (folderModels.Items != null && folderModels.Items.Count > 0 &&
							!(folderModels.Items[0] is DummyShortcutRelationItem) && folderModels.IsExpanded)
						{
							var childItems = FlattenTreeStructure(folderModels.TreeModelItems);
							items.AddRange(childItems);
						}
						else if (folderModels.TreeModel != null && folderModels.IsExpanded)
						{
							var childItems = FlattenTreeStructure(folderModels.TreeModel.Children);
							items.AddRange(childItems);
						}
					}
					else
					{
						if (folder.Children != null && folder.Children.Count > 0 && !(folder.Children[0] is DummyTreeModel) &&
							!(folder.Children[0] is DummyShortcutRelationItem) && folder.IsExpanded)
						{
							var childItems = FlattenTreeStructure(folder.Children);
							items.AddRange(childItems);
						}
					}
				}
			}
			return items;
		}

    }//end of class ShortcutTemplateViewModel
}
