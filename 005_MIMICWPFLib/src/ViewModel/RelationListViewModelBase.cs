/*
 * Base for views that list relation items and send selections to the basket. Relations reads
 * RelationItemsModel.RelationList, so replacing the model raises both names. The single selection
 * in ListSelection enables the add commands and feeds ColumnDataViewModel; ListSelections holds a
 * multi-selection for the multiple and bulk adds. Basket requests are published through the event
 * aggregator: AddToBasket once per item, AddBulkToBasket with a whole sequence. Derived classes
 * override AddToBasket, CanAddToBasket and BulkAddToBasketForHistory, and block selection changes
 * through DonotSetListSelection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;

using MIMICShared;
using MIMICShared.Model;

using MIMICWPFLib.Infrastructure;

namespace MIMICWPFLib.ViewModel
{
    public abstract class RelationListViewModelBase<T> : MIMICViewModel
        where T: RelationItem
    {
        readonly ColumnDataViewModel _columnDataViewModel;
        private RelationItemCollection<T> _relationItemsModel = null;
        /// <summary>
        /// While true the ListSelection setter ignores every assignment, including ones from view
        /// bindings.
        /// </summary>
        protected bool DonotSetListSelection = false;
        protected IEventAggregator eventAggregator = null;
        protected readonly IUnityContainer unityContainer = null;
        protected NotificationViewModel notificationModel = null;
        protected RelationItem selectedItem = null;
        protected IList selectedItems = null;

        protected RelationListViewModelBase(IUnityContainer unityContainer)
        {
            // Assigned first, so Relations never reads through a null model.
            RelationItemsModel = new RelationItemCollection<T>();
            this.unityContainer = unityContainer;
            eventAggregator = this.unityContainer.Resolve<IEventAggregator>();
            selectedItem = null;
            selectedItems = null;
            // Cast to the concrete type; a different INotificationViewModel registration makes
            // this throw InvalidCastException.
            notificationModel = (NotificationViewModel)unityContainer.Resolve<INotificationViewModel>();

            // Both commands share CanAddToBasket, which looks only at the single selection, so the
            // multiple add is enabled by ListSelection rather than ListSelections.
            AddToBasketCommand = new DelegateCommand<Object>(
                        AddToBasket, CanAddToBasket);
            AddMultipleToBasketCommand = new DelegateCommand<Object>(
                        AddMultipleToBasket, CanAddToBasket);
            _columnDataViewModel = unityContainer.Resolve<ColumnDataViewModel>();
            _columnDataViewModel.PropertyChanged += ColumnDataViewModelPropertyChanged;
        }

        void ColumnDataViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only NumberOfColumnStr is relayed, under the same name, so bindings to this view
            // model's NumberOfColumnStr refresh.
            if (e.PropertyName != "NumberOfColumnStr")
                return;
            OnPropertyChanged(e.PropertyName);
        }
        
        public void LocateInTree()
        {
            eventAggregator.GetEvent<LocateRelationInTree>().Publish(this.ListSelection);
        }
        public string NumberOfColumnStr

        {
            get
            {
                if (_columnDataViewModel != null)
                    return _columnDataViewModel.NumberOfColumnStr;
                return String.Empty;
            }
        }
        public ObservableCollection<T> Relations
        {
            get
            {
                return RelationItemsModel.RelationList;
            }
            set
            {
                RelationItemsModel.RelationList = value;
                OnPropertyChanged("Relations");
            }
        }
        public virtual void BulkAddToBasket()
        {
            // ListSelectionsEnumerable is a deferred query, so subscribers see ListSelections as
            // it is when they enumerate; the history variant publishes a list taken at call time.
            eventAggregator.GetEvent<AddBulkToBasket>().Publish(ListSelectionsEnumerable);
        }
        public virtual void BulkAddToBasketForHistory()
        {
            eventAggregator.GetEvent<AddBulkToBasket>().Publish(GetCopyOfListSelectionsWColumnName);
        }
        public RelationItemCollection<T> RelationItemsModel
        {
            get
            {
                return _relationItemsModel;
            }
            set
            {
                _relationItemsModel = value;
                OnPropertyChanged("RelationItemsModel");
                OnPropertyChanged("Relations");
            }
        }
        protected virtual void AddToBasket(Object obj)
        {
            PreCommandExecute();
            // Checked again through the virtual CanAddToBasket, so overrides also stop direct
            // calls, not just the command's CanExecute.
            if (CanAddToBasket(null))
                AddSelectedItem();
        }
        protected void AddMultipleToBasket(Object obj)
        {
            PreCommandExecute();
            if (CanAddToBasket(null)) 
                AddSelectedItems();
        }
        private void AddSelectedItem()
        {
            AddOneRelationItem(this.selectedItem);
       }
        private void AddOneRelationItem(RelationItem rel)
        {
            eventAggregator.GetEvent<AddToBasket>().Publish(rel);
        }
        IEnumerable<RelationItemWColumnName> GetCopyOfListSelectionsWColumnName
        {
            get
            {
                // OfType skips entries that are not RelationItem, and ToList takes a snapshot so
                // later selection changes do not reach the published sequence.
                return (ListSelections.OfType<RelationItem>().Select(ri => new RelationItemWColumnName(ri))).ToList();
            }
        }
        IEnumerable<RelationItem> GetCopyOfListSelections()
        {
            // Cast throws on an entry that is not a RelationItem; each item is rebuilt from
            // Relation, Description and Path, so subscribers get new objects instead of the list's
            // own.
            return (ListSelections.Cast<RelationItem>().Select(
                ri => new RelationItem(ri.Relation, ri.Description, ri.Path))).ToList();
        }
        public RelationItem ListSelection
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                // A repeat of the current relation, as judged by SameRelation, is dropped too, so
                // no notification or column update happens for it.
                if (DonotSetListSelection)
                    return;

                if (this.ListSelection != null && TreeViewModelBase.SameRelation(value, this.ListSelection))
                    return;

                this.selectedItem = value;
                OnPropertyChanged("ListSelection");
                // Both commands are refreshed because their CanExecute depends on selectedItem.
                this.AddToBasketCommand.RaiseCanExecuteChanged();
                this.AddMultipleToBasketCommand.RaiseCanExecuteChanged();

                // Runs on every accepted change, null included.
                _columnDataViewModel.SetRelationInfo(value);
            }
        }
        private void AddSelectedItems()
        {
            foreach (RelationItem rel in GetCopyOfListSelections())
            {
                AddOneRelationItem(rel);
            }
        }

        public IEnumerable<RelationItemWColumnName> ListSelectionsEnumerable
        {
            // The typed range variable makes this a cast, so an entry that is not a RelationItem
            // throws when the query is enumerated, not when it is read.
            get { return from RelationItem item in ListSelections
                           select new RelationItemWColumnName(item); }
        }
        public IList ListSelections
        {
            get
            {
                // Created on first read so callers get an empty list instead of null; the setter
                // accepts any IList.
                if (selectedItems == null)
                    selectedItems = new List<RelationItem>();
                return selectedItems;
            }
            set
            {
                this.selectedItems = value;
                OnPropertyChanged("ListSelections");
                this.AddToBasketCommand.RaiseCanExecuteChanged();
            }
        }
        public NotificationViewModel Notification
        {
            get
            {
                return notificationModel;
            }
        }
        protected virtual bool CanAddToBasket(object arg)
        {
            return this.selectedItem != null;
        }
        protected void PreCommandExecute()
        {
            // Hides the notification bar before any basket action runs.
            notificationModel.ShowNotificationBar = false;
        }
        protected Dispatcher Dispatcher
        {
            get
            {
                return Helper.Dispatcher;
            }
        }
        public Boolean RelationsExist { get { return this.Relations.Count > 0; } }

        public DelegateCommand<Object> AddToBasketCommand
        {
            get;
            private set;
        }
        public DelegateCommand<Object> AddMultipleToBasketCommand
        {
            get;
            private set;
        }
        public DelegateCommand<Object> CreateCurveSurfaceCommand
        {
            get;
            private set;
        }
    }
}
