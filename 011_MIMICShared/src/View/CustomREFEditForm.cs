using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MIMICShared.Images;

namespace MIMICShared.View
{
    /// <summary>
    /// A window that receives the text chosen in a reference-edit form.
    /// </summary>
    public interface ISetText
    {
        void SetText(bool forSymbol, string text);

        void Show();
    }

    /// <summary>
    /// Small always-on-top reference-edit form: a box for a cell address and a close button. The
    /// button (or Enter) calls HandleClose, which a derived form overrides to hand the address on.
    /// </summary>
    public class CustomREFEditForm : Form
    {
        protected TextBox textBox1;
        private Button closeButton;

        public CustomREFEditForm()
        {
            textBox1 = new TextBox { Location = new Point(4, 4), Width = 260 };
            closeButton = new Button { Location = new Point(268, 2), Size = new Size(24, 24) };
            if (File.Exists(ImageHelper.ExcelREFCloseIcon))
            {
                closeButton.Image = Image.FromFile(ImageHelper.ExcelREFCloseIcon);
            }
            else
            {
                closeButton.Text = "OK";
            }
            closeButton.Click += (sender, e) => HandleClose();

            AcceptButton = closeButton;
            ClientSize = new Size(296, 30);
            Controls.Add(textBox1);
            Controls.Add(closeButton);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
        }

        protected virtual void HandleClose()
        {
            Close();
        }
    }
}
