/*
 * Configuration dialog for a RelInfoConfigViewModel. A single click on an editable grid cell
 * focuses it and selects either the cell or its row. Apply All copies the four common combobox
 * choices into the view model. OK calls Handle_Close and then closes with true, while Cancel
 * closes with false.
 */
using System.Windows;
using Microsoft.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for RelInfoConfig.xaml
    /// </summary>
    public partial class RelInfoConfig : Window
    {
        public RelInfoConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handle clicking a DataGrid cell
        /// Will set the focus on the Cell and select the Cell or the Row, depending on the SelectionUnit and Input Source
        /// (mouse or keyboard)
        /// </summary>
        private void DataGridCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell dataGridCell = sender as DataGridCell;
            // Cells that are editing or read-only are left to the grid's default mouse handling.
            if (dataGridCell != null && !dataGridCell.IsEditing && !dataGridCell.IsReadOnly)
            {

                if (!dataGridCell.IsFocused)
                {
                    dataGridCell.Focus();
                }

                // The grid's SelectionUnit decides what gets selected. FullRow selects the
                // containing row, and any other unit selects the single cell.
                DataGrid dataGrid = FindVisualParent<DataGrid>(dataGridCell);
                if (dataGrid != null)
                {
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!dataGridCell.IsSelected)
                        {
                            dataGridCell.IsSelected = true;
                        }
                    }
                    else
                    {
                        DataGridRow dataGridRow = FindVisualParent<DataGridRow>(dataGridCell);
                        if (dataGridRow != null && !dataGridRow.IsSelected)
                        {
                            dataGridRow.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree starting with the element itself. The element is returned
        /// directly when it is already a T, and null comes back when no ancestor matches.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                // A visual parent that is not a UIElement ends the walk, just as reaching the root
                // does.
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        private void ApplyAllClick(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as ViewModel.RelInfoConfigViewModel;
            if (vm != null)
            {
                // A selection whose SelectedValue is not a string is written as null.
                vm.SelectedCommonColumn = this.commonColumn.SelectedValue as string;
                vm.SelectedCommonTimeUnit = this.commonTimeUnit.SelectedValue as string;
                vm.SelectedCommonCurr = this.commonCurr.SelectedValue as string;
                vm.SelectedCommonUOM = this.commonUOM.SelectedValue as string;
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as ViewModel.RelInfoConfigViewModel;
            if (vm != null)
            {
                // Handle_Close runs before the dialog result is set. The dialog still closes with
                // true when no view model is attached.
                vm.Handle_Close();
            }

            this.DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
