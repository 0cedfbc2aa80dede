/*
 * Holds the download settings for a VU: three four-byte option sets (Latest, All and Custom), a
 * five-byte technical block and an eight-byte date range. Each object property has a byte[]
 * companion. Its getter serializes the object, and its setter parses a new object in its place. An
 * instance read earlier therefore does not reflect a later assignment through the byte property.
 */
using Valnenix.System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Class to define options for download
    /// from VU.
    /// </summary>
    public class VUDownloadOptions
    {
        internal VUDownloadOptions()
        {
            Latest = new Options();
            All = new Options();
            Custom = new Options();
            // Five zero bytes by default. The same array is stored and returned, with no length
            // check on assignment.
            Technical = new byte[5];
            DownloadDateRange = new DateRange();
        }

        #region DownloadOptions

        /// <summary>
        /// Download options for VU data, most recent activities
        /// </summary>
        public Options Latest { get; private set; }
        public byte[] LatestBytes
        {
            get
            {
                return Latest.ToBytes();
            }
            set
            {
                Latest = new Options(value);
            }
        }

        /// <summary>
        /// Download options for VU data, all activities
        /// </summary>
        public Options All { get; private set; }
        public byte[] AllBytes
        {
            get
            {
                return All.ToBytes();
            }
            set
            {
                All = new Options(value);
            }
        }

        /// <summary>
        /// Download options for VU data, custom
        /// </summary>
        public Options Custom { get; private set; }
        public byte[] CustomBytes
        {
            get
            {
                return Custom.ToBytes();
            }
            set
            {
                Custom = new Options(value);
            }
        }

        /// <summary>
        /// Download options for diagnostic data in VU
        /// </summary>
        public byte[] Technical { get; set; }
        #endregion


        #region DownloadDateRange
        /// <summary>
        /// Date range for download
        /// </summary>
        public DateRange DownloadDateRange { get; private set; }
        public byte[] DownloadDateRangeBytes
        {
            get
            {
                return DownloadDateRange.ToBytes();
            }
            set
            {
                DownloadDateRange = new DateRange(value);
            }
        }

        public class DateRange
        {
            public TimeReal Start { get; set; }
            public TimeReal End { get; set; }

            internal DateRange()
            {
            }
            /// <summary>
            /// Needs at least 8 bytes: the start at offset 0 and the end at offset 4, four bytes
            /// each.
            /// </summary>
            internal DateRange(byte[] b)
            {
                Start = ByteArray.ToTimeReal(b, 0);
                End = ByteArray.ToTimeReal(b, 4);
            }

            internal byte[] ToBytes()
            {
                ByteArray data = new ByteArray(8);
                data.SetRange(0, ByteArray.FromTimeReal(Start));
                data.SetRange(4, ByteArray.FromTimeReal(End));
                return data.ToBytes();
            }
        }
        #endregion


        /// <summary>
        /// Four-byte wire form: the TREP02 mode byte followed by TREP03, TREP04 and TREP05. TREP01
        /// is fixed true and is not serialized.
        /// </summary>
        public class Options
        {
            internal Options()
            {
                TREP01 = true;
            }

            internal Options(byte[] b)
            {
                TREP01 = true;
                // The cast accepts any byte, including values with no named TREP02 member; b must
                // hold at least four bytes.
                TREP02 = (TREP02)b[0];
                TREP03 = b[1];
                TREP04 = b[2];
                TREP05 = b[3];
            }

            public Bit TREP01 { get; private set; }
            public TREP02 TREP02 { get; set; }
            public Bit TREP03 { get; set; }
            public Bit TREP04 { get; set; }
            public Bit TREP05 { get; set; }

            internal byte[] ToBytes()
            {
                return new byte[] { (byte)TREP02, TREP03, TREP04, TREP05 };
            }
        }

        /// <summary>
        /// Byte values written as the first byte of an Options block.
        /// </summary>
        public enum TREP02
        {
            Off = 0x00,
            DateRange = 0xFC,
            VULast = 0xFD,
            Since = 0xFE,
            All = 0xFF
        }
    }
}
