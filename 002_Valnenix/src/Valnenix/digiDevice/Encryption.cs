/*
 * Encryption modes coded from 0x00, Open, through 0x06, one byte each.
 */
namespace Valnenix.digiDevice
{
    public enum Encryption : byte 
    { 
        Open = 0x00, 
        WEP_64bit = 0x01,
        WEP_128bit = 0x02,
        WPA_TKIP = 0x03,
        WPA_AES = 0x04,
        WPA2_TKIP = 0x05,
        WPA2_AES = 0x06
    }
}
