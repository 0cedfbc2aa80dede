// Stand-in for a download device (digivu "05…" / digidl "08…", on a serial port or HID PID 0x0D00): the
// device firmware's side of the frame protocol (55 INS LENhi LENlo data CS), keeping its files in a folder.
//
// Folder layout (plain files, may be prepared or inspected by hand):
//   <id>.bin           one device file; <id> = its file ID in decimal (1..200), which is also its first
//                      block. Bytes 0-63 = the 64-byte file info the FE command returns:
//                      [status high nibble | type low nibble][length 24-bit][60-byte device file header
//                      (TimeReal download date + 56-byte description)]; bytes 64… = the contents (length
//                      bytes; a shorter file reads as zeros after its end). A file of length L occupies the
//                      blocks id … id + max(1, ceil(L / 65536)) - 1 (64 KiB each, 256 pages of 256 bytes).
//   <id>.ana           optional analysis of file <id>: read by FA <id> 80, 81, … (pages 128.. of the first
//                      block); byte [3] = k, (k + 1) * 128 bytes are read. Without it those pages are the
//                      file's own bytes (zeros past its end).
//   downloadlog.bin    the download log: 32-byte entries [status|type][24-bit][TimeReal][24-byte name]
//                      (only the first 248 are served).
//   lastdownloads.bin  the last-downloads list: 18-byte entries [14-byte ISO-8859-1 registration NUL-padded]
//                      [TimeReal].
//   battery-low        while it exists, Ask is answered 55 AB 00 00 00 (battery low).
// An empty folder name means <temp>/standin-device-<serial>; the folder is created when missing.
// Configuration sections, versions and network settings live in the object (they survive a restart, not a
// new process).
//
// Commands: AA ask; CA/CC <section> [index for 71..74] (defaults below, read back as written); D0 firmware
// version; FF directory; FE info; FB blocks; FA read page; F2 free blocks; FC create; FD write page; F7 set
// type; F5 set status; F1 delete; F0 "YES" delete all; CF restore (the file must be type UpgradeFirmware; D0
// then gives its version text [9..14]; restart); CB backup; D5 reboot (restart); 7A/7C download log;
// 71/72/73/70 last downloads; 52 Wi-Fi scan; 50/51 begin/end configuration; 5C current status; DC message.
// Unknown INS -> 55 AE 00 00 03; bad checksum -> 55 AC 00 00 01; failure -> 55 AF 00 00 04.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace StandIn
{
    internal sealed class DownloadDevice : FrameDevice
    {
        private const int Capacity = 200;       // blocks 1..200
        private const int InfoSize = 64;
        private const int BlockSize = 65536;
        private const int LogEntry = 32;
        private const int LogMax = 248;
        private const int LastEntry = 18;

        private readonly string folder;
        private readonly Dictionary<int, byte[]> sections = new Dictionary<int, byte[]>();
        private byte[] firmwareVersion = { 0x02, 0x05, 0x61 };      // 2.05a

        public DownloadDevice(string serial, string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
                folder = Path.Combine(Path.GetTempPath(), "standin-device-" + serial);
            this.folder = folder;
            Directory.CreateDirectory(folder);

            sections[0x01] = Frames.Concat(Frames.IA5(serial, 26), Frames.TimeReal(2024, 1, 2));
            sections[0x02] = new byte[] { 0x02, 0x00, 0x0F };
            sections[0x03] = new byte[4];
            sections[0x05] = Encoding.ASCII.GetBytes("en\0de\0fr\0");
            sections[0x06] = new byte[] { 0x00, 0x00, 0x20 };
            sections[0x10] = new byte[] { 0xFD, 0x00, 0x00, 0x00 };     // latest: VU last
            sections[0x11] = new byte[] { 0xFF, 0x01, 0x01, 0x01 };     // all
            sections[0x12] = new byte[] { 0xFE, 0x01, 0x00, 0x00 };     // custom: since last
            sections[0x13] = new byte[5];
            sections[0x14] = Frames.Concat(Frames.TimeReal(2024, 1, 1), Frames.TimeReal(2024, 3, 15));
            sections[0x40] = new byte[64];      // server
            sections[0x41] = new byte[64];      // LAN
            sections[0x42] = new byte[2];       // selected, last used mobile network
            for (int i = 0x43; i <= 0x4E; i++)
                sections[i] = new byte[96];     // mobile networks, first byte 00 = empty
            sections[0x4F] = new byte[64];      // proxy
            sections[0x70] = new byte[64];      // mobile network info
            for (int s = 0x71; s <= 0x74; s++)
                for (int i = 0; i < 10; i++)
                    sections[(s << 8) | i] = new byte[64];      // Wi-Fi slots: server, LAN, proxy, Wi-Fi
        }

        protected override byte[] Execute(byte ins, byte[] data)
        {
            switch (ins) {
                case 0xAA:
                    return File.Exists(Path.Combine(folder, "battery-low")) ? Frames.BatteryLow() : Frames.Ok();
                case 0xCA:
                    return ConfigRead(data);
                case 0xCC:
                    return ConfigWrite(data);
                case 0xD0:
                    return Frames.Build(ins, firmwareVersion);

                case 0xFF:
                    return Frames.Build(ins, FileIds().ToArray());
                case 0xFE: {
                    byte[] info = data.Length == 1 ? Info(data[0]) : null;
                    return info == null ? Frames.Failure() : Frames.Build(ins, info);
                }
                case 0xFB: {
                    byte[] info = data.Length == 1 ? Info(data[0]) : null;
                    if (info == null)
                        return Frames.Failure();
                    int n = Blocks(Frames.U24(info, 1));
                    byte[] blocks = new byte[n];
                    for (int i = 0; i < n; i++)
                        blocks[i] = (byte)(data[0] + i);
                    return Frames.Build(ins, blocks);
                }
                case 0xFA:
                    return data.Length == 2 ? ReadPage(data[0], data[1]) : Frames.Failure();
                case 0xF2:
                    return Frames.Build(ins, Frames.FromU16(Capacity - UsedBlocks(-1)));
                case 0xFC:
                    return Create(data);
                case 0xFD:
                    return data.Length >= 2 && data.Length <= 2 + 256 ? WritePage(data[0], data[1], Frames.Sub(data, 2, data.Length - 2)) : Frames.Failure();
                case 0xF7:     // type, low nibble
                    return data.Length == 2 && SetInfoByte(data[0], 0xF0, (byte)(data[1] & 0x0F)) ? Frames.Ok() : Frames.Failure();
                case 0xF5:     // status, high nibble
                    return data.Length == 2 && SetInfoByte(data[0], 0x0F, (byte)(data[1] & 0xF0)) ? Frames.Ok() : Frames.Failure();
                case 0xF1:
                    if (data.Length != 1 || Info(data[0]) == null)
                        return Frames.Failure();
                    Delete(data[0]);
                    return Frames.Ok();
                case 0xF0:
                    if (Encoding.ASCII.GetString(data) != "YES")
                        return Frames.Failure();
                    foreach (byte id in FileIds())
                        Delete(id);
                    return Frames.Ok();
                case 0xCF:
                    return Restore(data);
                case 0xCB:
                    return Frames.Ok();
                case 0xD5:
                    RestartPending = true;
                    return Frames.Ok();

                case 0x7A:
                    return data.Length == 1 ? Frames.Build(ins, LogPage(data[0])) : Frames.Failure();
                case 0x7C:
                    File.Delete(Path.Combine(folder, "downloadlog.bin"));
                    return Frames.Ok();
                case 0x71:
                    return Frames.Build(ins, Frames.FromU16(LastDownloads().Length / LastEntry));
                case 0x72: {
                    byte[] list = LastDownloads();
                    int i = data.Length == 2 ? Frames.U16(data, 0) : -1;
                    if (i < 0 || (i + 1) * LastEntry > list.Length)
                        return Frames.Failure();
                    return Frames.Build(ins, Frames.Sub(list, i * LastEntry, LastEntry));
                }
                case 0x73:
                    return data.Length == LastEntry ? AddLastDownload(data) : Frames.Failure();
                case 0x70:
                    File.Delete(Path.Combine(folder, "lastdownloads.bin"));
                    return Frames.Ok();

                case 0x52:
                    return Frames.Build(ins, WiFiScan());
                case 0x50:
                case 0x51:
                    return Frames.Ok();
                case 0x5C:
                    return Frames.Build(ins, new byte[] { 0x00, 0x00, 0x00, 0x00 });
                case 0xDC:
                    if (data.Length < 5)
                        return Frames.Failure();
                    return Frames.Ok();
                default:
                    return Frames.NotRecognised();
            }
        }

        // ---- configuration ----

        private static bool Indexed(byte section)
        {
            return section >= 0x71 && section <= 0x74;
        }

        private byte[] ConfigRead(byte[] data)
        {
            if (data.Length < 1 || (Indexed(data[0]) && data.Length < 2))
                return Frames.Failure();
            int key = Indexed(data[0]) ? (data[0] << 8) | data[1] : data[0];
            byte[] value;
            return sections.TryGetValue(key, out value) ? Frames.Build(0xCA, value) : Frames.Failure();
        }

        private byte[] ConfigWrite(byte[] data)
        {
            int skip = data.Length >= 1 && Indexed(data[0]) ? 2 : 1;
            if (data.Length < skip)
                return Frames.Failure();
            int key = skip == 2 ? (data[0] << 8) | data[1] : data[0];
            sections[key] = Frames.Sub(data, skip, data.Length - skip);
            return Frames.Ok();
        }

        // ---- files ----

        private string BinPath(int id)
        {
            return Path.Combine(folder, id + ".bin");
        }

        private static int Blocks(int length)
        {
            return Math.Max(1, (length + BlockSize - 1) / BlockSize);
        }

        private List<byte> FileIds()
        {
            List<byte> ids = new List<byte>();
            foreach (string path in Directory.GetFiles(folder, "*.bin")) {
                int id;
                string name = Path.GetFileNameWithoutExtension(path);
                if (int.TryParse(name, out id) && id.ToString() == name && id >= 1 && id <= Capacity && new FileInfo(path).Length >= InfoSize)
                    ids.Add((byte)id);
            }
            ids.Sort();
            return ids;
        }

        private byte[] Info(int id)
        {
            string path = BinPath(id);
            if (id < 1 || id > Capacity || !File.Exists(path))
                return null;
            byte[] info = new byte[InfoSize];
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                if (fs.Length < InfoSize)
                    return null;
                fs.Read(info, 0, InfoSize);
            }
            return info;
        }

        // The file whose blocks hold block, and the block's index in it; -1 when none.
        private int FileOfBlock(int block, out int index, out int length)
        {
            index = 0;
            length = 0;
            foreach (byte id in FileIds()) {
                length = Frames.U24(Info(id), 1);
                if (block >= id && block < id + Blocks(length)) {
                    index = block - id;
                    return id;
                }
            }
            return -1;
        }

        private int UsedBlocks(int exceptId)
        {
            int used = 0;
            foreach (byte id in FileIds())
                if (id != exceptId)
                    used += Blocks(Frames.U24(Info(id), 1));
            return used;
        }

        private byte[] ReadPage(byte block, byte page)
        {
            int index, length;
            int id = FileOfBlock(block, out index, out length);
            if (id < 0)
                return Frames.Failure();
            byte[] result = new byte[256];
            string analysis = Path.Combine(folder, id + ".ana");
            if (index == 0 && page >= 0x80 && File.Exists(analysis)) {
                Read(analysis, (page - 0x80) * 256, result, int.MaxValue);
            } else {
                int offset = index * BlockSize + page * 256;
                Read(BinPath(id), InfoSize + offset, result, InfoSize + length);
            }
            return Frames.Build(0xFA, result);
        }

        // Reads up to result.Length bytes at offset (not past end), leaving zeros beyond the file.
        private static void Read(string path, long offset, byte[] result, long end)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                long stop = Math.Min(end, fs.Length);
                if (offset >= stop)
                    return;
                fs.Position = offset;
                int want = (int)Math.Min(result.Length, stop - offset), got = 0, n;
                while (got < want && (n = fs.Read(result, got, want - got)) > 0)
                    got += n;
            }
        }

        private byte[] Create(byte[] data)
        {
            if (data.Length < 4)
                return Frames.Failure();
            int length = Frames.U24(data, 1);
            int n = Blocks(length);
            if (n > 127)
                return Frames.Failure();

            // The lowest first block whose n blocks are all free.
            bool[] used = new bool[Capacity + 2];
            foreach (byte id in FileIds()) {
                int m = Blocks(Frames.U24(Info(id), 1));
                for (int b = id; b < id + m && b <= Capacity; b++)
                    used[b] = true;
            }
            int first = -1;
            for (int start = 1; start + n - 1 <= Capacity && first < 0; start++) {
                bool free = true;
                for (int b = start; b < start + n && free; b++)
                    free = !used[b];
                if (free)
                    first = start;
            }
            if (first < 0)
                return Frames.Failure();

            byte[] info = new byte[InfoSize];
            Array.Copy(Frames.FromU24(length), 0, info, 1, 3);
            Array.Copy(data, 4, info, 4, Math.Min(60, data.Length - 4));
            File.WriteAllBytes(BinPath(first), info);
            File.Delete(Path.Combine(folder, first + ".ana"));

            byte[] blocks = new byte[n];
            for (int i = 0; i < n; i++)
                blocks[i] = (byte)(first + i);
            return Frames.Build(0xFC, blocks);
        }

        private byte[] WritePage(byte block, byte page, byte[] bytes)
        {
            int index, length;
            int id = FileOfBlock(block, out index, out length);
            if (id < 0)
                return Frames.Failure();
            int offset = index * BlockSize + page * 256;
            int n = Math.Min(bytes.Length, length - offset);
            if (n > 0) {
                using (FileStream fs = new FileStream(BinPath(id), FileMode.Open, FileAccess.Write, FileShare.ReadWrite)) {
                    fs.Position = InfoSize + offset;
                    fs.Write(bytes, 0, n);
                }
            }
            return Frames.Ok();
        }

        private bool SetInfoByte(int id, byte keep, byte set)
        {
            byte[] info = Info(id);
            if (info == null)
                return false;
            using (FileStream fs = new FileStream(BinPath(id), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                fs.WriteByte((byte)((info[0] & keep) | set));
            return true;
        }

        private void Delete(int id)
        {
            File.Delete(BinPath(id));
            File.Delete(Path.Combine(folder, id + ".ana"));
        }

        private byte[] Restore(byte[] data)
        {
            byte[] info = data.Length == 1 ? Info(data[0]) : null;
            if (info == null || (info[0] & 0x0F) != 14)      // UpgradeFirmware
                return Frames.Failure();
            byte[] head = new byte[16];
            Read(BinPath(data[0]), InfoSize, head, InfoSize + Frames.U24(info, 1));
            byte[] version = Frames.VersionFromImage(head, 0);
            if (version != null)
                firmwareVersion = version;
            RestartPending = true;
            return Frames.Ok();
        }

        // ---- logs ----

        private byte[] LogPage(int offset)
        {
            string path = Path.Combine(folder, "downloadlog.bin");
            byte[] log = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            int count = Math.Min(LogMax, log.Length / LogEntry);
            int n = Math.Max(0, Math.Min(8, count - offset));
            return n == 0 ? new byte[0] : Frames.Sub(log, offset * LogEntry, n * LogEntry);
        }

        private byte[] LastDownloads()
        {
            string path = Path.Combine(folder, "lastdownloads.bin");
            byte[] list = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            return Frames.Sub(list, 0, list.Length - list.Length % LastEntry);
        }

        // A registration already listed gets the new time in its place; a new one is appended.
        private byte[] AddLastDownload(byte[] entry)
        {
            byte[] list = LastDownloads();
            int i = 0;
            while (i < list.Length && !Same(list, i, entry, 14))
                i += LastEntry;
            if (i < list.Length)
                Array.Copy(entry, 0, list, i, LastEntry);
            else
                list = Frames.Concat(list, entry);
            File.WriteAllBytes(Path.Combine(folder, "lastdownloads.bin"), list);
            return Frames.Ok();
        }

        private static bool Same(byte[] a, int offset, byte[] b, int count)
        {
            for (int i = 0; i < count; i++)
                if (a[offset + i] != b[i])
                    return false;
            return true;
        }

        // 4 bytes, then lines "x,<byte>,x,<byte>,"SSID"\r\n", then 2 bytes (the host skips both ends).
        private static byte[] WiFiScan()
        {
            string lines = "AP,3,-,72,\"StandIn-Office\"\r\n" + "AP,0,-,35,\"StandIn-Guest\"\r\n";
            return Frames.Concat(new byte[] { 0x00, 0x00, 0x00, 0x02 }, Encoding.ASCII.GetBytes(lines), new byte[] { 0x0D, 0x0A });
        }
    }
}
