using System.Drawing;
using System.Windows.Forms;
using Companion.Properties;

namespace Companion
{
    /// <summary>
    /// Shows the battery bitmap with its body filled in proportion to the battery level.
    /// </summary>
    public class BatteryPanel : Panel
    {
        private int batteryLevel;
        private ToolTip toolTip;

        public BatteryPanel()
        {
            DoubleBuffered = true;
        }

        /// <summary>
        /// The battery level in percent, 0..100. Set from the background worker too, so the update is done on the
        /// panel's own thread.
        /// </summary>
        public int BatteryLevel
        {
            get
            {
                return batteryLevel;
            }
            set
            {
                batteryLevel = value;
                if (InvokeRequired)
                    BeginInvoke(new MethodInvoker(UpdateLevel));
                else
                    UpdateLevel();
            }
        }

        /// <summary>
        /// The tool tip that shows the level; null for none.
        /// </summary>
        public ToolTip ToolTip
        {
            get
            {
                return toolTip;
            }
            set
            {
                toolTip = value;
                UpdateLevel();
            }
        }

        private void UpdateLevel()
        {
            if (toolTip != null)
                toolTip.SetToolTip(this, string.Format(Resources.BatteryLevelToolTip, batteryLevel));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Image image = Resources.battery;
            Rectangle bounds = new Rectangle((Width - image.Width) / 2, (Height - image.Height) / 2, image.Width, image.Height);

            // The body is the bitmap less its 4-pixel nub on the right, inside a 2-pixel outline.
            Rectangle fill = new Rectangle(bounds.X + 2, bounds.Y + 3, (bounds.Width - 8) * batteryLevel / 100, bounds.Height - 6);
            using (Brush brush = new SolidBrush(batteryLevel > 20 ? Color.FromArgb(24, 181, 156) : Color.Firebrick))
                e.Graphics.FillRectangle(brush, fill);

            e.Graphics.DrawImage(image, bounds);
        }
    }
}
