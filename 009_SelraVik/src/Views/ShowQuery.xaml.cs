/*
 * Shows a list of generated formula request texts and copies one of them to the clipboard. The
 * view model holds the list and the selected item; the copy handler falls back to the first item
 * when nothing is selected.
 */
using System.Collections.Generic;
using System.Windows;
using SelraVik.Services.Formula;
using SelraVik.ViewModels;

namespace SelraVik.Views
{
    /// <summary>
    /// Interaction logic for ShowQuery.xaml
    /// </summary>
    public partial class ShowQuery : Window
    {
        private ShowQueryViewModel ViewModel;

        /// <summary>
        /// The parameterless constructor is private, so the window is only created with a request
        /// list and its view model.
        /// </summary>
        private ShowQuery() { }

        public ShowQuery(IList<string> formulaRequests)
        {
            InitializeComponent();
            ViewModel = new ShowQueryViewModel(formulaRequests);
            DataContext = ViewModel;
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            // The clipboard is overwritten with an empty string first, so any early return below
            // leaves it empty instead of holding older content.
            Clipboard.SetText("");
            if (ViewModel?.FormulaRequests == null || ViewModel.FormulaRequests.Count <= 0)
                return;

            if (ViewModel.JSQueryItem == null)
            {
                // Falls back to the first request, and the assignment also changes the view
                // model's selection.
                ViewModel.JSQueryItem = ViewModel.FormulaRequests[0];
            }

            if (ViewModel.JSQueryItem == null)
                return;

            string strQuery = ViewModel.JSQueryItem.FormulaRequest;
            if (string.IsNullOrWhiteSpace(strQuery))
                return;
            Clipboard.SetText(strQuery);
        }
    }
}
