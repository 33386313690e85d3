using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MIMICShared.Model;

namespace MIMICShared
{
    /// <summary>
    /// Drag and drop of the selected relations of a grid (search results, recent relations). The
    /// data carries the relations as a List&lt;RelationItem&gt; under "selectedRelations" and the
    /// view that started the drag under "DragSource"; the basket reads both.
    /// </summary>
    public static class DragDropHelper
    {
        public const string SelectedRelationsFormat = "selectedRelations";
        public const string DragSourceFormat = "DragSource";

        private static Point _startPoint;

        public static void DataGridPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Starts the drag once the mouse has moved past the system drag distance with the left
        /// button held and something selected.
        /// </summary>
        public static void DataGridMouseMove(object sender, MouseEventArgs e, MultiSelector dataGrid, UserControl dragSource)
        {
            if (e.LeftButton != MouseButtonState.Pressed || dataGrid == null)
                return;

            Vector diff = _startPoint - e.GetPosition(null);
            if (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance)
                return;

            var selectedRelations = new List<RelationItem>();
            foreach (var item in dataGrid.SelectedItems)
            {
                var relation = item as RelationItem;
                if (relation != null)
                    selectedRelations.Add(relation);
            }

            if (selectedRelations.Count == 0)
                return;

            var data = new DataObject(SelectedRelationsFormat, selectedRelations);
            data.SetData(DragSourceFormat, dragSource);
            DragDrop.DoDragDrop(dataGrid, data, DragDropEffects.Move);
        }

        /// <summary>
        /// A grid is no drop target for its own relations, nor for data without relations.
        /// </summary>
        public static void DataGridDragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(SelectedRelationsFormat) || IsFromSameView(sender, e))
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Dropping relations back onto a grid adds nothing; the drop is only marked handled.
        /// </summary>
        public static void DataGridDrop(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private static bool IsFromSameView(object sender, DragEventArgs e)
        {
            var source = e.Data.GetData(DragSourceFormat) as DependencyObject;
            var target = sender as DependencyObject;
            while (target != null)
            {
                if (target == source)
                    return true;
                target = System.Windows.Media.VisualTreeHelper.GetParent(target);
            }
            return false;
        }
    }

    /// <summary>
    /// Makes a dialog window accept drops, so items dragged from the hierarchy tree inside it can
    /// be dropped onto its controls.
    /// </summary>
    public static class DropTargetEnabler
    {
        public static void EnableWindowAsDropTarget(Window window)
        {
            if (window == null)
                return;

            window.AllowDrop = true;
        }
    }
}
