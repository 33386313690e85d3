/*
 * Lets favorite symbols be dropped onto nodes of a DevExpress tree list to join a group. DragOver
 * accepts a drag when any dragged item is a FavoriteSymbol or RootObj. Drop collects those items
 * and, if the target node's content is a FavoriteSymbolGroup, gives each FavoriteSymbol that
 * group's id through AddGroupId.
 */
using SelraVik.MPTimeSeries.Class.Favorite;
using SelraVik.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using MIMICShared;
using Utilities;

namespace SelraVik.Class
{
    /// <summary>
    /// For drag and drop event of favorite group control
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class FavoriteGroupDragDropFavoriteManager : TreeListDragDropManager
    {
        public FavoriteGroupDragDropFavoriteManager()
        {
            Drop += FavoriteGroupDragDropFavoriteManager_Drop;
            DragOver += FavoriteGroupDragDropFavoriteManager_DragOver;
        }

        private void FavoriteGroupDragDropFavoriteManager_DragOver(object sender, TreeListDragOverEventArgs e)
        {
            //Can Drag
            e.ShowDragInfo = false;
            IList draggedRows = e.DraggedRows;
            // Null or empty drags return without touching AllowDrop.
            if (draggedRows == null || draggedRows.Count <= 0)
            {
                return;
            }

            bool isAcceptOperation = false;
            foreach (object draggedRow in draggedRows)
            {
                if (draggedRow is FavoriteSymbol || draggedRow is RootObj)
                {
                    isAcceptOperation = true;
                    break;
                }
            }
            if (!isAcceptOperation)
            {
                e.AllowDrop = false;
                e.Handled = true;
            }
        }

        private void FavoriteGroupDragDropFavoriteManager_Drop(object sender, TreeListDropEventArgs e)
        {
            try
            {
                IList draggedRows = e.DraggedRows;
                var hit = e.TargetNode;
                // A drop outside any node has no TargetNode and changes nothing.
                if (draggedRows == null || hit == null)
                {
                    e.Handled = true;
                    return;
                }

                List<object> rows = new List<object>();
                foreach (object o in draggedRows)
                {
                    // Items of any other type are left out silently, so a mixed drag still updates
                    // its favorite symbols.
                    if (o is FavoriteSymbol || o is RootObj)
                    {
                        rows.Add(o);
                    }
                }

                foreach (object o in rows)
                {
                    // The target is rechecked for every item, and nothing changes when it is not a
                    // group. RootObj items pass the filter but are left as they are, since only a
                    // FavoriteSymbol gets a group id.
                    var group = hit.Content as FavoriteSymbolGroup;
                    if (group != null)
                    {
                        if (o is FavoriteSymbol)
                            (o as FavoriteSymbol).AddGroupId(group.GroupId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and finally still marks the event handled.
                Helper.LogError(String.Format("Failed excute FavoriteGroupDragDropFavoriteManager_Drop!e={0}.", ex.Message));
            }
            finally
            {
                e.Handled = true;
            }
        }
    }
}
