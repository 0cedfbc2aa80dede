/*
 * Decodes the application identification block of a driver card (10 bytes) and of a workshop card
 * (11 bytes). Both share the same first ten bytes, and the workshop form adds one byte holding the
 * number of calibration records. Every field is copied out as a raw count, size or type value.
 */
using Valnenix.System;

namespace Valnenix.Files
{
    /// <summary>
    /// See Appendix 2: Data Dictionary - 2.2.1.3. DriverCardApplicationIdentification
    /// </summary>
    public struct DriverCardApplicationIdentification
    {
        internal DriverCardApplicationIdentification(byte[] data)
        {
            // Layout: card type at 0, structure version at 1-2 kept as a hex string, one-byte
            // event and fault counts at 3 and 4, a two-byte activity structure length at 5, a
            // two-byte vehicle record count at 7, and a one-byte place record count at 9. For
            // example, version bytes 0x01 0x02 give four-digit text such as "0102".
            typeOfTachographCardID = (EquipmentType)ByteArray.ToUInt8(data, 0);
            cardStructureVersion = ByteArray.ToHexString(data, 1, 2);
            noOfEventsPerType = (int)ByteArray.ToUInt8(data, 3);
            noOfFaultsPerType = (int)ByteArray.ToUInt8(data, 4);
            // Two-byte values reach at most 65535, and one-byte counts at most 255.
            activityStructureLength = (int)ByteArray.ToUInt16(data, 5);
            noOfCardVehicleRecords = (int)ByteArray.ToUInt16(data, 7);
            noOfCardPlaceRecords = (int)ByteArray.ToUInt8(data, 9);
        }

        public EquipmentType typeOfTachographCardID;
        public string cardStructureVersion;
        public int noOfEventsPerType;
        public int noOfFaultsPerType;
        public int activityStructureLength;
        public int noOfCardVehicleRecords;
        public int noOfCardPlaceRecords;
    }

    /// <summary>
    /// See Appendix 2: Data Dictionary - 2.2.2.3 WorkshopCardApplicationIdentification
    /// </summary>
    public struct WorkshopCardApplicationIdentification
    {
        internal WorkshopCardApplicationIdentification(byte[] data)
        {
            typeOfTachographCardID = (EquipmentType)ByteArray.ToUInt8(data, 0);
            cardStructureVersion = ByteArray.ToHexString(data, 1, 2);
            noOfEventsPerType = (int)ByteArray.ToUInt8(data, 3);
            noOfFaultsPerType = (int)ByteArray.ToUInt8(data, 4);
            activityStructureLength = (int)ByteArray.ToUInt16(data, 5);
            noOfCardVehicleRecords = (int)ByteArray.ToUInt16(data, 7);
            noOfCardPlaceRecords = (int)ByteArray.ToUInt8(data, 9);
            // Byte 10 exists only in the workshop block, so this constructor needs an 11-byte
            // slice.
            noOfCalibrationRecords = (int)ByteArray.ToUInt8(data, 10);
        }

        public EquipmentType typeOfTachographCardID;
        public string cardStructureVersion;
        public int noOfEventsPerType;
        public int noOfFaultsPerType;
        public int activityStructureLength;
        public int noOfCardVehicleRecords;
        public int noOfCardPlaceRecords;
        public int noOfCalibrationRecords;
    }
}
