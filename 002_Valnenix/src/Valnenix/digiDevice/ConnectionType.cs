/*
 * Two connection kinds: USBSerialPort is 0 and USBHid is 1.
 */
namespace Valnenix.digiDevice
{
    public enum ConnectionType { USBSerialPort, USBHid }
}
