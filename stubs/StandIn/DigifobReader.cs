// Stand-in for a digifob card reader (HID VID 0x266B PID 0x0F00): the reader firmware's side of the frame
// protocol (55 INS LENhi LENlo data CS). The bus hands it whole request frames.
//   AA Ask -> OK
//   CA/CC 01 identity: 26-byte IA5 serial NUL-padded + TimeReal build date (2024-01-02)
//   CA/CC 02 configuration, default 02 00 0F;  CA/CC 06 languages version, default 01 02 20
//   CA/CC 05 languages: NUL-terminated culture names, current first (en de fr); a write of one name makes it
//            current and keeps the others, a write of several names replaces the list. All read back as written.
//   D0 firmware version [maj][min][ed], default 01 05 61 (1.05a);  BA battery level 6 (of 0..8)
//   49 LED colour (0 off, 1 green, 2 red, 3 both, 4 auto)
//   DC message x1 y1 x2 y2 00 text 00. After DC and 49, "<entryPath>.display" holds "<text>\nLED <colour>\n"
//   47 card inserted [01]/[00]: the entry file's text is the card image path (empty or missing file = no card)
//   40 card reset -> ATR (55 AF 00 00 04 without a card)   4C APDU -> card response + SW1 SW2   4A OK
//   FD 00 pp <≤256 bytes>: page pp of the upload buffer (64 KiB). The host sends the firmware part of a
//      firmware file (file 0x00000-0x0FFFF) this way before CF, and the languages part (0x10000-0x1FFFF) the
//      same way before CC 06, so CF takes the buffer as firmware and CC 06 as languages.
//   CF restore -> OK, then RestartPending; D0 then gives the version text at [9..14] ("V1.23a") of the uploaded
//      firmware. D5 reboot -> OK, then RestartPending.
// Unknown INS -> 55 AE 00 00 03; bad checksum -> 55 AC 00 00 01; a data reply echoes the INS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace StandIn
{
    internal sealed class DigifobReader : FrameDevice
    {
        private static readonly string[] LedNames = { "Off", "Green", "Red", "Both", "Auto" };

        private readonly string entryPath;
        private readonly Dictionary<byte, byte[]> sections = new Dictionary<byte, byte[]>();
        private byte[] firmwareVersion = { 0x01, 0x05, 0x61 };     // 1.05a
        private byte batteryLevel = 6;
        private byte led;
        private string displayText = "";

        private byte[] upload;              // the page buffer FD writes into
        private byte[] firmwareImage;       // taken by CF

        private TachographCardImage card;

        public DigifobReader(string entryPath, string serial)
        {
            this.entryPath = entryPath;
            sections[0x01] = Frames.Concat(Frames.IA5(serial, 26), Frames.TimeReal(2024, 1, 2));
            sections[0x02] = new byte[] { 0x02, 0x00, 0x0F };
            sections[0x05] = Encoding.ASCII.GetBytes("en\0de\0fr\0");
            sections[0x06] = new byte[] { 0x01, 0x02, 0x20 };
        }

        protected override byte[] Execute(byte ins, byte[] data)
        {
            switch (ins) {
                case 0xAA:
                    return Frames.Ok();
                case 0xCA:
                    return ConfigRead(data);
                case 0xCC:
                    return ConfigWrite(data);
                case 0xD0:
                    return Frames.Build(ins, firmwareVersion);
                case 0xBA:
                    return Frames.Build(ins, new byte[] { batteryLevel });
                case 0xDC:
                    if (data.Length < 5)
                        return Frames.Failure();
                    displayText = Frames.Text(data, 5, data.Length - 5);
                    WriteDisplay();
                    return Frames.Ok();
                case 0x49:
                    if (data.Length < 1)
                        return Frames.Failure();
                    led = data[0];
                    WriteDisplay();
                    return Frames.Ok();
                case 0x47:
                    return Frames.Build(ins, new byte[] { (byte)(Card() != null ? 1 : 0) });
                case 0x40: {
                    TachographCardImage c = Card();
                    return c == null ? Frames.Failure() : Frames.Build(ins, c.Atr());
                }
                case 0x4C: {
                    TachographCardImage c = Card();
                    return c == null ? Frames.Failure() : Frames.Build(ins, c.Transmit(data));
                }
                case 0x4A:
                    return Frames.Ok();
                case 0xFD:
                    return FileWrite(data);
                case 0xCF:
                    firmwareImage = upload;
                    upload = null;
                    byte[] version = Frames.VersionFromImage(firmwareImage, 0);
                    if (version != null)
                        firmwareVersion = version;
                    RestartPending = true;
                    return Frames.Ok();
                case 0xD5:
                    RestartPending = true;
                    return Frames.Ok();
                default:
                    return Frames.NotRecognised();
            }
        }

        private byte[] ConfigRead(byte[] data)
        {
            byte[] section;
            if (data.Length < 1 || !sections.TryGetValue(data[0], out section))
                return Frames.Failure();
            return Frames.Build(0xCA, section);
        }

        private byte[] ConfigWrite(byte[] data)
        {
            if (data.Length < 1)
                return Frames.Failure();
            byte id = data[0];
            byte[] value = Frames.Sub(data, 1, data.Length - 1);
            if (id == 0x05) {
                value = Languages(value);
                if (value == null)
                    return Frames.Failure();
            } else if (id == 0x06) {
                if (value.Length < 3)
                    return Frames.Failure();
                upload = null;      // the languages part is taken
            }
            sections[id] = value;
            return Frames.Ok();
        }

        // One name: make it current (first), keep the others. Several: the new list as sent.
        private byte[] Languages(byte[] value)
        {
            List<string> written = Names(value);
            if (written.Count == 0)
                return null;
            if (written.Count > 1)
                return value;
            List<string> names = Names(sections[0x05]);
            names.Remove(written[0]);
            names.Insert(0, written[0]);
            return Encoding.ASCII.GetBytes(string.Join("\0", names.ToArray()) + "\0");
        }

        private static List<string> Names(byte[] b)
        {
            List<string> names = new List<string>();
            foreach (string s in Encoding.ASCII.GetString(b).Split('\0'))
                if (s.Length > 0)
                    names.Add(s);
            return names;
        }

        private byte[] FileWrite(byte[] data)
        {
            if (data.Length < 2 || data.Length > 2 + 256 || data[0] != 0x00)
                return Frames.Failure();
            if (upload == null)
                upload = new byte[65536];
            Array.Copy(data, 2, upload, data[1] * 256, data.Length - 2);
            return Frames.Ok();
        }

        // The card named by the entry file, or null. A new path (or a new insertion) gets a new card object.
        private TachographCardImage Card()
        {
            string path = "";
            try {
                if (File.Exists(entryPath))
                    path = File.ReadAllText(entryPath).Trim();
            } catch (IOException) {
                // the bus may be rewriting the entry; read as no card this time
            }
            if (path.Length == 0 || !File.Exists(path)) {
                card = null;
                return null;
            }
            if (card == null || card.ImagePath != path)
                card = new TachographCardImage(path);
            return card;
        }

        private void WriteDisplay()
        {
            string colour = led < LedNames.Length ? LedNames[led] : led.ToString();
            try {
                File.WriteAllText(entryPath + ".display", displayText + "\n" + "LED " + colour + "\n");
            } catch (IOException) {
                // the display is only for looking at
            }
        }
    }
}
