/*
 * Code-behind for a basket user control that passes its work to a BasketViewModel taken from its
 * DataContext. Context-menu clicks send the grid's current selection to the view model for editing
 * or removal. A button opens a modal options window bound to the view model's curve/surface
 * settings. Selection changes keep the newest selected row in view.
 */
using System.Windows;
using System.Windows.Controls;
using MIMICWPFLib.ViewModel;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for BasketViewForCS.xaml
    /// </summary>
    public partial class BasketViewForCS
    {
        /// <summary>
        /// <BasketViewForCS> constructor 
        /// </BasketViewForCS>
        public BasketViewForCS()
        {
            InitializeComponent();
        }
        /// <summary>
        /// <Show Create Curve/Surface Dialog> event handler 
        /// </Show Create Curve/Surface Dialog>
        private void ShowCreateCurve(object sender, RoutedEventArgs e)
        {
            // The options window is owned by the hosting window and centred on it. ShowDialog
            // blocks until the window closes.
            var boption = new CurveSurfaceOptions()
            {
                DataContext = ViewModel.CurveSurfaceSettings,
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            var flag = boption.ShowDialog();
            if (flag != null)
            {
                var b = (bool) flag;
            }
        }        

        /// <summary>
        /// <EditClick> event handler 
        /// </EditClick>
        protected void EditClick(object sender, RoutedEventArgs e)
        {
            // The selection goes to EditExecute, then InitCommonValues runs, and only then does
            // the dialog open. The dialog is bound to RelInfoConfigViewModel, so it starts from
            // whatever those two calls leave in place.
            ViewModel.EditExecute(basketDG.SelectedItems);
            ViewModel.RelInfoConfigViewModel.InitCommonValues();

            var bpage = new RelInfoConfig()
            {
                DataContext = ViewModel.RelInfoConfigViewModel,
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            bpage.ShowDialog();
        }

        /// <summary>
        /// <DeleteClick> event handler 
        /// </DeleteClick>
        protected void DeleteClick(object sender, RoutedEventArgs e)
        {
            ViewModel.OnRemoveUI(basketDG.SelectedItems);
        }

        protected void BasketDgSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            // Only newly added items count here. If three rows are added, the third is scrolled
            // to; a deselection alone does nothing. UpdateLayout applies the scroll at once.
            if (e.AddedItems.Count > 0)
            {
                basketDG.ScrollIntoView(e.AddedItems[e.AddedItems.Count - 1]);
                basketDG.UpdateLayout();

            }

        }

        /// <ViewModel> accessor 
        /// </ViewModel>
        protected BasketViewModel ViewModel
        {
            // The `as` cast gives null when DataContext is not a BasketViewModel, so every handler
            // needs that view model set before it runs.
            get { return DataContext as BasketViewModel; }
        }

        
    }
}
