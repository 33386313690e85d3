/*
 * Code-behind for a window that edits a setting of one time series through a view model built from
 * it. OK saves through the view model and then closes; Cancel closes without saving.
 */
using System.Windows;
using System.Windows.Controls;
using SelraVik.Class;
using SelraVik.ViewModels;

namespace SelraVik.Views
{
    /// <summary>
    /// Interaction logic for DisplayExtraDSTSetting.xaml
    /// </summary>
    public partial class DisplayExtraDSTSetting : Window
    {
        private DisplayExtraDSTSettingViewModel ViewModel;
        public DisplayExtraDSTSetting(MpTimeSeries timeSeries)
        {
            InitializeComponent();

            ViewModel = new DisplayExtraDSTSettingViewModel(timeSeries);
            DataContext = ViewModel;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Saving runs before Close, so the change is applied only on OK.
            ViewModel.SaveDisplayExtraDSTType();
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
