/*
 * Parses download log records from the device into typed fields and collects them in a list.
 * DownloadLogItem splits one byte into type and status nibbles and keeps the length both as a
 * number and as hex text. It then decodes the name bytes by type: an IA5 identifier for driver
 * cards, or for vehicle units a 14-byte identifier plus a compact TREPs flag string and a day
 * count. Contents joins the flag string and the day count for display. DownloadLogItems gathers
 * the items and, on Clear, runs a delegate supplied by its creator before dropping them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Valnenix.Files;
using Valnenix.System;

namespace Valnenix.digiDevice
{
    public class DownloadLogItem
    {
        public DownloadLogItem(byte statustype, uint length, TimeReal logDate, byte[] name)
        {
            // The low nibble gives the type and the high nibble is kept unshifted, so 0x23 gives
            // type 3 and status 0x20.
            this.Type = (Types)(statustype & 0x0F);
            this.Status = (DownloadLogStatus)(statustype & 0xF0);
            this.Size = (int)length;
            // Shows the same length again as three hex bytes separated by spaces.
            this.Error = ByteArray.ToHexString(ByteArray.FromUInt24(length), " ");
            this.LogDate = logDate;

            global::System.Text.Encoding iso = global::System.Text.Encoding.GetEncoding("iso-8859-1");

            // Types other than DriverCard and VehicleUnit leave Identification, TREPs and
            // DaysOfActivity unset.
            switch (this.Type)
            {
                case Types.DriverCard:
                    this.Identification = ByteArray.ToIA5String(name, 0, 16);
                    break;

                case Types.VehicleUnit:
                    this.Identification = iso.GetString(ByteArray.Subbyte(name, 0, 14));

                    // Bit 7 of byte 14 selects the extended layout, where bytes 15 to 18 hold
                    // values and bytes 19-20 hold the day count. Otherwise bytes 14, 15, 18, 19
                    // and 20 are separate flags and the day count sits at byte 16.
                    if ((name[14] & 0x80) == 0x80)
                    {
                        ArrayList ids = new ArrayList();

                        TREPs = "1";
                        DaysOfActivity = ByteArray.ToUInt16(name, 19);

                        if (DaysOfActivity > 0)
                            TREPs += "2";
                        else
                            TREPs += "_";

                        // Each of the values 3, 4 and 5 adds its digit if it appears anywhere in
                        // bytes 15 to 18, and an underscore if not. Example: bytes 15-18 = 3, 7,
                        // 0, 0 with 4 days give "123__", and the loop below then appends " +7".
                        for (int i = 3; i <= 5; i++)
                        {
                            bool found = false;

                            for (int offset = 1; offset <= 4; offset++)
                                if (name[14 + offset] == i)
                                {
                                    TREPs += i.ToString();
                                    found = true;

                                    break;
                                }

                            if (!found)
                                TREPs += "_";
                        }

                        // Values above 5 are listed after a plus sign in byte order; duplicates
                        // are kept.
                        for (int offset = 1; offset <= 4; offset++)
                        {
                            if (name[14 + offset] > 5)
                                ids.Add(name[14 + offset].ToString());
                        }

                        if (ids.Count > 0)
                            this.TREPs += " +" + string.Join(", ", (string[])ids.ToArray(typeof(string)));
                    }
                    else
                    {
                        // A nonzero byte sets the digit for its position. Example: bytes 14, 15,
                        // 18, 19, 20 = 1, 0, 2, 0, 0 give "1_3__".
                        this.TREPs =
                            ((name[14] != 0x00) ? "1" : "_") +
                            ((name[15] != 0x00) ? "2" : "_") +
                            ((name[18] != 0x00) ? "3" : "_") +
                            ((name[19] != 0x00) ? "4" : "_") +
                            ((name[20] != 0x00) ? "5" : "_");

                        this.DaysOfActivity = ByteArray.ToInt16(name, 16);
                    }

                    break;
            }
        }

        public Types Type { get; private set; }
        public DownloadLogStatus Status { get; private set; }
        public int Size { get; private set; }
        public string Error { get; private set; }
        public TimeReal LogDate { get; private set; }

        public string Identification { get; private set; }

        /// <summary>
        /// Only vehicle units have contents. A zero day count returns TREPs alone. Otherwise the
        /// count goes in parentheses before any plus-sign list, so "123__ +7" with 4 days becomes
        /// "123__ (4) +7", and "12___" with 4 days becomes "12___ (4)".
        /// </summary>
        public string Contents
        {
            get
            {
                if (this.Type == Types.VehicleUnit)
                {
                    if (this.DaysOfActivity == 0)
                        return this.TREPs;

                    if (this.TREPs.IndexOf("+") > 0)
                        return this.TREPs.Replace("+", string.Format("({0}) +", this.DaysOfActivity));

                    return this.TREPs + string.Format(" ({0})", this.DaysOfActivity);
                }
                else
                    return "";
            }
        }

        public int DaysOfActivity { get; private set; }
        public string TREPs { get; private set; }
    }

    public class DownloadLogItems : IEnumerable<DownloadLogItem>, IEnumerable
    {
        private DownloadLogItemsClear listClear;
        private List<DownloadLogItem> list;

        internal DownloadLogItems(DownloadLogItemsClear clear)
        {
            this.listClear = clear;

            this.list = new List<DownloadLogItem>();
        }

        /// <summary>
        /// Adds only to the local list; nothing is sent through a delegate here.
        /// </summary>
        public void Add(DownloadLogItem item)
        {
            list.Add(item);
        }

        /// <summary>
        /// Runs the delegate first, so if it throws, the current items stay. The list is replaced
        /// rather than emptied, so an enumerator taken earlier keeps walking the old items.
        /// </summary>
        public void Clear()
        {
            listClear();

            list = new List<DownloadLogItem>();
        }

        public IEnumerator<DownloadLogItem> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public DownloadLogItem this[int index]
        {
            get { return list[index]; }
        }
    }
}
