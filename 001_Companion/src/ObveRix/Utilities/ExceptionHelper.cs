/*
 * Shows exceptions in an ExceptionMessageBox that is owned by the active form when there is one.
 */
using System.Windows.Forms;
using Valnenix.MessageBox;

namespace ObveRix.Utilities
{
    internal sealed class ExceptionHelper
    {
        #region Public methods

        public static ExceptionMessageBoxDialogResult ShowException(System.Exception ex)
        {
            // Clears the wait cursor so the dialog is not shown under a busy pointer.
            Application.UseWaitCursor = false;
            ExceptionMessageBox dlg = new ExceptionMessageBox(ex);
            // ActiveForm is null when no form of this application has focus, so the dialog then
            // opens without an owner.
            Form topForm = Form.ActiveForm;
            if (topForm != null)
                return dlg.Show(topForm);
            else
                return dlg.Show(null);
        }

        public static void ShowExceptionInfo(System.Exception ex)
        {
            ExceptionMessageBox dlg = new ExceptionMessageBox(ex);
            // Leaves the wait cursor unchanged and discards the dialog result.
            dlg.Symbol = ExceptionMessageBoxSymbol.Information;
            Form topForm = Form.ActiveForm;
            if (topForm != null)
                dlg.Show(topForm);
            else
                dlg.Show(null);
        }

        #endregion
    }
}
