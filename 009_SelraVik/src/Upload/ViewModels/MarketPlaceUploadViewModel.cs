using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows;
using EvdaNex.RTD;
using ExcelAddIn.Automation;
using MIMICShared;
using NetOffice.ExcelApi;
using SelraVik.Class;
using SelraVik.Services;
using SelraVik.Upload.Class;
using SelraVik.Upload.Models;
using SelraVik.Upload.Views;
using SelraVik.Utils;
using SelraVik.ViewModels;

namespace SelraVik.Upload.ViewModels
{
    /// <summary>A key of the feed chosen for upload, with its data type.</summary>
    public class UploadKeyRow
    {
        public string Key { get; set; }
        public string DataType { get; set; }
    }

    /// <summary>A value column of the feed chosen for upload, with its data type.</summary>
    public class UploadColumnRow
    {
        public string Column { get; set; }
        public string DataType { get; set; }
    }

    /// <summary>
    /// Backs the upload window and the BatchUpload worksheet function: a range of the sheet (a
    /// header row, then data rows) is written as CSV, zipped and posted to the chosen feed; each
    /// upload becomes a row of the shared upload status list, which CheckUploadStatusTask polls.
    /// </summary>
    public class MarketPlaceUploadViewModel : CommonViewModel
    {
        public static readonly string SOURCE_NAME = "UploadDataSources";
        public static readonly string FEED_NAME = "UploadFeeds";
        /// <summary>
        /// No new upload is accepted while this many jobs are still processing.
        /// </summary>
        public static readonly int MAX_CONCURRENT_UPLOADS = 5;
        public static readonly string UPLOAD_SHEET_PREFIX = "Data Upload";
        private static readonly string CSV_ENTRY_NAME = "data.csv";

        private string _serverEnvironment = RTDHelper.DisplayServer;
        private bool _isProd = RTDHelper.IsServerProd;
        private string _selection = "";

        public MarketPlaceUploadModel Model { get; private set; }
        public DataSourceOption DataSourceOpt { get; private set; }
        public FeedOption FeedOpt { get; private set; }
        public ObservableCollection<UploadKeyRow> Keys { get; private set; }
        public ObservableCollection<UploadColumnRow> Columns { get; private set; }

        public MarketPlaceUploadViewModel()
        {
            Model = new MarketPlaceUploadModel();
            Model.SetCredentials();
            Keys = new ObservableCollection<UploadKeyRow>();
            Columns = new ObservableCollection<UploadColumnRow>();
            DataSourceOpt = new DataSourceOption(SOURCE_NAME, 0, this);
            FeedOpt = new FeedOption(FEED_NAME, 0, this);

            if (LDSConstants.FeedListCache[LDSConstants.FEED_LIST_KEY] != null)
            {
                RetrieveFeedListComplete(LDSConstants.DummyFeedName);
            }
            else
            {
                RefreshFeedSourceForUpload();
            }
        }

        #region Bound properties

        public bool IsProd
        {
            get { return _isProd; }
            set { _isProd = value; RaisePropertyChanged("IsProd"); }
        }

        public string ServerEnvironment
        {
            get { return _serverEnvironment; }
            set { _serverEnvironment = value; RaisePropertyChanged("ServerEnvironment"); }
        }

        public IList<ListOptionItem> DataSources
        {
            get { return DataSourceOpt.ListOptions; }
        }

        public ListOptionItem SelectedDataSource
        {
            get { return DataSourceOpt.SelectedOption; }
            set { DataSourceOpt.SelectedOption = value; RaisePropertyChanged("SelectedDataSource"); }
        }

        public IList<ListOptionItem> Feeds
        {
            get { return FeedOpt.ListOptions; }
        }

        public ListOptionItem SelectedFeed
        {
            get { return FeedOpt.SelectedOption; }
            set { FeedOpt.SelectedOption = value; RaisePropertyChanged("SelectedFeed"); }
        }

        /// <summary>
        /// Address of the sheet range to upload, header row included.
        /// </summary>
        public string Selection
        {
            get { return _selection; }
            set { _selection = value ?? ""; RaisePropertyChanged("Selection"); }
        }

        public string SelectedFeedName
        {
            get { return FeedOpt.SelectedOption == null ? "" : FeedOpt.SelectedOption.ShortName; }
        }

        #endregion

        #region Data sources and feeds

        /// <summary>
        /// Drops the cached feed list and downloads it again; the lists are rebuilt when it
        /// arrives.
        /// </summary>
        public void RefreshFeedSourceForUpload()
        {
            LDSConstants.FeedListCache[LDSConstants.FEED_LIST_KEY] = null;
            var service = new UploadGetSourceFeed(LDSConstants.DummyFeedName, this);
            QueryQueue.getInstance().AddSearch(QueryQueue.MP_QUERY_SOURCEFEED_UPLOAD, service);
        }

        /// <summary>
        /// Rebuilds the data source list from the cached feed list and selects the source of the
        /// given feed, if it is a real one.
        /// </summary>
        public void RetrieveFeedListComplete(string feedName)
        {
            try
            {
                List<Feed> feedList = (List<Feed>)LDSConstants.FeedListCache[LDSConstants.FEED_LIST_KEY];
                if (feedList == null)
                {
                    return;
                }
                var sources = ExcelDataServiceBase.PopulateSourcesFeeds(feedList).Keys.ToList();
                DataSourceOpt.ResetDropDownItems(sources);
                Feed feed = Feed.ValidFeedName(feedName) ? feedList.FirstOrDefault(f => f.Name == feedName) : null;
                if (feed != null)
                {
                    DataSourceOpt.ResetSelectedOption(feed.DataSource);
                    FeedOpt.ResetSelectedOption(feed.Name);
                }
                RaisePropertyChanged("DataSources");
                RaisePropertyChanged("SelectedDataSource");
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        public void ProcessSourceChange(string source)
        {
            FeedOpt.SetInitialFeeds();
            FeedOpt.ResetDropDownItems(source);
            RaisePropertyChanged("Feeds");
            RaisePropertyChanged("SelectedFeed");
        }

        /// <summary>
        /// Shows the keys and value columns (with their data types) of the chosen feed.
        /// </summary>
        public void ProcessFeedChange(string feed)
        {
            Keys.Clear();
            Columns.Clear();
            if (!Feed.ValidFeedName(feed))
            {
                return;
            }
            try
            {
                FeedDataService.GetFeedMetaDataParse(feed, Model.Email, Model.Password);
                var keyList = MemoryCacheHelper.GetFeedColumnList(feed) as List<FeedFields>;
                var columnList = MemoryCacheHelper.GetFeedRegularColumnList(feed) as List<FeedFields>;
                foreach (FeedFields key in keyList ?? new List<FeedFields>())
                {
                    Keys.Add(new UploadKeyRow { Key = key.fieldName, DataType = key.fieldDataType });
                }
                foreach (FeedFields column in columnList ?? new List<FeedFields>())
                {
                    Columns.Add(new UploadColumnRow { Column = column.fieldName, DataType = column.fieldDataType });
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
            }
        }

        #endregion

        #region Window actions

        public void StartCheckUploadStatusTask()
        {
            CheckUploadStatusTask.GetInstance(Model.Email, Model.Password).StartTask();
        }

        public void StopCheckUploadStatusTask()
        {
            CheckUploadStatusTask.GetInstance(Model.Email, Model.Password).StopTask();
        }

        /// <summary>
        /// Opens the add-feed web page, then reloads the feeds so a new feed shows up.
        /// </summary>
        public void ProcessAddFeed(Window owner)
        {
            var addFeed = new UploadAddFeedModal { Owner = owner };
            addFeed.ShowDialog();
            RefreshFeedSourceForUpload();
        }

        /// <summary>
        /// Lets the user pick the range to upload in Excel.
        /// </summary>
        public void ProcessSelectRange(Window window)
        {
            try
            {
                ForRefEditHelper.hideWindow(window.Owner, window);
                // The window keeps Excel locked while it is open; the selection needs it unlocked.
                Helper.ExcelApp.Interactive = true;
                string address = ForRefEditHelper.PromptForRangeAddress("Select Range", "Select the range to upload, including the header row", Selection);
                if (!string.IsNullOrEmpty(address))
                {
                    Selection = address;
                }
            }
            catch (Exception ex)
            {
                Helper.LogError(ex);
                MessageBox.Show("An error occurred when selecting the range.", "Range Error");
            }
            finally
            {
                Helper.ExcelApp.Interactive = false;
                ForRefEditHelper.restoreWindow(window.Owner, window);
                window.Activate();
            }
        }

        /// <summary>
        /// Adds a sheet laid out for the chosen feed: a Date column, the keys and the value
        /// columns, with sample rows and how-to notes.
        /// </summary>
        public void ProcessExport(Window owner)
        {
            string feed = SelectedFeedName;
            if (!Feed.ValidFeedName(feed))
            {
                MessageBox.Show(LDSConstants.MSG_UPLOAD_TASK_NO_FEED_SELECTED_ERROR, LDSConstants.MSG_CAPTION_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var values = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(LDSConstants.DATATYPE_DATE, LDSConstants.DATATYPE_DATE) };
            values.AddRange(Keys.Select(k => new KeyValuePair<string, string>(k.Key, k.DataType ?? "")));
            values.AddRange(Columns.Select(c => new KeyValuePair<string, string>(c.Column, c.DataType ?? "")));

            string sheetName = (UPLOAD_SHEET_PREFIX + " " + feed);
            if (sheetName.Length > 31)
            {
                sheetName = sheetName.Substring(0, 31);
            }
            var automation = AutomationController.GetInstance();
            string newSheet = automation.CreateSheetAndFillContents(sheetName, values);
            if (!string.IsNullOrEmpty(newSheet))
            {
                automation.FillInUploadData(newSheet, values);
            }
        }

        /// <summary>
        /// Uploads the selected range to the chosen feed.
        /// </summary>
        public void ProcessSubmit()
        {
            string feed = SelectedFeedName;
            string error = CheckCanUpload(feed);
            if (string.IsNullOrEmpty(error))
            {
                object[,] values = null;
                try
                {
                    Range range = Helper.ExcelApp.Range(Selection);
                    var cache = new UploadRangeDataCache();
                    cache.GetRangeData(range);
                    values = ReadRange(cache, range.Rows.Count, range.Columns.Count);
                }
                catch (Exception ex)
                {
                    Helper.LogError(ex);
                }
                if (values == null || values.GetLength(0) < 2)
                {
                    error = LDSConstants.MSG_UPLOAD_SELECT_RANGE_ERROR;
                }
                else
                {
                    Upload(SelectedDataSource == null ? "" : SelectedDataSource.ShortName, feed, values, false, false, Model.Email, Model.Password);
                    return;
                }
            }
            MessageBox.Show(error, LDSConstants.MSG_CAPTION_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion

        #region Upload

        /// <summary>
        /// The reason a new upload to the feed cannot start now, or an empty string.
        /// </summary>
        public static string CheckCanUpload(string feed)
        {
            if (!Feed.ValidFeedName(feed))
            {
                return LDSConstants.MSG_UPLOAD_TASK_NO_FEED_SELECTED_ERROR;
            }
            if (UploadStatusViewModel.GetInstance().GetProcessingResultCount() >= MAX_CONCURRENT_UPLOADS)
            {
                return string.Format(LDSConstants.MSG_UPLOAD_TASK_EXCEED_LIMIT_ERROR, MAX_CONCURRENT_UPLOADS);
            }
            return "";
        }

        /// <summary>
        /// The range's values with the cells whose number format is a date turned into dates.
        /// </summary>
        private static object[,] ReadRange(UploadRangeDataCache cache, int rowCount, int colCount)
        {
            var values = new object[rowCount, colCount];
            for (int r = 1; r <= rowCount; r++)
            {
                for (int c = 1; c <= colCount; c++)
                {
                    object value = cache.GetValue(r, c);
                    if (value is double && IsDateFormat(cache.GetNumberFormat(r, c)))
                    {
                        value = DateTime.FromOADate((double)value);
                    }
                    values[r - 1, c - 1] = value;
                }
            }
            return values;
        }

        private static bool IsDateFormat(string numberFormat)
        {
            if (string.IsNullOrWhiteSpace(numberFormat) || numberFormat == "General")
            {
                return false;
            }
            string format = numberFormat.ToLowerInvariant();
            return format.Contains("y") || format.Contains("d") || format.Contains("h:");
        }

        /// <summary>
        /// Worksheet functions get dates as serial numbers; in the date columns of the upload
        /// template (Date, DeliveryStart, DeliveryEnd) they are turned back into dates.
        /// </summary>
        public static object[,] DatesByHeader(object[,] values)
        {
            if (values == null || values.GetLength(0) < 2)
            {
                return values;
            }
            int firstRow = values.GetLowerBound(0), firstCol = values.GetLowerBound(1);
            for (int c = firstCol; c <= values.GetUpperBound(1); c++)
            {
                string header = (Convert.ToString(values[firstRow, c]) ?? "").Trim().TrimEnd('*');
                if (!header.Equals(LDSConstants.DATATYPE_DATE, StringComparison.OrdinalIgnoreCase)
                    && !header.Equals(LDSConstants.DELIVER_START_NAME, StringComparison.OrdinalIgnoreCase)
                    && !header.Equals(LDSConstants.DELIVER_END_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                for (int r = firstRow + 1; r <= values.GetUpperBound(0); r++)
                {
                    if (values[r, c] is double)
                    {
                        values[r, c] = DateTime.FromOADate((double)values[r, c]);
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// The address of an upload: POST feeds/{feed}/upload with the data source and the golden
        /// copy and partial upload switches.
        /// </summary>
        public static string GetUploadUri(string dataSource, string feed, bool goldenCopy, bool partialUpload)
        {
            return LDSConstants.URL + HttpUtility.UrlPathEncode(feed) + "/upload?dataSource=" + HttpUtility.UrlEncode(dataSource ?? "")
                + "&goldenCopy=" + goldenCopy.ToString().ToLowerInvariant()
                + "&partialUpload=" + partialUpload.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// CSV text of the table: one line per row, dates as ISO dates (with the time when there
        /// is one), numbers in invariant culture, text quoted when it holds a comma or a quote.
        /// </summary>
        public static string BuildCsv(object[,] values)
        {
            var sb = new StringBuilder();
            for (int r = values.GetLowerBound(0); r <= values.GetUpperBound(0); r++)
            {
                var cells = new List<string>();
                for (int c = values.GetLowerBound(1); c <= values.GetUpperBound(1); c++)
                {
                    cells.Add(FormatCsvCell(values[r, c]));
                }
                sb.Append(string.Join(",", cells)).Append("\n");
            }
            return sb.ToString();
        }

        private static string FormatCsvCell(object value)
        {
            string text;
            if (value == null || value is ExcelDna.Integration.ExcelEmpty || value is ExcelDna.Integration.ExcelMissing)
            {
                text = "";
            }
            else if (value is DateTime)
            {
                var date = (DateTime)value;
                text = date.TimeOfDay == TimeSpan.Zero
                    ? date.ToString(LDSConstants.DATE_FORMAT, CultureInfo.InvariantCulture)
                    : date.ToString(LDSConstants.DATE_TIME_FORMAT_24HR, CultureInfo.InvariantCulture);
            }
            else if (value is double)
            {
                text = ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            else if (value is bool)
            {
                text = ((bool)value) ? "true" : "false";
            }
            else
            {
                text = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (text.Contains(",") || text.Contains("\"") || text.Contains("\n"))
            {
                text = "\"" + text.Replace("\"", "\"\"") + "\"";
            }
            return text;
        }

        /// <summary>
        /// Writes the CSV into a new zip file in the temp folder and returns its path.
        /// </summary>
        public static string WriteZip(string feed, string csv)
        {
            string safeFeed = TORNERO.MarketPlace.SecurityRequest.SafeFilename(feed);
            string zipFile = Path.Combine(Path.GetTempPath(),
                string.Format("Upload_{0}_{1}.zip", safeFeed, DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)));
            using (var stream = new FileStream(zipFile, FileMode.Create))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                var entry = archive.CreateEntry(CSV_ENTRY_NAME);
                using (var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false)))
                {
                    writer.Write(csv);
                }
            }
            return zipFile;
        }

        /// <summary>
        /// Queues the upload of a table (header row first) to a feed, or posts it at once when
        /// postNow is set; the job joins the upload status list. Returns the text for the caller
        /// to show.
        /// </summary>
        public static string Upload(string dataSource, string feed, object[,] values, bool goldenCopy, bool partialUpload, string email, string password, bool postNow = false)
        {
            string error = "";
            string zipFile = "";
            if (values == null || values.GetLength(0) < 2)
            {
                error = LDSConstants.MSG_UPLOAD_SELECT_RANGE_ERROR;
            }
            else
            {
                try
                {
                    zipFile = WriteZip(feed, BuildCsv(values));
                }
                catch (Exception ex)
                {
                    Helper.LogError(ex);
                    error = ex.Message;
                }
            }

            var upload = new UploadFeedData(feed, GetUploadUri(dataSource, feed, goldenCopy, partialUpload), zipFile,
                Path.GetFileName(zipFile), email, password, error);
            if (postNow)
            {
                upload.QuerySynchronously();
            }
            else
            {
                QueryQueue.getInstance().AddSearch(QueryQueue.MP_UPLOAD, upload);
            }
            return string.IsNullOrEmpty(error) ? string.Format("Upload to {0} submitted", feed) : error;
        }

        /// <summary>
        /// Worksheet function entry: uploads the given cells (header row first) to the feed of the
        /// data source, and shows the upload status window when asked.
        /// </summary>
        public static string BatchUpload(string provider, string feed, object[,] cellsRange, bool goldenCopy, bool partialUpload, bool showUploadStatus)
        {
            // A worksheet function shows no dialog: without a login the cell tells so.
            string email = string.Empty, password = string.Empty;
            bool loggedIn = false;
            TORNERO.MarketPlace.Credentials.SetCredentials(ref email, ref password, ref loggedIn, false);
            if (!loggedIn)
            {
                return LDSConstants.MSG_LOGIN_ERROR;
            }

            string error = CheckCanUpload(feed);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            // Cells calculated together each post their upload (the queue would run only the last
            // one), and the jobs are followed even with no status window open.
            string result = Upload(provider, feed, DatesByHeader(cellsRange), goldenCopy, partialUpload, email, password, true);
            CheckUploadStatusTask.GetInstance(email, password).StartTask();
            if (showUploadStatus)
            {
                var statusWindow = new BatchUploadStatus(email, password);
                statusWindow.Show();
            }
            return result;
        }

        #endregion
    }
}
