using System;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using MIMICShared;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Base class for all ViewModel classes in this application.
    /// It provides support for property change notifications 
    /// and has a DisplayName property.  This class is abstract.
    /// </summary>
    public abstract class MIMICViewModel : ViewModelBase
    {
        private DelegateCommand<object> _closeCommand;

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
                    _closeCommand = new DelegateCommand<object>((param) => this.OnRequestClose());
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

        /// <summary>
        /// Runs the action on the UI thread: at once when already there (or with no dispatcher),
        /// else queued to the dispatcher.
        /// </summary>
        protected static void RunOnUIThread(Action action)
        {
            var dispatcher = Helper.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
