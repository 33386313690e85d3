using System;
using System.Windows.Input;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Base class for all ViewModel classes in this application.
    /// It provides support for property change notifications 
    /// and has a DisplayName property.  This class is abstract.
    /// </summary>
    public abstract class MIMICViewModel : ViewModelBase
    {
        private RelayCommand _closeCommand;

        /// <summary>
        /// Subscribes to a static shutdown event, which keeps every view model reachable for the
        /// life of the process.
        /// </summary>
        protected MIMICViewModel()
        {
            Utilities.EventUtils.OnApplicationShutdown += Shutdown;
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand((param) => this.OnRequestClose());
                }
                return _closeCommand;
            }
        }

        public event EventHandler RequestClose;

        private void OnRequestClose()
        {
            if (RequestClose != null)
                RequestClose(this, EventArgs.Empty);
        }

        /// <summary>
        /// Drops close listeners at application shutdown so no window is asked to close afterwards.
        /// </summary>
        private void Shutdown(object sender, EventArgs eventArgs)
        {
            this.RequestClose = null;
        }
    }
}
