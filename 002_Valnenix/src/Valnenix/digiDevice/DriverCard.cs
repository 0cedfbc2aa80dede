using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Reads a driver card EF by EF for a card download. Each GetEF method returns the EF as
    /// download records, with its signature record when the EF is signed. The sizes of the
    /// variable EFs come from EF Application_Identification, so it must be read first.
    /// </summary>
    internal class DriverCard
    {
        private TachographCard card;

        private int noOfEventsPerType;
        private int noOfFaultsPerType;
        private int activityStructureLength;
        private int noOfCardVehicleRecords;
        private int noOfCardPlaceRecords;

        internal DriverCard(TachographCard card)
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
            byte[] data = card.ReadEF(0x0501, 10, true);

            // The EF data starts after the 5-byte record header.
            noOfEventsPerType = data[5 + 3];
            noOfFaultsPerType = data[5 + 4];
            activityStructureLength = ByteArray.ToUInt16(data, 5 + 5);
            noOfCardVehicleRecords = ByteArray.ToUInt16(data, 5 + 7);
            noOfCardPlaceRecords = data[5 + 9];

            // Two certificates of 5 + 194 bytes and twelve signed EFs of 5 + length + 133 bytes:
            // 2616 bytes for the fixed parts.
            CardSize = 2616 + 144 * noOfEventsPerType + 48 * noOfFaultsPerType + activityStructureLength +
                31 * noOfCardVehicleRecords + 10 * noOfCardPlaceRecords;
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
            byte[] data = card.ReadEF(0x0520, 143, true);
            // The holder's surname follows the 65-byte card identification.
            Identification = new CardHolderName(data, 5 + 65);
            return data;
        }

        /// <summary>
        /// Leaves EF Card_Download current for WriteEFCardDownload.
        /// </summary>
        public byte[] GetEFCardDownload()
        {
            return card.ReadEF(0x050E, 4, true);
        }

        public byte[] GetEFDrivingLicenceInfo()
        {
            return card.ReadEF(0x0521, 53, true);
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
            return card.ReadEF(0x0522, 280, true);
        }

        /// <summary>
        /// Writes the download time (4-byte TimeReal) into EF Card_Download, which must be current.
        /// </summary>
        public void WriteEFCardDownload(byte[] data)
        {
            card.UpdateBinary(0, data);
        }
    }
}
