/*
 * Detects what kind of tachograph download a file or byte array holds and passes work to the
 * matching parser object. Both constructors set Length before calling GetFileType, which inspects
 * the leading bytes, and for firmware the total length, to choose Type. The DriverCard,
 * WorkshopCard, Firmware and VehicleUnit properties each build their parser on first access and
 * cache it. They build from the in-memory bytes when any were given and from the file name
 * otherwise. The header, file name and parse-status members switch on Type and call the matching
 * property, which starts that parse.
 */
using ObveRix.Utilities;
using System;
using System.IO;
using System.Text;
using Valnenix.System;

namespace Valnenix.Files
{
    public class TachographFile
    {
        private string filename;
        private DriverCard driverCard;
        private WorkshopCard workshopCard;
        private Firmware firmware;
        private VehicleUnit vehicleUnit;
        /// <summary>
        /// Starts as an empty array so the lazy properties can tell an object built from a file
        /// name (length zero) apart from one built from bytes.
        /// </summary>
        private byte[] file = new byte[] { };

        public TachographFile(string filename)
        {
            this.filename = filename;
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Length is the full file size. It is set before GetFileType because firmware
                // detection compares against it.
                Length = (int)stream.Length;
                BinaryReader reader = new BinaryReader(stream);
                int length = 64;
                byte[] fileSignature = new byte[length];
                // Only the first 64 bytes are read for detection. A shorter file leaves the rest
                // of the new array at zero.
                reader.Read(fileSignature, 0, length);

                GetFileType(fileSignature);

                reader.Close();
            }
        }

        public TachographFile(byte[] file)
        {
            // Only the reference is stored, and that array becomes the source for every lazy
            // parser. Length is again set before GetFileType.
            this.file = file;
            Length = file.Length;

            GetFileType(file);
        }

        public Types Type
        {
            get;
            private set;
        }

        public int Length
        {
            get;
            private set;
        }

        public DriverCard DriverCard
        {
            get
            {
                // Built once and then reused. An empty byte array counts as no array, so the
                // file-name path is taken.
                if (driverCard == null)
                {
                    if (file.Length > 0)
                        driverCard = new DriverCard(file);
                    else
                        driverCard = new DriverCard(filename);
                }

                return driverCard;
            }
        }

        public WorkshopCard WorkshopCard
        {
            get
            {
                // Same build-once and cache pattern as DriverCard.
                if (workshopCard == null)
                {
                    if (file.Length > 0)
                        workshopCard = new WorkshopCard(file);
                    else
                        workshopCard = new WorkshopCard(filename);
                }

                return workshopCard;
            }
        }

        public Firmware Firmware
        {
            get
            {
                if (firmware == null)
                {
                    if (file.Length > 0)
                        firmware = new Firmware(file);
                    else
                        firmware = new Firmware(filename);
                }

                return firmware;
            }
        }

        public VehicleUnit VehicleUnit
        {
            get
            {
                if (vehicleUnit == null)
                {
                    if (file.Length > 0)
                        vehicleUnit = new VehicleUnit(file);
                    else
                        vehicleUnit = new VehicleUnit(filename);
                }

                return vehicleUnit;
            }
        }

        /// <summary>
        /// For Custom files this builds a 60-byte header itself. Other types delegate to their
        /// parser, and any type without a case returns null.
        /// </summary>
        public byte[] GetDeviceFileHeader()
        {
            switch (Type)
            {
                case Types.Custom:
                    Encoding encoding = Encoding.GetEncoding("iso-8859-1");
                    ByteArray data = new ByteArray(60);
                    // The time and the name come from the file on disk; an object built from a
                    // byte array has none, and its header stays zero.
                    if (filename != null)
                    {
                        // Bytes 0-3 hold the last write time. From offset 4 the base name and
                        // extension are passed through StringHelper.Left with 52 and 4, and 4 + 52
                        // + 4 = 60 is the buffer size. Latin-1 encoding gives one byte per
                        // character.
                        data.SetRange(0, ByteArray.FromTimeReal((TimeReal)File.GetLastWriteTime(filename)));
                        data.SetRange(4, encoding.GetBytes(
                                 StringHelper.Left(Path.GetFileNameWithoutExtension(filename), 52) +
                                                      StringHelper.Left(Path.GetExtension(filename), 4)));
                    }
                    return data.ToBytes();
                // Calling a parser property here parses the file on first use.
                case Types.DriverCard: return DriverCard.GetDeviceFileHeader();
                case Types.VehicleUnit: return VehicleUnit.GetDeviceFileHeader();
                case Types.WorkshopCard: return WorkshopCard.GetDeviceFileHeader();
                case Types.PortableFirmware:
                case Types.UpgradeFirmware:
                    return Firmware.GetDeviceFileHeader();
                default: return null;
            }
        }

        /// <summary>
        /// Only card and vehicle-unit files take a download date; Custom and firmware types return
        /// null.
        /// </summary>
        public byte[] GetDeviceFileHeader(TimeReal downloadDate)
        {
            switch (Type)
            {
                case Types.DriverCard: return DriverCard.GetDeviceFileHeader(downloadDate);
                case Types.VehicleUnit: return VehicleUnit.GetDeviceFileHeader(downloadDate);
                case Types.WorkshopCard: return WorkshopCard.GetDeviceFileHeader(downloadDate);
                default: return null;
            }
        }

        public string GetFileName(DateTime downloadDate, int namingConvention)
        {
            switch (Type)
            {
                case Types.DriverCard: return DriverCard.GetFilename(downloadDate, namingConvention);
                case Types.VehicleUnit: return VehicleUnit.GetFilename(downloadDate, namingConvention);
                case Types.WorkshopCard: return WorkshopCard.GetFilename(downloadDate, namingConvention);
                default: return null;
            }
        }

        /// <summary>
        /// Reading this property or IsFileParseSuccessful parses the file through the matching
        /// property. Types without a parse step report null here and true there.
        /// </summary>
        public Exception FileParseException
        {
            get
            {
                switch (Type)
                {
                    case Types.DriverCard: return DriverCard.FileParseException;
                    case Types.WorkshopCard: return WorkshopCard.FileParseException;
                    case Types.VehicleUnit: return VehicleUnit.FileParseException;
                    default: return null;
                }
            }
        }

        public bool IsFileParseSuccessful
        {
            get
            {
                switch (Type)
                {
                    case Types.DriverCard: return DriverCard.IsFileParseSuccessful;
                    case Types.WorkshopCard: return WorkshopCard.IsFileParseSuccessful;
                    case Types.VehicleUnit: return VehicleUnit.IsFileParseSuccessful;
                    default: return true;
                }
            }
        }

        /// <summary>
        /// The checks run in order: the card signature first, then a header starting 0x76 0x01,
        /// then the firmware test, with Custom as the fallback.
        /// </summary>
        private void GetFileType(byte[] file)
        {
            string strFType = ByteArray.ToHexString(file, 0, 2);
            uint intFTypeM = ByteArray.ToUInt32(file, 2, 1);
            uint intFTypeRC = ByteArray.ToUInt32(file, 3, 2);
            byte vuContentContext = file[0];
            uint intVersion = ByteArray.ToUInt32(file, 1, 3);

            // Card signature: bytes 0-1 read as hex "0002", byte 2 is zero, and bytes 3-4 equal
            // 25. The equipment type byte at offset 48 then picks driver card or workshop card,
            // and any other type becomes Custom.
            if (strFType == "0002" && intFTypeM == 0x0 && intFTypeRC == 25)
            {
                EquipmentType eqType = (EquipmentType)file[48];
                switch (eqType)
                {
                    case EquipmentType.DriverCard:
                        this.Type = Valnenix.Files.Types.DriverCard;
                        break;
                    case EquipmentType.WorkshopCard:
                        this.Type = Valnenix.Files.Types.WorkshopCard;
                        break;
                    default:
                        this.Type = Valnenix.Files.Types.Custom;
                        break;
                }
            }
            else if (strFType == "7601")
            {
                this.Type = Valnenix.Files.Types.VehicleUnit;
            }
            else if ((vuContentContext & 0x0F) == 0x0F || (vuContentContext & 0x0F) == 0x0D)
            {
                // A low nibble of 0xF or 0xD in byte 0 is not enough by itself. Bytes 1-3 must
                // also equal 0x00020000 and the total length must be exactly 131072; otherwise the
                // data is Custom.
                if (intVersion == 0x00020000 && Length == 131072)
                    this.Type = Types.UpgradeFirmware;
                else
                    this.Type = Valnenix.Files.Types.Custom;
            }
            else
            {
                this.Type = Valnenix.Files.Types.Custom;
            }
        }
    }
}
