/*
 * Represents one day of activity from a vehicle unit download. The date and end odometer are
 * decoded at construction from the 7-byte day entry. The card records and the daily activity entry
 * are kept raw and decoded only when their properties are first read. Each lazily built collection
 * is then cached, so later reads return the same instance.
 */
using System;

using Valnenix.System;

namespace Valnenix.Files
{
    public class DayOfActivityRecord
    {
        FileContent fcCardIWDataRecords;
        FileContent fcActivityDailyData;
        CardIWDataRecordCollection cardIWDataRecords;
        ActivityChangeInfoCollection activityChangeInfo;

        public TimeReal Date;
        public UInt32 EndOdometer;

        /// <summary>
        /// Date is read as a TimeReal from bytes 0–3 and EndOdometer as a 24-bit value from bytes
        /// 4–6 of the day entry.
        /// </summary>
        internal DayOfActivityRecord(FileContent dayOfActivity, FileContent cardIWDataRecords, FileContent activityDailyData)
        {
            this.Date = ByteArray.ToTimeReal(dayOfActivity.contents, 0);
            this.EndOdometer = ByteArray.ToUInt24(dayOfActivity.contents, 4);
            this.fcCardIWDataRecords = cardIWDataRecords;
            this.fcActivityDailyData = activityDailyData;
        }

        public CardIWDataRecordCollection CardIWDataRecords
        {
            get
            {
                if (cardIWDataRecords == null)
                {
                    cardIWDataRecords = new CardIWDataRecordCollection();
                    for (int i = 0; i < fcCardIWDataRecords.noOfRecords; i++)
                    {
                        // Record i starts at i times the record length; with 129-byte records and
                        // noOfRecords 2, the slices are bytes 0–128 and 129–257.
                        cardIWDataRecords.Add(new CardIWDataRecord(ByteArray.Subbyte(fcCardIWDataRecords.contents, i * fcCardIWDataRecords.fileLength, fcCardIWDataRecords.fileLength)));
                    }
                }
                return cardIWDataRecords;
            }
        }

        public ActivityChangeInfoCollection ActivityChangeInfo
        {
            get
            {
                if (activityChangeInfo == null)
                {
                    activityChangeInfo = new ActivityChangeInfoCollection(fcActivityDailyData.noOfRecords, Date.Date, fcActivityDailyData.contents, true);
                }
                return activityChangeInfo;
            }
        }
    }
}
