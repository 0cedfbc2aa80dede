using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Reads a tachograph card EF by EF for a card download: the EFs that driver and workshop
    /// cards share. Each GetEF method returns the EF as download records, with its signature
    /// record when the EF is signed. The sizes of the variable EFs come from EF
    /// Application_Identification, so it must be read first.
    /// </summary>
    internal abstract class CardFiles
    {
        private TachographCard card;

        protected int noOfEventsPerType;
        protected int noOfFaultsPerType;
        protected int activityStructureLength;
        protected int noOfCardVehicleRecords;
        protected int noOfCardPlaceRecords;

        protected CardFiles(TachographCard card)
        {
            this.card = card;
        }

        /// <summary>
        /// Length of all records that the GetEF methods return, valid after
        /// GetEFApplicationIdentification.
        /// </summary>
        public int CardSize { get; protected set; }

        /// <summary>
        /// Valid after GetEFIdentification.
        /// </summary>
        public CardHolderName Identification { get; private set; }

        /// <summary>
        /// Reads EF Application_Identification and the record counts that both card types hold.
        /// </summary>
        protected byte[] ReadApplicationIdentification(int length)
        {
            byte[] data = ReadEF(0x0501, length, true);

            // The EF data starts after the 5-byte record header.
            noOfEventsPerType = data[5 + 3];
            noOfFaultsPerType = data[5 + 4];
            activityStructureLength = ByteArray.ToUInt16(data, 5 + 5);
            noOfCardVehicleRecords = ByteArray.ToUInt16(data, 5 + 7);
            noOfCardPlaceRecords = data[5 + 9];
            return data;
        }

        /// <summary>
        /// Reads EF Identification, whose holder's surname starts at surnameIndex.
        /// </summary>
        protected byte[] ReadIdentification(int length, int surnameIndex)
        {
            byte[] data = ReadEF(0x0520, length, true);
            Identification = new CardHolderName(data, 5 + surnameIndex);
            return data;
        }

        protected byte[] ReadEF(ushort fileID, int length, bool signed)
        {
            return card.ReadEF(fileID, length, signed);
        }

        public byte[] GetEFCardCertificate()
        {
            return ReadEF(0xC100, 194, false);
        }

        public byte[] GetEFCACertificate()
        {
            return ReadEF(0xC108, 194, false);
        }

        public byte[] GetEFEventsData()
        {
            return ReadEF(0x0502, 144 * noOfEventsPerType, true);
        }

        public byte[] GetEFFaultsData()
        {
            return ReadEF(0x0503, 48 * noOfFaultsPerType, true);
        }

        public byte[] GetEFDriverActivityData()
        {
            return ReadEF(0x0504, 4 + activityStructureLength, true);
        }

        public byte[] GetEFVehiclesUsed()
        {
            return ReadEF(0x0505, 2 + 31 * noOfCardVehicleRecords, true);
        }

        public byte[] GetEFPlaces()
        {
            return ReadEF(0x0506, 1 + 10 * noOfCardPlaceRecords, true);
        }

        public byte[] GetEFCurrentUsage()
        {
            return ReadEF(0x0507, 19, true);
        }

        public byte[] GetEFControlActivityData()
        {
            return ReadEF(0x0508, 46, true);
        }

        /// <summary>
        /// Writes data into EF Card_Download, which GetEFCardDownload leaves current.
        /// </summary>
        public void WriteEFCardDownload(byte[] data)
        {
            card.UpdateBinary(0, data);
        }
    }
}
