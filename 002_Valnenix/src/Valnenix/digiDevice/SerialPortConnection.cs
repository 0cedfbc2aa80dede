using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Talks to the device over a serial port at 115200 baud, 8 data bits, no parity, one stop
    /// bit and no handshake; frames go both ways as a raw byte stream.
    /// </summary>
    internal class SerialPortConnection : ConnectionBase
    {
        private SerialPort serialPort = null;

        public SerialPortConnection(string portName)
            : base(portName)
        { }

        public override int DefaultRequestTimeout
        {
            get { return DeviceManager.Settings.SerialPortDefaultRequestTimeout; }
        }

        public override bool Connect()
        {
            // Any earlier port is closed first, so reconnecting does not leave it open.
            Disconnect();

            try
            {
                serialPort = new SerialPort(ConnectionPath, 115200, Parity.None, 8, StopBits.One);
                serialPort.Handshake = Handshake.None;
                serialPort.Open();
                return true;
            }
            catch (Exception ex)
            {
                // The device worker retries ConnectFailureException once a second.
                throw new ConnectFailureException(ex);
            }
        }

        public override void Disconnect()
        {
            base.Disconnect();

            if (serialPort == null)
                return;

            try
            {
                serialPort.Close();
            }
            catch
            { }
            serialPort = null;
        }

        public override byte[] ExecuteCommand(byte[] data)
        {
            if (serialPort == null || !serialPort.IsOpen)
                throw new SendFailureException(new IOException());

            lock (commandLock)
            {
                LastCommandTime = DateTime.Now;

                OnDataSent(new DataEventArgs(data));

                try
                {
                    // Stale input is dropped so it cannot be taken for this command's reply.
                    serialPort.DiscardInBuffer();
                    serialPort.Write(data, 0, data.Length);
                }
                catch (Exception ex)
                {
                    throw new SendFailureException(ex);
                }

                WaitForResponse();

                return received;
            }
        }

        /// <summary>
        /// Polls every millisecond, with RequestTimeout in seconds. Bytes before the 0x55 header
        /// are dropped; the frame is complete after 4 + length + 1 bytes.
        /// </summary>
        private void WaitForResponse()
        {
            insertPos = 0;
            received = new byte[1024];
            timeout = DateTime.Now.AddSeconds(RequestTimeout);

            int packageSize = 0;
            while (true)
            {
                try
                {
                    while (serialPort.BytesToRead > 0 && (packageSize == 0 || insertPos < packageSize))
                    {
                        byte b = (byte)serialPort.ReadByte();
                        if (insertPos == 0 && b != Protocol.Packet.Header)
                            continue;

                        received[insertPos++] = b;
                        if (insertPos == 4)
                        {
                            packageSize = 4 + ByteArray.ToUInt16(received, 2) + 1;
                            if (packageSize > received.Length)
                                Array.Resize(ref received, packageSize);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new SendFailureException(ex);
                }

                if (packageSize != 0 && insertPos >= packageSize)
                    break;

                if (DateTime.Now > timeout)
                    throw new AcknowledgeTimeoutException();

                Thread.Sleep(1);
            }

            Array.Resize(ref received, packageSize);
            ProcessReceived();
        }
    }
}
