/*
 * Decodes an 8-byte extended serial number: a four-byte serial at 0, two BCD bytes of month and
 * year at 4, an equipment type byte at 6, and a manufacturer code byte at 7.
 */
using Valnenix.System;

namespace Valnenix.Files
{
    public struct ExtendedSerialNumber
    {
        public uint serialNumber;
        public string monthYear;
        public EquipmentType type;
        public byte manufacturerCode;

        internal ExtendedSerialNumber(byte[] data)
        {
            serialNumber = ByteArray.ToUInt32(data, 0);
            monthYear = ByteArray.ToBCDString(data, 4, 2);
            type = (EquipmentType)ByteArray.ToUInt8(data, 6);
            manufacturerCode = ByteArray.ToUInt8(data, 7);
        }
    }
}
