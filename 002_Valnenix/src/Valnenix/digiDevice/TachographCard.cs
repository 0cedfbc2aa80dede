using System;
using ObveRix.Utilities;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Smart-card commands to a tachograph card. Each APDU goes to the reader as a card command
    /// (0x4C); the reply payload is the card's response followed by SW1 SW2, which must be 90 00.
    /// </summary>
    internal class TachographCard
    {
        /// <summary>
        /// READ BINARY asks for at most this many bytes at a time.
        /// </summary>
        private const int MaxReadLength = 255;

        private ConnectionBase connection;

        public event DataEventHandler DataReceived;

        internal TachographCard(ConnectionBase connection)
        {
            this.connection = connection;
        }

        protected virtual void OnDataReceived(DataEventArgs e)
        {
            if (DataReceived != null)
                DataReceived(this, e);
        }

        /// <summary>
        /// Resets the card; the reply payload is its answer to reset.
        /// </summary>
        public byte[] ATR()
        {
            byte[] response = connection.ExecuteCommand(Protocol.CardReset());
            OnDataReceived(new DataEventArgs(response));
            return response;
        }

        /// <summary>
        /// EF ICC (0002, 25 bytes) as a download record; the MF is current after the reset.
        /// </summary>
        public byte[] GetICC()
        {
            return ReadEF(0x0002, 25, false);
        }

        /// <summary>
        /// EF IC (0005, 8 bytes) as a download record.
        /// </summary>
        public byte[] GetIC()
        {
            return ReadEF(0x0005, 8, false);
        }

        public void SelectDFTachograph()
        {
            Transmit(new byte[] { 0x00, 0xA4, 0x04, 0x0C, 0x06, 0xFF, 0x54, 0x41, 0x43, 0x48, 0x4F }, Properties.Resources.CardSelectError);
        }

        /// <summary>
        /// The card type is the first byte of EF Application_Identification (0501).
        /// </summary>
        public EquipmentType GetTachographCardType()
        {
            SelectEF(0x0501);
            return (EquipmentType)ReadBinary(0, 1)[0];
        }

        /// <summary>
        /// Reads a whole EF and returns it as download records: [FID][00][length][data], and for a
        /// signed EF also [FID][01][00 80][signature]. A signed EF is hashed before it is read and
        /// signed after, so the EF stays current afterwards.
        /// </summary>
        internal byte[] ReadEF(ushort fileID, int length, bool signed)
        {
            SelectEF(fileID);
            if (signed)
                PerformHashOfFile();

            byte[] data = ReadBinary(0, length);
            byte[] result = ByteArray.Concat(ByteArray.FromUInt16(fileID), new byte[] { 0x00 }, ByteArray.FromUInt16((ushort)length), data);
            if (signed)
                result = ByteArray.Concat(result, ByteArray.FromUInt16(fileID), new byte[] { 0x01, 0x00, 0x80 }, ComputeDigitalSignature());
            return result;
        }

        internal void SelectEF(ushort fileID)
        {
            Transmit(ByteArray.Concat(new byte[] { 0x00, 0xA4, 0x02, 0x0C, 0x02 }, ByteArray.FromUInt16(fileID)), Properties.Resources.CardSelectError);
        }

        /// <summary>
        /// Reads length bytes of the current EF from offset, at most 255 bytes per command.
        /// </summary>
        internal byte[] ReadBinary(int offset, int length)
        {
            ByteArray data = new ByteArray(0);
            while (data.Length < length)
            {
                int count = Math.Min(MaxReadLength, length - data.Length);
                byte[] response = Transmit(ByteArray.Concat(new byte[] { 0x00, 0xB0 }, ByteArray.FromUInt16((ushort)(offset + data.Length)), new byte[] { (byte)count }), Properties.Resources.CardReadError);
                // A card may answer with fewer bytes than asked; the next command continues there.
                if (response.Length == 0)
                    throw new CardReadingException(Properties.Resources.CardReadError);
                data.Append(response);
            }
            return data.ToBytes();
        }

        internal void PerformHashOfFile()
        {
            Transmit(new byte[] { 0x80, 0x2A, 0x90, 0x00 }, Properties.Resources.CardPerformHashError);
        }

        /// <summary>
        /// Signs the hash of the last hashed EF; the signature is 128 bytes.
        /// </summary>
        internal byte[] ComputeDigitalSignature()
        {
            return Transmit(new byte[] { 0x00, 0x2A, 0x9E, 0x9A, 0x80 }, Properties.Resources.CardGetSignatureError);
        }

        /// <summary>
        /// Writes data into the current EF from offset.
        /// </summary>
        internal void UpdateBinary(int offset, byte[] data)
        {
            Transmit(ByteArray.Concat(new byte[] { 0x00, 0xD6 }, ByteArray.FromUInt16((ushort)offset), new byte[] { (byte)data.Length }, data), Properties.Resources.CardUpdateBinaryError);
        }

        /// <summary>
        /// Sends one APDU and returns the response without the status word; a status word other
        /// than 90 00 throws CardReadingException with the given message.
        /// </summary>
        private byte[] Transmit(byte[] apdu, string errorMessage)
        {
            byte[] response = connection.ExecuteCommand(Protocol.CardCommand(apdu));
            OnDataReceived(new DataEventArgs(response));

            if (response.Length < 2 ||
                (response[response.Length - 2] << 8 | response[response.Length - 1]) != SmartCard.SC_OK)
                throw new CardReadingException(errorMessage);

            return ByteArray.Subbyte(response, 0, response.Length - 2);
        }
    }
}
