using System;
using System.Xml.Linq;
using Utilities;
using ExcelAddIn.Utils;
using System.IO.Compression;
using System.IO;
using System.Text;
using MIMICShared;

namespace ExcelAddIn.SyncFilesFromServer
{
    public class ServerConfigrationFiles
    {
        /// <summary>
        /// The local version is the name of the first subfolder in the config folder, with any .zip
        /// removed. The download only happens when the server hash code differs, compared ignoring
        /// case. Every failure is logged and swallowed, so the add-in keeps whatever files it
        /// already has.
        /// </summary>
        public static void DownloadConfigFileFromServer()
        {
            try
            {
                Helper.LogInfo("DownloadConfigFileFromServer...Begin");

                string folderName = Helper.GetFileNameForConfigFile;

                string strLocalCode = "";
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }
                else
                {
                    DirectoryInfo theFolder = new DirectoryInfo(folderName);
                    System.IO.DirectoryInfo[] dirs = theFolder.GetDirectories();

                    // With no subfolder the local code stays empty, so any non-empty server code
                    // triggers a download.
                    if (dirs.Length > 0)
                    {
                        strLocalCode = dirs[0].Name.Replace(".zip", "");
                    }
                }

                //Get newCode
                var externalCode = XDocument.Parse(HttpUtils.GetWithCookieSync(XMLSetting.getLatestHashCodePage(),
                                                                    ClientAttribution.CookieMap,
                                                                    ClientAttribution.Token, 120000)).Root.Value;

                //check is Up-to-date
                if (Utilities.StringUtil.equalsIgnoreCase(externalCode, strLocalCode))
                {
                    Helper.LogInfo("configuration files are the latest, don't need update");
                    return;
                }

                //clear local hashCode folder
                clearHashFolder();

                // Old files are cleared before this call, so a failed download leaves the folder
                // empty until the next successful sync.
                HttpUtils.GetAndSaveZipWithCookieSync(XMLSetting.getConfilesZipPage(),
                                        ClientAttribution.CookieMap,
                                        folderName + @"/" + externalCode,
                                        120000);


                //unzip to a temp directory
                unzipConfigurationFiles(externalCode);
                Helper.LogInfo("DownloadConfigFileFromServer ... end");
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        /// <summary>
        /// Extracts the zip named after the pack code into a folder with the same name, then copies
        /// its top-level entries over the server config folder.
        /// </summary>
        private static void unzipConfigurationFiles(string packCode)
        {
            Helper.LogInfo("unzipConfigurationFiles ... start");
            string zipPath = Path.Combine(Helper.GetFileNameForConfigFile, packCode + ".zip");
            if (!File.Exists(zipPath))
            {
                Console.WriteLine("Cannot find file \'{0}\'", zipPath);
                return;
            }

            var targetFolder = Helper.GetFileNameForServerConfigFile;
            // Normalize the file/path names to use to test/write.
            string extractPath = zipPath.Replace(".zip", "");
            try
            {
                // Holds the shared lock while clearing and refilling the target folder, so other
                // work using the same lock never reads a half-written set.
                lock (Helper.SyncLockerObject)//because compile will run at same time
                {
                    if (!System.IO.Directory.Exists(targetFolder))
                    {
                        System.IO.Directory.CreateDirectory(targetFolder);
                    }
                    else
                    {
                        // Only files are deleted here; subfolders of the target are left in place.
                        DirectoryInfo di = new DirectoryInfo(targetFolder);
                        foreach (FileInfo file in di.GetFiles())
                        {
                            file.Delete();
                        }
                    }

                    // ExtractToDirectory throws if a file being extracted already exists.
                    ZipFile.ExtractToDirectory(zipPath, extractPath, Encoding.UTF8); //unzip to extractPath(temp folder)
                    CopyFiles(extractPath, targetFolder);
                    Helper.LogInfo("unzipConfigurationFiles ... end");
                }
            }
            catch (Exception e)
            {
                Helper.LogError(e.Message);
                // The extracted folder names the local version; it is removed so the next sync
                // downloads the files again instead of taking the emptied folder as up to date.
                clearHashFolder();
            }
        }


        private static void CopyFiles(string sourceFolder, string targetFolder)
        {
            try
            {
                var dir = new DirectoryInfo(sourceFolder);
                // File.Copy only works on files, so a subfolder in the source makes it throw and
                // stops the copy loop; the error is logged and passed on.
                foreach (FileSystemInfo system in dir.GetFileSystemInfos())
                {
                    File.Copy(system.FullName, Path.Combine(targetFolder, system.Name), true);
                }
            }
            catch (Exception e)
            {
                Helper.LogError("[CopyFiles to AddInFiles failed]:" + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Empties the config folder, files first and then subfolders recursively, which also
        /// removes the stored version folder.
        /// </summary>
        private static void clearHashFolder()
        {
            var theFolder = new DirectoryInfo(Helper.GetFileNameForConfigFile);
            //get all file 
            foreach (FileInfo file in theFolder.GetFiles())
            {
                file.Delete();
            }
            //get all folders,then get all files in the folders
            foreach (DirectoryInfo subDir in theFolder.GetDirectories())
            {
                subDir.Delete(true);
            }
        }
    }
}
