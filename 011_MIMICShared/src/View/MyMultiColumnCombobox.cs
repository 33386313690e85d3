/*
 * Keeps a public flag that reports whether the combo box's drop-down is closed, updated by the
 * open and close overrides.
 */
using System;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Data;
using Telerik.WinControls;

namespace MIMICShared.View
{
    public class MyMultiColumnCombobox : RadMultiColumnComboBox
    {
        public bool IsDropDownClosed = false;

        protected override void OnDropDownClosed(RadPopupClosedEventArgs e)
        {                               
            // Set before the base call, so anything it triggers reads the new state.
            IsDropDownClosed = true;
            base.OnDropDownClosed(e);
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            IsDropDownClosed = false;
            base.OnDropDownOpened(e);
        }
    }
}
