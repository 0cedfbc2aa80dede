namespace Valnenix.digiDevice
{
    /// <summary>
    /// One line of a Wi-Fi scan, x,&lt;Field1&gt;,x,&lt;Field3&gt;,"SSID": the two numeric fields
    /// as the device sent them and the SSID without its quotes.
    /// </summary>
    public class WiFiScanInfo
    {
        internal WiFiScanInfo(byte field1, byte field3, string ssid)
        {
            this.Field1 = field1;
            this.Field3 = field3;
            this.SSID = ssid;
        }

        public byte Field1 { get; private set; }
        public byte Field3 { get; private set; }
        public string SSID { get; private set; }
    }
}
