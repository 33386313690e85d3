/*
 * Sends credentialed HTTP requests and reads their text replies, using the email and password
 * given to the constructor for every instance call; static members take credentials as arguments
 * instead. POST helpers write an ISO-8859-1 body, and GET helpers use a request builder that
 * supplies any body itself. GetSourceFiles lists a feed's items, served from a cache when one is
 * stored. The static GetSourceFile downloads a file into a per-feed folder once, then opens it
 * with Excel or with the file's associated program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using MIMICShared;
using SelraVik.Class;
using Newtonsoft.Json;
using System.Windows.Forms;
using EvdaNex.RTD;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace TORNERO.MarketPlace
{
    public class SecurityRequest
    {
        /// <summary>
        /// Set only in the constructor, so a different account needs a new instance.
        /// </summary>
        private string m_strEmail;
        private string m_strPassword;

        public SecurityRequest(string email, string password)
        {
            m_strEmail = email;
            m_strPassword = password;
        }

        /// <summary>
        /// Returns the whole response body as text, or an empty string when the response has no
        /// stream. Only the read is inside the try: failures while writing the body propagate
        /// unchanged, and a WebException is rethrown after its error response is closed.
        /// </summary>
        public string GetMetaData(string url, string acceptHeader, string payload)
        {
            string email = m_strEmail;
            string password = m_strPassword;
            HttpWebRequest request = Helper.GetHttpWebRequestForMP(url, email, password, string.Empty, false);
            request.Method = "POST";
            request.Timeout = 1800000; // 30 minutes
            // Each character becomes one byte; characters outside Latin-1 are replaced with '?',
            // so "€5" is sent as "?5".
            byte[] byteArray = Encoding.GetEncoding("ISO-8859-1").GetBytes(payload);
            // ContentLength counts bytes and must be set before GetRequestStream; with one byte
            // per character a 3-character payload gives 3.
            request.ContentLength = byteArray.Length;
            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Flush();
            dataStream.Close();
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Helper.LogInfo("response URI is :" + response.ResponseUri.ToString() + "\r\n responseid is :" + response.Headers["X-API-RequestId"]);
                    Stream receiveStream = response.GetResponseStream();
                    if (receiveStream != null)
                    {
                        StreamReader reader = new StreamReader(receiveStream);
                        // StreamReader decodes as UTF-8 unless a byte order mark names another
                        // encoding.
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                // An error reply is closed as well, so that its connection is free for the next request.
                ex.Response?.Close();
                throw;
            }
            // Reached only when GetResponseStream returned null.
            return string.Empty;
        }

        /// <summary>
        /// Sends the same kind of POST as GetMetaData, and also sets Accept and a text/plain
        /// content type. It swallows every exception: it logs it, closes any error response and
        /// returns an empty string, so callers cannot tell a failure from an empty body.
        /// </summary>
        public string GetFwdCurve(string url, string acceptHeader, string payload)
        {
            try
            {
                string email = m_strEmail;
                string password = m_strPassword;
                HttpWebRequest request = Helper.GetHttpWebRequestForMP(url, email, password, string.Empty, false);
                request.Method = "POST";
                // Timeout covers getting the request stream and the response; reading the body is
                // limited separately by ReadWriteTimeout.
                request.Timeout = 1800000; // 30 minutes
                request.Accept = acceptHeader;
                request.ContentType = "text/plain";
                byte[] byteArray = Encoding.GetEncoding("ISO-8859-1").GetBytes(payload);
                request.ContentLength = byteArray.Length;
                Stream dataStream = request.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Flush();
                dataStream.Close();
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Helper.LogInfo("response URI is :" + response.ResponseUri.ToString() + "\r\n responseid is :" + response.Headers["X-API-RequestId"]);
                    Stream receiveStream = response.GetResponseStream();
                    if (receiveStream != null)
                    {
                        StreamReader reader = new StreamReader(receiveStream);
                        return reader.ReadToEnd();
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Request failed, e={0}", ex));
                (ex as WebException)?.Response?.Close();
                return string.Empty;
            }
        }

        /// <summary>
        /// Serialises with the runtime type from obj.GetType(), so a null obj throws; for example
        /// new Payload4FwdCurve("x") gives {"formula":"x","type":"JS"}, with members in
        /// alphabetical order because no Order is set.
        /// </summary>
        public static string Serialise<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            using (MemoryStream memoryStream = new MemoryStream())
            {
                serializer.WriteObject(memoryStream, obj);
                return Encoding.Default.GetString(memoryStream.ToArray());
            }
        }


        /// <summary>
        /// The HTTP method (GET by default) and the Accept header are passed to the request
        /// builder. Any failure is logged and rethrown, and a WebException's error response is
        /// closed first.
        /// </summary>
        public string GetData(string url, string acceptHeader, string method = "GET")
        {
            try
            {
                string email = m_strEmail;
                string password = m_strPassword;
                HttpWebRequest request = Helper.GetHttpWebRequestForMP(url, email, password, acceptHeader, false, method);
                request.Timeout = 1800000; // 30 minutes
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Helper.LogInfo("response URI is :" + response.ResponseUri.ToString() + "\r\n responseid is :" + response.Headers["X-API-RequestId"]);
                    Stream receiveStream = response.GetResponseStream();
                    if (receiveStream != null)
                    {
                        StreamReader reader = new StreamReader(receiveStream);
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception whatHappened)
            {
                Helper.LogError(whatHappened);
                (whatHappened as WebException)?.Response?.Close();
                throw;
            }
            return string.Empty;
        }

        /// <summary>
        /// The body is handed to GetHttpWebRequestPostForLds, so this overload writes nothing to
        /// the request itself; failures are logged and rethrown, as in the GET overload.
        /// </summary>
        public string GetData(string url, string requestBody, string acceptHeader, string contentType, string method = "POST")
        {
            try
            {
                string email = m_strEmail;
                string password = m_strPassword;
                HttpWebRequest request = Helper.GetHttpWebRequestPostForLds(url, requestBody, email, password, acceptHeader, contentType, false, method);
                request.Timeout = 1800000; // 30 minutes
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Helper.LogInfo("response URI is :" + response.ResponseUri.ToString() + "\r\n responseid is :" + response.Headers["X-API-RequestId"]);
                    Stream receiveStream = response.GetResponseStream();
                    if (receiveStream != null)
                    {
                        StreamReader reader = new StreamReader(receiveStream);
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception whatHappened)
            {
                Helper.LogError(whatHappened);
                (whatHappened as WebException)?.Response?.Close();
                throw;
            }
            return string.Empty;
        }

        /// <summary>
        /// Lists up to 50 items of a feed, newest first (reverse=true), with subitems included.
        /// </summary>
        public static List<FeedSource> GetSourceFiles(string selectedFeedName, string Email, string Password, int skipCount = 0)
        {
            // A cache hit is returned as-is, whatever skipCount is; this method reads the cache
            // but never adds to it.
            if (LDSConstants.FeedSourceListCache[selectedFeedName] != null)
            {
                return (LDSConstants.FeedSourceListCache[selectedFeedName] as List<FeedSource>);
            }
            // With skipCount 0 the query ends in "skip="; with 100 it ends in "limit=50&skip=100".
            string skip = skipCount == 0 ? "" : skipCount.ToString();
            string itemsQuery = string.Format("items?includeSubitems=true&reverse=true&limit={0}&skip={1}", 50, skip);
            // No separator is added between LDSConstants.URL and the feed name.
            string url = string.Concat(LDSConstants.URL, selectedFeedName, "/", itemsQuery);
            SecurityRequest request = new SecurityRequest(Email, Password);
            // With two string arguments this calls the GET overload, since the body overload needs
            // at least four.
            string data = request.GetData(url, string.Empty);
            List<FeedSource> objFeedSource = (List<FeedSource>)JsonConvert.DeserializeObject(data, typeof(List<FeedSource>));
            // A null list from deserialisation is returned as null; the helper ignores it.
            UpdateNullInnerFiles(objFeedSource);
            return objFeedSource;
        }

        /// <summary>
        /// After this call no item has null innerFiles: each null becomes a one-element array with
        /// a default FeedSourceInnerFile, while a non-null empty array stays empty.
        /// </summary>
        private static void UpdateNullInnerFiles(List<FeedSource> lstFeedSource)
        {
            if (lstFeedSource == null)
            {
                return;
            }
            foreach (FeedSource feedSource in lstFeedSource)
            {
                if (feedSource.innerFiles == null)
                {
                    feedSource.innerFiles = new FeedSourceInnerFile[] { new FeedSourceInnerFile() };
                }
            }
        }

        /// <summary>
        /// Downloads to fileName, overwriting any file there, then opens it; unlike the static
        /// overload it catches nothing, so download and start errors reach the caller.
        /// </summary>
        public void GetSourceFile(string url, string fileName)
        {
            TimeoutWebClient wc = new TimeoutWebClient();
            if (Utilities.GlobalSettingsUtils.SendUserAgent)
            {
                wc.Headers.Add("User-Agent", Helper.GetUserAgent());
            }
            wc.Credentials = new NetworkCredential(m_strEmail, m_strPassword);
            // The proxy is chosen from the target URI before the download starts.
            Helper.SetProxyIfNeededForLds(wc, new Uri(url));
            // The Authorization header is sent with the first request, while the NetworkCredential
            // is used only if the server answers with an authentication challenge.
            wc.Headers.Add("Authorization", RTDHelper.GetAuthHeader(m_strEmail, m_strPassword));
            wc.DownloadFile(url, fileName);
            // Starting a document path relies on shell execution, so the file opens in its
            // associated program.
            Process proc = new Process();
            proc.StartInfo.FileName = fileName;
            proc.Start();
        }
        
        /// <summary>
        /// Keeps only ASCII letters, digits, underscore, hyphen, dot and space; for example
        /// "a/b:c?.csv" becomes "abc.csv", and "é" is dropped.
        /// </summary>
        public static string SafeFilename(string filename)
        {
            return filename = Regex.Replace(filename, "[^a-zA-Z0-9_\\-\\. ]+", "");
        }

        /// <summary>
        /// Compared case-insensitively with the end of the associated program's path.
        /// </summary>
        public const string Excel = "Excel.exe";

        /// <summary>
        /// Does nothing when parentFileName is null. Every failure, including the path check, ends
        /// in the error message box and is not rethrown.
        /// </summary>
        public static void GetSourceFile(string url, string fileName, string parentFileName, string email, string password)
        {
            try
            {
                //Parent files are coming with .zip extension.
                //We need to remove the extension if parent file name has the .zip extension.
                if (!string.IsNullOrEmpty(parentFileName) && parentFileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    // For example "feed.ZIP" has length 8, so its first 4 characters "feed" are
                    // kept.
                    int childFileNameLength = parentFileName.Length;
                    parentFileName = parentFileName.Substring(0, (childFileNameLength - 4));
                }   
                // An empty parentFileName passes this check and makes the feed folder the source
                // folder itself.
                if (parentFileName != null)
                {
                    string sourceFileFolder = RTDHelper.GetFolderForSourceFile();
                    var feedFilesFoler = Path.Combine(sourceFileFolder, parentFileName);
                    // Both the feed folder and the target file must resolve under the source
                    // folder; "..\\x" or a rooted fileName (which Path.Combine returns unchanged)
                    // fails and throws.
                    if (!IsInsideFolder(sourceFileFolder, feedFilesFoler) ||
                        !IsInsideFolder(sourceFileFolder, Path.Combine(feedFilesFoler, fileName)))
                    {
                        throw new InvalidOperationException("Source file path is outside the source file folder.");
                    }
                    if (!Directory.Exists(feedFilesFoler))
                    {
                        // create all feed files and heirachy of child files (folders) inside the app folder if does not exist.
                        Directory.CreateDirectory(feedFilesFoler);
                    }

                    // everthing related to a feed would be created inside its folder.
                    string filePath = Path.Combine(feedFilesFoler, fileName);
                    string applicationTypePath;
                    // An existing file is reused, so this method never downloads it again.
                    if (!File.Exists(filePath))
                    {
                        TimeoutWebClient wc = new TimeoutWebClient();
                        if (Utilities.GlobalSettingsUtils.SendUserAgent)
                        {
                            wc.Headers.Add("User-Agent", Helper.GetUserAgent());
                        }
                        wc.Credentials = new NetworkCredential(email, password);
                        Helper.SetProxyIfNeededForLds(wc, new Uri(url));
                        wc.Headers.Add("Authorization", RTDHelper.GetAuthHeader(email, password));
                        wc.DownloadFile(url, filePath);
                    }
                    //Here we would find out whether excel is the associated application for opening the file. In this case we would be setting the application path for excel and then this file.
                    applicationTypePath = FindExecutable(filePath);
                    // FindExecutable returns an empty string when no program is associated; that
                    // fails this test and takes the shell branch.
                    if (applicationTypePath.EndsWith(Excel, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The quotes keep a path with spaces as one argument to Excel.
                        Process.Start(applicationTypePath, "\"" + filePath + "\"");
                    }
                    else
                    {
                        Process proc = new Process();
                        proc.StartInfo.FileName = filePath;
                        proc.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to retrieve the source file", "Error", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// shell32 writes the associated program's path into lpResult; the wrapper below treats
        /// return codes under 32 as failure.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
        private static extern int FindExecutable(string lpFile, string lpDirectory, [Out] StringBuilder lpResult);

        private static string FindExecutable(string path)
        {
            // The buffer holds 1024 characters, more than the classic 260-character path limit.
            StringBuilder r = new StringBuilder(1024);
            if (FindExecutable(path, string.Empty, r) < 32) return string.Empty;
            return r.ToString();
        }

        /// <summary>
        /// Both paths are made absolute, stripped of trailing separators and given exactly one, so
        /// a sibling with a shared prefix fails: "C:\\src" against "C:\\src2\\f" compares
        /// "C:\\src\\" with "C:\\src2\\f\\", giving false. The folder itself counts as inside. The
        /// comparison ignores case, and an empty argument means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Body for forward-curve requests; the constructor always sets type to "JS", so callers supply
    /// only the formula.
    /// </summary>
    [DataContract]
    public class Payload4FwdCurve
    {
        [DataMember(IsRequired = true, Name = "type")]
        public string type { get; set; }

        [DataMember(IsRequired = true, Name = "formula")]
        public string formula { get; set; }

        public Payload4FwdCurve(string formula)
        {
            this.type = "JS";
            this.formula = formula;
        }
    }
}
