/*
 * A SplitContainer that paints a grip of short black horizontal lines on its splitter bar before
 * the base painting runs.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MelnoRa.UI
{
    public class ExtendedSplitContainer : SplitContainer
    {
        private System.ComponentModel.IContainer components;

        public ExtendedSplitContainer() : base()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            // The offsets use only the splitter's width, not its Left, so the 40 px span is
            // centred when the splitter starts at x 0.
            int xCenterStart = (SplitterRectangle.Right - SplitterRectangle.Left)/2 - 20;
            int xCenterEnd = (SplitterRectangle.Right - SplitterRectangle.Left) / 2 + 20;
            int yCenterStart = SplitterRectangle.Top + 2;
            // Lines are drawn every 2 px, starting 2 px below the top and stopping before the last
            // 2 px. With DataUploadForm's 10 px splitter and an 852 px width, four lines run from
            // x 406 to 446 at Top+2, +4, +6 and +8.
            for (int linesDrawn = 0,
                    linesToDraw = SplitterRectangle.Height;
                    linesDrawn < linesToDraw - 2;
                    linesDrawn += 2)
            {
                g.DrawLine(
                    Pens.Black,
                    new Point(xCenterStart,yCenterStart + linesDrawn),
                    new Point(xCenterEnd, yCenterStart + linesDrawn));
            }
            base.OnPaint(pe);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
