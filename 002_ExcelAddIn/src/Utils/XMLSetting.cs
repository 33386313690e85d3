/*
 * A static configuration store that is loaded once, when the class is first used. The static
 * constructor builds the private instance and calls readConfig, which reads VelteroConfig.xml from
 * the app-data Setting folder or, if that is absent, from the module folder. It fills five
 * dictionaries: config URLs prefixed with the server bases taken from VelteroConfig, texts,
 * comments, variables and multi-variables. The static getters look values up and return an empty
 * string when a key is missing. Load errors are logged, not thrown, so whatever was filled before
 * a failure remains.
 */
using Unity;
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using MIMICShared;
using MIMICShared.Model;
using Utilities.Environmental;
using Utilities;
using NetOffice.ExcelApi;
using System.Web.UI.WebControls;
using System.Security.Policy;

namespace ExcelAddIn.Utils {
	/// <summary>
	/// Class XMLSetting
	/// </summary>
	public class XMLSetting : XMLDOMParser {
		private static XMLSetting xmlSetting = null;
		public static string SETTING_FOLDER = "Setting";
		private static string fileName = Path.Combine(SETTING_FOLDER, "VelteroConfig.xml");
	    /// <summary>
	    /// Stays 1 unless the zip element is found; a fileVer that fails to parse sets it to 0,
	    /// because TryParse writes 0 on failure.
	    /// </summary>
	    private static int _zipIntallVer = 1;
	    private static string _resetPasswordUrl = "";

        #region member variables
        /// <summary>
        /// Keys in these maps are the upper-cased i attributes; entries are only added or
        /// overwritten, never removed.
        /// </summary>
        private static readonly Dictionary<string, string> configInfo = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> texts = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> comments = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> variables = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> multiVar = new Dictionary<string, string>();
		#endregion
		/// <summary>
		/// Static field initializers run before this body, so the dictionaries and fileName exist
		/// when readConfig uses them. A failed load is only logged, so the class still initializes
		/// with empty or partly filled maps.
		/// </summary>
		static XMLSetting() {
			xmlSetting = new XMLSetting();
			xmlSetting.readConfig();
		}
        /// <summary>
        /// Resolved from the Unity container on every access, so IEnvironmentUtils must be
        /// registered before XMLSetting is first touched. The first access comes before
        /// readConfig's try block, so a resolve failure escapes the static constructor, and every
        /// later use of the class throws TypeInitializationException.
        /// </summary>
        private static string AppDataPath
        {
            get
            {
                return UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv();
            }
        }

        private XMLSetting() {
        }

		/// <summary>
		/// Reads the configuration.
		/// </summary>
		public  void readConfig() {
			var fullFilePath = Path.Combine(AppDataPath, fileName);
			var backupFilePath = Path.Combine(SharedUtils.getModuleFileName(), fileName);
			try {
				var bFileExist = File.Exists(fullFilePath);
                // With no app-data copy, the module-folder copy is read instead. If neither
                // exists, Load throws, the error is logged, and every getter returns empty.
                var doc = bFileExist ? XDocument.Load(fullFilePath) : XDocument.Load(backupFilePath);

                // The zip version always comes from the module-folder copy, even when the app-data
                // copy supplies everything else; if the module-folder copy is missing, the
                // exception skips all the parsing below.
                if (bFileExist) {
                    var backupDoc = XDocument.Load(backupFilePath);
                    parseZipFileVersion(backupDoc);
                } else {
                    parseZipFileVersion(doc);
                }

                parseNodeConfig( doc);

				// A missing section makes parseNode throw on null, which ends the load there and
				// leaves the sections after it empty.
				parseNode(doc.Root.Element( "text"),texts);
				parseNode(doc.Root.Element( "comment"),comments);
				parseNode(doc.Root.Element( "variables"),variables);
				parseNode(doc.Root.Element( "multi-variable"),multiVar);
            }
            catch (Exception ex) {
				Helper.LogError(string.Format("Error occured while reading configuration file, {0}", ex.Message));
			}
		}

        private void parseZipFileVersion( XDocument doc) {
            XElement eleConfig = doc.Root.Element("zip");
            if( eleConfig != null) {
                int.TryParse( eleConfig.Attribute("fileVer").Value,out _zipIntallVer);
            }
        }

		private void parseNodeConfig( XDocument doc) {
			XElement eleConfig = doc.Root.Element( "config");
            // Server prefixes come from VelteroConfig and are set before the nodes below are
            // parsed with them as prefixes; a null prefix simply concatenates as empty.
            ServerType = VelteroConfig.GetInstance().ServerType;
            ExcelServer = VelteroConfig.GetInstance().ExcelServer;
            UimSessionManager = VelteroConfig.GetInstance().UimSessionManager;
            DirectServer = VelteroConfig.GetInstance().DirectServer;

            // All four sections share configInfo, so a key repeated across them keeps the last
            // section's value. Example: i="page" with n=" /p " in the Excel section stores key
            // PAGE as ExcelServer plus "/p", while Addin values get no prefix.
            parseNode( eleConfig.Element( "Excel"), configInfo, ExcelServer);
            parseNode( eleConfig.Element( "Direct"), configInfo, DirectServer);
            parseNode( eleConfig.Element( "Uim"), configInfo, UimSessionManager);
            parseNode( eleConfig.Element( "Addin"), configInfo);
            parseRestPassword(eleConfig.Element("ResetPassword"), ServerType);
		}

        /// <summary>
        /// ServerType selects a child element by name, and the kept URL is that child's n; with no
        /// such child the URL stays empty.
        /// </summary>
        private void parseRestPassword(XElement eleResetPass, string ServerType) {
            XElement ele = eleResetPass.Element(ServerType);
            if (ele != null) {
                _resetPasswordUrl = ele.Attribute("n").Value.Trim();
            }
        }
        #region 2024/10/16 不要讓 Excel 去下戴 Config rel-8-8_10z 09登入困難約20分鐘，ok後資料可以正常更新--已解
        /// <summary>
        /// Fetches a config document for the root's version, applies its config section and saves
        /// it to fullFilePath, creating the folder first. An empty version skips the request, and
        /// errors inside the try are logged.
        /// </summary>
        private void syncConfigFromServer( XDocument doc, string fullFilePath) {
			var version = getVersion( doc);
			if( string.IsNullOrEmpty( version)) {
				return;
			}

			try {
				// The syncconfigure entry is a format string whose {0} receives the version. The
				// user and add-in version are appended as query parameters, and the request waits
				// up to 60000 ms.
				var url = string.Format(getSettingInfo( "syncconfigure"), version) + string.Format("&user={0}&addinVer={1}", UserCredentials.ExcelAPI_User , "9.5.3");
				var res = HttpUtils.GetSync( url, 60000);
				if( !string.IsNullOrEmpty( res)) {
					doc = XDocument.Parse( res);

					if( doc != null) {
						var index = fullFilePath.LastIndexOf( Path.DirectorySeparatorChar);
						var parentFolder = fullFilePath.Substring( 0, index);
						if( !Directory.Exists( parentFolder)) {
							Directory.CreateDirectory( parentFolder);
						}

						parseNodeConfig( doc);
                        
                        doc.Save( fullFilePath);
					}
				}
			} catch( Exception ex) {
				Helper.LogError(string.Format("Sync Configure file failed, {0}", ex.Message));
                Helper.LogError(ex);
            }
		}

		private string getVersion( XDocument doc) {
			string ver = "";
			XElement element = doc.Root;
			if (element != null) {
				// A root without a version attribute throws here, which is outside the caller's
				// try block.
				ver = element.Attribute("version").Value;
			}
			return ver;
		}
        #endregion
		/// <summary>
		/// Gets the type of the host.
		/// </summary>
		/// <value>The type of the host.</value>
		public static string ServerType {
			get;
			set;
		}
		public static bool IsLocalDebug {
			get;
			set;
		}
		public static string ExcelServer {
			get;
			set;
		}
		public static string DirectServer {
			get;
			set;
		}
		public static string UimSessionManager
        {
			get;
			set;
		}

        public static int GetZipIntallVersion() {
            return _zipIntallVer;
        }

		/// <summary>
		/// The file is read from disk on each call. Example: a file holding "3" with a trailing
		/// newline gives 3, since int.TryParse allows surrounding whitespace; no file gives 1, and
		/// unparseable text gives 0.
		/// </summary>
		public static int GetZipDownloadVersion() {
            int nVer = 1;

            var path = Path.Combine(AppDataPath,SETTING_FOLDER, "version");
            if( File.Exists( path)) {
				int.TryParse( File.ReadAllText( path), out nVer);
			}
			return nVer;
		}

        #region Property that word defined
        /// <summary>
        /// Upper-casing matches the keys that parseNode stored; a null alias throws.
        /// </summary>
        public static string getTextInfo(string textAlias) {
			var key = textAlias.ToUpper();
			if( texts.ContainsKey( key)) {
				return texts[key];
			}

			return "";
		}
        #endregion

        #region Property that may defined
        /// <summary>
        /// Unlike getTextInfo, this does not upper-case the key, so only an upper-case key can
        /// match: SSO_COOKIE_NAME does and sso_cookie_name does not.
        /// </summary>
        public static string getVariableInfo( string key) {
			if( variables.ContainsKey( key)) {
				return variables[key];
			}
			return "";
		}
		public static string getMultiVariable( string key) {
			if( multiVar.ContainsKey( key)) {
				return multiVar[key];
			}
			return "";
		}
		public static bool containVariable( string content, string key) {
			var value = getVariableInfo(key);
			// An empty value counts as undefined, because every string contains the empty string
			// and the check would otherwise always pass.
			if( string.IsNullOrEmpty(value)) {
				return false;
			}
			return content.Contains( value);
		}

		public static bool containMultiVariable( string content, string key) {
			var found = false;
			var allVariable = getMultiVariable( key);
			if( string.IsNullOrEmpty( allVariable)) {
				return found;
			}
			// Example: "A;B" matches content that contains A or B. An empty segment, as in "A;;B"
			// or after a trailing semicolon, matches any content.
			var values = allVariable.Split(';');
			foreach( var value in values) {
				if( content.Contains( value)) {
					found = true;
					break;
				}
			}

			return found;
		}
        #endregion

        #region Property that must defined
        private static string getSettingInfo( string keyIn) {
			var key = keyIn.ToUpper();
			if( configInfo.ContainsKey( key)) {
				return configInfo[key];
			}
			return "";
		}
		public static string getVersion() {
			return "9.5.3";
        }
		public static string getDownloadPage() {
			return getSettingInfo( "DownloadPage");
		}
		public static string getLatestDownloadPage() {
			return getSettingInfo( "LatestDownloadPage");
		}
		public static string getLookUpPage() {
			return getSettingInfo( "LookUpPage");
		}
		public static string getTemplatePage() {
            // These three prepend the ExcelServer from VelteroConfig at call time; a missing key
            // yields just that server base.
            return VelteroConfig.GetInstance().ExcelServer + getSettingInfo( "TemplatePage");
		}

		public static string getDataDictionaryPage()
		{
			return VelteroConfig.GetInstance().ExcelServer + getSettingInfo("DataDictionaryPage");
		}

		public static string getTemplateDownloadPage() {
            return VelteroConfig.GetInstance().ExcelServer + getSettingInfo( "TemplateDownloadPage");
		}
		public static string getEconomicPage() {
			return getSettingInfo( "EconomicPage");
		}
		public static string getUserSettingPage() {
			return getSettingInfo( "UserSettingPage");
		}
		public static string getUserSettingService() {
			return getSettingInfo( "UserSettingService");
		}
		public static string getLoginPage() {
			return getSettingInfo( "LoginPage");
		}
		public static string getLoginPageNoUI() {
			return getSettingInfo( "LoginPageNoUI");
		}
		public static string getLockAccount() {
			return getSettingInfo( "LockAccount");
		}
		public static string getLogout() {
			return getSettingInfo( "logout");
		}
		public static string getAboutPage() {
			return getSettingInfo( "AboutPage");
		}
		public static string getFeedBackPage() {
			return getSettingInfo( "FeedbackPage");
		}
		public static string getHomeData() {
			return getSettingInfo( "HomeData");
		}
		public static string getModalMessage() {
			return getSettingInfo( "ModalMessage");
		}
		public static string getSecAutoSuggestPage() {
			return getSettingInfo( "SecAutoSuggest");
		}
		public static string getDataPointAttrPage() {
			return getSettingInfo( "GetDataPointAttr");
		}
		public static string getSecInfoPage() {
			return getSettingInfo( "GetSecInfo");
		}
		public static string getConfilesZipPage() {
			return getSettingInfo( "DownloadConfigFiles");
		}
		public static string getLatestHashCodePage() {
			return getSettingInfo( "LatestHashCode");
		}
		public static string getEconomicMarketAction() {
			return getSettingInfo( "EconomicMarketAction");
		}
		public static string GetMemberPage() {
			return getSettingInfo( "GetMemeber");
		}
		public static string GetInceptionDatePage() {
			return getSettingInfo("GetInceptionDate");
		}
		public static string getDashCodeHelpPage() {
			return getSettingInfo( "DashCodeHelp");
		}
		public static string getDefinitionPage() {
			return getSettingInfo( "DirectDefinitionPage");
		}
        public static string getUpdateDlgPage() {
            return getSettingInfo("ReleaseNodePage");
        }
		public static string getServer() {
			return getSettingInfo( "Server");
		}
		public static string getLatestVersion() {
			return getSettingInfo("LatestVersion");
		}
		public static string getReloadDirectUserSettingUrl() {
			return getSettingInfo("ReloadDirectUserSetting");
		}
		public static string getAutoUpdateEnableSettingUrl() {
			return getSettingInfo("AutoEnableSetting");
		}
		public static string getErrorPage() {
			return getSettingInfo( "ErrorPage");
		}

		public static string getCommonErrorPage() {
			return getSettingInfo("CommonErrorPage");
		}

		public static string GetResetPasswordUrl() {
            return _resetPasswordUrl;
        }
        #endregion
		/// <summary>
		/// Gets the maximum decimal.
		/// </summary>
		/// <returns>System.Int32.</returns>
		public static int getMaxDecimal() {
			// Example: "7" gives 7. A missing variable reads as empty, so Convert.ToInt32 throws
			// FormatException and the default 5 is kept after logging. getDecimal works the same
			// way with a default of 2.
			var info = getVariableInfo( "MAX_DECIMAL");
			int num = 5;
            try {
                num = Convert.ToInt32( info, CultureInfo.InvariantCulture);
            } catch ( Exception ex) {
                Helper.LogError(string.Format("Error occured while getting max decimal, {0}, {1}", info, ex.Message));
            }
			return num;
		}

		/// <summary>
		/// Gets the decimal.
		/// </summary>
		/// <returns>System.Int32.</returns>
		public static int getDecimal() {
			var info = getVariableInfo( "DECIMAL");
			int num = 2;
            try {
                num = Convert.ToInt32( info, CultureInfo.InvariantCulture);
            } catch ( Exception ex) {
                Helper.LogError(string.Format("Error occured while getting decimal, {0}, {1}", info, ex.Message));
            }
			return num;
		}

		public static bool isDefinedComments( string strComment) {
			foreach( var c in comments.Values) {
				// CompareTo uses the current culture, so a match means culture-equal to a comment
				// value, not to a key; a null argument throws.
				if( strComment.CompareTo( c) == 0) {
					return true;
				}
			}
			return false;
		}

        public static string GetSessionsValidateSSOUrl()
        {
			return getSettingInfo("SessionsValidateSSO");
        }

		public static string GetSessionsAccessTokenUrl()
		{
			return getSettingInfo("SessionsAccessToken");
		}
    }
}
