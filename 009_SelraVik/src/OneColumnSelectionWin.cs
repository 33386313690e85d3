/*
 * A dialog that lists field names with check boxes and keeps one of them checked, used to pick a
 * single column. SetDataListView fills the list and pre-checks the entry matching the given name.
 * After Done sets the result to OK, GetSelectedCol returns the text of the first checked item, or
 * an empty string when none is checked. Checking an item unchecks the one that was checked before.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SelraVik.Class;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI;

namespace SelraVik
{
    public class OneColumnSelectionWin : Form
    {
        private IContainer components;
        private RadButton radButton2;
        private RadButton radButton1;
        private RadListView radListView1;
        private RadGroupBox radGroupBox1;

        public OneColumnSelectionWin()
        {
            InitializeComponent();
        }

        public void SetDataListView(IEnumerable<FeedFields> allCols, string selectedCol)
        {
            radListView1.Items.Clear();
            if (allCols == null)
                return;

            foreach (var col in allCols)
            {
                // The field name is both the item's value and its only column text.
                var newItem = new ListViewDataItem(col.fieldName, new[] { col.fieldName });
                // The comparison ignores case, so a stored name "price" checks the entry "Price".
                // A null selection leaves every item unchecked.
                if (selectedCol != null && selectedCol.Equals(col.fieldName, StringComparison.CurrentCultureIgnoreCase))
                    newItem.CheckState = ToggleState.On; // On
                else
                    newItem.CheckState = ToggleState.Off;
                radListView1.Items.Add(newItem);
            }
        }

        public string GetSelectedCol()
        {
            foreach (var item in radListView1.Items)
            {
                if (item.CheckState == ToggleState.On)
                {
                    return item.Text;
                }
            }
            return string.Empty;
        }

        void RadButton1Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
            Dispose();
        }


        void RadButton2Click(object sender, EventArgs e)
        {
            Close();
            Dispose();
        }

        private void RadListView1ItemCheckedChanged(object sender, ListViewItemEventArgs e)
        {
            var item0 = e.Item;
            if (item0.CheckState == ToggleState.On)
            {
                // The handler is detached while the other item is unchecked, so that change does
                // not re-enter it.
                radListView1.ItemCheckedChanged -= RadListView1ItemCheckedChanged;
                ToggleOffItems(item0);
                radListView1.ItemCheckedChanged += RadListView1ItemCheckedChanged;
            }
        }

        private void ToggleOffItems(ListViewDataItem item0)
        {
            // BeginUpdate and EndUpdate batch the uncheck into a single refresh.
            radListView1.Items.BeginUpdate();
            foreach (var item in radListView1.Items)
            {
                if (item != item0 && item.CheckState == ToggleState.On)
                {
                    item.CheckState = ToggleState.Off;
                    // Only one other item can be checked when this runs, so the scan stops at the
                    // first one found.
                    break;
                }
            }
            radListView1.Items.EndUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            radButton2 = new Telerik.WinControls.UI.RadButton();
            radButton1 = new Telerik.WinControls.UI.RadButton();
            radListView1 = new Telerik.WinControls.UI.RadListView();
            radGroupBox1 = new Telerik.WinControls.UI.RadGroupBox();
            ((System.ComponentModel.ISupportInitialize)(radButton2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(radButton1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(radListView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(radGroupBox1)).BeginInit();
            radGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // radButton2
            // 
            this.radButton2.Location = new System.Drawing.Point(110, 9);
            this.radButton2.Name = "radButton2";
            this.radButton2.Size = new System.Drawing.Size(70, 24);
            this.radButton2.TabIndex = 3;
            this.radButton2.Text = "Cancel";
            this.radButton2.Click += new System.EventHandler(this.RadButton2Click);
            // 
            // radButton1
            // 
            this.radButton1.Location = new System.Drawing.Point(13, 9);
            this.radButton1.Name = "radButton1";
            this.radButton1.Size = new System.Drawing.Size(70, 24);
            this.radButton1.TabIndex = 4;
            this.radButton1.Text = "Done";
            this.radButton1.Click += new System.EventHandler(this.RadButton1Click);
            // 
            // radListView1
            // 
            this.radListView1.AutoScroll = true;
            this.radListView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radListView1.GroupItemSize = new System.Drawing.Size(200, 20);
            this.radListView1.ItemSize = new System.Drawing.Size(200, 20);
            this.radListView1.Location = new System.Drawing.Point(0, 0);
            this.radListView1.Name = "radListView1";
            this.radListView1.ShowCheckBoxes = true;
            this.radListView1.Size = new System.Drawing.Size(284, 366);
            this.radListView1.TabIndex = 2;
            this.radListView1.Text = "radListView1";
            this.radListView1.ItemCheckedChanged += new Telerik.WinControls.UI.ListViewItemEventHandler(this.RadListView1ItemCheckedChanged);
            // 
            // radGroupBox1
            // 
            this.radGroupBox1.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.radGroupBox1.Controls.Add(this.radButton1);
            this.radGroupBox1.Controls.Add(this.radButton2);
            this.radGroupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.radGroupBox1.FooterImageIndex = -1;
            this.radGroupBox1.FooterImageKey = "";
            this.radGroupBox1.HeaderImageIndex = -1;
            this.radGroupBox1.HeaderImageKey = "";
            this.radGroupBox1.HeaderMargin = new System.Windows.Forms.Padding(0);
            this.radGroupBox1.HeaderText = "";
            this.radGroupBox1.Location = new System.Drawing.Point(0, 325);
            this.radGroupBox1.Name = "radGroupBox1";
            this.radGroupBox1.Padding = new System.Windows.Forms.Padding(2, 18, 2, 2);
            this.radGroupBox1.RootElement.Padding = new System.Windows.Forms.Padding(2, 18, 2, 2);
            this.radGroupBox1.Size = new System.Drawing.Size(284, 41);
            this.radGroupBox1.TabIndex = 5;
     
            // 
            // OneColumnSelectionWin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(284, 366);
            this.Controls.Add(this.radGroupBox1);
            this.Controls.Add(this.radListView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "OneColumnSelectionWin";
            ((System.ComponentModel.ISupportInitialize)(radButton2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(radButton1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(radListView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(radGroupBox1)).EndInit();
            radGroupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
