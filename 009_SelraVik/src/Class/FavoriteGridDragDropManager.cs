/*
 * Makes a DevExpress grid refuse every drop: DragOver disallows the drag and hides the drag info,
 * and Drop only marks the event handled without changing any data.
 */
using System.Runtime.InteropServices;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using SelraVik.MPTimeSeries.Class.Favorite;
using SelraVik.Models;

namespace SelraVik.Class
{
    /// <summary>
    /// For drop event of favorite symbol control
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class FavoriteGridDragDropManager : GridDragDropManager
    {
        public FavoriteGridDragDropManager()
        {
            Drop += FavoriteGridDragDropManager_Drop;
            DragOver += FavoriteGridDragDropManager_DragOver;
        }

        private void FavoriteGridDragDropManager_DragOver(object sender, GridDragOverEventArgs e)
        {
            e.ShowDragInfo = false;
            // AllowDrop is cleared unconditionally, whatever the dragged rows are.
            e.AllowDrop = false;
            e.Handled = true;
        }

        private void FavoriteGridDragDropManager_Drop(object sender, GridDropEventArgs e)
        {
            e.Handled = true;
        }
    }
}
