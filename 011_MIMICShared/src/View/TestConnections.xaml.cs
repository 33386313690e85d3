/*
 * A connection test window that creates a TestConnectionsViewModel, initializes it and sets it as
 * the DataContext. Each button forwards to one view-model method. Four buttons run the Direct,
 * Mim, Marketplace and Rtd tests, and four open the matching log file.
 */
using MIMICShared.ViewModel;
using System.Windows;

namespace MIMICShared.View
{
    /// <summary>
    /// Interaction logic for TestConnections.xaml
    /// </summary>
    public partial class TestConnections : Window
    {
        private readonly TestConnectionsViewModel _viewModel;

        public TestConnections()
        {
            InitializeComponent();
            _viewModel = new TestConnectionsViewModel();
            // Initialize runs before the view model becomes the DataContext, so bindings first
            // read it after setup.
            _viewModel.Initialize();
            DataContext = _viewModel;
        }

        /// <summary>
        /// The handlers do no work of their own; results reach the window only through whatever the
        /// bound view model exposes.
        /// </summary>
        private void TestDirectButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.TestDirect();
        }

        private void TestMimButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.TestMim();
        }

        private void TestMarketplaceButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.TestMarketplace();
        }

        private void TestRtdButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.TestRtd();
        }

        private void TestDirectViewLog_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ViewDirectLogFile();
        }

        private void TestMimViewLog_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ViewMimLogFile();
        }

        private void TestMarketplaceViewLog_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ViewMarketplaceLogFile();
        }

        private void TestRtdViewLog_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ViewRtdLogFile();
        }
    }
}
