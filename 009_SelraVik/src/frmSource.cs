/*
 * Shows a list of feed sources in a Telerik grid, loads more from the server as the user scrolls
 * to the bottom, and downloads the selected row's source file. The caller builds the form with a
 * feed name and credentials, then calls SetSource with the first batch. The scroll handler asks
 * SecurityRequest.GetSourceFiles for more rows on a worker thread and merges the result on the UI
 * thread. IsRequestData and haveMoreData decide whether a request may start. GetSourceURL fills
 * _fileName and _parentFileName before DownloadDisplaySourceFile passes them on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SelraVik.Class;
using Telerik.WinControls.UI;


namespace SelraVik
{
    public class frmSource : Form
    {
        /// <summary>
        /// True while a background request is outstanding, so scroll events in the meantime start
        /// no second request.
        /// </summary>
        private bool IsRequestData;
        private string _feedName;
        private string _email;
        private string _password;
        private string _fileName;
        private string _parentFileName;
        private IContainer components;
        private Button button1;
        private Button button2;
        private RadGridView radGridView1;
        /// <summary>
        /// Cleared once a batch returns fewer than 50 items, which ends paging; it starts true.
        /// </summary>
        private bool haveMoreData = true;

        public frmSource(string feedName, string email, string password)
        {
            // InitializeList adds columns to the grid that InitializeComponent creates, so it must
            // run second.
            InitializeComponent();
            InitializeList();
            _feedName = feedName;
            _email = email;
            _password = password;
            (radGridView1.TableElement).VScrollBar.ValueChanged += VScrollBar_ValueChanged;
        }

        private void VScrollBar_ValueChanged(object sender, EventArgs e)
        {
            RadScrollBarElement obj = (sender as RadScrollBarElement);

            // Fires only when the visible window passes the end, e.g. Maximum 1000, LargeChange
            // 200, Value 850 gives 1050 > 1000 and a load starts, while Value 700 gives 900 and
            // nothing happens.
            if (obj.Value + obj.LargeChange > obj.Maximum)
            {
                // Create server requests in the separate thread
                if (IsRequestData || !haveMoreData)
                    return;

                // total is the number of rows already held, e.g. 50 after a first full batch, and
                // it is sent along with the request.
                var list = radGridView1.DataSource as List<FeedSource>;
                var total = list.Count;
                IsRequestData = true;
                Thread thread = new Thread(() =>
                {
                    var feedSources = TORNERO.MarketPlace.SecurityRequest.GetSourceFiles(_feedName, _email, _password, total);
                    var count = feedSources.Count;
                    // A full batch of 50 means more may follow; fewer stops further requests.
                    haveMoreData = count >= 50;
                    // Fill the list with new sources in UI thread
                    radGridView1.BeginInvoke(
                        new Action(() =>
                        {
                            // Grid changes run on the UI thread through BeginInvoke. Setting
                            // DataSource to null and back makes the grid rebind to the grown list.
                            // The hierarchy and child template are then set up again, and the view
                            // scrolls to index total, the first new row.
                            if (count > 0)
                            {
                                list.AddRange(feedSources);
                                radGridView1.DataSource = null;
                                radGridView1.DataSource = list;
                                radGridView1.AutoGenerateHierarchy = true;
                                SetupChildForUnbound();
                                radGridView1.TableElement.ScrollToRow(total);
                            }
                            // Cleared even when nothing came back, so a later scroll may retry
                            // while haveMoreData stays set.
                            IsRequestData = false;
                        }
                        ));
                });
                thread.Start();
            }
        }

        public void SetSource(List<FeedSource> source)
        {
            haveMoreData = source.Count >= 50;
            // Newest storeTime first.
            radGridView1.SortDescriptors.Add("storeTime", ListSortDirection.Descending);
            radGridView1.DataSource = source;
            radGridView1.AutoGenerateHierarchy = true;
            SetupChildForUnbound();
        }

        /// <summary>
        /// Makes the first child template read-only, header-less and fill-width, and hides its uri
        /// column; this form calls it after each bind.
        /// </summary>
        private void SetupChildForUnbound()
        {

            if (radGridView1.MasterTemplate != null && radGridView1.MasterTemplate.Templates != null)
            {
                GridViewTemplate childTemplate = radGridView1.MasterTemplate.Templates[0];
                childTemplate.AllowAddNewRow = false;
                childTemplate.AllowDeleteRow = false;
                childTemplate.AllowEditRow = false;
                childTemplate.ShowColumnHeaders = false;
                if (childTemplate.Columns != null && childTemplate.Columns["uri"] != null)
                {
                    childTemplate.Columns["uri"].IsVisible = false;
                }
                childTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
            }
        }

        /// <summary>
        /// Auto-generation is off, so columns are defined here. uri and feedName are hidden but
        /// stay readable from row cells.
        /// </summary>
        private void InitializeList()
        {
            radGridView1.AutoGenerateColumns = false;

            GridViewTextBoxColumn columnId = new GridViewTextBoxColumn("itemId", "itemId");
            columnId.Width = 400;
            columnId.AutoSizeMode = Telerik.WinControls.UI.BestFitColumnMode.DisplayedCells;
            radGridView1.Columns.Add(columnId);

            GridViewTextBoxColumn columnTime = new GridViewTextBoxColumn("storeTime", "storeTime");
            columnTime.Width = 150;
            radGridView1.Columns.Add(columnTime);
            GridViewTextBoxColumn columnPath = new GridViewTextBoxColumn("uri", "uri");
            columnPath.IsVisible = false;
            radGridView1.Columns.Add(columnPath);
            GridViewTextBoxColumn columnfeedName = new GridViewTextBoxColumn("feedName", "feedName");
            columnfeedName.FieldName = "feedName";
            columnfeedName.IsVisible = false;
            radGridView1.Columns.Add(columnfeedName);
            radGridView1.AllowDeleteRow = false;
            radGridView1.AllowAddNewRow = false;
            radGridView1.AllowEditRow = false;
            radGridView1.AutoScroll = true;
            radGridView1.AllowAutoSizeColumns = true;
        }

        private void frmSource_Load(object sender, EventArgs e)
        {
        }

        void Button1Click(object sender, EventArgs e)
        {
            DownloadDisplaySourceFile();
        }

        /// <summary>
        /// Returns the current row's uri, or empty when there is no current row or the uri is null.
        /// Both names are reset first so an earlier selection's name is not reused. For a child
        /// row, the parent name comes from the parent row's first cell, and both names pass through
        /// SafeFilename.
        /// </summary>
        private String GetSourceURL()
        {

            _parentFileName = string.Empty;
            _fileName = string.Empty;

            GridViewRowInfo gridViewRowInfo = radGridView1.CurrentRow;

            if (gridViewRowInfo != null)
            {
                GridViewRowInfo parentRow = gridViewRowInfo.Parent as GridViewRowInfo;
                if (parentRow != null && parentRow.Cells != null)
                {
                    _parentFileName = TORNERO.MarketPlace.SecurityRequest.SafeFilename((parentRow.Cells[0].Value).ToString());
                }

                if (gridViewRowInfo.Cells != null)
                {
                    if (gridViewRowInfo.Cells["itemId"].Value != null)
                    {
                        _fileName = TORNERO.MarketPlace.SecurityRequest.SafeFilename((gridViewRowInfo.Cells["itemId"].Value).ToString());
                    }
                    object obj = gridViewRowInfo.Cells["uri"].Value;
                    if (obj != null)
                        return obj.ToString();
                }
            }
            return String.Empty;
        }

        private void DownloadDisplaySourceFile()
        {
            string sourceUrl = GetSourceURL();
            // No download when no row or uri is selected.
            if (String.IsNullOrEmpty(sourceUrl))
            {
                return;
            }

            TORNERO.MarketPlace.SecurityRequest.GetSourceFile(sourceUrl, _fileName, _parentFileName, _email, _password);
        }

        private void RadGridView1CellDoubleClick(object sender, GridViewCellEventArgs e)
        {
            DownloadDisplaySourceFile();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Close and then Dispose release the form and its components.
            Close();
            Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout: button1 opens the selected source and button2 closes the form; both share
        /// TabIndex 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.button2 = new Button();
            this.radGridView1 = new RadGridView();
            ((ISupportInitialize)(this.radGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new Point(182, 427);
            this.button1.Name = "button1";
            this.button1.Size = new Size(110, 30);
            this.button1.TabIndex = 1;
            this.button1.Text = "Open Source file";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.Button1Click);
            // 
            // button2
            // 
            this.button2.Location = new Point(314, 427);
            this.button2.Name = "button2";
            this.button2.Size = new Size(90, 30);
            this.button2.TabIndex = 1;
            this.button2.Text = "Close";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // radGridView1
            // 
            this.radGridView1.AutoScroll = true;
            this.radGridView1.Location = new Point(24, 22);
            this.radGridView1.MasterTemplate.AutoGenerateColumns = false;
            this.radGridView1.Name = "radGridView1";
            this.radGridView1.Size = new Size(762, 382);
            this.radGridView1.TabIndex = 2;
            this.radGridView1.Text = "radGridView1";
            this.radGridView1.CellDoubleClick += new GridViewCellEventHandler(this.RadGridView1CellDoubleClick);
            // 
            // frmSource
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(809, 480);
            this.Controls.Add(this.radGridView1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Name = "frmSource";
            this.Text = "frmSource";
            this.Load += new EventHandler(this.frmSource_Load);
            ((ISupportInitialize)(this.radGridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
