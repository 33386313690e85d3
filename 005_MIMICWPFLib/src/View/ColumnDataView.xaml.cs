/*
 * Code-behind for a column data preview panel: a list of columns and a preview grid inside an
 * expander. The expander state and the date column width are read from application settings when
 * the control is built. They are saved again when the user expands, collapses or releases the
 * mouse over the grid. Expanding and collapsing also publish an ExpanderStatusEvent through the
 * event aggregator of a ColumnDataViewModel resolved from the Unity container. Choosing a column
 * renames the preview grid's value columns and shows or hides them.
 */
using Unity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataGridLength = Microsoft.Windows.Controls.DataGridLength;
using Microsoft.Windows.Controls;
using MIMICShared.Model;
using MIMICWPFLib.Infrastructure;
using MIMICWPFLib.ViewModel;
using Utilities;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for ColumnDataView.xaml
    /// </summary>
    public partial class ColumnDataView
    {
        public ColumnDataView()
        {
            InitializeComponent();
            // IsExpanded is set after InitializeComponent has wired the handlers. So a saved true
            // raises Expanded, which saves the setting again and publishes the event.
            var swp = new MIMICWPFLib.Properties.Settings();
            ColumnExpander.IsExpanded = swp.ShowColumnData;
            dateColumn.Width = new DataGridLength(swp.DateColumnWidth);
        }

        public ColumnDataViewModel ColumnDataPreview
        {
            // The view model is resolved from the container on each access, not cached.
            get { return UnityUtils.UnityContainer.Resolve<ColumnDataViewModel>(); }
        }

        private void ColumnListDgSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (columnlistdg.SelectedItem == null)
                return;

            relCol column = (relCol) columnlistdg.SelectedItem;
            if (column == null) return;

            string columnHeader = column.cName;
            // The comparison ignores case, so "Bar" or "BAR" also gives four columns titled Open,
            // High, Low and Close. Any other name uses one column titled with that name and hides
            // the other three.
            if (columnHeader.ToLowerInvariant().Equals("bar"))
            {
                dgColumn.Header = "Open";
                dgColumn1.Header = "High";
                dgColumn2.Header = "Low";
                dgColumn3.Header = "Close";
                dgColumn1.Visibility = Visibility.Visible;
                dgColumn2.Visibility = Visibility.Visible;
                dgColumn3.Visibility = Visibility.Visible;
            }
            else
            {
                dgColumn.Header = columnHeader;
                dgColumn1.Visibility = Visibility.Hidden;
                dgColumn2.Visibility = Visibility.Hidden;
                dgColumn3.Visibility = Visibility.Hidden;
            }
            columnlistdg.ScrollIntoView(columnlistdg.SelectedItem);
            columnlistdg.UpdateLayout();
        }

        private void ExpandedEvent(object sender, RoutedEventArgs e)
        {
            // A fresh Settings instance is set and saved. CollapsedEvent does the same with false,
            // so the next constructor restores the last state.
            var swp= new MIMICWPFLib.Properties.Settings {ShowColumnData = true};
            swp.Save();
            ColumnDataPreview.EventAggregator.GetEvent<ExpanderStatusEvent>().Publish(true);
        }

        private void CollapsedEvent(object sender, RoutedEventArgs e)
        {
            var swp = new MIMICWPFLib.Properties.Settings {ShowColumnData = false};
            swp.Save();
            ColumnDataPreview.EventAggregator.GetEvent<ExpanderStatusEvent>().Publish(false);
        }

        void DGMouseUpEvent(object sender, MouseButtonEventArgs e)
        {
            // Runs on each mouse-up in the preview grid, so a width changed by dragging the column
            // edge is stored and applied by the constructor next time.
            var swp = new MIMICWPFLib.Properties.Settings {DateColumnWidth = dateColumn.ActualWidth};
            swp.Save();
        }
    }
}
