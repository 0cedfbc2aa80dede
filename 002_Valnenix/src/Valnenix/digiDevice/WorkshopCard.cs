namespace Valnenix.digiDevice
{
    /// <summary>
    /// Reads a workshop card EF by EF for a card download.
    /// </summary>
    internal class WorkshopCard : CardFiles
    {
        private int noOfCalibrationRecords;

        internal WorkshopCard(TachographCard card)
            : base(card)
        { }

        public byte[] GetEFApplicationIdentification()
        {
            byte[] data = ReadApplicationIdentification(11);
            noOfCalibrationRecords = data[5 + 10];

            // Two certificates of 5 + 194 bytes and twelve signed EFs of 5 + length + 133 bytes:
            // 2363 bytes for the fixed parts.
            CardSize = 2363 + 105 * noOfCalibrationRecords + 144 * noOfEventsPerType + 48 * noOfFaultsPerType +
                activityStructureLength + 31 * noOfCardVehicleRecords + 10 * noOfCardPlaceRecords;
            return data;
        }

        public byte[] GetEFIdentification()
        {
            // The holder's surname follows the card identification, workshop name and address.
            return ReadIdentification(211, 137);
        }

        /// <summary>
        /// Leaves EF Card_Download (the 2-byte count of calibrations since the last download)
        /// current for WriteEFCardDownload.
        /// </summary>
        public byte[] GetEFCardDownload()
        {
            return ReadEF(0x050E, 2, true);
        }

        public byte[] GetEFCalibration()
        {
            return ReadEF(0x050A, 3 + 105 * noOfCalibrationRecords, true);
        }

        public byte[] GetEFSpecificConditions()
        {
            return ReadEF(0x0522, 10, true);
        }
    }
}
