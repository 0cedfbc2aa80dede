/*
 * Decodes fixed 24-byte fault records and keeps the used ones in a typed list.
 * FaultRecordCollection cuts its buffer into 24-byte slots and drops any slot whose fault type
 * byte is zero. FaultRecordEnumerator then visits the kept records in buffer order, copying each
 * one out as it goes.
 */
using Valnenix.System;
using System.Collections;
using System;

namespace Valnenix.Files
{
    /// <summary>
    /// See Appendix 2: Data Dictionary - 2.2.3.2 VuFaultData
    /// </summary>
    public struct FaultRecord
    {
        public byte faultType;
        public TimeReal faultBeginTime;
        public TimeReal faultEndTime;
        public byte vehicleRegistrationNation;
        public string vehicleRegistrationNumber;

        /// <summary>
        /// Same shape as an event record: type at 0, four-byte begin and end times at 1 and 5, the
        /// nation byte at 9, and the registration number at 10-23.
        /// </summary>
        internal FaultRecord(byte[] data)
        {
            faultType = data[0];
            faultBeginTime = ByteArray.ToTimeReal(data, 1);
            faultEndTime = ByteArray.ToTimeReal(data, 5);
            vehicleRegistrationNation = data[9];
            vehicleRegistrationNumber = ByteArray.ToString(data, 10, 14);
        }
    }

    public class FaultRecordCollection : CollectionBase
    {
        internal FaultRecordCollection(byte[] data)
        {
            // The buffer length should be a multiple of 24. With 48 bytes and a zero type byte at
            // 24, only the slot at 0 is kept and it becomes list position 0.
            for (int index = 0; index < data.Length; index += 24)
            {
                if (data[index] != 0)
                {
                    InnerList.Add(new FaultRecord(ByteArray.Subbyte(data, index, 24)));
                }
            }
        }

        public new FaultRecordEnumerator GetEnumerator()
        {
            return new FaultRecordEnumerator(this);
        }

        public new FaultRecord this[int index]
        {
            get
            {
                return ((FaultRecord)(InnerList[index]));
            }
        }
    }

    public class FaultRecordEnumerator : IEnumerator
    {
        private int index;
        private FaultRecord currentElement;
        private FaultRecordCollection collection;

        internal FaultRecordEnumerator(FaultRecordCollection collection)
        {
            index = -1;
            this.collection = collection;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public FaultRecord Current
        {
            get
            {
                // Throws both before the first MoveNext and after the walk has ended, since
                // MoveNext then sets index to Count.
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
            currentElement = new FaultRecord();
        }

        public bool MoveNext()
        {
            // Takes a copy of the next record while one remains. Otherwise it parks index at Count
            // and keeps returning false until Reset.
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
