using System;
using System.Threading;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Base of every transport. Subclasses send a command frame and collect the reply frame in
    /// received; ProcessReceived then checks it and leaves only the reply payload in received.
    /// </summary>
    internal abstract class ConnectionBase
    {
        private int? requestTimeout;

        protected readonly object commandLock = new object();
        protected byte[] received;
        protected int insertPos;
        protected DateTime timeout;

        protected ConnectionBase(string connectionPath)
        {
            ConnectionPath = connectionPath;
        }

        public event DataEventHandler DataReceived;
        public event DataEventHandler DataSent;
        public event EventHandler BatteryLow;

        public string ConnectionPath { get; private set; }

        public abstract int DefaultRequestTimeout { get; }

        /// <summary>
        /// Seconds to wait for a reply; reads as DefaultRequestTimeout until it is set.
        /// </summary>
        public int RequestTimeout
        {
            get { return requestTimeout ?? DefaultRequestTimeout; }
            set { requestTimeout = value; }
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so a new connection counts as idle.
        /// </summary>
        public DateTime LastCommandTime { get; protected set; }

        public abstract bool Connect();

        public virtual void Disconnect()
        {
        }

        /// <summary>
        /// Sends a whole frame and returns the reply payload, without header and checksum.
        /// </summary>
        public abstract byte[] ExecuteCommand(byte[] frame);

        /// <summary>
        /// Checks the complete reply frame in received: header and length, then the checksum,
        /// then the acknowledge codes. A0 and AB give success (AB with an empty payload and
        /// BatteryLow raised on a pool thread); AC, AE, AF and any other A-code throw. On success
        /// received holds the payload and DataReceived carries the whole frame.
        /// </summary>
        protected void ProcessReceived()
        {
            byte[] frame = received;

            if (frame.Length < 5 || frame[0] != Protocol.Packet.Header ||
                4 + ByteArray.ToUInt16(frame, 2) + 1 != frame.Length)
                throw new CommandReplyNotRecognisedException();

            if (!Protocol.Packet.CheckChecksum(frame))
                throw new ChecksumFailureException();

            byte[] payload = ByteArray.Subbyte(frame, 4, frame.Length - 5);

            if (frame[1] >> 4 == Protocol.Instructions.Groups.Acknowledge)
            {
                switch (frame[1])
                {
                    case Protocol.Instructions.Acknowledge.OK:
                        break;
                    case Protocol.Instructions.Acknowledge.BatteryLow:
                        // Raised off this thread: its handlers may send commands themselves, which
                        // would overwrite received before this command returns.
                        payload = new byte[0];
                        ThreadPool.QueueUserWorkItem(delegate(object state)
                        {
                            try { OnBatteryLow(EventArgs.Empty); }
                            catch { }
                        });
                        break;
                    case Protocol.Instructions.Acknowledge.ChecksumFailure:
                        throw new ChecksumFailureException();
                    case Protocol.Instructions.Acknowledge.Error:
                        throw new CommandNotRecognisedException();
                    case Protocol.Instructions.Acknowledge.Failure:
                        throw new DigiDeviceException(Properties.Resources.GeneralError);
                    default:
                        throw new CommandReplyNotRecognisedException();
                }
            }

            received = payload;
            OnDataReceived(new DataEventArgs(frame));
        }

        protected void OnDataReceived(DataEventArgs e)
        {
            if (DataReceived != null)
                DataReceived(this, e);
        }

        protected void OnDataSent(DataEventArgs e)
        {
            if (DataSent != null)
                DataSent(this, e);
        }

        protected void OnBatteryLow(EventArgs e)
        {
            if (BatteryLow != null)
                BatteryLow(this, e);
        }
    }
}
