/*
 * Signature for handlers receiving FileProgressEventArgs along with the sending object.
 */
namespace Valnenix.digiDevice
{
    public delegate void FileProgressEventHandler(object sender, FileProgressEventArgs e);
}
