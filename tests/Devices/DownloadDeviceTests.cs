/*
 * Drives download devices through DeviceManager.Devices. The serial device comes from
 * DownloadDeviceFixture, which is shared across the class and whose folder is emptied before every
 * test. HID devices are plugged for a single test through WithHid. Tests fill the device folder
 * with files built by fixture.Put or written directly, then compare what Device reports (directory
 * list, download log, last downloads, configuration) with those bytes, or compare the files the
 * device writes back. RecordSent and LastSent capture the frames a Device sends so setters can be
 * checked byte for byte. Restarted waits out the reconnect after commands that restart the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Valnenix.digiDevice;
using Valnenix.Files;
using Valnenix.System;
using Xunit;
using static Valnenix.Tests.SampleFiles;

namespace Valnenix.Tests
{
    /// <summary>Download devices (GAPS.md §4.3, D1-D9) through DeviceManager.Devices and the stand-in's download device.</summary>
    public class DownloadDeviceTests : IClassFixture<DownloadDeviceFixture>
    {
        readonly DownloadDeviceFixture fixture;

        public DownloadDeviceTests(DownloadDeviceFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance of this class for every test but only one fixture for
            // the class. Emptying the folder here gives each test a clean device while the device
            // process keeps running.
            fixture.Reset();
        }

        static TimeReal Time(int year, int month, int day)
        {
            // Midnight UTC of the given day as a TimeReal, for comparing with dates the device
            // reports.
            return (TimeReal)new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
        }

        static string Temp(string name, byte[] bytes)
        {
            // name supplies the suffix, such as ".ddd" or ".bin". The caller deletes the file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>The data of the last frame sent with this INS and first data byte.</summary>
        static byte[] LastSent(List<byte[]> sent, byte ins, params byte[] start)
        {
            lock (sent)
            {
                // Matches the INS at byte 1 and the data from byte 4, which comes after the start
                // byte, the INS and two length bytes. Last throws if no frame matches.
                byte[] frame = sent.Last(f => f[1] == ins && f.Skip(4).Take(start.Length).SequenceEqual(start));
                // Drops the four header bytes and the trailing checksum, so a 10-byte frame yields
                // bytes 4 to 8, its five data bytes.
                return frame.Skip(4).Take(frame.Length - 5).ToArray();
            }
        }

        static List<byte[]> RecordSent(Device device)
        {
            var sent = new List<byte[]>();
            // Adds under the same lock LastSent takes, so a read never sees the list halfway
            // through an update. The handler stays attached for the Device's lifetime.
            device.DataSent += (s, e) => { lock (sent) sent.Add(e.Data); };
            return sent;
        }

        // Waits for the device on the pseudo-terminal to drop the link and come back as a new Device; Devices hands it
        // out only after it answered, so its first command is answered too.
        Device Restarted(Device before)
        {
            // The comparison is by reference, because the old Device stays in the indexer until
            // the link drops. A null from the indexer while the device is away also returns null,
            // which makes Wait keep polling.
            return DownloadDeviceFixture.Wait(() => { Device d = DeviceManager.Devices[fixture.Port]; return d != before ? d : null; }, "restart");
        }

        [Fact]
        public void HidDeviceConnectsReportsLowBatteryAndDisconnects()
        {
            string folder = DownloadDeviceFixture.NewFolder();
            // An empty "battery-low" file in the folder makes this HID device report low battery.
            File.WriteAllText(Path.Combine(folder, "battery-low"), "");
            // an enumeration begun before the device connects walks the devices of its start
            Device serial = fixture.Device;
            Devices.Enumerator devices = DeviceManager.Devices.GetEnumerator();
            DownloadDeviceFixture.WithHid("08000032", folder, (device, batteryLow) =>
            {
                // The enumerator was taken before the HID device connected, so it yields only the
                // serial device even though the HID device is present now.
                Assert.True(devices.MoveNext());
                Assert.Same(serial, devices.Current);
                Assert.False(devices.MoveNext());
                Assert.Equal("08000032", device.Identity.SerialNumber);
                // The low-battery report can come some time after connection, so it gets up to 15
                // seconds instead of the default 10.
                Assert.Same(device, DownloadDeviceFixture.Wait(() => { lock (batteryLow) return batteryLow.FirstOrDefault(); }, "battery low", 15));
                Assert.True(device.IsBatteryLow);
            });
        }

        [Fact]
        public void IdentityVersionsAndFeatures()
        {
            Device device = fixture.Device;
            Assert.Equal(ConnectionType.USBSerialPort, device.ConnectionType);
            Assert.Equal(DownloadDeviceFixture.Serial, device.Identity.SerialNumber);
            Assert.Equal(DeviceTypes.digidl, device.Identity.DeviceType);
            Assert.Equal(Time(2024, 1, 2), device.Identity.BuildDate);
            Assert.Equal("2.05a", device.FirmwareVersion.ToString());
            Assert.Equal("0.00", device.LanguagesVersion.ToString());
            Assert.True(device.IsFeatureSupported(Feature.CurrentStatus));
            Assert.False(device.IsFeatureSupported(Feature.AutoArchive));
            Assert.False(device.IsFeatureSupported(Feature.VUDownloadDateRange));
        }

        [Fact]
        public void DirectoryListDownloadAndAnalysis()
        {
            fixture.Put(1, DriverCard());
            fixture.Put(3, VehicleUnit(), Status.Archived);
            // The bytes run 0 to 255 twice with byte 3 set to 2, so any shift or cut shows.
            // DownloadAnalysis returns only the first 384.
            byte[] analysis = Enumerable.Range(0, 512).Select(i => (byte)(i == 3 ? 2 : i)).ToArray();
            File.WriteAllBytes(Path.Combine(fixture.Folder, "1.ana"), analysis);
            Device device = fixture.Device;
            DirectoryListItems list = device.DirectoryList;
            list.Refresh();

            // Files are listed in id order.
            Assert.Equal(new byte[] { 1, 3 }, list.Select(i => i.FileID));
            Assert.Equal(Types.DriverCard, list[0].Type);
            Assert.Equal("LIC0000000000001", list[0].Identification);
            Assert.Equal("SAMPLE ALEX", list[0].Name);
            // 741 is 0x2E5, the three-byte length that Put stores for DriverCard.
            Assert.Equal(741, list[0].Length);
            Assert.Equal(new TimeReal(0x65F40000), list[0].DownloadDate);
            Assert.Equal(Status.Archived, list[1].Status);
            Assert.Equal("AB12CDE", list[1].Name);
            Assert.Equal("12345 (2)", list[1].Contents);
            // RequiresArchiving counts the files not yet archived: only file 1 here, and files 1
            // and 2 once file 2 is added.
            Assert.Equal(1, list.RequiresArchiving);

            fixture.Put(2, VehicleUnit());
            list.Refresh();
            Assert.Equal(new byte[] { 1, 2, 3 }, list.Select(i => i.FileID));
            Assert.Equal(2, list.RequiresArchiving);

            // After the refresh, list[1] is file 2, so indexing follows the refreshed order.
            Assert.Equal(VehicleUnit(), device.DownloadFile(list[1]));
            Assert.Equal(analysis.Take(384), device.DownloadAnalysis(list[0]));

            // A private workshop file (contents Code and DisplaySplash) and an archive beside the others.
            File.WriteAllBytes(Path.Combine(fixture.Folder, "4.bin"), Cat((int)Types.PrivateWorkshopCard, "000000", TR(2024, 3, 15), 5,
                IA5("WS000001", 8), IA5("Sample Workshop", 16), IA5("Sample Street 1", 31)));
            // An archive with a zeroed 60-byte header.
            File.WriteAllBytes(Path.Combine(fixture.Folder, "5.bin"), Cat((int)Types.Archive, "000000", Zeros(60)));
            list.Refresh();
            Assert.Equal(" Code,  Display Splash", list[3].Contents);
            Assert.Equal("", list[4].Name);
            Assert.Equal("", list[1].Identification);
        }

        [Fact]
        public void UploadRestoreBackupRebootAndFreeBlocks()
        {
            // Firmware for serials 08…, version 2.05a as the stand-in already reports (restore keeps it).
            byte[] upgrade = Firmware("08______");
            // The version text goes in at offset 9 of the image.
            Encoding.ASCII.GetBytes("V2.05a").CopyTo(upgrade, 9);
            Array.Clear(upgrade, 1000, 9);
            // The nine bytes at offset 1000 are cleared before summing and then replaced by the
            // encrypted sum, so the check value covers the image with that field zeroed.
            Encoding.ASCII.GetBytes(ObveRix.Cryptography.Numeric.Encrypt(upgrade.Sum(b => (int)b), 7)).CopyTo(upgrade, 1000);
            string card = Temp(".ddd", DriverCard()), firmware = Temp(".bin", upgrade), portable = Temp(".bin", Firmware());
            try
            {
                Device device = fixture.Device;
                Assert.Equal(200, device.FreeBlocks());
                // UploadFile returns the id the device gave the stored file, here 1, 2 and 4.
                Assert.Equal(1, device.UploadFile(card));
                Assert.Equal(2, device.UploadFile(firmware));
                Assert.Equal(4, device.UploadFile(portable));      // mask 15…: stored as portable firmware
                // "0002E5" is DriverCard's length, 741, in three bytes, placed ahead of the
                // 60-byte header and the contents.
                Assert.Equal(Cat(1, "0002E5", new TachographFile(DriverCard()).GetDeviceFileHeader(), DriverCard()),
                    File.ReadAllBytes(Path.Combine(fixture.Folder, "1.bin")));
                // A firmware file is stored with type 14 and length 0x020000, which is 131072.
                Assert.Equal(Cat(14, "020000"), File.ReadAllBytes(Path.Combine(fixture.Folder, "2.bin")).Take(4));
                // The image follows the 64 bytes of type, length and header.
                Assert.Equal(upgrade, File.ReadAllBytes(Path.Combine(fixture.Folder, "2.bin")).Skip(64));
                Assert.Equal((byte)Types.PortableFirmware, File.ReadAllBytes(Path.Combine(fixture.Folder, "4.bin"))[0]);
                // The three uploads took five blocks, from 200 down to 195.
                Assert.Equal(195, device.FreeBlocks());

                // File 4 holds portable firmware, and Restore refuses it.
                Assert.Throws<FirmwareFileException>(() => device.Restore(4));
                device.Backup();
                device.Restore(2);
                // Restore restarts the device, so the rest of the test uses the new Device.
                device = Restarted(device);
                Assert.Equal("2.05a", device.FirmwareVersion.ToString());

                // A placeholder taking 194 blocks leaves one free: the firmware (131072 bytes) needs three.
                File.WriteAllBytes(Path.Combine(fixture.Folder, "100.bin"), Cat(12, "C20000", Zeros(60)));
                Assert.Equal(1, device.FreeBlocks());
                Assert.Throws<MemoryFullException>(() => device.UploadFile(firmware));
                // The refused upload leaves no partial file behind: only 1, 2, 4 and 100 remain.
                Assert.Equal(4, Directory.GetFiles(fixture.Folder, "*.bin").Length);

                device.Reboot();
                // Reboot also restarts the link, and the same serial answers again.
                Assert.Equal(DownloadDeviceFixture.Serial, Restarted(device).Identity.SerialNumber);
            }
            finally
            {
                File.Delete(card);
                File.Delete(firmware);
                File.Delete(portable);
            }
        }

        [Fact]
        public void DeleteFilesAndSetStatus()
        {
            fixture.Put(1, DriverCard());
            fixture.Put(2, VehicleUnit());
            fixture.Put(3, DriverCard());
            Device device = fixture.Device;
            // Both the delete and the status change reach the device folder, and the list read
            // afterwards shows both.
            device.DeleteFile(2);
            device.FileStatus(1, Status.Archived);

            DirectoryListItems list = device.DirectoryList;
            Assert.Equal(new byte[] { 1, 3 }, list.Select(i => i.FileID));
            Assert.Equal(Status.Archived, list[0].Status);
            // File 3 is now the only file not archived.
            Assert.Equal(1, list.RequiresArchiving);

            device.DeleteAllFiles();
            list.Refresh();
            Assert.Empty(list);
            // DeleteAllFiles empties the folder of every file, not just the listed ones.
            Assert.Empty(Directory.GetFiles(fixture.Folder));
        }

        [Fact]
        public void DownloadLogReadAndClear()
        {
            // Nine driver-card entries and one vehicle unit in list form (TREPs 3, 4 and 7; 5 days): two pages.
            byte[] driver = Cat(0x11, "0002E5", TR(2024, 3, 15), IA5("DF00001234567800", 16), Zeros(8));
            byte[] vu = Cat(0x22, "00075E", TR(2024, 3, 16), Encoding.ASCII.GetBytes("AB12CDE"), Zeros(7), "80 03 04 07 00 0005", Zeros(3));
            // The ten entries are stored back to back in one file.
            File.WriteAllBytes(Path.Combine(fixture.Folder, "downloadlog.bin"), Cat(Enumerable.Repeat(driver, 9).Concat(new[] { vu }).ToArray()));
            Device device = fixture.Device;

            List<DownloadLogItem> log = device.DownloadLog.ToList();
            Assert.Equal(10, log.Count);
            Assert.Equal(Types.DriverCard, log[0].Type);
            Assert.Equal(DownloadLogStatus.Success, log[0].Status);
            Assert.Equal("DF00001234567800", log[0].Identification);
            // 741 matches the "0002E5" length field of the driver entries.
            Assert.Equal(741, log[0].Size);
            Assert.Equal(Types.VehicleUnit, log[9].Type);
            Assert.Equal(DownloadLogStatus.Fail, log[9].Status);
            Assert.Equal(Time(2024, 3, 16), log[9].LogDate);
            Assert.Equal("1234_ (5) +7", log[9].Contents);

            device.DownloadLog.Clear();
            // Clearing removes the log file itself, and a later read gives an empty log.
            Assert.False(File.Exists(Path.Combine(fixture.Folder, "downloadlog.bin")));
            Assert.Empty(device.DownloadLog);
        }

        [Fact]
        public void LastDownloadsReadAddAndClear()
        {
            string path = Path.Combine(fixture.Folder, "lastdownloads.bin");
            // Each record is 18 bytes: a seven-character registration, seven zero bytes and a
            // four-byte TimeReal.
            File.WriteAllBytes(path, Cat(IA5("AB12CDE", 7), Zeros(7), TR(2024, 3, 1), IA5("XY99ZZZ", 7), Zeros(7), TR(2024, 3, 2),
                IA5("CD34EFG", 7), Zeros(7), TR(2024, 3, 3)));
            Device device = fixture.Device;

            LastDownloadItems list = device.LastDownloads;
            Assert.Equal(new[] { "AB12CDE", "XY99ZZZ", "CD34EFG" }, list.Select(i => i.Registration));
            Assert.Equal("C", list[2].GroupName);
            Assert.Equal(Time(2024, 3, 3), list[2].LastDownload);

            list.Add("XY99ZZZ", Time(2024, 3, 20));
            list.Add("NEW1", Time(2024, 3, 21));
            // An existing registration is updated in its own slot, and a new one takes the next
            // ID. Items are listed by last-download date, so ID 2 comes before ID 1.
            Assert.Equal(new[] { 0, 2, 1, 3 }, list.Select(i => i.ID));
            // Record 1, at bytes 18 to 35, is rewritten in place with the new date.
            Assert.Equal(Cat(IA5("XY99ZZZ", 7), Zeros(7), TR(2024, 3, 20)), File.ReadAllBytes(path).Skip(18).Take(18));
            // NEW1 is appended as record 3 at byte 54, with its registration zero-padded to 14
            // bytes.
            Assert.Equal(Cat(IA5("NEW1", 4), Zeros(10), TR(2024, 3, 21)), File.ReadAllBytes(path).Skip(54));

            list.Clear();
            // Clearing deletes the file rather than emptying it.
            Assert.False(File.Exists(path));
            Assert.Empty(device.LastDownloads);
        }

        [Fact]
        public void ConfigurationStatusAndVUDownloadOptions()
        {
            Device device = fixture.Device;
            List<byte[]> sent = RecordSent(device);

            DeviceConfiguration config = device.DeviceConfiguration;
            Assert.Equal(2, config.TimeZone);
            Assert.False((bool)config.POAIsBreak);
            Assert.Equal((ShowOptions)0x0F, config.ShowOptions);
            config.TimeZone = -2;
            device.DeviceConfiguration = config;
            // The setter sends INS 0xCC with first byte 02, and the time zone -2 goes out as FE in
            // two's complement.
            Assert.Equal(Bytes("02 FE 00 0F"), LastSent(sent, 0xCC, 0x02));

            Assert.Equal(new byte[4], device.DeviceStatus);
            device.DeviceStatus = Bytes("01 02 03 04");
            Assert.Equal(Bytes("01 02 03 04"), device.DeviceStatus);
            Assert.Equal(4, device.CurrentStatus().Length);
            device.BeginConfiguration();
            device.EndConfiguration();

            // digidl: sections 10-13 only, the date range (14) stays unset.
            VUDownloadOptions options = device.VUDownloadOptions;
            Assert.Equal(VUDownloadOptions.TREP02.VULast, options.Latest.TREP02);
            Assert.True((bool)options.All.TREP05);
            Assert.Equal(VUDownloadOptions.TREP02.Since, options.Custom.TREP02);
            Assert.Equal(TimeReal.MinValue, options.DownloadDateRange.Start);
            options.All.TREP04 = false;
            device.VUDownloadOptions = options;
            Assert.Equal(Bytes("11 FF 01 00 01"), LastSent(sent, 0xCC, 0x11));
            // No frame with first byte 0x14 is sent for digidl, so the date range is neither
            // written nor read.
            Assert.DoesNotContain(sent, f => f[1] == 0xCC && f[4] == 0x14);

            // digivu from 2.4 on: the date range is read too.
            DownloadDeviceFixture.WithHid("05000033", DownloadDeviceFixture.NewFolder(), (vu, batteryLow) =>
                Assert.Equal(Time(2024, 3, 15), vu.VUDownloadOptions.DownloadDateRange.End));
        }

        [Fact]
        public void NetworkSettingsRoundTrip()
        {
            Device device = fixture.Device;
            List<byte[]> sent = RecordSent(device);

            // The device's network settings start as 64 zero bytes each.
            Assert.Equal(new byte[64], device.ServerConfiguration.ToBytes());
            Assert.Equal(new byte[64], device.LANConnection.ToBytes());
            Assert.Equal(new byte[64], device.ProxyServer.ToBytes());
            Assert.Equal(new byte[64], device.MobileNetworkInfo().ToBytes());
            device.ServerConfiguration = new ServerConfiguration(Bytes("01 02"));
            device.LANConnection = new LANConnection(Bytes("03"));
            device.ProxyServer = new ProxyServer(Bytes("04"));
            // Each setter sends its own 0xCC frame, its first byte followed by the given bytes.
            Assert.Equal(Bytes("40 01 02"), LastSent(sent, 0xCC, 0x40));
            Assert.Equal(Bytes("41 03"), LastSent(sent, 0xCC, 0x41));
            Assert.Equal(Bytes("4F 04"), LastSent(sent, 0xCC, 0x4F));

            MobileNetworks networks = device.MobileNetworks;
            Assert.Equal(12, networks.Count());
            Assert.All(networks, n => Assert.Null(n.Name));
            networks.Clear();
            networks.Add(new MobileNetwork { Name = "Net", APN = "apn.example", User = "user", PWD = "secret" });
            device.MobileNetworks = networks;
            // The 0x44 frame carries 96 zero bytes. The network's strings are read back through
            // MobileNetwork below.
            Assert.Equal(Bytes("44").Concat(new byte[96]), LastSent(sent, 0xCC, 0x44));
            MobileNetwork first = device.MobileNetwork;
            Assert.Equal(new[] { "Net", "apn.example", "user", "secret" }, new[] { first.Name, first.APN, first.User, first.PWD });
            networks.SelectedNetwork = 1;
            // Setting SelectedNetwork sends its 0x42 frame at once, without assigning
            // MobileNetworks again.
            Assert.Equal(Bytes("42 01 00"), LastSent(sent, 0xCC, 0x42));

            WiFiAccessPoints points = device.WiFiAccessPoints;
            Assert.Equal(new byte[64], points.GetWiFiConnection(1).ToBytes());
            Assert.Equal(Bytes("00"), points.GetLANConnection(1).ToBytes());
            points.Replace(1, new WiFiConnection(Bytes("01 41")), new LANConnection(Bytes("02")), new ServerConfiguration(Bytes("03")), new ProxyServer(Bytes("04")));
            // Replace sends one 0x74 frame for the Wi-Fi connection and one 0x73 frame ending in
            // the proxy bytes, both with index 01, and the LAN connection reads back through the
            // same collection.
            Assert.Equal(Bytes("74 01 01 41"), LastSent(sent, 0xCC, 0x74, 0x01));
            Assert.Equal(Bytes("73 01 04"), LastSent(sent, 0xCC, 0x73, 0x01));
            Assert.Equal(Bytes("02"), points.GetLANConnection(1).ToBytes());
            points.Clear();
            Assert.Equal(Bytes("74 09 00"), LastSent(sent, 0xCC, 0x74, 0x09));
            // After Clear, the Wi-Fi connection at index 1 reads back as the single byte 00
            // instead of 64 zero bytes.
            Assert.Equal(Bytes("00"), points.GetWiFiConnection(1).ToBytes());

            WiFiScanInfoCollection scan = device.WiFiScan();
            Assert.Equal(new[] { "StandIn-Office", "StandIn-Guest" }, scan.Select(s => s.SSID));
            Assert.Equal(new byte[] { 3, 72 }, new[] { scan[0].Field1, scan[0].Field3 });
        }
    }
}
