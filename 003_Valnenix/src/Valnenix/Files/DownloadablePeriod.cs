/*
 * Decodes an 8-byte entry into the earliest and latest downloadable times, two consecutive 4-byte
 * TimeReal values.
 */
using System;

using Valnenix.System;

namespace Valnenix.Files
{
    public struct DownloadablePeriod
    {
        public TimeReal minDownloadableTime;
        public TimeReal maxDownloadableTime;

        internal DownloadablePeriod(Byte[] data)
        {
            minDownloadableTime = ByteArray.ToTimeReal(data, 0);
            maxDownloadableTime = ByteArray.ToTimeReal(data, 4);
        }
    }
}
