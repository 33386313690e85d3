using Utilities;

namespace MIMICShared.Model
{
    using System.ComponentModel;

    /// <summary>
    /// This class provides the basic facilities for applying the INotifyPropertyChanged pattern, for example
    /// to keep the GUI in sync with the model
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Every instance subscribes to application shutdown; on shutdown, all of its
        /// PropertyChanged handlers are dropped.
        /// </summary>
        protected ModelBase()
        {
            var weakSelf = new System.WeakReference(this);
            EventUtils.OnApplicationShutdown += (sender, eventArgs) =>
            {
                var self = weakSelf.Target as ModelBase;
                if (self != null)
                {
                    self.Shutdown(sender, eventArgs);
                }
            };
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Standard helper method to trigger the PropertChanged event
        /// </summary>
        /// <param name="propertyName">The property name on this object to which the event will refer</param>
        public void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        private void Shutdown(object sender, System.EventArgs eventArgs)
        {
            PropertyChanged = null;
        }
    }
}
