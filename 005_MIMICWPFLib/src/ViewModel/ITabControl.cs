namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Tab items are looked up by this Header in ITabViewModel, so headers should be unique.
    /// </summary>
    public interface ITabControl
    {
        /// <summary>
        /// Gets the header/name of the tab
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Gets a value indicating whether the tab is visible or not.
        /// </summary>
        bool IsVisible { get; }
    }
}
