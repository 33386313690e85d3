namespace MIMICWPFLib.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using MIMICShared.Model;

    using Model;

    /// <summary>
    ///     Mock service to retrieve user preferences.
    /// </summary>
    internal class MockPreferences : IPreferencesService
    {
        #region IPreferencesService Implementation

        /// <summary>
        /// Retrieve mock user preferences.
        /// </summary>
        /// <param name="SearchCompleteCallback">
        /// Call back function when the data is available.
        /// </param>
        public void BeginGetPreferences(Action<UserPreferences> SearchCompleteCallback)
        {
            // Completes on a new thread, so the callback never runs on the caller's thread.
            var thread = new Thread(CompleteOperation);
            thread.Start(SearchCompleteCallback);
        }

        /// <summary>
        /// Construct mock recently used relations and provide to callback.
        /// </summary>
        /// <param name="callback">
        /// The callback.
        /// </param>
        private static void CompleteOperation(object callback)
        {
            var searchCompleteCallback = callback as Action<UserPreferences>;
            var preferences = new UserPreferences();
            var recentRels = new List<RelationItem>();

            // Always produces 20 items, "Symbol No.1" to "Symbol No.20", each described as its
            // name plus " description".
            for (int i = 0; i < 20; i++)
            {
                string name = string.Format("Symbol No.{0}", i + 1);
                recentRels.Add(new RelationItem(name, name + " description"));
            }

            preferences.RecentRelations = recentRels;
            searchCompleteCallback(preferences);
        }

        #endregion
    }
}
