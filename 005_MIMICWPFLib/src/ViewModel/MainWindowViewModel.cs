/*
 * Drives the add-in's main window. The constructor checks the Excel application and the Unity
 * container, registers shared services in the container, and reads the selected cell to choose the
 * active function. If that cell holds a recognised formula, it also starts rebuilding that query
 * so it can be edited. The child view models (search box, results, basket, tree, shortcuts, recent
 * relations) are created lazily in static fields that every instance shares, and HostChanged drops
 * them together. Recent relations and user preferences load asynchronously, and their callbacks
 * finish the setup; results are queued to the UI thread through the dispatcher. SelectedFunction
 * decides which basket variant is returned and whether GO context menus show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using Unity.Lifetime;
using NetOffice.ExcelApi;
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.Services;
using MIMICShared.ViewModel;
using MIMICWPFLib.Excel;
using MIMICWPFLib.Infrastructure;
using MIMICWPFLib.Services;
using Utilities;

namespace MIMICWPFLib.ViewModel
{
    public class MainWindowViewModel : MIMICViewModel
    {
        /// <summary>
        /// Created fresh in each constructor. The search result and search box view models receive
        /// it only when they are first created, so they keep the proxy from the instance that
        /// created them until HostChanged clears them.
        /// </summary>
        private AddInCommandProxy _commandProxy;
        private IntPtr _ownerWinHandle;

        /// <summary>
        /// Static, so every instance and the static RecentRelationsViewModel getter use the
        /// container passed to the most recent constructor.
        /// </summary>
        private static IUnityContainer unityContainer;


        /// <summary>
        /// The query rebuilt from the selected formula cell. InitializeFromCell sets it, the
        /// metadata callback reads it, and it is reset to null when building the tabs fails.
        /// </summary>
        private DataRequest editQueryRequest = null;

        private AddinConstants.Functions _selectedFunc;
        private bool _showProgress;


        public System.Windows.Threading.Dispatcher Dispatcher { get { return Helper.Dispatcher; } }

        public MainWindowViewModel(
            Application excelApp
            , IUnityContainer container
            , AddinConstants.Functions selectedFunc
          )
        {
            // The argument checks throw into the outer catch, so a bad argument or any later
            // failure is logged and the constructor returns normally with a partly built object.
            try
            {
                if (excelApp == null)
                {
                    throw new ArgumentException("Excel application is not valid");
                }

                if (container == null)
                {
                    throw new ArgumentException("Unity Container is null ... Application is not setup properly");
                }

                DisplayName = "MainWindow";
                // Must be set before InitializeContainer, which passes it to the Excel data
                // service.
                XLApp = excelApp;


                unityContainer = container;
                _commandProxy = new AddInCommandProxy();

                // Registration has to happen first, because the resolves below and the settings
                // properties used by InitializeFromCell depend on it.
                InitializeContainer();

                //Cleanup previous command registry, clean up leftovers
                foreach (var command in _commandProxy.SearchCommand.RegisteredCommands)
                {
                    _commandProxy.SearchCommand.UnregisterCommand(command);
                }

                foreach (var command in _commandProxy.AddToBasketCommand.RegisteredCommands)
                {
                    _commandProxy.AddToBasketCommand.UnregisterCommand(command);
                }

                foreach (var command in _commandProxy.GoClickedCommand.RegisteredCommands)
                {
                    _commandProxy.GoClickedCommand.UnregisterCommand(command);
                }

                // Tabs does not exist yet when InitializeFromCell runs, so SetSelectedFunction
                // skips its tab loop on this first pass.
                try
                {
                    InitializeFromCell(selectedFunc);

                    // register the basket view model with the view proxy
                    unityContainer.Resolve<IViewProxy>().BasketViewModel = Basket;

                    Tabs = new TabViewModel(unityContainer, TreeModel, ShortcutManagerViewModel);
                    Tabs.AddTab(SearchResults);

                }
                catch (Exception e)
                {
                    Helper.LogError(e.Message + "\n" + Helper.CreateExceptionLog(e));
                    this.editQueryRequest = null;

                    // Builds the tabs only if the failure came before they were created, so the
                    // window still shows the tree and the search results.
                    if (Tabs == null)
                    {
                        Tabs = new TabViewModel(unityContainer, TreeModel, ShortcutManagerViewModel);
                        Tabs.AddTab(SearchResults);
                    }
                }

                EventAggregator = unityContainer.Resolve<IEventAggregator>();
                // Search events are handled by SearchEventHandler, which queues the work to the UI
                // thread.
                EventAggregator.GetEvent<SearchEvent>().Subscribe(SearchEventHandler);

                // Both reads finish through callbacks, and FinishLoadingUserPreferences relies on
                // EventAggregator and Tabs, which are already set by this point.
                unityContainer.Resolve<IRecentRelations>().Read(this.FinishLoadingRecentRelations);

                unityContainer.Resolve<IUserSettingsService>().Read(FinishLoadingUserPreferences);
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
        }

        public void SetBasket(AddinConstants.Functions selectedFunc)
        {
        }

        /// <summary>
        /// The function is decided from the cell before the settings are reset. The query is built
        /// only when the cell holds a valid formula, and its failures are caught, so the ranges are
        /// still disposed after that attempt.
        /// </summary>
        public void InitializeFromCell(AddinConstants.Functions selectedFunc)
        {
            Basket.ItemsReady = false;
            Range rng = XLApp.GetSelection();

            ExcelFormulaCell formulaCell = new ExcelFormulaCell(rng);

            // Undefine means the caller gave no function, so the function is taken from the
            // formula found in the selection.
            if (selectedFunc == AddinConstants.Functions.Undefine)
            {
                selectedFunc = formulaCell.WhatFunction;
            }

            // Set before SetSelectedFunction so that the Basket and TreeModel getters called there
            // already return the variant for the new function.
            SelectedFunction = selectedFunc;

            this.SetSelectedFunction(selectedFunc);

            ResetBasketSettings();
            ResetCurveSettings();

            if (formulaCell.HasValidFormulaCell)
            {
                try
                {
                    // LIMFX formulas get their own request type; every other valid formula uses
                    // the base DataRequest.
                    editQueryRequest = formulaCell.IsLIMFXFormula ? new DataRequestForLIMFX(unityContainer, XLApp, formulaCell) : new DataRequest(unityContainer, XLApp, formulaCell);
                    editQueryRequest.IsRefreshFormula = false;
                    editQueryRequest.Workbook = XLApp.GetActiveWorkbook();
                    editQueryRequest.Worksheets = XLApp.GetWorksheets();
                    editQueryRequest.ParseFunction();

                    // making the form smaller in size for edit formula
                    Height = 200;
                    Width = 200;
                    // Progress stays shown until FinishedEditQueryFromExcel clears it and restores
                    // the 600 by 850 size.
                    ShowProgress = true;

                    // The workbook and worksheets are needed only for ParseFunction, so they are
                    // disposed before the metadata is built.
                    editQueryRequest.Workbook.Dispose();
                    editQueryRequest.Worksheets.Dispose();
                    // The callback must be assigned before BuildMetaData so that the finished
                    // metadata reaches FinishedEditQueryFromExcel.
                    editQueryRequest.MetacompleteCallBack = this.FinishedEditQueryFromExcel;
                    editQueryRequest.BuildMetaData();

                }
                catch (Exception e)
                {
                    Helper.LogError(e);
                }
            }

            formulaCell.Rng.Dispose();
            if (rng != null) rng.Dispose();
        }


        /// <summary>
        /// The order matters: report options are reset, sheet options initialised, user values
        /// copied, and date options initialised last from the finished report options.
        /// </summary>
        private void ResetBasketSettings()
        {
            BasketSettings.ReportOptions.UseDefaultValues = true;
            BasketSettings.ReportOptions.RefreshTodayOnly = false;

            BasketSettings.SheetOptions.Init(); // initialize the sheet options as well.

            InitBasketSettingReportOptionsFromUserSettings();

            BasketSettings.DateOptions.Init(BasketSettings.ReportOptions);
        }

        /// <summary>
        /// Copies saved preferences onto the report options. UserSettings stays null until
        /// FinishLoadingUserPreferences has run, and in that case only the defaults apply.
        /// HourlyTable is forced off in both cases.
        /// </summary>
        private void InitBasketSettingReportOptionsFromUserSettings()
        {
            if (UserSettings != null)
            {
                BasketSettings.ReportOptions.ApplyFormat = UserSettings.ApplyFormat;
                BasketSettings.ReportOptions.ClearWorksheet = UserSettings.ClearWorksheet;
                BasketSettings.ReportOptions.ClearWorksheetCellStr = string.Empty;
                BasketSettings.ReportOptions.ClearWorksheetCellSpecified = false;
                BasketSettings.ReportOptions.DisplayHourEnding = UserSettings.DisplayHourEnding;
                BasketSettings.ReportOptions.ForceTP = UserSettings.ForceTP;
                BasketSettings.ReportOptions.HideDateTime = UserSettings.HideDateTime;
                BasketSettings.ReportOptions.HideHeader = UserSettings.HideHeader;
                BasketSettings.ReportOptions.IsAutoFit = UserSettings.IsAutoFit;
                BasketSettings.ReportOptions.NumOfDaysPerWeek = UserSettings.NumOfDaysPerWeek;
                BasketSettings.ReportOptions.ReverseSeasonal = UserSettings.ReverseSeasonal;
                BasketSettings.ReportOptions.SelectedPrecision = UserSettings.SelectedPrecision;
                BasketSettings.ReportOptions.SeparateDateTime = UserSettings.SeparateDateTime;
                BasketSettings.ReportOptions.ShowHorizontalPlot = UserSettings.ShowHorizontalPlot;
                BasketSettings.ReportOptions.ShowSummary = UserSettings.ShowSummary;
                BasketSettings.ReportOptions.SortAscending = UserSettings.AscendingSort;
            }

            BasketSettings.ReportOptions.HourlyTable = false; // default
        }

        /// <summary>
        /// Resets the curve options to defaults, then overlays the user's preferences when they are
        /// loaded.
        /// </summary>
        private void ResetCurveSettings()
        {
            CurveSurfaceSettings.SheetOptions.UseDefaultValues = true;
            CurveSurfaceSettings.SheetOptions.CSSortContractsDescending = false;
            CurveSurfaceSettings.DateOptions.Init();

            InitCurveSettingsSheetOptionsFromUserSettings();
        }

        // Initialize the curve surface settings from userr settings
        private void InitCurveSettingsSheetOptionsFromUserSettings()
        {
            // Two preferences are inverted here: a horizontal plot preference turns off vertical
            // contract months, and an ascending sort preference turns off the descending
            // transaction sort.
            if (UserSettings != null)
            {
                CurveSurfaceSettings.SheetOptions.CompactPlot = false; // default

                CurveSurfaceSettings.SheetOptions.ApplyFormat = UserSettings.ApplyFormat;
                CurveSurfaceSettings.SheetOptions.ClearWorksheet = UserSettings.ClearWorksheet;
                CurveSurfaceSettings.SheetOptions.ClearWorksheetCellStr = string.Empty;
                CurveSurfaceSettings.SheetOptions.ClearWorksheetCellSpecified = false;
                CurveSurfaceSettings.DateOptions.LimitContracts = UserSettings.LimitContracts;
                CurveSurfaceSettings.DateOptions.NoOfContractsValue = UserSettings.NoOfContractsValue;
                CurveSurfaceSettings.SheetOptions.SelectedPrecision = UserSettings.SelectedPrecision;
                CurveSurfaceSettings.SheetOptions.ShowContractMonthVertical = !UserSettings.ShowHorizontalPlot;
                CurveSurfaceSettings.SheetOptions.SortTransactionDescend = !UserSettings.AscendingSort;
            }
        }

        public IEventAggregator EventAggregator { get; private set; }

        public void LocateInTree(string fullpath)
        {
            Tabs.SetActiveTab(TreeModel);
        }

        public AddinConstants.Functions SelectedFunction
        {
            get { return _selectedFunc; }
            set
            {
                if (_selectedFunc != value)
                {
                    _selectedFunc = value;
                    OnPropertyChanged("SelectedFunction");
                }
            }
        }

        /// <summary>
        /// Raises change notifications for Title and Basket so that bound views read them again
        /// when the window is reused. If SelectedFunction has changed, Basket may now return the
        /// other basket variant.
        /// </summary>
        public void InitOnSecondTime()
        {
            OnPropertyChanged("Title");
            OnPropertyChanged("Basket");
        }

        /// <summary>
        /// LIMFX and LIMCS hide the GO context menu on every search-related view and on the
        /// default-columns GO option; any other function shows them. SettingsTabModel stays null
        /// until the preferences load, which is why it is checked.
        /// </summary>
        private void SetSelectedFunction(AddinConstants.Functions selectionFunc)
        {
            if (Tabs != null)
            {
                foreach (ITabControl tab in Tabs.TabItems)
                {
                    if (tab is ShortcutTemplateViewModel)
                    {
                        (tab as ShortcutTemplateViewModel).DisplayGOContextMenu = selectionFunc != AddinConstants.Functions.LIMFX && selectionFunc != AddinConstants.Functions.LIMCS;
                    }
                }
            }

            ShortcutManagerViewModel.SelectedFunction = selectionFunc;
            Basket.SelectedFunction = selectionFunc;

            if (selectionFunc == AddinConstants.Functions.LIMFX || selectionFunc == AddinConstants.Functions.LIMCS)
            {
                SearchBox.DisplayGOContextMenu = false;
                SearchResults.DisplayGOContextMenu = false;
                RecentRelationsViewModel.DisplayGOContextMenu = false;
                TreeModel.DisplayGOContextMenu = false;

                if (SettingsTabModel != null) SettingsTabModel.DisplayDefaultColumnsSearchGoOption = false;
            }
            else
            {
                SearchBox.DisplayGOContextMenu = true;
                SearchResults.DisplayGOContextMenu = true;
                RecentRelationsViewModel.DisplayGOContextMenu = true;
                TreeModel.DisplayGOContextMenu = true;

                if (SettingsTabModel != null) SettingsTabModel.DisplayDefaultColumnsSearchGoOption = true;
            }
        }

        /// <summary>
        /// Maps the selected function to a help context ID string. Functions without a case,
        /// including Undefine, get the default ID.
        /// </summary>
        public string HelpContextID
        {
            get
            {
                switch (SelectedFunction)
                {
                    case AddinConstants.Functions.LIMSR:
                        return "100";   // hardcode the Context ID for the select tab
                    case AddinConstants.Functions.LIMR:
                        return "200";   // hardcode the Context ID for the basket tab
                    case AddinConstants.Functions.LIMCS:
                        return "519";   // hardcode the Context ID for the curve tab
                    case AddinConstants.Functions.LIMFX:
                        return "325";   // hardcode the Context ID for the table formula tab
                    default:
                        return "3";   // the root of all help documents
                }
            }
        }

        /// <summary>
        /// Raises the notification on every set, even when the value has not changed.
        /// </summary>
        public bool ShowProgress
        {
            get
            {
                return _showProgress;
            }
            set
            {
                _showProgress = value;
                OnPropertyChanged("ShowProgress");
            }
        }

        public Application XLApp { get; set; }

        /// <summary>
        /// Static caches shared by every MainWindowViewModel. Each getter creates its object on
        /// first access using the static container, and HostChanged resets them all to null.
        /// </summary>
        private static RecentRelationsViewModel _recentVM = null;
        private static SearchResultViewModel _searchResultViewModel;
        private static BasketViewModel _basketViewModel;
        private static BasketViewModelForLIMFX _basketViewModelForLIMFX;
        private static SearchViewModel _searchViewModel;
        private static ShortcutManagerViewModel _shortcutManager;
        private static TreeViewModel _treeVM;

        // called when refreshing an existing workbook
        public void AddRecentRelationViewModelIfNotExist()
        {
            if (Tabs != null)
            {
                Tabs.AddRecentRelationsTabIfNotExist(RecentRelationsViewModel);
            }
        }

        #region ViewModel
        public static RecentRelationsViewModel RecentRelationsViewModel
        {
            get
            {
                if (_recentVM == null)
                {
                    _recentVM = new RecentRelationsViewModel(unityContainer);
                }

                return _recentVM;
            }
        }

        public SearchResultViewModel SearchResults
        {
            get
            {
                if (_searchResultViewModel == null)
                {
                    _searchResultViewModel = new SearchResultViewModel(unityContainer, _commandProxy);
                }
                return _searchResultViewModel;
            }
        }

        /// <summary>
        /// Two separate baskets are kept: LIMFX and LIMCS use the LIMFX basket, and all other
        /// functions use the standard one, so the result follows SelectedFunction. For example,
        /// switching from LIMSR to LIMCS makes later calls return the LIMFX basket with its own
        /// contents.
        /// </summary>
        public BasketViewModel Basket
        {
            get
            {
                if (SelectedFunction == AddinConstants.Functions.LIMFX ||
                    SelectedFunction == AddinConstants.Functions.LIMCS
                    )
                {
                    if (_basketViewModelForLIMFX == null)
                    {
                        _basketViewModelForLIMFX = new BasketViewModelForLIMFX(unityContainer);
                    }

                    return _basketViewModelForLIMFX;
                }
                else
                {
                    if (_basketViewModel == null)
                    {
                        _basketViewModel = new BasketViewModel(unityContainer);
                    }

                    return _basketViewModel;
                }
            }
        }

        public SearchViewModel SearchBox
        {
            get
            {
                if (_searchViewModel == null)
                {
                    _searchViewModel = new SearchViewModel(unityContainer, _commandProxy);
                }
                return _searchViewModel;
            }
        }

        /// <summary>
        /// Takes TreeModel and SelectedFunction once, when first created; later function changes
        /// reach it through SetSelectedFunction.
        /// </summary>
        public ShortcutManagerViewModel ShortcutManagerViewModel
        {
            get
            {
                if (_shortcutManager == null)
                {
                    _shortcutManager = new ShortcutManagerViewModel(unityContainer, TreeModel, SelectedFunction);
                }
                return _shortcutManager;
            }
        }

        #endregion

        #region View
        /// <summary>
        /// Resets DisplayGOContextMenu on every access to match SelectedFunction, replacing any
        /// value set elsewhere in the meantime.
        /// </summary>
        public TreeViewModel TreeModel
        {
            get
            {
                if (_treeVM == null)
                {
                    _treeVM = new TreeViewModel(unityContainer);
                }
                if (SelectedFunction == AddinConstants.Functions.LIMFX ||
                    SelectedFunction == AddinConstants.Functions.LIMCS
                   )
                {
                    _treeVM.DisplayGOContextMenu = false;
                }
                else
                {
                    _treeVM.DisplayGOContextMenu = true;
                }
                return _treeVM;
            }
        }

        public TabViewModel Tabs { get; private set; }

        public SettingsTabViewModel SettingsTabModel { get; private set; }

        /// <summary>
        /// Resolved on every access, so once HostChanged registers a new instance, this property
        /// returns that instance.
        /// </summary>
        public ColumnDataViewModel ColumnDataPreview
        {
            get
            {
                return unityContainer.Resolve<ColumnDataViewModel>();
                
            }
        }

        /// <summary>
        /// If host is changed, we need to start all over again.
        /// The preview window needs to be recreated because the columns will now have to be loaded from a different web service
        /// </summary>
        public void HostChanged()
        {
            // create a new column data viewmodel and register it
            var newColumnDataVM = new ColumnDataViewModel(unityContainer);
            unityContainer.RegisterInstance(typeof(ColumnDataViewModel), newColumnDataVM);

            // Clearing the static caches makes each getter build a fresh view model against the
            // current container on its next access. Tabs and any other holders keep their
            // references to the previous objects.
            _basketViewModelForLIMFX = null;
            _basketViewModel = null;
            _recentVM = null;
            _searchViewModel = null;
            _searchResultViewModel = null;
            _shortcutManager = null;
            _treeVM = null;
        }

        #endregion

        public AddInCommandProxy CommandProxy { get { return _commandProxy; } }

        /// <summary>
        /// Window handle of the window that owns the add-in.
        /// This is the window handle of the Excel application instance
        /// </summary>
        public IntPtr OwnerWinHandle
        {
            get
            {
                return _ownerWinHandle;
            }
            set
            {
                _ownerWinHandle = value;
            }
        }

        /// <summary>
        /// Resolved on each access; the as cast yields null when the result is not a
        /// ServiceSetting, and Title checks for that.
        /// </summary>
        public ServiceSetting ServiceSetting { get { return unityContainer.Resolve(typeof(ServiceSetting)) as ServiceSetting; } }

        public string Title
        {
            get
            {
                if (ServiceSetting != null)
                    return string.Format("{0}  {1}", "Pelvefen Add-In", ServiceSetting.ConnectionString);
                else
                    return "Pelvefen Add-In";
            }
        }

        public string ConfigImageFilePath { get { return MIMICShared.Images.ImageHelper.ConfigImageFilePath; } }

        public string RefreshFilePath { get { return MIMICShared.Images.ImageHelper.RefreshFilePath; } }

        public static string RefreshFolderFilePath { get { return MIMICShared.Images.ImageHelper.RefreshFolderFilePath; } }

        public string HelpIconFilePath { get { return MIMICShared.Images.ImageHelper.HelpIconFilePath; } }

        public bool finishedConfig = false;

        /// <summary>
        /// Set to true only after the recent relations load without an error message.
        /// </summary>
        public bool FinishedConfig
        {
            get
            {
                return finishedConfig;
            }
            set
            {
                finishedConfig = value;
                OnPropertyChanged("FinishedConfig");
            }
        }

        // resize the form for edit formula from excel
        private int _height;
        /// <summary>
        /// Set to 200 while a formula cell is being prepared for editing, and back to 600 when its
        /// metadata is finished.
        /// </summary>
        public int Height
        {
            get
            {
                return this._height;
            }
            set
            {
                this._height = value;
                OnPropertyChanged("Height");
            }
        }

        private int _width;
        /// <summary>
        /// Set to 200 for formula editing, and back to 850 when the metadata callback completes.
        /// </summary>
        public int Width
        {
            get
            {
                return this._width;
            }
            set
            {
                this._width = value;
                OnPropertyChanged("Width");
            }
        }

        public UserSettingsViewModel UserSettings { get; private set; }

        // when the recent relation has finished loading ...
        private void FinishLoadingRecentRelations(RelationItemCollection<RelationItem> profile, WebServiceResult result)
        {
            // Only a result with an empty error message is passed on; on error, neither the data
            // nor FinishedConfig is set.
            if (String.IsNullOrEmpty(result.errormsg))
            {
                // The update is queued through the dispatcher so that it runs on the UI thread.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action<RelationItemCollection<RelationItem>>(this.FinishLoadingRecentRelationsUIThread), profile);
            }
        }

        private void FinishLoadingRecentRelationsUIThread(RelationItemCollection<RelationItem> recentRelationsProfile)
        {
            if (recentRelationsProfile != null)
                RecentRelationsViewModel.SetData(recentRelationsProfile);

            FinishedConfig = true;
        }

        /// <summary>
        /// Runs when the user settings service finishes reading. It installs the shared
        /// UserSettingsViewModel, publishes PreferencesLoaded, then rebuilds the profile lists, the
        /// shortcut tabs and the settings tab. Later calls to ResetBasketSettings and
        /// ResetCurveSettings copy from these settings.
        /// </summary>
        public void FinishLoadingUserPreferences(Preferences prefs, WebServiceResult result)
        {
            // Registered with a container-controlled lifetime, so every resolve in this container
            // returns the same view model.
            var vm = unityContainer.Resolve<UserSettingsViewModel>();
            UserSettings = vm;
            UserSettings.UserPreferences = prefs;

            EventAggregator.GetEvent<PreferencesLoaded>().Publish(UserSettings);

            UserSettings.GetProfileListFromServerFormat();
            UserSettings.GetDisplayProfileList(ServiceSetting.ConnectionString, ServiceSetting.username);

            Tabs.ShortcutManagerViewModel.CreateShowShortcutTabs(); // top re-add the show shortcut tabs.

            // Replaces any earlier settings tab with one bound to the loaded user settings.
            SettingsTabModel = new SettingsTabViewModel(ServiceSetting.Model, UserSettings);
            // after the user settings have been loaded... show the search go option
            SettingsTabModel.DisplayDefaultColumnsSearchGoOption = SelectedFunction != AddinConstants.Functions.LIMFX && SelectedFunction != AddinConstants.Functions.LIMCS;
        }

        #region EventAggregator

        /// <summary>
        /// Parse requests coming from the SearchEvent
        /// - Processing: make the Search Results tab active
        /// </summary>
        /// <param name="searchState"></param>
        private void SearchEventHandler(SearchState searchState)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action<SearchState>(this.SearchEventHandlerUI), searchState);
        }

        /// <summary>
        /// Only the PROCESSING state switches to the search results tab; other states are ignored.
        /// </summary>
        private void SearchEventHandlerUI(SearchState searchState)
        {
            if (searchState == SearchState.PROCESSING)
            {
                Tabs.SetActiveTab(SearchResults.Header);
            }
        }

        #endregion

        /// <summary>
        /// Corrects column name casing for each relation in the rebuilt query, and returns at once
        /// when the request has no relation list.
        /// </summary>
        private void UpdateColumnCurrencyBaseUnit()
        {
            List<RelInfoComplete> newRelInfoList = this.editQueryRequest.RelationList;

            if (newRelInfoList == null)
            {
                return;
            }

            foreach (var relInfo in newRelInfoList)
            {
                UpdateBaseUnitCurrencyColumn(relInfo);
            }
        }

        /// <summary>
        /// Finds the column definition whose name matches the parameter's column name, ignoring
        /// case, and copies the definition's spelling. For example, a parameter "price" with a
        /// definition "Price" becomes "Price". It stops at the first match, and a null relation,
        /// info or column list leaves everything unchanged.
        /// </summary>
        private void UpdateBaseUnitCurrencyColumn(RelInfoComplete relInfo)
        {
            if (relInfo == null)
            {
                return;
            }

            if(relInfo.RelInfo == null)
            {
                return;
            }

            if (relInfo.RelInfo.Columns != null)
            {
                foreach (relCol columnDef in relInfo.RelInfo.Columns)
                {
                    if (relInfo.RelParams != null && relInfo.RelParams.ColumnName.Equals(columnDef.cName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        relInfo.RelParams.ColumnName = columnDef.cName;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Metadata callback for the edited formula. LIMFX formulas, and LIMSR or LIMCS formulas,
        /// are posted to the current basket on the UI thread when the request has no error message;
        /// LIMQR and other kinds add nothing. The size and progress flag are restored in every
        /// case.
        /// </summary>
        public void FinishedEditQueryFromExcel(int id)
        {
            UpdateColumnCurrencyBaseUnit();

            if (editQueryRequest.IsLIMFXFormula)
            {
                if (this.editQueryRequest != null && string.IsNullOrEmpty(this.editQueryRequest.ErrorMessage))
                {
                    this.Dispatcher.BeginInvoke(new Action<DataRequest>(Basket.AddFullRelInfoFromDataQueryUI), this.editQueryRequest);
                }
            }
            else if (!editQueryRequest.IsLIMQRFormula)
            {
                if (editQueryRequest.IsLIMSRFormula || editQueryRequest.IsLIMCSFormula)
                {
                    if (this.editQueryRequest != null && string.IsNullOrEmpty(this.editQueryRequest.ErrorMessage))
                    {
                        this.Dispatcher.BeginInvoke(new Action<DataRequest>(Basket.AddFullRelInfoFromDataQueryUI), this.editQueryRequest);
                    }
                }
            }
            // return the form to normal size after edit formula
            this.Height = 600;
            this.Width = 850;

            ShowProgress = false;
        }

        /// <summary>
        /// Resolved on each access, but the container-controlled registration makes every caller
        /// share one instance.
        /// </summary>
        public BasketSettings BasketSettings { get { return unityContainer.Resolve(typeof(BasketSettings)) as BasketSettings; } }

        public CurveSurfaceSettings CurveSurfaceSettings { get { return unityContainer.Resolve(typeof(CurveSurfaceSettings)) as CurveSurfaceSettings; } }

        /// <summary>
        /// Each registration uses a container-controlled lifetime, so every resolve within this
        /// container returns one shared instance. This lets separate view models use the same event
        /// aggregator, services and settings.
        /// </summary>
        public void InitializeContainer()
        {
            // register the Basket Settings into the Unity container
            // for both "First Initialization" and the "Second Initialization" so as to share the same settings object across these
            unityContainer.RegisterType(typeof(BasketSettings), new ContainerControlledLifetimeManager());

            // register the curve surface settings in the container as well
            unityContainer.RegisterType(typeof(CurveSurfaceSettings), new ContainerControlledLifetimeManager());

            unityContainer.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<ISearchService, SearchService>(new ContainerControlledLifetimeManager());

            unityContainer.RegisterType<IViewProxy, ViewModelProxy>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<INotificationViewModel, NotificationViewModel>(new ContainerControlledLifetimeManager());

            unityContainer.RegisterType<IShortcutService, ShortcutService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IPreferencesService, MockPreferences>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IRecentRelations, RecentRelationsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IUserSettingsService, UserSettingsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<UserSettingsViewModel>(new ContainerControlledLifetimeManager());

            // inject a new Excel Data Service object into the container
            ExcelDataService excelData = new ExcelDataService(XLApp);
            // Built from XLApp, so XLApp must be assigned before this method runs.
            unityContainer.RegisterInstance<IExportService>(excelData, new ContainerControlledLifetimeManager());

            // register the current Dispatcher into the container so that we can do asynchronous callbacks to run on the UI thread 
            unityContainer.RegisterInstance(this.Dispatcher, new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Gracefully close and do the cleanup required
        /// </summary>
        public void Close()
        {
            // Only the basket for the current function is cleared; the other basket variant keeps
            // its items.
            RecentRelationsViewModel.Save(null);
            Basket.ClearBasket();
        }

        /// <summary>
        /// Creates the event source under the Application log if it does not exist, then writes one
        /// entry. Any exception, including one from creating the source, is logged instead of
        /// thrown.
        /// </summary>
        public static void WriteToEventLog(string s)
        {
            try
            {
                if (!EventLog.SourceExists("MIMUploadAddin"))
                {
                    EventLog.CreateEventSource("MIMUploadAddin", "Application");
                }

                EventLog evntLog = new EventLog();
                evntLog.Source = "MIMUploadAddin";
                evntLog.WriteEntry(s);

            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
        }
    }
}
