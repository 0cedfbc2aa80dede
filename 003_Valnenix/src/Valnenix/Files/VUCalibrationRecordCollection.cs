/*
 * Wraps CollectionBase as a typed list of VUCalibrationRecord entries that callers can only read.
 * It comes with an enumerator that steps through the list by index. Entries are added only from
 * inside this assembly. The enumerator copies each item into a cached field as it advances, and
 * checks the list's current Count each time Current or MoveNext is called.
 */
using System;
using System.Collections.Generic;

namespace Valnenix.Files
{
    public class VUCalibrationRecordCollection : global::System.Collections.CollectionBase
    {
        /// <summary>
        /// Internal append; entries keep the order they were added in, and nothing is validated.
        /// </summary>
        internal void Add(VUCalibrationRecord item)
        {
            InnerList.Add(item);
        }

        public VUCalibrationRecordEnumerator GetEnumerator()
        {
            return new VUCalibrationRecordEnumerator(this);
        }

        /// <summary>
        /// Getter only. An index out of range throws from InnerList before the cast is attempted.
        /// </summary>
        public VUCalibrationRecord this[int index]
        {
            get
            {
                return ((VUCalibrationRecord)(InnerList[index]));
            }
        }
    }

    public class VUCalibrationRecordEnumerator : global::System.Collections.IEnumerator
    {
        int index = -1;
        VUCalibrationRecord currentElement;
        VUCalibrationRecordCollection collection;

        internal VUCalibrationRecordEnumerator(VUCalibrationRecordCollection collection)
        {
            this.collection = collection;
        }

        object global::System.Collections.IEnumerator.Current
        {
            get { return (Current); }
        }

        public VUCalibrationRecord Current
        {
            get
            {
                // Throws both before the first MoveNext and after MoveNext has returned false.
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
            currentElement = default(VUCalibrationRecord);
        }

        public bool MoveNext()
        {
            // On an empty list the first call returns false and sets index to 0, which is equal to
            // Count.
            if (index < collection.Count - 1)
            {
                ++index;
                currentElement = collection[index];
                return true;
            }
            else
            {
                index = collection.Count;
                return false;
            }
        }
    }
}
