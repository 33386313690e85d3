/*
 * Code-behind for a WPF user control that lists FavoriteSymbol rows of a profile in a DevExpress
 * grid and passes its open button click to the view model. ViewModel is read from DataContext on
 * every access, so it follows DataContext changes.
 */
using DevExpress.Xpf.Grid;
using SelraVik.Models;
using SelraVik.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraVik.Controls
{
    public partial class ProfileSymbolListControl : UserControl
    {
        SelraVik.ViewModels.ProfileSymbolListControlViewModel ViewModel
        {
            get { return DataContext as SelraVik.ViewModels.ProfileSymbolListControlViewModel; }
        }
        public ProfileSymbolListControl()
        {
            InitializeComponent();
        }

        FavoriteSymbol GetFocusedRow(GridControl grid)
        {
            return grid.SelectedItem as FavoriteSymbol;
        }

        private void TableView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            { return; }

            //the selected cell can be null
            var hitElement = this.gridControlFavorite.View.GetColumnByMouseEventArgs(e);
            if (hitElement == null) { return; }

            var view = sender as TableView;
            if (view == null) { return; }

            var symbol = GetFocusedRow(view.Grid);
            if (symbol == null) { return; }

            // The click is consumed only when it hits a column and the grid's selected item is a
            // FavoriteSymbol. Clicks on empty space or with no such selection continue as usual.
            e.Handled = true;
        }

        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // ApplyProfileData runs on whichever view model DataContext holds at the moment of the
            // click.
            this.ViewModel.ApplyProfileData();
        }
    }
}
