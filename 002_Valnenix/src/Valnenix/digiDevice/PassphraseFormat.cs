/*
 * Passphrase encoding in one byte: ASCII is 0, HexString is 1.
 */
namespace Valnenix.digiDevice
{
    public enum PassphraseFormat : byte { ASCII = 0x00, HexString = 0x01 }
}
