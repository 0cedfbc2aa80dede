namespace Valnenix.digiDevice
{
    /// <summary>
    /// The device's 10 Wi-Fi access point slots. Each slot holds a Wi-Fi record with its own LAN,
    /// server and proxy settings. A slot is read from the device on first access; Replace and
    /// Clear write to the device before the local copy changes.
    /// </summary>
    public class WiFiAccessPoints
    {
        public const int Count = 10;

        private WiFiAccessPointsReplace doReplace;
        private WiFiAccessPointsClear doClear;
        private WiFiAccessPointsInsertAt doInsertAt;

        private WiFiConnection[] wifi = new WiFiConnection[Count];
        private LANConnection[] lan = new LANConnection[Count];
        private ServerConfiguration[] server = new ServerConfiguration[Count];
        private ProxyServer[] proxy = new ProxyServer[Count];

        internal WiFiAccessPoints(WiFiAccessPointsReplace replace, WiFiAccessPointsClear clear, WiFiAccessPointsInsertAt insertAt)
        {
            this.doReplace = replace;
            this.doClear = clear;
            this.doInsertAt = insertAt;
        }

        /// <summary>
        /// A slot is in use when its Wi-Fi record starts with a byte other than 0x00 or 0xFF.
        /// </summary>
        public bool IsValid(WiFiConnection wifi)
        {
            byte[] data = wifi.ToBytes();
            return data.Length > 0 && data[0] != 0x00 && data[0] != 0xFF;
        }

        public WiFiConnection GetWiFiConnection(byte position)
        {
            Load(position);
            return wifi[position];
        }

        public LANConnection GetLANConnection(byte position)
        {
            Load(position);
            return lan[position];
        }

        public ServerConfiguration GetServerConfiguration(byte position)
        {
            Load(position);
            return server[position];
        }

        public ProxyServer GetProxyServer(byte position)
        {
            Load(position);
            return proxy[position];
        }

        public void Replace(byte position, WiFiConnection wifi, LANConnection lan, ServerConfiguration server, ProxyServer proxy)
        {
            doReplace(position, wifi, lan, server, proxy);
            InsertAt(position, wifi, lan, server, proxy);
        }

        /// <summary>
        /// Empties the Wi-Fi record of every slot; the slots then hold empty settings.
        /// </summary>
        public void Clear()
        {
            doClear();
            for (byte i = 0; i < Count; i++)
                InsertAt(i, new WiFiConnection(), new LANConnection(), new ServerConfiguration(), new ProxyServer());
        }

        /// <summary>
        /// Stores a slot locally only; the device's InsertAt delegate calls this with what it read.
        /// </summary>
        internal void InsertAt(byte position, WiFiConnection wifi, LANConnection lan, ServerConfiguration server, ProxyServer proxy)
        {
            this.wifi[position] = wifi;
            this.lan[position] = lan;
            this.server[position] = server;
            this.proxy[position] = proxy;
        }

        private void Load(byte position)
        {
            if (wifi[position] == null)
                doInsertAt(position);
        }
    }
}
