/*
 * Holds the sections read from a card file, each found by a string key built from file ID, name
 * and occurrence. DriverCard adds each parsed section and looks sections up by ID and occurrence,
 * getting null when a section is absent. The enumerator walks the entries by index in insertion
 * order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Valnenix.Files
{
    internal class FileContents : NameObjectCollectionBase
    {

        public void Add(FileContent item)
        {
            // The base collection accepts a repeated key as a further entry, and a keyed lookup
            // returns the first of them.
            BaseAdd(ItemKey(item), item);
        }

        public FileContent this[string fileID, string filename, int fileOccurrence]
        {
            get { return (FileContent)BaseGet(ItemKey(fileID,filename,fileOccurrence)); }
        }

        public FileContent this[string fileID, int fileOccurrence]
        {
            get { return this[fileID,"",fileOccurrence]; }
        }

        public FileContent this[int index]
        {
            get { return (FileContent)BaseGet(index); }
        }

        public FileContentsEnumerator GetEnumerator()
        {
            return new FileContentsEnumerator(this);
        }

        private string ItemKey(FileContent item)
        {
            return ItemKey(item.fileID, item.fileName, item.fileOccurrence);
        }

        private string ItemKey(string fileID, int fileOccurrence)
        {
            return ItemKey(fileID, "", fileOccurrence);
        }

        private string ItemKey(string fileID, string filename, int fileOccurrence)
        {
            // The occurrence is padded to four digits: ID "0504" with no name and occurrence 0
            // gives "05040000". A null name concatenates as empty, so sections built without a
            // name match the two-argument indexer.
            return fileID + filename + String.Format("{0:0000}", fileOccurrence);
        }

    }

    internal class FileContentsEnumerator : global::System.Collections.IEnumerator
    {
        int index = -1;
        FileContent currentElement = null;
        FileContents collection;

        internal FileContentsEnumerator(FileContents collection)
        {
            this.collection = collection;
        }

        object global::System.Collections.IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public FileContent Current
        {
            get
            {
                // Throws before the first MoveNext and after MoveNext has returned false, because
                // that call sets index to Count.
                if ((index == -1) || (index >= collection.Count))
                {
                    throw new global::System.IndexOutOfRangeException("Enumerator not started.");
                }
                else
                {
                    return currentElement;
                }
            }
        }

        public bool MoveNext()
        {
            if (index < collection.Count - 1)
            {
                index++;
                currentElement = collection[index];
                return true;
            }
            else
            {
                index = collection.Count;
                return false;
            }
        }

        public void Reset()
        {
            index = -1;
            currentElement = null;
        }

    }
}
