/*
 * Wraps one reader connection, either HID or PC/SC, and exposes device details, configuration,
 * firmware and language upload, LED control and tachograph card access on top of it. Device values
 * such as name, identity, firmware version and configuration are read with one command on first
 * access and then cached in fields. Card operations first check that a card is inserted, raise the
 * request timeout for the exchange, and restore the default timeout in a finally block. A full
 * card read builds one byte array from the chip identifiers and then the elementary files for a
 * driver or workshop card, raising progress events as it goes. Close detaches from the connection,
 * and several members treat a null connection as closed.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Valnenix.Files;
using Valnenix.System;
using ObveRix.Utilities;

namespace Valnenix.digiDevice
{
    public class CardReader
    {
        #region members

        /// <summary>
        /// The connection every command goes through; Close sets it to null, and CardReaderType
        /// then reports PCSC because null is not an HIDConnection.
        /// </summary>
        private ConnectionBase connection;
        /// <summary>
        /// Progress state shared between GetTachographCardContents, the per-card readers and
        /// tachoCard_DataReceived; it is non-null only while a full card read is running.
        /// </summary>
        private CardReadProgressEventArgs cardReaderProgress;
        #endregion

        #region events

        /// <summary>
        /// Raised during a full card read with the same CardReadProgressEventArgs instance each
        /// time, updated in place.
        /// </summary>
        public event CardReadProgressEventHandler CardReadProgress;
        /// <summary>
        /// Forwards every DataReceived event of the connection, subscribed in the constructor.
        /// </summary>
        public event DataEventHandler DataReceived;
        public event DataEventHandler DataSent;
        /// <summary>
        /// Raised by UploadFile with a fixed range of 0 to 255, one step per 256-byte frame.
        /// </summary>
        public event FileProgressEventHandler FileProgress;

        protected virtual void OnCardReadProgress(CardReadProgressEventArgs e)
        {
            if (CardReadProgress != null)
                CardReadProgress(this, e);
        }

        protected virtual void OnDataReceived(DataEventArgs e)
        {
            if (DataReceived != null)
                DataReceived(this, e);
        }

        protected virtual void OnDataSent(DataEventArgs e)
        {
            if (DataSent != null)
                DataSent(this, e);
        }

        protected virtual void OnFileProgress(FileProgressEventArgs e)
        {
            if (FileProgress != null)
                FileProgress(this, e);
        }
        #endregion
        #region methods

        /// <summary>
        /// Subscribes to the connection's traffic events so callers of this reader see every byte
        /// sent or received; Close removes the same handlers.
        /// </summary>
        internal CardReader(ConnectionBase connection)
        {
            this.connection = connection;
            connection.DataReceived += new DataEventHandler(connection_DataReceived);
            connection.DataSent += new DataEventHandler(connection_DataSent);
        }

        /// <summary>
        /// Calls Close so the connection no longer holds handlers pointing at this reader.
        /// </summary>
        ~CardReader()
        {
            Close();
        }

        /// <summary>
        /// Safe to call more than once: the null check makes later calls do nothing.
        /// </summary>
        internal void Close()
        {
            if (connection != null) {
                // Removing a new delegate works because delegate equality compares target and
                // method, so it matches the one added in the constructor.
                connection.DataReceived -= new DataEventHandler(connection_DataReceived);
                connection.DataSent -= new DataEventHandler(connection_DataSent);
                connection = null;
            }
        }

        private void connection_DataReceived(object sender, DataEventArgs e)
        {
            OnDataReceived(e);
        }

        private void connection_DataSent(object sender, DataEventArgs e)
        {
            OnDataSent(e);
        }

        /// <summary>
        /// Counts bytes as the card delivers them, but only once Maximum has been set from the card
        /// size; before that, for example during the ATR and chip identifier reads, incoming data
        /// is ignored.
        /// </summary>
        private void tachoCard_DataReceived(object sender, DataEventArgs e)
        {
            if (e.Data != null && cardReaderProgress.Maximum > 0) {
                cardReaderProgress.Value += e.Data.Length;
                OnCardReadProgress(cardReaderProgress);
            }
        }

        #endregion

        #region properties

        public CardReaderType CardReaderType
        {
            get {
                // Any connection that is not HID, including a null one, is treated as PC/SC.
                if (connection is HIDConnection) {
                    return CardReaderType.digicard;
                } else {
                    return CardReaderType.PCSC;
                }
            }
        }

        /// <summary>
        /// Path of the device connection
        /// </summary>
        /// <value>The connection path.</value>
        public string ConnectionPath { get { return connection.ConnectionPath; } }

        /// <summary>
        /// Datetime of the last command.
        /// Used to measure time without communication.
        /// </summary>
        /// <value>The last command time.</value>
        public DateTime LastCommandTime { get { return connection.LastCommandTime; } }

        /// <summary>
        /// Name of the device.
        /// </summary>
        private string name;

        public string Name
        {
            get {
                // Cached after the first successful build; if the result is null or empty, it is
                // rebuilt on each call.
                if (string.IsNullOrEmpty(name)) {
                    switch (CardReaderType) {
                        case CardReaderType.digicard:
                            string manufacturerString = ObveRix.Utilities.Hid.ManufacturerString(connection.ConnectionPath);
                            string productString = ObveRix.Utilities.Hid.ProductString(connection.ConnectionPath);
                            // Strips the manufacturer text out of the product string so it is not
                            // shown twice, e.g. manufacturer "Foo" and product "Foo Reader" give
                            // "Foo Reader (serial)".
                            productString = productString.Replace(manufacturerString, "").Trim();
                            name = String.Format("{0} {1} ({2})", manufacturerString, productString, Identity.SerialNumber);
                            break;
                        case CardReaderType.PCSC:
                            // PC/SC readers have no HID strings, so the connection path serves as
                            // the name.
                            name = ConnectionPath;
                            break;
                        default:
                            name = null;
                            break;
                    }
                }
                return name;
            }
        }

        /// <summary>
        /// Identity of the device
        /// </summary>
        private CardReaderIdentity identity;

        public CardReaderIdentity Identity
        {
            get {
                // For PC/SC a new empty identity is returned on every call and is never cached.
                if (CardReaderType == CardReaderType.PCSC)
                    return new CardReaderIdentity();    // PC/SC doesn't provide identity information

                if (identity == null) {
                    // Takes the HID serial string plus a delegate that, when invoked, reads the
                    // DeviceIdentity configuration section from the device.
                    identity = new CardReaderIdentity(
                        ObveRix.Utilities.Hid.SerialNumberString(connection.ConnectionPath),
                        delegate() {
                            return connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.DeviceIdentity));
                        }
                    );
                }
                return identity;
            }
            // Assigned values are ignored.
            set {
                // no set method implemented as we don't allow
                // the changing of the serial number, or manufacture
                // date.
            }
        }

        /// <summary>
        /// Firmware version of the device
        /// </summary>
        private FirmwareVersion version;

        public FirmwareVersion FirmwareVersion
        {
            get {
                // One FirmwareVersion command on first use; later calls return the cached object.
                if (version == null) {
                    byte[] data = connection.ExecuteCommand(Protocol.FirmwareVersion());
                    version = new FirmwareVersion(data);
                }
                return version;
            }
        }

        /// <summary>
        /// Languages version version of the device
        /// </summary>
        private FirmwareVersion languagesVersion;

        public FirmwareVersion LanguagesVersion
        {
            get {
                if (languagesVersion == null) {
                    // Reads the identity first; for a digicard device type it returns null without
                    // caching, so the identity is checked again on the next call.
                    DeviceTypes deviceType = this.Identity.DeviceType;
                    if (deviceType == DeviceTypes.digicard) return null;

                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.LanguagesVersion));
                    languagesVersion = new FirmwareVersion(data);
                }
                return languagesVersion;
            }
        }

        public void Message(byte x1, byte y1, byte x2, byte y2, string text)
        {
            // The two coordinate pairs and the text are passed unchanged to the protocol message.
            connection.ExecuteCommand(Protocol.Message(x1, y1, x2, y2, text));
        }

        /// <summary>
        /// Configuration of device.
        /// </summary>
        private DeviceConfiguration deviceConfiguration;
        /// <summary>
        /// Languages of the device
        /// </summary>
        private Languages languages;

        public DeviceConfiguration DeviceConfiguration
        {
            get {
                if (deviceConfiguration == null) {
                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.DeviceConfiguration));
                    deviceConfiguration = new DeviceConfiguration(data);
                }
                return deviceConfiguration;
            }
            // Writes to the device first and updates the cache only after the command returns, so
            // a failed write leaves the cached configuration as it was.
            set {
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.DeviceConfiguration, value.ToBytes()));
                deviceConfiguration = value;
            }
        }

        public Languages Languages
        {
            get {
                if (languages == null) {
                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.DeviceLanguages));
                    // The delegate lets the Languages object write changed data back to the
                    // DeviceLanguages section over this reader's connection.
                    languages = new Languages(data, delegate(byte[] configData) {
                                                         connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.DeviceLanguages, configData));
                                    });
                }
                return languages;
            }
        }

        public void Restore()
        {
            connection.ExecuteCommand(Protocol.Restore(0));
        }

        /// <summary>
        /// Does nothing if the file is not a firmware file, and throws from IsFirmwareFile if the
        /// checksum or serial check fails.
        /// </summary>
        public void UploadFirmware(string filename)
        {
            if (IsFirmwareFile(filename)) {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    UploadFile(fs);
                }
            }
        }

        /// <summary>
        /// Uses the same firmware-file checks as UploadFirmware, but uploads only the part of the
        /// file that starts at offset 0x10000.
        /// </summary>
        public void UploadLanguages(string filename)
        {
            if (IsFirmwareFile(filename)) {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)) {

                    // read internal firmware entry to determine save location
                    fs.Position = 0x10000;
                    // The 16 bytes at offset 0x10000 hold an entry whose ASCII digits give the
                    // language type and index.
                    byte[] data = new byte[16];
                    fs.Read(data, 0, 16);
                    // Converts one IA5 character at offset 10 and two at offset 12 from decimal
                    // text, so "3" and "07" give type 3 and index 7; text that is not a number
                    // makes Convert.ToByte throw.
                    byte type = Convert.ToByte(ByteArray.ToIA5String(data, 10, 1));
                    byte index = Convert.ToByte(ByteArray.ToIA5String(data, 12, 2));

                    // seek back to start of languages data
                    fs.Position = 0x10000;
                    // The header read moved the stream 16 bytes forward, so it is rewound before
                    // the upload.
                    UploadFile(fs);

                    // save language dll
                    connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.LanguagesVersion, new byte[] { type, index, 0x20 }));

                    // clear firmware version
                    languagesVersion = null;
                }
            }
        }

        /// <summary>
        /// Returns true only for UpgradeFirmware files that pass both checks, throws
        /// FirmwareFileException if either check fails, and returns false for any other file type.
        /// </summary>
        private bool IsFirmwareFile(string filename)
        {
            // Return true if the selected file is a Firmware file.
            TachographFile tachofile = new TachographFile(filename);
            Types type = tachofile.Type;
            switch (type) {
                case Types.UpgradeFirmware:
                    Valnenix.Files.Firmware firmware = tachofile.Firmware;
                    // The checksum is checked before the serial number, so a corrupt file always
                    // gives the "not recognised" message.
                    if (!firmware.IsChecksumCorrect()) {
                        // invalid checksum
                        throw new FirmwareFileException(Properties.Resources.FirmwareFileNotRecognised);
                    } else if (!firmware.IsUpgradeAllowed(Identity.SerialNumber)) {
                        // device type mismatch (wrong serial number)
                        throw new FirmwareFileException(Properties.Resources.FirmwareFileDeviceMismatch);
                    }
                    return true;
                default:
                    // file isn't firmware
                    return false;
            }
        }

        /// <summary>
        /// Sends the stream as exactly 256 frames numbered 0 to 255 of up to 256 bytes each, so at
        /// most 65536 bytes from the current position are sent.
        /// </summary>
        private void UploadFile(FileStream fs)
        {
            int minimum = 0;
            int maximum = 255;
            // An initial event at 0, then one after each frame from 1 to 255; no event follows
            // frame 255 because the loop breaks first.
            OnFileProgress(new FileProgressEventArgs(minimum, maximum, 0));
            using (BinaryReader br = new BinaryReader(fs)) {
                int read = 0;
                byte frame = 0;

                // upload each 256 byte block
                while (true) {
                    byte[] block = new byte[256];
                    // After the end of the stream Read returns 0, and the block is resized to
                    // empty but still sent, so the frame count stays at 256.
                    read = br.Read(block, 0, 256);
                    Array.Resize(ref block, read);
                    connection.ExecuteCommand(Protocol.FileWrite(0x00, frame, block));
                    // The break comes before the increment so the byte frame counter never wraps
                    // from 255 to 0.
                    if (frame == 255) break;
                    frame++;
                    OnFileProgress(new FileProgressEventArgs(minimum, maximum, frame));
                }
                br.Close();
            }
        }

        public void Reboot()
        {
            // The device is told to reboot before the local connection is closed.
            connection.ExecuteCommand(Protocol.Reboot());
            connection.Disconnect();
        }

        public bool IsCardInserted()
        {
            // Only a null connection is checked here; the card operations below rely on this check
            // through their IsCardInserted call.
            if (connection == null)
                throw new ConnectionClosedException();

            byte[] response = connection.ExecuteCommand(Protocol.IsCardInserted());
            // Only the first response byte is used, converted through Bit to a boolean.
            return (bool)(Bit)response[0];
        }

        public byte[] GetATR()
        {
            if (!IsCardInserted())
                throw new CardRemovedException();

            try {
                // The longer timeout covers the card exchange and is restored in finally, even
                // when the ATR fails.
                connection.RequestTimeout = 15;
                TachographCard card = new TachographCard(connection);
                return card.ATR();
            } finally {
                connection.RequestTimeout = connection.DefaultRequestTimeout;
            }
        }

        /// <summary>
        /// Unlike GetATR, any failure after the insertion check returns Reserved, but a missing
        /// card still throws CardRemovedException.
        /// </summary>
        public EquipmentType GetTachographCardType()
        {
            if (!IsCardInserted())
                throw new CardRemovedException();

            try {
                connection.RequestTimeout = 15;
                TachographCard card = new TachographCard(connection);
                // The ATR and the DF Tachograph selection must come before the card type can be
                // read.
                card.ATR();
                card.SelectDFTachograph();
                // Any failure, such as no tachograph application or a card pulled mid-read, is
                // reported as Reserved rather than thrown.
                return card.GetTachographCardType();
            } catch {
                // no information available
                return EquipmentType.Reserved;
            } finally {
                connection.RequestTimeout = connection.DefaultRequestTimeout;
            }
        }

        /// <summary>
        /// Returns the ICC and IC identification data followed by the elementary files of a driver
        /// or workshop card; any other card type throws SmartCardException.
        /// </summary>
        public byte[] GetTachographCardContents()
        {
            if (!IsCardInserted())
                throw new CardRemovedException();

            try {
                // Maximum starts at 0, so tachoCard_DataReceived does not count bytes until the
                // card-specific reader sets the card size.
                cardReaderProgress = new CardReadProgressEventArgs(Properties.Resources.CardReading, 0, 0, 0);
                OnCardReadProgress(cardReaderProgress);

                connection.RequestTimeout = 15;
                ByteArray data = new ByteArray(0);
                TachographCard card = new TachographCard(connection);
                // This handler is attached to the card object created for this read.
                card.DataReceived += new DataEventHandler(tachoCard_DataReceived);

                card.ATR();
                data.Append(card.GetICC());         // iccIdentification
                data.Append(card.GetIC());          // icIdentification

                card.SelectDFTachograph();
                switch (card.GetTachographCardType()) {
                    case EquipmentType.DriverCard:
                        cardReaderProgress.Status = String.Format(Properties.Resources.CardReadingCard, Properties.Resources.CardTypeDriverCard);
                        OnCardReadProgress(cardReaderProgress);
                        data.Append(GetDriverCardContents(card));
                        return data.ToBytes();
                    case EquipmentType.WorkshopCard:
                        cardReaderProgress.Status = String.Format(Properties.Resources.CardReadingCard, Properties.Resources.CardTypeWorkshopCard);
                        OnCardReadProgress(cardReaderProgress);
                        data.Append(GetWorkshopCardContents(card));
                        return data.ToBytes();
                    default:
                        throw new SmartCardException(Properties.Resources.CardReadNotSupported);
                }
            } finally {
                // Clearing the progress object in finally marks the read as over, whether it
                // succeeded or threw.
                cardReaderProgress = null;
                connection.RequestTimeout = connection.DefaultRequestTimeout;
            }
        }

        /// <summary>
        /// Reads the driver card files in a fixed order and appends them into one array; after each
        /// file, Value is set to the total length so far, replacing any byte counts added by
        /// tachoCard_DataReceived.
        /// </summary>
        private byte[] GetDriverCardContents(TachographCard tachoCard)
        {
            ByteArray data = new ByteArray(0);
            DriverCard card = new DriverCard(tachoCard);

            // The application identification is read first because CardSize, which is used as the
            // progress maximum, is taken from it.
            data.Append(card.GetEFApplicationIdentification());
            cardReaderProgress.Maximum = card.CardSize;
            OnCardReadProgress(cardReaderProgress);

            data.Append(card.GetEFCardCertificate());
            cardReaderProgress.Value = data.Length;

            data.Append(card.GetEFCACertificate());
            cardReaderProgress.Value = data.Length;

            data.Append(card.GetEFIdentification());
            cardReaderProgress.Value = data.Length;
            // The identification file has to be read before the holder's name can be shown;
            // trailing padding is trimmed from both name parts.
            cardReaderProgress.Status = String.Format(Properties.Resources.CardReadingCardName, Properties.Resources.CardTypeDriverCard, card.Identification.cardHolderFirstNames.TrimEnd() + " " + card.Identification.cardHolderSurname.TrimEnd());
            OnCardReadProgress(cardReaderProgress);

            data.Append(card.GetEFCardDownload());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFDrivingLicenceInfo());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFEventsData());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFFaultsData());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFDriverActivityData());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFVehiclesUsed());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFPlaces());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFCurrentUsage());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFControlActivityData());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFSpecificConditions());
            cardReaderProgress.Value = data.Length;
            return data.ToBytes();
        }

        /// <summary>
        /// The same flow as GetDriverCardContents, but it also reads the calibration file and does
        /// not read driving licence information.
        /// </summary>
        private byte[] GetWorkshopCardContents(TachographCard tachoCard)
        {
            ByteArray data = new ByteArray(0);
            WorkshopCard card = new WorkshopCard(tachoCard);

            data.Append(card.GetEFApplicationIdentification());
            // CardSize is available once the application identification has been read.
            cardReaderProgress.Maximum = card.CardSize;
            OnCardReadProgress(cardReaderProgress);

            data.Append(card.GetEFCardCertificate());
            cardReaderProgress.Value = data.Length;

            data.Append(card.GetEFCACertificate());
            cardReaderProgress.Value = data.Length;

            data.Append(card.GetEFIdentification());
            cardReaderProgress.Value = data.Length;
            // The status now shows the holder's trimmed first names and surname, which come from
            // the identification file appended just above.
            cardReaderProgress.Status = String.Format(Properties.Resources.CardReadingCardName, Properties.Resources.CardTypeWorkshopCard, card.Identification.cardHolderFirstNames.TrimEnd() + " " + card.Identification.cardHolderSurname.TrimEnd());
            OnCardReadProgress(cardReaderProgress);

            data.Append(card.GetEFCardDownload());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFCalibration());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFEventsData());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFFaultsData());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFDriverActivityData());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFVehiclesUsed());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFPlaces());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFCurrentUsage());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFControlActivityData());
            cardReaderProgress.Value = data.Length;
            data.Append(card.GetEFSpecificConditions());
            cardReaderProgress.Value = data.Length;
            return data.ToBytes();
        }

        /// <summary>
        /// Only driver cards are supported; the card download file is set to the current UTC time
        /// as a TimeReal, and other card types throw SmartCardException.
        /// </summary>
        public void WriteTachographCardDownloadDate()
        {
            if (!IsCardInserted())
                throw new CardRemovedException();

            try {
                connection.RequestTimeout = 15;
                TachographCard card = new TachographCard(connection);
                card.ATR();
                card.SelectDFTachograph();

                EquipmentType type = card.GetTachographCardType();
                switch (type) {
                    case EquipmentType.DriverCard:
                        DriverCard driverCard = new DriverCard(card);
                        // The card download file is read before it is written, and the value that
                        // is read is discarded.
                        driverCard.GetEFCardDownload();
                        driverCard.WriteEFCardDownload(ByteArray.FromTimeReal((TimeReal)DateTime.UtcNow));
                        break;
                    default:
                        throw new SmartCardException(Properties.Resources.CardWriteNotSupported);
                }
            } finally {
                connection.RequestTimeout = connection.DefaultRequestTimeout;
            }
        }

        /// <summary>
        /// Only workshop cards are supported; their card download file is overwritten with a 16-bit
        /// zero.
        /// </summary>
        public void ResetNoOfCalibrationsSinceDownload()
        {
            if (!IsCardInserted())
                throw new CardRemovedException();

            try {
                connection.RequestTimeout = 15;
                TachographCard card = new TachographCard(connection);
                card.ATR();
                card.SelectDFTachograph();

                EquipmentType type = card.GetTachographCardType();
                switch (type) {
                    case EquipmentType.WorkshopCard:
                        WorkshopCard workshopCard = new WorkshopCard(card);
                        // As in the driver case, the file is read before the write and the value
                        // that is read is unused.
                        workshopCard.GetEFCardDownload();
                        workshopCard.WriteEFCardDownload(ByteArray.FromUInt16(0));
                        break;
                    default:
                        throw new SmartCardException(Properties.Resources.CardWriteNotSupported);
                }
            } finally {
                connection.RequestTimeout = connection.DefaultRequestTimeout;
            }
        }

        /// <summary>
        /// Wraps a raw card command in the reader protocol and returns the device's reply, using
        /// the longer card timeout for this one exchange.
        /// </summary>
        public byte[] Transmit(byte[] command)
        {
            if (connection == null)
                throw new ConnectionClosedException();

            try {
                connection.RequestTimeout = 15;
                return connection.ExecuteCommand(Protocol.CardCommand(command));
            } finally {
                connection.RequestTimeout = connection.DefaultRequestTimeout;
            }
        }

        public int BatteryLevel()
        {
            byte[] response = connection.ExecuteCommand(Protocol.BatteryLevel());
            // The first response byte is capped at 8 and scaled to a percentage, then truncated: 6
            // gives 75, 5 gives 62 (from 62.5), and 8 or more gives 100.
            return (int)((double)Math.Min(8, (int)response[0]) / 8 * 100);
        }

        public void LEDColor(LEDColor color)
        {
            // Turning the LED off is allowed after Close; with a null connection CardReaderType is
            // PCSC, so the switch below does nothing.
            if (connection == null && color != Valnenix.digiDevice.LEDColor.Off)
                throw new ConnectionClosedException();

            switch (CardReaderType) {
                case CardReaderType.digicard:
                    try {
                        connection.ExecuteCommand(Protocol.LEDColor(color));
                    } catch (Exception e) {
                        // Errors are swallowed only when switching off, so a failed "off" during
                        // teardown does not throw, while any other color rethrows.
                        if (color != Valnenix.digiDevice.LEDColor.Off) throw e;
                    }
                    break;
                // PC/SC readers have no controllable LED, so this does nothing.
                case CardReaderType.PCSC:
                    break;
            }
        }

        /// <summary>
        /// Flash device in chosen color at chosen interval.
        /// </summary>
        /// <param name="color">Color to show</param>
        /// <param name="interval">Interval between flashes in milliseconds</param>
        /// <param name="count">Total number of flashes</param>
        public void LEDFlash(LEDColor color, int interval, int count)
        {
            // Flashing against Off means the last tick of each cycle turns the LED off.
            LEDFlash(color, Valnenix.digiDevice.LEDColor.Off, interval, count);
        }

        /// <summary>
        /// Flash device between two colors at chosen interval.
        /// </summary>
        /// <param name="color">First color to show</param>
        /// <param name="alternate">Second color to show</param>
        /// <param name="interval">Interval between flashes in milliseconds</param>
        /// <param name="count">Total number of flashes</param>
        public void LEDFlash(LEDColor color, LEDColor alternate, int interval, int count)
        {
            if (connection == null)
                throw new ConnectionClosedException();

            // On PC/SC the colors and timing are not used; instead the card ATR and DF Tachograph
            // selection are attempted, and any failure is ignored.
            if (CardReaderType == CardReaderType.PCSC) {
                try {
                    TachographCard card = new TachographCard(connection);
                    card.ATR();
                    card.SelectDFTachograph();
                } catch {
                    // must be no card.
                }
            } else {
                // The Timer(TimerCallback) constructor does not start the timer, so timer is
                // assigned before the first callback that may dispose it.
                Timer timer = null; int i = 0;
                timer = new Timer(delegate(object state) {
                    try {
                        // Even ticks show the first color and odd ticks the alternate; with count
                        // 3 the sequence runs color, alternate, color, alternate, color,
                        // alternate, and then the timer is disposed.
                        if (i % 2 == 0) {
                            LEDColor(color);
                        } else {
                            LEDColor(alternate);
                        }
                    } catch { }
                    i++;
                    if (i == count * 2) timer.Dispose();
                });
                // Starts the first tick at once and repeats every interval milliseconds on a
                // thread-pool thread; the method returns without waiting.
                timer.Change(0, interval);
            }
        }

        public bool IsFeatureSupported(Feature feature)
        {
            switch (feature) {
                case Feature.FirmwareUpgradeable:
                    // True only for HID readers whose serial number starts with "15"; the same
                    // test is used for both features.
                    return CardReaderType == CardReaderType.digicard &&
                            (Identity.SerialNumber.Substring(0, 2) == "15");
                case Feature.IsMultilingual:
                    return CardReaderType == CardReaderType.digicard &&
                            (Identity.SerialNumber.Substring(0, 2) == "15");
                default:
                    // Any other feature is reported as unsupported.
                    return false;
            }
        }
        #endregion
    }
}
