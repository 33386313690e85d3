/*
 * Models each user's feature entitlements as JSON data contracts and decides, per add-in function,
 * whether the user may call it and what message explains a refusal. RetrieveEntitlementForUser
 * drives the flow. Without a server URL it reads the local cache. Otherwise it downloads the
 * user's entry to a temporary file, parses it as plain JSON, merges it by user name into the
 * Base64-encoded cache of all users and writes that cache back. When nothing usable is downloaded
 * it falls back to the cache. Each check compares the expiry of the Basic, Advanced or Upload tier
 * with the current date.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xaml;
using System.Xml.Serialization;
using MIMICShared.Services;
using EvdaNex.RTD;
using Utilities;

namespace MIMICShared.Model
{
    /// <summary>
    /// Root object of the cache file, with one entry per user. "entitlements" is a required member,
    /// so a file without it fails to deserialise.
    /// </summary>
    [DataContract]
    public class FeaturesEntForUsers
    {
        [DataMember(IsRequired = true, Name = "entitlements")]
        public List<FeaturesEntWithUserName> Entitlements { get; set; }

        /// <summary>
        /// Matches user names ignoring case under the current culture and returns the first hit.
        /// Returns null when the list is null, empty or has no match.
        /// </summary>
        public FeaturesEntWithUserName GetEntByUser(string username)
        {
            if (Entitlements == null || Entitlements.Count == 0)
            {
                return null;
            }

            return Entitlements.FirstOrDefault(appEntitlement => appEntitlement.UserName.Equals(username, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Return false if no udpated is needed. returns true if an entry was updated.
        /// </summary>
        public bool UpdateEntForUser(string username, FeaturesEntWithoutUserName features)
        {
            // A null list is created with this user as its only entry.
            if (Entitlements == null)
            {
                Entitlements = new List<FeaturesEntWithUserName>();
                Entitlements.Add(new FeaturesEntWithUserName() { UserName = username, Features = features.Features });
                return true;
            }

            foreach (var featUserName in Entitlements)
            {
                if (featUserName.UserName.Equals(username, StringComparison.CurrentCultureIgnoreCase))
                {
                    // If the stored Features equal the new ones, nothing changes. Otherwise the
                    // stored Features are replaced in place. A user who is not found is appended
                    // at the end.
                    if (featUserName.Features.Equals(features.Features))
                    {
                        return false;
                    }
                    featUserName.Features = features.Features;
                    return true;
                }
            }

            Entitlements.Add(new FeaturesEntWithUserName() { UserName = username, Features = features.Features });
            return true;
        }
    }

    /// <summary>
    /// Per-user cache entry, in which UserName maps to the required "uuid" field.
    /// </summary>
    [DataContract]
    public class FeaturesEntWithUserName
    {
        [DataMember(IsRequired = true, Name = "uuid")]
        public String UserName { get; set; }

        [DataMember(IsRequired = false, Name = "features")]
        public FeaturesEnt Features { get; set; }
    }

    /// <summary>
    /// The entitlement answer for one user. Null Features means nothing was retrieved:
    /// FailToRetrieveFeatures is then true, and each Is...Entitled property below returns true
    /// because the status helpers return an empty string.
    /// </summary>
    [DataContract]
    public class FeaturesEntWithoutUserName
    {
        [DataMember(IsRequired = false, Name = "features")]
        public FeaturesEnt Features { get; set; }
        /// <summary>
        /// These are the messages the status helper returns. The {0} in EntitlementExpired receives
        /// the expiration DateTime.
        /// </summary>
        public static string NotEntitled = "You are not entitled to the function.";
        public static string EntitlementExpired = "Your entitlement to the function expires on {0}";
        public bool FailToRetrieveFeatures
        {
            get { return Features == null; }
        }
        /// <summary>
        /// Status strings: empty means entitled or Features unknown, and any other value is the
        /// refusal reason.
        /// </summary>
        private string BasicEntitled
        {
            get
            {
                if (Features != null)
                {
                    return GetEntitlementStatus(Features.Basic);
                }

                return String.Empty;
            }
        }

        private string AdvancedEntitled
        {
            get
            {
                if (Features != null)
                {
                    return GetEntitlementStatus(Features.Advanced);
                }

                return String.Empty;
            }
        }

        private string UploadEntitled
        {
            get
            {
                if (Features != null)
                {
                    return GetEntitlementStatus(Features.Upload);
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Returns an empty string when the tier is valid, NotEntitled when the tier is absent, and
        /// the expiry message otherwise. An expiry later than now counts as valid, and so does one
        /// on today's calendar date even if its time has passed. For example, an expiry at midnight
        /// today checked at noon is accepted.
        /// </summary>
        private string GetEntitlementStatus(EntInfo ent)
        {
            if (Features == null)
            {
                return String.Empty;
            }

            if (ent == null)
            {
               return NotEntitled;
            }

            DateTime now = DateTime.Now;
            if (ent.ExpirationDate.CompareTo(now) >= 0 || (ent.ExpirationDate.Year == now.Year && ent.ExpirationDate.Month == now.Month && ent.ExpirationDate.Day == now.Day))
            {
                return String.Empty;
            }

            return String.Format(EntitlementExpired, ent.ExpirationDate);

        }

        public bool IsUploadEntitled
        {
            get { return String.IsNullOrEmpty(UploadEntitled); }
        }

        /// <summary>
        /// SR is granted when either Basic or Advanced is unexpired. CS follows SR.
        /// </summary>
        public bool IsSREntitled
        {
            get { return String.IsNullOrEmpty(BasicEntitled) || String.IsNullOrEmpty(AdvancedEntitled); }
        }

        public bool IsCSEntitled
        {
            get { return IsSREntitled; }
        }

        /// <summary>
        /// QR needs an unexpired Advanced tier, and FX and Path follow QR.
        /// </summary>
        public bool IsQREntitled
        {
            get { return String.IsNullOrEmpty(AdvancedEntitled); }
        }

        public bool IsFXEntitled
        {
            get { return IsQREntitled; }
        }
 
        public bool IsPathEntitled
        {
            get { return IsQREntitled; }
        }

        /// <summary>
        /// Maps a function to its tier check. SR and CS accept Basic or Advanced, while QR, FX and
        /// the listed list, insert, file and chart functions need Advanced. Upload is not
        /// consulted, and any function not listed is allowed.
        /// </summary>
        private bool IsFuncEntitled(AddinConstants.Functions function)
        {
            switch (function)
            {
                case AddinConstants.Functions.SR:
                    return IsSREntitled;
                case AddinConstants.Functions.CS:
                    return IsCSEntitled;
                case AddinConstants.Functions.QR:
                    return IsQREntitled;
                case AddinConstants.Functions.FX:
                    return IsFXEntitled;
                case AddinConstants.Functions.WORDPAGE:
                case AddinConstants.Functions.FTLIST:
                case AddinConstants.Functions.CHART:
                case AddinConstants.Functions.FTINS:
                case AddinConstants.Functions.EXTENDEDFILE:
                case AddinConstants.Functions.WIFILE:
                case AddinConstants.Functions.WIIDLIST:
                case AddinConstants.Functions.FLDINS:
                case AddinConstants.Functions.WIIDREF:
                case AddinConstants.Functions.QRSUM:
                case AddinConstants.Functions.QRINS:
                case AddinConstants.Functions.QRIDLIST:
                case AddinConstants.Functions.FLDLIST:
                case AddinConstants.Functions.EVIDLIST:
                case AddinConstants.Functions.EVLIST:
                case AddinConstants.Functions.DCIINS:
                case AddinConstants.Functions.PATH:
                    return IsPathEntitled;
            }
            return true;
        }
        
        

        /// <summary>
        /// Return why the function is not entitled.
        /// </summary>
        public string GetNotEntitledReason(AddinConstants.Functions function)
        {
            // Unknown features or an allowed function give an empty result, so any non-empty
            // return value is a refusal.
            if (Features == null || IsFuncEntitled(function))
            {
                return string.Empty;
            }

            switch (function)
            {
                case AddinConstants.Functions.SR:
                case AddinConstants.Functions.CS:
                {
                    // For SR and CS the Basic reason takes precedence, falling back to the
                    // Advanced reason.
                    string escMsg = GetEntitlementStatus(Features.Basic);
                    if (String.IsNullOrEmpty(escMsg))
                    {
                        escMsg = GetEntitlementStatus(Features.Advanced);
                    }
                    return escMsg;
                }
                case AddinConstants.Functions.QR:
                case AddinConstants.Functions.FX:
                case AddinConstants.Functions.WORDPAGE:
                case AddinConstants.Functions.FTLIST:
                case AddinConstants.Functions.CHART:
                case AddinConstants.Functions.FTINS:
                case AddinConstants.Functions.EXTENDEDFILE:
                case AddinConstants.Functions.WIFILE:
                case AddinConstants.Functions.WIIDLIST:
                case AddinConstants.Functions.FLDINS:
                case AddinConstants.Functions.WIIDREF:
                case AddinConstants.Functions.QRSUM:
                case AddinConstants.Functions.QRINS:
                case AddinConstants.Functions.QRIDLIST:
                case AddinConstants.Functions.FLDLIST:
                case AddinConstants.Functions.EVIDLIST:
                case AddinConstants.Functions.EVLIST:
                case AddinConstants.Functions.DCIINS:
                case AddinConstants.Functions.PATH:
                {
                    // The Advanced-only functions report the Advanced tier's reason.
                    return GetEntitlementStatus(Features.Advanced);
                }
                
                    
            }

            return string.Empty;
        }
         
    }

    /// <summary>
    /// The three tiers; each may be missing, and a missing tier reads as NotEntitled.
    /// </summary>
    [DataContract]
    public class FeaturesEnt
    {
        #region Properties

        [DataMember(IsRequired = false, Name = "Basic")] 
        public EntInfo Basic { get; set; }

        [DataMember(IsRequired = false, Name = "Upload")] 
        public EntInfo Upload { get; set; }

        [DataMember(IsRequired = false, Name = "Advanced")] 
        public EntInfo Advanced { get; set; }

        #endregion
    }


    [DataContract]
    public class EntInfo
    {
        [DataMember(IsRequired = false, Name = "config")]
        public Config Config { get; set; }

        [DataMember(IsRequired = false, Name = "description")]
        public String Description { get; set; }

        [DataMember(IsRequired = false, Name = "expires")]
        public String Expires { get; set; }

        /// <summary>
        /// Parsed with the add-in's culture format provider on every read. If parsing fails the
        /// result is DateTime.MinValue, which GetEntitlementStatus treats as expired.
        /// </summary>
        [XmlIgnore]
        public DateTime ExpirationDate
        {
            get
            {
                DateTime expirationDt;
                DateTime.TryParse(Expires, AddinConstants.CURRENT_CULTURE_FORMATPROVIDER, System.Globalization.DateTimeStyles.None, out expirationDt);
                return expirationDt;


            }
        }

    }

    [DataContract]
    public class Config
    {
    }

    /// <summary>
    /// Loads entitlements from the server or the local cache. The timeouts are in milliseconds.
    /// </summary>
    public class Entitlements
    {
        public static int LocalFileAgingDays = 31;
		/// <summary>
		/// Assigned to HttpWebRequest.Timeout, so 60000 waits up to one minute for the response.
		/// </summary>
		public static int ENT_REQUEST_TIMEOUT = 60000;
		public static int RTDENT_REQUEST_TIMEOUT = 30000;

        /// <summary>
        /// Retrieve entitlement from either server (if possible or using local cache).
        /// </summary>
        public static FeaturesEntWithoutUserName RetrieveEntitlementForUser(string username,string password)
        {
            // retValue starts with null Features. It is returned unchanged when no source yields
            // an entitlement, so callers then see FailToRetrieveFeatures set.
            FeaturesEntWithoutUserName retValue = new FeaturesEntWithoutUserName();

            FeaturesEntWithoutUserName entFeature = null;


            Stopwatch watch = new Stopwatch();
            // Any exception in this block is logged, and the method continues with whatever
            // entFeature holds. A failure after the download was parsed therefore still returns
            // the downloaded features.
            try
            {
                watch.Reset();
                watch.Start();
                string entUrl = RTDHelper.Get_EntSeverURL;
                watch.Stop();
                // Each step's timing is written through LogError.
                Helper.LogError("\r\n2. Got Entitlement Server URL (" + entUrl + ") from local file in " + watch.ElapsedMilliseconds + "ms. \r\n");   
                
                if (string.IsNullOrEmpty(entUrl))
                {
                    watch.Reset();
                    watch.Start();
                    // Try to get info from local file if not.
                    entFeature = GetEntFromLocalFileForUser(username);
                    watch.Stop();
                    Helper.LogError("\r\n 1. Got Entitlement from local file in " + watch.ElapsedMilliseconds + "ms. \r\n");   

                }
                else
                {
                    string userPass = Helper.GetAuthHeader(username, password);

                    string requestUrl = entUrl + "/ent_server/ws/entitlements?appid=YOUR_APP_ID&uuid=" + username;

                    watch.Reset();
                    watch.Start();
                    // The response body goes to the temporary file, and the returned value is its
                    // byte count. A count of 0 skips parsing and leads to the cache fallback
                    // below.
                    int dataSize = DownloadEntInfoFromServer(requestUrl, GetPathOfTempEntFile, userPass);
                    watch.Stop();
                    Helper.LogError("\r\n3. Got Entitlement from server in " + watch.ElapsedMilliseconds + "ms (" + dataSize + "bytes). \r\n");

                    if (dataSize > 0)
                    {
                        watch.Reset();
                        watch.Start();
                        // The downloaded file is plain JSON, so the Base64 step is not requested.
                        entFeature = GetEntFromFile<FeaturesEntWithoutUserName>(GetPathOfTempEntFile, false);

                        watch.Stop();
                        Helper.LogError("\r\n4. Read Entitlement from downloaded file in " + watch.ElapsedMilliseconds +"ms (" +dataSize + "bytes). \r\n");
                    }
                    
                    if (entFeature != null)
                    {
                        watch.Reset();
                        watch.Start();
                        // Reading the whole cache before updating keeps other users' entries when
                        // the file is rewritten. A missing or unreadable cache starts a new, empty
                        // one.
                        FeaturesEntForUsers entUsers = GetEntFromFile<FeaturesEntForUsers>(GetPathOfLocalEntFile, true);
                        watch.Stop();
                        Helper.LogError("\r\n5. Read Entitlement from local file in " + watch.ElapsedMilliseconds + "ms (" + dataSize + "bytes). \r\n");

                         if (entUsers == null)
                        {
                            entUsers = new FeaturesEntForUsers();
                        }

                        // The cache is written back even when UpdateEntForUser reports that
                        // nothing changed.
                        entUsers.UpdateEntForUser(username, entFeature);

                        watch.Reset();
                        watch.Start();
                        SaveEntsToLocalFile(GetPathOfLocalEntFile, entUsers);
                        watch.Stop();
                        Helper.LogError("\r\n6. Saved Entitlement update back to local file in " + watch.ElapsedMilliseconds + "ms. \r\n");
                    }
                    else
                    {
                         watch.Reset();
                         watch.Start();
                        // Try to get info from local file if not.
                        entFeature = GetEntFromLocalFileForUser(username);
                        watch.Stop();
                        Helper.LogError("\r\n7. Read Entitlement from local file in " + watch.ElapsedMilliseconds + "ms. \r\n");

                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }


            // If we don't find it from local file, let's fail gracefully, i.e, we let the entitlement flag set to false, so we can continue to work.
            if (entFeature == null)
            {
                return retValue;
            }

            retValue.Features = entFeature.Features;

            return retValue;
        }

        /// <summary>
        /// Creates or truncates localFilename before sending the request, so a failed request
        /// leaves an empty file behind. Copies the body in 1 KB reads until Read returns 0 and
        /// returns the total bytes written. Errors are logged, and the count read so far is
        /// returned.
        /// </summary>
        private static int DownloadEntInfoFromServer(string entUrl, string localFilename, string auth)
        {
            int retValue = 0;
            Stream responseStream = null;
            Stream fs = null;
            HttpWebResponse response = null;
         
            try
            {
                fs = File.Create(localFilename);

                HttpWebRequest request = ServiceBase.GetHttpWebRequestWithProxyForEnt(entUrl);
                request.Headers.Add("Authorization", auth);

                Stopwatch watch15 = new Stopwatch();
                watch15.Start();

                request.Timeout = ENT_REQUEST_TIMEOUT;
                response = (HttpWebResponse)request.GetResponse();

                watch15.Stop();
                Helper.LogError("\r\n Entitlements.DownloadEntInfoFromServer, request.GetResponse in " + watch15.ElapsedMilliseconds + "ms. \r\n"); 

                responseStream = response.GetResponseStream();

                if (responseStream != null)
                {
                    // Buffer to read 1K bytes out of response stream into the file per read
                    byte[] buffer = new byte[1024];

                    int bytesRead;

                    do
                    {
                        bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                        fs.Write(buffer, 0, bytesRead);
                        retValue += bytesRead;
                    } while (bytesRead > 0);
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
            finally
            {
                // The response, stream and file are closed here whether or not the copy completed.
                if (response != null)
                {
                    response.Close();
                }
                if (responseStream != null)
                {
                    responseStream.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return retValue;

        }

        /// <summary>
        /// Looks the user up in the Base64-encoded cache. Returns null when the file is missing or
        /// unreadable, or holds no entry for that user.
        /// </summary>
        private static FeaturesEntWithoutUserName GetEntFromLocalFileForUser(string username)
        {
            FeaturesEntForUsers featuresForAllUsers = GetEntFromFile<FeaturesEntForUsers>(GetPathOfLocalEntFile, true);
            if (featuresForAllUsers != null)
            {
                FeaturesEntWithUserName entForUser = featuresForAllUsers.GetEntByUser(username);
                if (entForUser != null)
                {
                    return new FeaturesEntWithoutUserName() { Features = entForUser.Features };
                }
            }
            return null;
        }

        private static string GetPathOfTempEntFile
        {
            get
            {
                return Path.Combine(Helper.GetPathFromEnv(), "ent.txt");
            }
        }

        private static string GetPathOfLocalEntFile
        {
            get
            {
                return Path.Combine(Helper.GetPathFromEnv(), "entitlements.txt");
            }
        }

        /// <summary>
        /// Replaces the file with the Base64 of the JSON's Encoding.Default bytes. Errors are
        /// logged, not thrown.
        /// </summary>
        private static void SaveEntsToLocalFile(string filename, FeaturesEntForUsers featuresForAllUsers)
        {
            try
            {
                string json = Serialise(featuresForAllUsers);
                json = Convert.ToBase64String(Encoding.Default.GetBytes(json));
                using (TextWriter sw = new StreamWriter(filename))
                {
                    sw.Write(json);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }
        
        /// <summary>
        /// Returns default(T), which is null for these classes, when the file does not exist. Read,
        /// Base64 and JSON errors are logged and also give default(T). needDecrypt reverses the
        /// Base64 layer written by SaveEntsToLocalFile.
        /// </summary>
        private static T GetEntFromFile<T>(string filename, bool needDecrypt)
        {
            T retValue = default(T);
            try
            {
                if (File.Exists(filename))
                {
                    using (TextReader sr = new StreamReader(filename))
                    {
                        string json = sr.ReadToEnd();
                        if (needDecrypt)
                        {
                            json = Encoding.UTF8.GetString(Convert.FromBase64String(json));
                        }
                        retValue = Deserialise<T>(json);
                    }
                }

                return retValue;
            }
            catch (Exception e)
            {
                Helper.LogError(e);
            }
            return retValue;
        }

        /// <summary>
        /// Hands the text to DataContractJsonSerializer as UTF-16 bytes. A missing required member
        /// throws, and the caller catches and logs it.
        /// </summary>
        private static T Deserialise<T>(string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                return (T)(new DataContractJsonSerializer(typeof(T)).ReadObject(stream));
            }
        }

        /// <summary>
        /// Serialises using the runtime type of obj and decodes the output bytes with
        /// Encoding.Default.
        /// </summary>
        public static string Serialise<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                return Encoding.Default.GetString(stream.ToArray());
            }
        }
    }
}
