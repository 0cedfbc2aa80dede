using System;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Configuration section 0x02: [0] time zone in signed half hours, [1] POA counts as break,
    /// [2] show option bits; any further bytes are kept and written back unchanged.
    /// </summary>
    public class DeviceConfiguration
    {
        private byte[] data;

        /// <summary>
        /// A section shorter than 3 bytes reads the missing bytes as 0.
        /// </summary>
        internal DeviceConfiguration(byte[] data)
        {
            this.data = new byte[Math.Max(3, data.Length)];
            Array.Copy(data, this.data, data.Length);
        }

        /// <summary>
        /// Signed count of half hours from UTC, e.g. 2 is +01:00 and -9 is -04:30.
        /// </summary>
        public sbyte TimeZone
        {
            get { return (sbyte)data[0]; }
            set { data[0] = (byte)value; }
        }

        public Bit POAIsBreak
        {
            get { return data[1]; }
            set { data[1] = value; }
        }

        public ShowOptions ShowOptions
        {
            get { return (ShowOptions)data[2]; }
            set { data[2] = (byte)value; }
        }

        public byte[] ToBytes()
        {
            return (byte[])data.Clone();
        }
    }
}
