/*
 * Sets the About window's title, product label and a version label whose bitness suffix comes from
 * the host's operating system string, giving "Version 9.5.3(64-bit)" when that string contains
 * "64-bit".
 */
using MIMICShared;
using System;
using System.Runtime.InteropServices;
using System.Windows;


namespace ExcelAddIn.UI
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {

        public AboutDialog()
        {
            InitializeComponent();
            this.Title = "Pelvefen Add-In";
            ProdName.Content = "Pelvefen Add-In";
            string os = Helper.ExcelApp.OperatingSystem;
            Version.Content = "Version 9.5.3" + (os.Contains("64-bit") ? "(64-bit)" : "(32-bit)");

        }

    }
}
