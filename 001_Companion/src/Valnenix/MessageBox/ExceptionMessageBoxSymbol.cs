namespace Valnenix.MessageBox
{
    /// <summary>
    /// The symbol an <see cref="ExceptionMessageBox"/> shows beside the message.
    /// </summary>
    public enum ExceptionMessageBoxSymbol
    { Error, Warning, Information }
}
