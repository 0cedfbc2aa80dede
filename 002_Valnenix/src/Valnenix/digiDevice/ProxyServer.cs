namespace Valnenix.digiDevice
{
    /// <summary>
    /// Proxy settings: section 0x4F, or 0x73 with a Wi-Fi slot index. The record is kept as the device
    /// sent it and written back unchanged.
    /// </summary>
    public class ProxyServer
    {
        private byte[] data;

        /// <summary>
        /// An empty record: a single zero byte.
        /// </summary>
        public ProxyServer()
        {
            this.data = new byte[] { 0x00 };
        }

        internal ProxyServer(byte[] data)
        {
            this.data = data;
        }

        public byte[] ToBytes()
        {
            return data;
        }
    }
}
