/*
 * Holds the upload panel's bound state and turns the user's cell selection into an ExcelData
 * record. Setting SelectedAddress resolves a Range on the active sheet; setting SelectedRange
 * stores a range directly and derives the address. Each replacement disposes the previous COM
 * wrapper. GenerateXml walks the held range cell by cell, normalises missing-value markers and
 * numbers to culture-independent text, and picks a time unit from the first date-formatted cell.
 * It then releases the range and sheet. JobStatus accumulates text for display, and every change
 * is announced through PropertyChanged.
 */
using System;
using System.Xml.Serialization;
using Utilities;
using MelnoRa.Exceptions;
using System.ComponentModel;
using EvdaNex.RTD;
using NetOffice.ExcelApi;
using MIMICShared;

namespace MelnoRa.Data
{
    /// <summary>
    /// Upload panel data, which is the data source of binding.
    /// </summary>
    public class JobUploadData : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// The range currently chosen for upload. This class owns it and disposes it when it is
        /// replaced or used.
        /// </summary>
        private Range _selectedRange;

        private string _selectedAddress;

        /// <summary>
        /// Accumulated status text. It grows through the JobStatus setter and is cleared only in
        /// InitData.
        /// </summary>
        private string _jobStatus = string.Empty;

        /// <summary>
        /// Sheet the selection was resolved against. It is re-read and replaced on each address
        /// change.
        /// </summary>
        private Worksheet _activeSheet;

        #endregion
        /// <summary>
        /// Subscribes to application shutdown so Shutdown can detach UI listeners.
        /// </summary>
        public JobUploadData()
        {
            // Handle the Application.Shutdown event
            EventUtils.OnApplicationShutdown += new EventHandler(Shutdown);
        }
        /// <summary>
        /// Selected Range Address
        /// </summary>
        public string SelectedAddress
        {
            get { return _selectedAddress; }
            set
            {
                // The typed address is stored before resolution, so the field keeps it even when
                // no range comes back.
                _selectedAddress = value;
                GetSelectedRangeFromAddress(value);
                NotifyPropertyChanged("SelectedAddress");
            }
        }

        /// <summary>
        /// Disposes the previous sheet and range wrappers before fetching the active sheet again
        /// and resolving the address on it.
        /// </summary>
        private void GetSelectedRangeFromAddress(string addr)
        {
            if (_activeSheet != null)
            {
                _activeSheet.Dispose();
            }
            _activeSheet = Uploader.Instance.XLApp.GetActiveSheet();
            if (_selectedRange != null)
            {
                _selectedRange.Dispose();
            }
            _selectedRange = Helper.GetRangeFromAddress(addr, _activeSheet);
        }

        /// <summary>
        /// The status of Uploading, individual job and the overall task result status
        /// </summary>
        public string JobStatus
        {
            get { return _jobStatus; }
            set
            {
                if (_jobStatus == null)
                {
                    _jobStatus = string.Empty;
                }

                // Appends rather than replaces. Setting "Uploading. " and then "Done." leaves
                // "Uploading. Done.".
                _jobStatus += value;
                NotifyPropertyChanged("JobStatus");
            }
        }

        public Range SelectedRange
        {
            get
            {
                return _selectedRange;
            }
            set
            {
                // Assigning the range already held is ignored, so a range still in use is not
                // disposed.
                if (_selectedRange != value)
                {
                    if (_selectedRange != null)
                    {
                        _selectedRange.Dispose();
                    }
                    _selectedRange = value;
                    // Writes the field directly. Going through SelectedAddress would resolve a new
                    // range from the active sheet and replace the one just assigned.
                    _selectedAddress = value != null ? value.GetAddress() : string.Empty;
                    NotifyPropertyChanged("SelectedRange");
                }
            }
        }

        public void InitData()
        {
            // Going through the property disposes any held range and blanks the address.
            SelectedRange = null;
            // Cleared via the field because the setter appends. The notification below still lets
            // bound controls empty.
            _jobStatus = string.Empty;
            NotifyPropertyChanged("JobStatus");
        }
        public bool ValidateData()
        {
            // Upload can proceed only once a range object is held, whether it was set directly or
            // resolved from an address.
            return _selectedRange != null;
        }

        /// <summary>
        /// Constructs the xml content by checking all the cells in the selected range
        /// </summary>
        public ExcelData GenerateXml(string username, string format)
        {
            ExcelData data = new ExcelData();

            data.uname = username;
            data.format = format;
            try
            {
                bool isExcelFormatted = false;
                string timeFormat = string.Empty;
                // Walk through the range of cells and add cell value to the XML record.
                Range rows = _selectedRange.GetRows();
                Range cols = _selectedRange.GetColumns();
                Range ranges = _selectedRange.GetCells();
                int numrows = rows.GetCount();
                int numcols = cols.GetCount();
                // The row and column wrappers are needed only for their counts. The cells wrapper
                // stays open for indexing.
                rows.Dispose();
                cols.Dispose();

                // Indexes start at 1, as Excel's do. A 3×2 selection yields rows 1–3, each with
                // columns 1–2.
                for (int i = 1; i <= numrows; i++)
                {
                    // Loop through the rows.
                    ExcelDataRowsRow row = new ExcelDataRowsRow();
                    row.num = i;
                    for (int j = 1; j <= numcols; j++)
                    {
                        // Loop through the columns.
                        ExcelDataRowsRowColsCol col = new ExcelDataRowsRowColsCol();
                        col.num = j;
                        object colVal = null;
                        // Invoke likely null exception
                        try
                        {
                            // Indexing is relative to the selection's top-left cell, so [1,1] is
                            // the first selected cell whatever its sheet address.
                            Range curRange = ranges[i, j];
                            colVal = curRange.GetValue2();
                            // GetText returns the displayed text, so the marker check below goes
                            // by what Excel shows.
                            string colValStr = curRange.GetText();

                            /* If the value of the cell equals "#N/A", replace this value with double.NaN
                            * It means, even though Excel shows it as #N/A, MIMIC needs to import it as empty value.
                            */
                            if ((colValStr.Equals("#N/A", StringComparison.InvariantCultureIgnoreCase) ||
                                colValStr.Equals("#NA", StringComparison.InvariantCultureIgnoreCase) ||
                                colValStr.Equals("NA", StringComparison.InvariantCultureIgnoreCase) ||
                                colValStr.Equals("N/A", StringComparison.InvariantCultureIgnoreCase) ||
                                colValStr.Equals("NaN", StringComparison.InvariantCultureIgnoreCase))
                            )
                            {
                                // Any of these markers, matched case-insensitively, is sent as NaN
                                // whatever the underlying value.
                                colVal = double.NaN;
                            }
                            else if (colVal is double)
                            {
                                // Parse result to handle different culture info
                                double colValFromExcel = (double)(curRange.GetValue2());
                                // Going through decimal avoids exponent notation: 1E-05 becomes
                                // "0.00001". If the cast overflows, the catch below logs it and
                                // the cell keeps its raw double.
                                colVal = ((decimal)colValFromExcel).ToString(AddinConstants.MIMIC_FORMATPROVIDER);
                            }
                            else if (colVal is int)
                            {
                                // Parse result to handle different culture info
                                int colValFromExcel = (int)(curRange.GetValue2());
                                colVal = colValFromExcel.ToString(AddinConstants.MIMIC_FORMATPROVIDER);
                            }

                            // Once a cell with a year-bearing format is found, later cells are not
                            // checked. The first such cell in row-major order decides data_units.
                            if (!isExcelFormatted)
                            {
                                // A call that returns false sets timeFormat to REGULAR, so only
                                // the matching cell's unit survives.
                                isExcelFormatted = TryParseDate((string)curRange.GetNumberFormat(), out timeFormat);
                            }
                            curRange.Dispose();
                        }
                        catch (Exception ex)
                        {
                            // Logs the 1-based position inside the selection and carries on, so
                            // one bad cell does not stop the walk.
                            Helper.LogError(string.Format("Message:{0}, Row number: {1}, Col number: {2}", ex.Message, i, j));
                        }
                        // Null becomes an empty string, so every column still gets a Col element
                        // and all rows keep the same width.
                        col.Value = colVal == null ? string.Empty : colVal.ToString();
                        row.Cols.Add(col);
                    }
                    data.Rows.Add(row);
                }
                // REGULAR is empty, so data_units stays null when no cell had a year format or the
                // matched format had no time part, e.g. "yyyy-mm-dd".
                if (!string.IsNullOrEmpty(timeFormat))
                {
                    data.data_units = timeFormat;
                }
                return data;
            }
            catch (Exception err)
            {
                // Failures outside the per-cell catch are logged, and the partly filled record is
                // returned rather than rethrown.
                Helper.LogError(err);
                return data;
            }
            finally
            {
                // The range and sheet wrappers are released here whether or not the walk
                // succeeded.
                _selectedRange.Dispose();
                _activeSheet.Dispose();
            }
        }

        #region UI Notifications
        /// <summary>
        /// PropertyChanged event type. 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                // Raise the PropertyChanged event.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region Check if the datetime is in right format
        /// <summary>
        /// Returns true only for formats containing "yy". The out value names the finest time unit
        /// found, or REGULAR.
        /// </summary>
        private static bool TryParseDate(string numberformat, out string format)
        {
            bool isExcelFormatted = false;
            format = TimeUnitConstants.REGULAR;
            // For example, "m/d/yy h:mm" contains "yy" and ":mm", so it gives Minutes.
            if (numberformat.Contains(TimeUnitConstants.XL_YEAR))
            {
                isExcelFormatted = true;
                // Milliseconds are tested first, since a format such as "hh:mm:ss.000" also
                // contains ":ss" and ":mm".
                if (numberformat.Contains(TimeUnitConstants.XL_MILLI_SECOND))
                {
                    format = TimeUnitConstants.MILLI_SECOND;
                }
                else if (numberformat.Contains(TimeUnitConstants.XL_SECOND))
                {
                    format = TimeUnitConstants.SECOND;
                }
                else if (numberformat.Contains(TimeUnitConstants.XL_MINUTE))
                {
                    format = TimeUnitConstants.MINUTE;
                }
                else if (numberformat.Contains(TimeUnitConstants.XL_HOUR))
                {
                    format = TimeUnitConstants.HOUR;
                }
            }
            return isExcelFormatted;
        }
        #endregion

        /// <summary>
        /// Releases whatever range and sheet wrappers are still held.
        /// </summary>
        public void Dispose()
        {
            if (SelectedRange != null)
            {
                this.SelectedRange.Dispose();
            }
            if (_activeSheet != null)
            {
                this._activeSheet.Dispose();
            }

        }
        /// <summary>
        /// On application shutdown, drops every PropertyChanged subscriber so bound controls stop
        /// receiving notifications.
        /// </summary>
        void Shutdown(object sender, EventArgs eventArgs)
        {
            // Detach all event handlers
            PropertyChanged = null;
        }

    }

    /// <summary>
    /// The XL_ values are substrings searched for in Excel number-format codes. The others are the
    /// unit names written to data_units, with REGULAR meaning none.
    /// </summary>
    public class TimeUnitConstants
    {
        public static string MILLI_SECOND = "Milliseconds";
        public static string SECOND = "Seconds";
        public static string MINUTE = "Minutes";
        public static string HOUR = "Hours";
        public static string REGULAR = string.Empty;
        public static string XL_MILLI_SECOND = "ss.000";
        public static string XL_SECOND = ":ss";
        public static string XL_MINUTE = ":mm";
        /// <summary>
        /// Tested last, so it only decides when no seconds or minutes pattern matched.
        /// </summary>
        public static string XL_HOUR = "h";
        public static string XL_YEAR = "yy";
    }
}
