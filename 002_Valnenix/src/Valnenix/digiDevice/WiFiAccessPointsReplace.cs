/*
 * Internal callback taking a byte position plus WiFi, LAN, server and proxy objects.
 */
namespace Valnenix.digiDevice
{
    internal delegate void WiFiAccessPointsReplace(byte position, WiFiConnection wifi, LANConnection lan, ServerConfiguration server, ProxyServer proxy);
}
