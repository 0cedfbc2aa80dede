/*
 * Equipment kinds with consecutive codes 0x00 to 0x07; zero is Reserved.
 */
namespace Valnenix.digiDevice
{
    public enum EquipmentType
    {
        Reserved = 0x00,
        DriverCard = 0x01,
        WorkshopCard = 0x02,
        ControlCard = 0x03,
        CompanyCard = 0x04,
        ManufacturingCard = 0x05,
        VehicleUnit = 0x06,
        MotionSensor = 0x07,
    }
}
