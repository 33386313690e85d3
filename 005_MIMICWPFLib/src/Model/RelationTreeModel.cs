/*
 * Tree node for an ordinary relation whose children are its columns. A new node holds one
 * DummyTreeModel placeholder until columns arrive; loading goes either through BuildChildrenSync
 * (blocking delegate call, polled, then dispatcher.Invoke) or through BuildChildren (service
 * callback, then dispatcher.BeginInvoke). Both finish in BuildChildrenCompleteUI, which replaces
 * the placeholder with one ColumnTreeModel per column and marks the node as loaded.
 */
using MIMICShared;
using MIMICShared.Images;
using MIMICShared.Model;
using MIMICWPFLib.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Serialization;
using static Utilities.AddinConstants;

using MIMICShared.Services;

namespace MIMICWPFLib.Model
{
    public class RelationTreeModel : TreeModelBase
    {
        /// <summary>
        /// Count of successful column loads; BuildChildren skips any request once it is above zero,
        /// and it is read and written only through Interlocked.
        /// </summary>
        private int _loadedcolumns;

        /// <summary>
        /// Leaves relation and dispatcher null and children empty, while the build methods
        /// dereference both.
        /// </summary>
        public RelationTreeModel()
        {
        }

        public RelationTreeModel(relInfo relInfo, Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            this.relation = relInfo;
            // The lone placeholder makes HasValidChildren false and NumberOfChildrenStr "N/A"
            // until columns load.
            children.Clear();
            children.Add(new DummyTreeModel());
        }
        
        #region children tree filling alone
        public override string ImageFilePath
        {
            get
            {
                // Continuous contracts reuse the futures icon; every other type gets the normal
                // relation icon.
                if (relation.type == RelType.ContiuousContract)
                    return ImageHelper.FuturesImageFilePath;
                return ImageHelper.NormalRelImageFilePath;
            }
        }
        public override void BuildChildrenSync(IRelInfoService relInfoService, int timeout)
        {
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
          
            AsyncCallerGetRelInfoSync asyncCaller = new AsyncCallerGetRelInfoSync(relInfoService.GetRelInfoSync);

            IAsyncResult ar = asyncCaller.BeginInvoke(relationName.ToString(), requestData, null, null);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            while(!ar.IsCompleted && stopwatch.ElapsedMilliseconds < TimeoutMilliSecToGetChildren)
            {
                Thread.Sleep(250);
            }
            // On timeout the node keeps its placeholder; only a finished call is read.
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

        public override void BuildChildrenCompleteSync(relInfo info, IRelInfoService relInfoService)
        {
            if (string.IsNullOrEmpty(info.ErrorMsg))
            {
                // Invoke waits until the dispatcher-thread rebuild is done, so the sync caller
                // returns with children filled. The sync path requests without consulting
                // _loadedcolumns.
                dispatcher.Invoke(new Action<relInfo, IRelInfoService>(BuildChildrenCompleteUI), info, relInfoService);
            }            
        }

        #region build tree async 

        public override void BuildChildren(IRelInfoService relInfoService)
        {
            // Adding 0 through Interlocked reads the counter atomically.
            if (Interlocked.Add(ref _loadedcolumns, 0) > 0)
                return;
            RelInfoRequestData requestData = new RelInfoRequestData()
            {
                ShowColumns = true,
                ShowColumnDesc = true
            };
            StringBuilder relationName = new StringBuilder();
            relationName.Append(Relation.path).Append(REL_SEPERATOR).Append(Relation.name);
            relInfoService.GetRelInfoWoDesc(relationName.ToString(), requestData,new Action<relInfo, IRelInfoService>(BuildChildrenComplete));
        }
        /// <summary>
        /// Posts without an ErrorMsg check; BuildChildrenCompleteUI performs it.
        /// </summary>
        public override void BuildChildrenComplete(relInfo info, IRelInfoService relInfoService)
        {
            dispatcher.BeginInvoke(new Action<relInfo, IRelInfoService>(BuildChildrenCompleteUI), info, relInfoService);
        }

        /// <summary>
        /// When ErrorMsg is set, the placeholder or earlier columns stay and the counter is not
        /// raised, so a later BuildChildren tries again; notifications fire either way.
        /// </summary>
        public override void BuildChildrenCompleteUI(relInfo info, IRelInfoService relInfoService)
        {
            if (string.IsNullOrEmpty(info.ErrorMsg))
            {
                children.Clear();
                foreach (var item in info.Columns)
                {
                    children.Add(new ColumnTreeModel(relation,item));
                }
                Interlocked.Add(ref _loadedcolumns, 1);
            }
            OnPropertyChanged(nameof(ImageFilePath));
            OnPropertyChanged(nameof(NumberOfChildrenStr));
            OnPropertyChanged(nameof(Children));
        }
        #endregion

        #endregion

        public override void AddToBasket(IUnityContainer unityContainer)
        {
            RelationItem item = new RelationItem(Relation.name,Relation.desc,Relation.path);
            unityContainer.Resolve<IEventAggregator>().GetEvent<AddToBasket>().Publish(item);
        }

        [XmlIgnore]
        public override bool CanAddToBasket
        {
            get { return true; }
        }
    }
}
