/*
 * Internal callback taking no arguments and returning a byte array.
 */
namespace Valnenix.digiDevice
{
    internal delegate byte[] CardReaderIdentityRefresh();
}
