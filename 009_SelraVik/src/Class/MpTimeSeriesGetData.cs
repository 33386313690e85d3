using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MIMICShared;
using SelraVik.Models;
using SelraVik.Services;
using SelraVik.Utils;
using SelraVik.ViewModels;
using TORNERO.MarketPlace;

namespace SelraVik.Class
{
    /// <summary>
    /// Fills the time-series preview panel for one basket row: the symbol's metadata and date
    /// range, the feed's columns, and the latest values of the selected column.
    /// </summary>
    public class MpTimeSeriesGetData : QueryBase
    {
        /// <summary>
        /// Each header cell of the preview table is a field name, this separator, then the caption.
        /// </summary>
        public static readonly string HEADER_SEPERATOR = "}]";
        public static readonly string DEFAULT_HEADER_FIELD = "SampleData";
        public static readonly string DEFAULT_HEADER_VALUE = "Sample Data";
        private static readonly string NO_DATA_ERROR_MESSAGE = "No data to display";
        /// <summary>
        /// The sample asks for this many days back from the symbol's last date and shows at most
        /// MAX_SAMPLE_ROWS of them, newest first.
        /// </summary>
        private static readonly int SAMPLE_DAYS = 30;
        private static readonly int MAX_SAMPLE_ROWS = 10;

        private readonly BasketControlRow row;
        private readonly SymbolColumnDataViewModel vm;
        private readonly string email;
        private readonly string password;

        private Dictionary<string, string> meta = new Dictionary<string, string>();
        private string dateRangeStart = "";
        private string dateRangeEnd = "";
        private string[,] previewData;

        public MpTimeSeriesGetData(BasketControlRow row, SymbolColumnDataViewModel vm)
            : base(false, true, null)
        {
            this.row = row;
            this.vm = vm;
            email = vm.Model.Email;
            password = vm.Model.Password;
        }

        protected override void Query()
        {
            if (row == null || row.BasketRowIsFunction || string.IsNullOrWhiteSpace(row.FeedName))
            {
                previewData = NoData();
                return;
            }

            new MpTimeSeriesGetMultiMetaData(row, email, password).QuerySynchronously();
            meta = MemoryCacheHelper.GetPreviewMetaDataFromCache(row.FeedName, row.BasketRowSymbols);

            var range = new MpTimeSeriesGetDateRange(row.FeedName, row.BasketRowSymbols, email, password);
            range.QuerySynchronously();
            dateRangeStart = range.StartDate;
            dateRangeEnd = range.EndDate;

            if (row.Columns == null || row.Columns.Count <= 0)
            {
                var getColumns = new MpTimeSeriesGetColumns(row.FeedName, email, password);
                getColumns.QuerySynchronously();
                List<FeedFields> cols = getColumns.GetColsMetaCols(row.FeedName);
                if (cols != null && cols.Count > 0)
                {
                    row.Columns = cols;
                    row.SetDefaultSelectedCol();
                }
            }

            previewData = (row.SelectedInserTimesCol() || row.SelectedMetaCol()) ? NoData() : QuerySampleData();
        }

        private string[,] QuerySampleData()
        {
            try
            {
                DateTime end;
                if (string.IsNullOrWhiteSpace(dateRangeEnd) || !DateTime.TryParse(dateRangeEnd, out end))
                {
                    end = DateTime.Today;
                }
                string url = LDSConstants.URL + row.FeedName + LDSConstants.URL_TS
                    + "&" + LDSConstants.FROM_DATE + "=" + end.AddDays(-SAMPLE_DAYS).ToString(LDSConstants.DATE_FORMAT)
                    + "&" + LDSConstants.TO_DATE + "=" + end.ToString(LDSConstants.DATE_FORMAT) + LDSConstants.ATTACH_TIME_TO_END_DATE
                    + LDSConstants.FIELD_COLUMNS + HttpUtility.UrlEncode(ExcelDataServiceBase.EscapeCharsInValue4Api(row.SelectedColumnText ?? ""))
                    + LDSConstants.IncludeDesc;
                string body = MpTimeSeriesGetDateRange.BuildKeysBody(row.BasketRowSymbols);
                var request = new SecurityRequest(email, password);
                string csv = request.GetData(url, body, LDSConstants.CONTENT_TYPE_TEXT_CSV, LDSConstants.CONTENT_TYPE_WWW_FORM_URL_ENCODED);
                return ParseSampleData(csv);
            }
            catch (Exception ex)
            {
                Helper.LogError(string.Format("Failed to get the preview data of feed {0}, e={1}", row.FeedName, ex.Message));
                return NoData();
            }
        }

        /// <summary>
        /// Turns a CSV reply (a header line, then one line per date) into the preview table: row 0
        /// holds "field}]caption" headers, then at most MAX_SAMPLE_ROWS value rows.
        /// </summary>
        private static string[,] ParseSampleData(string csv)
        {
            if (string.IsNullOrWhiteSpace(csv))
            {
                return NoData();
            }
            List<string[]> lines = csv.Split('\n')
                .Select(l => l.TrimEnd('\r'))
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .Select(l => l.Split(',').Select(c => c.Trim().Trim('"')).ToArray())
                .ToList();
            if (lines.Count <= 1)
            {
                return NoData();
            }

            string[] header = lines[0];
            int rowCount = Math.Min(lines.Count - 1, MAX_SAMPLE_ROWS);
            var data = new string[rowCount + 1, header.Length];
            for (int c = 0; c < header.Length; c++)
            {
                data[0, c] = "F" + c + HEADER_SEPERATOR + header[c];
            }
            for (int r = 0; r < rowCount; r++)
            {
                string[] line = lines[r + 1];
                for (int c = 0; c < header.Length; c++)
                {
                    data[r + 1, c] = c < line.Length ? line[c] : "";
                }
            }
            return data;
        }

        private static string[,] NoData()
        {
            return new string[2, 1] { { DEFAULT_HEADER_FIELD + HEADER_SEPERATOR + DEFAULT_HEADER_VALUE }, { NO_DATA_ERROR_MESSAGE } };
        }

        protected override void UpdateResults()
        {
            try
            {
                if (row == null)
                {
                    return;
                }
                vm.UpdatePanel(meta, dateRangeStart, dateRangeEnd, row.BasketRowSymbolFunctionData);
                if (row.Columns != null && row.Columns.Count > 0)
                {
                    vm.UpdateColumns(row.Columns, row.SelectedColumnText);
                }
                vm.SetPreviewData(previewData ?? NoData());
            }
            catch (Exception e)
            {
                Helper.LogError(string.Format("Failed to set PreviewData results, {0}", e.Message));
            }
            finally
            {
                vm.IsLoadingTSData = false;
            }
        }
    }
}
