namespace Valnenix.digiDevice
{
    /// <summary>
    /// Entry point of the library. CardReaders and Devices are created on first use, because
    /// their constructors start detection; Settings should be filled before that.
    /// </summary>
    public static class DeviceManager
    {
        private static readonly object syncRoot = new object();
        private static readonly Settings settings = new Settings();
        private static CardReaders cardReaders;
        private static Devices devices;

        public static Settings Settings
        {
            get { return settings; }
        }

        public static CardReaders CardReaders
        {
            get
            {
                lock (syncRoot)
                {
                    if (cardReaders == null)
                        cardReaders = new CardReaders();
                    return cardReaders;
                }
            }
        }

        public static Devices Devices
        {
            get
            {
                lock (syncRoot)
                {
                    if (devices == null)
                        devices = new Devices();
                    return devices;
                }
            }
        }
    }
}
