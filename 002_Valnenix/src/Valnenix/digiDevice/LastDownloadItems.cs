/*
 * Keeps the list of last downloads per registration in step with the device through two delegates.
 * The public Add runs the add delegate first. It then replaces any entry with the same
 * registration, keeping that entry's ID and moving it to the end, or appends a new entry whose ID
 * is the current count. The internal Add appends without calling out. Clear runs the clear
 * delegate before starting an empty list.
 */
using System.Collections;
using System.Collections.Generic;

using Valnenix.System;

namespace Valnenix.digiDevice
{
    public class LastDownloadItems : IEnumerable<LastDownloadItem>, IEnumerable
    {
        private LastDownloadItemsAdd listAdd;
        private LastDownloadItemsClear listClear;
        private List<LastDownloadItem> list;

        internal LastDownloadItems(LastDownloadItemsAdd add, LastDownloadItemsClear clear)
        {
            this.listAdd = add;
            this.listClear = clear;

            this.list = new List<LastDownloadItem>();
        }

        public void Add(string registration, TimeReal lastDownload)
        {
            int id = list.Count; // When id not found on remove.

            listAdd(registration, lastDownload);

            // Removing inside the foreach is followed at once by break, so the enumerator is never
            // advanced over the changed list. Example: with IDs 0 and 1 present, a new
            // registration gets ID 2.
            foreach (LastDownloadItem item in list)
                if (item.Registration == registration)
                {
                    id = item.ID;
                    list.Remove(item);

                    break;
                }

            this.Add(new LastDownloadItem(id, registration, lastDownload));
        }

        internal void Add(LastDownloadItem item)        // Readonly wrapper.
        {
            list.Add(item);
        }

        public void Clear()
        {
            listClear();

            list = new List<LastDownloadItem>();
        }

        public IEnumerator<LastDownloadItem> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public LastDownloadItem this[int index]
        {
            get { return list[index]; }
        }
    }
}
