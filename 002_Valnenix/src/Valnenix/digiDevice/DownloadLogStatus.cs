/*
 * Download outcome codes in one byte: Unknown 0x00, Success 0x10, Fail 0x20.
 */
namespace Valnenix.digiDevice
{
    public enum DownloadLogStatus : byte 
    { 
        Unknown = 0x00,
        Success = 0x10, 
        Fail = 0x20 
    }
}
