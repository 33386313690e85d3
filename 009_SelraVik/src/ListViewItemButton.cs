/*
 * A simple list-view item that lays out a delete button next to a text element in one horizontal
 * row. The text element shows the first value of the bound data item. Clicking the button finds
 * the first item in the owning list whose first value matches that text, ignoring case. It removes
 * that item and passes its third value to the supplied handler. The handler is cleared when the
 * application shutdown event fires.
 */
using System;
using System.Windows.Forms;
using Telerik.WinControls.Layouts;
using Telerik.WinControls.UI;
using Utilities;

namespace SelraVik
{
    public class ListViewItemButton : SimpleListViewVisualItem
    {
        #region Private Members
        private RadButtonElement ButtonElement;
        private LightVisualElement contentElement;
        private StackLayoutPanel stackLayout;

        #endregion
        /// <summary>
        ///     Gets or sets the owner.
        /// </summary>
        /// <value>
        ///     The owner.
        /// </value>
        public RadListView Owner { get; set; }

        /// <summary>
        ///     Gets or sets the BTN click handler.
        /// </summary>
        /// <value>
        ///     The BTN click handler.
        /// </value>
        public EventHandler BtnClickHandler { get; set; }

        public string ContentText
        {
            get { return contentElement.Text; }
        }

        public ListViewItemButton(RadListView owner, EventHandler btnHandler)
        {
            Owner = owner;
            BtnClickHandler = btnHandler;
            // Shutdown, run from this static event, sets the click handler to null so later clicks
            // only remove items.
            EventUtils.OnApplicationShutdown += Shutdown;
        }

        protected override void CreateChildElements()
        {
            base.CreateChildElements();

            stackLayout = new StackLayoutPanel();
            stackLayout.Orientation = Orientation.Horizontal;
            stackLayout.EqualChildrenWidth = false;

            ButtonElement = new RadButtonElement();
            ButtonElement.Image = Properties.Resources.delete;
            ButtonElement.Size = new System.Drawing.Size(30, 20);
            stackLayout.Children.Add(ButtonElement);

            contentElement = new LightVisualElement();
            contentElement.StretchHorizontally = true;
            contentElement.MinSize = new System.Drawing.Size(150, 0);
            contentElement.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            contentElement.Margin = new Padding(10, 0, 0, 0);
            stackLayout.Children.Add(contentElement);

            ButtonElement.Click += ButtonClick;

            Children.Add(stackLayout);
        }

        protected override void SynchronizeProperties()
        {
            base.SynchronizeProperties();

            // The base text is cleared so it does not draw over the layout. The content element
            // shows Data[0] instead, and Convert.ToString gives an empty string for null.
            Text = "";
            contentElement.Text = Convert.ToString(Data[0]);
        }

        protected override Type ThemeEffectiveType
        {
            get { return typeof (SimpleListViewVisualItem); }
        }

        //handler for the ButtonClick
        private void ButtonClick(object sender, EventArgs e)
        {
            foreach (var item in this.Owner.Items)
            {
                var content = item[0] as string;
                // The match is made on displayed text, not on the item itself. So when several
                // items share the same first value, only the first one in the list is removed.
                // Items whose first value is not a string are skipped.
                if (content != null && content.Equals(contentElement.Text, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Read before the item is removed and handed to the handler as the sender; it
                    // is null when the third value is not a string.
                    var obj = item[2] as string;
                    this.Owner.Items.Remove(item);
                    if (BtnClickHandler != null)
                        BtnClickHandler(obj, e);
                    // Leaving at once is needed because the loop is enumerating the collection it
                    // just changed.
                    break;
                }

            }
        }

        private void Shutdown(object sender, EventArgs eventArgs)
        {
            BtnClickHandler = null;
        }
    }
}
