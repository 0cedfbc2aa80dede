/*
 * Decodes a 53-byte driving licence block: a 36-byte issuing authority, one raw nation byte at 36,
 * and a 16-character licence number at bytes 37-52.
 */
using Valnenix.System;

namespace Valnenix.Files
{
    public struct DrivingLicenceInfo
    {
        public string drivingLicenceIssuingAuthority;
        public byte drivingLicenceIssuingNation;
        public string drivingLicenceNumber;

        internal DrivingLicenceInfo(byte[] data)
        {
            drivingLicenceIssuingAuthority = ByteArray.ToString(data, 0, 36);
            drivingLicenceIssuingNation = data[36];
            drivingLicenceNumber = ByteArray.ToIA5String(data, 37, 16);
        }
    }
}
