/*
 * A proxy settings window that creates a view model, initializes it and binds it as the
 * DataContext. It enables the script URL box only while its radio button is checked, and the
 * manual host and port boxes only while theirs is. OK saves through the view model and closes;
 * Cancel only closes.
 */
using MIMICShared.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace MIMICShared.View
{
    /// <summary>
    /// Interaction logic for ProxySettings.xaml
    /// </summary>
    public partial class ProxySettings : Window
    {
        private readonly ProxySettingsViewModel ViewModel;

        public ProxySettings()
        {
            InitializeComponent();
            this.ViewModel = new ProxySettingsViewModel();
            ViewModel.Initialize();
            DataContext = ViewModel;
            // Sets the enabled state once at startup so the fields match the radio buttons as they
            // now stand.
            SetScriptProxyFields();
            SetManualProxyFields();
        }

        private void ScriptProxyRb_Checked(object sender, RoutedEventArgs e)
        {
            // Both Checked and Unchecked are handled, so each field group follows its own radio
            // button when either button changes.
            SetScriptProxyFields();
        }

        private void ScriptProxyRb_Unchecked(object sender, RoutedEventArgs e)
        {
            SetScriptProxyFields();
        }

        private void ManualProxyRb_Checked(object sender, RoutedEventArgs e)
        {
            SetManualProxyFields();
        }

        private void ManualProxyRb_Unchecked(object sender, RoutedEventArgs e)
        {
            SetManualProxyFields();
        }

        private void SetScriptProxyFields()
        {
            // IsChecked is a nullable bool; GetValueOrDefault treats null as false, which disables
            // the field.
            ScriptProxyUrl.IsEnabled = ScriptProxyRb.IsChecked.GetValueOrDefault();
        }

        private void SetManualProxyFields()
        {
            ManualProxyHost.IsEnabled = ManualProxyRb.IsChecked.GetValueOrDefault();
            ManualProxyPort.IsEnabled = ManualProxyRb.IsChecked.GetValueOrDefault();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Save();
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling Save.
            Close();
        }
    }
}
