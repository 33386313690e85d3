using System.Drawing;
using System.Windows.Forms;

namespace ExcelAddIn.UI
{
    public partial class UIMAutoLogin : Form
    {
        private System.ComponentModel.IContainer components;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;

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
            webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            SuspendLayout();
            components = new System.ComponentModel.Container();
            base.FormBorderStyle = FormBorderStyle.None;
            base.ShowInTaskbar=false;
            base.Opacity = 0;
            this.Width = 1;
            this.Height = 1;
            webView.Dock = DockStyle.Fill; 
            this.Controls.Add(webView);

            // Hook up events
            this.Load += WebSiteForm_Load;
            this.Closed += WebSiteForm_Close;
        }
    }

    public partial class UIMLogin : WebSiteForm
    {
        private System.ComponentModel.IContainer components;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;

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
            this.webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.SuspendLayout();

            // 
            // webView
            // 
            this.webView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView.Location = new System.Drawing.Point(0, 0);
            this.webView.MinimumSize = new System.Drawing.Size(20, 20);
            this.webView.Name = "WebView2";
            this.webView.Size = new System.Drawing.Size(284, 262);
            this.webView.TabIndex = 0;

            // 
            // UIMLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.webView);
            this.Name = "Login With UIM";
            this.Text = "Pelvefen Add-In";
            this.Icon = ExcelAddIn.Properties.Resources.api;
            this.Load += WebSiteForm_Load;
            this.Closed += WebSiteForm_Close;

            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
