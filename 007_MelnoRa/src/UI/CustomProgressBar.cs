using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelnoRa.UI
{
    /// <summary>
    /// A progress bar painted in its ForeColor (green for a job created, red for a failure),
    /// which the system-drawn bar does not show.
    /// </summary>
    public class CustomProgressBar : ProgressBar
    {
        public CustomProgressBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle bar = ClientRectangle;
            e.Graphics.FillRectangle(SystemBrushes.ControlLightLight, bar);
            bar.Width = (int)(bar.Width * (double)(Value - Minimum) / Math.Max(1, Maximum - Minimum));
            using (var brush = new SolidBrush(ForeColor))
            {
                e.Graphics.FillRectangle(brush, bar);
            }
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }
    }
}
