/*
 * Decodes the 116-byte identification entry into manufacturer, part, serial, software and approval
 * fields read at fixed offsets; the 8-byte approval number at 108 ends the entry. VehicleUnit
 * builds a new instance on every read of its VUIdentification property.
 */
using System;

using Valnenix.System;

namespace Valnenix.Files
{
    public struct VUIdentification
    {
        public String vuManufacturerName;
        public String vuManufacturerAddress;
        public String vuPartNumber;
        public ExtendedSerialNumber vuSerialNumber;
        public String vuSoftwareVersion;
        public TimeReal vuSoftInstallationDate;
        public TimeReal vuManufacturingDate;
        public String vuApprovalNumber;

        internal VUIdentification(Byte[] data)
        {
            this.vuManufacturerName = ByteArray.ToString(data, 0, 36);
            this.vuManufacturerAddress = ByteArray.ToString(data, 36, 36);
            this.vuPartNumber = ByteArray.ToIA5String(data, 72, 16);
            // The serial number's 8 bytes, 88–95, are sliced out and parsed by
            // ExtendedSerialNumber rather than read as text.
            this.vuSerialNumber = new ExtendedSerialNumber(ByteArray.Subbyte(data, 88, 8));
            this.vuSoftwareVersion = ByteArray.ToIA5String(data, 96, 4);
            this.vuSoftInstallationDate = ByteArray.ToTimeReal(data, 100);
            this.vuManufacturingDate = ByteArray.ToTimeReal(data, 104);
            this.vuApprovalNumber = ByteArray.ToIA5String(data, 108, 8);
        }
    }
}
