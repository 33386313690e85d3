using System;
using MIMICShared.Model;
using MIMICShared.Services;

namespace MIMICWPFLib.Services
{
    /// <summary>
    /// Reads and saves the user's recently used relations.
    /// </summary>
    public interface IRecentRelations
    {
        void Save(RelationItemCollection<RelationItem> recentRelationsProfile, Action<WebServiceResult> completeCallback);

        void Read(Action<RelationItemCollection<RelationItem>, WebServiceResult> completeCallback);
    }
}
