/*
 * Internal callback taking a byte position as its only argument.
 */
namespace Valnenix.digiDevice
{
    internal delegate void WiFiAccessPointsInsertAt(byte position);  
}
