using System.Collections.Generic;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Networks found by Device.WiFiScan, in the order the device listed them; adds no members of
    /// its own.
    /// </summary>
    public class WiFiScanInfoCollection : List<WiFiScanInfo>
    { }
}
