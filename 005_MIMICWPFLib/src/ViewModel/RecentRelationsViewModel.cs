/*
 * Keeps a most-recent-first history of relations and mirrors it into the shared
 * Helper.List4AutoSearch list. The constructor subscribes to three events: single adds arrive
 * through AddToBasket, bulk adds through AddBulkToBasket, and SaveRecentRels saves
 * RelationItemsModel through IRecentRelations. Both add paths go through AddUpdateView. It moves
 * the item to index 0 and, when the view should follow, selects it and trims the list to 100. The
 * first Helper.NumOfSymbolsFromMappingTable auto-search entries are never touched here; history
 * entries are inserted or appended after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using MIMICShared;
using MIMICShared.Model;
using MIMICShared.Services;

using Microsoft.Practices.Composite.Events;
using Unity;

using MIMICWPFLib.Infrastructure;
using MIMICWPFLib.Services;

namespace MIMICWPFLib.ViewModel
{
    [System.Xml.Serialization.XmlRoot("RecentRelations", Namespace = "", IsNullable = false)]
    public class RecentRelationsViewModel :
        RelationListViewModelBase<RelationItem> ,  ITabControl
    {
        /// <summary>
        /// Token for the AddToBasket subscription; OnDispose uses it to unsubscribe that handler.
        /// </summary>
        SubscriptionToken AddRelItem;
        protected bool _displayGOContextMenu;
        public RecentRelationsViewModel(IUnityContainer unityContainer): base(unityContainer)
        {
            // The base class publishes AddToBasket for its basket commands, so this instance's own
            // basket actions also arrive here and move the item to the top of the history.
            AddRelItem = eventAggregator.GetEvent<AddToBasket>().Subscribe(Add);
            eventAggregator.GetEvent<SaveRecentRels>().Subscribe(Save);
            eventAggregator.GetEvent<AddBulkToBasket>().Subscribe(this.AddBulk);
        }
        public void SetData(RelationItemCollection<RelationItem> data)
        {
            if (data != null)
            {
                // Replacing the model also replaces the Relations collection, so IsVisible must be
                // raised again before the tab is brought forward through SetActiveTab.
                RelationItemsModel = data;
                OnPropertyChanged("IsVisible");
                eventAggregator.GetEvent<SetActiveTab>().Publish(this);
                // Counts only entries that were not already in the auto-search list; the early
                // return ends the loop once that count passes 100.
                int i = 0;
                foreach (RelationItem ri in data.RelationList)
                {
                    if (i > 100)
                        return;
                    var ri4auto = new RelationItem4AutoSearch(ri.Relation, ri.Description, true);
                    if (! Helper.List4AutoSearch.Contains(ri4auto))
                    {
                        Helper.List4AutoSearch.Add(ri4auto);
                        i++;
                    }
                }
            }
        }
        /* used when switching dates */
        public void AddBulk(IEnumerable<RelationItemWColumnName> items)
        {
            try
            {
                if (items == null || items.ToList().Count == 0)
                    return;
                // Each item is inserted at index 0, so after the loop the last item is on top;
                // items that do not match its FullPathWColName are added with selection suppressed
                // and without trimming.
                var lastRI = items.Last(); /* only the last one will be updated in UI */
                foreach (var ri in items)
                {
                    AddUpdateView(ri.RelationItem, ri.FullPathWColName.Equals(lastRI.FullPathWColName));
                }
                AddBulkToAutoSearchList();
            }
            catch (InvalidOperationException ex)
            {
                // Logged and swallowed; items already moved to the top by the loop stay there.
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Rebuilds the history part of the auto-search list from Relations rather than merging, so
        /// its order follows the history after a bulk change.
        /// </summary>
        private void AddBulkToAutoSearchList()
        {
            RelationItem item;
            /* clean up the list to keep constants and controls first */
            for (int i = Helper.List4AutoSearch.Count; i > Helper.NumOfSymbolsFromMappingTable; i--)
            {
                // Always removes at the boundary index; with 120 entries and a boundary of 20 the
                // loop runs 100 times and leaves the first 20.
                Helper.List4AutoSearch.RemoveAt(Helper.NumOfSymbolsFromMappingTable);
            }

            // Appends at most the first 100 history items, newest first, with no duplicate check.
            int count = Math.Min(100, Relations.Count);
            for (int i = 0; i < count; i++)
            {
                item = Relations[i];
                Helper.List4AutoSearch.Add(new RelationItem4AutoSearch(item.Relation, item.Description, true));
            }
        }
        public void Add(RelationItem item)
        {
            AddUpdateView(item, true);
            AddOneToAutoSearchList(item);
        }
        private void AddOneToAutoSearchList(RelationItem item)
        {
            var ri4auto = new RelationItem4AutoSearch(item.Relation, item.Description, true);
            if (!Helper.List4AutoSearch.Contains(ri4auto))
            {
                // Goes right after the fixed block so the newest history entry leads the history
                // part; nothing is inserted when an equal entry already exists anywhere in the
                // list.
                Helper.List4AutoSearch.Insert(Helper.NumOfSymbolsFromMappingTable, ri4auto);
                Helper.MaintainList();
            }
        }
        private void AddUpdateView(RelationItem item, bool updateView)
        {
            // When true the base ListSelection setter ignores assignments; the flag stays set
            // until the next call with updateView true, which AddBulk makes for its last item.
            DonotSetListSelection = ! updateView;
            // An item already present is moved rather than duplicated; [A,B,C] plus B gives
            // [B,A,C].
            if (Relations.IndexOf(item) != -1)
            {
                Relations.Remove(item);
            }
            Relations.Insert(0, item);
            OnPropertyChanged("IsVisible");
            if (updateView)
            {
                ListSelection = item;
                // Trimming runs only on view-updating adds, so during a bulk add the list can
                // briefly hold more than 100 items.
                KeepLast100Symbols();
            }
        }
        void KeepLast100Symbols()
        {
            if (Relations.Count > 100) //max 100
            {
                // Drops from the tail until 100 remain; with 103 items i runs 102, 101, 100,
                // removing three.
                for (int i = Relations.Count - 1; i > 99; i--)
                {
                    Relations.RemoveAt(Relations.Count - 1);
                }
            }
        }
        public void CreateAliasComplete(WebServiceResult result)
        {
            
        }
        public void Add(relInfo itemInfo)
        {
            Add(new RelationItem(itemInfo.name, itemInfo.desc));
        }
        public void Save(object o)
        {
            unityContainer.Resolve<IRecentRelations>().Save(RelationItemsModel, SaveComplete);
        }
        public void SaveComplete(WebServiceResult result)
        {
        }
        public String Header { get {return "History"; }}

        protected override void OnDispose()
        {
            base.OnDispose();
            //Make sure that each subscribe has a matching unsubscribe
            if (AddRelItem != null)
                eventAggregator.GetEvent<AddToBasket>().Unsubscribe(AddRelItem);
        }

        /* if there is no item, hide this recentrelation panel. trigger from binding */
        public Boolean IsVisible { get { return Relations.Count > 0; } }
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
        /// <summary>
        /// AddMultipleToBasket is not overridden, but its CanAddToBasket check is, so turning off
        /// DisplayGOContextMenu disables single, multiple and history bulk adds alike.
        /// </summary>
        protected override void AddToBasket(object obj)
        {
            if (!DisplayGOContextMenu)
                return;
            base.AddToBasket(obj);
        }
        protected override bool CanAddToBasket(object arg)
        {
            if (!DisplayGOContextMenu)
                return false;
            return base.CanAddToBasket(arg);
        }
        public override void BulkAddToBasketForHistory()
        {
            if (!DisplayGOContextMenu)
                return;
            base.BulkAddToBasketForHistory();
        }
    }
}
