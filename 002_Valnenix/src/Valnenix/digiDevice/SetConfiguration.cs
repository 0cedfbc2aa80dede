/*
 * Internal callback handing over configuration data as a byte array.
 */
namespace Valnenix.digiDevice
{
    internal delegate void SetConfiguration(byte[] data);    
}
