namespace Valnenix.digiDevice
{
    /// <summary>
    /// Reads a driver card EF by EF for a card download.
    /// </summary>
    internal class DriverCard : CardFiles
    {
        internal DriverCard(TachographCard card)
            : base(card)
        { }

        public byte[] GetEFApplicationIdentification()
        {
            byte[] data = ReadApplicationIdentification(10);

            // Two certificates of 5 + 194 bytes and twelve signed EFs of 5 + length + 133 bytes:
            // 2616 bytes for the fixed parts.
            CardSize = 2616 + 144 * noOfEventsPerType + 48 * noOfFaultsPerType + activityStructureLength +
                31 * noOfCardVehicleRecords + 10 * noOfCardPlaceRecords;
            return data;
        }

        public byte[] GetEFIdentification()
        {
            // The holder's surname follows the 65-byte card identification.
            return ReadIdentification(143, 65);
        }

        /// <summary>
        /// Leaves EF Card_Download (the 4-byte TimeReal of the last download) current for
        /// WriteEFCardDownload.
        /// </summary>
        public byte[] GetEFCardDownload()
        {
            return ReadEF(0x050E, 4, true);
        }

        public byte[] GetEFDrivingLicenceInfo()
        {
            return ReadEF(0x0521, 53, true);
        }

        public byte[] GetEFSpecificConditions()
        {
            return ReadEF(0x0522, 280, true);
        }
    }
}
