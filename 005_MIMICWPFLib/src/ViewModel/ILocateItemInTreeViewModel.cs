using System;

namespace MIMICWPFLib.ViewModel
{
    /// <summary>
    /// Implemented by view models whose view must find a relation in its treeview.
    /// </summary>
    public interface ILocateItemInTreeViewModel
    {
        /// <summary>
        /// Locates Realtions in the associated treeview control.
        /// </summary>
        event EventHandler LocateRelationInTreeEvent;
    }
}
