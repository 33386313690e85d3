/*
 * Client for a REST shortcut service that stores per-user profiles of aliases, with every request
 * URI built by filling the format strings below with the connection string and the configured user
 * name. Calls either run asynchronously on a WebClient and report through a callback once the
 * transfer completes, or run synchronously through the SyncHTTP* helpers and return a
 * WebServiceResult. Profile and alias XML is read and written through three lazily cached
 * XmlSerializers plus hand-built XmlDocuments. Non-folder aliases that come back from the server
 * are grouped by path and enriched in one batch through BuildShortcutRelations, which resolves
 * IRelInfoService and the Dispatcher from the Unity container on each use.
 */
using MIMICWPFLib.Model.Shortcuts;
using MIMICShared;
using MIMICShared.Model;
using MIMICShared.Services;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace MIMICWPFLib.Services
{
    public class ShortcutService : ServiceBase, IShortcutService
    {
        /// <summary>
        /// Placeholder {0} is always ServiceSetting.ConnectionString; the derived formats add {1}
        /// for a user, {2} for a profile id or name and {3} for an alias path. With connection
        /// string C and user U, PROFILES_URI_FORMAT gives C/rs/api/shortcuts/users/U/profiles.
        /// </summary>
        static readonly string BASE_URI = "{0}/rs/api/shortcuts/";
        static readonly string USERS_URI_FORMAT = BASE_URI + "users";
        static readonly string USER_URI_FORMAT = BASE_URI + "users/{1}";
        static readonly string PROFILES_URI_FORMAT = BASE_URI + "users/{1}/profiles";
        static readonly string PROFILE_URI_FORMAT = BASE_URI + "users/{1}/profiles/{2}";
        static readonly string ALIASES_URI_FORMAT = BASE_URI + "users/{1}/profiles/{2}/aliases";
        static readonly string ALIAS_URI_FORMAT_REMOVE = BASE_URI + "users/{1}/profiles/{2}:{3}";
        static readonly string ALIAS_URI_FORMAT = BASE_URI + "users/{1}/profiles/{2}/aliases/{3}";
        static readonly string PUBLIC_PROFILES_URI_FORMAT = BASE_URI + "public_profiles";
        /// <summary>
        /// The three serializer fields start null and are filled only through the matching private
        /// properties below, so code should read the properties, not the fields.
        /// </summary>
        private XmlSerializer profilesSerializer;
        private XmlSerializer profileSerializer;
        private XmlSerializer aliasSerializer;
        /// <summary>
        /// Kept rather than resolving services up front, so RelationService and Dispatcher are
        /// looked up again on every access.
        /// </summary>
        IUnityContainer container;
        public ShortcutService(IUnityContainer container, ServiceSetting serviceSettings) : base(serviceSettings) {
            this.container = container;
        }
        /// <summary>
        /// Resolved anew on each get; BuildShortcutRelations reads it once per call to fetch
        /// relation info synchronously.
        /// </summary>
        public IRelInfoService RelationService {
            get { return container.Resolve<IRelInfoService>(); }
        }
        /// <summary>
        /// Handed to InitTreeModel for each alias that gets a relation attached.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return container.Resolve<Dispatcher>(); }
        }

        /// <summary>
        /// Created on first access and reused for the lifetime of this service instance; the two
        /// properties below follow the same pattern.
        /// </summary>
        private XmlSerializer AliasSerializer
        {
            get {
                if (aliasSerializer == null) {
                    aliasSerializer = new XmlSerializer(typeof(ShortcutRelationItem));
                }
                return aliasSerializer;
            }
        }

        private XmlSerializer ProfileSerializer
        {
            get
            {
                if (profileSerializer == null)
                {
                    profileSerializer = new XmlSerializer(typeof(Profile));
                }
                return profileSerializer;
            }
        }

        private XmlSerializer ProfilesSerializer
        {
            get
            {
                if (profilesSerializer == null)
                {
                    profilesSerializer = new XmlSerializer(typeof(UserProfiles));
                }
                return profilesSerializer;
            }
        }

        /// <summary>
        /// Issues a GET on the current user's URI. When the completion result has no error message,
        /// the whole body is deserialized as UserProfiles; otherwise the callback receives a null
        /// profile together with the result, so callers must check the result before using the
        /// profile.
        /// </summary>
        public void readUser(Action<UserProfiles, WebServiceResult> callback) {
            string readUserUri = string.Format(USER_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username);
            WebClient wc = GetWebClientWithHeaderProxy(string.Empty);
            wc.DownloadStringCompleted += (sender, e) =>
            {
                WebServiceResult ws = GetResult(e);
                UserProfiles profile = null;
                if (string.IsNullOrEmpty(ws.errormsg))
                {
                    using (StringReader sr = new StringReader(e.Result))
                    {
                        profile = ProfilesSerializer.Deserialize(XmlReader.Create(sr)) as UserProfiles;
                    }
                }
                callback.Invoke(profile, ws);
            };
            wc.DownloadStringAsync(new Uri(readUserUri));
        }

        /// <summary>
        /// Posts a UserProfiles that carries only the configured user name and blocks until the
        /// server answers. On success it returns the locally built object, not anything parsed from
        /// the response; on failure it throws a plain Exception carrying errormsg.
        /// </summary>
        public UserProfiles createUser() {
            string createUserUri = string.Format(USERS_URI_FORMAT, ServiceSetting.ConnectionString);
            UserProfiles user = new UserProfiles();
            user.User = ServiceSetting.username;
            string data = SerializeProfiles(user);
            var result = SyncHTTPPostRequest(new Uri(createUserUri), data);
            if (result.IsSuccess) {
                return user;
            }
            else {
                throw new Exception(result.errormsg);
            }
        }

        public void updateUser(UserProfiles user) {
            throw new NotImplementedException("Not implemented");
        }

        /// <summary>
        /// Sends a DELETE with an XML body to the users collection URI rather than to a single
        /// user's URI, so the user being deleted is named only by the serialized body.
        /// </summary>
        public void deleteUser(Action<WebServiceResult> callback) {
            string deleteUserUri = string.Format(USERS_URI_FORMAT, ServiceSetting.ConnectionString);
            UserProfiles user = new UserProfiles();
            user.User = ServiceSetting.username;
            WebClient wc = GetWebClientWithHeaderProxy("text/xml");
            wc.UploadStringCompleted += (sender, e) => {
                WebServiceResult ws = GetResult(e);
                callback.Invoke(ws);
            };
            string data = SerializeProfiles(user);
            wc.UploadStringAsync(new Uri(deleteUserUri), "DELETE", data);
        }

        /// <summary>
        /// Same flow as readUser, but the profiles URI is used and the body is parsed by the
        /// UserProfiles(string) constructor instead of ProfilesSerializer.
        /// </summary>
        public void readProfiles(Action<UserProfiles, WebServiceResult> callback) {
            string readProfilesUri = string.Format(PROFILES_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username);
            WebClient wc = GetWebClientWithHeaderProxy("text/xml");
            wc.DownloadStringCompleted += (sender, e) =>
            {
                WebServiceResult ws = GetResult(e);
                UserProfiles profile = null;
                if (string.IsNullOrEmpty(ws.errormsg))
                {
                    profile = new UserProfiles(e.Result);
                }
                callback.Invoke(profile, ws);
            };
            wc.DownloadStringAsync(new Uri(readProfilesUri));
        }

        /// <summary>
        /// Asynchronous POST of the serialized profile to the current user's profiles collection;
        /// the callback receives only the status result, with no parsed body.
        /// </summary>
        public void createProfile(Profile newProfile, Action<WebServiceResult> callback)
        {
            string createProfileUri = string.Format(PROFILES_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username);
            WebClient wc = GetWebClientWithHeaderProxy("text/xml");
            wc.UploadStringCompleted += (sender, e) =>
            {
                WebServiceResult ws = GetResult(e);
                callback.Invoke(ws);
            };
            wc.UploadStringAsync(new Uri(createProfileUri), "POST", SerializeProfile(newProfile));
        }

        /// <summary>
        /// Blocking counterpart of createProfile; the returned result also carries the response
        /// body that SyncHTTPPostRequest read.
        /// </summary>
        public WebServiceResult createProfileSync(Profile newProfile)
        {
            string createProfileUri = string.Format(PROFILES_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username);
            return SyncHTTPPostRequest(new Uri(createProfileUri), SerializeProfile(newProfile));
        }

        public void deleteProfile(string profileName, Action<WebServiceResult> callback)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The id fills the {2} segment, and the request goes through SyncHTTPDeleteRequest, so any
        /// status other than 200 is reported as a failure.
        /// </summary>
        public WebServiceResult deleteProfileSync(string profileId)
        {
            string deleteProfileUri = string.Format(PROFILE_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username, profileId);
            return SyncHTTPDeleteRequest(new Uri(deleteProfileUri));
        }

        public void readProfile(string profileNameOrId, string profileOwner, Action<Profile, WebServiceResult> callback) {
            ReadMyOrPublicProfile(profileNameOrId, profileOwner, callback);
        }

        /// <summary>
        /// The owner fills the {1} segment explicitly, so this can read another user's profile as
        /// well as the current user's. It reads the profile's aliases URI, and DeSerializeProfile
        /// runs inside the completion handler, so the synchronous relation lookup in
        /// BuildShortcutRelations also happens there before the callback fires.
        /// </summary>
        private void ReadMyOrPublicProfile(string profileNameOrId, string profileOwner, Action<Profile, WebServiceResult> callback)
        {
            string readProfileUri = string.Format(ALIASES_URI_FORMAT, ServiceSetting.ConnectionString, profileOwner, profileNameOrId);
            WebClient wc = GetWebClientWithHeaderProxy(string.Empty);
            wc.DownloadStringCompleted += (sender, e) =>
            {
                WebServiceResult ws = GetResult(e);
                Profile profile = null;
                if (string.IsNullOrEmpty(ws.errormsg))
                {
                    profile = DeSerializeProfile(e.Result);
                }
                callback.Invoke(profile, ws);
            };
            wc.DownloadStringAsync(new Uri(readProfileUri));

        }

        /// <summary>
        /// PUT to the current user's profile addressed by profile.IdOrName; the callback receives
        /// only the status result.
        /// </summary>
        public void updateProfile(Profile profile, Action<WebServiceResult> callback) {
            string updateProfileUri = string.Format(PROFILE_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username,profile.IdOrName);
            WebClient wc = GetWebClientWithHeaderProxy("text/xml");
            wc.UploadStringCompleted += (sender, e) =>
            {
                WebServiceResult ws = GetResult(e);
                callback.Invoke(ws);
            };
            wc.UploadStringAsync(new Uri(updateProfileUri), "PUT", SerializeProfile(profile));
        }
        /// <summary>
        /// Unlike updateProfile, the target URI comes from the profileId argument, not from the
        /// profile being sent.
        /// </summary>
        public WebServiceResult updateProfileSync(Profile newProfile, string profileId) {
            string updateProfileUri = string.Format(PROFILE_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username, profileId);
            return SyncHTTPPutRequest(new Uri(updateProfileUri), SerializeProfile(newProfile));
        }

       
        /// <summary>
        /// Not scoped to any user: only the connection string is filled in, and the body is parsed
        /// by the PublicProfiles(string) constructor.
        /// </summary>
        public void readPublicProfiles(Action<PublicProfiles, WebServiceResult> callback) {
            string readPublicProfileUri = string.Format(PUBLIC_PROFILES_URI_FORMAT, ServiceSetting.ConnectionString);
            WebClient wc = GetWebClientWithHeaderProxy("text/xml");
            wc.DownloadStringCompleted += (sender, e) =>
            {
                WebServiceResult ws = GetResult(e);
                PublicProfiles profile = null;
                if (string.IsNullOrEmpty(ws.errormsg))
                {
                    profile = new PublicProfiles(e.Result);
                }
                callback.Invoke(profile, ws);
            };
            wc.DownloadStringAsync(new Uri(readPublicProfileUri));
        }

        /// <summary>
        /// Reads the aliases under wsPath in a profile, falling back to the configured user when
        /// profile.UserName is null or empty. For example, a profile whose UserName is "" is read
        /// from the configured user's URI.
        /// </summary>
        public void readAlias(Profile profile, string wsPath, Action<List<ShortcutRelationItem>, WebServiceResult> callback) {
            string username = profile.UserName;
            if (string.IsNullOrEmpty(username))
            {
                username = ServiceSetting.username;
            }
            string readAliasUri = string.Format(ALIAS_URI_FORMAT, ServiceSetting.ConnectionString, username, profile.IdOrName, wsPath);
            WebClient wc = GetWebClientWithHeaderProxy("text/xml");
            wc.DownloadStringCompleted += (sender, e) =>
            {
                WebServiceResult ws = GetResult(e);
                // Created before parsing, so the callback always receives a list: empty on a
                // request error, and holding whatever was parsed before an exception on a parse
                // error.
                List<ShortcutRelationItem> aliases = new List<ShortcutRelationItem>();
                
                if (string.IsNullOrEmpty(ws.errormsg))
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(e.Result);
                        // Picks the Alias elements that are direct children of a root Alias
                        // element.
                        XmlNodeList nodeList = doc.SelectNodes("/Alias/Alias");
                        Dictionary<string, List<ShortcutRelationItem>> d = new Dictionary<string, List<ShortcutRelationItem>>();
                        foreach (XmlNode n in nodeList)
                        {
                            ShortcutRelationItem newAlias = ParseAlias(n);
                            aliases.Add(newAlias);
                            // Folders stay in the returned list but get no relation lookup.
                            if (newAlias.IsFolder)
                            {
                                continue;
                            }
                            // Aliases are grouped by XmimPath, so several aliases that point at
                            // the same path share one relation entry. Two aliases on path P and
                            // one on Q give d = {P: [a1, a2], Q: [a3]}.
                            if (!d.Keys.Contains(newAlias.XmimPath))
                            {
                                d.Add(newAlias.XmimPath, new List<ShortcutRelationItem>());
                            }
                            d[newAlias.XmimPath].Add(newAlias);
                        }
                        // Skips the relation request entirely when every alias was a folder or
                        // none were found.
                        if (d.Keys.Count() != 0)
                        {
                            BuildShortcutRelations(d);
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        Helper.LogError(ex);
                    }
                }
                callback.Invoke(aliases, ws);
            };
            wc.DownloadStringAsync(new Uri(readAliasUri));           
        }

        /// <summary>
        /// Sends all distinct paths in a single synchronous request that asks for columns,
        /// descriptions, paths and units but not children. It then matches each returned relInfo to
        /// a group by Helper.RelFullName; returned entries with no matching key are ignored, and
        /// items whose path is not returned keep no Relation.
        /// </summary>
        public void BuildShortcutRelations(Dictionary<string, List<ShortcutRelationItem>> items)
        {
            HashSet<string> wsPaths = new HashSet<string>(items.Keys);
            RelInfoRequestData rd = new RelInfoRequestData();
            rd.ShowChildren = false;
            rd.ShowColumns = true;
            rd.ShowColumnDesc = true;
            rd.ShowDescription = true;
            rd.ShowPath = true;
            rd.ShowUOM = true;
            relInfoPack pack = RelationService.GetRelPackSync(wsPaths, rd);
            // With no pack, the items are left without relations and no tree model is initialized.
            if (pack == null)
            {
                return;
            }
            foreach (relInfo ri in pack.RelInfo)
            {
                var path = Helper.RelFullName(ri);
                if (items.ContainsKey(path))
                {
                    // Every item in a group gets the same relInfo instance before its tree model
                    // is built, so InitTreeModel can rely on Relation already being set.
                    foreach (var i in items[path])
                    {
                        i.Relation = ri;
                        i.InitTreeModel(Dispatcher);
                    }
                }
            }
        }

        /// <summary>
        /// The description and xmimpath attributes are optional and default to empty strings. The
        /// name and xmimtype attributes are read without a null check, so a node missing either
        /// throws a NullReferenceException, and a non-integer xmimtype throws the Exception below.
        /// </summary>
        private ShortcutRelationItem ParseAlias(XmlNode n)
        {
            string description = string.Empty;
            if(n.Attributes["description"] != null)
            {
                description = n.Attributes["description"].Value;
            }
            string xmimPath = string.Empty;
            if (n.Attributes["xmimpath"] != null)
            {
                xmimPath = n.Attributes["xmimpath"].Value;
            }
            int xmimtype;
            if(!int.TryParse(n.Attributes["xmimtype"].Value, out xmimtype))
            {
                throw new Exception("xmimtype is bad");
            }
            
            // The integer is cast to ShortcutItemType without a range check: xmimtype="3" becomes
            // (ShortcutItemType)3 whether or not that value is defined.
            var r = ShortcutRelationItem.BuildItem(new ShortcutItemParams {
                name = n.Attributes["name"].Value,
                desc = description,
                xmimpath = xmimPath,
                xmimtype = (ShortcutItemType)xmimtype
            });

            return r;
            
        }

        public void updateAlias(string profileName, string wsPath, ShortcutRelationItem newAlias, Action<WebServiceResult> callback) {
            throw new NotImplementedException();
        }

        public void deleteAlias(string profileName, string wsPath, Action<WebServiceResult> callback) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Asynchronous POST of the alias XML, built with recursive set true, to the named
        /// profile's aliases collection of the current user.
        /// </summary>
        public void createAlias(string profileName, ShortcutRelationItem alias, Action<WebServiceResult> callback)
        {
            string createAliasUri = string.Format(ALIASES_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username, profileName);
            WebClient wc = GetWebClientWithHeaderProxy("text/xml");
            wc.UploadStringCompleted += (sender, e) =>
            {
                WebServiceResult ws = GetResult(e);
                callback.Invoke(ws);
            };
            wc.UploadStringAsync(new Uri(createAliasUri), "POST", SerializeAlias(alias));
        }
        public void updateAlias(string profileName, string wsPathsStr, ShortcutRelationItem alias, string queryParam, Action<WebServiceResult> callback) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Serializes into memory and reads the bytes back as a string. The Seek back to the start
        /// is required, because serialization leaves the position at the end and ReadToEnd would
        /// otherwise return an empty string.
        /// </summary>
        private string SerializeProfiles(UserProfiles profile)
        {
            using (MemoryStream stream = new MemoryStream())
            using (StreamReader readerStream = new StreamReader(stream))
            {
                ProfilesSerializer.Serialize(stream, profile);
                stream.Seek(0, SeekOrigin.Begin);
                return readerStream.ReadToEnd();
            }
        }

        /// <summary>
        /// Parses the same XML twice: XmlSerializer fills the profile's own fields, the items it
        /// produced are cleared, and the /Profile/Alias nodes are then rebuilt through ParseAlias
        /// so that they become items from ShortcutRelationItem.BuildItem with relations attached.
        /// </summary>
        private Profile DeSerializeProfile(string xml)
        {
            Profile profile = null;
            List<ShortcutRelationItem> shortcutRelationItems = null;
            using (StringReader sr = new StringReader(xml))
            {
                try
                {
                    // If the root is not a Profile, `as` yields null, ClearItems throws, the catch
                    // logs it and the method returns null.
                    profile = ProfileSerializer.Deserialize(XmlReader.Create(sr)) as Profile;
                    profile.ClearItems();
                    shortcutRelationItems = new List<ShortcutRelationItem>();
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);
                    XmlNodeList nl = doc.SelectNodes("/Profile/Alias");
                    Dictionary<string, List<ShortcutRelationItem>> d = new Dictionary<string, List<ShortcutRelationItem>>();
                    foreach (XmlNode n in nl)
                    {
                        ShortcutRelationItem newAlias = ParseAlias(n);
                        shortcutRelationItems.Add(newAlias);
                        if (newAlias.IsFolder)
                        {
                            continue;
                        }
                        if (!d.Keys.Contains(newAlias.XmimPath))
                        {
                            d.Add(newAlias.XmimPath, new List<ShortcutRelationItem>());
                        }
                        d[newAlias.XmimPath].Add(newAlias);
                    }
                    if (d.Keys.Count() != 0)
                    {
                        BuildShortcutRelations(d);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Helper.LogError(ex);
                }
                // Runs after the try block, so on a failure during alias parsing the profile still
                // receives the aliases parsed before the error.
                if (profile != null)
                {
                    profile.AddItems(shortcutRelationItems);
                }
            }
            return profile;
        }

        /// <summary>
        /// Same memory-stream and rewind pattern as SerializeProfiles, using ProfileSerializer.
        /// </summary>
        private string SerializeProfile(Profile profile)
        {
            using (MemoryStream stream = new MemoryStream())
            using (StreamReader readerStream = new StreamReader(stream))
            {
                ProfileSerializer.Serialize(stream, profile);
                stream.Seek(0, SeekOrigin.Begin);
                return readerStream.ReadToEnd();
            }
        }

        /// <summary>
        /// Builds one Alias element, appended to the document when inElement is null and otherwise
        /// under inElement. With recursive set true only the direct children are added, each with
        /// recursive false, so grandchildren are never written. A folder with two real children and
        /// one dummy child gives a root Alias holding two Alias elements.
        /// </summary>
        private void SerializeAlias(ShortcutRelationItem alias, bool recursive, XmlDocument doc, XmlElement inElement)
        {

            // With no document there is nowhere to append, so nothing is written.
            if(doc == null)
            {
                return;
            }
            XmlElement newAlias;
            if(inElement == null)
            {
                newAlias = (XmlElement)doc.AppendChild(doc.CreateElement("Alias"));
            }
            else
            {
                newAlias = (XmlElement)inElement.AppendChild(doc.CreateElement("Alias"));
            }
            newAlias.Attributes.Append(CreateAttribute(doc, "name", alias.Name));
            newAlias.Attributes.Append(CreateAttribute(doc, "description", alias.Desc));
            newAlias.Attributes.Append(CreateAttribute(doc, "xmimtype", alias.XmimType.ToString()));
            // The xmimpath attribute is written only when a path is set, which matches ParseAlias
            // treating a missing attribute as an empty path.
            if(!string.IsNullOrEmpty(alias.XmimPath))
            {
                newAlias.Attributes.Append(CreateAttribute(doc, "xmimpath", alias.XmimPath));
            }
            newAlias.Attributes.Append(CreateAttribute(doc, "aliasPath", alias.AliasPath));

            if (!recursive)
            {
                return;
            }

            foreach (ShortcutRelationItem a in alias.Items)
            {
                // Dummy items are skipped and never sent to the server.
                if (a is DummyShortcutRelationItem)
                {
                    continue;
                }
                SerializeAlias(a, false, doc, newAlias);
            }
        }

        private XmlAttribute CreateAttribute(XmlDocument doc, string name, string value)
        {
            XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = value;
            return attr;
        }

        /// <summary>
        /// Uses a fresh document for each call and returns only the root element's OuterXml, so the
        /// string has no XML declaration.
        /// </summary>
        private string SerializeAlias(ShortcutRelationItem alias)
        {
            XmlDocument doc = new XmlDocument();
            SerializeAlias(alias, true, doc, null);
            return doc.DocumentElement.OuterXml;
        }

        /// <summary>
        /// Synchronous POST of the alias XML, children included, to the aliases collection of the
        /// given profile id.
        /// </summary>
        public WebServiceResult createAliasSync(string profileId, ShortcutRelationItem alias)
        {
            string createAliasUri = string.Format(ALIASES_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username, profileId);
            return SyncHTTPPostRequest(new Uri(createAliasUri), SerializeAlias(alias));
        }

        /// <summary>
        /// The alias path fills the {3} segment as given, and the DELETE goes through
        /// SyncHTTPDeleteRequest.
        /// </summary>
        public WebServiceResult deleteAliasSync(string profileId, string aliasPath)
        {
            string deleteAliasUri = string.Format(ALIAS_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username, profileId, aliasPath);
            return SyncHTTPDeleteRequest(new Uri(deleteAliasUri));
        }

        /// <summary>
        /// queryParam is appended verbatim after "?" with no encoding and only when it is not null
        /// or empty. The body is PUT synchronously.
        /// </summary>
        public WebServiceResult updateAliasSync(string profileId, string aliasPath, ShortcutRelationItem alias, string queryParam)
        {
            string updateAliasUri = string.Format(ALIAS_URI_FORMAT, ServiceSetting.ConnectionString, ServiceSetting.username, profileId, aliasPath);
            if (!string.IsNullOrEmpty(queryParam))
            {
                updateAliasUri +=  "?" + queryParam;
            }
            return SyncHTTPPutRequest(new Uri(updateAliasUri), SerializeAlias(alias));
        }

        /// <summary>
        /// Uses HttpWebRequest with ServiceSetting.AuthHeader instead of WebClient. Any status
        /// other than 200 is turned into an exception, so 204 yields "Request failed, status code:
        /// 204". Every exception is caught, logged and passed to base.GetResult, so this method
        /// does not throw.
        /// </summary>
        public WebServiceResult SyncHTTPDeleteRequest(Uri sendUri)
        {
            Exception ex = null;
            try
            {
                HttpWebRequest httpRequest = GetHttpWebRequestWithHeaderProxy(sendUri, "DELETE", ServiceSetting.AuthHeader);
                using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception("Request failed, status code: " + ((int)(response.StatusCode)).ToString());
                    }
                }
            }
            catch (Exception e)
            {
                ex = e;
                Helper.LogError(ex);
            }
            return base.GetResult(ex, false);
        }

        /// <summary>
        /// Only WebException is caught, so other exceptions from UploadString reach the caller. On
        /// success Result holds the response body; on a WebException it stays an empty string.
        /// </summary>
        public WebServiceResult SyncHTTPPostRequest(Uri sendUri, string data)
        {
            Exception ex = null;
            WebClient wc = GetWebClientWithHeaderProxy("text/xml");
            string result = string.Empty;
            try
            {
                result = wc.UploadString(sendUri, "POST", data);
            }
            catch (WebException e)
            {
                ex = e;
                Helper.LogError(ex);
            }
            WebServiceResult wsr = base.GetResult(ex, false);
            wsr.Result = result;
            return wsr;
        }

        /// <summary>
        /// Same contract as SyncHTTPPostRequest but for a GET: Result holds the downloaded body, or
        /// an empty string after a WebException.
        /// </summary>
        public WebServiceResult SyncHTTPGetRequest(Uri sendUri)
        {
            Exception ex = null;
            WebClient wc = GetWebClientWithHeaderProxy("text/xml");
            string result = string.Empty;
            try
            {
                result = wc.DownloadString(sendUri);
            }
            catch (WebException e)
            {
                ex = e;
                Helper.LogError(ex);
            }
            WebServiceResult wsr = base.GetResult(ex, false);
            wsr.Result = result;
            return wsr;
        }

        /// <summary>
        /// The response body is discarded, so Result keeps whatever base.GetResult put there.
        /// </summary>
        public WebServiceResult SyncHTTPPutRequest(Uri sendUri, string data)
        {
            Exception ex = null;
            WebClient wc = GetWebClientWithHeaderProxy("text/xml");
            try
            {
                wc.UploadString(sendUri, "PUT", data);
            }
            catch (WebException e)
            {
                ex = e;
                Helper.LogError(ex);
            }
            return base.GetResult(ex, false);
        }

        /// <summary>
        /// A Status of -1 is reported as OK; any other value is cast directly, so 404 becomes
        /// HttpStatusCode.NotFound, and numbers with no named member pass through unchanged.
        /// </summary>
        public static HttpStatusCode GetHttpCode(WebServiceResult result)
        {
            if (result.Status == -1)
            {
                return HttpStatusCode.OK;
            }
            return (HttpStatusCode)(result.Status);
        }

    }
}
