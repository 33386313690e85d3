/*
 * Keeps the add-in's login state in static fields shared process-wide: a cookie map, a token,
 * flags, and a count of failed automatic logins. It drives automatic and manual login through
 * dialogs and server session checks. It also runs a background thread that downloads and unpacks a
 * settings zip and then creates configuration singletons. Callers reach login through GetToken or
 * GetCookieMap, which call QueryCookieToken, which calls DoLogin. DoLogin clears the state, shows
 * a dialog, and then judges success by whether cookieMap holds the key named by EPI_COOKIE_NAME.
 * SetValidCookie is the member here that installs such a map.
 */
using static Unity.UnityContainerExtensions;
using System;
using System.IO;
using Utilities.Environmental;
using Utilities.Proxy;
using static Utilities.UnityUtils;

namespace ExcelAddIn.Utils
{
	public class ClientAttribution
	{
		private class SystemProxySettings
		{
			public int ProxyEnable { get; set; }

			public string AutoConfigUrl { get; set; }

			public string ProxyServer { get; set; }

			public string ProxyOverride { get; set; }
		}

		private static string epiCookieName;

		private static string ssoCookieName;

		/// <summary>
		/// Holds the thread started by InitConfigureFile so ResetEnvForLogin can abort it while it
		/// is still running.
		/// </summary>
		private static System.Threading.Thread InitConfigThread = null;

		public static readonly string ERROR_MESSAGE_DASH = "-";

		public static readonly string ERROR_MESSAGE_BLANK = " ";

		private static string addInDirectory = "";

		/// <summary>
		/// Can become null: ClearCookieMap, ReloadDirectUserSetting and ValidateAutoLoginSession
		/// all set it so, and readers check for null before ContainsKey.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, string> cookieMap = new System.Collections.Generic.Dictionary<string, string>();

		private static string token = "";

		private static bool needMFA = false;

		private static bool needLogin = true;

		/// <summary>
		/// Counts automatic logins that ended without a token. Once it reaches 3, DoLogin ignores
		/// non-manual calls. Only a manual login resets it; a successful automatic login does not.
		/// </summary>
		private static int FailCount = 0;

		public static bool popupedMessage = false;

		public static bool Locked { get; set; }

		public static System.Collections.Generic.Dictionary<string, string> CookieMap
		{
			get
			{
				return cookieMap;
			}
			set
			{
				cookieMap = value;
			}
		}

		/// <summary>
		/// A map counts only if it has the EPI cookie key; a null map, an empty map, or one holding
		/// only other cookies gives false.
		/// </summary>
		public static bool HasCookieMap()
		{
			return CookieMap != null && CookieMap.ContainsKey(epiCookieName);
		}

		public static string Token
		{
			get
			{
				return token;
			}
			set
			{
				token = value;
			}
		}

		public static bool NeedMFA
		{
			get
			{
				return needMFA;
			}
			set
			{
				needMFA = value;
			}
		}

		public static bool NeedLogin
		{
			get
			{
				return needLogin;
			}
			set
			{
				needLogin = value;
			}
		}

		/// <summary>
		/// True for any non-empty token, including the random GUID that DoLogin and
		/// QueryCookieToken store.
		/// </summary>
		public static bool HasToken
		{
			get
			{
				return !string.IsNullOrEmpty(token);
			}
		}

		private ClientAttribution()
		{
		}

		/// <summary>
		/// The static constructor runs before any member is first used, so both cookie names are
		/// read from XML settings before HasCookieMap or SetValidCookie look them up.
		/// </summary>
		static ClientAttribution()
		{
			SetAddInDirectory();
			epiCookieName = XMLSetting.getVariableInfo("EPI_COOKIE_NAME");
			ssoCookieName = XMLSetting.getVariableInfo("SSO_COOKIE_NAME");
		}

		/// <summary>
		/// Returns at once. The thread first fetches the settings zip, then the server config
		/// files, and only then creates the singletons, so the downloads come before their first
		/// creation.
		/// </summary>
		public static void InitConfigureFile()
		{
			InitConfigThread = new System.Threading.Thread(delegate()
			{
				MIMICShared.Helper.LogDebug("InitConfigureFile...Begin");
				GetSettingFiles();
				SyncFilesFromServer.ServerConfigrationFiles.DownloadConfigFileFromServer();
				ExcelDatapoints.GetInstance();
				Financial.GetInstance();
				ExcelAddIn.ConfigReader.UniverseDataIdMapping.GetInstance();
				MIMICShared.Helper.LogDebug("InitConfigureFile...End");
			});
			InitConfigThread.Start();
		}

		/// <summary>
		/// The query has the form "&amp;version=&lt;download&gt;v&lt;install&gt;"; for example,
		/// versions 5 and 3 give "&amp;version=5v3". Exceptions are logged and swallowed, so the
		/// config thread goes on to its next step.
		/// </summary>
		private static void GetSettingFiles()
		{
			try
			{
				MIMICShared.Helper.LogDebug("GetSettingFiles...Begin");
				string zipFileUrl = DataObject.UserSetting.GetZipFileUrl($"&version={XMLSetting.GetZipDownloadVersion()}v{XMLSetting.GetZipIntallVersion()}");
				DownloadFile(zipFileUrl);
				MIMICShared.Helper.LogDebug("GetSettingFiles...End");
			}
			catch (System.Exception ex)
			{
				MIMICShared.Helper.LogError($"get setting file exception, {ex.Message}");
			}
		}

		/// <summary>
		/// An empty URL does nothing. Otherwise the zip is saved as ExcelAddIn.zip in the setting
		/// folder, unpacked there, and deleted only when the download reported success.
		/// </summary>
		private static void DownloadFile(string downloadUrl)
		{
			if (!string.IsNullOrEmpty(downloadUrl))
			{
				MIMICShared.Helper.LogDebug("Begin getting zip file...");
				string text = System.IO.Path.Combine(UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv(), XMLSetting.SETTING_FOLDER);
				if (!System.IO.Directory.Exists(text))
				{
					System.IO.Directory.CreateDirectory(text);
				}
				string text2 = System.IO.Path.Combine(text, "ExcelAddIn.zip");
				if (HttpUtils.DownloadFile(XMLSetting.ExcelServer + downloadUrl, text2))
				{
					// The trailing separator keeps the prefix check from matching a sibling
					// folder; for example, "...\Settings" would otherwise accept
					// "...\SettingsOld\a.xml".
					string baseFolder = System.IO.Path.GetFullPath(text);
					if (!baseFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
					{
						baseFolder += System.IO.Path.DirectorySeparatorChar;
					}
					using (System.IO.Compression.ZipArchive zipArchive = System.IO.Compression.ZipFile.Open(text2, System.IO.Compression.ZipArchiveMode.Read))
					{
						foreach (System.IO.Compression.ZipArchiveEntry entry in zipArchive.Entries)
						{
							// Entries with an empty Name are folder entries and are skipped; each
							// file's folder is created just before it is extracted.
							if (!string.IsNullOrEmpty(entry.Name))
							{
								// GetFullPath collapses ".." segments before the prefix test, so
								// an entry that resolves outside the setting folder is logged and
								// not written.
								string destinationFileName = System.IO.Path.GetFullPath(System.IO.Path.Combine(text, entry.FullName));
								if (!destinationFileName.StartsWith(baseFolder, System.StringComparison.OrdinalIgnoreCase))
								{
									MIMICShared.Helper.LogError($"skip zip entry outside setting folder, {entry.FullName}");
									continue;
								}
								System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(destinationFileName));
								System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, destinationFileName, overwrite: true);
							}
						}
					}
					System.IO.File.Delete(text2);
				}
			}
		}

		/// <summary>
		/// Produces "&lt;add-in version&gt;#&lt;Excel version with one decimal&gt;"; for example,
		/// Excel version 16 gives "...#16.0".
		/// </summary>
		public static string GetExcelVersionInfo()
		{
			return $"{XMLSetting.getVersion()}#{ExcelAddIn.UDFs.UDFUtils.getExcelVersion():f1}";
		}

		/// <summary>
		/// Refetches the module path whenever the cached value is empty.
		/// </summary>
		public static string GetAddInDirectory()
		{
			if (string.IsNullOrEmpty(addInDirectory))
			{
				SetAddInDirectory();
			}
			return addInDirectory;
		}

		private static void SetAddInDirectory()
		{
			addInDirectory = SharedUtils.getModuleFileName();
		}

		/// <summary>
		/// Reads the text between the first startTag and the first endTag. "0" gives false and any
		/// other text gives true. If either tag is absent, the passed value is returned unchanged.
		/// For example, "&lt;a&gt;0&lt;/a&gt;" with "&lt;a&gt;" and "&lt;/a&gt;" gives num=0 and
		/// num2=4, so Substring(3, 1) yields "0", which gives false.
		/// </summary>
		private static bool GetValue(bool value, string response, string startTag, string endTag)
		{
			bool result = value;
			int num = response.IndexOf(startTag);
			int num2 = response.IndexOf(endTag);
			if (num != -1 && num2 != -1)
			{
				string text = response.Substring(num + startTag.Length, num2 - num - startTag.Length);
				if (text.CompareTo("0") == 0)
				{
					result = false;
				}
				else
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// The inverse of GetValue's encoding: true gives "1" and false gives "0".
		/// </summary>
		public static string GetParameter(bool flag)
		{
			string result = "1";
			if (!flag)
			{
				result = "0";
			}
			return result;
		}

		/// <summary>
		/// The server response for the URL-encoded user becomes the token. A null response, or one
		/// longer than 100 characters, is treated as no token: cookies and token are cleared, so
		/// the next GetToken or GetCookieMap starts a login.
		/// </summary>
		public static void ReloadDirectUserSetting()
		{
			Token = HttpUtils.GetWithCookieSync(string.Format(XMLSetting.getReloadDirectUserSettingUrl(), System.Web.HttpUtility.UrlEncode(MIMICShared.Model.UserCredentials.ExcelAPI_User)), cookieMap, Token);
			if (Token == null || Token.Length > 100)
			{
				CookieMap = null;
				Token = "";
			}
		}

		public static void ClearCookieMap()
		{
			cookieMap = null;
		}

		/// <summary>
		/// Checks only for a null or empty map, unlike GetCookieMap, which tests for the EPI cookie
		/// key.
		/// </summary>
		public static void GetCookieMap_AtExcelLaunch()
		{
			if (CookieMap == null || CookieMap.Count == 0)
			{
				QueryCookieToken_AtExcelLaunch();
			}
		}

		public static System.Collections.Generic.Dictionary<string, string> GetCookieMap()
		{
			if (!HasCookieMap())
			{
				QueryCookieToken();
			}
			return CookieMap;
		}

		/// <summary>
		/// Rejects maps without the EPI cookie and leaves the current map in place. A missing SSO
		/// cookie is only logged, and the map is still accepted.
		/// </summary>
		public static bool SetValidCookie(System.Collections.Generic.Dictionary<string, string> cookieMap)
		{
			if (cookieMap != null && cookieMap.ContainsKey(epiCookieName))
			{
				CookieMap = cookieMap;
				if (cookieMap.ContainsKey(ssoCookieName))
				{
					MIMICShared.Model.UserCredentials.SSO_Token = cookieMap[ssoCookieName];
				}
				else
				{
					MIMICShared.Helper.LogError("Unable to retrieve SSO Token from Cookies");
				}
				return true;
			}
			return false;
		}

		public static string GetToken()
		{
			if (string.IsNullOrEmpty(Token))
			{
				QueryCookieToken();
			}
			return Token;
		}

		/// <summary>
		/// When login is not needed, the cookies are present and the token is empty, a GUID token
		/// is made without any network call. Login runs only when the map lacks the EPI cookie.
		/// </summary>
		public static void QueryCookieToken()
		{
			MIMICShared.Helper.LogDebug("Query cookie and token.");
			if (!NeedLogin && HasCookieMap() && !HasToken)
			{
				Token = System.Guid.NewGuid().ToString();
			}
			if (!HasCookieMap())
			{
				DoLogin();
			}
		}

		/// <summary>
		/// The token and cookies are cleared first, so the check after the dialog sees only cookies
		/// set during this attempt.
		/// </summary>
		public static void DoLogin(bool isManual = false, bool reloadUserSetting = false)
		{
			if (!isManual && FailCount >= 3)
			{
				return;
			}
			popupedMessage = false;
			Token = "";
			ClearCookieMap();
			if (!isManual)
			{
				MIMICShared.Helper.LogDebug("Auto Login Process");
				ExcelAddIn.UI.HtmlDialogUtils.ShowUIMAutoLoginNonDisplay();
				// The hidden dialog runs first. Validation then drops the cookies unless the
				// server confirms the SSO session.
				ValidateAutoLoginSession();
			}
			else
			{
				MIMICShared.Helper.LogDebug("Manual Login Process");
				ExcelAddIn.UI.HtmlDialogUtils.ShowUIMLoginDialog();
			}
			// On success, the user's email is fetched with the SSO token. Then either the user
			// settings are reloaded, which sets Token from the server, or a GUID token is set and
			// the credentials are saved.
			if (cookieMap != null && cookieMap.ContainsKey(epiCookieName))
			{
				if (Utilities.StringUtil.IsNotNullOrEmpty(MIMICShared.Model.UserCredentials.SSO_Token))
				{
					MIMICShared.Model.UserCredentials.ExcelAPI_User = HttpUtils.GetUserSessionsEmail(XMLSetting.GetSessionsAccessTokenUrl(), MIMICShared.Model.UserCredentials.SSO_Token);
				}
				if (reloadUserSetting)
				{
					ReloadDirectUserSetting();
				}
				else
				{
					Token = System.Guid.NewGuid().ToString();
					MIMICShared.Model.UserCredentials.SaveExcelAPICredentials();
					ExcelAddIn.FormulaData.FunctionResultPack.ResetErrorMessagePopup();
				}
			}
			// A manual login resets FailCount whatever the outcome, and it skips the status check.
			if (isManual)
			{
				FailCount = 0;
				return;
			}
			// The status reflects whether a token now exists. A tokenless result adds one to
			// FailCount, so three such automatic attempts stop further automatic logins.
			LoginHandle.CheckLoginStatus(HasToken);
			if (!HasToken)
			{
				FailCount++;
			}
		}

		private static void ValidateAutoLoginSession()
		{
			bool flag = false;
			if (cookieMap != null && cookieMap.ContainsKey(epiCookieName) && Utilities.StringUtil.IsNotNullOrEmpty(MIMICShared.Model.UserCredentials.SSO_Token))
			{
				flag = HttpUtils.PostValidateSSOSessions(XMLSetting.GetSessionsValidateSSOUrl(), MIMICShared.Model.UserCredentials.SSO_Token);
			}
			if (!flag)
			{
				ClearCookieMap();
			}
		}

		/// <summary>
		/// The proxy is switched to direct only for this query and restored in finally, even after
		/// an exception. Exceptions are logged, not rethrown.
		/// </summary>
		private static void QueryCookieToken_AtExcelLaunch()
		{
			IProxyUtils proxyUtils = Utilities.UnityUtils.UnityContainer.Resolve<IProxyUtils>();
			try
			{
				proxyUtils.OverrideSystemProxySettingsForDirect();
				QueryCookieToken();
			}
			catch (System.Exception ex)
			{
				MIMICShared.Helper.LogError(ex);
			}
			finally
			{
				proxyUtils.ResetSystemProxySettingsForDirect();
			}
		}

		/// <summary>
		/// Returns "0" when no URL is configured or the response is null; otherwise it returns the
		/// root element's text. A parse error is not caught here.
		/// </summary>
		private static string GetAutoUpdateEnableSetting()
		{
			string result = "0";
			string autoUpdateEnableSettingUrl = XMLSetting.getAutoUpdateEnableSettingUrl();
			if (string.IsNullOrEmpty(autoUpdateEnableSettingUrl))
			{
				return result;
			}
			string text = HttpUtils.GetWithCookieSync(autoUpdateEnableSettingUrl, CookieMap, Token);
			if (text != null)
			{
				System.Xml.Linq.XDocument xDocument = System.Xml.Linq.XDocument.Parse(text);
				if (xDocument != null)
				{
					result = xDocument.Root.Value;
				}
			}
			return result;
		}

		/// <summary>
		/// Aborts a config thread that is still running. A manual login also clears user settings
		/// and caches. Then the request task and a fresh config thread are started.
		/// </summary>
		public static void ResetEnvForLogin(bool isManualLogin)
		{
			if (InitConfigThread != null && InitConfigThread.IsAlive)
			{
				InitConfigThread.Abort();
				InitConfigThread = null;
			}
			if (isManualLogin)
			{
				DataObject.UserSetting.Clear();
				ExcelAddIn.FormulaData.FunctionResultCache.clearCache();
				ExcelAddIn.FormulaData.RangeFormulas.clearBatchCache();
			}
			ExcelAddIn.RequestManagement.RequestTask.start();
			InitConfigureFile();
		}
	}
}
