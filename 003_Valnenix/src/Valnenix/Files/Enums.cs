/*
 * Declares numbered enumerations for activities, calibration purposes, card and slot states,
 * equipment kinds, record status flags and file types. Every member has an explicit value, so
 * reordering the members does not change the stored numbers.
 */
using System;

namespace Valnenix.Files
{
    public enum Activity
    {
        Rest = 0,
        Available = 1,
        Work = 2,
        Drive = 3,
    }

    public enum CalibrationPurpose
    {
        Reserved = 0,
        Activation = 1,
        FirstInstallation = 2,
        Installation = 3,
        PeriodicInspection = 4,
    }

    public enum CardStatus
    {
        Inserted = 0,
        NotInserted = 1,
    }

    public enum DrivingStatus
    {
        Single = 0,
        Crew = 1,
        Unknown = 2,
        Known = 3,
    }

    public enum EquipmentType
    {
        Reserved = 0,
        DriverCard = 1,
        WorkshopCard = 2,
        ControlCard = 3,
        CompanyCard = 4,
        ManufacturingCard = 5,
        VehicleUnit = 6,
        MotionSensor = 7,
    }

    public enum ManualInput
    {
        NoEntry = 0,
        ManualEntries = 1,
    }

    public enum Slot
    {
        Driver = 0,
        CoDriver = 1,
    }

    /// <summary>
    /// The values 16, 32 and 128 are separate bits, so they can be combined; 0 means no flag is
    /// set.
    /// </summary>
    [Flags]
    public enum Status
    {
        Archived = 16,
        RemoteArchived = 32,
        Analysed = 128,
    }

    public enum Types
    {
        /// <summary>
        /// Negative value below Temp. The numbers skip 7 to 10 and 13, and Custom is declared
        /// before the lower PortableFirmware.
        /// </summary>
        DriverCardAnalysis = -1,
        Temp = 0,
        DriverCard = 1,
        VehicleUnit = 2,
        WorkshopCard = 3,
        PrivateCompanyCard = 4,
        PrivateWorkshopCard = 5,
        Archive = 6,
        Custom = 12,
        PortableFirmware = 11,
        UpgradeFirmware = 14,
        LastKnownGoodFirmware = 15,
    }
}
