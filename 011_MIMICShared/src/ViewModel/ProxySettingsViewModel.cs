/*
 * Holds editable copies of the global proxy settings for a settings view and writes them back.
 * Initialize copies the proxy mode, script URL, host and port from GlobalSettingsUtils, and a port
 * that does not parse becomes null. Save writes the four values into the global settings object,
 * persists it, then asks the IProxyUtils resolved from the Unity container to get a proxy for the
 * LDS host. Test sets the same values on that object and passes it to the proxy utility without
 * calling SaveGlobalSettings. Initialize should run before the view shows or edits the values.
 */
using MIMICShared.Model;
using System;
using Unity;
using Utilities;
using Utilities.Proxy;

namespace MIMICShared.ViewModel
{
  public class ProxySettingsViewModel : ModelBase
  {
    private ProxySetting _selectedProxySetting;
    public ProxySetting SelectedProxySetting
    {
      get { return _selectedProxySetting; }
      set
      {
        if (_selectedProxySetting != value)
        {
          _selectedProxySetting = value;
          OnPropertyChanged("SelectedProxySetting");
        }
      }
    }

    private string _proxyScriptUrl;
    public string ProxyScriptUrl
    {
      get { return _proxyScriptUrl; }
      set
      {
        if (_proxyScriptUrl != value)
        {
          _proxyScriptUrl = value;
          OnPropertyChanged("ProxyScriptUrl");
        }
      }
    }

    private string _proxyserverHost;
    public string ProxyServerHost
    {
      get { return _proxyserverHost; }
      set
      {
        if (_proxyserverHost != value)
        {
          _proxyserverHost = value;
          OnPropertyChanged("ProxyServerHost");
        }
      }
    }

    private int? _proxyserverPort;
    public int? ProxyServerPort
    {
      get { return _proxyserverPort; }
      set
      {
        if (_proxyserverPort != value)
        {
          _proxyserverPort = value;
          OnPropertyChanged("ProxyServerPort");
        }
      }
    }

    public void Initialize()
    {
      SelectedProxySetting = GlobalSettingsUtils.ProxySetting;
      ProxyScriptUrl = GlobalSettingsUtils.ProxyScriptUrl;
      ProxyServerHost = GlobalSettingsUtils.ProxyHost;

      int port;
      // A stored port such as "8080" becomes 8080, while null, empty or non-numeric text leaves
      // the port null.
      if (Int32.TryParse(GlobalSettingsUtils.ProxyPort, out port))
      {
        ProxyServerPort = port;
      }
      else
      {
        ProxyServerPort = null;
      }
    }

    public void Save()
    {
      var settings = GlobalSettingsUtils.GlobalSettings;
      settings.ProxySetting = SelectedProxySetting;
      settings.ScriptUrl = ProxyScriptUrl;
      settings.Host = ProxyServerHost;
      // A null port is stored as an empty string, because ToString on a nullable int with no value
      // returns "".
      settings.Port = ProxyServerPort.ToString();

      GlobalSettingsUtils.SaveGlobalSettings(settings);
      // The proxy utility is resolved from the shared Unity container on each call rather than
      // kept in a field.
      var proxyUtils = Utilities.UnityUtils.UnityContainer.Resolve<Utilities.Proxy.IProxyUtils>();
      // This runs only after SaveGlobalSettings, with the LDS host from RTDHelper and the "Proxy
      // Settings" label.
      proxyUtils.GetProxy(EvdaNex.RTD.RTDHelper.LDS_HOST, "Proxy Settings", true);
    }

    public void Test()
    {
      var setting = GlobalSettingsUtils.GlobalSettings;
      setting.ProxySetting = SelectedProxySetting;
      setting.ScriptUrl = ProxyScriptUrl;
      setting.Host = ProxyServerHost;
      setting.Port = ProxyServerPort.ToString();
      var proxyUtils = Utilities.UnityUtils.UnityContainer.Resolve<Utilities.Proxy.IProxyUtils>();
      // Unlike Save, the settings object is handed to GetProxy directly and SaveGlobalSettings is
      // never called here.
      proxyUtils.GetProxy(setting, EvdaNex.RTD.RTDHelper.LDS_HOST, "Proxy Settings");
    }
  }
}
