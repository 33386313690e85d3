/*
 * Saves range metadata for each workbook to disk as JSON and restores it when the workbook opens.
 * The workbook name is hashed with SHA-512, and the hash serves both as the file name under a
 * RangeInfo folder and as the key used with ExcelRangeInfoPack. On open, the folder is created if
 * needed and pruned to the newest files. The workbook's file is then read and filtered so only
 * entries whose cell formula still matches the stored FormulaKey are registered. On save, the
 * in-memory entries are written back over the earlier file, and file errors are logged, not
 * thrown.
 */
using ExcelAddIn.Automation;
using ExcelAddIn.Utils;
using Unity;
using MIMICShared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Utilities;
using Utilities.Environmental;

namespace ExcelAddIn.FormulaData
{
    public class SaveRangeInfo
    {

        private const string BIN_FILE_RANGE_INFO = "RangeInfo";
        /// <summary>
        /// Number of .bin files kept in the folder; older files beyond this count are deleted on
        /// each workbook open.
        /// </summary>
        private static int MAX_FILE_COUNT = 50;
        /// <summary>
        /// A save is skipped when a workbook holds more entries than this, which leaves any
        /// existing file unchanged.
        /// </summary>
        private static int MAX_RANGE_COUNT_PER_FILE = 1000;

        private static string BIN_FILE_PATH
        {
            get
            {
                // Resolved on every access, so the base directory follows whatever
                // IEnvironmentUtils the Unity container returns at that moment.
                return UnityUtils.UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv();
            }
        }

        private static string getPath(string workbookKey)
        {
            // The file name is the hashed workbook key plus ".bin", not the workbook name itself.
            return Path.Combine(BIN_FILE_PATH, BIN_FILE_RANGE_INFO, workbookKey + ".bin");
        }

        private static string getWorkbookKey(string workbook)
        {
            return SecurityUtils.encodeSHA512(workbook, true);
        }

        private static void checkRangeInfoPath()
        {
            string path = Path.Combine(BIN_FILE_PATH, BIN_FILE_RANGE_INFO);
            if (!Directory.Exists(path))
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                dir.Create();
            }

        }

        private static void deleteFilesWhenExceedLimit()
        {
            try
            {
                string path = Path.Combine(BIN_FILE_PATH, BIN_FILE_RANGE_INFO);
                if (!Directory.Exists(path))
                {
                    return;
                }

                DirectoryInfo root = new DirectoryInfo(path);
                FileInfo[] files = root.GetFiles();
                List<FileInfo> sortedFiles = new List<FileInfo>();
                // Insertion sort by creation time, newest first: each file goes before the first
                // entry it is not older than, so a file with a tied time lands ahead of the files
                // already placed.
                foreach (FileInfo file in files)
                {
                    int i = 0;
                    for (; i < sortedFiles.Count; i++)
                    {
                        if (file.CreationTimeUtc.CompareTo(sortedFiles[i].CreationTimeUtc) >= 0)
                        {
                            break;
                        }
                    }
                    sortedFiles.Insert(i, file);
                }

                // Indices from MAX_FILE_COUNT up hold the oldest files; with 52 files, entries 50
                // and 51 are deleted and the 50 newest remain.
                if (sortedFiles.Count > MAX_FILE_COUNT)
                {
                    for (int i = MAX_FILE_COUNT; i < sortedFiles.Count; i++)
                    {
                        File.Delete(sortedFiles[i].FullName);
                    }
                }

            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("deleteFilesWhenExceedLimit failed: {0}", ex.Message));
                Helper.LogError(ex);
            }

        }

        private static void saveRangeInfoToFile(string workbookKey, Dictionary<string, ExcelRangeInfo> rangeInfo)
        {
            try
            {
                //SerializeObject
                using (FileStream fs = new FileStream(getPath(workbookKey), FileMode.Create))
                {
                    // The stream was opened with FileMode.Create, which truncates an existing
                    // file, so each save replaces the whole previous contents.
                    string json = JsonConvert.SerializeObject(rangeInfo);
                    byte[] bytes = StringUtil.StringToBytes(json);

                    fs.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("SaveRangeInfoToFile failed: {0}", ex.Message));
            }
            Helper.LogDebug(string.Format("SaveRangeInfoToFile successfully: {0}", workbookKey));

        }

        private static Dictionary<string, ExcelRangeInfo> readRangeInfoFromFile(string workbookKey)
        {
            // Stays null when the file is absent or when reading or parsing fails, which tells the
            // caller there is nothing to load.
            Dictionary<string, ExcelRangeInfo> rangeInfo = null;
            string path = getPath(workbookKey);
            try
            {
                //DeserializeObject
                if (File.Exists(path))
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    {
                        byte[] bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, (int)fs.Length);
                        rangeInfo = JsonConvert.DeserializeObject<Dictionary<string, ExcelRangeInfo>>(StringUtil.BytesToString(bytes));
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("ReadRangeInfoFromFile failed: {0}", ex.Message));
            }
            Helper.LogDebug(string.Format("ReadRangeInfoFromFile successfully: {0}", workbookKey));


            return rangeInfo;
        }


        private static Dictionary<string, ExcelRangeInfo> checkFormulaExsists(string workbookName, Dictionary<string, ExcelRangeInfo> rangeInfo)
        {
            // Filling a new dictionary, rather than removing keys from rangeInfo, avoids changing
            // the collection while its keys are enumerated.
            Dictionary<string, ExcelRangeInfo> newRangeInfo = new Dictionary<string, ExcelRangeInfo>();
            var keys = rangeInfo.Keys;
            foreach (var key in keys)
            {
                ExcelRangeInfo info = rangeInfo[key];
                Position pos = new Position();
                pos.WorkBook = workbookName;
                pos.Sheet = info.Sheet;
                pos.Row = info.Row;
                pos.Column = info.Column;
                // Hashes the formula now in the cell with the same encodeSHA512 call used for
                // workbook keys; the entry is kept only when this hash equals the stored
                // FormulaKey, so entries for cells whose formula no longer matches are dropped.
                string formulaKey = SecurityUtils.encodeSHA512(AutomationController.GetInstance().GetFormula(pos), true);
                if (info.FormulaKey.CompareTo(formulaKey) == 0)
                {
                    newRangeInfo[key] = info;
                }
            }
            return newRangeInfo;
        }


        public static void loadRangeInfoOnOpenWorkbook(string workbook)
        {
            Helper.LogDebug("loadRangeInfoOnOpenWorkbook begin!");
            if (string.IsNullOrEmpty(workbook))
            {
                return;
            }
            // The folder must exist before pruning and reading, and because pruning runs on every
            // open, the folder is trimmed even when this workbook has no saved file.
            checkRangeInfoPath();
            deleteFilesWhenExceedLimit();
            string workbookKey = getWorkbookKey(workbook);
            Dictionary<string, ExcelRangeInfo> rangeInfo = readRangeInfoFromFile(workbookKey);
            if (rangeInfo == null)
            {
                return;
            }
            rangeInfo = checkFormulaExsists(workbook, rangeInfo);
            // Registers the filtered entries under the hashed key, the same key that
            // saveRangeInfoOnSaveWorkbook later looks up.
            ExcelRangeInfoPack.setWorkbookRange(workbookKey, rangeInfo);

            Helper.LogDebug("loadRangeInfoOnOpenWorkbook end!");
        }



        public static void saveRangeInfoOnSaveWorkbook(string workbook)
        {
            Helper.LogDebug("saveRangeInfoOnSaveWorkbook begin!");
            if (string.IsNullOrEmpty(workbook))
            {
                return;
            }
            string workbookKey = getWorkbookKey(workbook);
            Dictionary<string, ExcelRangeInfo> rangeInfo = ExcelRangeInfoPack.getWorkbookRange(workbookKey);
            // There is nothing to write when the pack has no entry for this workbook, and above
            // MAX_RANGE_COUNT_PER_FILE entries the save is skipped entirely rather than cut short.
            if (rangeInfo == null || rangeInfo.Count > MAX_RANGE_COUNT_PER_FILE)
            {
                return;
            }
            saveRangeInfoToFile(workbookKey, rangeInfo);
            Helper.LogDebug("saveRangeInfoOnSaveWorkbook end!");
        }



    }
}
