/*
 * Collects what to upload: a cell range typed or picked in the sheet, a parser chosen from a
 * drop-down, and a notify checkbox. The parser list is rebuilt from a string list with duplicates
 * dropped, and a parser can be selected by name only if the name is in the list.
 * ValidateParserSelection reports a missing choice through a red status label. Each of the two
 * status properties colours its label red when given text and black when cleared. The range-picker
 * button resets the upload state before it opens the sheet's range-edit control.
 */
using MelnoRa.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MelnoRa.UI
{
    public partial class UploadSelectionUI : UserControl
    {
        public UploadSelectionUI()
        {
            InitializeComponent();
            parserCombobox.Items.Clear();
        }

        public void Init()
        {
            ResetParserUI();
            ResetParserList(Uploader.Instance.ParserList);
        }
        public void EnableSelectionTextbox(bool enable)
        {
            selectionTextBox.Enabled = enable;
        }

        public void EnableREF(bool enable)
        {
            REFButton.Enabled = enable;
        }
        public string SelectedParser
        {
            get
            {
                // Returns null when nothing is selected.
                return (string)parserCombobox.SelectedItem;
            }
            set
            {
                // Null or unlisted names are ignored, and the previous selection stays in place.
                if (value != null && parserCombobox.Items.Contains(value))
                {
                    parserCombobox.SelectedItem = value;
                }
            }
        }
        public void ResetParserList(List<string> newList)
        {
            parserCombobox.Items.Clear();
            // AddToParserList drops duplicates in newList, so the first occurrence of a name sets
            // its position.
            foreach (string s in newList)
            {
                AddToParserList(s);
            }
        }

        public void AddToParserList(string s)
        {
            if (!parserCombobox.Items.Contains(s))
            {
                parserCombobox.Items.Add(s);
            }
        }

        public bool ValidateParserSelection()
        {
            ResetParserUI();
            // A whitespace-only entry counts as no selection. The status is cleared first so that
            // a passing check leaves no stale message.
            if (parserCombobox.SelectedItem == null ||
                string.IsNullOrEmpty(parserCombobox.SelectedItem.ToString().Trim()))
            {
                ParserStatusText = "Parser not selected";
                return false;
            }
            else
            {
                return true;
            }

        }
        public void ResetParserUI()
        {
            ParserStatusText = string.Empty;
        }

        public bool GetNotifyCheckBoxState()
        {
            return notifyCheckBox.Checked;
        }

        private void REFButton_Click(object sender, EventArgs e)
        {
            // Puts the upload back into its INITIAL state before the range picker opens.
            Uploader.Instance.UploadController.SetUIState(UploadUIState.INITIAL);
            Uploader.Instance.ShowRefEditControl();
        }

        public string SelectionText
        {
            get
            {
                return selectionTextBox.Text;
            }
            set
            {
                selectionTextBox.Text = value;
            }
        }
        public string SelectionStatusText
        {
            get
            {
                return SelectValidateLbl.Text;
            }
            set
            {
                SelectValidateLbl.Text = value;
                // Any non-empty text is treated as an error and shown in red; empty text restores
                // black.
                if(string.IsNullOrEmpty(value))
                {
                    SelectValidateLbl.ForeColor = System.Drawing.Color.Black;
                }
                else
                {
                    SelectValidateLbl.ForeColor = System.Drawing.Color.Red;
                }
            }
        }
        public string ParserStatusText
        {
            get
            {
                return parserselectionstatus.Text;
            }
            set
            {
                parserselectionstatus.Text = value;
                if(string.IsNullOrEmpty(value))
                {
                    parserselectionstatus.ForeColor = System.Drawing.Color.Black;
                }
                else
                {
                    parserselectionstatus.ForeColor = System.Drawing.Color.Red;
                }
            }
        }
    }
}
