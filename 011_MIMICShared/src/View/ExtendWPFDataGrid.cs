/*
 * A DataGrid that returns no automation peer, so UI Automation gets no peer for the grid.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using Microsoft.Windows.Controls;

namespace MIMICShared.View
{
    public class ExtendWPFDataGrid : DataGrid
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return null;
        }
    }
}
