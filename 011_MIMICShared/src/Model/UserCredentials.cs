/*
 * Stores credentials for several services in per-service binary files under one directory. Each
 * file holds a version Int32, then the AES key and IV stored unencrypted and length-prefixed, then
 * each field AES-encrypted and length-prefixed. The save methods hand a list of strings to
 * SaveCredentials, or write the commodity layout directly, and the read methods replay the same
 * order through ReadData. When a binary file is missing or yields no usable data, readers fall
 * back to older semicolon-separated text files, re-save the content in binary form and delete the
 * text file. MarketPlace reads fall back further to the RTD credentials. ExcelAPI_User,
 * ExcelAPI_Pwd and Login_Failed_Count are static state shared across all calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Collections.Generic;
using Unity;
using Utilities;
using EvdaNex.RTD;
using System.Linq;
using Utilities.Environmental;

namespace MIMICShared.Model
{
    public class UserCredentials
    {
        /// <summary>
        /// Filled by ReadExcelAPICredentials or its text fallback, and written out by
        /// SaveExcelAPICredentials.
        /// </summary>
        public static string ExcelAPI_User { get; set; }
        const string RTDCREDENTIALFILE = "RTDcredentials.txt";
        public static string SSO_Token { get; set; }
        const string ExcelAPILoginFile = "ExcelAPICredentials.txt";
        /// <summary>
        /// Set only by the text fallback. SaveExcelAPICredentials never writes it to the binary
        /// file, so after a binary read it keeps whatever value it already had.
        /// </summary>
        public static string ExcelAPI_Pwd { get; set; }
        const string BIN_FILE_RTD = "RTD.bin";
        const string BIN_FILE_ExcelAPI = "ExcelAPI.bin";
        const string BIN_FILE_Commodity = "Commodity.bin";
        const string BIN_FILE_MarketPlace = "MarketPlace.bin";
        /// <summary>
        /// Written as the first Int32 of every file. The readers consume it but never branch on it.
        /// </summary>
        const int INIT_VERSION = 1;
        /// <summary>
        /// A non-empty FakeBinPath redirects every file. Otherwise the directory comes from the
        /// Unity container on each access, so IEnvironmentUtils must be registered before any read
        /// or save.
        /// </summary>
        private static string BIN_FILE_PATH
        {
            get
            {
                if (!string.IsNullOrEmpty(FakeBinPath))
                {
                    return FakeBinPath;
                }
                return UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv();
            }
        }

        const string WEB_VIEW2_USER_DATA = "WebView2UserData";
        /// <summary>
        /// A path under the same directory. Nothing in this class creates it.
        /// </summary>
        public static string WEB_VIEW2_USER_DATA_FILE { get => Path.Combine(BIN_FILE_PATH, WEB_VIEW2_USER_DATA); }

        /// <summary>
        /// Persisted only in the ExcelAPI file, as a trailing Int32 after the encrypted fields.
        /// </summary>
        public static int Login_Failed_Count = 0;

        public static string FakeBinPath = string.Empty;
        /// <summary>
        /// The whole list becomes one JSON string stored as a single encrypted field, so an empty
        /// list is saved as "[]". A null list returns early and leaves the existing file untouched.
        /// </summary>
        public static void SaveMarketPlaceCredentials(List<MarketPlaceConnection> connections)
        {
            if (connections == null)
            {
                return;
            }
            string json = JsonConvert.SerializeObject(connections);
            List<string> data = new List<string>();
            data.Add(json);
            SaveCredentials(BIN_FILE_MarketPlace, data);
        }

        /// <summary>
        /// An empty binFile selects the default MarketPlace path. Blank text from a missing,
        /// unreadable or empty file switches to the RTD credentials, converted into at most one
        /// connection.
        /// </summary>
        public static List<MarketPlaceConnection> ReadMarketPlaceCredentials(string binFile = "")
        {
            var marketPlaceCredentials = ReadMarketPlaceCredentialsFrom(binFile);
            if (string.IsNullOrWhiteSpace(marketPlaceCredentials))
            {
                return ReadRTDCredentials();
            }
            return ParseMarketPlaceCredentialsFromJson(marketPlaceCredentials);
        }
        /// <summary>
        /// Invalid JSON is logged. Invalid JSON, a null result and an empty list all come back as a
        /// new empty list, so callers never receive null.
        /// </summary>
        private static List<MarketPlaceConnection> ParseMarketPlaceCredentialsFromJson(string marketPlaceConnections)
        {
            if (string.IsNullOrWhiteSpace(marketPlaceConnections))
            {
                return new List<MarketPlaceConnection>();
            }
            try
            {
                var connectionInfo = JsonConvert.DeserializeObject<List<MarketPlaceConnection>>(marketPlaceConnections);

                if (connectionInfo != null && connectionInfo.Count > 0)
                {
                    return connectionInfo;
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("ReadMarketPlaceCredentials failed: {0}", e.Message));
            }
            return new List<MarketPlaceConnection>();
        }


        /// <summary>
        /// Returns "" when the file is missing or any read step fails. The version is read only to
        /// move past it.
        /// </summary>
        private static string ReadMarketPlaceCredentialsFrom(string binFile = "")
        {
            string result = "";
            try
            {
                if (string.IsNullOrEmpty(binFile))
                {
                    binFile = Path.Combine(BIN_FILE_PATH, BIN_FILE_MarketPlace);
                }

                if (File.Exists(binFile))
                {
                    using (BinaryReader br = new BinaryReader(File.Open(binFile, FileMode.Open, FileAccess.Read)))
                    {
                        int version = br.ReadInt32();
                        byte[] key = ReadData(br);
                        byte[] IV = ReadData(br);
                        result = ReadData(br, key, IV);
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            Helper.LogDebug("ReadMarketPlaceCredentials success");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("ReadMarketPlaceCredentials: {0}", e.Message));
                Helper.LogError(e);
            }
            return result;
        }
        /// <summary>
        /// The locals serve as defaults: frequency stays 1 unless a stored value is read. A missing
        /// user name or password gives an empty list; otherwise one non-default connection is built
        /// with the LDS host from RTDHelper.
        /// </summary>
        private static List<MarketPlaceConnection> ReadRTDCredentials()
        {
            string username = "";
            string password = "";
            string server = "";
            int frequency = 1;
            // Through ReadRTDCredentialsFrom this may delete RTD.bin after a successful read, or
            // migrate the RTD text file.
            ReadRTDCredentials(ref username, ref password, ref server, ref frequency);
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return new List<MarketPlaceConnection>();
            }
            MarketPlaceConnection marketPlaceConnection = new MarketPlaceConnection()
            {
                RtdServerUrl = server,
                LDSServerUrl = RTDHelper.LDS_HOST,
                UserName = username,
                Password = password,
                Frequency = frequency,
                Desc = "",
                IsDefault = false
            };
            return new List<MarketPlaceConnection>() { marketPlaceConnection };
        }
        /// <summary>
        /// Writes only the user name plus Login_Failed_Count, then removes the old text file so the
        /// fallback cannot reload stale data.
        /// </summary>
        public static void SaveExcelAPICredentials()
        {
            List<string> data = new List<string>();
            data.Add(ExcelAPI_User);

            SaveCredentials(BIN_FILE_ExcelAPI, data, Login_Failed_Count);

            string filepath = Path.Combine(BIN_FILE_PATH, ExcelAPILoginFile);
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }
        }

        /// <summary>
        /// The field order username, password, url, frequency must match ReadRTDCredentialsFrom.
        /// Frequency is taken from RTDHelper.UpdateFrequency, not from a parameter.
        /// </summary>
        public static void SaveRTDCredentials(string username, string password, string serverUrl)
        {
            List<string> data = new List<string>();
            data.Add(username);
            data.Add(password);
            data.Add(serverUrl);
            data.Add(Convert.ToString(RTDHelper.UpdateFrequency));

            SaveCredentials(BIN_FILE_RTD, data);
        }
        /// <summary>
        /// Uses its own layout: an encrypted item count, then per connection the encrypted host,
        /// user name and password, pool and default as raw booleans, and an encrypted description.
        /// It returns false on null input or any exception, and ServerSettings then falls back to
        /// XML. Each save uses a freshly generated key and IV.
        /// </summary>
        public static bool SaveCommodityCredentials(mim_connections serverList)
        {
            bool isSuccess = false;

            if (serverList == null)
                return isSuccess;

            try
            {
                using (BinaryWriter bw = new BinaryWriter(File.Open(Path.Combine(BIN_FILE_PATH, BIN_FILE_Commodity), FileMode.Create)))
                {
                    bw.Write(INIT_VERSION);//version
                    using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                    {
                        WriteData(bw, aes.Key);
                        WriteData(bw, aes.IV);

                        // The count comes first so the reader knows how many records follow.
                        WriteData(bw, Convert.ToString(serverList.Items.Count), aes.Key, aes.IV);

                        foreach (var connection in serverList.Items)
                        {
                            WriteData(bw, connection.host, aes.Key, aes.IV);
                            WriteData(bw, connection.username, aes.Key, aes.IV);
                            WriteData(bw, connection.Password, aes.Key, aes.IV);
                            bw.Write(connection.pool);
                            bw.Write(connection.@default);
                            WriteData(bw, connection.desc, aes.Key, aes.IV);
                        }
                        Helper.LogDebug("SaveCommodityCredentials Success");
                        isSuccess = true;
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("SaveCommodityCredentials: {0}", e.Message));
                Helper.LogError(e);
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns null when the file is missing, the count is zero or a read fails before the list
        /// is created, and ServerSettings treats null as "no binary data". A failure after the
        /// count was read returns the connections added so far.
        /// </summary>
        public static mim_connections ReadCommodityCredentials()
        {
            mim_connections conns = null;
            try
            {
                string filepath = Path.Combine(BIN_FILE_PATH, BIN_FILE_Commodity);
                if (File.Exists(filepath))
                {
                    using (BinaryReader br = new BinaryReader(File.Open(filepath, FileMode.Open, FileAccess.Read)))
                    {
                        int version = br.ReadInt32();
                        byte[] key = ReadData(br);
                        byte[] IV = ReadData(br);

                        // The count is stored as encrypted text. A non-numeric value throws
                        // FormatException, which is caught and logged, giving null.
                        int itemCnt = Convert.ToInt32(ReadData(br, key, IV));
                        if (itemCnt > 0)
                        {
                            conns = new mim_connections();

                            for (int i = 0; i < itemCnt; i++)
                            {
                                mim_connectionsConnection connection = new mim_connectionsConnection
                                {
                                    host = ReadData(br, key, IV),
                                    username = ReadData(br, key, IV),
                                    Password = ReadData(br, key, IV),
                                    pool = br.ReadBoolean(),
                                    @default = br.ReadBoolean(),
                                    desc = ReadData(br, key, IV)
                                };

                                conns.Items.Add(connection);
                            }

                            Helper.LogDebug("ReadCommodityCredentials Success");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("ReadCommodityCredentials: {0}", e.Message));
                Helper.LogError(e);
            }
            return conns;
        }

        /// <summary>
        /// Fills the static ExcelAPI properties. The text fallback runs unless both the user name
        /// and the password are non-empty afterwards.
        /// </summary>
        public static void ReadExcelAPICredentials(string binFile = "")
        {
            bool isSuccess = false;
            try
            {
                if (string.IsNullOrEmpty(binFile))
                {
                    binFile = Path.Combine(BIN_FILE_PATH, BIN_FILE_ExcelAPI);
                }
                if (File.Exists(binFile))
                {
                    using (BinaryReader br = new BinaryReader(File.Open(binFile, FileMode.Open, FileAccess.Read)))
                    {
                        int version = br.ReadInt32();
                        byte[] key = ReadData(br);
                        byte[] IV = ReadData(br);

                        ExcelAPI_User = ReadData(br, key, IV);
                        // Both versions are fixed literals and 9.5.3 is greater than 8.12.5, so
                        // this branch runs on every read and consumes the Int32 that
                        // SaveCredentials appends for this file.
                        if (Version.Parse("9.5.3").CompareTo(Version.Parse("8.12.5")) > 0)
                        {
                            Login_Failed_Count = br.ReadInt32();
                        }
                        // The password is not stored in this file, so success depends on
                        // ExcelAPI_Pwd having been set beforehand.
                        isSuccess = !string.IsNullOrEmpty(ExcelAPI_User) && !string.IsNullOrEmpty(ExcelAPI_Pwd);
                        if (isSuccess)
                        {
                            Helper.LogDebug("ReadExcelAPICredentials success");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("ReadExcelAPICredentials: {0}", e.Message));
                Helper.LogError(e);
            }

            if (!isSuccess)
            {
                ReadExcelAPICredentialsFromXmlFile();
            }
        }

        /// <summary>
        /// The ref arguments keep the caller's values for anything that is not read.
        /// </summary>
        public static void ReadRTDCredentials(ref string username, ref string password, ref string serverUrl, ref int frequency)
        {
            string filepath = Path.Combine(BIN_FILE_PATH, BIN_FILE_RTD);
            ReadRTDCredentialsFrom(ref username, ref password, ref serverUrl, ref frequency, filepath);
        }

        private static void ReadRTDCredentialsFrom(ref string username, ref string password, ref string serverUrl, ref int frequency, string file)
        {
            bool isSuccess = false;
            try
            {
                if (File.Exists(file))
                {
                    using (BinaryReader br = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                    {
                        int version = br.ReadInt32();
                        byte[] key = ReadData(br);
                        byte[] IV = ReadData(br);

                        username = ReadData(br, key, IV);
                        password = ReadData(br, key, IV);
                        serverUrl = ReadData(br, key, IV);
                        frequency = Convert.ToInt32(ReadData(br, key, IV));
                    }
                    // Checked after the reader is disposed, so the delete below does not run while
                    // the file is still open.
                    isSuccess = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
                    if (isSuccess)
                    {
                        Helper.LogDebug("ReadRTDCredentials end success");
                        // The binary file is deleted after a successful read, so a second call
                        // finds no RTD.bin and moves on to the text fallback.
                        File.Delete(file);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("ReadRTDCredentials: {0}", e.Message));
                Helper.LogError(e);
            }

            if (!isSuccess)
            {
                // Called outside the try block, so exceptions from the text fallback reach the
                // caller.
                ReadRTDCredentialsFromXmlFile(ref username, ref password, ref serverUrl, ref frequency);
            }
        }
        /// <summary>
        /// Reads the first line of the text file as "user;encoded password" and needs at least two
        /// fields. It decodes the password with RTDHelper.DecodePassword, re-saves through
        /// SaveExcelAPICredentials and deletes the text file. Errors are logged, not thrown.
        /// </summary>
        private static void ReadExcelAPICredentialsFromXmlFile()
        {
            try
            {
                string filepath = Path.Combine(BIN_FILE_PATH, ExcelAPILoginFile);
                if (File.Exists(filepath))
                {
                    StreamReader reader = new StreamReader(filepath);
                    // Read the first line for username information
                    string data = reader.ReadLine();
                    if (data != null && data.Trim().Length > 0)
                    {
                        string[] userCredentials = data.Split(';');
                        if (userCredentials.Length >= 2)
                        {
                            // The reader is closed before the file is deleted, because Windows
                            // refuses to delete a file that is still open.
                            reader.Close();
                            ExcelAPI_User = userCredentials[0];
                            ExcelAPI_Pwd = RTDHelper.DecodePassword(userCredentials[1]);
                            if (userCredentials[0] != null)
                            {
                                // Only the user name is trimmed; the decoded password is kept as
                                // is.
                                ExcelAPI_User = userCredentials[0].Trim();
                            }
                            SaveExcelAPICredentials();
                            File.Delete(filepath);
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("ReadExcelAPICredentialsFromFile: {0}", e.Message));
                Helper.LogError(e);
            }
        }

        /// <summary>
        /// Expects at least four fields, "user;encoded password;url;frequency". This method has no
        /// try block, so a non-numeric frequency or an I/O error propagates.
        /// </summary>
        private static void ReadRTDCredentialsFromXmlFile(ref string username, ref string password, ref string serverUrl, ref int frequency)
        {
            var filepath = Path.Combine(BIN_FILE_PATH, RTDCREDENTIALFILE);
            if (File.Exists(filepath))
            {
                StreamReader reader = new StreamReader(filepath);
                // Read the first line for username information
                string data = reader.ReadLine();
                if (data != null && data.Trim().Length > 0)
                {
                    string[] userCredentials = data.Split(';');
                    if (userCredentials.Length >= 4)
                    {
                        reader.Close();
                        username = userCredentials[0];
                        password = RTDHelper.DecodePassword(userCredentials[1]);
                        serverUrl = userCredentials[2];
                        frequency = Convert.ToInt32(userCredentials[3]);
                        // The re-save stores RTDHelper.UpdateFrequency, not the frequency parsed
                        // from the file. The returned ref value still holds the parsed one.
                        SaveRTDCredentials(username, password, serverUrl);
                        File.Delete(filepath);
                    }
                }
                reader.Close();
            }
        }

        /// <summary>
        /// FileMode.Create replaces any earlier file with the new layout and a fresh key. Every
        /// exception is logged and reported as false.
        /// </summary>
        private static bool SaveCredentials(string fileName, List<string> data, int failedCount = 0)
        {
            bool isSuccess = false;
            try
            {
                using (BinaryWriter bw = new BinaryWriter(File.Open(Path.Combine(BIN_FILE_PATH, fileName), FileMode.Create)))
                {
                    bw.Write(INIT_VERSION);//version
                    using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                    {
                        WriteData(bw, aes.Key);
                        WriteData(bw, aes.IV);
                        foreach (string str in data)
                        {
                            WriteData(bw, str, aes.Key, aes.IV);
                        }
                        // Only the ExcelAPI file carries the trailing Int32, which matches the
                        // conditional read in ReadExcelAPICredentials.
                        if (fileName.Equals(BIN_FILE_ExcelAPI))
                        {
                            bw.Write(failedCount);
                        }
                        Helper.LogDebug("SaveCredentials Success.");
                        isSuccess = true;
                    }
                }
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("SaveCredentials: {0}", e.Message));
                Helper.LogError(e);
            }
            return isSuccess;
        }

        /// <summary>
        /// Layout is an Int32 length followed by that many bytes, which ReadData(BinaryReader)
        /// reverses.
        /// </summary>
        private static void WriteData(BinaryWriter bw, byte[] data)
        {
            int bytelen = data.Length;
            bw.Write(bytelen);
            bw.Write(data, 0, bytelen);
        }

        /// <summary>
        /// Null and empty strings are written as length 0 without encryption, because
        /// EncryptStringToBytes_Aes rejects empty text. On reading both come back as "".
        /// </summary>
        private static void WriteData(BinaryWriter bw, string data, byte[] key, byte[] IV)
        {
            if (string.IsNullOrEmpty(data))
            {
                bw.Write(0);
                return;
            }
            byte[] strEncoded = EncryptStringToBytes_Aes(data, key, IV);
            WriteData(bw, strEncoded);
        }

        private static byte[] ReadData(BinaryReader bw)
        {
            int byteLen = bw.ReadInt32();
            return bw.ReadBytes(byteLen);
        }

        /// <summary>
        /// Length 0 maps straight to "", skipping decryption, because the decrypt method throws on
        /// empty input.
        /// </summary>
        private static string ReadData(BinaryReader bw, byte[] key, byte[] IV)
        {
            byte[] readData = ReadData(bw);
            return readData.Length == 0 ? "" : DecryptStringFromBytes_Aes(readData, key, IV);
        }

        /// <summary>
        /// The StreamWriter writes UTF-8, and disposing the writer and crypto stream writes the
        /// final padded block. That is why ToArray is called only after their using block ends.
        /// </summary>
        private static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            // Create an AesCryptoServiceProvider object
            // with the specified key and IV. 
            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                // AesCryptoServiceProvider defaults to CBC with PKCS7 padding, so the output
                // length is the UTF-8 byte count rounded up to a multiple of 16.
                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        //Write all data to the stream.
                        swEncrypt.Write(plainText);
                    }
                    return msEncrypt.ToArray();
                }

            }
        }

        /// <summary>
        /// The key and IV must be the ones stored ahead of the data in the same file. The
        /// StreamReader decodes the bytes with its default UTF-8, matching the writer.
        /// </summary>
        private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an AesCryptoServiceProvider object
            // with the specified key and IV.
            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (var msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        // Read the decrypted bytes from the decrypting stream
                        // and place them in a string.
                        plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }

            return plaintext;
        }
    }
}
