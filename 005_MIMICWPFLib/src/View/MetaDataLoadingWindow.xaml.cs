/*
 * Wait window that closes itself with DialogResult true once its BasketViewModel DataContext
 * raises ItemsReady with a true value. The button closes it with false instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using MIMICWPFLib.ViewModel;

namespace MIMICWPFLib.View
{
    /// <summary>
    /// Interaction logic for MetaDataLoadingWindow.xaml
    /// </summary>
    public partial class MetaDataLoadingWindow : Window
    {
        
        public MetaDataLoadingWindow()
        {
            
            InitializeComponent();            

             
        }

        private BasketViewModel BasketViewModel
        {
            get
            {
                return DataContext as BasketViewModel;
            }
        }

        /// <summary>
        /// Subscribes to the new BasketViewModel whenever the DataContext changes. A DataContext of
        /// any other type gets no subscription.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var basketModel = this.BasketViewModel;
            if (basketModel != null)
            {
                basketModel.PropertyChanged += this.basketModel_PropertyChanged;
            }
        }

        void basketModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property notifications, and ItemsReady going false, are ignored. The handler
            // unsubscribes before closing so later notifications no longer reach this window.
            if (e.PropertyName.Equals("ItemsReady"))
            {
                if (BasketViewModel.ItemsReady)
                {
                    BasketViewModel.PropertyChanged -= this.basketModel_PropertyChanged;
                    this.DialogResult = true;
                }
                
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
