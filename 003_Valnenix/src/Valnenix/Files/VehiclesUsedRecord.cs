/*
 * Decodes the vehicles-used area, which is a two-byte newest-record pointer followed by fixed
 * 31-byte vehicle records. VehiclesUsedRecordCollection slices every record after the pointer into
 * a VehiclesUsedRecord, keeping unused slots too. Because every slot is kept, list positions match
 * slot numbers. VehiclesUsedRecordEnumerator walks the records by position.
 */
using System;
using Valnenix.System;
using System.Collections;

namespace Valnenix.Files
{
    /// <summary>
    /// See Appendix 2: Data Dictionary - 2.2.6.5 CardVehicleRecord
    /// </summary>
    public struct VehiclesUsedRecord
    {
        public int vehicleOdometerBegin;
        public int vehicleOdometerEnd;
        public TimeReal vehicleFirstUse;
        public TimeReal vehicleLastUse;
        public byte vehicleRegistrationNation;
        public string vehicleRegistrationNumber;
        public int vuDataBlockCounter;

        /// <summary>
        /// Layout: three-byte odometer begin and end at 0 and 3, first-use and last-use times at 6
        /// and 10, the nation byte at 14, a 14-byte registration number at 15-28, and a two-byte
        /// block counter at 29-30.
        /// </summary>
        internal VehiclesUsedRecord(byte[] data)
        {
            // A three-byte value fits an int without loss, since it is at most 16,777,215.
            vehicleOdometerBegin = (int)ByteArray.ToUInt24(data, 0);
            vehicleOdometerEnd = (int)ByteArray.ToUInt24(data, 3);
            vehicleFirstUse = ByteArray.ToTimeReal(data, 6);
            vehicleLastUse = ByteArray.ToTimeReal(data, 10);
            vehicleRegistrationNation = data[14];
            vehicleRegistrationNumber = ByteArray.ToString(data, 15, 14);
            vuDataBlockCounter = (int)ByteArray.ToUInt16(data, 29);
        }
    }

    public class VehiclesUsedRecordCollection : CollectionBase
    {
        public int vehiclePointerNewestRecord;

        internal VehiclesUsedRecordCollection(byte[] data)
        {
            // Nothing is skipped here. A buffer of 2 + 3 × 31 = 95 bytes gives records at offsets
            // 2, 33 and 64, which become list positions 0 to 2.
            vehiclePointerNewestRecord = (int)ByteArray.ToUInt16(data, 0);

            for (int index = 2; index < data.Length; index += 31)
            {
                InnerList.Add(new VehiclesUsedRecord(ByteArray.Subbyte(data, index, 31)));
            }
        }

        public new VehiclesUsedRecordEnumerator GetEnumerator()
        {
            return new VehiclesUsedRecordEnumerator(this);
        }

        public VehiclesUsedRecord Newest
        {
            get
            {
                // The pointer is used as a list position, and because every slot is kept it
                // matches the record's slot number. A value at or past Count throws
                // ArgumentOutOfRangeException.
                return (VehiclesUsedRecord)InnerList[vehiclePointerNewestRecord];
            }
        }

        public new VehiclesUsedRecord this[int index]
        {
            get
            {
                return ((VehiclesUsedRecord)(InnerList[index]));
            }
        }
    }

    public class VehiclesUsedRecordEnumerator : IEnumerator
    {
        private int index;
        private VehiclesUsedRecord currentElement;
        private VehiclesUsedRecordCollection collection;

        internal VehiclesUsedRecordEnumerator(VehiclesUsedRecordCollection collection)
        {
            index = -1;
            this.collection = collection;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public VehiclesUsedRecord Current
        {
            get
            {
                // Throws before the first MoveNext and also after the end, since index is then
                // left at Count.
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
            currentElement = new VehiclesUsedRecord();
        }

        public bool MoveNext()
        {
            // Copies the next record out while one remains. Past the end it keeps returning false
            // until Reset.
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
