/*
 * Drives a DevExpress lookup combo box with a grid popup that filters a sorted search list while
 * the user types. The chosen or typed text is sent, upper-cased, to
 * SearchViewModel.GoClickedCommand. A 10 ms timer polls cb.AutoSearchText; each tick stops the
 * timer, runs SearchData and restarts it, so polling goes on until focus is lost, Return is
 * pressed or Go is clicked. _previousText and _currentText are shared by every handler: a search
 * runs only when the trimmed text changes, and picking a row overwrites _currentText with that
 * row's Relation. The search button opens its context menu below itself on a left click of its
 * drop-down part, not on a right click.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using MIMICShared;
using MIMICShared.Model;
using MIMICWPFLib.Model;
using MIMICWPFLib.ViewModel;
using Timer = System.Windows.Forms.Timer;

namespace MIMICWPFLib.View
{
    public partial class SearchView : UserControl
    {
        /// <summary>
        /// A Windows Forms timer ticks on the thread that created it, so TimerTick can touch cb
        /// directly.
        /// </summary>
        private readonly Timer _timer = new Timer();
        /// <summary>
        /// Last text a search, selection or Go has been handled for; SearchData compares against it
        /// to skip repeated searches.
        /// </summary>
        string _previousText;
        string _currentText;

        public SearchView()
        {
            InitializeComponent();
            _timer.Tick += TimerTick;
            _timer.Interval = 10 /* milliseconds */;

            cb.LostFocus += CbLostFocus;
            cb.KeyUp += CbKeyUp;
            cb.SelectedIndexChanged += CbSelectedIndexChanged;
            cb.TextInput += CbTextInput;
            cb.AutoPopulateColumns = false;
            // The combo box starts with the full sorted list; SearchData swaps in filtered lists
            // and falls back to this one.
            cb.ItemsSource = Helper.GetSortedSearchList();
            SetGridColumns();
            cb.ValidateOnTextInput = false;
            cb.FilterCondition = DevExpress.Data.Filtering.FilterCondition.Contains;
            cb.PopupMinHeight = 200;
            cb.PopupMinWidth = 400;
        }

        void CbTextInput(object sender, TextCompositionEventArgs e)
        {
            _currentText = cb.Text;
        }

        void CbSelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Only picking a real row replaces the typed text with the row's Relation; the reset
            // to -1 in SetCBText yields no item, so it changes nothing.
            var item = cb.SelectedItem as RelationItem4AutoSearch;
            if (item != null)
            {
                _previousText = _currentText;
                _currentText = item.Relation;
                SetCBText();
            }
        }

        void CbLostFocus(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
        }

        void CbKeyUp(object sender, KeyEventArgs e)
        {
            // Each key release restarts the 10 ms countdown, so polling resumes after the key.
            _timer.Stop();

            if (e.Key == Key.Return)
            {
                // Return commits the text: it is written back, fully selected so the next
                // keystroke replaces it, and searched at once, with the timer left stopped.
                SetCBText();
                cb.SelectionStart = 0;
                cb.SelectionLength = cb.Text.Length;
                GoButtonClicked(sender, null);
                return;
            }
            _timer.Start();
        }
        void SetCBText()
        {
            // The handler is detached while the selection is cleared, so this change does not
            // re-enter CbSelectedIndexChanged.
            cb.SelectedIndexChanged -= CbSelectedIndexChanged;
            cb.SelectedIndex = -1; 
            cb.Text = _currentText;
            cb.SelectedIndexChanged += CbSelectedIndexChanged;
        }

        void SetGridColumns()
        {
            // Don't appear to be able to do this via xaml directly
            // Remove columns
            var gc = (GridControl)cb.GetGridControl();
            // If the popup grid or its column collection is not available, the columns are left
            // unchanged.
            if (gc == null || gc.Columns == null)
                return;

            gc.Columns.Clear();
            cb.ShowBorder = false;
            // Add columns
            var col = new GridColumn { Header = "Symbol", FieldName = "Relation" };
            gc.Columns.Add(col);
            col = new GridColumn { Header = "Description", FieldName = "Description" };
            gc.Columns.Add(col);
        }

        private void TimerTick(object sender, EventArgs e)
        {
            SearchData();
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(cb);
            // These hooks are added on Load because SearchMenuItem walks the button's visual tree,
            // which only exists once the template is applied.
            searchButton.ContextMenuOpening += SearchButtonContextMenuOpening;
            SearchMenuItem.PreviewMouseLeftButtonUp += MPreviewMouseLeftButtonUp;
        }

        public MenuItem SearchMenuItem
        {
            get
            {
                // Finds the element named DropDownButton under the button's first visual child;
                // the result is null if none is found.
                var child = VisualTreeHelper.GetChild(searchButton, 0);

                var menu = LogicalTreeHelper.FindLogicalNode(child, "DropDownButton") as MenuItem;
                return menu;
            }
        }

        private void SearchButtonContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // A right-click opening is cancelled, so the menu opens only through ShowContextMenu.
            searchButton.ContextMenu.IsOpen = false;
            e.Handled = true;
        }

        private void MPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowContextMenu();
        }

        private void ShowContextMenu()
        {
            if (searchButton.ContextMenu != null)
            {
                // Anchors the menu directly under the button before opening it.
                searchButton.ContextMenu.PlacementTarget = searchButton;
                searchButton.ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenuService.SetPlacement(searchButton, PlacementMode.Bottom);
                searchButton.ContextMenu.IsOpen = true;
            }
        }

        private void GoButtonClicked(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            // A selected row takes priority over typed text, and its Relation becomes the search
            // text; without a row, non-empty typed text is sent; with neither, nothing runs.
            if (cb.SelectedItem != null)
            {
                var item = cb.SelectedItem as RelationItem4AutoSearch;
                if (item != null)
                {
                    _previousText = _currentText;
                    _currentText = item.Relation;
                    var sp = new SearchParameter();
                    // The text is upper-cased before it reaches the view model, so "abc" is sent
                    // as "ABC".
                    sp.Text = _currentText.ToUpper();
                    ViewModel.GoClickedCommand.Execute(sp);
                }
            }
            else if (!string.IsNullOrEmpty(_currentText))
            {
                _previousText = _currentText;
                var sp = new SearchParameter();
                sp.Text = _currentText.ToUpper();
                ViewModel.GoClickedCommand.Execute(sp);
            }
        }

        private void StartTimer()
        {
            if (!_timer.Enabled)
                _timer.Start();
        }

        private void SearchData()
        {
            _timer.Stop();
            _currentText = cb.AutoSearchText.Trim();
            // Searches only on new non-empty text. With previous "AB", current "ab" is skipped as
            // a case-insensitive match, while "ABC" runs. With no previous text, any non-empty
            // text runs. Empty current text never triggers a search.
            if ((!string.IsNullOrEmpty(_currentText) && !string.IsNullOrEmpty(_previousText)
                && !_currentText.Equals(_previousText, StringComparison.CurrentCultureIgnoreCase)) ||
               (string.IsNullOrEmpty(_previousText) && !string.IsNullOrEmpty(_currentText)))
            {
                _previousText = _currentText;
                ViewModel.SearchText = _currentText;

                var newSource = Helper.SortedFilteredList(_currentText);
                // When there are matches, the popup opens on the filtered list; when there are
                // none, the full list is restored and the popup is closed.
                if (newSource != null && newSource.Any())
                {
                    cb.ItemsSource = newSource;
                    cb.ShowPopup();
                }
                else
                {
                    _previousText = _currentText;
                    cb.ItemsSource = Helper.GetSortedSearchList();
                    cb.IsPopupOpen = false;
                }
            }
            else
            {
                _previousText = _currentText;
            }
            // Restarting here keeps polling on every tick until a handler stops the timer.
            StartTimer();
        }

        private void SetSelectionStartForText()
        {
            string text = cb.Text;
            cb.SelectionLength = 0;
            cb.SelectionStart = text.Length;
        }

        protected SearchViewModel ViewModel
        {
            get
            {
                return DataContext as SearchViewModel;
            }
        }
    }
}
