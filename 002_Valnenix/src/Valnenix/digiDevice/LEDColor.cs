/*
 * LED states as flags: Both (0x03) equals Green | Red, and Auto is 0x04.
 */
using System;

namespace Valnenix.digiDevice
{
    [Flags]
    public enum LEDColor
    { Off = 0x00, Green = 0x01, Red = 0x02, Both = 0x03, Auto = 0x04 }
}
