/*
 * Holds server addresses and debug settings read once from VelteroConfig.xml into a single shared
 * instance. ReadasXDoc picks the server element named by the config's default attribute. For local
 * debugging it may swap in the LOCAL Excel address, and it rewrites a localhost host to the
 * machine name. It then builds the latest-versions URL from the final Excel address.
 * GetLatestVersionsInfo fetches that URL, so it depends on the parsing having found a
 * LatestVersion entry.
 */
namespace ExcelAddIn.Utils
{
    using System.Linq;
    using System.Xml.Linq;
    using Utilities;

    public class VelteroConfig : XmlHandle
    {
        public string ServerType { get; set; }
        public bool IsLocalDebug { get; set; }
        public string ExcelServer { get; set; }
        public string DirectServer { get; set; }
        public string UimSessionManager { get; set; }

        public string LatestVerionsUrl { get; set; }

        public bool UseDebugUserEmail { get; set; }
        /// <summary>
        /// Static, unlike the other settings, and set only when the debug email block is open and a
        /// matching user entry exists.
        /// </summary>
        public static string LocalDebugUserEmail { get; set; }

        private static VelteroConfig _instance;

        private const string Localhost = "/localhost/";

        private VelteroConfig()
        {
            this.FileName = "VelteroConfig.xml";
            this.XmlReadType = ReadType.ElementAttributeValue;
            this.LoadConfiguionFile();
        }

        public static VelteroConfig GetInstance()
        {
            if (_instance == null)
                _instance = new VelteroConfig();

            return _instance;
        }

        protected override void ReadasXDoc(XDocument doc)
        {
            var configE = doc.Root.Element("config");
            // Upper-cased, so server elements need upper-case names such as LOCAL for Element to
            // find them.
            this.ServerType = configE.Attribute("default").Value.ToUpper().Trim();
            this.IsLocalDebug = configE.Attribute("local").Value.Equals("1");

            var serverE = configE.Element(this.ServerType);

            this.ExcelServer = serverE.Attribute("Excel").Value;
            this.DirectServer = serverE.Attribute("Direct").Value;
            this.UimSessionManager = serverE.Attribute("Uim").Value;

            // Logged before the local debug and localhost changes below, so the logged Excel
            // address can differ from the one finally kept.
            MIMICShared.Helper.LogInfo("read VelteroConfig...ExcelServer: " + this.ExcelServer);
            MIMICShared.Helper.LogInfo("read VelteroConfig...DirectServer: " + this.DirectServer);

            if (this.IsLocalDebug && (this.ServerType != "LOCAL"))
            {
                this.ExcelServer = configE.Element("LOCAL").Attribute("Excel").Value;
            }

            if (this.ExcelServer.Contains(Localhost))
            {
                this.ExcelServer = this.ExcelServer.Replace(Localhost, "/" + System.Environment.MachineName + "/");
            }
            var updaterNodes = configE.Element("Excel");
            if (updaterNodes != null)
            {
                var LatestVersionsNode = updaterNodes.Elements().FirstOrDefault(o => o.Attribute("i").Value == "LatestVersion");
                if (LatestVersionsNode != null)
                {
                    this.LatestVerionsUrl = LatestVersionsNode.Attribute("n").Value;
                    var pos = this.LatestVerionsUrl.IndexOf('?');
                    // Keeps only the part of n before '?' and prefixes the Excel address; an n of
                    // update/latest.xml?v=1 gives the Excel address followed by update/latest.xml.
                    this.LatestVerionsUrl = this.ExcelServer + this.LatestVerionsUrl.Substring(0, pos);
                }
            }

            var debugemailE = configE.Element("debugemail");
            if (debugemailE != null)
            {
                this.UseDebugUserEmail = debugemailE.Attribute("open").Value.Equals("1");
                if (this.UseDebugUserEmail)
                {
                    var user = debugemailE.Attribute("user").Value.Trim();
                    if (StringUtil.IsNotNullOrEmpty(user))
                    {
                        // Child entries are compared by their i attribute with the user name,
                        // ignoring case, and the first match supplies the email.
                        var target = debugemailE.Elements().FirstOrDefault(o=> StringUtil.equalsIgnoreCase(o.Attribute("i").Value, user));
                        if (target != null)
                        {
                            LocalDebugUserEmail = target.Attribute("n").Value;
                        }
                    }

                }
            }
        }

        public string GetLatestVersionsInfo()
        {
            // Blocking GET using HttpUtils.Timeout_600s; LatestVerionsUrl is still null here if no
            // LatestVersion entry was found.
            return HttpUtils.GetSync(this.LatestVerionsUrl, HttpUtils.Timeout_600s);
        }
    }
}
