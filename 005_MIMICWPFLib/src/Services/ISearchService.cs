using System;
using System.Collections.Generic;
using MIMICShared.Model;

namespace MIMICWPFLib.Services
{
    /// <summary>
    /// Searches the relation index; the results come back through the callback.
    /// </summary>
    public interface ISearchService
    {
        void BeginSearch(string searchString, Action<IEnumerable<RelationItem>> SearchCompleteCallback, int maxSearchResults);
    }
}
