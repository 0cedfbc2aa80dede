using System;
using System.Text;

namespace Valnenix.System
{
    /// <summary>
    /// A growable byte buffer, plus the static big-endian codecs shared by the download files
    /// and the device frames. Any access outside an array throws, which the parsers rely on to
    /// detect truncated files.
    /// </summary>
    public class ByteArray
    {
        private byte[] data;

        public ByteArray(int length)
        {
            this.data = new byte[length];
        }

        public ByteArray(byte[] data)
        {
            this.data = (byte[])data.Clone();
        }

        public int Length
        {
            get { return data.Length; }
        }

        public byte this[int index]
        {
            get { return data[index]; }
            set { data[index] = value; }
        }

        /// <summary>
        /// Copies all of data to index; throws when it does not fit.
        /// </summary>
        public void SetRange(int index, byte[] data)
        {
            if (index < 0 || index + data.Length > this.data.Length)
                throw new global::System.ArgumentOutOfRangeException("index");

            Array.Copy(data, 0, this.data, index, data.Length);
        }

        /// <summary>
        /// Copies at most maxLength bytes of data to index.
        /// </summary>
        public void SetRange(int index, int maxLength, byte[] data)
        {
            SetRange(index, Subbyte(data, 0, Math.Min(maxLength, data.Length)));
        }

        public void Append(byte[] data)
        {
            Append(data, data.Length);
        }

        public void Append(byte[] data, int count)
        {
            int start = this.data.Length;
            Array.Resize(ref this.data, start + count);
            Array.Copy(data, 0, this.data, start, count);
        }

        public byte[] ToBytes()
        {
            return data;
        }

        public byte[] Subbyte(int index, int length)
        {
            return Subbyte(data, index, length);
        }

        public uint ToUInt32(int index, int length)
        {
            return ToUInt32(data, index, length);
        }

        #region Static codecs

        public static byte[] Subbyte(byte[] data, int index, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        public static byte[] Concat(params byte[][] arrays)
        {
            ByteArray result = new ByteArray(0);
            foreach (byte[] array in arrays)
                result.Append(array);
            return result.ToBytes();
        }

        public static byte[] FromTimeReal(TimeReal value)
        {
            return FromUInt32(value.Seconds, 4);
        }

        public static byte[] FromUInt16(ushort value)
        {
            return FromUInt32(value, 2);
        }

        public static byte[] FromUInt24(uint value)
        {
            return FromUInt32(value, 3);
        }

        private static byte[] FromUInt32(uint value, int length)
        {
            byte[] result = new byte[length];
            for (int i = length - 1; i >= 0; i--, value >>= 8)
                result[i] = (byte)value;
            return result;
        }

        public static byte[] FromIA5String(string value)
        {
            return Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        /// Two upper-case hex digits per byte, no separator: 05 0A gives "050A".
        /// </summary>
        public static string ToHexString(byte[] data, int index, int length)
        {
            return BitConverter.ToString(data, index, length).Replace("-", "");
        }

        /// <summary>
        /// Hex digits with a separator: 00 01 2C and " " give "00 01 2C".
        /// </summary>
        public static string ToHexString(byte[] data, string separator)
        {
            return BitConverter.ToString(data).Replace("-", separator);
        }

        public static byte ToUInt8(byte[] data, int index)
        {
            return data[index];
        }

        public static ushort ToUInt16(byte[] data, int index)
        {
            return (ushort)ToUInt32(data, index, 2);
        }

        public static short ToInt16(byte[] data, int index)
        {
            return (short)ToUInt32(data, index, 2);
        }

        public static uint ToUInt24(byte[] data, int index)
        {
            return ToUInt32(data, index, 3);
        }

        public static uint ToUInt32(byte[] data, int index)
        {
            return ToUInt32(data, index, 4);
        }

        /// <summary>
        /// A big-endian unsigned value of 1 to 4 bytes.
        /// </summary>
        public static uint ToUInt32(byte[] data, int index, int length)
        {
            if (index < 0 || length < 0 || index + length > data.Length)
                throw new global::System.ArgumentOutOfRangeException("index");

            uint result = 0;
            for (int i = 0; i < length; i++)
                result = (result << 8) | data[index + i];
            return result;
        }

        public static TimeReal ToTimeReal(byte[] data, int index)
        {
            return new TimeReal(ToUInt32(data, index));
        }

        public static DateF ToDateF(byte[] data, int index)
        {
            return new DateF(Subbyte(data, index, 4));
        }

        /// <summary>
        /// Two digits per byte, high nibble first: 03 24 gives "0324".
        /// </summary>
        public static string ToBCDString(byte[] data, int index, int length)
        {
            StringBuilder result = new StringBuilder(length * 2);
            for (int i = index; i < index + length; i++)
                result.Append(ToBCDDigit(data[i] >> 4)).Append(ToBCDDigit(data[i] & 0x0F));
            return result.ToString();
        }

        private static char ToBCDDigit(int nibble)
        {
            return nibble.ToString("X")[0];
        }

        /// <summary>
        /// ASCII text with trailing NULs removed; spaces are kept.
        /// </summary>
        public static string ToIA5String(byte[] data, int index, int length)
        {
            return Encoding.ASCII.GetString(data, index, length).TrimEnd('\0');
        }

        /// <summary>
        /// A code-page string: data[index] is the code page, the next length - 1 bytes the text.
        /// Trailing NULs are removed; spaces are kept.
        /// </summary>
        public static string ToString(byte[] data, int index, int length)
        {
            byte[] text = Subbyte(data, index + 1, length - 1);
            return GetCodePageEncoding(data[index]).GetString(text).TrimEnd('\0');
        }

        /// <summary>
        /// 1..16 are ISO-8859-1..16, 80 KOI8-R and 85 KOI8-U; anything else, or a page the runtime
        /// lacks, is read as ISO-8859-1.
        /// </summary>
        private static Encoding GetCodePageEncoding(byte codePage)
        {
            try
            {
                if (codePage >= 1 && codePage <= 16)
                    return Encoding.GetEncoding("iso-8859-" + codePage);
                if (codePage == 80)
                    return Encoding.GetEncoding("koi8-r");
                if (codePage == 85)
                    return Encoding.GetEncoding("koi8-u");
            }
            catch (ArgumentException)
            { }
            catch (NotSupportedException)
            { }

            return Encoding.GetEncoding(28591);
        }

        #endregion
    }
}
