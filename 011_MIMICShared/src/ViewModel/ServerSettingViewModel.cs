/*
 * Backs a settings screen with two connection lists. Data-server connections come from
 * ServerSettings as EditableConnection items, and MarketPlace connections come from
 * UserCredentials. The selected MarketPlace entry feeds the RTD user, password, server URLs and
 * update frequency, which the setters also copy into RTDHelper. A static instance is built when
 * the type initializes and is returned by getInstance and Instance. Its constructor wires the Save
 * and Remove commands, loads both lists, picks the starting tab and logs any exception instead of
 * throwing. Static TestConnection and TestConnectionAsync probe a host through WebClient and
 * report the result as a string or through a completion handler.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Collections.ObjectModel;
using System;
using System.Net;
using System.Windows.Forms;
using MIMICShared.Model;
using System.Text;
using System.IO;
using System.Collections.Generic;
using MIMICShared.Services;
using Utilities;
using EvdaNex.RTD;
using MIMICShared.Images;
using System.Linq;

namespace MIMICShared.ViewModel
{
  public class ServerSettingViewModel : ModelBase
  {
    #region Private Members

    /// <summary>
    /// Built by the static initializer, so the constructor's reads of ServerSettings and stored
    /// MarketPlace credentials run when the type is first initialized.
    /// </summary>
    private readonly static ServerSettingViewModel instance = new ServerSettingViewModel();
    private EditableConnection m_Selection;
    private const string VELTERO_APP_NAME = "MIMIC";
    #endregion

    #region Public Members

    public static ServerSettingViewModel getInstance()
    {
      return instance;
    }

    /// <summary>
    /// ObservableCollection of Connection
    /// </summary>
    public ObservableCollection<EditableConnection> SettingList { get; set; }

    /// <summary>
    /// DelegateCommand Save
    /// </summary>
    public DelegateCommand<object> Save { get; private set; }

    /// <summary>
    /// DelegateCommand Remove
    /// </summary>
    public DelegateCommand<object> Remove { get; private set; }

    public string ConfigImageFilePath
    {
      get
      {
        return ImageHelper.ConfigImageFilePath;
      }
    }
    
    #endregion

    public ServerSettingViewModel()
    {
      try
      {
        // The commands are created before Init because Init sets SelectedItem, and that setter
        // calls Remove.RaiseCanExecuteChanged, which would fail on a null Remove.
        Save = new DelegateCommand<object>(SaveExecute, CanSave);
        Remove = new DelegateCommand<object>(RemoveExecute, CanRemove);
        SettingList = new ObservableCollection<EditableConnection>();
        MarketPlaceConnections = new ObservableCollection<MarketPlaceConnection>();
        // InitTabIndex reads SelectedItem and both lists, so it must come after Init and
        // InitMarketPlace.
        Init();
        InitMarketPlace();
        InitTabIndex();
        OnPropertyChanged("IsSaveEnabled");
      }
      catch (Exception ex)
      {
        // A failure is logged and swallowed, and the steps after the failing one do not run; for
        // example, a failing Init leaves both lists empty and the tab unset.
        Helper.LogError(ex);
      }
    }

    /// <summary>
    /// Wraps each stored connection and selects the ones flagged default in turn; the SelectedItem
    /// setter clears the flag on the previous pick, so of two flagged entries only the later stays
    /// default. Calling Init again appends to SettingList without clearing it.
    /// </summary>
    public void Init()
    {
      foreach (var connection in ServerSettings.Instance.ServerList.Items)
      {
        var editableConnection = new EditableConnection(connection);
        if (SettingList != null) SettingList.Add(editableConnection);
        if (editableConnection.IsDefault) SelectedItem = editableConnection;
      }
      if (SettingList != null && SelectedItem == null && SettingList.Count > 0)
      {
        // With three stored entries and none flagged, the first is selected and gets both
        // IsDefault and defaultSpecified set.
        SelectedItem = SettingList[0];
        SelectedItem.IsDefault = true;
        SelectedItem.defaultSpecified = true;
      }

      // SaveAuth writes to the selected item, so with an empty list this only raises the notice.
      SaveAuth = true;
    }

    private string _ConnectionStatus = AddinConstants.NO_CONNECT_TEXT;
    public string ConnectionStatus
    {
      get
      {
        return _ConnectionStatus;
      }
      set
      {
        // The comparison ignores case, so a status that differs only in letter case raises no
        // notice and leaves NeedRefetchEntitlement alone.
        if (string.Compare(value, _ConnectionStatus, StringComparison.CurrentCultureIgnoreCase) != 0)
        {
          _ConnectionStatus = value;
          OnPropertyChanged("ConnectionStatus");
          NeedRefetchEntitlement = true;
        }
      }
    }
    /// <summary>
    /// Authenticated only for the success constant or the literal "Connection Successful", compared
    /// case-sensitively, unlike the setter.
    /// </summary>
    public bool IsMSAuthenticated
    {
      get
      {
        if (!string.IsNullOrEmpty(ConnectionStatus))
        {
          if (ConnectionStatus.Equals(AddinConstants.AUTHENTICATION_SUCCESS) || ConnectionStatus.Equals("Connection Successful"))
          {
            return true;
          }
        }
        return false;
      }
    }

    public bool CanSave(object o)
    {
      return true;
    }
    /// <summary>
    /// Given a connection, it saves only if that connection has SaveAuth set and reports itself
    /// valid. Any other argument, including the null from RemoveExecute, saves without conditions.
    /// In both cases the whole SettingList is written.
    /// </summary>
    public void SaveExecute(object o)
    {
      if (o is EditableConnection)
      {
        var editableConectioin = (EditableConnection)o;
        if (editableConectioin.SaveAuth && editableConectioin.IsValidConnection)
        {
          SaveSettingList();
        }
      }

      else
      {
        SaveSettingList();
      }
    }

    private void SaveSettingList()
    {
      // The stored list is cleared and rebuilt from SettingList, so removals made in the view are
      // persisted too, and the pool and default flags are always marked as specified.
      ServerSettings.Instance.ServerList.Items.Clear();
      foreach (var setting in SettingList)
      {
        var connection = new mim_connectionsConnection();
        connection.host = setting.host;
        connection.desc = setting.desc;
        connection.pool = setting.pool;
        connection.poolSpecified = true;
        connection.@default = setting.IsDefault;
        connection.defaultSpecified = true;
        connection.username = setting.username;
        connection.Password = setting.Password;
        ServerSettings.Instance.ServerList.Items.Add(connection);
      }
      ServerSettings.Instance.SaveToFile();
    }

    private bool _needRefetchEnt = false;

    /// <summary>
    /// Only setting true raises the notice, and resetting to false is silent.
    /// </summary>
    public bool NeedRefetchEntitlement
    {
      get { return _needRefetchEnt; }
      set
      {
        _needRefetchEnt = value;
        if (value)
        {
          OnPropertyChanged("NeedRefetchEntitlement");
        }
      }
    }

    private bool _needRefetch = false;

    public bool NeedRefetchTreeView
    {
      get { return _needRefetch; }
      set
      {
        _needRefetch = value;
        if (value)
        {
          OnPropertyChanged("NeedRefetchTreeView");
        }
      }
    }

    private bool _needRefetchRTDEnt;
    public bool NeedRefetchRTDEntitlement
    {
      get { return _needRefetchRTDEnt; }
      set
      {
        // A notice is raised only on a change from false to true; setting true again, or any
        // change to false, is silent.
        if (value && value != _needRefetchRTDEnt)
        {
          OnPropertyChanged("NeedRefetchRTDEntitlement");
        }
        _needRefetchRTDEnt = value;
      }
    }

    public bool CanRemove(object o) { return SelectedItem != null; }
    /// <summary>
    /// Picks a neighbour from the removed item's old index. With A,B,C and B removed at index 1,
    /// the list becomes A,C, its count 2 is above 1, and index-1 selects A. When the last item
    /// goes, the selection and status are cleared.
    /// </summary>
    public void RemoveExecute(object o)
    {
      if (m_Selection != null)
      {
        int index = SettingList.IndexOf(m_Selection);
        SettingList.Remove(m_Selection);
        if (SettingList.Count > 1)
        {
          SelectedItem = index == 0 ? SettingList[index + 1] : SettingList[index - 1];
        }
        else if (SettingList.Count == 1)
        {
          SelectedItem = SettingList[0];
        }
        else
        {
          SelectedItem = null;
          ConnectionStatus = string.Empty;
        }

        // The shortened list is persisted at once through the unconditional branch of SaveExecute.
        SaveExecute(null);
        OnPropertyChanged("IsSaveEnabled");
      }
    }

    /// <summary>
    /// Set this property to have a selected item
    /// </summary>
    public EditableConnection SelectedItem
    {
      get
      {
        return m_Selection;
      }
      // Moves the default flag with the selection by clearing it on the old item and setting it on
      // the new one. It then notifies the properties that read through SelectedItem and refreshes
      // Remove's CanRemove state.
      set
      {
        if (m_Selection != null)
          m_Selection.IsDefault = false;

        m_Selection = value;

        if (m_Selection != null)
          m_Selection.IsDefault = true;

        OnPropertyChanged("SelectedItem");
        OnPropertyChanged("UserName");
        OnPropertyChanged("SaveAuth");
        OnPropertyChanged("IsSaveEnabled");
        Remove.RaiseCanExecuteChanged();
      }
    }
    /// <summary>
    /// Appends a connection with SaveAuth on and selects it; the setter clears the default flag on
    /// the previous selection.
    /// </summary>
    public void Add(string connection, string desc, bool ispooled)
    {
      var conn = new EditableConnection();
      conn.host = connection;
      conn.desc = desc;
      conn.pool = ispooled;
      conn.SaveAuth = true;
      SettingList.Add(conn);
      conn.IsDefault = true;
      SelectedItem = conn;
      OnPropertyChanged("IsSaveEnabled");
    }

    public bool IsSaveEnabled
    {
      // For example, a selected entry with an empty user name disables saving.
      get { return SelectedItem != null && !string.IsNullOrEmpty(UserName) && SettingList.Count > 0; }
    }

    public bool IsRTDValidateEnabled
    {
      get { return !string.IsNullOrEmpty(RTDUserName); }
    }

    /// <summary>
    /// Precondition for both setters: SelectedItem must not be null, because they write straight
    /// into it.
    /// </summary>
    public string UserName
    {
      get { if (SelectedItem == null) return string.Empty; return SelectedItem.username; }
      set
      {
        SelectedItem.username = value;
        OnPropertyChanged("UserName");
        OnPropertyChanged("IsSaveEnabled");
      }
    }

    public string Password
    {
      get { if (SelectedItem == null) return string.Empty; return SelectedItem.Password; }
      set
      {
        SelectedItem.Password = value;
        OnPropertyChanged("Password");
      }
    }

    private int _tabIndex;
    public int TabIndex
    {
      get { return _tabIndex; }
      set
      {
        if (_tabIndex != value)
        {
          _tabIndex = value;
          // The side effect runs before the TabIndex notice, so listeners see the restored
          // selection as soon as the tab switches to MDATA.
          HandleTabIndexByChange(value);
          OnPropertyChanged("TabIndex");
        }
      }
    }

    private EditableConnection prevConnection;
    /// <summary>
    /// Writes the backing field directly, so neither HandleTabIndexByChange nor a notice runs.
    /// MarketPlace is chosen when it has connections or when both lists are empty; MDATA is chosen
    /// only when MarketPlace is empty and SettingList is not.
    /// </summary>
    private void InitTabIndex()
    {
      prevConnection = SelectedItem;
      if (this.MarketPlaceConnections != null && this.MarketPlaceConnections.Count > 0)
      {
        _tabIndex = (int)SETTING_TAB_INDEX.MARKETPLACE;
      }
      else if (this.SettingList != null && this.SettingList.Count > 0)
      {
        _tabIndex = (int)SETTING_TAB_INDEX.MDATA;
      }
      else
      {
        _tabIndex = (int)SETTING_TAB_INDEX.MARKETPLACE;
      }
    }

    /// <summary>
    /// Switching to MarketPlace remembers the data selection, and switching back to MDATA reselects
    /// it through the setter, which sets its default flag again.
    /// </summary>
    private void HandleTabIndexByChange(int value)
    {
      if (value == (int)SETTING_TAB_INDEX.MDATA)
      {
        SelectedItem = prevConnection;
      }
      else if(value == (int)SETTING_TAB_INDEX.MARKETPLACE)
      {
        prevConnection = SelectedItem; 
      }
    }

    /// <summary>
    /// Checks run in this order and only the first failure is logged: no list, no selection, empty
    /// list, then a missing user name or password on the selection.
    /// </summary>
    public bool AreSettingsValid()
    {
      if (SettingList == null)
      {
        Helper.LogError("Error occured in AreSettingsValid, SettingList is null");
        return false;
      }
      if (SelectedItem == null)
      {
        Helper.LogError("Error occured in AreSettingsValid, SelectedItem is null");
        return false;
      }
      if (SettingList.Count == 0)
      {
        Helper.LogError("Error occured in AreSettingsValid, SettingList is empty");
        return false;
      }
      if (string.IsNullOrEmpty(SelectedItem.username) || string.IsNullOrEmpty(SelectedItem.Password))
      {
        Helper.LogError("Error occured in AreSettingsValid, SelectedItem username/password is empty");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns an empty string on success and error text otherwise. Direct mode downloads the host
    /// itself and needs the body to start with "&lt;res&gt;". The other mode downloads host plus
    /// ServiceSetting.baseURI and needs "&lt;base-uri&gt;" at an index greater than zero, so a body
    /// that starts with that tag fails.
    /// </summary>
    public static string TestConnection(string uname, string password, string host, bool IsDirect = false)
    {
      string validationResult = string.Empty;
      try
      {
        if (IsDirect)
        {
          string result = ServiceBase.GetWebClientWithHeaderProxyForTestConnectionForDirect(password, host).DownloadString(host);
          if (!string.IsNullOrEmpty(result) && result.IndexOf("<res>", StringComparison.Ordinal) == 0)
          {
            validationResult = string.Empty;
          }
          else
          {
            validationResult = AddinConstants.INVALID_CONNECTION;
          }
        }
        else
        {
          string result = ServiceBase.GetWebClientWithHeaderProxyForTestConnection(uname, password, host).DownloadString(host + ServiceSetting.baseURI);
          if (!string.IsNullOrEmpty(result) && result.IndexOf("<base-uri>", StringComparison.Ordinal) > 0)
          {
            validationResult = string.Empty;
          }
          else
          {
            validationResult = AddinConstants.INVALID_CONNECTION;
          }
        }
      }
      catch (WebException webException)
      {
        // An HTTP error status returns the server's response body as the result, while other web
        // failures return the exception message.
        if (webException.Status == WebExceptionStatus.ProtocolError)
        {
          using (StreamReader reader = new StreamReader(webException.Response.GetResponseStream()))
          {
            var result = reader.ReadToEnd();
            Helper.LogError(result);
            validationResult = result;
          }
        }
        else
        {
          validationResult = webException.Message;
        }
      }
      catch (Exception ex)
      {
        // Any other exception returns a message naming the host, and the exception detail goes
        // only to the log.
        var sb = new StringBuilder();
        sb.AppendFormat("Failed to validate connection settings to host {0}", host).AppendLine();
        Helper.LogError(sb?.ToString() + Helper.CreateExceptionLog(ex) );
        validationResult = sb.ToString();
      }
      return validationResult;
    }
    /// <summary>
    /// Starts a download of host plus baseURI and returns without waiting; the outcome arrives
    /// through the given handler. Only errors thrown while building the client or starting the
    /// request are caught here. They are shown in a message box and logged, and only the general
    /// catch also writes serverVM.ConnectionStatus, so serverVM is used only there.
    /// </summary>
    public static void TestConnectionAsync(string uname, string password, string host, DownloadStringCompletedEventHandler ClientDownloadStringCompleted, ServerSettingViewModel serverVM, bool reGetProxy)
    {
      try
      {
        WebClient client = MIMICShared.Services.ServiceBase.GetWebClientWithHeaderProxyForTestConnection(uname, password, host, reGetProxy);
        client.DownloadStringAsync(new Uri(host + MIMICShared.Services.ServiceSetting.baseURI));
        client.DownloadStringCompleted += ClientDownloadStringCompleted;
      }
      catch (WebException webException)
      {
        if (webException.Status == WebExceptionStatus.ProtocolError)
        {
          using (StreamReader reader = new StreamReader(webException.Response.GetResponseStream()))
          {
            var sb = new StringBuilder();
            sb.AppendFormat("Protocol Error. Failed to validate connection settings to host {0}", host).AppendLine();
            MessageBox.Show(sb.ToString());
            Helper.LogError(reader.ReadToEnd());
          }
        }
        else
        {
          var sb = new StringBuilder();
          sb.AppendFormat("WebException. Failed to validate connection settings to host {0}", host).AppendLine();
          MessageBox.Show(sb.ToString());
          Helper.LogError(webException);
        }
      }
      catch (Exception ex)
      {
        var sb = new StringBuilder();
        sb.AppendFormat("Failed to validate connection settings to host {0}", host).AppendLine();
        MessageBox.Show(sb.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        serverVM.ConnectionStatus = sb.ToString();
        Helper.LogError(sb?.ToString() + Helper.CreateExceptionLog(ex) );
      }
    }

    /// <summary>
    /// The selection counts as the default because the SelectedItem setter keeps its IsDefault flag
    /// set.
    /// </summary>
    public EditableConnection GetDefaultConnection()
    {
      return SelectedItem;
    }

    public string Host
    {
      get { if (SelectedItem != null) return SelectedItem.host; return string.Empty; }
    }

    /// <summary>
    /// Reads and writes through to the selected item; with no selection the getter returns false
    /// and the setter only raises the notice.
    /// </summary>
    public bool SaveAuth
    {
      get
      {
        if (SelectedItem == null) return false;
        return SelectedItem.SaveAuth;
      }
      set
      {
        if (SelectedItem != null)
        {
          SelectedItem.SaveAuth = value;
        }
        OnPropertyChanged("SaveAuth");
      }
    }

    #region RTD

    public static ServerSettingViewModel Instance { get { return instance; } }

    #region MarketPlace

    private string _mpConnectionStatus = AddinConstants.NO_CONNECT_TEXT;

    /// <summary>
    /// The last entry flagged default becomes the selection, or the first entry if none is flagged.
    /// The backing field is set directly, so no MarketPlaceSelectedItem notice is raised, and
    /// OnSelectedConnectionChange then copies the entry into the RTD properties.
    /// </summary>
    private void InitMarketPlace()
    {
      // Get past connections (MarketPlace.bin in the data folder, else the RTD login)
      var marketplaceConnections = UserCredentials.ReadMarketPlaceCredentials();

      // Fetch connections
      MarketPlaceConnections.Clear();
      foreach (var connection in marketplaceConnections)
      {
        if (connection.IsDefault)
        {
          _marketPlaceSelectedItem = connection;
        }
        MarketPlaceConnections.Add(connection);
      }

      if (_marketPlaceSelectedItem == null && MarketPlaceConnections.Count > 0)
      {
        _marketPlaceSelectedItem = MarketPlaceConnections[0];
        _marketPlaceSelectedItem.IsDefault = true;
      }

      OnSelectedConnectionChange();
      // A selected connection with a blank LDS URL falls back to the default LDS host.
      if (string.IsNullOrWhiteSpace(LDSServerURL))
      {
        LDSServerURL = RTDHelper.DEFAULT_LDS_HOST;
      }
      RTDSaveAuth = true;
    }

    /// <summary>
    /// Removes the selected entry and makes the entry now at the same index the only default, or
    /// the last entry if the removed one was near the end. Removing index 1 of four leaves three,
    /// and 2 &gt; 1 picks the new index 1. Removing index 2 of four leaves three, 2 &gt; 2 fails,
    /// and the last entry, index 2, is picked.
    /// </summary>
    public void OnRemoveConnection()
    {
      if (MarketPlaceSelectedItem == null)
      {
        return;
      }

      var index = MarketPlaceConnections.FindIndex(o => o.Equals(MarketPlaceSelectedItem));
      if (index == -1)
      {
        return;
      }

      MarketPlaceConnections.RemoveAt(index);

      if (MarketPlaceConnections.Count <= 0)
      {
        MarketPlaceSelectedItem = null;
        OnSelectedConnectionChange();
        return;
      }

      foreach (var c in MarketPlaceConnections)
      {
        c.IsDefault = false;
      }
      if (MarketPlaceConnections.Count - 1 > index)
      { 
        MarketPlaceSelectedItem = MarketPlaceConnections[index];
      }
      else
      {
        MarketPlaceSelectedItem = MarketPlaceConnections[MarketPlaceConnections.Count - 1];
      }
      MarketPlaceSelectedItem.IsDefault = true;
      OnSelectedConnectionChange();
    }

    /// <summary>
    /// Copies the selected entry into the RTD properties, whose setters also update RTDHelper's
    /// shared values. With no selection it clears the credentials and restores the default LDS host
    /// and the twice-an-hour frequency.
    /// </summary>
    public void OnSelectedConnectionChange()
    {
      if (MarketPlaceSelectedItem != null)
      {
        RTDUserName = MarketPlaceSelectedItem.UserName;
        RTDPassword = MarketPlaceSelectedItem.Password;
        RTDServerURL = MarketPlaceSelectedItem.RtdServerUrl;
        LDSServerURL = MarketPlaceSelectedItem.LDSServerUrl;
        RTDHelper.UpdateFrequency = MarketPlaceSelectedItem.Frequency;
      }
      else
      {
        RTDUserName = string.Empty;
        RTDPassword = string.Empty;
        RTDServerURL = string.Empty;
        LDSServerURL = RTDHelper.DEFAULT_LDS_HOST;
        RTDHelper.UpdateFrequency = (int)UPDATE_FREQUENCY.TWICE_AN_HOUR;
      }
    }

    /// <summary>
    /// Does nothing unless RTDSaveAuth is on and MPConnectionStatus equals the success text
    /// ignoring case. The new entry is built from the current RTD fields and becomes the first,
    /// default and selected item, and its password is blanked when the user is not authenticated.
    /// </summary>
    public void AddMarketPlaceConnection(bool isAuthenticatedUser)
    {
      if (this.MarketPlaceConnections == null)
      {
        return;
      }

      if (!this.RTDSaveAuth)
      {
        return;
      }

      if (StringUtil.equalsIgnoreCase(MPConnectionStatus, AddinConstants.AUTHENTICATION_SUCCESS))
      {
        // Create new connection
        var newConnection = new MarketPlaceConnection
        {
          RtdServerUrl = _rtdServerUrl,
          LDSServerUrl = _ldsServerURL,
          UserName = _RTDUserName,
          Password = _rtdPassword,
          Frequency = RTDHelper.UpdateFrequency,
          Desc = string.Empty,
          IsDefault = true,
        };
        if (!isAuthenticatedUser)
        {
          newConnection.Password = string.Empty;
        }

        // Replace same existance
        if (MarketPlaceSelectedItem != null && MarketPlaceSelectedItem.IsSameConnection(newConnection))
        {
          newConnection.Desc = MarketPlaceSelectedItem.Desc;
          var index = MarketPlaceConnections.FindIndex(o => o.Equals(MarketPlaceSelectedItem));
          if (index == -1)
          {
            return;
          }
          MarketPlaceConnections.RemoveAt(index);
          foreach (var c in MarketPlaceConnections)
          {
            c.IsDefault = false;
          }
          MarketPlaceConnections.Insert(0, newConnection);
          MarketPlaceSelectedItem = MarketPlaceConnections[0];
          OnSelectedConnectionChange();
          return;
        }

        // Remove previous sames
        var sameConnections = new List<MarketPlaceConnection>();
        foreach (var c in MarketPlaceConnections)
        {
          if (c.IsSameConnection(newConnection))
          {
            sameConnections.Add(c);
          }
        }
        foreach (var c in sameConnections)
        {
          MarketPlaceConnections.Remove(c);
        }

        // Add connection
        foreach (var c in MarketPlaceConnections)
        {
          c.IsDefault = false;
        }
        MarketPlaceConnections.Insert(0, newConnection);
        MarketPlaceSelectedItem = newConnection;
        OnSelectedConnectionChange();
      }
    }

    public void SaveMarketPlaceCredentials()
    {
      // Saves a new list that holds the current entries in display order.
      UserCredentials.SaveMarketPlaceCredentials(MarketPlaceConnections.ToList());
    }

    public ObservableCollection<MarketPlaceConnection> MarketPlaceConnections
    {
      get;
      set;
    }

    private MarketPlaceConnection _marketPlaceSelectedItem;
    public MarketPlaceConnection MarketPlaceSelectedItem
    {
      get
      {
        return _marketPlaceSelectedItem;
      }
      // Only raises a notice, so callers such as OnRemoveConnection call
      // OnSelectedConnectionChange themselves to push the entry's values into RTD.
      set
      {
        if (_marketPlaceSelectedItem != value)
        {
          _marketPlaceSelectedItem = value;
          OnPropertyChanged("MarketPlaceSelectedItem");
        }
      }
    }

    #endregion MarketPlace

    private string _RTDUserName;
    public string RTDUserName
    {
      get
      {
        return _RTDUserName;
      }
      set
      {
        // The comparison ignores case, so a change only in letter case is dropped and RTDHelper
        // keeps the old casing.
        if (string.Compare(_RTDUserName, value, StringComparison.CurrentCultureIgnoreCase) != 0)
        {
          _RTDUserName = value;
          RTDHelper.RTDUserName = value;
          OnPropertyChanged("RTDUserName");
          OnPropertyChanged("IsRTDValidateEnabled");
        }
      }
    }

    private string _rtdPassword;
    public string RTDPassword
    {
      get
      {
        return _rtdPassword;
      }
      set
      {
        // Compared with case, so any change in letter case updates RTDHelper, unlike the user
        // name.
        if (string.Compare(_rtdPassword, value, StringComparison.CurrentCulture) != 0)
        {
          _rtdPassword = value;
          RTDHelper.RTDPassword = value;
          OnPropertyChanged("RTDPassword");
        }
      }
    }

    /// <summary>
    /// Starts from the current RTDHelper.LDS_HOST, and each accepted change is written back to it.
    /// </summary>
    private string _ldsServerURL = RTDHelper.LDS_HOST;
    public string LDSServerURL
    {
      get
      {
        return _ldsServerURL;
      }
      set
      {
        if (string.Compare(_ldsServerURL, value, StringComparison.CurrentCultureIgnoreCase) != 0)
        {
          _ldsServerURL = value;
          RTDHelper.LDS_HOST = value;
          OnPropertyChanged("LDSServerURL");
        }
      }
    }

    public string MPConnectionStatus
    {
      get
      {
        return _mpConnectionStatus;
      }
      set
      {
        if (string.Compare(_mpConnectionStatus, value, StringComparison.CurrentCultureIgnoreCase) != 0)
        {
          _mpConnectionStatus = value;
          OnPropertyChanged("MPConnectionStatus");
        }
      }
    }
    public bool IsLDSAuthenticated
    {
      get
      {
        // Exact, case-sensitive match with the success text, while AddMarketPlaceConnection
        // accepts it ignoring case.
        if (!string.IsNullOrEmpty(MPConnectionStatus) && MPConnectionStatus.Equals(AddinConstants.AUTHENTICATION_SUCCESS))
        {
          return true;
        }
        return false;
      }
    }
    #endregion MarketPlace

    #region RTD

    private string _rtdServerUrl;
    public string RTDServerURL
    {
      get
      {
        return _rtdServerUrl;
      }
      set
      {
        if (string.Compare(_rtdServerUrl, value, StringComparison.CurrentCultureIgnoreCase) != 0)
        {
          _rtdServerUrl = value;
          RTDHelper.RTDServerURL = value;
          OnPropertyChanged("RTDServerURL");
        }
      }
    }

    private string _rtdConnectionStatus = AddinConstants.NO_CONNECT_TEXT;
    public string RTDConnectionStatus
    {
      get
      {
        return _rtdConnectionStatus;
      }
      set
      {
        if (string.Compare(_rtdConnectionStatus, value, StringComparison.CurrentCultureIgnoreCase) != 0)
        {
          _rtdConnectionStatus = value;
          OnPropertyChanged("RTDConnectionStatus");
        }
      }
    }
    public bool IsRTDAuthenticated
    {
      get
      {
        if (!string.IsNullOrEmpty(RTDConnectionStatus))
        {
          if (RTDConnectionStatus.Equals(AddinConstants.AUTHENTICATION_SUCCESS))
          {
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Copied into RTDHelper.RTDSaveAuth on each change, and InitMarketPlace turns it on.
    /// AddMarketPlaceConnection does nothing while it is false.
    /// </summary>
    private bool _RTDSaveAuth;
    public bool RTDSaveAuth
    {
      get
      {
        return _RTDSaveAuth;
      }
      set
      {
        if (_RTDSaveAuth != value)
        {
          _RTDSaveAuth = value;
          RTDHelper.RTDSaveAuth = value;
          OnPropertyChanged("RTDSaveAuth");
        }
      }
    }

    #endregion RTD
  }
}
