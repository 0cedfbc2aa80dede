/*
 * Holds one device interface path string, set at construction and read-only afterwards;
 * Hid.GetDevices reads it to open each device.
 */
namespace ObveRix.Utilities
{
    internal sealed class DeviceInterfacePath
    {
        #region Properties

        public string DevicePath { get; private set; }

        #endregion

        #region Constructors

        public DeviceInterfacePath(string path)
        {
            DevicePath = path;
        }

        #endregion
    }
}
