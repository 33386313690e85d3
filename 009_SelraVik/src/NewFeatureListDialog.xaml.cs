/*
 * Code-behind for a window that expects a NewFeaturesViewModel as its data context; its handlers
 * close the window when a label is clicked and let the user drag it while the left mouse button is
 * held.
 */
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using SelraVik.ViewModels;

namespace SelraVik
{
    /// <summary>
    /// Interaction logic for NewFeatureListDialog.xaml
    /// </summary>
    public partial class NewFeatureListDialog : Window
    {
        public NewFeatureListDialog(Window mainWindow)
        {
            InitializeComponent();
            // The width is read once, at construction, so the separator keeps this size if the
            // window is resized later.
            Separator.Width = this.Width - 10;
        }

        private NewFeaturesViewModel ViewModel
        {
            get { return this.DataContext as NewFeaturesViewModel; }
        }

        private void Label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the state is checked first.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // the following line would let us move the contentcontrol
                DragMove();
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Delay(5000);
        }
    }
}
