/*
 * Builds the byte packets sent to the device and names the command codes, configuration sections
 * and memory sizes they use. Each public builder wraps a command code and an optional payload in
 * an Instruction and returns the finished array. An Instruction lays out the header 0x55, the
 * command byte, a two-byte payload length, the payload and a trailing checksum. Packet holds the
 * checksum rule, both for building packets and for CheckChecksum on packets given to it. The
 * builders hold no state; each call makes a new array.
 */
using System;

using Valnenix.Files;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    internal class Protocol
    {
        /// <summary>
        /// Holds one framed packet. Both constructors write the checksum last, after every other
        /// byte is in place, because the checksum covers the whole frame.
        /// </summary>
        private sealed class Instruction
        {
            private byte[] instruction;

            /// <summary>
            /// Builds a five-byte packet with an empty payload and a zero length field. The
            /// checksum slot is still 0 while GetChecksum sums the array, so it adds nothing.
            /// Example for Ask (0xAA): 0x55 + 0xAA = 0xFF, giving 55 AA 00 00 FF.
            /// </summary>
            public Instruction(byte command)
            {
                this.instruction = new byte[]
                {
                    Protocol.Packet.Header,
                    command,
                    0x00, 0x00,     // Length.
                    0x00            // Checksum.
                };

                this.instruction[instruction.Length - 1] = Protocol.Packet.GetChecksum(this.instruction);
            }

            public Instruction(byte command, byte[] data)
            {
                // The length is cast to ushort, so the field holds the payload length modulo
                // 65,536.
                byte[] length = ByteArray.FromUInt16((ushort)data.Length);

                // Payload plus four header bytes plus one checksum byte; a 3-byte payload gives an
                // 8-byte packet with data starting at index 4.
                this.instruction = new byte[data.Length + 4 + 1];

                this.instruction[0] = Protocol.Packet.Header;
                this.instruction[1] = command;

                length.CopyTo(this.instruction, 2);
                data.CopyTo(this.instruction, 4);

                // The last byte is still 0 from array creation, so the sum covers only header,
                // command, length and payload.
                this.instruction[instruction.Length - 1] = Protocol.Packet.GetChecksum(this.instruction);
            }

            /// <summary>
            /// Returns the internal array itself, not a copy, so a caller that changes it changes
            /// this packet.
            /// </summary>
            public byte[] ToBytes()
            {
                return this.instruction;
            }
        }

        internal static class Packet
        {
            public const byte Header = 0x55;

            /// <summary>
            /// Adds all bytes modulo 256: bytes 0x80 and 0x90 total 0x110 and yield 0x10. An empty
            /// buffer yields 0.
            /// </summary>
            public static byte GetChecksum(byte[] buffer)
            {
                int total = 0;

                foreach (byte b in buffer)
                    total = (total + b) % 256;

                return (byte)total;
            }

            /// <summary>
            /// Treats the last byte as the checksum and compares it with the sum of the bytes
            /// before it. The packet must hold at least one byte, since a zero-length packet makes
            /// the buffer size negative and throws.
            /// </summary>
            public static bool CheckChecksum(byte[] packet)
            {
                byte[] buffer = new byte[packet.Length - 1];

                Array.Copy(packet, buffer, packet.Length - 1);

                return packet[packet.Length - 1] ==
                    GetChecksum(buffer);
            }
        }

        /// <summary>
        /// Configuration section numbers; a ConfigRead or ConfigWrite packet carries its section as
        /// the first payload byte.
        /// </summary>
        internal static class ConfigSections
        {
            // Device section.
            public const byte DeviceIdentity = 1;
            public const byte DeviceConfiguration = 2;
            public const byte DeviceStatus = 3;
            public const byte DeviceLanguages = 5;
            public const byte LanguagesVersion = 6;

            // VUConfiguration section.
            public const byte VULatest = 16;
            public const byte VUAll = 17;
            public const byte VUCustom = 18;
            public const byte VUTechnical = 19;
            public const byte VUDownloadDateRange = 20;

            // Server Settings section.
            public const byte ServerConfiguration = 64;
            public const byte LANConnection = 65;
            public const byte Modem = 66;
            public const byte MobileNetworks = 67;
            public const byte ProxyServer = 79;
            public const byte MobileNetworkInfo = 112;      // Read-only.
        }

        internal static class IndexedSections
        {
            public const byte WiFi = 116;
            public const byte LAN = 114;
            public const byte Server = 113;
            public const byte Proxy = 115;
        }

        /// <summary>
        /// Command bytes, placed at position 1 of each packet.
        /// </summary>
        internal static class Instructions
        {
            public static class Acknowledge
            {
                public const byte OK = 0xA0;
                public const byte Ask = 0xAA;               // Client.
                public const byte BatteryLow = 0xAB;        // Server.
                public const byte ChecksumFailure = 0xAC;   // Both.
                public const byte Error = 0xAE;             // Both.
                public const byte Failure = 0xAF;           // Both.
            }

            public static class Card
            {
                public const byte Reset = 0x40;
                public const byte RequestTimeout = 0x4A;
                public const byte Command = 0x4C;           // Read, write, verify and signature.
                public const byte IsCardInserted = 0x47;
                public const byte LEDColor = 0x49;
            }

            public static class Config
            {
                public const byte Read = 0xCA;
                public const byte Write = 0xCC;
                public const byte BackupFirmware = 0xCB;
                public const byte RestoreFirmware = 0xCF;
            }

            public static class Device
            {
                public const byte BeginConfiguration = 0x50;
                public const byte EndConfiguration = 0x51;
                public const byte WiFiScan = 0x52;
                public const byte CurrentStatus = 0x5C;
                public const byte Reboot = 0xD5;
                public const byte FirmwareVersion = 0xD0;
                public const byte Message = 0xDC;
                public const byte BaudChange = 0xBC;
                public const byte BatteryLevel = 0xBA;
            }

            public static class DownloadLog
            {
                public const byte Read = 0x7A;
                public const byte Clear = 0x7C;
            }

            public static class EEPROM
            {
                public const byte Read = 0xEA;
                public const byte Write = 0xEC;
            }

            public static class File
            {
                public const byte Create = 0xFC;
                public const byte Read = 0xFA;
                public const byte Write = 0xFD;
                public const byte DeleteAll = 0xF0;
                public const byte Delete = 0xF1;
                public const byte FreeBlocks = 0xF2;
                public const byte BlocksUsed = 0xFB;
                public const byte Info = 0xFE;
                public const byte Status = 0xF5;
                public const byte Type = 0xF7;
                public const byte Directory = 0xFF;
            }

            public static class Groups
            {
                public const byte Acknowledge = 10;
            }

            public static class LastDownloads
            {
                public const byte Clear = 0x70;
                public const byte Count = 0x71;
                public const byte Read = 0x72;
                public const byte Add = 0x73;
            }
        }

        /// <summary>
        /// Memory layout: a block is 256 pages of 256 bytes, 65,536 bytes in all. This is the same
        /// size MemoryFullException divides by when it counts the blocks a file needs.
        /// </summary>
        internal static class Memory
        {
            public const int PageSize = 256;
            public const int BlockPageCount = 256;

            // 65.536 = 256 * 256 = PageSize * BlockPageCount
            public const int BlockSize = PageSize * BlockPageCount;
            /// <summary>
            /// 127 blocks of 65,536 bytes cover 8,323,072 bytes.
            /// </summary>
            public const int MaxBlocksPerFile = 127;

            // The analysis file in the DDD starts at page 128 of each block.
            public const byte AnalysisFilePageOffset = 128;
        }

        /// <summary>
        /// Offsets within a packet as Instruction builds it. The length uses bytes 2 and 3, so the
        /// payload starts at 4 and the checksum is the last byte.
        /// </summary>
        internal static class PacketBytePosition
        {
            public const int Header = 0;
            public const int Instruction = 1;
            public const int Length = 2;

            public const int Data = 4;
        }

        public static byte[] Acknowledge()
        {
            return new Protocol.Instruction(Protocol.Instructions.Acknowledge.Ask).ToBytes();
        }

        public static byte[] ConfigRead(byte section)
        {
            return new Protocol.Instruction(
                Protocol.Instructions.Config.Read,
                new byte[] {
					section
				}).ToBytes();
        }

        /// <summary>
        /// The index goes right after the section byte, making a two-byte payload.
        /// </summary>
        public static byte[] ConfigRead(byte section, byte index)
        {
            return new Protocol.Instruction(
                Protocol.Instructions.Config.Read,
                new byte[] {
					section,
					index
				}).ToBytes();
        }

        /// <summary>
        /// Puts the section byte before the data; section 67 with 3 data bytes gives the 4-byte
        /// payload 67, d0, d1, d2.
        /// </summary>
        public static byte[] ConfigWrite(byte section, byte[] data)
        {
            byte[] newData = new byte[data.Length + 1];

            newData[0] = section;

            Array.Copy(data, 0, newData, 1, data.Length);

            return new Protocol.Instruction(Protocol.Instructions.Config.Write, newData).ToBytes();
        }

        /// <summary>
        /// Same as the overload above, but with the index as the second payload byte, so the data
        /// starts at payload offset 2.
        /// </summary>
        public static byte[] ConfigWrite(byte section, byte index, byte[] data)
        {
            byte[] newData = new byte[data.Length + 2];

            newData[0] = section;
            newData[1] = index;

            Array.Copy(data, 0, newData, 2, data.Length);

            return new Protocol.Instruction(Protocol.Instructions.Config.Write, newData).ToBytes();
        }

        /// <summary>
        /// The payload is the four coordinate bytes, a zero byte, the IA5-encoded text and a
        /// closing zero byte.
        /// </summary>
        public static byte[] Message(byte x1, byte y1, byte x2, byte y2, string text)
        {
            byte[] messageProperties = new byte[]
			{
				x1, y1, x2, y2, 0x00
			};

            return new Protocol.Instruction(Protocol.Instructions.Device.Message,
                ByteArray.Concat(messageProperties, ByteArray.FromIA5String(text), new byte[] { 0x00 })).ToBytes();   // Halt-byte.
        }

        public static byte[] BatteryLevel()
        {
            return new Protocol.Instruction(Protocol.Instructions.Device.BatteryLevel).ToBytes();
        }

        public static byte[] Backup()
        {
            return new Protocol.Instruction(Protocol.Instructions.Config.BackupFirmware).ToBytes();
        }

        public static byte[] Restore(byte fileID)
        {
            return new Protocol.Instruction(Protocol.Instructions.Config.RestoreFirmware, new byte[]
                {
                    fileID
                }).ToBytes();
        }

        public static byte[] DeleteAllFiles()
        {
            return new Protocol.Instruction(Protocol.Instructions.File.DeleteAll, new byte[]
                {
                    (byte)'Y', (byte)'E', (byte)'S'     // Confirmation.
                }).ToBytes();
        }

        public static byte[] DeleteFile(byte fileID)
        {
            return new Protocol.Instruction(Protocol.Instructions.File.Delete, new byte[] 
                {
                    fileID
                }).ToBytes();
        }

        public static byte[] FileDirectory()
        {
            return new Protocol.Instruction(Protocol.Instructions.File.Directory).ToBytes();
        }

        public static byte[] FileInfo(byte fileID)
        {
            return new Protocol.Instruction(Protocol.Instructions.File.Info, new byte[]
                {
                    fileID
                }).ToBytes();
        }

        /// <summary>
        /// The payload is the file id followed by the Status value cast to one byte.
        /// </summary>
        public static byte[] FileStatus(byte fileID, Status status)
        {
            return new Protocol.Instruction(Protocol.Instructions.File.Status, new byte[]
                {
                    fileID, (byte)status
                }).ToBytes();
        }

        public static byte[] FileBlocks(byte fileID)
        {
            return new Protocol.Instruction(Protocol.Instructions.File.BlocksUsed, new byte[]
                {
                    fileID
                }).ToBytes();
        }

        /// <summary>
        /// The payload is a memory type byte, then the length as three bytes, then the name bytes
        /// as given. The memory type is 0x10 for driver card and vehicle unit files and 0x30 for
        /// every other type.
        /// </summary>
        public static byte[] FileCreate(Types type, int length, byte[] name)
        {
            byte memoryType;

            switch (type)
            {
                case Types.DriverCard:
                case Types.VehicleUnit:
                    memoryType = 0x10;
                    break;

                default:
                    memoryType = 0x30;
                    break;
            }

            return new Protocol.Instruction(Protocol.Instructions.File.Create,
                    ByteArray.Concat(new byte[] { memoryType }, ByteArray.FromUInt24((uint)length), name)).ToBytes();
        }

        /// <summary>
        /// Block and page are single bytes, so each can address values up to 255.
        /// </summary>
        public static byte[] FileRead(byte block, byte page)
        {
            return new Protocol.Instruction(Protocol.Instructions.File.Read, new byte[]
                {
                    block, page
                }).ToBytes();
        }

        /// <summary>
        /// The data bytes follow the block and page bytes unchanged.
        /// </summary>
        public static byte[] FileWrite(byte block, byte page, byte[] data)
        {
            return new Protocol.Instruction(Protocol.Instructions.File.Write,
                    ByteArray.Concat(new byte[] { block, page }, data)).ToBytes();
        }

        public static byte[] FileType(byte fileID, Types type)
        {
            return new Protocol.Instruction(Protocol.Instructions.File.Type, new byte[]
                {
                    fileID, (byte)type
                }).ToBytes();
        }

        public static byte[] FreeBlocks()
        {
            return new Protocol.Instruction(Protocol.Instructions.File.FreeBlocks).ToBytes();
        }

        /// <summary>
        /// A three-byte address followed by a two-byte length makes a five-byte payload.
        /// </summary>
        public static byte[] EEPROMRead(uint address, ushort length)
        {
            return new Protocol.Instruction(Protocol.Instructions.EEPROM.Read,
                ByteArray.Concat(ByteArray.FromUInt24(address), ByteArray.FromUInt16(length))).ToBytes();
        }

        /// <summary>
        /// The data follows the three address bytes unchanged; its length is not sent separately
        /// beyond the packet length field.
        /// </summary>
        public static byte[] EEPROMWrite(uint address, byte[] data)
        {
            return new Protocol.Instruction(Protocol.Instructions.EEPROM.Write,
                ByteArray.Concat(ByteArray.FromUInt24(address), data)).ToBytes();
        }

        /// <summary>
        /// The baud rate value is sent as two bytes.
        /// </summary>
        public static byte[] ChangeBaudRate(ushort baudRate)
        {
            return new Protocol.Instruction(Protocol.Instructions.Device.BaudChange,
                ByteArray.FromUInt16(baudRate)).ToBytes();
        }

        public static byte[] CurrentStatus()
        {
            return new Protocol.Instruction(Protocol.Instructions.Device.CurrentStatus).ToBytes();
        }

        public static byte[] BeginConfiguration()
        {
            return new Protocol.Instruction(Protocol.Instructions.Device.BeginConfiguration).ToBytes();
        }

        public static byte[] EndConfiguration()
        {
            return new Protocol.Instruction(Protocol.Instructions.Device.EndConfiguration).ToBytes();
        }

        public static byte[] Reboot()
        {
            return new Protocol.Instruction(Protocol.Instructions.Device.Reboot).ToBytes();
        }

        public static byte[] FirmwareVersion()
        {
            return new Protocol.Instruction(Protocol.Instructions.Device.FirmwareVersion).ToBytes();
        }

        public static byte[] DownloadLogDirectory(byte block)
        {
            return new Protocol.Instruction(Protocol.Instructions.DownloadLog.Read, new byte[] 
                {
                    block
                }).ToBytes();
        }

        public static byte[] DownloadLogClear()
        {
            return new Protocol.Instruction(Protocol.Instructions.DownloadLog.Clear).ToBytes();
        }

        public static byte[] LastDownloadsCount()
        {
            return new Protocol.Instruction(Protocol.Instructions.LastDownloads.Count).ToBytes();
        }

        /// <summary>
        /// The record index is sent as two bytes.
        /// </summary>
        public static byte[] LastDownloadsRead(ushort index)
        {
            return new Protocol.Instruction(Protocol.Instructions.LastDownloads.Read,
                    ByteArray.FromUInt16(index)).ToBytes();
        }

        /// <summary>
        /// Builds a fixed 18-byte payload. The registration is encoded as ISO-8859-1 from offset 0
        /// in a 14-byte slot, and the TimeReal date follows from offset 14 in the last 4 bytes.
        /// </summary>
        public static byte[] LastDownloadsAdd(string registration, TimeReal downloadDate)
        {
            ByteArray data = new ByteArray(14 + 4);

            global::System.Text.Encoding iso = global::System.Text.Encoding.GetEncoding("iso-8859-1");

            data.SetRange(0, iso.GetBytes(registration));       // Registration number.
            data.SetRange(14, ByteArray.FromTimeReal(downloadDate));

            return new Protocol.Instruction(Protocol.Instructions.LastDownloads.Add,
                data.ToBytes()).ToBytes();
        }

        public static byte[] LastDownloadsClear()
        {
            return new Protocol.Instruction(Protocol.Instructions.LastDownloads.Clear).ToBytes();
        }

        public static byte[] WiFiScan()
        {
            return new Protocol.Instruction(Protocol.Instructions.Device.WiFiScan).ToBytes();
        }

        public static byte[] CardRequestTimeout(ushort timeout)
        {
            return new Protocol.Instruction(Protocol.Instructions.Card.RequestTimeout,
                ByteArray.FromUInt16(timeout)).ToBytes();
        }

        public static byte[] CardReset()
        {
            return new Protocol.Instruction(Protocol.Instructions.Card.Reset).ToBytes();
        }

        /// <summary>
        /// Passes the card data through as the payload without adding any bytes of its own.
        /// </summary>
        public static byte[] CardCommand(byte[] data)
        {
            return new Protocol.Instruction(Protocol.Instructions.Card.Command, data).ToBytes();
        }

        public static byte[] IsCardInserted()
        {
            return new Protocol.Instruction(Protocol.Instructions.Card.IsCardInserted).ToBytes();
        }

        /// <summary>
        /// The LEDColor value is sent as a single byte.
        /// </summary>
        public static byte[] LEDColor(LEDColor color)
        {
            return new Protocol.Instruction(Protocol.Instructions.Card.LEDColor, new byte[] {
                (byte)color
            }).ToBytes();
        }
    }
}
