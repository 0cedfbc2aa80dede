/*
 * Wraps a bool as a 0/1 value that converts implicitly from bool and byte and to byte, but needs
 * an explicit cast to give back a bool.
 */
namespace Valnenix.System
{
    /// <summary>
    /// A 0/1 flag: true is 1, false is 0, and any non-zero byte is true.
    /// </summary>
    public struct Bit
    {
        private readonly bool value;

        public Bit(bool value)
        {
            this.value = value;
        }

        public static implicit operator Bit(bool value)
        {
            return new Bit(value);
        }

        public static implicit operator Bit(byte value)
        {
            // This does not round-trip: byte 0x02 gives true, which converts back to byte 1.
            return new Bit(value != 0);
        }

        public static implicit operator byte(Bit value)
        {
            return (byte)(value.value ? 1 : 0);
        }

        public static explicit operator bool(Bit value)
        {
            return value.value;
        }

        public override string ToString()
        {
            return value ? "1" : "0";
        }
    }
}
