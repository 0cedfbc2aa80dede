/*
 * Assembles byte-exact tachograph download images in memory. Small field encoders produce
 * big-endian integers, times, padded text and code-page names; Cat joins the pieces, and Record
 * wraps card EFs. The card builders join records in a fixed order, so every offset the tests
 * assert (622 for a change word, 672 or 695 for a record start, the vehicle unit block offsets)
 * depends on the exact sizes here. Each builder returns a new array, so a test may patch its copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Valnenix.Tests
{
    /// <summary>
    /// Builds the synthetic download files of GAPS.md §6.5: driver card, workshop card, vehicle unit and firmware.
    /// All names and numbers are invented.
    /// </summary>
    internal static class SampleFiles
    {
        /// <summary>
        /// Gives seconds since 1970-01-01 UTC as 4 big-endian bytes; TR(2024, 3, 15, 8) gives 65 F4
        /// 00 00.
        /// </summary>
        public static byte[] TR(int year, int month, int day, int hour = 0, int minute = 0, int second = 0)
        {
            var t = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
            return Int((long)(t - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds, 4);
        }

        /// <summary>
        /// Writes the value big-endian with the lowest byte last and drops bits that don't fit.
        /// Int(1000, 3) gives 00 03 E8, and Int(0x1234, 1) gives 34.
        /// </summary>
        public static byte[] Int(long value, int length)
        {
            var result = new byte[length];
            for (int i = length - 1; i >= 0; i--, value >>= 8)
                result[i] = (byte)value;
            return result;
        }

        public static byte[] IA5(string text, int length)
        {
            // PadRight only lengthens the text, so text longer than length yields more than length
            // bytes.
            return Encoding.ASCII.GetBytes(text.PadRight(length));
        }

        /// <summary>Code page 01, then Latin-1 text space-padded to length - 1.</summary>
        public static byte[] Name(string text, int length)
        {
            // The result is length bytes in all: Name("SAMPLE", 36) gives 01 followed by 35 bytes.
            return Cat(new byte[] { 1 }, Encoding.GetEncoding(28591).GetBytes(text.PadRight(length - 1)));
        }

        /// <summary>
        /// Appends byte arrays, ints as one byte (low 8 bits only) and hex strings, in order; any
        /// other type fails at the string cast. For example, Cat(1, "41 42") gives 01 41 42.
        /// </summary>
        public static byte[] Cat(params object[] parts)
        {
            var result = new List<byte>();
            foreach (object part in parts)
            {
                if (part is byte[]) result.AddRange((byte[])part);
                else if (part is int) result.Add((byte)(int)part);
                else result.AddRange(Bytes((string)part));
            }
            return result.ToArray();
        }

        /// <summary>Hex text such as "00 02 00 00 19" as bytes.</summary>
        public static byte[] Bytes(string hex)
        {
            // Only hex.Length / 2 digit pairs are read, so an odd trailing digit is ignored.
            hex = hex.Replace(" ", "");
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        public static byte[] Zeros(int n)
        {
            return new byte[n];
        }

        /// <summary>A card record: [FID][appendix][length][data].</summary>
        public static byte[] Record(int fid, int appendix, byte[] data)
        {
            // Record(0x0002, 0, Zeros(25)) gives 00 02 00 00 19 followed by 25 zeros, 30 bytes in
            // all.
            return Cat(Int(fid, 2), appendix, Int(data.Length, 2), data);
        }

        static byte[] CardIdentification(string cardNumber)
        {
            // Gives 65 bytes. The leading 0x0D reads back as issuing member state 13; the number
            // and authority name follow, then three times, the second of which is the validity
            // begin.
            return Cat(0x0D, IA5(cardNumber, 16), Name("TEST AUTHORITY", 36), TR(2020, 1, 1), TR(2020, 1, 2), TR(2025, 1, 1));
        }

        static byte[] Events()
        {
            // One 24-byte event record of type 5, then five empty records of the same size: 144
            // bytes.
            return Cat(5, TR(2024, 3, 14, 8), TR(2024, 3, 14, 9), 0x15, Name("AB12CDE", 14), Zeros(5 * 24));
        }

        static byte[] Faults()
        {
            // An empty 24-byte record comes before the single fault of type 0x31: 48 bytes.
            return Cat(Zeros(24), 0x31, TR(2024, 3, 14, 10), TR(2024, 3, 14, 11), 0x0D, Name("B XY 123", 14));
        }

        /// <summary>
        /// Each day starts with the previous record's length and its own: 0 and 16 for dayA, 16 and
        /// 14 for dayB. Then come the date (65F23E00 is 00:00 on 14 March, 65F38F80 is 00:00 on the
        /// 15th), the presence counter, the distance and the change words.
        /// </summary>
        static readonly byte[] dayA = Bytes("0000 0010 65F23E00 0001 0064 0000 1A3C");
        static readonly byte[] dayB = Bytes("0010 000E 65F38F80 0002 0032 11E0");

        /// <summary>EF 0504 with a 64-byte ring buffer; wrapped puts the second day across its end.</summary>
        static byte[] Activity(bool wrapped)
        {
            // Unwrapped, the ring holds dayA at 0 and dayB at the newest pointer 0x10 = 16, with
            // 64 - 30 zero bytes after them.
            if (!wrapped)
                return Cat("0000 0010", dayA, dayB, Zeros(64 - 30));
            // Wrapped, the ring holds dayB's last 6 bytes at 0, then 34 zeros, dayA at 0x28 = 40,
            // and dayB's first 8 bytes from 0x38 = 56 to the end: 6 + 34 + 16 + 8 = 64.
            return Cat("0028 0038", dayB.Skip(8).ToArray(), Zeros(34), dayA, dayB.Take(8).ToArray());
        }

        static byte[] VehiclesUsed()
        {
            // A pointer, odometers 0x3E8 = 1000 and 0x44C = 1100, two times, a nation byte, the
            // registration and a 2-byte field form one 31-byte record. Zeros(31) adds a second,
            // empty record.
            return Cat("0000", "0003E8 00044C", TR(2024, 3, 14, 7), TR(2024, 3, 14, 17), 0x15, Name("AB12CDE", 14), "0012", Zeros(31));
        }

        /// <summary>
        /// These 43 bytes (30 + 13) lead every card image.
        /// </summary>
        static readonly byte[] iccAndIc = Cat(Record(0x0002, 0, Zeros(25)), Record(0x0005, 0, Zeros(8)));

        public static readonly byte[] DriverApplication = Bytes("01 0001 01 01 0040 0002 01");
        public static readonly byte[] WorkshopApplication = Bytes("02 0001 01 01 0040 0002 01 02");

        public static byte[] DriverIdentification()
        {
            return Cat(CardIdentification("DF00001234567800"), Name("SAMPLE", 36), Name("ALEX", 36), "19800101", IA5("de", 2));
        }

        public static byte[] WorkshopIdentification()
        {
            return Cat(CardIdentification("DW00009876543200"), Name("TEST WORKSHOP", 36), Name("1 TEST ROAD", 36),
                Name("FITTER", 36), Name("SAM", 36), IA5("de", 2));
        }

        static byte[] DrivingLicence()
        {
            return Cat(Name("TEST AUTHORITY", 36), 0x0D, IA5("LIC0000000000001", 16));
        }

        static byte[] Calibrations()
        {
            // Builds one 105-byte calibration record. The EF adds a 3-byte header (total 5, newest
            // pointer 0) and a second, empty record, for 213 bytes.
            byte[] record = Cat(3, IA5("TST00000000000001", 17), 0x15, Name("AB12CDE", 14), "1F40 1F40 0C80",
                IA5("315/80R22.5", 15), 0x5A, "000064 0000C8", TR(2024, 3, 1), TR(2024, 3, 1), TR(2026, 3, 1),
                IA5("PART-0000000001", 16), "0000002A 03 24 06 10", "00000007 04 24 07 11");
            return Cat("0005 00", record, Zeros(105));
        }

        /// <summary>The 741-byte driver card of §6.5.1, or its 608-byte wrapped variant without a signature record.</summary>
        public static byte[] DriverCard(bool wrapped = false)
        {
            // Record sizes: prefix 43, application 15, signature 133, identification 148, licence
            // 58, events 149, faults 53, activity 73 and vehicles used 69, totalling 741. Leaving
            // out the signature gives 608 and moves every later record back by 133.
            return Cat(iccAndIc, Record(0x0501, 0, DriverApplication), wrapped ? new byte[0] : Record(0x0501, 1, Zeros(128)),
                Record(0x0520, 0, DriverIdentification()), Record(0x0521, 0, DrivingLicence()),
                Record(0x0502, 0, Events()), Record(0x0503, 0, Faults()), Record(0x0504, 0, Activity(wrapped)),
                Record(0x0505, 0, VehiclesUsed()));
        }

        /// <summary>The 837-byte workshop card of §6.5.2.</summary>
        public static byte[] WorkshopCard()
        {
            // Record sizes: prefix 43, application 16, identification 216, calibrations 218,
            // events 149, faults 53, vehicles used 69 and activity 73 last, for 837 in all.
            return Cat(iccAndIc, Record(0x0501, 0, WorkshopApplication), Record(0x0520, 0, WorkshopIdentification()),
                Record(0x050A, 0, Calibrations()), Record(0x0502, 0, Events()), Record(0x0503, 0, Faults()),
                Record(0x0505, 0, VehiclesUsed()), Record(0x0504, 0, Activity(false)));
        }

        /// <summary>
        /// A whole card image as a reader hands it out (ICC, IC, then every EF the card-side download reads,
        /// signed EFs followed by a signature record): the card put into a stand-in reader.
        /// </summary>
        public static byte[] FullCard(bool workshop)
        {
            // The application, identification and 050E records are each followed by a signature,
            // but C100 and C108 are not. The licence or calibration EF that ends the list gets its
            // signature at 569.
            var efs = new List<byte[]>
            {
                Record(0x0501, 0, workshop ? WorkshopApplication : DriverApplication), Record(0x0501, 1, Zeros(128)),
                Record(0xC100, 0, Zeros(194)), Record(0xC108, 0, Zeros(194)),
                Record(0x0520, 0, workshop ? WorkshopIdentification() : DriverIdentification()), Record(0x0520, 1, Zeros(128)),
                Record(0x050E, 0, workshop ? Zeros(2) : TR(2024, 1, 1)), Record(0x050E, 1, Zeros(128)),
                workshop ? Record(0x050A, 0, Calibrations()) : Record(0x0521, 0, DrivingLicence()),
            };
            // Each remaining EF goes in as a data record directly followed by a 128-byte signature
            // record with appendix 1.
            var rest = new[]
            {
                Tuple.Create(0x0502, Events()), Tuple.Create(0x0503, Faults()), Tuple.Create(0x0504, Activity(false)),
                Tuple.Create(0x0505, VehiclesUsed()), Tuple.Create(0x0506, Cat(0, Zeros(10))),
                Tuple.Create(0x0507, Zeros(19)), Tuple.Create(0x0508, Zeros(46)), Tuple.Create(0x0522, Zeros(workshop ? 10 : 280)),
            };
            efs.Add(Record(workshop ? 0x050A : 0x0521, 1, Zeros(128)));
            foreach (var ef in rest)
            {
                efs.Add(Record(ef.Item1, 0, ef.Item2));
                efs.Add(Record(ef.Item1, 1, Zeros(128)));
            }
            return Cat(iccAndIc, Cat(efs.ToArray()));
        }

        static byte[] DayOfActivity(int day, int odometer)
        {
            // Builds a 129-byte card record for the sample driver card, holding times of 06:00 and
            // 18:00 on the given day with odometer values 1000 and 1100.
            byte[] cardIW = Cat(Name("SAMPLE", 36), Name("ALEX", 36), 1, 0x0D, IA5("DF00001234567800", 16), TR(2025, 1, 1),
                TR(2024, 3, day, 6), Int(1000, 3), 0, TR(2024, 3, day, 18), Int(1100, 3), 0x15, Name("XY99ZZZ", 14),
                TR(2024, 3, day - 1, 18), 0);
            // Block 7602 holds the date, the end odometer, one card record, two change words (0000
            // and the 1A3C drive at 09:32, as on the card), a zero byte, 0000 and a 128-byte
            // signature: 277 bytes per day.
            return Cat("7602", TR(2024, 3, day), Int(odometer, 3), "0001", cardIW, "0002 0000 1A3C", 0, "0000", Zeros(128));
        }

        /// <summary>The 1886-byte vehicle unit of §6.5.3.</summary>
        public static byte[] VehicleUnit()
        {
            // Builds 623 bytes. The current time 14:32:10 appears twice, with the 14 March start
            // of the downloadable period between them.
            byte[] overview = Cat("7601", Zeros(388), IA5("TST00000000000001", 17), 0x15, Name("AB12CDE", 14),
                TR(2024, 3, 15, 14, 32, 10), TR(2024, 3, 14), TR(2024, 3, 15, 14, 32, 10), 0, Zeros(58), 0, 0, Zeros(128));
            // The faults block is 143 bytes and the speed block 132.
            byte[] faults = Cat("7603 0000", Zeros(9), "0000", Zeros(128));
            byte[] speed = Cat("7604 0000", Zeros(128));
            // A 167-byte calibration inside the technical block; its 1F41 is the 8001 the vehicle
            // unit test reads.
            byte[] calibration = Cat(3, Name("TEST WORKSHOP", 36), Name("1 TEST ROAD", 36), 2, 0x0D, IA5("DW00009876543200", 16),
                TR(2025, 1, 1), IA5("TST00000000000001", 17), 0x15, Name("AB12CDE", 14), "1F40 1F41 0C80",
                IA5("315/80R22.5", 15), 0x5A, "000064 0000C8", TR(2024, 3, 1), TR(2024, 3, 1), TR(2026, 3, 1));
            byte[] technical = Cat("7605", Name("TEST MAKER", 36), Name("TEST ADDRESS", 36), IA5("PART-0000000002", 16),
                "0000002A 03 24 06 10", IA5("0102", 4), TR(2024, 1, 1), TR(2024, 1, 2), IA5("E1-0001", 8), Zeros(20),
                1, calibration, Zeros(128));
            // Blocks start at 0, 623, 900, 1177, 1320 and 1452, and the file ends at 1886. These
            // are the offsets the device header lists.
            return Cat(overview, DayOfActivity(14, 1100), DayOfActivity(15, 1200), faults, speed, technical);
        }

        /// <summary>
        /// The 131072-byte firmware of §6.5.4: version 1.23a, languages 2.05, mask "15______", checksum written last.
        /// </summary>
        public static byte[] Firmware(string mask = "15______")
        {
            // The 020000 after the first byte equals this size of 131072; a copy one byte shorter
            // is no longer read as firmware.
            byte[] file = new byte[131072];
            // These 15 bytes put the time at offset 4 (2024-01-02, copied into the device header)
            // and the version text at 9.
            Cat("0F 020000", TR(2024, 1, 2), 3, IA5("V1.23a", 6)).CopyTo(file, 0);
            Encoding.ASCII.GetBytes("English").CopyTo(file, 17);
            Encoding.ASCII.GetBytes("Test build").CopyTo(file, 33);
            // The mask is stored only in its encoded form, at offset 928.
            Encoding.ASCII.GetBytes(ObveRix.Cryptography.String.Encrypt(mask)).CopyTo(file, 928);
            Encoding.ASCII.GetBytes("V2.05 ").CopyTo(file, 0x10009);
            // Fills 2000..2999 with non-zero content, where the checksum test flips byte 2500.
            for (int i = 2000; i < 3000; i++)
                file[i] = (byte)i;
            // The byte sum is taken before the checksum text is written at 1000, so that text is
            // not part of its own sum. This must remain the last write.
            Encoding.ASCII.GetBytes(ObveRix.Cryptography.Numeric.Encrypt(file.Sum(b => (int)b), 7)).CopyTo(file, 1000);
            return file;
        }
    }
}
