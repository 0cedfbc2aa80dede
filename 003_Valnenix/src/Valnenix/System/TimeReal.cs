using System;
using System.Globalization;

namespace Valnenix.System
{
    /// <summary>
    /// A time as the unsigned count of seconds since 1970-01-01 00:00:00 UTC, stored in 4 bytes.
    /// </summary>
    [Serializable]
    public struct TimeReal
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The value of 00 00 00 00, which is also default(TimeReal).
        /// </summary>
        public static readonly TimeReal MinValue = new TimeReal(0);

        private readonly uint seconds;

        public TimeReal(uint seconds)
        {
            this.seconds = seconds;
        }

        public uint Seconds
        {
            get { return seconds; }
        }

        /// <summary>
        /// Midnight UTC of the same day.
        /// </summary>
        public TimeReal Date
        {
            get { return new TimeReal(seconds - seconds % 86400); }
        }

        public TimeReal AddMinutes(int minutes)
        {
            return new TimeReal((uint)(seconds + minutes * 60L));
        }

        public DateTime ToDateTime()
        {
            return epoch.AddSeconds(seconds);
        }

        /// <summary>
        /// The UTC instant formatted with the invariant culture, e.g. "yyyyMMdd_HHmm".
        /// </summary>
        public string ToString(string format)
        {
            return ToDateTime().ToString(format, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Local times are converted to UTC; UTC and unspecified times are taken as UTC.
        /// </summary>
        public static explicit operator TimeReal(DateTime value)
        {
            if (value.Kind == DateTimeKind.Local)
                value = value.ToUniversalTime();

            return new TimeReal((uint)((value.Ticks - epoch.Ticks) / TimeSpan.TicksPerSecond));
        }

        public static bool operator ==(TimeReal a, TimeReal b) { return a.seconds == b.seconds; }
        public static bool operator !=(TimeReal a, TimeReal b) { return a.seconds != b.seconds; }
        public static bool operator <(TimeReal a, TimeReal b) { return a.seconds < b.seconds; }
        public static bool operator >(TimeReal a, TimeReal b) { return a.seconds > b.seconds; }
        public static bool operator <=(TimeReal a, TimeReal b) { return a.seconds <= b.seconds; }
        public static bool operator >=(TimeReal a, TimeReal b) { return a.seconds >= b.seconds; }

        public override bool Equals(object obj)
        {
            return obj is TimeReal && ((TimeReal)obj).seconds == seconds;
        }

        public override int GetHashCode()
        {
            return seconds.GetHashCode();
        }
    }
}
