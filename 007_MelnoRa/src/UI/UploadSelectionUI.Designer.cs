namespace MelnoRa.UI
{
    partial class UploadSelectionUI
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Form overrides dispose to clean up the component list.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.selectionTextBox = new System.Windows.Forms.TextBox();
            this.notifyCheckBox = new System.Windows.Forms.CheckBox();
            this.parserCombobox = new System.Windows.Forms.ComboBox();
            this.parserlbl = new System.Windows.Forms.Label();
            this.REFButton = new System.Windows.Forms.Button();
            this.SelectValidateLbl = new System.Windows.Forms.Label();
            this.parserselectionstatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(51, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = "Selection";
            // 
            // selectionTextBox
            // 
            this.selectionTextBox.Location = new System.Drawing.Point(83, 6);
            this.selectionTextBox.Name = "selectionTextBox";
            this.selectionTextBox.Size = new System.Drawing.Size(150, 20);
            this.selectionTextBox.TabIndex = 16;
            // 
            // notifyCheckBox
            // 
            this.notifyCheckBox.AutoSize = true;
            this.notifyCheckBox.Checked = true;
            this.notifyCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.notifyCheckBox.Location = new System.Drawing.Point(13, 69);
            this.notifyCheckBox.Name = "notifyCheckBox";
            this.notifyCheckBox.Size = new System.Drawing.Size(238, 17);
            this.notifyCheckBox.TabIndex = 21;
            this.notifyCheckBox.Text = "Open window when job is completed";
            this.notifyCheckBox.UseVisualStyleBackColor = true;
            // 
            // parserCombobox
            // 
            this.parserCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.parserCombobox.FormattingEnabled = true;
            this.parserCombobox.Location = new System.Drawing.Point(83, 32);
            this.parserCombobox.Name = "parserCombobox";
            this.parserCombobox.Size = new System.Drawing.Size(150, 21);
            this.parserCombobox.TabIndex = 20;
            // 
            // parserlbl
            // 
            this.parserlbl.AutoSize = true;
            this.parserlbl.Location = new System.Drawing.Point(13, 36);
            this.parserlbl.Name = "parserlbl";
            this.parserlbl.Size = new System.Drawing.Size(42, 13);
            this.parserlbl.TabIndex = 19;
            this.parserlbl.Text = "Parsers";
            // 
            // REFButton
            // 
            this.REFButton.Image = global::MelnoRa.Resources.Resources.ExcelEditIcon;
            this.REFButton.Location = new System.Drawing.Point(231, 6);
            this.REFButton.Name = "REFButton";
            this.REFButton.Size = new System.Drawing.Size(24, 20);
            this.REFButton.TabIndex = 18;
            this.REFButton.UseVisualStyleBackColor = true;
            this.REFButton.Click += new System.EventHandler(this.REFButton_Click);
            // 
            // SelectValidateLbl
            // 
            this.SelectValidateLbl.AutoSize = true;
            this.SelectValidateLbl.Location = new System.Drawing.Point(265, 12);
            this.SelectValidateLbl.Name = "SelectValidateLbl";
            this.SelectValidateLbl.Size = new System.Drawing.Size(0, 13);
            this.SelectValidateLbl.TabIndex = 22;
            // 
            // parserselectionstatus
            // 
            this.parserselectionstatus.AutoSize = true;
            this.parserselectionstatus.Location = new System.Drawing.Point(265, 39);
            this.parserselectionstatus.Name = "parserselectionstatus";
            this.parserselectionstatus.Size = new System.Drawing.Size(0, 13);
            this.parserselectionstatus.TabIndex = 23;
            // 
            // UploadSelectionUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.parserselectionstatus);
            this.Controls.Add(this.SelectValidateLbl);
            this.Controls.Add(this.notifyCheckBox);
            this.Controls.Add(this.parserCombobox);
            this.Controls.Add(this.parserlbl);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.selectionTextBox);
            this.Controls.Add(this.REFButton);
            this.Name = "UploadSelectionUI";
            this.Size = new System.Drawing.Size(425, 90);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox selectionTextBox;
        private System.Windows.Forms.Button REFButton;
        private System.Windows.Forms.CheckBox notifyCheckBox;
        private System.Windows.Forms.ComboBox parserCombobox;
        private System.Windows.Forms.Label parserlbl;
        private System.Windows.Forms.Label SelectValidateLbl;
        private System.Windows.Forms.Label parserselectionstatus;
    }
}
