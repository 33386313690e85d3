/*
 * A settings window that verifies two sets of credentials, for a history server picked from a
 * connection list and for RTD/marketplace access, and writes the outcome into the
 * ServerSettingViewModel used as its DataContext. When the DataContext arrives, the window
 * snapshots the current user names, passwords and hosts as "on enter" values. The verify buttons
 * record the values being tested and start the checks, and status text goes back to the model
 * through Helper.Dispatcher. On closing, CheckUserNameChanged compares the recorded values with
 * the snapshots to set the refetch flags, and only then are the marketplace credentials saved.
 */
using DevExpress.Xpf.Grid;
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utilities;
using MIMICShared.Model;
using System.ComponentModel;
using EvdaNex.RTD;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;

namespace MIMICShared.View
{
    /// <summary>
    /// Interaction logic for ConnectionSetup.xaml
    /// </summary>
    public partial class ConnectionSetup : Window, ISettings
    {
        #region GLobal Variables

        /// <summary>
        /// Last history-server user name and password sent for verification; CheckUserNameChanged
        /// copies them back into the model on close.
        /// </summary>
        private String _changedUserName;
        private String _changedPassword;
        /// <summary>
        /// The "OnEnter" fields are snapshots taken in UserControlDataContextChanged, and
        /// CheckUserNameChanged compares against them to decide what must be refetched.
        /// </summary>
        private String _userNameOnEnter;
        private String _LDSURLOnEnter;
        private String _hostOnEnter;
        private String _userNameRTDOnEnter;
        private String _changedUserNameRTD;
        private String _passwordRTDOnEnter;
        private String _changedPasswordRTD;
        /// <summary>
        /// Connection that was selected when the history credentials were last verified; it is
        /// reset to null if that connection is gone from SettingList by close time.
        /// </summary>
        private EditableConnection _verifiedSelectedItem;
        /// <summary>
        /// Set only by VerifyButtonClick; while false, closing leaves the model's history selection
        /// and credentials as they are.
        /// </summary>
        private bool HistoryVerrfyClick = false;
        /// <summary>
        /// Set by any RTD verify attempt, even one with empty fields, and forces an RTD entitlement
        /// refetch and an LDS cache clear on close.
        /// </summary>
        private bool RTDVerifyClick = false;

        #endregion

        #region Constructor

        public ConnectionSetup()
        {
            InitializeComponent();

            //Realign windows so it will be within working area
            double screenHeight = SystemParameters.MaximizedPrimaryScreenHeight - 16;
            // Shrinks the window to fit the working area. For example, a maximized height of 1040
            // gives a limit of 1024, so a window 1100 tall is cut to 1024.
            if (screenHeight < this.Height)
            {
                this.Height = screenHeight;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Enables the history credential inputs only when a server is selected; otherwise it
        /// disables them and asks for a server URL.
        /// </summary>
        public void AllowValidate()
        {
            if (this.ServerModel == null || this.ServerModel.SelectedItem == null)
            {
                Helper.Dispatcher.Invoke(new SetConnectionStatusDelegate(SetConnectionStatus), "Please add a valid server url.");
                this.uname.IsEnabled = false;
                this.pwd.IsEnabled = false;
                this._leaValidateButton.IsEnabled = false;
            }
            else
            {
                Helper.Dispatcher.Invoke(new SetConnectionStatusDelegate(SetConnectionStatus), AddinConstants.NO_CONNECT_TEXT);
                this.uname.IsEnabled = true;
                this.pwd.IsEnabled = true;
                this._leaValidateButton.IsEnabled = true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The order matters: CheckUserNameChanged first restores the verified credentials into the
        /// model, so the marketplace save that follows works on final values.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            CheckUserNameChanged();
            ServerModel.SaveMarketPlaceCredentials();
        }

        /// <summary>
        /// Returns true once the connection test has been started, not when it succeeds; the
        /// outcome arrives later in ClientDownloadStringCompleted.
        /// </summary>
        public bool Save()
        {
            if (this.ServerModel.SettingList.Count == 0)
            {
                Helper.Dispatcher.Invoke(new SetConnectionStatusDelegate(SetConnectionStatus), AddinConstants.INVALID_CONNECTION);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                MessageBox.Show(AddinConstants.INVALID_CONNECTION, "Connection Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // An empty password ends the method quietly, with only the cursor reset and no
            // message.
            if (String.IsNullOrEmpty(pwd.Password))
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }

            // The model takes the typed credentials before the test runs, so they stay in the
            // model even if the test fails.
            this.ServerModel.UserName = uname.Text.Trim();
            this.ServerModel.Password = pwd.Password;

            ViewModel.ServerSettingViewModel.TestConnectionAsync(uname.Text.Trim(), pwd.Password, this.ServerModel.SelectedItem.host, ClientDownloadStringCompleted, this.ServerModel, true);
            return true;
        }

        /// <summary>
        /// Completion callback for the history-server test. It sets the status, resets the cursor
        /// and shows the result in a message box.
        /// </summary>
        private void ClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Helper.Dispatcher.Invoke(new SetConnectionStatusDelegate(SetConnectionStatus), AddinConstants.AUTHENTICATION_FAILED);
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    MessageBox.Show(e.Error.Message,
                                              "Login Error",
                                              MessageBoxButton.OK,
                                              MessageBoxImage.Hand);
                }
                else
                {
                    // Success is judged only by an ordinal search for the "<base-uri>" marker in
                    // the reply text. A null reply, or one without the marker, is reported as an
                    // invalid connection.
                    if (e.Result != null && e.Result.IndexOf("<base-uri>", StringComparison.Ordinal) > 0)
                    {
                        ServerModel.SelectedItem.IsValidConnection = true;
                        // A successful test marks the selected connection valid before SaveExecute
                        // stores it.
                        this.ServerModel.SaveExecute(this.ServerModel.SelectedItem);

                        Helper.Dispatcher.Invoke(new SetConnectionStatusDelegate(SetConnectionStatus), "Connection Successful");
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        MessageBox.Show("Connection successful.", "Connection Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        Helper.Dispatcher.Invoke(new SetConnectionStatusDelegate(SetConnectionStatus), AddinConstants.INVALID_CONNECTION);
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        MessageBox.Show(AddinConstants.INVALID_CONNECTION, "Login Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            catch (WebException we)
            {
                // For HTTP error replies, the server's response body is logged before the
                // exception message is shown as the status.
                if (we.Status == WebExceptionStatus.ProtocolError)
                {
                    using (var reader = new StreamReader(we.Response.GetResponseStream()))
                    {
                        Helper.LogError(reader.ReadToEnd());
                    }
                }
                Helper.Dispatcher.Invoke(new SetConnectionStatusDelegate(SetConnectionStatus), we.Message);
            }
            catch (Exception ex)
            {
                Helper.Dispatcher.Invoke(new SetConnectionStatusDelegate(SetConnectionStatus), ex.Message);
            }
        }

        /// <summary>
        /// Always reports that saving is allowed; nothing is checked.
        /// </summary>
        public bool CanSave()
        {
            return true;
        }

        public void AddEntry()
        {
        }
        #endregion

        #region Control Events
        private void AddClicked(object sender, RoutedEventArgs e)
        {
            // The add dialog shares this window's DataContext, so it works on the same view model
            // instance, and it blocks until it is closed.
            var window = new AddNewConnection { Owner = GetWindow(this), DataContext = this.DataContext };
            window.ShowDialog();
            return;
        }

        /// <summary>
        /// Null when the DataContext is unset or has another type. AllowValidate and
        /// UserControlDataContextChanged check for that case.
        /// </summary>
        public ViewModel.ServerSettingViewModel ServerModel
        {
            get
            {
                return this.DataContext as ViewModel.ServerSettingViewModel;
            }
        }

        /// <summary>
        /// Takes the "on enter" snapshots and fills the inputs from the model. History values are
        /// taken only when a connection is selected.
        /// </summary>
        private void UserControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.ServerModel == null) return;

            if (this.ServerModel.SelectedItem != null)
            {
                _changedUserName = this.ServerModel.UserName;
                // The chained assignment stores the model password in the field and in the
                // password box at the same time.
                _changedPassword = pwd.Password = this.ServerModel.Password;
                _userNameOnEnter = ServerModel.UserName;
                _verifiedSelectedItem = ServerModel.SelectedItem;
                _hostOnEnter = _verifiedSelectedItem.host;
                this.uname.Text = this.ServerModel.UserName;
                this.pwd.Password = this.ServerModel.Password;
            }
            // RTD snapshots are taken only for an already authenticated RTD user. Otherwise they
            // stay null, and CheckUserNameChanged treats that as a first-time login.
            if (this.ServerModel.IsRTDAuthenticated)
            {
                _userNameRTDOnEnter = this.ServerModel.RTDUserName;
                _passwordRTDOnEnter = this.ServerModel.RTDPassword;
            }
            // The LDS host is snapshotted from RTDHelper.LDS_HOST; on close it is compared with
            // ServerModel.LDSServerURL.
            _LDSURLOnEnter = RTDHelper.LDS_HOST;
            _changedUserNameRTD = this.ServerModel.RTDUserName;
            _changedPasswordRTD = this.ServerModel.RTDPassword;
            this.RTDemail.Text = this.ServerModel.RTDUserName;
            this.RTDpwd.Password = this.ServerModel.RTDPassword;

        }

        /// <summary>
        /// Refills the inputs from the model's current credentials when a row is selected, and
        /// clears them when the selection becomes empty.
        /// </summary>
        private void ConnectionlistSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.connectionlist.SelectedItem != null)
            {
                this.uname.Text = this.ServerModel.UserName;
                this.pwd.Password = this.ServerModel.Password;
                return;
            }

            this.uname.Clear();
            this.pwd.Clear();
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Launch RTD Password reset page
        /// </summary>
        private void HyperlinkClickRTD(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the reset page by appending a fixed path to the environment URL. A failure
                // to launch is logged, not shown.
                System.Diagnostics.Process.Start(RTDHelper.Get_EntServerEnv_URL + "/authws/pages/pw_reset.jsp");
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Launch LEA Password reset page
        /// </summary>
        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Builds the reset page from the selected connection's host. Any failure,
                // including having no selected connection, is only logged.
                System.Diagnostics.Process.Start(ServerModel.SelectedItem.host + "/rs/pages/pw_reset.jsp?orig=Pelvefen Add-In");
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Runs on close and turns what was verified during the session into model values and
        /// refetch flags.
        /// </summary>
        private void CheckUserNameChanged()
        {
            //If user deletes the edited selection, discard the edits
            if (ServerModel.SelectedItem == null || !ServerModel.SettingList.Contains(_verifiedSelectedItem))
            {
                // With the verified connection gone, the stored edits are blanked, so the restore
                // below writes a null selection and empty credentials.
                _verifiedSelectedItem = null;
                _changedUserName = "";
                _changedPassword = "";
            }


            // Puts back exactly what was verified, even if the inputs were edited afterwards
            // without verifying again.
            if (HistoryVerrfyClick)
            {   //Needs to Reset credentials
                ServerModel.SelectedItem = _verifiedSelectedItem;
                ServerModel.UserName = _changedUserName;
                ServerModel.Password = _changedPassword;

                // The user name is compared ignoring case: "user1" entered and "USER1" verified
                // needs no entitlement refetch, while "user2" does.
                if (!_changedUserName.Equals(_userNameOnEnter, StringComparison.CurrentCultureIgnoreCase))
                    ServerModel.NeedRefetchEntitlement = true;
                // A host change sets the tree-view refetch flag, but only when a verified
                // connection still exists.
                if (_verifiedSelectedItem != null && !_verifiedSelectedItem.host.Equals(_hostOnEnter, StringComparison.CurrentCultureIgnoreCase))
                    ServerModel.NeedRefetchTreeView = true;
            }

            //if we've not changed RTD credentials and LDS have been loadded (!string.IsNullOrEmpty(_userNameRTDOnEnter)) After verification we don't need to catch the change again
            ServerModel.RTDUserName = _changedUserNameRTD;
            ServerModel.RTDPassword = _changedPasswordRTD;
            // Each RTD check needs both the old and the new value to be non-empty and different
            // ignoring case. For example, moving from "a@x" to "b@x" counts as a change, while
            // having no name on enter does not.
            bool isUserNameChanged = !string.IsNullOrEmpty(_userNameRTDOnEnter) && !string.IsNullOrEmpty(_changedUserNameRTD) && !_changedUserNameRTD.Equals(_userNameRTDOnEnter, StringComparison.CurrentCultureIgnoreCase);
            bool isPasswordChanged = !string.IsNullOrEmpty(_passwordRTDOnEnter) && !string.IsNullOrEmpty(_changedPasswordRTD) && !_changedPasswordRTD.Equals(_passwordRTDOnEnter, StringComparison.CurrentCultureIgnoreCase);
            bool isHostChanged = !string.IsNullOrEmpty(_LDSURLOnEnter) && !_LDSURLOnEnter.Equals(ServerModel.LDSServerURL, StringComparison.CurrentCultureIgnoreCase);
            // The flag is reset first, so every close recomputes it rather than keeping an earlier
            // true.
            ServerModel.NeedRefetchRTDEntitlement = false;
            if (isUserNameChanged || isPasswordChanged || isHostChanged || RTDVerifyClick)
            {
                ServerModel.NeedRefetchRTDEntitlement = true;
                // Any detected RTD change, or any RTD verify click, also drops cached LDS data so
                // it is loaded again.
                LDSConstants.ClearLDSCache();
            }
            // A first RTD login, with no name on enter and a name now, needs a refetch but leaves
            // the cache as it is.
            if (string.IsNullOrEmpty(_userNameRTDOnEnter) && !string.IsNullOrEmpty(_changedUserNameRTD))
            {
                ServerModel.NeedRefetchRTDEntitlement = true;
            }
        }

        /// <summary>
        /// Verify LEA user credentials
        /// </summary>
        private void VerifyButtonClick(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // The user name is checked after trimming, so a name of only spaces counts as empty.
            if (this.uname.Text.Trim().Length == 0 || this.pwd.Password.Length == 0)
            {
                Helper.Dispatcher.Invoke(new SetConnectionStatusDelegate(SetConnectionStatus), AddinConstants.INVALID_CREDENTIALS);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                System.Windows.Forms.MessageBox.Show(AddinConstants.INVALID_CREDENTIALS, "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            else
            {
                // The verified values are recorded before the test finishes, so HistoryVerrfyClick
                // stays set even if the test later fails.
                HistoryVerrfyClick = true;
                _verifiedSelectedItem = ServerModel.SelectedItem;
                _changedUserName = uname.Text.Trim();
                _changedPassword = pwd.Password;
                this.Save();
            }
        }

        /// <summary>
        /// Close button event handler
        /// </summary>

        private void CloseButtonClick(Object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        /// <summary>
        /// Verify RTD user credentials
        /// </summary>
        private void RTDVerifyButtonClick(Object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // The values are recorded and pushed to the model before validating. Clearing
                // RTDServerURL means an earlier server URL cannot survive a failed check.
                _changedUserNameRTD = this.RTDemail.Text.Trim();
                _changedPasswordRTD = this.RTDpwd.Password;
                ServerModel.RTDUserName = this.RTDemail.Text.Trim();
                ServerModel.RTDPassword = this.RTDpwd.Password;
                ServerModel.RTDServerURL = string.Empty;
                RTDVerifyClick = true;
                // The marketplace URL is required too. When anything is missing, only the user
                // name is saved, with a blank password and server URL.
                if (this.RTDemail.Text.Trim().Length == 0 || this.RTDpwd.Password.Length == 0 || this.MarketplaceURL.Text.Trim().Length == 0)
                {
                    Helper.Dispatcher.Invoke(new SetRTDStatusDelegate(SetRTDStatus), AddinConstants.INVALID_CREDENTIALS);
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    System.Windows.Forms.MessageBox.Show(AddinConstants.INVALID_CREDENTIALS, "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    SaveCredentials(string.Empty, ServerModel.RTDUserName, string.Empty, ServerModel.RTDSaveAuth);
                    ServerModel.MPConnectionStatus = AddinConstants.AUTHENTICATION_FAILED;
                }
                else
                {
                    // VerifyCredentials4MP pumps the dispatcher until the marketplace result is
                    // in. The validation request then runs asynchronously, and the create-feed
                    // check follows.
                    VerifyCredentials4MP(ServerModel.RTDUserName, ServerModel.RTDPassword);

                    VerifyCredentials(ServerModel.RTDUserName, ServerModel.RTDPassword, ServerModel.RTDSaveAuth);
                    VerifyCredentialsForCreateFeed(ServerModel.RTDUserName, ServerModel.RTDPassword, ServerModel.RTDSaveAuth);
                }
                // The LDS host URL is saved after both the invalid-input branch and a started
                // verification, but not after an exception.
                RTDHelper.SaveLDSHostURLToFile(this.MarketplaceURL.Text.Trim());
            }
            catch (Exception)
            {
                Helper.Dispatcher.Invoke(new SetRTDStatusDelegate(SetRTDStatus), AddinConstants.AUTHENTICATION_FAILED);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                System.Windows.MessageBox.Show(AddinConstants.INVALID_CREDENTIALS,
                                "Login Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                // Any exception while starting verification keeps the user name but saves an empty
                // password and server URL.
                SaveCredentials(string.Empty, ServerModel.RTDUserName, string.Empty, ServerModel.RTDSaveAuth);
                return;
            }
        }
        #endregion

        #region Private Method
        private void VerifyCredentials(string username, string password, bool rtdSaveAuth)
        {
            // The request goes to the validation endpoint with the given credentials and the
            // entitlement timeout. Its response is handled in VerifyCredentialsResponse.
            HttpWebRequest webRequest = RTDHelper.GetHttpWebRequest4RT(RTDHelper.Get_EntSeverURL + "/authws/validation", username, password, string.Empty, true);
            webRequest.Timeout = Entitlements.RTDENT_REQUEST_TIMEOUT;
            // The state array order of request, user name, password and save flag must match the
            // unpacking in VerifyCredentialsResponse.
            webRequest.BeginGetResponse(new AsyncCallback(VerifyCredentialsResponse), new object[] { webRequest, username, password, rtdSaveAuth });//ws
        }

        /// <summary>
        /// Callback for the validation request, normally run on a thread-pool thread, so every UI
        /// and model update goes through Helper.Dispatcher.
        /// </summary>
        public void VerifyCredentialsResponse(IAsyncResult asynchronousResult)
        {
            object[] state = (object[])asynchronousResult.AsyncState;
            HttpWebRequest request = (HttpWebRequest)state[0];
            String username = (String)state[1];
            String password = (String)state[2];
            bool rtdSaveAuth = (bool)state[3];
            string responseFromServer;

            try
            {
                Helper.Dispatcher.Invoke(new SetRTDStatusDelegate(SetRTDStatus), "Verifying ...");
                var response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                Stream stream = response.GetResponseStream();
                // With no response stream, nothing is shown or saved, and the status stays at
                // "Verifying ...".
                if (stream != null)
                {
                    StreamReader reader = new StreamReader(stream);
                    responseFromServer = reader.ReadToEnd();

                    stream.Close();
                    reader.Close();
                    response.Close();

                    JavaScriptSerializer js = new JavaScriptSerializer();
                    // The JSON reply is mapped onto User; only authenticated and uuid are read
                    // here.
                    User user = (User)js.Deserialize(responseFromServer, typeof(User));

                    String serverUrl = string.Empty;
                    if (user.authenticated)
                    {
                        // Authentication alone is not enough: the uuid must also resolve to an
                        // entitled server URL, and an empty URL is reported as failure.
                        serverUrl = RTDHelper.GetEntitledRTDServerUrl(user.uuid, username, password);
                        if (string.IsNullOrEmpty(serverUrl))
                        {
                            Helper.Dispatcher.Invoke(new SetRTDStatusDelegate(SetRTDStatus), AddinConstants.AUTHENTICATION_FAILED);
                            // DisplayMessage chooses its text from ServerModel.IsLDSAuthenticated,
                            // not from the result of this request.
                            Helper.Dispatcher.Invoke(new DisplayMessageDelegate(DisplayMessage));
                        }
                        else
                        {
                            Helper.Dispatcher.Invoke(new SetRTDStatusDelegate(SetRTDStatus), AddinConstants.AUTHENTICATION_SUCCESS);
                            Helper.Dispatcher.Invoke(new SetRTDServerURLDelegate(SetRTDServerURL), serverUrl);
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                            System.Windows.MessageBox.Show(AddinConstants.AUTHENTICATION_SUCCESS,
                                            "Login Successful",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Information);
                        }

                    }
                    else
                    {
                        Helper.Dispatcher.Invoke(new SetRTDStatusDelegate(SetRTDStatus), AddinConstants.AUTHENTICATION_FAILED);
                        Helper.Dispatcher.Invoke(new DisplayMessageDelegate(DisplayMessage));
                    }

                    // Save credentials to UserCredentials file
                    if (user.authenticated)
                        SaveCredentials(serverUrl, username, password, rtdSaveAuth);
                    else
                        SaveCredentials(serverUrl, username, string.Empty, rtdSaveAuth);
                }

            }
            catch (Exception ex)
            {
                // Any failure, including error status codes, which EndGetResponse raises as
                // WebException, saves the user name with a blank password and server URL.
                SaveCredentials(string.Empty, username, string.Empty, rtdSaveAuth);
                Helper.Dispatcher.Invoke(new SetRTDStatusDelegate(SetRTDStatus), AddinConstants.AUTHENTICATION_FAILED);
                Helper.Dispatcher.Invoke(new DisplayMessageDelegate(DisplayMessage));
                Helper.LogError(ex);
                return;
            }
        }

        private void AddMarketPlaceConnection(bool isAuthenticatedUser)
        {
            // A wrapper so the model call can be queued through Helper.Dispatcher with a typed
            // delegate.
            ServerModel.AddMarketPlaceConnection(isAuthenticatedUser);
        }

        /// <summary>
        /// Resets the cursor and shows success or failure according to the model's LDS
        /// authentication flag.
        /// </summary>
        private void DisplayMessage()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            if (ServerModel.IsLDSAuthenticated)
                System.Windows.MessageBox.Show(AddinConstants.AUTHENTICATION_SUCCESS, "Login Successful", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                System.Windows.MessageBox.Show(AddinConstants.INVALID_CREDENTIALS, "Login Failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void VerifyCredentialsForCreateFeed(string username, string password, bool rtdSaveAuth)
        {
            // The create-feed check is passed to Helper; nothing is returned to this window.
            Helper.GetIsCreateFeedAuthenticated(username, password, rtdSaveAuth);
        }
        /// <summary>
        /// Waits on the calling thread, keeping its window responsive, checking every 250 ms for up
        /// to 1,800,000 ms, which is 30 minutes. After that, an unfinished request is aborted and
        /// counts as a failure.
        /// </summary>
        private void VerifyCredentials4MP(string username, string password)
        {
            try
            {
                // A GET on the user's marketplace resource, started without a callback so
                // completion can be polled below.
                HttpWebRequest request = Helper.GetHttpWebRequestForMP(RTDHelper.URL_BASE + "users/" + username, username, password, string.Empty, true, "GET");
                IAsyncResult async = request.BeginGetResponse(null, null);
                Stopwatch s = new Stopwatch();
                s.Start();
                // Each pass pushes a nested dispatcher frame that a background-priority timer ends
                // after 250 ms, so the UI thread keeps handling input and rendering while it
                // waits. A reply at 600 ms is seen after three passes, at 750 ms.
                while (!async.IsCompleted && s.ElapsedMilliseconds < Helper.WaitSignalTime)
                {
                    DispatcherFrame frame = new DispatcherFrame();
                    DispatcherTimer timer = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.Background, (o, a) => frame.Continue = false, Dispatcher);
                    timer.Start();
                    Dispatcher.PushFrame(frame);
                    timer.Stop();
                }
                // A request still pending when the limit is reached is aborted, and only a
                // completed one is ended below.
                if (!async.IsCompleted)
                {
                    request.Abort();
                }
                
                if (async.IsCompleted)
                {
                    try
                    {
                        using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(async))
                        {
                            // Only 200 OK counts as success. It adds the marketplace connection
                            // through the dispatcher and returns before the failure status is set
                            // at the end.
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                ServerModel.MPConnectionStatus = AddinConstants.AUTHENTICATION_SUCCESS;

                                Helper.Dispatcher.Invoke(new AddMarketPlaceConnectionDelegate(AddMarketPlaceConnection), true);
                                return;
                            }
                        }
                    }
                    catch (WebException ex)
                    {
                        // An error reply whose x-account-locked header reads "true", ignoring case
                        // and spaces, opens the AccountLocked dialog. Other web errors fall
                        // through to the failure status.
                        if (((HttpWebResponse)ex.Response).GetResponseHeader("x-account-locked").Trim().ToLower().Equals("true"))
                        {
                            ServerModel.MPConnectionStatus = AddinConstants.AUTHENTICATION_FAILED;
                            AccountLocked acc = new AccountLocked();
                            acc.ShowDialog();
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
            // Reached on a timeout, a non-OK reply, a web error without the lock header, or any
            // logged exception.
            ServerModel.MPConnectionStatus = AddinConstants.AUTHENTICATION_FAILED;
        }

        /// <summary>
        /// The following setters only write model properties; they are invoked through
        /// Helper.Dispatcher.
        /// </summary>
        private void SetRTDServerURL(string url)
        {
            ServerModel.RTDServerURL = url;
        }
        private void SetConnectionStatus(string status)
        {
            ServerModel.ConnectionStatus = status;
        }

        private void SetRTDStatus(string status)
        {
            ServerModel.RTDConnectionStatus = status;
        }

        private void SaveCredentials(string serverUrl, string username, string password, bool rtdSaveAuth)
        {
            // Credentials are written to the UserCredentials store only when RTDSaveAuth is set;
            // otherwise nothing is saved.
            if (rtdSaveAuth)
                UserCredentials.SaveRTDCredentials(username, password, serverUrl);
        }
        /// <summary>
        /// Typed delegates used with Dispatcher.Invoke, which needs a concrete delegate type for
        /// each target method.
        /// </summary>
        private delegate void SetConnectionStatusDelegate(string status);
        private delegate void SetRTDStatusDelegate(string status);
        private delegate void SetRTDServerURLDelegate(string url);
        private delegate void AddMarketPlaceConnectionDelegate(bool isAuthenticatedUser);
        private delegate void DisplayMessageDelegate();
        #endregion

        private void RTDRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Removal is handled entirely by the view model.
            ServerModel.OnRemoveConnection();
        }

        private void ConnectionlistMP_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            ServerModel.OnSelectedConnectionChange();
        }

        /// <summary>
        /// Deletes the file if it exists and does nothing otherwise.
        /// </summary>
        public static void DeleteCredentialsFile(string fullfilename)
        {
            if (File.Exists(fullfilename))
            {
                File.Delete(fullfilename);
            }
        }

        private void OnLeaGotFocus(object sender, RoutedEventArgs e)
        {
            // Focus in the history section makes its verify button the default, so Enter verifies
            // that section. The RTD handler below does the reverse.
            _leaValidateButton.IsDefault = true;
            _rtdValidateButton.IsDefault = false;
        }

        private void OnRtdGotFocus(object sender, RoutedEventArgs e)
        {
            _leaValidateButton.IsDefault = false;
            _rtdValidateButton.IsDefault = true;
        }
        
        private void ShowSettings(object sender, MouseEventArgs e)
        {
        }
        
    }

    /// <summary>
    /// Shape of the validation reply. JavaScriptSerializer fills these public fields by name, and
    /// inactive and status are not read in this file.
    /// </summary>
    public class User
    {
        public bool authenticated;
        public bool inactive;
        public string status;
        public string uuid;
        
    }
}
