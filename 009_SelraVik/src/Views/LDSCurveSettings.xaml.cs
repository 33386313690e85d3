/*
 * Code-behind for a dialog whose view model it creates itself. OK runs the view model's submit and
 * then sets a true dialog result; Cancel sets false without submitting.
 */
using System.Windows;
using SelraVik.ViewModels;

namespace SelraVik.Views
{
    /// <summary>
    /// Interaction logic for LDSCurveSettings.xaml
    /// </summary>
    public partial class LDSCurveSettings : Window
    {
        private readonly LDSCurveSettingsViewModel ViewModel;

        public LDSCurveSettings()
        {
            InitializeComponent();
            ViewModel = new LDSCurveSettingsViewModel();
            DataContext = ViewModel;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult on a window opened with ShowDialog also closes it, so
            // neither handler calls Close.
            DialogResult = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ProcessSubmit();
            DialogResult = true;
        }
    }
}
