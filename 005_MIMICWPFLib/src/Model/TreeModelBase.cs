/*
 * Abstract base for nodes of the relation tree, each wrapping a relInfo and an observable list of
 * child nodes. Name, FullName, Desc and NumberOfChildrenStr are derived from the wrapped relation
 * and the children, and the Relation setter notifies Name and Desc too. Children load either
 * through BuildChildrenSync, which polls an asynchronous delegate for up to
 * TimeoutMilliSecToGetChildren and then applies the result through dispatcher.Invoke, or through a
 * subclass's BuildChildren whose callback reaches BuildChildrenComplete and is queued with
 * dispatcher.BeginInvoke. BuildChildrenCompleteUI, GetDesc and GetDescComplete are empty hooks for
 * subclasses.
 */
using MIMICShared;
using MIMICShared.Model;
using MIMICWPFLib.Model.Shortcuts;
using MIMICShared.Services;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using static Utilities.AddinConstants;
using System.Xml.Serialization;
using Unity;

namespace MIMICWPFLib.Model
{    
    public abstract class TreeModelBase : ModelBase
    {
        /// <summary>
        /// Public and static, so changing it alters the wait of every sync load on every node; the
        /// polling loops compare against it between 250 ms sleeps.
        /// </summary>
        public static int TimeoutMilliSecToGetChildren = 5000;

        /// <summary>
        /// Matches GetRelInfoSync and GetRelInfoSyncWoDesc so either can run through
        /// BeginInvoke/EndInvoke.
        /// </summary>
        public delegate relInfoPack AsyncCallerGetRelInfoSync(string symbol, RelInfoRequestData requestData);

        /// <summary>
        /// The dispatcher that completion methods marshal to before they change children.
        /// </summary>
        [XmlIgnore]
        protected System.Windows.Threading.Dispatcher dispatcher;
        [XmlIgnore]
        protected relInfo relation;
        protected bool _isSelected;
        protected bool _isExpanded;

        public abstract string ImageFilePath { get; }

        [XmlIgnore]
        protected ObservableCollection<TreeModelBase> children = new ObservableCollection<TreeModelBase>();
        protected TreeModelBase()
        {
        }
     
        public abstract void BuildChildren(IRelInfoService relInfoService);
        public abstract void AddToBasket(IUnityContainer unityContainer);
        #region properties

        /// <summary>
        /// Returns the relation's name only when Helper.IsRelationValid accepts the relation, else
        /// an empty string; the setter writes and notifies only on a real change.
        /// </summary>
        [XmlIgnore]
        public virtual string Name
        {
            get
            {
                if (IsRelationValid)
                    return Relation.name;
                return string.Empty;
            }
            set
            {
                if(Relation != null && Relation.name!=value)
                {
                    Relation.name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        [XmlIgnore]
        public virtual string FullName
        {
            get
            {
                if (IsRelationValid)
                    return relation.path + ":" + Name;
                return string.Empty;
            }
        }

        /// <summary>
        /// Examples: a lone DummyTreeModel or DummyShortcutRelationItem gives "N/A", three nodes
        /// give "3 Children", one real node gives "1 Children".
        /// </summary>
        [XmlIgnore]
        public virtual string NumberOfChildrenStr
        {
            get
            {
                if (Children == null)
                    return "0 Children";
                if (Children.Count == 1)
                {
                    if (Children[0] is DummyTreeModel || Children[0] is DummyShortcutRelationItem)
                        return "N/A";
                }
                return Children.Count.ToString() + " Children";
            }
        }

        /// <summary>
        /// Hides a description that is null or equal to the name. The setter also writes and
        /// notifies when the current description is null or empty, even if the new value is the
        /// same.
        /// </summary>
        [XmlIgnore]
        public virtual string Desc
        {
            get
            {
                if (IsRelationValid && relation.desc != null && !relation.desc.Equals(relation.name))
                    return relation.desc;
                return string.Empty;
            }
            set
            {
                if (relation != null)
                {
                    if (relation.desc != value || string.IsNullOrEmpty(relation.desc))
                    {
                        relation.desc = value;
                        OnPropertyChanged(nameof(Desc));
                    }

                }
            }
        }

        [XmlIgnore]
        public virtual ObservableCollection<TreeModelBase> Children
        {
            get
            {
                return children;

            }
            set
            {
                children = value;
                OnPropertyChanged(nameof(Children));
            }
        }
        #endregion
        /// <summary>
        /// Drops replies with an ErrorMsg; otherwise BeginInvoke queues the UI update and returns
        /// at once.
        /// </summary>
        public virtual void BuildChildrenComplete(relInfo info, IRelInfoService relInfoService)
        {
            if (string.IsNullOrEmpty(info.ErrorMsg))
            {
                dispatcher.BeginInvoke(new Action<relInfo, IRelInfoService>
                    (BuildChildrenCompleteUI), info, relInfoService);
            }
        }
        public virtual void BuildChildrenCompleteUI(relInfo info, IRelInfoService relInfoService)
        {
            
        }

        public virtual void GetDescComplete(relInfo info)
        {

        }
        public virtual void GetDesc(IRelInfoService relInfoService, TreeModelBase treeModel)
        {
            
        }
        /// <summary>
        /// Same filter as BuildChildrenComplete, but Invoke blocks until BuildChildrenCompleteUI
        /// has run on the dispatcher thread.
        /// </summary>
        public virtual void BuildChildrenCompleteSync(relInfo info, IRelInfoService relInfoService)
        {
            if (string.IsNullOrEmpty(info.ErrorMsg))
            {
                dispatcher.Invoke(new Action<relInfo, IRelInfoService>
                    (BuildChildrenCompleteUI), info, relInfoService);
            }
        }

        /// <summary>
        /// Does nothing when Relation is null. Requests the relation's children, blocks the calling
        /// thread while polling, and on success replaces Relation with the first returned entry
        /// before passing it on; at worst it returns a little after TimeoutMilliSecToGetChildren.
        /// </summary>
        public virtual void BuildChildrenSync(IRelInfoService relInfoService, int timeout)
        {            
            if (Relation == null)
                return;
            RelInfoRequestData requestData = new RelInfoRequestData()
            {
                ShowDescription = true,
                ShowPath = true,
                ShowChildren = true,
            };
            StringBuilder relationName = new StringBuilder();
            relationName.Append(Relation.path).Append(REL_SEPERATOR).Append(Relation.name);
            
            AsyncCallerGetRelInfoSync asyncCaller = new AsyncCallerGetRelInfoSync(relInfoService.GetRelInfoSync);

            IAsyncResult ar = asyncCaller.BeginInvoke(relationName.ToString(), requestData, null, null);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            while (!ar.IsCompleted && stopwatch.ElapsedMilliseconds < TimeoutMilliSecToGetChildren)
            {
                Thread.Sleep(250);
            }
            // On timeout EndInvoke is never called, so that call's result and any exception are
            // lost and nothing changes.
            if (!ar.IsCompleted)
                return;
            try
            {
                // EndInvoke rethrows exceptions from the service call, which the catch below logs.
                relInfoPack relInfoPack = asyncCaller.EndInvoke(ar);
                if (relInfoPack != null && relInfoPack.RelInfo != null && relInfoPack.RelInfo.Count > 0)
                {
                    Relation = relInfoPack.RelInfo[0];                  
                    BuildChildrenCompleteSync(Relation, relInfoService);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        #region properties

        /// <summary>
        /// Notifies Relation, Name and Desc, but not FullName or NumberOfChildrenStr.
        /// </summary>
        [XmlIgnore]
        public virtual relInfo Relation
        {
            get
            {
                return relation;
            }
            set
            {
                relation = value;
                OnPropertyChanged(nameof(Relation));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Desc));
            }
        }

        [XmlIgnore]
        public virtual bool CanAddToBasket
        {
            get { return false; }
        }

        protected virtual bool IsRelationValid
        {
            get
            {
                return Helper.IsRelationValid(relation);
            }
        }

        [XmlIgnore]
        public virtual bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        [XmlIgnore]
        public virtual bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// False when there are no children or only one whose Name is LOADING_UI, the text a
        /// DummyTreeModel always reports.
        /// </summary>
        [XmlIgnore]
        public virtual bool HasValidChildren
        {
            get
            {
                if (Children == null || Children.Count == 0 ||
                    (Children.Count == 1 && string.Equals(Children[0].Name, LOADING_UI)))
                    return false;
                return true;
            }
        }
        #endregion
    }
}
