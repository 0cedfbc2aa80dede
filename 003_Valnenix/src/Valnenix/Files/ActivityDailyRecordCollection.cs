/*
 * Reads daily activity records out of one byte buffer in which records sit back to back, each
 * carrying its own length at offset 2. The two pointers are byte offsets into that buffer. Oldest
 * and Newest each parse the record at one offset. ActivityDailyRecordEnumerator starts at the
 * oldest offset and steps forward by each record's length until it has returned the record at the
 * newest offset. Records are parsed on demand and never added to the base list, so the inherited
 * Count stays zero.
 */
using System;
using System.Collections;
using Valnenix.System;

namespace Valnenix.Files
{
    /// <summary>
    /// See Appendix 2: Data Dictionary - 2.2.6.4. CardActivityRecord
    /// </summary>
    public class ActivityDailyRecordCollection : CollectionBase
    {
        public int activityPointerOldestRecord;

        public int activityPointerNewestRecord;

        /// <summary>
        /// See Appendix 2: Data Dictionary - 2.2.6.4 CardActivityRecord
        /// </summary>
        public byte[] activityDailyRecords;


        internal ActivityDailyRecordCollection(int activityPointerOldestRecord, int activityPointerNewestRecord, byte[] activityDailyRecords)
        {
            this.activityPointerOldestRecord = activityPointerOldestRecord;
            this.activityPointerNewestRecord = activityPointerNewestRecord;
            this.activityDailyRecords = activityDailyRecords;
        }

        public new ActivityDailyRecordEnumerator GetEnumerator()
        {
            return new ActivityDailyRecordEnumerator(activityPointerOldestRecord, activityPointerNewestRecord, activityDailyRecords);
        }

        public ActivityDailyRecord Newest
        {
            get
            {
                return GetActivityDailyRecord(activityPointerNewestRecord);
            }
        }

        public ActivityDailyRecord Oldest
        {
            get
            {
                return GetActivityDailyRecord(activityPointerOldestRecord);
            }
        }

        /// <summary>
        /// Reads the two-byte length at pointer + 2 and slices that many bytes starting at pointer.
        /// A zero length marks an empty slot and yields null.
        /// </summary>
        private ActivityDailyRecord GetActivityDailyRecord(int pointer)
        {
            int length = (int)ByteArray.ToUInt16(activityDailyRecords, pointer + 2);
            if (length == 0)
            {
                return null;
            }
            else
            {
                return new ActivityDailyRecord(ByteArray.Subbyte(activityDailyRecords, pointer, length));
            }
        }
    }

    public class ActivityDailyRecordEnumerator : IEnumerator
    {
        private byte[] activityDailyRecords;
        private int current = -1;
        private int activityPointerNewestRecord = 0;
        private int activityPointerOldestRecord = 0;

        internal ActivityDailyRecordEnumerator(int activityPointerOldestRecord, int activityPointerNewestRecord, byte[] activityDailyRecords)
        {
            this.activityPointerOldestRecord = activityPointerOldestRecord;
            this.activityPointerNewestRecord = activityPointerNewestRecord;
            this.activityDailyRecords = activityDailyRecords;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public ActivityDailyRecord Current
        {
            get
            {
                // Only the not-started state throws. After MoveNext returns false, current still
                // holds the last offset reached, so that record is returned again.
                if (current == -1)
                {
                    throw new IndexOutOfRangeException("Enumerator not started.");
                }
                return GetActivityDailyRecord(current);
            }
        }

        /// <summary>
        /// Trace with oldest 0, newest 50 and record lengths 20 and 30: the first call moves to 0,
        /// the next two move to 20 and 50, and the fourth returns false because current equals the
        /// newest pointer, so three records are seen.
        /// </summary>
        public bool MoveNext()
        {
            if (current == activityPointerNewestRecord)
            {
                return false;
            }
            else if (current == -1)
            {
                // Before the first step, the walk ends with no records if the record at the very
                // start of the buffer has a zero length, or if the oldest offset leaves fewer than
                // four bytes before the buffer end.
                if (ByteArray.ToUInt16(activityDailyRecords, 2) == 0)
                {
                    return false;
                }
                else if (activityPointerOldestRecord < 0 || activityPointerOldestRecord + 4 > activityDailyRecords.Length)
                {
                    return false;
                }
                else
                {
                    current = activityPointerOldestRecord;
                }
            }
            else
            {
                // Each later step adds the current record's length. A zero length, or a next
                // offset that leaves fewer than four bytes before the buffer end, stops the walk,
                // so the offset only ever increases.
                int length = (int)ByteArray.ToUInt16(activityDailyRecords, current + 2);
                if (length == 0 || current + length + 4 > activityDailyRecords.Length)
                {
                    return false;
                }
                current += length;
            }
            return true;
        }

        public void Reset()
        {
            current = -1;
        }

        /// <summary>
        /// Slices the same way as the collection's helper and returns null for a zero length at
        /// pointer + 2.
        /// </summary>
        private ActivityDailyRecord GetActivityDailyRecord(int pointer)
        {
            int length = (int)ByteArray.ToUInt16(activityDailyRecords, pointer + 2);
            if (length == 0)
            {
                return null;
            }
            else
            {
                return new ActivityDailyRecord(ByteArray.Subbyte(activityDailyRecords, pointer, length));
            }
        }
    }
}
