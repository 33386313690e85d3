using NetOffice.ExcelApi;

namespace MIMICShared.Interfaces
{
    /// <summary>
    /// UI interface for Ribbon and Shortcut.
    /// </summary>
    public interface IAddInUI
    {
        /// <summary>
        /// Gets or sets the last time the user selected a tab.
        /// Needed So that add-in always goes back to last
        /// selected MIM/BQL/ExcelTools tab.
        /// </summary>
        int LastSelectedTabIndex { get; set; }

        /// <summary>
        /// Gets or sets the last time the user selected a tab.
        /// </summary>
        int LastShortcutSelectedTabIndex { get; set; }

        /// <summary>
        /// Disable buttons
        /// </summary>
        /// <param name="rng">Range</param>
        void DisableMenubarsButtons(Range rng);
    }
}
