/*
 * Switches the application-wide mouse cursor between the busy form and the normal cursor.
 */
using DevExpress.Mvvm.UI;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelraVik.Class
{
    /// <summary>
    /// replace through application xaml
    /// <ServiceExt:CurrentWindowCustomService x:Key="CurrentWindowCustomService1" />
    /// </summary>
    public class CurrentWindowCustomService : ServiceBase, ICurrentWindowCustomService
    {
        public void SetMouseCursor(bool isWait)
        {
            // BeginInvoke queues the change on the service's dispatcher without waiting, so
            // callers on other threads can use it; null removes the override.
            base.Dispatcher.BeginInvoke(new Action(() => { Mouse.OverrideCursor = isWait ? Cursors.AppStarting : null; }));
        }
    }
}
