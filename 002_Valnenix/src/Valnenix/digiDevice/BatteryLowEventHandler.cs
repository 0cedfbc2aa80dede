/*
 * Signature for handlers receiving BatteryLowEventArgs along with the sending object.
 */
namespace Valnenix.digiDevice
{
    public delegate void BatteryLowEventHandler(object sender, BatteryLowEventArgs e);
}
