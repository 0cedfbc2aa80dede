/*
 * Bit flags for the parts a firmware or card file holds, packed into one byte.
 */
using System;

namespace Valnenix.digiDevice
{
    internal sealed class Firmware
    {
        [Flags]
        internal enum Contents : byte
        {
            Code = 1,
            Strings = 2,
            DisplaySplash = 4,
            Font = 8
        }
    }
}
