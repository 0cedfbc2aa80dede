// Stand-in for a tachograph smart card (EU digital tachograph, Gen1): answers the card commands the
// project sends (through a digifob's 0x4C CardCommand, or through the winscard stand-in) over a card
// download image (.ddd). The image is a sequence of records [FID hi][FID lo][appendix][len hi][len lo][data];
// appendix 00 = the EF's contents, 01 = its stored signature (128 bytes). The first record of a FID wins.
//   SELECT     00 A4 00|01|02 0C|00 02 <FID>   3F00 = MF; 0500 = DF Tachograph; from the MF only ICC 0002
//                                              and IC 0005 are selectable, from the DF the others; else 6A 82
//   SELECT DF  00 A4 04 0C|00 06 FF 54 41 43 48 4F  (DF Tachograph by name)
//   READ       00 B0 P1 P2 Le                  offset P1P2, Le 00 = 256; min(Le, remaining) bytes; past end 6B 00
//   HASH       80 2A 90 00                     90 00
//   SIGNATURE  00 2A 9E 9A 80                  128 bytes: the image's appendix-01 record of the current EF, or zeros
//   UPDATE     00 D6 P1 P2 Lc data             writes into the current EF and saves the whole image file
//   other                                      6D 00
// No current EF: 69 86. Atr() resets the card (MF current) and reloads the image file.
// An EF the image lacks reads as zeros with its Gen1 size from EF 0501 (driver card [0] = 1, workshop card
// [0] = 2; nE [3], nF [4], L [5..6], nV [7..8], nP [9], nC [10]), as on a card where it was never written;
// an UPDATE BINARY to such an EF appends its record to the image. Without a driver/workshop 0501 only the
// records present exist.
using System;
using System.Collections.Generic;
using System.IO;

namespace StandIn
{
    internal sealed class TachographCardImage
    {
        private static readonly byte[] AnswerToReset =
        {
            0x3B, 0x7F, 0x96, 0x00, 0x00, 0x80, 0x31, 0x80, 0x65, 0xB0, 0x85, 0x03, 0x00, 0xEF, 0x12, 0x0F, 0xFF, 0x82, 0x90, 0x00
        };

        private static readonly byte[] TachographAid = { 0xFF, 0x54, 0x41, 0x43, 0x48, 0x4F };

        private readonly string imagePath;
        private byte[] image;
        // FID -> offset and length of the data of its appendix 00 / 01 record in image.
        private Dictionary<int, int[]> data;
        private Dictionary<int, int[]> signatures;

        private bool inDF;          // false: MF current, true: DF Tachograph current
        private int currentEF = -1; // FID of the current EF, -1 none
        private int recordsEnd;     // end of the last whole record (stray bytes may follow)

        public TachographCardImage(string imagePath)
        {
            this.imagePath = imagePath;
            Load();
        }

        public string ImagePath { get { return imagePath; } }

        private void Load()
        {
            image = File.ReadAllBytes(imagePath);
            data = new Dictionary<int, int[]>();
            signatures = new Dictionary<int, int[]>();
            int pos = 0;
            while (pos + 5 <= image.Length) {
                int fid = Frames.U16(image, pos);
                byte appendix = image[pos + 2];
                int len = Frames.U16(image, pos + 3);
                if (pos + 5 + len > image.Length)
                    break;
                Dictionary<int, int[]> table = appendix == 0 ? data : appendix == 1 ? signatures : null;
                if (table != null && !table.ContainsKey(fid))
                    table[fid] = new int[] { pos + 5, len };
                pos += 5 + len;
            }
            recordsEnd = pos;

            // Missing EFs: offset -1 (zeros) with the size the card's EF 0501 gives.
            int[] ai;
            if (!data.TryGetValue(0x0501, out ai) || ai[1] < 10)
                return;
            byte[] a = Frames.Sub(image, ai[0], ai[1]);
            bool driver = a[0] == 1, workshop = a[0] == 2 && a.Length >= 11;
            if (!driver && !workshop)
                return;
            int nE = a[3], nF = a[4], L = Frames.U16(a, 5), nV = Frames.U16(a, 7), nP = a[9];
            Virtual(0x0002, 25);
            Virtual(0x0005, 8);
            Virtual(0xC100, 194);
            Virtual(0xC108, 194);
            Virtual(0x0520, driver ? 143 : 211);
            Virtual(0x050E, driver ? 4 : 2);
            if (driver)
                Virtual(0x0521, 53);
            else
                Virtual(0x050A, 3 + 105 * a[10]);
            Virtual(0x0502, 144 * nE);
            Virtual(0x0503, 48 * nF);
            Virtual(0x0504, 4 + L);
            Virtual(0x0505, 2 + 31 * nV);
            Virtual(0x0506, 1 + 10 * nP);
            Virtual(0x0507, 19);
            Virtual(0x0508, 46);
            Virtual(0x0522, driver ? 280 : 10);
        }

        private void Virtual(int fid, int length)
        {
            if (!data.ContainsKey(fid))
                data[fid] = new int[] { -1, length };
        }

        public byte[] Atr()
        {
            if (File.Exists(imagePath))
                Load();
            inDF = false;
            currentEF = -1;
            return (byte[])AnswerToReset.Clone();
        }

        public byte[] Transmit(byte[] apdu)
        {
            if (apdu == null || apdu.Length < 4)
                return Sw(0x67, 0x00);
            byte cla = apdu[0], ins = apdu[1], p1 = apdu[2], p2 = apdu[3];

            if (cla == 0x00 && ins == 0xA4)
                return Select(apdu, p1);
            if (cla == 0x00 && ins == 0xB0)
                return ReadBinary(apdu, p1, p2);
            if (cla == 0x00 && ins == 0xD6)
                return UpdateBinary(apdu, p1, p2);
            if (cla == 0x80 && ins == 0x2A && p1 == 0x90 && p2 == 0x00)
                return currentEF < 0 ? Sw(0x69, 0x86) : Sw(0x90, 0x00);
            if (cla == 0x00 && ins == 0x2A && p1 == 0x9E && p2 == 0x9A)
                return Signature();
            return Sw(0x6D, 0x00);
        }

        private byte[] Select(byte[] apdu, byte p1)
        {
            if (apdu.Length < 5 || apdu.Length < 5 + apdu[4])
                return Sw(0x67, 0x00);
            int lc = apdu[4];
            if (p1 == 0x04) {
                if (lc == TachographAid.Length && Same(apdu, 5, TachographAid)) {
                    inDF = true;
                    currentEF = -1;
                    return Sw(0x90, 0x00);
                }
                return Sw(0x6A, 0x82);
            }
            if ((p1 != 0x00 && p1 != 0x01 && p1 != 0x02) || lc != 2)
                return Sw(0x6A, 0x86);
            int fid = Frames.U16(apdu, 5);
            if (fid == 0x3F00) {
                inDF = false;
                currentEF = -1;
                return Sw(0x90, 0x00);
            }
            if (fid == 0x0500) {
                inDF = true;
                currentEF = -1;
                return Sw(0x90, 0x00);
            }
            bool inMF = fid == 0x0002 || fid == 0x0005;
            if (inMF == inDF || !data.ContainsKey(fid))
                return Sw(0x6A, 0x82);
            currentEF = fid;
            return Sw(0x90, 0x00);
        }

        private byte[] ReadBinary(byte[] apdu, byte p1, byte p2)
        {
            if (currentEF < 0)
                return Sw(0x69, 0x86);
            if ((p1 & 0x80) != 0)
                return Sw(0x6A, 0x86);
            int offset = (p1 << 8) | p2;
            int le = apdu.Length > 4 ? apdu[4] : 0;
            if (le == 0)
                le = 256;
            int[] ef = data[currentEF];
            if (offset >= ef[1])
                return Sw(0x6B, 0x00);
            int n = Math.Min(le, ef[1] - offset);
            byte[] r = new byte[n + 2];
            if (ef[0] >= 0)
                Array.Copy(image, ef[0] + offset, r, 0, n);
            r[n] = 0x90;
            r[n + 1] = 0x00;
            return r;
        }

        private byte[] UpdateBinary(byte[] apdu, byte p1, byte p2)
        {
            if (currentEF < 0)
                return Sw(0x69, 0x86);
            if ((p1 & 0x80) != 0)
                return Sw(0x6A, 0x86);
            if (apdu.Length < 5 || apdu.Length < 5 + apdu[4])
                return Sw(0x67, 0x00);
            int offset = (p1 << 8) | p2;
            int lc = apdu[4];
            int[] ef = data[currentEF];
            if (offset + lc > ef[1])
                return Sw(0x6B, 0x00);
            if (ef[0] < 0) {
                // Materialise the EF: append [FID][00][len][zeros] to the image.
                byte[] record = new byte[5 + ef[1]];
                record[0] = (byte)(currentEF >> 8);
                record[1] = (byte)currentEF;
                record[3] = (byte)(ef[1] >> 8);
                record[4] = (byte)ef[1];
                ef[0] = recordsEnd + 5;
                image = Frames.Concat(Frames.Sub(image, 0, recordsEnd), record, Frames.Sub(image, recordsEnd, image.Length - recordsEnd));
                recordsEnd += record.Length;
            }
            Array.Copy(apdu, 5, image, ef[0] + offset, lc);
            File.WriteAllBytes(imagePath, image);
            return Sw(0x90, 0x00);
        }

        private byte[] Signature()
        {
            if (currentEF < 0)
                return Sw(0x69, 0x86);
            byte[] r = new byte[128 + 2];
            int[] sig;
            if (signatures.TryGetValue(currentEF, out sig))
                Array.Copy(image, sig[0], r, 0, Math.Min(128, sig[1]));
            r[128] = 0x90;
            r[129] = 0x00;
            return r;
        }

        private static bool Same(byte[] b, int offset, byte[] expected)
        {
            for (int i = 0; i < expected.Length; i++)
                if (b[offset + i] != expected[i])
                    return false;
            return true;
        }

        private static byte[] Sw(byte sw1, byte sw2)
        {
            return new byte[] { sw1, sw2 };
        }
    }
}
