namespace MIMICShared.View
{
    /// <summary>
    /// Settings panel interface
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Save bloomberg panel to Veltero
        /// </summary>
        /// <returns>true/false if save successful</returns>
        bool Save();

        /// <summary>
        /// Enable/disable save button in bloomberg panel
        /// </summary>
        /// <returns>true/false if save is enabled</returns>
        bool CanSave();

        /// <summary>
        /// Lookup and add a new entry to the combobox.
        /// </summary>
        void AddEntry();
    }
}
