/*
 * Hosts the time-series selection window. The constructor builds a MarketplaceTimeSeriesViewModel,
 * makes it the DataContext, initializes it with the passed series and this window, and then wires
 * the child controls' events to handlers in this class. Most handlers read values from the search,
 * data source or feed controls and pass them to view-model methods, or they open modal dialogs.
 * The keyword search is reached from the search button, the Enter key, the two futures check boxes
 * and the market, region and feed boxes. The feed source-file load runs on a new thread and, like
 * the symbol-column completion handler, posts its UI work back through Dispatcher.BeginInvoke.
 * Closing goes through ProcessClose, which saves history settings, closes each child control and
 * the view model, detaches the action, basket, feed, data source, symbol key and view-model
 * handlers, clears IsOpen and closes the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using SelraVik.Class;
using SelraVik.Controls;
using SelraVik.Utils;
using SelraVik.ViewModels;
using SelraVik.MPTimeSeries.Models;
using Unity;
using Ionic.Zip;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Linq.Expressions;
using DevExpress.Xpf.Grid;
using Utilities.Logging;


namespace SelraVik.Views
{
    using System.Threading;

    using SelraVik.Utils;

    /// <summary>
    /// Interaction logic for MarketplaceTimeSeries.xaml
    /// </summary>
    public partial class MarketplaceTimeSeries
    {
        /// <summary>
        /// Created once in the constructor and used by every handler. The window's DataContext is
        /// this same instance, so bindings and code-behind work on the same state.
        /// </summary>
        private readonly MarketplaceTimeSeriesViewModel ViewModel;

        /// <summary>
        /// Set to true only at the end of a successful constructor, and set back to false in
        /// ProcessClose just before Close is called.
        /// </summary>
        public bool IsOpen { get; private set; }
        /// <summary>
        /// Email and Password are copied from the time series passed to the constructor.
        /// GetSoureList sends both to the source-file request and to the frmSource dialog.
        /// </summary>
        public string Email { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MarketplaceTimeSeries"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        public MarketplaceTimeSeries(MpTimeSeries timeSeries)
        {
            // A failure while building the window is logged and rethrown, so the caller never
            // receives a partly wired window. An ApplicationException goes to the shared helper
            // log; any other exception goes to LogUtils and also clears the override cursor.
            try
            {
                InitializeComponent();
                ViewModel = new MarketplaceTimeSeriesViewModel();
                DataContext = ViewModel;
                // Initialize runs after DataContext is set but before any handler below is
                // attached, so events raised while it runs are not handled here.
                this.ViewModel.Initialize(timeSeries, this);

                // The view model raises this when symbol-column loading completes. The handler
                // then fills the symbol keys control for the selected feed.
                ViewModel.RetrieveColsMetaColsSymbolsComplete += this.SymbolColumnsLoadComplete;
                FeedControl.DxCbeFeed.SelectedIndexChanged += this.FeedSelectedIndexChanged;

                this.FeedControl.BtnFeedSource.Click += this.BtnFeedSource_Click;

                // The search button, Enter in the text box, and each check or uncheck of the two
                // futures boxes all lead to SearchbyKeywords.
                this.SearchBoxControl.SearchBtn.Click += this.SearchBoxBtnClicked;
                this.SearchBoxControl.searchText.KeyUp += this.Search_KeyUp;
                this.SearchBoxControl.CeExcludeFutures.Checked += this.SearchParametersChanged;
                this.SearchBoxControl.CeExcludeFutures.Unchecked += this.SearchParametersChanged;
                this.SearchBoxControl.CeFuturesOnly.Checked += this.SearchParametersChanged;
                this.SearchBoxControl.CeFuturesOnly.Unchecked += this.SearchParametersChanged;

                SymbolKeysControl.SymbolKeysChanged += this.ReloadDataOnSymbolKeyFilterChange;
                DataSourceControl.DxCbeDataSource.SelectedIndexChanged += this.DataSourceSelectedIndexChanged;
                this.SearchBoxControl.DxCbeDataSource.EditValueChanged += this.DxCbeDataSource_EditValueChanged;
                this.SearchBoxControl.DxCbeFeed.EditValueChanged += this.DxCbeFeed_EditValueChanged;

                this.SearchBoxControl.DxCbeFilterMarket.EditValueChanged += ComboBoxEdit_MarketValueChanged;
                this.SearchBoxControl.DxCbeFilterRegion.EditValueChanged += ComboBoxEdit_RegionValueChanged;

                ActionButtonsControl.BasketSettingsButtonClicked += this.ProcessBasketSettingsButtonClick;
                ActionButtonsControl.FormulaButtonClicked += this.ProcessFormulaButtonClick;
                ActionButtonsControl.ClearButtonClicked += this.ProcessClearButtonClick;
                ActionButtonsControl.SubmitButtonClicked += this.ProcessSubmitButtonClick;
                ActionButtonsControl.ShowQueryButtonClicked += this.ProcessShowQueryButtonClick;
                ActionButtonsControl.DataProfileButtonClicked += this.ProcessDataProfileButtonClick;
                ActionButtonsControl.DataProfileSaveButtonClicked += this.ProcessDataProfileSaveButtonClick;

                BasketControl.FormulaSaved += this.ProcessFormulaClose;
                BasketControl.FormulaCancelled += this.ProcessFormulaClose;
                BasketControl.DataProfileSaved += this.ProcessDataProfileClose;
                BasketControl.DataProfileCancelled += this.ProcessDataProfileClose;
                // Lets the view model close this window: the event is routed to
                // InvokeProcessClose.
                ViewModel.StopRequestClosed += this.ProcessStopRequestClosed;
                Loaded += OnLoaded;
                IsOpen = true;
                // The credentials are read only after every handler is attached; if anything
                // earlier throws, the exception is rethrown and the window is not used.
                Email = timeSeries.Email;
                Password = timeSeries.Password;
            }
            catch (ApplicationException ae)
            {
                MIMICShared.Helper.LogError(ae);
                throw;
            }
            catch (Exception ex)
            {
                LogUtils.LogError(ex);
                SetMouseCursor(false);
                throw;
            }
        }

        /// <summary>
        /// Any change to the search box's feed selection reruns the keyword search with the new
        /// feed list.
        /// </summary>
        private void DxCbeFeed_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            this.SearchbyKeywords();
        }

        private void DxCbeDataSource_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Only a ComboBoxEdit sender is handled; any other sender leaves the current data
            // source selection untouched.
            if (!(sender is ComboBoxEdit))
            {
                return;
            }
            // A multi-select edit value is read as a List<object>; any other value, including
            // null, becomes an empty list. Each item is cast with 'as string', so non-string items
            // become null entries. Example: NewValue ["A", "B"] gives SelectedDatasource ["A",
            // "B"].
            this.ViewModel.SearchBoxViewModel.SelectedDatasource = (from object o in (e.NewValue as List<object> ?? new List<object>()) select o as string).ToList();
            // The chosen sources go to the view model first, and only then is every item in the
            // search box's feed list selected.
            ViewModel.ProcessDataSourceSelection(ViewModel.SearchBoxViewModel.SelectedDatasource);

            this.SearchBoxControl.DxCbeFeed.SelectAllItems();
        }

        private void BtnFeedSource_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 is treated as 'no feed chosen', so the first entry of the list can never be
            // requested here.
            if (this.FeedControl.DxCbeFeed.SelectedIndex == 0)
            {
                MessageBox.Show("Please select a feed", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            // The feed name is read here on the UI thread, before the worker starts, because WPF
            // controls can only be read on the thread that owns them.
            var selectedFeed = this.FeedControl.DxCbeFeed.SelectedItem as FeedListControlRow;
            string selectedFeedName = selectedFeed.FeedListRowFeed;

            // The source-file request runs on its own thread so the window stays responsive.
            // ShowStopRequest then shows the wait prompt, which GetSoureList closes on success and
            // on failure alike.
            var updateThread = new Thread(() => this.GetSoureList(selectedFeedName));
            updateThread.Start();

            this.ShowStopRequest();
        }

        private void GetSoureList(string selectedFeedName)
        {
            try
            {
                // Blocks this worker thread until the source-file list returns, using the
                // credentials taken from the time series at construction.
                var sourceFiles = TORNERO.MarketPlace.SecurityRequest.GetSourceFiles(selectedFeedName, this.Email, this.Password, 0);

                // The completion is posted back to the UI thread with BeginInvoke, since the
                // stop-request display belongs to the Dispatcher thread; the feed's source files
                // are then listed.
                this.Dispatcher.BeginInvoke(
                          new Action(() =>
                          {
                              this.CloseStopRequest();
                              var sourceForm = new frmSource(selectedFeedName, this.Email, this.Password);
                              sourceForm.SetSource(sourceFiles);
                              sourceForm.ShowDialog();
                          }));
            }
            catch (Exception ex)
            {
                // On failure the wait prompt is still closed on the UI thread so that it does not
                // stay open, and then the exception message is shown.
                this.Dispatcher.BeginInvoke(
                          new Action(() => { this.CloseStopRequest(); }));
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// ShowStopRequest and CloseStopRequest both act on this single instance, so each show is
        /// ended by a later close on the same helper.
        /// </summary>
        private readonly StopRequestHelper stopRequestHelper = new StopRequestHelper();

        protected void ShowStopRequest()
        {
            stopRequestHelper.Show();
        }

        /// <summary>
        /// Both arguments are passed straight to the helper; with the defaults, an empty message
        /// and displayError true are forwarded.
        /// </summary>
        protected void CloseStopRequest(string errorMessage = "", bool displayError = true)
        {
            stopRequestHelper.Close(errorMessage, displayError);
        }

        private void Search_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Return starts a search, so typing in the box does not start one by itself.
            if (e.Key == Key.Return)
            {
                this.SearchbyKeywords();
            }
        }

        private void SearchParametersChanged(object sender, EventArgs e)
        {
            this.SearchbyKeywords();
        }

        private void SetMouseCursor(bool isWait)
        {
            // Posted through the dispatcher so it can be called from any thread. With true, the
            // AppStarting cursor is set for the whole application; with false, the override is
            // removed and normal cursors return.
            Dispatcher.BeginInvoke(new Action(() => { Mouse.OverrideCursor = isWait ? Cursors.AppStarting : null; }));
        }

        /// <summary>
        /// Runs the keyword search when the search button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchBoxBtnClicked(object sender, RoutedEventArgs e)
        {
            this.SearchbyKeywords();
        }

        /// <summary>
        /// The shared search path for the search button, the Enter key, the futures boxes and the
        /// market, region and feed changes. It returns without searching while the text is empty.
        /// The feed box text is split on ';' to build the feed list, so 'F1;F2' becomes ["F1",
        /// "F2"]; an empty feed text sends an empty list.
        /// </summary>
        private void SearchbyKeywords()
        {
            string filterString = this.SearchBoxControl.searchText.Text;
            if (string.IsNullOrEmpty(filterString))
            {
                return;
            }

            List<string> selectedFeedList = new List<string>();

            if (!string.IsNullOrEmpty(this.SearchBoxControl.DxCbeFeed.Text))
            {
                selectedFeedList = new List<string>(this.SearchBoxControl.DxCbeFeed.Text.Split(';'));
            }

            this.ViewModel.ProcessSearch(filterString, selectedFeedList);
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the DataSourceComboBoxEdit
        /// Automatically triggered when a New Data Source is selected in the Combo box
        /// The selected Data Source will determine which Feeds are to available for
        /// selection in the Feed comboBox
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DataSourceSelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Both a data source and a feed must be selected. If either is null, the handler
            // returns before the symbol list is reinitialized.
            if (DataSourceControl.DxCbeDataSource.SelectedItem == null || FeedControl.DxCbeFeed.SelectedItem == null)
            {
                return;
            }

            // The symbol list view model is reinitialized before the new data source and feed pair
            // is passed to the view model.
            this.ViewModel.SymbolListControlViewModel.Initialize(false);
            string selectedDataSource = this.DataSourceControl.DxCbeDataSource.SelectedItem.ToString();
            var selectedFeed = this.FeedControl.DxCbeFeed.SelectedItem as FeedListControlRow;
            ViewModel.ProcessDataSourceSelection(selectedDataSource, selectedFeed.FeedListRowFeed);
        }

        /// <summary>
        /// Handles the SelectedFeedSourceChanged event of the FeedComboBoxEdit.  The Event is automatically triggered when a New
        /// Feed is selected from the Combo Box.  The data displayed in the Symbols Grid and Doubleclick grids will be
        /// Updated, appropriate to the current Data Source and selected Feed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void FeedSelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Ignored while the view model reports its initial load, so feed selections made
            // during setup do not start a feed reload.
            if (this.FeedControl.DxCbeFeed.SelectedItem == null || ViewModel.IsInitialLoad)
            {
                return;
            }

            this.ViewModel.SymbolListControlViewModel.Initialize(false);
            var selectedIndex = this.FeedControl.DxCbeFeed.SelectedIndex;
            var selectedFeed = this.FeedControl.DxCbeFeed.SelectedItem as FeedListControlRow;
            ViewModel.ProcessFeedSelection(selectedFeed.FeedListRowFeed);
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the ComboBoxEdit
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DevExpress.Xpf.Editors.EditValueChangedEventArgs"/> instance containing the event data.</param>
        private void ComboBoxEdit_MarketValueChanged(object sender, EditValueChangedEventArgs e)
        {
            this.SearchbyKeywords();
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the ComboBoxEdit
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DevExpress.Xpf.Editors.EditValueChangedEventArgs"/> instance containing the event data.</param>
        private void ComboBoxEdit_RegionValueChanged(object sender, EditValueChangedEventArgs e)
        {
            this.SearchbyKeywords();
        }

        /// <summary>
        /// Symbol Column Data is loaded in Model.   When complete,
        /// Populate the Symbol Keys control, which uses the Symbol
        /// Column Data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SymbolColumnsLoadComplete(object sender, EventArgs e)
        {
            // Posted to the UI thread because AddSymbolKeys updates a control. SelectedFeedName is
            // read when the queued action runs, not when the event is raised.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    SymbolKeysControl.AddSymbolKeys(ViewModel.SelectedFeedName);
                }));
        }

        /// <summary>
        /// Reloads the symbol data on symbol key filter change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ReloadDataOnSymbolKeyFilterChange(object sender, EventArgs e)
        {
            // The symbol keys control builds the filter string from its current keys. The symbol
            // data is then reloaded with that filter.
            string filter = this.SymbolKeysControl.BuildFilter();
            this.ViewModel.ReloadSymbolData(true, filter);
        }

        /// <summary>
        /// Processes the basket settings button click.
        /// </summary>
        private void ProcessBasketSettingsButtonClick(object sender, EventArgs eventArgs)
        {
            // A modal dialog owned by this window and given the view model's MpTimeSeries; the
            // dialog's result is not checked.
            var basketSettings = new BasketSettingsTS(this.ViewModel.MpTimeSeries)
                                     {
                                         Owner = this
                                     };
            basketSettings.ShowDialog();
        }


        /// <summary>
        /// Processes the formula button click.
        /// </summary>
        private void ProcessFormulaButtonClick(object sender, EventArgs eventArgs)
        {
            this.BasketControl.ShowFormula(false);
        }

        /// <summary>
        /// Processes the formula close.
        /// </summary>
        private void ProcessFormulaClose(object sender, EventArgs eventArgs)
        {
            // A formula that is saved and one that is cancelled both re-enable the action buttons.
            ActionButtonsControl.SetButtonsEnabled(true);
        }

        /// <summary>
        /// Processes the clear button click.
        /// </summary>
        private void ProcessClearButtonClick(object sender, EventArgs eventArgs)
        {
            ViewModel.ClearBasket();
        }

        /// <summary>
        /// Processes the submit button click.
        /// </summary>
        private void ProcessSubmitButtonClick(object sender, EventArgs eventArgs)
        {
            ViewModel.ProcessSubmit();
        }

        /// <summary>
        /// Processes the show query button click.
        /// </summary>
        private void ProcessShowQueryButtonClick(object sender, EventArgs eventArgs)
        {
            ViewModel.ProcessShowQuery();
        }

        /// <summary>
        /// Processes the data profile button click.
        /// </summary>
        private void ProcessDataProfileButtonClick(object sender, EventArgs eventArgs)
        {
            // When ProcessSaveProfile(false) returns true, the profile panel gets focus and the
            // buttons are left as they are; when it returns false, the action buttons are
            // re-enabled here instead.
            if (ViewModel.ProcessSaveProfile(false))
            {
                BasketControl.SetDataProfilePanelFocus();
                return;
            }
            ActionButtonsControl.SetButtonsEnabled(true);
        }

        /// <summary>
        /// Processes the data profile save button click.
        /// </summary>
        private void ProcessDataProfileSaveButtonClick(object sender, EventArgs eventArgs)
        {
            if (this.ViewModel.ProcessSaveProfile(true))
            {
                var selectedProfile = this.ViewModel.ProfileTreeListControlViewModel.ProfileDataGroupSelected;
                // Overwrite path: the selected profile must exist and have a group name and an
                // owner, and that owner must match the user's email ignoring case and culture, so
                // 'USER' matches 'user'. Otherwise the user is asked to pick one of their own
                // profiles.
                if (selectedProfile == null || string.IsNullOrWhiteSpace(selectedProfile.GroupName)
                    || string.IsNullOrWhiteSpace(selectedProfile.Owner)
                    || !selectedProfile.Owner.Equals(this.ViewModel.Model.Email, StringComparison.InvariantCultureIgnoreCase))
                {
                    MessageBox.Show("Please select a profile of your own.", "Pelvefen Add-In");
                    return;
                }

                // The profile is overwritten only after the user answers Yes; No ends the handler
                // with no further message.
                if (MessageBox.Show(string.Format("Are you sure to overwrite profile {0}?", selectedProfile.GroupName),
                    "Pelvefen Add-In", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // The result of ProcessSaveDataProfile decides whether the success or the
                    // failure message is shown.
                    if (this.ViewModel.BasketControlViewModel.ProcessSaveDataProfile(selectedProfile.GroupName, true))
                    {
                        MessageBox.Show(string.Format("Profile {0} updated successfully!", selectedProfile.GroupName),
                            "Pelvefen Add-In");
                    }
                    else
                    {
                        MessageBox.Show(string.Format("Profile {0} updated failed!", selectedProfile.GroupName),
                            "Pelvefen Add-In");
                    }
                }
            }

        }

        /// <summary>
        /// Processes the data profile close.
        /// </summary>
        private void ProcessDataProfileClose(object sender, EventArgs eventArgs)
        {
            ActionButtonsControl.SetButtonsEnabled(true);
        }

        /// <summary>
        /// Processes the stop request close.
        /// </summary>
        private void ProcessStopRequestClosed(object sender, EventArgs eventArgs)
        {

            // Goes through InvokeProcessClose, so the close always runs on the window's
            // dispatcher, whatever thread raised the event.
            this.InvokeProcessClose();
        }

        private void DXWindow_Closed(object sender, EventArgs e)
        {
        }

        public void InvokeProcessClose()
        {
            // The public entry point for closing. It queues ProcessClose on the dispatcher instead
            // of running it inline, so the close runs after the current handler returns.
            Dispatcher.BeginInvoke(new Action(ProcessClose));
        }

        /// <summary>
        /// Processes the close.
        /// </summary>
        private void ProcessClose()
        {
            // History settings are saved first, while the view model still holds the time series.
            // Each child control and then the view model run their own ProcessClose before the
            // handlers are detached.
            HistorySettings.SaveHistorySettings(this.ViewModel.MpTimeSeries);
            this.DataSourceControl.ProcessClose();
            this.FeedControl.ProcessClose();
            this.SymbolKeysControl.ProcessClose();
            this.SymbolListControl.ProcessClose();
            this.BasketControl.ProcessClose();
            this.ActionButtonsControl.ProcessClose();
            this.SymbolColumnDataView.ProcessClose();
            this.ViewModel.ProcessClose();

            // Detaching these handlers stops the view model and the child controls from calling
            // back into this window after it has closed.
            this.ViewModel.RetrieveColsMetaColsSymbolsComplete -= this.SymbolColumnsLoadComplete;
            this.FeedControl.DxCbeFeed.SelectedIndexChanged -= this.FeedSelectedIndexChanged;

            SymbolKeysControl.SymbolKeysChanged -= this.ReloadDataOnSymbolKeyFilterChange;
            DataSourceControl.DxCbeDataSource.SelectedIndexChanged -= this.DataSourceSelectedIndexChanged;

            ActionButtonsControl.BasketSettingsButtonClicked -= this.ProcessBasketSettingsButtonClick;
            ActionButtonsControl.FormulaButtonClicked -= this.ProcessFormulaButtonClick;
            ActionButtonsControl.ClearButtonClicked -= this.ProcessClearButtonClick;
            ActionButtonsControl.SubmitButtonClicked -= this.ProcessSubmitButtonClick;
            ActionButtonsControl.ShowQueryButtonClicked -= this.ProcessShowQueryButtonClick;
            ActionButtonsControl.DataProfileButtonClicked -= this.ProcessDataProfileButtonClick;
            ActionButtonsControl.DataProfileSaveButtonClicked -= this.ProcessDataProfileSaveButtonClick;

            BasketControl.FormulaSaved -= this.ProcessFormulaClose;
            BasketControl.FormulaCancelled -= this.ProcessFormulaClose;
            BasketControl.DataProfileSaved -= this.ProcessDataProfileClose;
            BasketControl.DataProfileCancelled -= this.ProcessDataProfileClose;
            ViewModel.StopRequestClosed -= this.ProcessStopRequestClosed;
            IsOpen = false;
            Close();
        }

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="routedEventArgs">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
        }

        #region Global Settings

        private void Btn_GolbalSettingClick(object sender, RoutedEventArgs e)
        {
            // The preferences dialog is modal. Once it returns, by OK or by Cancel, the basket
            // display flags are copied again from the shared settings.
            MarketplaceUserPreferences userpreference = new MarketplaceUserPreferences();
            userpreference.ShowDialog();
            ResetBasketSettingFromUserPreference();
        }

        private void ResetBasketSettingFromUserPreference()
        {
            // Copies four display flags from the shared settings into this window's time series,
            // so changed preferences apply to the current basket. No other preference values are
            // copied here.
            ViewModel.MpTimeSeries.SortAscending = EvdaNex.RTD.RTDHelper.LDSSettings.SortAscend;
            ViewModel.MpTimeSeries.DisplayHourEnding = EvdaNex.RTD.RTDHelper.LDSSettings.DisplayHourEndingChecked;
            ViewModel.MpTimeSeries.SeparateDateTime = EvdaNex.RTD.RTDHelper.LDSSettings.SeparateDateandTimeChecked;
            ViewModel.MpTimeSeries.ShowStats = EvdaNex.RTD.RTDHelper.LDSSettings.ShowStatsChecked;
        }
        #endregion

        private void ElementSizer_EndDrag(object sender, EventArgs e)
        {
            // After a resize drag, stores the preview panel's width and saves the shared settings
            // at once.
            EvdaNex.RTD.RTDHelper.LDSSettings.PreviewPanelWidth = this.PreviewGroupBox.Width;
            EvdaNex.RTD.RTDHelper.SaveLDSSetings();
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads the stored read state of the new-feature notes. If the Series flag is true,
            // the time-series notes dialog is queued on the dispatcher, so it opens after this
            // Loaded handler returns.
            EvdaNex.RTD.RTDHelper.readStatusOfNewFeatures();
            if (EvdaNex.RTD.RTDHelper.NewFeaturesReadStatus.Series == true)
            {
                Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            Utils.ShowNewFeaturesDialog.ShowDialog(this, Utilities.MPDialogType.TimeSeries);
                        }));
            }
        }

        private MIMICShared.ViewModel.ServerSettingViewModel Settings
        {
            // Resolved from the Unity container on each access instead of being kept in a field.
            get { return Utilities.UnityUtils.UnityContainer.Resolve<MIMICShared.ViewModel.ServerSettingViewModel>(); }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // ConnectionSetup edits the resolved server settings. Only a true dialog result
            // refreshes this window; a null or false result leaves it unchanged.
            var setup = new MIMICShared.View.ConnectionSetup();

            setup.DataContext = Settings;
            var ret = setup.ShowDialog();

            if (ret.GetValueOrDefault())
            {
                // update the ViewModel
                EvdaNex.RTD.RTDHelper.GetDisplayServer();

                // After the display server is refreshed, the view model takes the prod flag and
                // the environment name, and then reloads feed sources, credentials and data
                // profiles, in that order.
                this.ViewModel.IsProd = EvdaNex.RTD.RTDHelper.IsServerProd;
                this.ViewModel.ServerEnvironment = EvdaNex.RTD.RTDHelper.DisplayServer;
                this.ViewModel.RefreshFeedSourceForSeries();
                this.ViewModel.Model.SetCredentials();
                ViewModel.UpdateDataProfiles();
            }

        }
    }
}
