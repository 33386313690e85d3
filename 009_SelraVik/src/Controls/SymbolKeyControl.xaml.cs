/*
 * A symbol-key filter row: a label, a text filter and a clear button. Each filter edit raises
 * SymbolKeyFilterChanged through EventUtils, and the button empties the filter text. SymbolKey
 * holds the key passed in through SetLabel.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Editors;
using Utilities;

namespace SelraVik.Controls
{
    public partial class SymbolKeyControl
    {
        public event EventHandler SymbolKeyFilterChanged;

        public string SymbolKey { get; set; }

        public SymbolKeyControl()
        {
            InitializeComponent();
            // On application shutdown, the control drops all subscribers of its filter event.
            EventUtils.OnApplicationShutdown += Shutdown;
        }

        public void SetLabel(string label, string key)
        {
            LblSymbol.Content = label;
            SymbolKey = key;
        }

        private void Shutdown(object sender, EventArgs eventArgs)
        {
            // Setting the event to null removes every handler at once, so no subscriber stays
            // referenced through this control.
            SymbolKeyFilterChanged = null;
        }

        private void DxTeSymbolKeysFilter_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            EventUtils.RaiseEvent(SymbolKeyFilterChanged, typeof (SymbolKeyControl));
        }

        private void BtnSymbolKeysClear_Click(object sender, RoutedEventArgs e)
        {
            DxTeSymbolKeysFilter.Text = string.Empty;
        }
    }
}
