/*
 * Holds one last-download record: an ID, a registration and a date. It also holds a group letter
 * offset from 'A' by the ID, so ID 0 gives "A" and ID 2 gives "C". Clone makes a shallow
 * member-wise copy.
 */
using System;

using Valnenix.System;

namespace Valnenix.digiDevice
{
    public class LastDownloadItem : ICloneable
    {
        internal LastDownloadItem(int id, string registration, TimeReal lastDownload)
        {
            this.ID = id;
            this.Registration = registration;
            this.LastDownload = lastDownload;

            this.GroupName = ((char)(0x41 + id)).ToString();      // "A" + NN.
        }

        public string GroupName { get; private set; }
        public int ID { get; private set; }
        public string Registration { get; private set; }

        public TimeReal LastDownload { get; private set; }

        public LastDownloadItem Clone()
        {
            return (LastDownloadItem)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return MemberwiseClone();
        }
    }
}
