/*
 * Decodes a device identity from raw bytes: a 26-character serial at offset 0, a build date at
 * offset 26, and an optional module byte at offset 30. The device type is derived from the
 * serial's leading digits, and the connectivity from the module byte. ToBytes writes back only the
 * first 30 bytes, so ModuleID is not included.
 */
using System;
using Valnenix.System;
namespace Valnenix.digiDevice
{
    /// <summary>
    /// Serial number, date
    /// and Device type.
    /// </summary>
    public class DeviceIdentity
    {
        internal DeviceIdentity(byte[] b)
        {
            SerialNumber = ByteArray.ToIA5String(b, 0, 26);

            // translate serial number to device type
            DeviceType = DeviceTypes.Unsupported;
            if (!String.IsNullOrEmpty(SerialNumber))
            {
                int trimType;

                // Example: "4123456" yields type 4 and "12345678" yields 12; any other length
                // leaves Unsupported.
                if (SerialNumber.Length == 7)
                {
                    if (Int32.TryParse(SerialNumber.Substring(0, 1), out trimType))
                    {
                        DeviceType = (DeviceTypes)trimType;
                    }
                }
                else if (SerialNumber.Length == 8)
                {
                    if (Int32.TryParse(SerialNumber.Substring(0, 2), out trimType))
                    {
                        DeviceType = (DeviceTypes)trimType;
                    }
                }
            }
            BuildDate = ByteArray.ToTimeReal(b, 26);
            ModuleID = 0;
            // Byte 30 is read only when present, so a 30-byte input such as ToBytes output gives
            // ModuleID 0.
            if (b.Length > 30)
            {
                ModuleID = b[30];
            }
        }

        /// <summary>
        /// Identifier and serial number
        /// </summary>
        public string SerialNumber { get; set; }
        // 26 bytes

        /// <summary>
        /// Build date of the device
        /// </summary>
        public TimeReal BuildDate { get; set; }
        // 4 bytes

        private DeviceTypes deviceType = new DeviceTypes();
        /// <summary>
        /// Device Type.<br/>
        /// Derived from serial number.
        /// </summary>
        public DeviceTypes DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                // Numbers with no named enum member are stored as Unsupported, so a parsed serial
                // prefix never leaves an undefined type here.
                if (Enum.IsDefined(typeof(DeviceTypes), value))
                {
                    deviceType = value;
                }
                else
                {
                    deviceType = DeviceTypes.Unsupported;
                }
            }
        }

        /// <summary>
        /// Type of connectivity from module.
        /// </summary>
        public ConnectivityTypes Connectivity
        {
            get
            {
                // Module IDs 1, 2 and 4 all map to Modem; 0, 5 and anything above 6 give
                // Unsupported.
                switch (ModuleID)
                {
                    case 1:
                    case 2:
                    case 4:
                        return ConnectivityTypes.Modem;
                    case 3:
                        return ConnectivityTypes.Network;
                    case 6:
                        return ConnectivityTypes.WiFi;
                    default:
                        return ConnectivityTypes.Unsupported;
                }
            }
        }
        public byte ModuleID { get; private set; }


        public byte[] ToBytes()
        {
            ByteArray data = new ByteArray(30);
            data.SetRange(0, ByteArray.FromIA5String(SerialNumber));
            data.SetRange(26, ByteArray.FromTimeReal(BuildDate));
            return data.ToBytes();
        }
    }
}
