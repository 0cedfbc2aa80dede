namespace Valnenix.digiDevice
{
    /// <summary>
    /// Network settings: section 0x41, or 0x72 with a Wi-Fi slot index. The record is kept as the
    /// device sent it and written back unchanged.
    /// </summary>
    public class LANConnection
    {
        private byte[] data;

        /// <summary>
        /// An empty record: a single zero byte.
        /// </summary>
        public LANConnection()
        {
            this.data = new byte[] { 0x00 };
        }

        internal LANConnection(byte[] data)
        {
            this.data = data;
        }

        public byte[] ToBytes()
        {
            return data;
        }
    }
}
