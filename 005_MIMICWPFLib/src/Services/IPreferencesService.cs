using System;
using MIMICWPFLib.Model;

namespace MIMICWPFLib.Services
{
    /// <summary>
    /// Retrieves the user preferences; they come back through the callback.
    /// </summary>
    public interface IPreferencesService
    {
        void BeginGetPreferences(Action<UserPreferences> SearchCompleteCallback);
    }
}
