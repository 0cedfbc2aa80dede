/*
 * Decodes the 32-byte vehicle identification entry: a 17-character identification number, one
 * nation byte at 17, and a 14-byte registration number at 18–31.
 */
using System;

using Valnenix.System;

namespace Valnenix.Files
{
    public struct VehicleIdentification
    {
        public String vehicleIdentificationNumber;
        public Byte vehicleRegistrationNation;
        public String vehicleRegistrationNumber;

        internal VehicleIdentification(Byte[] data)
        {
            this.vehicleIdentificationNumber = ByteArray.ToIA5String(data, 0, 17);
            this.vehicleRegistrationNation = data[17];
            this.vehicleRegistrationNumber = ByteArray.ToString(data, 18, 14);
        }
    }
}
