namespace Valnenix.digiDevice
{
    /// <summary>
    /// Server settings: section 0x40, or 0x71 with a Wi-Fi slot index. The record is kept as the device
    /// sent it and written back unchanged.
    /// </summary>
    public class ServerConfiguration
    {
        private byte[] data;

        /// <summary>
        /// An empty record: a single zero byte.
        /// </summary>
        public ServerConfiguration()
        {
            this.data = new byte[] { 0x00 };
        }

        internal ServerConfiguration(byte[] data)
        {
            this.data = data;
        }

        public byte[] ToBytes()
        {
            return data;
        }
    }
}
