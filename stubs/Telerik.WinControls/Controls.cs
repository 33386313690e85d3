// Stand-in for Telerik.WinControls (Telerik UI for WinForms): the simple Rad controls, built on the WinForms ones.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI.Data;

namespace Telerik.WinControls.UI
{
    public class RadButton : Button, ISupportInitialize
    {
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadLabel : Label, ISupportInitialize
    {
        public RadLabel() { AutoSize = true; }
        // sized to its content: the text, and the image beside it
        public override Size GetPreferredSize(Size proposedSize)
        {
            var size = base.GetPreferredSize(proposedSize);
            return Image == null ? size : new Size(Math.Max(size.Width, Image.Width + Padding.Horizontal), Math.Max(size.Height, Image.Height + Padding.Vertical));
        }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadCheckBox : CheckBox, ISupportInitialize
    {
        public ToggleState ToggleState
        {
            get => CheckState == CheckState.Checked ? ToggleState.On : CheckState == CheckState.Indeterminate ? ToggleState.Indeterminate : ToggleState.Off;
            set => CheckState = value == ToggleState.On ? CheckState.Checked : value == ToggleState.Indeterminate ? CheckState.Indeterminate : CheckState.Unchecked;
        }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadGroupBox : GroupBox, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public string HeaderText { get => Text; set => Text = value; }
        public Padding HeaderMargin { get; set; }
        public int HeaderImageIndex { get; set; } = -1;
        public string HeaderImageKey { get; set; } = "";
        public int FooterImageIndex { get; set; } = -1;
        public string FooterImageKey { get; set; } = "";
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>A horizontal line across the middle of the control.</summary>
    public class RadSeparator : Control, ISupportInitialize
    {
        public Point ShadowOffset { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int y = ClientSize.Height / 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, y, ClientSize.Width, y);
            e.Graphics.DrawLine(SystemPens.ControlLightLight, ShadowOffset.X, y + 1 + ShadowOffset.Y, ClientSize.Width, y + 1 + ShadowOffset.Y);
        }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>A progress bar that runs as a marquee between StartWaiting and StopWaiting.</summary>
    public class RadWaitingBar : ProgressBar, ISupportInitialize
    {
        public Size WaitingIndicatorSize { get; set; }

        public void StartWaiting() { Style = ProgressBarStyle.Marquee; MarqueeAnimationSpeed = 30; }
        public void StopWaiting() { Style = ProgressBarStyle.Blocks; Value = Minimum; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadDateTimePicker : DateTimePicker, ISupportInitialize
    {
        /// <summary>Dates below what the WinForms picker can show are raised to its lowest date.</summary>
        public new DateTime MinDate
        {
            get => base.MinDate;
            set => base.MinDate = value < MinimumDateTime ? MinimumDateTime : value;
        }
        public new DateTime MaxDate
        {
            get => base.MaxDate;
            set => base.MaxDate = value > MaximumDateTime ? MaximumDateTime : value;
        }
        public DateTime NullDate { get; set; }
        public DateTime? NullableValue
        {
            get => Value == NullDate ? (DateTime?)null : Value;
            set => Value = value ?? NullDate;
        }
        /// <summary>Sets the value from a date text; text that is no date in the current culture leaves the value as it is.</summary>
        public override string Text
        {
            get => base.Text;
            set { if (DateTime.TryParse(value, out var date)) Value = date; }
        }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>A panel whose PanelContainer holds the scrolled child controls.</summary>
    public class RadScrollablePanel : Panel, ISupportInitialize
    {
        public RadScrollablePanel()
        {
            PanelContainer = new RadScrollablePanelContainer { AutoScroll = true, Dock = DockStyle.Fill, Name = "PanelContainer" };
            Controls.Add(PanelContainer);
        }
        public RadScrollablePanelContainer PanelContainer { get; }
        public RootRadElement RootElement { get; } = new RootRadElement();
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadScrollablePanelContainer : Panel { }

    public class RadDropDownListElement : RadElement
    {
        private AutoCompleteSuggestHelper _suggest;
        internal ComboBox Owner;

        /// <summary>The drop-down list is at least this wide.</summary>
        public Size DropDownMinSize
        {
            get => _minSize;
            set { _minSize = value; if (Owner != null) Owner.DropDownWidth = Math.Max(Owner.Width, value.Width); }
        }
        private Size _minSize;
        public AutoCompleteSuggestHelper AutoCompleteSuggest => _suggest ?? (_suggest = new AutoCompleteSuggestHelper());
    }

    public class AutoCompleteSuggestHelper
    {
        public RadDropDownListElement DropDownList { get; } = new RadDropDownListElement();
    }

    /// <summary>A combo box that reports selection changes with the new position, and takes any enumerable as its data source.</summary>
    public class RadDropDownList : ComboBox, ISupportInitialize
    {
        private object _dataSource;

        public RadDropDownList()
        {
            BindingContext = new BindingContext();
            DropDownListElement = new RadDropDownListElement { Owner = this };
        }

        public RadDropDownListElement DropDownListElement { get; }
        public bool DropDownAnimationEnabled { get; set; }
        public bool ShowImageInEditorArea { get; set; }
        public int DefaultItemsCountInDropDown { get; set; } = 6;

        public new RadDropDownStyle DropDownStyle
        {
            get => base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown;
            set => base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
        }

        public new object DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                base.DataSource = value == null || value is IList || value is IListSource ? value : ((IEnumerable)value).Cast<object>().ToList();
            }
        }

        public new event PositionChangedEventHandler SelectedIndexChanged;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedIndexChanged?.Invoke(this, new PositionChangedEventArgs(SelectedIndex));
        }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadPopupClosedEventArgs : EventArgs { }

    /// <summary>A combo box whose drop-down opening and closing reach OnDropDownOpened and OnDropDownClosed.</summary>
    public class RadMultiColumnComboBox : ComboBox, ISupportInitialize
    {
        protected override void OnDropDown(EventArgs e) { base.OnDropDown(e); OnDropDownOpened(e); }
        protected override void OnDropDownClosed(EventArgs e) => OnDropDownClosed(new RadPopupClosedEventArgs());
        protected virtual void OnDropDownOpened(EventArgs e) { }
        protected virtual void OnDropDownClosed(RadPopupClosedEventArgs e) => base.OnDropDownClosed(e);
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
