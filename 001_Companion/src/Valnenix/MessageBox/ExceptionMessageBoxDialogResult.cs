namespace Valnenix.MessageBox
{
    /// <summary>
    /// How an <see cref="ExceptionMessageBox"/> was closed.
    /// </summary>
    public enum ExceptionMessageBoxDialogResult
    { None, OK, Cancel }
}
