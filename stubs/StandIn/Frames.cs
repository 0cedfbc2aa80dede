// Stand-in helper: builds and checks the frames of the device protocol (55 INS LENhi LENlo data CS,
// CS = sum of all bytes before it mod 256) and holds the small big-endian, TimeReal and IA5 codecs the
// device stand-ins need. It stands in for the firmware side of the protocol only; it references nothing
// of the project.
using System;
using System.Text;

namespace StandIn
{
    internal static class Frames
    {
        public const byte Header = 0x55;
        public const byte OkIns = 0xA0;
        public const byte AskIns = 0xAA;

        // Ok = 55 A0 00 00 F5.
        public static byte[] Ok()
        {
            return Build(OkIns, null);
        }

        // 55 AB 00 00 00: the answer to an Ask while the battery is low.
        public static byte[] BatteryLow()
        {
            return Build(0xAB, null);
        }

        // 55 AC 00 00 01: the request's checksum did not match.
        public static byte[] ChecksumFailure()
        {
            return Build(0xAC, null);
        }

        // 55 AE 00 00 03: command not recognised.
        public static byte[] NotRecognised()
        {
            return Build(0xAE, null);
        }

        // 55 AF 00 00 04: failure.
        public static byte[] Failure()
        {
            return Build(0xAF, null);
        }

        // A data reply echoes the command's INS.
        public static byte[] Build(byte ins, byte[] data)
        {
            int n = data == null ? 0 : data.Length;
            byte[] frame = new byte[4 + n + 1];
            frame[0] = Header;
            frame[1] = ins;
            frame[2] = (byte)(n >> 8);
            frame[3] = (byte)n;
            if (n > 0)
                Array.Copy(data, 0, frame, 4, n);
            frame[frame.Length - 1] = Checksum(frame, frame.Length - 1);
            return frame;
        }

        public static byte Checksum(byte[] buffer, int count)
        {
            int total = 0;
            for (int i = 0; i < count; i++)
                total += buffer[i];
            return (byte)total;
        }

        // Splits a request frame. Returns null when it is well formed (ins and data set), else the
        // error reply to send: AC for a bad checksum, AE for anything that is not a frame.
        public static byte[] Parse(byte[] frame, out byte ins, out byte[] data)
        {
            ins = 0;
            data = null;
            if (frame == null || frame.Length < 5 || frame[0] != Header)
                return NotRecognised();
            int n = (frame[2] << 8) | frame[3];
            if (frame.Length != 4 + n + 1)
                return NotRecognised();
            if (Checksum(frame, frame.Length - 1) != frame[frame.Length - 1])
                return ChecksumFailure();
            ins = frame[1];
            data = new byte[n];
            Array.Copy(frame, 4, data, 0, n);
            return null;
        }

        // ---- big-endian integers ----

        public static int U16(byte[] b, int offset)
        {
            return (b[offset] << 8) | b[offset + 1];
        }

        public static int U24(byte[] b, int offset)
        {
            return (b[offset] << 16) | (b[offset + 1] << 8) | b[offset + 2];
        }

        public static uint U32(byte[] b, int offset)
        {
            return ((uint)b[offset] << 24) | ((uint)b[offset + 1] << 16) | ((uint)b[offset + 2] << 8) | b[offset + 3];
        }

        public static byte[] FromU16(int value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        public static byte[] FromU24(int value)
        {
            return new byte[] { (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static byte[] FromU32(uint value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        // ---- TimeReal: seconds since 1970-01-01 00:00 UTC, 4 bytes big-endian ----

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static byte[] TimeReal(DateTime utc)
        {
            return FromU32((uint)(utc.ToUniversalTime() - Epoch).TotalSeconds);
        }

        public static byte[] TimeReal(int year, int month, int day)
        {
            return TimeReal(new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc));
        }

        // ---- IA5 / Latin-1 text ----

        // ASCII text NUL-padded (or cut) to length bytes.
        public static byte[] IA5(string text, int length)
        {
            byte[] b = new byte[length];
            byte[] t = Encoding.ASCII.GetBytes(text ?? "");
            Array.Copy(t, b, Math.Min(t.Length, length));
            return b;
        }

        // Latin-1 text from offset up to the first NUL or count bytes.
        public static string Text(byte[] b, int offset, int count)
        {
            int end = offset;
            while (end < offset + count && end < b.Length && b[end] != 0)
                end++;
            return Encoding.GetEncoding("iso-8859-1").GetString(b, offset, end - offset);
        }

        public static byte[] Concat(params byte[][] parts)
        {
            int n = 0;
            foreach (byte[] p in parts)
                n += p.Length;
            byte[] r = new byte[n];
            n = 0;
            foreach (byte[] p in parts) {
                Array.Copy(p, 0, r, n, p.Length);
                n += p.Length;
            }
            return r;
        }

        public static byte[] Sub(byte[] b, int offset, int count)
        {
            byte[] r = new byte[count];
            Array.Copy(b, offset, r, 0, count);
            return r;
        }

        // The version text of a firmware image at [9..14], "V d . dd c" (e.g. "V1.23a"), as the 3 bytes
        // [major][minor][edition] of the FirmwareVersion reply; null when the image carries none.
        public static byte[] VersionFromImage(byte[] image, int offset)
        {
            if (image == null || image.Length < offset + 15 || image[offset + 9] != (byte)'V')
                return null;
            int major, minor;
            string ma = Encoding.ASCII.GetString(image, offset + 10, 1);
            string mi = Encoding.ASCII.GetString(image, offset + 12, 2);
            if (!int.TryParse(ma, out major) || !int.TryParse(mi, out minor))
                return null;
            return new byte[] { (byte)major, (byte)minor, image[offset + 14] };
        }
    }
}
