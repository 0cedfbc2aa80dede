namespace Valnenix.System
{
    /// <summary>
    /// A BCD date of four bytes: yyyy mm dd. The digits are decoded without validation, so
    /// 00 00 00 00 gives 0000-00-00.
    /// </summary>
    public struct DateF
    {
        private readonly int year;
        private readonly int month;
        private readonly int day;

        public DateF(byte[] data)
        {
            year = Decode(data[0]) * 100 + Decode(data[1]);
            month = Decode(data[2]);
            day = Decode(data[3]);
        }

        private static int Decode(byte b)
        {
            return (b >> 4) * 10 + (b & 0x0F);
        }

        public int Year { get { return year; } }

        public int Month { get { return month; } }

        public int Day { get { return day; } }

        public override string ToString()
        {
            return string.Format("{0:0000}-{1:00}-{2:00}", year, month, day);
        }
    }
}
