namespace Valnenix.digiDevice
{
    /// <summary>
    /// Read-only mobile network state, section 0x70, kept as the device sent it.
    /// </summary>
    public class MobileNetworkInfo
    {
        private byte[] data;

        internal MobileNetworkInfo(byte[] data)
        {
            this.data = data;
        }

        public byte[] ToBytes()
        {
            return data;
        }
    }
}
