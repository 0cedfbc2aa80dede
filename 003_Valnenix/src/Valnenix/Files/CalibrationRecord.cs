/*
 * Decodes fixed 105-byte calibration records and keeps the non-empty ones in a typed list.
 * CalibrationRecordCollection walks its buffer in 105-byte steps and skips any slot whose first
 * byte is zero. It builds a CalibrationRecord from each remaining slice, and
 * CalibrationRecordEnumerator then steps through the kept records in buffer order. The total-count
 * and newest-pointer values are stored as given, and Newest uses the pointer as a list position.
 */
using System;
using Valnenix.System;
using System.Collections;

namespace Valnenix.Files
{
    /// <summary>
    /// See Appendix 2: Data Dictionary - 2.2.3.3 VuCalibrationRecord
    /// </summary>
    public struct CalibrationRecord
    {
        public CalibrationPurpose calibrationPurpose;
        public string vehicleIdentificationNumber;
        public byte vehicleRegistrationNation;
        public string vehicleRegistrationNumber;
        public UInt16 wVehicleCharacteristicConstant;
        public UInt16 kConstantOfRecordingEquipment;
        public UInt16 lTyreCircumference;
        public string tyreSize;
        public byte authorisedSpeed;
        public uint oldOdometerValue;
        public uint newOdometerValue;
        public TimeReal oldTimeValue;
        public TimeReal newTimeValue;
        public TimeReal nextCalibrationDate;
        public string vuPartNumber;
        public ExtendedSerialNumber vuSerialNumber;
        public ExtendedSerialNumber sensorSerialNumber;

        /// <summary>
        /// Layout of a 105-byte slice: purpose at 0, VIN at 1-17, nation at 18, registration at
        /// 19-32, and the w, k and l constants as two-byte values at 33, 35 and 37. Then come tyre
        /// size at 39-53, speed at 54, odometers as three-byte values at 55 and 58, four-byte times
        /// at 61, 65 and 69, and part number at 73-88. Two eight-byte serial numbers at 89 and 97
        /// end the slice exactly at 105.
        /// </summary>
        internal CalibrationRecord(byte[] data)
        {
            calibrationPurpose = (CalibrationPurpose)ByteArray.ToUInt8(data, 0);
            vehicleIdentificationNumber = ByteArray.ToIA5String(data, 1, 17);
            vehicleRegistrationNation = ByteArray.ToUInt8(data, 18);
            vehicleRegistrationNumber = ByteArray.ToString(data, 19, 14);
            wVehicleCharacteristicConstant = ByteArray.ToUInt16(data, 33);
            kConstantOfRecordingEquipment = ByteArray.ToUInt16(data, 35);
            lTyreCircumference = ByteArray.ToUInt16(data, 37);
            tyreSize = ByteArray.ToIA5String(data, 39, 15);
            authorisedSpeed = ByteArray.ToUInt8(data, 54);
            // Three-byte odometer values range from 0 to 16,777,215.
            oldOdometerValue = ByteArray.ToUInt24(data, 55);
            newOdometerValue = ByteArray.ToUInt24(data, 58);
            oldTimeValue = ByteArray.ToTimeReal(data, 61);
            newTimeValue = ByteArray.ToTimeReal(data, 65);
            nextCalibrationDate = ByteArray.ToTimeReal(data, 69);
            vuPartNumber = ByteArray.ToIA5String(data, 73, 16);
            vuSerialNumber = new ExtendedSerialNumber(ByteArray.Subbyte(data, 89, 8));
            sensorSerialNumber = new ExtendedSerialNumber(ByteArray.Subbyte(data, 97, 8));
        }
    }

    public class CalibrationRecordCollection : CollectionBase
    {
        public int calibrationTotalNumber;
        public int calibrationPointerNewestRecord;

        internal CalibrationRecordCollection(int calibrationTotalNumber, int calibrationPointerNewestRecord, byte[] data)
        {
            this.calibrationTotalNumber = calibrationTotalNumber;
            this.calibrationPointerNewestRecord = calibrationPointerNewestRecord;
            // Slots are visited at offsets 0, 105, 210 and so on, so a 315-byte buffer gives three
            // slots. A slot with a zero purpose byte is dropped, which means list positions count
            // only the kept records.
            for (int index = 0; index < data.Length; index += 105)
            {
                if (data[index] != 0)
                {
                    InnerList.Add(new CalibrationRecord(ByteArray.Subbyte(data, index, 105)));
                }
            }
        }

        public new CalibrationRecordEnumerator GetEnumerator()
        {
            return new CalibrationRecordEnumerator(this);
        }

        public CalibrationRecord Newest
        {
            get
            {
                // The pointer is used directly as a list position. A pointer at or past Count
                // makes the ArrayList indexer throw ArgumentOutOfRangeException.
                return this[calibrationPointerNewestRecord];
            }
        }

        public new CalibrationRecord this[int index]
        {
            get
            {
                return ((CalibrationRecord)(InnerList[index]));
            }
        }
    }
    public class CalibrationRecordEnumerator : IEnumerator
    {
        private int index;
        private CalibrationRecord currentElement;
        private CalibrationRecordCollection collection;

        internal CalibrationRecordEnumerator(CalibrationRecordCollection collection)
        {
            index = -1;
            this.collection = collection;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public CalibrationRecord Current
        {
            get
            {
                // Throws before the first MoveNext and also once MoveNext has returned false,
                // because MoveNext then sets index to Count.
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
            // Also clears the cached element to the default struct.
            currentElement = new CalibrationRecord();
        }

        public bool MoveNext()
        {
            // Advances while a next element exists and copies it out. At the end index is parked
            // at Count, so later calls keep returning false until Reset.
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
