/*
 * Wraps one ConnectionBase in a typed API for a device. Each member builds a request with
 * Protocol, sends it through connection.ExecuteCommand and decodes the reply bytes into model
 * objects. Most read properties cache their result in a field on first access, and setters write
 * to the device before caching the given object. The clear delegates, FileStatus and the mobile
 * network setters set fields back to null so the next access reads the device again. File
 * transfers walk a list of block IDs page by page and report through Progress, and the
 * connection's BatteryLow, DataReceived and DataSent events are re-raised with this Device as
 * sender until Close detaches them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Valnenix.Files;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Only internal code can construct it. From then until Close runs, the object holds the
    /// connection and its three event subscriptions.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Every command goes through this object. Close sets it to null, after which any member
        /// that reaches it throws NullReferenceException unless it returns an already cached value.
        /// </summary>
        ConnectionBase connection;

        /// <summary>
        /// Cache fields: null means not read yet. Each getter fills its field on first access with
        /// one or more device commands and returns the same instance afterwards.
        /// </summary>
        DeviceIdentity identity;
        FirmwareVersion version;
        FirmwareVersion languagesVersion;

        // Directory, Download Log and Last Downloads
        DirectoryListItems directoryList;
        /// <summary>
        /// Set back to null by the clear delegate handed to DownloadLogItems, so the log is read
        /// again after a clear.
        /// </summary>
        DownloadLogItems downloadLog;
        /// <summary>
        /// Set back to null by the clear delegate handed to LastDownloadItems. The add delegate
        /// leaves it as it is.
        /// </summary>
        LastDownloadItems lastDownloads;

        // Configuration
        DeviceConfiguration deviceConfiguration;
        /// <summary>
        /// Built once with three delegates. Nothing in this class sets it back to null.
        /// </summary>
        WiFiAccessPoints wifiAccessPoints;
        LANConnection lanConnection;
        MobileNetwork mobileNetwork;
        /// <summary>
        /// Set back to null by both the MobileNetwork setter and the MobileNetworks setter.
        /// </summary>
        MobileNetworks mobileNetworks;
        ProxyServer proxyServer;
        ServerConfiguration serverConfiguration;
        /// <summary>
        /// Holds the section byte arrays that the VUDownloadOptions property reads and writes
        /// together.
        /// </summary>
        VUDownloadOptions vuDownloadOptions;

        #region internal

        /// <summary>
        /// Raised through OnBatteryLow when the connection reports a low battery. Raising it does
        /// not change IsBatteryLow.
        /// </summary>
        internal event EventHandler BatteryLow;

        /// <summary>
        /// Subscribes to the connection's three events so they can be re-raised with this Device as
        /// sender. Close undoes these subscriptions.
        /// </summary>
        internal Device(ConnectionBase connection)
        {
            this.connection = connection;
            this.connection.BatteryLow += new EventHandler(connection_BatteryLow);
            this.connection.DataReceived += new DataEventHandler(connection_DataReceived);
            this.connection.DataSent += new DataEventHandler(connection_DataSent);
        }

        /// <summary>
        /// Runs Close when the object is finalized. Because Close checks for null, an earlier
        /// explicit Close makes this call do nothing.
        /// </summary>
        ~Device()
        {
            Close();
        }

        /// <summary>
        /// Removing with new delegate instances works because delegate equality compares target and
        /// method. The null check means a second call does nothing.
        /// </summary>
        internal void Close()
        {
            if (this.connection != null)
            {
                this.connection.BatteryLow -= new EventHandler(connection_BatteryLow);
                this.connection.DataReceived -= new DataEventHandler(connection_DataReceived);
                this.connection.DataSent -= new DataEventHandler(connection_DataSent);
                this.connection = null;
            }
        }

        private void connection_BatteryLow(object sender, EventArgs e)
        {
            OnBatteryLow();
        }

        /// <summary>
        /// Forwards each data event from the connection through the protected On methods, so
        /// subscribers see the Device as sender, not the connection.
        /// </summary>
        private void connection_DataReceived(object sender, DataEventArgs e)
        {
            OnDataReceived(e);
        }

        private void connection_DataSent(object sender, DataEventArgs e)
        {
            OnDataSent(e);
        }
        #endregion

        public ConnectionType ConnectionType
        {
            get
            {
                // Only an HIDConnection maps to USBHid. Any other ConnectionBase subtype is
                // reported as USBSerialPort.
                if (this.connection is HIDConnection) return ConnectionType.USBHid;
                else return ConnectionType.USBSerialPort;
            }
        }

        public string ConnectionPath
        {
            get
            {
                // Read straight from the connection each time without caching, as LastCommandTime
                // is.
                return connection.ConnectionPath;
            }
        }

        public DateTime LastCommandTime
        {
            get
            {
                return connection.LastCommandTime;
            }
        }

        public DeviceIdentity Identity
        {
            get
            {
                // Read once from the DeviceIdentity section and then cached. LanguagesVersion,
                // UploadFile and IsFeatureSupported all read this value, so it is often what sends
                // the first command.
                if (this.identity == null)
                {
                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.DeviceIdentity));
                    this.identity = new DeviceIdentity(data);
                }
                return this.identity;
            }
            set
            {
            }
        }

        public FirmwareVersion FirmwareVersion
        {
            get
            {
                // Cached after the first read. IsFeatureSupported compares it with minimum
                // versions, so the first feature check can send this command.
                if (this.version == null)
                {
                    byte[] data = connection.ExecuteCommand(Protocol.FirmwareVersion());
                    this.version = new FirmwareVersion(data);
                }
                return this.version;
            }
        }

        public FirmwareVersion LanguagesVersion
        {
            get
            {
                if (this.languagesVersion == null)
                {
                    byte[] data;
                    // Reading Identity here may itself send a command the first time.
                    switch (this.Identity.DeviceType)
                    {
                        // These cases return without setting languagesVersion, so every access
                        // runs the switch again. Identity is cached by then, so no further command
                        // is sent.
                        case DeviceTypes.digifobpro:
                        case DeviceTypes.digipostpro:
                        case DeviceTypes.iTrack:
                            // these device types do not have a language file
                            return null;
                        case DeviceTypes.digivu:
                        case DeviceTypes.digidl:
                            {
                                // digivu and digidl get a fixed 0.0 version with no device
                                // command, and it is cached like a read result.
                                this.languagesVersion = new FirmwareVersion(0, 0);
                                break;
                            }
                        default:
                            {
                                // Every other device type reads the LanguagesVersion config
                                // section and decodes it.
                                data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.LanguagesVersion));
                                this.languagesVersion = new FirmwareVersion(data);
                                break;
                            }
                    }
                }
                return this.languagesVersion;
            }
        }

        #region Services
        /// <summary>
        /// Sends the two coordinate pairs and the text in one command. The reply is ignored and
        /// nothing is cached.
        /// </summary>
        public void Message(byte x1, byte y1, byte x2, byte y2, string text)
        {
            connection.ExecuteCommand(Protocol.Message(x1, y1, x2, y2, text));
        }

        /// <summary>
        /// Backup files and settings into User Flash file 2
        /// </summary>
        public void Backup()
        {
            // The timeout is raised to 10 only for the Backup command and is set back to the
            // default once it returns.
            connection.RequestTimeout = 10;
            connection.ExecuteCommand(Protocol.Backup());
            connection.RequestTimeout = connection.DefaultRequestTimeout;
        }

        /// <summary>
        /// Restore files and settings from User Flash file 2
        /// (the fileID is assumed that a 'file' was already uploaded to the device)
        /// </summary>
        /// <param name="fileID"></param>
        public void Restore(byte fileID)
        {
            // The file info is read first so the file type can be checked before Restore is sent.
            byte[] data = connection.ExecuteCommand(Protocol.FileInfo(fileID));
            // Only the low 4 bits of the first file-info byte hold the file type. A restore is
            // started only from a file whose type is UpgradeFirmware.
            if ((data[0] & 0xF) == (byte)Types.UpgradeFirmware)
            {
                connection.ExecuteCommand(Protocol.Restore(fileID));
            }
            else
            {
                // A file that UploadFile stored with the PortableFirmware type fails the check
                // above and ends here. No restore command is sent.
                throw new FirmwareFileException(Properties.Resources.FirmwareFileNotRecognised);
            }
        }

        /// <summary>
        /// The device enters configuration mode.
        /// </summary>
        public void BeginConfiguration()
        {
            // Pairs with EndConfiguration. This class does not track whether configuration mode is
            // active.
            connection.ExecuteCommand(Protocol.BeginConfiguration());
        }

        /// <summary>
        /// The device leaves configuration mode.
        /// </summary>
        public void EndConfiguration()
        {
            connection.ExecuteCommand(Protocol.EndConfiguration());
        }

        /// <summary>
        /// Reboot the device.
        /// </summary>
        public void Reboot()
        {
            // The connection is disconnected right after the reboot command. This object still
            // holds the connection and all cached values.
            connection.ExecuteCommand(Protocol.Reboot());
            connection.Disconnect();
        }

        /// <summary>
        /// Returns the number of free blocks in the User Flash.
        /// </summary>
        /// <returns>int - number of free blocks</returns>
        public int FreeBlocks()
        {
            // The count is taken as a 16-bit value from the first two reply bytes. UploadFile
            // compares its block estimate against this number.
            byte[] data = connection.ExecuteCommand(Protocol.FreeBlocks());
            return ByteArray.ToInt16(data, 0);
        }
        #endregion

        #region Directory, Download Log, Last downloads
        public DirectoryListItems DirectoryList
        {
            get
            {
                if (this.directoryList == null)
                {
                    // DirectoryListItems receives a refresh delegate instead of a list. Each time
                    // the delegate is invoked it sends FileDirectory, then one FileInfo per file
                    // ID, and returns a new list.
                    this.directoryList = new DirectoryListItems(new DirectoryListItemsRefresh(delegate(out int requiresArchiving)
                    {
                        // requiresArchiving starts from 0 on each invocation, so it always counts
                        // the current reply only.
                        requiresArchiving = 0;
                        List<DirectoryListItem> retval = new List<DirectoryListItem>();
                        // The timeout is 5 only for the directory command. Each FileInfo below
                        // uses the default.
                        connection.RequestTimeout = 5;
                        byte[] file_ids = connection.ExecuteCommand(Protocol.FileDirectory());
                        connection.RequestTimeout = connection.DefaultRequestTimeout;

                        // Each reply byte is one file ID, so an empty directory reply gives an
                        // empty list and a zero count.
                        foreach (byte file_id in file_ids)
                        {
                            byte[] data = connection.ExecuteCommand(Protocol.FileInfo(file_id));
                            // FileInfo is parsed as byte 0 (whose low 4 bits Restore reads as the
                            // file type), a 24-bit length from byte 1, a TimeReal from byte 4 and
                            // 56 bytes from offset 8.
                            DirectoryListItem item = new DirectoryListItem(
                                file_id, data[0], ByteArray.ToUInt24(data, 1), ByteArray.ToTimeReal(data, 4), ByteArray.Subbyte(data, 8, 56));
                            // Only driver card and vehicle unit files without the archived
                            // status bit count towards requiresArchiving.
                            if (((byte)item.Status & (byte)Status.Archived) != (byte)Status.Archived &&
                                (item.Type == Types.DriverCard || item.Type == Types.VehicleUnit))
                                requiresArchiving++;
                            retval.Add(item);
                        }
                        return retval;
                    }));
                }
                return this.directoryList;
            }
        }

        public DownloadLogItems DownloadLog
        {
            get
            {
                if (this.downloadLog == null)
                {
                    // The clear delegate sends DownloadLogClear and drops the cache, so the next
                    // DownloadLog access reads the device again. The old DownloadLogItems instance
                    // is not emptied here.
                    DownloadLogItems log = new DownloadLogItems(new DownloadLogItemsClear(delegate()
                    {
                        connection.ExecuteCommand(Protocol.DownloadLogClear());

                        this.downloadLog = null;
                    }));
                    // offset grows by 8 with each request, and paging stops at the first empty
                    // reply. An empty first reply leaves the log empty.
                    byte offset = 0;
                    byte[] data;
                    int startByte;
                    byte[] input;
                    do
                    {
                        startByte = 0;
                        data = connection.ExecuteCommand(Protocol.DownloadLogDirectory(offset));

                        // Each reply is cut into 32-byte records: a byte at 0, a 24-bit value at
                        // 1, a TimeReal at 4 and 24 bytes from 8. A 96-byte reply therefore adds
                        // three entries.
                        while (startByte < data.Length)
                        {
                            input = ByteArray.Subbyte(data, startByte, 32);
                            log.Add(new DownloadLogItem(input[0], ByteArray.ToUInt24(input, 1), ByteArray.ToTimeReal(input, 4), ByteArray.Subbyte(input, 8, 24)));

                            startByte += 32;
                        }

                        offset += 8;
                    }
                    while (data.Length != 0);

                    // The log is cached only once every page was read, so a failed read is not
                    // kept as the whole log.
                    this.downloadLog = log;
                }
                return this.downloadLog;
            }
        }

        public LastDownloadItems LastDownloads
        {
            get
            {
                if (this.lastDownloads == null)
                {
                    // The add delegate only sends LastDownloadsAdd and keeps the cache. The clear
                    // delegate sends LastDownloadsClear and drops the cache.
                    LastDownloadItems list = new LastDownloadItems(new LastDownloadItemsAdd(delegate(string registration, TimeReal lastDownload)
                    {
                        connection.ExecuteCommand(Protocol.LastDownloadsAdd(registration, lastDownload));
                    }),
                    new LastDownloadItemsClear(delegate()
                    {
                        connection.ExecuteCommand(Protocol.LastDownloadsClear());

                        this.lastDownloads = null;
                    }));

                    // The count is read first, then each entry by index from 0 to count - 1. A
                    // count of 0 sends no read commands and gives an empty list.
                    byte[] data = connection.ExecuteCommand(Protocol.LastDownloadsCount());
                    int count = ByteArray.ToUInt16(data, 0);
                    for (ushort i = 0; i < count; i++)
                    {
                        data = connection.ExecuteCommand(Protocol.LastDownloadsRead(i));

                        Encoding encoding = Encoding.GetEncoding("iso-8859-1");
                        // Each entry is 14 bytes of ISO-8859-1 text followed by a TimeReal at
                        // offset 14. Trailing NUL characters are trimmed, so a 7-character
                        // registration padded with 7 zero bytes becomes a 7-character string.
                        list.Add(new LastDownloadItem(i, encoding.GetString(ByteArray.Subbyte(data, 0, 14)).TrimEnd(new char[] { (char)0x0 }), ByteArray.ToTimeReal(data, 14)));
                    }
                    // Cached only once every entry was read, as the download log.
                    this.lastDownloads = list;
                }

                return this.lastDownloads;
            }
        }
        #endregion

        #region Firmware
        public byte[] DownloadFile(DirectoryListItem file)
        {
            int progress = 0;
            // The page count uses ceiling division. With PageSize 256 and a 600-byte file, max =
            // 599 / 256 + 1 = 3.
            int max = (file.Length - 1) / Protocol.Memory.PageSize + 1;
            OnProgress(new FileProgressEventArgs(progress, max, 0));

            // FileBlocks returns one block ID per byte. The copy keeps them because data is reused
            // for each page reply.
            byte[] data = connection.ExecuteCommand(Protocol.FileBlocks(file.FileID));

            // set max to file length
            int blockCount = data.Length;
            byte[] fileblocks = new byte[blockCount];
            Array.Copy(data, fileblocks, blockCount);

            // read the file from the device
            ByteArray content = new ByteArray(0);
            byte page = 0;
            int j = 0;
            // The loop runs at least once and stops when content reaches file.Length. The block
            // list must hold enough IDs for every page, or fileblocks[j] throws
            // IndexOutOfRangeException.
            do
            {
                data = connection.ExecuteCommand(Protocol.FileRead(fileblocks[j], page));
                // Each page adds at most the bytes still missing, so the last page is trimmed. In
                // the 600-byte case it adds 256, 256 and then 88.
                content.Append(data, Math.Min(Protocol.Memory.PageSize, file.Length - content.Length));

                // page is a byte, so it has to be reset by hand at 0xFF. Incrementing past 0xFF
                // would wrap to 0 but would not move j on to the next block ID.
                if (page == 0xFF)
                {
                    page = 0x00;
                    j++;
                }
                else
                {
                    page++;
                }

                // The position is the page within the current block plus whole blocks times
                // BlockPageCount. It is taken after the increment, so it equals the pages read so
                // far, and the progress argument stays 0.
                OnProgress(new FileProgressEventArgs(progress, max, page + j * Protocol.Memory.BlockPageCount));
            } while (content.Length < file.Length);

            return content.ToBytes();
        }

        public byte[] DownloadAnalysis(DirectoryListItem file)
        {
            // The first analysis page is read before the loop because its byte 3 holds the block
            // count that sets the length.
            byte[] data = connection.ExecuteCommand(Protocol.FileRead(file.FileID, Protocol.Memory.AnalysisFilePageOffset));
            int file_block_count = data[3];
            // The length is (count + 1) * 128, so a byte 3 of 2 gives 384 bytes.
            int file_length = (file_block_count + 1) * 128;

            int progress = 0;
            int max = (file_length - 1) / Protocol.Memory.PageSize + 1;
            OnProgress(new FileProgressEventArgs(progress, max, 0));

            ByteArray content = new ByteArray(0);
            byte page = Protocol.Memory.AnalysisFilePageOffset;
            do
            {
                // The page already held in data is appended first. A new page is read only after
                // the length check, so no page past the end is requested.
                content.Append(data, Math.Min(Protocol.Memory.PageSize, file_length - content.Length));

                // page is a byte that starts at 128, so it reaches 255 after 127
                // increments. After that it wraps to 0.
                page++;
                // The reported position counts pages read since AnalysisFilePageOffset.
                OnProgress(new FileProgressEventArgs(progress, max, page - Protocol.Memory.AnalysisFilePageOffset));

                if (content.Length >= file_length) break;

                data = connection.ExecuteCommand(Protocol.FileRead(file.FileID, page));
            }
            while (true);

            return content.ToBytes();
        }

        public byte UploadFile(string filename)
        {
            byte fileid = 0x00;
            // TachographFile reads the file to find its type. Only UpgradeFirmware images go
            // through the checksum and serial-number checks below.
            TachographFile file = new TachographFile(filename);
            Types type = file.Type;

            if (type == Types.UpgradeFirmware)
            {
                Valnenix.Files.Firmware firmware = file.Firmware;
                // A bad checksum rejects the file before any command is sent. The serial checks
                // below read Identity, which may send its command the first time.
                if (!firmware.IsChecksumCorrect()) throw new FirmwareFileException(Properties.Resources.FirmwareFileNotRecognised);
                if (!firmware.IsUpgradeAllowed(this.Identity.SerialNumber))
                {
                    // A firmware image that is not allowed as an upgrade, but is allowed as
                    // portable for this serial number, is stored under the PortableFirmware
                    // type instead of UpgradeFirmware.
                    if (firmware.IsPortableAllowed(this.Identity.SerialNumber))
                    {
                        type = Types.PortableFirmware;
                    }
                    else
                    {
                        throw new FirmwareFileException(Properties.Resources.FirmwareFileDeviceMismatch);
                    }
                }
            }

            // Free blocks are queried before the file is opened. Both size checks throw before
            // FileCreate, so a rejected file creates nothing on the device.
            int freeBlocks = FreeBlocks();
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The estimate is Length / BlockSize + 1, which always adds one block. With
                // BlockSize 4096, a 4096-byte file counts as 2 blocks against MaxBlocksPerFile and
                // freeBlocks.
                if (stream.Length / Protocol.Memory.BlockSize + 1 > Protocol.Memory.MaxBlocksPerFile) throw new FileSizeExceededException();
                if (stream.Length / Protocol.Memory.BlockSize + 1 > freeBlocks) throw new MemoryFullException(freeBlocks, stream.Length);

                // FileCreate gets the type, which may have been changed to PortableFirmware above.
                // The first block ID in the reply also serves as the returned file ID.
                byte[] data = connection.ExecuteCommand(Protocol.FileCreate(type, file.Length, file.GetDeviceFileHeader()));
                int blockCount = data.Length;
                byte[] fileblocks = new byte[blockCount];
                Array.Copy(data, fileblocks, blockCount);
                fileid = fileblocks[0];

                int progress = 0;
                int max = (int)(stream.Length / Protocol.Memory.PageSize) + 1;
                OnProgress(new FileProgressEventArgs(progress, max, 0));

                BinaryReader reader = new BinaryReader(stream);

                int readcount = 0;
                int j = 0;
                byte page = 0;
                do
                {
                    byte[] buffer = new byte[Protocol.Memory.PageSize];
                    // Read returns up to PageSize bytes, and 0 marks the end of the stream and
                    // ends the loop. An empty file therefore writes no pages but is still created
                    // and typed.
                    readcount = reader.Read(buffer, 0, Protocol.Memory.PageSize);

                    if (readcount == 0)
                    {
                        break;
                    }

                    // A short last read is trimmed so FileWrite sends only the bytes actually
                    // read.
                    Array.Resize(ref buffer, readcount);

                    this.connection.ExecuteCommand(Protocol.FileWrite(fileblocks[j], page, buffer));

                    // Same per-block page wrap as DownloadFile: after page 0xFF, writing moves on
                    // to the next block ID at page 0.
                    if (page == 0xFF)
                    {
                        page = 0x00;
                        j++;
                    }
                    else
                    {
                        page++;
                    }

                    OnProgress(new FileProgressEventArgs(progress, max, page + j * Protocol.Memory.BlockPageCount));
                }
                while (true);

                reader.Close();
            }

            // The type is set only after every page is written, using the same type given to
            // FileCreate. The directoryList cache is not dropped by an upload.
            connection.ExecuteCommand(Protocol.FileType(fileid, type));

            return fileid;
        }
        #endregion

        #region Delete
        public void DeleteAllFiles()
        {
            // The timeout of 600 covers only the delete command, and finally restores the default
            // even when ExecuteCommand throws.
            connection.RequestTimeout = 600;
            try
            {
                connection.ExecuteCommand(Protocol.DeleteAllFiles());
            }
            finally
            {
                connection.RequestTimeout = connection.DefaultRequestTimeout;
            }
        }

        public void DeleteFile(byte fileID)
        {
            // Works like DeleteAllFiles for one file. Neither delete method drops directoryList,
            // which FileStatus does.
            connection.RequestTimeout = 600;
            try
            {
                connection.ExecuteCommand(Protocol.DeleteFile(fileID));
            }
            finally
            {
                connection.RequestTimeout = connection.DefaultRequestTimeout;
            }
        }
        #endregion

        public void FileStatus(byte fileID, Status status)
        {
            connection.ExecuteCommand(Protocol.FileStatus(fileID, status));
            // Dropping directoryList makes the next DirectoryList access build a new collection
            // that reads the changed status.
            this.directoryList = null;
        }

        public DeviceConfiguration DeviceConfiguration
        {
            get
            {
                if (this.deviceConfiguration == null)
                {
                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.DeviceConfiguration));
                    this.deviceConfiguration = new DeviceConfiguration(data);
                }
                return this.deviceConfiguration;
            }
            set
            {
                // The write comes first, so if ExecuteCommand throws, the old cache stays.
                // Otherwise the caller's instance itself becomes the cache. LANConnection,
                // ProxyServer and ServerConfiguration work the same way.
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.DeviceConfiguration, value.ToBytes()));
                this.deviceConfiguration = value;
            }
        }

        public byte[] DeviceStatus
        {
            get
            {
                // Not cached: every get and every set is one command carrying raw bytes, as
                // CurrentStatus is.
                return connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.DeviceStatus));
            }
            set
            {
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.DeviceStatus, value));
            }
        }

        public byte[] CurrentStatus()
        {
            return connection.ExecuteCommand(Protocol.CurrentStatus());
        }

        public WiFiAccessPoints WiFiAccessPoints
        {
            get
            {
                if (this.wifiAccessPoints == null)
                {
                    this.wifiAccessPoints = new WiFiAccessPoints(
                        // doReplace
                        new WiFiAccessPointsReplace(delegate(byte position, WiFiConnection wifi, LANConnection lan, ServerConfiguration server, ProxyServer proxy)
                        {
                            // A replace writes the WiFi, LAN, Server and Proxy records at the same
                            // index in that order. If one write throws, the earlier ones stay
                            // written.
                            connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.IndexedSections.WiFi, position, wifi.ToBytes()));
                            connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.IndexedSections.LAN, position, lan.ToBytes()));
                            connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.IndexedSections.Server, position, server.ToBytes()));
                            connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.IndexedSections.Proxy, position, proxy.ToBytes()));
                        }),
                        // doClear
                        new WiFiAccessPointsClear(delegate()
                        {
                            // Clear rewrites WiFi indexes 0 to 9 with a default WiFiConnection.
                            // The LAN, Server and Proxy records at those indexes are left as they
                            // are.
                            for (byte i = 0; i < 10; i++)
                            {
                                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.IndexedSections.WiFi, i, new WiFiConnection().ToBytes()));
                            }
                        }),
                        // doInsertAt
                        new WiFiAccessPointsInsertAt(delegate(byte position)
                        {
                            // InsertAt reads the WiFi record at position and asks the collection
                            // whether it is valid. It uses this.wifiAccessPoints, which is set
                            // only after the constructor returns, so the collection must not call
                            // this delegate from its constructor.
                            byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.IndexedSections.WiFi, position));
                            WiFiConnection wifi = new WiFiConnection(data);

                            if (this.wifiAccessPoints.IsValid(wifi))
                            {
                                data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.IndexedSections.LAN, position));
                                LANConnection lan = new LANConnection(data);

                                data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.IndexedSections.Server, position));
                                ServerConfiguration server = new ServerConfiguration(data);

                                data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.IndexedSections.Proxy, position));
                                ProxyServer proxy = new ProxyServer(data);

                                this.wifiAccessPoints.InsertAt(position, wifi, lan, server, proxy);
                            }
                            else
                            {
                                // For an invalid WiFi record the other three sections are not
                                // read, and default objects are inserted in their place.
                                this.wifiAccessPoints.InsertAt(position, wifi, new LANConnection(), new ServerConfiguration(), new ProxyServer());
                            }
                        })
                    );
                }
                return this.wifiAccessPoints;
            }
        }

        public LANConnection LANConnection
        {
            get
            {
                if (this.lanConnection == null)
                {
                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.LANConnection));
                    this.lanConnection = new LANConnection(data);
                }
                return this.lanConnection;
            }
            set
            {
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.LANConnection, value.ToBytes()));
                this.lanConnection = value;
            }
        }

        public MobileNetwork MobileNetwork
        {
            get
            {
                if (this.mobileNetwork == null)
                {
                    // Reads only the first MobileNetworks slot. The MobileNetworks list reads the
                    // same slot again as its entry 0, and the two objects are cached separately.
                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.MobileNetworks));
                    this.mobileNetwork = new MobileNetwork(data);
                }
                return this.mobileNetwork;
            }
            set
            {
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.MobileNetworks, value.ToBytes()));
                this.mobileNetwork = value;
                // Slot 0x43 is also the first of MobileNetworks, so that list is read again.
                this.mobileNetworks = null;
            }
        }

        public MobileNetworks MobileNetworks
        {
            get
            {
                if (this.mobileNetworks == null)
                {
                    // The Modem section is read first and handed to MobileNetworks together with a
                    // delegate that writes the Modem section back whenever it is called.
                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.Modem));
                    MobileNetworks networks = new MobileNetworks(data, new SetConfiguration(delegate(byte[] d) { connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.Modem, d)); }));

                    // The 12 slots from ConfigSections.MobileNetworks upwards are then read one by
                    // one, so building the list costs 13 commands.
                    for (byte i = 0; i < 12; i++)
                    {
                        data = connection.ExecuteCommand(Protocol.ConfigRead((byte)(Protocol.ConfigSections.MobileNetworks + i)));
                        networks.Add(new MobileNetwork(data));
                    }
                    // Cached only once all 12 slots were read, as the download log.
                    this.mobileNetworks = networks;
                }
                return this.mobileNetworks;
            }
            // The setter drops the cached mobileNetworks list and MobileNetwork (slot 0), so both
            // are read again from the device.
            set
            {
                // index counts the written slots and is shared by both loops, so the zero-fill
                // resumes where the list ended. A 3-item list writes slots 0 to 2 and clears 3 to
                // 11.
                int index = 0;
                foreach (MobileNetwork network in value)
                {
                    // Only the 12 slots 0x43 to 0x4E hold networks; 0x4F is the ProxyServer's, so
                    // entries past the twelfth are not written.
                    if (index == 12)
                        break;
                    connection.ExecuteCommand(Protocol.ConfigWrite((byte)(Protocol.ConfigSections.MobileNetworks + index), network.ToBytes()));
                    index++;
                }

                // Slots beyond the given list are overwritten with 96 zero bytes, so networks
                // removed from the list are also removed on the device.
                while (index < 12)
                {
                    connection.ExecuteCommand(Protocol.ConfigWrite((byte)(Protocol.ConfigSections.MobileNetworks + index), new byte[96]));
                    index++;
                }
                this.mobileNetworks = null;
                this.mobileNetwork = null;
            }
        }

        public MobileNetworkInfo MobileNetworkInfo()
        {
            byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.MobileNetworkInfo));
            // Not cached: every call reads the section again and returns a new object.
            return new MobileNetworkInfo(data);
        }

        public ProxyServer ProxyServer
        {
            get
            {
                if (this.proxyServer == null)
                {
                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.ProxyServer));
                    this.proxyServer = new ProxyServer(data);
                }
                return this.proxyServer;
            }
            set
            {
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.ProxyServer, value.ToBytes()));
                this.proxyServer = value;
            }
        }

        public ServerConfiguration ServerConfiguration
        {
            get
            {
                if (this.serverConfiguration == null)
                {
                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.ServerConfiguration));
                    this.serverConfiguration = new ServerConfiguration(data);
                }
                return this.serverConfiguration;
            }
            set
            {
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.ServerConfiguration, value.ToBytes()));
                this.serverConfiguration = value;
            }
        }

        public WiFiScanInfoCollection WiFiScan()
        {
            WiFiScanInfoCollection wifiScanData = new WiFiScanInfoCollection();

            // A Wi-Fi scan can take a long time, so the timeout is raised to 600 and then
            // restored, also when the scan throws.
            connection.RequestTimeout = 600;
            byte[] data;
            try
            {
                data = connection.ExecuteCommand(Protocol.WiFiScan());
            }
            finally
            {
                connection.RequestTimeout = connection.DefaultRequestTimeout;
            }

            // ToIA5String is given start 4 and data.Length - 6, and the text is split on CRLF with
            // empty lines removed.
            string s = ByteArray.ToIA5String(data, 4, data.Length - 6);
            string[] lines = s.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                // A line with fewer than five fields, a non-number or a value above 255 throws
                // inside this try and is skipped by the empty catch. The other lines are still
                // added.
                try
                {
                    // Fields are split on plain commas: fields 1 and 3 become bytes, and field 4
                    // is the name with double quotes removed. A line x,6,y,80,"Net" gives 6, 80
                    // and Net.
                    string[] fields = line.Split(',');
                    wifiScanData.Add(new WiFiScanInfo(Convert.ToByte(fields[1]), Convert.ToByte(fields[3]), fields[4].Replace("\"", "")));
                }
                catch { }
            }

            return wifiScanData;
        }

        public VUDownloadOptions VUDownloadOptions
        {
            get
            {
                if (vuDownloadOptions == null)
                {
                    // Each section is read into a new object. The date-range section is read only
                    // when IsFeatureSupported allows it, and that check may first read Identity
                    // and FirmwareVersion.
                    VUDownloadOptions options = new VUDownloadOptions();

                    byte[] data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.VULatest));
                    options.LatestBytes = data;

                    data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.VUAll));
                    options.AllBytes = data;

                    data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.VUCustom));
                    options.CustomBytes = data;

                    data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.VUTechnical));
                    options.Technical = data;

                    if (IsFeatureSupported(Feature.VUDownloadDateRange))
                    {
                        data = connection.ExecuteCommand(Protocol.ConfigRead(Protocol.ConfigSections.VUDownloadDateRange));
                        options.DownloadDateRangeBytes = data;
                    }

                    // Cached only once every section was read, so a failed read is not kept.
                    vuDownloadOptions = options;
                }
                return vuDownloadOptions;
            }
            set
            {
                // The four sections are written in order, and the date-range section only when
                // supported. Then value itself is cached, and if a write throws, the old cache
                // stays.
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.VULatest, value.LatestBytes));
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.VUAll, value.AllBytes));
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.VUCustom, value.CustomBytes));
                connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.VUTechnical, value.Technical));
                if (IsFeatureSupported(Feature.VUDownloadDateRange))
                {
                    connection.ExecuteCommand(Protocol.ConfigWrite(Protocol.ConfigSections.VUDownloadDateRange, value.DownloadDateRangeBytes));
                }

                vuDownloadOptions = value;
            }
        }


        public byte[] EEPROMRead(uint address, ushort length)
        {
            return new byte[0];
        }

        public void EEPROMWrite(uint address, byte[] data)
        {
        }

        /// <summary>
        /// It has an internal setter, and OnBatteryLow does not change it.
        /// </summary>
        public bool IsBatteryLow
        {
            get;
            internal set;
        }

        public bool IsFeatureSupported(Feature feature)
        {
            // Each case reads Identity and, where a version is compared, FirmwareVersion. Both are
            // cached, so only the first calls send commands.
            switch (feature)
            {
                case Feature.AutoArchive:
                    return this.Identity.DeviceType == DeviceTypes.digivu || this.Identity.DeviceType == DeviceTypes.digifobpro;
                case Feature.AutoDeleteMode:
                    // A digifobpro needs at least 1.50 here, while Printer needs 1.51 and Modem
                    // and DownloadSpeed need 2.0.
                    return this.Identity.DeviceType == DeviceTypes.digivu || ((this.Identity.DeviceType == DeviceTypes.digifobpro) && (this.FirmwareVersion >= new FirmwareVersion(1, 50)));
                case Feature.CurrentStatus:
                    return this.Identity.DeviceType == DeviceTypes.digidl;
                case Feature.DownloadSpeed:
                    return (this.Identity.DeviceType == DeviceTypes.digivu && this.FirmwareVersion >= new FirmwareVersion(1, 4)) ||
                            (this.Identity.DeviceType == DeviceTypes.digifobpro && this.FirmwareVersion >= new FirmwareVersion(2, 0));
                case Feature.FirmwareUpgradeable:
                    return true;
                case Feature.Modem:
                    return (this.Identity.DeviceType == DeviceTypes.digifobpro) && (this.FirmwareVersion >= new FirmwareVersion(2, 0));
                case Feature.PowerSave:
                    return this.Identity.DeviceType == DeviceTypes.digifobpro;
                case Feature.Printer:
                    return (this.Identity.DeviceType == DeviceTypes.digifobpro) && (this.FirmwareVersion >= new FirmwareVersion(1, 51));
                case Feature.TechnicalDownloadIncludeActivity:
                    return this.Identity.DeviceType == DeviceTypes.digivu || ((this.Identity.DeviceType == DeviceTypes.digifobpro) && (this.FirmwareVersion >= new FirmwareVersion(1, 50)));
                case Feature.VUDownloadLog:
                    return this.Identity.DeviceType == DeviceTypes.digivu || ((this.Identity.DeviceType == DeviceTypes.digifobpro) && (this.FirmwareVersion >= new FirmwareVersion(1, 50)));
                case Feature.VUDownloadDateRange:
                    return (this.Identity.DeviceType == DeviceTypes.digivu) && (this.FirmwareVersion >= new FirmwareVersion(2, 4));
                case Feature.VUDownloadSinceLast:
                    return this.Identity.DeviceType == DeviceTypes.digivu || ((this.Identity.DeviceType == DeviceTypes.digifobpro) && (this.FirmwareVersion >= new FirmwareVersion(1, 50)));
                case Feature.VUDownloadVULast:
                    // && binds tighter than ||, so this reads as (digivu and at least 1.8) or
                    // (digifobpro and at least 2.4).
                    return this.Identity.DeviceType == DeviceTypes.digivu && this.FirmwareVersion >= new FirmwareVersion(1, 8)
                        || ((this.Identity.DeviceType == DeviceTypes.digifobpro) && (this.FirmwareVersion >= new FirmwareVersion(2, 4)));
                // Any Feature value without a case reports false.
                default:
                    return false;
            }
        }

        #region Events
        /// <summary>
        /// Handlers are stored in the private onProgressEvent delegate. DownloadFile,
        /// DownloadAnalysis and UploadFile raise it during transfers.
        /// </summary>
        public event FileProgressEventHandler Progress
        {
            add { onProgressEvent += value; }
            remove { onProgressEvent -= value; }
        }

        /// <summary>
        /// Backing events for DataReceived and DataSent. They are raised from the connection
        /// handlers through OnDataReceived and OnDataSent.
        /// </summary>
        private event DataEventHandler dataReceivedEvent;

        public event DataEventHandler DataReceived
        {
            add { dataReceivedEvent += value; }
            remove { dataReceivedEvent -= value; }
        }

        private event DataEventHandler dataSentEvent;

        public event DataEventHandler DataSent
        {
            add { dataSentEvent += value; }
            remove { dataSentEvent -= value; }
        }

        #region battery low event
        private void OnBatteryLow()
        {
            // With no handler attached, ?. skips the call.
            BatteryLow?.Invoke(this, new EventArgs());
        }
        #endregion

        #region progress event
        private FileProgressEventHandler onProgressEvent;

        /// <summary>
        /// Handlers run synchronously on the thread doing the transfer, so a slow handler slows the
        /// transfer loop.
        /// </summary>
        protected virtual void OnProgress(FileProgressEventArgs e)
        {
            onProgressEvent?.Invoke(this, e);
        }
        #endregion

        #region received event
        /// <summary>
        /// Raise the 'data received event'
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDataReceived(DataEventArgs e)
        {
            dataReceivedEvent?.Invoke(this, e);
        }
        #endregion

        #region sent event
        /// <summary>
        /// Raise the 'data sent event'
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDataSent(DataEventArgs e)
        {
            dataSentEvent?.Invoke(this, e);
        }
        #endregion
        #endregion

    }
}
