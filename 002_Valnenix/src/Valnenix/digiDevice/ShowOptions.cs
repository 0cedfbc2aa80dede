/*
 * Byte flags that may be combined; setting both gives 0x03.
 */
using System;

namespace Valnenix.digiDevice
{
    [Flags]
    public enum ShowOptions : byte
    { ShowTREP06 = 0x01, ShowVDOAdditional = 0x02}
}
