namespace SelraVik
{
    partial class LDSElementUI
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LDSElementUI));
            this.radListViewKeyValues = new Telerik.WinControls.UI.RadListView();
            this.radScrollablePanel1 = new Telerik.WinControls.UI.RadScrollablePanel();
            this.radDropDownListFeeds = new Telerik.WinControls.UI.RadDropDownList();
            this.radDropDownListDataSource = new Telerik.WinControls.UI.RadDropDownList();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.radWorkingBar = new Telerik.WinControls.UI.RadWaitingBar();
            this.radDateTimeFromDate = new Telerik.WinControls.UI.RadDateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnSubmit = new System.Windows.Forms.Button();
            this.radGroupBox1 = new Telerik.WinControls.UI.RadGroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.radDropDownListTimeZone = new Telerik.WinControls.UI.RadDropDownList();
            this.btnAddColumn = new System.Windows.Forms.Button();
            this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel2 = new Telerik.WinControls.UI.RadLabel();
            this.radLabelKeyValues = new Telerik.WinControls.UI.RadLabel();
            this.radLabelCol = new Telerik.WinControls.UI.RadLabel();
            this.cbPageSize = new System.Windows.Forms.ComboBox();
            this.LabelPageTotPage = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.tbGotoPage = new System.Windows.Forms.TextBox();
            this.pbRefreshAll = new System.Windows.Forms.PictureBox();
            this.pbRefreshOne = new System.Windows.Forms.PictureBox();
            this.pBLAST = new System.Windows.Forms.PictureBox();
            this.pBPrevious = new System.Windows.Forms.PictureBox();
            this.pBNext = new System.Windows.Forms.PictureBox();
            this.pBFirst = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.radListViewKeyValues)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radScrollablePanel1)).BeginInit();
            this.radScrollablePanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListFeeds)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListDataSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radWorkingBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDateTimeFromDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBox1)).BeginInit();
            this.radGroupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListTimeZone)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabelKeyValues)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabelCol)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbRefreshAll)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbRefreshOne)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBLAST)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBPrevious)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBNext)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBFirst)).BeginInit();
            this.SuspendLayout();
            // 
            // radListViewKeyValues
            // 
            this.radListViewKeyValues.GroupItemSize = new System.Drawing.Size(200, 20);
            this.radListViewKeyValues.ItemSize = new System.Drawing.Size(200, 20);
            this.radListViewKeyValues.ItemSpacing = -1;
            this.radListViewKeyValues.Location = new System.Drawing.Point(391, 73);
            this.radListViewKeyValues.Name = "radListViewKeyValues";
            this.radListViewKeyValues.ShowCheckBoxes = true;
            this.radListViewKeyValues.Size = new System.Drawing.Size(665, 274);
            this.radListViewKeyValues.TabIndex = 55;
            this.radListViewKeyValues.Text = "radListView1";
            this.radListViewKeyValues.ThemeName = "ControlDefault";
            this.radListViewKeyValues.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;
            this.radListViewKeyValues.SelectedItemChanged += new System.EventHandler(this.radListViewKeyValues_SelectedItemChanged);
            this.radListViewKeyValues.ItemCheckedChanged += new Telerik.WinControls.UI.ListViewItemEventHandler(this.RadListViewKeyValuesItemCheckedChanged);
            // 
            // radScrollablePanel1
            // 
            this.radScrollablePanel1.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.radScrollablePanel1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.radScrollablePanel1.Location = new System.Drawing.Point(14, 165);
            this.radScrollablePanel1.Name = "radScrollablePanel1";
            this.radScrollablePanel1.Padding = new System.Windows.Forms.Padding(1);
            // 
            // radScrollablePanel1.PanelContainer
            // 
            this.radScrollablePanel1.PanelContainer.AutoScroll = true;
            this.radScrollablePanel1.PanelContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radScrollablePanel1.PanelContainer.Location = new System.Drawing.Point(1, 1);
            this.radScrollablePanel1.PanelContainer.Name = "PanelContainer";
            this.radScrollablePanel1.PanelContainer.Size = new System.Drawing.Size(338, 250);
            this.radScrollablePanel1.PanelContainer.TabIndex = 0;
            // 
            // 
            // 
            this.radScrollablePanel1.RootElement.Padding = new System.Windows.Forms.Padding(1);
            this.radScrollablePanel1.Size = new System.Drawing.Size(340, 252);
            this.radScrollablePanel1.TabIndex = 53;
            this.radScrollablePanel1.Text = "radScrollablePanel1";
            // 
            // radDropDownListFeeds
            // 
            this.radDropDownListFeeds.DropDownAnimationEnabled = true;
            this.radDropDownListFeeds.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            this.radDropDownListFeeds.Location = new System.Drawing.Point(12, 93);
            this.radDropDownListFeeds.Name = "radDropDownListFeeds";
            this.radDropDownListFeeds.ShowImageInEditorArea = true;
            this.radDropDownListFeeds.Size = new System.Drawing.Size(159, 20);
            this.radDropDownListFeeds.TabIndex = 51;
            this.radDropDownListFeeds.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.RadDropDownListFeedsSelectedIndexChanged);
            // 
            // radDropDownListDataSource
            // 
            this.radDropDownListDataSource.DropDownAnimationEnabled = true;
            this.radDropDownListDataSource.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            this.radDropDownListDataSource.Location = new System.Drawing.Point(12, 34);
            this.radDropDownListDataSource.Name = "radDropDownListDataSource";
            this.radDropDownListDataSource.ShowImageInEditorArea = true;
            this.radDropDownListDataSource.Size = new System.Drawing.Size(159, 20);
            this.radDropDownListDataSource.TabIndex = 50;
            this.radDropDownListDataSource.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.RadDropDownListDataSourceSelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(14, 19);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(67, 13);
            this.label4.TabIndex = 62;
            this.label4.Text = "Data Source";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(630, 49);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(60, 13);
            this.label6.TabIndex = 61;
            this.label6.Text = "Key Values";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(11, 144);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(67, 13);
            this.label5.TabIndex = 60;
            this.label5.Text = "Symbol Keys";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 78);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 13);
            this.label3.TabIndex = 59;
            this.label3.Text = "Feeds";
            // 
            // radWorkingBar
            // 
            this.radWorkingBar.Location = new System.Drawing.Point(504, 12);
            this.radWorkingBar.Name = "radWorkingBar";
            this.radWorkingBar.Size = new System.Drawing.Size(150, 20);
            this.radWorkingBar.TabIndex = 58;
            this.radWorkingBar.Text = "Working...";
            this.radWorkingBar.WaitingIndicatorSize = new System.Drawing.Size(50, 30);
            // 
            // radDateTimeFromDate
            // 
            this.radDateTimeFromDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.radDateTimeFromDate.Location = new System.Drawing.Point(136, 21);
            this.radDateTimeFromDate.MaxDate = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
            this.radDateTimeFromDate.MinDate = new System.DateTime(((long)(0)));
            this.radDateTimeFromDate.Name = "radDateTimeFromDate";
            this.radDateTimeFromDate.NullableValue = new System.DateTime(2012, 12, 21, 0, 0, 0, 0);
            this.radDateTimeFromDate.NullDate = new System.DateTime(((long)(0)));
            this.radDateTimeFromDate.Size = new System.Drawing.Size(186, 20);
            this.radDateTimeFromDate.TabIndex = 66;
            this.radDateTimeFromDate.TabStop = false;
            this.radDateTimeFromDate.Text = "12/21/2012 12:00 AM";
            this.radDateTimeFromDate.Value = new System.DateTime(2012, 12, 21, 0, 0, 0, 0);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(21, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(31, 13);
            this.label1.TabIndex = 67;
            this.label1.Text = "Date";
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(875, 518);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 27);
            this.btnClose.TabIndex = 71;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.BtnCloseClick);
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(981, 518);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(75, 27);
            this.btnSubmit.TabIndex = 70;
            this.btnSubmit.Text = "Submit";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new System.EventHandler(this.BtnSubmitClick);
            // 
            // radGroupBox1
            // 
            this.radGroupBox1.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.radGroupBox1.Controls.Add(this.label8);
            this.radGroupBox1.Controls.Add(this.radDropDownListTimeZone);
            this.radGroupBox1.Controls.Add(this.radDateTimeFromDate);
            this.radGroupBox1.Controls.Add(this.label1);
            this.radGroupBox1.FooterImageIndex = -1;
            this.radGroupBox1.FooterImageKey = "";
            this.radGroupBox1.HeaderImageIndex = -1;
            this.radGroupBox1.HeaderImageKey = "";
            this.radGroupBox1.HeaderMargin = new System.Windows.Forms.Padding(0);
            this.radGroupBox1.HeaderText = "";
            this.radGroupBox1.Location = new System.Drawing.Point(14, 437);
            this.radGroupBox1.Name = "radGroupBox1";
            this.radGroupBox1.Padding = new System.Windows.Forms.Padding(2, 18, 2, 2);
            // 
            // 
            // 
            this.radGroupBox1.RootElement.Padding = new System.Windows.Forms.Padding(2, 18, 2, 2);
            this.radGroupBox1.Size = new System.Drawing.Size(340, 97);
            this.radGroupBox1.TabIndex = 74;
            this.radGroupBox1.Click += new System.EventHandler(this.radGroupBox1_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(21, 65);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(59, 13);
            this.label8.TabIndex = 10;
            this.label8.Text = "Time Zone";
            // 
            // radDropDownListTimeZone
            // 
            this.radDropDownListTimeZone.DropDownAnimationEnabled = true;
            this.radDropDownListTimeZone.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            this.radDropDownListTimeZone.Location = new System.Drawing.Point(136, 59);
            this.radDropDownListTimeZone.Name = "radDropDownListTimeZone";
            this.radDropDownListTimeZone.ShowImageInEditorArea = true;
            this.radDropDownListTimeZone.Size = new System.Drawing.Size(186, 20);
            this.radDropDownListTimeZone.TabIndex = 9;
            // 
            // btnAddColumn
            // 
            this.btnAddColumn.Location = new System.Drawing.Point(941, 361);
            this.btnAddColumn.Name = "btnAddColumn";
            this.btnAddColumn.Size = new System.Drawing.Size(115, 29);
            this.btnAddColumn.TabIndex = 75;
            this.btnAddColumn.Text = "Select a column";
            this.btnAddColumn.UseVisualStyleBackColor = true;
            this.btnAddColumn.Click += new System.EventHandler(this.BtnAddColumnClick);
            // 
            // radLabel1
            // 
            this.radLabel1.Location = new System.Drawing.Point(391, 444);
            this.radLabel1.Name = "radLabel1";
            this.radLabel1.Size = new System.Drawing.Size(111, 16);
            this.radLabel1.TabIndex = 76;
            this.radLabel1.Text = "Selected Key Values";
            this.radLabel1.Click += new System.EventHandler(this.radLabel1_Click);
            // 
            // radLabel2
            // 
            this.radLabel2.Location = new System.Drawing.Point(391, 482);
            this.radLabel2.Name = "radLabel2";
            this.radLabel2.Size = new System.Drawing.Size(92, 16);
            this.radLabel2.TabIndex = 76;
            this.radLabel2.Text = "Selected Column";
            // 
            // radLabelKeyValues
            // 
            this.radLabelKeyValues.Location = new System.Drawing.Point(525, 444);
            this.radLabelKeyValues.Name = "radLabelKeyValues";
            this.radLabelKeyValues.Size = new System.Drawing.Size(63, 16);
            this.radLabelKeyValues.TabIndex = 76;
            this.radLabelKeyValues.Text = "Key Values";
            // 
            // radLabelCol
            // 
            this.radLabelCol.Location = new System.Drawing.Point(525, 482);
            this.radLabelCol.Name = "radLabelCol";
            this.radLabelCol.Size = new System.Drawing.Size(45, 16);
            this.radLabelCol.TabIndex = 76;
            this.radLabelCol.Text = "Column";
            // 
            // cbPageSize
            // 
            this.cbPageSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPageSize.FormattingEnabled = true;
            this.cbPageSize.Items.AddRange(new object[] {
            "25",
            "50",
            "100",
            "All"});
            this.cbPageSize.Location = new System.Drawing.Point(445, 365);
            this.cbPageSize.Name = "cbPageSize";
            this.cbPageSize.Size = new System.Drawing.Size(74, 21);
            this.cbPageSize.TabIndex = 85;
            this.cbPageSize.SelectedIndexChanged += new System.EventHandler(this.cbPageSize_SelectedIndexChanged);
            // 
            // LabelPageTotPage
            // 
            this.LabelPageTotPage.AutoSize = true;
            this.LabelPageTotPage.Location = new System.Drawing.Point(560, 369);
            this.LabelPageTotPage.Name = "LabelPageTotPage";
            this.LabelPageTotPage.Size = new System.Drawing.Size(30, 13);
            this.LabelPageTotPage.TabIndex = 84;
            this.LabelPageTotPage.Text = "1 / 1";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(627, 369);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 82;
            this.label2.Text = "Go to Page";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(395, 369);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(34, 13);
            this.label7.TabIndex = 83;
            this.label7.Text = "Show";
            // 
            // tbGotoPage
            // 
            this.tbGotoPage.Location = new System.Drawing.Point(693, 366);
            this.tbGotoPage.Name = "tbGotoPage";
            this.tbGotoPage.Size = new System.Drawing.Size(53, 20);
            this.tbGotoPage.TabIndex = 81;
            // 
            // pbRefreshAll
            // 
            this.pbRefreshAll.Image = ((System.Drawing.Image)(resources.GetObject("pbRefreshAll.Image")));
            this.pbRefreshAll.InitialImage = null;
            this.pbRefreshAll.Location = new System.Drawing.Point(935, 25);
            this.pbRefreshAll.Name = "pbRefreshAll";
            this.pbRefreshAll.Size = new System.Drawing.Size(28, 29);
            this.pbRefreshAll.TabIndex = 86;
            this.pbRefreshAll.TabStop = false;
            this.pbRefreshAll.Click += new System.EventHandler(this.pbRefreshAll_Click_1);
            // 
            // pbRefreshOne
            // 
            this.pbRefreshOne.Image = ((System.Drawing.Image)(resources.GetObject("pbRefreshOne.Image")));
            this.pbRefreshOne.Location = new System.Drawing.Point(981, 25);
            this.pbRefreshOne.Name = "pbRefreshOne";
            this.pbRefreshOne.Size = new System.Drawing.Size(28, 29);
            this.pbRefreshOne.TabIndex = 87;
            this.pbRefreshOne.TabStop = false;
            this.pbRefreshOne.Click += new System.EventHandler(this.pbRefreshOne_Click);
            // 
            // pBLAST
            // 
            this.pBLAST.Image = global::SelraVik.Properties.Resources.navigate_end;
            this.pBLAST.Location = new System.Drawing.Point(898, 366);
            this.pBLAST.Name = "pBLAST";
            this.pBLAST.Size = new System.Drawing.Size(24, 24);
            this.pBLAST.TabIndex = 80;
            this.pBLAST.TabStop = false;
            this.pBLAST.Click += new System.EventHandler(this.pBLAST_Click);
            // 
            // pBPrevious
            // 
            this.pBPrevious.Image = global::SelraVik.Properties.Resources.navigate_left;
            this.pBPrevious.Location = new System.Drawing.Point(817, 366);
            this.pBPrevious.Name = "pBPrevious";
            this.pBPrevious.Size = new System.Drawing.Size(24, 24);
            this.pBPrevious.TabIndex = 79;
            this.pBPrevious.TabStop = false;
            this.pBPrevious.Click += new System.EventHandler(this.pBPrevious_Click);
            // 
            // pBNext
            // 
            this.pBNext.Image = global::SelraVik.Properties.Resources.navigate_right;
            this.pBNext.Location = new System.Drawing.Point(856, 366);
            this.pBNext.Name = "pBNext";
            this.pBNext.Size = new System.Drawing.Size(24, 24);
            this.pBNext.TabIndex = 78;
            this.pBNext.TabStop = false;
            this.pBNext.Click += new System.EventHandler(this.pBNext_Click);
            // 
            // pBFirst
            // 
            this.pBFirst.Image = global::SelraVik.Properties.Resources.navigate_beginning;
            this.pBFirst.Location = new System.Drawing.Point(775, 366);
            this.pBFirst.Name = "pBFirst";
            this.pBFirst.Size = new System.Drawing.Size(24, 24);
            this.pBFirst.TabIndex = 77;
            this.pBFirst.TabStop = false;
            this.pBFirst.Click += new System.EventHandler(this.pBFirst_Click);
            // 
            // LDSElementUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1077, 560);
            this.Controls.Add(this.pbRefreshAll);
            this.Controls.Add(this.pbRefreshOne);
            this.Controls.Add(this.cbPageSize);
            this.Controls.Add(this.LabelPageTotPage);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.tbGotoPage);
            this.Controls.Add(this.pBLAST);
            this.Controls.Add(this.pBPrevious);
            this.Controls.Add(this.pBNext);
            this.Controls.Add(this.pBFirst);
            this.Controls.Add(this.radLabelCol);
            this.Controls.Add(this.radLabel2);
            this.Controls.Add(this.radLabelKeyValues);
            this.Controls.Add(this.radLabel1);
            this.Controls.Add(this.btnAddColumn);
            this.Controls.Add(this.radGroupBox1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.radListViewKeyValues);
            this.Controls.Add(this.radScrollablePanel1);
            this.Controls.Add(this.radDropDownListFeeds);
            this.Controls.Add(this.radDropDownListDataSource);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.radWorkingBar);
            this.Name = "LDSElementUI";
            this.Text = "MarketPlace Element";
            this.Load += new System.EventHandler(this.LDSElementUI_Load);
            ((System.ComponentModel.ISupportInitialize)(this.radListViewKeyValues)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radScrollablePanel1)).EndInit();
            this.radScrollablePanel1.ResumeLayout(false);
            this.radScrollablePanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListFeeds)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListDataSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radWorkingBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDateTimeFromDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBox1)).EndInit();
            this.radGroupBox1.ResumeLayout(false);
            this.radGroupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListTimeZone)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabelKeyValues)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabelCol)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbRefreshAll)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbRefreshOne)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBLAST)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBPrevious)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBNext)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBFirst)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Telerik.WinControls.UI.RadListView radListViewKeyValues;
        private Telerik.WinControls.UI.RadScrollablePanel radScrollablePanel1;
        private Telerik.WinControls.UI.RadDropDownList radDropDownListFeeds;
        private Telerik.WinControls.UI.RadDropDownList radDropDownListDataSource;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private Telerik.WinControls.UI.RadWaitingBar radWorkingBar;
        private Telerik.WinControls.UI.RadDateTimePicker radDateTimeFromDate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnSubmit;
        private Telerik.WinControls.UI.RadGroupBox radGroupBox1;
        private System.Windows.Forms.Label label8;
        private Telerik.WinControls.UI.RadDropDownList radDropDownListTimeZone;
        private System.Windows.Forms.Button btnAddColumn;
        private Telerik.WinControls.UI.RadLabel radLabel1;
        private Telerik.WinControls.UI.RadLabel radLabel2;
        private Telerik.WinControls.UI.RadLabel radLabelKeyValues;
        private Telerik.WinControls.UI.RadLabel radLabelCol;
        private System.Windows.Forms.ComboBox cbPageSize;
        private System.Windows.Forms.Label LabelPageTotPage;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbGotoPage;
        private System.Windows.Forms.PictureBox pBLAST;
        private System.Windows.Forms.PictureBox pBPrevious;
        private System.Windows.Forms.PictureBox pBNext;
        private System.Windows.Forms.PictureBox pBFirst;
        private System.Windows.Forms.PictureBox pbRefreshAll;
        private System.Windows.Forms.PictureBox pbRefreshOne;
    }
}
