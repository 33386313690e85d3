// Stand-in for Excel-DNA's ribbon support (ExcelDna.Integration.CustomUI): ExcelRibbon, IRibbonControl, IRibbonUI.
using System;

namespace ExcelDna.Integration.CustomUI
{
    /// <summary>The control whose callback is called: its id and tag from the ribbon XML.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
    }

    /// <summary>The loaded ribbon, handed to the onLoad callback; invalidating makes the host ask the callbacks again.</summary>
    public interface IRibbonUI
    {
        void InvalidateControl(string controlID);
    }

    /// <summary>Base of an add-in's ribbon: the host asks GetCustomUI for the ribbon XML and calls the callbacks it names on this object.</summary>
    public class ExcelRibbon
    {
        public virtual string GetCustomUI(string RibbonID)
        {
            return null;
        }

        public virtual void OnBeginShutdown(ref Array custom) { }
    }
}
