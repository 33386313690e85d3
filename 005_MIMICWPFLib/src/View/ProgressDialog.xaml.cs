using System.Windows;
using System.Windows.Controls;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// Behaviour comes entirely from the XAML.
        /// </summary>
        public ProgressDialog()
        {
            InitializeComponent();
           
        }
    }
}
