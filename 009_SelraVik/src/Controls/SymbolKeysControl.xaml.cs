using MIMICShared;
using SelraVik.Class;
using SelraVik.ViewModels;
using System;
 using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
 using System.Windows.Threading;

namespace SelraVik.Controls
{
    /// <summary>
    /// This class represents a user control that displays symbol keys and 
    /// allows users to filter symbols based on the symbol keys.
    /// </summary>
    public partial class SymbolKeysControl : UserControl
    {
        private SymbolKeysControlViewModel ViewModel;

        /// <summary>
        /// An event that fires whenever the filter changes based
        /// on modifications to the symbol keys.
        /// </summary>
        public event EventHandler SymbolKeysChanged;

        /// <summary>
        /// Initializes the SymbolKeysControl.
        /// </summary>
        public SymbolKeysControl()
        {
            InitializeComponent();
            // The handler is attached before any DataContext exists, so the view model
            // subscription happens only once the context is set.
            DataContextChanged += SymbolKeysControl_DataContextChanged;

            // Subscribe to a common event so that we can remove
            // important event handlers and ensure this class can 
            // be contained by the garbage collector.
            Utilities.EventUtils.OnApplicationShutdown += Shutdown;
        }

        /// <summary>
        /// Clears the variables as the application is shutting down
        /// so that the garbage collector can kick in.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private void Shutdown(object sender, EventArgs eventArgs)
        {
            // Dropping all external subscribers at shutdown keeps them from being held through
            // this control.
            SymbolKeysChanged = null;
        }

        /// <summary>
        /// Subscribes to the ResetSymbolKeys event in the control's view model.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="e">The event arguments.</param>
        private void SymbolKeysControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Assigns the field even when the cast fails, so a non-matching DataContext leaves
            // ViewModel null and ProcessClose then skips the unsubscribe.
            if(null != (ViewModel = DataContext as SymbolKeysControlViewModel))
            {
                ViewModel.ResetSymbolKeys += ResetSymbolKeys;
            }
        }

        /// <summary>
        /// Event handler for the ResetSymbolKeys event intended
        /// to remove all symbol keys when a response is ready
        /// to be displayed.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="e">The event arguments.</param>
        private void ResetSymbolKeys(object sender, EventArgs e)
        {
            // The view model may raise this from a background thread; Invoke blocks the caller
            // until the children are cleared on the UI thread.
            this.Dispatcher.Invoke(() => ClearSymbolKeys());
        }

        /// <summary>
        /// Adds a series of symbol keys based on the data in the selected feed.
        /// </summary>
        /// <param name="selectedFeedName">The name of the currently selected feed.</param>
        public void AddSymbolKeys(string selectedFeedName)
        {
            // Old children are unhooked and removed first, so switching feeds never leaves keys
            // from the previous feed in the filter.
            ClearSymbolKeys();

            List<FeedFields> columnList = (List<FeedFields>)MemoryCacheHelper.GetFeedColumnList(selectedFeedName);

            if (columnList == null)
            {
                // No cached column list means the control stays empty and BuildFilter returns an
                // empty string.
                return;
            }

            foreach (FeedFields columnInfo in columnList)
            { 
                // One child control per column, in cache order, which also sets the order of pairs
                // in the filter string.
                AddSymbolKey(columnInfo.DisplayHeader, columnInfo.fieldDisplayName);
            }
        }

        /// <summary>
        /// Removes all symbol key controls from the symbol list.
        /// </summary>
        private void ClearSymbolKeys()
        {
            RemoveEventsForChildSymbolKeys();
            // Handlers are removed before clearing so detached children no longer raise
            // SymbolKeysChanged.
            DxFlcSymbolKeysHolder.Children.Clear();
        }

        /// <summary>
        /// Adds a symbol key to the symbol keys control.
        /// </summary>
        /// <param name="label">The header label of the column.</param>
        /// <param name="keyName">The field name of the symbol key column.</param>
        private void AddSymbolKey(string label, string keyName)
        {
            SymbolKeyControl symbolKeyControl = new SymbolKeyControl();
            symbolKeyControl.SetLabel(label, keyName);
            // Every child added here must be unhooked through RemoveEventsForChildSymbolKeys when
            // it is removed.
            symbolKeyControl.SymbolKeyFilterChanged += SymbolKeyFilterChanged;
            DxFlcSymbolKeysHolder.Children.Add(symbolKeyControl);
        }

        /// <summary>
        /// Fires the event to update the filter when a symbol key child
        /// control's filter has changed.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="e">The event arguments.</param>
        private void SymbolKeyFilterChanged(object sender, EventArgs e)
        {
            Utilities.EventUtils.RaiseEvent(SymbolKeysChanged, typeof(SymbolKeysControl));
        }

        /// <summary>
        /// Builds a new symbol key filter based on the currently set symbol keys.
        /// </summary>
        /// <returns>Returns the new symbol key filter parameter string for the search.</returns>
        public string BuildFilter()
        {
            StringBuilder filter = new StringBuilder();
            foreach (object o in DxFlcSymbolKeysHolder.Children)
            {
                SymbolKeyControl symbolKeyFilterControl = o as SymbolKeyControl;
                if (symbolKeyFilterControl != null)
                {
                    // Only the key is trimmed; the typed value is passed as entered, apart from
                    // URL encoding.
                    string key = symbolKeyFilterControl.SymbolKey.Trim();
                    if (filter.Length > 0)
                    {
                        // Pairs are joined with "&", giving for example "Root=CL&Month=F" for two
                        // keys.
                        filter.Append("&");
                    }
                    // Empty filter text still produces a "key=" pair, so every key appears in the
                    // result.
                    filter.Append(key + "=" + System.Web.HttpUtility.UrlEncode(symbolKeyFilterControl.DxTeSymbolKeysFilter.Text));
                }
            }

            return filter.ToString();
        }

        /// <summary>
        /// Removes any event handlers that are hooked to it.
        /// </summary>
        public void ProcessClose()
        {
            // Children are unhooked but stay in the holder; only their event links are cut.
            RemoveEventsForChildSymbolKeys();

            if (null != ViewModel)
            {
                ViewModel.ResetSymbolKeys -= ResetSymbolKeys;
            }
        }

        /// <summary>
        /// Removes event handlers from the child symbol key controls.
        /// </summary>
        private void RemoveEventsForChildSymbolKeys()
        {
            foreach (object o in DxFlcSymbolKeysHolder.Children)
            {
                SymbolKeyControl symbolKeyFilterControl = o as SymbolKeyControl;
                if (symbolKeyFilterControl != null)
                {
                    symbolKeyFilterControl.SymbolKeyFilterChanged -= SymbolKeyFilterChanged;
                }
            }
        }
    }
}
