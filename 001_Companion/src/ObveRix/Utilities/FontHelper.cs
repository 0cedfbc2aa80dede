/*
 * Gives a control collection, and every nested control recursively, one 8.25-point font. It uses
 * the first installed family among Segoe UI, Tahoma and Microsoft Sans Serif, and otherwise the
 * generic sans serif.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObveRix.Utilities
{
    internal sealed class FontHelper
    {
        #region Public methods

        public static void UseStandardFont(Control.ControlCollection cc)
        {
            FontFamily fontFamily;
            if (FontFamilyExists("Segoe UI"))
                fontFamily = new FontFamily("Segoe UI");
            else if (FontFamilyExists("Tahoma"))
                fontFamily = new FontFamily("Tahoma");
            else if (FontFamilyExists("Microsoft Sans Serif"))
                fontFamily = new FontFamily("Microsoft Sans Serif");
            else 
                fontFamily = FontFamily.GenericSansSerif;
            using (Font font = new Font(fontFamily, 8.25f, GraphicsUnit.Point))
            {
                foreach (Control ctrl in cc)
                {
                    // Each control gets its own Font built from the template, which keeps its bold
                    // or italic style. The template is disposed when the using block ends.
                    ctrl.Font = new Font(font, ctrl.Font.Style);
                    UseStandardFont(ctrl.Controls);
                }
            }
        }

        #endregion

        #region Private methods

        private static bool FontFamilyExists(string name)
        {
            try
            {
                // The FontFamily constructor throws for a family that is not installed, so
                // reaching the next line means it exists.
                new FontFamily(name).Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        #endregion
    }
}
