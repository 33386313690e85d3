/*
 * A detail-view cell that shows an image button instead of text. Clicking the button removes this
 * cell's row from the list view that owns it. The cell is reused only for the column it was built
 * for.
 */
using System;
using Telerik.WinControls.UI;

namespace SelraVik
{
    public class ButtonCellElement : DetailListViewDataCellElement
    {
        RadButtonElement button;
        ListViewDetailColumn buttonColumn;

        public ButtonCellElement(DetailListViewVisualItem owner, ListViewDetailColumn column)
            : base(owner, column)
        {
            this.buttonColumn = column;
        }

        /// <summary>
        /// Reuse is limited to the exact column object passed to the constructor, so this button
        /// cell is never recycled into another column.
        /// </summary>
        public override bool IsCompatible(ListViewDetailColumn data, object context)
        {
            if (data != this.buttonColumn)
            {
                return false;
            }

            return base.IsCompatible(data, context);
        }

        protected override void CreateChildElements()
        {
            base.CreateChildElements();

            this.button = new RadButtonElement();
            this.button.Image = Properties.Resources.TrashCan;
            this.button.Size = new System.Drawing.Size(20, 20);
            this.button.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.button.Click += new EventHandler(this.button_Click);
            this.Children.Add(this.button);
        }

        public override void Synchronize()
        {
            base.Synchronize();

            // Cleared after the base copies in the cell value, so only the button shows.
            this.Text = "";
        }

        private void button_Click(object sender, EventArgs e)
        {
            this.Row.Owner.Items.Remove(this.Row);
        }
    }
}
