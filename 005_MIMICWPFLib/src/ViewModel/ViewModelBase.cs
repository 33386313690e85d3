namespace MIMICWPFLib.ViewModel
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    using Unity;

    using Utilities;

    /// <summary>
    /// Base class for ViewModel classes.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Base Constructor.
        /// </summary>
        protected ViewModelBase()
        {
            // Every view model subscribes to shutdown, where all PropertyChanged subscribers are
            // dropped so they stop holding this object.
            EventUtils.OnApplicationShutdown += this.Shutdown;
        }

        #region Property Changed

        /// <summary>
        /// Display name of the view model.
        /// </summary>
        public virtual string DisplayName
        {
            get;
            protected set;
        }

        /// <summary>
        /// <para>Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method does not exist in a Release build.</para>
        /// </summary>
        [Conditional("DEBUG"), DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                // The setter is private and never used here, so only an override returning true
                // makes this throw. Calls are removed entirely outside DEBUG builds.
                if (this.ThrowOnInvalidPropertyName)
                {
                    throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might 
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        /// <summary>
        /// Handler for property change notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handler for property change notification.
        /// </summary>
        /// <param name="propertyName">
        /// The property.
        /// </param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot cause
            // a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion Property Changed

        public void Dispose()
        {
            // Only forwards to OnDispose. It does not detach the shutdown subscription.
            this.OnDispose();
        }

        protected virtual void OnDispose()
        {
        }

        /// <summary>
        /// Disconnect event bindings to release references and avoid memory leaks.
        /// </summary>
        private void Shutdown(object sender, System.EventArgs eventArgs)
        {
            this.PropertyChanged = null;
        }
    }
}
