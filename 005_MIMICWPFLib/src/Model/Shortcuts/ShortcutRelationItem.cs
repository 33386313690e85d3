/*
 * A node in a shortcut (alias) tree that serializes as an Alias element and is either a folder or
 * a relation. A folder starts with a single dummy child. Its real children are fetched lazily
 * through IShortcutService.readAlias, and LoadChildrenComplete swaps them in and links each
 * child's Parent. A non-folder hands its image, basket and child building to a TreeModel that
 * InitTreeModel picks from XmimType. Parent links make up the colon-separated AliasPath used to
 * ask for a folder's children.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using MIMICShared.Model;
using MIMICShared.Images;
using MIMICWPFLib.Services;
using Unity;
using MIMICShared.Services;
using System.Xml.Serialization;
using System.Collections.Generic;
using MIMICWPFLib.Model.Shortcuts;

namespace MIMICWPFLib.Model.Shortcuts {
    [XmlRoot("Alias", Namespace = "", IsNullable = false)]
    public class ShortcutRelationItem : TreeModelBase {
        /// <summary>
        /// A public field written as the "name" attribute; the ShortcutName property reads and
        /// writes it and raises notifications.
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string shortcutName;
        private string shortdesc;

        public static string SHIFT_DISTANCE = "shift_distance";
        public static string NEW_PARENT_PATH = "new_parent_path";
        public static string ENTRY_LIST = "entry_list";
        public static string ALIASPATH_SEPARATOR = ":";

        /// <summary>
        /// Excluded here because serialization goes through the Items property instead.
        /// </summary>
        [XmlIgnore]
        protected ObservableCollection<ShortcutRelationItem> items;
        private TreeModelBase _treeModel;

        /// <summary>
        /// Leaves Items null, so members that enumerate or index Items need it to be assigned
        /// first.
        /// </summary>
        public ShortcutRelationItem() {

        }

        /// <summary>
        /// Builds the path as relItem.path + ":" + relItem.name; for example path "A:B" and name
        /// "C" gives "A:B:C". The chained constructor builds its own relInfo for non-folders, and
        /// then Relation is set to relItem itself.
        /// </summary>
        public ShortcutRelationItem(relInfo relItem, ShortcutItemType xmimType): this(relItem.name, relItem.desc, relItem.path + ALIASPATH_SEPARATOR + relItem.name, xmimType) {
            Relation = relItem;
        }

        /// <summary>
        /// Seeds Items with one DummyShortcutRelationItem, so HasOnlyDummyChild stays true until
        /// real children load. Non-folders also get a relInfo filled from the same name,
        /// description and path.
        /// </summary>
        public ShortcutRelationItem(string name, string desc, string path, ShortcutItemType type) {
            Items = new ObservableCollection<ShortcutRelationItem>();
            Items.Add(new DummyShortcutRelationItem());
            ShortcutName = name;
            ShortCutDescription = desc;
            XmimPath = path; XmimType = (int)type;
            if (type != ShortcutItemType.SHORTCUTFOLDER) {
                Relation = new relInfo();
                Relation.path = path;
                Relation.name = name;
                Relation.desc = desc;
            }
            init();
        }

       

        private void init() {
            Parent = null;
        }

        /// <summary>
        /// Returns early for folders and for an item that already has a model. XmimType is read as
        /// a RelType: NORMAL, MASTER and CATEGORY get a CategoryTreeModel, FUTURES gets a
        /// FuturesTreeModel, and CONTRACT, ENTRY and TEST get a RelationTreeModel. Any other value
        /// leaves TreeModel null.
        /// </summary>
        public void InitTreeModel(Dispatcher UIThread) {
            if (IsFolder) return;
            if (TreeModel !=null) return;
            TreeModelBase model = null;
            switch ((RelType)XmimType) {
                case RelType.NORMAL:
                case RelType.MASTER:
                case RelType.CATEGORY:
                    model = new CategoryTreeModel(relation,UIThread);
                    break;
                case RelType.FUTURES:
                    model = new FuturesTreeModel(relation,UIThread);
                    break;
                case RelType.CONTRACT:
                case RelType.ENTRY:
                case RelType.TEST:
                    model = new RelationTreeModel(relation, UIThread);
                    break;
            }
            TreeModel = model;
        }
       
        #region Properties

        [XmlIgnore]
        public ShortcutRelationItem Parent { get; set; }


        /// <summary>
        /// Built recursively from the Parent chain; for example, root "Rates" gives "Rates" and its
        /// child "Euro" gives "Rates:Euro". The setter throws its value away, so a deserialized
        /// aliasPath does not change what the getter returns.
        /// </summary>
        [XmlAttribute(AttributeName = "aliasPath")]
        public string AliasPath {
            get {
                if (Parent == null) return shortcutName;
                return string.Format("{0}{1}{2}", Parent.AliasPath, ALIASPATH_SEPARATOR, shortcutName);
            }
            set { }
        }
        [XmlIgnore]
        public bool IsFolder { get { return XmimType == (int)ShortcutItemType.SHORTCUTFOLDER; } }

        [XmlAttribute(AttributeName = "xmimtype")]
        public int XmimType { get; set; }

        [XmlAttribute(AttributeName = "xmimpath")]
        public string XmimPath { get; set; }

        /// <summary>
        /// Also raises Name, because the Name override returns ShortcutName.
        /// </summary>
        [XmlIgnore]
        public string ShortcutName { get { return shortcutName; } set { shortcutName = value; OnPropertyChanged("ShortcutName"); OnPropertyChanged("Name"); } }

        /// <summary>
        /// A null or empty description reads as an empty string. The setter also raises Desc, which
        /// is derived from this value.
        /// </summary>
        [XmlAttribute("description")]
        public string ShortCutDescription { get { if (string.IsNullOrEmpty(shortdesc)) { return string.Empty; } else { return shortdesc; } }  set { shortdesc = value; OnPropertyChanged("ShortCutDescription"); OnPropertyChanged("Desc"); } }

        [XmlElement("Alias", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public virtual ObservableCollection<ShortcutRelationItem> Items { get { return items; } set { items = value; OnPropertyChanged("Items"); } }

        [XmlIgnore]
        public ObservableCollection<TreeModelBase> TreeModelItems {
            get {
                ObservableCollection<TreeModelBase> collection = new ObservableCollection<TreeModelBase>();
                foreach (ShortcutRelationItem item in items) {
                    collection.Add(item);
                }
                return collection;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares only the Relation values, so both this item's Relation and other must be
        /// non-null.
        /// </summary>
        public bool Equals(RelationItem other) {
            return Relation.Equals(other.Relation);
        }

        //Build Shortcutitem from parameters
        public static ShortcutRelationItem BuildItem(ShortcutItemParams sParams) {
            // A folder type wins first and gets an empty path, then a supplied relInfo, and only
            // then the loose name, description and path.
            ShortcutRelationItem sitem = null;
            if (sParams.xmimtype == ShortcutItemType.SHORTCUTFOLDER) {
                sitem = new ShortcutRelationItem(sParams.name, sParams.desc, string.Empty, sParams.xmimtype);
            } else if (sParams.rel != null) {
                sitem = new ShortcutRelationItem(sParams.rel,sParams.xmimtype);
            } else {
                sitem = new ShortcutRelationItem(sParams.name, sParams.desc, sParams.xmimpath, sParams.xmimtype);
            }
            return sitem;
        }
        #endregion

        #region TreeModel

        [XmlIgnore]
        public TreeModelBase TreeModel {
            get {
                return _treeModel;
            }
            // Also raises ImageFilePath, because the icon comes from the model once one exists.
            set {
                _treeModel = value;
                OnPropertyChanged("TreeModel");
                OnPropertyChanged("ImageFilePath");
            }
        }

        /// <summary>
        /// Folders always get the folder icon; relations use the model's icon, or the normal
        /// relation icon until a model is built.
        /// </summary>
        public override string ImageFilePath {
            get {
                if (IsFolder) return ImageHelper.ShortcutFolderImageFilePath;
                else {
                    if (TreeModel != null) {
                        return TreeModel.ImageFilePath;
                    } else {
                        return ImageHelper.NormalRelImageFilePath;
                    }
                }                
            }
        }

        /// <summary>
        /// Does nothing for folders or before InitTreeModel has produced a model.
        /// </summary>
        public override void AddToBasket(IUnityContainer eventAggregator) {
            if (!IsFolder && TreeModel != null) {
                TreeModel.AddToBasket(eventAggregator);
            }
        }

        [XmlIgnore]
        public override string Name {
            get {
                return ShortcutName;
            }
            set {
                ShortcutName = value;
            }
        }
        [XmlIgnore]
        public override string Desc {
            // Hides a description that only repeats the name; for example, name "X" with
            // description "X" gives "".
            get {
                if (ShortcutName != ShortCutDescription) {
                    return ShortCutDescription;
                } else {
                    return string.Empty;
                }
            }
            set {
                ShortCutDescription = value;
            }
        }

        /// <summary>
        /// A no-op while TreeModel is null, which is the case for folders and for unmatched types.
        /// </summary>
        public override void BuildChildren(IRelInfoService relInfoService) {
            if (TreeModel != null) {
                TreeModel.BuildChildren(relInfoService);
            }
        }

        #endregion

        #region Folder

        /// <summary>
        /// Asks the service only while the dummy child is the sole child, so a folder that has
        /// loaded is not fetched again. The request is keyed by this item's AliasPath within the
        /// given profile.
        /// </summary>
        public void BuildFolderChildren(IUnityContainer container, Profile profile) {
            if (HasOnlyDummyChild()) {
                container.Resolve<IShortcutService>().readAlias(profile, AliasPath,LoadChildrenComplete);
            }
        }

        /// <summary>
        /// On an empty errormsg with a non-null list, the children are replaced and each child's
        /// Parent is set, so their AliasPath extends this one. On error the dummy stays, so a later
        /// BuildFolderChildren call asks again. An empty list clears the dummy and reads as "0
        /// Children".
        /// </summary>
        public void LoadChildrenComplete(List<ShortcutRelationItem> items, WebServiceResult result) {
            if (string.IsNullOrEmpty(result.errormsg)) {
                if (items != null) {
                    Items.Clear();
                    foreach (ShortcutRelationItem item in items) {
                        Items.Add(item);
                        item.Parent = this;
                    }
                }                
            }
            OnPropertyChanged("NumberOfChildrenStr");           
        }

        [XmlIgnore]
        public override string NumberOfChildrenStr {
            // A folder shows "N/A" before loading and, for example, "3 Children" after three items
            // load; non-folders use the base text.
            get {
                if (IsFolder) {
                    if (HasOnlyDummyChild())
                    {
                        return "N/A";
                    }
                    else { return items.Count.ToString() + " Children"; }                   
                } else {
                    return base.NumberOfChildrenStr;
                }
            }
        }

        #endregion

        #region Folder children
        public void ClearItems() {
            Items.Clear();
        }

        /// <summary>
        /// True only for exactly one child that is the dummy placeholder.
        /// </summary>
        public bool HasOnlyDummyChild() {
            return Items.Count == 1 && Items[0] is DummyShortcutRelationItem;
        }

        #endregion


    }

}
