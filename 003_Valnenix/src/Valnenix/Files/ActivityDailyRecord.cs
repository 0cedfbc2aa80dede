/*
 * Parses one daily activity record, which is a 12-byte header followed by two-byte activity change
 * entries; ActivityChangeInfos decodes those entries on each read.
 */
using Valnenix.System;

namespace Valnenix.Files
{
    /// <summary>
    /// See Appendix 2: Data Dictionary - 2.2.6.4 CardActivityRecord
    /// </summary>
    public class ActivityDailyRecord
    {
        public int activityPreviousRecordLength;
        public int activityRecordLength;
        public TimeReal activityRecordDate;
        public string activityDailyPresenceCounter;
        public int activityDayDistance;
        private byte[] activityChangeInfo;

        internal ActivityDailyRecord()
        {
        }

        internal ActivityDailyRecord(byte[] data)
        {
            // Header layout: previous record length at 0, this record's length at 2, the date at 4
            // with its time of day dropped by .Date, a two-byte BCD presence counter at 8, and the
            // distance at 10.
            activityPreviousRecordLength = (int)ByteArray.ToUInt16(data, 0);
            activityRecordLength = (int)ByteArray.ToUInt16(data, 2);
            activityRecordDate = ByteArray.ToTimeReal(data, 4).Date;
            activityDailyPresenceCounter = ByteArray.ToBCDString(data, 8, 2);
            activityDayDistance = (int)ByteArray.ToUInt16(data, 10);
            activityChangeInfo = ByteArray.Subbyte(data, 12, data.Length - 12);
        }

        public ActivityChangeInfoCollection ActivityChangeInfos
        {
            get
            {
                // The record length includes the 12-byte header, so a length of 20 yields (20 -
                // 12) / 2 = 4 entries. A new collection is built on every read and uses the card
                // reading of the driving-status bit.
                return new ActivityChangeInfoCollection((activityRecordLength - 12) / 2, activityRecordDate, activityChangeInfo);
            }
        }
    }
}
