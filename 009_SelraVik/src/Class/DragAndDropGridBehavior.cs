using System.Collections.Generic;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace SelraVik.Class
{
    /// <summary>
    /// Scripted version of the Telerik.WinControls.UI.GridDataRowBehavior
    /// </summary>
    public class DragAndDropGridBehavior : BaseGridBehavior
    {
        /// <summary>
        /// Snapshot of the grid selection taken at mouse down, so a drag sees the rows selected
        /// when it started.
        /// </summary>
        private readonly List<GridViewRowInfo> _selectedRows = new List<GridViewRowInfo>();

        /// <summary>
        /// Gets a list of selected row infos.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// A list of <see cref="T:Telerik.WinControls.UI.GridViewRowInfo"/> objects.
        /// </returns>
        public List<GridViewRowInfo> SelectedRows
        {
            get { return _selectedRows; }
        }

        /// <summary>
        /// Processes the MouseUp event. 
        /// </summary>
        /// <param name="e"><see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        /// <returns>
        /// <c>true</c> if the mouse up event is handled; otherwise, <c>false</c>.
        /// </returns>
        public override bool OnMouseUp(MouseEventArgs e)
        {
            // The base mouse-down handling runs here on release. This way pressing on a selection
            // doesn't collapse it before a drag can start.
            base.OnMouseDown(e);

            return base.OnMouseUp(e);
        }

        /// <summary>
        /// Processes the mouse down event. 
        /// </summary>
        /// <param name="e"><see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        /// <returns>
        /// <c>true</c> if the mouse down event is handled; otherwise, <c>false</c>.
        /// </returns>
        public override bool OnMouseDown(MouseEventArgs e)
        {
            _selectedRows.Clear();
            // The rows are copied, so later selection changes in the grid don't alter this
            // snapshot until the next press.
            _selectedRows.AddRange(GridControl.SelectedRows);

            // Default C# returns false. We need a standard grab animat and can have rows selected at time of drag.
            return true;
        }
    }
}
