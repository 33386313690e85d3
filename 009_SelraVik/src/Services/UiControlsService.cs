using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using MIMICShared;
using SelraVik.Class;
using Telerik.WinControls.UI;

namespace SelraVik.Services
{
    /// <summary>
    /// Methods for creating certain UI elements
    /// </summary>
    public static class UiControlsService
    {
        #region Constants
        public const int MarginInBetween = 10;
        public const int ControlHeight = 20;
        public const int TextBoxWidth = 150;
        #endregion

        #region Delegates
        public delegate void SetControlEnableCallback(bool enable);
        #endregion
        #region Public Methods

        /// <summary>
        /// Creates the time zone list.
        /// </summary>
        /// <param name="dropDownList">The drop down list.</param>
        public static void CreateTimeZoneList(RadDropDownList dropDownList)
        {
            dropDownList.DataSource = Utility4LDS.BuildTimeZones4UI();
            dropDownList.DisplayMember = "TZDesc";
            // TZName is the stored value; TZDesc is only what the user sees.
            dropDownList.ValueMember = "TZName"; // Save to xml
            // The default is a fixed position in the list built by BuildTimeZones4UI. Reordering
            // or shortening that list changes the default or makes this index invalid.
            dropDownList.SelectedIndex = 98; // Set text box default
            
        }

        /// <summary>
        ///     Sets the data source feed name.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="radDropDownDs">The RAD drop down ds.</param>
        /// <param name="radDropDownFeed">The RAD drop down feed.</param>
        /// <param name="dataSourceFeedsDict">The data source feeds dict.</param>
        public static void SetDataSourceFeedName(List<Feed> list, MpCommonService timeSeries,
            RadDropDownList radDropDownDs,
            RadDropDownList radDropDownFeed,
            SortedList<string, List<Feed>> dataSourceFeedsDict)
        {
            string dsName;
            // Returns without changing either selection when the list is empty or no feed name is
            // set.
            if (list == null || list.Count == 0)
                return;
            if (string.IsNullOrEmpty(timeSeries.FeedName))
                return;
            bool isMatch = false;
            foreach (var feed in list)
            {
                // The first feed whose name matches, ignoring case, wins.
                if (feed.Name.Equals(timeSeries.FeedName, StringComparison.CurrentCultureIgnoreCase))
                {
                    isMatch = true;
                    dsName = feed.DataSource;
                    // These indexes assume radDropDownDs lists the dictionary keys in sorted order
                    // and radDropDownFeed lists that source's feeds in list order. IndexOf(feed)
                    // gives -1 if the feed is absent from that list.
                    var idx1 = dataSourceFeedsDict.Keys.IndexOf(dsName);
                    var idx2 = dataSourceFeedsDict[dsName].IndexOf(feed);
                    radDropDownDs.SelectedIndex = idx1;
                    radDropDownFeed.SelectedIndex = idx2;
                    break;
                }
            }
            if (!isMatch)
            {
                // With no matching feed the preview is turned off.
                timeSeries.PopulatePreview = false; // to avoid ArgumentOutOfRange exception
            }
        }

        /// <summary>
        ///     Builds the filter URL string.
        /// </summary>
        /// <param name="radScrollablePanel1">The RAD scrollable panel1.</param>
        /// <returns>The filter UrlEncoded string</returns>
        public static string BuildFilter(RadScrollablePanel radScrollablePanel1)
        {
            var sb = new StringBuilder();
            // Only TextBoxes add to the filter, in Controls order. Example: a box named
            // textbox_Hub holding " West Hub" gives "Hub=West+Hub". Keys are not encoded, and
            // empty boxes still emit "key=".
            foreach (var c in radScrollablePanel1.PanelContainer.Controls) //just to be safe if we ever put other things in this scrollpanel
            {
                var textbox = c as TextBox;
                if (textbox != null)
                {
                    var txtBox = textbox;
                    //build the filter key value pairs
                    var key = txtBox.Name.Replace("textbox_", string.Empty); //strip out the textbox identifier to get the KeyName
                    var txt = txtBox.Text.Trim();
                    if (sb.Length > 0)
                        sb.Append("&");
                    sb.Append(key + "=" + HttpUtility.UrlEncode(txt));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the selected rows as an image.
        /// </summary>
        /// <param name="grid"></param>
        /// <returns>a copy of the selected rows as images</returns>
        public static Bitmap GetBitmap(RadGridView grid)
        {
            // Height is the sum of the selected rows that have a row element. Rows without an
            // element are skipped.
            Size size = Size.Empty;

            foreach (GridViewRowInfo row in grid.SelectedRows)
            {
                GridRowElement element = grid.TableElement.GetRowElement(row);
                if (element != null)
                {
                    size.Height += row.GetActualHeight(element.TableElement);
                }
            }
            // Width comes from the first visual row, so the grid must have at least one.
            size.Width = grid.TableElement.VisualRows[0].ControlBoundingRectangle.Width;
            if (size.Height == 0)
            {
                size.Height = grid.TableElement.VisualRows[0].ControlBoundingRectangle.Height;
            }
            // clever way to offset the updn to leave room for our "grab me handle"
            int offset = size.Width / 2;
            Bitmap selectedRowsBitmap = new Bitmap(size.Width + offset, size.Height);
            using (Graphics g = Graphics.FromImage(selectedRowsBitmap))
            {
                for (int i = 0, offsetY = 0; i < grid.SelectedRows.Count; i++)
                {
                    GridRowElement element = grid.TableElement.GetRowElement(grid.SelectedRows[i]);
                    if (element != null)
                    {
                        using (Bitmap rowBitmap = element.GetAsBitmap(Brushes.White, 0f, new SizeF(1, 1)))
                        {
                            g.DrawImage(rowBitmap, offset, offsetY);
                            offsetY += element.ControlBoundingRectangle.Height;
                        }
                    }
                }
            }
            return selectedRowsBitmap;
        }

        /// <summary>
        /// Updates the data source.
        /// </summary>
        /// <param name="grid">The grid to update</param>
        public static void UpdateDataSource(RadGridView grid)
        {
            object dataSource = grid.DataSource;
            // Setting the source to null first makes the grid rebind to the same object and
            // re-read it.
            grid.DataSource = null;
            grid.DataSource = dataSource;
        }
        

        /// <summary>
        /// Builds one column per feed field plus Description, then one row per cached key-value
        /// set. On a cache miss the table is left untouched. If the column list is missing, the
        /// method returns with the table already emptied.
        /// </summary>
        public static void CreateTableSetDatasource4KeyValueList(string feedName, ref DataTable dt4KeyValues, 
            ref DataView dv4KeyValues, ref MpCommonService ts)
        {
            var keyValues = MemoryCacheHelper.GetFeedKeyValuesFromCache(feedName) as List<FeedKeyValueOneSet>;
            if (keyValues == null)
                return;
            // Set table def
            if (dt4KeyValues == null)
                dt4KeyValues = new DataTable();
            dt4KeyValues.Clear();
            dt4KeyValues.DefaultView.RowFilter = "";
            dt4KeyValues.Columns.Clear();
            dt4KeyValues.CaseSensitive = false; // the key valus pair search ignore Case. // Do not change !
            var keyNames = new List<string>();
            // Generate Dataset to display
            var colList = MemoryCacheHelper.GetFeedColumnList(feedName) as List<FeedFields>;
            if (colList == null) return;
            foreach (var fr in colList)
            {
                var keyName = fr.fieldName;
                dt4KeyValues.Columns.Add(keyName);
                keyNames.Add(keyName);
            }
            dt4KeyValues.Columns.Add("Description");
            foreach (var keyValueOneSet in keyValues)
            {
                var kvInnerObj = keyValueOneSet.KeyValueOneSet;
                var newCols = keyNames.Count;
                // Values go to their field's column position, and the description goes at index
                // field-count. Example: 3 fields and 3 pairs put values in 0 to 2 and the
                // description in 3, the Description column. Keys not among the feed fields are
                // dropped.
                var newRow = new object[newCols + 1]; //Extra col for MIMIC_DESC
                foreach (var fr in kvInnerObj)
                {
                    var idx = keyNames.IndexOf(fr.key);
                    if (idx >= 0)
                        newRow[idx] = fr.value;
                }
                newRow[newCols] = keyValueOneSet.Desc;
                dt4KeyValues.Rows.Add(newRow);
            }
            // The returned view is the table's DefaultView, so filters set on it apply to that
            // view. Its RowFilter was reset above.
            dv4KeyValues = dt4KeyValues.DefaultView;
            // Note: If there is a "RowFilter" set then can not delete rows.
            // This prevents deleteing any rows while displaying KVs subset.
            // For this to handle Multi IN both editable and FILTER must be set too.
            dv4KeyValues.AllowEdit = true;
            // KeyNames follow column order and exclude Description.
            ts.KeyNames = keyNames;
        }
        /// <summary>
        /// Updates the symbol grid.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="dv">The dv.</param>
        public static void UpdateSymbolGrid(RadGridView grid, DataView dv)
        {
            grid.DataSource = null;
            grid.DataSource = dv;
            // An empty view leaves nothing selected. Otherwise the first row becomes selected and
            // current.
            if (dv.Count <= 0) return;
            grid.Rows[0].IsSelected = true;
            grid.Rows[0].IsCurrent = true;
        }
        #endregion
    }
}
