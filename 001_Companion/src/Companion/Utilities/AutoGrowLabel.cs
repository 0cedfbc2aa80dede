/*
 * Keeps a fixed-width label's height matched to its word-wrapped text. Each text, font or size
 * change measures the text again at the current width and sets Height.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Companion.Utilities
{
    class AutoGrowLabel : Label
    {
        private bool growing;

        public AutoGrowLabel()
        {
            this.AutoSize = false;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            resizeLabel();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            resizeLabel();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            resizeLabel();
        }

        private void resizeLabel()
        {
            // Setting Height raises OnSizeChanged, which calls back in here. This flag stops that
            // re-entry from recursing.
            if (growing)
            {
                return;
            }

            try
            {
                growing = true;
                // An int.MaxValue height leaves only the width as a limit, so the measured height
                // is what the wrapped text needs.
                Size maxSize = new Size(this.Width, int.MaxValue);
                Size preferredSize = TextRenderer.MeasureText(this.Text, this.Font, maxSize, TextFormatFlags.WordBreak);
                this.Height = preferredSize.Height;
            }
            finally
            {
                // Clearing the flag in finally means later changes still resize even if measuring
                // throws.
                growing = false;
            }
        }
    }
}
