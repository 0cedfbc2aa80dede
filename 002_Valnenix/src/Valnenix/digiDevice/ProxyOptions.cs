/*
 * Proxy choices stored as bytes: None 0, SOCKS4 65, SOCKS5 80.
 */
namespace Valnenix.digiDevice
{
    public enum ProxyOptions : byte { None = 0, SOCKS4 = 65, SOCKS5 = 80 }
}
