using System.Collections.ObjectModel;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Tabs are added as items but removed and activated by name, matched against
    /// ITabControl.Header. SelectedIndex indexes TabItems, so it must stay in range when tabs are
    /// removed.
    /// </summary>
    public interface ITabViewModel
    {
        /// <summary>
        /// Adds the tab.
        /// </summary>
        /// <param name="item">The tab item.</param>
        void AddTab(ITabControl item);

        /// <summary>
        /// Removes the tab.
        /// </summary>
        /// <param name="name">Name of the tab.</param>
        void RemoveTab(string name);

        /// <summary>
        /// Sets the active tab.
        /// </summary>
        /// <param name="name">Name of the tab.</param>
        void SetActiveTab(string name);

        /// <summary>
        /// Gets or sets the index of the selected item.
        /// </summary>
        /// <value>
        /// The index of the selected item.
        /// </value>
        int SelectedIndex { get; set; }

        /// <summary>
        /// Gets the TabItems.
        /// </summary>
        ObservableCollection<ITabControl> TabItems { get; }
    }
}
