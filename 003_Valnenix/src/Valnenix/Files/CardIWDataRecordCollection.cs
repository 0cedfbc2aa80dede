/*
 * Gives callers a typed collection of CardIWDataRecord items built on CollectionBase, plus a
 * matching enumerator. Only code in this assembly can add items; callers read them by index or
 * with foreach. foreach uses the typed GetEnumerator, so the loop variable needs no cast.
 */
using System;
using System.Collections.Generic;

namespace Valnenix.Files
{
    public class CardIWDataRecordCollection : global::System.Collections.CollectionBase
    {
        /// <summary>
        /// Internal, so only this assembly can append items; nulls and duplicates are not checked.
        /// </summary>
        internal void Add(CardIWDataRecord item)
        {
            InnerList.Add(item);
        }

        public CardIWDataRecordEnumerator GetEnumerator()
        {
            return new CardIWDataRecordEnumerator(this);
        }

        /// <summary>
        /// Read-only indexer; an index outside 0 to Count - 1 makes the underlying ArrayList throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public CardIWDataRecord this[int index]
        {
            get
            {
                return ((CardIWDataRecord)(InnerList[index]));
            }
        }
    }

    public class CardIWDataRecordEnumerator : global::System.Collections.IEnumerator
    {
        /// <summary>
        /// -1 means before the first item and Count means past the end; Current throws in both
        /// states.
        /// </summary>
        int index = -1;
        CardIWDataRecord currentElement;
        CardIWDataRecordCollection collection;

        internal CardIWDataRecordEnumerator(CardIWDataRecordCollection collection)
        {
            this.collection = collection;
        }

        object global::System.Collections.IEnumerator.Current
        {
            get { return (Current); }
        }

        public CardIWDataRecord Current
        {
            get
            {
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
            currentElement = default(CardIWDataRecord);
        }

        public bool MoveNext()
        {
            // Count is read on every call. For an empty collection, 0 - 1 = -1 is not less than
            // -1, so the first call goes to the else branch, sets index to 0 and returns false.
            if (index < collection.Count - 1)
            {
                ++index;
                currentElement = collection[index];
                return true;
            }
            else
            {
                // Holds index at Count so that Current keeps throwing until Reset is called.
                index = collection.Count;
                return false;
            }
        }
    }

}
