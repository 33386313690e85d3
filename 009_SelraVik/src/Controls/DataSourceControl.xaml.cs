/*
 * Code-behind for a data source control: it only loads its XAML, and its ProcessClose method does
 * nothing when a caller invokes it.
 */
using System.Windows;
using DevExpress.Utils;
using DevExpress.Xpf.LayoutControl;
using SelraVik.MPTimeSeries.Class;
using SelraVik.Utils;
using SelraVik.ViewModels;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for DataSourceControl.xaml
    /// </summary>
    public partial class DataSourceControl
    {
        public DataSourceControl()
        {
            InitializeComponent();
        }

        public void ProcessClose()
        {
            
        }
    }
}
