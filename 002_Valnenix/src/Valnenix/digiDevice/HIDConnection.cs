using System;
using System.IO;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using ObveRix.Utilities;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Talks to the device in 65-byte reports: report id, payload length, then up to 63 payload
    /// bytes.
    /// </summary>
    internal class HIDConnection : ConnectionBase
    {
        private FileStream fileStream = null;
        private SafeFileHandle handle = null;
        private bool receiveCompleted = false;
        private Exception receiveError;
        // One read is in flight at a time; the current command starts its reads with commandChunk.
        private bool reading = false;
        private byte[] commandChunk;

        public HIDConnection(string connectionPath)
            : base(connectionPath)
        { }

        public override int DefaultRequestTimeout
        {
            get { return DeviceManager.Settings.HIDDefaultRequestTimeout; }
        }

        public override bool Connect()
        {
            // Any earlier handle is released first, so reconnecting does not leak it.
            Disconnect();

            try
            {
                // Opened overlapped because the FileStream is asynchronous and reads use
                // BeginRead. The buffer size matches one report.
                handle = UnmanagedFileIO.CreateFile(ConnectionPath,
                    UnmanagedFileIO.FileAccess.GenericRead | UnmanagedFileIO.FileAccess.GenericWrite,
                    UnmanagedFileIO.FileShare.Read | UnmanagedFileIO.FileShare.Write,
                    UnmanagedFileIO.FileMode.OpenExisting, UnmanagedFileIO.FileFlags.Overlapped);

                //'handle is from CreateFile()
                fileStream = new FileStream(handle, FileAccess.ReadWrite, 65, true);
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

            if (handle == null || handle.IsClosed)
                return;

            try
            {
                if (fileStream != null)
                {
                    // The pending overlapped read is cancelled before the stream is closed.
                    UnmanagedFileIO.CancelIo(handle);
                    fileStream.Close();
                }

            }
            catch
            { }

            try
            {
                if (handle != null)
                    handle.Close();
            }
            catch
            { }
        }

        public override byte[] ExecuteCommand(byte[] data)
        {
            if (handle.IsClosed)
                throw new SendFailureException(new IOException());

            lock (commandLock)
            {
                LastCommandTime = DateTime.Now;

                OnDataSent(new DataEventArgs(data));

                try
                {
                    // Stale input reports are flushed so they cannot be taken for this command's
                    // reply.
                    ObveRix.Utilities.Hid.FlushQueue(handle);

                    // For 130 bytes: reports carry 63, 63 and 4 bytes, each zero-padded to 65.
                    // Empty data sends nothing but still waits for a reply.
                    for (int i = 0; i < data.Length; i += 63) //'Chunks of 63 + 1 report id + 1 length
                    {
                        byte[] chunk = new byte[0x41];

                        int chunkSize = Math.Min(63, data.Length - i);
                        chunk[0] = 0; //'ReportId, not used
                        chunk[1] = (byte)chunkSize; //'Length of chunk

                        //'Copy next chunk
                        Array.Copy(data, i, chunk, 2, chunkSize);
                        fileStream.Write(chunk, 0, chunk.Length);
                    }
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
        /// Runs on an I/O thread. Each report's payload is copied to insertPos, but the position
        /// only advances once byte 0 is 0x55, so reports before that are overwritten. Errors are
        /// handed to the waiting thread through receiveError. A read left pending by a timed-out
        /// command carries on for the current one.
        /// </summary>
        private void ReadResponse(IAsyncResult ar)
        {
            byte[] chunk = (byte[])ar.AsyncState;
            try
            {
                //'Complete a read which returned asynchronous
                fileStream.EndRead(ar);

                int chunkSize = chunk[1];

                Array.Copy(chunk, 2, received, insertPos, chunkSize);

                if (received[0] == Protocol.Packet.Header)
                {
                    insertPos += chunkSize;

                    if (insertPos >= 4)
                    {
                        // Total size is the 4-byte header, the 16-bit length at bytes 2–3, and one
                        // trailing byte. A length of 10 gives 15 bytes.
                        int packageSize = 4 + ByteArray.ToInt16(received, 2) + 1;
                        if (insertPos >= packageSize)
                        {
                            Array.Resize<byte>(ref received, packageSize);
                            reading = false;
                            receiveCompleted = true;
                            return;
                        }
                    }
                }

                if (fileStream.CanRead)
                    fileStream.BeginRead(chunk, 0, chunk.Length, new AsyncCallback(ReadResponse), chunk);
                else
                    reading = false;

            }
            catch (Exception ex)
            {
                // A read cancelled at an earlier command's timeout fails late: not this command's
                // error, which reads again.
                if (chunk == commandChunk)
                    receiveError = new SendFailureException(ex);
                reading = false;
            }
        }


        /// <summary>
        /// Polls every millisecond, with RequestTimeout in seconds.
        /// </summary>
        private void WaitForResponse()
        {
            byte[] chunk = new byte[65];
            commandChunk = chunk;
            insertPos = 0;
            received = new byte[1024];

            receiveCompleted = false;
            receiveError = null;
            timeout = DateTime.Now.AddSeconds(RequestTimeout);

            while (true)
            {
                if (receiveError != null)
                    throw receiveError;

                if (receiveCompleted)
                    break;

                // A read still pending from a timed-out command takes this reply; a second read
                // would split it between the two.
                if (!reading)
                {
                    reading = true;
                    fileStream.BeginRead(chunk, 0, chunk.Length, new AsyncCallback(ReadResponse), chunk);
                }

                if (DateTime.Now > timeout)
                {
                    // Cancels the outstanding read if this thread started it, before reporting the
                    // timeout, which the device worker treats as retryable. A read left pending
                    // serves the next command.
                    UnmanagedFileIO.CancelIo(handle);
                    throw new AcknowledgeTimeoutException();
                }

                Thread.Sleep(1);
            }
            ProcessReceived();
        }
    }
}
