using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Reads a workshop card EF by EF for a card download. Each GetEF method returns the EF as
    /// download records, with its signature record when the EF is signed. The sizes of the
    /// variable EFs come from EF Application_Identification, so it must be read first.
    /// </summary>
    internal class WorkshopCard
    {
        private TachographCard card;

        private int noOfEventsPerType;
        private int noOfFaultsPerType;
        private int activityStructureLength;
        private int noOfCardVehicleRecords;
        private int noOfCardPlaceRecords;
        private int noOfCalibrationRecords;

        internal WorkshopCard(TachographCard card)
        {
            this.card = card;
        }

        /// <summary>
        /// Length of all records that the GetEF methods return, valid after
        /// GetEFApplicationIdentification.
        /// </summary>
        public int CardSize { get; private set; }

        /// <summary>
        /// Valid after GetEFIdentification.
        /// </summary>
        public CardHolderName Identification { get; private set; }

        public byte[] GetEFApplicationIdentification()
        {
            byte[] data = card.ReadEF(0x0501, 11, true);

            // The EF data starts after the 5-byte record header.
            noOfEventsPerType = data[5 + 3];
            noOfFaultsPerType = data[5 + 4];
            activityStructureLength = ByteArray.ToUInt16(data, 5 + 5);
            noOfCardVehicleRecords = ByteArray.ToUInt16(data, 5 + 7);
            noOfCardPlaceRecords = data[5 + 9];
            noOfCalibrationRecords = data[5 + 10];

            // Two certificates of 5 + 194 bytes and twelve signed EFs of 5 + length + 133 bytes:
            // 2363 bytes for the fixed parts.
            CardSize = 2363 + 105 * noOfCalibrationRecords + 144 * noOfEventsPerType + 48 * noOfFaultsPerType +
                activityStructureLength + 31 * noOfCardVehicleRecords + 10 * noOfCardPlaceRecords;
            return data;
        }

        public byte[] GetEFCardCertificate()
        {
            return card.ReadEF(0xC100, 194, false);
        }

        public byte[] GetEFCACertificate()
        {
            return card.ReadEF(0xC108, 194, false);
        }

        public byte[] GetEFIdentification()
        {
            byte[] data = card.ReadEF(0x0520, 211, true);
            // The holder's surname follows the card identification, workshop name and address.
            Identification = new CardHolderName(data, 5 + 137);
            return data;
        }

        /// <summary>
        /// Leaves EF Card_Download current for WriteEFCardDownload.
        /// </summary>
        public byte[] GetEFCardDownload()
        {
            return card.ReadEF(0x050E, 2, true);
        }

        public byte[] GetEFCalibration()
        {
            return card.ReadEF(0x050A, 3 + 105 * noOfCalibrationRecords, true);
        }

        public byte[] GetEFEventsData()
        {
            return card.ReadEF(0x0502, 144 * noOfEventsPerType, true);
        }

        public byte[] GetEFFaultsData()
        {
            return card.ReadEF(0x0503, 48 * noOfFaultsPerType, true);
        }

        public byte[] GetEFDriverActivityData()
        {
            return card.ReadEF(0x0504, 4 + activityStructureLength, true);
        }

        public byte[] GetEFVehiclesUsed()
        {
            return card.ReadEF(0x0505, 2 + 31 * noOfCardVehicleRecords, true);
        }

        public byte[] GetEFPlaces()
        {
            return card.ReadEF(0x0506, 1 + 10 * noOfCardPlaceRecords, true);
        }

        public byte[] GetEFCurrentUsage()
        {
            return card.ReadEF(0x0507, 19, true);
        }

        public byte[] GetEFControlActivityData()
        {
            return card.ReadEF(0x0508, 46, true);
        }

        public byte[] GetEFSpecificConditions()
        {
            return card.ReadEF(0x0522, 10, true);
        }

        /// <summary>
        /// Writes the calibrations-since-download counter (2 bytes) into EF Card_Download, which
        /// must be current.
        /// </summary>
        public void WriteEFCardDownload(byte[] data)
        {
            card.UpdateBinary(0, data);
        }
    }
}
