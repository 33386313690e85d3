/*
 * Builds the tree node for a futures relation, whose children are two group nodes, one for
 * continuous contracts and one for contracts, followed by one ColumnTreeModel per column. Loading
 * takes two requests to the relation service: the first fetches columns and rebuilds the top
 * level, the second fetches the relation's children and sorts each into a group by its RelType
 * before GetDesc is called. A blocking path (BuildChildrenSync, polling an asynchronous delegate,
 * then dispatcher.Invoke) and a callback path (BuildChildren, then dispatcher.BeginInvoke) both
 * end in BuildChildrenOnlyCompleteUI.
 */
using MIMICShared.Images;
using MIMICShared.Model;
using MIMICShared.Services;
using MIMICWPFLib.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Serialization;
using MIMICShared;
using static Utilities.AddinConstants;

namespace MIMICWPFLib.Model
{
    public class FuturesTreeModel : CategoryTreeModel
    {
        /// <summary>
        /// Set by BuildChildren and BuildChildrenSync; the callback path reads it in
        /// BuildColumnsCompleteUI to start the second request, which is skipped while it is null.
        /// </summary>
        IRelInfoService relInfoService;

        /// <summary>
        /// Group nodes created once in the constructor; rebuilds clear and refill their Children,
        /// so the same two instances stay in children across reloads.
        /// </summary>
        TreeModelBase contractTree;
        TreeModelBase continuousTree;
        public FuturesTreeModel(relInfo relInfo, Dispatcher dispatcher) : base(relInfo, dispatcher)
        {
            contractTree = new ContractTreeModel();
            continuousTree = new ContinuousTreeModel();
        }

        public override string ImageFilePath
        {
            get
            {
                return ImageHelper.FuturesImageFilePath;
            }
        }

        public override void BuildChildrenSync(IRelInfoService relInfoService, int timeout)
        {
            this.relInfoService = relInfoService;
            // First phase asks for columns and their descriptions but not children; the children
            // come from the second request in BuildColumnsCompleteUISync.
            RelInfoRequestData requestData = new RelInfoRequestData()
            {
                ShowDescription = true,
                ShowPath = true,
                ShowChildren = false,
                ShowColumns = true,
                ShowColumnDesc = true
            };
            StringBuilder relationName = new StringBuilder();
            relationName.Append(Relation.path).Append(REL_SEPERATOR).Append(Relation.name);
             // Wrapping GetRelInfoSync in the delegate lets BeginInvoke run it on a thread-pool
             // thread while this thread polls against a deadline.
             AsyncCallerGetRelInfoSync asyncCaller = new AsyncCallerGetRelInfoSync(relInfoService.GetRelInfoSync);
           
             IAsyncResult ar = asyncCaller.BeginInvoke(relationName.ToString(), requestData, null, null);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Polls every 250 ms; after the timeout the call is abandoned.
            while (!ar.IsCompleted && stopwatch.ElapsedMilliseconds < TimeoutMilliSecToGetChildren)
            {
                Thread.Sleep(250);
            }
            // EndInvoke is not called on timeout, so that call's result and any exception are
            // never observed and the tree is left as it was.
            if (!ar.IsCompleted)
                return;
            try
            {
                // EndInvoke rethrows any exception raised inside GetRelInfoSync; it is logged and
                // the build stops. Only the first entry of the returned pack replaces Relation.
                relInfoPack relInfoPack = asyncCaller.EndInvoke(ar);
                if (relInfoPack != null && relInfoPack.RelInfo != null && relInfoPack.RelInfo.Count > 0)
                {
                    Relation = relInfoPack.RelInfo[0];                   
                    BuildColumnsCompleteSync(Relation, relInfoService);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }       

        void BuildColumnsCompleteSync(relInfo info, IRelInfoService relInfoService)
        {
            if (string.IsNullOrEmpty(info.ErrorMsg))
            {
                // Invoke blocks this thread until the dispatcher-thread rebuild, including its own
                // second request, has finished.
                dispatcher.Invoke(new Action<relInfo, IRelInfoService>(BuildColumnsCompleteUISync), info, relInfoService);
            }
        }
        /// <summary>
        /// Runs on the dispatcher thread. Unlike the callback path, the two group nodes are added
        /// only when there is at least one column, so a reply with 0 columns leaves children empty.
        /// It then issues the children request through GetRelInfoSyncWoDesc and polls in the same
        /// 250 ms steps, so the dispatcher thread waits for up to TimeoutMilliSecToGetChildren.
        /// </summary>
        public void BuildColumnsCompleteUISync(relInfo info, IRelInfoService relInfoService)
        {
            if (string.IsNullOrEmpty(info.ErrorMsg))
            {
                children.Clear();
                if (info.Columns.Count > 0)
                {
                    children.Add(continuousTree);
                    children.Add(contractTree);
                }
                foreach (var item in info.Columns)
                {
                    children.Add(new ColumnTreeModel(relation,item));
                }
            }
            // Raised even when ErrorMsg was set and children were left untouched.
            OnPropertyChanged(nameof(ImageFilePath));
            OnPropertyChanged(nameof(NumberOfChildrenStr));

            if (relInfoService != null)
            {
                RelInfoRequestData requestData = new RelInfoRequestData()
                {
                    ShowDescription = true,
                    ShowPath = true,
                    ShowChildren = true,
                };
                StringBuilder relationName = new StringBuilder();
                relationName.Append(Relation.path).Append(REL_SEPERATOR).Append(Relation.name);
                 AsyncCallerGetRelInfoSync asyncCaller = new AsyncCallerGetRelInfoSync(relInfoService.GetRelInfoSyncWoDesc);

                 IAsyncResult ar = asyncCaller.BeginInvoke(relationName.ToString(), requestData, null, null);

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                while (!ar.IsCompleted && stopwatch.ElapsedMilliseconds < TimeoutMilliSecToGetChildren)
                {
                    Thread.Sleep(250);
                }
                if (!ar.IsCompleted)
                    return;
                try
                {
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
        }

       
        /// <summary>
        /// Overrides the base so completion goes to BuildChildrenCompleteUISync, which also calls
        /// GetDesc, instead of BuildChildrenCompleteUI.
        /// </summary>
        public override void BuildChildrenCompleteSync(relInfo info, IRelInfoService relInfoService)
        {
            if (string.IsNullOrEmpty(info.ErrorMsg))
            {
                dispatcher.Invoke(new Action<relInfo, IRelInfoService>
                    (BuildChildrenCompleteUISync), info, relInfoService);
            }
        }
        #region build tree async 


        /// <summary>
        /// Skips the request when relation already reports children and holds at least one;
        /// otherwise stores the service for the second phase and requests columns with
        /// BuildColumnsComplete as the callback.
        /// </summary>
        public override void BuildChildren(IRelInfoService relInfoService)
        {
            if (relation.hasChildren != 0 && relation.children.Count > 0)
                return;
            this.relInfoService = relInfoService;
            RelInfoRequestData requestData = new RelInfoRequestData()
            {
                ShowDescription = true,
                ShowPath = true,
                ShowColumns = true,
                ShowColumnDesc = true
            };
            StringBuilder relationName = new StringBuilder();
            relationName.Append(Relation.path).Append(REL_SEPERATOR).Append(Relation.name);
            relInfoService.GetRelInfoWoDesc(relationName.ToString(), requestData,new Action<relInfo, IRelInfoService>(BuildColumnsComplete));
        }

        /// <summary>
        /// BeginInvoke queues the UI rebuild on the dispatcher and returns without waiting; the
        /// ErrorMsg check happens in BuildColumnsCompleteUI.
        /// </summary>
        public void BuildColumnsComplete(relInfo info, IRelInfoService relInfoService)
        {
            dispatcher.BeginInvoke(new Action<relInfo>(BuildColumnsCompleteUI), info);
        }


        /// <summary>
        /// On success the continuous group always comes first and the contract group second, then
        /// one node per column; the children request follows only if BuildChildren stored a
        /// service.
        /// </summary>
        public void BuildColumnsCompleteUI(relInfo info)
        {
            if (string.IsNullOrEmpty(info.ErrorMsg))
            {
                children.Clear();
                children.Add(continuousTree);
                children.Add(contractTree);
                foreach (var item in info.Columns)
                {
                    children.Add(new ColumnTreeModel(relation, item));
                }
            }
            OnPropertyChanged(nameof(ImageFilePath));
            OnPropertyChanged(nameof(NumberOfChildrenStr));

            if (relInfoService != null)
            {
                RelInfoRequestData requestData = new RelInfoRequestData()
                {
                    ShowDescription = true,
                    ShowPath = true,
                    ShowChildren = true,
                };
                StringBuilder relationName = new StringBuilder();
                relationName.Append(Relation.path).Append(REL_SEPERATOR).Append(Relation.name);
                relInfoService.GetRelInfoWoDesc(relationName.ToString(), requestData, new Action<relInfo, IRelInfoService>(BuildChildrenComplete));
            }
        }
        /// <summary>
        /// Filters with Helper.IsRelationValid instead of the base class's ErrorMsg check.
        /// </summary>
        public override void BuildChildrenComplete(relInfo info, IRelInfoService relInfoService)
        {
            if (Helper.IsRelationValid(info))
            {
                dispatcher.BeginInvoke(new Action<relInfo, IRelInfoService>
                    (BuildChildrenCompleteUI), info, relInfoService);
            }
        }

        public override void BuildChildrenCompleteUI(relInfo info, IRelInfoService relInfoService)
        {
            BuildChildrenOnlyCompleteUI(info);
            GetDesc(relInfoService, this);
        }

        private void BuildChildrenCompleteUISync(relInfo info, IRelInfoService relInfoService)
        {
            BuildChildrenOnlyCompleteUI(info);
            GetDesc(relInfoService, this);
        }

        /// <summary>
        /// Yields the reply's children of type ContiuousContract in their original order;
        /// GetDescComplete pairs them by position with continuousTree's nodes.
        /// </summary>
        private IEnumerable<relInfo> GetContinousChildrenDescSameWay(relInfo info)
        {

            foreach (var item in info.children)
            {
                if (item.type == RelType.ContiuousContract)
                    yield return item;
            }
        }

        private IEnumerable<relInfo> GetContractChildrenDescSameWay(relInfo info)
        {
            foreach (var item in info.children)
            {
                if (item.type == RelType.Contract)
                    yield return item;
            }
        }

        /// <summary>
        /// Each child of info becomes a RelationTreeModel, which starts with a loading placeholder,
        /// in the group matching its type; children of any other type are dropped. The top-level
        /// list is not touched here.
        /// </summary>
        private void BuildChildrenOnlyCompleteUI(relInfo info)
        {
            continuousTree.Children.Clear();
            contractTree.Children.Clear();
            foreach (var item in info.children)
            {
                TreeModelBase treeModel = new RelationTreeModel(item, dispatcher);
                switch (item.type)
                {
                    case RelType.ContiuousContract:
                        continuousTree.Children.Add(treeModel);
                        break;
                    case RelType.Contract:
                        contractTree.Children.Add(treeModel);
                        break;
                    default:
                        break;
                }
            }
            OnPropertyChanged(nameof(NumberOfChildrenStr));
            OnPropertyChanged(nameof(Children));
        }
        /// <summary>
        /// Matching is by position within each type, confirmed by name: with reply continuous items
        /// A, B, C and a group holding A, X, only A is updated, X is skipped because the names
        /// differ, and C is ignored because the group has only two nodes.
        /// </summary>
        public override void GetDescComplete(relInfo info)
        {
            if (info == null)
                return;

            Relation.desc = info.desc;
            OnPropertyChanged(nameof(Desc));
            if (info.children == null || info.children.Count == 0)
                return;
            // This local sequence hides the children field and is filtered lazily from
            // info.children.
            IEnumerable<relInfo> children = GetContinousChildrenDescSameWay(info);
            int i = 0;
            foreach (var item in children)
            {
                if (i >= continuousTree.Children.Count)
                    break;

                TreeModelBase child = continuousTree.Children[i];
                if (child.Relation != null && Helper.RelationsHaveSameName(item, child.Relation))
                {
                    child.Relation.desc = item.desc;
                    child.OnPropertyChanged(nameof(Desc));
                }
                i++;
            }

            IEnumerable<relInfo> children1 = GetContractChildrenDescSameWay(info);
            int j = 0;
            foreach (var item in children1)
            {
                if (j >= contractTree.Children.Count)
                    break;

                TreeModelBase child = contractTree.Children[j];
                if (child.Relation != null && Helper.RelationsHaveSameName(item, child.Relation))
                {
                    child.Relation.desc = item.desc;
                    child.OnPropertyChanged(nameof(Desc));
                }
                j++;
            }
        }

        #endregion
        /// <summary>
        /// Publishes the relation's name, description and path on the AddToBasket event.
        /// </summary>
        public override void AddToBasket(IUnityContainer unityContainer)
        {
            RelationItem item = new RelationItem(Relation.name, Relation.desc, Relation.path);
            unityContainer.Resolve<IEventAggregator>().GetEvent<AddToBasket>().Publish(item);
        }

        [XmlIgnore]
        public override bool CanAddToBasket
        {
            get { return true; }
        }
    }
}
