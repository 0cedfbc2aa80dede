/*
 * Lets a byte[] call the static ByteArray codecs as instance methods; each passes its arguments
 * through unchanged, so both the results and the exceptions for out-of-range indexes are those of
 * ByteArray.
 */
namespace Valnenix.System
{
    /// <summary>
    /// The ByteArray codecs as extension methods on byte[].
    /// </summary>
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Returns a new array holding a copy, so writing to the result leaves data untouched.
        /// </summary>
        public static byte[] Subbyte(this byte[] data, int index, int length)
        {
            return ByteArray.Subbyte(data, index, length);
        }

        public static string ToHexString(this byte[] data, int index, int length)
        {
            return ByteArray.ToHexString(data, index, length);
        }

        public static byte ToUInt8(this byte[] data, int index)
        {
            return ByteArray.ToUInt8(data, index);
        }

        public static ushort ToUInt16(this byte[] data, int index)
        {
            // The value is big-endian: bytes 01 2C at index give 300.
            return ByteArray.ToUInt16(data, index);
        }

        public static TimeReal ToTimeReal(this byte[] data, int index)
        {
            return ByteArray.ToTimeReal(data, index);
        }

        public static string ToIA5String(this byte[] data, int index, int length)
        {
            return ByteArray.ToIA5String(data, index, length);
        }
    }
}
