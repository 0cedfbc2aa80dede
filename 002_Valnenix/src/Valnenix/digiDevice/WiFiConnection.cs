namespace Valnenix.digiDevice
{
    /// <summary>
    /// Wi-Fi settings of one access point slot (section 0x74 with the slot index). The record is kept
    /// as the device sent it and written back unchanged.
    /// </summary>
    public class WiFiConnection
    {
        private byte[] data;

        /// <summary>
        /// An empty record: a single zero byte.
        /// </summary>
        public WiFiConnection()
        {
            this.data = new byte[] { 0x00 };
        }

        internal WiFiConnection(byte[] data)
        {
            this.data = data;
        }

        public byte[] ToBytes()
        {
            return data;
        }
    }
}
