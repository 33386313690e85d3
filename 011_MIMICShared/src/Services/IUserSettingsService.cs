using System;

namespace MIMICShared.Services
{
    /// <summary>
    /// Interface specifying how to communicate with the user settings service.
    /// </summary>
    public interface IUserSettingsService  
    {
        /// <summary>
        /// Save user settings for bloomberg pane.
        /// </summary>
        /// <param name="userPrefs">User Preferences</param>
        /// <param name="completeCallback">Callback for asynchrounous call</param>
        void Save(Preferences userPrefs, Action<WebServiceResult> completeCallback);

        /// <summary>
        /// Read user settings for bloomberg pane.
        /// </summary>
        /// <param name="completeCallback">Callback for asynchrounous call</param>
        void Read(Action<Preferences, WebServiceResult> completeCallback);
    }
}
