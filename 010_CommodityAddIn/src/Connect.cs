/*
 * Hosts an Excel-DNA add-in that wires ribbon, legacy command-bar and cell context-menu controls
 * to dialogs for worksheet functions and to timed workbook refreshes. AutoOpen runs Initialize,
 * which fills the Unity container first, then wraps the Excel application, hooks workbook and
 * sheet events and starts entitlement checks on pool threads whose results come back through
 * Helper.Dispatcher. Entitlement flags together with the formula in the selected cell decide what
 * the ribbon callbacks enable. Refresh schedules are held as Rx subscriptions in
 * RefreshIntervalOrTime.WbRefreshList, mirrored to a hidden worksheet and read back when a
 * workbook opens. AutoClose removes the menus and releases the application wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

using stdole;

using System.Windows;
using System.Windows.Interop;

using ExcelAddIn.Automation;

using ExcelAddIn.FormulaData;

using ExcelAddIn.UI;

using ExcelAddIn.DataObject;
using ExcelAddIn.RequestManagement;

//Domain Imports
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.View;
using MIMICShared.ViewModel;
using MIMICWPFLib;
using MIMICWPFLib.Infrastructure;
using MIMICWPFLib.ViewModel;

using MIMICShared.Services;
using MIMICShared.Interfaces;

using MIMICXLUIFunc;
using MIMICXLUIFunc.ViewModel;

using Unity;
using Unity.Lifetime;

using Utilities;
using Microsoft.Win32;
using CommodityAddIn.Utils;
using SelraVik.Class;
using SelraVik.Services;
using SelraVik.Services.Formula;
using SelraVik.Utils;
using SelraVik.Views;
using SelraVik.Upload.Views;
using SelraVik.ViewModels;
using EvdaNex.RTD;
using System.Web.Script.Serialization;

using ExcelAddIn.Utils;

using ExcelDna.Integration.CustomUI;

using NetOffice.ExcelApi.Enums;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using Application = NetOffice.ExcelApi.Application;
using Worksheet = NetOffice.ExcelApi.Worksheet;
using Workbooks = NetOffice.ExcelApi.Workbooks;
using Workbook = NetOffice.ExcelApi.Workbook;
using Sheets = NetOffice.ExcelApi.Sheets;
using Range = NetOffice.ExcelApi.Range;
using Dialog = NetOffice.ExcelApi.Dialog;

using ExcelAddIn;

using Path = System.IO.Path;
using File = System.IO.File;
using Help = System.Windows.Forms.Help;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

using ExcelDna.Integration;
using Cursor = System.Windows.Input.Cursor;

using System.Runtime.InteropServices.ComTypes;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;

using View = MIMICShared.View;
using NetOffice;
using Microsoft.Practices.Composite.Events;

namespace CommodityAddIn
{
	/// <summary>
	/// The add-in's entry class: ExcelRibbon supplies the ribbon XML through GetCustomUI and
	/// receives the ribbon callbacks named in that XML, IExcelAddIn supplies AutoOpen and
	/// AutoClose, and the Guid attribute fixes the COM class identity under which the ribbon object
	/// is exposed.
	/// </summary>
	[Guid("4C5B9D41-702D-451c-A9F1-0EE48DF0DC27")]
	public class Connect : ExcelRibbon, IExcelAddIn, IAddInUI
	{
	    /// <summary>
	    /// Passed for every optional argument of Dialog.Show in ShowFunctionWizard, so Excel treats
	    /// those arguments as omitted.
	    /// </summary>
	    public readonly object Missing = Type.Missing;
	    /// <summary>
	    /// Stopped both in OnBeginShutdown and in AutoClose, whichever of the two shutdown paths
	    /// runs.
	    /// </summary>
	    public readonly ShowResultFrm showResult = new ShowResultFrm();

		#region Controls

		/// <summary>
		/// Buttons under the legacy main-menu popup. AddToMimicMenu creates them on the Excel 2003
		/// path and only when no button tagged "Series Function" is already in the popup, so
		/// otherwise they stay null; the Enable*ButtonsMenus helpers test for null before use.
		/// </summary>
		private CommandBarButton _menuBtnSR;

		private CommandBarButton _menuBtnCS;

		private CommandBarButton _menuBtnLIMFX;

		private CommandBarButton _menuBtnLIMQR;

		private CommandBarButton _menuBtnRefresh;

		private CommandBarButton _menuBtnRefreshAll;

		private CommandBarButton _menuBtnRefreshOptions;

		private CommandBarButton _menuBtnTemplate;

		private CommandBarButton _menuBtnHelp;

		private CommandBarButton _menuBtnEmail;
		private CommandBarButton _menuBtnConnection;

		private CommandBarButton _menuBtnMarketPlaceDataSeries;
		private CommandBarButton _menuBtnMarketPlaceCurve;
		private CommandBarButton _menuBtnMarketPlaceUpload; 

		/// <summary>
		/// The top-level popup on the active menu bar, either found by its tag or added by
		/// AddToMimicMenu; the legacy menu buttons are added under it.
		/// </summary>
		private CommandBarPopup mimicpopup;

		/// <summary>
		/// A sub-popup, not a button; it holds the Remove Path button and is switched on by
		/// EnableElementButtonsMenus and SetEnableForAllButtonsMenus.
		/// </summary>
		private CommandBarPopup _menuBtnElement;

		#endregion
		
		#region Context Menu Controls
		/// <summary>
		/// Buttons added to Excel's "cell" context menu by AddToMimicMenu for every Excel version.
		/// They are created together in one loop, which is why several helpers test one of them for
		/// null and then use the rest directly.
		/// </summary>
		private CommandBarButton _ctxMenuSeriesButton;

        private CommandBarButton _ctxMenuCurveSurfaceButton;

        private CommandBarButton _ctxMenuFormulaButton;

        private CommandBarButton _ctxMenuQueryButton;

        private CommandBarButton _ctxMenuRefreshButton;

        private CommandBarButton _ctxMenuRefreshSheetButton;

        private CommandBarButton _ctxMenuRefreshAllButton;

	    /// <summary>
	    /// Shared NetOffice wrapper of the host application, created in Initialize and disposed and
	    /// nulled in AutoClose. Most handlers check it for null, IsDisposed or IsCurrentlyDisposing
	    /// before touching Excel, because timer and login callbacks can arrive during or after
	    /// shutdown.
	    /// </summary>
	    private static NetOffice.ExcelApi.Application ExcelApp { get; set; }

	    private CommandBarButton _ctxMenuMarketPlaceDataSeries;
	    private CommandBarButton _ctxMenuMarketPlaceCurve;

        /// <summary>
        /// Child of the Element sub-popup on the legacy menu; its click strips workbook path
        /// prefixes from function calls in every sheet.
        /// </summary>
        private CommandBarButton _menuBtnRemovePath;
        
        #endregion


	    /// <summary>
	    /// Static so the view model and window survive between ShowLaunchUi calls; the view model
	    /// is reused on later launches and both are dropped when the NeedRefetchTreeView setting
	    /// changes.
	    /// </summary>
	    private static MainWindowViewModel _mainWinViewModel;
	    private static MainWindow _mainwindow;

	    #region MimicUi

	    // command
	    private MainViewModel XLFunctionModel;

	    // ui
	    private XLFuncWindow xlfuncWindow;

	    #endregion

	    #region Lds Parameter Ui

	    /// <summary>
	    /// Kept after MarketPlaceFormClick creates it so KillMarketplaceTimeSeries can close it if
	    /// it is still open when the click handler finishes.
	    /// </summary>
	    private MarketplaceTimeSeries timeSeriesForm;

	    #endregion

	    /// <summary>
	    /// Background thread started by CallDirectLogin; AbortLoginThread aborts a live one before
	    /// a new login begins.
	    /// </summary>
	    private Thread LoginThread;

        /// <summary>
        /// Set once MarketPlaceWPFDialogWarmUp has constructed its dialogs, making later calls
        /// return at once.
        /// </summary>
        private static bool IsWarmuped = false;
		/// <summary>
		/// Serializes the cookie-map fetch in RetrieveEntForExcelAPI between the startup pool
		/// thread and synchronous callers on the UI thread.
		/// </summary>
		private static readonly object Loginlocker = new object();

		/// <summary>
		/// Win32 call used by ShowLaunchUi to disable Excel's main window while the modal
		/// MainWindow is open and to re-enable it afterwards.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "EnableWindow")]
		private static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

		#region Controller
		/// <summary>
		/// Resolved from the container on each access; InitializeCommonTypes registers
		/// ServerSettingViewModel.Instance as an instance, so each read yields that registered
		/// object rather than a new one.
		/// </summary>
		private ServerSettingViewModel Settings
		{
			get { return UnityUtils.UnityContainer.Resolve<ServerSettingViewModel>(); }
		}

		/// <summary>
		/// Created in InitializeCommonTypes and registered in the container; RefreshSettingsFrm
		/// receives it, and OnScheduleRefresh and OnSubscribeXlEvent are subscribed on it.
		/// </summary>
		public static IEventAggregator EventAggregator { get; private set; }

	    #endregion

		/// <summary>
		/// Shared entitlement feature set registered in the container; AsyncEntitlementCallback
		/// copies freshly fetched Features into this same object, and UpdateEntitlement derives the
		/// per-group flags from it.
		/// </summary>
		private static FeaturesEntWithoutUserName _features;

		#region Default Initialize and Closing

		/// <summary>
		/// Empty; all setup waits for AutoOpen, after Excel-DNA has loaded the add-in and the
		/// application object is available.
		/// </summary>
		public Connect()
		{
		}

		/// <summary>
		/// Backing field for IsDirectEntitled, whose setter queues a ribbon invalidation on change.
		/// </summary>
		bool _isDirectEntitled;

        /// <summary>
        /// Builds a new wrapper from the current ExcelApp.Hwnd on every read; it supplies the owner
        /// handle for modal windows and the window passed to EnableWindow.
        /// </summary>
        private MIMICShared.WindowHandleWrapper wndHandle
		{
			get
			{
				return new MIMICShared.WindowHandleWrapper(ExcelApp.Hwnd);
			}
		}

	    /// <summary>
	    /// SetSelectedRange and SetCurrentRange skip disposing SelectedRange when it is this same
	    /// object, and SetFormula writes into it.
	    /// </summary>
	    private Range _lastSelectedRange;
		/// <summary>
		/// Filled by RemoveToolbar from the command-bar collection by name and then deleted there.
		/// </summary>
		private CommandBar _toolbar;

		// excel 2003 buttons
		private CommandBarButton _toolbarBtnSr;

		/// <summary>
		/// Excel 2003 toolbar buttons. SetEnableForAllButtonsMenus touches them only when XLVersion
		/// is XL2003_32bit and _toolbarBtnCs is set; the Enable* helpers null-check each one
		/// individually.
		/// </summary>
		private CommandBarButton _toolbarBtnCs;

		private CommandBarButton _toolbarBtnLimfx;

		private CommandBarButton _toolbarBtnLimqr;

        private CommandBarButton _toolbarBtnUpload;
        
		private CommandBarButton _toolbarBtnQuote;
        
		private CommandBarButton _toolbarBtnMarketPlaceDataSeries;
		private CommandBarButton _toolbarBtnMarketPlaceCurve;

		private CommandBarButton _toolbarBtnMarketPlaceUpload; 

	    /// <summary>
	    /// The single modeless upload window; MarketPlaceUploaderClick reuses it while open and its
	    /// Closed handler sets this back to null.
	    /// </summary>
	    private MarketPlaceUpload _uploadform;

		/// <summary>
		/// Excel's command-bar collection, kept from startup so RemoveMenuContextMenu and
		/// RemoveToolbar can find the bars again at AutoClose.
		/// </summary>
		private CommandBars _contextMenuBars;

		/// <summary>
		/// The "cell" context bar found in AddToMimicMenu; it is disposed with the collection in
		/// RemoveMenuContextMenu.
		/// </summary>
		private CommandBar _contextMenu;

        /// <summary>
        /// Opens the current user's Excel Resiliency\StartupItems key for the running Excel version
        /// and deletes the first value whose binary data, read as UTF-16 text, contains the
        /// add-in's name in any casing. Any failure, including a value that is not a byte array and
        /// makes the cast throw, ends the scan and is logged without stopping startup.
        /// </summary>
        private void RemoveResilencyStartupItems()
        {
            try
            {
                var excelVersion = Helper.ExcelVersion;
                Helper.LogInfo("version" + excelVersion);
                // Without a version string the registry path cannot be built, so nothing is
                // touched.
                if (string.IsNullOrEmpty(excelVersion)) return;
                var clientKeyName = @"Software\Microsoft\Office\" + excelVersion + @"\Excel\Resiliency\StartupItems";
                // Opened writable because DeleteValue below needs write access; a missing key
                // returns null and ends the method.
                var clientKey = Registry.CurrentUser.OpenSubKey(clientKeyName, true);
                if (clientKey == null) return;

                foreach (var v in clientKey.GetValueNames())
                {
                    object vValue = clientKey.GetValue(v);
                    // Encoding.Unicode is UTF-16 little-endian, so the stored bytes are read as
                    // two-byte characters before the name search.
                    var vStr = Encoding.Unicode.GetString((byte[])vValue);

                    if (string.IsNullOrEmpty(vStr))
                    {
                        continue;
                    }

                    // IndexOf must be greater than zero, so the name has to occur after the first
                    // character of the decoded text for the value to be deleted.
                    if (vStr.IndexOf("WelneDex".ToLower(), StringComparison.CurrentCultureIgnoreCase) > 0)
                    {
                        Helper.LogInfo(@"RemoveResilencyStartupItems: " + v);
                        clientKey.DeleteValue(v);
                        // Stops after one deletion, so at most one value is removed per startup.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

		/// <summary>
		/// Registers the shared services and view models that later code resolves from the Unity
		/// container, creates the event aggregator, and fixes Helper.Dispatcher. Initialize runs it
		/// before anything else that uses the container.
		/// </summary>
		private void InitializeCommonTypes()
		{
			var container = UnityUtils.UnityContainer;
			// With no container nothing is registered and EventAggregator stays null.
			if (container == null) return;

			// ContainerControlledLifetimeManager below makes the container hand out one instance
			// per type for its lifetime, matching the explicit instances registered here.
			container.RegisterInstance(typeof(ServerSettingViewModel), ServerSettingViewModel.Instance);
			container.RegisterType<ServiceSetting>(new ContainerControlledLifetimeManager());
			container.RegisterType<IRelInfoService, RelInfoService>(new ContainerControlledLifetimeManager());

			// Created before any Subscribe call; SubscribeExcelEvent lets other code switch
			// NetOffice event delivery on or off through OnSubscribeXlEvent.
			EventAggregator = new Microsoft.Practices.Composite.Events.EventAggregator();
			EventAggregator.GetEvent<SubscribeExcelEvent>().Subscribe(OnSubscribeXlEvent);
			container.RegisterInstance(typeof(IEventAggregator), EventAggregator);

			var columnDataViewModel = new ColumnDataViewModel(container);
			container.RegisterInstance(typeof(ColumnDataViewModel), columnDataViewModel);

			_features = new FeaturesEntWithoutUserName();
			container.RegisterInstance(typeof(FeaturesEntWithoutUserName), _features);

			var connectionTester = new ConnectionTester();
			container.RegisterInstance<IConnectionTester>(connectionTester);
			container.RegisterType<IConnectionTester, ConnectionTester>();

			// The formula request generator returned here feeds the URL component generator, which
			// in turn feeds the URL generator, so the three registrations form one chain built
			// from the same objects.
			var formulaRequestGenerator = FormulaManager.RegisterFormulaType(container);
			var urlComponentGenerator = new TimeSeriesUrlComponentGenerator(formulaRequestGenerator);
			container.RegisterInstance<ITimeSeriesUrlComponentGenerator>(urlComponentGenerator);
			container.RegisterType<ITimeSeriesUrlComponentGenerator, TimeSeriesUrlComponentGenerator>();

			var urlGenerator = new TimeSeriesUrlGenerator(urlComponentGenerator);
			container.RegisterInstance<ITimeSeriesUrlGenerator>(urlGenerator);
			container.RegisterType<ITimeSeriesUrlGenerator, TimeSeriesUrlGenerator>();

			// Uses the WPF application's dispatcher when a WPF Application object exists,
			// otherwise the dispatcher of the thread running this method. Helper.Dispatcher is the
			// target for every Invoke and BeginInvoke in this class that moves work off pool and
			// timer threads.
			var dispatcher = System.Windows.Application.Current != null
				? System.Windows.Application.Current.Dispatcher
				: Dispatcher.CurrentDispatcher;
			Helper.Dispatcher = dispatcher;
			container.RegisterInstance(dispatcher);

			// Refresh schedules arrive through this event; OnScheduleRefresh starts or replaces
			// the workbook's timers.
			EventAggregator.GetEvent<ScheduleRefresh>().Subscribe(OnScheduleRefresh);
		}

		/// <summary>
		/// Startup sequence. The container must exist before InitializeCommonTypes, ExcelApp must
		/// be wrapped before menus, XLVersion or events are used, and the entitlement checks start
		/// on pool threads near the end. Any exception stops the remaining steps and is only
		/// logged, leaving the add-in loaded with whatever was set up so far.
		/// </summary>
		private void Initialize()
		{
			try
			{
				// Creates UnityUtils.UnityContainer, which InitializeCommonTypes reads and returns
				// from early when it is null.
				UnityUtils.Initialize();
				
				// should be firstly
				InitializeCommonTypes();

				Helper.LogSystemInfo();
                Helper.LogInfo("Connecting...");
			    Factory.Initialize();
                // The bitwise OR adds TLS 1.2 to the protocols already enabled instead of
                // replacing them.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                // When an existing application instance is found, NeedLogin is set to the inverse
                // of HasToken, so a login is asked for only when no token is held.
                var excelApplication = ExcelApiExtensions.GetActiveInstance();

				if(excelApplication != null)
				{
					ClientAttribution.NeedLogin = !ClientAttribution.HasToken;
					Helper.LogInfo("Open another excel instance.");
				}

			    // Wraps the Excel-DNA application object with NetOffice; from here on every Excel
			    // call in this class goes through ExcelApp.
			    ExcelApp = new NetOffice.ExcelApi.Application(null, ExcelDnaUtil.Application);
				Helper.ThisAddInUi = this;

				Helper.ExcelApp = ExcelApp;
			    // Fills Helper.ExcelVersion, which is copied to RTDHelper just below and later
			    // read by RemoveResilencyStartupItems.
			    Helper.GetExcelVersion();
				RTDHelper.XLVersion = Helper.ExcelVersion;
				Helper.LogInfo("Xll Version:" + AddinConstants.VERSION);
				Helper.LogInfo("Xll Major Version:" + AddinConstants.VERSION_MAJOR);
                SelraVik.Services.ExcelServiceBase.ExcelApp = ExcelApp;

				// Turns on Windows Forms visual styles only when the OS reports theme support;
				// DoEvents then pumps pending messages.
				if (System.Windows.Forms.OSFeature.Feature.IsPresent(System.Windows.Forms.OSFeature.Themes))
				{
					System.Windows.Forms.Application.EnableVisualStyles();
					System.Windows.Forms.Application.DoEvents();
				}

                RemoveResilencyStartupItems();
                
                // Needs ExcelApp and XLVersion, so it must follow the wrapping above; on non-2003
                // versions it also attaches the context-menu click handlers.
                AddToMimicMenu();
				
				// Stops HttpWebRequest from sending an Expect: 100-continue header and waiting for
				// the server's interim reply before a request body.
				ServicePointManager.Expect100Continue = false;
			
				LastSelectedTabIndex = 0;
				LastShortcutSelectedTabIndex = 0;

				// Workbook activation, selection, sheet activation and calculation all end in
				// re-evaluating which controls are enabled for the current selection.
				ExcelApp.WorkbookActivateEvent += WorkbookActivateEvent;

				ExcelApp.SheetSelectionChangeEvent += ApplicationSheetSelectionChange;
				ExcelApp.SheetActivateEvent += SheetActivatedEvent;
				ExcelApp.SheetCalculateEvent += ApplicationSheetCalculate;

				// Settings changes to the entitlement or tree-view flags trigger re-fetching in
				// SettingsPropertyChanged.
				Settings.PropertyChanged += SettingsPropertyChanged;

				// Does nothing until VelteroRibbonLoaded has stored the ribbon, because
				// InvalidRibbonButtons returns while _ribbonUi is null.
				InvalidRibbonButtons();

				Utilities.GlobalSettingsUtils.LoadGlobalSettings();
				
				ExcelAddIn.Utils.VelteroConfig.GetInstance();
				Helper.LogInfo("Retrieving Entitlement...");
				
				// Three entitlement checks start here: the API login check and the connection test
				// return asynchronously, and the data-platform check runs on a pool thread whose
				// callback stores IsMPEntitled and then blocks on Helper.Dispatcher.Invoke until
				// the ribbon invalidation has run on the UI thread.
				RetrieveExcelApi();
				RetrieveEntForMs();
				var ldsOp = new AsyncGetRtdEnt(RetrieveEntForLds);
				ldsOp.BeginInvoke(ar =>
				{
					IsMPEntitled = ldsOp.EndInvoke(ar);
					Helper.Dispatcher.Invoke(new InvalidateRtdRibbonDelegate(InvalidateLdsRibbonMenuToolbar));
				}, null);
				
				// Unless the ForwardMimDataPoint global setting is on, the two worksheet functions
				// are removed from Excel's registration.
				if (!Utilities.GlobalSettingsUtils.GlobalSettings.ForwardMimDataPoint)
				{
					UnregisterFunction("GetMIMDataPoint");
					UnregisterFunction("GetMIMConvPoint");
				}

				RTDHelper.MoveLDSHostURLFromInstall2AppData();
                
                Helper.MoveUploaderHostUrlFromInstall2AppData();

                // Exceptions escaping the startup dispatcher are logged and marked handled;
                // exceptions on other threads reach WorkerThreadHandler, which can only log them.
                Dispatcher.CurrentDispatcher.UnhandledException += CurrentDispatcher_UnhandledException;
                AppDomain.CurrentDomain.UnhandledException += WorkerThreadHandler;

                // UpdateFrequency is in seconds and ThrottleInterval in milliseconds; for example
                // a frequency of 2 becomes 2000.
                ExcelApp.RTD.ThrottleInterval = RTDHelper.UpdateFrequency * 1000;

				// Alters the http and https Uri parsers through reflection before the add-in's web
				// requests build their URLs.
				WorkAround4IncorrectlyStripTrailingDot();

				GetList4AutoSearch();
				// Suppresses Excel's prompts and alert dialogs for the rest of the session, not
				// just during startup.
				ExcelApp.DisplayAlerts = false;

				// Hooked last, so a failure earlier in startup leaves workbook open, close and
				// save unhandled.
				ExcelApp.WorkbookOpenEvent += XlAppWorkbookOpenEvent;
				ExcelApp.WorkbookBeforeCloseEvent += XLApp_WorkbookBeforeCloseEvent;
				ExcelApp.WorkbookBeforeSaveEvent += XLApp_WorkbookBeforeSaveEvent;
			    DevExpress.Xpf.Core.ApplicationThemeHelper.ApplicationThemeName = "LightGray";
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
		}

		/// <summary>
		/// Sends a GET to a fixed address with the stored API credentials and a 1,800,000 ms
		/// (30-minute) timeout, then reads the whole response body into a local; any failure is
		/// logged.
		/// </summary>
		private void TestGettingFeedKeys()
		{
			try
			{
	            string url = "https://markets.marketdata.example/cdb/p/pub/symbol/mp/mim_map?p=JOLTS.HIRES.RATE";
	            var userName = UserCredentials.ExcelAPI_User;
	            var pwd = UserCredentials.ExcelAPI_Pwd;
	            var hwr = Helper.GetHttpWebRequestForMP(url, userName, pwd, "application/json", false, "GET");
				
	            hwr.Method = "GET";
	            hwr.Timeout = 1800000;
	            var response = hwr.GetResponse();
	            var stream = response.GetResponseStream();

	            if (stream != null)
	            {
	                var sr = new StreamReader(stream);
	                var content = sr.ReadToEnd();
	            }
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
		}

        /// <summary>
        /// Same request pattern with a CSV accept type; when
        /// MarketplaceTimeSeriesViewModel.RequestCancelled is set, it returns before the request is
        /// sent.
        /// </summary>
        private void TestGetTsData()
        {
			try
			{
	            string url = "https://mp.marketdata.example/lds/feeds/FRED_JOLTS/ts?SeriesID=JTSHIR&fromDateTime=2014-08-02&toDateTime=2015-08-09&cols=Value&desc=true";

	            var userName = UserCredentials.ExcelAPI_User;
	            var pwd = UserCredentials.ExcelAPI_Pwd;
	            var hwr = Helper.GetHttpWebRequestForMP(url, userName, pwd, "text/csv", false, "GET");
	            
	            hwr.Timeout = 1800000;

	            if (MarketplaceTimeSeriesViewModel.RequestCancelled) return;
	            var response = hwr.GetResponse();

	            var stream = response.GetResponseStream();

	            if (stream != null)
	            {
	                var sr = new StreamReader(stream);
	                var content = sr.ReadToEnd();
	            }
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
        }

        private void TestGetChangesData()
        {
			try
			{
	            string url = "https://staging.marketdata.example/lds/feeds/FRED_JOLTS/ts/changes?SeriesID=JTSHIR&fromDateTime=2014-08-02&toDateTime=2015-08-09&cols=Value&desc=true";

	            var userName = UserCredentials.ExcelAPI_User;
	            var pwd = UserCredentials.ExcelAPI_Pwd;
	            var hwr = Helper.GetHttpWebRequestForMP(url, userName, pwd, "text/csv", false, "GET");

	            hwr.Timeout = 1800000;

	            if (MarketplaceTimeSeriesViewModel.RequestCancelled) return;
	            var response = hwr.GetResponse();

	            var stream = response.GetResponseStream();

	            if (stream != null)
	            {
	                var sr = new StreamReader(stream);
	                var content = sr.ReadToEnd();
	            }
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
        }

        /// <summary>
        /// Creates the request as a GET, switches it to POST, then writes a short literal body
        /// encoded as ISO-8859-1; ContentLength is taken from the encoded byte count before the
        /// request stream is opened.
        /// </summary>
        private void TestGetMetaData()
        {
			try
			{
	            string url = "https://staging.marketdata.example/lds/feeds/FRED_JOLTS/md?lookup=true";
	            var userName = UserCredentials.ExcelAPI_User;
	            var pwd = UserCredentials.ExcelAPI_Pwd;
	            var data = "[{SeriesID:JTSHIR}]";
	            var hwr = Helper.GetHttpWebRequestForMP(url, userName, pwd, string.Empty, false, "GET");

	            hwr.Method = "POST";
	            hwr.Timeout = 1800000;

	            Encoding encode = Encoding.GetEncoding("ISO-8859-1");
	            byte[] postBytes = encode.GetBytes(data);
	            hwr.ContentLength = postBytes.Length;

	            Stream myStream;
	            myStream = hwr.GetRequestStream();
	            myStream.Write(postBytes, 0, postBytes.Length);
	            myStream.Flush();
	            myStream.Close();

	            var response = hwr.GetResponse();
	            var stream = response.GetResponseStream();
	            if (stream != null)
	            {
	                var sr = new StreamReader(stream);
	                var content = sr.ReadToEnd();
	            }
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
       }

		#region Workbook Events

		/// <summary>
		/// On close, stops both timers scheduled for this workbook and removes its entry, so no
		/// scheduled refresh fires for a workbook that is gone. A workbook without an entry leaves
		/// refreshOptions null and nothing is disposed.
		/// </summary>
		private void XLApp_WorkbookBeforeCloseEvent(Workbook wb, ref bool cancel)
		{
			try
			{
				if (wb == null) return;
				var wbName = wb.GetName();
				RefreshIntervalOrTime refreshOptions;
				RefreshIntervalOrTime.WbRefreshList.TryGetValue(wbName, out refreshOptions);
				if (refreshOptions != null)
					refreshOptions.Observable4CertainTime?.Dispose();
				if (refreshOptions != null)
					refreshOptions.Observable4Interval?.Dispose();
				RefreshIntervalOrTime.WbRefreshList.Remove(wbName);
				// Releases this handler's NetOffice wrapper of the workbook.
				wb.Dispose();
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
		}

		/// <summary>
		/// Saves the workbook's stored range information, keyed by workbook name, before Excel
		/// writes the file.
		/// </summary>
		private void XLApp_WorkbookBeforeSaveEvent(Workbook wb, bool saveAsUi, ref bool cancel)
		{
			try
			{
				if (wb == null) return;

				var wbName = wb.GetName();
			

                SaveRangeInfo.saveRangeInfoOnSaveWorkbook(wbName);

				wb.Dispose();
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
		}

	    /// <summary>
	    /// Applies a refresh schedule published on the event aggregator to the workbook named by
	    /// Helper.CurrentWbName. The first schedule for a workbook starts both timers; later ones
	    /// reuse a running subscription when its settings are unchanged and dispose and rebuild it
	    /// otherwise. The finally block writes the received options to the hidden options sheet,
	    /// even when scheduling failed.
	    /// </summary>
	    private void OnScheduleRefresh(RefreshIntervalOrTime refreshOpt)
	    {
			// Usage is posted when IsCeEntitled, that is when either the SR or the MP flag is set.
			if (IsCeEntitled)
			{
				UsageTrackingUtils.PostMPRefresh(AddinConstants.SCHEDULE);
			}
			// If no open workbook matches Helper.CurrentWbName the method returns before the try,
			// so the options are not written to the hidden sheet.
			var wbs = ExcelApp.GetWorkbooks();
			var wb = Helper.GetWorkBookByName(Helper.CurrentWbName, wbs);
			if (wb == null) return;

			try
			{
				RefreshIntervalOrTime tempOption;
				RefreshIntervalOrTime.WbRefreshList.TryGetValue(Helper.CurrentWbName, out tempOption);
				// No entry yet: store the new options and let
				// RefreshOneWorkbookAtCertainIntervalAtCertainTime start both timers.
				if (tempOption == null)
				{
					// first time
					RefreshIntervalOrTime.WbRefreshList[Helper.CurrentWbName] = refreshOpt;
					RefreshOneWorkbookAtCertainIntervalAtCertainTime(refreshOpt);
				}
				else
				{
					// The one-shot timer is rebuilt unless both old and new options enable it and
					// their times match to the minute. For example, old 09:30:10 and new 09:30:45
					// compare equal, so the running subscription is carried over to the new
					// options in the else branch.
					if ((!refreshOpt.RefreshAtCertainTime) || (!tempOption.RefreshAtCertainTime) ||
						Helper.CompareTimesIgnoreSeconds(refreshOpt.RefreshTime.DateTime, tempOption.RefreshTime.DateTime) != 0)
					{
						// Time changed
						tempOption.Observable4CertainTime?.Dispose();

						// A time earlier than the current minute starts no timer, so a past time
						// with the old subscription disposed means no one-shot refresh.
						// Observable.Timer with an absolute time fires once at that time.
						if (refreshOpt.RefreshAtCertainTime && Helper.CompareTimesIgnoreSeconds(refreshOpt.RefreshTime.DateTime, DateTime.Now) >= 0)
						{
							var timeSpanToFirST = Observable.Timer(refreshOpt.RefreshTime);
							var refreshCertainTime = timeSpanToFirST.Subscribe(
								_ =>
								{
									Helper.LogInfo("Specific Time Refresh at: " + DateTime.Now.ToLongTimeString());
									Helper.LogInfo("workbook: " + refreshOpt.WorkbookNameToRefresh);
									// The Rx timer fires on a scheduler thread, so the refresh is
									// marshaled to Helper.Dispatcher and this callback waits until
									// it completes.
									Helper.Dispatcher.Invoke(
										new RefreshAllDelegate(AdvancedRefreshOneWorkbook),
										refreshOpt.WorkbookNameToRefresh);
								},
								Helper.LogError,
								() => Helper.LogError("Time Specific Schedule Completed"));
							// Stored on the options object so a later schedule change or the
							// workbook's close can dispose it.
							refreshOpt.Observable4CertainTime = refreshCertainTime;
						}
					}
					else
						refreshOpt.Observable4CertainTime = tempOption.Observable4CertainTime;

					// The interval timer is rebuilt when either side has interval refresh off or
					// when start, end, period or unit differ, with start and end compared to the
					// minute; otherwise the running subscription moves to the new options.
					if ((!refreshOpt.RefreshAtInterval) ||
					(!tempOption.RefreshAtInterval) ||
					(Helper.CompareTimesIgnoreSeconds(refreshOpt.StartTime.DateTime, tempOption.StartTime.DateTime) != 0) ||
					(Helper.CompareTimesIgnoreSeconds(refreshOpt.EndTime.DateTime, tempOption.EndTime.DateTime) != 0) ||
					(refreshOpt.IntervalInt != tempOption.IntervalInt) ||
					(refreshOpt.IntervalUnit != tempOption.IntervalUnit))
					{
						// Not same settings
						tempOption.Observable4Interval?.Dispose();
						if (refreshOpt.RefreshAtInterval)
						{
							// GetCount gives the number of ticks to run; Take ends the sequence
							// after that many. For example, a count of 4 with a one-hour Interval
							// fires at AdjustedStartTime and then one, two and three hours later,
							// and then completes.
							var runCount = refreshOpt.GetCount();
							// A count of zero or less starts nothing, and because the old
							// subscription was disposed above, interval refresh stops for this
							// workbook.
							if (runCount > 0)
							{
								var timeSpanToFirST = Observable.Timer(refreshOpt.AdjustedStartTime, refreshOpt.Interval);
								var inter = Observable.Take(timeSpanToFirST, runCount);
								refreshOpt.Observable4Interval = inter.Subscribe(
									x =>
									{
										Helper.LogInfo("Interval Schedule Refresh at: " + DateTime.Now.ToLongTimeString());
										Helper.LogInfo("workbook: " + refreshOpt.WorkbookNameToRefresh);
										Helper.Dispatcher.Invoke(
											new RefreshAllDelegate(
												AdvancedRefreshOneWorkbook),
											refreshOpt.WorkbookNameToRefresh);
									},
									Helper.LogError,
									() => Helper.LogError("Interval Schedule Completed" + DateTime.Now.ToLongTimeString()));
							}
						}
					}
					else
						refreshOpt.Observable4Interval = tempOption.Observable4Interval;
					// The new options, now holding either reused or rebuilt subscriptions, replace
					// the old entry.
					RefreshIntervalOrTime.WbRefreshList[Helper.CurrentWbName] = refreshOpt;
				}
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
			finally
			{
				// WriteOptionsToHiddenSheet targets the active workbook, not the workbook looked
				// up by name above.
				WriteOptionsToHiddenSheet(refreshOpt);
				wbs.Dispose();
			}
		}

		/// <summary>
		/// Persists the refresh options in the active workbook: the first sheet with the fixed
		/// options name is reused, and if none exists a new sheet with that name is added and
		/// hidden before the options are written.
		/// </summary>
		private void WriteOptionsToHiddenSheet(RefreshIntervalOrTime refreshOpts)
		{
			var wb = ExcelApp.GetActiveWorkbook();
			var worksheets = wb.GetWorksheets();

			try
			{

				var worksheetEnum = worksheets.GetEnumerator();
				var sheet = worksheetEnum.GetNextWorksheet();
				var setWritten = WriteRefreshOptionsToExistSheet(sheet, refreshOpts, worksheetEnum);
				if (!setWritten)
				{
					// not found sheet to write
					var newSheet = worksheets.AddWorksheet();
					if (newSheet != null)
					{
						newSheet.SetName("CAAC1636_RefreshOptions");
						// xlSheetHidden, unlike xlSheetVeryHidden, still lets a user unhide the
						// sheet from Excel's interface; the readers re-hide it whenever they find
						// it visible.
						newSheet.SetVisiblity(XlSheetVisibility.xlSheetHidden);
						WriteRefreshOptionsToSheet(newSheet, refreshOpts);
					}
				}
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
			finally
			{
				worksheets.Dispose();
				wb.Dispose();
			}
		}

		/// <summary>
		/// Walks the sheets from the one passed in, using the enumerator for the next sheet, until
		/// it finds the options sheet by exact, case-sensitive name. A found sheet is re-hidden if
		/// visible and overwritten; the result tells the caller whether a sheet was found.
		/// </summary>
		private bool WriteRefreshOptionsToExistSheet(Worksheet worksheet, RefreshIntervalOrTime refreshOpts, IEnumerator<object> worksheetEnum)
		{
			bool setWritten = false;
			while (worksheet != null)
			{
				if (worksheet.GetName().Equals("CAAC1636_RefreshOptions"))
				{
					setWritten = true;
					if (worksheet.GetVisiblity() == XlSheetVisibility.xlSheetVisible)
					{
						worksheet.SetVisiblity(XlSheetVisibility.xlSheetHidden);
					}
					WriteRefreshOptionsToSheet(worksheet, refreshOpts);
					break;
				}
				worksheet = worksheetEnum.GetNextWorksheet();
			}

			return setWritten;
		}

		/// <summary>
		/// Writes the options in a fixed layout that ReadRefreshOptionFromSheet reads back: A1 open
		/// flag, A2 time flag, B2 refresh time, A3 interval flag, B3 start, C3 end, D3 period
		/// count, E3 period unit. Flags are written as "Y" or "N".
		/// </summary>
		private void WriteRefreshOptionsToSheet(Worksheet sheet, RefreshIntervalOrTime refreshOpts)
		{
			Range r = new Range();
			try
			{
				// Staging array, indexed [row-1, column-1] of the target cells; a slot left null
				// because its time is invalid writes a null value into that cell.
				var cells = new object[3, 5];
				cells[0, 0] = refreshOpts.RefreshWhenOpen ? "Y" : "N";
				cells[1, 0] = refreshOpts.RefreshAtCertainTime ? "Y" : "N";
				// Times are written as text in the yyyy-MM-ddTHH:mm:ss pattern, which the
				// invariant-culture parse in tryParseStringToDateTime reads first.
				if (!Helper.InvalidDateTime(refreshOpts.RefreshTime.DateTime))
					cells[1, 1] = refreshOpts.RefreshTime.ToString(@"yyyy-MM-ddTHH:mm:ss");
				cells[2, 0] = refreshOpts.RefreshAtInterval ? "Y" : "N";
				if (!Helper.InvalidDateTime(refreshOpts.StartTime.DateTime))
					cells[2, 1] = refreshOpts.StartTime.ToString(@"yyyy-MM-ddTHH:mm:ss");
				if (!Helper.InvalidDateTime(refreshOpts.EndTime.DateTime))
					cells[2, 2] = refreshOpts.EndTime.ToString(@"yyyy-MM-ddTHH:mm:ss");
				cells[2, 3] = refreshOpts.IntervalInt;
				cells[2, 4] = refreshOpts.IntervalUnit;
				// GetCell takes one-based row and column, so GetCell(1, 1) is A1 and GetCell(3, 5)
				// is E3.
				r = sheet.GetCell(1, 1);
				r.SetValue2(cells[0, 0]);
				r = sheet.GetCell(2, 1);
				r.SetValue2(cells[1, 0]);
				r = sheet.GetCell(2, 2);
				r.SetValue2(cells[1, 1]);
				r = sheet.GetCell(3, 1);
				r.SetValue2(cells[2, 0]);
				r = sheet.GetCell(3, 2);
				r.SetValue2(cells[2, 1]);
				r = sheet.GetCell(3, 4);
				r.SetValue2(cells[2, 3]);
				r = sheet.GetCell(3, 5);
				r.SetValue2(cells[2, 4]);
				r = sheet.GetCell(3, 3);
				r.SetValue2(cells[2, 2]);
			}
			catch (Exception err)
			{
				Helper.LogError("WriteRefreshOptionsToSheet error: " + err);
			}
			finally
			{
				r.Dispose();
			}
		}
		/// <summary>
		/// Refresh one workbook at certain time and interval
		/// </summary>
		private void RefreshOneWorkbookAtCertainIntervalAtCertainTime(RefreshIntervalOrTime refreshSetting)
		{
			// Starts the interval and one-shot timers for one workbook from its settings. An entry
			// already in WbRefreshList for that name is used in place of the settings passed in,
			// but the start time, interval, count and refresh time are read from the passed
			// settings.
			if (string.IsNullOrEmpty(refreshSetting?.WorkbookNameToRefresh))
				return;
			var wbName = refreshSetting.WorkbookNameToRefresh;
			// A workbook without an entry gets the passed settings as its entry, so oneRefreshItem
			// below is that same object.
			if (!RefreshIntervalOrTime.WbRefreshList.ContainsKey(wbName))
				RefreshIntervalOrTime.WbRefreshList[wbName] = refreshSetting;
			var oneRefreshItem = RefreshIntervalOrTime.WbRefreshList[wbName];

			if (oneRefreshItem == null) return;
			// Any running interval subscription is stopped before a new one is created, so calling
			// this twice does not leave two timers firing.
			oneRefreshItem.Observable4Interval?.Dispose();
			if (oneRefreshItem.RefreshAtInterval)
			{
				// Ticks begin at AdjustedStartTime, repeat every Interval and stop after GetCount
				// ticks; a count of zero or less leaves interval refresh stopped.
				var firstRunCount = refreshSetting.GetCount();
				if (firstRunCount > 0)
				{
					var timeSpanToFirST = Observable.Timer(refreshSetting.AdjustedStartTime, refreshSetting.Interval);
					var inter = Observable.Take(timeSpanToFirST, firstRunCount);
					oneRefreshItem.Observable4Interval = inter.Subscribe(x =>
					{
						Helper.LogError("Run at interval: " + DateTime.Now.ToLongTimeString());
						Helper.LogError("workbook: " + wbName);
						Helper.Dispatcher.Invoke(new RefreshAllDelegate(AdvancedRefreshOneWorkbook),
							oneRefreshItem.WorkbookNameToRefresh);
					},
					Helper.LogError, () => Helper.LogError("Interval Schedule Complted" + DateTime.Now.ToLongTimeString()));
				}
			}

			// The one-shot timer is replaced the same way; a refresh time earlier than the current
			// minute leaves it stopped.
			oneRefreshItem.Observable4CertainTime?.Dispose();
			// CompareTimesIgnoreSeconds returning zero or more means the time is this minute or
			// later.
			if (oneRefreshItem.RefreshAtCertainTime &&
				(Helper.CompareTimesIgnoreSeconds(refreshSetting.RefreshTime.DateTime, DateTime.Now) >= 0))
			{
				var timeSpanToFirST = Observable.Timer(refreshSetting.RefreshTime);
				var refreshCertainTime = timeSpanToFirST.Subscribe(
					_ =>
					{
						Helper.LogInfo("Run at certain time: " + DateTime.Now.ToLongTimeString());
						Helper.LogInfo("workbook: " + wbName);
						Helper.Dispatcher.Invoke(new RefreshAllDelegate(AdvancedRefreshOneWorkbook), oneRefreshItem.WorkbookNameToRefresh);
					},
					Helper.LogError,
					() => Helper.LogError("Time Specific Schedule Completed"));
				oneRefreshItem.Observable4CertainTime = refreshCertainTime;
			}
			// Writes the entry back under the same key with its new subscriptions attached.
			RefreshIntervalOrTime.WbRefreshList[wbName] = oneRefreshItem;
		}

		/// <summary>
		/// Restores a workbook's state when it opens: records it as the current workbook, loads its
		/// saved range information, reads and schedules its refresh options from the hidden sheet,
		/// and finally runs the direct refresh unless the options already refreshed it on open.
		/// </summary>
		private void XlAppWorkbookOpenEvent(Workbook wb)
		{
			if (wb == null) return;
			// Set first because ReadRefreshOptionFromSheet keys the options it reads by
			// Helper.CurrentWbName.
			Helper.CurrentWbName = wb.GetName();
			Helper.LogInfo("workbook name:" + wb.GetName());
			bool skipRefreshDirect = false;
			var worksheets = wb.GetWorksheets();

			try
			{
			    // Range information is keyed by workbook name, matching what
			    // XLApp_WorkbookBeforeSaveEvent saved.
			    SaveRangeInfo.loadRangeInfoOnOpenWorkbook(Helper.CurrentWbName);
				var worksheetEnum = worksheets.GetEnumerator();
				var sheet = worksheetEnum.GetNextWorksheet();
				ReadRefreshOptionFromSheet(sheet, ref skipRefreshDirect, worksheetEnum);
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
			finally
			{
				worksheets.Dispose();
				wb?.Dispose();
				// The direct refresh runs only when Excel's calculation mode is automatic and the
				// stored options did not already ask for a refresh on open.
				if (!skipRefreshDirect && ExcelApp.Calculation == XlCalculation.xlCalculationAutomatic)
					RefreshDirectOnOpen();
			}
		}

		/// <summary>
		/// Reads the layout written by WriteRefreshOptionsToSheet from the first sheet carrying the
		/// options name, stores the result in WbRefreshList, starts its timers and, when the open
		/// flag is set, refreshes the current workbook at once. Sheets after the match are not
		/// examined.
		/// </summary>
		private void ReadRefreshOptionFromSheet(Worksheet sheet, ref bool skipRefreshDirect, IEnumerator<object> worksheetEnum)
		{
			try
			{
				while (sheet != null)
				{
					if (sheet.GetName().Equals("CAAC1636_RefreshOptions"))
					{
						if (sheet.GetVisiblity() == XlSheetVisibility.xlSheetVisible)
						{
							sheet.SetVisiblity(XlSheetVisibility.xlSheetHidden);
						}
						// A fresh options object; any field whose cell is empty or fails to parse
						// keeps that object's default.
						var refreshOptions = new RefreshIntervalOrTime(Helper.CurrentWbName);
						var rangeOpen = sheet.GetCell(1, 1);
						var rangeSetTimeOption = sheet.GetCell(2, 1);
						var rangeSetTime = sheet.GetCell(2, 2);
						var rangeSetIntervalOption = sheet.GetCell(3, 1);
						var rangeSetIntervalStart = sheet.GetCell(3, 2);
						var rangeSetIntervalEnd = sheet.GetCell(3, 3);
						var rangeSetIntervalPeriod = sheet.GetCell(3, 4);
						var rangeSetIntervalUnit = sheet.GetCell(3, 5);
						var readOpen = rangeOpen.GetText();
						var readSetTimeOption = rangeSetTimeOption.GetText();
						// Time cells are read through Value2 as strings, so a cell Excel has
						// converted to a date number gives null here and that time stays unset.
						var readSetTime = rangeSetTime.GetValue2() as string;
						var readSetIntervalOption = rangeSetIntervalOption.GetText();
						var readSetIntervalStart = rangeSetIntervalStart.GetValue2() as string;
						var readSetIntervalEnd = rangeSetIntervalEnd.GetValue2() as string;
						var readSetIntervalPeriod = rangeSetIntervalPeriod.GetText();
						var readSetIntervalUnit = rangeSetIntervalUnit.GetText();

						// Flags accept "Y" or "true" in any casing; any other text, or an empty
						// cell, leaves the flag false.
						if (readOpen != null)
						{
							if ((readOpen.Equals("true", StringComparison.CurrentCultureIgnoreCase)) ||
								(readOpen.Equals("Y", StringComparison.CurrentCultureIgnoreCase)))
							{
								refreshOptions.RefreshWhenOpen = true;
							}
						}

						if (readSetTimeOption != null)
						{
							if ((readSetTimeOption.Equals("true", StringComparison.CurrentCultureIgnoreCase)) ||
								(readSetTimeOption.Equals("Y", StringComparison.CurrentCultureIgnoreCase)))
							{
								refreshOptions.RefreshAtCertainTime = true;
							}
						}

						DateTime time;
						if (tryParseStringToDateTime(readSetTime, out time))
						{
							refreshOptions.RefreshTime = time;
						}

						if (readSetIntervalOption != null)
						{
							if ((readSetIntervalOption.Equals("true", StringComparison.CurrentCultureIgnoreCase)) ||
								(readSetIntervalOption.Equals("Y", StringComparison.CurrentCultureIgnoreCase)))
							{
								refreshOptions.RefreshAtInterval = true;
							}
						}

						DateTime startTime;
						if (tryParseStringToDateTime(readSetIntervalStart, out startTime))
						{
							refreshOptions.StartTime = startTime;
						}

						DateTime endTime;
						if (tryParseStringToDateTime(readSetIntervalEnd, out endTime))
						{
							refreshOptions.EndTime = endTime;
						}

						int intervalInt;
						// NumberStyles.None accepts digits only, so "15" parses but " 15" or "-15"
						// fails, and then the unit is not read either.
						if (Int32.TryParse(readSetIntervalPeriod, NumberStyles.None, AddinConstants.CURRENT_CULTURE_FORMATPROVIDER, out intervalInt))
						{
							refreshOptions.IntervalInt = intervalInt;
							refreshOptions.IntervalUnit = readSetIntervalUnit;
						}

						// Stored before scheduling so
						// RefreshOneWorkbookAtCertainIntervalAtCertainTime finds this object as
						// the workbook's entry and attaches the timers to it.
						RefreshIntervalOrTime.WbRefreshList[Helper.CurrentWbName] = refreshOptions;
						RefreshOneWorkbookAtCertainIntervalAtCertainTime(refreshOptions);

						// An empty name makes AdvancedRefreshOneWorkbook refresh the current
						// workbook; skipRefreshDirect tells the caller not to run its own direct
						// refresh as well.
						if (refreshOptions.RefreshWhenOpen)
						{
							skipRefreshDirect = true;
							AdvancedRefreshOneWorkbook(String.Empty);
						}

						break;
					}
					sheet = worksheetEnum.GetNextWorksheet();
				}
			}
			catch (Exception err)
			{
				Helper.LogError("ReadRefreshOptionFromSheet error:" + err);
			}
		}

		/// <summary>
		/// Parses with the invariant culture first, which handles the yyyy-MM-ddTHH:mm:ss text this
		/// add-in writes, then with the add-in's culture for text entered in a local format. Null
		/// text fails both parses and returns false.
		/// </summary>
		private bool tryParseStringToDateTime(string option, out DateTime timeRet)
		{
			bool isSetSucceeded = true;
			isSetSucceeded = DateTime.TryParse(option, CultureInfo.InvariantCulture, DateTimeStyles.None, out timeRet);
			if (!isSetSucceeded)
			{
				isSetSucceeded = DateTime.TryParse(option, AddinConstants.CURRENT_CULTURE_FORMATPROVIDER,
					DateTimeStyles.None, out timeRet);
			}
			return isSetSucceeded;
		}

		#endregion

		/// <summary>
		/// Constructs the time-series and curve dialogs and their view models once without showing
		/// them; IsWarmuped makes later calls return immediately.
		/// </summary>
		private static void MarketPlaceWPFDialogWarmUp()
		{
			if (IsWarmuped) return;
			var timeSeries = new MpTimeSeries(true);
			var timeSeriesDialog = new MarketplaceTimeSeries(timeSeries);
		    var timeSeriesViewModel = new MarketplaceTimeSeriesViewModel();
			var curve = new MpCurve();
            var curveDialog = new MarketplaceCurve(curve);
			var curveViewModel = new MarketplaceCurveViewModel(curve);
			IsWarmuped = true;
        }
        /// <summary>
        /// Target of every scheduled refresh tick and of refresh-on-open. An empty name refreshes
        /// the current workbook through the ribbon's refresh-all path; a name refreshes that
        /// workbook.
        /// </summary>
        private void AdvancedRefreshOneWorkbook(string wbName)
		{
			var refresh = false;
			if (string.IsNullOrEmpty(wbName))
			{
				MergedRefreshCurrentWorkbook(null, ref refresh);
				return;
			}
			MergedRefreshWorkbookByName(wbName);
		}

		/// <summary>
		/// Refreshes a named workbook in two parts: when the API login check succeeds the
		/// automation controller recalculates that workbook, and when either the CE or the direct
		/// flag is set the refresh dialog opens for the same workbook.
		/// </summary>
		private void MergedRefreshWorkbookByName(string wbName)
		{
            // Prepares the request cache in whole-workbook mode before any recalculation starts.
            RequestCacheController.BeforeRibbonCall(RefreshMode.RefreshAll);
			// Blocks on the login check when no token is held; see CheckExcelAPI_Login_Sync.
			if (CheckExcelAPI_Login_Sync())
			{
                AutomationController xlAutomation = AutomationController.GetInstance();
                xlAutomation.CalculateWorkbook(wbName);
			}
			if (IsCeEntitled || IsDirectEntitled)
			{
				RefreshAllButtonClick(null, wbName);
			}
		}

		/// <summary>
		/// Loads the auto-search list from its file when the file exists, appending one item per
		/// usable line and counting lines whose flag is not set in
		/// Helper.NumOfSymbolsFromMappingTable. For example, a line ABC,"Name",0 gives first ABC
		/// and, before quote stripping, second "Name",0 since second takes everything after the
		/// first comma; the last field 0 leaves fromHistory false, so the counter increases.
		/// </summary>
		private void GetList4AutoSearch()
		{
			try
			{
				var fileName4Autosearch = Helper.GetFileName4AutoSearch;

				if (File.Exists(fileName4Autosearch))
				{
					var content = File.ReadAllLines(fileName4Autosearch);
					// The first line is treated as a header and skipped. The first field is the
					// symbol. The text after the first comma, with quotes stripped, is the second
					// value. The text after the last comma is the flag, where "1" or "true" sets
					// fromHistory.
					if (content.Length == 0) return;
					var contentLength = content.Length;
					// Starts at index 1 because the first line is the header.
					for (int i = 1; i < contentLength; i++)
					{
						string oneLine = content[i];
						if (string.IsNullOrEmpty(oneLine))
							continue;
						var splittedLine = oneLine.Split(',');
						if (string.IsNullOrEmpty(splittedLine[0]))
							continue;
						var first = splittedLine[0];
						var commaIndex = oneLine.IndexOf(",",StringComparison.Ordinal);
						var second = string.Empty;
						// The first field was checked to be non-empty, so a comma cannot be at
						// index 0; a line without any comma gets an empty second value.
						if (commaIndex > 0)
						{
							second = oneLine.Substring(commaIndex + 1);
							second = Helper.Stripquotes(second);
						}
						
						var lastCommaIndex = oneLine.LastIndexOf(",", StringComparison.Ordinal);
						var fromHistory = false;
						// A line without any comma has no flag field and is treated as not from
						// history.
						if (lastCommaIndex >= 0)
						{
							var fromHistoryText = oneLine.Substring(lastCommaIndex + 1).Trim();
							if (fromHistoryText.Equals("1") || fromHistoryText.Equals("true"))
							{
								fromHistory = true;
							}
						}

						if (!fromHistory) Helper.NumOfSymbolsFromMappingTable++;

						var item = new RelationItem4AutoSearch(first, second, fromHistory);
						Helper.List4AutoSearch.Add(item);
					}
				}
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
		}

		/// <summary>
		/// Removes a worksheet function through the Excel C API: it looks up the registration id
		/// stored under the function's name, deletes that defined name and unregisters the id, then
		/// registers a placeholder under the same name, deletes the name again and unregisters the
		/// placeholder as well.
		/// </summary>
		private static void UnregisterFunction(string name)
		{
			// xlGetName returns the path of this add-in's XLL, which the placeholder registration
			// below names as its module.
			var activeFunctionName = XlCall.Excel(XlCall.xlGetName);

			// Evaluating the function name returns the registration id Excel stored for it, which
			// xlfUnregister needs.
			object result = XlCall.Excel(XlCall.xlfEvaluate, name);
			XlCall.Excel(XlCall.xlfSetName, name);

			XlCall.Excel(XlCall.xlfUnregister, result);					// Unregister the name

			// Registers the xlAutoRemove export under the function's name with return type "I" and
			// macro type 2, solely to be unregistered two lines later.
			object registerId = XlCall.Excel(XlCall.xlfRegister,
				activeFunctionName,
				"xlAutoRemove", "I", name, ExcelMissing.Value, 2);
			XlCall.Excel(XlCall.xlfSetName, name);
			XlCall.Excel(XlCall.xlfUnregister, registerId);
		}

		/// <summary>
		/// Reaches into UriParser with reflection: for the http and https parsers it clears bit
		/// 0x1000000 of the private m_Flags field when that bit is set. If either private member
		/// cannot be found on the running framework, nothing changes.
		/// </summary>
		private void WorkAround4IncorrectlyStripTrailingDot()
		{
			var getSyntax = typeof (UriParser).GetMethod("GetSyntax",
				BindingFlags.Static | BindingFlags.NonPublic);
			var flags = typeof (UriParser).GetField("m_Flags",
				BindingFlags.Instance | BindingFlags.NonPublic);

			// Both reflection lookups return null on a framework whose UriParser lacks them, which
			// skips the change.
			if ((getSyntax != null) && (flags != null))
			{
				foreach (var scheme in new[] {"http", "https"})
				{
					var parser = (UriParser) getSyntax.Invoke(null, new object[] {scheme});
					if (parser != null)
					{
						// Reads the flags as an int and writes back the value with only that one
						// bit cleared, leaving the other flags as they were.
						var schemeFlags = (int) flags.GetValue(parser);
						if ((schemeFlags & 0x1000000) != 0)
						{
							flags.SetValue(parser, schemeFlags & ~0x1000000);
						}
					}
				}
			}
		}

	    /// <summary>
	    /// Handler for exceptions on threads outside the dispatcher; it can only log.
	    /// ThreadAbortException is skipped, since AbortLoginThread raises it deliberately.
	    /// </summary>
	    void WorkerThreadHandler(object sender, UnhandledExceptionEventArgs args)
	    {
	        if (args.ExceptionObject is ThreadAbortException) return;
	        var ex = args.ExceptionObject as Exception;
	        Helper.LogError(ex);
	    }

	    /// <summary>
	    /// Marking the exception handled keeps the dispatcher running instead of letting the
	    /// exception continue.
	    /// </summary>
	    void CurrentDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
	    {
			Helper.LogError(e.Exception);
			e.Handled = true;
	    }

	    #endregion

		/// <summary>
		/// Runs on the dispatcher after entitlements arrive: re-reads the selection and
		/// re-evaluates the ribbon and context menu for it, unless Excel is shutting down.
		/// </summary>
		private void DisableMenuBarsButtonsRibbonsAfterEnt()
		{
			if (ExcelApp == null || ExcelApp.IsDisposed || ExcelApp.IsCurrentlyDisposing)
				return;
			
            SetSelectedRange();
			DisableMenubarsButtons(SelectedRange);
		}

        /// <summary>
        /// Handler for SubscribeExcelEvent: switches NetOffice event delivery to flag, doing
        /// nothing when it already matches. When delivery is switched off, controls are re-enabled
        /// by entitlement alone, since selection events no longer arrive to keep them current.
        /// </summary>
        private void OnSubscribeXlEvent(bool flag)
        {
            // Returning early on an unchanged value avoids redundant ribbon invalidations.
            if (NetOffice.Settings.EnableEvents == flag) return;
            NetOffice.Settings.EnableEvents = flag;
            if (NetOffice.Settings.EnableEvents) return;
            DisableMenbarsButtonsIgnoreSelectedCell();
        }

		/// <summary>
		/// The current selection, replaced through SetSelectedRange; the previous wrapper is
		/// disposed first unless it is _lastSelectedRange.
		/// </summary>
		private Range SelectedRange { get; set; }

        #region Factory Events

        private static void FactoryProxyCountChanged(int proxyCount)
		{
		}

		#endregion

        /// <summary>
        /// Disposes the held selection wrapper, unless it is _lastSelectedRange, and then selects
        /// rng in Excel; SelectedRange itself is not reassigned here.
        /// </summary>
        private void SetCurrentRange(Range rng)
        {
            if (SelectedRange != null && SelectedRange != _lastSelectedRange)
                SelectedRange.Dispose();

            rng.Select();
        }

        /// <summary>
        /// Replaces SelectedRange with Excel's current selection after releasing the old wrapper;
        /// callers use it right afterwards to decide control states.
        /// </summary>
        private void SetSelectedRange()
        {
            if (SelectedRange != null && SelectedRange != _lastSelectedRange)
                SelectedRange.Dispose();

            SelectedRange = ExcelApp.GetSelection();
        }

        /// <summary>
        /// After any sheet calculates, re-evaluates the controls when the selected cell holds a
        /// formula starting with =LIMQR(, compared case-insensitively. Edit mode and an empty
        /// selection return early.
        /// </summary>
        private void ApplicationSheetCalculate(COMObject sh)
        {
            try
            {
				SetSelectedRange();
                if (SelectedRange == null) return;
                if (Helper.ExcelInEditMode(ExcelApp))
                    return;
                // HasFormula is a bool only when all selected cells agree; for a mix of formula
                // and value cells Excel returns a non-bool value and the check is skipped.
                if (SelectedRange.HasFormula is bool && Convert.ToBoolean(SelectedRange.HasFormula))
                {
                    var formula = SelectedRange.GetFormula() as string;
                    if (string.IsNullOrEmpty(formula))
                        return;
                    if (formula.ToUpper().StartsWith("=LIMQR("))
                    {
                        DisableMenubarsButtons(SelectedRange);
                    }
                }

                sh.Dispose();
            }
            catch (Exception err)
            {
                Helper.LogError(err);
            }
        }

        /// <summary>
        /// Reacts to settings flags by name. NeedRefetchEntitlement clears the five function flags
        /// and fetches entitlements again in the background; NeedRefetchRTDEntitlement re-checks
        /// the data-platform entitlement; NeedRefetchTreeView discards the cached launch window.
        /// </summary>
        private void SettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NeedRefetchEntitlement")
            {
                // Clearing the flags first means the affected controls report disabled until
                // AsyncEntitlementCallback sets them again.
                IsCsEntitled = IsElementEntitled = IsFxEntitled = IsSrEntitled = IsQrEntitled = false;
                RetrieveEntitlmentEnableMenuButtons();
            }

            if (e.PropertyName == "NeedRefetchRTDEntitlement")
            {
                // Runs synchronously on the thread raising PropertyChanged; the wait loop in
                // RetrieveEntForLds can hold that thread for up to 1,800,000 ms.
                IsMPEntitled = RetrieveEntForLds();
                InvalidateLdsRibbonMenuToolbar();
            }

            if (e.PropertyName == "NeedRefetchTreeView")
            {
                // After HostChanged both the view model and the window are dropped, so the next
                // ShowLaunchUi builds a new view model for the new host.
                if (_mainWinViewModel != null)
                {
                    _mainWinViewModel.HostChanged();
                    _mainWinViewModel = null;
                    _mainwindow = null;
                }
            }
        }

        /// <summary>
        /// Signature of Entitlements.RetrieveEntitlementForUser, so it can be run with BeginInvoke
        /// on a pool thread and its result recovered in AsyncEntitlementCallback.
        /// </summary>
        private delegate MIMICShared.Model.FeaturesEntWithoutUserName AsyncRetrieveEntForUser(string username, string password);


        /// <summary>
        /// Starts a background entitlement fetch for the configured user; with no user name nothing
        /// happens and the flags keep their values. The result is handled in
        /// AsyncEntitlementCallback.
        /// </summary>
        private void RetrieveEntitlmentEnableMenuButtons()
        {
            if (!string.IsNullOrEmpty(Settings.UserName))
            {
                _features = UnityUtils.UnityContainer.Resolve<FeaturesEntWithoutUserName>();
                var del = new AsyncRetrieveEntForUser(Entitlements.RetrieveEntitlementForUser);
                del.BeginInvoke(Settings.UserName, Settings.Password, AsyncEntitlementCallback, null);
            }
        }

        /// <summary>
        /// Delegate types that let Dispatcher.Invoke and BeginInvoke, which take a Delegate, run
        /// these parameterless or single-string methods on the UI thread.
        /// </summary>
        private delegate void DisableMenuBarsButtonsRibbonsAfterEntDelegate();

        private delegate void InvalidateCeRibbonDelegate();
        private delegate void InvalidateRtdRibbonDelegate();

        private delegate void RefreshAllDelegate(string wbName);

        private delegate void SetFormulaDelegate(string formula);

        /// <summary>
        /// Completes the entitlement fetch on the pool thread: EndInvoke returns the features,
        /// which are copied into the shared _features object, the flags are derived, and the ribbon
        /// and context menus are refreshed on the UI thread. It returns without doing anything
        /// while Excel is shutting down.
        /// </summary>
        private void AsyncEntitlementCallback(IAsyncResult ar)
        {
            if (ar == null) return;
            if (ExcelApp == null || ExcelApp.IsDisposed || ExcelApp.IsCurrentlyDisposing)
            {
                return;
            }
            // The AsyncResult cast recovers the delegate that was invoked so EndInvoke can be
            // called on it; an exception thrown by the fetch surfaces at EndInvoke.
            var result = (AsyncResult) ar;
            var del = (AsyncRetrieveEntForUser) result.AsyncDelegate;
            var f = del.EndInvoke(result);
            // Copies into the existing object instead of replacing it, so anything that resolved
            // FeaturesEntWithoutUserName from the container sees the new features.
            _features.Features = f.Features;
            UpdateEntitlement();
            // Invoke blocks the pool thread until each UI update has run, so the ribbon is
            // invalidated before the menus are re-evaluated.
            Helper.Dispatcher.Invoke(new InvalidateCeRibbonDelegate(InvalidateCeRibbon));
            Helper.Dispatcher.Invoke(new DisableMenuBarsButtonsRibbonsAfterEntDelegate(DisableMenuBarsButtonsRibbonsAfterEnt));
        }


		#region RTDEnt

	    /// <summary>
	    /// True when either the RTD user name or the RTD password is empty or whitespace.
	    /// </summary>
	    private bool IsInValidRtdUser()
	    {
            return string.IsNullOrWhiteSpace(Settings.RTDUserName) || string.IsNullOrWhiteSpace(Settings.RTDPassword);
        }
		/// <summary>
		/// Helper.GetIsCreateFeedAuthenticated sets RTDHelper.IsCreateFeedAuthenticated, which is
		/// then returned; without valid RTD credentials the result is false and no request is made.
		/// </summary>
		private bool RetrieveEntForCreateFeed()
		{
		    if (IsInValidRtdUser())
		        return false;

		    Helper.GetIsCreateFeedAuthenticated(Settings.RTDUserName, Settings.RTDPassword);
			return RTDHelper.IsCreateFeedAuthenticated;
		}

		/// <summary>
		/// Checks data-platform entitlement by requesting the user resource under
		/// RTDHelper.URL_BASE with the RTD credentials. It returns true only for a completed
		/// response with status 200; missing credentials, a timeout or any exception give false.
		/// </summary>
		private bool RetrieveEntForLds()
		{
            try
            {
                if (IsInValidRtdUser())
                    return false;

	            var url = RTDHelper.URL_BASE + "users/" + Settings.RTDUserName;
                var hwr = Helper.GetHttpWebRequestForMP(url, Settings.RTDUserName, Settings.RTDPassword, string.Empty, false, "GET");
                // Started asynchronously and polled, so the wait can be bounded by the stopwatch
                // below.
                var asyncResult = hwr.BeginGetResponse(null, null);
                var sw = new Stopwatch();
                sw.Start();
                // Polls every 250 ms for at most 1,800,000 ms (30 minutes); if the response has
                // not arrived by then, the method returns false without ending the request.
                while (!asyncResult.IsCompleted && sw.ElapsedMilliseconds < 1800000)
                {
                    Thread.Sleep(250);
                }

                // HttpWebRequest throws a WebException from EndGetResponse for error status codes,
                // which the catch turns into false.
                if (asyncResult.IsCompleted)
                {
                    using (var response = (HttpWebResponse)hwr.EndGetResponse(asyncResult))
                    {
                        if (response.StatusCode == HttpStatusCode.OK) return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Helper.LogError(e);
                return false;
            }
        }

		/// <summary>
		/// Starts an asynchronous connection test for the selected server with the stored user name
		/// and password; the outcome arrives in ClientDownloadStringCompleted. With no selected
		/// connection nothing is tested.
		/// </summary>
		private void RetrieveEntForMs()
		{
			try
			{
				if (Settings?.SelectedItem != null)
				{
					// SelectedItem is cast to mim_connectionsConnection to read its host.
					ServerSettingViewModel.TestConnectionAsync(Settings.UserName, Settings.Password, ((mim_connectionsConnection)Settings.SelectedItem).host, ClientDownloadStringCompleted, Settings, true);
				}
			}
			catch(Exception e)
			{
				Helper.LogError(e);
			}
		}

		/// <summary>
		/// Turns the connection test result into a connection status. A response counts as success
		/// when its text contains &lt;base-uri&gt; after the first character; the connection is
		/// then marked valid and saved. An error or any other response sets the failed status and
		/// shows a login error box.
		/// </summary>
		private void ClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			try
			{
				// Error is checked before Result because reading Result on failed download
				// arguments throws.
				if (e.Error != null)
				{
					Settings.ConnectionStatus = AddinConstants.AUTHENTICATION_FAILED;
					MessageBox.Show("Invalid credentials. Please check your e-mail and password.", "Login Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else if (e.Result != null && e.Result.IndexOf("<base-uri>", StringComparison.Ordinal) > 0)
				{
					Settings.SelectedItem.IsValidConnection = true;
					Settings.SaveExecute(Settings.SelectedItem);
					Settings.ConnectionStatus = AddinConstants.AUTHENTICATION_SUCCESS;
				}
				else
				{
					Settings.ConnectionStatus = AddinConstants.AUTHENTICATION_FAILED;
					MessageBox.Show("Invalid credentials. Please check your e-mail and password.", "Login Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			catch (WebException err)
			{
				// For an HTTP error status the server's response body is logged instead of the
				// exception; otherwise the exception itself is logged. Both paths set the failed
				// status.
				var handled = false;
				if (err.Status == WebExceptionStatus.ProtocolError)
				{
					var response = err.Response;
					var stream = response?.GetResponseStream();
					if (stream != null)
					{
						using (var sr = new StreamReader(stream))
						{
							Helper.LogError(sr.ReadToEnd());
							handled = true;
						}
					}
				}
				if (!handled)
				{
					Helper.LogError(err);  		
				}
				
				Settings.ConnectionStatus = AddinConstants.AUTHENTICATION_FAILED;
			}
			catch (Exception err)
			{
				Helper.LogError(err);
				Settings.ConnectionStatus = AddinConstants.AUTHENTICATION_FAILED;
			}
		}
		#endregion

		/// <summary>
		/// Parameterless bool signature used to run RetrieveEntForLds and RetrieveEntForExcelAPI on
		/// pool threads with BeginInvoke.
		/// </summary>
		private delegate bool AsyncGetRtdEnt();

		/// <summary>
		/// Starts the API login check at startup: installs the post-login callback, reads the
		/// stored API credentials and fetches the cookie map on a pool thread, after which
		/// AsyncExcelAPICallback resets the login environment.
		/// </summary>
		private void RetrieveExcelApi()
		{
			// Login code calls this with the login outcome; assigning IsDirectEntitled queues a
			// ribbon update when the value changes.
			ExcelAddIn.Utils.LoginHandle.HandleAfterLogin = bSuc =>
			{
				if (ExcelApp == null || ExcelApp.IsDisposed || ExcelApp.IsCurrentlyDisposing)
					return;
				IsDirectEntitled = bSuc;
			};
			// An empty argument is passed to ReadExcelAPICredentials; CheckExcelAPI_Login_Sync
			// makes the same call.
			UserCredentials.ReadExcelAPICredentials("");
			var op = new AsyncGetRtdEnt(RetrieveEntForExcelAPI);
			op.BeginInvoke(AsyncExcelAPICallback, null);
		}


		/// <summary>
		/// Fetches the cookie map under Loginlocker, so the startup thread and a synchronous caller
		/// cannot fetch at the same time, then reports whether a token is now held.
		/// </summary>
		private bool RetrieveEntForExcelAPI()
		{
			// HasToken below is read after the lock is released.
			lock(Loginlocker)
			{
				ClientAttribution.GetCookieMap_AtExcelLaunch();
			}
			return ClientAttribution.HasToken;
		}

		private void AsyncExcelAPICallback(IAsyncResult ar)
		{
			ClientAttribution.ResetEnvForLogin(false);
		}

		/// <summary>
		/// Returns true immediately when a token is held; otherwise it loads the API credentials if
		/// no user is set and fetches the cookie map on the calling thread, which blocks while
		/// another thread holds Loginlocker.
		/// </summary>
		private bool CheckExcelAPI_Login_Sync()
		{
		    if (ClientAttribution.HasToken) return true;
			if (string.IsNullOrEmpty(UserCredentials.ExcelAPI_User))
			{
				UserCredentials.ReadExcelAPICredentials("");
			}
			return RetrieveEntForExcelAPI();
		}

        #region RTD Ent

        /// <summary>
        /// Validates RTD credentials against the entitlement server's validation endpoint: it polls
        /// the asynchronous request every 250 ms up to RTDENT_REQUEST_TIMEOUT, reads the JSON user
        /// object and, when authenticated, asks for the entitled RTD server URL. A non-empty URL
        /// returns true; a timeout, an exception or an empty URL returns false.
        /// </summary>
        private bool VerifyCredentials(string username, string password)
	    {
            try
            {
                if (IsInValidRtdUser())
                    return false;

                var url = RTDHelper.Get_EntSeverURL + "/authws/validation";
                var hwr = RTDHelper.GetHttpWebRequest4RT(url, username, password, string.Empty, false);
                var asyncResult = hwr.BeginGetResponse(null, null);
                var sw = new Stopwatch();
                sw.Start();
                // A request still running when the timeout is reached skips the block below and
                // the method returns false.
                while (!asyncResult.IsCompleted&&sw.ElapsedMilliseconds<MIMICShared.Model.Entitlements.RTDENT_REQUEST_TIMEOUT)
                {
                    Thread.Sleep(250);
                }

                if (asyncResult.IsCompleted)
                {

                    var response = hwr.EndGetResponse(asyncResult);
                    var stream = response.GetResponseStream();
                    if (stream == null) return false;
                    var sr = new StreamReader(stream);
                    var content = sr.ReadToEnd();
                    sr.Close();
                    stream.Close();
                    response.Close();
                    var js = new JavaScriptSerializer();
                    var user = (View.User)js.Deserialize(content, typeof(View.User));

                    // A user that is not authenticated falls through to the login error box and
                    // then returns false.
                    if (user.authenticated)
                    {
                        var entSeverUrl = RTDHelper.GetEntitledRTDServerUrl(user.uuid, username, password);
                        if (string.IsNullOrEmpty(entSeverUrl))
                            return false;
                        // Credentials are saved only when the entitled server URL differs from the
                        // configured one, ignoring case.
                        if (string.Compare(Settings.RTDServerURL, entSeverUrl, StringComparison.CurrentCultureIgnoreCase) != 0)
                            SaveCredentials(username, password, entSeverUrl);
                        return true;
                    }
                    MessageBox.Show("Invalid credentials. Please check your e-mail and password.", "Login Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception err)
            {
                Helper.LogError(err);
            }

            return false;
        }

        /// <summary>
        /// Stores the RTD credentials with the server URL and marks the RTD connection successful
        /// in Settings.
        /// </summary>
        private void SaveCredentials(string username, string password, string serverUrl)
        {
            UserCredentials.SaveRTDCredentials(username, password, serverUrl);
            Settings.RTDConnectionStatus = AddinConstants.AUTHENTICATION_SUCCESS;
            Settings.RTDServerURL = serverUrl;
        }
        #endregion

        #region Event Handlers

		private string _oldQuoteString = string.Empty;

        /// <summary>
        /// Tolerance for comparing the saved window position against 300 in ShowLaunchUi.
        /// </summary>
        private double EPSILON = 1E-10;
		/// <summary>
		/// Records the activated workbook as current and then runs the selection handler, which
		/// re-reads Excel's selection and releases the wrapper passed in.
		/// </summary>
		private void WorkbookActivateEvent(COMObject wb)
		{
            if (wb == null) return;
			var tempWorkbook = (Workbook)wb;
	        Helper.CurrentWbName = tempWorkbook.GetName();
			ApplicationSheetSelectionChange(wb, null);
		}

		/// <summary>
		/// Activating a sheet re-evaluates the controls for the selection on that sheet.
		/// </summary>
		private void SheetActivatedEvent(COMObject sh)
		{
            ApplicationSheetSelectionChange(sh, null);
            sh?.Dispose();
		}

		/// <summary>
		/// Ignores target and reads the selection from Excel instead, then re-evaluates the
		/// controls; the COM wrappers passed in are released afterwards.
		/// </summary>
		private void ApplicationSheetSelectionChange(COMObject sh, Range target)
		{
			try
			{
				SetSelectedRange();

				DisableMenubarsButtons(SelectedRange);
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}

            sh?.Dispose();
            target?.Dispose();
		}

		/// <summary>
		/// Re-evaluates ribbon and context-menu state for rng, enabling as well as disabling,
		/// unless Excel is shutting down.
		/// </summary>
		public void DisableMenubarsButtons(Range rng)
		{
            if(ExcelApp == null || ExcelApp.IsDisposed || ExcelApp.IsCurrentlyDisposing)
                return;

			DisableMenubarsButtonsWRibbon(rng);
		}

		/// <summary>
		/// Legacy-menu variant: switches every toolbar, menu and context button off, then switches
		/// back on the group matching the function in a single selected cell, or every entitled
		/// group when the cell holds none of the recognised functions. A multi-cell selection
		/// leaves all off except the upload buttons handled at the end.
		/// </summary>
		private void DisableMenubarsButtonsWithoutRibbon(Range rng = null)
		{
            if (ExcelApp == null || ExcelApp.IsDisposed || ExcelApp.IsCurrentlyDisposing)
                return;

            if (Helper.ExcelInEditMode(ExcelApp))
                return;

            // Starting from all disabled means a group whose flag is false stays off on every path
            // below.
            SetEnableForAllButtonsMenus(false); //Setting this to false, and enabling based on entitlement.
			// deal with toolbar buttons
			if ((rng == null) || (Helper.SingleCell(rng)))
			{
				var c = new ExcelFormulaCell(rng);
				if (c.IsLIMSRFormula && IsSrEntitled)
				{
					EnableSrButtonsMenus();
				}
				else if (c.IsLIMCSFormula && IsCsEntitled)
				{
					EnableCsButtonsMenus();
				}
				else if (c.IsLIMFXFormula && IsFxEntitled)
				{
					EnableFxButtonsMenus();
				}
				else if (c.IsLIMQRFormula && IsQrEntitled)
				{
					EnableQrButtonsMenus();
				}
				else if (c.IsMORNGETTIMESERIESFunction && IsMPEntitled)
				{
				    // The toolbar and context buttons are switched on directly because this branch
				    // is reached only when IsMPEntitled is true.
				    _menuBtnMarketPlaceDataSeries.SetEnabled(IsMPEntitled);
                    _toolbarBtnMarketPlaceDataSeries.SetEnabled(true);
				    _ctxMenuMarketPlaceDataSeries.SetEnabled(true);
				}
				else if (c.IsMORNGETCURVEFunction && IsMPEntitled)
				{
				    _menuBtnMarketPlaceCurve.SetEnabled(IsMPEntitled);
				    _toolbarBtnMarketPlaceCurve.SetEnabled(true);
				    _ctxMenuMarketPlaceCurve.SetEnabled(true);
				}
				else
				{
					// A cell without a recognised function enables every entitled group.
					if (IsSrEntitled) 
						EnableSrButtonsMenus();
					if (IsCsEntitled) 
						EnableCsButtonsMenus();
					if (IsFxEntitled) 
						EnableFxButtonsMenus();
					if (IsQrEntitled) 
						EnableQrButtonsMenus();
					if (IsMPEntitled) 
						EnableLdsButtonsMenus();
				}
			}
			// Outside the selection test, so the upload buttons follow IsMPEntitled even for
			// multi-cell selections.
			if (IsMPEntitled) EnableLdsUploadButtonsMenus();
		}

		/// <summary>
		/// Ribbon variant: invalidates the ribbon buttons so Excel calls IsVelteroEnabled again,
		/// switches the context buttons off, then for a single cell enables the button for its
		/// function when entitled. Element and LDP functions leave all context buttons off, and an
		/// unrecognised cell enables all entitled ones. A null range, edit mode or a multi-cell
		/// selection returns earlier or leaves them off.
		/// </summary>
		private void DisableMenubarsButtonsWRibbon(Range rng)
		{
            try
            {
                if (ExcelApp == null || ExcelApp.IsDisposed || ExcelApp.IsCurrentlyDisposing)
                    return;

				if (rng == null) 
					return;

				// Excel rejects object-model changes while a cell is being edited, so nothing is
				// touched then.
				if (Helper.ExcelInEditMode(ExcelApp))
					return;

                // buttons on ribbons and shortcuts
                InvalidRibbonButtons();

                // context menu
                SetEnableForContextMenus(false);

                // deal with toolbar and ribbon buttons
                if (Helper.SingleCell(rng))
                {
                    // ExcelFormulaCell classifies the cell's formula; the branches are tested in
                    // order and only the first match applies.
                    var c = new ExcelFormulaCell(rng);
                    if (c.IsLIMSRFormula)
                        _ctxMenuSeriesButton.SetEnabled(IsSrEntitled);
                    else if (c.IsLIMCSFormula)
                        _ctxMenuCurveSurfaceButton.SetEnabled(IsCsEntitled);
                    else if (c.IsLIMFXFormula)
                        _ctxMenuFormulaButton.SetEnabled(IsFxEntitled);
                    else if (c.IsLIMQRFormula)
                        _ctxMenuQueryButton.SetEnabled(IsQrEntitled);
                    else if (c.IsBELDALORElementFunction)
                    {
                        // disable all
                    }
                    else if (c.IsMORNGETTIMESERIESFunction)
                    {
                        _ctxMenuMarketPlaceDataSeries.SetEnabled(IsMPEntitled);
                    }
                    else if (c.IsMORNGETCURVEFunction)
                    {
                        _ctxMenuMarketPlaceCurve.SetEnabled(IsMPEntitled);
                    }
                    else if (c.IsMORNLDPDATEFunction || c.IsMORNLDPVALBYDATEFunction || c.IsMORNLDPVALUEFunction)
                    {
                        // disable all
                    }
                    else
                        SetEnableForContextMenus(true);
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
        }

		/// <summary>
		/// Re-enables controls by entitlement without looking at the selection: the legacy path on
		/// Excel 2003, the ribbon path otherwise.
		/// </summary>
		private void DisableMenbarsButtonsIgnoreSelectedCell()
		{
		    if (XLVersion == OfficeVersion.XL2003_32bit)
            {
                DisableMenubarsButtonsWithoutRibbon();
            }
            else
            {
                DisableMenubarsButtonsWRibbon();
            }
		}

		/// <summary>
		/// Invalidates the ribbon and switches on every entitled context button, ignoring the
		/// selection.
		/// </summary>
		private void DisableMenubarsButtonsWRibbon()
		{
			try
			{
				if (Helper.ExcelInEditMode(ExcelApp))
					return;
				// buttons on ribbons and shortcuts
				InvalidRibbonButtons();
				// context menu
				SetEnableForContextMenus(true);
			}
			catch (Exception e)
			{
				Helper.LogError(e);
			}
		}

		#endregion

		#region UI Access

		/// <summary>
		/// Invalidation makes Excel call the enablement callback again for each of these ribbon
		/// control ids; before the ribbon has loaded _ribbonUi is null and nothing is done.
		/// </summary>
		private void InvalidRibbonButtons()
		{
			if (_ribbonUi == null)
				return;
			InvalidateRibbonControl("btnCurveSurface");
			InvalidateRibbonControl("btnSeries");
			InvalidateRibbonControl("btnFormula");
			InvalidateRibbonControl("btnQuery");
			InvalidateRibbonControl("btnElement");
			InvalidateRibbonControl("btnUpload");
			InvalidateRibbonControl("btnBELDALORPath");
			InvalidateRibbonControl("btnBELDALORDescription");
			InvalidateRibbonControl("btnBELDALORDataPoint");
			InvalidateRibbonControl("btnBELDALORConvPoint");
			InvalidateRibbonControl("btnBELDALORLastDate");
			InvalidateRibbonControl("btnBELDALORLastValue");
			InvalidateRibbonControl("btnBELDALORExpDate");
			InvalidateRibbonControl("btnBELDALORExpValue");
			InvalidateRibbonControl("btnBELDALORContractSize");
			InvalidateRibbonControl("btnBELDALORContractMonth");
			InvalidateRibbonControl("btnBELDALORCurrency");
			InvalidateRibbonControl("btnBELDALORUnit");
			InvalidateRibbonControl("btnBELDALORFirstNotice");
			InvalidateRibbonControl("btnBELDALORColDescription");
			InvalidateRibbonControl("btnBELDALORFirstDate");
			InvalidateRibbonControl("btnQuote");
            InvalidateRibbonControl("btnMarketPlaceDataSeries");
            InvalidateRibbonControl("btnMarketPlaceCurve");
            InvalidateRibbonControl("btnMarketPlaceUploader");            
        }

		/// <summary>
		/// Each control is invalidated in its own try, so a failure on one id is logged and the
		/// remaining ids are still processed.
		/// </summary>
		private void InvalidateRibbonControl(string controlName)
        {
			try
			{
				RibbonUtils.InvalidateControl(_ribbonUi, controlName);
			}
			catch (Exception e)
			{
				Helper.LogError("Exception invalidating ribbon control " + controlName + ".");
				Helper.LogError(e);
			}
        }

		/// <summary>
		/// Invalidates the real-time group and the quote button so their callbacks are re-queried.
		/// </summary>
		private void InvalidateRtdRibbonMenuToolbar()
		{
			try
			{
				if (ExcelApp == null || ExcelApp.IsDisposed || ExcelApp.IsCurrentlyDisposing)
					return;

				if (_ribbonUi != null)
				{
					InvalidateRibbonControl("RealTime");
					InvalidateRibbonControl("btnQuote");
				}
			}
			catch (Exception e)
			{
				Helper.LogError(e);
			}
		}

		/// <summary>
		/// Invalidates the function buttons and the resource, refresh, connection and CE function
		/// groups so both button enablement and group visibility are re-evaluated after entitlement
		/// changes.
		/// </summary>
		private void InvalidateCeRibbon()
		{
			try
			{
				if (ExcelApp == null || ExcelApp.IsDisposed || ExcelApp.IsCurrentlyDisposing)
					return;

				if (_ribbonUi != null)
				{
					InvalidateRibbonControl("btnSeries");
					InvalidateRibbonControl("btnCurveSurface");
					InvalidateRibbonControl("btnFormula");
					InvalidateRibbonControl("btnQuery");
					InvalidateRibbonControl("btnElement");
					InvalidateRibbonControl("btnUpload");
					InvalidateRibbonControl("Resources");
					InvalidateRibbonControl("Resources_Direct");
					InvalidateRibbonControl("Resources_CE");
					InvalidateRibbonControl("RefreshGroup");
					InvalidateRibbonControl("ConnectionGroup");
					InvalidateRibbonControl("ConnectionGroup_NoDirect");
					InvalidateRibbonControl("FunctionGroup_CE");
				}

				// UpdateEntitlement sets IsCsEntitled equal to IsSrEntitled, so both context
				// buttons follow the same flag here.
				if (_ctxMenuSeriesButton != null)
				{
					_ctxMenuSeriesButton.SetEnabled(IsSrEntitled);
				}
				if (_ctxMenuCurveSurfaceButton != null)
				{
					_ctxMenuCurveSurfaceButton.SetEnabled(IsSrEntitled);
				}
			}
			catch (Exception e)
			{
				Helper.LogError(e);
			}
		}

		/// <summary>
		/// Queued by the IsDirectEntitled setter; invalidates the groups whose visibility depends
		/// on the direct flag in IsVelteroGroupEntitled.
		/// </summary>
		private void InvalidateDirectRibbon()
		{
			try
			{
				if (ExcelApp == null || ExcelApp.IsDisposed || ExcelApp.IsCurrentlyDisposing)
					return;

				if (_ribbonUi != null)
				{
					InvalidateRibbonControl("FunctionGroup_Direct");
					InvalidateRibbonControl("ConnectionGroup");
					InvalidateRibbonControl("ConnectionGroup_NoDirect");
					InvalidateRibbonControl("Resources");
					InvalidateRibbonControl("Resources_Direct");
					InvalidateRibbonControl("Resources_CE");
					InvalidateRibbonControl("RefreshGroup");

					Helper.LogDebug("InvalidateDirectRibbon...");
				}

			}
			catch (Exception e)
			{
				Helper.LogError(e);
			}
		}

		/// <summary>
		/// Invalidates the marketplace buttons and the groups whose visibility depends on
		/// IsMPEntitled, then sets the two marketplace context buttons from that flag.
		/// </summary>
		private void InvalidateLdsRibbonMenuToolbar()
		{
			try
			{
				if (ExcelApp == null || ExcelApp.IsDisposed || ExcelApp.IsCurrentlyDisposing)
					return;

				if (_ribbonUi != null)
				{
                    InvalidateRibbonControl("btnMarketPlaceDataSeries");
                    InvalidateRibbonControl("btnMarketPlaceCurve");
                    InvalidateRibbonControl("btnMarketPlaceUploader");
                    InvalidateRibbonControl("Resources");
                    InvalidateRibbonControl("Resources_Direct");
                    InvalidateRibbonControl("Resources_CE");
                    InvalidateRibbonControl("RefreshGroup");
                    InvalidateRibbonControl("MarketPlace");
				}
                if (_ctxMenuMarketPlaceDataSeries != null)
                {
                    _ctxMenuMarketPlaceDataSeries.SetEnabled(IsMPEntitled);
                }
                if (_ctxMenuMarketPlaceCurve != null)
                {
                    _ctxMenuMarketPlaceCurve.SetEnabled(IsMPEntitled);
                }
            }
			catch (Exception e)
			{
				Helper.LogError(e);
			}
		}

		private void SetEnableForContextMenus(bool enable)
		{
            SetEnableForContextMenusNotExcel2013(enable);
        }

        /// <summary>
        /// Each context button is on only when enable is true and its group is entitled; the
        /// refresh context buttons are not changed. Checking one button for null stands for all,
        /// since AddToMimicMenu creates them together.
        /// </summary>
        private void SetEnableForContextMenusNotExcel2013(bool enable)
        {
            if (_ctxMenuCurveSurfaceButton != null)
            {
                _ctxMenuCurveSurfaceButton.SetEnabled(enable && IsCsEntitled);
                _ctxMenuSeriesButton.SetEnabled(enable && IsSrEntitled);
                _ctxMenuFormulaButton.SetEnabled(enable && IsFxEntitled);
                _ctxMenuQueryButton.SetEnabled(enable && IsQrEntitled);
                _ctxMenuMarketPlaceDataSeries.SetEnabled(enable && IsMPEntitled);
                _ctxMenuMarketPlaceCurve.SetEnabled(enable && IsMPEntitled);
            }
        }

		private void EnableQuoteButtonsMenus()
		{
			if (_toolbarBtnQuote != null)
			{
                _toolbarBtnQuote.SetEnabled(true);
			}
		}

        private void EnableLdsButtonsMenus()
        {
            if (_toolbarBtnMarketPlaceDataSeries != null)
            {
                _toolbarBtnMarketPlaceDataSeries.SetEnabled(true);
            }
            if (_toolbarBtnMarketPlaceCurve != null)
            {
                _toolbarBtnMarketPlaceCurve.SetEnabled(true);
            }
            if (_ctxMenuMarketPlaceDataSeries != null)
            {
                _ctxMenuMarketPlaceDataSeries.SetEnabled(true);
            }
            if (_ctxMenuMarketPlaceCurve != null)
            {
                _ctxMenuMarketPlaceCurve.SetEnabled(true);
            }
            if (_menuBtnMarketPlaceDataSeries != null)
            {
                _menuBtnMarketPlaceDataSeries.SetEnabled(true);
            }
            if (_menuBtnMarketPlaceCurve != null)
            {
                _menuBtnMarketPlaceCurve.SetEnabled(true);
            }
        }

	    /// <summary>
	    /// The toolbar upload button follows IsMPEntitled while the menu upload button follows
	    /// IsCeEntitled, which is also true when only the SR flag is set.
	    /// </summary>
	    private void EnableLdsUploadButtonsMenus()
	    {
	        if (_toolbarBtnMarketPlaceUpload != null)
	        {
	            _toolbarBtnMarketPlaceUpload.SetEnabled(IsMPEntitled);
	            _menuBtnMarketPlaceUpload.SetEnabled(IsCeEntitled);
	        }
	    }

	    private void EnableFxButtonsMenus()
	    {
            if (_toolbarBtnLimfx != null)
            {
                _toolbarBtnLimfx.SetEnabled(true);
            }
            if (_menuBtnLIMFX != null)
            {
                _menuBtnLIMFX.SetEnabled(true);
            }
            if (_ctxMenuFormulaButton != null)
            {
                _ctxMenuFormulaButton.SetEnabled(true);
            }
        }

		private void EnableQrButtonsMenus()
		{
            if (_toolbarBtnLimqr != null)
			{
                _toolbarBtnLimqr.SetEnabled(true);
            }
			if (_menuBtnLIMQR != null)
			{
				_menuBtnLIMQR.SetEnabled(true);
			}
			if (_ctxMenuQueryButton != null)
			{
				_ctxMenuQueryButton.SetEnabled(true);
			}
		}

        private void EnableSrButtonsMenus()
        {
            if (_toolbarBtnSr != null)
            {
                _toolbarBtnSr.SetEnabled(true);
            }
            if (_menuBtnSR != null)
            {
                _menuBtnSR.SetEnabled(true);
            }
            if (_ctxMenuSeriesButton != null)
            {
                _ctxMenuSeriesButton.SetEnabled(true);
            }
        }

        private void EnableCsButtonsMenus()
        {
            if (_toolbarBtnCs != null)
            {
                _toolbarBtnCs.SetEnabled(true);
            }
            if (_menuBtnCS != null)
            {
                _menuBtnCS.SetEnabled(true);
            }
            if (_ctxMenuCurveSurfaceButton != null)
            {
                _ctxMenuCurveSurfaceButton.SetEnabled(true);
            }
        }

        private void EnableElementButtonsMenus()
		{
			if (_menuBtnElement != null)
			{
				_menuBtnElement.SetEnabled(true);
			}
		}


        /// <summary>
        /// On Excel 2003 switches the toolbar and legacy menu buttons to enable; on every version
        /// the context buttons are switched too. Only the context buttons' null check depends on
        /// the ribbon-era creation path.
        /// </summary>
        private void SetEnableForAllButtonsMenus(bool enable)
		{
		    if (XLVersion == OfficeVersion.XL2003_32bit)
		    {
		        if (_toolbarBtnCs != null)
		        {
		            _toolbarBtnCs.SetEnabled(enable);
		            _toolbarBtnSr.SetEnabled(enable);
		            _toolbarBtnLimfx.SetEnabled(enable);
		            _toolbarBtnLimqr.SetEnabled(enable);
		            _toolbarBtnUpload.SetEnabled(enable);
		            _toolbarBtnQuote.SetEnabled(enable);
		            _toolbarBtnMarketPlaceDataSeries.SetEnabled(enable);
		            _toolbarBtnMarketPlaceUpload.SetEnabled(enable);
		            _menuBtnCS.SetEnabled(enable);
		            _menuBtnSR.SetEnabled(enable);
		            _menuBtnLIMFX.SetEnabled(enable);
		            _menuBtnElement.SetEnabled(enable);
		            _menuBtnLIMQR.SetEnabled(enable);
		            _menuBtnElement.SetEnabled(enable);
		            _menuBtnMarketPlaceDataSeries.SetEnabled(enable);
		            _menuBtnMarketPlaceCurve.SetEnabled(enable);
		            _menuBtnMarketPlaceUpload.SetEnabled(enable);
		        }
		    }
			// Context buttons exist on every version, so this part runs outside the version test.
			if (_ctxMenuSeriesButton != null)
			{
                _ctxMenuSeriesButton.SetEnabled(enable);
                _ctxMenuCurveSurfaceButton.SetEnabled(enable);
                _ctxMenuFormulaButton.SetEnabled(enable);
                _ctxMenuQueryButton.SetEnabled(enable);
                _ctxMenuMarketPlaceDataSeries.SetEnabled(enable);
                _ctxMenuCurveSurfaceButton.SetEnabled(enable);
            }
		}
		#endregion

		/// <summary>
		/// Derives every function flag from two features: CS mirrors SR, while QR, Element and
		/// Helper.IsAdvancedEntitled mirror FX. For example, SR on and FX off enables Series and
		/// Curve Surface and disables Formula, Query and Element.
		/// </summary>
		private void UpdateEntitlement()
		{
			IsSrEntitled = _features.IsSREntitled;
			IsCsEntitled = IsSrEntitled;
			IsFxEntitled = _features.IsFXEntitled;
			IsQrEntitled = IsFxEntitled;
			IsElementEntitled = IsFxEntitled;
			Helper.IsAdvancedEntitled = IsFxEntitled;
		}

	    private bool IsSrEntitled { get; set; }

        private bool IsCsEntitled { get; set; }

        private bool IsFxEntitled { get; set; }

        private bool IsQrEntitled { get; set; }
        private bool IsElementEntitled { get; set; }
        
        private bool IsRtdEntitled { get; set; }

        private bool IsMPEntitled { get; set; }
		/// <summary>
		/// Set from login callbacks and the login thread; a change queues InvalidateDirectRibbon
		/// with BeginInvoke, which does not wait for the UI thread.
		/// </summary>
		private bool IsDirectEntitled
		{
            get
			{
				return _isDirectEntitled;
			}
			set
			{
				// Assigning the same value queues nothing.
				if (_isDirectEntitled != value)
				{
					_isDirectEntitled = value;
                    Helper.Dispatcher.BeginInvoke(new InvalidateRtdRibbonDelegate(InvalidateDirectRibbon));
                }
			}
		}

		/// <summary>
		/// Both tab indexes are reset to 0 during Initialize.
		/// </summary>
		public int LastSelectedTabIndex { get; set; }

		public int LastShortcutSelectedTabIndex { get; set; }

		private bool DoSettingsExist()
		{
		    return Settings.AreSettingsValid();
		}
	    #region Ribbon Methods

		/// <summary>
		/// Ribbon callback deciding group availability by control id; unknown ids and a null
		/// control give true. The three resource groups are mutually exclusive: CE and direct both
		/// on or both off select Resources, CE alone selects Resources_CE, direct alone selects
		/// Resources_Direct.
		/// </summary>
		public bool IsVelteroGroupEntitled(IRibbonControl control)
		{
			if (control == null) return true;
			if (control.Id == "RefreshGroup") return (IsCeEntitled) || (IsDirectEntitled);
			if (control.Id == "RealTime") return (IsRtdEntitled);
			if (control.Id == "MarketPlace") return (IsMPEntitled);
			if (control.Id == "FunctionGroup_Direct") return (IsDirectEntitled);
			if (control.Id == "ConnectionGroup") return (IsDirectEntitled);
			if (control.Id == "ConnectionGroup_NoDirect") return !(IsDirectEntitled);
			// True when the CE and direct flags agree, whether both on or both off.
			if (control.Id == "Resources") return (IsCeEntitled && IsDirectEntitled) || (!IsCeEntitled && !IsDirectEntitled);
			if (control.Id == "Resources_CE") return (IsCeEntitled && !IsDirectEntitled);
			if (control.Id == "Resources_Direct") return (!IsCeEntitled && IsDirectEntitled);
			return true;
		}

		/// <summary>
		/// CE counts as entitled when either the SR or the MP flag is set.
		/// </summary>
		private bool IsCeEntitled => IsSrEntitled || IsMPEntitled;

		/// <summary>
		/// Ribbon enablement callback. With NetOffice events off it answers from entitlement alone.
		/// Otherwise each function button is enabled when its group is entitled and the single
		/// selected cell either holds that button's function or has no valid formula. A multi-cell
		/// selection makes every id except the uploader return false, and exceptions also give
		/// false.
		/// </summary>
		public bool IsVelteroEnabled(IRibbonControl control)
		{
			try
			{
				// With events off, selection changes are not tracked, so the answer cannot depend
				// on the selected cell.
				if (!NetOffice.Settings.EnableEvents)
				{
					return IsEnabledByEntitlement(control);
				}

				if (control == null) return false;
				SetSelectedRange();
                // Answered before the selection is examined, so the uploader stays available for
                // multi-cell selections.
                if (control.Id == "btnMarketPlaceUploader")
                {
                    return IsMPEntitled;
                }
				// A null selection also takes this path and is classified by ExcelFormulaCell like
				// an ordinary cell.
				if ((SelectedRange == null) || (Helper.SingleCell(SelectedRange)))
				{
					var c = new ExcelFormulaCell(SelectedRange);
					switch (control.Id)
					{
						case "btnSeries":
							// For example, a cell holding a LIMSR formula enables btnSeries when
							// SR is entitled, while btnFormula is disabled for that cell if
							// HasValidFormulaCell is true for it.
							return ((c.IsLIMSRFormula) || (!c.HasValidFormulaCell)) && IsSrEntitled;
						case "btnCurveSurface":

							return ((c.IsLIMCSFormula) || (!c.HasValidFormulaCell)) && IsCsEntitled;
						case "btnFormula":

							return ((c.IsLIMFXFormula) || (!c.HasValidFormulaCell)) && IsFxEntitled;
						case "btnQuery":

							return ((c.IsLIMQRFormula) || (!c.HasValidFormulaCell)) && IsQrEntitled;
						case "btnElement":

							return ((c.IsBELDALORElementFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORColDescription":
							return ((c.IsBELDALORColDescriptionFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORContractSize":
							return ((c.IsBELDALORContractSizeFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORContractMonth":
							return ((c.IsBELDALORContractMonthFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORConvPoint":

							return ((c.IsBELDALORConvPointFunction || c.IsGetMIMConvPoint) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORCurrency":

							return ((c.IsBELDALORCurrencyFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORDataPoint":

							return ((c.IsBELDALORDataPointFunction || c.IsGetMIMDataPoint) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORDescription":

							return ((c.IsBELDALORDescriptionFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORExpDate":

							return ((c.IsBELDALORExpDateFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORExpValue":

							return ((c.IsBELDALORExpValueFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORFirstDate":

							return ((c.IsBELDALORFirstDateFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORFirstNotice":

							return ((c.IsBELDALORFirstNoticeFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORLastDate":

							return ((c.IsBELDALORLastDateFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORLastValue":

							return ((c.IsBELDALORLastValueFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORPath":

							return ((c.IsBELDALORPathFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
						case "btnBELDALORUnit":

							return ((c.IsBELDALORUnitFunction) || (!c.HasValidFormulaCell)) && IsElementEntitled;
                        case "btnMarketPlaceDataSeries":
                            return ((c.IsMORNGETTIMESERIESFunction) || (!c.HasValidFormulaCell)) && IsMPEntitled;
                        case "btnMarketPlaceCurve":
                            return ((c.IsMORNGETCURVEFunction) || (!c.HasValidFormulaCell)) && IsMPEntitled;
                        case "btnMarketPlaceUploader":
                            return IsMPEntitled;
                        default:

							return true;
					}
				}
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
			return false;
		}

		/// <summary>
		/// Ribbon macro callback driven by the control's Tag: three reserved tags map to
		/// recalculating the workbook, the active sheet or the selection, one starts a new direct
		/// login, and any other tag is run as a macro name.
		/// </summary>
		public void VelteroCallMacro(IRibbonControl control)
		{
			var macroRunner = AutomationController.GetInstance();

			if ((control == null) || (macroRunner == null))
				return;

			// Compared with exact, case-sensitive equality.
			if (control.Tag.Equals("RefreshCurrentWorkbook"))
			{
				macroRunner.CalculateAll();
			}
			else if (control.Tag.Equals("RefreshCurrentSheet"))
			{
				macroRunner.CalculateActiveSheet();
			}
			else if (control.Tag.Equals("SelectedRange"))
			{
				macroRunner.CalculateSelectedRange();
			}
			else if (control.Tag.Equals("CallUserLogin"))
			{
				CallDirectLogin();
			}
			else
			{
				macroRunner.RunMacro(control.Tag);
			}
		}
		/// <summary>
		/// Ribbon click callback that dispatches on control id. Paired ids, such as one with and
		/// one without a suffix, share an action; template ids open a download address with the
		/// shell; ids not listed do nothing. Exceptions from any action are logged here, including
		/// the ApplicationException that MarketPlaceFormClick rethrows.
		/// </summary>
		public void VelteroBtnClick(IRibbonControl control)
		{
			try
			{
				if (control == null) return;

                var cancel = false;
                switch (control.Id)
				{
					case "btnSeries":
                        LimsrBtnClick(null, ref cancel);
						break;
					case "btnCurveSurface":
						LimcsBtnClick(null, ref cancel);
						break;
					case "btnFormula":
						LimfxBtnClick(null, ref cancel);
						break;
					case "btnQuery":
						LimqrBtnClick(null, ref cancel);
						break;
					case "btnRemovePath":
                        RemovePathBtnClick(null, ref cancel);
						break;
					case "btnRefresh":
						MergedRefreshCell(null, ref cancel);
						break;
					case "btnRefreshSheet":
						MergedRefreshCurrentsheet(null, ref cancel);
						break;
					case "btnRefreshAll":
						MergedRefreshCurrentWorkbook(null, ref cancel);
						break;
					case "btnAdvancedRefresh":
						RefreshSettingsButtonClick(null, ref cancel);
						break;
					case "btnTemplate":
					case "btnTemplate_CE":
						TemplateBtnClick(null, ref cancel);
						break;
					case "btnProxySettings":
					case "btnProxySettings_CE":
						MenuBtnProxySettingsButtonClick(null);
						break;
					case "btnTestConnections":
					case "btnTestConnections_CE":
						MenuBtnTestConnectionsButtonClick(null);
						break;
					case "btnConnection":
					case "btnConnection_CE":
						MenuBtnConnectionButtonClick(null,ref cancel);
						break;
					case "btnHelp_CE":
					case "btnHelp":
                        MenuBtnHelpButtonClick(null,ref cancel);
						break;
					case "btnHelp_VBA":
                    case "btnHelp2_VBA":
                        MenuBtnHelpVBAButtonClick(null,ref cancel);
						break;
					case "btnHelp2_Direct":
					case "btnHelp_Direct":
						MenuBtnHelpDirectButtonClick(null);
                        break;
                    case "btnMarketPlaceUploader":
                        MarketPlaceUploaderClick(null, ref cancel);
                        break;
                    case "btnUpload":
                        // The uploader is a shared singleton shown with the wrapped Excel
                        // application.
                        MelnoRa.Uploader.Instance.ShowForm(ExcelApp);
                        break;
                    case "btnMarketPlaceDataSeries":
					    MarketPlaceFormClick(null, ref cancel);
						break;
					case "btnMarketPlaceCurve":
					    MarketPlaceCurveClick(null, ref cancel);
						break;
					case "btnEmail":
					case "btnEmail_CE":
						EmailSupport(null,ref cancel);
						break;
					case "temp_Growth_Index2":
					case "temp_Growth_Index":
                        // The template page address comes from XMLSetting; file names carry %20
                        // where their names contain spaces so the resulting URL has no raw spaces.
                        string urlGrowthIndex = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Growth%20Index.xlsm";
                        System.Diagnostics.Process.Start(urlGrowthIndex);
						break;
					case "temp_Holdings_Analysis":
					case "temp_Holdings_Analysis2":
                        string urlHoldingsAnalysis = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Holdings%20Analysis.xlsx";
                        System.Diagnostics.Process.Start(urlHoldingsAnalysis);
						break;
					case "temp_Performance_Table":
					case "temp_Performance_Table2":
                        string urlPerformanceTable = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Performance%20Table.xlsx";
					    System.Diagnostics.Process.Start(urlPerformanceTable);
						break;
					case "temp_Category_Returns":
					case "temp_Category_Returns2":
                        string urlCategoryReturns = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Category%20Returns.xlsx";
					    System.Diagnostics.Process.Start(urlCategoryReturns);
						break;
					case "temp_Correlation_Matrix2":
					case "temp_Correlation_Matrix":
                        string urlCorrelationMatrix = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Correlation%20Matrix.xls";
                        System.Diagnostics.Process.Start(urlCorrelationMatrix);
						break;
					case "temp_High_Low_Open_Closing_Prices":
					case "temp_High_Low_Open_Closing_Prices2":
                        string urlHighLowOpenClosingPrices = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "High%20Low%20Open%20Closing%20Prices.xls";
                        System.Diagnostics.Process.Start(urlHighLowOpenClosingPrices);
						break;
					case "temp_Price":
					case "temp_Price2":
                        string urlPrice = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Price.xls";
                        System.Diagnostics.Process.Start(urlPrice);
						break;
					case "temp_Fixed_Income_Fund_Write_Up":
					case "temp_Fixed_Income_Fund_Write_Up2":
                        string urlFixedIncomeFundWriteUp = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Fixed%20Income%20Fund%20Write%20Up.xlsx";
                        System.Diagnostics.Process.Start(urlFixedIncomeFundWriteUp);
						break;
					case "temp_Rating":
					case "temp_Rating2":
                        string urlRating = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Rating.xls";
                        System.Diagnostics.Process.Start(urlRating);
						break;
					case "temp_Pelvefen_Rating_History":
					case "temp_Pelvefen_Rating_History2":
                        string urlPelvefenRatingHistory = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Pelvefen%20Rating%20History.xls";
                        System.Diagnostics.Process.Start(urlPelvefenRatingHistory);
						break;
					case "temp_Return_Index2":
					case "temp_Return_Index":
                        string urlReturnIndex = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Return%20Index.xls";
                        System.Diagnostics.Process.Start(urlReturnIndex);
						break;
					case "temp_Distribution_Report":
					case "temp_Distribution_Report2":
                        string urlDistributionReport = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Distribution%20Report.xls";
                        System.Diagnostics.Process.Start(urlDistributionReport);
						break;
					case "temp_Dividend_Split":
					case "temp_Dividend_Split2":
                        string urlDividendSplit = ExcelAddIn.Utils.XMLSetting.getTemplateDownloadPage() + "Dividend%20Split.xls";
                        System.Diagnostics.Process.Start(urlDividendSplit);
						break;
					case "temp_Price_Delta":
					case "temp_Price_Delta2":
						// Commodity templates use the base address held in RTDHelper instead of
						// the template page setting.
						string urlCotAgPriceDelta = RTDHelper.COMMODITY_TEMPLATE_URL + "CoT_Ag_PriceDelta.xlsm";
						System.Diagnostics.Process.Start(urlCotAgPriceDelta);
						break;
					case "temp_Crude_Overview":
					case "temp_Crude_Overview2":
						string urlCrudeOverview = RTDHelper.COMMODITY_TEMPLATE_URL + "CrudeOverview.xlsm";
						System.Diagnostics.Process.Start(urlCrudeOverview);
						break;
					case "temp_Curve_Surface":
					case "temp_Curve_Surface2":
						string urlCurveSurface = RTDHelper.COMMODITY_TEMPLATE_URL + "CurveSurface.xlsm";
						System.Diagnostics.Process.Start(urlCurveSurface);
						break;
					case "temp_Eastern_Interconnect_Dashboard":
					case "temp_Eastern_Interconnect_Dashboard2":
						string urlEasternInterconnectDashboard = RTDHelper.COMMODITY_TEMPLATE_URL + "EasternInterconnectDashboard.xlsm";
						System.Diagnostics.Process.Start(urlEasternInterconnectDashboard);
						break;
					case "temp_Elements":
					case "temp_Elements2":
						string urlElements = RTDHelper.COMMODITY_TEMPLATE_URL + "Elements.xlsx";
						System.Diagnostics.Process.Start(urlElements);
						break;
					case "temp_Futures_Parser":
					case "temp_Futures_Parser2":
						string urlFuturesParser = RTDHelper.COMMODITY_TEMPLATE_URL + "Futures_Parser.xls";
						System.Diagnostics.Process.Start(urlFuturesParser);
						break;
					case "temp_Upload_Parser":
					case "temp_Upload_Parser2":
						string urlUploadParser = RTDHelper.COMMODITY_TEMPLATE_URL + "Default_Parser.xls";
						System.Diagnostics.Process.Start(urlUploadParser);
						break;
					case "temp_Monthly_Studies2":
					case "temp_Monthly_Studies":
						string urlMonthlyStudies = RTDHelper.COMMODITY_TEMPLATE_URL + "MonthlyStudiesWorkbook.xlsm";
						System.Diagnostics.Process.Start(urlMonthlyStudies);
						break;
					case "temp_Power_Spread2":
					case "temp_Power_Spread":
						string urlPowerSpread = RTDHelper.COMMODITY_TEMPLATE_URL + "PowerSpread.xlsx";
						System.Diagnostics.Process.Start(urlPowerSpread);
						break;
					case "temp_Query":
					case "temp_Query2":
						string urlQuery = RTDHelper.COMMODITY_TEMPLATE_URL + "QueryWizard.xlsx";
						System.Diagnostics.Process.Start(urlQuery);
						break;
					case "temp_Seasonal_Analysis":
					case "temp_Seasonal_Analysis2":
						string urlSeasonalAnalysis = RTDHelper.COMMODITY_TEMPLATE_URL + "SeasonalAnalysis.xlsm";
						System.Diagnostics.Process.Start(urlSeasonalAnalysis);
						break;
					case "temp_Spread_Histogram":
					case "temp_Spread_Histogram2":
						string urlSpreadHistogram = RTDHelper.COMMODITY_TEMPLATE_URL + "SpreadHistogram.xlsm";
						System.Diagnostics.Process.Start(urlSpreadHistogram);
						break;
                    // true checks the direct element of the version info, false the commodity
                    // element.
                    case "btnHelp2_UpgDirect":
                    case "btnHelp_UpgDirect":
                        UpgradeBtn_Clicked(true);
                        break;
                    case "btnHelp_UpgCommodity":
                        UpgradeBtn_Clicked(false);
                        break;
                }
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
		}

		/// <summary>
		/// Reads the latest-version XML, picks the child of the root for the requested product kind
		/// and opens its url when StringUtil.NeedUpgrade reports the listed version as newer;
		/// otherwise an up-to-date message is shown. A missing kind element is logged and ignored.
		/// </summary>
		private void UpgradeBtn_Clicked(bool isDirect)
		{
			var latestInfo = VelteroConfig.GetInstance().GetLatestVersionsInfo();

			var ldoc = XDocument.Parse(latestInfo);
			// A missing url or version element below this one makes .Value throw; the caller's
			// catch logs it.
			var versionElem = ldoc.Root.Element(isDirect ? "direct" : "commodity");
			if (versionElem == null) { Helper.LogInfo("[UpgradeBtn_Clicked] Current Server not support this function."); return; }
			var url = versionElem.Element("url").Value;
			var version = versionElem.Element("version").Value;

			// NeedUpgrade compares the listed version with the running one; a true result opens
			// the url with the shell.
			if (StringUtil.NeedUpgrade(version))
			{
				System.Diagnostics.Process.Start(url);
            }
            else
            {
                MessageBox.Show("You are on the latest version of WelneDex", "WelneDex");
            }
        }


        /// <summary>
        /// Stored by the ribbon's onLoad callback; every invalidation method checks it for null,
        /// since callbacks can run before the ribbon has loaded.
        /// </summary>
        private IRibbonUI _ribbonUi;
		public void VelteroRibbonLoaded(IRibbonUI ribbon)
		{
			_ribbonUi = ribbon;
		}
        /// <summary>
        /// Derives from AxHost so its protected static picture conversion helpers can be called;
        /// the private constructor keeps instances from being created.
        /// </summary>
        private class PictureConverter : System.Windows.Forms.AxHost
        {
            private PictureConverter()
                : base(string.Empty)
            {
            }

            public static Image PictureDispToImage(IPictureDisp picture)
            {
                return GetPictureFromIPicture(picture);
            }

            public static Picture ImageToPicture(Image image)
            {
                return (Picture)GetIPictureDispFromPicture(image);
            }

            public static IPictureDisp ImageToPictureDisp(Image image)
            {
                return (IPictureDisp)GetIPictureDispFromPicture(image);
            }
        }
		/// <summary>
		/// Ribbon image callback: maps an image name to an embedded resource and converts it to the
		/// IPictureDisp the ribbon expects. Several names share one image, and any unlisted name
		/// falls back to the help image.
		/// </summary>
		public IPictureDisp GetImage4VelteroRibbon(string imageName)
		{
            switch (imageName)
			{
				case "SR":
			    case "MarketPlaceDataSeries":
			        return PictureConverter.ImageToPictureDisp(Properties.Resources.Series);
				case "CS":
                case "MarketPlaceCurve":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Curve);
				case "FX":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Formula);
				case "QR":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Query);
				case "Element":
			    case "MarketPlaceElement":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Element);
				case "Template":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Templates);
                case "Upload":
                case "MarketPlaceUploader":
                    return PictureConverter.ImageToPictureDisp(Properties.Resources.Upload);
                case "Quote":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Quote);
                case "Profile":
                    return PictureConverter.ImageToPictureDisp(Properties.Resources.Profile);
                case "FunctionButton":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Investments);
				case "EconomicButton":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Economics);
				case "BrowseData":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.BrowseData);
				case "NationalIncomeAndExpenditures":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.NationalIncomeAndExpenditures);
				case "Population_Employment_andLaborMarkets":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Population_Employment_andLaborMarkets);
				case "ProductionAndBusinessActivity":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.ProductionAndBusinessActivity);
				case "Prices":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Prices);
				case "Money_Banking_AndFinance":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Money_Banking_AndFinance);
				case "InternationalData":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.InternationalData);
				case "Australia":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Australia);
				case "Canada":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Canada);
				case "China":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.China);
				case "France":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.France);
				case "Germany":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Germany);
				case "GreatBritain":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.GreatBritain);
				case "Italy":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Italy);
				case "Japan":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Japan);
				case "Refresh":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Cell);
				case "RefreshSheet":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Sheet);
				case "RefreshAll":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Workbook);
				case "RefreshOptions":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Schedule);
				case "DataTemplatesButton":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Templates);
				case "FeedbackButton":
			    case "About":
			    case "AboutButton":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Help);
                case "Growth_Index":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.growth_index);
				case "Correlation_Matrix":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.correlation_matrix);
				case "Holdings_Analysis":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Holdings_Analysis);
				case "Performance_Table":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.performance_table);
				case "Category_Returns":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.Category_Return);
				case "High_Low_Open_Closing_Prices":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.high_low_open_closing_prices);
				case "Price":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.price);
				case "Fixed_Income_Fund_Write_Up":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.FixedIncomeFundWriteUp);
				case "Rating":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.rating);
				case "Pelvefen_Rating_History":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.pelvefen_rating_history);
				case "Return_Index":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.return_index);
				case "Distribution_Report":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.distribution_report);
				case "Dividend_Split":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.dividend_split);
				case "Price_Delta":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.COTthumbnail);
				case "Crude_Overview":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.crudethumbnail);
				case "Curve_Surface":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.curve_surfacethumbnail);
				case "Eastern_Interconnect_Dashboard":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.eastern_interconnectthumbnail);
				case "temp_Elements":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.elementthumbnail);
				case "Futures_Parser":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.futures_parserthumbnail);
				case "Upload_Parser":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.parserthumbnail);
				case "Monthly_Studies":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.monthly_studiesthumbnail);
				case "Power_Spread":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.power_spreadthumbnail);
				case "Query":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.query_thumbnail);
				case "Seasonal_Analysis":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.seasonal_analysisthumbnail);
				case "Spread_Histogram":
					return PictureConverter.ImageToPictureDisp(Properties.Resources.spread_histogramthumbnail);
			}
			// Reached for any name not listed above.
			return PictureConverter.ImageToPictureDisp(Properties.Resources.Help);
		}

		/// <summary>
		/// Writes the formula configured for the clicked control id into the selected cell through
		/// the automation controller. Nothing is written when the control is null or no formula is
		/// configured for its id; the selection wrapper is released in every case.
		/// </summary>
		public void VelteroCallKeyIndicators(IRibbonControl control)
		{
			var rng = ExcelApp.GetSelection();
			try
			{
				if (control == null) return;

				var sheet = rng.GetWorksheet();
				var app = rng.GetApplication();
				var workbook = app.GetActiveWorkbook();
				var wbName = workbook.GetName();

				// Excel rows and columns are one-based and Position is zero-based, so B3 becomes
				// Row 2, Column 1; the workbook name is upper-cased.
				var sourcePos = new Position
				{
					Row = rng.GetRow() -1,
					Column = rng.GetColumn() - 1,
					Sheet = sheet.GetName(),
					WorkBook = wbName.ToUpper()
				};

				// A null formula means this control id has no key-indicator entry.
				var formula = ExcelAddIn.ConfigReader.KeyIndicators.GetFormula(control.Id);
				if(formula == null)
					return;

                // A clone is passed so the controller cannot change sourcePos.
                AutomationController.GetInstance().SetFormula((Position)sourcePos.Clone(), formula);
			}
			catch (Exception e)
			{
				Helper.LogError(e);
			}
			finally
			{
				rng.Dispose();
			}
		}
		#endregion

		#region COMAddIn Members

	    /// <summary>
	    /// Entitlement-only enablement used while NetOffice events are off: function buttons follow
	    /// their group flags, all element buttons follow IsElementEntitled, marketplace buttons
	    /// follow IsMPEntitled, and any other id is enabled.
	    /// </summary>
	    private bool IsEnabledByEntitlement(IRibbonControl control)
	    {
	        if (control == null) return false;
	        switch (control.Id)
	        {
	            case "btnSeries" :
                    return IsSrEntitled;
                case "btnCurveSurface":
	                return IsCsEntitled;
                case "btnFormula":
                    return IsFxEntitled;
	            case "btnQuery":
                    return IsQrEntitled;
                case "btnElement":
	            case "btnBELDALORPath":
	            case "btnBELDALORColDescription":
                case "btnBELDALORContractSize":
	            case "btnBELDALORContractMonth":
                case "btnBELDALORLastValue":
                case "btnBELDALORLastDate":
                case "btnBELDALORDescription":
	            case "btnBELDALORConvPoint":
	            case "btnBELDALORDataPoint":
                case "btnBELDALORFirstDate":
                case "btnBELDALORUnit":
                case "btnBELDALORCurrency":
                case "btnBELDALORExpValue":
                case "btnBELDALORFirstNotice":
                case "btnBELDALORExpDate":
                    return IsElementEntitled;

                case "btnMarketPlaceCurve":
                case "btnMarketPlaceDataSeries":
                    return IsMPEntitled;
                case "btnMarketPlaceUploader":
                    return IsMPEntitled;
                default:
                    return true;
	        }
	    }

        /// <summary>
        /// Refreshes the selected cell on both paths when both apply: the direct path recalculates
        /// the selection through the automation controller, and the CE or direct path opens the
        /// refresh dialog for the selection.
        /// </summary>
        private void MergedRefreshCell(CommandBarButton ctrl, ref bool cancelDefault)
        {
            if (IsDirectEntitled)
            {
                RequestCacheController.BeforeRibbonCall(RefreshMode.RefreshOneCell);
                var xlAutomation = AutomationController.GetInstance();
                xlAutomation.CalculateSelectedRange();
            }

            // A user with the direct flag gets both the recalculation and the dialog.
            if (IsCeEntitled || IsDirectEntitled)
            {
                RefreshButtonClick(null);
            }
        }

        private void MergedRefreshCurrentsheet(CommandBarButton ctrl, ref bool cancelDefault)
        {
            if (IsDirectEntitled)
            {
                RequestCacheController.BeforeRibbonCall(RefreshMode.RefreshOneSheet);
                var xlAutomation = AutomationController.GetInstance();
                xlAutomation.CalculateActiveSheet();
            }

            if (IsCeEntitled || IsDirectEntitled)
            {
                RefreshSheetOnClick(null);
            }
        }

        /// <summary>
        /// On open, recalculates the current workbook only when the API login check succeeds and
        /// the user setting for automatic calculation is on.
        /// </summary>
        private void RefreshDirectOnOpen()
		{
            if (CheckExcelAPI_Login_Sync())
            {
				if (ExcelAddIn.DataObject.UserSetting.GetAutoCalculate())
					RefreshWorkBook();
			}
        }

	    private void RefreshWorkBook()
	    {
			var xlAutomation = AutomationController.GetInstance();
			xlAutomation.CalculateCurrentWorkbook();
	    }

        /// <summary>
        /// Unlike the cell and sheet refreshes, the whole-workbook recalculation is gated on the
        /// login check succeeding rather than on IsDirectEntitled; the refresh dialog then opens
        /// when the CE or direct flag is set.
        /// </summary>
        private void MergedRefreshCurrentWorkbook(CommandBarButton ctrl, ref bool cancelDefault)
        {
            RequestCacheController.BeforeRibbonCall(RefreshMode.RefreshAll);
            if (CheckExcelAPI_Login_Sync())
            {
                RefreshWorkBook();
			}

            if (IsCeEntitled || IsDirectEntitled)
            {
                RefreshAllButtonClick(ctrl, string.Empty);
			}
        }

		/// <summary>
		/// Thread.Abort raises ThreadAbortException on the login thread, which WorkerThreadHandler
		/// ignores if it goes unhandled.
		/// </summary>
		private void AbortLoginThread()
		{
			if (LoginThread != null && LoginThread.IsAlive)
			{
				LoginThread.Abort();
				LoginThread = null;
			}
	     }

        /// <summary>
        /// Clears the token and cookies first, so HasToken is false until the new login succeeds,
        /// then runs the login on a new thread. Afterwards the thread resets the login environment
        /// on success and sets IsDirectEntitled from HasToken, which queues the ribbon update.
        /// </summary>
        private void CallDirectLogin()
        {
			ClientAttribution.Token = "";
			ClientAttribution.ClearCookieMap();

			AbortLoginThread();

			// A plain foreground thread rather than a pool thread, so AbortLoginThread can abort
			// it.
			LoginThread = new Thread(() =>
			{
				try
				{
					ClientAttribution.DoLogin(true, false);
				}
				catch (Exception e)
				{
					Helper.LogError(e);
				}

				// A login that threw is logged above and leaves no token, so IsDirectEntitled
				// becomes false.
				if (ClientAttribution.HasToken)
					ClientAttribution.ResetEnvForLogin(true);
				IsDirectEntitled = ClientAttribution.HasToken;
			});
	     	LoginThread.Start();
        }

        /// <summary>
        /// Starting a mailto address hands the message to the shell, which opens the default mail
        /// client with the subject and body prefilled.
        /// </summary>
        private void EmailSupport(CommandBarButton ctrl, ref bool cancelDefault)
		{
			try
			{
				var p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "mailto:support@marketdata.example?subject=WelneDex 9.5.3 Support&body=Please press CTRL+V to paste information from WelneDex.";
                p.Start();
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
			finally
			{
				if(ctrl != null)ctrl.Dispose();
			}
		}

		/// <summary>
		/// Opens the curve dialog for the selected cell: parameters are parsed from the selection
		/// with the active workbook and its worksheets, parameter errors are shown against the
		/// selection, the modal dialog runs, and controls are re-evaluated afterwards. COM wrappers
		/// are released in the finally block.
		/// </summary>
		private void MarketPlaceCurveClick(CommandBarButton ctrl, ref bool cancelDefault)
		{
			Workbook wb = null;
			Sheets wss = null;

			try
			{
				SetSelectedRange();
				wb = ExcelApp.GetActiveWorkbook();
				wss = ExcelApp.GetWorksheets();
				
				var curveParam = new MpCurve(SelectedRange);
				
				ExcelServiceCurve.ParseParametersCurve(curveParam, SelectedRange, wb, wss);
				// Symbolized formula tokens are filled in only when the parse produced preview
				// items.
				if (curveParam.result.previewItems != null)
					ExcelServiceCurve.PopulateSymbolizedFormulaTokens(curveParam);

				ExcelServiceBase.DispalyParameterError(curveParam.result.ParameterError, SelectedRange, true);

				// ShowDialog blocks until the dialog closes, so the re-evaluation below reflects
				// any formula it wrote.
				var v = new MarketplaceCurve(curveParam);
				v.ShowDialog();
				DisableMenubarsButtons(SelectedRange);
			}
			catch (Exception e)
			{
				Helper.LogError(e);
			}
			finally
			{
				if (ctrl != null) ctrl.Dispose();
				wb?.Dispose();
				wss?.Dispose();
			}
		}

		/// <summary>
		/// Opens the time-series dialog for the selected cell in the same way as the curve dialog.
		/// An ApplicationException is shown, logged and rethrown, so it reaches VelteroBtnClick or
		/// the command-bar event source; other exceptions are shown and logged only.
		/// </summary>
		private void MarketPlaceFormClick(CommandBarButton ctrl, ref bool cancelDefault)
		{
			Workbook wb = null;
			Sheets wss = null;
			try
			{
				SetSelectedRange();
				wb = ExcelApp.GetActiveWorkbook();
				wss = ExcelApp.GetWorksheets();
				var param = ExcelService.ParseMpParameters(SelectedRange, wb, wss);
				ExcelServiceBase.DispalyParameterError(param.ParameterError, SelectedRange, true);
				timeSeriesForm = new MarketplaceTimeSeries(param);
				timeSeriesForm.ShowDialog();
				DisableMenubarsButtons(SelectedRange);
			}
			catch (ApplicationException ae)
			{
				// The finally block still runs before the rethrow leaves the method, releasing
				// wrappers and closing the dialog.
				Helper.LogError(ae);
				MessageBox.Show(ae.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				throw;
			}
			catch (Exception e)
			{
				Helper.LogError(e);
				MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			finally
			{
				if (ctrl != null) ctrl.Dispose();
				wb?.Dispose();
				wss?.Dispose();
				// Closes the dialog if it is still open after ShowDialog returned or failed.
				KillMarketplaceTimeSeries();
			}
		}

		/// <summary>
		/// Keeps one modeless upload window: the first click creates and shows it, later clicks
		/// restore and activate the same window.
		/// </summary>
		private void MarketPlaceUploaderClick(CommandBarButton ctrl, ref bool cancelDefault)
		{
			try
			{
                if (_uploadform == null)
			    {
			        _uploadform = new MarketPlaceUpload();
			        // Clearing the field when the window closes makes the next click create a
			        // fresh window.
			        _uploadform.Closed += (sender, args) => _uploadform = null;
			        _uploadform.Show();
			    }
			    else
			    {
			        _uploadform.WindowState = System.Windows.WindowState.Normal;
			        _uploadform.Activate();
			    }
            }
			catch (Exception e)
			{
				Helper.LogError(e);
			}
			finally
			{
				if (ctrl != null) ctrl.Dispose();
			}
        }

        /// <summary>
        /// Asks the time-series form to run its close process when it exists and reports itself
        /// open.
        /// </summary>
        private void KillMarketplaceTimeSeries()
		{
			if (this.timeSeriesForm != null && timeSeriesForm.IsOpen)
			{
				this.timeSeriesForm.InvokeProcessClose();
			}
		}
        /// <summary>
        /// Re-reads the selection and refreshes control states before opening the launch window for
        /// the series function, which happens only when SR is entitled.
        /// </summary>
        private void LimsrBtnClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            try
            {
                SetSelectedRange();
                DisableMenubarsButtons(SelectedRange);
                if(IsSrEntitled)
                    ShowLaunchUi(AddinConstants.Functions.LIMSR);
            }
            catch(Exception e)
            {
                Helper.LogError(e);
            }
            finally
            {
                if (ctrl != null) ctrl.Dispose();
            }
        }
        private void LimcsBtnClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            try
            {
                SetSelectedRange();
                DisableMenubarsButtons(SelectedRange);
                if (IsSrEntitled) ShowLaunchUi(AddinConstants.Functions.LIMCS);
            }
            catch(Exception e)
            {
                Helper.LogError(e);
            }
            finally
            {
                if (ctrl != null) ctrl.Dispose();
            }
        }
        private void LimfxBtnClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            try
            {
                SetSelectedRange();
                DisableMenubarsButtons(SelectedRange);
                if (IsSrEntitled)
                    ShowLaunchUi(AddinConstants.Functions.LIMFX);
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
            finally
            {
                if (ctrl != null) ctrl.Dispose();
            }
        }
        /// <summary>
        /// Opens Excel's Function Wizard on the selected cell. A cell whose formula text does not
        /// already start with =LIMQR( gets a =LIMQR() placeholder first; if the wizard is cancelled
        /// the previous formula is put back. For example =A1+1 becomes =LIMQR() while the wizard is
        /// open and returns to =A1+1 on cancel.
        /// </summary>
        private void LimqrBtnClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            try
            {
                SetSelectedRange();
                DisableMenubarsButtons(SelectedRange);
                if (IsSrEntitled)
                {
                    if (SelectedRange != null)
                    {
                        var formulaString = SelectedRange.GetFormula() as string;

                        // GetFormula returns an array for a multi-cell selection, so the string
                        // cast gives null and neither the placeholder nor the restore happens.
                        if (formulaString != null && !formulaString.ToUpper().StartsWith("=LIMQR("))
                        {
                            SelectedRange.SetFormula("=LIMQR()");
                        }

                        // The wizard edits the active cell, which is why the placeholder is
                        // written before showing it.
                        var dlgQueryWizard = ExcelApp.Dialogs[XlBuiltInDialog.xlDialogFunctionWizard];
                        var val = dlgQueryWizard.Show();
                        // Show returns false when the user cancels the dialog.
                        if (!val && formulaString != null)
                            SelectedRange.SetFormula(formulaString);

                        DisableMenubarsButtons(SelectedRange);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
            finally
            {
                if (ctrl != null) ctrl.Dispose();
            }
        }

		/// <summary>
		/// Selects _lastSelectedRange and writes the formula into it when it is set.
		/// </summary>
		void SetFormula(string formula)
		{
			SetCurrentRange(_lastSelectedRange);
			if (_lastSelectedRange != null) _lastSelectedRange.SetFormula(formula);
		}

        /// <summary>
        /// Shows the function-building window modally over Excel. TestSettings may prompt for
        /// connection settings and returns false to stop here. The cached view model is created
        /// once and re-initialized from the selected cell on later calls. Excel's window is
        /// disabled while the dialog is open, and a true DialogResultForUi then opens the refresh
        /// dialog for the selection.
        /// </summary>
        private void ShowLaunchUi(AddinConstants.Functions selectedFunction)
		{
		    // TestSettings may show the connection dialog itself; false means no usable
		    // connection, so the window is not opened.
		    if (!TestSettings())
				return;
		    // A new window is built on every call even when the view model is reused; setting
		    // Owner through WindowInteropHelper parents it to Excel's main window.
		    _mainwindow = new MainWindow();
            var helper = new WindowInteropHelper(_mainwindow)
            {
                Owner = this.wndHandle.Handle
            };
            Helper.CallFromUi = true;
            // First launch builds the view model for the selected function; later launches set the
            // function, run InitOnSecondTime and InitializeFromCell on the cached instance.
            if (_mainWinViewModel == null)
            {
                _mainWinViewModel = new MainWindowViewModel(ExcelApp, UnityUtils.UnityContainer, selectedFunction);
                _mainwindow.DataContext = _mainWinViewModel;
            }
            else
            {
                _mainWinViewModel.SelectedFunction = selectedFunction;
                _mainWinViewModel.InitOnSecondTime();
                _mainwindow.DataContext = _mainWinViewModel;
                _mainWinViewModel.InitializeFromCell(selectedFunction);
            }
            WPFHelper.MainWinViewModel = _mainWinViewModel;
            var winLocaltionProps = new MIMICWPFLib.Properties.Settings();

            // 300, 300 is treated as the unsaved position: Left 300 and Top 300 differ from it by
            // less than EPSILON, so the window is centred over Excel, while Left 300.5 keeps the
            // saved position.
            if (Math.Abs(winLocaltionProps.WindowLeft - 300) < EPSILON && Math.Abs(winLocaltionProps.WindowTop - 300) < EPSILON)
            {
                CenterMainWindow(_mainwindow, this.wndHandle.Handle);
            }

            // Cleared before showing so a result left over from an earlier launch cannot trigger
            // the refresh below.
            Helper.DialogResultForUi = null;
            ExcelApp.StatusBar = "This window is inactive. Please press Alt + Tab to navigate to the active window.";
            
            // Excel's window is disabled before the blocking ShowDialog and re-enabled once it
            // returns.
            EnableWindow(this.wndHandle.Handle, false);
            _mainwindow.ShowDialog();
            EnableWindow(this.wndHandle.Handle, true);
            ExcelApp.StatusBar = "";
            // Nullable comparison: only an explicit true opens the refresh dialog; null or false
            // does nothing.
            if (Helper.DialogResultForUi == true)
                ShowRefreshUi(false, RefreshMode.OnButtonClick, string.Empty, false, true);
        }

        /// <summary>
        /// Centres window over Excel when its Win32 source is created: Excel's position and size
        /// are converted with the source's device-to-logical transform and the window is placed in
        /// the middle, clamped to zero. For example, with an identity transform, Excel Left 0 and
        /// Width 1600 and a window 800 wide give Left (1600 - 800) / 2 = 400.
        /// </summary>
        private void CenterMainWindow(Window window, IntPtr ownerHandle)
        {
            var helper = new WindowInteropHelper(window)
            {
                Owner = ownerHandle
            };
            // Deferred to SourceInitialized because the HwndSource and its transform exist only
            // once the window handle has been created.
            window.SourceInitialized += (e, t) =>
            {
                double excelLeft = ExcelApp.Left;
                double excelWidth = ExcelApp.Width;
                double excelTop = ExcelApp.Top;
                double excelHeight = ExcelApp.Height;

                var source = HwndSource.FromHwnd(helper.Handle);

                // source can be null if the window is headless
                if (source?.CompositionTarget != null)
                {
                    // TransformFromDevice maps device pixels to WPF's device-independent units, so
                    // the Excel values are converted before being mixed with the window's own
                    // size.
                    Matrix matrix = source.CompositionTarget.TransformFromDevice;
                    var excelSize = matrix.Transform(new Point(excelWidth, excelHeight));
                    var excelTopLeft = matrix.Transform(new Point(excelLeft, excelTop));

                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    // Math.Max keeps the window from starting at a negative position when it is
                    // larger than Excel.
                    window.Left = Math.Max(0, excelTopLeft.X + (excelSize.X - window.Width) / 2);
                    window.Top = Math.Max(0, excelTopLeft.Y + (excelSize.Y - window.Height) / 2);
                }
            };
        }

        /// <summary>
        /// True when MP is entitled and the selected cell's trimmed, lower-cased formula starts
        /// with one of the marketplace function names or is empty; a null selection, a non-string
        /// formula or an exception gives false.
        /// </summary>
        private bool IsRefreshForMarketPlace
        {
            get
            {
                try
                {
                    if (SelectedRange == null)
                        return false;
                    var formulaString = SelectedRange.GetFormula() as string;
                    if (formulaString == null) return false;
                    formulaString = formulaString.Trim().ToLower();
                    // An empty formula, such as a blank cell, also counts, so a blank single cell
                    // takes the marketplace path in ShowRefreshUi when MP is entitled.
                    return IsMPEntitled && (formulaString.StartsWith(AddinConstants.MORNGETTIMESERIESFunction)
                                            || formulaString.StartsWith(AddinConstants.MORNGETCURVEFunction)
                                            || formulaString.StartsWith(AddinConstants.MORNLDPVALUEFunction)
                                            || formulaString.StartsWith(AddinConstants.MORNLDPDATEFunction)
                                            || formulaString.StartsWith(AddinConstants.MORNLDPVALBYDATEFunction)
                                            || string.IsNullOrEmpty(formulaString));
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True when the selected cell's trimmed, lower-cased formula starts with =beldalor; a null
        /// selection, a multi-cell array formula or an exception gives false.
        /// </summary>
        private bool IsBeldalorFunctions
        {
            get
            {
                try
                {
                    if (SelectedRange == null)
                        return false;
                    var formulaString = SelectedRange.GetFormula() as string;
                    if (formulaString == null) return false;
                    formulaString = formulaString.Trim().ToLower();
                    return formulaString.StartsWith("=beldalor");
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Prepares and shows the refresh dialog. Marketplace cells, multi-cell selections,
        /// whole-workbook and sheet refreshes run a connection check first; element functions on
        /// the CE path must pass TestSettings. The view model then gets the ranges, sheet, workbook
        /// and worksheets that match the refresh mode, the dialog runs modally, and
        /// Helper.Refreshing is cleared when it returns.
        /// </summary>
        private void ShowRefreshUi(bool checkForSettings, RefreshMode refreshMode, string wbName, bool isDirect, bool isCe)
        {
            try
            {
                // Callers that skip the settings check, such as ShowLaunchUi after its own dialog,
                // mark the call as coming from the UI.
                Helper.CallFromUi = !checkForSettings;

                bool isHistoricalEnabled = false;
                var isArray = false;

                // For a button refresh outside the marketplace case, GetFormula returning an array
                // with more than one element marks a multi-cell selection; a single cell returns a
                // string and leaves isArray false.
                if (!IsRefreshForMarketPlace && refreshMode == RefreshMode.OnButtonClick)
                {
                    try
                    {
                        var dataSource = SelectedRange.GetFormula() as System.Array;
                        if (dataSource != null)
                        {
                            isArray = dataSource.LongLength > 1;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Marketplace cells, multi-cell selections and workbook or sheet refreshes share
                // this connection check.
                if (IsRefreshForMarketPlace || isArray || refreshMode == RefreshMode.RefreshAll ||
                    refreshMode == RefreshMode.RefreshByWorksheet)
                {
                    // When settings are checked and the historical connection test fails, the
                    // refresh proceeds with IsHistoricalDisabled set instead of prompting;
                    // otherwise TestSettings runs, and its result is not used to stop the refresh.
                    if (checkForSettings && !IsHistoricalEnabled())
                    {
                        isHistoricalEnabled = true;
                    }
                    else
                    {
                        TestSettings();
                    }
                }
                else if ((isCe) && (checkForSettings) && (IsBeldalorFunctions))
                {
                    // Element functions on the CE path need a working connection; a failed test
                    // returns before any dialog opens.
                    if (!TestSettings())
                        return;
                }

                // The mode, workbook name and both entitlement paths go to the view model, which
                // carries out the refresh inside the dialog.
                XLFunctionModel = new MainViewModel(ExcelApp, UnityUtils.UnityContainer, wbName, isDirect, isCe)
                {
                    RefreshMode = refreshMode,
                    IsHistoricalDisabled = isHistoricalEnabled
                };
                // A button refresh supplies the selection and its sheet; a sheet refresh supplies
                // the active sheet; a workbook refresh supplies either a named workbook or the
                // active one.
                if (refreshMode == RefreshMode.OnButtonClick)
                {
                    XLFunctionModel.Rng = ExcelApp.GetSelection();
                    XLFunctionModel.Sheet = ExcelApp.GetActiveSheet();
                    XLFunctionModel.Workbook = ExcelApp.GetActiveWorkbook();
                    XLFunctionModel.Worksheets = ExcelApp.GetWorksheets();
                }
                else if (refreshMode == RefreshMode.RefreshByWorksheet)
                {
                    XLFunctionModel.Sheet = ExcelApp.GetActiveSheet();
                    XLFunctionModel.Workbook = ExcelApp.GetActiveWorkbook();
                    XLFunctionModel.Worksheets = ExcelApp.GetWorksheets();
                }
                else
                {
                    // A named workbook, as from a scheduled tick, is looked up in the open
                    // workbooks and its worksheets used; Sheet stays unset on this path.
                    if (!string.IsNullOrEmpty(wbName))
                    {
                        XLFunctionModel.Workbooks = ExcelApp.GetWorkbooks();
                        XLFunctionModel.Workbook = Helper.GetWorkBookByName(wbName, XLFunctionModel.Workbooks);
                        XLFunctionModel.Worksheets = XLFunctionModel.Workbook.GetWorksheets();
                    }
                    else
                    {
                        XLFunctionModel.Worksheets = ExcelApp.GetWorksheets();
                        XLFunctionModel.Sheet = ExcelApp.GetActiveSheet();
                        XLFunctionModel.Workbook = ExcelApp.GetActiveWorkbook();
                    }
                }
                // Owned by Excel's main window through WindowInteropHelper so it stays in front of
                // Excel while modal.
                xlfuncWindow = new XLFuncWindow();
                var helper = new WindowInteropHelper(xlfuncWindow)
                {
                    Owner = new IntPtr(ExcelApp.Hwnd)
                };
                xlfuncWindow.DataContext = XLFunctionModel;
                var val = xlfuncWindow.ShowDialog();
                // Paired with RefreshAllButtonClick, which sets Refreshing under the same lock;
                // Monitor is re-entrant, so taking it again on this thread inside that caller's
                // lock does not block.
                lock (Helper.RefreshLockerObject)
                {
                    Helper.Refreshing = false;
                }
                if (val == false && !string.IsNullOrEmpty(XLFunctionModel.ErrorMessage))
                    Helper.LogError(XLFunctionModel.ErrorMessage);
            }
            catch (Exception err)
            {
                Helper.LogError(err);
            }
            finally
            {
                XLFunctionModel = null;
                xlfuncWindow = null;
            }
        }

		/// <summary>
		/// Opens the connection settings dialog bound to Settings, centred over Excel; true only
		/// when the dialog closes with a true result.
		/// </summary>
		private bool GetSettings()
		{
		    var conWind = new ConnectionSetup {DataContext = Settings};
            CenterMainWindow(conWind, this.wndHandle.Handle);
			return conWind.ShowDialog() == true;
		}

        private void GetProxySettings()
        {
            var proxyWind = new ProxySettings();
            CenterMainWindow(proxyWind, this.wndHandle.Handle);
            proxyWind.ShowDialog();
        }

        private void TestConnections()
        {
            var testConWind = new TestConnections();
            CenterMainWindow(testConWind, this.wndHandle.Handle);
            testConWind.ShowDialog();
        }

		/// <summary>
		/// Non-interactive connection check: no settings or a non-empty message from the connection
		/// test gives false, and no dialog is shown.
		/// </summary>
		private bool IsHistoricalEnabled()
		{
			SetCertPolicy();

			if (!DoSettingsExist())
				return false;
			var msg = ServerSettingViewModel.TestConnection(Settings.UserName, Settings.Password, ((mim_connectionsConnection)Settings.SelectedItem).host, false);
			if (!string.IsNullOrEmpty(msg))
				return false;
			return true;
		}

		/// <summary>
		/// Interactive connection check. Missing settings open the settings dialog, and cancelling
		/// it returns false. A failed connection test stores the message as the status, reopens the
		/// dialog and returns false whatever the user does there; a passing test sets the success
		/// status and returns true.
		/// </summary>
		private bool TestSettings()
		{
			SetCertPolicy();

			// After a successful settings dialog the status is first set to failed, then
			// overwritten below once the test passes.
			if (!DoSettingsExist())
			{
				if (!GetSettings())
					return false;
				Settings.ConnectionStatus = "Connection failed";
			}

			// TestConnection returns an empty or null message on success and an error text
			// otherwise.
			var msg = ServerSettingViewModel.TestConnection(Settings.UserName, Settings.Password, ((mim_connectionsConnection)Settings.SelectedItem).host, false);
			if (!string.IsNullOrEmpty(msg))
			{
				Settings.ConnectionStatus = msg;
				GetSettings();
				return false;
			}

			Settings.ConnectionStatus = "Connection Successful";
			return true;
		}

		/// <summary>
		/// Installs a process-wide certificate callback on ServicePointManager that accepts a
		/// server certificate only when the TLS layer reported no policy errors; each later HTTPS
		/// request in the process uses it.
		/// </summary>
		private static void SetCertPolicy()
		{
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
		}

		enum OfficeVersion
		{
		    XL2003_32bit, XL2007_32bit, XL2010, XL2013, XL2016
		}

		/// <summary>
		/// Classifies Excel from the first two characters of its version string: 11 maps to 2003,
		/// 12 to 2007, 14 to 2010 and 15 to 2013. Any other prefix, such as 16 from 16.0, and a
		/// missing or too-short version, all map to XL2016.
		/// </summary>
		private OfficeVersion XLVersion
		{
			get
			{
				// Substring(0, 2) needs at least two characters, which this test guarantees.
				if (ExcelApp != null && ExcelApp.Version != null && ExcelApp.Version.Length >= 2)
				{
					var majorVersion = ExcelApp.Version.Substring(0, 2);
					if (majorVersion == "11")
						return OfficeVersion.XL2003_32bit;
					else if (majorVersion == "12")
						return OfficeVersion.XL2007_32bit;
					else if (majorVersion == "14")
						return OfficeVersion.XL2010;
					else if (majorVersion == "15")
						return OfficeVersion.XL2013;
				}
		        return OfficeVersion.XL2016; // default
				/*
					Excel 2013 - Version 15.0
					Excel 2010 - Version 14.0
					Excel 2007 - Version 12.0
					Excel 2003 - Version 11.0
				 */
			}
		}

		/// <summary>
		/// Returns the active menu bar from Excel's command-bar collection, where the legacy popup
		/// is added.
		/// </summary>
		private CommandBar GetActiveMenuBar()
		{
			return ExcelApp.GetCommandBars().GetActiveMenuBar();
		}

		/// <summary>
		/// Adds the add-in's buttons to Excel's "cell" context menu on every version, attaching
		/// their click handlers and returning on non-2003 versions. On Excel 2003 it finds or adds
		/// the top-level popup by tag and fills it with menu buttons unless a "Series Function"
		/// button is already there. If no "cell" bar is found, the first caption call throws and
		/// the outer catch logs it.
		/// </summary>
		private void AddToMimicMenu()
		{
			try
			{
				bool found = false;
				CommandBarControl last = null;

				// Kept in a field because RemoveMenuContextMenu and RemoveToolbar use the same
				// collection at AutoClose.
				_contextMenuBars = ExcelApp.GetCommandBars();

				if (_contextMenuBars != null)
				{
                    foreach (CommandBar bar in _contextMenuBars)
				    {
                        // Bar names are compared in lower case, so "Cell" and "cell" both match;
                        // the loop stops at the first match.
                        if (bar.Name.ToLower() == "cell")
                        {
                            _contextMenu = bar;

                            _ctxMenuSeriesButton = _contextMenu.AddButton();

                            _ctxMenuCurveSurfaceButton = _contextMenu.AddButton();

                            _ctxMenuFormulaButton = _contextMenu.AddButton();

                            _ctxMenuQueryButton = _contextMenu.AddButton();

                            _ctxMenuRefreshButton = _contextMenu.AddButton();

                            _ctxMenuRefreshSheetButton = _contextMenu.AddButton();

                            _ctxMenuRefreshAllButton = _contextMenu.AddButton();

                            _ctxMenuMarketPlaceDataSeries = _contextMenu.AddButton();

                            _ctxMenuMarketPlaceCurve = _contextMenu.AddButton();

                            break;
                        }
                    }

                    // BeginGroup draws a separator above the first add-in button so its entries
                    // sit apart from Excel's own.
                    _ctxMenuSeriesButton.SetBeginGroup(true);
                    _ctxMenuSeriesButton.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _ctxMenuSeriesButton.SetCaption("Series F&unction");
                    _ctxMenuSeriesButton.SetTag("Series Function");

                    _ctxMenuCurveSurfaceButton.SetBeginGroup(false);
                    _ctxMenuCurveSurfaceButton.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _ctxMenuCurveSurfaceButton.SetCaption("Cur&ve Surface");
                    _ctxMenuCurveSurfaceButton.SetTag("Curve Surface");

                    _ctxMenuFormulaButton.SetBeginGroup(false);
                    _ctxMenuFormulaButton.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _ctxMenuFormulaButton.SetCaption("Formu&la");
                    _ctxMenuFormulaButton.SetTag("Formula");

                    _ctxMenuQueryButton.SetBeginGroup(false);
                    _ctxMenuQueryButton.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _ctxMenuQueryButton.SetCaption("&Query");
                    _ctxMenuQueryButton.SetTag("Query");

                    _ctxMenuRefreshButton.SetBeginGroup(false);
                    _ctxMenuRefreshButton.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _ctxMenuRefreshButton.SetCaption("&Refresh");
                    _ctxMenuRefreshButton.SetTag("Refresh");

                    _ctxMenuRefreshSheetButton.SetBeginGroup(false);
                    _ctxMenuRefreshSheetButton.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _ctxMenuRefreshSheetButton.SetCaption("Refresh Sheet");
                    _ctxMenuRefreshSheetButton.SetTag("Refresh Sheet");

                    _ctxMenuRefreshAllButton.SetBeginGroup(false);
                    _ctxMenuRefreshAllButton.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _ctxMenuRefreshAllButton.SetCaption("R&efresh All");
                    _ctxMenuRefreshAllButton.SetTag("Refresh All");

                    _ctxMenuMarketPlaceDataSeries.SetBeginGroup(true);
                    _ctxMenuMarketPlaceDataSeries.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _ctxMenuMarketPlaceDataSeries.SetCaption("Data &Series");
                    _ctxMenuMarketPlaceDataSeries.SetTag("Data Series");

                    _ctxMenuMarketPlaceCurve.SetBeginGroup(false);
                    _ctxMenuMarketPlaceCurve.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _ctxMenuMarketPlaceCurve.SetCaption("Curve Surface");
                    _ctxMenuMarketPlaceCurve.SetTag("Curve");
                }
                
				// Click handlers are attached here for non-2003 versions; the method then returns
				// without building the legacy popup.
				if (XLVersion != OfficeVersion.XL2003_32bit)
				{
					// add to context menu
					_ctxMenuSeriesButton.AddClickEventHandler(LimsrBtnClick);
					_ctxMenuCurveSurfaceButton.AddClickEventHandler(LimcsBtnClick);
					_ctxMenuFormulaButton.AddClickEventHandler(LimfxBtnClick);
					_ctxMenuQueryButton.AddClickEventHandler(LimqrBtnClick);
					_ctxMenuRefreshButton.AddClickEventHandler(MergedRefreshCell);
					_ctxMenuRefreshSheetButton.AddClickEventHandler(MergedRefreshCurrentsheet);
					_ctxMenuRefreshAllButton.AddClickEventHandler(MergedRefreshCurrentWorkbook);
					_ctxMenuMarketPlaceDataSeries.AddClickEventHandler(MarketPlaceFormClick);
					_ctxMenuMarketPlaceCurve.AddClickEventHandler(MarketPlaceCurveClick);
					
					return;
				}

				// The remaining steps build the legacy main-menu popup used on Excel 2003.
				var actBar = GetActiveMenuBar();
				var topLevelMenuControls = actBar.GetControls();

				foreach (CommandBarControl c in topLevelMenuControls)
				{
					last = c;
					if (c.GetTag() == "Pelvefen")
					{
						found = true;
						break;
					}
				}
				
				// The scan above leaves last on the final control, or on the match when found; the
				// new popup is added using that control's index.
				if (!found)
				{
					mimicpopup = last != null ? actBar.AddPopup(last.Index) : actBar.AddPopup(null);
					mimicpopup.SetCaption("&Pelvefen Commodity");
					mimicpopup.SetTag("Pelvefen");
				}
				else
				{
					mimicpopup = actBar.FindPopup("Pelvefen");
				}

				// An existing "Series Function" button means the popup was already filled, so no
				// buttons are added a second time.
				var isSeriesFnFound = false;
				foreach (CommandBarControl c in mimicpopup.GetControls())
				{
					if (c is CommandBarButton && c.GetTag() == "Series Function")
					{
						isSeriesFnFound = true;
						break;
					}
				}

				if (!isSeriesFnFound)
				{
					_menuBtnSR = mimicpopup.AddButton();
					_menuBtnSR.SetBeginGroup(true);
					_menuBtnSR.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnSR.SetCaption("Series F&unction");
					_menuBtnSR.SetTag("Series Function");
					_menuBtnSR.AddClickEventHandler(LimsrBtnClick);

					_menuBtnCS = mimicpopup.AddButton();
					_menuBtnCS.SetBeginGroup(false);
					_menuBtnCS.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnCS.SetCaption("Cur&ve Surface");
					_menuBtnCS.SetTag("Curve Surface");
					_menuBtnCS.AddClickEventHandler(LimcsBtnClick);

					_menuBtnLIMFX = mimicpopup.AddButton();
					_menuBtnLIMFX.SetBeginGroup(false);
					_menuBtnLIMFX.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnLIMFX.SetCaption("Formu&la");
					_menuBtnLIMFX.SetTag("Formula");
					_menuBtnLIMFX.AddClickEventHandler(LimfxBtnClick);

					_menuBtnLIMQR = mimicpopup.AddButton();
					_menuBtnLIMQR.SetBeginGroup(false);
					_menuBtnLIMQR.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnLIMQR.SetCaption("&Query");
					_menuBtnLIMQR.SetTag("Query");
					_menuBtnLIMQR.AddClickEventHandler(LimqrBtnClick);

					_menuBtnElement = mimicpopup.AddPopup();
					_menuBtnElement.SetBeginGroup(false);
					_menuBtnElement.SetCaption("E&lement");
					_menuBtnElement.SetTag("Element");

					_menuBtnRemovePath = _menuBtnElement.AddButton();
					_menuBtnRemovePath.SetBeginGroup(true);
					_menuBtnRemovePath.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnRemovePath.SetCaption("Remove Path");
					_menuBtnRemovePath.SetTag("RemovePath");
					_menuBtnRemovePath.AddClickEventHandler(RemovePathBtnClick);

                    _menuBtnMarketPlaceDataSeries = mimicpopup.AddButton();
                    _menuBtnMarketPlaceDataSeries.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _menuBtnMarketPlaceDataSeries.SetBeginGroup(true);
                    _menuBtnMarketPlaceDataSeries.SetCaption("Data &Series");
                    _menuBtnMarketPlaceDataSeries.SetTag("Data Series");
                    _menuBtnMarketPlaceDataSeries.AddClickEventHandler(MarketPlaceFormClick);

                    _menuBtnMarketPlaceCurve = mimicpopup.AddButton();
                    _menuBtnMarketPlaceCurve.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _menuBtnMarketPlaceCurve.SetBeginGroup(false);
                    _menuBtnMarketPlaceCurve.SetCaption("Curve Surface");
                    _menuBtnMarketPlaceCurve.SetTag("Curve");
                    _menuBtnMarketPlaceCurve.AddClickEventHandler(MarketPlaceCurveClick);

                    _menuBtnMarketPlaceUpload = mimicpopup.AddButton();
                    _menuBtnMarketPlaceUpload.SetBeginGroup(false);
                    _menuBtnMarketPlaceUpload.SetStyle(MsoButtonStyle.msoButtonCaption);
                    _menuBtnMarketPlaceUpload.SetCaption("Upload");
                    _menuBtnMarketPlaceUpload.SetTag("LDSUpload");
                    _menuBtnMarketPlaceUpload.AddClickEventHandler(MarketPlaceUploaderClick);

					_menuBtnRefresh = mimicpopup.AddButton();
					_menuBtnRefresh.SetBeginGroup(true);
					_menuBtnRefresh.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnRefresh.SetCaption("&Refresh");
					_menuBtnRefresh.SetTag("Refresh");
					_menuBtnRefresh.AddClickEventHandler(MergedRefreshCell);

					_menuBtnRefreshAll = mimicpopup.AddButton();
					_menuBtnRefreshAll.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnRefreshAll.SetCaption("R&efresh All");
					_menuBtnRefreshAll.SetTag("Refresh All");
					_menuBtnRefreshAll.AddClickEventHandler(MergedRefreshCurrentWorkbook);

					_menuBtnRefreshOptions = mimicpopup.AddButton();
					_menuBtnRefreshOptions.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnRefreshOptions.SetCaption("Refresh Options");
					_menuBtnRefreshOptions.SetTag("Refresh &Options");
					_menuBtnRefreshOptions.AddClickEventHandler(RefreshSettingsButtonClick);

					_menuBtnTemplate = mimicpopup.AddButton();
					_menuBtnTemplate.SetBeginGroup(true);
					_menuBtnTemplate.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnTemplate.SetCaption("&Template");
					_menuBtnTemplate.SetTag("Template");
					_menuBtnTemplate.AddClickEventHandler(TemplateBtnClick);

					_menuBtnConnection = mimicpopup.AddButton();
					_menuBtnConnection.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnConnection.SetBeginGroup(true);
					_menuBtnConnection.SetCaption("&Connection Settings");
					_menuBtnConnection.SetTag("Connection Settings");
                    _menuBtnConnection.AddClickEventHandler(MenuBtnConnectionButtonClick);

					_menuBtnHelp = mimicpopup.AddButton();
					_menuBtnHelp.SetBeginGroup(true);
					_menuBtnHelp.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnHelp.SetCaption("&WelneDex Help");
					_menuBtnHelp.SetTag("WelneDex Help");
					_menuBtnHelp.AddClickEventHandler(MenuBtnHelpButtonClick);

					_menuBtnEmail = mimicpopup.AddButton();
					_menuBtnEmail.SetBeginGroup(true);
					_menuBtnEmail.SetStyle(MsoButtonStyle.msoButtonCaption);
					_menuBtnEmail.SetCaption("Email Support");
					_menuBtnEmail.SetTag("Email Support");
					_menuBtnEmail.AddClickEventHandler(EmailSupport);
				}
			}
			catch (Exception err)
			{
				Helper.LogError(err);			
			}
		}

        /// <summary>
        /// Strips quoted workbook-path prefixes from six function kinds in the formula cells of
        /// every worksheet of the active workbook. Helper.RemovingPath stays true for the whole
        /// pass and is cleared in finally; a failure on one sheet is logged and the next sheet is
        /// still processed.
        /// </summary>
        private void RemovePathBtnClick(CommandBarButton ctrl, ref bool cancel)
		{
			if (ExcelApp != null)
			{
                var worksheets = ExcelApp.GetWorksheets();

                try
				{
					// Set before any formula is rewritten so other code can tell these edits apart
					// from user edits.
					Helper.RemovingPath = true;
                    var worksheetEnum = worksheets.GetEnumerator();
				    var wsheet = worksheetEnum.GetNextWorksheet();
                    while (wsheet != null)
					{
						try
						{
							var columns = wsheet.GetUsedRange();
							if (columns != null)
							{
								// Only cells holding formulas are searched; a sheet without them
								// gives null and is skipped.
								var cells = Helper.GetFormulaCells(columns);
								if (cells != null)
								{
									RemovePathFromOneSheet(cells, AddinConstants.MIMDataPointFindPattern,
										AddinConstants.GetMIMDataPoint);
									// GetMIMDataPoint
									RemovePathFromOneSheet(cells, AddinConstants.MIMConvPointFindPattern,
										AddinConstants.GetMIMConvPoint);
									// GetMIMConvPoint
									RemovePathFromOneSheet(cells, AddinConstants.LIMSRFindPattern, AddinConstants.LIMSR); // LIMSR
									RemovePathFromOneSheet(cells, AddinConstants.LIMCSFindPattern, AddinConstants.LIMCS); // LIMCS
									RemovePathFromOneSheet(cells, AddinConstants.LIMQRFindPattern, AddinConstants.LIMQR); // LIMQR
									RemovePathFromOneSheet(cells, AddinConstants.LIMFXFindPattern, AddinConstants.LIMFX); // LIMFX
									columns.Dispose();
								}
							}
						}
						catch (Exception err)
						{
							Helper.LogError(err);
						}
						finally
						{
						    wsheet = worksheetEnum.GetNextWorksheet();
						}
					}
				}
				catch (Exception err)
				{
					Helper.LogError(err);
				}
				finally
				{
					Helper.RemovingPath = false;
					worksheets.Dispose();
				}
			}
		}

		/// <summary>
		/// Visits each cell matching funcitonPattern and rewrites its formula without the path
		/// prefix. Find gives the starting match, and FindNext advances until it wraps back to it.
		/// For matches A, B and C the loop rewrites B, then C, then A, and stops because A equals
		/// the starting match; a single match A is rewritten once.
		/// </summary>
		private void RemovePathFromOneSheet(Range cells, string funcitonPattern, string functionName)
		{
            var foundRng = cells.Find(funcitonPattern, null, null, null, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, null, null);
			Range first = null;

			// first is null on entry, and IsRangeEqual returns false for null, so the loop body
			// runs at least once when there is any match.
			while ((foundRng != null)&&(!IsRangeEqual(foundRng, first)))
			{
				try
				{
					// FindNext continues after the given cell, starting from the initial match on
					// the first pass.
					first = cells.FindNext(first ?? foundRng);

					var formula = first.GetFormula() as string;
					var removedFormula = RemovePath(formula, functionName);
					// The formula is written back only when removing the path actually changed it,
					// compared ignoring case.
					if (formula != null && !formula.Equals(removedFormula, StringComparison.CurrentCultureIgnoreCase))
					{
						first.SetFormula(removedFormula);
					}
				}
				catch (Exception err)
				{
					Helper.LogError(err);
				}
			}
		}

		/// <summary>
		/// Compares the top-left row and column only; either range null gives false.
		/// </summary>
		private static bool IsRangeEqual(Range r1,Range r2)
		{
			if (r1 == null || r2 == null)
				return false;
		    return r1.GetColumn() == r2.GetColumn() && r1.GetRow() == r2.GetRow();
		}

		/// <summary>
		/// Removes a single-quoted prefix followed by ! that sits directly in front of
		/// functionName, ignoring case. For example ='lib.xll'!LIMSR(A1) becomes =LIMSR(A1), while
		/// an unquoted prefix such as lib.xll!LIMSR(A1) is left unchanged. Null or empty formulas
		/// are returned as they are.
		/// </summary>
		private string RemovePath(string origFormula, string functionName)
		{
			if (string.IsNullOrEmpty(origFormula))
			{
				return origFormula;
			}
			// The lookahead requires the function name after the ! without consuming it, so the
			// name remains in the result.
			var p = @"\'[^\']+\'!(?=" + functionName + @")";
			origFormula = Regex.Replace(origFormula, p, "", RegexOptions.IgnoreCase);
			return origFormula;
		}


		/// <summary>
		/// Shows Excel's Function Wizard with the thread culture set to LCID 1033 for the call,
		/// restoring the previous culture afterwards and returning the dialog's result.
		/// </summary>
		private bool ShowFunctionWizard()
		{
			var dialogs = ExcelApp.Dialogs;
			var dlgQueryWizard = dialogs[XlBuiltInDialog.xlDialogFunctionWizard];
			var originalCultureInfo = Thread.CurrentThread.CurrentCulture;
			// The culture change applies to the current thread only and lasts until the restore
			// below.
			Thread.CurrentThread.CurrentCulture = new CultureInfo(1033);
			var ret = dlgQueryWizard.Show(Missing, Missing, Missing, Missing, Missing, Missing,
				Missing, Missing, Missing, Missing, Missing, Missing, Missing, Missing, Missing,
				Missing, Missing, Missing, Missing, Missing, Missing, Missing, Missing, Missing,
				Missing, Missing, Missing, Missing, Missing, Missing);

			// The restore runs after Show returns normally.
			Thread.CurrentThread.CurrentCulture = originalCultureInfo;
			dialogs.Dispose();
			return ret;
		}

		/// <summary>
		/// Supplies the ribbon XML from resources on versions with a ribbon; Excel 2003 gets an
		/// empty string and uses the command bars built in AddToMimicMenu.
		/// </summary>
		public override string GetCustomUI(string ribbonId)
		{
			if (XLVersion != OfficeVersion.XL2003_32bit)
			{
				return Properties.Resources.Ribbons;
			}
		    return string.Empty;
		}

        /// <summary>
        /// Excel-DNA calls this when the add-in loads. The windir variable of this process is set
        /// to SystemRoot before Initialize runs.
        /// </summary>
        public void AutoOpen()
        {
            Environment.SetEnvironmentVariable("windir", System.Environment.GetEnvironmentVariable("SystemRoot"));
            Initialize();
        }

		/// <summary>
		/// Stops the request task and the result display, then raises the shutdown event and clears
		/// its handlers so they run only once, before the base ribbon shutdown.
		/// </summary>
		public override void OnBeginShutdown(ref Array custom)
		{
			RequestTask.end();
			showResult.Stop();
			// Raised before clearing so current subscribers are notified and none remain
			// afterwards.
			EventUtils.RaiseShutdownEvent();
			EventUtils.ClearShutdownEvent();
			base.OnBeginShutdown(ref custom);
		}

        /// <summary>
        /// Excel-DNA calls this when the add-in unloads. It disposes the HTML dialog, stops
        /// background work, removes the toolbar on Excel 2003 and the context-menu buttons on all
        /// versions, then releases ExcelApp. Later callbacks see ExcelApp null and return through
        /// their null checks.
        /// </summary>
        public void AutoClose()
		{
			try
			{
				SingletonHtmlDialog.Dispose();
                RequestTask.end();
				showResult.Stop();
				if (XLVersion == OfficeVersion.XL2003_32bit)
				{
					RemoveToolbar();
				}

				RemoveMenuContextMenu();

				// Two full collection and finalizer passes run before ExcelApp is disposed, so
				// wrappers that are already unreachable are finalized first.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				GC.WaitForPendingFinalizers();

			    ExcelApp.Dispose();
                ExcelApp = null;
				Helper.LogError("Auto Close...");
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
		}

		/// <summary>
		/// On Excel 2003 deletes the popup found by its tag on the active menu bar; on every
		/// version removes the add-in buttons from the "cell" context bar by tag and disposes the
		/// bar and the collection. Errors are logged by message only.
		/// </summary>
		private void RemoveMenuContextMenu()
		{
			try
			{
				// remove context menu
				if (XLVersion == OfficeVersion.XL2003_32bit)
				{

					if (_contextMenuBars != null)
					{

						// remove the menu
						var barMenu = _contextMenuBars.GetActiveMenuBar();
						var myCommandBarControls = barMenu.GetControls();
						foreach (CommandBarControl currentControl in myCommandBarControls)
						{
							if (currentControl.GetTag() == "Pelvefen")
							{
						        currentControl.Delete();
								break;
							}
						}
					}
				}

                // Each tag is removed in its own try inside RemoveCommandBarButtonFromCommandBar,
                // so one missing button does not stop the rest.
                if (_contextMenuBars != null)
                {
                    foreach (CommandBar bar in _contextMenuBars)
                    {
                        if (bar.Name.ToLower() == "cell")
                        {
                            RemoveCommandBarButtonFromCommandBar(bar, "Series Function");
                            RemoveCommandBarButtonFromCommandBar(bar, "Curve Surface");
                            RemoveCommandBarButtonFromCommandBar(bar, "Formula");
                            RemoveCommandBarButtonFromCommandBar(bar, "Query");
                            RemoveCommandBarButtonFromCommandBar(bar, "Refresh");
                            RemoveCommandBarButtonFromCommandBar(bar, "Refresh All");
                            RemoveCommandBarButtonFromCommandBar(bar, "Uploader");
                            RemoveCommandBarButtonFromCommandBar(bar, "Quote");
                        }
                    }

                    _contextMenu.Dispose();
                    _contextMenuBars.Dispose();
                }
            }
            catch (Exception err)
			{
				Helper.LogError("RemoveMenuContextMenu: " + err.Message);
			}
		}

		/// <summary>
		/// Looks up the add-in toolbar by name in the command-bar collection and deletes it; a
		/// failed lookup is logged and leaves _toolbar as it was.
		/// </summary>
		private void RemoveToolbar()
		{
			try
			{
				_toolbar = _contextMenuBars["WelneDex"];
			}
			catch (Exception err)
			{
                Helper.LogError(err);
			}
		    
			if (_toolbar != null)
			{
				_toolbar.Delete();
                _toolbar.Dispose();
			}
		}

	    /// <summary>
	    /// Finds the first button with tag on the bar and deletes it; a missing button does
	    /// nothing, and errors are logged without stopping the caller.
	    /// </summary>
	    private static void RemoveCommandBarButtonFromCommandBar(CommandBar bar, string tag)
	    {
	        try
	        {
	            var srButton = bar.FindButton(tag);

	            if (srButton != null)
	            {
                    srButton.DeleteButton();
                    srButton.Dispose();
                }
	        }
	        catch(Exception err)
	        {
				Helper.LogError(err);
	        }
	    }

		#endregion
	#region custom helps
		/// <summary>
		/// Opens the refresh dialog for the selection with the settings check on; usage is posted
		/// first when CE is entitled.
		/// </summary>
		private void RefreshButtonClick(CommandBarButton ctrl)
		{
			try
			{
				if(IsCeEntitled)
				{
					UsageTrackingUtils.PostMPRefresh(AddinConstants.REFRESHBYCELL);
				}
				ShowRefreshUi(true, RefreshMode.OnButtonClick, null, IsDirectEntitled, IsCeEntitled);
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
			finally
			{
			    if (ctrl != null) ctrl.Dispose();
			}
		}

		private void RefreshSheetOnClick(CommandBarButton ctrl)
		{
			try
			{
				if(IsCeEntitled)
				{
					UsageTrackingUtils.PostMPRefresh(AddinConstants.REFRESHBYSHEET);
				}
				ShowRefreshUi(true, RefreshMode.RefreshByWorksheet, null, IsDirectEntitled, IsCeEntitled);
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
			finally
			{
			    if (ctrl != null) ctrl.Dispose();
			}
		}

		/// <summary>
		/// Opens the refresh dialog for a whole workbook, or for the one named by wbName, with
		/// Helper.Refreshing set to true for the duration.
		/// </summary>
		private void RefreshAllButtonClick(CommandBarButton ctrl, string wbName)
		{
			try
			{
				// The lock is held across the modal dialog; ShowRefreshUi clears Refreshing inside
				// the same lock on this thread before it is released here.
				lock (Helper.RefreshLockerObject)
				{
					Helper.Refreshing = true;
					
					if(IsCeEntitled)
					{
						UsageTrackingUtils.PostMPRefresh(AddinConstants.REFRESHBYWORKBOOK);
					}
					ShowRefreshUi(true, RefreshMode.RefreshAll, wbName, IsDirectEntitled, IsCeEntitled);
				}
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
			finally
			{
			    if (ctrl != null) ctrl.Dispose();
			}
		}

		/// <summary>
		/// The settings form gets the shared EventAggregator, the same aggregator on which
		/// OnScheduleRefresh is subscribed to ScheduleRefresh.
		/// </summary>
		private void RefreshSettingsButtonClick(CommandBarButton ctrl, ref bool cancelDefault)
		{
			try
			{
				var rsf = new RefreshSettingsFrm(EventAggregator);
				rsf.ShowDialog();
			}
			catch (Exception err)
			{
				Helper.LogError(err);
			}
			finally
			{
				if (ctrl != null) ctrl.Dispose();
			}
		}

		/// <summary>
		/// The command-bar control wrapper is released before the template page is opened with the
		/// shell.
		/// </summary>
		private void TemplateBtnClick(CommandBarButton ctrl, ref bool cancelDefault)
		{
			if (ctrl != null) ctrl.Dispose();
			System.Diagnostics.Process.Start("http://about.marketdata.example/solutions/add-in/templates/");
		}

		/// <summary>
		/// Opens the help file from Helper.GetPathOfHelpFile and then posts user-guide usage.
		/// </summary>
		private void MenuBtnHelpButtonClick(CommandBarButton ctrl, ref bool cancelDefault)
		{
            if (ctrl != null) ctrl.Dispose();
            Help.ShowHelp(null, Helper.GetPathOfHelpFile);
			UsageTrackingUtils.PostUserGuideUsage();
		}

		private void MenuBtnHelpVBAButtonClick(CommandBarButton ctrl, ref bool cancelDefault)
		{
			if (ctrl != null) ctrl.Dispose();
		    var url = "https://s3.amazonaws.com/marketdata-resources-prd/products/docs/Excel%20Add-in%20VBA%20Guide.pdf";
			var startInfo = new System.Diagnostics.ProcessStartInfo {FileName = url, UseShellExecute = true};
		    System.Diagnostics.Process.Start(startInfo);
		}

	    private void MenuBtnHelpDirectButtonClick(CommandBarButton ctrl)
		{
			if(ctrl != null) ctrl.Dispose();
			Help.ShowHelp(null, Helper.GetPathOfHelpFileDirect);
		}

        /// <summary>
        /// The certificate policy is installed before the proxy dialog opens, so any HTTPS request
        /// made from it uses that policy.
        /// </summary>
        private void MenuBtnProxySettingsButtonClick(CommandBarButton control)
        {
            if (control != null) control.Dispose();
            SetCertPolicy();
            GetProxySettings();
        }

        private void MenuBtnTestConnectionsButtonClick(CommandBarButton control)
        {
            if (control != null) control.Dispose();
            SetCertPolicy();
            TestConnections();
        }

        /// <summary>
        /// The same certificate policy is installed before the connection settings dialog, which
        /// can test connections.
        /// </summary>
        private void MenuBtnConnectionButtonClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            if (ctrl != null)
                ctrl.Dispose();
            SetCertPolicy();
            GetSettings();
        }

		#endregion
	}
}
