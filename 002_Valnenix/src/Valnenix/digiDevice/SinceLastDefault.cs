/*
 * Default range in one byte: All is 0xFF, LastNinetyDays is 0x00.
 */
namespace Valnenix.digiDevice
{
    public enum SinceLastDefault : byte { All = 0xFF, LastNinetyDays = 0x00 }
}
