using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.ViewModel;
using MIMICWPFLib.Infrastructure;
using MIMICWPFLib.Services;
using Utilities;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// The basket of chosen series. Relations published by the tree, search, recent relations and
    /// shortcut views are completed with their metadata and added here; "send to table" writes
    /// them into the workbook through IExportService as a LIMSR, LIMCS or LIMFX formula and
    /// closes the dialog.
    /// </summary>
    public class BasketViewModel : MIMICViewModel, IBasketViewModel
    {
        protected readonly IUnityContainer unityContainer;
        protected readonly IEventAggregator eventAggregator;
        private readonly ObservableCollection<RelInfoComplete> _basketItems = new ObservableCollection<RelInfoComplete>();
        private AddinConstants.Functions _selectedFunction;
        private RelInfoComplete _selectedRelComplete;
        private bool _itemsReady;

        public BasketViewModel(IUnityContainer unityContainer)
        {
            this.unityContainer = unityContainer;
            DisplayName = "Basket";
            eventAggregator = unityContainer.Resolve<IEventAggregator>();
            RelInfoConfigViewModel = new RelInfoConfigViewModel(unityContainer);

            SendToTableCommand = new DelegateCommand<object>(obj => SendToTable(), obj => CanSendToTable());
            SendToTableCommandCS = new DelegateCommand<object>(obj => SendToTableCS(), obj => CanSendToTable());
            CreateCurveSurfaceCommand = new DelegateCommand<object>(obj => SendToTableCS(), obj => CanSendToTable());
            _basketItems.CollectionChanged += (sender, e) => RaiseCanExecuteChanged();

            eventAggregator.GetEvent<AddToBasket>().Subscribe(OnAddToBasket);
            eventAggregator.GetEvent<AddBulkToBasket>().Subscribe(OnAddBulkToBasket);
            eventAggregator.GetEvent<AddToBasketWithoutUOM>().Subscribe(OnAddToBasketWithoutUOM);
            eventAggregator.GetEvent<RemoveFromBasket>().Subscribe(OnRemoveFromBasket);
        }

        #region Properties

        public DelegateCommand<object> SendToTableCommand { get; private set; }

        public DelegateCommand<object> SendToTableCommandCS { get; private set; }

        public DelegateCommand<object> CreateCurveSurfaceCommand { get; private set; }

        public ObservableCollection<RelInfoComplete> BasketItems
        {
            get { return _basketItems; }
        }

        public AddinConstants.Functions SelectedFunction
        {
            get { return _selectedFunction; }
            set
            {
                _selectedFunction = value;
                OnPropertyChanged("SelectedFunction");
            }
        }

        public RelInfoComplete SelectedRelComplete
        {
            get { return _selectedRelComplete; }
            set
            {
                _selectedRelComplete = value;
                OnPropertyChanged("SelectedRelComplete");
            }
        }

        /// <summary>
        /// False while the items of the formula being edited are loading; true once items have
        /// been put into the basket.
        /// </summary>
        public bool ItemsReady
        {
            get { return _itemsReady; }
            set
            {
                _itemsReady = value;
                OnPropertyChanged("ItemsReady");
            }
        }

        public RelInfoConfigViewModel RelInfoConfigViewModel { get; private set; }

        public BasketSettings BasketSettings
        {
            get { return unityContainer.Resolve<BasketSettings>(); }
        }

        public CurveSurfaceSettings CurveSurfaceSettings
        {
            get { return unityContainer.Resolve<CurveSurfaceSettings>(); }
        }

        protected UserSettingsViewModel UserSettings
        {
            get { return unityContainer.Resolve<UserSettingsViewModel>(); }
        }

        protected IExportService ExportService
        {
            get { return unityContainer.Resolve<IExportService>(); }
        }

        /// <summary>
        /// The series and the FX basket both listen to the same events; only the one the open
        /// dialog shows takes the items.
        /// </summary>
        private bool IsActiveBasket
        {
            get { return WPFHelper.MainWinViewModel == null || WPFHelper.MainWinViewModel.Basket == this; }
        }

        #endregion

        #region Adding and removing

        private void OnAddToBasket(RelationItem relation)
        {
            if (relation == null || !IsActiveBasket)
                return;

            RequestAndAdd(new RelInfoComplete(unityContainer), relation);
        }

        private void OnAddBulkToBasket(IEnumerable<RelationItemWColumnName> relations)
        {
            if (relations == null || !IsActiveBasket)
                return;

            foreach (var relation in relations.ToList())
            {
                var item = relation.IsColumnSpecified
                    ? new RelInfoComplete(unityContainer, relation.ColName)
                    : new RelInfoComplete(unityContainer);
                RequestAndAdd(item, relation.RelationItem);
            }
        }

        /// <summary>
        /// A column picked in the tree comes with the tree's relation, which lacks the unit and
        /// currency conversions; the relation is asked for again with them, keeping the column.
        /// </summary>
        private void OnAddToBasketWithoutUOM(RelInfoComplete column)
        {
            if (column == null || column.RelInfo == null || !IsActiveBasket)
                return;

            var relation = column.RelInfo;
            RequestAndAdd(new RelInfoComplete(unityContainer, column.RelParams.ColumnName),
                          new RelationItem(relation.name, relation.desc, relation.path));
        }

        private void RequestAndAdd(RelInfoComplete item, RelationItem relation)
        {
            item.SetRelInfoLiteOnly(relation);
            item.RequestRelInfoComplete(complete => RunOnUIThread(() => AddSingleItemUI(complete)));
        }

        /// <summary>
        /// "Remove and Search" takes back the last item added under that symbol.
        /// </summary>
        private void OnRemoveFromBasket(string relationName)
        {
            if (string.IsNullOrEmpty(relationName) || !IsActiveBasket)
                return;

            RunOnUIThread(() =>
            {
                var item = BasketItems.LastOrDefault(rel => string.Equals(rel.Name, relationName, StringComparison.InvariantCultureIgnoreCase));
                if (item != null)
                    BasketItems.Remove(item);
            });
        }

        public void AddSingleItemUI(RelInfoComplete relInfoComplete)
        {
            if (relInfoComplete == null)
                return;

            BasketItems.Add(relInfoComplete);
            SelectedRelComplete = relInfoComplete;
            ItemsReady = true;
        }

        /// <summary>
        /// Fills the basket with the relations of the formula being edited.
        /// </summary>
        public virtual void AddFullRelInfoFromDataQueryUI(DataRequest dataRequest)
        {
            if (dataRequest == null)
                return;

            BasketItems.Clear();
            foreach (var relInfoComplete in dataRequest.RelationList)
            {
                if (relInfoComplete != null)
                    BasketItems.Add(relInfoComplete);
            }
            SelectedRelComplete = BasketItems.FirstOrDefault();
            ItemsReady = true;
        }

        public void OnRemoveUI(IList selectedItems)
        {
            if (selectedItems == null)
                return;

            foreach (var item in selectedItems.OfType<RelInfoComplete>().ToList())
            {
                BasketItems.Remove(item);
            }
        }

        public virtual void ClearBasket()
        {
            BasketItems.Clear();
            SelectedRelComplete = null;
        }

        /// <summary>
        /// Hands the chosen rows to the configuration dialog's view model.
        /// </summary>
        public void EditExecute(IList selectedItems)
        {
            RelInfoConfigViewModel.ClearItems();
            if (selectedItems == null)
                return;

            foreach (var item in selectedItems.OfType<RelInfoComplete>())
            {
                RelInfoConfigViewModel.AddItem(item);
            }
        }

        /// <summary>
        /// The names of the items that are not futures, one a line; empty when all are futures.
        /// </summary>
        public string GetNonFuturesItems()
        {
            return string.Join("\r\n", BasketItems.Where(item => !item.IsFuture).Select(item => item.Name));
        }

        #endregion

        #region Send to table

        protected virtual bool CanSendToTable()
        {
            return BasketItems.Count > 0;
        }

        protected void RaiseCanExecuteChanged()
        {
            SendToTableCommand.RaiseCanExecuteChanged();
            SendToTableCommandCS.RaiseCanExecuteChanged();
            CreateCurveSurfaceCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Writes the basket as the formula of the selected function: LIMCS as a curve/surface,
        /// LIMFX as queries, anything else as a LIMSR series table.
        /// </summary>
        public void SendToTable()
        {
            switch (SelectedFunction)
            {
                case AddinConstants.Functions.LIMCS:
                    SendToTableCS();
                    break;
                case AddinConstants.Functions.LIMFX:
                    Export(() => ExportService.ExportToTable(BasketSettings, GetQueries().ToList(), UserSettings));
                    break;
                default:
                    Export(() => ExportService.ExportToTable(BasketSettings,
                                                             BasketItems.Select(item => item.Name).ToList(),
                                                             BasketItems.Select(item => item.RelParams.ToString()).ToList(),
                                                             UserSettings));
                    break;
            }
        }

        public void SendToTableCS()
        {
            Export(() => ExportService.ExportToTable(CurveSurfaceSettings, BasketItems, UserSettings));
        }

        /// <summary>
        /// After a successful export the dialog closes with a true result, so the add-in refreshes
        /// the new formula.
        /// </summary>
        private void Export(Action export)
        {
            try
            {
                export();
                Helper.DialogResultForUi = true;
                CloseWindow();
            }
            catch (Exception e)
            {
                Helper.LogError(e);
                System.Windows.Forms.MessageBox.Show(e.Message, "Send to table", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        public void CloseWindow()
        {
            if (WPFHelper.MainWinViewModel != null)
            {
                WPFHelper.MainWinViewModel.CloseCommand.Execute(null);
            }
        }

        #endregion

        #region Query text

        protected string ExecUnit
        {
            get { return string.Format("{0} {1}", BasketSettings.SheetOptions.SelectedExecUnitCount, BasketSettings.SheetOptions.SelectedExecUnit); }
        }

        /// <summary>
        /// The xMIM query of each item, at the basket's execution unit and time of day.
        /// </summary>
        protected virtual IEnumerable<string> GetQueries()
        {
            var dateOptions = BasketSettings.DateOptions;
            string times = dateOptions.AllDaySpecified
                ? string.Empty
                : DataRequest.GetProperFromStartTimeToEndTimeStr(dateOptions.TwentyFourHourAverage, dateOptions.StartTime, dateOptions.EndTime);
            string execUnit = ExecUnit;
            return BasketItems.Select(item => item.GetXMIMQuery(execUnit, times)).ToList();
        }

        public string BuildQueryStringForLIMSR_LIMFX()
        {
            try
            {
                return string.Join(Environment.NewLine, GetQueries());
            }
            catch (Exception e)
            {
                Helper.LogError(e);
                return e.Message;
            }
        }

        /// <summary>
        /// One forward curve a line, for each item at the curve's end date.
        /// </summary>
        public string BuildQueryStringForLIMCS()
        {
            var date = CurveSurfaceSettings.DateOptions.EndDate.ToString(AddinConstants.MIM_DATE_FORMAT, AddinConstants.MIMIC_FORMATPROVIDER);
            var query = new StringBuilder();
            foreach (var item in BasketItems)
            {
                query.AppendFormat("forward_curve({0},\"{1}\",\"{2}\",\"\",\"\",\"days\",\"\",0 day ago)", item.Name, item.RelParams.ColumnName, date);
                query.AppendLine();
            }
            return query.ToString();
        }

        #endregion
    }
}
