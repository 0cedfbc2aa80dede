/*
 * Identity of a card reader whose fields are filled in from a refresh delegate that returns raw
 * identity bytes. The constructor keeps a HID serial number as given when it is exactly eight
 * digits, and otherwise calls the delegate at once. Refresh decodes a 26-character serial at
 * offset 0 and a build date at offset 26. It then derives the device type from the serial's
 * leading digits. ToBytes writes the same 30-byte layout back.
 */
using System;
using Valnenix.System;
namespace Valnenix.digiDevice
{
    ///<summary>
    ///Internal version of public DeviceIdentity with refresh
    ///</summary>
    [global::System.Serializable()]
    public class CardReaderIdentity
    {
        internal CardReaderIdentity(string hidSerialNumber, CardReaderIdentityRefresh refresh)
        {
            this.refresh = refresh;
            // This local shadows the refreshRequired field, so the field stays true. An
            // eight-digit serial skips the immediate call, but the first read of BuildDate or
            // DeviceType still runs Refresh, which replaces SerialNumber with the decoded value.
            bool refreshRequired = true;
            if (hidSerialNumber.Length == 8)
            {
                bool allDigits = true;
                foreach (char c in hidSerialNumber)
                {
                    if (!Char.IsDigit(c))
                    {
                        allDigits = false;
                        break;
                    }
                }
                if (allDigits)
                {
                    SerialNumber = hidSerialNumber;
                    refreshRequired = false;
                }
            }

            if (refreshRequired)
            {
                Refresh();
            }
        }
        /// <summary>
        /// Placeholder identity with no delegate; the flag is cleared so the getters never call
        /// Refresh.
        /// </summary>
        internal CardReaderIdentity()
        {
            refreshRequired = false;
            DeviceType = DeviceTypes.Unsupported;
        }

        public string SerialNumber { get; set; }

        public TimeReal BuildDate
        {
            get
            {
                if (refreshRequired)
                {
                    Refresh();
                }
                return buildDate;
            }
            set { buildDate = value; }
        }
        public DeviceTypes DeviceType
        {
            get
            {
                if (refreshRequired)
                {
                    Refresh();
                }
                return deviceType;
            }
            set
            {
                // Any value that is not a named member of DeviceTypes is stored as Unsupported.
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

        CardReaderIdentityRefresh refresh;
        bool refreshRequired = true;
        DeviceTypes deviceType = new DeviceTypes();
        TimeReal buildDate = TimeReal.MinValue;

        public byte[] ToBytes()
        {
            ByteArray data = new ByteArray(30);
            data.SetRange(0, ByteArray.FromIA5String(SerialNumber));
            // Reads through the BuildDate getter, so this can trigger Refresh.
            data.SetRange(26, ByteArray.FromTimeReal(BuildDate));
            return data.ToBytes();
        }

        private void Refresh()
        {
            // Cleared before the delegate is invoked, so even if the delegate throws, later
            // getters do not call it again.
            refreshRequired = false;
            byte[] data = refresh();
            SerialNumber = ByteArray.ToIA5String(data, 0, 26);
            BuildDate = ByteArray.ToTimeReal(data, 26);

            //translate serial number to device type
            DeviceType = DeviceTypes.Unsupported;
            if (!String.IsNullOrEmpty(SerialNumber))
            {
                int trimType;
                // Example: a 7-character serial "3123456" gives type 3 and an 8-character
                // "12345678" gives 12. Other lengths, a non-numeric prefix, or a number the setter
                // does not find in the enum leave Unsupported.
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
        }
    }
}
