/*
 * Wraps CollectionBase as a list of DayOfActivityRecord entries that callers can only read, with
 * its own enumerator. The assembly fills it through the internal Add. The enumerator walks the
 * live list by position and caches the current entry. Current is valid only between a successful
 * MoveNext and the end.
 */
using System;
using System.Collections.Generic;

namespace Valnenix.Files
{
    public class DayOfActivityRecordCollection : global::System.Collections.CollectionBase
    {
        /// <summary>
        /// Appends without checking for null or duplicates; outside code cannot call it.
        /// </summary>
        internal void Add(DayOfActivityRecord item)
        {
            InnerList.Add(item);
        }

        public DayOfActivityRecordEnumerator GetEnumerator()
        {
            return new DayOfActivityRecordEnumerator(this);
        }

        /// <summary>
        /// Cast getter over InnerList; there is no setter, so callers cannot replace entries.
        /// </summary>
        public DayOfActivityRecord this[int index]
        {
            get
            {
                return ((DayOfActivityRecord)(InnerList[index]));
            }
        }
    }

    public class DayOfActivityRecordEnumerator : global::System.Collections.IEnumerator
    {
        /// <summary>
        /// Position starts at -1, before the first entry, and is set to Count once the enumerator
        /// passes the end.
        /// </summary>
        int index = -1;
        DayOfActivityRecord currentElement;
        DayOfActivityRecordCollection collection;

        internal DayOfActivityRecordEnumerator(DayOfActivityRecordCollection collection)
        {
            this.collection = collection;
        }

        object global::System.Collections.IEnumerator.Current
        {
            get { return (Current); }
        }

        public DayOfActivityRecord Current
        {
            get
            {
                // Still throws after the end has been reached, not only before the start, despite
                // the message.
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
            // Clears the cached entry so that a reset enumerator holds no reference to the last
            // record.
            currentElement = null;
        }

        public bool MoveNext()
        {
            // With 3 entries, calls move index to 0, 1 and 2, then the fourth call returns false.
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
