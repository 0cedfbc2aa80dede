/*
 * Decodes fixed 24-byte event records and keeps the used ones in a typed list.
 * EventRecordCollection steps through its buffer 24 bytes at a time and skips any slot whose first
 * byte, the event type, is zero. EventRecordEnumerator then walks the kept records by position.
 */
using System;
using Valnenix.System;
using System.Collections;

namespace Valnenix.Files
{
    public struct EventRecord
    {
        public byte eventType;
        public TimeReal eventBeginTime;
        public TimeReal eventEndTime;
        public byte vehicleRegistrationNation;
        public string vehicleRegistrationNumber;

        /// <summary>
        /// Layout: type at 0, begin and end times as four-byte values at 1 and 5, the nation byte
        /// at 9, and a 14-byte registration number at 10-23.
        /// </summary>
        internal EventRecord(byte[] data)
        {
            eventType = data[0];
            eventBeginTime = ByteArray.ToTimeReal(data, 1);
            eventEndTime = ByteArray.ToTimeReal(data, 5);
            vehicleRegistrationNation = data[9];
            vehicleRegistrationNumber = ByteArray.ToString(data, 10, 14);
        }
    }

    public class EventRecordCollection : CollectionBase
    {
        internal EventRecordCollection(byte[] data)
        {
            // A 72-byte buffer gives slots at 0, 24 and 48. List positions count only the slots
            // that are kept.
            for (int index = 0; index < data.Length; index += 24)
            {
                if (data[index] != 0)
                {
                    InnerList.Add(new EventRecord(ByteArray.Subbyte(data, index, 24)));
                }
            }
        }

        public new EventRecordEnumerator GetEnumerator()
        {
            return new EventRecordEnumerator(this);
        }

        public new EventRecord this[int index]
        {
            get
            {
                return ((EventRecord)(InnerList[index]));
            }
        }
    }

    public class EventRecordEnumerator : IEnumerator
    {
        private int index;
        private EventRecord currentElement;
        private EventRecordCollection collection;

        internal EventRecordEnumerator(EventRecordCollection collection)
        {
            index = -1;
            this.collection = collection;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public EventRecord Current
        {
            get
            {
                // Throws before the first MoveNext and also after MoveNext has returned false,
                // because index is then left at Count.
                if (index == -1 || index >= collection.Count)
                {
                    throw new IndexOutOfRangeException("Enumerator not started.");
                }
                return currentElement;
            }
        }

        public void Reset()
        {
            index = -1;
            currentElement = new EventRecord();
        }

        public bool MoveNext()
        {
            // Copies the next element out of the list. Once past the end, index stays at Count and
            // every later call returns false until Reset.
            if (index < collection.Count - 1)
            {
                index++;
                currentElement = collection[index];
                return true;
            }
            index = collection.Count;
            return false;
        }
    }
}
