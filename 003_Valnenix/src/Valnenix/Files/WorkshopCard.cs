using Valnenix.System;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valnenix.Files
{
    /// <summary>
    /// Represents a workshop card file format.
    /// </summary>
    public class WorkshopCard
    {
        private FileContents fileContents;
        /// <summary>
        /// Parsed record collections are cached in these fields on first access. Identity
        /// properties are not cached and are parsed again on every call.
        /// </summary>
        private ActivityDailyRecordCollection driverActivity;
        private CalibrationRecordCollection calibrationRecords;
        private EventRecordCollection eventRecords;
        private FaultRecordCollection faultRecords;
        private VehiclesUsedRecordCollection vehiclesUsed;

        /// <summary>
        /// Reads a workshop card file.
        /// </summary>
        /// <param name="filename">Path of a complete workshop card file</param>
        internal WorkshopCard(string filename)
        {
            // FileShare.Read lets other readers keep the file open. The whole file is loaded into
            // memory before parsing.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int fileSize = (int)fs.Length;          // get file length
                BinaryReader br = new BinaryReader(fs); // Open binary reader
                byte[] data = br.ReadBytes(fileSize);   // read complete file
                br.Close();                             // close binary reader
                // Parse errors are not thrown here. Check IsFileParseSuccessful and
                // FileParseException.
                fileContents = ReadFile(data);          // read workshop card file
            }
        }

        /// <summary>
        /// Reads a workshop card file.
        /// </summary>
        /// <param name="file">A byte array containing a complete workshop card file</param>
        internal WorkshopCard(byte[] file)
        {          
            fileContents = ReadFile(file);          // read workshop card file
        }

        /// <summary>
        /// Gets the application identification file.
        /// </summary>
        public WorkshopCardApplicationIdentification ApplicationIdentification
        {
            get
            {
                // Null means no file with ID 0501 and sequence 0 was read. An empty object is
                // returned instead of null, and a new one is built on every access.
                FileContent tempFileContent = fileContents["0501", 0];
                if (tempFileContent == null)
                {
                    return new WorkshopCardApplicationIdentification();
                }
                else
                {
                    return new WorkshopCardApplicationIdentification(tempFileContent.contents);
                }
            }
        }

        /// <summary>
        /// Gets the card identification.
        /// </summary>
        public CardIdentification CardIdentification
        {
            get
            {
                FileContent tempFileContent = fileContents["0520", 0];
                if (tempFileContent == null)
                {
                    return new CardIdentification();
                }
                else
                {
                    // Identification and holder identity share file 0520. Identification takes 65
                    // bytes from offset 0, and the holder part takes 146 bytes from offset 65.
                    return new CardIdentification(ByteArray.Subbyte(tempFileContent.contents, 0, 65));
                }
            }
        }

        /// <summary>
        /// Gets the card holder identity.
        /// </summary>
        public WorkshopCardHolderIdentification CardHolderIdentification
        {
            get
            {
                FileContent tempFileContent = fileContents["0520", 0];
                if (tempFileContent == null)
                {
                    return new WorkshopCardHolderIdentification();
                }
                else
                {
                    return new WorkshopCardHolderIdentification(ByteArray.Subbyte(tempFileContent.contents, 65, 146));
                }
            }
        }

        /// <summary>
        /// Gets the activity daily records.
        /// </summary>
        public ActivityDailyRecordCollection ActivityDailyRecords
        {
            get
            {
                // Unlike the identity properties, a missing file gives null here, not an empty
                // object.
                FileContent tempFileContent = fileContents["0504", 0];
                if (tempFileContent == null)
                {
                    return null;
                }
                else
                {
                    if (driverActivity == null)
                    {
                        ByteArray contents = new ByteArray(tempFileContent.contents);
                        // Header is a 2-byte oldest pointer and a 2-byte newest pointer, followed
                        // by a cyclic buffer of activityStructureLength bytes starting at offset
                        // 4.
                        int oldestPointer = (int)contents.ToUInt32(0, 2);
                        int newestPointer = (int)contents.ToUInt32(2, 2);
                        int structureLength = ApplicationIdentification.activityStructureLength;
                        ByteArray activityRecords = new ByteArray(contents.Subbyte(4, structureLength));
                        // Rotating the buffer lets the collection treat it as linear. With length
                        // 100, oldest 30 and newest 10, bytes 30..99 come first, then 0..29, and
                        // newest becomes (10 - 30 + 100) % 100 = 80.
                        if (oldestPointer > 0)
                        {
                            // wrap array so that oldest record comes first
                            activityRecords = new ByteArray(ByteArray.Concat(activityRecords.Subbyte(oldestPointer, structureLength - oldestPointer), activityRecords.Subbyte(0, oldestPointer)));
                            // Adding structureLength before the modulo keeps the result non-negative
                            // when newest lies before oldest.
                            newestPointer = (newestPointer - oldestPointer + structureLength) % structureLength;
                            oldestPointer = 0;
                        }
                        driverActivity = new ActivityDailyRecordCollection(
                            oldestPointer,
                            newestPointer,
                            activityRecords.ToBytes()
                        );
                    }
                    return driverActivity;
                }
            }
        }

        /// <summary>
        /// Gets the calibration records.
        /// </summary>
        public CalibrationRecordCollection CalibrationRecords
        {
            get
            {
                // read calibration records
                FileContent tempFileContent = fileContents["050A", 0];
                if (tempFileContent == null)
                {
                    return null;
                }
                else
                {
                    if (calibrationRecords == null)
                    {
                        ByteArray contents = new ByteArray(tempFileContent.contents);
                        // This header differs from the activity file: a 2-byte calibration total
                        // and a 1-byte newest pointer, so records start at offset 3 and run to the
                        // end.
                        int totalNumber = (int)contents.ToUInt32(0, 2);
                        int newestPointer = (int)contents.ToUInt32(2, 1);
                        calibrationRecords = new CalibrationRecordCollection(
                            totalNumber,
                            newestPointer,
                            contents.Subbyte(3, contents.Length - 3)
                        );
                    }
                    return calibrationRecords;
                }
            }
        }

        /// <summary>
        /// Gets the event records.
        /// </summary>
        public EventRecordCollection EventRecords
        {
            get
            {
                FileContent tempFileContent = fileContents["0502", 0];
                if (tempFileContent == null)
                {
                    return null;
                }
                else
                {
                    if (eventRecords == null)
                    {
                        eventRecords = new EventRecordCollection(tempFileContent.contents);
                    }
                    return eventRecords;
                }
            }
        }

        /// <summary>
        /// Gets the fault records.
        /// </summary>
        public FaultRecordCollection FaultRecords
        {
            get
            {
                FileContent tempFileContent = fileContents["0503", 0];
                if (tempFileContent == null)
                {
                    return null;
                }
                else
                {
                    if (faultRecords == null)
                    {
                        faultRecords = new FaultRecordCollection(tempFileContent.contents);
                    }
                    return faultRecords;
                }                
            }
        }

        /// <summary>
        /// Gets vehicles used records.
        /// </summary>
        public VehiclesUsedRecordCollection VehiclesUsedRecords
        {
            get
            {
                FileContent tempFileContent = fileContents["0505", 0];
                if (tempFileContent == null)
                {
                    return null;
                }
                else
                {
                    if (vehiclesUsed == null)
                    {
                        vehiclesUsed = new VehiclesUsedRecordCollection(tempFileContent.contents);
                    }
                    return vehiclesUsed;
                }
            }
        }

        /// <summary>
        /// Gets the date of the last driver activity on the card.
        /// </summary>
        public TimeReal LastActivity
        {
            get
            {
                // Returns the latest of the newest day's date and its activity change times. If
                // there is no activity file or no day record, it returns TimeReal.MinValue.
                ActivityDailyRecordCollection activities = ActivityDailyRecords;
                if (activities == null) return TimeReal.MinValue;
                ActivityDailyRecord dayActivity = activities.Newest;
                if (dayActivity == null)
                {
                    return TimeReal.MinValue;
                }
                else
                {
                    if (dayActivity.ActivityChangeInfos.Count == 0)
                    {
                        // day record with no activities.
                        return dayActivity.activityRecordDate;
                    }
                    else
                    {
                        TimeReal lastActivityTime = dayActivity.activityRecordDate;
                        foreach (ActivityChangeInfo item in dayActivity.ActivityChangeInfos)
                        {
                            if (item.time > lastActivityTime)
                            {
                                lastActivityTime = item.time;
                            }
                        }
                        return lastActivityTime;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current exception.
        /// </summary>
        public Exception FileParseException { get; private set; }

        /// <summary>
        /// Gets a value indicating whether file parsing was successful.
        /// </summary>
        public bool IsFileParseSuccessful { get; private set; }

        /// <summary>
        /// Gets a file header for DDD files on card.
        /// </summary>
        /// <returns>Array containing file header</returns>
        public byte[] GetDeviceFileHeader()
        {
            // Uses the later of card validity start and last activity, so a card with no activity
            // gets its validity start.
            TimeReal downloadDate = CardIdentification.cardValidityBegin;
            TimeReal lastActivity = LastActivity;
            if (lastActivity > downloadDate)
            {
                downloadDate = lastActivity;
            }
            return GetDeviceFileHeader(downloadDate);
        }

        /// <summary>
        /// Gets a file header for DDD files on card.
        /// </summary>
        /// <param name="downloadDate">Download date</param>
        /// <returns>Array containing file header</returns>
        public byte[] GetDeviceFileHeader(TimeReal downloadDate)
        {
            Encoding codepage = Encoding.GetEncoding("iso-8859-1");
            // Layout is 60 bytes: date at 0, card number in bytes 4 to 19, and holder name from 20
            // within 40 bytes. ISO-8859-1 gives one byte per character.
            ByteArray header = new ByteArray(60);
            header.SetRange(0, ByteArray.FromTimeReal(downloadDate));
            header.SetRange(4, codepage.GetBytes(this.CardIdentification.cardNumber.ToString()));
            // Name is written as surname, a space, then first names, each without trailing spaces.
            header.SetRange(20, 40, codepage.GetBytes(
                CardHolderIdentification.cardHolderSurname.TrimEnd() + " " + CardHolderIdentification.cardHolderFirstNames.TrimEnd())
                );
            return header.ToBytes();
        }

        /// <summary>
        /// Gets a filename for this file.
        /// </summary>
        /// <param name="downloadDate">Download date</param>
        /// <param name="namingConvention">Naming convention</param>
        /// <returns>Filename</returns>
        public string GetFilename(DateTime downloadDate, int namingConvention)
        {
            List<string> name = new List<string>();

            switch (namingConvention)
            {
                case 0:
                    // SRD Naming convention
                    name.Add("W");
                    name.Add(downloadDate.ToString("yyyyMMdd"));
                    name.Add(downloadDate.ToString("HHmm"));
                    // Needs a non-empty first name, because Substring(0, 1) throws on an empty
                    // one.
                    name.Add(CardHolderIdentification.cardHolderFirstNames.Substring(0, 1));
                    name.Add(CardHolderIdentification.cardHolderSurname.TrimEnd());
                    name.Add(CardIdentification.cardNumber.ToString());
                    // Gives W_yyyyMMdd_HHmm_initial_surname_cardnumber.ddd.
                    return string.Join("_", name.ToArray()) + ".ddd";

                case 1:
                    // Tachoreader / Baston naming convention
                    name.Add(NationAlpha.GetNationAlpha(CardIdentification.cardIssuingMemberState, '_'));
                    name.Add(CardIdentification.cardNumber.ToString());
                    name.Add(downloadDate.ToString("yyMMddHHmm"));
                    // Gives nation, card number and yyMMddHHmm joined with no separator, plus
                    // .w1b.
                    return string.Join("", name.ToArray()) + ".w1b";

                case 2:
                    // Digifleet naming convention
                    name.Add("W");
                    name.Add(CardIdentification.cardNumber.ToString());
                    name.Add(NationAlpha.GetNationAlpha(CardIdentification.cardIssuingMemberState));
                    name.Add(downloadDate.ToString("yyyyMMdd_HHmm"));
                    // Gives W_cardnumber_nation_yyyyMMdd_HHmm.tgd. The date part carries its own
                    // underscore.
                    return string.Join("_", name.ToArray()) + ".tgd";

                default:
                    // Unknown conventions return null, so callers must check the result.
                    return null;
            }
        }

        /// <summary>
        /// Splits data into records, each a 2-byte ID, a 1-byte sequence, a 2-byte length, then the
        /// contents. Empty input gives no records and counts as success.
        /// </summary>
        private FileContents ReadFile(byte[] data)
        {
            FileContents tempFileContents = new FileContents();
            string fileID = "";
            int fileOccurrence = 0;
            try
            {
                int i = 0;
                while (i < data.Length)
                {
                    // Load record
                    fileID = ByteArray.ToHexString(data, i, 2);
                    fileOccurrence = ByteArray.ToUInt8(data, i + 2);
                    FileContent fc = new FileContent(
                        fileID,                             // ID of record                        
                        fileOccurrence,                     // file sequence ID                        
                        (int)ByteArray.ToUInt16(data, i + 3)// length of record
                        );
                    fc.contents = ByteArray.Subbyte(data, i + 5, fc.fileLength);
                    tempFileContents.Add(fc);
                    // The next record starts after 5 header bytes plus the contents: a length of
                    // 16 at offset 0 moves i to 21.
                    i += 5 + fc.fileLength;
                }
                
                FileParseException = null;
                IsFileParseSuccessful = true;
            }
            catch (Exception ex)
            {
                // Records read before the failure stay in the returned contents. The error is
                // stored, not rethrown.
                string descriptiveMsg = string.Format(Valnenix.Files.Properties.Resources.DriverCardParseException, fileID, fileOccurrence);
                ApplicationException innerEx = new ApplicationException(descriptiveMsg, ex);

                FileParseException = new ReadFileException(
                    Valnenix.Files.Properties.Resources.DriverCardReadFileException,
                    innerEx
                );
                IsFileParseSuccessful = false;
            }
            return tempFileContents;
        }
    }
}
