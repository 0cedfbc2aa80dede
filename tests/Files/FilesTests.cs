/*
 * Exercises TachographFile and the Valnenix.Files types on the synthetic downloads that
 * SampleFiles builds. Each test parses a byte image, or once a temporary file on disk, and then
 * checks one area: the detected type, the parsed records, the suggested file names or the device
 * file header. The expected offsets and values here are traced from the exact bytes SampleFiles
 * writes, so a change to a sample's layout or contents means updating the numbers here as well.
 * Tests share no mutable state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Valnenix.Files;
using Valnenix.System;
using Xunit;
using static Valnenix.Tests.SampleFiles;

namespace Valnenix.Tests
{
    public class FilesTests
    {
        /// <summary>
        /// Passed as the download moment to GetFileName and GetFilename. The 20240315_1432 stamp in
        /// the card names comes from this value; the vehicle unit names get the same stamp even
        /// when DateTime.MinValue is passed.
        /// </summary>
        static readonly DateTime downloadDate = new DateTime(2024, 3, 15, 14, 32, 0);

        /// <summary>
        /// Builds the expected TimeReal the way the parser reads one: TR writes UTC seconds as 4
        /// big-endian bytes and ToTimeReal decodes them at offset 0. So Time(2024, 3, 15, 8) equals
        /// the 65F40000 word in the samples.
        /// </summary>
        static TimeReal Time(int year, int month, int day, int hour = 0, int minute = 0)
        {
            return ByteArray.ToTimeReal(TR(year, month, day, hour, minute), 0);
        }

        /// <summary>
        /// Reads a fixed-width ASCII field of a device header. Only trailing NUL bytes are trimmed,
        /// so a field padded with spaces would keep its spaces.
        /// </summary>
        static string Ascii(byte[] data, int index, int length)
        {
            return Encoding.ASCII.GetString(data, index, length).TrimEnd('\0');
        }

        /// <summary>
        /// Each type is told apart by content alone. The firmware cut to 131071 bytes, one short of
        /// its full 131072, drops to Custom. A lone day tag and plain text are Custom as well.
        /// </summary>
        [Fact]
        public void IdentifiesEachFileType()
        {
            Assert.Equal(Types.DriverCard, new TachographFile(DriverCard()).Type);
            Assert.Equal(Types.WorkshopCard, new TachographFile(WorkshopCard()).Type);
            Assert.Equal(Types.VehicleUnit, new TachographFile(VehicleUnit()).Type);
            Assert.Equal(Types.UpgradeFirmware, new TachographFile(Firmware()).Type);
            Assert.Equal(Types.Custom, new TachographFile(Firmware().Take(131071).ToArray()).Type);
            Assert.Equal(Types.Custom, new TachographFile(Bytes("7602 0000 0000")).Type);
            Assert.Equal(Types.Custom, new TachographFile(Encoding.ASCII.GetBytes("just some notes")).Type);
        }

        /// <summary>
        /// Both layouts of the 64-byte activity ring must give the same two days in the same order.
        /// In the wrapped layout the older day sits at offset 40, and the newer one starts at 56
        /// and continues from 0. The wrapped image also has no application signature record, which
        /// shifts every later record.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReadsADriverCardDownload(bool wrappedRingBuffer)
        {
            var file = new TachographFile(DriverCard(wrappedRingBuffer));
            Assert.True(file.IsFileParseSuccessful);
            var card = file.DriverCard;

            Assert.Equal(EquipmentType.DriverCard, card.ApplicationIdentification.typeOfTachographCardID);
            Assert.Equal(64, card.ApplicationIdentification.activityStructureLength);
            Assert.Equal("DF00001234567800", card.CardIdentification.cardNumber.ToString());
            Assert.Equal("DF000012345678", card.CardIdentification.cardNumber.driverIdentification);
            Assert.Equal("0", card.CardIdentification.cardNumber.cardRenewalIndex);
            Assert.Equal(13, card.CardIdentification.cardIssuingMemberState);
            Assert.Equal("TEST AUTHORITY", card.CardIdentification.cardIssuingAuthorityName.TrimEnd());
            Assert.Equal(Time(2020, 1, 2), card.CardIdentification.cardValidityBegin);
            Assert.Equal("SAMPLE", card.CardHolderIdentification.cardHolderSurname.TrimEnd());
            Assert.Equal("1980-01-01", card.CardHolderIdentification.cardHolderBirthDate.ToString());
            Assert.Equal("de", card.CardHolderIdentification.cardHolderPreferredLanguage);
            if (!wrappedRingBuffer)
                Assert.Equal("LIC0000000000001", card.DrivingLicenceInfo.drivingLicenceNumber);

            // The days are copied into a list so they can be indexed. dayA comes first (distance
            // 0x0064 = 100, change words 0000 and 1A3C), then dayB.
            var days = new List<ActivityDailyRecord>();
            foreach (ActivityDailyRecord day in card.ActivityDailyRecords)
                days.Add(day);
            Assert.Equal(2, days.Count);
            Assert.Equal(Time(2024, 3, 14), days[0].activityRecordDate);
            Assert.Equal("0001", days[0].activityDailyPresenceCounter);
            Assert.Equal(100, days[0].activityDayDistance);
            var changes = days[0].ActivityChangeInfos;
            Assert.Equal(2, changes.Count);
            Assert.Equal(Activity.Rest, changes[0].activity);
            Assert.Equal(Activity.Drive, changes[1].activity);
            // The low 11 bits of change word 1A3C hold the minute of the day: 0x23C = 572 minutes,
            // which is 09:32.
            Assert.Equal(Time(2024, 3, 14, 9, 32), changes[1].time);
            Assert.Equal(Slot.Driver, changes[1].slot);
            Assert.Equal(DrivingStatus.Single, changes[1].drivingStatus);
            Assert.Equal(CardStatus.Inserted, changes[1].cardStatus);
            Assert.Equal(Activity.Work, days[1].ActivityChangeInfos[0].activity);
            // The newest change is dayB's 11E0; its low bits give 0x1E0 = 480 minutes, so 08:00 on
            // the 15th.
            Assert.Equal(Time(2024, 3, 15, 8), card.LastActivity);

            // The faults EF starts with an all-zero 24-byte record, yet FaultRecords[0] is the
            // 0x31 fault.
            Assert.Equal(1, card.EventRecords.Count);
            Assert.Equal(5, card.EventRecords[0].eventType);
            Assert.Equal(1, card.FaultRecords.Count);
            Assert.Equal(0x31, card.FaultRecords[0].faultType);
            Assert.Equal(2, card.VehiclesUsedRecords.Count);
            // Odometer begin 0x0003E8 = 1000 comes from the first vehicles-used record. The second
            // record, all zero bytes, still counts toward the 2.
            Assert.Equal(1000, card.VehiclesUsedRecords.Newest.vehicleOdometerBegin);
            Assert.Equal("AB12CDE", card.VehiclesUsedRecords.Newest.vehicleRegistrationNumber.TrimEnd());
        }

        [Fact]
        public void CardDataWithoutACardInsertedGivesKnownOrUnknownDrivingStatus()
        {
            byte[] file = DriverCard();
            // The Drive change word of the first day, 1A 3C, sits at 599 + 5 + 4 + 14: set card status
            // "not inserted" (0x2000) and bit 0x4000.
            file[622] = 0x7A;
            // Index 1 is the 1A3C change patched above; index 0 is the rest entry at midnight.
            var change = Enumerable.First(Days(new TachographFile(file).DriverCard)).ActivityChangeInfos[1];
            Assert.Equal(CardStatus.NotInserted, change.cardStatus);
            Assert.Equal(DrivingStatus.Known, change.drivingStatus);
        }

        /// <summary>
        /// Exposes ActivityDailyRecords as a typed sequence so LINQ First can take the first day.
        /// </summary>
        static IEnumerable<ActivityDailyRecord> Days(Valnenix.Files.DriverCard card)
        {
            foreach (ActivityDailyRecord day in card.ActivityDailyRecords)
                yield return day;
        }

        [Fact]
        public void ReadsAWorkshopCardDownload()
        {
            // The workshop image places the activity EF last. That lets a plain Take drop only
            // that EF further down.
            var card = new TachographFile(WorkshopCard()).WorkshopCard;
            Assert.True(card.IsFileParseSuccessful);
            Assert.Equal(2, card.ApplicationIdentification.noOfCalibrationRecords);
            Assert.Equal("DW00009876543200", card.CardIdentification.cardNumber.ToString());
            Assert.Equal("TEST WORKSHOP", card.CardHolderIdentification.workshopName.TrimEnd());
            Assert.Equal("FITTER", card.CardHolderIdentification.cardHolderSurname.TrimEnd());

            var calibrations = card.CalibrationRecords;
            // The calibration EF header 0005 00 gives a total of 5 and a newest pointer of 0. Only
            // one of its two 105-byte records holds data.
            Assert.Equal(5, calibrations.calibrationTotalNumber);
            Assert.Equal(0, calibrations.calibrationPointerNewestRecord);
            Assert.Equal(1, calibrations.Count);
            var newest = calibrations.Newest;
            Assert.Equal("TST00000000000001", newest.vehicleIdentificationNumber);
            Assert.Equal("315/80R22.5", newest.tyreSize.TrimEnd());
            Assert.Equal(90, newest.authorisedSpeed);
            // Serial 0000002A = 42 is followed by the BCD bytes 03 24, which read as monthYear
            // 0324, and by the type byte.
            Assert.Equal(42u, newest.vuSerialNumber.serialNumber);
            Assert.Equal("0324", newest.vuSerialNumber.monthYear);
            Assert.Equal(EquipmentType.VehicleUnit, newest.vuSerialNumber.type);
            Assert.Equal(Time(2024, 3, 15, 8), card.LastActivity);

            // Without the activity EF the card has no last activity, and its header takes the validity start.
            var noActivity = new TachographFile(WorkshopCard().Take(837 - 73).ToArray());
            // The 73 bytes dropped are the whole activity record: a 5-byte record header, 4
            // pointer bytes and the 64-byte ring.
            Assert.Equal(TimeReal.MinValue, noActivity.WorkshopCard.LastActivity);
            Assert.Equal(TR(2020, 1, 2), noActivity.GetDeviceFileHeader().Take(4).ToArray());
        }

        [Fact]
        public void ReadsAVehicleUnitDownload()
        {
            var file = new TachographFile(VehicleUnit());
            Assert.True(file.IsFileParseSuccessful);
            var vu = file.VehicleUnit;
            Assert.False(vu.Technical);
            // The sample's current time is 14:32:10. Time takes no seconds argument, hence the
            // added 10.
            Assert.Equal(Time(2024, 3, 15, 14, 32).Seconds + 10, vu.CurrentDateTime.Seconds);
            Assert.Equal(Time(2024, 3, 14), vu.DownloadablePeriod.minDownloadableTime);
            Assert.Equal(0x15, vu.VehicleIdentification.vehicleRegistrationNation);
            Assert.Equal("AB12CDE", vu.VehicleIdentification.vehicleRegistrationNumber.Trim());
            Assert.Equal("TEST MAKER", vu.VUIdentification.vuManufacturerName.TrimEnd());

            var days = new List<DayOfActivityRecord>();
            foreach (DayOfActivityRecord day in vu.DayOfActivityRecords)
                days.Add(day);
            // These end odometers are the values handed to DayOfActivity for the 14th and the
            // 15th.
            Assert.Equal(new uint[] { 1100, 1200 }, days.Select(d => d.EndOdometer).ToArray());
            Assert.Equal(1, days[1].CardIWDataRecords.Count);
            Assert.Equal("DF00001234567800", days[1].CardIWDataRecords[0].cardNumber);
            var changes = days[0].ActivityChangeInfo;
            Assert.Equal(Activity.Drive, changes[1].activity);
            Assert.Equal(Time(2024, 3, 14, 9, 32), changes[1].time);
            Assert.Equal(DrivingStatus.Single, changes[1].drivingStatus);

            Assert.Equal(1, vu.CalibrationRecords.Count);
            // Reads 0x1F41 = 8001 from the vehicle unit's own calibration record; the card
            // calibration has 1F40 in that place.
            Assert.Equal(8001, vu.CalibrationRecords[0].kConstantOfRecordingEquipment);
        }

        [Fact]
        public void VehicleUnitTechnicalAndUnknownBlocksSetTechnical()
        {
            // Appending a 7611 block (16 zero bytes plus one more byte) makes the download
            // technical. The seven header bytes at offset 18 (4 time + 7 registration + 7 padding)
            // then differ from the plain file's 01 01 0002 01 01 01. The name prefix also changes
            // from M_ to S_.
            var technical = new TachographFile(Cat(VehicleUnit(), "7611", Zeros(16), 0)).VehicleUnit;
            Assert.True(technical.Technical);
            Assert.Equal(Bytes("81 03 04 05 11 00 02"), technical.GetDeviceFileHeader().Skip(18).Take(7).ToArray());
            Assert.StartsWith("S_20240315_1432_AB12CDE", technical.GetFilename(downloadDate, 0));

            // An unrecognised 7606 block still parses, and it also sets Technical.
            byte[] unknownBlock = Cat(VehicleUnit(), "7606", Zeros(10));
            var unknown = new TachographFile(unknownBlock).VehicleUnit;
            Assert.True(unknown.IsFileParseSuccessful);
            Assert.True(unknown.Technical);
            // Key 6 is recorded at 1886, before the closing key 0 with the file length.
            Assert.Equal(Cat("06 00075E 00", Int(unknownBlock.Length, 3)),
                unknown.GetDeviceFileHeader().Skip(41).Take(8).ToArray());
        }

        [Fact]
        public void ReadsAFirmwareFileAndChecksItsChecksumAndSerialRules()
        {
            // The sample holds the version texts, an encoded mask at 928 and a checksum at 1000.
            // Flipping byte 2500, inside the 2000..2999 pattern, must make the checksum fail.
            byte[] data = Firmware();
            var firmware = new TachographFile(data).Firmware;
            Assert.Equal("1.23a", firmware.FirmwareVersion.ToString());
            Assert.Equal('a', firmware.FirmwareVersion.Edition);
            Assert.Equal("2.05", firmware.LanguagesVersion.ToString());
            Assert.Equal("English", firmware.Language);
            Assert.Equal("Test build", firmware.Comments);
            Assert.Equal("15______", firmware.ProductMask);
            Assert.True(firmware.IsChecksumCorrect());

            // With mask 15______, an eight-character serial starting with 15 allows an upgrade but
            // not a portable download. Each other serial shown (too short, a wrong prefix, too
            // long) flips both answers. The empty serial allows neither.
            Assert.True(firmware.IsUpgradeAllowed("15001234"));
            Assert.False(firmware.IsPortableAllowed("15001234"));
            foreach (string other in new[] { "1500123", "16001234", "150012345" })
            {
                Assert.False(firmware.IsUpgradeAllowed(other));
                Assert.True(firmware.IsPortableAllowed(other));
            }
            Assert.False(firmware.IsPortableAllowed(""));

            data[2500] ^= 0xFF;
            Assert.False(new TachographFile(data).Firmware.IsChecksumCorrect());
        }

        [Fact]
        public void SuggestsAFileNameForEachNamingConvention()
        {
            // The index picks the naming convention: 0 gives the .ddd form, 1 the .c1b/.w1b/.v1b
            // form and 2 the .tgd form. Index 3 gives no name for a card.
            var driver = new TachographFile(DriverCard());
            Assert.Equal("C_20240315_1432_A_SAMPLE_DF00001234567800.ddd", driver.GetFileName(downloadDate, 0));
            Assert.Equal("D__DF000012345678002403151432.c1b", driver.GetFileName(downloadDate, 1));
            Assert.Equal("C_DF00001234567800_D_20240315_1432.tgd", driver.GetFileName(downloadDate, 2));
            Assert.Null(driver.GetFileName(downloadDate, 3));

            var workshop = new TachographFile(WorkshopCard());
            Assert.Equal("W_20240315_1432_S_FITTER_DW00009876543200.ddd", workshop.GetFileName(downloadDate, 0));
            Assert.Equal("D__DW000098765432002403151432.w1b", workshop.GetFileName(downloadDate, 1));
            Assert.Equal("W_DW00009876543200_D_20240315_1432.tgd", workshop.GetFileName(downloadDate, 2));

            var vu = new TachographFile(VehicleUnit());
            // The vehicle unit name carries 20240315_1432, the file's current time, even though
            // DateTime.MinValue is passed.
            Assert.Equal("M_20240315_1432_AB12CDE_TST00000000000001.ddd", vu.GetFileName(DateTime.MinValue, 0));
            Assert.Equal("UK_AB12CDE______2403151432.v1b", vu.GetFileName(DateTime.MinValue, 1));
            Assert.Equal("V_AB12CDE_UK_20240315_1432.tgd", vu.GetFileName(DateTime.MinValue, 2));

            Assert.Null(new TachographFile(Firmware()).GetFileName(downloadDate, 0));
        }

        [Fact]
        public void BuildsTheDeviceFileHeaderOfEachKind()
        {
            // A card header is 60 bytes: a 4-byte time, a 16-byte field at 4 and a 40-byte name at
            // 20. Its time, 65F40000, is 08:00 on 15 March, the card's LastActivity. Passing 14:32
            // instead gives 65F45BE0, because 0x5BE0 = 23520 s, 6 h 32 min later.
            byte[] driver = new TachographFile(DriverCard()).GetDeviceFileHeader();
            Assert.Equal(60, driver.Length);
            Assert.Equal(Bytes("65F40000"), driver.Take(4).ToArray());
            Assert.Equal("LIC0000000000001", Ascii(driver, 4, 16));
            Assert.Equal("SAMPLE ALEX", Ascii(driver, 20, 40));
            Assert.Equal(Bytes("65F45BE0"), new TachographFile(DriverCard()).GetDeviceFileHeader(Time(2024, 3, 15, 14, 32)).Take(4).ToArray());

            byte[] workshop = new TachographFile(WorkshopCard()).GetDeviceFileHeader();
            Assert.Equal(Bytes("65F40000"), workshop.Take(4).ToArray());
            // Where the driver header holds the licence number, the workshop header holds the card
            // number. The name field joins surname and first name with a space.
            Assert.Equal("DW00009876543200", Ascii(workshop, 4, 16));
            Assert.Equal("FITTER SAM", Ascii(workshop, 20, 40));

            // The vehicle unit header starts with its current time 14:32:10 (65F45BEA) and the
            // registration. It then gives each block kind's first offset: 7602 at 0x26F = 623,
            // 7603 at 0x499 = 1177, 7604 at 0x528 = 1320 and 7605 at 0x5AC = 1452. Key 0 closes
            // the list with the length 0x75E = 1886.
            byte[] vu = new TachographFile(VehicleUnit()).GetDeviceFileHeader();
            Assert.Equal(Cat("65F45BEA", IA5("AB12CDE", 7), Zeros(7), "01 01 0002 01 01 01", "02 00026F 03 000499 04 000528 05 0005AC 00 00075E"),
                vu.Take(45).ToArray());

            byte[] firmware = Firmware();
            // The firmware header is the time stored at offset 4, 65935200 (2024-01-02 00:00 UTC),
            // followed by 56 bytes copied from offset 8.
            Assert.Equal(Cat("65935200", firmware.Skip(8).Take(56).ToArray()), new TachographFile(firmware).GetDeviceFileHeader());

            string path = Path.Combine(Path.GetTempPath(), "notes.txt");
            File.WriteAllText(path, "some notes");
            // A file read from disk takes its last write time for the header time (08:00 UTC, so
            // 65F40000) and its file name for the name field.
            File.SetLastWriteTimeUtc(path, new DateTime(2024, 3, 15, 8, 0, 0, DateTimeKind.Utc));
            byte[] custom = new TachographFile(path).GetDeviceFileHeader();
            Assert.Equal(Bytes("65F40000"), custom.Take(4).ToArray());
            Assert.Equal("notes.txt", Ascii(custom, 4, 56));
            // Built from bytes, a custom file has no write time nor name.
            Assert.Equal(Zeros(60), new TachographFile(Encoding.ASCII.GetBytes("just some notes")).GetDeviceFileHeader());
        }

        [Fact]
        public void TruncatedFilesReportTheParseFailure()
        {
            // Cutting at 700 lands inside the vehicles-used record, which starts at 672. The
            // earlier EFs stay readable, so the one event is still there.
            var driver = new TachographFile(DriverCard().Take(700).ToArray());
            Assert.False(driver.IsFileParseSuccessful);
            Assert.IsType<ReadFileException>(driver.FileParseException);
            Assert.Equal(2, driver.DriverCard.EventRecords.Count + 1);

            // For the workshop card, 700 ends just after the header of the vehicles-used record at
            // 695, before any of its data.
            var workshop = new TachographFile(WorkshopCard().Take(700).ToArray());
            Assert.False(workshop.IsFileParseSuccessful);
            Assert.IsType<ReadFileException>(workshop.FileParseException);

            // Byte 1000 lies inside the second 7602 block, which spans 900 to 1177, and the inner
            // exception message names that tag.
            var vu = new TachographFile(VehicleUnit().Take(1000).ToArray());
            Assert.False(vu.IsFileParseSuccessful);
            Assert.IsType<ReadFileException>(vu.FileParseException);
            Assert.Contains("7602", vu.FileParseException.InnerException.Message);
        }

        [Fact]
        public void CodecsFollowTheDownloadFileRules()
        {
            Assert.Equal("0324", ByteArray.ToBCDString(Bytes("0324"), 0, 2));
            Assert.Equal("15000001", ByteArray.ToIA5String(Cat(IA5("15000001", 8), Zeros(18)), 0, 26));
            // A name field starts with a code page byte. Here it is 1, followed by text; trailing
            // NULs are dropped and spaces are kept. With code page 5, byte C8 decodes to a
            // Cyrillic letter instead.
            Assert.Equal("AB  ", ByteArray.ToString(Cat(1, "41 42 20 20 00 00"), 0, 7));
            Assert.Equal("Ш", ByteArray.ToString(Bytes("05 C8"), 0, 2));
            Assert.Equal("00 01 2C", ByteArray.ToHexString(Bytes("00012C"), " "));
            Assert.Equal(1000u, ByteArray.ToUInt24(Bytes("0003E8"), 0));
            // Reading two bytes from a one-byte array throws instead of returning a partial value.
            Assert.Throws<ArgumentOutOfRangeException>(() => ByteArray.ToUInt16(Bytes("01"), 0));
            Assert.Equal(TimeReal.MinValue, ByteArray.ToTimeReal(Zeros(4), 0));

            var utc = new DateTime(2024, 3, 15, 8, 0, 0, DateTimeKind.Utc);
            Assert.Equal(Bytes("65F40000"), ByteArray.FromTimeReal((TimeReal)utc));
            // TimeReal is based on UTC, so a local DateTime for the same instant converts to the
            // same value.
            Assert.Equal((TimeReal)utc, (TimeReal)utc.ToLocalTime());
            Assert.Equal(Time(2024, 3, 15), Time(2024, 3, 15, 9, 32).Date);
            // 572 minutes after midnight is 09:32, the value decoded from change word 1A3C.
            Assert.Equal(Time(2024, 3, 14, 9, 32), Time(2024, 3, 14).AddMinutes(572));
            Assert.Equal("20240315_0800", ((TimeReal)utc).ToString("yyyyMMdd_HHmm"));

            // An edition letter ranks a version above the same version without one, but it never
            // lifts 1.49 above 1.50. The bytes 01 05 read as a version no higher than 2.0.
            Assert.True(new FirmwareVersion(1, 50, 'a') >= new FirmwareVersion(1, 50));
            Assert.False(new FirmwareVersion(1, 49, 'z') >= new FirmwareVersion(1, 50));
            Assert.True(new FirmwareVersion(Bytes("01 05")) <= new FirmwareVersion(2, 0));

            // Any non-zero byte converts to a true Bit, and false converts back to 0.
            Bit bit = (byte)2;
            Assert.True((bool)bit);
            Assert.Equal(0, (byte)(Bit)false);
        }
    }
}
