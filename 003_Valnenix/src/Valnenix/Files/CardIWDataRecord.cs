/*
 * Decodes one 129-byte record of card holder, card, slot, odometer readings, insertion and
 * withdrawal times and previous vehicle from a byte slice into public fields, each read at a fixed
 * offset. Field widths follow from consecutive offsets: the 16-byte card number at 74 puts the
 * expiry time at 90, and the manual input byte at 128 closes the record. VehicleUnit stores these
 * records in a counted list, and DayOfActivityRecord decodes them on demand.
 */
using System;

using Valnenix.System;

namespace Valnenix.Files
{
    public struct CardIWDataRecord
    {
        public String cardHolderSurname;
        public String cardHolderFirstNames;
        public EquipmentType cardType;
        public Byte cardIssuingMemberState;
        public String cardNumber;
        public TimeReal cardExpiryDate;
        public TimeReal cardInsertionTime;
        public UInt32 vehicleOdometerValueAtInsertion;
        public Slot cardSlotNumber;
        public TimeReal cardWithdrawalTime;
        public UInt32 vehicleOdometerValueAtWithdrawal;
        public Byte previousVehicleRegistrationNation;
        public String previousVehicleRegistrationNumber;
        public TimeReal previousVehicleCardWithdrawalTime;
        public ManualInput manualInputFlag;

        /// <summary>
        /// Expects the array to start at the record's first byte and hold at least 129 bytes; every
        /// offset is relative to that start, not to the downloaded file.
        /// </summary>
        internal CardIWDataRecord(Byte[] data)
        {
            this.cardHolderSurname = ByteArray.ToString(data, 0, 36);
            this.cardHolderFirstNames = ByteArray.ToString(data, 36, 36);
            this.cardType = (EquipmentType)ByteArray.ToUInt8(data, 72);
            this.cardIssuingMemberState = data[73];
            this.cardNumber = ByteArray.ToIA5String(data, 74, 16);
            this.cardExpiryDate = ByteArray.ToTimeReal(data, 90);
            this.cardInsertionTime = ByteArray.ToTimeReal(data, 94);
            // Odometer values take three bytes each, at 98–100 and 106–108, which is why the slot
            // byte sits at 101.
            this.vehicleOdometerValueAtInsertion = ByteArray.ToUInt24(data, 98);
            this.cardSlotNumber = (Slot)ByteArray.ToUInt8(data, 101);
            this.cardWithdrawalTime = ByteArray.ToTimeReal(data, 102);
            this.vehicleOdometerValueAtWithdrawal = ByteArray.ToUInt24(data, 106);
            this.previousVehicleRegistrationNation = data[109];
            this.previousVehicleRegistrationNumber = ByteArray.ToString(data, 110, 14);
            this.previousVehicleCardWithdrawalTime = ByteArray.ToTimeReal(data, 124);
            this.manualInputFlag = (ManualInput)ByteArray.ToUInt8(data, 128);
        }
    }
}
