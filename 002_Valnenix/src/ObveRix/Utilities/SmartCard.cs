/*
 * Drives a PC/SC smart card reader through winscard.dll: it lists readers, connects to a card in
 * one named reader, reads its ATR and exchanges command and response bytes. GetReaders works alone
 * with a short-lived context. An instance keeps a context handle, a card handle and the chosen
 * protocol in fields its methods share. Callers construct it with a reader name and call Connect,
 * or IsCardInserted, which reconnects, before Status or Transmit. They finish with Disconnect,
 * which powers the card down and releases the context. Every nonzero winscard result becomes an
 * exception built by GetException.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections;
using Valnenix.System;
using Valnenix.digiDevice;
using Valnenix.digiDevice.Properties;

namespace ObveRix.Utilities
{
    internal class SmartCard
    {
        #region Private Values

        /// <summary>
        /// Disposition 2 (SCARD_UNPOWER_CARD) powers the card down when Disconnect drops the
        /// handle.
        /// </summary>
        private enum Action : int { Unpower = 2 }
        /// <summary>
        /// Only these codes get their own exception types in GetException. Both removed-card and
        /// lost-data become CardRemovedException, which IsCardInserted reads as no card.
        /// </summary>
        private enum ErrorCodes : uint
        {
            SCARD_E_UNKNOWN_READER = 0x80100009,
            SCARD_E_PROTO_MISMATCH = 0x8010000F,
            SCARD_W_UNRESPONSIVE_CARD = 0x80100066,
            SCARD_W_REMOVED_CARD = 0x80100069,
            SCARD_E_COMM_DATA_LOST = 0x8010002f,
        }
        /// <summary>
        /// Connect asks only for T0 (1), so a card that cannot use T0 fails with a protocol
        /// mismatch.
        /// </summary>
        private enum Protocol : int { T0 = 1 }
        /// <summary>
        /// Scope 0 (SCARD_SCOPE_USER) and share mode 2 (SCARD_SHARE_SHARED) leave the reader usable
        /// by other applications while connected.
        /// </summary>
        private enum Scope : int { User = 0 }
        private enum Share : int { Shared = 2 }

        /// <summary>
        /// ISO 7816 status word 90 00, normal completion, as the last two bytes of a card response;
        /// Transmit returns those bytes without checking them.
        /// </summary>
        public const int SC_OK = 0x00009000;

        #endregion

        #region Private Fields

        /// <summary>
        /// Reader name handed to SCardConnect and compared exactly against GetReaders output in
        /// IsAvailable.
        /// </summary>
        private string connectionPath;
        /// <summary>
        /// Zero means no handle is held; Disconnect and ReleaseContext test for zero, and
        /// IsConnected reads hCard.
        /// </summary>
        private int hContext;
        private int hCard;
        /// <summary>
        /// Protocol that SCardConnect actually chose; Transmit copies it into both protocol
        /// headers.
        /// </summary>
        private int pProtocol;

        #endregion

        #region Winscard.H

        /// <summary>
        /// Winscard returns its status as the int result, not through GetLastError, hence
        /// SetLastError = false throughout.
        /// </summary>
        [DllImport("winscard.dll", EntryPoint = "SCardConnectW", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int SCardConnect(int hContext, string szReader, int dwSharedMode, int PreferredProtocols, out int phCard, out int pdwActiveProtocol);

        [DllImport("winscard.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int SCardDisconnect(int hCard, int dwDisposition);

        [DllImport("winscard.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int SCardEstablishContext(int dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out int phContext);

        /// <summary>
        /// With mszReaders null the call only writes the needed length, in characters, into
        /// pcchReaders; GetReaders relies on this two-call pattern.
        /// </summary>
        [DllImport("winscard.dll", EntryPoint = "SCardListReadersW", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int SCardListReaders(int hContext, string mszGroups, string mszReaders, ref int pcchReaders);

        [DllImport("winscard.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int SCardReleaseContext(int hContext);

        /// <summary>
        /// pcbAtrLen goes in as the size of pbAtr and comes back as the number of ATR bytes
        /// written.
        /// </summary>
        [DllImport("winscard.dll", EntryPoint = "SCardStatusW", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern int SCardStatus(int hCard, string szReaderName, ref int pcchReaderLen, out int pdwState, out int pdwProtocol, byte[] pbAtr, ref int pcbAtrLen);

        #endregion

        #region Winscard.H2

        /// <summary>
        /// Header passed to SCardTransmit: the protocol id and the header's own size, 8 bytes for
        /// two ints.
        /// </summary>
        private struct SCARD_IO_REQUEST { public int dwProtocol, cbPciLength; }

        [DllImport("winscard.dll", SetLastError = false)]
        private static extern int SCardTransmit(int hCard, ref SCARD_IO_REQUEST pioSendPci, byte[] pbSendBuffer, int cbSendLength,
                                                ref SCARD_IO_REQUEST pioRecvPci, byte[] pbRecvBuffer, ref int pcbRecvLength);

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns every reader name the system lists, or an empty array when none are present or
        /// anything fails. Uses its own context, so no instance or connection is needed.
        /// </summary>
        public static string[] GetReaders()
        {
            int tempContext = 0;
            string[] readers;
            try
            {
                // If this throws, tempContext stays 0 and the ReleaseContext in finally does
                // nothing.
                tempContext = EstablishContext(Scope.User);
                ArrayList readerList = new ArrayList();
                string mszReaders = "";
                int pcchReaders = 0;
                // The reader list is a multi-string: "R1\0R2\0\0" is 7 characters, and that count
                // is what this first call reports.
                int lastError = SCardListReaders(tempContext, "", null, ref pcchReaders);
                if (lastError == 0)
                {
                    // Sized to the reported length so the second call writes the multi-string into
                    // this buffer in place.
                    mszReaders = new string(' ', pcchReaders);
                    lastError = SCardListReaders(tempContext, "", mszReaders, ref pcchReaders);
                    // Splitting "R1\0R2\0\0" on NUL gives "R1", "R2", "", ""; the length test
                    // drops the empty pieces, leaving two readers.
                    if (lastError == 0)
                        foreach (string reader in mszReaders.Split('\0'))
                            if (reader.TrimEnd().Length > 0)
                                readerList.Add(reader);
                }
                readers = (string[])readerList.ToArray(typeof(string));
            }
            catch { readers = new string[0]; }
            finally { ReleaseContext(tempContext); }
            return readers;
        }

        /// <summary>
        /// Only stores the reader name; no winscard call happens until Connect.
        /// </summary>
        public SmartCard(string connectionPath)
        {
            this.connectionPath = connectionPath;
        }

        /// <summary>
        /// Fills hContext, hCard and pProtocol and must run before Status or Transmit. On failure
        /// it throws the mapped exception, such as ReaderNotFoundException for a name winscard does
        /// not know.
        /// </summary>
        public void Connect()
        {
            hContext = EstablishContext(Scope.User);
            int lastError = SCardConnect(hContext, connectionPath, (int)Share.Shared, (int)Protocol.T0, out hCard, out pProtocol);
            if (lastError != 0) throw GetException(lastError);
        }

        /// <summary>
        /// hCard is cleared before the result is checked, so a failed disconnect still marks the
        /// instance disconnected. If that check throws, the context release below is skipped and
        /// hContext stays set.
        /// </summary>
        public void Disconnect()
        {
            if (hCard != 0)
            {
                int lastError = SCardDisconnect(hCard, (int)Action.Unpower);
                hCard = 0;
                if (lastError != 0) throw GetException(lastError);
            }
            if (hContext != 0)
            {
                ReleaseContext(hContext);
                // ReleaseContext zeroes only its own parameter, so the field must be cleared here.
                hContext = 0;
            }
        }

        /// <summary>
        /// True only when a listed reader name equals connectionPath exactly, case and spacing
        /// included; any failure counts as unavailable.
        /// </summary>
        public bool IsAvailable()
        {
            string[] readerList;
            try
            {
                readerList = GetReaders();
                foreach (string reader in readerList)
                    if (reader == connectionPath)
                        return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Probes by reconnecting: a removed card, lost data or a card that rejects T0 gives false,
        /// and other errors are rethrown. A true result leaves the card connected with new handles.
        /// Disconnect runs outside the try, so its errors propagate.
        /// </summary>
        public bool IsCardInserted()
        {
            Disconnect();
            try
            {
                Connect();
                return true;
            }
            catch (CardRemovedException) { return false; }
            catch (ProtocolMismatchException) { return false; }
            catch { throw; }
        }

        /// <summary>
        /// Shows only whether a card handle is held, not whether the card is still in the reader.
        /// </summary>
        public bool IsConnected()
        {
            return hCard != 0;
        }

        /// <summary>
        /// Returns the card's ATR: the 32-byte buffer is cut to atrLength, the count SCardStatus
        /// writes back. The reader name, state and protocol outputs are filled but discarded.
        /// </summary>
        public byte[] Status()
        {
            string readerName = new string('\0', 256);
            int readerNameLength = readerName.Length;
            byte[] atr = new byte[32];
            int atrLength = atr.Length;
            int state, protocol;
            int lastError = SCardStatus(hCard, readerName, ref readerNameLength, out state, out protocol, atr, ref atrLength);
            if (lastError != 0) throw GetException(lastError);
            return ByteArray.Subbyte(atr, 0, atrLength);
        }

        /// <summary>
        /// Sends one command using the protocol chosen at Connect and returns the whole response,
        /// status word included. The buffer offers 512 bytes, and recvLength comes back as the
        /// count received.
        /// </summary>
        public byte[] Transmit(byte[] data)
        {
            SCARD_IO_REQUEST sendRequest = new SCARD_IO_REQUEST();
            sendRequest.dwProtocol = pProtocol;
            sendRequest.cbPciLength = Marshal.SizeOf(typeof(SCARD_IO_REQUEST));
            SCARD_IO_REQUEST recvRequest = new SCARD_IO_REQUEST();
            recvRequest.dwProtocol = pProtocol;
            recvRequest.cbPciLength = Marshal.SizeOf(typeof(SCARD_IO_REQUEST));
            int recvLength = 512;
            byte[] recvBuffer = new byte[recvLength];
            int lastError = SCardTransmit(hCard, ref sendRequest, data, data.Length, ref recvRequest, recvBuffer, ref recvLength);
            if (lastError != 0) throw GetException(lastError);
            return ByteArray.Subbyte(recvBuffer, 0, recvLength);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shared by GetReaders and Connect; throws the mapped exception instead of returning a
        /// zero context.
        /// </summary>
        private static int EstablishContext(Scope scope)
        {
            int context;
            int lastError = SCardEstablishContext((int)scope, IntPtr.Zero, IntPtr.Zero, out context);
            if (lastError != 0) throw GetException(lastError);
            return context;
        }

        /// <summary>
        /// A zero context means none is held and is skipped.
        /// </summary>
        private static void ReleaseContext(int hContext)
        {
            if (hContext != 0)
            {
                int lastError = SCardReleaseContext(hContext);
                hContext = 0;
                if (lastError != 0) throw GetException(lastError);
            }
        }

        /// <summary>
        /// Builds the exception but does not throw it; callers write throw GetException(code). The
        /// cast reads the int's bit pattern, so 0x80100009 returned as a negative int still matches
        /// its case.
        /// </summary>
        private static SmartCardException GetException(int lastError)
        {
            // Return an appropriate dynamic exception based on lastError
            switch ((ErrorCodes)lastError)
            {
                case ErrorCodes.SCARD_E_UNKNOWN_READER: return new ReaderNotFoundException();
                case ErrorCodes.SCARD_E_PROTO_MISMATCH: return new ProtocolMismatchException();
                case ErrorCodes.SCARD_W_UNRESPONSIVE_CARD: return new UnresponsiveCardException();
                case ErrorCodes.SCARD_W_REMOVED_CARD: return new CardRemovedException();
                case ErrorCodes.SCARD_E_COMM_DATA_LOST: return new CardRemovedException();
            }

            StackTrace stackTrace = new StackTrace();
            // Frame 1 is the method that called GetException, giving a name like
            // "ObveRix.Utilities.SmartCard: Connect"; a helper placed in between would be named
            // instead.
            StackFrame stackFrame = stackTrace.GetFrame(1);
            MethodBase methodBase = stackFrame.GetMethod();
            string typeName = methodBase.ReflectedType.FullName;
            string methodName = typeName + ": " + methodBase.Name;
            // Resources.ErrorMessage receives the raw code as argument 0 and the qualified method
            // name as argument 1.
            string errorMessage = string.Format(Resources.ErrorMessage, lastError, methodName);
            return new SmartCardException(errorMessage);
        }

        #endregion
    }
}
