/*
 * Parses a vehicle unit download held in memory into a flat FileContents store and exposes decoded
 * views of it. ReadFile walks the bytes block by block: each block starts with a two-byte tag. The
 * matching Read_76xx method then cuts the block into named FileContent entries and advances a
 * shared pointer past them, and the first position of each tag is recorded in a TREPDictionary.
 * Properties later look entries up by tag, name and occurrence and decode them into record
 * structs, caching the two collections. GetDeviceFileHeader and GetFilename combine those lookups
 * with the recorded tags into a 60-byte header and a file name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Valnenix.System;
using NationCode = System.Byte;

namespace Valnenix.Files
{
    public class VehicleUnit
    {
        /// <summary>
        /// Holds every parsed entry, keyed by tag, name and occurrence; it is filled once by
        /// ReadFile and only read afterwards.
        /// </summary>
        FileContents filecontents;
        /// <summary>
        /// Records the first byte position of each tag seen, keyed by the tag's low byte (7602
        /// gives 2, 7611 gives 17), plus a closing entry keyed 0 holding the data length.
        /// </summary>
        TREPDictionary TREPs;

        /// <summary>
        /// Both collections are null until their property is first read, then built once and
        /// cached.
        /// </summary>
        VUCalibrationRecordCollection calibrationRecords;
        DayOfActivityRecordCollection dayOfActivityRecords;

        /// <summary>
        /// Reads the whole file into memory and parses it; parse errors are not thrown but reported
        /// through IsFileParseSuccessful and FileParseException.
        /// </summary>
        internal VehicleUnit(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The stream length is cast to Int32 because ReadBytes takes an int count.
                Int32 fileLength = (int)fs.Length;
                BinaryReader reader = new BinaryReader(fs);
                byte[] file = reader.ReadBytes(fileLength);
                reader.Close();
                this.filecontents = ReadFile(file);
            }
        }
        /// <summary>
        /// Parses an already loaded download, with the same error reporting as the file
        /// constructor.
        /// </summary>
        internal VehicleUnit(byte[] file)
        {
            this.filecontents = ReadFile(file);
        }

        #region Common Data

        /// <summary>
        /// Decoded again on every read from the CurrentDateTime entry; GetFilename and the
        /// parameterless GetDeviceFileHeader both depend on it.
        /// </summary>
        public TimeReal CurrentDateTime
        {
            get
            {
                FileContent fc = filecontents["7601", "CurrentDateTime", 1];
                // With no 7601 block in the download there is no entry, and TimeReal.MinValue is
                // returned.
                if (fc == null) return TimeReal.MinValue;
                return ByteArray.ToTimeReal(fc.contents, 0);
            }   
        }

        public DownloadablePeriod DownloadablePeriod
        {
            get
            {
                FileContent fc = filecontents["7601", "VUDownloadablePeriod", 1];
                if (fc == null) return default(DownloadablePeriod);
                return new DownloadablePeriod(fc.contents);
            }
        }

        /// <summary>
        /// Decoded anew on every read. When no 7601 block exists, the default struct comes back
        /// with null strings. GetFilename and GetDeviceFileHeader trim those strings, so they need
        /// a parsed 7601 block.
        /// </summary>
        public VehicleIdentification VehicleIdentification
        {
            get
            {
                FileContent fc = filecontents["7601", "VehicleIdentification", 1];
                if (fc == null) return default(VehicleIdentification);
                return new VehicleIdentification(fc.contents);
            }
        }

        public VUIdentification VUIdentification
        {
            get
            {
                // This entry lives in the 7605 block, not 7601, so it is missing from downloads
                // without that block.
                FileContent fc = filecontents["7605", "VUIdentification", 1];
                if (fc == null) return default(VUIdentification);
                return new VUIdentification(fc.contents);
            }
        }

        #endregion

        /// <summary>
        /// Cuts the 7605 calibration entry into 167-byte slices and decodes each one. The
        /// collection is created before the lookup, so a download without 7605 yields a cached
        /// empty collection rather than null.
        /// </summary>
        public VUCalibrationRecordCollection CalibrationRecords
        {
            get
            {
                if (calibrationRecords == null)
                {
                    calibrationRecords = new VUCalibrationRecordCollection();
                    FileContent fc = filecontents["7605", "VUCalibrationData", 1];
                    if (fc != null)
                    {
                        for (int i = 0; i < fc.noOfRecords; i++)
                        {
                            // Slice i covers bytes i*167 to i*167+166 of the entry; the third
                            // record, i = 2, starts at 334.
                            byte[] data = ByteArray.Subbyte(fc.contents, i * fc.fileLength, fc.fileLength);
                            calibrationRecords.Add(new VUCalibrationRecord(data));
                        }
                    }
                }
                return calibrationRecords;
            }
        }

        /// <summary>
        /// Builds one DayOfActivityRecord per 7602 block, pairing the day, card and daily activity
        /// entries stored under the same occurrence number. The collection stays empty when no 7602
        /// block was seen.
        /// </summary>
        public DayOfActivityRecordCollection DayOfActivityRecords
        {
            get
            {
                if (dayOfActivityRecords == null)
                {
                    dayOfActivityRecords = new DayOfActivityRecordCollection();

                    if (TREPs.Contains(2)) //TREP.VUActivities
                    {
                        // Occurrence numbers are 1-based, matching the counter ReadFile uses when
                        // storing 7602 entries, so with three 7602 blocks i runs 1, 2, 3.
                        for (int i = 1; i <= TREPs[2].Occurrences; i++)
                        {

                            dayOfActivityRecords.Add(new DayOfActivityRecord(
                                //DayOfActivity
                                filecontents["7602", "DayOfActivity", i],
                                //VUCardIWData
                                filecontents["7602", "VUCardIWData", i],
                                //VUActivityDailyData,
                                filecontents["7602", "VUActivityDailyData", i]
                            ));
                        }
                    }
                }
                return dayOfActivityRecords;
            }
        }


        /// <summary>
        /// Set by ReadFile when a 7611–7614 tag or any other unlisted 76xx tag is met; it switches
        /// the header layout and the file name prefix and extension.
        /// </summary>
        public bool Technical { get; private set; }

        /// <summary>
        /// Uses the download's own current date and time as the download date.
        /// </summary>
        public byte[] GetDeviceFileHeader()
        {
            return GetDeviceFileHeader(CurrentDateTime);
        }

        /// <summary>
        /// Builds a 60-byte header. The download time goes at 0–3 and the trimmed registration
        /// number from byte 4 in ISO-8859-1. A marker or flag byte sits at 18, then a
        /// block-presence area at 19–24 whose layout depends on Technical. The tag offset table
        /// fills 25–48.
        /// </summary>
        public byte[] GetDeviceFileHeader(TimeReal downloadDate)
        {
            global::System.Text.Encoding enc = global::System.Text.Encoding.GetEncoding("iso-8859-1");

            ByteArray header = new ByteArray(60);

            header.SetRange(0, ByteArray.FromTimeReal(downloadDate));

            //Write VehicleRegistrationNumber
            header.SetRange(4, enc.GetBytes(VehicleIdentification.vehicleRegistrationNumber.Trim()));

            if (this.Technical)
            {
                // Technical downloads put the fixed value 129 in byte 18 instead of a presence
                // flag, then copy up to four tag bytes and the 7602 count from GetTREPsIncluded
                // into 19–24.
                header[18] = 129;
                header.SetRange(19, TREPs.GetTREPsIncluded());
            }
            else
            {
                // In the other layout, byte 18 reflects whether a 7601 block was seen, and bytes
                // 22–24 do the same for 7603, 7604 and 7605.
                header[18] = (Byte)(Bit)TREPs.Contains(1);
                if (TREPs.Contains(2))
                {
                    header[19] = 1;
                    // The count of 7602 blocks goes into bytes 20–21 as a 16-bit value, so three
                    // day blocks give 3. With no 7602 block, bytes 19–21 are not written.
                    header.SetRange(20, ByteArray.FromUInt16(TREPs[2].Occurrences));
                }
                header[22] = (Byte)(Bit)TREPs.Contains(3);
                header[23] = (Byte)(Bit)TREPs.Contains(4);
                header[24] = (Byte)(Bit)TREPs.Contains(5);
            }

            // Both layouts end with the 24-byte offset table from GetTREPSOffsets, which runs from
            // byte 25 to byte 48.
            header.SetRange(25, TREPs.GetTREPSOffsets());

            return header.ToBytes();
        }

        /// <summary>
        /// Builds a file name from the current date and time, registration number, nation and
        /// identification number under one of three conventions.
        /// </summary>
        public String GetFilename(DateTime downloadDate, int namingConvention)
        {

            List<string> parts = new List<string>();

            /*
            NamingConvention 0 = Digital Tachograph System Specification Version 5.2, Appendix 7, Paragraph 3.1.1
            NamingConvention 1 = Digital Tachograph System Specification Version 5.2, Appendix 7, Paragraph 3.1.2
            NamingConvention 2 = Digital Tachograph System Specification Version 5.2, Appendix 7, Paragraph 3.1.3
            */
            switch (namingConvention)
            {
                case 0:
                    // Convention 0 uses the prefix S for technical downloads or M otherwise, then
                    // date, time, registration and identification number joined by underscores,
                    // giving M_yyyyMMdd_HHmm_<registration>_<identification number>.ddd.
                    parts.Add(this.Technical ? "S" : "M"); //PPP
                    parts.Add(this.CurrentDateTime.ToString("yyyyMMdd"));
                    parts.Add(this.CurrentDateTime.ToString("HHmm"));
                    parts.Add(VehicleIdentification.vehicleRegistrationNumber.Trim()); // name of the driver, the co-driver or of the vehicle (no space)
                    parts.Add(VehicleIdentification.vehicleIdentificationNumber.Trim());

                    return String.Join("_", parts.ToArray()) + ".ddd";

                case 1:

                    // Convention 1 uses no separators; the nation code is converted by NationAlpha
                    // with '_' as its second argument.
                    parts.Add(NationAlpha.GetNationAlpha(VehicleIdentification.vehicleRegistrationNation, '_'));
                    // Registration numbers shorter than 13 characters are padded with underscores,
                    // so AB123 becomes AB123 followed by eight underscores; longer ones are kept
                    // whole, since PadRight never truncates.
                    parts.Add(VehicleIdentification.vehicleRegistrationNumber.Trim().PadRight(13, '_'));
                    parts.Add(this.CurrentDateTime.ToString("yyMMddHHmm"));

                    // In this convention only the extension tells technical downloads (.s1b) from
                    // the others (.v1b).
                    return String.Join("", parts.ToArray()) + (this.Technical ? ".s1b" : ".v1b");

                case 2:

                    // Convention 2 joins the S or V prefix, registration, nation code and a
                    // date_time part with underscores and adds a .tgd extension.
                    parts.Add(this.Technical ? "S" : "V"); //PPP
                    parts.Add(VehicleIdentification.vehicleRegistrationNumber.Trim());
                    parts.Add(NationAlpha.GetNationAlpha(VehicleIdentification.vehicleRegistrationNation));
                    parts.Add(this.CurrentDateTime.ToString("yyyyMMdd_HHmm"));

                    return String.Join("_", parts.ToArray()) + ".tgd";

                default:
                    // Any other convention number yields null, so callers must check the result.
                    return null;
            }
        }

        /// <summary>
        /// Holds position data for one tag. Index is the tag's low byte, and Offset is the position
        /// of the tag's first occurrence. Occurrences is the number of blocks counted so far.
        /// </summary>
        private class TREP
        {
            public TREP(int index, int offset)
            {
                this.Index = index;
                this.Offset = (UInt32)offset;
                // ReadFile updates Occurrences only on the entry for index 2; every other entry
                // keeps 0.
                this.Occurrences = 0;
            }
            public int Index { get; private set; }
            public UInt32 Offset { get; private set; }
            public UInt16 Occurrences { get; internal set; }
        }

        /// <summary>
        /// A dictionary of TREP entries keyed by Index, with helpers that serialise the entries
        /// into the header.
        /// </summary>
        private class TREPDictionary : Dictionary<int, TREP>
        {
            /// <summary>
            /// Dictionary.Add throws on a duplicate key. That is why ReadFile checks Contains
            /// before every Add, which also keeps the first offset of a repeated tag.
            /// </summary>
            public void Add(TREP trep)
            {
                this.Add(trep.Index, trep);
            }
            public new TREP this[int index]
            {
                get
                {
                    return base[index];
                }
                set
                {
                    base[index] = value;
                }
            }
            public bool Contains(int index)
            {
                return this.ContainsKey(index);
            }

            /// <summary>
            /// Produces 6 bytes: up to four tag bytes at 0–3, and the 7602 block count as a 16-bit
            /// value at 4–5. Entries are taken in the dictionary's enumeration order.
            /// </summary>
            public byte[] GetTREPsIncluded()
            {
                ByteArray ba = new ByteArray(6);

                int pos = 0;

                foreach (KeyValuePair<int, TREP> kvp in this)
                {
                    switch (kvp.Key)
                    {
                        // The activity entry contributes only its count, not a tag byte, and the
                        // 7601 entry contributes nothing.
                        case 2://TREP Actitivties
                            ba.SetRange(4, ByteArray.FromUInt16(kvp.Value.Occurrences));
                            break;
                        case 1://TREP Header
                            break;
                        // Any other key, the closing entry keyed 0 included, takes the next of the
                        // four tag slots.
                        default:
                            ba[pos] = (Byte)kvp.Key;
                            pos++;
                            break;
                    }
                    // Stops after four tag bytes so the count at 4–5 is not overwritten; entries
                    // enumerated after that are not represented.
                    if (pos == 4)
                    {
                        break;
                    }
                }


                return ba.ToBytes();
            }

            /// <summary>
            /// Produces 24 bytes of 4-byte slots, each a key byte followed by that tag's offset as
            /// a 24-bit value, for up to six entries in enumeration order.
            /// </summary>
            public byte[] GetTREPSOffsets()
            {
                ByteArray ba = new ByteArray(24);

                int pos = 0;

                foreach (KeyValuePair<int, TREP> kvp in this)
                {
                    // The 7601 entry is left out, so its offset is not in the table.
                    if (kvp.Key == 1)
                    {
                        continue;
                    }

                    ba[pos] = (Byte)kvp.Key;
                    ba.SetRange(pos + 1, ByteArray.FromUInt24(kvp.Value.Offset));
                    // Entries 2, 3 and 0 fill bytes 0–3, 4–7 and 8–11, and the closing entry keyed
                    // 0 carries the total data length.
                    pos += 4;

                    // Stops once all six 4-byte slots are filled.
                    if (pos == ba.Length)
                    {
                        break;
                    }
                }

                return ba.ToBytes();
            }
        }

        /// <summary>
        /// Null after a successful parse. Otherwise it holds a ReadFileException wrapping an
        /// ApplicationException that names the caught exception's type and the last tag read.
        /// </summary>
        public Exception FileParseException { get; private set; }
        /// <summary>
        /// False when parsing stopped on an exception; the entries collected up to that point are
        /// still kept.
        /// </summary>
        public bool IsFileParseSuccessful { get; private set; }

        /// <summary>
        /// Walks the download from byte 0, reading a 2-byte tag and handing the pointer to the
        /// matching Read_76xx method. That method advances the pointer past its block, and the walk
        /// loops until the pointer reaches the end. Along the way it records each tag's first
        /// offset, counts 7602 blocks and sets Technical for technical tags. Any exception ends the
        /// walk and is stored instead of thrown.
        /// </summary>
        private FileContents ReadFile(Byte[] data)
        {
            FileContents fileContents = new FileContents();
            // Declared outside the try so the catch can report the last tag read.
            string tag = "";
            // Holds the 1-based occurrence number for the next 7602 block; it also becomes the
            // stored block count.
            UInt16 trepNoVU_ActivitiesOccurances = 1;

            // TREPs is rebuilt on each parse, so it matches the contents this call returns.
            TREPs = new TREPDictionary();
            try
            {
                Int32 ptr = 0;
                while (ptr < data.Length)
                {
                    // The two bytes become a four-character hex string, so 0x76 0x02 gives 7602.
                    tag = ByteArray.ToHexString(data, ptr, 2);
                    ptr += 2;



                    //Don't check for power supply interruption as specified in section 3.1.3 of Appendix 7 of the regulation
                    switch (tag)
                    {
                        case "7601":
                            if (!TREPs.Contains(1))
                            {
                                // ptr has already moved past the tag, so ptr - 2 is the tag's own
                                // position.
                                TREPs.Add(new TREP(1, ptr - 2));
                            }
                            Read_7601(data, fileContents, ref ptr);
                            break;
                        case "7602":
                            if (!TREPs.Contains(2))
                            {
                                TREPs.Add(new TREP(2, ptr - 2));
                            }
                            // This block's entries are stored under the current occurrence number.
                            // That number is then recorded as the block count and incremented, so
                            // after three 7602 blocks Occurrences is 3.
                            Read_7602(data, fileContents, ref ptr, trepNoVU_ActivitiesOccurances);
                            TREPs[2].Occurrences = trepNoVU_ActivitiesOccurances;
                            trepNoVU_ActivitiesOccurances++;
                            break;
                        case "7603":
                            if (!TREPs.Contains(3))
                            {
                                TREPs.Add(new TREP(3, ptr - 2));
                            }
                            Read_7603(data, fileContents, ref ptr);
                            break;
                        case "7604":
                            if (!TREPs.Contains(4))
                            {
                                TREPs.Add(new TREP(4, ptr - 2));
                            }
                            Read_7604(data, fileContents, ref ptr);
                            break;
                        case "7605":
                            if (!TREPs.Contains(5))
                            {
                                TREPs.Add(new TREP(5, ptr - 2));
                            }
                            Read_7605(data, fileContents, ref ptr);
                            break;
                        case "7611":
                            if (!TREPs.Contains(17))
                            {
                                TREPs.Add(new TREP(17, ptr - 2));
                            }
                            Read_7611(data, fileContents, ref ptr);
                            // 7611, 7612 and 7613 are parsed, and each also marks the download as
                            // technical.
                            this.Technical = true;
                            break;
                        case "7612":
                            if (!TREPs.Contains(18))
                            {
                                TREPs.Add(new TREP(18, ptr - 2));
                            }
                            Read_7612(data, fileContents, ref ptr);
                            this.Technical = true;
                            break;
                        case "7613":
                            if (!TREPs.Contains(19))
                            {
                                TREPs.Add(new TREP(19, ptr - 2));
                            }
                            Read_7613(data, fileContents, ref ptr);
                            this.Technical = true;
                            break;
                        case "7614":
                            if (!TREPs.Contains(20))
                            {
                                TREPs.Add(new TREP(20, ptr - 2));
                            }
                            // 7614 is recorded with its offset, but its contents are not parsed;
                            // moving the pointer to the end stops the walk.
                            ptr = data.Length;
                            this.Technical = true;
                            break;
                        default:
                            // Any unlisted tag stops the walk. A 76xx tag is still recorded and
                            // marks the download technical, while any other tag is left out.
                            if (tag.Substring(0, 2) == "76")
                            {
                                // The low byte is parsed as hex, so tag 7606 gives index 6 and
                                // 761A gives 26.
                                int trepIndex = Convert.ToInt32(tag.Substring(2, 2), 16);
                                if (!TREPs.Contains(trepIndex))
                                {
                                    TREPs.Add(new TREP(trepIndex, ptr - 2));
                                }
                                this.Technical = true;
                            }
                            ptr = data.Length;
                            break;
                    }
                }
                FileParseException = null;
                IsFileParseSuccessful = true;
            }
            catch (Exception e)
            {
                // Any failure is wrapped rather than rethrown, and entries added before the
                // failure stay in fileContents.
                ApplicationException innerEx = new ApplicationException(String.Format(Properties.Resources.VehicleUnitParseException, e.GetType().Name, tag), e);
                FileParseException = new ReadFileException(Properties.Resources.VehicleUnitReadFileException, innerEx);
                IsFileParseSuccessful = false;
            }

            // A closing entry keyed 0 with the data length is added after the walk, whether or not
            // the walk succeeded, and it appears in the header's offset table.
            TREPs.Add(new TREP(0, data.Length));


            return fileContents;
        }

        /// <summary>
        /// Reads the 7601 block: fixed-size entries read at ptr, plus two counted lists whose
        /// one-byte count precedes their records. The pointer ends just past the 128-byte
        /// signature. Entry order must match the data, since each read starts where the previous
        /// one ended.
        /// </summary>
        private void Read_7601(Byte[] data, FileContents fileContents, ref Int32 ptr)
        {
            FileContent fc;

            //7601 - MemberStateCertificate
            fc = new FileContent("7601", "MemberStateCertificate", 194);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7601 - VUCertificate
            fc = new FileContent("7601", "VUCertificate", 194);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7601 - VehicleIdentification
            fc = new FileContent("7601", "VehicleIdentification", 32);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7601 - CurrentDateTime
            fc = new FileContent("7601", "CurrentDateTime", 4);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7601 - VUDownloadablePeriod
            fc = new FileContent("7601", "VUDownloadablePeriod", 8);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7601 - CardSlotsStatus
            fc = new FileContent("7601", "CardSlotsStatus", 1);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7601 - VUDownloadActivityData
            fc = new FileContent("7601", "VUDownloadActivityData", 58);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7601 - VUCompanyLocksData
            fc = new FileContent("7601", "VUCompanyLocksData", (int)ByteArray.ToUInt8(data, ptr), 98);
            // A count byte of 2 means 2 × 98 = 196 bytes of records follow it, so ptr advances
            // 197. A count of 0 stores an empty slice and advances by 1.
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7601 - VUControlActivityData
            fc = new FileContent("7601", "VUControlActivityData", (int)ByteArray.ToUInt8(data, ptr), 31);
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7601 - Signature
            fc = new FileContent("7601", "Signature", 128);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);
        }

        /// <summary>
        /// Reads one 7602 block and stores all its entries under occurrence, keeping each day's
        /// entries apart from other 7602 blocks. The counted lists use two-byte counts, except the
        /// place list.
        /// </summary>
        private void Read_7602(Byte[] data, FileContents fileContents, ref Int32 ptr, int occurrence)
        {
            FileContent fc;

            //7602 - DayOfActivity
            fc = new FileContent("7602", "DayOfActivity", occurrence, 1, 7); // Minimum of 1 record, but all the code assumes just 1 !!!!
            // The day entry is 7 bytes, which DayOfActivityRecord decodes as a 4-byte time and a
            // 3-byte odometer value.
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7602 - VUCardIWData
            fc = new FileContent("7602", "VUCardIWData", occurrence, (int)ByteArray.ToUInt16(data, ptr), 129);
            // A two-byte count is followed by 129-byte records; a count of 3 reads 387 bytes after
            // the count and advances ptr by 389.
            fc.contents = ByteArray.Subbyte(data, ptr + 2, fc.noOfRecords * fc.fileLength);
            ptr += 2 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7602 - VUActivityDailyData
            fc = new FileContent("7602", "VUActivityDailyData", occurrence, (int)ByteArray.ToUInt16(data, ptr), 2);
            // Daily activity records are 2 bytes each, so 10 records take 20 bytes after the
            // count.
            fc.contents = ByteArray.Subbyte(data, ptr + 2, fc.noOfRecords * fc.fileLength);
            ptr += 2 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7602 - VUPlaceDailyWorkPeriodData
            fc = new FileContent("7602", "VUPlaceDailyWorkPeriodData", occurrence, (int)ByteArray.ToUInt8(data, ptr), 28);
            // This is the only list in the block with a one-byte count.
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7602 - VUSpecificConditionData
            fc = new FileContent("7602", "VUSpecificConditionData", occurrence, (int)ByteArray.ToUInt16(data, ptr), 5);
            fc.contents = ByteArray.Subbyte(data, ptr + 2, fc.noOfRecords * fc.fileLength);
            ptr += 2 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7602 - Signature
            fc = new FileContent("7602", "Signature", occurrence, 1, 128); // 1 Record Minimum but all the code assumes only 1
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);
        }

        /// <summary>
        /// Reads the 7603 block: four counted lists of 82-, 83-, 31- and 98-byte records with
        /// one-byte counts, one fixed 9-byte entry between them, then the signature.
        /// </summary>
        private void Read_7603(Byte[] data, FileContents fileContents, ref Int32 ptr)
        {
            FileContent fc;

            //7603 - VUFaultData
            fc = new FileContent("7603", "VUFaultData", (int)ByteArray.ToUInt8(data, ptr), 82);
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7603 - VUEventData
            fc = new FileContent("7603", "VUEventData", (int)ByteArray.ToUInt8(data, ptr), 83);
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7603 - VUOverSpeedingControlData
            fc = new FileContent("7603", "VUOverSpeedingControlData", 9);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7603 - VUOverSpeedingEventData
            fc = new FileContent("7603", "VUOverSpeedingEventData", (int)ByteArray.ToUInt8(data, ptr), 31);
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7603 - VUTimeAdjustmentData
            fc = new FileContent("7603", "VUTimeAdjustmentData", (int)ByteArray.ToUInt8(data, ptr), 98);
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7603 - Signature
            fc = new FileContent("7603", "Signature", 128);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);
        }

        /// <summary>
        /// Reads the 7604 block: a list of 64-byte records with a two-byte count, then the
        /// signature; a count of 100 reads 6400 bytes and advances ptr by 6402.
        /// </summary>
        private void Read_7604(Byte[] data, FileContents fileContents, ref Int32 ptr)
        {
            FileContent fc;

            //7604 - VUDetailedSpeedData
            fc = new FileContent("7604", "VUDetailedSpeedData", (int)ByteArray.ToUInt16(data, ptr), 64);
            fc.contents = ByteArray.Subbyte(data, ptr + 2, fc.noOfRecords * fc.fileLength);
            ptr += 2 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7604 - Signature
            fc = new FileContent("7604", "Signature", 128);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);
        }

        /// <summary>
        /// Reads the 7605 block: the 116-byte identification and 20-byte sensor entries, then the
        /// calibration list with a one-byte count of 167-byte records, then the signature.
        /// </summary>
        private void Read_7605(Byte[] data, FileContents fileContents, ref Int32 ptr)
        {
            FileContent fc;

            //7605 - VUIdentification
            fc = new FileContent("7605", "VUIdentification", 116);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7605 - SensorPaired
            fc = new FileContent("7605", "SensorPaired", 20);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7605 - VUCalibrationData
            fc = new FileContent("7605", "VUCalibrationData", (int)ByteArray.ToUInt8(data, ptr), 167);
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);

            //7605 - Signature
            fc = new FileContent("7605", "Signature", 128);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);
        }

        /// <summary>
        /// Reads the 7611 block as two entries that share one name and differ by occurrence.
        /// Occurrence 1 is a fixed 16-byte part, and occurrence 2 is a list with a one-byte count
        /// of 58-byte records.
        /// </summary>
        private void Read_7611(Byte[] data, FileContents fileContents, ref Int32 ptr)
        {
            FileContent fc;

            //7611 - VUVDOAdditionalData
            fc = new FileContent("7611", "VUVDOAdditionalData", 1, 1, 16);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7611 - VUVDOAdditionalData
            fc = new FileContent("7611", "VUVDOAdditionalData", 2, (int)ByteArray.ToUInt8(data, ptr), 58);
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);
        }

        /// <summary>
        /// Reads the 7612 block as a single list: a one-byte count of 485-byte records.
        /// </summary>
        private void Read_7612(Byte[] data, FileContents fileContents, ref Int32 ptr)
        {
            FileContent fc;

            //7612 - VUVDOAdditionalSpeedData
            fc = new FileContent("7612", "VUVDOAdditionalSpeedData", (int)ByteArray.ToUInt8(data, ptr), 485);
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);
        }

        /// <summary>
        /// Same shape as Read_7611, but with a 31-byte fixed part stored as occurrence 1 and the
        /// counted 58-byte list as occurrence 2.
        /// </summary>
        private void Read_7613(Byte[] data, FileContents fileContents, ref Int32 ptr)
        {
            FileContent fc;

            //7613 - VUVDOAdditionalData
            fc = new FileContent("7613", "VUVDOAdditionalData", 1, 1, 31);
            fc.contents = ByteArray.Subbyte(data, ptr, fc.fileLength);
            ptr += fc.fileLength;
            fileContents.Add(fc);

            //7613 - VUVDOAdditionalData
            fc = new FileContent("7613", "VUVDOAdditionalData", 2, (int)ByteArray.ToUInt8(data, ptr), 58);
            fc.contents = ByteArray.Subbyte(data, ptr + 1, fc.noOfRecords * fc.fileLength);
            ptr += 1 + (fc.noOfRecords * fc.fileLength);
            fileContents.Add(fc);
        }
    }
}
