using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MIMICShared.View
{
    /// <summary>
    /// Lists the errors of a refresh that were not written to a cell comment (006
    /// MainViewModel.HandleUIClose), one a line, with an OK button.
    /// </summary>
    public class ErrorMsgWinForm : Form
    {
        private TextBox errorTextBox;
        private Button okButton;

        public ErrorMsgWinForm()
        {
            InitializeComponent();
        }

        public void SetText(IEnumerable<string> errors)
        {
            errorTextBox.Lines = errors.ToArray();
        }

        private void InitializeComponent()
        {
            this.errorTextBox = new TextBox();
            this.okButton = new Button();
            this.SuspendLayout();
            // 
            // errorTextBox
            // 
            this.errorTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.errorTextBox.Location = new System.Drawing.Point(12, 12);
            this.errorTextBox.Multiline = true;
            this.errorTextBox.Name = "errorTextBox";
            this.errorTextBox.ReadOnly = true;
            this.errorTextBox.ScrollBars = ScrollBars.Both;
            this.errorTextBox.Size = new System.Drawing.Size(460, 200);
            this.errorTextBox.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(397, 224);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            // 
            // ErrorMsgWinForm
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(484, 259);
            this.Controls.Add(this.errorTextBox);
            this.Controls.Add(this.okButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorMsgWinForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Formulas that failed to refresh";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
