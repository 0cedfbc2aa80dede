/*
 * Decodes two-byte activity change entries into ActivityChangeInfo values and holds them in a
 * typed list. ActivityChangeInfoCollection cuts its byte buffer into consecutive two-byte slices,
 * one for each record up to the given count. It hands each slice to the struct constructor
 * together with the day's date and a flag that chooses how bit 6 is read.
 * ActivityChangeInfoEnumerator then walks the list by position, copying out each element as
 * MoveNext reaches it.
 */
using System;
using Valnenix.System;
using System.Collections;

namespace Valnenix.Files
{
    public struct ActivityChangeInfo
    {
        public Slot slot;
        public DrivingStatus drivingStatus;
        public CardStatus cardStatus;
        public Activity activity;
        public TimeReal time;

        internal ActivityChangeInfo(TimeReal activityRecordDate, byte[] info, bool IsVehicleUnit )
        {
            // Bit 7 of the first byte is the slot, bit 5 the card status, and bits 4 and 3 the
            // activity. For a first byte of 0xA8 (1010 1000) this gives slot 1, card status 1 and
            // activity 1.
            slot = (Slot)((info[0] & 0x80) >> 7);
            cardStatus = (CardStatus)((info[0] & 0x20) >> 5);
            // Bit 6 is read as crew/single when parsing vehicle-unit data or when the card status
            // equals CardStatus.Inserted, and as known/unknown otherwise.
            if (IsVehicleUnit || cardStatus == CardStatus.Inserted)
            {
                drivingStatus = ((info[0] & 0x40) == 0x40) ? DrivingStatus.Crew : DrivingStatus.Single;
            }
            else
            {
                drivingStatus = ((info[0] & 0x40) == 0x40) ? DrivingStatus.Known : DrivingStatus.Unknown;
            }
            activity = (Activity)((info[0] & 0x18) >> 3);
            // Only the low 11 bits of the two-byte value count as minutes after the record date,
            // so the offset is at most 2047. A value of 120 gives the date plus two hours.
            time = activityRecordDate.AddMinutes((int)(ByteArray.ToUInt32(info, 0, 2) & 0x7FF));
        }
    }

    public class ActivityChangeInfoCollection : CollectionBase
    {
        /// <summary>
        /// Card-data form: it passes false, so bit 6 has the crew/single meaning only when the card
        /// status is Inserted.
        /// </summary>
        internal ActivityChangeInfoCollection(int activityRecordCount, TimeReal activityRecordDate, byte[] activityChangeInfo)
            :this(activityRecordCount, activityRecordDate, activityChangeInfo, false )
        {
        }

        /// <summary>
        /// Entry i is taken from bytes 2i and 2i+1, so the buffer must hold at least 2 ×
        /// activityRecordCount bytes. A count of zero or less leaves the list empty.
        /// </summary>
        internal ActivityChangeInfoCollection(int activityRecordCount, TimeReal activityRecordDate, byte[] activityChangeInfo, bool IsVehicleUnit )
        {
            for (int i = 0; i < activityRecordCount; i++)
            {
                InnerList.Add(new ActivityChangeInfo(activityRecordDate, ByteArray.Subbyte(activityChangeInfo, i * 2, 2),IsVehicleUnit));
            }
        }

        public ActivityChangeInfoCollection()
        {
        }

        public int Add(ActivityChangeInfo item)
        {
            return InnerList.Add(item);
        }

        public new ActivityChangeInfoEnumerator GetEnumerator()
        {
            return new ActivityChangeInfoEnumerator(this);
        }

        public new ActivityChangeInfo this[int index]
        {
            get
            {
                return ((ActivityChangeInfo)(InnerList[index]));
            }
        }
    }

    public class ActivityChangeInfoEnumerator : IEnumerator
    {
        private int index;
        private ActivityChangeInfo currentElement;
        private ActivityChangeInfoCollection collection;

        internal ActivityChangeInfoEnumerator(ActivityChangeInfoCollection collection)
        {
            index = -1;
            this.collection = collection;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public ActivityChangeInfo Current
        {
            get
            {
                // Throws before the first MoveNext and also after MoveNext has returned false,
                // because MoveNext then leaves index at Count.
                if (index == -1 || index >= collection.Count)
                {
                    throw new IndexOutOfRangeException("Enumerator not started.");
                }
                return currentElement;
            }
        }

        public bool MoveNext()
        {
            if (index < collection.Count - 1)
            {
                index++;
                // The struct is unboxed into a copy here, and Current returns that copy.
                currentElement = collection[index];
                return true;
            }
            index = collection.Count;
            return false;
        }

        public void Reset()
        {
            index = -1;
            // Clears the cached element to the default struct as well as rewinding.
            currentElement = new ActivityChangeInfo();
        }
    }
}
