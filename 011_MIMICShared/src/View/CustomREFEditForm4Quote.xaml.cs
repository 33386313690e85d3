/*
 * A form for choosing a cell range that, when closed, hands the trimmed text back to a caller
 * along with the ForSymbol flag and shows the caller again. Set Caller and ForSymbol before the
 * form closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MIMICShared;

namespace MIMICShared.View
{
    public class CustomREFEditForm4Quote : CustomREFEditForm
    {
        private System.ComponentModel.IContainer components;

        public CustomREFEditForm4Quote()
        {
            InitializeComponent();
        }

        public bool ForSymbol { get; set; }
        public ISetText Caller { get; set; }

        protected override void HandleClose()
        {
            Hide();
            // With no Caller set, the form closes and the entered address is discarded.
            if (Caller != null)
            {
                Caller.SetText(ForSymbol, SelectedRangeAddress);
                Caller.Show();
            }

            Close();
        }

        public string SelectedRangeAddress
        {
            get
            {
                // Trimming keeps typed surrounding spaces from reaching the caller.
                return textBox1.Text.Trim();
            }
        }

        public void SetIntialText(string cellReF)
        {
            // Text that fails the check is ignored, so the box keeps its current contents.
            if (Helper.IsCellReference(cellReF))
            {
                textBox1.Text = cellReF;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
