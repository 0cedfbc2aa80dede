/*
 * Connectivity codes with fixed values; the gaps between them carry no name.
 */
namespace Valnenix.digiDevice
{
    public enum ConnectivityTypes
    {
        Unsupported = 0x00,
        Modem = 0x02,
        Network = 0x03,
        WiFi = 0x06,
    }
}
