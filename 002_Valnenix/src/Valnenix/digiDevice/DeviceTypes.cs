/*
 * Device kinds with fixed numeric codes; Unsupported is zero, and an unnamed code still casts to
 * this type unchanged.
 */
namespace Valnenix.digiDevice
{
    public enum DeviceTypes
    {
        Unsupported =   0x00,
        digifobpro =    0x04,
        digivu =        0x05,
        digipostpro =   0x06,
        digidl =        0x08,
        digicard =      0x0B,
        iTrack =        0x0D,
        digifob =       0x0F,
    }
}
