/*
 * Shared static helpers for an Excel add-in built on NetOffice: process-wide state (the Excel
 * application, refresh flags, locks), resolution of formula arguments, weekday arithmetic,
 * hourly-table statistics, column-name mapping and authenticated HTTP requests. Argument text
 * passes from GetValueFromStringOrExcel, GetArrayFromExcel or GetFormattedDateTimeFromExcel
 * through the GetRange overloads to GetRangeFromOtherSheet or GetRangeFromNamedCell. Text that
 * resolves to no range may be evaluated as a temporary formula in the cell below.
 * CalculateStatisticsForAll must run for a formula key in DictHourlyTableFormula before
 * ReCalculateStatisticsForTodayOnly adds today's rows. Failures are commonly logged through
 * LogError instead of thrown, but an ApplicationException for an unknown sheet reaches callers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MIMICShared.Images;
using MIMICShared.Interfaces;
using MIMICShared.Model;
using MIMICShared.ViewModel;
using MIMICXLUIFunc.Models;
using EvdaNex.RTD;
using Newtonsoft.Json.Linq;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using NetOffice.OfficeApi;
using static Unity.UnityContainerExtensions;
using Utilities;
using Utilities.Environmental;
using Utilities.Logging;
using Utilities.Proxy;
using static Utilities.UnityUtils;
using Application = NetOffice.ExcelApi.Application;
using Worksheet = NetOffice.ExcelApi.Worksheet;

namespace MIMICShared
{
    public static class Helper
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string CurrentWbName;

        //Name of Refresh options hidden sheet
        public const string HiddenSheetName4Refresh = "CAAC1636_RefreshOptions";

        // Auto Search file
        private const string File4AutoSearch = "AutoSearchList.csv";

        // Hash file (for caching) and downloaded files location
        private const string FileForConfigFiles = "Hash";

        public const string FileForServerConfigFiles = "AddInFiles";

        /// <summary>
        /// Baseline for MaintainList's soft cap: the auto search list may hold up to this count
        /// plus 100 entries before MaintainList starts trimming it.
        /// </summary>
        public static int NumOfSymbolsFromMappingTable;

        // Delivery month codes for futures
        public const string DeliveryMonthCodes = "FGHJKMNQUVXZ";

        // File name for locally storing upload host URL
        private const string Url4UploaderFileName = "UploaderHostURL.txt";
        /// <summary>
        /// Backing store for Url4Uploader. A null or empty value means "not loaded yet", so the
        /// getter goes back to the file on its next read.
        /// </summary>
        private static string _url4Uploader;

        public static bool? DialogResultForUi;

        // Auto complete list for dropdown editing and auto search.
        public static readonly List<RelationItem4AutoSearch> List4AutoSearch = new List<RelationItem4AutoSearch>();

        // refreshing flag to determine whether AddIn is refreshing now.
        public static bool Refreshing = false;
        
        // refresh lock object
        public static readonly object RefreshLockerObject = new object();

        // synchronization lock object
        public static readonly object SyncLockerObject = new object();

        // Dict of formulas that have been refreshed using RefreshCenterAll or RefreshCenter
        public static readonly Dictionary<string, ForHourlyTableRefresh> DictHourlyTableFormula = new Dictionary<string, ForHourlyTableRefresh>();

        // Flag to indicate refresh has been cancelled by the user.
        public static bool RefreshCancelled = false;

        // Lookup of static quote column names to field names
        private static Dictionary<string, string> _columnLookup;

        // Lookup of older column names to field names
        private static Dictionary<string, string> _backwardColumnLookup;

        // Range address such as "A1:B5" or "$A$1:$B$5"
        private static readonly Regex XlRangeRegex = new Regex(@"^\$?([A-Z]{1,3})\$?(\d+):\$?([A-Z]{1,3})\$?(\d+)$");

        /// <summary>
        /// The Excel instance that FindUsedRange, GetRange and GetExcelVersion act on, so it is
        /// expected to be assigned before those calls.
        /// </summary>
        public static Application ExcelApp { get; set; }

        /// <summary>
        /// Set only by GetExcelVersion, in the shortened form that method produces.
        /// </summary>
        public static string ExcelVersion { get; private set; }

        public static bool RemovingPath { get; set; }

        public static Dispatcher Dispatcher { get; set; }

        public static bool IsAdvancedEntitled { get; set; }

        // if call from ui
        public static bool CallFromUi { get; set; }

        public static IAddInUI ThisAddInUi { get; set; }

        /// <summary>
        /// Reads the live WPF keyboard state, so the answer reflects the moment of the call rather
        /// than the moment an input event was raised; either the left or the right Ctrl key counts.
        /// </summary>
        public static bool IsCtrlPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            }
        }

        public static bool IsShiftPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            }
        }

        public static bool IsCtrlOrShiftPressed
        {
            get
            {
                return (IsCtrlPressed || IsShiftPressed);
            }
        }

        /// <summary>
        /// True only when RangesOffSet4CsInOnePass has been assigned and holds at least one entry;
        /// a null list and an empty list both give false.
        /// </summary>
        public static bool HasMultipleCsInOnePass
        {
            get
            {
                return RangesOffSet4CsInOnePass != null && RangesOffSet4CsInOnePass.Count > 0;
            }
        }

        public static List<OffSet4CSFormula> RangesOffSet4CsInOnePass;

        /// <summary>
        /// Lazy: a read with an empty cache loads the first line of the AppData file through
        /// GetHostUrl4UploaderFromFile. If that also yields empty, every later read tries the file
        /// again. The setter changes only the in-memory value; SaveUploaderHostUrlToFile is what
        /// persists it.
        /// </summary>
        public static string Url4Uploader
        {
            get
            {
                if (string.IsNullOrEmpty(_url4Uploader))
                {
                    _url4Uploader = GetHostUrl4UploaderFromFile();
                }

                return _url4Uploader;
            }
            set
            {
                _url4Uploader = value;
            }
        }

        /// <summary>
        /// This method combines the path where MIMIC is installed and the name of the file with the auto search list
        /// </summary>
        public static string GetFileName4AutoSearch
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, File4AutoSearch);
            }
        }

        /// <summary>
        /// Unlike the uploader URL paths, which use the local GetPathFromEnv, this folder comes
        /// from the container's IEnvironmentUtils and is resolved again on every access.
        /// </summary>
        public static string GetFileNameForConfigFile
        {
            get
            {
                return Path.Combine(UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv(), FileForConfigFiles);
            }
        }

        public static string GetFileNameForServerConfigFile
        {
            get
            {
                return Path.Combine(UnityContainer.Resolve<IEnvironmentUtils>().GetPathFromEnv(), FileForServerConfigFiles);
            }
        }

        public static bool DisableRefreshErrMsg { get { return GlobalSettingsUtils.DisableRefreshErrMsg; } }

        /// <summary>
        /// Resolved from the Unity container on every access. Username and Password read through
        /// it, so they reflect whatever instance the container hands out at that moment.
        /// </summary>
        public static ServerSettingViewModel Settings { get { return UnityContainer.Resolve<ServerSettingViewModel>(); } }

        public static string Username
        {
            get { return Settings.UserName; }
        }

        public static string Password
        {
            get { return Settings.Password; }
        }

        /// <summary>
        /// Select the range from the first non-empty cell to the lowest cell of the outermost row of non-empty cells
        /// </summary>
        public static void FindUsedRange()
        {
            Worksheet sheet = ExcelApp.GetActiveSheet();
            Range range = ExcelApp.GetSelection();
            if (sheet == null)
            {
                return;
            }

            try
            {
                // A selection of two or more cells is left untouched; only a single-cell selection
                // gets expanded to the used block.
                if (range.GetCells().GetCount() >= 2)
                {

                    return;
                }

                Range cell = sheet.GetCell(1, 1);
                long firstRow = 1;
                long firstCol = 1;
                // When A1 has text it is the first cell. Otherwise Find for "*" with After set to
                // A1, searching by rows in the forward direction, returns the first non-empty cell
                // in row-major order, because the search begins just after A1 and A1 itself is
                // empty.
                if (!String.IsNullOrEmpty(cell.GetText()))
                {
                    firstRow = 1;
                    firstCol = 1;
                }
                else
                {
                    Range firstFound = sheet.GetCells().InvokeMethodOnUsCulture("Find", new object[] { "*", sheet.GetCell(1, 1), null, null, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, null, null, null }) as Range;
                    if (firstFound != null)
                    {
                        firstRow = firstFound.GetRow();
                        firstCol = firstFound.GetColumn();
                    }
                }

                // Searching backward by rows from the default start wraps to the end of the sheet,
                // so this finds the last non-empty cell of the bottom-most used row. Its column,
                // not the widest used column, becomes lastCol: with data in A1:C3 and D1, the
                // selection is A1:C3. On an empty sheet both finds return null and A1 alone is
                // selected.
                Range lastFound = sheet.GetCells().InvokeMethodOnUsCulture("Find", new object[] { "*", null, null, null, XlSearchOrder.xlByRows, XlSearchDirection.xlPrevious, null, null, null }) as Range;
                long lastRow = 1;
                int lastCol = 1;
                if (lastFound != null)
                {
                    lastRow = lastFound.GetRow();
                    lastCol = lastFound.GetColumn();
                }

                Range firstCell = sheet.GetCell(firstRow, firstCol);
                Range lastCell = sheet.GetCell(lastRow, lastCol);
                sheet.GetRange(firstCell, lastCell).Select();
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
            finally
            {
                // Runs for the multi-cell early return inside the try as well, so both COM
                // wrappers are released on that path too.
                sheet.Dispose();
                range.Dispose();
            }
        }

        /// <summary>
        /// Walks the collection and disposes each non-matching wrapper as it passes. The matching
        /// workbook is returned undisposed, so the caller holds it. Names are compared ignoring
        /// case under the current culture. A COM failure is logged and yields null, the same result
        /// as no match.
        /// </summary>
        public static Workbook GetWorkBookByName(string name, Workbooks wbs)
        {
            try
            {
                foreach (Workbook wb in wbs)
                {
                    if (wb.GetName().Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return wb;
                    }
                    wb.Dispose();
                }
                return null;
            }
            catch (Exception e)
            {
                LogError(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the position of the first entry equal to execUnit, ignoring case, either in full
        /// or with its last character dropped, so an entry "Xs" is found by both "Xs" and "X". When
        /// nothing matches, the result equals the number of entries, one past the last valid index,
        /// rather than -1.
        /// </summary>
        public static int GetIndexOfExecUnit(string execUnit)
        {
            var index = 0;
            foreach (string unit in AddinConstants.EXECUNITS)
            {
                if (unit.Equals(execUnit, StringComparison.CurrentCultureIgnoreCase))
                {
                    return index;
                }
                if (unit.Remove(unit.Length-1).Equals(execUnit, StringComparison.CurrentCultureIgnoreCase))
                {
                    return index;
                }
                index++;
            }

            return index;
        }

        /// <summary>
        /// Whether the time is today
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool IsCurrentDate(DateTime date)
        {
            // current time (local time zone)
            var currentTime = DateTime.Today;
            // Only the calendar day is compared with DateTime.Today on the local clock. The time
            // of day and the Kind of date are ignored, so any time on today's date counts.
            return date.Year == currentTime.Year && date.Month == currentTime.Month && date.Day == currentTime.Day;
        }

        /// <summary>
        /// Compare time1 and time2 ignoring seconds
        /// </summary>
        /// <param name="time1"></param>
        /// <param name="time2"></param>
        /// <returns></returns>
        public static int CompareTimesIgnoreSeconds(DateTime time1, DateTime time2)
        {
            // Rebuilding each value from year down to minute drops seconds and milliseconds. As a
            // result, 10:05:59 and 10:05:01 compare as 0, while 10:05:59 against 10:06:00 gives
            // -1.
            time1 = new DateTime(time1.Year, time1.Month, time1.Day, time1.Hour, time1.Minute,0);
            time2 = new DateTime(time2.Year, time2.Month, time2.Day, time2.Hour, time2.Minute,0);

            return time1.CompareTo(time2);
        }

        /// <summary>
        /// Filter auto search list
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static IEnumerable<RelationItem4AutoSearch> FilterList4Search(string text)
        {
            // Iterator: nothing runs until the caller enumerates. Null or empty text yields no
            // items rather than the whole list. An item matches when the text is a
            // case-insensitive substring of either Relation or Description.
            if (string.IsNullOrEmpty(text))
            {
                yield break;
            }

            foreach (RelationItem4AutoSearch item in List4AutoSearch)
            {
                if (item.Relation.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0 || item.Description.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// GetSpecialCells with the formulas type returns only the cells holding formulas. When
        /// there are none, Excel raises an error instead of returning an empty range, so callers
        /// see an exception in that case.
        /// </summary>
        public static Range GetFormulaCells(Range cells)
        {
            return cells == null ? null : cells.GetSpecialCells(XlCellType.xlCellTypeFormulas);
        }

        public static List<RelationItem4AutoSearch> GetSortedSearchList()
        {
            return SortedSearchList(List4AutoSearch);
        }

        /// <summary>
        /// Copies into a new list before sorting, so List4AutoSearch keeps its own order. Sort
        /// relies on the item type's default comparison.
        /// </summary>
        private static List<RelationItem4AutoSearch> SortedSearchList(IEnumerable<RelationItem4AutoSearch> list)
        {
            var returnList = new List<RelationItem4AutoSearch>();
            returnList.AddRange(list);
            returnList.Sort();
            return returnList;
        }

        public static List<RelationItem4AutoSearch> SortedFilteredList(string text)
        {
            return SortedSearchList(FilterList4Search(text));
        }

        /// <summary>
        /// Maintain the auto search list.
        /// </summary>
        public static void MaintainList()
        {
            //soft limit
            if (List4AutoSearch.Count > (NumOfSymbolsFromMappingTable + 100))
            {
                // Only one item, the last, is removed per call. With NumOfSymbolsFromMappingTable
                // at 50, a list of 153 entries drops to 152 and still exceeds the cap of 150 until
                // further calls.
                List4AutoSearch.RemoveAt(List4AutoSearch.Count - 1);
            }
        }

        /// <summary>
        /// Parse excel version
        /// </summary>
        public static void GetExcelVersion()
        {
            try
            {
                var version = ExcelApp.Version;
                // Keeps the first two characters and appends ".0", so a reported version shaped
                // like "NN.x.y" becomes "NN.0". Strings shorter than two characters are stored
                // unchanged.
                if (!string.IsNullOrEmpty(version) && version.Length >= 2)
                {
                    version = version.Substring(0, 2) + ".0";
                }

                ExcelVersion = version;
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        /// <summary>
        /// Move uploader host URL files from install directory to AppData
        /// </summary>
        public static void MoveUploaderHostUrlFromInstall2AppData()
        {
            try
            {
                // Copies only when the AppData copy is absent, so an existing AppData value is
                // never overwritten, and the install-directory file is left in place. A failure,
                // such as the AppData folder not existing yet, is logged and ignored.
                if (File.Exists(GetFileNameOfUploaderHostUrlOld) && !File.Exists(GetFileNameOfUploaderHostUrl))
                {
                    File.Copy(GetFileNameOfUploaderHostUrlOld, GetFileNameOfUploaderHostUrl);
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        private static string GetFileNameOfUploaderHostUrlOld
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Url4UploaderFileName);
            }
        }

        private static string GetFileNameOfUploaderHostUrl
        {
            get
            {
                // Lives under the per-user folder computed by GetPathFromEnv, not under the
                // install directory.
                return Path.Combine(GetPathFromEnv(), Url4UploaderFileName);
            }
        }

        public static bool TwoDateTimeEqual(DateTime t1, DateTime t2)
        {
            // Equal to the minute: seconds, milliseconds and Kind are ignored, which matches
            // CompareTimesIgnoreSeconds returning 0.
            return t1.Year == t2.Year && t1.Month == t2.Month && t1.Day == t2.Day && t1.Hour == t2.Hour && t1.Minute == t2.Minute;
        }

        public static bool TwoDatesEqual(DateTime t1, DateTime t2)
        {
            return t1.Year == t2.Year && t1.Month == t2.Month && t1.Day == t2.Day;
        }
        
        public const string DoubleQuotes = "\"";

        private const string BeldalorDir = "Pelvefen";
        private const string MimicDir = "PelvefenAddIn";
        private const string EnvUserProfile = "USERPROFILE";

        /// <summary>
        /// Prefers the roaming ApplicationData folder and falls back to USERPROFILE only when that
        /// folder path comes back empty; either way the same two subfolders are appended. No folder
        /// is created here. When both sources are unavailable the result is an empty string.
        /// </summary>
        public static string GetPathFromEnv()
        {
            var modelFilePath = string.Empty;
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!string.IsNullOrEmpty(appDataPath))
            {
                modelFilePath = Path.Combine(appDataPath, BeldalorDir, MimicDir);
            }
            else
            {
                var userFolder = Environment.GetEnvironmentVariable(EnvUserProfile);
                if (!string.IsNullOrEmpty(userFolder))
                {
                    modelFilePath = Path.Combine(userFolder, BeldalorDir, MimicDir);
                }
            }

            return modelFilePath;
        }

        private static string GetHostUrl4UploaderFromFile()
        {
            var url = string.Empty;
            try
            {
                // Reads only the first line, trimmed. A missing file, an empty file and a read
                // error all produce an empty string, which makes Url4Uploader try again on its
                // next read.
                if (File.Exists(GetFileNameOfUploaderHostUrl))
                {
                    var sw = new StreamReader(GetFileNameOfUploaderHostUrl);
                    var lineRead = sw.ReadLine();
                    if (lineRead != null)
                    {
                        url = lineRead.Trim();
                    }
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return url;
        }

        public static void SaveUploaderHostUrlToFile(string url)
        {
            try
            {
                // A StreamWriter on a path replaces any existing content, so the file holds just
                // the latest URL on one line. Errors, including a missing AppData folder, are
                // logged and swallowed.
                var sw = new StreamWriter(GetFileNameOfUploaderHostUrl);
                sw.WriteLine(url);
                sw.Close();
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        /// <summary>
        /// Whether the date is the minimum date
        /// </summary>
        public static bool InvalidDateTime(DateTime dateTime)
        {
            // Any time on the same calendar day as DateTime.MinValue counts. The backward-stepping
            // loops below check this before calling AddDays(-1), because stepping before MinValue
            // throws ArgumentOutOfRangeException.
            var minValue = DateTime.MinValue;
            return dateTime.Year == minValue.Year && dateTime.Month == minValue.Month && dateTime.Day == minValue.Day;
        }

        public static DateTime GetNextBussinessDay(DateTime date)
        {
            // A weekday is returned as is. A Saturday or Sunday moves forward to the following
            // Monday and keeps its time of day. Only weekends are skipped, not holidays.
            if (!IsWeekend(date))
            {
                return date;
            }

            do
            {
                date = date.AddDays(1);
            } while (IsWeekend(date));

            return date;
        }

        public static bool IsWeekend(DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
        }

        public static int GetBusinessDayCount(DateTime startDate, DateTime endDate, bool includeWeekend)
        {
            // Closed-form weekday count using DayOfWeek numbers (Sunday 0 to Saturday 6). Monday
            // to Friday of one week: TotalDays is 4, so 1 + (4*5 - (1-5)*2)/7 = 1 + 28/7 = 5.
            // Monday to the next Monday: 1 + (35 - 0)/7 = 6. The sum is a double and the final
            // cast truncates it.
            var count = 1 + ((endDate - startDate).TotalDays * 5 - ((int)startDate.DayOfWeek - (int)endDate.DayOfWeek) * 2) / 7;
            // When weekends are excluded, an end on Saturday and a start on Sunday each take one
            // more off. Monday to Saturday gives 1 + (25 + 10)/7 = 6 from the formula, then 5.
            if (!includeWeekend)
            {
                if (endDate.DayOfWeek == DayOfWeek.Saturday)
                {
                    count--;
                }
                if (startDate.DayOfWeek == DayOfWeek.Sunday)
                {
                    count--;
                }
            }

            return (int)count;
        }

        public static DateTime GetFirstDay(DateTime startDate, DateTime endDate, bool includeWeekend)
        {
            // Moves a weekend start forward to Monday, but falls back to the original start when
            // that Monday lies after endDate, so Saturday-to-Sunday returns the Saturday. With
            // includeWeekend set, the start is returned unchanged.
            if (includeWeekend)
            {
                return startDate;
            }
            if (!IsWeekend(startDate))
            {
                return startDate;
            }

            var firstDay = startDate;
            do
            {
                // A start on the DateTime.MinValue day is returned as is rather than advanced.
                if (InvalidDateTime(firstDay))
                {
                    return firstDay;
                }
                firstDay = firstDay.AddDays(1);
            } while (IsWeekend(firstDay));

            if (DateTime.Compare(firstDay, endDate) > 0)
            {
                return startDate;
            }

            return firstDay;
        }

        /// <summary>
        /// Mirror of GetNextBussinessDay: a Saturday or Sunday steps back to Friday. The MinValue
        /// check inside the loop stops before AddDays(-1) could go below DateTime.MinValue.
        /// </summary>
        public static DateTime GetLastBussinessDay(DateTime date)
        {
            if (!IsWeekend(date))
            {
                return date;
            }

            do
            {
                if (InvalidDateTime(date))
                {
                    return date;
                }
                date = date.AddDays(-1);
            } while (IsWeekend(date));

            return date;
        }

        /// <summary>
        /// Always moves back at least one day. With weekends excluded it keeps stepping past
        /// Saturday and Sunday, so a Monday gives the previous Friday. With includeWeekend set, the
        /// result is simply the day before.
        /// </summary>
        public static DateTime GetPreviousBusinessDay(DateTime lastDateTime, bool includeWeekend)
        {
            do
            {
                lastDateTime = lastDateTime.AddDays(-1);
            } while (!includeWeekend && IsWeekend(lastDateTime));

            return lastDateTime;
        }

        /// <summary>
        /// dateIdx counts how many qualifying days to step back. Tuesday with dateIdx 2 and
        /// weekends excluded goes first to Monday, then past Sunday and Saturday to Friday.
        /// </summary>
        public static DateTime GetPreviousBusinessDayWhenLastChecked(DateTime date, int dateIdx, bool includeWeekend)
        {
            var previousDay = date;
            // Index 0 keeps a weekday when weekends are excluded. Otherwise it steps back once and
            // then past any weekend, so a Sunday becomes Friday, and with includeWeekend set any
            // date becomes the day before.
            if (dateIdx == 0)
            {
                if (!includeWeekend && !IsWeekend(previousDay))
                {
                    return previousDay;
                }

                do
                {
                    previousDay = previousDay.AddDays(-1);
                } while (!includeWeekend && IsWeekend(previousDay));

                return previousDay;
            }

            for (var i = 0; i < dateIdx; i++)
            {
                do
                {
                    previousDay = previousDay.AddDays(-1);
                } while (!includeWeekend && IsWeekend(previousDay));
            }

            return previousDay;
        }

        /// <summary>
        /// Handles two forms. A reference with a workbook in brackets, such as
        /// '[Book.xlsx]Data'!A1:B2, looks up the workbook by name and resolves the rest on its
        /// sheets. Any other text resolves against the active workbook and its active sheet, with
        /// defined names as the fallback. wbs and wrk are passed by ref so the caller receives the
        /// COM wrappers opened here. Text with a comma, as in a multi-area reference, is rejected.
        /// </summary>
        public static NetOffice.ExcelApi.Range GetRange(string input, ref Workbooks wbs, ref Workbook wrk)
        {
            if (string.IsNullOrEmpty(input) || input.Contains(",")) return null;

            if (input.Contains("]"))
            {
                var closeBracketIndex = input.LastIndexOf("]", StringComparison.Ordinal);
                var bookStr = input.Substring(0, closeBracketIndex + 1);
                if (string.IsNullOrEmpty(bookStr)) return null;

                var openBracketIndex = bookStr.LastIndexOf("[", StringComparison.Ordinal);
                if (openBracketIndex < 0) return null;

                // Takes the text between the last '[' before the last ']' and that ']': for
                // '[Book.xlsx]Data'!A1 the book name is Book.xlsx.
                var bookName = bookStr.Substring(openBracketIndex + 1, closeBracketIndex - openBracketIndex - 1);
                wbs = ExcelApp.GetWorkbooks();
                wrk = GetWorkBookByName(bookName, wbs);
                if (wrk == null) return null;

                if (input.LastIndexOf("!", StringComparison.Ordinal) < 0) return null;
                // Drops everything up to the ']' and turns a closing quote before '!' into a plain
                // '!'. "Data'!A1:B2" becomes "Data!A1:B2"; the opening quote went with the book
                // part.
                var colrowstr = input.Substring(closeBracketIndex + 1).Replace("'!", "!");
                var wrksheets = wrk.GetWorksheets();

                return GetRangeFromOtherSheet(colrowstr, wrksheets);
            }

            wrk = ExcelApp.GetActiveWorkbook();
            var wrksheets1 = wrk.GetWorksheets();
            var wrkNames = wrk.GetNames();
            var currSheet = ((_Workbook) wrk).ActiveSheet as Worksheet;

            return GetRange(input, wrksheets1, currSheet, wrkNames);
        }

        /// <summary>
        /// Resolution order: a '!' sends the text to GetRangeFromOtherSheet. Otherwise it is
        /// treated as A1 or A1:B2 on currSheet, and when that yields null or throws, as a
        /// workbook-level name. The sheet-qualified branch sits outside the try, so an
        /// ApplicationException for an unknown sheet reaches the caller.
        /// </summary>
        public static Range GetRange(this string input, Sheets sheets, Worksheet currSheet, Names names)
        {
            if (string.IsNullOrEmpty(input) || input.Contains(",")) return null;

            if (input.Contains("!"))
            {
                return GetRangeFromOtherSheet(input, sheets); // "sheet!A1"
            }
            string addr1, addr2;
            if (input.Contains(":"))
            {
                // More than one colon, as in A1:B2:C3, gives null instead of a partial range.
                var rg = input.Split(':');  // "A1:B2"
                if (rg.Length != 2) return null;
                addr1 = rg[0];
                addr2 = rg[1];
            }
            else
            {
                addr1 = addr2 = input; // "A1"
            }

            try
            {
                var rng = currSheet.GetRange(addr1, addr2);
                if (rng == null)
                {
                    rng = GetRangeFromNamedCell(input, names);
                }

                return rng;
            }
            catch (Exception)
            {
                return GetRangeFromNamedCell(input, names);
            }
        }

        /// <summary>
        /// Same resolution as the public overload, except that the sheet is the one containing
        /// range. An ApplicationException raised while resolving is rethrown rather than turned
        /// into a name lookup.
        /// </summary>
        private static Range GetRange(string input, Range range, Sheets wrkSheets, Names names)
        {
            if (input == null || input.Contains(","))
                return null;

            if (input.Contains("!"))
                return GetRangeFromOtherSheet(input, wrkSheets); // "sheet!A1"
            string addr1, addr2;
            if (input.Contains(":"))
            {
                var rg = input.Split(':');  // "A1:B2"
                if (rg.Length != 2) return null;
                addr1 = rg[0];
                addr2 = rg[1];
            }
            else
            {
                addr1 = addr2 = input; // "A1"
            }
            var sheet = range.GetWorksheet();

            try
            {
                var rng = sheet.GetRange(addr1, addr2);
                if (rng == null)
                {
                    rng = GetRangeFromNamedCell(input, names);
                }

                return rng;
            }
            catch (ApplicationException)
            {
                throw;
            }
            catch (Exception)
            {
                return GetRangeFromNamedCell(input, names);
            }
        }

        /// <summary>
        /// Linear search of the names collection, comparing case-insensitively under the current
        /// culture. Each non-matching Name wrapper is disposed as the loop passes it, and the
        /// RefersToRange of the match is returned. A COM error, for example from a name that refers
        /// to a constant rather than to cells, is logged and gives null.
        /// </summary>
        private static Range GetRangeFromNamedCell(string input, Names names)
        {
            if (names == null) return null;
            try
            {
                foreach (Name name in names)
                {
                    if (name.Name.Equals(input, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return name.GetRefersToRange();
                    }
                    name.Dispose();
                }
                return null;
            }
            catch (Exception e)
            {
                LogError(e);
                return null;
            }
        }

        /// <summary>
        /// Splits on '!'; exactly two parts give the sheet and the address. Otherwise the text is
        /// read as colon-separated, sheet-qualified corners: "Data!A1:Data!B5" yields sheet Data
        /// and address A1:B5, while corners on different sheets give null. Surrounding quotes and
        /// spaces are then trimmed from the sheet name.
        /// </summary>
        private static Range GetRangeFromOtherSheet(string input, Sheets wrksheets)
        {
            string name, addr1;
            if (wrksheets == null)
                return null;
            var result = input.Split('!');  // "sheet!A1"

            if (result.Length != 2)
            {
                var parts = input.Split(':');  // "sheet!A1:B5".
                var name1 = string.Empty;
                var addr2 = string.Empty;
                for (var j = 1; j <= parts.Length; j++)
                {
                    result = parts[j - 1].Split('!');
                    if (name1 != string.Empty && !name1.Equals(result[0]))
                        return null;
                    name1 = result[0];
                    if (j != parts.Length)
                    {
                        addr2 = addr2 + result[1] + ":"; // "A1:"
                    }
                    else
                    {
                        addr2 += result[1]; // "B5"
                    }
                }
                name = name1;
                addr1 = addr2;
            }
            else
            {
                name = result[0];   // "sheet"
                addr1 = result[1];  // "A1"
            }
            name = name.Trim();
            addr1 = addr1.Trim();
            
            try
            {
                name = RemoveEscapeCharsFromSheetName(name);
                var sheet = wrksheets.GetWorksheet(name);
                // A missing sheet raises ApplicationException, which the handler below logs and
                // rethrows, so callers can tell a bad sheet name apart from other failures, which
                // give null.
                if (sheet == null)
                    throw new ApplicationException("Invalid sheet reference in formula.");

                // Passing the same text as both corners lets one call cover both a single cell and
                // a two-corner address such as A1:B5.
                return sheet.GetRange(addr1, addr1);
            }
            catch (ApplicationException ex)
            {
                LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// Checks in this order: a date the current-culture parser accepts; TODAY() with '-' or '+'
        /// and a day offset; bare TODAY(); any text containing LAST, returned as the stripped text;
        /// otherwise null. Quotes are stripped first, so "TODAY()-3" gives the ISO-formatted date
        /// three days before today. The text after the sign has to convert to an integer, or
        /// Convert.ToInt32 throws out of this method.
        /// </summary>
        public static string GetFormattedDateTimeFromDateString(string refer)
        {
            if (string.IsNullOrEmpty(refer))
                return null;
            var refstr = Stripquotes(refer);
            if (refstr == null)
                return null;
            refstr = refstr.Trim();

            DateTime getTime;
            int unitsOffSet;
            DateTime now;
            if (DateTime.TryParse(refstr, AddinConstants.CURRENT_CULTURE_FORMATPROVIDER, DateTimeStyles.None, out getTime))
            {
                return getTime.ToString(AddinConstants.ISO_8601_DATE_FORMAT, CultureInfo.CurrentCulture);
            }
            if (refstr.ToUpper().Contains("TODAY()") && refstr.Contains("-"))
            {
                unitsOffSet = Convert.ToInt32(refstr.Split('-')[1]);
                now = DateTime.Today;
                now = now.AddDays(-unitsOffSet);
                return now.ToString(AddinConstants.ISO_8601_DATE_FORMAT, CultureInfo.CurrentCulture);
            }
            if (refstr.ToUpper().Contains("TODAY()") && refstr.Contains("+"))
            {
                unitsOffSet = Convert.ToInt32(refstr.Split('+')[1]);
                now = DateTime.Today;
                now = now.AddDays(unitsOffSet);
                return now.ToString(AddinConstants.ISO_8601_DATE_FORMAT, CultureInfo.CurrentCulture);
            }
            if (refstr.ToUpper().IndexOf("TODAY()", StringComparison.Ordinal) >= 0)
            {
                now = DateTime.Today;
                return now.ToString(AddinConstants.ISO_8601_DATE_FORMAT, CultureInfo.CurrentCulture);
            }
            if (refstr.ToUpper().IndexOf("LAST", StringComparison.Ordinal) >= 0)
            {
                return refstr;
            }
            return null;
        }

        /// <summary>
        /// Resolves the text as a reference relative to range's sheet and reads Value2 as an OLE
        /// Automation serial date. The cast to double expects a single numeric cell. A reference
        /// that resolves to nothing returns null.
        /// </summary>
        public static string GetFormattedDateTimeFromExcelReference(string refer, Range range, Workbook wrk, Sheets wrksheets)
        {
            if (string.IsNullOrEmpty(refer)) return null;
            var refstr = Stripquotes(refer);
            if (refstr == null)
                return null;
            refstr = refstr.Trim();

            //Verify if this a range address from another sheet.
            var names = wrk.GetNames();
            var subRange = GetRange(refstr, range, wrksheets, names);
            if (subRange!=null)
            {
                var returnValue = DateTime.FromOADate((double)subRange.GetValue2()).ToString(AddinConstants.ISO_8601_DATE_FORMAT, CultureInfo.CurrentCulture);
                subRange.Dispose();
                return returnValue;
            }

            names.Dispose();

            return null;
        }

        /// <summary>
        /// Literal dates and the TODAY() forms take priority; only text that
        /// GetFormattedDateTimeFromDateString cannot interpret is looked up as a cell reference.
        /// </summary>
        public static string GetFormattedDateTimeFromExcel(this string refer, Range range, Workbook wrk, Sheets wrksheets)
        {
            var dateTime = GetFormattedDateTimeFromDateString(refer);
            return dateTime != null ? dateTime : GetFormattedDateTimeFromExcelReference(refer, range, wrk, wrksheets);
        }

        /// <summary>
        /// Quoted text becomes a comma-split list; otherwise refer is resolved relative to range. A
        /// single cell gives one element. A one-row area reads each column, with empty strings for
        /// blanks and non-text. A one-column area reads each row with 'as string', leaving null for
        /// such cells. Areas with several rows and columns leave the result null.
        /// </summary>
        public static string[] GetArrayFromExcel(this string refer, Range range, Workbook wrk, Sheets wrksheets)
        {
            if (string.IsNullOrEmpty(refer)) return null;
            if (StartsWithDoubleQuotes(refer)) return GetArrayFromString(refer);

            string[] retstrs = null;

            try
            {
                if (range != null)
                {
                    var names = wrk.GetNames();
                    var subRange = GetRange(refer, range, wrksheets, names);
                    if (subRange != null)
                    {
                        var value = subRange.GetValue2();
                        if (value is Object[,])
                        {
                            var values = (Object[,])value;
                            // Value2 arrays from Excel are 1-based, so the upper bounds equal the
                            // row and column counts: a 1×4 area gives iMaxX 1 and iMaxY 4.
                            var iMaxX = values.GetUpperBound(0);
                            var iMaxY = values.GetUpperBound(1);
                            if (iMaxX == 1)
                            {
                                retstrs = new string[iMaxY];
                                for (var j = 0; j < iMaxY; j++)
                                {
                                    retstrs[j] = PickupStringContent(values[1, j + 1]);
                                }
                            }
                            else if (iMaxY == 1)
                            {
                                retstrs = new string[iMaxX];
                                for (var i = 0; i < iMaxX; i++)
                                {
                                    retstrs[i] = values[i + 1, 1] as string;
                                }
                            }
                        }
                        else
                        {
                            retstrs = new[] { value as string };
                        }
                        subRange.Dispose();
                    }
                    else
                    {
                        // Evaluates refer as a formula in the cell just below range, reads the
                        // text result, then writes that cell's previous formula back. The cell's
                        // content is replaced while this runs.
                        var sheet = range.GetWorksheet();
                        var rowPlus1 = range.GetRow() + 1;
                        var cell = sheet.GetCell(rowPlus1, range.GetColumn());
                        var originalFormula = cell.GetFormula();
                        cell.SetFormula("=" + refer);
                        retstrs = new[] { cell.GetValue2() as string };
                        cell.SetFormula(originalFormula);
                        cell.Dispose();
                    }
                    range.DisposeChildInstances();
                    names.Dispose();
                }
            }
            catch (ApplicationException)
            {
                // An invalid sheet reference propagates. Any other failure is logged, and the
                // method returns whatever was built so far, usually null.
                throw;
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return retstrs;
        }

        /// <summary>
        /// Null and non-string values, such as numbers, both become an empty string.
        /// </summary>
        private static string PickupStringContent(object obj)
        {
            var str = (obj == null) ? string.Empty : obj as string;
            if (str == null)
            {
                str = "";
            }
            return str;
        }

        /// <summary>
        /// Empty entries are dropped, so "a,,b" yields two items. Only the outer text is trimmed,
        /// so "a, b" gives "a" and " b".
        /// </summary>
        private static string[] GetArrayFromString(string str)
        {
            return Stripquotes(str).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Get the value within the double quotes or from the Excel quoting.
        /// </summary>
        /// <param name="refer"></param>
        /// <param name="range"></param>
        /// <param name="wrk"></param>
        /// <param name="wrksheets"></param>
        /// <returns></returns>
        public static string GetValueFromStringOrExcel(this string refer, Range range, Workbook wrk, Sheets wrksheets, bool isCommodityFormula = true, bool isGetFeed = false)
        {
            // Quoted text is returned stripped without touching Excel. Otherwise the text is
            // resolved relative to range: a single cell gives its value's ToString, and an area
            // gives its cells joined by commas, row by row. An unresolved reference is evaluated
            // as a formula below range only when isCommodityFormula is set. Errors are logged and
            // leave the result as built so far; a null result stays null.
            if (StartsWithDoubleQuotes(refer))
            {
                return Stripquotes(refer);
            }

            if (string.IsNullOrEmpty(refer))
            {
                return string.Empty;
            }

            var result = string.Empty;

            try
            {
                if (range != null)
                {
                    var names = wrk.GetNames();

                    var subRange = GetRange(refer, range, wrksheets, names);
                    if (subRange != null)
                    {
                        var value = subRange.GetValue2();
                        if (value is Object[,])
                        {
                            var sb = new StringBuilder();
                            var values = (Object[,]) value;
                            var valueList = new List<string>();
                            for (var m = 1; m <= values.GetUpperBound(0); m++)
                            {
                                for (var n = 1; n <= values.GetUpperBound(1); n++)
                                {
                                    // With isGetFeed false, a comma goes before every cell after
                                    // output has started: ["a", null, "b"] gives "a,,b", and
                                    // leading blanks leave nothing. With isGetFeed true, each
                                    // leading blank adds one comma and the separator before the
                                    // first text is skipped, so [null, null, "a"] gives ",,a".
                                    // Non-text cells such as numbers read as null here, so they
                                    // count as blanks.
                                    if (sb.Length > 0)
                                    {
                                        valueList = sb.ToString().Split(',').ToList();
                                        if (!(valueList.All(o => o.IsNullorEmpty()) && isGetFeed))
                                        {
                                            sb.Append(",");
                                        }
                                    }

                                    var s = values[m, n] as string;
                                    if (s == null && valueList.All(o => o.IsNullorEmpty()) && isGetFeed)
                                    {
                                        sb.Append(",");
                                    }

                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        s = s.Trim();
                                    }
                                    sb.Append(s);
                                }
                            }
                            result = sb.ToString();
                        }
                        else if (value != null)
                        {
                            result = value.ToString();
                        }
                        subRange.Dispose();
                    }
                    else if (isCommodityFormula)
                    {
                        // Same temporary-formula evaluation as in GetArrayFromExcel, with the
                        // original formula restored afterwards.
                        var sheet = range.GetWorksheet();
                        var rowPlus1 = range.GetRow() + 1;
                        var cell = sheet.GetCell(rowPlus1, range.GetColumn());
                        var originalFormula = cell.GetFormula();
                        cell.SetFormula("=" + refer);
                        result = cell.GetValue2() as string;
                        cell.SetFormula(originalFormula);
                        cell.Dispose();
                    }
                    range.DisposeChildInstances();
                    names.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            if (result != null)
            {
                result = result.Trim();
            }

            return result;
        }

        /// <summary>
        /// Only leading and trailing spaces and apostrophes are removed, so 'My Sheet' becomes My
        /// Sheet. A doubled apostrophe inside a name, as in 'Q1''s', stays as Q1''s.
        /// </summary>
        private static string RemoveEscapeCharsFromSheetName(string sheetName)
        {
            sheetName = sheetName.Trim(' ', '\'');
            return sheetName;
        }

        /// <summary>
        /// Transposes, treating the array as zero-based because sizes come from upper bounds plus
        /// one. A 2×3 input gives a 3×2 output with out[c, r] = in[r, c].
        /// </summary>
        public static object[,] RotateArray(object[,] dataArray)
        {
            var numCols = dataArray.GetUpperBound(1) + 1;
            var numRows = dataArray.GetUpperBound(0) + 1;
            var dataArrayCols = new object[numCols, numRows];
            for (var loopCtrCol = 0; loopCtrCol < numCols; loopCtrCol++)
            {
                for (var loopCtrRow = 0; loopCtrRow < numRows; loopCtrRow++)
                {
                    dataArrayCols[loopCtrCol, loopCtrRow] = dataArray[loopCtrRow, loopCtrCol];
                }
            }
            return dataArrayCols;
        }

        /// <summary>
        /// The same transpose applied to bool grids.
        /// </summary>
        public static bool[,] RotateArray(bool[,] dataArray)
        {
            var numCols = dataArray.GetUpperBound(1) + 1;
            var numRows = dataArray.GetUpperBound(0) + 1;
            var dataArrayCols = new bool[numCols, numRows];
            for (var loopCtrCol = 0; loopCtrCol < numCols; loopCtrCol++)
            {
                for (var loopCtrRow = 0; loopCtrRow < numRows; loopCtrRow++)
                {
                    dataArrayCols[loopCtrCol, loopCtrRow] = dataArray[loopCtrRow, loopCtrCol];
                }
            }
            return dataArrayCols;

        }

        /// <summary>
        /// Builds an n×1 column array in enumeration order; null or empty input returns null. A
        /// sequence that is not already an IList is materialized once, so it is enumerated only a
        /// single time.
        /// </summary>
        public static object[,] RotateObjectArray(IEnumerable<object> dataArray)
        {
            var list = dataArray as IList<object> ?? dataArray?.ToList();
            if (dataArray == null || !list.Any())
            {
                return null;
            }

            var jaggedResult = new object[list.Count, 1];
            var index = 0;
            foreach (var item in list)
            {
                jaggedResult[index, 0] = item;
                index++;
            }

            return jaggedResult;
        }

        /// <summary>
        /// String form of the same n×1 conversion, callable as an extension on any string sequence.
        /// </summary>
        public static string[,] RotateStringArray(this IEnumerable<string> dataArray)
        {
            var list = dataArray as IList<string> ?? dataArray?.ToList();
            if (dataArray == null || !list.Any())
            {
                return null;
            }

            var jaggedResult = new string[list.Count, 1];
            var index = 0;
            foreach (var item in list)
            {
                jaggedResult[index, 0] = item;
                index++;
            }

            return jaggedResult;
        }

        /// <summary>
        /// Entries at positions up to and including EXECUNIT_INTRADAY_END_INDEX count as intraday;
        /// a value that is not found returns false.
        /// </summary>
        public static bool IsIntraDayExecUnit(string value)
        {
            // Quick check if outside belongs to the range.
            int index = AddinConstants.EXECUNITS.IndexOf(value);

            if (index == -1)
            {
                return false;
            }
            if (index <= AddinConstants.EXECUNIT_INTRADAY_END_INDEX)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Formats the whole inner-exception chain with CreateExceptionLog, then logs it at error
        /// level.
        /// </summary>
        public static void LogError(Exception ex)
        {
            LogError(CreateExceptionLog(ex));
        }


        /// <summary>
        /// 30 × 1000 × 60 ms = 1,800,000 ms, i.e. 30 minutes. GetIsCreateFeedAuthenticated polls
        /// for at most this long.
        /// </summary>
        public const int WaitSignalTime = 30*1000*60;

        /// <summary>
        /// 300 × 1000 × 60 ms = 18,000,000 ms, i.e. 5 hours, used as HttpWebRequest.Timeout for the
        /// requests built here.
        /// </summary>
        private const int ConnectionTimeout = 300*1000*60;


        public static string GetUserAgent()
        {
            return "Pelvefen Add-In v9.5.3";
        }

        /// <summary>
        /// Get authenticate header.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string GetAuthHeader(string username, string password)
        {
            // HTTP Basic credentials: "user:pass" is turned into bytes with Encoding.Default, the
            // system code page, then into Base64. A username "u" with password "p" gives "Basic
            // dTpw".
            return "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(username + ":" + password));
        }


        /// <summary>
        /// There are two range reference in Excel
        /// using the [A1] or [R1C1] reference styles.The A1 and 
        /// R1C1 reference styles, in which all cells and cell ranges 
        /// can be defined.
        /// [A1]:
        /// Referring to cells by their names and relative positions. 
        /// For example, A1 refers to the cell at the intersection of column A and row 1, and A1:B4 refers to 
        /// the range composed of the cell references, such as A1, A2, A3, A4, B1, B2, B3, and B4
        /// 
        /// [R1C1]:
        /// Referring to cells by their numerical positions of each column and row. 
        /// For example, R1C1 refers to the cell on the first column in the first row. 
        /// 
        /// </summary>
        /// <param name="reference"></param>
        /// <returns></returns>
        public static bool IsCellReference(string reference)
        {
            if (string.IsNullOrEmpty(reference)) return false;
            // The A1 pattern allows an optional prefix free of '/' and '[', an optional '!', then
            // letters or '$' followed by digits, matching A1, $B$7 or Sheet1!C3. The R1C1 pattern
            // takes R and C parts with optional brackets and sign, such as R1C1 or R[-1]C[2]. Both
            // patterns are built again on each call.
            var createReferenceEx = new Regex(@"^('?[^/\[]*]*'?)!?([\$*A-Za-z]+\$*\d+)$");
            var createR1C1ReferenceFormulaEx = new Regex(@"^('?[^/\[]*]*'?)!?([R|r]\[?\-?\d*\]?)([C|c]\[?\-?\d*\]?)$");
            var isA1Reference = createReferenceEx.IsMatch(reference);
            var isR1C1Reference = createR1C1ReferenceFormulaEx.IsMatch(reference);
            return isA1Reference || isR1C1Reference;
        }


        /// <summary>
        /// Leading spaces are trimmed first, so a quote preceded by spaces still counts.
        /// </summary>
        public static bool StartsWithDoubleQuotes(string str)
        {
            if (string.IsNullOrEmpty(str)) return false;
            str = str.Trim();
            return str.StartsWith(DoubleQuotes);
        }


        /// <summary>
        /// Removes at most one quote at each end after trimming, then trims again: "  \"abc\" "
        /// gives abc, while an inner quote, as in a"b, stays. Null or empty input gives an empty
        /// string, never null.
        /// </summary>
        public static string Stripquotes(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            input = input.Trim();
            if (input.StartsWith(DoubleQuotes))
            {
                input = input.Substring(1);
            }
            if (input.EndsWith(DoubleQuotes))
            {
                input = input.Substring(0, input.Length - 1);
            }
            return input.Trim();
        }

        /// <summary>
        /// Get the offset, which is a negative number.
        /// As for the offset of address, it should be added to the formula.
        /// </summary>
        /// <param name="function"></param>
        /// <param name="offsetCol"></param>
        /// <param name="offsetRow"></param>
        /// <param name="rq"></param>
        /// <param name="formulaCol"></param>
        /// <param name="formulaRow"></param>
        /// <param name="seasonalAnalysis"></param>
        public static void GetOffSetRowCol4Vertical(AddinConstants.Functions function, ref int offsetCol, ref int offsetRow, IOutputOffset rq, int formulaCol, int formulaRow, bool seasonalAnalysis)
        {
            // offsetCol and offsetRow are left untouched when no offset was specified or the
            // function is not one of the four handled. Each case turns the requested output
            // position into offsets relative to the formula cell by subtracting a per-function
            // constant from the row. It then resets both offsets to 0 if the output would land
            // above row 1 or to the left of column 1.
            if (!rq.OffsetSpecified) return;

            switch (function)
            {
                case AddinConstants.Functions.Cs:
                    // Example: OutputOffCol 2 and OutputOffRow 3 give offsets (2, 1), so a formula
                    // at column 1, row 1 targets column 3, row 2. OutputOffRow 1 gives offsetRow
                    // -1, and from row 1 the target row 0 is invalid, so both offsets become 0.
                    if (rq.OutputOffRow >= 1)
                    {
                        offsetCol = rq.OutputOffCol;
                        offsetRow = rq.OutputOffRow - 2;
                    }
                    var adjustedCol = formulaCol + offsetCol;
                    var adjustedRow = formulaRow + offsetRow;
                    if (adjustedCol < 1 || adjustedRow < 1)
                    {
                        offsetCol = offsetRow = 0;
                    }
                    break;
                case AddinConstants.Functions.Tf:
                    if (rq.OutputOffRow >= 1)
                    {
                        offsetCol = rq.OutputOffCol;
                        offsetRow = rq.OutputOffRow - 1;
                    }
                    // Seasonal analysis overrides the row offset with OutputOffRow - 2, even when
                    // OutputOffRow is below 1, while the column offset keeps its earlier value.
                    if (seasonalAnalysis)
                    {
                        offsetRow = rq.OutputOffRow - 2;
                    }
                    var adjustedCol1 = formulaCol + offsetCol;
                    var adjustedRow1 = formulaRow + offsetRow + 1;
                    if (adjustedCol1 < 1 || adjustedRow1 < 1)
                    {
                        offsetCol = offsetRow = 0;
                    }
                    break;
                case AddinConstants.Functions.Cds:
                    // Cds needs OutputOffRow of at least 2 and subtracts 3, and its bounds check
                    // adds 3 back. OutputOffRow 2 with the formula in row 1 gives offsetRow -1 and
                    // a checked row of 1 - 1 + 3 = 3, which passes.
                    if (rq.OutputOffRow >= 2)
                    {
                        offsetCol = rq.OutputOffCol;
                        offsetRow = rq.OutputOffRow - 3;
                    }
                    var adjustedCol2 = formulaCol + offsetCol;
                    var adjustedRow2 = formulaRow + offsetRow + 3;
                    if (adjustedCol2 < 1 || adjustedRow2 < 1)
                    {
                        offsetCol = offsetRow = 0;
                    }
                    break;
                case AddinConstants.Functions.Rtd:
                    // Same pattern using 3 and 4: OutputOffRow 3 gives offsetRow -1, and the check
                    // uses formulaRow + offsetRow + 4.
                    if (rq.OutputOffRow >= 3)
                    {
                        offsetCol = rq.OutputOffCol;
                        offsetRow = rq.OutputOffRow - 4;
                    }
                    var adjustedCol3 = formulaCol + offsetCol;
                    var adjustedRow3 = formulaRow + offsetRow + 4;
                    if (adjustedCol3 < 1 || adjustedRow3 < 1)
                    {
                        offsetCol = offsetRow = 0;
                    }
                    break;
                default:
                    return;
            }

        }

        public static void GetOffSetRowCol4Horizontal(AddinConstants.Functions function, ref int offsetCol, ref int offsetRow, IOutputOffset rq, int formulaCol, int formulaRow, bool seasonalAnalysis)
        {
            // The horizontal layout moves the per-function constant to the column offset and
            // copies the row offset as is. The Cs case gates on OutputOffRow; the other three gate
            // on OutputOffCol.
            if (!rq.OffsetSpecified) return;

            switch (function)
            {
                case AddinConstants.Functions.Cs:
                    if (rq.OutputOffRow >= 1)
                    {
                        offsetCol = rq.OutputOffCol - 2;
                        offsetRow = rq.OutputOffRow;
                    }
                    var adjustedCol = formulaCol + offsetCol;
                    var adjustedRow = formulaRow + offsetRow;
                    if (adjustedCol < 1 || adjustedRow < 1)
                    {
                        offsetCol = offsetRow = 0;
                    }
                    break;
                case AddinConstants.Functions.Tf:
                    if (rq.OutputOffCol >= 1)
                    {
                        offsetCol = rq.OutputOffCol - 1;
                        offsetRow = rq.OutputOffRow;
                    }
                    if (seasonalAnalysis)
                    {
                        offsetCol = rq.OutputOffCol - 2;
                    }
                    var adjustedCol1 = formulaCol + offsetCol;
                    var adjustedRow1 = formulaRow + offsetRow + 1;
                    if (adjustedCol1 < 1 || adjustedRow1 < 1)
                    {
                        offsetCol = offsetRow = 0;
                    }
                    break;
                case AddinConstants.Functions.Cds:
                    if (rq.OutputOffCol >= 2)
                    {
                        // Cds subtracts 3 from the column and the check adds 3 back. OutputOffCol
                        // 2 at formula column 1 gives offsetCol -1 and a checked column of 3.
                        offsetCol = rq.OutputOffCol - 3;
                        offsetRow = rq.OutputOffRow;
                    }
                    var adjustedCol2 = formulaCol + offsetCol + 3;
                    var adjustedRow2 = formulaRow + offsetRow;
                    if (adjustedCol2 < 1 || adjustedRow2 < 1)
                    {
                        offsetCol = offsetRow = 0;
                    }
                    break;
                case AddinConstants.Functions.Rtd:
                    // Rtd subtracts 3 here, or 4 under seasonal analysis, and its check adds 3.
                    if (rq.OutputOffCol >= 3)
                    {
                        offsetCol = rq.OutputOffCol - 3;
                        offsetRow = rq.OutputOffRow;
                    }
                    if (seasonalAnalysis)
                    {
                        offsetCol = rq.OutputOffCol - 4;
                    }
                    var adjustedCol3 = formulaCol + offsetCol + 3;
                    var adjustedRow3 = formulaRow + offsetRow;
                    if (adjustedCol3 < 1 || adjustedRow3 < 1)
                    {
                        offsetCol = offsetRow = 0;
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Calculate the summary statistics of all days except today.
        /// </summary>
        public static void CalculateStatisticsForAll(ReportBlock reportBlock, string effectiveFormulaString)
        {
            // The entry for effectiveFormulaString has to exist already; otherwise the dictionary
            // indexer throws KeyNotFoundException. All per-column lists are cleared and rebuilt
            // with one entry per column in column order, which ReCalculateStatisticsForTodayOnly
            // later indexes by column.
            var hourlyTable = DictHourlyTableFormula[effectiveFormulaString];
            hourlyTable.NumOfNegative.Clear();
            hourlyTable.NumOfPositive.Clear();
            hourlyTable.SumOfNegative.Clear();
            hourlyTable.SumOfPositive.Clear();
            hourlyTable.SummaryReport.Clear();
            hourlyTable.ListOfPrevVariance.Clear();

            // values is stored row-major: row r, column c sits at r * numCols + c, so with 24
            // columns, row 2, column 5 is index 53.
            var numRows = reportBlock.numRows;
            var numCols = reportBlock.numCols;
            for (var col = 0; col < numCols; col++)
            {
                var lowest = double.MaxValue;
                var highest = double.MinValue;
                var numPositive = 0;
                var numNegative = 0;
                var sumPositive = 0d;
                var sumNegative = 0d;

                for (var row = 0; row < numRows; row++)
                {
                    // Rows dated today are left out here; ReCalculateStatisticsForTodayOnly adds
                    // them later on top of these totals. NaN marks a missing value and is skipped.
                    if (IsCurrentDate(reportBlock.rowDates[row].Date))
                    {
                        continue;
                    }

                    var value = reportBlock.values[row * numCols + col];
                    if (double.IsNaN(value))
                    {
                        continue;
                    }

                    // Zero counts as a positive value.
                    if (value >= 0)
                    {
                        numPositive++;
                        sumPositive += value;
                    }
                    else
                    {
                        numNegative++;
                        sumNegative += value;
                    }
                    lowest = Math.Min(lowest, value);
                    highest = Math.Max(highest, value);
                }

                // A count of zero makes the averages and percentages NaN through 0/0 in double
                // arithmetic, and an empty column leaves lowest at double.MaxValue and highest at
                // double.MinValue. Example: past values 2, -1, 5 give sum 6, avg 2, avgNegative
                // -1, avgPositive 3.5 and pctPositive about 66.67.
                var count = numNegative + numPositive;
                var summary = new ReportSummaryBlock { sum = sumNegative + sumPositive };
                summary.avg = summary.sum / count;
                summary.avgNegative = sumNegative / numNegative;
                summary.avgPositive = sumPositive / numPositive;
                summary.highest = highest;
                summary.lowest = lowest;
                summary.pctNegative = 100d * numNegative / count;
                summary.pctPositive = 100d * numPositive / count;

                // Keeps the raw past values for each column, so the variance can be recomputed
                // against the combined mean once today's rows are known.
                var prevValues = new List<double>();
                // This loop keeps the same rows as above: past rows with non-NaN values.
                for (var i = 0; i < numRows; i++)
                {
                    if (IsCurrentDate(reportBlock.rowDates[i].Date))
                    {
                        continue;
                    }

                    var value = reportBlock.values[i * numCols + col];
                    if (!double.IsNaN(value))
                    {
                        prevValues.Add(value);
                    }
                }

                hourlyTable.NumOfPositive.Add(numPositive);
                hourlyTable.NumOfNegative.Add(numNegative);
                hourlyTable.SumOfPositive.Add(sumPositive);
                hourlyTable.SumOfNegative.Add(sumNegative);
                // ListOfPrevVariance is keyed by column index rather than filled in list order.
                hourlyTable.ListOfPrevVariance.Add(col, prevValues);
                hourlyTable.SummaryReport.Add(summary);
            }
        }

        /// <summary>
        /// Add today's values to the summary statistics calculated before.
        /// </summary>
        public static void ReCalculateStatisticsForTodayOnly(ReportBlock reportBlock, string effectiveFormulaString)
        {
            // Needs CalculateStatisticsForAll to have run for the same key and column count,
            // because each column starts from the stored past counts, sums and extremes. The
            // stored counts and sums are not updated, so repeated calls add today's rows to the
            // same past totals; only SummaryReport[col] is replaced.
            var hourlyTable = DictHourlyTableFormula[effectiveFormulaString];
            var numRows = reportBlock.numRows;
            var numCols = reportBlock.numCols;
            for (var col = 0; col < numCols; col++)
            {
                var lowest = hourlyTable.SummaryReport[col].lowest;
                var highest = hourlyTable.SummaryReport[col].highest;
                var numPositive = hourlyTable.NumOfPositive[col];
                var numNegative = hourlyTable.NumOfNegative[col];
                var sumPositive = hourlyTable.SumOfPositive[col];
                var sumNegative = hourlyTable.SumOfNegative[col];

                for (var row = 0; row < numRows; row++)
                {
                    if (!IsCurrentDate(reportBlock.rowDates[row].Date))
                    {
                        continue;
                    }

                    var value = reportBlock.values[row * numCols + col];
                    if (double.IsNaN(value))
                    {
                        continue;
                    }

                    if (value >= 0)
                    {
                        numPositive++;
                        sumPositive += value;
                    }
                    else
                    {
                        numNegative++;
                        sumNegative += value;
                    }
                    lowest = Math.Min(lowest, value);
                    highest = Math.Max(highest, value);
                }

                var count = numNegative + numPositive;
                // The summary object comes from reportBlock.summaryReport, has its fields filled,
                // and is then stored back into SummaryReport[col].
                var summary = reportBlock.summaryReport[col];
                summary.sum = sumNegative + sumPositive;
                summary.avg = summary.sum / count;
                summary.avgNegative = sumNegative / numNegative;
                summary.avgPositive = sumPositive / numPositive;
                summary.highest = highest;
                summary.lowest = lowest;
                summary.pctNegative = 100d * numNegative / count;
                summary.pctPositive = 100d * numPositive / count;

                // Sample variance over the past and today's values around the combined mean,
                // divided by count - 1. Values 2, -1, 5 with mean 2 give (0 + 9 + 9) / 2 = 9 and a
                // standard deviation of 3; zStat is the mean over that deviation, 2/3 here. A
                // count of 1 divides 0 by 0 and yields NaN.
                var sumOfSquares = 0d;
                foreach (var prevValue in hourlyTable.ListOfPrevVariance[col])
                {
                    sumOfSquares += (prevValue - summary.avg) * (prevValue - summary.avg);
                }
                // This pass adds the squared deviation of today's non-NaN rows on top of the
                // stored past values.
                for (var row = 0; row < numRows; row++)
                {
                    var value = reportBlock.values[row * numCols + col];
                    if (IsCurrentDate(reportBlock.rowDates[row].Date) && !double.IsNaN(value))
                    {
                        sumOfSquares += (value - summary.avg) * (value - summary.avg);
                    }
                }

                summary.variance = sumOfSquares / (count - 1);
                summary.stdDeviation = Math.Sqrt(summary.variance);
                summary.zStat = summary.avg / summary.stdDeviation;
                hourlyTable.SummaryReport[col] = summary;
            }
        }

        /// <summary>
        /// Lazily builds the two case-insensitive lookups, filling each only while it is empty, so
        /// repeated calls are cheap. Several display names map to the same field. The backward
        /// table holds older column names and is consulted only after the main one.
        /// </summary>
        private static void SetupColumnLookup()
        {
            if (_columnLookup == null)
            {
                _columnLookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            if (_columnLookup.Count == 0)
            {
                _columnLookup["Last Price"] = "X_TFFIELD_D2";
                _columnLookup["Last Value"] = "X_TFFIELD_D2";
                _columnLookup["FX Last Price"] = "X_TFFIELD_D57";
                _columnLookup["FX Last Value"] = "X_TFFIELD_D57";
                _columnLookup["Last Volume"] = "X_TFFIELD_D3";
                _columnLookup["Bid Price"] = "X_CDB_BID_PRICE";
                _columnLookup["Bid Size"] = "X_TFFIELD_D5";
                _columnLookup["Ask Price"] = "X_CDB_ASK_PRICE";
                _columnLookup["Ask Size"] = "X_TFFIELD_D7";
                _columnLookup["Open Price"] = "X_TFFIELD_D17";
                _columnLookup["High Price"] = "X_TFFIELD_D18";
                _columnLookup["Low Price"] = "X_TFFIELD_D19";
                _columnLookup["Open Interest"] = "X_TFFIELD_D21";
                _columnLookup["Total Volume"] = "X_TFFIELD_D33";
                _columnLookup["Settlement"] = "X_CDB_SETTLEMENT";
                _columnLookup["Previous Day’s Settlement"] = "X_TFFIELD_D35";
                _columnLookup["Settlement Date"] = "X_CDB_SETTLEMENT_DATETIME";
                _columnLookup["Settlement Time"] = "X_CDB_SETTLEMENT_DATETIME";
                _columnLookup["Last Trade Time"] = "LastTradeTime";
                _columnLookup["VWAP (Volume Weighted Average Price)"] = "X_TFFIELD_D243";
                _columnLookup["Energy5Min"] = "Energy5Min";
                _columnLookup["Congestion5Min"] = "Congestion5Min";
                _columnLookup["Loss5Min"] = "Loss5Min";
                _columnLookup["LmpVal5Min"] = "LmpVal5Min";
                _columnLookup["Load"] = "X_TFFIELD_D1924";
                _columnLookup["Demand"] = "X_TFFIELD_D1936";
            }
            if (_backwardColumnLookup == null)
            {
                _backwardColumnLookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            if (_backwardColumnLookup.Count == 0)
            {
                _backwardColumnLookup["Close"] = "X_TFFIELD_D2";
                _backwardColumnLookup["Volume"] = "X_TFFIELD_D33";
                _backwardColumnLookup["MarCostLoss"] = "X_TFFIELD_D1910";
                _backwardColumnLookup["MarCostCong"] = "X_TFFIELD_D1909";
                _backwardColumnLookup["Val"] = "X_TFFIELD_D2";
                _backwardColumnLookup["VolatilityVal"] = "X_TFFIELD_D2";
                _backwardColumnLookup["MarCostEnergy"] = "X_TFFIELD_D1908";
                _backwardColumnLookup["CostOfCongestion"] = "X_TFFIELD_D109";
                _backwardColumnLookup["CostOfLosses"] = "X_TFFIELD_D1910";
            }
        }

        /// <summary>
        /// Returns the main table's display names in the same enumeration order that GetColumnIndex
        /// counts, so an index from one matches a position in the other.
        /// </summary>
        public static ObservableCollection<string> GetStaticQuoteColumns()
        {
            SetupColumnLookup();
            return new ObservableCollection<string>(_columnLookup.Keys);
        }

        public static int GetColumnIndex(string col)
        {
            SetupColumnLookup();
            var index = 0;
            foreach (var key in _columnLookup.Keys)
            {
                if (key.Equals(col, StringComparison.OrdinalIgnoreCase))
                {
                    return index;
                }
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Lookup ignores case, so "last price" finds the Last Price entry. A name found in neither
        /// table is returned unchanged.
        /// </summary>
        public static string GetMappedColumn(string col)
        {
            SetupColumnLookup();
            if (_columnLookup.ContainsKey(col))
            {
                return _columnLookup[col];
            }

            return _backwardColumnLookup.ContainsKey(col) ? _backwardColumnLookup[col] : col;
        }

        /// <summary>
        /// Accepts only a two-corner A1-style address with optional '$' signs; a single cell, a
        /// sheet prefix or lowercase letters do not match and give null. "$A$1:$B$5" is split into
        /// A1 and B5 for sheet.GetRange. Errors from Excel are swallowed and also give null.
        /// </summary>
        public static Range GetRangeFromAddress(string addr, Worksheet sheet)
        {
            Range range = null;
            var matches = XlRangeRegex.Matches(addr);
            if (matches.Count <= 0)
            {
                return null;
            }

            var match = matches[0];
            // A successful match always has five groups (the whole match plus four captures), so
            // this check only guards the indexing below.
            if (match.Groups.Count != 5)
            {
                return null;
            }

            var topLeft = match.Groups[1].Value + match.Groups[2].Value;
            var bottomRight = match.Groups[3].Value + match.Groups[4].Value;
            try
            {
                range = sheet.GetRange(topLeft, bottomRight);
            }
            catch (Exception)
            {
            }

            return range;
        }

        /// <summary>
        /// Returns the numeric value of a new normal GCHandle for obj, which identifies that handle
        /// rather than the object's memory location; returns 0 if allocation throws. The handle
        /// keeps obj reachable for as long as the handle exists.
        /// </summary>
        public static long GetAddress(object obj)
        {
            long address = 0;
            try
            {
                address = GCHandle.ToIntPtr(GCHandle.Alloc(obj, GCHandleType.Normal)).ToInt64();
            }
            catch (Exception)
            {
            }

            return address;
        }

        /// <summary>
        /// Whether Excel is editing a cell, detected by the disabled state of a menu control.
        /// </summary>
        public static bool ExcelInEditMode(Application xlApp)
        {
            // Excel disables many commands while a cell is being edited, so a specific control on
            // the worksheet menu bar being found disabled is read as edit mode. A control that
            // cannot be found reads as not editing.
            var commandBars = xlApp.GetCommandBars();
            var inEditMode = false;
            var control = commandBars["Worksheet Menu Bar"].FindControl(1, 18, Type.Missing, Type.Missing, true);
            if (control != null && !control.GetEnabled())
            {
                inEditMode = true;
            }
            commandBars.Dispose();
            return inEditMode;
        }

        /// <summary>
        /// Starts from the parent, so child itself is never returned. The recursion climbs until it
        /// finds a T or passes the root, which gives null.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
            {
                return null;
            }

            var parent = parentObject as T;
            if (parent == null)
            {
                parent = FindVisualParent<T>(parentObject);
            }

            return parent;
        }

        /// <summary>
        /// Unlike FindVisualParent, current itself is returned when it is already a T; the walk is
        /// iterative instead of recursive.
        /// </summary>
        public static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                var anchestor = current as T;
                if (anchestor != null)
                {
                    return anchestor;
                }
                current = VisualTreeHelper.GetParent(current);
            } while (current != null);

            return null;
        }

        /// <summary>
        /// A WebException is reduced to one line holding the response URI (empty when there was no
        /// response) and its message; its inner exceptions are not listed. Any other exception is
        /// written with name, message, target method and stack, for itself and each inner exception
        /// in turn, separated by blank lines.
        /// </summary>
        public static string CreateExceptionLog(Exception exception)
        {
            var log = "";
            var current = exception;
            if (exception is WebException)
            {
                var webException = exception as WebException;
                var uri = webException.Response == null ? "" : webException.Response.ResponseUri.ToString();
                return string.Format("Access {0} failed:{1}", uri, webException.Message);
            }

            while (current != null)
            {
                log = log + "Name:" + current.GetType().Name + Environment.NewLine;
                log = log + "Message:" + current.Message + Environment.NewLine;
                log = log + "Target:" + current.TargetSite?.ToString() + Environment.NewLine;
                log = log + "Stack:" + current.StackTrace + Environment.NewLine;
                log += Environment.NewLine;
                current = current.InnerException;
            }

            return log;
        }

        public static void LogDebug(string ex)
        {
            Logger.Debug(ex);
        }

        public static void LogError(string ex)
        {
            Logger.Error(ex);
        }

        public static void LogInfo(string ex)
        {
            Logger.Info(ex);
        }

        /// <summary>
        /// Each Environment value is logged as its own Info line. If any read throws, the remaining
        /// lines are skipped and the error is logged.
        /// </summary>
        public static void LogSystemInfo()
        {
            try
            {
                Logger.Info("OS: " + Environment.OSVersion);
                Logger.Info("64bit: " + Environment.Is64BitOperatingSystem);
                Logger.Info("Is64BitProcess: " + Environment.Is64BitProcess);
                Logger.Info("ProcessorCount: " + Environment.ProcessorCount);
                Logger.Info("SystemPageSize: " + Environment.SystemPageSize);
                Logger.Info("User: " + Environment.UserName);
                Logger.Info("MachineName: " + Environment.MachineName);
                Logger.Info("CurrentDirectory: " + Environment.CurrentDirectory);
                Logger.Info("SystemDirectory: " + Environment.SystemDirectory);
                Logger.Info("CommandLine: " + Environment.CommandLine);
                Logger.Info("UserInteractive: " + Environment.UserInteractive);
                Logger.Info("UserDomainName: " + Environment.UserDomainName);
                Logger.Info("CLR Version: " + Environment.Version);
                Logger.Info("TickCount: " + Environment.TickCount);
                Logger.Info("WorkingSet: " + Environment.WorkingSet);
            }
            catch (Exception ex)
            {
                Logger.Error("Error logging System Info");
                LogError(ex);
            }
        }

        public static string GetPathOfHelpFile
        {
            get
            {
                return Path.Combine(ImageHelper.AssemblyDirectory, "PelvefenAddIn_Help.chm");
            }
        }

        public static string GetPathOfHelpFileDirect
        {
            get
            {
                return Path.Combine(ImageHelper.AssemblyDirectory, "ExcelAPI_Help.chm");
            }
        }

        public delegate String Indexer<in T>(T obj);

        /// <summary>
        /// Appends each projected item followed by the separator, then removes the final separator:
        /// items 1 and 2 with ',' give "1,2". An empty collection leaves nothing to remove, and
        /// Remove(-1, 1) throws.
        /// </summary>
        public static String Concatenate<T>(IEnumerable<T> collection, Indexer<T> indexer, char separator)
        {
            var sb = new StringBuilder();
            foreach (var t in collection)
            {
                sb.Append(indexer(t)).Append(separator);
            }
            return sb.Remove(sb.Length - 1, 1).ToString();
        }

        /// <summary>
        /// A relation counts as valid when it exists and its error message is null or empty.
        /// </summary>
        public static bool IsRelationValid(relInfo rel)
        {
            return rel != null && string.IsNullOrEmpty(rel.ErrorMsg);
        }

        /// <summary>
        /// Determine whether the specified range denotes a single cell.
        /// </summary>
        /// <param name="rng">The cell range, typically a selection or
        /// the range of a formulated cell.</param>
        /// <returns>Whether the cell range is a single cell.</returns>
        public static Boolean SingleCell(Range rng)
        {
            // CountLarge is read as a long because a whole-sheet range can exceed the int range of
            // Count. Null input and any COM error give false, and the Cells wrapper is disposed
            // either way.
            Range single = null;
            try
            {
                if (rng == null)
                    return false;

                single = rng.GetCells();

                return single != null && (long)single.CountLarge == 1;
            }
            catch (Exception e)
            {
                LogError(e);
                return false;
            }
            finally
            {
                single?.Dispose();
            }
        }

        /// <summary>
        /// Compose full name with path
        /// </summary>
        /// <param name="rel"></param>
        /// <returns></returns>
        public static string RelFullName(relInfo rel)
        {
            // Produces "path:name"; a null relation gives an empty string.
            if (rel != null)
            {
                return string.Format("{0}:{1}", rel.path, rel.name);
            }

            return string.Empty;
        }

        public static bool RelationsHaveSameName(relInfo rel1, relInfo rel2)
        {
            // Both names must be non-empty, and they are compared ignoring case under the
            // invariant culture.
            return rel1 != null && rel2 != null && !string.IsNullOrEmpty(rel1.name) && !string.IsNullOrEmpty(rel2.name) && rel1.name.Equals(rel2.name, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Optional factory for GetHttpWebRequest; while it is set, every request comes from it and
        /// the url argument is ignored.
        /// </summary>
        private static Func<HttpWebRequest> _getHandler = null;

        private static HttpWebRequest GetHttpWebRequest(string url)
        {
            if (_getHandler == null)
            {
                return (HttpWebRequest)WebRequest.Create(url);
            }
            return _getHandler();
        }

        /// <summary>
        /// Registers only when no handler is set. A second registration is ignored until UnRegist
        /// clears the first.
        /// </summary>
        public static void RegistGetHttpWebRequest(Func<HttpWebRequest> handler)
        {
            if (_getHandler == null)
                _getHandler = handler;

        }

        public static void UnRegist()
        {
            _getHandler = null;
        }

        /// <summary>
        /// Get HttpWebRequest object for MP
        /// </summary>
        /// <param name="strUrl"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="acceptHeader"></param>
        /// <param name="reGetProxy"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static HttpWebRequest GetHttpWebRequestForMP(string strUrl, string username, string password,
            string acceptHeader, bool reGetProxy = false, String method = "GET")
        {
            // Builds but does not send a JSON request. It carries Basic credentials, the 5-hour
            // timeout, an optional user agent and accept header, and a proxy from
            // SetProxyIfNeededForLds.
            var request = (HttpWebRequest)WebRequest.Create(strUrl);
            request.Method = method;
            request.ContentType = "application/json";
            request.Timeout = ConnectionTimeout;
            if (GlobalSettingsUtils.SendUserAgent)
            {
                request.UserAgent = GetUserAgent();
            }
            if (!string.IsNullOrEmpty(acceptHeader))
            {
                request.Accept = acceptHeader;
            }
            SetProxyIfNeededForLds(request, request.RequestUri, reGetProxy);
            request.Headers.Add("Authorization", GetAuthHeader(username, password));

            // Assigns a process-wide callback that accepts a server certificate only when there
            // are no SSL policy errors. This replaces any callback set elsewhere in the process.
            ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => d == SslPolicyErrors.None;
            return request;
        }

        /// <summary>
        /// Get a value indicating whether the feed and entitlements editing services been enabled or not.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="rtdSaveAuth"></param>
        /// <returns></returns>
        public static void GetIsCreateFeedAuthenticated(string username, string password, bool rtdSaveAuth = false)
        {
            // The flag is cleared before the request, so it ends true only after a successful
            // reply within the wait. The reply is awaited by polling IsCompleted every 250 ms for
            // up to WaitSignalTime (30 minutes), which blocks the calling thread. If the wait runs
            // out, the flag stays false and the request is not aborted.
            var strUrl = RTDHelper.URL_BASE + "users/" + username + "/features";
            RTDHelper.IsCreateFeedAuthenticated = false;
            var request = GetHttpWebRequestForMP(strUrl, username, password, string.Empty);
            var result = request.BeginGetResponse(null, null);
            var watch = new Stopwatch();
            watch.Start();
            while (!result.IsCompleted && watch.ElapsedMilliseconds < WaitSignalTime)
            {
                Thread.Sleep(250);
            }

            if (result.IsCompleted)
            {
                try
                {
                    using (var webResponse = (HttpWebResponse)request.EndGetResponse(result))
                    {
                        var respStream = webResponse.GetResponseStream();
                        if (respStream != null)
                        {
                            var reader = new StreamReader(respStream);
                            var responseString = reader.ReadToEnd();
                            respStream.Close();
                            reader.Close();
                            webResponse.Close();
                            // The flag is set only for status 200 with a JSON array of exactly two
                            // objects whose upper-cased names are FEED_CREATE and then
                            // FEED_ENTITLEMENTS_EDIT, in that order. Any other shape leaves it
                            // false.
                            if (webResponse.StatusCode == HttpStatusCode.OK)
                            {
                                var array = JArray.Parse(responseString);
                                if (array.Count == 2)
                                {
                                    var firstobj = (JObject)array[0];
                                    var secondobj = (JObject)array[1];
                                    if (firstobj["name"].ToString().ToUpper().Equals("FEED_CREATE") && secondobj["name"].ToString().ToUpper().Equals("FEED_ENTITLEMENTS_EDIT"))
                                    {
                                        RTDHelper.IsCreateFeedAuthenticated = true;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (WebException e)
                {
                    // Web errors, such as an authentication refusal, are logged as errors;
                    // anything else, including JSON parse failures, is logged only at Info level.
                    LogError(e);
                }
                catch (Exception e)
                {
                    LogInfo(e.ToString());
                }
            }
        }

        /// <summary>
        /// Get HttpWebRequest object for LDS with "POST" request.
        /// </summary>
        /// <param name="strUrl"></param>
        /// <param name="requestBody"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="acceptHeader"></param>
        /// <param name="contentType"></param>
        /// <param name="reGetProxy"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static HttpWebRequest GetHttpWebRequestPostForLds(string strUrl, string requestBody, string username, string password,
            string acceptHeader, string contentType, bool reGetProxy = false, String method = "POST")
        {
            // Content type is set only when one is given. Otherwise this builds the same request
            // as GetHttpWebRequestForMP, with POST as the default method.
            var request = (HttpWebRequest)WebRequest.Create(strUrl);
            request.Method = method;
            if (!string.IsNullOrEmpty(contentType))
            {
                request.ContentType = contentType;
            }
            request.Timeout = ConnectionTimeout;
            if (GlobalSettingsUtils.SendUserAgent)
            {
                request.UserAgent = GetUserAgent();
            }
            if (!string.IsNullOrEmpty(acceptHeader))
            {
                request.Accept = acceptHeader;
            }
            SetProxyIfNeededForLds(request, request.RequestUri, reGetProxy);
            request.Headers.Add("Authorization", GetAuthHeader(username, password));

            // Writing the body opens the request stream, after which headers can no longer be
            // changed, so all headers and the proxy are set before this step. ContentLength is the
            // UTF-8 byte count, not the character count: "é" counts as 2 bytes.
            if (!string.IsNullOrEmpty(requestBody))
            {
                var bytes = Encoding.UTF8.GetBytes(requestBody);
                request.ContentLength = bytes.Length;
                
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }

            ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => d == SslPolicyErrors.None;
            return request;
        }

        /// <summary>
        /// UseDefaultCredentials always follows the global setting. The proxy is replaced only when
        /// IProxyUtils returns one; otherwise the request keeps its default proxy. reGetProxy is
        /// passed straight to the proxy lookup.
        /// </summary>
        private static void SetProxyIfNeededForLds(HttpWebRequest request, Uri uri, bool reGetProxy)
        {
            var proxyUtils = UnityContainer.Resolve<IProxyUtils>();
            request.UseDefaultCredentials = GlobalSettingsUtils.UseDefaultCr;
            var proxy = proxyUtils.GetProxy(uri.AbsoluteUri, "LDS Request", reGetProxy);
            if (proxy != null)
            {
                request.Proxy = proxy;
            }
        }

        /// <summary>
        /// WebClient variant of the same setup; this one never asks for a fresh proxy lookup.
        /// </summary>
        public static void SetProxyIfNeededForLds(WebClient request, Uri uri)
        {
            var proxyUtils = UnityContainer.Resolve<IProxyUtils>();
            request.UseDefaultCredentials = GlobalSettingsUtils.UseDefaultCr;
            var proxy = proxyUtils.GetProxy(uri.AbsoluteUri, "LDS Client", false);
            if (proxy != null)
            {
                request.Proxy = proxy;
            }
        }

        /// <summary>
        /// Loads the assembly named by DIRECT_DLL from the application base directory, finds the
        /// type by its full name and invokes the public static method staticfunction with
        /// parameters. A null return becomes an empty string, and any other value becomes its
        /// ToString. A missing type or method surfaces as an exception from the reflection calls.
        /// </summary>
        public static string DirectInvoker(String domain, String staticfunction, Object[] parameters)
        {
            var assemb = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DIRECT_DLL));
            var obj = assemb.GetType(domain);
            var retobj = obj.GetMethod(staticfunction).Invoke(null, parameters);
            if (retobj == null)
            {
                return "";
            }
            return retobj.ToString();
        }

        private static string DIRECT_DLL = "ExcelAddIn.dll";
        /// <summary>
        /// Parse Cookie string to KeyValue pairs
        /// </summary>
        /// <param name="cookies"></param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> SplitCookie(string cookies)
        {
            // Splits on ';' and keeps pieces that have '=' after at least one character, trimming
            // key and value: "a=1; b=2; flag" gives (a, 1) and (b, 2). Duplicate keys are all
            // kept, in order. A null input is caught and logged, and gives an empty list.
            var keyValueList = new List<KeyValuePair<string, string>>();
            try
            {
                foreach (var cookie in cookies.Split(';'))
                {
                    var indexEq = cookie.IndexOf('=');
                    if (indexEq > 0)
                    {
                        var key = cookie.Substring(0, indexEq).Trim();
                        var value = cookie.Substring(indexEq + 1).Trim();
                        keyValueList.Add(new KeyValuePair<string, string>(key, value));
                    }
                }
            }
            catch (Exception e)
            {
                LogError(string.Format("SplitCookie: {0}", e.Message));
            }

            return keyValueList;
        }
    }
}
