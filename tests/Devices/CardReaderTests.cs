/*
 * Runs CardReader against readers plugged in through PluggedReader, each given its own serial and
 * an optional card image. Disposing a plug takes its reader out of DeviceManager.CardReaders. The
 * tests check identity and versions, display and LED output, and card type detection. They read
 * whole cards, compare them byte for byte with FullCard and parse them with TachographFile, and
 * locate card writes with the EF helper. They also check that configuration and languages survive
 * a reboot, that firmware uploads apply, and that a PC/SC reader works. CannedConnection feeds a
 * given frame straight into ConnectionBase.ProcessReceived, so reply checking is tested without a
 * device.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Valnenix.digiDevice;
using Valnenix.Files;
using Valnenix.System;
using Xunit;
using static Valnenix.Tests.SampleFiles;
using CardType = Valnenix.digiDevice.EquipmentType;

namespace Valnenix.Tests
{
    public class CardReaderTests
    {
        /// <summary>Where the data of EF fid's first record (appendix 00) starts in a card image.</summary>
        static int EF(byte[] image, int fid)
        {
            // Records start at offset 43, the same count ReadsTheWholeCard subtracts from the
            // progress maximum. Each record is a big-endian two-byte file id, one appendix byte
            // and a big-endian two-byte length, followed by its data.
            int at = 43;
            // A record is skipped unless its id matches and its appendix is 0. For example, a
            // record at 43 with length bytes 00 19 moves the scan to 43 + 5 + 25 = 73. An id that
            // is not in the image walks the scan past the array end, which throws
            // IndexOutOfRangeException.
            while (((image[at] << 8) | image[at + 1]) != fid || image[at + 2] != 0)
                at += 5 + ((image[at + 3] << 8) | image[at + 4]);
            // Steps over the five header bytes, so the result indexes the first data byte.
            return at + 5;
        }

        [Fact]
        public void ReaderComesAndGoesWithItsIdentityAndVersions()
        {
            string path;
            // A null image leaves the reader without a card, just as Insert(null) does further
            // down.
            using (var plug = new PluggedReader("digifob-15000011", null))
            {
                CardReader reader = plug.Reader;
                path = reader.ConnectionPath;
                // The manager keys readers by ConnectionPath and hands back the very same object.
                Assert.Same(reader, DeviceManager.CardReaders[path]);
                Assert.Equal("Stand-in digifob (15000011)", reader.Name);
                Assert.Equal("15000011", reader.Identity.SerialNumber);
                Assert.Equal(DeviceTypes.digifob, reader.Identity.DeviceType);
                Assert.Equal(new DateTime(2024, 1, 2), reader.Identity.BuildDate.ToDateTime());
                Assert.Equal("1.05a", reader.FirmwareVersion.ToString());
                Assert.Equal("1.02", reader.LanguagesVersion.ToString());
            }
            // After the plug is disposed, the indexer returns null for the old path instead of
            // throwing.
            Assert.Null(DeviceManager.CardReaders[path]);
        }

        [Fact]
        public void DisplayLedAndBatteryReachTheReader()
        {
            using (var plug = new PluggedReader("digifob-15000012", null))
            {
                plug.Reader.Message(0, 1, 20, 3, "Hello driver");
                plug.Reader.LEDColor(LEDColor.Red);
                // Message and LEDColor each append one line to the plug's display file in call
                // order, so this one string checks both calls and their order.
                Assert.Equal("Hello driver\nLED Red\n", File.ReadAllText(plug.DisplayPath));
                Assert.Equal(75, plug.Reader.BatteryLevel());
            }
        }

        [Fact]
        public void TellsTheCardTypeOrNoCard()
        {
            using (var plug = new PluggedReader("digifob-15000013", FullCard(false)))
            {
                Assert.True(plug.Reader.IsCardInserted());
                Assert.Equal(CardType.DriverCard, plug.Reader.GetTachographCardType());
                // Insert swaps the card under the same reader, and the type is read again on each
                // call, so the answer changes without reconnecting.
                plug.Insert(FullCard(true));
                Assert.Equal(CardType.WorkshopCard, plug.Reader.GetTachographCardType());
                plug.Insert(null);
                Assert.False(plug.Reader.IsCardInserted());
                // With no card, IsCardInserted answers false, while asking for the type throws
                // CardRemovedException.
                Assert.Throws<CardRemovedException>(() => plug.Reader.GetTachographCardType());
            }
        }

        [Theory]
        [InlineData(false, "SAMPLE")]
        [InlineData(true, "FITTER")]
        public void ReadsTheWholeCard(bool workshop, string surname)
        {
            using (var plug = new PluggedReader(workshop ? "digifob-15000015" : "digifob-15000014", FullCard(workshop)))
            {
                CardReadProgressEventArgs progress = null;
                // Only the last progress event is kept, so the checks below look at the final
                // report.
                plug.Reader.CardReadProgress += (sender, e) => progress = e;
                byte[] contents = plug.Reader.GetTachographCardContents();

                Assert.Equal(FullCard(workshop), contents);
                // Progress counts the bytes after the first 43 of the image, and the last event
                // has Value equal to Maximum.
                Assert.Equal(contents.Length - 43, progress.Maximum);
                Assert.Equal(progress.Maximum, progress.Value);
                // Parsing the returned bytes proves they form a card file whose type matches the
                // inserted card.
                var file = new TachographFile(contents);
                Assert.Equal(workshop ? Types.WorkshopCard : Types.DriverCard, file.Type);
                var holder = workshop ? file.WorkshopCard.CardHolderIdentification.cardHolderSurname
                                      : file.DriverCard.CardHolderIdentification.cardHolderSurname;
                // TrimEnd drops the trailing padding of the fixed-width surname field before
                // comparing.
                Assert.Equal(surname, holder.TrimEnd());
            }
        }

        [Fact]
        public void WritesTheDownloadDateOrResetsTheCalibrationCounter()
        {
            byte[] workshop = FullCard(true);
            // This workshop image sets the second data byte of EF 0x050E to 3, so the later reset
            // has a non-zero value to clear.
            workshop[EF(workshop, 0x050E) + 1] = 3;
            using (var plug = new PluggedReader("digifob-15000016", FullCard(false)))
            {
                // TimeReal holds whole seconds, so the lower bound is moved back one second to
                // allow for truncation.
                DateTime before = DateTime.UtcNow.AddSeconds(-1);
                plug.Reader.WriteTachographCardDownloadDate();
                byte[] read = plug.Reader.GetTachographCardContents();
                // The written date is read from the start of EF 0x050E's data in a fresh read of
                // the whole card.
                DateTime written = ByteArray.ToTimeReal(read, EF(read, 0x050E)).ToDateTime();
                Assert.InRange(written, before, DateTime.UtcNow);
                // On a driver card the calibration reset throws SmartCardException. Writing the
                // download date on the workshop card throws the same at the end.
                Assert.Throws<SmartCardException>(() => plug.Reader.ResetNoOfCalibrationsSinceDownload());

                plug.Insert(workshop);
                plug.Reader.ResetNoOfCalibrationsSinceDownload();
                read = plug.Reader.GetTachographCardContents();
                // Both leading data bytes of EF 0x050E read as zero after the reset, including the
                // byte set to 3 above.
                Assert.Equal(new byte[2], read.Skip(EF(read, 0x050E)).Take(2));
                // The plug's own card image matches the read, so the reset is held in the inserted
                // image itself.
                Assert.Equal(read, plug.CardImage);
                Assert.Throws<SmartCardException>(() => plug.Reader.WriteTachographCardDownloadDate());
            }
        }

        [Fact]
        public void ConfigurationAndLanguagesAreWrittenAndReadBack()
        {
            using (var plug = new PluggedReader("digifob-15000017", null))
            {
                DeviceConfiguration configuration = plug.Reader.DeviceConfiguration;
                Assert.Equal(new byte[] { 2, 0, 0x0F }, configuration.ToBytes());
                configuration.TimeZone = -9;
                configuration.POAIsBreak = true;
                configuration.ShowOptions = ShowOptions.ShowVDOAdditional;
                // The edited configuration reaches the reader only by being assigned back to
                // DeviceConfiguration.
                plug.Reader.DeviceConfiguration = configuration;
                Languages languages = plug.Reader.Languages;
                Assert.Equal(new[] { "en", "de", "fr" }, languages.Select(l => l.Name));
                // After the reboot the chosen language, "fr" at index 2, is listed first and the
                // others keep their order.
                languages.CurrentLanguage = languages[2];

                plug.Reader.Reboot();
                // Reboot drops the link. NextDisconnected waits for the old reader to go, and
                // NextConnected returns the new CardReader, which the rest of the test uses.
                plug.NextDisconnected();
                CardReader reader = plug.NextConnected();
                configuration = reader.DeviceConfiguration;
                Assert.Equal(-9, configuration.TimeZone);
                Assert.True((bool)configuration.POAIsBreak);
                Assert.Equal(ShowOptions.ShowVDOAdditional, configuration.ShowOptions);
                Assert.Equal(new[] { "fr", "en", "de" }, reader.Languages.Select(l => l.Name));
                Assert.Equal("fr", reader.Languages.CurrentLanguage.Name);
            }
        }

        [Fact]
        public void UpgradesFirmwareAndLanguages()
        {
            string good = Path.GetTempFileName(), badChecksum = Path.GetTempFileName(), otherMask = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(good, Firmware());
                byte[] corrupt = Firmware();
                // Flipping one bit changes the image's checksum, so UploadFirmware rejects this
                // file.
                corrupt[2500] ^= 1;
                File.WriteAllBytes(badChecksum, corrupt);
                // This file is built for the mask "16______", which does not fit this reader's
                // serial 15000018, so UploadLanguages rejects it.
                File.WriteAllBytes(otherMask, Firmware("16______"));
                using (var plug = new PluggedReader("digifob-15000018", null))
                {
                    Assert.Throws<FirmwareFileException>(() => plug.Reader.UploadFirmware(badChecksum));
                    Assert.Throws<FirmwareFileException>(() => plug.Reader.UploadLanguages(otherMask));
                    int lastFrame = -1;
                    // The handler keeps the last Value reported, which for this firmware file ends
                    // at 255.
                    plug.Reader.FileProgress += (sender, e) => lastFrame = e.Value;
                    plug.Reader.UploadFirmware(good);
                    Assert.Equal(255, lastFrame);
                    // Restore restarts the reader on the uploaded firmware, and the version read
                    // after reconnecting shows it was applied.
                    plug.Reader.Restore();
                    plug.NextDisconnected();
                    Assert.Equal("1.23a", plug.NextConnected().FirmwareVersion.ToString());

                    // The same file is uploaded as languages. After the reboot the firmware
                    // version is unchanged and LanguagesVersion reports the new value.
                    plug.Reader.UploadLanguages(good);
                    plug.Reader.Reboot();
                    plug.NextDisconnected();
                    CardReader reader = plug.NextConnected();
                    Assert.Equal("1.23a", reader.FirmwareVersion.ToString());
                    Assert.Equal("2.05", reader.LanguagesVersion.ToString());
                }
            }
            finally
            {
                File.Delete(good);
                File.Delete(badChecksum);
                File.Delete(otherMask);
            }
        }

        [Fact]
        public void ReadsTheCardThroughAPcscReader()
        {
            // With the "pcsc-" prefix the reader is a PC/SC reader, named by the text after the
            // prefix.
            using (var plug = new PluggedReader("pcsc-Card tests reader", FullCard(false)))
            {
                Assert.Equal(CardReaderType.PCSC, plug.Reader.CardReaderType);
                Assert.Equal("Card tests reader", plug.Reader.Name);
                Assert.Equal(CardType.DriverCard, plug.Reader.GetTachographCardType());
                Assert.Equal(FullCard(false), plug.Reader.GetTachographCardContents());
            }
        }

        /// <summary>A connection whose "device" replies with the frame it is given.</summary>
        sealed class CannedConnection : ConnectionBase
        {
            public CannedConnection() : base("canned") { }
            public override int DefaultRequestTimeout { get { return 1; } }
            public override bool Connect() { return true; }
            /// <summary>
            /// Nothing is sent. The given bytes become the received buffer and ProcessReceived runs
            /// on them. Whatever that leaves in received is returned, and any exception it throws
            /// escapes to the test.
            /// </summary>
            public override byte[] ExecuteCommand(byte[] reply)
            {
                received = reply;
                ProcessReceived();
                return received;
            }
        }

        [Fact]
        public void RepliesAreChecked()
        {
            var connection = new CannedConnection();
            var batteryLow = new ManualResetEventSlim();
            connection.BatteryLow += (sender, e) => batteryLow.Set();
            // The checksum is the byte sum modulo 256. Here 0x55 + 0xD0 + 0x00 + 0x03 + 0x01 +
            // 0x05 + 0x61 = 399, and 399 − 256 = 143 = 0x8F, so the three data bytes come back.
            Assert.Equal(new byte[] { 0x01, 0x05, 0x61 }, connection.ExecuteCommand(Bytes("55 D0 0003 010561 8F")));
            Assert.Throws<ChecksumFailureException>(() => connection.ExecuteCommand(Bytes("55 D0 0003 010561 8E")));
            // These frames carry valid checksums, for example 0x55 + 0xAC = 257, which wraps to
            // 01. The reply code alone picks the exception: AC gives a checksum failure, AE an
            // unknown command and AF a general device error.
            Assert.Throws<ChecksumFailureException>(() => connection.ExecuteCommand(Bytes("55 AC 0000 01")));
            Assert.Throws<CommandNotRecognisedException>(() => connection.ExecuteCommand(Bytes("55 AE 0000 03")));
            Assert.Throws<DigiDeviceException>(() => connection.ExecuteCommand(Bytes("55 AF 0000 04")));
            // A length field that does not fit the bytes that follow is reported as an
            // unrecognised reply, not as a checksum failure.
            Assert.Throws<CommandReplyNotRecognisedException>(() => connection.ExecuteCommand(Bytes("55 D0 0004 010561 8E")));
            Assert.False(batteryLow.IsSet);
            // Reply code AB has no data (0x55 + 0xAB = 256, checksum 00). It raises BatteryLow,
            // which may arrive later, hence the wait of up to two seconds.
            Assert.Empty(connection.ExecuteCommand(Bytes("55 AB 0000 00")));
            Assert.True(batteryLow.Wait(2000));

            using (var plug = new PluggedReader("digifob-15000019", null))
            {
                // A RequestTimeout of 1 keeps the wait for a reply that never comes short.
                var hid = new HIDConnection(plug.Reader.ConnectionPath) { RequestTimeout = 1 };
                hid.Connect();
                // A frame whose length promises a byte that never comes: the reader waits, so no reply.
                Assert.Throws<AcknowledgeTimeoutException>(() => hid.ExecuteCommand(Bytes("55 AA 0001")));
                hid.Disconnect();
            }
        }
    }
}
