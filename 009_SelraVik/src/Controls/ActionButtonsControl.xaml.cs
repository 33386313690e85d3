using System;
using System.Windows;
using System.Windows.Controls;
using Utilities;

namespace SelraVik.Controls
{
    /// <summary>
    /// Interaction logic for ActionButtonsControl.xaml
    /// </summary>
    public partial class ActionButtonsControl
    {
        public ActionButtonsControl()
        {
            InitializeComponent();
            // Subscribes to a shutdown event that is never unsubscribed here, so this instance
            // stays reachable until shutdown clears its listeners.
            EventUtils.OnApplicationShutdown += Shutdown;
        }

        /// <summary>
        /// Event handler when Basket Setting is clicked
        /// </summary>
        public event EventHandler BasketSettingsButtonClicked;

        /// <summary>
        /// Event handler when Formula is clicked
        /// </summary>
        public event EventHandler FormulaButtonClicked;

        /// <summary>
        /// Event handler when Clear is clicked
        /// </summary>
        public event EventHandler ClearButtonClicked;

        /// <summary>
        /// Event handler when Submit is clicked
        /// </summary>
        public event EventHandler SubmitButtonClicked;

        /// <summary>
        /// Event handler when Show Query is clicked
        /// </summary>
        public event EventHandler ShowQueryButtonClicked;


        /// <summary>
        /// Event handler when Data Profile button is clicked
        /// </summary>
        public event EventHandler DataProfileButtonClicked;

        /// <summary>
        /// Event handler when Data Profile save button is clicked
        /// </summary>
        public event EventHandler DataProfileSaveButtonClicked;

        /// <summary>
        /// Kept empty; cleanup of handlers happens on application shutdown instead.
        /// </summary>
        public void ProcessClose()
        {
        }

        /// <summary>
        /// BtnSave is not in this list, so it stays enabled whatever is passed.
        /// </summary>
        public void SetButtonsEnabled(bool enabled)
        {
            BtnFormula.IsEnabled = enabled;
            BtnBasketSettings.IsEnabled = enabled;
            BtnShowQuery.IsEnabled = enabled;
            BtnSaveAs.IsEnabled = enabled;
            BtnClear.IsEnabled = enabled;
            BtnSubmit.IsEnabled = enabled;
        }

        /// <summary>
        /// Drops every subscriber so handlers on other objects are no longer called once shutdown
        /// is signalled.
        /// </summary>
        private void Shutdown(object sender, EventArgs eventArgs)
        {
            BasketSettingsButtonClicked = null;
            FormulaButtonClicked = null;
            ClearButtonClicked = null;
            SubmitButtonClicked = null;
            ShowQueryButtonClicked = null;
            DataProfileButtonClicked = null;
            DataProfileSaveButtonClicked = null;
        }

        private void BtnBasketSettings_Click(object sender, RoutedEventArgs e)
        {
            EventUtils.RaiseEvent(BasketSettingsButtonClicked, typeof(ActionButtonsControl));
        }

        /// <summary>
        /// Buttons are disabled before raising, so a handler must call SetButtonsEnabled(true)
        /// afterwards or they stay disabled.
        /// </summary>
        private void BtnFormula_OnClick(object sender, RoutedEventArgs e)
        {
            SetButtonsEnabled(false);
            EventUtils.RaiseEvent(FormulaButtonClicked, typeof(ActionButtonsControl));
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            EventUtils.RaiseEvent(ClearButtonClicked, typeof(ActionButtonsControl));
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            EventUtils.RaiseEvent(SubmitButtonClicked, typeof(ActionButtonsControl));
        }

        private void BtnShowQuery_Click(object sender, RoutedEventArgs e)
        {
            EventUtils.RaiseEvent(ShowQueryButtonClicked, typeof(ActionButtonsControl));
        }

        /// <summary>
        /// Labelled Save As but raises DataProfileButtonClicked; like Formula, it disables buttons
        /// that the handler must re-enable.
        /// </summary>
        private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            SetButtonsEnabled(false);
            EventUtils.RaiseEvent(DataProfileButtonClicked, typeof(ActionButtonsControl));
        }

        /// <summary>
        /// Raises the save event without disabling anything, unlike Save As.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            EventUtils.RaiseEvent(DataProfileSaveButtonClicked, typeof(ActionButtonsControl));
        }
    }
}
