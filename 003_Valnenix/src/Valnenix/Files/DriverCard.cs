using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Valnenix.System;

namespace Valnenix.Files
{
    /// <summary>
    /// Represents a driver card as a C1B or DDD file
    /// </summary>
    public class DriverCard
    {
        /// <summary>
        /// Card files keyed by file ID and occurrence; filled once by ReadFile.
        /// </summary>
        private FileContents fileContents;

        /// <summary>
        /// Record collections are built on first access and cached.
        /// </summary>
        private ActivityDailyRecordCollection driverActivity;
        private EventRecordCollection eventRecords;
        private FaultRecordCollection faultRecords;
        private VehiclesUsedRecordCollection vehiclesUsed;

        /// <summary>
        /// Internal constructor, used by the ObveRix.Valnenix.Files object
        /// </summary>
        /// <param name="filename">the filename of the file to read</param>
        internal DriverCard(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int fileSize = (int)fs.Length;
                BinaryReader br = new BinaryReader(fs);
                byte[] file = br.ReadBytes(fileSize);
                br.Close();

                // ReadFile does not throw. Failures are reported through FileParseException and
                // IsFileParseSuccessful, and entries read before the failure stay available.
                fileContents = ReadFile(file);
            }
        }

        /// <summary>
        /// Internal constructor, used by the ObveRix.Valnenix.Files object
        /// </summary>
        /// <param name="file">the contents of the file to use</param>
        internal DriverCard(byte[] file)
        {
            fileContents = ReadFile(file);
        }

        /// <summary>
        /// Gets the Application Identification of the driver card
        /// </summary>
        public DriverCardApplicationIdentification ApplicationIdentification
        {
            get
            {
                // A missing file yields a default-constructed object rather than null.
                FileContent fc = fileContents["0501", 0];
                if (fc == null) return new DriverCardApplicationIdentification();
                return new DriverCardApplicationIdentification(fc.contents);
            }
        }

        /// <summary>
        /// Gets the Card Identification of the driver card
        /// </summary>
        public CardIdentification CardIdentification
        {
            get
            {
                FileContent fc = fileContents["0520", 0];
                if (fc == null) return new CardIdentification();
                // File 0520 holds card identification in bytes 0-64 and card holder identification
                // in bytes 65-142.
                return new CardIdentification(fc.contents.Subbyte(0, 65));
            }
        }

        /// <summary>
        /// Gets the Card Holder Identification of the driver card
        /// </summary>
        public DriverCardHolderIdentification CardHolderIdentification
        {
            get
            {
                FileContent fc = fileContents["0520", 0];
                if (fc == null) return new DriverCardHolderIdentification();

                return new DriverCardHolderIdentification(fc.contents.Subbyte(65, 143 - 65));
            }
        }

        /// <summary>
        /// Gets the Activity Data of the driver card
        /// </summary>
        public ActivityDailyRecordCollection ActivityDailyRecords
        {
            get
            {
                FileContent fc = fileContents["0504", 0];
                // Unlike the identification properties, a missing 0504 file yields null.
                if (fc == null) return null;

                if (driverActivity == null)
                {
                    ByteArray data = new ByteArray(fc.contents);
                    // The first four bytes are two 2-byte pointers into the cyclic record buffer
                    // that follows.
                    int oldestPointer = (int)data.ToUInt32(0, 2);
                    int newestPointer = (int)data.ToUInt32(2, 2);
                    int structLength = ApplicationIdentification.activityStructureLength;

                    ByteArray records = new ByteArray(data.Subbyte(4, structLength));

                    // re-order the actvity records
                    if (oldestPointer > 0)
                    {
                        // Rotates the cyclic buffer so the oldest record starts at offset 0, and
                        // shifts the newest pointer to match. For example, with length 1000,
                        // oldest 600 and newest 200, newest becomes (200 - 600 + 1000) % 1000 =
                        // 600.
                        records = new ByteArray(ByteArray.Concat(records.Subbyte(oldestPointer, structLength - oldestPointer), records.Subbyte(0, oldestPointer)));
                        newestPointer = (newestPointer - oldestPointer + structLength) % structLength;
                        oldestPointer = 0;
                    }
                    driverActivity = new ActivityDailyRecordCollection(oldestPointer, newestPointer, records.ToBytes());
                }
                return driverActivity;
            }
        }

        /// <summary>
        /// Gets the DrivingLicenceInformation
        /// </summary>
        public DrivingLicenceInfo DrivingLicenceInfo
        {
            get
            {
                FileContent fc = fileContents["0521", 0];
                if (fc == null) return new DrivingLicenceInfo();
                return new DrivingLicenceInfo(fc.contents);
            }
        }

        /// <summary>
        /// Gets the event records collection
        /// </summary>
        public EventRecordCollection EventRecords
        {
            get
            {
                FileContent fc = fileContents["0502", 0];
                if (fc == null) return null;
                if (eventRecords == null)
                {
                    eventRecords = new EventRecordCollection(fc.contents);
                }
                return eventRecords;
            }
        }

        /// <summary>
        /// Gets the fault records collection
        /// </summary>
        public FaultRecordCollection FaultRecords
        {
            get
            {
                FileContent fc = fileContents["0503", 0];
                if (fc == null) return null;
                if (faultRecords == null)
                {
                    faultRecords = new FaultRecordCollection(fc.contents);
                }
                return faultRecords;
            }
        }

        /// <summary>
        /// Gets the vehicles used collection for the driver card
        /// </summary>
        public VehiclesUsedRecordCollection VehiclesUsedRecords
        {
            get
            {
                FileContent fc = fileContents["0505", 0];
                if (fc == null) return null;
                if (vehiclesUsed == null)
                {
                    vehiclesUsed = new VehiclesUsedRecordCollection(fc.contents);
                }
                return vehiclesUsed;
            }
        }

        /// <summary>
        /// Gets the datetime of the most recent activity on the activity collection
        /// </summary>
        /// <returns>the last activity datetime</returns>
        public TimeReal LastActivity
        {
            get
            {
                // Latest of the newest record's date and its activity change times; MinValue when
                // there is no activity data.
                ActivityDailyRecordCollection activities = this.ActivityDailyRecords;
                if (activities == null) return TimeReal.MinValue;
                ActivityDailyRecord latestRecord = activities.Newest;
                if (latestRecord == null) return TimeReal.MinValue;
                if (latestRecord.ActivityChangeInfos.Count == 0) return latestRecord.activityRecordDate;
                TimeReal latestTime = latestRecord.activityRecordDate;
                foreach (ActivityChangeInfo entry in latestRecord.ActivityChangeInfos)
                {
                    if (entry.time > latestTime) latestTime = entry.time;
                }
                return latestTime;
            }
        }

        /// <summary>
        /// Tries can get the 64 byte DEG File Header as a byte array
        /// </summary>
        /// <returns>byte array containing the header data</returns>
        public byte[] GetDeviceFileHeader()
        {
            // Falls back to the card validity begin date when there is no activity to date the
            // header.
            return GetDeviceFileHeader(this.ChangeNull(this.LastActivity, this.CardIdentification.cardValidityBegin));
        }

        /// <summary>
        /// Gets the 64 byte DEG File Header as a byte array
        /// </summary>
        /// <param name="downloadDate">Download Date entry for the byte array</param>
        /// <returns>byte array containing the header data</returns>
        public byte[] GetDeviceFileHeader(TimeReal downloadDate)
        {
            Encoding iso_8859_1 = Encoding.GetEncoding("iso-8859-1");
            // Layout: bytes 0-3 are the download date, bytes 4 onward the licence number (or the
            // card number when there is none), and a 40-byte name field starts at byte 20.
            ByteArray downloadHeader = new ByteArray(60);

            downloadHeader.SetRange(0, ByteArray.FromTimeReal(downloadDate));
            downloadHeader.SetRange(4, iso_8859_1.GetBytes(this.ChangeNull(this.DrivingLicenceInfo.drivingLicenceNumber, this.CardIdentification.cardNumber.ToString())));
            downloadHeader.SetRange(20, 40, iso_8859_1.GetBytes(this.CardHolderIdentification.cardHolderSurname.TrimEnd() + " " + this.CardHolderIdentification.cardHolderFirstNames.TrimEnd()));

            return downloadHeader.ToBytes();
        }

        /// <summary>
        /// Get the filename to use for saving the device file
        /// </summary>
        /// <param name="downloadDate">the download date to use</param>
        /// <param name="namingConvention">the naming convention to use, from the camstar configuration</param>
        /// <returns>the filename to use</returns>
        public string GetFilename(DateTime downloadDate, int namingConvention)
        {
            List<string> data = new List<string>();
            switch (namingConvention)
            {
                // C_yyyyMMdd_HHmm_<first initial>_<surname>_<card number>.ddd
                case 0:
                    data.Add("C");
                    data.Add(downloadDate.ToString("yyyyMMdd"));
                    data.Add(downloadDate.ToString("HHmm"));
                    // Throws if the card holder's first names are empty.
                    data.Add(this.CardHolderIdentification.cardHolderFirstNames.Substring(0,1));
                    data.Add(this.CardHolderIdentification.cardHolderSurname.TrimEnd());
                    data.Add(this.CardIdentification.cardNumber.ToString());
                    return String.Join("_", data.ToArray()) + ".ddd";

                // <nation><card number>yyMMddHHmm.c1b
                case 1:
                    data.Add(NationAlpha.GetNationAlpha(this.CardIdentification.cardIssuingMemberState, '_'));
                    data.Add(this.CardIdentification.cardNumber.ToString());
                    data.Add(downloadDate.ToString("yyMMddHHmm"));
                    return String.Join("", data.ToArray()) + ".c1b";

                // C_<card number>_<nation>_yyyyMMdd_HHmm.tgd
                case 2:
                    data.Add("C");
                    data.Add(this.CardIdentification.cardNumber.ToString());
                    data.Add(NationAlpha.GetNationAlpha(this.CardIdentification.cardIssuingMemberState));
                    data.Add(downloadDate.ToString("yyyyMMdd_HHmm"));
                    return String.Join("_", data.ToArray()) + ".tgd";
                // An unknown convention returns null rather than a name.
                default:
                    // invalid naming convention
                    return null;
            }
        }

        /// <summary>
        /// Gets the exception that occurred when the file was read from disk
        /// if there was an error
        /// </summary>
        public Exception FileParseException { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the file was read from disk
        /// successfully or not
        /// </summary>
        public bool IsFileParseSuccessful { get; private set; }

        /// <summary>
        /// MinValue stands for "no value" here.
        /// </summary>
        private TimeReal ChangeNull(TimeReal value, TimeReal alternative) 
        { 
            return value == TimeReal.MinValue ? alternative : value ; 
        }

        private string ChangeNull(string value, string alternative)
        {
            return String.IsNullOrEmpty(value) ? alternative : value;
        }


        private FileContents ReadFile(byte[] data)
        {
            FileContents retval = new FileContents();

            // Declared outside the try so the error message can name the entry being read when
            // parsing fails.
            string fileID = "";
            int fileOccurrence = 0;

            try
            {
                int p = 0;
                // Each entry has a 2-byte ID, a 1-byte occurrence, a 2-byte length and then its
                // contents. For example, a 100-byte entry advances p by 105. Truncated data ends
                // up in the catch.
                while (p < data.Length)
                {
                    fileID = data.ToHexString(p, 2);
                    fileOccurrence = data.ToUInt8(p + 2);
                    FileContent fc = new FileContent(fileID, fileOccurrence, (int)data.ToUInt16(p + 3));
                    fc.contents = data.Subbyte(p + 5, fc.fileLength);
                    // NameObjectCollectionBase allows duplicate keys, but lookups by key return
                    // only the first entry added.
                    retval.Add(fc);
                    p += 5 + fc.fileLength;
                }
                this.FileParseException = null;
                this.IsFileParseSuccessful = true;
            }
            catch (Exception ex)
            {
                Exception iex = new ApplicationException(String.Format(Files.Properties.Resources.DriverCardParseException, fileID, fileOccurrence), ex);
                this.FileParseException = new ReadFileException(Valnenix.Files.Properties.Resources.DriverCardReadFileException, iex);
                this.IsFileParseSuccessful = false;
            }
            return retval;
        }

    }
}
