// Stand-in for Telerik.WinControls (Telerik UI for WinForms): the element tree, enums and event types the project uses.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    /// <summary>A node of a control's element tree; CreateChildElements runs when the element is made, as the subclasses expect.</summary>
    public class RadElement
    {
        public RadElement()
        {
            CreateChildElements();
        }

        public RadElementCollection Children { get; } = new RadElementCollection();
        public Size Size { get; set; }
        public Size MinSize { get; set; }
        public Padding Margin { get; set; }
        public Padding Padding { get; set; }
        public bool StretchHorizontally { get; set; }
        public event EventHandler Click;

        protected virtual void CreateChildElements() { }
    }

    public class RootRadElement : RadElement { }

    public class RadElementCollection : Collection<RadElement> { }

    public enum RadDropDownStyle { DropDown, DropDownList }
}

namespace Telerik.WinControls.Enumerations
{
    public enum ToggleState { Off, On, Indeterminate }
}

namespace Telerik.WinControls.Layouts
{
    public class StackLayoutPanel : RadElement
    {
        public Orientation Orientation { get; set; }
        public bool EqualChildrenWidth { get; set; }
    }
}

namespace Telerik.WinControls.UI.Data
{
    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int position) { Position = position; }
        public int Position { get; }
    }

    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
}

namespace Telerik.WinControls.UI
{
    public class LightVisualElement : RadElement
    {
        public string Text { get; set; } = "";
        public Image Image { get; set; }
        public ContentAlignment TextAlignment { get; set; } = ContentAlignment.MiddleLeft;
    }

    public class RadButtonElement : LightVisualElement { }
}
