/*
 * Holds the user's recently used relations as a settable list.
 */
using MIMICShared.Model;
using System.Collections.Generic;

namespace MIMICWPFLib.Model
{
    public class UserPreferences
    {
        public List<RelationItem> RecentRelations { get; set; }            
    }
}
