/*
 * User control whose code-behind only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for NotificationControl.xaml
    /// </summary>
    public partial class NotificationControl : UserControl
    {
        public NotificationControl()
        {
            InitializeComponent();                   
        }
    }
}
