/*
 * Decodes one 167-byte calibration record into public fields by reading each at a fixed offset,
 * with field widths implied by the gaps between offsets. VehicleUnit reads the calibration entry
 * as a one-byte count followed by that many 167-byte records, and it constructs one of these per
 * slice. The last field, a TimeReal at 163, ends exactly at byte 166.
 */
using System;

using Valnenix.System;

namespace Valnenix.Files
{
    public struct VUCalibrationRecord
    {
        public CalibrationPurpose calibrationPurpose;
        public String workshopName;
        public String workshopAddress;
        public EquipmentType workshopCardType;
        public Byte workshopCardIssuingMemberState;
        public String workshopCardOwnerIdentification;
        public String workshopCardConsecutiveIndex;
        public String workshopCardReplacementIndex;
        public String workshopCardRenewalIndex;
        public TimeReal workshopCardExpiryDate;
        public String vehicleIdentificationNumber;
        public Byte vehicleRegistrationNation;
        public String vehicleRegistrationNumber;
        public UInt16 wVehicleCharacteristicConstant;
        public UInt16 kConstantOfRecordingEquipment;
        public UInt16 lTyreCircumference;
        public String tyreSize;
        public Byte authorisedSpeed;
        public UInt32 oldOdometerValue;
        public UInt32 newOdometerValue;
        public TimeReal oldTimeValue;
        public TimeReal newTimeValue;
        public TimeReal nextCalibrationDate;

        /// <summary>
        /// The data array must start at the record's first byte; all offsets are relative to it,
        /// not to the downloaded file.
        /// </summary>
        internal VUCalibrationRecord(Byte[] data)
        {
            this.calibrationPurpose = (CalibrationPurpose)ByteArray.ToUInt8(data, 0);
            this.workshopName = ByteArray.ToString(data, 1, 36);
            this.workshopAddress = ByteArray.ToString(data, 37, 36);
            this.workshopCardType = (EquipmentType)ByteArray.ToUInt8(data, 73);
            this.workshopCardIssuingMemberState = ByteArray.ToUInt8(data, 74);
            this.workshopCardOwnerIdentification = ByteArray.ToIA5String(data, 75, 13);
            // The three card indices are one-character IA5 strings at bytes 88, 89 and 90, which
            // places the card expiry time at 91.
            this.workshopCardConsecutiveIndex = ByteArray.ToIA5String(data, 88, 1);
            this.workshopCardReplacementIndex = ByteArray.ToIA5String(data, 89, 1);
            this.workshopCardRenewalIndex = ByteArray.ToIA5String(data, 90, 1);
            this.workshopCardExpiryDate = ByteArray.ToTimeReal(data, 91);
            this.vehicleIdentificationNumber = ByteArray.ToIA5String(data, 95, 17);
            this.vehicleRegistrationNation = ByteArray.ToUInt8(data, 112);
            this.vehicleRegistrationNumber = ByteArray.ToString(data, 113, 14);
            // Three 16-bit constants follow the 14-byte registration number at 113–126 and occupy
            // 127–132. Odometer values further on take three bytes each, so the old one spans
            // 149–151 and the new one 152–154.
            this.wVehicleCharacteristicConstant = ByteArray.ToUInt16(data, 127);
            this.kConstantOfRecordingEquipment = ByteArray.ToUInt16(data, 129);
            this.lTyreCircumference = ByteArray.ToUInt16(data, 131);
            this.tyreSize = ByteArray.ToIA5String(data, 133, 15);
            this.authorisedSpeed = ByteArray.ToUInt8(data, 148);
            this.oldOdometerValue = ByteArray.ToUInt24(data, 149);
            this.newOdometerValue = ByteArray.ToUInt24(data, 152);
            this.oldTimeValue = ByteArray.ToTimeReal(data, 155);
            this.newTimeValue = ByteArray.ToTimeReal(data, 159);
            this.nextCalibrationDate = ByteArray.ToTimeReal(data, 163);
        }
    }
}
