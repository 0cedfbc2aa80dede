/*
 * Draws a bar 9 pixels high: a filled rectangle whose width is Percent of the panel width, inside
 * a border that spans the panel. Setting Percent triggers a repaint through Invalidate.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Companion
{
    class ProgressPanel : Panel
    {
        private int _percent;

        public ProgressPanel()
        {
            // Double buffering keeps the frequent repaints from Percent changes from flickering.
            DoubleBuffered = true;
            BorderColor = SystemColors.ControlText;
            FillColor = SystemColors.Highlight;
        }

        public int Percent
        {
            get
            {
                return _percent;
            }
            set
            {
                _percent = value;
                Invalidate();
            }
        }

        public Color BorderColor { get; set; }

        public Color FillColor { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Width - 1 keeps the right border line inside the panel, because DrawRectangle covers
            // one pixel past its size.
            var backRect = new Rectangle(new Point(0, 0), new Size(Width - 1, 9));
            // Example: Percent 25 on a 200-pixel panel fills (int)(0.25 * 200) = 50 pixels.
            var foreRect = new Rectangle(new Point(0, 0), new Size((int)((Percent / 100f) * Width), 9));

            using (Brush brush = new SolidBrush(FillColor))
            {
                e.Graphics.FillRectangle(brush, foreRect);
            }

            using (Pen pen = new Pen(BorderColor))
            {
                e.Graphics.DrawRectangle(pen, backRect);
            }
        }
    }
}
