/*
 * Two reader kinds: digicard is 0 and PCSC is 1.
 */
namespace Valnenix.digiDevice
{
    public enum CardReaderType { digicard, PCSC }
}
