/*
 * Window code-behind for batch upload status. The constructor creates a BatchUploadStatusViewModel
 * from the given credentials and binds it as DataContext. The status-checking task is tied to the
 * window's lifetime: it starts on Loaded and stops on Closing.
 */
using System.Windows;
using SelraVik.Upload.ViewModels;

namespace SelraVik.Upload.Views
{
    public partial class BatchUploadStatus : Window
    {
        private readonly BatchUploadStatusViewModel ViewModel;
        private BatchUploadStatus()
        {
        }

        public BatchUploadStatus(string email, string password)
        {
            InitializeComponent();

            ViewModel = new BatchUploadStatusViewModel(email, password);

            this.DataContext = ViewModel;
        }

        public BatchUploadStatusViewModel GetViewModel()
        {
            return ViewModel;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartTask();
        }

        private void StartTask()
        {
            ViewModel.StartCheckUploadStatusTask();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ViewModel.StopCheckUploadStatusTask();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
