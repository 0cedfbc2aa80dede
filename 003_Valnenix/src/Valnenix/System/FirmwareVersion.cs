namespace Valnenix.System
{
    /// <summary>
    /// A firmware or languages version: major, minor and an edition character.
    /// </summary>
    public class FirmwareVersion
    {
        private readonly byte major;
        private readonly byte minor;
        private readonly char edition;

        /// <summary>
        /// [0] major, [1] minor, [2] edition character; without [2] the edition is '\0'.
        /// </summary>
        public FirmwareVersion(byte[] data)
            : this(data[0], data[1], data.Length > 2 ? (char)data[2] : '\0')
        { }

        public FirmwareVersion(byte major, byte minor)
            : this(major, minor, '\0')
        { }

        public FirmwareVersion(byte major, byte minor, char edition)
        {
            this.major = major;
            this.minor = minor;
            this.edition = edition;
        }

        public byte Major { get { return major; } }

        public byte Minor { get { return minor; } }

        public char Edition { get { return edition; } }

        /// <summary>
        /// Major, then minor, then edition, '\0' being the lowest.
        /// </summary>
        private static int Compare(FirmwareVersion a, FirmwareVersion b)
        {
            if (a.major != b.major)
                return a.major.CompareTo(b.major);
            if (a.minor != b.minor)
                return a.minor.CompareTo(b.minor);
            return a.edition.CompareTo(b.edition);
        }

        public static bool operator >=(FirmwareVersion a, FirmwareVersion b)
        {
            return Compare(a, b) >= 0;
        }

        public static bool operator <=(FirmwareVersion a, FirmwareVersion b)
        {
            return Compare(a, b) <= 0;
        }

        /// <summary>
        /// Major.Minor:00 and the edition, a space or NUL edition left out: 1.23a, 2.05.
        /// </summary>
        public override string ToString()
        {
            string version = string.Format("{0}.{1:00}", major, minor);
            return edition == ' ' || edition == '\0' ? version : version + edition;
        }
    }
}
