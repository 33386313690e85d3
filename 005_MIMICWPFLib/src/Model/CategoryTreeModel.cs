/*
 * Represents a folder-like node in a lazily loaded relation tree. It starts with a placeholder
 * child, fetches its relInfo children from IRelInfoService either through a callback or through a
 * polled call, and rebuilds Children on the dispatcher thread. Folder, return and system entries
 * come first, and relation and future entries follow. Once the children are built, a description
 * request follows, and its reply is matched back to the children by position using that same
 * ordering.
 */
using Unity;
using MIMICShared;
using MIMICShared.Images;
using MIMICShared.Model;
using MIMICShared.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Utilities;
using System.Linq;

namespace MIMICWPFLib.Model
{
    public class CategoryTreeModel : TreeModelBase
    {
        /// <summary>
        /// Used only while Relation is null; otherwise Name reads Relation.name.
        /// </summary>
        private string _name;

        public CategoryTreeModel()
        {

        }
        /// <summary>
        /// Starts with a single DummyTreeModel placeholder child, which BuildChildrenOnlyCompleteUI
        /// clears when the real children arrive.
        /// </summary>
        public CategoryTreeModel(relInfo relInfo , Dispatcher dispatcher)
        {
            relation = relInfo;
            this.dispatcher = dispatcher;
            children.Clear();
            children.Add(new DummyTreeModel());
        }

        public override String Name
        { 
            get 
            {
                // The setter writes _name, so a value that is set shows through this getter only
                // while Relation is null.
                return (Relation == null) ? _name : Relation.name; 
            } 
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public override void GetDesc(IRelInfoService relInfoService , TreeModelBase treeModel)
        {
            var pathName = new StringBuilder();
            // The request key is the relation path, the separator and the name joined: path "A"
            // and name "B" give "A", then the separator, then "B".
            pathName.Append(treeModel.Relation.path).Append(Utilities.AddinConstants.REL_SEPERATOR).Append(treeModel.Relation.name);
            relInfoService.GetRelInfoDesc(pathName.ToString(), GetDescComplete);
        }

        public override void GetDescComplete(relInfo info)
        {
            // A null reply leaves every description unchanged.
            if (info == null)
            {
                return;
            }
            Relation.desc = info.desc;
            OnPropertyChanged("Desc");

            // Children are matched to reply entries by position, so this list must follow the
            // order BuildChildrenOnlyCompleteUI used. A name check guards each pair, and when a
            // pair does not match it is skipped while the index still advances.
            IEnumerable<relInfo> orderedList = GetChildrenDescSameWay(info);
            int cnt = 0;
            foreach (relInfo child in orderedList)
            {
                // Stops when the reply lists more entries than Children holds.
                if (cnt >= Children.Count)
                {
                    return;
                }
                TreeModelBase treeModel = Children[cnt];
                if(treeModel.Relation !=null && Helper.RelationsHaveSameName(child ,treeModel.Relation))
                {
                    treeModel.Relation.desc = child.desc;
                    treeModel.OnPropertyChanged("Desc");
                }
                cnt++;
            }
        }

        public override String ImageFilePath
        {
            get
            {
                return ImageHelper.FolderImageFilePath;
            }
        }
        
        /// <summary>
        /// Types other than folder and system always report true. Folders and system nodes depend
        /// on hasChildren, and an invalid relation gives false.
        /// </summary>
        public  bool CanHaveChildren()
        {
            if(!IsRelationValid)
            {
                return false;
            }
            if(relation.type != RelType.RELTYPE_FOLDER && relation.type != RelType.RELTYPE_SYS)
            {
                return true;
            }
            return(relation.hasChildren != 0);
        }
        
        public override void BuildChildrenSync(IRelInfoService relInfoService , int timeout)
        {
            var relInfoReqData = new RelInfoRequestData();
            relInfoReqData.ShowDescription = relInfoReqData.ShowPath = relInfoReqData.ShowChildren = true;
            var pathName = new StringBuilder();
            pathName.Append(Relation.path).Append(Utilities.AddinConstants.REL_SEPERATOR).Append(Relation.name);
            // Runs the fetch through the delegate's asynchronous invocation, so this thread can
            // poll it against a time limit.
            var caller = new AsyncCallerGetRelInfoSync(relInfoService.GetRelInfoSyncWoDesc);
            var result = caller.BeginInvoke(pathName.ToString(), relInfoReqData, null, null);

            var sw = new Stopwatch();
            sw.Start();
            // Polls every 250 ms until the call completes or TimeoutMilliSecToGetChildren elapses.
            while (result.IsCompleted == false && sw.ElapsedMilliseconds < TimeoutMilliSecToGetChildren)
            {
                Thread.Sleep(250);
            }
            // On time-out the method returns without calling EndInvoke, leaving the tree as it
            // was.
            if (!result.IsCompleted)
                return;
            try
            {
                // Failures are logged and leave the tree unchanged.
                relInfoPack pack = caller.EndInvoke(result);
                if ( pack !=null && pack.RelInfo!=null && pack.RelInfo.Count > 0)
                {
                    // The first returned relInfo replaces Relation, and its children feed the
                    // rebuild.
                    this.Relation = pack.RelInfo[0];
                    BuildChildrenCompleteSync(Relation , relInfoService);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        public override void BuildChildrenCompleteSync(relInfo info, IRelInfoService relInfoService)
        {
            if (string.IsNullOrEmpty(info.ErrorMsg))
            {
                // Invoke blocks until the UI thread has rebuilt the children, whereas
                // BuildChildrenComplete queues the rebuild with BeginInvoke. Replies that carry an
                // ErrorMsg are dropped.
                dispatcher.Invoke(new Action<relInfo, IRelInfoService>(BuildChildrenCompleteUISync), info, relInfoService);
            }
        }


        public override void BuildChildren(IRelInfoService relInfoService)
        {
            // Skips the request when the relation already carries loaded children.
            if (this.relation.hasChildren != 0 && this.relation.children.Count > 0)
            {
                return;
            }
            var relInfoReqData = new RelInfoRequestData();
            relInfoReqData.ShowDescription = relInfoReqData.ShowPath = relInfoReqData.ShowChildren = true;
            var pathName = new StringBuilder();
            pathName.Append(Relation.path).Append(Utilities.AddinConstants.REL_SEPERATOR).Append(Relation.name);
            relInfoService.GetRelInfoWoDesc(pathName.ToString(), relInfoReqData, BuildChildrenComplete);
        }
        public override void BuildChildrenComplete(relInfo info , IRelInfoService relInfoService )
        {
            if(string.IsNullOrEmpty(info.ErrorMsg))
            {
                // The rebuild is queued onto the dispatcher thread instead of running on the
                // callback's thread. Replies with an ErrorMsg are ignored.
                dispatcher.BeginInvoke(new Action<relInfo,IRelInfoService>(BuildChildrenCompleteUI), info , relInfoService );
            }
        }
        public override void BuildChildrenCompleteUI(relInfo info , IRelInfoService relInfoService)
        {
            BuildChildrenOnlyCompleteUI(info);
            // Descriptions are fetched after the children exist, so that GetDescComplete has nodes
            // to assign them to.
            GetDesc(relInfoService, this);
        }
        private void BuildChildrenCompleteUISync(relInfo info, IRelInfoService relInfoService)
        {
            BuildChildrenOnlyCompleteUI(info);
            GetDesc(relInfoService, this);
        }

        /// <summary>
        /// Yields the same order as BuildChildrenOnlyCompleteUI. For example, children [relation A,
        /// folder B, future C] give B, A, C. Folders whose name ends in ".internal"
        /// (case-insensitive) and any other types are left out.
        /// </summary>
        private IEnumerable<relInfo> GetChildrenDescSameWay(relInfo info)
        {
            var nonfolders = new List<relInfo>();
            foreach (var child in info.children)
            {
                if ((child.type == RelType.RELTYPE_FOLDER && !child.name.ToLower().EndsWith(".internal")))
                {
                    yield return child;
                }
                else if (child.type == RelType.RELTYPE_RELATION)
                {
                    nonfolders.Add(child);
                }
                else if (child.type == RelType.RELTYPE_RETURN)
                {
                    yield return child;
                }
                else if (child.type == RelType.RELTYPE_SYS)
                {
                    yield return child;
                }
                else if (child.type == RelType.RELTYPE_FUTURE)
                {
                    nonfolders.Add(child);
                }
            }
            foreach (var child in nonfolders)
            {
                yield return child;
            }
        }
        private void BuildChildrenOnlyCompleteUI(relInfo info)
        {
            // Clearing also removes the placeholder child.
            children.Clear();

            var nonfolders = new ObservableCollection<TreeModelBase>();
            foreach (var child in info.children)
            {
                TreeModelBase treeModel;
                if((child.type ==RelType.RELTYPE_FOLDER && !child.name.ToLower().EndsWith(".internal")))
                {
                    treeModel = new CategoryTreeModel(child , dispatcher);
                    children.Add(treeModel);
                }
                else if (child.type == RelType.RELTYPE_RELATION)
                {
                    treeModel = new RelationTreeModel(child, dispatcher);
                    nonfolders.Add(treeModel);
                }
                else if (child.type == RelType.RELTYPE_RETURN)
                {
                    treeModel = new CategoryTreeModel(child, dispatcher);
                    children.Add(treeModel);
                }
                else if (child.type == RelType.RELTYPE_SYS)
                {
                    treeModel = new CategoryTreeModel(child, dispatcher);
                    children.Add(treeModel);
                }
                else if(child.type == RelType.RELTYPE_FUTURE)
                {
                    treeModel = new FuturesTreeModel(child, dispatcher);
                    nonfolders.Add(treeModel);
                }
            }

            // With no folder, return or system entries, the nonfolder collection itself becomes
            // Children; otherwise the nonfolders are appended after them.
            if(children.Count == 0)
            {
                children = nonfolders;
            }
            else
            {
                foreach(var nf in nonfolders)
                {
                    children.Add(nf);
                }
            }

            // Raised so that bindings on the image, the child count text and Children refresh
            // after the rebuild.
            OnPropertyChanged("ImageFilePath");
            OnPropertyChanged("NumberOfChildrenStr");
            OnPropertyChanged("Children");
        }

        public override void AddToBasket(IUnityContainer unityContainer)
        {
        }
    }
}
