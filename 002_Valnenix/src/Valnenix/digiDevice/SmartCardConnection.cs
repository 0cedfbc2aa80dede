/*
 * Answers protocol commands from a smart card reader rather than a device link, choosing its
 * response by the instruction byte at data[1].
 */
using System;
using ObveRix.Utilities;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    internal class SmartCardConnection : ConnectionBase
    {
        private SmartCard smartCard;
        public SmartCardConnection(string connectionPath)
            : base(connectionPath)
        {
            smartCard = new SmartCard(connectionPath);
        }

        public override int DefaultRequestTimeout
        {
            get { return 1; }
        }

        /// <summary>
        /// Connect only resets; the card itself is connected by the first Command or Reset that
        /// finds it unconnected.
        /// </summary>
        public override bool Connect()
        {
            Disconnect();
            return true;
        }

        public override void Disconnect()
        {
            base.Disconnect();

            smartCard.Disconnect();

        }

        public override byte[] ExecuteCommand(byte[] data)
        {
            LastCommandTime = DateTime.Now;

            byte instruction = data[1];
            switch (instruction)
            { 
                // case CMD_GET_VERSION
                case Protocol.Instructions.Acknowledge.Ask:
                     // An unavailable reader waits a second and then throws
                     // AcknowledgeTimeoutException, as a silent device would; an available one
                     // answers with an empty array.
                     if (!smartCard.IsAvailable())
                    {
                        global::System.Threading.Thread.Sleep(1000);
                        throw new AcknowledgeTimeoutException();
                    }
                    else
                        return new byte[] { };                

                // case CMD_GET_STATUS
                case Protocol.Instructions.Card.IsCardInserted: 
                     return new byte[] { (byte)(Bit)smartCard.IsCardInserted() };

                // case CMD_TRANSMIT
                case Protocol.Instructions.Card.Command: 
                    if (!smartCard.IsConnected())
                        smartCard.Connect();

                    // Bytes 2 and 3 give the length lc of the card command, which starts at byte
                    // 4; with lc 5, data[4] to data[8] are sent.
                    UInt16 lc = ByteArray.ToUInt16(data, 2);
                    byte[] command = ByteArray.Subbyte(data, 4, lc);
                    return smartCard.Transmit(command);

                // case CMD_RESET_DONE
                case Protocol.Instructions.Card.Reset:
                    if (!smartCard.IsConnected())
                        smartCard.Connect();

                    return smartCard.Status();
            }
            // Any other instruction gets null.
            return null;
        }
    }
}
