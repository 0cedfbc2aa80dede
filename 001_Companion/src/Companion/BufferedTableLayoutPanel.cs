/*
 * Table layout panel that draws double-buffered to reduce flicker when it repaints.
 */
using System.Windows.Forms;

namespace Companion
{
    internal class BufferedTableLayoutPanel : TableLayoutPanel
    {
        public BufferedTableLayoutPanel()
        {
            DoubleBuffered = true;
        }
    }
}
